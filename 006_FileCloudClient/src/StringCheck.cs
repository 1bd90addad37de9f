/*
 * Provides static helpers that test strings against character sets and format numbers as
 * fixed-width text. Most tests build a regular expression matching one disallowed character and
 * return true when nothing matches, so an empty string passes unless a length check comes first.
 * The FormatNum methods pad with leading zeros to a fixed width, and return an empty string when a
 * value does not fit or text fails to parse. The string overloads check IsNumber and convert to
 * int before formatting.
 */
using System;
using System.Text.RegularExpressions;

namespace FileCloudClient
{
    /// <summary>
    /// 提供常见的字符匹配方式
    /// </summary>
    static class StringCheck
    {
        /// <summary>
        /// 匹配纯数字类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsNumber(string value)
        {     
            // The pattern matches any character other than ASCII 0-9 and the result is negated, so
            // "" and "0123" return true while "12a" returns false.
            Regex r = new Regex(@"[^0-9]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配整型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsInteger(string value)
        {
            // Unlike IsNumber, this method rejects the empty string explicitly.
            if (value.Length < 1)
                return false;
            // The pattern is anchored at both ends and allows an optional leading minus, so "-42"
            // passes while "4-2" and "+42" fail.
            Regex r = new Regex(@"^-?[0-9]+$");
            return r.IsMatch(value);
        }

        /// <summary>
        /// 匹配浮点型（十进制）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsFloat(string value)
        {
            if (value.Length < 1)
                return false;
            // Accepts digits with an optional point and fraction, or a point followed by digits.
            // So "3.", "3.14", ".5" and "-0.5" pass, while "." and "1e5" fail.
            Regex r = new Regex(@"^-?([0-9]+\.?[0-9]*|\.[0-9]+)$");
            return r.IsMatch(value);
        }

        /// <summary>
        /// 匹配二进制数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool Is2Scale(string value)
        {
            if (value.Length < 1)
                return false;
            // Any character other than 0 or 1 fails the test; "1010" passes and "1012" does not.
            Regex r = new Regex(@"[^0-1]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配八进制数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool Is8Scale(string value)
        {
            if (value.Length < 1)
                return false;
            // Only the digits 0-7 are allowed, so "17" passes and "18" fails.
            Regex r = new Regex(@"[^0-7]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配十六进制数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool Is16Scale(string value)
        {
            if (value.Length < 1)
                return false;
            // Hex digits are accepted in either case, but a 0x prefix fails because x is outside
            // the class.
            Regex r = new Regex(@"[^a-fA-F0-9]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配纯英文字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsWord(string value)
        {
            // The empty string returns true because there is nothing for the pattern to match.
            Regex r = new Regex(@"[^a-zA-Z]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配纯汉字字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsChinese(string value)
        {
            Regex r = new Regex(@"[^\u4e00-\u9fa5]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 匹配包含英语,数字的字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsEnglishName01(string value)
        {
            // Only ASCII letters and digits are allowed; any space or punctuation mark makes the
            // result false.
            Regex r = new Regex(@"[^a-zA-Z0-9]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 检查含有英语、数字、汉字、下划线的字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsChineseName01(string value)
        {
            // The set is the same as in IsChineseName02, plus the underscore.
            Regex r = new Regex(@"[^\u4e00-\u9fa5a-zA-Z0-9_]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 检查含有英语、数字、汉字的字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsChineseName02(string value)
        {
            // Helper.LogonNameChecked relies on this set: ASCII letters, digits and CJK
            // 0x4E00-0x9FA5. The empty string returns true.
            Regex r = new Regex(@"[^\u4e00-\u9fa5a-zA-Z0-9]");
            return !r.IsMatch(value);
        }

        /// <summary>
        /// 检查是否含有<,>,、,&,',",(,),{,},:,,,;,.,*,|
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool IsXMLDocStr(string value)
        {
            // Every entry is a single character, including the full-width 、 alongside the ASCII
            // punctuation.
            string[] fobidStrings = new string[] { "<", ">", "、", "&", "'", "\"", "(", ")", "{", "}", ":", ",", ";", ".", "*", "、", "|" };
            foreach(string chrValue in fobidStrings)
            {
                // The method returns false at the first forbidden character found, so "a.b" fails
                // on the period.
                if(value.Contains(chrValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 检查含有汉字的字节长度
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static int GetByteLength(string value)
        {
            int chinesecount = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // Only characters in 0x4E00-0x9FA5 count as wide; every other character is counted
                // once.
                if ((int)value[i] >= 0x4e00 && (int)value[i] <= 0x9fa5)
                    chinesecount++;
            }
            // Each CJK character counts as 3 and every other character as 1, so "ab中" gives 3 + 2
            // = 5.
            return value.Length + chinesecount*2;
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string FormatNum02(int value)
        {
            try
            {
                // Only 0-99 produce output: 7 gives "07" and 42 gives "42", while negatives and
                // values of 100 or more return "".
                if (0 <= value && 9 >= value)
                    return "0" + value.ToString();
                if (10 <= value && 99 >= value)
                    return value.ToString();
            }
            catch
            {
                return "";
            }
            return "";
        }
        internal static string FormatNum02(string value)
        {
            try
            {
                // IsNumber allows only ASCII digits, so a sign gives "". Leading zeros vanish in
                // the conversion, so "007" gives "07".
                if (IsNumber(value))
                {
                    // Digit text too large for int makes ToInt32 throw OverflowException, and ""
                    // makes it throw FormatException; both are caught and return "".
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum02(tmp);
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum03(int value)
        {
            try
            {
                string tmp = value.ToString();
                // Padding is chosen by the length of the decimal text: 5 gives "005", 42 gives
                // "042", and 1234 hits the default and gives "".
                switch (tmp.Length)
                {
                    case 1:
                        return "00" + tmp;
                    case 2:
                        return "0" + tmp;
                    case 3:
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

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum03(string value)
        {
            try
            {
                if (IsNumber(value))
                {
                    // "0042" converts to 42 and is then padded again to "042"; text over int range
                    // is caught and returns "".
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum03(tmp);
                }
            }
            catch
            {
            }
            return ""; 
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum04(int value)
        {
            try
            {
                // The scheme is the same at width 4: 7 gives "0007", and 12345 gives "".
                string tmp = value.ToString();
                switch (tmp.Length)
                {
                    case 1:
                        return "000" + tmp;
                    case 2:
                        return "00" + tmp;
                    case 3:
                        return "0" + tmp;
                    case 4:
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

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum04(string value)
        {
            try
            {
                if (IsNumber(value))
                {
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum04(tmp);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum05(int value)
        {
            try
            {
                // The width is 5: 123 gives "00123".
                string tmp = value.ToString();
                switch (tmp.Length)
                {
                    case 1:
                        return "0000" + tmp;
                    case 2:
                        return "000" + tmp;
                    case 3:
                        return "00" + tmp;
                    case 4:
                        return "0" + tmp;
                    case 5:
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

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum05(string value)
        {
            try
            {
                if (IsNumber(value))
                {
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum05(tmp);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum06(int value)
        {
            try
            {
                // The width is 6: 42 gives "000042", and a seven-digit value gives "".
                string tmp = value.ToString();
                switch (tmp.Length)
                {
                    case 1:
                        return "00000" + tmp;
                    case 2:
                        return "0000" + tmp;
                    case 3:
                        return "000" + tmp;
                    case 4:
                        return "00" + tmp;
                    case 5:
                        return "0" + tmp;
                    case 6:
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

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum06(string value)
        {
            try
            {
                if (IsNumber(value))
                {
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum06(tmp);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal  static string FormatNum07(int value)
        {
            try
            {
                // The width is 7: 1234 gives "0001234".
                string tmp = value.ToString();
                switch (tmp.Length)
                {
                    case 1:
                        return "000000" + tmp;
                    case 2:
                        return "00000" + tmp;
                    case 3:
                        return "0000" + tmp;
                    case 4:
                        return "000" + tmp;
                    case 5:
                        return "00" + tmp;
                    case 6:
                        return "0" + tmp;
                    case 7:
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

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string FormatNum07(string value)
        {
            try
            {
                if (IsNumber(value))
                {
                    int tmp = System.Convert.ToInt32(value);
                    return FormatNum07(tmp);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// 数字前面补0
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string FormatNum09(Int64 value)
        {
            try
            {
                // Takes an Int64 and pads to width 9: 12345 gives "000012345", and text of 10 or
                // more characters gives "".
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

  
        /// <summary>
        /// 保留小数位数，输入double直接返回
        /// </summary>
        /// <param name="value"></param>
        /// <param name="retainNum"></param>
        /// <returns></returns>
        internal static double FormatDouble(double value, UInt16 retainNum)
        {
            try
            {
                // Shifts the kept digits to the left of the point, rounds to a whole number, then
                // shifts back: 3.14159 with 2 gives 314.159, then 314, then 3.14.
                var tmp = value * Math.Pow(10, retainNum);
                // Math.Round without a mode rounds halves to even, so 0.125 with 2 gives 12.5,
                // then 12, then 0.12.
                double tmp2 = Math.Round(tmp);
                return tmp2 / Math.Pow(10, retainNum);
            }
            catch
            {
                return (double)0;
            }
        }

        /// <summary>
        /// 格式化进制转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Jinzhi">进制</param>
        /// <returns></returns>
        internal static string JinZhiConvert(Int64 value ,string Jinzhi)
        {
            // The base is chosen by the text "2", "8" or "16"; any other text, such as "10", gives
            // plain decimal.
            switch (Jinzhi)
            {
                case "2":
                    return Convert.ToString(value, 2);
                case "8":
                    return Convert.ToString(value, 8);
                case "16":
                    // Hex output is uppercased, so 255 gives "FF".
                    return Convert.ToString(value, 16).ToUpper();
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// 检验IP地址格式是否正确
        /// </summary>
        /// <param name="Ipaddre"></param>
        /// <returns></returns>
        internal static Int64 CheckIpAddre(string Ipaddre)
        {
            try
            {
                string[] _addrespage = Ipaddre.Split('.');
                // Exactly four dot-separated parts are required, so "1.2.3" and "1.2.3.4.5" are
                // rejected.
                if (_addrespage.Length == 4)
                {
                    foreach (string _addr in _addrespage)
                    {
                        // Each part must parse as a number in 0-255; text that does not parse
                        // throws, and the catch turns that into the 0219 error.
                        if (0 > long.Parse(_addr) || long.Parse(_addr) > 255)
                            throw new Exception("Error[0219]:IP地址格式不符合规范");
                    }

                    Int64 _Addre = (long.Parse(_addrespage[0]) << 24)
                                 + (long.Parse(_addrespage[1]) << 16)
                                 + (long.Parse(_addrespage[2]) << 8)
                                 + (long.Parse(_addrespage[3]));
                    return _Addre;
                }
                else
                    throw new Exception("Error[0219]:IP地址格式不符合规范");
            }
            catch
            {
                // Every failure, including the 0219 exceptions thrown above, ends here and is
                // replaced by a new exception with the same message.
                throw new Exception("Error[0219]:IP地址格式不符合规范");
            }
        }
    }
}
