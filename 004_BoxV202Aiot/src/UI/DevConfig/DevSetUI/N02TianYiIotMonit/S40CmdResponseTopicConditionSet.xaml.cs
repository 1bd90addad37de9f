/*
 * Edits one command-response topic. The dialog shows a ComTopic passed in by the caller, lets the
 * user pick a device, data format, device object, start address, platform data type and trigger
 * settings, and then validates everything and writes it back into that same object. Choosing a
 * device loads its protocol XML, and each choice sets off the next: the device fills the Bit/Word
 * format list, the format fills object names and data types from the XML, and the object reads
 * address rules into the shared OrderPrtol node. A null Parent marks a new topic, and any other
 * value marks an edit. On OK the checks run in a fixed order, gateway memory in area M (bits) or D
 * (words) is allocated automatically or checked by hand, and the topic is moved into the selected
 * device's group.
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

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S40_CmdResponseTopic.xaml 的交互逻辑
    /// </summary>
    public partial class S40CmdResponseTopicConditionSet : Window
    {
        //--------------------------------------------------------------------
        public bool IsEdit = false;

        /// <summary>
        /// Topic being created or edited. InitShow reads it and BtnOK writes the results back into
        /// this same instance. A null Parent marks a new topic, and that test picks the branch in
        /// InitShow, in both AboxObjOffParse overloads and in the list removal on save.
        /// </summary>
        private Business.ConfigDoc.ComTopic ComTopicObj;        // 传入 的主题对象
        /// <summary>
        /// Filled once by InitShow from TopicParam.GetTotalDevice. The device combo holds only
        /// names, so cmbxDevNmae_SelectionChanged maps a name back to its object here, and the
        /// first match wins when names repeat.
        /// </summary>
        private List<Business.ConfigDoc.ComDevice> DeviceList;  // 天翼设备列表

        //--------------------------------------------------------------------
        // XML 文件实例化
        System.Xml.XmlDocument XmlProtocolObj = new System.Xml.XmlDocument();   // Xml协议文件对象（通信设备）

        //--------------------------------------------------------------------
        private Business.ConfigDoc.PrtolNode OrderPrtol = new Business.ConfigDoc.PrtolNode();

        /// <summary>
        /// Set only when a device name matches, and null until then. Its ProtocolFileName drives
        /// SiemensCheck, its MonitorTopicGroup drives the duplicate-name check, and MonitTopicAdd
        /// on it stores the saved topic.
        /// </summary>
        private Business.ConfigDoc.ComDevice ComDevObj;         // 实际选中的  设备对象

        /// <summary>
        /// Increment read at format level in DataObjNameRefresh. It is kept apart from
        /// OrderPrtol.Increment, which object-level values may overwrite. DevStartAddreRefresh
        /// reads the object-level increment and decimal places only while this is "1", which is
        /// also the value a missing attribute gives.
        /// </summary>
        private string DataFormatIncrement = "";                // 数据进制存放最大数量
        //--------------------------------------------------------------------

        public S40CmdResponseTopicConditionSet(Business.ConfigDoc.ComTopic comtopicobj)
        {
            // Builds the XAML controls first. The combo boxes stay empty here, and all filling
            // happens in InitShow once the Loaded event fires.
            InitializeComponent();
            // Only the reference is kept here; nothing is read from the topic until the window
            // loads.
            ComTopicObj = comtopicobj;
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// 显示 更新
        /// </summary> 
        private void InitShow()
        {
            // 是否开启自动分配
            if (Business.LoadParam.Init.IsAutoAllot)
            {
                // Status 0 and 2 are values of the SwitchButton control. The shared IsAutoAllot
                // setting decides whether the manual Abox offset row is visible, and BtnOK reads
                // the same setting to choose between the two AboxObjOffParse overloads.
                swbtnAutoallot.Status = 0;
                gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                swbtnAutoallot.Status = 2;
                gridAboxObj.Visibility = Visibility.Visible;
            }

            // Both service boxes are read-only in the XAML, and BtnOK writes neither of them back,
            // so they only show the topic's context.
            tbxServeType.Text = "指令下发响应";               // 服务类型 不可更改
            tbxServeId.Text = ComTopicObj.TianYiServeIdentifier;                // 服务类型 不可更改
            tbxOrdName.Text = ComTopicObj.CmdName;
            //--------------------------------
            // 天翼IoT设备列表更新
            DeviceList = Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTotalDevice();
            // Adding items does not select one, so the device cascade does not run until a
            // selection is set below.
            foreach (var dev in DeviceList)
            {
                this.cmbxDevNmae.Items.Add(dev.DeviceName);
            }

            // 新增主题
            if (ComTopicObj.Parent == null)
            {
                // Selecting the first device starts the whole cascade. The device handler loads
                // the protocol XML and selects Bit, the format handler fills the object names and
                // the Bit type list, and the object handler loads the address rules. A new topic
                // therefore starts from the first device with Bit and bool.
                cmbxDevNmae.SelectedIndex = 0;

                // A new topic may arrive with MqttType already set. Any type that does not convert
                // to bool switches the format to Word. That refresh puts Int32, float, double,
                // enum, string and date into the type list, so the selection below can find its
                // item.
                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    if (!ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).ToUpper().Contains("BOOL"))
                    {
                        cmbxObjFormat.SelectedIndex = 1;
                    }

                    // Sized strings cannot match an item directly: "Char[8]" converts to
                    // "string[8]", so any result containing string selects the plain string item.
                    // The length box keeps the 1 that the type handler sets.
                    if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                    {
                        cmbxMqttType.SelectedItem = "string";
                    }
                    else
                    {
                        // Example: "INT32S" converts to "Int32", which is an item of the Word
                        // list.
                        cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);
                    }
                }
            }
            // 编辑设备主题
            else
            {
                // Selecting the stored parent's device name runs the same cascade as for a new
                // topic. It loads that device's protocol before the stored format and object are
                // restored.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;

                // Format, object name and address are restored in the same order in which the
                // cascade fills them. Each object change clears the decimal combo and rechecks the
                // address box.
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                cmbxObjName.Text = ComTopicObj.ShowObjName;
                // ShowOffsetNum keeps the decimal part after a dot. "100.3" puts 100 in the
                // integer box and 3 in the decimal combo, while "1F" goes into the integer box
                // whole.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0, ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }


                // A stored "Char[16]" converts to "string[16]", so the plain string item is
                // chosen. The length is then taken from the device spelling: removing "Char[" and
                // "]" leaves "16". The length must be written after the selection, because the
                // type handler resets it to 1 when string is selected.
                if (ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType).Contains("string"))
                {
                    cmbxMqttType.SelectedItem = "string";
                    nbxMTypeLen.Text = ComTopicObj.MqttType.Replace("Char[", "").Replace("]", "");
                }
                else
                {
                    cmbxMqttType.SelectedItem = ConvertPeltaroTypeToTianYI(ComTopicObj.MqttType);
                }
            }

            //--------------------------------
            // 触发模式
            if (ComTopicObj.Triggermode == "ValueChange") cmbxTrigger.SelectedIndex = 0;
            else if (ComTopicObj.Triggermode == "Condition") cmbxTrigger.SelectedIndex = 1;
            else if (ComTopicObj.Triggermode == "FixTime") cmbxTrigger.SelectedIndex = 2;
            else if (ComTopicObj.Triggermode == "Instantly") cmbxTrigger.SelectedIndex = 3;

            // Setting SelectedIndex above runs CmbxTrigger_SelectionChanged, which fills defaults:
            // comparator index 1, limits 0 and 99999999999, and interval 5. The blocks below
            // replace those defaults with the stored values, so they must stay after the trigger
            // selection.
            if (cmbxTrigger.SelectedIndex == 1)
            {
                cmbxValueTrigger.IsEnabled = true;
                nbxMinValue.IsEnabled = true;
                nbxMaxValue.IsEnabled = true;

                // SizeRelation counts from 1 and the combo counts from 0. A stored "2" therefore
                // selects index 1, the second comparator, and BtnOK adds the 1 back.
                cmbxValueTrigger.SelectedIndex = Convert.ToInt32(ComTopicObj.SizeRelation) - 1;
                nbxMinValue.Number = Convert.ToDouble(ComTopicObj.Minvalue);
                nbxMaxValue.Number = Convert.ToDouble(ComTopicObj.Maxvalue);
            }
            else
            {
                // For every mode except Condition the comparator and limits are cleared and
                // disabled, so BtnOK saves empty min and max text.
                cmbxValueTrigger.IsEnabled = false;
                nbxMinValue.IsEnabled = false;
                nbxMaxValue.IsEnabled = false;

                cmbxValueTrigger.SelectedValue = null;
                nbxMinValue.Text = "";
                nbxMaxValue.Text = "";
            }

            // Only Condition and FixTime use a publish interval. ValueChange and Instantly leave
            // the box empty and disabled; BtnOK saves that as an empty Intervaltime and
            // PubTimeCheck skips it.
            if (cmbxTrigger.SelectedIndex != 0 && cmbxTrigger.SelectedIndex != 3)
            {
                nbxPubTime.IsEnabled = true;
                // The stored Intervaltime text is converted to a whole number of seconds for the
                // number box.
                nbxPubTime.Number = Convert.ToInt64(ComTopicObj.Intervaltime);
            }
            else
            {
                nbxPubTime.Text = "";
                nbxPubTime.IsEnabled = false;
            }

            //--------------------------------
            tbxNote.Text = ComTopicObj.Note;
        }

        /// <summary>
        /// 将设备的数据类型转为天翼平台的数据类型
        /// (输入INT32S->Int32,INT16S->enum,Char[n]->string[n])
        /// </summary>
        /// <param name="xinjetype"></param>
        /// <returns></returns>
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            // Normalises a type name to the platform spelling. Device and platform spellings map
            // to the same result, so a value that was already converted can pass through again.
            // "INT32S" and "Int32" both give "Int32", "INT64S" gives "date", and anything unknown
            // gives an empty string.
            if (string.IsNullOrEmpty(xinjetype))
                return "";
            else if (xinjetype == "INT32S" || xinjetype == "Int32")
            {
                return "Int32";
            }
            else if (xinjetype == "INT16S" || xinjetype == "enum")
            {
                return "enum";
            }
            else if (xinjetype == "Float" || xinjetype == "float")
            {
                return "float";
            }
            else if (xinjetype == "Double" || xinjetype == "double")
            {
                return "double";
            }
            else if (xinjetype == "BOOL" || xinjetype == "bool")
            {
                return "bool";
            }
            else if (xinjetype == "Char[]" || xinjetype.Contains("Char["))
            {
                // Only the prefix changes, so the length survives: "Char[10]" becomes
                // "string[10]". This test comes before the string test, so device spellings are
                // handled first.
                return xinjetype.Replace("Char", "string");
            }
            else if (xinjetype == "string" || xinjetype.Contains("string["))
            {
                // A platform string spelling, with or without a length, passes through unchanged.
                return xinjetype;
            }
            else if (xinjetype == "INT64S" || xinjetype == "date")
            {
                return "date";
            }
            else
                return "";
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// 窗口加载初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from InitShow stops the rest of the setup and is shown as a
                // message. The window stays open with whatever was filled in so far.
                InitShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 标题栏按键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            // Dispatches on the Name of the clicked rectangle; a name that matches no case does
            // nothing.
            switch (rec.Name)
            {
                case "recMinWin":
                    //最小化按键执行的代码
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    //最大化按键执行的代码
                    if (this.WindowState == WindowState.Maximized) this.WindowState = WindowState.Normal;
                    else this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    //关闭按键执行的代码
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 标题栏按下拖曳窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed by the time it runs.
                // The empty catch ignores that, so a quick click on the title bar does no harm.
                this.DragMove();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 使能更改颜色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbx = sender as TextBox;
                if (tbx.IsEnabled)
                {
                    tbx.Background = Brushes.Transparent;
                    tbx.BorderBrush = Brushes.Black;
                }
                else
                {
                    // A disabled box gets grey colours and loses its text, so disabling a box
                    // never leaves an old value on show.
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

        //--------------------------------------------------------------------
        /// <summary>
        /// 是否自动分配
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowStatue is read after the click to write the shared IsAutoAllot setting, which
            // InitShow reads on open and BtnOK reads on save. The manual offset row is shown only
            // when automatic allocation is off.
            if (swbtnAutoallot.ShowStatue)
            {
                Business.LoadParam.Init.IsAutoAllot = true;
                this.gridAboxObj.Visibility = Visibility.Hidden;
            }
            else
            {
                Business.LoadParam.Init.IsAutoAllot = false;
                this.gridAboxObj.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 选择设备更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // The combo holds device names as strings, so the selected text is matched against
                // DeviceList by name.
                var selected = cmbxDevNmae.SelectedItem.ToString();

                // Cleared first, so a name with no match leaves behind no device from an earlier
                // selection.
                ComDevObj = null;

                foreach (var dev in DeviceList)
                {
                    if (dev.DeviceName == selected)
                    {
                        ComDevObj = dev;
                        // 取得指定通信设备协议模板
                        XmlProtocolObj = Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }

                if (ComDevObj == null)
                {
                    // Thrown into the catch below, which only shows the message; the format list
                    // is then not rebuilt for this selection.
                    throw new Exception("通信设备匹配失败！");
                }

                // 刷新数据格式
                cmbxObjFormat.Items.Clear();
                // The format list is always Bit and Word, whatever the protocol offers.
                // DataObjNameRefresh then looks up an XML element with exactly the chosen name.
                cmbxObjFormat.Items.Add("Bit");
                cmbxObjFormat.Items.Add("Word");

                // Selecting Bit runs the format handler again, this time with a value, which fills
                // the object names and data types for the new device.
                cmbxObjFormat.SelectedIndex = 0;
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
            // Any failure, such as no format being selected, is swallowed and leaves the type list
            // empty.
            try
            {
                // Clearing the types runs the type handler with no selection; the null error that
                // causes there is swallowed there.
                cmbxMqttType.Items.Clear();
                // Bit data can only be bool, so the list holds that one item and is locked. Word
                // offers the six platform types, and GetPLCObjNum has a size for each of them on
                // Word.
                if (cmbxObjFormat.SelectedValue.ToString().ToUpper() == "BIT")
                {
                    cmbxMqttType.Items.Add("bool");
                    cmbxMqttType.IsEnabled = false;
                }
                else
                {
                    cmbxMqttType.IsEnabled = true;

                    cmbxMqttType.Items.Add("Int32");
                    cmbxMqttType.Items.Add("float");
                    cmbxMqttType.Items.Add("double");
                    cmbxMqttType.Items.Add("enum");
                    cmbxMqttType.Items.Add("string");
                    cmbxMqttType.Items.Add("date");
                }

                // Selecting the first item runs cmbxMqttType_SelectionChanged, which sets up the
                // string length box to match.
                cmbxMqttType.SelectedIndex = 0;

                return;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 刷新数据对象
        /// </summary>
        private void DataObjNameRefresh()
        {
            // The old object names go first. The clear also runs the object handler with nothing
            // selected, and its per-node catches absorb the null.
            cmbxObjName.Items.Clear();

            //-----------------------
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                // All formats sit as child elements of /Info/DataFormat. Each is named like a
                // format item (Bit, Word) and holds one child element per device object.
                System.Xml.XmlNode Data_Node = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                // The chosen format is recorded on OrderPrtol together with the rules read below.
                // The remaining address rules are filled in per object later, in
                // DevStartAddreRefresh.
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();

                foreach (System.Xml.XmlNode xnf in Data_Node)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == xnf.Name)
                        {
                            // 获得递增量
                            try
                            {
                                // Reading an absent attribute returns null, so its Value throws
                                // and each catch below installs a default: increment 1, 7 decimal
                                // places, 99999 objects per command and an object scale of 2.
                                OrderPrtol.Increment = xnf.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // Snapshot of the format-level increment. Later object selections
                            // compare against it, not against OrderPrtol.Increment, which they may
                            // overwrite.
                            DataFormatIncrement = OrderPrtol.Increment;

                            // 最大小数位数
                            try
                            {
                                OrderPrtol.MaxDecimalNum = xnf.Attributes["maxDecimalNum"].Value;

                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }

                            // 最大操作数
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = xnf.Attributes["maxNumOneCmd"].Value;

                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }

                            try
                            {
                                // When a maxnum2 attribute exists it replaces the value just read.
                                // When it is absent, the catch keeps maxNumOneCmd or its default.
                                // PLCObjNumCheck compares object counts against the result.
                                OrderPrtol.MaxNumOneCmd = xnf.Attributes["maxnum2"].Value;

                            }
                            catch
                            {

                            }
                            ////-----------------------------------------------------------------------
                            // 新建对象
                            try
                            {
                                OrderPrtol.ObjectNumScale = xnf.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }

                            foreach (System.Xml.XmlNode cobj in xnf)
                            {
                                // All data-block children collapse into one DB entry: elements DB0
                                // and DB1 show as a single DB, and the block number is typed into
                                // tbxDBOffset instead. Other children are listed by their element
                                // names.
                                if (cobj.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(cobj.Name);
                                }
                            }
                            // Only the first element named like the format is used.
                            break;
                        }
                    }
                    catch
                    {

                    }

                }

                // Selecting the first object runs CmbxDataObjName_SelectionChanged, so the address
                // rules for that object load at once.
                cmbxObjName.SelectedIndex = 0;
            }

            // Data types are refreshed after the objects, even when no protocol or format is
            // available, so the type list always follows the current format.
            RefreshMDataType();
        }

        /// <summary>
        /// Returns whether the typed start address lies inside the object's range. The check
        /// applies only when both ValueMin and ValueMax are set. A missing ValueMax reads as empty,
        /// so objects without one accept any address.
        /// </summary>
        private bool CheckDevOffInt()
        {
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The text is converted with SysConvert using the object's ViewPower radix and
                // compared with ShowValueMin and ShowValueMax. Text that cannot be converted
                // throws to the caller.
                long tempget = Convert.ToInt64(Business.ConfigDoc.PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));

                if (OrderPrtol.ShowValueMin <= tempget && tempget <= OrderPrtol.ShowValueMax) return true;
                else
                {
                    // An address outside the range is replaced by the object's StartValue. The box
                    // therefore never keeps an out-of-range value, even when the caller ignores
                    // the result.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Returns true when the typed text holds a character outside the digits of the current
        /// radix. The preview handler stores this in e.Handled, so true rejects the keystroke.
        /// </summary>
        private bool CheckDevOffInput(string strinput)
        {
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9]");
            // ViewPower 8 allows 0 to 7, 16 allows hex digits in either case, and 10 or anything
            // else allows 0 to 9. Example: with ViewPower 16, typing G is rejected and typing f is
            // accepted.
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
                    re = new System.Text.RegularExpressions.Regex("[^0-9]");
                    break;
            }

            return re.IsMatch(strinput);
        }
        /// <summary>
        /// 刷新  地址  QVT区分
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Name of the XML object element to look up for the current selection. It is DB0 for
            // data blocks; otherwise it is taken from the selected item inside the loop.
            string objname = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                // Every DB entry uses the rules of the DB0 element, and the block number goes into
                // the extra box shown here. That box shares the address input filter and focus
                // check, so block numbers are limited to the digits of the current radix.
                tbxDBOffset.Visibility = Visibility.Visible;
                objname = "DB0";
            }
            else
                tbxDBOffset.Visibility = Visibility.Hidden;

            // 刷新控件
            cmbxDevOffDeci.Items.Clear();


            if (XmlProtocolObj != null)
            {
                System.Xml.XmlNode Data_Node = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");

                foreach (System.Xml.XmlNode xnf in Data_Node)
                {
                    try
                    {
                        // With nothing selected, ToString throws and the per-node catch skips that
                        // node, so no rules change.
                        if (objname != "DB0")
                            objname = cmbxObjName.SelectedItem.ToString();

                        // Only the format element whose name equals the current format is
                        // searched.
                        if (cmbxObjFormat.SelectedValue.ToString() == xnf.Name)
                        {
                            foreach (System.Xml.XmlNode cobj in xnf)
                            {
                                // If no child carries this name, OrderPrtol keeps the rules of the
                                // previous object.
                                if (cobj.Name == objname)
                                {
                                    // 获得递增量
                                    if (DataFormatIncrement == "1")    // 没设置进制时
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = cobj.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = cobj.Attributes["maxDecimalNum"].Value;

                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }

                                    }

                                    try
                                    {
                                        // Each rule below comes from a child element of the
                                        // object. A missing element makes SelectSingleNode return
                                        // null, and the catch then uses a default: radix 10, start
                                        // value 0, writable, the element's own name as map name,
                                        // minimum 0 and no maximum.
                                        OrderPrtol.ViewPower = cobj.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }

                                    try
                                    {
                                        OrderPrtol.StartValue = cobj.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }

                                    try
                                    {
                                        OrderPrtol.ReadOnly = cobj.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }

                                    try
                                    {
                                        // The name attribute of MapObject is what GetPlcObjName
                                        // stores as the device object name, so an object can be
                                        // shown under one name and saved under another.
                                        OrderPrtol.MapObjectName = cobj.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = cobj.Name;
                                    }

                                    try
                                    {
                                        OrderPrtol.ValueMin = cobj.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = cobj.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty maximum switches off the range check in
                                        // CheckDevOffInt for this object.
                                        OrderPrtol.ValueMax = "";
                                    }

                                    break;
                                }
                            }

                            // Rechecks the address already in the box against the new object's
                            // range. The result is not needed here, because an out-of-range value
                            // is reset to StartValue inside the call.
                            CheckDevOffInt();

                            // Only an increment of 0.1 gives addresses a decimal part. The combo
                            // then lists 0 up to MaxDecimalNum inclusive, so the default of 7
                            // gives eight items, 0 to 7, with 0 selected. Other increments leave
                            // it empty and disabled, and GetShowObjName then leaves out the
                            // decimal part.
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
                            // Stops once the matching format element has been handled.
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
        /// 刷新数据类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rebuilds object names, address rules and data types for the new format before
                // the area label is set.
                DataObjNameRefresh();         // 刷新数据格式

                if (cmbxObjFormat.SelectedValue != null)
                {
                    // Bit data lives in area M of gateway memory and everything else in D. BtnOK
                    // sets ABoxObj by the same rule, so the label shows the area that the manual
                    // offset refers to.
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
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 刷新数据对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each object change reloads the radix, start value, range and decimal places, and
                // rechecks the typed address.
                DevStartAddreRefresh();         // 刷新地址
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 设置协议偏移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Serves both the start address box and the DB number box, keyed on the current
                // ViewPower.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 失去焦点时检查起始地址
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs for its side effect: an out-of-range address is replaced by StartValue when
                // the box loses focus. The DB box raises this as well, so it rechecks the start
                // address rather than the block number.
                CheckDevOffInt();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 备注文本更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// 设备指令类型为String长度选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only string needs a length. Choosing it starts the length at 1; any other type
                // clears and disables the box. While the list is being cleared SelectedItem is
                // null, and the exception that causes is swallowed.
                if (cmbxMqttType.SelectedItem.ToString() == "string")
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
            catch (Exception)
            {


            }
        }

        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The comparator and limits are changed only once a data type is selected.
                // Condition enables them with defaults: the second comparator, minimum 0 and
                // maximum 99999999999. Other modes clear and disable them.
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

                // Condition and FixTime need a publish interval. An empty box gets 5 seconds, and
                // a value already there is kept when switching between those two modes.
                // ValueChange and Instantly clear and disable the interval.
                if (cmbxTrigger.SelectedIndex != 0 && cmbxTrigger.SelectedIndex != 3)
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
            catch
            {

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
            }
            catch
            {

            }
        }


        //--------------------------------------------------------------------
        // 指令参数检查

        /// <summary>
        /// 指令名检查
        /// </summary>
        private void OrdNameCheck()
        {
            // Checks run in this order: not empty, allowed characters, at most 20 bytes as counted
            // by GetByteLength, not purely numeric, and unique among the selected device's topics.
            // Every failure throws with a bilingual message, which BtnOK shows before it stops.
            if (tbxOrdName.Text.Length > 0)
            {
                // The character rule lives in StringFormat.IsChineseName03; failing it raises the
                // allowed-characters message from the else branch.
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    else if (String.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }

                    // 编辑命令
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName)
                        return;

                    // 检查纯数字
                    var num = UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic.CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    // An empty result from GetDelIndexName is treated as a purely numeric name.
                    // This check and the duplicate scan are skipped only for an edited topic that
                    // keeps its CmdName on its own device, which returns earlier. That way an
                    // edited topic is not rejected as a duplicate of itself.
                    if (string.IsNullOrEmpty(num))
                        throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    // Duplicates are looked up only in the selected device's MonitorTopicGroup,
                    // with an exact, case-sensitive comparison.
                    foreach (var com in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == com.CmdName)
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
            // Runs the same range check as on focus loss. An out-of-range address is reset to
            // StartValue and reported as out of bounds.
            if (!CheckDevOffInt()) throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }
        /// <summary>
        /// 实际对象数量检查
        /// </summary>
        /// <returns></returns>
        private int GetPLCObjNum()
        {
            // Counts how many device objects of the chosen format one value takes up. With the Bit
            // and Word formats: bool on Bit is 1, enum on Word is 1, Int32 or float on Word is 2,
            // double or date on Word is 4, and string is the entered length.
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string ty = cmbxMqttType.SelectedValue.ToString();                                          // 数据类型

                if (ty == "bool" || ty == "INT8U" || ty == "INT8S") return 1;
                else if (ty == "INT16U" || ty == "enum")
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE")) return 2;
                    else return 1;
                }
                else if (ty == "INT32U" || ty == "Int32" || ty == "float")
                {
                    // Example: float on Word gives 2. A format missing from the switch breaks out
                    // and reaches the final throw.
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                        default: break;
                    }
                }
                else if (ty == "date" || ty == "double")                // 兼容 UA server readdata 中 case (int)T40Cmd.MsgType.double_be: 类型
                {
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8;
                        case "WORD": return 4;
                        case "DWORD": return 2;
                        default: break;
                    }
                }
                else if (ty == "string")
                {
                    // For strings the length itself is the count. Lengths outside 1 to 100 throw,
                    // so a length of 0 fails here.
                    int num = Convert.ToInt32(nbxMTypeLen.Number);

                    if (num < 1 || num > 100) throw new Exception("string取值长度为1-100，请重新填写！");

                    return num;
                }
            }

            // Reached when no type is selected or when the type and format pair has no size.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }
        /// <summary>
        /// 实际对象数量检查	
        /// </summary>
        private void PLCObjNumCheck()
        {
            // The count is compared with MaxNumOneCmd from the protocol. A 50-character string
            // against a limit of 32 is rejected, while the default of 99999 accepts every size
            // this dialog can produce.
            int plccout = GetPLCObjNum();
            if (plccout > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            // When the DB box is shown, its text must convert to an unsigned 32-bit number. Empty
            // text or hex letters make Convert throw, and BtnOK reports that as a format error.
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                uint adress = Convert.ToUInt32(tbxDBOffset.Text);

            }

        }

        /// <summary>
        /// 检查条件设置关系合理性
        /// </summary>
        private void MinMaxCheck()
        {
            // Only Condition uses the limits, and equal minimum and maximum values pass.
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
            // Checked only while the interval box is enabled, that is, for Condition and FixTime.
            // The interval must then be 1 to 65535 seconds inclusive.
            if (nbxPubTime.IsEnabled)
            {
                if (nbxPubTime.Number >= 1 && nbxPubTime.Number <= 65535) return;

                else throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }

        /// <summary>
        /// 指令备注检查
        /// </summary>
        private void OrderNoteCheck()
        {
            if (tbxNote.IsVisible)
            {
                // A single dash is accepted with no further checks. Any other note must pass
                // IsXMLDocStr and be at most 20 bytes as counted by GetByteLength.
                if (tbxNote.Text == "-") return;

                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));

                if (StringFormat.GetByteLength(tbxNote.Text) > 20) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// 西门子匹配检查
        /// </summary>
        private void SiemensCheck()
        {
            // Applies only when the device's protocol file name contains the text SIEMENS in any
            // letter case.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                // The type compared here is the device spelling from GetMqttObjType mapped back to
                // the combo's name. Word accepts only types containing INT16U or enum, DWORD only
                // those containing INT32U, Int32 or float, and other formats pass.
                string mqtotype = ConvertPeltaroTypeToTianYI(GetMqttObjType());
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!mqtotype.Contains("INT16U") && !mqtotype.Contains("enum"))
                    { throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match")); }
                }

                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!mqtotype.Contains("INT32U") && !mqtotype.Contains("Int32") && !mqtotype.Contains("float"))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// 解析地址设置
        /// </summary>
        private string ParseOffAddr()
        {
            // Turns the typed start address into the stored offset string. The address is
            // converted with SysConvert in the object's radix, rebased from StartValue and shifted
            // by ValueMin.
            string tempstr = tbxDevOffInt.Text;

            string tempget = Business.ConfigDoc.PrtolNode.SysConvert(tempstr, OrderPrtol.ViewPower);
            // With a non-zero StartValue the offset counts from it: StartValue 1, ValueMin 0 and a
            // typed 5 give 5 - 1 + 0 = 4. No decimal part is added on this path.
            if (OrderPrtol.StartValue != "0")
            {
                string tempsrt = Business.ConfigDoc.PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);

                long temsi = Convert.ToInt64(tempget) - Convert.ToInt64(tempsrt);

                return (temsi + (Convert.ToInt64(OrderPrtol.ValueMin))).ToString();
            }
            else
            {
                // With StartValue 0 the address is shifted by ValueMin only: a typed 20 with
                // ValueMin 100 gives "120", and with increment 0.1 and decimal 3 selected it gives
                // "120.3".
                string temad = (Convert.ToInt64(tempget) + (Convert.ToInt64(OrderPrtol.ValueMin))).ToString();

                if (OrderPrtol.Increment == "0.1") return temad + "." + cmbxDevOffDeci.Text;      // 补回小数位
                else return temad;
            }
        }


        private string GetMqttCount()
        {
            // Every value built here counts as one. The result feeds MqttNum of the probe topics
            // that size gateway memory, and BtnOK stores the same "1".
            return "1";
        }

        //--------------------------------
        /// <summary>
        /// 将天翼IoT的数据类型转为设备的数据类型
        /// (输入Int32->INT32S,enum->INT16S,float->Float,double->Double,string[n]->Char[n])
        /// </summary>
        /// <param name="tianyitype"></param>
        /// <returns></returns>
        private static string ConvertTianYITypeToPeltaro(string tianyitype)
        {
            // Inverse of ConvertPeltaroTypeToTianYI: platform and device spellings both map to
            // the device spelling. "enum" and "INT16S" give "INT16S", "date" gives "INT64S", and
            // unknown names give an empty string.
            if (string.IsNullOrEmpty(tianyitype))
                return "";
            else if (tianyitype == "Int32" || tianyitype == "INT32S")
            {
                return "INT32S";
            }
            else if (tianyitype == "enum" || tianyitype == "INT16S")
            {
                return "INT16S";
            }
            else if (tianyitype == "float" || tianyitype == "Float")
            {
                return "Float";
            }
            else if (tianyitype == "double" || tianyitype == "Double")
            {
                return "Double";
            }
            else if (tianyitype == "bool" || tianyitype == "BOOL")
            {
                return "BOOL";
            }
            else if (tianyitype == "string" || tianyitype.Contains("string["))
            {
                // The bare platform string becomes "Char", and "string[8]" becomes "Char[8]";
                // GetMqttObjType adds the length to the bare form.
                return tianyitype.Replace("string", "Char");
            }
            else if (tianyitype == "Char[]" || tianyitype.Contains("Char["))
            {
                return tianyitype;
            }
            else if (tianyitype == "date" || tianyitype == "INT64S")
            {
                return "INT64S";
            }
            else
                return "";
        }
        //--------------------------------
        // 指令参数构建
        /// <summary>
        /// 指令数据类型转换
        /// </summary>
        /// <returns></returns>
        private string GetMqttObjType()
        {
            // Converts the selected platform type to the device spelling stored as MqttType.
            // Strings take their length from the length box: string with length 16 gives
            // "Char[16]", float gives "Float" and bool gives "BOOL".
            string ColType = ConvertTianYITypeToPeltaro(cmbxMqttType.SelectedValue.ToString());

            if (ColType.Contains("Char")) return "Char[" + nbxMTypeLen.Number.ToString() + "]";
            else return ColType;
        }

        /// <summary>
        /// 分配Abox对象站号（字符串位偏移）
        /// </summary>
        private string AboxObjOffParse()
        {
            // Picks a gateway memory offset automatically. Bit topics live in area M and all
            // others in D, and each area is handled on its own. The usual result is one past the
            // highest end address used in that area, and never below 10. When that would pass
            // ABoxMaxAddr, the method searches the gaps between existing topics instead. Any
            // failure is rethrown with a data-processing prefix.
            try
            {
                // All monitor topics of the configuration are read, not only those of the selected
                // device, so offsets do not collide across devices.
                List<Business.ConfigDoc.ComTopic> totaltopiclist = Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                // New topics take this first branch. An edited topic may keep its current offset,
                // which the else branch handles.
                if (ComTopicObj.Parent == null)
                {
                    if (totaltopiclist.Count > 0)
                    {
                        // The probe topics below set offset, format, type and count before
                        // ABoxEndAdder and NumABox are read from them.
                        int maxAddr = 0;

                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                            {
                                if (com.ABoxObj == "M" && com.ABoxEndAdder > maxAddr)
                                {
                                    maxAddr = com.ABoxEndAdder;
                                }
                            }

                            // 防止Abox对象布置为0
                            if (maxAddr <= 9) return "10";

                            // Offsets start at 10: when the area is used no higher than 9, 10 is
                            // returned at once. Otherwise a probe placed right after the highest
                            // end address shows whether the value still fits below ABoxMaxAddr.
                            // Example: M topics ending at 30 and 45 give a candidate of 46.
                            Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                            newd.ABoxObj = "M";
                            newd.ObjFormat = "Bit";
                            newd.MqttType = GetMqttObjType();
                            newd.MqttNum = GetMqttCount();
                            newd.ABoxOffset = (maxAddr + 1).ToString();

                            // Past ABoxMaxAddr, the gaps are searched instead. The list gets a
                            // placeholder at offset 9, so the space from 10 upward is also a
                            // candidate, plus copies of every topic in the same area.
                            if (newd.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                            {
                                // 异常寄存器占用 10区
                                List<Business.ConfigDoc.ComTopic> temptopiclist = new List<Business.ConfigDoc.ComTopic>();

                                Business.ConfigDoc.ComTopic newd3 = new Business.ConfigDoc.ComTopic();
                                newd3.ABoxObj = "M";
                                newd3.ObjFormat = "Bit";
                                newd3.ABoxOffset = "9";
                                newd3.MqttType = "bool";
                                newd3.MqttNum = "1";
                                temptopiclist.Add(newd3);

                                foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                {
                                    if (com.ABoxObj == "M")
                                    {
                                        Business.ConfigDoc.ComTopic newd2 = new Business.ConfigDoc.ComTopic();
                                        newd2.ABoxObj = com.ABoxObj;
                                        newd2.ObjFormat = com.ObjFormat;
                                        newd2.ABoxOffset = com.ABoxOffset;
                                        newd2.MqttType = com.MqttType;
                                        newd2.MqttNum = com.MqttNum;
                                        temptopiclist.Add(newd2);
                                    }
                                }

                                // Sorted with ComTopic's own comparison before neighbouring
                                // entries are compared.
                                temptopiclist.Sort();

                                for (int i = 0; i < temptopiclist.Count - 1; i++)
                                {
                                    // A gap counts only when the distance from one end address to
                                    // the next start address is larger than NumABox. An end of 20
                                    // and a next start of 40 give 20, which beats a NumABox of 4,
                                    // so 21 is returned: the first fitting gap in list order.
                                    int spacenum = temptopiclist[i + 1].ABoxStartAdder - temptopiclist[i].ABoxEndAdder;
                                    if (spacenum > newd.NumABox)
                                    {
                                        return (temptopiclist[i].ABoxEndAdder + 1).ToString();      // 取的较小值
                                    }
                                }

                                // When no scanned pair leaves a gap large enough, the area counts
                                // as full.
                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (maxAddr + 1).ToString();
                        }
                        else
                        {
                            // The word branch repeats the bit search for area D. Its placeholder
                            // at offset 9 is a Word of type enum, and the probe keeps the chosen
                            // format.
                            foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                            {
                                if (com.ABoxObj == "D" && com.ABoxEndAdder > maxAddr)
                                {
                                    maxAddr = com.ABoxEndAdder;
                                }
                            }

                            // 防止Abox对象布置为0
                            if (maxAddr <= 9) return "10";

                            Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                            newd.ABoxObj = "D";
                            newd.ObjFormat = cmbxObjFormat.Text;
                            newd.MqttType = GetMqttObjType();
                            newd.MqttNum = GetMqttCount();
                            newd.ABoxOffset = (maxAddr + 1).ToString();

                            if (newd.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                            {
                                // 异常寄存器占用 10区
                                List<Business.ConfigDoc.ComTopic> temptopiclist = new List<Business.ConfigDoc.ComTopic>();

                                Business.ConfigDoc.ComTopic newd3 = new Business.ConfigDoc.ComTopic();
                                newd3.ABoxObj = "D";
                                newd3.ObjFormat = "Word";
                                newd3.ABoxOffset = "9";
                                newd3.MqttType = "enum";
                                newd3.MqttNum = "1";
                                temptopiclist.Add(newd3);

                                foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                {
                                    if (com.ABoxObj == "D")
                                    {
                                        Business.ConfigDoc.ComTopic newd2 = new Business.ConfigDoc.ComTopic();
                                        newd2.ABoxObj = com.ABoxObj;
                                        newd2.ObjFormat = com.ObjFormat;
                                        newd2.ABoxOffset = com.ABoxOffset;
                                        newd2.MqttType = com.MqttType;
                                        newd2.MqttNum = com.MqttNum;
                                        temptopiclist.Add(newd2);
                                    }
                                }

                                temptopiclist.Sort();

                                for (int i = 0; i < temptopiclist.Count - 1; i++)
                                {
                                    int spacenum = temptopiclist[i + 1].ABoxStartAdder - temptopiclist[i].ABoxEndAdder;
                                    if (spacenum > newd.NumABox)
                                    {
                                        return (temptopiclist[i].ABoxEndAdder + 1).ToString();      // 取的较小值
                                    }
                                }

                                throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                            }
                            else
                                return (maxAddr + 1).ToString();
                        }
                    }
                    else
                    {
                        return "10";
                    }
                }
                else
                {
                    // Editing: a probe with the new format and type is compared with the stored
                    // topic. If it needs no more space and the format is unchanged, the topic
                    // keeps its current offset, so shrinking or saving without changes never moves
                    // it.
                    Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                    newd.ObjFormat = cmbxObjFormat.Text;
                    newd.MqttType = GetMqttObjType();
                    newd.MqttNum = GetMqttCount();

                    if (newd.NumABox <= ComTopicObj.NumABox && newd.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    else
                    {
                        // The topic being edited is itself in the list, so more than one entry is
                        // needed before other topics can bound the search; otherwise 10 is
                        // returned.
                        if (totaltopiclist.Count > 1)
                        {
                            int maxAddr = 0;

                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                {
                                    // The edited topic is left out of the maximum, both by
                                    // reference and by its own end address, so its old slot can be
                                    // reused. While it is in M any other topic ending at that same
                                    // address is skipped as well.
                                    if (com.ABoxObj == "M" && com.ABoxEndAdder > maxAddr && com != ComTopicObj)
                                    {
                                        if (ComTopicObj.ABoxObj != "M" || com.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxAddr = com.ABoxEndAdder;
                                        }
                                    }
                                }

                                // 防止Abox对象布置为0
                                if (maxAddr <= 9) return "10";

                                newd.ABoxObj = "M";
                                newd.ObjFormat = "Bit";
                                newd.MqttType = GetMqttObjType();
                                newd.MqttNum = GetMqttCount();
                                newd.ABoxOffset = (maxAddr + 1).ToString();

                                if (newd.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    // 异常寄存器占用 10区
                                    List<Business.ConfigDoc.ComTopic> temptopiclist = new List<Business.ConfigDoc.ComTopic>();

                                    Business.ConfigDoc.ComTopic newd3 = new Business.ConfigDoc.ComTopic();
                                    newd3.ABoxObj = "M";
                                    newd3.ObjFormat = "Bit";
                                    newd3.ABoxOffset = "9";
                                    newd3.MqttType = "bool";
                                    newd3.MqttNum = "1";
                                    temptopiclist.Add(newd3);

                                    foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                    {
                                        // The gap list likewise leaves out the edited topic, so
                                        // its old space counts as free.
                                        if (com.ABoxObj == "M" && com != ComTopicObj)
                                        {
                                            Business.ConfigDoc.ComTopic newd2 = new Business.ConfigDoc.ComTopic();
                                            newd2.ABoxObj = com.ABoxObj;
                                            newd2.ObjFormat = com.ObjFormat;
                                            newd2.ABoxOffset = com.ABoxOffset;
                                            newd2.MqttType = com.MqttType;
                                            newd2.MqttNum = com.MqttNum;
                                            temptopiclist.Add(newd2);
                                        }
                                    }

                                    temptopiclist.Sort();

                                    for (int i = 0; i < temptopiclist.Count - 1; i++)
                                    {
                                        int spacenum = temptopiclist[i + 1].ABoxStartAdder - temptopiclist[i].ABoxEndAdder;
                                        if (spacenum > newd.NumABox)
                                        {
                                            return (temptopiclist[i].ABoxEndAdder + 1).ToString();      // 取的较小值
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                    return (maxAddr + 1).ToString();
                            }
                            else
                            {
                                // In area D only the end-address test keeps the edited topic out
                                // of the maximum.
                                foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                {
                                    if (com.ABoxObj == "D" && com.ABoxEndAdder > maxAddr)
                                    {
                                        if (ComTopicObj.ABoxObj != "D" || com.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxAddr = com.ABoxEndAdder;
                                        }
                                    }
                                }

                                // 防止Abox对象布置为0
                                if (maxAddr <= 9) return "10";

                                newd.ABoxObj = "D";
                                newd.ObjFormat = cmbxObjFormat.Text;
                                newd.MqttType = GetMqttObjType();
                                newd.MqttNum = GetMqttCount();
                                newd.ABoxOffset = (maxAddr + 1).ToString();

                                if (newd.ABoxEndAdder > Business.LoadParam.Init.ABoxMaxAddr)
                                {
                                    // 异常寄存器占用 10区
                                    List<Business.ConfigDoc.ComTopic> temptopiclist = new List<Business.ConfigDoc.ComTopic>();

                                    Business.ConfigDoc.ComTopic newd3 = new Business.ConfigDoc.ComTopic();
                                    newd3.ABoxObj = "D";
                                    newd3.ObjFormat = "Word";
                                    newd3.ABoxOffset = "9";
                                    newd3.MqttType = "enum";
                                    newd3.MqttNum = "1";
                                    temptopiclist.Add(newd3);

                                    foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                                    {
                                        if (com.ABoxObj == "D" && com != ComTopicObj)
                                        {
                                            Business.ConfigDoc.ComTopic newd2 = new Business.ConfigDoc.ComTopic();
                                            newd2.ABoxObj = com.ABoxObj;
                                            newd2.ObjFormat = com.ObjFormat;
                                            newd2.ABoxOffset = com.ABoxOffset;
                                            newd2.MqttType = com.MqttType;
                                            newd2.MqttNum = com.MqttNum;
                                            temptopiclist.Add(newd2);

                                        }
                                    }

                                    temptopiclist.Sort();

                                    for (int i = 0; i < temptopiclist.Count - 1; i++)
                                    {
                                        int spacenum = temptopiclist[i + 1].ABoxStartAdder - temptopiclist[i].ABoxEndAdder;
                                        if (spacenum > newd.NumABox)
                                        {
                                            return (temptopiclist[i].ABoxEndAdder + 1).ToString();      // 取的较小值
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }
                                else
                                    return (maxAddr + 1).ToString();
                            }
                        }
                        else
                        {
                            return "10";
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Every failure, including the out-of-space message, comes out with the
                // data-processing prefix. BtnOK puts its format-checking prefix in front, so both
                // appear in the message.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }

        }


        /// <summary>
        /// 分配Abox对象站号（字偏移）
        /// </summary>
        private string AboxObjOffParse(long objaddr)
        {
            // Checks a hand-entered offset. It must lie in 0 to 99999, and the range it would take
            // up must not overlap any topic in the same area: M for Bit, D otherwise. A free
            // offset is returned unchanged.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围" + 0 + "-" + 99999, "Fill in address " + 0 + "-" + 99999 + " beyond specified range"));
            }

            try
            {
                // As in automatic allocation, the topics of all devices are checked.
                List<Business.ConfigDoc.ComTopic> totaltopiclist = Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                if (ComTopicObj.Parent == null)
                {
                    if (totaltopiclist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The probe gets the chosen format, type and count, so its end address
                            // covers the whole value.
                            Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                            newd.ObjFormat = cmbxObjFormat.Text;
                            newd.MqttType = GetMqttObjType();
                            newd.MqttNum = GetMqttCount();
                            newd.ABoxOffset = objaddr.ToString();

                            foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                            {
                                if (com.ABoxObj == "M")
                                {
                                    // Together the four tests catch every overlap: the new start
                                    // inside an existing range, the new end inside it, or an
                                    // existing start or end inside the new range. Example: with an
                                    // existing topic at 100 to 103, a request for 102 to 103 fails
                                    // the first test and 98 to 101 fails the second.
                                    if (com.ABoxStartAdder <= newd.ABoxStartAdder && newd.ABoxStartAdder <= com.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (com.ABoxStartAdder <= newd.ABoxEndAdder && newd.ABoxEndAdder <= com.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newd.ABoxStartAdder <= com.ABoxStartAdder && com.ABoxStartAdder <= newd.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newd.ABoxStartAdder <= com.ABoxEndAdder && com.ABoxEndAdder <= newd.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }

                            return objaddr.ToString();
                        }
                        else
                        {
                            Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                            newd.ObjFormat = cmbxObjFormat.Text;
                            newd.MqttType = GetMqttObjType();
                            newd.MqttNum = GetMqttCount();
                            newd.ABoxOffset = objaddr.ToString();
                            foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                            {
                                // 与指定字对象 区分开
                                if (com.ABoxObj == "D")
                                {
                                    if (com.ABoxStartAdder <= newd.ABoxStartAdder && newd.ABoxStartAdder <= com.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (com.ABoxStartAdder <= newd.ABoxEndAdder && newd.ABoxEndAdder <= com.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newd.ABoxStartAdder <= com.ABoxStartAdder && com.ABoxStartAdder <= newd.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (newd.ABoxStartAdder <= com.ABoxEndAdder && com.ABoxEndAdder <= newd.ABoxEndAdder)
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
                        // With no topics at all, any offset within the range is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                        newd.ObjFormat = cmbxObjFormat.Text;
                        newd.MqttType = GetMqttObjType();
                        newd.MqttNum = GetMqttCount();
                        newd.ABoxOffset = objaddr.ToString();

                        foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                        {
                            // When editing, the edited topic itself is skipped, so it does not
                            // collide with its own current slot.
                            if (com.ABoxObj == "M" && ComTopicObj != com)
                            {
                                if (com.ABoxStartAdder <= newd.ABoxStartAdder && newd.ABoxStartAdder <= com.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (com.ABoxStartAdder <= newd.ABoxEndAdder && newd.ABoxEndAdder <= com.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newd.ABoxStartAdder <= com.ABoxStartAdder && com.ABoxStartAdder <= newd.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newd.ABoxStartAdder <= com.ABoxEndAdder && com.ABoxEndAdder <= newd.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        // Word data is checked against area D by the same four tests and the same
                        // self-skip rule.
                        Business.ConfigDoc.ComTopic newd = new Business.ConfigDoc.ComTopic();
                        newd.ObjFormat = cmbxObjFormat.Text;
                        newd.MqttType = GetMqttObjType();
                        newd.MqttNum = GetMqttCount();
                        newd.ABoxOffset = objaddr.ToString();
                        foreach (Business.ConfigDoc.ComTopic com in totaltopiclist)
                        {
                            // 与指定字对象 区分开
                            if (com.ABoxObj == "D" && ComTopicObj != com)
                            {
                                if (com.ABoxStartAdder <= newd.ABoxStartAdder && newd.ABoxStartAdder <= com.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (com.ABoxStartAdder <= newd.ABoxEndAdder && newd.ABoxEndAdder <= com.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newd.ABoxStartAdder <= com.ABoxStartAdder && com.ABoxStartAdder <= newd.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                                else if (newd.ABoxStartAdder <= com.ABoxEndAdder && com.ABoxEndAdder <= newd.ABoxEndAdder)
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
                // Overlap errors get the data-processing prefix here. The range error above is
                // thrown before this try and has no such prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }


        /// <summary>
        /// 获得plc对象名
        /// </summary>
        /// <returns></returns>
        private string GetPlcObjName()
        {
            // The stored device object name comes from MapObject in the protocol. For data blocks
            // the number from the DB box is appended, so "DB" with 5 typed gives "DB5".
            if (OrderPrtol.MapObjectName.Contains("DB")) return "DB" + tbxDBOffset.Text;
            else return OrderPrtol.MapObjectName;
        }
        /// <summary>
        /// 获得显示名
        /// </summary>
        /// <returns></returns>
        private string GetShowObjName()
        {
            string tempname;
            // The display name uses the name shown in the combo, not the mapped one, followed by
            // the address as typed. For example, DB with block 5, address 100 and decimal 3 gives
            // "DB5-100.3". Without decimal places, hex letters are uppercased.
            if (cmbxObjName.Text.Contains("DB")) tempname = "DB" + tbxDBOffset.Text;
            else tempname = cmbxObjName.Text;

            if (cmbxDevOffDeci.IsEnabled) return tempname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else return tempname + "-" + tbxDevOffInt.Text.ToUpper();
        }

        //-------------------------------------------------------
        /// <summary>
        ///  取消按键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the topic, so IsEdit stays false.
            this.Close();
        }
        //-----------------------------------------------------
        /// <summary>
        /// 确定按键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // 指令参数检查

            string tempoffadd, ABoxAddr;

            // The checks run in this order, and the first failure stops the rest. Nothing is
            // written to the topic until all of them, the address parse and the memory allocation
            // have succeeded. Allocation runs last because it needs the validated format, type and
            // length.
            try
            {
                OrdNameCheck();                                         // 指令名检查
                StartAddreCheck();                                      // 起始地址检查
                PLCObjNumCheck();                                       // 实际对象数量检查
                MinMaxCheck();                                          // 关系检查
                PubTimeCheck();                                         // 发布时间检查
                OrderNoteCheck();                                       // 指令备注检查
                SiemensCheck();                                         // 西门子检查
                tempoffadd = ParseOffAddr();                            // 解析地址检查

                // The shared IsAutoAllot setting picks either automatic allocation or the manual
                // offset from nbxAboxOff.
                if (Business.LoadParam.Init.IsAutoAllot) ABoxAddr = AboxObjOffParse();  // 评估分配对象空间
                else ABoxAddr = AboxObjOffParse(nbxAboxOff.Number);     // 取得定制的站号   
            }
            catch (Exception ex)
            {
                // 参数检查
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);

                // A failed check keeps the dialog open with the user's input intact.
                return;
            }

            try
            {
                // 新增指令
                if (ComTopicObj.Parent == null)
                {
                    // 创建新的名称
                    ComTopicObj.CmdID = Business.ConfigDoc.AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }

                // New topics got a fresh CmdID from TopicParam just above, and edited topics keep
                // theirs. From here on the dialog's values are copied into the topic.
                ComTopicObj.ABoxOffset = ABoxAddr;

                ComTopicObj.CmdName = tbxOrdName.Text;

                // A ReadOnly rule of TRUE, in any letter case, makes the command read-only.
                // Anything else, including the default FALSE, makes it read-write.
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE") ComTopicObj.CmdType = "RO";
                else ComTopicObj.CmdType = "RW";

                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                // ObjName stores the mapped device object and ShowObj the display form, while
                // ObjOffset holds the rebased address from ParseOffAddr.
                ComTopicObj.ObjName = GetPlcObjName();

                ComTopicObj.ObjOffset = tempoffadd;
                ComTopicObj.ShowObj = GetShowObjName();

                // The area follows the format, matching the M/D label and the area used by
                // allocation.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT")) ComTopicObj.ABoxObj = "M";
                else ComTopicObj.ABoxObj = "D";

                ComTopicObj.MqttType = GetMqttObjType();
                // Each topic carries one value, and PublishMode is always Efficient.
                ComTopicObj.MqttNum = "1";

                ComTopicObj.PublishMode = "Efficient";

                // 天翼平台上传模式 ValueChange、 Condition、FixTime、Instantly
                if (cmbxTrigger.SelectedIndex == 0) ComTopicObj.Triggermode = "ValueChange";
                else if (cmbxTrigger.SelectedIndex == 1) ComTopicObj.Triggermode = "Condition";
                else if (cmbxTrigger.SelectedIndex == 2) ComTopicObj.Triggermode = "FixTime";
                else if (cmbxTrigger.SelectedIndex == 3) ComTopicObj.Triggermode = "Instantly";

                // Disabled boxes were cleared, so ValueChange and Instantly save an empty
                // interval, and every mode except Condition saves empty limits.
                ComTopicObj.Intervaltime = nbxPubTime.Text;
                ComTopicObj.Maxvalue = nbxMaxValue.Text;
                ComTopicObj.Minvalue = nbxMinValue.Text;
                // With the comparator cleared, SelectedIndex is -1 and "0" is stored; Condition
                // stores 1 to 5.
                ComTopicObj.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();     // 天翼关系计数从1开始

                ComTopicObj.Note = tbxNote.Text;

                // 从原来的 列表中删除
                if (ComTopicObj.Parent == null)
                {
                    // The topic is first taken out of where it currently lives: new topics from
                    // the TianYiIotTopic list, edited ones from their parent's group.
                    // MonitTopicAdd on the selected device then inserts it, so an edit can move a
                    // topic to another device.
                    Business.ConfigDoc.AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);
                }

                // 添加新的指令 及更新寄存器映射
                ComDevObj.MonitTopicAdd(ComTopicObj);

                // IsEdit is set only on this successful path. Cancel, the close button and every
                // failure leave it false.
                IsEdit = true;
                Close();

                return;

            }
            catch (Exception ex)
            {
                // Errors while storing are shown as a message, and the dialog stays open.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
