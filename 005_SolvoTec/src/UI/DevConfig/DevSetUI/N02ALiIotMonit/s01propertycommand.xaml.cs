/*
 * Edits one ComTopic, a data point read from a device and published as a typed MQTT value, and
 * writes it back into the shared topic tables when the user confirms. Selecting a device starts a
 * chain of SelectionChanged handlers: the device's protocol XML fills the data formats, the format
 * fills the data objects and MQTT types, and the object loads address rules into OrderPrtol.
 * OrderPrtol and the shared IsAutoAllot flag link those handlers to the save path. BtnOK_Click
 * runs every check first, then works out the device offset and a gateway address in the M (bit) or
 * D area, and only then changes ComTopicObj and moves it into the selected device.
 */
using BasePublicLib.Data;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.DevConfig;
using SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S01PropertyCommand.xaml 的交互逻辑
    /// </summary>
    public partial class S01PropertyCommand : Window
    {
        /// <summary>
        /// Set to true only after a successful save, so the caller can tell a confirmed edit from a
        /// cancelled or closed dialog.
        /// </summary>
        public bool IsEdit = false;
        /// <summary>
        /// The topic being edited. A null Parent marks a new topic, and a non-null Parent marks an
        /// existing one; that test picks the branch in InitShow, both address methods and
        /// BtnOK_Click.
        /// </summary>
        ComTopic ComTopicObj;

        /// <summary>
        /// Only stores the topic here; the controls are filled in Window_Loaded, once the whole
        /// tree and all its handlers are in place.
        /// </summary>
        public S01PropertyCommand(ComTopic comtopicobj)
        {
            InitializeComponent();
            this.ComTopicObj = comtopicobj;
        }

        #region 初始化显示
        /// <summary>
        /// Protocol document of the selected device, replaced in cmbxDevNmae_SelectionChanged and
        /// read by the format, object and address refresh methods.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Address rules of the chosen format and object (increment, decimals, number base, start
        /// value, value range, read-only flag, mapped name). DataObjNameRefresh and
        /// DevStartAddreRefresh fill it, and the checks and save read it; values not overwritten
        /// keep whatever the previous selection left.
        /// </summary>
        PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// Devices from the shared topic parameters, in the same order as the names in cmbxDevNmae.
        /// </summary>
        List<ComDevice> DeviceList;
        /// <summary>
        /// Device whose name matches the current selection; new and edited topics are added to it
        /// on save.
        /// </summary>
        ComDevice ComDevObj;
        /// <summary>
        /// Increment read at the format level. DevStartAddreRefresh takes the object-level
        /// increment and decimals only while this is "1".
        /// </summary>
        string DataFormatIncrement = "";

        /// <summary>
        /// Fills the form from ComTopicObj. Each selection set here fires its SelectionChanged
        /// handler, so the order matters: device first, then format, object and MQTT type, and only
        /// then the publish and trigger fields that depend on them.
        /// </summary>
        private void InitShow()
        {
            // The auto-allot flag is global and outlives this dialog, so the switch and the manual
            // address box show the last choice made in any dialog.
            if (BasePublicLib.Data.ParamLoad.Init.IsAutoAllot)
            {
                swbtnAutoallot.Status = 0;
                this.gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                this.gridAboxObj.Visibility = Visibility.Visible;
            }

            tbxPropertyId.Text = ComTopicObj.AliTypeID;
            tbxOrdName.Text = ComTopicObj.CmdName;
            // Must be filled before any device is selected, because the device handler looks the
            // name up in DeviceList.
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice d in DeviceList) { cmbxDevNmae.Items.Add(d.DeviceName); }
            // A new topic starts on the first device; an existing one is restored to its own
            // device and saved fields.
            if (ComTopicObj.Parent == null)
            {
                cmbxDevNmae.SelectedIndex = 0;
                // A new topic may already carry an MQTT type. For a non-BOOL type the second
                // format is selected, so a type list other than BOOL-only is built before the type
                // is selected.
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    if (!ComTopicObj.MqttType.ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }
                    cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                }
            }
            else
            {
                // Setting Text on a non-editable ComboBox selects the item with that text, which
                // triggers the object and address refresh in the same chain as the device
                // selection.
                this.cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;
                // The stored display offset keeps the decimal part after a dot: "12.3" puts "12"
                // in the start address box and "3" in the decimal combo.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
            }
            // The stored mode is mapped to its index, but the next lines always disable the combo
            // and select index 1 whatever was stored.
            if (ComTopicObj.PublishMode == "Thrift") cmbxPubMode.SelectedIndex = 0;
            else if (ComTopicObj.PublishMode == "Efficient") cmbxPubMode.SelectedIndex = 1;

            cmbxPubMode.IsEnabled = false;//发布模式固定为高性能模式
            cmbxPubMode.SelectedIndex = 1;

            // Trigger names map to indices 0, 1 and 2; an unknown or empty name leaves the trigger
            // unselected, which keeps the condition and interval fields disabled below.
            if (ComTopicObj.Triggermode == "ValueChange") cmbxTrigger.SelectedIndex = 0;
            else if (ComTopicObj.Triggermode == "Condition") cmbxTrigger.SelectedIndex = 1;
            else if (ComTopicObj.Triggermode == "FixTime") cmbxTrigger.SelectedIndex = 2;

            // Index 1 is the condition trigger, the only one that uses the comparison and the
            // min/max values.
            if (cmbxTrigger.SelectedIndex == 1)//满足条件
            {
                cmbxValueTrigger.IsEnabled = true;
                nbxMinValue.IsEnabled = true;
                nbxMaxValue.IsEnabled = true;
                // SizeRelation is stored 1-based and the combo is 0-based: "2" selects index 1,
                // the within-range item; BtnOK_Click adds the 1 back.
                cmbxValueTrigger.SelectedIndex = (Convert.ToInt32(ComTopicObj.SizeRelation) - 1);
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

            // An interval applies only in the mode at index 1 and with the condition or timed
            // trigger; value-change publishing has none.
            if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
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
        #endregion

        #region 窗体控制菜单
        /// <summary>
        /// Any exception while filling the form is shown to the user, and the steps after the
        /// failing one are skipped.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try { InitShow(); }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }

        /// <summary>
        /// Picks the action from the sender's Name, so one handler can serve several title-bar
        /// rectangles; unknown names do nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin":
                    WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                    }
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default: break;
            }
        }

        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The title bar stands in for the missing window frame. DragMove throws when the left
            // button is no longer down, which the empty catch ignores.
            try { DragMove(); }
            catch { }
        }
        #endregion

        #region 文本背景色变化适应
        /// <summary>
        /// Shows enabled text boxes with a clear background and a black border and disabled ones
        /// greyed out.
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tb = sender as TextBox;
                if (tb.IsEnabled)
                {
                    tb.Background = Brushes.Transparent;
                    tb.BorderBrush = Brushes.Black;
                }
                else
                {
                    tb.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    // Disabling a box also wipes its text, so a disabled field never keeps a value
                    // to be saved.
                    tb.Text = "";
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }
        #endregion

        #region 自动分配对象Abox地址
        /// <summary>
        /// Writes the global auto-allot flag that BtnOK_Click reads to pick between automatic and
        /// manual gateway addresses.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)//自动分配
            {
                BasePublicLib.Data.ParamLoad.Init.IsAutoAllot = true;
                this.gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                BasePublicLib.Data.ParamLoad.Init.IsAutoAllot = false;
                this.gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region 通信设备名称变化，检查与协议文件匹配对象名称
        /// <summary>
        /// Starts the refresh chain: finds the selected device, loads its protocol document and
        /// rebuilds the format list; selecting format 0 at the end refreshes the objects and MQTT
        /// types.
        /// </summary>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string devNmae = cmbxDevNmae.SelectedItem.ToString();

                ComDevObj = null;
                // Names are matched in list order, so with duplicate device names the first one
                // wins.
                foreach (ComDevice d in DeviceList)
                {
                    if (d.DeviceName == devNmae)
                    {
                        ComDevObj = d;
                        XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }
                // No matching device would leave ComDevObj and the protocol document stale, so the
                // handler stops here with a message.
                if (ComDevObj == null) { throw new Exception("通信设备匹配失败！"); }

                cmbxObjFormat.Items.Clear();
                // Topics whose AliType contains "Trigger" are limited to the Bit format; the
                // others list every child element name under /Info/DataFormat.
                if (ComTopicObj.AliType.Contains("Trigger"))
                {
                    cmbxObjFormat.Items.Add("Bit");
                }
                else
                {
                    XmlNode xnxDataFormatList = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode xnDataFormat in xnxDataFormatList)
                    {
                        try { cmbxObjFormat.Items.Add(xnDataFormat.Name); }
                        catch { }
                    }
                }
                // Always reselects index 0, so switching devices drops any format chosen earlier.
                cmbxObjFormat.SelectedIndex = 0;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }
        #endregion

        #region 数据类型变更 updata
        /// <summary>
        /// 指令数据类型变更
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Object names are rebuilt before the M/D label is set, so the MQTT type list
                // matches the new format.
                DataObjNameRefresh();
                if (cmbxObjFormat.SelectedValue != null)
                {
                    // Bit data goes to the gateway's M area and every other format to the D area,
                    // the same rule BtnOK_Click uses when it sets ABoxObj.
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
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }

        /// <summary>
        /// 按数据格式刷新数据对象名称
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the list raises a selection change with no item; in DevStartAddreRefresh
            // that null read throws inside its per-node try and is ignored.
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                XmlNode xnDataObjList = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode xnDataObj in xnDataObjList)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == xnDataObj.Name)
                        {
                            #region 读取数据格式里存储的数据对象信息
                            // Format-level attributes are optional. Missing ones fall back to
                            // increment "1", seven decimals, a 99999-object limit and scale "2".
                            try { OrderPrtol.Increment = xnDataObj.Attributes["increment"].Value; }
                            catch { OrderPrtol.Increment = "1"; }
                            DataFormatIncrement = OrderPrtol.Increment;
                            try { OrderPrtol.MaxDecimalNum = xnDataObj.Attributes["maxDecimalNum"].Value; }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }

                            try { OrderPrtol.MaxNumOneCmd = xnDataObj.Attributes["maxNumOneCmd"].Value; }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            // When present, maxnum2 replaces the maxNumOneCmd value read just
                            // above.
                            try { OrderPrtol.MaxNumOneCmd = xnDataObj.Attributes["maxnum2"].Value; }
                            catch { }
                            try { OrderPrtol.ObjectNumScale = xnDataObj.Attributes["objectNumScale"].Value; }
                            catch { OrderPrtol.ObjectNumScale = "2"; }
                            #endregion
                            foreach (XmlNode xnObjConfig in xnDataObj)
                            {
                                // Every child whose name contains "DB" becomes a single "DB" item;
                                // the block number is typed into tbxDBOffset, and
                                // DevStartAddreRefresh uses the DB0 node for all of them.
                                if (xnObjConfig.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB"))
                                        cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(xnObjConfig.Name);
                                }
                            }

                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object fires CmbxDataObjName_SelectionChanged, which loads
                // that object's address rules.
                cmbxObjName.SelectedIndex = 0;
            }
            // Called even without a protocol document, so the MQTT types always follow the current
            // format.
            RefreshMDataType();
        }

        /// <summary>
        /// 指令数据对象变更
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Loads the address rules of the newly chosen object and checks the start address
            // against them.
            try { DevStartAddreRefresh(); }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }
        #endregion

        #region 设备对象数据  通信对象Offset变化，起始地址验证
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Setting Handled drops the typed text, so characters outside the object's number
                // base never reach the box.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }

        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both the start-address box and the DB number box call this, and in both cases it
                // checks and may reset tbxDevOffInt.
                CheckDevOffInt();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return;
            }
        }

        /// <summary>
        /// 阿里对应标签数据类型变更
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                // MQTT types are offered by the width of the device format. Bit allows only BOOL;
                // Word drops the 8-bit types and DWord also the 16-bit types. Byte, or any other
                // format name, keeps all nine.
                cmbxMqttType.Items.Clear();

                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("BOOL");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled = true;

                    cmbxMqttType.Items.Add("INT8U");
                    cmbxMqttType.Items.Add("INT8S");

                    cmbxMqttType.Items.Add("INT16U");
                    cmbxMqttType.Items.Add("INT16S");

                    cmbxMqttType.Items.Add("INT32U");
                    cmbxMqttType.Items.Add("INT32S");

                    cmbxMqttType.Items.Add("INT64S");

                    cmbxMqttType.Items.Add("Float");
                    cmbxMqttType.Items.Add("Double");

                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "WORD")
                    {
                        cmbxMqttType.Items.Remove("INT8U");
                        cmbxMqttType.Items.Remove("INT8S");
                    }
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                    {
                        cmbxMqttType.Items.Remove("INT8U");
                        cmbxMqttType.Items.Remove("INT8S");
                        cmbxMqttType.Items.Remove("INT16U");
                        cmbxMqttType.Items.Remove("INT16S");
                    }
                }
                // Selecting the first type fires cmbxMqttType_SelectionChanged; with no format
                // selected the ToString call throws, and the empty catch leaves the list empty.
                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// 地址输入字符检查，含有非法字符时返回true
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the text has a character outside the object's number base. With
            // ViewPower "8", typing "9" matches [^0-7] and is rejected; unknown bases fall back to
            // decimal digits.
            Regex regexViewPower = new Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    regexViewPower = new Regex("[^0-7]");
                    break;
                case "10":
                    regexViewPower = new Regex("[^0-9]");
                    break;
                case "16":
                    regexViewPower = new Regex("[^A-Fa-f0-9]");
                    break;
            }
            return regexViewPower.IsMatch(strinput);
        }

        /// <summary>
        /// 读取当前数据对象的地址信息，刷新起始地址
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Reads the selected object's node from the protocol document into OrderPrtol, then
            // rebuilds the decimal combo. If no node matches, OrderPrtol keeps the previous
            // object's values.
            string devObjName = "";
            // Any DB block is described by the DB0 node; the separate box holds the block number
            // the user wants.
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                devObjName = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;

            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xnDataObjList = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode xnDataObj in xnDataObjList)
                {
                    try
                    {
                        // Read inside the loop's try, so a null selection while the list is being
                        // cleared is ignored instead of shown.
                        if (devObjName != "DB0") devObjName = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == xnDataObj.Name)
                        {
                            foreach (XmlNode xnObjConfig in xnDataObj)
                            {
                                if (xnObjConfig.Name == devObjName)
                                {
                                    #region 读取数据格式里存储的数据对象信息
                                    // Object-level increment and decimals count only when the
                                    // format itself uses increment "1"; a format-level "0.1" holds
                                    // for all its objects.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try { OrderPrtol.Increment = xnObjConfig.Attributes["increment"].Value; }
                                        catch { OrderPrtol.Increment = "1"; }
                                        try { OrderPrtol.MaxDecimalNum = xnObjConfig.Attributes["maxDecimalNum"].Value; }
                                        catch { OrderPrtol.MaxDecimalNum = "7"; }
                                    }

                                    // Defaults when a child node is missing: base 10, start value
                                    // "0", writable, mapped name equal to the node name and
                                    // minimum "0".
                                    try { OrderPrtol.ViewPower = xnObjConfig.SelectSingleNode("ViewPower").InnerXml; }
                                    catch { OrderPrtol.ViewPower = "10"; }
                                    try { OrderPrtol.StartValue = xnObjConfig.SelectSingleNode("StartValue").InnerXml; }
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try { OrderPrtol.ReadOnly = xnObjConfig.SelectSingleNode("ReadOnly").InnerXml; }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try { OrderPrtol.MapObjectName = xnObjConfig.SelectSingleNode("MapObject").Attributes["name"].Value; }
                                    catch { OrderPrtol.MapObjectName = xnObjConfig.Name; }
                                    try { OrderPrtol.ValueMin = xnObjConfig.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml; }
                                    catch { OrderPrtol.ValueMin = "0"; }
                                    // An empty maximum turns off the range check in
                                    // CheckDevOffInt.
                                    try { OrderPrtol.ValueMax = xnObjConfig.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml; }
                                    catch { OrderPrtol.ValueMax = ""; }

                                    #endregion
                                    break;
                                }
                            }
                            // Checks the current start address against the new object's range and
                            // resets it to the start value if it no longer fits.
                            CheckDevOffInt();
                            // Only a "0.1" increment enables the decimal combo, filled with 0 up
                            // to MaxDecimalNum: with the default "7" that is the eight items 0 to
                            // 7, with 0 selected.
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
                    catch { }
                }
            }
        }

        #region 上报类型、发布模式与触发方式变化
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// A length can be entered only for "Char[]"; for every other type the box is cleared and
        /// disabled, and a null selection during Clear is swallowed.
        /// </summary>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxMqttType.SelectedItem.ToString() == "Char[]")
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
            catch (Exception) { }
        }

        /// <summary>
        /// The mode at index 0 has no timed publishing: a timed trigger drops back to the condition
        /// trigger, and that item is hidden.
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                if (cmbxPubMode.SelectedIndex == 0)
                {
                    if (cmbxTrigger.SelectedIndex == 2)
                    {
                        cmbxTrigger.SelectedIndex = 1;
                    }
                    cmbxtrigsettim.Visibility = Visibility.Hidden;
                }
                else
                {
                    cmbxtrigsettim.Visibility = Visibility.Visible;
                }

                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    // An empty interval gets 5 seconds when the field is enabled, and a value the
                    // user already entered is kept.
                    if (nbxPubTime.Text == "") nbxPubTime.Number = 5;
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch { }
        }

        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
        }

        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skipped until an MQTT type is selected, so the early SelectionChanged calls made
                // while the form is still being built leave the condition fields alone.
                if (cmbxMqttType.SelectedIndex >= 0)
                {
                    if (cmbxTrigger.SelectedIndex != 1)
                    {
                        cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;
                    }
                    else//满足条件
                    {
                        // Choosing the condition trigger resets the comparison to index 1, within
                        // range, with bounds 0 to 99999999999.
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                }

                // Same interval rule as in CmbxPubModeChangeRefresh, repeated here because the
                // trigger decides it as much as the mode.
                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "") nbxPubTime.Number = 5;
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch { }
        }

        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Caps the interval at 65535, the same upper bound PubTimeCheck enforces on save.
                if (nbxPubTime.Number > 65535) nbxPubTime.Number = 65535;
            }
            catch { }
        }
        #endregion

        #region 处理偏移地址数据格式检查
        /// <summary>
        /// 检验起始地址的有效性
        /// </summary>
        private bool CheckDevOffInt()
        {
            // The range check runs only when both bounds are present. The typed address is
            // converted from the object's base and compared with ShowValueMin and ShowValueMax; a
            // value outside is replaced by StartValue and false is returned.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                Int64 iinputtextvalue = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= iinputtextvalue && iinputtextvalue <= OrderPrtol.ShowValueMax)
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
            { return true; }
        }
        #endregion

        #region 名称检查
        /// <summary>
        /// Name rules: not empty, only the characters IsChineseName03 accepts, at most 20 bytes as
        /// GetByteLength counts them, and not already used in the selected device.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));

                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    // Keeping the topic's own name on its own device ends the check here, so an
                    // edited topic isn't flagged as a duplicate of itself.
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName)
                        return;

                    // An empty result from GetDelIndexName is reported as a name made only of
                    // digits.
                    string combinationName = CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(combinationName))
                        throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    // Duplicates are searched only among the selected device's topics, so the same
                    // name may exist on another device.
                    foreach (ComTopic existing in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == existing.CmdName)
                            throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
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
        #endregion

        #region 设备对象地址检查
        /// <summary>
        /// 设备地址格式检查
        /// </summary>
        private void StartAddreCheck()
        {
            // Runs CheckDevOffInt again here, since the address may have been typed without the
            // box losing focus.
            if (!CheckDevOffInt())
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }

        /// <summary>
        /// Number of device objects one value takes, found from the MQTT type and the object width.
        /// INT32 on Word needs 2, Double on Byte 8, anything on DWord at most 2. Combinations not
        /// listed, or no type selected, throw.
        /// </summary>
        private int GetPLCObjNum()
        {
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string mqtttype = cmbxMqttType.SelectedValue.ToString();
                if (mqtttype == "BOOL" || mqtttype == "INT8U" || mqtttype == "INT8S")
                {
                    return 1;
                }
                else if (mqtttype == "INT16U" || mqtttype == "INT16S")
                {
                    // For 16-bit types any format containing "BYTE" needs two objects; every other
                    // format takes one.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                    { return 2; }
                    else return 1;
                }
                else if (mqtttype == "INT32U" || mqtttype == "INT32S" || mqtttype == "Float")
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
                else if (mqtttype == "INT64S" || mqtttype == "Double")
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
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        private void PLCObjNumCheck()
        {
            int numa = GetPLCObjNum();

            // Object count against the protocol limit: with maxNumOneCmd "4", a Double on Byte (8
            // objects) is refused.
            if (numa > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Convert.ToUInt32 throws on empty or non-numeric text, so a visible DB box must
                // hold an unsigned number, or the save stops with a format error.
                UInt32 dboffaddr = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }
        #endregion

        #region 条件最大、最小值检查
        /// <summary>
        /// 最大最小值检查
        /// </summary>
        private void MinMaxCheck()
        {
            // Bounds are compared only for the condition trigger; for the others the fields are
            // disabled and empty.
            if (this.cmbxTrigger.SelectedIndex == 1)
            {
                if (this.nbxMaxValue.Number < this.nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }
        #endregion

        #region 发布时间检查
        /// <summary>
        /// 发布时间检查
        /// </summary>
        private void PubTimeCheck()
        {
            // A disabled interval field is not checked; an enabled one must hold 1 to 65535
            // seconds.
            if (nbxPubTime.IsEnabled)
            {
                if (1 <= nbxPubTime.Number && nbxPubTime.Number <= 65535) return;
                throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }
        #endregion

        #region 发布备注检查
        /// <summary>
        /// 指令备注检查
        /// </summary>
        private void OrderNoteCheck()
        {
            // IsVisible is true only while the box is actually shown on screen. A single "-" is
            // accepted as it is; any other note must pass IsXMLDocStr and fit in 20 bytes.
            if (this.tbxNote.IsVisible)
            {
                if (this.tbxNote.Text != "-")
                {
                    if (!StringFormat.IsXMLDocStr(this.tbxNote.Text))
                        throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));

                    if (StringFormat.GetByteLength(this.tbxNote.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
                }
            }
        }
        #endregion

        #region 西门子地址检查
        /// <summary>
        /// 西门子设备数据对象格式检查
        /// </summary>
        private void SiemensCheck()
        {
            // Applies only to devices whose protocol file name contains "SIEMENS": Word data must
            // be INT16 and DWord data INT32 or Float; Bit and Byte are not limited here.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string Oty = GetMqttObjType();
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!Oty.Contains("INT16U") && !Oty.Contains("INT16S"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!Oty.Contains("INT32U") && !Oty.Contains("INT32S") && !Oty.Contains("Float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// 设备起始地址转化
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            // Turns the displayed start address into the stored device offset. With a non-zero
            // start value the offset counts from that value and is shifted by ValueMin: if the
            // converted input is 105, the start value 100 and ValueMin 0, the result is "5".
            string strOffAddr = tbxDevOffInt.Text;
            #region 有数据对象偏移相关计算
            string strContent = PrtolNode.SysConvert(strOffAddr, OrderPrtol.ViewPower);

            if (OrderPrtol.StartValue != "0")
            {
                string strStartAddr = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long Offval = Convert.ToInt64(strContent) - Convert.ToInt64(strStartAddr);
                return (Offval + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With start value "0" only ValueMin is added, and a "0.1" increment appends the
                // decimal: input 12, ValueMin 0 and decimal 3 give "12.3".
                string Offval = (Convert.ToInt64(strContent) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                    return Offval + "." + cmbxDevOffDeci.Text;
                return Offval;
            }
            #endregion
        }
        #endregion

        #region 批量EDP发送数量
        /// <summary>
        /// Each topic covers a single value, so the count used for the address size is always "1".
        /// </summary>
        private string GetMqttCount()
        {
            return ("1");
        }

        /// <summary>
        /// Throws when no type is selected; the callers' catch blocks report that as a save error.
        /// </summary>
        private string GetMqttObjType()
        {
            return cmbxMqttType.SelectedValue.ToString();
        }
        #endregion

        #region Abox地址检查
        /// <summary>
        /// 自动分配Abox地址
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse()
        {
            // Picks a free gateway address automatically. Bit topics use the M area and the others
            // the D area, starting above the highest end address used in that area and never below
            // 10. If that would run past ABoxMaxAddr, it looks for a gap between existing topics
            // instead.
            try
            {
                List<ComTopic> alltopicslist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)//add new
                {
                    if (alltopicslist.Count > 0)
                    {
                        // Highest end address among the area's topics: D topics ending at 25 and
                        // 40 give 40, so 41 is tried first.
                        int NewOff = 0;
                        #region Mark
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                if (ctObj.ABoxObj == "M" && ctObj.ABoxEndAdder > NewOff)
                                {
                                    NewOff = ctObj.ABoxEndAdder;
                                }
                            }
                            // If the area has no topic ending above 9, allocation starts at 10,
                            // the lowest address handed out.
                            if (NewOff <= 9) { return "10"; }

                            // A temporary topic with the same format, type and count fields as the
                            // stored ones, so its ABoxEndAdder and NumABox can be compared with
                            // theirs.
                            ComTopic newtopicObj = new ComTopic();
                            newtopicObj.ABoxObj = "M";
                            newtopicObj.ObjFormat = "Bit";
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = (NewOff + 1).ToString();
                            if (newtopicObj.ABoxEndAdder > BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                            {
                                // The gap search works on copies of the area's topics plus a head
                                // entry at offset 9, so a gap right after address 9 can also be
                                // found.
                                List<ComTopic> regionTopicList = new List<ComTopic>();
                                ComTopic RegionHead = new ComTopic();
                                RegionHead.ABoxObj = "M";
                                RegionHead.ObjFormat = "Bit";
                                RegionHead.ABoxOffset = "9";
                                RegionHead.MqttType = "BOOL";
                                RegionHead.MqttNum = "1";
                                regionTopicList.Add(RegionHead);

                                foreach (ComTopic ctObj in alltopicslist)
                                {
                                    if (ctObj.ABoxObj == "M")
                                    {
                                        ComTopic regionTopic = new ComTopic();
                                        regionTopic.ABoxObj = ctObj.ABoxObj;
                                        regionTopic.ObjFormat = ctObj.ObjFormat;
                                        regionTopic.ABoxOffset = ctObj.ABoxOffset;
                                        regionTopic.MqttType = ctObj.MqttType;
                                        regionTopic.MqttNum = ctObj.MqttNum;
                                        regionTopicList.Add(regionTopic);
                                    }
                                }
                                // Sorted with ComTopic's own ordering; consecutive entries are
                                // then compared pair by pair.
                                regionTopicList.Sort();

                                for (int i = 0; i < regionTopicList.Count - 1; i++)
                                {
                                    // Gap between one topic's end and the next one's start: if one
                                    // ends at 20 and the next starts at 30, 10 is compared with
                                    // the new topic's size, and a 4-address topic would get 21.
                                    int cycnum = regionTopicList[i + 1].ABoxStartAdder - regionTopicList[i].ABoxEndAdder;
                                    if (cycnum > newtopicObj.NumABox)
                                    {
                                        return (regionTopicList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // No gap large enough was found in the area.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (NewOff + 1).ToString();
                            }
                        }
                        else
                        {
                            // Same search as above for the D area; its head entry is a one-value
                            // Word/INT16U topic at offset 9.
                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                if (ctObj.ABoxObj == "D" && ctObj.ABoxEndAdder > NewOff)
                                {
                                    NewOff = ctObj.ABoxEndAdder;
                                }
                            }
                            if (NewOff <= 9) { return "10"; }
                            ComTopic newtopicObj = new ComTopic();
                            newtopicObj.ABoxObj = "D";
                            newtopicObj.ObjFormat = cmbxObjFormat.Text;
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = (NewOff + 1).ToString();
                            if (newtopicObj.ABoxEndAdder > BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> regionTopicList = new List<ComTopic>();
                                ComTopic RegionHead = new ComTopic();
                                RegionHead.ABoxObj = "D";
                                RegionHead.ObjFormat = "Word";
                                RegionHead.ABoxOffset = "9";
                                RegionHead.MqttType = "INT16U";
                                RegionHead.MqttNum = "1";
                                regionTopicList.Add(RegionHead);

                                foreach (ComTopic ctObj in alltopicslist)
                                {
                                    if (ctObj.ABoxObj == "D")
                                    {
                                        ComTopic regionTopic = new ComTopic();
                                        regionTopic.ABoxObj = ctObj.ABoxObj;
                                        regionTopic.ObjFormat = ctObj.ObjFormat;
                                        regionTopic.ABoxOffset = ctObj.ABoxOffset;
                                        regionTopic.MqttType = ctObj.MqttType;
                                        regionTopic.MqttNum = ctObj.MqttNum;
                                        regionTopicList.Add(regionTopic);
                                    }
                                }
                                regionTopicList.Sort();

                                for (int i = 0; i < regionTopicList.Count - 1; i++)
                                {
                                    int cycnum = regionTopicList[i + 1].ABoxStartAdder - regionTopicList[i].ABoxEndAdder;
                                    if (cycnum > newtopicObj.NumABox)
                                    {
                                        return (regionTopicList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (NewOff + 1).ToString();
                            }
                        }
                        #endregion
                    }
                    else return "10";
                }
                #region Mark
                else //add old
                {
                    // Editing: the old address is kept when the format is unchanged and the new
                    // type needs no more gateway addresses than before, so a same-size edit never
                    // moves.
                    ComTopic newtopicObj = new ComTopic();
                    newtopicObj.ObjFormat = cmbxObjFormat.Text;
                    newtopicObj.MqttType = GetMqttObjType();
                    newtopicObj.MqttNum = GetMqttCount();

                    if (newtopicObj.NumABox <= ComTopicObj.NumABox && newtopicObj.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    // The list includes this topic itself, so a single entry means no other topic
                    // exists and 10 is returned.
                    if (alltopicslist.Count > 1)
                    {
                        int NewOff = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                // Topics are skipped if they are this topic, or have the same end
                                // address while this topic is in the M area, so the topic's
                                // current space is left out of the highest-end search.
                                if (ctObj.ABoxObj == "M" && ctObj.ABoxEndAdder > NewOff && ctObj != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || ctObj.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        NewOff = ctObj.ABoxEndAdder;
                                    }
                                }
                            }
                            if (NewOff <= 9) { return "10"; }

                            newtopicObj.ABoxObj = "M";
                            newtopicObj.ObjFormat = "Bit";
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = (NewOff + 1).ToString();
                            if (newtopicObj.ABoxEndAdder > BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> regionTopicList = new List<ComTopic>();
                                ComTopic RegionHead = new ComTopic();
                                RegionHead.ABoxObj = "M";
                                RegionHead.ObjFormat = "Bit";
                                RegionHead.ABoxOffset = "9";
                                RegionHead.MqttType = "BOOL";
                                RegionHead.MqttNum = "1";
                                regionTopicList.Add(RegionHead);
                                foreach (ComTopic ctObj in alltopicslist)
                                {
                                    // The gap search copies only other topics, which leaves this
                                    // topic's old space free for reuse.
                                    if (ctObj.ABoxObj == "M" && ctObj != ComTopicObj)
                                    {
                                        ComTopic regionTopic = new ComTopic();
                                        regionTopic.ABoxObj = ctObj.ABoxObj;
                                        regionTopic.ObjFormat = ctObj.ObjFormat;
                                        regionTopic.ABoxOffset = ctObj.ABoxOffset;
                                        regionTopic.MqttType = ctObj.MqttType;
                                        regionTopic.MqttNum = ctObj.MqttNum;
                                        regionTopicList.Add(regionTopic);
                                    }
                                }
                                regionTopicList.Sort();
                                for (int i = 0; i < regionTopicList.Count - 1; i++)
                                {
                                    int cycnum = regionTopicList[i + 1].ABoxStartAdder - regionTopicList[i].ABoxEndAdder;
                                    if (cycnum > newtopicObj.NumABox)
                                    {
                                        return (regionTopicList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (NewOff + 1).ToString();
                            }
                        }
                        else
                        {
                            // Here topics are left out only when they end at the same address as
                            // this topic while this topic is in the D area.
                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                if (ctObj.ABoxObj == "D" && ctObj.ABoxEndAdder > NewOff)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || ctObj.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        NewOff = ctObj.ABoxEndAdder;
                                    }
                                }
                            }
                            if (NewOff <= 9) { return "10"; }

                            newtopicObj.ABoxObj = "D";
                            newtopicObj.ObjFormat = cmbxObjFormat.Text;
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = (NewOff + 1).ToString();
                            if (newtopicObj.ABoxEndAdder > BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> regionTopicList = new List<ComTopic>();
                                ComTopic RegionHead = new ComTopic();
                                RegionHead.ABoxObj = "D";
                                RegionHead.ObjFormat = "Word";
                                RegionHead.ABoxOffset = "9";
                                RegionHead.MqttType = "INT16U";
                                RegionHead.MqttNum = "1";
                                regionTopicList.Add(RegionHead);
                                foreach (ComTopic ctObj in alltopicslist)
                                {
                                    if (ctObj.ABoxObj == "D" && ctObj != ComTopicObj)
                                    {
                                        ComTopic regionTopic = new ComTopic();
                                        regionTopic.ABoxObj = ctObj.ABoxObj;
                                        regionTopic.ObjFormat = ctObj.ObjFormat;
                                        regionTopic.ABoxOffset = ctObj.ABoxOffset;
                                        regionTopic.MqttType = ctObj.MqttType;
                                        regionTopic.MqttNum = ctObj.MqttNum;
                                        regionTopicList.Add(regionTopic);
                                    }
                                }
                                regionTopicList.Sort();
                                for (int i = 0; i < regionTopicList.Count - 1; i++)
                                {
                                    int cycnum = regionTopicList[i + 1].ABoxStartAdder - regionTopicList[i].ABoxEndAdder;
                                    if (cycnum > newtopicObj.NumABox)
                                    {
                                        return (regionTopicList[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                            {
                                return (NewOff + 1).ToString();
                            }
                        }
                    }
                    else return "10";
                }
                #endregion
            }
            catch (Exception err)
            {
                // Every failure, including running out of space, comes back prefixed with "Data
                // processing error", and BtnOK_Click shows it as a format check error.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }

        /// <summary>
        /// 判断指定地址是否有效
        /// </summary>
        /// <param name="objaddr"></param>
        /// <returns></returns>
        private string AboxObjOffParse(long objaddr)
        {
            // Checks an address entered by hand: it must lie in 0 to 99999 and must not overlap
            // any topic of the same area (M for bit data, D otherwise). On success the address
            // itself is returned as text.
            if (objaddr < 0 || objaddr > 99999)
            { throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range")); }

            try
            {
                List<ComTopic> alltopicslist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                #region Append
                // A new topic is checked against all topics of the area; with no topics at all,
                // any address in range is accepted.
                if (ComTopicObj.Parent == null)
                {
                    if (alltopicslist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            ComTopic newtopicObj = new ComTopic();
                            newtopicObj.ObjFormat = cmbxObjFormat.Text;
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                if (ctObj.ABoxObj == "M")
                                {
                                    // The four tests catch every overlap: the new start inside an
                                    // existing topic, the new end inside one, or an existing start
                                    // or end inside the new span. Existing 100–103 and a new topic
                                    // at 102 spanning 102–103 fails the first test.
                                    if (ctObj.ABoxStartAdder <= newtopicObj.ABoxStartAdder && newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder && newtopicObj.ABoxEndAdder <= ctObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxStartAdder && ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder && ctObj.ABoxEndAdder <= newtopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else continue;
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic newtopicObj = new ComTopic();
                            newtopicObj.ObjFormat = cmbxObjFormat.Text;
                            newtopicObj.MqttType = GetMqttObjType();
                            newtopicObj.MqttNum = GetMqttCount();
                            newtopicObj.ABoxOffset = objaddr.ToString();

                            foreach (ComTopic ctObj in alltopicslist)
                            {
                                if (ctObj.ABoxObj == "D")
                                {
                                    if (ctObj.ABoxStartAdder <= newtopicObj.ABoxStartAdder && newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder && newtopicObj.ABoxEndAdder <= ctObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxStartAdder && ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder && ctObj.ABoxEndAdder <= newtopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else continue;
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
                #endregion
                #region Modife
                else
                {
                    // Editing: topics ending at the same address as this topic are left out, so
                    // its own old span doesn't count as taken.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic newtopicObj = new ComTopic();
                        newtopicObj.ObjFormat = cmbxObjFormat.Text;
                        newtopicObj.MqttType = GetMqttObjType();
                        newtopicObj.MqttNum = GetMqttCount();
                        newtopicObj.ABoxOffset = objaddr.ToString();

                        foreach (ComTopic ctObj in alltopicslist)
                        {
                            if (ctObj.ABoxObj == "M" && ComTopicObj != ctObj)
                            {
                                if (ctObj.ABoxStartAdder <= newtopicObj.ABoxStartAdder && newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder && newtopicObj.ABoxEndAdder <= ctObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxStartAdder && ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder && ctObj.ABoxEndAdder <= newtopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else continue;
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic newtopicObj = new ComTopic();
                        newtopicObj.ObjFormat = cmbxObjFormat.Text;
                        newtopicObj.MqttType = GetMqttObjType();
                        newtopicObj.MqttNum = GetMqttCount();
                        newtopicObj.ABoxOffset = objaddr.ToString();

                        foreach (ComTopic ctObj in alltopicslist)
                        {
                            if (ctObj.ABoxObj == "D" && ComTopicObj != ctObj)
                            {
                                if (ctObj.ABoxStartAdder <= newtopicObj.ABoxStartAdder && newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder && newtopicObj.ABoxEndAdder <= ctObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxStartAdder && ctObj.ABoxStartAdder <= newtopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newtopicObj.ABoxStartAdder <= ctObj.ABoxEndAdder && ctObj.ABoxEndAdder <= newtopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else continue;
                            }
                        }
                        return objaddr.ToString();
                    }
                }
                #endregion
            }
            catch (Exception err)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }
        #endregion Abox地址检查

        #region 获取显示的对象名称与偏移字符
        /// <summary>
        /// 获取PLC对象名称
        /// </summary>
        /// <returns></returns>
        private string GetPlcObjName()
        {
            // For DB objects the mapped name becomes "DB" plus the typed block number, e.g. "DB5";
            // other objects use the mapped name from the protocol file.
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return ("DB" + tbxDBOffset.Text);
            return (OrderPrtol.MapObjectName);
        }

        /// <summary>
        /// 获取指令表中显示的对象名称与偏移
        /// </summary>
        /// <returns></returns>
        private string GetShowObjName()
        {
            // Builds the label shown in the topic table from the object and start address:
            // "DB5-12.3" with decimals enabled, or "D-1A" with the hex start address in upper
            // case.
            string tempstring;
            if (cmbxObjName.Text.Contains("DB")) tempstring = "DB" + tbxDBOffset.Text;
            else tempstring = cmbxObjName.Text;
            if (cmbxDevOffDeci.IsEnabled)
                return tempstring + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            return tempstring + "-" + tbxDevOffInt.Text.ToUpper();
        }
        #endregion

        #region 取消/保存操作
        /// <summary>
        /// Closes without touching ComTopicObj, so IsEdit stays false.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks everything first, then changes ComTopicObj. A failed check shows its message and
        /// keeps the dialog open with the topic unchanged.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string ReadStartAddr = "";
            string AboxObjPoint = "";
            #region 文本编辑检查
            try
            {
                // ParseOffAddr and the address methods run after the checks, because they convert
                // text the checks have already validated.
                OrdNameCheck();
                StartAddreCheck();
                PLCObjNumCheck();
                MinMaxCheck();
                PubTimeCheck();
                OrderNoteCheck();
                SiemensCheck();
                ReadStartAddr = ParseOffAddr();
                // The global flag picks automatic allocation or validation of the address typed in
                // nbxAboxOff.
                if (BasePublicLib.Data.ParamLoad.Init.IsAutoAllot)
                    AboxObjPoint = AboxObjOffParse();
                else
                    AboxObjPoint = AboxObjOffParse(this.nbxAboxOff.Number);
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + err.Message);
                return;
            }
            #endregion
            #region 配置信息刷新
            try
            {
                if (ComTopicObj.Parent == null)//增加新指令
                {
                    // Only new topics get a new command ID; edited ones keep theirs.
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }
                ComTopicObj.ABoxOffset = AboxObjPoint;
                ComTopicObj.CmdName = tbxOrdName.Text;
                // A protocol object marked read-only yields "RO"; anything else, including the
                // "FALSE" default, yields "RW".
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = ReadStartAddr;
                ComTopicObj.ShowObj = GetShowObjName();

                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";

                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.MqttNum = "1";
                if (cmbxPubMode.SelectedIndex == 0) ComTopicObj.PublishMode = "Thrift";
                else if (cmbxPubMode.SelectedIndex == 1) ComTopicObj.PublishMode = "Efficient";
                if (cmbxTrigger.SelectedIndex == 0) ComTopicObj.Triggermode = "ValueChange";
                else if (cmbxTrigger.SelectedIndex == 1) ComTopicObj.Triggermode = "Condition";
                else if (cmbxTrigger.SelectedIndex == 2) ComTopicObj.Triggermode = "FixTime";
                // Disabled fields have been emptied, so an empty interval or bounds are saved for
                // triggers that don't use them.
                ComTopicObj.Intervaltime = nbxPubTime.Text;
                ComTopicObj.Maxvalue = nbxMaxValue.Text;
                ComTopicObj.Minvalue = nbxMinValue.Text;
                // With no comparison selected the index is -1, so "0" is stored; otherwise the
                // 1-based value InitShow reads back.
                ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                ComTopicObj.Note = tbxNote.Text;

                // The topic is first taken out of its old list: a new one from the shared
                // ALiIotTopic list, an edited one from its parent's group. This lets a topic moved
                // to another device leave the old device.
                if (ComTopicObj.Parent == null)//增加新指令
                {
                    AboxInfo.Init.TopicParam.ALiIotTopic.Remove(ComTopicObj);//移除头指针
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);//只移除组成员
                }

                // Adds the topic to the selected device; IsEdit is set only after this succeeds.
                ComDevObj.MonitTopicAdd(ComTopicObj);//设备中添加指令与ABox表
                IsEdit = true;//让主窗体重载刷新
                this.Close();
                return;
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
                return;
            }
            #endregion
        }
        #endregion
    }
}
