/*
 * Builds the monitoring and write-topic tables for the gateway's topic page and keeps the
 * monitoring rows on screen refreshed. On load the page fills the write-topic grid on the UI
 * thread. It also starts a background thread that expands every monitor topic into TMObj21 rows in
 * the shared MonitorTotal21.Init list, starts a polling thread and then binds that list to the
 * grid. IsMonit keeps the polling thread alive while the page is visible. IsStart, toggled by the
 * monitor button, decides whether each pass reads device values, and scrolling tells
 * MonitorTotal21 which rows are on screen. Double-clicking a monitor value opens a coil or
 * register write dialog, and an Excel import reloads the page as a fresh instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Xml;
using Microsoft.Win32;


using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.Communication.DevCom21;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    using DevConfig = BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
    /// <summary>
    /// S30TotalTopic.xaml 的交互逻辑
    /// </summary>
    public partial class S30TotalTopic : Page
    {
        /// <summary>
        /// Static handle to the most recently constructed page; BackgroudLoad binds the grid
        /// through it, and every new instance, including the one an import creates, overwrites it.
        /// </summary>
        public static S30TotalTopic WinSelf;
        public S30TotalTopic()
        {
            InitializeComponent();
            WinSelf = this;
            SwbtnTopic.Visibility = Visibility.Hidden;
            LanguangeHint();
            // Each construction replaces the shared monitor object, so TMObjList starts empty for
            // this page and BackgroudLoad can append to it without clearing it first.
            MonitorTotal21.Init = new MonitorTotal21();

        }
        //后台线程读取
        public bool IsMonit = false;
        private bool MonitLoaded = false;
        private Thread thReadDev;
        /// <summary>
        /// IsMonit keeps the polling loop alive, while IsStart only gates whether a pass actually
        /// reads; both are plain fields shared between the UI thread and the reading thread.
        /// </summary>
        public bool IsStart = false;
        /// <summary>
        /// Polling loop run on its own background thread: while IsStart is set it waits 1000 ms for
        /// a remote link or 10 ms otherwise, then asks MonitorTotal21 to read values, and every
        /// pass sleeps another 10 ms so an idle loop does not spin.
        /// </summary>
        private void ReadDevData()
        {
            while (IsMonit)
            {
                if (IsStart)
                {
                    //数据传输部分需要延时
                    if (GlbObj.Init.IsRemote) Thread.Sleep(1000);
                    else Thread.Sleep(10);
                    //远程采集数据
                    MonitorTotal21.Init.CommReadValue();
                }
                    // Runs whether or not monitoring is started, so with IsStart false the thread
                    // just wakes every 10 ms to check the flags again.
                    Thread.Sleep(10);
            }
        }
        //语言
        private void LanguangeHint()
        {
            // Chinese text already comes from the XAML, so only the English branch rewrites
            // labels; the header set at 126 must match what MLanguage.Switch returns in the
            // double-click handler, or value writing never opens.
            if (BoxV2_02_Aiot.MLanguage.IsChinese)
            { 

            }
            else
            {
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
        }
        /// <summary>
        /// IsStart is reset to false so the polling thread started later stays idle until the user
        /// presses the monitor button; the heavy monitor-list build runs off the UI thread while
        /// the write list is built here synchronously.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsMonit = true;
                IsStart = false;
                // Gives the monitor button its idle colors, matching the stopped state set in
                // BtnMonit_Click.
                btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                //启动获取动态监控
                if (!MonitLoaded)
                {
                    MonitLoaded = true;
                    Thread thMonit = new Thread(BackgroudLoad);
                    // As a background thread it does not keep the process alive after the window
                    // closes.
                    thMonit.IsBackground = true;
                    thMonit.Start();
                }
                else if (thReadDev != null && !thReadDev.IsAlive)
                {
                    thReadDev = new Thread(ReadDevData);
                    thReadDev.IsBackground = true;
                    thReadDev.Start();
                }

                //绑定写参数
                SwbtnTopic.Visibility = Visibility.Visible;
                // Write-topic rows are wrapped in OrderInfo objects; WTopicObj21 keeps the source
                // WriteTopic alongside the display text.
                ObservableCollection<OrderInfo> WOderInfos = new ObservableCollection<OrderInfo>();
                foreach (BoxV2_02_Aiot.Business.ConfigDoc.WriteTopic obj in AboxInfo.Init.TopicParam.GetTotalWriteTopic())
                {
                    OrderInfo WOderInfo = new OrderInfo()
                    {
                        OderName = obj.OrderName,
                        DevName = obj.Parent.DeviceName,
                        ConnectFlag = "SD" + obj.Parent.LinkFlag,
                        ComProtocol = obj.Parent.ProtocolFileName.Substring(2),
                        ObjNum = obj.ObjNum,
                        ObjForAbox = obj.ABoxObj + obj.ABoxOffset + "-" + obj.ABoxObj + obj.ABoxEndAdder.ToString(),
                        WTopicObj21 = obj,
                    };
                    // An offset that already contains a dash is shown alone with its dashes
                    // removed, e.g. "1-20" becomes "120"; otherwise the object name is put in
                    // front of the offset.
                    if (obj.ShowOffset.Contains("-"))
                    {
                        WOderInfo.ObjAddre = obj.ShowOffset.Replace("-", "");
                    }
                    else
                    {
                        WOderInfo.ObjAddre = obj.ShowObjName + obj.ShowOffset;
                    }

                    WOderInfos.Add(WOderInfo);
                }
                // Clearing ItemsSource first forces the grid to rebind even if the same collection
                // type is assigned again.
                datagridWorder.ItemsSource = null;
                datagridWorder.ItemsSource = WOderInfos;
                //云平台模式下隐藏导入导出
                if (AboxInfo.Init.UserMqtt.ServiceType != "0")
                {
                    btnImport.Visibility = Visibility.Hidden;
                    btnExport.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a missing Parent or a bad file name, only shows a
                // message; the monitor thread may already be running.
                MsgHint.Show(ex.Message);
            }
        }
        //背景线程，数据加载
        private void BackgroudLoad()
        {
            // Runs on the thread started in Page_Loaded. It must finish filling TMObjList before
            // InitMonitObjValue, the polling thread and the grid binding, which all follow in that
            // order; the grid only sees the list once filling is done.
            try
            {
                //load导入配置 DataGridGather
                foreach (ComTopic obj in AboxInfo.Init.TopicParam.GetTotalMonitorTopic())
                {
                    // MqttNum decides how many rows a topic yields: 0 or 1 gives a single row, and
                    // any larger count N gives N indexed rows; a non-numeric value throws into the
                    // catch below.
                    int MultiModu = Convert.ToInt32(obj.MqttNum);
                    if (MultiModu <= 1)
                    {
                        TMObj21 WOder = new TMObj21();
                        WOder.DataFormat = obj.ObjFormat;
                        WOder.OrderName = obj.CmdName;
                        WOder.DevName = obj.Parent.DeviceName;
                        // DB-style objects keep their full name with a dash before the offset,
                        // e.g. "DB1" and "20" give "DB1-20".
                        if (obj.ShowObjName.Contains("DB")) WOder.ObjAddre = obj.ShowObjName + "-" + obj.ShowOffsetNum;
                        else
                        {
                            string objname = obj.ShowObjName;
                            // These checks cut certain fixed-length object names down to their
                            // first one or two letters before the offset is appended, e.g. a name
                            // of exactly "D8000" with offset "5" shows as "D5".
                            if ((objname.Contains("X") || objname.Contains("Y")) && objname.Length == 6) objname = objname.Substring(0, 1);
                            if ((objname.Contains("ID") || objname.Contains("QD")) && objname.Length == 7) objname = objname.Substring(0, 2);
                            if ((objname.Contains("M8000") || objname.Contains("D8000")) && objname.Length == 5) objname = objname.Substring(0, 1);
                            if (objname.Contains("FD8000") && objname.Length == 6) objname = objname.Substring(0, 2);
                            WOder.ObjAddre = objname + obj.ShowOffsetNum;
                        }
                        //过滤错误类型定义
                        string mqtttype = "";
                        // For ServiceType "11" the type is mapped with
                        // ConvertPeltaroTypeToTianYI. A topic with a TianYiPropertyIdentifier
                        // (neither empty nor "--") is skipped when the list already holds a row
                        // with the same box object, offset, order name and NumABox.
                        if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                        {
                            mqtttype = ConvertPeltaroTypeToTianYI(obj.MqttType);
                            //检查重复
                            if (obj.TianYiPropertyIdentifier != "--" && obj.TianYiPropertyIdentifier != "")
                            {
                                bool isHas = false;
                                foreach (TMObj21 item in MonitorTotal21.Init.TMObjList)
                                {
                                    if (item.AboxObjType == obj.ABoxObj && item.ObjOffAddr == Convert.ToInt32(obj.ABoxOffset) && item.OrderName == obj.CmdName && item.NumABox == obj.NumABox)
                                    {
                                        isHas = true;
                                        break;
                                    }
                                }
                                if (isHas) continue;
                            }
                        }
                        else
                        {
                            mqtttype = obj.MqttType;
                        }
                        WOder.MqttType = mqtttype;

                        WOder.AboxObjType = obj.ABoxObj;
                        WOder.NumABox = obj.NumABox;
                        // A non-numeric ABoxOffset throws here; the rows added so far stay in the
                        // list, but the list is never bound and the polling thread is never
                        // started.
                        WOder.ObjOffAddr = Convert.ToInt32(obj.ABoxOffset);
                        MonitorTotal21.Init.TMObjList.Add(WOder);
                    }
                    else
                    {
                        //dw配方推送模式
                        for (int sfomu = 0; sfomu < MultiModu; sfomu++)
                        {
                            TMObj21 WOder = new TMObj21();
                            WOder.DataFormat = obj.ObjFormat;
                            //重新生成订阅名
                            WOder.OrderName = obj.CmdName + "[" + sfomu.ToString() + "]";
                            WOder.DevName = obj.Parent.DeviceName;
                            //获取设备偏移地址
                            if (obj.ShowObjName.Contains("DB")) WOder.ObjAddre = obj.ShowObjName + "-" + GetDevObjOff(obj, sfomu, obj.Parent.ProtocolFileName);
                            else
                            {
                                string objname = obj.ShowObjName;
                                if ((objname.Contains("X") || objname.Contains("Y")) && objname.Length == 6) objname = objname.Substring(0, 1);
                                if ((objname.Contains("ID") || objname.Contains("QD")) && objname.Length == 7) objname = objname.Substring(0, 2);
                                if ((objname.Contains("M8000") || objname.Contains("D8000")) && objname.Length == 5) objname = objname.Substring(0, 1);
                                if (objname.Contains("FD8000") && objname.Length == 6) objname = objname.Substring(0, 2);
                                WOder.ObjAddre = objname + GetDevObjOff(obj, sfomu, obj.Parent.ProtocolFileName);
                            }
                            // Integer division splits the box count evenly, e.g. NumABox 8 over 4
                            // elements gives 2 each; any remainder is dropped.
                            WOder.NumABox = obj.NumABox/MultiModu;//bit或者文本分两个
                            // Elements sit back to back in the box area, e.g. ABoxOffset 100,
                            // ObjLength 2 and element 2 give 104; this reads ObjLength from the
                            // new TMObj21 after NumABox is set.
                            WOder.ObjOffAddr = Convert.ToInt32(obj.ABoxOffset) + WOder.ObjLength * sfomu;
                            //过滤错误类型定义
                            string mqtttype = "";
                            if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                            {
                                mqtttype = ConvertPeltaroTypeToTianYI(obj.MqttType);
                                //检查重复
                                if (obj.TianYiPropertyIdentifier != "--" && obj.TianYiPropertyIdentifier != "")
                                {
                                    bool isHas = false;
                                    foreach (TMObj21 item in MonitorTotal21.Init.TMObjList)
                                    {
                                        if (item.AboxObjType == obj.ABoxObj && item.ObjOffAddr == WOder.ObjOffAddr && item.OrderName == WOder.OrderName && item.NumABox == WOder.NumABox)
                                        {
                                            isHas = true;
                                            break;
                                        }
                                    }
                                    if (isHas)  continue;
                                }
                            }
                            else
                            {
                                mqtttype = obj.MqttType;
                            }
                            WOder.MqttType = mqtttype;

                            WOder.AboxObjType = obj.ABoxObj;
                            MonitorTotal21.Init.TMObjList.Add(WOder);
                        }
                    }
                }
                //转化对应缓存对象
                MonitorTotal21.Init.InitMonitObjValue();
                //启动采集数据线程
                Thread thRead = new Thread(ReadDevData);
                // The polling thread starts only after the cache objects exist, since
                // CommReadValue works on what InitMonitObjValue set up.
                thRead.IsBackground = true;
                thRead.Start();
                thReadDev = thRead;
                //绑定监控列表显示
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The grid must be touched on the UI thread, hence Dispatcher.Invoke; hiding
                    // recLoad removes the translucent overlay that blocked the page during
                    // loading.
                    WinSelf.dgridGather.ItemsSource = MonitorTotal21.Init.TMObjList;
                    recLoad.Visibility = Visibility.Hidden;
                    // The DataGrid's internal ScrollViewer is reached through its automation
                    // peer's Scroll pattern, whose Owner is that ScrollViewer; its ScrollChanged
                    // event then drives which rows get refreshed.
                    DataGridAutomationPeer peer = new DataGridAutomationPeer(dgridGather);
                    ScrollViewerAutomationPeer scrollPeer = peer.GetPattern(PatternInterface.Scroll) as ScrollViewerAutomationPeer;
                    DGridScroll = scrollPeer.Owner as ScrollViewer;
                    DGridScroll.ScrollChanged += DGridScroll_ScrollChanged;
                }));
            }
            catch (Exception ex)
            {
                // The overlay is hidden on failure too, so the page stays usable; the message text
                // comes from whatever threw, including the fixed text from GetDevObjOff.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    recLoad.Visibility = Visibility.Hidden;
                }));
                MsgHint.Show(ex.Message);
            }
        }
        //滚动条改变事件
        private ScrollViewer DGridScroll;
        /// <summary>
        /// Collects the rows currently in view and hands only them to RefrushMonitOrder, so values
        /// are read for the visible rows. WPF raises ScrollChanged on viewport and extent changes
        /// as well, so the first binding and resizes also trigger it.
        /// </summary>
        private void DGridScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                //设置
                int istart = (int)DGridScroll.VerticalOffset; //起始显示项目
                // Row count is derived from the grid height, e.g. ActualHeight 530 gives (530 -
                // 30) / 25 = 20; with offset 40 the rows taken are 40 to 59.
                double rowcount = (dgridGather.ActualHeight - 30) / 25;
                int iend = istart + (int)(rowcount / 1); //显示条数
                // 当前列表显示控件
                List<TMObj21> TMObjList = new List<TMObj21>();
                // The Items.Count bound stops the range at the end of the list when the last page
                // is only partly filled.
                for (int i = istart; i < iend && i < dgridGather.Items.Count; i++)
                {
                    TMObj21 WOder = dgridGather.Items.GetItemAt(i) as TMObj21;
                    TMObjList.Add(WOder);
                }
                //刷新监控值
                MonitorTotal21.Init.RefrushMonitOrder(TMObjList);
            }
            catch (Exception) { }
        }

        //退出界面
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becoming hidden ends the polling loop by clearing IsMonit; only Page_Loaded sets it
            // true again.
            if (this.IsVisible == false)
                IsMonit = false;
        }
        //操作切换
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowStatue true shows the monitoring grid and hides the write grid; false does the
            // reverse, and both sit in the same Grid cell.
            if (SwbtnTopic.ShowStatue)
            {
                //监控指令
                dgridGather.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Hidden;
            }
            else
            {
                //写入参数
                dgridGather.Visibility = Visibility.Hidden;
                datagridWorder.Visibility = Visibility.Visible;
            }
        }
        //解析设备偏移地址
        private string GetDevObjOff(ComTopic topicObj, int objidex, string protalname)
        {
            // Returns the device address text of element objidex of a multi-element topic.
            // Bit-format BOOL topics are stepped in the radix of their address notation; other
            // formats step by the element width in units of the format. Unmatched combinations
            // return "", and any exception is replaced by one fixed message.
            try
            {
                //DW组合推送格式
                if (topicObj.ObjFormat.ToLower() == "bit")
                {
                    //对齐触发方式
                    if (topicObj.MqttType.Contains("BOOL"))
                    {
                        //小数点进位
                        if (topicObj.ShowOffsetNum.Contains("."))
                        {
                            // Default when the protocol file gives no value; the first lookup
                            // reads maxDecimalNum from the Bit node itself.
                            int scale = 7;
                            try
                            {
                                //384:bit报文类型绑定
                                XmlDocument xmlDoc = DevConfig.DevComProtocol.GetProtocolXmlObj(protalname);
                                XmlNode xmlNode = xmlDoc.SelectSingleNode("/Info/DataFormat/Bit");
                                scale = Convert.ToInt32(xmlNode.Attributes["maxDecimalNum"].Value);
                            }
                            catch { }
                            // A per-object setting under the Bit node is tried only when the first
                            // lookup failed or also gave 7; errors in either lookup leave the
                            // scale as it was.
                            if (scale == 7)
                            {
                                try
                                {
                                    //384:bit报文类型绑定
                                    XmlDocument xmlDoc = DevConfig.DevComProtocol.GetProtocolXmlObj(protalname);
                                    XmlNode xmlNode = xmlDoc.SelectSingleNode("/Info/DataFormat/Bit");
                                    scale = Convert.ToInt32(xmlNode.SelectSingleNode(topicObj.ShowObjName).Attributes["maxDecimalNum"].Value);
                                }
                                catch { }
                            }
                            // The digit after the point counts 0 to maxDecimalNum, so the carry
                            // base is one more, e.g. 7 gives base 8.
                            scale += 1;
                            string[] ss = topicObj.ShowOffsetNum.Split('.');
                            int a = Convert.ToInt32(ss[0]);
                            int b = Convert.ToInt32(ss[1]) + objidex;
                            // Carry from the bit part into the whole part, e.g. "10.6" with
                            // objidex 3 and base 8: b = 9, a = 10 + 1 = 11, b = 1, giving "11.1".
                            a = a + (b / scale);
                            b = b % scale;
                            //最终偏移
                            return a.ToString() + "." + b.ToString();
                        }
                        else
                        {
                            //默认为十进制
                            int scale = 10;
                            try
                            {
                                XmlDocument xmlDoc = DevConfig.DevComProtocol.GetProtocolXmlObj(topicObj.Parent.ProtocolFileName);
                                string xpath = "/Info/DataFormat/Bit/" + topicObj.ShowObjName + "/ViewPower";
                                string viewpower = xmlDoc.SelectSingleNode(xpath).InnerXml;
                                if (viewpower == "8") scale = 8;
                                if (viewpower == "16") scale = 16;
                            }
                            catch { }
                            //10进制
                            if (scale == 10)
                            {
                                //最终偏移
                                return (Convert.ToInt32(topicObj.ShowOffsetNum) + objidex).ToString();
                            }
                            //8进制
                            if (scale == 8)
                            {
                                // Parses and prints in octal, e.g. "17" plus 1 gives 16 decimal,
                                // printed as "20".
                                int n = Convert.ToInt32(topicObj.ShowOffsetNum, 8) + objidex;
                                return Convert.ToString(n, 8);
                            }
                            //16进制
                            if (scale == 16)
                            {
                                int n = Convert.ToInt32(topicObj.ShowOffsetNum, 16) + objidex;
                                // Convert.ToString prints hex in lower case, so it is upper-cased,
                                // e.g. "FF" plus 1 gives "100" and "9" plus 1 gives "A".
                                return Convert.ToString(n, 16).ToUpper(); ;
                            }
                        }
                    }
                }

                // Reached by every non-bit topic and by bit-format topics whose type is not BOOL;
                // ShowOffsetNum must be a plain decimal integer here.
                int SigOff = Convert.ToInt32(topicObj.ShowOffsetNum);
                // Array markers are stripped so "INT16U[]" matches the same cases as "INT16U".
                string mqttype = topicObj.MqttType.Replace("[]", "");

                //实际传输值为字节会根据mqtttype进行一次偏移计算
                if (topicObj.ObjFormat.ToLower() == "byte")
                {
                    // Byte addressing steps by the type size in bytes, e.g. INT32U at "100" with
                    // objidex 3 gives "112".
                    if (mqttype == "INT8U" || mqttype == "INT8S") return (SigOff + objidex).ToString();//1
                    if (mqttype == "INT16U" || mqttype == "INT16S") return (SigOff + objidex * 2).ToString();//2
                    if (mqttype == "INT32U" || mqttype == "INT32S" || mqttype == "Float") return (SigOff + objidex * 4).ToString();//4
                    if (mqttype == "INT64S" || mqttype == "Double") return (SigOff + objidex * 8).ToString();//8
                }
                if (topicObj.ObjFormat.ToLower() == "word")
                {
                    // Word addressing steps by the type size in 16-bit words, e.g. Float at "100"
                    // with objidex 3 gives "106".
                    if (mqttype == "INT16U" || mqttype == "INT16S") return (SigOff + objidex).ToString();//1
                    if (mqttype == "INT32U" || mqttype == "INT32S" || mqttype == "Float") return (SigOff + objidex * 2).ToString();//2
                    if (mqttype == "INT64S" || mqttype == "Double") return (SigOff + objidex * 4).ToString();//4
                }
                if (topicObj.ObjFormat.ToLower() == "dword")
                {
                    if (mqttype == "INT32U" || mqttype == "INT32S" || mqttype == "Float") return (SigOff + objidex).ToString();//1
                    if (mqttype == "INT64S" || mqttype == "Double") return (SigOff + objidex * 2).ToString();//2
                }
                // Types with no entry for the format, such as BOOL in word format, give an empty
                // offset, which is then shown as the bare object name.
                return "";
            }
            catch (Exception)
            {
                // The original exception is discarded, so BackgroudLoad shows only this fixed
                // text.
                throw new Exception("设备偏移地址解析错误");
            }
        }
        //监控开启&关闭
        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            // Toggles IsStart, which the polling thread checks on each pass; starting first resets
            // the monitor data state through MonitorTotal21, then switches the button to its active
            // colors.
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
                    //重置数据状态
                    MonitorTotal21.Init.InitMonitObjValue();
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    IsStart = true;
                }
            }
            catch { }
        }
        //双击写值
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //当鼠标左键双击事件发生
            if (e.ClickCount > 1 && dgridGather.Visibility == Visibility.Visible)
            {
                // Only a double-click on the monitoring grid gets here, and writing is refused
                // until monitoring is started.
                try
                {
                    // 检查监控状态
                    if (!IsStart) { MsgHint.Show(BoxV2_02_Aiot.MLanguage.Switch("只有处于监控状态下才能进行写值操作！", "Only in the monitoring state can write operation！")); return; }
                    // Compared against the localized header text, so only a double-click in the
                    // monitor value column opens an editor.
                    string header = dgridGather.CurrentCell.Column.Header.ToString();
                    if (header == BoxV2_02_Aiot.MLanguage.Switch("监控值", "Monitor Value"))
                    {
                        //获取监控缓存地址
                        DataGridCellInfo cell = dgridGather.SelectedCells[0];
                        TMObj21 item = cell.Item as TMObj21;

                        #region 构建对象
                        FMObject WOder = new FMObject();
                        // Defaults to register writing ("D"); only BOOL switches to coil writing
                        // ("M").
                        WOder.ObjNameType = "D";
                        WOder.ObjOffAddr = item.ObjOffAddr;
                        WOder.MonitValue = item.MonitValue;
                        WOder.DataFormat = item.DataFormat;
                        WOder.MqttType = item.MqttType;

                        WOder.ShowScale = "10进制";
                        string mqtttype = item.MqttType;
                        // For ServiceType "11" the stored type is in the converted form, so it is
                        // mapped back before choosing the editor.
                        if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                        {
                            mqtttype = ConvertTianYITypeToPeltaro(item.MqttType);
                        }
                        if (mqtttype.Contains("Char"))
                        {
                            MsgHint.Show(BoxV2_02_Aiot.MLanguage.Switch("Char[]类型不支持编辑", "Sting type does not support editing")); return;
                        }
                        // Sets ObjLength to 1, 2 or 4 and the type label for each numeric type,
                        // and marks unsigned types so the dialog shows them unsigned; a type with
                        // no case keeps the defaults and goes to the register editor.
                        switch (mqtttype.ToUpper())
                        {
                            case "BOOL": WOder.ObjNameType = "M"; WOder.ObjLength = 1; WOder.ObjType = "位"; break;
                            case "INT8S": WOder.ObjLength = 1; WOder.ObjType = "单字"; break;
                            case "INT8U": WOder.ObjLength = 1; WOder.ObjType = "单字"; WOder.ShowScale = "无符号"; break;
                            case "INT16S": WOder.ObjLength = 1; WOder.ObjType = "单字"; break;
                            case "INT16U": WOder.ObjLength = 1; WOder.ObjType = "单字"; WOder.ShowScale = "无符号"; break;
                            case "INT32S": WOder.ObjLength = 2; WOder.ObjType = "双字"; break;
                            case "INT32U": WOder.ObjLength = 2; WOder.ObjType = "双字"; WOder.ShowScale = "无符号"; break;
                            case "INT64S": WOder.ObjLength = 4; WOder.ObjType = "四字"; break;
                            case "FLOAT": WOder.ObjLength = 2; WOder.ObjType = "浮点"; break;
                            case "DOUBLE": WOder.ObjLength = 4; WOder.ObjType = "双精度"; break;
                        }
                        //不支持的类型
                        if (WOder.ObjNameType == "SD") return;
                        #endregion
                        //弹出界面修改
                        if (WOder.ObjNameType == "M")
                        {
                            // ShowDialog is modal, so this handler waits until the write dialog
                            // closes.
                            WriteCoil WCoil = new WriteCoil(WOder) { };
                            WCoil.ShowDialog();
                        }
                        else
                        {
                            WriteReg WReg = new WriteReg(WOder) { };
                            WReg.ShowDialog();
                        }

                    }
                }
                catch { }
            }
        }
        //导入Topic
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only .xlsx files are offered; TopicSheet reads the workbook.
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "指令文件|*.xlsx";
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        // A true result means the topic configuration changed. The frame then gets
                        // a brand-new page, which resets MonitorTotal21.Init and WinSelf, and this
                        // page, no longer visible, stops its polling loop.
                        bool RestPage = TopicSheet.ImportTopicList(dlg.FileName);
                        if (RestPage)
                        {
                            //刷新界面
                            S30TotalTopic newpage = new S30TotalTopic();
                            S02DataMonit.Winself.FramePage.Content = newpage;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the import itself are reported as a damaged topic file,
                        // with the underlying message appended.
                        MsgHint.Show(BoxV2_02_Aiot.MLanguage.Switch("指令文件损坏：\r\n", "Topic file damaged: \r\n") + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //生成报表
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //打开对话框存储监控表
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // Export writes whatever TopicSheet builds from the current configuration to the
                // chosen path.
                dlg.Filter = "指令文件|*.xlsx";
                if (dlg.ShowDialog() == true)
                {
                    try
                    {
                        TopicSheet.ExportTopicList(dlg.FileName);
                        // The success message appears only if ExportTopicList returned without
                        // throwing.
                        MsgHint.Show(BoxV2_02_Aiot.MLanguage.Switch("导出指令列表信息成功", "Exported topic list information successfully"));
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
        //转化为网关类型
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            //设备基础类型
            if (string.IsNullOrEmpty(xinjetype)) return "";
            else if (xinjetype == "INT32S" || xinjetype == "Int32") { return "Int32"; }
            else if (xinjetype == "INT16S" || xinjetype == "enum") { return "enum"; }
            else if (xinjetype == "Float" || xinjetype == "float") { return "float"; }
            else if (xinjetype == "Double" || xinjetype == "double") { return "double"; }
            else if (xinjetype == "BOOL" || xinjetype == "bool") { return "bool"; }
            else if (xinjetype == "Char[]" || xinjetype.Contains("Char[")) { return xinjetype.Replace("Char", "string"); }
            else if (xinjetype == "string" || xinjetype.Contains("string[")) { return xinjetype; }
            else if (xinjetype == "INT64S" || xinjetype == "date") { return "date"; }
            else return "";
        }
        /// <summary>
        /// Reverse of ConvertPeltaroTypeToTianYI, e.g. "enum" gives "INT16S" and "string[10]"
        /// gives "Char[10]". Unlike the forward mapping, an unknown type, including a plain
        /// "string", is returned unchanged rather than as "".
        /// </summary>
        public static string ConvertTianYITypeToPeltaro(string TianYiType)
        {
            //设备基础类型
            if (string.IsNullOrEmpty(TianYiType)) return "";
            else if (TianYiType == "INT32S" || TianYiType == "Int32") { return "INT32S"; }
            else if (TianYiType == "INT16S" || TianYiType == "enum") { return "INT16S"; }
            else if (TianYiType == "Float" || TianYiType == "float") { return "Float"; }
            else if (TianYiType == "Double" || TianYiType == "double") { return "Double"; }
            else if (TianYiType == "BOOL" || TianYiType == "bool") { return "BOOL"; }
            else if (TianYiType == "string[]" || TianYiType.Contains("string[")) { return TianYiType.Replace("string", "Char"); }
            else if (TianYiType == "INT64S" || TianYiType == "date") { return "INT64S"; }
            else return TianYiType;
        }
    }
}
