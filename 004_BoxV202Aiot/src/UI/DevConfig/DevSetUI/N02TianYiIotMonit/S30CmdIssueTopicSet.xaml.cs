/*
 * Edits one ComTopic command: the user picks a device, a Bit or Word format, a protocol object, a
 * start address and a value type, and the value is mapped to a gateway address in the M area (Bit)
 * or D area (other formats). Choosing a device loads that device's protocol XML. Each combo box's
 * SelectionChanged handler then refills the next control in the chain device → format → object
 * name → address rules and value types, and the limits read along the way are kept in the shared
 * OrderPrtol record. InitShow runs after Loaded and fills the controls either with defaults for a
 * new topic (Parent null) or with the saved values. BtnOK_Click runs the checks in order and
 * computes the device offset and the gateway offset, which is either auto-allocated or typed in
 * and checked for overlap. It then writes the topic back and moves it into the selected device's
 * group, and IsEdit tells the caller whether this happened.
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
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using System.Xml;
using BoxV2_02_Aiot.Business;


using BoxV2_02_Aiot.Resource.ControlSelf;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S30CmdIssueTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S30CmdIssueTopicSet : Window
    {
        /// <summary>
        /// Protocol XML of the selected device. It is replaced on every device selection and read
        /// under /Info/DataFormat by DataObjNameRefresh and DevStartAddreRefresh.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();      //协议文件Xml
        /// <summary>
        /// Shared record of the protocol limits for the current format and object. The refresh
        /// methods fill it, using defaults where the XML lacks a value, and the checks and offset
        /// parsing read it later. Values stay until the next refresh overwrites them.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();//指令协议属性记录
        /// <summary>
        /// Set true only after BtnOK_Click has written the topic and added it to a device; the
        /// caller reads it once the window closes.
        /// </summary>
        public Boolean IsEdit = false;               //是否编辑成功
        /// <summary>
        /// The topic being edited, written back in place on confirm. A null Parent marks a new
        /// topic, which gets defaults on show, a fresh CmdID, and its own removal and allocation
        /// rules.
        /// </summary>
        private ComTopic ComTopicObj;                //监控指令
        /// <summary>
        /// Every device from AboxInfo, loaded in InitShow in the same order as the device combo's
        /// items.
        /// </summary>
        private List<ComDevice> DeviceList;          //设备列表
        /// <summary>
        /// Device matched to the combo selection by name. The topic is added to it, and its
        /// MonitorTopicGroup is searched for duplicate command names.
        /// </summary>
        private ComDevice ComDevObj;
        /// <summary>
        /// Format-level increment read from the XML. When it is "1", DevStartAddreRefresh lets the
        /// object-level element override the increment and the decimal count.
        /// </summary>
        private string DataFormatIncrement = "";           //数据格式基数


        public S30CmdIssueTopicSet(ComTopic comtopicobj)
        {
            // Only stores the topic; the controls are filled later in Window_Loaded, so InitShow
            // runs only once the window is shown.
            InitializeComponent();
            ComTopicObj = comtopicobj;
        }

        /// <summary>
        /// 初始化显示
        /// </summary>
        private void InitShow()
        {
            // The auto/manual choice is a global setting, so the dialog opens in whichever mode
            // was used last. Status 0 goes with auto and 2 with manual, and the manual address row
            // is shown only in manual mode.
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

            tbxServeType.Text = "指令下发";
            // The service and property identifiers are read-only displays copied from the topic.
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier;

            // TianYiType chooses which identifier is shown. "Property" shows the property
            // identifier; "Parameters" relabels the field and shows the parameter identifier;
            // anything else shows the property identifier and leaves the label unchanged.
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

            //诊断设备选项填充
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();//获取全部设备
            // The combo holds device names only; cmbxDevNmae_SelectionChanged maps a name back to
            // its ComDevice by a linear search over this same list.
            foreach (ComDevice d in DeviceList)
            {
                cmbxDevNmae.Items.Add(d.DeviceName);
            }

            // New topic: selecting the first device runs the whole refresh chain at once (device,
            // format Bit, first object, type bool), so the steps below override what that chain
            // chose.
            if (ComTopicObj.Parent == null)
            {
                cmbxDevNmae.SelectedIndex = 0;///默认第一个设备


                if (string.IsNullOrEmpty(ComTopicObj.MqttType) == false)
                {
                    // Any preset type other than bool switches the format to Word first. This
                    // refills the type list, and it has to happen before the type is selected,
                    // because the Bit list holds only bool.
                    if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL") == false)
                    {
                        cmbxObjFormat.SelectedIndex = 1;//默认选择为Word类型
                    }

                    // A converted string type keeps its length suffix, e.g. "Char[10]" becomes
                    // "string[10]", so it is matched with Contains and the plain "string" item is
                    // selected.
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
                // Existing topic: the owning device is selected by name, which reloads its
                // protocol and resets the format chain before the saved values are restored below.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;

                // The format is restored before the object name because the format change refills
                // the object list in which the name must be found.
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;

                // ShowOffsetNum holds the address with an optional decimal part: "12.3" splits
                // into integer text "12" and decimal item "3", and without a dot the whole value
                // goes into the integer box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }

                // The string length is written after the type is selected, because selecting
                // "string" resets the length box to 1. For example, "Char[8]" gives the length
                // text "8".
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = "string";
                    nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    // A type that ConvertPeltaroTypeToTianYI does not recognise becomes "", which
                    // matches no item, so the type combo keeps what the refresh chain set.
                    cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);

                }
            }
            tbxNote.Text = ComTopicObj.Note;
        }

        /// <summary>
        /// 转换信捷类型到天翼Iot
        /// </summary>
        /// <param name="xinjetype"></param>
        /// <returns></returns>
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            // Maps a stored type name to the name shown in the type combo. Both spellings of each
            // pair are accepted, so an already converted name comes back unchanged; for example,
            // "INT16S" and "enum" both give "enum". Null or empty input gives "".
            if (string.IsNullOrEmpty(xinjetype)) return "";

            if (xinjetype == "INT32S" || xinjetype == "Int32")
            {
                return "Int32";
            }

            if (xinjetype == "INT16S" || xinjetype == "enum")
            {
                return "enum";
            }

            if (xinjetype == "Float" || xinjetype == "float")
            {
                return "float";
            }

            if (xinjetype == "Double" || xinjetype == "double")
            {
                return "double";
            }

            if (xinjetype == "BOOL" || xinjetype == "bool")
            {
                return "bool";
            }

            // Array types keep their length, e.g. "Char[16]" becomes "string[16]".
            if (xinjetype == "Char[]" || xinjetype.Contains("Char["))
            {
                return xinjetype.Replace("Char","string");
            }

            if (xinjetype == "string" || xinjetype.Contains("string["))
            {
                return xinjetype;
            }

            // 64-bit signed values are shown as date, and any name not matched above falls through
            // to "".
            if (xinjetype == "INT64S" || xinjetype == "date")
            {
                return "date";
            }

            return "";
        }



        #region 窗体操作

        /// <summary>
        /// 窗体加载关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // InitShow runs here, after the controls exist, rather than in the constructor. If
                // it throws, the message is shown and the window stays open with whatever had been
                // filled so far.
                InitShow();
            }
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }
        /// <summary>
        /// 关闭、最小和最大化控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            // Dispatches on the sender's Name, so one handler can serve several caption
            // rectangles.
            switch (rec.Name)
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
        /// 窗体标题栏拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed; the empty catch absorbs it.
                this.DragMove();
            }
            catch { }
        }
        /// <summary>
        /// 窗体文本框变灰色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                // A disabled box is greyed and its text cleared, so a value left in a disabled
                // field is not carried on. An enabled box gets a transparent background and a
                // black border.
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
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }

        #endregion

        /// <summary>
        /// Abox值自动分配与手动设置切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Writes the global auto-allocation flag, which BtnOK_Click reads to choose between
            // AboxObjOffParse() and AboxObjOffParse(long). It shows the manual address row only in
            // manual mode.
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
        /// 设备选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With no selection, ToString throws, and the catch reports the message.
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;
                // The first device whose name matches wins, and its protocol file is loaded into
                // XmlProtocolObj before any refresh that depends on the format runs.
                foreach (ComDevice d in DeviceList)
                {
                    if (d.DeviceName == devname)
                    {
                        ComDevObj = d;

                        XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);//获取协议文件

                        break;
                    }
                }

                if (ComDevObj == null)
                {
                    // Reached only when no device in DeviceList has the selected name;
                    // XmlProtocolObj then keeps the previous device's protocol.
                    throw new Exception("通信设备匹配失败！");
                }

                // The format list is rebuilt for each device and reset to Bit. Setting
                // SelectedIndex raises SelectionChanged at once, which runs DataObjNameRefresh,
                // DevStartAddreRefresh and RefreshMDataType in turn.
                cmbxObjFormat.Items.Clear();
                cmbxObjFormat.Items.Add("Bit");
                cmbxObjFormat.Items.Add("Word");
                cmbxObjFormat.SelectedIndex = 0;///默认第一个数据格式


            }
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }

        /// <summary>
        /// 刷新下发Mqtt数据类型
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                // If an item was selected, clearing the list drops the selection and raises
                // cmbxMqttType_SelectionChanged with no item; that handler tolerates it.
                cmbxMqttType.Items.Clear();
                // Bit offers only bool; every other format offers the word-based types listed
                // below.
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
                // Selecting the first item runs cmbxMqttType_SelectionChanged, which enables the
                // length box only for string. A null format selection throws above and is
                // swallowed, leaving the type list empty.
                cmbxMqttType.SelectedIndex = 0;
                
            }
            catch(Exception )
            {
            }
        }

        /// <summary>
        ///  协议对象名称刷新
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Rebuilds the object-name list from the element under /Info/DataFormat whose name
            // equals the chosen format, and stores that element's attributes in OrderPrtol. The
            // type list is refreshed at the end after every format change, even when nothing could
            // be read.
            cmbxObjName.Items.Clear();

            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue!=null)
            {
                XmlNode xnl = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();

                foreach (XmlNode objype in xnl)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == objype.Name)
                        {
                            try
                            {
                                // A missing attribute makes the indexer return null, so .Value
                                // throws, and each catch supplies a default: increment 1, 7
                                // decimals, 99999 objects per command, scale 2.
                                OrderPrtol.Increment = objype.Attributes["increment"].Value;
                            }
                            catch { OrderPrtol.Increment = "1"; }

                            // Kept separately because DevStartAddreRefresh may later overwrite
                            // OrderPrtol.Increment with an object-level value.
                            DataFormatIncrement = OrderPrtol.Increment;

                            try
                            {
                                OrderPrtol.MaxDecimalNum = objype.Attributes["maxDecimalNum"].Value;
                            }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }

                            try
                            {
                                OrderPrtol.MaxNumOneCmd = objype.Attributes["maxNumOneCmd"].Value;
                            }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }

                            try
                            {
                                // When present, maxnum2 replaces the maxNumOneCmd value just read;
                                // when it is absent, the earlier value or the default stays.
                                OrderPrtol.MaxNumOneCmd = objype.Attributes["maxnum2"].Value;
                            }
                            catch { }

                            try
                            {
                                OrderPrtol.ObjectNumScale = objype.Attributes["objectNumScale"].Value;
                            }
                            catch { OrderPrtol.ObjectNumScale = "2"; }

                            foreach (XmlNode objname in objype)
                            {
                                // Every child element whose name contains "DB" collapses into a
                                // single "DB" item; the block number is entered separately in
                                // tbxDBOffset.
                                if (objname.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(objname.Name);//对象名称
                                }
                            }
                            // Only the first element matching the format is used.
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which loads
                // the address rules for that object.
                cmbxObjName.SelectedIndex = 0;
            }
            RefreshMDataType();
        }

        /// <summary>
        /// 检查设备起始地址
        /// </summary>
        /// <returns></returns>
        private bool CheckDevOffInt()
        {
            // The range check runs only when both bounds are present. ValueMax defaults to "" when
            // the XML has none, and then any address is accepted.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // PrtolNode.SysConvert converts the text from the object's radix (ViewPower), and
                // the result is then parsed as a decimal Int64.
                long addr = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));


                if (OrderPrtol.ShowValueMin <= addr && addr <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range address is replaced by the object's StartValue before
                    // returning false, so after a failed check the box shows the start value.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }

        /// <summary>
        /// 检查设备输入是否越界
        /// </summary>
        /// <param name="strinput"></param>
        /// <returns></returns>
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text has any character outside the digits of the
            // object's radix, and the PreviewTextInput handler then blocks the keystroke. Radix 8
            // rejects "8" and "9", radix 16 accepts a–f in either case, and any other radix falls
            // back to decimal digits.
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
                default:
                    break;
            }

            return re.IsMatch(strinput);

        }

        /// <summary>
        ///地址应用刷新
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Loads the address rules for the selected object from its child element in the
            // protocol XML, rechecks the current address and rebuilds the decimal-part combo. The
            // DB family is looked up under the element name "DB0".
            string ObjType = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                // The block-number box appears only for DB objects; it shares the start-address
                // input filter and the lost-focus check.
                tbxDBOffset.Visibility = Visibility.Visible;
                ObjType = "DB0";//当前对象类型
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;


            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xnl = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                foreach (XmlNode objype in xnl)
                {
                    try
                    {
                        // For objects other than DB, the element name is the combo text; a null
                        // selection throws here and the catch skips the element.
                        if (ObjType != "DB0") ObjType = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == objype.Name)
                        {
                            foreach (XmlNode objname in objype)
                            {
                                if (objname.Name == ObjType)
                                {
                                    // The object-level increment and decimal count apply only when
                                    // the format-level increment is "1"; otherwise the format's
                                    // values stay in OrderPrtol.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = objname.Attributes["increment"].Value;
                                        }
                                        catch { OrderPrtol.Increment = "1"; }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = objname.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch { OrderPrtol.MaxDecimalNum = "7"; }

                                    }

                                    try
                                    {
                                        // Defaults when an element is missing: radix 10, start
                                        // value 0, writable, map name equal to the element name,
                                        // minimum 0 and no maximum.
                                        OrderPrtol.ViewPower = objname.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch { OrderPrtol.ViewPower = "10"; }

                                    try
                                    {
                                        OrderPrtol.StartValue = objname.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch { OrderPrtol.StartValue = "0"; }

                                    try
                                    {
                                        OrderPrtol.ReadOnly = objname.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }

                                    try
                                    {
                                        OrderPrtol.MapObjectName = objname.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch { OrderPrtol.MapObjectName = objname.Name; }

                                    try
                                    {
                                        OrderPrtol.ValueMin = objname.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMin = "0"; }

                                    try
                                    {
                                        // The "" default for ValueMax is what turns off the range
                                        // test in CheckDevOffInt.
                                        OrderPrtol.ValueMax = objname.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMax = ""; }

                                    // If no child element matches, none of the reads above run and
                                    // OrderPrtol keeps the values from the previous object.
                                    break;
                                }
                            }

                            // Rechecks the current address against the new limits. The result is
                            // not used here, but an out-of-range address is reset to the start
                            // value.
                            CheckDevOffInt();

                            // Only an increment of exactly "0.1" enables the decimal combo.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                // Adds 0 through MaxDecimalNum inclusive; with the default of 7
                                // that is eight items, 0 to 7.
                                for (int i = Convert.ToInt32(OrderPrtol.MaxDecimalNum), j = 0; i >= j; j++)
                                {
                                    cmbxDevOffDeci.Items.Add(j);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                // Any other increment clears and disables the decimal combo, and
                                // GetShowObjName uses its IsEnabled to decide whether to append a
                                // decimal part.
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

        #region 数据格式、数据对象名称、起始地址

        /// <summary>
        /// 数据格式填充和刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Objects and types are refreshed first, then the area prefix shown before the
                // manual address is set: M for Bit, D otherwise, matching the ABoxObj that
                // BtnOK_Click assigns.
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
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }

        /// <summary>
        /// 数据对象填充和刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Also runs when the object list is cleared and loses its selection;
                // DevStartAddreRefresh handles the null selection itself.
                DevStartAddreRefresh();
            }
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }

        /// <summary>
        /// 起始地址越界检测与限定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled to true rejects the typed characters. Only each new piece of
                // typed text is filtered, and the range of the whole value is checked on lost
                // focus.
                e.Handled = CheckDevOffInput(e.Text); //function 返回 关键 true 不许输入 false 允许输入 
            }
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);

            }
        }

        /// <summary>
        /// 起始地址越界检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // An out-of-range value is only reset to the start value here, with no message.
                // StartAddreCheck runs the same test again on confirm and raises an error if it
                // fails.
                CheckDevOffInt();
            }
            catch (Exception ea)
            {
                MsgHint.Show(ea.Message);
            }
        }

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// 多注册保持类型长度设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // string enables the length box with a starting length of 1, and every other type
                // clears and disables it. When the list is cleared and nothing is selected, the
                // null reference is absorbed by the empty catch.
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

        #region 检查

        /// <summary>
        /// 检查指令名称
        /// </summary>
        private void OrdNameCheck()
        {
            // Name rules, in order: not empty, only characters that IsChineseName03 accepts, at
            // most 20 bytes by GetByteLength. Unless an edited topic keeps its name on its own
            // device, it must also not be purely numeric and not already used by a topic in the
            // selected device's MonitorTopicGroup.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));

                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    else
                    {
                        // An unchanged name on the topic's own device returns before the duplicate
                        // search, so editing a topic without renaming it does not collide with its
                        // own entry.
                        if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;

                        // An empty result from GetDelIndexName is taken to mean the name is purely
                        // numeric, and it is rejected.
                        if (string.IsNullOrEmpty(CommandBatchAdd.GetDelIndexName(tbxOrdName.Text)))
                            throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                        //指令主题名不允许重合
                        foreach (ComTopic com in ComDevObj.MonitorTopicGroup)
                        {
                            // Uniqueness is checked only within the selected device, so the same
                            // name may exist under another device.
                            if (tbxOrdName.Text == com.CmdName)
                                throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                        }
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
        /// 检查Plc起始地址
        /// </summary>
        /// <returns></returns>
        private void StartAddreCheck()
        {
            // Turns the boolean range check into an exception on the confirm path; CheckDevOffInt
            // may reset the address box before this throws.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));

        }

        /// <summary>
        /// 获取下发对象个数
        /// </summary>
        private int GetPLCObjNum()
        {
            //判断数据格式与Mqtt类型组合的合法性

            if (cmbxMqttType.SelectedIndex >= 0)
            {
                // Counts how many protocol objects of the chosen format the value spans: bool
                // gives 1, Int32 or float on Word gives 2, and double or date on Word gives 4. A
                // type and format pair not listed falls through to the final exception.
                string value = cmbxMqttType.SelectedValue.ToString();

                if (value == "bool" || value == "INT8U" || value == "INT8S")
                {
                    return 1;
                }

                if (value == "INT16U" || value == "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    return 1;
                }

                if (value == "INT32U" || value == "Int32" || value == "float")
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

                if (value == "date" || value == "double")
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

                if (value == "string")
                {
                    // The string length comes from the length box and is also the object count;
                    // values outside 1 to 100 are rejected.
                    int sl = Convert.ToInt32(nbxMTypeLen.Number);
                    if (sl < 1 || sl > 100) throw new Exception("string取值长度为1-100，请重新填写！");
                    return sl;
                }
            }

            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        /// <summary>
        /// 检查下发对象个数
        /// </summary>
        private void PLCObjNumCheck()
        {
            //下发指令包长度≥协议允许
            int objnum = GetPLCObjNum();
            // With the default limit of 99999 this passes for every count GetPLCObjNum can return;
            // only a maxNumOneCmd or maxnum2 value from the protocol lowers the limit.
            if (objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Convert.ToUInt32 throws on an empty or non-decimal block number, so a visible DB
                // box must hold an unsigned decimal number to pass.
                uint addr = Convert.ToUInt32(tbxDBOffset.Text);
            }
             
        }

        /// <summary>
        /// 备注检查
        /// </summary>
        private void OrderNoteCheck()
        {
            // Runs only while the note box is visible. A single "-" is accepted as it is; any
            // other note must pass IsXMLDocStr and be at most 20 bytes.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// 西门子检查
        /// </summary>
        private void SiemensCheck()
        {
            //判断当前通信设备协议
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                // Applies only when the device's protocol file name contains the marker tested
                // above, in any case. The type compared is the converted name from GetMqttObjType,
                // mapped back to the combo's name.
                string mqtttype = ConvertPeltaroTypeToTianYI(GetMqttObjType());

                //判断西门子对象长度是否一致
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    // Word needs a type name containing INT16U or enum, and DWord one containing
                    // INT32U, Int32 or float; all other formats pass.
                    if (!mqtttype.Contains("INT16U") && !mqtttype.Contains("enum"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }

                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqtttype.Contains("INT32U") && !mqtttype.Contains("Int32") && !mqtttype.Contains("float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        #endregion

        #region 参数整理

        /// <summary>
        /// 解析偏移地址
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            //起始地址字符串
            string devoff = tbxDevOffInt.Text;//编辑框输入值
            // The address text is converted from the object's radix with SysConvert and then
            // parsed as decimal, so the arithmetic below works on plain numbers.
            string hexAddr = PrtolNode.SysConvert(devoff, OrderPrtol.ViewPower);//非输入值当前进制转16进制
            // With a non-zero StartValue the offset is taken relative to it and then shifted by
            // ValueMin. If the input converts to 5 and the start value to 1, with ValueMin 0, the
            // result is 5 − 1 + 0 = 4; no decimal part is appended in this branch.
            if (OrderPrtol.StartValue != "0")//如果起始地址不为0
            {
                string startaddr = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);//非起始值当前进制转16进制
                long endaddr = Convert.ToInt64(hexAddr) - Convert.ToInt64(startaddr);//当前地址为输入值相同进制 - 起始地址相同进制
                return (endaddr + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();//多数是0
            }
            else
            {
                //注意映射值加偏移值后，当前进制的转换 考虑单体取值128
                string outaddr = (Convert.ToInt64(hexAddr) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();//输入地址+偏移地址
                // With start value 0 the offset is the input plus ValueMin, e.g. 100 + 0 = 100.
                // With increment 0.1 and decimal 3 selected, it becomes "100.3".
                if (OrderPrtol.Increment == "0.1") return outaddr + "." + cmbxDevOffDeci.Text;//小数处理
                else return outaddr;
            }
        }

        /// <summary>
        /// 获取Mqtt对象数目
        /// </summary>
        /// <returns></returns>
        private string GetMqttCount()
        {
            // Each command carries one value, so the count is fixed at 1; BtnOK_Click stores the
            // same "1" in MqttNum.
            return "1";//一行就是一个数据
        }

        /// <summary>
        /// 转换天翼类型到信捷数据类型
        /// </summary>
        /// <param name="tianyitype"></param>
        /// <returns></returns>
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            // Inverse of ConvertPeltaroTypeToTianYI: maps combo names to stored type names and
            // accepts either spelling, e.g. "enum" gives "INT16S" and "date" gives "INT64S". Empty
            // or unknown input gives "".
            if (string.IsNullOrEmpty(tianyitype)) return "";

            if (tianyitype == "Int32" || tianyitype == "INT32S")
            {
                return "INT32S";
            }

            if (tianyitype == "enum" || tianyitype == "INT16S")
            {
                return "INT16S";
            }

            if (tianyitype == "float" || tianyitype == "Float")
            {
                return "Float";
            }

            if (tianyitype == "double" || tianyitype == "Double")
            {
                return "Double";
            }

            if (tianyitype == "bool" || tianyitype == "BOOL")
            {
                return "BOOL";
            }

            if (tianyitype == "string" || tianyitype.Contains("string["))
            {
                // "string" becomes "Char" and "string[8]" becomes "Char[8]"; GetMqttObjType adds
                // the length to the plain form.
                return tianyitype.Replace("string","Char"); 
            }

            if (tianyitype == "Char[]" || tianyitype.Contains("Char["))
            {
                return tianyitype;
            }

            if (tianyitype == "date" || tianyitype == "INT64S")
            {
                return "INT64S";
            }

            return "";
        }

        /// <summary>
        /// 获取Mqtt类型
        /// </summary>
        /// <returns></returns>
        private string GetMqttObjType()
        {
            string type = ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());
            // For strings the length box sets the array size, e.g. length 8 gives "Char[8]"; any
            // other type is returned as converted.
            if (type.Contains("Char")) return "Char[" + nbxMTypeLen.Number.ToString() + "]";
            else return type;
        }

        /// <summary>
        /// 解析Abox偏移 注意char类型 数组时要加上长度
        /// </summary>
        private string AboxObjOffParse()
        {
            try
            {
                // Auto-allocates the gateway start address, in M for Bit formats and in D
                // otherwise. Addresses up to 9 are kept free, so with no topic ending above 9 the
                // result is "10". Otherwise the topic goes right after the highest end address,
                // and if that would pass ABoxMaxAddr, the sorted existing topics are searched for
                // a large enough gap.
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                // New topic: every existing topic in the area counts as occupied.
                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        // max stays 0 when no topic in the area ends above 0, which leads to the
                        // reserved start "10".
                        int max = 0;

                        #region bit方式
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic topic in topiclist)
                            {
                                //查找当前最大结束地址
                                if (topic.ABoxObj == "M" && topic.ABoxEndAdder > max)
                                {
                                    max = topic.ABoxEndAdder;
                                }
                            }

                            //当前最大结束地址 大于 预留的地址  往后排
                            if (max > 9)
                            {
                                // A probe with the new values is placed right after the highest
                                // end, e.g. highest end 30 gives candidate start 31. Its
                                // ABoxEndAdder, read after offset, format, type and count are set,
                                // tells whether it still fits within ABoxMaxAddr.
                                ComTopic top = new ComTopic();
                                top.ABoxObj = "M";
                                top.ObjFormat = "Bit";
                                top.MqttType = GetMqttObjType();
                                top.MqttNum = GetMqttCount();
                                top.ABoxOffset = (max + 1).ToString();
                                if (top.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    // The gap search uses copies of the area's topics plus a
                                    // marker topic at offset 9, so gaps are measured from the
                                    // reserved block onward. The copies carry area, format,
                                    // offset, type and count.
                                    List<ComTopic> topicSort = new List<ComTopic>();
                                    ComTopic topmax = new ComTopic();
                                    topmax.ABoxObj = "M";
                                    topmax.ObjFormat = "Bit";
                                    topmax.ABoxOffset = "9";
                                    topmax.MqttType = "bool";
                                    topmax.MqttNum = "1";
                                    topicSort.Add(topmax);
                                    foreach (ComTopic topic in topiclist)
                                    {
                                        if (topic.ABoxObj == "M")
                                        {
                                            ComTopic top2 = new ComTopic();
                                            top2.ABoxObj = topic.ABoxObj;
                                            top2.ObjFormat = topic.ObjFormat;
                                            top2.ABoxOffset = topic.ABoxOffset;
                                            top2.MqttType = topic.MqttType;
                                            top2.MqttNum = topic.MqttNum;
                                            topicSort.Add(top2);
                                        }
                                    }

                                    // Sorting uses ComTopic's own comparison. The loop returns the
                                    // address after the first entry whose following gap exceeds
                                    // the size needed; the gap is the next start minus this end.
                                    // Ends at 20 and a next start of 26 give a gap of 6, so a
                                    // topic needing 2 gets 21.
                                    topicSort.Sort();
                                    for (int i = 0; i < topicSort.Count - 1; i++)
                                    {
                                        int diff = topicSort[i + 1].ABoxStartAdder - topicSort[i].ABoxEndAdder;
                                        if (diff > top.NumABox)
                                        {
                                            return (topicSort[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }

                                    // No examined gap is large enough, so the area is reported as
                                    // full.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else return (max + 1).ToString();
                            }
                            else
                            {
                                // The highest end is 9 or below, so the topic gets the first
                                // address after the reserved block.
                                return "10";
                            }

                        }
                        #endregion

                        #region 对象方式
                        else
                        {
                            // Same allocation for the D area, with a Word/enum marker at offset 9
                            // instead of a Bit/bool one.
                            foreach (ComTopic topic in topiclist)
                            {
                                if (topic.ABoxObj == "D" && topic.ABoxEndAdder > max)
                                {
                                    max = topic.ABoxEndAdder;
                                }
                            }

                            //当前最大结束地址 大于 预留的地址  往后排
                            if (max > 9)
                            {
                                // The probe takes the selected format, so a topic's size in the D
                                // area depends on both its format and its type.
                                ComTopic top = new ComTopic();
                                top.ABoxObj = "D";
                                top.ObjFormat = cmbxObjFormat.Text;
                                top.MqttType = GetMqttObjType();
                                top.MqttNum = GetMqttCount();
                                top.ABoxOffset = (max + 1).ToString();
                                if (top.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> topicSort = new List<ComTopic>();
                                    ComTopic topmax = new ComTopic();
                                    topmax.ABoxObj = "D";
                                    topmax.ObjFormat = "Word";
                                    topmax.ABoxOffset = "9";
                                    topmax.MqttType = "enum";
                                    topmax.MqttNum = "1";
                                    topicSort.Add(topmax);
                                    foreach (ComTopic topic in topiclist)
                                    {
                                        if (topic.ABoxObj == "D")
                                        {
                                            ComTopic top2 = new ComTopic();
                                            top2.ABoxObj = topic.ABoxObj;
                                            top2.ObjFormat = topic.ObjFormat;
                                            top2.ABoxOffset = topic.ABoxOffset;
                                            top2.MqttType = topic.MqttType;
                                            top2.MqttNum = topic.MqttNum;
                                            topicSort.Add(top2);
                                        }
                                    }

                                    topicSort.Sort();
                                    for (int i = 0; i < topicSort.Count - 1; i++)
                                    {
                                        int diff = topicSort[i + 1].ABoxStartAdder - topicSort[i].ABoxEndAdder;
                                        if (diff > top.NumABox)
                                        {
                                            return (topicSort[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else return (max + 1).ToString();
                            }
                            else
                            {
                                return "10";
                            }

                        }
                        #endregion
                    }
                    else
                    {
                        // No topics at all, so allocation starts at 10.
                        return "10";
                    }
                }
                else
                {
                    // Existing topic: a probe with the new format, type and count is compared with
                    // the saved topic.
                    ComTopic topic2 = new ComTopic();
                    topic2.ObjFormat = cmbxObjFormat.Text;
                    topic2.MqttType = GetMqttObjType();
                    topic2.MqttNum = GetMqttCount();

                    // If the new value needs no more gateway objects than before and the format is
                    // unchanged, it fits in its old slot and keeps its offset.
                    if (topic2.NumABox <= ComTopicObj.NumABox && topic2.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;////不修改Abox偏移值
                    }
                    else//修改了Abox偏移值
                    {
                        // Otherwise the topic is reallocated; a list with at most one topic gives
                        // the reserved start 10.
                        if (topiclist.Count > 1)
                        {
                            int max = 0;

                            #region bit方式
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (ComTopic topic in topiclist)
                                {
                                    //查找当前最大结束地址
                                    if (topic.ABoxObj == "M" && topic.ABoxEndAdder > max && topic != ComTopicObj)
                                    {
                                        // The edited topic is skipped both by reference and by end
                                        // address, so its old slot does not push the new address
                                        // upward; while it is in M any other topic ending at the
                                        // same address is skipped too.
                                        if (ComTopicObj.ABoxObj != "M" || topic.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            max = topic.ABoxEndAdder;
                                        }
                                    }
                                }

                                //当前最大结束地址 大于 预留的地址  往后排
                                if (max > 9)
                                {
                                    // Same placement and overflow search as for a new topic,
                                    // except that the edited topic is left out of the copies, so
                                    // its old slot counts as free.
                                    topic2.ABoxObj = "M";
                                    topic2.ObjFormat = "Bit";
                                    topic2.MqttType = GetMqttObjType();
                                    topic2.MqttNum = GetMqttCount();
                                    topic2.ABoxOffset = (max + 1).ToString();
                                    if (topic2.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> topicSort = new List<ComTopic>();
                                        ComTopic topmax = new ComTopic();
                                        topmax.ABoxObj = "M";
                                        topmax.ObjFormat = "Bit";
                                        topmax.ABoxOffset = "9";
                                        topmax.MqttType = "bool";
                                        topmax.MqttNum = "1";
                                        topicSort.Add(topmax);

                                        foreach (ComTopic topic in topiclist)
                                        {
                                            if (topic.ABoxObj == "M" && ComTopicObj!=topic)
                                            {
                                                ComTopic top = new ComTopic();
                                                top.ABoxObj = topic.ABoxObj;
                                                top.ObjFormat = topic.ObjFormat;
                                                top.ABoxOffset = topic.ABoxOffset;
                                                top.MqttType = topic.MqttType;
                                                top.MqttNum = topic.MqttNum;
                                                topicSort.Add(top);
                                            }
                                        }

                                        topicSort.Sort();
                                        for (int i = 0; i < topicSort.Count - 1; i++)
                                        {
                                            int diff = topicSort[i + 1].ABoxStartAdder - topicSort[i].ABoxEndAdder;
                                            if (diff > topic2.NumABox)
                                            {
                                                return (topicSort[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }

                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else return (max + 1).ToString();
                                }
                                else
                                {
                                    return "10";
                                }

                            }
                            #endregion
                            #region 对象方式
                            else
                            {
                                // In the D area the maximum skips every topic whose end equals the
                                // edited topic's end address while that topic is in D.
                                foreach (ComTopic topic in topiclist)
                                {
                                    //查找当前最大结束地址
                                    if (topic.ABoxObj == "D" && topic.ABoxEndAdder > max)
                                    {
                                        if (ComTopicObj.ABoxObj != "D" || topic.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            max = topic.ABoxEndAdder;
                                        }
                                    }
                                }

                                //当前最大结束地址 大于 预留的地址  往后排
                                if (max > 9)
                                {
                                    topic2.ABoxObj = "D";
                                    topic2.ObjFormat = cmbxObjFormat.Text;
                                    topic2.MqttType = GetMqttObjType();
                                    topic2.MqttNum = GetMqttCount();
                                    topic2.ABoxOffset = (max + 1).ToString();
                                    if (topic2.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> topicSort = new List<ComTopic>();
                                        ComTopic topmax = new ComTopic();
                                        topmax.ABoxObj = "D";
                                        topmax.ObjFormat = "Word";
                                        topmax.ABoxOffset = "9";
                                        topmax.MqttType = "enum";
                                        topmax.MqttNum = "1";
                                        topicSort.Add(topmax);

                                        foreach (ComTopic topic in topiclist)
                                        {
                                            // The edited topic is kept out of the gap search by
                                            // reference.
                                            if (topic.ABoxObj == "D" && ComTopicObj != topic)
                                            {
                                                ComTopic top = new ComTopic();
                                                top.ABoxObj = topic.ABoxObj;
                                                top.ObjFormat = topic.ObjFormat;
                                                top.ABoxOffset = topic.ABoxOffset;
                                                top.MqttType = topic.MqttType;
                                                top.MqttNum = topic.MqttNum;
                                                topicSort.Add(top);
                                            }
                                        }

                                        topicSort.Sort();
                                        for (int i = 0; i < topicSort.Count - 1; i++)
                                        {
                                            int diff = topicSort[i + 1].ABoxStartAdder - topicSort[i].ABoxEndAdder;
                                            if (diff > topic2.NumABox)
                                            {
                                                return (topicSort[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }

                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else return (max + 1).ToString();
                                }
                                else
                                {
                                    return "10";
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            // At most one topic in the list, so allocation starts at 10.
                            return "10";
                        }
                    }
                }
            }
            catch (Exception ea)
            {
                // Every failure, including a full area, is rethrown with a prefixed message, which
                // BtnOK_Click's first catch shows.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ea.Message);
            }
        }


        /// <summary>
        /// 解析手动输入Abox偏移 注意char类型数组时要加上大小 
        /// </summary>
        /// <param name="objaddr"></param>
        /// <returns></returns>
        private string AboxObjOffParse(long objaddr)
        {
            //检验输入合法范围0-99999：M 和D都是
            if (objaddr < 0 || objaddr > 99999)
            {
                // A typed address must lie within 0 to 99999 for both areas, and is then rejected
                // if the range it would occupy overlaps any topic in the same area.
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }

            //判断合法后

            try
            {
                // The list holds every monitored topic; only those in the area matching the format
                // (M for Bit, D otherwise) are compared.
                List<ComTopic> topiclist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    if (topiclist.Count > 0)
                    {
                        #region bit方式
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The probe's start and end come from ComTopic's address properties
                            // once offset, format, type and count are set, so a value spanning
                            // several objects is checked over its whole range.
                            ComTopic tmp = new ComTopic();
                            tmp.ObjFormat = cmbxObjFormat.Text;
                            tmp.MqttType = GetMqttObjType();
                            tmp.MqttNum = GetMqttCount();
                            tmp.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic topic in topiclist)
                            {
                                if (topic.ABoxObj == "M")
                                {
                                    // Together the four tests catch any overlap of the two
                                    // inclusive ranges. An existing 10–12 and a new 12–13 fail the
                                    // first test because 12 lies in 10–12, and a new 5–20
                                    // enclosing it fails the third.
                                    if (topic.ABoxStartAdder <= tmp.ABoxStartAdder && tmp.ABoxStartAdder <= topic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (topic.ABoxStartAdder <= tmp.ABoxEndAdder && tmp.ABoxEndAdder <= topic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tmp.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= tmp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tmp.ABoxStartAdder <= topic.ABoxEndAdder && topic.ABoxEndAdder <= tmp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // No overlap, so the typed address is used as it is.
                            return objaddr.ToString();
                        }
                        #endregion
                        #region 对象方式
                        else
                        {
                            ComTopic tmp = new ComTopic();
                            tmp.ObjFormat = cmbxObjFormat.Text;
                            tmp.MqttType = GetMqttObjType();
                            tmp.MqttNum = GetMqttCount();
                            tmp.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic topic in topiclist)
                            {
                                if (topic.ABoxObj == "D")
                                {
                                    if (topic.ABoxStartAdder <= tmp.ABoxStartAdder && tmp.ABoxStartAdder <= topic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (topic.ABoxStartAdder <= tmp.ABoxEndAdder && tmp.ABoxEndAdder <= topic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tmp.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= tmp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tmp.ABoxStartAdder <= topic.ABoxEndAdder && topic.ABoxEndAdder <= tmp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        #endregion
                    }
                    else return objaddr.ToString();///只要在地址范围内就行
                }
                else
                {
                    #region bit方式
                    // Editing: topics ending where the edited topic ends are skipped, which keeps
                    // the topic from clashing with its own old slot.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic tmp = new ComTopic();
                        tmp.ObjFormat = cmbxObjFormat.Text;
                        tmp.MqttType = GetMqttObjType();
                        tmp.MqttNum = GetMqttCount();
                        tmp.ABoxOffset = objaddr.ToString();

                        foreach (ComTopic topic in topiclist)
                        {
                            if (topic.ABoxObj == "M" && ComTopicObj != topic)
                            {
                                if (topic.ABoxStartAdder <= tmp.ABoxStartAdder && tmp.ABoxStartAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (topic.ABoxStartAdder <= tmp.ABoxEndAdder && tmp.ABoxEndAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tmp.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= tmp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tmp.ABoxStartAdder <= topic.ABoxEndAdder && topic.ABoxEndAdder <= tmp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    #endregion
                    #region 对象方式
                    else
                    {
                        ComTopic tmp = new ComTopic();
                        tmp.ObjFormat = cmbxObjFormat.Text;
                        tmp.MqttType = GetMqttObjType();
                        tmp.MqttNum = GetMqttCount();
                        tmp.ABoxOffset = objaddr.ToString();

                        foreach (ComTopic topic in topiclist)
                        {
                            if (topic.ABoxObj == "D" && ComTopicObj != topic)
                            {
                                if (topic.ABoxStartAdder <= tmp.ABoxStartAdder && tmp.ABoxStartAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (topic.ABoxStartAdder <= tmp.ABoxEndAdder && tmp.ABoxEndAdder <= topic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tmp.ABoxStartAdder <= topic.ABoxStartAdder && topic.ABoxStartAdder <= tmp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tmp.ABoxStartAdder <= topic.ABoxEndAdder && topic.ABoxEndAdder <= tmp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    #endregion
                }
            }
            catch (Exception ea)
            {
                // Range and overlap errors reach the caller's format-error message with the
                // processing-error prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ea.Message);
            }
        }

        #region 获取对象名与显示对象名

        /// <summary>
        /// 获取对象名
        /// </summary>
        /// <returns></returns>
        private string GetPlcObjName()
        {
            // Gives the protocol-side object name. For a DB map name the block number is appended,
            // e.g. block "5" gives "DB5"; otherwise it is the map name from the XML, which
            // defaults to the element name.
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }

        /// <summary>
        /// 获取显示的对象名与地址
        /// </summary>
        /// <returns></returns>
        private string GetShowObjName()
        {
            string objname;
            // Builds the display form object-address: "D-100", "DB5-20", or "M-10.3" when the
            // decimal combo is enabled. Without a decimal part the address is upper-cased, so a
            // hex input shows as "1A".
            if (cmbxObjName.Text.Contains("DB")) objname = "DB" + tbxDBOffset.Text;
            else objname = cmbxObjName.Text;

            if (cmbxDevOffDeci.IsEnabled) return objname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return objname + "-" + tbxDevOffInt.Text.ToUpper();

        }

        #endregion

        #endregion

        #region 点击方法（取消、确认）

        /// <summary>
        /// 取消按钮方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// 确认按钮方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation and address computation come first and stop with one message on any
            // failure; ComTopicObj is first modified only after all of them pass.
            string offsetObjValue, aboxvalue;

            #region 数据处理
            try
            {
                //检查
                OrdNameCheck();
                StartAddreCheck();
                PLCObjNumCheck();
                OrderNoteCheck();
                SiemensCheck();

                //解析
                offsetObjValue = ParseOffAddr();

                // The global mode flag chooses between automatic allocation and the number typed
                // in nbxAboxOff; both return the offset as text.
                if (LoadParam.Init.IsAutoAllot)
                    aboxvalue = AboxObjOffParse();
                else aboxvalue = AboxObjOffParse(nbxAboxOff.Number);

            }
            catch (Exception ea)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ea.Message);
                return;
            }
            #endregion

            try
            {
                // Only a new topic gets a fresh command ID; an edited topic keeps its ID.
                if (ComTopicObj.Parent == null)//pc测试添加指令
                {
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }

                ComTopicObj.ABoxOffset =aboxvalue;
                ComTopicObj.CmdName = tbxOrdName.Text;

                // The protocol object's ReadOnly value sets the command type: "TRUE" in any case
                // gives RO, and anything else gives RW.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") 
                    ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";

                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = offsetObjValue;
                ComTopicObj.ShowObj = GetShowObjName();

                // The area follows the format in the same way as the label set in
                // CmbxDataFormat_SelectionChanged: Bit formats go to M, all others to D.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";


                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.MqttNum = "1";

                // Every command saved here gets the same fixed publish mode.
                ComTopicObj.PublishMode = "Efficient";//设置主动上报方式 默认高效
                ComTopicObj.Note = tbxNote.Text;

                //移除旧指令
                if (ComTopicObj.Parent == null)
                {
                    // A new topic is taken out of TianYiIotTopic and an existing one out of its
                    // old device's group, so it is not listed twice once MonitTopicAdd puts it
                    // under the selected device.
                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);//协议监控
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);//协议监控
                }

                // These snapshots are taken after the removal: all monitored topics, plus a copy
                // of TianYiIotTopic that IsUpinstruct receives instead of the live list.
                List<ComTopic> listAllCom = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();//已有
                List<ComTopic> listAll = AboxInfo.Init.TopicParam.TianYiIotTopic;//新有
                List<ComTopic> listDev = new List<ComTopic>();
                foreach (ComTopic c in listAll)
                {
                    listDev.Add(c);
                }

                // Called with the topic already rewritten but before it is added to the selected
                // device.
                TianYiInstructRefresh.IsUpinstruct(ComDevObj, listDev, listAllCom, ComTopicObj); //处理指令监控生效

                //添加新指令
                ComDevObj.MonitTopicAdd(ComTopicObj);//添加到通信设备（默认更新）

                // IsEdit is set just before closing, so the caller sees true only after the add
                // has returned without an exception.
                IsEdit = true;
                Close();
            }
            catch (Exception ea)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ea.Message);

            }
        }

        #endregion




    }
}
