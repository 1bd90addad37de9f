namespace BasePublicLib
{
    /// <summary>
    /// 处理结果
    /// </summary>
    public class HandResult
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 结果信息
        /// </summary>
        public string Message { get; set; }
    }
}
