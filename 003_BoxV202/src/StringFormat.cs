/*
 * Static checks and formats for the texts typed into the configuration pages: addresses, names,
 * numbers in a given base, XML-safe notes, and a few conversions the documents use (JSON
 * indentation, XML node text, MD5 of a byte block, fixed-width IDs, unique Unix stamps).
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxV2_02
{
    public static class StringFormat
    {
        /// <summary>
        /// Four dot-separated numbers 0-255, such as "192.168.1.10".
        /// </summary>
        public static bool IsIPV4(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return false;
            return Regex.IsMatch(ip, @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
        }

        /// <summary>
        /// Returns true for a valid IPv4 address and throws for any other text.
        /// </summary>
        public static bool CheckIpAddre(string ip)
        {
            if (!IsIPV4(ip)) throw new Exception(MLanguage.Switch("IP地址格式不正确：", "The IP address format is incorrect: ") + ip);
            return true;
        }

        /// <summary>
        /// Chinese characters, letters, digits and the underscore.
        /// </summary>
        public static bool IsChineseName01(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\u4e00-\u9fa5A-Za-z0-9_]+$");
        }

        /// <summary>
        /// As IsChineseName01, with '-' and '.' allowed as well.
        /// </summary>
        public static bool IsChineseName02(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\u4e00-\u9fa5A-Za-z0-9_\-\.]+$");
        }

        /// <summary>
        /// As IsChineseName02, with the brackets '(', ')', '[', ']' and '#' allowed as well.
        /// </summary>
        public static bool IsChineseName03(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[\u4e00-\u9fa5A-Za-z0-9_\-\.\(\)\[\]#]+$");
        }

        /// <summary>
        /// Letters and digits only.
        /// </summary>
        public static bool IsEnglishName01(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9]+$");
        }

        /// <summary>
        /// Letters, digits and the underscore.
        /// </summary>
        public static bool IsEnglishName02(string name)
        {
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_]+$");
        }

        /// <summary>
        /// Digits only.
        /// </summary>
        public static bool IsNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[0-9]+$");
        }

        /// <summary>
        /// An optionally signed whole number.
        /// </summary>
        public static bool IsInteger(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[-+]?[0-9]+$");
        }

        /// <summary>
        /// An optionally signed decimal number.
        /// </summary>
        public static bool IsFloat(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[-+]?[0-9]+(\.[0-9]+)?$");
        }

        public static bool Is2Scale(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[01]+$");
        }

        public static bool Is8Scale(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[0-7]+$");
        }

        public static bool Is16Scale(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// Text that can stand in an XML document as it is: none of &lt; &gt; &amp; ' ".
        /// </summary>
        public static bool IsXMLDocStr(string text)
        {
            if (text == null) return false;
            return text.IndexOfAny(new char[] { '<', '>', '&', '\'', '"' }) < 0;
        }

        /// <summary>
        /// The length in bytes with a Chinese character counted as two.
        /// </summary>
        public static int GetByteLength(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            int len = 0;
            foreach (char c in text)
            {
                len += c > 0xFF ? 2 : 1;
            }
            return len;
        }

        /// <summary>
        /// Writes num in the base given as text ("2", "8", "10" or "16"; upper-case hex digits).
        /// </summary>
        public static string JinZhiConvert(Int64 num, string jinzhi)
        {
            int tobase = Convert.ToInt32(jinzhi);
            if (tobase == 10) return num.ToString();
            if (tobase == 16) return Convert.ToString(num, 16).ToUpper();
            return Convert.ToString(num, tobase);
        }

        /// <summary>
        /// The number as a nine-digit text with leading zeros, the form of command and object IDs.
        /// </summary>
        public static string FormatNum09(Int64 num)
        {
            return num.ToString("D9");
        }

        /// <summary>
        /// Upper-case hex MD5 of the bytes.
        /// </summary>
        public static string GetBytesMd5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The inner text of the node at xpath; throws when there is none.
        /// </summary>
        public static string GetXmlNode(XmlDocument xml, string xpath)
        {
            XmlNode node = xml.SelectSingleNode(xpath);
            if (node == null) throw new Exception(MLanguage.Switch("缺少节点：", "Missing node: ") + xpath);
            return node.InnerText;
        }

        /// <summary>
        /// The JSON text indented; text that is not JSON comes back unchanged.
        /// </summary>
        public static string FormatJsonString(string json)
        {
            try
            {
                JToken token = JToken.Parse(json);
                return token.ToString(Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                return json;
            }
        }

        /// <summary>
        /// The value's text, or "" for null.
        /// </summary>
        public static string TryString(object value)
        {
            return value == null ? "" : value.ToString();
        }

        private static readonly object unixLock = new object();
        private static long lastUnix = 0;

        /// <summary>
        /// The current Unix time in milliseconds as text, never the same twice in one run; it
        /// tells the replies to different requests apart.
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

        private static readonly Random rand = new Random();

        /// <summary>
        /// count random upper-case letters or digits.
        /// </summary>
        public static string GetRandString(int count)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            StringBuilder sb = new StringBuilder();
            lock (rand)
            {
                for (int i = 0; i < count; i++) sb.Append(chars[rand.Next(chars.Length)]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits text at every occurrence of the separator string; null for null text.
        /// </summary>
        public static string[] Split(string text, string separator)
        {
            if (text == null) return null;
            return text.Split(new string[] { separator }, StringSplitOptions.None);
        }
    }
}
