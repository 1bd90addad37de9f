/*
 * Builds and runs a two-table command overview page: one table lists every monitored read command,
 * with array commands split into one row per element, and the other lists every write command.
 * Page_Loaded fills the write table on the UI thread and starts BackgroudLoad, which builds
 * MonitorTotal21.Init.TMObjList off the UI thread, starts the ReadDevData polling loop and then
 * binds the list and hooks scrolling back on the UI thread. IsMonit keeps the polling thread alive
 * and IsStart, toggled by the monitor button, decides whether it actually reads. Scrolling passes
 * only the visible rows to MonitorTotal21 for refreshing, and double-clicking a monitor value
 * opens a write dialog while monitoring is on.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.Communication;
using BoxV2_02.Business.Communication.DevCom21;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// S30TotalTopic.xaml 的交互逻辑
    /// </summary>
    public partial class S30TotalTopic : Page
    {
        /// <summary>
        /// Holds the most recently constructed page, set in the constructor, so each new page
        /// replaces the previous reference.
        /// </summary>
        public static S30TotalTopic WinSelf;

        /// <summary>
        /// Keeps the ReadDevData loop running; set true in Page_Loaded and cleared when the page
        /// stops being visible.
        /// </summary>
        public bool IsMonit = false;
        /// <summary>
        /// Monitoring switch from the monitor button; while false the read loop idles without
        /// reading devices.
        /// </summary>
        public bool IsStart = false;

        /// <summary>
        /// Set once the monitor rows have started loading, so a later Loaded only restarts the read loop.
        /// </summary>
        private bool IsLoadStarted = false;
        /// <summary>
        /// The ReadDevData polling thread, restarted on a later Loaded when it has ended.
        /// </summary>
        private Thread MonitThread;

        /// <summary>
        /// Creates a fresh MonitorTotal21.Init on every construction, so a reconstructed page
        /// starts with an empty TMObjList instead of adding to the old rows.
        /// </summary>
        public S30TotalTopic()
        {
            InitializeComponent();
            WinSelf = this;
            // The table switch stays hidden until Page_Loaded has filled the write command table.
            SwbtnTopic.Visibility = Visibility.Hidden;
            LanguangeHint();
            Business.Communication.DevCom21.MonitorTotal21.Init = new Business.Communication.DevCom21.MonitorTotal21();
        }

        /// <summary>
        /// Runs on a background thread until IsMonit is cleared; each active pass waits 1000 ms for
        /// a remote gateway or 10 ms for a local one before asking MonitorTotal21 to read values.
        /// </summary>
        private void ReadDevData()
        {
            while (IsMonit)
            {
                if (IsStart)
                {
                    if (GlbObj.Init.IsRemote)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(10);

                    Business.Communication.DevCom21.MonitorTotal21.Init.CommReadValue();
                }
                // This pause runs on every pass, so while IsStart is false the loop polls the flag
                // every 10 ms instead of spinning.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Chinese is the markup default, so only other languages overwrite the texts; the monitor
        /// column header set here must equal the English text tested in
        /// DataGridRow_MouseLeftButtonDown.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;

            hlbComNo.Content = "ComPort：Order Total";
            btnMonit.Content = "monitoring";
            btnImport.Content = "Table import";
            btnExport.Content = "Table export";
            
            OderName.Header = "Order Name";
            DevName.Header = "Device Name";
            ObjAddre.Header = "Object Addre";
            ObjNum.Header = "Data Type";
            ObjForAbox.Header = "BoxObject";
            ObjValue.Header = "Monitor Value";

            WOderName.Header = "Order Name";
            WDevName.Header = "Device Name";
            WComProtocol.Header = "Protocol";
            WObjForAbox.Header = "Box's Object Addre";
            WObjNum.Header = "Object Num";
            WObjAddre.Header = "Object Addre";

            SwbtnTopic.TextLeft = "ComOrder";
            SwbtnTopic.TextRight = "WriteOrder";
        }

        /// <summary>
        /// Monitoring starts in the off state with the idle button colours, while the read commands
        /// load in the background and the write commands load here on the UI thread.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsMonit = true;
                IsStart = false;
                btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));

                // Background thread so that building the monitor rows does not block the page and
                // does not keep the process alive on exit.
                if (!IsLoadStarted)
                {
                    IsLoadStarted = true;
                    Thread backproc = new Thread(BackgroudLoad);
                    backproc.IsBackground = true;
                    backproc.Start();
                }
                else if (MonitThread != null && !MonitThread.IsAlive)
                {
                    MonitThread = new Thread(ReadDevData);
                    MonitThread.IsBackground = true;
                    MonitThread.Start();
                }
                //加载写入指令参数
                SwbtnTopic.Visibility = Visibility.Visible;
                ObservableCollection<OrderInfo>orderCollection = new ObservableCollection<OrderInfo>();
                foreach (WriteTopic topicobj in AboxInfo21.Init.TopicParam.GetTotalWriteTopic())
                {
                    OrderInfo orderobj = new OrderInfo();
                    orderobj.OderName = topicobj.OrderName;
                    orderobj.DevName = topicobj.Parent.DeviceName;
                    // Connection flag is stored as "SD" followed by the parent device's link flag.
                    orderobj.ConnectFlag = "SD" + topicobj.Parent.LinkFlag;
                    // Drops the first two characters of the protocol file name; a name shorter
                    // than two characters throws and ends up in the catch below.
                    orderobj.ComProtocol = topicobj.Parent.ProtocolFileName.Substring(2);

                    orderobj.ObjNum = topicobj.ObjNum;                    
                    // Shows the box address range as object type, start offset, a dash, then
                    // object type and end address, for example "D100-D103".
                    orderobj.ObjForAbox = topicobj.ABoxObj + topicobj.ABoxOffset + "-" + topicobj.ABoxObj + topicobj.ABoxEndAdder.ToString();
                    orderobj.WTopicObj21 = topicobj;

                    // An offset that contains dashes is shown by itself with the dashes removed;
                    // otherwise the object name is put before the offset.
                    if (topicobj.ShowOffset.Contains("-"))
                    {
                        orderobj.ObjAddre = topicobj.ShowOffset.Replace("-", "");
                    }
                    else
                    {
                        orderobj.ObjAddre = topicobj.ShowObjName + topicobj.ShowOffset;
                    }
                    orderCollection.Add(orderobj);
                }
                // Clearing ItemsSource first makes the grid drop any earlier binding before the
                // new collection is set.
                datagridWorder.ItemsSource = null;
                datagridWorder.ItemsSource = orderCollection;

                // Import and export are offered only when the MQTT service type is "0".
                if (AboxInfo21.Init.UserMqtt.ServiceType != "0")
                {
                    btnImport.Visibility = Visibility.Hidden;
                    btnExport.Visibility = Visibility.Hidden;
                }

            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread; it must fill TMObjList and initialise its values before the
        /// grid is bound on the UI thread, and any failure still hides the loading overlay.
        /// </summary>
        private void BackgroudLoad()
        {
            try
            {
                
                //监控表格写入总数表
                foreach (ComTopic Topicobj in AboxInfo21.Init.TopicParam.GetTotalMonitorTopic())
                {
                    // MqttNum gives the element count; 0 or 1 makes a single row, and a larger
                    // count makes one row per element.
                    int topicobjnum = Convert.ToInt32(Topicobj.MqttNum);
                    if (topicobjnum <= 1)
                    {
                        TMObj21 tmobj = new TMObj21();
                        tmobj.DataFormat = Topicobj.ObjFormat;
                        tmobj.OrderName = Topicobj.CmdName;
                        tmobj.DevName = Topicobj.Parent.DeviceName;
                        // DB-style objects are shown as name, dash, offset; other names are joined
                        // directly to the offset.
                        if (Topicobj.ShowObjName.Contains("DB"))
                            tmobj.ObjAddre = Topicobj.ShowObjName + "-" + Topicobj.ShowOffsetNum;
                        else
                        {
                            string strobjname = Topicobj.ShowObjName;
                            // A six-character name that contains X or Y is cut to its first
                            // character before the offset is added.
                            if ((strobjname.Contains("X") || strobjname.Contains("Y")) && strobjname.Length == 6)
                                strobjname = strobjname.Substring(0,1);
                            tmobj.ObjAddre = strobjname + Topicobj.ShowOffsetNum;
                        }
                        tmobj.MqttType = Topicobj.MqttType;
                        tmobj.AboxObjType = Topicobj.ABoxObj;
                        tmobj.NumABox = Topicobj.NumABox;
                        tmobj.ObjOffAddr = Convert.ToInt32(Topicobj.ABoxOffset);
                        MonitorTotal21.Init.TMObjList.Add(tmobj);
                    }
                    else//拆分下当前主题，为每一个主题建立展示对象
                    {
                        // Each element gets an indexed name such as "Cmd[2]" and its own device
                        // offset from GetDevObjOff.
                        for (int i = 0; i < topicobjnum; i++)
                        {
                            TMObj21 tmobj = new TMObj21();
                            tmobj.DataFormat = Topicobj.ObjFormat;
                            tmobj.OrderName = Topicobj.CmdName + "[" + i.ToString() + "]";
                            tmobj.DevName = Topicobj.Parent.DeviceName;
                            if (Topicobj.ShowObjName.Contains("DB"))
                                tmobj.ObjAddre = Topicobj.ShowObjName + "-" + GetDevObjOff(Topicobj, i, Topicobj.Parent.ProtocolFileName);
                            else
                            {
                                string strobjname = Topicobj.ShowObjName;
                                if ((strobjname.Contains("X") || strobjname.Contains("Y")) && strobjname.Length == 6)
                                    strobjname = strobjname.Substring(0,1);
                                tmobj.ObjAddre = strobjname + GetDevObjOff(Topicobj, i, Topicobj.Parent.ProtocolFileName);
                            }
                            tmobj.MqttType = Topicobj.MqttType;
                            tmobj.AboxObjType = Topicobj.ABoxObj;
                            // Integer division shares the box object count equally, so 10 over 4
                            // elements gives 2 per row.
                            tmobj.NumABox = Topicobj.NumABox/topicobjnum;
                            // Each element's box offset steps by that row's ObjLength; with offset
                            // 100 and ObjLength 2, element 3 gets 106.
                            tmobj.ObjOffAddr = Convert.ToInt32(Topicobj.ABoxOffset) + tmobj.ObjLength * i;
                            MonitorTotal21.Init.TMObjList.Add(tmobj);
                        }
                    }

                }
                //初始化监控值
                MonitorTotal21.Init.InitMonitObjValue();

                //后台不停的更新设备数据    
                Thread monitproc = new Thread(ReadDevData);
                MonitThread = monitproc;
                // The read thread can start before the grid is bound because it only reads once
                // IsStart is set, and IsStart is false here.
                monitproc.IsBackground = true;
                monitproc.Start();

                // Grid binding and the scroll hook touch UI objects, so they are marshalled to the
                // UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    WinSelf.dgridGather.ItemsSource = Business.Communication.DevCom21.MonitorTotal21.Init.TMObjList;

                    recLoad.Visibility = Visibility.Hidden;

                    //列表滚动绑定
                    DataGridAutomationPeer peer = new DataGridAutomationPeer(dgridGather);

                    // The DataGrid's scroll automation pattern is used to reach its inner
                    // ScrollViewer, whose ScrollChanged then drives the visible-row refresh.
                    ScrollViewerAutomationPeer viewerPeer = peer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                    DGridScroll = viewerPeer.Owner as ScrollViewer;
                    DGridScroll.ScrollChanged += DGridScroll_ScrollChanged;
                }));
            }
            catch(Exception ex)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    recLoad.Visibility = Visibility.Hidden;
                }));
                MsgHint.Show(ex.Message);
            }
        }


        /// <summary>
        /// The DataGrid's inner ScrollViewer, set after loading; the scroll handler reads its
        /// vertical offset.
        /// </summary>
        private ScrollViewer DGridScroll;
        /// <summary>
        /// Treats the vertical offset as the first visible row index and estimates the visible row
        /// count from a 30-pixel header and 25-pixel rows; for example height 530 and offset 40
        /// give rows 40 to 59, and only those rows are passed to RefrushMonitOrder.
        /// </summary>
        private void DGridScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                int startIndex = (int)DGridScroll.VerticalOffset;
                double itemNum = (dgridGather.ActualHeight - 30) / 25;
                int end = startIndex + (int)(itemNum / 1);
                List<TMObj21> scrolllist = new List<TMObj21>();

                // The item-count check stops a partly filled last screen from reading past the end
                // of the list.
                for (int i = startIndex; i < end && i < dgridGather.Items.Count; i++)
                {
                    TMObj21 tmplist = dgridGather.Items.GetItemAt(i) as TMObj21;
                    scrolllist.Add(tmplist);
                }
                MonitorTotal21.Init.RefrushMonitOrder(scrolllist);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only stops the polling loop; it is restarted only by Page_Loaded setting IsMonit again
        /// and starting the read loop again.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                IsMonit = false;
        }

        /// <summary>
        /// ShowStatue true shows the monitor table and false shows the write table; both share one
        /// grid cell, so exactly one is visible.
        /// </summary>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SwbtnTopic.ShowStatue)
            {
                dgridGather.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Hidden;
            }
            else
            {
                dgridGather.Visibility = Visibility.Hidden;
                datagridWorder.Visibility = Visibility.Visible;
            }

        }
        /// <summary>
        /// Works out the device address text of array element objidex from the topic's starting
        /// offset, the data format and the MQTT type, and returns "" for a format and type pair it
        /// does not handle; any parse error comes back as one generic exception that BackgroudLoad
        /// reports.
        /// </summary>
        private string GetDevObjOff(ComTopic topicObj, int objidex, string protalname)
        {
            try
            {
                //支持BIT 监控数据类型

                if (topicObj.ObjFormat.ToLower() == "bit")
                {
                    if (topicObj.MqttType.Contains("BOOL"))
                    {
                        //兼容PLC XWR类型BIT非0×10的情况
                        if (topicObj.ShowOffsetNum.Contains("."))
                        {
                            // Highest bit number within a word, defaulting to 7 when the protocol
                            // XML gives no value.
                            int maxDecimalNum = 7;
                            try
                            {
                                XmlDocument doc = DevComProtocol.GetProtocolXmlObj(protalname);
                                XmlNode topnode = doc.SelectSingleNode("/Info/DataFormat/Bit");
                                maxDecimalNum = Convert.ToInt32(topnode.Attributes["maxDecimalNum"].Value);
                            }
                            catch (Exception) { }

                            // Only when the protocol-wide Bit setting is missing or 7 is the
                            // per-object setting under the Bit node checked.
                            if (maxDecimalNum == 7)
                            {
                                try
                                {
                                    XmlDocument doc = DevComProtocol.GetProtocolXmlObj(protalname);
                                    XmlNode objnode = doc.SelectSingleNode("/Info/DataFormat/Bit");
                                    maxDecimalNum = Convert.ToInt32(objnode.SelectSingleNode(topicObj.ShowObjName).Attributes["maxDecimalNum"].Value);
                                }
                                catch (Exception) { }
                            }
                            // Adds one to turn the highest bit number into bits per word; for
                            // example "10.6" with element 3 and eight bits per word gives bit 9,
                            // which carries into "11.1".
                            maxDecimalNum = maxDecimalNum + 1;

                            string[] strings = topicObj.ShowOffsetNum.Split('.');
                            int bword = Convert.ToInt32(strings[0]);
                            int bbit = Convert.ToInt32(strings[1]) + objidex;
                            //位偏移计算
                            bword = bword + bbit / maxDecimalNum;
                            bbit = bbit % maxDecimalNum;
                            return bword.ToString() + "." + bbit.ToString();

                        }
                        else
                        {
                            // Radix in which this object's bit offsets are shown, read from the
                            // protocol's ViewPower node; a missing node or other value leaves
                            // decimal.
                            int ObjPower = 10;
                            try
                            {
                                XmlDocument doc = DevComProtocol.GetProtocolXmlObj(topicObj.Parent.ProtocolFileName);
                                //节点查找
                                string strInnerXmlpath = "/Info/DataFormat/Bit/" + topicObj.ShowObjName + "/ViewPower";
                                string strInnerXmlOne = doc.SelectSingleNode(strInnerXmlpath).InnerXml;
                                //数据转换
                                if (strInnerXmlOne == "8")//八进制
                                    ObjPower = 8;
                                if (strInnerXmlOne == "16")//十六进制
                                    ObjPower = 16;
                            }
                            catch (Exception) 
                            {
                             
                            }

                            if (ObjPower == 10)
                            {
                                return (Convert.ToInt32(topicObj.ShowOffsetNum) + objidex).ToString();
                            }
                            else if (ObjPower == 8)
                            {
                                // Octal offsets are parsed and printed in base 8, so "17" plus 2
                                // gives "21".
                                int intObjOffset = Convert.ToInt32(topicObj.ShowOffsetNum, 8) + objidex;
                                return Convert.ToString(intObjOffset, 8);
                            }
                            else if (ObjPower == 16)
                            {
                                // Hexadecimal offsets are printed in upper case, so "FF" plus 1
                                // gives "100".
                                int intObjOffset = Convert.ToInt32(topicObj.ShowOffsetNum, 16) + objidex;
                                return Convert.ToString(intObjOffset, 16).ToUpper();
                            }

                        }
                    }
                }


                // For non-bit data the offset steps by the element size counted in units of
                // ObjFormat: in byte units INT16 steps 2, INT32 and Float 4, INT64S and Double 8.
                int intOffset = Convert.ToInt32(topicObj.ShowOffsetNum);
                // Array markers are removed so that "INT16U[]" matches the same case as "INT16U".
                string strTopicObjType = topicObj.MqttType.Replace("[]", "");
                if (topicObj.ObjFormat.ToLower() == "byte")
                {
                    if (strTopicObjType == "INT8U" || strTopicObjType == "INT8S")
                        return (intOffset + objidex).ToString();
                    else if (strTopicObjType == "INT16U" || strTopicObjType == "INT16S")
                        return (intOffset + objidex * 2).ToString();
                    else if (strTopicObjType == "INT32U" || strTopicObjType == "INT32S" || strTopicObjType == "Float")
                        return (intOffset + objidex * 4).ToString();
                    else if (strTopicObjType == "INT64S" || strTopicObjType == "Double")
                        return (intOffset + objidex * 8).ToString();
                }
                else if (topicObj.ObjFormat.ToLower() == "word")
                {
                    // In word units INT16 steps 1, INT32 and Float 2, and INT64S and Double 4; for
                    // example offset 100 with INT32 element 3 gives "106".
                    if (strTopicObjType == "INT16U" || strTopicObjType == "INT16S")
                        return (intOffset + objidex).ToString();
                    else if (strTopicObjType == "INT32U" || strTopicObjType == "INT32S" || strTopicObjType == "Float")
                        return (intOffset + objidex * 2).ToString();
                    else if (strTopicObjType == "INT64S" || strTopicObjType == "Double")
                        return (intOffset + objidex * 4).ToString();
                }
                else if (topicObj.ObjFormat.ToLower() == "dword")
                {
                    // In dword units 32-bit types step 1 and 64-bit types step 2.
                    if (strTopicObjType == "INT32U" || strTopicObjType == "INT32S" || strTopicObjType == "Float")
                        return (intOffset + objidex).ToString();
                    else if (strTopicObjType == "INT64S" || strTopicObjType == "Double")
                        return (intOffset + objidex * 2).ToString();
                }

                return "";
            }
            catch (Exception)
            {
                throw new Exception("设备偏移地址解析错误");
            }
        }

        /// <summary>
        /// Toggles IsStart and the button colours; starting resets the monitor values in
        /// MonitorTotal21.Init before the read loop is allowed to run.
        /// </summary>
        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsStart)
                {
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                    IsStart = false;
                }
                else
                {
                    MonitorTotal21.Init.InitMonitObjValue();
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    IsStart = true;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// 双击数据对象，弹出对话框，写数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Reacts only to a double-click, counted through ClickCount, while the monitor table
            // is the one shown.
            if (e.ClickCount > 1 && (dgridGather.Visibility == Visibility.Visible))
            {
                try
                {
                    if (!IsStart)
                    {
                        MsgHint.Show(MLanguage.Switch("只有处于监控状态下才能进行写值操作！", "Only in the monitoring state can write operation！"));
                        return;
                    }

                    //获取当前单元格的栏目名
                    string currentColumn = dgridGather.CurrentCell.Column.Header.ToString();
                    // The header text depends on the language, so the same MLanguage switch is
                    // used to recognise the monitor value column.
                    if (currentColumn == MLanguage.Switch("监控值", "Monitor Value"))
                    {
                        // SelectionUnit is Cell, so the first selected cell is the one just
                        // double-clicked and its Item is the row object.
                        DataGridCellInfo cellInfo = dgridGather.SelectedCells[0];
                        TMObj21 datasel = cellInfo.Item as TMObj21;

                        //构造数据对象
                        FMObject fmobj = new FMObject();
                        // Defaults to register type "D" with decimal display; the switch below
                        // overrides these per MQTT type.
                        fmobj.ObjNameType = "D";
                        fmobj.ObjOffAddr = datasel.ObjOffAddr;
                        fmobj.MonitValue = datasel.MonitValue;
                        fmobj.DataFormat = datasel.DataFormat;
                        fmobj.MqttType = datasel.MqttType;
                        fmobj.ShowScale = "10进制";

                        string strtype = datasel.MqttType;
                        // Any type containing "Char" is rejected before a dialog opens.
                        if(strtype.Contains("Char"))
                        {
                            MsgHint.Show(MLanguage.Switch("Char[]类型不支持编辑", "Sting type does not support editing"));
                            return;
                        }
                        // ObjLength is the value size in 16-bit words: 8- and 16-bit types 1,
                        // 32-bit and float 2, 64-bit and double 4; unsigned types also switch the
                        // display to unsigned, and a type not listed keeps the defaults.
                        switch (datasel.MqttType.ToUpper())
                        {
                            case "BOOL":
                                fmobj.ObjNameType = "M"; fmobj.ObjLength = 1; fmobj.ObjType = "位";
                                break;
                            case "INT8S":
                                fmobj.ObjLength = 1; fmobj.ObjType = "单字";
                                break;
                            case "INT8U":
                                fmobj.ObjLength = 1; fmobj.ObjType = "单字"; fmobj.ShowScale = "无符号";
                                break;
                            case "INT16S":
                                fmobj.ObjLength = 1; fmobj.ObjType = "单字";
                                break;
                            case "INT16U":
                                fmobj.ObjLength = 1; fmobj.ObjType = "单字"; fmobj.ShowScale = "无符号";
                                break;
                            case "INT32S":
                                fmobj.ObjLength = 2; fmobj.ObjType = "双字";
                                break;
                            case "INT32U":
                                fmobj.ObjLength = 2; fmobj.ObjType = "双字"; fmobj.ShowScale = "无符号";
                                break;
                            case "INT64S":
                                fmobj.ObjLength = 4; fmobj.ObjType = "四字";
                                break;
                            case "FLOAT":
                                fmobj.ObjLength = 2; fmobj.ObjType = "浮点";
                                break;
                            case "DOUBLE":
                                fmobj.ObjLength = 4; fmobj.ObjType = "双精度";
                                break;
                        }

                        if (fmobj.ObjNameType == "SD") return;    //SD存储器不可写值

                        // BOOL values, marked "M" above, open the coil dialog; every other type
                        // opens the register dialog, both modal.
                        if (fmobj.ObjNameType == "M")
                        {
                            WriteCoil winwrite = new WriteCoil(fmobj);
                            winwrite.ShowDialog();
                        }
                        else
                        {
                            WriteReg winwrite = new WriteReg(fmobj);
                            winwrite.ShowDialog();
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Imports an Excel command list and, when the import reports success, replaces this page
        /// with a newly constructed one so every table is rebuilt from the new commands.
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openfile = new OpenFileDialog();
                openfile.Filter = "指令文件|*.xlsx";
                bool? isflag = openfile.ShowDialog();
                if (isflag == true)
                {
                    try
                    {
                        // Import errors are shown as a damaged-file message with the exception
                        // text appended.
                        bool isOk = TopicSheet21.ImportTopicList(openfile.FileName);
                        if (isOk)
                        {
                            S30TotalTopic winseft = new S30TotalTopic();
                            // Swapping the frame content takes this page out of view, which clears
                            // IsMonit and ends its read loop.
                            S02DataMonit.Winself.FramePage.Content = winseft;
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(MLanguage.Switch("指令文件损坏：\r\n", "Topic file damaged: \r\n")  + ex.Message);
                    }
                }
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the current command list to the chosen Excel file and confirms success; any error
        /// text is shown in a message.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog savefile = new SaveFileDialog();
                savefile.Filter = "指令文件|*.xlsx";
                bool? isflag = savefile.ShowDialog(); ;
                if (isflag == true)
                {
                    try
                    {
                        TopicSheet21.ExportTopicList(savefile.FileName);
                        MsgHint.Show(MLanguage.Switch("导出指令列表信息成功", "Exported topic list information successfully"));
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
