/*
 * Lets the user define or edit one MTopic entry for a device. It reads the device's protocol XML
 * to offer data formats, data objects and address rules, then validates the input and stores the
 * result in MqttDoc.Init.TopicList. Showing the page starts a chain of refreshes: the format combo
 * loads the object list and format limits into OrderPrtol, and the object combo loads the address
 * radix, start value and range. OrderPrtol is the shared state that the address check, the address
 * conversion and the object-count check read later, so a format and an object must be selected
 * before those run. On OK the checks run in a fixed order, the device offset and ABox address are
 * computed, and the topic is added or updated before the monitor list is refreshed and the host
 * window closes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static BoxV2_02.Business.GlbObj;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.S01DevTopicList
{
    /// <summary>
    /// ALiCmdSet.xaml 的交互逻辑
    /// </summary>
    public partial class ALiCmdSet : Page
    {
        //---------------引入对象------------
        readonly MTopic ComDevObj = new MTopic();
        /// <summary>
        /// Holds the protocol document for ComDevObj.ProtocolFileName, reloaded each time the page
        /// becomes visible; every refresh below reads its /Info/DataFormat node, whose children are
        /// the formats and whose grandchildren are the data objects of each format.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Set only by the two-argument constructor; it selects between filling the form from
        /// ComDevObj and creating a new topic, and it changes how the name uniqueness and ABox
        /// address checks treat the edited entry.
        /// </summary>
        private bool IsModify = false;
        //---------------相关定义------------
        private readonly string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        /// <summary>
        /// These captions, together with the byte one above, are both the items shown in
        /// cmbxMDataType and the keys that the type lookups compare by string equality, so each
        /// caption must stay unique and must be the same instance that was added to the combo.
        /// </summary>
        private readonly string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        private readonly string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        private readonly string cmbxItm5Long = MLanguage.Switch("int（双字十进制数）", "int32（Decimal number）");
        private readonly string cmbxItm8Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        private readonly string cmbxItm9Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");
        private XmlNode DataObjNameNode;
        /// <summary>
        /// Working copy of the protocol attributes for the current format and data object;
        /// DataObjNameRefresh and DevStartAddreRefresh fill it, and the range check, input filter,
        /// offset conversion and object-count check read it.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();


        //--------------------------------------函数--------------------------------------
        /// <summary>
        /// 新建指令初始化显示
        /// </summary>
        private void NewAddInitShow()
        {
            // Exceptions from loading or filling the form are shown to the user instead of
            // stopping the page.
            try
            {
                // Reloaded on every show, so each new entry starts from the protocol file of the
                // device held in ComDevObj.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // The form is filled only when the loaded document has more than one top-level
                // node; otherwise the format and object lists stay empty and only the publish
                // interval state is set.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    //获取数据格式
                    XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element of DataFormat becomes one format entry, listed by element
                    // name in document order.
                    foreach (XmlNode sxmlNod in dataFormatNode)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(sxmlNod.Name);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    // Selecting the first format raises SelectionChanged, which runs
                    // DataObjNameRefresh; that loads the objects and selects the first one, which
                    // in turn runs DevStartAddreRefresh, so by the next line OrderPrtol and the
                    // data type list are filled.
                    cmbxDataFormat.SelectedIndex = 0;
                    cmbxDataObjName.SelectedIndex = 0;
                }
                // Applies the publish-interval rule for the current trigger, which is index 0
                // (value change) from the markup, so the interval is fixed at 5 and disabled.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 修改指令初始化显示
        /// </summary>
        private void ModifyInitShow()
        {
            // Fills the form from the topic being edited; unlike NewAddInitShow it has no try
            // block, so a malformed stored value (for example a non-numeric Triggermode) throws
            // out of Page_IsVisibleChanged.
            tbxOrdName.Text = ComDevObj.ObjectName;
            tbxIdentity.Text = ComDevObj.Identifier;

            // Same document loading as for a new entry, so the stored format and object names can
            // be matched against what the protocol offers now.
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                //获取数据格式
                XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode sxmlNod in dataFormatNode)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(sxmlNod.Name);
                    }
                    catch
                    {
                    }
                }
                // Order matters here: setting the format text selects that item and runs the
                // refresh chain, which rebuilds the object list and resets the offset fields; only
                // then are the stored object, offset and type applied, so the refresh does not
                // overwrite them.
                cmbxDataFormat.Text = ComDevObj.DataFormat;
                cmbxDataObjName.Text = ComDevObj.ShowObjName;
                // ShowOffsetNum holds the address as shown to the user; for example "100.3" is
                // split into "100" for the integer box and "3" for the decimal combo, while "100"
                // goes straight to the integer box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".")+1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                // Rebuilds the type list with the same rule as RefreshMDataType, because the
                // refresh chain selected the first item and the saved type must be reselected from
                // a fresh list.
                cmbxMDataType.Items.Clear();
                if (ComDevObj.DataFormat.ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    // The filter is by substring, so "DWORD" matches both tests: a Word format
                    // drops byte, and a DWord format drops byte, short and ushort, leaving int,
                    // float and double.
                    if (ComDevObj.DataFormat.ToUpper().Contains("WORD"))
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    if (ComDevObj.DataFormat.ToUpper().Contains("DWORD"))
                    {
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }

                // ObjectTypeInt uses the same codes that GetMqttObjType writes (0, 1, 2, 3, 6, 7);
                // any other code leaves the first list item selected by the refresh.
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
                    case 6:
                        cmbxMDataType.SelectedItem = cmbxItm8Float;
                        break;
                    case 7:
                        cmbxMDataType.SelectedItem = cmbxItm9Double;
                        break;
                }
                // Triggermode and Numtag are stored one-based while the combo indexes are
                // zero-based, so a stored "2" selects index 1, the conditional trigger.
                cmbxTrigger.SelectedIndex = Convert.ToInt32(ComDevObj.Triggermode)-1;
                if (cmbxTrigger.SelectedIndex == 1)
                {
                    cmbxValueTrigger.IsEnabled = true;
                    nbxMinValue.IsEnabled = true;
                    nbxMaxValue.IsEnabled = true;
                    
                    // The thresholds are restored only for the conditional trigger; for the other
                    // modes the condition and limits are cleared, matching what BtnOK_Click stores
                    // for them.
                    cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComDevObj.Numtag)-1;
                    nbxMinValue.Number = Convert.ToDouble(ComDevObj.Minvalue);
                    nbxMaxValue.Number = Convert.ToDouble(ComDevObj.Maxvalue);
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
                // Index 0 (value change) does not use an interval, so the box is fixed at 5 and
                // disabled; the other modes restore the stored interval.
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);
                }
                else
                {
                    nbxPubTime.Text = "5";
                    nbxPubTime.IsEnabled = false;
                }
                // Unit is restored last; TbxUnit_TextChanged trims anything longer than 10
                // characters as it is assigned.
                tbxUnit.Text = ComDevObj.Unit;
            }
        }
        /// <summary>
        /// 界面语言处理
        /// </summary>
        private void LanguangeHint()
        {
            // The markup carries the Chinese captions, so nothing is replaced when the interface
            // language is Chinese; otherwise every visible caption, including the combo items, is
            // swapped for English text.
            if (MLanguage.IsChinese)
            {
                return;
            }
            swbtnAutoallot.TextLeft = "Auto Allot";
            swbtnAutoallot.TextRight = "Manually";

            lbTitle.Content = "Communication Order setting";
            hlbDevice.Content = "Device";
            lbOrdname.Content = "Order Name：";
            lbIdentity.Content = "Identifier：";
            lbDataFormat.Content = "Data Format：";
            lbDataObjName.Content = "Data Object：";
            lbStartAdrr.Content = "StartAdrr：";
            lbIdentity.Content = "Identifier：";
            lbAboxOff.Content = "ABox Mapped：";
            lbMqtt.Content = "MQTT";

            hlbDataType.Content = "Data Type：";
            lbTrigger.Content = "Trigger mode：";
            cmbxiZhiGaiBian.Content = "Value changes";
            cmbxiManZuTiaoJian.Content = "Conditional trigger";
            cmbxtrigsettim.Content = "Fixed cycle";
            lbValueTrigger.Content = "Trigger condition：";
            cmbxiXiaoYu.Content = "Less than";
            cmbxiFanWei.Content = "Come within";
            cmbxiDaYu.Content = "Greater than";
            cmbxiBuDeng.Content = "Unequal  to";
            cmbxiChaoChu.Content = "Out of range";
            lbMinValue.Content = "Min Value：";
            lbMaxValue.Content = "Max Value：";
            lbPubTime.Content = "Publish interval：";
            lbUnit.Content = "Unit：";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }

        /// <summary>
        /// 重载构造函数
        /// </summary>
        public ALiCmdSet(MTopic mTopic)
        {
            // Creates the page for a new entry; mTopic supplies the device fields (name, protocol
            // file, station, network and serial settings) that are copied into the new topic on
            // OK.
            InitializeComponent();
            ComDevObj = mTopic;
        }
        /// <summary>
        /// The bool's value is not read; choosing this overload is what puts the page in edit mode,
        /// and mTopic is the topic that is updated in place on OK.
        /// </summary>
        public ALiCmdSet(MTopic mTopic, bool IsChange)
        {
            InitializeComponent();
            IsModify = true;
            ComDevObj = mTopic;
        }
        

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs when the page is shown as well as when it is hidden; the form is filled only on
            // the transition to visible.
            if (IsVisible)
            {
                if (IsModify)
                {
                    ModifyInitShow();   //修改指令初始化显示
                }
                else
                {
                    NewAddInitShow();   //新建指令初始化显示
                }

                // The allocation mode is global state in LoadParam.Init; in automatic mode the
                // manual ABox address field is hidden and BtnOK_Click computes the address itself.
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
            // Runs on both visibility transitions, so the English captions are applied again
            // whenever the page is shown.
            LanguangeHint();
        }

        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbx = sender as TextBox;
                if (tbx.IsEnabled)
                {
                    tbx.Background = System.Windows.Media.Brushes.Transparent;
                    tbx.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    tbx.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbx.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7E7E7E"));
                    tbx.Text = "";
                }
            }
            catch (Exception exc)
            {
                MsgHint.Show(exc.Message);
            }
        }

        /// <summary>
        /// 刷新MQTT数据类型
        /// </summary>
        private void RefreshMDataType()
        {
            // Any failure, such as having no format selected so that SelectedValue is null, is
            // ignored and leaves the type list in whatever state it had reached.
            try
            {
                cmbxMDataType.Items.Clear();
                // A Bit format can only be published as byte, so the list holds that single item
                // and the combo is disabled.
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.IsEnabled = true;
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm2Short);
                    cmbxMDataType.Items.Add(cmbxItm3UShort);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    // Word keeps short, ushort, int, float and double; DWord, which also contains
                    // "WORD", keeps only int, float and double.
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("WORD"))
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("DWORD"))
                    {
                        cmbxMDataType.Items.Remove(cmbxItm2Short);
                        cmbxMDataType.Items.Remove(cmbxItm3UShort);
                    }
                }
                // Always selects the first remaining type, so a format change discards the user's
                // earlier type choice.
                cmbxMDataType.SelectedIndex = 0;
                // Same interval rule as CmbxPubModeChangeRefresh, except that an enabled box is
                // set from ComDevObj.Intervaltime rather than defaulting to 5.
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);
                }
                else
                {
                    nbxPubTime.Text = "5";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// 刷新数据对象名
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the object list changes its selection, which raises
            // CmbxDataObjName_SelectionChanged before the new items are added.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                //获取数据格式
                XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Records the chosen format in OrderPrtol before the format node is read, so the
                // value is set even if the node is not found.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                foreach (XmlNode sxmlNod in dataFormatNode)
                {
                    try
                    {
                        // Only the element whose name equals the selected format is read;
                        // exceptions for a single node, including a null selection, are swallowed
                        // and the loop goes on.
                        if (cmbxDataFormat.SelectedValue.ToString() == sxmlNod.Name)
                        {
                            try
                            {
                                // A missing attribute makes Attributes[...] return null and .Value
                                // throw, so each catch supplies a default: increment 1, decimals
                                // 7, objects per command 99999 and object scale 2.
                                OrderPrtol.Increment = sxmlNod.Attributes["increment"].Value; // 数据格式中的 增量
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = sxmlNod.Attributes["maxDecimalNum"].Value; // 数据格式中的 小数位
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = sxmlNod.Attributes["maxNumOneCmd"].Value; // 数据格式中的 每个指令最大数量
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            // For gateway versions from V213 on, maxnum2 overrides the per-command
                            // object limit when present; if it is missing, the value read from
                            // maxNumOneCmd or its default stays.
                            if (GlbObj.Init.VersionInfo >= VersionType.V213)
                            {
                                try
                                {
                                    OrderPrtol.MaxNumOneCmd = sxmlNod.Attributes["maxnum2"].Value; // 数据格式中的 每个指令最大数量
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = sxmlNod.Attributes["objectNumScale"].Value; // 最大数据对象倍数
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            DataObjNameNode = sxmlNod;
                            // The child element names of the chosen format are the data objects
                            // offered to the user.
                            foreach (XmlNode sxmlNod1 in sxmlNod)
                            {
                                cmbxDataObjName.Items.Add(sxmlNod1.Name);
                            }
                            break;
                        }
                    }
                    catch
                    {
						// ignored
                    }
                }
                // Selecting the first object runs DevStartAddreRefresh, which loads that object's
                // radix, start value and range into OrderPrtol.
                cmbxDataObjName.SelectedIndex = 0;
            }
            // The type list depends on the format, so it is rebuilt after every format change,
            // even when the protocol document is missing.
            RefreshMDataType();
        }
        /// <summary>
        /// 刷新设备开始地址
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Loads the address rules of the selected data object into OrderPrtol and sets up the
            // decimal-place combo; it walks the same format node as DataObjNameRefresh and stops
            // at the first match.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                //获取数据格式
                XmlNode dataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode sxmlNod in dataFormatNode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == sxmlNod.Name)
                        {
                            foreach (XmlNode sxmlNod1 in sxmlNod)
                            {
                                if (sxmlNod1.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    try
                                    {
                                        OrderPrtol.Increment = sxmlNod.Attributes["increment"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.Increment = "1";
                                    }
                                    try
                                    {
                                        OrderPrtol.MaxDecimalNum = sxmlNod.Attributes["maxDecimalNum"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MaxDecimalNum = "7";
                                    }
                                    // The object's own increment and decimal count are read only
                                    // when the format-level increment is "1"; a format that
                                    // already declares another increment, such as 0.1, keeps its
                                    // own values.
                                    if (OrderPrtol.Increment == "1")    // 数据格式中的 增量
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = sxmlNod1.Attributes["increment"].Value; //读取 数据对象 中的 增量
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = sxmlNod1.Attributes["maxDecimalNum"].Value; // 读取 数据对象 中的 小数位
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    try
                                    {
                                        // Each setting has a default when its child element is
                                        // missing: radix 10, start value 0, read-only FALSE.
                                        OrderPrtol.ViewPower = sxmlNod1.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = sxmlNod1.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = sxmlNod1.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }

                                    try
                                    {
                                        // MapObject's name attribute is the object name stored in
                                        // the topic; without it the object element's own name is
                                        // used.
                                        OrderPrtol.MapObjectName = sxmlNod1.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = sxmlNod1.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = sxmlNod1.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = sxmlNod1.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty ValueMax turns off the address range check in
                                        // CheckDevOffInt, so objects with no MapObject range
                                        // accept any address.
                                        OrderPrtol.ValueMax = "";
                                    }
                                    break;
                                }
                            }
                            // Validates the address already in the integer box against the new
                            // object's range; an out-of-range value is replaced by the object's
                            // start value.
                            CheckDevOffInt();
                            // Only an increment of exactly "0.1" enables decimal addresses; the
                            // combo offers 0 up to MaxDecimalNum, so the default 7 gives eight
                            // choices, 0 to 7, with 0 selected.
                            if (OrderPrtol.Increment == "0.1")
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
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = false;
                            }
                            
                            break;
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
                
            }
        }

        /// <summary>
        /// 检查设备地址
        /// </summary>
        /// <returns></returns>
        private bool CheckDevOffInt()
        {
            // Returns true when the entered address lies in the object's range, or when either
            // range bound is empty; otherwise it resets the box to StartValue and returns false,
            // so a failed check also changes the input.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // SysConvert turns the typed text, written in the radix given by ViewPower, into
                // the string that Convert.ToInt64 parses; empty or invalid text makes the
                // conversion throw, and the exception reaches the caller.
                Int64 tmpint = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= tmpint && tmpint <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // Resetting to the start value keeps the box valid after a failure;
                    // StartAddreCheck still reports the failure, because the return value is
                    // false.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 输入限制
        /// </summary>
        /// <param name="strinput"></param>
        /// <returns></returns>
        private bool CheckDevOffInput(string strinput)
        {
            // Builds a pattern for characters that are not allowed, so a match means the input
            // must be rejected; an unknown radix keeps the decimal-digit pattern.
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
            // For radix 8, typing "9" matches the pattern and returns true; for radix 16, "F" and
            // "f" pass and "G" is rejected.
            return re.IsMatch(strinput);

        }
        

        /**************************数据对象区**********************/
        /// <summary>
        /// 启用或禁用自动分配地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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

        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Refreshes the objects, address rules and type list for the new format before the
                // ABox register letter is updated.
                DataObjNameRefresh();
                // Bit formats map to ABox M registers and all others to D registers; the same rule
                // sets ABoxObj when the topic is saved.
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper().Contains("BIT"))
                {
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (Exception exc)
            {
                MsgHint.Show(exc.Message);
            }
        }

        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each object change reloads the radix, start value, range and decimal setting that
            // the address fields depend on.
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
            // Setting Handled to true drops the keystroke, so only digits of the current object's
            // radix reach the box; text pasted into the box does not pass through this filter.
            e.Handled = CheckDevOffInput(e.Text);
        }
        /**************************数据发送区**********************/
        /// <summary>
        /// MQTT数据主题发布模式
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                // Interval rule shared with the trigger handler: modes after index 0 publish on an
                // interval that defaults to 5 if blank, while value change fixes it at 5 and
                // disables the box.
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "5";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch
            {
                // ignored
            }
        }
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The condition and threshold fields are changed only once a data type is
                // selected; before that, only the interval state below is updated.
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    // Choosing the conditional trigger preselects the range condition (index 1)
                    // with limits 0 and 99999999999; any other mode clears them, so Numtag later
                    // saves as "0" and the limits save as empty strings.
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
                // Repeats the interval rule so the interval box follows the trigger even when the
                // threshold block above was skipped.
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "5";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch
            {
                // ignored
            }
        }

        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
                if (nbxPubTime.Number < 1)
                {
                    nbxPubTime.Number = 1;
                }
            }
            catch
            {
                // ignored
            }
        }

        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cuts the unit to its first 10 characters and warns; assigning the trimmed text
            // raises this handler again, but the length is then 10 and nothing more happens.
            if (tbxUnit.Text.Length > 10)
            {
                MsgHint.Show(MLanguage.Switch("数据单位长度不能大于10", "The unit length of data shall not be greater than 10"));
                tbxUnit.Text = tbxUnit.Text.Substring(0, 10);
            }
        }
        /// <summary>
        /// 指令名称检查
        /// </summary>
        private void OrdNameCheck()
        {
            // Checks run in this order: not empty, allowed characters, byte length at most 20,
            // then uniqueness; the first failure throws with a localized message that BtnOK_Click
            // shows.
            if (tbxOrdName.Text.Length > 0) //设备名称不能为空
            {
                if (StringFormat.IsChineseName02(tbxOrdName.Text))
                {
                    // Length is counted in bytes by StringFormat.GetByteLength, so names with
                    // Chinese characters reach the limit with fewer characters than names in Latin
                    // letters.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }
                    // An edit that keeps the original name skips the uniqueness scan, since the
                    // topic itself would otherwise match.
                    if (IsModify && tbxOrdName.Text == ComDevObj.ObjectName)
                    {

                    }
                    else
                    {
                        // Names must be unique only among topics of the same device; two devices
                        // may each have an entry with the same name.
                        foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                        {
                            if (tbxOrdName.Text == tmpNode.ObjectName && ComDevObj.DeviceName == tmpNode.DeviceName)
                            {
                                throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                            }
                        }
                    }
                }
                else //设备名称不能包含非法字符
                {
                    throw new Exception(MLanguage.Switch("指令名称只允许数字、字母和汉字", "Only Numbers, letters and characters are allowed in order names"));
                }
            }
            else //设备名称不能为空
            {
                throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
            }
        }
        /// <summary>
        /// 启始地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // CheckDevOffInt also resets the box to the start value when it fails, so the user
            // sees a valid address after this error.
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// 数据类型检查，返回检查后类型
        /// </summary>
        /// <returns></returns>
        private string ObjNumCheck()
        {
            // GetObjNum gives the number of device objects the chosen type covers; it must not
            // exceed the format's per-command limit from the protocol file.
            int ObjNum = GetObjNum();
            if (ObjNum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }
            // Maps the type to its byte length: byte 1, short and ushort 2, int and float 4,
            // double 8; the result is saved as ObjectLength.
            int objLen = 0;
            string tmpstr = cmbxMDataType.SelectedItem.ToString();
            if (tmpstr == cmbxItm1Byte)
            {
                objLen = 1;
            }
            if (tmpstr == cmbxItm2Short || tmpstr == cmbxItm3UShort)
            {
                objLen = 2;
            }
            if (tmpstr == cmbxItm5Long || tmpstr == cmbxItm8Float)
            {
                objLen = 4;
            }
            if (tmpstr == cmbxItm9Double)
            {
                objLen = 8;
            }
            if (objLen == 0)
            {
                throw new Exception(MLanguage.Switch("MQTT数据类型选择异常", "MQTT data type selection exception"));
            }
            // A float on a DWord format, for example, returns "4".
            return objLen.ToString();
        }

        /// <summary>
        /// 最大小值检查
        /// </summary>
        private void MinMaxCheck()
        {
            // Bounds are compared only for the conditional trigger, the only mode in which they
            // are enabled.
            if (cmbxTrigger.SelectedIndex == 1)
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
            // A disabled box (value change mode) holds the fixed 5 and is not checked; otherwise
            // the interval must be within 1 to 65535.
            if (nbxPubTime.IsEnabled)
            {
                Int64 tmpint = nbxPubTime.Number;
                if (tmpint < 1 || 65535 < tmpint)
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
        }

        /// <summary>
        /// 对象单位检查
        /// </summary>
        private void ObjUnitCheck()
        {
            // Skipped when the unit box is not visible; otherwise the text must pass
            // StringFormat.IsXMLDocStr and be at most 10 bytes, which is stricter than the
            // 10-character trim for multi-byte text.
            if (tbxUnit.IsVisible)
            {
                if (!StringFormat.IsXMLDocStr(tbxUnit.Text))
                {
                    throw new Exception(MLanguage.Switch("单位名称包含非法字符，请重新编辑", "Unit name contains illegal characters, please re-edit"));
                }
                // Both the character check and the byte-length check run, so a 6-character Chinese
                // unit passes the trim in TbxUnit_TextChanged but can still fail here.
                if (StringFormat.GetByteLength(tbxUnit.Text) > 10)
                {
                    throw new Exception(MLanguage.Switch("单位名称过长，请重新编辑", "Unit name is too long, please edit again"));
                }
            }
        }
        /// <summary>
        /// 西门子设备检查
        /// </summary>
        private void SiemensCheck()
        {
            // Applies only when the protocol file name contains the vendor string tested here; the
            // type code comes from GetMqttObjType.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string tmpstr = GetMqttObjType();
                // Of the codes this page can produce, a Word format accepts 1 and 2 (short,
                // ushort) and a DWord format accepts 3 and 6 (int, float); other formats are not
                // checked.
                if (cmbxDataFormat.Text.ToUpper() == "WORD")
                {
                    if (tmpstr != "1" && tmpstr != "2" && tmpstr != "9" && tmpstr != "10" && tmpstr != "11")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxDataFormat.Text.ToUpper() == "DWORD")
                {
                    if (tmpstr != "3" && tmpstr != "4" && tmpstr != "6" && tmpstr != "12" && tmpstr != "13" && tmpstr != "15")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }
        /// <summary>
        /// 转换处理设备偏移量
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            // Converts the typed address into the device offset stored in DeviceOffset, using the
            // radix from ViewPower.
            string tmpstr = tbxDevOffInt.Text;
            string sysOffAddr = PrtolNode.SysConvert(tmpstr, OrderPrtol.ViewPower);
            
            // With a non-zero start value the offset is relative to it: a converted start of 100,
            // an entered 105 and a ValueMin of 0 give 5; no decimal part is appended in this case.
            if (OrderPrtol.StartValue != "0")
            {
                string tmpstr1 = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 tmpint = Convert.ToInt64(sysOffAddr) - Convert.ToInt64(tmpstr1);
                return (tmpint + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With a start value of 0, ValueMin is added to the address: a converted 12 with a
                // ValueMin of 100 gives "112", or "112.3" when the increment is 0.1 and the
                // decimal combo shows 3.
                string tmpstr2 = (Convert.ToInt64(sysOffAddr) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return tmpstr2 + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return tmpstr2;
                }
            }
        }
        /// <summary>
        /// 自分配地址
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse()
        {
            try
            {
                // Picks an ABox start address automatically; M registers for Bit formats and D
                // registers otherwise are handled separately, with 1000 as the lowest address
                // handed out.
                if (IsModify == false)
                {
                    // An empty topic list means nothing is mapped yet, so the first entry starts
                    // at 1000.
                    if (MqttDoc.Init.TopicList.Count > 0)
                    {
                        // Tracks the highest ABox end address among existing topics of the same
                        // register letter.
                        Int32 intOffset = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            //寻找最大值                            
                            foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                            {
                                // Only M topics count here; D topics live in a separate address
                                // space.
                                if (tmpNode.ABoxObj == "M" && tmpNode.ABoxEndAdder > intOffset)
                                {
                                    intOffset = tmpNode.ABoxEndAdder;
                                }
                            }
                            //判断是否小于 1000 小于1000默认起始地址为1000
                            if (intOffset <= 999)
                            {
                                // If no M topic ends above 999, allocation starts at 1000 rather
                                // than right after the highest end.
                                return "1000";
                            }
                            else
                            {
                                // A probe topic placed just after the highest end is used to learn
                                // its own end address from its format and object count.
                                MTopic tmpMtp = new MTopic
                                {
                                    ABoxObj = "M",
                                    DataFormat = "Bit",
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = (intOffset + 1).ToString()
                                };
                                //判断是否越界，越界则寻找最佳地址段
                                if (tmpMtp.ABoxEndAdder <= LoadParam.Init.ABoxMaxAddr)
                                {
                                    // When the probe ends within LoadParam.Init.ABoxMaxAddr, the
                                    // new topic is appended after the highest end; with a highest
                                    // end of 1200 it gets 1201.
                                    return (intOffset + 1).ToString();
                                }
                                else
                                {
                                    // Otherwise a gap is searched: copies of all M topics plus a
                                    // fixed entry at offset 999 are collected, so the first gap is
                                    // measured from that fixed entry.
                                    List<MTopic> tmpMTlt = new List<MTopic>();
                                    MTopic stm1 = new MTopic
                                    {
                                        ABoxObj = "M",
                                        DataFormat = "Bit",
                                        ABoxOffset = "999",
                                        Num = "1"
                                    };
                                    tmpMTlt.Add(stm1);
                                    foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                    {
                                        if (tmpNode.ABoxObj == "M")
                                        {
                                            MTopic tmpMTp = new MTopic
                                            {
                                                ABoxObj = tmpNode.ABoxObj,
                                                DataFormat = tmpNode.DataFormat,
                                                ABoxOffset = tmpNode.ABoxOffset,
                                                Num = tmpNode.Num
                                            };
                                            tmpMTlt.Add(tmpMTp);
                                        }
                                    }
                                    // The copies are ordered by MTopic's own comparison, so the
                                    // gap scan below relies on that ordering.
                                    tmpMTlt.Sort();
                                    // For each neighbouring pair, the next start minus the current
                                    // end must exceed NumABox of the probe; the first such gap
                                    // returns the current end plus one.
                                    for (int i = 0; i < tmpMTlt.Count - 1; i++)
                                    {
                                        int tmpint = tmpMTlt[i + 1].ABoxStartAdder - tmpMTlt[i].ABoxEndAdder;
                                        if (tmpint > tmpMtp.NumABox)
                                        {
                                            return (tmpMTlt[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // When no gap is large enough the allocation fails; the catch
                                    // at the end adds the "Data processing error" prefix.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                            }
                        }
                        else
                        {
                            //寻找最大值                            
                            foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                            {
                                // Same search as the M branch, restricted to D topics; the fixed
                                // lower entry uses the Word format here.
                                if (tmpNode.ABoxObj == "D" && tmpNode.ABoxEndAdder > intOffset)
                                {
                                    intOffset = tmpNode.ABoxEndAdder;
                                }
                            }
                            //判断是否小于 1000 小于1000默认起始地址为1000
                            if (intOffset <= 999)
                            {
                                return "1000";
                            }
                            else
                            {
                                MTopic tmpMtp = new MTopic
                                {
                                    ABoxObj = "D",
                                    DataFormat = cmbxDataFormat.Text,
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = (intOffset + 1).ToString()
                                };
                                //判断是否越界，越界则寻找最佳地址段
                                if (tmpMtp.ABoxEndAdder <= LoadParam.Init.ABoxMaxAddr)
                                {
                                    return (intOffset + 1).ToString();
                                }
                                else
                                {
                                    List<MTopic> tmpMTlt = new List<MTopic>();
                                    MTopic stm1 = new MTopic
                                    {
                                        ABoxObj = "D",
                                        DataFormat = "Word",
                                        ABoxOffset = "999",
                                        Num = "1"
                                    };
                                    tmpMTlt.Add(stm1);
                                    foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                    {
                                        if (tmpNode.ABoxObj == "D")
                                        {
                                            MTopic tmpMTp = new MTopic
                                            {
                                                ABoxObj = tmpNode.ABoxObj,
                                                DataFormat = tmpNode.DataFormat,
                                                ABoxOffset = tmpNode.ABoxOffset,
                                                Num = tmpNode.Num
                                            };
                                            tmpMTlt.Add(tmpMTp);
                                        }
                                    }
                                    tmpMTlt.Sort();
                                    for (int i = 0; i < tmpMTlt.Count - 1; i++)
                                    {
                                        int tmpint = tmpMTlt[i + 1].ABoxStartAdder - tmpMTlt[i].ABoxEndAdder;
                                        if (tmpint > tmpMtp.NumABox)
                                        {
                                            return (tmpMTlt[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                            }
                        }
                    }
                    else
                    {
                        // First topic in the list, so the default start address is used.
                        return "1000";
                    }

                }
                else
                {
                    // For an edit, a probe with the new format and object count decides whether
                    // the current address can be kept.
                    MTopic CtmMtp = new MTopic
                    {
                        DataFormat = cmbxDataFormat.Text,
                        Num = GetObjNum().ToString()
                    };

                    // If the new footprint is no larger and the format is unchanged, the existing
                    // address is kept, so small edits do not move the mapping.
                    if (CtmMtp.NumABox <= ComDevObj.NumABox && CtmMtp.DataFormat == ComDevObj.DataFormat)
                    {
                        return ComDevObj.ABoxOffset;
                    }
                    else
                    {
                        // With only one topic, the edited one, there is nothing to avoid, so 1000
                        // is returned.
                        if (MqttDoc.Init.TopicList.Count > 1)
                        {
                            //寻找最大值 
                            Int32 intOffset = 0;
                            if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                //寻找最大偏移
                                foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                {
                                    // The edited topic is left out of the search, both by
                                    // reference and, while it stays in the M area, by its end
                                    // address, so its old range does not push the new address upward.
                                    if (tmpNode.ABoxObj == "M" && tmpNode.ABoxEndAdder > intOffset
                                        && tmpNode != ComDevObj
                                        && (ComDevObj.ABoxObj != "M" || tmpNode.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        )
                                    {
                                        intOffset = tmpNode.ABoxEndAdder;
                                    }
                                }
                                //判断是否小于 1000 小于1000默认起始地址为1000
                                if (intOffset <= 999)
                                {
                                    // Same start-at-1000 rule as for a new entry.
                                    return "1000";
                                }
                                else
                                {
                                    CtmMtp.ABoxObj = "M";
                                    CtmMtp.DataFormat = "Bit";
                                    CtmMtp.Num = GetObjNum().ToString();
                                    CtmMtp.ABoxOffset = (intOffset + 1).ToString();
                                    //判断是否越界，越界则寻找最佳地址段
                                    if (CtmMtp.ABoxEndAdder <= LoadParam.Init.ABoxMaxAddr)
                                    {
                                        return (intOffset + 1).ToString();
                                    }
                                    else
                                    {
                                        List<MTopic> tmpMTlt = new List<MTopic>();
                                        MTopic stm1 = new MTopic
                                        {
                                            ABoxObj = "M",
                                            DataFormat = "Bit",
                                            ABoxOffset = "999",
                                            Num = "1"
                                        };
                                        tmpMTlt.Add(stm1);
                                        foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                        {
                                            // The gap list leaves out the edited topic, so its old
                                            // range counts as free space.
                                            if (tmpNode.ABoxObj == "M" && tmpNode != ComDevObj)
                                            {
                                                MTopic tmpMTp = new MTopic
                                                {
                                                    ABoxObj = tmpNode.ABoxObj,
                                                    DataFormat = tmpNode.DataFormat,
                                                    ABoxOffset = tmpNode.ABoxOffset,
                                                    Num = tmpNode.Num
                                                };
                                                tmpMTlt.Add(tmpMTp);
                                            }
                                        }
                                        tmpMTlt.Sort();
                                        for (int i = 0; i < tmpMTlt.Count - 1; i++)
                                        {
                                            int tmpint = tmpMTlt[i + 1].ABoxStartAdder - tmpMTlt[i].ABoxEndAdder;
                                            if (tmpint > CtmMtp.NumABox)
                                            {
                                                return (tmpMTlt[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                }
                            }
                            else
                            {
                                //寻找最大偏移
                                foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                {
                                    // Same exclusion for D registers: the edited topic is skipped
                                    // by reference and, while it stays in D, by end address.
                                    if (tmpNode.ABoxObj == "D" && tmpNode.ABoxEndAdder > intOffset
                                        && tmpNode != ComDevObj
                                        && (ComDevObj.ABoxObj != "D" || tmpNode.ABoxEndAdder != ComDevObj.ABoxEndAdder))
                                    {
                                        intOffset = tmpNode.ABoxEndAdder;
                                    }
                                }
                                //判断是否小于 1000 小于1000默认起始地址为1000
                                if (intOffset <= 999)
                                {
                                    return "1000";
                                }
                                else
                                {
                                    CtmMtp.ABoxObj = "D";
                                    CtmMtp.DataFormat = cmbxDataFormat.Text;
                                    CtmMtp.Num = GetObjNum().ToString();
                                    CtmMtp.ABoxOffset = (intOffset + 1).ToString();
                                    //判断是否越界，越界则寻找最佳地址段
                                    if (CtmMtp.ABoxEndAdder <= LoadParam.Init.ABoxMaxAddr)
                                    {
                                        return (intOffset + 1).ToString();
                                    }
                                    else
                                    {
                                        List<MTopic> tmpMTlt = new List<MTopic>();
                                        MTopic stm1 = new MTopic
                                        {
                                            ABoxObj = "D",
                                            DataFormat = "Word",
                                            ABoxOffset = "999",
                                            Num = "1"
                                        };
                                        tmpMTlt.Add(stm1);
                                        foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                        {
                                            if (tmpNode.ABoxObj == "D" && tmpNode != ComDevObj)
                                            {
                                                MTopic tmpMTp = new MTopic
                                                {
                                                    ABoxObj = tmpNode.ABoxObj,
                                                    DataFormat = tmpNode.DataFormat,
                                                    ABoxOffset = tmpNode.ABoxOffset,
                                                    Num = tmpNode.Num
                                                };
                                                tmpMTlt.Add(tmpMTp);
                                            }
                                        }
                                        tmpMTlt.Sort();
                                        for (int i = 0; i < tmpMTlt.Count - 1; i++)
                                        {
                                            int tmpint = tmpMTlt[i + 1].ABoxStartAdder - tmpMTlt[i].ABoxEndAdder;
                                            if (tmpint > CtmMtp.NumABox)
                                            {
                                                return (tmpMTlt[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Only the edited topic exists, so the default start address is used.
                            return "1000";
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Every failure from the allocation, including GetObjNum errors, is rethrown with
                // a localized prefix for BtnOK_Click to show.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + exc.Message);
            }
        }

        private string AboxObjOffParse(long objaddr)
        {
            // Checks a manually entered ABox address; it must be between 0 and 99999 and must not
            // overlap any existing topic of the same register letter.
            if (objaddr >= 0 && objaddr <= 99999)
            {
                try
                {
                    // For a new entry every topic of the same letter is checked; an empty list
                    // accepts the address as entered.
                    if (IsModify == false)
                    {
                        if (MqttDoc.Init.TopicList.Count > 0)
                        {
                            if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                // The probe gets its range from the current format, object count
                                // and entered offset; its ABoxObj is not set, only the existing
                                // topics are filtered by letter.
                                MTopic tmpMtp = new MTopic
                                {
                                    DataFormat = cmbxDataFormat.Text,
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = objaddr.ToString()
                                };
                                foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                {
                                    if (tmpNode.ABoxObj == "M")
                                    {
                                        // The four tests together catch any overlap of the closed
                                        // ranges: with an existing 1000–1003, a new 1002–1005
                                        // fails the first test and a new 990–1010 fails the third.
                                        if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxStartAdder && tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder && tmpMtp.ABoxEndAdder <= tmpNode.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxStartAdder && tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder && tmpNode.ABoxEndAdder <= tmpMtp.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                    }
                                }
                                // No overlap was found, so the entered address is used as is.
                                return objaddr.ToString();
                            }
                            else
                            {
                                MTopic tmpMtp = new MTopic
                                {
                                    DataFormat = cmbxDataFormat.Text,
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = objaddr.ToString()
                                };
                                foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                                {
                                    if (tmpNode.ABoxObj == "D")
                                    {
                                        if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxStartAdder && tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder && tmpMtp.ABoxEndAdder <= tmpNode.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxStartAdder && tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder)
                                        {
                                            throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                        }
                                        if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder && tmpNode.ABoxEndAdder <= tmpMtp.ABoxEndAdder)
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
                            // Nothing is mapped yet, so any address within 0 to 99999 is accepted.
                            return objaddr.ToString();
                        }

                    }
                    else
                    {
                        // For an edit, the edited topic itself is skipped, so the entry does not
                        // collide with its own old range.
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            MTopic tmpMtp = new MTopic
                            {
                                DataFormat = cmbxDataFormat.Text,
                                Num = GetObjNum().ToString(),
                                ABoxOffset = objaddr.ToString()
                            };
                            foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                            {
                                if (tmpNode.ABoxObj == "M" && tmpNode != ComDevObj)
                                {
                                    if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxStartAdder && tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder && tmpMtp.ABoxEndAdder <= tmpNode.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxStartAdder && tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder && tmpNode.ABoxEndAdder <= tmpMtp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            MTopic tmpMtp = new MTopic
                            {
                                DataFormat = cmbxDataFormat.Text,
                                Num = GetObjNum().ToString(),
                                ABoxOffset = objaddr.ToString()
                            };
                            foreach (MTopic tmpNode in MqttDoc.Init.TopicList)
                            {
                                if (tmpNode.ABoxObj == "D" && tmpNode != ComDevObj)
                                {
                                    if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxStartAdder && tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder && tmpMtp.ABoxEndAdder <= tmpNode.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxStartAdder && tmpNode.ABoxStartAdder <= tmpMtp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpMtp.ABoxStartAdder <= tmpNode.ABoxEndAdder && tmpNode.ABoxEndAdder <= tmpMtp.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Overlap messages are rethrown with the localized "Data processing error"
                    // prefix.
                    throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + exc.Message);
                }
            }
            else
            {
                // Addresses outside 0 to 99999 are rejected before any overlap check.
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
        }

        /// <summary>
        /// 获取MQTT指令类型
        /// </summary>
        /// <returns></returns>
        private string GetMqttObjType()
        {
            // Returns the type code stored in ObjectType: byte 0, short 1, ushort 2, int 3, float
            // 6, double 7; ModifyInitShow reads the same codes back, and a null selection throws
            // from ToString.
            string tmpstr = cmbxMDataType.SelectedValue.ToString();
            if (tmpstr == cmbxItm1Byte) return "0";
            else if (tmpstr == cmbxItm2Short) return "1";
            else if (tmpstr == cmbxItm3UShort) return "2";
            else if (tmpstr == cmbxItm5Long) return "3";
            else if (tmpstr == cmbxItm8Float) return "6";
            else if (tmpstr == cmbxItm9Double) return "7";
            else throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }


        /// <summary>
        /// 关闭设置窗口
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                // Closes the hosting window: the V210 window when it exists and is active,
                // otherwise the V200 window; any exception, such as neither window existing, is
                // ignored.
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

        //--------------------------------------控件响应操作------------------------------
        /// <summary>
        /// 取消按钮处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves without changing ComDevObj or the topic list.
            CloseCmdSetWin();
        }
        /// <summary>
        /// 获取数据对象数量
        /// </summary>
        /// <returns></returns>
        private int GetObjNum()
        {
            // Returns how many device objects one value of the chosen type covers in the current
            // format; with no type selected, or a combination not listed, it throws.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string strMDataFormat = cmbxMDataType.SelectedValue.ToString();
                // A byte always covers one object, which also covers Bit formats, where byte is
                // the only type offered.
                if (strMDataFormat == cmbxItm1Byte)
                {
                    return 1;
                }
                // Short and ushort cover two Byte objects, or one object in any other format.
                if (strMDataFormat == cmbxItm2Short || strMDataFormat == cmbxItm3UShort)
                {
                    if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                    {
                        return 2;
                    }
                    else
                    {
                        return 1;
                    }
                }
                // Int and float cover 4 Byte, 2 Word or 1 DWord objects; any other format name
                // falls through to the throw.
                if (strMDataFormat == cmbxItm5Long || strMDataFormat == cmbxItm8Float)
                {
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4;
                        case "WORD":
                            return 2;
                        case "DWORD":
                            return 1;
                    }
                }
                // Double covers 8 Byte, 4 Word or 2 DWord objects, so a double on Word returns 4.
                if (strMDataFormat == cmbxItm9Double)
                {
                    switch (cmbxDataFormat.Text.ToUpper())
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
            // Reached when the type or format matches none of the cases above.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// 确定按钮响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string Offset;
            int ObjNum;
            string ObjAboxOffset;
            string strObjectType;
            // All checks and conversions share one try block, so the first failure shows its
            // message and the method returns without touching the topic list.
            try
            {
                //检查对象名称
                OrdNameCheck();
                //检查设备偏移量
                StartAddreCheck();
                //数据类型检查
                ObjNumCheck();
                //最大小值检查
                MinMaxCheck();
                //发布时间检查
                PubTimeCheck();
                //对象单位检查
                ObjUnitCheck();
                //西门子类型检测
                SiemensCheck();
                //offset转换
                Offset = ParseOffAddr();
                // The count and length are worked out only after every check has passed, and are
                // reused for both the new and the edited topic.
                ObjNum = GetObjNum();
                //数据类型检查
                strObjectType = ObjNumCheck();
                //自分配地址
                if (LoadParam.Init.IsAutoAllot)
                {
                    // Automatic mode picks a free ABox address; manual mode checks the number
                    // typed into nbxAboxOff.
                    ObjAboxOffset = AboxObjOffParse();
                }
                else
                {
                    ObjAboxOffset = AboxObjOffParse(nbxAboxOff.Number);
                }

            }
            catch (Exception exc)
            {
                // Messages from the checks are shown with a "Format checking error" prefix.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + exc.Message);
                return;
            }

            try
            {
                // A new entry is a fresh MTopic appended to MqttDoc.Init.TopicList; an edit writes
                // the same fields onto ComDevObj instead.
                if (IsModify == false)
                {
                    // Device connection fields are copied from the topic given to the constructor;
                    // the rest comes from the form and OrderPrtol.
                    MTopic MtpObj = new MTopic
                    {
                        DeviceName = ComDevObj.DeviceName,
                        Protocol = ComDevObj.Protocol,
                        ProtocolFileName = ComDevObj.ProtocolFileName,
                        DeviceStation = ComDevObj.DeviceStation,
                        NetIP = ComDevObj.NetIP,
                        NetPort = ComDevObj.NetPort,
                        SerialNo = ComDevObj.SerialNo,
                        LinkFlag = ComDevObj.LinkFlag,
                        HighAndLow = ComDevObj.HighAndLow,

                        //************基本属性
                        ObjectName = tbxOrdName.Text,
                        Identifier = tbxIdentity.Text,
                        DataFormat = cmbxDataFormat.Text,
                        ObjName = OrderPrtol.MapObjectName,
                        DeviceOffset = Offset,
                        Num = ObjNum.ToString(),
                        ShowObjName = cmbxDataObjName.Text,
                        ABoxOffset = ObjAboxOffset,
                        ObjectType = GetMqttObjType(),
                        ObjectLength = strObjectType,
                        //************基本属性
                    };
                    // The object's ReadOnly setting from the protocol file, compared without
                    // regard to case, decides between read-only and read-write.
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        MtpObj.CmdType = "RO";
                    }
                    else
                    {
                        MtpObj.CmdType = "RW";
                    }
                    string tmpstr;
                    // The start value text is removed from the shown object name; with an object
                    // "X1" and a start value "1", an entered "12" is shown as "X-12".
                    if (OrderPrtol.StartValue != "0")
                    {
                        tmpstr = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        tmpstr = cmbxDataObjName.Text;
                    }
                    // With decimal addresses enabled, the shown offset carries the chosen decimal,
                    // for example "X-12.3"; otherwise the address is upper-cased, so hexadecimal
                    // digits display consistently.
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        MtpObj.ShowOffset = tmpstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        MtpObj.ShowOffset = tmpstr + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    // The register letter follows the format: M for Bit formats, D for the rest,
                    // the same rule used for the ABox label.
                    if (MtpObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        MtpObj.ABoxObj = "M";
                    }
                    else
                    {
                        MtpObj.ABoxObj = "D";
                    }
                    // PublishMode is always "2" and Timestamp always "FALSE" from this page.
                    MtpObj.PublishMode = "2";
                    MtpObj.Triggermode =  (cmbxTrigger.SelectedIndex+1).ToString();
                    MtpObj.Intervaltime = nbxPubTime.Text;
                    MtpObj.Maxvalue = nbxMaxValue.Text;
                    MtpObj.Minvalue = nbxMinValue.Text;
                    // Combo indexes are saved one-based; with no condition selected the index is
                    // -1, so Numtag is saved as "0".
                    MtpObj.Numtag = (cmbxValueTrigger.SelectedIndex+1).ToString();
                    MtpObj.Timestamp = "FALSE";
                    MtpObj.Unit = tbxUnit.Text;
                    // The new topic goes at the end of the shared list; the refresh below shows
                    // it.
                    MqttDoc.Init.TopicList.Add(MtpObj);
                }
                else
                {
                    //************基本属性
                    ComDevObj.ABoxOffset = ObjAboxOffset;
                    // The same fields as for a new entry are updated in place, while the device
                    // connection fields of the edited topic stay unchanged.
                    ComDevObj.ObjectName = tbxOrdName.Text;
                    ComDevObj.Identifier = tbxIdentity.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        ComDevObj.CmdType = "RO";
                    }
                    else
                    {
                        ComDevObj.CmdType = "RW";
                    }
                    ComDevObj.DataFormat = cmbxDataFormat.Text;
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;
                    ComDevObj.DeviceOffset = Offset;
                    ComDevObj.Num = ObjNum.ToString();
                    ComDevObj.ShowObjName = cmbxDataObjName.Text;
                    //************基本属性
                    string tmpstr;
                    if (OrderPrtol.StartValue != "0")
                    {
                        tmpstr = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        tmpstr = cmbxDataObjName.Text;
                    }
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = tmpstr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = tmpstr + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }
                    // Type and length are set here after the shown offset, but from the same
                    // values computed during validation.
                    ComDevObj.ObjectType = GetMqttObjType();
                    ComDevObj.ObjectLength = strObjectType;
                    ComDevObj.PublishMode = "2";
                    ComDevObj.Triggermode = (cmbxTrigger.SelectedIndex+1).ToString();
                    ComDevObj.Intervaltime = nbxPubTime.Text;
                    ComDevObj.Maxvalue = nbxMaxValue.Text;
                    ComDevObj.Minvalue = nbxMinValue.Text;
                    ComDevObj.Numtag = (cmbxValueTrigger.SelectedIndex+1).ToString();
                    ComDevObj.Timestamp = "FALSE";
                    ComDevObj.Unit = tbxUnit.Text;
                }
                // Calls the monitor page's selection handler with placeholder arguments so that it
                // reloads its list with the added or edited topic.
                object s = new object();
                RoutedEventArgs routedEvent = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(s, routedEvent);
                // The window closes only after the topic is saved and the list refreshed; an error
                // in this block keeps it open and shows the message.
                CloseCmdSetWin();
            }
            catch (Exception exc)
            {
                MsgHint.Show(MLanguage.Switch("指令处理错误：\r\n", "Order processing error: \r\n") + exc.Message);
            }
        }








        
        private void tbxOrdName_GotFocus(object sender, RoutedEventArgs e)
        {
            // Showing the list raises lbxWaitlist_IsVisibleChanged, which fills it with matches
            // for the current name.
            lbxWaitlist.Visibility = Visibility.Visible;
        }

        private void tbxOrdName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Hiding on focus loss means a pick from the list must happen through SelectionChanged
            // or the background click handler.
            lbxWaitlist.Visibility = Visibility.Hidden;
        }

        private void tbxOrdName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Filters MqttDoc.Init.ALiTopicList by a case-insensitive substring of the typed
                // name; an empty name matches every entry.
                lbxWaitlist.Items.Clear();
                foreach (AliTopic tmpAT in MqttDoc.Init.ALiTopicList)
                {
                    // For example, typing "temp" lists both "Temperature" and "RoomTemp".
                    if (tmpAT.ObjName.ToLower().Contains(tbxOrdName.Text.ToLower()))
                    {
                        lbxWaitlist.Items.Add(tmpAT.ObjName);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void lbxWaitlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as happens after the list is cleared, throws here and is
                // ignored by the catch.
                string tmpstr = lbxWaitlist.SelectedItem.ToString();
                foreach (AliTopic tmpAT in MqttDoc.Init.ALiTopicList)
                {
                    if (tmpAT.ObjName == tmpstr)
                    {
                        tbxOrdName.Text = tmpAT.ObjName;
                        tbxIdentity.Text = tmpAT.Identifier;
                        // A bool entry switches the format to Bit, which through the format
                        // refresh leaves byte as the only type.
                        if (tmpAT.ObjType == "bool")
                        {
                            cmbxDataFormat.Text = "Bit";
                        }
                        else
                        {
                            // Other types leave Bit for Word so that int, float and double are
                            // offered; the format change rebuilds the type list before the type
                            // below is chosen.
                            if (cmbxDataFormat.Text == "Bit")
                            {
                                try
                                {
                                    cmbxDataFormat.Text = "Word";
                                }
                                catch
                                {
                                }
                            }
                            // Only int, float and double are mapped; any other type keeps the
                            // first type of the rebuilt list.
                            switch (tmpAT.ObjType)
                            {
                                case "int":
                                    cmbxMDataType.SelectedItem = cmbxItm5Long;
                                    break;
                                case "float":
                                    cmbxMDataType.SelectedItem = cmbxItm8Float;
                                    break;
                                case "double":
                                    cmbxMDataType.SelectedItem = cmbxItm9Double;
                                    break;
                            }
                            // Stops after the first entry whose name matches the selection.
                            return;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void lbxWaitlist_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Refills the list each time it is shown, so entries added while it was hidden are
            // included.
            if (lbxWaitlist.Visibility == Visibility.Visible)
            {
                try
                {
                    lbxWaitlist.Items.Clear();
                    foreach (AliTopic tmpAT in MqttDoc.Init.ALiTopicList)
                    {
                        if (tmpAT.ObjName.ToLower().Contains(tbxOrdName.Text.ToLower()))
                        {
                            lbxWaitlist.Items.Add(tmpAT.ObjName);
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the page background moves focus off the name box, which hides the
                // suggestion list.
                tbxOrdName.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                // If the typed name exactly matches a listed entry, selecting it runs
                // lbxWaitlist_SelectionChanged, which fills the identifier, format and type from
                // that entry.
                lbxWaitlist.SelectedItem = tbxOrdName.Text;
            }
            catch
            {
                // ignored
            }
        }
    }
}
