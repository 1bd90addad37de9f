/*
 * Builds and runs the page's two command tables and its live monitoring. Page_Loaded fills the
 * write-command grid on the UI thread and starts BackgroudLoad on a worker thread. BackgroudLoad
 * expands every monitor topic into one or more TMObj21 rows in the shared
 * MonitorTotal21.Init.TMObjList, starts the ReadDevData poll loop and binds the list to the gather
 * grid. Two flags coordinate the threads: IsMonit keeps the poll loop alive while the page is
 * visible, and IsStart, toggled by the monitor button, decides whether it reads. Scrolling tells
 * MonitorTotal21 which rows are on screen, and double-clicking a monitor-value cell opens a write
 * dialog.
 */
using SolvoTec.Business;
using SolvoTec.Business.Communication.DevCom21;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.DevConfig;
using SolvoTec.Resource.ControlSelf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S30TotalTopic.xaml 的交互逻辑
    /// </summary>
    public partial class S30TotalTopic : Page
    {
        /// <summary>
        /// The most recently constructed page; BackgroudLoad reaches the gather grid through it
        /// inside its dispatcher callback.
        /// </summary>
        public static S30TotalTopic WinSelf;
        /// <summary>
        /// Set true on load and false once the page stops being visible; ReadDevData exits when it
        /// becomes false, so it bounds the poll thread's lifetime.
        /// </summary>
        public bool IsMonit = false;//页面是否处于监控状态下的事件
        /// <summary>
        /// Starts false on every load and flips only in BtnMonit_Click; while false the poll loop
        /// keeps spinning but never calls CommReadValue, and double-click writes are refused.
        /// </summary>
        public bool IsStart = false;//后台线程是否启动监控事件
        /// <summary>
        /// Found through the DataGrid's automation peer after the rows are bound; its offset
        /// decides which rows are passed to RefrushMonitOrder.
        /// </summary>
        private ScrollViewer DGridScroll;
        /// <summary>
        /// Set once the monitor rows have started loading, so a later Loaded only restarts the read loop.
        /// </summary>
        private bool IsLoadStarted = false;
        /// <summary>
        /// The ReadDevData polling thread, restarted on a later Loaded when it has ended.
        /// </summary>
        private Thread MonitThread;
        /// <summary>
        /// 页面构造器
        /// </summary>
        public S30TotalTopic()
        {
            InitializeComponent();
            WinSelf = this;
            // Shown again in Page_Loaded, so the grid switch only appears after loading has begun.
            SwbtnTopic.Visibility = Visibility.Hidden;
            // The XAML already holds the Chinese texts, so this only rewrites them when the
            // English language is active.
            LanguangeHint();
            // Each page gets a fresh instance in the static slot, so the row list BackgroudLoad
            // appends to and the reader ReadDevData polls belong to this page.
            MonitorTotal21.Init = new MonitorTotal21();
        }
        /// <summary>
        /// 读取设备数据线程
        /// </summary>
        private void ReadDevData()
        {
            // Runs on a background thread started after the monitor list is built, and ends only
            // when IsMonit goes false.
            while (IsMonit)
            {
                // While monitoring is off the loop still wakes every 10 ms, so switching IsStart
                // on takes effect without restarting the thread.
                if (IsStart)
                {
                    // A remote connection waits 1000 ms before each read instead of 10 ms, so a
                    // read cycle runs about once a second remotely and close to continuously
                    // locally.
                    if (GlbObj.Init.IsRemote)
                        Thread.Sleep(1000);
                    else
                        Thread.Sleep(10);
                    MonitorTotal21.Init.CommReadValue();
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// 初始化界面中的语言切换文字
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese branch is empty because the XAML texts are Chinese; the double-click
            // handler compares the column header with the same English text set here for the
            // monitor-value column.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                this.hlbComNo.Content = "ComPort：Order Total";
                this.btnMonit.Content = "monitoring";
                this.btnImport.Content = "Table import";
                this.btnExport.Content = "Table export";
                this.OderName.Header = "Order Name";
                this.DevName.Header = "Device Name";
                this.ObjAddre.Header = "Object Addre";
                this.ObjNum.Header = "Data Type";
                this.ObjForAbox.Header = "BoxObject";
                this.ObjValue.Header = "Monitor Value";
                this.WOderName.Header = "Order Name";
                this.WDevName.Header = "Device Name";
                this.WComProtocol.Header = "Protocol";
                this.WObjForAbox.Header = "Box's Object Addre";
                this.WObjNum.Header = "Object Num";
                this.WObjAddre.Header = "Object Addre";
                this.SwbtnTopic.TextLeft = "ComOrder";
                this.SwbtnTopic.TextRight = "WriteOrder";
            }
        }
        /// <summary>
        /// 页面加载函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsMonit must be true before BackgroudLoad starts ReadDevData, or that loop would
                // exit at once; IsStart is reset so polling waits for the monitor button.
                IsMonit = true;
                IsStart = false;
                // Grey background and black text mark the idle state; BtnMonit_Click swaps these
                // for blue and white when monitoring starts.
                this.btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                this.btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));

                //启动后台线程加载数据
                if (!IsLoadStarted)
                {
                    IsLoadStarted = true;
                    Thread th = new Thread(BackgroudLoad);
                    // As a background thread it cannot keep the process alive; the monitor list is
                    // built there while this method fills the write grid in parallel.
                    th.IsBackground = true;
                    th.Start();
                }
                else if (MonitThread != null && !MonitThread.IsAlive)
                {
                    MonitThread = new Thread(ReadDevData);
                    MonitThread.IsBackground = true;
                    MonitThread.Start();
                }

                SwbtnTopic.Visibility = Visibility.Visible;
                //指令集加载
                ObservableCollection<OrderInfo> orderlist = new ObservableCollection<OrderInfo>();
                // Every write topic becomes one OrderInfo row; an exception from any row, for
                // example a protocol file name shorter than two characters in Substring(2), aborts
                // the whole list and is shown by the catch below.
                foreach (WriteTopic Tobj in AboxInfo.Init.TopicParam.GetTotalWriteTopic())
                {
                    // ObjForAbox joins the box object and start offset, a dash, then the box
                    // object and end address, so both ends carry the object prefix.
                    OrderInfo oinfo = new OrderInfo()
                    {
                        OderName = Tobj.OrderName,
                        DevName = Tobj.Parent.DeviceName,
                        ConnectFlag = "SD" + Tobj.Parent.LinkFlag,
                        ComProtocol = Tobj.Parent.ProtocolFileName.Substring(2),
                        ObjNum = Tobj.ObjNum,
                        ObjForAbox = Tobj.ABoxObj + Tobj.ABoxOffset + "-" + Tobj.ABoxObj + Tobj.ABoxEndAdder.ToString(),
                        WTopicObj21 = Tobj
                    };
                    // An offset such as 5-3 with exactly two parts shows as 5[3]; with more
                    // dashes, as in 1-2-3, the dashes are simply removed, giving 123.
                    if (Tobj.ShowOffset.Contains("-"))
                    {
                        string[] offsetParts = Tobj.ShowOffset.Split('-');
                        if (offsetParts.Length == 2)
                        {
                            oinfo.ObjAddre = offsetParts[0] + "[" + offsetParts[1] + "]";
                        }
                        else
                        {
                            oinfo.ObjAddre = Tobj.ShowOffset.Replace("-", "");
                        }
                    }
                    else
                    {
                        // Without a dash the object name is prefixed, so name M and offset 20 show
                        // as M[20].
                        oinfo.ObjAddre = Tobj.ShowObjName + "[" + Tobj.ShowOffset + "]";
                    }
                    orderlist.Add(oinfo);
                }
                // Clearing first forces the grid to rebind even if the same collection instance
                // were assigned again.
                datagridWorder.ItemsSource = null;
                datagridWorder.ItemsSource = orderlist;
                
                // Table import and export are offered only when the MQTT service type is "0".
                if(AboxInfo.Init.UserMqtt.ServiceType!="0")
                {
                    this.btnImport.Visibility = Visibility.Hidden;
                    this.btnExport.Visibility = Visibility.Hidden;
                }

            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 后台加载数据线程
        /// </summary>
        private void BackgroudLoad()
        {
            try
            {
                // Runs off the UI thread; rows go into TMObjList before it is bound to the grid,
                // so no UI update is needed while it grows.
                foreach (ComTopic topicObj in AboxInfo.Init.TopicParam.GetTotalMonitorTopic())
                {
                    // MqttNum gives how many displayed elements the topic carries; 0 or 1 yields a
                    // single row, larger values yield one row per element.
                    int ShowNum = Convert.ToInt32(topicObj.MqttNum);
                    if (ShowNum <= 1)
                    {
                        TMObj21 tmobj = new TMObj21()
                        {
                            DataFormat = topicObj.ObjFormat,
                            OrderName = topicObj.CmdName,
                            DevName = topicObj.Parent.DeviceName
                        };
                        // Names containing DB keep their full name; other names may be shortened
                        // below before the offset is appended in brackets.
                        if (topicObj.ShowObjName.Contains("DB"))
                        {
                            tmobj.ObjAddre = topicObj.ShowObjName + "[" + topicObj.ShowOffsetNum + "]";
                        }
                        else
                        {
                            string objnamerun = topicObj.ShowObjName;
                            // A six-character name containing X or Y keeps only its first
                            // character, and a seven-character name containing ID or QD keeps its
                            // first two, so the shown address becomes, for example, the shortened
                            // name followed by [offset].
                            if ((objnamerun.Contains("X") || objnamerun.Contains("Y")) && objnamerun.Length == 6)
                                objnamerun = objnamerun.Substring(0, 1);
                            if ((objnamerun.Contains("ID") || objnamerun.Contains("QD")) && objnamerun.Length == 7)
                                objnamerun = objnamerun.Substring(0, 2);
                            tmobj.ObjAddre = objnamerun + "[" + topicObj.ShowOffsetNum + "]";
                        }
                        tmobj.MqttType = topicObj.MqttType;
                        tmobj.AboxObjType = topicObj.ABoxObj;
                        tmobj.NumABox = topicObj.NumABox;
                        tmobj.ObjOffAddr = Convert.ToInt32(topicObj.ABoxOffset);
                        MonitorTotal21.Init.TMObjList.Add(tmobj);
                    }
                    else
                    {
                        // Each element gets its own row named CmdName[z], with its device address
                        // computed by GetDevObjOff for index z.
                        for (int z = 0; z < ShowNum; z++)
                        {
                            TMObj21 tmobj = new TMObj21()
                            {
                                DataFormat = topicObj.ObjFormat,
                                OrderName = topicObj.CmdName + "[" + z.ToString() + "]",
                                DevName = topicObj.Parent.DeviceName
                            };
                            if (topicObj.ShowObjName.Contains("DB"))
                                tmobj.ObjAddre = topicObj.ShowObjName + "[" + GetDevObjOff(topicObj, z, topicObj.Parent.ProtocolFileName) + "]";
                            else
                            {
                                string objnamerun = topicObj.ShowObjName;
                                if ((objnamerun.Contains("X") || objnamerun.Contains("Y")) && objnamerun.Length == 6)
                                    objnamerun = objnamerun.Substring(0, 1);
                                if ((objnamerun.Contains("ID") || objnamerun.Contains("QD")) && objnamerun.Length == 7)
                                    objnamerun = objnamerun.Substring(0, 2);
                                tmobj.ObjAddre = objnamerun + "[" + GetDevObjOff(topicObj, z, topicObj.Parent.ProtocolFileName) + "]";
                            }

                            tmobj.MqttType = topicObj.MqttType;
                            tmobj.AboxObjType = topicObj.ABoxObj;
                            // The topic's box count is split evenly, so NumABox 8 over 4 elements
                            // gives 2 per row; integer division drops any remainder.
                            tmobj.NumABox = topicObj.NumABox / ShowNum;
                            // Each element starts one row length further on: base offset 100 with
                            // ObjLength 2 puts element 3 at 106.
                            tmobj.ObjOffAddr = Convert.ToInt32(topicObj.ABoxOffset) + (tmobj.ObjLength * z);
                            MonitorTotal21.Init.TMObjList.Add(tmobj);
                        }
                    }

                }
                // Called after every row exists and before the poll thread starts, so the first
                // CommReadValue sees the complete list.
                MonitorTotal21.Init.InitMonitObjValue();
                // The poll loop starts here rather than in Page_Loaded so that it never runs
                // against a half-built list.
                Thread th = new Thread(ReadDevData);
                MonitThread = th;
                th.IsBackground = true;
                th.Start();
                // Grid binding, the loading overlay and the scroll hook touch UI objects, so they
                // are marshalled to the dispatcher thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    WinSelf.dgridGather.ItemsSource = MonitorTotal21.Init.TMObjList;
                    recLoad.Visibility = Visibility.Hidden;

                    // The DataGrid's inner ScrollViewer is reached through its scroll automation
                    // pattern; hooking ScrollChanged here means visible-row updates begin only
                    // after the rows are bound.
                    DataGridAutomationPeer peer = new DataGridAutomationPeer(dgridGather);
                    ScrollViewerAutomationPeer scrollPeer = peer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                    DGridScroll = scrollPeer.Owner as ScrollViewer;
                    DGridScroll.ScrollChanged += DGridScroll_ScrollChanged;
                }));

            }
            catch (Exception err)
            {
                // On failure the overlay is still removed so the page stays usable, but the poll
                // thread is not started and the gather grid stays empty.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    recLoad.Visibility = Visibility.Hidden;
                }));
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// GridView展示区内容变动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DGridScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // The vertical offset is read as the index of the first visible row, cut to a
                // whole number.
                int offset = (int)DGridScroll.VerticalOffset;
                // The 30 and 25 match the ColumnHeaderHeight and RowHeight in the XAML, so a grid
                // 530 units high shows (530 - 30) / 25 = 20 rows.
                double height = (dgridGather.ActualHeight - 30) / 25;
                // With offset 40 and 20 visible rows, the end index is 60, so items 40 to 59 are
                // collected.
                int endoffset = offset + (int)(height / 1);
                List<TMObj21> showdata = new List<TMObj21>();
                // The item-count bound stops the loop short near the end of the list, so the last
                // screen may hand over fewer rows.
                for (int i = offset; i < endoffset && i < dgridGather.Items.Count; i++)
                {
                    TMObj21 dd = dgridGather.Items.GetItemAt(i) as TMObj21;
                    showdata.Add(dd);
                }
                // Only the collected rows are passed on; any failure, such as the scroll viewer
                // not yet being found, is silently ignored.
                MonitorTotal21.Init.RefrushMonitOrder(showdata);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// 父窗口关闭后事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Once the page is hidden, for example when another page replaces it in the frame, the
            // poll loop ends on its next check; a later Loaded sets IsMonit again and restarts it.
            if (this.IsVisible == false)
            {
                IsMonit = false;
            }
        }
        /// <summary>
        /// 切换指令集还是写入指令集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowStatue true shows the gather grid with live values; false shows the
            // write-command grid, and only one grid is visible at a time.
            if (this.SwbtnTopic.ShowStatue)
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
        /// 计算指令偏移地址
        /// </summary>
        /// <param name="topicObj"></param>
        /// <param name="objidex"></param>
        /// <returns></returns>
        private string GetDevObjOff(ComTopic topicObj, int objidex, string protalname)
        {
            try
            {
                // Bit-format BOOL topics get the special bit or radix stepping; other bit-format
                // topics fall through to the size table below and, matching none of its formats,
                // return an empty string.
                if (topicObj.ObjFormat.ToLower() == "bit")
                {
                    //当MQTT数据类型为BOOL类型时，支持OFFSET之后的.调整
                    if (topicObj.MqttType.Contains("BOOL"))
                    {
                        if (topicObj.ShowOffsetNum.Contains("."))
                        {
                            // Default bits per unit is 7 + 1 = 8; the protocol XML may override it
                            // first on the Bit node, then on the child node named after the
                            // object, and any lookup failure silently keeps the previous value.
                            int maxdecimalnum = 7;
                            try
                            {
                                XmlDocument xmldoc = DevComProtocol.GetProtocolXmlObj(protalname);
                                XmlNode root = xmldoc.SelectSingleNode("/Info/DataFormat/Bit");
                                maxdecimalnum = Convert.ToInt32(root.Attributes["maxDecimalNum"].Value);
                            }
                            catch
                            {
                            }
                            // The per-object node is consulted only when the first lookup left the
                            // value at exactly 7, whether it was missing or set to 7.
                            if (maxdecimalnum == 7)
                            {
                                try
                                {
                                    XmlDocument xmldoc = DevComProtocol.GetProtocolXmlObj(protalname);
                                    XmlNode root = xmldoc.SelectSingleNode("/Info/DataFormat/Bit");
                                    maxdecimalnum = Convert.ToInt32(root.SelectSingleNode(topicObj.ShowObjName).Attributes["maxDecimalNum"].Value);
                                }
                                catch
                                {
                                }
                            }
                            // The stored value is the highest bit index, so one is added to get
                            // the count used as the wrap base.
                            maxdecimalnum++;
                            string[] offStr = topicObj.ShowOffsetNum.Split('.');
                            int offset1 = Convert.ToInt32(offStr[0]);
                            int offset2 = Convert.ToInt32(offStr[1]) + objidex;
                            // The bit index overflows into the unit part: 3.5 with element 4 and a
                            // base of 8 gives bit 9, so the unit becomes 3 + 9 / 8 = 4 and the bit
                            // 9 % 8 = 1, returning 4.1.
                            offset1 = offset1 + offset2 / maxdecimalnum;
                            offset2 = offset2 % maxdecimalnum;
                            return offset1.ToString() + "." + offset2.ToString();
                        }
                        else
                        {
                            //会有16进制的概念了
                            int radix = 10;
                            // The ViewPower text in the protocol XML selects the numbering base;
                            // only the exact texts 8 and 16 change it, and anything else,
                            // including a missing node, keeps decimal.
                            try
                            {
                                XmlDocument xmldoc = DevComProtocol.GetProtocolXmlObj(topicObj.Parent.ProtocolFileName);
                                string viewPowerPath = "/Info/DataFormat/Bit/" + topicObj.ShowObjName + "/ViewPower";
                                string findstr = xmldoc.SelectSingleNode(viewPowerPath).InnerXml;
                                if (findstr == "8")
                                    radix = 8;
                                if (findstr == "16")
                                    radix = 16;
                            }
                            catch
                            {
                            }
                            // Every path in this branch returns, because radix can only be 10, 8 or
                            // 16.
                            if (radix == 10)
                            {
                                return (Convert.ToInt32(topicObj.ShowOffsetNum) + objidex).ToString();
                            }
                            else if (radix == 8)
                            {
                                // Octal offsets are parsed and re-printed in base 8, so 17 plus
                                // element 2 is 15 + 2 = 17 decimal, shown as 21.
                                int offsetValue = Convert.ToInt32(topicObj.ShowOffsetNum, 8) + objidex;
                                return Convert.ToString(offsetValue, 8);
                            }
                            else if (radix == 16)
                            {
                                // Hex offsets are handled the same way in base 16 and returned in
                                // upper case, so 1F plus element 1 gives 20, and 9 plus 1 gives A.
                                int offsetValue = Convert.ToInt32(topicObj.ShowOffsetNum, 16) + objidex;
                                return Convert.ToString(offsetValue, 16).ToUpper();
                            }
                        }
                    }
                }

                //其它情况直接名字转换偏移计算
                int offser = Convert.ToInt32(topicObj.ShowOffsetNum);
                // Array brackets are removed so INT32S[] is looked up as INT32S.
                string dataformat1 = topicObj.MqttType.Replace("[]", "");
                // The step per element is the data size in units of the object format: byte steps
                // 1, 2, 4 or 8 for 8, 16, 32 or 64-bit types, so offset 10 with INT16U and element
                // 3 gives 16.
                if (topicObj.ObjFormat.ToLower() == "byte")
                {
                    if (dataformat1 == "INT8U" || dataformat1 == "INT8S")
                        return (offser + (objidex)).ToString();
                    else if (dataformat1 == "INT16U" || dataformat1 == "INT16S")
                        return (offser + (objidex * 2)).ToString();
                    else if (dataformat1 == "INT32U" || dataformat1 == "INT32S" || dataformat1 == "Float")
                        return (offser + (objidex * 4)).ToString();
                    else if (dataformat1 == "INT64S" || dataformat1 == "Double")
                        return (offser + (objidex * 8)).ToString();
                }
                else if (topicObj.ObjFormat.ToLower() == "word")
                {
                    // For word objects a 32-bit type takes two words, so offset 100 with Float and
                    // element 3 gives 106.
                    if (dataformat1 == "INT16U" || dataformat1 == "INT16S")
                        return (offser + objidex).ToString();
                    else if (dataformat1 == "INT32U" || dataformat1 == "INT32S" || dataformat1 == "Float")
                        return (offser + (objidex * 2)).ToString();
                    else if (dataformat1 == "INT64S" || dataformat1 == "Double")
                        return (offser + (objidex * 4)).ToString();
                }
                else if (topicObj.ObjFormat.ToLower() == "dword")
                {
                    // For dword objects only 32 and 64-bit types are listed; smaller types, like
                    // unlisted ones in the other formats, fall through to the empty result.
                    if (dataformat1 == "INT32U" || dataformat1 == "INT32S" || dataformat1 == "Float")
                        return (offser + objidex).ToString();
                    else if (dataformat1 == "INT64S" || dataformat1 == "Double")
                        return (offser + (objidex * 2)).ToString();
                }
                // An empty string makes the caller show the object name followed by empty
                // brackets.
                return "";
            }
            catch (Exception)
            {
                // Any parse or XML failure above is replaced by one generic exception, which stops
                // BackgroudLoad and is shown there.
                throw new Exception("设备偏移地址解析错误");
            }

        }
        /// <summary>
        /// 监控按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stopping only clears IsStart, so the poll thread stays alive and idles until
                // monitoring is switched on again.
                if (IsStart)
                {
                    this.btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    this.btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                    IsStart = false;
                }
                else
                {
                    // Called before IsStart is set, so the poll loop does not read until this
                    // initialisation has run.
                    MonitorTotal21.Init.InitMonitObjValue();
                    this.btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
                    this.btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    IsStart = true;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 监控表中双击事件
        /// </summary>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount above one turns the row's mouse-down into a double-click, and the
            // visibility check ignores clicks while the write grid is shown.
            if (e.ClickCount > 1 && dgridGather.Visibility == Visibility.Visible)
            {
                try
                {
                    // Writing is allowed only while polling is active, so the value shown in the
                    // cell is kept current.
                    if (!IsStart)
                    {
                        MsgHint.Show(MLanguage.Switch("只有处于监控状态下才能进行写值操作！", "Only in the monitoring state can write operation！"));
                        return;
                    }
                    // The clicked column is recognised by its header text, so this comparison must
                    // use the same wording that LanguangeHint and the XAML give the monitor-value
                    // column.
                    string string1 = this.dgridGather.CurrentCell.Column.Header.ToString();
                    if (string1 == MLanguage.Switch("监控值", "Monitor Value"))
                    {
                        DataGridCellInfo xx = (DataGridCellInfo)this.dgridGather.SelectedCells[0];
                        TMObj21 tobj = (TMObj21)xx.Item;
                        FMObject WriteObj = new FMObject()
                        {
                            ObjNameType = "D",
                            ObjOffAddr = tobj.ObjOffAddr,
                            MonitValue = tobj.MonitValue,
                            DataFormat = tobj.DataFormat,
                            MqttType = tobj.MqttType,
                            ShowScale = "10进制"
                        };
                        // Types containing Char, such as Char[], have no write dialog and are
                        // refused here.
                        string str = tobj.MqttType;
                        if (str.Contains("Char"))
                        {
                            MsgHint.Show(MLanguage.Switch("Char[]类型不支持编辑", "Sting type does not support editing"));
                            return;
                        }
                        // Each type sets its length in registers and a type label; unsigned types
                        // switch ShowScale from decimal to unsigned, and types not listed keep
                        // ObjNameType D and go to the register dialog without a length set.
                        switch (tobj.MqttType.ToUpper())
                        {
                            case "BOOL":
                                WriteObj.ObjNameType = "M";
                                WriteObj.ObjLength = 1;
                                WriteObj.ObjType = "位";
                                WriteObj.MqttDataType = "BOOL";
                                break;
                            case "INT8S":
                                WriteObj.ObjLength = 1;
                                WriteObj.ObjType = "单字";
                                WriteObj.MqttDataType = "INT8S";
                                break;
                            case "INT8U":
                                WriteObj.ObjLength = 1;
                                WriteObj.ObjType = "单字";
                                WriteObj.ShowScale = "无符号";
                                WriteObj.MqttDataType = "INT8U";
                                break;
                            case "INT16S":
                                WriteObj.ObjLength = 1;
                                WriteObj.ObjType = "单字";
                                WriteObj.MqttDataType = "INT16S";
                                break;
                            case "INT16U":
                                WriteObj.ObjLength = 1;
                                WriteObj.ObjType = "单字";
                                WriteObj.ShowScale = "无符号";
                                WriteObj.MqttDataType = "INT16U";
                                break;
                            case "INT32S":
                                WriteObj.ObjLength = 2;
                                WriteObj.ObjType = "双字";
                                WriteObj.MqttDataType = "INT32S";
                                break;
                            case "INT32U":
                                WriteObj.ObjLength = 2;
                                WriteObj.ObjType = "双字";
                                WriteObj.ShowScale = "无符号";
                                WriteObj.MqttDataType = "INT32U";
                                break;
                            case "INT64S":
                                WriteObj.ObjLength = 4;
                                WriteObj.ObjType = "四字";
                                WriteObj.MqttDataType = "INT64S";
                                break;
                            case "FLOAT":
                                WriteObj.ObjLength = 2;
                                WriteObj.ObjType = "浮点";
                                WriteObj.MqttDataType = "FLOAT";
                                break;
                            case "DOUBLE":
                                WriteObj.ObjLength = 4;
                                WriteObj.ObjType = "双精度";
                                WriteObj.MqttDataType = "DOUBLE";
                                break;
                        }
                        if (WriteObj.ObjNameType == "SD")
                            return;
                        // Only BOOL changes ObjNameType to M, so BOOL opens the coil dialog and
                        // every other type the register dialog; both are modal and take the row's
                        // offset and current value.
                        if (WriteObj.ObjNameType == "M")
                        {
                            WriteCoil wc = new WriteCoil(WriteObj);
                            wc.ShowDialog();
                        }
                        else
                        {
                            WriteReg wc = new WriteReg(WriteObj);
                            wc.ShowDialog();
                        }
                    }
                }catch{ }
            }
        }
        /// <summary>
        /// 导入监控指令集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "指令文件|*.xlsx";
                // ShowDialog returns a nullable bool, so only an explicit confirmation counts;
                // cancelling does nothing.
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // Errors while reading the sheet are reported as a damaged command file,
                        // with the underlying message appended.
                        bool r = TopicSheet.ImportTopicList(dlg.FileName);
                        if (r)//更新成功
                        {
                            // A successful import is shown by loading a new page into the monitor
                            // frame, which reruns Page_Loaded and rebuilds both lists; the
                            // replaced page stops polling through its visibility handler.
                            S30TotalTopic wc = new S30TotalTopic();
                            S02DataMonit.Winself.FramePage.Content = wc;
                        }
                    }
                    catch (Exception err)
                    {
                        MsgHint.Show(MLanguage.Switch("指令文件损坏：\r\n", "Topic file damaged: \r\n") + err.Message);
                    }
                }
            }catch(Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 导出监控指令集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "指令文件|*.xlsx";
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // Export writes the current command lists to the chosen file, and a
                        // confirmation is shown only if it completed without throwing.
                        TopicSheet.ExportTopicList(dlg.FileName);
                        MsgHint.Show(MLanguage.Switch("导出指令列表信息成功", "Exported topic list information successfully"));
                    }
                    catch (Exception err)
                    {
                        MsgHint.Show(err.Message);
                    }
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
    }
}
