/*
 * Lets the user define one MTopic read command for a device, or edit an existing one, and writes
 * it into MqttDoc.Init.TopicList. On load, the data formats are read from the protocol XML named
 * by ComDevObj.ProtocolFileName. Picking a format fills the data object list and the data type
 * choices; picking a data object loads its address rules into OrderPrtol. On OK, the checks run in
 * a fixed order, then the code derives the device address, object count, length and gateway
 * offset, stores the command and refreshes the monitor page. OrderPrtol and the global
 * LoadParam.Init.IsAutoAllot flag carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// RenlevancmdWin.xaml 的交互逻辑
    /// </summary>
    public partial class RenleVanCmdWin : Window
    {
        /// <summary>
        /// In add mode this is only a template whose device, protocol and connection fields are
        /// copied into the new topic. In edit mode it is the topic already in the list, and
        /// BtnOK_Click overwrites its fields in place.
        /// </summary>
        private MTopic ComDevObj = new MTopic();
        /// <summary>
        /// Replaced by DevComProtocol.GetProtocolXmlObj during initialisation. Every later lookup
        /// walks /Info/DataFormat in this document.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();                             //协议文件对象
        /// <summary>
        /// Set only by the two-argument constructor. It chooses between the add and edit paths in
        /// loading, offset allocation and saving.
        /// </summary>
        private bool IsModify = false;
        /// <summary>
        /// These labels fill cmbxMDataType and are compared by value in GetObjNum, ReturnMqttNum
        /// and GetMqttObjType. They also pair with the numeric codes used in ModifyInitShow, so a
        /// changed label must match in all of those places.
        /// </summary>
        string cmbxItm8Byte = "BOOL";
        string cmbxItm9Short = "INT16";
        string cmbxItm10UShort = "UINT16";
        string cmbxItm11String = "String";
        string cmbxItm12Long = "INT32";
        string cmbxItm13ULong = "UINT32";
        string cmbxItm15Float = "Float";

        /// <summary>
        /// Holds the protocol attributes of the selected format and data object. DataObjNameRefresh
        /// fills the format-level values and DevStartAddreRefresh the object-level ones; the
        /// checks, ParseOffAddr and BtnOK_Click read them, so they are only as current as the last
        /// selection change.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// Add mode: IsModify stays false, so OK appends a new topic built from the values copied
        /// out of mTopic.
        /// </summary>
        public RenleVanCmdWin(MTopic mTopic)
        {
            InitializeComponent();
            this.ComDevObj = mTopic;
        }
        /// <summary>
        /// Edit mode: the value of IsChange is never read, because calling this overload is what
        /// selects modification.
        /// </summary>
        public RenleVanCmdWin(MTopic mTopic, bool IsChange)
        {
            InitializeComponent();
            this.IsModify = true;
            this.ComDevObj = mTopic;
        }
        /// <summary>
        /// The DataFormat element that matched the last format selection, kept by
        /// DataObjNameRefresh.
        /// </summary>
        private XmlNode DataObjNameNode;
        /// <summary>
        /// Turns an object count back into a count of published values, undoing the multiplier in
        /// GetObjNum. For a 16-bit type or String on a BYTE format it halves the count. For a
        /// 32-bit type it divides by 4 on BYTE, by 2 on WORD and leaves it on DWORD. Example: 8
        /// objects as INT32 on BYTE gives 2. Integer division drops remainders, so 5 as INT16 on
        /// BYTE gives 2.
        /// </summary>
        public long ReturnMqttNum(string devObjNum)
        {
            try
            {
                // A non-numeric string makes Convert throw. The catch below shows the message and
                // the method falls through to 0.
                long objNum = Convert.ToInt64(devObjNum);
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    string strType = cmbxMDataType.SelectedValue.ToString();
                    if (strType == cmbxItm8Byte) { return objNum; }
                    else if (strType == cmbxItm9Short || strType == cmbxItm10UShort || strType == cmbxItm11String)
                    {
                        // This is a substring test, while the 32-bit branch below needs the exact
                        // names BYTE, WORD or DWORD.
                        if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                        {
                            return objNum / 2;
                        }
                        return objNum;
                    }
                    else if (strType == cmbxItm12Long || strType == cmbxItm13ULong || strType == cmbxItm15Float)
                    {
                        // Any other format name, or no type selected, falls out of the switch and
                        // returns 0.
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE": 
                                return objNum / 4;
                            case "WORD":
                                return objNum / 2;
                            case "DWORD":
                                return objNum;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("对象数量解析失败：\r\n","Object number resolution failed: \r\n")+ err.Message);
            }
            // Reached when nothing is selected, when the type or format pairs with no branch, and
            // after a parse failure.
            return 0;
        }
        #region 初始化显示
        /// <summary>
        /// Add-mode loading lists every child element of /Info/DataFormat as a format name and then
        /// selects the first one. That selection starts the cascade that fills the object names,
        /// data types and address rules.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName); 
                // The format list is filled only when the protocol document has more than one
                // child node. Otherwise the window stays empty and later checks fail when OK is
                // pressed.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode tempnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // If /Info/DataFormat is missing, tempnode is null and the foreach throws. The
                    // outer catch then shows the message.
                    foreach (XmlNode item in tempnode)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(item.Name);
                        }
                        catch { }
                    }
                    // Setting index 0 raises CmbxDataFormat_SelectionChanged, which has already
                    // selected the first object name by the time the next line runs.
                    cmbxDataFormat.SelectedIndex = 0;
                    cmbxDataObjName.SelectedIndex = 0;
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// Edit-mode loading fills the same format list as add mode, then shows the stored name,
        /// format, object, start address, data type, publish settings and gateway offset of
        /// ComDevObj.
        /// </summary>
        private void ModifyInitShow()
        {
            tbxOrdName.Text = ComDevObj.ObjectName;
            // Unlike NewAddInitShow, this has no try around loading, so a failure here propagates
            // out of Window_Loaded.
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName); 
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode tempnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in tempnode)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(item.Name);
                    }
                    catch { }
                }
                // Format and object name are applied through Text. Any SelectionChanged these
                // assignments raise runs before the data type list is rebuilt below, so the stored
                // type selection is not lost.
                cmbxDataFormat.Text = ComDevObj.DataFormat;
                cmbxDataObjName.Text = ComDevObj.ShowObjName;
                // The stored start address may carry a decimal part. For example, "12.3" puts "12"
                // in the text box and "3" in the decimal combo box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                //显示MQtt对象选项
                cmbxMDataType.Items.Clear();
                // BIT formats only offer BOOL, and the combo box is locked so the single choice
                // cannot be cleared.
                if (ComDevObj.DataFormat.ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm8Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm9Short);
                    cmbxMDataType.Items.Add(cmbxItm10UShort);
                    cmbxMDataType.Items.Add(cmbxItm11String);
                    cmbxMDataType.Items.Add(cmbxItm12Long);
                    cmbxMDataType.Items.Add(cmbxItm13ULong);
                    cmbxMDataType.Items.Add(cmbxItm15Float);
                    // DWORD keeps only the 32-bit types, matching the choices
                    // CmbxDataFormat_SelectionChanged offers, because GetObjNum has no DWORD case
                    // for 16-bit types or String.
                    if (ComDevObj.DataFormat.ToUpper()=="DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm9Short);
                        cmbxMDataType.Items.Remove(cmbxItm10UShort);
                        cmbxMDataType.Items.Remove(cmbxItm11String);
                    }
                }
                // Maps the stored type code back to its label. It is the inverse of
                // GetMqttObjType, and any other code leaves the list with no selection.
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
                    case 11:
                        cmbxMDataType.SelectedItem = cmbxItm11String;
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

                #region MTopicPublishParam
                try
                {
                    // Triggermode "3" selects the timed-publish entry and anything else the
                    // change-publish entry. BtnOK_Click writes these same codes back.
                    if (ComDevObj.Triggermode == "3")
                        cmbxPubMod.SelectedIndex = 1;
                    else
                        cmbxPubMod.SelectedIndex = 0;
                    // Non-numeric stored interval or offset text makes Convert throw. The catch
                    // reports it and leaves the remaining values unset.
                    nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);
                    nbxAboxOff.Number = Convert.ToInt64(ComDevObj.ABoxOffset);
                }
                catch (Exception err)
                {
                    MsgHint.Show(err.Message);
                }
                #endregion
            }
        }
        #endregion
        #region 界面语言显示
        /// <summary>
        /// The markup already carries the Chinese texts, so only the English path has to change
        /// anything.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;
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
            lbPubMod.Content = "Publish Mode: ";
            mSlbPubTime.Content = "Publish interval：";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }
        #endregion
        #region     界面控制函数
        /// <summary>
        /// Order matters here: the fields are filled first, the allocation mode is applied next,
        /// and the language texts last, so they overwrite the defaults from markup.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsModify)
                ModifyInitShow();
            else
                NewAddInitShow();
            //Mqtt对象自动分配地址策略
            if (LoadParam.Init.IsAutoAllot)
            {
                // Status 0 is used with automatic allocation and 2 with manual allocation. The
                // manual offset row is shown only in manual mode, because AboxObjOffParse ignores
                // it otherwise.
                this.swbtnAutoallot.Status = 0;
                this.gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                this.swbtnAutoallot.Status = 2;
                this.gridAboxObj.Visibility = Visibility.Visible;
            }
            LanguangeHint();
        }
        /// <summary>
        /// Acts by the clicked rectangle's Name, so a rectangle wired to this handler with any
        /// other name does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin": this.WindowState = System.Windows.WindowState.Minimized; break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                        this.WindowState = System.Windows.WindowState.Normal;
                    else
                        this.WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin": this.Close(); break;
                default: break;
            }
        }
        /// <summary>
        /// DragMove throws if the left button is no longer down when it runs. The empty catch keeps
        /// that from escaping the event.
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
        /// A disabled text box is greyed and its text cleared, so a field switched off contributes
        /// no leftover input.
        /// </summary>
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
                    tb.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tb.Text = "";
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// Rebuilds the data object list for the selected format. It also loads that format's
        /// increment, maxDecimalNum, maxNumOneCmd and objectNumScale attributes into OrderPrtol,
        /// each with a default when missing.
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the list raises CmbxDataObjName_SelectionChanged with no selected item.
            // DevStartAddreRefresh then fails inside its own empty catch and changes nothing.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode tempnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Throws if no format is selected. The caller, CmbxDataFormat_SelectionChanged,
                // catches it and shows the message.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                foreach (XmlNode item in tempnode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                        {
                            #region 获取DataFormat相关属性
                            try
                            {
                                // The XmlAttributeCollection indexer returns null for a missing
                                // attribute, so .Value throws and the catch stores the default.
                                // The defaults are "1", "7", "99999" and "2".
                                OrderPrtol.Increment = item.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = item.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = item.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = item.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            #endregion

                            // Each child element of the matched format is one selectable data
                            // object, and its element name is what the list shows.
                            DataObjNameNode = item;
                            foreach (XmlNode item_son in item)
                            {
                                cmbxDataObjName.Items.Add(item_son.Name);
                            }
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which loads
                // that object's address rules.
                cmbxDataObjName.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// For the selected format and object, reads ViewPower, StartValue, ReadOnly and the
        /// MapObject name, ValueMin and ValueMax into OrderPrtol. It then rechecks the typed start
        /// address and rebuilds the decimal choices.
        /// </summary>
        private void DevStartAddreRefresh()
        {
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode tempnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in tempnode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                        {
                            foreach (XmlNode item_son in item)
                            {
                                // SelectedItem is null while the object list is being cleared. The
                                // exception lands in the empty catch around the format loop, so
                                // that refresh is skipped silently.
                                if (item_son.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    #region 获取Dev_Object相关属性
                                    try
                                    {
                                        // Each value falls back when its element is missing,
                                        // because SelectSingleNode returns null and the member
                                        // access throws. The defaults are ViewPower "10",
                                        // StartValue "0" and ReadOnly "FALSE". MapObject falls
                                        // back to the element's own name, ValueMin to "0" and
                                        // ValueMax to an empty string.
                                        OrderPrtol.ViewPower = item_son.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = item_son.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = item_son.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        // With no MapObject element, the object's own element name
                                        // becomes the name stored in the topic's ObjName.
                                        OrderPrtol.MapObjectName = item_son.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = item_son.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = item_son.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = item_son.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty ValueMax turns off the range check in
                                        // CheckDevOffInt, so objects without a declared maximum
                                        // accept any start address.
                                        OrderPrtol.ValueMax = "";
                                    }
                                    #endregion
                                    break;
                                }
                            }
                            //检查是否满足取值范围
                            try
                            {
                                CheckDevOffInt();
                            }
                            catch { }
                            //检查是否存在小数数据
                            if (OrderPrtol.Increment == "0.1")
                            {
                                // Only an increment of exactly "0.1" enables decimal addresses.
                                // Any other increment disables and empties the decimal box, and
                                // ParseOffAddr and BtnOK_Click then leave out the fraction.
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                int maxDecimal = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                // The loop is inclusive: the default MaxDecimalNum of "7" gives
                                // the eight choices 0 to 7. A non-numeric value throws into the
                                // surrounding empty catch.
                                for (int i = 0; i <= maxDecimal; i++)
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
        /// Returns true when no range is declared or when the converted start address lies within
        /// OrderPrtol.ShowValueMin to ShowValueMax. Otherwise it resets the text box to StartValue
        /// and returns false, so every call can rewrite the user's input.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text goes through PrtolNode.SysConvert with ViewPower before it is
                // compared. Convert throws if the converted text is empty or not a number, and
                // this method does not catch it.
                long inputdevaddr = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (!(inputdevaddr < OrderPrtol.ShowValueMin || inputdevaddr > OrderPrtol.ShowValueMax))
                    return true;
                else
                {
                    // The reset happens before StartAddreCheck reports the error, so after a
                    // rejected OK the box already shows the object's start value.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }
        /// <summary>
        /// 输入值的合法性验证
        /// </summary>
        /// <param name="strinput">输入文本</param>
        /// <returns>常规的返回false，非法的返回true</returns>
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text contains any character outside the digit set of the
            // current ViewPower. The PreviewTextInput handler turns that into a rejected
            // keystroke.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]");//非数。
            switch (OrderPrtol.ViewPower)
            {
                // For example, with ViewPower "8" typing "8" or "9" is refused, while "16" also
                // lets A–F through in either case. Any other ViewPower keeps the decimal set.
                case "8": regex = new System.Text.RegularExpressions.Regex("[^0-7]"); break;
                case "10": regex = new System.Text.RegularExpressions.Regex("[^0-9]"); break;
                case "16": regex = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]"); break;
            }
            return regex.IsMatch(strinput);
        }
        #endregion
        #region     事件响应函数
        /// <summary>
        /// Writes the choice into the global LoadParam.Init.IsAutoAllot, which Window_Loaded and
        /// BtnOK_Click read, so the mode also carries over to later windows.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue == true)
            {
                // ShowStatue true is treated as automatic allocation, which hides the manual
                // offset row.
                LoadParam.Init.IsAutoAllot = true;
                this.gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                LoadParam.Init.IsAutoAllot = false;
                this.gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// A format change rebuilds the object list first (which also refreshes the address rules),
        /// then sets the gateway area letter and the allowed data types.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataObjNameRefresh();
                string strFormat = cmbxDataFormat.SelectedValue.ToString().ToUpper();
                //Abox基础对象选择D或M
                cmbxMDataType.Items.Clear();
                // Bit data maps to the "M" area with BOOL as the only type. Every other format
                // maps to "D", matching the ABoxObj value BtnOK_Click stores.
                if (strFormat == "BIT")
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
                    cmbxMDataType.Items.Add(cmbxItm11String);
                    cmbxMDataType.Items.Add(cmbxItm12Long);
                    cmbxMDataType.Items.Add(cmbxItm13ULong);
                    cmbxMDataType.Items.Add(cmbxItm15Float);
                    // DWORD drops INT16, UINT16 and String so that GetObjNum always finds a
                    // matching case.
                    if (strFormat == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm9Short);
                        cmbxMDataType.Items.Remove(cmbxItm10UShort);
                        cmbxMDataType.Items.Remove(cmbxItm11String);
                    }
                    // Selecting the first type keeps GetObjNum and GetMqttObjType from failing on
                    // an empty selection.
                    cmbxMDataType.SelectedIndex = 0;
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// The new object's rules are needed before the start address can be checked or converted.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }
        /// <summary>
        /// On leaving the box, an out-of-range address is replaced by StartValue through
        /// CheckDevOffInt's side effect.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckDevOffInt();
            }
            catch { }
        }
        /// <summary>
        /// Marking the event handled drops the typed character before it reaches the text box.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// The interval box is enabled only for timed publishing (index 1). PubTimeCheck still
        /// demands a value from 1 to 65535 in either mode.
        /// </summary>
        private void cmbxPubMod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxPubMod.SelectedIndex == 1)
                    nbxPubTime.IsEnabled = true;
                else
                    nbxPubTime.IsEnabled = false;
            }
            catch { }
        }
        /// <summary>
        /// Clamps any entry above 65535 to 65535, the same upper bound that PubTimeCheck enforces.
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
        #endregion
        #region     输入数据合法性检查检查
        /// <summary>
        /// 指令名称被提交的前合法性检查
        /// </summary>
        /// <returns></returns>
        private void OrdNameCheck()
        {
            // Checks run in this order: empty, allowed characters, byte length over 20, then
            // duplicate. Each failure throws with its localized message, which BtnOK_Click shows.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    // The limit is on byte length from StringFormat.GetByteLength, not on
                    // character count.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }
                    // Keeping the same name while editing skips the duplicate search, which would
                    // otherwise find the topic being edited.
                    if (this.IsModify && tbxOrdName.Text == ComDevObj.ObjectName) { return; }
                    // A name only clashes with a topic of the same DeviceName, so two devices can
                    // each have a command with the same name.
                    foreach (MTopic itm in MqttDoc.Init.TopicList)
                    {
                        if (tbxOrdName.Text == itm.ObjectName && ComDevObj.DeviceName == itm.DeviceName)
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
        /// Fails when CheckDevOffInt rejects the address, which has already reset the text box by
        /// the time the error is shown.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// Returns the object count as the stored ObjectLength after two limits. The count must not
        /// exceed the protocol's MaxNumOneCmd (default 99999), and must be at most 200. For
        /// example, String on a BYTE format gives 100 and passes.
        /// </summary>
        private string ObjNumCheck()
        {
            int objNum = GetObjNum();
            if (objNum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }
            int objLen = 0;
            string itemStr = cmbxDataFormat.Text.ToUpper();
            // All four known formats keep the count unchanged. Any other format name leaves objLen
            // at 0 and is rejected below.
            switch (itemStr)
            {
                case "BIT":
                    objLen = objNum;
                    break;
                case "BYTE":
                    objLen = objNum;
                    break;
                case "WORD":
                    objLen = objNum;
                    break;
                case "DWORD":
                    objLen = objNum;
                    break;
            }
            // GetObjNum never returns 0, so this fires only for an unlisted format name.
            if (objLen == 0)
            {
                throw new Exception(MLanguage.Switch("对象数量选择异常", "Object number selection exception"));
            }
            // The limit is 200 objects, while the message states 400 bytes.
            if (objLen > 200)
            {
                throw new Exception(MLanguage.Switch("单条指令数据长度不能大于400个字节", "The data length of a single order shall not be greater than 400 bytes"));
            }
            return objLen.ToString();
        }
        /// <summary>
        /// Only the range 1–65535 is accepted, whatever the publish mode.
        /// </summary>
        private void PubTimeCheck()
        {
            if (nbxPubTime.Number >= 1 && nbxPubTime.Number <= 65535)
            {
            }
            else
            {
                throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }
        /// <summary>
        /// 以模板中的定义生成实际地址
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            // Builds the stored device address from the typed start address using the object's
            // rules, after both values go through PrtolNode.SysConvert with ViewPower.
            string StrOff = tbxDevOffInt.Text;
            string OffInput = PrtolNode.SysConvert(StrOff, OrderPrtol.ViewPower);
            // When StartValue is not "0", the address is rebased: converted input minus converted
            // StartValue plus ValueMin. For example, converted input 10, start 1 and ValueMin 0
            // store "9". This path never appends a decimal part.
            if (OrderPrtol.StartValue != "0")
            {
                string startStr = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 value = Convert.ToInt64(OffInput) - Convert.ToInt64(startStr);
                return (value + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With StartValue "0", the result is the input plus ValueMin. For example,
                // converted input 12 and ValueMin 100 give "112".
                string valueuint = (Convert.ToInt64(OffInput) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                // With an increment of "0.1", the selected decimal is appended: "112" and decimal
                // "3" give "112.3".
                if (OrderPrtol.Increment == "0.1")
                {
                    //存在小数数据
                    return valueuint + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return valueuint;
                }
            }
        }
        /// <summary>
        /// 设备点位处理
        /// </summary>
        /// <returns></returns>
        //重新计算点位偏移地址
        private string AboxObjOffParse()
        {
            // Picks a gateway offset in the M area for bit formats and in the D area otherwise. It
            // starts at 1000 when nothing above 999 is in use. Otherwise it takes the slot right
            // after the highest end address, or searches for a gap when that would pass
            // LoadParam.Init.ABoxMaxAddr. Every failure is rethrown with a prefix.
            try
            {
                // In add mode every topic in the list counts as occupied. In edit mode (the else
                // branch) the edited topic is left out of the search.
                if (!IsModify)
                {

                    // An empty topic list always gets the start offset "1000".
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        // MaxOffset collects the highest ABoxEndAdder among topics in the same
                        // area. Staying at 0 means the area is still empty.
                        int MaxOffset = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (var item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > MaxOffset)
                                {
                                    MaxOffset = item.ABoxEndAdder;
                                }
                            }
                            // If every end address in the area is 999 or below, the allocation
                            // restarts at 1000.
                            if (MaxOffset <= 999)
                                return "1000";
                            else
                            {
                                // A candidate topic placed right after the highest end, for
                                // example at 1050 when the highest end is 1049, tells whether the
                                // new command would pass the configured maximum.
                                MTopic dataObj = new MTopic();
                                dataObj.ABoxObj = "M";
                                dataObj.DataFormat = "Bit";
                                dataObj.Num = GetObjNum().ToString();
                                dataObj.ABoxOffset = (MaxOffset + 1).ToString();
                                // Only an overflowing candidate triggers the gap search. Otherwise
                                // the slot after MaxOffset is returned as is.
                                if (dataObj.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    // The search list holds copies of the area's topics plus a
                                    // one-object entry at offset 999. That entry acts as a lower
                                    // bound, so a gap just above 999 can also be found.
                                    List<MTopic> clist = new List<MTopic>();
                                    MTopic mTopicDefault = new MTopic();
                                    mTopicDefault.ABoxObj = "M";
                                    mTopicDefault.DataFormat = "Bit";
                                    mTopicDefault.ABoxOffset = "999";
                                    mTopicDefault.Num = "1";
                                    clist.Add(mTopicDefault);
                                    foreach (var item in MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "M")
                                        {
                                            MTopic mTopicAdd = new MTopic();
                                            mTopicAdd.ABoxObj = item.ABoxObj;
                                            mTopicAdd.DataFormat = item.DataFormat;
                                            mTopicAdd.ABoxOffset = item.ABoxOffset;
                                            mTopicAdd.Num = item.Num;
                                            clist.Add(mTopicAdd);
                                        }
                                    }
                                    // List.Sort with the default comparer uses MTopic's own
                                    // comparison, and it throws if MTopic defines none.
                                    clist.Sort();
                                    for (int i = 0; i < clist.Count - 1; i++)
                                    {
                                        // The gap is the next topic's start minus the current
                                        // topic's end. For example, an end at 1009 and a next
                                        // start at 1030 give 21. If that exceeds the new command's
                                        // NumABox, the offset is 1010.
                                        int distence = clist[i + 1].ABoxStartAdder - clist[i].ABoxEndAdder;
                                        if (distence > dataObj.NumABox)
                                        {
                                            return (clist[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap large enough was found, so the command cannot be
                                    // placed.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                // The candidate fits below the maximum, so it is placed right
                                // after the current highest end.
                                return (MaxOffset + 1).ToString();
                            }
                        }
                        else
                        {
                            foreach (var item in MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > MaxOffset)
                                {
                                    MaxOffset = item.ABoxEndAdder;
                                }
                            }
                            // Same rules as the M branch, applied to the D area.
                            if (MaxOffset <= 999)
                                return "1000";
                            else
                            {
                                MTopic dataObj = new MTopic();
                                dataObj.ABoxObj = "D";
                                // The D candidate keeps the chosen format, so its size follows the
                                // format, whereas the M candidate above is always "Bit".
                                dataObj.DataFormat = cmbxDataFormat.Text; ;
                                dataObj.Num = GetObjNum().ToString();
                                dataObj.ABoxOffset = (MaxOffset + 1).ToString();
                                if (dataObj.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> clist = new List<MTopic>();
                                    MTopic mTopicDefault = new MTopic();
                                    mTopicDefault.ABoxObj = "D";
                                    // The D lower-bound entry at 999 uses the "Word" format with
                                    // one object.
                                    mTopicDefault.DataFormat = "Word";
                                    mTopicDefault.ABoxOffset = "999";
                                    mTopicDefault.Num = "1";
                                    clist.Add(mTopicDefault);
                                    foreach (var item in MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "D")
                                        {
                                            MTopic mTopicAdd = new MTopic();
                                            mTopicAdd.ABoxObj = item.ABoxObj;
                                            mTopicAdd.DataFormat = item.DataFormat;
                                            mTopicAdd.ABoxOffset = item.ABoxOffset;
                                            mTopicAdd.Num = item.Num;
                                            clist.Add(mTopicAdd);
                                        }
                                    }
                                    clist.Sort();
                                    for (int i = 0; i < clist.Count - 1; i++)
                                    {
                                        int distence = clist[i + 1].ABoxStartAdder - clist[i].ABoxEndAdder;
                                        if (distence > dataObj.NumABox)
                                        {
                                            return (clist[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (MaxOffset + 1).ToString();
                            }
                        }
                    }
                    else
                        return "1000";
                }
                else
                {
                    // In edit mode, a topic that keeps its format and does not grow in NumABox
                    // keeps its current offset, so no search is needed.
                    MTopic dataObjTemp = new MTopic();
                    dataObjTemp.DataFormat = cmbxDataFormat.Text;
                    dataObjTemp.Num = GetObjNum().ToString();
                    // The format comparison is case-sensitive, against the text stored in
                    // ComDevObj.DataFormat.
                    if (dataObjTemp.NumABox <= ComDevObj.NumABox && (dataObjTemp.DataFormat == ComDevObj.DataFormat))
                        return ComDevObj.ABoxOffset;
                    // With one or no topics in the list, the offset is "1000".
                    if (MqttDoc.Init.TopicList.Count > 1)
                    {
                        int MaxOffset = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (var item in MqttDoc.Init.TopicList)
                            {
                                // In the M area, only the edited topic itself is skipped, by
                                // reference.
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > MaxOffset && item != this.ComDevObj)
                                {
                                    MaxOffset = item.ABoxEndAdder;
                                }
                            }
                            // From here on, the edit-mode M branch follows the same steps as the
                            // add-mode M branch, without the edited topic.
                            if (MaxOffset <= 999)
                                return "1000";
                            else
                            {
                                dataObjTemp.ABoxObj = "M";
                                dataObjTemp.DataFormat = "Bit";
                                dataObjTemp.Num = GetObjNum().ToString();
                                dataObjTemp.ABoxOffset = (MaxOffset + 1).ToString();
                                if (dataObjTemp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> clist = new List<MTopic>();
                                    MTopic mTopicDefault = new MTopic();
                                    mTopicDefault.ABoxObj = "M";
                                    mTopicDefault.DataFormat = "Bit";
                                    mTopicDefault.ABoxOffset = "999";
                                    mTopicDefault.Num = "1";
                                    clist.Add(mTopicDefault);
                                    foreach (var item in MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "M" && item != this.ComDevObj)
                                        {
                                            MTopic mTopicAdd = new MTopic();
                                            mTopicAdd.ABoxObj = item.ABoxObj;
                                            mTopicAdd.DataFormat = item.DataFormat;
                                            mTopicAdd.ABoxOffset = item.ABoxOffset;
                                            mTopicAdd.Num = item.Num;
                                            clist.Add(mTopicAdd);
                                        }
                                    }
                                    clist.Sort();
                                    for (int i = 0; i < clist.Count - 1; i++)
                                    {
                                        int distence = clist[i + 1].ABoxStartAdder - clist[i].ABoxEndAdder;
                                        if (distence > dataObjTemp.NumABox)
                                        {
                                            return (clist[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (MaxOffset + 1).ToString();
                            }
                        }
                        else
                        {
                            foreach (var item in MqttDoc.Init.TopicList)
                            {
                                // In the D area, only the edited topic itself is skipped, by
                                // reference.
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > MaxOffset)
                                {
                                    if (item != this.ComDevObj)
                                    {
                                        MaxOffset = item.ABoxEndAdder;
                                    }
                                }
                            }
                            if (MaxOffset <= 999)
                                return "1000";
                            else
                            {
                                // The candidate reuses dataObjTemp with the D area and the chosen
                                // format, placed right after the highest remaining end.
                                dataObjTemp.ABoxObj = "D";
                                dataObjTemp.DataFormat = cmbxDataFormat.Text; ;
                                dataObjTemp.Num = GetObjNum().ToString();
                                dataObjTemp.ABoxOffset = (MaxOffset + 1).ToString();
                                if (dataObjTemp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> clist = new List<MTopic>();
                                    MTopic mTopicDefault = new MTopic();
                                    mTopicDefault.ABoxObj = "D";
                                    mTopicDefault.DataFormat = "Word";
                                    mTopicDefault.ABoxOffset = "999";
                                    mTopicDefault.Num = "1";
                                    clist.Add(mTopicDefault);
                                    foreach (var item in MqttDoc.Init.TopicList)
                                    {
                                        // The gap search here excludes the edited topic by
                                        // reference, unlike the MaxOffset loop above.
                                        if (item.ABoxObj == "D" && item != this.ComDevObj)
                                        {
                                            MTopic mTopicAdd = new MTopic();
                                            mTopicAdd.ABoxObj = item.ABoxObj;
                                            mTopicAdd.DataFormat = item.DataFormat;
                                            mTopicAdd.ABoxOffset = item.ABoxOffset;
                                            mTopicAdd.Num = item.Num;
                                            clist.Add(mTopicAdd);
                                        }
                                    }
                                    clist.Sort();
                                    for (int i = 0; i < clist.Count - 1; i++)
                                    {
                                        int distence = clist[i + 1].ABoxStartAdder - clist[i].ABoxEndAdder;
                                        if (distence > dataObjTemp.NumABox)
                                        {
                                            return (clist[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (MaxOffset + 1).ToString();
                            }
                        }
                    }
                    else
                        return "1000";
                }
            }
            catch (Exception err)
            {
                // Both the space error and any conversion failure come out with the "Data
                // processing error" prefix. BtnOK_Click adds its own format-check prefix on top.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }
        /// <summary>
        /// Checks a manually entered gateway offset. The value must lie between 0 and 99999, and
        /// the command's range must not overlap any topic in the same M or D area. The offset is
        /// returned unchanged as text.
        /// </summary>
        private string AboxObjOffParse(long objaddr)
        {
            // This range check runs before the try, so its message reaches BtnOK_Click without the
            // "Data processing error" prefix.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                if (!IsModify)
                {
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The new command's range is measured by filling a temporary topic
                            // with the selected format, object count and offset.
                            MTopic topicItem = new MTopic();
                            topicItem.DataFormat = cmbxDataFormat.Text;
                            topicItem.Num = GetObjNum().ToString();
                            topicItem.ABoxOffset = objaddr.ToString();
                            foreach (var topic in MqttDoc.Init.TopicList)
                            {
                                if (topic.ABoxObj == "M")
                                {
                                    // The four tests catch every kind of overlap: the new start
                                    // inside an existing range, the new end inside it, or an
                                    // existing start or end inside the new range. For example, an
                                    // existing 1000–1009 and a new 1005–1006 fail the first test.
                                    if ((topic.ABoxStartAdder <= topicItem.ABoxStartAdder) && (topicItem.ABoxStartAdder <= topic.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topic.ABoxStartAdder <= topicItem.ABoxEndAdder) && (topicItem.ABoxEndAdder <= topic.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topicItem.ABoxStartAdder <= topic.ABoxStartAdder) && (topic.ABoxStartAdder <= topicItem.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topicItem.ABoxStartAdder <= topic.ABoxEndAdder) && (topic.ABoxEndAdder <= topicItem.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // No same-area topic overlaps, so the typed offset is accepted.
                            return objaddr.ToString();
                        }
                        else
                        {
                            MTopic topicItem = new MTopic();
                            topicItem.DataFormat = cmbxDataFormat.Text;
                            topicItem.Num = GetObjNum().ToString();
                            topicItem.ABoxOffset = objaddr.ToString();
                            foreach (var topic in MqttDoc.Init.TopicList)
                            {
                                if (topic.ABoxObj == "D")
                                {
                                    if ((topic.ABoxStartAdder <= topicItem.ABoxStartAdder) && (topicItem.ABoxStartAdder <= topic.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topic.ABoxStartAdder <= topicItem.ABoxEndAdder) && (topicItem.ABoxEndAdder <= topic.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topicItem.ABoxStartAdder <= topic.ABoxStartAdder) && (topic.ABoxStartAdder <= topicItem.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if ((topicItem.ABoxStartAdder <= topic.ABoxEndAdder) && (topic.ABoxEndAdder <= topicItem.ABoxEndAdder))
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                    }
                    else
                        return objaddr.ToString();
                }
                else
                {
                    // Edit mode checks overlap the same way, without the empty-list shortcut.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {
                        MTopic topicItem = new MTopic();
                        topicItem.DataFormat = cmbxDataFormat.Text;
                        topicItem.Num = GetObjNum().ToString();
                        topicItem.ABoxOffset = objaddr.ToString();
                        foreach (var topic in MqttDoc.Init.TopicList)
                        {
                            // The edited topic itself is skipped, so the command does not
                            // collide with its own old range.
                            if (topic.ABoxObj == "M" && topic != this.ComDevObj)
                            {
                                if ((topic.ABoxStartAdder <= topicItem.ABoxStartAdder) && (topicItem.ABoxStartAdder <= topic.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topic.ABoxStartAdder <= topicItem.ABoxEndAdder) && (topicItem.ABoxEndAdder <= topic.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topicItem.ABoxStartAdder <= topic.ABoxStartAdder) && (topic.ABoxStartAdder <= topicItem.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topicItem.ABoxStartAdder <= topic.ABoxEndAdder) && (topic.ABoxEndAdder <= topicItem.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        MTopic topicItem = new MTopic();
                        topicItem.DataFormat = cmbxDataFormat.Text;
                        topicItem.Num = GetObjNum().ToString();
                        topicItem.ABoxOffset = objaddr.ToString();
                        foreach (var topic in MqttDoc.Init.TopicList)
                        {
                            if (topic.ABoxObj == "D" && topic != this.ComDevObj)
                            {
                                if ((topic.ABoxStartAdder <= topicItem.ABoxStartAdder) && (topicItem.ABoxStartAdder <= topic.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topic.ABoxStartAdder <= topicItem.ABoxEndAdder) && (topicItem.ABoxEndAdder <= topic.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topicItem.ABoxStartAdder <= topic.ABoxStartAdder) && (topic.ABoxStartAdder <= topicItem.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if ((topicItem.ABoxStartAdder <= topic.ABoxEndAdder) && (topic.ABoxEndAdder <= topicItem.ABoxEndAdder))
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception err)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }
        /// <summary>
        /// Returns the type code stored in ObjectType: "8" for BOOL, "9" INT16, "10" UINT16, "11"
        /// String, "12" INT32, "13" UINT32 and "15" Float. ModifyInitShow maps the same codes back
        /// to labels.
        /// </summary>
        private string GetMqttObjType()
        {
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string strType = cmbxMDataType.SelectedValue.ToString();
                if (strType == cmbxItm8Byte) return "8";
                else if (strType == cmbxItm9Short) return "9";
                else if (strType == cmbxItm10UShort) return "10";
                else if (strType == cmbxItm11String) return "11";
                else if (strType == cmbxItm12Long) return "12";
                else if (strType == cmbxItm13ULong) return "13";
                else if (strType == cmbxItm15Float) return "15";
            }
            // Also reached if a selected label matches none of the fields, which ends the OK
            // attempt with this message.
            throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }
        #endregion
        #region     用户交互点击
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 获取对象数量
        /// </summary>
        /// <returns></returns>
        private int GetObjNum()
        {
            // Computes how many device objects one value of the chosen type occupies in the chosen
            // format. BOOL counts 1. INT16 and UINT16 count 1, or 2 on a BYTE format. INT32,
            // UINT32 and Float count 4 on BYTE, 2 on WORD and 1 on DWORD. String works the same
            // way as the 16-bit types with a base of 50, so it counts 100 on BYTE.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string strType = cmbxMDataType.SelectedValue.ToString();
                int needObjNum = 1;
                // String is the only type with a base above 1, so its count is 50 or 100.
                if (strType == cmbxItm11String) needObjNum = 50; //字符串默认按50个Byte                    

                if (strType == cmbxItm8Byte) { return needObjNum; }
                else if (strType == cmbxItm9Short || strType == cmbxItm10UShort || strType == cmbxItm11String)
                {
                    // A substring test, so any format name containing BYTE doubles the count.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                    {
                        return 2 * needObjNum;
                    }
                    return needObjNum;
                }
                else if (strType == cmbxItm12Long || strType == cmbxItm13ULong || strType == cmbxItm15Float)
                {
                    // 32-bit types need an exact format name. Any other name falls through to the
                    // exception below.
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4 * needObjNum;
                        case "WORD":
                            return 2 * needObjNum;
                        case "DWORD":
                            return needObjNum;
                    }
                }
            }
            // Thrown when no type is selected or when the type and format match no case. Every
            // caller turns it into a message.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// 指令定制完成并提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            #region 输入数据合法性检查
            // Results are computed inside the try and used only after it succeeds, so the storing
            // code never sees a half-validated input.
            string devAddr;
            #region 过渡赋值规避异常
            int objNum;
            string abaddr;
            string objLen;
            #endregion
            // Any failing check throws, and the catch shows it and keeps the window open. The
            // order matters: the start-address check can reset the address text, which
            // ParseOffAddr reads next.
            try
            {
                OrdNameCheck();                         //名称检查
                StartAddreCheck();                      //设备起始地址检查
                // The first call only validates; its return value is read again below, after the
                // other checks have passed.
                ObjNumCheck();                          //对象数量检查
                PubTimeCheck();                         //发布时间检查
                //地址解析
                devAddr = ParseOffAddr();

                //过渡赋值操作，避免异常，所有转换操作均在此进行
                objNum = GetObjNum();

                // objLen becomes the stored ObjectLength and equals the object count for every
                // accepted format.
                objLen = ObjNumCheck();             //对象定义长度检查
                
                // The global allocation flag, not the row's visibility, decides whether the offset
                // is found automatically or taken from nbxAboxOff.
                if (LoadParam.Init.IsAutoAllot == true)
                {
                    abaddr = AboxObjOffParse();
                }
                else
                {
                    abaddr = AboxObjOffParse(nbxAboxOff.Number);
                }
            }
            catch (Exception err)
            {
                // The window stays open with its inputs so the user can correct them.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + err.Message);
                return;
            }
            #endregion
            #region 数据生成

            try
            {
                // Add mode builds a fresh topic and appends it. Edit mode writes the same values
                // into ComDevObj, which is already in the list.
                if (!IsModify)
                {
                    // The device identity and connection fields come from the template topic
                    // passed to the constructor.
                    MTopic newTopicItem = new MTopic();
                    newTopicItem.DeviceName = ComDevObj.DeviceName;
                    newTopicItem.Protocol = ComDevObj.Protocol;
                    newTopicItem.ProtocolFileName = ComDevObj.ProtocolFileName;
                    newTopicItem.DeviceStation = ComDevObj.DeviceStation;
                    newTopicItem.NetIP = this.ComDevObj.NetIP;
                    newTopicItem.NetPort = this.ComDevObj.NetPort;
                    newTopicItem.SerialNo = this.ComDevObj.SerialNo;
                    newTopicItem.LinkFlag = this.ComDevObj.LinkFlag;
                    newTopicItem.HighAndLow = this.ComDevObj.HighAndLow;

                    newTopicItem.ObjectName = tbxOrdName.Text;
                    newTopicItem.DataFormat = cmbxDataFormat.Text.ToString();
                    // ObjName holds the protocol's MapObject name, while ShowObjName keeps the
                    // name shown in the list.
                    newTopicItem.ObjName = OrderPrtol.MapObjectName;
                    newTopicItem.DeviceOffset = devAddr;
                    newTopicItem.Num = objNum.ToString();
                    newTopicItem.ShowObjName = cmbxDataObjName.Text;
                    newTopicItem.ABoxOffset = abaddr;
                    newTopicItem.ObjectType = GetMqttObjType();
                    newTopicItem.ObjectLength = objLen;
                    //下面是常规属性赋值
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        // The command is read-only only when the object's ReadOnly text is "TRUE"
                        // in any case, otherwise it is read-write.
                        newTopicItem.CmdType = "RO";
                    }
                    else
                    {
                        newTopicItem.CmdType = "RW";
                    }
                    // The shown offset drops the StartValue text from the object name when
                    // StartValue is not "0". For example, name "X1" with start "1" becomes "X".
                    // Every occurrence of that text is removed.
                    string showvalue;
                    if (OrderPrtol.StartValue != "0")
                    {
                        showvalue = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        showvalue = cmbxDataObjName.Text;
                    }
                    // With decimals enabled, "X", "12" and "3" give "X-12.3". Otherwise the
                    // integer part is upper-cased, so hex "1a" shows as "1A".
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        newTopicItem.ShowOffset = showvalue + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        newTopicItem.ShowOffset = showvalue + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    // The area letter follows the format name: BIT formats use the M area and all
                    // others the D area, the same areas searched during allocation.
                    if (newTopicItem.DataFormat.ToUpper().Contains("BIT"))
                    {
                        newTopicItem.ABoxObj = "M";
                    }
                    else
                    {
                        newTopicItem.ABoxObj = "D";
                    }

                    newTopicItem.PublishMode = "2"; //发布方式复位默认为非对称发布

                    if (cmbxPubMod.SelectedIndex == 1)
                        newTopicItem.Triggermode = "3";
                    else
                        newTopicItem.Triggermode = "1";
                    // The interval is stored as the box's text, even when change-publish mode has
                    // the box disabled.
                    newTopicItem.Intervaltime = nbxPubTime.Text;

                    // Fixed values written on every save, so they replace any earlier values of
                    // these fields.
                    newTopicItem.Maxvalue = "0";
                    newTopicItem.Minvalue = "999999";
                    newTopicItem.Numtag = "0";
                    newTopicItem.Timestamp = "FALSE";
                    newTopicItem.Unit = "";

                    //添加点位
                    MqttDoc.Init.TopicList.Add(newTopicItem);
                }
                else
                {
                    // Edit mode: ComDevObj is the list entry itself, so these writes take effect
                    // without re-adding it.
                    ComDevObj.ABoxOffset = abaddr;
                    ComDevObj.ObjectName = tbxOrdName.Text;
                    //下面是常规属性赋值
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        ComDevObj.CmdType = "RO";
                    }
                    else
                    {
                        ComDevObj.CmdType = "RW";
                    }
                    // Format and area letter can change while editing, moving the command between
                    // M and D in later allocations.
                    ComDevObj.DataFormat = cmbxDataFormat.Text.ToString();
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;
                    ComDevObj.DeviceOffset = devAddr;
                    ComDevObj.Num = objNum.ToString();
                    ComDevObj.ShowObjName = cmbxDataObjName.Text;
                    string showvalue;
                    if (OrderPrtol.StartValue != "0")
                    {
                        showvalue = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        showvalue = cmbxDataObjName.Text;
                    }
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = showvalue + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = showvalue + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }
                    // GetMqttObjType can still throw here, and this outer catch reports it. Fields
                    // assigned before that point stay changed.
                    ComDevObj.ObjectType = GetMqttObjType();
                    ComDevObj.ObjectLength = objLen;
                    ComDevObj.PublishMode = "2"; //发布方式复位默认为非对称发布
                    if (cmbxPubMod.SelectedIndex == 1)
                        ComDevObj.Triggermode = "3";
                    else
                        ComDevObj.Triggermode = "1";
                    ComDevObj.Intervaltime = nbxPubTime.Text;

                    ComDevObj.Maxvalue = "0";
                    ComDevObj.Minvalue = "999999";
                    ComDevObj.Numtag = "0";
                    ComDevObj.Timestamp = "FALSE";
                    ComDevObj.Unit = "";
                }

                // Calls the monitor page's selection handler with a new object and new event args,
                // so the page reloads the command list with the stored topic.
                object tempsender = new object();
                RoutedEventArgs e2 = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(tempsender, e2);
                // The window closes only after the topic has been stored and the monitor page
                // refreshed. Any exception before this leaves it open.
                this.Close();
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
            #endregion
        }
        #endregion
    }
}
