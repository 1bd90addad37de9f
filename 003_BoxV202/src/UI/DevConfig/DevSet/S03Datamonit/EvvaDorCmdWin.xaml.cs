/*
 * Drives a borderless dialog that either appends a new read command to MqttDoc.Init.TopicList or
 * edits an existing MTopic in place. On load, the device's protocol XML is read and its
 * /Info/DataFormat children fill the format list. Each format change rebuilds the object-name and
 * data-type lists, and each object-name change reloads that object's address rules (radix, start
 * value, range, read-only flag, mapped name) into the shared OrderPrtol. OK runs the checks in a
 * fixed order: name, start address, object count, publish interval. It then converts the typed
 * device address and turns the MQTT object count into a device-unit count. The ABox offset is then
 * either allocated automatically or checked for overlap inside the M (bit) or D (non-bit) region,
 * and only after all of that succeeds is the topic written and the owning list window asked to
 * refresh.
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
using BoxV2_02.Resource.ControlSelf;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.LoadParam;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// EvvaDorCmdWin.xaml 的交互逻辑
    /// </summary>
    public partial class EvvaDorCmdWin : Window
    {
        /// <summary>
        /// In add mode this holds the device whose connection fields are copied into the new
        /// command; in modify mode it is the command itself, and OK writes straight into this same
        /// object.
        /// </summary>
        MTopic ComDevObj = new MTopic();//当前设备对象信息
        /// <summary>
        /// Loaded from the device's protocol file on window load; the refresh methods re-read
        /// /Info/DataFormat from it on every selection change.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();//当前协议文件内容

        /// <summary>
        /// Chooses between ModifyInitShow and NewAddInitShow on load, and changes how name
        /// uniqueness and the ABox offset are checked on OK.
        /// </summary>
        bool IsModify=false;//是否为修改模式

        /// <summary>
        /// These six strings are both the display text of the data-type list and the keys compared
        /// against its selection; GetMqttObjType maps them to the codes 8, 9, 10, 12, 13 and 15,
        /// which ModifyInitShow maps back.
        /// </summary>
        string cmbxItm8Byte = "BOOL";
        string cmbxItm9Short = "INT16";
        string cmbxItm10UShort = "UINT16";
        string cmbxItm12Long = "INT32";
        string cmbxItm13ULong = "UINT32";
        string cmbxItm15Float = "Float";
        /// <summary>
        /// Holds the protocol rules of the current format and data object. DataObjNameRefresh fills
        /// the format-level values and DevStartAddreRefresh fills the object-level ones. The checks
        /// and OK read them, so they are only meaningful after both refreshes have run for the
        /// current selections.
        /// </summary>
        PrtolNode OrderPrtol=new PrtolNode();

        /// <summary>
        /// 新增指令构造
        /// </summary>
        /// <param name="mTopic">设备对象</param>
        public EvvaDorCmdWin(MTopic mTopic)
        {
            InitializeComponent();
            // In this overload the object is treated as the device, and its connection fields
            // become the template for the new command.
            ComDevObj = mTopic;        
        }
        /// <summary>
        /// 修改指令构造
        /// </summary>
        /// <param name="mTopic">指令对象</param>
        /// <param name="IsChange">修改模式</param>
        public EvvaDorCmdWin(MTopic mTopic,bool IsChange)
        {
            InitializeComponent();
            // Any call to this overload enters modify mode; the value of IsChange is not read.
            IsModify = true;           
            ComDevObj = mTopic;        
        }
        /// <summary>
        /// 窗体加载初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both init paths select a data format. That selection fires the format and
            // object-name handlers, so OrderPrtol and the dependent lists are filled before the
            // user can interact.
            if (IsModify)
            {
                ModifyInitShow();
            }
            else
            {
                NewAddInitShow();
            }
            // The allocation mode is a global setting shared across dialogs: in automatic mode the
            // manual ABox offset row is hidden, and OK later reads the same flag to pick which
            // AboxObjOffParse overload runs.
            if (BoxV2_02.Business.LoadParam.Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                gridAboxObj.Visibility = Visibility.Visible;
            }
            LanguangeHint();
        }
        /// <summary>
        /// 新增初始化显示
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                // A protocol document must have more than one top-level node (a declaration plus a
                // root would give two) before its formats are read; otherwise the lists stay
                // empty.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode xnn = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element name under /Info/DataFormat becomes one format entry; the
                    // per-item catch skips nodes that cannot be added.
                    foreach (XmlNode item in xnn)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(item.Name);
                        }
                        catch { }
                    }
                    // Selecting index 0 fires CmbxDataFormat_SelectionChanged, which refreshes the
                    // object-name list and already selects its first entry, so the next line
                    // usually causes no further change.
                    cmbxDataFormat.SelectedIndex = 0;
                    cmbxDataObjName.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改初始化显示
        /// </summary>
        private void ModifyInitShow()
        {
            // Fields are restored in dependency order: format first, then object name, then the
            // address text, then the data type, and finally the counts that depend on the data
            // type.
            tbxOrdName.Text = ComDevObj.ObjectName;//指令名称

            // Same protocol load as in add mode; here an exception from this call is not caught
            // inside this method.
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode xnn = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in xnn)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(item.Name);
                    }
                    catch { }
                }
                // Setting Text on the non-editable combo box selects the matching format, which
                // fires the format handler. That rebuilds the object-name list and the data-type
                // list and picks a default type, all of which the lines below then override.
                cmbxDataFormat.Text = ComDevObj.DataFormat;
                // Selecting the stored object name fires DevStartAddreRefresh. It may reset the
                // address text and rebuild the decimal list, so the stored offset must be written
                // after this line, not before.
                cmbxDataObjName.Text = ComDevObj.ShowObjName;

                // A stored offset such as "12.3" is split into the integer part for the text box
                // and the decimal part for the decimal combo box; without a dot the whole string
                // goes to the text box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {//自动地址偏移量
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }

                // The type list is rebuilt here a second time so the stored type code can be
                // selected. BIT allows only BOOL and is locked; DWORD drops the two 16-bit types
                // because they cannot be packed into a 32-bit unit.
                cmbxMDataType.Items.Clear();
                //map数据类型处理                
                if (ComDevObj.DataFormat.ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm8Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm9Short);
                    cmbxMDataType.Items.Add(cmbxItm10UShort);
                    cmbxMDataType.Items.Add(cmbxItm12Long);
                    cmbxMDataType.Items.Add(cmbxItm13ULong);
                    cmbxMDataType.Items.Add(cmbxItm15Float);
                    if (ComDevObj.DataFormat.ToUpper() == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm9Short);
                        cmbxMDataType.Items.Remove(cmbxItm10UShort);
                    }
                }
                // Codes outside 8, 9, 10, 12, 13 and 15 leave the list with no selection.
                // GetMqttObjType and GetObjNum would then throw on OK.
                switch (ComDevObj.ObjectTypeInt)
                {
                    case 8:
                        cmbxMDataType.SelectedItem = cmbxItm8Byte;
                        break;
                    case 9:
                        cmbxMDataType.SelectedItem = cmbxItm9Short;
                        break;
                    case 10:
                        cmbxMDataType.SelectedItem = cmbxItm10UShort;
                        break;
                    case 12:
                        cmbxMDataType.SelectedItem = cmbxItm12Long;
                        break;
                    case 13:
                        cmbxMDataType.SelectedItem = cmbxItm13ULong;
                        break;
                    case 15:
                        cmbxMDataType.SelectedItem = cmbxItm15Float;
                        break;

                }

                try
                {//MQTT部分
                    // Must run after the type selection above, because ReturnMqttNum reads the
                    // selected type and format to divide the stored device-unit count back into an
                    // MQTT count.
                    nbxObjNum.Number = ReturnMqttNum(ComDevObj.Num);//Mqtt对象数量
                    // Convert.ToInt64 throws on non-numeric stored text; the catch shows the
                    // message and the remaining fields keep whatever was already set.
                    nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);//对象发布时间
                    nbxAboxOff.Number = Convert.ToInt64(ComDevObj.ABoxOffset);//ABox对象偏移
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// 根据数据格式转换对象数量
        /// </summary>
        /// <param name="devObjNum"></param>
        /// <returns></returns>
        public long ReturnMqttNum(string devObjNum)
        {
            try
            {
                // Reverses GetObjNum. With WORD format and INT32 type, a stored Num of 10 gives 10
                // / 2 = 5 objects shown; with BYTE and INT16, a stored 6 gives 3.
                long mobjNum = Convert.ToInt64(devObjNum);
                // With no type selected, or with a type and format pair not covered below, the
                // method falls through and returns 0.
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    string strMType = cmbxMDataType.SelectedValue.ToString();
                    if (strMType == cmbxItm8Byte)
                    {
                        return mobjNum;
                    }
                    if (strMType == cmbxItm9Short || strMType == cmbxItm10UShort)
                    {
                        // This is a substring test, so any format name containing BYTE counts
                        // here. The 32-bit branch below instead needs an exact upper-case match.
                        if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                        {
                            return mobjNum / 2;
                        }
                        return mobjNum;
                    }
                    if (strMType == cmbxItm12Long || strMType == cmbxItm13ULong || strMType == cmbxItm15Float)
                    {
                        // Integer division drops any remainder. For example, a stored BYTE count
                        // of 7 with a 32-bit type shows 1.
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE":
                                return mobjNum / 4;
                            case "WORD":
                                return mobjNum / 2;
                            case "DWORD":
                                return mobjNum;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("对象数量解析失败：\r\n", "Object number resolution failed: \r\n") + ex.Message);
            }
            // Reached when no case matched or when parsing failed (the message was already shown);
            // a count of 0 then reaches the number box.
            return 0;
        }
        /// <summary>
        /// Set to the XML node of the selected format by DataObjNameRefresh; nothing else in this
        /// class reads it.
        /// </summary>
        XmlNode DataObjNameNode;//数据格式对象存储
        /// <summary>
        /// 数据格式切换时对象名称部分切换
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the list fires CmbxDataObjName_SelectionChanged with no selection.
            // DevStartAddreRefresh then fails on the null item, and that error is swallowed by its
            // per-item catch.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xnn = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Throws if no format is selected; the exception reaches
                // CmbxDataFormat_SelectionChanged, which shows it.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                foreach (XmlNode item in xnn)
                {
                    try
                    {
                        // Only the matching format node is used, and its four optional attributes
                        // are copied as strings into OrderPrtol.
                        if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                        {
                            try
                            {//Xml格式增量
                                // A missing attribute makes Attributes[...] return null and .Value
                                // throw. Each catch then stores its default: increment 1,
                                // maxDecimalNum 7, maxNumOneCmd 99999 and objectNumScale 2.
                                OrderPrtol.Increment = item.Attributes["increment"].Value;
                            }
                            catch { OrderPrtol.Increment = "1"; }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = item.Attributes["maxDecimalNum"].Value;
                            }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = item.Attributes["maxNumOneCmd"].Value;
                            }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            try
                            {
                                OrderPrtol.ObjectNumScale = item.Attributes["objectNumScale"].Value;
                            }
                            catch { OrderPrtol.ObjectNumScale = "2"; }
                            DataObjNameNode = item;
                            // Every child element name of the format becomes a selectable data
                            // object; DevStartAddreRefresh later finds the same child again by
                            // that name.
                            foreach (XmlNode xn in item)
                            {
                                cmbxDataObjName.Items.Add(xn.Name);
                            }
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object fires DevStartAddreRefresh. So any format change also
                // reloads the object rules and re-checks the address text.
                cmbxDataObjName.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// 数据对象名称切换时设备起始地址切换
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Address rules are reloaded from the XML on every object change instead of being
            // cached. This keeps OrderPrtol consistent with the two current selections.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xnn = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in xnn)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                        {
                            foreach (XmlNode xns in item)
                            {
                                // Throws while the object list is empty or has no selection; the
                                // outer catch absorbs that, leaving OrderPrtol unchanged.
                                if (xns.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    try
                                    {
                                        // Each optional child falls back to a default when absent:
                                        // radix 10, start value 0, read-write, the object's own
                                        // name as the mapped name, and minimum 0.
                                        OrderPrtol.ViewPower = xns.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch { OrderPrtol.ViewPower = "10"; }
                                    try
                                    {
                                        OrderPrtol.StartValue = xns.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = xns.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try
                                    {
                                        // The mapped name comes from the MapObject element's name
                                        // attribute. OK stores it in ObjName, so a protocol can
                                        // publish an object under a name different from its
                                        // display name.
                                        OrderPrtol.MapObjectName = xns.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch { OrderPrtol.MapObjectName = xns.Name; }
                                    try
                                    {
                                        OrderPrtol.ValueMin = xns.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMin = "0"; }
                                    try
                                    {
                                        // With no ValueMax the maximum stays empty, and
                                        // CheckDevOffInt then skips range checking entirely for
                                        // this object.
                                        OrderPrtol.ValueMax = xns.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMax = ""; }
                                    break;
                                }
                            }
                            // The current address text is re-checked against the new object's
                            // range, and reset to its start value if it no longer fits.
                            try
                            {
                                CheckDevOffInt();
                            }
                            catch { }
                            // Only formats whose increment is exactly the string "0.1" get a
                            // decimal part. The list holds 0 through MaxDecimalNum, so the default
                            // of 7 gives eight choices, 0 to 7.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                // The bound i is read once and n counts up to it inclusively.
                                for (int i = Convert.ToInt32(OrderPrtol.MaxDecimalNum), n = 0; n <= i; n++)
                                {
                                    cmbxDevOffDeci.Items.Add(n);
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
        /// 检查设备起始偏移量
        /// </summary>
        private bool CheckDevOffInt()
        {
            // Range checking needs both bounds. Because ValueMax defaults to an empty string,
            // objects without an explicit maximum accept any address.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text is converted through SysConvert using the object's radix before
                // being compared against ShowValueMin and ShowValueMax.
                long datetemp = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= datetemp && datetemp <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                // An out-of-range entry is replaced by the object's start value and false is
                // returned. StartAddreCheck turns that result into an error, and the box already
                // shows the reset value afterwards.
                tbxDevOffInt.Text = OrderPrtol.StartValue;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 检查设备地址起始输入
        /// </summary> 
        bool CheckDevOffInput(string strinput)
        {
            // Returns true when the input contains a character that the object's radix does not
            // allow. Decimal digits apply unless ViewPower is "8" (0 to 7) or "16" (hex digits in
            // either case).
            Regex reg = new Regex(@"[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8": reg = new System.Text.RegularExpressions.Regex(@"[^0-7]"); break;
                case "10": reg = new System.Text.RegularExpressions.Regex("[^0-9]"); break;
                case "16": reg = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]"); break;
                default: break;
            }
            // For example, with ViewPower "8", typing "9" matches, so the caller rejects the
            // keystroke.
            return reg.IsMatch(strinput);
        }
        /// <summary>
        /// Abox起始地址自动分配切换设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                BoxV2_02.Business.LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                BoxV2_02.Business.LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// 数据格式切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The object list is refreshed first, so OrderPrtol holds the new format's rules
                // before the data types are rebuilt.
                DataObjNameRefresh();
                string strSelectDf = cmbxDataFormat.SelectedValue.ToString().ToUpper();
                cmbxMDataType.Items.Clear();
                // Bit formats map to the ABox M region and allow only BOOL. All other formats map
                // to the D region, and the label next to the manual offset shows which region
                // applies.
                if (strSelectDf == "BIT")
                {
                    lbAboxObjType.Content = "M";
                    cmbxMDataType.Items.Add(cmbxItm8Byte);
                    cmbxMDataType.SelectedItem = cmbxItm8Byte;
                }
                else
                {
                    lbAboxObjType.Content = "D";
                    cmbxMDataType.IsEnabled = true;
                    cmbxMDataType.Items.Add(cmbxItm9Short);
                    cmbxMDataType.Items.Add(cmbxItm10UShort);
                    cmbxMDataType.Items.Add(cmbxItm12Long);
                    cmbxMDataType.Items.Add(cmbxItm13ULong);
                    cmbxMDataType.Items.Add(cmbxItm15Float);
                    // A DWORD unit holds 32 bits, so only the 32-bit types stay; GetObjNum has no
                    // DWORD case for the 16-bit types.
                    if (strSelectDf == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm9Short);
                        cmbxMDataType.Items.Remove(cmbxItm10UShort);
                    }
                    // The first remaining type is chosen by default; ModifyInitShow overrides this
                    // with the stored type.
                    cmbxMDataType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 数据对象名称切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the address rules and the decimal list for the newly chosen object.
            DevStartAddreRefresh();
        }
        /// <summary>
        /// 设备地址范围检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box clamps out-of-range addresses back to the start value, the same
            // check OK repeats.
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
        /// 设备地址输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards the typed text, so only characters valid for the
            // current radix reach the box.
            e.Handled = CheckDevOffInput(e.Text);        
        }

        /// <summary>
        /// 数量文本变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (nbxPubTime.Number > 65535) { nbxPubTime.Number = 65535L; }
            }
            catch { }
        }
        /// <summary>
        /// 文本框背景及焦点变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbxTemp = sender as TextBox;
                if (tbxTemp.IsEnabled)
                {
                    tbxTemp.Background = Brushes.Transparent;
                    tbxTemp.BorderBrush = Brushes.Black;
                }
                else
                {
                    tbxTemp.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbxTemp.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbxTemp.Text = "";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 处理指令名称
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                // Allowed characters are decided by StringFormat.IsChineseName02, and the length
                // limit counts bytes via GetByteLength, not characters.
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    // The limit is 20 bytes; a name of exactly 20 bytes passes.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }
                    // In modify mode an unchanged name skips the duplicate search, so the command
                    // does not collide with itself.
                    if (IsModify && tbxOrdName.Text == ComDevObj.ObjectName) { return; }
                    // Names only need to be unique within one device: the same name under a
                    // different DeviceName passes.
                    foreach (MTopic MqttInfo in MqttDoc.Init.TopicList)
                    {
                        if (tbxOrdName.Text == MqttInfo.ObjectName && ComDevObj.DeviceName == MqttInfo.DeviceName)
                        {
                            throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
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
        /// 设备起始地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // CheckDevOffInt has already reset the text to the start value when this throws, so a
            // second OK click with that reset value passes.
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// 判断对象数量的合法性
        /// </summary>
        private string ObjNumCheck()
        {            
            // The count checked here is in device units, not the MQTT count the user typed. For
            // example, 60 INT32 objects on a BYTE format check as 240.
            int temp = GetObjNum();
            // MaxNumOneCmd comes from the maxNumOneCmd attribute, or 99999 when that attribute is
            // absent.
            if (temp > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }

            int objnum = 0;
            string strdf = cmbxDataFormat.Text.ToUpper();
            // Any of the four known formats keeps the count unchanged. An unknown format name
            // leaves 0 and fails below, as does a count of 0.
            switch (strdf)
            {
                case "BIT":
                    objnum = temp;
                    break;
                case "BYTE":
                    objnum = temp;
                    break;
                case "WORD":
                    objnum = temp;
                    break;
                case "DWORD":
                    objnum = temp;
                    break;
                default:
                    break;
            }
            if (objnum == 0)
            {
                throw new Exception(MLanguage.Switch("对象数量选择异常", "Object number selection exception"));
            }
            // More than 200 device units is rejected; the message gives the limit as 400 bytes.
            // For example, 100 INT32 objects on WORD give 200 and pass, while 101 give 202 and
            // fail.
            if(objnum>200)
            {
                throw new Exception(MLanguage.Switch("单条指令数据长度不能大于400个字节", "The data length of a single order shall not be greater than 400 bytes"));
            }
            return objnum.ToString();
        }
        /// <summary>
        /// 发布时间检查
        /// </summary>
        void PubTimeCheck()
        {
            // The interval must lie between 1 and 65535 inclusive.
            if (nbxPubTime.Number < 1 || nbxPubTime.Number > 65535)
            {
                throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }
        //转换设备偏移显示存储==========================================
        string ParseOffAddr()
        {
            string strint = tbxDevOffInt.Text;
            // The typed address is first converted with the object's radix; the result is then
            // shifted onto the protocol's ValueMin scale.
            string strConvert = PrtolNode.SysConvert(strint, OrderPrtol.ViewPower);
            // When the object's numbering starts above zero, that start is removed before ValueMin
            // is added. If the converted values are input 5 and start 1, a ValueMin of 100 gives 5
            // - 1 + 100 = 104.
            if (OrderPrtol.StartValue != "0")
            {
                string straddr = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                // Convert.ToInt64 throws on non-numeric results; OK catches that as a format check
                // error.
                long longresult = Convert.ToInt64(strConvert) - Convert.ToInt64(straddr);
                return (longresult + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With a zero start the converted address is simply added to ValueMin. For
                // example, 3 with ValueMin 0 gives "3".
                string strresult = (Convert.ToInt64(strConvert) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                //格式增量为0.1时
                if (OrderPrtol.Increment == "0.1")
                {
                    // Only this zero-start branch appends the decimal part. With the decimal list
                    // set to 4, "3" becomes "3.4".
                    return strresult + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return strresult;
                }
            }
        }



        /// <summary>
        /// ABox地址偏移量计算
        /// </summary>
        /// <returns></returns>
        string AboxObjOffParse()
        {
            try
            {
                // In add mode the offset goes after the highest end address used in the same
                // region, with a default start of 1000. Only when that would pass ABoxMaxAddr does
                // the method look for a gap between existing commands.
                if (!IsModify)
                {//新增时
                    // With no commands at all, the first one starts at 1000.
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        int TempEndAddr = 0;
                        // Bit formats are placed among existing M entries; every other format
                        // among D entries, matching the ABoxObj value OK assigns.
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {//数据格式
                            //计算已被占用地址中最大值
                            foreach (MTopic mt in MqttDoc.Init.TopicList)
                            {//已有对象
                                if (mt.ABoxObj == "M")
                                {
                                    if (mt.ABoxEndAdder > TempEndAddr)
                                    {
                                        TempEndAddr = mt.ABoxEndAdder;
                                    }
                                }
                            }
                            // If the highest used end is 999 or less, allocation starts at 1000;
                            // otherwise it starts right after that end.
                            if (TempEndAddr <= 999) { return "1000"; }//默认从1000开始分配
                            //计算最后一个对象首位地址
                            MTopic mtemp = new MTopic();
                            // The probe command sits directly after the last used address, so its
                            // ABoxEndAdder shows whether the new block would still fit below
                            // ABoxMaxAddr.
                            mtemp.ABoxObj = "M";
                            mtemp.DataFormat = "Bit";//Abox对象偏移时，以Bit为分配单位
                            mtemp.Num = GetObjNum().ToString();
                            mtemp.ABoxOffset = (TempEndAddr + 1).ToString();
                            //是否超出Abox范围
                            if (mtemp.ABoxEndAdder > BoxV2_02.Business.LoadParam.Init.ABoxMaxAddr)
                            {//是
                                // Gap search over copies: the sentinel and the sort only affect
                                // this local list and never touch TopicList.
                                List<MTopic> AboxMList = new List<MTopic>();
                                // The sentinel at offset 999 with one object acts as the lower
                                // boundary, so a gap right after it can yield 1000.
                                MTopic AM990 = new MTopic();//设置标识处理起始地址，第一个对象特征
                                AM990.ABoxObj = "M";
                                AM990.DataFormat = "Bit";
                                AM990.ABoxOffset = "999";
                                AM990.Num = "1";//数量为1
                                AboxMList.Add(AM990);
                                //整理ABox对象
                                foreach (MTopic mt in MqttDoc.Init.TopicList)
                                {//已有对象
                                    if (mt.ABoxObj == "M")
                                    {
                                        // Only the four fields the address properties need are
                                        // copied into the new object.
                                        MTopic mtt = new MTopic();
                                        mtt.ABoxObj = mt.ABoxObj;
                                        mtt.DataFormat = mt.DataFormat;
                                        mtt.ABoxOffset = mt.ABoxOffset;
                                        mtt.Num = mt.Num;
                                        AboxMList.Add(mtt);
                                    }
                                }
                                // The scan treats neighbours in sorted order as consecutive
                                // ranges, so it depends on how MTopic orders itself.
                                AboxMList.Sort();//对象排序
                                // The loop compares every neighbouring pair, including the last
                                // two entries.
                                for (int i = 0; i < AboxMList.Count - 1; i++)
                                {
                                    // The gap is the next start minus this end. For example, an
                                    // entry ending at 1049 followed by one starting at 1100 gives
                                    // 51, enough for a block needing up to 50, which then starts
                                    // at 1050.
                                    int outTemp = AboxMList[i + 1].ABoxStartAdder - AboxMList[i].ABoxEndAdder;
                                    // The test is strictly greater than, so a gap exactly equal to
                                    // the needed size is not used.
                                    if (outTemp > mtemp.NumABox)
                                    {//中间出现可使用的空间
                                        return (AboxMList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                //Abox对象空间不足，直接抛出异常
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {//否                        
                                return (TempEndAddr + 1).ToString();
                            }
                        }
                        else
                        {
                            // Same allocation as the bit branch, but over D entries and measured
                            // in the selected format's units, not in bits.
                            foreach (MTopic mt in MqttDoc.Init.TopicList)
                            {//已有对象
                                if (mt.ABoxObj == "D")
                                {
                                    if (mt.ABoxEndAdder > TempEndAddr)
                                    {
                                        TempEndAddr = mt.ABoxEndAdder;
                                    }
                                }
                            }
                            if (TempEndAddr <= 999) { return "1000"; }//默认从1000开始分配
                            //计算最后一个对象首位地址
                            MTopic mtemp = new MTopic();
                            mtemp.ABoxObj = "D";
                            mtemp.DataFormat = cmbxDataFormat.Text;
                            mtemp.Num = GetObjNum().ToString();
                            mtemp.ABoxOffset = (TempEndAddr + 1).ToString();
                            //是否超出Abox范围
                            if (mtemp.ABoxEndAdder > BoxV2_02.Business.LoadParam.Init.ABoxMaxAddr)
                            {//是
                                // Same gap search over D entries. The sentinel uses Word format so
                                // it occupies one unit at 999.
                                List<MTopic> AboxDList = new List<MTopic>();
                                MTopic AD990 = new MTopic();//设置标识处理起始地址，第一个对象特征
                                AD990.ABoxObj = "D";
                                AD990.DataFormat = "Word";
                                AD990.ABoxOffset = "999";
                                AD990.Num = "1";//数量为1
                                AboxDList.Add(AD990);
                                //整理ABox对象
                                foreach (MTopic mt in MqttDoc.Init.TopicList)
                                {//已有对象
                                    if (mt.ABoxObj == "D")
                                    {
                                        MTopic mtt = new MTopic();
                                        mtt.ABoxObj = mt.ABoxObj;
                                        mtt.DataFormat = mt.DataFormat;
                                        mtt.ABoxOffset = mt.ABoxOffset;
                                        mtt.Num = mt.Num;
                                        AboxDList.Add(mtt);
                                    }
                                }
                                AboxDList.Sort();//对象排序
                                for (int i = 0; i < AboxDList.Count - 1; i++)
                                {
                                    int outTemp = AboxDList[i + 1].ABoxStartAdder - AboxDList[i].ABoxEndAdder;
                                    if (outTemp > mtemp.NumABox)
                                    {//中间出现可使用的空间
                                        return (AboxDList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                //Abox对象空间不足，直接抛出异常
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {//否                        
                                return (TempEndAddr + 1).ToString();
                            }
                        }
                    }
                    // Reached only when the list is empty: allocation starts at 1000.
                    return "1000";//默认从1000开始分配
                }
                else
                {//修改时
                    // modify1 describes the edited command's new size so it can be compared with
                    // the space it already holds.
                    MTopic modify1 = new MTopic();//用于当前修改参数的整理
                    modify1.DataFormat = cmbxDataFormat.Text;
                    modify1.Num = GetObjNum().ToString();
                    // If the new block needs no more ABox units than before and the format string
                    // is unchanged (case-sensitive), the existing offset is kept and nothing
                    // moves.
                    if (modify1.NumABox <= ComDevObj.NumABox && modify1.DataFormat == ComDevObj.DataFormat)
                    {//修改后所需空间小于或等于已有空间
                        return ComDevObj.ABoxOffset;//不用重新分配
                    }

                    //以下为重新按修改要求进行分配
                    if (MqttDoc.Init.TopicList.Count > 1)
                    {//已有对象
                        // Reallocation needs more than one entry in the list. Otherwise the result
                        // falls to the default 1000 at the end.
                        int TempEndAddr = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (MTopic mt in MqttDoc.Init.TopicList)
                            {
                                // The edited command is left out by reference, so its old block
                                // does not count as occupied.
                                if (mt.ABoxObj == "M" && mt.ABoxEndAdder > TempEndAddr && mt != ComDevObj)
                                {//满足条件，且不是当前的修改对象
                                    TempEndAddr = mt.ABoxEndAdder;
                                }
                            }
                            // Same 1000 default as in add mode when nothing else in the region
                            // ends above 999.
                            if (TempEndAddr <= 999) { return "1000"; }//默认从1000开始分配
                            //计算最后一个对象首位地址
                            modify1.ABoxObj = "M";
                            modify1.DataFormat = "Bit";
                            modify1.Num = GetObjNum().ToString();
                            modify1.ABoxOffset = (TempEndAddr + 1).ToString();
                            //是否超出Abox范围
                            if (modify1.ABoxEndAdder > BoxV2_02.Business.LoadParam.Init.ABoxMaxAddr)
                            {//是
                                List<MTopic> AboxMList = new List<MTopic>();
                                MTopic AM990 = new MTopic();//设置标识处理起始地址，第一个对象特征
                                AM990.ABoxObj = "M";
                                AM990.DataFormat = "Bit";
                                AM990.ABoxOffset = "999";
                                AM990.Num = "1";//数量为1
                                AboxMList.Add(AM990);
                                //整理ABox对象
                                foreach (MTopic mt in MqttDoc.Init.TopicList)
                                {//已有对象
                                    if (mt.ABoxObj == "M" && mt != ComDevObj)
                                    {
                                        MTopic mtt = new MTopic();
                                        mtt.ABoxObj = mt.ABoxObj;
                                        mtt.DataFormat = mt.DataFormat;
                                        mtt.ABoxOffset = mt.ABoxOffset;
                                        mtt.Num = mt.Num;
                                        AboxMList.Add(mtt);
                                    }
                                }
                                AboxMList.Sort();//对象排序
                                for (int i = 0; i < AboxMList.Count - 1; i++)
                                {
                                    int outTemp = AboxMList[i + 1].ABoxStartAdder - AboxMList[i].ABoxEndAdder;
                                    if (outTemp > modify1.NumABox)
                                    {//中间出现可使用的空间
                                        return (AboxMList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                //Abox对象空间不足，直接抛出异常
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {//否                        
                                return (TempEndAddr + 1).ToString();
                            }
                        }
                        else
                        {
                            foreach (MTopic mt in MqttDoc.Init.TopicList)
                            {
                                // In the D branch the edited command is excluded by reference too.
                                if (mt.ABoxObj == "D" && mt.ABoxEndAdder > TempEndAddr)
                                {
                                    if (mt != ComDevObj)//防止修改时，重新定为偏移地址
                                    {
                                        TempEndAddr = mt.ABoxEndAdder;
                                    }
                                }
                            }
                            if (TempEndAddr <= 999) { return "1000"; }//默认从1000开始分配
                            //计算最后一个对象首位地址
                            modify1.ABoxObj = "D";
                            modify1.DataFormat = cmbxDataFormat.Text;
                            modify1.Num = GetObjNum().ToString();
                            modify1.ABoxOffset = (TempEndAddr + 1).ToString();
                            //是否超出Abox范围
                            if (modify1.ABoxEndAdder > BoxV2_02.Business.LoadParam.Init.ABoxMaxAddr)
                            {//是
                                List<MTopic> AboxDList = new List<MTopic>();
                                MTopic AD990 = new MTopic();//设置标识处理起始地址，第一个对象特征
                                AD990.ABoxObj = "D";
                                AD990.DataFormat = "Word";
                                AD990.ABoxOffset = "999";
                                AD990.Num = "1";//数量为1
                                AboxDList.Add(AD990);
                                //整理ABox对象
                                foreach (MTopic mt in MqttDoc.Init.TopicList)
                                {//已有对象
                                    if (mt.ABoxObj == "D" && mt != ComDevObj)
                                    {
                                        MTopic mtt = new MTopic();
                                        mtt.ABoxObj = mt.ABoxObj;
                                        mtt.DataFormat = mt.DataFormat;
                                        mtt.ABoxOffset = mt.ABoxOffset;
                                        mtt.Num = mt.Num;
                                        AboxDList.Add(mtt);
                                    }
                                }
                                AboxDList.Sort();//对象排序
                                for (int i = 0; i < AboxDList.Count - 1; i++)
                                {
                                    int outTemp = AboxDList[i + 1].ABoxStartAdder - AboxDList[i].ABoxEndAdder;
                                    if (outTemp > modify1.NumABox)
                                    {//中间出现可使用的空间
                                        return (AboxDList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                //Abox对象空间不足，直接抛出异常
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {//否                        
                                return (TempEndAddr + 1).ToString();
                            }
                        }
                    }
                    // Reached when the edited command is the only entry: it moves to the default
                    // start 1000.
                    return "1000";//默认从1000开始分配
                }
            }
            catch (Exception ex)
            {
                // Any inner error, including insufficient space, is rethrown with a
                // processing-error prefix. OK then adds its own format-check prefix before showing
                // it.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 获取偏移地址(外部设置)
        /// </summary>
        /// <param name="objaddr"></param>
        /// <returns></returns>
        string AboxObjOffParse(long objaddr)
        {
            // Manual offsets must lie between 0 and 99999 inclusive before any overlap check runs.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                if (!IsModify)
                {//新增时
                    // The first command of all is accepted exactly as typed, in either region.
                    if (MqttDoc.Init.TopicList.Count <= 0)
                    {//第一个指令
                        return objaddr.ToString();//严格按照输入分配
                    }
                    if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {//数据格式
                        // The probe gets the typed offset and the device-unit count so its start
                        // and end can be compared with each existing block in the same region.
                        MTopic mtemp = new MTopic();
                        mtemp.DataFormat = cmbxDataFormat.Text;
                        mtemp.Num = GetObjNum().ToString();
                        mtemp.ABoxOffset = objaddr.ToString();
                        foreach (MTopic mt in MqttDoc.Init.TopicList)
                        {//已有对象                    
                            if (mt.ABoxObj == "M")
                            {
                                // The four tests reject any overlap: the probe's start inside
                                // another block, its end inside another block, or another block's
                                // start or end inside the probe. Touching ends count as overlap.
                                if (mt.ABoxStartAdder <= mtemp.ABoxStartAdder && mtemp.ABoxStartAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                // For example, with an existing block 1000 to 1009 and a probe
                                // 1005 to 1014, the first test already fails; a probe 990 to 1020
                                // that surrounds it is caught by the third test.
                                if (mt.ABoxStartAdder <= mtemp.ABoxEndAdder && mtemp.ABoxEndAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mtemp.ABoxStartAdder <= mt.ABoxStartAdder && mt.ABoxStartAdder <= mtemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mtemp.ABoxStartAdder <= mt.ABoxEndAdder && mt.ABoxEndAdder <= mtemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        // No overlap found, so the typed offset is returned unchanged.
                        return objaddr.ToString();
                    }
                    else
                    {
                        MTopic mtemp = new MTopic();
                        mtemp.DataFormat = cmbxDataFormat.Text;
                        mtemp.Num = GetObjNum().ToString();
                        mtemp.ABoxOffset = objaddr.ToString();
                        foreach (MTopic mt in MqttDoc.Init.TopicList)
                        {//已有对象
                            if (mt.ABoxObj == "D")
                            {
                                if (mt.ABoxStartAdder <= mtemp.ABoxStartAdder && mtemp.ABoxStartAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mt.ABoxStartAdder <= mtemp.ABoxEndAdder && mtemp.ABoxEndAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mtemp.ABoxStartAdder <= mt.ABoxStartAdder && mt.ABoxStartAdder <= mtemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mtemp.ABoxStartAdder <= mt.ABoxEndAdder && mt.ABoxEndAdder <= mtemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
                else
                {//修改时
                    // The modify path runs the same four overlap tests, but without the empty-list
                    // shortcut.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {
                        MTopic TOPICTemp = new MTopic();
                        TOPICTemp.DataFormat = cmbxDataFormat.Text;
                        TOPICTemp.Num = GetObjNum().ToString();
                        TOPICTemp.ABoxOffset = objaddr.ToString();
                        foreach (MTopic mt in MqttDoc.Init.TopicList)
                        {//已有对象                    
                            // The edited command itself is skipped, so it cannot overlap with
                            // its own old block.
                            if (mt.ABoxObj == "M" && mt != ComDevObj)
                            {
                                if (mt.ABoxStartAdder <= TOPICTemp.ABoxStartAdder && TOPICTemp.ABoxStartAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mt.ABoxStartAdder <= TOPICTemp.ABoxEndAdder && TOPICTemp.ABoxEndAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TOPICTemp.ABoxStartAdder <= mt.ABoxStartAdder && mt.ABoxStartAdder <= TOPICTemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TOPICTemp.ABoxStartAdder <= mt.ABoxEndAdder && mt.ABoxEndAdder <= TOPICTemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        MTopic TOPICTemp = new MTopic();
                        TOPICTemp.DataFormat = cmbxDataFormat.Text;
                        TOPICTemp.Num = GetObjNum().ToString();
                        TOPICTemp.ABoxOffset = objaddr.ToString();
                        foreach (MTopic mt in MqttDoc.Init.TopicList)
                        {//已有对象
                            // Same exclusion for the D region.
                            if (mt.ABoxObj == "D" && mt != ComDevObj)
                            {
                                if (mt.ABoxStartAdder <= TOPICTemp.ABoxStartAdder && TOPICTemp.ABoxStartAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (mt.ABoxStartAdder <= TOPICTemp.ABoxEndAdder && TOPICTemp.ABoxEndAdder <= mt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TOPICTemp.ABoxStartAdder <= mt.ABoxStartAdder && mt.ABoxStartAdder <= TOPICTemp.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TOPICTemp.ABoxStartAdder <= mt.ABoxEndAdder && mt.ABoxEndAdder <= TOPICTemp.ABoxEndAdder)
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
                // Overlap and range messages reach the user with a processing-error prefix added
                // here.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 处理Mqtt对象数据类型字段=====================
        /// </summary>
        /// <returns></returns>
        string GetMqttObjType()
        {
            // The type is read from the list's selected value, so this depends on the list holding
            // the plain strings set in the format handler.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string strMType = cmbxMDataType.SelectedValue.ToString();
                if (strMType == cmbxItm8Byte) return "8";
                if (strMType == cmbxItm9Short) return "9";
                if (strMType == cmbxItm10UShort) return "10";
                if (strMType == cmbxItm12Long) return "12";
                if (strMType == cmbxItm13ULong) return "13";
                if (strMType == cmbxItm15Float) return "15";
            }
            // Thrown when nothing is selected or the value is not one of the six known strings; OK
            // reports it as a processing error.
            throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected")); ;
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 根据数据格式和数据类型计算MQTT，ABox对象数量
        /// </summary>
        /// <returns></returns>
        int GetObjNum()
        {
            // Turns the MQTT object count into device units: the number of format units that the
            // chosen type takes.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string strMType = cmbxMDataType.SelectedValue.ToString();
                // The number box value is cast to int, so very large entries wrap before any check
                // sees them.
                int intNum = (int)nbxObjNum.Number;
                if (strMType == cmbxItm8Byte)
                {
                    return intNum;
                }
                if (strMType == cmbxItm9Short || strMType == cmbxItm10UShort)
                {
                    // A 16-bit type needs two units when the format name contains BYTE, and one
                    // unit for any other format.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                    {
                        return 2 * intNum;
                    }
                    return intNum;
                }
                if (strMType == cmbxItm12Long || strMType == cmbxItm13ULong || strMType == cmbxItm15Float)
                {
                    // A 32-bit type needs 4 BYTE units, 2 WORD units or 1 DWORD unit. For example,
                    // 10 Float objects on WORD give 20.
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4 * intNum;
                        case "WORD":
                            return 2 * intNum;
                        case "DWORD":
                            return intNum;
                        default:
                            break;
                    }
                }
            }
            // Thrown with no type selected or for a pair not handled above, such as a 32-bit type
            // with a format name outside the three listed.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// 确定/更新按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {            
            //参量检查
            string DevOffInt = "";//设备地址偏移量
            int intObjNum = 0;//ModBus对象数量
            string strObjLength = "";//Mqtt对象检查返回
            string ABoxOff = "";//ABox对象偏移量
            // The first try only validates and computes. Any failure shows one message and returns
            // before the topic is touched, so a rejected OK never changes any command.
            try
            {
                OrdNameCheck();//指令名称检查
                StartAddreCheck();//设备地址检查
                // ObjNumCheck runs here as a check and again below to obtain the length string;
                // both calls compute the same value.
                ObjNumCheck();//报文长度检查
                PubTimeCheck();//发布时间检查
                DevOffInt = ParseOffAddr();//转换设备偏移
                intObjNum = GetObjNum();//先地址检查和获取数值，生成对象数量                 
                strObjLength = ObjNumCheck();//数量检查
                // The global allocation flag, not the switch control, decides which allocation
                // path runs.
                if (BoxV2_02.Business.LoadParam.Init.IsAutoAllot)
                {//自动获取
                    ABoxOff = AboxObjOffParse();
                }
                else
                {//手动分配
                    // The manual path checks the number box value for range and overlap and
                    // returns it unchanged when valid.
                    ABoxOff = AboxObjOffParse(nbxAboxOff.Number);
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            try
            {
                if (!IsModify)
                {//新增指令对象
                    // In add mode a new MTopic is built: device and connection fields come from
                    // the device object, and command fields come from the dialog.
                    MTopic OrdTemp = new MTopic();
                    OrdTemp.DeviceName = ComDevObj.DeviceName;//设备名称
                    OrdTemp.Protocol = ComDevObj.Protocol;
                    OrdTemp.ProtocolFileName = ComDevObj.ProtocolFileName;
                    OrdTemp.DeviceStation = ComDevObj.DeviceStation;
                    OrdTemp.NetIP = ComDevObj.NetIP;
                    OrdTemp.NetPort = ComDevObj.NetPort;
                    OrdTemp.SerialNo = ComDevObj.SerialNo;
                    OrdTemp.LinkFlag = ComDevObj.LinkFlag;
                    OrdTemp.HighAndLow = ComDevObj.HighAndLow;

                    OrdTemp.ObjectName = tbxOrdName.Text;
                    OrdTemp.DataFormat = cmbxDataFormat.Text.ToString();
                    // The mapped name comes from the protocol's MapObject name attribute, or from
                    // the data object's own name when that attribute is absent.
                    OrdTemp.ObjName = OrderPrtol.MapObjectName;//设备对象地址映射的Mqtt对象名称
                    OrdTemp.DeviceOffset = DevOffInt;////设备偏移                    
                    OrdTemp.Num = intObjNum.ToString();//对象数量
                    OrdTemp.ShowObjName = cmbxDataObjName.Text;
                    OrdTemp.ABoxOffset = ABoxOff;//ABox对象偏移量
                    OrdTemp.ObjectType = GetMqttObjType();//Mqtt对象类型
                    OrdTemp.ObjectLength = strObjLength;
                    // The protocol's ReadOnly text, compared without regard to case, decides
                    // between RO and RW; any value other than TRUE gives RW.
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") { OrdTemp.CmdType = "RO"; } else { OrdTemp.CmdType = "RW"; }
                    string strtemp;
                    if (OrderPrtol.StartValue != "0")
                    {//将起始地址减出来
                        // Replace removes every occurrence of the start value text from the object
                        // name. For example, name "D1" with start value "1" and address "20" gives
                        // "D-20".
                        strtemp = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        strtemp = cmbxDataObjName.Text;
                    }
                    // The decimal part is added to the display offset only when the decimal list
                    // is enabled, which DevStartAddreRefresh does for 0.1-increment formats.
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        OrdTemp.ShowOffset = strtemp + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        OrdTemp.ShowOffset = strtemp + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    // The region follows the same rule that allocation used: any format containing
                    // BIT goes to M, everything else to D.
                    if (OrdTemp.DataFormat.ToUpper().Contains("BIT"))
                    {//bit类型使用M对象，其余均按D对象
                        OrdTemp.ABoxObj = "M";
                    }
                    else
                    {
                        OrdTemp.ABoxObj = "D";
                    }
                    // Publishing and trigger codes and the value bounds are fixed constants here;
                    // the dialog offers no input for them.
                    OrdTemp.PublishMode = "2";//定时发布
                    OrdTemp.Triggermode = "3";//AB盒触发
                    OrdTemp.Intervaltime = nbxPubTime.Text;
                    OrdTemp.Maxvalue = "0";
                    OrdTemp.Minvalue = "999999";
                    OrdTemp.Numtag = "0";
                    OrdTemp.Timestamp = "FALSE";
                    OrdTemp.Unit = "";
                    // The new command is only added after every check and computation above has
                    // succeeded.
                    MqttDoc.Init.TopicList.Add(OrdTemp);
                }
                else
                {//修改
                    // Modify mode writes straight into the object that was passed in; connection
                    // fields such as station and address are left as they were.
                    ComDevObj.ABoxOffset = ABoxOff;
                    ComDevObj.ObjectName = tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") { ComDevObj.CmdType = "RO"; } else { ComDevObj.CmdType = "RW"; }
                    ComDevObj.DataFormat = cmbxDataFormat.Text.ToString();
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;//设备对象地址映射的Mqtt对象名称
                    ComDevObj.DeviceOffset = DevOffInt;////设备偏移                    
                    ComDevObj.Num = intObjNum.ToString();//对象数量
                    ComDevObj.ShowObjName = cmbxDataObjName.Text;
                    string strtemp;
                    if (OrderPrtol.StartValue != "0")
                    {//将起始地址减出来
                        strtemp = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        strtemp = cmbxDataObjName.Text;
                    }
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = strtemp + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = strtemp + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {//bit类型使用M对象，其余均按D对象
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }

                    ComDevObj.ObjectType = GetMqttObjType();//Mqtt对象类型
                    ComDevObj.ObjectLength = strObjLength;
                    ComDevObj.PublishMode = "2";//定时发布
                    ComDevObj.Triggermode = "3";//AB盒触发
                    ComDevObj.Intervaltime = nbxPubTime.Text;
                    ComDevObj.Maxvalue = "0";
                    ComDevObj.Minvalue = "999999";
                    ComDevObj.Numtag = "0";
                    ComDevObj.Timestamp = "FALSE";
                    ComDevObj.Unit = "";
                }
                // The owning list window, held in S03DataMonit.Winself, is refreshed through its
                // selection handler, called with a fresh object and empty event arguments.
                object s = new object();
                RoutedEventArgs e1 = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(s, e1);
                // The dialog closes only after the command was stored and the list was refreshed;
                // any error there keeps it open.
                this.Close();

            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
                return;
            }
        }
        /// <summary>
        /// 拉伸、关闭小图标
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectemp = sender as Rectangle;
            // The action depends on the clicked rectangle's Name; an unknown name does nothing.
            switch (rectemp.Name)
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
        /// 拖动移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the empty catch
                // absorbs that.
                DragMove();
            }
            catch
            { }
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese texts come from the XAML, so only the English branch replaces captions.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                Title = "Order Config";
                swbtnAutoallot.TextLeft = "Auto Allot";
                swbtnAutoallot.TextRight = "Manually";
                lbTitle.Content = "Communication Order setting";
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAboxOff.Content = "ABox Mapped：";
                mSlbPubTime.Content = "Publish interval：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }
    }
}
