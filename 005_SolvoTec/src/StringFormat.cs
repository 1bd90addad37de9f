/*
 * This part's text checks and formats, as its pages and documents call them: name rules for
 * topics, devices and MQTT users, IPv4 text, byte lengths counted the way the box stores names
 * (a non-ASCII character takes two bytes), and the unique Unix stamps that tag device requests.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SolvoTec
{
    public static class StringFormat
    {
        private static readonly object unixLock = new object();
        private static long lastUnix = 0;
        private static readonly Random rand = new Random();

        /// <summary>
        /// IPv4地址格式检查
        /// </summary>
        public static bool IsIPV4(string str)
        {
            if (string.IsNullOrEmpty(str)) return false;
            return Regex.IsMatch(str, @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        }

        /// <summary>
        /// 字节长度（非ASCII字符按两个字节计）
        /// </summary>
        public static int GetByteLength(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            int len = 0;
            foreach (char c in str)
            {
                len += c > 0x7F ? 2 : 1;
            }
            return len;
        }

        /// <summary>
        /// 数字、字母、下划线和汉字
        /// </summary>
        public static bool IsChineseName01(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[A-Za-z0-9_\u4e00-\u9fa5]+$");
        }

        /// <summary>
        /// 数字、字母和汉字
        /// </summary>
        public static bool IsChineseName02(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[A-Za-z0-9\u4e00-\u9fa5]+$");
        }

        /// <summary>
        /// 数字、花括号、字母、下划线和汉字
        /// </summary>
        public static bool IsChineseName03(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[A-Za-z0-9_{}\u4e00-\u9fa5]+$");
        }

        /// <summary>
        /// 数字和英文字母
        /// </summary>
        public static bool IsEnglishName01(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[A-Za-z0-9]+$");
        }

        /// <summary>
        /// 数字、英文字母和点
        /// </summary>
        public static bool IsEnglishName02(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[A-Za-z0-9.]+$");
        }

        /// <summary>
        /// 非负整数
        /// </summary>
        public static bool IsNumber(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[0-9]+$");
        }

        /// <summary>
        /// 检查IP地址格式，不正确时抛出异常
        /// </summary>
        public static bool CheckIpAddre(string str)
        {
            if (!IsIPV4(str)) throw new Exception(MLanguage.Switch("IP地址格式不正确：", "The IP address format is incorrect: ") + str);
            return true;
        }

        /// <summary>
        /// 整数（可带负号）
        /// </summary>
        public static bool IsInteger(string str)
        {
            return str != null && Regex.IsMatch(str, @"^-?[0-9]+$");
        }

        /// <summary>
        /// 小数（可带负号）
        /// </summary>
        public static bool IsFloat(string str)
        {
            return str != null && Regex.IsMatch(str, @"^-?[0-9]+(\.[0-9]+)?$");
        }

        /// <summary>
        /// 二进制数
        /// </summary>
        public static bool Is2Scale(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[01]+$");
        }

        /// <summary>
        /// 八进制数
        /// </summary>
        public static bool Is8Scale(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[0-7]+$");
        }

        /// <summary>
        /// 十六进制数
        /// </summary>
        public static bool Is16Scale(string str)
        {
            return str != null && Regex.IsMatch(str, @"^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// 不含XML保留字符
        /// </summary>
        public static bool IsXMLDocStr(string str)
        {
            return str != null && str.IndexOfAny(new char[] { '<', '>', '&', '\'', '"' }) < 0;
        }

        /// <summary>
        /// 九位数字编号
        /// </summary>
        public static string FormatNum09(long num)
        {
            return num.ToString("D9");
        }

        /// <summary>
        /// 随机字母数字串
        /// </summary>
        public static string GetRandString(int len)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            StringBuilder sb = new StringBuilder();
            lock (rand)
            {
                for (int i = 0; i < len; i++)
                {
                    sb.Append(chars[rand.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 按字符串分割
        /// </summary>
        public static string[] Split(string str, string separator)
        {
            return str.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// 唯一的Unix毫秒时间戳，用于请求与回复的匹配
        /// </summary>
        public static string CreateOnlyUnix()
        {
            lock (unixLock)
            {
                long now = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
                if (now <= lastUnix) now = lastUnix + 1;
                lastUnix = now;
                return now.ToString();
            }
        }
    }
}
