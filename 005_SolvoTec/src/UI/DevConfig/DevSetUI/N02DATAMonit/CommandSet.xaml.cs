/*
 * Edits one monitored communication command (ComTopic) of a ComDevice. It either creates a new
 * command or changes the one passed to the constructor. On load, the device's protocol XML fills
 * the data-format list. Each format or object choice then cascades through DataObjNameRefresh,
 * DevStartAddreRefresh and RefreshMDataType, which copy limits and address rules into OrderPrtol
 * and rebuild the MQTT type list of the single or array panel. The OK button runs a fixed chain of
 * checks that throw on bad input, converts the start address and picks a gateway address
 * automatically or from the manual box. Only then does it write the topic. The protocol document,
 * OrderPrtol and the IsModify flag are the state all these steps share.
 */
using System;
using System.Windows.Controls;
using BasePublicLib.Data;
using SolvoTec.Business.ConfigDoc;
using System.Windows.Media;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using SolvoTec.Business.ConfigDoc.DevConfig;
using System.Windows;
using System.Windows.Input;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// CommandSet.xaml 的交互逻辑
    /// 通信指令配置界面
    /// </summary>
    public partial class CommandSet : System.Windows.Window
    {
        /// <summary>
        /// Device whose protocol file drives every list in the dialog. Its MonitorTopicGroup is
        /// searched for duplicate command names, and in add mode the finished topic is handed to
        /// it.
        /// </summary>
        private ComDevice ComDevObj;             //设备对象
        /// <summary>
        /// Topic being edited. It stays null when the one-argument constructor is used, and the OK
        /// path reads it only behind IsModify.
        /// </summary>
        private ComTopic ComTopicObj;            //通信指令对象
        /// <summary>
        /// Protocol document, replaced on load by DevComProtocol.GetProtocolXmlObj. Children of
        /// /Info/DataFormat are the format names, and their children are the object areas with
        /// attributes and child nodes holding the address rules.
        /// </summary>
        XmlDocument XmlProtocolObj = new XmlDocument();   //协议解析对象         
        /// <summary>
        /// Set only by the constructors. It decides between the add and edit flows on load and on
        /// OK. It also decides whether the edited topic is left out of the name and gateway-address
        /// clash tests.
        /// </summary>
        private bool IsModify = false;            //是否修改Topic

        /// <summary>
        /// Limits and address rules of the current format and object. Filled by DataObjNameRefresh
        /// and DevStartAddreRefresh, and read by CheckDevOffInt, ParseOffAddr, PLCObjNumCheck,
        /// GetPlcObjName and the OK handler, so it must be refreshed before any of them runs.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// Increment read at format level. DevStartAddreRefresh lets an object node override the
        /// increment and decimal count only while this holds "1".
        /// </summary>
        private string DataFormatIncrement = "";

        /// <summary>
        /// Add mode: the dialog starts from the protocol's first format and object, and OK creates
        /// a new topic on the device.
        /// </summary>
        public CommandSet(ComDevice device)
        {
            // Thrown before InitializeComponent, so no window is built when there is no device to
            // attach the command to.
            if (device == null)
                throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));

            InitializeComponent();
            ComDevObj = device;
            IsModify = false;
        }
        /// <summary>
        /// Edit mode: on load the controls are filled from the given topic, and OK writes the
        /// changes back into that same object.
        /// </summary>
        public CommandSet(ComDevice device, ComTopic topic)
        {
            if (device == null)
                throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));

            // Both checks run before InitializeComponent, so a bad call fails in the constructor
            // and no window appears.
            if (topic == null)
                throw new Exception(MLanguage.Switch("通信指令选择异常！", "Communication topic selection abnormal!"));

            InitializeComponent();

            ComTopicObj = topic;
            ComDevObj = device;
            IsModify = true;
        }
        #region *.窗口控制
        //窗体最大化、最小化、关闭
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dispatches on the name of the clicked rectangle. The title bar defines recCloseWin,
            // which closes the dialog without saving anything.
            System.Windows.Shapes.Rectangle Rec = sender as System.Windows.Shapes.Rectangle;
            switch (Rec.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }
        //标题栏鼠标按下，实现窗体跟随拖动
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove lets the borderless window be moved by its title bar. It throws
                // InvalidOperationException when the left button is no longer down, and the empty
                // catch absorbs that.
                this.DragMove();
            }
            catch (Exception)
            { }
        }
        #endregion

        #region *.界面数据处理
        /// <summary>
        /// 新增变量初始化
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                // Loads the protocol named by the device. Everything the format list offers comes
                // from the element names under /Info/DataFormat.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // Formats are listed only when the loaded document has more than one child node;
                // otherwise the lists stay empty.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element name becomes one format entry, in document order.
                    foreach (XmlNode eachdataformat in DataFormatNode)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(eachdataformat.Name);
                        }
                        catch (Exception) { }
                    }
                    // Moving the format selection from none to the first entry raises
                    // CmbxDataFormat_SelectionChanged. That handler fills the object list, loads
                    // the format limits and builds the MQTT type list before the first object is
                    // chosen here.
                    cmbxObjFormat.SelectedIndex = 0;
                    cmbxObjName.SelectedIndex = 0;
                }

                // Applies the initial publish-mode rules, because no selection change has fired
                // for cmbxPubMode yet: it hides or shows the fixed-cycle trigger and sets the
                // interval box.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception err)
            {
                // Failures are reported but the window stays open; only an exception escaping to
                // Window_Loaded's catch closes it.
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 修改含量初始化
        /// </summary>
        private void ModifyInitShow()
        {
            // Fills the controls from ComTopicObj in dependency order: format first, then object
            // area and address, then gateway mapping, then the MQTT panel chosen by the stored
            // type.
            tbxOrdName.Text = ComTopicObj.CmdName;

            XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode eachdataformat in DataFormatNode)
                {
                    try
                    {
                        cmbxObjFormat.Items.Add(eachdataformat.Name);
                    }
                    catch (Exception) { }
                }
                // Selects the stored format by its text. The object name and address set below are
                // looked up against what this format provides.
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                // A stored name such as "DB5" becomes the single DB entry of the object list plus
                // "5" in tbxDBOffset, which is the same split GetShowObjName joins when saving.
                if (ComTopicObj.ShowObjName.Contains("DB"))
                {
                    cmbxObjName.SelectedValue = "DB";
                    tbxDBOffset.Text = ComTopicObj.ShowObjName.Replace("DB", "");
                }
                else
                    cmbxObjName.SelectedValue = ComTopicObj.ShowObjName;
                // An offset such as "10.3" splits into "10" for the integer box and "3" for the
                // decimal box. Without a dot, the whole text goes to the integer box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                // Restores the manual gateway address. Text that Convert.ToInt64 cannot parse
                // leaves the box as it was.
                try { nbxAboxOff.Number = Convert.ToInt64(ComTopicObj.ABoxOffset); }
                catch (Exception) { }


                // A type containing "[]" marks an array command. A stored string type such as
                // "Char[12]" has no "[]", so it goes to the single-mode branch below.
                if (ComTopicObj.MqttType.Contains("[]"))//[]类型为数组类型
                {
                    // Moving to index 1 raises CmbxAddMode_SelectionChanged, which shows the array
                    // panel and rebuilds its list from the current format. The list is then
                    // rebuilt here from the stored topic's format before the stored type is
                    // selected.
                    cmbxAddMode.SelectedIndex = 1;
                    mcmbxMqttType.Items.Clear();
                    // Bit commands allow only BOOL[], so the list is locked on that one entry.
                    if (ComTopicObj.ObjFormat.ToUpper() == "BIT")
                    {
                        mcmbxMqttType.Items.Add("BOOL[]");
                        mcmbxMqttType.IsEnabled = false;
                        mcmbxMqttType.SelectedIndex = 0;
                    }
                    else
                    {
                        mcmbxMqttType.Items.Add("INT8U[]");
                        mcmbxMqttType.Items.Add("INT8S[]");
                        mcmbxMqttType.Items.Add("INT16U[]");
                        mcmbxMqttType.Items.Add("INT16S[]");
                        mcmbxMqttType.Items.Add("INT32U[]");
                        mcmbxMqttType.Items.Add("INT32S[]");
                        mcmbxMqttType.Items.Add("INT64S[]");
                        mcmbxMqttType.Items.Add("Float[]");
                        mcmbxMqttType.Items.Add("Double[]");
                        // WORD drops the 8-bit types and DWORD drops the 8- and 16-bit types.
                        // These are the same filters RefreshMDataType uses, so a type saved
                        // earlier is present in the list.
                        if (ComTopicObj.ObjFormat.ToUpper() == "WORD")
                        {
                            mcmbxMqttType.Items.Remove("INT8U[]");
                            mcmbxMqttType.Items.Remove("INT8S[]");
                        }
                        if (ComTopicObj.ObjFormat.ToUpper() == "DWORD")
                        {
                            mcmbxMqttType.Items.Remove("INT8U[]");
                            mcmbxMqttType.Items.Remove("INT8S[]");
                            mcmbxMqttType.Items.Remove("INT16U[]");
                            mcmbxMqttType.Items.Remove("INT16S[]");
                        }
                        // Selection by value needs the exact stored string, such as "INT16U[]". A
                        // type that is not in the filtered list leaves nothing selected.
                        mcmbxMqttType.SelectedItem = ComTopicObj.MqttType;

                    }
                    // Element count goes back into the array count box as stored text.
                    mnbxMqttNum.Text = ComTopicObj.MqttNum;

                    // Thrift maps to the first publish mode and Efficient to the second. Any other
                    // stored value keeps the current selection.
                    if (ComTopicObj.PublishMode == "Thrift")
                        mScmbxPubMode.SelectedIndex = 0;
                    else if (ComTopicObj.PublishMode == "Efficient")
                        mScmbxPubMode.SelectedIndex = 1;

                    // Only the second publish mode offers a trigger in array mode. A stored
                    // FixTime selects the fixed-cycle entry and restores its interval; anything
                    // else falls back to value change.
                    if (mScmbxPubMode.SelectedIndex == 1)
                    {
                        mcmbxTrigger.IsEnabled = true;
                        if (ComTopicObj.Triggermode == "FixTime")
                        {
                            mcmbxTrigger.SelectedIndex = 1;
                            mSnbxPubTime.Text = ComTopicObj.Intervaltime;
                        }
                        else
                        {
                            mcmbxTrigger.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // Outside the second publish mode, the trigger is cleared and locked,
                        // matching what MScmbxPubMode_SelectionChanged does.
                        mcmbxTrigger.IsEnabled = false;
                        mcmbxTrigger.SelectedItem = null;
                    }
                    mtbxNote.Text = ComTopicObj.Note;

                    // IsCache true maps to index 0 (enabled) and false to index 1.
                    if (ComTopicObj.IsCache)
                        mcmbxIsCache.SelectedIndex = 0;
                    else
                        mcmbxIsCache.SelectedIndex = 1;
                }
                else
                {
                    cmbxAddMode.SelectedIndex = 0;
                    cmbxMqttType.Items.Clear();
                    if (ComTopicObj.ObjFormat.ToUpper() == "BIT")
                    {
                        // Bit commands carry only BOOL, so the list is locked after selecting it.
                        cmbxMqttType.Items.Add("BOOL");
                        cmbxMqttType.SelectedIndex = 0;
                        cmbxMqttType.IsEnabled = false;
                    }
                    else
                    {
                        cmbxMqttType.Items.Add("INT8U");
                        cmbxMqttType.Items.Add("INT8S");
                        cmbxMqttType.Items.Add("INT16U");
                        cmbxMqttType.Items.Add("INT16S");
                        cmbxMqttType.Items.Add("INT32U");
                        cmbxMqttType.Items.Add("INT32S");
                        cmbxMqttType.Items.Add("INT64S");
                        cmbxMqttType.Items.Add("Float");
                        cmbxMqttType.Items.Add("Double");
                        // Char[] is offered only in single mode. Its length lives in nbxMTypeLen,
                        // and GetMqttObjType joins the two when saving.
                        cmbxMqttType.Items.Add("Char[]");
                        if (ComTopicObj.ObjFormat.ToUpper() == "WORD")
                        {
                            cmbxMqttType.Items.Remove("INT8U");
                            cmbxMqttType.Items.Remove("INT8S");
                        }
                        if (ComTopicObj.ObjFormat.ToUpper() == "DWORD")
                        {
                            cmbxMqttType.Items.Remove("INT8U");
                            cmbxMqttType.Items.Remove("INT8S");
                            cmbxMqttType.Items.Remove("INT16U");
                            cmbxMqttType.Items.Remove("INT16S");
                        }
                        // "Char[12]" selects the Char[] entry and puts "12" in the length box. The
                        // length is written after the selection because
                        // cmbxMqttType_SelectionChanged resets the box to 1 when Char[] is chosen.
                        if (ComTopicObj.MqttType.Contains("Char"))
                        {
                            cmbxMqttType.SelectedItem = "Char[]";
                            nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                        }
                        else
                            cmbxMqttType.SelectedItem = ComTopicObj.MqttType;

                    }
                    if (ComTopicObj.PublishMode == "Thrift")
                        cmbxPubMode.SelectedIndex = 0;
                    else if (ComTopicObj.PublishMode == "Efficient")
                        cmbxPubMode.SelectedIndex = 1;

                    // ValueChange, Condition and FixTime map to trigger indexes 0, 1 and 2, the
                    // same table BtnOK_Click uses to write them back.
                    if (ComTopicObj.Triggermode == "ValueChange")
                        cmbxTrigger.SelectedIndex = 0;
                    else if (ComTopicObj.Triggermode == "Condition")
                        cmbxTrigger.SelectedIndex = 1;
                    else if (ComTopicObj.Triggermode == "FixTime")
                        cmbxTrigger.SelectedIndex = 2;

                    // A Condition trigger restores its comparison and bounds. SizeRelation is
                    // stored one-based, so "2" selects index 1, the second comparison entry.
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.IsEnabled = true;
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
                    // The interval applies only in the second publish mode with a condition or
                    // fixed-cycle trigger. Otherwise it is cleared and locked, so PubTimeCheck
                    // skips it.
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

                    // IsCache true maps to index 0 (enabled) and false to index 1.
                    if (ComTopicObj.IsCache)
                        cmbxIsCache.SelectedIndex = 0;
                    else
                        cmbxIsCache.SelectedIndex = 1;

                }
            }
        }
        /// <summary>
        /// 语言提示
        /// </summary>
        private void LanguangeHint()
        {
            // The XAML labels already hold the Chinese texts, so only the non-Chinese case
            // replaces them.
            if (MLanguage.IsChinese)
            {

            }
            else
            {
                // Relabels the mapping switch, then every label and fixed combo entry of the
                // device part, the single panel, the array panel and the buttons.
                swbtnAutoallot.TextLeft = "Auto Allot";
                swbtnAutoallot.TextRight = "Manually";

                lbTitle.Content = "Communication Order setting";
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAddObjType.Content = "Adding Mode：";
                cbxiAddDan.Content = "Add individually";
                cbxiAddPiL.Content = "Add in bulk";

                lbAboxOff.Content = "Box Mapped：";
                lbMqtt.Content = "MQTT";

                hlbMqttType.Content = "Data Type：";
                lbPubMode.Content = "Publish Mode：";
                cmbxiShenLiuLian.Content = "Province traffic";
                cmbxiGaoXingNeng.Content = "High performance";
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
                lbIsCache.Content = "IsCache：";
                cbxmIsCache0.Content = "Enable";
                cbxmIsCache1.Content = "Disable";


                mhlbDataType.Content = "Data Type：";
                mSlbObjNum.Content = "Data Num：";
                mSlbPubMode.Content = "Publish Mode：";
                mcmbxiShenLiuLian.Content = "Province traffic";
                mcmbxiGaoXingNeng.Content = "High performance";
                mlbTrigger.Content = "Trigger mode：";
                mcmbxiZhiGaiBian.Content = "Value changes";
                mcmbxtrigsettim.Content = "Fixed cycle";
                mSlbPubTime.Content = "Publish interval：";
                mSlbUnit.Content = "Note：";
                mlbIsCache.Content = "IsCache：";
                mcbxmIsCache0.Content = "Enable";
                mcbxmIsCache1.Content = "Disable";

                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        #endregion

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The edit flow fills the form from the stored topic. The add flow starts from the
                // protocol's first entries and then applies MQTT defaults.
                if (IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    NewAddInitShow();
                    // For a new command with MQTT enabled, both panels start in the second publish
                    // mode, and the single panel starts with the value-change trigger.
                    if (AboxInfo.Init.UserMqtt.MqttEnable==true)
                    {
                        cmbxPubMode.SelectedIndex = 1;
                        mScmbxPubMode.SelectedIndex = 1;
                        cmbxTrigger.SelectedIndex = 0;
                    }
                }
                // The shared ParamLoad flag decides whether the manual mapping box is shown. The
                // switch status is set to agree with it.
                if (ParamLoad.Init.IsAutoAllot)
                {
                    swbtnAutoallot.Status = 0;
                    gridAboxObj.Visibility = Visibility.Hidden;
                }
                else
                {
                    swbtnAutoallot.Status = 2;
                    gridAboxObj.Visibility = Visibility.Visible;
                }

                // Without MQTT, both MQTT panels are locked. Their publish and trigger selections
                // are still set, so OK writes the same fixed choices for every command.
                if (AboxInfo.Init.UserMqtt.MqttEnable == false)
                {
                    gridAddMultiMqtt.IsEnabled = false;
                    gridAddSingleMqtt.IsEnabled = false;

                    cmbxPubMode.SelectedIndex = 1;
                    mScmbxPubMode.SelectedIndex = 1;
                    cmbxTrigger.SelectedIndex = 0;
                }

                // Runs last, after all lists and selections have been filled.
                LanguangeHint();
            }
            catch (Exception err)
            {
                // Any load failure is shown and the dialog closes, because the form cannot be
                // filled.
                MsgHint.Show(err.Message);
                this.Close();
                return;
            }
        }
        //文本框是否可用时的提示
        private void Textbox_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox txtinput = sender as TextBox;
                if (txtinput.IsEnabled)
                {
                    txtinput.Background = Brushes.Transparent;
                    txtinput.BorderBrush = Brushes.Black;
                }
                else
                {
                    txtinput.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    txtinput.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    txtinput.Text = "";
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 根据PLC数据类型变化，相应的MQTT类型内容更新
        /// </summary>
        private void RefreshMDataType()
        {
            // Rebuilds the MQTT type list of the panel cmbxAddMode shows, from the selected data
            // format, and then resets that panel's interval box. BIT allows only BOOL, WORD
            // removes the 8-bit types, and DWORD also removes the 16-bit ones, so WORD in single
            // mode offers INT16U through Char[]. Any failure, such as no format being selected, is
            // swallowed and leaves the lists as they were.
            try
            {
                //数量为一
                if (cmbxAddMode.SelectedIndex == 0)
                {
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
                        cmbxMqttType.Items.Add("Char[]");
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
                    // Selecting the first entry raises cmbxMqttType_SelectionChanged, which sets
                    // the Char[] length box to match the new type.
                    cmbxMqttType.SelectedIndex = 0;

                    // The interval stays active only for the second publish mode with a trigger
                    // other than value change, defaulting to 5 when empty.
                    if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                    {
                        nbxPubTime.IsEnabled = true;
                        if (nbxPubTime.Text == "")
                        {
                            nbxPubTime.Number = 5;
                        }
                    }
                    else
                    {
                        nbxPubTime.Text = "";
                        nbxPubTime.IsEnabled = false;
                    }
                }
                //数量多个增加数组模式
                if (cmbxAddMode.SelectedIndex == 1)
                {
                    mcmbxMqttType.Items.Clear();
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                    {
                        mcmbxMqttType.Items.Add("BOOL[]");
                        mcmbxMqttType.IsEnabled = false;
                    }
                    else
                    {
                        mcmbxMqttType.IsEnabled = true;
                        mcmbxMqttType.Items.Add("INT8U[]");
                        mcmbxMqttType.Items.Add("INT8S[]");
                        mcmbxMqttType.Items.Add("INT16U[]");
                        mcmbxMqttType.Items.Add("INT16S[]");
                        mcmbxMqttType.Items.Add("INT32U[]");
                        mcmbxMqttType.Items.Add("INT32S[]");
                        mcmbxMqttType.Items.Add("INT64S[]");
                        mcmbxMqttType.Items.Add("Float[]");
                        mcmbxMqttType.Items.Add("Double[]");
                        if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "WORD")
                        {
                            mcmbxMqttType.Items.Remove("INT8U[]");
                            mcmbxMqttType.Items.Remove("INT8S[]");
                        }
                        if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                        {
                            mcmbxMqttType.Items.Remove("INT8U[]");
                            mcmbxMqttType.Items.Remove("INT8S[]");
                            mcmbxMqttType.Items.Remove("INT16U[]");
                            mcmbxMqttType.Items.Remove("INT16S[]");
                        }
                    }
                    mcmbxMqttType.SelectedIndex = 0;

                    // In array mode only the second trigger entry, fixed cycle, uses an interval.
                    // An empty box falls back to 5.
                    if (mScmbxPubMode.SelectedIndex == 1 && mcmbxTrigger.SelectedIndex == 1)
                    {
                        mSnbxPubTime.IsEnabled = true;
                        if (mSnbxPubTime.Text == "")
                        {
                            mSnbxPubTime.Number = 5;
                        }
                    }
                    else
                    {
                        mSnbxPubTime.Text = "";
                        mSnbxPubTime.IsEnabled = false;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 变量对象名称刷新
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Rebuilds the object list for the selected format and copies that format's attributes
            // into OrderPrtol. Missing attributes get defaults: increment "1", maxDecimalNum "7",
            // maxNumOneCmd "99999" and objectNumScale "2".
            cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode eachdataformat in DataFormatNode)
                {
                    try
                    {
                        // Only the first node whose element name equals the selected format is
                        // read, because of the break below.
                        if (cmbxObjFormat.SelectedValue.ToString() == eachdataformat.Name)
                        {
                            try { OrderPrtol.Increment = eachdataformat.Attributes["increment"].Value; }
                            catch (Exception) { OrderPrtol.Increment = "1"; };
                            // Remembered separately, because DevStartAddreRefresh may later
                            // overwrite OrderPrtol.Increment with an object-level value.
                            DataFormatIncrement = OrderPrtol.Increment;
                            try { OrderPrtol.MaxDecimalNum = eachdataformat.Attributes["maxDecimalNum"].Value; }
                            catch (Exception) { OrderPrtol.MaxDecimalNum = "7"; };
                            try { OrderPrtol.MaxNumOneCmd = eachdataformat.Attributes["maxNumOneCmd"].Value; }
                            catch (Exception) { OrderPrtol.MaxNumOneCmd = "99999"; }
                            // A maxnum2 attribute, when present, replaces the maxNumOneCmd value
                            // just read. When it is absent, the earlier value stays.
                            try { OrderPrtol.MaxNumOneCmd = eachdataformat.Attributes["maxnum2"].Value; }
                            catch (Exception) { }
                            try { OrderPrtol.ObjectNumScale = eachdataformat.Attributes["objectNumScale"].Value; }
                            catch (Exception) { OrderPrtol.ObjectNumScale = "2"; }
                            // Object names are listed in document order. Every name containing
                            // "DB" collapses into one "DB" entry, and the user types the block
                            // number into tbxDBOffset instead.
                            foreach (XmlNode eachdataname in eachdataformat)
                            {

                                if (eachdataname.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB"))
                                        cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(eachdataname.Name);
                                }
                            }

                            // A limit of one object per command forces single mode and locks the
                            // mode box; any other limit unlocks it.
                            if (OrderPrtol.MaxNumOneCmd == "1")
                            {

                                cmbxAddMode.IsEnabled = false;
                                cmbxAddMode.SelectedIndex = 0;
                            }
                            else { cmbxAddMode.IsEnabled = true; }

                            break;
                        }
                    }
                    catch (Exception) { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which loads
                // that object's address rules.
                cmbxObjName.SelectedIndex = 0;
            }
            // Called even when there is no protocol document, so the MQTT type list always follows
            // the chosen format.
            RefreshMDataType();
        }
        /// <summary>
        /// 变量起始地址刷新
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Finds the protocol node for the selected object and loads its address rules into
            // OrderPrtol. Choosing DB shows the block-number box and looks up the node named
            // "DB0", so every DB block uses that node's rules.
            string DataObjName = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                DataObjName = "DB0";
            }
            else
                tbxDBOffset.Visibility = Visibility.Hidden;

            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode eachdataformat in DataFormatNode)
                {
                    try
                    {
                        // A non-DB choice is looked up under the object's own name.
                        if (DataObjName != "DB0")
                            DataObjName = cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == eachdataformat.Name)
                        {
                            foreach (XmlNode eachdataname in eachdataformat)
                            {

                                // The name must match exactly, which is why DB choices need the
                                // fixed "DB0" lookup name set above.
                                if (eachdataname.Name == DataObjName)
                                {
                                    // Object-level increment and decimal count apply only when the
                                    // format itself uses increment "1"; otherwise the format
                                    // values stay.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try { OrderPrtol.Increment = eachdataname.Attributes["increment"].Value; }
                                        catch (Exception) { OrderPrtol.Increment = "1"; }
                                        try { OrderPrtol.MaxDecimalNum = eachdataname.Attributes["maxDecimalNum"].Value; }
                                        catch (Exception) { OrderPrtol.MaxDecimalNum = "7"; };
                                    }
                                    // Missing child nodes fall back to defaults: radix "10", start
                                    // value "0", not read-only, the node's own name as mapped
                                    // object, minimum "0", and an empty maximum that turns off the
                                    // range test in CheckDevOffInt.
                                    try { OrderPrtol.ViewPower = eachdataname.SelectSingleNode("ViewPower").InnerXml; }
                                    catch (Exception) { OrderPrtol.ViewPower = "10"; }
                                    try { OrderPrtol.StartValue = eachdataname.SelectSingleNode("StartValue").InnerXml; }
                                    catch (Exception) { OrderPrtol.StartValue = "0"; }
                                    try { OrderPrtol.ReadOnly = eachdataname.SelectSingleNode("ReadOnly").InnerXml; }
                                    catch (Exception) { OrderPrtol.ReadOnly = "FALSE"; }
                                    try { OrderPrtol.MapObjectName = eachdataname.SelectSingleNode("MapObject").Attributes["name"].Value; }
                                    catch (Exception) { OrderPrtol.MapObjectName = eachdataname.Name; }
                                    try { OrderPrtol.ValueMin = eachdataname.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml; }
                                    catch (Exception) { OrderPrtol.ValueMin = "0"; }
                                    try { OrderPrtol.ValueMax = eachdataname.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml; }
                                    catch (Exception) { OrderPrtol.ValueMax = ""; }
                                    break;
                                }
                            }
                            // Re-tests the address already typed against the new object's range,
                            // and resets it to the start value when it no longer fits.
                            CheckDevOffInt();
                            // An increment of "0.1" means addresses have a decimal part. The
                            // decimal box lists 0 to MaxDecimalNum, so "7" gives the eight entries
                            // 0 through 7, starting at 0.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                int maxdecimal = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                for (int i = 0; i <= maxdecimal; i++)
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
                    catch (Exception) { }
                }
            }
        }
        /// <summary>
        /// 检测起始地址数值是否超出范围
        /// </summary>
        private bool CheckDevOffInt()
        {
            // The range applies only when the object defines both ValueMin and ValueMax. The text
            // is read in the object's radix through SysConvert and compared with ShowValueMin and
            // ShowValueMax. An empty, unreadable or out-of-range entry is replaced by StartValue and
            // false is returned, so callers can tell the user the address was reset.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                if (tbxDevOffInt.Text == "")
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
                else
                {
                    long value;
                    try
                    {
                        value = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                    }
                    catch
                    {
                        tbxDevOffInt.Text = OrderPrtol.StartValue;
                        return false;
                    }
                    if (OrderPrtol.ShowValueMin > value || value > OrderPrtol.ShowValueMax)
                    {
                        tbxDevOffInt.Text = OrderPrtol.StartValue;
                        return false;
                    }
                    else
                        return true;
                }
            }
            else
                return true;
        }
        /// <summary>
        /// 检测起始地址数值
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text contains a character outside the digits of the
            // object's radix, and PreviewTextInput uses that as Handled to drop the keystroke.
            // With radix "8", typing "9" matches [^0-7] and is blocked. An unlisted radix keeps
            // the decimal pattern.
            Regex re = new Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8": re = new Regex("[^0-7]"); break;
                case "10": re = new Regex("[^0-9]"); break;
                case "16": re = new Regex("[^A-Fa-f0-9]"); break;
            }
            return re.IsMatch(strinput);
        }
        #region 界面数据改变的显示样式变化
        //起始地址自动分配
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
                ParamLoad.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                ParamLoad.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 数据类型改变刷新
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A new format refills the objects and MQTT types, then labels the mapping area: M for
            // BIT and D for all other formats. This is the same split BtnOK_Click uses for
            // ABoxObj.
            try
            {
                DataObjNameRefresh();
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    lbAboxObjType.Content = "M";
                }
                else
                {
                    lbAboxObjType.Content = "D";
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 数据对象区域改变刷新
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Loads the address rules and decimal choices for the newly chosen object area.
            DevStartAddreRefresh();
        }
        /// <summary>
        /// 设备地址丢失焦点，执行初始
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Leaving the address box re-runs the range test. A false result means the box has
            // already been reset to the start value, so the user is only informed.
            if (!CheckDevOffInt())
            {
                MsgHint.Show(MLanguage.Switch("起始地址内容错误，已修改为默认值", "The start address content is incorrect and has been changed to the default value"));
            }
        }
        /// <summary>
        /// 设备地址输入数值控制
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed character before it reaches the box. The
            // same handler serves the DB block-number box.
            e.Handled = CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// 正常数量模式和多个数量模式的显示更改
        /// </summary>
        private void CmbxAddMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Shows exactly one of the two panels. Their visibility is what OrderNoteCheck
                // uses to pick which note to test.
                if (cmbxAddMode.SelectedIndex == 0)
                {
                    gridAddSingle.Visibility = Visibility.Visible;
                    gridAddMulti.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridAddMulti.Visibility = Visibility.Visible;
                    gridAddSingle.Visibility = Visibility.Hidden;
                }
            }
            catch { }
            // Runs after the switch, so the list of the panel now shown is rebuilt for the current
            // format.
            RefreshMDataType();
        }
        /// <summary>
        /// mqtt类型变化修改长度
        /// </summary>
        private void cmbxMqttType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Char[] needs a length, seeded with 1, while any other type clears and locks the
                // length box. A null selection, as while the list is cleared, throws on ToString
                // and is swallowed.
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
        /// 发布模式初始更新
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                // In the first publish mode the fixed-cycle trigger is hidden, and a fixed-cycle
                // selection is moved to the condition trigger so a hidden entry is never selected.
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
                // The interval box is enabled only for the second publish mode with a condition or
                // fixed-cycle trigger, defaulting to 5 when empty. Otherwise it is cleared and
                // locked, so PubTimeCheck skips it.
                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch { }
        }
        /// <summary>
        /// 发布模式修改状态处理
        /// </summary>
        private void CmbxPubMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
        }
        /// <summary>
        /// 触发类型改变修改信息
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Condition fields react only once an MQTT type is selected. Choosing Condition
                // enables the comparison with the second entry preselected and bounds 0 to
                // 99999999999. Any other trigger clears and locks them, so MinMaxCheck ignores
                // them.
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
                    else if (cmbxTrigger.SelectedIndex == 1)
                    {
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                }
                // Same interval rule as CmbxPubModeChangeRefresh, applied again because the
                // trigger decides it as well.
                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch { }
        }
        /// <summary>
        /// 发布时间限制判断
        /// </summary>
        private void NbxPubTime_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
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
        private void TbxUnit_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        private void MSnbxObjNum_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// 发布方式下拉改变
        /// </summary>
        private void MScmbxPubMode_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Array mode offers triggers only in the second publish mode, starting at value
                // change. Otherwise the trigger is cleared and locked, and the selection change
                // then disables the interval.
                if (mScmbxPubMode.SelectedIndex == 1)
                {
                    mcmbxTrigger.IsEnabled = true;
                    mcmbxTrigger.SelectedIndex = 0;
                }
                else
                {
                    mcmbxTrigger.IsEnabled = false;
                    mcmbxTrigger.SelectedItem = null;
                }
            }
            catch
            { }
        }
        /// <summary>
        /// 触发方式下拉改变
        /// </summary>
        private void mcmbxTrigger_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Fixed cycle, index 1, enables the interval with 5 as default. Value change or no
            // selection clears and locks it.
            if (mcmbxTrigger.SelectedIndex == 1)
            {
                mSnbxPubTime.IsEnabled = true;
                if (mSnbxPubTime.Text == "")
                {
                    mSnbxPubTime.Number = 5;
                }
            }
            else
            {
                mSnbxPubTime.Text = "";
                mSnbxPubTime.IsEnabled = false;
            }
        }
        /// <summary>
        /// 说明文本框改变
        /// </summary>
        private void MStbxUnit_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }
        #endregion
        /// <summary>
        ///  寄存器名称检查
        /// </summary>
        private void OrdNameCheck()
        {
            // Rules in order: not empty; only characters accepted by IsChineseName03; at most 20
            // by GetByteLength; then, unless an edited command keeps its name, not purely numeric
            // and not used by another command of this device. Each failure throws, and BtnOK_Click
            // shows the message.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));

                    // An unchanged name in edit mode skips the digit and duplicate tests, which
                    // would otherwise find the command itself.
                    if (IsModify && tbxOrdName.Text == ComTopicObj.CmdName)
                        return;

                    // An empty result from GetDelIndexName is treated as a name made only of
                    // digits.
                    string DigitName = S02DeviceTopic.CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(DigitName))
                        throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    // Duplicates are searched only in this device's MonitorTopicGroup.
                    foreach (ComTopic eachtopic in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == eachtopic.CmdName)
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
        /// <summary>
        /// 起始地址检查
        /// </summary>
        private void StartAddreCheck()
        {
            // CheckDevOffInt has already reset the box when it returns false, so after the message
            // the user sees the default start value.
            if (!CheckDevOffInt())
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }
        /// <summary>
        /// 获取PLC对象数量
        /// </summary>
        private int GetPLCObjNum()
        {
            // Counts the device objects the command spans: the MQTT type width over the format
            // width, multiplied by the element count in array mode. For example, INT32U on WORD
            // gives 2, Double on BYTE gives 8, and ten Float[] elements on WORD give 20. Char[]
            // uses its typed length.
            if (cmbxAddMode.SelectedIndex == 0 && cmbxMqttType.SelectedIndex >= 0)
            {
                string MqttType = cmbxMqttType.SelectedValue.ToString();
                if (MqttType == "BOOL" || MqttType == "INT8U" || MqttType == "INT8S")
                {
                    return 1;
                }
                else if (MqttType == "INT16U" || MqttType == "INT16S")
                {
                    // Here any format containing BYTE counts as byte-wide, while the 32- and
                    // 64-bit cases below need exactly BYTE, WORD or DWORD.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                else if (MqttType == "INT32U" || MqttType == "INT32S" || MqttType == "Float")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4;
                        case "WORD":
                            return 2;
                        case "DWORD":
                            return 1;
                    }
                }
                else if (MqttType == "INT64S" || MqttType == "Double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8;
                        case "WORD":
                            return 4;
                        case "DWORD":
                            return 2;
                    }
                }
                else if (MqttType == "Char[]")
                {
                    // Lengths outside 1 to 100 are rejected before any address is worked out.
                    int cnt = Convert.ToInt32(nbxMTypeLen.Number);
                    if (cnt < 1 || cnt > 100)
                        throw new Exception("Char[]取值长度为1-100，请重新填写！");
                    return cnt;
                }
            }
            if (cmbxAddMode.SelectedIndex == 1 && mcmbxMqttType.SelectedIndex >= 0)
            {
                string MqttType = mcmbxMqttType.SelectedValue.ToString();
                // Element count typed in the array panel, multiplied by the per-element width
                // below.
                int cnt = (int)mnbxMqttNum.Number;
                if (MqttType == "BOOL[]" || MqttType == "INT8U[]" || MqttType == "INT8S[]")
                {
                    return cnt;
                }
                else if (MqttType == "INT16U[]" || MqttType == "INT16S[]")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2 * cnt;
                    else
                        return cnt;
                }
                else if (MqttType == "INT32U[]" || MqttType == "INT32S[]" || MqttType == "Float[]")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 4 * cnt;
                        case "WORD":
                            return 2 * cnt;
                        case "DWORD":
                            return cnt;
                    }
                }
                else if (MqttType == "INT64S[]" || MqttType == "Double[]")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            return 8 * cnt;
                        case "WORD":
                            return 4 * cnt;
                        case "DWORD":
                            return 2 * cnt;
                    }
                }
            }
            // Reached when the shown panel has no type selected, or when a multi-unit type meets a
            // format other than BYTE, WORD or DWORD.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// PLC对象检查
        /// </summary>
        private void PLCObjNumCheck()
        {
            //增加正常范围判定
            int objnum = GetPLCObjNum();
            // MaxNumOneCmd comes from the format, or from maxnum2 when present. With a limit of
            // 32, sixteen INT32U[] elements on WORD need 32 and pass, while seventeen need 34 and
            // fail.
            if (objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Convert.ToUInt32 throws for an empty, negative or non-numeric DB number, which
                // rejects it through BtnOK_Click. The parsed value itself is not kept.
                uint t = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }
        /// <summary>
        /// 最大值最小值检查
        /// </summary>
        private void MinMaxCheck()
        {
            // Bounds matter only for a single command with the Condition trigger. Equal bounds
            // pass.
            if (this.cmbxAddMode.SelectedIndex == 0 && cmbxTrigger.SelectedIndex == 1)
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }
        /// <summary>
        /// 统一发布时间是否在范围
        /// </summary>
        private void PubTimeCheck()
        {
            // Whenever the shown panel's interval box is enabled, the value must lie in 1 to
            // 65535. A disabled box means no interval is needed and nothing is tested.
            if (this.cmbxAddMode.SelectedIndex == 0 && nbxPubTime.IsEnabled)
            {
                if (nbxPubTime.Number >= 1 && nbxPubTime.Number <= 65535)
                {

                }
                else
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
            if (this.cmbxAddMode.SelectedIndex == 1 && mSnbxPubTime.IsEnabled)
            {
                if (mSnbxPubTime.Number >= 1 && mSnbxPubTime.Number <= 65535)
                {

                }
                else
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
        }
        /// <summary>
        /// 备注检查
        /// </summary>
        private void OrderNoteCheck()
        {
            // Only the note of the visible panel is tested. A lone "-" is accepted without further
            // tests; any other text must pass IsXMLDocStr and be at most 20 by GetByteLength.
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-")
                    return;

                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));

                if (StringFormat.GetByteLength(tbxNote.Text) > 20)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }

            if (mtbxNote.IsVisible)
            {
                if (mtbxNote.Text == "-")
                    return;

                if (!StringFormat.IsXMLDocStr(mtbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));

                if (StringFormat.GetByteLength(mtbxNote.Text) > 20)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }
        /// <summary>
        /// 西门子检测
        /// </summary>
        private void SiemensCheck()
        {
            // Applies when the protocol file name contains SIEMENS in any letter case. WORD
            // formats need a 16-bit type, and DWORD formats need a 32-bit integer or Float type.
            // Array forms pass too, because Contains also matches names ending in "[]".
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqtttype = GetMqttObjType();

                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!mqtttype.Contains("INT16U") && !mqtttype.Contains("INT16S"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqtttype.Contains("INT32U") && !mqtttype.Contains("INT32S") && !mqtttype.Contains("Float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }

            }
        }
        /// <summary>
        /// 触发模式判定
        /// </summary>
        private void CharTypeCheck()
        {
            // Single commands of a Char[] type reject the Condition trigger.
            if (cmbxAddMode.SelectedIndex == 0 && cmbxMqttType.Text.Contains("Char"))
            {
                if (cmbxTrigger.SelectedIndex == 1)
                    throw new Exception("当数据类型为Char[]时，不支持满足条件的触发方式");
            }
        }
        /// <summary>
        /// 起始地址解析
        /// </summary>
        private string ParseOffAddr()
        {
            //此处需要将起始地址转化为十进制String
            string strOff = tbxDevOffInt.Text;
            // Converts the typed address, in the object's radix, to decimal and rebases it onto
            // device numbering. With a non-zero StartValue the result is offset minus StartValue
            // plus ValueMin: radix 10, start 1, ValueMin 0 and input 5 give "4". With StartValue
            // "0" it is offset plus ValueMin, so 12 with ValueMin 100 gives "112".
            string offset = PrtolNode.SysConvert(strOff, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                // StartValue is written in the same radix as the typed address, so both go through
                // SysConvert before subtracting.
                string startvalue = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);//转十进制
                long st = Convert.ToInt64(offset) - Convert.ToInt64(startvalue);
                return (st + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string s = (Convert.ToInt64(offset) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                // Only this branch appends the decimal digit. For example, "112" with decimal 3
                // becomes "112.3" when the increment is "0.1".
                if (OrderPrtol.Increment == "0.1")
                    return s + "." + cmbxDevOffDeci.Text;
                else
                    return s;
            }
        }
        /// <summary>
        /// 获取Mqtt数据数量
        /// </summary>
        private string GetMqttCount()
        {
            // Single mode always counts one value. Array mode returns the count box text
            // unchanged.
            if (cmbxAddMode.SelectedIndex == 0)
                return "1";
            else
                return mnbxMqttNum.Text;
        }
        /// <summary>
        /// 获取Mqtt数据类型
        /// </summary>
        private string GetMqttObjType()
        {
            // Char[] is returned with its length, so length 12 gives "Char[12]", the form
            // ModifyInitShow splits back. Other types are returned as listed, and array mode
            // returns the array entry.
            if (cmbxAddMode.SelectedIndex == 0 && cmbxMqttType.SelectedIndex >= 0)
            {
                string MqttType = cmbxMqttType.SelectedValue.ToString();
                if (MqttType.Contains("Char"))
                {
                    return "Char[" + nbxMTypeLen.Number.ToString() + "]";
                }
                else
                {
                    return MqttType;
                }
            }
            else if (cmbxAddMode.SelectedIndex == 1 && mcmbxMqttType.SelectedIndex >= 0)
                return mcmbxMqttType.SelectedValue.ToString();
            else
                throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }
        /// <summary>
        /// Abox对象地址解析
        /// </summary>
        private string AboxObjOffParse()
        {
            // Chooses a gateway address automatically: in the M area for bit formats and in the D
            // area otherwise. The usual result is one past the highest end address used in that
            // area, and 10 is the lowest address handed out. If the candidate would end beyond
            // ABoxMaxAddr, the area's blocks plus a fixed entry at offset 9 are sorted, and the
            // first gap larger than the new size is used.
            try
            {
                // Blocks already placed, as returned by GetTotalMonitorTopic. In edit mode this
                // includes the command being edited.
                List<ComTopic> topicGroup = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (IsModify)
                {
                    // Probe with the new format, type and count, used to compare NumABox with the
                    // stored command.
                    ComTopic TopicObj = new ComTopic();
                    TopicObj.ObjFormat = cmbxObjFormat.Text;
                    TopicObj.MqttType = GetMqttObjType();
                    TopicObj.MqttNum = GetMqttCount();
                    //占用空间未增加且格式未变时沿用原地址
                    if (TopicObj.NumABox <= ComTopicObj.NumABox && TopicObj.ObjFormat == ComTopicObj.ObjFormat)
                        return ComTopicObj.ABoxOffset;

                    // With a single entry in the list, the address restarts at 10.
                    if (topicGroup.Count > 1)
                    {
                        int MaxOff = 0;
                        //Bit的在实际添加中的处理
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                // The edited command is skipped both by reference and by its end
                                // address, so its old block does not raise the maximum.
                                if (eachsave.ABoxObj == "M" && eachsave.ABoxEndAdder > MaxOff && eachsave != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || eachsave.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        MaxOff = eachsave.ABoxEndAdder;
                                    }

                                }
                            }
                            // A maximum of 9 or less, including no M blocks at all, yields the
                            // first address 10.
                            if ((MaxOff > 9) == false)
                            {
                                return "10";
                            }
                            TopicObj.ABoxObj = "M";
                            TopicObj.ObjFormat = "Bit";
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            // Candidate directly after the highest block: a highest end of 40
                            // gives offset 41.
                            TopicObj.ABoxOffset = (MaxOff + 1).ToString();
                            if (TopicObj.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                // The fixed BOOL entry at offset 9 marks the lower edge of the
                                // area, so a gap can also open right above it.
                                List<ComTopic> MTopicGroup = new List<ComTopic>();
                                ComTopic newObj = new ComTopic();
                                newObj.ABoxObj = "M";
                                newObj.ObjFormat = "Bit";
                                newObj.ABoxOffset = "9";
                                newObj.MqttType = "BOOL";
                                newObj.MqttNum = "1";
                                MTopicGroup.Add(newObj);
                                //创建一个新列表MTopicGroup复制结构加入末尾
                                foreach (ComTopic eachsave in topicGroup)
                                {
                                    if (eachsave.ABoxObj == "M" && eachsave != ComTopicObj)
                                    {
                                        ComTopic SaveObj = new ComTopic();
                                        SaveObj.ABoxObj = eachsave.ABoxObj;
                                        SaveObj.ObjFormat = eachsave.ObjFormat;
                                        SaveObj.ABoxOffset = eachsave.ABoxOffset;
                                        SaveObj.MqttType = eachsave.MqttType;
                                        SaveObj.MqttNum = eachsave.MqttNum;
                                        MTopicGroup.Add(SaveObj);

                                    }
                                }
                                // Sorting relies on ComTopic's own ordering. Adjacent pairs (i,
                                // i+1) are then scanned for i below Count minus 1, and the first
                                // gap, start minus end, larger than the new size wins. Ends at 20,
                                // next start 30 and size 4 give a gap of 10, so "21" is returned.
                                MTopicGroup.Sort();
                                //排序，寻找合适的安放点
                                for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                {
                                    int adder = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                    if (adder > TopicObj.NumABox)
                                    {
                                        return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                // No gap is large enough for this size, so the area counts as
                                // full.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (MaxOff + 1).ToString();
                        }
                        //非Bit的处理
                        else
                        {
                            // Same search in the D area. Here only an equal end address keeps the
                            // edited command from raising the maximum.
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                if (eachsave.ABoxObj == "D" && eachsave.ABoxEndAdder > MaxOff)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || eachsave.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        MaxOff = eachsave.ABoxEndAdder;
                                    }

                                }
                            }
                            if ((MaxOff > 9) == false)
                            {
                                return "10";
                            }
                            TopicObj.ABoxObj = "D";
                            TopicObj.ObjFormat = cmbxObjFormat.Text;
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            TopicObj.ABoxOffset = (MaxOff + 1).ToString();
                            if (TopicObj.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> MTopicGroup = new List<ComTopic>();
                                ComTopic newObj = new ComTopic();
                                newObj.ABoxObj = "D";
                                newObj.ObjFormat = "Word";
                                // The Word INT16U entry at offset 9 plays the lower-edge role for
                                // the D area.
                                newObj.ABoxOffset = "9";
                                newObj.MqttType = "INT16U";
                                newObj.MqttNum = "1";
                                MTopicGroup.Add(newObj);
                                //创建一个新列表MTopicGroup复制结构加入末尾
                                foreach (ComTopic eachsave in topicGroup)
                                {
                                    if (eachsave.ABoxObj == "D" && eachsave != ComTopicObj)
                                    {
                                        ComTopic SaveObj = new ComTopic();
                                        SaveObj.ABoxObj = eachsave.ABoxObj;
                                        SaveObj.ObjFormat = eachsave.ObjFormat;
                                        SaveObj.ABoxOffset = eachsave.ABoxOffset;
                                        SaveObj.MqttType = eachsave.MqttType;
                                        SaveObj.MqttNum = eachsave.MqttNum;
                                        MTopicGroup.Add(SaveObj);

                                    }
                                }
                                MTopicGroup.Sort();
                                //排序，寻找合适的安放点
                                for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                {
                                    int adder = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                    if (adder > TopicObj.NumABox)
                                    {
                                        return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (MaxOff + 1).ToString();
                        }
                    }
                    else
                        return "10";
                }
                else
                {
                    // Add mode: any existing block starts the search, and an empty list gets the
                    // first address 10.
                    if (topicGroup.Count > 0)
                    {
                        int MaxOff = 0;
                        //Bit的在实际添加中的处理
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                // No exclusion is needed, because the new command is not in the
                                // list yet.
                                if (eachsave.ABoxObj == "M" && eachsave.ABoxEndAdder > MaxOff)
                                {
                                    MaxOff = eachsave.ABoxEndAdder;
                                }
                            }
                            if ((MaxOff > 9) == false)
                            {
                                return "10";
                            }
                            ComTopic TopicObj = new ComTopic();
                            TopicObj.ABoxObj = "M";
                            TopicObj.ObjFormat = "Bit";
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            TopicObj.ABoxOffset = (MaxOff + 1).ToString();
                            if (TopicObj.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> MTopicGroup = new List<ComTopic>();
                                ComTopic newObj = new ComTopic();
                                newObj.ABoxObj = "M";
                                newObj.ObjFormat = "Bit";
                                newObj.ABoxOffset = "9";
                                newObj.MqttType = "BOOL";
                                newObj.MqttNum = "1";
                                MTopicGroup.Add(newObj);
                                //创建一个新列表MTopicGroup复制结构加入末尾
                                foreach (ComTopic eachsave in topicGroup)
                                {
                                    if (eachsave.ABoxObj == "M")
                                    {
                                        ComTopic SaveObj = new ComTopic();
                                        SaveObj.ABoxObj = eachsave.ABoxObj;
                                        SaveObj.ObjFormat = eachsave.ObjFormat;
                                        SaveObj.ABoxOffset = eachsave.ABoxOffset;
                                        SaveObj.MqttType = eachsave.MqttType;
                                        SaveObj.MqttNum = eachsave.MqttNum;
                                        MTopicGroup.Add(SaveObj);

                                    }
                                }
                                MTopicGroup.Sort();
                                //排序，寻找合适的安放点
                                for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                {
                                    int adder = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                    if (adder > TopicObj.NumABox)
                                    {
                                        return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (MaxOff + 1).ToString();
                        }
                        //非Bit的处理
                        else
                        {
                            // D area for every non-bit format, with the same threshold, candidate
                            // and gap search as the bit branch.
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                if (eachsave.ABoxObj == "D" && eachsave.ABoxEndAdder > MaxOff)
                                {
                                    MaxOff = eachsave.ABoxEndAdder;
                                }
                            }
                            if ((MaxOff > 9) == false)
                            {
                                return "10";
                            }
                            ComTopic TopicObj = new ComTopic();
                            TopicObj.ABoxObj = "D";
                            TopicObj.ObjFormat = cmbxObjFormat.Text;
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            TopicObj.ABoxOffset = (MaxOff + 1).ToString();
                            if (TopicObj.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> MTopicGroup = new List<ComTopic>();
                                ComTopic newObj = new ComTopic();
                                newObj.ABoxObj = "D";
                                newObj.ObjFormat = "Word";
                                newObj.ABoxOffset = "9";
                                newObj.MqttType = "INT16U";
                                newObj.MqttNum = "1";
                                MTopicGroup.Add(newObj);
                                //创建一个新列表MTopicGroup复制结构加入末尾
                                foreach (ComTopic eachsave in topicGroup)
                                {
                                    if (eachsave.ABoxObj == "D")
                                    {
                                        ComTopic SaveObj = new ComTopic();
                                        SaveObj.ABoxObj = eachsave.ABoxObj;
                                        SaveObj.ObjFormat = eachsave.ObjFormat;
                                        SaveObj.ABoxOffset = eachsave.ABoxOffset;
                                        SaveObj.MqttType = eachsave.MqttType;
                                        SaveObj.MqttNum = eachsave.MqttNum;
                                        MTopicGroup.Add(SaveObj);

                                    }
                                }
                                MTopicGroup.Sort();
                                //排序，寻找合适的安放点
                                for (int i = 0; i < MTopicGroup.Count - 1; i++)
                                {
                                    int adder = MTopicGroup[i + 1].ABoxStartAdder - MTopicGroup[i].ABoxEndAdder;
                                    if (adder > TopicObj.NumABox)
                                    {
                                        return (MTopicGroup[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (MaxOff + 1).ToString();
                        }
                    }
                    else
                        return "10";
                }
            }
            catch (Exception err)
            {
                // All failures, including a full area, are re-thrown with a data-processing
                // prefix. BtnOK_Click adds its own format-check prefix when it shows them.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }

        }
        /// <summary>
        /// Abox对象地址解析
        /// </summary>
        private string AboxObjOffParse(long objaddr)
        {
            // Validates a manually typed gateway address. It must lie in 0 to 99999, and the block
            // of a probe with the chosen format, type and count must not touch any block of the
            // same area. The four tests catch the new start or end inside an old block and an old
            // start or end inside the new block. An old block 20 to 25 rejects a new block 18 to
            // 21 on the second test.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            //这个地址是否被占用，通过此法来实现
            try
            {
                List<ComTopic> topicGroup = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // Add mode compares with every block of the area. An empty list accepts the
                // address.
                if (!IsModify)
                {
                    if (topicGroup.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            ComTopic TopicObj = new ComTopic();
                            TopicObj.ObjFormat = cmbxObjFormat.Text;
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            TopicObj.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                if (eachsave.ABoxObj == "M")
                                {
                                    if (eachsave.ABoxStartAdder <= TopicObj.ABoxStartAdder && TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder && TopicObj.ABoxEndAdder <= eachsave.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (TopicObj.ABoxStartAdder <= eachsave.ABoxStartAdder && eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder && eachsave.ABoxEndAdder <= TopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic TopicObj = new ComTopic();
                            TopicObj.ObjFormat = cmbxObjFormat.Text;
                            TopicObj.MqttType = GetMqttObjType();
                            TopicObj.MqttNum = GetMqttCount();
                            TopicObj.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic eachsave in topicGroup)
                            {
                                if (eachsave.ABoxObj == "D")
                                {
                                    if (eachsave.ABoxStartAdder <= TopicObj.ABoxStartAdder && TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder && TopicObj.ABoxEndAdder <= eachsave.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (TopicObj.ABoxStartAdder <= eachsave.ABoxStartAdder && eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder && eachsave.ABoxEndAdder <= TopicObj.ABoxEndAdder)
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
                    // Edit mode compares with all blocks of the area except the edited command
                    // itself, so its own old block never clashes with its new one.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic TopicObj = new ComTopic();
                        TopicObj.ObjFormat = cmbxObjFormat.Text;
                        TopicObj.MqttType = GetMqttObjType();
                        TopicObj.MqttNum = GetMqttCount();
                        TopicObj.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic eachsave in topicGroup)
                        {
                            if (eachsave.ABoxObj == "M" && eachsave != ComTopicObj)
                            {
                                if (eachsave.ABoxStartAdder <= TopicObj.ABoxStartAdder && TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder && TopicObj.ABoxEndAdder <= eachsave.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TopicObj.ABoxStartAdder <= eachsave.ABoxStartAdder && eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder && eachsave.ABoxEndAdder <= TopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic TopicObj = new ComTopic();
                        TopicObj.ObjFormat = cmbxObjFormat.Text;
                        TopicObj.MqttType = GetMqttObjType();
                        TopicObj.MqttNum = GetMqttCount();
                        TopicObj.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic eachsave in topicGroup)
                        {
                            if (eachsave.ABoxObj == "D" && eachsave != ComTopicObj)
                            {
                                if (eachsave.ABoxStartAdder <= TopicObj.ABoxStartAdder && TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder && TopicObj.ABoxEndAdder <= eachsave.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TopicObj.ABoxStartAdder <= eachsave.ABoxStartAdder && eachsave.ABoxStartAdder <= TopicObj.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (TopicObj.ABoxStartAdder <= eachsave.ABoxEndAdder && eachsave.ABoxEndAdder <= TopicObj.ABoxEndAdder)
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
                // Overlap and probe failures come back with the data-processing prefix, and then
                // BtnOK_Click's format-check prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }

        }
        /// <summary>
        /// 获取PLC变量对象名称
        /// </summary>
        private string GetPlcObjName()
        {
            // A mapped object name containing DB becomes DB plus the typed block number, such as
            // "DB5". Other areas use the protocol's MapObject name.
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return "DB" + tbxDBOffset.Text;
            else
                return OrderPrtol.MapObjectName;
        }
        /// <summary>
        /// 获取寄存器对象名称
        /// </summary>
        private string GetShowObjName()
        {
            // Builds the display name as object, dash, address. DB with block 5, address 10 and
            // decimal 3 gives "DB5-10.3". Without decimals the address is uppercased, so hex "1a"
            // shows as "1A".
            string objname;
            if (cmbxObjName.Text.Contains("DB"))
                objname = "DB" + tbxDBOffset.Text;
            else
                objname = cmbxObjName.Text;
            if (cmbxDevOffDeci.IsEnabled)
                return objname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else
                return objname + "-" + tbxDevOffInt.Text.ToUpper();
        }
        /// <summary>
        /// 外部显示关闭设置界面
        /// </summary>
        public void CloseCmdSetWin()
        {
            // Public so the owning window can close the dialog. Close failures are shown rather
            // than thrown.
            try
            {
                this.Close();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 取消和确认按钮的事件回调 取消
        /// </summary>
        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cancel closes without touching the device or the topic.
            CloseCmdSetWin();
        }
        /// <summary>
        /// 取消和确认按钮的事件回调 确认，关闭界面
        /// </summary>
        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Works in two phases. First every check and both address calculations run; any
            // exception there is shown, leaves the dialog open and writes nothing. Only after both
            // addresses are known is the topic created or updated, and the dialog closes only when
            // that write finishes.
            string plcobjoffset;
            string aboxobjoffset;
            try
            {
                // The address conversion runs only after StartAddreCheck has validated the start
                // address, and the object checks use the OrderPrtol of the current selection.
                OrdNameCheck();

                StartAddreCheck();

                PLCObjNumCheck();

                MinMaxCheck();

                PubTimeCheck();

                OrderNoteCheck();

                SiemensCheck();

                CharTypeCheck();

                // Device address rebased into device numbering, as a decimal string with an
                // optional decimal part.
                plcobjoffset = ParseOffAddr();

                // The shared IsAutoAllot flag chooses between the automatic free-address search
                // and checking the address typed into nbxAboxOff.
                if (ParamLoad.Init.IsAutoAllot)
                    aboxobjoffset = AboxObjOffParse();
                else
                {
                    if (nbxAboxOff.Text == "")
                    {
                        throw new Exception(MLanguage.Switch("Box映射地址不能为空", "The Box mapping address cannot be empty"));
                    }
                    aboxobjoffset = AboxObjOffParse(nbxAboxOff.Number);
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + err.Message);
                return;
            }
            try
            {
                if (!IsModify)
                {
                    ComTopic Topic = new ComTopic();
                    // A new topic gets a fresh CmdID from TopicParam and is handed to the device
                    // only after all fields are set.
                    Topic.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                    Topic.CmdName = tbxOrdName.Text;

                    // Read-only protocol objects produce RO commands, and all others produce RW.
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                        Topic.CmdType = "RO";
                    else
                        Topic.CmdType = "RW";

                    Topic.ObjFormat = cmbxObjFormat.Text.ToString();

                    Topic.ObjName = GetPlcObjName();

                    Topic.ObjOffset = plcobjoffset;

                    Topic.ShowObj = GetShowObjName();

                    // BIT formats map into the M area and all others into D, matching the area
                    // AboxObjOffParse searched.
                    if (Topic.ObjFormat.ToUpper().Contains("BIT"))
                        Topic.ABoxObj = "M";
                    else
                        Topic.ABoxObj = "D";

                    Topic.ABoxOffset = aboxobjoffset;

                    // Single mode writes the single panel's controls, using the same index tables
                    // as ModifyInitShow. SizeRelation is the condition index plus one, so a
                    // cleared condition, index -1, is saved as "0".
                    if (cmbxAddMode.SelectedIndex == 0)
                    {
                        Topic.MqttType = GetMqttObjType();
                        Topic.MqttNum = "1";

                        //常规模式的发布和触发为1，数组模式的发布和触发为2
                        if (cmbxPubMode.SelectedIndex == 0)
                            Topic.PublishMode = "Thrift";
                        else if (cmbxPubMode.SelectedIndex == 1)
                            Topic.PublishMode = "Efficient";

                        if (cmbxTrigger.SelectedIndex == 0)
                            Topic.Triggermode = "ValueChange";
                        else if (cmbxTrigger.SelectedIndex == 1)
                            Topic.Triggermode = "Condition";
                        else if (cmbxTrigger.SelectedIndex == 2)
                            Topic.Triggermode = "FixTime";

                        Topic.Intervaltime = nbxPubTime.Text;
                        Topic.Maxvalue = nbxMaxValue.Text;
                        Topic.Minvalue = nbxMinValue.Text;
                        Topic.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                        Topic.Note = tbxNote.Text;

                        if (cmbxIsCache.SelectedIndex == 0)
                            Topic.IsCache = true;
                        else
                            Topic.IsCache = false;
                    }
                    // Array mode takes the element count from mnbxMqttNum and has no condition
                    // trigger, so it writes the fixed values Maxvalue "0", Minvalue "9" and
                    // SizeRelation "1".
                    if (cmbxAddMode.SelectedIndex == 1)
                    {
                        Topic.MqttType = GetMqttObjType();
                        Topic.MqttNum = mnbxMqttNum.Number.ToString();

                        //常规模式的发布和触发为1，数组模式的发布和触发为2
                        if (mScmbxPubMode.SelectedIndex == 0)
                            Topic.PublishMode = "Thrift";
                        else if (mScmbxPubMode.SelectedIndex == 1)
                            Topic.PublishMode = "Efficient";

                        if (mcmbxTrigger.SelectedIndex == 0)
                            Topic.Triggermode = "ValueChange";
                        else if (mcmbxTrigger.SelectedIndex == 1)
                            Topic.Triggermode = "FixTime";

                        Topic.Intervaltime = mSnbxPubTime.Text;
                        Topic.Maxvalue = "0";
                        Topic.Minvalue = "9";
                        Topic.SizeRelation = "1";
                        Topic.Note = mtbxNote.Text;

                        if (mcmbxIsCache.SelectedIndex == 0)
                            Topic.IsCache = true;
                        else
                            Topic.IsCache = false;
                    }

                    // Hands the finished topic to the device; the dialog closes right after.
                    this.ComDevObj.MonitTopicAdd(Topic);
                }
                else
                {
                    // Edit mode writes into the topic object passed to the constructor, so every
                    // holder of that object sees the change. The gateway offset was computed
                    // earlier from the command's old size and address, which is why these
                    // assignments come after AboxObjOffParse.
                    this.ComTopicObj.ABoxOffset = aboxobjoffset;
                    this.ComTopicObj.CmdName = tbxOrdName.Text;

                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                        ComTopicObj.CmdType = "RO";
                    else
                        ComTopicObj.CmdType = "RW";

                    this.ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();

                    this.ComTopicObj.ObjName = GetPlcObjName();

                    this.ComTopicObj.ObjOffset = plcobjoffset;

                    this.ComTopicObj.ShowObj = GetShowObjName();

                    if (this.ComTopicObj.ObjFormat.ToUpper().Contains("BIT"))
                        this.ComTopicObj.ABoxObj = "M";
                    else
                        this.ComTopicObj.ABoxObj = "D";

                    // Same single-panel field mapping as in add mode.
                    if (cmbxAddMode.SelectedIndex == 0)
                    {
                        this.ComTopicObj.MqttType = GetMqttObjType();
                        this.ComTopicObj.MqttNum = "1";
                        if (cmbxPubMode.SelectedIndex == 0)
                            this.ComTopicObj.PublishMode = "Thrift";
                        else if (cmbxPubMode.SelectedIndex == 1)
                            this.ComTopicObj.PublishMode = "Efficient";

                        if (cmbxTrigger.SelectedIndex == 0)
                            this.ComTopicObj.Triggermode = "ValueChange";
                        else if (cmbxTrigger.SelectedIndex == 1)
                            this.ComTopicObj.Triggermode = "Condition";
                        else if (cmbxTrigger.SelectedIndex == 2)
                            this.ComTopicObj.Triggermode = "FixTime";

                        this.ComTopicObj.Intervaltime = nbxPubTime.Text;
                        this.ComTopicObj.Maxvalue = nbxMaxValue.Text;
                        this.ComTopicObj.Minvalue = nbxMinValue.Text;
                        this.ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                        this.ComTopicObj.Note = tbxNote.Text;

                        if (cmbxIsCache.SelectedIndex == 0)
                            this.ComTopicObj.IsCache = true;
                        else
                            this.ComTopicObj.IsCache = false;
                    }
                    // Same array-panel field mapping, including the fixed condition values.
                    if (cmbxAddMode.SelectedIndex == 1)
                    {
                        this.ComTopicObj.MqttType = GetMqttObjType();
                        this.ComTopicObj.MqttNum = mnbxMqttNum.Number.ToString();
                        if (mScmbxPubMode.SelectedIndex == 0)
                            this.ComTopicObj.PublishMode = "Thrift";
                        else if (mScmbxPubMode.SelectedIndex == 1)
                            this.ComTopicObj.PublishMode = "Efficient";

                        if (mcmbxTrigger.SelectedIndex == 0)
                            this.ComTopicObj.Triggermode = "ValueChange";
                        else if (mcmbxTrigger.SelectedIndex == 1)
                            this.ComTopicObj.Triggermode = "FixTime";

                        this.ComTopicObj.Intervaltime = mSnbxPubTime.Text;
                        this.ComTopicObj.Maxvalue = "0";
                        this.ComTopicObj.Minvalue = "9";
                        this.ComTopicObj.SizeRelation = "1";
                        this.ComTopicObj.Note = mtbxNote.Text;

                        if (mcmbxIsCache.SelectedIndex == 0)
                            this.ComTopicObj.IsCache = true;
                        else
                            this.ComTopicObj.IsCache = false;
                    }
                }
                // Reached only when the write finished without an exception.
                CloseCmdSetWin();
            }
            catch (Exception err)
            {
                // A failure while writing is shown and the dialog stays open. In edit mode, fields
                // assigned before the failure remain changed on the topic.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + err.Message);
            }
        }
    }
}
