/*
 * Describes how one protocol object is shown, keeping every setting as a string, and converts
 * numbers between bases. ViewPower is the base used for display (default "10") and StartValue is
 * the first shown value (default "0"). ShowValueMin and ShowValueMax derive the shown range from
 * these together with ValueMin and ValueMax. The static helpers SysConvert, NumConvert and
 * ScaleConver do the text-to-number and number-to-text base conversions.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace SolvoTec.Business.ConfigDoc
{
    class PrtolNode
    {
        public string SelsctDataFormat { get; set; }
        public string SelsctObjName { get; set; }
        public string Increment { get; set; }
        public string MaxDecimalNum { get; set; }
        public string MaxNumOneCmd { get; set; }
        public string ObjectNumScale { get; set; }
        public string _viewpower;
        public string ViewPower
        {
            get
            {
                if (_viewpower == null)
                {
                    _viewpower = "10";
                }
                return _viewpower;
            }
            set
            {
                _viewpower = value;
            }
        }
        private string _starrtvalue;
        public string StartValue
        {
            get
            {
                if (_starrtvalue == null)
                {
                    _starrtvalue = "0";
                }
                return _starrtvalue;
            }
            set
            {
                _starrtvalue = value;
            }
        }
        public string MapObjectName { get; set; }
        private string _valueMin;
        /// <summary>
        /// A value that Convert.ToInt32 rejects, such as "abc", is replaced by "0" and kept. Null
        /// passes through unchanged, because Convert.ToInt32 reads a null string as 0.
        /// </summary>
        public string ValueMin
        {
            get
            {
                try
                {
                    var num_Min = Convert.ToInt32(_valueMin);
                }
                catch
                {
                    _valueMin = "0";
                }
                return _valueMin;
            }
            set
            {
                _valueMin = value;
            }
        }
        public string ValueMax { get; set; }
        /// <summary>
        /// StartValue is read in base ViewPower; for example, "1A" with ViewPower "16" gives 26.
        /// When StartValue contains a dot, only the text before the dot is passed to
        /// SysConvert.
        /// </summary>
        public long ShowValueMin
        {
            get
            {
                var startnum = StartValue;
                if (StartValue.Contains("."))
                {
                    startnum = StartValue.Substring(0, StartValue.IndexOf("."));
                } 
                return Convert.ToInt64(SysConvert(startnum, ViewPower));
            }
        }
        /// <summary>
        /// The shown maximum is the span ValueMax minus ValueMin, shifted up by ShowValueMin. For
        /// example, ValueMax "100", ValueMin "20" and StartValue "5" in base 10 give 85. A span
        /// that is zero, negative or not parsable returns 0.
        /// </summary>
        public long ShowValueMax
        {
            get
            {
                long value = 0;
                try
                {
                    value = Convert.ToInt64(ValueMax) - Convert.ToInt64(ValueMin);
                }
                catch { }
                if (value > 0)
                {
                    return value + ShowValueMin;
                }
                else return 0;

            }
        }
        public string ReadOnly { get; set; }
        //进制转换：正整数，故不判断符号
        public static string SysConvert(string ConverNum, string Jinzhi)
        {
            // Digits are read right to left, each adding digit times base to the power of its
            // position, so "101" in base 2 gives 5. Base 16 maps A to F in either case. Base 10
            // skips the loop and returns the whole text parsed as a double. For other bases, a
            // digit not below the base, such as "9" in base 8, returns "". Any parse failure also
            // returns "".
            try
            {
                var jinzhi = Convert.ToInt32(Jinzhi);
                long result = 0;
                for (int i = ConverNum.Length - 1, j = 0; i >= 0; i--, j++)
                {
                    var digit = 0;
                    if (jinzhi == 16)
                    {
                        switch (ConverNum.Substring(i, 1).ToUpper())
                        {
                            case "A":
                                digit = 10;
                                break;
                            case "B":
                                digit = 11;
                                break;
                            case "C":
                                digit = 12;
                                break;
                            case "D":
                                digit = 13;
                                break;
                            case "E":
                                digit = 14;
                                break;
                            case "F":
                                digit = 15;
                                break;
                            default:
                                digit = Convert.ToInt32(ConverNum.Substring(i, 1));
                                break;
                        }
                    }
                    else
                    {
                        if (jinzhi == 10)
                        {
                            var num = Convert.ToDouble(ConverNum);
                            return num.ToString();
                        }
                        digit = Convert.ToInt32(ConverNum.Substring(i, 1));
                        if (digit >= jinzhi)
                        {
                            return "";
                        }
                    }
                    result = Convert.ToInt64(result + digit * Math.Pow(jinzhi, j));
                }
                return result.ToString();
            }
            catch
            {
                return "";
            }
        }
        public static long NumConvert(string ConverNum, string Jinzhi)
        {
            // Sums the digits right to left in the same way, but without letter digits or a digit
            // range check, so "17" in base 8 gives 15. Exceptions are not caught here.
            var jinzhi = Convert.ToInt32(Jinzhi);
            long result = 0;
            var num = ConverNum;
            for (int i = num.Length - 1, j = 0; i >= 0; i--, j++)
            {
                result = Convert.ToInt64(result + Convert.ToInt32(num.Substring(i, 1)) * Math.Pow(jinzhi, j));
            }
            return result;
        }
        //bin\\8\\10\\16 只能输入到64位
        public static string ScaleConver(long num, string scale)
        {
            // Convert.ToString accepts only bases 2, 8, 10 and 16 and throws for any other.
            var jz = Convert.ToInt32(scale);
            return Convert.ToString(num, jz);
        }
    }
}
