/*
 * Edits one data-monitoring command, a NornedorMTopic, either as a new entry appended to
 * NornedorMqttDoc.Init.TopicList or by changing an existing entry in place. Each time the page
 * becomes visible it loads the device's protocol XML and fills the data-format list. Each change
 * of selection cascades: the format choice fills the data-object and data-type lists and reads the
 * format's attributes, and the object choice reads that object's base, start value, access and
 * value range into the shared OrderPrtol. Typing and focus loss on the address box are checked
 * against those values. OK validates the name, address and count, then builds the device offset,
 * the display text and a free local memory slot (M for bit data, D for word data) before it saves,
 * refreshes the monitoring page and closes the window.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BoxV2_02.Business.ConfigDoc;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Xml;
using static BoxV2_02.Business.ConfigDoc.NornedorMqttDoc;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorCmdsetPage.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorCmdsetPage : Page
    {
        /// <summary>
        /// The topic the page works from: in add mode its connection fields (device, protocol,
        /// station, IP, port, serial number) are copied into the new command; in edit mode this
        /// same object is changed in place and also stands for the command's old values.
        /// </summary>
        NornedorMTopic ComDevObj = new NornedorMTopic();  //PLC通讯设备对象
        /// <summary>
        /// Protocol description loaded from ComDevObj.ProtocolFileName on each show; the refresh
        /// methods query its /Info/DataFormat element.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();                 //协议XML文档对象
        /// <summary>
        /// Holds the data-format node last matched by DataObjNameRefresh.
        /// </summary>
        XmlNode DataObjNameNode;                                        //数据格式节点
        /// <summary>
        /// Chooses between the add path and the edit path in the visibility handler, in
        /// AboxObjOffParse and in the OK handler.
        /// </summary>
        bool IsModify = false;
        /// <summary>
        /// Shared store of protocol attributes: DataObjNameRefresh sets the format-level values
        /// (increment, decimal count, per-command limit), DevStartAddreRefresh sets the
        /// object-level values (base, start value, read-only flag, mapped name, min/max), and
        /// validation, offset parsing and saving all read them, so both refreshes must have run
        /// before OK.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();  //通讯协议节点

        /// <summary>
        /// Add mode: IsModify stays false, so OK appends a new topic built from mTopic's connection
        /// fields.
        /// </summary>
        public NornedorCmdsetPage(NornedorMTopic mTopic)
        {
            InitializeComponent();
            ComDevObj = mTopic;
        }

        /// <summary>
        /// Edit mode: only the overload matters, since IsModify is set to true whatever value
        /// IsChange has; mTopic is the entry that will be changed.
        /// </summary>
        public NornedorCmdsetPage(NornedorMTopic mTopic, bool IsChange)
        {
            InitializeComponent();
            this.IsModify = true;
            ComDevObj = mTopic;
        }

        #region 页面事件函数
        /// <summary>
        /// Runs on every change of visibility but acts only when the page becomes visible, and then
        /// loads the protocol and fills the controls for the current mode.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                int AboxMaxOff = LoadParam.Init.ABoxMaxAddr;                          //Abox对象最大偏移量
                if (this.IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    NewAddInitShow();
                }
            }
        }

        /// <summary>
        /// Greys out a disabled text box and clears its text, so a disabled field never carries a
        /// stale value; enabling it restores a transparent background and a black border.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox nowtxtbx = sender as TextBox;
                if (nowtxtbx.IsEnabled)
                {
                    nowtxtbx.Background = Brushes.Transparent;
                    nowtxtbx.BorderBrush = Brushes.Black;
                }
                else
                {
                    // Fixed ARGB hex colours give the disabled look: a light grey background and a
                    // mid-grey border.
                    nowtxtbx.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    nowtxtbx.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    nowtxtbx.Text = "";
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Changing the format rebuilds the object and type lists and rereads the format's
        /// attributes into OrderPrtol.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataObjNameRefresh();
        }

        /// <summary>
        /// Changing the object rereads that object's address attributes and rebuilds the
        /// decimal-place choices.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }

        /// <summary>
        /// On leaving the box, an address outside the protocol range is replaced by the protocol
        /// start value.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckDevOffInt();
        }

        /// <summary>
        /// Setting Handled to true discards the typed text, so characters that are not digits of
        /// the current base never reach the box.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = CheckDevOffInput(e.Text);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 新增窗口显示设置
        /// </summary>
        private void NewAddInitShow()
        {
            // Errors while loading or parsing the protocol are shown in a message box and leave
            // the lists as far as they got.
            try
            {
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // More than one child node at document level is taken to mean the protocol file
                // holds content (for example a declaration plus the root element).
                if (XmlProtocolObj.ChildNodes.Count > 1)                                                 //通讯协议不为空
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");  //数据格式节点
                    foreach (XmlNode nowNode in DataFormatNode)
                    {
                        try
                        {
                            // Only WORD, DWORD and BIT format nodes are offered, matched without
                            // regard to case, and they are listed with the name as spelled in the
                            // file.
                            if (nowNode.Name.ToUpper() == "WORD" || nowNode.Name.ToUpper() == "DWORD" || nowNode.Name.ToUpper() == "BIT")
                            {
                                this.cmbxDataFormat.Items.Add(nowNode.Name);
                            }
                        }
                        catch { }
                    }
                    // Setting the index raises SelectionChanged at once, which runs
                    // DataObjNameRefresh and that in turn selects the first object, so the whole
                    // chain of lists is filled before the page is shown.
                    this.cmbxDataFormat.SelectedIndex = 0;                                               //自动刷新第一个数据对象
                    this.cmbxDataObjName.SelectedIndex = 0;                                              //自动刷新第一个数据对象
                }
            }
            catch (Exception t)
            {
                MessageBox.Show(t.Message);
            }
        }

        /// <summary>
        /// 编辑窗口显示设置
        /// </summary>
        private void ModifyInitShow()
        {
            // The current name is shown as is; OrdNameCheck later accepts it unchanged without the
            // duplicate search.
            this.tbxOrdName.Text = ComDevObj.ObjectName;
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            // Unlike the add path, this has no surrounding try block, so an exception here is not
            // turned into a message box by this method.
            if (XmlProtocolObj.ChildNodes.Count > 1)                                                 //通讯协议不为空
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");        //数据格式节点
                foreach (XmlNode nowNode in DataFormatNode)
                {
                    try
                    {
                        if (nowNode.Name.ToUpper() == "WORD" || nowNode.Name.ToUpper() == "DWORD" || nowNode.Name.ToUpper() == "BIT")
                        {
                            this.cmbxDataFormat.Items.Add(nowNode.Name);
                        }
                    }
                    catch { }
                }
                // Order matters: setting the format text selects the matching item and so fills
                // the object list, and only after that can the object name be selected, which in
                // turn fills the decimal-place list that is set next.
                this.cmbxDataFormat.Text = ComDevObj.DataFormat;
                this.cmbxDataObjName.Text = ComDevObj.ShowObjName;
                // A stored display offset such as "12.3" is split at the dot into the integer part
                // "12" for the text box and the decimal part "3" for the combo box; with no dot
                // the whole string goes into the text box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    this.tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    this.cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    this.tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                // Stored type codes map back to the labels single word, double word and float; any
                // other code leaves the type selected by the refresh.
                switch (ComDevObj.ObjectType)
                {
                    case "1":
                        cmbxDataType.Text = "单字";
                        break;
                    case "2":
                        cmbxDataType.Text = "双字";
                        break;
                    case "3":
                        cmbxDataType.Text = "浮点";
                        break;
                }
                // The coefficient is stored as index plus one, so a stored 4 selects index 3, the
                // "1" item.
                this.cmbxDataMultiple.SelectedIndex = ComDevObj.ShuJuXiShu - 1;
                // The decimal-place value is the index itself, since the items are 0 to 4 in
                // order.
                this.cmbxXiaoShuWei.SelectedIndex = ComDevObj.XiaoShuWei;
                this.tbxReMark.Text = ComDevObj.ReMark;
            }
        }

        /// <summary>
        /// 数据格式类型选择后数据格式刷新
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Both dependent lists are cleared first so items from the previous format never mix
            // with the new ones.
            cmbxDataObjName.Items.Clear();
            cmbxDataType.Items.Clear();
            // Bit data allows only the single-word type and a coefficient of 1 (index 3), and both
            // boxes are locked so the engineer cannot change them.
            if(cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
            {
                cmbxDataType.Items.Add("单字");
                cmbxDataType.IsEnabled = false;
                cmbxDataMultiple.IsEnabled = false;
                cmbxDataMultiple.SelectedIndex = 3;
            }
            else
            {
                cmbxDataType.IsEnabled = true;
                cmbxDataMultiple.IsEnabled = true;
                // WORD offers single word, double word and float; DWORD offers only double word
                // and float. GetObjNum relies on exactly these pairs.
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "WORD")
                {
                    cmbxDataType.Items.Add("单字");
                    cmbxDataType.Items.Add("双字");
                    cmbxDataType.Items.Add("浮点");
                }
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                {
                    cmbxDataType.Items.Add("双字");
                    cmbxDataType.Items.Add("浮点");
                }
            }
            // Selecting the first type makes sure a type is always chosen after each format
            // change.
            cmbxDataType.SelectedIndex = 0;
            if (XmlProtocolObj != null)        //如果协议不为空
            {
                //指令属性初始化，在内存中创建设备对象的副本便于修改
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");        //数据格式节点
                // The chosen format name is kept in OrderPrtol alongside the attributes read
                // below.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();            //选择后的数据格式
                foreach (XmlNode nowNode in DataFormatNode)
                {
                    try
                    {
                        // The format node whose name equals the selected text is used.
                        if (cmbxDataFormat.SelectedValue.ToString() == nowNode.Name)        //循环创建数据对象可选项
                        {
                            try
                            {
                                // Each attribute is read on its own so a missing one falls back to
                                // its default without affecting the others: increment "1",
                                // maxDecimalNum "7", maxNumOneCmd "99999", objectNumScale "2".
                                OrderPrtol.Increment = nowNode.Attributes["increment"].Value;        //Increment节点值
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = nowNode.Attributes["maxDecimalNum"].Value;        //MaxDecimalNum节点值
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = nowNode.Attributes["maxNumOneCmd"].Value;        //MaxNumOneCmd节点值
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = nowNode.Attributes["objectNumScale"].Value;        //ObjectNumScale节点值
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            // Every child element of the matched format node becomes one
                            // selectable data object, listed by element name.
                            DataObjNameNode = nowNode;
                            foreach (XmlNode child in nowNode)                      //循环创建数据对象可选项
                            {
                                cmbxDataObjName.Items.Add(child.Name);
                            }
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises SelectionChanged, which runs
                // DevStartAddreRefresh for it.
                cmbxDataObjName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 设备起始地址界面更新
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // The decimal-place choices belong to the previous object, so they are cleared before
            // the new object's attributes are read.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)          //如果协议不为空
            {
                //指令属性初始化，在内存中创建设备对象的副本便于修改
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");        //数据格式节点
                foreach (XmlNode nowNode in DataFormatNode)
                {
                    try
                    {
                        // Finds the format node the same way DataObjNameRefresh does, then
                        // searches its children for the element named like the selected object.
                        if (cmbxDataFormat.SelectedValue.ToString() == nowNode.Name)        //循环创建数据对象可选项
                        {
                            foreach (XmlNode child in nowNode)                      //循环创建数据对象可选项
                            {
                                if (child.Name == cmbxDataObjName.SelectedItem.ToString())        //如果数据格式对象与选择的列表子菜单名称相等
                                {
                                    try
                                    {
                                        // ViewPower is the number base in which the address is
                                        // typed; a missing element means base 10.
                                        OrderPrtol.ViewPower = child.SelectSingleNode("ViewPower").InnerXml;                      //起始地址节点的进制值(如16进制，8进制等)
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        // StartValue is the lowest address as shown to the
                                        // engineer, defaulting to "0"; it is also the value
                                        // written back when an address is out of range.
                                        OrderPrtol.StartValue = child.SelectSingleNode("StartValue").InnerXml;                    //StartValue节点值  
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        // A ReadOnly value of "TRUE" (any case) later makes the
                                        // command read-only (RO); a missing element means
                                        // read-write.
                                        OrderPrtol.ReadOnly = child.SelectSingleNode("ReadOnly").InnerXml;                        //ReadOnly节点值
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE" ;
                                    }
                                    try
                                    {
                                        // The device object name sent with the command comes from
                                        // the MapObject element's name attribute, falling back to
                                        // the object element's own name.
                                        OrderPrtol.MapObjectName = child.SelectSingleNode("MapObject").Attributes["name"].Value;  //MapObject节点名称
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = child.Name;
                                    }
                                    try
                                    {
                                        // ValueMin is added to the typed address in ParseOffAddr;
                                        // a missing element means 0.
                                        OrderPrtol.ValueMin = child.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;//ValueMin节点值
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        // An empty ValueMax turns off the range test in
                                        // CheckDevOffInt, so any address is accepted for objects
                                        // without it.
                                        OrderPrtol.ValueMax = child.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;//ValueMax节点值  
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }

                                    break;
                                }
                            }
                            // Rechecks the address already in the box against the new object's
                            // range, resetting it to the start value if it no longer fits.
                            CheckDevOffInt();
                            // Only an increment of exactly "0.1" enables decimal addresses; the
                            // choices run from 0 to MaxDecimalNum inclusive, so the default of 7
                            // gives eight items, 0 to 7.
                            if (OrderPrtol.Increment == "0.1")                                                             //如果起始地址小数位可选
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int i = 0; i <= Convert.ToInt32(OrderPrtol.MaxDecimalNum); i++)                    //起始地址小数位最大可选数量
                                {
                                    cmbxDevOffDeci.Items.Add(i);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = false;
                            }
                            break;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 起始地址整数位输入
        /// </summary>
        private bool CheckDevOffInt()
        {
            // The range test runs only when both limits are present; otherwise the address counts
            // as valid.
            if (OrderPrtol.ValueMin != "" & OrderPrtol.ValueMax != "")
            {
                // The typed text is converted from base ViewPower by PrtolNode.SysConvert and must
                // then parse as a 64-bit integer before it is compared with the range; text that
                // does not is handled like an out-of-range address.
                long ObjValue;
                try
                {
                    ObjValue = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));        //根据进制转为10进制
                }
                catch
                {
                    this.tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
                // The range uses OrderPrtol's ShowValueMin and ShowValueMax, with both ends
                // inclusive.
                if (OrderPrtol.ShowValueMin <= ObjValue && ObjValue <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range address is replaced by the protocol start value and false is
                    // returned; StartAddreCheck turns that false into an error on OK.
                    this.tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;

        }

        /// <summary>
        /// 起始地址整数位输入检查
        /// </summary>
        /// <param name="strinput">输入按钮文字</param>
        private bool CheckDevOffInput(string strinput)
        {
            // The pattern matches any character that is not a digit of the current base; bases
            // other than 8, 10 and 16 fall back to decimal digits.
            Regex regex = new Regex("[^0-9]");               //十进制正则表达式
            switch (OrderPrtol.ViewPower)
            {
                case "8":                                    //八进制
                    regex = new Regex("[^0-7]");
                    break;
                case "10":                                   //十进制
                    regex = new Regex("[^0-9]");
                    break;
                case "16":                                   //十六进制
                    regex = new Regex("[^A-Fa-f0-9]");
                    break;
            }
            // True means the input contains a forbidden character, e.g. "G" in base 16 or "8" in
            // base 8, and the caller then blocks it; "a" in base 16 returns false and is let
            // through.
            return regex.IsMatch(strinput);
        }

        /// <summary>
        /// 指令名称检查,检查指令名称是否重复
        /// </summary>
        private void OrdNameCheck()
        {
            // An empty name is rejected outright; a non-empty one must differ from every
            // ObjectName in NornedorMqttDoc.Init.TopicList.
            if (this.tbxOrdName.Text.Length > 0)
            {
                // In edit mode an unchanged name is accepted without searching, so the command is
                // not reported as a duplicate of itself.
                if (IsModify && this.tbxOrdName.Text == ComDevObj.ObjectName)
                {
                    return;
                }
                else
                {
                    foreach (NornedorMTopic nowObj in NornedorMqttDoc.Init.TopicList)
                    {
                        if (this.tbxOrdName.Text == nowObj.ObjectName)
                        {
                            // Errors are thrown rather than shown here so the OK handler can
                            // report them together and stop before saving.
                            throw (new Exception("该指令名称已存在，请重新编辑"));
                        }
                    }
                }
            }
            else
            {
                throw (new Exception("指令名称不能为空"));
            }
        }

        /// <summary>
        /// 起始偏移量检查
        /// </summary>
        private void StartAddreCheck()
        {
            // Relies on CheckDevOffInt, which on failure has already reset the box to the start
            // value before this error is raised.
            if (!CheckDevOffInt())
            {
                throw (new Exception("起始地址越界"));
            }
        }

        /// <summary>
        /// 数量处理
        /// </summary>
        /// <returns>返回数数量</returns>
        private int GetObjNum()
        {
            // The count is in units of the chosen format: on WORD a single word takes 1 and a
            // double word or float takes 2; on DWORD both double word and float take 1; BIT always
            // takes 1.
            if (cmbxDataFormat.Text.ToUpper() == "WORD")
            {
                if (cmbxDataType.Text == "单字")
                {
                    return 1;
                }
                else if (cmbxDataType.Text == "双字" || cmbxDataType.Text == "浮点")
                {
                    return 2;
                }
            }
            if (cmbxDataFormat.Text.ToUpper() == "DWORD")
            {
                if (cmbxDataType.Text == "双字" || cmbxDataType.Text == "浮点")
                {
                    return 1;
                }
            }
            if (cmbxDataFormat.Text.ToUpper() == "BIT")
            {
                return 1;
            }
            // Reached only for a format and type pair that the refresh never offers, or when a box
            // has no usable text.
            throw (new Exception("对象数量处理异常"));
        }

        /// <summary>
        /// 对象数量检查
        /// </summary>
        private void ObjNumCheck()
        {
            // The count for the current format and type must not exceed the protocol's
            // maxNumOneCmd, which is 99999 when the attribute is missing.
            int tmpObjNum = GetObjNum();            //获取对象数量
            if (tmpObjNum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))        //如果该设备数量大于协议数量
            {
                throw (new Exception("对象数量大于协议限定数量"));
            }
            // A coefficient index below 0 means no coefficient item is selected.
            if (cmbxDataMultiple.SelectedIndex < 0)        //如果数据系数未选择
            {
                throw (new Exception("数据系数选项异常"));
            }
        }
       
        /// <summary>
        /// 设备偏移量计算
        /// </summary>
        private string ParseOffAddr()
        {
            // Builds the address sent to the device: the typed address in decimal, shifted so that
            // the protocol's StartValue lines up with ValueMin.
            string OffAddrObj = tbxDevOffInt.Text;                     //输入的偏移地址
            string OffAddrObjOld = PrtolNode.SysConvert(OffAddrObj, OrderPrtol.ViewPower);         //转换10进制偏移地址            
            // With a non-zero StartValue the offset is typed minus start plus ValueMin; e.g. if
            // the typed text converts to 5, the start to 1 and ValueMin is 0, the result is "4".
            // This branch never appends the decimal part.
            if (OrderPrtol.StartValue != "0")          //如果起始地址不等于0
            {
                string StartValueOld = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);        // 根据进制转为10进制
                long OffValueOld = Convert.ToInt64(OffAddrObjOld) - Convert.ToInt64(StartValueOld);
                return  (OffValueOld + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With StartValue "0" the offset is typed plus ValueMin; e.g. 25 with ValueMin 100
                // gives "125", and with increment "0.1" and decimal choice 3 the result is
                // "125.3".
                string OffValueOld = (Convert.ToInt64(OffAddrObjOld) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();//转换为短整数转换后的偏移
                if (OrderPrtol.Increment == "0.1")
                {
                    return OffValueOld + "." + this.cmbxDevOffDeci.Text;
                }
                else
                {
                    return OffValueOld;
                }
            }
        }

        /// <summary>
        /// Abox对象地址处理
        /// </summary>
        /// <returns>已占Abox对象地址</returns>
        private string AboxObjOffParse()
        {
            // Picks the start of a free slot in local memory for the command: M addresses for bit
            // data, D addresses for word data, with slots never placed below 1000. Any error is
            // shown and "" is returned, and the caller then stops without saving.
            try
            {
                // New command: scan existing topics of the same memory kind for the highest end
                // address.
                if (!IsModify)               //如果为新增对象
                {
                    //判断Abox对象列表对象数量及对象类型(如果没有对象或者数据格式选择位对象)
                    if (NornedorMqttDoc.Init.TopicList.Count > 0)                           //如果Abox对象列表不为零
                    {
                        // Starts at 0, so when no topic of this kind exists the value stays at or
                        // below 999 and the first slot, 1000, is returned.
                        int tmpBoxEndAdder = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (NornedorMTopic nowTopic in NornedorMqttDoc.Init.TopicList)     //循环已有列表中位对象数据
                            {
                                if (nowTopic.ABoxObj == "M" && nowTopic.ABoxEndAdder > tmpBoxEndAdder)
                                {
                                    tmpBoxEndAdder = nowTopic.ABoxEndAdder;     //获取最大结束偏移量
                                }
                                else
                                { }
                            }
                            // Allocation is append-only by default: with a highest end of 1499 the
                            // new slot starts at 1500, as long as its end stays within
                            // LoadParam.Init.ABoxMaxAddr.
                            if (tmpBoxEndAdder <= 999)
                            {
                                return (1000).ToString();
                            }
                            else
                            {
                                NornedorMTopic aboxTocOrd = new NornedorMTopic();
                                aboxTocOrd.ABoxObj = "M";
                                aboxTocOrd.DataFormat = "Bit";
                                aboxTocOrd.ABoxOffset = (tmpBoxEndAdder + 1).ToString();
                                // When appending would pass the maximum address, the code searches
                                // for a gap between existing slots instead.
                                if (aboxTocOrd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<NornedorMTopic> NewBoxTocOrd = new List<NornedorMTopic>();
                                    NornedorMTopic tmpOrd = new NornedorMTopic();
                                    tmpOrd.ABoxObj = "M";
                                    tmpOrd.DataFormat = "Bit";
                                    // A one-item entry at offset 999 is seeded into the list so
                                    // the gap search has a lower neighbour below the first real
                                    // slot at 1000 or above.
                                    tmpOrd.ABoxOffset = "999";
                                    tmpOrd.Num = "1";
                                    NewBoxTocOrd.Add(tmpOrd);
                                    foreach (NornedorMTopic nowOrd in NornedorMqttDoc.Init.TopicList)
                                    {
                                        if (nowOrd.ABoxObj == "M")
                                        {
                                            NornedorMTopic BoxNode = new NornedorMTopic();
                                            BoxNode.ABoxObj = nowOrd.ABoxObj;
                                            BoxNode.DataFormat = nowOrd.DataFormat;
                                            BoxNode.ABoxOffset = nowOrd.ABoxOffset;
                                            BoxNode.Num = nowOrd.Num;
                                            NewBoxTocOrd.Add(BoxNode);
                                        }
                                    }
                                    // The slots are ordered by NornedorMTopic's own comparison
                                    // before neighbouring pairs are compared.
                                    NewBoxTocOrd.Sort();
                                    for (int i = 0; i < NewBoxTocOrd.Count - 1; i++)
                                    {
                                        // The gap is the next slot's start minus this slot's end;
                                        // the new command goes right after the first slot whose
                                        // gap is larger than its NumABox.
                                        int tmpStructSpace = NewBoxTocOrd[i + 1].ABoxStartAdder - NewBoxTocOrd[i].ABoxEndAdder;//结构体间隔
                                        if (tmpStructSpace > aboxTocOrd.NumABox)
                                        {
                                            return (NewBoxTocOrd[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap fits, so the error reaches the catch below, which
                                    // shows it and makes the method return "".
                                    throw (new Exception("Abox对象空间不足！"));
                                }
                                else
                                {
                                    return (tmpBoxEndAdder + 1).ToString();
                                }
                            }
                        }
                        else
                        {
                            // Word and double-word commands share the D memory, so the same
                            // highest-end and gap search runs over D topics only.
                            foreach (NornedorMTopic nowTopic in NornedorMqttDoc.Init.TopicList)     //循环已有列表中字对象数据
                            {
                                if (nowTopic.ABoxObj == "D" && nowTopic.ABoxEndAdder > tmpBoxEndAdder)
                                {
                                    tmpBoxEndAdder = nowTopic.ABoxEndAdder;     //获取最大结束偏移量
                                }
                                else
                                { }
                            }
                            if (tmpBoxEndAdder <= 999)
                            {
                                return (1000).ToString();
                            }
                            else
                            {
                                NornedorMTopic aboxTocOrd = new NornedorMTopic();
                                aboxTocOrd.ABoxObj = "D";
                                aboxTocOrd.DataFormat = cmbxDataFormat.Text.ToString();
                                // The slot size depends on the count from GetObjNum, so a double
                                // word on WORD needs room for 2 items.
                                aboxTocOrd.Num = GetObjNum().ToString();
                                aboxTocOrd.ABoxOffset = (tmpBoxEndAdder + 1).ToString();
                                if (aboxTocOrd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<NornedorMTopic> NewBoxTocOrd = new List<NornedorMTopic>();
                                    NornedorMTopic tmpOrd = new NornedorMTopic();
                                    tmpOrd.ABoxObj = "D";
                                    tmpOrd.DataFormat = "Word";
                                    tmpOrd.ABoxOffset = "999";
                                    tmpOrd.Num = "1";
                                    NewBoxTocOrd.Add(tmpOrd);
                                    foreach (NornedorMTopic nowOrd in NornedorMqttDoc.Init.TopicList)
                                    {
                                        if (nowOrd.ABoxObj == "D")
                                        {
                                            NornedorMTopic BoxNode = new NornedorMTopic();
                                            BoxNode.ABoxObj = nowOrd.ABoxObj;
                                            BoxNode.DataFormat = nowOrd.DataFormat;
                                            BoxNode.ABoxOffset = nowOrd.ABoxOffset;
                                            BoxNode.Num = nowOrd.Num;
                                            NewBoxTocOrd.Add(BoxNode);
                                        }
                                    }
                                    NewBoxTocOrd.Sort();
                                    for (int i = 0; i < NewBoxTocOrd.Count - 1; i++)
                                    {
                                        int tmpStructSpace = NewBoxTocOrd[i + 1].ABoxStartAdder - NewBoxTocOrd[i].ABoxEndAdder;//结构体间隔
                                        if (tmpStructSpace > aboxTocOrd.NumABox)
                                        {
                                            return (NewBoxTocOrd[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw (new Exception("Abox对象空间不足！"));
                                }
                                else
                                {
                                    return (tmpBoxEndAdder + 1).ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty command list always starts allocation at 1000.
                        return (1000).ToString();                                      //起始地址为1000
                    }
                }
                else
                {
                    // Edit mode: a temporary topic with the new format and count gives the size
                    // the edited command now needs.
                    NornedorMTopic tmpTocOrd = new NornedorMTopic();
                    tmpTocOrd.DataFormat = cmbxDataFormat.Text.ToString();
                    tmpTocOrd.Num = GetObjNum().ToString();
                    // If the format is unchanged and the new size is no larger than before, the
                    // command keeps its old slot and nothing moves.
                    if (tmpTocOrd.NumABox <= ComDevObj.NumABox && tmpTocOrd.DataFormat == ComDevObj.DataFormat)    //如果对象类型及大小不变
                    {
                        return ComDevObj.ABoxOffset;
                    }
                    else //如果修改对象及空间与原来的不一样
                    {
                        //判断Abox对象列表对象数量及对象类型(如果没有对象或者数据格式选择位对象)
                        if (NornedorMqttDoc.Init.TopicList.Count > 1)                           //如果Abox对象列表不为零
                        {
                            int tmpBoxEndAdder = 0;
                            if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (NornedorMTopic nowTopic in NornedorMqttDoc.Init.TopicList)     //循环已有列表中位对象数据
                                {
                                    // The edited command is left out of the search, both by
                                    // reference and, while it stays in the M area, by its end
                                    // address, so its own old slot does not push the new one upward.
                                    if (nowTopic.ABoxObj == "M" && nowTopic.ABoxEndAdder > tmpBoxEndAdder && nowTopic != ComDevObj)
                                    {
                                        if (ComDevObj.ABoxObj != "M" || nowTopic.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        {
                                            tmpBoxEndAdder = nowTopic.ABoxEndAdder;     //获取最大结束偏移量
                                        }
                                    }
                                    else
                                    { }
                                }
                                if (tmpBoxEndAdder <= 999)
                                {
                                    return (1000).ToString();
                                }
                                else
                                {
                                    tmpTocOrd.ABoxObj = "M";
                                    tmpTocOrd.DataFormat = "Bit";
                                    tmpTocOrd.Num = GetObjNum().ToString();
                                    tmpTocOrd.ABoxOffset = (tmpBoxEndAdder + 1).ToString();
                                    if (tmpTocOrd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<NornedorMTopic> NewBoxTocOrd = new List<NornedorMTopic>();
                                        NornedorMTopic tmpOrd = new NornedorMTopic();
                                        tmpOrd.ABoxObj = "M";
                                        tmpOrd.DataFormat = "Bit";
                                        tmpOrd.ABoxOffset = "999";
                                        tmpOrd.Num = "1";
                                        NewBoxTocOrd.Add(tmpOrd);
                                        foreach (NornedorMTopic nowOrd in NornedorMqttDoc.Init.TopicList)
                                        {
                                            // The edited command's old slot is left out of the gap
                                            // list too, so its space can be reused.
                                            if (nowOrd.ABoxObj == "M" && ComDevObj != nowOrd)
                                            {
                                                NornedorMTopic BoxNode = new NornedorMTopic();
                                                BoxNode.ABoxObj = nowOrd.ABoxObj;
                                                BoxNode.DataFormat = nowOrd.DataFormat;
                                                BoxNode.ABoxOffset = nowOrd.ABoxOffset;
                                                BoxNode.Num = nowOrd.Num;
                                                NewBoxTocOrd.Add(BoxNode);
                                            }
                                        }
                                        NewBoxTocOrd.Sort();
                                        for (int i = 0; i < NewBoxTocOrd.Count - 1; i++)
                                        {
                                            int tmpStructSpace = NewBoxTocOrd[i + 1].ABoxStartAdder - NewBoxTocOrd[i].ABoxEndAdder;//结构体间隔
                                            if (tmpStructSpace > tmpTocOrd.NumABox)
                                            {
                                                return (NewBoxTocOrd[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw (new Exception("Abox对象空间不足！"));
                                    }
                                    else
                                    {
                                        return (tmpBoxEndAdder + 1).ToString();
                                    }
                                }
                            }
                            else
                            {
                                foreach (NornedorMTopic nowTopic in NornedorMqttDoc.Init.TopicList)     //循环已有列表中字对象数据
                                {
                                    // The D scan compares every D topic, including the edited one,
                                    // when finding the highest end.
                                    if (nowTopic.ABoxObj == "D" && nowTopic.ABoxEndAdder > tmpBoxEndAdder)
                                    {
                                        tmpBoxEndAdder = nowTopic.ABoxEndAdder;     //获取最大结束偏移量
                                    }
                                    else
                                    { }
                                }
                                if (tmpBoxEndAdder <= 999)
                                {
                                    return (1000).ToString();
                                }
                                else
                                {
                                    tmpTocOrd.ABoxObj = "D";
                                    tmpTocOrd.DataFormat = cmbxDataFormat.Text.ToString();
                                    tmpTocOrd.Num = GetObjNum().ToString();
                                    tmpTocOrd.ABoxOffset = (tmpBoxEndAdder + 1).ToString();
                                    if (tmpTocOrd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<NornedorMTopic> NewBoxTocOrd = new List<NornedorMTopic>();
                                        NornedorMTopic tmpOrd = new NornedorMTopic();
                                        tmpOrd.ABoxObj = "D";
                                        tmpOrd.DataFormat = "Word";
                                        tmpOrd.ABoxOffset = "999";
                                        tmpOrd.Num = "1";
                                        NewBoxTocOrd.Add(tmpOrd);
                                        foreach (NornedorMTopic nowOrd in NornedorMqttDoc.Init.TopicList)
                                        {
                                            if (nowOrd.ABoxObj == "D" && ComDevObj != nowOrd)
                                            {
                                                NornedorMTopic BoxNode = new NornedorMTopic();
                                                BoxNode.ABoxObj = nowOrd.ABoxObj;
                                                BoxNode.DataFormat = nowOrd.DataFormat;
                                                BoxNode.ABoxOffset = nowOrd.ABoxOffset;
                                                BoxNode.Num = nowOrd.Num;
                                                NewBoxTocOrd.Add(BoxNode);
                                            }
                                        }
                                        NewBoxTocOrd.Sort();
                                        for (int i = 0; i < NewBoxTocOrd.Count - 1; i++)
                                        {
                                            int tmpStructSpace = NewBoxTocOrd[i + 1].ABoxStartAdder - NewBoxTocOrd[i].ABoxEndAdder;//结构体间隔
                                            if (tmpStructSpace > tmpTocOrd.NumABox)
                                            {
                                                return (NewBoxTocOrd[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw (new Exception("Abox对象空间不足！"));
                                    }
                                    else
                                    {
                                        return (tmpBoxEndAdder + 1).ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            return (1000).ToString();                                      //起始地址为1000
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("数据处理错误：\r\n" + err.Message);
            }
            // Reached only after an exception has been shown above; every other path returns from
            // inside the try.
            return "";                                         //函数异常则返回空
        }

        /// <summary>
        /// 关闭指令设置窗口
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                // The page can sit in either of two host windows; the V210 window is closed when
                // it exists and is active, otherwise the V200 window is closed.
                if (CmdSetWinV210.WinSelf != null && CmdSetWinV210.WinSelf.IsActive)
                {
                    CmdSetWinV210.WinSelf.Close();
                }
                else
                {
                    CmdSetWinV200.WinSelf.Close();
                }
            }
            catch { }
            
        }

        #endregion

        #region   按钮响应函
        /// <summary>
        /// 取消按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the command list, so every edit on the page is discarded.
            CloseCmdSetWin();
        }

        /// <summary>
        /// 确定按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All three checks run before any change, and the first failure is shown and ends
                // the handler, so a rejected entry leaves the command list unchanged.
                OrdNameCheck();                    //名称检查
                StartAddreCheck();                 //起始地址检查
                ObjNumCheck();                     //数量对象检查
            }
            catch (Exception err)
            {
                MessageBox.Show("格式检查错误：\r\n" + err.Message);
                return;
            }
            try
            {
                if (!this.IsModify)            //如果-为新建指令
                {
                    // A new topic copies its connection fields from ComDevObj and takes its values
                    // from the page; ParseOffAddr and AboxObjOffParse run while the initializer is
                    // evaluated, reading the current boxes and OrderPrtol.
                    NornedorMTopic ComNode = new NornedorMTopic()                      //PLC设备对象初始化
                    {
                        DeviceName = ComDevObj.DeviceName,      //设备名称
                        Protocol = ComDevObj.Protocol,          //通讯协议
                        ProtocolFileName = ComDevObj.ProtocolFileName,              //协议文件名称
                        DeviceStation = ComDevObj.DeviceStation,//设备站号
                        NetIP = ComDevObj.NetIP,                //IP地址
                        NetPort = ComDevObj.NetPort,            //网络端口
                        SerialNo = ComDevObj.SerialNo,          //串口编号
                        LinkFlag = ComDevObj.LinkFlag,          //连接状态
                        ObjectID = StringFormat.FormatNum09(Business.ConfigDoc.NornedorMqttDoc.Init.TopicMaxNum + 1),//对象标识          
                        ObjectName = this.tbxOrdName.Text,      //对象名称
                        DataFormat = this.cmbxDataFormat.Text.ToString(),  //数据格式
                        ObjName = this.OrderPrtol.MapObjectName,//对象名称
                        DeviceOffset = ParseOffAddr(),          //设备偏移                      
                        Num = GetObjNum().ToString(),           //对象数量
                        ShowObjName = this.cmbxDataObjName.Text,//界面显示对象名称                   
                        ABoxOffset = AboxObjOffParse(),         //Abox对象偏移处理
                        ShuJuXiShu = this.cmbxDataMultiple.SelectedIndex + 1,   //数据系数
                        XiaoShuWei = this.cmbxXiaoShuWei.SelectedIndex,         //系数小数位
                        ReMark = this.tbxReMark.Text
                    };
                    if (ComNode.ABoxOffset == "")
                    {
                        return;
                    }
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")                             //PLC对象类型是否只读
                    {
                        ComNode.CmdType = "RO";                                              //对象只读
                    }
                    else
                    {
                        ComNode.CmdType = "RW";                                              //对象可写
                    }
                    string strShowObjName;
                    // For the display text the start value's digits are removed from the object
                    // name; e.g. an object "AB1" with start value "1" and address "12" shows as
                    // "AB-12", with ".3" added when a decimal place is selectable.
                    if (OrderPrtol.StartValue != "0")                                             //如果起始值不为零显示输入地址减去起始值
                    {
                        strShowObjName = this.cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        strShowObjName = this.cmbxDataObjName.Text;
                    }
                    if (this.cmbxDevOffDeci.IsEnabled)
                    {
                        ComNode.ShowOffset = strShowObjName + "-" + this.tbxDevOffInt.Text + "." + this.cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComNode.ShowOffset = strShowObjName + "-" + this.tbxDevOffInt.Text;
                    }
                    // The memory kind follows the format name: any format containing "BIT" goes to
                    // M, all others to D, matching the kinds AboxObjOffParse allocated from.
                    if (ComNode.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComNode.ABoxObj = "M";
                    }
                    else
                    {
                        ComNode.ABoxObj = "D";
                    }                
                    // The type label is stored as code 1, 2 or 3; ModifyInitShow maps these codes
                    // back to labels.
                    switch (this.cmbxDataType.Text)
                    {
                        case "单字":
                            ComNode.ObjectType = "1";
                            break;
                        case "双字":
                            ComNode.ObjectType = "2";
                            break;
                        case "浮点":
                            ComNode.ObjectType = "3";
                            break;
                    }
                    
                    // The new command becomes part of the shared list that name checks and later
                    // slot allocations search.
                    NornedorMqttDoc.Init.TopicList.Add(ComNode);                             //添加到指令内存中
                }
                else
                {
                    // Must come first: AboxObjOffParse compares the new size and format with
                    // ComDevObj's old DataFormat and NumABox, which the lines below overwrite.
                    string tmpABoxOffset = AboxObjOffParse();                                 //Abox对象偏移处理
                    if (tmpABoxOffset == "")
                    {
                        return;
                    }
                    ComDevObj.ABoxOffset = tmpABoxOffset;
                    ComDevObj.ObjectName = this.tbxOrdName.Text;                         //对象名称
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")                                  //PLC对象类型是否只读
                    {
                        ComDevObj.CmdType = "RO";                                                 //对象只读
                    }
                    else
                    {
                        ComDevObj.CmdType = "RW";                                                 //对象可写
                    }
                    ComDevObj.DataFormat = this.cmbxDataFormat.Text.ToString();          //数据格式
                    ComDevObj.ObjName = this.OrderPrtol.MapObjectName;                   //对象名称
                    ComDevObj.DeviceOffset = ParseOffAddr();                             //设备偏移 
                    ComDevObj.Num = GetObjNum().ToString();                              //对象数量
                    ComDevObj.ShowObjName = this.cmbxDataObjName.Text;                   //界面显示名称
                    string strShowObjName;
                    if (OrderPrtol.StartValue != "0")   //如果起始值不为零
                    {
                        strShowObjName = this.cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        strShowObjName = this.cmbxDataObjName.Text;
                    }
                    if (this.cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = strShowObjName + "-" + this.tbxDevOffInt.Text + "." + this.cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = strShowObjName + "-" + this.tbxDevOffInt.Text;
                    }
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }                    
                    switch (this.cmbxDataType.Text)
                    {
                        case "单字":
                            ComDevObj.ObjectType = "1";
                            break;
                        case "双字":
                            ComDevObj.ObjectType = "2";
                            break;
                        case "浮点":
                            ComDevObj.ObjectType = "3";
                            break;
                    }
                    ComDevObj.ShuJuXiShu = this.cmbxDataMultiple.SelectedIndex + 1;       //数据系数
                    ComDevObj.XiaoShuWei = this.cmbxXiaoShuWei.SelectedIndex;             //系数小数位                 
                    ComDevObj.ReMark = this.tbxReMark.Text;                                    //ReMark文本
                }
                // After saving, the monitoring page's selection handler is called with a
                // placeholder sender and arguments, then the window is closed.
                object objSender = new object();
                RoutedEventArgs args = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(objSender, args);
                CloseCmdSetWin();
            }
            catch (Exception err)
            {
                MessageBox.Show("数据处理错误：\r\n" + err.Message);
            }
        }
        #endregion
    }
}
