/*
 *  文件说明：批量新增/设置监视订阅指令的逻辑
 */

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using System.Xml;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic
{
    /// <summary>
    /// CommandBatchAdd.xaml 的交互逻辑
    /// </summary>
    public partial class CommandBatchAdd : Window
    {
        /*
        * 功能：设备监视模型 order结构
        */
        private int MaxOrderNum;               //框体获得的最大指令设置数
        /// <summary>
        /// The device whose MonitorTopicGroup is scanned for name clashes in OrdNameCheck and whose
        /// MonitTopicAdd receives every command built in BtnOK_Click; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private ComDevice ComDevObj = null;    //待设置的指令所属的设备
        private ComTopic ComTopicObj = null;   //待设置的指令所属的通讯协议指令对象，修改时候使用,增加的时候为null
        /// <summary>
        /// Replaced in NewAddInitShow by the protocol document for the device's ProtocolFileName;
        /// every refresh method walks its /Info/DataFormat children, so the format list, object
        /// list and all address limits come from this one document.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();  //设备对应协议的XML文档类
        /// <summary>
        /// Decides whether OrdNameCheck exempts the command's current name and whether
        /// AboxObjOffParse and BtnOK_Click allocate offsets and add commands; while it is false a
        /// new batch is created.
        /// </summary>
        private bool IsModify = false;  //标志位，表示是修改还是新增
        /// <summary>
        /// Set by DataObjNameRefresh to the DataFormat child that matches the selected format.
        /// </summary>
        private XmlNode DataObjNameNode; //赋值时候的数据地址类型节点对象
        /// <summary>
        /// Shared state between the refresh methods and the checks: DataObjNameRefresh and
        /// DevStartAddreRefresh fill it from the protocol XML, and CheckDevOffInt, ObjNumCheck,
        /// ParseOffAddr, GetShowOffest and GetPlcObjName read it, so it must be refreshed before
        /// any of those run.
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();  //设置指令的读写属性，只读 TRUE/FALSE
        /// <summary>
        /// Keeps the format-level increment so DevStartAddreRefresh can tell whether object-level
        /// increment and decimal limits may override it.
        /// </summary>
        private string DataFormatIncrement = "";         //存储 ObjFormat 地址增量信息

        /// <summary>
        /// 类构造函数
        /// </summary>
        /// <param name="device">被修改的设备</param>
        /// <param name="maxorder">目前还允许新增的指令条数</param>
        public CommandBatchAdd(ComDevice device,int maxorder)
        {
            // Thrown before InitializeComponent, so a caller passing null gets no window and must
            // catch the exception itself.
            if (device == null) throw new Exception(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
            this.InitializeComponent();
            ComDevObj = device;
            // MaxOrderNum is the ceiling BatchNumCheck applies to the batch count.
            MaxOrderNum = maxorder;
        }

        /*
        *  UI 显示及操作定义区域
        */
        //***********************窗体基本操作事件*************************************
        //窗体基本操作
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle ibt = sender as Rectangle;
            // The action is chosen by the sender's Name, so a title-bar rectangle only has an
            // effect if its name matches one of these cases.
            switch (ibt.Name)
            {
                case "recMinWin": WindowState = WindowState.Minimized; break;
                case "recMaxWin": WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized; break;
                case "recCloseWin": Close(); break;
            }
        }
        //移动窗体
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer down, so
            // that case is swallowed and the window simply stays where it is.
            try { DragMove(); } catch { }
        }

        /// <summary>
        /// 显示初始化
        /// </summary>
        private void NewAddInitShow()
        {
            try
            {
                // If loading the protocol throws, the message is shown and the format and object
                // lists stay empty.
                XmlProtocolObj = DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                // Formats are read only when the document has more than one child node; otherwise
                // the format list stays empty and later refreshes have nothing to select.
                if (XmlProtocolObj.ChildNodes.Count > 1)
                {
                    XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    // Each child element name under /Info/DataFormat becomes one format entry, in
                    // document order; those names are later compared exactly against the selected
                    // format text.
                    foreach (XmlNode xnf in DataFormatNode)
                    {
                        try
                        {
                            this.cmbxObjFormat.Items.Add(xnf.Name);
                        }
                        catch { }
                    }
                    // Setting the index raises CmbxDataFormat_SelectionChanged, which runs
                    // DataObjNameRefresh and fills the object list and the MQTT type list before
                    // the next line runs.
                    this.cmbxObjFormat.SelectedIndex = 0;
                    // Selecting the first object raises CmbxDataObjName_SelectionChanged, so
                    // DevStartAddreRefresh loads the address limits and seeds the start address
                    // before the dialog is shown.
                    this.cmbxObjName.SelectedIndex = 0;
                }
                // Applies the publish-mode rules once with the initial selections, so the timed
                // option and the interval box start in a consistent state.
                this.CmbxPubModeChangeRefresh();

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 多语言切换
        /// </summary>
        private void LanguangeHint()
        {
            // Chinese labels come straight from the XAML, so only the English branch rewrites
            // control text.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                //执行动作
                lbTitle.Content = "Communication Order Batch Create";
                hlbDevice.Content = "Device";
                lbOrdname.Content = "Order Name：";
                lbDataFormat.Content = "Data Format：";
                lbDataObjName.Content = "Data Object：";
                lbStartAdrr.Content = "StartAdrr：";
                lbAddrAdd.Content = "Adding Mode：";
                lbBatchNum.Content = "BatchNum：";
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
                lbUnit.Content = "Note：";
                lbIsCache.Content = "IsCache：";
                cbxmIsCache0.Content = "Enable";
                cbxmIsCache1.Content = "Disable";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run first: the format and object selections it triggers load OrderPrtol and
                // the MQTT types that the trigger handler below depends on.
                this.NewAddInitShow();
                // Index 1 raises CmbxPubMode_SelectionChanged, which shows the timed trigger
                // option.
                this.cmbxPubMode.SelectedIndex = 1;
                // Index 0 raises CmbxTrigger_SelectionChanged, which disables and clears the
                // condition fields and the interval box.
                this.cmbxTrigger.SelectedIndex = 0;
                // When MQTT is off globally the whole MQTT grid is disabled, but its controls keep
                // the values set above, and BtnOK_Click still copies them into each command.
                if (AboxInfo.Init.UserMqtt.MqttEnable == false)
                {
                    this.gridAddSingleMqtt.IsEnabled = false;
                }
                this.LanguangeHint();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                // Any failure while loading closes the dialog after the message, so no half-filled
                // window stays open.
                this.Close();
            }
        }

        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                TextBox tbx = sender as TextBox;
                if (tbx.IsEnabled == true)
                {
                    tbx.Background = Brushes.Transparent;
                    tbx.BorderBrush = Brushes.Black;
                }
                else
                {
                    tbx.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF1F1F1"));
                    tbx.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E7E7E"));
                    // Disabling clears the text, so a box that is enabled again starts empty.
                    tbx.Text = "";
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #region 各功能函数
        /// <summary>
        /// 根据数据类型刷新Mqtt类型
        /// </summary>
        private void RefreshMDataType()
        {
            try
            {
                // The list is rebuilt on every format change, so the previous MQTT type choice is
                // lost and index 0 is selected again below.
                cmbxMqttType.Items.Clear();     //刷新MQTT数据类型清空
                // A BIT format allows only BOOL and locks the list, e.g. choosing Bit leaves BOOL
                // as the single fixed choice.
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

                    // WORD drops the two 8-bit types, so its list starts at INT16U; DWORD
                    // additionally drops the 16-bit types and starts at INT32U.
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
                // Selecting index 0 raises cmbxMqttType_SelectionChanged; the first item is always
                // BOOL, INT8U, INT16U or INT32U, so the Char[] length box ends up disabled after a
                // format change.
                this.cmbxMqttType.SelectedIndex = 0;

                //发布方式处理
                if(cmbxPubMode.SelectedIndex==1&&cmbxTrigger.SelectedIndex>0)
                {
                    this.nbxPubTime.IsEnabled = true;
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
            catch(Exception )
            {
            }
        }

        /// <summary>
        /// 数据地址段
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Cleared first; SelectedIndex = 0 at the end then raises object selection for the new
            // list, which reloads the address limits.
            this.cmbxObjName.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Records the chosen format in OrderPrtol before the matching element is searched.
                OrderPrtol.SelsctDataFormat = this.cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode xnf in DataFormatNode)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == xnf.Name)
                        {
                            try
                            {
                                // Each attribute read has its own try, because a missing attribute
                                // makes Attributes[...] null and .Value throws; the fallbacks are
                                // increment 1, maxDecimalNum 7, maxNumOneCmd 99999 and
                                // objectNumScale 2.
                                OrderPrtol.Increment = xnf.Attributes["increment"].Value; //对应对象的地址增量系数
                            }
                            catch { OrderPrtol.Increment = "1"; }
                            // Saved after the fallback, so a format without an increment attribute
                            // counts as "1" and lets DevStartAddreRefresh apply object-level
                            // values.
                            DataFormatIncrement = OrderPrtol.Increment;
                            try
                            {
                                OrderPrtol.MaxDecimalNum = xnf.Attributes["maxDecimalNum"].Value; //对应对象的小数位限制
                            }
                            catch { OrderPrtol.MaxDecimalNum = "7"; }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = xnf.Attributes["maxNumOneCmd"].Value;  //对应对象一条指令最大读写数量
                            }
                            catch { OrderPrtol.MaxNumOneCmd = "99999"; }
                            try
                            {
                                // When a maxnum2 attribute exists it replaces the maxNumOneCmd
                                // value just read; without it, the earlier value or the 99999
                                // default stays.
                                OrderPrtol.MaxNumOneCmd = xnf.Attributes["maxnum2"].Value;  //对应对象一条指令最大读写数量
                            }
                            catch { }

                            try
                            {
                                OrderPrtol.ObjectNumScale = xnf.Attributes["objectNumScale"].Value;  //小数点后显示位数
                            }
                            catch { OrderPrtol.ObjectNumScale = "2"; }

                            DataObjNameNode = xnf;

                            // Every child whose name contains "DB" collapses into one "DB" entry,
                            // e.g. children DB0 and DB1 give a single DB item, and the block
                            // number is typed into tbxDBOffset instead.
                            foreach (XmlNode xnn in xnf)
                            {
                                if (xnn.Name.Contains("DB"))
                                {
                                    if (!cmbxObjName.Items.Contains("DB")) cmbxObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxObjName.Items.Add(xnn.Name);
                                }
                            }
                            // Only the first element whose name equals the selected format is
                            // used.
                            break;
                        }
                    }
                    catch { }
                }
                cmbxObjName.SelectedIndex = 0;
            }
            // Runs even when XmlProtocolObj is null, so the MQTT type list always follows the
            // current format.
            this.RefreshMDataType();
        }

        /// <summary>
        /// 设备起始地址段
        /// </summary>
        private void DevStartAddreRefresh()
        {
            string nameFor = "";
            if (cmbxObjName.SelectedItem != null && cmbxObjName.SelectedItem.ToString() == "DB")
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                // With DB selected the DB0 child is looked up, so every DB number shares the
                // limits and view base of DB0.
                nameFor = "DB0";
            }
            else tbxDBOffset.Visibility = Visibility.Hidden;

            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode DataFormatNode = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode xnf in DataFormatNode)
                {
                    try
                    {
                        // For any other object the selected name itself is the child element
                        // looked up.
                        if (nameFor != "DB0") nameFor = cmbxObjName.SelectedItem.ToString();

                        if (cmbxObjFormat.SelectedValue.ToString() == xnf.Name)
                        {
                            foreach (XmlNode xnn in xnf)
                            {
                                if (xnn.Name == nameFor)
                                {
                                    // Object-level increment and decimal limit override the format
                                    // values only when the format increment is "1"; a format with
                                    // any other increment keeps its own, e.g. a format with
                                    // increment 0.1 ignores these object attributes.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = xnn.Attributes["increment"].Value; //对应对象的地址增量系数
                                        }
                                        catch { OrderPrtol.Increment = "1"; }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = xnn.Attributes["maxDecimalNum"].Value; //对应对象的小数位限制
                                        }
                                        catch { OrderPrtol.MaxDecimalNum = "7"; }
                                    }
                                    try
                                    {
                                        // Each child node read falls back when missing: ViewPower
                                        // 10, StartValue 0, ReadOnly FALSE, MapObjectName the
                                        // element's own name, ValueMin 0, and ValueMax empty.
                                        OrderPrtol.ViewPower = xnn.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch { OrderPrtol.ViewPower = "10"; }
                                    try
                                    {
                                        OrderPrtol.StartValue = xnn.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch { OrderPrtol.StartValue = "0"; }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = xnn.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch { OrderPrtol.ReadOnly = "FALSE"; }
                                    try
                                    {
                                        OrderPrtol.MapObjectName = xnn.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch { OrderPrtol.MapObjectName = xnn.Name; }

                                    try
                                    {
                                        OrderPrtol.ValueMin = xnn.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMin = "0"; }

                                    try
                                    {
                                        OrderPrtol.ValueMax = xnn.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch { OrderPrtol.ValueMax = ""; }
                                    break;
                                }
                            }
                            // Rechecks the start address against the limits just loaded; an empty
                            // box receives StartValue here, and text from a previous object is
                            // reset if it is out of range.
                            this.CheckDevOffInt();

                            // An increment of "0.1" enables the decimal combo holding 0 to
                            // MaxDecimalNum inclusive, e.g. MaxDecimalNum 7 gives items 0 to 7
                            // with 0 selected; its text is appended after a dot in ParseOffAddr
                            // and ShowObj.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int ix = Convert.ToInt32(OrderPrtol.MaxDecimalNum), n = 0; n <= ix; n++)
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
                            break;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 检查初始值是否超出范围
        /// </summary>
        /// <returns></returns>
        private bool CheckDevOffInt()
        {
            // Range checking applies only when both ValueMin and ValueMax are non-empty; otherwise
            // any text is accepted.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                if (tbxDevOffInt.Text == "")
                {
                    // Empty text is replaced by StartValue and reported as false, so the LostFocus
                    // handler shows the reset message.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
                else
                {
                    long iv = 0;
                    try
                    {
                        // The text is parsed through SysConvert with ViewPower; any conversion
                        // failure resets it to StartValue.
                        iv = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                    }
                    catch
                    {
                        tbxDevOffInt.Text = OrderPrtol.StartValue;
                        return false;
                    }
                    // Bounds are inclusive, e.g. with ShowValueMin 0 and ShowValueMax 100, 100
                    // passes and 101 is reset.
                    if (OrderPrtol.ShowValueMin <= iv && iv <= OrderPrtol.ShowValueMax)
                        return true;
                    else
                    {
                        tbxDevOffInt.Text = OrderPrtol.StartValue;
                        return false;
                    }
                }
            }
            else return true;
        }

        /// <summary>
        ///  异常时检查初始值是否超出范围
        /// </summary>
        private void CheckDevOffInt(bool isthrow)
        {
            // Unlike the other overload this one changes nothing and throws, so BtnOK_Click stops;
            // a conversion error throws as well.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                long iv = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));
                // End value is start plus increment times count less one, e.g. start 100,
                // increment 2, count 5 gives 108, and both 100 and 108 must lie inside the shown
                // bounds; a negative increment moves the end downward and it is checked the same
                // way.
                long endvalue = iv + nbxAddrAdd.Number * (nbxBatchNum.Number - 1);
                if (OrderPrtol.ShowValueMin <= iv && iv <= OrderPrtol.ShowValueMax && OrderPrtol.ShowValueMin <= endvalue && endvalue <= OrderPrtol.ShowValueMax)
                    return;
                else
                    throw new Exception("地址范围超出设备协议限制范围！");
            }
        }

        /// <summary>
        /// 检查输入的设备偏移值是否合法，根据不同进制
        /// </summary>
        /// <param name="strinput"></param>
        private bool CheckDevOffInput(string strinput)
        {
            // The pattern matches any character outside the allowed digits, so IsMatch true means
            // the text is rejected; a ViewPower other than 8, 10 or 16 keeps decimal digits.
            Regex top = new Regex("[^0-9]");  //"D"默认情况下使用该模式，在功能上和[0-9]是一致的
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    top = new Regex("[^0-7]");
                    break;
                case "10":
                    top = new Regex("[^0-9]");
                    break;
                case "16":
                    // Hex accepts both letter cases, e.g. "1aF" passes while "g" is rejected.
                    top = new Regex("[^A-Fa-f0-9]");
                    break;
            }
            return top.IsMatch(strinput);
        }
        #endregion

        #region 界面操作函数
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A format change rebuilds the object list, which in turn reloads the address
                // limits and the MQTT types.
                this.DataObjNameRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The start address text is kept, so DevStartAddreRefresh rechecks it against the new
            // object's limits and resets it if it no longer fits.
            this.DevStartAddreRefresh();
        }

        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // false means CheckDevOffInt has already put the default back into the box, so only
            // the notice remains to be shown.
            if(!this.CheckDevOffInt())
            {
                MsgHint.Show(MLanguage.Switch("起始地址内容错误，已修改为默认值", "The start address content is incorrect and has been changed to the default value"));
            }
        }

        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true stops the input reaching the box, e.g. typing 9 while ViewPower is 8
            // has no effect.
            e.Handled = this.CheckDevOffInput(e.Text);
        }


        private void CmbxPubModeChangeRefresh()
        {
            try
            {
                //发布模式处理
                if (cmbxPubMode.SelectedIndex == 0)
                {
                    // The first publish mode hides the timed option; if timed was selected, the
                    // trigger falls back to conditional, which raises CmbxTrigger_SelectionChanged
                    // and enables the condition fields.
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
                //发布方式处理
                if (cmbxPubMode.SelectedIndex == 1 && cmbxTrigger.SelectedIndex > 0)
                {
                    nbxPubTime.IsEnabled = true;
                    if(nbxPubTime.Text == "")
                    {
                        nbxPubTime.Number = 5;
                    }
                }
                else
                {
                    // Otherwise the text is cleared, so BtnOK_Click stores an empty Intervaltime.
                    nbxPubTime.Text = "";
                    nbxPubTime.IsEnabled = false;
                }
            }
            catch
            {
            }
        }

        private void cmbxMqttType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only Char[] uses a length; choosing it resets the length to 1. When the list has
                // just been cleared, SelectedItem is null, the call throws, and the exception is
                // swallowed.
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
            catch(Exception )
            {
            }
        }

        private void CmbxPubMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.CmbxPubModeChangeRefresh();
        }

        private void CmbxTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //发布方式处理
                if (!(cmbxMqttType.SelectedIndex<0))
                {
                    // The conditional trigger selects index 1 as the relation and defaults the
                    // range to 0 through 99999999999.
                    if (cmbxTrigger.SelectedIndex == 1)
                    {
                        this.cmbxValueTrigger.SelectedIndex = 1;
                        this.cmbxValueTrigger.IsEnabled = true;
                        this.nbxMinValue.Text = "0";
                        this.nbxMinValue.IsEnabled = true;
                        this.nbxMaxValue.Text = "99999999999";
                        this.nbxMaxValue.IsEnabled = true;
                    }
                    else
                    {
                        // Other triggers clear the condition fields, so BtnOK_Click stores empty
                        // Maxvalue and Minvalue and a SizeRelation of "0", from index -1 plus 1.
                        this.cmbxValueTrigger.SelectedValue = null;
                        this.cmbxValueTrigger.IsEnabled = false;
                        this.nbxMinValue.Text = "";
                        this.nbxMinValue.IsEnabled = false;
                        this.nbxMaxValue.Text = "";
                        this.nbxMaxValue.IsEnabled = false;
                    }
                }


                //发布方式处理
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
            catch
            {
            }
        }
        private void NbxPubTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Clamps the interval to 65535, the upper bound PubTimeCheck enforces.
                if (nbxPubTime.Number > 65535)
                {
                    nbxPubTime.Number = 65535;
                }
            }
            catch
            {
            }
        }


        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// 去除变量名称的编号
        /// </summary>
        /// <param name="indexname"></param>
        /// <returns></returns>
        public static string GetDelIndexName(string indexname)
        {
            string str = indexname.Trim();
            // Walks back from the end over ASCII digits 0x30 to 0x39 and cuts there, so only
            // trailing digits are removed: "Temp12" gives "Temp", "A1B2" gives "A1B".
            for (int i = str.Length - 1; i >= 0; i--)
            {
                //获取数字的 ASCii码值
                int ct = Convert.ToInt32(str[i]);
                //0-9的ASCii范围是48-57  A-Z65-90   a-z97-122  0-9 Unicode 值 [0x0030, 0x0039]
                if (ct < 0x0030 || ct > 0x0039)
                {
                    return str.Substring(0, i + 1);//字符串截取
                }
            }
            // Reached only when every character is a digit, e.g. "123" gives "", which
            // OrdNameCheck rejects as a pure number.
            return "";
        }

        /// <summary>
        /// 指令名称检查
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                if (StringFormat.IsChineseName03(tbxOrdName.Text))  //只允许输入数字和字母组合，由圆括号定义
                {
                    // The limit is 18 bytes as counted by GetByteLength.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 18) throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));
                    if (IsModify && tbxOrdName.Text==ComTopicObj.CmdName) 
                        return;   //修改指令 不存在重名现象
                    // The base name is the name without trailing digits; it must not be empty.
                    string delname = GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(delname)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    foreach (ComTopic ct in ComDevObj.MonitorTopicGroup)
                    {
                        // Stripped names are compared, so "Temp" clashes with an existing "Temp5",
                        // and "Temp7" clashes with "Temp"; this matters because BtnOK_Click
                        // appends 0, 1, 2, ... to the entered name.
                        if (GetDelIndexName(tbxOrdName.Text) == GetDelIndexName(ct.CmdName))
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
        /// 对象数量检查
        /// </summary>
        private void ObjNumCheck()
        {
            //检查当前指令对象数量是否超出个数协议限制
            int onum = GetPLCObjNum();
            // Compares the objects one command needs, from GetPLCObjNum, with MaxNumOneCmd, e.g.
            // Double on WORD needs 4 objects, so a limit of 2 rejects it.
            if (onum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量："+ OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit："+ OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Convert.ToUInt32 throws on empty, negative or non-numeric DB text, and that
                // exception reaches BtnOK_Click as a format error.
                uint dbstart = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        /// <summary>
        /// 当最大值最小值时产生错误时，返回提示
        /// </summary>
        private void MinMaxCheck()
        {
            // Applies only to the conditional trigger; equal minimum and maximum are allowed.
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
            if (nbxPubTime.IsEnabled)
            {
                // Bounds are inclusive, so 0 fails and 65535 passes; the check runs only while the
                // box is enabled.
                if (nbxPubTime.Number >= 1 && nbxPubTime.Number <= 65535)
                    return;
                else
                    throw new Exception(MLanguage.Switch("发布时间超出正常范围", "Publish time beyond normal range"));
            }
        }

        /// <summary>
        /// 监视主题注释 检查
        /// </summary>
        private void ObjUnitCheck()
        {
            // Checked only while the note box is visible: the text must pass IsXMLDocStr and be at
            // most 10 bytes by GetByteLength.
            if (tbxNote.IsVisible)
            {
                if (!StringFormat.IsXMLDocStr(tbxNote.Text)) throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 10) throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// 检查西门子设备数据类型
        /// </summary>
        private void SiemensCheck()
        {
            // Applies when the upper-cased protocol file name contains the checked text; WORD then
            // requires a 16-bit MQTT type and DWORD requires a 32-bit type or Float, e.g. INT16S
            // passes on WORD and Double fails on DWORD.
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqttType = GetMqttObjType();
                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!(mqttType.Contains("INT16U") || mqttType.Contains("INT16S")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!(mqttType.Contains("INT32U") || mqttType.Contains("INT32S") || mqttType.Contains("Float")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// 字母类触发方式异常， 设备端类型不匹配
        /// </summary>
        private void CharTypeCheck()
        {
            // The Char[] type cannot be combined with the conditional trigger; the check runs on
            // the combo text.
            if (cmbxMqttType.Text.Contains("Char") && cmbxTrigger.SelectedIndex == 1)
                throw new Exception("当数据类型为Char[]时，不支持满足条件的触发方式");
        }

        /// <summary>
        /// 解析设备端偏移地址
        /// </summary>
        /// <param name="index">批量模式下的地址偏移序序号 0开始</param>
        /// <returns></returns>
        private string ParseOffAddr(int index)
        {
            string viewaddr = tbxDevOffInt.Text; //获取显示地址
            // Example: converted start 100 with an address increment of 2 gives 106 at index 3.
            string parseViewAddr = PrtolNode.SysConvert(viewaddr, OrderPrtol.ViewPower);   //转换成10进制偏移
            long addr_cur = Convert.ToInt64(parseViewAddr) + index * nbxAddrAdd.Number;    //处理批量模式下的地址
            // When StartValue is not "0" the address is rebased: offset = address − converted
            // StartValue + ValueMin, e.g. 106 − 1 + 0 = 105; this branch adds no decimal part.
            if (OrderPrtol.StartValue != "0")
            {
                string startvalue = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                long offsetFromStart = addr_cur - Convert.ToInt64(startvalue);
                return (offsetFromStart + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // Otherwise offset = address + ValueMin, e.g. 106 + 40000 = "40106", and an
                // increment of 0.1 appends the decimal combo text, giving "40106.3".
                string bmsObjOffset = (addr_cur + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")
                    return bmsObjOffset + "." + cmbxDevOffDeci.Text;
                else
                    return bmsObjOffset;
            }
        }

        /// <summary>
        /// 解析abox对象偏移地址，并复制检查，防止超出上报数据区域
        /// </summary>
        /// <returns></returns>
        private int[] AboxObjOffParse()
        {
            try
            {
                // One gateway offset per batch item, matched by index to the command built in
                // BtnOK_Click.
                int[] ABoxStartObj = new int[nbxBatchNum.Number];
                //检查地址超限
                List<ComTopic> topicsum = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // Offsets are computed only for new commands; otherwise the array is returned with
                // all zeros.
                if (!IsModify)
                {
                    for (int index = 0; index < nbxBatchNum.Number; index++)
                    {
                        int comx = 0;
                        if (topicsum.Count > 0)
                        {
                            // Bit formats are placed in area "M" and all others in area "D", and
                            // only topics of the same area are scanned.
                            if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            {
                                // comx ends as the highest ABoxEndAdder among the area's topics,
                                // or 0 when there are none.
                                foreach (ComTopic ct in topicsum)
                                {
                                    if (ct.ABoxObj == "M" && ct.ABoxEndAdder > comx)
                                    {
                                        comx = ct.ABoxEndAdder;
                                    }
                                }
                                // Offsets 0 to 9 stay unused, so an area whose highest end is at
                                // most 9 gets 10 as its first offset.
                                if (comx <= 9)  //未使用前10字节
                                {
                                    ABoxStartObj[index] = 10;
                                }
                                else
                                {
                                    // A trial topic placed right after comx, whose ABoxEndAdder is
                                    // compared with ABoxMaxAddr to see whether the area can still
                                    // be extended at its end.
                                    ComTopic ct2 = new ComTopic();
                                    ct2.ABoxObj = "M";
                                    ct2.ObjFormat = "Bit";
                                    ct2.MqttType = GetMqttObjType();
                                    ct2.MqttNum = "1";
                                    ct2.ABoxOffset = (comx + 1).ToString();//紧接前个字节;
                                    if(ct2.ABoxEndAdder> BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                                    {
                                        // On overrun, copies of the area's topics plus a fixed
                                        // placeholder at offset 9 are sorted, so the gap search
                                        // can start right after the unused first ten offsets.
                                        List<ComTopic> areaCopies = new List<ComTopic>();
                                        ComTopic ct3 = new ComTopic();
                                        ct3.ABoxObj = "M";
                                        ct3.ObjFormat = "Bit";
                                        ct3.ABoxOffset = "9";
                                        ct3.MqttType = "BOOL";
                                        ct3.MqttNum = "1";
                                        areaCopies.Add(ct3);  //第一个地址面固定为9
                                        foreach (ComTopic ct in topicsum)
                                        {
                                            if(ct.ABoxObj == "M")
                                            {
                                                ComTopic ct4 = new ComTopic();
                                                ct4.ABoxObj = ct.ABoxObj;
                                                ct4.ObjFormat = ct.ObjFormat;
                                                ct4.ABoxOffset = ct.ABoxOffset;
                                                ct4.MqttType = ct.MqttType;
                                                ct4.MqttNum = ct.MqttNum;
                                                areaCopies.Add(ct4);
                                            }
                                        }
                                        areaCopies.Sort();
                                        for (int i = 0; i < (areaCopies.Count - 1); i++)
                                        {
                                            // Gap between neighbours: next start minus previous
                                            // end, e.g. previous end 20 and next start 30 give 10;
                                            // a gap larger than the trial's NumABox puts the slot
                                            // at 21.
                                            int spacenum = areaCopies[i + 1].ABoxStartAdder - areaCopies[i].ABoxEndAdder;
                                            if (spacenum > ct2.NumABox)
                                            {
                                                ABoxStartObj[index] = areaCopies[i].ABoxEndAdder + 1;
                                                break;
                                            }
                                        }
                                        if (ABoxStartObj[index] == 0)
                                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    // Normal case: the new offset follows the area's highest end,
                                    // e.g. comx 25 gives 26.
                                    else
                                        ABoxStartObj[index] = comx + 1;
                                }
                            }
                            else
                            {
                                // The D area follows the same steps as the M area above, with its
                                // placeholder typed Word/INT16U.
                                foreach (ComTopic ct in topicsum)
                                {
                                    if (ct.ABoxObj == "D" && ct.ABoxEndAdder > comx)
                                    {
                                        comx = ct.ABoxEndAdder;
                                    }
                                }
                                if (comx <= 9)  //未使用前10字节
                                {
                                    ABoxStartObj[index] = 10;
                                }
                                else
                                {
                                    ComTopic ct2 = new ComTopic();
                                    ct2.ABoxObj = "D";
                                    ct2.ObjFormat = cmbxObjFormat.Text;
                                    ct2.MqttType = GetMqttObjType();
                                    ct2.MqttNum = "1";
                                    ct2.ABoxOffset = (comx + 1).ToString();//紧接前个字节;
                                    if (ct2.ABoxEndAdder > BasePublicLib.Data.ParamLoad.Init.ABoxMaxAddr)
                                    {
                                        List<ComTopic> areaCopies = new List<ComTopic>();
                                        ComTopic ct3 = new ComTopic();
                                        ct3.ABoxObj = "D";
                                        ct3.ObjFormat = "Word";
                                        ct3.ABoxOffset = "9";
                                        ct3.MqttType = "INT16U";
                                        ct3.MqttNum = "1";
                                        areaCopies.Add(ct3);  //第一个地址面固定为9
                                        foreach (ComTopic ct in topicsum)
                                        {
                                            if (ct.ABoxObj == "D")
                                            {
                                                ComTopic ct4 = new ComTopic();
                                                ct4.ABoxObj = ct.ABoxObj;
                                                ct4.ObjFormat = ct.ObjFormat;
                                                ct4.ABoxOffset = ct.ABoxOffset;
                                                ct4.MqttType = ct.MqttType;
                                                ct4.MqttNum = ct.MqttNum;
                                                areaCopies.Add(ct4);
                                            }
                                        }
                                        areaCopies.Sort();
                                        for (int i = 0; i < (areaCopies.Count - 1); i++)
                                        {
                                            int spacenum = areaCopies[i + 1].ABoxStartAdder - areaCopies[i].ABoxEndAdder;
                                            if (spacenum > ct2.NumABox)
                                            {
                                                ABoxStartObj[index] = areaCopies[i].ABoxEndAdder + 1;
                                                break;
                                            }
                                        }
                                        if (ABoxStartObj[index] == 0)
                                            throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                    }
                                    else
                                        ABoxStartObj[index] = comx + 1;
                                }
                            }
                        }
                        else
                        {
                            // With no topics anywhere, the first offset is 10; after it is
                            // appended, later indexes take the scanning branch.
                            ABoxStartObj[index] = 10;
                        }

                        // A zero offset counts as a calculation error, since offsets below 10 are
                        // never handed out.
                        if (ABoxStartObj[index] == 0) throw new Exception("地址偏移计算错误！");
                        // The new entry carries the same area, format and MQTT type as the real
                        // command, so the next iteration's scan sees its end address.
                        ComTopic ct0 = new ComTopic();
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                            ct0.ABoxObj = "M";
                        else
                            ct0.ABoxObj = "D";
                        ct0.ObjFormat = cmbxObjFormat.Text;
                        ct0.MqttType = GetMqttObjType();
                        ct0.MqttNum = "1";
                        ct0.ABoxOffset = ABoxStartObj[index].ToString();
                        topicsum.Add(ct0);
                    }
                }
                return ABoxStartObj;
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with a prefix, so BtnOK_Click shows one combined
                // message.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 获取Mqtt发布数据类型
        /// </summary>
        private string GetMqttObjType()
        {
            // A Char type gets its length appended, e.g. length 10 gives "Char[10]"; with no
            // selection an exception is thrown.
            if (!(cmbxMqttType.SelectedIndex<0))
            {
                string mqttType = cmbxMqttType.SelectedValue.ToString();
                if (mqttType.Contains("Char"))
                    return "Char[" + nbxMTypeLen.Number.ToString()+"]";
                else
                    return mqttType;
            }
            else
                throw new Exception(MLanguage.Switch("Mqtt数据类型未选择", "Mqtt data type not selected"));
        }
        #endregion


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel adds nothing; the device is changed only in BtnOK_Click.
            this.CloseCmdSetWin();
        }

        //获取PLC所需对象的数量
        private int GetPLCObjNum()
        {
            if(!(cmbxMqttType.SelectedIndex < 0))
            {
                string mqttType = cmbxMqttType.SelectedValue.ToString();
                // 8-bit types and BOOL always need one object.
                if (mqttType == "BOOL" || mqttType == "INT8U" || mqttType == "INT8S")
                    return 1;
                else if (mqttType == "INT16U" || mqttType == "INT16S")
                {
                    // 16-bit types need 2 objects on a BYTE format and 1 otherwise.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                else if (mqttType == "INT32U" || mqttType == "INT32S" || mqttType == "Float")
                {
                    // 32-bit types and Float need 4 objects on BYTE, 2 on WORD and 1 on DWORD; any
                    // other format falls through to the throw at the end.
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 4;
                        case "WORD": return 2;
                        case "DWORD": return 1;
                    }
                }
                else if (mqttType == "INT64S" || mqttType == "Double")
                {
                    // 64-bit types and Double need 8 objects on BYTE, 4 on WORD and 2 on DWORD.
                    switch (cmbxObjFormat.Text.ToUpper())
                    {
                        case "BYTE": return 8;
                        case "WORD": return 4;
                        case "DWORD": return 2;
                    }
                }
                else if (mqttType == "Char[]")
                {
                    // Char[] needs one object per character, and the length must be between 1 and
                    // 100, e.g. length 10 needs 10 objects.
                    int clen = Convert.ToInt32(nbxMTypeLen.Number);
                    if (clen < 1 || clen > 100) throw new Exception("Char[]取值长度为1-100，请重新填写！");
                    return clen;
                }
            }
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        private void BatchNumCheck()
        {
            // An empty batch count is rejected before it is compared with MaxOrderNum.
            if (nbxBatchNum.Text == "")
            {
                throw new Exception(MLanguage.Switch("批量个数不能为空", "The number of batches cannot be empty"));
            }
            if(nbxBatchNum.Number>MaxOrderNum)
                throw new Exception("指令条数最大不能超过500，目前还允许添加" + MaxOrderNum.ToString()+"条");
            if (nbxAddrAdd.Text== "")
            {
                throw new Exception(MLanguage.Switch("地址增量不能为空", "The address increment cannot be empty"));
            }
            // The address increment must lie between -1000 and 1000 inclusive; 0 is allowed.
            if (nbxAddrAdd.Number>1000||nbxAddrAdd.Number<-1000)
                throw new Exception(MLanguage.Switch("地址增量取值异常，请重新填写!", "The address increment value is abnormal. Please fill it in again!"));
        }

        /// <summary>
        /// 获取显示地址
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetShowOffest(int index)
        {
            // The start text is parsed in ViewPower, advanced by index times the increment and
            // formatted back in the same base, e.g. base 10, start 100, increment 2, index 3 gives
            // "106".
            long shoaddr = PrtolNode.NumConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower);
            shoaddr += index * nbxAddrAdd.Number;
            return PrtolNode.ScaleConver(shoaddr, OrderPrtol.ViewPower);
        }

        private string GetPlcObjName()
        {
            // Objects mapped to DB use the typed block number, e.g. "DB5"; other objects keep the
            // protocol map name.
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return "DB" + tbxDBOffset.Text;
            else
                return OrderPrtol.MapObjectName;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            int[] aboxObjAddr;
            try
            {
                // Checks run in this order and the first failure is shown with a prefix and
                // returns before anything is added.
                this.OrdNameCheck();
                this.BatchNumCheck();
                this.CheckDevOffInt(true);   //检查起始偏移地址是否超出限制范围
                this.ObjNumCheck();
                this.MinMaxCheck();     //当最大值最小值异常时，返回
                this.PubTimeCheck();
                this.ObjUnitCheck();
                this.SiemensCheck();
                this.CharTypeCheck();

                // The result is discarded; the call makes conversion errors in the start address
                // or StartValue show up here rather than while commands are being built.
                this.ParseOffAddr(0);
                // Offsets are allocated last, only after every check has passed.
                aboxObjAddr = AboxObjOffParse();
            }
            catch(Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n","Format checking error: \r\n")+ ex.Message);
                return;
            }

            try
            {
                /* 以上搞清楚了对象偏移信息,下面对指令进行添加或修改 */
                if (!IsModify)
                {
                    // All commands are built into this list first, so an exception while building
                    // adds none of them to the device.
                    List<ComTopic> listAddCmdTemp = new List<ComTopic>();
                    for(int i=0;i<nbxBatchNum.Number;i++)
                    {
                        ComTopic comtopic = new ComTopic();
                        comtopic.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();  //获取新的唯一 CmdID
                        // Names get an index suffix starting at 0, e.g. "Temp" with count 3 gives
                        // Temp0, Temp1 and Temp2.
                        comtopic.CmdName = tbxOrdName.Text +i.ToString();
                        // ReadOnly "TRUE" from the protocol gives "RO"; any other value gives
                        // "RW".
                        if (this.OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                            comtopic.CmdType = "RO";
                        else
                            comtopic.CmdType = "RW";
                        comtopic.ObjFormat = cmbxObjFormat.Text.ToString();
                        comtopic.ObjName = GetPlcObjName();
                        comtopic.ObjOffset = ParseOffAddr(i);
                        string objname;
                        if (cmbxObjName.Text.Contains("DB"))
                            objname = "DB" + tbxDBOffset.Text;
                        else
                            objname = cmbxObjName.Text;
                        // Display text is the object name, a dash and the display address, e.g.
                        // "D-106", or "D-106.3" when the decimal combo is enabled.
                        if (cmbxDevOffDeci.IsEnabled)
                            comtopic.ShowObj = objname + "-" + GetShowOffest(i)+"."+cmbxDevOffDeci.Text;
                        else
                            comtopic.ShowObj = objname + "-" + GetShowOffest(i);
                        if (comtopic.ObjFormat.ToUpper().Contains("BIT"))
                            comtopic.ABoxObj = "M";
                        else
                            comtopic.ABoxObj = "D";
                        // aboxObjAddr[i] was allocated for this same index in AboxObjOffParse.
                        comtopic.ABoxOffset = aboxObjAddr[i].ToString();

                        comtopic.MqttType = GetMqttObjType();
                        comtopic.MqttNum = "1";
                        // Publish mode index 0 maps to "Thrift", index 1 to "Efficient"; triggers
                        // 0 to 2 map to ValueChange, Condition and FixTime.
                        if (cmbxPubMode.SelectedIndex == 0) comtopic.PublishMode = "Thrift";
                        else if (cmbxPubMode.SelectedIndex == 1) comtopic.PublishMode = "Efficient";
                        if (cmbxTrigger.SelectedIndex == 0) comtopic.Triggermode = "ValueChange";
                        else if (cmbxTrigger.SelectedIndex == 1) comtopic.Triggermode = "Condition";
                        else if (cmbxTrigger.SelectedIndex == 2) comtopic.Triggermode = "FixTime";
                        // Disabled fields hold empty text, which is stored as it is.
                        comtopic.Intervaltime = nbxPubTime.Text;
                        comtopic.Maxvalue = nbxMaxValue.Text;
                        comtopic.Minvalue = nbxMinValue.Text;
                        // SizeRelation is the relation index plus 1, e.g. index 1 gives "2" and no
                        // selection gives "0".
                        comtopic.SizeRelation = (cmbxValueTrigger.SelectedIndex + 1).ToString();
                        comtopic.Note = tbxNote.Text;
                        // Cache index 0 means enabled.
                        if (cmbxIsCache.SelectedIndex == 0)
                            comtopic.IsCache = true;
                        else
                            comtopic.IsCache = false;
                        listAddCmdTemp.Add(comtopic);
                    }
                    // Added in batch order; commands added before a failing call are not removed
                    // here.
                    foreach(ComTopic comtopic in listAddCmdTemp)
                    {
                        ComDevObj.MonitTopicAdd(comtopic);
                    }
                }
                // Reached only when all commands were added; any error keeps the dialog open and
                // shows the message.
                this.CloseCmdSetWin();            //关闭窗口
            }
            catch(Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }


        public void CloseCmdSetWin()
        {
            try
            {
                // Close is wrapped so a failure shows a message instead of escaping the click
                // handlers.
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


    }
}
