/*
 * Adds an Ethernet device to the monitoring configuration through a dialog. On load, InitShow
 * collects the protocol files for this interface and firmware version, fills the brand list and
 * restores the earlier choice. Picking a brand refills the protocol list, and picking a protocol
 * loads its default port and the existing devices usable as templates. On OK, BtnOK_Click checks
 * the inputs and AddNewNetDevice creates and registers the device. The template's monitoring
 * topics are then copied, and AboxObjOffParse gives each copy a free gateway register address. The
 * filenames list built in InitShow is the shared lookup that turns the shown brand and protocol
 * text back into a protocol file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using BasePublicLib.Data;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.DevConfig;
using static SolvoTec.Business.ConfigDoc.PlcComm;
using SolvoTec.Resource.ControlSelf;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    ///     S20AddNetDevice.xaml 的交互逻辑
    /// </summary>
    public partial class AddNetDevice : Window
    {
        /// <summary>
        /// The monitoring page that opened this dialog; it supplies the last protocol chosen and
        /// receives the new device in its tree.
        /// </summary>
        private readonly IS02DataMonit MonitPageObj;
        /// <summary>
        /// Protocol file names that passed the Ethernet and version filters, filled once in
        /// InitShow. Every later lookup from shown brand or protocol text to a file scans this
        /// list.
        /// </summary>
        private readonly List<string> filenames = new List<string>();

        public AddNetDevice(IS02DataMonit monitpage)
        {
            // Loads the XAML controls; the lists are filled later in Window_Loaded, so the
            // constructor only stores the page.
            InitializeComponent();
            this.MonitPageObj = monitpage;
        }

        /// <summary>
        /// Builds the brand list and selects an initial brand and protocol; runs once from
        /// Window_Loaded.
        /// </summary>
        private void InitShow()
        {
            foreach (PlcComProtocol protocol in Init.ProtocolList)
            {
                if (protocol.Interface != "Ethernet") continue;

                // Keeps only protocols whose supported version range contains the gateway version.
                if (protocol.MinVersionInfo > AboxInfo.Init.VersionInfo ||
                    protocol.MaxVersionInfo < AboxInfo.Init.VersionInfo)
                {
                    continue;
                }

                this.filenames.Add(protocol.FileName);
            }

            // With no matching protocol both combo boxes stay empty, and the template list is
            // never filled.
            if (this.filenames.Count > 0)
            {
                var protocollist = new List<string>();
                foreach (string fname in this.filenames)
                {
                    PlcComProtocol plcmodel = Init.GetPlcComProtocol(fname);
                    // Several protocol files can share one brand, so each brand name is added only
                    // once.
                    if (protocollist.Contains(plcmodel.BrandShow) == true) continue;
                    // A brand from a file whose name contains PELTARO (any case) is put first, so it
                    // becomes index 0 and the default choice below.
                    if (fname.ToUpper().Contains("PELTARO") == true)
                    {
                        protocollist.Insert(0, plcmodel.BrandShow);
                    }
                    else
                    {
                        protocollist.Add(plcmodel.BrandShow);
                    }
                }
                foreach (string s in protocollist)
                {
                    this.cmbxBrand.Items.Add(s);
                }

                // A ProtocolSelect of two or more characters counts as a previous choice. The
                // brand must be selected and the protocol list refreshed before the protocol can
                // be matched by its shown name.
                if (this.MonitPageObj.ProtocolSelect.Length >= 2 && Init.GetPlcComProtocol(this.MonitPageObj.ProtocolSelect) != null)
                {
                    this.cmbxBrand.SelectedValue = Init.GetPlcComProtocol(this.MonitPageObj.ProtocolSelect).BrandShow;
                    this.RefrushPtolContent();
                    this.cmbxProtocol.SelectedValue = Init.GetPlcComProtocol(this.MonitPageObj.ProtocolSelect).BusNameShow;
                }
                else
                {
                    this.cmbxBrand.SelectedIndex = 0;
                    this.RefrushPtolContent();
                    this.cmbxProtocol.SelectedIndex = 0;
                }
            }

            // For this service type the template box is disabled, so BtnOK_Click sees no template
            // name and copies nothing.
            if (AboxInfo.Init.UserMqtt.ServiceType == "10")
            {
                this.cmbxDevModule.IsEnabled = false;
            }
        }

        /// <summary>
        ///     刷新协议内容
        /// </summary>
        private void RefrushPtolContent()
        {
            // Clearing drops the old brand's protocols, so only the current brand's protocols
            // remain.
            this.cmbxProtocol.Items.Clear();
            foreach (string filename in this.filenames)
            {
                PlcComProtocol plcmod = Init.GetPlcComProtocol(filename);
                // Skips all entries when no brand is selected, and skips protocol files that could
                // not be loaded.
                if (this.cmbxBrand.SelectedValue == null || plcmod == null ||
                    plcmod.BrandShow != this.cmbxBrand.SelectedItem.ToString()) continue;
                this.cmbxProtocol.Items.Add(plcmod.BusNameShow);
            }

            // Selecting the first entry raises cmbxProtocol_SelectionChanged, which loads that
            // protocol's default port and templates.
            this.cmbxProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Sets the default device IP and, if the UI is not Chinese, replaces the Chinese XAML
        /// captions with English ones.
        /// </summary>
        private void LanguangeHint()
        {
            // The IP default is set before the language check, so it applies in both languages; it
            // starts as the gateway's own LAN address.
            this.ipbxDevIP.IPAddress = AboxInfo.Init.Network.IPLan;

            if (MLanguage.IsChinese == true) return;
            {
                this.lbTitle.Content = "ComPort： Ethernet";
                this.lbDevPinPai.Content = "Device Brand：";
                this.lbXieYi.Content = "Model Protocol：";
                this.lbDevName.Content = "Device Name：";
                this.lbDevModule.Content = "Template：";
                this.lbDataSwop.Content = "Data Sequence：";
                this.chbxByteSwop.Content = "Byte Swop";
                this.chbxWordSwop.Content = "Word Swop";
                this.lbFuJiaXian.Content = "Addition Item";
                this.lbNetPort.Content = "Port：";
                this.lbZhanHao.Content = "Station：";
                this.lbHint.Content = "Additional items should be filled in as required";
                this.btnCancel.Content = "Cancel";
                this.btnOK.Content = "OK";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InitShow must run first so the lists exist before the captions are translated.
            this.InitShow();
            this.LanguangeHint();
        }

        /// <summary>
        /// Handles the title bar rectangles. The Name of the clicked shape chooses the action,
        /// because the window has no standard frame (WindowStyle None).
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rec = sender as Rectangle;

            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }

                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }

        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefrushPtolContent();
        }

        /// <summary>
        /// Finds the protocol file for the chosen brand and protocol, then loads its default port
        /// and lists same-protocol devices as templates.
        /// </summary>
        private void cmbxProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string protocol = "";
                foreach (string filename in this.filenames)
                {
                    PlcComProtocol plcmod = Init.GetPlcComProtocol(filename);
                    // Both the brand and the protocol name must match, because the same protocol
                    // name can appear under different brands.
                    if (plcmod.BrandShow != this.cmbxBrand.SelectedItem.ToString()) continue;
                    if (plcmod.BusNameShow != this.cmbxProtocol.SelectedItem.ToString()) continue;
                    protocol = plcmod.FileName;
                    break;
                }

                XmlDocument xmldoc = DevComProtocol.GetProtocolXmlObj(protocol);
                // Reads the default port from the protocol XML, so the port field is reset each
                // time the protocol changes.
                this.nbxNetPort.Text = xmldoc.SelectSingleNode("/Info/DefaultNetPort").InnerXml;

                this.cmbxDevModule.Items.Clear();
                // Only existing Ethernet devices with the same protocol file are offered as
                // templates, because BtnOK_Click copies only from a device whose protocol file
                // matches.
                foreach (ComDevice device in AboxInfo.Init.TopicParam.NetDeviceGroup)
                {
                    if (device.ProtocolFileName != protocol) continue;
                    this.cmbxDevModule.Items.Add(device.DeviceName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Limits the name to 20 characters as it is typed. Truncating raises this event again, but
        /// the second call returns at once because the length is then 20.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbxDevName.Text.Length <= 20) return;
            MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
            this.tbxDevName.Text = this.tbxDevName.Text.Substring(0, 20);
        }

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxNetPort.Number++;
        }

        /// <summary>
        /// The check before decrementing stops the port at 0, so it never goes negative. Increment
        /// has no cap here; BtnOK_Click rejects values above 65535.
        /// </summary>
        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            if (this.nbxNetPort.Number >= 1)
            {
                this.nbxNetPort.Number--;
            }
        }

        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxStation.Number++;
        }

        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            if (this.nbxStation.Number >= 1)
            {
                this.nbxStation.Number--;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Encodes the byte and word order as one number from 1 to 4: 1 for no swap, 2 for byte
        /// swap, 3 for word swap and 4 for both. For example, both boxes checked gives 1 + 1 + 2 =
        /// 4.
        /// </summary>
        private string GetDataSwop()
        {
            int swop = 1;
            if (this.chbxByteSwop.IsChecked == true)
            {
                swop += 1;
            }

            if (this.chbxWordSwop.IsChecked == true)
            {
                swop += 2;
            }

            return swop.ToString();
        }

        /// <summary>
        /// Checks the inputs in order and throws at the first failure, whose message is shown while
        /// the dialog stays open. Only when every check passes is the device created and the dialog
        /// closed.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!StringFormat.IsChineseName02(this.tbxDevName.Text.Trim()))
                    throw new Exception(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));

                if (this.tbxDevName.Text.Trim().Length < 1)
                    throw new Exception(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));

                // This limits the name's byte length as measured by StringFormat, a separate limit
                // from the 20-character cap in TbxDevName_TextChanged.
                if (StringFormat.GetByteLength(this.tbxDevName.Text) > 20)
                    throw new Exception(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));


                // The port is checked from the box text. A value that does not parse as an int
                // counts as malformed, and one above 65535 is rejected.
                if (int.TryParse(this.nbxNetPort.Text, out int netportvalue))
                {
                    if (netportvalue > 65535)
                    {
                        throw new Exception(MLanguage.Switch("网络端口不能大于65535", "The network port cannot be larger than 65535"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("网络端口内容不规范", "The network port content is abnormal"));
                }

                if (!StringFormat.IsIPV4(this.ipbxDevIP.IPAddress))
                    throw new Exception(MLanguage.Switch("设备IP地址不能为空", "Device IP address cannot be empty"));

                // From here on the device is already registered. A template copy failure only
                // shows a message, and the dialog still closes with the device added.
                ComDevice dev = this.AddNewNetDevice();
                //复制模板指令

                try
                {
                    if (this.cmbxDevModule.Text.Length > 0)
                    {
                        foreach (ComDevice device in AboxInfo.Init.TopicParam.NetDeviceGroup)
                        {
                            // A template must match both the selected name and the new device's
                            // protocol file; if several devices match, the topics of each are
                            // copied.
                            if (device.DeviceName != this.cmbxDevModule.Text ||
                                device.ProtocolFileName != dev.ProtocolFileName) continue;

                            foreach (ComTopic topic in device.MonitorTopicGroup)
                            {
                                var newtopic = new ComTopic();
                                // Each copy gets a fresh command ID. The other fields are copied
                                // one by one, so the copy shares no topic object with the
                                // template.
                                newtopic.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                                newtopic.CmdName = topic.CmdName;
                                newtopic.CmdType = topic.CmdType;
                                newtopic.ObjName = topic.ObjName;
                                newtopic.ObjFormat = topic.ObjFormat;
                                newtopic.ObjOffset = topic.ObjOffset;
                                newtopic.ShowObj = topic.ShowObj;
                                newtopic.ABoxObj = topic.ABoxObj;
                                newtopic.MqttType = topic.MqttType;
                                newtopic.MqttNum = topic.MqttNum;
                                newtopic.PublishMode = topic.PublishMode;
                                newtopic.Triggermode = topic.Triggermode;
                                newtopic.Intervaltime = topic.Intervaltime;
                                newtopic.Maxvalue = topic.Maxvalue;
                                newtopic.Minvalue = topic.Minvalue;
                                newtopic.SizeRelation = topic.SizeRelation;
                                newtopic.Note = topic.Note;
                                newtopic.IsCache = topic.IsCache;
                                // The template's register offset is not reused; a new offset is
                                // chosen from the register kind and format already copied above.
                                // Setting it before the copy joins dev keeps the copy out of its
                                // own address search.
                                newtopic.ABoxOffset = this.AboxObjOffParse(newtopic);
                                newtopic.Parent = dev;
                                dev.MonitorTopicGroup.Add(newtopic);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + ex.Message);
                }

                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Checks that the name is unique across all devices, works out the protocol file, builds
        /// the device and registers it with the configuration and the monitoring page.
        /// </summary>
        private ComDevice AddNewNetDevice()
        {
            List<ComDevice> alldev = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice dev in alldev)
            {
                // The trimmed name is compared exactly, so names that differ only in case count as
                // different.
                if (dev.DeviceName == this.tbxDevName.Text.Trim())
                    throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
            }

            string protocol = "";
            // Unlike in cmbxProtocol_SelectionChanged, this loop does not stop at a match, so the
            // last matching file wins.
            foreach (string filename in this.filenames)
            {
                PlcComProtocol plcmod = Init.GetPlcComProtocol(filename);
                if (plcmod.BrandShow != this.cmbxBrand.SelectedItem.ToString()) continue;
                if (plcmod.BusNameShow != this.cmbxProtocol.SelectedItem.ToString()) continue;
                protocol = plcmod.FileName;
            }

            if (string.IsNullOrEmpty(protocol))
                throw new Exception(MLanguage.Switch("协议选择异常！", ""));

            var newdev = new ComDevice
            {
                DeviceName = this.tbxDevName.Text.Trim(),
                Protocol = DevComProtocol.Init.ProtocolName[protocol],
                ProtocolFileName = protocol,
                DeviceStation = this.nbxStation.Number.ToString(),
                NetIP = this.ipbxDevIP.IPAddress,
                NetPort = this.nbxNetPort.Number.ToString(),
                SerialNo = "Ethernet",
                HighAndLow = this.GetDataSwop()
            };

            // The device is added to the group before the page tree, then remembered as the page's
            // last Ethernet protocol so the next dialog opens with it preselected.
            AboxInfo.Init.TopicParam.NetDeviceGroup.Add(newdev);
            this.MonitPageObj.AddTreeDevItem(newdev, DevPort.Ethernet);
            this.MonitPageObj.ProtocolEthernet = newdev.ProtocolFileName;

            AboxInfo.Init.TopicParam.RefushDevFlag();
            return newdev;
        }

        /// <summary>
        /// Picks a gateway register start address for a copied topic: "M" registers for formats
        /// containing BIT, "D" for all others. Addresses below 1000 are never given out; the search
        /// starts at 1000 and otherwise follows the highest used end address of the same kind.
        /// </summary>
        private string AboxObjOffParse(ComTopic Newtopic)
        {
            try
            {
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // With no monitored topics at all, the first free address 1000 is used.
                if (topiclist.Count <= 0) return "1000";
                {
                    int maxabox = 0;
                    if (Newtopic.ObjFormat.ToUpper().Contains("BIT") == true) //Bool
                    {
                        foreach (ComTopic ctopic in topiclist)
                        {
                            if (ctopic.ABoxObj != "M") continue;
                            // Finds the highest end address of the M topics. For example, if the M
                            // topics end at 1005 and 1010, maxabox is 1010.
                            if (ctopic.ABoxEndAdder > maxabox)
                            {
                                maxabox = ctopic.ABoxEndAdder;
                            }
                        }

                        // If no M topic ends above 999, the area from 1000 on is unused, so 1000
                        // is returned.
                        if (maxabox > 999)
                        {
                            // A trial topic placed right after the highest end, with the new
                            // topic's type and count, gives the end address this placement would
                            // reach. For example, a highest end of 1010 puts the trial start at
                            // 1011.
                            var topic = new ComTopic();
                            topic.ABoxObj = "M";
                            topic.ObjFormat = "Bit";
                            topic.MqttType = Newtopic.MqttType;
                            topic.MqttNum = Newtopic.MqttNum;
                            topic.ABoxOffset = (maxabox + 1).ToString();
                            // If the trial end fits under the gateway's top address, maxabox + 1
                            // is returned. Otherwise the code looks for a gap between existing M
                            // topics.
                            if (topic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                var templist = new List<ComTopic>();
                                var ts = new ComTopic();
                                // A one-bit sentinel at 999 gives the gap scan a left edge, so a
                                // gap right at 1000 can be found.
                                ts.ABoxObj = "M";
                                ts.ObjFormat = "Bit";
                                ts.ABoxOffset = "999";
                                ts.MqttType = "BOOL";
                                ts.MqttNum = "1";
                                templist.Add(ts);
                                foreach (ComTopic t in topiclist)
                                {
                                    if (t.ABoxObj != "M") continue;

                                    // Each entry is a copy holding only the fields that decide its
                                    // address range, so sorting does not reorder the real topic
                                    // list.
                                    var ct = new ComTopic();
                                    ct.ABoxObj = t.ABoxObj;
                                    ct.ObjFormat = t.ObjFormat;
                                    ct.ABoxOffset = t.ABoxOffset;
                                    ct.MqttType = t.MqttType;
                                    ct.MqttNum = t.MqttNum;
                                    templist.Add(ct);
                                }

                                templist.Sort();
                                for (int i = 0; i < templist.Count - 1; i++)
                                {
                                    // The gap between neighbours is the next start minus the
                                    // current end. For example, an end of 1004 followed by a start
                                    // of 1020 gives 16, which is enough for a topic needing up to
                                    // 15 registers, and the copy then starts at 1005.
                                    int spacenum = templist[i + 1].ABoxStartAdder - templist[i].ABoxEndAdder;
                                    if (spacenum > topic.NumABox)
                                    {
                                        return (templist[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                // No gap large enough was found, so the copy cannot be placed; the
                                // message reaches BtnOK_Click's template error hint.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (maxabox + 1).ToString();
                            }
                        }
                        else
                        {
                            return "1000";
                        }
                    }
                    else //Word Double float
                    {
                        // Same procedure as the bit branch, for D registers used by word, double
                        // and float formats.
                        foreach (ComTopic ctopic in topiclist)
                        {
                            if (ctopic.ABoxObj != "D") continue;
                            if (ctopic.ABoxEndAdder > maxabox)
                            {
                                maxabox = ctopic.ABoxEndAdder;
                            }
                        }

                        if (maxabox > 999)
                        {
                            var topic = new ComTopic();
                            topic.ABoxObj = "D";
                            // The trial topic keeps the new topic's real format, because a
                            // multi-register value needs a larger span than one word.
                            topic.ObjFormat = Newtopic.ObjFormat;
                            topic.MqttType = Newtopic.MqttType;
                            topic.MqttNum = Newtopic.MqttNum;
                            topic.ABoxOffset = (maxabox + 1).ToString();
                            if (topic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                var templist = new List<ComTopic>();
                                var ts = new ComTopic();
                                // The sentinel is one word at 999, the D-register counterpart of
                                // the bit sentinel.
                                ts.ABoxObj = "D";
                                ts.ObjFormat = "Word";
                                ts.ABoxOffset = "999";
                                ts.MqttType = "INT16U";
                                ts.MqttNum = "1";
                                templist.Add(ts);
                                foreach (ComTopic t in topiclist)
                                {
                                    if (t.ABoxObj != "D") continue;

                                    var ct = new ComTopic();
                                    ct.ABoxObj = t.ABoxObj;
                                    ct.ObjFormat = t.ObjFormat;
                                    ct.ABoxOffset = t.ABoxOffset;
                                    ct.MqttType = t.MqttType;
                                    ct.MqttNum = t.MqttNum;
                                    templist.Add(ct);
                                }

                                templist.Sort();
                                for (int i = 0; i < templist.Count - 1; i++)
                                {
                                    int spacenum = templist[i + 1].ABoxStartAdder - templist[i].ABoxEndAdder;
                                    // Same gap test as the bit branch, with the number of
                                    // registers the new topic's format needs.
                                    if (spacenum > topic.NumABox)
                                    {
                                        return (templist[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (maxabox + 1).ToString();
                            }
                        }
                        else
                        {
                            return "1000";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error, including lack of space, is rethrown with a data processing prefix.
                // This stops the rest of the template copy, while copies added earlier stay on the
                // device.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
