/*
 * Edits one cloud data point (a ComTopic) in a dialog. It ties the point to a register on a
 * communication device and to an address in the ABox's own M (bit) or D (data) area. Choosing a
 * device loads that device's protocol XML, and each selection then refills the next: data formats,
 * object names, start-address rules, MQTT types. The rules read from the XML are kept in
 * OrderPrtol, which the range, input and offset methods share. On OK, all checks run first and
 * only then is ComTopicObj overwritten and moved under the chosen device. The ABox address is
 * either allocated (next free after the highest used, or a gap) or typed in and tested for
 * overlap.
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

using System.Xml;
using System.Text.RegularExpressions;

using BasePublicLib.Data;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S00AliTopicSet.xaml 的交互逻辑
    /// </summary>
    public partial class S00AliTopicSet : Window
    {
        /// <summary>
        /// Row being edited; supplies the type ID, parameter ID and type text shown read-only, and
        /// the ComTopic itself.
        /// </summary>
        private AliTopicShow ShowTopic;

        /// <summary>
        /// Set to true only after BtnOK_Click has stored the topic, so the opener can tell a saved
        /// edit from a cancel or close.
        /// </summary>
        public bool IsEdit = false;

        /// <summary>
        /// The topic written by BtnOK_Click. A null Parent means it is new; otherwise Parent is the
        /// device it currently belongs to.
        /// </summary>
        private ComTopic ComTopicObj;

        /// <summary>
        /// Every communication device, filled in InitShow; device names in cmbxDevNmae are looked
        /// up here by name.
        /// </summary>
        private List<ComDevice> DeviceList;

        /// <summary>
        /// Device picked in cmbxDevNmae. It stays null until a selection matches, and OrdNameCheck,
        /// SiemensCheck and BtnOK_Click all rely on it.
        /// </summary>
        private ComDevice ComDevObj;

        /// <summary>
        /// 用于平台设置中以Xml方式解析平台匹配协议
        /// </summary>
        private XmlDocument XmlProtocolObj = new XmlDocument();

        /// <summary>
        /// 用于为Mqtt Topic分配ABox对象开辟编辑名称参数
        /// </summary>
        private PrtolNode OrderPrtol = new PrtolNode();

        /// <summary>
        /// 用于存储分组增量方式，为选择同一分组协议时方便参数继承
        /// </summary>
        string DataFormatIncrement = "";

        // 平台指令组初始化
        public S00AliTopicSet(AliTopicShow showtopic)
        {
            InitializeComponent();
            // ComTopicObj is taken from the same row object, so the edits made in BtnOK_Click land
            // on the topic the row holds.
            ShowTopic = showtopic;
            ComTopicObj = showtopic.ComTopicObj;
        }

        /// <summary>
        /// Fills the form from ShowTopic and ComTopicObj. Setting a combo box selection raises its
        /// SelectionChanged handler, which refills the next combo box. So the device must be chosen
        /// before the format, and the format before the object name and MQTT type.
        /// </summary>
        private void InitShow()
        {
            // The switch and the manual-address row follow the shared ParamLoad.Init.IsAutoAllot
            // flag, so the mode last chosen carries over between dialogs.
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

            tbxAliTypeID.Text = ShowTopic.TypeId;
            tbxAliItemID.Text = ShowTopic.ParamId;
            tbxOrdName.Text = ComTopicObj.CmdName;
            tbxAliType.Text = ShowTopic.ALiType;
            // Devices are listed in the order GetTotalDevice returns them, and selection by name
            // later takes the first device with that name.
            DeviceList = AboxInfo.Init.TopicParam.GetTotalDevice();
            foreach (ComDevice dev in DeviceList)
            {
                cmbxDevNmae.Items.Add(dev.DeviceName);
            }

            // New topic: select the first device, which cascades through formats, object names and
            // MQTT types with their defaults.
            if (ComTopicObj.Parent==null)
            {
                cmbxDevNmae.SelectedIndex = 0;

                // A preset MQTT type that is not BOOL moves the format to the second entry read
                // from the protocol XML, since the first is taken to be the bit format; this
                // refreshes the MQTT list before the preset type is selected.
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
                // Edit: re-select the stored device, format, object and offset in cascade order,
                // so each list is already filled when its stored value is set.
                cmbxDevNmae.SelectedItem = ComTopicObj.Parent.DeviceName;
                cmbxObjFormat.Text = ComTopicObj.ObjFormat;
                // All DB blocks share one "DB" entry, and the block number goes into tbxDBOffset;
                // for example "DB12" selects "DB" and puts "12" in the box.
                if (ComTopicObj.ShowObjName.Contains("DB"))
                {
                    cmbxDataObjName.SelectedValue = "DB";
                    tbxDBOffset.Text = ComTopicObj.ShowObjName.Replace("DB","");
                }
                else
                    cmbxDataObjName.SelectedValue = ComTopicObj.ShowObjName;
                // A stored offset such as "100.3" is split into "100" for tbxDevOffInt and "3" for
                // the decimal combo box; without a dot, the whole text goes in tbxDevOffInt.
                if (ComTopicObj.ShowOffsetNum.Contains("."))
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum.Substring(0,  ComTopicObj.ShowOffsetNum.IndexOf("."));
                    cmbxDevOffDeci.Text = ComTopicObj.ShowOffsetNum.Substring(ComTopicObj.ShowOffsetNum.IndexOf(".") + 1);
                }
                else
                {
                    tbxDevOffInt.Text = ComTopicObj.ShowOffsetNum;
                }
                // Set last, because the format change above rebuilt cmbxMqttType and selected its
                // first entry.
                cmbxMqttType.SelectedItem = ComTopicObj.MqttType;
                
            }
            // Restored after the selection cascade.
            tbxNote.Text = ComTopicObj.Note;
        }

        // 平台指令组载入函数
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the controls exist; any failure while filling the form is shown to the
            // user, and the window stays open.
            try
            {
                InitShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        // 窗口顶端工具栏
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dispatches on the rectangle's x:Name: minimize, toggle maximize, or close.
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
                    else WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    Close();
                    break;
            }
        }

        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so the exception is
                // swallowed and a stray click does nothing.
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// A disabled text box gets a grey look and loses its text, so a disabled field never keeps
        /// a stale value.
        /// </summary>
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
        /// Writes the shared ParamLoad.Init.IsAutoAllot flag, which BtnOK_Click reads to choose
        /// between AboxObjOffParse() and AboxObjOffParse(Int64); the manual address row is shown
        /// only in manual mode.
        /// </summary>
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

        // 选项切换事件相关
        #region

        /// <summary>
        /// 通过选择设备名来匹配至相应的通信协议转为XML文件形式
        /// </summary>
        private void cmbxDevNmae_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Finds the ComDevice with the selected name, loads its protocol XML into
            // XmlProtocolObj, and rebuilds the data format list from it.
            try
            {
                string devname = cmbxDevNmae.SelectedItem.ToString();
                // Cleared first so a name with no match leaves ComDevObj null and raises the error
                // below, rather than keeping the previous device.
                ComDevObj = null;
                foreach (ComDevice dev in DeviceList)
                {
                    if (dev.DeviceName == devname)
                    {
                        ComDevObj = dev;
                        XmlProtocolObj = SolvoTec.Business.ConfigDoc.DevConfig.DevComProtocol.GetProtocolXmlObj(ComDevObj.ProtocolFileName);
                        break;
                    }
                }

                if(ComDevObj==null)
                {
                    throw new Exception("通信设备匹配失败！");
                }

                cmbxObjFormat.Items.Clear();
                // Trigger-type points are limited to the single "Bit" format whatever the protocol
                // offers; other types list every child element of /Info/DataFormat by element
                // name.
                if (ComTopicObj.AliType.Contains("Trigger"))
                {
                    cmbxObjFormat.Items.Add("Bit");
                }
                else
                {
                    System.Xml.XmlNode xn1 = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                    foreach (XmlNode xn2 in xn1)
                    {
                        try
                        {
                            cmbxObjFormat.Items.Add(xn2.Name);
                        }
                        catch { }
                    }
                }

                // Selecting the first format raises CmbxDataFormat_SelectionChanged, which
                // refreshes object names, start-address rules and MQTT types in turn.
                cmbxObjFormat.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 通过选择数据格式来匹配MQTT数据类型
        /// </summary>
        private void RefreshMDataType()
        {
            // Rebuilds the MQTT type list for the current format: Bit gets only BOOL, locked; Word
            // drops the 8-bit types; DWord also drops the 16-bit types; any other format, such as
            // Byte, keeps the full list.
            try
            {
                cmbxMqttType.Items.Clear();
                // Exceptions are swallowed, so when the format list is being cleared and
                // SelectedValue is null, the MQTT list is simply left empty.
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
                // The first remaining entry becomes the default; for Word that is INT16U, for
                // DWord INT32U.
                cmbxMqttType.SelectedIndex = 0;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 通过选择数据格式来刷新映射对象名称
        /// </summary>
        private void DataObjNameRefresh()
        {
            // Clearing the items raises CmbxDataObjName_SelectionChanged before the list is
            // refilled.
            cmbxDataObjName.Items.Clear();
            if (XmlProtocolObj != null && cmbxObjFormat.SelectedValue != null)
            {
                XmlNode xn1 = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                // Reads the format-level attributes of the selected DataFormat element into
                // OrderPrtol. Each missing attribute falls back to a default: increment 1,
                // maxDecimalNum 7, maxNumOneCmd 99999, objectNumScale 2.
                OrderPrtol.SelsctDataFormat = cmbxObjFormat.SelectedValue.ToString();
                foreach (XmlNode xn2 in xn1)
                {
                    try
                    {
                        //如果相等，则为选择的数据格式  
                        if (cmbxObjFormat.SelectedValue.ToString() == xn2.Name)
                        {
                            try
                            {
                                OrderPrtol.Increment = xn2.Attributes["increment"].Value;
                            }
                            catch
                            {
                                OrderPrtol.Increment = "1";
                            }
                            // Records the format-level increment; DevStartAddreRefresh lets an
                            // object element override the increment and decimal count only while
                            // this is "1".
                            DataFormatIncrement = OrderPrtol.Increment;
                            try
                            {
                                OrderPrtol.MaxDecimalNum = xn2.Attributes["maxDecimalNum"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxDecimalNum = "7";
                            }
                            try
                            {
                                OrderPrtol.MaxNumOneCmd = xn2.Attributes["maxNumOneCmd"].Value;
                            }
                            catch
                            {
                                OrderPrtol.MaxNumOneCmd = "99999";
                            }

                            //旧格式指令最大个数读取
                            try
                            {
                                // When the maxnum2 attribute is present, it replaces maxNumOneCmd;
                                // when absent, the value read above stays.
                                OrderPrtol.MaxNumOneCmd = xn2.Attributes["maxnum2"].Value;
                            }
                            catch { }

                            try
                            {
                                OrderPrtol.ObjectNumScale = xn2.Attributes["objectNumScale"].Value;

                            }
                            catch
                            {
                                OrderPrtol.ObjectNumScale = "2";
                            }

                            //遍历该数据格式下对象名称
                            foreach (XmlNode xn3 in xn2)
                            {
                                // Every child whose name contains "DB" collapses into one "DB"
                                // entry, added once; the block number is typed into tbxDBOffset
                                // instead.
                                if(xn3.Name.Contains("DB"))
                                {
                                    if(!cmbxDataObjName.Items.Contains("DB"))
                                        cmbxDataObjName.Items.Add("DB");
                                }
                                else
                                {
                                    cmbxDataObjName.Items.Add(xn3.Name);
                                }
                            }
                            // Only the first element whose name equals the selected format is
                            // used.
                            break;
                        }
                    }
                    catch { }
                }
                // Selecting the first object raises CmbxDataObjName_SelectionChanged, so the
                // start-address rules in OrderPrtol are refreshed before the MQTT list below.
                cmbxDataObjName.SelectedIndex = 0;
            }
            // Runs even when no protocol or format is loaded, so the MQTT list always follows the
            // current format.
            RefreshMDataType();//刷新Mqtt类型
        }

        /// <summary>
        /// 检查起始地址
        /// </summary>
        /// <returns></returns>
        private bool CheckDevOffInt()
        {
            // Range check for the start address. It applies only when both ValueMin and ValueMax
            // are non-empty, and ValueMax defaults to empty, so objects without a ValueMax element
            // accept any address.
            if (OrderPrtol.ValueMin != "" && OrderPrtol.ValueMax != "")
            {
                // The typed text is read in the object's ViewPower base through
                // PrtolNode.SysConvert before it is compared with the ShowValue bounds.
                Int64 addr = Convert.ToInt64(PrtolNode.SysConvert(tbxDevOffInt.Text,OrderPrtol.ViewPower));
                if ((OrderPrtol.ShowValueMin <= addr) && (addr <= OrderPrtol.ShowValueMax)) 
                { return true; }
                else
                {
                    // Out of range: the text is reset to the object's StartValue and the method
                    // returns false. For bounds 0..255, typing 300 puts StartValue back in the
                    // box.
                    tbxDevOffInt.Text = OrderPrtol.StartValue;
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// 输入控制，根据选择进制检测输入
        /// </summary>
        /// <param name="strinput"></param>
        /// <returns></returns>
        private bool CheckDevOffInput(string strinput)
        {
            // Returns true when the input contains any character not allowed in the current
            // ViewPower base; the PreviewTextInput handler then marks the event handled, which
            // blocks the keystroke.
            Regex re = new Regex(@"[^0-9]");
            // Base 8 allows 0-7, base 16 allows hex digits in either case, and any other ViewPower
            // keeps the decimal rule; in base 8, typing "8" is rejected.
            switch (OrderPrtol.ViewPower)
            {
                case "8":
                    re = new Regex(@"[^0-7]");
                    break;
                case "10":
                    re = new Regex(@"[^0-9]");
                    break;
                case "16":
                    re = new Regex(@"[^A-Fa-f0-9]");
                    break;
            }
            return re.IsMatch(strinput);
        }

        /// <summary>
        /// 数据对象名称确定，刷新起始地址
        /// </summary>
        private void DevStartAddreRefresh()
        {
            // Loads the per-object rules for the selected object name from the protocol XML into
            // OrderPrtol, then checks the start address and sets up the decimal combo box.
            string objName = "";
            if (cmbxDataObjName.SelectedItem != null && cmbxDataObjName.SelectedItem.ToString() == "DB")
            { 
                tbxDBOffset.Visibility = Visibility.Visible;
                // Any DB selection looks up the "DB0" element, so every DB block number shares
                // DB0's rules.
                objName = "DB0";
            }
            else
             tbxDBOffset.Visibility = Visibility.Hidden;

            // OrderPrtol fields change only when a matching object element is found. If none
            // matches, the values from the previous selection stay in effect.
            cmbxDevOffDeci.Items.Clear();
            if (XmlProtocolObj != null)
            {
                XmlNode xn1 = XmlProtocolObj.SelectSingleNode("/Info/DataFormat");
                foreach (XmlNode xn2 in xn1)
                {
                    try
                    {
                        // Once objName is "DB0" it is kept; otherwise the selected object name is
                        // used, and a null selection throws inside the try, which skips that
                        // element.
                        if (objName != "DB0")
                            objName = cmbxDataObjName.SelectedItem.ToString();
                        if (cmbxObjFormat.SelectedValue.ToString() == xn2.Name)
                        {
                            //遍历该数据格式类型下相应数据类型
                            foreach (XmlNode xn3 in xn2)
                            {
                                if (xn3.Name == objName)
                                {
                                    // Object-level increment and maxDecimalNum override the
                                    // format's values only when the format itself uses increment
                                    // "1".
                                    if (DataFormatIncrement == "1")
                                    {
                                        try
                                        {
                                            OrderPrtol.Increment = xn3.Attributes["increment"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.Increment = "1";
                                        }

                                        try
                                        {
                                            OrderPrtol.MaxDecimalNum = xn3.Attributes["maxDecimalNum"].Value;
                                        }
                                        catch
                                        {
                                            OrderPrtol.MaxDecimalNum = "7";
                                        }
                                    }

                                    try
                                    {
                                        // Defaults when an element is absent: base 10, start value
                                        // "0", read-write, map name equal to the element name,
                                        // minimum "0", and an empty maximum, which turns off range
                                        // checking.
                                        OrderPrtol.ViewPower = xn3.SelectSingleNode("ViewPower").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ViewPower = "10";
                                    }

                                    try
                                    {
                                        OrderPrtol.StartValue = xn3.SelectSingleNode("StartValue").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.StartValue = "0";
                                    }

                                    try
                                    {
                                        OrderPrtol.ReadOnly = xn3.SelectSingleNode("ReadOnly").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ReadOnly = "FALSE";
                                    }

                                    try
                                    {
                                        // MapObjectName is the device-side name GetPlcObjName
                                        // stores; it can differ from the name shown in the combo
                                        // box.
                                        OrderPrtol.MapObjectName = xn3.SelectSingleNode("MapObject").Attributes["name"].Value;
                                    }
                                    catch
                                    {
                                        OrderPrtol.MapObjectName = xn3.Name;
                                    }

                                    try
                                    {
                                        // ValueMin is also the base offset that ParseOffAddr adds
                                        // to the typed address.
                                        OrderPrtol.ValueMin = xn3.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMin = "0";
                                    }

                                    try
                                    {
                                        OrderPrtol.ValueMax = xn3.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml;
                                    }
                                    catch
                                    {
                                        OrderPrtol.ValueMax = "";
                                    }
                                    break;
                                }
                            }

                            // The current text is re-checked against the new range and reset to
                            // StartValue if it falls outside.
                            CheckDevOffInt();
                            // Increment "0.1" marks bit-within-register addressing: the combo box
                            // then offers 0 to MaxDecimalNum inclusive, so a MaxDecimalNum of 7
                            // gives 0..7.
                            if (OrderPrtol.Increment == "0.1")
                            {
                                cmbxDevOffDeci.Items.Clear();
                                cmbxDevOffDeci.IsEnabled = true;
                                for (int i = Convert.ToInt32(OrderPrtol.MaxDecimalNum), j = 0; j <= i; j++)
                                {
                                    cmbxDevOffDeci.Items.Add(j);
                                }
                                cmbxDevOffDeci.SelectedIndex = 0;
                            }
                            else
                            {
                                // Disabled means GetShowObjName and ParseOffAddr leave out the
                                // decimal part.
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

        private void CmbxDataFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rebuilds object names and MQTT types, then labels the ABox address as M for bit
                // formats and D for all others, matching the area BtnOK_Click assigns.
                DataObjNameRefresh();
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
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Start-address rules depend on the chosen object, so they are reloaded on every object
        /// change.
        /// </summary>
        private void CmbxDataObjName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DevStartAddreRefresh();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void TbxDevOffInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Shared by tbxDBOffset and tbxDevOffInt, so the DB block number is also limited
                // to the current ViewPower base.
                e.Handled = CheckDevOffInput(e.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void TbxDevOffInt_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // On leaving either box, an out-of-range start address is put back to StartValue
                // right away, not only when OK is pressed.
                CheckDevOffInt();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


        /// <summary>
        /// Wired to the note box's TextChanged event but does nothing; notes are checked in
        /// OrderNoteCheck.
        /// </summary>
        private void TbxUnit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #endregion
        /// <summary>
        /// Throws when the name is empty, has characters IsChineseName03 rejects, exceeds 20 by
        /// GetByteLength, has nothing left after GetDelIndexName strips it, or already exists on
        /// the selected device.
        /// </summary>
        private void OrdNameCheck()
        {
            if (tbxOrdName.Text.Length > 0)
            {
                // Characters are checked before length, so a long name with a bad character
                // reports the character error.
                if (StringFormat.IsChineseName03(tbxOrdName.Text))
                {
                    if (StringFormat.GetByteLength(tbxOrdName.Text) > 20)
                        throw new Exception(MLanguage.Switch("指令名称过长，请重新编辑", "Order name is too long, please edit again"));

                    if (string.IsNullOrEmpty(tbxOrdName.Text))
                    {
                        throw new Exception(MLanguage.Switch("指令名称不能为空", "Order name cannot be empty"));
                    }
                    // An unchanged name on an edited topic on its own device skips the remaining
                    // checks, so the topic does not clash with itself in the duplicate search.
                    if (ComTopicObj.Parent == ComDevObj && tbxOrdName.Text == ComTopicObj.CmdName) return;
                    // An empty result from GetDelIndexName is reported as a name made only of
                    // digits.
                    string delindexName = CommandBatchAdd.GetDelIndexName(tbxOrdName.Text);
                    if (string.IsNullOrEmpty(delindexName)) throw new Exception(MLanguage.Switch("指令名称不能为纯数字", "The command name cannot be a pure number"));
                    // Uniqueness is checked only within ComDevObj's MonitorTopicGroup, the device
                    // now selected, so equal names on other devices pass.
                    foreach (ComTopic top in ComDevObj.MonitorTopicGroup)
                    {
                        if (tbxOrdName.Text == top.CmdName)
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
        /// Turns a failed range check into an exception for BtnOK_Click; note that CheckDevOffInt
        /// has already reset the box to StartValue by then.
        /// </summary>
        private void StartAddreCheck()
        {
            if (!CheckDevOffInt()) 
                throw new Exception(MLanguage.Switch("起始地址越界", "Start address out of bounds"));

        }

        /// <summary>
        /// Number of device objects one value of the chosen MQTT type spans in the chosen format.
        /// Size in bytes divided by the object width: Double on Word is 8/2 = 4, INT32S on DWord is
        /// 1.
        /// </summary>
        private int GetPLCObjNum()
        {
            if (cmbxMqttType.SelectedIndex >= 0)
            {
                string mqttType = cmbxMqttType.SelectedValue.ToString();
                // BOOL and the 8-bit types always take one object, whatever the format.
                if (mqttType == "BOOL" || mqttType == "INT8U" || mqttType == "INT8S")
                    return 1;
                if (mqttType == "INT16U" || mqttType== "INT16S")
                {
                    // 16-bit types take two objects only when the format name contains BYTE; any
                    // other format counts as one.
                    if (cmbxObjFormat.Text.ToUpper().Contains("BYTE"))
                        return 2;
                    else
                        return 1;
                }
                if (mqttType == "INT32U" || mqttType == "INT32S" || mqttType == "Float")
                {
                    // 32-bit types and 64-bit types match only the exact format names BYTE, WORD
                    // and DWORD; any other format falls through to the exception below.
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
                if (mqttType == "INT64S" || mqttType == "Double")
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
            // Reached with no MQTT type selected or with a type and format pair not listed above.
            throw new Exception(MLanguage.Switch("对象数量处理异常", "Object count handling exception"));
        }

        private void PLCObjNumCheck()
        {
            int objnum = GetPLCObjNum();
            // MaxNumOneCmd comes from the protocol XML (default 99999); for example a limit of 2
            // rejects Double on Word, which needs 4 objects.
            if (objnum > Convert.ToInt32(OrderPrtol.MaxNumOneCmd))
            {
                throw new Exception(MLanguage.Switch("对象数量大于协议限定数量：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text, "The number of objects is greater than the protocol limit：" + OrderPrtol.MaxNumOneCmd + cmbxObjFormat.Text));
            }
            if (tbxDBOffset.Visibility == Visibility.Visible)
            {
                // With the DB box shown, its text must parse as an unsigned 32-bit number; empty,
                // negative or non-numeric text throws here and is reported as a format error.
                UInt32 dbaddr = Convert.ToUInt32(tbxDBOffset.Text);
            }
        }

        private void OrderNoteCheck()
        {
            if (tbxNote.IsVisible)
            {
                // A single "-" is accepted as is; any other note must pass IsXMLDocStr and be at
                // most 20 by GetByteLength.
                if (tbxNote.Text == "-") return;
                if (!StringFormat.IsXMLDocStr(tbxNote.Text))
                    throw new Exception(MLanguage.Switch("指令备注包含非法字符，请重新编辑", "Topic note contains illegal characters, please re-edit"));
                if (StringFormat.GetByteLength(tbxNote.Text) > 20)
                    throw new Exception(MLanguage.Switch("指令备注过长，请重新编辑", "Topic note is too long, please edit again"));
            }
        }

        private void SiemensCheck()
        {
            // Applies only to devices whose protocol file name contains this vendor marker, in any
            // case: a Word format must carry a 16-bit type and a DWord format a 32-bit integer or
            // Float; other formats are not restricted.
            if(ComDevObj.ProtocolFileName.ToUpper().Contains("SIEMENS"))
            {
                string mqtype = GetMqttObjType();
                if(cmbxObjFormat.Text.ToUpper()=="WORD")
                {
                    if(mqtype.Contains("INT16U")||mqtype.Contains("INT16S"))
                    {

                    }
                    else
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
                if (cmbxObjFormat.Text.ToUpper() == "DWORD")
                {
                    if (mqtype.Contains("INT32U") || mqtype.Contains("INT32S") || mqtype.Contains("Float"))
                    {

                    }
                    else
                    {
                        throw new Exception(MLanguage.Switch("西门子设备数据类型不匹配!", "Siemens device data types do not match"));
                    }
                }
            }
        }

        /// <summary>
        /// Converts the typed start address to the device-side offset. The value, converted by
        /// SysConvert in the ViewPower base, is shifted so that StartValue maps onto ValueMin.
        /// </summary>
        private string ParseOffAddr()
        {
            string showstr = tbxDevOffInt.Text;
            string tempstr = PrtolNode.SysConvert(showstr, OrderPrtol.ViewPower);//转化为地址偏移原始地址
            // With a non-zero StartValue, the result is typed minus start plus ValueMin: typed 5,
            // start 1, ValueMin 100 gives 104. This branch never adds a decimal part.
            if (OrderPrtol.StartValue != "0")
            {
                string startaddrzero = PrtolNode.SysConvert(OrderPrtol.StartValue, OrderPrtol.ViewPower);
                Int64 align = Convert.ToInt64(tempstr) - Convert.ToInt64(startaddrzero);
                return (align + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
            }
            else
            {
                // With StartValue "0", the result is typed plus ValueMin, followed by "." and the
                // decimal combo value when the increment is 0.1; for example 4 + 0 with bit 3
                // gives "4.3".
                string align = (Convert.ToInt64(tempstr) + Convert.ToInt64(OrderPrtol.ValueMin)).ToString();
                if (OrderPrtol.Increment == "0.1")//是否带小数
                    return align + "." + cmbxDevOffDeci.Text;
                else
                    return align;
            }
        }

        /// <summary>
        /// Each topic always carries exactly one MQTT value, so the allocation probes and
        /// BtnOK_Click use a count of "1".
        /// </summary>
        private string GetMqttCount()
        {
            return "1";
        }

        /// <summary>
        /// Throws when no MQTT type is selected, since SelectedValue is then null.
        /// </summary>
        private string GetMqttObjType()
        {
            return cmbxMqttType.SelectedValue.ToString();
        }

        /// <summary>
        /// 为用户自动分配ABox对象地址时使用，推荐地址为最大地址加1
        /// </summary>
        /// <returns></returns>
        private string AboxObjOffParse()
        {
            // Picks an ABox address in the M area for bit formats and the D area otherwise. It
            // returns one past the highest end address in use; if that would pass
            // ParamLoad.Init.ABoxMaxAddr, it returns the first gap large enough. Addresses below
            // 10 are never handed out.
            try
            {
                // All monitored topics of every device, so addresses are unique across the whole
                // configuration.
                List<ComTopic> aliobjlist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // New topic: every existing topic in the same area counts as occupied.
                if (ComTopicObj.Parent == null)
                {
                    if (aliobjlist.Count > 0)
                    {
                        int  maxnum = 0 ;
                        // maxnum starts at 0, so an area with no topics, or only topics ending at
                        // or below 9, falls to the "10" branch.
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "M")
                                {
                                    if (tem.ABoxEndAdder > maxnum)
                                    {
                                        maxnum = tem.ABoxEndAdder;
                                    }
                                }
                            }
                            // Example: the highest M end is 25, so the probe starts at 26. If its
                            // end address stays within ABoxMaxAddr, "26" is returned.
                            if (maxnum > 9)
                            {
                                // The probe topic has this dialog's format, type and count, so its
                                // NumABox and end address reflect the size of the new value.
                                ComTopic newtopic = new ComTopic();
                                newtopic.ABoxObj = "M";
                                newtopic.ObjFormat = "Bit";
                                newtopic.MqttType = GetMqttObjType();
                                newtopic.MqttNum = GetMqttCount();
                                newtopic.ABoxOffset = (maxnum + 1).ToString();
                                // Past the limit: copies of the area's topics, plus a sentinel at
                                // offset 9 that blocks everything below 10, are sorted with
                                // ComTopic's own ordering, and the space between neighbours is
                                // scanned.
                                if (newtopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> modifyaliobj = new List<ComTopic>();
                                    ComTopic plchead = new ComTopic();
                                    plchead.ABoxObj = "M";
                                    plchead.ObjFormat = "Bit";
                                    plchead.ABoxOffset = "9";
                                    plchead.MqttType = "BOOL";
                                    plchead.MqttNum = "1";
                                    modifyaliobj.Add(plchead);
                                    foreach (ComTopic tem in aliobjlist)
                                    {
                                        if (tem.ABoxObj == "M")
                                        {
                                            ComTopic temobj = new ComTopic();
                                            temobj.ABoxObj = tem.ABoxObj;
                                            temobj.ObjFormat = tem.ObjFormat;
                                            temobj.ABoxOffset = tem.ABoxOffset;
                                            temobj.MqttType = tem.MqttType;
                                            temobj.MqttNum = tem.MqttNum;
                                            modifyaliobj.Add(temobj);
                                        }
                                    }
                                    modifyaliobj.Sort();
                                    for (int i = 0; i < modifyaliobj.Count - 1; i++)
                                    {
                                        // Space is next start minus current end. For a sentinel
                                        // ending at 9 and a next start of 20, that is 11. If this
                                        // exceeds the probe's NumABox, the address right after the
                                        // current end, here 10, is returned.
                                        int begspace = modifyaliobj[i + 1].ABoxStartAdder - modifyaliobj[i].ABoxEndAdder;
                                        if (begspace > newtopic.NumABox)
                                        {
                                            return (modifyaliobj[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    // No gap is large enough for the new value, so allocation
                                    // fails, and the message reaches BtnOK_Click wrapped as a data
                                    // processing error.
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！","Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                            else
                            {
                                // Lowest automatic address when nothing in the area ends above 9.
                                return "10";
                            }
                        }
                        else
                        {
                            // D-area counterpart of the bit branch above, using a Word/INT16U
                            // sentinel at offset 9.
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "D")
                                {
                                    if (tem.ABoxEndAdder > maxnum)
                                    {
                                        maxnum = tem.ABoxEndAdder;
                                    }
                                }
                            }
                            if (maxnum > 9)
                            {
                                ComTopic newtopic = new ComTopic();
                                newtopic.ABoxObj = "D";
                                newtopic.ObjFormat = cmbxObjFormat.Text;
                                newtopic.MqttType = GetMqttObjType();
                                newtopic.MqttNum = GetMqttCount();
                                newtopic.ABoxOffset = (maxnum + 1).ToString();
                                if (newtopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> modifyaliobj = new List<ComTopic>();
                                    ComTopic plchead = new ComTopic();
                                    plchead.ABoxObj = "D";
                                    plchead.ObjFormat = "Word";
                                    plchead.ABoxOffset = "9";
                                    plchead.MqttType = "INT16U";
                                    plchead.MqttNum = "1";
                                    modifyaliobj.Add(plchead);
                                    foreach (ComTopic tem in aliobjlist)
                                    {
                                        if (tem.ABoxObj == "D")
                                        {
                                            ComTopic temobj = new ComTopic();
                                            temobj.ABoxObj = tem.ABoxObj;
                                            temobj.ObjFormat = tem.ObjFormat;
                                            temobj.ABoxOffset = tem.ABoxOffset;
                                            temobj.MqttType = tem.MqttType;
                                            temobj.MqttNum = tem.MqttNum;
                                            modifyaliobj.Add(temobj);
                                        }
                                    }
                                    modifyaliobj.Sort();
                                    for (int i = 0; i < modifyaliobj.Count - 1; i++)
                                    {
                                        int begspace = modifyaliobj[i + 1].ABoxStartAdder - modifyaliobj[i].ABoxEndAdder;
                                        if (begspace > newtopic.NumABox)
                                        {
                                            return (modifyaliobj[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！","Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                            else
                            {
                                return "10";
                            }
                        }

                    }
                    else
                    {
                        // No topics exist anywhere, so the first automatic address is 10.
                        return "10";
                    }
                }
                else //修改操作
                {
                    // Edit: a probe built from the new format and type decides whether the current
                    // slot can be kept.
                    ComTopic newtopic = new ComTopic();
                    newtopic.ObjFormat = cmbxObjFormat.Text;
                    newtopic.MqttType = GetMqttObjType();
                    newtopic.MqttNum = GetMqttCount();
                    // If the new value needs no more objects than before and the format is
                    // unchanged, the old offset is reused, so a shrinking or equal-size edit never
                    // moves.
                    if (newtopic.NumABox <= ComTopicObj.NumABox && newtopic.ObjFormat == ComTopicObj.ObjFormat)
                    {
                        return ComTopicObj.ABoxOffset;
                    }
                    // The list includes the edited topic, so more than one entry is needed before
                    // any other topic can occupy space.
                    if (aliobjlist.Count > 1)
                    {
                        int maxnum = 0;
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "M")
                                {
                                    // The edited topic is left out of the maximum by reference,
                                    // and, while it is in M, so is any topic ending at the same
                                    // address as it.
                                    if (tem.ABoxEndAdder > maxnum&& tem != ComTopicObj)
                                    {
                                        if (ComTopicObj.ABoxObj != "M" || tem.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxnum= tem.ABoxEndAdder;
                                        }
                                            
                                    }
                                }
                            }
                            if (maxnum > 9)
                            {
                                newtopic.ABoxObj = "M";
                                newtopic.ObjFormat = "Bit";
                                newtopic.MqttType = GetMqttObjType();
                                newtopic.MqttNum = GetMqttCount();
                                newtopic.ABoxOffset = (maxnum + 1).ToString();
                                if (newtopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> modifyaliobj = new List<ComTopic>();
                                    ComTopic plchead = new ComTopic();
                                    plchead.ABoxObj = "M";
                                    plchead.ObjFormat = "Bit";
                                    plchead.ABoxOffset = "9";
                                    plchead.MqttType = "BOOL";
                                    plchead.MqttNum = "1";
                                    modifyaliobj.Add(plchead);
                                    foreach (ComTopic tem in aliobjlist)
                                    {
                                        // Gap-search copies leave out the edited topic by
                                        // reference, so its old slot counts as free space.
                                        if (tem.ABoxObj == "M" && ComTopicObj != tem)
                                        {
                                            ComTopic temobj = new ComTopic();
                                            temobj.ABoxObj = tem.ABoxObj;
                                            temobj.ObjFormat = tem.ObjFormat;
                                            temobj.ABoxOffset = tem.ABoxOffset;
                                            temobj.MqttType = tem.MqttType;
                                            temobj.MqttNum = tem.MqttNum;
                                            modifyaliobj.Add(temobj);
                                        }
                                    }
                                    modifyaliobj.Sort();
                                    for (int i = 0; i < modifyaliobj.Count - 1; i++)
                                    {
                                        int begspace = modifyaliobj[i + 1].ABoxStartAdder - modifyaliobj[i].ABoxEndAdder;
                                        if (begspace > newtopic.NumABox)
                                        {
                                            return (modifyaliobj[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！","Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                            else
                            {
                                return "10";
                            }
                        }
                        else
                        {
                            // In the D area the maximum leaves out only topics ending where the
                            // edited topic ends, while that topic is in D.
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "D")
                                {
                                    if (tem.ABoxEndAdder > maxnum)
                                    {
                                        if (ComTopicObj.ABoxObj != "D" || tem.ABoxEndAdder != ComTopicObj.ABoxEndAdder)
                                        {
                                            maxnum = tem.ABoxEndAdder;
                                        }
                                            
                                    }
                                }
                            }
                            if (maxnum > 9)
                            {
                                newtopic.ABoxObj = "D";
                                newtopic.ObjFormat = cmbxObjFormat.Text;
                                newtopic.MqttType = GetMqttObjType();
                                newtopic.MqttNum = GetMqttCount();
                                newtopic.ABoxOffset = (maxnum + 1).ToString();
                                if (newtopic.ABoxEndAdder > ParamLoad.Init.ABoxMaxAddr)
                                {
                                    List<ComTopic> modifyaliobj = new List<ComTopic>();
                                    ComTopic plchead = new ComTopic();
                                    plchead.ABoxObj = "D";
                                    plchead.ObjFormat = "Word";
                                    plchead.ABoxOffset = "9";
                                    plchead.MqttType = "INT16U";
                                    plchead.MqttNum = "1";
                                    modifyaliobj.Add(plchead);
                                    foreach (ComTopic tem in aliobjlist)
                                    {
                                        // As in the bit branch, the edited topic's slot is left
                                        // out of the gap list.
                                        if (tem.ABoxObj == "D" && ComTopicObj != tem)
                                        {
                                            ComTopic temobj = new ComTopic();
                                            temobj.ABoxObj = tem.ABoxObj;
                                            temobj.ObjFormat = tem.ObjFormat;
                                            temobj.ABoxOffset = tem.ABoxOffset;
                                            temobj.MqttType = tem.MqttType;
                                            temobj.MqttNum = tem.MqttNum;
                                            modifyaliobj.Add(temobj);
                                        }
                                    }
                                    modifyaliobj.Sort();
                                    for (int i = 0; i < modifyaliobj.Count - 1; i++)
                                    {
                                        int begspace = modifyaliobj[i + 1].ABoxStartAdder - modifyaliobj[i].ABoxEndAdder;
                                        if (begspace > newtopic.NumABox)
                                        {
                                            return (modifyaliobj[i].ABoxEndAdder + 1).ToString();
                                        }
                                    }
                                    throw new Exception(MLanguage.Switch("Abox对象空间不足！","Abox object space insufficient!"));
                                }
                                return (maxnum + 1).ToString();
                            }
                            else
                            {
                                return "10";
                            }
                        }
                    }
                    else
                    {
                        return "10";
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure in allocation, including the space error above, is re-thrown with
                // a data processing prefix.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
            
        }

        /// <summary>
        /// 用户指定ABox映射对象地址时使用
        /// </summary>
        /// <param name="objaddr"></param>
        private string AboxObjOffParse(Int64 objaddr)
        {
            // Checks a hand-entered ABox address. Values outside 0..99999 are rejected before the
            // try block, so that message carries no data processing prefix.
            if (objaddr < 0 || objaddr > 99999)
            {
                throw new Exception(MLanguage.Switch("填写地址超出指定范围0-99999", "Fill in address 0-99999 beyond specified range"));
            }
            try
            {
                List<ComTopic> aliobjlist = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // A probe placed at objaddr is tested against every topic in the same area; any
                // overlap throws, otherwise objaddr is returned unchanged.
                if (ComTopicObj.Parent == null)
                {
                    // With no topics at all, any address in range is accepted at once.
                    if (aliobjlist.Count > 0)
                    {
                        if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                        {
                            ComTopic newtopic=new ComTopic();
                            newtopic.ObjFormat = cmbxObjFormat.Text;
                            newtopic.MqttType = GetMqttObjType();
                            newtopic.MqttNum = GetMqttCount();
                            newtopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "M")
                                {
                                    // The four tests together catch any overlap of the two
                                    // inclusive spans: new start inside old, new end inside old,
                                    // old start inside new, old end inside new. For example, new
                                    // 30..31 against old 31..34 hits the second test.
                                    if (tem.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= tem.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (tem.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= tem.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (newtopic.ABoxStartAdder <= tem.ABoxStartAdder && tem.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (newtopic.ABoxStartAdder <= tem.ABoxEndAdder && tem.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                }
                            }
                            return objaddr.ToString();
                        }
                        else
                        {
                            ComTopic newtopic = new ComTopic();
                            newtopic.ObjFormat = cmbxObjFormat.Text;
                            newtopic.MqttType = GetMqttObjType();
                            newtopic.MqttNum = GetMqttCount();
                            newtopic.ABoxOffset = objaddr.ToString();
                            foreach (ComTopic tem in aliobjlist)
                            {
                                if (tem.ABoxObj == "D")
                                {
                                    // Same overlap tests against D-area topics for non-bit
                                    // formats.
                                    if (tem.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= tem.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (tem.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= tem.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (newtopic.ABoxStartAdder <= tem.ABoxStartAdder && tem.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                    if (newtopic.ABoxStartAdder <= tem.ABoxEndAdder && tem.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                        throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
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
                    if (cmbxObjFormat.Text.ToUpper().Contains("BIT"))
                    {
                        ComTopic newtopic = new ComTopic();
                        newtopic.ObjFormat = cmbxObjFormat.Text;
                        newtopic.MqttType = GetMqttObjType();
                        newtopic.MqttNum = GetMqttCount();
                        newtopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic tem in aliobjlist)
                        {
                            // Edit: the edited topic itself is skipped, so its own current slot
                            // does not block re-entering the same or an overlapping address.
                            if (tem.ABoxObj == "M" && ComTopicObj != tem)
                            {
                                if (tem.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= tem.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (tem.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= tem.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (newtopic.ABoxStartAdder <= tem.ABoxStartAdder && tem.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (newtopic.ABoxStartAdder <= tem.ABoxEndAdder && tem.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));

                            }
                        }
                        return objaddr.ToString();
                    }
                    else
                    {
                        ComTopic newtopic = new ComTopic();
                        newtopic.ObjFormat = cmbxObjFormat.Text;
                        newtopic.MqttType = GetMqttObjType();
                        newtopic.MqttNum = GetMqttCount();
                        newtopic.ABoxOffset = objaddr.ToString();
                        foreach (ComTopic tem in aliobjlist)
                        {
                            // D-area edit check, with the same rule for skipping the edited
                            // topic's slot.
                            if (tem.ABoxObj == "D" && ComTopicObj != tem)
                            {
                                if (tem.ABoxStartAdder <= newtopic.ABoxStartAdder && newtopic.ABoxStartAdder <= tem.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (tem.ABoxStartAdder <= newtopic.ABoxEndAdder && newtopic.ABoxEndAdder <= tem.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (newtopic.ABoxStartAdder <= tem.ABoxStartAdder && tem.ABoxStartAdder <= newtopic.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                                if (newtopic.ABoxStartAdder <= tem.ABoxEndAdder && tem.ABoxEndAdder <= newtopic.ABoxEndAdder)
                                    throw new Exception(MLanguage.Switch("该地址已被其它指令占用，请重新填写", "This address is occupied by other orders, please fill in again"));
                            }
                        }
                        return objaddr.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Overlap errors are re-thrown with the data processing prefix, and BtnOK_Click
                // adds its own format-error prefix on top.
                throw new Exception(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }

        }

        /// <summary>
        /// Device-side object name stored as ObjName. DB maps become "DB" plus the typed block
        /// number, for example "DB12"; other maps use the protocol's MapObject name.
        /// </summary>
        private string GetPlcObjName()
        {
            if (OrderPrtol.MapObjectName.Contains("DB"))
                return "DB" + tbxDBOffset.Text;
            else
                return OrderPrtol.MapObjectName;//映射对象名称
        }

        /// <summary>
        /// Display form "object-offset", for example "DB12-100.3" with decimals enabled or "D-1A"
        /// otherwise. The offset is upper-cased only when there is no decimal part, so hex input
        /// always shows in capitals.
        /// </summary>
        private string GetShowObjName()
        {
            string devPlcaddr;
            if (cmbxDataObjName.Text.Contains("DB"))
                devPlcaddr = "DB" + tbxDBOffset.Text;
            else
                devPlcaddr = cmbxDataObjName.Text;
            if (cmbxDevOffDeci.IsEnabled)
                return devPlcaddr + "-" + tbxDevOffInt.Text + "." + cmbxDevOffDeci.Text;
            else
                return devPlcaddr + "-" + tbxDevOffInt.Text.ToUpper();
        }

        /// <summary>
        /// Closes without touching ComTopicObj, leaving IsEdit false.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// First validates everything and computes both addresses without changing anything. Only
        /// if all of that succeeds is ComTopicObj overwritten and re-filed under the selected
        /// device.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string objaddr;
            string mqaddr;
            try
            {
                // Order matters: OrdNameCheck and SiemensCheck read ComDevObj, and StartAddreCheck
                // may reset the start address before ParseOffAddr reads it.
                OrdNameCheck();
                StartAddreCheck();
                PLCObjNumCheck();
                OrderNoteCheck();
                SiemensCheck();
                // The device offset and the ABox address are both computed before any field is
                // written, so a failed allocation leaves the topic untouched.
                objaddr = ParseOffAddr();
                // The shared auto-allocation flag chooses between the allocator and the overlap
                // check of the typed NumberBox value.
                if (ParamLoad.Init.IsAutoAllot)
                    mqaddr = AboxObjOffParse();
                else
                    mqaddr = AboxObjOffParse(nbxAboxOff.Number);
            }
            catch (Exception ex)
            {
                // Any failed check shows the message and returns early; the dialog stays open and
                // IsEdit stays false.
                MsgHint.Show(MLanguage.Switch("格式检查错误：\r\n", "Format checking error: \r\n") + ex.Message);
                return;
            }
            try
            {
                // Only new topics get a command ID; edited topics keep theirs.
                if (ComTopicObj.Parent == null)
                {
                    ComTopicObj.CmdID = AboxInfo.Init.TopicParam.CreateNewTopicCmdId();
                }
                // From here on, ComTopicObj is changed in place.
                ComTopicObj.ABoxOffset = mqaddr;
                ComTopicObj.CmdName = tbxOrdName.Text;
                // Access follows the ReadOnly element of the selected protocol object: "TRUE" in
                // any case gives RO, and anything else gives RW.
                if (OrderPrtol.ReadOnly.ToUpper()=="TRUE")
                    ComTopicObj.CmdType = "RO";
                else
                    ComTopicObj.CmdType = "RW";
                ComTopicObj.ObjFormat = cmbxObjFormat.Text.ToString();
                ComTopicObj.ObjName = GetPlcObjName();
                ComTopicObj.ObjOffset = objaddr;
                ComTopicObj.ShowObj = GetShowObjName();
                // Bit formats live in the M area and all others in D, the same split the allocator
                // and the overlap checks scan.
                if (ComTopicObj.ObjFormat.ToUpper().Contains("BIT"))
                    ComTopicObj.ABoxObj = "M";
                else
                    ComTopicObj.ABoxObj = "D";
                ComTopicObj.MqttType = GetMqttObjType();
                ComTopicObj.Note = tbxNote.Text;
                // A new topic is removed from AboxInfo.Init.TopicParam.ALiIotTopic and an edited
                // one from its old device's group, so that MonitTopicAdd below files it only under
                // the selected device; changing the device therefore moves the topic.
                if(ComTopicObj.Parent==null)
                {
                    AboxInfo.Init.TopicParam.ALiIotTopic.Remove(ComTopicObj);
                }
                else
                {
                    ComTopicObj.Parent.MonitorTopicGroup.Remove(ComTopicObj);//移除原有数据
                }
                ComDevObj.MonitTopicAdd(ComTopicObj);//添加新指令
                // Set only after the topic has been added back, so the caller sees true only for a
                // completed save.
                IsEdit = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // A failure while storing is shown, and the window stays open; fields already
                // written to ComTopicObj keep their new values.
                MsgHint.Show(MLanguage.Switch("数据处理错误：\r\n", "Data processing error: \r\n") + ex.Message);
            }
        }
    }
}
