/*
 * The language switch of this part: IsChinese picks the Chinese or the English text of each
 * Switch pair. BoxUser copies its own flag into it when it opens a configuration window.
 */
namespace SolvoTec
{
    public static class MLanguage
    {
        /// <summary>
        /// 是否中文界面
        /// </summary>
        public static bool IsChinese { get; set; } = true;

        /// <summary>
        /// 按当前语言返回中文或英文文本
        /// </summary>
        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }
    }
}
