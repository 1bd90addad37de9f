namespace BasePublicLib
{
    /// <summary>
    /// 本库提示语言（由主程序设置 IsChinese）
    /// </summary>
    public static class MLanguage
    {
        public static bool IsChinese { get; set; } = true;

        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }
    }
}
