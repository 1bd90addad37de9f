/*
 * Hosts the data-monitoring screen: a tree of serial (COM0, COM1) and Ethernet devices on the
 * left, and a frame on the right whose page is chosen by the FrameDataSelect number. Page_Loaded
 * rebuilds the device nodes from the shared AboxInfo21.Init.TopicParam groups and opens the topic
 * list. Device lookups always go from the selected node's Header (the device name) and its
 * parent's Tag (the port) back into the matching device group. Right-click focuses a node first,
 * so the context-menu handlers, which all read treMonitData.SelectedItem, act on the clicked node.
 * InterfaceSelect, ProtocolSelect and SelectDevice are set on this page just before a dialog or
 * child page that is handed this page is opened.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet21
{
    /// <summary>
    /// S02DataMonit2022.xaml 的交互逻辑
    /// </summary>
    public partial class S02DataMonit2022 : Page,IS02DataMonit
    {
        /// <summary>
        /// Set to the instance most recently constructed, so other screens can reach the page
        /// without holding a reference.
        /// </summary>
        public static S02DataMonit2022 Winself;
        private bool _isalidevice;
        public bool IsAliDevice 
        {
            get
            {
                return _isalidevice;
            }
            set
            {
                // Inserting at index 0 keeps the Ali channel node at the top of the tree; the
                // Contains checks make repeated sets harmless, so the node is never added twice or
                // removed when absent.
                if (value)
                {
                    if (!treMonitData.Items.Contains(titemAliYun))
                            treMonitData.Items.Insert(0, titemAliYun);
                }
                else
                {
                    if(treMonitData.Items.Contains(titemAliYun))
                    {
                        treMonitData.Items.Remove(titemAliYun);
                    }
                }
                _isalidevice=value;
            }
        }
        public void RefrushSelectDeviceTopic() { }
        /// <summary>
        /// Walks up the visual tree from a clicked element until it finds an element whose runtime
        /// type is exactly T; subclasses of T do not match, and null comes back if the root is
        /// passed first.
        /// </summary>
        static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }
        /// <summary>
        /// 刷新Treeview MQTT设备
        /// </summary>
        public void InitWinShow()
        {
            // Clears only the device nodes under the three port nodes, so calling this again
            // rebuilds the list instead of adding duplicates.
            titemCom0.Items.Clear();
            titemCom1.Items.Clear();
            titemNet.Items.Clear();
            foreach (ComDevice cd in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
            {
                AddTreeDevItem(cd, DevPort.SerialCom0);
                // Each port's protocol ends up as the last device's ProtocolFileName; with an
                // empty group the property keeps its earlier value, which reads as "" if it was
                // never set.
                ProtocolCom0 = cd.ProtocolFileName;
            }
            foreach (ComDevice cd in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
            {
                AddTreeDevItem(cd, DevPort.SerialCom1);
                ProtocolCom1 = cd.ProtocolFileName;
            }
            foreach (ComDevice cd in AboxInfo21.Init.TopicParam.NetDeviceGroup)
            {
                AddTreeDevItem(cd, DevPort.Ethernet);
                ProtocolEthernet = cd.ProtocolFileName;
            }
            // For device types "2" and "3" the COM0 node is removed from the tree, so its devices
            // and menu are no longer reachable from the tree.
            if (AboxInfo21.Init.Basinfo.DeviceType == "2"||AboxInfo21.Init.Basinfo.DeviceType=="3")
                treMonitData.Items.Remove(titemCom0);

            // Reset to false first so the Ali node is dropped unless this call finds version V15
            // or later with MQTT service type "10".
            IsAliDevice = false;
            if (AboxInfo21.Init.VersionInfo >= DeviceVersion.V15 &&AboxInfo21.Init.UserMqtt.ServiceType == "10")
                IsAliDevice = true;
        }
        public ComDevice SelectDevice { get; set; }
        private int _frameDataSelect = 0;
        public int FrameDataSelect 
        {
            get { return _frameDataSelect; }
            set 
            {
                // Only a changed value does anything, so clicking the same node twice keeps the
                // current page; any value outside 1 to 6 is still stored but leaves the frame
                // content as it is.
                if(_frameDataSelect!= value)
                {
                    // The "SD" hint label belongs to the system-info page only, so every other
                    // selection hides it and case 5 shows it again.
                    if(value!=5)hlbSysInfo.Visibility = Visibility.Hidden;
                    switch (value)
                    {
                        case 1:
                            // Every selection builds a new page instance, so a page's state is not
                            // kept when the user switches away and back.
                            FramePage.Content = new N02ALiIotMonit.S10ALiIotHome();
                            break;
                        case 2://主题清单列表
                            // SelectDevice is read here, so it must be set before the value 2 is
                            // assigned.
                            FramePage.Content = new N02DATAMonit.S20DevTopicList(SelectDevice,this);
                            break;
                        case 3://汇总列表
                            FramePage.Content = new N02DATAMonit.S30TotalTopic();
                            break;
                        case 4://自由监听
                            FramePage.Content = new N02DATAMonit.S40FreeMonitor();

                            break;
                        case 5://S50系统信息
                            FramePage.Content = new N02DATAMonit.S50SysInfo();
                            hlbSysInfo.Visibility = Visibility.Visible;
                            break;
                        case 6://S60边缘计算
                            FramePage.Content = new N02DATAMonit.EdgeHom();
                            break;
                    }
                    _frameDataSelect = value;

                }
            } 
        }
        private void LanguangeHint()
        {
            // The XAML already holds the Chinese text, so only the English branch rewrites labels,
            // headers and hints.
            if (MLanguage.IsChinese)
            {

            }
            else
            {
                lbTitle.Content = "Data Monit";
                lbHint.Content = "Right-click node add function";//"右键节点添加功能.";
                BtnMSset.Content = "MQTT server";// "MQTT 服务：";
                btnStartDataMonit.Content = "Start data monitoring";//"启用监听指令";
                hlbSysInfo.Content = "Tip: the \"SD\" in the list refers to ABox's own system register";//"提示：列表中的 \"SD\" 指ABox自身的系统寄存器";

                cmenuAddDevCom0.Header = "Add Device";// "添加设备";
                cmenuPrtcolCom0.Header = "Protocol Set";//"协议配置";
                cmenuAddDevCom1.Header = "Add Device";// "添加设备";
                cmenuPrtcolCom1.Header = "Protocol Set";//"协议配置";
                lbTreeAliYun.Content = "ALi IOT";// "阿里物联通道";
                lbTreeNet.Content = "Ethernet";// "以太网";
                cmenuAddDevNet.Header = "Add Device";// "添加设备";
                lbtopictotal.Content = "Order Total";// "指令汇总";
                lbTreeData.Content = "Free Monit";//"自由监听";
                lbTreeSys.Content = "System Info";// "系统信息";
            }
        }
        /// <summary>
        /// Starting at 1970 makes the first click on the start button always pass the two-second
        /// check.
        /// </summary>
        DateTime lasttimeData = new DateTime(1970, 1, 1, 0, 0, 0, 0);//记录最后点击时间
        DateTime nowtimeData;
        public S02DataMonit2022()
        {
            this.InitializeComponent();
            Winself = this;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure while rebuilding the tree or opening the first page is shown as a
                // message instead of escaping the Loaded event.
                InitWinShow();
                // Opens the device topic list first; SelectDevice is still null at this point
                // unless it was set earlier.
                FrameDataSelect = 2;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnMSset_Click(object sender, RoutedEventArgs e)//添加MQTT 服务
        {
            try
            {
                // Shown modally; the topic list is rebuilt only when the dialog reports IsOK, and
                // FrameDataSelect is updated so it matches the page now shown.
                var ms = new N02DATAMonit.MqttServer(this);
                ms.ShowDialog();
                if (ms.IsOK)
                {
                    FrameDataSelect = 888;//Frame 不被刷新
                    FrameDataSelect = 2;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnStartDataMonit_Click(object sender, RoutedEventArgs e)//启用数据监控指令
        {
            try
            {
                // Clicks within two seconds of the last accepted one are refused. For example, one
                // accepted at 10:00:00.0 and another at 10:00:01.5 give 1500 ms, which is not over
                // 2000, so the second is rejected.
                nowtimeData = DateTime.Now;
                TimeSpan ts = nowtimeData.Subtract(lasttimeData);
                double mstime = ts.TotalMilliseconds; //总毫秒数

                if (mstime > 2000)
                {
                    // The time is stored before the write, so even if writing the config throws, a
                    // retry within two seconds is still refused.
                    lasttimeData = DateTime.Now;
                    // Service type "10" is the same value that enables the Ali channel node; for
                    // any other service the Ali topics are cleared so they are not written to the
                    // box.
                    if(AboxInfo21.Init.UserMqtt.ServiceType!= "10")
                    {
                        AboxInfo21.Init.TopicParam.ALiIotTopic.Clear(); //清除阿里云主题 
                    }
                    // The MQTT service settings and device topics are written first, then the
                    // enable command is sent, so the box starts monitoring with the current
                    // topics.
                    ConfigType[] cftys = new ConfigType[] { ConfigType.MqttUserService, ConfigType.DeviceTopic };
                    DevComm21.Init.WriteConfig(cftys.ToList(), AboxInfo21.Init);

                    DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                    // The success hint is shown for 1900 ms.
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

        private string _protocolcom0; //COM口0协议
        /// <summary>
        /// Each protocol getter turns null into "" on first read, so callers can test Length
        /// without a null check.
        /// </summary>
        public string ProtocolCom0
        {
            get 
            {
                if (_protocolcom0 == null)
                {
                    _protocolcom0 = "";
                }
                return _protocolcom0;
            }
            set { _protocolcom0= value; }
        }
        private string _protocolcom1; //COM口1协议
        public string ProtocolCom1
        {
            get
            {
                if (_protocolcom1 == null)
                {
                    _protocolcom1 = "";
                }
                return _protocolcom1;
            }
            set { _protocolcom1 = value; }
        }
        private string _protocolethernet; //以太网ethernet协议
        public string ProtocolEthernet
        {
            get
            {
                if (_protocolethernet == null)
                {
                    _protocolethernet = "";
                }
                return _protocolethernet;
            }
            set { _protocolethernet = value; }
        }
        private DevPort _interfaceselect;//当前选择的接口
        /// <summary>
        /// Port that the next dialog or device lookup acts on; the context-menu handlers and
        /// RefrushDevTopicDatagrid set it.
        /// </summary>
        public DevPort InterfaceSelect
        {
            get { return _interfaceselect; }
            set { _interfaceselect = value; }
        }
        private string _protocolselect;
        /// <summary>
        /// Protocol of the port in InterfaceSelect, copied from ProtocolCom0, ProtocolCom1 or
        /// ProtocolEthernet just before a dialog opens.
        /// </summary>
        public string ProtocolSelect 
        {
            get
            {
                if (_protocolselect == null)
                {
                    _protocolselect = "";
                }
                return _protocolselect;
            }
            set { _protocolselect = value; }
        }
        /// <summary>
        /// 添加设备到treeview 设备列表
        /// </summary>
        /// <param name="comdev"></param>
        public void AddTreeDevItem(ComDevice comdev,DevPort selectport)//添加设备到treeview 设备列表
        {
            //树列表建立
            TreeViewItem tm = new TreeViewItem
            {
                Header = comdev.DeviceName
            };
            //右键菜单 
            ContextMenu cm = new ContextMenu();
            // Each device node carries its own delete and configure menu; both handlers find the
            // device again from the selected node, not from this comdev.
            MenuItem mu0 = new MenuItem();
            mu0.Header = MLanguage.Switch("删除设备", "Delete Device"); //"删除设备";
            mu0.Click += DeleteComDev_Click;

            MenuItem mu1 = new MenuItem();
            mu1.Header = MLanguage.Switch("配置设备", "Device Config"); //"配置设备";
            mu1.Click += ConfigComDev_Click;

            cm.Items.Add(mu0);
            cm.Items.Add(mu1);
            tm.ContextMenu = cm;
            // Selecting a device node opens its topic list; double-clicking opens its
            // configuration dialog.
            tm.Selected += ComDevOrder_Selected;
            tm.MouseDoubleClick += ConfigComDev_Click;

            // The tooltip drops the first two characters of the protocol file name; a name shorter
            // than two characters throws here and the node is not added.
            tm.ToolTip = comdev.ProtocolFileName.Substring(2);

            // Any port other than the three handled below falls back to COM0.
            TreeViewItem tmcom = titemCom0;
            switch (selectport)
            {
                case DevPort.SerialCom0:
                    tmcom = titemCom0;
                    break;
                case DevPort.SerialCom1:
                    tmcom = titemCom1;
                    break;
                case DevPort.Ethernet:
                    tmcom = titemNet;
                    break;
            }
            tmcom.Items.Add(tm);
        }
        /// <summary>
        /// 修改设备名称 -修改treeview 设备列表
        /// </summary>
        public void ModifyTreeDevItem(string oldname,string newname, DevPort selectport)
        {
            TreeViewItem tmcom = titemCom0;
            switch (selectport)
            {
                case DevPort.SerialCom0:
                    tmcom = titemCom0;
                    break;
                case DevPort.SerialCom1:
                    tmcom = titemCom1;
                    break;
                case DevPort.Ethernet:
                    tmcom = titemNet;
                    break;
            }
            // Only the first child whose header equals oldname is renamed, so with duplicate names
            // the later ones keep the old text.
            foreach (TreeViewItem tm in tmcom.Items)//循环所有树列表、修改列表名称
            {
                if (tm.Header.ToString() == oldname)
                {
                    tm.Header = newname; break;
                }
            }
            // The refresh reads the tree's current selection, so the renamed node is expected to
            // still be selected.
            RefrushDevTopicDatagrid();
        }
        public void RefrushDevTopicDatagrid()
        {
            try
            {
                // A top-level node has the TreeView as its parent, so the cast gives null and the
                // NullReferenceException message is shown by the catch below.
                string comname = (treMonitData.SelectedItem as TreeViewItem).Header.ToString();//选择项的Header
                string portname = ((treMonitData.SelectedItem as TreeViewItem).Parent as TreeViewItem).Tag.ToString();//父项的 Tag
                ComDevice cd = null;
                // The parent Tag picks the device group: "COM0" and "COM1" pick their serial
                // groups, and any other Tag is treated as Ethernet. Devices are matched by name
                // and the first match wins.
                if (portname.Contains("COM"))
                {
                    if (portname == "COM0")
                    {
                        // With a Tag that contains "COM" but is neither "COM0" nor "COM1", no
                        // device is found and the exception below is shown.
                        InterfaceSelect = DevPort.SerialCom0;
                        foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                        {
                            if (x.DeviceName == comname)
                            {
                                cd = x; break;
                            }
                        }
                    }
                    if (portname == "COM1")
                    {
                        InterfaceSelect = DevPort.SerialCom1;
                        foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                        {
                            if (x.DeviceName == comname)
                            {
                                cd = x; break;
                            }
                        }
                    }
                }
                else
                {
                    InterfaceSelect = DevPort.Ethernet;
                    foreach (ComDevice x in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                    {
                        if (x.DeviceName == comname)
                        {
                            cd = x; break;
                        }
                    }
                }

                if (cd == null) throw new Exception("当前通信设备信息异常");
                SelectDevice = cd;
                // 888 matches no case, so the frame is left alone but the stored value changes;
                // the next assignment of 2 then always builds a new topic list for the device just
                // set in SelectDevice, even if page 2 was already showing.
                FrameDataSelect = 888;//Frame 不被刷新
                FrameDataSelect = 2;
                // Reaches the new list through S20DevTopicList's static WinSelf and passes the
                // port Tag, for example "COM0".
                N02DATAMonit.S20DevTopicList.WinSelf.RefrushDevOrder(portname);//列表刷新
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void TreMonitData_MouseRightButtonDown(object sender, MouseButtonEventArgs e)//右键选中treeview 选项
        {
            try
            {
                // Right-clicking does not select a TreeViewItem by itself; focusing the item makes
                // it the selected one, so the menu handlers see the clicked node.
                var treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

                if (treeViewItem != null)
                {
                    treeViewItem.Focus();
                    // Marking the event handled stops it from routing further up once a node has
                    // been focused.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void cmenuSerialCom0_Click(object sender, RoutedEventArgs e)//cmenu COM0 串口设置
        {
            try
            {
                // The chosen port is stored on the page and also handed to the serial settings
                // dialog.
                InterfaceSelect = DevPort.SerialCom0;
                var sp = new N02DATAMonit.SerialParamSet(InterfaceSelect);
                sp.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void cmenuSerialCom1_Click(object sender, RoutedEventArgs e)//cmenu COM1 串口设置
        {
            try
            {
                InterfaceSelect = DevPort.SerialCom1;
                var sp = new N02DATAMonit.SerialParamSet(InterfaceSelect);
                sp.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


        private void CmenuProtocol_Click(object sender, RoutedEventArgs e)//协议配置
        {
            try
            {
                TreeViewItem tm = treMonitData.SelectedItem as TreeViewItem;
                // Tag is compared as an object against string constants; for any other Tag,
                // InterfaceSelect and ProtocolSelect keep their earlier values.
                switch (tm.Tag)//设置选择的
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
                // A protocol can't be changed while the port still has device nodes. For example,
                // a protocol name of five characters with one device under the port shows the hint
                // and returns before the dialog opens.
                if (ProtocolSelect.Length > 2 && tm.Items.Count > 0)
                {
                    MsgHint.Show(MLanguage.Switch("修改通信协议前请先删除该串口的通讯设备", "Please delete the communication device of the serial port before modifying the communication protocol")); //"修改通信协议前请先删除该串口的通讯设备"
                    return;
                }

                N02DATAMonit.SerialProtocol sp = new N02DATAMonit.SerialProtocol(this);
                sp.ShowDialog();

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void CmenuAddDev_Click(object sender, RoutedEventArgs e)//添加串口指令设备section
        {
            try
            {
                // Cleared first so a port that matches neither Tag cannot reuse a protocol left by
                // an earlier action and pass the check below.
                ProtocolSelect = "";
                TreeViewItem tm = treMonitData.SelectedItem as TreeViewItem;
                if (tm.Tag.ToString() == "COM0")
                {
                    InterfaceSelect = DevPort.SerialCom0;
                    ProtocolSelect = ProtocolCom0;
                }
                if (tm.Tag.ToString() == "COM1")
                {
                    InterfaceSelect = DevPort.SerialCom1;
                    ProtocolSelect = ProtocolCom1;
                }
                // A protocol name shorter than two characters, "" included, means no protocol was
                // chosen, and the thrown message is shown by the catch.
                if (ProtocolSelect.Length < 2) throw new Exception(MLanguage.Switch("请先选择串口通信协议，再添加设备。", "Please select serial protocol before adding device."));//"请先选择串口通信协议，再添加设备。"
                N02DATAMonit.AddSerialDevice ad = new N02DATAMonit.AddSerialDevice(this);
                ad.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void CmenuAddDevNet_Click(object sender, RoutedEventArgs e)//添加网络通信协议section
        {
            try
            {
                // Ethernet devices are added without a protocol check, unlike serial ones.
                InterfaceSelect = DevPort.Ethernet;
                ProtocolSelect = ProtocolEthernet;
                N02DATAMonit.AddNetDevice ad = new N02DATAMonit.AddNetDevice(this);
                ad.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void DeleteComDev_Click(object sender, RoutedEventArgs e)//删除通信设备
        {
            try
            {
                // Nothing changes unless the user answers Yes.
                if (MsgHint.Show(MLanguage.Switch("删除设备后与之相关的指令将清空，是否确认删除该设备", "After deleting the device, the instructions related to it will be cleared. Is it ok to delete the device?"), "Delete", MessageBoxButton.YesNo))
                {
                    TreeViewItem selectitem = treMonitData.SelectedItem as TreeViewItem;
                    string tagname = (selectitem.Parent as TreeViewItem).Tag.ToString();
                    string selectdev = selectitem.Header.ToString();

                    ComDevice cd = null;
                    // Each branch removes the device found by name from its group and the node
                    // from the tree. If no device matches, cd stays null and the Remove call is
                    // made with null.
                    if (tagname == "COM0")
                    {
                        foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                        {
                            if (x.DeviceName == selectdev)
                            {
                                cd = x;
                                break;
                            }
                        }
                        AboxInfo21.Init.TopicParam.Com0DeviceGroup.Remove(cd);
                        titemCom0.Items.Remove(selectitem);
                    }
                    if (tagname == "COM1")
                    {
                        foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                        {
                            if (x.DeviceName == selectdev)
                            {
                                cd = x;
                                break;
                            }
                        }
                        AboxInfo21.Init.TopicParam.Com1DeviceGroup.Remove(cd);
                        titemCom1.Items.Remove(selectitem);
                    }
                    // The Ethernet node is accepted under either its Chinese Tag or "Ethernet".
                    if (tagname == "以太网" || tagname == "Ethernet")
                    {
                        foreach (ComDevice x in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                        {
                            if (x.DeviceName == selectdev)
                            {
                                cd = x;
                                break;
                            }
                        }
                        AboxInfo21.Init.TopicParam.NetDeviceGroup.Remove(cd);
                        titemNet.Items.Remove(selectitem);
                    }

                    // The removed device's topic list may still be on screen, so both grids of the
                    // current S20DevTopicList are emptied through its static WinSelf.
                    N02DATAMonit.S20DevTopicList.WinSelf.datagrid.ItemsSource = null; //清空显示的列表
                    N02DATAMonit.S20DevTopicList.WinSelf.datagridWorder.ItemsSource = null;

                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void ConfigComDev_Click(object sender, RoutedEventArgs e)//选中设备、配置设备
        {
            try
            {
                TreeViewItem selectitem = treMonitData.SelectedItem as TreeViewItem;
                // Also runs on double-click; the node must sit under a port node, otherwise Parent
                // is not a TreeViewItem and the exception message is shown.
                string rootname = (selectitem.Parent as TreeViewItem).Tag.ToString();
                string selectdev = selectitem.Header.ToString();

                ComDevice cd = null;
                if (rootname == "COM0")
                {
                    foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
                    {
                        if (x.DeviceName == selectdev)
                        {
                            cd = x;
                            break;
                        }
                    }
                }
                if (rootname == "COM1")
                {
                    foreach (ComDevice x in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
                    {
                        if (x.DeviceName == selectdev)
                        {
                            cd = x;
                            break;
                        }
                    }
                }
                // Ethernet devices open their own edit dialog and return, so the serial dialog
                // below runs only for COM0 and COM1 devices.
                if (rootname == "以太网" || rootname == "Ethernet")
                {
                    foreach (ComDevice x in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                    {
                        if (x.DeviceName == selectdev)
                        {
                            cd = x;
                            break;
                        }
                    }
                    if (cd == null) throw new Exception("选择通信设备异常！");
                    var tempdev = new N02DATAMonit.ModifyNetDev(cd, this);
                    tempdev.ShowDialog();
                    return;
                }
                if (cd == null) throw new Exception("选择通信设备异常！");
                var tempSDev = new N02DATAMonit.ModifySerialDev(cd, this);
                tempSDev.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        public void ComDevOrder_Selected(object sender, RoutedEventArgs e)//选择设备 选中设备
        {
            try
            {
                // Runs each time a device node becomes selected, so changing the selection reloads
                // the topic list for that device.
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
                // Handled on Selected, so the summary page opens when selection moves to this
                // node, whether by mouse or keyboard.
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
                // Handled on the header's mouse-down rather than Selected, so clicking the label
                // opens free monitoring even if the node is already selected; FrameDataSelect
                // ignores repeats.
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
                // Uses mouse-up on the header; page 5 also shows the "SD" hint label.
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
                // Opens the Ali IoT page from a click on the Ali channel header, which is only in
                // the tree while IsAliDevice is true.
                FrameDataSelect = 1;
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
                // Opens the edge computing page when its node becomes selected.
                FrameDataSelect = 6;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
