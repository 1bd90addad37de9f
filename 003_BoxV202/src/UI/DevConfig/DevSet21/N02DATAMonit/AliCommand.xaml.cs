/*
 * Lets the user add or edit one monitored point (a ComTopic) of a ComDevice. On load the device's
 * protocol XML is read. Choosing a data format fills the data-object list, and choosing an object
 * loads its radix, start value, range and read-only flag into OrderPrtol, which later drives
 * address checking and conversion. The MQTT type list follows the format, and the trigger choice
 * turns the condition and interval inputs on or off. On OK every check runs first, then a gateway
 * M or D register offset is chosen automatically or checked from manual input, and only then is
 * the topic added to the device or the edited one changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// AliCommand.xaml 的交互逻辑
    /// </summary>
    public partial class AliCommand : Window
    {
        #region 变量
        /// <summary>
        /// Device whose protocol file and topic group the dialog works on; both constructors set it
        /// and throw before InitializeComponent when it is null.
        /// </summary>
        private ComDevice ComDevObj;
        /// <summary>
        /// Topic being edited; the add constructor leaves it null, so code that reads it belongs on
        /// the IsModify path.
        /// </summary>
        private ComTopic ComTopicObj;
        /// <summary>
        /// Protocol document; Window_Loaded replaces it with the one DevComProtocol returns for the
        /// device's protocol file, and the refresh methods walk it under /Info/DataFormat.
        /// </summary>
        System.Xml.XmlDocument XmlProtocolObj = new System.Xml.XmlDocument();
        /// <summary>
        /// Format node matched by the last DataObjNameRefresh call.
        /// </summary>
        XmlNode DataObjNameNode;
        /// <summary>
        /// Selects the add or edit branch in Window_Loaded, the name duplicate check, both offset
        /// allocators and BtnOK_Click.
        /// </summary>
        bool IsModify = false;
        /// <summary>
        /// Texts of the MQTT type items; GetObjNum, ObjNumCheck and the suggestion list compare the
        /// selection with these same strings, so renaming one changes what all of them match.
        /// </summary>
        string cmbxItm1Byte = "BOOL";
        string cmbxItm5Long = "INT32S";
        string cmbxItm8Float = "Float";
        string cmbxItm9Double = "Double";
        /// <summary>
        /// Attributes of the selected format and object, filled by DataObjNameRefresh and
        /// DevStartAddreRefresh; Increment, ViewPower, StartValue, ValueMin/ValueMax, ReadOnly and
        /// MapObjectName feed validation, ParseOffAddr and the saved topic.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();
        #endregion 变量

        #region 构造函数
        /// <summary>
        /// 新建初始化
        /// </summary>
        /// <param name="device"></param>
        public AliCommand(ComDevice device)
        {
            // The null test comes before InitializeComponent, so a missing device throws out of
            // the constructor and no window is ever built.
            if (device == null)
                throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
            InitializeComponent();
            ComDevObj = device;
            IsModify = false;
        }

        /// <summary>
        /// 修改初始化
        /// </summary>
        /// <param name="topic"></param>
        public AliCommand(ComDevice device, ComTopic topic)
        {
            // Edit mode needs both the device, for its protocol and name list, and the topic that
            // will be updated in place.
            if (device == null)
                throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
            if (topic == null)
                throw new Exception(MLanguage.Switch("通信指令选择异常！", "Communication topic selection abnormal!"));
            InitializeComponent();
            ComTopicObj = topic;
            ComDevObj = device;
            IsModify = true;
        }
        #endregion 构造函数

        #region 辅助功能

        //窗体图标
        void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts on the x:Name of the clicked rectangle: minimize, toggle maximized and normal,
            // or close; unknown names do nothing.
            Rectangle Ico = sender as Rectangle;
            switch (Ico.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = System.Windows.WindowState.Maximized;
                    }
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        //拖动窗体
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is not down; the
            // empty catch drops that case.
            try
            {
                this.DragMove();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Add-mode start: fills the format list and selects its first entry, which through the
        /// SelectionChanged handlers fills the object list, the address fields and the MQTT types
        /// in turn.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // The format list is filled only when the loaded document has more than one
                // top-level child node; otherwise every combo stays empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode Node in DataFormatNode)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(Node.Name);
                        }
                        catch { }
                    }
                    // Setting the index raises CmbxDataFormat_SelectionChanged at once, so by the
                    // next line DataObjNameRefresh has filled and selected the object list and
                    // DevStartAddreRefresh has run.
                    cmbxObjFormat.SelectedIndex = 0;
                    cmbxDataObjName.SelectedIndex = 0;
                }
                // Applies the interval rule for the trigger set in XAML (index 0): text "5" and
                // disabled.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Edit-mode start: builds the lists as in add mode, then selects the stored format,
        /// object, address, MQTT type, trigger and values. Nothing is caught here, so a failure
        /// reaches Window_Loaded, which shows it and closes the window.
        /// </summary>
        private void ModifyInitShow()
        {
            //TestBox
            tbxOrdName.Text = ComTopicObj.CmdName;
            tbxIdentity.Text = ComTopicObj.ALiID;
            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode Node in DataFormatNode)
                {
                    try
                    {
                        cmbxObjFormat.Items.Add(Node.Name);
                    }
                    catch { }
                }
                // Setting Text selects the format item with that text and raises the format
                // SelectionChanged chain, which resets object, address and MQTT type; that is why
                // the stored values are written only after this line.
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                // Selecting the stored object runs DevStartAddreRefresh, which reloads OrderPrtol
                // and the decimal list before the stored address is written below.
                cmbxDataObjName.Text = ComTopicObj.ShowObjName;
                // A stored address such as "100.3" is split at the first dot into "100" for the
                // text box and "3" for the decimal combo; without a dot the whole string goes to
                // the text box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                // Same type rules as RefreshMDataType: Bit allows only BOOL, and a format
                // containing WORD drops BOOL; rebuilt because the format chain has already
                // selected the first type.
                cmbxMDataType.Items.Clear();
                if (ComTopicObj.ObjFormat.ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    if (ComTopicObj.ObjFormat.ToUpper().Contains("WORD"))
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                }
                // The stored MqttType must equal one of the item strings exactly to be selected.
                cmbxMDataType.SelectedItem = ComTopicObj.MqttType;
                // Changing the trigger index raises CmbxTrigger_SelectionChanged, which writes
                // default condition values; the block below then overwrites them with the stored
                // ones.
                if (ComTopicObj.Triggermode == "ValueChange")
                    cmbxTrigger.SelectedIndex = 0;
                else if (ComTopicObj.Triggermode == "Condition")
                    cmbxTrigger.SelectedIndex = 1;
                else if (ComTopicObj.Triggermode == "FixTime")
                    cmbxTrigger.SelectedIndex = 2;
                if (cmbxTrigger.SelectedIndex == 1)
                {
                    cmbxValueTrigger.IsEnabled = true;
                    nbxMinValue.IsEnabled = true;
                    nbxMaxValue.IsEnabled = true;
                    // SizeRelation is stored one-based (BtnOK_Click saves index + 1), so "2"
                    // selects index 1, the in-range item.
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

                // Only value change (index 0) keeps the interval fixed at "5" and disabled;
                // condition and fixed-cycle modes show the stored interval.
                if (cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    nbxPubTime.Number = Convert.ToInt64(ComTopicObj.Intervaltime);
                }
                else
                {
                    nbxPubTime.Text = "5";
                    nbxPubTime.IsEnabled = false;
                }

                tbxNote.Text = ComTopicObj.Note;
            }
        }

        /// <summary>
        /// Chinese texts come from the XAML; for any other language each visible label, button and
        /// combo item gets its English text.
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
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";                                                            
                lbIdentity.Content = "Identifier：";                                                            
                lbDataFormat.Content = "Data Format：";                                                        
                lbDataObjName.Content = "Data Object：";                                                         
                lbStartAdrr.Content = "StartAdrr："; 
                lbIdentity.Content = "Identifier："; 
                lbAboxOff.Content = "Box Mapped：";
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
                lbUnit.Content = "Note：";                                                                       

                btnCancel.Content = "Cancel";                                                                  
                btnOK.Content = "OK";                                                                        
            }
        }

        #endregion

        #region 第一步 控件事件
        /// <summary>
        /// Runs after the controls exist, so the init methods can rely on their SelectionChanged
        /// chains; any exception shows a message and closes the dialog.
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

                // Auto allocation is a setting kept in Business.LoadParam.Init, not in this
                // dialog; when on, the manual mapping row is hidden. BtnOK_Click reads the same
                // flag to choose the allocator.
                if (Business.LoadParam.Init.IsAutoAllot)
                {
                    swbtnAutoallot.Status = 0;
                    gridAboxObj.Visibility = Visibility.Hidden;
                }
                else
                {
                    swbtnAutoallot.Status = 2;
                    gridAboxObj.Visibility = Visibility.Visible;
                }
                this.LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                this.Close();
            }
        }
        
        /// <summary>
        /// Greys out a disabled text box and clears its text; enabling it again restores a
        /// transparent background and black border but not the old text.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox TbxBench = sender as TextBox;
                if (TbxBench.IsEnabled)
                {
                    TbxBench.Background = Brushes.Transparent;
                    TbxBench.BorderBrush = Brushes.Black;
                }
                else
                {
                    TbxBench.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    TbxBench.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    TbxBench.Text = "";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion 控件事件

        #region 功能事件
        /// <summary>
        /// Rebuilds the MQTT type list for the selected format and sets the interval box state; any
        /// exception is dropped silently.
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                cmbxMDataType.Items.Clear();
                // Example: "Bit" gives only BOOL, disabled; "Word" or "DWord" give INT32S, Float
                // and Double; a format without WORD in its name gives all four.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.IsEnabled = false;
                }
                else
                {
                    cmbxMDataType.IsEnabled = true;
                    cmbxMDataType.Items.Add(cmbxItm1Byte);
                    cmbxMDataType.Items.Add(cmbxItm5Long);
                    cmbxMDataType.Items.Add(cmbxItm8Float);
                    cmbxMDataType.Items.Add(cmbxItm9Double);
                    //如果是word 取消选中boo
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper().Contains("WORD"))
                        cmbxMDataType.Items.Remove(cmbxItm1Byte);
                }
                // The first remaining type is selected, so every format change resets the MQTT
                // type.
                cmbxMDataType.SelectedIndex = 0;
                // With a condition or fixed-cycle trigger the interval box is enabled and keeps
                // its text, getting 5 only when empty.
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 刷新数据对象名称
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Reloads the object list and the format-level attributes of OrderPrtol for the
            // selected format, then rebuilds the MQTT types.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // The chosen format name is kept in OrderPrtol.SelsctDataFormat.
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode Node in DataFormatNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == Node.Name)
                        {
                            try
                            {
                                // The attribute indexer returns null for a missing attribute, so
                                // .Value throws and the catch stores the default; every attribute
                                // here falls back this way (increment "1", maxDecimalNum "7",
                                // maxNumOneCmd "99999", objectNumScale "2").
                                OrderPrtol.Increment = Node.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            try
                            {
                                OrderPrtol.MaxDecimalNum = Node.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = Node.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                // When maxnum2 exists it replaces maxNumOneCmd; without it the
                                // value set just above stays.
                                OrderPrtol.MaxNumOneCmd = Node.Attributes["maxnum2"].Value;
                            }
                            catch { }
                            try
                            {
                                OrderPrtol.ObjectNumScale = Node.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            DataObjNameNode = Node;

                            // Each child element of the format node is one selectable data object,
                            // listed by element name.
                            foreach (XmlNode Node2 in Node)
                            {
                                cmbxDataObjName.Items.Add(Node2.Name);
                            }
                            break;
                        }
                    }
                    catch
                    {
                    }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which runs
                // DevStartAddreRefresh for it.
                cmbxDataObjName.SelectedIndex = 0;
            }
            // Runs even when XmlProtocolObj is null, so the MQTT type list follows the selected
            // format in every case.
            this.RefreshMDataType();
        }
        /// <summary>
        /// 刷新设备地址
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Loads the selected object's settings into OrderPrtol, re-checks the entered address
            // against them and rebuilds the decimal-part list.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode Node in DataFormatNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == Node.Name)
                        {
                            foreach (XmlNode Node2 in Node)
                            {
                                if (Node2.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    try
                                    {
                                        OrderPrtol.Increment = Node.Attributes["increment"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.Increment = "1";
                                    }
                                    try
                                    {
                                        OrderPrtol.MaxDecimalNum = Node.Attributes["maxDecimalNum"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MaxDecimalNum = "7";
                                    }
                                    //书库类型
                                    if (OrderPrtol.Increment == "1")
                                    {
                                        // Object-level increment and maxDecimalNum are read only
                                        // while OrderPrtol.Increment is still "1"; a format with
                                        // another increment keeps its own values. Whatever is
                                        // stored remains in OrderPrtol until DataObjNameRefresh
                                        // reads the format node again.
                                        try
                                        {
                                            OrderPrtol.Increment = Node2.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = Node2.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    try
                                    {
                                        // ViewPower is the radix of the address text, used by
                                        // CheckDevOffInput and PrtolNode.SysConvert; the input
                                        // filter knows "8", "10" and "16", and "10" is the
                                        // default.
                                        OrderPrtol.ViewPower = Node2.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        // StartValue is both the text the address box falls back
                                        // to when out of range and the base ParseOffAddr
                                        // subtracts; default "0".
                                        OrderPrtol.StartValue = Node2.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        // ReadOnly "TRUE" in any case later makes the saved topic
                                        // "RO"; anything else gives "RW".
                                        OrderPrtol.ReadOnly = Node2.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        // MapObject's name attribute becomes the topic's ObjName;
                                        // without it the object's own element name is used.
                                        OrderPrtol.MapObjectName = Node2.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = Node2.Name;
                                    }
                                    try
                                    {
                                        // ValueMin is added to the address in ParseOffAddr;
                                        // ValueMax defaults to an empty string, and an empty
                                        // ValueMin or ValueMax switches off the range test in
                                        // CheckDevOffInt.
                                        OrderPrtol.ValueMin = Node2.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = Node2.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }
                                    break;
                                }
                            }
                            // Re-checks the address already in the box, resetting it to StartValue
                            // if the new object's range excludes it.
                            this.CheckDevOffInt();
                            // Only increment "0.1" enables a decimal part: maxDecimalNum "7" gives
                            // items 0 through 7 with 0 selected.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                int maxDecimal = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                for (int i = 0; i <= maxDecimal; i++)
                                {
                                    cmbxDevOffDeci.Items.Add(i);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                // Any other increment empties and disables the decimal combo, and
                                // BtnOK_Click then builds ShowObj from the integer part only.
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

        /// <summary>
        /// Range test of the entered address: the text is converted with the ViewPower radix and
        /// compared inclusively with OrderPrtol.ShowValueMin and ShowValueMax; on failure the text
        /// is reset to StartValue and false is returned.
        /// </summary>
        private bool CheckDevOffInt()
        {
            // An empty ValueMin or ValueMax means no range is known, and every address passes.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                Int64 tmpValue = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= tmpValue && tmpValue <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    // The reset text is StartValue exactly as written in the protocol file.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }
        /// <summary>
        /// Keystroke filter for the address box: returns true when the typed text holds a character
        /// outside the digits of the ViewPower radix, and the caller uses that to mark the input
        /// handled and drop it.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            System.Text.RegularExpressions.Regex MyRegex = new System.Text.RegularExpressions.Regex("[^0-9]");
            // Example: radix "8" rejects '8' and '9'; radix "16" accepts 0-9 and A-F in either
            // case; an unknown radix falls back to decimal digits.
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    MyRegex = new System.Text.RegularExpressions.Regex("[^0-7]");
                    break;
                case "10":
                    MyRegex = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
                case "16":
                    MyRegex = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
                    break;
                default:
                    break;
            }
            // IsMatch is true as soon as one disallowed character is found, so a composition with
            // one bad character is rejected whole.
            return MyRegex.IsMatch(strinput);
        }


        /// <summary>
        /// Writes the switch state into the shared auto-allocation setting, so later dialogs open
        /// in the same mode, and shows the manual mapping row only in manual mode.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                Business.LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                Business.LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Format change: reload objects, addresses and MQTT types, then label the gateway area M
        /// for Bit and D for every other format, matching the ABoxObj that BtnOK_Click stores.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.DataObjNameRefresh();
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Object change: reload that object's address settings and decimal list.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DevStartAddreRefresh();
        }
        /// <summary>
        /// Re-checks when focus leaves the box, so an out-of-range address is replaced by
        /// StartValue at once.
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.CheckDevOffInt();
            }
            catch
            {
                tbxDevOffInt.Text = OrderPrtol.StartValue;
            }
        }
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true keeps the character out of the text box.
            e.Handled = this.CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// Interval box state for the current trigger, used at add-mode start: index 0 fixes "5"
        /// and disables; other modes enable the box and fill 5 only when it is empty, keeping what
        /// the user typed.
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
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
            }
        }
        /// <summary>
        /// Trigger change: sets up the condition inputs, then the interval box.
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The condition inputs change only once an MQTT type is selected.
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        // Condition mode starts with the in-range relation (index 1), minimum 0
                        // and maximum 99999999999; leaving it clears and disables all three, so
                        // BtnOK_Click then saves empty limits and SizeRelation "0".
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
                // Same interval rules as CmbxPubModeChangeRefresh.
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
            }
        }
        /// <summary>
        /// Clamps the interval to 1..65535: 70000 becomes 65535 and 0 becomes 1; PubTimeCheck uses
        /// the same bounds.
        /// </summary>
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
            }
        }

        /// <summary>
        /// Does nothing; the note is checked only by ObjUnitCheck when OK is pressed.
        /// </summary>
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        #endregion

        #region 检查控件信息

        /// <summary>
        /// Name rules in order: not empty, only characters StringFormat.IsChineseName02 accepts, at
        /// most 20 bytes by StringFormat.GetByteLength, and unique among this device's monitored
        /// topics.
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
                    // In edit mode an unchanged name skips the duplicate scan, because the topic
                    // would otherwise match itself in MonitorTopicGroup.
                    if (IsModify && tbxOrdName.Text == ComTopicObj.CmdName)
                        return;
                    // Only ComDevObj's topics are searched, so the same name on another device
                    // passes.
                    foreach (ComTopic topic in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == topic.CmdName)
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
        /// CheckDevOffInt resets the text on failure, so the user sees StartValue in the box
        /// together with this error.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        /// <summary>
        /// Checks that the object count for the chosen type fits the protocol's maxNumOneCmd, then
        /// returns the value size: 1 for BOOL, 4 for INT32S or Float, 8 for Double.
        /// </summary>
        private string ObjNumCheck()
        {
            int objNum = GetObjNum();
            // Example: Double on a Word format needs 4 objects and fails when maxNumOneCmd is "2";
            // GetObjNum itself throws for pairs it does not know.
            if (objNum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量", "The number of objects is greater than the protocol limit"));
            }

            int objSpace = 0;
            string selectedDataType = cmbxMDataType.SelectedItem.ToString();
            if (selectedDataType == cmbxItm1Byte)
            {
                objSpace = 1;
            }
            if (selectedDataType == cmbxItm5Long || selectedDataType == cmbxItm8Float)
            {
                objSpace = 4;
            }
            if (selectedDataType == cmbxItm9Double)
            {
                objSpace = 8;
            }
            // objSpace stays 0 only when the selected item matches none of the four type strings.
            if (objSpace == 0)
            {
                throw new Exception(MLanguage.Switch("MQTT数据类型选择异常", "MQTT data type selection exception"));
            }
            return objSpace.ToString();
        }
        /// <summary>
        /// Checked only in condition mode; a maximum equal to the minimum passes.
        /// </summary>
        private void MinMaxCheck()
        {
            if (cmbxTrigger.SelectedIndex == 1)
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }
        /// <summary>
        /// Checked only while the box is enabled, that is for condition and fixed-cycle triggers;
        /// both bounds are inclusive.
        /// </summary>
        private void PubTimeCheck()
        {
            if (nbxPubTime.IsEnabled)
            {
                if (1 <= nbxPubTime.Number && nbxPubTime.Number <= 65535)
                    return;
                throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }
        /// <summary>
        /// The note is checked only while its box is visible: it must pass StringFormat.IsXMLDocStr
        /// and be at most 10 bytes by GetByteLength.
        /// </summary>
        private void ObjUnitCheck()
        {
            if (tbxNote.IsVisible)
            {
                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                {
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                }
                if (StringFormat.GetByteLength(tbxNote.Text) > 10)
                {
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
                }
            }
        }
        /// <summary>
        /// Extra type rule for protocol files whose name contains SIEMENS in any case; formats
        /// other than WORD and DWORD are not checked.
        /// </summary>
        private void SiemensCheck()
        {
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string MqttNode = cmbxMDataType.SelectedValue.ToString();
                // Upper-casing lets "Word" and "DWord" match; a WORD format needs a type
                // containing INT16U or INT16S, a DWORD one containing INT32U, INT32S or Float.
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if ((!MqttNode.Contains("INT16U")) && (!MqttNode.Contains("INT16S")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if ((!MqttNode.Contains("INT32U")) && (!MqttNode.Contains("INT32S")) && (!MqttNode.Contains("Float")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        #endregion

        #region 数据解析
        /// <summary>
        /// Turns the entered address into the stored device offset: converted from the ViewPower
        /// radix, made relative to StartValue when that is not "0", then shifted by ValueMin.
        /// </summary>
        private string ParseOffAddr()
        {
            string sDevOffIn = tbxDevOffInt.Text;
            string nDevOffIn = PrtolNode.SysConvert(sDevOffIn, OrderPrtol.ViewPower);
            // Example: if the input converts to 5, StartValue to 1 and ValueMin is 0, the result
            // is 5 - 1 + 0 = "4"; the decimal part is not appended on this path.
            if (OrderPrtol.StartValue != "0")
            {
                string nStartValue = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 i64DevOffIn = Convert.ToInt64(nDevOffIn) - Convert.ToInt64(nStartValue);
                return (i64DevOffIn + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // Example with StartValue "0": input converting to 20, ValueMin 0, increment "0.1"
                // and decimal 3 give "20.3"; with any other increment the result is "20".
                string sDevOff = (Convert.ToInt64(nDevOffIn) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return sDevOff + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return sDevOff;
                }
            }
        }

        /// <summary>
        /// Automatic placement in the gateway's M area (formats containing BIT) or D area (all
        /// others), over every monitored topic GetTotalMonitorTopic returns. The block goes right
        /// after the highest end address in that area; if it would pass ABoxMaxAddr, a gap between
        /// existing blocks is searched instead. Any failure is rethrown with a data processing
        /// prefix.
        /// </summary>
        private string AboxObjOffParse()
        {
            try
            {
                List<ComTopic> MonitList = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                int LastEndAddr;
                // Add mode: every existing topic counts as occupied.
                if (!IsModify)
                {
                    // With no monitored topics at all, the first block starts at 10.
                    if (MonitList.Count > 0)
                    {
                        LastEndAddr = 0;
                        // The ABoxObj of each listed topic decides which blocks share the area
                        // being filled.
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic item in MonitList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    if (item.ABoxEndAdder > LastEndAddr)
                                    {
                                        LastEndAddr = item.ABoxEndAdder;
                                    }
                                }
                            }
                            // A highest M end of 9 or less gives 10; if the highest M block ends
                            // at 15 the candidate is 16.
                            if (LastEndAddr <= 9)
                                return "10";
                            // Throw-away topic built only so ComTopic can work out the end address
                            // and size (ABoxEndAdder, NumABox) of a block at the candidate offset.
                            ComTopic tmpTopic = new ComTopic();
                            tmpTopic.ABoxObj = "M";
                            tmpTopic.ObjFormat = "Bit";
                            tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                            tmpTopic.MqttNum = "1";
                            tmpTopic.ABoxOffset = (LastEndAddr + 1).ToString();
                            // Appending would pass ABoxMaxAddr, so a free gap between existing
                            // blocks is looked for instead.
                            if (tmpTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                            {
                                //向后没有空间时，查询是否空洞
                                List<ComTopic> dongList = new List<ComTopic>();
                                // Sentinel block at offset 9 makes the gap search begin after 9,
                                // in line with 10 being the lowest automatic offset.
                                ComTopic dongStart = new ComTopic();
                                dongStart.ABoxObj = "M";
                                dongStart.ObjFormat = "Bit";
                                dongStart.ABoxOffset = "9";
                                dongStart.MqttType = "BOOL";
                                dongStart.MqttNum = "1";
                                dongList.Add(dongStart);
                                // Each copy carries area, format, offset, MQTT type and count of
                                // its topic; sorting the copies leaves MonitList untouched.
                                foreach (var item in MonitList)
                                {
                                    if (item.ABoxObj == "M")
                                    {
                                        ComTopic dongitem = new ComTopic();
                                        dongitem.ABoxObj = item.ABoxObj;
                                        dongitem.ObjFormat = item.ObjFormat;
                                        dongitem.ABoxOffset = item.ABoxOffset;
                                        dongitem.MqttType = item.MqttType;
                                        dongitem.MqttNum = item.MqttNum;
                                        dongList.Add(dongitem);
                                    }
                                }
                                // Sorted with ComTopic's own ordering; the loop then compares each
                                // entry with the one after it.
                                dongList.Sort();
                                for (int i = 0; i < dongList.Count - 1; i++)
                                {
                                    // space is next start minus current end, so space - 1
                                    // addresses lie between them. Example: end 20 and next start
                                    // 25 give space 5; a block needing 4 passes (5 > 4) and takes
                                    // 21 to 24, ending just before 25.
                                    int spaceNum = dongList[i + 1].ABoxStartAdder - dongList[i].ABoxEndAdder;
                                    if (spaceNum > tmpTopic.NumABox)
                                    {
                                        return (dongList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // No gap is large enough; BtnOK_Click shows this and keeps the
                                // dialog open.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (LastEndAddr + 1).ToString();
                        }
                        else
                        {
                            foreach (ComTopic item in MonitList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxEndAdder > LastEndAddr)
                                    {
                                        LastEndAddr = item.ABoxEndAdder;
                                    }
                                }
                            }
                            // For D the lowest automatic offset is 10: a highest end of 9 or less
                            // returns 10.
                            if (LastEndAddr <= 9)
                                return "10";
                            ComTopic tmpTopic = new ComTopic();
                            tmpTopic.ABoxObj = "D";
                            tmpTopic.ObjFormat = cmbxObjFormat.Text;
                            tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                            tmpTopic.MqttNum = "1";
                            tmpTopic.ABoxOffset = (LastEndAddr + 1).ToString();
                            if (tmpTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                            {
                                //向后没有空间时，查询是否空洞
                                List<ComTopic> dongList = new List<ComTopic>();
                                ComTopic dongStart = new ComTopic();
                                dongStart.ABoxObj = "D";
                                dongStart.ObjFormat = "Word";
                                dongStart.ABoxOffset = "9";
                                dongStart.MqttType = "INT16U";
                                dongStart.MqttNum = "1";
                                dongList.Add(dongStart);
                                foreach (var item in MonitList)
                                {
                                    if (item.ABoxObj == "D")
                                    {
                                        ComTopic dongitem = new ComTopic();
                                        dongitem.ABoxObj = item.ABoxObj;
                                        dongitem.ObjFormat = item.ObjFormat;
                                        dongitem.ABoxOffset = item.ABoxOffset;
                                        dongitem.MqttType = item.MqttType;
                                        dongitem.MqttNum = item.MqttNum;
                                        dongList.Add(dongitem);
                                    }
                                }
                                dongList.Sort();
                                for (int i = 0; i < dongList.Count - 1; i++)
                                {
                                    int spaceNum = dongList[i + 1].ABoxStartAdder - dongList[i].ABoxEndAdder;
                                    if (spaceNum > tmpTopic.NumABox)
                                    {
                                        return (dongList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (LastEndAddr + 1).ToString();
                        }
                    }
                    // Reached only when MonitList is empty.
                    return "10";
                }
                else
                {
                    // Edit mode: the current format and MQTT type decide how many registers the
                    // block needs now.
                    ComTopic newtopic = new ComTopic();
                    newtopic.ObjFormat = cmbxObjFormat.Text;
                    newtopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                    newtopic.MqttNum = "1";
                    // Same format and no more registers than before: the topic keeps its current
                    // offset.
                    if (newtopic.NumABox <= ComTopicObj.NumABox && newtopic.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    else
                    {
                        // With at most one monitored topic the block starts at 10.
                        if (MonitList.Count > 1)
                        {
                            LastEndAddr = 0;
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (ComTopic item in MonitList)
                                {
                                    if (item.ABoxObj == "M")
                                    {
                                        if (item.ABoxEndAdder > LastEndAddr)
                                        {
                                            // The edited topic's own block is skipped by comparing
                                            // end addresses with it.
                                            if (ComTopicObj.ABoxObj != "M" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                                LastEndAddr = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                // In edit mode both areas fall back to 10 when the highest other
                                // end is 9 or less.
                                if (LastEndAddr <= 9)
                                    return "10";
                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "M";
                                tmpTopic.ObjFormat = "Bit";
                                tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                                tmpTopic.MqttNum = "1";
                                tmpTopic.ABoxOffset = (LastEndAddr + 1).ToString();
                                if (tmpTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    //向后没有空间时，查询是否空洞
                                    List<ComTopic> dongList = new List<ComTopic>();
                                    ComTopic dongStart = new ComTopic();
                                    dongStart.ABoxObj = "M";
                                    dongStart.ObjFormat = "Bit";
                                    dongStart.ABoxOffset = "9";
                                    dongStart.MqttType = "BOOL";
                                    dongStart.MqttNum = "1";
                                    dongList.Add(dongStart);
                                    foreach (var item in MonitList)
                                    {
                                        // Here the edited topic is left out by reference, so its
                                        // old block counts as free space.
                                        if (item.ABoxObj == "M" && item != ComTopicObj)
                                        {
                                            ComTopic dongitem = new ComTopic();
                                            dongitem.ABoxObj = item.ABoxObj;
                                            dongitem.ObjFormat = item.ObjFormat;
                                            dongitem.ABoxOffset = item.ABoxOffset;
                                            dongitem.MqttType = item.MqttType;
                                            dongitem.MqttNum = item.MqttNum;
                                            dongList.Add(dongitem);
                                        }
                                    }
                                    dongList.Sort();
                                    for (int i = 0; i < dongList.Count - 1; i++)
                                    {
                                        int spaceNum = dongList[i + 1].ABoxStartAdder - dongList[i].ABoxEndAdder;
                                        if (spaceNum > tmpTopic.NumABox)
                                        {
                                            return (dongList[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                    return (LastEndAddr + 1).ToString();
                            }
                            else
                            {
                                foreach (ComTopic item in MonitList)
                                {
                                    if (item.ABoxObj == "D")
                                    {
                                        if (item.ABoxEndAdder > LastEndAddr)
                                        {
                                            if (ComTopicObj.ABoxObj != "D" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                                LastEndAddr = item.ABoxEndAdder;
                                        }
                                    }
                                }
                                if (LastEndAddr <= 9)
                                    return "10";

                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "D";
                                tmpTopic.ObjFormat = cmbxObjFormat.Text;
                                tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                                tmpTopic.MqttNum = "1";
                                tmpTopic.ABoxOffset = (LastEndAddr + 1).ToString();
                                if (tmpTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    //向后没有空间时，查询是否空洞
                                    List<ComTopic> dongList = new List<ComTopic>();
                                    ComTopic dongStart = new ComTopic();
                                    dongStart.ABoxObj = "D";
                                    dongStart.ObjFormat = "Word";
                                    dongStart.ABoxOffset = "9";
                                    dongStart.MqttType = "INT16U";
                                    dongStart.MqttNum = "1";
                                    dongList.Add(dongStart);
                                    foreach (var item in MonitList)
                                    {
                                        if (item.ABoxObj == "D" && item != ComTopicObj)
                                        {
                                            ComTopic dongitem = new ComTopic();
                                            dongitem.ABoxObj = item.ABoxObj;
                                            dongitem.ObjFormat = item.ObjFormat;
                                            dongitem.ABoxOffset = item.ABoxOffset;
                                            dongitem.MqttType = item.MqttType;
                                            dongitem.MqttNum = item.MqttNum;
                                            dongList.Add(dongitem);
                                        }
                                    }
                                    dongList.Sort();
                                    for (int i = 0; i < dongList.Count - 1; i++)
                                    {
                                        int spaceNum = dongList[i + 1].ABoxStartAdder - dongList[i].ABoxEndAdder;
                                        if (spaceNum > tmpTopic.NumABox)
                                        {
                                            return ( dongList[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                    return (LastEndAddr + 1).ToString();
                            }
                        }
                        return "10";
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
        /// <summary>
        /// Manual placement: accepts the offset typed in nbxAboxOff if it lies in 0..99999 and its
        /// block overlaps no block of the same area, returning it unchanged as text.
        /// </summary>
        private string AboxObjOffParse(Int64 objaddr)
        {
            // The range check is outside the try, so this message does not get the data processing
            // prefix.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                // All monitored topics are compared, not only those of this device.
                List<ComTopic> MonitList = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (!IsModify)
                {
                    if (MonitList.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            ComTopic tmpTopic = new ComTopic();
                            tmpTopic.ObjFormat = cmbxObjFormat.Text;
                            tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                            tmpTopic.MqttNum = "1";
                            tmpTopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic item in MonitList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    // The four tests cover every overlap: either end of the new
                                    // block inside an existing one, or either end of the existing
                                    // one inside the new block. Example: an existing D block
                                    // 10..13 rejects a block starting at 12, and one from 8 to 11.
                                    if (item.ABoxStartAdder <= tmpTopic.ABoxStartAdder && tmpTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= tmpTopic.ABoxEndAdder && tmpTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= tmpTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= tmpTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic tmpTopic = new ComTopic();
                            tmpTopic.ObjFormat = cmbxObjFormat.Text;
                            tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                            tmpTopic.MqttNum = "1";
                            tmpTopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic item in MonitList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= tmpTopic.ABoxStartAdder && tmpTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= tmpTopic.ABoxEndAdder && tmpTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= tmpTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (tmpTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= tmpTopic.ABoxEndAdder)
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
                        // No monitored topics at all: any in-range offset is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic tmpTopic = new ComTopic();
                        tmpTopic.ObjFormat = cmbxObjFormat.Text;
                        tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                        tmpTopic.MqttNum = "1";
                        tmpTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic item in MonitList)
                        {
                            // The edited topic itself is left out, so it may be moved over its
                            // own old place.
                            if (item.ABoxObj == "M" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= tmpTopic.ABoxStartAdder && tmpTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= tmpTopic.ABoxEndAdder && tmpTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (tmpTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= tmpTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (tmpTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= tmpTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic tmpTopic = new ComTopic();
                        tmpTopic.ObjFormat = cmbxObjFormat.Text;
                        tmpTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                        tmpTopic.MqttNum = "1";
                        tmpTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic item in MonitList)
                        {
                            if (item.ABoxObj == "D" && ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= tmpTopic.ABoxStartAdder && tmpTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= tmpTopic.ABoxEndAdder && tmpTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (tmpTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= tmpTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (tmpTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= tmpTopic.ABoxEndAdder)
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
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        #endregion 数据解析

        #region 按钮功能
        /// <summary>
        /// Public so other code can close the dialog the same way; a failure in Close is shown
        /// instead of thrown.
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.CloseCmdSetWin();
        }
        /// <summary>
        /// 根据用户选择的对象，得出实际的数量
        /// </summary>
        private int GetObjNum()
        {
            // Counts device objects one MQTT value takes: BOOL 1; INT32S or Float 4 on BYTE, 2 on
            // WORD, 1 on DWORD; Double 8, 4 or 2. Format names are upper-cased first, so "Word"
            // counts as WORD.
            if (cmbxMDataType.SelectedIndex >= 0)
            {
                string selectedDataType = cmbxMDataType.SelectedValue.ToString();
                if (selectedDataType == cmbxItm1Byte)
                {
                    return 1;
                }
                if (selectedDataType == cmbxItm5Long || selectedDataType == cmbxItm8Float)
                {
                    switch (cmbxObjFormat.Text.ToUpper())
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
                if (selectedDataType == cmbxItm9Double)
                {
                    switch (cmbxObjFormat.Text.ToUpper())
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
            // No selection, or a type and format pair not listed above, ends here.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// OK runs in two stages. The first validates every input and works out the device offset
        /// and gateway offset; any exception shows a format error and returns with nothing changed.
        /// The second writes the topic and closes the dialog, or shows an order error and stays
        /// open.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string NewOffsetAddr;
            int nObjNum;
            string aboxoff;
            try
            {
                // Order matters: StartAddreCheck can reset the address text before ParseOffAddr
                // reads it, and SiemensCheck and the allocators read the MQTT selection that
                // ObjNumCheck has already tested.
                this.OrdNameCheck();
                this.StartAddreCheck();
                this.ObjNumCheck();
                this.MinMaxCheck();
                this.PubTimeCheck();
                this.ObjUnitCheck();
                this.SiemensCheck();
                NewOffsetAddr = this.ParseOffAddr();

                nObjNum = this.GetObjNum();
                string tmp = ObjNumCheck();
                // The allocator follows the shared setting the switch handler writes, not the
                // switch control itself.
                if (Business.LoadParam.Init.IsAutoAllot)
                {
                    aboxoff = this.AboxObjOffParse();
                }
                else
                {
                    // In manual mode nbxAboxOff.Number is the requested offset.
                    aboxoff = AboxObjOffParse(nbxAboxOff.Number);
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
                {
                    ComTopic newTopic = new ComTopic();
                    // New topics always get CmdID "A".
                    newTopic.CmdID = "A";
                    newTopic.CmdName = tbxOrdName.Text;
                    newTopic.ALiID = tbxIdentity.Text;
                    newTopic.ObjFormat = cmbxObjFormat.Text.ToString();
                    newTopic.ObjName = OrderPrtol.MapObjectName;
                    newTopic.ObjOffset = NewOffsetAddr;
                    newTopic.MqttNum = "1";
                    newTopic.ABoxOffset = aboxoff;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        newTopic.CmdType = "RO";
                    }
                    else
                    {
                        newTopic.CmdType = "RW";
                    }
                    string sDataGroupName = cmbxDataObjName.Text;
                    // ShowObj is object name, dash, address: object "Obj" with "1a" gives
                    // "Obj-1A"; with a decimal part, "20" and "3" give "Obj-20.3" and the integer
                    // text is not upper-cased.
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        newTopic.ShowObj = sDataGroupName + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        newTopic.ShowObj = sDataGroupName + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    // Area follows the format: any format containing BIT maps to M, all others to
                    // D.
                    if (newTopic.ObjFormat.ToUpper().Contains("BIT"))
                    {
                        newTopic.ABoxObj = "M";
                    }
                    else
                    {
                        newTopic.ABoxObj = "D";
                    }
                    newTopic.MqttType = cmbxMDataType.SelectedValue.ToString();
                    newTopic.MqttNum = "1";
                    newTopic.PublishMode = "Efficient";
                    if (cmbxTrigger.SelectedIndex == 0)
                        newTopic.Triggermode = "ValueChange";
                    else if (cmbxTrigger.SelectedIndex == 1)
                        newTopic.Triggermode = "Condition";
                    else if (cmbxTrigger.SelectedIndex == 2)
                        newTopic.Triggermode = "FixTime";
                    // Interval and limits are stored as box text, so value-change topics keep "5"
                    // and unused limits stay empty.
                    newTopic.Intervaltime = nbxPubTime.Text;
                    newTopic.Maxvalue = nbxMaxValue.Text;
                    newTopic.Minvalue = nbxMinValue.Text;
                    // One-based relation; with no condition selected the index is -1 and "0" is
                    // stored.
                    newTopic.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                    newTopic.Note = tbxNote.Text;
                    // Only this path registers a topic with the device; the edit path changes
                    // ComTopicObj, the instance the caller passed in.
                    ComDevObj.MonitTopicAdd(newTopic);
                }
                else
                {
                    // Edit mode rewrites every field from the controls with the same rules as the
                    // add path; CmdID keeps its old value.
                    ComTopicObj.ABoxOffset = aboxoff;
                    ComTopicObj.CmdName = tbxOrdName.Text;
                    ComTopicObj.ALiID = tbxIdentity.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        ComTopicObj.CmdType = "RO";
                    }
                    else
                    {
                        ComTopicObj.CmdType = "RW";
                    }
                    ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                    ComTopicObj.ObjName = OrderPrtol.MapObjectName;
                    ComTopicObj.ObjOffset = NewOffsetAddr;
                    ComTopicObj.MqttNum = "1";
                    string sDataGroupName = cmbxDataObjName.Text;
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComTopicObj.ShowObj = sDataGroupName + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComTopicObj.ShowObj = sDataGroupName + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT"))
                    {
                        ComTopicObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComTopicObj.ABoxObj = "D";
                    }
                    ComTopicObj.MqttType = cmbxMDataType.SelectedValue.ToString();
                    ComTopicObj.MqttNum = "1";
                    ComTopicObj.PublishMode = "Efficient";
                    if (cmbxTrigger.SelectedIndex == 0)
                        ComTopicObj.Triggermode = "ValueChange";
                    else if (cmbxTrigger.SelectedIndex == 1)
                        ComTopicObj.Triggermode = "Condition";
                    else if (cmbxTrigger.SelectedIndex == 2)
                        ComTopicObj.Triggermode = "FixTime";
                    ComTopicObj.Intervaltime = nbxPubTime.Text;
                    ComTopicObj.Maxvalue = nbxMaxValue.Text;
                    ComTopicObj.Minvalue = nbxMinValue.Text;
                    ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                    ComTopicObj.Note = tbxNote.Text;
                }
                // Reached only when every write above succeeded.
                this.CloseCmdSetWin();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("指令处理错误：\r\n", "Order processing error: \r\n") + ex.Message);
            }
        }
        #endregion 按钮功能

        #region 指令提示列表相关

        /// <summary>
        /// The suggestion list is shown while the name box has focus.
        /// </summary>
        private void tbxOrdName_GotFocus(object sender, RoutedEventArgs e)
        {
            lbxWaitlist.Visibility = Visibility.Visible;
        }

        private void tbxOrdName_LostFocus(object sender, RoutedEventArgs e)
        {
            lbxWaitlist.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Case-insensitive substring filter over the names in ALiTopicList; empty text lists all
        /// of them.
        /// </summary>
        private void tbxOrdName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                lbxWaitlist.Items.Clear();
                foreach (AliTopic tmpTopic in AboxInfo21.Init.TopicParam.ALiTopicList)
                {
                    if (tmpTopic.ObjName.ToLower().Contains(tbxOrdName.Text.ToLower()))
                    {
                        lbxWaitlist.Items.Add(tmpTopic.ObjName);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Picking a suggestion copies its name and identifier and sets format and MQTT type from
        /// its ObjType.
        /// </summary>
        private void lbxWaitlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the list from tbxOrdName_TextChanged can raise this handler again with
                // no selection; ToString on null then throws and the empty catch ends the call.
                string selecttxt = lbxWaitlist.SelectedItem.ToString();
                foreach (AliTopic tmpTopic in AboxInfo21.Init.TopicParam.ALiTopicList)
                {
                    if (tmpTopic.ObjName == selecttxt)
                    {
                        tbxOrdName.Text = tmpTopic.ObjName;
                        tbxIdentity.Text = tmpTopic.Identifier;
                        // "bool" selects the Bit format, which rebuilds the lists through the
                        // format SelectionChanged chain.
                        if (tmpTopic.ObjType == "bool")
                        {
                            cmbxObjFormat.Text = "Bit";
                        }
                        else
                        {
                            // A non-bool suggestion moves a Bit selection to Word so that a
                            // numeric type can be chosen; other formats stay.
                            if (cmbxObjFormat.Text == "Bit")
                            {
                                try
                                {
                                    cmbxObjFormat.Text = "Word";
                                }
                                catch
                                {
                                }
                            }
                            // "int" selects INT32S, "float" Float, "double" Double; any other
                            // ObjType keeps the type the format refresh chose.
                            switch (tmpTopic.ObjType)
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
                                default:
                                    break;
                            }
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Refills the suggestions each time the list becomes visible, so the list matches the
        /// current name text.
        /// </summary>
        private void lbxWaitlist_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lbxWaitlist.Visibility == Visibility.Visible)
            {
                try
                {
                    lbxWaitlist.Items.Clear();
                    foreach (AliTopic tmpTopic in AboxInfo21.Init.TopicParam.ALiTopicList)
                    {
                        if (tmpTopic.ObjName.ToLower().Contains(tbxOrdName.Text.ToLower()))
                        {
                            lbxWaitlist.Items.Add(tmpTopic.ObjName);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// A click on empty dialog space moves focus out of the name box, which hides the
        /// suggestions, then selects the suggestion whose text equals the typed name; that
        /// selection runs lbxWaitlist_SelectionChanged and fills identifier, format and type.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                tbxOrdName.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                lbxWaitlist.SelectedItem = tbxOrdName.Text;
            }
            catch
            {

            }
        }


        #endregion
    }
}
