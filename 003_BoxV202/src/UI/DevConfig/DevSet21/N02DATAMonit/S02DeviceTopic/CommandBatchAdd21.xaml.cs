/*
 * Lets the user generate a batch of monitoring commands for one communication device and append
 * them to it. On load, the device's protocol XML is read. Choosing a data format fills the object
 * list. Choosing an object copies that object's number base, start value, read-only flag, mapped
 * name and address range into OrderPrtol, which every later address step shares. The MQTT section
 * narrows the value types to the chosen format and enables the trigger, condition and interval
 * fields according to publish mode and trigger. Pressing OK runs every check in a fixed sequence,
 * allocates one internal M or D offset per command, then builds all commands, adds them to the
 * device and closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Xml;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S02DeviceTopic
{
    /// <summary>
    /// CommandBatchAdd21.xaml 的交互逻辑
    /// </summary>
    public partial class CommandBatchAdd21 : Window
    {


        /// <summary>
        /// Takes the device the commands will belong to and a cap on how many may be added. The
        /// device is checked before the UI is built, so a null device throws with a bilingual
        /// message and no window is created.
        /// </summary>
        public CommandBatchAdd21(ComDevice device, int maxorder)
        {
            if (device == null)
                throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));

            this.InitializeComponent();
            this.ComDevObj = device;
            MaxOrderNum = maxorder;
        }

        /// <summary>
        /// Upper bound on the batch count, compared in BatchNumCheck.
        /// </summary>
        private int MaxOrderNum;
        /// <summary>
        /// Protocol document of the device; replaced in NewAddInitShow and read by the format and
        /// object refresh methods.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Selects between add and modify behaviour in OrdNameCheck, AboxObjOffParse and
        /// BtnOK_Click; commands are built only while it is false.
        /// </summary>
        bool IsModify = false;
        ComDevice ComDevObj = null;
        /// <summary>
        /// Existing command for the modify path; read only by the name check and the interval
        /// refresh.
        /// </summary>
        ComTopic ComTopicObj = null;
        /// <summary>
        /// Working set of protocol attributes for the current format and object. DataObjNameRefresh
        /// and DevStartAddreRefresh fill it, and every address check and conversion reads it.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();
        XmlNode DataObjNameNode = null;
        /// <summary>
        /// Increment taken from the format node; DevStartAddreRefresh lets the object node override
        /// increment and decimal count only while this is "1".
        /// </summary>
        private string DataFormatIncrement = "";

        /// <summary>
        /// Handles the title-bar icons by rectangle name: minimise, toggle between maximised and
        /// normal, or close; any other name does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle recWin = sender as Rectangle;
            // The cast yields null for a sender that is not a Rectangle, so this handler is meant
            // only for rectangles.
            switch (recWin.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// DragMove throws when the left button is no longer pressed, so the exception is swallowed
        /// to keep a quick click on the title from failing.
        /// </summary>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Loads the device's protocol file and lists every child of /Info/DataFormat as a format
        /// choice.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                
                // The file name comes from the device, so the format and object lists always
                // follow the device's own protocol.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

                // A document with one top-level node or fewer is treated as not loaded, and the
                // format list stays empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode xNode = XmlProtocolObj.SelectSingleNode(@"/Info/DataFormat");
                    foreach (XmlNode xsubNode in xNode)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(xsubNode.Name);
                        }
                        catch { }
                    }
                    // Selecting the first format fires CmbxDataFormat_SelectionChanged. That event
                    // cascades into the object list, the address fields and the MQTT type list.
                    cmbxObjFormat.SelectedIndex = 0;
                    cmbxObjName.SelectedIndex = 0;
                }
                // Applies the publish-mode rules once, before the user has touched the combo
                // boxes.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Replaces the built-in Chinese captions with English ones when the UI language is not
        /// Chinese; in Chinese mode the captions stay as they are.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
            lbTitle.Content = "Communication Order Batch Create";
            hlbDevice.Content = "Device";
            lbOrdname.Content = "Order Name：";
            lbDataFormat.Content = "Data Format：";
            lbDataObjName.Content = "Data Object：";
            lbStartAdrr.Content = "StartAdrr：";
            lbAddrAdd.Content = "Adding Mode：";
            lbBatchNum.Content = "BatchNum：";
            lbMqtt.Content = "MQTT";
            hlbDataType.Content = "Data Type：";
            lbPubMode.Content = "Publish Mode：";
            cmbxiShenLiuLian.Content = "Province traffic";
            cmbxiGaoXingNeng.Content = "High performance";
            lbTrigger.Content = "Trigger mode：";
            cmbxiZhiGaiBian.Content = "Value changes";
            cmbxiManZuTiaoJian.Content = "Conditional trigger";
            cmbxtrigsettim.Content = "Fixed cycle";
            lbValueTrigger.Content = "Trigger condition：";
            cmbxiXiaoYu.Content = "Less than";
            cmbxiFanWei.Content = "Come within";
            cmbxiDaYu.Content = "Greater than";
            cmbxiBuDeng.Content = "Unequal  to";
            cmbxiChaoChu.Content = "Out of range";
            lbMinValue.Content = "Min Value：";
            lbMaxValue.Content = "Max Value：";
            lbPubTime.Content = "Publish interval：";
            lbUnit.Content = "Note：";
            lbIsCache.Content = "IsCache：";
            cbxmIsCache0.Content = "Enable";
            cbxmIsCache1.Content = "Disable";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }

		/// <summary>
		/// Sets things up in this order: the protocol and format cascade, then the Efficient and
		/// value-change defaults, then MQTT availability, then the captions. Any failure shows its
		/// message and closes the dialog, because no command can be built without the protocol.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {

                NewAddInitShow();
                // Index 1 is Efficient. Setting it fires CmbxPubMode_SelectionChanged, which may
                // enable the interval box.
                cmbxPubMode.SelectedIndex = 1;
                cmbxTrigger.SelectedIndex = 0;
                if (!AboxInfo21.Init.UserMqtt.MqttEnable)
                {
                    // With MQTT turned off globally, the whole MQTT section is disabled. Its
                    // values are still read when OK builds the commands.
                    gridAddSingleMqtt.IsEnabled = false;
                }
                LanguangeHint();

            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
                this.Close();
            }
            
		}

        /// <summary>
        /// Greys out a disabled text box and erases its text, so a box that is switched off carries
        /// no old value. Enabling restores a transparent background and a black border but not the
        /// text.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbxSender = sender as TextBox;
                if (tbxSender.IsEnabled)
                {
                    tbxSender.Background = Brushes.Transparent;
                    tbxSender.BorderBrush = Brushes.Black;
                }
                else
                {
                    tbxSender.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbxSender.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbxSender.Text = "";
                }
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }

        /// <summary>
        /// Rebuilds the MQTT value-type list so that no type is narrower than one object of the
        /// chosen format. BIT allows only BOOL, WORD drops the 8-bit types, and DWORD drops the 8-
        /// and 16-bit types. For DWORD the list becomes INT32U, INT32S, INT64S, Float, Double and
        /// Char[].
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {

                cmbxMqttType.Items.Clear();
                // The comparison is case-insensitive, so Bit, BIT and bit in the protocol all lock
                // the list to BOOL.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("BOOL");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled= true;
                    cmbxMqttType.Items.Add("INT8U");
                    cmbxMqttType.Items.Add("INT8S");
                    cmbxMqttType.Items.Add("INT16U");
                    cmbxMqttType.Items.Add("INT16S");
                    cmbxMqttType.Items.Add("INT32U");
                    cmbxMqttType.Items.Add("INT32S");
                    cmbxMqttType.Items.Add("INT64S");
                    cmbxMqttType.Items.Add("Float");
                    cmbxMqttType.Items.Add("Double");
                    cmbxMqttType.Items.Add("Char[]");
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "WORD")
                    {
                        cmbxMqttType.Items.Remove("INT8U");
                        cmbxMqttType.Items.Remove("INT8S");
                    }
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                    {
                        cmbxMqttType.Items.Remove("INT8U");
                        cmbxMqttType.Items.Remove("INT8S");
                        cmbxMqttType.Items.Remove("INT16U");
                        cmbxMqttType.Items.Remove("INT16S");
                    }
                }
                // Selecting the first type fires cmbxMqttType_SelectionChanged, which sets up the
                // Char[] length box.
                cmbxMqttType.SelectedIndex = 0;

                // The publish interval applies only in Efficient mode with a condition or
                // fixed-period trigger; in every other case it is cleared and disabled.
                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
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
            catch (Exception) { }
            
        }

        /// <summary>
        /// Runs when the data format changes. It finds the protocol's format node whose name
        /// matches the selection and copies its increment, decimal count, per-command count and
        /// scale attributes into OrderPrtol, using a default wherever an attribute is missing. It
        /// then lists the node's children as data objects and finally rebuilds the MQTT types.
        /// </summary>
        private void DataObjNameRefresh()
        {
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xNode = XmlProtocolObj.SelectSingleNode(@"/Info/DataFormat");
                // The chosen format is stored before the search, so OrderPrtol names it even if no
                // node matches.
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode xsubNode in xNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == xsubNode.Name)
                        {
                            try
                            {
                                // For a missing attribute the indexer returns null and reading
                                // Value throws; that exception is how each default below gets
                                // chosen.
                                OrderPrtol.Increment = xsubNode.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            DataFormatIncrement = OrderPrtol.Increment;

                            try
                            {
                                OrderPrtol.MaxDecimalNum = xsubNode.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = xsubNode.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                // maxnum2, when present, replaces maxNumOneCmd. When it is absent,
                                // the earlier value or the default of 99999 stays.
                                OrderPrtol.MaxNumOneCmd = xsubNode.Attributes["maxnum2"].Value;
                            }
                            catch
                            {

                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = xsubNode.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            DataObjNameNode = xsubNode;
                            // Each child node of the format becomes one choice in the object list.
                            foreach (XmlNode xdatosub2Node in xsubNode)
                            {
                                // All object names containing "DB" collapse into a single "DB"
                                // entry; the block number is typed separately into tbxDBOffset.
                                if (xdatosub2Node.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB"))
                                        cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(xdatosub2Node.Name);
                                }
                            }
                            // Only the first matching format node is used.
                            break;
                        }

                    }
                    catch
                    { }
                }
                // Selecting the first object fires CmbxDataObjName_SelectionChanged, so the
                // address settings are refreshed before the type list below.
                cmbxObjName.SelectedIndex = 0;
            }
            RefreshMDataType();
        }

        /// <summary>
        /// Runs when the data object changes. It reads the object's node under the current format
        /// and stores its base (ViewPower), start value, read-only flag, mapped name and value
        /// range in OrderPrtol, each with a default if missing. It then rechecks the start address
        /// and fills the decimal-place list when the increment is 0.1.
        /// </summary>
        private void DevStartAddreRefresh()
        {
            string strObjDBQ = "";
            // The collapsed DB entry shows the block-number box and is looked up in the protocol
            // as the node named DB0.
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = System.Windows.Visibility.Visible;
                strObjDBQ = "DB0";
            }
            else
                tbxDBOffset.Visibility = System.Windows.Visibility.Hidden;
            // The decimal list is emptied first, so it never keeps choices from the previous
            // object.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xNode = XmlProtocolObj.SelectSingleNode(@"/Info/DataFormat");
                foreach (XmlNode xsubNode in xNode)
                {
                    try
                    {
                        if (strObjDBQ != "DB0")
                            strObjDBQ = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == xsubNode.Name)
                        {
                            foreach (XmlNode xdatosubNode in xsubNode)
                            {
                                if (xdatosubNode.Name == strObjDBQ)
                                {
                                    // Object-level increment and decimal count are read only when
                                    // the format-level increment is "1", so a format that declares
                                    // another increment keeps it.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = xdatosubNode.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = xdatosubNode.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    try
                                    {
                                        // ViewPower is the number base for address input and
                                        // display; it defaults to 10.
                                        OrderPrtol.ViewPower = xdatosubNode.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = xdatosubNode.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = xdatosubNode.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        // Without a MapObject element, the command's object name
                                        // falls back to the protocol node's own name.
                                        OrderPrtol.MapObjectName = xdatosubNode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = xdatosubNode.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = xdatosubNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = xdatosubNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty maximum makes CheckDevOffInt skip the range
                                        // test entirely.
                                        OrderPrtol.ValueMax = "";
                                    }

                                    break;
                                }
                            }
                            // The start address is rechecked against the new range and reset to
                            // the start value if it no longer fits.
                            CheckDevOffInt();
                            // With a 0.1 increment an address has a decimal part, chosen from 0
                            // through MaxDecimalNum; with the default of 7 the list runs from 0 to
                            // 7.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                int iMax = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                for (int i = 0; i <= iMax; i++)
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
                    catch
                    { }
                }
            }

        }

        /// <summary>
        /// Checks the start address when its box loses focus. If the protocol gives both ValueMin
        /// and ValueMax, the text is converted from the ViewPower base and must lie between
        /// ShowValueMin and ShowValueMax. Text that cannot be parsed or is out of range is replaced
        /// by StartValue and false is returned. Without a range, any text is accepted.
        /// </summary>
        private bool CheckDevOffInt()
        {

            if (OrderPrtol.ValueMin!="" && OrderPrtol.ValueMax!="")
            {
                long lngOff = 0;
                try
                {
                    // PrtolNode.SysConvert turns the typed text from the object's base into a form
                    // Convert.ToInt64 accepts; if parsing fails, the catch below resets the box.
                    lngOff = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                }
                catch
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
                if (OrderPrtol.ShowValueMin <= lngOff && lngOff <= OrderPrtol.ShowValueMax)
                    return true;
                else
                {
                   
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }

            return true;
            
        }

        /// <summary>
        /// Variant used by OK that throws instead of resetting the box. It tests both the start and
        /// the end, where end = start + AddrAdd × (BatchNum - 1). For a start of 100, an increment of 2
        /// and 10 commands, the end is 118, and both 100 and 118 must lie within the protocol's
        /// shown range.
        /// </summary>
        private void CheckDevOffInt(bool isthrow)
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                long lngOff = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                long lngEnd = lngOff + nbxAddrAdd.Number * (nbxBatchNum.Number - 1);
                if (OrderPrtol.ShowValueMin <= lngOff && lngOff <= OrderPrtol.ShowValueMax && OrderPrtol.ShowValueMin <= lngEnd && lngEnd <= OrderPrtol.ShowValueMax)
                    return;
                throw new Exception("地址范围超出设备协议限制范围！");
                  
            }
        }

        /// <summary>
        /// Returns true when the typed text contains a character that is not a digit of the
        /// object's base (octal, decimal or hexadecimal). Any other base falls back to decimal
        /// digits.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            Regex checkInput = new Regex(@"[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8": checkInput = new Regex(@"[^0-7]"); break;
                case "10": checkInput = new Regex(@"[^0-9]"); break;
                case "16": checkInput = new Regex(@"[^A-Fa-f0-9]"); break;
                default: break;
            }
            return checkInput.IsMatch(strinput);
        }

        /// <summary>
        /// Starts the format-change cascade; errors are shown to the user instead of escaping the
        /// event.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataObjNameRefresh();
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
            
           
        }

        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }

        /// <summary>
        /// Shared with the DB-number box, but it always checks the start-address box and may reset
        /// it.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            CheckDevOffInt();
        }

        /// <summary>
        /// Setting Handled to true discards the keystroke, so only digits of the current base reach
        /// the box.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = CheckDevOffInput(e.Text);
        }

        /// <summary>
        /// Thrift mode (index 0) has no fixed-period trigger. The option is hidden, and a selected
        /// fixed period moves to the condition trigger. The interval box is then enabled only for
        /// Efficient mode with a trigger other than value change.
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                if (cmbxPubMode.SelectedIndex == 0)
                {
                    if (cmbxTrigger.SelectedIndex == 2)
                    {
                        cmbxTrigger.SelectedIndex = 1;
                    }
                    cmbxtrigsettim.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    cmbxtrigsettim.Visibility = System.Windows.Visibility.Visible;
                }

                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {

                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        // An empty interval starts at 5; a value the user already entered is kept.
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Char[] needs a length, which starts at 1; any other type clears and disables the length
        /// box.
        /// </summary>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxMqttType.SelectedItem.ToString() == "Char[]")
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

        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
            }

        /// <summary>
        /// Shared by the trigger and cache combo boxes. The condition trigger (index 1) enables the
        /// condition fields with a default of within range and limits of 0 and 99999999999; other
        /// triggers clear and disable them. The interval box follows the same rule as in
        /// CmbxPubModeChangeRefresh.
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The condition fields are left untouched while no MQTT type is selected, for
                // example before the type list has been filled.
                if (cmbxMqttType.SelectedIndex >= 0)
                {
                    if (cmbxTrigger.SelectedIndex != 1)
                    {
                        cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;
                    }
                    else
                    {
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                }

                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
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
            catch { }
        }

        /// <summary>
        /// Caps the interval at 65535. Setting Number raises this event again, but the second pass
        /// finds the value in range and stops.
        /// </summary>
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
            }
            catch { }
        }

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// 获取去除结尾数字流水的名称
        /// </summary>
        /// <param name="indexname"></param>
        /// <returns></returns>
        public static string GetDelIndexName(string indexname)
        {
            // Walks back from the end while the characters are ASCII digits (codes 48 to 57) and
            // returns everything up to the last non-digit. "Pump12" gives "Pump", "A1B2" gives
            // "A1B", and "123" or an empty string give an empty result.
            string strname = indexname.Trim();
            for (int i = strname.Length - 1; i >= 0; i--)
            {
                int k = Convert.ToInt32(strname[i]);
                if (48 <= k && k <= 57)
                    continue;
                else
                    return strname.Substring(0, i + 1);
            }
            return "";
        }

        /// <summary>
        /// Checks the base name. It must be non-empty, pass IsChineseName03, fit in 18 bytes and
        /// not be all digits. Names are compared after stripping trailing digits because the batch
        /// appends 0, 1, 2 and so on: typing "Pump" conflicts with an existing "Pump7", and "Pump3"
        /// also reduces to "Pump".
        /// </summary>
        void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 18)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    // On the modify path, keeping the command's current name skips the duplicate
                    // search.
                    if (IsModify && tbxOrdName.Text == ComTopicObj.CmdName)
                        return;
                    string strdelname = GetDelIndexName(tbxOrdName.Text);
                    if (String.IsNullOrEmpty(strdelname))
                        throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    // Every command already on this device is compared, not only those of the same
                    // format.
                    foreach (ComTopic ordobj in ComDevObj.MonitorTopicGroup)
                    {
                        if (GetDelIndexName(tbxOrdName.Text) == GetDelIndexName(ordobj.CmdName))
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
        /// Makes sure one command's objects fit the protocol limit: the GetPLCObjNum result must
        /// not exceed MaxNumOneCmd. For example, Double on WORD needs 4.
        /// </summary>
        void ObjNumCheck()
        {
            int ints = GetPLCObjNum();
            if (ints > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            if (tbxDBOffset.Visibility == System.Windows.Visibility.Visible)
            {
                // The parse throws for a DB number that is not an unsigned integer, so it serves
                // as the DB-number check; the parsed value is not kept.
                uint x=Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        /// <summary>
        /// Only the condition trigger uses the limits; equal values pass.
        /// </summary>
        void MinMaxCheck()
        {
            if (cmbxTrigger.SelectedIndex == 1)
            {
                
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }

        /// <summary>
        /// A disabled interval box is not checked, because its text is empty and is stored that
        /// way.
        /// </summary>
        void PubTimeCheck()
        {
            if (nbxPubTime.IsEnabled)
            {
                if (1<=nbxPubTime.Number && nbxPubTime.Number <= 65535)
                    return;
                throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }

        /// <summary>
        /// The note must be valid in an XML document and at most 10 bytes; it is checked only while
        /// the box is visible.
        /// </summary>
        void ObjUnitCheck()
        {
            if (tbxNote.IsVisible)
            {
                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 10)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// For protocol files whose name contains SIEMENS, a WORD format accepts only 16-bit
        /// integers and a DWORD format only 32-bit integers or Float. Other formats are not
        /// restricted.
        /// </summary>
        void SiemensCheck()
        {

            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string strtype = GetMqttObjType();
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!strtype.Contains("INT16U") && !strtype.Contains("INT16S"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!strtype.Contains("INT32U") && !strtype.Contains("INT32S") && !strtype.Contains("Float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }

        }

        /// <summary>
        /// A text value cannot be compared with limits, so Char[] is refused together with the
        /// condition trigger.
        /// </summary>
        void CharTypeCheck()
        {

            if (cmbxMqttType.Text.Contains("Char") && cmbxTrigger.SelectedIndex == 1)
                throw new Exception("当数据类型为Char[]时，不支持满足条件的触发方式");
        }

        /// <summary>
        /// Builds the device address of the command at index. The start text is converted from the
        /// ViewPower base and advanced by index × AddrAdd. If StartValue is not 0, the address is
        /// rebased as converted start minus converted StartValue plus ValueMin. Otherwise ValueMin
        /// is added and, for a 0.1 increment, the chosen decimal is appended. For a converted start
        /// of 100, an increment of 2, index 3, ValueMin 0 and StartValue 0, the result is "106", or
        /// "106.5" with decimal 5.
        /// </summary>
        private string ParseOffAddr(int index)
        {
            string strdevoff = tbxDevOffInt.Text;
            string strNumDevOff = PrtolNode.SysConvert(strdevoff, OrderPrtol.ViewPower);
            long lngDevOff = Convert.ToInt64(strNumDevOff) + index * nbxAddrAdd.Number;
            if (OrderPrtol.StartValue != "0")
            {
                string strStartV = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long delStart = lngDevOff - Convert.ToInt64(strStartV);
                return (delStart + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string objoff = (lngDevOff + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                    return objoff + "." + cmbxDevOffDeci.Text;
                else
                    return objoff;
            }
        }

        /// <summary>
        /// Allocates one internal register offset per new command, in area M for bit formats and
        /// area D for all others. Each offset is normally one past the highest end address used in that
        /// area, and 10 is the lowest offset handed out. After each allocation a placeholder with
        /// the same format and type is appended to the topic list, so the next iteration starts
        /// after it. If D topics end at 25, the first new offset is 26. All errors are rethrown
        /// with a data-processing prefix.
        /// </summary>
        private int[] AboxObjOffParse()
        {
            try
            {
                // One slot per command, indexed like the building loop in BtnOK_Click.
                int[] aboxoffie = new int[nbxBatchNum.Number];
                List<ComTopic> alltopics = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (!IsModify)
                {
                    for (int i = 0; i < nbxBatchNum.Number; i++)
                    {
                        if (alltopics.Count > 0)
                        {
                            int intOffMax = 0;
                            // The format text decides the area; the same test picks M or D for the
                            // placeholder and for the final commands, which keeps them in step.
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (ComTopic itemCmd in alltopics)
                                {
                                    if (itemCmd.ABoxObj == "M" && itemCmd.ABoxEndAdder > intOffMax)
                                    {
                                        intOffMax = itemCmd.ABoxEndAdder;
                                    }
                                }

                                // Offsets up to 9 are never handed out: an empty area, or one
                                // whose highest end address is 9 or below, starts at 10.
                                if (intOffMax <= 9)
                                {
                                    aboxoffie[i] = 10;
                                }
                                else
                                {

                                    ComTopic checkCmd = new ComTopic();
                                    checkCmd.ABoxObj = "M";
                                    checkCmd.ObjFormat = "Bit";
                                    checkCmd.MqttType = GetMqttObjType();
                                    checkCmd.MqttNum = "1";
                                    checkCmd.ABoxOffset = (intOffMax + 1).ToString();
                                    // If a command placed one past the current maximum would end
                                    // beyond LoadParam.Init.ABoxMaxAddr, a gap between existing
                                    // topics is taken, or allocation stops with the
                                    // insufficient-space exception.
                                    if (checkCmd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> areaCopies = new List<ComTopic>();
                                        ComTopic modcmd = new ComTopic();
                                        modcmd.ABoxObj = "M";
                                        modcmd.ObjFormat = "Bit";
                                        modcmd.ABoxOffset = "9";
                                        modcmd.MqttType = "BOOL";
                                        modcmd.MqttNum = "1";
                                        areaCopies.Add(modcmd);
                                        foreach (ComTopic itemCmd in alltopics)
                                        {
                                            if (itemCmd.ABoxObj == "M")
                                            {
                                                ComTopic drectcmd = new ComTopic();
                                                drectcmd.ABoxObj = itemCmd.ABoxObj;
                                                drectcmd.ObjFormat = itemCmd.ObjFormat;
                                                drectcmd.ABoxOffset = itemCmd.ABoxOffset;
                                                drectcmd.MqttType = itemCmd.MqttType;
                                                drectcmd.MqttNum = itemCmd.MqttNum;
                                                areaCopies.Add(drectcmd);
                                            }
                                        }
                                        areaCopies.Sort();
                                        for (int nn = 0; nn < areaCopies.Count-1; nn++)
                                        {
                                            int spacenum = areaCopies[nn + 1].ABoxStartAdder - areaCopies[nn].ABoxEndAdder;
                                            if (spacenum > checkCmd.NumABox)
                                            {
                                                aboxoffie[i] = areaCopies[nn].ABoxEndAdder + 1;
                                                break;
                                            }
                                        }
                                        if (aboxoffie[i] == 0)
                                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    // The normal case: the command goes directly after the highest
                                    // end address in the area.
                                    else
                                        aboxoffie[i] = intOffMax + 1;
                                }

                            }
                            else
                            {
                                foreach (ComTopic itemCmd in alltopics)
                                {
                                    if (itemCmd.ABoxObj == "D" && itemCmd.ABoxEndAdder > intOffMax)
                                    {
                                        intOffMax = itemCmd.ABoxEndAdder;
                                    }
                                }

                                if (intOffMax <= 9)
                                {
                                    aboxoffie[i] = 10;
                                }
                                else
                                {

                                    ComTopic checkCmd = new ComTopic();
                                    checkCmd.ABoxObj = "D";
                                    checkCmd.ObjFormat = cmbxObjFormat.Text;
                                    checkCmd.MqttType = GetMqttObjType();
                                    checkCmd.MqttNum = "1";
                                    checkCmd.ABoxOffset = (intOffMax + 1).ToString();
                                    if (checkCmd.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> areaCopies = new List<ComTopic>();
                                        ComTopic modcmd = new ComTopic();
                                        modcmd.ABoxObj = "D";
                                        modcmd.ObjFormat = "Word";
                                        modcmd.ABoxOffset = "9";
                                        modcmd.MqttType = "INT16U";
                                        modcmd.MqttNum = "1";
                                        areaCopies.Add(modcmd);
                                        foreach (ComTopic itemCmd in alltopics)
                                        {
                                            if (itemCmd.ABoxObj == "D")
                                            {
                                                ComTopic drectcmd = new ComTopic();
                                                drectcmd.ABoxObj = itemCmd.ABoxObj;
                                                drectcmd.ObjFormat = itemCmd.ObjFormat;
                                                drectcmd.ABoxOffset = itemCmd.ABoxOffset;
                                                drectcmd.MqttType = itemCmd.MqttType;
                                                drectcmd.MqttNum = itemCmd.MqttNum;
                                                areaCopies.Add(drectcmd);
                                            }
                                        }
                                        areaCopies.Sort();
                                        for (int nn = 0; nn < areaCopies.Count-1; nn++)
                                        {
                                            int spacenum = areaCopies[nn + 1].ABoxStartAdder - areaCopies[nn].ABoxEndAdder;
                                            if (spacenum > checkCmd.NumABox)
                                            {
                                                aboxoffie[i] = areaCopies[nn].ABoxEndAdder + 1;
                                                break;
                                            }
                                        }
                                        if (aboxoffie[i] == 0)
                                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                        aboxoffie[i] = intOffMax + 1;
                                }

                            }
                        }
                        else
                        {
                            // With no topics at all, the first command takes offset 10.
                            aboxoffie[i] = 10;
                        }
                        // A zero offset means no slot was assigned, and it is treated as an error.
                        if (aboxoffie[i] == 0)
                            throw new Exception("地址偏移计算错误！");
                        // Placeholder for the offset just taken; its end address, derived from
                        // format and type, becomes the maximum in the next iteration.
                        ComTopic cmdcom = new ComTopic();
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            cmdcom.ABoxObj = "M";
                        else
                            cmdcom.ABoxObj = "D";
                        cmdcom.ObjFormat = cmbxObjFormat.Text;
                        cmdcom.MqttType = GetMqttObjType();
                        cmdcom.MqttNum = "1";
                        cmdcom.ABoxOffset = aboxoffie[i].ToString();
                        alltopics.Add(cmdcom);
                    }
                }
                return aboxoffie;
            }
            catch (Exception Err)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + Err.Message);
            }

        }

        /// <summary>
        /// Returns the selected MQTT type as a command stores it, with the length filled in for
        /// Char[]: a length of 12 gives "Char[12]". Throws when no type is selected.
        /// </summary>
        string GetMqttObjType()
        {
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string strSelType = cmbxMqttType.SelectedValue.ToString();
                if (strSelType.Contains("Char"))
                    return "Char[" + nbxMTypeLen.Number.ToString() + "]";
                else
                    return strSelType;
            }
            else
                throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }

        /// <summary>
        /// 关闭窗口调用
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                this.Close();
            }
            catch (Exception Err)
            {
                MsgHint.Show(Err.Message);
            }
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseCmdSetWin();
        }

        /// <summary>
        /// Gives the number of device objects one MQTT value occupies in the chosen format. BOOL
        /// and the 8-bit types take 1, and the 16-bit types take 2 only for formats containing
        /// BYTE. 32-bit types and Float take 4, 2 or 1 on BYTE, WORD or DWORD; 64-bit types and
        /// Double take 8, 4 or 2. Char[] takes its length, which must be 1 to 100. Any other
        /// combination throws.
        /// </summary>
        private int GetPLCObjNum()
        {
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string strSelType = cmbxMqttType.SelectedValue.ToString();
                if (strSelType == "BOOL" || strSelType == "INT8U" || strSelType == "INT8S")
                    return 1;
                if (strSelType == "INT16U" || strSelType == "INT16S")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                if (strSelType == "INT32U" || strSelType == "INT32S" || strSelType == "Float")
                {
                    if (cmbxObjFormat.Text.ToUpper() == "BYTE")
                        return 4;
                    if (cmbxObjFormat.Text.ToUpper() == "WORD")
                        return 2;
                    if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                        return 1;

                }

                if (strSelType == "INT64S" || strSelType == "Double")
                {
                    if (cmbxObjFormat.Text.ToUpper() == "BYTE")
                        return 8;
                    if (cmbxObjFormat.Text.ToUpper() == "WORD")
                        return 4;
                    if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                        return 2;
                 }
                if (strSelType == "Char[]")
                {
                    // The length comes from the Char[] length box, which
                    // cmbxMqttType_SelectionChanged enabled with a starting value of 1.
                    int ilen = Convert.ToInt32(nbxMTypeLen.Number);
                    if (ilen < 1 || ilen > 100)
                        throw new Exception("Char[]取值长度为1-100，请重新填写！");
                    else
                        return ilen;
                }
                
            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        /// <summary>
        /// The batch may not exceed MaxOrderNum, the remaining allowance passed in by the caller.
        /// </summary>
        void BatchNumCheck()
        {
            if (nbxBatchNum.Number > MaxOrderNum)
                throw new Exception("指令条数最大不能超过500，目前还允许添加" + MaxOrderNum.ToString() + "条");
            if (nbxAddrAdd.Number > 1000 || nbxAddrAdd.Number < -1000)
                throw new Exception("地址增量取值异常，请重新填写!");
        }

        /// <summary>
        /// Display form of the address at index: the start text converted with NumConvert, advanced
        /// by index × AddrAdd, then rendered in the ViewPower base by ScaleConver.
        /// </summary>
        private string  GetShowOffest(int index)
        {
            long lngshow = PrtolNode.NumConvert(tbxDevOffInt.Text,OrderPrtol.ViewPower);
            lngshow += index * nbxAddrAdd.Number;
            return PrtolNode.ScaleConver(lngshow, OrderPrtol.ViewPower);
        }

        /// <summary>
        /// DB objects are named by the typed block number, for example "DB5"; other objects use the
        /// mapped name from the protocol.
        /// </summary>
        private string GetPlcObjName()
        {
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return "DB" + tbxDBOffset.Text;
            else
                return OrderPrtol.MapObjectName;
        }

        /// <summary>
        /// All checks run before anything is created. The first failure is shown with a
        /// format-checking prefix and leaves the dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            int[] aboxoffie;
            try
            {

                OrdNameCheck();
                BatchNumCheck();
                CheckDevOffInt(true);
                ObjNumCheck();
                MinMaxCheck();
                PubTimeCheck();
                ObjUnitCheck();
                SiemensCheck();
                CharTypeCheck();
                
                // The result is discarded; the call only makes address conversion errors surface
                // here, inside the checking block.
                ParseOffAddr(0);

                // Offsets are allocated last, once every input has passed its check.
                aboxoffie = AboxObjOffParse();
            }
            catch (Exception Err)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + Err.Message);
                return;
            }

            try
            {
                if (!IsModify)
                {
                    // Every command is built before any is added, so a failure while building adds
                    // none.
                    List<ComTopic> ListTop = new List<ComTopic>();
                    for (int i=0;i<nbxBatchNum.Number;i++)
                    {
                        ComTopic topNew = new ComTopic();

                        // Each command gets its own ID from the topic parameters as it is built.
                        topNew.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                        // Names append the index to the base name: "Pump" gives Pump0, Pump1 and
                        // so on.
                        topNew.CmdName = tbxOrdName.Text + i.ToString();

                        // A read-only protocol object produces RO commands; any other object
                        // produces RW.
                        if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                            topNew.CmdType = "RO";
                        else
                            topNew.CmdType = "RW";
                        topNew.ObjFormat = cmbxObjFormat.Text.ToString();
                        topNew.ObjName = GetPlcObjName();
                        // The device address steps by AddrAdd per index, as traced in
                        // ParseOffAddr.
                        topNew.ObjOffset = ParseOffAddr(i);
                        string strshow = "";
                        if (cmbxObjName.Text.Contains("DB"))
                            strshow = "DB" + tbxDBOffset.Text;
                        else
                            strshow = cmbxObjName.Text;
                        // The display text joins object and address, for example "DB5-100", or
                        // "D-100.3" when a decimal part is enabled.
                        if (cmbxDevOffDeci.IsEnabled)
                            topNew.ShowObj = strshow + "-" + GetShowOffest(i) + "." + cmbxDevOffDeci.Text;
                        else
                            topNew.ShowObj = strshow + "-" + GetShowOffest(i);
                        if (topNew.ObjFormat.ToUpper().Contains("BIT"))
                            topNew.ABoxObj = "M";
                        else
                            topNew.ABoxObj = "D";
                        // The offset at the same index that AboxObjOffParse allocated.
                        topNew.ABoxOffset = aboxoffie[i].ToString();
                        topNew.MqttType = GetMqttObjType();
                        topNew.MqttNum = "1";

                        // Index mapping: publish mode 0 is Thrift and 1 is Efficient; trigger 0 is
                        // ValueChange, 1 is Condition and 2 is FixTime.
                        if (cmbxPubMode.SelectedIndex == 0)
                            topNew.PublishMode = "Thrift";
                        else if (cmbxPubMode.SelectedIndex == 1)
                            topNew.PublishMode = "Efficient";
                        if (cmbxTrigger.SelectedIndex == 0)
                            topNew.Triggermode = "ValueChange";
                        else if (cmbxTrigger.SelectedIndex == 1)
                            topNew.Triggermode = "Condition";
                        else if (cmbxTrigger.SelectedIndex == 2)
                            topNew.Triggermode = "FixTime";
                        // Disabled fields were cleared, so an unused interval and unused limits
                        // are stored as empty text.
                        topNew.Intervaltime = nbxPubTime.Text;
                        topNew.Maxvalue = nbxMaxValue.Text;
                        topNew.Minvalue = nbxMinValue.Text;
                        // The condition code is the index plus one, so Less than is 1 and Out of
                        // range is 5; with no condition selected the index is -1 and the code is
                        // "0".
                        topNew.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                        topNew.Note = tbxNote.Text;
                        // Index 0 is Enable.
                        if (cmbxIsCache.SelectedIndex == 0)
                            topNew.IsCache = true;
                        else
                            topNew.IsCache = false;

                        ListTop.Add(topNew);
                    } 
                    foreach (ComTopic itemTopic  in ListTop)
                    {
                        // Commands are added to the device in index order.
                        ComDevObj.MonitTopicAdd(itemTopic);
                    }
                    
                }
                // The dialog closes only after a successful add; a processing error keeps it open.
                CloseCmdSetWin();
            }
            catch (Exception Err)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + Err.Message);
            }
        }
    }
}
