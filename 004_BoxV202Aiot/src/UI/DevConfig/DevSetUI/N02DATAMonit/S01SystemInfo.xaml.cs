/*
 * Shows the device's status registers in a read-only grid and can set the device clock. Each time
 * the page becomes visible, a background thread waits one second, checks the shared IsMonitor
 * flag, and reads three SD register blocks at addresses 0, 500 and 900. It turns the words into
 * display strings: floats, signed values, dotted addresses, MAC strings and sign-and-magnitude
 * pairs. It then writes them by index into the rows of SysInfoData.Init.ObjectList that the grid
 * shows, picking the row layout from AboxInfo.Init.Basinfo.DeviceType. The clock button sends an
 * RTC configuration write through DevComm.
 */
using BasePublicLib.Comm;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S01SystemInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S01SystemInfo : Page
    {
        /// <summary>
        /// Set by every constructor, so it always holds the most recently created page.
        /// </summary>
        public static S01SystemInfo WinSelf;
        /// <summary>
        /// Written on the UI thread by Page_IsVisibleChanged and read once by the worker thread
        /// after its one-second wait.
        /// </summary>
        bool IsMonitor = false;
         
        public S01SystemInfo()
        {
            InitializeComponent();
            WinSelf = this; 
            // Runs before the grid is bound, so the bound list is the same ObjectList that
            // ReadRegValue later fills by index.
            SysInfoData.Init.RefushSysInfo();
            this.datagrid.ItemsSource = SysInfoData.Init.ObjectList;
            LanguangeHint();
        }

        /// <summary>
        /// Builds a 32-bit float from two registers, low word first, each word little-endian.
        /// Example: int1 = 0x0000 and int2 = 0x3F80 give the bytes 00 00 80 3F, which is 1.0f.
        /// </summary>
        private float UintToFloat(ushort int1, ushort int2)
        {
            Byte[] b = new Byte[4];
            try
            {
                b[3] = (Byte)((int2 >> 8) & 0xFF);
                b[2] = (Byte)(int2 & 0xFF);
                b[1] = (Byte)((int1 >> 8) & 0xFF);
                b[0] = (Byte)(int1 & 0xFF);
            }
            catch
            {
            }
            
            // BitConverter uses the machine's byte order; on little-endian Windows b[0] is the
            // least significant byte, which matches the layout filled above.
            return BitConverter.ToSingle(b, 0);
        }

        /// <summary>
        /// Each register gives two bytes, high byte first. Example: 0x001A, 0x2B3C, 0x4D5E gives
        /// "00-1A-2B-3C-4D-5E".
        /// </summary>
        private string GetMacForUshort(ushort reg1, ushort reg2, ushort reg3)
        {
            byte[] arr = new byte[6];
            arr[0] = (byte)(reg1 / 256);
            arr[1] = (byte)(reg1 % 256);
            arr[2] = (byte)(reg2 / 256);
            arr[3] = (byte)(reg2 % 256);
            arr[4] = (byte)(reg3 / 256);
            arr[5] = (byte)(reg3 % 256);

            // "X2" prints each byte as two uppercase hex digits with a leading zero, so every part
            // is exactly two characters.
            string Mac = arr[0].ToString("X2") + "-" + arr[1].ToString("X2") + "-" + arr[2].ToString("X2") + "-"
                       + arr[3].ToString("X2") + "-" + arr[4].ToString("X2") + "-" + arr[5].ToString("X2");
             
            return Mac;
        }

        /// <summary>
        /// Does a single read pass, not a loop. The page refreshes its values only when it becomes
        /// visible again and a new thread calls this method.
        /// </summary>
        private void ReadRegValue()
        {  
            // The array lengths are the register counts requested: 107 words from address 0, 5
            // from 500, 13 from 900. All indexes used below must stay inside these lengths.
            ushort[] result = new ushort[107];
            ushort[] upuiInfo = new ushort[5];
            ushort[] upuTimeInfo = new ushort[13];
            try
            {
                // The one-second delay lets a quick hide cancel the read: if IsMonitor has been
                // cleared by then, nothing is read or written.
                Thread.Sleep(1000);
                if (IsMonitor)
                {
                    // 读取SD寄存器
                    DevComm.Init.ReadRegs(XNetType.SD, 0, result);
                    // Short pauses keep the three register reads spaced apart on the device link.
                    Thread.Sleep(100);

                    // 读取UPU信号信息
                    DevComm.Init.ReadRegs(XNetType.SD, 500, upuiInfo);
                    Thread.Sleep(100);

                    // 读 UPU 时间信息
                    DevComm.Init.ReadRegs(XNetType.SD, 900, upuTimeInfo);
                    Thread.Sleep(100);

                    #region[==========数据处理区==========]
                    
                    // Registers 0–11 form six floats, each built from two registers with the low
                    // word first.
                    String T1_T0Value =  UintToFloat(result[0], result[1]).ToString();
                    String T1_V1Value = UintToFloat(result[2], result[3]).ToString();
                    String V2_V3Value = UintToFloat(result[4], result[5]).ToString();
                    String Delay35Value = UintToFloat(result[6], result[7]).ToString();
                    String LineDelayValue = UintToFloat(result[8], result[9]).ToString();
                    String PingZhangValue = UintToFloat(result[10], result[11]).ToString();
                    // The raw word is reinterpreted as a signed 16-bit value, so a raw 0xFFFF is
                    // shown as -1.
                    String CurrentValue = unchecked((short)result[20]).ToString(); 
                    String UcressGreenValue = result[21].ToString();

                    String MianV = result[30].ToString();
                    String AbV = result[31].ToString();
                    String CV = result[32].ToString();
                    String LoseV = unchecked((short)result[33]).ToString();
                    // A minus sign is always put in front. The magnitude comes from register 34,
                    // shown as its unsigned value.
                    String LoseI = "-" + result[34].ToString();

                    // Registers 40–45 are joined in order with a dash and full-width colons as
                    // separators, without zero padding.
                    String DeviceTime = result[40].ToString() + "-" + result[41].ToString() + "-" + result[42].ToString()
                                    + "  " + result[43].ToString() + "：" + result[44].ToString() + "：" + result[45].ToString();

                    // Registers 46–49 are joined with day, hour, minute and second unit words in
                    // the current language.
                    String RunningTime = result[46].ToString() + MLanguage.Switch("天", "Day")
                                       + result[47].ToString() + MLanguage.Switch("小时", "Hour")
                                       + result[48].ToString() + MLanguage.Switch("分", "Minute")
                                       + result[49].ToString() + MLanguage.Switch("秒", "Sec");

                    // Each register holds one octet, printed in decimal. A register value above
                    // 255 is printed as it is, not truncated.
                    string IPValue = result[50].ToString() + "." + result[51].ToString() + "." + result[52].ToString() + "." + result[53].ToString();
                    string NetMask = result[54].ToString() + "." + result[55].ToString() + "." + result[56].ToString() + "." + result[57].ToString();
                    string Gateway = result[58].ToString() + "." + result[59].ToString() + "." + result[60].ToString() + "." + result[61].ToString();
                    string DNS = result[62].ToString() + "." + result[63].ToString() + "." + result[64].ToString() + "." + result[65].ToString();
                    string SYS_RT = result[66].ToString() + "." + result[67].ToString() + "." + result[68].ToString() + "." + result[69].ToString();
                    // Registers 70–78 hold three MAC addresses, three registers each.
                    string MacLocal = GetMacForUshort(result[70], result[71], result[72]);
                    string MacSlave = GetMacForUshort(result[73], result[74], result[75]);
                    string MacBackup = GetMacForUshort(result[76], result[77], result[78]);
                    // Only registers 100, 101 and 104–106 are used from this range; registers
                    // 12–19, 22–29, 35–39, 79–99 and 102–103 are read but never shown.
                    string DI = result[100].ToString();
                    string DO = result[101].ToString();
                    string PTCount = result[104].ToString();
                    string APPCount = result[105].ToString();
                    string NBSatus = result[106].ToString();

                    // The five words from address 500 are shown as raw unsigned numbers.
                    string UPU_SignLightGreen = upuiInfo[0].ToString();
                    string UPU_SignLightRed = upuiInfo[1].ToString();
                    string UPU_RealY = upuiInfo[2].ToString();
                    string UPU_Yplus = upuiInfo[3].ToString();
                    string UPU_ReachY = upuiInfo[4].ToString();

                    // 读取UPU 累计时钟
                    string SUM_TIME = Convert.ToInt32(upuTimeInfo[0] + (upuTimeInfo[1] << 16)).ToString();
                    // UPU 时间相位偏差
                    string UPU_TIMEPHASE = upuTimeInfo[2] == 0 ? upuTimeInfo[3].ToString() : "-" + upuTimeInfo[3].ToString();
                    // UPU 频率偏差
                    string UPU_FreqErr = upuTimeInfo[4] == 0 ? upuTimeInfo[5].ToString() : "-" + upuTimeInfo[5].ToString();
                    // UPU 实时时间偏差
                    string UPU_RealTimeErr = upuTimeInfo[6] == 0 ? upuTimeInfo[7].ToString() : "-" + upuTimeInfo[7].ToString();
                    // UPU 累计时间偏差
                    string SUM_TIMEERR = upuTimeInfo[8] == 0 ? upuTimeInfo[9].ToString() : "-" + upuTimeInfo[9].ToString();
                    // Uses the same sign and magnitude layout with words 10 and 11.
                    string UPU_SendTimeErr = upuTimeInfo[10] == 0 ? upuTimeInfo[11].ToString() : "-" + upuTimeInfo[11].ToString();
                    // UPU 服务器播发时间
                    string UPCTL_ADJUST = unchecked((short)upuTimeInfo[12]).ToString();
                     

                    // Device type "1" fills rows 0–32 with every value except the UPU time block.
                    // Each index must line up with the row order ObjectList holds for that device
                    // type. Types other than "1" to "4" leave all rows unchanged.
                    if (AboxInfo.Init.Basinfo.DeviceType == "1")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = T1_T0Value;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = T1_V1Value;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = V2_V3Value;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = Delay35Value;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = LineDelayValue;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = PingZhangValue;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = CurrentValue ;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = UcressGreenValue;

                        SysInfoData.Init.ObjectList[8].ObjRegValue = MianV;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = AbV;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = CV;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = LoseV;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = LoseI;

                        SysInfoData.Init.ObjectList[13].ObjRegValue = DeviceTime;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = RunningTime;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = IPValue;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = NetMask;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = Gateway;
                        SysInfoData.Init.ObjectList[18].ObjRegValue = DNS;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = SYS_RT;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = MacLocal;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = MacSlave;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = MacBackup;
                        SysInfoData.Init.ObjectList[23].ObjRegValue = DI;
                        SysInfoData.Init.ObjectList[24].ObjRegValue = DO;
                        SysInfoData.Init.ObjectList[25].ObjRegValue = PTCount;
                        SysInfoData.Init.ObjectList[26].ObjRegValue = APPCount;
                        SysInfoData.Init.ObjectList[27].ObjRegValue = NBSatus;

                        SysInfoData.Init.ObjectList[28].ObjRegValue = UPU_SignLightGreen;
                        SysInfoData.Init.ObjectList[29].ObjRegValue = UPU_SignLightRed;
                        SysInfoData.Init.ObjectList[30].ObjRegValue = UPU_RealY;
                        SysInfoData.Init.ObjectList[31].ObjRegValue = UPU_Yplus;
                        SysInfoData.Init.ObjectList[32].ObjRegValue = UPU_ReachY;
                    } 
                    // Type "2" leaves out LoseI and MacBackup, so from DeviceTime on every row
                    // sits one place earlier than for type "1", and from DI on two places earlier.
                    // It fills rows 0–30.
                    if (AboxInfo.Init.Basinfo.DeviceType == "2")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = T1_T0Value;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = T1_V1Value;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = V2_V3Value;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = Delay35Value;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = LineDelayValue;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = PingZhangValue;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = CurrentValue;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = UcressGreenValue;

                        SysInfoData.Init.ObjectList[8].ObjRegValue = MianV;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = AbV;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = CV;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = LoseV;

                        SysInfoData.Init.ObjectList[12].ObjRegValue = DeviceTime;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = RunningTime;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = IPValue;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = NetMask;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = Gateway;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = DNS;
                        SysInfoData.Init.ObjectList[18].ObjRegValue = SYS_RT;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = MacLocal;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = MacSlave;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = DI;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = DO;
                        SysInfoData.Init.ObjectList[23].ObjRegValue = PTCount;
                        SysInfoData.Init.ObjectList[24].ObjRegValue = APPCount;
                        SysInfoData.Init.ObjectList[25].ObjRegValue = NBSatus;

                        SysInfoData.Init.ObjectList[26].ObjRegValue = UPU_SignLightGreen;
                        SysInfoData.Init.ObjectList[27].ObjRegValue = UPU_SignLightRed;
                        SysInfoData.Init.ObjectList[28].ObjRegValue = UPU_RealY;
                        SysInfoData.Init.ObjectList[29].ObjRegValue = UPU_Yplus;
                        SysInfoData.Init.ObjectList[30].ObjRegValue = UPU_ReachY;
                    }
                    // Type "4" has no float or current rows. It starts at the voltages and LoseV
                    // and adds the seven UPU time values as rows 23–29.
                    if (AboxInfo.Init.Basinfo.DeviceType == "4")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = MianV;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = AbV;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = CV;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = LoseV;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = DeviceTime;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = RunningTime;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = IPValue;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = NetMask;
                        SysInfoData.Init.ObjectList[8].ObjRegValue = Gateway;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = DNS;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = SYS_RT;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = MacLocal;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = MacSlave;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = DI;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = DO;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = PTCount;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = APPCount;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = NBSatus;

                        SysInfoData.Init.ObjectList[18].ObjRegValue = UPU_SignLightGreen;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = UPU_SignLightRed;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = UPU_RealY;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = UPU_Yplus;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = UPU_ReachY;
                        SysInfoData.Init.ObjectList[23].ObjRegValue = SUM_TIME;
                        SysInfoData.Init.ObjectList[24].ObjRegValue = UPU_TIMEPHASE;
                        SysInfoData.Init.ObjectList[25].ObjRegValue = UPU_FreqErr;
                        SysInfoData.Init.ObjectList[26].ObjRegValue = UPU_RealTimeErr;
                        SysInfoData.Init.ObjectList[27].ObjRegValue = SUM_TIMEERR;
                        SysInfoData.Init.ObjectList[28].ObjRegValue = UPU_SendTimeErr;
                        SysInfoData.Init.ObjectList[29].ObjRegValue = UPCTL_ADJUST;
                    }
                    // Type "3" has the same layout as type "4" up to row 22, but shows LoseI where
                    // type "4" shows LoseV, and it has no UPU time rows.
                    if (AboxInfo.Init.Basinfo.DeviceType == "3")
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = MianV;
                        SysInfoData.Init.ObjectList[1].ObjRegValue = AbV;
                        SysInfoData.Init.ObjectList[2].ObjRegValue = CV;
                        SysInfoData.Init.ObjectList[3].ObjRegValue = LoseI;
                        SysInfoData.Init.ObjectList[4].ObjRegValue = DeviceTime;
                        SysInfoData.Init.ObjectList[5].ObjRegValue = RunningTime;
                        SysInfoData.Init.ObjectList[6].ObjRegValue = IPValue;
                        SysInfoData.Init.ObjectList[7].ObjRegValue = NetMask;
                        SysInfoData.Init.ObjectList[8].ObjRegValue = Gateway;
                        SysInfoData.Init.ObjectList[9].ObjRegValue = DNS;
                        SysInfoData.Init.ObjectList[10].ObjRegValue = SYS_RT;
                        SysInfoData.Init.ObjectList[11].ObjRegValue = MacLocal;
                        SysInfoData.Init.ObjectList[12].ObjRegValue = MacSlave;
                        SysInfoData.Init.ObjectList[13].ObjRegValue = DI;
                        SysInfoData.Init.ObjectList[14].ObjRegValue = DO;
                        SysInfoData.Init.ObjectList[15].ObjRegValue = PTCount;
                        SysInfoData.Init.ObjectList[16].ObjRegValue = APPCount;
                        SysInfoData.Init.ObjectList[17].ObjRegValue = NBSatus;

                        SysInfoData.Init.ObjectList[18].ObjRegValue = UPU_SignLightGreen;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = UPU_SignLightRed;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = UPU_RealY;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = UPU_Yplus;
                        SysInfoData.Init.ObjectList[22].ObjRegValue = UPU_ReachY;
                    }

                    #endregion 
                } 
            }
            catch (Exception ex)
            {
                // Any failure, whether a register read or an ObjectList
                // shorter than the chosen layout, ends the pass here. Rows already assigned keep
                // their new values.
                MsgHint.Show(MLanguage.Switch("读取系统信息失败: \r\n","Failed to read system information: \r\n") + ex.Message);
            } 
        }





        #region[初始化语言]
        /// <summary>
        /// The Chinese texts come from the XAML; for any other language the column headers, button
        /// and hint are overwritten.
        /// </summary>
        private void LanguangeHint()
        {
            // 系统信息界面
            if (MLanguage.IsChinese)
            {
                // 中文不用转换
            }
            else
            {
                dgridName.Header = "Describe";
                dgridRegist.Header = "Reg";
                dgridRegValue.Header = "Value";
                dgridReMark.Header = "Remarks";
                btnSysTime.Content = "lock-in time";
                lbHint.Content = "When the Box is disconnected, synchronize the local time of the computer to the Box";
            }
        }
        #endregion

        #region[=====线程管理=====]
        /// <summary>
        /// Every change to visible starts a new background thread, so the page does not keep the
        /// process alive at exit. Hiding only clears IsMonitor; a thread still in its one-second
        /// wait then skips its read.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                IsMonitor = true;
                Thread threadMonitor = new Thread(ReadRegValue);
                threadMonitor.IsBackground = true;
                threadMonitor.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }
        #endregion

        /// <summary>
        /// Sets the device clock on demand, separate from the monitoring thread.
        /// </summary>
        private void btnSysTime_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the shared AboxInfo.Init with ConfigType.RTC to DevComm. The success
                // message appears only when the write returns without an exception; otherwise the
                // exception text follows the failure prefix.
                DevComm.Init.WriteConfig(ConfigType.RTC, Business.ConfigDoc.AboxInfo.Init);
                MsgHint.Show(MLanguage.Switch("同步时钟信息成功！","Synchronization of clock information succeeded!"));
            }
            catch (Exception ex)
            {

                MsgHint.Show(MLanguage.Switch("时间同步失败：\r\n","Time synchronization failed: \r\n") +ex.Message);
            }
        }
    }
}
