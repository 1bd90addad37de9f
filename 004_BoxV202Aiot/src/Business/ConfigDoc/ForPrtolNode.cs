/*
 * PrtolNode is one object-mapping row whose range and display offsets are kept as text and turned
 * into numbers when read. StartValue is read in the base given by ViewPower and combined with the
 * ValueMin to ValueMax span, using the static base-conversion helpers. ABoxBase holds a gateway
 * box's identity, network mode and versions. RefreshShowInfo derives its display type and version
 * text from those fields.
 */
using System;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    internal class PrtolNode
    {
        /// <summary>
        /// 配置对象名称
        /// </summary>
        public string SelsctDataFormat { get; set; }
        /// <summary>
        /// 对象名称
        /// </summary>
        public string SelsctObjName { get; set; }
        public string ObjectNumScale { get; set; }
        /// <summary>
        /// 映射对象名称
        /// </summary>
        public string MapObjectName { get; set; }
        /// <summary>
        /// 最小值:初始时为0
        /// </summary>
        public string ValueMin { get { try { System.Convert.ToInt32(_valueMin); } catch { _valueMin = "0"; } return _valueMin; } set { _valueMin = value; } }
        /// <summary>
        /// 最大值
        /// </summary>
        public string ValueMax { get; set; }

        /// <summary>
        /// 实际采集值的地址偏移量
        /// </summary>
        public long ShowValueMin
        {
            get
            {
                string StartValuetool = StartValue;
                // Keeps the text before the dot, so "12.5" becomes "12".
                if (StartValue.Contains("."))
                {
                    StartValuetool = StartValue.Substring(0, StartValue.IndexOf("."));
                }
                // SysConvert returns "" for a digit that is invalid in the base, and
                // Convert.ToInt64("") then throws FormatException. For example, StartValue "1A"
                // with ViewPower "16" gives 26.
                return System.Convert.ToInt64(SysConvert(StartValuetool, ViewPower));
            }
        }
        /// <summary>
        /// 实际采集值的地址偏移量+最大值
        /// </summary>
        public long ShowValueMax
        {
            get
            {
                long runReturn = 0;
                try
                {
                    // If either bound is not an integer, runReturn stays 0 and the getter returns
                    // 0.
                    runReturn = System.Convert.ToInt64(ValueMax) - System.Convert.ToInt64(ValueMin);
                }
                catch
                {
                }
                // A range that is not positive yields 0 rather than the start offset. For example,
                // ValueMax "100", ValueMin "0", StartValue "A" and ViewPower "16" give 100 + 10 =
                // 110.
                if (runReturn > 0)
                {
                    return runReturn + ShowValueMin;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 是够可读标志位
        /// </summary>
        public string ReadOnly { get; set; }
        /// <summary>
        /// Backing for ViewPower, whose getter fills in and stores "10" when this is null.
        /// </summary>
        public string _viewpower;
        /// <summary>
        /// 显示位置的基础进制
        /// </summary>
        public string ViewPower { get { if (_viewpower == null) _viewpower = "10"; return _viewpower; } set { _viewpower = value; } }

        /// <summary>
        /// Backing for StartValue, whose getter fills in and stores "0" when this is null.
        /// </summary>
        string _starrtvalue;
        /// <summary>
        /// 显示的位置
        /// </summary>
        public string StartValue { get { if (_starrtvalue == null) _starrtvalue = "0"; return _starrtvalue; } set { _starrtvalue = value; } }

        /// <summary>
        /// Backing for ValueMin, whose getter replaces and stores "0" when this text does not
        /// convert to an Int32, so the replacement persists.
        /// </summary>
        string _valueMin;
        /// <summary>
        /// 增量
        /// </summary>
        public string Increment { get; set; }
        /// <summary>
        /// 小数的最大值
        /// </summary>
        public string MaxDecimalNum { get; set; }
        /// <summary>
        /// 最大的显示值
        /// </summary>
        public string MaxNumOneCmd { get; set; }
        #region 转换进制

        /// <summary>
        /// 根据给的指来进行进制转换
        /// </summary>
        /// <param name="ConverNum">待转换的值</param>
        /// <param name="Jinzhi">要转换为几进制数</param>
        /// <returns>转换结果</returns>
        public static string SysConvert(string ConverNum, string Jinzhi)
        {
            // Jinzhi is the base the input is written in, and the result is its value as decimal
            // text. Any exception, such as a non-numeric base or a character like "G", returns "".
            try
            {
                int jinzhi = System.Convert.ToInt32(Jinzhi);//把2，8，10，16转换为数值类型
                long num = 0;
                // i walks from the last character and j counts its place from the right, so
                // position j weighs jinzhi to the power j.
                for (int i = ConverNum.Length - 1, j = 0; i >= 0; i--, j++)
                {
                    int temp = 0;//用来接收转换过来的值
                    // Letters A to F, in either case, map to 10 to 15. Any other character must be
                    // a single decimal digit.
                    if (jinzhi == 16)
                    {
                        switch (ConverNum.Substring(i, 1).ToUpper())
                        {
                            case "A":
                                temp = 10;
                                break;
                            case "B":
                                temp = 11;
                                break;
                            case "C":
                                temp = 12;
                                break;
                            case "D":
                                temp = 13;
                                break;
                            case "E":
                                temp = 14;
                                break;
                            case "F":
                                temp = 15;
                                break;
                            default:
                                temp = System.Convert.ToInt32(ConverNum.Substring(i, 1));
                                break;
                        }
                    }
                    else if (jinzhi == 10)
                    {
                        // Base 10 returns on the first pass with the whole string read as a
                        // double, so "3.5" stays "3.5". An empty input skips the loop entirely and
                        // returns "0".
                        double tempnum = System.Convert.ToDouble(ConverNum);
                        return tempnum.ToString();
                    }
                    else
                    {
                        temp = System.Convert.ToInt32(ConverNum.Substring(i, 1));
                        // A digit not below the base returns "", so "12" in base 2 fails.
                        if (temp >= jinzhi)
                        {
                            return "";
                        }

                    }
                    // Adds the digit times its place weight. For example, "101" in base 2 gives 1
                    // + 0 + 4 = 5.
                    num = System.Convert.ToInt64(num + (temp) * (System.Math.Pow(jinzhi, j)));
                }
                return num.ToString();//返回数值
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 根据给的指来进行进制转换
        /// </summary>
        /// <param name="ConverNum">待转换的值</param>
        /// <param name="Jinzhi">要转换为几进制数</param>
        /// <returns>转换结果</returns>
        public static long NumConvert(string ConverNum, string Jinzhi)
        {
            // Like SysConvert, but without error handling or hex letters. Every character goes
            // through Convert.ToInt32, so letters or a non-numeric base throw FormatException. For
            // example, "17" in base 8 gives 7 + 8 = 15.
            int jinzhi = System.Convert.ToInt32(Jinzhi);//把2，8，10，16转换为数值类型
            long num = 0;
            string myCorver = ConverNum;
            for (int i = myCorver.Length - 1, j = 0; i >= 0; i--, j++)
            {
                num = System.Convert.ToInt64(num + (System.Convert.ToInt32(myCorver.Substring(i, 1))) * (System.Math.Pow(jinzhi, j)));

            }

            return num;
        }
        /// <summary>
        /// Converts in the other direction, from a number to text in the given base.
        /// Convert.ToString accepts only bases 2, 8, 10 and 16 and writes hex in lowercase, so 26
        /// with "16" gives "1a". SysConvert upper-cases letters, so it reads "1a" back as 26.
        /// </summary>
        public static string ScaleConver(long num, string scale)
        {
            int jinzhi = System.Convert.ToInt32(scale);
            return System.Convert.ToString(num, jinzhi);
        }
        #endregion
    }

    /// <summary>
    /// 基类：通信盒子
    /// </summary>
    public class ABoxBase
    {
        /// <summary>
        /// Box的设备名称
        /// </summary>
        public string LocalName { get; set; }
        /// <summary>
        /// SIM卡的ICCID号
        /// </summary>
        public string Iccid { get; set; }
        /// <summary>
        /// 设备的型号
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备的类型名称
        /// </summary>
        public string DevTypeStr { get; set; }
        /// <summary>
        /// 工作模式:5G or wifi or line
        /// </summary>
        public string WorkMode { get; set; }
        /// <summary>
        /// 工作模式优先级列表可用当前使用的优先级最高
        /// </summary>
        public string HmiWorkModeNum
        {
            // The setter is write-only. "1", "2" and "3" select 5G, WiFi and wired. Any other
            // value leaves WorkMode unchanged.
            set
            {
                if (value == "1")
                    WorkMode = "5G";
                else if (value == "2")
                    WorkMode = "WiFi";
                if (value == "3")
                    WorkMode = "有线";
            }
        }
        /// <summary>
        /// Box的优先级
        /// </summary>
        public string Priority { get; set; }
        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string DeviceIP { get; set; }
        /// <summary>
        /// 设备访问密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 设备标识符
        /// </summary>
        public string DeviceID { get; set; }
        /// <summary>
        /// 硬件型号
        /// </summary>
        public string HardVersion { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftVersion { get; set; }
        /// <summary>
        /// 主机软件版本
        /// </summary>
        public ushort[] SoftVerArry
        {
            get
            {
                // Every "V" is removed and the first three dot parts are converted, so "V1.2.3"
                // gives [1, 2, 3] and any further parts are ignored. Fewer than three parts throws
                // IndexOutOfRangeException, and a part above 65535 throws OverflowException.
                var softStr = SoftVersion.Replace("V", "").Split('.');
                ushort[] SoftVer = new ushort[3];
                for (int rank = 0; rank < 3; rank++)
                {
                    SoftVer[rank] = Convert.ToUInt16(softStr[rank]);
                }
                return SoftVer;
            }
        }
        /// <summary>
        /// 可以用来显示的版本信息
        /// </summary>
        public string VersionInfo { get; set; }
        /// <summary>
        /// 自定义信息
        /// </summary>
        public string CustomInfo { get; set; }
        /// <summary>
        /// 客户ID号
        /// </summary>
        public string CustomerID { get; set; }
        /// <summary>
        /// 客户软件版本号
        /// </summary>
        public string CustomerVersion { get; set; }
        /// <summary>
        /// 是否为XNet读出来的设备
        /// </summary>
        public bool IsXnetScan { get; set; }
        /// <summary>
        /// 物联网卡信息
        /// </summary>
        public Iotcard IotCardObj { get; set; }
        /// <summary>
        /// Recomputes the display fields, so it must run after DeviceType, HardVersion, SoftVersion
        /// and CustomerID are set.
        /// </summary>
        public void RefreshShowInfo()
        {
            // A device type not in the map is shown as "ABox".
            if (LoadParam.Init.DeviceTypeMap.ContainsKey(DeviceType))
                DevTypeStr = LoadParam.Init.DeviceTypeMap[DeviceType];
            else
                DevTypeStr = "ABox";
            var tmp = SoftVersion.Split('.');
            VersionInfo = HardVersion + "/" + tmp[0] + "." + tmp[1] + "." + tmp[2];
            CustomInfo = CustomerID;
        }
        public string BoxType { get; set; }
    }
}
