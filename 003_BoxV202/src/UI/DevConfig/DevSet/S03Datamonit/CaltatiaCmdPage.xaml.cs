/*
 * Edits one device command held as an MTopic, either building a new one from the device template
 * passed in or changing the one passed to the modify constructor. Each time the page becomes
 * visible it fills its controls from the device's protocol XML, and for an edit also from the
 * existing command. Picking a data format rebuilds the object list and the value-type list;
 * picking an object loads that object's address rules into OrderPrtol. OK first runs every check,
 * then works out the device offset, object count, byte length and mapped ABox address. Only then
 * does it append to or update MqttDoc.Init.TopicList, refresh the monitoring list and close the
 * host window.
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
using BoxV2_02.Business;
using System.Xml;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.UI.DevConfig.DevSet;
using BoxV2_02.UI;
using ProtocolNode = BoxV2_02.Business.ConfigDoc.PrtolNode;
namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// CaltatiaCmdPage.xaml 的交互逻辑
    /// </summary>
    public partial class CaltatiaCmdPage : Page
    {

        /// <summary>
        /// 当前选中的数据格式节点
        /// </summary>
        XmlNode DataObjNameNode;

        /// <summary>
        /// 指令参数的类
        /// </summary>
        MTopic ComDevObj = new MTopic();

        /// <summary>
        /// 传入设备节点
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();


        /// <summary>
        /// 是否通关参数传入来确定界面装载方式
        /// </summary>
        bool IsModify = false;


        #region--cmbx相关参数的字符串显示
        /// <summary>
        /// These strings are the items of the value-type list, and GetMqttObjType, GetObjNum,
        /// ObjNumCheck and ModifyInitShow find the user's choice by comparing the selected item
        /// with these same fields. The display text is therefore the type's identity. Any text
        /// change made here carries through to every comparison, because all of them compare
        /// against these fields.
        /// </summary>
        string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        string cmbxItm4String = MLanguage.Switch("string（单字字符串）", "string");
        string cmbxItm5Long = MLanguage.Switch("long（双字十进制数）", "long（Decimal number）");
        string cmbxItm6ULong = MLanguage.Switch("ulong（双字无符号数）", "ulong（Unsigned number）");
        string cmbxItm7Longlong = MLanguage.Switch("longlong（四字十进制数）", "longlong（Decimal number）");
        string cmbxItm8Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        string cmbxItm9Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");

        #endregion

        /// <summary>
        /// 动态数据参数类
        /// </summary>
        ProtocolNode OrderPrtol = new ProtocolNode();

        #region   通过构造函数重载传递 MODE   已经完成
        /// <summary>
        /// 初始化设置页面的构造函数
        /// </summary>
        /// <param name="mTopic"></param>
        public CaltatiaCmdPage(MTopic mTopic)
        {
            // New-command mode: IsModify stays false. The passed topic only serves as the source
            // of the device fields that BtnOK_Click copies into the new command. The controls are
            // filled later in Page_IsVisibleChanged, not here.
            InitializeComponent();
            // In new mode this topic is only read from, never written back.
            ComDevObj = mTopic;

        }
        /// <summary>
        /// 初始化修改页面的构造函数
        /// </summary>
        /// <param name="mTopic"></param>
        public CaltatiaCmdPage(MTopic mTopic, bool IsChange)
        {
            // The value of the second argument is never read. Choosing this overload is the only
            // thing that switches the page into modify mode.
            InitializeComponent();
            IsModify = true;
            // In modify mode BtnOK_Click writes the edited values straight into this object
            // instead of creating a new one.
            ComDevObj = mTopic;
        }

        /// <summary>
        /// 新建指令时的界面初始化
        /// </summary>
        private void NewAddInitShow()
        {
            // Errors from loading or parsing the protocol file are caught below and shown in a
            // message box, leaving the lists as they are.
            try
            {
                // The document is fetched by the protocol file name stored on the device topic.
                // Filling only continues when it has more than one top-level child node.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    //获取数据格式节点
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child of /Info/DataFormat becomes one format choice, named after its
                    // element name. If that node is missing, the foreach throws and the outer
                    // catch shows the message.
                    foreach (XmlNode DataFormatSon in DataFormatNode)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(DataFormatSon.Name);
                        }
                        catch
                        {
                        }
                    }
                    // Selecting the first format raises CmbxDataFormat_SelectionChanged. That
                    // handler rebuilds the object list and the value types and selects the first
                    // object, which in turn loads that object's address rules.
                    cmbxDataFormat.SelectedIndex = 0;
                    // DataObjNameRefresh has already selected index 0 by this point, so here it
                    // only confirms the first object is selected.
                    cmbxDataObjName.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 修改指令时按既有参数初始化界面
        /// </summary>
        private void ModifyInitShow()
        {
            // Unlike NewAddInitShow, this method has no surrounding try, so an exception here
            // propagates out of Page_IsVisibleChanged.
            tbxOrdName.Text = ComDevObj.ObjectName;
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            // Only when the protocol document has more than one top-level child node are the saved
            // values restored into the controls.
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                //获取数据格式节点
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode DataFormatSon in DataFormatNode)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(DataFormatSon.Name);
                    }
                    catch
                    {
                    }
                }
                // Setting Text on this non-editable combo selects the item with that text. That
                // raises the format handler, which rebuilds the objects, value types and decimal
                // list before the saved values below are applied.
                cmbxDataFormat.Text = ComDevObj.DataFormat;
                // The items are plain strings with no SelectedValuePath, so the saved object name
                // is matched against the item text. Selecting it runs DevStartAddreRefresh, which
                // loads OrderPrtol for that object and rebuilds the decimal list. That is why the
                // offset is split and applied only after this line.
                cmbxDataObjName.SelectedValue = ComDevObj.ShowObjName;

                //起始地址分为整数部分与小数部分
                string offsetNum = ComDevObj.ShowOffsetNum;
                // The shown offset is split at its first dot. For example, "12.3" has the dot at
                // index 2, giving "12" for the integer box and "3" for the decimal list. A value
                // with no dot fills only the integer box.
                if (offsetNum.Contains("."))
                {
                    int dotIndex = offsetNum.IndexOf(".");
                    tbxDevOffInt.Text = offsetNum.Substring(0, dotIndex);
                    // This only selects something when the decimal list was filled by
                    // DevStartAddreRefresh, which happens when the object's increment is "0.1".
                    cmbxDevOffDeci.Text = offsetNum.Substring(dotIndex + 1);
                }
                else
                {
                    tbxDevOffInt.Text = offsetNum;
                }

                try
                {
                    // A saved mapped offset that does not convert to a number leaves the number
                    // box unchanged.
                    nbxAboxOff.Number = Convert.ToInt64(ComDevObj.ABoxOffset);
                }
                catch
                {
                }

                //根据数据格式刷新数据类型
                string dataFormat = ComDevObj.DataFormat.ToUpper();
                cmbxMDataType.Items.Clear();
                if (dataFormat == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.SelectedIndex = 0;
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm6ULong);
                    cmbxMDataType.Items.Add(cmbxItm7Longlong);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    // WORD leaves seven types (byte removed). DWORD leaves five (byte, short and
                    // ushort removed).
                    if (dataFormat == "WORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    }
                    if (dataFormat == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }

                // The saved codes follow the same 0–7 numbering that GetMqttObjType writes: byte,
                // short, ushort, long, ulong, longlong, float, double.
                switch (ComDevObj.ObjectTypeInt)
                {
                    case 0:
                        cmbxMDataType.SelectedItem = cmbxItm1Byte;
                        break;
                    case 1:
                        cmbxMDataType.SelectedItem = cmbxItm2Short;
                        break;
                    case 2:
                        cmbxMDataType.SelectedItem = cmbxItm3UShort;
                        break;
                    case 3:
                        cmbxMDataType.SelectedItem = cmbxItm5Long;
                        break;
                    case 4:
                        cmbxMDataType.SelectedItem = cmbxItm6ULong;
                        break;
                    case 5:
                        cmbxMDataType.SelectedItem = cmbxItm7Longlong;
                        break;
                    case 6:
                        cmbxMDataType.SelectedItem = cmbxItm8Float;
                        break;
                    case 7:
                        cmbxMDataType.SelectedItem = cmbxItm9Double;
                        break;
                }

                try
                {
                    // Unit holds the decimal places as the text of a decimal-places item ("0" to
                    // "5"). Item i has text i, so "3" selects index 3. Text that does not convert
                    // falls back to index 0.
                    cmbxXiaoshuwei.SelectedIndex = Convert.ToInt32(ComDevObj.Unit);
                }
                catch
                {
                    cmbxXiaoshuwei.SelectedIndex = 0;
                }

                // A saved Timestamp of "TRUE" in any letter case selects the with-timestamp item
                // at index 0. Any other value selects index 1.
                cmbxPubtopic.SelectedIndex = ComDevObj.Timestamp.ToUpper() == "TRUE" ? 0 : 1;
            }
        }

        /// <summary>
        /// 界面语言切换
        /// </summary>
        private void LanguangeHint()
        {
            // Only the English case is handled. The Chinese texts come from the XAML, so nothing
            // needs restoring when the language is Chinese.
            if (!MLanguage.IsChinese)
            {
                swbtnAutoallot.TextLeft = "Auto Allot";
                swbtnAutoallot.TextRight = "Manually";
                lbTitle.Content = "Communication Order setting";
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAddObjType.Content = "Publish Topic：";
                lbAboxOff.Content = "ABox Mapped：";
                lbMqtt.Content = "MQTT";
                hlbDataType.Content = "Data Type：";
                lbPubMode.Content = "Publish Mode：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        /// <summary>
        /// This event fires on both show and hide. Loading runs only on show, while the labels are
        /// re-applied every time.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // IsModify was fixed by the constructor that was used, so each showing of a given
                // page instance takes the same branch.
                if (IsModify)
                {
                    ModifyInitShow();

                }
                else
                {

                    NewAddInitShow();
                }

                // LoadParam.Init.IsAutoAllot is global, so the page opens in the mode last chosen
                // anywhere. In auto mode the manual ABox address row is hidden and OK allocates
                // the address itself.
                if (LoadParam.Init.IsAutoAllot)
                {
                    swbtnAutoallot.Status = 0;
                    gridAboxObj.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Status 2 puts the switch in its manual position, and the mapped-address row
                    // becomes editable.
                    swbtnAutoallot.Status = 2;
                    gridAboxObj.Visibility = Visibility.Visible;
                }
            }
            LanguangeHint();
        }

        /// <summary>
        /// 控件，启用，禁用的处理方法  此方法已经完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //根据文本框的状态 设定不同的样式
            try
            {
                // The sender is expected to be a TextBox. Any other sender leaves tbx null, and
                // the resulting exception is shown by the catch.
                TextBox tbx = sender as TextBox;
                if (tbx.IsEnabled)
                {
                    tbx.Background = Brushes.Transparent;
                    tbx.BorderBrush = Brushes.Black;
                }
                else
                {
                    // A disabled box is greyed and its text cleared, so no stale value remains in
                    // it.
                    tbx.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbx.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbx.Text = "";
                }
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 刷新数据类型
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                // If no format is selected, SelectedValue is null and the exception is swallowed,
                // leaving the type list empty.
                cmbxMDataType.Items.Clear();
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    // A BIT format allows only the byte type and locks the list, so GetObjNum
                    // returns 1 and ObjNumCheck returns length "1".
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    // The list is re-enabled here because a previous BIT selection may have
                    // disabled it.
                    cmbxMDataType.IsEnabled = true;
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm6ULong);
                    cmbxMDataType.Items.Add(cmbxItm7Longlong);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "WORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    }
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                    {
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }

                // The first remaining type is always selected: byte for BYTE, short for WORD, long
                // for DWORD.
                cmbxMDataType.SelectedIndex = 0;

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 必须在数据格式完成之后再运行
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the objects raises their SelectionChanged with no selection. The
            // DevStartAddreRefresh that runs then fails inside its own try and does nothing.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)//通过从协议文件，将详细的信息抓取出来
            {
                //获取数据格式节点
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // The chosen format is recorded on OrderPrtol before its attributes are read.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                foreach (XmlNode DataFormatSon in DataFormatNode)
                {

                    try
                    {
                        // Element names are matched exactly, including case. The other format
                        // checks in this page upper-case the text first.
                        if (cmbxDataFormat.SelectedValue.ToString() == DataFormatSon.Name)//判断数据类型
                        {

                            //对象数据的匹配参数

                            try
                            {
                                // A missing attribute makes the indexer return null. The
                                // NullReferenceException lands in the catch, which applies the
                                // default: increment "1", maxDecimalNum "7", maxNumOneCmd "99999"
                                // and objectNumScale "2".
                                OrderPrtol.Increment = DataFormatSon.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = DataFormatSon.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = DataFormatSon.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }

                            // When GlbObj.Init.VersionInfo is 0x0D or higher, a maxnum2 attribute
                            // replaces the per-command limit. If that attribute is absent, the
                            // value read just above is kept.
                            if (GlbObj.Init.VersionInfo >= GlbObj.EnumVersionInfo.V021M)
                            {
                                try
                                {
                                    OrderPrtol.MaxNumOneCmd = DataFormatSon.Attributes["maxnum2"].Value;
                                }
                                catch
                                {

                                }
                            }





                            try
                            {
                                OrderPrtol.ObjectNumScale = DataFormatSon.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            // The format node that matched is kept for the current selection.
                            DataObjNameNode = DataFormatSon;
                            // Every child node of the format becomes an object choice, listed by
                            // its node name.
                            foreach (XmlNode DataNameNode in DataFormatSon)//刷新对象名称内容
                            {
                                cmbxDataObjName.Items.Add(DataNameNode.Name);
                            }
                            // A format limited to one object per command forces the with-timestamp
                            // option and locks the choice.
                            if (OrderPrtol.MaxNumOneCmd == "1")
                            {
                                cmbxPubtopic.IsEnabled = false;
                                cmbxPubtopic.SelectedIndex = 0;
                            }
                            else
                            {
                                cmbxPubtopic.IsEnabled = true;
                            }
                            // Only the first format node with a matching name is used.
                            break;//如果值与数据格式一致，则输出相应的对象参数

                        }

                    }
                    catch
                    {
                    }
                }
                // Selecting the first object runs DevStartAddreRefresh, which relies on the
                // increment and decimal limit just read from the format. That is why the format
                // must be processed before the object.
                cmbxDataObjName.SelectedIndex = 0;
            }
            //根据实际情况刷新数据类型
            RefreshMDataType();
        }
        /// <summary>
        /// 必须在数据格式完成之后再运行
        /// </summary>
        private void DevStartAddreRefresh()
        {
            //获取数据格式节点
            cmbxDevOffDeci.Items.Clear();
            // The address rules come from the object node whose name equals the selected object,
            // inside the selected format.
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");


                foreach (XmlNode DataFormatSon in DataFormatNode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == DataFormatSon.Name)//判断数据类型
                        {
                            foreach (XmlNode DataObjectSon in DataFormatSon)
                            {
                                if (DataObjectSon.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    //协议的精度主要由数据格式以及数据对象的属性共同产生，当数据格式不满足条件时，以对象中的设置为主
                                    try
                                    {
                                        OrderPrtol.Increment = DataFormatSon.Attributes["increment"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.Increment = "1";
                                    }
                                    try
                                    {
                                        OrderPrtol.MaxDecimalNum = DataFormatSon.Attributes["maxDecimalNum"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MaxDecimalNum = "7";
                                    }
                                    if (OrderPrtol.Increment == "1")//只有当前数据格式的增量不合规时才以对象的参数为准
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = DataObjectSon.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = DataObjectSon.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }


                                    try
                                    {
                                        // Defaults for missing child elements: ViewPower "10",
                                        // StartValue "0" and ReadOnly "FALSE". A missing MapObject
                                        // falls back to the object's own name for the mapped name.
                                        OrderPrtol.ViewPower = DataObjectSon.SelectSingleNode("ViewPower").InnerXml;//刷新进制参数
                                    }
                                    catch { OrderPrtol.ViewPower = "10"; }

                                    try
                                    {
                                        OrderPrtol.StartValue = DataObjectSon.SelectSingleNode("StartValue").InnerXml;//起始地址参数

                                    }
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = DataObjectSon.SelectSingleNode("ReadOnly").InnerXml;//读写方式参数
                                    }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try
                                    {
                                        OrderPrtol.MapObjectName = DataObjectSon.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = DataObjectSon.Name;
                                    }
                                    try
                                    {
                                        // ValueMin defaults to "0". ValueMax defaults to empty
                                        // text, and an empty ValueMax makes CheckDevOffInt accept
                                        // any address.
                                        OrderPrtol.ValueMin = DataObjectSon.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = DataObjectSon.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }
                                    break;
                                }

                            }
                            // The current address is re-checked against the new object's range and
                            // reset to StartValue if it falls outside. An exception from this
                            // check is swallowed by the surrounding catch, which also skips the
                            // decimal-list rebuild below.
                            CheckDevOffInt();



                            // The fractional part of the address is only offered when the
                            // increment is exactly "0.1". In that case the list runs from 0 to
                            // MaxDecimalNum, so "7" gives eight items, 0 to 7.
                            if (OrderPrtol.Increment == "0.1")//只有当起始地址增量为0.1是才添加小数位于起始地址
                            {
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
                                // Any other increment empties and disables the decimal list.
                                // BtnOK_Click uses IsEnabled to decide whether to append ".n" to
                                // the shown offset.
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = false;
                            }



                            // Only the first matching format node is processed.
                            break;//如果值与数据格式一致，则输出相应的对象参数

                        }

                    }
                    catch
                    {
                    }
                }
            }
        }


        /// <summary>
        /// 检查起始地址是否在对象范围内，越界时恢复为起始值
        /// </summary>
        private bool CheckDevOffInt()
        {
            // The range is only enforced when both bounds are present. With ValueMax left empty,
            // every address passes.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text is passed through ProtocolNode.SysConvert with the object's
                // ViewPower before it is compared with ShowValueMin and ShowValueMax. Text that
                // does not convert throws to the caller.
                long DevAdd = Convert.ToInt64(ProtocolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (DevAdd >= OrderPrtol.ShowValueMin && DevAdd <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // An out-of-range address is replaced by the object's StartValue before false
                    // is returned. A rejected OK therefore leaves the box holding StartValue, and
                    // a second OK will pass the range check.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }
        /// <summary>
        /// Returns true when the typed text contains a character not allowed in the object's base.
        /// PreviewTextInput uses that result as Handled to drop the keystroke. For example, with
        /// base "8" typing "9" matches [^0-7] and is rejected.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            //对象数据的匹配参数
            Regex NumAddDecReg = new Regex("[^0-9]");
            // Any ViewPower other than "8", "10" or "16" keeps the decimal-digit rule set above.
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    NumAddDecReg = new Regex("[^0-7]");
                    break;
                case "10":
                    NumAddDecReg = new Regex("[^0-9]");
                    break;
                case "16":
                    NumAddDecReg = new Regex("[^A-Fa-f0-9]");
                    break;
            }
            return NumAddDecReg.IsMatch(strinput);
        }
        /// <summary>
        /// 地址分配按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Writes the global auto-allot flag that BtnOK_Click reads to choose between automatic
            // allocation and the checked manual address. The flag also decides the switch position
            // the next time a command page is shown.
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
        /// Rebuilding the objects also chains the object and value-type refreshes. Any error they
        /// let through is shown in a message box.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                DataObjNameRefresh();
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("BIT"))
                {
                    // The letter follows the same rule BtnOK_Click uses for ABoxObj: M for a BIT
                    // format, D for every other format.
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (Exception exr)
            {
                MsgHint.Show(exr.Message);
            }
        }

        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the selected object's address rules into OrderPrtol and rebuilds the decimal
            // list.
            DevStartAddreRefresh();
        }
        #endregion

        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // The result is ignored here. An out-of-range address has already been replaced by
            // StartValue when the box loses focus.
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
            // Handled true cancels the input, so only digits of the object's base reach the box.
            e.Handled = CheckDevOffInput(e.Text);
        }

        /// <summary>
        /// Changing the timestamp choice has no immediate effect. BtnOK_Click reads the selected
        /// index when it stores Timestamp.
        /// </summary>
        private void CmbxAddMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            }
            catch
            {

            }
        }

        /// <summary>
        /// 指令名称的校验
        /// </summary>
        private void OrdNameCheck()
        {
            // The checks run in order: not empty, allowed characters according to
            // StringFormat.IsChineseName02, at most 20 by StringFormat.GetByteLength, then unique.
            // The first failure throws, and BtnOK_Click shows the message.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {

                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }
                    // When editing, an unchanged name skips the duplicate search, so the command
                    // does not collide with its own list entry.
                    if (IsModify && tbxOrdName.Text == ComDevObj.ObjectName)
                    {
                        return;
                    }
                    // Names only have to be unique within the same DeviceName. The same name under
                    // another device is accepted.
                    foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                    {
                        if (tbxOrdName.Text == mTopic.ObjectName && ComDevObj.DeviceName == mTopic.DeviceName)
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
        /// 起始地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // CheckDevOffInt has already reset the address box to StartValue when this throws.
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// 对象实际数量检查
        /// </summary>
        private string ObjNumCheck()
        {
            // The device object count from GetObjNum must not exceed the protocol's per-command
            // limit. For example, double on a WORD format needs 4, which is rejected when
            // maxNumOneCmd is "2".
            int num = GetObjNum();
            if (num > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxDataFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxDataFormat.Text));
            }

            // Maps the chosen value type to its size in bytes: byte 1, short, ushort and string 2,
            // long, ulong and float 4, longlong and double 8. BtnOK_Click stores the returned text
            // as ObjectLength.
            int TypeLen = 0;
            string selectObjType = cmbxMDataType.SelectedItem.ToString();

            if (selectObjType == cmbxItm1Byte)
            {
                TypeLen = 1;
            }
            if (selectObjType == cmbxItm2Short ||
                selectObjType == cmbxItm3UShort ||
                selectObjType == cmbxItm4String)
            {
                TypeLen = 2;
            }
            if (selectObjType == cmbxItm5Long ||
                selectObjType == cmbxItm6ULong ||
                selectObjType == cmbxItm8Float)
            {
                TypeLen = 4;
            }
            if (selectObjType == cmbxItm7Longlong ||
                selectObjType == cmbxItm9Double)
            {
                TypeLen = 8;
            }
            // A selected item that matches none of the type strings leaves the size at 0, which is
            // reported as a type-selection error.
            if (TypeLen == 0)
            {
                throw new Exception(MLanguage.Switch("MQTT数据类型选择异常", "MQTT data type selection exception"));
            }

            return TypeLen.ToString();
        }
        /// <summary>
        /// 西门子PLC的数据类型是与寄存器类型密切相关的，以处理此细节。
        /// </summary>
        private void SiemensCheck()
        {
            // Only protocol files whose name contains "SIEMENS", in any case, get this extra
            // check. Other formats, such as BYTE or BIT, pass unchecked.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                // GetMqttObjType only returns codes 0 to 7. Among those, a WORD format accepts
                // only short (1) and ushort (2), and a DWORD format accepts only long (3), ulong
                // (4) and float (6).
                string MqttObjType = GetMqttObjType();
                if (cmbxDataFormat.Text.ToUpper() == "WORD")
                {

                    if (MqttObjType != "1" &&
                        MqttObjType != "2" &&
                        MqttObjType != "9" &&
                        MqttObjType != "10" &&
                        MqttObjType != "11"
                        )
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxDataFormat.Text.ToUpper() == "DWORD")
                {

                    if (MqttObjType != "3" &&
                        MqttObjType != "4" &&
                        MqttObjType != "6" &&
                        MqttObjType != "12" &&
                        MqttObjType != "13" &&
                        MqttObjType != "15"
                        )
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }

            }
        }




        /// <summary>
        /// 解析设备对象起始地址，并互相换算地址值的函数
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            // Turns the shown start address into the device offset that is stored. Both the typed
            // address and StartValue go through SysConvert with the object's ViewPower before any
            // arithmetic.
            string showStr = tbxDevOffInt.Text;
            string showConvertValue = ProtocolNode.SysConvert(showStr, OrderPrtol.ViewPower);
            // With a custom start value, the offset is counted from it and then shifted by
            // ValueMin. For example, a converted address of 40011, a converted start of 40001 and
            // ValueMin 0 give "10".
            if (OrderPrtol.StartValue != "0")//判断对象中起始数是否自定义,数据对象从40001到41234，由于是传入参数算法上需要做处理
            {
                string StartValue = ProtocolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long offValue = Convert.ToInt64(showConvertValue) - Convert.ToInt64(StartValue);
                return (offValue + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With start value "0", the converted address is shifted by ValueMin. For example,
                // 25 with ValueMin 100 gives "125", and with increment "0.1" and decimal "3" that
                // becomes "125.3". The decimal part is appended only in this branch.
                string offValue = (Convert.ToInt64(showConvertValue) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return offValue + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return offValue;
                }
            }
        }

        /// <summary>
        /// Abox中对象起始地址的分配
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse()
        {
            // Chooses a mapped ABox start address automatically. Bit formats use area M and all
            // others use D. The result is "1000" when the list is empty or the area holds nothing
            // ending above 999. Otherwise the address goes directly after the highest end address
            // in that area. If that would pass LoadParam.Init.ABoxMaxAddr, the first gap between
            // existing ranges that is large enough is used instead.
            try
            {
                if (!IsModify)
                {
                    if (MqttDoc.Init.TopicList.Count > 0)//只有当已有对象的时候才分配
                    {
                        #region   新添加模式下分配模式不能对已知对象冲突，先找最大的
                        // maxNum becomes the highest ABoxEndAdder among topics already mapped to
                        // the same area.
                        int maxNum = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "M")
                                {
                                    if (mTopic.ABoxEndAdder > maxNum)
                                    {
                                        maxNum = mTopic.ABoxEndAdder;
                                    }
                                }
                            }
                            // If nothing in the area ends above 999, the first mapped address is
                            // 1000.
                            if (maxNum <= 999)//当abox数据中开始有数据时再分配
                            {
                                return "1000";
                            }
                            // This temporary topic only exists so that MTopic can compute the end
                            // address and NumABox of the candidate placed right after maxNum.
                            MTopic mTopicSet = new MTopic();
                            mTopicSet.ABoxObj = "M";
                            mTopicSet.DataFormat = "Bit";
                            mTopicSet.Num = GetObjNum().ToString();
                            mTopicSet.ABoxOffset = (maxNum + 1).ToString();

                            // The candidate end address is past LoadParam.Init.ABoxMaxAddr, so a
                            // gap search runs instead of appending.
                            if (mTopicSet.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                // The working list holds a one-object marker at 999, so a gap
                                // right after 999 can be found. It also holds copies of the four
                                // address-relevant fields of each topic in the area, so sorting
                                // does not reorder or touch the live list.
                                List<MTopic> mTopics = new List<MTopic>();
                                MTopic mTopicDefault = new MTopic();
                                mTopicDefault.ABoxObj = "M";
                                mTopicDefault.DataFormat = "Bit";
                                mTopicDefault.ABoxOffset = "999";
                                mTopicDefault.Num = "1";
                                mTopics.Add(mTopicDefault);
                                foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                                {
                                    if (mTopic.ABoxObj == "M")
                                    {
                                        MTopic mTopicAdd = new MTopic();
                                        mTopicAdd.ABoxObj = mTopic.ABoxObj;
                                        mTopicAdd.DataFormat = mTopic.DataFormat;
                                        mTopicAdd.ABoxOffset = mTopic.ABoxOffset;
                                        mTopicAdd.Num = mTopic.Num;
                                        mTopics.Add(mTopicAdd);
                                    }
                                }
                                // The sort uses MTopic's own ordering. The scan below then
                                // compares each range's end with the next one's start.
                                mTopics.Sort();
                                for (int i = 0; i < (mTopics.Count - 1); i++)
                                {
                                    // The gap is the next start minus this end. It must be
                                    // strictly larger than the candidate's NumABox. For example,
                                    // an end of 1009 and a next start of 1030 give 21, which is
                                    // enough for NumABox 4, so the result is "1010".
                                    int MinusValue = mTopics[i + 1].ABoxStartAdder - mTopics[i].ABoxEndAdder;
                                    if (MinusValue > mTopicSet.NumABox)
                                    {
                                        return (mTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // No gap was large enough, so the command cannot be placed within
                                // the address limit.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！","Abox object space insufficient!"));
                            }
                            return (maxNum + 1).ToString();
                        }
                        // From here on the format is not a bit format, so area D is searched with
                        // the same steps as the bit branch above.
                        foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                        {
                            if (mTopic.ABoxObj == "D")
                            {
                                if (mTopic.ABoxEndAdder > maxNum)
                                {
                                    maxNum = mTopic.ABoxEndAdder;
                                }
                            }
                        }
                        // As with area M, the first D address is 1000 while nothing in the area
                        // ends above 999.
                        if (maxNum <= 999)//当abox数据中开始有数据时再分配
                        {
                            return "1000";
                        }

                        // The temporary topic takes the selected format text, so its end address
                        // and NumABox are computed for that format's unit.
                        MTopic mTopicSetBit = new MTopic();
                        mTopicSetBit.ABoxObj = "D";
                        mTopicSetBit.DataFormat = cmbxDataFormat.Text;
                        mTopicSetBit.Num = GetObjNum().ToString();
                        mTopicSetBit.ABoxOffset = (maxNum + 1).ToString();

                        if (mTopicSetBit.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                        {
                            List<MTopic> mTopics = new List<MTopic>();
                            // The marker at 999 uses the Word format with one object, giving the
                            // gap search a fixed lower edge.
                            MTopic mTopicDefault = new MTopic();
                            mTopicDefault.ABoxObj = "D";
                            mTopicDefault.DataFormat = "Word";
                            mTopicDefault.ABoxOffset = "999";
                            mTopicDefault.Num = "1";
                            mTopics.Add(mTopicDefault);
                            foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "D")
                                {
                                    MTopic mTopicAdd = new MTopic();
                                    mTopicAdd.ABoxObj = mTopic.ABoxObj;
                                    mTopicAdd.DataFormat = mTopic.DataFormat;
                                    mTopicAdd.ABoxOffset = mTopic.ABoxOffset;
                                    mTopicAdd.Num = mTopic.Num;
                                    mTopics.Add(mTopicAdd);
                                }
                            }
                            // The same sort and adjacent-gap scan as in the M area is used here.
                            mTopics.Sort();
                            for (int i = 0; i < (mTopics.Count - 1); i++)
                            {
                                int MinusValue = mTopics[i + 1].ABoxStartAdder - mTopics[i].ABoxEndAdder;
                                if (MinusValue > mTopicSetBit.NumABox)
                                {
                                    return (mTopics[i].ABoxEndAdder + 1).ToString();
                                }
                            }
                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                        }
                        #endregion
                        // The normal case: the new D range starts one past the highest existing
                        // end address.
                        return (maxNum + 1).ToString();
                    }
                    else//如果是初始化界面，则返回1000
                    {
                        // The very first command in the list is always mapped to 1000.
                        return "1000";
                    }
                }
                else
                {
                    // When editing, a temporary topic with the new format and object count is
                    // compared with the old mapping. The old address is kept if the format is
                    // unchanged and the new size fits in the old NumABox.
                    MTopic CmdItemATemp = new MTopic();
                    CmdItemATemp.DataFormat = cmbxDataFormat.Text;
                    CmdItemATemp.Num = GetObjNum().ToString();
                    if (CmdItemATemp.NumABox <= ComDevObj.NumABox && CmdItemATemp.DataFormat == ComDevObj.DataFormat)//存在地址可容纳
                    {

                        return ComDevObj.ABoxOffset;//地址不变
                    }
                    else
                    {
                        #region   新添加模式下分配模式不能对已知对象冲突，先找最大的
                        // A new address is only searched when the list holds more than one topic.
                        // Otherwise the result is "1000".
                        if (MqttDoc.Init.TopicList.Count > 1)//只有当对象大于1的时候才分配
                        {
                            int maxNum = 0;
                            if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                                {
                                    if (mTopic.ABoxObj == "M")
                                    {
                                        if (mTopic.ABoxEndAdder > maxNum)
                                        {
                                            // The edited topic is left out of the maximum, both by
                                            // reference and, while it stays in the M area, by any
                                            // topic sharing its end address, so its old range does
                                            // not push the new one further out.
                                            if (mTopic != ComDevObj)
                                            {
                                                if (ComDevObj.ABoxObj != "M" || mTopic.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                                {
                                                    maxNum = mTopic.ABoxEndAdder;
                                                }
                                            }
                                        }
                                    }
                                }
                                // If nothing else in the M area ends above 999, the edited command
                                // moves to 1000.
                                if (maxNum <= 999)//当abox数据中开始有数据时再分配
                                {
                                    return "1000";
                                }
                                CmdItemATemp.ABoxObj = "M";
                                CmdItemATemp.DataFormat = "Bit";
                                CmdItemATemp.Num = GetObjNum().ToString();
                                CmdItemATemp.ABoxOffset = (maxNum + 1).ToString();

                                // The gap search runs when the new M range would pass the address
                                // limit. The edited topic is not copied, so its old space can be
                                // reused.
                                if (CmdItemATemp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<MTopic> mTopics = new List<MTopic>();
                                    MTopic mTopicDefault = new MTopic();
                                    mTopicDefault.ABoxObj = "M";
                                    mTopicDefault.DataFormat = "Bit";
                                    mTopicDefault.ABoxOffset = "999";
                                    mTopicDefault.Num = "1";
                                    mTopics.Add(mTopicDefault);
                                    foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                                    {
                                        if (mTopic.ABoxObj == "M")
                                        {
                                            if (ComDevObj != mTopic)
                                            {
                                                MTopic mTopicAdd = new MTopic();
                                                mTopicAdd.ABoxObj = mTopic.ABoxObj;
                                                mTopicAdd.DataFormat = mTopic.DataFormat;
                                                mTopicAdd.ABoxOffset = mTopic.ABoxOffset;
                                                mTopicAdd.Num = mTopic.Num;
                                                mTopics.Add(mTopicAdd);
                                            }
                                        }
                                    }
                                    mTopics.Sort();
                                    // Same adjacent-gap scan as in new mode: the first gap wider
                                    // than the new NumABox is used, directly after the earlier
                                    // range.
                                    for (int i = 0; i < (mTopics.Count - 1); i++)
                                    {
                                        int MinusValue = mTopics[i + 1].ABoxStartAdder - mTopics[i].ABoxEndAdder;
                                        if (MinusValue > CmdItemATemp.NumABox)
                                        {
                                            return (mTopics[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                return (maxNum + 1).ToString();
                            }
                            // Area D for an edited command: the edited topic is again left out of
                            // the maximum, by reference and, while it stays in area D, by matching
                            // end address.
                            foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "D")
                                {
                                    if (mTopic.ABoxEndAdder > maxNum)
                                    {
                                        if (mTopic != ComDevObj)
                                        {
                                            if (ComDevObj.ABoxObj != "D" || mTopic.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                            {
                                                maxNum = mTopic.ABoxEndAdder;
                                            }
                                        }
                                    }
                                }
                            }
                            // If nothing else in area D ends above 999, the edited command is
                            // placed at 1000.
                            if (maxNum <= 999)//当abox数据中开始有数据时再分配
                            {
                                return "1000";
                            }

                            CmdItemATemp.ABoxObj = "D";
                            CmdItemATemp.DataFormat = cmbxDataFormat.Text;
                            CmdItemATemp.Num = GetObjNum().ToString();
                            CmdItemATemp.ABoxOffset = (maxNum + 1).ToString();

                            // The new D range would pass the address limit, so the gap search runs
                            // with the edited topic left out.
                            if (CmdItemATemp.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<MTopic> mTopics = new List<MTopic>();
                                MTopic mTopicDefault = new MTopic();
                                mTopicDefault.ABoxObj = "D";
                                mTopicDefault.DataFormat = "Word";
                                mTopicDefault.ABoxOffset = "999";
                                mTopicDefault.Num = "1";
                                mTopics.Add(mTopicDefault);
                                foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                                {
                                    if (mTopic.ABoxObj == "D")
                                    {
                                        if (ComDevObj != mTopic)
                                        {
                                            MTopic mTopicAdd = new MTopic();
                                            mTopicAdd.ABoxObj = mTopic.ABoxObj;
                                            mTopicAdd.DataFormat = mTopic.DataFormat;
                                            mTopicAdd.ABoxOffset = mTopic.ABoxOffset;
                                            mTopicAdd.Num = mTopic.Num;
                                            mTopics.Add(mTopicAdd);
                                        }
                                    }
                                }
                                mTopics.Sort();
                                // Each gap must be strictly wider than the edited command's new
                                // NumABox.
                                for (int i = 0; i < (mTopics.Count - 1); i++)
                                {
                                    int MinusValue = mTopics[i + 1].ABoxStartAdder - mTopics[i].ABoxEndAdder;
                                    if (MinusValue > CmdItemATemp.NumABox)
                                    {
                                        return (mTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (maxNum + 1).ToString();
                        }
                        #endregion
                        else//如果是初始化界面，新添加情况，则返回1000
                        {
                            return "1000";
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure is re-thrown with a data-processing prefix. BtnOK_Click adds its
                // own format-check prefix in front, so the user sees both.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 防止重复，抛出异常
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse(Int64 objaddr)
        {
            // Checks a manually entered ABox address and returns it unchanged when it is accepted.
            // The address must be between 0 and 99999. The range it would occupy must not overlap
            // any existing topic in the same area, M for bit formats and D otherwise.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                // In new mode, an empty topic list accepts any address in range without further
                // checks.
                if (!IsModify)
                {
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        #region   新添加模式下分配模式不能对已知对象冲突，先找最大的
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The candidate's range is computed by MTopic from the selected
                            // format, the object count and the typed address.
                            MTopic mTopicSetBit = new MTopic();
                            mTopicSetBit.DataFormat = cmbxDataFormat.Text;
                            mTopicSetBit.Num = GetObjNum().ToString();
                            mTopicSetBit.ABoxOffset = objaddr.ToString();
                            foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                            {
                                if (mTopic.ABoxObj == "M")
                                {

                                    // The four tests together catch any overlap: an existing range
                                    // holding the new start or the new end, or the new range
                                    // holding an existing start or end. For example, an existing
                                    // 1000–1009 and a new 1008–1011 fail on the first test.
                                    if (mTopic.ABoxStartAdder <= mTopicSetBit.ABoxStartAdder && mTopicSetBit.ABoxStartAdder <= mTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (mTopic.ABoxStartAdder <= mTopicSetBit.ABoxEndAdder && mTopicSetBit.ABoxEndAdder <= mTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (mTopicSetBit.ABoxStartAdder <= mTopic.ABoxStartAdder && mTopic.ABoxStartAdder <= mTopicSetBit.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (mTopicSetBit.ABoxStartAdder <= mTopic.ABoxEndAdder && mTopic.ABoxEndAdder <= mTopicSetBit.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }

                            return objaddr.ToString();
                        }
                        // Same overlap tests for area D against the selected non-bit format.
                        MTopic mTopicSet = new MTopic();
                        mTopicSet.DataFormat = cmbxDataFormat.Text;
                        mTopicSet.Num = GetObjNum().ToString();
                        mTopicSet.ABoxOffset = objaddr.ToString();
                        foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                        {
                            if (mTopic.ABoxObj == "D")
                            {

                                // Touching is also a conflict, because the bounds are inclusive on
                                // both sides. A new range starting exactly at an existing end is
                                // rejected.
                                if (mTopic.ABoxStartAdder <= mTopicSet.ABoxStartAdder && mTopicSet.ABoxStartAdder <= mTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopic.ABoxStartAdder <= mTopicSet.ABoxEndAdder && mTopicSet.ABoxEndAdder <= mTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopicSet.ABoxStartAdder <= mTopic.ABoxStartAdder && mTopic.ABoxStartAdder <= mTopicSet.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopicSet.ABoxStartAdder <= mTopic.ABoxEndAdder && mTopic.ABoxEndAdder <= mTopicSet.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }

                            }
                        }
                        return objaddr.ToString();
                        #endregion
                    }
                    else//如果是初始化界面，则直接返回填写的地址
                    {
                        return objaddr.ToString();
                    }
                }

                #region   修改模式下检查地址是否与其它指令冲突
                // Modify mode uses the same overlap tests but skips the edited command itself, so
                // it does not conflict with its own old range.
                if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                {
                    MTopic mTopicSetBit = new MTopic();
                    mTopicSetBit.DataFormat = cmbxDataFormat.Text;
                    mTopicSetBit.Num = GetObjNum().ToString();
                    mTopicSetBit.ABoxOffset = objaddr.ToString();
                    foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                    {
                        if (mTopic.ABoxObj == "M")
                        {
                            if (mTopic != ComDevObj)
                            {
                                if (mTopic.ABoxStartAdder <= mTopicSetBit.ABoxStartAdder && mTopicSetBit.ABoxStartAdder <= mTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopic.ABoxStartAdder <= mTopicSetBit.ABoxEndAdder && mTopicSetBit.ABoxEndAdder <= mTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopicSetBit.ABoxStartAdder <= mTopic.ABoxStartAdder && mTopic.ABoxStartAdder <= mTopicSetBit.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (mTopicSetBit.ABoxStartAdder <= mTopic.ABoxEndAdder && mTopic.ABoxEndAdder <= mTopicSetBit.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                    }
                    return objaddr.ToString();
                }
                // Modify mode for area D applies the same self-exclusion and the same four overlap
                // tests.
                MTopic mTopicSet2 = new MTopic();
                mTopicSet2.DataFormat = cmbxDataFormat.Text;
                mTopicSet2.Num = GetObjNum().ToString();
                mTopicSet2.ABoxOffset = objaddr.ToString();
                foreach (MTopic mTopic in MqttDoc.Init.TopicList)
                {
                    if (mTopic.ABoxObj == "D")
                    {
                        if (mTopic != ComDevObj)
                        {
                            if (mTopic.ABoxStartAdder <= mTopicSet2.ABoxStartAdder && mTopicSet2.ABoxStartAdder <= mTopic.ABoxEndAdder)
                            {
                                throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                            }
                            else if (mTopic.ABoxStartAdder <= mTopicSet2.ABoxEndAdder && mTopicSet2.ABoxEndAdder <= mTopic.ABoxEndAdder)
                            {
                                throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                            }
                            else if (mTopicSet2.ABoxStartAdder <= mTopic.ABoxStartAdder && mTopic.ABoxStartAdder <= mTopicSet2.ABoxEndAdder)
                            {
                                throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                            }
                            else if (mTopicSet2.ABoxStartAdder <= mTopic.ABoxEndAdder && mTopic.ABoxEndAdder <= mTopicSet2.ABoxEndAdder)
                            {
                                throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                            }
                        }
                    }
                }
                // The typed address is returned as text and becomes ABoxOffset.
                return objaddr.ToString();
                #endregion
            }
            catch (Exception ex)
            {
                // The error is re-thrown with the same data-processing prefix that the automatic
                // allocator uses.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }

        }

        /// <summary>
        /// Converts the selected value type into the numeric code that is stored as ObjectType,
        /// from "0" for byte to "7" for double. ModifyInitShow reads these codes back through
        /// ObjectTypeInt, and SiemensCheck tests them against format rules.
        /// </summary>
        private string GetMqttObjType()
        {
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string str = cmbxMDataType.SelectedValue.ToString();
                // Text that matches no known type falls back to "0", the byte code. Having no
                // selection at all throws instead.
                if (str == cmbxItm1Byte)
                    return "0";
                else if (str == cmbxItm2Short)
                    return "1";
                else if (str == cmbxItm3UShort)
                    return "2";
                else if (str == cmbxItm5Long)
                    return "3";
                else if (str == cmbxItm6ULong)
                    return "4";
                else if (str == cmbxItm7Longlong)
                    return "5";
                else if (str == cmbxItm8Float)
                    return "6";
                else if (str == cmbxItm9Double)
                    return "7";
                else
                    return "0";
            }
            else
                throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }

        /// <summary>
        /// 关闭窗口方法
        /// </summary>
        public void CloseCmdSetWin()
        {
            // Closes whichever host window shows this page: the V210 window if it exists and is
            // active, otherwise the V200 one. Any failure, such as that window not existing, is
            // ignored.
            try
            {
                if (CmdSetWinV210.WinSelf != null && CmdSetWinV210.WinSelf.IsActive)
                {
                    CmdSetWinV210.WinSelf.Close();
                }
                else
                {
                    CmdSetWinV200.WinSelf.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 指令设置页面的取消按钮的页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written on cancel. ComDevObj and the topic list only change in
            // BtnOK_Click.
            CloseCmdSetWin();
        }

        /// <summary>
        /// 根据数据类型与数据格式获取对象数量
        /// </summary>
        /// <returns></returns>
        private int GetObjNum()
        {
            // Counts how many device objects one value occupies, from the type size and the
            // format's unit size. For BYTE, a byte takes 1, short 2, long 4 and longlong 8. WORD
            // halves those, so a double takes 4. DWORD halves them again, so a long takes 1 and a
            // double 2.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string str = cmbxMDataType.SelectedValue.ToString();
                if (str == cmbxItm1Byte)
                {
                    return 1;
                }
                else if (str == cmbxItm2Short || str == cmbxItm3UShort)
                {
                    // Two-byte types take two objects only when the format name contains "BYTE".
                    // Every other format counts them as one.
                    if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }

                }
                else if (str == cmbxItm5Long || str == cmbxItm6ULong || str == cmbxItm8Float)
                {
                    // Four- and eight-byte types only have counts for BYTE, WORD and DWORD. Any
                    // other format name falls through to the exception below.
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4;
                        case "WORD":
                            return 2;
                        case "DWORD":
                            return 1;
                        default:
                            break;
                    }
                }
                else if (str == cmbxItm7Longlong || str == cmbxItm9Double)
                {
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8;
                        case "WORD":
                            return 4;
                        case "DWORD":
                            return 2;
                        default:
                            break;
                    }

                }

            }
            // This is also reached when no type is selected. ObjNumCheck, the allocators and
            // BtnOK_Click all surface this error.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        /// <summary>
        /// 指令设置页面的确定按钮的页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation and derivation run first in one try block, and nothing is written to the
            // topic list unless every step succeeds.
            string DevAddrTemp;
            int DevAddObjNum;//设备中实际地址变化
            string ABoxAddrTemp;
            string ABoxObjNum;
            try
            {
                // The order matters. StartAddreCheck may reset the address text before
                // ParseOffAddr reads it. ObjNumCheck enforces the per-command limit before the
                // type length is taken from its second call.
                OrdNameCheck();
                StartAddreCheck();
                ObjNumCheck();
                SiemensCheck();
                DevAddrTemp = ParseOffAddr();
                DevAddObjNum = GetObjNum();
                ABoxObjNum = ObjNumCheck();
                // The global auto-allot flag picks automatic placement or the overlap check of the
                // typed number.
                if (LoadParam.Init.IsAutoAllot)
                {
                    ABoxAddrTemp = AboxObjOffParse();
                }
                else
                {
                    ABoxAddrTemp = AboxObjOffParse(nbxAboxOff.Number); ;
                }
            }
            catch (Exception mge)
            {
                // Any failed check is shown with a format-check prefix, and the page stays open
                // for correction.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + mge.Message);
                return;
            }
            try
            {

                if (!IsModify)
                {

                    // A new command copies the device connection fields from the template topic,
                    // then takes its command fields from the controls.
                    MTopic MTopicNew = new MTopic();
                    #region   添加新参数到列表
                    MTopicNew.DeviceName = ComDevObj.DeviceName;
                    MTopicNew.Protocol = ComDevObj.Protocol;
                    MTopicNew.ProtocolFileName = ComDevObj.ProtocolFileName;
                    MTopicNew.DeviceStation = ComDevObj.DeviceStation;
                    MTopicNew.NetIP = ComDevObj.NetIP;
                    MTopicNew.NetPort = ComDevObj.NetPort;
                    MTopicNew.SerialNo = ComDevObj.SerialNo;
                    MTopicNew.LinkFlag = ComDevObj.LinkFlag;
                    MTopicNew.HighAndLow = ComDevObj.HighAndLow;

                    MTopicNew.ObjectName = tbxOrdName.Text;

                    MTopicNew.DataFormat = cmbxDataFormat.Text.ToString();
                    //传入对象属性数据
                    MTopicNew.ObjName = OrderPrtol.MapObjectName;
                    // The device offset comes from ParseOffAddr, while ShowOffset below keeps the
                    // text as the user typed it, for display.
                    MTopicNew.DeviceOffset = DevAddrTemp;

                    MTopicNew.Num = DevAddObjNum.ToString();

                    MTopicNew.ShowObjName = cmbxDataObjName.Text;

                    MTopicNew.ABoxOffset = ABoxAddrTemp;

                    MTopicNew.ObjectType = GetMqttObjType();

                    MTopicNew.ObjectLength = ABoxObjNum;

                    // The object's ReadOnly value "TRUE", in any case, makes a read-only command.
                    // Anything else makes it read-write.
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") MTopicNew.CmdType = "RO"; else MTopicNew.CmdType = "RW";

                    string MoveStr;

                    // With a custom start value, that text is removed from the object name to
                    // build the display prefix. String.Replace removes every occurrence, not only
                    // a leading one.
                    if (OrderPrtol.StartValue != "0")
                    {
                        MoveStr = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        MoveStr = cmbxDataObjName.Text;
                    }

                    // An enabled decimal list means the object's increment is "0.1", so the shown
                    // offset becomes prefix-integer.decimal, for example "D-100.3".
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        MTopicNew.ShowOffset = MoveStr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        // Without decimals, the integer part is upper-cased so that hex addresses
                        // show as, for example, "D-1A".
                        MTopicNew.ShowOffset = MoveStr + "-" + tbxDevOffInt.Text.ToUpper();
                    }

                    #region   Mqtt通讯参数，定制规定
                    // The mapped area uses the same rule as the allocators: M for a format
                    // containing BIT, D otherwise.
                    if (MTopicNew.DataFormat.ToUpper().Contains("BIT"))
                    {
                        MTopicNew.ABoxObj = "M";
                    }
                    else
                    {
                        MTopicNew.ABoxObj = "D";
                    }

                    // Index 0 is the with-timestamp item, stored as "TRUE".
                    if (cmbxPubtopic.SelectedIndex == 0) MTopicNew.Timestamp = "TRUE"; else MTopicNew.Timestamp = "FALSE";

                    // Publishing mode, trigger, interval, value range and tag are always fixed
                    // values. Only the timestamp and decimal places come from the page.
                    MTopicNew.PublishMode = "2";//发布方式
                    MTopicNew.Triggermode = "1";//触发方式
                    MTopicNew.Intervaltime = "60";//发布间隔
                    MTopicNew.Maxvalue = "99999";
                    MTopicNew.Minvalue = "0";
                    MTopicNew.Numtag = "1";
                    #endregion
                    // The text of the decimal-places item, "0" to "5", is what ModifyInitShow
                    // turns back into a list index.
                    MTopicNew.Unit = cmbxXiaoshuwei.Text;//修改小数位

                    // Appending to the shared list makes this command part of the range checks for
                    // every later allocation and manual address check.
                    MqttDoc.Init.TopicList.Add(MTopicNew);//新创建的指令
                    #endregion
                }
                else
                {
                    #region   修改既有指令参数

                    // Edits are written into the passed topic in place. Its device connection
                    // fields stay as they were.
                    ComDevObj.ABoxOffset = ABoxAddrTemp;
                    ComDevObj.ObjectName = tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComDevObj.CmdType = "RO"; else ComDevObj.CmdType = "RW";
                    ComDevObj.DataFormat = cmbxDataFormat.Text.ToString();

                    ComDevObj.ObjName = OrderPrtol.MapObjectName;
                    ComDevObj.DeviceOffset = DevAddrTemp;
                    ComDevObj.Num = DevAddObjNum.ToString();
                    ComDevObj.ShowObjName = cmbxDataObjName.Text;

                    string StrObjTemp;
                    if (OrderPrtol.StartValue != "0")
                    {
                        StrObjTemp = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        StrObjTemp = cmbxDataObjName.Text;
                    }

                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = StrObjTemp + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = StrObjTemp + "-" + tbxDevOffInt.Text.ToUpper();
                    }

                    //设备对象转化为Abox对象，Xml文件中类型名称加r

                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }
                    // The type code and byte length are recalculated even when the type is
                    // unchanged.
                    ComDevObj.ObjectType = GetMqttObjType();
                    ComDevObj.ObjectLength = ABoxObjNum;


                    if (cmbxPubtopic.SelectedIndex == 0) ComDevObj.Timestamp = "TRUE"; else ComDevObj.Timestamp = "FALSE";

                    ComDevObj.PublishMode = "2";//发布方式
                    ComDevObj.Triggermode = "1";//触发方式
                    ComDevObj.Intervaltime = "60";//发布间隔
                    ComDevObj.Maxvalue = "99999";
                    ComDevObj.Minvalue = "0";
                    ComDevObj.Numtag = "1";
                    ComDevObj.Unit = cmbxXiaoshuwei.Text;//修改小数位
                    #endregion
                }

                // The monitoring list is refreshed by calling its selection handler directly with
                // placeholder arguments, then the host window closes.
                object sender1 = new object();
                RoutedEventArgs e1 = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(sender1, e1);

                CloseCmdSetWin();
            }
            catch (Exception mge)
            {
                // An error from the refresh or the close is shown here after the topic has already
                // been added or changed, and the window stays open.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + mge.Message);
            }
        }

    }
}
