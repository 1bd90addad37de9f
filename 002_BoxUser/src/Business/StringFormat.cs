/*
 * String checks and formats the program's windows use: IPv4 text, the account name characters,
 * MD5 of a file's bytes, version comparison, and the unique "Unix" stamp that pairs an MQTT request
 * with its answer.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace BoxUser.Business
{
    public class StringFormat
    {
        private static long LastUnix;
        private static readonly object unixlock = new object();

        /// <summary>
        /// 是否IPV4地址
        /// </summary>
        public static bool IsIPV4(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            return Regex.IsMatch(value, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        /// <summary>
        /// 检验IP地址格式，不正确时抛出异常
        /// </summary>
        public static void CheckIpAddre(string Ipaddre)
        {
            if (!IsIPV4(Ipaddre))
                throw new Exception(MLanguage.Switch("IP地址格式不符合规范", "The IP address format is invalid"));
        }

        /// <summary>
        /// 英文、数字、点、下划线、横线
        /// </summary>
        public static bool IsEnglishName02(string value)
        {
            return !Regex.IsMatch(value, @"[^a-zA-Z0-9_.\-]");
        }

        /// <summary>
        /// 字节MD5
        /// </summary>
        public static string GetBytesMd5(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 转换为字符串，空对象为空字符串
        /// </summary>
        public static string TryString(object value)
        {
            try
            {
                return value == null ? "" : value.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 创建不重复的毫秒时间戳
        /// </summary>
        public static string CreateOnlyUnix()
        {
            lock (unixlock)
            {
                long unix = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                if (unix <= LastUnix) unix = LastUnix + 1;
                LastUnix = unix;
                return unix.ToString();
            }
        }

        /// <summary>
        /// 版本比较：前者大返回1，前者小返回2，相等返回0
        /// </summary>
        public static int VersionCompare(string version1, string version2)
        {
            string[] v1 = version1.Trim().TrimStart('V', 'v').Split('.');
            string[] v2 = version2.Trim().TrimStart('V', 'v').Split('.');
            for (int i = 0; i < Math.Max(v1.Length, v2.Length); i++)
            {
                int n1 = i < v1.Length ? Convert.ToInt32(v1[i]) : 0;
                int n2 = i < v2.Length ? Convert.ToInt32(v2[i]) : 0;
                if (n1 > n2) return 1;
                if (n1 < n2) return 2;
            }
            return 0;
        }
    }
}
