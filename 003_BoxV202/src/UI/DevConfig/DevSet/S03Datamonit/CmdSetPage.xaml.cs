/*
 * Edits one MQTT communication command (an MTopic) for a device: the constructor receives the
 * topic, and each time the page becomes visible it either fills empty fields for a new command or
 * restores an existing one. Loading reads the device's protocol XML; choosing a data format
 * cascades into DataObjNameRefresh and RefreshMDataType, and choosing a data object runs
 * DevStartAddreRefresh. These fill the shared OrderPrtol with increments, number base, start value
 * and mapped range. OK runs the checks in a fixed order, converts the device address and counts,
 * and picks an ABox address automatically or checks a manual one. It then appends a new topic to
 * MqttDoc.Init.TopicList or writes over ComDevObj, refreshes the list page and closes the host
 * window.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// CmdSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class CmdSetPage : Page
    {
        /// <summary>
        /// Add-mode constructor. IsModify stays false, so showing the page runs NewAddInitShow, and
        /// on OK a fresh MTopic is built that copies only the device-level fields (name, protocol,
        /// station, network and serial settings) from this template.
        /// </summary>
        public CmdSetPage(Business.ConfigDoc.DevConfig.MTopic mTopic)
        {
            InitializeComponent();
            // Replaces the empty MTopic made by the field initializer; everything later reads the
            // protocol file name and device name from this object.
            ComDevObj = mTopic;
        }
        /// <summary>
        /// Edit-mode constructor. The value of IsChange is never read: calling this overload at all
        /// sets IsModify, and OK then writes the edited values straight onto mTopic instead of
        /// adding a new entry.
        /// </summary>
        public CmdSetPage(Business.ConfigDoc.DevConfig.MTopic mTopic, Boolean IsChange)
        {
            InitializeComponent();
            IsModify = true;
            ComDevObj = mTopic;
        }

        #region =======  变量定义  =======

        /// <summary>
        /// 设备对象
        /// </summary>
        Business.ConfigDoc.DevConfig.MTopic ComDevObj = new Business.ConfigDoc.DevConfig.MTopic();

        /// <summary>
        /// 协议文档
        /// </summary>
        System.Xml.XmlDocument XmlProtocolObj = new System.Xml.XmlDocument();

        /// <summary>
        /// 数据节点
        /// </summary>
        System.Xml.XmlNode DataObjNameNode;

        /// <summary>
        /// 修改标识
        /// </summary>
        Boolean IsModify = false;

        /// <summary>
        /// These label strings are display text and lookup keys at once: GetMqttObjType, GetObjNum,
        /// ObjNumCheck and ReturnMqttNum compare the selected combo item to these fields by string
        /// equality, so the lists must always be filled from these same fields.
        /// </summary>
        string cmbxItm1Byte = MLanguage.Switch("byte（单字节无符号数）", "byte（Unsigned number）");
        string cmbxItm2Short = MLanguage.Switch("short（单字十进制数）", "short（Decimal number）");
        string cmbxItm3UShort = MLanguage.Switch("ushort（单字无符号数）", "ushort（）");
        /// <summary>
        /// The string type is only ever added to the bulk list (mcmbxMDataType); the single list
        /// skips it, which is why single type codes 0 to 7 have no string entry.
        /// </summary>
        string cmbxItm4String = MLanguage.Switch("string（单字字符串）", "string");
        string cmbxItm5Long = MLanguage.Switch("long（双字十进制数）", "long（Decimal number）");
        string cmbxItm6ULong = MLanguage.Switch("ulong（双字无符号数）", "ulong（Unsigned number）");
        string cmbxItm7Longlong = MLanguage.Switch("longlong（四字十进制数）", "longlong（Decimal number）");
        string cmbxItm8Float = MLanguage.Switch("float（双字浮点数）", "float（Double-word）");
        string cmbxItm9Double = MLanguage.Switch("double（四字双精度数）", "double（Quadword）");

        /// <summary>
        /// 协议节点参数
        /// </summary>
        Business.ConfigDoc.PrtolNode OrderPrtol = new Business.ConfigDoc.PrtolNode();

        /// <summary>
        /// 线圈偏移增量
        /// </summary>
        string DataFormatIncrement = "";
        #endregion

        #region ======= 一级功能 =======
        /// <summary>
        /// 新增初始化显示
        /// </summary>
        void NewAddInitShow()
        {
            // Any failure while loading the protocol or filling the lists is reported through
            // MsgHint and leaves the page with whatever had been filled before the failure.
            try
            {
                // Replaces the empty document from the field initializer with the protocol
                // document for this device's protocol file.
                XmlProtocolObj = Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // Lists are filled only when the document has more than one child node at document
                // level; otherwise the format and object lists stay empty, though the publish-mode
                // refresh below still runs.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    // Each child element under /Info/DataFormat names one data format (its element
                    // name is what the combo shows and what DataObjNameRefresh later matches
                    // against).
                    System.Xml.XmlNode ProtocolNode = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (System.Xml.XmlNode node in ProtocolNode)
                    {
                        try
                        {
                            cmbxDataFormat.Items.Add(node.Name);
                        }
                        catch { }
                    }
                    // Selecting the first format raises CmbxDataFormat_SelectionChanged, which
                    // fills the data object list, loads the format's attributes into OrderPrtol
                    // and rebuilds the MQTT type lists.
                    cmbxDataFormat.SelectedIndex = 0;
                    // DataObjNameRefresh has already selected the first object, which ran
                    // DevStartAddreRefresh; this line leaves that choice in place.
                    cmbxDataObjName.SelectedIndex = 0;
                }
                // Brings the trigger list and the interval box in line with the current publish
                // mode before Page_IsVisibleChanged applies its MQTT defaults.
                CmbxPubModeChangeRefresh();
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }

        }
        /// <summary>
        /// 修改初始化显示
        /// </summary>
        void ModifyInitShow()
        {
            // Restores an existing command. No try surrounds this method, so a conversion below
            // that fails (for example a PublishMode that is not a number) leaves it with an
            // exception.
            tbxOrdName.Text = ComDevObj.ObjectName;
            // Loads the same protocol document the command was created from, so the format and
            // object lists match those stored in the topic.
            XmlProtocolObj = Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);//设备协议文档
            if (XmlProtocolObj.ChildNodes.Count > 1)
            {
                System.Xml.XmlNode ProtocolNode = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (System.Xml.XmlNode node in ProtocolNode)
                {
                    try
                    {
                        cmbxDataFormat.Items.Add(node.Name);
                    }
                    catch { }
                }

                // The format is restored before the object name and offsets because a format
                // change rebuilds the object list, and a new object selection runs
                // DevStartAddreRefresh, which may reset the start address box to the object's
                // StartValue.
                cmbxDataFormat.Text = ComDevObj.DataFormat;//类型
                cmbxDataObjName.SelectedValue = ComDevObj.ShowObjName;//对象名

                // A stored offset such as "12.3" is split at the first dot into "12" for the
                // integer box and "3" for the decimal combo; without a dot the whole text goes
                // into the integer box.
                if (ComDevObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum.Substring(0, ComDevObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComDevObj.ShowOffsetNum.Substring(ComDevObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComDevObj.ShowOffsetNum;
                }
                try
                {
                    // If the stored ABox offset is not a valid number the exception is swallowed
                    // and the manual ABox box keeps its previous value.
                    nbxAboxOff.Number = Convert.ToInt64(ComDevObj.ABoxOffset);
                }
                catch { }
                // Type codes above 7 are the bulk codes 8 to 16 written by GetMqttObjType; codes 0
                // to 7 are single-value types, handled in the else branch.
                if (ComDevObj.ObjectTypeInt > 7)
                {
                    #region === 批量MQTT
                    // The bulk type list is rebuilt for the stored format: BIT allows only byte
                    // and locks the box, WORD drops byte, and DWORD drops byte, short, ushort and
                    // string, leaving long, ulong, longlong, float and double.
                    mcmbxMDataType.Items.Clear();
                    if (ComDevObj.DataFormat.ToUpper() == "BIT")
                    {
                        mcmbxMDataType.Items.Add(cmbxItm1Byte);
                        mcmbxMDataType.IsEnabled = false;
                    }
                    else
                    {
                        mcmbxMDataType.Items.Add(cmbxItm1Byte);
                        mcmbxMDataType.Items.Add(cmbxItm2Short);
                        mcmbxMDataType.Items.Add(cmbxItm3UShort);
                        mcmbxMDataType.Items.Add(cmbxItm4String);
                        mcmbxMDataType.Items.Add(cmbxItm5Long);
                        mcmbxMDataType.Items.Add(cmbxItm6ULong);
                        mcmbxMDataType.Items.Add(cmbxItm7Longlong);
                        mcmbxMDataType.Items.Add(cmbxItm8Float);
                        mcmbxMDataType.Items.Add(cmbxItm9Double);
                        if (ComDevObj.DataFormat.ToUpper() == "WORD")
                        {
                            mcmbxMDataType.Items.Remove(cmbxItm1Byte);
                        }
                        if (ComDevObj.DataFormat.ToUpper() == "DWORD")
                        {
                            mcmbxMDataType.Items.Remove(cmbxItm1Byte);
                            mcmbxMDataType.Items.Remove(cmbxItm2Short);
                            mcmbxMDataType.Items.Remove(cmbxItm3UShort);
                            mcmbxMDataType.Items.Remove(cmbxItm4String);
                        }
                    }
                    // Switching to bulk mode raises CmbxAddMode_SelectionChanged, which shows the
                    // bulk grid and runs RefreshMDataType; that rebuilds mcmbxMDataType and
                    // selects its first item, so the stored type must be restored after this line,
                    // as the switch below does.
                    cmbxAddMode.SelectedIndex = 1;
                    // Maps the stored bulk code back to its label, in the same order
                    // GetMqttObjType uses; a code outside 8 to 16 leaves the current selection as
                    // it is.
                    switch (ComDevObj.ObjectTypeInt)
                    {
                        case 8:
                            mcmbxMDataType.SelectedItem = cmbxItm1Byte;
                            break;
                        case 9:
                            mcmbxMDataType.SelectedItem = cmbxItm2Short;
                            break;
                        case 10:
                            mcmbxMDataType.SelectedItem = cmbxItm3UShort;
                            break;
                        case 11:
                            mcmbxMDataType.SelectedItem = cmbxItm4String;
                            break;
                        case 12:
                            mcmbxMDataType.SelectedItem = cmbxItm5Long;
                            break;
                        case 13:
                            mcmbxMDataType.SelectedItem = cmbxItm6ULong;
                            break;
                        case 14:
                            mcmbxMDataType.SelectedItem = cmbxItm7Longlong;
                            break;
                        case 15:
                            mcmbxMDataType.SelectedItem = cmbxItm8Float;
                            break;
                        case 16:
                            mcmbxMDataType.SelectedItem = cmbxItm9Double;
                            break;

                        default:
                            break;
                    }
                    // Converts the stored device object count back into a number of MQTT values
                    // for the type just selected; for example Num "20" with a long type on a WORD
                    // format gives 20 / 2 = 10.
                    mSnbxObjNum.Number = ReturnMqttNum(ComDevObj.Num);
                    // PublishMode is stored one-based ("1" or "2"). Changing this selection runs
                    // MScmbxPubMode_SelectionChanged, which resets the trigger to value change, so
                    // the trigger is restored below after it.
                    mScmbxPubMode.SelectedIndex = Convert.ToInt32(ComDevObj.PublishMode) - 1;
                    if (mScmbxPubMode.SelectedIndex == 1)
                    {
                        mcmbxTrigger.IsEnabled = true;//数据触发方式
                        // Bulk commands store "3" for the timed trigger (see BtnOK_Click), which
                        // is list index 1; any other value means value change. The interval is
                        // restored only for the timed case.
                        if (ComDevObj.Triggermode.Trim() == "3")
                        {
                            mcmbxTrigger.SelectedIndex = 1;
                            mSnbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);
                        }
                        else
                        {
                            mcmbxTrigger.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // In power-saving mode the bulk trigger is locked and left with no
                        // selection, the same state MScmbxPubMode_SelectionChanged produces.
                        mcmbxTrigger.IsEnabled = false;//数据触发方式
                        mcmbxTrigger.SelectedItem = null;
                    }
                    mStbxUnit.Text = ComDevObj.Unit;//数据单位
                    #endregion
                }
                else
                {
                    #region === 单条MQTT
                    // The XAML already starts at index 0, so this assignment may raise no change
                    // event; for that reason the single type list is rebuilt here directly rather
                    // than through RefreshMDataType.
                    cmbxAddMode.SelectedIndex = 0;
                    cmbxMDataType.Items.Clear();
                    // Single list rules: BIT keeps only byte (selected and locked), WORD drops
                    // byte, DWORD drops byte, short and ushort; string is never offered here.
                    if (ComDevObj.DataFormat.ToUpper() == "BIT")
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
                        if (ComDevObj.DataFormat.ToUpper() == "WORD")
                        {
                            cmbxMDataType.Items.Remove(cmbxItm1Byte);
                        }
                        if (ComDevObj.DataFormat.ToUpper() == "DWORD")
                        {
                            cmbxMDataType.Items.Remove(cmbxItm1Byte);
                            cmbxMDataType.Items.Remove(cmbxItm2Short);
                            cmbxMDataType.Items.Remove(cmbxItm3UShort);
                        }
                    }
                    // Single type codes 0 to 7 follow the order used by GetMqttObjType: byte,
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
                        default:
                            break;
                    }
                    // Both values are stored one-based. Setting the trigger runs
                    // CmbxTrigger_SelectionChanged, which for the condition trigger writes default
                    // bounds 0 and 99999999999; the block below then overwrites them with the
                    // stored ones.
                    cmbxPubMode.SelectedIndex = Convert.ToInt32(ComDevObj.PublishMode) - 1;
                    cmbxTrigger.SelectedIndex = Convert.ToInt32(ComDevObj.Triggermode) - 1;
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.IsEnabled = true;//最小值
                        nbxMaxValue.IsEnabled = true;//最大值

                        // Numtag is the one-based position in the condition list: less than,
                        // within range, greater than, not equal, out of range.
                        cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComDevObj.Numtag) - 1;//触发方式
                        nbxMinValue.Number = Convert.ToDouble(ComDevObj.Minvalue);//最小值
                        nbxMaxValue.Number = Convert.ToDouble(ComDevObj.Maxvalue);//最大值
                    }
                    else
                    {
                        cmbxValueTrigger.IsEnabled = false;//触发方式
                        nbxMinValue.IsEnabled = false;//最小值
                        nbxMaxValue.IsEnabled = false;//最大值
                        cmbxValueTrigger.SelectedValue = null;
                        nbxMinValue.Text = "";
                        nbxMaxValue.Text = "";

                    }

                    // The interval applies only in high-performance mode with a trigger other than
                    // value change (condition or timed); otherwise the box is cleared and locked.
                    if ((cmbxPubMode.SelectedIndex == 1) && cmbxTrigger.SelectedIndex > 0)
                    {
                        nbxPubTime.IsEnabled = true;//发布时间(s)
                        nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);//发布时间(s)
                    }
                    else
                    {
                        nbxPubTime.Text = "";
                        nbxPubTime.IsEnabled = false;//发布时间(s)
                    }
                    tbxUnit.Text = ComDevObj.Unit;//数据单位
                    // Timestamp is stored as the text "TRUE" or "FALSE"; the comparison ignores
                    // case.
                    if (ComDevObj.Timestamp.ToUpper() == "TRUE")
                    {
                        chbxTimestamp.IsChecked = true;//时间戳
                    }
                    else
                    {
                        chbxTimestamp.IsChecked = false;//时间戳
                    }
                    #endregion
                }
            }
        }
        /// <summary>
        /// 把对应的PLC数据个数转换成Mqtt数据个数
        /// </summary>
        /// <returns></returns>
        public Int64 ReturnMqttNum(string devObjNum)
        {
            // Does the reverse of GetObjNum for bulk mode: it divides the device object count by
            // the objects each value takes. For example, 10 on a BYTE format with short gives 5;
            // 20 on WORD with float gives 10; 8 on DWORD with double gives 4. Division is integer,
            // so remainders are dropped. It returns 0 when no bulk type is selected, when the
            // format/type pair has no case (such as string on DWORD), or after reporting a parse
            // error.
            try
            {
                Int64 plcNum = Convert.ToInt64(devObjNum);
                // Guards against reading SelectedValue while nothing is selected, which would be
                // null.
                if (mcmbxMDataType.SelectedIndex >= 0)
                {
                    string plcType = mcmbxMDataType.SelectedValue.ToString();
                    if (plcType == cmbxItm1Byte) { return plcNum; }
                    if (plcType == cmbxItm2Short || plcType == cmbxItm3UShort || plcType == cmbxItm4String)
                    {
                        // The 2-byte types test with Contains("BYTE") while the wider types use
                        // exact matches, so only those types accept format names that merely
                        // contain BYTE.
                        if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                        { return plcNum / 2; }
                        else { return plcNum; }
                    }
                    if (plcType == cmbxItm5Long || plcType == cmbxItm6ULong || plcType == cmbxItm8Float)
                    {
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE":
                                return plcNum / 4;
                            case "WORD":
                                return plcNum / 2;
                            case "DWORD":
                                return plcNum;
                            default:
                                break;
                        }
                    }
                    if (plcType == cmbxItm7Longlong || plcType == cmbxItm9Double)
                    {
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE":
                                return plcNum / 8;
                            case "WORD":
                                return plcNum / 4;
                            case "DWORD":
                                return plcNum / 2;
                            default:
                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A non-numeric stored count lands here; the message is shown and the method falls
                // through to return 0.
                MsgHint.Show(MLanguage.Switch("对象数量解析失败：\r\n", "Object number resolution failed: \r\n") + ex.Message);
            }
            return 0;
        }
        /// <summary>
        /// Replaces the Chinese captions from the XAML with English ones when MLanguage.IsChinese
        /// is false; in Chinese mode it returns at once and the XAML text stays.
        /// </summary>
        void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            // The switch button has its own left and right captions, so they are set through
            // TextLeft and TextRight rather than Content.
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
            lbAboxOff.Content = "ABox Mapped：";
            lbMqtt.Content = "MQTT";
            hlbDataType.Content = "Data Type：";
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
            lbUnit.Content = "Unit：";
            lbTimestamp.Content = "Time Stamp：";
            chbxTimestamp.Content = "Enable";
            mhlbDataType.Content = "Data Type：";
            mSlbObjNum.Content = "Data Num：";
            mSlbPubMode.Content = "Publish Mode：";
            mcmbxiShenLiuLian.Content = "Province traffic";
            mcmbxiGaoXingNeng.Content = "High performance";
            mlbTrigger.Content = "Trigger mode：";
            mcmbxiZhiGaiBian.Content = "Value changes";
            mcmbxtrigsettim.Content = "Fixed cycle";

            mSlbPubTime.Content = "Publish interval：";
            mSlbUnit.Content = "Unit：";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }
        #endregion
        #region ======= 界面按钮事件 =======

        /// <summary>
        /// Page显示事件
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Setup runs when the page becomes visible rather than in the constructor, and it runs
            // again on every later show; the add/edit choice depends on which constructor set
            // IsModify.
            if (this.IsVisible)
            {
                if (IsModify)
                {
                    ModifyInitShow();
                }
                else
                {
                    // Defaults only for a new command: with MQTT enabled both panels start in
                    // high-performance mode with the value-change trigger.
                    NewAddInitShow();

                    if (Business.ConfigDoc.DevConfig.MqttDoc.Init.MqttEnable.ToUpper() == "TRUE")
                    {
                        cmbxPubMode.SelectedIndex = 1;
                        mScmbxPubMode.SelectedIndex = 1;
                        cmbxTrigger.SelectedIndex = 0;
                    }
                }
                // The global IsAutoAllot flag decides whether the manual ABox address row is
                // shown; switch status 0 is paired with the hidden row and status 2 with the
                // visible one.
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

                // When MQTT is disabled both MQTT panels are locked, but publish mode and trigger
                // are still set, so a command saved now records high performance and value change.
                if (Business.ConfigDoc.DevConfig.MqttDoc.Init.MqttEnable.ToUpper() != "TRUE")
                {
                    gridAddMultiMqtt.IsEnabled = false;
                    gridAddSingleMqtt.IsEnabled = false;
                    cmbxPubMode.SelectedIndex = 1;
                    mScmbxPubMode.SelectedIndex = 1;
                    cmbxTrigger.SelectedIndex = 0;
                }
                // The timestamp row is always hidden, so in single mode the saved Timestamp
                // follows whatever state chbxTimestamp was left in (unchecked for a new command).
                lbTimestamp.Visibility = Visibility.Hidden;
                chbxTimestamp.Visibility = Visibility.Hidden;
            }
            // Runs on every visibility change, including when the page is hidden, so the captions
            // are set again each time.
            LanguangeHint();
        }

        /// <summary>
        /// Textbox=IsEnabled属性变化
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Restyles whichever TextBox raised the event. Disabling also empties the box, so a
            // value typed into a box that is later disabled is lost; a non-TextBox sender makes
            // the cast yield null and the resulting exception is shown.
            try
            {
                TextBox curTb = sender as TextBox;
                if (curTb.IsEnabled)
                {
                    curTb.Background = System.Windows.Media.Brushes.Transparent;
                    curTb.BorderBrush = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    curTb.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFF1F1F1"));
                    curTb.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF7E7E7E"));
                    curTb.Text = "";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 刷新MQTT数据类别下拉框
        /// </summary>
        void RefreshMDataType()
        {
            // Rebuilds the MQTT type list for the current add mode from the selected format and
            // selects its first item. The empty catch means that with no format selected
            // (SelectedValue null) the method simply stops.
            try
            {

                if (cmbxAddMode.SelectedIndex == 0)
                {
                    cmbxMDataType.Items.Clear();
                    // BIT formats allow only byte and the box is locked; other formats enable the
                    // box before the list is rebuilt.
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
                    // Because the first item is always selected, any format change resets the
                    // type, e.g. to short for WORD or to long for DWORD.
                    cmbxMDataType.SelectedIndex = 0;
                    // When the interval applies it is reloaded from ComDevObj.Intervaltime; if
                    // that text is not a number the exception is swallowed by the catch below and
                    // the bulk part is skipped.
                    if ((cmbxPubMode.SelectedIndex == 1) && cmbxTrigger.SelectedIndex > 0)
                    {
                        nbxPubTime.IsEnabled = true;//发布时间(s)
                        nbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);//发布时间(s)
                    }
                    else
                    {
                        nbxPubTime.Text = "";
                        nbxPubTime.IsEnabled = false;//发布时间(s)
                    }
                }
                // The bulk list, unlike the single list, also offers string, and DWORD removes
                // string along with byte, short and ushort.
                if (cmbxAddMode.SelectedIndex == 1)
                {
                    mcmbxMDataType.Items.Clear();
                    if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
                    {
                        mcmbxMDataType.Items.Add(cmbxItm1Byte);
                        mcmbxMDataType.IsEnabled = false;
                    }
                    else
                    {
                        mcmbxMDataType.IsEnabled = true;
                        mcmbxMDataType.Items.Add(cmbxItm1Byte);
                        mcmbxMDataType.Items.Add(cmbxItm2Short);
                        mcmbxMDataType.Items.Add(cmbxItm3UShort);
                        mcmbxMDataType.Items.Add(cmbxItm4String);
                        mcmbxMDataType.Items.Add(cmbxItm5Long);
                        mcmbxMDataType.Items.Add(cmbxItm6ULong);
                        mcmbxMDataType.Items.Add(cmbxItm7Longlong);
                        mcmbxMDataType.Items.Add(cmbxItm8Float);
                        mcmbxMDataType.Items.Add(cmbxItm9Double);
                        if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "WORD")
                        {
                            mcmbxMDataType.Items.Remove(cmbxItm1Byte);
                        }
                        if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "DWORD")
                        {
                            mcmbxMDataType.Items.Remove(cmbxItm1Byte);
                            mcmbxMDataType.Items.Remove(cmbxItm2Short);
                            mcmbxMDataType.Items.Remove(cmbxItm3UShort);
                            mcmbxMDataType.Items.Remove(cmbxItm4String);
                        }
                    }
                    mcmbxMDataType.SelectedIndex = 0;
                    // Bulk interval applies only to high performance with the timed trigger (index
                    // 1); an empty box falls back to 5 seconds.
                    if ((mScmbxPubMode.SelectedIndex == 1) && mcmbxTrigger.SelectedIndex == 1)
                    {
                        mSnbxPubTime.IsEnabled = true;//发布时间(s)
                        mSnbxPubTime.Number = Convert.ToInt64(ComDevObj.Intervaltime);//发布时间(s)
                        if (mSnbxPubTime.Text == "")
                        {
                            mSnbxPubTime.Number = 5;
                        }
                    }
                    else
                    {
                        mSnbxPubTime.Text = "";
                        mSnbxPubTime.IsEnabled = false;//发布时间(s)
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 刷新数据对象及寄存器起始地址
        /// </summary>
        void DataObjNameRefresh()
        {
            // Clears the object list, finds the format node named by the selected format, and
            // copies its attributes into OrderPrtol, using a default when an attribute is missing
            // (reading .Value of a missing attribute throws and the catch supplies the default).
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                System.Xml.XmlNode ProtocolNode = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Records the chosen format in OrderPrtol before scanning, so it is set even if no
                // matching node is found.
                OrderPrtol.SelsctDataFormat = cmbxDataFormat.SelectedValue.ToString();
                foreach (System.Xml.XmlNode node in ProtocolNode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == node.Name)
                        {
                            #region == 获取节点属性 ==
                            try
                            {
                                // Missing increment means an increment of 1. The value is also
                                // kept in DataFormatIncrement so DevStartAddreRefresh knows
                                // whether object nodes may override it.
                                OrderPrtol.Increment = node.Attributes["increment"].Value;//线圈地址偏移增量
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            DataFormatIncrement = OrderPrtol.Increment;
                            try
                            {
                                OrderPrtol.MaxDecimalNum = node.Attributes["maxDecimalNum"].Value;//获取最大小数位数
                            }
                            catch
                            {
                                // Default of 7 decimal places; with increment 0.1 this becomes the
                                // highest digit offered in the decimal combo.
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = node.Attributes["maxNumOneCmd"].Value;//每个命令可操作最大对象数量
                            }
                            catch
                            {
                                // Without the attribute the per-command limit is 99999, which
                                // ObjNumCheck compares against the device object count.
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            // On gateway versions V021M and later the maxnum2 attribute replaces
                            // the limit; if it is missing, the value read above is kept.
                            if (Business.GlbObj.Init.VersionInfo >= Business.GlbObj.EnumVersionInfo.V021M)
                            {
                                try
                                {
                                    OrderPrtol.MaxNumOneCmd = node.Attributes["maxnum2"].Value;//每个命令可操作最大对象数量
                                }
                                catch { }
                            }
                            try
                            {
                                OrderPrtol.ObjectNumScale = node.Attributes["objectNumScale"].Value;//BOX对象对设备对象的比例
                            }
                            catch
                            {
                                // objectNumScale defaults to "2"; it is stored in
                                // OrderPrtol.ObjectNumScale, a field this page itself never reads
                                // again.
                                OrderPrtol.ObjectNumScale = "2";
                            }
                            #endregion

                            // The matching format node is kept, and each of its child element
                            // names becomes one data object choice.
                            DataObjNameNode = node;
                            foreach (System.Xml.XmlNode node1 in node)
                            {
                                cmbxDataObjName.Items.Add(node1.Name);
                            }
                            // A protocol that allows only one object per command forces single
                            // mode and locks the add-mode box; setting index 0 here may raise
                            // CmbxAddMode_SelectionChanged.
                            if (OrderPrtol.MaxNumOneCmd == "1")
                            {
                                cmbxAddMode.IsEnabled = false;
                                cmbxAddMode.SelectedIndex = 0;
                            }
                            else
                            {
                                cmbxAddMode.IsEnabled = true;
                            }
                            // Only the first node whose name matches the format is used.
                            break;
                        }
                    }
                    catch { }
                }

                // Selecting the first object runs DevStartAddreRefresh, which loads that object's
                // address settings.
                cmbxDataObjName.SelectedIndex = 0;
            }
            // Runs even when no protocol document exists, so the type lists always follow the
            // current format and add mode.
            RefreshMDataType();
        }

        /// <summary>
        /// 刷新设备起始地址
        /// </summary>
        void DevStartAddreRefresh()
        {
            // Finds the selected object's node under the selected format and loads its address
            // settings into OrderPrtol, each with a default: ViewPower 10, StartValue 0, ReadOnly
            // FALSE, map name equal to the object name, ValueMin 0 and ValueMax empty.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                System.Xml.XmlNode ProtocolNode = this.XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (System.Xml.XmlNode node in ProtocolNode)
                {
                    try
                    {
                        if (cmbxDataFormat.SelectedValue.ToString() == node.Name)
                        {

                            foreach (System.Xml.XmlNode node1 in node)
                            {
                                // Clearing the object list also raises the selection event with no
                                // selected item; ToString on that null throws and the outer catch
                                // ends the method quietly.
                                if (node1.Name == cmbxDataObjName.SelectedItem.ToString())
                                {
                                    // Object-level increment and decimal count are read only when
                                    // the format's increment is "1"; with any other format
                                    // increment (e.g. 0.1) the format-level values stay in force.
                                    if (DataFormatIncrement == "1")//偏移增量为1时才需要读取这些节点的值
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = node1.Attributes["increment"].Value;//线圈地址偏移增量
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = node1.Attributes["maxDecimalNum"].Value;//获取最大小数位数
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    try
                                    {
                                        // ViewPower is the number base of the address text;
                                        // CheckDevOffInput accepts digits for bases 8, 10 and 16,
                                        // and SysConvert uses it to convert the text.
                                        OrderPrtol.ViewPower = node1.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        // StartValue is the object's first address text;
                                        // ParseOffAddr subtracts it, and CheckDevOffInt writes it
                                        // back into the box when the typed address is out of
                                        // range.
                                        OrderPrtol.StartValue = node1.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }

                                    #region = 增加只写属性2019-12-13 =
                                    try
                                    {
                                        // ReadOnly "TRUE" (any case) is saved as CmdType "RO";
                                        // anything else as "RW".
                                        OrderPrtol.ReadOnly = node1.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    #endregion

                                    #region = 增加MAP映射值范围2019-12-16 =
                                    try
                                    {
                                        // The MapObject name is saved as the topic's ObjName;
                                        // without a MapObject element the object's own name is
                                        // used.
                                        OrderPrtol.MapObjectName = node1.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = node1.Name;
                                    }
                                    try
                                    {
                                        // ValueMin is added to the converted device address in
                                        // ParseOffAddr to form the saved DeviceOffset.
                                        OrderPrtol.ValueMin = node1.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = node1.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty ValueMax switches the range check in
                                        // CheckDevOffInt off.
                                        OrderPrtol.ValueMax = "";
                                    }
                                    #endregion
                                    break;
                                }
                            }
                            // The current address is checked against the new object's range and is
                            // replaced by its StartValue if it falls outside.
                            CheckDevOffInt();
                            // With increment 0.1 the decimal combo offers 0 to MaxDecimalNum
                            // inclusive, e.g. 8 choices 0–7 for the default 7, and selects 0;
                            // otherwise the combo is emptied and locked.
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

        /// <summary>
        /// 检查设备地址范围
        /// </summary>
        Boolean CheckDevOffInt()
        {
            // The range check runs only when both ValueMin and ValueMax are present. The address
            // text is converted from base ViewPower and compared with OrderPrtol.ShowValueMin and
            // ShowValueMax, bounds included; on failure the box is reset to StartValue and false
            // is returned. Text that cannot be converted throws, and this method does not catch
            // it.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                Int64 devOffInt = Convert.ToInt64(Business.ConfigDoc.PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                if (OrderPrtol.ShowValueMin <= devOffInt && devOffInt <= OrderPrtol.ShowValueMax)
                {
                    return true;
                }
                else
                {
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else { return true; }
        }

        /// <summary>
        /// 检查输入数据
        /// </summary>
        Boolean CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text contains a character outside the digits of the
            // current base (0–7 for 8, 0–9 for 10, 0–9 and A–F in either case for 16, decimal
            // digits for any other base); the preview handler uses this to reject the keystroke.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new System.Text.RegularExpressions.Regex("[^0-7]");
                    break;
                case "10":
                    re = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
                case "16":
                    re = new System.Text.RegularExpressions.Regex("[^A-Fa-f0-9]");
                    break;

                default:
                    break;
            }
            return re.IsMatch(strinput);
        }


        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Writes the global IsAutoAllot flag, which BtnOK_Click reads to choose between
            // automatic ABox allocation and the manual address, and which the next page display
            // reads to set the switch.
            if (swbtnAutoallot.ShowStatue)
            {
                //自动分配
                Business.LoadParam.Init.IsAutoAllot = true;
                gridAboxObj.Visibility = Visibility.Hidden;

            }
            else
            {
                Business.LoadParam.Init.IsAutoAllot = false;
                gridAboxObj.Visibility = Visibility.Visible;

            }
        }


        #region === 单条设置项 ===
        /// <summary>
        /// Selection事件
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rebuilds objects and types for the new format. Bit formats map into the ABox M
                // area and all others into D; the same rule decides ABoxObj when saving and which
                // area the allocators search.
                DataObjNameRefresh();
                if (cmbxDataFormat.SelectedValue.ToString().ToUpper() == "BIT")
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
        /// 数据对象名修改
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new object means a new number base, start value and range, so the address settings
            // are reloaded.
            DevStartAddreRefresh();

        }
        /// <summary>
        /// 设备地址失去焦点--检查设备地址范围
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Its result is ignored here: an out-of-range or unreadable address is silently
            // replaced by the object's StartValue.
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
        /// 输入数字限制--设备地址设置框内
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled stops characters that are invalid for the current base
            // from reaching the box.
            e.Handled = CheckDevOffInput(e.Text);
        }


        #endregion
        #region === 批量设置项 ===
        /// <summary>
        /// 对象数量增减选项切换
        /// </summary>
        private void CmbxAddMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only one of the two MQTT grids is visible at a time; ObjUnitCheck relies on this
                // by checking only the visible unit box.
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
            // Runs outside the try so the newly shown grid always gets a type list matching the
            // format.
            RefreshMDataType();

        }

        /// <summary>
        /// 发送方式变化刷新
        /// </summary>
        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                #region === 修改触发方式_2019-11-27 ===
                // Power-saving mode hides the timed trigger; if timed was chosen it becomes the
                // condition trigger, so a hidden option is never left selected.
                if (cmbxPubMode.SelectedIndex == 0)
                {
                    if (cmbxTrigger.SelectedIndex == 2)//若选择定时则改为满足条件
                    {
                        cmbxTrigger.SelectedIndex = 1;
                    }
                    cmbxtrigsettim.Visibility = Visibility.Hidden;
                }
                else
                {
                    cmbxtrigsettim.Visibility = Visibility.Visible;
                }
                #endregion
                // The single interval is editable only for high performance with a condition or
                // timed trigger, starting at 5 seconds when empty; otherwise it is cleared and
                // locked.
                if ((cmbxPubMode.SelectedIndex == 1) && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;//发布时间(s)
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;//发布时间(s)
                }
            }
            catch { }
        }
        /// <summary>
        ///发送方式变化
        /// </summary>
        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CmbxPubModeChangeRefresh();
        }
        /// <summary>
        /// 触发方式变化刷新
        /// </summary>
        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Condition settings change only when a data type is selected. The condition
                // trigger enables the condition list with "within range" and default bounds 0 and
                // 99999999999; any other trigger clears and locks them.
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        cmbxValueTrigger.SelectedIndex = 1;
                        cmbxValueTrigger.IsEnabled = true;
                        nbxMinValue.Text = "0";
                        nbxMinValue.IsEnabled = true;//最小值
                        nbxMaxValue.Text = "99999999999";
                        nbxMaxValue.IsEnabled = true;//最大值
                    }
                    else
                    {
                        cmbxValueTrigger.SelectedValue = null;
                        cmbxValueTrigger.IsEnabled = false;//触发方式
                        nbxMinValue.Text = "";
                        nbxMinValue.IsEnabled = false;//最小值
                        nbxMaxValue.Text = "";
                        nbxMaxValue.IsEnabled = false;//最大值
                    }
                }
                // Repeats the interval rule from CmbxPubModeChangeRefresh because a trigger change
                // alone can turn the interval on or off.
                if ((cmbxPubMode.SelectedIndex == 1) && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;//发布时间(s)
                    if (nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;//发布时间(s)
                }
            }
            catch { }
        }

        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Caps the interval at 65535, the same upper limit PubTimeCheck enforces on save.
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
            }
            catch { }
        }

        /// <summary>
        /// 单位变化字数检查
        /// </summary>
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cuts the unit to 10 characters as it is typed; ObjUnitCheck applies its own 10-byte
            // limit on save.
            if (tbxUnit.Text.Length > 10)
            {
                MsgHint.Show(MLanguage.Switch("数据单位长度不能大于10", "The unit length of data shall not be greater than 10"));
                tbxUnit.Text = tbxUnit.Text.Substring(0, 10);
            }
        }

        private void MSnbxObjNum_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void MScmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // High performance enables the bulk trigger and resets it to value change; power
                // saving clears it, which raises mcmbxTrigger_SelectionChanged and clears and
                // locks the interval.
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
            catch { }
        }

        private void mcmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the timed trigger (index 1) uses the bulk interval; it starts at 5 seconds when
            // empty.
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
        /// 单位变化字数检查
        /// </summary>
        private void MStbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same 10-character cut as the single unit box.
            if (mStbxUnit.Text.Length > 10)
            {
                MsgHint.Show(MLanguage.Switch("数据单位长度不能大于10", "The unit length of data shall not be greater than 10"));
                mStbxUnit.Text = mStbxUnit.Text.Substring(0, 10);
            }
        }
        #endregion

        #endregion

        #region ======= 二级功能 =======
        private void OrdNameCheck()
        {
            // Validates the command name: not empty, only characters accepted by
            // StringFormat.IsChineseName03, at most 20 by GetByteLength, and not already used by
            // another command of the same device (case-sensitive comparison).
            if (tbxOrdName.Text.Length > 0)
            {
                #region === 修改指令名称为汉字等 2019-12-06===
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                    {
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    }

                    // When editing and the name is unchanged the duplicate scan is skipped,
                    // because the topic would otherwise match itself in the list.
                    if (IsModify && tbxOrdName.Text == ComDevObj.ObjectName)
                    {
                        return;
                    }
                    // Duplicates are checked only within the same DeviceName; different devices
                    // may reuse a command name.
                    foreach (Business.ConfigDoc.DevConfig.MTopic item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                    {
                        if (tbxOrdName.Text == item.ObjectName && ComDevObj.DeviceName == item.DeviceName)
                        {
                            throw new Exception(MLanguage.Switch("该指令名称已存在，请重新编辑", "This Order name already exists"));
                        }
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("指令名称只允许数字、花括号、字母和汉字", "Only Numbers, letters and characters are allowed in order names"));
                }
                #endregion
            }
            else
            {
                throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
            }
        }
        private void StartAddreCheck()
        {

            // Relies on CheckDevOffInt, so a failed check also resets the address box to
            // StartValue before the error is shown.
            if (!CheckDevOffInt())
            {
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
            }
        }
        string ObjNumCheck()
        {
            // First compares the device object count from GetObjNum with the protocol's
            // per-command limit, then works out the data length in bytes that becomes
            // ObjectLength.
            int objNum = GetObjNum();
            if (objNum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxDataFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxDataFormat.Text));
            }
            int sizemap = 0;

            if (cmbxAddMode.SelectedIndex == 1)
            {
                // Bulk size is the device object count times the bytes per format unit: BYTE ×1,
                // WORD ×2, DWORD ×4. For example 10 floats on WORD give 20 objects and 40 bytes.
                string itm = mcmbxMDataType.SelectedItem.ToString();
                if (itm == cmbxItm1Byte)
                {
                    sizemap = objNum;
                }

                if (itm == cmbxItm2Short || itm == cmbxItm3UShort || itm == cmbxItm4String)
                {
                    // 2-byte types have no DWORD case, so such a pair leaves the size at 0 and is
                    // rejected below.
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            sizemap = objNum;
                            break;
                        case "WORD":
                            sizemap = objNum * 2;
                            break;

                        default:
                            break;
                    }
                }

                if (itm == cmbxItm5Long || itm == cmbxItm6ULong || itm == cmbxItm8Float)
                {
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            sizemap = objNum;
                            break;
                        case "WORD":
                            sizemap = objNum * 2;
                            break;
                        case "DWORD":
                            sizemap = objNum * 4;
                            break;
                        default:
                            break;
                    }
                }
                if (itm == cmbxItm7Longlong || itm == cmbxItm9Double)
                {
                    switch (cmbxDataFormat.Text.ToUpper())
                    {
                        case "BYTE":
                            sizemap = objNum;
                            break;
                        case "WORD":
                            sizemap = objNum * 2;
                            break;
                        case "DWORD":
                            sizemap = objNum * 4;
                            break;
                        default:
                            break;
                    }
                }
                // A size of 0 means the format and type combination matched no case.
                if (sizemap == 0)
                {
                    throw new Exception(MLanguage.Switch("线圈数量不能大于100个", "Object number selection exception"));
                }
                // Caps a bulk command at 200 bytes; for example 51 doubles on WORD give 204
                // objects and 408 bytes and are rejected.
                if (sizemap > 200)
                {
                    throw new Exception(MLanguage.Switch("单条指令数据长度不能大于200个字节", "The data length of a single order shall not be greater than 400 bytes"));
                }


            }
            else
            {
                // A single value's length is the size of its type alone: 1, 2, 4 or 8 bytes.
                string itm = cmbxMDataType.SelectedItem.ToString();
                if (itm == cmbxItm1Byte)
                {
                    sizemap = 1;
                }

                if (itm == cmbxItm2Short || itm == cmbxItm3UShort || itm == cmbxItm4String)
                {

                    sizemap = 2;
                }

                if (itm == cmbxItm5Long || itm == cmbxItm6ULong || itm == cmbxItm8Float)
                {
                    sizemap = 4;
                }
                if (itm == cmbxItm7Longlong || itm == cmbxItm9Double)
                {
                    sizemap = 8;
                }
                if (sizemap == 0)
                {
                    throw new Exception(MLanguage.Switch("MQTT数据类型选择异常", "MQTT data type selection exception"));
                }
            }
            // BtnOK_Click calls this twice, first only as a check and then to take the returned
            // length.
            return sizemap.ToString();
        }
        void MinMaxCheck()
        {
            // Only the single condition trigger uses bounds; equal minimum and maximum are
            // accepted.
            if (cmbxAddMode.SelectedIndex == 0)
            {
                if (cmbxTrigger.SelectedIndex == 1)
                {
                    if (nbxMaxValue.Number < nbxMinValue.Number)
                    {
                        throw new Exception(MLanguage.Switch("最大值小于最小值", "The maximum is less than the minimum"));
                    }
                }
            }
        }
        void PubTimeCheck()
        {
            // Only an enabled interval box is checked, and it must hold 1 to 65535 seconds; a
            // locked box means the interval does not apply.
            if (cmbxAddMode.SelectedIndex == 0 && nbxPubTime.IsEnabled == true)
            {
                if (nbxPubTime.Number >= 1 && nbxPubTime.Number <= 65535)
                {
                    return;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
            else if (cmbxAddMode.SelectedIndex == 1 && mSnbxPubTime.IsEnabled == true)
            {
                if (mSnbxPubTime.Number >= 1 && mSnbxPubTime.Number <= 65535)
                {
                    return;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
                }
            }
        }
        /// <summary>
        /// 单位检查
        /// </summary>
        void ObjUnitCheck()
        {
            // IsVisible is false inside the hidden grid, so only the unit box of the current add
            // mode is checked: the text must pass StringFormat.IsXMLDocStr and be at most 10 by
            // GetByteLength.
            if (tbxUnit.IsVisible)
            {
                if (StringFormat.IsXMLDocStr(tbxUnit.Text))
                {
                    if (StringFormat.GetByteLength(tbxUnit.Text) > 10)
                    {
                        throw new Exception(MLanguage.Switch("单位名称过长，请重新编辑", "Unit name is too long, please edit again"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("单位名称包含非法字符，请重新编辑", "Unit name contains illegal characters, please re-edit"));
                }
            }

            if (mStbxUnit.IsVisible)
            {
                if (StringFormat.IsXMLDocStr(mStbxUnit.Text))
                {
                    if (StringFormat.GetByteLength(mStbxUnit.Text) > 10)
                    {
                        throw new Exception(MLanguage.Switch("单位名称过长，请重新编辑", "Unit name is too long, please edit again"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("单位名称包含非法字符，请重新编辑", "Unit name contains illegal characters, please re-edit"));
                }
            }
        }
        void SiemensCheck()
        {
            // Applies only when the protocol file name contains SIEMENS (any case). WORD accepts
            // codes 1, 2 (single short/ushort) and 9, 10, 11 (bulk short/ushort/string); DWORD
            // accepts 3, 4, 6 (single long/ulong/float) and 12, 13, 15 (bulk long/ulong/float).
            // Other formats are not checked.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqttType = GetMqttObjType();
                if (cmbxDataFormat.Text.ToUpper() == "WORD")
                {
                    if (mqttType != "1" && mqttType != "2" && mqttType != "9" && mqttType != "10" && mqttType != "11")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxDataFormat.Text.ToUpper() == "DWORD")
                {
                    if (mqttType != "3" && mqttType != "4" && mqttType != "6" && mqttType != "12" && mqttType != "13" && mqttType != "15")
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }

            }
        }
        /// <summary>
        /// 解析设备偏移地址
        /// </summary>
        /// <returns></returns>
        string ParseOffAddr()
        {
            // Builds the saved DeviceOffset by converting the typed address from base ViewPower
            // with SysConvert.
            string strDevOff = tbxDevOffInt.Text;

            string returndevOff = Business.ConfigDoc.PrtolNode.SysConvert(strDevOff, OrderPrtol.ViewPower);

            // With a non-zero StartValue the result is relative to it: for example, base 10,
            // StartValue "100", address "105" and ValueMin "0" give 5. The decimal part is not
            // appended in this branch.
            if (OrderPrtol.StartValue != "0")
            {
                string stavalin10 = Business.ConfigDoc.PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long returndevoff = Convert.ToInt64(returndevOff) - Convert.ToInt64(stavalin10);
                return (returndevoff + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With StartValue 0 the converted address is shifted by ValueMin, and for
                // increment 0.1 the decimal digit is appended, e.g. "12" and 3 give "12.3".
                string iniret = (Convert.ToInt64(returndevOff) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                {
                    return iniret + "." + cmbxDevOffDeci.Text;
                }
                else
                {
                    return iniret;
                }
            }

        }

        /// <summary>
        /// 解析ABox对象偏移地址
        /// </summary>
        /// <returns></returns>
        string AboxObjOffParse()
        {

            // Automatic ABox allocation in the M area (Bit formats) or D area (others). The area
            // counts as empty until some entry ends past 999, and then the first address is 1000.
            // Otherwise the block goes right after the highest end; if that passes ABoxMaxAddr, a
            // gap between entries is searched. Every error is wrapped with a data-processing
            // prefix.
            try
            {
                if (!IsModify)
                {
                    // For a new command an empty topic list always yields 1000.
                    if (Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Count > 0)//新增
                    {

                        int nextObjOff = 0;
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // Finds the highest end address among M-area entries, e.g. 1019, so
                            // the next block would start at 1020.
                            foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    if (item.ABoxEndAdder > nextObjOff)
                                    {
                                        nextObjOff = item.ABoxEndAdder;
                                    }
                                }
                            }

                            // Until some entry ends past 999 the area is treated as empty and
                            // allocation starts at 1000.
                            if (nextObjOff > 999)
                            {
                                // A throwaway topic is built only so its ABoxEndAdder and NumABox
                                // tell where the new block would end and how much room it needs.
                                Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()
                                {
                                    ABoxObj = "M",
                                    DataFormat = "Bit",
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = (nextObjOff + 1).ToString()
                                };

                                if (curTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    // The list holds copies, so sorting and scanning never change
                                    // the real topics; the entry at 999 with one object acts as a
                                    // lower boundary so a gap just above it can be found.
                                    List<Business.ConfigDoc.DevConfig.MTopic> lstOrder = new List<Business.ConfigDoc.DevConfig.MTopic>();
                                    Business.ConfigDoc.DevConfig.MTopic curTopic1 = new Business.ConfigDoc.DevConfig.MTopic()
                                    {
                                        ABoxObj = "M",
                                        DataFormat = "Bit",
                                        ABoxOffset = "999",
                                        Num = "1",
                                    };
                                    lstOrder.Add(curTopic1);
                                    foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "M")
                                        {
                                            Business.ConfigDoc.DevConfig.MTopic curTopic2 = new Business.ConfigDoc.DevConfig.MTopic()
                                            {
                                                ABoxObj = item.ABoxObj,
                                                DataFormat = item.DataFormat,
                                                ABoxOffset = item.ABoxOffset,
                                                Num = item.Num
                                            };
                                            lstOrder.Add(curTopic2);
                                        }
                                    }
                                    // Sorting uses MTopic's own ordering; the scan below takes
                                    // consecutive entries as neighbours in address order.
                                    lstOrder.Sort();
                                    // A gap is the next entry's start minus this entry's end and
                                    // must exceed the block size; e.g. an end of 1049 and a next
                                    // start of 1100 give 51, which takes a 50-object block at
                                    // 1050.
                                    for (int i = 0; i < lstOrder.Count - 1; i++)
                                    {
                                        int space = lstOrder[i + 1].ABoxStartAdder - lstOrder[i].ABoxEndAdder;
                                        if (space > curTopic.NumABox)
                                        {
                                            return (lstOrder[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap large enough anywhere in the area; the outer catch
                                    // adds the data-processing prefix.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    // The block fits after the highest end, so it goes right
                                    // there.
                                    return (nextObjOff + 1).ToString();
                                }
                            }
                            else
                            {
                                return "1000";
                            }
                        }
                        else
                        {
                            // Same search for the D area used by all non-bit formats.
                            foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxEndAdder > nextObjOff)
                                    {
                                        nextObjOff = item.ABoxEndAdder;
                                    }
                                }
                            }

                            if (nextObjOff > 999)
                            {
                                Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()
                                {
                                    ABoxObj = "D",
                                    DataFormat = cmbxDataFormat.Text,
                                    Num = GetObjNum().ToString(),
                                    ABoxOffset = (nextObjOff + 1).ToString()
                                };

                                if (curTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<Business.ConfigDoc.DevConfig.MTopic> lstOrder = new List<Business.ConfigDoc.DevConfig.MTopic>();
                                    // The D-area lower boundary entry is declared as Word so its
                                    // size is counted in word units.
                                    Business.ConfigDoc.DevConfig.MTopic curTopic1 = new Business.ConfigDoc.DevConfig.MTopic()
                                    {
                                        ABoxObj = "D",
                                        DataFormat = "Word",
                                        ABoxOffset = "999",
                                        Num = "1",
                                    };
                                    lstOrder.Add(curTopic1);
                                    foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                    {
                                        if (item.ABoxObj == "D")
                                        {
                                            Business.ConfigDoc.DevConfig.MTopic curTopic2 = new Business.ConfigDoc.DevConfig.MTopic()
                                            {
                                                ABoxObj = item.ABoxObj,
                                                DataFormat = item.DataFormat,
                                                ABoxOffset = item.ABoxOffset,
                                                Num = item.Num
                                            };
                                            lstOrder.Add(curTopic2);
                                        }
                                    }
                                    lstOrder.Sort();
                                    for (int i = 0; i < lstOrder.Count - 1; i++)
                                    {
                                        int space = lstOrder[i + 1].ABoxStartAdder - lstOrder[i].ABoxEndAdder;
                                        if (space > curTopic.NumABox)
                                        {
                                            return (lstOrder[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                {
                                    return (nextObjOff + 1).ToString();
                                }
                            }
                            else
                            {
                                return "1000";
                            }
                        }

                    }
                    else
                    {
                        return "1000";
                    }
                }
                else
                {
                    // Editing: if the new block needs no more ABox room than before and keeps its
                    // format, the old address is kept; otherwise a new place is searched, leaving
                    // the edited topic out.
                    Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()//修改
                    {
                        DataFormat = cmbxDataFormat.Text,
                        Num = GetObjNum().ToString()
                    };
                    // For example, shrinking a command from 10 to 8 words keeps its address, while
                    // changing WORD to DWORD always reallocates.
                    if (curTopic.NumABox <= ComDevObj.NumABox && curTopic.DataFormat == ComDevObj.DataFormat)
                    {
                        return ComDevObj.ABoxOffset;
                    }
                    else
                    {
                        // More than one entry means other topics exist besides the one being
                        // edited; if it is alone, allocation restarts at 1000.
                        if (Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Count > 1)
                        {
                            //判断空间
                            int curOffset = 0;
                            if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                {
                                    if (item.ABoxObj == "M" && item.ABoxEndAdder > curOffset)
                                    {
                                        // The edited topic and, while it stays in the M area, any
                                        // entry ending where it ends are skipped, so its old space
                                        // is not counted as taken.
                                        if (item == ComDevObj) { continue; }
                                        if (ComDevObj.ABoxObj != "M" || item.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        { curOffset = item.ABoxEndAdder; }
                                    }
                                }
                                if (curOffset > 999)
                                {
                                    curTopic.ABoxObj = "M";
                                    curTopic.DataFormat = "Bit";
                                    curTopic.Num = GetObjNum().ToString(); ;
                                    curTopic.ABoxOffset = (curOffset + 1).ToString();
                                    if (curTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<Business.ConfigDoc.DevConfig.MTopic> lstOrder = new List<Business.ConfigDoc.DevConfig.MTopic>();
                                        Business.ConfigDoc.DevConfig.MTopic curTopic1 = new Business.ConfigDoc.DevConfig.MTopic()
                                        {
                                            ABoxObj = "M",
                                            DataFormat = "Bit",
                                            ABoxOffset = "999",
                                            Num = "1",
                                        };
                                        lstOrder.Add(curTopic1);
                                        foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                        {
                                            // The edited topic is left out of the gap list, so its
                                            // old range can be reused.
                                            if (item.ABoxObj == "M" && item != ComDevObj)
                                            {
                                                Business.ConfigDoc.DevConfig.MTopic curTopic2 = new Business.ConfigDoc.DevConfig.MTopic()
                                                {
                                                    ABoxObj = item.ABoxObj,
                                                    DataFormat = item.DataFormat,
                                                    ABoxOffset = item.ABoxOffset,
                                                    Num = item.Num
                                                };
                                                lstOrder.Add(curTopic2);
                                            }
                                        }
                                        lstOrder.Sort();
                                        for (int i = 0; i < lstOrder.Count - 1; i++)
                                        {
                                            int space = lstOrder[i + 1].ABoxStartAdder - lstOrder[i].ABoxEndAdder;
                                            if (space > curTopic.NumABox)
                                            {
                                                return (lstOrder[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                    {
                                        return (curOffset + 1).ToString();
                                    }
                                }
                                else
                                {
                                    return "1000";
                                }

                            }
                            else
                            {
                                foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                {
                                    if (item.ABoxObj == "D" && item.ABoxEndAdder > curOffset)
                                    {
                                        if (item == ComDevObj) { continue; }
                                        if (ComDevObj.ABoxObj != "D" || item.ABoxEndAdder != ComDevObj.ABoxEndAdder)
                                        { curOffset = item.ABoxEndAdder; }
                                    }
                                }
                                if (curOffset > 999)
                                {
                                    curTopic.ABoxObj = "D";
                                    curTopic.DataFormat = cmbxDataFormat.Text;
                                    curTopic.Num = GetObjNum().ToString();
                                    curTopic.ABoxOffset = (curOffset + 1).ToString();
                                    if (curTopic.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                    {
                                        List<Business.ConfigDoc.DevConfig.MTopic> lstOrder = new List<Business.ConfigDoc.DevConfig.MTopic>();
                                        Business.ConfigDoc.DevConfig.MTopic curTopic1 = new Business.ConfigDoc.DevConfig.MTopic()
                                        {
                                            ABoxObj = "D",
                                            DataFormat = "Word",
                                            ABoxOffset = "999",
                                            Num = "1",
                                        };
                                        lstOrder.Add(curTopic1);
                                        foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                                        {
                                            if (item.ABoxObj == "D" && item != ComDevObj)
                                            {
                                                Business.ConfigDoc.DevConfig.MTopic curTopic2 = new Business.ConfigDoc.DevConfig.MTopic()
                                                {
                                                    ABoxObj = item.ABoxObj,
                                                    DataFormat = item.DataFormat,
                                                    ABoxOffset = item.ABoxOffset,
                                                    Num = item.Num
                                                };
                                                lstOrder.Add(curTopic2);
                                            }
                                        }
                                        lstOrder.Sort();
                                        for (int i = 0; i < lstOrder.Count - 1; i++)
                                        {
                                            int space = lstOrder[i + 1].ABoxStartAdder - lstOrder[i].ABoxEndAdder;
                                            if (space > curTopic.NumABox)
                                            {
                                                return (lstOrder[i].ABoxEndAdder + 1).ToString();
                                            }
                                        }
                                        throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                    {
                                        return (curOffset + 1).ToString();
                                    }
                                }
                                else
                                {
                                    return "1000";
                                }
                            }

                        }
                        else
                        {
                            return "1000";
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Every failure, including the space error, reaches the caller as one exception
                // with a data-processing prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 解析ABox对象偏移地址
        /// </summary>
        /// <returns></returns>
        string AboxObjOffParse(Int64 objaddr)
        {
            // Checks a manually entered ABox address: it must be in 0–99999, and the block it
            // would cover must not overlap any entry in the same area.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                if (!IsModify)
                {
                    // With no existing topics any address in range is accepted.
                    if (Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Count > 0)
                    {
                        if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The probe topic is given the format, size and offset, so
                            // ABoxStartAdder and ABoxEndAdder give the block's inclusive range.
                            Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()
                            {
                                DataFormat = cmbxDataFormat.Text,
                                Num = GetObjNum().ToString(),
                                ABoxOffset = objaddr.ToString()
                            };
                            foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "M")
                                {
                                    // The four tests cover every overlap: new start inside an
                                    // entry, new end inside it, entry start inside the new block,
                                    // entry end inside it. Bounds are inclusive, so with an entry
                                    // at 1000–1009 a start of 1009 clashes while 1010 is accepted.
                                    if (item.ABoxStartAdder <= curTopic.ABoxStartAdder && curTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= curTopic.ABoxEndAdder && curTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()
                            {
                                DataFormat = cmbxDataFormat.Text,
                                Num = GetObjNum().ToString(),
                                ABoxOffset = objaddr.ToString()
                            };
                            // Same overlap scan against the D area for non-bit formats.
                            foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                            {
                                if (item.ABoxObj == "D")
                                {
                                    if (item.ABoxStartAdder <= curTopic.ABoxStartAdder && curTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= curTopic.ABoxEndAdder && curTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= curTopic.ABoxEndAdder)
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
                        return objaddr.ToString();
                    }

                }
                else
                {
                    if (cmbxDataFormat.Text.ToUpper().Contains("BIT"))
                    {
                        Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()//修改
                        {
                            DataFormat = cmbxDataFormat.Text,
                            Num = GetObjNum().ToString(),
                            ABoxOffset = objaddr.ToString()
                        };
                        foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj == "M")
                            {
                                // When editing, the edited topic itself is skipped so it does not
                                // clash with its own old range.
                                if (item != ComDevObj)
                                {
                                    if (item.ABoxStartAdder <= curTopic.ABoxStartAdder && curTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= curTopic.ABoxEndAdder && curTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic()//修改
                        {
                            DataFormat = cmbxDataFormat.Text,
                            Num = GetObjNum().ToString(),
                            ABoxOffset = objaddr.ToString()
                        };
                        foreach (var item in Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList)
                        {
                            if (item.ABoxObj == "D")
                            {
                                if (item != ComDevObj)
                                {
                                    if (item.ABoxStartAdder <= curTopic.ABoxStartAdder && curTopic.ABoxStartAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (item.ABoxStartAdder <= curTopic.ABoxEndAdder && curTopic.ABoxEndAdder <= item.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxStartAdder && item.ABoxStartAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (curTopic.ABoxStartAdder <= item.ABoxEndAdder && item.ABoxEndAdder <= curTopic.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception ex)
            {

                // Overlap and other errors come back with the same data-processing prefix as
                // automatic allocation.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 获取Mqtt数据类型
        /// </summary>
        /// <returns></returns>
        string GetMqttObjType()
        {
            // Turns the selected type into the stored ObjectType code: single 0–7 (byte, short,
            // ushort, long, ulong, longlong, float, double) and bulk 8–16 (byte, short, ushort,
            // string, long, ulong, longlong, float, double). Unmatched text gives "0"; no
            // selection throws. ModifyInitShow reads these codes back through ObjectTypeInt.
            if (cmbxAddMode.SelectedIndex == 0)
            {
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    string itm = cmbxMDataType.SelectedValue.ToString();
                    if (itm == cmbxItm1Byte)
                        return "0";
                    if (itm == cmbxItm2Short)
                        return "1";
                    if (itm == cmbxItm3UShort)
                        return "2";
                    if (itm == cmbxItm5Long)
                        return "3";
                    if (itm == cmbxItm6ULong)
                        return "4";
                    if (itm == cmbxItm7Longlong)
                        return "5";
                    if (itm == cmbxItm8Float)
                        return "6";
                    if (itm == cmbxItm9Double)
                        return "7";
                    else
                        return "0";
                }
            }
            if (cmbxAddMode.SelectedIndex == 1)
            {
                if (mcmbxMDataType.SelectedIndex >= 0)
                {
                    string itm = mcmbxMDataType.SelectedValue.ToString();
                    if (itm == cmbxItm1Byte)
                        return "8";
                    if (itm == cmbxItm2Short)
                        return "9";
                    if (itm == cmbxItm3UShort)
                        return "10";
                    if (itm == cmbxItm4String)
                        return "11";
                    if (itm == cmbxItm5Long)
                        return "12";
                    if (itm == cmbxItm6ULong)
                        return "13";
                    if (itm == cmbxItm7Longlong)
                        return "14";
                    if (itm == cmbxItm8Float)
                        return "15";
                    if (itm == cmbxItm9Double)
                        return "16";
                    else
                        return "0";
                }
            }
            throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }

        /// <summary>
        /// 取消关闭指令设置窗口
        /// </summary>
        public void CloseCmdSetWin()
        {
            try
            {
                // Closes whichever window hosts the page: the V210 window if it exists and is
                // active, otherwise the V200 window. Any exception, such as a missing window, is
                // ignored.
                if ((CmdSetWinV210.WinSelf != null) && CmdSetWinV210.WinSelf.IsActive)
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

        #region === 取消 ===
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel writes nothing; in edit mode ComDevObj keeps its old values because fields
            // are changed only in BtnOK_Click.
            CloseCmdSetWin();
        }
        #endregion

        #region === 获取对象数量 2019-12-06 ===
        int GetObjNum()
        {

            // Counts the device objects the command covers. One single value takes: byte 1; short
            // or ushort 2 on a format containing BYTE, else 1; long, ulong or float 4/2/1 on
            // BYTE/WORD/DWORD; longlong or double 8/4/2. Bulk counts multiply these by the number
            // of values, e.g. 10 floats on WORD give 20.
            if (cmbxAddMode.SelectedIndex == 0)
            {
                if (cmbxMDataType.SelectedIndex >= 0)
                {
                    string itm = cmbxMDataType.SelectedValue.ToString();
                    if (itm == cmbxItm1Byte)
                        return 1;
                    if (itm == cmbxItm2Short || itm == cmbxItm3UShort)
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
                    if (itm == cmbxItm5Long || itm == cmbxItm6ULong || itm == cmbxItm8Float)
                    {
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
                    if (itm == cmbxItm7Longlong || itm == cmbxItm9Double)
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
            }
            if (cmbxAddMode.SelectedIndex == 1)
            {
                if (mcmbxMDataType.SelectedIndex >= 0)
                {
                    string itm = mcmbxMDataType.SelectedValue.ToString();
                    // The bulk value count comes from the number box and is cast to int.
                    int sizemap = (int)mSnbxObjNum.Number;
                    // Bit formats allow at most 100 values in one bulk command.
                    if (cmbxDataFormat.Text.ToUpper() == "BIT" && sizemap > 100) throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
                    if (itm == cmbxItm1Byte)
                        return sizemap;
                    if (itm == cmbxItm2Short || itm == cmbxItm3UShort || itm == cmbxItm4String)
                    {
                        if (cmbxDataFormat.Text.ToUpper().Contains("BYTE"))
                        {
                            return 2 * sizemap;
                        }
                        else
                        {
                            return sizemap;
                        }
                    }
                    if (itm == cmbxItm5Long || itm == cmbxItm6ULong || itm == cmbxItm8Float)
                    {
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE":
                                return 4 * sizemap;
                            case "WORD":
                                return 2 * sizemap;
                            case "DWORD":
                                return sizemap;
                            default:
                                break;
                        }
                    }
                    if (itm == cmbxItm7Longlong || itm == cmbxItm9Double)
                    {
                        switch (cmbxDataFormat.Text.ToUpper())
                        {
                            case "BYTE":
                                return 8 * sizemap;
                            case "WORD":
                                return 4 * sizemap;
                            case "DWORD":
                                return 2 * sizemap;
                            default:
                                break;
                        }
                    }
                }
            }
            // Reached when nothing is selected or the format/type pair matched no case;
            // BtnOK_Click shows this as a format error.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        #endregion

        #region === 确定 ===
        /// <summary>
        /// 确定保存数据
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            #region === 数据处理 ===
            // First phase: every check runs in this order and any exception shows one format error
            // and returns before anything is saved. Checks then conversion: ParseOffAddr,
            // GetObjNum, ObjNumCheck for the length, and ABox allocation chosen by the global
            // IsAutoAllot flag.
            string devOffset;
            int objNum;
            string objlength;
            string aboxoffset;
            try
            {
                #region === 检查 ===
                OrdNameCheck();//指令名称
                StartAddreCheck();//起始地址
                // Only checks here; the length it returns is taken on the second call below.
                ObjNumCheck();//对象个数
                MinMaxCheck();
                PubTimeCheck();
                ObjUnitCheck();
                SiemensCheck();
                #endregion
                #region === 数据转换 ===
                devOffset = ParseOffAddr();//设备偏移地址
                objNum = GetObjNum();//对象对象个数
                objlength = ObjNumCheck();//MQTT对象个数
                if (Business.LoadParam.Init.IsAutoAllot)
                {
                    aboxoffset = AboxObjOffParse();//ABox初始偏移
                }
                else
                {
                    // The manual address comes from nbxAboxOff and is checked for overlaps rather
                    // than allocated.
                    aboxoffset = AboxObjOffParse(nbxAboxOff.Number);//ABox初始偏移
                }
                #endregion
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            #endregion
            try
            {
                // Adding builds a new topic; device name, protocol, protocol file, station,
                // network, serial number, link flag and byte order are copied from the template
                // topic.
                if (!IsModify)//添加
                {
                    Business.ConfigDoc.DevConfig.MTopic curTopic = new Business.ConfigDoc.DevConfig.MTopic();


                    curTopic.DeviceName = ComDevObj.DeviceName;
                    curTopic.Protocol = ComDevObj.Protocol;
                    curTopic.ProtocolFileName = ComDevObj.ProtocolFileName;
                    curTopic.DeviceStation = ComDevObj.DeviceStation;
                    curTopic.NetIP = ComDevObj.NetIP;
                    curTopic.NetPort = ComDevObj.NetPort;
                    curTopic.SerialNo = ComDevObj.SerialNo;
                    curTopic.LinkFlag = ComDevObj.LinkFlag;
                    curTopic.HighAndLow = ComDevObj.HighAndLow;


                    curTopic.ObjectName = tbxOrdName.Text;//指令名称
                    curTopic.DataFormat = cmbxDataFormat.Text.ToString();//数据类型
                    // ObjName takes the protocol's MapObject name, which may differ from the
                    // object name shown to the user (ShowObjName).
                    curTopic.ObjName = OrderPrtol.MapObjectName;//节点名称
                    curTopic.DeviceOffset = devOffset;//设备起始地址
                    curTopic.Num = objNum.ToString();//设备对象个数
                    curTopic.ShowObjName = cmbxDataObjName.Text;//对象名
                    curTopic.ABoxOffset = aboxoffset;//ABox起始地址
                    // GetMqttObjType throws if no type is selected, but the checks above would
                    // already have failed in that case.
                    curTopic.ObjectType = GetMqttObjType();//Mqtt对象类型
                    curTopic.ObjectLength = objlength;//Mqtt对象长度   

                    #region = 增加只写属性2019-12-13 =
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        curTopic.CmdType = "RO";
                    }
                    else
                    {
                        curTopic.CmdType = "RW";
                    }
                    #endregion

                    string showObjNameOdr;
                    #region === 地址个位数问题修复 ===
                    // With a non-zero StartValue its text is removed from the object name for the
                    // display address, e.g. object "D100" with StartValue "100" shows as "D".
                    if (OrderPrtol.StartValue != "0")
                    {
                        showObjNameOdr = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        showObjNameOdr = cmbxDataObjName.Text;
                    }
                    #endregion
                    // The display address is "name-address", with ".digit" added when the decimal
                    // combo is enabled, and hex letters upper-cased otherwise, e.g. "D-1A".
                    if (cmbxDevOffDeci.IsEnabled)//地址显示(设备内部偏移量)
                    {
                        curTopic.ShowOffset = showObjNameOdr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        curTopic.ShowOffset = showObjNameOdr + "-" + tbxDevOffInt.Text.ToUpper();
                    }
                    // 数据类型
                    if (curTopic.DataFormat.ToUpper().Contains("BIT"))
                    {
                        // Bit formats go to the M area and all others to D, matching the area the
                        // allocators searched.
                        curTopic.ABoxObj = "M";
                    }
                    else
                    {
                        curTopic.ABoxObj = "D";
                    }
                    // Single settings are stored one-based; with no condition selected the index
                    // −1 is saved as Numtag "0", and a locked interval box saves empty text.
                    if (cmbxAddMode.SelectedIndex == 0)//添加模式--对象单条
                    {
                        curTopic.PublishMode = (cmbxPubMode.SelectedIndex + 1).ToString();//发布方式
                        curTopic.Triggermode = (cmbxTrigger.SelectedIndex + 1).ToString();//数据触发方式 
                        curTopic.Intervaltime = nbxPubTime.Text;//发布间隔时间                                                                
                        curTopic.Maxvalue = nbxMaxValue.Text;//最大值
                        curTopic.Minvalue = nbxMinValue.Text;//最小值
                        curTopic.Numtag = (cmbxValueTrigger.SelectedIndex + 1).ToString();//触发方式
                        if (chbxTimestamp.IsChecked == true)//时间戳
                        {
                            curTopic.Timestamp = "TRUE";
                        }
                        else
                        {
                            curTopic.Timestamp = "FALSE";
                        }
                        curTopic.Unit = tbxUnit.Text;//数据单位    
                    }
                    // Bulk commands store fixed values: trigger "3" with the typed interval when
                    // timed, otherwise "1" with "5"; Maxvalue "0", Minvalue "999999", Numtag "0"
                    // and Timestamp "TRUE".
                    if (cmbxAddMode.SelectedIndex == 1)//添加模式--对象多条
                    {
                        curTopic.PublishMode = (mScmbxPubMode.SelectedIndex + 1).ToString();//发布方式
                        if (mcmbxTrigger.SelectedIndex == 1)
                        {
                            curTopic.Triggermode = "3";//数据触发方式 
                            curTopic.Intervaltime = mSnbxPubTime.Text;//发布间隔时间                                                          
                        }
                        else
                        {
                            curTopic.Triggermode = "1";//数据触发方式 
                            curTopic.Intervaltime = "5";//发布间隔时间                                                          
                        }
                        curTopic.Maxvalue = "0";//最大值
                        curTopic.Minvalue = "999999";//最小值
                        curTopic.Numtag = "0";//触发方式
                        curTopic.Timestamp = "TRUE";//时间戳                               
                        curTopic.Unit = mStbxUnit.Text;//数据单位    
                    }
                    // Appending to the shared topic list makes the new command visible to later
                    // name checks and ABox allocations.
                    Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Add(curTopic);
                }
                else//修改
                {
                    #region === 修改 ===
                    // Editing writes straight onto ComDevObj; nothing is added to the list, and
                    // device connection fields are left as they were.
                    ComDevObj.ABoxOffset = aboxoffset;
                    ComDevObj.ObjectName = tbxOrdName.Text;//指令名称                 

                    #region = 增加只写属性2019-12-13 =
                    if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    {
                        ComDevObj.CmdType = "RO";
                    }
                    else
                    {
                        ComDevObj.CmdType = "RW";
                    }
                    #endregion
                    ComDevObj.DataFormat = cmbxDataFormat.Text.ToString();//数据类型
                    ComDevObj.ObjName = OrderPrtol.MapObjectName;//节点名称
                    ComDevObj.DeviceOffset = devOffset;//设备起始地址
                    ComDevObj.Num = objNum.ToString();//设备对象个数
                    ComDevObj.ShowObjName = cmbxDataObjName.Text;//对象名
                    string showObjNameOdr;
                    #region === 地址个位数问题 ===
                    if (OrderPrtol.StartValue != "0")
                    {
                        showObjNameOdr = cmbxDataObjName.Text.Replace(OrderPrtol.StartValue, "");
                    }
                    else
                    {
                        showObjNameOdr = cmbxDataObjName.Text;
                    }
                    #endregion
                    if (cmbxDevOffDeci.IsEnabled)
                    {
                        ComDevObj.ShowOffset = showObjNameOdr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
                    }
                    else
                    {
                        ComDevObj.ShowOffset = showObjNameOdr + "-" + tbxDevOffInt.Text.ToUpper();
                    }

                    // 数据类型
                    if (ComDevObj.DataFormat.ToUpper().Contains("BIT"))
                    {
                        ComDevObj.ABoxObj = "M";
                    }
                    else
                    {
                        ComDevObj.ABoxObj = "D";
                    }
                    // The type code and length are rewritten because a change of add mode or type
                    // changes both.
                    ComDevObj.ObjectType = GetMqttObjType();//Mqtt对象类型
                    ComDevObj.ObjectLength = objlength;//Mqtt对象长度



                    // The same single and bulk rules as for a new command are applied to the
                    // edited topic.
                    if (cmbxAddMode.SelectedIndex == 0)//添加模式--对象单条
                    {
                        ComDevObj.PublishMode = (cmbxPubMode.SelectedIndex + 1).ToString();//发布方式
                        ComDevObj.Triggermode = (cmbxTrigger.SelectedIndex + 1).ToString();//数据触发方式                                                      
                        ComDevObj.Intervaltime = nbxPubTime.Text;//发布间隔时间
                        ComDevObj.Maxvalue = nbxMaxValue.Text;//最大值
                        ComDevObj.Minvalue = nbxMinValue.Text;//最小值
                        ComDevObj.Numtag = (cmbxValueTrigger.SelectedIndex + 1).ToString();//触发方式
                        if (chbxTimestamp.IsChecked == true)//时间戳
                        {
                            ComDevObj.Timestamp = "TRUE";
                        }
                        else
                        {
                            ComDevObj.Timestamp = "FALSE";
                        }
                        ComDevObj.Unit = tbxUnit.Text;//数据单位    
                    }
                    if (cmbxAddMode.SelectedIndex == 1)//添加模式--对象多条
                    {
                        ComDevObj.PublishMode = (mScmbxPubMode.SelectedIndex + 1).ToString();//发布方式
                        if (mcmbxTrigger.SelectedIndex == 1)
                        {
                            ComDevObj.Triggermode = "3";//数据触发方式 
                            ComDevObj.Intervaltime = mSnbxPubTime.Text;//发布间隔时间                                                          
                        }
                        else
                        {
                            ComDevObj.Triggermode = "1";//数据触发方式 
                            ComDevObj.Intervaltime = "5";//发布间隔时间                                                          
                        }
                        ComDevObj.Maxvalue = "0";//最大值
                        ComDevObj.Minvalue = "999999";//最小值
                        ComDevObj.Numtag = "0";//触发方式
                        ComDevObj.Timestamp = "TRUE";//时间戳 
                        ComDevObj.Unit = mStbxUnit.Text;//数据单位    
                    }

                    #endregion
                }
                // The list page's selection handler is called with placeholder sender and args to
                // refresh it before the window closes; if anything here throws, the window stays
                // open, and in edit mode fields already written stay changed.
                object objSender = new object();
                RoutedEventArgs args = new RoutedEventArgs();
                S03DataMonit.Winself.ComDevOrder_Selected(objSender, args);//刷新DataGrid&导入Mqtt数据报文
                CloseCmdSetWin();//关闭
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }


        }
        #endregion
        #endregion
    }
}
