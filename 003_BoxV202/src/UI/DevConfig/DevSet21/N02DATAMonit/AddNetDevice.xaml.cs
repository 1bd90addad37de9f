/*
 * Lets the user define one Ethernet device and, optionally, copy monitoring points onto it from an
 * existing device that uses the same protocol file. On load, the Ethernet protocol files valid for
 * the gateway's version fill the brand list. Choosing a brand refills the protocol list, and
 * choosing a protocol loads that protocol's default port and its matching template devices. OK
 * validates the form, adds the device to the shared network device group and the monitor page's
 * tree, then clones each template point with a new command id and an internal address from
 * AboxObjOffParse. The filenames list gathered at load is what every later handler searches to
 * turn the shown brand and bus name back into a protocol file.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Shapes;
using BoxV2_02.Business.ConfigDoc;
using Config21 = BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Resource;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business;


namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// AddNetDevice.xaml 的交互逻辑
    /// </summary>
    public partial class AddNetDevice : Window
    {
        /// <summary>
        /// Monitor page that opened the dialog; it supplies the remembered protocol for
        /// preselection and receives the new device's tree item and protocol file.
        /// </summary>
        private IS02DataMonit MonitPageObj;
        /// <summary>
        /// Protocol files that passed the Ethernet and version filter in InitShow; filled once on
        /// load, never cleared, and the only list the handlers search.
        /// </summary>
        List<string> filenames = new List<string>();
        public AddNetDevice(IS02DataMonit monitpage)
        {
            InitializeComponent();
            MonitPageObj = monitpage;
        }

        /// <summary>
        /// Runs once from Window_Loaded, so MonitPageObj is already set by the constructor when
        /// ProtocolSelect is read.
        /// </summary>
        private void InitShow()
        {
            foreach (var item in PlcComm.Init.ProtocolList)
            {
                // A file is kept only if it is Ethernet and the gateway's VersionInfo lies inside
                // its inclusive min–max range.
                if (item.Interface == "Ethernet" && item.MinVersionInfo <= AboxInfo21.Init.VersionInfo && item.MaxVersionInfo >= AboxInfo21.Init.VersionInfo)
                {
                    filenames.Add(item.FileName);
                }
            }
            if (filenames.Count > 0)
            {
                List<string> brandlist = new List<string>();
                foreach (string item in filenames)
                {
                    PlcComProtocol xnode = PlcComm.Init.GetPlcComProtocol(item);
                    // Each brand is listed once however many files share it; a brand goes to the
                    // top only if the first file seen for it has PELTARO in its upper-cased name,
                    // otherwise brands keep file order.
                    if (!brandlist.Contains(xnode.BrandShow))
                    {
                        if (item.ToUpper().Contains("PELTARO"))
                            brandlist.Insert(0, xnode.BrandShow);
                        else
                            brandlist.Add(xnode.BrandShow);

                    }

                }

                foreach (string item in brandlist)
                {
                    cmbxBrand.Items.Add(item);
                }

                // A remembered protocol of two or more characters preselects its brand and bus
                // name; setting SelectedValue raises the brand SelectionChanged, so the protocol
                // list is rebuilt there and once more by the explicit call before the bus name is
                // chosen.
                if (MonitPageObj.ProtocolSelect.Length >= 2 && PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect) != null)
                {
                    cmbxBrand.SelectedValue = PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect).BrandShow;
                    RefrushPtolContent();
                    cmbxProtocol.SelectedValue = PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect).BusNameShow;
                }
                else
                {
                    // With at least one file there is at least one brand, so index 0 exists.
                    cmbxBrand.SelectedIndex = 0;
                    RefrushPtolContent();
                    cmbxProtocol.SelectedIndex = 0;
                }

                


            }

            // For service type "10" on versions from the V23 flag upward the template box is
            // disabled, so the user cannot pick a template to copy from.
            if (AboxInfo21.Init.UserMqtt.ServiceType == "10" && AboxInfo21.Init.VersionInfo >= EnumABoxVersion2.V23_VersionFlag)
            {
                cmbxDevModule.IsEnabled = false;
            }


        }

        /// <summary>
        /// Rebuilds the protocol list for the selected brand and selects the first entry, which
        /// raises cmbxProtocol_SelectionChanged to load that protocol's port and templates.
        /// </summary>
        private void RefrushPtolContent()
        {
            // Clearing empties the selection, so the protocol handler that runs then finds no
            // selected item and leaves through its catch without changing the port or templates.
            cmbxProtocol.Items.Clear();

            foreach (var item in filenames)
            {
                PlcComProtocol xnode = PlcComm.Init.GetPlcComProtocol(item);
                if (cmbxBrand.SelectedValue != null && xnode != null && xnode.BrandShow == cmbxBrand.SelectedItem.ToString())
                {
                    cmbxProtocol.Items.Add(xnode.BusNameShow);
                }
            }
            cmbxProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Seeds the IP box with the gateway's LAN address as a starting value and, when the UI is
        /// not Chinese, replaces the Chinese XAML captions with English ones.
        /// </summary>
        private void LanguangeHint()
        {
            ipbxDevIP.IPAddress = AboxInfo21.Init.Network.IPLan;

            // The Chinese captions already come from the XAML, so this branch changes nothing.
            if (MLanguage.IsChinese)
            {

            }
            else
            {
                lbTitle.Content = "ComPort： Ethernet";
                lbDevPinPai.Content = "Device Brand：";
                lbXieYi.Content = "Model Protocol：";
                lbDevName.Content = "Device Name：";
                lbDevModule.Content = "Template：";

                lbDataSwop.Content = "Data Sequence：";
                chbxByteSwop.Content = "Byte Swop";
                chbxWordSwop.Content = "Word Swop";

                lbFuJiaXian.Content = "Addition Item";
                lbNetPort.Content = "Port：";
                lbZhanHao.Content = "Station：";
                lbHint.Content = "Additional items should be filled in as required";

                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";

            }

        }

        /// <summary>
        /// Both steps run only after InitializeComponent and the constructor, once the window has
        /// loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitShow();

            LanguangeHint();
        }
        /// <summary>
        /// Dispatches on the rectangle's name: recMinWin minimizes, recCloseWin closes, and any
        /// other name does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Rectangle rectangle = sender as Rectangle;
            switch (rectangle.Name)
            {
                case "recMinWin":
                    WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (WindowState == System.Windows.WindowState.Maximized)
                        WindowState = System.Windows.WindowState.Normal;
                    else
                        WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin":
                    Close();
                    break;

                default:
                    break;
            }
        }

        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefrushPtolContent();
        }

        /// <summary>
        /// Maps the shown brand and bus name back to a protocol file, reads its default port from
        /// the /Info/DefaultNetPort node, and lists as templates the existing Ethernet devices that
        /// use the same file.
        /// </summary>
        private void cmbxProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string configfilename = "";
                // Stops at the first file matching both names; configfilename stays empty if none
                // matches.
                foreach (var item in filenames)
                {
                    PlcComProtocol xnode = PlcComm.Init.GetPlcComProtocol(item);
                    if (xnode.BrandShow == cmbxBrand.SelectedItem.ToString())
                    {
                        if (xnode.BusNameShow == cmbxProtocol.SelectedItem.ToString())
                        {
                            configfilename = xnode.FileName;
                            break;
                        }
                    }
                }


                XmlDocument xml = DevComProtocol.GetProtocolXmlObj(configfilename);

                nbxNetPort.Text = xml.SelectSingleNode("/Info/DefaultNetPort").InnerXml;


                // Rebuilt on every protocol change so only devices with this protocol file are
                // offered; BtnOK_Click checks the file again when copying.
                cmbxDevModule.Items.Clear();
                foreach (var item in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                {
                    if (item.ProtocolFileName == configfilename)
                    {
                        cmbxDevModule.Items.Add(item.DeviceName);
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Warns, then keeps only the first 20 characters; assigning Text raises this handler
        /// again, but the length is then 20, so it stops.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }

        }

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            nbxNetPort.Number++;
        }

        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            // At 0 the test fails and nothing changes, so the port never goes below zero.
            if (nbxNetPort.Number >= 1)
                nbxNetPort.Number--;
        }
        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStation.Number++;
        }

        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            // Same floor as the port: the station stays at zero or above.
            if (nbxStation.Number >= 1)
                nbxStation.Number--;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Encodes the two check boxes as a code from 1 to 4: base 1, plus 1 for byte swap, plus 2
        /// for word swap; e.g. word swap alone gives 1+2=3, both give 4, neither gives 1. The
        /// result becomes the device's HighAndLow.
        /// </summary>
        private string GetDataSwop()
        {
            int datasawp = 1;
            if (chbxByteSwop.IsChecked == true)
                datasawp += 1;
            if (chbxWordSwop.IsChecked == true)
                datasawp += 2;

            return datasawp.ToString();

        }

        /// <summary>
        /// A failed check or a failure in AddNewNetDevice shows its message and keeps the dialog
        /// open; once the device is created it stays in the configuration even if template copying
        /// fails, and the dialog then closes either way.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in this order and the first failure throws; the outer catch shows its
                // message.
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                    throw new Exception(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));

                if (tbxDevName.Text.Trim().Length < 1)
                    throw new Exception(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                // Length here is measured by GetByteLength on the untrimmed text, separately from
                // the 20-character cap applied while typing.
                if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                    throw new Exception(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                // Any value IsIPV4 rejects, not only an empty one, gets the "cannot be empty"
                // message.
                if (!StringFormat.IsIPV4(ipbxDevIP.IPAddress))
                    throw new Exception(MLanguage.Switch("设备IP地址不能为空", "Device IP address cannot be empty"));


                // The device is registered in the shared group and the tree before any template
                // point is copied.
                Config21.ComDevice newdevice = AddNewNetDevice();

                try
                {
                    // Copying runs only when the template box holds a name.
                    if(cmbxDevModule.Text.Length>0)
                    {
                        foreach (var item in AboxInfo21.Init.TopicParam.NetDeviceGroup)
                        {
                            // Both name and protocol file must match, so a same-named device under
                            // another protocol is not used.
                            if (item.DeviceName == cmbxDevModule.Text&& item.ProtocolFileName==newdevice.ProtocolFileName)
                            {
                                foreach (Config21.ComTopic olditem in item.MonitorTopicGroup)
                                {
                                    Config21.ComTopic newTopic = new Config21.ComTopic();
                                    // Each copy takes a new id from CreateNewTopicCmdId instead of
                                    // the template's CmdID.
                                    newTopic.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                                    newTopic.CmdName = olditem.CmdName;
                                    newTopic.CmdType = olditem.CmdType;
                                    newTopic.ObjName = olditem.ObjName;
                                    newTopic.ObjFormat = olditem.ObjFormat;
                                    newTopic.ObjOffset = olditem.ObjOffset;
                                    newTopic.ShowObj = olditem.ShowObj;
                                    newTopic.ABoxObj = olditem.ABoxObj;
                                    newTopic.MqttType = olditem.MqttType;
                                    newTopic.MqttNum = olditem.MqttNum;
                                    newTopic.PublishMode = olditem.PublishMode;
                                    newTopic.Triggermode = olditem.Triggermode;
                                    newTopic.Intervaltime = olditem.Intervaltime;
                                    newTopic.Maxvalue = olditem.Maxvalue;
                                    newTopic.Minvalue = olditem.Minvalue;
                                    newTopic.SizeRelation = olditem.SizeRelation;
                                    newTopic.Note = olditem.Note;
                                    newTopic.IsCache = olditem.IsCache;
                                    // The internal offset is recomputed, not copied;
                                    // AboxObjOffParse reads ObjFormat, MqttType and MqttNum, so
                                    // those must be set first, and the area it picks follows
                                    // ObjFormat, not the copied ABoxObj.
                                    newTopic.ABoxOffset= AboxObjOffParse(newTopic);

                                    newTopic.Parent = newdevice;

                                    // The point joins the device only after its offset is
                                    // computed, so the next point's offset is computed with this
                                    // one already in the device's group.
                                    newdevice.MonitorTopicGroup.Add(newTopic);



                                }


                            }
                        }
                    }
                }
                catch(Exception ee)
                {
                    // A failure stops copying at the failing point; points added before it stay on
                    // the device.
                    MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + ee.Message);
                }
                Close();

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rejects a duplicate name, resolves the protocol file, builds the device from the form
        /// and registers it; every throw comes before registration, so a rejected device leaves the
        /// configuration unchanged.
        /// </summary>
        private Config21.ComDevice AddNewNetDevice()
        {
            List<Config21.ComDevice> totalDevice = AboxInfo21.Init.TopicParam.GetTotalDevice();
            foreach (Config21.ComDevice item in totalDevice)
            {
                // Names are compared after trimming and case-sensitively against every device
                // GetTotalDevice returns.
                if (item.DeviceName == tbxDevName.Text.Trim())
                    throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
            }

            string ProtocolFilename = "";
            // Unlike the selection handler, this loop has no break, so if two files share the same
            // brand and bus name the last one wins.
            foreach (var item in filenames)
            {
                PlcComProtocol xnode = PlcComm.Init.GetPlcComProtocol(item);
                if (xnode.BrandShow == cmbxBrand.SelectedItem.ToString())
                {
                    if (xnode.BusNameShow == cmbxProtocol.SelectedItem.ToString())
                    {
                        ProtocolFilename = xnode.FileName;
                    }
                }
            }

            if (string.IsNullOrEmpty(ProtocolFilename))
                throw new Exception(MLanguage.Switch("协议选择异常！", ""));

            // Port and station come from the number boxes' Number values; SerialNo is fixed to
            // "Ethernet".
            Config21.ComDevice newdevice = new Config21.ComDevice
            {
                DeviceName = tbxDevName.Text.Trim(),
                Protocol = DevComProtocol.Init.ProtocolName[ProtocolFilename],
                ProtocolFileName = ProtocolFilename,
                DeviceStation = nbxStation.Number.ToString(),
                NetIP = ipbxDevIP.IPAddress,
                NetPort = nbxNetPort.Number.ToString(),
                SerialNo = "Ethernet",

                HighAndLow = GetDataSwop()

            };

            // The device enters the group first, then the tree, the page's remembered Ethernet
            // protocol and RefushDevFlag, so the tree item refers to a device already in the
            // group.
            AboxInfo21.Init.TopicParam.NetDeviceGroup.Add(newdevice);
            MonitPageObj.AddTreeDevItem(newdevice, DevPort.Ethernet);
            MonitPageObj.ProtocolEthernet = newdevice.ProtocolFileName;
            AboxInfo21.Init.TopicParam.RefushDevFlag();

            return newdevice;
        }

        /// <summary>
        /// Chooses a start address for a copied point: area M for formats containing BIT, area D
        /// for all others. It returns just past the highest end address in that area, or 1000 when
        /// the area ends at or below 999; only if that start would end past ABoxMaxAddr does it
        /// search for a gap between existing points.
        /// </summary>
        private string AboxObjOffParse(Config21.ComTopic Newtopic)
        {
            try
            {
                List<Config21.ComTopic> totalObj = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();

                // With no monitor points anywhere, the first address, 1000, is returned.
                if (totalObj.Count > 0)
                {
                    int maxCurAddr = 0;
                    if (Newtopic.ObjFormat.ToUpper().Contains("BIT"))
                    {
                        foreach (var item in totalObj)
                        {
                            if (item.ABoxObj == "M")
                            {
                                if (item.ABoxEndAdder > maxCurAddr)
                                {
                                    maxCurAddr = item.ABoxEndAdder;
                                }
                            }
                        }
                        // Addresses up to 999 are never handed out: if the highest M end is 999 or
                        // less, e.g. 0 when no M point exists, the result is 1000.
                        if (maxCurAddr <= 999)
                            return "1000";

                        // A probe at max+1 with the point's type lets ABoxEndAdder compute where
                        // it would end; e.g. a highest end of 1015 gives a probe starting at 1016.
                        Config21.ComTopic curNewtopic = new Config21.ComTopic();
                        curNewtopic.ABoxObj = "M";
                        curNewtopic.ObjFormat = "Bit";
                        curNewtopic.MqttType = Newtopic.MqttType;
                        curNewtopic.MqttNum = Newtopic.MqttNum;

                        curNewtopic.ABoxOffset = (maxCurAddr + 1).ToString();
                        // Only a probe ending past ABoxMaxAddr triggers the gap search; otherwise
                        // max+1 is returned below.
                        if (curNewtopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            List<Config21.ComTopic> totalSort = new List<Config21.ComTopic>();

                            // A one-BOOL entry at 999 is added so that, once sorted, the space
                            // just above it, from 1000, is tested like any other gap.
                            Config21.ComTopic top1 = new Config21.ComTopic();
                            top1.ABoxObj = "M";
                            top1.ObjFormat = "Bit";
                            top1.ABoxOffset = "999";
                            top1.MqttType = "BOOL";
                            top1.MqttNum = "1";
                            totalSort.Add(top1);

                            // Sorting and measuring work on copies, so the real points are not
                            // reordered.
                            foreach (var item in totalObj)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    Config21.ComTopic quick = new Config21.ComTopic();
                                    quick.ABoxObj = item.ABoxObj;
                                    quick.ObjFormat = item.ObjFormat;
                                    quick.ABoxOffset = item.ABoxOffset;
                                    quick.MqttType = item.MqttType;
                                    quick.MqttNum = item.MqttNum;
                                    totalSort.Add(quick);
                                }
                            }

                            // Sort uses ComTopic's own comparison; the gap test relies on it
                            // ordering entries by address.
                            totalSort.Sort();
                            for (int i = 0; i < totalSort.Count - 1; i++)
                            {
                                // Gap is next start minus current end; e.g. current end 1009 and
                                // next start 1020 give 11, and with NumABox 4 the test 11 > 4
                                // passes, so 1010 is returned.
                                int curSpace = totalSort[i + 1].ABoxStartAdder - totalSort[i].ABoxEndAdder;

                                if (curSpace > curNewtopic.NumABox)
                                {
                                    return (totalSort[i].ABoxEndAdder + 1).ToString();

                                }

                            }


                            // No gap is large enough; the message reaches the user through the
                            // catch below and BtnOK_Click.
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));

                        }

                        return (maxCurAddr + 1).ToString();


                    }
                    else
                    {
                        // Mirrors the M branch for area D, but the probe keeps the point's own
                        // ObjFormat and the entry at 999 is one INT16U word.
                        foreach (var item in totalObj)
                        {
                            if (item.ABoxObj == "D")
                            {
                                if (item.ABoxEndAdder > maxCurAddr)
                                {
                                    maxCurAddr = item.ABoxEndAdder;
                                }
                            }
                        }
                        if (maxCurAddr <= 999)
                            return "1000";
                        Config21.ComTopic curNewtopic = new Config21.ComTopic();
                        curNewtopic.ABoxObj = "D";
                        curNewtopic.ObjFormat = Newtopic.ObjFormat;
                        curNewtopic.MqttType = Newtopic.MqttType;
                        curNewtopic.MqttNum = Newtopic.MqttNum;

                        curNewtopic.ABoxOffset = (maxCurAddr + 1).ToString();
                        if (curNewtopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            List<Config21.ComTopic> totalSort = new List<Config21.ComTopic>();

                            Config21.ComTopic top1 = new Config21.ComTopic();
                            top1.ABoxObj = "D";
                            top1.ObjFormat = "Word";
                            top1.ABoxOffset = "999";
                            top1.MqttType = "INT16U";
                            top1.MqttNum = "1";
                            totalSort.Add(top1);

                            foreach (var item in totalObj)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    Config21.ComTopic quick = new Config21.ComTopic();

                                    quick.ABoxObj = item.ABoxObj;
                                    quick.ObjFormat = item.ObjFormat;
                                    quick.ABoxOffset = item.ABoxOffset;
                                    quick.MqttType = item.MqttType;
                                    quick.MqttNum = item.MqttNum;
                                    totalSort.Add(quick);
                                }
                            }

                            totalSort.Sort();
                            for (int i = 0; i < totalSort.Count - 1; i++)
                            {
                                int curSpace = totalSort[i + 1].ABoxStartAdder - totalSort[i].ABoxEndAdder;

                                if (curSpace > curNewtopic.NumABox)
                                {
                                    return (totalSort[i].ABoxEndAdder + 1).ToString();
                                }

                            }
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                        }

                        return (maxCurAddr + 1).ToString();
                    }

                }
                else
                {
                    return "1000";
                }



            }
            catch (Exception err)
            {
                // Every error, including lack of space, is rethrown with this prefix, so
                // BtnOK_Click shows the copy-error prefix, then this one, then the original
                // message.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }

        }
    }
}
