/*
 * Reads a device's system registers and connection flags over UDP, once each time the page becomes
 * visible, and writes formatted text into the rows of SysInfoData.Init.ObjectList that the grid
 * shows. The constructor builds and binds that list. Page_IsVisibleChanged sets IsMonitor and
 * starts a background thread running ReadRegValue. ReadRegValue turns register pairs into floats,
 * triples into MAC text and groups of four into dotted addresses. Which rows receive which values
 * depends on Basinfo.DeviceType, because the three device types lay out the list differently.
 */
using BasePublicLib.Comm;
using BoxV2_02.Business;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// S01SystemInfo.xaml 的交互逻辑
    /// 系统信息显示
    /// </summary>
    public partial class S01SystemInfo : Page
    {
        /// <summary>
        /// Holds the most recently constructed page for other code to reach.
        /// </summary>
        public static S01SystemInfo WinSelf;
        /// <summary>
        /// True while the page is visible; the read thread checks it after its startup delay and
        /// skips the read if the page was hidden meanwhile.
        /// </summary>
        bool IsMonitor;

        public S01SystemInfo()
        {
            InitializeComponent();
            WinSelf = this;
            // The rows must exist before binding, because ReadRegValue later writes into them by
            // position.
            SysInfoData.Init.RefushSysInfo();    //初始化系统寄存器
            this.datagrid.ItemsSource = SysInfoData.Init.ObjectList;
            LanguangeHint();
        }

        /// <summary>
        /// 单精度浮点数据转换Float
        /// </summary>
        private float UintToFloat(ushort int1, ushort int2)
        {
            // Builds the float from two 16-bit registers, int1 as the low word and int2 as the
            // high word, each stored low byte first. BitConverter.ToSingle reads the bytes in
            // machine order, which is little-endian on usual Windows hardware. Example: int1
            // 0x0000 and int2 0x4120 give bytes 00 00 20 41, which is 10.
            byte[] bytes = new byte[4];
            try
            {
                bytes[3] = (byte)((int2 >> 8) & 0xFF);
                bytes[2] = (byte)((int2) & 0xFF);
                bytes[1] = (byte)((int1 >> 8) & 0xFF);
                bytes[0] = (byte)((int1) & 0xFF);
            }
            catch
            { }
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// 根据Ushort数组返回mac地址
        /// </summary>
        private string GetMacForUshort(ushort reg1,ushort reg2,ushort reg3)
        {
            // Each register supplies two bytes, the high byte (/256) first and the low byte (%256)
            // second; a register of 0x1A2B contributes "1A-2B".
            byte[] strMac = new byte[6];
            strMac[0] = (byte)(reg1 / 256);
            strMac[1] = (byte)(reg1 % 256);
            strMac[2] = (byte)(reg2 / 256);
            strMac[3] = (byte)(reg2 % 256);
            strMac[4] = (byte)(reg3 / 256);
            strMac[5] = (byte)(reg3 % 256);
            // X2 pads every byte to two upper-case hex digits, so a register of 0x0005 still
            // contributes "00-05".
            string mac = strMac[0].ToString("X2") + "-" + strMac[1].ToString("X2") + "-" + strMac[2].ToString("X2") + "-" + strMac[3].ToString("X2") + "-" + strMac[4].ToString("X2") + "-" + strMac[5].ToString("X2");
            return mac;
        }

        /// <summary>
        /// 读取参数值
        /// </summary>
        private void ReadRegValue() {
            // The 107 registers starting at address 0 cover indexes 0 to 106 used below; the flag
            // block is five registers starting at address 500.
            ushort[] sysInfo = new ushort[107];   //系统寄存器
            ushort[] devFlag = new ushort[5];   //设备标志
            try
            {
                // The one-second wait runs on the worker thread, so a hide shortly after a show
                // can clear IsMonitor before any request is sent. Each call reads only once; there
                // is no loop.
                Thread.Sleep(1000);
                if (IsMonitor)
                {
                    DevComm21.Init.ReadRegs(XNetType.UDP, 0,  sysInfo);  //读取系统信息 Start:0
                    // The 100 ms pauses space the two UDP requests apart and separate them from
                    // the processing that follows.
                    Thread.Sleep(100);
                    DevComm21.Init.ReadRegs(XNetType.UDP, 500,  devFlag); //读取设备标识 Start:500
                    Thread.Sleep(100);
                    // Register pairs 0-1 through 10-11 each hold one float, low word first, which
                    // UintToFloat decodes.
                    string UGsU = UintToFloat(sysInfo[0], sysInfo[1]).ToString();
                    string UGsI = UintToFloat(sysInfo[2], sysInfo[3]).ToString();
                    string UGsO = UintToFloat(sysInfo[4], sysInfo[5]).ToString();
                    string SatuS = UintToFloat(sysInfo[6], sysInfo[7]).ToString();
                    string DatuS = UintToFloat(sysInfo[8], sysInfo[9]).ToString();
                    string FreeRam = UintToFloat(sysInfo[10], sysInfo[11]).ToString();
                    // The unchecked Int16 cast reads the register as a signed value, so a raw
                    // 0xFFFF shows as -1.
                    string DevID = unchecked((short)sysInfo[20]).ToString();
                    string DevIDCh = sysInfo[21].ToString();
                    string HardVer = sysInfo[30].ToString();
                    string SoftVer = sysInfo[31].ToString();
                    string SoftLeastVer = sysInfo[32].ToString();
                    string GMT = unchecked((short)sysInfo[33]).ToString();
                    // The local time-zone text always gets a minus sign in front, so a register
                    // value of 8 shows as "-8" and 0 shows as "-0".
                    string GMTLocal = "-" + unchecked((short)sysInfo[34]).ToString();
                    // Registers 40 to 45 are joined without zero padding, with two spaces between
                    // the date and time parts and full-width colons between the time fields.
                    string SysTime = sysInfo[40].ToString() + "-" + sysInfo[41].ToString() + "-" + sysInfo[42].ToString() + "  " + sysInfo[43].ToString() + "：" + sysInfo[44].ToString() + "：" + sysInfo[45].ToString();
                    // Registers 46 to 49 hold the days, hours, minutes and seconds of run time; in
                    // English, values 1, 2, 3 and 4 read "1Day2Hour3Minute4Sec", with no spaces.
                    string ProTime = sysInfo[46].ToString() + MLanguage.Switch("天", "Day") + sysInfo[47].ToString() + MLanguage.Switch("小时", "Hour") + sysInfo[48].ToString() + MLanguage.Switch("分", "Minute") + sysInfo[49].ToString() + MLanguage.Switch("秒", "Sec");
                    // Each address takes four consecutive registers, one octet per register,
                    // printed in decimal and joined with dots. IP, gateway, DNS1, DNS2 and NTP
                    // fill registers 50 to 69 in blocks of four.
                    string IP = sysInfo[50].ToString() + "." + sysInfo[51].ToString() + "." + sysInfo[52].ToString() + "." + sysInfo[53].ToString();
                    string GATE = sysInfo[54].ToString() + "." + sysInfo[55].ToString() + "." + sysInfo[56].ToString() + "." + sysInfo[57].ToString();
                    string DNS1 = sysInfo[58].ToString() + "." + sysInfo[59].ToString() + "." + sysInfo[60].ToString() + "." + sysInfo[61].ToString();
                    string DNS2 = sysInfo[62].ToString() + "." + sysInfo[63].ToString() + "." + sysInfo[64].ToString() + "." + sysInfo[65].ToString();
                    string NTP = sysInfo[66].ToString() + "." + sysInfo[67].ToString() + "." + sysInfo[68].ToString() + "." + sysInfo[69].ToString();
                    // Registers 70 to 78 hold three MAC addresses, three registers each.
                    string LocalMAC = GetMacForUshort(sysInfo[70], sysInfo[71], sysInfo[72]);
                    string MasterMAC = GetMacForUshort(sysInfo[73], sysInfo[74], sysInfo[75]);
                    string SecondMAC = GetMacForUshort(sysInfo[76], sysInfo[77], sysInfo[78]);
                    // The state registers 100, 101 and 104 to 106 are shown as raw decimal
                    // numbers.
                    string IPMode = sysInfo[100].ToString();
                    string HardState = sysInfo[101].ToString();
                    string  UsbState = sysInfo[104].ToString();
                    string WifiState = sysInfo[105].ToString();
                    string FlashStatus = sysInfo[106].ToString();
                    // Flags 0 to 3 of the block at address 500 are shown as raw decimal numbers.
                    string TTCom1 = devFlag[0].ToString();
                    string TTCom2 = devFlag[1].ToString();
                    string TTRS485 = devFlag[2].ToString();
                    string TTUDP = devFlag[3].ToString();
                    // Type "1" fills 32 rows, 0 to 31, including both time-zone values and the
                    // secondary MAC. Every index must match the row order of ObjectList; a shorter
                    // list throws and reaches the error hint. A DeviceType other than "1", "2" or
                    // "3" leaves every row unchanged.
                    if (Business.ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "1")    //编码器
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = UGsU;//系统电压-输入电压
                        SysInfoData.Init.ObjectList[1].ObjRegValue = UGsI;//系统电压-输出电压
                        SysInfoData.Init.ObjectList[2].ObjRegValue = UGsO;//系统电压-5V电压
                        SysInfoData.Init.ObjectList[3].ObjRegValue = SatuS;//系统状态
                        SysInfoData.Init.ObjectList[4].ObjRegValue = DatuS;//数据状态
                        SysInfoData.Init.ObjectList[5].ObjRegValue = FreeRam;//运行内存
                        SysInfoData.Init.ObjectList[6].ObjRegValue = DevID;//设备ID
                        SysInfoData.Init.ObjectList[7].ObjRegValue = DevIDCh;//设备名称
                        SysInfoData.Init.ObjectList[8].ObjRegValue = HardVer;//硬件版本
                        SysInfoData.Init.ObjectList[9].ObjRegValue = SoftVer;//软件版本
                        SysInfoData.Init.ObjectList[10].ObjRegValue = SoftLeastVer;//软件最低版本
                        SysInfoData.Init.ObjectList[11].ObjRegValue = GMT;//系统时区 GMT
                        SysInfoData.Init.ObjectList[12].ObjRegValue = GMTLocal;//系统时区 本地
                        SysInfoData.Init.ObjectList[13].ObjRegValue = SysTime;//系统时间
                        SysInfoData.Init.ObjectList[14].ObjRegValue = ProTime;//运行时间
                        SysInfoData.Init.ObjectList[15].ObjRegValue = IP;//IP地址
                        SysInfoData.Init.ObjectList[16].ObjRegValue = GATE;//网关
                        SysInfoData.Init.ObjectList[17].ObjRegValue = DNS1;//DNS1
                        SysInfoData.Init.ObjectList[18].ObjRegValue = DNS2;//DNS2
                        SysInfoData.Init.ObjectList[19].ObjRegValue = NTP;//NTP
                        SysInfoData.Init.ObjectList[20].ObjRegValue = LocalMAC;//本机MAC
                        SysInfoData.Init.ObjectList[21].ObjRegValue = MasterMAC;//主机MAC
                        SysInfoData.Init.ObjectList[22].ObjRegValue = SecondMAC;//副机MAC
                        SysInfoData.Init.ObjectList[23].ObjRegValue = IPMode;//IP设置方式
                        SysInfoData.Init.ObjectList[24].ObjRegValue = HardState;//设备状态
                        SysInfoData.Init.ObjectList[25].ObjRegValue = UsbState;//Usb状态
                        SysInfoData.Init.ObjectList[26].ObjRegValue = WifiState;//Wifi状态
                        SysInfoData.Init.ObjectList[27].ObjRegValue = FlashStatus;//Flash存储状态
                        SysInfoData.Init.ObjectList[28].ObjRegValue = TTCom1;//串口1 串行链接标识
                        SysInfoData.Init.ObjectList[29].ObjRegValue = TTCom2;//串口2串行链接标识
                        SysInfoData.Init.ObjectList[30].ObjRegValue = TTRS485;//RS485串行链接标识
                        SysInfoData.Init.ObjectList[31].ObjRegValue = TTUDP;//UDP网络链接标识
                    }
                    // Type "2" fills 30 rows with the same sequence but without the local time
                    // zone and the secondary MAC. Every row from the system time onward sits one
                    // index lower, and every row from the IP-setting mode onward sits two lower.
                    if (Business.ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "2")  //计算机
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = UGsU;//系统电压-输入电压
                        SysInfoData.Init.ObjectList[1].ObjRegValue = UGsI;//系统电压-输出电压
                        SysInfoData.Init.ObjectList[2].ObjRegValue = UGsO;//系统电压-5V电压
                        SysInfoData.Init.ObjectList[3].ObjRegValue = SatuS;//系统状态
                        SysInfoData.Init.ObjectList[4].ObjRegValue = DatuS;//数据状态
                        SysInfoData.Init.ObjectList[5].ObjRegValue = FreeRam;//运行内存
                        SysInfoData.Init.ObjectList[6].ObjRegValue = DevID;//设备ID
                        SysInfoData.Init.ObjectList[7].ObjRegValue = DevIDCh;//设备名称
                        SysInfoData.Init.ObjectList[8].ObjRegValue = HardVer;//硬件版本
                        SysInfoData.Init.ObjectList[9].ObjRegValue = SoftVer;//软件版本
                        SysInfoData.Init.ObjectList[10].ObjRegValue = SoftLeastVer;//软件最低版本
                        SysInfoData.Init.ObjectList[11].ObjRegValue = GMT;//系统时区 GMT
                        SysInfoData.Init.ObjectList[12].ObjRegValue = SysTime;//系统时间
                        SysInfoData.Init.ObjectList[13].ObjRegValue = ProTime;//运行时间
                        SysInfoData.Init.ObjectList[14].ObjRegValue = IP;//IP地址
                        SysInfoData.Init.ObjectList[15].ObjRegValue = GATE;//网关
                        SysInfoData.Init.ObjectList[16].ObjRegValue = DNS1;//DNS1
                        SysInfoData.Init.ObjectList[17].ObjRegValue = DNS2;//DNS2
                        SysInfoData.Init.ObjectList[18].ObjRegValue = NTP;//NTP
                        SysInfoData.Init.ObjectList[19].ObjRegValue = LocalMAC;//本机MAC
                        SysInfoData.Init.ObjectList[20].ObjRegValue = MasterMAC;//主机MAC
                        SysInfoData.Init.ObjectList[21].ObjRegValue = IPMode;//IP设置方式
                        SysInfoData.Init.ObjectList[22].ObjRegValue = HardState;//设备状态
                        SysInfoData.Init.ObjectList[23].ObjRegValue = UsbState;//Usb状态
                        SysInfoData.Init.ObjectList[24].ObjRegValue = WifiState;//Wifi状态
                        SysInfoData.Init.ObjectList[25].ObjRegValue = FlashStatus;//Flash存储状态
                        SysInfoData.Init.ObjectList[26].ObjRegValue = TTCom1;
                        SysInfoData.Init.ObjectList[27].ObjRegValue = TTCom2;
                        SysInfoData.Init.ObjectList[28].ObjRegValue = TTRS485;
                        SysInfoData.Init.ObjectList[29].ObjRegValue = TTUDP;
                    }
                    // Type "3" fills 22 rows starting at the hardware version and leaves out
                    // voltages, status, memory and device ID. Its single time-zone row shows the
                    // local value with the minus sign, not the GMT value.
                    if (Business.ConfigDoc.AboxInfo21.Init.Basinfo.DeviceType == "3") //采集终端
                    {
                        SysInfoData.Init.ObjectList[0].ObjRegValue = HardVer;//硬件版本
                        SysInfoData.Init.ObjectList[1].ObjRegValue = SoftVer;//软件版本
                        SysInfoData.Init.ObjectList[2].ObjRegValue = SoftLeastVer;//软件最低版本
                        SysInfoData.Init.ObjectList[3].ObjRegValue = GMTLocal;  //系统时区   
                        SysInfoData.Init.ObjectList[4].ObjRegValue = SysTime;//系统时间
                        SysInfoData.Init.ObjectList[5].ObjRegValue = ProTime;//运行时间
                        SysInfoData.Init.ObjectList[6].ObjRegValue = IP;//IP地址
                        SysInfoData.Init.ObjectList[7].ObjRegValue = GATE;//网关
                        SysInfoData.Init.ObjectList[8].ObjRegValue = DNS1; //DNS1
                        SysInfoData.Init.ObjectList[9].ObjRegValue = DNS2;//DNS2
                        SysInfoData.Init.ObjectList[10].ObjRegValue = NTP;//NTP
                        SysInfoData.Init.ObjectList[11].ObjRegValue = LocalMAC;//本机MAC
                        SysInfoData.Init.ObjectList[12].ObjRegValue = MasterMAC;//主机MAC
                        SysInfoData.Init.ObjectList[13].ObjRegValue = IPMode;//IP设置方式
                        SysInfoData.Init.ObjectList[14].ObjRegValue = HardState; //设备状态
                        SysInfoData.Init.ObjectList[15].ObjRegValue = UsbState; //Usb状态
                        SysInfoData.Init.ObjectList[16].ObjRegValue = WifiState; //Wifi状态
                        SysInfoData.Init.ObjectList[17].ObjRegValue = FlashStatus;//Flash存储状态
                        SysInfoData.Init.ObjectList[18].ObjRegValue = TTCom1;
                        SysInfoData.Init.ObjectList[19].ObjRegValue = TTCom2;
                        SysInfoData.Init.ObjectList[20].ObjRegValue = TTRS485;
                        SysInfoData.Init.ObjectList[21].ObjRegValue = TTUDP;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a UDP read error or a list too short for the indexes used,
                // shows a bilingual hint. Rows assigned before the failure keep their new values.
                MsgHint.Show(MLanguage.Switch("读取系统信息失败: \r\n", "Failed to read system information: \r\n") + ex.Message);
            } 
        }

        /// <summary>
        /// 多语言切换
        /// </summary>
        private void LanguangeHint()
        {
            // With Chinese the headers stay as declared in the XAML; otherwise all four column
            // headers are replaced with English text.
            if (MLanguage.IsChinese == true)
            {
                return;
            }
            else
            {
                dgridName.Header = "Describe";
                //描述   
                dgridRegist.Header = "Reg";
                //寄存器
                dgridRegValue.Header = "Value";
                //值
                dgridReMark.Header = "Remarks";
                //说明
            }
        }

        /// <summary>
        /// 当页面状态切换改变变量
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the page becomes visible, a new background thread does one read and will
            // not keep the process alive at exit. Hiding only clears IsMonitor, which stops a read
            // still in its startup wait but not one already sending.
            if (this.IsVisible==true)
            {
                IsMonitor = true;
                Thread refreshTh = new Thread(ReadRegValue);
                refreshTh.IsBackground = true;
                refreshTh.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }

    }
}
