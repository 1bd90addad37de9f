/*
 * Lets the user create or edit one event-report topic and, when they confirm, writes the result
 * into the shared topic configuration. On load, InitShow fills the form from the topic. Choosing a
 * device, a data format or an object name refills the lists below it, from the device's protocol
 * XML, through a chain of SelectionChanged handlers; the protocol limits end up in OrderPrtol.
 * BtnOK_Click runs the validation methods in a fixed order, converts the start address, and picks
 * a local Abox address, either automatically or by checking a typed one against every other topic
 * for overlap. It then copies the form into ComTopicObj, takes the topic out of its old list and
 * adds it to the selected device.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using static BoxV2_02_Aiot.Business.LoadParam;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using System.Linq;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S20EventReportTopicConditionSet.xaml 的交互逻辑
    /// </summary>
    public partial class S20EventReportTopicConditionSet : Window
    {
        /// <summary>
        /// Set to true only after BtnOK_Click has stored the topic, just before the window closes,
        /// so the caller can tell a confirmed edit from a cancel or a close.
        /// </summary>
        public bool IsEdit = false;       
        /// <summary>
        /// Both the data source and the write target of the form. Parent == null marks a topic that
        /// is not yet attached to a device; every "new versus edit" branch below tests that.
        /// </summary>
        private ComTopic ComTopicObj;

        /// <summary>
        /// Protocol description of the selected device, replaced on every device change.
        /// DataObjNameRefresh and DevStartAddreRefresh read its /Info/DataFormat children to list
        /// the object names and to find their address limits.
        /// </summary>
        private XmlDocument XmlProtocolObj=new XmlDocument();
        /// <summary>
        /// Limits of the current protocol selection, such as increment, number base, start value,
        /// value range, read-only flag and per-command maximum. They are filled step by step as
        /// format and object name change, then read by the checks and by the address conversion in
        /// BtnOK_Click.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();

        /// <summary>
        /// All devices from the shared topic parameters, in combo-box order;
        /// cmbxDevNmae_SelectionChanged finds the chosen device here by name.
        /// </summary>
        private List<ComDevice> DeviceList;
        /// <summary>
        /// Device matched from cmbxDevNmae. It supplies the protocol file, the duplicate-name scope
        /// in OrdNameCheck and the device that receives the topic on save.
        /// </summary>
        private ComDevice ComDevObj;
        /// <summary>
        /// Increment read at the data-format level. DevStartAddreRefresh takes the per-object
        /// increment and decimal count only while this is "1", so a non-1 format-level value is
        /// never replaced by an object-level one.
        /// </summary>
        private string DataFormatIncrement="";

        /// <summary>
        /// Only stores the topic. All filling of controls waits for Window_Loaded, so errors there
        /// are shown through MsgHint rather than thrown out of the constructor.
        /// </summary>
        public S20EventReportTopicConditionSet(ComTopic comtopicobj)
        {
            InitializeComponent();
            ComTopicObj = comtopicobj;
        }

        /// <summary>
        /// 初始化画面数据显示
        /// </summary>
        private void InitShow()
        {
            // The auto-allocation choice is the global Init.IsAutoAllot, not a per-topic value.
            // The manual Abox address row is hidden while it is on, and BtnOK_Click reads the same
            // flag to choose between the two AboxObjOffParse overloads.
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
             

            tbxServeType.Text = "事件上报";
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier; 
            tbxOrdName.Text = ComTopicObj.CmdName;

            // Device names are added in list order, so a combo index matches a DeviceList index.
            // Each add does not fire SelectionChanged; the explicit selection below does.
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice dev in DeviceList)
            {
                cmbxDevNmae.Items.Add(dev.DeviceName);
            }
            // A topic without a parent is new. Only the device, format and data type get defaults;
            // object name and offset come from the refresh chain that the device selection sets
            // off.
            if (ComTopicObj.Parent == null)
            {               
                // Selecting index 0 fires cmbxDevNmae_SelectionChanged. That loads the protocol
                // and selects "Bit", which fires CmbxDataFormat_SelectionChanged, which fills the
                // object names and data types. The type selection below has to come after this,
                // because RefreshMDataType clears the type list.
                cmbxDevNmae.SelectedIndex = 0;
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    // Any stored type other than bool switches the format to index 1 ("Word"), so
                    // the refreshed type list contains the stored type before it is selected.
                    if (!ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    // String types carry their length, for example "string[10]" after conversion.
                    // Only the bare "string" item exists in the list, so the length is dropped
                    // here for new topics.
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
                // For an existing topic the controls are set in dependency order: device, then
                // format, then object name, then offset and type. Each earlier change refills the
                // lists that the later values must match.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;
                // An offset such as "100.3" is split at the first dot into integer "100" for the
                // text box and decimal "3" for the decimal combo. Without a dot the whole string
                // goes into the text box.
                if(ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                // A stored "Char[10]" converts to "string[10]". The plain "string" item is
                // selected, and the length "10" is recovered by stripping "Char[" and "]" from the
                // stored type.
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = "string";
                    nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);
                }
            }

            // Setting SelectedIndex fires CmbxTrigger_SelectionChanged, which writes defaults (min
            // 0, max 99999999999, period 5). The stored values loaded below then overwrite them.
            // An unknown mode leaves the index at -1, and both following branches fall into their
            // disabling else parts.
            if (ComTopicObj.Triggermode == "ValueChange") cmbxTrigger.SelectedIndex = 0;
            else if (ComTopicObj.Triggermode == "Condition") cmbxTrigger.SelectedIndex = 1;
            else if(ComTopicObj.Triggermode == "FixTime") cmbxTrigger.SelectedIndex = 2;

            if (cmbxTrigger.SelectedIndex == 1)
            {
                cmbxValueTrigger.IsEnabled = true;
                nbxMinValue.IsEnabled = true;
                nbxMaxValue.IsEnabled = true;
                // SizeRelation is stored one-based: "1" selects the first condition item and "5"
                // the fifth. BtnOK_Click writes SelectedIndex + 1, so the two mappings invert each
                // other.
                cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComTopicObj.SizeRelation) - 1;
                nbxMinValue.Number = Convert.ToDouble(ComTopicObj.Minvalue);
                nbxMaxValue.Number = Convert.ToDouble(ComTopicObj.Maxvalue);
            }
            else
            {
                cmbxValueTrigger.IsEnabled = false;
                nbxMinValue.IsEnabled = false;
                nbxMaxValue.IsEnabled = false;
                cmbxValueTrigger.SelectedValue = null; 
                nbxMinValue.Text = "";
                nbxMaxValue.Text = "";              
            }

            // Any trigger except the first (value change) uses a publish period. A stored
            // Intervaltime that Convert.ToInt64 cannot parse throws here, and Window_Loaded then
            // shows the message and skips the remaining setup.
            if (cmbxTrigger.SelectedIndex > 0)
            {
                nbxPubTime.IsEnabled = true;
                nbxPubTime.Number = Convert.ToInt64(ComTopicObj.Intervaltime);
            }
            else
            {
                nbxPubTime.Text = "";
                nbxPubTime.IsEnabled = false;
               
            }
            tbxNote.Text = ComTopicObj.Note;
        }

        /// <summary>
        /// Maps a stored device type to the name shown in the type list; the stored name or the
        /// shown name itself are both accepted. Examples: "INT32S" gives "Int32", "INT16S" gives
        /// "enum", "INT64S" gives "date". Null, empty or unknown input gives "", which matches no
        /// list item.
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
                // Keeps the bracketed length and swaps only the prefix, so "Char[10]" becomes
                // "string[10]". ConvertTianYITypeToPeltaro reverses it.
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
            else return "";
        }

        //窗口加载时调用函数
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every exception raised while InitShow runs is caught and shown as a message. The
            // window stays open with whatever controls were filled before the failing step.
            try
            {
                InitShow();//显示数据
            }
            catch (Exception ex)
            {
                //显示错误信息
                MsgHint.Show(ex.Message);           
            }
        }

        #region 界面处理相关
        /// <summary>
        /// The action is chosen by the sender's Name, so one handler can serve several title-bar
        /// rectangles. An unmatched name does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle WinIcoTmp = sender as Rectangle;
            switch (WinIcoTmp.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }
        
        //窗口标题移动
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down by the time it runs. The
                // catch drops that case, so a quick click on the title bar is ignored.
                this.DragMove();
            }
            catch
            {
                return;
            }
        }
       
        //激活时修改颜色
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Gives disabled text boxes a grey look and enabled ones a transparent one. When a
                // box is disabled its Text is also cleared, so a disabled field never keeps a
                // value.
                TextBox tbtemp = sender as TextBox;
                if (tbtemp.IsEnabled)
                {
                    tbtemp.Background = System.Windows.Media.Brushes.Transparent;
                    tbtemp.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    tbtemp.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbtemp.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbtemp.Text = "";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 指令添加相关
        /// <summary>
        /// Keeps the global Init.IsAutoAllot in step with the switch. The manual address row is
        /// hidden when automatic allocation is on and shown when it is off.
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

        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is the device name string. A null selection throws here, and the
                // catch reports it.
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;
                foreach (ComDevice devtopic in DeviceList)
                {
                    if (devtopic.DeviceName == devname)
                    {
                        ComDevObj = devtopic;                                              
                        // The protocol XML is loaded once per device change and reused by both
                        // refresh methods until the next device is chosen.
                        XmlProtocolObj = BoxV2_02_Aiot.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }
                if (ComDevObj == null)
                {
                    throw new Exception("通信设备匹配失败！");
                }

                // Every device gets the same two formats. Selecting index 0 fires
                // CmbxDataFormat_SelectionChanged, which rebuilds the object names and data types
                // for "Bit".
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

        //刷新数据类型（根据数据格式）
        private void RefreshMDataType()
        {
            try
            {
                // The type list depends only on the format. "Bit" allows bool alone and locks the
                // combo; any other format offers the six word types.
                cmbxMqttType.Items.Clear();
                // A null SelectedValue throws here, and the empty catch leaves the type list
                // cleared and unselected.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper()== "BIT")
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
                // Selecting the first entry fires cmbxMqttType_SelectionChanged, which enables or
                // clears the string length field.
                cmbxMqttType.SelectedIndex = 0;
            
            }
            catch (Exception )
            {
                
            }
        }
        
        //刷新读取写入数据类型可选内容
        private void DataObjNameRefresh()
        {
            // Rebuilds the object-name list for the selected format from the protocol XML and
            // stores that format's limits in OrderPrtol. The type list is refreshed in every case,
            // even when the protocol or format is missing.
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null&&cmbxObjFormat.SelectedValue!=null)
            {
                // Assumes the protocol has an /Info/DataFormat node. If SelectSingleNode finds
                // none, the foreach throws and the exception goes to the calling handler.
                XmlNode oldAllowObjNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();

                foreach (XmlNode DataFormatNode in oldAllowObjNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == DataFormatNode.Name)
                        {
                            try
                            {
                                // Each missing attribute raises a NullReferenceException when
                                // .Value is read, so the catch blocks act as defaults: increment
                                // "1", decimal digits "7", per-command maximum "99999", scale "2".
                                OrderPrtol.Increment = DataFormatNode.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }

                            // Copied out so DevStartAddreRefresh can tell whether the format level
                            // fixed the increment; it only reads object-level increments when this
                            // is "1".
                            DataFormatIncrement = OrderPrtol.Increment;
                            try
                            {
                                OrderPrtol.MaxDecimalNum = DataFormatNode.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = DataFormatNode.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd="99999";
                               
                            }
                            try
                            {
                                // When a maxnum2 attribute exists it replaces the value just read
                                // from maxNumOneCmd. When it is absent the earlier value stays,
                                // because this catch is empty.
                                OrderPrtol.MaxNumOneCmd = DataFormatNode.Attributes["maxnum2"].Value;
                            }
                            catch
                            {
                                
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = DataFormatNode.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }

                            foreach (XmlNode node1 in DataFormatNode)
                            {
                                // Every child whose name contains "DB" becomes one "DB" entry; the
                                // block number is typed into tbxDBOffset instead. Other child
                                // names are listed as they are.
                                if(node1.Name.Contains("DB"))
                                {
                                    if(!cmbxObjName.Items.Contains("DB"))cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(node1.Name);
                                }                                
                            }
                            break;
                        }                     

                    }
                    catch
                    {
                    }                  
                }

                // Selecting the first name fires CmbxDataObjName_SelectionChanged, which runs
                // DevStartAddreRefresh for that object. An empty list leaves the index at -1.
                cmbxObjName.SelectedIndex=0;
                             
            }
            // Runs last, so the type list always matches the format that was just applied.
            RefreshMDataType();
        }

        //检查起始地址
        private bool CheckDevOffInt()
        {
            // The range check runs only when both protocol bounds are set. ValueMax defaults to ""
            // when the XML has none, and then any offset passes.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                Int64 offset = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= offset && offset <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range offset is replaced with the protocol start value. The caller
                    // only gets false; StartAddreCheck turns that into an error.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }

        //检查起始地址输入内容
        private bool CheckDevOffInput(string strinput)
        {
            // Builds a pattern that matches any character not allowed in the current number base.
            // Base 10 and unknown bases both use [^0-9].
            Regex re = new Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new Regex("[^0-7]"); break;
                case "10":
                    re = new Regex("[^0-9]"); break;
                case "16":
                    re = new Regex("[^A-Fa-f0-9]"); break;
                default: break;
            }

            // True means the typed text contains a forbidden character. The PreviewTextInput
            // handler sets Handled to this, so in base 8 typing "9" matches [^0-7] and is blocked.
            return re.IsMatch(strinput);
        }


        //刷新起始地址可选内容，同时输出最小值和最大值
        private void DevStartAddreRefresh()
        {
            // For the selected object, reads base, start value, read-only flag, mapped name and
            // value range from the protocol into OrderPrtol. It then validates the current offset
            // and sets up the decimal combo.
            string cmbtemp = "";
            //选择的设备类型是DB时，单独处理，增加输入的设备ID
            if (cmbxObjName.SelectedItem!=null&&cmbxObjName.SelectedItem.ToString() == "DB")
            {
                //使能DB编号
                tbxDBOffset.Visibility = Visibility.Visible;
                // The "DB" entry stands for every DB child, and the XML node named "DB0" supplies
                // its limits. The DB number box is shown only in this case.
                cmbtemp = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;

            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode oldAllowObjNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                foreach (XmlNode DataFormatNode in oldAllowObjNode)
                {
                    try
                    {
                        // Once cmbtemp is "DB0" it is kept; otherwise the selected object name is
                        // used. A null selection throws, and the empty catch skips that format
                        // node.
                        if (cmbtemp != "DB0")cmbtemp = cmbxObjName.SelectedItem.ToString();                       

                        if (cmbxObjFormat.SelectedValue.ToString() == DataFormatNode.Name)
                        {
                            foreach (XmlNode node1 in DataFormatNode)
                            {
                                if (node1.Name == cmbtemp)
                                {                                  
                                    // Object-level increment and decimal count apply only when the
                                    // format level left the increment at "1"; otherwise the
                                    // format-level values in OrderPrtol stay.
                                    if (DataFormatIncrement=="1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = node1.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = node1.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }                                    
                                    
                                    try
                                    {
                                        // Missing child elements fall back to base "10", start
                                        // "0", read-only "FALSE", the object's own name as the
                                        // mapped name, and minimum "0".
                                        OrderPrtol.ViewPower = node1.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = node1.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }

                                    try
                                    {
                                        OrderPrtol.ReadOnly = node1.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }

                                    try
                                    {
                                        // The mapped name is what GetPlcObjName stores as ObjName.
                                        // When the XML has no MapObject, the object's own node
                                        // name is used.
                                        OrderPrtol.MapObjectName=node1.SelectSingleNode("MapObject").Attributes["name"].Value;
                                        
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = node1.Name;
                                    }

                                    try
                                    {
                                        OrderPrtol.ValueMin = node1.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }

                                    try
                                    {
                                        OrderPrtol.ValueMax = node1.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty ValueMax turns off the range check in
                                        // CheckDevOffInt, not just the upper bound.
                                        OrderPrtol.ValueMax = "";                                        
                                    }
                                    break;
                                }
                            }
                            // Runs after every object change, so an offset typed for the previous
                            // object is reset to the new start value when it is out of range.
                            CheckDevOffInt();

                            //协议支持小数的，增加小数
                            if (OrderPrtol.Increment == "0.1")
                            {
                                // Decimal offsets are offered only for increment "0.1". With
                                // MaxDecimalNum "7" the combo holds 0 to 7 (eight items) and
                                // starts at 0. For any other increment it is emptied and disabled.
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

        //数据类型改变
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Refreshes object names, limits and types first, then shows the local area
                // letter: "M" for Bit formats and "D" for the rest. The same Bit test picks the
                // area in AboxObjOffParse and BtnOK_Click.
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
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        //数据名称改变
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

        //检查输入
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Blocks a keystroke whose text CheckDevOffInput rejects. Shared by the offset box
                // and the DB number box, so both follow the current number base.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        //偏移地址改变，检查数值合法性
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // On focus loss an out-of-range offset is silently reset to the start value; no
                // message is shown.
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

        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only "string" uses the length field, which starts at 1 whenever the type is
                // chosen. Other types clear and disable it. A null selection throws into the empty
                // catch while the list is being rebuilt.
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

        //触发方式修改
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Condition fields are set only once a data type is chosen. Switching to
                // "condition" presets the relation to the second item with range 0 to 99999999999.
                // Any other trigger clears and disables them, so SizeRelation is later saved as
                // "0".
                if (cmbxMqttType.SelectedIndex >= 0)
                {                   
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                    else
                    {
                        cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;
                    }
                }
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    // A period is required for triggers 1 and 2. An empty period defaults to 5 s,
                    // while one already entered is kept when switching between those two.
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

        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clamps the publish period to 65535; PubTimeCheck later enforces the same upper
                // bound.
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 检查指令名称
        /// </summary>
        private void OrdNameCheck()
        {
            // Rules are checked in this order: not empty, allowed characters, at most 20 bytes by
            // StringFormat.GetByteLength, not all digits, and unique in the selected device. An
            // edited topic that keeps its name on its own device returns before the last two rules
            // run.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text)>20)throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    //指令名称不为空
                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    //指令名称修改 
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;

                    //指令名称不能为纯数字
                    string newindex = CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    // GetDelIndexName returning empty is taken to mean the name has no non-numeric
                    // part, so "123" is refused.
                    if (string.IsNullOrEmpty(newindex)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    //指令名称不能重复
                    foreach (ComTopic topic in ComDevObj.MonitorTopicGroup)
                    {
                        // Uniqueness is checked only within ComDevObj's monitor topics, not across
                        // other devices.
                        if (tbxOrdName.Text == topic.CmdName) throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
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
        /// 开始地址检查 
        /// </summary>
        private void StartAddreCheck()
        {
            // Reports the failure of CheckDevOffInt, which has already reset the text to the start
            // value by this point.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }

        /// <summary>
        /// 获取对象数量
        /// </summary>
        private int GetPLCObjNum()
        {
            // Counts how many protocol objects of the chosen format one value takes. Examples:
            // Int32 or float in Word gives 2; double or date in Word gives 4; bool gives 1. A type
            // and format pair with no case falls through to the exception at the end.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string mqtType = cmbxMqttType.SelectedValue.ToString();
                if (mqtType == "bool" || mqtType == "INT8U" || mqtType == "INT8S")
                    return 1;
                else if (mqtType == "INT16U" || mqtType == "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    return 1;
                }
                else if (mqtType == "INT32U" || mqtType == "Int32" || mqtType == "float")
                {
                    // The format is compared by its text in upper case, so "Word" matches "WORD".
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                        default: break;
                    }
                }
                else if (mqtType == "date" || mqtType == "double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8;
                        case "WORD":
                            return 4;
                        case "DWORD":
                            return 2;
                        default: break;
                    }
                }

                else if (mqtType == "string")
                {
                    // For strings the count is the typed length. Outside 1 to 100 the check
                    // throws, for example when the length field is empty or 0.
                    int len = Convert.ToInt32(nbxMTypeLen.Number);
                    if (len < 1 || len > 100) throw new Exception("string取值长度为1-100，请重新填写！");
                    return len;
                }
            }

            // Also reached when no data type is selected.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        private void PLCObjNumCheck()
        {
            // The count is compared with MaxNumOneCmd, which comes from maxNumOneCmd, maxnum2 or
            // the default 99999.
            int account = GetPLCObjNum();
            if (account > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            // Only when a DB object is selected: the block number must parse as an unsigned
            // integer. An empty or non-numeric entry throws through Convert.ToUInt32 and aborts
            // the save.
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                //检查DB编号格式
                uint temp = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        private void MinMaxCheck()
        {
            // Bounds matter only for the "condition" trigger. Equal minimum and maximum pass.
            if (cmbxTrigger.SelectedIndex == 1)
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }

        private void PubTimeCheck()
        {
            if (nbxPubTime.IsEnabled)
            {
                // Checked only while the period field is enabled, so the value-change trigger
                // skips it. Enabled periods must lie in 1 to 65535 seconds.
                if (1 <= nbxPubTime.Number && nbxPubTime.Number <= 65535)
                    return;
                else
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }

        private void OrderNoteCheck()
        {
            // Skipped when the note box is not visible.
            if (tbxNote.IsVisible)
            {
                // A single "-" is accepted before the character and length rules are applied; any
                // other note must pass StringFormat.IsXMLDocStr and stay within 20 bytes.
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        private void SiemensCheck()
        {
            // Applies only to protocols whose file name contains the checked tag. Word format then
            // needs INT16U or enum, and DWORD needs INT32U, Int32 or float. The device-side type
            // from GetMqttObjType, for example "INT16S", is mapped back to its name, here enum.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string objtype = ConvertPeltaroTypeToTianYI(GetMqttObjType());
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {

                    if (!objtype.Contains("INT16U") && !objtype.Contains("enum"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!objtype.Contains("INT32U") && !objtype.Contains("Int32") && !objtype.Contains("float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// 协议偏移地址转换成字符串
        /// </summary>
        private string ParseOffAddr()
        {
            //转换选择框里的显示成地址
            string tempInt = tbxDevOffInt.Text;
            // Converts the typed offset with the protocol base, then shifts it into protocol
            // numbering. When StartValue is not "0", it becomes (offset − start) + ValueMin. For
            // example, converted values "105" and "100" with ValueMin "0" give "5".
            string result = PrtolNode.SysConvert(tempInt, OrderPrtol.ViewPower);
            // Decimal offsets are only appended in the zero-start branch, so a protocol with a
            // non-zero start yields integer addresses only.
            if (OrderPrtol.StartValue != "0")
            {
                //统一起始地址(非0用于计算偏移地址)
                string startYunshu = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                //协议值计算，如果起始地址非0，减去起始地址，如果包含小数，不支持起始地址
                long aMinus = Convert.ToInt64(result) - Convert.ToInt64(startYunshu);
                return (aMinus + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                //共有地址不减起始地址
                string address = (Convert.ToInt64(result) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                // With start "0" the result is offset + ValueMin, plus the decimal combo text when
                // the increment is "0.1". For example, offset "10", ValueMin "0" and decimal "3"
                // give "10.3".
                if (OrderPrtol.Increment == "0.1")
                    return address + "." + cmbxDevOffDeci.Text;
                else
                    return address;
            }
        }

        private string GetMqttCount()
        {
            // Every topic built here uses a value count of "1", and BtnOK_Click also stores
            // MqttNum "1".
            return "1";
        }

        /// <summary>
        /// 将天翼数据类型转换为设备数据类型的函数
        /// </summary>
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            // Maps a type shown in the list back to the stored device type, for example "enum" to
            // "INT16S" and "date" to "INT64S". Unknown input gives "". It reverses
            // ConvertPeltaroTypeToTianYI.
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
                // "string" becomes "Char" with no brackets; GetMqttObjType adds the length
                // afterwards.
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
            else return "";
        }

        private string GetMqttObjType()
        {
            // A Char result is rebuilt with the typed length, so string with length 10 is stored
            // as "Char[10]". Other types are returned as converted.
            string result = ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());
            if (result.Contains("Char")) return "Char["+ nbxMTypeLen.Number.ToString()+"]";else return result;
        }

        /// <summary>
        /// Chooses a free local address for the topic in area M (Bit) or D (other formats).
        /// Normally it takes the slot after the highest end address in that area, but never below
        /// 10. If that slot passes Init.ABoxMaxAddr, it searches the sorted existing ranges for a
        /// large enough gap. Every error is wrapped with a data-processing prefix.
        /// </summary>
        private string AboxObjOffParse()
        {
            //获取当前对象
            try
            {
                //读取TOPIC的内容
                List<ComTopic> Alltopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                // New topics compare against every topic. Edited topics first try to keep their
                // own address and then leave themselves out of the search.
                if (ComTopicObj.Parent == null)
                {


                    //添加新的指令
                    if (Alltopic.Count > 0)
                    {
                        // Starts at 0, so when the area has no topics, or all of them end at 9 or
                        // below, the result is the fixed first address "10".
                        int maxadder = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic top in Alltopic)
                            {
                                if (top.ABoxObj == "M")
                                {
                                    if (top.ABoxEndAdder > maxadder)
                                    {
                                        maxadder = top.ABoxEndAdder;
                                    }
                                }
                            }
                            // Addresses 0 to 9 are never handed out automatically. For example, a
                            // highest end of 9 still gives "10".
                            if (maxadder <= 9)//小于10，从10开始采集
                            {
                                return "10";
                            }
                            else
                            {
                                // A scratch topic with the candidate offset maxadder + 1. It is
                                // filled just enough for ABoxEndAdder and NumABox to describe the
                                // new topic's size.
                                ComTopic cctop1 = new ComTopic();
                                cctop1.ABoxObj = "M";
                                cctop1.ObjFormat = "Bit";
                                cctop1.MqttType = GetMqttObjType();
                                cctop1.MqttNum = GetMqttCount();
                                cctop1.ABoxOffset = (maxadder + 1).ToString();

                                // Falls back to the gap search only when appending would pass the
                                // maximum address; otherwise maxadder + 1 is returned.
                                if (cctop1.ABoxEndAdder > Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> templsit = new List<ComTopic>();
                                    // A one-bit placeholder at offset 9 is added to the copies of
                                    // the area's topics, so after sorting the search has a lower
                                    // neighbour just below address 10.
                                    ComTopic lingchen = new ComTopic();
                                    lingchen.ABoxObj = "M";
                                    lingchen.ObjFormat = "Bit";
                                    lingchen.ABoxOffset = "9";
                                    lingchen.MqttType = "bool";
                                    lingchen.MqttNum = "1";
                                    templsit.Add(lingchen);
                                    foreach (ComTopic topic in Alltopic)
                                    {
                                        if (topic.ABoxObj == "M")
                                        {
                                            ComTopic lingchen1 = new ComTopic();
                                            lingchen1.ABoxObj = topic.ABoxObj;
                                            lingchen1.ObjFormat = topic.ObjFormat;
                                            lingchen1.ABoxOffset = topic.ABoxOffset;
                                            lingchen1.MqttType = topic.MqttType;
                                            lingchen1.MqttNum = topic.MqttNum;
                                            templsit.Add(lingchen1);
                                        }
                                    }
                                    // Sorting uses ComTopic's own ordering. The scan then treats
                                    // each index qi and qi + 1 as neighbouring ranges.
                                    templsit.Sort();

                                    //查找足够长度的空闲数据段
                                    for (int qi = 0; qi < templsit.Count - 1; qi++)
                                    {
                                        // The gap is the next range's start minus this range's
                                        // end. For example, an end of 20 and a next start of 25
                                        // give 5. That beats a size of 4, so "21" is returned. The
                                        // loop runs for qi up to Count − 3.
                                        int disz = templsit[qi + 1].ABoxStartAdder - templsit[qi].ABoxEndAdder;
                                        if (disz > cctop1.NumABox)
                                        {
                                            return (templsit[qi].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap was larger than the needed size, so the save is
                                    // refused.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxadder + 1).ToString();
                            }
                            
                        }
                        else
                        {
                            // The D area uses the same scheme as M. The placeholder is a Word enum
                            // at 9, and the candidate takes the real format from the combo.
                            foreach (ComTopic top in Alltopic)
                            {
                                if (top.ABoxObj== "D")
                                {
                                    if (top.ABoxEndAdder > maxadder)
                                    {
                                        maxadder = top.ABoxEndAdder;
                                    }
                                }
                            }
                            if (maxadder <= 9)//小于10，从10开始采集
                            {
                                return "10";
                            }
                            else
                            {
                                ComTopic cctop1 = new ComTopic();                              
                                cctop1.ABoxObj = "D";
                                cctop1.ObjFormat = cmbxObjFormat.Text;
                                cctop1.MqttType = GetMqttObjType();
                                cctop1.MqttNum = GetMqttCount();
                                cctop1.ABoxOffset = (maxadder + 1).ToString();

                                if (cctop1.ABoxEndAdder > Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> templsit = new List<ComTopic>();
                                    ComTopic lingchen = new ComTopic();
                                    lingchen.ABoxObj = "D";
                                    lingchen.ObjFormat = "Word";
                                    lingchen.ABoxOffset = "9";
                                    lingchen.MqttType = "enum";
                                    lingchen.MqttNum = "1";
                                    templsit.Add(lingchen);
                                    foreach (ComTopic topic in Alltopic)
                                    {
                                        if (topic.ABoxObj == "D")
                                        {
                                            ComTopic lingchen1 = new ComTopic();
                                            lingchen1.ABoxObj = topic.ABoxObj;
                                            lingchen1.ObjFormat = topic.ObjFormat;
                                            lingchen1.ABoxOffset = topic.ABoxOffset;
                                            lingchen1.MqttType = topic.MqttType;
                                            lingchen1.MqttNum = topic.MqttNum;
                                            templsit.Add(lingchen1);
                                        }
                                    }
                                    templsit.Sort();

                                    //查找足够长度的空闲数据段
                                    for (int qi = 0; qi < templsit.Count - 1; qi++)
                                    {
                                        int disz=templsit[qi+1].ABoxStartAdder - templsit[qi].ABoxEndAdder;
                                        if (disz > cctop1.NumABox)
                                        {
                                            return (templsit[qi].ABoxEndAdder + 1).ToString();
                                        }                                                                            
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxadder + 1).ToString();
                            }
                            
                        }
                    }
                    else
                    {
                        // The first topic in the whole configuration always gets "10", whatever
                        // its area.
                        return "10";
                    }
                }
                else
                {
                    //只修改内容
                    ComTopic maket = new ComTopic();
                    // The edited topic keeps its current address when it still needs no more local
                    // objects than before and the format text is unchanged. Any growth or format
                    // change moves it.
                    maket.ObjFormat = cmbxObjFormat.Text;
                    maket.MqttType = GetMqttObjType();
                    maket.MqttNum = GetMqttCount();
                    if (maket.NumABox <= ComTopicObj.NumABox)
                    {
                        if (maket.ObjFormat == ComTopicObj.ObjFormat)
                        {
                            return ComTopicObj.ABoxOffset;
                        }

                    }

                    //判断为存在相同表达式数据
                    //创建新的对象，将相同内容的排除
                    if (Alltopic.Count > 1)
                    {
                        // At least one other topic must exist. With only the edited one present,
                        // "10" is returned below.
                        int maxadder = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic top in Alltopic)
                            {
                                // The edited topic is left out both by reference and by its end
                                // address, so any other topic ending at the same address is also
                                // ignored for the maximum while the edited topic is in M.
                                if (top.ABoxObj == "M" && ComTopicObj != top)
                                {
                                    if (top.ABoxEndAdder > maxadder)
                                    {
                                        if (ComTopicObj.ABoxObj != "M" || top.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxadder = top.ABoxEndAdder;
                                        }
                                        
                                    }
                                }
                            }
                            if (maxadder <= 9)//小于10，从10开始采集
                            {
                                return "10";
                            }
                            else
                            {
                                maket.ABoxObj = "M";
                                maket.ObjFormat = "Bit";
                                maket.MqttType = GetMqttObjType();
                                maket.MqttNum = GetMqttCount();
                                maket.ABoxOffset = (maxadder + 1).ToString();

                                // Same gap search as for new topics, except that the edited topic
                                // is left out of the copied list.
                                if (maket.ABoxEndAdder > Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> templsit = new List<ComTopic>();
                                    ComTopic lingchen = new ComTopic();
                                    lingchen.ABoxObj = "M";
                                    lingchen.ObjFormat = "Bit";
                                    lingchen.ABoxOffset = "9";
                                    lingchen.MqttType = "bool";
                                    lingchen.MqttNum = "1";
                                    templsit.Add(lingchen);
                                    foreach (ComTopic topic in Alltopic)
                                    {
                                        if (topic.ABoxObj == "M" && ComTopicObj != topic)
                                        {
                                            ComTopic lingchen1 = new ComTopic();
                                            lingchen1.ABoxObj = topic.ABoxObj;
                                            lingchen1.ObjFormat = topic.ObjFormat;
                                            lingchen1.ABoxOffset = topic.ABoxOffset;
                                            lingchen1.MqttType = topic.MqttType;
                                            lingchen1.MqttNum = topic.MqttNum;
                                            templsit.Add(lingchen1);
                                        }
                                    }
                                    templsit.Sort();

                                    //查找足够长度的空闲数据段
                                    for (int qi = 0; qi < templsit.Count - 1; qi++)
                                    {
                                        int disz = templsit[qi + 1].ABoxStartAdder - templsit[qi].ABoxEndAdder;
                                        if (disz > maket.NumABox)
                                        {
                                            return (templsit[qi].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxadder + 1).ToString();
                            }

                        }
                        else
                        {
                            foreach (ComTopic top in Alltopic)
                            {
                                if (top.ABoxObj == "D")
                                {
                                    if (top.ABoxEndAdder > maxadder)
                                    {
                                        // In the D area only the end-address test excludes the
                                        // edited topic when the maximum is found.
                                        if (ComTopicObj.ABoxObj != "D" || top.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxadder = top.ABoxEndAdder;
                                        }
                                    }
                                }
                            }
                            if (maxadder <= 9)//小于10，从10开始采集
                            {
                                return "10";
                            }
                            else
                            {
                                maket.ABoxObj = "D";
                                maket.ObjFormat = cmbxObjFormat.Text;
                                maket.MqttType = GetMqttObjType();
                                maket.MqttNum = GetMqttCount();
                                maket.ABoxOffset = (maxadder + 1).ToString();

                                if (maket.ABoxEndAdder > Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> templsit = new List<ComTopic>();
                                    ComTopic lingchen = new ComTopic();
                                    lingchen.ABoxObj = "D";
                                    lingchen.ObjFormat = "Word";
                                    lingchen.ABoxOffset = "9";
                                    lingchen.MqttType = "enum";
                                    lingchen.MqttNum = "1";
                                    templsit.Add(lingchen);
                                    foreach (ComTopic topic in Alltopic)
                                    {
                                        if (topic.ABoxObj == "D" && ComTopicObj != topic)
                                        {
                                            ComTopic lingchen1 = new ComTopic();
                                            lingchen1.ABoxObj = topic.ABoxObj;
                                            lingchen1.ObjFormat = topic.ObjFormat;
                                            lingchen1.ABoxOffset = topic.ABoxOffset;
                                            lingchen1.MqttType = topic.MqttType;
                                            lingchen1.MqttNum = topic.MqttNum;
                                            templsit.Add(lingchen1);
                                        }
                                    }
                                    templsit.Sort();

                                    //查找足够长度的空闲数据段
                                    for (int qi = 0; qi < templsit.Count - 1; qi++)
                                    {
                                        int disz = templsit[qi + 1].ABoxStartAdder - templsit[qi].ABoxEndAdder;
                                        if (disz > maket.NumABox)
                                        {
                                            return (templsit[qi].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxadder + 1).ToString();
                            }

                        }

                    }
                    else
                    {
                        // Reached when the edited topic is the only one in the configuration.
                        return "10";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the allocation, including "space insufficient", come out with a
                // data-processing prefix; BtnOK_Click then shows them under its own format-check
                // prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// Checks a typed local address instead of choosing one. It accepts 0 to 99999 and refuses
        /// any inclusive overlap with another topic in the same area. On success the address is
        /// returned unchanged as a string.
        /// </summary>
        private string AboxObjOffParse(long objaddr)
        {
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));

            }
            //获取当前对象
            try
            {
                //读取TOPIC的内容
                List<ComTopic> Alltopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                // New topics are checked against all topics in the area. When no topics exist at
                // all, any in-range address is accepted.
                if (ComTopicObj.Parent == null)
                {

                    //添加新的指令
                    if (Alltopic.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The scratch topic gets the typed offset with the current format and
                            // type, so its start and end cover what the new topic would occupy.
                            ComTopic cctop1 = new ComTopic();
                            cctop1.ObjFormat = cmbxObjFormat.Text;
                            cctop1.MqttType = GetMqttObjType();
                            cctop1.MqttNum = GetMqttCount();
                            cctop1.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic iitem in Alltopic)
                            {
                                if (iitem.ABoxObj == "M")
                                {

                                    // The four tests together reject any shared address between
                                    // the inclusive ranges. For example, an existing 10–12 and a
                                    // new 12–13 fail on the first test because 12 lies within
                                    // 10–12.
                                    if (iitem.ABoxStartAdder <= cctop1.ABoxStartAdder && cctop1.ABoxStartAdder <= iitem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (iitem.ABoxStartAdder <= cctop1.ABoxEndAdder && cctop1.ABoxEndAdder <= iitem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (cctop1.ABoxStartAdder <= iitem.ABoxStartAdder && iitem.ABoxStartAdder <= cctop1.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (cctop1.ABoxStartAdder <= iitem.ABoxEndAdder && iitem.ABoxEndAdder <= cctop1.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }                           
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic cctop1 = new ComTopic();                            
                            cctop1.ObjFormat = cmbxObjFormat.Text;
                            cctop1.MqttType = GetMqttObjType();
                            cctop1.MqttNum = GetMqttCount();
                            cctop1.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic iitem in Alltopic)
                            {
                                if (iitem.ABoxObj == "D")
                                {
                                    if (iitem.ABoxStartAdder <= cctop1.ABoxStartAdder && cctop1.ABoxStartAdder <= iitem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (iitem.ABoxStartAdder <= cctop1.ABoxEndAdder && cctop1.ABoxEndAdder <= iitem.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (cctop1.ABoxStartAdder <= iitem.ABoxStartAdder && iitem.ABoxStartAdder <= cctop1.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (cctop1.ABoxStartAdder <= iitem.ABoxEndAdder && iitem.ABoxEndAdder <= cctop1.ABoxEndAdder)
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
                        return objaddr.ToString();
                    }
                }
                else
                {

                    //修改已有的指令
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic cctop1 = new ComTopic();
                        cctop1.ObjFormat = cmbxObjFormat.Text;
                        cctop1.MqttType = GetMqttObjType();
                        cctop1.MqttNum = GetMqttCount();
                        cctop1.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic iitem in Alltopic)
                        {
                            // When editing, the edited topic itself is skipped. This lets the
                            // topic keep or overlap its own old range.
                            if (iitem.ABoxObj == "M" && ComTopicObj != iitem)
                            {
                                if (iitem.ABoxStartAdder <= cctop1.ABoxStartAdder && cctop1.ABoxStartAdder <= iitem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (iitem.ABoxStartAdder <= cctop1.ABoxEndAdder && cctop1.ABoxEndAdder <= iitem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (cctop1.ABoxStartAdder <= iitem.ABoxStartAdder && iitem.ABoxStartAdder <= cctop1.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (cctop1.ABoxStartAdder <= iitem.ABoxEndAdder && iitem.ABoxEndAdder <= cctop1.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic cctop1 = new ComTopic();
                        cctop1.ObjFormat = cmbxObjFormat.Text;
                        cctop1.MqttType = GetMqttObjType();
                        cctop1.MqttNum = GetMqttCount();
                        cctop1.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic iitem in Alltopic)
                        {
                            if (iitem.ABoxObj == "D" && ComTopicObj != iitem)
                            {
                                if (iitem.ABoxStartAdder <= cctop1.ABoxStartAdder && cctop1.ABoxStartAdder <= iitem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (iitem.ABoxStartAdder <= cctop1.ABoxEndAdder && cctop1.ABoxEndAdder <= iitem.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (cctop1.ABoxStartAdder <= iitem.ABoxStartAdder && iitem.ABoxStartAdder <= cctop1.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (cctop1.ABoxStartAdder <= iitem.ABoxEndAdder && iitem.ABoxEndAdder <= cctop1.ABoxEndAdder)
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
                // Adds the same prefix as the automatic overload, so both paths report errors
                // alike.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        private string GetPlcObjName()
        {
            // DB objects are stored with their block number, for example "DB" with "5" gives
            // "DB5"; other objects use the protocol's mapped name.
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB"+tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }

        private string GetShowObjName()
        {
            string result;
            // The display name is the object name, or "DB" plus the number, joined to the offset
            // with "-". For example, "DB5-100", "X-10.3" when decimals are on, or "D-1A" with the
            // hex text in upper case.
            if (cmbxObjName.Text.Contains("DB")) result = "DB" + tbxDBOffset.Text;
            else result = cmbxObjName.Text;

            if (cmbxDevOffDeci.IsEnabled)
                return result + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else
                return result + "-" + tbxDevOffInt.Text.ToUpper();
        }
        #endregion

        //取消按钮
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching ComTopicObj, so IsEdit stays false.
            this.Close();
        }

        //数据检查与提交
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Both results are computed inside the validation try, so any failed check returns
            // before the topic is changed.
            string newAddress;
            string aboxNewAddr;
            try
            {
                // Validation order matters: the name first, then the offset (which may reset its
                // text), object count and DB number, bounds, period, note, protocol type match,
                // and finally the address conversion and the local allocation.
                OrdNameCheck();  
                
                //检查起始地址合法性
                StartAddreCheck();

                //检查对象数量是否匹配
                PLCObjNumCheck();

                //检查最大值最小值
                MinMaxCheck();

                //检查发布时间，长度检测
                PubTimeCheck();

                //检查指令备注
                OrderNoteCheck();

                //检查西门子协议支持类型
                SiemensCheck();

                //将地址转换成协议格式地址
                newAddress = ParseOffAddr();
                // Picks the overload by the global auto-allocation flag. The manual path reads the
                // typed number directly.
                if (Init.IsAutoAllot) aboxNewAddr = AboxObjOffParse(); else aboxNewAddr = AboxObjOffParse(nbxAboxOff.Number);
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n")+ex.Message); return;            
            }

            try
            {
                // Only new topics receive a fresh command ID; edited topics keep theirs.
                if (ComTopicObj.Parent == null)
                {
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }
                // Writes the form into the topic, overwriting every field listed here even when it
                // was not changed.
                ComTopicObj.ABoxOffset = aboxNewAddr;
                ComTopicObj.CmdName = tbxOrdName.Text;
                // The access type comes from the selected object's ReadOnly entry: "TRUE" in any
                // case gives "RO", anything else gives "RW".
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = newAddress;
                ComTopicObj.ShowObj = GetShowObjName();
                //判断为位还是字
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M"; else ComTopicObj.ABoxObj = "D";
                

                // The stored type is the device-side name; for strings it includes the length, for
                // example "Char[10]".
                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.MqttNum = "1";
                ComTopicObj.PublishMode = "Efficient";
                                              
                // The reverse of the mapping in InitShow: index 0 is ValueChange, 1 is Condition,
                // 2 is FixTime. Index -1 leaves the previous mode in place.
                if (cmbxTrigger.SelectedIndex == 0) ComTopicObj.Triggermode = "ValueChange";
                else if (cmbxTrigger.SelectedIndex == 1) ComTopicObj.Triggermode = "Condition";
                else if (cmbxTrigger.SelectedIndex == 2) ComTopicObj.Triggermode = "FixTime";               
                // Raw text is stored, so disabled fields store "" for the period and for the
                // bounds.
                ComTopicObj.Intervaltime = nbxPubTime.Text;
                ComTopicObj.Maxvalue = nbxMaxValue.Text;
                ComTopicObj.Minvalue = nbxMinValue.Text;
                // With no condition selected, SelectedIndex is -1 and "0" is stored.
                ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                ComTopicObj.Note = tbxNote.Text;

                //先删除再添加
                if (ComTopicObj.Parent == null)
                {
                    // Removal before adding keeps the topic from being listed twice. A new topic
                    // is taken out of the TianYiIotTopic list, an edited one out of its parent's
                    // group.
                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);                    
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }
                 
                // The topic is added to the device selected now, which may differ from its old
                // parent, so changing the device moves the topic.
                ComDevObj.MonitTopicAdd(ComTopicObj);

                // Set only after the add has run without throwing. A failure above shows a
                // message, keeps the window open and leaves IsEdit false.
                IsEdit = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);

            }
        }
    }
}
