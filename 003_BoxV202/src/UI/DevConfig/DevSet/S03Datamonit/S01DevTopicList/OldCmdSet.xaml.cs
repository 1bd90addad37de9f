/*
 * Lets a user add or edit one device communication command and map it into the gateway's M (bit)
 * or D (word) memory. When the page turns visible it loads the device's protocol XML and fills the
 * data-format list. Choosing a format fills the data-object list, and choosing an object loads
 * that object's address rules into OrderPrtol; SelectionChanged events drive this whole chain. On
 * OK the code checks the name, start address and count, converts the typed start address, and
 * picks the memory offset either automatically from the shared OldTopicDoc.Init.TopicList or from
 * the typed address after an overlap check. It then appends a new OldTopic or updates the one
 * passed in, calls the monitoring page and closes the host window; the global
 * LoadParam.Init.IsAutoAllot flag chooses the mapping mode and persists between openings.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.S01DevTopicList
{
    /// <summary>
    /// OldCmdSet.xaml 的交互逻辑
    /// </summary>
    public partial class OldCmdSet : Page
    {
        /// <summary>
        /// Command the page works on. In edit mode it is changed in place on OK; in add mode only
        /// its device, protocol and link fields are copied into the new OldTopic.
        /// </summary>
        private OldTopic ComDevObj = new OldTopic();
        /// <summary>
        /// Protocol description of the device, loaded each time the page turns visible; both
        /// SelectionChanged handlers read its /Info/DataFormat element.
        /// </summary>
        private System.Xml.XmlDocument XmlProtocolObj = new System.Xml.XmlDocument();
        /// <summary>
        /// Rules gathered from the protocol XML for the current selection. The format handler sets
        /// increment, decimal, count and scale limits; the object handler sets radix, start value,
        /// read-only flag, mapped name and value range. The checks and address parsing on OK read
        /// them.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// True only when the two-argument constructor was used. It selects edit-mode
        /// initialisation, the edit branches of both mapping methods and the relaxed duplicate-name
        /// check.
        /// </summary>
        private bool IsModify = false;
        /// <summary>
        /// Set to the XML element of the data format last matched in the format handler.
        /// </summary>
        private System.Xml.XmlNode DataObjNameNode = null;

        /// <summary>
        /// Opens the page for a new command; mTopic supplies the device and protocol fields the new
        /// command inherits.
        /// </summary>
        public OldCmdSet(OldTopic mTopic)
        {
            InitializeComponent();
            this.ComDevObj = mTopic;
        }
        /// <summary>
        /// Opens the page for editing mTopic; any call to this overload sets edit mode, whatever
        /// IsChange holds.
        /// </summary>
        public OldCmdSet(OldTopic mTopic, bool IsChange)
        {
            InitializeComponent();
            IsModify = true;
            this.ComDevObj = mTopic;
        }
        #region 初始化
        #region 页面加载
        /// <summary>
        /// Runs on every visibility change. Initialisation and the auto-allot switch setup happen
        /// only when the page turns visible, while the language labels are applied either way.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                if (IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    NewAddInitShow();
                }

                // The shared auto-allot flag sets the switch state and hides the manual ABox
                // offset row when offsets are assigned automatically, matching the path
                // BtnOK_Click will take.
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
            }
            LanguangeHint();
        }
        /// <summary>
        /// Fills the data-format list for a new command. Any exception while loading or reading the
        /// protocol is shown in a message box and leaves the lists empty.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                XmlProtocolObj = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(OldTopic.PrtcolFileNameOldToNew(ComDevObj.ProtocolName));
                // More than one top-level node is required, such as an XML declaration plus a root
                // element; otherwise the lists stay empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element name under DataFormat becomes one format entry.
                    foreach (XmlNode item in DataFormatNode)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(item.Name);
                        }
                        catch { }
                    }
                    // Selecting the first format raises CmbxDataFormat_SelectionChanged, which
                    // fills the object list and selects its first entry, which in turn raises
                    // CmbxDataObjName_SelectionChanged. OrderPrtol is therefore fully populated
                    // before the user edits anything.
                    cmbxDataFormat.SelectedIndex = 0;
                    cmbxDataObjName.SelectedIndex = 0;
                }
            }
            catch (System.Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }
        /// <summary>
        /// Loads the protocol and fills every control from the command being edited. Unlike
        /// NewAddInitShow it has no catch of its own, so an exception leaves this method.
        /// </summary>
        private void ModifyInitShow()
        {
            tbxOrdName.Text = ComDevObj.OrderName;
            XmlProtocolObj = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(OldTopic.PrtcolFileNameOldToNew(ComDevObj.ProtocolName));
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in DataFormatNode)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(item.Name);
                    }
                    catch { }
                }
                // Order matters here. Setting the format text selects that format, and its handler
                // refills the object list; only then can the object name be matched. The object
                // handler also clears and rebuilds the decimal list, which is why the offset is
                // written after it.
                cmbxDataFormat.Text = ComDevObj.DataFormat;
                cmbxDataObjName.Text = ComDevObj.ShowObjName;
                // The stored offset is split at the first dot: "12.3" puts "12" in the text box
                // and "3" in the decimal list. Without a dot the whole string goes to the text
                // box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                // Count and ABox start are restored last, after the handlers have possibly locked
                // the count box for single-object formats.
                nbxObjNum.Text = ComDevObj.Num;
                nbxAboxOff.Number = ComDevObj.ABoxStartAdder;
            }
        }
        #endregion
        #region 界面语言
        /// <summary>
        /// Keeps the Chinese texts from the XAML and replaces them with English ones when MLanguage
        /// reports a non-Chinese interface.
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
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAddObjType.Content = "Object Num：";
                lbAboxOff.Content = "ABox Mapped：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }
        #endregion
        #region 文本框特性
        /// <summary>
        /// Greys out a disabled text box and clears its text; when the box is enabled again it gets
        /// a transparent background and black border. Errors are shown rather than thrown.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbTemp = sender as TextBox;
                if (tbTemp.IsEnabled)
                {
                    tbTemp.Background = Brushes.Transparent;
                    tbTemp.BorderBrush = Brushes.Black;
                }
                else
                {
                    tbTemp.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));//静止时
                    tbTemp.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbTemp.Text = "";
                }
            }
            catch (System.Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }
        #endregion

        #endregion
        #region 界面操作
        /// <summary>
        /// Sets the shared auto-allot flag from the switch state and shows the manual offset row
        /// only in manual mode. Because the flag is global, it also decides the mode the next time
        /// this page opens.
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
        /// Refills the data-object list for the chosen format and loads that format's limits into
        /// OrderPrtol. It also switches the ABox memory label between M and D.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing first ensures the object list never mixes entries from two formats.
                cmbxDataObjName.Items.Clear();
                if (XmlProtocolObj != null)
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Only the element whose name equals the selected format is used, and the loop
                    // stops after it.
                    OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                    foreach (XmlNode item in DataFormatNode)
                    {
                        try
                        {
                            if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                            {
                                try
                                {
                                    // Each attribute is optional. A missing one makes the indexer
                                    // return null, reading Value throws, and the catch stores the
                                    // default: increment 1, 7 decimals, 99999 objects per command,
                                    // scale 2.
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
                                DataObjNameNode = item;
                                // Each child element of the matched format is one selectable data
                                // object.
                                foreach (XmlNode iteminfo in item)
                                {
                                    cmbxDataObjName.Items.Add(iteminfo.Name);
                                }
                                // When the protocol allows exactly one object per command, the
                                // count box is locked at 1. Any other limit re-enables it.
                                if (OrderPrtol.MaxNumOneCmd == "1")
                                {
                                    nbxObjNum.IsEnabled = false;
                                    nbxObjNum.Number = 1;
                                }
                                else
                                {
                                    nbxObjNum.IsEnabled = true;
                                }
                                break;
                            }
                        }
                        catch { }
                    }
                    // Selecting the first object raises CmbxDataObjName_SelectionChanged, which
                    // loads that object's address rules.
                    cmbxDataObjName.SelectedIndex = 0;
                }
                // A format whose name contains BIT, in any letter case, shows the M label;
                // everything else shows D, matching the test used by saving and placement.
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("BIT"))
                {
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (System.Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }
        /// <summary>
        /// Loads the selected object's address rules into OrderPrtol, re-checks the start address
        /// against them and rebuilds the decimal-part list.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode item in DataFormatNode)
                {
                    try
                    {
                        // Finds the selected format element first, then the object element under
                        // it whose name matches the selected object.
                        if (cmbxDataFormat.SelectedValue.ToString() == item.Name)
                        {
                            foreach (XmlNode iteminfo in item)
                            {
                                if (iteminfo.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    try
                                    {
                                      // Each child is optional and falls back when reading it
                                      // throws. The defaults are radix 10, start value 0,
                                      // read-only FALSE, a mapped name equal to the object's own
                                      // element name, minimum 0 and an empty maximum.
                                      OrderPrtol.ViewPower = iteminfo.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                      OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                      OrderPrtol.StartValue = iteminfo.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                      OrderPrtol.StartValue = "0";

                                    }
                                    try
                                    {
                                      OrderPrtol.ReadOnly = iteminfo.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                      OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                      OrderPrtol.MapObjectName = iteminfo.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                      OrderPrtol.MapObjectName = iteminfo.Name;
                                    }
                                    try
                                    {
                                      OrderPrtol.ValueMin = iteminfo.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                      OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = iteminfo.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                      // An empty maximum makes CheckDevOffInt skip its range test
                                      // altogether.
                                      OrderPrtol.ValueMax = "";
                                    }
                                    break;
                                }
                            }
                            // Re-checks the current start address against the new object's range;
                            // an out-of-range value is replaced by the object's start value.
                            CheckDevOffInt();
                            // With an increment of 0.1 the address gets a decimal part from 0 up
                            // to MaxDecimalNum, so MaxDecimalNum "7" gives the eight entries 0 to
                            // 7. For any other increment the decimal list is emptied and disabled.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int i = 0; i <= Convert.ToInt32(OrderPrtol.MaxDecimalNum); i++)
                                {
                                    cmbxDevOffDeci.Items.Add(i);
                                }
                                // The first decimal entry, 0, is preselected so ParseOffAddr
                                // always has a decimal part to append.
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
        #region 起始地址输入判断
        /// <summary>
        /// Blocks each typed character that the radix rules reject, by marking the input handled
        /// when CheckDevOffInput returns true.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            e.Handled = CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// Repeats the range check once editing ends, so a value outside the object's range is
        /// reset to its start value.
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

        #endregion

        /// <summary>
        /// Closes the host window without touching the command list.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CmdSetWinV200.WinSelf.Close();
        }
        /// <summary>
        /// Validates every input and works out both addresses before changing anything, then adds
        /// or updates the command. Each stage shows its own prefixed error and leaves the page open
        /// on failure.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string devoff;
            int objnum;
            string aboxoff;
            #region 输入合法性验证
            try
            {
                // The checks run in this order: name, start-address range, object count, then
                // conversion of the start address, the count and the ABox offset. The first one
                // that throws stops the rest.
                OrdNameCheck();
                StartAddreCheck();
                ObjNumCheck();
                devoff = ParseOffAddr();
                objnum = GetObjNum();
                // The global auto-allot flag chooses between automatic placement and the
                // overlap-checked manual address typed into nbxAboxOff.
                if (LoadParam.Init.IsAutoAllot)
                {
                    aboxoff = AboxObjOffParse();
                }
                else
                {
                    aboxoff = AboxObjOffParse(nbxAboxOff.Number);
                }
            }
            catch (System.Exception error)
            {
                // Both check errors and placement errors end up here, under one format-checking
                // prefix.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + error.Message);
                return;
            }
            #endregion

            try
            {
                if (IsModify == false)
                {
                    // A new command copies the device connection fields from ComDevObj and takes
                    // its command fields from the controls and from OrderPrtol.
                    OldTopic newOrder = new OldTopic()
                    {
                        DeviceName = ComDevObj.DeviceName,
                        Protocol = ComDevObj.Protocol,
                        ProtocolName = ComDevObj.ProtocolName,
                        DeviceStation = ComDevObj.DeviceStation,
                        NetIP = ComDevObj.NetIP,
                        NetPort = ComDevObj.NetPort,
                        SerialNo = ComDevObj.SerialNo,
                        LinkFlagSDOffset = ComDevObj.LinkFlagSDOffset,
                        OrderName = tbxOrdName.Text,
                        DataFormat = cmbxDataFormat.Text.ToString(),
                        ObjName = OrderPrtol.MapObjectName,
                        DeviceOffset = devoff,
                        Num = objnum.ToString(),
                        ABoxOffset = aboxoff
                    };
                    // Any letter case of TRUE in the protocol's ReadOnly value marks the command
                    // read-only; any other text leaves it writable.
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") { newOrder.ReadOnly = true; } else { newOrder.ReadOnly = false; }
                    // Formats whose name contains BIT map into M memory and all others into D. The
                    // mapping methods use the same test, so the stored memory kind matches the
                    // kind that was searched.
                    if (newOrder.DataFormat.ToUpper().Contains("BIT"))
                    {
                        newOrder.ABoxObj = "M";
                    }
                    else
                    {
                        newOrder.ABoxObj = "D";
                    }
                    newOrder.RefreshShowInfo();
                    // Appending to the shared list makes the new command visible to later overlap,
                    // placement and name checks.
                    OldTopicDoc.Init.TopicList.Add(newOrder);
                }
                else
                {
                    // In edit mode the passed-in object is changed in place; its device and
                    // connection fields stay as they were.
                    ComDevObj.ABoxOffset = aboxoff;
                    ComDevObj.OrderName = tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") { ComDevObj.ReadOnly = true; } else { ComDevObj.ReadOnly = false; }
                    ComDevObj.DataFormat = cmbxDataFormat.Text.ToString();
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;
                    ComDevObj.DeviceOffset = devoff;
                    ComDevObj.Num = objnum.ToString();
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }
                    ComDevObj.RefreshShowInfo();
                }
                // Invokes the monitoring page's ComDevOrder_Selected handler directly with
                // placeholder sender and arguments, then closes the window.
                object selSender = new object();
                RoutedEventArgs selArgs = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(selSender, selArgs);
                CmdSetWinV200.WinSelf.Close();
            }
            catch (System.Exception error)
            {
                // Errors while building or storing the command are shown under a data-processing
                // prefix, and the window stays open.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + error.Message);
                return;
            }
        }
        #endregion
        #region 自定义方法
        /// <summary>
        /// 检查起始地址
        /// </summary>
        /// <returns>检查成功？T：F</returns>
        private bool CheckDevOffInt()
        {
            // The range test runs only when both ValueMin and ValueMax are set. The typed text is
            // converted with the object's radix and compared with ShowValueMin and ShowValueMax,
            // with both bounds included.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax!= "")
            {
                long devoffint = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (!(OrderPrtol.ShowValueMin > devoffint || devoffint > OrderPrtol.ShowValueMax))
                {
                    return true;
                }
                else
                {
                    // With bounds 0 to 255, for example, a converted value of 300 fails: the text
                    // is replaced by StartValue and false is returned, which StartAddreCheck turns
                    // into an error.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 起始地址输入判断
        /// </summary>
        /// <param name="strinput">输入的字符</param>
        /// <returns>ture：不允许输入 false：允许输入</returns>
        private bool CheckDevOffInput(string strinput)
        {
            // Builds a pattern of characters that are not allowed in the current radix, so a match
            // means the input is refused. Radix 8 allows 0-7, radix 16 allows hexadecimal digits
            // in either case, and 10 or any other value allows 0-9. With radix 8, typing 9 matches
            // [^0-7] and is blocked.
            System.Text.RegularExpressions.Regex regexpoct = new System.Text.RegularExpressions.Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    regexpoct = new System.Text.RegularExpressions.Regex("[^0-7]");
                    break;
                case "10":
                    regexpoct = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
                case "16":
                    regexpoct = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
                    break;
            }
            return regexpoct.IsMatch(strinput);
        }
        /// <summary>
        /// 解析起始地址
        /// </summary>
        /// <returns>起始地址</returns>
        private string ParseOffAddr()
        {
            // Turns the typed start address into the device offset that is saved with the command.
            string strTemp = tbxDevOffInt.Text;
            string strNum = PrtolNode.SysConvert(strTemp, OrderPrtol.ViewPower);
            // With a non-zero start value the typed address is rebased: converted value minus
            // converted start value plus ValueMin. If SysConvert gives 20 for the text and 10 for
            // StartValue, and ValueMin is 100, the result is "110"; this path adds no decimal
            // part.
            if (OrderPrtol.StartValue != "0")
            {
                string val = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long intTemp = Convert.ToInt64(strNum) - Convert.ToInt64(val);
                return (intTemp + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // Otherwise ValueMin is simply added, so 20 plus 100 gives "120". With increment
                // 0.1 and decimal 3 selected, the result is "120.3".
                string decTemp = (Convert.ToInt64(strNum) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return decTemp + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return decTemp;
                }
            }
        }
        /// <summary>
        /// 指令映射Abox块
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse()
        {
            // Chooses the ABox offset automatically. The search runs separately for M and D
            // memory, decided by the BIT test on the format name, and every failure is rethrown
            // with a data-processing prefix.
            try
            {
                #region 新增指令
                if (IsModify == false)
                {
                    #region 指令队列大于0
                    // With no commands yet, the first block starts at 1000.
                    if (OldTopicDoc.Init.TopicList.Count > 0)
                    {
                        #region 数据类型定位影响Abox
                        int endOffset = 0;
                        #region 指令数据类型为Bit
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            #region 查找Bit最后一条指令
                            // Finds the highest end address among existing M commands; endOffset
                            // stays 0 when there are none.
                            foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "M" && mTopic.ABoxEndAdder > endOffset)
                                {
                                    endOffset = mTopic.ABoxEndAdder;
                                }
                            }
                            #endregion
                            #region 判断当前指令是否可以继续放在当前Abox块
                            // If nothing of this memory kind ends above 999, placement begins at
                            // 1000.
                            if (endOffset <= 999)
                            {
                                return "1000";
                            }
                            // A probe command placed right after the highest end tests whether the
                            // new block still fits under LoadParam.Init.ABoxMaxAddr. If the last M
                            // command ends at 1015, the probe starts at 1016, and "1016" is
                            // returned when its end stays within the limit.
                            OldTopic tempTopic = new OldTopic();
                            tempTopic.ABoxObj = "M";
                            tempTopic.DataFormat = "Bit";
                            tempTopic.Num = GetObjNum().ToString();
                            tempTopic.ABoxOffset = (endOffset + 1).ToString();
                            if (tempTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                // When appending would pass the limit, the code looks for a gap
                                // between existing commands instead. The list gets an extra
                                // one-object entry at 999 plus copies of every M command, and is
                                // then sorted by OldTopic's own ordering.
                                List<OldTopic> TopicListSort = new List<OldTopic>();
                                var maxTopic = new OldTopic();
                                maxTopic.ABoxObj = "M";
                                maxTopic.DataFormat = "Bit";
                                maxTopic.ABoxOffset = "999";
                                maxTopic.Num = "1";
                                TopicListSort.Add(maxTopic);
                                foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                                {
                                    if (mTopic.ABoxObj == "M")
                                    {
                                        var myBox = new OldTopic();
                                        myBox.ABoxObj = mTopic.ABoxObj;
                                        myBox.DataFormat = mTopic.DataFormat;
                                        myBox.ABoxOffset = mTopic.ABoxOffset;
                                        myBox.Num = mTopic.Num;
                                        TopicListSort.Add(myBox);
                                    }
                                }
                                TopicListSort.Sort();
                                // Adjacent pairs are compared from the start of the sorted list,
                                // up to the final pair, and the first gap wider than the
                                // new block's NumABox wins. An entry ending at 1015 followed by
                                // one starting at 1040 gives a gap of 25, so a block of 10 gets
                                // "1016".
                                for (int i = 0; i < TopicListSort.Count - 1; i++)
                                {
                                    int intGap = TopicListSort[i + 1].ABoxStartAdder - TopicListSort[i].ABoxEndAdder;
                                    if (intGap > tempTopic.NumABox)
                                    {
                                        return (TopicListSort[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // When no gap is wide enough, this space error reaches BtnOK_Click
                                // through the outer catch.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (endOffset + 1).ToString();
                            #endregion

                        }
                        #endregion
                        #region 指令数据类型为Word
                        else
                        {
                            #region 查找Word最后一条指令
                            // The word branch repeats the bit branch with D commands, and its
                            // probe keeps the selected format name instead of a fixed one.
                            foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "D" && mTopic.ABoxEndAdder > endOffset)
                                {
                                    endOffset = mTopic.ABoxEndAdder;
                                }
                            }
                            #endregion
                            #region 判断当前指令是否可以继续放在当前Abox块
                            if (endOffset <= 999)
                            {
                                return "1000";
                            }
                            OldTopic tempTopic = new OldTopic();
                            tempTopic.ABoxObj = "D";
                            tempTopic.DataFormat = cmbxDataFormat.Text;
                            tempTopic.Num = GetObjNum().ToString();
                            tempTopic.ABoxOffset = (endOffset + 1).ToString();
                            if (tempTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<OldTopic> TopicListSort = new List<OldTopic>();
                                var maxTopic = new OldTopic();
                                maxTopic.ABoxObj = "D";
                                maxTopic.DataFormat = "Word";
                                maxTopic.ABoxOffset = "999";
                                maxTopic.Num = "1";
                                TopicListSort.Add(maxTopic);
                                foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                                {
                                    if (mTopic.ABoxObj == "D")
                                    {
                                        var myBox = new OldTopic();
                                        myBox.ABoxObj = mTopic.ABoxObj;
                                        myBox.DataFormat = mTopic.DataFormat;
                                        myBox.ABoxOffset = mTopic.ABoxOffset;
                                        myBox.Num = mTopic.Num;
                                        TopicListSort.Add(myBox);
                                    }
                                }
                                TopicListSort.Sort();
                                for (int i = 0; i < TopicListSort.Count - 1; i++)
                                {
                                    int intGap = TopicListSort[i + 1].ABoxStartAdder - TopicListSort[i].ABoxEndAdder;
                                    if (intGap > tempTopic.NumABox)
                                    {
                                        return (TopicListSort[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (endOffset + 1).ToString();
                            #endregion
                        }
                        #endregion
                        #endregion
                    }
                    #endregion
                    #region 没有指令
                    else
                    {
                        // An empty command list needs no search; the block goes to 1000.
                        return "1000";
                    }
                    #endregion
                }
                #endregion
                #region 修改指令
                else
                {
                    #region 点位数量和类型相同
                    // In edit mode the old offset is kept when the format is unchanged and the new
                    // block needs no more room than the old one, so keeping or shrinking the count
                    // never moves the command.
                    OldTopic tempMyTopic = new OldTopic();
                    tempMyTopic.DataFormat = cmbxDataFormat.Text;
                    tempMyTopic.Num = GetObjNum().ToString();
                    if (tempMyTopic.NumABox <= ComDevObj.NumABox && tempMyTopic.DataFormat == ComDevObj.DataFormat)
                    {
                        return ComDevObj.ABoxOffset;
                    }
                    #endregion
                    #region 数据类型定位影响Abox
                    // Edit mode needs more than one command here, while a new command needs only
                    // more than zero; otherwise placement restarts at 1000.
                    if (OldTopicDoc.Init.TopicList.Count > 1)
                    {
                        int endOffset = 0;
                        #region 指令数据类型为Bit
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            #region 查找Bit最后一条指令
                            foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                            {
                                // The edited command is left out of this search, both by reference
                                // and, while it stays in the M area, by its end address, so its own
                                // old block does not set endOffset. Any other M command that ends
                                // at the same address is then skipped as well.
                                if (mTopic.ABoxObj == "M" && mTopic.ABoxEndAdder > endOffset && mTopic != ComDevObj && (ComDevObj.ABoxObj != "M" || mTopic.ABoxEndAdder != ComDevObj.ABoxEndAdder))
                                {
                                    endOffset = mTopic.ABoxEndAdder;
                                }
                            }
                            #endregion
                            #region 判断当前指令是否可以继续放在当前Abox块
                            if (endOffset <= 999)
                            {
                                return "1000";
                            }
                            tempMyTopic.ABoxObj = "M";
                            tempMyTopic.DataFormat = "Bit";
                            tempMyTopic.Num = GetObjNum().ToString();
                            tempMyTopic.ABoxOffset = (endOffset + 1).ToString();
                            if (tempMyTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<OldTopic> TopicListSort = new List<OldTopic>();
                                var maxTopic = new OldTopic();
                                maxTopic.ABoxObj = "M";
                                maxTopic.DataFormat = "Bit";
                                maxTopic.ABoxOffset = "999";
                                maxTopic.Num = "1";
                                TopicListSort.Add(maxTopic);
                                foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                                {
                                    // The gap list leaves out the edited command by reference
                                    // only.
                                    if (mTopic.ABoxObj == "M" && mTopic != ComDevObj)
                                    {
                                        var myBox = new OldTopic();
                                        myBox.ABoxObj = mTopic.ABoxObj;
                                        myBox.DataFormat = mTopic.DataFormat;
                                        myBox.ABoxOffset = mTopic.ABoxOffset;
                                        myBox.Num = mTopic.Num;
                                        TopicListSort.Add(myBox);
                                    }
                                }
                                TopicListSort.Sort();
                                for (int i = 0; i < TopicListSort.Count - 1; i++)
                                {
                                    int intGap = TopicListSort[i + 1].ABoxStartAdder - TopicListSort[i].ABoxEndAdder;
                                    if (intGap > tempMyTopic.NumABox)
                                    {
                                        return (TopicListSort[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (endOffset + 1).ToString();
                            #endregion

                        }
                        #endregion
                        #region 指令数据类型为Word
                        else
                        {
                            #region 查找Word最后一条指令
                            // Unlike the bit branch, this search counts every D command, including
                            // the one being edited.
                            foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "D" && mTopic.ABoxEndAdder > endOffset)
                                {
                                    endOffset = mTopic.ABoxEndAdder;
                                }
                            }
                            #endregion
                            #region 判断当前指令是否可以继续放在当前Abox块
                            if (endOffset <= 999)
                            {
                                return "1000";
                            }
                            tempMyTopic.ABoxObj = "D";
                            tempMyTopic.DataFormat = cmbxDataFormat.Text;
                            tempMyTopic.Num = GetObjNum().ToString();
                            tempMyTopic.ABoxOffset = (endOffset + 1).ToString();
                            if (tempMyTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<OldTopic> TopicListSort = new List<OldTopic>();
                                var maxTopic = new OldTopic();
                                maxTopic.ABoxObj = "D";
                                maxTopic.DataFormat = "Word";
                                maxTopic.ABoxOffset = "999";
                                maxTopic.Num = "1";
                                TopicListSort.Add(maxTopic);
                                foreach (OldTopic mTopic in OldTopicDoc.Init.TopicList)
                                {
                                    // Here the edited command is left out of the gap list by
                                    // reference.
                                    if (mTopic.ABoxObj == "D" && mTopic != ComDevObj)
                                    {
                                        var myBox = new OldTopic();
                                        myBox.ABoxObj = mTopic.ABoxObj;
                                        myBox.DataFormat = mTopic.DataFormat;
                                        myBox.ABoxOffset = mTopic.ABoxOffset;
                                        myBox.Num = mTopic.Num;
                                        TopicListSort.Add(myBox);
                                    }
                                }
                                TopicListSort.Sort();
                                for (int i = 0; i < TopicListSort.Count - 1; i++)
                                {
                                    int intGap = TopicListSort[i + 1].ABoxStartAdder - TopicListSort[i].ABoxEndAdder;
                                    if (intGap > tempMyTopic.NumABox)
                                    {
                                        return (TopicListSort[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (endOffset + 1).ToString();
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        return "1000";
                    }
                    #endregion
                }
                #endregion
            }
            catch (System.Exception error)
            {
                // Any error from the placement search, including the space error, is rethrown with
                // a data-processing prefix, and BtnOK_Click adds its own prefix in front.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + error.Message);
            }
        }
        /// <summary>
        /// 判断手动起始地址是否合法
        /// </summary>
        /// <param name="objaddr"></param>
        /// <returns></returns>
        private string AboxObjOffParse(long objaddr)
        {
            // Checks a hand-typed ABox offset, which must lie between 0 and 99999; this range test
            // sits before the try, so its message gets no data-processing prefix. The block the
            // offset spans must also not touch any existing command of the same memory kind.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                if (IsModify == false)
                {
                    // With an empty command list, any in-range address is accepted as it is.
                    if (OldTopicDoc.Init.TopicList.Count > 0)
                    {
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The probe takes the typed start and the object count, so its start
                            // and end addresses span the requested block.
                            OldTopic tempMyTopic = new OldTopic();
                            tempMyTopic.DataFormat = cmbxDataFormat.Text;
                            tempMyTopic.Num = GetObjNum().ToString();
                            tempMyTopic.ABoxOffset = objaddr.ToString();
                            foreach (OldTopic mtopic in OldTopicDoc.Init.TopicList)
                            {
                                if (mtopic.ABoxObj == "M")
                                {
                                    // Four tests cover every overlap, ends included: the new start
                                    // inside an existing block, the new end inside it, the
                                    // existing start inside the new block, or the existing end
                                    // inside it. Against an M block 1000 to 1015, a new start of
                                    // 1010 fails the first test, and a block 990 to 1005 fails the
                                    // second.
                                    if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxStartAdder && tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder && tempMyTopic.ABoxEndAdder <= mtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxStartAdder && mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder && mtopic.ABoxEndAdder <= tempMyTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            // No clash was found, so the typed address is returned unchanged as
                            // text.
                            return objaddr.ToString();
                        }
                        else
                        {
                            OldTopic tempMyTopic = new OldTopic();
                            tempMyTopic.DataFormat = cmbxDataFormat.Text;
                            tempMyTopic.Num = GetObjNum().ToString();
                            tempMyTopic.ABoxOffset = objaddr.ToString();
                            foreach (OldTopic mtopic in OldTopicDoc.Init.TopicList)
                            {
                                if (mtopic.ABoxObj == "D")
                                {
                                    if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxStartAdder && tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder && tempMyTopic.ABoxEndAdder <= mtopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxStartAdder && mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder && mtopic.ABoxEndAdder <= tempMyTopic.ABoxEndAdder)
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
                    // In edit mode, the edited command itself is skipped, so it does not clash with
                    // its own old block. This check runs even when the list holds no other commands.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {
                        OldTopic tempMyTopic = new OldTopic();
                        tempMyTopic.DataFormat = cmbxDataFormat.Text;
                        tempMyTopic.Num = GetObjNum().ToString();
                        tempMyTopic.ABoxOffset = objaddr.ToString();
                        foreach (OldTopic mtopic in OldTopicDoc.Init.TopicList)
                        {
                            if (mtopic.ABoxObj == "M" && mtopic != ComDevObj)
                            {
                                if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxStartAdder && tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder && tempMyTopic.ABoxEndAdder <= mtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxStartAdder && mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder && mtopic.ABoxEndAdder <= tempMyTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        OldTopic tempMyTopic = new OldTopic();
                        tempMyTopic.DataFormat = cmbxDataFormat.Text;
                        tempMyTopic.Num = GetObjNum().ToString();
                        tempMyTopic.ABoxOffset = objaddr.ToString();
                        foreach (OldTopic mtopic in OldTopicDoc.Init.TopicList)
                        {
                            if (mtopic.ABoxObj == "D" && mtopic != ComDevObj)
                            {
                                if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxStartAdder && tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder && tempMyTopic.ABoxEndAdder <= mtopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxStartAdder && mtopic.ABoxStartAdder <= tempMyTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (tempMyTopic.ABoxStartAdder <= mtopic.ABoxEndAdder && mtopic.ABoxEndAdder <= tempMyTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }

                }
            }
            catch (System.Exception error)
            {
                // Overlap and counting errors are rethrown with the data-processing prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + error.Message);
            }

        }
        /// <summary>
        /// Casts the count box's Number to int, dropping any fractional part; placement, overlap
        /// and limit checks all use this value.
        /// </summary>
        private int GetObjNum()
        {
            return (int)nbxObjNum.Number;
        }
        #region 界面参数合法性验证
        /// <summary>
        /// Rejects an empty name, one that fails StringFormat.IsChineseName02, one longer than 20
        /// by StringFormat.GetByteLength, and one already used by another command of the same
        /// device.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }
                    // When an edited command keeps its name, the duplicate search is skipped.
                    if (IsModify && tbxOrdName.Text == ComDevObj.OrderName)
                    {
                        return;
                    }
                    else
                    {
                        foreach (OldTopic orditem in OldTopicDoc.Init.TopicList)
                        {
                            // Names only need to be unique per device, so the same name under
                            // another DeviceName is accepted.
                            if (tbxOrdName.Text == orditem.OrderName && ComDevObj.DeviceName == orditem.DeviceName)
                            {
                                throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                            }
                        }
                        return;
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
        /// Turns a failed range check into an error; by then the failing check has already reset
        /// the text box to the start value.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// Compares the count with the protocol's per-command limit, which is 99999 when the format
        /// gives none. A count equal to the limit passes.
        /// </summary>
        private void ObjNumCheck()
        {
            int InputNumTemp = GetObjNum();
            if (InputNumTemp > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }
        }
        #endregion
        #endregion
    }
}
