/*
 * Shows one table of device system data read from 80 input registers starting at address 0. Each
 * time the page becomes visible, a background thread waits one second, reads the registers locally
 * or remotely, decodes them into display strings and writes them into the shared DataGridSysInfo
 * row list that the grid is bound to. Which rows receive which values depends on SoftVersion1 and
 * DevType. The IsMonitor flag, set by the visibility handler, is the only state shared with the
 * thread. A failed read or decode shows one message and leaves the previous values in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using BoxV2_02.Business;
using XNetClient;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S05z1SysinfoGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S05z1SysinfoGrid : Page
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new page overwrites it.
        /// </summary>
        public static S05z1SysinfoGrid WinSelf;
        /// <summary>
        /// True while the page is visible. The read thread checks it only once, after its
        /// one-second wait, so a page hidden within that second skips the read.
        /// </summary>
        private bool IsMonitor;
        /// <summary>
        /// Joins two 16-bit registers into a 32-bit float with int1 as the low word and int2 as the
        /// high word. Example: int1 = 0x0000 and int2 = 0x3F80 give bytes 00 00 80 3F, which
        /// BitConverter reads as 1.0 on a little-endian machine.
        /// </summary>
        private float UintToFloat(UInt16 int1, UInt16 int2)
        {
            byte[] bt = new byte[4];
            try
            {
                bt[3] = (byte)((int2 >> 8) & 255);
                bt[2] = (byte)(int2 & 255);
                bt[1] = (byte)((int1 >> 8) & 255);
                bt[0] = (byte)(int1 & 255);
            }
            catch { }

            return System.BitConverter.ToSingle(bt, 0);
        }
        /// <summary>
        /// Formats three registers as six hex byte pairs, high byte first within each register.
        /// Example: reg1 = 0x001A gives "00-1A" as the first two pairs.
        /// </summary>
        private string GetMacForUshort(UInt16 reg1, UInt16 reg2, UInt16 reg3)
        {
            byte[] bt = new byte[6];
            bt[0] = (byte)(reg1 / 256);
            bt[1] = (byte)(reg1 % 256);
            bt[2] = (byte)(reg2 / 256);
            bt[3] = (byte)(reg2 % 256);
            bt[4] = (byte)(reg3 / 256);
            bt[5] = (byte)(reg3 % 256);
            string mac = (bt[0].ToString("X2") + "-" + bt[1].ToString("X2") + "-" + bt[2].ToString("X2") + "-"
                + bt[3].ToString("X2") + "-" + bt[4].ToString("X2") + "-" + bt[5].ToString("X2"));
            return mac;
        }
        /// <summary>
        /// Performs one pass per call. It does not loop, so the table refreshes only when the page
        /// is shown again.
        /// </summary>
        private void ReadRegValue()
        {
            // The buffer length sets how many registers are requested. The highest index used
            // below is 75.
            UInt16[] regs = new UInt16[80];
            try
            {
                Thread.Sleep(1000);
                if (IsMonitor)
                {
                    // A remote read goes through the device ID, and a local read goes straight to
                    // the main connection. Both fill regs in place.
                    if (GlbObj.Init.IsRemote)
                    {
                        XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetRegs.InputRegs, 0, regs);
                    }
                    else
                    {
                        XNetComm.Init.MainCom.ReadRegs(XNetRegs.InputRegs, 0, regs);
                    }
                    Thread.Sleep(100);
                    // These float values come from register pairs 0–1, 2–3 and 42–49, each with
                    // the low word first.
                    string power_total_consum = UintToFloat(regs[0], regs[1]).ToString();
                    string power_total_produc = UintToFloat(regs[2], regs[3]).ToString();
                    string P_PV = UintToFloat(regs[42], regs[43]).ToString();
                    string P_GRID = UintToFloat(regs[44], regs[45]).ToString();
                    string Pout = UintToFloat(regs[46], regs[47]).ToString();
                    string Qout = UintToFloat(regs[48], regs[49]).ToString();

                    // This is a signed 16-bit conversion. A register above 32767 reads as a
                    // negative value.
                    string insideTemp = unchecked((Int16)regs[4]).ToString();
                    string insideHum = regs[5].ToString();
                    string outsideTemp = unchecked((Int16)regs[6]).ToString();
                    string outsideHum = regs[7].ToString();
                    string targetTempRef = "-" + unchecked((Int16)regs[8]).ToString();
                    string targetHumRef = regs[9].ToString();
                    string plcVersion = regs[10].ToString();
                    string IDAVersion = regs[11].ToString();
                    // Registers 12–15 are joined as days, hours, minutes and seconds with
                    // localized unit words between them. For example, 3, 4, 5, 6 gives 3, the day
                    // word, 4, the hour word, and so on.
                    string FirmVersion = regs[12].ToString() + MLanguage.Switch("天", "Day") + regs[13].ToString() + MLanguage.Switch("小时", "Hour") + regs[14].ToString() + MLanguage.Switch("分", "Minute") + regs[15].ToString() + MLanguage.Switch("秒", "Sec");
                    // Registers 16–18 are joined with hyphens, and 19–21 with full-width colons.
                    // Nothing is zero-padded, so 9, 5, 7 print as "9：5：7".
                    string currentTime = regs[16].ToString() + "-" + regs[17].ToString() + "-" + regs[18].ToString() + "  " + regs[19].ToString() + "：" + regs[20].ToString() + "：" + regs[21].ToString();
                    string switchPos = regs[22].ToString();

                    string emGenVersion = regs[25].ToString();
                    string frequency = regs[40].ToString();

                    // Each address takes four consecutive registers. Each register prints its full
                    // decimal value, so a value above 255 is not cut down to a byte.
                    string IP1 = regs[50].ToString() + "." + regs[51].ToString() + "." + regs[52].ToString() + "." + regs[53].ToString();
                    string IP2 = regs[54].ToString() + "." + regs[55].ToString() + "." + regs[56].ToString() + "." + regs[57].ToString();
                    string IP3 = regs[58].ToString() + "." + regs[59].ToString() + "." + regs[60].ToString() + "." + regs[61].ToString();
                    string IP4 = regs[62].ToString() + "." + regs[63].ToString() + "." + regs[64].ToString() + "." + regs[65].ToString();
                    string IP5 = regs[66].ToString() + "." + regs[67].ToString() + "." + regs[68].ToString() + "." + regs[69].ToString();
                    // Each MAC takes three consecutive registers: 70–72 and 73–75.
                    string mac1 = GetMacForUshort(regs[70], regs[71], regs[72]);
                    string mac2 = GetMacForUshort(regs[73], regs[74], regs[75]);

                    // With SoftVersion1 equal to 1, only the first six rows are filled: the two
                    // energy totals and the inside and outside temperature and humidity.
                    if (GlbObj.Init.SoftVersion1 == 1)
                    {
                        DataGridSysInfo.Instance.ObjectList[0].ObjRegValue = power_total_consum;
                        DataGridSysInfo.Instance.ObjectList[1].ObjRegValue = power_total_produc;
                        DataGridSysInfo.Instance.ObjectList[2].ObjRegValue = insideTemp;
                        DataGridSysInfo.Instance.ObjectList[3].ObjRegValue = insideHum;
                        DataGridSysInfo.Instance.ObjectList[4].ObjRegValue = outsideTemp;
                        DataGridSysInfo.Instance.ObjectList[5].ObjRegValue = outsideHum;
                    }
                    // Rows are written by fixed index, so the list built by RefushSysInfo must
                    // hold at least as many rows as the chosen layout uses: 26, 23 or 17. A
                    // DevType other than 1–3, or another SoftVersion1, leaves all rows unchanged.
                    if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                    {
                        // This is the full layout: every decoded value, with the power values in
                        // rows 2–5.
                        if (GlbObj.Init.DevType == 1)
                        {
                            DataGridSysInfo.Instance.ObjectList[0].ObjRegValue = power_total_consum;
                            DataGridSysInfo.Instance.ObjectList[1].ObjRegValue = power_total_produc;
                            DataGridSysInfo.Instance.ObjectList[2].ObjRegValue = P_PV;
                            DataGridSysInfo.Instance.ObjectList[3].ObjRegValue = P_GRID;
                            DataGridSysInfo.Instance.ObjectList[4].ObjRegValue = Pout;
                            DataGridSysInfo.Instance.ObjectList[5].ObjRegValue = Qout;
                            DataGridSysInfo.Instance.ObjectList[6].ObjRegValue = insideTemp;
                            DataGridSysInfo.Instance.ObjectList[7].ObjRegValue = insideHum;
                            DataGridSysInfo.Instance.ObjectList[8].ObjRegValue = outsideTemp;
                            DataGridSysInfo.Instance.ObjectList[9].ObjRegValue = outsideHum;
                            DataGridSysInfo.Instance.ObjectList[10].ObjRegValue = targetTempRef;
                            DataGridSysInfo.Instance.ObjectList[11].ObjRegValue = targetHumRef;
                            DataGridSysInfo.Instance.ObjectList[12].ObjRegValue = plcVersion;
                            DataGridSysInfo.Instance.ObjectList[13].ObjRegValue = IDAVersion;
                            DataGridSysInfo.Instance.ObjectList[14].ObjRegValue = FirmVersion;
                            DataGridSysInfo.Instance.ObjectList[15].ObjRegValue = currentTime;
                            DataGridSysInfo.Instance.ObjectList[16].ObjRegValue = switchPos;
                            DataGridSysInfo.Instance.ObjectList[17].ObjRegValue = emGenVersion;
                            DataGridSysInfo.Instance.ObjectList[18].ObjRegValue = frequency;
                            DataGridSysInfo.Instance.ObjectList[19].ObjRegValue = IP1;
                            DataGridSysInfo.Instance.ObjectList[20].ObjRegValue = IP2;
                            DataGridSysInfo.Instance.ObjectList[21].ObjRegValue = IP3;
                            DataGridSysInfo.Instance.ObjectList[22].ObjRegValue = IP4;
                            DataGridSysInfo.Instance.ObjectList[23].ObjRegValue = IP5;
                            DataGridSysInfo.Instance.ObjectList[24].ObjRegValue = mac1;
                            DataGridSysInfo.Instance.ObjectList[25].ObjRegValue = mac2;
                        }
                        // This layout is like DevType 1 without the inside temperature and
                        // humidity and the target temperature, so every later row moves up.
                        if (GlbObj.Init.DevType == 2)
                        {
                            DataGridSysInfo.Instance.ObjectList[0].ObjRegValue = power_total_consum;
                            DataGridSysInfo.Instance.ObjectList[1].ObjRegValue = power_total_produc;
                            DataGridSysInfo.Instance.ObjectList[2].ObjRegValue = P_PV;
                            DataGridSysInfo.Instance.ObjectList[3].ObjRegValue = P_GRID;
                            DataGridSysInfo.Instance.ObjectList[4].ObjRegValue = Pout;
                            DataGridSysInfo.Instance.ObjectList[5].ObjRegValue = Qout;
                            DataGridSysInfo.Instance.ObjectList[6].ObjRegValue = outsideTemp;
                            DataGridSysInfo.Instance.ObjectList[7].ObjRegValue = outsideHum;
                            DataGridSysInfo.Instance.ObjectList[8].ObjRegValue = targetHumRef;
                            DataGridSysInfo.Instance.ObjectList[9].ObjRegValue = plcVersion;
                            DataGridSysInfo.Instance.ObjectList[10].ObjRegValue = IDAVersion;
                            DataGridSysInfo.Instance.ObjectList[11].ObjRegValue = FirmVersion;
                            DataGridSysInfo.Instance.ObjectList[12].ObjRegValue = currentTime;
                            DataGridSysInfo.Instance.ObjectList[13].ObjRegValue = switchPos;
                            DataGridSysInfo.Instance.ObjectList[14].ObjRegValue = emGenVersion;
                            DataGridSysInfo.Instance.ObjectList[15].ObjRegValue = frequency;
                            DataGridSysInfo.Instance.ObjectList[16].ObjRegValue = IP1;
                            DataGridSysInfo.Instance.ObjectList[17].ObjRegValue = IP2;
                            DataGridSysInfo.Instance.ObjectList[18].ObjRegValue = IP3;
                            DataGridSysInfo.Instance.ObjectList[19].ObjRegValue = IP4;
                            DataGridSysInfo.Instance.ObjectList[20].ObjRegValue = IP5;
                            DataGridSysInfo.Instance.ObjectList[21].ObjRegValue = mac1;
                            DataGridSysInfo.Instance.ObjectList[22].ObjRegValue = mac2;
                        }
                        // This layout has no energy, power or temperature values and starts from
                        // outside humidity.
                        if (GlbObj.Init.DevType == 3)
                        {
                            DataGridSysInfo.Instance.ObjectList[0].ObjRegValue = outsideHum;
                            DataGridSysInfo.Instance.ObjectList[1].ObjRegValue = targetTempRef;
                            DataGridSysInfo.Instance.ObjectList[2].ObjRegValue = targetHumRef;
                            DataGridSysInfo.Instance.ObjectList[3].ObjRegValue = plcVersion;
                            DataGridSysInfo.Instance.ObjectList[4].ObjRegValue = IDAVersion;
                            DataGridSysInfo.Instance.ObjectList[5].ObjRegValue = FirmVersion;
                            DataGridSysInfo.Instance.ObjectList[6].ObjRegValue = currentTime;
                            DataGridSysInfo.Instance.ObjectList[7].ObjRegValue = switchPos;
                            DataGridSysInfo.Instance.ObjectList[8].ObjRegValue = emGenVersion;
                            DataGridSysInfo.Instance.ObjectList[9].ObjRegValue = frequency;
                            DataGridSysInfo.Instance.ObjectList[10].ObjRegValue = IP1;
                            DataGridSysInfo.Instance.ObjectList[11].ObjRegValue = IP2;
                            DataGridSysInfo.Instance.ObjectList[12].ObjRegValue = IP3;
                            DataGridSysInfo.Instance.ObjectList[13].ObjRegValue = IP4;
                            DataGridSysInfo.Instance.ObjectList[14].ObjRegValue = IP5;
                            DataGridSysInfo.Instance.ObjectList[15].ObjRegValue = mac1;
                            DataGridSysInfo.Instance.ObjectList[16].ObjRegValue = mac2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers both a failed register read and a failed decode. Either way
                // the message is shown and the thread ends.
                MsgHint.Show(MLanguage.Switch("读取系统信息失败: \r\n", "Failed to read system information: \r\n") + ex.Message);
            }

        }
        /// <summary>
        /// Only headers change. The Chinese headers from the XAML stay when the language is
        /// Chinese.
        /// </summary>
        private void LanguangeHint()
        {
            if (!MLanguage.IsChinese)
            {
                dgridName.Header = "Describe";
                dgridRegist.Header = "Reg";
                dgridRegValue.Header = "Value";
                dgridReMark.Header = "Remarks";
            }
        }
        /// <summary>
        /// The row list is refreshed before it is bound, so the grid shows the current rows before
        /// the first read fills in values.
        /// </summary>
        public S05z1SysinfoGrid()
        {
            InitializeComponent();
            WinSelf = this;
            DataGridSysInfo.Instance.RefushSysInfo();
            datagrid.ItemsSource = DataGridSysInfo.Instance.ObjectList;
            LanguangeHint();
        }

        /// <summary>
        /// Every change to visible starts a new background thread. Hiding the page only clears the
        /// flag and does not stop a thread already past its check.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                IsMonitor = true;
                ThreadStart stStart = new ThreadStart(ReadRegValue);
                Thread th = new Thread(stStart);
                th.IsBackground = true;
                th.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }
    }
}
