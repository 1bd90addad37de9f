/*
 * Edits one device property command and writes it back into the shared topic configuration.
 * Selections cascade: choosing a device loads its protocol XML and fills the data formats;
 * choosing a format fills the object names and the MQTT types; choosing an object name loads that
 * object's address rules into OrderPrtol. InitShow restores a saved command through this same
 * cascade when the window loads. On OK, a fixed chain of checks runs. The device offset and the
 * gateway register offset are then computed, automatically or by hand depending on the global
 * IsAutoAllot flag. Finally the command is detached from where it was held and re-added under the
 * selected device.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S02DeviceTopic;
using BoxV2_02.Business;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S01PropertyCommand.xaml 的交互逻辑
    /// </summary>
    public partial class S01PropertyCommand : Window
    {
        /// <summary>
        /// The command being added or edited; the dialog writes into this same instance on OK. A
        /// null Parent means add mode, and a non-null Parent means edit mode and is the device the
        /// command currently belongs to.
        /// </summary>
        private ComTopic ComTopicObj;
        /// <summary>
        /// All devices from the shared topic configuration, filled in InitShow. The device combo
        /// lists their names in this order, and the selection handler searches this list by name.
        /// </summary>
        private List<ComDevice> DeviceList;
        /// <summary>
        /// Device currently picked in the combo, set by cmbxDevNmae_SelectionChanged. OrdNameCheck,
        /// SiemensCheck and BtnOK_Click all dereference it, so a failed device match keeps saving
        /// from succeeding.
        /// </summary>
        private ComDevice ComDevObj;
        /// <summary>
        /// Set to true only after a successful save, just before closing, so the caller can tell OK
        /// apart from cancel or close.
        /// </summary>
        public bool IsEdit = false;

        /// <summary>
        /// 指令协议配置
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();


        /// <summary>
        /// Address rules of the selected format and object: increment, decimal count, per-command
        /// limit, number base, start value, value range, read-only flag and mapped name.
        /// DataObjNameRefresh and DevStartAddreRefresh fill it, and the checks and conversions read
        /// it. A value stays from an earlier selection until one of these refreshes overwrites it.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();

        /// <summary>
        /// Format-level increment remembered by DataObjNameRefresh. Only when it is "1" may an
        /// object node override Increment and MaxDecimalNum in DevStartAddreRefresh; a format with
        /// increment 0.1 keeps 0.1 for every object under it.
        /// </summary>
        string DataFormatIncrement = "";

        /// <summary>
        /// Only stores the command. The controls are filled later in Window_Loaded through
        /// InitShow, where any error becomes a message instead of failing construction.
        /// </summary>
        public S01PropertyCommand(ComTopic comtopicobj)
        {
            InitializeComponent();
            ComTopicObj = comtopicobj;
        }

        /// <summary>
        /// Fills the form from ComTopicObj. Setting selections here raises the cascading
        /// SelectionChanged handlers, so each saved value is written after the selection whose
        /// handler would reset it. For example, the trigger combo's handler presets min 0 and max
        /// 99999999999, and the saved Minvalue and Maxvalue then overwrite those presets.
        /// </summary>
        private void InitShow()
        {
            // Allocation mode is a global setting, not stored per command. Status 0 hides the
            // manual gateway address entry and status 2 shows it.
            if (LoadParam.Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                gridAboxObj.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                gridAboxObj.Visibility = System.Windows.Visibility.Visible;
            }
                
            // Identifier and name are copied as they are; OrdNameCheck validates the name only on
            // OK.
            tbxPropertyId.Text = ComTopicObj.AliTypeID;
            tbxOrdName.Text = ComTopicObj.CmdName;

            // Device names are added in list order, so a combo index equals the DeviceList index.
            DeviceList = AboxInfo21.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice d in DeviceList)
            {
                cmbxDevNmae.Items.Add(d.DeviceName);
            }

            //指令添加
            if (ComTopicObj.Parent == null)
            {
                // Add mode: picking the first device starts the whole cascade (formats, object
                // names, address rules, MQTT types) with protocol defaults.
                cmbxDevNmae.SelectedIndex = 0;
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    // A preset type other than BOOL needs a non-bit format, so the second listed
                    // format is chosen first. That selection refills the type list, and only after
                    // it can the saved type be found among the items.
                    if (!ComTopicObj.MqttType.ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                }
            }
            else
            {
                // Edit mode restores values in cascade order (device, format, object name, then
                // address), because each selection rebuilds the lists below it.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;
                
                // Splits a decimal offset such as "100.3" into integer text "100" and decimal
                // choice "3". An offset without a point fills only the integer box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }

                // Set after the format so the type list already matches the restored format.
                cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
            }


            // Stored strings map to combo positions: Thrift 0 and Efficient 1; ValueChange 0,
            // Condition 1 and FixTime 2. An unknown string leaves that combo without a selection.
            if (ComTopicObj.PublishMode == "Thrift") cmbxPubMode.SelectedIndex = 0;
            else if (ComTopicObj.PublishMode == "Efficient") cmbxPubMode.SelectedIndex = 1;

            if (ComTopicObj.Triggermode == "ValueChange") cmbxTrigger.SelectedIndex = 0;
            else if (ComTopicObj.Triggermode == "Condition") cmbxTrigger.SelectedIndex = 1;
            else if (ComTopicObj.Triggermode == "FixTime") cmbxTrigger.SelectedIndex = 2;

            if (cmbxTrigger.SelectedIndex == 1)
            {
                cmbxValueTrigger.IsEnabled = true;
                nbxMinValue.IsEnabled = true;
                nbxMaxValue.IsEnabled = true;
                cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComTopicObj.SizeRelation) - 1;
                nbxMinValue.Number = Convert.ToDouble(ComTopicObj.Minvalue);
                nbxMaxValue.Number = Convert.ToDouble(ComTopicObj.Maxvalue);
            }
            else
            {
                // For other triggers the condition controls are cleared and locked, so BtnOK_Click
                // stores empty values for them.
                cmbxValueTrigger.IsEnabled = false;
                nbxMinValue.IsEnabled = false;
                nbxMaxValue.IsEnabled = false;
                cmbxValueTrigger.SelectedValue = null;
                nbxMinValue.Text = "";
                nbxMaxValue.Text = "";
            }


            // The interval is used only with publish mode index 1 together with a condition or
            // timed trigger; the pub-mode and trigger handlers apply the same rule.
            if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
            {
                nbxPubTime.IsEnabled = true;
                // Convert.ToInt64 needs a numeric stored interval whenever this branch is taken.
                nbxPubTime.Number = Convert.ToInt64(ComTopicObj.Intervaltime);
            }
            else
            {
                nbxPubTime.Text = "";
                nbxPubTime.IsEnabled = false;
            }

            // Restored last; OrderNoteCheck validates it on OK.
            tbxNote.Text = ComTopicObj.Note;
        }

        /// <summary>
        /// InitShow runs here, once the window has loaded. Any exception is shown to the user and
        /// leaves the remaining fields unfilled.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitShow();
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }

        /// <summary>
        /// Title-bar icons are told apart by the rectangle name. recCloseWin closes the window, and
        /// the other names minimize it or toggle maximize.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            switch (r.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                        this.WindowState = System.Windows.WindowState.Normal;
                    else
                        this.WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// DragMove throws when the left button is no longer down; the empty catch ignores that.
        /// </summary>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Greys out a disabled text box and clears its text, so a disabled field carries no stale
        /// value into the saved command. Enabling it restores a transparent background and a black
        /// border.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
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
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }

        /// <summary>
        /// Writes the global IsAutoAllot flag. BtnOK_Click reads it to choose automatic or manual
        /// gateway addressing, and InitShow reads it the next time the dialog opens.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #region 功能函数

        //切换通信设备事件
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Device changed: find the device by name, load its protocol XML and rebuild the
            // format list. A name that matches no device throws, the message is shown and
            // ComDevObj stays null.
            try
            {
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;

                //指标匹配
                foreach (ComDevice d in DeviceList)
                {
                    if (d.DeviceName == devname)
                    {
                        ComDevObj = d;
                        // Replaces the protocol document that every later refresh reads; formats
                        // and objects come only from this document.
                        XmlProtocolObj = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }
                if (ComDevObj == null)
                {
                    throw new Exception("通信设备匹配失败！");
                }
                //数据刷新
                cmbxObjFormat.Items.Clear();
                // Properties whose AliType contains "Trigger" are limited to the bit format,
                // whatever the protocol offers.
                if (ComTopicObj.AliType.Contains("Trigger"))
                {
                    cmbxObjFormat.Items.Add("Bit");
                }
                else
                {
                    // Each child element of /Info/DataFormat is one format, and its element name
                    // is what the combo shows and later compares against.
                    XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode node in dataFormatNode)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(node.Name);
                        }
                        catch
                        {
                        }
                    }
                }
                // Selecting the first format raises CmbxDataFormat_SelectionChanged, which
                // refreshes the object names, the address rules and the MQTT types in turn.
                cmbxObjFormat.SelectedIndex = 0;
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }


        /// <summary>
        /// Rebuilds the MQTT data types allowed for the selected format. A bit format allows only
        /// BOOL and locks the combo; WORD drops the 8-bit types; DWORD drops the 8- and 16-bit
        /// types; other formats keep all nine. The first entry is then selected, which raises
        /// cmbxMqttType_SelectionChanged. Exceptions are swallowed, so the list can be left empty.
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                cmbxMqttType.Items.Clear();
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("BOOL");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled = true;
                    cmbxMqttType.Items.Add("INT8U");
                    cmbxMqttType.Items.Add("INT8S");
                    cmbxMqttType.Items.Add("INT16U");
                    cmbxMqttType.Items.Add("INT16S");
                    cmbxMqttType.Items.Add("INT32U");
                    cmbxMqttType.Items.Add("INT32S");
                    cmbxMqttType.Items.Add("INT64S");
                    cmbxMqttType.Items.Add("Float");
                    cmbxMqttType.Items.Add("Double");

                    // Types narrower than one format element are removed, so for WORD the list
                    // starts at INT16U and for DWORD at INT32U.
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

                // Always leaves a selection when the list has items, which GetMqttObjType and
                // GetPLCObjNum depend on.
                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the selected format's attributes into OrderPrtol and lists its object names. A
        /// missing attribute makes the indexer return null, so .Value throws and the catch applies
        /// a default: increment 1, maxDecimalNum 7, maxNumOneCmd 99999, objectNumScale 2. MQTT
        /// types are refreshed last, after the object selection has already refreshed the address
        /// rules.
        /// </summary>
        private void DataObjNameRefresh()
        {
            cmbxObjName.Items.Clear();
            // With no protocol document or no format selected, only the object list is cleared and
            // the MQTT types are refreshed.
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                XmlNode root = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode node in root)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == node.Name)
                        {
                            try
                            {
                                OrderPrtol.Increment = node.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // The format-level increment is kept separately because
                            // DevStartAddreRefresh may overwrite OrderPrtol.Increment per object.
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
                            try
                            {
                                // A maxnum2 attribute, when present, replaces the limit just read
                                // from maxNumOneCmd; when it is absent the earlier value stays.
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

                            //基础循环
                            foreach (XmlNode cNode in node)
                            {
                                // Every object node whose name contains DB is listed once as "DB";
                                // the block number is then typed into tbxDBOffset.
                                if (cNode.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(cNode.Name);
                                }
                            }
                            // Only the first format node with the selected name is read.
                            break;
                        }
                    }
                    catch
                    {
                        
                       
                    }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which loads
                // that object's address rules before RefreshMDataType runs.
                cmbxObjName.SelectedIndex = 0;
            }
            RefreshMDataType();
        }

        /// <summary>
        /// Range-checks the integer start address. The text is converted from the object's number
        /// base with SysConvert, parsed as Int64 and compared with ShowValueMin and ShowValueMax.
        /// Outside that range the text is reset to StartValue and false is returned. When ValueMin
        /// or ValueMax is empty, as whenever the protocol gives no ValueMax, every address passes.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                Int64 strnum = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= strnum && strnum <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }

        /// <summary>
        /// Returns true when the typed text holds a character outside the digits of the current
        /// base, which rejects the keystroke. Base 8 allows 0-7, base 16 allows 0-9 and A-F in
        /// either case, and any other base allows 0-9. For example, with base 8, typing "9" matches
        /// and is blocked.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            Regex re = new Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new Regex("[^0-7]");
                    break;
                case "10":
                    re = new Regex("[^0-9]");
                    break;
                case "16":
                    re = new Regex("[^A-Fa-f0-9]");
                    break;
            }

            return re.IsMatch(strinput);
        }

        /// <summary>
        /// Loads the address rules of the selected object node into OrderPrtol and rebuilds the
        /// decimal-part combo. A missing element makes SelectSingleNode return null, so the access
        /// throws and a default is used: base 10, start 0, read-write, map name equal to the node
        /// name, ValueMin 0 and ValueMax empty. Errors per node are swallowed.
        /// </summary>
        private void DevStartAddreRefresh()
        {

            string findnodename = "";
            // All DB objects share the rules of node DB0, and the block number box is shown only
            // for DB.
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                findnodename = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;


            // Cleared first, so the decimal combo is left empty whenever no matching format node
            // is found.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode node in dataFormatNode)
                {
                    try
                    {
                        // findnodename stays DB0 for DB and is otherwise the chosen object name. A
                        // null object selection throws here, and that node is skipped by the
                        // catch.
                        if (findnodename != "DB0") findnodename = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == node.Name)
                        {
                            foreach (XmlNode cNode in node)
                            {
                                if (cNode.Name == findnodename)
                                {
                                    // Object-level increment and decimal count apply only when the
                                    // format's own increment is 1.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = cNode.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = cNode.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }

                                    try
                                    {
                                        // ViewPower is the number base used both for input
                                        // filtering and for SysConvert.
                                        OrderPrtol.ViewPower = cNode.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = cNode.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = cNode.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        // The MapObject name becomes the device object name saved
                                        // by GetPlcObjName.
                                        OrderPrtol.MapObjectName = cNode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = cNode.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = cNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = cNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty ValueMax turns off the range check in
                                        // CheckDevOffInt.
                                        OrderPrtol.ValueMax = "";
                                    }

                                    // Stops at the first matching object. If none matches,
                                    // OrderPrtol keeps the values of the previous object.
                                    break;
                                }
                            }

                            // Revalidates the address already typed against the new range; an
                            // out-of-range value is replaced by the new StartValue.
                            CheckDevOffInt();
                            // Objects with increment 0.1 get a decimal part from 0 to
                            // MaxDecimalNum, so MaxDecimalNum 7 gives 8 entries, 0 to 7. Other
                            // objects disable the combo, which also makes GetShowObjName leave out
                            // the decimal part.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;

                                for (int intloop = 0; intloop <= Convert.ToInt32(OrderPrtol.MaxDecimalNum); intloop++)
                                {
                                    cmbxDevOffDeci.Items.Add(intloop);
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


        #region 界面事件

        /// <summary>
        /// Format changed: refresh the object names, and through them the address rules and MQTT
        /// types. Then label the gateway area M for bit formats and D for all others, matching the
        /// ABoxObj that BtnOK_Click stores.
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
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Object changed: reload the address rules and revalidate the typed address.
                DevStartAddreRefresh();
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }

        /// <summary>
        /// Setting Handled rejects the keystroke before it reaches the text. tbxDBOffset shares
        /// this handler, so the DB number is filtered by the current object's base as well.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }

        /// <summary>
        /// Runs the same range check as saving, resetting an out-of-range address to StartValue as
        /// soon as focus leaves.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckDevOffInt();
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }
        }

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enables the length box with length 1 only for the "Char[]" type; for any other type the
        /// length is cleared and locked. A null selection, as while the list is cleared, throws and
        /// is ignored.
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
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Keeps the trigger choices consistent with the publish mode. Mode 0 hides the timed
        /// trigger and moves a timed selection to the condition trigger. The interval box is
        /// enabled only for mode 1 with a condition or timed trigger, and defaults to 5 when empty;
        /// otherwise it is cleared.
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                if (cmbxPubMode.SelectedIndex == 0)
                {
                    if (cmbxTrigger.SelectedIndex == 2)
                    {
                        // Changing the trigger here raises CmbxTrigger_SelectionChanged, which
                        // sets up the condition fields.
                        cmbxTrigger.SelectedIndex = 1;
                    }
                    cmbxtrigsettim.Visibility = Visibility.Hidden;
                }
                else
                {
                    cmbxtrigsettim.Visibility = Visibility.Visible;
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
            catch
            {
            }
        }

        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
        }

        /// <summary>
        /// Condition fields are changed only once an MQTT type is selected. Choosing the condition
        /// trigger presets the range option (index 1), min 0 and max 99999999999; any other trigger
        /// clears and locks them. The interval rule then matches CmbxPubModeChangeRefresh.
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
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
            catch
            {
            }
        }

        /// <summary>
        /// Caps the interval at 65535, the same upper bound that PubTimeCheck enforces.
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
            catch
            {
            }
        }
        #endregion

        #region 配置检查

        /// <summary>
        /// 指令名称检查
        /// </summary>
        private void OrdNameCheck()
        {
            // The name must be non-empty, pass IsChineseName03 and be at most 20 bytes by
            // GetByteLength. A name equal to the current one on its own device returns before the
            // pure-number and duplicate checks, so an edited command can keep its name.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));

                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;

                    // An empty result from GetDelIndexName is treated as a name made only of
                    // digits.
                    string Topicnum = CommandBatchAdd21.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(Topicnum)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    // Duplicates are searched only among the selected device's commands, so the
                    // same name may exist under another device.
                    foreach (ComTopic t in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == t.CmdName) throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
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
        /// 设备起始地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // CheckDevOffInt also resets the text to StartValue on failure, so the user sees the
            // reset value behind the error message.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }

        /// <summary>
        /// 获取 Mqtt 协议指定数据类型占用的寄存器个数
        /// 1,2,4,8
        /// （Mqtt数据类型+指定数据类型）
        /// </summary>
        /// <returns></returns>
        private int GetPLCObjNum()
        {
            // Counts the elements of the chosen format that one value of the MQTT type occupies.
            // For example, INT32S over WORD gives 2, Double over BYTE gives 8 and INT16U over
            // DWORD gives 1. No type selection, or a 32- or 64-bit type with a format other than
            // BYTE, WORD or DWORD, falls through to the exception.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string temptype = cmbxMqttType.SelectedValue.ToString();

                if (temptype == "BOOL" || temptype == "INT8U" || temptype == "INT8S")
                    return 1;
                else if (temptype == "INT16U" || temptype == "INT16S")
                {
                    // INT16 types take two elements only when the format name contains BYTE.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    else return 1;
                }
                else if (temptype == "INT32U" || temptype == "INT32S" || temptype == "Float")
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
                else if (temptype == "INT64S" || temptype == "Double")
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
            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// PLC数据对象检查
        /// </summary>
        private void PLCObjNumCheck()
        {
            // For example, MaxNumOneCmd 1 with INT32S over WORD gives 2 > 1, which throws. The
            // default limit of 99999 is never reached by the counts above.
            int mqttnum = GetPLCObjNum();
            //当前数据几个对象,大于允许的单条指令最大值,不可配置
            if (mqttnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // For DB objects the block number must parse as an unsigned 32-bit integer. Empty,
                // negative or non-numeric text throws, which BtnOK_Click reports as a format
                // error.
                UInt32 DBOffset = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        /// <summary>
        /// 最大值和最小值检查
        /// </summary>
        private void MinMaxCheck()
        {
            // Only the condition trigger uses the range; a max equal to the min passes.
            if (cmbxTrigger.SelectedIndex == 1) //满足条件触发
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }

        /// <summary>
        /// 发布时间检查
        /// </summary>
        private void PubTimeCheck()
        {
            // A disabled interval box is skipped; an enabled one needs a value from 1 to 65535, so
            // zero is refused.
            if (nbxPubTime.IsEnabled )
            {
                if (1 <= nbxPubTime.Number && nbxPubTime.Number <= 65535)
                {
                    return;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
        }

        /// <summary>
        /// 通信设备指令备注
        /// </summary>
        private void OrderNoteCheck()
        {
            // Checked only while the note box is visible. A single "-" is accepted without checks;
            // any other note must pass IsXMLDocStr and be at most 20 bytes.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// 西门子特殊配置
        /// </summary>
        private void SiemensCheck()
        {
            // For protocol file names containing the tested vendor string in any case, type width
            // is tied to format: WORD needs INT16U or INT16S, and DWORD needs INT32U, INT32S or
            // Float. Other formats are not checked.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqtttype = GetMqttObjType();
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!mqtttype.Contains("INT16U") && !mqtttype.Contains("INT16S"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqtttype.Contains("INT32U") && !mqtttype.Contains("INT32S") && !mqtttype.Contains("Float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }
        #endregion


        #region 参数与转换
        /// <summary>
        /// Turns the typed address into the stored device offset. The text is converted with
        /// SysConvert from the object's base and parsed as Int64. With a nonzero StartValue the
        /// converted start is subtracted and ValueMin added, so 26 − 16 + 0 gives "10". With
        /// StartValue 0 only ValueMin is added, and for increment 0.1 the decimal choice follows a
        /// point, so 5 + 0 with decimal 3 gives "5.3".
        /// </summary>
        private string ParseOffAddr()
        {
            string showstr = tbxDevOffInt.Text;
            string caluestr = PrtolNode.SysConvert(showstr, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                string starstr = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);

                Int64 showcalnum = Convert.ToInt64(caluestr) - Convert.ToInt64(starstr);
                return (showcalnum + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string ObjOffset = (Convert.ToInt64(caluestr) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1") return ObjOffset + "." + cmbxDevOffDeci.Text;
                else return ObjOffset;
            }
        }

        /// <summary>
        /// 获取Mqtt对象数量
        /// </summary>
        /// <returns></returns>
        private string GetMqttCount()
        {
            // Every command carries exactly one MQTT value.
            return "1";
        }

        /// <summary>
        /// 获取Mqtt对象类型
        /// </summary>
        /// <returns></returns>
        private string GetMqttObjType()
        {
            // Throws if no type is selected; the callers run after RefreshMDataType has selected
            // one.
            return cmbxMqttType.SelectedValue.ToString();
        }

        /// <summary>
        /// Chooses a gateway register offset from GetTotalMonitorTopic, separately for area M (bit
        /// formats) and area D (all others). It takes the highest ABoxEndAdder in the area: above 9
        /// the candidate is that plus 1, so a highest end of 20 gives "21"; otherwise the result is
        /// "10". If the candidate's end passes ABoxMaxAddr, gaps in the sorted list are searched
        /// instead. Any error is rethrown with a prefix.
        /// </summary>
        private string AboxObjOffParse()
        {
            try
            {
                List<ComTopic> ctoplist = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)//指令添加
                {
                    if (ctoplist.Count > 0)
                    {
                        int maxend = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))//添加线圈
                        {
                            foreach (ComTopic ct in ctoplist)
                            {
                                if (ct.ABoxObj == "M" && ct.ABoxEndAdder > maxend)
                                {
                                    maxend = ct.ABoxEndAdder;
                                }
                            }
                            if (maxend > 9)
                            {
                                // This trial topic exists only to read its ABoxEndAdder and
                                // NumABox; it is not stored.
                                ComTopic newTopic = new ComTopic();
                                newTopic.ABoxObj = "M";
                                newTopic.ObjFormat = "Bit";
                                newTopic.MqttType = GetMqttObjType();
                                newTopic.MqttNum = GetMqttCount();

                                newTopic.ABoxOffset = (maxend + 1).ToString();
                                // Past the area limit, the search falls back to gaps between
                                // existing entries.
                                if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> sortTopics = new List<ComTopic>();

                                    //起始偏移量
                                    {
                                        // A fixed entry at offset 9 is added, so the first gap
                                        // measured starts after it and gap results stay above that
                                        // entry's end.
                                        ComTopic ct = new ComTopic();
                                        ct.ABoxObj = "M";
                                        ct.ObjFormat = "Bit";
                                        ct.ABoxOffset = "9";
                                        ct.MqttType = "BOOL";
                                        ct.MqttNum = "1";
                                        sortTopics.Add(ct);
                                    }
                                    // Field values are copied into new topics, so sorting works on
                                    // a separate list without touching the shared topic objects.
                                    foreach (ComTopic ct in ctoplist)
                                    {
                                        if (ct.ABoxObj == "M")
                                        {
                                            ComTopic tempct = new ComTopic();
                                            tempct.ABoxObj = ct.ABoxObj;
                                            tempct.ObjFormat = ct.ObjFormat;
                                            tempct.ABoxOffset = ct.ABoxOffset;
                                            tempct.MqttType = ct.MqttType;
                                            tempct.MqttNum = ct.MqttNum;

                                            sortTopics.Add(tempct);
                                        }
                                    }
                                    // Sorting uses ComTopic's own comparison.
                                    sortTopics.Sort();
                                    for (int i = 0; i < sortTopics.Count - 1; i++)
                                    {
                                        // For a neighbour pair, the next start minus the current
                                        // end is compared with the footprint. For example, end 11
                                        // and next start 30 give 19, and if 19 > NumABox the
                                        // result is "12".
                                        int spacevalue = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                        if (spacevalue > newTopic.NumABox) return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }

                                    // No pair leaves enough room; the caller shows this as a
                                    // format error and nothing is saved.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    return (maxend + 1).ToString();
                                }
                            }
                            else
                            {
                                // No bit entry ends above 9, so the first automatic bit address,
                                // 10, is used.
                                return "10";
                            }
                        }
                        else//添加数据
                        {
                            // The same search over area D; below, the offset 9 entry is a one-word
                            // INT16U placeholder.
                            foreach (ComTopic ct in ctoplist)
                            {
                                if (ct.ABoxObj == "D" && ct.ABoxEndAdder > maxend)
                                {
                                    maxend = ct.ABoxEndAdder;
                                }
                            }
                            if (maxend > 9)
                            {

                                ComTopic newTopic = new ComTopic();
                                newTopic.ABoxObj = "D";
                                newTopic.ObjFormat = cmbxObjFormat.Text;
                                newTopic.MqttType = GetMqttObjType();
                                newTopic.MqttNum = GetMqttCount();

                                newTopic.ABoxOffset = (maxend + 1).ToString();
                                if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> sortTopics = new List<ComTopic>();

                                    //起始偏移量10
                                    {
                                        ComTopic ct = new ComTopic();
                                        ct.ABoxObj = "D";
                                        ct.ObjFormat = "Word";
                                        ct.ABoxOffset = "9";
                                        ct.MqttType = "INT16U";
                                        ct.MqttNum = "1";
                                        sortTopics.Add(ct);
                                    }
                                    foreach (ComTopic ct in ctoplist)
                                    {
                                        if (ct.ABoxObj == "D")
                                        {
                                            ComTopic tempct = new ComTopic();
                                            tempct.ABoxObj = ct.ABoxObj;
                                            tempct.ObjFormat = ct.ObjFormat;
                                            tempct.ABoxOffset = ct.ABoxOffset;
                                            tempct.MqttType = ct.MqttType;
                                            tempct.MqttNum = ct.MqttNum;

                                            sortTopics.Add(tempct);
                                        }
                                    }
                                    sortTopics.Sort();
                                    for (int i = 0; i < sortTopics.Count - 1; i++)
                                    {
                                        int spacevalue = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                        if (spacevalue > newTopic.NumABox) return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    return (maxend + 1).ToString();
                                }
                            }
                            else
                            {
                                return "10";
                            }
                        }

                    }
                    else return "10";
                }
                else
                {
                    // Edit mode: a trial topic with the new format and type gives the new
                    // footprint NumABox.
                    ComTopic checktop = new ComTopic();
                    checktop.ObjFormat = cmbxObjFormat.Text;
                    checktop.MqttType = GetMqttObjType();
                    checktop.MqttNum = GetMqttCount();

                    // The same format and no more registers than before means the command still
                    // fits at its current offset, which is kept.
                    if (checktop.NumABox <= ComTopicObj.NumABox && checktop.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    else
                    {
                        // With one topic or none in the list, "10" is returned.
                        if (ctoplist.Count > 1)
                        {
                            int maxend = 0;
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))//添加线圈
                            {
                                foreach (ComTopic ct in ctoplist)
                                {
                                    // The edited command is skipped both by reference and by its
                                    // end address, so its own current registers do not raise the
                                    // maximum.
                                    if (ct.ABoxObj == "M" && ct.ABoxEndAdder > maxend && !object.ReferenceEquals(ct, ComTopicObj))
                                    {
                                        if (ComTopicObj.ABoxObj != "M" || ct.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                            maxend = ct.ABoxEndAdder;
                                    }
                                }
                                if (maxend > 9)
                                {
                                    checktop.ABoxObj = "M";
                                    checktop.ObjFormat = "Bit";
                                    checktop.MqttType = GetMqttObjType();
                                    checktop.MqttNum = GetMqttCount();

                                    checktop.ABoxOffset = (maxend + 1).ToString();
                                    if (checktop.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> sortTopics = new List<ComTopic>();

                                        //起始偏移量10
                                        {
                                            ComTopic ct = new ComTopic();
                                            ct.ABoxObj = "M";
                                            ct.ObjFormat = "Bit";
                                            ct.ABoxOffset = "9";
                                            ct.MqttType = "BOOL";
                                            ct.MqttNum = "1";
                                            sortTopics.Add(ct);
                                        }
                                        foreach (ComTopic ct in ctoplist)
                                        {
                                            // The edited command is left out of the gap list, so
                                            // its old registers count as free space.
                                            if (ct.ABoxObj == "M" && !object.ReferenceEquals(ct, ComTopicObj))
                                            {
                                                ComTopic tempct = new ComTopic();
                                                tempct.ABoxObj = ct.ABoxObj;
                                                tempct.ObjFormat = ct.ObjFormat;
                                                tempct.ABoxOffset = ct.ABoxOffset;
                                                tempct.MqttType = ct.MqttType;
                                                tempct.MqttNum = ct.MqttNum;

                                                sortTopics.Add(tempct);
                                            }
                                        }
                                        sortTopics.Sort();
                                        for (int i = 0; i < sortTopics.Count - 1; i++)
                                        {
                                            int spacevalue = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                            if (spacevalue > checktop.NumABox) return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                        }

                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                    {
                                        return (maxend + 1).ToString();
                                    }
                                }
                                else
                                {
                                    return "10";
                                }
                            }
                            else//添加数据
                            {
                                foreach (ComTopic ct in ctoplist)
                                {
                                    // In area D, entries are skipped by end address only.
                                    if (ct.ABoxObj == "D" && ct.ABoxEndAdder > maxend)
                                    {
                                        if (ComTopicObj.ABoxObj != "D" || ct.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                            maxend = ct.ABoxEndAdder;
                                    }
                                }
                                if (maxend > 9)
                                {

                                    checktop.ABoxObj = "D";
                                    checktop.ObjFormat = cmbxObjFormat.Text;
                                    checktop.MqttType = GetMqttObjType();
                                    checktop.MqttNum = GetMqttCount();

                                    checktop.ABoxOffset = (maxend + 1).ToString();
                                    if (checktop.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> sortTopics = new List<ComTopic>();

                                        //起始偏移量10
                                        {
                                            ComTopic ct = new ComTopic();
                                            ct.ABoxObj = "D";
                                            ct.ObjFormat = "Word";
                                            ct.ABoxOffset = "9";
                                            ct.MqttType = "INT16U";
                                            ct.MqttNum = "1";
                                            sortTopics.Add(ct);
                                        }
                                        foreach (ComTopic ct in ctoplist)
                                        {
                                            if (ct.ABoxObj == "D" && !object.ReferenceEquals(ct, ComTopicObj))
                                            {
                                                ComTopic tempct = new ComTopic();
                                                tempct.ABoxObj = ct.ABoxObj;
                                                tempct.ObjFormat = ct.ObjFormat;
                                                tempct.ABoxOffset = ct.ABoxOffset;
                                                tempct.MqttType = ct.MqttType;
                                                tempct.MqttNum = ct.MqttNum;

                                                sortTopics.Add(tempct);
                                            }
                                        }
                                        sortTopics.Sort();
                                        for (int i = 0; i < sortTopics.Count - 1; i++)
                                        {
                                            int spacevalue = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                            if (spacevalue > checktop.NumABox) return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                        }

                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                    {
                                        return (maxend + 1).ToString();
                                    }
                                }
                                else
                                {
                                    return "10";
                                }
                            }
                        }
                        else return "10";
                    }
                }
            }
            catch (Exception ec)
            {
                // The prefix marks allocation errors; BtnOK_Click adds its own format-check prefix
                // in front.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ec.Message);
            }
        }

        /// <summary>
        /// Checks a manually entered gateway offset, 0 to 99999, against every existing topic in
        /// the same area. The four tests together catch any overlap, with either range's start or
        /// end lying inside the other. For example, existing 10–13 and new 12–15 fail the first
        /// test. When there is no conflict, the offset is returned as text.
        /// </summary>
        private string AboxObjOffParse(Int64 objaddr)
        {
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                List<ComTopic> ctoplist = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)//指令添加
                {
                    // With no topics at all, any in-range address is accepted.
                    if (ctoplist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))//添加线圈
                        {
                            // The trial topic only supplies the new range's ABoxStartAdder and
                            // ABoxEndAdder; the area is chosen by which branch runs.
                            ComTopic newTopic = new ComTopic();
                            newTopic.ObjFormat = cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic ct in ctoplist)
                            {
                                if (ct.ABoxObj == "M")
                                {
                                    if (ct.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= ct.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ct.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= ct.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= ct.ABoxStartAdder && ct.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= ct.ABoxEndAdder && ct.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else//添加数据
                        {
                            ComTopic newTopic = new ComTopic();
                            newTopic.ObjFormat = cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic ct in ctoplist)
                            {
                                if (ct.ABoxObj == "D")
                                {
                                    if (ct.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= ct.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (ct.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= ct.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= ct.ABoxStartAdder && ct.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= ct.ABoxEndAdder && ct.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();

                        }
                    }
                    else return objaddr.ToString();
                }
                else
                {
                    // Edit mode skips the edited command itself, so its own old range does not
                    // count as a conflict.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))//添加线圈
                    {
                        ComTopic newTopic = new ComTopic();
                        newTopic.ObjFormat = cmbxObjFormat.Text;
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = GetMqttCount();
                        newTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic ct in ctoplist)
                        {
                            if (ct.ABoxObj == "M" && ComTopicObj != ct)
                            {
                                if (ct.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= ct.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ct.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= ct.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= ct.ABoxStartAdder && ct.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= ct.ABoxEndAdder && ct.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else//添加数据
                    {
                        ComTopic newTopic = new ComTopic();
                        newTopic.ObjFormat = cmbxObjFormat.Text;
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = GetMqttCount();
                        newTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic ct in ctoplist)
                        {
                            if (ct.ABoxObj == "D" && ComTopicObj != ct)
                            {
                                if (ct.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= ct.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (ct.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= ct.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= ct.ABoxStartAdder && ct.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= ct.ABoxEndAdder && ct.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception ec)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ec.Message);
            }
        }

        /// <summary>
        /// Device object name stored in the command. For DB maps the typed block number is
        /// appended, so block 5 gives "DB5"; otherwise the protocol's mapped name is used.
        /// </summary>
        private string GetPlcObjName()
        {
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }

        /// <summary>
        /// Display string: the object, a dash, then the integer address, plus the decimal part when
        /// the decimal combo is enabled, such as "DB5-20" or "X-10.3". The integer text is
        /// upper-cased only when no decimal is shown.
        /// </summary>
        private string GetShowObjName()
        {
            string objshowname;
            if (cmbxObjName.Text.Contains("DB")) objshowname = "DB" + tbxDBOffset.Text;
            else objshowname = cmbxObjName.Text;

            if (cmbxDevOffDeci.IsEnabled) return objshowname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return objshowname + "-" + tbxDevOffInt.Text.ToUpper();
        }


        #endregion

        #region 确定执行函数

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Validates in a fixed order, then computes both offsets before touching ComTopicObj, so a
        /// failed check leaves the command unchanged and the dialog open.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string objDevOffset;
            string abxobjAddr;
            try
            {
                OrdNameCheck();
                StartAddreCheck();
                PLCObjNumCheck();
                MinMaxCheck();
                PubTimeCheck();
                OrderNoteCheck();
                SiemensCheck();
                // Runs after StartAddreCheck, which has already reset an out-of-range address.
                objDevOffset = ParseOffAddr();
                // The global flag picks the allocation: an automatic search, or the manual number
                // checked for overlaps.
                if (LoadParam.Init.IsAutoAllot) abxobjAddr = AboxObjOffParse();
                else abxobjAddr = AboxObjOffParse(nbxAboxOff.Number);

            }
            catch (Exception e0)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + e0.Message);
                return;
            }
            try
            {
                //比较——给数据存储对象添加属性
                if (ComTopicObj.Parent == null)
                {
                    // Only a new command gets a fresh id; an edited one keeps its id.
                    ComTopicObj.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                }
                ComTopicObj.ABoxOffset = abxobjAddr;
                ComTopicObj.CmdName = tbxOrdName.Text;

                // A ReadOnly value of TRUE, in any case, makes the command read-only.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";

                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = objDevOffset;
                ComTopicObj.ShowObj = GetShowObjName();

                // The area follows the format: bit formats go to M and others to D, consistent
                // with the label set in CmbxDataFormat_SelectionChanged.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";

                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.MqttNum = "1";

                if (cmbxPubMode.SelectedIndex == 0) ComTopicObj.PublishMode = "Thrift";
                else if (cmbxPubMode.SelectedIndex == 1) ComTopicObj.PublishMode = "Efficient";
                if (cmbxTrigger.SelectedIndex == 0) ComTopicObj.Triggermode = "ValueChange";
                else if (cmbxTrigger.SelectedIndex == 1) ComTopicObj.Triggermode = "Condition";
                else if (cmbxTrigger.SelectedIndex == 2) ComTopicObj.Triggermode = "FixTime";

                // Disabled fields were cleared, so unused settings are stored as empty text.
                // SizeRelation is stored one-based, so with no selection (-1) it becomes "0".
                ComTopicObj.Intervaltime = nbxPubTime.Text;
                ComTopicObj.Maxvalue = nbxMaxValue.Text;
                ComTopicObj.Minvalue = nbxMinValue.Text;
                ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();

                ComTopicObj.Note = tbxNote.Text;


                //比较-赋值-封装mqttp配置
                //修改-需移除，再统一添加
                if (ComTopicObj.Parent == null)
                {
                    // Before re-adding, the command is removed from where it is currently held: a
                    // new one from the ALiIotTopic list, an edited one from its old device. This
                    // means picking a different device moves the command.
                    AboxInfo21.Init.TopicParam.ALiIotTopic.Remove(ComTopicObj);

                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }
                // MonitTopicAdd on the selected device takes the command, whatever device it
                // belonged to before.
                ComDevObj.MonitTopicAdd(ComTopicObj);
                // Signals the caller that a save happened.
                IsEdit = true;
                this.Close();

            }
            catch (Exception e0)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + e0.Message);
                return;
            }
        }
        #endregion
    }
}
