/*
 * The language flag of this library. BoxUser copies its own flag into IsChinese before it opens a
 * window of this part; Switch picks the Chinese or the English text from it.
 */
namespace BoxV2_02
{
    public static class MLanguage
    {
        /// <summary>
        /// True shows the Chinese texts, false the English ones.
        /// </summary>
        public static bool IsChinese { get; set; } = true;

        /// <summary>
        /// Returns cn while IsChinese is set, else en.
        /// </summary>
        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }
    }
}
