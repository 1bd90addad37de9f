/*
 * Edits one device command in a modal-style window and stores it as an MTopic in
 * MqttDoc.Init.TopicList. The protocol XML named by the device's ProtocolFileName drives the
 * choices. Picking a format fills the object list; picking an object loads its address rules into
 * OrderPrtol and sets up the decimal-address combo. The data-type list is then rebuilt for that
 * format. On OK, the inputs are checked, the device address is converted, and an ABox mapping
 * range is either found automatically or checked for overlap. Then a new topic is appended or the
 * passed topic is updated in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    public partial class LormeTraCmdWin : Window
    {
        /// <summary>
        /// Holds the DataFormat child node whose name matched the selected format;
        /// DataObjNameRefresh assigns it each time the format changes.
        /// </summary>
        XmlNode DataObjNameNode;

        /// <summary>
        /// In add mode this topic only supplies the device connection fields copied into the new
        /// command; in edit mode it is the command itself and is overwritten on OK.
        /// </summary>
        MTopic ComDevObj = new MTopic();


        /// <summary>
        /// Parsed protocol definition; every combo refresh walks its /Info/DataFormat children, so
        /// it must be loaded before any selection event fires.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();

        /// <summary>
        /// True only when the two-argument constructor was used; it selects the edit path in
        /// loading, ABox allocation and saving.
        /// </summary>
        bool IsModify = false;

        /// <summary>
        /// These localized labels are both the data-type combo items and the keys every later
        /// comparison uses, so matching depends on the language in effect when the window was
        /// built.
        /// </summary>
        string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        string cmbxItm4String = MLanguage.Switch("string（单字字符串）", "string");
        string cmbxItm5Long = MLanguage.Switch("long（双字十进制数）", "long（Decimal number）");
        string cmbxItm6ULong = MLanguage.Switch("ulong（双字无符号数）", "ulong（Unsigned number）");
        string cmbxItm7Longlong = MLanguage.Switch("longlong（四字十进制数）", "longlong（Decimal number）");
        string cmbxItm8Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        string cmbxItm9Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");

        /// <summary>
        /// Collects the protocol rules for the current format and object: format-level values from
        /// DataObjNameRefresh and object-level values from DevStartAddreRefresh. The checks and
        /// ParseOffAddr read it later.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();

        /// <summary>
        /// Add mode: the topic only serves as the source of device settings for the new command.
        /// </summary>
        public LormeTraCmdWin(MTopic mTopic)
        {
            this.InitializeComponent();
            this.ComDevObj = mTopic;
        }

        /// <summary>
        /// Choosing this overload is what puts the dialog in edit mode; the passed topic is edited
        /// in place when OK succeeds.
        /// </summary>
        public LormeTraCmdWin(MTopic mTopic, bool IsChange)
        {
            this.InitializeComponent();
            this.IsModify = true;
            this.ComDevObj = mTopic;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Filling the combos here raises their SelectionChanged handlers, so OrderPrtol and
            // the dependent lists are filled before the user interacts.
            if (IsModify)
            {
                ModifyInitShow();
            }
            else
            {
                NewAddInitShow();
            }
            // The auto-allot flag lives on LoadParam.Init, not on this window; when it is set, the
            // manual ABox address row is hidden because AboxObjOffParse() picks the range.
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
            // Runs last so the English texts overwrite the Chinese defaults from the XAML after
            // the initial fill.
            LanguangeHint();
        }
    

        /// <summary>
        /// Add-mode setup: lists the formats from the protocol file and selects the first one,
        /// which starts the refresh chain. Errors are shown rather than thrown.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                this.XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

                // Only continues when the loaded document has more than one child node; otherwise
                // the combos stay empty.
                if (this.XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataFormatNodes = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element name under /Info/DataFormat becomes one format choice,
                    // for example an element named Word gives the item "Word".
                    foreach (XmlNode itemNode in DataFormatNodes)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(itemNode.Name);
                        }
                        catch { }
                    }
                    // Setting the index raises CmbxDataFormat_SelectionChanged, which runs
                    // DataObjNameRefresh. That fills the object list and selects it, which in turn
                    // runs DevStartAddreRefresh.
                    cmbxDataFormat.SelectedIndex = 0;

                    // The object list is normally already at index 0 after the chain above; this
                    // re-asserts the first object.
                    cmbxDataObjName.SelectedIndex = 0;
                }
            }
            catch (Exception Err)
            {
                // A missing protocol file or a missing /Info/DataFormat node ends here as a
                // message box, leaving the dialog open with empty lists.
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Edit-mode setup: rebuilds the same lists as add mode, then puts the stored command's
        /// values back into the controls. The order matters because each selection triggers
        /// refreshes that reset later fields.
        /// </summary>
        private void ModifyInitShow()
        {
            this.tbxOrdName.Text = this.ComDevObj.ObjectName;

            this.XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

            if (this.XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode DataFormatNodes = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode itemNode in DataFormatNodes)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(itemNode.Name);
                    }
                    catch { }
                }
                // Setting Text to a matching item selects it, which raises the same refresh chain
                // as in add mode and fills the object list and OrderPrtol.
                this.cmbxDataFormat.Text = ComDevObj.DataFormat;

                // The items are plain strings, so SelectedValue matches by the stored display
                // name. This runs DevStartAddreRefresh for that object, which clears and refills
                // the decimal combo.
                this.cmbxDataObjName.SelectedValue = ComDevObj.ShowObjName;

                // The start address text is restored only after the object selection, because the
                // refresh above may overwrite it. A stored "120.3" splits at the first dot into
                // "120" and "3".
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                try
                {
                    // A non-numeric ABoxOffset leaves the number box at its current value instead
                    // of failing the load.
                    nbxAboxOff.Number = Convert.ToInt64(ComDevObj.ABoxOffset);
                }
                catch { }

                // Rebuilt here because the refresh chain already filled the list and selected
                // index 0; this rebuild is followed by selecting the stored type.
                cmbxMDataType.Items.Clear();

                // Same rule as RefreshMDataType: bit data allows only byte. Here the combo is also
                // locked with that single item selected.
                if (ComDevObj.DataFormat.ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.SelectedIndex = 0;
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm6ULong);
                    cmbxMDataType.Items.Add(cmbxItm7Longlong);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);

                    // Word formats drop byte; dword formats also drop short and ushort. If the
                    // stored type was removed, the switch below finds no item and nothing is
                    // selected.
                    if (ComDevObj.DataFormat.ToUpper() == "WORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    }
                    if (ComDevObj.DataFormat.ToUpper() == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }
                // These codes are the same ones GetMqttObjType produces, so a saved type
                // round-trips: 0 byte, 1 short, 2 ushort, 3 long, 4 ulong, 5 longlong, 6 float, 7
                // double.
                switch (ComDevObj.ObjectTypeInt)
                {
                    case 0:
                        cmbxMDataType.SelectedItem = cmbxItm1Byte;
                        break;
                    case 1:
                        cmbxMDataType.SelectedItem = cmbxItm2Short;
                        break;
                    case 2:
                        cmbxMDataType.SelectedItem = cmbxItm3UShort;
                        break;
                    case 3:
                        cmbxMDataType.SelectedItem = cmbxItm5Long;
                        break;
                    case 4:
                        cmbxMDataType.SelectedItem = cmbxItm6ULong;
                        break;
                    case 5:
                        cmbxMDataType.SelectedItem = cmbxItm7Longlong;
                        break;
                    case 6:
                        cmbxMDataType.SelectedItem = cmbxItm8Float;
                        break;
                    case 7:
                        cmbxMDataType.SelectedItem = cmbxItm9Double;
                        break;
                }
            }
        }
        
        /// <summary>
        /// The Chinese branch changes nothing because the XAML already carries Chinese texts; any
        /// other language gets the English labels.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {

            }
            else
            {
                swbtnAutoallot.TextLeft = "Auto Allot";
                swbtnAutoallot.TextRight = "Manually";

                lbTitle.Content = "Communication Order setting";
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAboxOff.Content = "ABox Mapped：";
                hlbDataType.Content = "Data Type：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed by the time it runs, so the
        /// exception is ignored and the click just does nothing.
        /// </summary>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Greys a disabled text box and clears its text, so a disabled field never keeps a value
        /// that could be read later.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox TextBoxHead = sender as TextBox;
                if (TextBoxHead.IsEnabled)
                {
                    TextBoxHead.Background = Brushes.Transparent;
                    TextBoxHead.BorderBrush = Brushes.Black;
                }
                else
                {
                    TextBoxHead.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    TextBoxHead.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    TextBoxHead.Text = "";
                }
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Rebuilds the data-type choices for the selected format and always selects the first
        /// remaining entry.
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                this.cmbxMDataType.Items.Clear();

                // If no format is selected, SelectedValue is null, the exception is caught below,
                // and the list stays empty.
                if (this.cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.IsEnabled = true;
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm6ULong);
                    cmbxMDataType.Items.Add(cmbxItm7Longlong);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);

                    // Example: format "DWORD" ends with long, ulong, longlong, float and double,
                    // and long is selected.
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "WORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    }
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }
                // With the list reset, the previous type choice is lost whenever the format
                // changes.
                cmbxMDataType.SelectedIndex = 0;
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// Fills the object combo from the children of the selected format node and loads that
        /// format's attributes into OrderPrtol. It then refreshes the data-type list.
        /// </summary>
        private void DataObjNameRefresh()
        {
            this.cmbxDataObjName.Items.Clear();

            if (this.XmlProtocolObj != null)
            {
                XmlNode DataFormatNodes = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Recorded before the loop, so OrderPrtol reflects the new format even if no
                // matching node is found.
                OrderPrtol.SelsctDataFormat = this.cmbxDataFormat.SelectedValue.ToString();
                foreach (XmlNode itemNode in DataFormatNodes)
                {
                    try
                    {
                        if (this.cmbxDataFormat.SelectedValue.ToString() == itemNode.Name)
                        {
                            // A missing attribute makes Attributes[...] return null and the .Value
                            // access throws; each catch substitutes a default: increment 1,
                            // maxDecimalNum 7, maxNumOneCmd 99999, objectNumScale 2.
                            try { OrderPrtol.Increment = itemNode.Attributes["increment"].Value; } catch { OrderPrtol.Increment = "1"; }
                            try { OrderPrtol.MaxDecimalNum = itemNode.Attributes["maxDecimalNum"].Value; } catch { OrderPrtol.MaxDecimalNum = "7"; }
                            try { OrderPrtol.MaxNumOneCmd = itemNode.Attributes["maxNumOneCmd"].Value; } catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            try { OrderPrtol.ObjectNumScale = itemNode.Attributes["objectNumScale"].Value; } catch { OrderPrtol.ObjectNumScale = "2"; }


                            // Every child element of the matching format node becomes one object
                            // name, in document order.
                            DataObjNameNode = itemNode;
                            foreach (XmlNode childNode in itemNode)
                            {
                                this.cmbxDataObjName.Items.Add(childNode.Name);
                            }
                            // Only the first format node with that name is used.
                            break;
                        }
                    }
                    catch { }
                }

                // Selecting index 0 raises CmbxDataObjName_SelectionChanged, so the object-level
                // rules are loaded as soon as the format changes.
                this.cmbxDataObjName.SelectedIndex = 0;
            }

            // Runs even when XmlProtocolObj is null, so the type list always follows the current
            // format.
            RefreshMDataType();
        }

        /// <summary>
        /// Loads the selected object's address rules into OrderPrtol, checks the current start
        /// address against them, and sets up the decimal part of the address.
        /// </summary>
        private void DevStartAddreRefresh()
        {
            this.cmbxDevOffDeci.Items.Clear();

            if (this.XmlProtocolObj != null)
            {
                XmlNode DataFormatNodes = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode itemNode in DataFormatNodes)
                {
                    try
                    {
                        if (this.cmbxDataFormat.SelectedValue.ToString() == itemNode.Name)
                        {
                            foreach (XmlNode childNode in itemNode)
                            {
                                // If no object is selected, SelectedItem is null and the catch
                                // below skips the whole format, leaving the previous object-level
                                // values in OrderPrtol.
                                if (childNode.Name == this.cmbxDataObjName.SelectedItem.ToString())
                                {
                                    // Each missing child node throws and falls back to a default:
                                    // ViewPower 10, StartValue 0, ReadOnly FALSE, the node's own
                                    // name as map object, ValueMin 0, ValueMax empty.
                                    try { OrderPrtol.ViewPower = childNode.SelectSingleNode("ViewPower").InnerXml; } catch { OrderPrtol.ViewPower = "10"; }
                                    try { OrderPrtol.StartValue = childNode.SelectSingleNode("StartValue").InnerXml; } catch { OrderPrtol.StartValue = "0"; }
                                    try { OrderPrtol.ReadOnly = childNode.SelectSingleNode("ReadOnly").InnerXml; } catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try { OrderPrtol.MapObjectName = childNode.SelectSingleNode("MapObject").Attributes["name"].Value; } catch { OrderPrtol.MapObjectName = childNode.Name; }
                                    try { OrderPrtol.ValueMin = childNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml; } catch { OrderPrtol.ValueMin = "0"; }
                                    // An empty ValueMax turns off the range test in
                                    // CheckDevOffInt, so objects without a ValueMax accept any
                                    // start address.
                                    try { OrderPrtol.ValueMax = childNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml; } catch { OrderPrtol.ValueMax = ""; }

                                    break;
                                }
                            }

                            // Runs after the new limits are stored, so text typed for the previous
                            // object is checked against the new range and replaced by StartValue
                            // if it falls outside.
                            CheckDevOffInt();

                            // Only the exact string "0.1" enables the decimal part; any other
                            // increment keeps addresses whole.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;

                                // The bound is inclusive: MaxDecimalNum "7" gives the items 0 to
                                // 7, eight entries, with 0 selected.
                                for (int i = 0, j = Convert.ToInt32(OrderPrtol.MaxDecimalNum); i <= j; i++)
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
                            // Stops at the first format node with the selected name, matching
                            // DataObjNameRefresh.
                            break;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Checks the start address text against the object's range and, when it falls outside,
        /// resets the text to StartValue. It returns false in that case and is used both on focus
        /// loss and as the OK-time check.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The text is converted with the object's ViewPower through PrtolNode.SysConvert,
                // then parsed as a 64-bit integer. Text that cannot be parsed throws to the
                // caller.
                Int64 inputValue = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));

                if (OrderPrtol.ShowValueMin <= inputValue && inputValue <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // Resetting here means StartAddreCheck reports the error while the box already
                    // shows a valid starting value.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Returns true when the typed text contains a character outside the digit set for the
        /// object's ViewPower: 0-7 for 8, 0-9 for 10, 0-9 and A-F in either case for 16, and 0-9
        /// for any other value.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    r = new System.Text.RegularExpressions.Regex("[^0-7]");
                    break;
                case "10":
                    r = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
                case "16":
                    r = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
                    break;
            }
            // Example with ViewPower "16": typing "G" matches and is rejected, while "b" does not
            // match and is accepted.
            return r.IsMatch(strinput);
        }

        /// <summary>
        /// Writes the shared LoadParam.Init flag that BtnOK_Click reads to choose between automatic
        /// and manual ABox allocation, and shows the manual row only in manual mode.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A format change repopulates objects, OrderPrtol and data types, then sets the ABox area
        /// letter shown next to the manual address.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataObjNameRefresh();

                // Bit formats map into the M area and all others into D; AboxObjOffParse and
                // BtnOK_Click use the same split.
                if (this.cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("BIT"))
                {
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Any change of data object reloads its address rules and decimal options.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }

        /// <summary>
        /// Validates the address when the user leaves the box, so an out-of-range value is replaced
        /// by StartValue straight away.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckDevOffInt();
            }
            catch
            {
                tbxDevOffInt.Text = OrderPrtol.StartValue;
            }
        }

        /// <summary>
        /// Setting Handled to true drops the keystroke, so only digits valid for the current
        /// ViewPower reach the box.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = CheckDevOffInput(e.Text);
        }

        /// <summary>
        /// Caps the ABox number at 65535 whenever it is raised above it.
        /// </summary>
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (nbxAboxOff.Number > 65535)
                {
                    nbxAboxOff.Number = 65535;
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Checks that the name is present, passes StringFormat.IsChineseName02, fits in 20 bytes
        /// and is not already used by another command of the same device. Each failure throws with
        /// a localized message.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    // The limit is in bytes as measured by StringFormat.GetByteLength, not
                    // characters, so names with Chinese characters reach it sooner.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }

                    // An unchanged name in edit mode skips the duplicate search, otherwise the
                    // command would collide with itself.
                    if (IsModify && this.tbxOrdName.Text == this.ComDevObj.ObjectName)
                    {

                    }
                    else
                    {
                        // Uniqueness is per device: the same name is allowed on a different
                        // DeviceName.
                        foreach (MTopic item in MqttDoc.Init.TopicList)
                        {
                            if (this.tbxOrdName.Text == item.ObjectName && ComDevObj.DeviceName == item.DeviceName)
                            {
                                throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("指令名称只允许数字、字母和汉字", "Only Numbers, letters and characters are allowed in order names"));
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
            }
        }

        /// <summary>
        /// Turns the false result of CheckDevOffInt into an exception for BtnOK_Click; as a side
        /// effect the text box is reset to StartValue.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }

        /// <summary>
        /// Checks the register count against the protocol's maxNumOneCmd and returns the byte
        /// length of the chosen type as text, which is stored as ObjectLength.
        /// </summary>
        private string ObjNumCheck()
        {
            int Objnum = GetObjNum();
            // Example: a double on a BYTE format needs 8 objects, so a protocol with maxNumOneCmd
            // "4" rejects it.
            if (Objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }

            int objnum = 0;
            // Throws if no data type is selected, because SelectedItem is null.
            string MqttObjType = this.cmbxMDataType.SelectedItem.ToString();


            if (MqttObjType == cmbxItm1Byte)
            {
                objnum = 1;
            }
            if (MqttObjType == cmbxItm2Short || MqttObjType == cmbxItm3UShort || MqttObjType == cmbxItm4String)
            {
                objnum = 2;
            }
            if (MqttObjType == cmbxItm5Long || MqttObjType == cmbxItm6ULong || MqttObjType == cmbxItm8Float)
            {
                objnum = 4;
            }
            if (MqttObjType == cmbxItm7Longlong || MqttObjType == cmbxItm9Double)
            {
                objnum = 8;
            }
            // Zero means the selection matched none of the known labels.
            if (objnum == 0)
            {
                throw new Exception(MLanguage.Switch("MQTT数据类型选择异常", "MQTT data type selection exception"));
            }

            return objnum.ToString();
        }

        /// <summary>
        /// Applies an extra type check only when the upper-cased protocol file name contains the
        /// token tested below. Word data then accepts only the short or ushort codes from
        /// GetMqttObjType, and dword data only long, ulong or float.
        /// </summary>
        private void SiemensCheck()
        {
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string MqttObjType = GetMqttObjType();

                // The format is read from the combo text, so the check follows what is shown
                // rather than the format stored in OrderPrtol.
                if (this.cmbxDataFormat.Text.ToUpper() == "WORD")
                {
                    //word//0（byte），1（short），2（ushort），9（string），10（string_ex），11（string _char）
                    if (MqttObjType != "1" && MqttObjType != "2" && MqttObjType != "9" && MqttObjType != "10" && MqttObjType != "11")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (this.cmbxDataFormat.Text.ToUpper() == "DWORD")
                {
                    //dword//3（long），4（ulong），6（float），12（stringself：LittleEndian），13（stringself：BigEndian），15（stringself：DCByte）
                    if (MqttObjType != "3" && MqttObjType != "4" && MqttObjType != "6" && MqttObjType != "12" && MqttObjType != "13" && MqttObjType != "15")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// Converts the user's start address into the address stored as DeviceOffset. It uses
        /// ViewPower for the base, StartValue and ValueMin for the shift, and the decimal combo for
        /// fractional addresses.
        /// </summary>
        private string ParseOffAddr()
        {
            string DevOffAddr = this.tbxDevOffInt.Text;
            string SysDevOffAddr = PrtolNode.SysConvert(DevOffAddr, OrderPrtol.ViewPower);

            // With a non-zero StartValue the entered value is an offset from StartValue. For
            // example, if SysConvert returns "5" for the input and "1" for StartValue, with
            // ValueMin "0", the result is 5 - 1 + 0 = "4".
            if (OrderPrtol.StartValue != "0")
            {
                /*OrderPrtol.StartValue真实起始地址，比如某设备为40300，显示地址范围为300开始
                SysDevOffAddr：用户输入的地址为：300，需将输入的地址偏量转换成真实的地址300+40000
                所以取起始地址40300-300 = 40000*/
                string SysStartVal = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 NetAddr = Convert.ToInt64(SysDevOffAddr) - Convert.ToInt64(SysStartVal);
                return (NetAddr + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With StartValue "0" the result is input plus ValueMin. For example, input "25"
                // with ValueMin "100" gives "125", assuming SysConvert returns "25".
                string NetAddr = (Convert.ToInt64(SysDevOffAddr) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                // The decimal part is added only in this branch; with increment "0.1" and decimal
                // "3", "125" becomes "125.3".
                if (OrderPrtol.Increment == "0.1")
                {
                    return NetAddr + "." + this.cmbxDevOffDeci.Text;
                }
                else
                {
                    return NetAddr;
                }
            }
        }

        /// <summary>
        /// Automatic ABox allocation. It places the command after the highest end address already
        /// used in its area (M for bit formats, D for all others), starting at 1000. When that
        /// would pass LoadParam.Init.ABoxMaxAddr, it looks for the first large enough gap between
        /// existing ranges.
        /// </summary>
        private string AboxObjOffParse()
        {
            try
            {
                // Add mode considers every existing topic; edit mode first tries to keep the
                // command's current range.
                if (IsModify == false)
                {
                    // With no topics at all, the first command always starts at 1000.
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        int eaddr = 0;
                        // Only topics in the same area are compared, because the M and D ranges
                        // are separate address spaces.
                        if (this.cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > eaddr)
                                {
                                    eaddr = item.ABoxEndAdder;
                                }
                            }
                            // End addresses of 999 or below, including no topic in this area, mean
                            // auto allocation starts at 1000.
                            if (eaddr <= 999)
                            {
                                return "1000";
                            }

                            // This temporary topic exists only to compute, through MTopic's own
                            // properties, where a range starting right after eaddr would end.
                            MTopic OrderItem = new MTopic();
                            OrderItem.ABoxObj = "M";
                            OrderItem.DataFormat = "Bit";
                            OrderItem.Num = GetObjNum().ToString();
                            OrderItem.ABoxOffset = (eaddr + 1).ToString();

                            // When the block after the last end address would pass the configured
                            // maximum, the search looks for an earlier gap instead.
                            if (OrderItem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                // Copies of this area's topics, plus one extra entry, are sorted
                                // and scanned so the search does not reorder or change the real
                                // TopicList.
                                List<MTopic> BriefTopics = new List<MTopic>();
                                MTopic MinTopics = new MTopic();
                                MinTopics.ABoxObj = "M";
                                MinTopics.DataFormat = "Bit";
                                // This extra entry at offset 999 with size 1 is the lower bound,
                                // so a gap just above it can be found before the first real
                                // command.
                                MinTopics.ABoxOffset = "999";
                                MinTopics.Num = "1";
                                BriefTopics.Add(MinTopics);

                                foreach (MTopic item in MqttDoc.Init.TopicList)
                                {
                                    if (item.ABoxObj == "M")
                                    {
                                        MTopic tmpItem = new MTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.DataFormat = item.DataFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.Num = item.Num;

                                        BriefTopics.Add(tmpItem);
                                    }
                                }
                                // Sorting uses MTopic's own comparison; the scan below reads
                                // neighbouring entries in that order.
                                BriefTopics.Sort();

                                for (int i = 0; i < BriefTopics.Count - 1; i++)
                                {
                                    // The gap is the next start minus the current end. It must be
                                    // strictly larger than the new command's ABox size: with
                                    // NumABox 4, a gap of 4 is skipped and a gap of 5 is used,
                                    // starting at current end + 1.
                                    int NullNum = BriefTopics[i + 1].ABoxStartAdder - BriefTopics[i].ABoxEndAdder;
                                    if (NullNum > OrderItem.NumABox)
                                    {
                                        return (BriefTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            // Example: the highest M range ends at 1203, so the new command starts
                            // at "1204".
                            return (eaddr + 1).ToString();
                        }
                        else
                        {
                            // Same search in the D area; the size used comes from the selected
                            // format and data type through GetObjNum.
                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > eaddr)
                                {
                                    eaddr = item.ABoxEndAdder;
                                }
                            }
                            // Any D area that ends at or below 999 again starts allocation at
                            // 1000.
                            if (eaddr <= 999)
                            {
                                return "1000";
                            }
                            MTopic OrderItem = new MTopic();
                            OrderItem.ABoxObj = "D";
                            OrderItem.DataFormat = cmbxDataFormat.Text;
                            OrderItem.Num = GetObjNum().ToString();
                            OrderItem.ABoxOffset = (eaddr + 1).ToString();

                            if (OrderItem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<MTopic> BriefTopics = new List<MTopic>();
                                MTopic MinTopics = new MTopic();
                                MinTopics.ABoxObj = "D";
                                // The lower-bound entry for D uses format "Word" with one object,
                                // so its end is computed in word units like the real D topics.
                                MinTopics.DataFormat = "Word";
                                MinTopics.ABoxOffset = "999";
                                MinTopics.Num = "1";
                                BriefTopics.Add(MinTopics);

                                foreach (MTopic item in MqttDoc.Init.TopicList)
                                {
                                    if (item.ABoxObj == "D")
                                    {
                                        MTopic tmpItem = new MTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.DataFormat = item.DataFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.Num = item.Num;

                                        BriefTopics.Add(tmpItem);
                                    }
                                }
                                BriefTopics.Sort();

                                for (int i = 0; i < BriefTopics.Count - 1; i++)
                                {
                                    int NullNum = BriefTopics[i + 1].ABoxStartAdder - BriefTopics[i].ABoxEndAdder;
                                    if (NullNum > OrderItem.NumABox)
                                    {
                                        return (BriefTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (eaddr + 1).ToString();
                        }
                    }
                    else
                    {
                        // First topic of any kind: "1000" without further checks.
                        return "1000";
                    }
                }
                else
                {
                    // Edit mode: builds the edited command's new size and format to decide whether
                    // it still fits in its old range.
                    MTopic ThisTopicItem = new MTopic();
                    ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                    ThisTopicItem.Num = GetObjNum().ToString();
                    // The old offset is kept when the new size is not larger and the format string
                    // is unchanged. For example, changing float to long on the same Word format
                    // keeps the offset.
                    if (ThisTopicItem.NumABox <= ComDevObj.NumABox && ThisTopicItem.DataFormat == ComDevObj.DataFormat)
                    {
                        return ComDevObj.ABoxOffset;
                    }
                    else
                    {
                        // With only one topic in the list there is nothing else to avoid, so the
                        // command starts at 1000.
                        if (MqttDoc.Init.TopicList.Count > 1)
                        {
                            int eaddr = 0;
                            if (this.cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (MTopic item in MqttDoc.Init.TopicList)
                                {
                                    // The edited topic is skipped both by reference and, while it
                                    // stays in the M area, by its end address, so its own old range
                                    // never pushes the new one further.
                                    if (item.ABoxObj == "M" && item.ABoxEndAdder > eaddr && item != ComDevObj)
                                    {
                                        if (ComDevObj.ABoxObj != "M" || item.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        {
                                            eaddr = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                // If no other M topic ends above 999, the edited command moves to
                                // 1000.
                                if (eaddr <= 999)
                                {
                                    return "1000";
                                }

                                ThisTopicItem.ABoxObj = "M";
                                ThisTopicItem.DataFormat = "Bit";
                                ThisTopicItem.Num = GetObjNum().ToString();
                                ThisTopicItem.ABoxOffset = (eaddr + 1).ToString();
                                // The same gap search as in add mode, but the edited topic's old
                                // range is left out of the list, so that space counts as free.
                                if (ThisTopicItem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> BriefTopics = new List<MTopic>();
                                    MTopic MinTopics = new MTopic();
                                    MinTopics.ABoxObj = "M";
                                    MinTopics.DataFormat = "Bit";
                                    MinTopics.ABoxOffset = "999";
                                    MinTopics.Num = "1";
                                    BriefTopics.Add(MinTopics);

                                    foreach (MTopic item in MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "M" && item != ComDevObj)
                                        {
                                            MTopic tmpItem = new MTopic();
                                            tmpItem.ABoxObj = item.ABoxObj;
                                            tmpItem.DataFormat = item.DataFormat;
                                            tmpItem.ABoxOffset = item.ABoxOffset;
                                            tmpItem.Num = item.Num;

                                            BriefTopics.Add(tmpItem);
                                        }
                                    }
                                    BriefTopics.Sort();

                                    for (int i = 0; i < BriefTopics.Count - 1; i++)
                                    {
                                        int NullNum = BriefTopics[i + 1].ABoxStartAdder - BriefTopics[i].ABoxEndAdder;
                                        if (NullNum > ThisTopicItem.NumABox)
                                        {
                                            return (BriefTopics[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                // Otherwise the command moves to the slot after the highest other
                                // M range.
                                return (eaddr + 1).ToString();
                            }
                            else
                            {
                                // D area in edit mode; while the edited command stays in D, topics
                                // whose end address equals its end are skipped.
                                foreach (MTopic item in MqttDoc.Init.TopicList)
                                {
                                    if (item.ABoxObj == "D" && item.ABoxEndAdder > eaddr)
                                    {
                                        if (ComDevObj.ABoxObj != "D" || item.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        {
                                            eaddr = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                // As in the other branches, nothing above 999 means the command
                                // goes to 1000.
                                if (eaddr <= 999)
                                {
                                    return "1000";
                                }

                                ThisTopicItem.ABoxObj = "D";
                                ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                                ThisTopicItem.Num = GetObjNum().ToString();
                                ThisTopicItem.ABoxOffset = (eaddr + 1).ToString();

                                if (ThisTopicItem.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> BriefTopics = new List<MTopic>();
                                    MTopic MinTopics = new MTopic();
                                    MinTopics.ABoxObj = "D";
                                    MinTopics.DataFormat = "Word";
                                    MinTopics.ABoxOffset = "999";
                                    MinTopics.Num = "1";
                                    BriefTopics.Add(MinTopics);

                                    foreach (MTopic item in MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "D" && item != ComDevObj)
                                        {
                                            MTopic tmpItem = new MTopic();
                                            tmpItem.ABoxObj = item.ABoxObj;
                                            tmpItem.DataFormat = item.DataFormat;
                                            tmpItem.ABoxOffset = item.ABoxOffset;
                                            tmpItem.Num = item.Num;

                                            BriefTopics.Add(tmpItem);
                                        }
                                    }
                                    BriefTopics.Sort();

                                    for (int i = 0; i < BriefTopics.Count - 1; i++)
                                    {
                                        int NullNum = BriefTopics[i + 1].ABoxStartAdder - BriefTopics[i].ABoxEndAdder;
                                        if (NullNum > ThisTopicItem.NumABox)
                                        {
                                            return (BriefTopics[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (eaddr + 1).ToString();
                            }
                        }
                        else
                        {
                            // One or no topics: 1000.
                            return "1000";
                        }
                    }
                }

            }
            catch (Exception Err)
            {
                // Every failure, including the space-exhausted error, is wrapped with a
                // data-processing prefix. BtnOK_Click adds its own prefix in front of that.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + Err.Message);
            }
        }

        /// <summary>
        /// Manual ABox allocation: accepts the user's start address only if its range does not
        /// overlap any existing range in the same area, and returns it unchanged as text.
        /// </summary>
        private string AboxObjOffParse(Int64 objaddr)
        {
            // This range check is outside the try below, so its message reaches BtnOK_Click
            // without the data-processing prefix. The bounds 0 and 99999 are both valid.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }

            // The new range's end comes from MTopic with the offset and GetObjNum count set on a
            // temporary instance.
            try
            {
                if (IsModify == false)
                {
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        if (this.cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            MTopic ThisTopicItem = new MTopic();
                            ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                            ThisTopicItem.Num = GetObjNum().ToString();
                            ThisTopicItem.ABoxOffset = objaddr.ToString();

                            // Only topics in the M area are compared for bit formats.
                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    // The four tests together catch any overlap of the two
                                    // inclusive ranges. They cover one start inside the other
                                    // range, one end inside it, or one range fully containing the
                                    // other. For example, new 1000-1003 against existing 1003-1010
                                    // fails on the second test.
                                    if (item.ABoxStartAdder <= ThisTopicItem.ABoxStartAdder && ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder && ThisTopicItem.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ThisTopicItem.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= ThisTopicItem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // No conflict: the address the user typed is used as given.
                            return objaddr.ToString();
                        }
                        else
                        {
                            MTopic ThisTopicItem = new MTopic();
                            ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                            ThisTopicItem.Num = GetObjNum().ToString();
                            ThisTopicItem.ABoxOffset = objaddr.ToString();

                            foreach (MTopic item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= ThisTopicItem.ABoxStartAdder && ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder && ThisTopicItem.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ThisTopicItem.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= ThisTopicItem.ABoxEndAdder)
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

                        // An empty topic list leaves nothing to collide with.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    // Edit mode runs the same overlap tests but ignores the edited command itself,
                    // so its old range does not block itself.
                    if (this.cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {
                        MTopic ThisTopicItem = new MTopic();
                        ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                        ThisTopicItem.Num = GetObjNum().ToString();
                        ThisTopicItem.ABoxOffset = objaddr.ToString();

                        foreach (MTopic item in MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj == "M" && item != ComDevObj)
                            {
                                if (item.ABoxStartAdder <= ThisTopicItem.ABoxStartAdder && ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder && ThisTopicItem.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ThisTopicItem.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= ThisTopicItem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        MTopic ThisTopicItem = new MTopic();
                        ThisTopicItem.DataFormat = cmbxDataFormat.Text;
                        ThisTopicItem.Num = GetObjNum().ToString();
                        ThisTopicItem.ABoxOffset = objaddr.ToString();

                        foreach (MTopic item in MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj == "D" && item != ComDevObj)
                            {
                                if (item.ABoxStartAdder <= ThisTopicItem.ABoxStartAdder && ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder && ThisTopicItem.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ThisTopicItem.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= ThisTopicItem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ThisTopicItem.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= ThisTopicItem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception Err)
            {
                // Overlap and conversion failures get the same data-processing prefix as in the
                // automatic overload.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + Err.Message);
            }
        }


        /// <summary>
        /// Maps the selected type label to the numeric code stored as ObjectType; ModifyInitShow
        /// uses the same numbers to restore the selection.
        /// </summary>
        private string GetMqttObjType()
        {
            // SelectedValue is null when nothing is selected, which throws before the explicit
            // "not selected" exception can be reached.
            string MqttObjType = cmbxMDataType.SelectedValue.ToString();
            if (MqttObjType == cmbxItm1Byte)//"byte（单字节无符号数）
                return "0";
            else if (MqttObjType == cmbxItm2Short)//"short（单字十进制数）
                return "1";
            else if (MqttObjType == cmbxItm3UShort)//"ushort（单字无符号数）
                return "2";
            else if (MqttObjType == cmbxItm5Long)//"long（双字十进制数）
                return "3";
            else if (MqttObjType == cmbxItm6ULong)//"ulong（双字无符号数）
                return "4";
            else if (MqttObjType == cmbxItm7Longlong)//"longlong（四字十进制数）
                return "5";
            else if (MqttObjType == cmbxItm8Float)//"float（双字浮点数）
                return "6";
            else if (MqttObjType == cmbxItm9Double)//"double（四字双精度数）
                return "7";
            else
                throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns how many protocol objects the selected data type occupies in the selected
        /// format, stored as Num. Byte is always 1.
        /// </summary>
        private int GetObjNum()
        {

            if (this.cmbxMDataType.SelectedIndex >= 0)
            {
                string DataType = cmbxMDataType.SelectedValue.ToString();

                if (DataType == cmbxItm1Byte)
                {
                    return 1;
                }
                // Short and ushort take two objects when the format name contains BYTE and one
                // otherwise, for example 1 on "Word".
                if (DataType == cmbxItm2Short || DataType == cmbxItm3UShort)
                {
                    if (this.cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                    {
                        return 2;
                    }
                    else
                        return 1;
                }
                // Four-byte types take 4 on BYTE, 2 on WORD and 1 on DWORD. Any other format text
                // falls through to the exception at the end.
                if (DataType == cmbxItm5Long || DataType == cmbxItm6ULong || DataType == cmbxItm8Float)
                {
                    switch (this.cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4;
                        case "WORD":
                            return 2;
                        case "DWORD":
                            return 1;
                    }
                }
                // Eight-byte types take 8 on BYTE, 4 on WORD and 2 on DWORD. A double on "Word"
                // therefore needs 4 objects.
                if (DataType == cmbxItm7Longlong || DataType == cmbxItm9Double)
                {
                    switch (this.cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8;
                        case "WORD":
                            return 4;
                        case "DWORD":
                            return 2;
                    }
                }
            }

            // Reached when no type is selected or the format text is not one of BYTE, WORD or
            // DWORD for a multi-object type.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        /// <summary>
        /// Runs all checks first and stops with one message if any fails. Then it either appends a
        /// new topic or rewrites the edited one. Finally it calls ComDevOrder_Selected on the
        /// S03DataMonit window and closes.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string tmpNetAddr;
            int tmpNumABox;
            string tmpAAboxOffset;
            string Numabx;

            #region 检查字段
            // The order matters: name, start address, object count and type checks run before any
            // address is computed. StartAddreCheck also resets an out-of-range address box to
            // StartValue.
            try
            {
                this.OrdNameCheck();
                this.StartAddreCheck();
                // Run here for its checks; its return value is read again a few lines below.
                ObjNumCheck();
                //西门子
                SiemensCheck();

                // Computed values are held in locals so nothing is written to a topic unless every
                // check and allocation step succeeds.
                tmpNetAddr = this.ParseOffAddr();
                tmpNumABox = GetObjNum();
                Numabx = ObjNumCheck();
                // The shared flag decides the path: automatic placement or validation of the
                // number typed in nbxAboxOff.
                if (LoadParam.Init.IsAutoAllot)
                {
                    tmpAAboxOffset = this.AboxObjOffParse();
                }
                else
                {
                    tmpAAboxOffset = this.AboxObjOffParse(nbxAboxOff.Number);
                }
            }
            catch (Exception Err)
            {
                // Any check failure leaves the dialog open with the user's entries intact.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + Err.Message);
                return;
            }
            #endregion
            try
            {
                // Add path: builds a fresh topic; the edit path below overwrites the passed topic
                // instead.
                if (IsModify == false)
                {
                    #region 新增
                    // The connection-related fields are copied from the device template, so the
                    // new command talks to the same device, station and port as ComDevObj.
                    MTopic CmdInfo = new MTopic();
                    CmdInfo.DeviceName = ComDevObj.DeviceName;
                    CmdInfo.Protocol = ComDevObj.Protocol;
                    CmdInfo.ProtocolFileName = ComDevObj.ProtocolFileName;
                    CmdInfo.DeviceStation = ComDevObj.DeviceStation;
                    CmdInfo.NetIP = ComDevObj.NetIP;
                    CmdInfo.NetPort = ComDevObj.NetPort;
                    CmdInfo.SerialNo = ComDevObj.SerialNo;
                    CmdInfo.LinkFlag = ComDevObj.LinkFlag;
                    CmdInfo.HighAndLow = ComDevObj.HighAndLow;

                    // The command-specific fields come from the dialog and from the values
                    // computed during the checks.
                    CmdInfo.ObjectName = this.tbxOrdName.Text;
                    CmdInfo.DataFormat = this.cmbxDataFormat.Text.ToString();
                    // ObjName stores the protocol's map name, while ShowObjName keeps the name
                    // shown in the combo.
                    CmdInfo.ObjName = OrderPrtol.MapObjectName;
                    CmdInfo.DeviceOffset = tmpNetAddr;
                    CmdInfo.Num = tmpNumABox.ToString();

                    CmdInfo.ShowObjName = cmbxDataObjName.Text;
                    CmdInfo.ABoxOffset = tmpAAboxOffset;
                    // Both code and length are derived from the same selection, for example float
                    // gives type "6" and length "4".
                    CmdInfo.ObjectType = GetMqttObjType();
                    CmdInfo.ObjectLength = Numabx;
                    // Read-only objects in the protocol become "RO" commands; anything else,
                    // including the default FALSE, becomes "RW".
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        CmdInfo.CmdType = "RO";
                    }
                    else
                    {
                        CmdInfo.CmdType = "RW";
                    }
                    string ShowOffsetOne;
                    if (OrderPrtol.StartValue != "0")
                    {
                        // Removes the StartValue text from the object name for display. For
                        // example, "R300" with StartValue "300" becomes "R", so the shown offset
                        // reads "R-" plus the typed address.
                        ShowOffsetOne = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        ShowOffsetOne = cmbxDataObjName.Text;
                    }

                    // The enabled decimal combo marks a fractional address, so the shown offset
                    // gets ".n" appended; otherwise the typed text is upper-cased, so hex input is
                    // shown in capitals.
                    if (this.cmbxDevOffDeci.IsEnabled)
                    {
                        CmdInfo.ShowOffset = ShowOffsetOne + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        CmdInfo.ShowOffset = ShowOffsetOne + "-" + tbxDevOffInt.Text.ToUpper();
                    }

                    #region 默认值
                    // The area letter follows the same bit-versus-other rule as the allocation, so
                    // the saved range sits in the area that was searched.
                    if (CmdInfo.DataFormat.ToUpper().Contains("BIT"))
                    {
                        CmdInfo.ABoxObj = "M";
                    }
                    else
                    {
                        CmdInfo.ABoxObj = "D";
                    }
                    // Fixed publishing settings applied to every new command from this dialog.
                    CmdInfo.PublishMode = "2";
                    CmdInfo.Triggermode = "1";
                    CmdInfo.Intervaltime = "10";
                    CmdInfo.Maxvalue = "1";
                    CmdInfo.Minvalue = "1";
                    CmdInfo.Numtag = "1";
                    CmdInfo.Timestamp = "TRUE";
                    CmdInfo.Unit = "u";
                    #endregion

                    // The new topic becomes visible to later duplicate-name and address checks in
                    // this session.
                    MqttDoc.Init.TopicList.Add(CmdInfo);
                    #endregion
                }
                else
                {
                    #region 修改
                    // Edit path: the passed object is changed field by field, so every holder of
                    // this reference sees the new values.
                    ComDevObj.ABoxOffset = tmpAAboxOffset;
                    ComDevObj.ObjectName = this.tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        ComDevObj.CmdType = "RO";
                    }
                    else
                    {
                        ComDevObj.CmdType = "RW";
                    }
                    // The format is replaced after the ABox offset, which was already computed for
                    // the new format and size.
                    ComDevObj.DataFormat = this.cmbxDataFormat.Text.ToString();
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;
                    ComDevObj.DeviceOffset = tmpNetAddr;
                    ComDevObj.Num = tmpNumABox.ToString();


                    ComDevObj.ShowObjName = cmbxDataObjName.Text;
                    string ShowOffsetOne;
                    if (OrderPrtol.StartValue != "0")
                    {
                        ShowOffsetOne = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        ShowOffsetOne = cmbxDataObjName.Text;
                    }
                    if (this.cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = ShowOffsetOne + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = ShowOffsetOne + "-" + tbxDevOffInt.Text.ToUpper();
                    }

                    #region 默认值
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }

                    // The type code and length are recomputed from the current selection, as in
                    // the add path.
                    ComDevObj.ObjectType = GetMqttObjType();
                    ComDevObj.ObjectLength = Numabx;
                    ComDevObj.PublishMode = "2";
                    ComDevObj.Triggermode = "1";
                    ComDevObj.Intervaltime = "10";
                    ComDevObj.Maxvalue = "1";
                    ComDevObj.Minvalue = "1";
                    ComDevObj.Numtag = "1";
                    ComDevObj.Timestamp = "FALSE";
                    ComDevObj.Unit = "u";
                    #endregion
                    #endregion
                }
                // ComDevOrder_Selected is called directly with a new sender object and empty
                // RoutedEventArgs, since no real event is raised here.
                Object sencer = new Object();
                RoutedEventArgs ee = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(sencer, ee);
                // The window closes only after the topic list has been updated and the other
                // window has been called.
                this.Close();
            }
            catch (Exception Err)
            {
                // Failures while saving keep the dialog open; a topic already added or fields
                // already changed before the failure stay as they are.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + Err.Message);
            }
        }
    }
}
