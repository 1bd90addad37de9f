/*
 * Text checks and formats used by this part's pages: name and number checks for the input
 * boxes, IPv4 checks, byte length of UTF-8 text, and small helpers for ids and splitting.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SolvoTec
{
    public static class StringFormat
    {
        private static readonly Random rnd = new Random();

        /// <summary>
        /// 是否为IPV4地址，例如 192.168.1.10
        /// </summary>
        public static bool IsIPV4(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return false;
            string[] parts = ip.Trim().Split('.');
            if (parts.Length != 4) return false;
            foreach (string part in parts)
            {
                if (!Regex.IsMatch(part, @"^\d{1,3}$")) return false;
                if (Convert.ToInt32(part) > 255) return false;
            }
            return true;
        }

        /// <summary>
        /// 检查IP地址格式，不正确时抛出异常
        /// </summary>
        public static void CheckIpAddre(string ip)
        {
            if (!IsIPV4(ip)) throw new Exception(MLanguage.Switch("IP地址格式不正确：", "Incorrect IP address format: ") + ip);
        }

        /// <summary>
        /// 汉字、字母、数字、下划线
        /// </summary>
        public static bool IsChineseName01(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\u4e00-\u9fa5A-Za-z0-9_]+$");
        }

        /// <summary>
        /// 汉字、字母、数字、下划线、中划线
        /// </summary>
        public static bool IsChineseName02(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\u4e00-\u9fa5A-Za-z0-9_\-]+$");
        }

        /// <summary>
        /// 汉字、字母、数字、下划线、中划线、点
        /// </summary>
        public static bool IsChineseName03(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\u4e00-\u9fa5A-Za-z0-9_\-\.]+$");
        }

        /// <summary>
        /// 字母开头，字母、数字、下划线
        /// </summary>
        public static bool IsEnglishName01(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[A-Za-z][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// 可见ASCII字符（密码）
        /// </summary>
        public static bool IsEnglishName02(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[\x21-\x7E]+$");
        }

        /// <summary>
        /// 非负整数
        /// </summary>
        public static bool IsNumber(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^\d+$");
        }

        /// <summary>
        /// 整数（可带负号）
        /// </summary>
        public static bool IsInteger(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^-?\d+$");
        }

        /// <summary>
        /// 浮点数（可带负号）
        /// </summary>
        public static bool IsFloat(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^-?\d+(\.\d+)?$");
        }

        public static bool Is2Scale(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[01]+$");
        }

        public static bool Is8Scale(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[0-7]+$");
        }

        public static bool Is16Scale(string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, @"^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// 不含XML保留字符 &lt; &gt; &amp; ' "
        /// </summary>
        public static bool IsXMLDocStr(string str)
        {
            if (str == null) return false;
            return str.IndexOfAny(new char[] { '<', '>', '&', '\'', '"' }) < 0;
        }

        /// <summary>
        /// 按UTF-8编码计算的字节长度
        /// </summary>
        public static int GetByteLength(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            return Encoding.UTF8.GetByteCount(str);
        }

        /// <summary>
        /// 数字补零为9位，例如 42 得 000000042
        /// </summary>
        public static string FormatNum09(long num)
        {
            return num.ToString("D9");
        }

        /// <summary>
        /// 指定长度的随机大写字母串
        /// </summary>
        public static string GetRandString(int len)
        {
            StringBuilder sb = new StringBuilder();
            lock (rnd)
            {
                for (int i = 0; i < len; i++) sb.Append((char)('A' + rnd.Next(0, 26)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 以字符串为分隔符拆分
        /// </summary>
        public static string[] Split(string str, string separator)
        {
            return str.Split(new string[] { separator }, StringSplitOptions.None);
        }

        /// <summary>
        /// 唯一的Unix时间标记（毫秒），用于匹配请求与回复
        /// </summary>
        public static string CreateOnlyUnix()
        {
            lock (rnd)
            {
                long now = (DateTime.UtcNow.Ticks - 621355968000000000L) / 10000;
                if (now <= lastUnix) now = lastUnix + 1;
                lastUnix = now;
                return now.ToString();
            }
        }
        private static long lastUnix = 0;
    }
}
