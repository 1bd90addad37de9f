/*
 * Edits one event-report command. InitShow fills the form from the given ComTopic. A chain of
 * selection handlers (device, then data format, then object name, then data type) reloads the
 * protocol XML and stores the address rules in OrderPrtol. Because each selection refills the
 * combos below it, the values must be set top-down or the next refresh wipes them. On OK the
 * checks run first, then the device offset and the gateway address are computed, either by
 * searching free M or D space or by testing a typed address for overlaps. Only after all of that
 * succeeds is the topic written back, attached to the selected device and IsEdit set.
 */
using BasePublicLib;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using static BoxV2_02_Aiot.Business.LoadParam;
using BoxV2_02_Aiot.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using RichTextBox = System.Windows.Controls.RichTextBox;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S20EventReportTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S20EventReportTopicSet : Window
    {
        /// <summary>
        /// Keeps the topic to edit. Throughout the class, a null ComTopicObj.Parent marks a new
        /// topic and a non-null Parent an existing one. Filling the form waits for Window_Loaded.
        /// </summary>
        public S20EventReportTopicSet(ComTopic comtopicobj)
        {

            InitializeComponent();
            ComTopicObj = comtopicobj;

        }

        /// <summary>
        /// Set to true only after BtnOK_Click has stored the topic; it stays false when the window
        /// is cancelled or closed any other way.
        /// </summary>
        public bool IsEdit = false;



        /// <summary>
        /// Protocol XML of the selected device, replaced in cmbxDevNmae_SelectionChanged; every
        /// lookup under /Info/DataFormat reads it.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Address rules of the chosen format and object: increment, number base, start value,
        /// range, read-only flag and per-command limit. DataObjNameRefresh and DevStartAddreRefresh
        /// fill it; the checks and ParseOffAddr read it.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();
        ComTopic ComTopicObj;

        /// <summary>
        /// Devices whose names fill cmbxDevNmae in list order; the selection handler looks the
        /// chosen name up here.
        /// </summary>
        List<ComDevice> DeviceList;
        /// <summary>
        /// Device matching the selected name, null until a name matches; the name check, the
        /// Siemens check and the save path all use it.
        /// </summary>
        ComDevice ComDevObj;
        /// <summary>
        /// Increment read at format level; DevStartAddreRefresh reads the per-object increment and
        /// decimal count only while this is "1".
        /// </summary>
        string DataFormatIncrement = "";


        /// <summary>
        /// Setting the device combo fires cmbxDevNmae_SelectionChanged, which loads the protocol
        /// and refills the format combo, and that cascades to object names, types and address
        /// rules. Format, object and type values must therefore be set after the device, or the
        /// cascade would overwrite them.
        /// </summary>
        void InitShow()
        {
            #region 自动分配


            // The switch and the manual address grid follow Init.IsAutoAllot, which BtnOK_Click
            // reads again to choose between search and typed address.
            if (Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                gridAboxObj.Visibility = Visibility.Visible;
            }
            #endregion


            // The service type is fixed text; the service identifier comes from the topic.
            tbxServeType.Text = "事件上报";
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier;
            // TianYiType chooses the identifier and label shown: property or parameter. Any other
            // value shows the property identifier under the label set in the layout.
            if (ComTopicObj.TianYiType == "Property")
            {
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
                tbxPropertyId.Text = ComTopicObj.TianYiPropertyIdentifier;
            }


            tbxOrdName.Text = ComTopicObj.CmdName;
            // Names are added in DeviceList order, so combo indexes line up with the list.
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice dev in DeviceList)
            {
                cmbxDevNmae.Items.Add(dev.DeviceName);
            }

            // New topic: selecting the first device runs the cascade, which leaves format Bit and
            // type bool.
            if (ComTopicObj.Parent == null)
            {
                cmbxDevNmae.SelectedIndex = 0;
                // A preset MqttType switches the format to Word (index 1) unless it converts to a
                // bool name. For example "Float" converts to "float", so Word is chosen and
                // "float" selected. Any converted name holding "string", such as "string[8]" from
                // "Char[8]", selects the plain "string" entry.
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    if (!ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                    {
                        cmbxMqttType.SelectedItem = ("string");

                    }
                    else
                    {
                        cmbxMqttType.SelectedItem = (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType));
                    }

                }
            }
            else
            {
                // Existing topic: select its device first, then restore format and object name
                // into the combos that this selection has just rebuilt.
                cmbxDevNmae.SelectedItem = (ComTopicObj.Parent.DeviceName);


                cmbxObjFormat.Text =  ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;

                // ShowOffsetNum joins the integer and decimal parts with a dot. For example "12.3"
                // puts 12 in the text box and 3 in the decimal combo; without a dot the whole
                // value goes to the text box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }

                // For string types the length is recovered by stripping the wrapper from the
                // stored type, e.g. "Char[16]" leaves "16".
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = ("string");
                    nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    cmbxMqttType.SelectedItem = (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType));
                } 
            }
            // The note is restored in both branches, after the cascade has finished.
            tbxNote.Text = ComTopicObj.Note;


        }




        /// <summary>
        /// 数据类型名称转换
        /// </summary> 
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            // Maps a stored type name to the name used in the type combo and accepts either
            // spelling. For example "INT32S" or "Int32" give "Int32", "INT16S" gives "enum" and
            // "INT64S" gives "date". Null, empty or unknown names give "". Tests run top to
            // bottom, so "Char[8]" becomes "string[8]" and a name already in "string[" form is
            // returned unchanged.
            if (string.IsNullOrEmpty(xinjetype))
                return "";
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

            return "";

        }


        /// <summary>
        /// Any failure while filling the form is shown as a message, and the window stays open with
        /// whatever was filled so far.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitShow();

            }
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }
        }

        #region 窗口控件
        /// <summary>
        /// Acts on the clicked rectangle by its name; a rectangle with any other name does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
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
        /// <summary>
        /// DragMove throws when the left button is no longer pressed; that error is ignored and the
        /// window simply does not move.
        /// </summary>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Restyles a text box when it is enabled or disabled. Disabling also clears its text, so a
        /// value typed before that is lost.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbx = sender as TextBox;
                if (tbx.IsEnabled)
                {
                    tbx.Background = Brushes.Transparent;
                    tbx.BorderBrush = Brushes.Black;
                }
                else
                {
                    tbx.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbx.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbx.Text = "";
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
               
            }
        }
        #endregion


        #region 自动分配开关
        /// <summary>
        /// Copies the switch's displayed state into Init.IsAutoAllot and hides the manual address
        /// grid in auto mode; BtnOK_Click chooses the allocation method from that flag.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        #endregion


        #region 通信设备选择改变
        /// <summary>
        /// Takes the first device whose name matches the selection and loads its protocol XML. With
        /// no match it throws, the error is shown as a message, and ComDevObj stays null.
        /// </summary>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;
                foreach (ComDevice obj in DeviceList)
                {
                    if (obj.DeviceName == devname)
                    {
                        ComDevObj = obj;
                        XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

                        break;

                    }
                }
                if (ComDevObj == null)
                {
                    throw new Exception("通信设备匹配失败！");
                }

                // The formats are always Bit and Word, whatever the protocol holds. Selecting Bit
                // fires CmbxDataFormat_SelectionChanged, which refreshes object names, types and
                // address rules from the new protocol.
                cmbxObjFormat.Items.Clear();
                cmbxObjFormat.Items.Add("Bit");
                cmbxObjFormat.Items.Add("Word");

                cmbxObjFormat.SelectedIndex = 0;


            }
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }
        }


        #endregion


        #region 协议更新读取
        /// <summary>
        /// 数据类型更新ComboBox
        /// </summary>
        void RefreshMDataType()
        {
            // Rebuilds the type list for the format: Bit allows only bool, any other format the
            // six Word types. The combo is left disabled in both cases. Selecting index 0 fires
            // cmbxMqttType_SelectionChanged. Errors, such as no format selected, are swallowed and
            // leave the list as far as it got.
            try
            {

                cmbxMqttType.Items.Clear();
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

                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Finds the child of /Info/DataFormat whose element name equals the selected format,
        /// stores its limits in OrderPrtol and lists its children as object names. Selecting the
        /// first name fires CmbxDataObjName_SelectionChanged, which loads that object's address
        /// rules. The type list is refreshed last in every case, even without a protocol.
        /// </summary>
        void DataObjNameRefresh()
        {
            cmbxObjName.Items.Clear();

            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {

                XmlNode rootNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
              
                // Errors on one node are swallowed, so a malformed node is skipped and the loop
                // goes on to the next.
                foreach (XmlNode node in rootNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == node.Name)
                        {
                          
                            #region 基本参数
                            // A missing attribute makes Attributes[...] null and the read throws,
                            // so each catch supplies a default: increment 1, decimals 7,
                            // per-command limit 99999, scale 2.
                            try
                            {
                                OrderPrtol.Increment = node.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // Kept apart because DevStartAddreRefresh may overwrite
                            // OrderPrtol.Increment with a per-object value and needs the
                            // format-level one to decide that.
                            DataFormatIncrement = OrderPrtol.Increment;
                            try
                            {
                                OrderPrtol.MaxDecimalNum = node.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = node.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            // When maxnum2 is present it replaces maxNumOneCmd as the per-command
                            // limit; when it is absent the value read above stays.
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = node.Attributes["maxnum2"].Value;
                            }
                            catch
                            {
                                
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = node.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            #endregion

                            // All children whose names contain "DB" collapse into one "DB" entry;
                            // for example DB1 and DB2 give a single item. The block number is
                            // typed in tbxDBOffset instead.
                            foreach (XmlNode devicenode in node)
                            {
                                if (devicenode.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(devicenode.Name);
                                }
                            }
                            break;
                        }
                    }
                    catch
                    {
                    }
                }

                cmbxObjName.SelectedIndex = 0;
            }

            RefreshMDataType();
        }


        /// <summary>
        /// Runs only when both ValueMin and ValueMax are set. An empty ValueMax, the default when
        /// the protocol has none, lets any value pass. The text is converted from the object's
        /// number base and compared with ShowValueMin and ShowValueMax. Out of range, the text is
        /// replaced by StartValue and false is returned, which StartAddreCheck turns into an error.
        /// </summary>
        private bool CheckDevOffInt()
        {

            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {

                Int64 currentint = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));

                if (OrderPrtol.ShowValueMin <= currentint && OrderPrtol.ShowValueMax >= currentint)
                {
                    return true;
                }
                else
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Returns true when the typed text holds a character outside the object's number base,
        /// e.g. "8" under base 8 or "G" under base 16. The preview handler uses that as Handled to
        /// drop the keystroke. Unknown bases fall back to decimal digits.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            System.Text.RegularExpressions.Regex re;

            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new System.Text.RegularExpressions.Regex("[^0-7]");
                    break;
                case "10":
                    re = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
                case "16":
                    re = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
                    break;
                default:
                    re = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
            }

            return re.IsMatch(strinput);
        }

        /// <summary>
        /// Loads the rules of the selected object from its node under the selected format. For the
        /// "DB" entry the node read is always the one named "DB0", and the block number box is
        /// shown. Defaults fill anything missing: base 10, start 0, writable, the node's own name
        /// as the mapped object, minimum 0 and no maximum.
        /// </summary>
        void DevStartAddreRefresh()
        {
            string strobj = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                strobj = "DB0";
            }
            else
                tbxDBOffset.Visibility = Visibility.Hidden;
            
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode rootNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode objformat in rootNode)
                {
                    try
                    {
                        // Overwritten only when DB is not selected, so strobj stays "DB0" for DB.
                        // A null selection throws here and the catch skips this node.
                        if (strobj != "DB0") strobj = cmbxObjName.SelectedItem.ToString();

                        if (cmbxObjFormat.SelectedValue.ToString() == objformat.Name)
                        {
                            foreach (XmlNode devicenode in objformat)
                            {

                                if (devicenode.Name == strobj)
                                {
                                    // The per-object increment and decimal count are read only
                                    // when the format-level increment is "1". Otherwise the format
                                    // value stays; for example, a format with increment 0.1 keeps
                                    // it for all of its objects.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = devicenode.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                            
                                        }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = devicenode.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }

                                    try
                                    {
                                        OrderPrtol.ViewPower = devicenode.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = devicenode.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = devicenode.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        OrderPrtol.MapObjectName = devicenode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = devicenode.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = devicenode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = devicenode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }
                                    
                                    break;
                                }
                            }

                            // Rechecks the text already in the box against the new range, which
                            // may reset it to StartValue.
                            CheckDevOffInt();

                            // Increment 0.1 enables a decimal part chosen from 0 to MaxDecimalNum,
                            // e.g. 7 gives the eight items 0 to 7. Any other increment disables
                            // the combo, and GetShowObjName then leaves the decimal out.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int i = Convert.ToInt32(OrderPrtol.MaxDecimalNum), j = 0; j <= i; j++)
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
                    catch
                    {

                    }
                }
            }
        }


        #endregion


        #region cmbxDataFormat目标对象属性设置

        /// <summary>
        /// Refreshes everything below the format, then sets the letter shown for manual address
        /// entry. It is M for Bit and D for any other format, the same rule BtnOK_Click uses for
        /// ABoxObj.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataObjNameRefresh();

                if (cmbxObjFormat.SelectedValue != null)
                {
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
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }
        }

        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                DevStartAddreRefresh();
            }
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }
        }

        /// <summary>
        /// The layout also wires tbxDBOffset to this handler, so the block number follows the same
        /// number base rule.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }
        }

        /// <summary>
        /// Leaving the box rechecks the range and may silently reset the text to StartValue.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckDevOffInt();
            }
            catch (Exception err)
            {

                MsgHint.Show(err.Message);
            }

        }
        #endregion

        #region 数据类型描述格式

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only string has a length: it enables the box and starts at 1. Other types clear and
        /// disable it. A null selection, as right after the list is cleared, throws and is ignored.
        /// </summary>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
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
            catch (Exception )
            {
            }
        }


        #endregion

        #region 写指令数据处理错误检查

        /// <summary>
        /// 指令名称检测
        /// </summary>
        void OrdNameCheck()
        {
            
            // The name rules run in order: not empty, only allowed characters per IsChineseName03,
            // at most 20 bytes by GetByteLength, not purely a number, and unique among the
            // device's topics. An edited topic that keeps its name on its own device returns before
            // the number and uniqueness tests, so it is not reported as a duplicate of itself.
            if (tbxOrdName.Text.Length > 0)
            {
                if(StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;
                    // An empty result from GetDelIndexName is treated as a name made only of
                    // digits.
                    string num = N02DATAMonit.S02DeviceTopic.CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(num)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    // Uniqueness is checked only within ComDevObj.MonitorTopicGroup, the device
                    // selected in the form.
                    foreach (ComTopic item in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == item.CmdName)
                            throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                    }

                }
                else
                {
                    throw new Exception(MLanguage.Switch("指令名称只允许数字、花括号、字母和汉字", "Only Numbers, letters and characters are allowed in order names"));
                }

            }
            else
            {
                throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
            }
        }


        /// <summary>
        /// 设备偏移地址检测
        /// </summary>
        void StartAddreCheck()
        {
            // CheckDevOffInt may already have reset the text to StartValue before this throws.
            if (!CheckDevOffInt())
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }

        /// <summary>
        /// 获取对象点数
        /// </summary>
        /// <returns></returns>
        int GetPLCObjNum()
        {
            // Counts the device objects one value takes, from type and format. bool is 1; Int32 or
            // float is 2 on Word; double or date is 4 on Word; enum is 1 unless the format
            // contains BYTE; string is its length, 1 to 100. Any pairing not listed, or no type
            // selected, throws.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string type = cmbxMqttType.SelectedValue.ToString();
                if (type == "bool" || type == "INT8U" || type == "INT8S") return 1;
                if (type == "INT16U" || type == "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    else return 1;
                }
                if (type == "INT32U" || type == "Int32" || type == "float")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                    }
                }
                if (type == "date" || type == "double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8;
                        case "WORD": return 4;
                        case "DWORD": return 2;
                    }
                }
                if (type == "string")
                {
                    // The length comes from the number box; e.g. 0 or 120 throws.
                    int lenx = Convert.ToInt32(nbxMTypeLen.Number);
                    if (lenx < 1 || lenx > 100) throw new Exception("string取值长度为1-100，请重新填写！");
                    else return lenx;
                }

            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));

        }


        /// <summary>
        /// 对象数量检测
        /// </summary>
        void PLCObjNumCheck()
        {
            // For example, double on Word needs 4 objects, so a protocol limit of 2 throws with
            // the limit and format in the message.
            if (GetPLCObjNum() > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            #region DB偏移检测
            // When the DB block box is shown, its text must convert to UInt32. Empty or
            // non-numeric text, or a negative number, throws here and is reported as a format
            // error.
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                UInt32 dboffset = Convert.ToUInt32(tbxDBOffset.Text);
            }
            #endregion
        }

        /// <summary>
        /// 备注信息检测
        /// </summary>
        void OrderNoteCheck()
        {
            // Checked only while the note box is visible. A single "-" passes; any other text must
            // pass IsXMLDocStr and be at most 20 bytes.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text))  throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
 
            }
        }


        void SiemensCheck()
        {
            // Applies only to protocols whose file name contains SIEMENS. A Word or DWORD format
            // must pair with one of the listed type names, searched in the stored form returned by
            // GetMqttObjType mapped back to its display name; Bit is not checked.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mtype = ConvertPeltaroTypeToTianYI(GetMqttObjType());

                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!mtype.Contains("INT16U") && !mtype.Contains("enum"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mtype.Contains("INT32U") && !mtype.Contains("Int32") && !mtype.Contains("float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// 设备对象地址写入
        /// </summary>
        string ParseOffAddr()
        {
            // Turns the typed start address into the device offset stored as ObjOffset. The typed
            // value and StartValue both go through SysConvert with the object's base and are
            // parsed as decimal Int64. With a nonzero start the result is typed − start +
            // ValueMin, e.g. 5, 1 and 0 give "4". With start 0 it is typed + ValueMin, plus
            // ".decimal" when the increment is 0.1, e.g. 12, 0 and 3 give "12.3".
            string showOff = tbxDevOffInt.Text;
            #region 常规对象写偏移值
            string off = PrtolNode.SysConvert(showOff, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                string startoff = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 calculateoff = Convert.ToInt64(off) - Convert.ToInt64(startoff);
                return (calculateoff + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string resoff = (Convert.ToInt64(off) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1") return resoff + "." + cmbxDevOffDeci.Text;
                else return resoff;
            }

            #endregion
        }


        /// <summary>
        /// Every topic counts one value here; this feeds MqttNum on the trial topics that size the
        /// allocation.
        /// </summary>
        private string GetMqttCount()
        {

            return "1";
        }


        /// <summary>
        /// 数据类型名称转换
        /// </summary>
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            // Reverse of ConvertPeltaroTypeToTianYI, from combo names to stored names: "enum"
            // gives "INT16S" and "date" gives "INT64S". "string" becomes "Char", which
            // GetMqttObjType completes with the length. Null, empty or unknown names give "".
            if (string.IsNullOrEmpty(tianyitype))
                return "";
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

            return "";

        }



        private string GetMqttObjType()
        {
            // Stored type of the current selection, e.g. "string" with length 16 gives "Char[16]"
            // and "float" gives "Float"; it throws when no type is selected.
            string mqtttype =  ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());
            if (mqtttype.Contains("Char")) return "Char[" + nbxMTypeLen.Number.ToString() + "]";
            return mqtttype;
                
        }


        /// <summary>
        /// 新对象地址分配
        /// </summary>
        /// <returns></returns>
        string AboxObjOffParse()
        {
            // Automatic gateway address: Bit formats use M space, all others D space. A new topic
            // goes one past the highest end address in that space, or at 10 when nothing ends
            // above 9. If that would pass Init.ABoxMaxAddr, the sorted topics are scanned for a
            // gap. An edited topic keeps its offset when its format is unchanged and it needs no
            // more room. Errors are rethrown with a data processing prefix.
            try
            {
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                #region 自动分配


                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        // For example, M topics ending at 14 and 25 give maxadder 25, so the new
                        // topic starts at "26".
                        int maxadder = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic item in topiclist)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > maxadder)
                                {
                                    maxadder = item.ABoxEndAdder;
                                }
                            }
                            if (maxadder <= 9) // 保留10个Bit点为键值对
                            {
                                return "10";
                            }

                            // A trial topic at maxadder + 1 yields the end address the new topic
                            // would reach, for comparison with Init.ABoxMaxAddr.
                            ComTopic topict = new ComTopic();
                            topict.ABoxObj = "M";
                            topict.ObjFormat = "Bit";
                            topict.MqttType = GetMqttObjType();
                            topict.MqttNum = GetMqttCount();
                            topict.ABoxOffset = (maxadder + 1).ToString();

                            if (topict.ABoxEndAdder > Init.ABoxMaxAddr)
                            {

                                List<ComTopic> topiclst = new List<ComTopic>();

                                // A placeholder at offset 9 stands in for the block below 10, so
                                // the first gap considered lies after it.
                                ComTopic zerotopic = new ComTopic();
                                zerotopic.ABoxObj = "M";
                                zerotopic.ObjFormat = "Bit";
                                zerotopic.ABoxOffset = "9";
                                zerotopic.MqttType = "bool";
                                zerotopic.MqttNum = "1";
                                topiclst.Add(zerotopic);

                                foreach (ComTopic comtopic in topiclist)
                                {
                                    if (comtopic.ABoxObj == "M")
                                    {
                                        ComTopic topiccopy = new ComTopic();
                                        topiccopy.ABoxObj = comtopic.ABoxObj;
                                        topiccopy.ObjFormat = comtopic.ObjFormat;
                                        topiccopy.ABoxOffset = comtopic.ABoxOffset;
                                        topiccopy.MqttType = comtopic.MqttType;
                                        topiccopy.MqttNum = comtopic.MqttNum;
                                        topiclst.Add(topiccopy);
                                    }

                                }

                                // Gaps are found by comparing neighbours, so this depends on Sort
                                // ordering ComTopic by address.
                                topiclst.Sort();


                                // A gap must be strictly larger than NumABox. For example, an
                                // entry ending at 20 followed by one starting at 30 gives 10, so a
                                // topic needing up to 9 fits and starts at 21.
                                for (int i = 0; i < topiclst.Count - 1; i++)
                                {
                                    int spacenum = topiclst[i + 1].ABoxStartAdder - topiclst[i].ABoxEndAdder;
                                    if (spacenum > topict.NumABox)
                                    {
                                        return (topiclst[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (maxadder + 1).ToString();
                        }
                        else
                        {
                            // Same search as the Bit branch, over D topics.
                            foreach (ComTopic item in topiclist)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > maxadder)
                                {
                                    maxadder = item.ABoxEndAdder;
                                }

                            }
                            if (maxadder <= 9) // 保留10个Bit点为键值对
                            {
                                return "10";
                            }

                            ComTopic topict = new ComTopic();
                            topict.ABoxObj = "D";
                            topict.ObjFormat = cmbxObjFormat.Text;
                            topict.MqttType = GetMqttObjType();
                            topict.MqttNum = GetMqttCount();
                            topict.ABoxOffset = (maxadder + 1).ToString();

                            if (topict.ABoxEndAdder > Init.ABoxMaxAddr)
                            {
                                List<ComTopic> topiclst = new List<ComTopic>();

                                // The placeholder for the D block below 10 is a one-word enum at
                                // offset 9.
                                ComTopic zerotopic = new ComTopic();
                                zerotopic.ABoxObj = "D";
                                zerotopic.ObjFormat = "Word";
                                zerotopic.ABoxOffset = "9";
                                zerotopic.MqttType = "enum";
                                zerotopic.MqttNum = "1"; 
                                topiclst.Add(zerotopic);

                                foreach (ComTopic comtopic in topiclist)
                                {
                                    if (comtopic.ABoxObj == "D")
                                    {
                                        ComTopic topiccopy = new ComTopic();
                                        topiccopy.ABoxObj = comtopic.ABoxObj;
                                        topiccopy.ObjFormat = comtopic.ObjFormat;
                                        topiccopy.ABoxOffset = comtopic.ABoxOffset;
                                        topiccopy.MqttType = comtopic.MqttType;
                                        topiccopy.MqttNum = comtopic.MqttNum;
                                        topiclst.Add(topiccopy);
                                    }

                                }

                                topiclst.Sort();


                                for (int i = 0; i < topiclst.Count - 1; i++)
                                {
                                    int spacenum = topiclst[i + 1].ABoxStartAdder - topiclst[i].ABoxEndAdder;
                                    if (spacenum > topict.NumABox)
                                    {
                                        return (topiclst[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }

                            return (maxadder + 1).ToString();
                        }
                    }
                    else
                    {
                        // With no topics yet, the first address after 0 to 9 is used.
                        return "10";
                    }
                }
                else
                {
                    // Sizes the topic as now entered, to compare with its stored size.
                    ComTopic thistopict = new ComTopic();
                    thistopict.ObjFormat = cmbxObjFormat.Text;
                    thistopict.MqttType = GetMqttObjType();
                    thistopict.MqttNum = GetMqttCount();
                    // For example, a Word topic changed from double to float keeps its offset when
                    // the new NumABox is not larger. A different format goes through the search
                    // instead.
                    if (thistopict.NumABox <= ComTopicObj.NumABox && thistopict.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }


                    // With one topic or none, the address is 10.
                    if (topiclist.Count > 1)
                    {
                        int maxadder = 0;

                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {

                            foreach (ComTopic item in topiclist)
                            {
                                // The edited topic, and while it is in M any topic ending where it
                                // ends, is skipped, so its own old span does not raise maxadder.
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > maxadder && item != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        maxadder = item.ABoxEndAdder;
                                    }
                                }
                            }

                            if (maxadder <= 9) // 保留10个Bit点为键值对
                            {
                                return "10";
                            }

                            thistopict.ABoxObj = "M";
                            thistopict.ObjFormat = "Bit";
                            thistopict.MqttType = GetMqttObjType();
                            thistopict.MqttNum = GetMqttCount();
                            thistopict.ABoxOffset = (maxadder + 1).ToString();
                            if (thistopict.ABoxEndAdder > Init.ABoxMaxAddr)
                            {
                                List<ComTopic> topiclst = new List<ComTopic>();

                                ComTopic zerotopic = new ComTopic();
                                zerotopic.ABoxObj = "M";
                                zerotopic.ObjFormat = "Bit";
                                zerotopic.ABoxOffset = "9";
                                zerotopic.MqttType = "bool";
                                zerotopic.MqttNum = "1";
                                topiclst.Add(zerotopic);

                                foreach (ComTopic comtopic in topiclist)
                                {
                                    // The edited topic is left out of the gap scan, so its old
                                    // span counts as free.
                                    if (comtopic.ABoxObj == "M" && comtopic != ComTopicObj)
                                    {
                                        ComTopic topiccopy = new ComTopic();
                                        topiccopy.ABoxObj = comtopic.ABoxObj;
                                        topiccopy.ObjFormat = comtopic.ObjFormat;
                                        topiccopy.ABoxOffset = comtopic.ABoxOffset;
                                        topiccopy.MqttType = comtopic.MqttType;
                                        topiccopy.MqttNum = comtopic.MqttNum;
                                        topiclst.Add(topiccopy);
                                    }

                                }

                                topiclst.Sort();


                                for (int i = 0; i < topiclst.Count - 1; i++)
                                {
                                    int spacenum = topiclst[i + 1].ABoxStartAdder - topiclst[i].ABoxEndAdder;
                                    if (spacenum > thistopict.NumABox)
                                    {
                                        return (topiclst[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (maxadder + 1).ToString();
                        }
                        else
                        {
                            // In D space only topics ending at the same address as the edited one
                            // are skipped while the edited one is in D.
                            foreach (ComTopic item in topiclist)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > maxadder)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        maxadder = item.ABoxEndAdder;
                                    }
                                }

                            }
                            if (maxadder <= 9) // 保留10个Bit点为键值对
                            {
                                return "10";
                            }


                            thistopict.ABoxObj = "D";
                            thistopict.ObjFormat = cmbxObjFormat.Text;
                            thistopict.MqttType = GetMqttObjType();
                            thistopict.MqttNum = GetMqttCount();
                            thistopict.ABoxOffset = (maxadder + 1).ToString();




                            if (thistopict.ABoxEndAdder > Init.ABoxMaxAddr)
                            {

                                List<ComTopic> topiclst = new List<ComTopic>();

                                ComTopic zerotopic = new ComTopic();
                                zerotopic.ABoxObj = "D";
                                zerotopic.ObjFormat = "Word";
                                zerotopic.ABoxOffset = "9";
                                zerotopic.MqttType = "enum";
                                zerotopic.MqttNum = "1";
                                topiclst.Add(zerotopic);

                                foreach (ComTopic comtopic in topiclist)
                                {
                                    if (comtopic.ABoxObj == "D" && comtopic != ComTopicObj)
                                    {
                                        ComTopic topiccopy = new ComTopic();
                                        topiccopy.ABoxObj = comtopic.ABoxObj;
                                        topiccopy.ObjFormat = comtopic.ObjFormat;
                                        topiccopy.ABoxOffset = comtopic.ABoxOffset;
                                        topiccopy.MqttType = comtopic.MqttType;
                                        topiccopy.MqttNum = comtopic.MqttNum;
                                        topiclst.Add(topiccopy);
                                    }

                                }

                                topiclst.Sort();

                                for (int i = 0; i < topiclst.Count - 1; i++)
                                {
                                    int spacenum = topiclst[i + 1].ABoxStartAdder - topiclst[i].ABoxEndAdder;
                                    if (spacenum > thistopict.NumABox)
                                    {
                                        return (topiclst[i].ABoxEndAdder + 1).ToString();
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }

                            return (maxadder + 1).ToString();
                        }
                    }
                    else
                    {
                        return "10";
                    }
                }


                #endregion

            }
            catch (Exception err)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }


        /// <summary>
        /// Abox对象地址写入
        /// </summary>
        string AboxObjOffParse(Int64 objaddr)
        {

            // Manual gateway address: accepts 0 to 99999 and returns it as text if the topic's
            // span overlaps no other topic in the same space, M for Bit and D otherwise. When
            // editing, topics ending where the edited one ends are ignored, so keeping the old
            // address passes.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }

            try
            {

                #region 手动分配
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            ComTopic thistopict = new ComTopic();
                            thistopict.ObjFormat = cmbxObjFormat.Text;
                            thistopict.MqttType = GetMqttObjType();
                            thistopict.MqttNum = GetMqttCount();
                            thistopict.ABoxOffset = objaddr.ToString();
                            // The four tests cover every overlap: the new start inside an existing
                            // span, the new end inside it, or an existing start or end inside the
                            // new span. For example, existing 20 to 23 and new 22 to 25 fail the
                            // first test.
                            foreach (ComTopic item in topiclist)
                            {


                                if (item.ABoxObj == "M")
                                {
                                    if (item.ABoxStartAdder <= thistopict.ABoxStartAdder
                                    && thistopict.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= thistopict.ABoxEndAdder
                                    && thistopict.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (thistopict.ABoxStartAdder <= item.ABoxStartAdder
                                       && item.ABoxStartAdder <= thistopict.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (thistopict.ABoxStartAdder <= item.ABoxEndAdder
                                       && item.ABoxEndAdder <= thistopict.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }


                            }

                            return objaddr.ToString();
                        }
                        else
                        {

                            ComTopic thistopict = new ComTopic();
                            thistopict.ObjFormat = cmbxObjFormat.Text;
                            thistopict.MqttType = GetMqttObjType();
                            thistopict.MqttNum = GetMqttCount();
                            thistopict.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic item in topiclist)
                            {


                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= thistopict.ABoxStartAdder
                                    && thistopict.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= thistopict.ABoxEndAdder
                                    && thistopict.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (thistopict.ABoxStartAdder <= item.ABoxStartAdder
                                       && item.ABoxStartAdder <= thistopict.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (thistopict.ABoxStartAdder <= item.ABoxEndAdder
                                       && item.ABoxEndAdder <= thistopict.ABoxEndAdder)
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
                        // With no topics, any address in range is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic thistopict = new ComTopic();
                        thistopict.ObjFormat = cmbxObjFormat.Text;
                        thistopict.MqttType = GetMqttObjType();
                        thistopict.MqttNum = GetMqttCount();
                        thistopict.ABoxOffset = objaddr.ToString();

                        foreach (ComTopic item in topiclist)
                        {
                            if (item.ABoxObj == "M" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= thistopict.ABoxStartAdder
                                && thistopict.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (item.ABoxStartAdder <= thistopict.ABoxEndAdder
                                && thistopict.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (thistopict.ABoxStartAdder <= item.ABoxStartAdder
                                   && item.ABoxStartAdder <= thistopict.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (thistopict.ABoxStartAdder <= item.ABoxEndAdder
                                   && item.ABoxEndAdder <= thistopict.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }

                        return objaddr.ToString();
                    }
                    else
                    {

                        ComTopic thistopict = new ComTopic();
                        thistopict.ObjFormat = cmbxObjFormat.Text;
                        thistopict.MqttType = GetMqttObjType();
                        thistopict.MqttNum = GetMqttCount();
                        thistopict.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic item in topiclist)
                        {


                            if (item.ABoxObj == "D" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= thistopict.ABoxStartAdder
                                && thistopict.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (item.ABoxStartAdder <= thistopict.ABoxEndAdder
                                && thistopict.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (thistopict.ABoxStartAdder <= item.ABoxStartAdder
                                   && item.ABoxStartAdder <= thistopict.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (thistopict.ABoxStartAdder <= item.ABoxEndAdder
                                   && item.ABoxEndAdder <= thistopict.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }

                #endregion
            }
            catch (Exception err)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }


        /// <summary>
        /// 设备地址写入
        /// </summary>
        string GetPlcObjName()
        {
            // Device object name stored in ObjName. A mapped name containing DB takes the typed
            // block number, e.g. block 5 gives "DB5"; any other mapped name is used as it is.
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }


        /// <summary>
        /// 展示地址数据处理
        /// </summary>
        /// <returns></returns>
        string GetShowObjName()
        {
            // Display form stored in ShowObj: visible object name, dash, start address, e.g.
            // "DB5-12.3" with decimals enabled. Without decimals the address is upper-cased, e.g.
            // "1a" becomes "1A".
            string objname;
            if (cmbxObjName.Text.Contains("DB")) objname = "DB" + tbxDBOffset.Text;
            else objname = cmbxObjName.Text;

            if (cmbxDevOffDeci.IsEnabled) return objname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return objname + "-" + tbxDevOffInt.Text.ToUpper();

        }


        #region 指令的初始化

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The checks and address computation run first and stop with a message before anything is
        /// changed. Their order decides which error is reported first.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string deviceOff;
            string aboxOff;

            try
            {
                OrdNameCheck();// 指令名称
                StartAddreCheck();//设备偏移地址
                PLCObjNumCheck();//对象数量
                OrderNoteCheck();//备注信息       
                SiemensCheck();//西门子信息
                deviceOff = ParseOffAddr();
                // Init.IsAutoAllot chooses between the search and the address typed in nbxAboxOff.
                if (Init.IsAutoAllot) aboxOff = AboxObjOffParse();
                else aboxOff = AboxObjOffParse(nbxAboxOff.Number);
            }
            catch (Exception err)
            {
                // Errors from AboxObjOffParse already carry a data processing prefix, so those
                // messages show both prefixes.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + err.Message);
                return;
            }

            try
            {
                // Only a new topic gets a fresh command id; an edited topic keeps its own.
                if (ComTopicObj.Parent == null)
                {
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }

                ComTopicObj.ABoxOffset = aboxOff;
                ComTopicObj.CmdName = tbxOrdName.Text;

                // Read-only objects give RO, all others RW.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";

                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = deviceOff;
                ComTopicObj.ShowObj = GetShowObjName();
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT"))
                    ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";
                ComTopicObj.MqttType = GetMqttObjType();
                // MqttNum matches GetMqttCount, and PublishMode is always Efficient here.
                ComTopicObj.MqttNum = "1";
                ComTopicObj.PublishMode = "Efficient";
                ComTopicObj.Note = tbxNote.Text;


                #region 天翼备案文件自动刷新


                //设备备案列表去除当前订阅项
                if (ComTopicObj.Parent == null)
                {
                    // The topic leaves the list it sits in now: the platform list for a new topic,
                    // or its parent device's group for an existing one. This happens before the
                    // lists are read and before MonitTopicAdd attaches it to the selected device.
                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }

                List<ComTopic> newtotaltopiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                List<ComTopic> devicetopic = AboxInfo.Init.TopicParam.TianYiIotTopic;  //设备提交的设备订阅指令

                #region 列表拷贝

                // A new list holding the same ComTopic objects, so IsUpinstruct gets its own list
                // while the items stay shared.
                List<ComTopic> destcmtopic = new List<ComTopic>();
                foreach (ComTopic obj in devicetopic)
                {
                    destcmtopic.Add(obj);
                }

                #endregion


                TianYiInstructRefresh.IsUpinstruct(ComDevObj, destcmtopic, newtotaltopiclist, ComTopicObj);


                #endregion

                ComDevObj.MonitTopicAdd(ComTopicObj);
                // IsEdit is set and the window closed only when every step above succeeded; a
                // failure shows a message and keeps the window open.
                IsEdit = true;
                this.Close();
            }
            catch (Exception err)
            {

                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }


        #endregion
    }
}
