/*
 * The program's language switch: IsChinese is read from UserParam.xml at start (through
 * BasePublicLib) and copied into every part's own switch; Switch picks the Chinese or English text.
 */
namespace BoxUser
{
    public class MLanguage
    {
        /// <summary>
        /// 是否中文
        /// </summary>
        public static bool IsChinese { get; set; } = true;

        /// <summary>
        /// 中英文切换
        /// </summary>
        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }

        /// <summary>
        /// 文件云错误信息翻译
        /// </summary>
        public static string FileCloudInfoTranslate(string info)
        {
            return BasePublicLib.MLanguage.FileCloudInfoTranslate(info);
        }
    }
}
