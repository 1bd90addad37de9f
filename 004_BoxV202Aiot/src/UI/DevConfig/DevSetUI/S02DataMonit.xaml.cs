/*
 * Builds the device tree from the shared AboxInfo.Init configuration and swaps the right-hand
 * Frame between views: the cloud model home (Ali or TianYi, whichever the MQTT service uses), the
 * device order list, total orders, free monitor, system info and edge computing. InitWinShow fills
 * the COM0, COM1 and Ethernet nodes from the device groups, and FrameDataSelect picks which page
 * the Frame shows. Device nodes are linked to ComDevice objects only by their header text, so
 * every lookup, rename or delete matches on DeviceName within the group whose Tag matches the
 * parent node. The add, protocol and serial dialogs receive this page, and InterfaceSelect and
 * ProtocolSelect are set just before each one opens. The MQTT service dialog receives this page
 * and switches the Ali or TianYi branch. BtnStartDataMonit_Click writes the edited configuration
 * to the box and then enables data monitoring.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
    {
    /// <summary>
    /// S02DataMonit.xaml 的交互逻辑
    /// </summary>
    public partial class S02DataMonit : Page, IS02DataMonit
        {
        /// <summary>
        /// Holds the most recently constructed instance, assigned in the constructor.
        /// </summary>
        public static S02DataMonit Winself;

        public S02DataMonit()
            {
            InitializeComponent();
            Winself = this;
            // Runs after InitializeComponent because it writes to the named controls.
            LanguangeHint();
            }

        /// <summary>
        /// Backing flag. The setter also inserts or removes the Ali IoT tree node, so the flag and
        /// the tree stay in step.
        /// </summary>
        private bool _isalidevice=false;
        public bool IsAliDevice
            {
            get { return _isalidevice; }
            set
                {
                // The Ali node is always inserted at index 0. BtnMSset_Click relies on this when
                // it selects Items[0]. The Contains checks keep repeated sets from adding the node
                // twice or removing a node that is absent.
                if (value)
                    {
                    if (!treMonitData.Items.Contains(titemAliYun))
                        treMonitData.Items.Insert(0, titemAliYun);
                    }
                else
                    {
                    if (treMonitData.Items.Contains(titemAliYun))
                        treMonitData.Items.Remove(titemAliYun);
                    }
                _isalidevice = value;
                }
            }

        /// <summary>
        /// Walks up the visual tree from source and stops at the first element whose type is
        /// exactly T; subclasses of T are not matched. It returns null when it reaches the root
        /// without a match.
        /// </summary>
        /// <summary>
        /// Backing flag. The setter inserts or removes the TianYi tree node the same way the Ali
        /// flag handles its node.
        /// </summary>
        private bool _istianyidevice = false;
        public bool IsTianYiDevice
            {
            get { return _istianyidevice; }
            set
                {
                if (value)
                    {
                    if (!treMonitData.Items.Contains(titemTianYi))
                        treMonitData.Items.Insert(0, titemTianYi);
                    }
                else
                    {
                    if (treMonitData.Items.Contains(titemTianYi))
                        treMonitData.Items.Remove(titemTianYi);
                    }
                _istianyidevice = value;
                }
            }

        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
            {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
            }


        /// <summary>
        /// Rebuilds the three port nodes from the device groups. The nodes are cleared first, so a
        /// second call does not duplicate entries.
        /// </summary>
        public void InitWinShow()
            {
            titemCom0.Items.Clear();
            titemCom1.Items.Clear();
            titemNet.Items.Clear();
            foreach (ComDevice devgroup in AboxInfo.Init.TopicParam.Com0DeviceGroup)
                {
                AddTreeDevItem(devgroup, DevPort.SerialCom0);
                // Each loop leaves the port's protocol set to the protocol of the last device in
                // its group. For an empty group the value from earlier is kept.
                ProtocolCom0 = devgroup.ProtocolFileName;
                }
            foreach (ComDevice devgroup in AboxInfo.Init.TopicParam.Com1DeviceGroup)
                {
                AddTreeDevItem(devgroup, DevPort.SerialCom1);
                ProtocolCom1 = devgroup.ProtocolFileName;
                }
            foreach (ComDevice devgroup in AboxInfo.Init.TopicParam.NetDeviceGroup)
                {
                AddTreeDevItem(devgroup, DevPort.Ethernet);
                ProtocolEthernet = devgroup.ProtocolFileName;
                }

            // Device types "2" and "3" have no COM0 node in the tree.
            if (AboxInfo.Init.Basinfo.DeviceType == "2" || AboxInfo.Init.Basinfo.DeviceType == "3")
                treMonitData.Items.Remove(titemCom0);

            IsAliDevice = false;//开始为非阿里云连接
            // The Ali IoT node appears only when the version is at least MQTT2_3_0 (15) and the MQTT
            // service type is "10". For example, version 14 with type "10" stays non-Ali.
            if (AboxInfo.Init.VersionInfo >= ABoxVersion.MQTT2_3_0 && AboxInfo.Init.UserMqtt.ServiceType == "10")
                IsAliDevice = true;
            // The TianYi node appears when the MQTT service type is "11", the code the MQTT
            // service dialog gives an Aiot box that reports to TianYi.
            IsTianYiDevice = AboxInfo.Init.UserMqtt.ServiceType == "11";
            }

        /// <summary>
        /// The device whose orders are shown. RefrushDevTopicDatagrid sets it, and a new
        /// S20DevTopicList receives it.
        /// </summary>
        public ComDevice SelectDevice { get; set; }

        /// <summary>
        /// 右侧页面选择：1:阿里云 2：comm数据 3：总订单 4：自由监视 5：系统信息 6：边缘计算
        /// </summary>
        private int _frameDataSelect = 0;
        public int FrameDataSelect
            {
            get { return _frameDataSelect; }
            // The page is rebuilt only when the value changes, so selecting the current view again
            // keeps the existing page. Callers that need a fresh page first set a value outside
            // 1–6, as RefrushDevTopicDatagrid does with 888, which falls to default but is still
            // stored.
            set
                {
                if (_frameDataSelect != value)
                    {
                    // The SD register tip is shown only with the system info view (5) and hidden
                    // for every other value.
                    if (value != 5)
                        hlbSysInfo.Visibility = Visibility.Hidden;
                    switch (value)
                        {
                        case 1:
                            S10AliIotInfo aliiothome = new S10AliIotInfo();
                            FramePage.Content = aliiothome;
                            break;
                        case 2:
                            S20DevTopicList devtopiclist = new S20DevTopicList(SelectDevice,  this);
                            FramePage.Content = devtopiclist;
                            break;
                        case 3:
                            S30TotalTopic sttopic = new S30TotalTopic();
                            FramePage.Content = sttopic;
                            break;
                        case 4:
                            S40FreeMonitor sfre = new S40FreeMonitor();
                            FramePage.Content = sfre;
                            break;
                        case 5:
                            S01SystemInfo ssys = new S01SystemInfo();
                            FramePage.Content = ssys;
                            hlbSysInfo.Visibility = Visibility.Visible;
                            break;
                        case 6://边缘计算
                            EdgeHom edHom = new EdgeHom();
                            FramePage.Content = edHom;
                            break;
                        case 7://天翼物模型
                            S10TianYiIotHome tianyihome = new S10TianYiIotHome();
                            FramePage.Content = tianyihome;
                            break;
                        default: break;
                        }
                    _frameDataSelect = value;
                    }
                }
            }

        /// <summary>
        /// 语言判断
        /// </summary>
        private void LanguangeHint()
            {
            // In Chinese mode the texts are left as they are; otherwise the English texts are
            // assigned.
            if (MLanguage.IsChinese) { return; }
            lbTitle.Content = "Data Monit";
            lbHint.Content = "Right-click node add function";

            BtnMSset.Content = "MQTT server";
            btnStartDataMonit.Content = "Start data monitoring";
            hlbSysInfo.Content = "Tip: the \"SD\" in the list refers to ABox's own system register";

            cmenuAddDevCom0.Header = "Add Device";
            cmenuPrtcolCom0.Header = "Protocol Set";
            cmenuSerialCom0.Header = "Serial port setting";
            cmenuAddDevCom1.Header = "Add Device";
            cmenuPrtcolCom1.Header = "Protocol Set";
            cmenuSerialCom1.Header = "Serial port setting";
            lbTreeAliYun.Content = "ALi IOT";
            lbTreeTianYi.Content = "TianYi IOT";
            lbTreeNet.Content = "Ethernet";
            cmenuAddDevNet.Header = "Add Device";
            lbtopictotal.Content = "Order Total";
            lbEdgeComputer.Content = "Edge calculation";
            lbTreeData.Content = "Free Monit";
            lbTreeSys.Content = "System Info";
            }

        private void Page_Loaded(object sender, RoutedEventArgs e)
            {
            try
                {
                InitWinShow();
                // Opens the device order view on load. Errors from reading the configuration are
                // shown as a message and do not end the page.
                FrameDataSelect = 2;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void BtnMSset_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                MqttServer sever = new MqttServer(this);
                sever.ShowDialog();
                // The tree and Frame are updated only when the MQTT dialog reports IsOK.
                if (sever.IsOK)
                    {
                    if (IsAliDevice)//连接到阿里云
                        {
                        try
                            {
                            // Items[0] is the Ali node because IsAliDevice inserts it at index 0.
                            // A container that has not been generated yet gives null, and the
                            // empty catch skips the selection.
                            TreeViewItem tvi1 = treMonitData.ItemContainerGenerator.ContainerFromItem(this.treMonitData.Items[0]) as TreeViewItem;
                            tvi1.IsSelected = true;
                            }
                        catch { }
                        FrameDataSelect = 1;
                        // The Content is set directly as well, so the page is rebuilt even when
                        // FrameDataSelect was already 1 and the setter did nothing.
                        FramePage.Content = new S10AliIotInfo();   //阿里云
                        }
                    else if (IsTianYiDevice)//连接到天翼
                        {
                        try
                            {
                            TreeViewItem tvi1 = treMonitData.ItemContainerGenerator.ContainerFromItem(titemTianYi) as TreeViewItem;
                            tvi1.IsSelected = true;
                            }
                        catch { }
                        FrameDataSelect = 7;
                        FramePage.Content = new S10TianYiIotHome();   //天翼
                        }
                    else
                        {
                        FrameDataSelect = 2;
                        FramePage.Content = new S20DevTopicList(SelectDevice,  this); //采集
                        }
                    }
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        /// <summary>
        /// 判断两个IP是否是同一网段
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="ip1"></param>
        /// <param name="ip2"></param>
        /// <returns></returns>
        private bool CheckIPMaskGateway(string mask, string ip1, string ip2)
            {
            try
                {
                string[] maskarry = mask.Split('.');
                string[] ip1arry = ip1.Split('.');
                string[] ip2arry = ip2.Split('.');
                for (int i = 0; i < maskarry.Length; i++)
                    {
                    if ((int.Parse(ip1arry[i]) & int.Parse(maskarry[i])) != (int.Parse(ip2arry[i]) & int.Parse(maskarry[i])))
                        { return false; }
                    }
                return true;
                }
            catch { return true; }
            }

        /// <summary>
        /// Used only to throttle the start button. Starting the last time at 1970 means the first
        /// click always passes.
        /// </summary>
        private DateTime nowtimeData;
        private DateTime lasttimeData = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        private void BtnStartDataMonit_Click(object sender,RoutedEventArgs e)
            {
            //检测网段错误
            foreach (ComDevice devgroup in AboxInfo.Init.TopicParam.NetDeviceGroup)
                {
                // Checks each Ethernet device against the LAN IP and mask. This step is only a
                // warning: at most one message is shown, then the loop breaks and the start goes
                // ahead.
                if(!CheckIPMaskGateway(AboxInfo.Init.Network.MaskLan, AboxInfo.Init.Network.IPLan,devgroup.NetIP))
                    {
                    MsgHint.Show(MLanguage.Switch("以太网设备中包含有跨网段设备，通信稍后会有延时，请耐心等候。",
                    "Ethernet devices include devices that cross network segments. The communication delay may occur later. Please wait patiently."));
                    break;
                    }
                }
            try
                {
                nowtimeData = DateTime.Now;
                TimeSpan ts = nowtimeData.Subtract(this.lasttimeData);
                double totalMilli = ts.TotalMilliseconds;
                // Clicks less than 2000 ms apart are rejected. For example, a click 1.5 s after a
                // successful start only shows the "too frequent" hint.
                if (totalMilli > 2000)
                    {
                    lasttimeData = DateTime.Now;

                    // Service type "10" means Ali IoT here. For any other type the Ali topic list
                    // is emptied so it is not written out.
                    if (AboxInfo.Init.UserMqtt.ServiceType != "10")//非阿里云要清除阿里云队列
                        {
                        AboxInfo.Init.TopicParam.ALiIotTopic.Clear();
                        }

                    List<ConfigType> Tlist = new List<ConfigType>();
                    Tlist.Add(ConfigType.MqttUserService);//DevSoftVersion15
                    Tlist.Add(ConfigType.DeviceTopic);
                    // The MQTT service and device topic configuration are written before the
                    // enable command, so monitoring starts with the current settings.
                    DevComm.Init.WriteConfig(Tlist, AboxInfo.Init);

                    DevComm.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                    MsgHint.Show(MLanguage.Switch("启用成功","Succeed"),1900);
                    }
                else
                    {
                    MsgHint.Show(MLanguage.Switch("操作过于频繁，请稍后重试","The operation is too frequent, please try again later"),1000);
                    }
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        /// <summary>
        /// 串口对象属性下拉框
        /// </summary>
        private string _protocolcom0 = "";
        /// <summary>
        /// All protocol getters turn null into "", so the Length checks in the menu handlers never
        /// meet null.
        /// </summary>
        public string ProtocolCom0
            {
            get { if (_protocolcom0 is null) { _protocolcom0 = ""; } return _protocolcom0; }
            set { _protocolcom0 = value; }
            }
        private string _protocolcom1 ="";
        public string ProtocolCom1
            {
            get { if (_protocolcom1 is null) { _protocolcom1 = ""; } return _protocolcom1; }
            set { _protocolcom1 = value; }
            }
        private string _protocolethernet = "";
        public string ProtocolEthernet
            {
            get { if (_protocolethernet is null) { _protocolethernet = ""; } return _protocolethernet; }
            set { _protocolethernet = value; }
            }

        /// <summary>        用于串口 modbus 属性页        /// </summary>
        private DevPort _interfaceselect;
        /// <summary>
        /// Shared with the dialogs opened from this page. Each handler sets it to the port it is
        /// about to act on.
        /// </summary>
        public DevPort InterfaceSelect
            {
            get { return _interfaceselect; }
            set { _interfaceselect = value; }
            }

        /// <summary>        用于串口 modbus 属性页        /// </summary>
        private string _protocolselect="";
        /// <summary>
        /// Protocol of the port being acted on. CmenuProtocol_Click and CmenuAddDev_Click fill it
        /// from ProtocolCom0 or ProtocolCom1 before opening a dialog.
        /// </summary>
        public string ProtocolSelect
            {
            get { if (_protocolselect is null) { _protocolselect = ""; } return _protocolselect; }
            set { _protocolselect = value; }
            }

        /// <summary>
        /// 新建一个树对象--串口对象
        /// </summary>
        /// <param name="comdev"></param>
        public void AddTreeDevItem(ComDevice comdev, DevPort selectport)
            {
            TreeViewItem devitem = new TreeViewItem();
            // The header text is the only link back to the ComDevice. Lookups take the first
            // device with this name in the port's group.
            devitem.Header = comdev.DeviceName;
            ContextMenu cmenu = new ContextMenu();//右键菜单
            MenuItem devdel = new MenuItem();
            devdel.Header = MLanguage.Switch("删除设备", "Delete Device");
            devdel.Click += DeleteComDev_Click;
            MenuItem devset = new MenuItem();
            devset.Header = MLanguage.Switch("配置设备", "Device Config");
            devset.Click += ConfigComDev_Click;
            cmenu.Items.Add(devdel);
            cmenu.Items.Add(devset);

            devitem.ContextMenu = cmenu;
            // Selecting the node refreshes the order view for it, and a double click opens its
            // configuration dialog.
            devitem.Selected += new RoutedEventHandler(this.ComDevOrder_Selected);
            devitem.MouseDoubleClick += new MouseButtonEventHandler(this.ConfigComDev_Click);
            // The tooltip drops the first two characters of ProtocolFileName, so the name must
            // have at least two characters or Substring throws.
            devitem.ToolTip = comdev.ProtocolFileName.Substring(2);
            // Any port value other than the three cases adds the node under COM0.
            TreeViewItem groupitem = titemCom0;
            switch (selectport)
                {
                case DevPort.SerialCom0: groupitem = titemCom0; break;
                case DevPort.SerialCom1: groupitem = titemCom1; break;
                case DevPort.Ethernet: groupitem = titemNet; break;
                }
            groupitem.Items.Add(devitem);
            }

        /// <summary>
        /// 修改设备名
        /// </summary>
        /// <param name="oldname"></param>
        /// <param name="newname"></param>
        /// <param name="selectport"></param>
        public void ModifyTreeDevItem(string oldname, string newname, DevPort selectport)
            {
            TreeViewItem groupitem = titemCom0;
            switch (selectport)
                {
                case DevPort.SerialCom0: groupitem = titemCom0; break;
                case DevPort.SerialCom1: groupitem = titemCom1; break;
                case DevPort.Ethernet: groupitem = titemNet; break;
                }
            // Renames only the first child whose header matches oldname. The refresh that follows
            // works from the current tree selection, not from the renamed node.
            foreach (TreeViewItem h in groupitem.Items)
                {
                if (h.Header.ToString() == oldname)
                    {
                    h.Header = newname;
                    break;
                    }
                }
            RefrushDevTopicDatagrid();
            }

        /// <summary>
        /// 刷新数据采集订单界面
        /// </summary>
        public void RefrushDevTopicDatagrid()
            {
            try
                {
                // The device name comes from the selected node and the port from its parent's Tag.
                // When a top-level node is selected, the parent is not a TreeViewItem, and the
                // resulting exception is shown by the catch.
                string devname = (treMonitData.SelectedItem as TreeViewItem).Header.ToString();
                string port = ((TreeViewItem)(treMonitData.SelectedItem as TreeViewItem).Parent).Tag.ToString();
                ComDevice selectedDev = null;
                // A Tag holding "COM" but neither "COM0" nor "COM1" matches no group, so the
                // device stays null and the exception below is raised.
                if (port.Contains("COM"))
                    {
                    if (port == "COM0")
                        {
                        InterfaceSelect = DevPort.SerialCom0;
                        foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com0DeviceGroup)
                            {
                            if (dev.DeviceName == devname)
                                {
                                selectedDev = dev;
                                break;
                                }
                            }
                        }
                    if (port == "COM1")
                        {
                        InterfaceSelect = DevPort.SerialCom1;
                        foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com1DeviceGroup)
                            {
                            if (dev.DeviceName == devname)
                                {
                                selectedDev = dev;
                                break;
                                }
                            }
                        }
                    }
                else
                    {
                    InterfaceSelect = DevPort.Ethernet;
                    foreach (ComDevice dev in AboxInfo.Init.TopicParam.NetDeviceGroup)
                        {
                        if (dev.DeviceName == devname)
                            {
                            selectedDev = dev;
                            break;
                            }
                        }
                    }
                if (selectedDev == null)//选择错误
                    throw new Exception("当前通信设备信息异常");

                SelectDevice = selectedDev;
                // Setting 888 first makes the next assignment count as a change, so a new
                // S20DevTopicList is built for the new SelectDevice even when view 2 is already
                // showing.
                FrameDataSelect = 888;//强制刷新页数据
                FrameDataSelect = 2;
                S20DevTopicList.WinSelf.RefrushDevOrder(port);//S20
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void TreMonitData_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
            {
            try
                {
                // Finds the TreeViewItem under the mouse and focuses it, which makes it the
                // selected item. The context menu handlers read SelectedItem, so they then act on
                // the node that was right-clicked.
                TreeViewItem item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                if (item != null)
                    {
                    item.Focus();
                    // Marking the event handled stops it bubbling to the enclosing group item,
                    // which would otherwise take the focus instead.
                    e.Handled = true;
                    }
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void cmenuSerialCom0_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                InterfaceSelect = DevPort.SerialCom0;
                SerialParamSet win = new SerialParamSet(InterfaceSelect);
                win.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void cmenuSerialCom1_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                InterfaceSelect = DevPort.SerialCom1;
                SerialParamSet win = new SerialParamSet(InterfaceSelect);
                win.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }
        /// <summary>
        /// 打开设置串口协议窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmenuProtocol_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                TreeViewItem item = treMonitData.SelectedItem as TreeViewItem;
                // Tags other than COM0 and COM1 leave InterfaceSelect and ProtocolSelect as they
                // were.
                switch (item.Tag as string)
                    {
                    case "COM0":
                        InterfaceSelect = DevPort.SerialCom0;
                        ProtocolSelect = ProtocolCom0;
                        break;
                    case "COM1":
                        InterfaceSelect = DevPort.SerialCom1;
                        ProtocolSelect = ProtocolCom1;
                        break;
                    default: break;
                    }
                // A protocol longer than two characters counts as already set. When the port still
                // has devices, changing it is refused until they are deleted.
                if (ProtocolSelect.Length > 2 && item.Items.Count > 0)//重设协议前如果没删除
                    {
                    MsgHint.Show(MLanguage.Switch("修改通信协议前请先删除该串口的通讯设备","Please delete the communication device of the serial port before modifying the communication protocol"));
                    return;
                    }
                SerialProtocol win1 = new SerialProtocol(this);
                win1.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void CmenuAddDev_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Cleared first so that a node that is neither COM0 nor COM1 leaves an empty
                // protocol and hits the check below.
                ProtocolSelect = "";
                TreeViewItem item = treMonitData.SelectedItem as TreeViewItem;
                if (item.Tag.ToString() == "COM0")
                    {
                    InterfaceSelect = DevPort.SerialCom0;
                    ProtocolSelect = ProtocolCom0;
                    }
                if (item.Tag.ToString() == "COM1")
                    {
                    InterfaceSelect = DevPort.SerialCom1;
                    ProtocolSelect = ProtocolCom1;
                    }
                // Adding a device needs a protocol of at least two characters on the port.
                if (ProtocolSelect.Length < 2)
                    throw new Exception(MLanguage.Switch("请先选择串口通信协议，再添加设备。","Please select serial protocol before adding device."));
                AddSerialDevice win = new AddSerialDevice(this);
                win.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void CmenuAddDevNet_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Ethernet devices are added without the protocol check used for the serial ports.
                InterfaceSelect = DevPort.Ethernet;
                ProtocolSelect = ProtocolEthernet;
                AddNetDevice win = new AddNetDevice(this);
                win.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }
        /// <summary>
        /// 删除设备菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteComDev_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Nothing changes unless the user confirms.
                if (MsgHint.Show(MLanguage.Switch("删除设备后与之相关的指令将清空，是否确认删除该设备", "After deleting the device, the instructions related to it will be cleared. Is it ok to delete the device?"), "Delete", MessageBoxButton.YesNo))
                    {
                    TreeViewItem item = treMonitData.SelectedItem as TreeViewItem;
                    // The port comes from the parent's Tag. Ethernet is matched under both its
                    // Chinese and English names.
                    string port = (item.Parent as TreeViewItem).Tag.ToString();
                    string devname = item.Header.ToString();
                    ComDevice selectedDev = null;
                    if (port == "COM0")
                        {
                        foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com0DeviceGroup)
                            {
                            if (dev.DeviceName == devname)
                                {
                                selectedDev = dev;
                                break;
                                }
                            }
                        // Removes the device from the in-memory group and its node from the tree.
                        // Nothing is sent to the box here; BtnStartDataMonit_Click writes the
                        // device topics.
                        AboxInfo.Init.TopicParam.Com0DeviceGroup.Remove(selectedDev);//写入
                        titemCom0.Items.Remove(item);
                        }
                    if (port == "COM1")
                        {
                        foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com1DeviceGroup)
                            {
                            if (dev.DeviceName == devname)
                                {
                                selectedDev = dev;
                                break;
                                }
                            }
                        AboxInfo.Init.TopicParam.Com1DeviceGroup.Remove(selectedDev);//写入
                        titemCom1.Items.Remove(item);
                        }
                    if (port == "以太网"||port== "Ethernet")
                        {
                        foreach (ComDevice dev in AboxInfo.Init.TopicParam.NetDeviceGroup)
                            {
                            if (dev.DeviceName == devname)
                                {
                                selectedDev = dev;
                                break;
                                }
                            }
                        AboxInfo.Init.TopicParam.NetDeviceGroup.Remove(selectedDev);//写入
                        titemNet.Items.Remove(item);
                        }
                    // Both order grids on the current S20DevTopicList are emptied so they no
                    // longer show the deleted device.
                    S20DevTopicList.WinSelf.datagrid.ItemsSource = null;
                    S20DevTopicList.WinSelf.datagridWorder.ItemsSource = null;
                    }
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        /// <summary>
        /// 新建树设备事件
        /// 模拟点击 用于自动打开修改界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigComDev_Click(object sender, RoutedEventArgs e)
            {
            try
                {
                // Works from the tree's SelectedItem, not from sender, so the context menu and the
                // double click both act on the selected node.
                TreeViewItem item = treMonitData.SelectedItem as TreeViewItem;
                string port = (item.Parent as TreeViewItem).Tag.ToString();
                string devname = item.Header.ToString();
                ComDevice selectedDev = null;
                if (port == "COM0")
                    {
                    foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com0DeviceGroup)
                        {
                        if (dev.DeviceName == devname)
                            {
                            selectedDev = dev;
                            break;
                            }
                        }
                    }
                if (port == "COM1")
                    {
                    foreach (ComDevice dev in AboxInfo.Init.TopicParam.Com1DeviceGroup)
                        {
                        if (dev.DeviceName == devname)
                            {
                            selectedDev = dev;
                            break;
                            }
                        }
                    }
                // Ethernet devices open ModifyNetDev and return early. Serial devices fall through
                // to ModifySerialDev.
                if (port == "以太网" || port == "Ethernet")
                    {
                    foreach (ComDevice dev in AboxInfo.Init.TopicParam.NetDeviceGroup)
                        {
                        if (dev.DeviceName == devname)
                            {
                            selectedDev = dev;
                            break;
                            }
                        }
                    if (selectedDev == null)//选择不正确
                        throw new Exception("选择通信设备异常！");
                    ModifyNetDev win1 = new ModifyNetDev(selectedDev, this);
                    win1.ShowDialog();
                    return;
                    }
                if (selectedDev == null)//选择不正确
                    throw new Exception("选择通信设备异常！");
                ModifySerialDev win = new ModifySerialDev(selectedDev, this);
                win.ShowDialog();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        /// <summary>
        /// Raised when a device node is selected. It reloads SelectDevice and the order view for
        /// that node.
        /// </summary>
        public void ComDevOrder_Selected(object sender, RoutedEventArgs e)//菜单选择
            {
            try
                {
                RefrushDevTopicDatagrid();
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void TitemGroup_Selected(object sender, RoutedEventArgs e)
            {
            try
                {
                // Opens the total order view (3).
                FrameDataSelect = 3;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void StckDataMonit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            try
                {
                // Opens the free monitor view (4). It runs on the header's preview mouse down, so
                // it works without a Selected handler on the node.
                FrameDataSelect = 4;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void StckSysInfo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
            try
                {
                // Opens the system info view (5), which also shows the SD register tip.
                FrameDataSelect = 5;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void StackPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            try
                {
                // Opens the Ali IoT home view (1) from a click on the Ali node header.
                FrameDataSelect = 1;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void StckTianYi_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            try
                {
                FrameDataSelect = 7;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }

        private void titemEdgeComputer_Selected(object sender, RoutedEventArgs e)
            {
            try
                {
                // Opens the edge computing view (6).
                FrameDataSelect = 6;
                }
            catch (Exception ex)
                {
                MsgHint.Show(ex.Message);
                }
            }
        }
    }
