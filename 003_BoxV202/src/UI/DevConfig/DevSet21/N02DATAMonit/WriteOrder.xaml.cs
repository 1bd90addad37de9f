/*
 * Runs a dialog that creates or edits one write order for a communication device. It loads the
 * device's protocol XML and offers only device objects whose data format fits the chosen data
 * type. It checks names, cycle, addresses and counts against limits read from that XML, then adds
 * a new WriteTopic to the device or updates the one it was given. The constructor used sets
 * IsModify, which picks both the Window_Loaded initialiser and the save path. Selections cascade
 * from box object to data type list, then to device object list, then to DevStartAddreRefresh,
 * which fills the shared OrderPrtol that validation and address parsing read on OK.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;

using System.Xml;
using BoxV2_02.Business;
using BoxV2_02.Resource.ControlSelf;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// WriteOrder.xaml 的交互逻辑
    /// </summary>
    public partial class WriteOrder : Window
    {
        // Data
        private ComDevice ComDevObj = null;
        /// <summary>
        /// Order being edited; in create mode this default instance stays unused and a fresh
        /// WriteTopic is built on OK instead.
        /// </summary>
        private WriteTopic WOrderObj = new WriteTopic();
        /// <summary>
        /// Protocol document for the device, loaded in Window_Loaded; its /Info/DataFormat children
        /// are both the device-object source and the limit source.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();
        private XmlNode DataObjNameNode = null;
        /// <summary>
        /// Format node name and object child name split from the selected device-object text by
        /// DevStartAddreRefresh, later stored in or used to build the saved order.
        /// </summary>
        private string ObjDataFormat;
        private string Objtypename;
        /// <summary>
        /// Selects ModifyInitShow versus NewAddInitShow, the update-in-place versus add branch in
        /// BtnOK_Click, and whether an unchanged name skips the duplicate check.
        /// </summary>
        private bool IsModify = false;
        /// <summary>
        /// Data type labels depend on the language at construction; cmbxObjType holds these strings
        /// and every type check compares by text, so ModifyInitShow, ParseDataType and the width
        /// mapping must use these same fields.
        /// </summary>
        private string cmbxItm0Bit = MLanguage.Switch("bit（位对象）", "bit（Bit object）");
        private string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        private string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        private string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        private string cmbxItm4Long = MLanguage.Switch("long（双字十进制数）", "long（Decimal number）");
        private string cmbxItm5ULong = MLanguage.Switch("ulong（双字无符号数）", "ulong（Unsigned number）");
        private string cmbxItm6Longlong = MLanguage.Switch("longlong（四字十进制数）", "longlong（Decimal number）");
        private string cmbxItm7Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        private string cmbxItm8Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");
        /// <summary>
        /// Limits and mapping for the selected device object, filled only by DevStartAddreRefresh
        /// and then read by CheckDevOffInt, CheckDevOffInput, ObjNumCheck and ParseOffAddr.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();

        //Method
        public WriteOrder(ComDevice device)
        {
            // The check runs before InitializeComponent, so a null device gives the caller an
            // exception and no built window.
            if (device == null) throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));

            InitializeComponent();

            ComDevObj = device;
            IsModify = false;
        }
        public WriteOrder(ComDevice device, WriteTopic wOrder)
        {
            InitializeComponent();

            ComDevObj = device;
            WOrderObj = wOrder;
            IsModify = true;
        }
        /// <summary>
        /// Runs the initialiser for the mode, then relabels for English; any exception from either
        /// is shown as a message and the window stays open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    NewAddInitShow();
                }
                LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            // Dispatches on the Name of the clicked Rectangle, so the names set in XAML must match
            // these case labels.
            switch (rec.Name)
            {
                case "recMinWin": WindowState = WindowState.Minimized; break;
                case "recMaxWin":
                    if (WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    } break;
                case "recCloseWin": Close(); break;
                default: break;
            }
        }
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the empty catch keeps
                // such clicks from escaping the handler.
                DragMove();
            }
            catch { }
        }
        private void NewAddInitShow()
        {
            try
            {
                // Selecting index 0 below fires the selection cascade. Bit is offered, then the
                // BIT device objects are listed, then the first one loads its limits into
                // OrderPrtol.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // The default selections are made only when the loaded document has more than one
                // top-level child node; otherwise the lists stay empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    cmbxABoxObj.SelectedIndex = 0;


                    cmbxDevObj.SelectedIndex = 0;
                }
                
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void ModifyInitShow()
        {
            // Runs without its own try, so a failure here goes to the catch in Window_Loaded.
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            tbxOrdName.Text = WOrderObj.OrderName;
            nbxTime.Text = WOrderObj.TimeCycle;
            // The box object and data type are set before the device object because the
            // device-object list is rebuilt from those two selections.
            cmbxABoxObj.Text = WOrderObj.ABoxObj;
            nbxABoxOff.Text = WOrderObj.ABoxOffset;
            nbxObjNum.Text = WOrderObj.ObjNum;
            // Maps the stored type code "0"–"8" back to its label; an unknown code leaves the data
            // type as it was.
            switch (WOrderObj.DataType)
            {
                case "0": cmbxObjType.Text = cmbxItm0Bit; break;
                case "1": cmbxObjType.Text = cmbxItm1Byte; break;
                case "2": cmbxObjType.Text = cmbxItm2Short; break;
                case "3": cmbxObjType.Text = cmbxItm3UShort; break;
                case "4": cmbxObjType.Text = cmbxItm4Long; break;
                case "5": cmbxObjType.Text = cmbxItm5ULong; break;
                case "6": cmbxObjType.Text = cmbxItm6Longlong; break;
                case "7": cmbxObjType.Text = cmbxItm7Float; break;
                case "8": cmbxObjType.Text = cmbxItm8Double; break;
            }


            // The device object is selected by its full "(format)-name" text when that text is in
            // the rebuilt list; otherwise the text is just shown.
            int SelectSub = cmbxDevObj.Items.IndexOf(WOrderObj.ShowObjName);

            if (SelectSub == -1)
            {
                cmbxDevObj.Text = WOrderObj.ShowObjName;
            }
            else
            {
                cmbxDevObj.SelectedIndex = SelectSub;
            }

            // A stored offset like "12.3" splits into "12" for the integer box and "3" for the
            // decimal combo; an offset with no dot fills only the integer box.
            if (WOrderObj.ShowOffsetNum.Contains("."))
            {
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum.Substring(0, WOrderObj.ShowOffsetNum.IndexOf("."));
                cmbxDevOffDeci.Text = WOrderObj.ShowOffsetNum.Substring(WOrderObj.ShowOffsetNum.IndexOf(".") + 1);
            }
            else
            {
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum;
            }
        }
        private void LanguangeHint()
        {
            // The XAML already carries the Chinese labels, so only the English case needs
            // rewriting.
            if (MLanguage.IsChinese)
            {
                return;
            }
            else
            {
                lbTitle.Content = "Write data order configuration";
                lbDapy2.Content = "ABox source address";
                lbOrdname.Content = "Order Name：";
                lbTime.Content = "Write Cycle：";
                lbABoxObj.Content = "Box Object：";
                lbABoxOff.Content = "Box Address：";
                lbObjNum.Content = "Object Num：";
                lbObjType.Content = "Data Type：";
                lbDapy1.Content = "Target Device address";
                lbDevObj.Content = "Device Object：";
                lbStartAdrr1.Content = "Device Address：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        /// <summary>
        /// Reloads OrderPrtol for the device object now selected and rebuilds the decimal-address
        /// choices. Every failure is swallowed, so a missing node or selection leaves the earlier
        /// OrderPrtol values in place.
        /// </summary>
        private void DevStartAddreRefresh()
        {

            try
            {
                cmbxDevOffDeci.Items.Clear();
                if (XmlProtocolObj != null)
                {
                    // With no selection, SelectedItem is null and the outer catch ends the
                    // refresh.
                    string dataCmbxs = cmbxDevObj.SelectedItem.ToString();
                    // Example: "(Word)-D" splits on ')' into "(Word" and "-D". Substring(1) then
                    // gives ObjDataFormat "Word" and Objtypename "D".
                    ObjDataFormat = dataCmbxs.Split(')')[0].Substring(1);
                    Objtypename = dataCmbxs.Split(')')[1].Substring(1);
                    XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode node in dataFormatNode)
                    {
                        try
                        {
                            // Only the format node named like the selected format is read; a
                            // missing attribute falls back to the default in its catch.
                            if (ObjDataFormat == node.Name)
                            {
                                try
                                {
                                    OrderPrtol.Increment = node.Attributes["increment"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.Increment = "1";
                                }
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
                                // When the format node also has maxnum2, its value replaces the
                                // maxNumOneCmd value read just above; otherwise the earlier value
                                // stays.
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

                                // Looks for the object child with the selected name; only the
                                // first match is used, because of the break below.
                                foreach (XmlNode cnode in node)
                                {
                                    if (cnode.Name == Objtypename)
                                    {



                                        // The object node's increment and decimal limit are read
                                        // only when the format level gave "1", whether read or
                                        // defaulted. For example, a format-level "0.1" ignores the
                                        // child's own values.
                                        if (OrderPrtol.Increment == "1")
                                        {
                                            try
                                            {
                                                OrderPrtol.Increment = cnode.Attributes["increment"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.Increment = "1";
                                            }
                                            try
                                            {
                                                OrderPrtol.MaxDecimalNum = cnode.Attributes["maxDecimalNum"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.MaxDecimalNum = "7";
                                            }
                                        }



                                        try
                                        {
                                            OrderPrtol.ViewPower = cnode.SelectSingleNode("ViewPower").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ViewPower = "10";
                                        }
                                        try
                                        {
                                            OrderPrtol.StartValue = cnode.SelectSingleNode("StartValue").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.StartValue = "0";
                                        }
                                        try
                                        {
                                            OrderPrtol.ReadOnly = cnode.SelectSingleNode("ReadOnly").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ReadOnly = "FALSE";
                                        }
                                        // The name sent to the device comes from MapObject's name
                                        // attribute, or is the object's own name when MapObject or
                                        // the attribute is missing.
                                        try
                                        {
                                            OrderPrtol.MapObjectName = cnode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MapObjectName = cnode.Name;
                                        }
                                        try
                                        {
                                            OrderPrtol.ValueMin = cnode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ValueMin = "0";
                                        }
                                        try
                                        {
                                            OrderPrtol.ValueMax = cnode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                        }
                                        catch
                                        {
                                            // An empty ValueMax makes CheckDevOffInt skip its
                                            // range check entirely.
                                            OrderPrtol.ValueMax = "";
                                        }
                                        break;
                                    }

                                }
                                // Re-checks the address already typed against the newly loaded
                                // range; an out-of-range value is replaced by StartValue.
                                try
                                {
                                    CheckDevOffInt();
                                }
                                catch
                                {
                                }
                                
                                // Only an increment of exactly "0.1" enables decimal addresses.
                                // Example: MaxDecimalNum "7" lists 0 through 7, eight choices,
                                // with 0 selected.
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

                                // Stops after the first format node with the matching name.
                                break;
                            }
                        }
                        catch
                        {
                        }

                    }

                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Returns true when no range is set. Otherwise the text is converted from the ViewPower
        /// base and must lie within ShowValueMin and ShowValueMax, inclusive. On failure it resets
        /// the text to StartValue and returns false.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // Convert.ToInt64 throws on empty or non-numeric text; under BtnOK_Click that
                // reaches the format-check message.
                Int64 devoffInt = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));


                if (OrderPrtol.ShowValueMin <= devoffInt && devoffInt <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;


        }
        /// <summary>
        /// Returns true when the typed text contains a character outside the digit set for
        /// ViewPower, which makes the PreviewTextInput handler swallow it. Example: with ViewPower
        /// "8", typing "9" matches "[^0-7]" and is blocked. Any other ViewPower keeps the decimal
        /// set.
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
        private void cmbxABoxObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing can raise cmbxObjType's handler while no value is selected. The catch
                // keeps that exception from stopping the list rebuild below.
                cmbxObjType.Items.Clear();
            }
            catch { }
            // Index 0 is the Bit box object and offers only the bit type. The others offer byte
            // through double, and index 2 selects ushort, since byte is 0 and short is 1.
            if (cmbxABoxObj.SelectedIndex == 0)
            {
                cmbxObjType.Items.Add(cmbxItm0Bit);
                cmbxObjType.SelectedIndex = 0;
            }
            else
            {
                cmbxObjType.Items.Add(cmbxItm1Byte);
                cmbxObjType.Items.Add(cmbxItm2Short);
                cmbxObjType.Items.Add(cmbxItm3UShort);
                cmbxObjType.Items.Add(cmbxItm4Long);
                cmbxObjType.Items.Add(cmbxItm5ULong);
                cmbxObjType.Items.Add(cmbxItm6Longlong);
                cmbxObjType.Items.Add(cmbxItm7Float);
                cmbxObjType.Items.Add(cmbxItm8Double);
                cmbxObjType.SelectedIndex = 2;
            }
        }
        private void cmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The device-object list is always rebuilt from scratch. Selecting index 0 at the end
            // triggers DevStartAddreRefresh for the first entry.
            cmbxDevObj.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                string CmbxDataTypeSel = cmbxObjType.SelectedValue.ToString();
                // For bit, only children of a format node named BIT (any case) are listed, each
                // shown as "(format)-object".
                if (CmbxDataTypeSel == cmbxItm0Bit)
                {
                    foreach (XmlNode node in dataFormatNode)
                    {
                        try
                        {
                            if (node.Name.ToUpper() == "BIT")
                            {
                                foreach (XmlNode cnode in node)
                                {
                                    string objname = "(" + node.Name + ")-" + cnode.Name;
                                    cmbxDevObj.Items.Add(objname);

                                }
                                break;

                            }
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    // Byte width in bytes of the chosen type: byte 1, short/ushort 2,
                    // long/ulong/float 4, longlong/double 8.
                    int dataWidth = 1;
                    if (CmbxDataTypeSel == cmbxItm2Short || CmbxDataTypeSel == cmbxItm3UShort)
                    {
                        dataWidth = 2;
                    }
                    else if (CmbxDataTypeSel == cmbxItm4Long || CmbxDataTypeSel == cmbxItm5ULong || CmbxDataTypeSel == cmbxItm7Float)
                    {
                        dataWidth = 4;
                    }
                    else if (CmbxDataTypeSel == cmbxItm6Longlong || CmbxDataTypeSel == cmbxItm8Double)
                    {
                        dataWidth = 8;
                    }
                    foreach (XmlNode node in dataFormatNode)
                    {
                        try
                        {
                            // Format names other than BYTE, WORD and DWORD keep 88, which exceeds
                            // every dataWidth, so their objects are never listed for non-bit
                            // types.
                            int candwidth = 88;
                            switch (node.Name.ToUpper())
                            {
                                case "BYTE":
                                    {
                                        candwidth = 1;
                                        break;
                                    }
                                case "WORD":
                                    {
                                        candwidth = 2;
                                        break;
                                    }
                                case "DWORD":
                                    {
                                        candwidth = 4;
                                        break;
                                    }
                            }
                            // A format is offered when its width fits the data type. Example:
                            // short (2) lists BYTE and WORD objects but not DWORD; long (4) lists
                            // all three.
                            if (candwidth <= dataWidth)
                            {


                                foreach (XmlNode cnode in node)
                                {
                                    string objname = "(" + node.Name + ")-" + cnode.Name;
                                    cmbxDevObj.Items.Add(objname);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                cmbxDevObj.SelectedIndex = 0;
            }
        }
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }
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
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled rejects the keystroke before it reaches the text box; only typed
            // text is filtered here.
            e.Handled = CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// Throws a localized message on the first rule broken. The name must be non-empty and pass
        /// IsChineseName02. It must take at most 40 bytes by GetByteLength and must not match an
        /// OrderName in WriteDataDoc.Init.WOrderList.
        /// </summary>
        private void OrdNameCheck()
        {

            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 40) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    // In edit mode an unchanged name is accepted without scanning for duplicates,
                    // so the order is not flagged against itself.
                    if (IsModify && tbxOrdName.Text == WOrderObj.OrderName) return;

                    foreach (WOrder ch in WriteDataDoc.Init.WOrderList)
                    {
                        if (tbxOrdName.Text == ch.OrderName)
                        {
                            if ((!IsModify) || (IsModify && (tbxOrdName.Text != WOrderObj.OrderName)))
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
        private void TimeCheck()
        {
            // The cycle must lie in 0–65535 inclusive.
            if ((nbxTime.Number < 0) || (nbxTime.Number > 65535)) throw new Exception(MLanguage.Switch("刷新周期超出正常范围", "The refresh cycle is out of the normal range"));
        }
        private void StartAddreCheck()
        {
            // The box object must be one of the three XAML items; index -1, meaning no selection,
            // fails.
            if (cmbxABoxObj.SelectedIndex != 0 && cmbxABoxObj.SelectedIndex != 1 && cmbxABoxObj.SelectedIndex != 2) throw new Exception(MLanguage.Switch("请选择ABox对象类型", "Please select ABox object type"));
            // Offset plus count must stay below 100000. Example: offset 99990 with 10 objects sums
            // to 100000 and is rejected.
            if ((nbxABoxOff.Number < 0) || (nbxABoxOff.Number + nbxObjNum.Number >= 100000)) throw new Exception(MLanguage.Switch("ABox地址越界", "ABox address out of bounds"));
            // CheckDevOffInt may also reset the device address to StartValue before this throws.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("设备地址越界", "Device address out of bounds"));
        }
        /// <summary>
        /// Throws when no device object is selected or when the count exceeds MaxNumOneCmd; the
        /// returned empty string is ignored by the caller.
        /// </summary>
        private string ObjNumCheck()
        {
            int checkint = (int)nbxObjNum.Number;
            if (cmbxDevObj.SelectedIndex >= 0)
            {

                // For DWORD objects the count is halved with integer division before the limit
                // check. Example: 9 becomes 4.
                if (cmbxDevObj.SelectedValue.ToString().ToUpper().Contains("DWORD"))
                {
                    checkint = checkint / 2;
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("请选择合适的设备对象！", "Please select the appropriate equipment object!"));
            }

            if (checkint > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }
            return "";
        }
        /// <summary>
        /// 解析设备端地址值，包括进制转换和设备地址偏移
        /// </summary>
        private string ParseOffAddr()
        {
            // Example with StartValue "0": a converted address of 20 plus ValueMin 100 gives
            // "120". With increment "0.1" and decimal 3 it gives "120.3".
            string ObjOffNum = tbxDevOffInt.Text;
            string objaddrInt = PrtolNode.SysConvert(ObjOffNum, OrderPrtol.ViewPower);

            // With a non-zero StartValue the address is rebased. Example: converted 20 minus start
            // 10 plus ValueMin 100 gives "110". This path never appends a decimal part.
            if (OrderPrtol.StartValue != "0")
            {
                string startvalueInt = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 subresult = Convert.ToInt64(objaddrInt) - Convert.ToInt64(startvalueInt);

                return (subresult + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string addrnumout = (Convert.ToInt64(objaddrInt) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    addrnumout = addrnumout + "." + cmbxDevOffDeci.Text;
                }
                return addrnumout;
            }
        }

        /// <summary>
        /// 解析数据类型
        /// </summary>
        private string ParseDataType()
        {
            // Maps the selected label back to the code stored in DataType; the match is by text
            // against the label fields.
            string CmbxDataTypeSel = cmbxObjType.SelectedValue.ToString();
            if (CmbxDataTypeSel == cmbxItm0Bit)
            {
                return "0";

            }
            else if (CmbxDataTypeSel == cmbxItm1Byte)
            {
                return "1";
            }
            else if (CmbxDataTypeSel == cmbxItm2Short)
            {
                return "2";
            }
            else if (CmbxDataTypeSel == cmbxItm3UShort)
            {
                return "3";
            }
            else if (CmbxDataTypeSel == cmbxItm4Long)
            {
                return "4";
            }
            else if (CmbxDataTypeSel == cmbxItm5ULong)
            {
                return "5";
            }
            else if (CmbxDataTypeSel == cmbxItm6Longlong)
            {
                return "6";
            }
            else if (CmbxDataTypeSel == cmbxItm7Float)
            {
                return "7";
            }
            else if (CmbxDataTypeSel == cmbxItm8Double)
            {
                return "8";
            }
            else
                throw new Exception("数据类型选择异常");
        }
        /// <summary>
        /// Public so other code can close the dialog; exceptions raised during closing are
        /// swallowed.
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {

                Close();
            }
            catch
            {

            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseCmdSetWin();
        }
        /// <summary>
        /// All checks run before anything is written. A failed check shows a format message and
        /// returns with the dialog open, leaving the device and the edited order untouched.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string dataType;
            try
            {
                OrdNameCheck();
                TimeCheck();
                StartAddreCheck();
                // ObjNumCheck also runs after StartAddreCheck, so by then OrderPrtol reflects the
                // current device object.
                ObjNumCheck();

                dataType = ParseDataType();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            try
            {
                if (!IsModify)
                {
                    WriteTopic newWOrderObj = new WriteTopic();
                    // The new ID is one above the highest OrderIDLong in the device's group. An
                    // empty group yields 1.
                    ulong maxorderidInt = 0;
                    foreach (WriteTopic chOrder in ComDevObj.WriteTopicGroup)
                    {
                        if (chOrder.OrderIDLong > maxorderidInt)
                        {
                            maxorderidInt = chOrder.OrderIDLong;
                        }
                    }

                    maxorderidInt++;
                    newWOrderObj.OrderID = StringFormat.FormatNum09((long)maxorderidInt);
                    newWOrderObj.OrderName = tbxOrdName.Text;
                    newWOrderObj.DataFormat = ObjDataFormat;

                    newWOrderObj.ObjName = OrderPrtol.MapObjectName;
                    newWOrderObj.DeviceOffset = ParseOffAddr();
                    newWOrderObj.ObjNum = nbxObjNum.Text;
                    newWOrderObj.DataType = dataType;
                    // ShowObjName and ShowOffset keep the text exactly as entered, which
                    // ModifyInitShow reads back to restore the controls.
                    newWOrderObj.ShowObjName = cmbxDevObj.Text;
                    string strbeihoumian;
                    // When StartValue is non-zero, every occurrence of its text is removed from
                    // the object name before building the shown offset.
                    if (OrderPrtol.StartValue != "0")
                    {
                        strbeihoumian = Objtypename.Replace(OrderPrtol.StartValue, "");

                    }
                    else
                    {
                        strbeihoumian = Objtypename;
                    }
                    // The decimal part is appended only when DevStartAddreRefresh enabled
                    // cmbxDevOffDeci, which happens for increment "0.1".
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        newWOrderObj.ShowOffset = strbeihoumian + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        newWOrderObj.ShowOffset = strbeihoumian + "-" + tbxDevOffInt.Text;
                    }

                    newWOrderObj.ABoxObj = cmbxABoxObj.Text;
                    newWOrderObj.ABoxOffset = nbxABoxOff.Text;
                    newWOrderObj.TimeCycle = nbxTime.Text;
                    // The new order reaches the device only through WriteTopicAdd, after every
                    // field is set.
                    ComDevObj.WriteTopicAdd(newWOrderObj);
                }
                else
                {
                    // Edit mode changes the passed WriteTopic in place and keeps its OrderID.
                    WOrderObj.OrderName = tbxOrdName.Text;
                    WOrderObj.DataFormat = ObjDataFormat;
                    WOrderObj.ObjName = OrderPrtol.MapObjectName;
                    WOrderObj.DeviceOffset = ParseOffAddr();
                    WOrderObj.ObjNum = nbxObjNum.Text;
                    WOrderObj.DataType = dataType;
                    WOrderObj.ShowObjName = cmbxDevObj.Text;
                    string strbeihoumian;
                    if (OrderPrtol.StartValue != "0")
                    {
                        strbeihoumian = Objtypename.Replace(OrderPrtol.StartValue, "");

                    }
                    else
                    {
                        strbeihoumian = Objtypename;
                    }
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        WOrderObj.ShowOffset = strbeihoumian + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        WOrderObj.ShowOffset = strbeihoumian + "-" + tbxDevOffInt.Text;
                    }
                    WOrderObj.ABoxObj = cmbxABoxObj.Text;
                    WOrderObj.ABoxOffset = nbxABoxOff.Text;
                    WOrderObj.TimeCycle = nbxTime.Text;
                }
                // The dialog closes only after the save succeeds; a failure shows a
                // data-processing message and leaves it open.
                CloseCmdSetWin();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
