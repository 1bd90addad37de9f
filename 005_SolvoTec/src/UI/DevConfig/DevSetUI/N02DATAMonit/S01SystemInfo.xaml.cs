/*
 * Shows the box's system information as rows of SysInfoData.Init.ObjectList, whose ObjRegValue is
 * bound to the value column. Each time the page becomes visible, a background thread waits one
 * second and then reads registers 0 to 106 and 500 to 504 over TCP, once. It turns them into text
 * (floats, date and time, IP and MAC addresses, link flags) and writes that text into the list
 * rows. Which row gets which value depends on AboxInfo.Init.Basinfo.DeviceType, because each
 * type's list holds a different set of rows. IsMonitor, set by the visibility handler, lets a
 * thread whose page was hidden again skip its read. The button writes an RTC configuration to the
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using SolvoTec.Business;
using SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit;
using SolvoTec.Business.ConfigDoc;
using BasePublicLib.Comm;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S01SystemInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S01SystemInfo : System.Windows.Controls.Page
    {
        /// <summary>
        /// Points at the most recently constructed page.
        /// </summary>
        public static S01SystemInfo WinSelf;
        /// <summary>
        /// True while the page is visible. The worker thread running ReadRegValue reads it before
        /// it touches the box.
        /// </summary>
        bool IsMonitor;
        public S01SystemInfo()
        {
            InitializeComponent();
            WinSelf = this;
            // Refreshes the shared list before the grid is bound to it. ReadRegValue later indexes
            // into these rows by position.
            SysInfoData.Init.RefushSysInfo();
            datagrid.ItemsSource = SysInfoData.Init.ObjectList;
            LanguangeHint();
        }

        /// <summary>
        /// 数据转换浮点
        /// </summary>
        /// <param name="int1"></param>
        /// <param name="int2"></param>
        /// <returns></returns>
        private float UintToFloat(UInt16 int1, UInt16 int2)
        {
            // int1 supplies the two low bytes and int2 the two high bytes. BitConverter reads them
            // in machine byte order, so on a little-endian PC int2 carries the sign, the exponent
            // and the top of the mantissa. Example: int1 = 0x0000 and int2 = 0x3F80 give bytes 00
            // 00 80 3F, which is 1.0f.
            Byte[] myByte = new Byte[4];
            try
            {
                myByte[3] = (Byte)((int2 >> 8) & 0xFF);
                myByte[2] = (Byte)(int2 & 0xFF);
                myByte[1] = (Byte)((int1 >> 8) & 0xFF);
                myByte[0] = (Byte)(int1 & 0xFF);
            }
            catch
            {
            }
            return BitConverter.ToSingle(myByte, 0);
        }

        private string GetMacForUshort(UInt16 reg1, UInt16 reg2, UInt16 reg3)
        {
            // Each register holds two MAC bytes, high byte first. For example, reg1 = 0x001A gives
            // 00-1A as the first two groups, and the three registers make six hex pairs joined by
            // hyphens.
            Byte[] MacByte = new Byte[6];
            MacByte[0] = (Byte)(reg1 / 256);
            MacByte[1] = (Byte)(reg1 % 256);
            MacByte[2] = (Byte)(reg2 / 256);
            MacByte[3] = (Byte)(reg2 % 256);
            MacByte[4] = (Byte)(reg3 / 256);
            MacByte[5] = (Byte)(reg3 % 256);
            string strMac = MacByte[0].ToString("X2") + "-" + MacByte[1].ToString("X2") + "-" + MacByte[2].ToString("X2") + "-" + MacByte[3].ToString("X2") + "-" + MacByte[4].ToString("X2") + "-" + MacByte[5].ToString("X2");
            return strMac;
        }

        private void ReadRegValue()
        {
            // 107 entries, so one read from offset 0 fills every index up to 106, where the PLC
            // link flags sit. The second buffer takes five values from offset 500.
            UInt16[] RegBuf = new UInt16[107];
            UInt16[] RegBuf1 = new UInt16[5];
            try
            {
                // The delay comes before the IsMonitor check, so a page hidden again within this
                // second skips the read.
                Thread.Sleep(1000);
                if (IsMonitor)
                {
                    // An exception from either read, or from any conversion below, goes to the
                    // catch. It shows one message and leaves every row unchanged, because the rows
                    // are written only after all values have been built.
                    DevComm.Init.ReadRegs(XNetType.TCP, 0, RegBuf);
                    Thread.Sleep(100);
                    DevComm.Init.ReadRegs(XNetType.TCP, 500, RegBuf1);
                    Thread.Sleep(100);
                    // Each pair of neighbouring registers becomes one float through UintToFloat,
                    // with the lower index as the low word.
                    string _SumRunDays = UintToFloat(RegBuf[0], RegBuf[1]).ToString();
                    string _SumTemp_Heat = UintToFloat(RegBuf[2], RegBuf[3]).ToString();
                    string _LastTgvValue = UintToFloat(RegBuf[4], RegBuf[5]).ToString();
                    string _SumElectre_Use = UintToFloat(RegBuf[6], RegBuf[7]).ToString();
                    string _MontEnerConsum = UintToFloat(RegBuf[8], RegBuf[9]).ToString();//月电量
                    string _MontTempConsum = UintToFloat(RegBuf[10], RegBuf[11]).ToString();//月热量
                    // The unchecked Int16 cast reads the register as a signed value, so register
                    // values above 32767 become negative numbers.
                    string _DeviceType = unchecked((short)RegBuf[20]).ToString();
                    string _Monitor_dt = RegBuf[21].ToString();

                    string _SoftVerMain = RegBuf[30].ToString();
                    string _SoftVerSub = RegBuf[31].ToString();
                    string _SoftVerDate = RegBuf[32].ToString();
                    string _TempZone = unchecked((short)RegBuf[33]).ToString();
                    // The minus sign is put in front of the converted value, so a register of 8
                    // shows as -8 and a register of 0 shows as -0.
                    string _TimeZone = "-" + unchecked((short)RegBuf[34]).ToString();

                    // Registers 40 to 45 are joined into date and time text without zero padding,
                    // so 9 shows as 9 and not 09. The time parts use a full-width colon.
                    string _BoxSys_Dt = RegBuf[40] + "-" + RegBuf[41] + "-" + RegBuf[42] + "  " + RegBuf[43] + "：" + RegBuf[44] + "：" + RegBuf[45];
                    // Registers 46 to 49 are followed by unit words for day, hour, minute and
                    // second in the current language.
                    string _BoxSys_RunTime = RegBuf[46] + MLanguage.Switch("天", "Day") + RegBuf[47] + MLanguage.Switch("小时", "Hour")
                        + RegBuf[48] + MLanguage.Switch("分", "Minute") + RegBuf[49] + MLanguage.Switch("秒", "Sec");
                    // Each address takes four neighbouring registers, one decimal octet each; 192,
                    // 168, 1 and 10 give 192.168.1.10.
                    string _BoxIp = RegBuf[50] + "." + RegBuf[51] + "." + RegBuf[52] + "." + RegBuf[53];
                    string _BoxSubmask = RegBuf[54] + "." + RegBuf[55] + "." + RegBuf[56] + "." + RegBuf[57];
                    string _BoxGateWayIp = RegBuf[58] + "." + RegBuf[59] + "." + RegBuf[60] + "." + RegBuf[61];
                    string _BoxDnsIp = RegBuf[62] + "." + RegBuf[63] + "." + RegBuf[64] + "." + RegBuf[65];
                    string _BoxBroadIp = RegBuf[66] + "." + RegBuf[67] + "." + RegBuf[68] + "." + RegBuf[69];
                    string _BoxMacCode = GetMacForUshort(RegBuf[70], RegBuf[71], RegBuf[72]);
                    string _BoxBackMacCode = GetMacForUshort(RegBuf[73], RegBuf[74], RegBuf[75]);
                    string _BoxMqttMacCode = GetMacForUshort(RegBuf[76], RegBuf[77], RegBuf[78]);
                    string _PlcReady = RegBuf[100].ToString();
                    string _PlcType = RegBuf[101].ToString();
                    string _PlcLink1 = RegBuf[104].ToString();
                    string _PlcLink2 = RegBuf[105].ToString();
                    string _PlcLink3 = RegBuf[106].ToString();

                    string _MqttLink1 = RegBuf1[0].ToString();
                    string _MqttLink2 = RegBuf1[1].ToString();
                    string _ModbusSLink1 = RegBuf1[2].ToString();
                    string _ModbusSLink2 = RegBuf1[3].ToString();
                    string _ModbusSLink3 = RegBuf1[4].ToString();

                    // The index positions in each block must match the row order ObjectList has
                    // for that device type. Type 1 fills 25 rows, including both zone values and
                    // the third MAC. Types 2 and 3 fill 23 rows each. Any other DeviceType writes
                    // nothing.
                    if (AboxInfo.Init.Basinfo.DeviceType == "1")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = _SoftVerMain;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = _SoftVerSub;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = _SoftVerDate;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = _TempZone;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = _TimeZone;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = _BoxSys_Dt;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = _BoxSys_RunTime;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = _BoxIp;
                        SysInfoData.Init.ObjectList[8].ObjRegValue = _BoxSubmask;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = _BoxGateWayIp;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = _BoxDnsIp;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = _BoxBroadIp;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = _BoxMacCode;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = _BoxBackMacCode;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = _BoxMqttMacCode;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = _PlcReady;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = _PlcType;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = _PlcLink1;
                        SysInfoData.Init.ObjectList[18].ObjRegValue = _PlcLink2;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = _PlcLink3;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = _MqttLink1;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = _MqttLink2;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = _ModbusSLink1;
                        SysInfoData.Init.ObjectList[23].ObjRegValue = _ModbusSLink2;
                        SysInfoData.Init.ObjectList[24].ObjRegValue = _ModbusSLink3;
                    }
                    // Leaves out the time zone and the third MAC. From the box date onward the
                    // rows sit one place earlier than for type 1, and from PlcReady onward two
                    // places earlier.
                    if (AboxInfo.Init.Basinfo.DeviceType == "2")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = _SoftVerMain;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = _SoftVerSub;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = _SoftVerDate;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = _TempZone;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = _BoxSys_Dt;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = _BoxSys_RunTime;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = _BoxIp;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = _BoxSubmask;
                        SysInfoData.Init.ObjectList[8].ObjRegValue = _BoxGateWayIp;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = _BoxDnsIp;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = _BoxBroadIp;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = _BoxMacCode;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = _BoxBackMacCode;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = _PlcReady;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = _PlcType;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = _PlcLink1;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = _PlcLink2;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = _PlcLink3;
                        SysInfoData.Init.ObjectList[18].ObjRegValue = _MqttLink1;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = _MqttLink2;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = _ModbusSLink1;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = _ModbusSLink2;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = _ModbusSLink3;
                    }
                    // Same positions as type 2, except row 3 holds the time zone in place of the
                    // temperature zone.
                    if (AboxInfo.Init.Basinfo.DeviceType == "3")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = _SoftVerMain;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = _SoftVerSub;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = _SoftVerDate;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = _TimeZone;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = _BoxSys_Dt;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = _BoxSys_RunTime;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = _BoxIp;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = _BoxSubmask;
                        SysInfoData.Init.ObjectList[8].ObjRegValue = _BoxGateWayIp;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = _BoxDnsIp;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = _BoxBroadIp;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = _BoxMacCode;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = _BoxBackMacCode;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = _PlcReady;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = _PlcType;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = _PlcLink1;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = _PlcLink2;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = _PlcLink3;
                        SysInfoData.Init.ObjectList[18].ObjRegValue = _MqttLink1;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = _MqttLink2;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = _ModbusSLink1;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = _ModbusSLink2;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = _ModbusSLink3;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("读取系统信息失败: \r\n", "Failed to read system information: \r\n") + ex.Message);
            }
        }

        private void LanguangeHint()
        {
            // Only English replaces the Chinese captions set in the XAML.
            if (!MLanguage.IsChinese)
            {
                dgridName.Header = "Describe";
                dgridRegist.Header = "Reg";
                dgridRegValue.Header = "Value";
                dgridReMark.Header = "Remarks";

                btnSysTime.Content = "lock-in time";
                lbHint.Content = "When the Box is disconnected, synchronize the local time of the computer to the Box";
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Every time the page becomes visible, a new background thread starts for one read,
            // and IsBackground keeps that thread from holding the process open. Hiding the page
            // only clears IsMonitor, so a thread that has already passed its check still finishes
            // its read.
            if (this.IsVisible)
            {
                IsMonitor = true;
                Thread theadReadValue = new Thread(ReadRegValue);
                theadReadValue.IsBackground = true;
                theadReadValue.Start();
            }
            else IsMonitor = false;

        }

        //写入系统时间
        private void btnSysTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the RTC configuration built from AboxInfo.Init. The success message
                // follows only if WriteConfig returns without throwing.
                DevComm.Init.WriteConfig(ConfigType.RTC, AboxInfo.Init);
                MsgHint.Show(MLanguage.Switch("同步时钟信息成功！", "Synchronization of clock information succeeded!"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("时间同步失败：\r\n", "Time synchronization failed: \r\n") + ex.Message);
            }
        }
    }
}
