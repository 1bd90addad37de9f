/*
 * Shows a device's communication commands and, on newer firmware, polls their live values and lets
 * the user write a new value. On firmware 1.0, Page_Loaded fills a static grid from the old topic
 * list. On version 2 or above 1000, it starts BackgroudLoad on a worker thread. BackgroudLoad
 * expands each topic into one row per data element, builds the read orders and starts ReadDevData.
 * ReadDevData loops while IsMonit holds and reads only while IsStart holds, sharing TopicMonitXNet
 * with the write dialogs that DataGridRow_MouseLeftButtonDown opens.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using XNetClient;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S02AllOrderList.xaml 的互動邏輯
    /// </summary>
    public partial class S02AllOrderList : Page
    {
        /// <summary>
        /// Holds the most recently constructed page; Page_Loaded and BackgroudLoad reach the grids
        /// through it rather than through this.
        /// </summary>
        public static S02AllOrderList WinSelf;
        /// <summary>
        /// ReadDevData replaces this connection each time it reconnects, the write dialogs receive
        /// whichever instance is current, and hiding the page closes it.
        /// </summary>
        public XNet TopicMonitXNet = new XNet();
        /// <summary>
        /// Lifetime flag for the reading thread: Page_Loaded sets it true before the thread starts,
        /// and hiding the page sets it false so ReadDevData leaves its loop.
        /// </summary>
        public bool IsMonit = false;
        /// <summary>
        /// User's start/stop toggle from BtnMonit_Click; ReadDevData only talks to the device while
        /// it is true, and writing values is refused while it is false.
        /// </summary>
        public bool IsStart = false;
        private volatile int MonitGen = 0;
        public S02AllOrderList()
        {
            InitializeComponent();
            WinSelf = this;
            SwbtnTopic.Visibility = Visibility.Collapsed;
            LanguangeHint();
            
            // A fresh TopicMonitDoc per page instance, so the rows that BackgroudLoad appends do
            // not pile onto a previous page's list.
            TopicMonitDoc.Init = new TopicMonitDoc();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Firmware 1.0 path: the list is static, so no monitoring thread is started and
                // the loading overlay is hidden at once.
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    dgridGatherOld.Visibility = Visibility.Visible;
                    dgridGather.Visibility = Visibility.Collapsed;
                    recLoad.Visibility = Visibility.Collapsed;
                    DgridOrder.Init.OrderInfoList.Clear();
                    foreach (OldTopic PrintObj in OldTopicDoc.Init.TopicList)
                    {
                        // Substring(2) drops the first two characters of the protocol file name
                        // and throws if the name is shorter; the catch below then shows the
                        // message and the list stays partly filled.
                        OrderInfo DispOrder = new OrderInfo()
                        {
                            OderName = PrintObj.OrderName,
                            DevName = PrintObj.DeviceName,
                            ConnectFlag = "SD" + PrintObj.LinkFlagSDOffset,
                            ComProtocol = PrintObj.NewPrtcolFileName.Substring(2),
                            ObjNum = PrintObj.Num + "(" + PrintObj.DataFormat + ")",
                            ObjForAbox = PrintObj.ABoxObj + PrintObj.ABoxOffset + "-" + PrintObj.ABoxObj + PrintObj.ABoxEndAdder,
                            OldTopicObj = PrintObj
                        };
                        // An offset containing a dash is taken as the whole address with the
                        // dashes removed, for example "D-100" becomes "D100"; otherwise the object
                        // name is prefixed, so "D" and "100" give "D100".
                        if (PrintObj.ShowOffset.Contains("-"))
                        {
                            DispOrder.ObjAddre = PrintObj.ShowOffset.Replace("-", "");
                        }
                        else
                        {
                            DispOrder.ObjAddre = PrintObj.ShowObjName + PrintObj.ShowOffset;
                        }

                        DgridOrder.Init.OrderInfoList.Add(DispOrder);
                    }
                    // The grid is given the same list instance again, so it is cleared to null
                    // first to make it re-read the rebuilt contents.
                    WinSelf.dgridGatherOld.ItemsSource = null;
                    WinSelf.dgridGatherOld.ItemsSource = DgridOrder.Init.OrderInfoList;
                }
                // Newer firmware path: the overlay stays visible until BackgroudLoad has built and
                // bound the monitored list.
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    dgridGatherOld.Visibility = Visibility.Collapsed;
                    dgridGather.Visibility = Visibility.Visible;

                    // IsMonit must be true before the thread starts or ReadDevData's loop would
                    // exit at once; IsStart false keeps it idle until the user presses the monitor
                    // button.
                    IsMonit = true;
                    IsStart = false;
                    MonitGen++;
                    TopicMonitDoc.Init = new TopicMonitDoc();
                    // Puts the button in the same "stopped" look that BtnMonit_Click uses when
                    // monitoring is switched off.
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));    //背景色
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));    //前景色

                    // Building the object list parses protocol XML, so it runs off the UI thread
                    // while the overlay covers the grid.
                    Thread OrderMointThread = new Thread(new ThreadStart(BackgroudLoad));
                    OrderMointThread.IsBackground = true;
                    OrderMointThread.Start();

                    // The write-command list and the switch button exist only when SoftVersion1 is
                    // 2 and SoftVersion2 is at least 1; it is filled the same way as the old list,
                    // with the same address rule.
                    if (GlbObj.Init.SoftVersion1 == 2 && GlbObj.Init.SoftVersion2>=1)
                    {
                        SwbtnTopic.Visibility = Visibility.Visible;
                        DgridOrder.Init.WOrderList.Clear();
                        foreach (WOrder PrintObj in WriteDataDoc.Init.WOrderList)
                        {
                            OrderInfo DispOrder = new OrderInfo()
                            {
                                OderName = PrintObj.OrderName,
                                DevName = PrintObj.DeviceName,
                                ConnectFlag = "SD" + PrintObj.LinkFlag,
                                ComProtocol = PrintObj.ProtocolFileName.Substring(2),
                                ObjNum = PrintObj.ObjNum,
                                ObjForAbox = PrintObj.ABoxObj + PrintObj.ABoxOffset + "-" + PrintObj.ABoxObj + PrintObj.ABoxEndAdder,
                                WOrderObj = PrintObj
                            };
                            if (PrintObj.ShowOffset.Contains("-"))
                            {
                                DispOrder.ObjAddre = PrintObj.ShowOffset.Replace("-", "");
                            }
                            else
                            {
                                DispOrder.ObjAddre = PrintObj.ShowObjName + PrintObj.ShowOffset;
                            }

                            DgridOrder.Init.WOrderList.Add(DispOrder);
                        }
                        WinSelf.datagridWorder.ItemsSource = null;
                        WinSelf.datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in either branch ends the load and is reported; rows added before
                // the failure stay in the lists.
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs on a worker thread. It turns each configured topic into monitored rows, prepares
        /// the read orders, starts the reader and then binds the grid on the UI thread.
        /// </summary>
        private void BackgroudLoad()
        {
            try
            {
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    MqttDoc.Init.ObjectCreateJsonByte();
                    foreach (BoxV2_02.Business.ConfigDoc.DevConfig.MTopic DevtopicObj in MqttDoc.Init.TopicList)
                    {
                        int ObjCount = ReturnMqttNum(DevtopicObj);
                        // A count of 0 or 1 yields a single row with the plain topic name and
                        // ABoxOffset as its box offset, so a topic that ReturnMqttNum cannot size
                        // (it returns 0) still appears once.
                        if (ObjCount <= 1)
                        {
                            TMObject AddTMObj = new TMObject()
                            {
                                DataFormat = DevtopicObj.DataFormat,
                                OrderName = DevtopicObj.ObjectName,
                                DevName = DevtopicObj.DeviceName,
                                ObjAddre = DevtopicObj.ShowObjName + DevtopicObj.ShowOffsetNum,
                                ObjType = GetObjTypeStr(DevtopicObj),
                                AboxObjType = DevtopicObj.ABoxObj,
                                ObjOffAddr = Convert.ToInt32(DevtopicObj.ABoxOffset),
                            };
                            TopicMonitDoc.Init.TMObjList.Add(AddTMObj);
                        }
                        else
                        {
                            // Multi-element topics get one row per element, named with an index
                            // suffix such as "Temp[2]", and each row gets its own device address
                            // from GetDevObjOff.
                            for (int IdexObjNum = 0; IdexObjNum < ObjCount; IdexObjNum++)
                            {
                                TMObject AddTMObj = new TMObject()
                                {
                                    DataFormat = DevtopicObj.DataFormat,
                                    OrderName = DevtopicObj.ObjectName + "[" + IdexObjNum.ToString() + "]",
                                    DevName = DevtopicObj.DeviceName,
                                    ObjAddre = DevtopicObj.ShowObjName + GetDevObjOff(DevtopicObj, IdexObjNum, DevtopicObj.ProtocolFileName),
                                    ObjType = GetObjTypeStr(DevtopicObj),
                                    AboxObjType = DevtopicObj.ABoxObj
                                };
                                // The box offset steps by the row's ObjLength, read after the
                                // initializer has set its type; for example, with ABoxOffset 100
                                // and ObjLength 2, element 3 gets 106.
                                AddTMObj.ObjOffAddr = Convert.ToInt32(DevtopicObj.ABoxOffset) + AddTMObj.ObjLength * IdexObjNum;
                                TopicMonitDoc.Init.TMObjList.Add(AddTMObj);
                            }
                        }
                    }
                    // Both calls must follow the complete object list and precede the reader
                    // thread, because ReadDevData iterates TMOrderList and refreshes values from
                    // it.
                    TopicMonitDoc.Init.RefrushMonitOrder();
                    TopicMonitDoc.Init.InitMonitObjValue();

                    // The reader starts before the grid is bound, but IsStart is still false, so
                    // it only sleeps until the user starts monitoring.
                    Thread ReadDataThread = new Thread(new ThreadStart(ReadDevData));
                    ReadDataThread.IsBackground = true;
                    ReadDataThread.Start();
                    // ItemsSource and the overlay belong to the UI thread, hence Dispatcher.Invoke
                    // from this worker.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        WinSelf.dgridGather.ItemsSource = TopicMonitDoc.Init.TMObjList;
                        recLoad.Visibility = Visibility.Collapsed;
                    }));
                }
            }
            catch (Exception ex)
            {
                // The overlay is hidden on failure as well, so the page stays usable even when the
                // list could not be built.
                Dispatcher.Invoke(new Action(() => recLoad.Visibility = Visibility.Collapsed));
                MsgHint.Show(ex.Message);
            }
        }

        #region 监控数据变化方法
        /// <summary>
        /// 读设备数据并刷新
        /// </summary>
        private void ReadDevData()
        {
            // Starts above 1 so the first active pass connects. A successful connect sets it to 0,
            // and each failed read pass adds 1. A reconnect happens only once it exceeds 1: two
            // failed passes take it 0, 1, 2, and the third pass reconnects. If connecting throws,
            // it stays above 1 and the next pass tries again.
            int ComPortExitTime = 5;
            int gen = MonitGen;
            while (IsMonit && gen == MonitGen)
            {
                if (IsStart)
                {
                    if (ComPortExitTime > 1)
                    {
                        try
                        {
                            // Each reconnect creates a new connection object. A remote link goes
                            // through the device ID and password, while a local link uses the USB
                            // port; both then select the port and locate the device by ID.
                            try { TopicMonitXNet.CloseXNet(); } catch { }
                            TopicMonitXNet = new XNet();
                            if (GlbObj.Init.IsRemote)
                            {
                                TopicMonitXNet.ButldRemoteLink(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, 20000);
                                TopicMonitXNet.SetComPort(XNet.ComPortNo.DeviceUsePort);
                                TopicMonitXNet.FindDevice(XNet.ComPortNo.DeviceUsePort, GlbObj.Init.DeviceID);
                            }
                            else
                            {
                                TopicMonitXNet.SetComPort(XNet.ComPortNo.UsbComPort);
                                TopicMonitXNet.FindDevice(XNet.ComPortNo.UsbComPort, GlbObj.Init.DeviceID);
                            }
                            ComPortExitTime = 0;
                        }
                        catch { }
                    }
                    try
                    {
                        // One read per order, each preceded by an 800 ms pause, so a full pass
                        // over n orders takes at least n × 800 ms before values are refreshed.
                        foreach (TMOrder OrderObj in TopicMonitDoc.Init.TMOrderList)
                        {
                            // Checked before every order so that hiding the page stops the thread
                            // within one read instead of after the whole pass.
                            if (!IsMonit || gen != MonitGen) return;
                            XNetRegs RegsRead = XNetRegs.OP_D;
                            XNetCoils CoilsRead = XNetCoils.OP_M;
                            bool IsRegBool = false;
                            // "M" reads coils, while "D" and "SD" read registers; any other type
                            // keeps the defaults and is read as M coils.
                            switch (OrderObj.ObjType)
                            {
                                case "M": CoilsRead = XNetCoils.OP_M; break;
                                case "D": RegsRead = XNetRegs.OP_D; IsRegBool = true; break;
                                case "SD": RegsRead = XNetRegs.OP_SD; IsRegBool = true; break;
                            }
                            System.Threading.Thread.Sleep(800);
                            if (GlbObj.Init.IsRemote)
                            {
                                if (IsRegBool)
                                {
                                    // Read results land in the order's ReadValue buffer;
                                    // RefrushMonitObjValue after the loop spreads them into the
                                    // displayed rows.
                                    TopicMonitXNet.ReadRegs_Remote(GlbObj.Init.DeviceID, RegsRead, (uint)OrderObj.StartAddr, OrderObj.ReadValue);
                                }
                                else
                                {
                                    TopicMonitXNet.ReadCoils_Remote(GlbObj.Init.DeviceID, CoilsRead, (uint)OrderObj.StartAddr, OrderObj.ReadValue);
                                }
                            }
                            else
                            {
                                if (IsRegBool)
                                {
                                    TopicMonitXNet.ReadRegs(RegsRead, (uint)OrderObj.StartAddr, OrderObj.ReadValue);
                                }
                                else
                                {
                                    TopicMonitXNet.ReadCoils(CoilsRead, (uint)OrderObj.StartAddr, OrderObj.ReadValue);
                                }

                            }
                        }
                        if (!IsMonit || gen != MonitGen) return;
                        // Values are refreshed only after every order in the pass has been read,
                        // so the grid updates once per complete pass.
                        TopicMonitDoc.Init.RefrushMonitObjValue();
                    }
                    catch { ComPortExitTime++; }
                }
                else
                {
                    // While paused, the loop polls the flags every 100 ms so that start and stop
                    // respond quickly.
                    System.Threading.Thread.Sleep(100);
                }
            }
            try
            {
                // The connection is closed when the current reader's loop ends; errors are ignored
                // because the visibility handler may already have closed it.
                if (gen == MonitGen) TopicMonitXNet.CloseXNet();
            }
            catch { }
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the page ends monitoring: the flag stops the reader at its next check and the
            // connection is closed at once; a later Loaded event starts a new thread.
            if (!this.IsVisible)
            {
                IsMonit = false;
                TopicMonitXNet.CloseXNet();
            }
        }
        #endregion

        #region 开始监控
        /// <summary>
        /// 命令切换
        /// </summary>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowStatue true shows the monitored command grid, and false shows the write-command
            // grid.
            if (SwbtnTopic.ShowStatue)
            {
                dgridGather.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                dgridGather.Visibility = Visibility.Collapsed;
                datagridWorder.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 2.1 准备参数
        /// </summary>
        private string GetObjTypeStr(BoxV2_02.Business.ConfigDoc.DevConfig.MTopic topicObj)
        {
            // Maps the numeric exchange type to the name shown in the grid. Codes 0–7 and 8–16
            // share names, and both 0 and 8 mean Bit only for bit-format data, otherwise Byte.
            // Unknown codes show as UShort. DataGridRow_MouseLeftButtonDown switches on these
            // names in lower case, so the two must stay in step.
            switch (topicObj.ObjectType)//交换的数据类型
            {
                case "0":
                    if (topicObj.DataFormat.ToLower() == "bit") return "Bit";
                    else return "Byte";//单字
                case "1": return "Short";//单字
                case "2": return "UShort";//单字无符号
                case "3": return "Long";//双字
                case "4": return "ULong";//双字无符号
                case "5": return "Longlong";// 四字
                case "6": return "Float";// 浮点
                case "7": return "Double";//双精度
                //扩展类型
                case "8":
                    if (topicObj.DataFormat.ToLower() == "bit") return "Bit";
                    else return "Byte";//单字
                case "9": return "Short";//单字
                case "10": return "UShort";//单字无符号
                case "11": return "String";//单字 ASCII串，暂不支持
                case "12": return "Long";//双字
                case "13": return "ULong";//双字无符号
                case "14": return "Longlong";// 四字
                case "15": return "Float";// 浮点
                case "16": return "Double";//双精度
                default: return "UShort";//单字无符号
            }
        }
        /// <summary>
        /// 计算设备对象偏移地址，如果是多对象，需要计算偏移
        /// </summary>
        /// <param name="topicObj">对象</param>
        /// <param name="objidex">第几个对象</param>
        /// <returns>当前第几个对象的偏移地址</returns>
        private string GetDevObjOff(BoxV2_02.Business.ConfigDoc.DevConfig.MTopic topicObj, int objidex, string protalname)
        {
            // Returns the device address, without the object name, of element objidex of a
            // multi-element topic, counting in the units that the topic's DataFormat uses.
            try
            {
                // Only bit-format topics of type 8 take the bit path; bit-format topics of any
                // other type fall through to the code below, match no case there and get "".
                if (topicObj.DataFormat.ToLower() == "bit")
                {
                    if (topicObj.ObjectType == "8")
                    {
                        //位对象偏移要特殊处理
                        int bitmax;
                        // Dotted "byte.bit" offsets: the highest bit index comes from the
                        // protocol's Bit node and, if that is missing or gives 7, from the
                        // object's own node. Adding 1 gives bits per unit. Example: "10.6",
                        // element 3, bitmax 7 → 8 bits per unit, bit 9 → "11.1".
                        if (topicObj.ShowOffsetNum.Contains("."))
                        {
                            bitmax = 7;
                            try
                            {
                                XmlDocument xmlProtocol = DevComProtocol.GetProtocolXmlObj(protalname);
                                XmlNode ProtocolBitNode = xmlProtocol.SelectSingleNode("/Info/DataFormat/Bit");
                                bitmax = Convert.ToInt32(((XmlNode)ProtocolBitNode).Attributes["maxDecimalNum"].Value);
                            }
                            catch { }
                            if (bitmax == 7)
                            {
                                try
                                {
                                    XmlDocument xmlProtocol = DevComProtocol.GetProtocolXmlObj(protalname);
                                    XmlNode ProtocolBitNode = xmlProtocol.SelectSingleNode("/Info/DataFormat/Bit");
                                    XmlNode xmlObjNode = ProtocolBitNode.SelectSingleNode(topicObj.ShowObjName);
                                    bitmax = Convert.ToInt32(xmlObjNode.Attributes["maxDecimalNum"].Value);
                                }
                                catch { }
                            }
                            bitmax++;
                            var objs = topicObj.ShowOffsetNum.Split('.');
                            int byteOffset = Convert.ToInt32(objs[0]);
                            int bitOffset = Convert.ToInt32(objs[1]) + objidex;
                            byteOffset = byteOffset + (bitOffset / bitmax);//突破字节偏移
                            bitOffset = bitOffset % bitmax;//位最大最大偏移
                            return byteOffset + "." + bitOffset;
                        }
                        else
                        {
                            // Plain bit numbers: the object's ViewPower in the protocol selects
                            // octal (8) or hexadecimal (16) numbering, and anything else or a
                            // lookup failure keeps decimal. Example: octal "17" plus 1 gives "20",
                            // and hex "1F" plus 1 gives "20".
                            int offsetNumType = 10;
                            try
                            {
                                XmlDocument xmlObj = DevComProtocol.GetProtocolXmlObj(topicObj.ProtocolFileName);
                                string findObjStr = "/Info/DataFormat/Bit/" + topicObj.ShowObjName + "/ViewPower";
                                XmlNode xmlViewPower = xmlObj.SelectSingleNode(findObjStr);
                                string powerStr = xmlViewPower.InnerXml;
                                if (powerStr == "8") offsetNumType = 8;
                                if (powerStr == "16") offsetNumType = 16;
                            }
                            catch { }

                            if (offsetNumType == 10)
                            {
                                return (Convert.ToInt32(topicObj.ShowOffsetNum) + objidex).ToString();
                            }
                            else if (offsetNumType == 8)
                            {
                                int objNum = Convert.ToInt32(topicObj.ShowOffsetNum, 8) + objidex;
                                return Convert.ToString(objNum, 8);
                            }
                            else if (offsetNumType == 16)
                            {
                                int objNum = Convert.ToInt32(topicObj.ShowOffsetNum, 16) + objidex;
                                return Convert.ToString(objNum, 16).ToUpper();
                            }
                        }
                    }
                }
                // Non-bit offsets are decimal, and each element advances by its size in DataFormat
                // units. Example: DataFormat word, type 12 (Long, 2 words), offset 100, element 3
                // → 106.
                int off = Convert.ToInt32(topicObj.ShowOffsetNum);
                if (topicObj.DataFormat.ToLower() == "byte")
                {
                    switch (topicObj.ObjectType)
                    {
                        case "8": return (off + objidex).ToString();
                        case "9": return (off + objidex * 2).ToString();
                        case "10": return (off + objidex * 2).ToString();
                        case "11": return (off + objidex * 2).ToString();
                        case "12": return (off + objidex * 4).ToString();
                        case "13": return (off + objidex * 4).ToString();
                        case "14": return (off + objidex * 8).ToString();
                        case "15": return (off + objidex * 4).ToString();
                        case "16": return (off + objidex * 8).ToString();
                    }
                }
                if (topicObj.DataFormat.ToLower() == "word")
                {
                    switch (topicObj.ObjectType)
                    {
                        case "9": return (off + objidex).ToString();
                        case "10": return (off + objidex).ToString();
                        case "11": return (off + objidex).ToString();
                        case "12": return (off + objidex * 2).ToString();
                        case "13": return (off + objidex * 2).ToString();
                        case "14": return (off + objidex * 4).ToString();
                        case "15": return (off + objidex * 2).ToString();
                        case "16": return (off + objidex * 4).ToString();
                    }
                }
                if (topicObj.DataFormat.ToLower() == "dword")
                {
                    switch (topicObj.ObjectType)
                    {
                        case "12": return (off + objidex).ToString();
                        case "13": return (off + objidex).ToString();
                        case "14": return (off + objidex * 2).ToString();
                        case "15": return (off + objidex).ToString();
                        case "16": return (off + objidex * 2).ToString();
                    }
                }
                // Format/type pairs not listed return "", so the row's address is the object name
                // alone.
                return "";
            }
            catch (Exception)
            {
                // Any parse failure is reported with this single message, which BackgroudLoad
                // shows after hiding the overlay.
                throw new Exception("设备偏移地址解析错误");
            }
        }

        /// <summary>
        /// 2.2 计算对象数量
        /// </summary>
        /// <param name="topicObj">设备通讯数据</param>
        /// <returns></returns>
        public int ReturnMqttNum(BoxV2_02.Business.ConfigDoc.DevConfig.MTopic topicObj)
        {
            // Computes how many elements a topic holds: Num counts DataFormat units and is divided
            // by the element size, so integer division drops remainders; for example, 7 bytes of
            // Short give 3.
            try
            {
                int topicObjType = Convert.ToInt32(topicObj.ObjectType); //交换的数据类型
                // Basic types 0–7 are always one element, and Num is not even parsed for them.
                if (0 <= topicObjType && topicObjType <= 7) //基本类型
                {
                    return 1;
                }
                int topicObjNum = Convert.ToInt32(topicObj.Num); //交换的数据个数
                if (topicObjType == 8) //位对象
                {
                    return topicObjNum;
                }
                if (topicObjType == 9 || topicObjType == 10 || topicObjType == 11)//单字、单字无符号、ASCII字符串
                {
                    // Any DataFormat containing BYTE counts two bytes per element; every other
                    // format is treated as one word per element.
                    if (topicObj.DataFormat.ToUpper().Contains("BYTE"))//字节类型
                    {
                        return topicObjNum / 2;
                    }
                    else
                    {
                        return topicObjNum;//字类型
                    }
                }
                if (topicObjType == 12 || topicObjType == 13 || topicObjType == 15)//双字、双字无符号、浮点
                {
                    switch (topicObj.DataFormat.ToUpper())
                    {
                        case "BYTE": return topicObjNum / 4;
                        case "WORD": return topicObjNum / 2;
                        case "DWORD": return topicObjNum;
                    }
                }
                if (topicObjType == 14 || topicObjType == 16)//四字、双精度
                {
                    switch (topicObj.DataFormat.ToUpper())
                    {
                        case "BYTE": return topicObjNum / 8;
                        case "WORD": return topicObjNum / 4;
                        case "DWORD": return topicObjNum / 2;
                    }
                }
            }
            catch (Exception ex)
            {
                // Parse errors are rethrown with a bilingual prefix so that BackgroudLoad's
                // handler shows what failed.
                throw new Exception(MLanguage.Switch("对象数量解析失败：\r\n", "Object number resolution failed: \r\n") + ex.Message);
            }
            // Unmatched type/format pairs, such as a type above 16, give 0, which BackgroudLoad
            // treats like a single element.
            return 0;
        }
        private void BtnMonit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles polling: stopping restores the idle colours, while starting
                // re-initialises the monitored values before IsStart lets the reader resume.
                if (IsStart)
                {
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));    //背景色
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));    //前景色
                    IsStart = false;
                }
                else
                {
                    TopicMonitDoc.Init.InitMonitObjValue();
                    btnMonit.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));    //背景色
                    btnMonit.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));    //前景色
                    IsStart = true;
                }
            }
            catch { }
        }
        /// <summary>
        /// 直接写值方法
        /// </summary>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on the monitored grid opens a write dialog; the write list has
            // no such handler.
            if (e.ClickCount > 1 && dgridGather.Visibility == Visibility.Visible)
            {
                try
                {
                    if (!IsStart)
                    {
                        MsgHint.Show(MLanguage.Switch("只有处于监控状态下才能进行写值操作！", "Only in the monitoring state can write operation！"));
                        return;
                    }
                    // The header is compared with the same bilingual text that the XAML and
                    // LanguangeHint give the value column, so only a double-click on the value
                    // cell continues.
                    string ColumnName = dgridGather.CurrentCell.Column.Header.ToString();
                    if (ColumnName == MLanguage.Switch("监控值", "Monitor Value"))
                    {
                        // With SelectionUnit set to Cell, the single selected cell is the one just
                        // clicked, and its item is the row's TMObject.
                        DataGridCellInfo CellInfo = dgridGather.SelectedCells[0];
                        TMObject tmObj = CellInfo.Item as TMObject;

                        // Writes target the box-side offset computed in BackgroudLoad, not the
                        // device address. The default is a decimal D register; the switch below
                        // sets the length in words and the type label, and turns Bit into an M
                        // coil.
                        FMObject WobjOrder = new FMObject()
                        {
                            ObjNameType = "D",
                            ObjOffAddr = tmObj.ObjOffAddr,
                            MonitValue = tmObj.MonitValue,
                            ShowScale = "10进制"
                        };

                        switch (tmObj.ObjType.ToLower())
                        {
                            case "bit":
                                WobjOrder.ObjNameType = "M";
                                WobjOrder.ObjLength = 1;
                                WobjOrder.ObjType = "位";
                                break;
                            case "byte":
                                WobjOrder.ObjLength = 1;
                                WobjOrder.ObjType = "单字";
                                break;
                            case "short":
                                WobjOrder.ObjLength = 1;
                                WobjOrder.ObjType = "单字";
                                WobjOrder.ShowScale = "10进制";
                                break;
                            case "ushort":
                                WobjOrder.ObjLength = 1;
                                WobjOrder.ObjType = "单字";
                                WobjOrder.ShowScale = "无符号";
                                break;
                            // String rows have no write form, so the user is told and no dialog
                            // opens.
                            case "string":
                                MsgHint.Show(MLanguage.Switch("Sting类型不支持编辑", "Sting type does not support editing"));
                                return;
                            case "long":
                                WobjOrder.ObjLength = 2;
                                WobjOrder.ObjType = "双字";
                                break;
                            case "ulong":
                                WobjOrder.ObjLength = 2;
                                WobjOrder.ObjType = "双字";
                                WobjOrder.ShowScale = "无符号";
                                break;
                            case "longlong":
                                WobjOrder.ObjLength = 4;
                                WobjOrder.ObjType = "四字";
                                break;
                            case "float":
                                WobjOrder.ObjLength = 2;
                                WobjOrder.ObjType = "浮点";
                                break;
                            case "double":
                                WobjOrder.ObjLength = 4;
                                WobjOrder.ObjType = "双精度";
                                break;
                        }
                        if (WobjOrder.ObjNameType == "SD") return;
                        //写数据界面
                        if (WobjOrder.ObjNameType == "M")
                        {
                            // Both dialogs are modal and receive the reader's current connection,
                            // so the write goes through the same link as monitoring.
                            WriteCoil WCoilWin = new WriteCoil(WobjOrder, TopicMonitXNet);
                            WCoilWin.ShowDialog();
                        }
                        else
                        {
                            WriteReg WRegWin = new WriteReg(WobjOrder, TopicMonitXNet);
                            WRegWin.ShowDialog();
                        }
                    }
                }
                catch {}
            }
        }
        #endregion

        private void dgridGather_MouseWheel(object sender, MouseWheelEventArgs e)
        {
           
        }
        private void dgridGather_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            
        }
        /// <summary>
        /// The XAML text is Chinese, so only non-Chinese mode overrides labels. The value column
        /// header set here must match the English string checked in
        /// DataGridRow_MouseLeftButtonDown.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            hlbComNo.Content = "ComPort：Order Total";

            GOderName.Header = "Order Name";
            GDevName.Header = "Device Name";
            GComProtocol.Header = "Protocol";
            GObjAddre.Header = "Object Addre";
            GObjNum.Header = "Object Num";
            GObjForAbox.Header = "Abox's Object Addre";

            OderName.Header = "Order Name";
            DevName.Header = "Device Name";
            ObjAddre.Header = "Object Addre";
            ObjNum.Header = "Data Type";
            ObjForAbox.Header = "AboxObject";
            ObjValue.Header = "Monitor Value";

            WOderName.Header = "Order Name";
            WDevName.Header = "Device Name";
            WComProtocol.Header = "Protocol";
            WObjForAbox.Header = "Abox's Object Addre";
            WObjNum.Header = "Object Num";
            WObjAddre.Header = "Object Addre";


            SwbtnTopic.TextLeft = "ComOrder";
            SwbtnTopic.TextRight = "WriteOrder";
        }
    }
}
