namespace XNetClient
{
    /// <summary>
    /// 提示语言选择（调用方设置 IsChinese）
    /// </summary>
    public static class Language
    {
        public static bool IsChinese { get; set; } = true;

        public static string GetString(string cn, string en)
        {
            return IsChinese ? cn : en;
        }
    }
}
