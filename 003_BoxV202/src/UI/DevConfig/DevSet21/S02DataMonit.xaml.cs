/*
 * Builds and drives the device-configuration tree for the gateway's serial ports (COM0, COM1) and
 * its Ethernet port, keeping the tree in step with the device groups held in
 * AboxInfo21.Init.TopicParam. InitWinShow fills the tree from those groups, and each device node
 * gets a context menu and selection handlers that resolve the node back to its ComDevice by
 * matching the header text against DeviceName. FrameDataSelect chooses which sub-page the
 * right-hand frame shows. InterfaceSelect, ProtocolSelect and SelectDevice are set just before a
 * dialog is opened with this page, so the dialog can read them. The static Winself and
 * S20DevTopicList.WinSelf references tie this page to its sub-pages.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace BoxV2_02.UI.DevConfig.DevSet21
{


    /// <summary>
    /// S02DataMonit.xaml 的交互逻辑
    /// </summary>
    public partial class S02DataMonit : Page, IS02DataMonit
    {
        /// <summary>
        /// Shows or hides the cloud node at the top of the tree. The Contains checks make repeated
        /// sets harmless: setting true twice inserts the node only once, and setting false when the
        /// node is already gone does nothing.
        /// </summary>
        public bool IsAliDevice
        {
            set 
            {
                if (value)
                {
                    // Index 0 keeps the cloud node above the port nodes whenever it is shown
                    // again.
                    if(!treMonitData.Items.Contains(titemAliYun))
                        treMonitData.Items.Insert(0,titemAliYun);
                }
                else
                {
                    if(treMonitData.Items.Contains(titemAliYun))
                        treMonitData.Items.Remove(titemAliYun);
                }
                _isalidevice = value;
            }
            get { return _isalidevice; }
        }
        bool _isalidevice;

        #region 通用
        /// <summary>
        /// Set in the constructor, so it holds the most recently constructed page.
        /// </summary>
        public static S02DataMonit Winself;
        /// <summary>
        /// 元素直系查找
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // The type test is exact, so a subclass of T is not matched. The walk climbs visual
            // parents until it finds T and returns null if it reaches the root without a match.
            while (source != null && source.GetType() != typeof(T))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source;
        }

        /// <summary>
        /// 初始化显示界面
        /// </summary>
        public void InitWinShow()
        {
            // The port nodes are emptied first so that calling this again rebuilds the device
            // nodes instead of adding duplicates.
            titemCom0.Items.Clear();
            titemCom1.Items.Clear();
            titemNet.Items.Clear();
            foreach (var comdev in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
            {
                // Each group's protocol property is overwritten on every pass, so it ends up
                // holding the last device's ProtocolFileName. For example, devices using "P1" and
                // then "P2" on COM0 leave ProtocolCom0 as "P2"; an empty group leaves the earlier
                // value unchanged.
                AddTreeDevItem(comdev, DevPort.SerialCom0);
                ProtocolCom0 = comdev.ProtocolFileName;
            }
            foreach (var comdev in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
            {
                AddTreeDevItem(comdev, DevPort.SerialCom1);
                ProtocolCom1 = comdev.ProtocolFileName;
            }
            foreach (var comdev in AboxInfo21.Init.TopicParam.NetDeviceGroup)
            {
                AddTreeDevItem(comdev, DevPort.Ethernet);
                ProtocolEthernet = comdev.ProtocolFileName;
            }
            // For DeviceType "2" or "3" the COM0 node is taken out of the tree, along with its
            // menu.
            if(AboxInfo21.Init.Basinfo.DeviceType=="2"||AboxInfo21.Init.Basinfo.DeviceType=="3")
                treMonitData.Items.Remove(titemCom0);
            // Reset first so the cloud node is removed unless the version and service-type test
            // below puts it back.
            IsAliDevice = false;
            // Both conditions must hold: the version is at least Ver_190_V1_02 and
            // UserMqtt.ServiceType is "1". Otherwise the node stays hidden.
            if (AboxInfo21.Init.VersionInfo >= Ver_Enum.Ver_190_V1_02 && AboxInfo21.Init.UserMqtt.ServiceType == "1")
                IsAliDevice = true;
        }
        /// <summary>
        /// 选中的通信设备
        /// </summary>
        public ComDevice SelectDevice { set; get; }

        #endregion

        #region 框架页面

        /// <summary>
        /// Starts at 0, which matches no page, so the first assignment of any page number in
        /// Page_Loaded always builds a page.
        /// </summary>
        int _frameDataSelect = 0;
        /// <summary>
        /// Values 1 to 5 load a new instance of the matching sub-page into FramePage. Any other
        /// value, such as 888, changes only the stored number. Assigning the current value does
        /// nothing, so clicking the same node twice keeps the existing page.
        /// </summary>
        public int FrameDataSelect
        {
            get { return _frameDataSelect; }
            set 
            {
                if (_frameDataSelect != value)
                {
                    // The "SD" hint label is shown only with page 5 and is collapsed for every
                    // other value, including those that load no page.
                    if(value!=5)
                        hlbSysInfo.Visibility = Visibility.Collapsed;
                    switch (value)
                    {
                        case 1:
                            N02DATAMonit.S10AliIotInfo s10 = new N02DATAMonit.S10AliIotInfo();
                            FramePage.Content = s10;
                            break;
                        case 2:
                            // The topic list is given the current SelectDevice. On first load this
                            // can still be null, because no device has been selected yet.
                            N02DATAMonit.S20DevTopicList s20 = new N02DATAMonit.S20DevTopicList(SelectDevice, this);
                            FramePage.Content = s20;
                            break;
                        case 3:
                            N02DATAMonit.S30TotalTopic s30 = new N02DATAMonit.S30TotalTopic();
                            FramePage.Content = s30;
                            break;
                        case 4:
                            N02DATAMonit.S40FreeMonitor s40 = new N02DATAMonit.S40FreeMonitor();
                            FramePage.Content = s40;
                            break;
                        case 5:
                            N02DATAMonit.S50SysInfo s50 = new N02DATAMonit.S50SysInfo();
                            FramePage.Content = s50;
                            hlbSysInfo.Visibility = Visibility.Visible;
                            break;
                    }

                    _frameDataSelect = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// 界面中文切换
        /// </summary>
        void LanguangeHint()
        {
            // The Chinese texts come from the XAML. For any other language, the English texts
            // below replace them once, at construction.
            if (MLanguage.IsChinese)
                return;
            lbTitle.Content = "Data Monit";
            lbHint.Content = "Right-click node add function";
            BtnMSset.Content = "MQTT server";
            btnStartDataMonit.Content = "Start data monitoring";
            hlbSysInfo.Content = "Tip: the \"SD\" in the list refers to ABox's own system register";
            cmenuAddDevCom0.Header = "Add Device";
            cmenuPrtcolCom0.Header = "Protocol Set";
            cmenuAddDevCom1.Header = "Add Device";
            cmenuPrtcolCom1.Header = "Protocol Set";
            lbTreeAliYun.Content = "ALi IOT";
            lbTreeNet.Content = "Ethernet";
            cmenuAddDevNet.Header = "Add Device";
            lbtopictotal.Content = "Order Total";
            lbTreeData.Content = "Free Monit";
            lbTreeSys.Content = "System Info";
            // The device-node menu items are not set here; AddTreeDevItem picks their text when
            // each node is created.
            cmenuSerialCom0.Header = "Serial port Settings"; 
            cmenuSerialCom1.Header = "Serial port Settings"; 


        }

        /// <summary>
        /// Starting from 1970 means the first click after construction is always more than 2000 ms
        /// later, so it passes the rate check.
        /// </summary>
        DateTime lasttimeData = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        DateTime nowtimeData ;

        public S02DataMonit()
        {
            // Must run before LanguangeHint, which writes to named elements that
            // InitializeComponent creates.
            InitializeComponent();
            Winself = this;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // An exception while filling the tree, such as a protocol name shorter than two
                // characters in AddTreeDevItem, lands in the catch below. In that case the frame
                // is not set to page 2.
                InitWinShow();
                FrameDataSelect = 2;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// mqtt服务器配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMSset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog gets this page and is modal, so the page is blocked until it closes.
                MqttServer mSSet = new MqttServer(this); 
                mSSet.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


        /// <summary>
        /// 按键启动数据监视
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStartDataMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                nowtimeData = new DateTime();
                nowtimeData = System.DateTime.Now;
                TimeSpan ts = nowtimeData.Subtract(lasttimeData);
                double dispMilliSec = ts.TotalMilliseconds;
                // Only clicks more than 2000 ms after the last accepted click go through. With an
                // accepted click at t, a click at t+1.5 s is refused and leaves the timestamp
                // unchanged. A click at t+2.5 s is measured from t (2500 > 2000) and is accepted.
                if (dispMilliSec > 2000)
                {
                    // The timestamp is stored before the config is written, so a click that then
                    // fails still starts a new 2-second window.
                    lasttimeData = new DateTime();
                    lasttimeData = System.DateTime.Now;
                    // The MQTT service and device topic sections are written first, and the enable
                    // command is sent only after WriteConfig returns. If either call throws, the
                    // success message is skipped and the catch shows the error instead.
                    System.Collections.Generic.List<ConfigType> lsCfg = new System.Collections.Generic.List<ConfigType>();
                    lsCfg.Add(ConfigType.MqttUserService);
                    lsCfg.Add(ConfigType.DeviceTopic);
                    DevComm21.Init.WriteConfig(lsCfg, AboxInfo21.Init);
                    DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                    MsgHint.Show(MLanguage.Switch("启用成功", "Succeed"), 1900);
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("操作过于频繁，请稍后重试", "The operation is too frequent, please try again later"), 1000);
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

    #region 接口协议等
    /// <summary>
    /// These getters replace null with "" on first read, so the Length checks in the menu handlers
    /// never see null.
    /// </summary>
    public string ProtocolCom0 { get => _protocolcom0 == null ? _protocolcom0 = "" : _protocolcom0; set => _protocolcom0 = value; }
        string _protocolcom0;
        public string ProtocolCom1 { get => _protocolcom1 == null ? _protocolcom1 = "" : _protocolcom1; set => _protocolcom1 = value; }
        string _protocolcom1;
        public string ProtocolEthernet { get => _protocolethernet == null ? _protocolethernet = "" : _protocolethernet; set => _protocolethernet = value; }
        string _protocolethernet;
        /// <summary>
        /// Set by the handlers just before opening a dialog with this page. It tells the dialog
        /// which port the action is for.
        /// </summary>
        public DevPort InterfaceSelect { set => _interfaceselect = value; get => _interfaceselect; }
        DevPort _interfaceselect;
        public string ProtocolSelect { get => _protocolselect == null ? _protocolselect = "" : _protocolselect; set => _protocolselect = value; }
        string _protocolselect;

        public void AddTreeDevItem(ComDevice comdev, DevPort selectport)
        {
            // The header is the plain DeviceName string. Later lookups compare Header.ToString()
            // with DeviceName, so the header must stay that exact text.
            TreeViewItem comdevtree = new TreeViewItem() { Header = comdev.DeviceName };
            System.Windows.Controls.ContextMenu contextMenu = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem mitem1 = new MenuItem();
            mitem1.Header = MLanguage.Switch("删除设备", "Delete Device");
            // The menu text is chosen from the language at the moment the node is created.
            mitem1.Click += DeleteComDev_Click;
            System.Windows.Controls.MenuItem mitem2 = new MenuItem();
            mitem2.Header = MLanguage.Switch("配置设备", "Device Config");
            mitem2.Click += ConfigComDev_Click;
            contextMenu.Items.Add(mitem1);
            contextMenu.Items.Add(mitem2);
            comdevtree.ContextMenu = contextMenu;
            // Selecting a device node reloads the topic list for it. A double-click opens the same
            // config dialog as the menu, which reads the tree's SelectedItem.
            comdevtree.Selected += ComDevOrder_Selected;
            comdevtree.MouseDoubleClick += ConfigComDev_Click;
            // The tooltip drops the first two characters of ProtocolFileName. For "ABxyz" it shows
            // "xyz"; a name shorter than two characters throws ArgumentOutOfRangeException to the
            // caller.
            comdevtree.ToolTip = comdev.ProtocolFileName.Substring(2);
            // Any port value not listed below falls back to the COM0 node.
            TreeViewItem tempitem = titemCom0;
            switch (selectport)
            {
                case DevPort.SerialCom0:
                    tempitem = titemCom0;
                    break;
                case DevPort.SerialCom1:
                    tempitem = titemCom1;
                    break;
                case DevPort.Ethernet:
                    tempitem = titemNet;
                    break;
            }
            tempitem.Items.Add(comdevtree);
        }
        /// <summary>
        /// 修改节点名称
        /// </summary>
        /// <param name="oldname"></param>
        /// <param name="newname"></param>
        /// <param name="selectport"></param>
        public void ModifyTreeDevItem(string oldname, string newname, DevPort selectport)
        {
            // Picks the port node the same way as AddTreeDevItem, with COM0 as the fallback.
            TreeViewItem tempitem = titemCom0;
            switch (selectport)
            {
                case DevPort.SerialCom0:
                    tempitem = titemCom0;
                    break;
                case DevPort.SerialCom1:
                    tempitem = titemCom1;
                    break;
                case DevPort.Ethernet:
                    tempitem = titemNet;
                    break;
            }
            foreach (TreeViewItem tr in tempitem.Items)
            {
                // Only the first node whose header matches oldname is renamed. If two devices
                // share a name, the later one keeps the old header.
                if (tr.Header.ToString() == oldname)
                {
                    tr.Header = newname;
                    break;
                }
            }
            // The reload works from the tree's current selection, not from the renamed node.
            RefrushDevTopicDatagrid();
        }

        public void RefrushDevTopicDatagrid()
        {
            try
            {
                // Works only when a device node is selected: with no selection, or with a
                // top-level node whose Parent is not a TreeViewItem, a NullReferenceException is
                // raised and reported by the catch.
                string comdevname = (treMonitData.SelectedItem as TreeViewItem).Header.ToString();
                // The parent's Tag gives the port: "COM0", "COM1", or the Ethernet tag from XAML,
                // which the else branch handles.
                string comdevdev = ((treMonitData.SelectedItem as TreeViewItem).Parent as TreeViewItem).Tag.ToString();

                ComDevice tempcomdevic = null;
                if (comdevdev.Contains("COM"))
                {
                    if (comdevdev == "COM0")
                    {
                        InterfaceSelect = DevPort.SerialCom0;
                        foreach (var comdev in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                        {
                            if (comdev.DeviceName == comdevname)
                            {
                                tempcomdevic = comdev;
                                break;
                            }
                        }
                    }
                    if (comdevdev == "COM1")
                    {
                        InterfaceSelect = DevPort.SerialCom1;
                        foreach (var comdev in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                        {
                            if (comdev.DeviceName == comdevname)
                            {
                                tempcomdevic = comdev;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    InterfaceSelect = DevPort.Ethernet;
                    //以太网的部分
                    foreach (var comdev in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                    {
                        if (comdev.DeviceName == comdevname)
                        {
                            tempcomdevic = comdev;
                            break;
                        }
                    }
                }
                // The tree node has no matching device in its port group, so the topic page is not
                // rebuilt.
                if (tempcomdevic == null) throw new Exception("当前通信设备信息异常");
                SelectDevice = tempcomdevic;
                // Setting 888 first moves the setter off 2, because setting 2 while 2 is current
                // would be ignored. The next line then builds a fresh topic list page for the new
                // SelectDevice.
                FrameDataSelect = 888;
                FrameDataSelect = 2;
                // The refresh goes through the static S20DevTopicList.WinSelf, so it runs after
                // the new list page has been placed in the frame. It passes the parent node's Tag
                // as the port name.
                N02DATAMonit.S20DevTopicList.WinSelf.RefrushDevOrder(comdevdev);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 根据通信设备查找框架
        /// </summary>
        public void RefrushSelectDeviceTopic()
        {
            // Unlike RefrushDevTopicDatagrid, this starts from SelectDevice rather than the tree
            // selection, and finds the port from SerialNo.
            ComDevice temp = SelectDevice;
            if (temp == null)
            {
                MsgHint.Show(MLanguage.Switch("所选通信设备对象为空!","The selected communication device object is empty!"));
                return;
            }
            try
            {
                string selectComDev = "";
                // The device is looked up again by name in its port group, so SelectDevice ends up
                // as the instance stored in the configuration. If no name matches, the original
                // object is kept.
                if (temp.SerialNo == "ttyS0")
                {
                    selectComDev = "COM0";
                    InterfaceSelect = DevPort.SerialCom0;
                    foreach (var comdevtemp in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                    {
                        if (comdevtemp.DeviceName == temp.DeviceName)
                        {
                            temp = comdevtemp;
                            break;
                        }
                    }
                }
                else if (temp.SerialNo == "ttyS1")
                {
                    selectComDev = "COM1";
                    InterfaceSelect = DevPort.SerialCom1;
                    foreach (var comdevtemp in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                    {
                        if (comdevtemp.DeviceName == temp.DeviceName)
                        {
                            temp = comdevtemp;
                            break;
                        }
                    }
                }
                else if (temp.SerialNo == "Ethernet")
                {
                    // Here the port name is the language-dependent label, whereas
                    // RefrushDevTopicDatagrid passes the node Tag. A SerialNo that matches none of
                    // the three branches leaves the name as "" and InterfaceSelect unchanged.
                    selectComDev = MLanguage.Switch("以太网口", "Etherent");
                    InterfaceSelect = DevPort.Ethernet;
                    foreach (var comdevtemp in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                    {
                        if (comdevtemp.DeviceName == temp.DeviceName)
                        {
                            temp = comdevtemp;
                            break;
                        }
                    }
                }
                SelectDevice = temp;
                // Same 888-then-2 sequence as in RefrushDevTopicDatagrid, to force a new topic
                // list page.
                FrameDataSelect = 888;
                FrameDataSelect = 2;
                N02DATAMonit.S20DevTopicList.WinSelf.RefrushDevOrder(selectComDev);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 通信设备右键单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreMonitData_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // e.OriginalSource is usually an inner visual such as the Label in the header, so
                // the code walks up to the TreeViewItem that holds it.
                var treeViewItem =
            VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                if (treeViewItem != null)
                {
                    // A TreeViewItem that gets focus becomes selected. The menu handlers rely on
                    // this, because they read treMonitData.SelectedItem rather than the item that
                    // was clicked.
                    treeViewItem.Focus();
                    e.Handled = true;
                }


            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 0口标准通讯协议设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmenuSerialCom0_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InterfaceSelect = DevPort.SerialCom0;
                // The serial-parameter dialog receives only the port, not the page.
                N02DATAMonit.SerialParamSet serialParamSet = new N02DATAMonit.SerialParamSet(InterfaceSelect);
                serialParamSet.ShowDialog();
            }
            catch (Exception ex)
            {
                
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 1口标准通讯协议设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmenuSerialCom1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InterfaceSelect = DevPort.SerialCom1;
                N02DATAMonit.SerialParamSet serialParamSet = new N02DATAMonit.SerialParamSet(InterfaceSelect);
                serialParamSet.ShowDialog();
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 菜单-修改协议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmenuProtocol_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The right-click focus step has already made the clicked port node the selection,
                // and its Tag names the port.
                var treitem = treMonitData.SelectedItem as TreeViewItem;
                switch ((treitem.Tag as string))
                {
                    case "COM0":
                        InterfaceSelect = DevPort.SerialCom0;
                        ProtocolSelect = ProtocolCom0;
                        break;
                    case "COM1":
                        InterfaceSelect = DevPort.SerialCom1;
                        ProtocolSelect = ProtocolCom1;
                        break;
                    // For a Tag other than COM0 or COM1, ProtocolSelect keeps whatever value it
                    // had before.
                    default:
                        break;
                }
                // The protocol can be changed only while no devices hang under the port, or while
                // no protocol longer than two characters is set.
                if (ProtocolSelect.Length > 2 && treitem.Items.Count > 0)
                {
                    MsgHint.Show(MLanguage.Switch("修改通信协议前请先删除该串口的通讯设备", "Please delete the communication device of the serial port before modifying the communication protocol"));
                    return;
                }
                // The dialog gets the page, so it sees the InterfaceSelect and ProtocolSelect
                // values set above.
                N02DATAMonit.SerialProtocol serialProtocol = new N02DATAMonit.SerialProtocol(this);
                serialProtocol.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 为指定串口增加设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmenuAddDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so that a node that is neither COM0 nor COM1 fails the length
                // check below instead of reusing an earlier protocol.
                ProtocolSelect = "";
                TreeViewItem comTreeGrp = treMonitData.SelectedItem as TreeViewItem;
                if (comTreeGrp.Tag.ToString() == "COM0")
                {
                    InterfaceSelect =DevPort.SerialCom0;
                    ProtocolSelect = ProtocolCom0;
                }
                if (comTreeGrp.Tag.ToString() == "COM1")
                {
                    InterfaceSelect = DevPort.SerialCom1;
                    ProtocolSelect = ProtocolCom1;
                }
                // A protocol of fewer than two characters, including the "" from an unset port,
                // blocks adding a device. The thrown message is shown by the catch.
                if (ProtocolSelect.Length < 2)
                    throw new Exception(MLanguage.Switch("请先选择串口通信协议，再添加设备。", "Please select serial protocol before adding device."));
                N02DATAMonit.AddSerialDevice addDevice = new AddSerialDevice(this);
                addDevice.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 为指定以太网参配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmenuAddDevNet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ethernet has no protocol check; the Ethernet protocol, possibly "", is passed on
                // as it is.
                InterfaceSelect = DevPort.Ethernet;
                ProtocolSelect = ProtocolEthernet;

                N02DATAMonit.AddNetDevice addDevice = new AddNetDevice(this);
                addDevice.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 删除通信设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteComDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing is removed unless the user answers Yes.
                if (MsgHint.Show(MLanguage.Switch("删除设备后与之相关的指令将清空，是否确认删除该设备", "After deleting the device, the instructions related to it will be cleared. Is it ok to delete the device?"), "Delete", MessageBoxButton.YesNo))
                {
                    TreeViewItem selectDev = treMonitData.SelectedItem as TreeViewItem;
                    // The parent's Tag picks which configuration group and tree node to remove
                    // from. A device is always found by name within its own port only.
                    string comadminname = ((selectDev.Parent as TreeViewItem).Tag.ToString());
                    string comdevname = selectDev.Header.ToString();
                    ComDevice tempcomdevic = null;
                    switch (comadminname)
                    {
                        case "COM0":
                            foreach (var comdev in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                            {
                                if (comdev.DeviceName == comdevname)
                                {
                                    tempcomdevic = comdev;
                                    break;
                                }
                            }
                            // The device is removed from the configuration group and from the tree
                            // together, so the two stay in step.
                            AboxInfo21.Init.TopicParam.Com0DeviceGroup.Remove(tempcomdevic);
                            titemCom0.Items.Remove(selectDev);
                            break;
                        case "COM1":
                            foreach (var comdev in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                            {
                                if (comdev.DeviceName == comdevname)
                                {
                                    tempcomdevic = comdev;
                                    break;
                                }
                            }
                            AboxInfo21.Init.TopicParam.Com1DeviceGroup.Remove(tempcomdevic);
                            titemCom1.Items.Remove(selectDev);
                            break;
                        // LanguangeHint never changes this Tag, so the XAML value "以太网" is what
                        // arrives here. "Ethernet" is accepted as well.
                        case "以太网":
                        case "Ethernet":
                            foreach (var comdev in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                            {
                                if (comdev.DeviceName == comdevname)
                                {
                                    tempcomdevic = comdev;
                                    break;
                                }
                            }
                            AboxInfo21.Init.TopicParam.NetDeviceGroup.Remove(tempcomdevic);
                            titemNet.Items.Remove(selectDev);
                            break;
                        default:
                            break;
                    }
                    // Both grids of the topic list page are cleared through its static WinSelf, so
                    // no rows of the deleted device remain on screen.
                    N02DATAMonit.S20DevTopicList.WinSelf.datagrid.ItemsSource = null;
                    N02DATAMonit.S20DevTopicList.WinSelf.datagridWorder.ItemsSource = null;
                }

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 修改设备配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfigComDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reached from the menu or from a double-click. In both cases the device is taken
                // from the tree's selection, not from the sender.
                TreeViewItem selectDev = treMonitData.SelectedItem as TreeViewItem;
                string comadminname = ((selectDev.Parent as TreeViewItem).Tag.ToString());
                string comdevname = selectDev.Header.ToString();
                ComDevice tempcomdevic = null;
                switch (comadminname)
                {
                    case "COM0":
                        foreach (var comdev in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                        {
                            if (comdev.DeviceName == comdevname)
                            {
                                tempcomdevic = comdev;
                                break;
                            }
                        }
                        break;
                    case "COM1":
                        foreach (var comdev in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                        {
                            if (comdev.DeviceName == comdevname)
                            {
                                tempcomdevic = comdev;
                                break;
                            }
                        }

                        break;
                    case "以太网":
                    case "Ethernet":
                        foreach (var comdev in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                        {
                            if (comdev.DeviceName == comdevname)
                            {
                                tempcomdevic = comdev;
                                break;
                            }
                        }
                        // Ethernet devices open ModifyNetDev and return here, so the serial dialog
                        // below is reached only for COM0 and COM1.
                        if (tempcomdevic == null) throw new Exception("选择通信设备异常！");
                        N02DATAMonit.ModifyNetDev modifyNetDev = new ModifyNetDev(tempcomdevic, this);
                        modifyNetDev.ShowDialog();
                        return;
                    default:
                        break;
                }
                // A port Tag outside the cases above leaves tempcomdevic null and ends here with
                // an error message.
                if (tempcomdevic == null) throw new Exception("选择通信设备异常！");
                N02DATAMonit.ModifySerialDev modifySerialDev = new ModifySerialDev(tempcomdevic, this);
                modifySerialDev.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 通信设备选中-修改了部分
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ComDevOrder_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Selecting a device node rebuilds the topic page for that device.
                RefrushDevTopicDatagrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }

        /// <summary>
        /// 所有指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitemGroup_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // Page 3 shows the list of all topics. Because the setter ignores an unchanged
                // value, selecting this node again keeps the existing page.
                FrameDataSelect = 3;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        private void StckDataMonit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the Preview (tunnelling) mouse-down event on the header, so the page
                // switches as the press begins.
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
                // This node uses mouse-up rather than mouse-down. Page 5 also shows the "SD" hint
                // label.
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
                // This handler belongs to the cloud node's header, and page 1 is the cloud
                // information page.
                FrameDataSelect = 1;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

   
    }
}
