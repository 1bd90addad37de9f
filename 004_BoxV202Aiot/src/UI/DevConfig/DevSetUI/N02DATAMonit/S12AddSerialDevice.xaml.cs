/*
 * Collects a new serial device's settings in a borderless dialog, validates them on OK, registers
 * a ComDevice in the COM0 or COM1 group of the shared AboxInfo.Init.TopicParam and adds it to the
 * owning page's tree. When a template device is chosen, its monitor topics are copied onto the new
 * device one at a time. Each copy gets an internal address from AboxObjOffParse, which scans every
 * existing monitor topic for the highest address in use in the M (bit) or D (word) area. The
 * owning page is passed to the constructor and must be set before the window loads.
 */
using BasePublicLib;
using BasePublicLib.Data;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using BoxV2_02_Aiot.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// AddSerialDevice.xaml 的交互逻辑
    /// </summary>
    public partial class AddSerialDevice : Window
    {
        /// <summary>
        /// Page that opened the dialog; read for InterfaceSelect and ProtocolSelect, and called
        /// back through AddTreeDevItem when the device is created.
        /// </summary>
        IS02DataMonit MonitPageObj;
        /// <summary>
        /// The XAML holds the Chinese captions, so this only overwrites them with English text when
        /// MLanguage.IsChinese is false.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;
            hlbComName.Content = "ComPort：";
            hlbProtocol.Content = "Protocol：";
            hlbDevName.Content = "Device Name：";
            hlbStaionNo.Content = "Station：";
            lbDevModule.Content = "Template：";
            lbDataSwop.Content = "Data Sequence：";
            chbxByteSwop.Content = "Byte Swop";
            chbxWordSwop.Content = "Word Swop";
            btnCancel.Content = "Cancel";
            btnOK.Content ="OK";
        }
        public AddSerialDevice(IS02DataMonit monitpage)
        {
            // InitializeComponent must come first because LanguangeHint writes to the named
            // controls it creates.
            this.InitializeComponent();
            LanguangeHint();
            MonitPageObj = monitpage;
        }
        /// <summary>
        /// Runs after the constructor, so MonitPageObj is already set; fills the port label, the
        /// protocol text and the template list.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            switch (MonitPageObj.InterfaceSelect)
            {
                case DevPort.SerialCom0: lbComName.Content = "COM0"; break;
                case DevPort.SerialCom1: lbComName.Content = "COM1"; break;
            }
            // The protocol is shown as BrandShow and BusNameShow joined by a hyphen.
            PlcComProtocol protocol = PlcComm.Init. GetPlcComProtocol(MonitPageObj.ProtocolSelect);

            lbProtocol.Text = protocol.BrandShow + "-" + protocol.BusNameShow;

            // Only devices using the same protocol file are offered as templates, taken from both
            // COM groups, so a COM1 device can serve as template for a COM0 device.
            foreach (ComDevice dt in AboxInfo.Init.TopicParam.Com0DeviceGroup)
            {
                if (dt.ProtocolFileName == MonitPageObj.ProtocolSelect)
                {
                    cmbxDevModule.Items.Add(dt.DeviceName);
                }
            }
            foreach (ComDevice dt in AboxInfo.Init.TopicParam.Com1DeviceGroup)
            {
                if (dt.ProtocolFileName == MonitPageObj.ProtocolSelect)
                {
                    cmbxDevModule.Items.Add(dt.DeviceName);
                }
            }
            // A disabled combo box cannot be picked from, so its Text stays empty and BtnOK_Click
            // skips the template copy.
            if (AboxInfo.Init.UserMqtt.ServiceType == "10") //大数据
            {
                cmbxDevModule.IsEnabled = false;//云端模式 禁用模板
            }
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shared handler for the title-bar rectangles, dispatched on the Name of the clicked
            // Rectangle; any other name does nothing.
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin": this.WindowState = WindowState.Minimized; break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin": this.Close(); break;
                default: break;
            }
        }

        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is enforced here; any limit is left to NumberBox.
            nbxStaionNo.Number++;
        }
        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // Decrements only from 1 or more, so this button never moves a non-negative value
            // below zero.
            if (nbxStaionNo.Number >= 1)
            {
                nbxStaionNo.Number--;
            }
        }

        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting Text below raises TextChanged again, but the shortened text is exactly 20
            // characters, so the second call passes and does not loop. This limits characters;
            // BtnOK_Click separately limits bytes.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        } 
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private string GetDataSwop()
        {
            // Base value 1, plus 1 for byte swap and 2 for word swap: neither gives "1", byte only
            // "2", word only "3", both "4".
            int Res = 1;
            if (chbxByteSwop.IsChecked == true) Res = Res + 1;
            if (chbxWordSwop.IsChecked == true) Res = Res + 2;
            return Res.ToString();
        }
 
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation failures only show a hint and return, leaving the dialog open. An
            // exception from AddNewSerialDevice, such as a duplicate name, is shown by the outer
            // catch, and the window also stays open.
            try
            {
                // Checked in this order: allowed characters, then non-empty after trimming, then
                // byte length of the untrimmed text.
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                {
                    MsgHint.Show(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                    return;
                }
                if (tbxDevName.Text.Trim().Length < 1)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                    return;
                }
                // TbxDevName_TextChanged caps the character count at 20, but this measures
                // StringFormat.GetByteLength, so a shorter name can still fail here when
                // GetByteLength counts its characters as more than one byte.
                if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                    return;
                }

               // The device is registered before templates are copied, so a failure during copying
               // leaves it in place with whatever topics were added so far.
               ComDevice device=  AddNewSerialDevice();

                try
                {
                    // Empty Text means no template was chosen, or the box is disabled, and no
                    // topics are copied.
                    if (cmbxDevModule.Text.Length > 0)
                    {
                        List<ComDevice> allshow = AboxInfo.Init.TopicParam.GetTotalDevice();
                        foreach (ComDevice dev in allshow)//监控topic
                        {
                            // The new device is already in the totals, but its name was checked to
                            // be unique, so it cannot match the template name and its own topic
                            // list is not walked while being added to.
                            if (dev.DeviceName == cmbxDevModule.Text && dev.ProtocolFileName == device.ProtocolFileName)
                            {
                                foreach (ComTopic topic in dev.MonitorTopicGroup)
                                {
                                    ComTopic Newtopic = new ComTopic();
                                    // Each copy gets a fresh command id from TopicParam and every
                                    // setting of the template topic except ABoxOffset and Parent,
                                    // which are set next.
                                    Newtopic.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();//组topic
                                    Newtopic.CmdName = topic.CmdName;
                                    Newtopic.CmdType = topic.CmdType;
                                    Newtopic.ObjName = topic.ObjName;
                                    Newtopic.ObjFormat = topic.ObjFormat;
                                    Newtopic.ObjOffset = topic.ObjOffset;
                                    Newtopic.ShowObj = topic.ShowObj;
                                    Newtopic.ABoxObj = topic.ABoxObj;
                                    Newtopic.MqttType = topic.MqttType;
                                    Newtopic.MqttNum = topic.MqttNum;
                                    Newtopic.PublishMode = topic.PublishMode;
                                    Newtopic.Triggermode = topic.Triggermode;
                                    Newtopic.Intervaltime = topic.Intervaltime;
                                    Newtopic.Maxvalue = topic.Maxvalue;
                                    Newtopic.Minvalue = topic.Minvalue;
                                    Newtopic.SizeRelation = topic.SizeRelation;
                                    Newtopic.Note = topic.Note;
                                    Newtopic.IsCache = topic.IsCache;

                                    // The address depends only on the copy's ObjFormat, MqttType
                                    // and MqttNum; an exception here stops the copy loop and is
                                    // reported by the catch below.
                                    Newtopic.ABoxOffset = AboxObjOffParse(Newtopic);
                                    Newtopic.Parent = device;
                                    device.MonitorTopicGroup.Add(Newtopic);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Copy errors are shown but do not prevent the close below, since the device
                    // already exists.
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
        /// Throws on a trimmed name equal to any existing device name (exact, case-sensitive
        /// comparison) before anything is added; otherwise builds, registers and returns the
        /// device.
        /// </summary>
        private ComDevice AddNewSerialDevice()//添加comm设备
        {
            List<ComDevice> alldev = AboxInfo.Init.TopicParam.GetTotalDevice(); ;
            foreach (ComDevice dev in alldev)
            {
                if (dev.DeviceName == tbxDevName.Text.Trim()) throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
            }

            // The protocol name is looked up in DevComProtocol.Init.ProtocolName by
            // ProtocolSelect, the station comes from the number box, and the network fields get
            // fixed defaults.
            ComDevice device = new ComDevice
            {
                DeviceName = tbxDevName.Text.Trim(),
                Protocol = Business.ConfigDoc.DevConfig.DevComProtocol.Init.ProtocolName[MonitPageObj.ProtocolSelect],
                ProtocolFileName = MonitPageObj.ProtocolSelect,
                DeviceStation = nbxStaionNo.Number.ToString(),
                NetIP = "192.168.1.100",
                NetPort = "502",
                HighAndLow = GetDataSwop(),
            };
            // The serial name ttyS0 or ttyS1 follows the selected port, and the device goes both
            // into the matching TopicParam group and into the page's tree.
            if (MonitPageObj.InterfaceSelect == DevPort.SerialCom0)
            {
                device.SerialNo = "ttyS0";
                AboxInfo.Init.TopicParam.Com0DeviceGroup.Add(device); //监控列表写入
                MonitPageObj.AddTreeDevItem(device, MonitPageObj.InterfaceSelect); 
            }
            if (MonitPageObj.InterfaceSelect == DevPort.SerialCom1)
            {
                device.SerialNo = "ttyS1";
              
                MonitPageObj.AddTreeDevItem(device, MonitPageObj.InterfaceSelect);
                AboxInfo.Init.TopicParam.Com1DeviceGroup.Add(device);
            }

            AboxInfo.Init.TopicParam.RefushDevFlag(); //标识监控列表刷新

            return device;
        }

        /// <summary>
        /// 分析对应的abox对象地址 
        /// </summary>
        private string AboxObjOffParse(ComTopic Newtopic)
        {
            // Returns the offset as a string: topics whose ObjFormat contains BIT in any case go
            // into the M area, and all others go into D. In each area the new topic is placed
            // right after the highest end address in use, starting at 1000. Only when that would
            // pass ParamLoad.Init.ABoxMaxAddr does the method look for a gap between existing
            // topics.
            try
            {
                List<ComTopic> alltopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // With no monitor topics anywhere, the first address is 1000 in either area.
                if (alltopic.Count == 0) return "1000";//增加第一起始地址
                               
                if (Newtopic.ObjFormat.ToUpper().Contains("BIT")) //位元操作时布尔量占用起始地址
                {
                    // Highest ABoxEndAdder among M topics; stays 0 when there are none.
                    int LastEndAddr = 0;
                    foreach (ComTopic dtl in alltopic)//监控topic
                    {
                        if (dtl.ABoxObj == "M" && dtl.ABoxEndAdder > LastEndAddr)
                        {
                            LastEndAddr = dtl.ABoxEndAdder;
                        }
                    }
                    // A value of 999 or less means no M topic ends at 1000 or beyond, so the area
                    // starts fresh at 1000.
                    if (LastEndAddr > 999)
                    {
                        // Temporary topic at the next free address with the new topic's type and
                        // count, so its ABoxEndAdder and NumABox can be read without touching real
                        // topics. For example, M topics ending at 1005 give a candidate starting
                        // at 1006.
                        ComTopic ptc = new ComTopic
                        {
                            ABoxObj = "M",
                            ObjFormat = "Bit",
                            MqttType = Newtopic.MqttType, 
                            MqttNum = Newtopic.MqttNum,//创建一个相同的临时对象
                            ABoxOffset = (LastEndAddr + 1).ToString(),
                        };
                        if (ptc.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)//大于则搜索中间是否有空间的topic
                        {
                            List<ComTopic> fullBit = new List<ComTopic>();
                            // Sentinel at 999 marks the lower edge, so the gaps examined lie after
                            // 999.
                            ComTopic fulltc = new ComTopic
                            {
                                ABoxObj = "M",
                                ObjFormat = "Bit",
                                ABoxOffset = "999",
                                MqttType = "BOOL",
                                MqttNum = "1",//每个ABox参数占用m号 1个
                            };
                            fullBit.Add(fulltc);
                            foreach (ComTopic dtl in alltopic)//监控topic
                            {
                                if (dtl.ABoxObj == "M")
                                {
                                    ComTopic cmp = new ComTopic
                                    {
                                        ABoxObj = dtl.ABoxObj,
                                        ObjFormat = dtl.ObjFormat,
                                        ABoxOffset = dtl.ABoxOffset,
                                        MqttType = dtl.MqttType,
                                        MqttNum = dtl.MqttNum, //取得ABox对象
                                    };
                                    fullBit.Add(cmp);
                                }
                            }
                            // Sorting uses ComTopic's own comparison; the gap scan below relies on
                            // it ordering entries by address.
                            fullBit.Sort();
                            for (int ict = 0; ict < fullBit.Count - 1; ict++)
                            {
                                // Gap between one entry's end and the next entry's start. For
                                // example, an end of 1010 and a next start of 1020 give a span of
                                // 10, so a topic needing fewer than 10 addresses gets "1011".
                                int span = fullBit[ict + 1].ABoxStartAdder - fullBit[ict].ABoxEndAdder;
                                if (span > ptc.NumABox) return (fullBit[ict].ABoxEndAdder+ 1).ToString();   
                            }
                            // No gap was found; the catch below adds its prefix to this message.
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                        }
                        else
                        {
                            // The candidate ends within ABoxMaxAddr, so it sits right after the
                            // last used address.
                            return (LastEndAddr + 1).ToString();
                        }
                    }
                    else //小于则为起始地址
                    {
                        return "1000";
                    }
                }
                else //非位元操作时字元占用
                {
                    // Same procedure as the bit branch, but over D topics, with the candidate
                    // using the new topic's own ObjFormat.
                    int LastEndAddr = 0;
                    foreach (ComTopic dtl in alltopic)//监控topic
                    {
                        if (dtl.ABoxObj == "D" && dtl.ABoxEndAdder > LastEndAddr)
                        {
                            LastEndAddr = dtl.ABoxEndAdder;
                        }
                    }
                    if (LastEndAddr > 999)
                    {
                        ComTopic ptc = new ComTopic
                        {
                            ABoxObj = "D",
                            ObjFormat = Newtopic.ObjFormat,
                            MqttType = Newtopic.MqttType, 
                            MqttNum = Newtopic.MqttNum,//创建一个相同的临时对象
                            ABoxOffset = (LastEndAddr + 1).ToString(),
                        };
                        if (ptc.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)//大于则搜索中间是否有空间的topic
                        {
                            List<ComTopic> fullword = new List<ComTopic>();
                            // Word sentinel at 999 occupying one INT16U, mirroring the M sentinel.
                            ComTopic fulltc = new ComTopic
                            {
                                ABoxObj = "D",
                                ObjFormat = "Word",
                                ABoxOffset = "999",
                                MqttType = "INT16U",
                                MqttNum = "1",//每个ABox参数占用m号 1个
                            };
                            fullword.Add(fulltc);
                            foreach (ComTopic dtl in alltopic)//监控topic
                            {
                                if (dtl.ABoxObj == "D")
                                {
                                    ComTopic cmp = new ComTopic
                                    {
                                        ABoxObj = dtl.ABoxObj,
                                        ObjFormat = dtl.ObjFormat,
                                        ABoxOffset = dtl.ABoxOffset,
                                        MqttType = dtl.MqttType,
                                        MqttNum = dtl.MqttNum, //取得ABox对象
                                    };
                                    fullword.Add(cmp);
                                }
                            }
                            fullword.Sort();
                            for (int ict = 0; ict < fullword.Count - 1; ict++)
                            {
                                int span = fullword[ict + 1].ABoxStartAdder - fullword[ict].ABoxEndAdder;
                                if (span > ptc.NumABox) return (fullword[ict].ABoxEndAdder+ 1).ToString();
                            }
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                        }
                        else return (LastEndAddr + 1).ToString();
                    }
                    else //小于则为起始地址
                    {
                        return "1000";
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including running out of space, is rethrown with a
                // data-processing prefix, so the original exception type is lost and callers see
                // only the message.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }


        }
    }
}
