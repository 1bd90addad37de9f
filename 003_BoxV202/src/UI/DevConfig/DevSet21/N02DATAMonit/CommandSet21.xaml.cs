/*
 * Runs the dialog that creates a new monitoring command for a communication device or edits an
 * existing one. On load it reads the device's protocol XML and fills the data-format and
 * data-object lists. From the selected format and object it builds a PrtolNode holding the address
 * radix, limits, increments and mapped object name, while selection-change handlers keep the
 * single-value and bulk MQTT panels, trigger options and publish interval consistent. On OK a
 * fixed chain of checks runs first. The device offset and box offset are then worked out, the box
 * offset either allocated automatically or checked against every existing monitor topic for
 * overlaps. Finally the values go into a new ComTopic added to the device, or back into the edited
 * one.
 */
using BoxV2_02.Resource.ControlSelf;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S02DeviceTopic;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// CommandSet21.xaml 的交互逻辑
    /// </summary>
    public partial class CommandSet21 : Window
    {
        /// <summary>
        /// Device that owns the command. Its ProtocolFileName selects the protocol XML, and a new
        /// command is added to it through MonitTopicAdd.
        /// </summary>
        private ComDevice ComDevObj;
        /// <summary>
        /// Command being edited. Only the two-argument constructor assigns it, so it stays null
        /// when a new command is created.
        /// </summary>
        private ComTopic ComTopicObj;
        /// <summary>
        /// Parsed protocol description. Every list of formats and objects is read from its
        /// /Info/DataFormat node, whose children are format nodes that in turn hold object nodes.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();
        /// <summary>
        /// Chooses between the edit flow (ModifyInitShow, in-place update on OK) and the new flow
        /// (NewAddInitShow, new ComTopic added on OK).
        /// </summary>
        private bool IsModify = false;
        /// <summary>
        /// Collects the protocol values for the current selection: format-level attributes from
        /// DataObjNameRefresh, then object-level values from DevStartAddreRefresh. The address
        /// checks, ParseOffAddr and the save all read from it, so it must be refreshed whenever the
        /// format or object changes.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();
        /// <summary>
        /// Format-level increment kept apart from OrderPrtol.Increment, because
        /// DevStartAddreRefresh may overwrite that field with an object-level value. Only when this
        /// copy is "1" are the object-level increment and decimal count read.
        /// </summary>
        private string DataFormatIncrement = "";

        /// <summary>
        /// Creates the dialog for a new command. The device check throws before
        /// InitializeComponent, so a caller passing null gets the message as an exception and no
        /// window is built.
        /// </summary>
        public CommandSet21(ComDevice device)
        {
            if (device == null) throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
            this.InitializeComponent();
            ComDevObj = device;
            IsModify = false;
        }
        /// <summary>
        /// Creates the dialog to edit an existing command of the device. Both arguments are
        /// required, and the edit flow is selected.
        /// </summary>
        public CommandSet21(ComDevice device, ComTopic topic)
        {
            if (device == null) throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
            if (topic == null) throw new Exception(MLanguage.Switch("通信指令选择异常！", "Communication topic selection abnormal!"));
            this.InitializeComponent();
            ComTopicObj = topic;
            ComDevObj = device;
            IsModify = true;
        }
        /// <summary>
        /// Handles the caption rectangles by name. The caption layout defines only recCloseWin, so
        /// from this layout only the Close branch is reached; the minimize and maximize names are
        /// matched for rectangles carrying those names.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            switch (r.Name)
            {
                case "recMinWin":
                    WindowState = System.Windows.WindowState.Minimized; break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        WindowState = System.Windows.WindowState.Normal;
                    }
                    else WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin":
                    Close(); break;
                default: break;
            }
        }
        /// <summary>
        /// Lets the borderless window be dragged by its caption. DragMove throws
        /// InvalidOperationException when the left button is not pressed, and the empty catch
        /// absorbs it.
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
        /// Fills the format list for a new command. Setting the format index afterwards fires
        /// CmbxDataFormat_SelectionChanged, which in turn builds the object list, the MQTT type
        /// list and the per-object protocol values.
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                // ---------------------------------------------------------
                this.XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // The lists are filled only when the loaded document has more than one top-level
                // node, for example an XML declaration plus the root element; otherwise they stay
                // empty.
                if (this.XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode nodeProtocol = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child of DataFormat is one format. Its element name is what the list
                    // shows and what later lookups compare against.
                    foreach (XmlNode node in nodeProtocol)
                    {
                        try
                        {
                            this.cmbxObjFormat.Items.Add(node.Name);
                        }
                        catch { }
                    }
                    // Selecting index 0 raises the format SelectionChanged handler, which refills
                    // cmbxObjName and already selects its first item.
                    this.cmbxObjFormat.SelectedIndex = 0;
                    this.cmbxObjName.SelectedIndex = 0;
                }
                // Applies the publish-mode rules once, because the publish combo may have no
                // selection yet in new mode. This hides or shows the fixed-period trigger and sets
                // the state of the interval box.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Loads an existing command into the controls. The order matters: the format list must be
        /// filled and the format set before the object name and offsets, because the format change
        /// handler rebuilds the object list and resets its selection. There is no try block here,
        /// so any exception reaches Window_Loaded, which shows it and closes the dialog.
        /// </summary>
        private void ModifyInitShow()
        {
            this.tbxOrdName.Text = ComTopicObj.CmdName;
            // ---------------------------------------------------------
            this.XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
            if (this.XmlProtocolObj.ChildNodes.Count > 1)
            {
                XmlNode nodeProtocol = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode node in nodeProtocol)
                {
                    try
                    {
                        this.cmbxObjFormat.Items.Add(node.Name);
                    }
                    catch { }
                }
                //---------------------------
                this.cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                // Stored object names keep the DB number, e.g. "DB5", but the list shows a single
                // "DB" entry. The number is therefore split off into tbxDBOffset ("5").
                if (ComTopicObj.ShowObjName.Contains("DB"))
                {
                    this.cmbxObjName.SelectedValue = "DB";
                    this.tbxDBOffset.Text = ComTopicObj.ShowObjName.Replace("DB", "");
                }
                else this.cmbxObjName.SelectedValue = ComTopicObj.ShowObjName;
                // An offset such as "12.3" is split at the first dot into the integer box ("12")
                // and the decimal combo ("3"). An offset without a dot goes entirely into the
                // integer box.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    this.tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    this.cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    this.tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }

                // A box offset that does not parse as an integer is ignored, and the number box
                // keeps its previous value.
                try { this.nbxAboxOff.Number = Convert.ToInt64(ComTopicObj.ABoxOffset); } catch { }
                #region Mqtt
                // Single Char commands are stored as Char[n] with a length between the brackets.
                // They therefore do not contain "[]" and fall through to the single branch.
                if (ComTopicObj.MqttType.Contains("[]"))//批量
                {
                    this.cmbxAddMode.SelectedIndex = 1;
                    this.mcmbxMqttType.Items.Clear();
                    // Bit data allows only BOOL[], so the type list is locked to that one entry.
                    if (ComTopicObj.ObjFormat.ToUpper() == "BIT")
                    {
                        this.mcmbxMqttType.Items.Add("BOOL[]");
                        this.mcmbxMqttType.IsEnabled = false;
                        this.mcmbxMqttType.SelectedIndex = 0;
                    }
                    else
                    {
                        this.mcmbxMqttType.Items.Add("INT8U[]");
                        this.mcmbxMqttType.Items.Add("INT8S[]");
                        this.mcmbxMqttType.Items.Add("INT16U[]");
                        this.mcmbxMqttType.Items.Add("INT16S[]");
                        this.mcmbxMqttType.Items.Add("INT32U[]");
                        this.mcmbxMqttType.Items.Add("INT32S[]");
                        this.mcmbxMqttType.Items.Add("INT64S[]");
                        this.mcmbxMqttType.Items.Add("Float[]");
                        this.mcmbxMqttType.Items.Add("Double[]");
                        // Wider formats drop the types narrower than one element: Word removes the
                        // 8-bit types, and DWord also removes the 16-bit types. RefreshMDataType
                        // applies the same filtering, so editing and creating offer the same
                        // lists.
                        if (ComTopicObj.ObjFormat.ToUpper() == "WORD")
                        {
                            this.mcmbxMqttType.Items.Remove("INT8U[]");
                            this.mcmbxMqttType.Items.Remove("INT8S[]");
                        }
                        if (ComTopicObj.ObjFormat.ToUpper() == "DWORD")
                        {
                            this.mcmbxMqttType.Items.Remove("INT8U[]");
                            this.mcmbxMqttType.Items.Remove("INT8S[]");
                            this.mcmbxMqttType.Items.Remove("INT16U[]");
                            this.mcmbxMqttType.Items.Remove("INT16S[]");
                        }
                        // The stored type string is matched against the strings added above, so it
                        // is selected only if it survived the format filter.
                        this.mcmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                    }
                    this.mnbxMqttNum.Text = ComTopicObj.MqttNum;
                    #region Publish_V2.0
                    // Stored publish modes are "Thrift" (index 0) and "Efficient" (index 1). Any
                    // other value leaves the combo as it is.
                    if (ComTopicObj.PublishMode == "Thrift") this.mScmbxPubMode.SelectedIndex = 0;
                    else if (ComTopicObj.PublishMode == "Efficient") this.mScmbxPubMode.SelectedIndex = 1;
                    // In bulk mode only high-performance publishing offers a trigger. FixTime maps
                    // to index 1 and restores the interval, and anything else maps to value
                    // change. In thrift mode the trigger is disabled and cleared.
                    if (this.mScmbxPubMode.SelectedIndex == 1)
                    {
                        mcmbxTrigger.IsEnabled = true;
                        if (ComTopicObj.Triggermode == "FixTime")
                        {
                            this.mcmbxTrigger.SelectedIndex = 1;
                            this.mSnbxPubTime.Text = ComTopicObj.Intervaltime;
                        }
                        else
                        {
                            this.mcmbxTrigger.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        mcmbxTrigger.IsEnabled = false;
                        mcmbxTrigger.SelectedItem = null;
                    }
                    #endregion
                    this.mtbxNote.Text = ComTopicObj.Note;
                    //-------------------------------
                    if (ComTopicObj.IsCache) this.mcmbxIsCache.SelectedIndex = 0;
                    else this.mcmbxIsCache.SelectedIndex = 1;
                }
                #endregion Mqtt--批量
                else
                {
                    // Single-value command: the same format-dependent filtering of types, plus
                    // Char[], which exists only for single values.
                    this.cmbxAddMode.SelectedIndex = 0;
                    this.cmbxMqttType.Items.Clear();
                    if (ComTopicObj.ObjFormat.ToUpper() == "BIT")
                    {
                        this.cmbxMqttType.Items.Add("BOOL");
                        this.cmbxMqttType.SelectedIndex = 0;
                        this.cmbxMqttType.IsEnabled = false;
                    }
                    else
                    {
                        this.cmbxMqttType.Items.Add("INT8U");
                        this.cmbxMqttType.Items.Add("INT8S");
                        this.cmbxMqttType.Items.Add("INT16U");
                        this.cmbxMqttType.Items.Add("INT16S");
                        this.cmbxMqttType.Items.Add("INT32U");
                        this.cmbxMqttType.Items.Add("INT32S");
                        this.cmbxMqttType.Items.Add("INT64S");
                        this.cmbxMqttType.Items.Add("Float");
                        this.cmbxMqttType.Items.Add("Double");
                        this.cmbxMqttType.Items.Add("Char[]");
                        if (ComTopicObj.ObjFormat.ToUpper() == "WORD")
                        {
                            this.cmbxMqttType.Items.Remove("INT8U");
                            this.cmbxMqttType.Items.Remove("INT8S");
                        }
                        if (ComTopicObj.ObjFormat.ToUpper() == "DWORD")
                        {
                            this.cmbxMqttType.Items.Remove("INT8U");
                            this.cmbxMqttType.Items.Remove("INT8S");
                            this.cmbxMqttType.Items.Remove("INT16U");
                            this.cmbxMqttType.Items.Remove("INT16S");
                        }
                        // A stored type like "Char[16]" selects the Char[] entry and puts the
                        // length "16" back into the length box by stripping the brackets.
                        if (ComTopicObj.MqttType.Contains("Char"))
                        {
                            this.cmbxMqttType.SelectedItem = "Char[]";
                            this.nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                        }
                        else this.cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                    }
                    // The three stored trigger names map to indexes 0, 1 and 2, the same order in
                    // which BtnOK_Click writes them.
                    if (ComTopicObj.PublishMode == "Thrift") this.cmbxPubMode.SelectedIndex = 0;
                    else if (ComTopicObj.PublishMode == "Efficient") this.cmbxPubMode.SelectedIndex = 1;
                    if (ComTopicObj.Triggermode == "ValueChange") this.cmbxTrigger.SelectedIndex = 0;
                    else if (ComTopicObj.Triggermode == "Condition") this.cmbxTrigger.SelectedIndex = 1;
                    else if (ComTopicObj.Triggermode == "FixTime") this.cmbxTrigger.SelectedIndex = 2;
                    if (this.cmbxTrigger.SelectedIndex == 1)
                    {
                        this.cmbxValueTrigger.IsEnabled = true;
                        this.nbxMinValue.IsEnabled = true;
                        this.nbxMaxValue.IsEnabled = true;


                        // SizeRelation is stored one-based because BtnOK_Click saves index + 1. A
                        // stored "3" therefore selects index 2, the greater-than entry.
                        this.cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComTopicObj.SizeRelation) - 1;
                        this.nbxMinValue.Number = Convert.ToDouble(ComTopicObj.Minvalue);
                        this.nbxMaxValue.Number = Convert.ToDouble(ComTopicObj.Maxvalue);

                    }
                    else
                    {
                        this.cmbxValueTrigger.IsEnabled = false;
                        this.nbxMinValue.IsEnabled = false;
                        this.nbxMaxValue.IsEnabled = false;
                        this.cmbxValueTrigger.SelectedValue = null;
                        this.nbxMinValue.Text = "";
                        this.nbxMaxValue.Text = "";
                    }
                    // The interval box is live only in high-performance mode with a condition or
                    // fixed-period trigger. Otherwise it is cleared and disabled, which also means
                    // PubTimeCheck skips it.
                    if (this.cmbxPubMode.SelectedIndex == 1)
                    {
                        if (this.cmbxTrigger.SelectedIndex > 0)
                        {
                            this.nbxPubTime.IsEnabled = true;
                            this.nbxPubTime.Number = Convert.ToInt64(ComTopicObj.Intervaltime);
                        }
                        else
                        {
                            this.nbxPubTime.Text = "";
                            this.nbxPubTime.IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.nbxPubTime.Text = "";
                        this.nbxPubTime.IsEnabled = false;
                    }
                    this.tbxNote.Text = ComTopicObj.Note;
                    //-------------------------------
                    if (ComTopicObj.IsCache) this.cmbxIsCache.SelectedIndex = 0;
                    else this.cmbxIsCache.SelectedIndex = 1;
                }
            }
        }
        /// <summary>
        /// Replaces the layout's Chinese captions with English text when the interface language is
        /// not Chinese. The Chinese branch is empty because the layout already carries Chinese
        /// captions.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                this.swbtnAutoallot.TextLeft = "Auto Allot";
                this.swbtnAutoallot.TextRight = "Manually";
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
                //-----------------------Mqtt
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
        /// <summary>
        /// Runs once the controls exist, so the SelectionChanged handlers can act on them. New
        /// commands with MQTT enabled default to high-performance publishing with a value-change
        /// trigger. Any exception closes the dialog after its message is shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // ---------------------------------------------------------
                if (this.IsModify)
                {
                    this.ModifyInitShow();
                }
                else
                {
                    this.NewAddInitShow();
                    if (AboxInfo21.Init.UserMqtt.MqttEnable == true)
                    {
                        this.cmbxPubMode.SelectedIndex = 1;
                        this.mScmbxPubMode.SelectedIndex = 1;
                        this.cmbxTrigger.SelectedIndex = 0;
                    }
                }

                //-----------------------------
                if (LoadParam.Init.IsAutoAllot)
                {
                    // The shared LoadParam setting decides the mode. Automatic allocation sets
                    // status 0 and hides the mapping row; manual entry sets status 2 and shows the
                    // row.
                    swbtnAutoallot.Status = 0;
                    gridAboxObj.Visibility = Visibility.Hidden;
                }
                else
                {
                    swbtnAutoallot.Status = 2;
                    gridAboxObj.Visibility = Visibility.Visible;
                }

                //--------------------------------
                if (AboxInfo21.Init.UserMqtt.MqttEnable == false)
                {
                    // With MQTT disabled, both MQTT panels are locked. Their combos are still set
                    // to high performance with a value-change trigger, so the save writes the same
                    // publish values every time.
                    this.gridAddMultiMqtt.IsEnabled = false;
                    this.gridAddSingleMqtt.IsEnabled = false;
                    this.cmbxPubMode.SelectedIndex = 1;
                    this.mScmbxPubMode.SelectedIndex = 1;
                    this.cmbxTrigger.SelectedIndex = 0;
                }
                // ---------------------------------------------------------
                LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                Close();
            }
        }
        #region Change-------------------------------
        /// <summary>
        /// A disabled text box is greyed out and its text cleared; an enabled one gets a
        /// transparent background and black border again. If the sender is not a TextBox, tbx is
        /// null and the resulting exception message is shown.
        /// </summary>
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
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the MQTT type list of the panel in use from the current format, selects the
        /// first type and reapplies the publish-interval state. Exceptions are swallowed, so a
        /// failure here leaves the panel partly updated without any message.
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                #region add-single
                if (cmbxAddMode.SelectedIndex == 0)
                {
                    //--------------------------// MQTT数据类型刷新
                    cmbxMqttType.Items.Clear();
                    // SelectedValue is null when no format is selected, which throws here and
                    // lands in the empty catch.
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                    {
                        cmbxMqttType.Items.Add("BOOL");
                        this.cmbxMqttType.IsEnabled = false;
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
                    // Selecting index 0 raises cmbxMqttType_SelectionChanged, which enables the
                    // length box only for Char[].
                    this.cmbxMqttType.SelectedIndex = 0;
                    #region 发布模式
                    if (this.cmbxPubMode.SelectedIndex == 1)
                    {
                        if (this.cmbxTrigger.SelectedIndex > 0)
                        {
                            this.nbxPubTime.IsEnabled = true;
                            if (this.nbxPubTime.Text == "")
                            {
                                this.nbxPubTime.Number = 5;
                            }
                        }
                        else
                        {
                            this.nbxPubTime.Text = "";
                            this.nbxPubTime.IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.nbxPubTime.Text = "";
                        this.nbxPubTime.IsEnabled = false;
                    }
                    #endregion
                }
                #endregion
                #region add-mqoo
                // Bulk panel: the same filtering with array types and no Char[] entry.
                if (cmbxAddMode.SelectedIndex == 1)
                {
                    //------------------------------// MQTT数据类型刷新
                    mcmbxMqttType.Items.Clear();
                    if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                    {
                        mcmbxMqttType.Items.Add("BOOL[]");
                        this.mcmbxMqttType.IsEnabled = false;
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
                    this.mcmbxMqttType.SelectedIndex = 0;
                    #region 发布模式
                    // In the bulk panel the fixed-period trigger is index 1. The interval keeps its
                    // text and gets 5 only when the box is empty.
                    if (this.mScmbxPubMode.SelectedIndex == 1)
                    {
                        if (this.mcmbxTrigger.SelectedIndex == 1)
                        {
                            this.mSnbxPubTime.IsEnabled = true;
                            if (this.mSnbxPubTime.Text == "")
                            {
                                this.mSnbxPubTime.Number = 5;
                            }
                            
                        }
                        else
                        {
                            this.mSnbxPubTime.Text = "";
                            this.mSnbxPubTime.IsEnabled = false;
                        }
                    }
                    else
                    {
                        this.mSnbxPubTime.Text = "";
                        this.mSnbxPubTime.IsEnabled = false;
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Clears and refills the object list for the selected format and copies that format's
        /// attributes into OrderPrtol. Missing attributes get defaults: increment "1",
        /// maxDecimalNum "7", maxNumOneCmd "99999", objectNumScale "2". It ends by refreshing the
        /// MQTT types, because they depend on the format.
        /// </summary>
        private void DataObjNameRefresh()
        {
            cmbxObjName.Items.Clear();
            if (this.XmlProtocolObj != null)
            {
                XmlNode nodeProtocol = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode node in nodeProtocol)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == node.Name)
                        {
                            //-----------------------
                            try { OrderPrtol.Increment = node.Attributes["increment"].Value; }
                            catch { OrderPrtol.Increment = "1"; }
                            this.DataFormatIncrement = OrderPrtol.Increment;
                            try { OrderPrtol.MaxDecimalNum = node.Attributes["maxDecimalNum"].Value; }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }
                            try { OrderPrtol.MaxNumOneCmd = node.Attributes["maxNumOneCmd"].Value; }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            // When a format node also has maxnum2, that value replaces the
                            // maxNumOneCmd just read. If maxnum2 is absent, the earlier value
                            // stays.
                            try { OrderPrtol.MaxNumOneCmd = node.Attributes["maxnum2"].Value; }//S7协议组数格式
                            catch { }
                            try { OrderPrtol.ObjectNumScale = node.Attributes["objectNumScale"].Value; }
                            catch { OrderPrtol.ObjectNumScale = "2"; }
                            // All object nodes whose name contains DB collapse into one "DB"
                            // entry. A protocol with DB1 and DB2 nodes therefore shows DB once,
                            // and the block number is typed into tbxDBOffset.
                            foreach (XmlNode itemNode in node)
                            {
                                if (itemNode.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(itemNode.Name);
                                }
                            }
                            // A protocol limit of one object per command rules out bulk adding, so
                            // the mode is forced back to single and locked.
                            if (OrderPrtol.MaxNumOneCmd == "1")
                            {
                                this.cmbxAddMode.IsEnabled = false;
                                this.cmbxAddMode.SelectedIndex = 0;
                            }
                            else
                            {
                                this.cmbxAddMode.IsEnabled = true;
                            }
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, which runs
                // DevStartAddreRefresh for the new format.
                cmbxObjName.SelectedIndex = 0;
            }
            RefreshMDataType();
        }
        /// <summary>
        /// Loads the selected object's settings from the protocol into OrderPrtol, rechecks the
        /// typed start address against them and rebuilds the decimal-part combo. For the DB entry
        /// the lookup uses the node named "DB0", so all DB blocks share that node's settings.
        /// Missing elements fall back to radix "10", start "0", read-only "FALSE", the node's own
        /// name as mapped object, minimum "0" and an empty maximum.
        /// </summary>
        private void DevStartAddreRefresh()
        {
            string slectedName="";
            if(this.cmbxObjName.SelectedItem!=null&&this.cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                slectedName = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;
                cmbxDevOffDeci.Items.Clear();
            if (this.XmlProtocolObj != null)
            {
                XmlNode nodeProtocol = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode node in nodeProtocol)
                {
                    try
                    {
                        // slectedName stays "DB0" for DB; otherwise it is the displayed object
                        // name, which equals the node name. A null selection throws here, and the
                        // empty catch moves on to the next format node.
                        if (slectedName != "DB0" ) slectedName = this.cmbxObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == node.Name)
                        {
                            foreach (XmlNode itemNode in node)
                            {
                                if (itemNode.Name == slectedName)
                                {
                                    // Object-level increment and decimal count are read only when
                                    // the format-level increment is "1". A format with its own
                                    // non-one increment keeps that value for all its objects.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try { OrderPrtol.Increment = itemNode.Attributes["increment"].Value; }
                                        catch { OrderPrtol.Increment = "1"; }
                                        try { OrderPrtol.MaxDecimalNum = itemNode.Attributes["maxDecimalNum"].Value; }
                                        catch { OrderPrtol.MaxDecimalNum = "7"; }
                                    }
                                    try { OrderPrtol.ViewPower = itemNode.SelectSingleNode("ViewPower").InnerXml; }
                                    catch { OrderPrtol.ViewPower = "10"; }
                                    try { OrderPrtol.StartValue = itemNode.SelectSingleNode("StartValue").InnerXml; } 
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try { OrderPrtol.ReadOnly = itemNode.SelectSingleNode("ReadOnly").InnerXml; } 
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    //-----------------------
                                    try { OrderPrtol.MapObjectName = itemNode.SelectSingleNode("MapObject").Attributes["name"].Value; }
                                    catch { OrderPrtol.MapObjectName = itemNode.Name; }
                                    // ValueMax falls back to an empty string, which CheckDevOffInt
                                    // treats as having no range. Objects without a MapObject
                                    // maximum therefore skip the bounds check.
                                    try { OrderPrtol.ValueMin = itemNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml; }
                                    catch { OrderPrtol.ValueMin = "0"; }
                                    try { OrderPrtol.ValueMax = itemNode.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml; } 
                                    catch { OrderPrtol.ValueMax = ""; }
                                    break;
                                }
                            }
                            // Runs right after the limits change, so a start address typed for the
                            // previous object is reset to StartValue when it falls outside the new
                            // range.
                            CheckDevOffInt();
                            if (OrderPrtol.Increment == "0.1")
                            {
                                this.cmbxDevOffDeci.Items.Clear();
                                this.cmbxDevOffDeci.IsEnabled = true;
                                // Offers decimal parts from 0 through MaxDecimalNum inclusive.
                                // With the default "7" that is eight entries, 0 to 7, with 0
                                // preselected.
                                for (int j = Convert.ToInt32(OrderPrtol.MaxDecimalNum), m = 0; m <= j; m++)
                                {
                                    this.cmbxDevOffDeci.Items.Add(m);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                this.cmbxDevOffDeci.Items.Clear();
                                this.cmbxDevOffDeci.IsEnabled = false;
                            }
                            break;
                        }
                    }
                    catch { }
                }
            }


        }
        /// <summary>
        /// Returns whether the typed start address lies within the object's range, and if it does
        /// not, replaces the text with the protocol's StartValue. The range is checked only when
        /// both ValueMin and ValueMax are non-empty; otherwise any address passes. The text is
        /// converted with the object's radix (ViewPower) and then parsed as a long, so text that
        /// cannot be converted throws to the caller.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                long devInt = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= devInt && devInt <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    this.tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else return true;
        }
        /// <summary>
        /// Returns true when the typed text contains a character outside the digits of the object's
        /// radix: 0-7 for "8", 0-9 for "10", hex digits for "16", and 0-9 for any other value. With
        /// radix 8, for example, typing "9" matches [^0-7] and is rejected, while "7" is allowed.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new System.Text.RegularExpressions.Regex("[^0-7]"); break;
                case "10":
                    re = new System.Text.RegularExpressions.Regex("[^0-9]"); break;
                case "16":
                    re = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]"); break;
                default: break;
            }
            return re.IsMatch(strinput);
        }
        /// <summary>
        /// Stores the switch position in the shared LoadParam setting and shows the manual address
        /// row only in manual mode. Window_Loaded reads that setting on the next open, and
        /// BtnOK_Click reads it to choose automatic or manual allocation.
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (swbtnAutoallot.ShowStatue)
            {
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
        /// Rebuilds objects, types and limits for the new format, then sets the box area label. Bit
        /// formats get M and all others D, the same letters the save writes to ABoxObj.
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.DataObjNameRefresh();
                //--------------------------------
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
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.DevStartAddreRefresh();
        }
        /// <summary>
        /// Rechecks the address when the box loses focus; an out-of-range address snaps back to
        /// StartValue.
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
            // Setting Handled to true swallows the keystroke, so typed characters that are invalid
            // for the radix never reach the box.
            e.Handled = CheckDevOffInput(e.Text);
        }
        /// <summary>
        /// Shows the panel for the chosen mode, then repopulates that panel's type list from the
        /// current format.
        /// </summary>
        private void CmbxAddMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbxAddMode.SelectedIndex == 0)
                {
                    this.gridAddSingle.Visibility = Visibility.Visible;
                    this.gridAddMulti.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.gridAddMulti.Visibility = Visibility.Visible;
                    this.gridAddSingle.Visibility = Visibility.Hidden;

                }
            }
            catch { }
            RefreshMDataType();
        }
        /// <summary>
        /// Char[] needs a length, which defaults to 1; every other type clears and disables the
        /// length box. A null selection, as happens during Items.Clear, throws and is ignored.
        /// </summary>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbxMqttType.SelectedItem.ToString() == "Char[]")
                {
                    this.nbxMTypeLen.Number = 1;
                    this.nbxMTypeLen.IsEnabled = true;
                }
                else
                {
                    this.nbxMTypeLen.Text = "";
                    this.nbxMTypeLen.IsEnabled = false;
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Thrift publishing has no fixed-period trigger, so a selected fixed period (index 2) is
        /// moved to condition (index 1) and the option is hidden. The interval box is then enabled
        /// only for high performance with a trigger other than value change, and defaults to 5 when
        /// empty.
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
                if (this.cmbxPubMode.SelectedIndex == 1)
                {
                    if (this.cmbxTrigger.SelectedIndex > 0)
                    {
                        this.nbxPubTime.IsEnabled = true;
                        if (this.nbxPubTime.Text == "")
                        {
                            this.nbxPubTime.Number = 5;
                        }
                    }
                    else
                    {
                        this.nbxPubTime.Text = "";
                        this.nbxPubTime.IsEnabled = false;
                    }
                }
                else
                {
                    this.nbxPubTime.Text = "";
                    this.nbxPubTime.IsEnabled = false;
                }
            }
            catch
            {
            }
        }
        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
        }
        /// <summary>
        /// Keeps the condition fields in step with the trigger. Any trigger but condition clears
        /// and disables the comparison and both bounds. Condition enables them with comparison
        /// index 1 (range) and bounds 0 to 99999999999. The guard skips all this while the type
        /// list has no selection, and the interval rules match CmbxPubModeChangeRefresh.
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!(cmbxMqttType.SelectedIndex < 0))
                {
                    if(cmbxTrigger.SelectedIndex!=1)
                    {
                        this.cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;
                    }
                    else
                    {
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;
                    }
                }
                if (this.cmbxPubMode.SelectedIndex == 1)
                {
                    if (this.cmbxTrigger.SelectedIndex > 0)
                    {
                        this.nbxPubTime.IsEnabled = true;
                        if (this.nbxPubTime.Text == "")
                        {
                            this.nbxPubTime.Number = 5;
                        }
                    }
                    else
                    {
                        this.nbxPubTime.Text = "";
                        this.nbxPubTime.IsEnabled = false;
                    }
                }
                else
                {
                    this.nbxPubTime.Text = "";
                    this.nbxPubTime.IsEnabled = false;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Clamps the publish interval to 65535, the same upper bound PubTimeCheck enforces.
        /// </summary>
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.nbxPubTime.Number > 65535)
                {
                    this.nbxPubTime.Number = 65535;
                }
            }
            catch
            {
            }
        }
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        private void MSnbxObjNum_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// In bulk mode, high performance enables the trigger and starts it at value change. Thrift
        /// disables it and clears the selection, which fires mcmbxTrigger_SelectionChanged and
        /// clears the interval.
        /// </summary>
        private void MScmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.mScmbxPubMode.SelectedIndex == 1)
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
            {
            }
        }
        /// <summary>
        /// Bulk panel trigger: index 1 is fixed period and needs an interval, which defaults to 5.
        /// Value change or no selection clears and disables the interval.
        /// </summary>
        private void mcmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mcmbxTrigger.SelectedIndex == 1)
            {
                this.mSnbxPubTime.IsEnabled = true;
                if (this.mSnbxPubTime.Text == "")
                {
                    this.mSnbxPubTime.Number = 5;
                }
            }
            else
            {
                this.mSnbxPubTime.Text = "";
                this.mSnbxPubTime.IsEnabled = false;
            }
        }
        private void MStbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        //------------Parse
        private void OrdNameCheck()
        {
            // Checks the command name: it must be non-empty, accepted by IsChineseName03, at most
            // 20 bytes as counted by GetByteLength, and unique among the device's monitor topics.
            // When editing, keeping the old name returns early and skips the uniqueness scan,
            // because the topic would match itself. An empty result from GetDelIndexName is
            // reported as a name made only of digits.
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    if (IsModify)
                    {
                        if (tbxOrdName.Text == ComTopicObj.CmdName) return;
                    }
                    string delName = S02DeviceTopic.CommandBatchAdd21.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(delName)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    // Uniqueness is checked only against this device's MonitorTopicGroup, by
                    // exact, case-sensitive string comparison.
                    foreach (var i in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == i.CmdName) throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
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
        /// Reuses CheckDevOffInt, so a failing address is already reset to StartValue when the
        /// error is shown.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }
        /// <summary>
        /// Returns how many device objects of the selected format the command reads: the size of
        /// the MQTT type in format elements, times the count in bulk mode. For example, INT32U on
        /// Word gives 2, INT64S on Byte gives 8, and Float[] with count 10 on Byte gives 40. Single
        /// Char[n] returns n, limited to 1..100. A type and format pair with no rule, such as
        /// INT32U on Bit, reaches the final throw.
        /// </summary>
        private int GetPLCObjNum()
        {
            if (cmbxAddMode.SelectedIndex == 0&& cmbxMqttType.SelectedIndex >-1)//382版本无法转换错误
            {
                string s = cmbxMqttType.SelectedValue.ToString();
                if (s == "BOOL" || s == "INT8U" || s == "INT8S") return 1;
                else if (s == "INT16U" || s == "INT16S")
                {
                    // Any format name containing BYTE counts two objects per 16-bit value; all
                    // other formats count one.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                else if (s == "INT32U" || s == "INT32S" || s == "Float")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                        default: break;
                    }
                }
                else if (s == "INT64S" || s == "Double")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8;
                        case "WORD": return 4;
                        case "DWORD": return 2;
                        default: break;
                    }
                }
                if (s == "Char[]")
                {
                    int charLen = Convert.ToInt32(nbxMTypeLen.Number);
                    if (charLen < 1 || charLen > 100) throw new Exception("Char[]取值长度为1-100，请重新填写！");
                    return charLen;
                }
            }
            if (cmbxAddMode.SelectedIndex == 1 && mcmbxMqttType.SelectedIndex > -1)
            {
                string s = mcmbxMqttType.SelectedValue.ToString();
                // The bulk count is truncated to int, and a count of zero yields zero objects.
                int n = (int)mnbxMqttNum.Number;
                if (s == "BOOL[]" || s == "INT8U[]" || s == "INT8S[]") return n;
                else if (s == "INT16U[]" || s == "INT16S[]")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2 * n;
                    else
                        return n;
                }
                else if (s == "INT32U[]" || s == "INT32S[]" || s == "Float[]")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4 * n ;
                        case "WORD": return 2 * n;
                        case "DWORD": return n;
                        default: break;
                    }
                }
                else if (s == "INT64S[]" || s == "Double[]")
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8 * n;
                        case "WORD": return 4 * n;
                        case "DWORD": return 2 * n;
                        default: break;
                    }
                }
            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// Rejects a command whose object count from GetPLCObjNum exceeds the protocol's
        /// MaxNumOneCmd, which defaults to 99999 and may come from maxnum2. When the DB number box
        /// is shown, its text must also parse as an unsigned 32-bit number; otherwise Convert
        /// throws and OK reports the error.
        /// </summary>
        private void PLCObjNumCheck()
        {
            int num = GetPLCObjNum();
            if (num > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                uint offset = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }
        /// <summary>
        /// Only a single-value command with the condition trigger has bounds to compare, and equal
        /// bounds pass.
        /// </summary>
        private void MinMaxCheck()
        {
            if (cmbxAddMode.SelectedIndex == 0 && cmbxTrigger.SelectedIndex == 1)
            {
                if (nbxMaxValue.Number < nbxMinValue.Number)
                {
                    throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                }
            }
        }
        /// <summary>
        /// Checks the interval of the panel in use, but only when its box is enabled, so a
        /// disabled, empty interval is accepted. The accepted range is 1 to 65535 seconds.
        /// </summary>
        private void PubTimeCheck()
        {
            if (cmbxAddMode.SelectedIndex == 0)
            {
                if (this.nbxPubTime.IsEnabled)
                {
                    if (1 <= this.nbxPubTime.Number && this.nbxPubTime.Number <= 65535) return;
                    else throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
            else if (cmbxAddMode.SelectedIndex == 1)
            {
                if (this.mSnbxPubTime.IsEnabled)
                {
                    if (1 <= this.mSnbxPubTime.Number && this.mSnbxPubTime.Number <= 65535) return;
                    else throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
        }
        /// <summary>
        /// Checks the note of whichever panel is visible: its characters must be accepted by
        /// IsXMLDocStr and it may be at most 20 bytes. A note of exactly "-" is
        /// accepted without further checks.
        /// </summary>
        private void OrderNoteCheck()
        {
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
            if (mtbxNote.IsVisible)
            {
                if (mtbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(mtbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(mtbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }
        /// <summary>
        /// Applies only when the protocol file name contains SIEMENS. Word data must then be
        /// published as a 16-bit type, and DWord data as a 32-bit integer or Float. The test uses
        /// Contains, so the array forms of those types pass too.
        /// </summary>
        private void SiemensCheck()
        {
            if (this.ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqttType = GetMqttObjType();
                if (this.cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!mqttType.Contains("INT16U") && !mqttType.Contains("INT16S"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (this.cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqttType.Contains("INT32U") && !mqttType.Contains("INT32S") && !mqttType.Contains("Float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }
        /// <summary>
        /// Char[] values cannot use the condition trigger, which compares numbers against bounds.
        /// </summary>
        private void CharTypeCheck()
        {
            if (this.cmbxAddMode.SelectedIndex == 0 && cmbxMqttType.Text.Contains("Char"))
            {
                if (cmbxTrigger.SelectedIndex == 1) throw new Exception("当数据类型为Char[]时，不支持满足条件的触发方式");
            }
        }
        /// <summary>
        /// Turns the typed start address into the device offset that is saved. The text is
        /// converted with the object's radix and then shifted into the device range. For example,
        /// if the converted address is 5, StartValue converts to 1 and ValueMin is 100, the result
        /// is 5 − 1 + 100 = 104. With StartValue "0" the result is address + ValueMin, and for
        /// half-step objects the decimal part is appended: 12 with decimal 3 gives "12.3".
        /// </summary>
        private string ParseOffAddr()
        {
            //Behind540 OffsetStart 起始偏移+服务端偏移，默认值为0
            string offStr = tbxDevOffInt.Text;
            string offStrData = PrtolNode.SysConvert(offStr, OrderPrtol.ViewPower);
            if (OrderPrtol.StartValue != "0")
            {
                string offsetStart = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long offInt = Convert.ToInt64(offStrData) - Convert.ToInt64(offsetStart);
                return (offInt + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            //NotBehind540 OffsetStart 起始偏移+服务端偏移，默认值为0
            else
            {
                string Offset = (Convert.ToInt64(offStrData) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1") return Offset + "." + cmbxDevOffDeci.Text;
                else return Offset;
            }
        }
        /// <summary>
        /// Single commands always count 1; bulk commands pass the raw text of the count box. The
        /// allocation helpers combine this value with the type to size the new box range.
        /// </summary>
        private string GetMqttCount()
        {
            if (this.cmbxAddMode.SelectedIndex == 0)
            {
                return "1";
            }
            else
            {
                return this.mnbxMqttNum.Text;
            }
        }
        /// <summary>
        /// Builds the stored MQTT type. Single Char[] becomes Char[n] using the length box value
        /// (e.g. Char[16]), other types are stored as listed, and a missing selection throws.
        /// </summary>
        private string GetMqttObjType()
        {
            if (this.cmbxAddMode.SelectedIndex == 0&& cmbxMqttType.SelectedIndex>-1)
            {
                string mqttType = this.cmbxMqttType.SelectedValue.ToString();
                if (mqttType.Contains("Char"))
                    return "Char[" + this.nbxMTypeLen.Number.ToString() + "]";
                else return mqttType;
            }
            else if (this.cmbxAddMode.SelectedIndex == 1 && mcmbxMqttType.SelectedIndex > -1)
                return this.mcmbxMqttType.SelectedValue.ToString();
            else throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }
        /// <summary>
        /// Picks a free box offset automatically, using the M area for bit formats and the D area
        /// otherwise. Offsets below 10 are never handed out: the first command, or any area whose
        /// highest end address is 9 or less, gets 10. Otherwise the new range starts right after
        /// the highest end address in that area, so a highest D end of 57 gives 58. If that would
        /// pass LoadParam.Init.ABoxMaxAddr, the existing ranges are sorted and the first large
        /// enough gap is taken; if there is none, it throws.
        /// </summary>
        private string AboxObjOffParse()//自动分配
        {
            #region-------------------
            try
            {


                #region-----------------
                // New command: every topic returned by GetTotalMonitorTopic counts toward the
                // occupied ranges.
                if (!IsModify)
                {
                    List<ComTopic> totalTopics = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                    if (totalTopics.Count > 0)
                    {
                        int offsetEnd = 0;
                        if (this.cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > offsetEnd)
                                {
                                    offsetEnd = item.ABoxEndAdder;
                                }
                            }
                            // Nothing at 10 or above in the M area yet, so the area starts at 10.
                            if (offsetEnd <= 9) return "10";
                            //--------------------------// 判断溢出分配地址
                            ComTopic newTopic = new ComTopic();
                            // A probe topic built from the current selection supplies ABoxEndAdder
                            // and NumABox, so the range end reflects the type and count just
                            // chosen.
                            newTopic.ABoxObj = "M";
                            newTopic.ObjFormat = "Bit";
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = (offsetEnd + 1).ToString();
                            if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                // A fixed entry at offset 9 holding one BOOL sits before every
                                // real range, so the gap search also considers the space starting
                                // at 10.
                                List<ComTopic> sortTopics = new List<ComTopic>();
                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "M";
                                tmpTopic.ObjFormat = "Bit";
                                tmpTopic.ABoxOffset = "9";
                                tmpTopic.MqttType = "BOOL";
                                tmpTopic.MqttNum = "1";
                                sortTopics.Add(tmpTopic);
                                foreach (ComTopic item in totalTopics)
                                {
                                    if (item.ABoxObj == "M")
                                    {
                                        ComTopic tmpItem = new ComTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.ObjFormat = item.ObjFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.MqttType = item.MqttType;
                                        tmpItem.MqttNum = item.MqttNum;
                                        sortTopics.Add(tmpItem);
                                    }
                                }
                                // Sort uses ComTopic's own ordering. The loop then compares each
                                // entry's end with the next entry's start and takes the first gap
                                // larger than the new topic's NumABox. For example, an end at 20
                                // followed by a start at 40 leaves a gap of 20, so a topic needing
                                // 5 gets offset 21.
                                sortTopics.Sort();
                                for (int i = 0; i < sortTopics.Count - 1; i++)
                                {
                                    int addrInterval = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                    if (addrInterval > newTopic.NumABox)
                                    {
                                        return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            // No overflow, so the range right after the current highest end is
                            // used.
                            return (offsetEnd + 1).ToString();
                        }
                        else
                        {
                            // Same procedure for the D area, with a Word INT16U entry at offset 9
                            // leading the sorted list.
                            foreach (ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > offsetEnd)
                                {
                                    offsetEnd = item.ABoxEndAdder;
                                }
                            }
                            if (offsetEnd <= 9) return "10";
                            //--------------------------// 判断溢出分配地址
                            ComTopic newTopic = new ComTopic();
                            newTopic.ABoxObj = "D";
                            newTopic.ObjFormat = this.cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = (offsetEnd + 1).ToString();
                            if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> sortTopics = new List<ComTopic>();
                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "D";
                                tmpTopic.ObjFormat = "Word";
                                tmpTopic.ABoxOffset = "9";
                                tmpTopic.MqttType = "INT16U";
                                tmpTopic.MqttNum = "1";
                                sortTopics.Add(tmpTopic);
                                foreach (ComTopic item in totalTopics)
                                {
                                    if (item.ABoxObj == "D")
                                    {
                                        ComTopic tmpItem = new ComTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.ObjFormat = item.ObjFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.MqttType = item.MqttType;
                                        tmpItem.MqttNum = item.MqttNum;
                                        sortTopics.Add(tmpItem);
                                    }
                                }
                                sortTopics.Sort();
                                for (int i = 0; i < sortTopics.Count - 1; i++)
                                {
                                    int addrInterval = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                    if (addrInterval > newTopic.NumABox)
                                    {
                                        return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (offsetEnd + 1).ToString();
                        }
                    }
                    // No topics exist at all, so the first command starts at 10.
                    return "10";
                }
                else
                {
                    // Editing: if the new type, count and format need no more box space than
                    // before and the format is unchanged, the command keeps its current offset.
                    // Re-saving without widening the range therefore never moves it.
                    ComTopic newTopic = new ComTopic();
                    newTopic.ObjFormat = this.cmbxObjFormat.Text;
                    newTopic.MqttType = GetMqttObjType();
                    newTopic.MqttNum = GetMqttCount();
                    if (newTopic.NumABox <= ComTopicObj.NumABox && newTopic.ObjFormat == ComTopicObj.ObjFormat) { return ComTopicObj.ABoxOffset; }
                    //---------------------
                    List<ComTopic> totalTopics = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                    // Otherwise the highest end is searched among the other topics. While the
                    // command stays in its area, topics sharing its end address are skipped, so its
                    // old range does not push the new one further out.
                    if (totalTopics.Count > 1)
                    {
                        int offsetEnd = 0;
                        if (this.cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "M" && item.ABoxEndAdder > offsetEnd && item != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        offsetEnd = item.ABoxEndAdder;
                                    }
                                }
                            }
                            if (offsetEnd <= 9) return "10";
                            //--------------------------// 判断溢出分配地址
                            newTopic.ABoxObj = "M";
                            newTopic.ObjFormat = "Bit";
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = (offsetEnd + 1).ToString();
                            // Overflow is handled as for a new command, with the edited topic left
                            // out of the gap list.
                            if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> sortTopics = new List<ComTopic>();
                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "M";
                                tmpTopic.ObjFormat = "Bit";
                                tmpTopic.ABoxOffset = "9";
                                tmpTopic.MqttType = "BOOL";
                                tmpTopic.MqttNum = "1";
                                sortTopics.Add(tmpTopic);
                                foreach (ComTopic item in totalTopics)
                                {
                                    if (item.ABoxObj == "M" && item != ComTopicObj)
                                    {
                                        ComTopic tmpItem = new ComTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.ObjFormat = item.ObjFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.MqttType = item.MqttType;
                                        tmpItem.MqttNum = item.MqttNum;
                                        sortTopics.Add(tmpItem);
                                    }
                                }
                                sortTopics.Sort();
                                for (int i = 0; i < sortTopics.Count - 1; i++)
                                {
                                    int addrInterval = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                    if (addrInterval > newTopic.NumABox)
                                    {
                                        return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (offsetEnd + 1).ToString();
                        }
                        else
                        {
                            foreach (ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "D" && item.ABoxEndAdder > offsetEnd)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || item.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        offsetEnd = item.ABoxEndAdder;
                                    }
                                }
                            }
                            if (offsetEnd <= 9) return "10";
                            //--------------------------// 判断溢出分配地址
                            newTopic.ABoxObj = "D";
                            newTopic.ObjFormat = this.cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = (offsetEnd + 1).ToString();
                            if (newTopic.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                            {
                                List<ComTopic> sortTopics = new List<ComTopic>();
                                ComTopic tmpTopic = new ComTopic();
                                tmpTopic.ABoxObj = "D";
                                tmpTopic.ObjFormat = "Word";
                                tmpTopic.ABoxOffset = "9";
                                tmpTopic.MqttType = "INT16U";
                                tmpTopic.MqttNum = "1";
                                sortTopics.Add(tmpTopic);
                                foreach (ComTopic item in totalTopics)
                                {
                                    if (item.ABoxObj == "D"&& item != ComTopicObj)
                                    {
                                        ComTopic tmpItem = new ComTopic();
                                        tmpItem.ABoxObj = item.ABoxObj;
                                        tmpItem.ObjFormat = item.ObjFormat;
                                        tmpItem.ABoxOffset = item.ABoxOffset;
                                        tmpItem.MqttType = item.MqttType;
                                        tmpItem.MqttNum = item.MqttNum;
                                        sortTopics.Add(tmpItem);
                                    }
                                }
                                sortTopics.Sort();
                                for (int i = 0; i < sortTopics.Count - 1; i++)
                                {
                                    int addrInterval = sortTopics[i + 1].ABoxStartAdder - sortTopics[i].ABoxEndAdder;
                                    if (addrInterval > newTopic.NumABox)
                                    {
                                        return (sortTopics[i].ABoxEndAdder + 1).ToString();
                                    }
                                }
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            return (offsetEnd + 1).ToString();
                        }
                    }
                    // Too few topics to search, so the range starts at 10.
                    return "10";
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
            #endregion
        }
        /// <summary>
        /// Checks a hand-entered box offset. It must lie between 0 and 99999. The range it would
        /// occupy, computed by a probe topic from the current format, type and count, must not
        /// touch any existing range in the same area (M for bit formats, D otherwise). The offset
        /// is returned unchanged as a string.
        /// </summary>
        private string AboxObjOffParse(long objaddr)//手动分配
        {
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            #region   // 验证地址是否被使用
            try
            {
                List<ComTopic> totalTopics = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (!IsModify)
                {
                    if (totalTopics.Count > 0)
                    {
                        if (this.cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            //--------针对还没有存入通信模块数据的保存----------//                         
                            ComTopic newTopic = new ComTopic();
                            newTopic.ObjFormat = this.cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = objaddr.ToString();
                            //----------------------
                            foreach(ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    // Together the four tests catch any overlap, including shared
                                    // endpoints: the new start inside an old range, the new end
                                    // inside it, or an old range starting or ending inside the new
                                    // one. For example, an old range 100-109 rejects a new range
                                    // 105-112 at the first test and 95-100 at the second.
                                    if (item.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            //--------针对还没有存入通信模块数据的保存----------//                         
                            ComTopic newTopic = new ComTopic();
                            newTopic.ObjFormat = this.cmbxObjFormat.Text;
                            newTopic.MqttType = GetMqttObjType();
                            newTopic.MqttNum = GetMqttCount();
                            newTopic.ABoxOffset = objaddr.ToString();
                            //----------------------
                            foreach (ComTopic item in totalTopics)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (item.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    if (newTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                    }
                    // With no existing topics at all, any offset in range is accepted.
                    return objaddr.ToString();
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic newTopic = new ComTopic();
                        newTopic.ObjFormat = this.cmbxObjFormat.Text;
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = GetMqttCount();
                        newTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic item in totalTopics)
                        {
                            //自己的排除掉
                            if (item.ABoxObj == "M" && ComTopicObj != item)
                            {
                                // Editing: the edited command itself is skipped, so it does not
                                // collide with its own old range.
                                if (item.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }  
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic newTopic = new ComTopic();
                        newTopic.ObjFormat = this.cmbxObjFormat.Text;
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = GetMqttCount();
                        newTopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic item in totalTopics)
                        {
                            if (item.ABoxObj == "D"&& ComTopicObj != item)
                            {
                                if (item.ABoxStartAdder <= newTopic.ABoxStartAdder && newTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (item.ABoxStartAdder <= newTopic.ABoxEndAdder && newTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= newTopic.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                if (newTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= newTopic.ABoxEndAdder)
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
            #endregion
        }
        /// <summary>
        /// Device object name saved with the command. DB objects become "DB" plus the typed block
        /// number (e.g. "DB5"); others use the MapObject name from the protocol, or the node name
        /// when none is given.
        /// </summary>
        private string GetPlcObjName()
        {
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }
        /// <summary>
        /// Builds the "object-address" display text saved as ShowObj: "DB5-12.3" when a decimal
        /// part is enabled, or "DB5-1A" with the address uppercased otherwise.
        /// </summary>
        private string GetShowObjName()
        {
            string showOffset;
            if (cmbxObjName.Text.Contains("DB"))  showOffset= "DB" + tbxDBOffset.Text;
            else showOffset= cmbxObjName.Text;
            if (cmbxDevOffDeci.IsEnabled) return showOffset + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return showOffset + "-" + tbxDevOffInt.Text.ToUpper();
        }
        #endregion Change-----------------------
        #region-----------------Btn-Event----------------------------
        /// <summary>
        /// Closes the dialog; any exception from Close is shown instead of propagating.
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
            CloseCmdSetWin();
        }
        /// <summary>
        /// Runs every check first and stops at the first failure with a message, leaving the dialog
        /// open; only then are the values written. The name, address, count and field checks run
        /// before the offset parsing, and the box offset is resolved last, so allocation sees the
        /// final type and count.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string devOffset;
            string abObjOffset;
            #region Check
            try
            {
                OrdNameCheck();
                StartAddreCheck();
                PLCObjNumCheck();
                MinMaxCheck();
                PubTimeCheck();
                OrderNoteCheck();
                SiemensCheck();//预留检查
                CharTypeCheck();
                devOffset = ParseOffAddr();
                // Automatic mode ignores the number in nbxAboxOff; manual mode checks that number
                // for range and overlap.
                if (LoadParam.Init.IsAutoAllot) abObjOffset = AboxObjOffParse();
                else abObjOffset = AboxObjOffParse(nbxAboxOff.Number);
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message); return;
            }
            #endregion
            #region Save
            try
            {
                if (!IsModify)
                {
                    ComTopic newTopic = new ComTopic();
                    // New command: the ID comes from CreateNewTopicCmdId, access is RO or RW from
                    // the protocol's ReadOnly flag, and the device and box addresses are the ones
                    // resolved above.
                    newTopic.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                    newTopic.CmdName = this.tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") newTopic.CmdType = "RO";
                    else newTopic.CmdType = "RW";
                    newTopic.ObjFormat = this.cmbxObjFormat.Text.ToString();
                    newTopic.ObjName = GetPlcObjName();
                    newTopic.ObjOffset = devOffset;
                    newTopic.ShowObj = GetShowObjName();
                    if (newTopic.ObjFormat.ToUpper().Contains("BIT")) newTopic.ABoxObj = "M";
                    else newTopic.ABoxObj = "D";
                    newTopic.ABoxOffset = abObjOffset;
                    if (this.cmbxAddMode.SelectedIndex == 0)
                    {
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = "1";
                        if (this.cmbxPubMode.SelectedIndex == 0) newTopic.PublishMode = "Thrift";
                        else if (this.cmbxPubMode.SelectedIndex == 1) newTopic.PublishMode = "Efficient";
                        if (this.cmbxTrigger.SelectedIndex == 0) newTopic.Triggermode = "ValueChange";
                        else if (this.cmbxTrigger.SelectedIndex == 1) newTopic.Triggermode = "Condition";
                        else if (this.cmbxTrigger.SelectedIndex == 2) newTopic.Triggermode = "FixTime";
                        newTopic.Intervaltime = this.nbxPubTime.Text;
                        newTopic.Maxvalue = this.nbxMaxValue.Text;
                        newTopic.Minvalue = this.nbxMinValue.Text;
                        // Stored one-based, so the first comparison entry is written as "1". With
                        // the combo cleared (index −1) this writes "0".
                        newTopic.SizeRelation = (this.cmbxValueTrigger.SelectedIndex + 1).ToString();
                        newTopic.Note = this.tbxNote.Text;
                        if (this.cmbxIsCache.SelectedIndex == 0) newTopic.IsCache = true;
                        else newTopic.IsCache = false;
                        //----------------------------------
                        newTopic.ALiID = "";
                    }
                    if (this.cmbxAddMode.SelectedIndex == 1)
                    {
                        newTopic.MqttType = GetMqttObjType();
                        newTopic.MqttNum = this.mnbxMqttNum.Number.ToString();
                        if (this.mScmbxPubMode.SelectedIndex == 0) newTopic.PublishMode = "Thrift";
                        else if (this.mScmbxPubMode.SelectedIndex == 1) newTopic.PublishMode = "Efficient";
                        if (this.mcmbxTrigger.SelectedIndex == 0) newTopic.Triggermode = "ValueChange";
                        else if (this.mcmbxTrigger.SelectedIndex == 1) newTopic.Triggermode = "FixTime";
                        newTopic.Intervaltime = this.mSnbxPubTime.Text;
                        // Bulk commands have no condition trigger, so the bounds and comparison
                        // fields get the fixed strings shown.
                        newTopic.Maxvalue = "0";
                        newTopic.Minvalue = "9";
                        newTopic.SizeRelation = "1";
                        newTopic.Note = this.mtbxNote.Text;
                        if (this.mcmbxIsCache.SelectedIndex == 0) newTopic.IsCache = true;
                        else newTopic.IsCache = false;
                        //----------------------------------
                        newTopic.ALiID = "";
                    }
                    // The new topic reaches the device only through MonitTopicAdd; until this call
                    // nothing outside the dialog has changed.
                    this.ComDevObj.MonitTopicAdd(newTopic);
                }
                else
                {
                    //------------针对还没有存入通信模块数据的保存--------------//
                    this.ComTopicObj.ABoxOffset = abObjOffset;
                    // Editing writes straight into the topic object passed in, so the caller sees
                    // the changes once OK succeeds. Unlike a new command, the topic keeps its
                    // existing ID.
                    this.ComTopicObj.CmdName = this.tbxOrdName.Text;
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                    else ComTopicObj.CmdType = "RW";
                    this.ComTopicObj.ObjFormat = this.cmbxObjFormat.Text.ToString();
                    this.ComTopicObj.ObjName = GetPlcObjName();
                    this.ComTopicObj.ObjOffset = devOffset;
                    this.ComTopicObj.ShowObj = GetShowObjName();
                    if (this.ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) this.ComTopicObj.ABoxObj = "M";
                    else this.ComTopicObj.ABoxObj = "D";
                    // Only the fields of the chosen mode are rewritten. The single-mode branch
                    // leaves the existing ALiID as it was.
                    if (this.cmbxAddMode.SelectedIndex == 0)
                    {
                        this.ComTopicObj.MqttType = GetMqttObjType();
                        this.ComTopicObj.MqttNum = "1";
                        if (this.cmbxPubMode.SelectedIndex == 0) this.ComTopicObj.PublishMode = "Thrift";
                        else if (this.cmbxPubMode.SelectedIndex == 1) this.ComTopicObj.PublishMode = "Efficient";
                        if (this.cmbxTrigger.SelectedIndex == 0) this.ComTopicObj.Triggermode = "ValueChange";
                        else if (this.cmbxTrigger.SelectedIndex == 1) this.ComTopicObj.Triggermode = "Condition";
                        else if (this.cmbxTrigger.SelectedIndex == 2) this.ComTopicObj.Triggermode = "FixTime";
                        this.ComTopicObj.Intervaltime = this.nbxPubTime.Text;
                        this.ComTopicObj.Maxvalue = this.nbxMaxValue.Text;
                        this.ComTopicObj.Minvalue = this.nbxMinValue.Text;
                        this.ComTopicObj.SizeRelation = (this.cmbxValueTrigger.SelectedIndex + 1).ToString();
                        this.ComTopicObj.Note = this.tbxNote.Text;
                        if (this.cmbxIsCache.SelectedIndex == 0) this.ComTopicObj.IsCache = true;
                        else this.ComTopicObj.IsCache = false;
                    }
                    if (this.cmbxAddMode.SelectedIndex == 1)
                    {
                        this.ComTopicObj.MqttType = GetMqttObjType();
                        this.ComTopicObj.MqttNum = this.mnbxMqttNum.Number.ToString();
                        if (this.mScmbxPubMode.SelectedIndex == 0) this.ComTopicObj.PublishMode = "Thrift";
                        else if (this.mScmbxPubMode.SelectedIndex == 1) this.ComTopicObj.PublishMode = "Efficient";
                        if (this.mcmbxTrigger.SelectedIndex == 0) this.ComTopicObj.Triggermode = "ValueChange";
                        else if (this.mcmbxTrigger.SelectedIndex == 1) this.ComTopicObj.Triggermode = "FixTime";
                        this.ComTopicObj.Intervaltime = this.mSnbxPubTime.Text;
                        this.ComTopicObj.Maxvalue = "0";
                        this.ComTopicObj.Minvalue = "9";
                        this.ComTopicObj.SizeRelation = "1";
                        this.ComTopicObj.Note = this.mtbxNote.Text;
                        if (this.mcmbxIsCache.SelectedIndex == 0) this.ComTopicObj.IsCache = true;
                        else this.ComTopicObj.IsCache = false;
                    }
                }
                // The dialog closes only after a successful save. A save error shows a message and
                // keeps the dialog open.
                CloseCmdSetWin();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
            #endregion
        }
        #endregion----------------Btn-Event----------------------------
    }
}
