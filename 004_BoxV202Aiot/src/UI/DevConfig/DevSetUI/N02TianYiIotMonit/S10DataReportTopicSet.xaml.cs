/*
 * Drives the dialog that edits one reported data point, a ComTopic, and writes the user's choices
 * back into it. The controls are filled from the topic passed in, and selections cascade through
 * the change handlers: choosing a device loads its protocol XML and resets the format list. The
 * format then fills the object names and value types, and the object reads address limits into
 * OrderPrtol, which the later checks and address parsing use. On OK, validation runs first, then
 * the device offset and the ABox address are computed, automatically or from the typed value
 * depending on LoadParam.Init.IsAutoAllot. Only after that is the topic updated, moved into the
 * selected device and IsEdit set.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S10DataReportTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S10DataReportTopicSet : Window
    {
        /// <summary>
        /// Set to true only after BtnOK_Click has saved the topic, so the opener can read it after
        /// the dialog closes to tell a save from a cancel.
        /// </summary>
        public bool IsEdit = false;
        /// <summary>
        /// Protocol XML of the selected device, replaced each time cmbxDevNmae_SelectionChanged
        /// finds a match; the format, object and address-limit lookups all read its
        /// /Info/DataFormat node.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Holds the limits read from the protocol XML for the current format and object:
        /// increment, decimals, per-command object count, radix, start value, read-only flag,
        /// mapped name and value range. Later checks and ParseOffAddr use whatever it holds at that
        /// moment, so a lookup that finds no node leaves the previous values in place.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// The topic being edited, supplied by the caller and modified in place on OK. A null
        /// Parent marks a topic not yet attached to a device, which switches several code paths
        /// between the new and edit cases.
        /// </summary>
        ComTopic ComTopicObj;
        /// <summary>
        /// All devices from AboxInfo.Init.TopicParam, added to cmbxDevNmae in the same order, so a
        /// lookup by name returns the first device with that name.
        /// </summary>
        List<ComDevice> DeviceList;
        /// <summary>
        /// Device matching the selected name; it stays null until a selection succeeds and is used
        /// by the duplicate-name check, SiemensCheck and the final MonitTopicAdd.
        /// </summary>
        ComDevice ComDevObj;
        /// <summary>
        /// Increment attribute of the selected format node; when it is "1", DevStartAddreRefresh
        /// lets the object node's own increment and maxDecimalNum replace the format-level values.
        /// </summary>
        string DataFormatIncrement = "";

        /// <summary>
        /// Only stores the topic; filling the controls is deferred to Window_Loaded, where
        /// InitShow's exceptions are caught and shown.
        /// </summary>
        public S10DataReportTopicSet(ComTopic comtopicobj)
        {
            InitializeComponent();
            ComTopicObj = comtopicobj;
        }
        /// <summary>
        /// Copies the topic into the controls. Assigning SelectedIndex, SelectedItem or Text fires
        /// the selection handlers at once, so each step here runs the cascade below it (device,
        /// format, object, type, trigger). Stored values must therefore be written after the
        /// cascade has set its defaults.
        /// </summary>
        private void InitShow()
        {
            // Status 0 and 2 are the two switch positions used for automatic and manual
            // allocation; manual allocation shows the box where the ABox address is typed.
            if (LoadParam.Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                gridAboxObj.Visibility = Visibility.Visible;
            }
            tbxServeType.Text = "数据上报";
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier;
            // Property and Parameters topics differ only in the label and in which identifier is
            // shown; any other type falls back to the property identifier.
            if (ComTopicObj.TianYiType == "Property")
            {
                lbPropertyId.Content = "属性标识：";
                tbxPropertyId.Text = ComTopicObj.TianYiPropertyIdentifier;// 属性标
            }
            else if (ComTopicObj.TianYiType == "Parameters")
            {
                lbPropertyId.Content = "参数标识：";
                tbxPropertyId.Text = ComTopicObj.TianYiParameterIdentifier;
            }
            else
            {
                tbxPropertyId.Text = ComTopicObj.TianYiPropertyIdentifier;// 属性标

            }
            tbxOrdName.Text = ComTopicObj.CmdName;

            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice dev in DeviceList)
            {
                cmbxDevNmae.Items.Add(dev.DeviceName);
            }
            if (ComTopicObj.Parent == null)
            {
                // Selecting the first device cascades: its protocol is loaded and the format list
                // is reset to Bit, Word with Bit selected, which in turn fills the object names,
                // address limits and value type list.
                cmbxDevNmae.SelectedIndex = 0;
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    // A preset type that is not bool moves the format to Word (index 1), whose
                    // cascade offers the numeric and string types; a bool type stays on Bit. For
                    // example, a preset "Float" converts to "float", so Word is chosen and "float"
                    // is then selected.
                    if (!ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    // After conversion a string type carries its length, as in "string[20]", which
                    // is not an item of the list, so only the bare "string" entry is selected.
                    if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                    {
                        cmbxMqttType.SelectedItem = "string";
                    }
                    else
                    {
                        cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);

                    }
                }
            }
            else
            {
                // An existing topic is restored in cascade order: device first, then format and
                // object by text, then the start address and value type, so each step sees the
                // lists the one before it filled.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;//显示对象格式
                cmbxObjName.Text = ComTopicObj.ShowObjName;//显示对象名称
                // ShowOffsetNum holds an integer part and an optional decimal part: "100.3" puts
                // "100" in the address box and "3" in the decimal box, while "100" leaves the
                // decimal box as the cascade set it.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));//获取起始地址整数
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);//获取起始地址小数
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                // Selecting "string" fires cmbxMqttType_SelectionChanged, which resets the length
                // to 1, so the stored length is written after it; "Char[20]" gives the length text
                // "20".
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = "string";
                    nbxMTypeLen.Text = (ComTopicObj.MqttType).Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);

                }
            }




            //mqtt发布条件
            if (ComTopicObj.Triggermode == "ValueChange") cmbxTrigger.SelectedIndex = 0;
            else if (ComTopicObj.Triggermode == "Condition") cmbxTrigger.SelectedIndex = 1;
            else if (ComTopicObj.Triggermode == "FixTime") cmbxTrigger.SelectedIndex = 2;
            // Selecting the trigger above has already run CmbxTrigger_SelectionChanged and set its
            // defaults, and these branches overwrite them with stored values. SizeRelation is
            // stored one-based, so "2" selects index 1, the range relation. Non-numeric stored
            // text throws, and Window_Loaded shows the message.
            if (cmbxTrigger.SelectedIndex == 1)
            {
                cmbxValueTrigger.IsEnabled = true;
                nbxMinValue.IsEnabled = true;
                nbxMaxValue.IsEnabled = true;
                cmbxValueTrigger.SelectedIndex = System.Convert.ToInt32(ComTopicObj.SizeRelation) - 1;
                nbxMinValue.Number = System.Convert.ToDouble(ComTopicObj.Minvalue);
                nbxMaxValue.Number = System.Convert.ToDouble(ComTopicObj.Maxvalue);
            }
            else
            {
                // A stored trigger that matches none of the three names leaves the index at -1,
                // which also takes this disabled branch.
                cmbxValueTrigger.IsEnabled = false;
                nbxMinValue.IsEnabled = false;
                nbxMaxValue.IsEnabled = false;
                cmbxValueTrigger.SelectedValue = null;
                nbxMinValue.Text = "";
                nbxMaxValue.Text = "";
            }

            //发布时间
            if (cmbxTrigger.SelectedIndex > 0)
            {
                // Condition and FixTime both use the publish interval, so the stored Intervaltime
                // is loaded for either; value-change topics keep the box empty and disabled.
                nbxPubTime.IsEnabled = true;
                nbxPubTime.Number = System.Convert.ToInt64(ComTopicObj.Intervaltime);
            }
            else
            {
                nbxPubTime.Text = "";
                nbxPubTime.IsEnabled = false;
            }
            tbxNote.Text = ComTopicObj.Note;         //备注  
        }
        /// <summary>
        /// Maps the device-side type names stored in a topic to the names offered in cmbxMqttType,
        /// accepting either spelling so that an already converted name passes through. Examples:
        /// "INT16S" gives "enum", "INT64S" gives "date" and "Char[20]" gives "string[20]". Null,
        /// empty or unknown names give an empty string, which matches no list item.
        /// </summary>
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            if (string.IsNullOrEmpty(xinjetype)) return "";
            else if (xinjetype == "INT32S" || xinjetype == "Int32")
            {
                return "Int32";
            }
            else if (xinjetype == "INT16S" || xinjetype == "enum")
            {
                return "enum";
            }
            else if (xinjetype == "Float" || xinjetype == "float")
            {
                return "float";
            }
            else if (xinjetype == "Double" || xinjetype == "double")
            {
                return "double";
            }
            else if (xinjetype == "BOOL" || xinjetype == "bool")
            {
                return "bool";
            }
            else if (xinjetype == "Char[]" || xinjetype.Contains("Char["))
            {
                return xinjetype.Replace("Char", "string");
            }
            else if (xinjetype == "string" || xinjetype.Contains("string["))
            {
                return xinjetype;
            }
            else if (xinjetype == "INT64S" || xinjetype == "date")
            {
                return "date";
            }
            else return "";//返回空值
        }
        //初始化（载入窗口）
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while filling, such as unparsable stored numbers, is shown, and
                // the dialog stays open with whatever was filled up to that point.
                InitShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //窗口响应
        #region 窗口响应
        //窗口图标响应
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dispatches on the clicked rectangle's name, so one handler can serve minimize,
            // maximize and close icons; names not listed do nothing.
            Rectangle ele = sender as Rectangle;
            switch (ele.Name)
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
                default:
                    break;
            }
        }
        //拖动标题栏窗口移动
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down by the time it runs; the
                // empty catch ignores that case.
                this.DragMove();
            }
            catch { }
        }
        #endregion
        //自动变换颜色
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Disabling a box greys it and also clears its text, so the field loses its value
                // while disabled; enabling restores the transparent background and black border.
                TextBox tb = sender as TextBox;
                if (tb.IsEnabled)
                {
                    tb.Background = Brushes.Transparent;
                    tb.BorderBrush = Brushes.Black;
                }
                else
                {
                    tb.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tb.Text = "";
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        //自动分配按钮
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Writes the choice to the shared LoadParam.Init.IsAutoAllot flag. InitShow reads it
            // to set the switch next time, and BtnOK_Click reads it to choose between the two
            // AboxObjOffParse overloads.
            if (swbtnAutoallot.ShowStatue)//开关,切换到true时（自动分配）
            {
                LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else//false时（手动分配）
            {
                LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        //选择通讯设备驱动文件关联并初始化对象格式
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection throws here, and the catch below reports it.
                string selectnm = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;
                foreach (ComDevice obj in DeviceList)
                {
                    if (obj.DeviceName == selectnm)
                    {
                        ComDevObj = obj;
                        // The protocol XML is loaded only for the first device with a matching
                        // name, since the loop stops there.
                        XmlProtocolObj = Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }
                if (ComDevObj == null)
                {
                    // When no device matches, ComDevObj stays null and the format list keeps its
                    // previous items.
                    throw new Exception("通信设备匹配失败！");
                }
                // Clearing the list and selecting Bit reruns the format cascade each time, so a
                // device change rebuilds the object names, address limits and value types from the
                // new protocol.
                cmbxObjFormat.Items.Clear();
                cmbxObjFormat.Items.Add("Bit");
                cmbxObjFormat.Items.Add("Word");
                cmbxObjFormat.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //根据所选数据格式刷新数据类型
        private void RefreshMDataType()
        {
            try
            {
                // Clearing the items fires cmbxMqttType_SelectionChanged with no selection, and
                // that handler swallows the resulting exception.
                cmbxMqttType.Items.Clear();
                // A Bit format offers only bool and locks the list; any other format offers the
                // six numeric, string and date types.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("bool");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled = true;
                    cmbxMqttType.Items.Add("Int32");
                    cmbxMqttType.Items.Add("float");
                    cmbxMqttType.Items.Add("double");
                    cmbxMqttType.Items.Add("enum");
                    cmbxMqttType.Items.Add("string");
                    cmbxMqttType.Items.Add("date");
                }
                // Selecting the first type fires cmbxMqttType_SelectionChanged, which sets or
                // clears the string length box. A null format selection throws before this point,
                // and the empty catch leaves the type list empty.
                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
        }
        //根据所选数据格式刷新数据对象名称
        private void DataObjNameRefresh()
        {
            // Rebuilds the object names for the selected format from the protocol XML and records
            // that format's limits in OrderPrtol. The value type list is refreshed at the end even
            // when there is no protocol or no format selected.
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                // Each child of DataFormat is a format whose element name equals a format item,
                // such as a Word element. Its children are the objects offered for that format.
                XmlNode xnd = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode rootnd in xnd)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == rootnd.Name)
                        {
                            // A missing attribute makes Attributes[name] return null, so .Value
                            // throws and the catch supplies the default: increment 1,
                            // maxDecimalNum 7, maxNumOneCmd 99999 and objectNumScale 2.
                            try { OrderPrtol.Increment = rootnd.Attributes["increment"].Value; }
                            catch { OrderPrtol.Increment = "1"; }
                            DataFormatIncrement = OrderPrtol.Increment;
                            try { OrderPrtol.MaxDecimalNum = rootnd.Attributes["maxDecimalNum"].Value; }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }
                            try { OrderPrtol.MaxNumOneCmd = rootnd.Attributes["maxNumOneCmd"].Value; }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            // A maxnum2 attribute, when present, replaces the maxNumOneCmd value
                            // just read; when it is absent, the earlier value or default stays.
                            try { OrderPrtol.MaxNumOneCmd = rootnd.Attributes["maxnum2"].Value; }
                            catch { }
                            try { OrderPrtol.ObjectNumScale = rootnd.Attributes["objectNumScale"].Value; }
                            catch { OrderPrtol.ObjectNumScale = "2"; }

                            foreach (XmlNode nd in rootnd)
                            {
                                // All objects whose names contain "DB" collapse into one "DB"
                                // entry. The block number is typed into tbxDBOffset, and
                                // DevStartAddreRefresh reads the DB0 node for the limits.
                                if (nd.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(nd.Name);
                                }
                            }
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object fires CmbxDataObjName_SelectionChanged, which loads
                // that object's address limits.
                cmbxObjName.SelectedIndex = 0;
            }
            RefreshMDataType();
        }
        //起始地址检测
        private bool CheckDevOffInt()
        {
            // The range check runs only when the object has both a ValueMin and a ValueMax.
            // ValueMax defaults to empty when the XML has none, so such objects accept any
            // address. The typed text is converted with the object's radix (ViewPower) through
            // SysConvert and compared with ShowValueMin and ShowValueMax.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                long addr = System.Convert.ToInt64(PrtolNode.SysConvert(this.tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= addr && addr <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range address is replaced by the object's StartValue before
                    // returning false, so after a failed check the box already holds that start
                    // value.
                    this.tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }
        //起始地址输入检测
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the input contains a character outside the digits allowed by
            // ViewPower; the preview handler turns that into e.Handled, so the keystroke is
            // dropped. With ViewPower 8, typing 9 matches [^0-7] and is refused. Radix values
            // other than 8, 10 and 16 fall back to decimal digits.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8": re = new System.Text.RegularExpressions.Regex("[^0-7]"); break;
                case "10": re = new System.Text.RegularExpressions.Regex("[^0-9]"); break;
                case "16": re = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]"); break;
            }
            return re.IsMatch(strinput);
        }
        //根据数据对象刷新起始地址限定参数
        private void DevStartAddreRefresh()
        {
            string objlen = "";
            // The DB entry stands for every DB object, so its limits come from the node named DB0
            // and the DB number box is shown; other objects use the node with their own name.
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                objlen = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xnd = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode rootnd in xnd)
                {
                    try
                    {
                        // The object name is read inside the loop's try, so a null selection
                        // throws and the catch skips that format node instead of stopping the
                        // refresh.
                        if (objlen != "DB0") objlen = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == rootnd.Name)
                        {
                            foreach (XmlNode nd in rootnd)
                            {
                                if (nd.Name == objlen)
                                {
                                    // Object-level increment and decimal count replace the
                                    // format-level ones only when the format's own increment is
                                    // "1"; any other format increment is kept for all its objects.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try { OrderPrtol.Increment = nd.Attributes["increment"].Value; }
                                        catch { OrderPrtol.Increment = "1"; }
                                        try { OrderPrtol.MaxDecimalNum = nd.Attributes["maxDecimalNum"].Value; }
                                        catch { OrderPrtol.MaxDecimalNum = "7"; }
                                    }
                                    // Each missing child element makes SelectSingleNode return
                                    // null, and the catch supplies the default: radix 10, start
                                    // value 0, not read-only, mapped name equal to the node's own
                                    // name, ValueMin 0 and no ValueMax.
                                    try { OrderPrtol.ViewPower = nd.SelectSingleNode("ViewPower").InnerXml; }
                                    catch { OrderPrtol.ViewPower = "10"; }
                                    try { OrderPrtol.StartValue = nd.SelectSingleNode("StartValue").InnerXml; }
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try { OrderPrtol.ReadOnly = nd.SelectSingleNode("ReadOnly").InnerXml; }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try { OrderPrtol.MapObjectName = nd.SelectSingleNode("MapObject").Attributes["name"].Value; }
                                    catch { OrderPrtol.MapObjectName = nd.Name; }
                                    try { OrderPrtol.ValueMin = nd.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml; }
                                    catch { OrderPrtol.ValueMin = "0"; }
                                    try { OrderPrtol.ValueMax = nd.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml; }
                                    catch { OrderPrtol.ValueMax = ""; }

                                    break;
                                }
                            }
                            // Revalidates the address already typed against the limits just
                            // loaded; an address outside them is reset to the new StartValue.
                            CheckDevOffInt();
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                // With increment 0.1 the decimal part is chosen from 0 to
                                // MaxDecimalNum inclusive, so MaxDecimalNum 7 gives eight items, 0
                                // through 7. Other increments disable the decimal box, and
                                // ParseOffAddr and GetShowObjName then leave the decimal part out.
                                for (int i = System.Convert.ToInt32(OrderPrtol.MaxDecimalNum), j = 0; j <= i; j++)
                                {
                                    cmbxDevOffDeci.Items.Add(j);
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
        //数据格式选择改变
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Object names are refreshed first, so the address limits and value types follow
                // the new format before the ABox area letter changes.
                DataObjNameRefresh();
                if (cmbxObjFormat.SelectedValue != null)
                {
                    // Bit formats go to area M and all others to area D, matching the ABoxObj that
                    // BtnOK_Click assigns on save.
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                    {
                        lbAboxObjType.Content = "M";
                    }
                    else
                    {
                        lbAboxObjType.Content = "D";
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //数据对象选择改变
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DevStartAddreRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //输入起始地址（预输入）
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Shared by tbxDevOffInt and tbxDBOffset, so the DB number is filtered with the
                // same radix as the start address.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //输入起始地址（输入完成）
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Also runs when tbxDBOffset loses focus, and then still checks, and may reset,
                // the start address box.
                CheckDevOffInt();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        //MQTT数据类型改变
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as when RefreshMDataType clears the list, throws on ToString,
                // and the empty catch ignores it. Choosing string enables the length box with a
                // default of 1; other types clear and disable it.
                if (cmbxMqttType.SelectedItem.ToString() == "string")
                {
                    nbxMTypeLen.Number = 1;
                    nbxMTypeLen.IsEnabled = true;
                }
                else
                {
                    nbxMTypeLen.Text = "";
                    nbxMTypeLen.IsEnabled = false;
                }

            }
            catch (Exception)
            {
            }
        }
        //mqtt触发器改变
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The condition fields are reset only while a value type is selected; InitShow
                // chooses the type before the trigger, so this guard passes there.
                if (cmbxMqttType.SelectedIndex >= 0)
                {
                    if (cmbxTrigger.SelectedIndex == 1)//更加丰富的触发条件
                    {
                        // Switching to Condition starts with the range relation (index 1) from 0
                        // to 99999999999; the other triggers clear and disable the condition
                        // fields.
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                    else//值变化时和定时间隔时
                    {
                        cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;
                    }
                }
                // Condition and FixTime need a publish interval, which defaults to 5 seconds when
                // the box is empty. ValueChange, or no trigger selected (index -1), clears and
                // disables the box.
                if (cmbxTrigger.SelectedIndex > 0)//不是值变化时启用发布时间
                {

                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }

            }
            catch
            {

            }
        }
        //发布时间改变
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Caps the interval at 65535 as the user types, so 70000 becomes 65535;
                // PubTimeCheck still rejects values below 1.
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
            }
            catch
            {

            }
        }
        //指令名称检测
        private void OrdNameCheck()
        {
            // Checks run in this order: not empty, allowed characters per IsChineseName03, at most
            // 20 bytes as counted by GetByteLength, not purely numeric, and not used by another
            // topic of the selected device. Each failure throws a message in the current language.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    if (string.IsNullOrEmpty(tbxOrdName.Text)) { throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty")); }
                    // Keeping the topic's current name on its own device skips the numeric and
                    // duplicate checks, so editing a topic without renaming it is not reported as
                    // a duplicate of itself.
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;
                    // An empty result from GetDelIndexName is taken as a purely numeric name, as
                    // the thrown message says.
                    string hintname = UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic.CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(hintname)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    // Only the selected device's MonitorTopicGroup is searched; ComDevObj must be
                    // set, otherwise this loop throws.
                    foreach (ComTopic item in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == item.CmdName) throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                    }
                }
                else { throw new Exception(MLanguage.Switch("指令名称只允许数字、花括号、字母和汉字", "Only Numbers, letters and characters are allowed in order names")); }

            }
            else { throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty")); }
        }
        //起始地址检测
        private void StartAddreCheck()
        {
            // Relies on CheckDevOffInt, which also resets the address box to StartValue on
            // failure, so the user sees the start value after this error.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }
        //获取PLC对象数量
        private int GetPLCObjNum()
        {
            // Maps value type and format to the number of device objects one value occupies. In
            // Word, bool and enum take 1, Int32 and float take 2, and date and double take 4;
            // string takes its length. A type and format pair not covered, or no type selected,
            // reaches the exception at the bottom.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string cltype = cmbxMqttType.SelectedValue.ToString();
                if (cltype == "bool" || cltype == "INT8U" || cltype == "INT8S") return 1;
                else if (cltype == "INT16U" || cltype == "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    else return 1;
                }
                else if (cltype == "INT32U" || cltype == "Int32" || cltype == "float")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                    }
                }
                else if (cltype == "date" || cltype == "double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8;
                        case "WORD": return 4;
                        case "DWORD": return 2;
                    }
                }
                else if (cltype == "string")
                {
                    // The string length must be 1 to 100 and is returned directly as the object
                    // count.
                    int len = System.Convert.ToInt32(nbxMTypeLen.Number);
                    if (len < 1 || len > 100) throw new Exception("string取值长度为1-100，请重新填写！");
                    return len;
                }
            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        //PLC对象数量检测
        private void PLCObjNumCheck()
        {
            // With maxNumOneCmd 1 in the protocol, a float in Word needs 2 objects and is
            // rejected.
            int plcnum = GetPLCObjNum();
            if (plcnum > System.Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            // Converting the DB number rejects empty, negative or non-numeric text by throwing,
            // and BtnOK_Click reports that as a format error; the box is only checked while the DB
            // object is selected.
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                UInt32 offsetaddr = System.Convert.ToUInt32(this.tbxDBOffset.Text);
            }
        }
        //触发条件最值检测
        private void MinMaxCheck()
        {
            // Only the Condition trigger uses the bounds; an equal minimum and maximum pass.
            if (cmbxTrigger.SelectedIndex == 1)
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }
        //发布时间检测
        private void PubTimeCheck()
        {
            if (nbxPubTime.IsEnabled)
            {
                // A disabled box, as with the ValueChange trigger, is not checked; otherwise the
                // interval must be 1 to 65535 seconds.
                if (1 <= nbxPubTime.Number && nbxPubTime.Number <= 65535) return;
                else throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }
        //备注检测
        private void OrderNoteCheck()
        {
            // Skipped while the note box is not visible. A single "-" is accepted as it is; any
            // other note must pass IsXMLDocStr and fit in 20 bytes as counted by GetByteLength.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }
        //西门子约束检测数据格式
        private void SiemensCheck()
        {
            // Applies only when the device's protocol file name contains the tested marker,
            // compared case-insensitively. The type from GetMqttObjType is checked mapped back to
            // its display name. Under Word it must contain INT16U or enum, and under DWORD it must
            // contain INT32U, Int32 or float; Bit is not restricted.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string sieobjtype = ConvertPeltaroTypeToTianYI(GetMqttObjType());
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!sieobjtype.Contains("INT16U") && !sieobjtype.Contains("enum"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!sieobjtype.Contains("INT32U") && !sieobjtype.Contains("Int32") && !sieobjtype.Contains("float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }
        //解析注册地址
        private string ParseOffAddr()
        {
            // Turns the typed start address into the device offset stored in ObjOffset. When
            // StartValue is not "0" the address is rebased: if SysConvert gives 5 for the text and
            // 1 for StartValue, ValueMin 0 yields "4". Otherwise ValueMin is added and, with
            // increment 0.1, the decimal part is appended, so 100 with ValueMin 0 and decimal 3
            // gives "100.3".
            string offint = tbxDevOffInt.Text;
            string offaddr = PrtolNode.SysConvert(offint, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                // The rebased branch returns only the integer result; no decimal part is appended
                // here.
                string stavl = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long caddr = System.Convert.ToInt64(offaddr) - System.Convert.ToInt64(stavl);
                return (caddr + System.Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string outaddr = (System.Convert.ToInt64(offaddr) + System.Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1") return outaddr + "." + cmbxDevOffDeci.Text;
                else return outaddr;
            }
        }
        //获取mqtt对象数量
        private string GetMqttCount()
        {
            // The count is fixed at "1", the same value BtnOK_Click writes to MqttNum, and it
            // feeds the ABox size calculations.
            return "1";
        }
        //天翼类型转设备类型
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            // The inverse of ConvertPeltaroTypeToTianYI, giving the device-side names stored in
            // MqttType. "enum" gives "INT16S", "date" gives "INT64S", "string[20]" gives
            // "Char[20]" and a bare "string" gives "Char"; null, empty or unknown names give an
            // empty string.
            if (string.IsNullOrEmpty(tianyitype)) return "";
            else if (tianyitype == "Int32" || tianyitype == "INT32S")
            {
                return "INT32S";
            }
            else if (tianyitype == "enum" || tianyitype == "INT16S")
            {
                return "INT16S";
            }
            else if (tianyitype == "float" || tianyitype == "Float")
            {
                return "Float";
            }
            else if (tianyitype == "double" || tianyitype == "Double")
            {
                return "Double";
            }
            else if (tianyitype == "bool" || tianyitype == "BOOL")
            {
                return "BOOL";
            }
            else if (tianyitype == "string" || tianyitype.Contains("string["))
            {
                return tianyitype.Replace("string", "Char");
            }
            else if (tianyitype == "Char[]" || tianyitype.Contains("Char["))
            {
                return tianyitype;
            }
            else if (tianyitype == "date" || tianyitype == "INT64S")
            {
                return "INT64S";
            }
            else return "";//返回空值
        }
        //解析mqtt对象类型
        private string GetMqttObjType()
        {
            // A bare "string" converts to "Char" with no length, so any Char result is rebuilt
            // from the length box: string with length 20 gives "Char[20]". This throws when no
            // type is selected.
            string mqtttype = ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());
            if (mqtttype.Contains("Char"))
                return "Char[" + nbxMTypeLen.Number.ToString() + "]";//判断是否为字符串数据类型
            else return mqtttype;
        }
        //解析ABOX偏移量（使用自动分配）
        private string AboxObjOffParse()
        {
            try
            {
                // Automatic allocation. Bit topics go to area M and the others to area D. When
                // there are no topics, or the highest end address in the area is 9 or less, the
                // result is "10". Otherwise the slot after the highest end address is used, unless
                // the new topic would end past LoadParam.Init.ABoxMaxAddr; in that case a gap
                // between existing topics is searched.
                List<ComTopic> TotalComtopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    if (TotalComtopic.Count > 0)
                    {
                        // maxnum becomes the highest ABoxEndAdder among topics in the target area,
                        // or stays 0 when the area has none.
                        int maxnum = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic item in TotalComtopic)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > maxnum)
                                {
                                    maxnum = item.ABoxEndAdder;
                                    continue;
                                }
                            }
                            if (maxnum <= 9)
                            {
                                return "10";
                            }
                            // NewTopic models the topic to be placed, so its end address and
                            // NumABox for the chosen format, type and count can be read; it is a
                            // local object and is not added anywhere.
                            ComTopic NewTopic = new ComTopic();
                            NewTopic.ABoxObj = "M";
                            NewTopic.ObjFormat = "Bit";
                            NewTopic.MqttType = GetMqttObjType();
                            NewTopic.MqttNum = GetMqttCount();
                            NewTopic.ABoxOffset = (maxnum + 1).ToString();
                            // With the highest M end at 200 the candidate starts at 201, and it is
                            // used unless its end passes ABoxMaxAddr.
                            if (NewTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> abtuiList = new List<ComTopic>();
                                // A fixed one-value bool entry at offset 9 is put first, giving
                                // the search a lower bound below the real topics. The copies carry
                                // only the fields that define a topic's address range.
                                ComTopic zeroTopic = new ComTopic();
                                zeroTopic.ABoxObj = "M";
                                zeroTopic.ObjFormat = "Bit";
                                zeroTopic.ABoxOffset = "9";
                                zeroTopic.MqttType = "bool";
                                zeroTopic.MqttNum = "1";
                                abtuiList.Add(zeroTopic);
                                foreach (ComTopic item in TotalComtopic)
                                {
                                    if (item.ABoxObj == "M")
                                    {
                                        ComTopic temptopic = new ComTopic();
                                        temptopic.ABoxObj = item.ABoxObj;
                                        temptopic.ObjFormat = item.ObjFormat;
                                        temptopic.ABoxOffset = item.ABoxOffset;
                                        temptopic.MqttType = item.MqttType;
                                        temptopic.MqttNum = item.MqttNum;
                                        abtuiList.Add(temptopic);
                                    }
                                }
                                // Sorted with ComTopic's comparison; each adjacent pair then gives
                                // freenum, the distance from one end to the next start. An end of
                                // 20 followed by a start of 30 gives 10, so a topic whose NumABox
                                // is under 10 is placed at 21. Pairs are examined from index 0 up
                                // to Count-2.
                                abtuiList.Sort();
                                for (int i = 0; i < abtuiList.Count - 1; i++)
                                {
                                    int freenum = abtuiList[i + 1].ABoxStartAdder - abtuiList[i].ABoxEndAdder;
                                    if (freenum > NewTopic.NumABox)
                                    {
                                        return (abtuiList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // Reached when no examined gap is larger than NumABox.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (maxnum + 1).ToString();
                        }
                        else
                        {
                            // The same search as the bit case, for area D, with a one-value enum
                            // entry in Word at offset 9 as the lower bound.
                            foreach (ComTopic item in TotalComtopic)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > maxnum)
                                {
                                    maxnum = item.ABoxEndAdder;
                                    continue;
                                }
                            }
                            if (maxnum <= 9)
                            {
                                return "10";
                            }
                            ComTopic NewTopic = new ComTopic();
                            NewTopic.ABoxObj = "D";
                            NewTopic.ObjFormat = cmbxObjFormat.Text;
                            NewTopic.MqttType = GetMqttObjType();
                            NewTopic.MqttNum = GetMqttCount();
                            NewTopic.ABoxOffset = (maxnum + 1).ToString();
                            if (NewTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> abtuiList = new List<ComTopic>();
                                ComTopic zeroTopic = new ComTopic();
                                zeroTopic.ABoxObj = "D";
                                zeroTopic.ObjFormat = "Word";
                                zeroTopic.ABoxOffset = "9";
                                zeroTopic.MqttType = "enum";
                                zeroTopic.MqttNum = "1";
                                abtuiList.Add(zeroTopic);
                                foreach (ComTopic item in TotalComtopic)
                                {
                                    if (item.ABoxObj == "D")
                                    {
                                        ComTopic temptopic = new ComTopic();
                                        temptopic.ABoxObj = item.ABoxObj;
                                        temptopic.ObjFormat = item.ObjFormat;
                                        temptopic.ABoxOffset = item.ABoxOffset;
                                        temptopic.MqttType = item.MqttType;
                                        temptopic.MqttNum = item.MqttNum;
                                        abtuiList.Add(temptopic);
                                    }
                                }
                                abtuiList.Sort();
                                for (int i = 0; i < abtuiList.Count - 1; i++)
                                {
                                    int freenum = abtuiList[i + 1].ABoxStartAdder - abtuiList[i].ABoxEndAdder;
                                    if (freenum > NewTopic.NumABox)
                                    {
                                        return (abtuiList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (maxnum + 1).ToString();
                        }
                    }
                    else { return "10"; }
                }
                else
                {
                    // Edit case: NewTopic describes the edited settings. If they need no more ABox
                    // space than the topic has now and the format is unchanged, the current offset
                    // is kept, so the topic does not move.
                    ComTopic NewTopic = new ComTopic();
                    NewTopic.ObjFormat = cmbxObjFormat.Text;
                    NewTopic.MqttType = GetMqttObjType();
                    NewTopic.MqttNum = GetMqttCount();
                    if (NewTopic.NumABox <= ComTopicObj.NumABox && NewTopic.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    else
                    {
                        // The edited topic is itself in the list, so at least two topics are
                        // needed for another to exist; otherwise "10" is returned.
                        if (TotalComtopic.Count > 1)
                        {
                            int maxnum = 0;
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (ComTopic item in TotalComtopic)
                                {
                                    // The edited topic is left out of the highest-address search
                                    // both by reference and by its end address, so its old slot
                                    // does not push the new one further up; any other topic ending
                                    // at the same address is left out too while the edited topic is
                                    // in M.
                                    if (item.ABoxObj == "M" && item.ABoxEndAdder > maxnum && item != ComTopicObj)
                                    {
                                        if (ComTopicObj.ABoxObj != "M" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxnum = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                if (maxnum <= 9)
                                {
                                    return "10";
                                }
                                NewTopic.ABoxObj = "M";
                                NewTopic.ObjFormat = "Bit";
                                NewTopic.MqttType = GetMqttObjType();
                                NewTopic.MqttNum = GetMqttCount();
                                NewTopic.ABoxOffset = (maxnum + 1).ToString();
                                if (NewTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> abtuiList = new List<ComTopic>();
                                    ComTopic zeroTopic = new ComTopic();
                                    zeroTopic.ABoxObj = "M";
                                    zeroTopic.ObjFormat = "Bit";
                                    zeroTopic.ABoxOffset = "9";
                                    zeroTopic.MqttType = "bool";
                                    zeroTopic.MqttNum = "1";
                                    abtuiList.Add(zeroTopic);
                                    foreach (ComTopic item in TotalComtopic)
                                    {
                                        if (item.ABoxObj == "M" && ComTopicObj != item)
                                        {
                                            ComTopic temptopic = new ComTopic();
                                            temptopic.ABoxObj = item.ABoxObj;
                                            temptopic.ObjFormat = item.ObjFormat;
                                            temptopic.ABoxOffset = item.ABoxOffset;
                                            temptopic.MqttType = item.MqttType;
                                            temptopic.MqttNum = item.MqttNum;
                                            abtuiList.Add(temptopic);
                                        }
                                    }
                                    abtuiList.Sort();
                                    for (int i = 0; i < abtuiList.Count - 1; i++)
                                    {
                                        int freenum = abtuiList[i + 1].ABoxStartAdder - abtuiList[i].ABoxEndAdder;
                                        if (freenum > NewTopic.NumABox)
                                        {
                                            return (abtuiList[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                            else
                            {
                                foreach (ComTopic item in TotalComtopic)
                                {
                                    // In area D only the end-address comparison leaves the edited
                                    // topic out.
                                    if (item.ABoxObj == "D" && item.ABoxEndAdder > maxnum)
                                    {
                                        if (ComTopicObj.ABoxObj != "D" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxnum = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                if (maxnum <= 9)
                                {
                                    return "10";
                                }
                                NewTopic.ABoxObj = "D";
                                NewTopic.ObjFormat = cmbxObjFormat.Text;
                                NewTopic.MqttType = GetMqttObjType();
                                NewTopic.MqttNum = GetMqttCount();
                                NewTopic.ABoxOffset = (maxnum + 1).ToString();
                                if (NewTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> abtuiList = new List<ComTopic>();
                                    ComTopic zeroTopic = new ComTopic();
                                    zeroTopic.ABoxObj = "D";
                                    zeroTopic.ObjFormat = "Word";
                                    zeroTopic.ABoxOffset = "9";
                                    zeroTopic.MqttType = "enum";
                                    zeroTopic.MqttNum = "1";
                                    abtuiList.Add(zeroTopic);
                                    foreach (ComTopic item in TotalComtopic)
                                    {
                                        if (item.ABoxObj == "D" && ComTopicObj != item)
                                        {
                                            ComTopic temptopic = new ComTopic();
                                            temptopic.ABoxObj = item.ABoxObj;
                                            temptopic.ObjFormat = item.ObjFormat;
                                            temptopic.ABoxOffset = item.ABoxOffset;
                                            temptopic.MqttType = item.MqttType;
                                            temptopic.MqttNum = item.MqttNum;
                                            abtuiList.Add(temptopic);
                                        }
                                    }
                                    abtuiList.Sort();
                                    for (int i = 0; i < abtuiList.Count - 1; i++)
                                    {
                                        int freenum = abtuiList[i + 1].ABoxStartAdder - abtuiList[i].ABoxEndAdder;
                                        if (freenum > NewTopic.NumABox)
                                        {
                                            return (abtuiList[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                        }
                        else
                        {
                            return "10";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including lack of space or no selected type, is rethrown with a
                // data-processing prefix, which BtnOK_Click shows under its format-check heading.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
        //解析ABOX偏移量（无分配）
        private string AboxObjOffParse(long objaddr)
        {
            // Manual allocation: the typed address must be 0 to 99999. This check sits outside the
            // try, so its message gets no data-processing prefix.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                // The typed address is returned unchanged unless the new topic's closed range from
                // start to end meets any topic of the same area, M for bit and D otherwise.
                List<ComTopic> TotalComtopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                if (ComTopicObj.Parent == null)
                {
                    if (TotalComtopic.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // newtopic gets the format, type, count and typed offset so that its
                            // start and end addresses can be compared.
                            ComTopic newtopic = new ComTopic();
                            newtopic.ObjFormat = cmbxObjFormat.Text;
                            newtopic.MqttType = GetMqttObjType();
                            newtopic.MqttNum = GetMqttCount();
                            newtopic.ABoxOffset = objaddr.ToString();
                            foreach (var item in TotalComtopic)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    // Together the four tests catch any overlap of closed ranges,
                                    // including ranges that only touch. An existing topic at 10 to
                                    // 11 and a new one at 11 to 12 meet in the first test, while a
                                    // new one starting at 12 passes.
                                    if (item.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic newtopic = new ComTopic();
                            newtopic.ObjFormat = cmbxObjFormat.Text;
                            newtopic.MqttType = GetMqttObjType();
                            newtopic.MqttNum = GetMqttCount();
                            newtopic.ABoxOffset = objaddr.ToString();
                            foreach (var item in TotalComtopic)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                    }
                    else
                    {
                        // No topics exist yet, so any address within the range is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic newtopic = new ComTopic();
                        newtopic.ObjFormat = cmbxObjFormat.Text;
                        newtopic.MqttType = GetMqttObjType();
                        newtopic.MqttNum = GetMqttCount();
                        newtopic.ABoxOffset = objaddr.ToString();
                        foreach (var item in TotalComtopic)
                        {
                            // When editing, the edited topic itself is skipped, so its own current
                            // slot is not counted as occupied.
                            if (item.ABoxObj == "M" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (item.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic newtopic = new ComTopic();
                        newtopic.ObjFormat = cmbxObjFormat.Text;
                        newtopic.MqttType = GetMqttObjType();
                        newtopic.MqttNum = GetMqttCount();
                        newtopic.ABoxOffset = objaddr.ToString();
                        foreach (var item in TotalComtopic)
                        {
                            if (item.ABoxObj == "D" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (item.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
        //获取对象名称
        private string GetPlcObjName()
        {
            // A DB object is named by the typed block number, so a map name of DB0 with 5 typed
            // gives "DB5"; other objects use the MapObject name from the protocol.
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }
        //获取PLC显示对象代号
        private string GetShowObjName()
        {
            // Builds the display form object-address, with a decimal part when the decimal box is
            // enabled: object DB with block 5 and address 20.3 gives "DB5-20.3". Without a decimal
            // part the address is upper-cased, so "1a" becomes "1A".
            string objname = "";
            if (cmbxObjName.Text.Contains("DB")) objname = "DB" + tbxDBOffset.Text;
            else objname = cmbxObjName.Text;
            if (cmbxDevOffDeci.IsEnabled)
                return objname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return objname + "-" + tbxDevOffInt.Text.ToUpper();
        }
        //取消
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here leaves IsEdit false and the topic unchanged.
            this.Close();
        }
        //确定
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Saving runs in three stages, each ending the handler with a message on failure:
            // validation, then address computation, then writing the topic. No field of
            // ComTopicObj changes before the third stage.
            try
            {
                // The checks run in a fixed order and stop at the first failure; the name check
                // and SiemensCheck both read ComDevObj.
                OrdNameCheck();//指令名称检测
                StartAddreCheck();//起始地址检测
                PLCObjNumCheck();//PLC对象数量检测
                MinMaxCheck();
                PubTimeCheck();
                OrderNoteCheck();
                SiemensCheck();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            string plcoffset, aboxoffset;
            try
            {
                // The ABox address comes from automatic allocation or from the typed value,
                // depending on the shared auto-allot flag.
                plcoffset = ParseOffAddr();
                if (LoadParam.Init.IsAutoAllot)
                    aboxoffset = AboxObjOffParse();
                else
                    aboxoffset = AboxObjOffParse(this.nbxAboxOff.Number);
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            try
            {
                if (ComTopicObj.Parent == null)
                {
                    // Only a new topic gets a fresh command ID; an edited topic keeps its own.
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }
                ComTopicObj.ABoxOffset = aboxoffset;
                ComTopicObj.CmdName = tbxOrdName.Text;
                // CmdType follows the object's ReadOnly flag from the protocol: TRUE in any letter
                // case gives RO, and anything else gives RW.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = plcoffset;
                ComTopicObj.ShowObj = GetShowObjName();
                // The area letter follows the format the same way as the label set in
                // CmbxDataFormat_SelectionChanged: Bit gives M and all others D.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";
                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.MqttNum = "1";
                ComTopicObj.PublishMode = "Efficient";
                // The inverse of the mapping in InitShow; with no trigger selected, Triggermode
                // keeps its previous value.
                if (cmbxTrigger.SelectedIndex == 0) ComTopicObj.Triggermode = "ValueChange";
                else if (cmbxTrigger.SelectedIndex == 1) ComTopicObj.Triggermode = "Condition";
                else if (cmbxTrigger.SelectedIndex == 2) ComTopicObj.Triggermode = "FixTime";
                // The boxes are stored as typed, so a disabled field stores the empty text it was
                // cleared to.
                ComTopicObj.Intervaltime = nbxPubTime.Text;
                ComTopicObj.Maxvalue = nbxMaxValue.Text;
                ComTopicObj.Minvalue = nbxMinValue.Text;
                // The selected index is stored one-based; a disabled condition has no selection
                // (-1), which stores "0".
                ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                ComTopicObj.Note = tbxNote.Text;//备注
                                                //移除后再添加（排序）
                if (ComTopicObj.Parent == null)
                {
                    // A new topic is taken out of TianYiIotTopic and an edited one out of its
                    // current device, before it is added to the selected device below.
                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }
                // Both lists are taken after the removal, so neither contains this topic; nowUpins
                // is a separate list holding the same topic objects as TianYiIotTopic.
                List<ComTopic> preTiansun = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                List<ComTopic> preUpins = AboxInfo.Init.TopicParam.TianYiIotTopic;
                List<ComTopic> nowUpins = new List<ComTopic>();
                foreach (ComTopic item in preUpins) { nowUpins.Add(item); }
                // IsUpinstruct receives the selected device, the copy of TianYiIotTopic, the
                // monitor topic list and the updated topic before the topic is added to that
                // device.
                TianYiInstructRefresh.IsUpinstruct(ComDevObj, nowUpins, preTiansun, ComTopicObj);
                ComDevObj.MonitTopicAdd(ComTopicObj);
                // Set only on this successful path, just before closing.
                IsEdit = true;
                Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
