/*
 * Edits one command-response topic. When the window loads, the form is filled from the topic given
 * to the constructor. The device, data-format and data-object combo boxes then cascade: each
 * selection refills the next list and reads limits from the device's protocol XML into OrderPrtol,
 * and the start-address boxes are filtered and range-checked against those limits. On OK a chain
 * of checks runs, then the device offset and a gateway (Abox) offset are worked out. The Abox
 * offset is either picked automatically from all saved topics or, when typed in, checked for
 * overlap. The topic is then rewritten and moved into the chosen device's group, while Cancel or
 * the close rectangle leave it untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using System.Xml;
using System.Collections.Generic;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S40CmdResponseTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S40CmdResponseTopicSet : Window
    {
        /// <summary>
        /// Stays false when the window closes through Cancel, the close rectangle or a failed save;
        /// only a completed OK, after the topic has been added to its device, sets it to true.
        /// </summary>
        public bool IsEdit = false;
        //设备参数信息
        private ComTopic ComTopicObj;   //指令属性设置
        /// <summary>
        /// Filled by InitShow from the whole configuration; cmbxDevNmae holds the same names in the
        /// same order, and the selection handler looks the device up again by name in this list.
        /// </summary>
        List<ComDevice> DeviceList;     //通信设备列表副本
        /// <summary>
        /// Device currently selected, set by cmbxDevNmae_SelectionChanged and null until a name
        /// matches; it is read by the name-uniqueness check and the Siemens check, and it finally
        /// receives the topic in BtnOK_Click.
        /// </summary>
        private ComDevice ComDevObj;    //通信设备副本
        /// <summary>
        /// Protocol XML of the selected device, replaced on every device change; its children under
        /// /Info/DataFormat drive the object list, the address limits, the number base and the
        /// decimal combo.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();//通信协议副本

        /// <summary>
        /// Collects the limits read from the protocol XML for the current format and object. It is
        /// reused across selections, so a field that the latest refresh did not reach keeps the
        /// value from an earlier one.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// Increment of the selected data format as read by DataObjNameRefresh. It is kept apart
        /// from OrderPrtol.Increment, which DevStartAddreRefresh may overwrite, because that method
        /// consults the format's own value to decide whether object-level limits apply.
        /// </summary>
        string DataFormatIncrement = "";

        //初始化设备参数
        public S40CmdResponseTopicSet(ComTopic comtopicobj)
        {
            InitializeComponent();
            // The constructor only stores the topic; the form is filled in Window_Loaded, so
            // errors there are shown in a hint instead of failing construction.
            ComTopicObj = comtopicobj;
        }
        
        //显示设置的信息
        private void InitShow()
        {
            // The switch and the manual address row follow the shared LoadParam IsAutoAllot
            // setting, which the switch handler writes, so the mode last chosen in any dialog is
            // what this one opens with.
            if (BoxV2_02_Aiot.Business.LoadParam.Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                // In automatic mode the address row is hidden because BtnOK_Click then calls the
                // parameterless AboxObjOffParse, which finds the address itself.
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                // In manual mode the row is shown so nbxAboxOff can be typed; BtnOK_Click passes
                // that number to the overload that checks it for overlap.
                gridAboxObj.Visibility = Visibility.Visible;
            }

            //指令类型
            tbxServeType.Text = "指令下发响应";
            //服务标识
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier;
            //属性标识
            if (ComTopicObj.TianYiType == "Property")
            {
                // Property topics show the property identifier, and Parameters topics relabel the
                // row and show the parameter identifier.
                lbPropertyId.Content = "属性标识：";
                tbxPropertyId.Text = ComTopicObj.TianYiPropertyIdentifier;
            }
            else if (ComTopicObj.TianYiType == "Parameters")
            {
                lbPropertyId.Content = "参数标识：";
                tbxPropertyId.Text = ComTopicObj.TianYiParameterIdentifier;
            }
            else
            {
                // Any other topic type falls back to the property identifier, and the label keeps
                // whatever text it had.
                tbxPropertyId.Text = ComTopicObj.TianYiPropertyIdentifier;
            }

            //指令名称
            tbxOrdName.Text = ComTopicObj.CmdName;
            //通信设备
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            // Names are added in list order, so the combo index and the DeviceList index agree;
            // the selection made below is what starts the cascade of lists.
            foreach (ComDevice cdobj in DeviceList)
            {
                cmbxDevNmae.Items.Add(cdobj.DeviceName);
            }
            // A null Parent means a new topic. Selecting the first device raises
            // cmbxDevNmae_SelectionChanged, which fills the Bit/Word list and selects Bit; that
            // fills the object list and the type list, so defaults exist before anything else is
            // set.
            if (ComTopicObj.Parent == null)
            {
                cmbxDevNmae.SelectedIndex = 0;
                // A new topic may already carry a type in the stored naming. Any type that does
                // not convert to bool switches the format to Word (index 1 of Bit, Word), so the
                // rebuilt type list holds the matching entry; e.g. INT32S converts to Int32,
                // selects Word, then selects Int32.
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    if (!ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    // A Char[n] type converts to string[n], which is not an item in the list, so
                    // the plain "string" entry is selected instead; e.g. Char[10] becomes
                    // string[10] and the string entry is chosen.
                    if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                    {
                        cmbxMqttType.SelectedItem = "string";
                    }
                    else
                    {
                        // Other types are selected by their converted name; a name missing from
                        // the list leaves no selection.
                        cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);
                    }
                }
            }
            else
            {
                // An existing topic restores device, format and object in that order. Each
                // assignment can raise the handler that rebuilds the next list, so the next value
                // is looked up in a list that already belongs to the new selection.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;
                // ShowOffsetNum holds the address as shown. A dot splits it into the integer part
                // and the decimal choice; e.g. "100.3" puts 100 in tbxDevOffInt and 3 in
                // cmbxDevOffDeci.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    // Without a dot the whole value is the integer address, and the decimal combo
                    // keeps the choice made by DevStartAddreRefresh.
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = "string";
                    // The type is selected first because cmbxMqttType_SelectionChanged resets the
                    // length to 1. The saved length is written afterwards by stripping the
                    // brackets; e.g. Char[16] puts 16 in nbxMTypeLen.
                    nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    // Non-string types are selected by their display name, for example Float
                    // becomes float.
                    cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);
                }
            }
            tbxNote.Text = ComTopicObj.Note;
        }
        /// <summary>
        /// Maps a stored type name to the name shown in cmbxMqttType, and accepts either spelling.
        /// For example INT32S or Int32 give Int32, INT16S gives enum, INT64S gives date, and
        /// Char[8] gives string[8]. Empty or unknown input yields an empty string;
        /// ConvertTianYITypeToPeltaro maps the other way for saving.
        /// </summary>
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            if (string.IsNullOrEmpty(xinjetype)) return "";
            else if (xinjetype == "INT32S" || xinjetype == "Int32") //int   
            {
                return "Int32";
            }
            else if (xinjetype == "INT16S" || xinjetype == "enum")
            {
                return "enum";
            }
            else if (xinjetype == "Float" || xinjetype == "float")//float
            {
                return "float";
            }
            else if (xinjetype == "Double" || xinjetype == "double")
            {
                return "double";
            }
            else if (xinjetype == "BOOL" || xinjetype == "bool") //bool
            {
                return "bool";
            }
            else if (xinjetype == "Char[]" || xinjetype.Contains("Char["))//string
            {
                // Only the word is replaced and the bracketed length is kept, so Char[] gives
                // string[] and Char[20] gives string[20].
                return xinjetype.Replace("Char", "string");
            }
            else if (xinjetype == "string" || xinjetype.Contains("string["))
            {
                // Names already in display form pass through unchanged, brackets included.
                return xinjetype;
            }
            else if (xinjetype == "INT64S" || xinjetype == "date")//DateTime
            {
                return "date";
            }
            else return "";
        }

        /// <summary>
        /// Any exception from filling the form is shown in a hint. The window stays open with
        /// whatever had been filled before the failure.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitShow();
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every title-bar rectangle shares this handler and is told apart by its Name.
            Rectangle rec = sender as Rectangle;

            switch (rec.Name)
            {
                //最小化
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    return;
                //最大化
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    return;
                //关闭
                case "recCloseWin":
                    // Closing here discards all edits, because nothing is written to ComTopicObj
                    // before OK, and IsEdit stays false.
                    this.Close();
                    return;
            }
        }
        //鼠标拖动窗口
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed; the empty catch ignores
            // that, so a click that ends early simply does nothing.
            try { this.DragMove(); } catch { }
        }
        //禁用textbox
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                if (tb.IsEnabled)
                {
                    tb.Background = System.Windows.Media.Brushes.Transparent;
                    tb.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    tb.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tb.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7E7E7E"));
                    // Disabling a box greys it and also clears its text, so a box that is enabled
                    // again starts empty.
                    tb.Text = "";
                }
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        //自动布局
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mode is written straight into the shared setting. It therefore decides which
            // Abox offset method OK uses, and it stays in force even if this dialog is cancelled.
            if (swbtnAutoallot.ShowStatue)
            {
                BoxV2_02_Aiot.Business.LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                BoxV2_02_Aiot.Business.LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }

        //选择的设备修改
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The device is matched by name; if two devices share a name, the first in
                // DeviceList wins.
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;
                foreach (ComDevice cd in DeviceList)
                {
                    if (cd.DeviceName == devname)
                    {
                        ComDevObj = cd;
                        // The protocol XML is loaded only for the matching device and replaces the
                        // previous device's XML.
                        XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }
                if (ComDevObj == null)
                {
                    // When no device matches, ComDevObj stays null and the format list is not
                    // rebuilt; the message is shown by the catch below.
                    throw new Exception("通信设备匹配失败！");
                }

                // Clearing the list raises CmbxDataFormat_SelectionChanged with no selection, in
                // which case DataObjNameRefresh skips the XML and RefreshMDataType swallows its
                // null error. Selecting Bit afterwards raises it again and rebuilds everything
                // below for the new device.
                cmbxObjFormat.Items.Clear();
                cmbxObjFormat.Items.Add("Bit");
                cmbxObjFormat.Items.Add("Word");
                cmbxObjFormat.SelectedIndex = 0;
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        //刷新数据类型表
        private void RefreshMDataType()
        {
            try
            {
                cmbxMqttType.Items.Clear();
                // Bit allows only bool. Any other format offers the six register types, so the
                // lists contain only names that GetPLCObjNum and ConvertTianYITypeToPeltaro
                // handle.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("bool");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled = false;
                    cmbxMqttType.Items.Add("Int32");
                    cmbxMqttType.Items.Add("float");
                    cmbxMqttType.Items.Add("double");
                    cmbxMqttType.Items.Add("enum");
                    cmbxMqttType.Items.Add("string");
                    cmbxMqttType.Items.Add("date");
                }
                // Selecting the first entry raises cmbxMqttType_SelectionChanged, which enables or
                // clears the string-length box to match.
                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception) { }
        }

        //PLC映射对象刷新
        private void DataObjNameRefresh()
        {
            // Rebuilds the data-object list for the selected format from the protocol XML and
            // reads the format-level limits into OrderPrtol. Each missing attribute falls back to
            // a default: increment 1, 7 decimals, 99999 objects per command and scale 2.
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                // The selected format text must equal an element name directly under
                // /Info/DataFormat; for example, Word is looked up as a child element named Word.
                XmlNode RootNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode DataFormatNode in RootNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == DataFormatNode.Name)
                        {
                            //调取格式的输出递增
                            try
                            {
                                // A missing attribute makes the indexer return null, so reading
                                // Value throws, and that exception is what selects each default
                                // below.
                                OrderPrtol.Increment = DataFormatNode.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // This copy is what DevStartAddreRefresh checks before letting object
                            // nodes override the increment and decimal limit.
                            DataFormatIncrement = OrderPrtol.Increment;
                            //调取格式的小数位精度最大值
                            try
                            {
                                OrderPrtol.MaxDecimalNum = DataFormatNode.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            //调取格式的数量
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = DataFormatNode.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                // When a maxnum2 attribute is present, its value replaces the
                                // maxNumOneCmd value just read; when it is absent, the earlier
                                // value stays.
                                OrderPrtol.MaxNumOneCmd = DataFormatNode.Attributes["maxnum2"].Value;
                            }
                            catch { }
                            //调取格式的数值小数显示位数
                            try
                            {
                                OrderPrtol.ObjectNumScale = DataFormatNode.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            // Every child whose name contains DB collapses into a single "DB"
                            // entry, whose block number is then typed in tbxDBOffset; all other
                            // children are listed under their own element names.
                            foreach (XmlNode ObjectNode in DataFormatNode)
                            {
                                if (ObjectNode.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(ObjectNode.Name);
                                }
                            }
                            // Only the first format node with a matching name is used.
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, so the
                // object-level address limits are read before the type list is rebuilt below.
                cmbxObjName.SelectedIndex = 0;
            }
            // This also runs when no XML or no format is available, and in that case the type list
            // is left cleared.
            RefreshMDataType();
        }

        //检查起始地址
        private bool CheckDevOffInt()
        {
            // The range check runs only when both bounds are non-empty. Because a missing ValueMax
            // is stored as empty, an object without a ValueMax accepts any address.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text goes through PrtolNode.SysConvert with the object's ViewPower and
                // is compared with ShowValueMin and ShowValueMax, both ends inclusive. Text the
                // conversion cannot handle throws to the caller, which shows it.
                long devint = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= devint && devint <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range entry is replaced with the protocol's StartValue before
                    // false is returned, so the box already shows a valid start when the error
                    // message appears.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }

        //非法字符拒绝输入
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text contains a character outside the digits of the
            // current base; PreviewTextInput uses that as Handled to drop the keystroke. For
            // example, in base 8 a 9 is rejected, in base 16 a-f and A-F pass, and an unknown
            // ViewPower keeps decimal digits.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    reg = new System.Text.RegularExpressions.Regex(@"[^0-7]");
                    break;
                case "10":
                    reg = new System.Text.RegularExpressions.Regex(@"[^0-9]");
                    break;
                case "16":
                    reg = new System.Text.RegularExpressions.Regex(@"[^A-Fa-f0-9]");
                    break;
            }
            return reg.IsMatch(strinput);
        }

        //起始地址刷新
        private void DevStartAddreRefresh()
        {
            // Reads the object-level settings of the selected data object into OrderPrtol and
            // rebuilds the decimal combo. A DB selection is looked up under the node named DB0 and
            // shows the extra DB number box.
            string DbType = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                DbType = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;
            // The decimal choices are cleared up front, so with no matching node the combo stays
            // empty.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode RootNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode DataFormatNode in RootNode)
                {
                    try
                    {
                        // For non-DB objects the lookup name is the selected entry itself. A null
                        // selection throws here, and the empty catch moves on to the next format
                        // node.
                        if (DbType != "DB0") DbType = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == DataFormatNode.Name)
                        {
                            foreach (XmlNode ObjectNode in DataFormatNode)
                            {
                                if (ObjectNode.Name == DbType)
                                {
                                    // Object-level increment and decimal limits override the
                                    // format's values only when the format's increment was 1 or
                                    // missing. For example, a format with increment 0.1 keeps 0.1
                                    // whatever its object node says.
                                    if (DataFormatIncrement == "1")  //适用于首次修改，
                                    {
                                        //调取格式的输出递增
                                        try
                                        {
                                            OrderPrtol.Increment = ObjectNode.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        //调取格式的小数位精度最大值
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = ObjectNode.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    //调取格式的数值输出格式
                                    try
                                    {
                                        // Each child element read below falls back to a default
                                        // when missing: base 10, start value 0, writable, the
                                        // node's own name as mapped object, minimum 0 and no
                                        // maximum.
                                        OrderPrtol.ViewPower = ObjectNode.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    //调取格式的数值输出起始值
                                    try
                                    {
                                        OrderPrtol.StartValue = ObjectNode.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    //调取格式的指令读写权限
                                    try
                                    {
                                        OrderPrtol.ReadOnly = ObjectNode.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    //调取格式的映射对象名称
                                    try
                                    {
                                        // The name attribute of MapObject is what gets saved as
                                        // ObjName through GetPlcObjName; the list entry itself is
                                        // used only for the display label.
                                        OrderPrtol.MapObjectName = ObjectNode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = ObjectNode.Name;
                                    }
                                    //调取格式的映射检查最小值
                                    try
                                    {
                                        // ValueMin is added to the typed address in ParseOffAddr
                                        // and bounds the range check, so a missing value means
                                        // offsets start at 0.
                                        OrderPrtol.ValueMin = ObjectNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    //调取格式的映射检查最大值
                                    try
                                    {
                                        OrderPrtol.ValueMax = ObjectNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }
                                    // Only the first object node with the looked-up name is read.
                                    break;
                                }
                            }
                            // The current address is checked again against the new limits and
                            // reset to StartValue if it no longer fits, so switching objects
                            // cannot carry over an invalid address.
                            CheckDevOffInt();
                            // An increment of 0.1 means addresses carry a decimal part. The combo
                            // offers 0 through MaxDecimalNum; e.g. MaxDecimalNum 7 gives the eight
                            // choices 0 to 7, and ParseOffAddr and GetShowObjName append the
                            // choice after a dot.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int i = 0; i <= Convert.ToInt32(OrderPrtol.MaxDecimalNum); i++)
                                {
                                    cmbxDevOffDeci.Items.Add(i);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                cmbxDevOffDeci.Items.Clear();
                                // With any other increment the combo is empty and disabled, and
                                // GetShowObjName tests exactly that IsEnabled state to decide
                                // whether to add a decimal part.
                                cmbxDevOffDeci.IsEnabled = false;
                            }
                            break;
                        }
                    }
                    catch { }
                }
            }
        }

        //选择的数据格式修改
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The lists are rebuilt first, so the letter below reflects the format that has
                // just been loaded.
                DataObjNameRefresh();
                if (cmbxObjFormat.SelectedValue != null)
                {
                    // Sets the area letter shown next to the manual address: M for Bit formats and
                    // D otherwise, the same choice BtnOK_Click makes for ABoxObj.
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
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        //选择的数据对象名修改
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Choosing a different object changes the base, the start value and the range, so
                // the address limits are read again.
                DevStartAddreRefresh();
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        //输入值判断
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled to true cancels the input, so only characters valid for the
                // current base reach the box.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }
        /// <summary>
        /// Also wired to tbxDBOffset, but it always checks tbxDevOffInt and resets it if it is out
        /// of range.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckDevOffInt();
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only string takes a length. Selecting it enables the box and resets it to 1,
                // which is why InitShow writes a saved length after choosing the type.
                if (cmbxMqttType.SelectedItem.ToString() == "string")
                {
                    nbxMTypeLen.Number = 1;
                    nbxMTypeLen.IsEnabled = true;
                }
                else
                {
                    // Any other type clears and disables the length box. A null selection after
                    // the list is cleared throws, and the empty catch ignores it.
                    nbxMTypeLen.Text = "";
                    nbxMTypeLen.IsEnabled = false;
                }
            }
            catch (Exception)
            { }
        }

        /*********************最终配置信息处理***********************/
        //指令名称输入判断
        private void OrdNameCheck()
        {
            // Throws a user-facing message on the first rule broken. A name equal to the topic's
            // current name on its own device returns early, so an edited topic can keep its own
            // name without the numeric and duplicate checks.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    // The length limit is on StringFormat.GetByteLength, more than 20 fails,
                    // rather than on the character count.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception("指令名称过长，请重新编辑".Switch(" is too long, please edit again"));
                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception("指令名称不能为空".Switch("Order name cannot be empty"));
                    }
                    else
                    {
                        if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;
                        // CommandBatchAdd.GetDelIndexName returning empty is reported as a purely
                        // numeric name and rejected.
                        string delname = CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                        if (string.IsNullOrEmpty(delname)) throw new Exception("指令名称不能为纯数字".Switch("The command name cannot be a pure number"));
                        // Duplicates are searched only in the selected device's MonitorTopicGroup,
                        // so the same name under another device passes.
                        foreach (ComTopic ct in ComDevObj.MonitorTopicGroup)
                        {
                            if (tbxOrdName.Text == ct.CmdName)
                                throw new Exception("该指令名称已存在，请重新编辑".Switch("This Order name already exists"));
                        }
                    }
                }
                else
                {
                    // Names that fail StringFormat.IsChineseName03 are rejected before any length
                    // or duplicate test.
                    throw new Exception("指令名称只允许数字、花括号、字母和汉字".Switch("Only Numbers, letters and characters are allowed in order names"));
                }
            }
            else
            {
                throw new Exception("指令名称不能为空".Switch("Order name cannot be empty"));
            }
        }

        //起始地址
        private void StartAddreCheck()
        {
            // CheckDevOffInt has already reset the box to StartValue when this throws, so the user
            // sees a corrected address next to the message.
            if (!CheckDevOffInt()) throw new Exception("起始地址越界".Switch("Start address out of bounds"));
        }

        //读取对象数量
        private int GetPLCObjNum()
        {
            // Counts how many units of the selected format the type occupies. For example bool is
            // 1, enum on Word is 1, float on Word is 2, double or date on Word is 4, and string is
            // its length from 1 to 100. Any pairing not listed, such as Int32 on Bit, falls
            // through to the exception.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string mqttype = cmbxMqttType.SelectedValue.ToString();
                if (mqttype == "bool" || mqttype == "INT8U" || mqttype == "INT8S")
                {
                    return 1;
                }
                else if (mqttype == "INT16U" || mqttype== "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    else return 1;
                }
                else if (mqttype == "INT32U" || mqttype == "Int32" || mqttype == "float")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4;
                        case "WORD":
                            return 2;
                        case "DWORD":
                            return 1;
                    }
                }
                else if (mqttype == "date" || mqttype == "double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8;
                        case "WORD":
                            return 4;
                        case "DWORD":
                            return 2;
                    }
                }
                else if (mqttype == "string")
                {
                    // The length comes from nbxMTypeLen, and values outside 1 to 100 are refused
                    // here before the protocol limit is compared.
                    int len = Convert.ToInt32(nbxMTypeLen.Number);
                    if (len < 1 || len > 100) throw new Exception("string取值长度为1-100，请重新填写！");
                    return len;
                }
            }
            throw new Exception("对象数量处理异常".Switch("Object count handling exception"));
        }
        //对象数量判断
        private void PLCObjNumCheck()
        {
            int objnum = GetPLCObjNum();
            // The count is compared with the protocol's per-command limit; e.g. a string of length
            // 50 against maxNumOneCmd 32 fails, and the message names the limit and the format.
            if (objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception("对象数量大于协议限定数量：".Switch("The number of objects is greater than the protocol limit：") + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text);
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Converting the DB number throws on empty, negative or non-numeric text, so a
                // visible DB box must hold an unsigned whole number before OK can pass.
                UInt32 devoffint = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }
        //备注判断
        private void OrderNoteCheck()
        {
            // A hidden note is not checked and "-" is always accepted. Otherwise the note must
            // pass StringFormat.IsXMLDocStr and be at most 20 by StringFormat.GetByteLength.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                else if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception("指令备注包含非法字符，请重新编辑".Switch("Topic note contains illegal characters, please re-edit"));
                else if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception("指令备注过长，请重新编辑".Switch("Topic note is too long, please edit again"));
            }
        }

        private void SiemensCheck()
        {
            // Applies only when the protocol file name contains SIEMENS, ignoring case. The type
            // from GetMqttObjType, mapped back to its display name, is then tested by substring:
            // Word must contain INT16U or enum, and DWord must contain INT32U, Int32 or float.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqtttype = ConvertPeltaroTypeToTianYI(GetMqttObjType());
                if(cmbxObjFormat.Text.ToUpper() == "WORD") {
                    if (!mqtttype.Contains("INT16U") && !mqtttype.Contains("enum"))
                    {
                        throw new Exception("西门子设备数据类型不匹配!".Switch("Siemens device data types do not match"));
                    }
                }

                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqtttype.Contains("INT32U") && !mqtttype.Contains("Int32") && !mqtttype.Contains("float"))
                    {
                        throw new Exception("西门子设备数据类型不匹配!".Switch("Siemens device data types do not match"));
                    }
                }
            }
        }

        //设备偏移地址
        private string ParseOffAddr()
        {
            // Turns the typed address into the device offset saved as ObjOffset, using values
            // already converted with ViewPower. When StartValue is not "0", the address is shifted
            // into the mapped range as address - StartValue + ValueMin; e.g. address 5, StartValue
            // 1 and ValueMin 0 give 4.
            string strint = tbxDevOffInt.Text;
            string devint = PrtolNode.SysConvert(strint, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                string strstart = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                //区间偏移
                Int64 i64int = Convert.ToInt64(devint) - Convert.ToInt64(strstart) + Convert.ToInt64(OrderPrtol.ValueMin);
                return i64int.ToString();
            }
            else
            {
                //连续偏移
                string strint64 = (Convert.ToInt64(devint) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                // For 0.1 increments the decimal choice is appended, so 100 with choice 3 gives
                // "100.3".
                if (OrderPrtol.Increment == "0.1") return strint64 + "." + cmbxDevOffDeci.Text;
                else return strint64;
            }
        }

        //计数输出
        private string GetMqttCount()
        {
            // Every topic here maps a single item, so the Abox probes and the saved MqttNum all
            // use a count of 1.
            return "1";
        }

        //类型转换
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            if (string.IsNullOrEmpty(tianyitype)) return "";
            else if (tianyitype == "Int32" || tianyitype == "INT32S") //int   
            {
                return "INT32S";
            }
            else if (tianyitype == "enum" || tianyitype == "INT16S")
            {
                return "INT16S";
            }
            else if (tianyitype == "float" || tianyitype == "Float")//float
            {
                return "Float";
            }
            else if (tianyitype == "double" || tianyitype == "Double")
            {
                return "Double";
            }
            else if (tianyitype == "bool" || tianyitype == "BOOL") //bool
            {
                return "BOOL";
            }
            else if (tianyitype == "string" || tianyitype.Contains("string["))//string
            {
                // Only the word is swapped, so a plain "string" becomes "Char", and GetMqttObjType
                // then adds the length.
                return tianyitype.Replace("string", "Char");
            }
            else if (tianyitype == "Char[]" || tianyitype.Contains("Char["))
            {
                return tianyitype;
            }
            else if (tianyitype == "date" || tianyitype == "INT64S")//DateTime
            {
                return "INT64S";
            }
            else return "";
        }

        //映射类型
        private string GetMqttObjType()
        {
            string xinjetype = ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());
            // The list holds only plain "string", so the bracket form is built from nbxMTypeLen;
            // e.g. string with length 16 is stored as Char[16].
            if (xinjetype.Contains("Char")) return "Char[" + nbxMTypeLen.Number.ToString() + "]";
            return xinjetype;
        }

        //Abox偏移
        private string AboxObjOffParse()
        {
            // Picks a free Abox start address in the M area for Bit formats or in the D area
            // otherwise, across every saved monitor topic. Normally it appends after the highest
            // end address in that area and returns 10 when that end is below 10. Only when
            // appending would pass ABoxMaxAddr does it search for a gap between existing topics.
            try
            {
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        // Ends as the highest ABoxEndAdder among M topics, or 0 when there are
                        // none.
                        int Minobjadder = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            //开关对象处理
                            foreach (ComTopic tct in topiclist)
                            {
                                if (tct.ABoxObj == "M" && tct.ABoxEndAdder > Minobjadder)
                                {
                                    Minobjadder = tct.ABoxEndAdder;
                                }
                            }
                            // Below 10 the start of the area counts as free; e.g. an empty M area,
                            // or one ending at 5, gives 10.
                            if (Minobjadder < 10)
                            {
                                return "10";
                            }
                            else
                            {
                                // A trial topic placed at max + 1 with the new type and count is
                                // built so that its ABoxEndAdder can be compared with the gateway
                                // limit; e.g. an area ending at 120 puts the trial topic at 121.
                                ComTopic alalast = new ComTopic();
                                alalast.ABoxObj = "M";
                                alalast.ObjFormat = "Bit";
                                alalast.MqttType = GetMqttObjType();
                                alalast.MqttNum = GetMqttCount();
                                alalast.ABoxOffset = (Minobjadder + 1).ToString();
                                if (alalast.ABoxEndAdder > BoxV2_02_Aiot.Business.LoadParam.Init.ABoxMaxAddr)//将报警对象移到开始空间
                                {
                                    // For the gap search an extra bool entry at offset 9 heads a
                                    // list of copies of the M topics, so the space from 10 up to
                                    // the first topic can also be found. Copies are sorted so the
                                    // saved topics themselves stay in place.
                                    List<ComTopic> topiclist2 = new List<ComTopic>();
                                    ComTopic abobj = new ComTopic();
                                    abobj.ABoxObj = "M";
                                    abobj.ObjFormat = "Bit";
                                    abobj.ABoxOffset = "9";
                                    abobj.MqttType = "bool";
                                    abobj.MqttNum = "1";
                                    topiclist2.Add(abobj);
                                    foreach (ComTopic tct in topiclist)
                                    {
                                        if (tct.ABoxObj == "M")
                                        {
                                            ComTopic comtopic = new ComTopic();
                                            comtopic.ABoxObj = tct.ABoxObj;
                                            comtopic.ObjFormat = tct.ObjFormat;
                                            comtopic.ABoxOffset = tct.ABoxOffset;
                                            comtopic.MqttType = tct.MqttType;
                                            comtopic.MqttNum = tct.MqttNum;
                                            topiclist2.Add(comtopic);
                                        }
                                    }
                                    topiclist2.Sort();
                                    for (int i = 0; i < topiclist2.Count - 1; i++)
                                    {
                                        // A gap runs from one entry's end to the next entry's
                                        // start. When it exceeds the new topic's NumABox, the
                                        // address just after the earlier entry is returned.
                                        int freelen = topiclist2[i + 1].ABoxStartAdder - topiclist2[i].ABoxEndAdder;
                                        if (freelen > alalast.NumABox) //有充足空间
                                        {
                                            return (topiclist2[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap large enough means the area is full, and the message
                                    // reaches the user through the catch below.
                                    throw new Exception("Abox对象空间不足！".Switch("Abox object space insufficient!"));
                                }
                                // The usual case: the new topic goes directly after the highest
                                // end address in use.
                                return (Minobjadder + 1).ToString();
                            }
                        }
                        else
                        {
                            //寄存器对象处理
                            foreach (ComTopic tct in topiclist)
                            {
                                if (tct.ABoxObj == "D" && tct.ABoxEndAdder > Minobjadder)
                                {
                                    Minobjadder = tct.ABoxEndAdder;
                                }
                            }
                            if (Minobjadder < 10)
                            {
                                return "10";
                            }
                            else
                            {
                                ComTopic alalast = new ComTopic();
                                alalast.ABoxObj = "D";
                                alalast.ObjFormat = cmbxObjFormat.Text;
                                alalast.MqttType = GetMqttObjType();
                                alalast.MqttNum = GetMqttCount();
                                alalast.ABoxOffset = (Minobjadder + 1).ToString();
                                if (alalast.ABoxEndAdder > BoxV2_02_Aiot.Business.LoadParam.Init.ABoxMaxAddr)//将报警对象移到开始空间
                                {
                                    List<ComTopic> topiclist2 = new List<ComTopic>();
                                    ComTopic abobj = new ComTopic();
                                    abobj.ABoxObj = "D";
                                    abobj.ObjFormat = "Word";
                                    abobj.ABoxOffset = "9";
                                    abobj.MqttType = "enum";
                                    abobj.MqttNum = "1";
                                    topiclist2.Add(abobj);
                                    foreach (ComTopic tct in topiclist)
                                    {
                                        if (tct.ABoxObj == "D")
                                        {
                                            ComTopic comtopic = new ComTopic();
                                            comtopic.ABoxObj = tct.ABoxObj;
                                            comtopic.ObjFormat = tct.ObjFormat;
                                            comtopic.ABoxOffset = tct.ABoxOffset;
                                            comtopic.MqttType = tct.MqttType;
                                            comtopic.MqttNum = tct.MqttNum;
                                            topiclist2.Add(comtopic);
                                        }
                                    }
                                    topiclist2.Sort();
                                    for (int i = 0; i < topiclist2.Count - 1; i++)
                                    {
                                        int freelen = topiclist2[i + 1].ABoxStartAdder - topiclist2[i].ABoxEndAdder;
                                        if (freelen > alalast.NumABox) //有充足空间
                                        {
                                            return (topiclist2[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception("Abox对象空间不足！".Switch("Abox object space insufficient!"));
                                }
                                return (Minobjadder + 1).ToString();
                            }
                        }
                    }
                    else
                    {
                        // With no saved topics at all, a new topic starts at 10.
                        return "10";
                    }
                }
                else
                {
                    // An edited topic is sized with its new format and type before deciding
                    // whether it must move.
                    ComTopic curtopic = new ComTopic();
                    curtopic.ObjFormat = cmbxObjFormat.Text;
                    curtopic.MqttType = GetMqttObjType();
                    curtopic.MqttNum = GetMqttCount();
                    // It keeps its current offset when the new settings need no more Abox units
                    // (NumABox) than the saved ones and the format text is unchanged.
                    if (curtopic.NumABox <= ComTopicObj.NumABox && curtopic.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    else if (topiclist.Count > 1)
                    {
                        int Minobjadder = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            //开关对象处理
                            foreach (ComTopic tct in topiclist)
                            {
                                // Otherwise it is placed again with the same search as a new topic.
                                // While the edited topic stays in M, topics whose end address
                                // equals its saved end are left out of the maximum, so its old slot
                                // does not push the new one further.
                                if (tct.ABoxObj == "M" && tct.ABoxEndAdder > Minobjadder && tct != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || tct.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        Minobjadder = tct.ABoxEndAdder;
                                    }
                                }
                            }
                            if (Minobjadder < 10)
                            {
                                return "10";
                            }
                            else
                            {
                                curtopic.ABoxObj = "M";
                                curtopic.ObjFormat = "Bit";
                                curtopic.MqttType = GetMqttObjType();
                                curtopic.MqttNum = GetMqttCount();
                                curtopic.ABoxOffset = (Minobjadder + 1).ToString();
                                if (curtopic.ABoxEndAdder > BoxV2_02_Aiot.Business.LoadParam.Init.ABoxMaxAddr)//将报警对象移到开始空间
                                {
                                    List<ComTopic> topiclist2 = new List<ComTopic>();
                                    ComTopic abobj = new ComTopic();
                                    abobj.ABoxObj = "M";
                                    abobj.ObjFormat = "Bit";
                                    abobj.ABoxOffset = "9";
                                    abobj.MqttType = "bool";
                                    abobj.MqttNum = "1";
                                    topiclist2.Add(abobj);
                                    foreach (ComTopic tct in topiclist)
                                    {
                                        // The gap list also leaves out the edited topic, so its
                                        // old space can be reused when it fits.
                                        if (tct.ABoxObj == "M" && tct != ComTopicObj)
                                        {
                                            ComTopic comtopic = new ComTopic();
                                            comtopic.ABoxObj = tct.ABoxObj;
                                            comtopic.ObjFormat = tct.ObjFormat;
                                            comtopic.ABoxOffset = tct.ABoxOffset;
                                            comtopic.MqttType = tct.MqttType;
                                            comtopic.MqttNum = tct.MqttNum;
                                            topiclist2.Add(comtopic);
                                        }
                                    }
                                    topiclist2.Sort();
                                    for (int i = 0; i < topiclist2.Count - 1; i++)
                                    {
                                        int freelen = topiclist2[i + 1].ABoxStartAdder - topiclist2[i].ABoxEndAdder;
                                        if (freelen > curtopic.NumABox) //有充足空间
                                        {
                                            return (topiclist2[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception("Abox对象空间不足！".Switch("Abox object space insufficient!"));
                                }
                                return (Minobjadder + 1).ToString();
                            }
                        }
                        else
                        {
                            //寄存器对象处理
                            foreach (ComTopic tct in topiclist)
                            {
                                // The register branch leaves out entries with the edited topic's
                                // end address in the same way before taking the maximum.
                                if (tct.ABoxObj == "D" && tct.ABoxEndAdder > Minobjadder)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || tct.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        Minobjadder = tct.ABoxEndAdder;
                                    }
                                }
                            }
                            if (Minobjadder < 10)
                            {
                                return "10";
                            }
                            else
                            {
                                curtopic.ABoxObj = "D";
                                curtopic.ObjFormat = cmbxObjFormat.Text;
                                curtopic.MqttType = GetMqttObjType();
                                curtopic.MqttNum = GetMqttCount();
                                curtopic.ABoxOffset = (Minobjadder + 1).ToString();
                                if (curtopic.ABoxEndAdder > BoxV2_02_Aiot.Business.LoadParam.Init.ABoxMaxAddr)//将报警对象移到开始空间
                                {
                                    List<ComTopic> topiclist2 = new List<ComTopic>();
                                    ComTopic abobj = new ComTopic();
                                    abobj.ABoxObj = "D";
                                    abobj.ObjFormat = "Word";
                                    abobj.ABoxOffset = "9";
                                    abobj.MqttType = "enum";
                                    abobj.MqttNum = "1";
                                    topiclist2.Add(abobj);
                                    foreach (ComTopic tct in topiclist)
                                    {
                                        if (tct.ABoxObj == "D" && tct != ComTopicObj)
                                        {
                                            ComTopic comtopic = new ComTopic();
                                            comtopic.ABoxObj = tct.ABoxObj;
                                            comtopic.ObjFormat = tct.ObjFormat;
                                            comtopic.ABoxOffset = tct.ABoxOffset;
                                            comtopic.MqttType = tct.MqttType;
                                            comtopic.MqttNum = tct.MqttNum;
                                            topiclist2.Add(comtopic);
                                        }
                                    }
                                    topiclist2.Sort();
                                    for (int i = 0; i < topiclist2.Count - 1; i++)
                                    {
                                        int freelen = topiclist2[i + 1].ABoxStartAdder - topiclist2[i].ABoxEndAdder;
                                        if (freelen > curtopic.NumABox) //有充足空间
                                        {
                                            return (topiclist2[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception("Abox对象空间不足！".Switch("Abox object space insufficient!"));
                                }
                                return (Minobjadder + 1).ToString();
                            }
                        }
                    }
                    else
                    {
                        // With one or no saved topic, an edited topic that needs more room is
                        // placed at 10.
                        return "10";
                    }
                }
            }
            catch (Exception error)
            {
                // Every failure, including a full area or a type error from GetMqttObjType, is
                // rethrown with a data-processing prefix for BtnOK_Click to show.
                throw new Exception("数据处理错误：\r\n".Switch("Data processing error: \r\n") + error.Message);
            }
        }

        //Abox偏移
        private string AboxObjOffParse(Int64 objaddr)
        {
            //地址范围判断
            if (objaddr < 0 || objaddr > 99999)
            {
                // A manually entered address must lie in 0 to 99999 before any overlap test is
                // made.
                throw new Exception("填写地址超出指定范围0-99999".Switch("Fill in address 0-99999 beyond specified range"));
            }

            try
            {
                // The new topic's span runs from the trial topic's ABoxStartAdder to its
                // ABoxEndAdder, and it must not touch any saved topic in the same area.
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            //开关对象处理
                            ComTopic curtopic = new ComTopic();
                            curtopic.ObjFormat = cmbxObjFormat.Text;
                            curtopic.MqttType = GetMqttObjType();
                            curtopic.MqttNum = GetMqttCount();
                            curtopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic tct in topiclist)
                            {
                                if (tct.ABoxObj == "M")
                                {
                                    // The four tests catch the new start inside an existing span,
                                    // the new end inside one, and an existing start or end inside
                                    // the new span, all inclusive. For example, an existing topic
                                    // spanning 100-101 conflicts with a new one starting at 101.
                                    if (tct.ABoxStartAdder <= curtopic.ABoxStartAdder && curtopic.ABoxStartAdder <= tct.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tct.ABoxStartAdder <= curtopic.ABoxEndAdder && curtopic.ABoxEndAdder <= tct.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (curtopic.ABoxStartAdder <= tct.ABoxStartAdder && tct.ABoxStartAdder <= curtopic.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (curtopic.ABoxStartAdder <= tct.ABoxEndAdder && tct.ABoxEndAdder <= curtopic.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // No overlap in the M area: the typed address is accepted as it
                            // stands.
                            return objaddr.ToString();
                        }
                        else
                        {
                            //寄存器对象处理
                            ComTopic curtopic = new ComTopic();
                            curtopic.ObjFormat = cmbxObjFormat.Text;
                            curtopic.MqttType = GetMqttObjType();
                            curtopic.MqttNum = GetMqttCount();
                            curtopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic tct in topiclist)
                            {
                                if (tct.ABoxObj == "D")
                                {
                                    if (tct.ABoxStartAdder <= curtopic.ABoxStartAdder && curtopic.ABoxStartAdder <= tct.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tct.ABoxStartAdder <= curtopic.ABoxEndAdder && curtopic.ABoxEndAdder <= tct.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (curtopic.ABoxStartAdder <= tct.ABoxStartAdder && tct.ABoxStartAdder <= curtopic.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                    if (curtopic.ABoxStartAdder <= tct.ABoxEndAdder && tct.ABoxEndAdder <= curtopic.ABoxEndAdder)
                                    {
                                        throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // Register topics are compared only with D topics, so the M and D
                            // areas can use the same numbers.
                            return objaddr.ToString();
                        }
                    }
                    else
                    {
                        // With no saved topics, any in-range address is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        //开关对象处理
                        ComTopic curtopic = new ComTopic();
                        curtopic.ObjFormat = cmbxObjFormat.Text;
                        curtopic.MqttType = GetMqttObjType();
                        curtopic.MqttNum = GetMqttCount();
                        curtopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic tct in topiclist)
                        {
                            // An edited topic skips itself, so its current slot does not count as
                            // taken.
                            if (tct.ABoxObj == "M" && ComTopicObj != tct)
                            {
                                if (tct.ABoxStartAdder <= curtopic.ABoxStartAdder && curtopic.ABoxStartAdder <= tct.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (tct.ABoxStartAdder <= curtopic.ABoxEndAdder && curtopic.ABoxEndAdder <= tct.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (curtopic.ABoxStartAdder <= tct.ABoxStartAdder && tct.ABoxStartAdder <= curtopic.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (curtopic.ABoxStartAdder <= tct.ABoxEndAdder && tct.ABoxEndAdder <= curtopic.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        //寄存器对象处理
                        ComTopic curtopic = new ComTopic();
                        curtopic.ObjFormat = cmbxObjFormat.Text;
                        curtopic.MqttType = GetMqttObjType();
                        curtopic.MqttNum = GetMqttCount();
                        curtopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic tct in topiclist)
                        {
                            if (tct.ABoxObj == "D" && ComTopicObj != tct)
                            {
                                if (tct.ABoxStartAdder <= curtopic.ABoxStartAdder && curtopic.ABoxStartAdder <= tct.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (tct.ABoxStartAdder <= curtopic.ABoxEndAdder && curtopic.ABoxEndAdder <= tct.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (curtopic.ABoxStartAdder <= tct.ABoxStartAdder && tct.ABoxStartAdder <= curtopic.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                                if (curtopic.ABoxStartAdder <= tct.ABoxEndAdder && tct.ABoxEndAdder <= curtopic.ABoxEndAdder)
                                {
                                    throw new Exception("该地址已被其它指令占用，请重新填写".Switch("This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception error)
            {
                throw new Exception("数据处理错误：\r\n".Switch("Data processing error: \r\n") + error.Message);
            }
        }
        //PLC对象
        private string GetPlcObjName()
        {
            // DB objects are saved as DB plus the typed block number, e.g. DB and 5 give DB5;
            // other objects use the mapped name read from the protocol.
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }
        //显示对象
        private string GetShowObjName()
        {
            string plcobj;
            // The label starts from the list entry rather than the mapped name, with the same DB
            // handling as GetPlcObjName.
            if (cmbxObjName.Text.Contains("DB")) plcobj = "DB" + tbxDBOffset.Text;
            else plcobj = cmbxObjName.Text;
            // Builds object-address: with the decimal combo enabled, e.g. DB5-100.3; otherwise the
            // address is uppercased, e.g. DB5-1A for a hex entry.
            if (cmbxDevOffDeci.IsEnabled) return plcobj + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return plcobj + "-" + tbxDevOffInt.Text.ToUpper();
        }

        //确认输入 保存退出
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// All checks and both offset calculations finish before ComTopicObj is touched, so any
        /// failure in the first block leaves the topic unchanged and the dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string devoff, aboxoff;
            try
            {
                // Name, address, count, note and Siemens checks run in this order, and only the
                // first failure is reported.
                OrdNameCheck();//指令名称
                StartAddreCheck();//起始地址
                PLCObjNumCheck();//对象数量
                OrderNoteCheck();//指令备注
                SiemensCheck();
                // The device offset is computed after StartAddreCheck has confirmed or reset the
                // address.
                devoff = ParseOffAddr();
                // The Abox method follows the shared IsAutoAllot setting, which the switch writes
                // as it is toggled.
                if (BoxV2_02_Aiot.Business.LoadParam.Init.IsAutoAllot) aboxoff = AboxObjOffParse();
                else aboxoff = AboxObjOffParse(nbxAboxOff.Number);
            }
            catch (Exception error)
            {
                MsgHint.Show("格式检查错误：\r\n".Switch("Format checking error: \r\n") + error.Message);
                return;
            }

            try
            {
                if (ComTopicObj.Parent == null)
                {
                    // Only a new topic gets a fresh command ID; an edited topic keeps its existing
                    // ID.
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }
                ComTopicObj.ABoxOffset = aboxoff;           //Abox对象偏移
                ComTopicObj.CmdName = tbxOrdName.Text;                                  //指令名称
                // A ReadOnly value of TRUE from the protocol XML, in any case, makes the command
                // RO; any other value makes it RW.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";    //指令类型
                else ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();                  //数据格式
                ComTopicObj.ObjName = GetPlcObjName();                                  //PLC映射对象
                // The raw device offset from ParseOffAddr is stored here, while ShowObj keeps the
                // address as the user typed it.
                ComTopicObj.ObjOffset = devoff;             //设备偏移地址-offint
                ComTopicObj.ShowObj = GetShowObjName();                                 //显示对象1000.01
                // The Abox area follows the format exactly as in the offset search: M for Bit
                // formats and D otherwise.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M"; //自动对应Abox对象
                else ComTopicObj.ABoxObj = "D";
                ComTopicObj.MqttType = GetMqttObjType();                                //映射类型
                // The count is fixed at 1, matching GetMqttCount, so the saved topic occupies what
                // the offset search assumed.
                ComTopicObj.MqttNum = "1";                                              //映射数量
                ComTopicObj.PublishMode = "Efficient";                    //高效模式
                ComTopicObj.Note = tbxNote.Text;                                        //数据备注

                // The topic is first taken out of wherever it sits: the unattached TianYiIotTopic
                // list for a new topic, or its old device's group for an edited one. Adding it
                // below then does not duplicate it, and changing device moves it.
                if (ComTopicObj.Parent == null)
                {
                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }
                // The lists are gathered after the removal, and topiclist3 is a shallow copy of
                // the unattached list.
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                List<ComTopic> topiclist2 = AboxInfo.Init.TopicParam.TianYiIotTopic;
                List<ComTopic> topiclist3 = new List<ComTopic>();
                foreach (ComTopic item in topiclist2)
                {
                    topiclist3.Add(item);
                }
                // TianYiInstructRefresh.IsUpinstruct receives the device, the copy, all monitor
                // topics and the topic before MonitTopicAdd attaches the topic to the device.
                TianYiInstructRefresh.IsUpinstruct(ComDevObj, topiclist3, topiclist, ComTopicObj);
                ComDevObj.MonitTopicAdd(ComTopicObj);
                // Set only after the topic has been added; an exception in this block leaves
                // IsEdit false and the window open with a data-processing message.
                IsEdit = true;
                this.Close();
            }
            catch (Exception error)
            {
                MsgHint.Show("数据处理错误：\r\n".Switch("Data processing error: \r\n") + error.Message);
            }
        }
    }
}
