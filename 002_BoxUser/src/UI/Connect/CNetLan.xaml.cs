/*
 * Drives the WPF page for connecting to a box over the local network, either by device ID or by IP
 * address. On load it fills the adapter list from the machine's Ethernet and Wi-Fi interfaces and
 * reselects the adapter saved in the XML config file. It also fills the ID and IP history lists
 * and the last-used values from ParamLoad.Init. IsConnectByIP switches which input grid is shown
 * and reloads the matching password from history. The connect button then resolves a device record
 * from a TCP query, the UDP scan list, an XNet scan or a bare placeholder, hands it to
 * ConnectDevice.ConnectDeviceLan and saves the history. The page shares state through the static
 * Init.MainCom, UdpScan.Init and ParamLoad.Init.
 */
using BasePublicLib.Data;
using BoxUser.Business;
using BoxUser.Business.ConfigDoc;
using static BoxUser.Business.XNetComm;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using XNetClient;

namespace BoxUser.UI.Connect
{
    /// <summary>
    /// CNetLan.xaml 的交互逻辑
    /// </summary>
    public partial class CNetLan : Page
    {
        /// <summary>
        /// Filled by RefreshAdapterInfo with every interface on the machine, including those left
        /// out of the combo box.
        /// </summary>
        NetworkInterface[] Interfaces = null;
        /// <summary>
        /// Maps adapter display names, as shown in cmbxAdapter, to interfaces; BtnWrite_Click uses
        /// it to turn the combo text back into an interface Id. With duplicate names the entry
        /// written last wins, which is the lowest array index because the loop runs backwards.
        /// </summary>
        readonly Dictionary<string, NetworkInterface> InterfaceNameMap = new Dictionary<string, NetworkInterface>();
        /// <summary>
        /// Maps interface Ids to interfaces so AdapterRead can match the Id stored in the config
        /// file to an entry in the combo box.
        /// </summary>
        readonly Dictionary<string, NetworkInterface> InterfaceIdMap = new Dictionary<string, NetworkInterface>();
        string ConfigFilePath;
        public static CNetLan WinSelf;
        /// <summary>
        /// Device chosen from a scan; GetDeviceBaseInfo reuses it only while its DeviceID still
        /// equals the ID typed in boxDevID.
        /// </summary>
        public ABoxBase SelectAbox = null;

        bool _isconnectbyip = false;

        public CNetLan()
        {
            InitializeComponent();
            // AdapterRead reads the AdapterName element of this file and BtnWrite_Click writes it.
            ConfigFilePath = @GlbObj.Init.PublicDocPath + "\\PELTARO\\XNET\\COMCfg.xml";
            LanguangeHint();
            // Points the static at the most recently constructed page so other code can reach it.
            WinSelf = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception ends the remaining steps silently, so a failure early on leaves the
            // later fields unset.
            try
            {
                // Must run before AdapterRead, which looks up InterfaceIdMap and selects by name
                // in the combo list built here. A missing file or node throws inside AdapterRead,
                // and the inner catch falls back to the "Follow system" entry.
                RefreshAdapterInfo();
                try { AdapterRead(); } catch { cmbxAdapter.SelectedIndex = 0; }
                refreshHDevList();
                boxDevID.DeviceID = ParamLoad.Init.LanDeviceID;
                ebxDevPwd.Text = ParamLoad.Init.LanDevPWd;
                ipbxDevice.IPAddress = ParamLoad.Init.LanDeviceIP;
                // Goes through the property setter, so the ID grid is shown and
                // RefrshDevIDPassword runs. When an ID history exists, this replaces the password
                // just loaded with the one stored for the loaded ID, or empties it if no entry
                // matches.
                IsConnectByIP = false;
                // Attempted on every page load; failures to start netsh are ignored inside
                // OpenFirewall62255.
                OpenFirewall62255();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds the adapter combo with index 0 always being the "Follow system" entry, followed
        /// by Ethernet and Wi-Fi interfaces in reverse order of GetAllNetworkInterfaces. Both
        /// lookup maps are cleared and refilled in the same loop, so they describe the same
        /// interfaces as the listed items.
        /// </summary>
        private void RefreshAdapterInfo()
        {
            cmbxAdapter.Items.Clear();
            cmbxAdapter.Items.Add(MLanguage.Switch("跟随系统", "Follow system"));
            Interfaces = NetworkInterface.GetAllNetworkInterfaces();
            InterfaceNameMap.Clear();
            InterfaceIdMap.Clear();
            for (int i = Interfaces.Length - 1; i >= 0; i--)
            {
                if (Interfaces[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || Interfaces[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    cmbxAdapter.Items.Add(Interfaces[i].Name);
                    InterfaceNameMap[Interfaces[i].Name] = Interfaces[i];
                    InterfaceIdMap[Interfaces[i].Id] = Interfaces[i];
                }

            }
        }
        /// <summary>
        /// Reads the stored adapter Id from the config file and selects the adapter with that Id by
        /// its name. An Id that is not among the current Ethernet or Wi-Fi interfaces selects index
        /// 0. A missing file or node throws to the caller.
        /// </summary>
        private void AdapterRead()
        {
            //读取适配器
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(ConfigFilePath);
            XmlElement xAdapterName = (XmlElement)xDoc.SelectSingleNode("Config/COMCfg/COM9/XnetCfg/XnetDLL/EtherCfg/AdapterName");
            if (!InterfaceIdMap.ContainsKey(xAdapterName.InnerText))
            {
                cmbxAdapter.SelectedIndex = 0;
                return;
            }
            NetworkInterface ni = InterfaceIdMap[xAdapterName.InnerText];
            try
            {
                // Selection is by display name, which matches an item added by RefreshAdapterInfo;
                // an exception here also falls back to index 0.
                cmbxAdapter.SelectedValue = ni.Name;
            }
            catch
            {
                cmbxAdapter.SelectedIndex = 0;
            }
        }
        //刷新连接设备IDHistory列表
        private void refreshHDevList()
        {
            // Rebuilds both history drop-downs in document order. Only "Device" children with a
            // non-empty DevID and "IpDevice" children with a non-empty DevIP are listed. Clearing
            // the items can fire the SelectionChanged handlers, whose catch blocks absorb the null
            // selection.
            cmbxDevIDList.Items.Clear();
            if (ParamLoad.Init.LanDevHistory != null)
            {
                foreach (XmlNode xnode in ParamLoad.Init.LanDevHistory.ChildNodes)
                {
                    if (xnode.Name == "Device")
                    {
                        // A Device node without a DevID attribute throws here, and the exception
                        // goes to the caller.
                        string strDevID = xnode.Attributes["DevID"].Value;
                        if (strDevID != "")
                        {
                            cmbxDevIDList.Items.Add(strDevID);
                        }
                    }
                }
            }
            cmbxDevIPList.Items.Clear();
            if (ParamLoad.Init.LanDevIpHistory != null)
            {
                foreach (XmlNode xnode in ParamLoad.Init.LanDevIpHistory.ChildNodes)
                {
                    if (xnode.Name == "IpDevice")
                    {
                        string strDevID = xnode.Attributes["DevIP"].Value;
                        if (strDevID != "")
                        {
                            cmbxDevIPList.Items.Add(strDevID);
                        }
                    }
                }
            }
        }
        //更新ID对应该的密码
        public void RefrshDevIDPassword()
        {
            // Takes the password from the first history node whose DevID equals the ID in
            // boxDevID. With no match the password box is cleared, and with no history at all it
            // is left unchanged. A node lacking either attribute throws, and the catch leaves the
            // box as it was at that point.
            try
            {
                if (ParamLoad.Init.LanDevHistory != null)
                {
                    foreach (XmlNode xnode in ParamLoad.Init.LanDevHistory.ChildNodes)
                    {
                        string strDevID = xnode.Attributes["DevID"].Value;
                        if (strDevID == boxDevID.DeviceID)
                        {
                            ebxDevPwd.Text = xnode.Attributes["DevPwd"].Value;
                            return;
                        }
                    }
                    ebxDevPwd.Text = "";
                }
            }
            catch
            {

            }
        }
        //更新ip对应该的密码
        public void RefrshDevIPPassword()
        {
            // Same lookup as RefrshDevIDPassword, keyed by the DevIP attribute and the address in
            // ipbxDevice.
            try
            {
                if (ParamLoad.Init.LanDevIpHistory != null)
                {
                    foreach (XmlNode xnode in ParamLoad.Init.LanDevIpHistory.ChildNodes)
                    {
                        string strDevID = xnode.Attributes["DevIP"].Value;
                        if (strDevID == ipbxDevice.IPAddress)
                        {
                            ebxDevPwd.Text = xnode.Attributes["DevPwd"].Value;
                            return;
                        }
                    }
                    ebxDevPwd.Text = "";
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Replaces the shared Init.MainCom with a fresh XNet connection, locates a device, and
        /// builds a device record from five registers read from the SM area at 100. Closing the old
        /// connection is allowed to fail, but failures of the new connection, the search or the
        /// read go to the caller. Display fields get dash placeholders, and IsXnetScan marks the
        /// record as coming from this path.
        /// </summary>
        public static ABoxBase XNetScanDevice()
        {
            try
            {
                Init.MainCom.CloseXNet();
            }
            catch
            {

            }
            Init.MainCom = new XNet();
            Init.MainCom.SetComPort(0x81);
            // The returned string is stored as the record's DeviceIP.
            string strIP = Init.MainCom.FindDevice(0x81, 20, 3, 0);
            ushort[] tempRegs = new ushort[5];
            Init.MainCom.ReadRegs(XNetRegs.SM, 100, tempRegs);
            // Words 0 and 3 are byte-swapped and printed in decimal, word 1's low and high bytes
            // are printed separately, and word 2's bytes become four hex digits, low byte first.
            // For example, words 0x1400, 0x0C05, 0x0201 and 0x0100 give "020", "005", "012",
            // "0102" and "0001", so the ID is "02000501201020001".
            string strYear = (((byte)tempRegs[0] << 8) + (byte)(tempRegs[0] >> 8)).ToString("d3");
            string strDay = ((((byte)tempRegs[1]))).ToString("d3");
            string strMonth = (((byte)(tempRegs[1] >> 8))).ToString("d3");
            string strType = (((byte)(tempRegs[2]))).ToString("x2") + (((byte)(tempRegs[2] >> 8))).ToString("x2");
            string strSeqnum = (((byte)tempRegs[3] << 8) + (byte)(tempRegs[3] >> 8)).ToString("d4");
            string strDeviceID = strYear + strDay + strMonth + strType + strSeqnum;

            ABoxBase info = new ABoxBase();
            // ToUpper only changes the hex digits that come from word 2.
            info.DeviceID = strDeviceID.ToUpper();
            info.DeviceIP = strIP;
            info.LocalName = "XNet盒子";
            info.IsXnetScan = true;

            info.VersionInfo = "----";
            info.CustomInfo = "-----";
            info.DevTypeStr = "----";
            return info;
        }
        /// <summary>
        /// Launches netsh to enable UDP port 62255 without waiting for it or reading its output.
        /// The using block disposes the Process object right after it starts, and any failure to
        /// start is swallowed.
        /// </summary>
        private void OpenFirewall62255()
        {
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = "netsh";
                    proc.StartInfo.Arguments = @"firewall set portopening UDP 62255 ENABLE";
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.Start();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// 主动接受数据，数据包大小由数据包内容确定
        /// </summary>
        /// <returns></returns>
        static byte[] ReciveMsgBytes(Socket comsocket)
        {
            // The frame starts with a four-byte big-endian length, and the loop keeps reading
            // because Receive may return fewer bytes than asked for. A return of zero or less is
            // treated as the peer closing and reported as Error[0001].
            byte[] buffer = new byte[4];
            int num = 0;
            while (num < 4)
            {
                int temp_num = comsocket.Receive(buffer, num, 4 - num, SocketFlags.None);
                num = num + temp_num;
                //此处客户端一旦得到一个空的数据包，则认为服务器已经中断连接
                if (temp_num <= 0) throw new Exception(MLanguage.Switch("Error[0001]:远程主机积极拒绝", "Error[0001]:The remote host actively rejects"));
            }
            // For example, header bytes 00 00 01 2C give 300 payload bytes. A set top bit makes
            // the shifted sum negative, and that is rejected as well.
            int msgnums_int32 = (buffer[0] << 24) + (buffer[1] << 16) + (buffer[2] << 8) + (buffer[3]);
            if (msgnums_int32 < 0) throw new Exception(MLanguage.Switch("Error[0001]:远程主机积极拒绝", "Error[0001]:The remote host actively rejects"));

            //跟据上述字节数，读取数据包内容
            using (MemoryStream datastream = new MemoryStream())
            {
                byte[] chunk = new byte[4096];
                num = 0;
                while (num < msgnums_int32)
                {
                    // Reads at most 4096 bytes per call and never past the announced length, so
                    // bytes of a following frame stay in the socket. A length of zero skips the
                    // loop and returns an empty array.
                    int temp_num = comsocket.Receive(chunk, 0, Math.Min(chunk.Length, msgnums_int32 - num), SocketFlags.None);
                    num = num + temp_num;
                    //此处客户端一旦得到一个空的数据包，则认为服务器已经中断连接
                    if (temp_num <= 0) throw new Exception(MLanguage.Switch("Error[0001]:远程主机积极拒绝", "Error[0001]:The remote host actively rejects"));
                    datastream.Write(chunk, 0, temp_num);
                }
                return datastream.ToArray();
            }
        }
        /// <summary>
        /// Queries a device over TCP port 10000. It waits up to one second for the connection,
        /// sends a fixed request, and reads one length-prefixed reply with a two-second receive
        /// timeout. The reply must start with bytes 0 and 1, then an eight-character protocol tag,
        /// then a JSON document whose DeviceInfo.Sort is "ABox". Its fields fill an ABoxBase with
        /// BoxType "1".
        /// </summary>
        private ABoxBase GetDeviceBaseInfoByIP(string ipstr)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult result = client.BeginConnect(ipstr, 10000, null, null);
                // WaitOne only bounds the wait; on timeout the socket is released by the finally
                // block.
                bool success = result.AsyncWaitHandle.WaitOne(1000);
                if (!success) throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
                byte[] sendbuf = { 0, 0, 0, 10, 0, 1, 88, 73, 78, 74, 69, 84, 67, 80 }; //协议命令
                client.Client.Send(sendbuf);
                client.Client.ReceiveTimeout = 2000;
                byte[] recvbuf = ReciveMsgBytes(client.Client);              //读取返回字节
                // A reply shorter than ten bytes makes this index or GetString throw, and the
                // outer catch turns that into the generic unsupported-device message.
                if (recvbuf[0] != 0 || recvbuf[1] != 1)
                {
                    throw new Exception("ErrorMsg：读取设备基本信息失败：\r\n当前上位机不支持该协议版本！");
                }
                string str_protocolflag = Encoding.UTF8.GetString(recvbuf, 2, 8);
                if (str_protocolflag != "XINJETCP")
                {
                    throw new Exception("ErrorMsg：读取设备基本信息失败：\r\n协议标识不匹配！");
                }
                string str_json = Encoding.UTF8.GetString(recvbuf, 10, recvbuf.Length - 10);
                // Lets the catch below tell the deliberate Sort rejection apart from JSON errors.
                // The Sort rejection is rethrown unchanged. Anything else in this block, such as
                // bad JSON or a missing DeviceInfo or field, becomes the parse-failure message.
                int isCustomError = 0;
                try
                {
                    JObject root = JObject.Parse(str_json);
                    JObject jsonabox = root["DeviceInfo"] as JObject;
                    if (jsonabox["Sort"].ToString() != "ABox")
                    {
                        isCustomError = 1;
                        throw new Exception("ErrorMsg：当前上位机不支持通过IP连接该类设备！");
                    }
                    ABoxBase boxinfo = new ABoxBase();
                    boxinfo.BoxType = "1";
                    boxinfo.LocalName = jsonabox["LocalName"].ToString();
                    boxinfo.Iccid = jsonabox["ICCID"].ToString();
                    boxinfo.DeviceType = jsonabox["DeviceType"].ToString();
                    boxinfo.WorkMode = jsonabox["Workmode"].ToString();
                    boxinfo.Priority = jsonabox["Priority"].ToString();
                    boxinfo.DeviceID = jsonabox["DeviceID"].ToString();
                    boxinfo.DeviceIP = ipstr;
                    boxinfo.HardVersion = jsonabox["HardVersion"].ToString();
                    boxinfo.SoftVersion = jsonabox["SoftVersion"].ToString();
                    boxinfo.CustomerID = jsonabox["CustomerID"].ToString();
                    boxinfo.CustomerVersion = jsonabox["CustomerVersion"].ToString();
                    boxinfo.RefreshShowInfo();
                    return boxinfo;
                }
                catch (Exception jsonerr)
                {
                    if (isCustomError == 1) throw jsonerr;
                    throw new Exception("ErrorMsg：读取设备基本信息失败：\r\n解析信息发生错误！");
                }
            }
            catch (Exception err)
            {
                // Only messages carrying the ErrorMsg： marker reach the caller, with the marker
                // removed. Timeouts, socket errors and short replies all become the generic
                // unsupported-device message; the timeout message above has no marker, so it is
                // replaced too.
                if (err.Message.Contains("ErrorMsg："))
                {
                    throw new Exception(err.Message.Replace("ErrorMsg：", ""));
                }
                else
                {
                    throw new Exception("当前设备不支持局域网指定IP连接");
                }
            }
            finally
            {
                // Runs on success and on every error path.
                client.Close();
            }
        }
        //获取目标设备的基本信息
        private ABoxBase GetDeviceBaseInfo()
        {
            // In IP mode a failing TCP query throws to the caller. In ID mode SelectAbox is reused
            // while its ID matches. Otherwise the first match in the UDP scan list is taken and
            // remembered. With no match, a bare record holding only the typed ID, BoxType "1" and
            // IsXnetScan is returned.
            ABoxBase XBoxInfo = null;
            if (IsConnectByIP)
            {
                XBoxInfo = GetDeviceBaseInfoByIP(ipbxDevice.IPAddress);
            }
            else
            {
                //查询当前显示的是否为当前在线的设备，在线的才去连接，不在线的按照ID连接
                if (SelectAbox != null && SelectAbox.DeviceID == boxDevID.DeviceID) XBoxInfo = SelectAbox;
                else
                {
                    // Remembering the match in SelectAbox lets the next attempt with the same ID
                    // skip this search.
                    List<ABoxBase> baseinfo = UdpScan.Init.GetLocalList();
                    foreach (ABoxBase boxinfo in baseinfo)
                    {
                        if (boxinfo.DeviceID == boxDevID.DeviceID)
                        {
                            SelectAbox = boxinfo;
                            XBoxInfo = SelectAbox;
                            break;
                        }
                    }
                    if (XBoxInfo == null)
                    {
                        XBoxInfo = new ABoxBase();
                        XBoxInfo.BoxType = "1";
                        XBoxInfo.DeviceID = boxDevID.DeviceID;
                        XBoxInfo.IsXnetScan = true;
                    }
                }
            }
            return XBoxInfo;
        }

        private void LanguangeHint()
        {
            // Captions are chosen once, from the language active when the page is constructed.
            if (MLanguage.IsChinese)
            {
                lbDevID.Content = "设备ID：";
                lbDevID_Copy.Content = "密码：";
                lbPcAdapter.Content = "电脑适配器：";
                btnWrite.Content = "写入";
                btnFindDev.Content = "查询可用设备ID";
                btnCNetDev.Content = "连接设备";
                lbDelHDev.Content = "删除此设备历史记录";
                lbConnetID.Content = "指定ID连接";
                lbConnetIP.Content = "指定IP连接";
            }
            else
            {
                lbDevID.Content = "Device ID：";
                lbDevID_Copy.Content = "Password：";
                lbPcAdapter.Content = "Laptop Adapter：";
                btnWrite.Content = "Setting";
                btnFindDev.Content = "Query Available";
                btnCNetDev.Content = "Connected Device";
                lbDelHDev.Content = "Delete this device history";
                lbConnetID.Content = "Specify ID";
                lbConnetIP.Content = "Specify IP";
            }
        }

        /// <summary>
        /// 是否通过ip地址来连接设备
        /// </summary>
        public bool IsConnectByIP
        {
            get { return _isconnectbyip; }
            // Shows only the grid for the chosen mode and reloads the password stored for the ID
            // or IP currently typed, so switching modes overwrites ebxDevPwd. The backing field is
            // set last, after the refresh, and neither refresh reads it.
            set
            {
                if (value == true)
                {
                    gridConnectIP.Visibility = Visibility.Visible;
                    gridConnectID.Visibility = Visibility.Collapsed;
                    RefrshDevIPPassword();
                }
                else
                {
                    gridConnectIP.Visibility = Visibility.Collapsed;
                    gridConnectID.Visibility = Visibility.Visible;
                    RefrshDevIDPassword();
                }
                _isconnectbyip = value;
            }
        }


        private void lbConnetIP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                IsConnectByIP = true;
            }
            catch (Exception exc)
            {
                MsgHint.Show(exc.Message);
            }
        }

        private void lbConnetID_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                IsConnectByIP = false;
            }
            catch (Exception exc)
            {
                MsgHint.Show(exc.Message);
            }
        }

        /// <summary>
        /// When the UDP scan has found devices, the user picks one in BoxInfoList. ID mode is then
        /// re-applied, which shows the ID grid and reloads the password for the ID now in boxDevID.
        /// With no UDP results the XNet scan runs instead. It replaces Init.MainCom and stores its
        /// result in SelectAbox, so GetDeviceBaseInfo can reuse it.
        /// </summary>
        private void BtnFindDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ABoxBase> localinfo = UdpScan.Init.GetLocalList();
                if (localinfo.Count > 0)
                {
                    BoxInfoList cdialog = new BoxInfoList(localinfo);
                    cdialog.ShowDialog();
                    IsConnectByIP = false;
                }
                else
                {
                    SelectAbox = XNetScanDevice();
                    boxDevID.DeviceID = SelectAbox.DeviceID.ToUpper();
                    RefrshDevIDPassword();
                    MsgHint.Show(MLanguage.Switch("成功！\r\n已将扫描到的设备ID填入输入框。", "Success! \r\n has filled in the input box the scanned device ID."));
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("失败，错误码：", "Failure, error code:") + err.Message);
            }
        }

        /// <summary>
        /// Saves the Id of the adapter named in the combo box into the config file. The "Follow
        /// system" entry, or any text not in InterfaceNameMap, throws KeyNotFoundException and
        /// stores "0" instead. The server is then reset through the shared Init.MainCom; a failure
        /// there shows a timeout message and skips the success hint.
        /// </summary>
        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(ConfigFilePath);
                XmlElement xAdapterName = (XmlElement)xDoc.SelectSingleNode("Config/COMCfg/COM9/XnetCfg/XnetDLL/EtherCfg/AdapterName");
                try
                {
                    xAdapterName.InnerText = InterfaceNameMap[cmbxAdapter.Text].Id;
                }
                catch
                {
                    xAdapterName.InnerText = "0";
                }
                xDoc.Save(ConfigFilePath);

                try
                {
                    // A null Init.MainCom also throws here and is reported as the timeout message.
                    Init.MainCom.ReSetServer(true);
                }
                catch
                {
                    MsgHint.Show(MLanguage.Switch("关闭服务超时。", "Turn off the service timeout"));
                    return;
                }
                MsgHint.Show(MLanguage.Switch("写入成功。", "Write to successful."), 1000);
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        private void CmbxAdapter_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // Re-enumerates adapters each time the list opens, so newly attached ones appear,
                // then restores the previous selection by name.
                object oldname = cmbxAdapter.SelectedValue;
                RefreshAdapterInfo();
                cmbxAdapter.SelectedValue = oldname;
            }
            catch (Exception exc)
            {
                MsgHint.Show(exc.Message);
            }
        }

        private void BtnCNetDev_Click(object sender, RoutedEventArgs e)
        {
            // Records how far the connection got, so the catch can pick a message: 0 while
            // resolving the device, 1 while connecting (its message is shown as is), and 2 while
            // saving history.
            int errnum = 0;
            try
            {
                ABoxBase connectinfo = GetDeviceBaseInfo();
                errnum = 1;
                ConnectDevice.ConnectDeviceLan(connectinfo, ebxDevPwd.Text);
                errnum = 2;
                //如果是ip地址连接
                if (IsConnectByIP)
                {
                    //保存当前的设备IP地址
                    ParamLoad.Init.LanDeviceIP = ipbxDevice.IPAddress;
                    // In IP mode the password is kept only in the IP history entry; LanDevPWd,
                    // which Page_Loaded uses to prefill the ID mode, is not changed.
                    ParamLoad.Init.RefrushLanDevIPHisList(ipbxDevice.IPAddress, ebxDevPwd.Text);
                }
                else
                {
                    ParamLoad.Init.LanDeviceID = boxDevID.DeviceID;
                    ParamLoad.Init.LanDevPWd = ebxDevPwd.Text;
                    ParamLoad.Init.RefrushLanDevHisList(boxDevID.DeviceID, ebxDevPwd.Text);
                }
                // A failure here, after ConnectDeviceLan has returned, is reported only as a
                // history save failure.
                ParamLoad.Init.SaveUserConfigXmlDoc();
                SingleMode.WinSelf.IsReallyExit = false;
                SingleMode.WinSelf.Close();
            }
            catch (Exception err)
            {
                if (errnum == 0) MsgHint.Show(MLanguage.Switch("局域网查找设备信息失败:\r\n", "The LAN failed to find device information:\r\n") + err.Message);
                else if (errnum == 2) MsgHint.Show(MLanguage.Switch("保存历史设备信息失败！", "Failed to save historical device information!"));
                else MsgHint.Show(err.Message);
            }
        }

        /// <summary>
        /// After the user confirms, deletes the history entry for the ID or the IP currently shown,
        /// depending on the mode. Only the first matching entry is removed because the loop breaks
        /// right after RemoveChild. The fields are then filled from the first remaining entry, or
        /// cleared, and written back to ParamLoad.Init and the user config file.
        /// </summary>
        private void lbDelHDev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsConnectByIP)
            {
                try
                {
                    if (MsgHint.Show(MLanguage.Switch("是否确认删除该设备信息", "Confirm whether to delete the device history"), MLanguage.Switch("删除提示", "Delete"), MessageBoxButton.OKCancel))
                    {
                        if (ParamLoad.Init.LanDevHistory != null)
                        {
                            foreach (XmlNode xnode in ParamLoad.Init.LanDevHistory.ChildNodes)
                            {
                                string strDevID = xnode.Attributes["DevID"].Value;
                                if (strDevID == boxDevID.DeviceID)
                                {
                                    ParamLoad.Init.LanDevHistory.RemoveChild(xnode);
                                    refreshHDevList();
                                    break;
                                }
                            }
                            // Runs even when nothing matched, so the fields switch to the first
                            // stored entry anyway.
                            if (ParamLoad.Init.LanDevHistory.ChildNodes.Count > 0)
                            {
                                XmlNode xnode_first = ParamLoad.Init.LanDevHistory.FirstChild;
                                boxDevID.DeviceID = xnode_first.Attributes["DevID"].Value;
                                ebxDevPwd.Text = xnode_first.Attributes["DevPwd"].Value;
                            }
                            else
                            {
                                boxDevID.DeviceID = "";
                                ebxDevPwd.Text = "";
                            }
                            //更改now历史记录
                            ParamLoad.Init.LanDeviceID = boxDevID.DeviceID;
                            ParamLoad.Init.LanDevPWd = ebxDevPwd.Text;
                            ParamLoad.Init.SaveUserConfigXmlDoc();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
            else
            {
                try
                {
                    if (MsgHint.Show(MLanguage.Switch("是否确认删除该设备信息", "Confirm whether to delete the device history"), MLanguage.Switch("删除提示", "Delete"), MessageBoxButton.OKCancel))
                    {
                        if (ParamLoad.Init.LanDevIpHistory != null)
                        {
                            foreach (XmlNode xnode in ParamLoad.Init.LanDevIpHistory.ChildNodes)
                            {
                                string strIPAddr = xnode.Attributes["DevIP"].Value;
                                if (strIPAddr == ipbxDevice.IPAddress)
                                {
                                    ParamLoad.Init.LanDevIpHistory.RemoveChild(xnode);
                                    refreshHDevList();
                                    break;
                                }
                            }
                            if (ParamLoad.Init.LanDevIpHistory.ChildNodes.Count > 0)
                            {
                                XmlNode xnode_first = ParamLoad.Init.LanDevIpHistory.FirstChild;
                                ipbxDevice.IPAddress = xnode_first.Attributes["DevIP"].Value;
                                ebxDevPwd.Text = xnode_first.Attributes["DevPwd"].Value;
                            }
                            else
                            {
                                ipbxDevice.IPAddress = "";
                                ebxDevPwd.Text = "";
                            }
                            //更改now历史记录
                            ParamLoad.Init.LanDeviceIP = ipbxDevice.IPAddress;
                            // The IP branch also overwrites LanDevPWd, the password that
                            // Page_Loaded restores for ID mode.
                            ParamLoad.Init.LanDevPWd = ebxDevPwd.Text;
                            ParamLoad.Init.SaveUserConfigXmlDoc();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// SelectedValue is null after the list is cleared or when nothing is chosen; the resulting
        /// exception is swallowed and the typed ID stays.
        /// </summary>
        private void CmbxDevIDList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                boxDevID.DeviceID = cmbxDevIDList.SelectedValue.ToString();
                RefrshDevIDPassword();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same handling as the ID list, with the address and the IP history.
        /// </summary>
        private void cmbxDevIPList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ipbxDevice.IPAddress = cmbxDevIPList.SelectedValue.ToString();
                RefrshDevIPPassword();
            }
            catch
            {

            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // UDP sniffing runs only while this page is visible and stops as soon as it is
                // hidden.
                if (IsVisible == true) UdpScan.Init.IsSniffer = true;
                else UdpScan.Init.IsSniffer = false;
            }
            catch
            {

            }
        }
    }
}
