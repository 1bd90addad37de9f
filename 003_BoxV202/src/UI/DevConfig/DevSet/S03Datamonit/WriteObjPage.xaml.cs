/*
 * Lets the user create or edit a periodic write order that copies a run of ABox registers or
 * switch values to an address on a field device, and checks that address against the device's
 * protocol XML. The constructor used picks the mode, and each time the page becomes visible it
 * loads the protocol and fills the form. The three combo boxes form a cascade: the ABox object
 * choice fills the data type list, the data type fills the device object list from the protocol's
 * DataFormat nodes, and the device object selection reads that object's address limits into
 * OrderPrtol and rebuilds the decimal-part list. OK runs the checks in a fixed order, then either
 * appends a new WOrder to WriteDataDoc.Init.WOrderList or updates the edited one, calls the parent
 * page and closes the host window. ObjDataFormat, Objtypename and OrderPrtol are shared state
 * written by the cascade and read at save time, so they always reflect the last device object
 * selected.
 */
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// WriteObjPage.xaml 的交互逻辑
    /// </summary>
    public partial class WriteObjPage : Page
    {

        /// <summary>
        /// 设备
        /// </summary>
        MTopic ComDevObj = new MTopic();
        /// <summary>
        /// 写指令
        /// </summary>
        Business.ConfigDoc.WOrder WOrderObj = new Business.ConfigDoc.WOrder();
        /// <summary>
        /// 协议xml对象
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// 数据对象名称节点
        /// </summary>
        XmlNode DataObjNameNode;
        /// <summary>
        /// 已修改标志，用于更改时赋值的触发
        /// </summary>
        bool IsModify = false;
        /// <summary>
        /// 写对象_数据格式
        /// </summary>
        string ObjDataFormat;
        /// <summary>
        /// 写对象_数据类型
        /// </summary>
        string Objtypename;

        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm0Bit = MLanguage.Switch("bit（位对象）", "bit（Bit object）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm4Long = MLanguage.Switch("long（双字十进制数）", "long（Decimal number）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm5ULong = MLanguage.Switch("ulong（双字无符号数）", "ulong（Unsigned number）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm6Longlong = MLanguage.Switch("longlong（四字十进制数）", "longlong（Decimal number）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm7Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        /// <summary>
        /// cmbx组件对象类型显示
        /// </summary>
        string cmbxItm8Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");
        /// <summary>
        /// 协议指令值范围
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();

        /// <summary>
        /// 初始化-新建状态下显示界面
        /// </summary>
        private void NewAddInitShow()
        {
            // Any exception from loading the protocol or from the selection cascade is shown as a
            // message instead of escaping the visibility handler.
            try
            {
                // New orders take the protocol file from the device topic passed to the
                // constructor; this document is what the data type and device object lists are
                // later built from.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // Defaults are selected only when the loaded document has more than one child
                // node; otherwise the lists stay empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode Listnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                    // Selecting the first ABox object (switch values) starts the cascade: the data
                    // type list gets only bit, which in turn fills the device object list with the
                    // protocol's BIT objects.
                    cmbxABoxObj.SelectedIndex = 0;//ABox数据对象
                    // Selects the first device object so its address limits are loaded into
                    // OrderPrtol.
                    cmbxDevObj.SelectedIndex = 0;//设备数据对象
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 初始化-修改状态下显示界面
        /// </summary>
        private void ModifyInitShow()
        {
            // Edited orders carry their own protocol file name, so the protocol is reloaded from
            // the order rather than from a device topic.
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(WOrderObj.ProtocolFileName);

            tbxOrdName.Text = WOrderObj.OrderName;
            nbxTime.Text = WOrderObj.TimeCycle;
            // Fields are set in cascade order: each combo box selection refills the next list, so
            // the data type is set after the ABox object, the device object after the data type,
            // and the address parts last so the refresh raised by the device object selection does
            // not overwrite them.
            cmbxABoxObj.Text = WOrderObj.ABoxObj;
            nbxABoxOff.Text = WOrderObj.ABoxOffset;
            nbxObjNum.Text = WOrderObj.ObjNum;

            // Codes "0" to "8" are the same ones ParseDataType produces on save; an unknown code
            // leaves the data type selection as the cascade set it.
            switch (WOrderObj.DataType)//数据类型
            {
                case "0":
                    cmbxObjType.Text = cmbxItm0Bit;
                    break;
                case "1":
                    cmbxObjType.Text = cmbxItm1Byte;
                    break;
                case "2":
                    cmbxObjType.Text = cmbxItm2Short;
                    break;
                case "3":
                    cmbxObjType.Text = cmbxItm3UShort;
                    break;
                case "4":
                    cmbxObjType.Text = cmbxItm4Long;
                    break;
                case "5":
                    cmbxObjType.Text = cmbxItm5ULong;
                    break;
                case "6":
                    cmbxObjType.Text = cmbxItm6Longlong;
                    break;
                case "7":
                    cmbxObjType.Text = cmbxItm7Float;
                    break;
                case "8":
                    cmbxObjType.Text = cmbxItm8Double;
                    break;
            }

            cmbxDevObj.Text = WOrderObj.ShowObjName;//设备对象

            // The stored address keeps an optional decimal part after a dot; for example "120.3"
            // puts "120" in the integer box and "3" in the decimal combo box.
            if (WOrderObj.ShowOffsetNum.Contains("."))//十进制小数点
            {
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum.Substring(0, WOrderObj.ShowOffsetNum.IndexOf("."));
                cmbxDevOffDeci.Text = WOrderObj.ShowOffsetNum.Substring(WOrderObj.ShowOffsetNum.IndexOf(".") + 1);
            }
            else
            {
                // Without a dot the whole value is the integer part and the decimal combo box is
                // left as the device object refresh set it.
                tbxDevOffInt.Text = WOrderObj.ShowOffsetNum;
            }
        }

        /// <summary>
        /// 语言显示刷新
        /// </summary>
        private void LanguangeHint()
        {
            // Chinese text already comes from the XAML, so only the English branch changes the
            // labels.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                lbTitle.Content = "Write data order configuration";
                lbDapy2.Content = "ABox source address";
                lbOrdname.Content = "Order Name：";
                lbTime.Content = "Write Cycle：";
                lbABoxObj.Content = "ABox Object：";
                lbABoxOff.Content = "ABox Address：";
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
        /// 窗口显示
        /// </summary>
        /// <param name="mTopic">关联的MQTT命名协议</param>
        public WriteObjPage(MTopic mTopic)
        {
            InitializeComponent();
            // New-order mode: IsModify stays false, and on save the device's identity and
            // connection details are copied from this topic into the order.
            ComDevObj = mTopic;
        }
        /// <summary>
        /// 窗口显示
        /// </summary>
        /// <param name="wOrder">写指令上下文</param>
        public WriteObjPage(Business.ConfigDoc.WOrder wOrder)
        {
            InitializeComponent();
            // Edit mode: the order is held by reference, and BtnOK_Click changes this same object
            // in place.
            WOrderObj = wOrder;
            IsModify = true;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every change to visible, so the form is refilled each time the page is shown
            // again and any unsaved input is replaced.
            if (this.IsVisible)
            {
                if (IsModify) { ModifyInitShow(); } else { NewAddInitShow(); }

                LanguangeHint();
            }
        }


        /// <summary>
        /// 设备起始地址刷新
        /// </summary>
        private void DevStartAddreRefresh()
        {
            try
            {
                // Cleared first so that a failure later in this method leaves no stale decimal
                // choices from the previous device object.
                cmbxDevOffDeci.Items.Clear();

                if (XmlProtocolObj != null)
                {
                    // Device object items are built as "(FORMAT)-NAME" by
                    // cmbxObjType_SelectionChanged; splitting "(WORD)-X" at ")" gives "(WORD" and
                    // "-X", and dropping the first character of each yields ObjDataFormat "WORD"
                    // and Objtypename "X". With no item selected the exception is swallowed by the
                    // outer catch and OrderPrtol keeps its previous values.
                    string objtype = cmbxDevObj.SelectedItem.ToString();
                    ObjDataFormat = objtype.Split(')')[0].Substring(1);
                    Objtypename = objtype.Split(')')[1].Substring(1);


                    XmlNode Listnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                    // Only the DataFormat child whose element name equals the format is used; the
                    // break at the end of the match stops the search after it.
                    foreach (XmlNode node in Listnode)
                    {
                        try
                        {
                            if (ObjDataFormat == node.Name)//对象类型BIT,BYTE,WORD,DWORD
                            {
                                #region 获取全协议数据指令的共有性
                                // Each attribute is read in its own try: a missing attribute makes
                                // the indexer return null, the Value access throws, and the catch
                                // supplies that attribute's default without affecting the others.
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
                                    // Without a "maxNumOneCmd" attribute the per-command object
                                    // limit defaults to 99999.
                                    OrderPrtol.MaxNumOneCmd = "99999";
                                }
                                try
                                {
                                    // When a "maxnum2" attribute is present it replaces the value
                                    // read from "maxNumOneCmd"; when absent, the earlier value is
                                    // kept.
                                    OrderPrtol.MaxNumOneCmd = node.Attributes["maxnum2"].Value;
                                }
                                catch
                                { }
                                try
                                {
                                    OrderPrtol.ObjectNumScale = node.Attributes["objectNumScale"].Value;
                                }
                                catch
                                {
                                    OrderPrtol.ObjectNumScale = "2";
                                }
                                #endregion

                                #region 获取数据对象的个性
                                // Object-level settings come from the child element whose name
                                // equals Objtypename; the break after it ends the search.
                                foreach (XmlNode node2 in node)//遍历对象类型BIT,BYTE,WORD,DWORD下的对象集合
                                {
                                    if (node2.Name == Objtypename)//对象类型下的对象名称
                                    {
                                        // The object's own increment and maxDecimalNum are read
                                        // only when the format-level increment is "1", including
                                        // the default; a format that declares another increment
                                        // keeps its format-level values for all its objects.
                                        if (OrderPrtol.Increment == "1")
                                        {
                                            try
                                            {
                                                OrderPrtol.Increment = node2.Attributes["increment"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.Increment = "1";
                                            }
                                            try
                                            {
                                                OrderPrtol.MaxDecimalNum = node2.Attributes["maxDecimalNum"].Value;
                                            }
                                            catch
                                            {
                                                OrderPrtol.MaxDecimalNum = "7";
                                            }
                                        }
                                        //从数据对象类型当取其值
                                        //进制
                                        try
                                        {
                                            // ViewPower is the number base used for typing and
                                            // converting the address; it defaults to decimal.
                                            OrderPrtol.ViewPower = node2.SelectSingleNode("ViewPower").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ViewPower = "10";
                                        }
                                        //起始值
                                        try
                                        {
                                            // StartValue is the first address as shown to the
                                            // user; ParseOffAddr subtracts it when it is not "0",
                                            // and CheckDevOffInt writes it back into the box on a
                                            // range failure.
                                            OrderPrtol.StartValue = node2.SelectSingleNode("StartValue").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.StartValue = "0";
                                        }
                                        //只读标志
                                        try
                                        {
                                            OrderPrtol.ReadOnly = node2.SelectSingleNode("ReadOnly").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ReadOnly = "FALSE";//默认读写
                                        }
                                        #region 数据映射节点，先这样定义
                                        try
                                        {
                                            // MapObjectName becomes the saved ObjName; when no
                                            // MapObject element exists the object's own element
                                            // name is used.
                                            OrderPrtol.MapObjectName = node2.SelectSingleNode("MapObject").Attributes["name"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MapObjectName = node2.Name;
                                        }
                                        try
                                        {
                                            OrderPrtol.ValueMin = node2.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                        }
                                        catch
                                        {
                                            OrderPrtol.ValueMin = "0";
                                        }
                                        try
                                        {
                                            OrderPrtol.ValueMax = node2.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;

                                        }
                                        catch
                                        {
                                            // An empty ValueMax turns off the range check in
                                            // CheckDevOffInt, so objects without MapObject limits
                                            // accept any address.
                                            OrderPrtol.ValueMax = "";
                                        }
                                        #endregion
                                        break;
                                    }
                                }
                                #endregion

                                #region 显示数据
                                //起始地址分为两部分显示，整数部分和小数部分
                                CheckDevOffInt();

                                //小数后面的选项控制
                                if (OrderPrtol.Increment == "0.1")//当数据为BYTE型以上时，可以有小数点
                                {
                                    // With increment "0.1" the address has a decimal part from 0
                                    // to MaxDecimalNum inclusive; for example MaxDecimalNum "7"
                                    // gives choices 0 to 7 with 0 preselected.
                                    cmbxDevOffDeci.Items.Clear();
                                    cmbxDevOffDeci.IsEnabled = true;
                                    for (int i3 = 0, maxDeci = Convert.ToInt32(OrderPrtol.MaxDecimalNum); i3 <= maxDeci; i3++)
                                    {
                                        cmbxDevOffDeci.Items.Add(i3);
                                    }
                                    cmbxDevOffDeci.SelectedIndex = 0;
                                }
                                else//当数组为BIT型时，小数点后面的下拉框为不可操作状态，采用默认值
                                {
                                    // Otherwise the decimal combo is emptied and disabled;
                                    // BtnOK_Click checks IsEnabled to decide whether the shown
                                    // address gets a decimal part.
                                    cmbxDevOffDeci.Items.Clear();
                                    cmbxDevOffDeci.IsEnabled = false;
                                }
                                #endregion

                                break;
                            }
                        }
                        catch { }
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// 整数部分起始地址控制
        /// </summary>
        /// <returns></returns>
        private bool CheckDevOffInt()
        {
            // The range is checked only when both limits are known; ValueMax is empty when the
            // protocol gives no MapObject limit.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text is converted from the protocol's base (ViewPower) before it is
                // compared with ShowValueMin and ShowValueMax, both bounds inclusive.
                long val1;
                try
                {
                    val1 = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                }
                catch
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
                if (OrderPrtol.ShowValueMin <= val1 && val1 <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // Out-of-range input is replaced with the protocol start value and false is
                    // returned; StartAddreCheck turns false into an error message, while the
                    // LostFocus handler ignores the result.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }
        /// <summary>
        /// 设备起始地址的显示限制
        /// </summary>
        /// <param name="strinput"></param>
        /// <returns></returns>
        private bool CheckDevOffInput(string strinput)
        {
            Regex re;
            // Returns true when the input holds any character outside the digits of the address
            // base, and PreviewTextInput then marks the event handled so the character is
            // rejected. With base "8", typing "9" matches "[^0-7]" and is blocked; letters A to F
            // pass only for base "16"; unknown bases fall back to decimal digits.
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
                    re = new Regex("[^0-9]");
                    break;
            }
            return re.IsMatch(strinput);
        }

        /// <summary>
        /// ABox对象类型的下拉改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxABoxObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Removes the previous ABox object's data type choices before the list is rebuilt.
            try { cmbxObjType.Items.Clear(); } catch { }
            // Index 0 is the switch-value object, which can only carry bits; both register objects
            // get the same eight numeric types.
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
                // Index 2 preselects ushort (byte is 0, short is 1); setting the selection raises
                // cmbxObjType_SelectionChanged, which rebuilds the device object list.
                cmbxObjType.SelectedIndex = 2;
            }
        }
        /// <summary>
        /// 数据类型下拉框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The device object list is always rebuilt from scratch for the newly selected data
            // type.
            cmbxDevObj.Items.Clear();

            if (XmlProtocolObj != null)
            {
                XmlNode Listnode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                // The items are plain strings, so SelectedValue is the display text, compared with
                // the same localized fields that filled the list.
                string selectstr = cmbxObjType.SelectedValue.ToString();//已选中的数据类型

                if (selectstr == cmbxItm0Bit)
                {
                    foreach (XmlNode node in Listnode)
                    {
                        try
                        {
                            // Only the protocol's BIT format, matched case-insensitively, supplies
                            // device objects for bit data; the loop stops after it.
                            if ((node.Name.ToUpper()) == "BIT")
                            {
                                foreach (XmlNode node2 in node)
                                {
                                    string objname2 = "(" + node.Name + ")-" + node2.Name;//协议里，每个对象的名称是根据对象类型来区分，而xml里通过附加的方式来确定
                                    cmbxDevObj.Items.Add((objname2));
                                }
                                break;
                            }
                        }
                        catch
                        { }
                    }
                }
                else
                {
                    //bit（位对象一个寄存器）,byte（单字节无符号数一个寄存器）,
                    //short（单字十进制数一个寄存器）,ushort（单字无符号数一个寄存器）,
                    //long（双字十进制数二个寄存器）,ulong（双字无符号数二个寄存器）,
                    //longlong（四字十进制数四个寄存器）,longlong（四字无符号数四个寄存器）

                    int aboxTypeWidth = 1;

                    // aboxTypeWidth is the byte width of the selected ABox type: byte 1, short and
                    // ushort 2, long, ulong and float 4, longlong and double 8.
                    if (selectstr == cmbxItm2Short || selectstr == cmbxItm3UShort)
                    {
                        aboxTypeWidth = 2;
                    }
                    else if (selectstr == cmbxItm4Long || selectstr == cmbxItm5ULong || selectstr == cmbxItm7Float)
                    {
                        aboxTypeWidth = 4;
                    }
                    else if (selectstr == cmbxItm6Longlong || selectstr == cmbxItm8Double)
                    {
                        aboxTypeWidth = 8;
                    }

                    foreach (XmlNode node in Listnode)
                    {
                        try
                        {
                            // devFormatWidth is the byte width of the device format; any other
                            // format, including BIT, keeps 88, which exceeds every aboxTypeWidth,
                            // so it is never offered here.
                            int devFormatWidth = 88;
                            switch (node.Name.ToUpper())
                            {
                                case "BYTE":
                                    devFormatWidth = 1;
                                    break;
                                case "WORD":
                                    devFormatWidth = 2;
                                    break;
                                case "DWORD":
                                    devFormatWidth = 4;
                                    break;
                                default:
                                    break;
                            }

                            // A device format is listed only when it is no wider than the ABox
                            // type; choosing short (aboxTypeWidth = 2) offers BYTE and WORD
                            // objects, while DWORD (4) needs long, ulong, float or a wider type.
                            if (devFormatWidth <= aboxTypeWidth)
                            {
                                foreach (XmlNode node2 in node)
                                {
                                    string objname2 = "(" + node.Name + ")-" + node2.Name;//协议里，每个对象的名称是根据对象类型来区分，而xml里通过附加的方式来确定
                                    cmbxDevObj.Items.Add((objname2));
                                }
                            }
                        }
                        catch
                        { }
                    }
                }
                // Selecting the first device object raises CmbxDataObjName_SelectionChanged, which
                // loads that object's address limits.
                cmbxDevObj.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 设备对象下拉改变，刷新设备起始地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevStartAddreRefresh();
        }
        /// <summary>
        /// 设备起始地址的控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the field enforces the range at once, replacing an out-of-range address with
            // the protocol start value.
            CheckDevOffInt();
        }
        /// <summary>
        /// 设备起始地址的显示限制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled set to true cancels the typed text, so only digits valid for the current
            // base reach the box; pasted text does not pass through this handler.
            e.Handled = CheckDevOffInput(e.Text);
        }

        #region 按钮确定,取消
        /// <summary>
        /// 指令名称
        /// </summary>
        private void OrdNameCheck()
        {
            // Each rule throws with a localized message; BtnOK_Click catches it and shows the
            // text, so the first failing rule stops the save.
            if (this.tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(this.tbxOrdName.Text))
                {
                    // Names that pass the character check are also limited to 40 by
                    // StringFormat.GetByteLength, besides the 40-character MaxLength on the text
                    // box.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 40)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }

                    if (IsModify)
                    {
                        if (tbxOrdName.Text == ComDevObj.ObjectName)
                        {
                            return;
                        }
                    }

                    // Compares against every saved write order. In edit mode a match is allowed
                    // only when the text is the order's own current name, so an unchanged name
                    // passes; any other match throws.
                    foreach (Business.ConfigDoc.WOrder item in WriteDataDoc.Init.WOrderList)
                    {
                        if (tbxOrdName.Text == item.OrderName)
                        {
                            if (IsModify)
                            {
                                if (tbxOrdName.Text != WOrderObj.OrderName)
                                {
                                    throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                                }
                            }
                            else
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
        /// 刷新周期
        /// </summary>
        private void TimeCheck()
        {
            // Both bounds are exclusive: a cycle of 0 or 65535 is rejected.
            if ((0 < nbxTime.Number) && (nbxTime.Number < 65535))
            {

            }
            else
            {
                throw new Exception(MLanguage.Switch("刷新周期超出正常范围", "The refresh cycle is out of the normal range"));
            }
        }
        /// <summary>
        /// ABOX地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // A SelectedIndex of -1, meaning nothing chosen, fails here.
            if ((cmbxABoxObj.SelectedIndex == 0) ||
                cmbxABoxObj.SelectedIndex == 1 ||
                cmbxABoxObj.SelectedIndex == 2)//开关量，寄存器（符合整数），寄存器（符合浮点）
            {

            }
            else
            {
                throw new Exception(MLanguage.Switch("请选择ABox对象类型", "Please select ABox object type"));
            }
            // The end of the ABox range, offset plus count, must stay below 100000; offset 99990
            // with 10 objects gives 100000 and is rejected.
            if (0 <= nbxABoxOff.Number && (nbxABoxOff.Number + nbxObjNum.Number) < 100000)
            {

            }
            else
            {
                throw new Exception(MLanguage.Switch("ABox地址越界", "ABox address out of bounds"));
            }
            // Reuses the device address range check, which also resets the address text to the
            // start value when it fails.
            if (CheckDevOffInt())
            {

            }
            else
            {
                throw new Exception(MLanguage.Switch("设备地址越界", "Device address out of bounds"));
            }
        }
        /// <summary>
        /// 数据对象数量检查
        /// </summary>
        /// <returns></returns>
        private string ObjNumCheck()
        {
            int increas = (int)this.nbxObjNum.Number;

            if (cmbxDevObj.SelectedIndex >= 0)
            {
                // DWORD objects count as half: 9 objects give 4 by integer division before the
                // comparison with MaxNumOneCmd. The test looks at the whole display text, so any
                // device object whose text contains "DWORD" is halved.
                if (cmbxDevObj.SelectedValue.ToString().ToUpper().Contains("DWORD"))
                    increas = increas / 2;
            }
            else
            { throw new Exception(MLanguage.Switch("请选择合适的设备对象！", "Please select the appropriate equipment object!")); }

            // MaxNumOneCmd comes from the last DevStartAddreRefresh and defaults to 99999.
            if (increas > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }
            return "";
        }
        /// <summary>
        /// 数据对象的偏移地址解析
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            string HumMinStr = tbxDevOffInt.Text;
            // The typed address is converted from the protocol's base with ViewPower before the
            // arithmetic below.
            string HumMinStr2 = PrtolNode.SysConvert(HumMinStr, OrderPrtol.ViewPower);

            // With a non-zero start value the address is rebased: typed 105, StartValue 100 and
            // ValueMin 2000 give 105 - 100 + 2000 = 2005. No decimal part is added on this path.
            if (OrderPrtol.StartValue != "0")
            {
                string StartValue2 = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 int_M = Convert.ToInt64(HumMinStr2) - Convert.ToInt64(StartValue2);
                return (int_M + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else//起始值为0时,
            {
                // With a zero start the typed value is shifted by ValueMin; typed 12 with ValueMin
                // 0 gives "12", and with increment "0.1" and decimal 3 selected the result is
                // "12.3".
                string high = (Convert.ToInt64(HumMinStr2) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return high + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return high;
                }
            }
        }
        /// <summary>
        /// 数据类型解析
        /// </summary>
        /// <returns></returns>
        private string ParseDataType()
        {
            // Matches the localized display string against the same fields used to fill the list;
            // the codes 0 to 8 are read back by ModifyInitShow.
            string objtype = cmbxObjType.SelectedValue.ToString();
            if (objtype == cmbxItm0Bit)
            {
                return "0";//bit（位对象一个寄存器）
            }
            else if (objtype == cmbxItm1Byte)
            {
                return "1";//byte（单字节无符号数一个寄存器）
            }
            else if (objtype == cmbxItm2Short)
            {
                return "2";//short（单字十进制数一个寄存器）
            }
            else if (objtype == cmbxItm3UShort)
            {
                return "3";//ushort（单字无符号数一个寄存器）
            }
            else if (objtype == cmbxItm4Long)
            {
                return "4";//long（双字十进制数二个寄存器）
            }
            else if (objtype == cmbxItm5ULong)
            {
                return "5";//ulong（双字无符号数二个寄存器）
            }
            else if (objtype == cmbxItm6Longlong)
            {
                return "6";//longlong（四字十进制数四个寄存器）
            }
            else if (objtype == cmbxItm7Float)
            {
                return "7";//float（双字浮点数二个寄存器）
            }
            else if (objtype == cmbxItm8Double)
            {
                return "8";//double（四字双精度数四个寄存器）
            }
            else throw new Exception("数据类型选择异常");
        }

        /// <summary>
        /// 关闭设置窗
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                // The V210 host window is closed when it exists and is active; otherwise the V200
                // host is closed. Any exception, such as a null host reference, is swallowed.
                if ((CmdSetWinV210.WinSelf != null) && CmdSetWinV210.WinSelf.IsActive)
                {
                    CmdSetWinV210.WinSelf.Close();
                }
                else
                {
                    CmdSetWinV200.WinSelf.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// 窗口的关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only closes the host window; nothing typed is written to the order list or to
            // an edited order.
            CloseCmdSetWin();
        }
        /// <summary>
        /// 确定，检查并保存写指令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string tmpstr;

            #region 数据正确性检查

            // Checks run in a fixed order and the first exception aborts the save, so nothing is
            // written unless all pass; ParseDataType runs last and also rejects an unexpected data
            // type selection.
            try
            {
                OrdNameCheck();

                TimeCheck();

                StartAddreCheck();

                ObjNumCheck();

                tmpstr = ParseDataType();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            #endregion

            #region 数据保存
            try
            {
                // New orders are built and appended; edited orders are updated in place and keep
                // their ID.
                if (IsModify == false)
                {//添加
                    // New orders copy the device identity and connection settings from the topic
                    // given to the constructor.
                    Business.ConfigDoc.WOrder WOrder1 = new Business.ConfigDoc.WOrder()
                    {
                        DeviceName = this.ComDevObj.DeviceName,//设备名称
                        Protocol = ComDevObj.Protocol,//协议
                        ProtocolFileName = ComDevObj.ProtocolFileName,//协议文件名称
                        DeviceStation = ComDevObj.DeviceStation,//侦码，站号
                        Net_Ip = ComDevObj.NetIP,//设备IP地址
                        Net_Port = ComDevObj.NetPort,//设备网口
                        SerialNo = ComDevObj.SerialNo,//网口串口号
                        LinkFlag = ComDevObj.LinkFlag,//网口连接标志
                        HighAndLow = ComDevObj.HighAndLow,//记录设备类型中高低位顺序
                    };

                    // The new ID is one above the largest existing OrderIDLong; with IDs 3, 7 and
                    // 5 the new order gets 8, and an empty list gives 1.
                    ulong idint = 0;
                    foreach (Business.ConfigDoc.WOrder item in WriteDataDoc.Init.WOrderList)
                    {
                        if (item.OrderIDLong > idint)
                        {
                            idint = item.OrderIDLong;
                        }
                    }

                    idint++;

                    // StringFormat.FormatNum09 turns the number into the stored ID text.
                    WOrder1.OrderID = StringFormat.FormatNum09((Int64)idint);//序号，写指令的ID
                    WOrder1.OrderName = this.tbxOrdName.Text;
                    // ObjDataFormat, MapObjectName and the parsed offset come from the state left
                    // by the last DevStartAddreRefresh, so they follow the current device object
                    // selection.
                    WOrder1.DataFormat = ObjDataFormat;
                    WOrder1.ObjName = this.OrderPrtol.MapObjectName;//对象名称
                    WOrder1.DeviceOffset = ParseOffAddr();//设备偏移
                    WOrder1.ObjNum = this.nbxObjNum.Text;//对象数量
                    WOrder1.DataType = tmpstr;//数据类型

                    WOrder1.ShowObjName = this.cmbxDevObj.Text;//显示的对象名称
                    string objtmpstr;
                    if (this.OrderPrtol.StartValue != "0")
                    {
                        // The shown object name drops every occurrence of the start value text
                        // from Objtypename; the typed address is then appended after a dash.
                        objtmpstr = this.Objtypename.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        objtmpstr = this.Objtypename;
                    }

                    // The decimal part is shown only when the combo box is enabled, which
                    // DevStartAddreRefresh does for increment "0.1".
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        WOrder1.ShowOffset = objtmpstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;//显示的偏移地址
                    }
                    else
                    {
                        WOrder1.ShowOffset = objtmpstr + "-" + tbxDevOffInt.Text;//显示的偏移地址
                    }
                    WOrder1.ABoxObj = cmbxABoxObj.Text;//ABox对象
                    WOrder1.ABoxOffset = nbxABoxOff.Text;//ABox地址
                    WOrder1.TimeCycle = nbxTime.Text;//处理周期s

                    // The new order is added at the end of the shared write order list.
                    WriteDataDoc.Init.WOrderList.Add(WOrder1);
                }
                else
                {//修改
                    //修改只修改数据，不修改设备固有参数
                    WOrderObj.OrderName = this.tbxOrdName.Text;
                    // Editing changes only the order's data fields; device name, protocol, station
                    // and connection settings stay as stored.
                    WOrderObj.DataFormat = ObjDataFormat;
                    WOrderObj.ObjName = this.OrderPrtol.MapObjectName;//对象名称
                    WOrderObj.DeviceOffset = ParseOffAddr();//设备偏移
                    WOrderObj.ObjNum = this.nbxObjNum.Text;//对象数量
                    WOrderObj.DataType = tmpstr;//数据类型

                    WOrderObj.ShowObjName = this.cmbxDevObj.Text;//显示的对象名称
                    string objtmpstr;
                    // Builds the shown address exactly as the new-order branch does, so added and
                    // edited orders display alike.
                    if (this.OrderPrtol.StartValue != "0")
                    {
                        objtmpstr = this.Objtypename.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        objtmpstr = this.Objtypename;
                    }

                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        WOrderObj.ShowOffset = objtmpstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;//显示的偏移地址
                    }
                    else
                    {
                        WOrderObj.ShowOffset = objtmpstr + "-" + tbxDevOffInt.Text;//显示的偏移地址
                    }

                    WOrderObj.ABoxObj = cmbxABoxObj.Text;//ABox对象
                    WOrderObj.ABoxOffset = nbxABoxOff.Text;//ABox地址
                    WOrderObj.TimeCycle = nbxTime.Text;//处理周期s
                }

                #region 调用[设备]添加写指令，在父级页面添加
                // The parent page's selection handler is called directly, with a placeholder
                // sender and arguments, before the host window closes.
                object sender1 = new object();
                RoutedEventArgs e1 = new RoutedEventArgs();

                S03DataMonit.Winself.ComDevOrder_Selected(sender1, e1);
                #endregion

                CloseCmdSetWin();
            }
            catch (Exception ex)
            {
                // Errors while building or saving are shown with their own prefix, and the window
                // stays open because CloseCmdSetWin is skipped.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
            #endregion
        }
        #endregion



    }
}
