using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BasePublicLib
{
    /// <summary>
    /// 字符串格式化
    /// </summary>
    public static class StringFormat
    {
        /// <summary>
        /// 格式化JSON字符串（缩进排版）
        /// </summary>
        public static string FormatJsonString(string str)
        {
            JToken jt = JToken.Parse(str);
            return jt.ToString(Formatting.Indented);
        }

        /// <summary>
        /// 格式化进制转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Jinzhi">进制</param>
        /// <returns></returns>
        public static string JinZhiConvert(Int64 value, string Jinzhi)
        {
            switch (Jinzhi)
            {
                case "2":
                    return Convert.ToString(value, 2);
                case "8":
                    return Convert.ToString(value, 8);
                case "16":
                    return Convert.ToString(value, 16).ToUpper();
                default:
                    return value.ToString();
            }
        }
            /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string FormatNum09(Int64 value)
        {
            try
            {
                string tmp = value.ToString();
                switch (tmp.Length)
                {
                    case 1:
                        return "00000000" + tmp;
                    case 2:
                        return "0000000" + tmp;
                    case 3:
                        return "000000" + tmp;
                    case 4:
                        return "00000" + tmp;
                    case 5:
                        return "0000" + tmp;
                    case 6:
                        return "000" + tmp;
                    case 7:
                        return "00" + tmp;
                    case 8:
                        return "0" + tmp;
                    case 9:
                        return tmp;
                    default:
                        return "";
                }
            }
            catch
            {
                return "";
            }
        }

        private static readonly Random RandObj = new Random();

        /// <summary>
        /// 生成指定长度的随机字母串
        /// </summary>
        public static string GetRandString(int length)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            char[] chars = new char[length];
            lock (RandObj)
            {
                for (int i = 0; i < length; i++)
                    chars[i] = letters[RandObj.Next(letters.Length)];
            }
            return new string(chars);
        }
    }
}
