/*
 * Holds the data and pages that show box status. NornedorSysinfoGrid polls registers SD0 upward on
 * a background thread while it is visible. It writes each reading into a fixed ten-row list that
 * the grid binds to. NornedorSysDevFlag reads one link-flag register per device in
 * NornedorMqttDoc's device list, starting at SD1000, once when the page is built. The register is
 * chosen locally or remotely by GlbObj.Init.IsRemote. A read failure is reported in a message box.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo.BS05SysinfoRead
{
    /// <summary>
    /// Holds the single fixed list of status rows, created on first access. Row order must match
    /// the thevalues indices in ReadRegValue, because row z receives thevalues[z].
    /// </summary>
    class DataGridSysInfo
    {
        private static DataGridSysInfo dataInit;
        public static DataGridSysInfo Instance
        {
            get { if (dataInit == null) dataInit = new DataGridSysInfo(); return dataInit; }
        }
        private DataGridSysInfo()
        {
            ObjectList = new ObservableCollection<ObjectInfo>
            {
                 new ObjectInfo { ObjName = "GPS纬度", ObjRegist = "SD0", ObjRemark = "双字浮点", ObjTipNote="GPS纬度（双字浮点）" },
                new ObjectInfo { ObjName = "GPS经度",  ObjRegist = "SD2", ObjRemark = "双字浮点", ObjTipNote="GPS经度（双字浮点）" },
                new ObjectInfo { ObjName = "GPS信号强度",  ObjRegist = "SD4", ObjRemark = "单字，十进制整数", ObjTipNote="GPS信号强度（单字整数）" },
                new ObjectInfo { ObjName = "GPS成功标志",  ObjRegist = "SD5", ObjRemark = "单字，1成功，0失败", ObjTipNote="GPS是否定位成功（单字，1成功，0失败）" },
                new ObjectInfo { ObjName = "4G信号强度",  ObjRegist = "SD6", ObjRemark = "单字，十进制整数", ObjTipNote="4G信号强度（单字整数），\r\n4G上网模式下有效" },
                new ObjectInfo { ObjName = "联网模式",  ObjRegist = "SD7", ObjRemark = "单字整数，工作模式1(A)/2(B)/3(C)", ObjTipNote="联网模式（单字整数，1为4G上网，2为WiFi上网，3为有线上网）" },
                new ObjectInfo { ObjName = "WIFi信号强度",  ObjRegist = "SD8", ObjRemark = "单字，十进制整数", ObjTipNote="4G信号强度（单字整数），\r\n4G上网模式下有效" },
                new ObjectInfo { ObjName = "工作状态",  ObjRegist = "SD9", ObjRemark = "单字，十进制整数", ObjTipNote="设备当前工作状态（单字整数，1为数据监控，2为串口透传，3为VPN透传）" },
                new ObjectInfo { ObjName = "设备机型",  ObjRegist = "SD10", ObjRemark = "单字，十进制整数", ObjTipNote="设备机型（单字整数）" },
                new ObjectInfo { ObjName = "登录服务器标志",  ObjRegist = "SD11", ObjRemark = "单字，十进制整数", ObjTipNote="设备登录服务器成功标志（单字，1成功，0失败）" },
            };
        }
        public ObservableCollection<ObjectInfo> ObjectList { get; set; }

    }

    /// <summary>
    /// One grid row. Only ObjRegValue raises PropertyChanged, so only the value column updates when
    /// the poller writes new readings.
    /// </summary>
    public class ObjectInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Skips the notification when the value has not changed, so repeated identical readings do
        /// not refresh the grid.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName]string propertyName = "")
        {
            if (Object.Equals(properValue, newValue)) return;
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }
        public string ObjName { get; set; }
        public string ObjRegist { get; set; }
        public string ObjRemark { get; set; }
        public string ObjRegValue { get => _objregvalue; set { UpdateProperty(ref _objregvalue, value); } }
        private string _objregvalue;
        public string ObjTipNote { get; set; }
    }
    /// <summary>
    /// Builds one flag row per device from NornedorMqttDoc.Init.DeviceList, naming the register
    /// "SD" plus the device's LinkFlag.
    /// </summary>
    public class DGridDevFlagInfo
    {
        private static DGridDevFlagInfo flagInit;
        public static DGridDevFlagInfo FlagInit
        {
            get { if (flagInit == null) flagInit = new DGridDevFlagInfo(); return flagInit; }
        }
        public DGridDevFlagInfo()
        {
            DevFlagList = new List<DevFlagInfo>();
            RefushFlagList();
        }
        /// <summary>
        /// Clears and rebuilds the rows, which discards any FlagRegValue set earlier. Callers must
        /// fill in values after calling it.
        /// </summary>
        public void RefushFlagList()
        {
            DevFlagList.Clear();
            foreach (NornedorMTopic nornedor in NornedorMqttDoc.Init.DeviceList)
            {
                DevFlagInfo devflag = new DevFlagInfo
                {
                    DevName = nornedor.DeviceName,
                    LinkRegist = "SD" + nornedor.LinkFlag,
                };
                DevFlagList.Add(devflag);
            }
        }
        public List<DevFlagInfo> DevFlagList { get; set; }
    }
    /// <summary>
    /// Has no change notification, so the grid shows only the values present when it reads the
    /// list.
    /// </summary>
    public class DevFlagInfo
    {
        public string DevName { get; set; }
        public string LinkRegist { get; set; }
        public string FlagRegValue { get; set; }


    }

    /// <summary>
    /// NornedorSysinfoGrid.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorSysinfoGrid : Page
    {
        public static NornedorSysinfoGrid WinSelf;
        /// <summary>
        /// Sets WinSelf to this newest instance and prepares the polling delegate. The thread
        /// itself starts only when the page becomes visible.
        /// </summary>
        public NornedorSysinfoGrid()
        {
            InitializeComponent();
            WinSelf = this;
            datagrid.ItemsSource = DataGridSysInfo.Instance.ObjectList;
            listdevice = new ThreadStart(ReadRegValue);
        }

        /// <summary>
        /// Each time the page becomes visible, a new background thread starts once the previous
        /// one has ended. Hiding the page clears IsMonitor, and the running loop then exits at its
        /// next check. Background threads do not keep the process alive.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                Thread lastThread = listdevThread;
                IsMonitor = true;
                listdevThread = new Thread(() => { if (lastThread != null) lastThread.Join(); listdevice(); });
                listdevThread.IsBackground = true;
                listdevThread.Start();
            }
            else
            {
                IsMonitor = false;
            }
        }

        volatile bool IsMonitor;
        ThreadStart listdevice; Thread listdevThread;
        /// <summary>
        /// Joins two 16-bit registers into a float, with int1 as the low word and int2 as the high
        /// word, laid out little-endian for BitConverter. Example: int1 = 0x0000 and int2 = 0x3F80
        /// give bytes 00 00 80 3F, which is 1.0f.
        /// </summary>
        private float UintToFloat(ushort int1, ushort int2)
        {
            byte[] b = new byte[4];
            try
            {
                b[3] = (Byte)((int2 >> 8) & 0xFF);
                b[2] = (Byte)((int2) & 0xFF);
                b[1] = (Byte)((int1 >> 8) & 0xFF);
                b[0] = (Byte)((int1) & 0xFF);
            }
            catch { }
            return BitConverter.ToSingle(b, 0);
        }
        /// <summary>
        /// Each pass waits, reads 70 consecutive SD registers starting at SD0 into vInt, and
        /// converts them to text by register position. It then pushes the text into the shared
        /// rows.
        /// </summary>
        private void ReadRegValue()
        {
            ushort[] vInt = new ushort[70];
            string[] thevalues = new string[17];
            try
            {
                while (IsMonitor && listdevThread == Thread.CurrentThread)
                {
                    Thread.Sleep(700);
                    if (GlbObj.Init.IsRemote) XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetClient.XNetRegs.SD, 0, vInt);
                    else XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.SD, 0, vInt);
                    Thread.Sleep(100);

                    // SD0–SD1 and SD2–SD3 each hold one float, low word first.
                    thevalues[0] =  UintToFloat(vInt[0], vInt[1]).ToString();
                    thevalues[1] =  UintToFloat(vInt[2], vInt[3]).ToString();
                    // Signal strengths are read as signed. A register above 32767 is shown
                    // as a negative value.
                    thevalues[2] = unchecked((short)vInt[4]).ToString();
                    thevalues[3] = vInt[5].ToString();
                    thevalues[4] = unchecked((short)vInt[6]).ToString();
                    thevalues[5] = vInt[7].ToString();
                    thevalues[6] = unchecked((short)vInt[8]).ToString();
                    thevalues[7] = vInt[9].ToString();
                    // Rows 8 and 9 take SD10 and SD11, matching the register names in
                    // DataGridSysInfo.
                    thevalues[8] = vInt[10].ToString();
                    thevalues[9] = vInt[11].ToString();
                    
                    for (int z = 0; z < DataGridSysInfo.Instance.ObjectList.Count; z++)
                    {
                        DataGridSysInfo.Instance.ObjectList[z].ObjRegValue = thevalues[z];
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show("读取系统信息失败: \r\n" + ex.Message); }
        }
    }


    /// <summary>
    /// NornedorSysDevFlag.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorSysDevFlag : Page
    {
        public static NornedorSysDevFlag WinSelf;

        /// <summary>
        /// Reads the flags before binding, so the values are already in the rows when the grid
        /// first reads them.
        /// </summary>
        public NornedorSysDevFlag()
        {
            InitializeComponent();
            WinSelf = this;
            ReadRegValue();
            datagrid.ItemsSource = DGridDevFlagInfo.FlagInit.DevFlagList;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
        /// <summary>
        /// Finds the highest LinkFlagInt, starting from 999, and reads that many minus 999
        /// registers from SD1000. Example: flags 1000 and 1003 give maxlink 1003 and reglen 4, so
        /// SD1000–SD1003 fill vInt[0..3]. An empty device list reads nothing.
        /// </summary>
        private void ReadRegValue()
        {
            if (NornedorMqttDoc.Init.DeviceList.Count > 0)
            {
                int maxlink = 999;
                foreach (NornedorMTopic nornedor in NornedorMqttDoc.Init.DeviceList)
                {
                    if (nornedor.LinkFlagInt > maxlink)
                    {
                        maxlink = nornedor.LinkFlagInt;
                    }
                }
                int reglen = maxlink - 999; ushort[] vInt = new ushort[reglen];
                try
                {
                    if (GlbObj.Init.IsRemote) XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetClient.XNetRegs.SD, 1000, vInt);
                    else XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.SD, 1000, vInt);
                    // Rebuilds the rows before filling them, since rebuilding clears earlier
                    // values.
                    DGridDevFlagInfo.FlagInit.RefushFlagList();
                    foreach (DevFlagInfo dev in DGridDevFlagInfo.FlagInit.DevFlagList)
                    {
                        // Takes the index from the register name, so "SD1003" becomes 3. A flag
                        // below 1000 gives a negative index, which throws into the catch.
                        int reg = Convert.ToInt32(dev.LinkRegist.Replace("SD","")) - 1000;
                        dev.FlagRegValue = vInt[reg].ToString();
                    }
                }
                catch (Exception ex) { MessageBox.Show("读取标志信息失败: \r\n" + ex.Message); }
            }

        }

    }
}
