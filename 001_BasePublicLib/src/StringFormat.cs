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
    }
}
