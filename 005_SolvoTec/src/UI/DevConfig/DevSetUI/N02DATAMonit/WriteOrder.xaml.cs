/*
 * Lets the user define one write command for a communication device, linking a source area in the
 * gateway's memory to a target object and address read from the device's protocol XML. The three
 * selection handlers run as a cascade: choosing the source object rebuilds the data-type list,
 * which rebuilds the device-object list, and that one fills OrderPrtol with the protocol's limits
 * for the chosen object. OrderPrtol is the state the later range checks, input filter and address
 * parsing all read. On OK the inputs are checked in a fixed order, then either a new WriteTopic is
 * added to the device or the one passed in is updated in place.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

using SolvoTec.Business.ConfigDoc;
using SolvoTec.Resource;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// WriteOrder.xaml 的交互逻辑
    /// </summary>
    public partial class WriteOrder : Window
    {
        /// <summary>
        /// Device being configured; its ProtocolFileName supplies the protocol XML and its
        /// WriteTopicGroup the existing commands used for numbering.
        /// </summary>
        private ComDevice ComDevObj; /// 设备对象引用
        /// <summary>
        /// In edit mode this is the caller's own object and is changed in place on OK. In new mode
        /// it is only read by OrdNameCheck, and only when IsModify is true.
        /// </summary>
        private WriteTopic WOrderObj = new WriteTopic();
        /// <summary>
        /// Protocol XML loaded at window load. The type nodes under /Info/DataFormat and their
        /// child object nodes drive the device-object list and OrderPrtol.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();     /// 协议的Xml文件读取结构
        private XmlNode DataObjNameNode;                            /// 选择的数据对象节点
        /// <summary>
        /// Type node name parsed from the selected device-object tag, e.g. "WORD" from
        /// "(WORD)-Obj", and stored as the command's DataFormat.
        /// </summary>
        private string ObjDataFormat;                               /// 当前选择的数据对象名称
        /// <summary>
        /// Child object node name parsed from the same tag, e.g. "Obj" from "(WORD)-Obj". It is
        /// used to find the protocol node and to build ShowOffset.
        /// </summary>
        private string Objtypename;
        /// <summary>
        /// Picks the load path (new or edit) and, in OrdNameCheck, lets an unchanged name pass.
        /// </summary>
        private bool IsModify = false;
        /// <summary>
        /// These labels are both the combo box text and the key ParseDataType and ModifyInitShow
        /// use to map to the codes "0" to "8". Both sides compare against these same fields, so a
        /// label may change without breaking the mapping.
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
        /// Limits and mapping for the currently selected device object, refilled by
        /// DevStartAddreRefresh on each device-object change. Values it does not find fall back to
        /// its defaults.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();

        #region 窗口初始化处理
        /// <summary>
        /// 新增指令
        /// </summary>
        /// <param name="device">入参不能为空</param>
        public WriteOrder(ComDevice device)
        {
            // The check runs before InitializeComponent, so a null device means no window is built
            // at all.
            if (device == null) throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));

            // InitializeComponent builds the controls; the combo boxes' SelectionChanged handlers
            // only fire later, when Window_Loaded sets selections.
            InitializeComponent();
            this.ComDevObj = device;
            this.IsModify = false;
        }
        /// <summary>
        /// 编辑指令
        /// </summary>
        public WriteOrder(ComDevice device, WriteTopic wOrder)
        {
            // Edit mode does not null-check its arguments; ModifyInitShow dereferences both.
            InitializeComponent();
            this.ComDevObj = device;
            // The reference is kept, not copied, so edits made on OK show up directly in the
            // device's command list.
            this.WOrderObj = wOrder;
            this.IsModify = true;
        }
        /// <summary>
        /// Loading the protocol and filling controls waits until the window is loaded so the
        /// combo-box cascade runs against existing controls. ModifyInitShow has no catch of its
        /// own, so its exceptions end here and are shown as a message.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    NewAddInitShow();
                }

                // Runs after the fill so the English labels replace the XAML defaults; the
                // combo-box entries are already language-switched through the fields above.
                LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Shared click handler for the title-bar rectangles, switched on the control name. The
        /// markup declares only recCloseWin with this handler.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectObj = sender as Rectangle;
            switch (rectObj.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    this.WindowState = (this.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// DragMove throws InvalidOperationException if the left button is no longer down; the
        /// empty catch lets a quick click on the title bar pass silently.
        /// </summary>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try { this.DragMove(); } catch { }
        }
        #endregion
        #region 数据显示处理
        ///////////////////////数据显示处理////////////////////////
        private void NewAddInitShow()
        {
            // Any failure in loading the protocol is shown as a message, and the window stays open
            // with empty lists.
            try
            {
                XmlProtocolObj = SolvoTec.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // Only fills selections when the document has more than one top-level node;
                // otherwise the combo boxes stay empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataLableNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Selecting index 0 (BIT) starts the cascade: the data type becomes bit, the
                    // device-object list gets the BIT node's children, and OrderPrtol is filled
                    // for the first of them.
                    cmbxABoxObj.SelectedIndex = 0;
                    cmbxDevObj.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// The assignment order matters. Setting the source object first fills the data-type list,
        /// and setting the data type then fills the device-object list, so the IndexOf lookup below
        /// searches an already built list.
        /// </summary>
        private void ModifyInitShow()    //编辑初始化
        {
            // This is reloaded here because the cascade triggered by the assignments below reads
            // XmlProtocolObj.
            XmlProtocolObj = SolvoTec.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

            //显示赋值
            tbxOrdName.Text = WOrderObj.OrderName;                      /// 任务名称
            nbxTime.Text = WOrderObj.TimeCycle;                         /// 寻址间隔（执行周期）
            // Assigning Text here and below is relied on to select the matching item, which is
            // what fires each SelectionChanged handler in the cascade.
            cmbxABoxObj.Text = WOrderObj.ABoxObj;                       /// ABox对象名称
            nbxABoxOff.Text = WOrderObj.ABoxOffset;                     /// ABox对象偏移地址
            nbxObjNum.Text = WOrderObj.ObjNum;                          /// 数据通道个数
            // Inverse of ParseDataType: the stored code "0" to "8" is turned back into the
            // matching label. An unknown code leaves the selection made by the cascade.
            switch (WOrderObj.DataType)                                 /// 显示的数据类型受限于数据点类型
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
            // The saved ShowObjName is the full "(TYPE)-Name" tag, so it matches an item only if
            // the current protocol still has that node.
            int index = cmbxDevObj.Items.IndexOf(WOrderObj.ShowObjName);/// 设备对象名称
            if (index == -1)//当设备名称不是标准通讯协议对象名称，是曾经读取过的设备名称
            {
                cmbxDevObj.Text = WOrderObj.ShowObjName;
            }
            else
            {
                cmbxDevObj.SelectedIndex = index;
            }
            // A saved address such as "12.3" is split at the first dot: "12" goes to the integer
            // box and "3" to the decimal combo box. The decimal combo box only has items if
            // DevStartAddreRefresh enabled it for a 0.1 increment.
            if (WOrderObj.ShowOffsetNum.Contains("."))                  /// 设备对象偏移地址（输入框输入纯数字,与协议设备偏移地址不同）
            {
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum.Substring(0, WOrderObj.ShowOffsetNum.IndexOf("."));
                cmbxDevOffDeci.Text = WOrderObj.ShowOffsetNum.Substring(WOrderObj.ShowOffsetNum.IndexOf(".") + 1);
            }
            else
            {
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum;
            }

        }
        /// <summary>
        /// Only labels and buttons are switched; the combo-box texts come from the
        /// language-switched fields.
        /// </summary>
        private void LanguangeHint()
        {
            if (!MLanguage.IsChinese)            /// 当前界面语言显示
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
                btnOK.Content= "OK";
            }
        }
        #endregion
        #region 窗口事件处理
        /// <summary>
        /// 根据选择的对象名称刷新协议偏移地址范围
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // The outer and inner empty catches mean a malformed tag or protocol node leaves
            // OrderPrtol partly updated, without any message.
            try
            {
                // Cleared first, so a device object without a 0.1 increment never keeps the
                // previous object's decimal entries.
                cmbxDevOffDeci.Items.Clear();
                if (XmlProtocolObj != null)
                {
                    // Throws when the list is empty or cleared (SelectedItem is null); the outer
                    // catch absorbs it.
                    string DataObjNameSelect = cmbxDevObj.SelectedItem.ToString();
                    // Tags are built as "(TYPE)-Name". Splitting at ')' and dropping the first
                    // character gives "TYPE" from "(TYPE" and "Name" from "-Name". A name that
                    // itself contains ')' would be cut short.
                    ObjDataFormat = DataObjNameSelect.Split(')')[0].Substring(1);
                    Objtypename = DataObjNameSelect.Split(')')[1].Substring(1);
                    XmlNode DataLableNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Only the type node whose name exactly equals ObjDataFormat is used; the
                    // break below stops at the first match.
                    foreach (XmlNode xnode in DataLableNode)
                    {
                        try
                        {
                            // Type-level attributes are read first, and each missing attribute
                            // falls back to a default: increment 1, maxDecimalNum 7, maxNumOneCmd
                            // 99999, objectNumScale 2.
                            if (ObjDataFormat == xnode.Name)            /// 根据所选数据类型（BIT或WORD），搜索对象节点
                            {
                                try     ///增量
                                {
                                    OrderPrtol.Increment = xnode.Attributes["increment"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.Increment = "1";
                                }
                                try
                                {
                                    OrderPrtol.MaxDecimalNum = xnode.Attributes["maxDecimalNum"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.MaxDecimalNum = "7";
                                }
                                try
                                {
                                    OrderPrtol.MaxNumOneCmd = xnode.Attributes["maxNumOneCmd"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.MaxNumOneCmd = "99999";
                                }
                                // A maxnum2 attribute, when present, replaces the maxNumOneCmd
                                // value just read; when absent, the earlier value stays.
                                try
                                {
                                    OrderPrtol.MaxNumOneCmd = xnode.Attributes["maxnum2"].Value;
                                }
                                catch { }
                                try
                                {
                                    OrderPrtol.ObjectNumScale = xnode.Attributes["objectNumScale"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.ObjectNumScale = "2";
                                }
                                // Looks for the child object node named Objtypename and reads its
                                // own settings; at most one child is used.
                                foreach (XmlNode childNode in xnode)
                                {
                                    if (childNode.Name == Objtypename)
                                    {
                                        // Child-level increment and maxDecimalNum are read only
                                        // while the increment is still "1", either set so or
                                        // defaulted. A type-level increment such as "0.1"
                                        // therefore takes priority over the child's.
                                        if (OrderPrtol.Increment == "1")
                                        {
                                            try     ///增量
                                            {
                                                OrderPrtol.Increment = childNode.Attributes["increment"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.Increment = "1";
                                            }
                                            try     ///最大小数点位数
                                            {
                                                OrderPrtol.MaxDecimalNum = childNode.Attributes["maxDecimalNum"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.MaxDecimalNum = "7";
                                            }

                                        }
                                        // The child elements ViewPower (number base of the
                                        // address, default "10"), StartValue (default "0") and
                                        // ReadOnly (default "FALSE") are read. A missing element
                                        // throws inside the try and gives the default.
                                        try
                                        {
                                            OrderPrtol.ViewPower = childNode.SelectSingleNode("ViewPower").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ViewPower = "10";
                                        }
                                        try
                                        {
                                            OrderPrtol.StartValue = childNode.SelectSingleNode("StartValue").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.StartValue = "0";
                                        }
                                        try
                                        {
                                            OrderPrtol.ReadOnly = childNode.SelectSingleNode("ReadOnly").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ReadOnly = "FALSE";
                                        }
                                        // MapObject supplies the name written to the command's
                                        // ObjName, defaulting to the child's own name. ValueMin
                                        // and ValueMax come from MapObject as well.
                                        try
                                        {
                                            OrderPrtol.MapObjectName = childNode.SelectSingleNode("MapObject").Attributes["name"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MapObjectName = childNode.Name;
                                        }
                                        try
                                        {
                                            OrderPrtol.ValueMin = childNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ValueMin = "0";
                                        }
                                        // ValueMax defaults to an empty string, which turns off
                                        // the range check in CheckDevOffInt for this object.
                                        try
                                        {
                                            OrderPrtol.ValueMax = childNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ValueMax = "";
                                        }
                                        break;
                                    }
                                }
                                // Checks the address already typed against the new object's range
                                // and resets it to StartValue if it no longer fits.
                                CheckDevOffInt();//判断偏移地址是否越界并做相应修正
                                // Only an increment of exactly "0.1" enables the decimal part.
                                // With the default maxDecimalNum of 7 the combo box offers 0 to 7,
                                // eight entries, and starts at 0.
                                if (OrderPrtol.Increment == "0.1")//判断是否存在小数点输入框并限制输入行为
                                {
                                    cmbxDevOffDeci.Items.Clear();
                                    cmbxDevOffDeci.IsEnabled = true;
                                    // A non-numeric maxDecimalNum throws here; the inner catch
                                    // then leaves the decimal combo box cleared and disabled.
                                    int maxdecimal = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                    for (int n = 0;n<=maxdecimal;n++)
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
                                // Stops after the first type node with the wanted name, so a
                                // duplicate type node in the protocol is ignored.
                                break;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Range check of the typed device address, run on focus loss, on object change and again
        /// during OK validation. Empty text fails only when a range exists.
        /// </summary>
        private bool CheckDevOffInt()       //输入后的主动检测
        {
            // A range applies only when both ValueMin and ValueMax were found; without them any
            // address is accepted.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")      //存在最大值最小值
            {
                if (tbxDevOffInt.Text == "") return false;
                // The text is read in the ViewPower base and parsed as a 64-bit number, then
                // compared inclusively with OrderPrtol's ShowValueMin and ShowValueMax.
                long shownum = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= shownum && shownum <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range value is replaced with StartValue rather than kept. During
                    // OK this overwrites the user's input and the check still reports a failure.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }
        /// <summary>
        /// Returns true when the typed text contains a character not allowed in the current base,
        /// so the caller can block it.
        /// </summary>
        private bool CheckDevOffInput(string strinput)           //输入过程中的数据检测
        {
            // Unknown ViewPower values fall back to decimal digits.
            Regex regex = new Regex("[^0-9]");      //10进制检测
            switch (OrderPrtol.ViewPower)
            {
                case "8": regex = new Regex("[^0-7]"); break;
                case "10": regex = new Regex("[^0-9]"); break;
                case "16": regex = new Regex("[^A-Fa-f0-9]"); break;
            }
            // Example: with ViewPower "8", typing "9" matches [^0-7] and is rejected, while "7"
            // passes. Pasted text is not filtered by this event.
            return regex.IsMatch(strinput);
        }
        #region  控件事件处理
        /// <summary>
        /// Rebuilds the data-type list for the chosen source object. Only BIT (index 0) restricts
        /// it to the bit type; BYTE and WORD both get the eight numeric types.
        /// </summary>
        private void cmbxABoxObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbxObjType.Items.Clear();
            }
            catch { }
            // Any index other than 0, including -1 when nothing is selected, builds the numeric
            // list.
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
                // Index 2 makes ushort the default numeric type; this selection fires
                // cmbxObjType_SelectionChanged, which rebuilds the device-object list.
                cmbxObjType.SelectedIndex = 2;
            }
        }
        /// <summary>
        /// Lists the protocol's device objects that suit the chosen data type, as "(TYPE)-Name"
        /// tags. Clearing the items first also fires CmbxDataObjName_SelectionChanged with no
        /// selection.
        /// </summary>
        private void cmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmbxDevObj.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataLableNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                
                // SelectedValue is null whenever the list has just been cleared by
                // cmbxABoxObj_SelectionChanged, so ToString throws there. The selection made right
                // after the rebuild re-enters this handler with a real value.
                string selecttype = cmbxObjType.SelectedValue.ToString();
                if (selecttype == cmbxItm0Bit)
                {
                    foreach (XmlNode xnodeType in DataLableNode)
                    {
                        try
                        {
                            // For the bit type only the children of the BIT type node are offered;
                            // the match ignores case.
                            if (xnodeType.Name.ToUpper() == "BIT")
                            {
                                foreach (XmlNode xnode in xnodeType)
                                {
                                    string tag = "(" + xnodeType.Name + ")" + "-" + xnode.Name;
                                    this.cmbxDevObj.Items.Add(tag);
                                }
                                break;
                            }
                        }
                        catch { }
                    }

                }
                else
                {
                    // Byte size of the chosen data type: byte 1, short and ushort 2, long, ulong
                    // and float 4, longlong and double 8.
                    int modelevel = 1;                                                      //数据类型大小定义
                    if (selecttype == cmbxItm2Short || selecttype == cmbxItm3UShort)
                    {
                        modelevel = 2;
                    }
                    else if (selecttype == cmbxItm4Long || selecttype == cmbxItm5ULong || selecttype == cmbxItm7Float)
                    {
                        modelevel = 4;
                    }
                    else if (selecttype == cmbxItm6Longlong || selecttype == cmbxItm8Double)
                    {
                        modelevel = 8;
                    }
                    foreach (XmlNode xnodeType in DataLableNode)
                    {
                        try
                        {
                            // Byte size of each protocol type node: BYTE 1, WORD 2, DWORD 4. Any
                            // other name gets 88, larger than every data type, so BIT and unknown
                            // nodes are never offered here.
                            int middlelevel = 88;                                            //数据类型大小比较
                            switch (xnodeType.Name.ToUpper())
                            {
                                case "BYTE": middlelevel = 1; break;
                                case "WORD": middlelevel = 2; break;
                                case "DWORD": middlelevel = 4; break;
                            }
                            // A type node is offered when its size fits the data type. Example:
                            // long (4) lists BYTE, WORD and DWORD objects, short (2) lists BYTE
                            // and WORD, and byte (1) lists only BYTE.
                            if (middlelevel <= modelevel)//（选择对象类型的字节大小小于等于协议偏移类型字节大小） 
                            {
                                foreach (XmlNode xnode in xnodeType)
                                {
                                    string tag = "(" + xnodeType.Name + ")" + "-" + xnode.Name;
                                    this.cmbxDevObj.Items.Add(tag);
                                }
                            }
                        }
                        catch { }
                    }
                }
                // Selecting the first tag fires DevStartAddreRefresh, so OrderPrtol always follows
                // the list. With an empty list the index stays -1.
                cmbxDevObj.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Each change of the device object reloads the protocol limits and resets the decimal
        /// combo box.
        /// </summary>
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
        /// <summary>
        /// Setting Handled to true discards the typed characters before they reach the text box.
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = CheckDevOffInput(e.Text);
        }
        #endregion

        #endregion

        #region 数据处理
        /// <summary>
        /// A name passes when it is not empty, passes StringFormat.IsChineseName02, and is at most
        /// 40 by GetByteLength. Failures are thrown as exceptions for BtnOK_Click to show.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                // No uniqueness check is made against other commands, so duplicate names are
                // accepted.
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 40) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    else if (IsModify && tbxOrdName.Text == WOrderObj.OrderName) return;    /// 编辑时未修改情况下确认修改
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
        /// The cycle must be filled in and lie within 0 to 65535 inclusive.
        /// </summary>
        private void TimeCheck()
        {
            if (nbxTime.Text == "") throw new Exception(MLanguage.Switch("刷新周期不能为空", "The refresh period cannot be empty"));
            // Number is read from the NumberBox; the empty text is rejected on the line before.
            if (nbxTime.Number < 0 || nbxTime.Number> 65535) throw new Exception(MLanguage.Switch("刷新周期超出正常范围", "The refresh cycle is out of the normal range"));
        }
        /// <summary>
        /// Checks the source area and then the device address. The device-address check can reset
        /// the typed address to StartValue as a side effect.
        /// </summary>
        private void StartAddreCheck()
        {
            if(cmbxABoxObj.SelectedIndex!=0 && cmbxABoxObj.SelectedIndex != 1 && cmbxABoxObj.SelectedIndex != 2)
            {
                throw new Exception(MLanguage.Switch("请选择ABox对象类型", "Please select ABox object type"));
            }

            // The source area must stay below 100000: offset 99990 with count 10 reaches 100000
            // and is rejected, while count 9 passes.
            if (nbxABoxOff.Number < 0 || (nbxABoxOff.Number + nbxObjNum.Number) >= 100000 )
            {
                throw new Exception(MLanguage.Switch("ABox地址越界", "ABox address out of bounds"));
            }
            if (nbxABoxOff.Text == "") throw new Exception(MLanguage.Switch("ABox地址不能为空", "The ABox address cannot be empty"));
            // Re-runs the range check so an address that was never focused away from is still
            // checked before saving.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("设备地址越界", "Device address out of bounds"));
        }
        /// <summary>
        /// The object count must be filled in and, after adjustment for the device object's size,
        /// must not exceed the protocol's MaxNumOneCmd. The return value is not used by
        /// BtnOK_Click.
        /// </summary>
        private string ObjNumCheck()    //输入框数据个数检查
        {
            if (this.nbxObjNum.Text == "") throw new Exception(MLanguage.Switch("数据个数不能为空", "The number of data cannot be empty"));

            int objnum = (int)nbxObjNum.Number;
            if (cmbxDevObj.SelectedIndex >= 0)
            {
                // For a DWORD device object the count is halved with integer division before the
                // limit check. Example: 200 becomes 100, and 5 becomes 2.
                if (cmbxDevObj.SelectedValue.ToString().ToUpper().Contains("DWORD"))
                {
                    objnum = objnum / 2;
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("请选择合适的设备对象！","Please select the appropriate equipment object!"));
            }
            // MaxNumOneCmd defaults to 99999 when the protocol gives neither maxNumOneCmd nor
            // maxnum2.
            if (objnum > Convert.ToInt32(this.OrderPrtol.MaxNumOneCmd)) //协议指令限定长度
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量","The number of objects is greater than the protocol limit"));
            }
            return "";
        }

        /// <summary>
        /// Turns the typed device address into the protocol address saved in DeviceOffset: it
        /// shifts the address by StartValue and adds ValueMin, and appends a decimal part only in
        /// the zero-StartValue case.
        /// </summary>
        private string ParseOffAddr()
        {
            string offset = tbxDevOffInt.Text;                      /// 输入字符串
            string SysOffset = PrtolNode.SysConvert(offset, OrderPrtol.ViewPower);      /// 10进制格式
            // When the displayed numbering does not start at 0, its start is subtracted first.
            // Example in base 10: input 10, StartValue 1, ValueMin 100 gives 9 + 100 = "109".
            if (OrderPrtol.StartValue != "0")
            {
                string OldOffset = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);   /// 10进制格式
                // Both values are converted with the same ViewPower base before subtracting, so an
                // input such as hex "1A" with StartValue "10" gives 26 - 16 = 10.
                long offsetValue = Convert.ToInt64(SysOffset) - Convert.ToInt64(OldOffset);             /// 空间大小，不涉及数值大小
                return (offsetValue+ Convert.ToInt64(this.OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // When StartValue is "0", ValueMin is added directly. Example: input 5 with
                // ValueMin 0 gives "5".
                string tempstr = (Convert.ToInt64(SysOffset) + Convert.ToInt64(this.OrderPrtol.ValueMin)).ToString();
                //小数修正
                if (OrderPrtol.Increment == "0.1")
                {
                    // With a 0.1 increment the decimal combo box is appended: input 5 with decimal
                    // 3 gives "5.3". The StartValue branch above never adds a decimal part.
                    return tempstr + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return tempstr;
                }
            }
  
        }
        /// <summary>
        /// Maps the selected data-type label to the code stored in the command, "0" for bit up to
        /// "8" for double. No selection makes SelectedValue null and throws before the final else.
        /// </summary>
        private string ParseDataType()
        {
            string dty = cmbxObjType.SelectedValue.ToString();
            // Matching is by text against the same language-switched fields that filled the list,
            // so it works in both languages.
            if (dty == cmbxItm0Bit)
            {
                return "0";
            }
            else if (dty == cmbxItm1Byte)
            {
                return "1";
            }
            else if (dty == cmbxItm2Short)
            {
                return "2";
            }
            else if (dty == cmbxItm3UShort)
            {
                return "3";
            }
            else if (dty == cmbxItm4Long)
            {
                return "4";
            }
            else if (dty == cmbxItm5ULong)
            {
                return "5";
            }
            else if (dty == cmbxItm6Longlong)
            {
                return "6";
            }
            else if (dty == cmbxItm7Float)
            {
                return "7";
            }
            else if (dty == cmbxItm8Double)
            {
                return "8";
            }
            else throw new Exception("数据类型选择异常");
        }
        #endregion

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseCmdSetWin();
        }
        /// <summary>
        /// Validation runs first, in the order name, cycle, addresses and count, then data type.
        /// The first failure is shown and the dialog stays open for correction.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            /// 数据检查
            string ABoxObjType;
            // StartAddreCheck must run before saving because it can reset the device address,
            // which ParseOffAddr then reads.
            try
            {
                OrdNameCheck();
                TimeCheck();
                StartAddreCheck();
                ObjNumCheck();
                // ABoxObjType holds the data-type code "0" to "8" from ParseDataType, not the BIT,
                // BYTE or WORD source object.
                ABoxObjType = ParseDataType();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            try
            {
                // The two branches set the same fields, one on a new object and one on the edited
                // object, so a field added to one branch needs adding to the other.
                if (!this.IsModify)                               /// 新增指令处理
                {
                    WriteTopic wOrderObj = new WriteTopic();
                    ulong idLong = 0;
                    // The new ID is one more than the highest existing OrderIDLong. Example:
                    // existing IDs 3 and 7 give 8, and an empty group gives 1. Gaps left by
                    // deleted commands are not reused.
                    foreach (WriteTopic odj in this.ComDevObj.WriteTopicGroup)
                    {
                        if (odj.OrderIDLong > idLong) idLong = odj.OrderIDLong;
                    }
                    // Incrementing a value already at ulong.MaxValue wraps to 0 outside a checked
                    // context; the cast to Int64 below then takes the bit pattern as signed.
                    idLong++;

                    wOrderObj.OrderID = StringFormat.FormatNum09((Int64)idLong);/// 编号
                    wOrderObj.OrderName = tbxOrdName.Text;                      /// 名称：用户输入
                    wOrderObj.DataFormat = ObjDataFormat;                       /// 数据类型格式（BIT或WORD），由协议得到
                    wOrderObj.ObjName = OrderPrtol.MapObjectName;               /// 映射对象名称：协议中获取
                    wOrderObj.DeviceOffset = ParseOffAddr();                    /// 偏移地址
                    wOrderObj.ObjNum = nbxObjNum.Text;                          /// 对象数量（WORD则数量一次多1倍）
                    wOrderObj.DataType = ABoxObjType;                           /// ABox对象数据类型

                    wOrderObj.ShowObjName = cmbxDevObj.Text;                    /// 显示对象名称，对象两种类型的，，解析时只取后面的名称
                    string tstr;
                    // The display prefix drops every occurrence of the StartValue text from the
                    // object name. Example: "Y1" with StartValue "1" gives "Y", so the display
                    // becomes "Y-12".
                    if (OrderPrtol.StartValue != "0")   //处理显示值，在开关量中最后一位必须是1，（1，2开关量中无输出0为输出开关，1为开关）
                    {
                        tstr = Objtypename.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        tstr = Objtypename;
                    }
                    // The decimal part is shown only when the decimal combo box is enabled, which
                    // DevStartAddreRefresh ties to a 0.1 increment.
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        wOrderObj.ShowOffset = tstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;   /// 界面显示偏移地址
                    }
                    else
                    {
                        wOrderObj.ShowOffset = tstr + "-" + tbxDevOffInt.Text;                              /// 界面显示偏移地址
                    }
                    
                    wOrderObj.ABoxObj = cmbxABoxObj.Text;                       /// ABox对象名称
                    wOrderObj.ABoxOffset = nbxABoxOff.Text;                     /// ABox偏移地址
                    wOrderObj.TimeCycle = nbxTime.Text;                         /// 写数据周期

                    // The new command is handed to ComDevObj.WriteTopicAdd; nothing is added to
                    // the device's group before every field is set.
                    ComDevObj.WriteTopicAdd(wOrderObj);                         /// 指令处理结构创建
                }
                else                                                  /// 编辑模式处理
                {
                    // Edit mode writes straight into the caller's WriteTopic. OrderID is left
                    // unchanged, and a failure partway through leaves the fields already written
                    // changed.
                    WOrderObj.OrderName = tbxOrdName.Text;                      /// 名称：用户输入
                    WOrderObj.DataFormat = ObjDataFormat;                       /// 数据类型格式（BIT或WORD），由协议得到
                    WOrderObj.ObjName = OrderPrtol.MapObjectName;               /// 映射对象名称：协议中获取
                    WOrderObj.DeviceOffset = ParseOffAddr();                    /// 偏移地址
                    WOrderObj.ObjNum = nbxObjNum.Text;                          /// 对象数量（WORD则数量一次多1倍）
                    WOrderObj.DataType = ABoxObjType;                           /// ABox对象数据类型

                    WOrderObj.ShowObjName = cmbxDevObj.Text;                    /// 显示对象名称，对象两种类型的，，解析时只取后面的名称
                    string tstr;
                    if (OrderPrtol.StartValue != "0")   //处理显示值，在开关量中最后一位必须是1，（1，2开关量中无输出0为输出开关，1为开关）
                    {
                        tstr = Objtypename.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        tstr = Objtypename;
                    }
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        WOrderObj.ShowOffset = tstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;   /// 界面显示偏移地址
                    }
                    else
                    {
                        WOrderObj.ShowOffset = tstr + "-" + tbxDevOffInt.Text;                              /// 界面显示偏移地址
                    }
                    WOrderObj.ABoxObj = cmbxABoxObj.Text;                       /// ABox对象名称
                    WOrderObj.ABoxOffset = nbxABoxOff.Text;                     /// ABox偏移地址
                    WOrderObj.TimeCycle = nbxTime.Text;                         /// 写数据周期
                }
                // The dialog closes only after a successful save. A processing error keeps it open
                // and shows a message instead.
                CloseCmdSetWin();                                               /// 关闭窗口
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        ///  关闭窗口
        /// </summary>
        public void CloseCmdSetWin()
        {
            // Close can throw, for example during an ongoing close; the empty catch ignores it so
            // both buttons simply end here.
            try { this.Close(); }
            catch { }
        }

    }
}
