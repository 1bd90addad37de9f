namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// 故障日志显示模块
    /// </summary>
    public class ErrInfoShow
    {
        //时间
        public string Time { get; set; }
        //错误等级
        public string ErrLevel { get; set; }
        //错误信息
        public string ErrInfo { get; set; }
        //错误等级显示颜色
        public string ColorLevel { get; set; }
    }
}
