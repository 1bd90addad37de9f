/*
 * This part's own language switch. BoxUser copies its language flag into IsChinese before it
 * opens this part's windows, and every text of the part picks its Chinese or English form here.
 */
namespace BoxV2_02_Aiot
{
    public static class MLanguage
    {
        /// <summary>
        /// 是否中文显示
        /// </summary>
        public static bool IsChinese { get; set; } = true;

        /// <summary>
        /// 按当前语言选择文本
        /// </summary>
        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }
    }

    /// <summary>
    /// The same switch written on the Chinese text: "中文".Switch("English").
    /// </summary>
    public static class MLanguageExtend
    {
        public static string Switch(this string cn, string en)
        {
            return MLanguage.Switch(cn, en);
        }
    }
}
