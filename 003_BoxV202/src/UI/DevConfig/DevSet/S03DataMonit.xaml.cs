/*
 * Builds the gateway's device tree from whichever configuration document matches the box's
 * reported software version, then routes tree clicks and context-menu commands to modal dialogs
 * and to the sub-page frame. InitWinShow must run before anything else: it fills the per-port
 * device lists and the per-port protocol names that the add, configure, delete and add-order
 * handlers read later. Those handlers find their target through treMonitData.SelectedItem, which
 * the right-click handler sets by focusing the clicked node. Before a dialog opens they store the
 * chosen port and protocol in public fields, and the static Winself makes this page reachable from
 * other classes. Navigation between sub-pages goes through the FrameDataSelect property alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using System.Windows.Media;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit;

namespace BoxV2_02.UI.DevConfig.DevSet
{
    public partial class S03DataMonit : Page
    {
        /// <summary>
        /// Static, so it holds the most recently built instance and gives other classes access to
        /// this page's public lists and selection fields. Each new page replaces it in the
        /// constructor.
        /// </summary>
        public static S03DataMonit Winself;
        /// <summary>
        /// Static, so the flag outlives a single page instance. RefreshShowInfo on the old topic
        /// list therefore runs once per process, even when the page is rebuilt or Loaded fires
        /// again.
        /// </summary>
        public static bool IsFirstLoad = true;
        private bool _isalidevice;

        /// <summary>
        /// Adds or removes the Ali IoT node in the tree itself, not just a flag. The Contains
        /// checks make repeated sets harmless, and inserting at index 0 keeps the node at the top.
        /// InitWinShow sets it to false first and then to true only when the box qualifies, so
        /// every load ends with the node in the correct state.
        /// </summary>
        public bool IsAliDevice
        {
            get { return _isalidevice; }
            set
            {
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
        /// Walks up the visual tree from the hit element until it meets an element whose exact
        /// runtime type is T; a subclass of T does not stop the walk. It returns null when no
        /// ancestor matches, for example when a right-click lands on empty TreeView space.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// Rebuilds the whole tree from the configuration documents. Each port node and each
        /// per-port list is cleared first, so calling this again on every Loaded event gives no
        /// duplicates. Exactly one version branch normally fills the tree; each branch also records
        /// the protocol of the port's devices, and a device with an unknown serial name is dropped
        /// from the document.
        /// </summary>
        public void InitWinShow()
        {
            titemCom0.Items.Clear();
            titemCom1.Items.Clear();
            titemNet.Items.Clear();
            DevObjListCom0.Clear();
            DevObjListCom1.Clear();
            DevObjListNet.Clear();
            // The 1000 branch reads NornedorMqttDoc and fills the Nornedor lists. The v2 branch
            // below tests for values above 1000, which leaves this exact value out, so the two
            // never run together.
            if (GlbObj.Init.SoftVersion1 == 1000)
                //v1.0.x定制版
            {
                NornedorDevObjListCom0.Clear();
                NornedorDevObjListCom1.Clear();
                NornedorDevObjListNet.Clear();
                foreach (var folder in NornedorMqttDoc.Init.DeviceList.ToArray())
                {
                    // Entries with an empty device name are skipped completely. They get no tree
                    // node and no list entry, and they do not set the port's protocol.
                    if (folder.DeviceName.Length < 1)
                        continue;
                    // A copy of the device fields is stored, so the per-port list keeps its own
                    // object rather than the document's entry, and JudgeIsContain can compare it
                    // against copies that are already stored.
                    var deviceCopy = new NornedorMTopic
                    {
                        DeviceName = folder.DeviceName,
                        Protocol = folder.Protocol,
                        ProtocolFileName = folder.ProtocolFileName,
                        DeviceStation = folder.DeviceStation,
                        NetIP = folder.NetIP,
                        NetPort = folder.NetPort,
                        SerialNo = folder.SerialNo,
                        LinkFlag = folder.LinkFlag
                    };

                    // The serial name picks the port. ttyS0 goes under COM0, ttyS1 under COM1 and
                    // Ethernet under the network node. When a port has several devices, the port's
                    // protocol is taken from the last device added; the add-device gate reads that
                    // protocol later.
                    switch (folder.SerialNo)
                    {
                        case "ttyS0":
                            // A device that matches an entry already in this port's list on name,
                            // protocol and serial name is not added a second time. If the document
                            // repeats a device, the tree shows it only once.
                            if (!JudgeIsContain(deviceCopy, NornedorDevObjListCom0))
                            {
                                NornedorDevObjListCom0.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemCom0);
                                ProtocolCom0 = folder.ProtocolFileName;
                            }
                            break;
                        case "ttyS1":
                            if (!JudgeIsContain(deviceCopy, NornedorDevObjListCom1))
                            {
                                NornedorDevObjListCom1.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemCom1);
                                ProtocolCom1 = folder.ProtocolFileName;
                            }
                            break;
                        case "Ethernet":
                            if (!JudgeIsContain(deviceCopy, NornedorDevObjListNet))
                            {
                                NornedorDevObjListNet.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemNet);
                                ProtocolEthernet = folder.ProtocolFileName;
                            }
                            break;
                        default:
                            // Unknown serial names are removed from DeviceList. The loop runs
                            // over a snapshot of it, so the removal cannot disturb the loop that
                            // is running.
                            NornedorMqttDoc.Init.DeviceList.Remove(folder);
                            break;
                    }
                }
            }
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                //v1.0.0专版
            {
                // The show info of the old topics is refreshed only the first time through, which
                // the static flag guards. The device tree below is still rebuilt on every call.
                if (IsFirstLoad)
                {
                    foreach (var folder in OldTopicDoc.Init.TopicList)
                    {
                        folder.RefreshShowInfo();
                    }
                    IsFirstLoad = false;
                }

                // ToArray gives a snapshot to loop over, so the default case can remove unknown
                // devices from DeviceList itself without breaking the enumeration. This branch
                // keeps no per-port list; later handlers search OldTopicDoc directly.
                foreach (var folder in OldTopicDoc.Init.DeviceList.ToArray())
                {
                    switch (folder.SerialNo)
                    {
                        case "ttyS0":
                            AddTreeDevItem(folder.DeviceName, ref titemCom0);
                            // Old protocol names are converted to the new file-name form through
                            // PrtcolFileNameOldToNew, so ProtocolCom0 has the same shape whichever
                            // document it came from.
                            ProtocolCom0 = OldTopic.PrtcolFileNameOldToNew(folder.ProtocolName);
                            break;
                        case "ttyS1":
                            AddTreeDevItem(folder.DeviceName, ref titemCom1);
                            ProtocolCom1 = OldTopic.PrtcolFileNameOldToNew(folder.ProtocolName);
                            break;
                        case "Ethernet":
                            AddTreeDevItem(folder.DeviceName, ref titemNet);
                            ProtocolEthernet = OldTopic.PrtcolFileNameOldToNew(folder.ProtocolName);
                            break;
                        default:
                            OldTopicDoc.Init.DeviceList.Remove(folder);
                            break;
                    }
                }
                // The MQTT server button is hidden only in this branch. Nothing in this method
                // shows it again, so it stays hidden for the life of this page instance.
                BtnMSset.Visibility = Visibility.Hidden;
            }
            // This branch mirrors the 1000 branch but uses MqttDoc and MTopic, and it also copies
            // HighAndLow. The DevObjList lists it fills are the ones that delete, configure and
            // add-order use for these versions.
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                //v2.0.0新版
            {
                foreach (var folder in MqttDoc.Init.DeviceList.ToArray())
                {
                    if (folder.DeviceName.Length < 1)
                        continue;
                    var deviceCopy = new MTopic
                    {
                        DeviceName = folder.DeviceName,
                        Protocol = folder.Protocol,
                        ProtocolFileName = folder.ProtocolFileName,
                        DeviceStation = folder.DeviceStation,
                        NetIP = folder.NetIP,
                        NetPort = folder.NetPort,
                        SerialNo = folder.SerialNo,
                        LinkFlag = folder.LinkFlag,
                        HighAndLow = folder.HighAndLow
                    };

                    switch (folder.SerialNo)
                    {
                        case "ttyS0":
                            if (!JudgeIsContain(deviceCopy, DevObjListCom0))
                            {
                                DevObjListCom0.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemCom0);
                                ProtocolCom0 = folder.ProtocolFileName;
                            }
                            break;
                        case "ttyS1":
                            if (!JudgeIsContain(deviceCopy, DevObjListCom1))
                            {
                                DevObjListCom1.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemCom1);
                                ProtocolCom1 = folder.ProtocolFileName;
                            }
                            break;
                        case "Ethernet":
                            if (!JudgeIsContain(deviceCopy, DevObjListNet))
                            {
                                DevObjListNet.Add(deviceCopy);
                                AddTreeDevItem(folder.DeviceName, ref titemNet);
                                ProtocolEthernet = folder.ProtocolFileName;
                            }
                            break;
                        default:
                            MqttDoc.Init.DeviceList.Remove(folder);
                            break;
                    }
                }
            }
            // For device types 2 and 3 the COM0 node is taken out of the tree. Its items are still
            // filled above, but the user cannot reach them. Calling Remove again on a later load
            // does nothing.
            if (GlbObj.Init.DevType == 2 || GlbObj.Init.DevType == 3)
            {
                treMonitData.Items.Remove(titemCom0);
            }
            // The flag is reset before the check below, so a box that no longer qualifies loses
            // the Ali IoT node on reload. Qualifying needs all three conditions: a version value
            // of 12 or more, a version that is not NornedorABox, and ServiceType "1".
            IsAliDevice = false;
            if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_0_20 && GlbObj.Init.VersionInfo != ABoxVersion.NornedorABox)
            {
                //12为阿里云定制版Abox
                //Bconfigdoc中有是否为阿里云
                //定制版暂不考虑阿里云
                if (MqttDoc.Init.ServiceType == "1")
                {
                    IsAliDevice = true;
                }
            }
        }

        private int _frameDataSelect = 0;

        /// <summary>
        /// Selects which sub-page the right-hand frame shows: 0 Ali IoT info, 1 device order list,
        /// 2 order total list, 3 serial settings, 4 free monitor, 5 system info. Setting the
        /// current value again does nothing, so the live page keeps its state. Any other value
        /// builds a new page instance and drops the old one.
        /// </summary>
        public int FrameDataSelect
        {
            get { return _frameDataSelect; }
            set
            {
                if (_frameDataSelect != value)
                {
                    if (GlbObj.Init.SoftVersion1 == 1000)
                    {
                        if (_frameDataSelect != value)
                        {
                            // Any target other than 5 hides the hint label about SD registers.
                            // Only the system info case turns it back on, so the hint is visible
                            // only with that page.
                            if (value != 5) //进入显示界面后，隐藏LabelSD
                                hlbSysInfo.Visibility = Visibility.Hidden;
                            // The 1000 branch has no case 0. Setting 0 here only hides the hint
                            // and records 0, and the previous page stays in the frame.
                            switch (value)
                            {
                                case 1:
                                    FramePage.Content = new S03Datamonit.SolveNo.Nornedor1DevOrderList();
                                    break;
                                case 2:
                                    FramePage.Content = new S03Datamonit.SolveNo.Nornedor2AllOrderList();
                                    break;
                                case 3:
                                    FramePage.Content = new S03Datamonit.S03SerialPortSet();
                                    break;
                                case 4:
                                    FramePage.Content = new S03Datamonit.S04FreeMonitor();
                                    break;
                                case 5:
                                    FramePage.Content = new S03Datamonit.SolveNo.Nornedor5SysInfo();
                                    hlbSysInfo.Visibility = Visibility.Visible;
                                    break;
                            }
                            _frameDataSelect = value;
                        }
                    }   //v1.0.0定制版
                    else
                    {
                        if (value != 5)//进入显示界面后，隐藏LabelSD
                            hlbSysInfo.Visibility = Visibility.Hidden;
                        // In this branch every value from 0 to 5 builds a page. Because the field
                        // starts at 0, the Ali IoT page only appears once another page has been
                        // selected, which Page_Loaded does by selecting 1.
                        switch (value)
                        {
                            case 0:
                                FramePage.Content = new S03Datamonit.S00AliIotInfo();
                                break;
                            case 1:
                                FramePage.Content = new S03Datamonit.S01DevOrderList();
                                break;
                            case 2:
                                FramePage.Content = new S03Datamonit.S02AllOrderList();
                                break;
                            case 3:
                                FramePage.Content = new S03Datamonit.S03SerialPortSet();
                                break;
                            case 4:
                                FramePage.Content = new S03Datamonit.S04FreeMonitor();
                                break;
                            case 5:
                                FramePage.Content = new S03Datamonit.S05SysInfo();
                                hlbSysInfo.Visibility = Visibility.Visible;
                                break;
                        }
                    }//v2.0.0新版本
                    // The value is recorded after the switch. If a page constructor throws, the
                    // field keeps the old value and the caller's catch shows the message, so the
                    // next attempt with the same value is not skipped.
                    _frameDataSelect = value;
                }
            }
        }//子界面导航
        /// <summary>
        /// Chinese text comes from the markup, so this only overwrites it when the language is not
        /// Chinese. It needs the named elements, so it runs after InitializeComponent. Device nodes
        /// built later take their menu text from MLanguage.Switch when each node is created.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            { }
            else
            {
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
                lbComSet.Content = "Serial Set";
                lbTreeData.Content = "Free Monit";
                lbTreeSys.Content = "System Info";
            }
        }

        /// <summary>
        /// Per-port copies of the MqttDoc devices, built by InitWinShow. The configure and
        /// add-order handlers look up the selected node's device here by name. The delete handler
        /// uses them to find what to remove from MqttDoc, then removes the entry here as well.
        /// </summary>
        public List<MTopic> DevObjListCom0 = new List<MTopic>();
        public List<MTopic> DevObjListCom1 = new List<MTopic>();
        public List<MTopic> DevObjListNet = new List<MTopic>();
        /// <summary>
        /// Same role as the lists above, used only when the first software version number is 1000,
        /// and backed by NornedorMqttDoc.
        /// </summary>
        public List<NornedorMTopic> NornedorDevObjListCom0 = new List<NornedorMTopic>();
        public List<NornedorMTopic> NornedorDevObjListCom1 = new List<NornedorMTopic>();
        public List<NornedorMTopic> NornedorDevObjListNet = new List<NornedorMTopic>();

        /// <summary>
        /// Protocol file name per port, set from the port's devices in InitWinShow. It is empty
        /// until a device exists, and adding a serial device needs a value longer than two
        /// characters.
        /// </summary>
        public string ProtocolCom0 = "";
        public string ProtocolCom1 = "";
        public string ProtocolEthernet = "";
        /// <summary>
        /// Port code for the current dialog: 10 for COM0, 11 for COM1, 12 for Ethernet. It is
        /// public and set just before each modal dialog opens.
        /// </summary>
        public int InterfaceSelect = 0;
        /// <summary>
        /// Protocol of the port the current action targets, copied from the per-port fields before
        /// a dialog opens.
        /// </summary>
        public string ProtocolSelect = "";
        /// <summary>
        /// Set to false by both add-device handlers before their dialogs open; none of the shown
        /// handlers sets it to true.
        /// </summary>
        public bool IsModifyDev = false;
        #region 初始化设备配置界面、刷新设备指令界面
        /// <summary>
        /// Publishes this instance through Winself and applies the English text before the page is
        /// shown. The tree itself is filled later, in Page_Loaded.
        /// </summary>
        public S03DataMonit()
        {
            InitializeComponent();
            Winself = this;
            LanguangeHint();
        }

        /// <summary>
        /// Loaded can fire more than once for the same page, for example when it is navigated back
        /// to. InitWinShow clears before it rebuilds, so this is safe to repeat. Any error during
        /// the build is shown as a message instead of being thrown.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitWinShow();
                // This must come after InitWinShow so the order list page opens with the tree
                // already filled. On a repeated load the value is already 1 and the setter skips
                // the rebuild.
                FrameDataSelect = 1;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region MQTTService按钮单击响应事件
        /// <summary>
        /// Chooses the MQTT settings dialog by version. NornedorABox is checked first, then the
        /// exact first number 1003, then any version value below 12, then versions 2.1 with a third
        /// number of 1000 or more, and everything else gets MqttServiceNew. Because of this order,
        /// a 1003 box gets LXMqttService even when its version value is below 12.
        /// </summary>
        private void BtnMSset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GlbObj.Init.VersionInfo == ABoxVersion.NornedorABox)
                {
                    var mqttserviceset = new S03Datamonit.SolveNo.NornedorMqttService();
                    mqttserviceset.ShowDialog();
                }
                else
                {
                    if (GlbObj.Init.SoftVersion1 == 1003)//v1.0.0定制版
                    {
                        var pageLxset = new LXMqttService();
                        pageLxset.ShowDialog();
                    }
                    //V1.0.0专版设置界面，
                    else if (GlbObj.Init.VersionInfo < ABoxVersion.MQTT2_0_20)
                    {
                        var mqttserviceset = new MqttService();
                        mqttserviceset.ShowDialog();
                    }
                    //V1.0.2工厂定制版
                    else if (GlbObj.Init.SoftVersion1 == 2 && GlbObj.Init.SoftVersion2 == 1
                        && GlbObj.Init.SoftVersion3 >= 1000)
                    {
                        // The third number picks the dialog in bands of 1000. For example,
                        // 2.1.2500 gives CaltaTiaMqttService and 2.1.3200 gives MqttServiceNew. A
                        // third number of 4000 or more matches no band, so no dialog opens.
                        if (GlbObj.Init.SoftVersion3 < 2000)
                        {
                            var window = new FactoryService();
                            window.ShowDialog();
                        }
                        if (2000 <= GlbObj.Init.SoftVersion3 && GlbObj.Init.SoftVersion3 < 3000)
                        {
                            var window = new CaltaTiaMqttService();
                            window.ShowDialog();
                        }
                        if (3000 <= GlbObj.Init.SoftVersion3 && GlbObj.Init.SoftVersion3 < 4000)
                        {
                            var window = new MqttServiceNew();
                            window.ShowDialog();
                        }
                    }
                    else
                    {
                        //阿里云IOT版
                        var window = new MqttServiceNew();
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region 启动数据监控按钮单击响应事件
        private DateTime nowtimeData;
        /// <summary>
        /// The start value lies far in the past, so the very first click always passes the
        /// two-second check.
        /// </summary>
        private DateTime lasttimeData = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        /// <summary>
        /// Sends the configuration document that matches the version, then sends command 2 to the
        /// box. Clicks less than 2000 ms apart are refused with a message. On any exception the
        /// network link is re-created before the error is shown.
        /// </summary>
        private void BtnStartDataMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //对按钮触发间隔小于2000ms,暂不触发
                nowtimeData = DateTime.Now;
                TimeSpan ts = nowtimeData.Subtract(lasttimeData);
                Double judge = ts.TotalMilliseconds;
                // Example: with a first click at t, a click at t+1.5 s gives 1500 ms and is
                // refused, and a click at t+2.1 s is accepted. A refused click does not move
                // lasttimeData, so the window still counts from the last accepted click.
                if (judge > 2000)
                {
                    // The timestamp is taken before sending. A send that throws still starts a new
                    // two-second window, so an immediate retry is refused.
                    lasttimeData = DateTime.Now;
                    if (GlbObj.Init.SoftVersion1 == 1 &&
                        GlbObj.Init.SoftVersion2 == 0)
                    {
                        Configdoc.Init.SendJsonObject();
                    }
                    // These version tests match the ones in InitWinShow, so the document sent is
                    // the same one the tree was built from. A box whose first number is 1 but
                    // whose second number is not 0 matches no branch and sends only the command.
                    if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                    {
                        MqttDoc.Init.SendJsonObject();
                    }
                    if (GlbObj.Init.SoftVersion1 == 1000)
                    {
                        NornedorMqttDoc.Init.SendJsonObject();
                    }
                    AboxCmd20.Init.SendCmdToAbox(2);
                    MsgHint.Show(MLanguage.Switch("启用成功","Succeed"), 1900);
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("操作过于频繁，请稍后重试", "The operation is too frequent, please try again later"), 1000);
                }
            }
            catch (Exception ex)
            {
                // The network link is rebuilt on any failure here, including a failure inside
                // SendJsonObject, so the next accepted click starts on a fresh connection.
                XNetComm.Init.ReCreatXnet();
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 判断添加的设备是否已经添加过
        /// <summary>
        /// Two entries count as the same device only when name, protocol and serial name all match.
        /// The same name on another port, or with another protocol, counts as a different device.
        /// An empty list always gives false.
        /// </summary>
        private bool JudgeIsContain(MTopic Topic, List<MTopic> TopicList)
        {
            if (TopicList.Count >= 1)
            {
                foreach (var folder in TopicList)
                {
                    if (folder.DeviceName == Topic.DeviceName &&
                      folder.Protocol == Topic.Protocol && folder.SerialNo == Topic.SerialNo)
                        return true;
                }
            }
            return false;
            //判断是否出现重复的设备
        }
        /// <summary>
        /// This overload does the same for the Nornedor device type, with the same three-field
        /// match.
        /// </summary>
        private bool JudgeIsContain(NornedorMTopic Topic, List<NornedorMTopic> TopicList)
        {
            if (TopicList.Count >= 1)
            {
                foreach (var folder in TopicList)
                {
                    if (folder.DeviceName == Topic.DeviceName &&
                      folder.Protocol == Topic.Protocol && folder.SerialNo == Topic.SerialNo)
                        return true;
                }
            }
            return false;
            //判断是否出现重复的设备
        }
        #endregion

        #region 在设备界面添加设备、修改设备名称、指令修改设备名称

        //增加树界面设备表头
        public void AddTreeDevItem(string DevNamecom, ref TreeViewItem treeview)
        {
            // The header is the bare device name. Every later lookup compares Header.ToString()
            // against DeviceName, so the header must stay the plain name for delete, configure and
            // add-order to find the device.
            var subitemcom = new TreeViewItem { Header = DevNamecom };
            var subitemmenu = new ContextMenu();
            var menuitem = new MenuItem();
            menuitem.Header = MLanguage.Switch("删除设备", "Delete Device");
            menuitem.Click += DeleteComDev_Click;
            var configMenuItem = new MenuItem();
            configMenuItem.Header = MLanguage.Switch("配置设备", "Device Config"); ;
            configMenuItem.Click += ConfigComDev_Click;
            var addOrderMenuItem = new MenuItem();
            addOrderMenuItem.Header = MLanguage.Switch("添加指令", "Add Oeder"); ;
            addOrderMenuItem.Click += AddComOrder_Click;
            subitemmenu.Items.Add(menuitem);
            subitemmenu.Items.Add(configMenuItem);
            subitemmenu.Items.Add(addOrderMenuItem);
            subitemcom.ContextMenu = subitemmenu;
            // Selecting the node refreshes the order list for this device. Because the right-click
            // handler focuses the node, and focusing a TreeViewItem selects it, a right-click also
            // triggers this refresh.
            subitemcom.Selected += ComDevOrder_Selected;
            treeview.Items.Add(subitemcom);
        }
        //修改树界面设备名称
        public void ModifyTreeDevItem(string oldname, string newname, ref TreeViewItem treeview)
        {
            //修改树菜单中的设备名称
            foreach (TreeViewItem vid in treeview.Items)
            {
                // Every child whose header equals the old name is renamed, not just the first, so
                // duplicate names under one port all change together.
                if (vid.Header.ToString() == oldname)
                {
                    vid.Header = newname;
                }
            }
        }
        //刷新指令显示界面
        public void RefrushDevTopicDatagrid()
        {
            //刷新设备指令界面
            string topicname = (treMonitData.SelectedItem as TreeViewItem).Header.ToString();
            // The parent node's Tag supplies the port name, so this must only run for device nodes
            // directly under a tagged port node. With no selection, or with a parent that is not a
            // TreeViewItem, the cast gives null and the exception reaches the Selected handler's
            // catch.
            string incomename = (((treMonitData.SelectedItem as TreeViewItem).Parent) as TreeViewItem).Tag.ToString();
            // The frame switches to the order list first. When the selection came from another
            // sub-page, this places the order list page in the frame before its static WinSelf is
            // called.
            FrameDataSelect = 1;
            if (GlbObj.Init.SoftVersion1 == 1000)
            {
                S03Datamonit.SolveNo.Nornedor1DevOrderList.WinSelf.RefrushDevOrder(topicname, incomename);
            }
            else
            {
                S03Datamonit.S01DevOrderList.WinSelf.RefrushDevOrder(topicname, incomename);
            }
        }
        #endregion
        #region 树界面鼠标右键事件响应
        /// <summary>
        /// A plain right-click does not change the TreeView selection, yet the context-menu
        /// handlers all read SelectedItem. Focusing the TreeViewItem under the pointer selects it,
        /// so the menu acts on the clicked node.
        /// </summary>
        private void TreMonitData_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //鼠标右键点击时，自定义右键菜单响应函数。如果去掉则树菜单不响应右键
                TreeViewItem treeViewItem =
                        VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;

                if (treeViewItem != null)
                {
                    treeViewItem.Focus();
                    // Marking the event handled stops it from routing further once a node has been
                    // found. Clicks on empty space are left unhandled.
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region 树界面右键菜单响应事件
        //配置通信协议
        private void CmenuProtocol_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var portItem = treMonitData.SelectedItem as TreeViewItem;
                // Only COM0 and COM1 set the port here. ProtocolSelect is not reset first, so a
                // node with another tag keeps the values left by the previous action.
                switch (portItem.Tag as string)
                {
                    case "COM0":
                        InterfaceSelect = 10;
                        ProtocolSelect = ProtocolCom0;
                        break;
                    case "COM1":
                        InterfaceSelect = 11;
                        ProtocolSelect = ProtocolCom1;
                        break;
                }
                // A port whose protocol is already set, meaning longer than two characters, can
                // only change protocol once it has no devices. Example: COM0 with a protocol and
                // two device nodes shows the message and stops, and the same port with no devices
                // opens the dialog.
                if (ProtocolSelect.Length > 2)
                {
                    if (portItem.Items.Count > 0)
                    {
                        MsgHint.Show(MLanguage.Switch("修改通信协议前请先删除该串口的通讯设备", 
                            "Please delete the communication device of the serial port before modifying the communication protocol"));
                        return;
                    }
                }
                // InterfaceSelect and ProtocolSelect are set before the modal dialog opens, so
                // anything reading them through Winself while the dialog is open sees this port.
                var protocolset = new S03Datamonit.ProtocolSet();
                protocolset.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //添加设备
        private void CmenuAddDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsModifyDev = false;
                var portItem = treMonitData.SelectedItem as TreeViewItem;
                // Cleared first so an unmatched tag cannot reuse the previous port's protocol. An
                // empty value then fails the length test below and shows the prompt to choose a
                // protocol.
                ProtocolSelect = "";

                switch (portItem.Tag as string)
                {
                    case "COM0":
                        InterfaceSelect = 10;
                        ProtocolSelect = ProtocolCom0;
                        break;
                    case "COM1":
                        InterfaceSelect = 11;
                        ProtocolSelect = ProtocolCom1;
                        break;
                }
                //只有存在通讯协议时才能添加设备
                if (ProtocolSelect.Length > 2)
                {
                    // Reached only when the port already has a protocol longer than two
                    // characters. The dialog type follows the same 1000 versus other split as the
                    // rest of the page.
                    if (GlbObj.Init.SoftVersion1 == 1000)
                    {
                        var adddev = new S03Datamonit.SolveNo.NornedorAddSerialDev();
                        adddev.ShowDialog();
                    }
                    else
                    {
                        S03Datamonit.AddSerialDev adddev = new S03Datamonit.AddSerialDev();
                        adddev.ShowDialog();
                    }
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("请先选择串口通信协议，再添加设备。","Please select serial protocol before adding device."));
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //添加以太网设备
        private void CmenuAddDevNet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsModifyDev = false;
                // Ethernet devices need no protocol check. The stored Ethernet protocol is passed
                // on even when it is empty, and the dialog opens either way.
                InterfaceSelect = 12;
                ProtocolSelect = ProtocolEthernet;
                if (GlbObj.Init.SoftVersion1 == 1000)
                {
                    var adddev = new S03Datamonit.SolveNo.NornedorAddNetDev();
                    adddev.ShowDialog();
                }
                else
                {
                    S03Datamonit.AddNetDev adddev = new S03Datamonit.AddNetDev();
                    adddev.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion 右键菜单响应事件
        #region 树界面设备右键关联事件
        //删除设备
        private void DeleteComDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //确认删除当前的设备，如果该点了树界面的指令节点则用自动获取的内存
                if (MsgHint.Show(MLanguage.Switch("删除设备后与之相关的指令将清空，是否确认删除该设备", 
                    "After deleting the device, the instructions related to it will be cleared. Is it ok to delete the device?"), "Delete", MessageBoxButton.YesNo))
                {
                    // The device is the node selected by the right-click handler. Its Header is
                    // the device name and its parent's Tag names the port.
                    var device = treMonitData.SelectedItem as TreeViewItem;

                    if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                    {
                        // This branch matches on the name and on the serial name that belongs to
                        // the clicked port, so a device with this name on another port is kept.
                        // The loops run from the end so that removing an element does not shift
                        // the indexes still to be visited.
                        for (int i = OldTopicDoc.Init.DeviceList.Count - 1; i >= 0; i--)
                        {
                            if (OldTopicDoc.Init.DeviceList[i].DeviceName == device.Header.ToString()
                                && IsSameInface((device.Parent as TreeViewItem).Tag.ToString(), OldTopicDoc.Init.DeviceList[i].SerialNo))
                            {
                                //从设备队列中删除
                                OldTopicDoc.Init.DeviceList.Remove(OldTopicDoc.Init.DeviceList[i]);
                            }
                        }
                        for (int i = OldTopicDoc.Init.TopicList.Count - 1; i >= 0; i--)
                        {
                            if (OldTopicDoc.Init.TopicList[i].DeviceName == device.Header.ToString()
                                && IsSameInface((device.Parent as TreeViewItem).Tag.ToString(), OldTopicDoc.Init.TopicList[i].SerialNo))
                            {
                                //从设备队列中删除
                                OldTopicDoc.Init.TopicList.Remove(OldTopicDoc.Init.TopicList[i]);
                            }
                        }
                        //要删除的设备可能在TreeCom0中
                        switch ((device.Parent as TreeViewItem).Tag as string)
                        {
                            case "COM0":
                                titemCom0.Items.Remove(device);
                                break;
                            case "COM1":
                                titemCom1.Items.Remove(device);
                                break;
                            case "以太网":
                                titemNet.Items.Remove(device);
                                break;
                            case "Ethernet":
                                titemNet.Items.Remove(device); break;
                        }
                        S03Datamonit.S01DevOrderList.WinSelf.datagrid.ItemsSource = null;
                    }

                    if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                    {
                        // In the newer branches the port list narrows the search. Topics and
                        // devices are removed only where both the name and the serial name match
                        // the stored entry, so a device with the same name on another port is
                        // kept.
                        switch ((device.Parent as TreeViewItem).Tag as string)
                        {
                            case "COM0":
                                // The outer loop also runs from the end, so removing the matched
                                // list entry leaves the entries still to be checked at their
                                // indexes. Example: for entries [A, B, A], index 2 is removed
                                // first, then index 0.
                                for (var i = DevObjListCom0.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == DevObjListCom0[i].DeviceName)
                                    {
                                        // Topics are removed before the device entry, and both use
                                        // the name and serial name of DevObjListCom0[i]. That
                                        // entry must stay in the list until both loops finish,
                                        // because it is removed only after them.
                                        for (var j = MqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.TopicList[j].DeviceName == DevObjListCom0[i].DeviceName
                                                &&
                                                MqttDoc.Init.TopicList[j].SerialNo == DevObjListCom0[i].SerialNo)
                                            {
                                                MqttDoc.Init.TopicList.Remove(MqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = MqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.DeviceList[j].DeviceName == DevObjListCom0[i].DeviceName
                                                &&
                                                MqttDoc.Init.DeviceList[j].SerialNo == DevObjListCom0[i].SerialNo)
                                            {
                                                MqttDoc.Init.DeviceList.Remove(MqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        DevObjListCom0.Remove(DevObjListCom0[i]);
                                        titemCom0.Items.Remove(device);
                                        // The order grid is emptied so it no longer shows the
                                        // deleted device's orders. This goes through the order
                                        // list page's static WinSelf.
                                        S03Datamonit.S01DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                            case "COM1":
                                for (var i = DevObjListCom1.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == DevObjListCom1[i].DeviceName)
                                    {
                                        for (var j = MqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.TopicList[j].DeviceName == DevObjListCom1[i].DeviceName
                                                &&
                                                MqttDoc.Init.TopicList[j].SerialNo == DevObjListCom1[i].SerialNo)
                                            {
                                                MqttDoc.Init.TopicList.Remove(MqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = MqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.DeviceList[j].DeviceName == DevObjListCom1[i].DeviceName
                                                &&
                                                MqttDoc.Init.DeviceList[j].SerialNo == DevObjListCom1[i].SerialNo)
                                            {
                                                MqttDoc.Init.DeviceList.Remove(MqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        DevObjListCom1.Remove(DevObjListCom1[i]);
                                        titemCom1.Items.Remove(device);
                                        S03Datamonit.S01DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                            case "以太网":
                                for (var i = DevObjListNet.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == DevObjListNet[i].DeviceName)
                                    {
                                        for (var j = MqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.TopicList[j].DeviceName == DevObjListNet[i].DeviceName
                                                &&
                                                MqttDoc.Init.TopicList[j].SerialNo == DevObjListNet[i].SerialNo)
                                            {
                                                MqttDoc.Init.TopicList.Remove(MqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = MqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.DeviceList[j].DeviceName == DevObjListNet[i].DeviceName
                                                &&
                                                MqttDoc.Init.DeviceList[j].SerialNo == DevObjListNet[i].SerialNo)
                                            {
                                                MqttDoc.Init.DeviceList.Remove(MqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        DevObjListNet.Remove(DevObjListNet[i]);
                                        titemNet.Items.Remove(device);
                                        S03Datamonit.S01DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                            case "Ethernet":
                                for (var i = DevObjListNet.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == DevObjListNet[i].DeviceName)
                                    {
                                        for (var j = MqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.TopicList[j].DeviceName == DevObjListNet[i].DeviceName
                                                &&
                                                MqttDoc.Init.TopicList[j].SerialNo == DevObjListNet[i].SerialNo)
                                            {
                                                MqttDoc.Init.TopicList.Remove(MqttDoc.Init.TopicList[j]);
                                            }
                                        }
                                        for (var j = MqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (MqttDoc.Init.DeviceList[j].DeviceName == DevObjListNet[i].DeviceName
                                                &&
                                                MqttDoc.Init.DeviceList[j].SerialNo == DevObjListNet[i].SerialNo)
                                            {
                                                MqttDoc.Init.DeviceList.Remove(MqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        DevObjListNet.Remove(DevObjListNet[i]);
                                        titemNet.Items.Remove(device);
                                        S03Datamonit.S01DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                        }
                        //2019-9-5由于议定程序在删除设备时要删除其相关的写入数据
                        if (GlbObj.Init.SoftVersion1 == 2 && GlbObj.Init.SoftVersion2 >= 1)
                        {
                            // For versions 2.1 and later, stored write orders for this device are
                            // deleted too, matched by device name only.
                            for (var j = WriteDataDoc.Init.WOrderList.Count - 1; j >= 0; j--)
                            {
                                if (WriteDataDoc.Init.WOrderList[j].DeviceName == device.Header.ToString())
                                {
                                    WriteDataDoc.Init.WOrderList.Remove(WriteDataDoc.Init.WOrderList[j]);
                                }
                            }
                        }
                    }
                    // The 1000 branch repeats the same removal against NornedorMqttDoc and the
                    // Nornedor lists. It handles only the Chinese-tagged Ethernet node, not the
                    // English spelling.
                    if (GlbObj.Init.SoftVersion1 == 1000)
                    {
                        switch ((device.Parent as TreeViewItem).Tag as string)
                        {
                            case "COM0":
                                for (var i = NornedorDevObjListCom0.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == NornedorDevObjListCom0[i].DeviceName)
                                    {
                                        for (var j = NornedorMqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.TopicList[j].DeviceName == NornedorDevObjListCom0[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.TopicList[j].SerialNo == NornedorDevObjListCom0[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.TopicList.Remove(NornedorMqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = NornedorMqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.DeviceList[j].DeviceName == NornedorDevObjListCom0[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.DeviceList[j].SerialNo == NornedorDevObjListCom0[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.DeviceList.Remove(NornedorMqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        NornedorDevObjListCom0.Remove(NornedorDevObjListCom0[i]);
                                        titemCom0.Items.Remove(device);
                                        S03Datamonit.SolveNo.Nornedor1DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                            case "COM1":
                                for (var i = NornedorDevObjListCom1.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == NornedorDevObjListCom1[i].DeviceName)
                                    {
                                        for (var j = NornedorMqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.TopicList[j].DeviceName == NornedorDevObjListCom1[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.TopicList[j].SerialNo == NornedorDevObjListCom1[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.TopicList.Remove(NornedorMqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = NornedorMqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.DeviceList[j].DeviceName == NornedorDevObjListCom1[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.DeviceList[j].SerialNo == NornedorDevObjListCom1[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.DeviceList.Remove(NornedorMqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        NornedorDevObjListCom1.Remove(NornedorDevObjListCom1[i]);
                                        titemCom1.Items.Remove(device);
                                        S03Datamonit.SolveNo.Nornedor1DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                            case "以太网":
                                for (var i = NornedorDevObjListNet.Count - 1; i >= 0; i--)
                                {
                                    if (device.Header.ToString() == NornedorDevObjListNet[i].DeviceName)
                                    {
                                        for (var j = NornedorMqttDoc.Init.TopicList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.TopicList[j].DeviceName == NornedorDevObjListNet[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.TopicList[j].SerialNo == NornedorDevObjListNet[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.TopicList.Remove(NornedorMqttDoc.Init.TopicList[j]);
                                            }
                                        }

                                        for (var j = NornedorMqttDoc.Init.DeviceList.Count - 1; j >= 0; j--)
                                        {
                                            if (NornedorMqttDoc.Init.DeviceList[j].DeviceName == NornedorDevObjListNet[i].DeviceName
                                                &&
                                                NornedorMqttDoc.Init.DeviceList[j].SerialNo == NornedorDevObjListNet[i].SerialNo)
                                            {
                                                NornedorMqttDoc.Init.DeviceList.Remove(NornedorMqttDoc.Init.DeviceList[j]);
                                            }
                                        }
                                        NornedorDevObjListNet.Remove(NornedorDevObjListNet[i]);
                                        titemNet.Items.Remove(device);
                                        S03Datamonit.SolveNo.Nornedor1DevOrderList.WinSelf.datagrid.ItemsSource = null;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //配置设备
        private void ConfigComDev_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog receives the stored device object found by name under the selected
                // node's port, so it edits that entry directly. Nothing opens when no name
                // matches.
                var device = treMonitData.SelectedItem as TreeViewItem;
                //软件版本为v1.0.0时
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    // The port tag sets InterfaceSelect and picks the network or serial edit
                    // dialog. An unknown tag leaves InterfaceSelect as it was and falls into the
                    // serial search.
                    var IsNet = false;
                    switch ((device.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            InterfaceSelect = 10;
                            break;
                        case "COM1":
                            InterfaceSelect = 11;
                            break;
                        case "以太网":
                            InterfaceSelect = 12;
                            IsNet = true;
                            break;
                        case "Ethernet":
                            InterfaceSelect = 12;
                            IsNet = true;
                            break;
                    }
                    if (IsNet)
                    {
                        foreach (var folder in OldTopicDoc.Init.DeviceList)
                        {
                            if (device.Header.ToString() == folder.DeviceName)
                            {
                                // The old document keeps every port in one list, so the name alone
                                // is not enough. IsSameInface also checks that the entry's serial
                                // name belongs to the clicked port, and the first entry that fits
                                // is opened.
                                if (IsSameInface((device.Parent as TreeViewItem).Tag.ToString(), folder.SerialNo))
                                {
                                    var modifyWin = new S03Datamonit.ModifyNetDev(folder);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var folder in OldTopicDoc.Init.DeviceList)
                        {
                            if (device.Header.ToString() == folder.DeviceName)
                            {
                                if (IsSameInface((device.Parent as TreeViewItem).Tag.ToString(), folder.SerialNo))
                                {
                                    var modifyWin = new S03Datamonit.ModifySerialDev(folder);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                        }
                    }
                }
                
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    // Here each port has its own list, so matching the name within that list is
                    // enough. InterfaceSelect is set only once a device is found, just before its
                    // dialog opens.
                    switch ((device.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            foreach (var mTopic in DevObjListCom0)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 10;
                                    var modifyWin = new S03Datamonit.ModifySerialDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                            break;
                        case "COM1":
                            foreach (var mTopic in DevObjListCom1)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 11;
                                    var modifyWin = new S03Datamonit.ModifySerialDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                            break;
                        case "以太网":
                            foreach (var mTopic in DevObjListNet)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 12;
                                    var modifyWin = new S03Datamonit.ModifyNetDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }

                            }
                            break;
                        case "Ethernet":
                            foreach (var mTopic in DevObjListNet)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 12;
                                    var modifyWin = new S03Datamonit.ModifyNetDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }

                            }
                            break;
                    }
                }

                if (GlbObj.Init.SoftVersion1 == 1000)
                {
                    switch ((device.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            foreach (var mTopic in NornedorDevObjListCom0)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 10;
                                    var modifyWin = new S03Datamonit.SolveNo.NornedorModifySerialDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                            break;
                        case "COM1":
                            foreach (var mTopic in NornedorDevObjListCom1)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 11;
                                    var modifyWin = new S03Datamonit.SolveNo.NornedorModifySerialDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }
                            }
                            break;
                        case "以太网":
                            foreach (var mTopic in NornedorDevObjListNet)
                            {
                                if (device.Header.ToString() == mTopic.DeviceName)
                                {
                                    InterfaceSelect = 12;
                                    var modifyWin = new S03Datamonit.SolveNo.NornedorModifyNetDev(mTopic);
                                    modifyWin.ShowDialog();
                                    break;
                                }

                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //判断串口名称和协议是否正确
        private static bool IsSameInface(string infacename, string seriainfo)
        {
            switch (infacename)
            {
                case "COM0":
                    if (seriainfo == "ttyS0")
                        return true;
                    break;
                case "COM1":
                    if (seriainfo == "ttyS1")
                        return true;
                    break;
                case "以太网":
                    if (seriainfo == "Ethernet")
                        return true;
                    break;
                case "Ethernet":
                    if (seriainfo == "Ethernet")
                        return true;
                    break;
            }
            return false;
        }
        //添加指令
        public void AddComOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected node must be a device node under a port node, since the port comes
                // from its parent's Tag. A port node selected here makes the parent lookup fail,
                // and the catch shows the error.
                var device = treMonitData.SelectedItem as TreeViewItem;
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    // Adding is refused once the count reaches TopcMaxNum. Example: with a
                    // maximum of 100, a list of 99 topics opens the dialog and a list of 100 is
                    // refused.
                    if (MqttDoc.Init.TopicList.Count >= LoadParam.Init.TopcMaxNum)
                    {
                        MsgHint.Show(MLanguage.Switch("Abox指令总数超过最大限制！","The total number of Abox orders exceeds the maximum limit！"));
                        return;
                    }
                    // Starts as an empty topic, so if no device in the port list has the node's
                    // name, the order window still opens, with a blank device.
                    var topicmodify = new MTopic();
                    switch ((device.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            foreach (var folder in DevObjListCom0)
                            {
                                if (device.Header.ToString() == folder.DeviceName)
                                {
                                    //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                    InterfaceSelect = 10;
                                    topicmodify = folder;
                                    break;
                                }
                            }
                            break;
                        case "COM1":
                            foreach (var folder in DevObjListCom1)
                            {
                                if (device.Header.ToString() == folder.DeviceName)
                                {
                                    //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                    InterfaceSelect = 11;
                                    topicmodify = folder;
                                    break;
                                }
                            }
                            break;
                        case "以太网":
                            foreach (var folder in DevObjListNet)
                            {
                                if (device.Header.ToString() == folder.DeviceName)
                                {
                                    //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                    InterfaceSelect = 12;
                                    topicmodify = folder;
                                    break;
                                }
                            }
                            break;
                        case "Ethernet":
                            foreach (var folder in DevObjListNet)
                            {
                                if (device.Header.ToString() == folder.DeviceName)
                                {
                                    //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                    InterfaceSelect = 12;
                                    topicmodify = folder;
                                    break;
                                }
                            }
                            break;
                    }

                    // The order window is picked in a fixed order: first number 1002, then
                    // ServiceType "2", then first number 1003, then the second number. A 1002 box
                    // therefore gets RenleVanCmdWin whatever its ServiceType.
                    if (GlbObj.Init.SoftVersion1 == 1002)
                    {
                        var winService = new RenleVanCmdWin(topicmodify);
                        winService.ShowDialog();
                    }
                    else if (MqttDoc.Init.ServiceType == "2")
                    {
                        var winService = new EvvaDorCmdWin(topicmodify);
                        winService.ShowDialog();
                    }
                    else if (GlbObj.Init.SoftVersion1 == 1003)
                    {
                        var winService = new LormeTraCmdWin(topicmodify);
                        winService.ShowDialog();
                    }
                    else
                    {
                        if (GlbObj.Init.SoftVersion2 >= 1)
                        {
                            var mWindow = new CmdSetWinV210(topicmodify);
                            mWindow.ShowDialog();
                        }
                        else
                        {
                            var mWindow = new CmdSetWinV200(topicmodify);
                            mWindow.ShowDialog();
                        }
                    }
                }
                else
                {
                    if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                    {
                        // The old document uses the same limit against the same
                        // TopcMaxNum.
                        if (OldTopicDoc.Init.TopicList.Count >= LoadParam.Init.TopcMaxNum)
                        {
                            MsgHint.Show(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));
                            return;
                        }
                        // The device is found by name and by the serial name that belongs to the
                        // clicked port, because the old device list holds every port together. An
                        // empty OldTopic goes to the window when nothing matches.
                        var topic = new OldTopic();
                        switch ((device.Parent as TreeViewItem).Tag as string)
                        {
                            case "COM0":
                                foreach (var folder in OldTopicDoc.Init.DeviceList)
                                {
                                    if (folder.DeviceName == device.Header.ToString() && folder.SerialNo == "ttyS0")
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 10;
                                        topic = folder;
                                        break;
                                    }
                                }
                                break;
                            case "COM1":
                                foreach (var folder in OldTopicDoc.Init.DeviceList)
                                {
                                    if (folder.DeviceName == device.Header.ToString() && folder.SerialNo == "ttyS1")
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 11;
                                        topic = folder;
                                        break;
                                    }
                                }
                                break;
                            case "以太网":
                                foreach (var folder in OldTopicDoc.Init.DeviceList)
                                {
                                    if (folder.DeviceName == device.Header.ToString() && folder.SerialNo == "Ethernet")
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 12;
                                        topic = folder;
                                        break;
                                    }
                                }
                                break;
                            case "Ethernet":
                                foreach (var folder in OldTopicDoc.Init.DeviceList)
                                {
                                    if (folder.DeviceName == device.Header.ToString() && folder.SerialNo == "Ethernet")
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 12;
                                        topic = folder;
                                        break;
                                    }
                                }
                                break;
                        }
                        //这里将传入该设备
                        var mWindow = new CmdSetWinV200(topic);
                        mWindow.ShowDialog();
                    }
                    if (GlbObj.Init.SoftVersion1 == 1000)
                    {
                        // The 1000 branch has no topic-count limit and no English-spelled Ethernet
                        // case. An unmatched node still opens the window, with an empty topic.
                        var topicmodify = new NornedorMTopic();
                        switch ((device.Parent as TreeViewItem).Tag as string)
                        {
                            case "COM0":
                                foreach (var folder in NornedorDevObjListCom0)
                                {
                                    if (device.Header.ToString() == folder.DeviceName)
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 10;
                                        topicmodify = folder;
                                        break;
                                    }
                                }
                                break;
                            case "COM1":
                                foreach (var folder in NornedorDevObjListCom1)
                                {
                                    if (device.Header.ToString() == folder.DeviceName)
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 11;
                                        topicmodify = folder;
                                        break;
                                    }
                                }
                                break;
                            case "以太网":
                                foreach (var folder in NornedorDevObjListNet)
                                {
                                    if (device.Header.ToString() == folder.DeviceName)
                                    {
                                        //找到了原设备,则将该设备的名称赋予，并传到添加的界面中
                                        InterfaceSelect = 12;
                                        topicmodify = folder;
                                        break;
                                    }
                                }
                                break;
                        }
                        var mWindow = new CmdSetWinV200(topicmodify);
                        mWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //单击选中时的响应事件
        public void ComDevOrder_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // The refresh can throw, for example when the selection has no port parent. The
                // catch keeps that from escaping the Selected event and shows the message instead.
                RefrushDevTopicDatagrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region 导出数据按钮单击响应事件
        private void BtnExportData_Click(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #endregion
        #region 各选中选项卡异动响应事件
        /*由于设备界面，域界面，配置界面，监视界面
         公用的硬件带宽界面，因此不能在联动Frame里面写入新的界面，因此在此用鼠标点击
         配置界面或者配置栏的鼠标单击事件控制每个界面的跳转*/
        //转发域配置选中
        private void TitemGroup_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order total node uses the Selected event, which fires only when the
                // selection changes. Clicking it again while it is already selected does not reach
                // here, and the setter would skip the same value anyway.
                FrameDataSelect = 2;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //串口设置界面选中
        private void StckComSet_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The remaining nodes navigate on mouse preview events on their header panels, so
                // a click switches the frame even when the node is already selected.
                FrameDataSelect = 3;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //自由数据监视选中
        private void StckDataMonit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FrameDataSelect = 4;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //系统信息界面选中
        private void StckSysInfo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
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
                // Value 0 is the Ali IoT page. In the 1000 branch the setter has no page for 0, so
                // this click only hides the SD hint.
                FrameDataSelect = 0;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
    }
}
