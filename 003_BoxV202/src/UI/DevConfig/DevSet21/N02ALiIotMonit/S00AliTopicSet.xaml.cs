/*
 * Lets the user bind one cloud data point to a register on a field device and give it a slot in
 * the gateway's internal M or D address space, either on a new topic or on one being edited.
 * Choosing a device loads its protocol XML, and each choice then rebuilds the next list: data
 * format, data object, start-address limits, and the allowed value types. All protocol details for
 * the chosen format and object end up in OrderPrtol, which the checks and save helpers read later.
 * On OK, every check runs before anything changes; only then is the topic filled in, taken off its
 * old list and added to the chosen device.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S02DeviceTopic;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S00AliTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S00AliTopicSet : Window
    {
        /// <summary>
        /// Row being edited, as passed in by the caller; its TypeId, ParamId and ALiType are shown
        /// read-only and never written back.
        /// </summary>
        private AliTopicShow ShowTopic;
        /// <summary>
        /// The topic that is filled in and saved; a null Parent marks it as new, any other value
        /// means it is being edited and belongs to that device.
        /// </summary>
        private ComTopic ComTopicObj;                                 //当前命令实体
        private List<ComDevice> DeviceList;                           //当前通信设备列表
        /// <summary>
        /// Set only by cmbxDevNmae_SelectionChanged; the name check, the Siemens check and the
        /// final MonitTopicAdd all read it, so it must be set before OK is pressed.
        /// </summary>
        private ComDevice ComDevObj;                                  //当前选择设备
        /// <summary>
        /// Replaced with the selected device's protocol document on each device change; the
        /// /Info/DataFormat node is read from it by three methods.
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();      //当前保存协议XML对象

        //初始解码协议变量
        private PrtolNode OrderPrtol = new PrtolNode();               //临时协议对象   
        /// <summary>
        /// Keeps the format-level increment so that DevStartAddreRefresh can read an object-level
        /// increment only when the format's value is "1", without being misled by an increment it
        /// overwrote itself earlier.
        /// </summary>
        private string DataFormatIncrement = "";                      //偏移量增量缓存，规避协议刷新时增量参数混乱

        /// <summary>
        /// Set to true only after a successful save, just before the window closes; the caller can
        /// read it to know whether the topic changed.
        /// </summary>
        public Boolean IsEdit = false;                                


        /// <summary>
        /// Only stores the references; the controls are filled later in Window_Loaded, once the
        /// window exists and its selection events can fire.
        /// </summary>
        public S00AliTopicSet(AliTopicShow showtopic)
        {
            InitializeComponent();

            ShowTopic = showtopic;
            ComTopicObj = showtopic.ComTopicObj;
        }

        /// <summary>
        /// 初始显示内容
        /// </summary>
        private void InitShow()
        {
            // The auto-allot flag is a shared setting, not a per-topic one, so the dialog opens in
            // whatever mode was used last; the manual A-BOX address row is hidden in auto mode.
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

            tbxAliTypeID.Text = ShowTopic.TypeId;
            tbxAliItemID.Text = ShowTopic.ParamId;
            tbxOrdName.Text = ComTopicObj.CmdName;
            tbxAliType.Text = ShowTopic.ALiType;

            // The device names are added in list order, so an index in cmbxDevNmae matches the
            // same index in DeviceList.
            DeviceList = AboxInfo21.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice d in DeviceList)
            {
                cmbxDevNmae.Items.Add(d.DeviceName);
            }


            //新建
            if (ComTopicObj.Parent == null)
            {
                // Setting the index raises cmbxDevNmae_SelectionChanged at once, which loads the
                // first device's protocol and sets off the format, object, address and type
                // refreshes in turn.
                cmbxDevNmae.SelectedIndex = 0;       //可能要给个默认值

                if (!string.IsNullOrEmpty(ComTopicObj.MqttType))
                {
                    //如果设置类型不是bool类型，需要先转为值类型，再update值，否则改变地址偏移会出错
                    if (!ComTopicObj.MqttType.ToUpper().Contains("BOOL"))
                    {
                        // Index 1 is the second DataFormat entry read from the protocol file, so
                        // this depends on that entry not being a bit format; the new format again
                        // rebuilds the object and type lists before the type is chosen below.
                        cmbxObjFormat.SelectedIndex = 1;
                    }

                    // This runs after the type list has been rebuilt, so it overrides the first
                    // entry that RefreshMDataType selected by default.
                    cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                }
            }
            //编辑
            else
            {
                // Each assignment in this branch rebuilds the lists that follow it, so the order
                // must stay device, format, object, offset, type; setting the type before the
                // format would lose it.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;

                // DB objects are kept as a single "DB" entry plus a number; for example, a stored
                // "DB12" selects "DB" and puts "12" into tbxDBOffset.
                if (ComTopicObj.ShowObjName.Contains("DB"))
                {
                    cmbxDataObjName.SelectedValue = "DB";
                    tbxDBOffset.Text = ComTopicObj.ShowObjName.Replace("DB", "");
                }
                else
                    cmbxDataObjName.SelectedValue = ComTopicObj.ShowObjName;

                // A dotted offset is split into its integer and decimal parts; for example, "12.3"
                // gives "12" in the text box and "3" in the decimal combo.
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

            // The note is loaded for both new and edited topics, since ComTopicObj may already
            // carry one.
            tbxNote.Text = ComTopicObj.Note;
        }


        #region UI通用事件及方法

        /// <summary>
        /// 窗体载入
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // InitShow is run from Loaded, not from the constructor, so the selection cascade runs
            // against a window that exists; any failure is shown as a message and the dialog stays
            // open.
            try
            {
                this.InitShow();
            }
            catch (Exception e1)
            {
                MsgHint.Show(e1.Message);
            }
        }

        /// <summary>
        /// The rectangle's name picks the action; in this window's markup only recCloseWin uses
        /// this handler, so in practice the handler closes the window.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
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

        /// <summary>
        /// DragMove throws if the left button is no longer down when it runs, and the empty catch
        /// keeps that from reaching the user.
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
        /// 参数_编辑框 可编辑状态切换时重新定义边框粗细颜色，清空禁用状态的文本框内容
        /// </summary>
        private void Textbox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When a text box is disabled its text is cleared as well as grayed, so any code that
            // reads it afterwards sees an empty string.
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
                    tbx.Text = "";
                }
            }
            catch(Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// 是否自动分配切换
        /// </summary>
        private void swbtnAutoallot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This writes the shared auto-allot flag, which BtnOK_Click reads to choose between
            // automatic and manual A-BOX addressing, and later dialogs start from it.
            if (swbtnAutoallot.ShowStatue == true)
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
        /// 通讯设备选择刷新协议
        /// </summary>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Looks up the device by display name, loads its protocol XML, and rebuilds the format
            // list; if no device has that name, an exception is thrown and the message shown.
            try
            {
                string devname = cmbxDevNmae.SelectedItem.ToString();
                ComDevObj = null;

                foreach (ComDevice d in DeviceList)
                {
                    if (d.DeviceName == devname)
                    {
                        ComDevObj = d;

                        // The protocol document is replaced only when a device matches, so after a
                        // failed match the previous document stays loaded.
                        XmlProtocolObj = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);

                        break;
                    }
                }
                if (ComDevObj == null)
                {
                    throw new Exception("通信设备匹配失败！");
                }

                cmbxObjFormat.Items.Clear();
                // Trigger-type points are limited to the single "Bit" format, whatever the
                // protocol file offers.
                if (ComTopicObj.AliType.Contains("Trigger"))
                {
                    cmbxObjFormat.Items.Add("Bit");
                }
                else
                {
                    // Each child element of /Info/DataFormat becomes one format entry, named after
                    // the element, in file order.
                    XmlNode xmlnode1 = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode n in xmlnode1)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(n.Name);
                        }
                        catch { }
                    }
                }

                // Selecting the first format raises CmbxDataFormat_SelectionChanged, which goes on
                // to fill the data object and type lists.
                cmbxObjFormat.SelectedIndex = 0;
                
            }
            catch (Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// 刷新对象类型，默认BOOL
        /// </summary>
        private void RefreshMDataType()
        {
            // Rebuilds the value-type list to fit the format: "Bit" allows only BOOL and locks the
            // combo, "Word" drops the 8-bit types, and "DWord" drops the 8- and 16-bit types. For
            // example, after "Word", INT16U is the first entry and is selected.
            try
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

                    //Word类型和DWord类型只能匹配一定类型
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


                // Any exception here is swallowed, for example when the format combo has no
                // selection, which leaves the type list empty.
                cmbxMqttType.SelectedIndex = 0;                
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// 数据格式刷新对象集合
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Reads the selected format's attributes into OrderPrtol, fills the data-object list
            // from the format's child elements, and then refreshes the value types; a missing
            // attribute makes its lookup throw, and the catch puts in the default.
            cmbxDataObjName.Items.Clear();

            //被动精确刷新协议XML实体
            if ((XmlProtocolObj != null) && (cmbxObjFormat.SelectedValue != null))
            {
                XmlNode formatlist = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // The format name is stored before the node search, so OrderPrtol keeps it even if
                // no node matches.
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();

                foreach (XmlNode format in formatlist)
                {
                    try
                    {
                        if (cmbxObjFormat.SelectedValue.ToString() == format.Name)
                        {
                            try
                            {
                                // Attribute defaults when absent: increment "1", maxDecimalNum
                                // "7", maxNumOneCmd "99999", objectNumScale "2".
                                OrderPrtol.Increment = format.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // Copied here because DevStartAddreRefresh may overwrite
                            // OrderPrtol.Increment with an object-level value.
                            DataFormatIncrement = OrderPrtol.Increment;

                            try
                            {
                                OrderPrtol.MaxDecimalNum = format.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }

                            try
                            {
                                OrderPrtol.MaxNumOneCmd = format.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }
                            try
                            {
                                // When the format also carries maxnum2, that value replaces the
                                // maxNumOneCmd value read just above, and PLCObjNumCheck uses the
                                // result.
                                OrderPrtol.MaxNumOneCmd = format.Attributes["maxnum2"].Value;
                            }
                            catch
                            {
                            }

                            try
                            {
                                OrderPrtol.ObjectNumScale = format.Attributes["objectNumScale"].Value;
                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }

                            // Every child whose name contains "DB" collapses into one "DB" entry;
                            // for example, DB0 and DB1 nodes produce a single "DB" item, and the
                            // number is typed into tbxDBOffset.
                            foreach (XmlNode conf in format)
                            {
                                if (conf.Name.Contains("DB"))
                                {
                                    if (!cmbxDataObjName.Items.Contains("DB"))
                                        cmbxDataObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxDataObjName.Items.Add(conf.Name);
                                }
                            }

                            break;
                        }
                    }
                    catch { }
                }

                // Selecting the first object raises CmbxDataObjName_SelectionChanged, so the
                // object-level address limits are loaded before the types are refreshed below.
                cmbxDataObjName.SelectedIndex = 0;
            }

            // This runs outside the protocol check, so the type list is rebuilt even when no
            // document or format is available.
            RefreshMDataType();
        }

        /// <summary>
        /// 检查输入偏移值是否符合保存条件
        /// </summary>
        /// <returns>Ture:符合规定空间，false：输入的偏移量错误</returns>
        private Boolean CheckDevOffInt()
        {
            // Returns false, and resets the text to the protocol's StartValue, when the converted
            // start address lies outside ShowValueMin to ShowValueMax. An empty ValueMin or
            // ValueMax skips the check, and DevStartAddreRefresh sets ValueMax empty when the
            // protocol has no ValueMax.
            if ((OrderPrtol.ValueMin != "") && (OrderPrtol.ValueMax != ""))
            {
                // The text is passed through PrtolNode.SysConvert with the object's ViewPower and
                // the result parsed as a decimal Int64; text that doesn't convert throws, and the
                // caller shows that message.
                Int64 tfpoint = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text, OrderPrtol.ViewPower));

                if ((OrderPrtol.ShowValueMin <= tfpoint) && (tfpoint <= OrderPrtol.ShowValueMax))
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
                return true;
        }

        /// <summary>
        /// 过滤输入的内容，只允许输入对应的进制匹配值
        /// </summary>      
        private Boolean CheckDevOffInput(string strinput)
        {
            // Returns true when the typed text holds a character outside the digits of the
            // object's base, and the caller uses that value to reject the keystroke. For example,
            // with ViewPower "16", "G" matches and is blocked while "f" passes. Any other base
            // falls back to decimal digits.
            Regex re_match = new Regex(@"[^0-9]");
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re_match = new Regex(@"[^0-7]");
                    break;
                case "10":
                    re_match = new Regex(@"[^0-9]");
                    break;
                case "16":
                    re_match = new Regex(@"[^A-Fa-f0-9]");
                    break;
            }

            return re_match.IsMatch(strinput);
        }

        /// <summary>
        /// 设备起始地址刷新
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Loads the selected object's node from the protocol into OrderPrtol, including base,
            // start value, read-only flag, mapped name and address range. It then re-checks the
            // current start address and sets up the decimal combo for bit-addressed objects.
            string objname = "";
            if ((cmbxDataObjName.SelectedItem != null) && (cmbxDataObjName.SelectedItem.ToString() == "DB"))
            {
                tbxDBOffset.Visibility = Visibility.Visible;
                // "DB0" serves as a marker here: it keeps the combo's "DB" text from replacing
                // objname in the loop, and the DB object's node is looked up by that name.
                objname = "DB0";
            }
            else
                tbxDBOffset.Visibility = Visibility.Hidden;

            //起始偏移地址
            cmbxDevOffDeci.Items.Clear();

            //被动精确刷新协议XML实体
            if (XmlProtocolObj != null)
            {
                XmlNode formatlist = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode format in formatlist)
                {
                    try
                    {
                        if (objname != "DB0")
                            objname = cmbxDataObjName.SelectedItem.ToString();

                        if (cmbxObjFormat.SelectedValue.ToString() == format.Name)
                        {
                            foreach (XmlNode obj in format)
                            {
                                if (obj.Name == objname)
                                {
                                    // Object-level increment and maxDecimalNum are read only when
                                    // the format-level increment is "1"; otherwise the format's
                                    // values stay in force.
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = obj.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }
                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = obj.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }
                                    try
                                    {
                                        // Each missing child element makes its lookup throw; the
                                        // defaults are base "10", start "0", read-write, the
                                        // object's own name, min "0" and no max.
                                        OrderPrtol.ViewPower = obj.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }
                                    try
                                    {
                                        OrderPrtol.StartValue = obj.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ReadOnly = obj.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }
                                    try
                                    {
                                        OrderPrtol.MapObjectName = obj.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = obj.Name;
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMin = obj.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }
                                    try
                                    {
                                        OrderPrtol.ValueMax = obj.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        // An empty maximum turns off the range check in
                                        // CheckDevOffInt for this object.
                                        OrderPrtol.ValueMax = "";
                                    }

                                    break;
                                }
                            }
                            // The current text is checked against the new limits, so switching
                            // object can reset the start address to that object's StartValue.
                            CheckDevOffInt();

                            // An increment of "0.1" means bit-level addresses: the decimal combo
                            // lists 0 up to MaxDecimalNum, inclusive. For example, "7" gives eight
                            // entries, 0 to 7, with 0 selected.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                int maxdeci = Convert.ToInt32(OrderPrtol.MaxDecimalNum);
                                for (int i = 0; i <= maxdeci; i++)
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
        /// 数据格式切换刷新对象类型
        /// </summary>
        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also sets the A-BOX area label: "M" for a bit format, "D" otherwise, which is the
            // same rule BtnOK_Click uses for ABoxObj.
            try
            {
                this.DataObjNameRefresh();

                if (cmbxObjFormat.SelectedValue != null)
                {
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
            catch (Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// 数据对象类型切换
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception from the protocol lookup is shown to the user instead of being thrown
            // out of the event.
            try
            {
                this.DevStartAddreRefresh();
            }
            catch (Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// 数据从地址输入时，控制输入内容不符合保存格式
        /// </summary>
        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true stops WPF from adding the text, so only digits valid in the
            // object's base reach the box; the DB number box shares this handler and so follows
            // the same base.
            try
            {
                e.Handled = this.CheckDevOffInput(e.Text);
            }
            catch (Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// 数据从地址失去焦点时控制数据超过边界值
        /// </summary>
        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            // When focus leaves, an out-of-range value is silently replaced with StartValue; the
            // same check runs again on OK and blocks saving if the value is still out of range.
            try
            {
                this.CheckDevOffInt();
            }
            catch (Exception e1)
            {
                MsgHint.Show( e1.Message);
            }
        }

        /// <summary>
        /// The note box's TextChanged event is wired to this handler, which does nothing, so typing
        /// a note has no effect until OK is pressed.
        /// </summary>
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion

        #region 保存方法集合

        /// <summary>
        /// Accepts a name only if it passes the character-set test, is at most 20 bytes long, is
        /// not all digits and is not already used on the selected device; an unchanged name returns
        /// before the digit and duplicate checks.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {

                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    // The limit counts bytes as StringFormat.GetByteLength measures them, so a
                    // name mixing Chinese and Latin letters reaches it with fewer characters than
                    // a Latin-only one.
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", " is too long, please edit again"));

                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }

                    // Without this early return, an edited topic that keeps its name on its own
                    // device would match itself in the duplicate loop below.
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;

                    //纯数字检测
                    string sKey = CommandBatchAdd21.GetDelIndexName(tbxOrdName.Text);
                    // An empty key from GetDelIndexName is taken to mean the name is made only of
                    // digits.
                    if (string.IsNullOrEmpty(sKey))
                        throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));

                    //指令重名检测
                    foreach (ComTopic ct in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == ct.CmdName)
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
        /// Delegates to CheckDevOffInt, which also resets the text to StartValue when it fails.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt())
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));
        }

        /// <summary>
        /// Gives how many device objects the chosen value type fills in the chosen format. For
        /// example, Float over Word gives 2, Double over Byte gives 8, and INT16S over Word gives
        /// 1. Combinations not listed, such as a 32-bit type over a format other than Byte, Word or
        /// DWord, fall through to the exception.
        /// </summary>
        private int GetPLCObjNum()
        {
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string mqttype = cmbxMqttType.SelectedValue.ToString();
                if (mqttype == "BOOL" || mqttype == "INT8U" || mqttype == "INT8S")
                    return 1;
                else if (mqttype == "INT16U" || mqttype == "INT16S")
                {
                    // A 16-bit value takes two objects only when the format name contains "BYTE";
                    // every other format counts it as one.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                else if (mqttype == "INT32U" || mqttype == "INT32S" || mqttype == "Float")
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
                else if (mqttype == "INT64S" || mqttype == "Double")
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
            }

            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        /// <summary>
        /// Rejects a type whose object count is above the protocol's per-command limit; for
        /// example, with a limit of "1", Double over Word needs 4 and fails. The limit text must
        /// parse as an integer, and a visible DB number must parse as a UInt32.
        /// </summary>
        private void PLCObjNumCheck()
        {
            int objnum = GetPLCObjNum();
            if (objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }

            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // Convert.ToUInt32 throws for empty, non-numeric, negative or too-large text, so a
                // bad DB number stops the save here; the parsed value itself is not used.
                UInt32 dbindex = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        /// <summary>
        /// Checks the note only while its box is visible; a single "-" is accepted as it is, and
        /// anything else must pass the XML character test and be at most 20 bytes.
        /// </summary>
        private void OrderNoteCheck()
        {
            if (tbxNote.IsVisible)
            {
                if (tbxNote.Text == "-") return;

                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));

                if (StringFormat.GetByteLength(tbxNote.Text) > 20)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        /// <summary>
        /// Applies only when the device's protocol file name contains "SIEMENS": a Word format then
        /// needs a 16-bit integer type, and a DWord format needs a 32-bit integer or Float; other
        /// formats are not checked.
        /// </summary>
        private void SiemensCheck()
        {
            if (ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqtttype = GetMqttObjType();

                if (cmbxObjFormat.Text.ToUpper() == "WORD")
                {
                    if (!(mqtttype.Contains("INT16U") || mqtttype.Contains("INT16S")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }

                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (!(mqtttype.Contains("INT32U") || mqtttype.Contains("INT32S") || mqtttype.Contains("Float")))
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// 获取设备通讯偏移
        /// </summary>
        /// <returns></returns>
        private string ParseOffAddr()
        {
            // Turns the typed start address into the offset that is stored. With a non-zero
            // StartValue, the result is converted input minus converted StartValue plus ValueMin;
            // for example, 5 - 1 + 0 gives "4". Otherwise it is converted input plus ValueMin,
            // with ".n" added for 0.1 increments; for example, 5 + 100 with decimal 3 gives
            // "105.3".
            string input_p = tbxDevOffInt.Text;

            string point = PrtolNode.SysConvert(input_p, OrderPrtol.ViewPower);

            // Note that the non-zero StartValue branch never appends the decimal part, even when
            // the increment is "0.1".
            if (OrderPrtol.StartValue != "0")
            {
                string startpoint = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 offpoint = Convert.ToInt64(point) - Convert.ToInt64(startpoint);

                return (offpoint + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                string offpoint = (Convert.ToInt64(point) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();

                if (OrderPrtol.Increment == "0.1")
                    return offpoint + "." + cmbxDevOffDeci.Text;
                else
                    return offpoint;
            }
        }

        /// <summary>
        /// Every topic saved here counts one value, and the A-BOX size and overlap calculations use
        /// this count.
        /// </summary>
        private string GetMqttCount()
        {
            return "1";
        }

        /// <summary>
        /// A-BOX对象方式获取
        /// </summary>
        /// <returns></returns>
        private string GetMqttObjType()
        {
            // Throws a NullReferenceException when no type is selected; the save path catches it
            // and shows it as a format error.
            return cmbxMqttType.SelectedValue.ToString();
        }

        /// <summary>
        /// 刷新设备位空间(Abox)
        /// </summary>
        private string AboxObjOffParse()
        {
            // Picks an A-BOX start address on its own. Addresses below 10 are never handed out,
            // and the default is the address just past the highest end address in the same area, M
            // for bit formats and D otherwise. If that would pass ABoxMaxAddr, the method searches
            // the sorted ranges for a large enough gap, and throws when none is found.
            try
            {
                List<ComTopic> allabox = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (ComTopicObj.Parent == null)
                {
                    // With no topics anywhere, the first address is always 10.
                    if (allabox.Count > 0)
                    {
                        int maxaddr = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic r in allabox)
                            {
                                if (r.ABoxObj == "M")
                                {
                                    if (r.ABoxEndAdder > maxaddr)
                                    {
                                        maxaddr = r.ABoxEndAdder;
                                    }
                                }
                            }

                            // A highest end of 9 or less, including the starting value 0 when no
                            // topic is in this area, gives address 10.
                            if (maxaddr <= 9)
                            {
                                return "10";
                            }
                            else
                            {
                                // A trial topic is used only so that ComTopic can work out its end
                                // address and size from format, type and count for the candidate
                                // offset.
                                ComTopic t0 = new ComTopic();
                                t0.ABoxObj = "M";
                                t0.ObjFormat = "Bit";
                                t0.MqttType = GetMqttObjType();
                                t0.MqttNum = GetMqttCount();
                                t0.ABoxOffset = (maxaddr + 1).ToString();

                                if (t0.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    // The scratch list starts with a one-bit placeholder at 9,
                                    // which acts as a lower fence so the gap just above 9 can be
                                    // found, and then holds copies of every M topic.
                                    List<ComTopic> tr = new List<ComTopic>();
                                    ComTopic t1 = new ComTopic();
                                    t1.ABoxObj = "M";
                                    t1.ObjFormat = "Bit";
                                    t1.ABoxOffset = "9";
                                    t1.MqttType = "BOOL";
                                    t1.MqttNum = "1";
                                    tr.Add(t1);

                                    foreach (ComTopic tt in allabox)
                                    {
                                        if (tt.ABoxObj == "M")
                                        {
                                            ComTopic nt = new ComTopic();
                                            nt.ABoxObj = tt.ABoxObj;
                                            nt.ObjFormat = tt.ObjFormat;
                                            nt.ABoxOffset = tt.ABoxOffset;
                                            nt.MqttType = tt.MqttType;
                                            nt.MqttNum = tt.MqttNum;

                                            tr.Add(nt);
                                        }
                                    }
                                    // Sorting uses ComTopic's own ordering. The gap is the next
                                    // start minus the previous end and must be larger than the new
                                    // topic's size; for example, ends at 19 and a next start of 40
                                    // give a gap of 21, which fits a size of 2 at address 20.
                                    tr.Sort();
                                    for (int i = 0; i < (tr.Count - 1); i++)
                                    {
                                        int spacevalue = tr[i + 1].ABoxStartAdder - tr[i].ABoxEndAdder;
                                        if (spacevalue > t0.NumABox)
                                        {
                                            return (tr[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }

                                // Appending after the highest end is the normal result when the
                                // space limit is not reached.
                                return (maxaddr + 1).ToString();
                            }
                        }
                        else
                        {
                            // Same search as the bit case, but over D topics, using the selected
                            // format for the candidate's size.
                            foreach (ComTopic r in allabox)
                            {
                                if (r.ABoxObj == "D")
                                {
                                    if (r.ABoxEndAdder > maxaddr)
                                    {
                                        maxaddr = r.ABoxEndAdder;
                                    }
                                }
                            }

                            if (maxaddr <= 9)
                            {
                                return "10";
                            }
                            else
                            {
                                ComTopic t0 = new ComTopic();
                                t0.ABoxObj = "D";
                                t0.ObjFormat = cmbxObjFormat.Text;
                                t0.MqttType = GetMqttObjType();
                                t0.MqttNum = GetMqttCount();
                                t0.ABoxOffset = (maxaddr + 1).ToString();

                                if (t0.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    // The D placeholder is one Word INT16U value at 9, playing the
                                    // same fence role as the bit one.
                                    List<ComTopic> tr = new List<ComTopic>();
                                    ComTopic t1 = new ComTopic();
                                    t1.ABoxObj = "D";
                                    t1.ObjFormat = "Word";
                                    t1.ABoxOffset = "9";
                                    t1.MqttType = "INT16U";
                                    t1.MqttNum = "1";
                                    tr.Add(t1);

                                    foreach (ComTopic tt in allabox)
                                    {
                                        if (tt.ABoxObj == "D")
                                        {
                                            ComTopic nt = new ComTopic();
                                            nt.ABoxObj = tt.ABoxObj;
                                            nt.ObjFormat = tt.ObjFormat;
                                            nt.ABoxOffset = tt.ABoxOffset;
                                            nt.MqttType = tt.MqttType;
                                            nt.MqttNum = tt.MqttNum;

                                            tr.Add(nt);
                                        }
                                    }
                                    tr.Sort();
                                    for (int i = 0; i < (tr.Count - 1); i++)
                                    {
                                        int spacevalue = tr[i + 1].ABoxStartAdder - tr[i].ABoxEndAdder;
                                        if (spacevalue > t0.NumABox)
                                        {
                                            return (tr[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }

                                return (maxaddr + 1).ToString();
                            }
                        }
                    }
                    else
                    {
                        return "10";
                    }
                }
                else
                {
                    // For an edited topic, the current offset is kept when the new layout needs no
                    // more A-BOX units than the old one and the format is unchanged, so shrinking
                    // or keeping a type never moves the topic.
                    ComTopic t0 = new ComTopic();
                    t0.ObjFormat = cmbxObjFormat.Text;
                    t0.MqttType = GetMqttObjType();
                    t0.MqttNum = GetMqttCount();

                    if (t0.NumABox <= ComTopicObj.NumABox && t0.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }

                    // With one topic or none in the whole list, address 10 is returned.
                    if (allabox.Count > 1)
                    {
                        int maxaddr = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic r in allabox)
                            {
                                // The edited topic is left out of the highest-end search, both by
                                // reference and by its end address, so its own slot doesn't push
                                // the new address upward.
                                if (r.ABoxObj == "M" && r.ABoxEndAdder > maxaddr && r != ComTopicObj)
                                {
                                    if (ComTopicObj.ABoxObj != "M" || r.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        maxaddr = r.ABoxEndAdder;
                                    }
                                }
                            }

                            if (maxaddr <= 9)
                            {
                                return "10";
                            }
                            else
                            {
                                t0.ABoxObj = "M";
                                t0.ObjFormat = "Bit";
                                t0.MqttType = GetMqttObjType();
                                t0.MqttNum = GetMqttCount();
                                t0.ABoxOffset = (maxaddr + 1).ToString();

                                if (t0.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> tr = new List<ComTopic>();
                                    ComTopic t1 = new ComTopic();
                                    t1.ABoxObj = "M";
                                    t1.ObjFormat = "Bit";
                                    t1.ABoxOffset = "9";
                                    t1.MqttType = "BOOL";
                                    t1.MqttNum = "1";
                                    tr.Add(t1);

                                    foreach (ComTopic tt in allabox)
                                    {
                                        // The edited topic is left out of the gap list, so its old
                                        // range counts as free space.
                                        if (tt.ABoxObj == "M" && ComTopicObj != tt)
                                        {
                                            ComTopic nt = new ComTopic();
                                            nt.ABoxObj = tt.ABoxObj;
                                            nt.ObjFormat = tt.ObjFormat;
                                            nt.ABoxOffset = tt.ABoxOffset;
                                            nt.MqttType = tt.MqttType;
                                            nt.MqttNum = tt.MqttNum;

                                            tr.Add(nt);
                                        }
                                    }
                                    tr.Sort();
                                    for (int i = 0; i < (tr.Count - 1); i++)
                                    {
                                        int spacevalue = tr[i + 1].ABoxStartAdder - tr[i].ABoxEndAdder;
                                        if (spacevalue > t0.NumABox)
                                        {
                                            return (tr[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }

                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }

                                return (maxaddr + 1).ToString();

                            }
                        }
                        else
                        {
                            foreach (ComTopic r in allabox)
                            {
                                // Here only the end address is compared to the edited topic's, so
                                // any D topic sharing that end is skipped as well while the edited
                                // topic is in D.
                                if (r.ABoxObj == "D" && r.ABoxEndAdder > maxaddr)
                                {
                                    if (ComTopicObj.ABoxObj != "D" || r.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                    {
                                        maxaddr = r.ABoxEndAdder;
                                    }
                                }
                            }

                            if (maxaddr <= 9)
                            {
                                return "10";
                            }
                            else
                            {
                                t0.ABoxObj = "D";
                                t0.ObjFormat = cmbxObjFormat.Text;
                                t0.MqttType = GetMqttObjType();
                                t0.MqttNum = GetMqttCount();
                                t0.ABoxOffset = (maxaddr + 1).ToString();

                                if (t0.ABoxEndAdder > LoadParam.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> tr = new List<ComTopic>();
                                    ComTopic t1 = new ComTopic();
                                    t1.ABoxObj = "D";
                                    t1.ObjFormat = "Word";
                                    t1.ABoxOffset = "9";
                                    t1.MqttType = "INT16U";
                                    t1.MqttNum = "1";
                                    tr.Add(t1);

                                    foreach (ComTopic tt in allabox)
                                    {
                                        if (tt.ABoxObj == "D" && ComTopicObj != tt)
                                        {
                                            ComTopic nt = new ComTopic();
                                            nt.ABoxObj = tt.ABoxObj;
                                            nt.ObjFormat = tt.ObjFormat;
                                            nt.ABoxOffset = tt.ABoxOffset;
                                            nt.MqttType = tt.MqttType;
                                            nt.MqttNum = tt.MqttNum;

                                            tr.Add(nt);
                                        }
                                    }
                                    tr.Sort();
                                    for (int i = 0; i < (tr.Count - 1); i++)
                                    {
                                        int spacevalue = tr[i + 1].ABoxStartAdder - tr[i].ABoxEndAdder;
                                        if (spacevalue > t0.NumABox)
                                        {
                                            return (tr[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！", "Abox object space insufficient!"));
                                }

                                return (maxaddr + 1).ToString();

                            }
                        }
                    }
                    else
                    {
                        return "10";
                    }

                }

            }
            catch (Exception e1)
            {
                // Every failure, including running out of space, is thrown again with a "data
                // processing" prefix; BtnOK_Click then adds its own "format checking" prefix in
                // front.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + e1.Message);
            }
        }

        /// <summary>
        /// 获取指定ABox对象偏移空间
        /// </summary>
        /// <param name="objaddr"></param>
        /// <returns></returns>
        private string AboxObjOffParse(Int64 objaddr)
        {
            // Takes the address the user typed and checks that the range it would fill does not
            // overlap any topic in the same area. The 0 to 99999 range check runs before the try
            // block, so its message is not prefixed. On success the typed address is returned
            // unchanged, as text.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }

            try
            {
                List<ComTopic> allabox = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();

                if (ComTopicObj.Parent == null)
                {
                    if (allabox.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            // The trial topic gets format, type, count and offset, so that
                            // ComTopic can work out its start and end addresses.
                            ComTopic nt = new ComTopic();
                            nt.ObjFormat = cmbxObjFormat.Text;
                            nt.MqttType = GetMqttObjType();
                            nt.MqttNum = GetMqttCount();
                            nt.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic t in allabox)
                            {
                                if (t.ABoxObj == "M")
                                {
                                    // The four tests together catch every overlap: either range
                                    // starting or ending inside the other. For example, an
                                    // existing range of 10 to 13 and a new one of 12 to 15 match
                                    // the first test.
                                    if (t.ABoxStartAdder <= nt.ABoxStartAdder && nt.ABoxStartAdder <= t.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (t.ABoxStartAdder <= nt.ABoxEndAdder && nt.ABoxEndAdder <= t.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (nt.ABoxStartAdder <= t.ABoxStartAdder && t.ABoxStartAdder <= nt.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (nt.ABoxStartAdder <= t.ABoxEndAdder && t.ABoxEndAdder <= nt.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }

                            // The typed address is returned only after no M topic overlaps it.
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic nt = new ComTopic();
                            nt.ObjFormat = cmbxObjFormat.Text;
                            nt.MqttType = GetMqttObjType();
                            nt.MqttNum = GetMqttCount();
                            nt.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic t in allabox)
                            {
                                if (t.ABoxObj == "D")
                                {
                                    if (t.ABoxStartAdder <= nt.ABoxStartAdder && nt.ABoxStartAdder <= t.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (t.ABoxStartAdder <= nt.ABoxEndAdder && nt.ABoxEndAdder <= t.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (nt.ABoxStartAdder <= t.ABoxStartAdder && t.ABoxStartAdder <= nt.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                    else if (nt.ABoxStartAdder <= t.ABoxEndAdder && t.ABoxEndAdder <= nt.ABoxEndAdder)
                                    {
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                    }
                                }
                            }

                            // The typed address is returned only after no D topic overlaps it.
                            return objaddr.ToString();
                        }
                    }
                    else
                    {
                        // With no topics at all there is nothing to clash with, so any address in
                        // range is accepted.
                        return objaddr.ToString();
                    }
                }
                else
                {
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic nt = new ComTopic();
                        nt.ObjFormat = cmbxObjFormat.Text;
                        nt.MqttType = GetMqttObjType();
                        nt.MqttNum = GetMqttCount();
                        nt.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic t in allabox)
                        {
                            // In edit mode, the edited topic itself is skipped, which keeps it from
                            // clashing with its own old range.
                            if (t.ABoxObj == "M" && ComTopicObj != t)
                            {
                                if (t.ABoxStartAdder <= nt.ABoxStartAdder && nt.ABoxStartAdder <= t.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (t.ABoxStartAdder <= nt.ABoxEndAdder && nt.ABoxEndAdder <= t.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (nt.ABoxStartAdder <= t.ABoxStartAdder && t.ABoxStartAdder <= nt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (nt.ABoxStartAdder <= t.ABoxEndAdder && t.ABoxEndAdder <= nt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }

                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic nt = new ComTopic();
                        nt.ObjFormat = cmbxObjFormat.Text;
                        nt.MqttType = GetMqttObjType();
                        nt.MqttNum = GetMqttCount();
                        nt.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic t in allabox)
                        {
                            // The same self-exclusion applies in the D area.
                            if (t.ABoxObj == "D" && ComTopicObj != t)
                            {
                                if (t.ABoxStartAdder <= nt.ABoxStartAdder && nt.ABoxStartAdder <= t.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (t.ABoxStartAdder <= nt.ABoxEndAdder && nt.ABoxEndAdder <= t.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (nt.ABoxStartAdder <= t.ABoxStartAdder && t.ABoxStartAdder <= nt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                                else if (nt.ABoxStartAdder <= t.ABoxEndAdder && t.ABoxEndAdder <= nt.ABoxEndAdder)
                                {
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写",  "This address is occupied by other orders, please fill in again"));
                                }
                            }
                        }

                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception e1)
            {
                // Adds the same prefix as the automatic version, so both paths report errors in
                // the same way.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n",  "Data processing error: \r\n") + e1.Message);
            }
        }

        /// <summary>
        /// Gives the device object name that is saved: the protocol's mapped name, or "DB" plus the
        /// typed number for DB objects; for example, a DB number of 5 gives "DB5".
        /// </summary>
        private string GetPlcObjName()
        {
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return "DB" + tbxDBOffset.Text;
            else
                return OrderPrtol.MapObjectName;
        }

        /// <summary>
        /// Builds the display text of object name, dash and start address; for example, "DB5-12.3"
        /// with a decimal part, or "I-1F" with hex digits upper-cased when there is no decimal
        /// part.
        /// </summary>
        private string GetShowObjName()
        {
            string showname;
            if (cmbxDataObjName.Text.Contains("DB"))
                showname = "DB" + tbxDBOffset.Text;
            else
                showname = cmbxDataObjName.Text;

            // The decimal part is added whenever the decimal combo is enabled, which
            // DevStartAddreRefresh does only for a 0.1 increment.
            if (cmbxDevOffDeci.IsEnabled == true)
            {
                return showname + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            }
            else
            {
                return showname + "-" + tbxDevOffInt.Text.ToUpper();
            }

        }
        #endregion

        #region 通用按钮方法
        /// <summary>
        /// 取消，关闭窗口
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving; IsEdit stays false, so the caller sees no change.
            this.Close();
        }

        /// <summary>
        /// 确定，保存并关闭
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //检查对象名称、ID、名称、备注、起始地址、结束地址输入的合法性
            string devoffset;
            string aboxaddr;
            // All checks and address work run first, and any failure shows a message and returns
            // before ComTopicObj is touched. The checks run in order: name, start address, object
            // count, note, Siemens types. Then the device offset is parsed, and the A-BOX address
            // is found automatically or checked manually, following the shared auto-allot flag.
            try
            {
                OrdNameCheck();

                // This comes before ParseOffAddr, because the range check can reset the
                // start-address text to StartValue and the offset must be parsed from the checked
                // text.
                StartAddreCheck();

                PLCObjNumCheck();

                OrderNoteCheck();

                SiemensCheck();

                //解析非合法性转为保存数据
                devoffset = ParseOffAddr();

                // The manual path reads the NumberBox value directly, so the range and overlap
                // checks in the Int64 overload decide whether it is accepted.
                if (LoadParam.Init.IsAutoAllot)
                    aboxaddr = AboxObjOffParse();
                else
                    aboxaddr = AboxObjOffParse(nbxAboxOff.Number);

            }
            catch (Exception e1)
            {
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + e1.Message);
                return;
            }

            try
            {
                // New topics get a command ID here, after all checks have passed, so no ID is used
                // up by a failed save.
                if (ComTopicObj.Parent == null)
                {
                    ComTopicObj.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                }

                ComTopicObj.ABoxOffset = aboxaddr;
                ComTopicObj.CmdName = tbxOrdName.Text;
                // The protocol's read-only flag is compared without regard to case: "TRUE" gives
                // "RO", and any other value gives "RW".
                if (OrderPrtol.ReadOnly.ToUpper() == "TRUE")
                    ComTopicObj.CmdType = "RO";
                else
                    ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = devoffset;
                ComTopicObj.ShowObj = GetShowObjName();

                // The A-BOX area follows the format name, the same rule used for the label and the
                // address search: "M" for bit formats, "D" for everything else.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT"))
                    ComTopicObj.ABoxObj = "M";
                else
                    ComTopicObj.ABoxObj = "D";
                ComTopicObj.MqttType = GetMqttObjType();

                ComTopicObj.Note = tbxNote.Text;

                // Before the topic is added to the chosen device, it is taken off the list it is
                // on now: a new topic comes off ALiIotTopic, and an edited one comes off its old
                // device's group. This means a change of device moves the topic instead of copying
                // it.
                if (this.ComTopicObj.Parent == null)
                {
                    AboxInfo21.Init.TopicParam.ALiIotTopic.Remove(this.ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(this.ComTopicObj);
                }
                ComDevObj.MonitTopicAdd(ComTopicObj);

                // IsEdit is set only after MonitTopicAdd returns without an exception, so a failed
                // add leaves the window open and IsEdit false.
                this.IsEdit = true;
                this.Close();
            }
            catch (Exception e1)
            {
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + e1.Message);
            }
        }

        #endregion
    }
}
