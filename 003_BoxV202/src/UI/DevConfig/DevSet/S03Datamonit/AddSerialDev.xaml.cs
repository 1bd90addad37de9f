/*
 * Adds a serial device on COM0 or COM1 to whichever device document matches the loaded firmware
 * version: OldTopicDoc for the old layout (SoftVersion1 1, SoftVersion2 0), MqttDoc when
 * SoftVersion1 is 2 or above 1000. Window_Loaded reads the port and protocol chosen in
 * S03DataMonit.Winself and fills the template list; BtnOK_Click validates the name, builds the
 * device record, registers it in the document, the device tree and, for MqttDoc, the per-port
 * object list. It then optionally clones every data point of the chosen template device. For each
 * clone, AboxObjOffParse picks a free M (bit) or D (word) start address from the document's
 * TopicList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System.Windows.Controls.Primitives;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
	/// <summary>
	/// AddSerialDev.xaml 的交互逻辑
	/// </summary>
    public partial class AddSerialDev : Window
    {
        // 指示界面语言,并设置按语言提示
        private void LanguangeHint()
        {
            // Switches the static labels and buttons to English unless MLanguage.IsChinese; on
            // Chinese it returns at once because the XAML text is already Chinese.
            if(MLanguage.IsChinese)
            {
                return;
            }

            // lbComName and lbProtocol are left alone here because Window_Loaded fills them with
            // port and protocol values, not fixed text.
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

        /// <summary>
        /// 构造函数
        /// </summary>
        public AddSerialDev()
        {
            // LanguangeHint must run after InitializeComponent, since it writes to named controls
            // that exist only once the XAML has been loaded.
            InitializeComponent();
            LanguangeHint();
        }

        /// <summary>
        /// 初始加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            // InterfaceSelect code 10 shows COM0 and 11 shows COM1; BtnOK_Click uses the same two
            // codes to choose ttyS0 or ttyS1. Any other value leaves the port label empty.
            switch (S03DataMonit.Winself.InterfaceSelect)
            {
                case 10:
                    lbComName.Content = "COM0";
                    break;
                case 11:
                    lbComName.Content = "COM1";
                    break;
            }

            // 显示协议名
            lbProtocol.Text = S03DataMonit.Winself.ProtocolSelect.Substring(2);
            // The shown protocol is ProtocolSelect without its first two characters, so
            // Substring(2) throws if ProtocolSelect is shorter than two. One name is then widened
            // for display only; ProtocolSelect itself is unchanged.
            if (lbProtocol.Text=="MITSUBISHI-FX") lbProtocol.Text = "MITSUBISHI-FX_3U/3G";

            // 旧版MINIbox
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2== 0)
            {
                // The old-version branch of BtnOK_Click never calls GetDataSwop, so the byte and
                // word order controls are hidden because they would have no effect there.
                lbDataSwop.Visibility = Visibility.Hidden;
                chbxByteSwop.Visibility = Visibility.Hidden;
                chbxWordSwop.Visibility = Visibility.Hidden;

                // Offers as templates only devices whose protocol file equals ProtocolSelect, so a
                // template always shares the new device's protocol. BtnOK_Click checks the
                // protocol again per data point.
                foreach (OldTopic addTopic in OldTopicDoc.Init.DeviceList)
                {
                    if (addTopic.NewPrtcolFileName == S03DataMonit.Winself.ProtocolSelect)
                    {
                        cmbxDevModule.Items.Add(addTopic.DeviceName);
                    }

                }
            }

            // 新版MINIbox
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
   
                // Same template filling for the MqttDoc layout, matched on ProtocolFileName.
                foreach (MTopic addTopic in MqttDoc.Init.DeviceList)
                {
                    if (addTopic.ProtocolFileName == S03DataMonit.Winself.ProtocolSelect)
                    {
                        cmbxDevModule.Items.Add(addTopic.DeviceName);
                    }
                }
            }

            // When SoftVersion1 is exactly 1000, template names come from NornedorMqttDoc instead.
            if (GlbObj.Init.SoftVersion1 == 1000)
            {

                foreach (NornedorMTopic addTopic in NornedorMqttDoc.Init.DeviceList)
                {
                    if (addTopic.ProtocolFileName == S03DataMonit.Winself.ProtocolSelect)
                    {
                        cmbxDevModule.Items.Add(addTopic.DeviceName);
                    }
                }
            }
        }

        #region  窗口系列按钮事件
        /// <summary>
        /// Both title-bar rectangles share this handler, and the action is chosen by the sender's
        /// x:Name.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;

            switch (rec.Name)
            {
                case "recMinWin":
                    WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
                    break;
                case "recCloseWin":
                    Close();
                    break;
            }
        }

        #endregion


        /// <summary>
        /// The station number has no upper bound in this dialog; the increment goes straight to the
        /// NumberBox.
        /// </summary>
        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            ++nbxStaionNo.Number;
        }

        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // The decrement runs only at 1 or more, so these buttons never take the station number
            // below 0.
            if(nbxStaionNo.Number>=1)
            {
                --nbxStaionNo.Number;
            }
        }

        /// <summary>
        /// Caps the name at 20 characters as it is typed. Assigning Text raises TextChanged again,
        /// but that second pass sees exactly 20 and does nothing.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(tbxDevName.Text.Length>20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        /// <summary>
        /// Nothing is written to the shared documents before BtnOK_Click passes validation, so
        /// closing here leaves them unchanged.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 返回数据交换方式
        /// </summary>
        /// <returns></returns>
        private String GetDataSwop()
        {
            // Encodes the byte and word order as a number starting at 1, adding 1 for byte swap
            // and 2 for word swap. For example, neither box checked gives "1", byte only "2", word
            // only "3" and both "4". The result is stored in MTopic.HighAndLow.
            Int32 DataSwop = 1;
            if(chbxByteSwop.IsChecked==true)
            {
                DataSwop += 1;
            }
            if(chbxWordSwop.IsChecked== true)
            {
                DataSwop += 2;
            }
            return DataSwop.ToString();
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs in a fixed order: allowed characters, then non-empty after trimming,
            // then length. Each failure shows a message and returns, so the dialog stays open and
            // nothing is added. Any exception reaching the outer catch also keeps the dialog open.
            try
            {
                // 检查名称是否有不允许的符号
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                {
                    MsgHint.Show(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                    return;
                }
                // 设备名称不能为空
                if (tbxDevName.Text.Trim().Length < 1)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                    return;
                }

                // 检查名称是否过长
                if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                {
                    // This is a second limit measured by StringFormat.GetByteLength on the
                    // untrimmed text. It is separate from the 20-character cap in
                    // TbxDevName_TextChanged.
                    MsgHint.Show(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                    return;
                }

                // 旧版MINIbox增加设备
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    // 检查重名
                    foreach (OldTopic item in OldTopicDoc.Init.DeviceList)
                    {
                        // The duplicate test is exact, case-sensitive string equality against the
                        // trimmed name. This also means the new name can never equal a template
                        // device's name.
                        if (item.DeviceName == tbxDevName.Text.Trim())
                        {
                            MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                            return;
                        }
                    }

                    // Stays null if InterfaceSelect is neither 10 nor 11; the template copy below
                    // then skips because of its null test.
                    OldTopic OldAddDev = null;

                    // 所有设备增加的共同操作
                    switch (S03DataMonit.Winself.InterfaceSelect)
                    {
                        case 10:

                            // Protocol is looked up in DevComProtocol.Init.ProtocolName by the
                            // COM0 protocol file, and ProtocolName is converted with
                            // PrtcolFileNameNewToOld. The station number is stored as text.
                            OldAddDev = new OldTopic
                            {
                                DeviceName = tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom0],
                                ProtocolName = OldTopic.PrtcolFileNameNewToOld(S03DataMonit.Winself.ProtocolCom0),
                                DeviceStation = nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS0",
                            };

                            // titemCom0 is passed by ref so AddTreeDevItem adds the device node
                            // under the COM0 branch of the tree in S03DataMonit.
                            S03DataMonit.Winself.AddTreeDevItem(OldAddDev.DeviceName, ref S03DataMonit.Winself.titemCom0);
                            OldTopicDoc.Init.DeviceList.Add(OldAddDev);
                            // RefreshDevSDFlag runs after the new device is in DeviceList and
                            // before the template copy reads LinkFlagSDOffset from it.
                            OldTopicDoc.Init.RefreshDevSDFlag();
                            break;
                        case 11:

                            OldAddDev = new OldTopic
                            {
                                DeviceName = tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom1],
                                ProtocolName = OldTopic.PrtcolFileNameNewToOld(S03DataMonit.Winself.ProtocolCom1),
                                DeviceStation = nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS1",
                            };

                            OldTopicDoc.Init.DeviceList.Add(OldAddDev);
                            S03DataMonit.Winself.AddTreeDevItem(OldAddDev.DeviceName, ref S03DataMonit.Winself.titemCom1);
                            OldTopicDoc.Init.RefreshDevSDFlag();
                            break;
                    }

                    // 是否要拷贝设备模板数据
                    try
                    {
                        // Copies only when a device was created and a template name is selected or
                        // typed in the combo box; an empty combo text adds a device with no data
                        // points.
                        if (OldAddDev != null && cmbxDevModule.Text.Length > 0)
                        {
                            // Copies are appended to the same TopicList that this index loop
                            // walks, and Count is read again on each pass. The appended entries
                            // still get visited, but they carry the new device's name, which the
                            // duplicate check made different from the template's, so the name
                            // filter skips them.
                            for (int i = 0; i < OldTopicDoc.Init.TopicList.Count; i++)
                            {
                                OldTopic item = OldTopicDoc.Init.TopicList[i];
                                if (item.DeviceName != cmbxDevModule.Text) continue;        // 同一个协议，站号并不只一个，防止别的设备指令误添加
                                if (item.NewPrtcolFileName != OldAddDev.NewPrtcolFileName) continue;

                                // Device-level fields come from the new device, and point-level
                                // fields (order, format, object, offset, count) come from the
                                // template point.
                                OldTopic OldTemp = new OldTopic
                                {
                                    DeviceName = OldAddDev.DeviceName,
                                    Protocol = OldAddDev.Protocol,
                                    ProtocolName = OldAddDev.ProtocolName,
                                    DeviceStation = OldAddDev.DeviceStation,
                                    NetIP = OldAddDev.NetIP,
                                    NetPort = OldAddDev.NetPort,
                                    SerialNo = OldAddDev.SerialNo,
                                    LinkFlagSDOffset = OldAddDev.LinkFlagSDOffset,

                                    OrderName = item.OrderName,
                                    DataFormat = item.DataFormat,
                                    ObjName = item.ObjName,
                                    DeviceOffset = item.DeviceOffset,
                                    Num = item.Num,

                                };


                                OldTemp.ReadOnly = item.ReadOnly;
                                OldTemp.ABoxObj = item.ABoxObj;
                                // The address is chosen before OldTemp is added, and each earlier
                                // copy is already in TopicList. This way every copied point gets
                                // its own range after those allocated in the same run.
                                string ObjOff= AboxObjOffParse(OldTemp);
                                    OldTemp.ABoxOffset = ObjOff;

                                // RefreshShowInfo is called only after ABoxOffset is set, so the
                                // display data includes the allocated address.
                                OldTemp.RefreshShowInfo();

                                OldTopicDoc.Init.TopicList.Add(OldTemp);
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // A failure here is reported, but the device itself stays added and the
                        // dialog still closes below. Copies appended before the failure also
                        // remain in TopicList.
                        MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n" ,"Copying device template instruction error: \r\n") +error.Message);
                    }
                }

                // 新版MINIbox 增加设备
                if (GlbObj.Init.SoftVersion1 == 2||GlbObj.Init.SoftVersion1>1000)
                {
                    // Stays null for an InterfaceSelect other than 10 or 11, and the template copy
                    // is then skipped.
                    MTopic newAddMTopic = null;

                    // 所有设备增加的共同操作
                    switch (S03DataMonit.Winself.InterfaceSelect)
                    {
                        // In this layout the duplicate check runs inside each port case, so an
                        // unknown port code skips it along with creation.
                        case 10:
                            // 检查重名
                            foreach (MTopic item in MqttDoc.Init.DeviceList)
                            {
                                if (item.DeviceName == tbxDevName.Text.Trim())
                                {
                                    MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                    return;
                                }
                            }


                            // 新建设备对象
                            newAddMTopic = new MTopic
                            {
                                DeviceName = tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom0],
                                ProtocolFileName = S03DataMonit.Winself.ProtocolCom0,
                                DeviceStation = nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS0",
                                HighAndLow = GetDataSwop(),
                            };

                            // DevObjListCom0 is the per-port object list kept by S03DataMonit,
                            // separate from MqttDoc.Init.DeviceList.
                            S03DataMonit.Winself.DevObjListCom0.Add(newAddMTopic);
                            MqttDoc.Init.DeviceList.Add(newAddMTopic);
                            MqttDoc.Init.ObjectCreateJsonByte();   // ObjectCreateJsonByte 设备对象变化后必须运行

                            // titemCom0 is passed by ref so the new node goes under the COM0
                            // branch of the device tree.
                            S03DataMonit.Winself.AddTreeDevItem(newAddMTopic.DeviceName, ref S03DataMonit.Winself.titemCom0);
                            MqttDoc.Init.RefushDevFlag();
                            break;
                        case 11:

                            // 检查重名
                            foreach (MTopic item in MqttDoc.Init.DeviceList)
                            {
                                if (item.DeviceName == tbxDevName.Text.Trim())
                                {
                                    MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                    return;
                                }
                            }


                            // 新建设备对象
                            newAddMTopic = new MTopic
                            {
                                DeviceName = tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom1],
                                ProtocolFileName = S03DataMonit.Winself.ProtocolCom1,
                                DeviceStation = nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS1",
                                HighAndLow = GetDataSwop(),
                            };

                            // As on COM0, the device goes to DeviceList before ObjectCreateJsonByte
                            // runs; here DevObjListCom1 gets it afterwards.
                            MqttDoc.Init.DeviceList.Add(newAddMTopic);
                            MqttDoc.Init.ObjectCreateJsonByte();   // ObjectCreateJsonByte 设备对象变化后必须运行

                            S03DataMonit.Winself.DevObjListCom1.Add(newAddMTopic);
                            S03DataMonit.Winself.AddTreeDevItem(newAddMTopic.DeviceName, ref S03DataMonit.Winself.titemCom1);
                            MqttDoc.Init.RefushDevFlag();
                            break;
                    }

                    // 是否要拷贝设备模板数据
                    try
                    {
                        // Copying requires a created device and a non-empty template name in the
                        // combo box.
                        if (newAddMTopic != null && cmbxDevModule.Text.Length > 0)
                        {
                            // Copies are appended to the list being walked by index; they carry
                            // the new device's name, so the name filter skips them on later
                            // passes.
                            for (int i = 0; i < MqttDoc.Init.TopicList.Count; i++)
                            {
                                MTopic item = MqttDoc.Init.TopicList[i];
                                if (item.DeviceName != cmbxDevModule.Text) continue;        // 同一个协议，站号并不只一个，防止别的设备指令误添加
                                if (item.ProtocolFileName !=newAddMTopic.ProtocolFileName) continue;

                                // Device-level fields, including LinkFlag and HighAndLow, come
                                // from the new device; point-level and publishing settings come
                                // from the template point.
                                MTopic newTemp = new MTopic
                                {
                                    DeviceName = newAddMTopic.DeviceName,
                                    Protocol = newAddMTopic.Protocol,
                                    ProtocolFileName = newAddMTopic.ProtocolFileName,
                                    DeviceStation = newAddMTopic.DeviceStation,
                                    NetIP = newAddMTopic.NetIP,
                                    NetPort = newAddMTopic.NetPort,
                                    SerialNo = newAddMTopic.SerialNo,
                                    LinkFlag = newAddMTopic.LinkFlag,
                                    HighAndLow = newAddMTopic.HighAndLow,

                                    ObjectName = item.ObjectName,
                                    DataFormat = item.DataFormat,
                                    ObjName = item.ObjName,
                                    DeviceOffset = item.DeviceOffset,
                                    Num = item.Num,
                                    ShowObjName = item.ShowObjName,


                                    CmdType = item.CmdType,
                                    ShowOffset = item.ShowOffset,
                                    ABoxObj = item.ABoxObj,


                                    ObjectType = item.ObjectType,
                                    ObjectLength = item.ObjectLength,
                                    PublishMode = item.PublishMode,
                                    Triggermode = item.Triggermode,
                                    Intervaltime = item.Intervaltime,
                                    Maxvalue = item.Maxvalue,
                                    Minvalue = item.Minvalue,
                                    Numtag = item.Numtag,
                                    Timestamp = item.Timestamp,
                                    Unit = item.Unit,



                                };

                                // The address is chosen before newTemp is added. Later copies
                                // therefore see this one's range and are placed after it.
                                newTemp.ABoxOffset = AboxObjOffParse(newTemp);

                                MqttDoc.Init.TopicList.Add(newTemp);
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + error.Message);
                    }
                }


                // Reached only when every validation passed and no exception escaped, including
                // after a reported template-copy error.
                this.Close();
            }
            catch (Exception error)
            {

                // Shows only the exception message. The dialog stays open, and anything already
                // added before the exception stays in the documents.
                MsgHint.Show(error.Message);
            }           
        }

        /// <summary>
        /// 旧版本Abox分配地址
        /// </summary>
        /// <param name="newOldtopic"></param>
        private string AboxObjOffParse(OldTopic newOldtopic)
        {
            // Picks a start address in OldTopicDoc.Init.TopicList for the point's object area: M
            // for formats containing "BIT" (case-insensitive), D otherwise. Normally it returns
            // one past the highest end address in that area. Below 1000 it returns "1000", and
            // past LoadParam.Init.ABoxMaxAddr it searches for a gap. Any failure is rethrown with
            // an allocation-error prefix.
            try
            {

                // With no points at all, allocation starts at "1000".
                if (OldTopicDoc.Init.TopicList.Count > 0)
                {
                    int MaxObjEadder = 0;

                    // DataFormat must not be null here, because ToUpper is called on it. Failures
                    // like that surface through the catch at the end.
                    if (newOldtopic.DataFormat.ToUpper().Contains("BIT"))
                    {
                        #region 按位分配内存空间
                        #region 寻找M最大空间

                        // Scans every M point for the highest ABoxEndAdder; MaxObjEadder stays 0
                        // if none exists.
                        foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                        {
                            if (item.ABoxObj != "M") continue;
                            if (item.ABoxEndAdder > MaxObjEadder)
                            {
                                MaxObjEadder = item.ABoxEndAdder;
                            }
                        }


                        #endregion

                        #region 按位分配M地址

                        // Addresses below 1000 are never handed out. For example, with no M points
                        // the maximum is 0 and the result is "1000"; with an M point ending at
                        // 1009 the result is "1010".
                        if (MaxObjEadder <= 999)
                        {
                            return "1000";
                        }

                        // temp is a throwaway point at the candidate start with the new point's
                        // count, used only so ABoxEndAdder can report where the new range would
                        // end.
                        OldTopic temp = new OldTopic();
                        temp.ABoxObj = "M";
                        temp.DataFormat = "Bit";
                        temp.Num = newOldtopic.Num;
                        temp.ABoxOffset = (MaxObjEadder + 1).ToString();

                        // If the candidate range runs past ABoxMaxAddr, the area is searched again
                        // from the bottom for a gap large enough.
                        if (temp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            #region 按位分配M内存空间不足需重新查找内存空间
                            List<OldTopic> TempToptics = new List<OldTopic>();
                            // A sentinel point at 999 with count 1 is added so the region just
                            // above 999 is also checked as a gap.
                            TempToptics.Add(new OldTopic
                            {
                                ABoxObj = "M",
                                DataFormat = "Bit",
                                ABoxOffset = "999",
                                Num = "1"
                            });

                            foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    TempToptics.Add(new OldTopic
                                            {
                                                ABoxObj = item.ABoxObj,
                                                DataFormat = item.DataFormat,
                                                ABoxOffset = item.ABoxOffset,
                                                Num = item.Num
                                            });
                                }
                            }

                            // Sorts the copies with the element type's default comparison; the
                            // scan below compares each entry with the next one in that order.
                            TempToptics.Sort();

                            // The gap is the next entry's start minus this entry's end, and it
                            // must be strictly larger than temp.NumABox. For example, with one
                            // entry ending at 1019 and the next starting at 1030 the gap is 11:
                            // NumABox 10 fits and returns "1020", while 11 does not fit.
                            for (int index = 0; index < TempToptics.Count - 1; index++)
                            {
                                int GradSpace = TempToptics[index + 1].ABoxStartAdder - TempToptics[index].ABoxEndAdder;
                                if (GradSpace > temp.NumABox)
                                {
                                    return (TempToptics[index].ABoxEndAdder + 1).ToString();
                                }
                            }

                            // No gap large enough was found. This exception is rewrapped by the
                            // catch below, so the message reaching BtnOK_Click carries both texts.
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            #endregion
                        }
                        // Candidate fits below ABoxMaxAddr: one past the current highest M end
                        // address.
                        return (MaxObjEadder + 1).ToString();

                        #endregion

                        #endregion
                    }
                    else
                    {
                        #region 分配内存空间
                        #region 寻找D最大空间

                        // Same maximum search as the bit branch, but over D points.
                        foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                        {
                            if (item.ABoxObj != "D") continue;
                            if (item.ABoxEndAdder > MaxObjEadder)
                            {
                                MaxObjEadder = item.ABoxEndAdder;
                            }
                        }


                        #endregion

                        #region 分配D地址

                        // As for M, D addresses below 1000 are never returned; with no D points
                        // the result is "1000".
                        if (MaxObjEadder <= 999)
                        {
                            return "1000";
                        }

                        // Unlike the bit branch, temp keeps the point's own DataFormat here, so
                        // ABoxEndAdder is evaluated with the real format and not a fixed Bit.
                        OldTopic temp = new OldTopic();
                        temp.ABoxObj = "D";
                        temp.DataFormat = newOldtopic.DataFormat;
                        temp.Num = newOldtopic.Num;
                        temp.ABoxOffset = (MaxObjEadder + 1).ToString();

                        if (temp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            #region D内存空间不足需重新查找内存空间
                            List<OldTopic> TempToptics = new List<OldTopic>();
                            // Sentinel D entry at 999 with format Word and count 1, so the region
                            // just above 999 can be chosen as a gap.
                            TempToptics.Add(new OldTopic
                            {
                                ABoxObj = "D",
                                DataFormat = "Word",
                                ABoxOffset = "999",
                                Num = "1"
                            });

                            foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    TempToptics.Add(new OldTopic
                                    {
                                        ABoxObj = item.ABoxObj,
                                        DataFormat = item.DataFormat,
                                        ABoxOffset = item.ABoxOffset,
                                        Num = item.Num
                                    });
                                }
                            }

                            // Orders the D copies by the element type's default comparison before
                            // checking for gaps between neighbours.
                            TempToptics.Sort();

                            // Returns the first gap, in sorted order, whose size is strictly
                            // larger than temp.NumABox; the result is the end of the lower entry
                            // plus 1.
                            for (int index = 0; index < TempToptics.Count - 1; index++)
                            {
                                int GradSpace = TempToptics[index + 1].ABoxStartAdder - TempToptics[index].ABoxEndAdder;
                                if (GradSpace > temp.NumABox)
                                {
                                    return (TempToptics[index].ABoxEndAdder + 1).ToString();
                                }
                            }

                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            #endregion
                        }
                        // Candidate fits below ABoxMaxAddr: one past the highest D end address.
                        return (MaxObjEadder + 1).ToString();

                        #endregion

                        #endregion
                    }
                }
                else
                {
                    return "1000";
                }
            }
            catch (Exception error)
            {
                // Wraps any failure, including the space-exhausted exception above, with an
                // allocation-error prefix. BtnOK_Click's template catch then shows it.
                throw new Exception(MLanguage.Switch("分配地址错误：\r\n","Allocation address error: \r\n") + error.Message);
            }

        }


        /// <summary>
        /// 新版本Abox分配地址
        /// </summary>
        /// <param name="Newtopic"></param>
        private string AboxObjOffParse(MTopic Newtopic)
        {
            // Same allocation rules as the OldTopic overload, but over MqttDoc.Init.TopicList: M
            // for formats containing "BIT", D otherwise, a floor of 1000, and a gap search when
            // the candidate runs past LoadParam.Init.ABoxMaxAddr.
            try
            {

                // An empty MqttDoc topic list starts allocation at "1000".
                if (MqttDoc.Init.TopicList.Count > 0)
                {
                    int MaxObjEadder = 0;

                    // The format test is case-insensitive, so "Bit" and "BIT" both select the M
                    // area.
                    if (Newtopic.DataFormat.ToUpper().Contains("BIT"))
                    {
                        #region 按位分配内存空间
                        #region 寻找M最大空间

                        foreach (MTopic item in MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj != "M") continue;
                            if (item.ABoxEndAdder > MaxObjEadder)
                            {
                                MaxObjEadder = item.ABoxEndAdder;
                            }
                        }


                        #endregion

                        #region 按位分配M地址

                        // Below 1000 the answer is always "1000"; for example, an M maximum end of
                        // 1031 instead gives "1032".
                        if (MaxObjEadder <= 999)
                        {
                            return "1000";
                        }

                        MTopic temp = new MTopic();
                        temp.ABoxObj = "M";
                        temp.DataFormat = "Bit";
                        temp.Num = Newtopic.Num;
                    temp.ABoxOffset = (MaxObjEadder + 1).ToString();

                        // Only when the candidate range ends past ABoxMaxAddr are existing M
                        // points scanned for a gap.
                        if (temp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            #region 按位分配M内存空间不足需重新查找内存空间
                            List<MTopic> TempToptics = new List<MTopic>();
                            // The sentinel at 999 with count 1 lets the region just above 999
                            // count as the first gap.
                            TempToptics.Add(new MTopic
                            {
                                ABoxObj = "M",
                                DataFormat = "Bit",
                                ABoxOffset = "999",
                                Num = "1"
                            });

                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    TempToptics.Add(new MTopic
                                    {
                                        ABoxObj = item.ABoxObj,
                                        DataFormat = item.DataFormat,
                                        ABoxOffset = item.ABoxOffset,
                                        Num = item.Num
                                    });
                                }
                            }

                            TempToptics.Sort();

                            // Returns one past the end of the first entry whose distance to the
                            // next start is strictly larger than temp.NumABox.
                            for (int index = 0; index < TempToptics.Count - 1; index++)
                            {
                                int GradSpace = TempToptics[index + 1].ABoxStartAdder - TempToptics[index].ABoxEndAdder;
                                if (GradSpace > temp.NumABox)
                                {
                                    return (TempToptics[index].ABoxEndAdder + 1).ToString();
                                }
                            }

                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            #endregion
                        }
                        return (MaxObjEadder + 1).ToString();

                        #endregion

                        #endregion
                    }
                    else
                    {
                        #region 分配内存空间
                        #region 寻找D最大空间

                        foreach (MTopic item in MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj != "D") continue;
                            if (item.ABoxEndAdder > MaxObjEadder)
                            {
                                MaxObjEadder = item.ABoxEndAdder;
                            }
                        }


                        #endregion

                        #region 分配D地址

                        // With no D point ending above 999, D allocation starts at "1000".
                        if (MaxObjEadder <= 999)
                        {
                            return "1000";
                        }

                        MTopic temp = new MTopic();
                        temp.ABoxObj = "D";
                        temp.DataFormat = Newtopic.DataFormat;
                        temp.Num = Newtopic.Num;
                        temp.ABoxOffset = (MaxObjEadder + 1).ToString();

                        // temp carries the point's real DataFormat, so this end-address test uses
                        // the real format's size.
                        if (temp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            #region D内存空间不足需重新查找内存空间
                            List<MTopic> TempToptics = new List<MTopic>();
                            TempToptics.Add(new MTopic
                            {
                                ABoxObj = "D",
                                DataFormat = "Word",
                                ABoxOffset = "999",
                                Num = "1"
                            });

                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    TempToptics.Add(new MTopic
                                    {
                                        ABoxObj = item.ABoxObj,
                                        DataFormat = item.DataFormat,
                                        ABoxOffset = item.ABoxOffset,
                                        Num = item.Num
                                    });
                                }
                            }

                            TempToptics.Sort();

                            // First gap larger than temp.NumABox in sorted order wins; if none
                            // qualifies, the exception below is thrown.
                            for (int index = 0; index < TempToptics.Count - 1; index++)
                            {
                                int GradSpace = TempToptics[index + 1].ABoxStartAdder - TempToptics[index].ABoxEndAdder;
                                if (GradSpace > temp.NumABox)
                                {
                                    return (TempToptics[index].ABoxEndAdder + 1).ToString();
                                }
                            }

                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            #endregion
                        }
                        return (MaxObjEadder + 1).ToString();

                        #endregion

                        #endregion
                    }
                }
                else
                {
                    return "1000";
                }
            }
            catch (Exception error)
            {
                // Adds the allocation-error prefix to every failure; the template-copy catch in
                // BtnOK_Click reports it.
                throw new Exception(MLanguage.Switch("分配地址错误：\r\n", "Allocation address error: \r\n") + error.Message);
            }

        }


    }
}
