/*
 * Collects the settings for one new serial-port device and, on confirmation, builds a ComDevice,
 * adds it to its port's device group in AboxInfo21.Init.TopicParam and to the calling page's tree.
 * Window_Loaded fills the port label, protocol text and template list from the page's
 * InterfaceSelect and ProtocolSelect. BtnOK_Click validates the name, calls AddNewSerialDevice,
 * then copies each monitor topic of the chosen template device onto the new one. Each copied topic
 * gets a fresh command ID and a gateway offset from AboxObjOffParse, which scans all existing
 * monitor topics in the same area ("M" for bit formats, "D" otherwise). Failures travel as
 * exceptions and are shown through MsgHint.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// AddSerialDevice.xaml 的交互逻辑
    /// </summary>
    public partial class AddSerialDevice : Window
    {
        /// <summary>
        /// Page that opened the dialog; it supplies the port and protocol selection and receives
        /// the new tree item through AddTreeDevItem.
        /// </summary>
        IS02DataMonit MonitPageObj;

        /// <summary>
        /// 多语言
        /// </summary>
        private void LanguangeHint()
        {
            // The XAML already holds the Chinese captions, so only the non-Chinese case overwrites
            // them.
            if (MLanguage.IsChinese == true) { return; }
            else
            {
                hlbComName.Content = "ComPort：";
                hlbProtocol.Content = "Protocol：";
                hlbDevName.Content = "Device Name：";
                hlbStaionNo.Content = "Station：";
                lbDevModule.Content = "Template：";
                lbDataSwop.Content = "Data Sequence：";
                chbxByteSwop.Content = "Byte Swop";
                chbxWordSwop.Content = "Word Swop";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        public AddSerialDevice(IS02DataMonit monitpage)
        {
            InitializeComponent();
            // LanguangeHint writes to named controls, so it must run after InitializeComponent has
            // created them.
            LanguangeHint();
            this.MonitPageObj = monitpage;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other InterfaceSelect value leaves the port label blank.
            switch (this.MonitPageObj.InterfaceSelect)
            {
                case DevPort.SerialCom0:
                    lbComName.Content = "COM0";
                    break;
                case DevPort.SerialCom1:
                    lbComName.Content = "COM1";
                    break;
            }
            // The protocol box shows brand and bus joined by a dash, e.g. brand "A" and bus "B"
            // give "A-B".
            PlcComProtocol plc = PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect);
            lbProtocol.Text = plc.BrandShow + "-" + plc.BusNameShow;
            // Template candidates are devices on either port that use the same protocol file, so a
            // COM0 device can seed a COM1 device; names are added in group order.
            foreach (ComDevice device in AboxInfo21.Init.TopicParam.Com0DeviceGroup)
            {
                if (device.ProtocolFileName == MonitPageObj.ProtocolSelect)
                {
                    this.cmbxDevModule.Items.Add(device.DeviceName);
                }
            }
            foreach (ComDevice device in AboxInfo21.Init.TopicParam.Com1DeviceGroup)
            {
                if (device.ProtocolFileName == MonitPageObj.ProtocolSelect)
                {
                    this.cmbxDevModule.Items.Add(device.DeviceName);
                }
            }
            // Disabling the list leaves it with no selection, so BtnOK_Click sees empty Text and
            // copies no template topics.
            if (AboxInfo21.Init.UserMqtt.ServiceType == "10" && AboxInfo21.Init.VersionInfo >= Version.V3_0_0)
            {
                cmbxDevModule.IsEnabled = false;
            }
        }

        #region 窗口横条按钮
        /// <summary>
        /// 窗口右上方三个按钮响应函数
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handler is shared by the title-bar rectangles and branches on their x:Name; a
            // name with no case falls to default and does nothing.
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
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
        #endregion

        #region Sno
        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            // No upper limit is applied here.
            nbxStaionNo.Number += 1;
        }

        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // The guard stops the button from going below zero: 1 becomes 0, and a further click
            // leaves 0.
            if (nbxStaionNo.Number >= 1)
            {
                nbxStaionNo.Number -= 1;
            }
        }
        #endregion

        /// <summary>
        /// 设备名称超长过滤
        /// </summary>
        private void TbxDevName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The text is cut to its first 20 characters; the assignment raises TextChanged again,
            // but at length 20 the check fails, so it runs only once more.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private string GetDataSwop()
        {
            // Encoding starts at 1, adds 1 for byte swap and 2 for word swap: none gives "1", byte
            // "2", word "3", both "4". The string goes into HighAndLow.
            int dataswop = 1;
            if (chbxByteSwop.IsChecked == true)
                dataswop += 1;
            if (chbxWordSwop.IsChecked == true)
                dataswop += 2;
            return dataswop.ToString();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order (allowed characters, not empty, byte length); each failure
                // shows a message and leaves the dialog open with nothing added.
                if (StringFormat.IsChineseName02(tbxDevName.Text.Trim()) == false)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                }
                else
                {
                    // Emptiness is tested on the trimmed text, so a name made only of spaces is
                    // refused here if it passed the character check.
                    if (tbxDevName.Text.Trim().Length < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                    }
                    else if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                    {
                        // This limit uses StringFormat.GetByteLength on the untrimmed text, a
                        // measure separate from the 20-character cap in TbxDevName_TextChanged.
                        MsgHint.Show(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                    }
                    else
                    {
                        // AddNewSerialDevice throws on a duplicate name; the outer catch shows
                        // that message and the dialog stays open.
                        ComDevice Newdevice = AddNewSerialDevice();
                        //复制预设模板指令到设备
                        try
                        {
                            // Copying runs only when a template name is shown in the list.
                            if (cmbxDevModule.Text.Length > 0)
                            {
                                List<ComDevice> ModuleDevice = AboxInfo21.Init.TopicParam.GetTotalDevice();
                                foreach (ComDevice mode in ModuleDevice)
                                {
                                    // A template must match both name and protocol file, so its
                                    // command layout fits the new device's protocol.
                                    if (mode.DeviceName == cmbxDevModule.Text && mode.ProtocolFileName == Newdevice.ProtocolFileName)
                                    {
                                        foreach (ComTopic topic in mode.MonitorTopicGroup)
                                        {
                                            ComTopic newtopic = new ComTopic();
                                            // Each copy takes a new CmdID from TopicParam instead
                                            // of the template's, and the remaining fields are
                                            // copied one by one.
                                            newtopic.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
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
                                            // The gateway offset is not copied but allocated
                                            // against the whole configuration; it is set after
                                            // ObjFormat, MqttType and MqttNum because
                                            // AboxObjOffParse reads them.
                                            newtopic.ABoxOffset = AboxObjOffParse(newtopic);
                                            // Topics are added one at a time after the device has
                                            // joined its port group, so each allocation runs
                                            // against the configuration as it stands at that
                                            // moment.
                                            newtopic.Parent = Newdevice;
                                            Newdevice.MonitorTopicGroup.Add(newtopic);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here keeps the device and any topics already copied; after
                            // the message the dialog still closes.
                            MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + ex.Message);
                        }
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, so messages thrown below must be readable
                // on their own.
                MsgHint.Show(ex.Message);
            }
        }

        private ComDevice AddNewSerialDevice()
        {
            // Uniqueness is checked against devices on both ports by exact comparison with the
            // trimmed name.
            List<ComDevice> devicelist = AboxInfo21.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice deviceinfo in devicelist)
            {
                if (deviceinfo.DeviceName == tbxDevName.Text.Trim())
                    throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
            }
            // The protocol display name is looked up by the protocol file key; the network fields
            // get fixed default values.
            ComDevice device = new ComDevice()
            {
                DeviceName = tbxDevName.Text.Trim(),
                Protocol = DevComProtocol.Init.ProtocolName[MonitPageObj.ProtocolSelect],
                ProtocolFileName = MonitPageObj.ProtocolSelect,
                DeviceStation = nbxStaionNo.Number.ToString(),
                NetIP = "192.168.1.100",
                NetPort = "502",
                HighAndLow = GetDataSwop(),
            };
            // The serial name and target group follow the chosen port; for any other
            // InterfaceSelect the device joins no group and no tree item is made.
            if (MonitPageObj.InterfaceSelect == DevPort.SerialCom0)
            {
                device.SerialNo = "ttyS0";
                AboxInfo21.Init.TopicParam.Com0DeviceGroup.Add(device);
                MonitPageObj.AddTreeDevItem(device, MonitPageObj.InterfaceSelect);
            }
            if (MonitPageObj.InterfaceSelect == DevPort.SerialCom1)
            {
                device.SerialNo = "ttyS1";
                MonitPageObj.AddTreeDevItem(device, MonitPageObj.InterfaceSelect);
                AboxInfo21.Init.TopicParam.Com1DeviceGroup.Add(device);
            }
            //更新设备标志号
            AboxInfo21.Init.TopicParam.RefushDevFlag();
            // The returned object is the same instance held in the port group, so topics added to
            // it later by BtnOK_Click belong to the configuration.
            return device;
        }

        /// <summary>
        /// 添加话题指令时，设置话题指令的ABoxOffset
        /// </summary>
        private string AboxObjOffParse(ComTopic Newtopic)
        {
            // Every failure inside, including a null ObjFormat, is rethrown with a data-processing
            // prefix.
            try
            {
                List<ComTopic> TotalMonitTopic = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                // With no monitor topics at all, allocation starts at "1000".
                if (TotalMonitTopic.Count > 0)
                {
                    int tempEndAdder = 0;   //当前Topic偏移地址
                    // Formats containing "BIT" in any case are placed in area "M"; all others go
                    // to area "D".
                    if (Newtopic.ObjFormat.ToUpper().Contains("BIT"))
                    {
                        // tempEndAdder starts at 0 and ends as the highest end address used in
                        // area "M".
                        foreach (ComTopic topic in TotalMonitTopic)
                        {
                            if (topic.ABoxObj == "M" && topic.ABoxEndAdder > tempEndAdder)
                            { tempEndAdder = topic.ABoxEndAdder; }
                        }

                        // If no "M" topic ends above 999, the new topic starts at 1000; e.g. a
                        // highest end of 640 gives "1000".
                        if (tempEndAdder <= 999)
                        {
                            return "1000";
                        }
                        else
                        {
                            // A probe topic is placed right after the highest end with the new
                            // topic's MQTT type and count, so its ABoxEndAdder shows where the new
                            // topic would end. E.g. highest end 1500 puts the probe at 1501, and
                            // if it fits, "1501" is returned.
                            ComTopic tempTopic = new ComTopic();
                            tempTopic.ABoxObj = "M";
                            tempTopic.ObjFormat = "Bit";
                            tempTopic.MqttType = Newtopic.MqttType;
                            tempTopic.MqttNum = Newtopic.MqttNum;
                            tempTopic.ABoxOffset = (tempEndAdder + 1).ToString();

                            {
                                if (tempTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)   //ABox地址溢出
                                {
                                    // When appending would pass ABoxMaxAddr, a hole between
                                    // existing topics is searched instead.
                                    List<ComTopic> MTopicGroup = new List<ComTopic>();
                                    ComTopic MTopic1 = new ComTopic();
                                    MTopic1.ABoxObj = "M";
                                    MTopic1.ObjFormat = "Bit";
                                    // The one-bit entry at 999 acts as a lower boundary, so a hole
                                    // starting at 1000 can be found.
                                    MTopic1.ABoxOffset = "999";
                                    MTopic1.MqttType = "BOOL";
                                    MTopic1.MqttNum = "1";
                                    MTopicGroup.Add(MTopic1);

                                    // Only the fields used for address calculation are copied into
                                    // the search list.
                                    foreach (ComTopic topic in TotalMonitTopic)
                                    {
                                        if (topic.ABoxObj == "M")
                                        {
                                            ComTopic temptopic = new ComTopic();
                                            temptopic.ABoxObj = topic.ABoxObj;
                                            temptopic.ObjFormat = topic.ObjFormat;
                                            temptopic.ABoxOffset = topic.ABoxOffset;
                                            temptopic.MqttType = topic.MqttType;
                                            temptopic.MqttNum = topic.MqttNum;
                                            MTopicGroup.Add(temptopic);
                                        }
                                    }
                                    // Sorting uses ComTopic's own comparison, and the gap loop
                                    // depends on the resulting order.
                                    MTopicGroup.Sort();
                                    // Starting from the lowest entry, with i running up to Count -
                                    // 2, the first pair whose gap exceeds tempTopic.NumABox wins.
                                    // E.g. an end of 1010 followed by a start of 1050 gives a gap
                                    // of 40; with NumABox 4 the result is "1011".
                                    for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                    {
                                        int AddderGap = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                        if (AddderGap > tempTopic.NumABox)
                                        {
                                            return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // When no gap is found, this exception is wrapped by the catch
                                    // below and reaches the template-copy catch in BtnOK_Click.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    return (tempEndAdder + 1).ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same search as the bit branch, over area "D".
                        foreach (ComTopic topic in TotalMonitTopic)
                        {
                            if (topic.ABoxObj == "D" && topic.ABoxEndAdder > tempEndAdder)
                            { tempEndAdder = topic.ABoxEndAdder; }
                        }

                        // As with "M", nothing above 999 means the word area starts at "1000".
                        if (tempEndAdder <= 999)
                        {
                            return "1000";
                        }
                        else
                        {
                            ComTopic tempTopic = new ComTopic();
                            tempTopic.ABoxObj = "D";
                            // Unlike the bit probe, this one keeps the new topic's own ObjFormat,
                            // so the format's width affects where the probe ends.
                            tempTopic.ObjFormat = Newtopic.ObjFormat;
                            tempTopic.MqttType = Newtopic.MqttType;
                            tempTopic.MqttNum = Newtopic.MqttNum;
                            tempTopic.ABoxOffset = (tempEndAdder + 1).ToString();

                            {
                                if(tempTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)   //ABox地址溢出
                                {
                                    // The seed entry is a single "Word" INT16U at 999, marking the
                                    // lower boundary for the gap search.
                                    List<ComTopic> MTopicGroup = new List<ComTopic>();
                                    ComTopic MTopic1 = new ComTopic();
                                    MTopic1.ABoxObj = "D";
                                    MTopic1.ObjFormat = "Word";
                                    MTopic1.ABoxOffset = "999";
                                    MTopic1.MqttType = "INT16U";
                                    MTopic1.MqttNum = "1";
                                    MTopicGroup.Add(MTopic1);

                                    foreach (ComTopic topic in TotalMonitTopic)
                                    {
                                        if (topic.ABoxObj == "D")
                                        {
                                            ComTopic temptopic = new ComTopic();
                                            temptopic.ABoxObj = topic.ABoxObj;
                                            temptopic.ObjFormat = topic.ObjFormat;
                                            temptopic.ABoxOffset = topic.ABoxOffset;
                                            temptopic.MqttType = topic.MqttType;
                                            temptopic.MqttNum = topic.MqttNum;
                                            MTopicGroup.Add(temptopic);
                                        }
                                    }
                                    MTopicGroup.Sort();
                                    // Same pairwise walk as the bit branch; the first gap wider
                                    // than NumABox gives the start just past the lower entry's
                                    // end.
                                    for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                    {
                                        int AddderGap = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                        if (AddderGap > tempTopic.NumABox)
                                        {
                                            return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    // Appending fits within ABoxMaxAddr, so the topic goes right
                                    // after the current highest "D" end.
                                    return (tempEndAdder + 1).ToString();
                                }
                            }
                        }
                    }
                }
                else
                {
                    return "1000";
                }
            }
            catch (Exception ex)
            {
                // Only the inner message text is kept in the new exception, with a
                // language-dependent prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
