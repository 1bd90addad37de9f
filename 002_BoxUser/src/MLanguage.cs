/*
 * The program's language switch: IsChinese is BasePublicLib's switch (read from UserParam.xml at
 * start), copied into every other part's own switch; Switch picks the Chinese or English text,
 * FileCloudInfoTranslate gives the English text of a file-cloud error code.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BoxUser
{
    /// <summary>
    /// 程序提示语言
    /// </summary>
    public static class MLanguage
    {
        public static bool IsChinese
        {
            get { return BasePublicLib.MLanguage.IsChinese; }
            set { BasePublicLib.MLanguage.IsChinese = value; }
        }

        public static string Switch(string cn, string en)
        {
            return IsChinese ? cn : en;
        }

        /// <summary>
        /// 文件云错误码（Error[xxxx]）的英文说明
        /// </summary>
        static readonly Dictionary<string, string> FileCloudInfoEn = new Dictionary<string, string>
        {
            { "0001", "The remote host actively rejects" },
            { "0201", "The first character of the user name cannot be a number" },
            { "0202", "The user name may only contain letters, digits and Chinese characters" },
            { "0203", "The user name cannot be longer than 40 bytes" },
            { "0204", "The user name cannot be empty" },
            { "0205", "The phone number may only contain digits" },
            { "0206", "The phone number is too long" },
            { "0207", "The phone number is too short" },
            { "0208", "The password may only contain letters and digits" },
            { "0209", "The password cannot be longer than 16 characters" },
            { "0210", "The password cannot be shorter than 3 characters" },
            { "0211", "The server token is invalid" },
            { "0212", "The verification code may only contain digits" },
            { "0213", "The verification code length is invalid" },
            { "0214", "The file name contains illegal characters" },
            { "0215", "The file name length is invalid" },
            { "0216", "A single file cannot exceed 20M" },
            { "0217", "The file cannot be empty" },
            { "0218", "The remote host actively rejects" },
            { "0219", "The IP address format is invalid" },
            { "0220", "The server response format is invalid" },
        };

        /// <summary>
        /// 文件云信息翻译：中文直接返回，英文按错误码换成英文说明
        /// </summary>
        public static string FileCloudInfoTranslate(string info)
        {
            if (IsChinese || info == null) return info;
            Match m = Regex.Match(info, @"Error\[(\d{4})\]");
            if (m.Success && FileCloudInfoEn.TryGetValue(m.Groups[1].Value, out string en))
                return m.Value + ":" + en;
            return info;
        }
    }
}
