/*
 * Code-behind for a WPF dialog that adds an Ethernet device to one of two in-memory configuration
 * stores, picked by GlbObj.Init.SoftVersion1 and SoftVersion2: OldTopicDoc for version 1.0,
 * MqttDoc for version 2 or above 1000. On load, protocol files of interface type "E" that fit the
 * current version fill the brand list. Choosing a brand refills the model list. Choosing a model
 * loads the default port and lists existing devices of that protocol as copy templates. On OK the
 * inputs are checked, the device is added to the store and to S03DataMonit.Winself's tree, and
 * each data row of the chosen template is cloned under the new device. Each clone gets an M or D
 * address from AboxObjOffParse, which scans the store's TopicList, so clones made earlier in the
 * same pass already count as occupied.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// AddNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class AddNetDev : System.Windows.Window
    {
        public AddNetDev()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the full names of the Ethernet protocol files that passed the filter in InitShow,
        /// and both combo boxes are built from it. It is only appended to, once per Window_Loaded.
        /// </summary>
        List<string> filenames = new List<string>();               //协议文本名称

        /// <summary>
        /// Fills the brand list from the filtered protocol files, then restores the last brand and
        /// model or takes the first of each. Selecting a brand and a model this way triggers the
        /// selection handlers, which load the default port and the template list.
        /// </summary>
        private void InitShow() 
        {
            //初始化品牌型号协议下拉菜单
            foreach (var item in DevComProtocol.ProtocolFiles)
            {
                // A file is kept only if its interface type is "E" and the current VersionInfo
                // lies inside its inclusive MinVersion to MaxVersion range.
                if (item.FileIFType == "E")
                {
                    if (item.MinVersion <= GlbObj.Init.VersionInfo && item.MaxVersion >= GlbObj.Init.VersionInfo)
                    {
                        filenames.Add(item.FileName);             //新增文件到协议文本文件名集合                     
                    }
                }
            }
            //初始化串口协议文本
            if (filenames.Count > 0)
            {
                // Brands are deduplicated by a linear scan of what cmbxBrand already holds, and an
                // empty brand string is never added.
                foreach (var item in filenames)
                {
                    // The piece SplitProtocolName returns for 2 is used as the brand and the piece
                    // for 3 as the model, matching the "E-brand-model" name that
                    // cmbxProtocol_SelectionChanged rebuilds from the two selections.
                    string str = DevComProtocol.SplitProtocolName(item, 2);
                    bool filexit = true;
                    foreach (var item1 in cmbxBrand.Items)
                    {
                        if (str == item1.ToString())
                        {
                            filexit = false; break;
                        }
                    }
                    if (filexit && str.Length > 0)
                    {
                        cmbxBrand.Items.Add(str);                 //初始化设备品牌
                    }
                }
                // A remembered ProtocolSelect of at least two characters restores the last brand
                // and model. Otherwise the first entry of each list is taken.
                if (S03DataMonit.Winself.ProtocolSelect.Length >= 2)
                { 
                    cmbxBrand.SelectedValue = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 2);
                    // The model list must be rebuilt for the new brand before a model is selected,
                    // because RefrushPtolContent clears cmbxProtocol and resets its index.
                    RefrushPtolContent();                         //刷新设备型号与默认参数
                    cmbxProtocol.SelectedValue = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 3);
                }
                else
                {
                    cmbxBrand.SelectedIndex = 0;
                    RefrushPtolContent();                         //刷新设备型号与默认参数
                    cmbxProtocol.SelectedIndex = 0;
                }
                // The byte and word swap controls are hidden for version 1.0, because only the
                // MQTT branch of BtnOK_Click stores their value.
                if (GlbObj.Init.SoftVersion1==1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    lbDataSwop.Visibility = Visibility.Hidden;
                    chbxByteSwop.Visibility = Visibility.Hidden;
                    chbxWordSwop.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// 刷新设备型号
        /// </summary>
        private void RefrushPtolContent()
        {
            // Clearing drops the current model selection, so cmbxProtocol_SelectionChanged can run
            // with nothing selected.
            cmbxProtocol.Items.Clear();                     //清空设备型号 
            //添加设备型号
            foreach (var item in filenames)
            {
                // With no brand selected, no model is added and the list stays empty.
                if (cmbxBrand.SelectedValue != null)
                {
                    // A file is listed only when its brand part equals the selected brand.
                    if (DevComProtocol.SplitProtocolName(item, 2) == cmbxBrand.SelectedValue.ToString())
                    {
                        cmbxProtocol.Items.Add(DevComProtocol.SplitProtocolName(item, 3));  //初始化设备型号
                    }
                }
            }
            // Selecting the first model fires cmbxProtocol_SelectionChanged, which loads that
            // model's default port and template list.
            cmbxProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs after InitShow from Window_Loaded. The XAML already carries the Chinese text, so
        /// only the English branch rewrites the captions.
        /// </summary>
        private void LanguangeHint()
        {
            // In either language the IP box is prefilled with Configdoc.Init.LanIP, and the user
            // edits it from there.
            ipbxDevIP.IPAddress = Configdoc.Init.LanIP;
            if (MLanguage.IsChinese)
            {
               
            }
            else
            {
                lbTitle.Content = "ComPort： Ethernet";//新增设备           
                lbDevPinPai.Content = "Device Brand：";//设备品牌：
                lbXieYi.Content = "Model Protocol：";//型号协议
                lbDevName.Content = "Device Name：";//设备名称
                lbDevModule.Content = "Template：";//复制模板：

                lbDataSwop.Content = "Data Sequence：";//数据顺序调整
                chbxByteSwop.Content = "Byte Swop";//字节交换
                chbxWordSwop.Content = "Word Swop";//字交换

                lbFuJiaXian.Content = "Addition Item";//附加信息
                lbNetPort.Content = "Port：";
                lbZhanHao.Content = "Station：";
                lbHint.Content = "Additional items should be filled in as required";
                btnCancel.Content = "Cancel";//取消
                btnOK.Content = "OK";//确定
            }
        }

        #region 界面响应时间

        /// <summary>
        /// 窗口加载界面
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InitShow must run first, because it fills the combo boxes and picks the defaults.
            // LanguangeHint only relabels controls and sets the IP.
            InitShow();
            LanguangeHint();
        }

        /// <summary>
        /// 左上角小图标点击事件
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            // The x:Name of the clicked rectangle picks the action, and any other name falls
            // through to default and does nothing.
            switch (rec.Name)
            {
                case "recMinWin":WindowState = WindowState.Minimized;break;           //窗口最小时间
                case "recMaxWin":                                                     //窗口最大时间
                    // A second click on the maximize rectangle returns the window to Normal.
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                    }
                    break;
                case "recCloseWin": Close(); break;
                default:break;
            }
        }

        #endregion

        #region 界面修改事件

        /// <summary>
        /// 选择品牌事件
        /// </summary>
        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every brand change, including the ones InitShow makes in code, rebuilds the model
            // list and selects its first entry.
            RefrushPtolContent();
        }

        /// <summary>
        /// 协议下拉框选择改变时间
        /// </summary>
        private void cmbxProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The name is rebuilt as "E-brand-model". If either combo box has no selection,
                // SelectedValue is null and ToString throws. The empty catch below then leaves the
                // port and the template list unchanged.
                string protocolName = ("E" + "-" + cmbxBrand.SelectedValue.ToString() + "-" + cmbxProtocol.SelectedValue.ToString()); //获取协议文本名称
                System.Xml.XmlDocument document = DevComProtocol.GetProtocolXmlObj(protocolName);
                // The default port is read from the /Info/DefaultNetPort node of the protocol XML.
                // A missing node gives null from SelectSingleNode, and that also ends in the empty
                // catch.
                nbxNetPort.Text = document.SelectSingleNode("/Info/DefaultNetPort").InnerXml;           //加载对应参数  
                // The template list is cleared after the port is set, so a failure while loading
                // the XML leaves the previous template list in place.
                cmbxDevModule.Items.Clear();              //清空模块列表选项
                // Templates are existing devices that use exactly the same protocol file. They
                // come from OldTopicDoc for version 1.0 and from MqttDoc for version 2 or above
                // 1000, and these two conditions never hold together.
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    foreach (OldTopic item in OldTopicDoc.Init.DeviceList)
                    {
                        if (item.NewPrtcolFileName == protocolName)
                        {
                            cmbxDevModule.Items.Add(item.DeviceName);     //新增显示模块名称
                        }
                    }
                }
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    foreach (MTopic item in MqttDoc.Init.DeviceList)
                    {
                        if (item.ProtocolFileName == protocolName)
                        {
                            cmbxDevModule.Items.Add(item.DeviceName);     //新增显示模块名称
                        }
                    }
                }
            }
            catch 
            { 
                
            }
        }

        /// <summary>
        /// 设备名称改变事件
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is cut to its first 20 characters. Assigning Text raises TextChanged again,
            // but the length is then 20, so it does not repeat. BtnOK_Click applies its own limit
            // of 20 to StringFormat.GetByteLength.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);            
            }
        }

        /// <summary>
        /// 网口号控件点击事件
        /// </summary>
        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is applied by this button.
            nbxNetPort.Number++;
        }

        /// <summary>
        /// 网口号控件减号点击事件
        /// </summary>
        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            // The port is lowered only from 1 or more, so this button never takes it below 0.
            if (nbxNetPort.Number >= 1) 
            {
                nbxNetPort.Number--;
            }          
        }

        /// <summary>
        /// 设备站号控件点击事件
        /// </summary>
        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            // No upper bound is applied by this button.
            nbxStation.Number++;
        }

        /// <summary>
        /// 设备站号控件减号点击事件
        /// </summary>
        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            // Same floor of 0 as the port decrement button.
            if (nbxStation.Number >= 1) 
            {
                nbxStation.Number--;
            }           
        }

        /// <summary>
        /// 取消点击事件
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Encodes the two check boxes as a code that starts at 1, adds 1 for byte swap and adds 2
        /// for word swap. Neither box gives "1", byte only gives "2", word only gives "3", and both
        /// give "4". Only the MQTT branch stores it, in MTopic.HighAndLow.
        /// </summary>
        private string GetDataSwop() 
        {
            int temp = 1;
            if (chbxByteSwop.IsChecked == true)
            { 
                temp += 1; 
            }
            if (chbxWordSwop.IsChecked == true)
            {
                temp += 2;
            }
            return temp.ToString();
        }
        /// <summary>
        /// 选择OK事件
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in this order, and the first failure shows a message and returns
                // with nothing changed: allowed characters, non-empty, byte length of at most 20,
                // a valid IPv4 address, then a duplicate name in the active store.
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
                else if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                    return;
                }
                if (StringFormat.IsIPV4(ipbxDevIP.IPAddress) == false)
                {
                    MsgHint.Show(MLanguage.Switch("设备IP地址不能为空", "Device IP address cannot be empty"));
                    return;
                }
                // Version 1.0 writes to OldTopicDoc, and the block after it handles version 2 or
                // above 1000. The two conditions are exclusive, so at most one block runs. For any
                // other version, OK neither saves nor closes.
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    // Stored names are trimmed and the typed name is trimmed before comparing, so
                    // names that differ only by surrounding spaces count as duplicates.
                    foreach (OldTopic item in OldTopicDoc.Init.DeviceList)
                    {
                        if (item.DeviceName == tbxDevName.Text.Trim())
                        {
                            MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                            return;
                        }
                    }
                    string protocolName = ("E" + "-" + cmbxBrand.SelectedValue.ToString() + "-" + cmbxProtocol.SelectedValue.ToString()); //获取协议文本名称
                    S03DataMonit.Winself.ProtocolEthernet = protocolName;
                    // Protocol is looked up in DevComProtocol.Init.ProtocolName by the
                    // "E-brand-model" name. Any exception from that lookup or from an unselected
                    // combo box reaches the outer catch before anything is added.
                    OldTopic newdevice = new OldTopic()
                    {
                        DeviceName = tbxDevName.Text.Trim(),
                        Protocol = DevComProtocol.Init.ProtocolName[protocolName],
                        ProtocolName = OldTopic.PrtcolFileNameNewToOld(protocolName),
                        DeviceStation = nbxStation.Number.ToString(),
                        NetIP = ipbxDevIP.IPAddress,
                        NetPort = nbxNetPort.Number.ToString(),
                        SerialNo = "Ethernet",
                    };
                    OldTopicDoc.Init.DeviceList.Add(newdevice);            //新增设备到集合
                    OldTopicDoc.Init.RefreshDevSDFlag();                       //刷新修改状态
                    // The device is now in the store and in the tree. A later failure while
                    // copying the template does not remove it.
                    S03DataMonit.Winself.AddTreeDevItem(newdevice.DeviceName, ref S03DataMonit.Winself.titemNet);      //新增设备到网口以太网集合
                    //加入改station模块的数据列表
                    try
                    {
                        // cmbxDevModule.Text is empty when no template is chosen, and then no rows
                        // are copied.
                        if (cmbxDevModule.Text.Length > 0)
                        {
                            // Count is read on every pass while clones are appended to this same
                            // list. The clones carry the new device's name, which the duplicate
                            // check made different from the template name, so they never match and
                            // the loop ends.
                            for (int i = 0; i < OldTopicDoc.Init.TopicList.Count; i++)
                            {
                                OldTopic item = OldTopicDoc.Init.TopicList[i];
                                // A row is cloned only if it belongs to the template device and
                                // its NewPrtcolFileName equals the new device's.
                                if (item.DeviceName == cmbxDevModule.Text && item.NewPrtcolFileName == newdevice.NewPrtcolFileName)
                                {
                                    // Connection fields come from the new device and data-point
                                    // fields come from the template row. DataFormat and Num must
                                    // be set before AboxObjOffParse runs, because it reads them.
                                    OldTopic Newitem = new OldTopic()
                                    {
                                        DeviceName = newdevice.DeviceName,
                                        Protocol = newdevice.Protocol,
                                        ProtocolName = newdevice.ProtocolName,
                                        DeviceStation = newdevice.DeviceStation,
                                        NetIP = newdevice.NetIP,
                                        NetPort = newdevice.NetPort,
                                        SerialNo = newdevice.SerialNo,
                                        LinkFlagSDOffset = newdevice.LinkFlagSDOffset,

                                        OrderName = item.OrderName,
                                        DataFormat = item.DataFormat,
                                        ObjName = item.ObjName,
                                        DeviceOffset = item.DeviceOffset,
                                        Num = item.Num,
                                    };
                                    Newitem.ReadOnly = item.ReadOnly;
                                    Newitem.ABoxObj = item.ABoxObj;
                                    // The address is chosen against the current TopicList, which
                                    // already holds the clones added earlier in this loop. Each
                                    // clone is therefore placed after, or between, the earlier
                                    // ones.
                                    string ABoxOffStr = AboxObjOffParse(Newitem);
                                    Newitem.ABoxOffset = ABoxOffStr;
                                    Newitem.RefreshShowInfo();
                                    OldTopicDoc.Init.TopicList.Add(Newitem);       //添加数据到Topic集合            
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure, the rows cloned so far stay in TopicList, the message is
                        // shown, and the window still closes below.
                        MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + ex.Message);
                    }
                    Close();
                }
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    foreach (MTopic item in MqttDoc.Init.DeviceList)
                    {
                        if (item.DeviceName == tbxDevName.Text.Trim())
                        {
                            MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                            return;
                        }
                    }
                    string protocolName = ("E" + "-" + cmbxBrand.SelectedValue.ToString() + "-" + cmbxProtocol.SelectedValue.ToString()); //获取协议文本名称
                    S03DataMonit.Winself.ProtocolEthernet = protocolName;
                    // Unlike the 1.0 branch, the protocol file name is stored as it is, and
                    // HighAndLow carries the swap code from GetDataSwop.
                    MTopic newDev = new MTopic()
                    {
                        DeviceName = tbxDevName.Text.Trim(),
                        Protocol = DevComProtocol.Init.ProtocolName[protocolName],
                        ProtocolFileName = protocolName,
                        DeviceStation = nbxStation.Number.ToString(),
                        NetIP = ipbxDevIP.IPAddress,
                        NetPort = nbxNetPort.Number.ToString(),
                        SerialNo = "Ethernet",
                        HighAndLow= GetDataSwop()
                    };
                    MqttDoc.Init.DeviceList.Add(newDev);                               //新增设备到集合
                    // Runs right after the device is added and before the template rows below are
                    // appended.
                    MqttDoc.Init.ObjectCreateJsonByte();                               //生成Boxconfigdata.Json数据
                    // The device is also appended to Winself.DevObjListNet, a step the 1.0 branch
                    // does not take.
                    S03DataMonit.Winself.DevObjListNet.Add(newDev);                    //新设备加入
                    S03DataMonit.Winself.AddTreeDevItem(newDev.DeviceName, ref S03DataMonit.Winself.titemNet);    //新增设备到网口以太网集合
                    MqttDoc.Init.RefushDevFlag();                                      //刷新设备修改为是
                    //加入改station模块的数据列表
                    try
                    {
                        if (cmbxDevModule.Text.Length > 0)
                        {                           
                            // Same growing-list loop as in the 1.0 branch. Clones carry the new
                            // name and are never matched again.
                            for (int i = 0; i < MqttDoc.Init.TopicList.Count; i++)
                            {
                                MTopic item = MqttDoc.Init.TopicList[i];
                                if (item.DeviceName == cmbxDevModule.Text && item.ProtocolFileName == newDev.ProtocolFileName)
                                {
                                    // Fields are copied one by one. DataFormat and Num are
                                    // assigned before AboxObjOffParse reads them to size and place
                                    // the new block.
                                    MTopic NewitemT = new MTopic();

                                    NewitemT.DeviceName = newDev.DeviceName;
                                    NewitemT.Protocol = newDev.Protocol;
                                    NewitemT.ProtocolFileName = newDev.ProtocolFileName;
                                    NewitemT.DeviceStation = newDev.DeviceStation;
                                    NewitemT.NetIP = newDev.NetIP;
                                    NewitemT.NetPort = newDev.NetPort;
                                    NewitemT.SerialNo = newDev.SerialNo;
                                    NewitemT.LinkFlag = newDev.LinkFlag;
                                    NewitemT.HighAndLow= newDev.HighAndLow;

                                    NewitemT.ObjectName = item.ObjectName;
                                    NewitemT.DataFormat = item.DataFormat;
                                    NewitemT.ObjName = item.ObjName;
                                    NewitemT.DeviceOffset = item.DeviceOffset;
                                    NewitemT.Num = item.Num;
                                    NewitemT.ShowObjName = item.ShowObjName;
                                    NewitemT.CmdType = item.CmdType;
                                    NewitemT.ShowOffset = item.ShowOffset;
                                    NewitemT.ABoxObj = item.ABoxObj;
                                    // The M or D range is chosen by whether DataFormat contains
                                    // "BIT", not by the ABoxObj value copied just above.
                                    NewitemT.ABoxOffset = AboxObjOffParse(NewitemT);
                                    NewitemT.ObjectType = item.ObjectType;
                                    NewitemT.ObjectLength = item.ObjectLength;
                                    NewitemT.PublishMode = item.PublishMode;
                                    NewitemT.Triggermode = item.Triggermode;
                                    NewitemT.Intervaltime = item.Intervaltime;
                                    NewitemT.Maxvalue = item.Maxvalue;
                                    NewitemT.Minvalue = item.Minvalue;
                                    NewitemT.Numtag = item.Numtag;
                                    NewitemT.Timestamp = item.Timestamp;
                                    NewitemT.Unit = item.Unit;

                                    MqttDoc.Init.TopicList.Add(NewitemT);          //添加数据到Topic集合            
                                }
                            }                         
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(MLanguage.Switch("复制设备模板指令出错：\r\n", "Copying device template instruction error: \r\n") + ex.Message);
                    }
                    // The window closes even after a copy error, as in the 1.0 branch.
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Failures that happen before the device is added, such as a failed protocol
                // lookup, end here, and the window stays open.
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 功能函数
        /// <summary>
        /// 分配abox对象地址
        /// </summary>
        private string AboxObjOffParse(OldTopic newOldtopic)
        {
            // Returns the ABoxOffset text for a new OldTopic row. It normally appends right after
            // the highest used M address for bit formats, or the highest used D address otherwise.
            // If that would pass LoadParam.Init.ABoxMaxAddr, it searches for a large enough gap,
            // and it throws if none exists.
            try
            {
                // An empty TopicList skips the scan and returns the first address, "1000".
                if (OldTopicDoc.Init.TopicList.Count > 0)
                { 
                    // endAddr becomes the highest ABoxEndAdder among M entries when the new row's
                    // DataFormat contains "BIT" in any letter case, and among D entries otherwise.
                    // With no entry of that kind it stays 0.
                    int endAddr = 0;
                    foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                    {
                        if (newOldtopic.DataFormat.ToUpper().Contains("BIT"))
                        {
                            if (item.ABoxObj == "M" && item.ABoxEndAdder > endAddr)
                            {
                                endAddr = item.ABoxEndAdder;
                            }
                        }
                        else
                        {
                            if (item.ABoxObj == "D" && item.ABoxEndAdder > endAddr)
                            {
                                endAddr = item.ABoxEndAdder;
                            }
                        }
                    }
                    // An end of 999 or less, including the 0 left when no entry of that kind
                    // exists, returns "1000". For example, M entries ending at 1015 and 1031 give
                    // an endAddr of 1031 and a candidate of 1032.
                    if (endAddr > 999)
                    {
                        if (newOldtopic.DataFormat.ToUpper().Contains("BIT"))
                        {
                            int mAddr = endAddr + 1;
                            // This scratch item, with the candidate offset and the new row's Num,
                            // is built only to read its ABoxEndAdder, so the end of the new block
                            // can be compared with ABoxMaxAddr.
                            OldTopic newitem = new OldTopic();
                            newitem.ABoxObj = "M";
                            newitem.DataFormat = "Bit";
                            newitem.Num = newOldtopic.Num;
                            newitem.ABoxOffset = mAddr.ToString();
                            // The gap search below runs only when appending would pass
                            // ABoxMaxAddr. Otherwise the candidate is returned.
                            if (newitem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                //1约束地址范围
                                List<OldTopic> glist = new List<OldTopic>();
                                // A fixed M entry at offset 999 with Num 1 is placed in the list,
                                // so the space below the lowest real M entry is examined too.
                                OldTopic templelist = new OldTopic();
                                templelist.ABoxObj = "M";
                                templelist.DataFormat = "Bit";
                                templelist.ABoxOffset = "999";
                                templelist.Num = "1";
                                glist.Add(templelist);
                                //2排序列表
                                foreach (OldTopic data in OldTopicDoc.Init.TopicList)           //2.1提取M对象指令
                                {
                                    if (data.ABoxObj == "M")
                                    {
                                        OldTopic templetDat = new OldTopic();
                                        templetDat.ABoxObj = data.ABoxObj;
                                        templetDat.DataFormat = data.DataFormat;
                                        templetDat.ABoxOffset = data.ABoxOffset;
                                        templetDat.Num = data.Num;
                                        glist.Add(templetDat);
                                    }
                                }
                                glist.Sort();                                                   //2.2M排序
                                //3遍历列表寻找可用空间地址，若没有则抛出异常
                                for (int j = 0; j < glist.Count - 1; j++)                       //l3.1从头开始分配
                                {
                                    //3.1判断下一个地址和当前地址之间的差值
                                    int empty = glist[j + 1].ABoxStartAdder - glist[j].ABoxEndAdder;
                                    // empty is the distance from one entry's end to the next
                                    // entry's start, and a gap is taken only when it is strictly
                                    // larger than NumABox. The address returned is the one right
                                    // after the earlier entry. For example, an end of 1010 and a
                                    // next start of 1020 give 10, so if NumABox were 4 the result
                                    // is "1011".
                                    if (empty > newitem.NumABox)                                //记录当前空间可用
                                    {
                                        return (glist[j].ABoxEndAdder + 1).ToString();          //l3.1.2 可用，返回地址
                                    }
                                }
                                // Reached when no gap qualifies. The catch at the end of the
                                // method rewraps this message.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return mAddr.ToString();
                        }
                        else
                        {
                            // The word path mirrors the bit path over D entries. Its scratch item
                            // keeps the new row's DataFormat, where the bit path forces "Bit".
                            int dAddr = endAddr + 1;
                            OldTopic newtopicitem = new OldTopic();
                            newtopicitem.ABoxObj = "D";
                            newtopicitem.DataFormat = newOldtopic.DataFormat;
                            newtopicitem.Num = newOldtopic.Num;
                            newtopicitem.ABoxOffset = dAddr.ToString();
                            if (newtopicitem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                //1约束地址范围
                                List<OldTopic> alist = new List<OldTopic>();
                                // Here the fixed entry is a D Word at offset 999 with Num 1,
                                // giving the same lower bound as in the bit path.
                                OldTopic templelist = new OldTopic();
                                templelist.ABoxObj = "D";
                                templelist.DataFormat = "Word";
                                templelist.ABoxOffset = "999";
                                templelist.Num = "1";
                                alist.Add(templelist);
                                //2排序列表
                                foreach (OldTopic data in OldTopicDoc.Init.TopicList)           //2.1提取D对象指令
                                {
                                    if (data.ABoxObj == "D")
                                    {
                                        OldTopic templetDat = new OldTopic();
                                        templetDat.ABoxObj = data.ABoxObj;
                                        templetDat.DataFormat = data.DataFormat;
                                        templetDat.ABoxOffset = data.ABoxOffset;
                                        templetDat.Num = data.Num;
                                        alist.Add(templetDat);
                                    }
                                }
                                alist.Sort();                                                   //2.2D排序
                                //3遍历列表寻找可用空间地址，若没有则抛出异常
                                for (int j = 0; j < alist.Count - 1; j++)                       //l3.1从头开始分配
                                {
                                    //3.1判断下一个地址和当前地址之间的差值
                                    int empty = alist[j + 1].ABoxStartAdder - alist[j].ABoxEndAdder;
                                    // Same strict comparison as in the bit path: the gap must
                                    // exceed NumABox, and the address after the earlier entry is
                                    // returned.
                                    if (empty > newtopicitem.NumABox)                           //记录当前空间可用
                                    {
                                        return (alist[j].ABoxEndAdder + 1).ToString();          //l3.1.2 可用，返回地址
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return dAddr.ToString();
                        }
                    }
                    else
                    {
                        return "1000";
                    }
                }
                return "1000";
            }
            catch(Exception ex)
            {
                // Every failure, including the insufficient-space one, is rethrown with an
                // address-error prefix. BtnOK_Click then shows it behind its own template-copy
                // prefix.
                throw new Exception(MLanguage.Switch("分配地址错误：\r\n", "Allocation address error: \r\n")+ex.Message);
            }
        }
        /// <summary>
        /// 分配abox对象地址
        /// </summary>
        private string AboxObjOffParse(MTopic Newtopic)
        {
            // Same allocation as the OldTopic overload, but it scans MqttDoc.Init.TopicList and
            // sorts MTopic copies. Addresses are computed per store, so entries in OldTopicDoc do
            // not affect the result.
            try
            {
                // An empty MQTT TopicList returns "1000" without scanning.
                if (MqttDoc.Init.TopicList.Count > 0)
                {
                    int endAddr = 0;
                    foreach (MTopic item in MqttDoc.Init.TopicList)
                    {
                        if (Newtopic.DataFormat.ToUpper().Contains("BIT"))
                        {
                            if (item.ABoxObj == "M" && item.ABoxEndAdder > endAddr)
                            {
                                endAddr = item.ABoxEndAdder;
                            }
                        }
                        else
                        {
                            if (item.ABoxObj == "D" && item.ABoxEndAdder > endAddr)
                            {
                                endAddr = item.ABoxEndAdder;
                            }
                        }
                    }
                    // For example, D entries ending at 1200 give "1201" when the block fits under
                    // ABoxMaxAddr. No D entries, or all of them ending at or below 999, give
                    // "1000".
                    if (endAddr > 999)
                    {
                        if (Newtopic.DataFormat.ToUpper().Contains("BIT"))
                        {
                            int mAddr = endAddr + 1;
                            MTopic newitem = new MTopic();
                            newitem.ABoxObj = "M";
                            newitem.DataFormat = "Bit";
                            newitem.Num = Newtopic.Num;
                            newitem.ABoxOffset = mAddr.ToString();
                            // As in the other overload, the gap search runs only when the appended
                            // block would pass LoadParam.Init.ABoxMaxAddr.
                            if (newitem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                //1约束地址范围
                                List<MTopic> glist = new List<MTopic>();
                                // The fixed M entry at offset 999 lets the space below the lowest
                                // real M entry be found.
                                MTopic templelist = new MTopic();
                                templelist.ABoxObj = "M";
                                templelist.DataFormat = "Bit";
                                templelist.ABoxOffset = "999";
                                templelist.Num = "1";
                                glist.Add(templelist);
                                //2排序列表
                                foreach (MTopic data in MqttDoc.Init.TopicList)           //2.1提取M对象指令
                                {
                                    if (data.ABoxObj == "M")
                                    {
                                        MTopic templetDat = new MTopic();
                                        templetDat.ABoxObj = data.ABoxObj;
                                        templetDat.DataFormat = data.DataFormat;
                                        templetDat.ABoxOffset = data.ABoxOffset;
                                        templetDat.Num = data.Num;
                                        glist.Add(templetDat);
                                    }
                                }
                                glist.Sort();                                                   //2.2M排序
                                //3遍历列表寻找可用空间地址，若没有则抛出异常
                                for (int j = 0; j < glist.Count - 1; j++)                       //l3.1从头开始分配
                                {
                                    //3.1判断下一个地址和当前地址之间的差值
                                    int empty = glist[j + 1].ABoxStartAdder - glist[j].ABoxEndAdder;
                                    // The gap must be strictly larger than NumABox, and the
                                    // address right after the earlier entry's end is returned.
                                    if (empty > newitem.NumABox)                                //记录当前空间可用
                                    {
                                        return (glist[j].ABoxEndAdder + 1).ToString();          //l3.1.2 可用，返回地址
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return mAddr.ToString();
                        }
                        else
                        {
                            int dAddr = endAddr + 1;
                            MTopic newtopicitem = new MTopic();
                            newtopicitem.ABoxObj = "D";
                            newtopicitem.DataFormat = Newtopic.DataFormat;
                            newtopicitem.Num = Newtopic.Num;
                            newtopicitem.ABoxOffset = dAddr.ToString();
                            // The D block is checked against the same ABoxMaxAddr limit as M
                            // blocks.
                            if (newtopicitem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                //1约束地址范围
                                List<MTopic> alist = new List<MTopic>();
                                MTopic templelist = new MTopic();
                                // The fixed D Word entry at offset 999 gives the same lower bound
                                // for the D search.
                                templelist.ABoxObj = "D";
                                templelist.DataFormat = "Word";
                                templelist.ABoxOffset = "999";
                                templelist.Num = "1";
                                alist.Add(templelist);
                                //2排序列表
                                foreach (MTopic data in MqttDoc.Init.TopicList)           //2.1提取D对象指令
                                {
                                    if (data.ABoxObj == "D")
                                    {
                                        MTopic templetDat = new MTopic();
                                        templetDat.ABoxObj = data.ABoxObj;
                                        templetDat.DataFormat = data.DataFormat;
                                        templetDat.ABoxOffset = data.ABoxOffset;
                                        templetDat.Num = data.Num;
                                        alist.Add(templetDat);
                                    }
                                }
                                alist.Sort();                                                   //2.2D排序
                                //3遍历列表寻找可用空间地址，若没有则抛出异常
                                for (int j = 0; j < alist.Count - 1; j++)                       //l3.1从头开始分配
                                {
                                    //3.1判断下一个地址和当前地址之间的差值
                                    int empty = alist[j + 1].ABoxStartAdder - alist[j].ABoxEndAdder;
                                    // The same strict gap rule as the M path, applied to the
                                    // sorted D copies.
                                    if (empty > newtopicitem.NumABox)                           //记录当前空间可用
                                    {
                                        return (alist[j].ABoxEndAdder + 1).ToString();          //l3.1.2 可用，返回地址
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return dAddr.ToString();
                        }
                    }
                    else
                    {
                        return "1000";
                    }
                }
                return "1000";
            }
            catch (Exception ex)
            {
                // Rewraps any failure with the address-error prefix before it reaches
                // BtnOK_Click's template-copy handler.
                throw new Exception(MLanguage.Switch("分配地址错误：\r\n", "Allocation address error: \r\n") + ex.Message);
            }
        }

        #endregion
    }
}
