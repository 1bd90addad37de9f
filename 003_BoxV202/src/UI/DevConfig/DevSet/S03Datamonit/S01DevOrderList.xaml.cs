/*
 * Lists the read orders, and on firmware that supports them the write orders, of the device chosen
 * in the data-monitor tree, and opens the matching editor to add or change one. RefrushDevOrder
 * turns the document lists of the running firmware's format into display rows (OrderInfo) in the
 * shared DgridOrder lists, and each row keeps a reference to the topic object it came from. The
 * add, double-click and Delete handlers branch on GlbObj.Init.SoftVersion1 and SoftVersion2 in the
 * same way and act on whichever grid is visible, so the switch button decides whether read or
 * write orders are touched. Delete removes both the source object from its document list and its
 * row, then rebinds the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S01DevOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class S01DevOrderList : Page
    {
        /// <summary>
        /// Holds the most recently constructed page, set in the constructor, so other code can
        /// reach this instance through the type without holding a reference to it.
        /// </summary>
        public static S01DevOrderList WinSelf; //自身类

        public string SelectDevName; //已选中的Dev名字
        
        #region 页面初始化

        /// <summary>
        /// 多语言
        /// </summary>
        private void LanguangeHint()
        {
            //V1.0
            if (MLanguage.IsChinese == true) return;

            //V2.0
            hlbComNo.Content = @" ";
            // With Chinese selected, the early return above keeps the Chinese captions from the
            // XAML; any other language gets the English texts set here, and the port label stays
            // blank until RefrushDevOrder writes its prefix and port name.
            lbDelete.Content = @"Use the Delete key to Delete the selected item";

            BtnCreatOrder.Content = "Add Oeder";
            //ReadGridView
            OderName.Header = "Order Name";
            DevName.Header = "Device Name";
            ComProtocol.Header = "Protocol";
            ObjAddre.Header = "Object Addre";
            ObjNum.Header = "Object Num";
            ObjForAbox.Header = "Abox's Object Addre";
            //WriteGridView
            WOderName.Header = "Order Name";
            // The read and write grids bind the same OrderInfo properties but show the Abox
            // address and the object address in swapped column order, so each set of headers
            // follows its own grid's order.
            WDevName.Header = "Device Name";
            WComProtocol.Header = "Protocol";
            WObjForAbox.Header = "Abox's Object Addre";
            WObjNum.Header = "Object Num";
            WObjAddre.Header = "Object Addre";
            
            //初始化拨动按钮
            SwbtnTopic.TextLeft = "ComOrder";
            // These replace the XAML texts on the switch that chooses between the read-order and
            // write-order lists.
            SwbtnTopic.TextRight = "WriteOrder";
        }

        /// <summary>
        /// 刷新页面
        /// </summary>
        /// <param name="devname">设备名称</param>
        /// <param name="ifsname">接口名字</param>
        public void RefrushDevOrder(string devname, string ifsname)
        {
            // The prefix follows the current language, so for an ifsname of "X" the English label
            // reads "ComPort: X".
            hlbComNo.Content = MLanguage.Switch("通信口: ", "ComPort: ") + ifsname;
            // The shared row list is emptied first so rows of the previously selected device never
            // remain; a SoftVersion1 of 1000 matches neither branch below, so for it nothing is
            // added back.
            DgridOrder.Init.OrderInfoList.Clear();
            OrderInfo newOrderInfo;

            //V260设备使用
            #region V260

            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                // Old-format topics are filtered by exact device name, and each match becomes one
                // row that keeps the topic in OldTopicObj, which the double-click and Delete
                // handlers use to find the source object again.
                foreach (OldTopic oldtopice in OldTopicDoc.Init.TopicList)
                {
                    if (oldtopice.DeviceName == devname)
                    {
                        newOrderInfo = new OrderInfo();
                        newOrderInfo.OderName = oldtopice.OrderName;
                        newOrderInfo.DevName = oldtopice.DeviceName;
                        // The link offset gets an "SD" prefix, so an offset of 3 gives "SD3".
                        newOrderInfo.ConnectFlag = "SD" + oldtopice.LinkFlagSDOffset;
                        // Substring(2) drops the first two characters of the protocol file name; a
                        // name shorter than two characters throws and aborts the refresh.
                        newOrderInfo.ComProtocol = oldtopice.NewPrtcolFileName.Substring(2);
                        // For a Num of 10 and a DataFormat of "INT" the column shows "10(INT)".
                        newOrderInfo.ObjNum = oldtopice.Num + "(" + oldtopice.DataFormat + ")";
                        // The Abox range repeats the object prefix on both ends: ABoxObj "D",
                        // ABoxOffset 100 and ABoxEndAdder 109 give "D100-D109".
                        newOrderInfo.ObjForAbox = oldtopice.ABoxObj + oldtopice.ABoxOffset + "-" + oldtopice.ABoxObj +
                                                  oldtopice.ABoxEndAdder;
                        newOrderInfo.OldTopicObj = oldtopice;
                        var orderInfo = newOrderInfo;
                        
                        // A ShowOffset that contains a dash is shown alone, with every dash
                        // removed and ShowObjName dropped, so "12-34" shows as "1234"; otherwise
                        // name and offset are joined, so "M" and "5" give "M5".
                        if (oldtopice.ShowOffset.Contains("-"))
                        {
                            orderInfo.ObjAddre = oldtopice.ShowOffset.Replace("-", "");
                        }
                        else
                        {
                            orderInfo.ObjAddre = oldtopice.ShowObjName + oldtopice.ShowOffset;
                        }
                        
                        
                        // Rows are appended in document order, so the grid lists the device's
                        // orders in the order the document holds them.
                        DgridOrder.Init.OrderInfoList.Add(orderInfo);

                    }

                }

                // Setting null before rebinding makes the DataGrid regenerate its rows; assigning
                // the same list instance again would not count as a change.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
            }

            #endregion



            //V2.00及以上设备使用
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
                // The rows are built the same way as for the old format, but from MqttDoc topics,
                // with ObjectName as the order name and the topic kept in OrderObject.
                foreach (var topic in MqttDoc.Init.TopicList)
                {
                    if (topic.DeviceName == devname)
                    {
                        newOrderInfo = new OrderInfo();
                        newOrderInfo.OderName = topic.ObjectName;
                        newOrderInfo.DevName = topic.DeviceName;
                        newOrderInfo.ConnectFlag = "SD" + topic.LinkFlag;
                        newOrderInfo.ComProtocol = topic.ProtocolFileName.Substring(2);
                        newOrderInfo.ObjNum = topic.Num + "(" + topic.DataFormat + ")";
                        newOrderInfo.ObjForAbox = topic.ABoxObj + topic.ABoxOffset + "-" + topic.ABoxObj +
                                                  topic.ABoxEndAdder;
                        newOrderInfo.OrderObject = topic;
                        var orderInfo = newOrderInfo;
                        if (topic.ShowOffset.Contains("-"))
                        {
                            orderInfo.ObjAddre = topic.ShowOffset.Replace("-", "");
                        }
                        else
                        {
                            orderInfo.ObjAddre = topic.ShowObjName + topic.ShowOffset;
                        }
                        DgridOrder.Init.OrderInfoList.Add(orderInfo);
                    }

                }

                datagrid.ItemsSource = null;
                datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;


                //V200设备使用
                if (GlbObj.Init.SoftVersion1 == 2 && GlbObj.Init.SoftVersion2 >= 1)
                {
                    // Write orders are only loaded when SoftVersion1 is 2 and SoftVersion2 is at
                    // least 1, the same condition under which the constructor shows the switch;
                    // this is the only place the write list is cleared, so on other versions it
                    // keeps whatever it last held.
                    DgridOrder.Init.WOrderList.Clear();
                    foreach (var orderWrite in WriteDataDoc.Init.WOrderList)
                    {
                        if (orderWrite.DeviceName == devname)
                        {
                            newOrderInfo = new OrderInfo();
                            newOrderInfo.OderName = orderWrite.OrderName;
                            newOrderInfo.DevName = orderWrite.DeviceName;
                            newOrderInfo.ConnectFlag = "SD" + orderWrite.LinkFlag;
                            newOrderInfo.ComProtocol = orderWrite.ProtocolFileName.Substring(2);
                            // Unlike read orders, ObjNum is copied as it is, with no data format
                            // appended.
                            newOrderInfo.ObjNum = orderWrite.ObjNum;
                            newOrderInfo.ObjForAbox = orderWrite.ABoxObj + orderWrite.ABoxOffset + "-" +
                                                      orderWrite.ABoxObj +
                                                      orderWrite.ABoxEndAdder;
                            // The source write order is kept in WOrderObj so that double-click and
                            // Delete on the write grid can reach it.
                            newOrderInfo.WOrderObj = orderWrite;
                            var orderInfo = newOrderInfo;
                            if (orderWrite.ShowOffset.Contains("-"))
                            {
                                orderInfo.ObjAddre = orderWrite.ShowOffset.Replace("-", "");
                            }
                            else
                            {
                                orderInfo.ObjAddre = orderWrite.ShowObjName + orderWrite.ShowOffset;
                            }

                            DgridOrder.Init.WOrderList.Add(orderInfo);


                        }

                    }

                    // The write grid is rebound through null like the read grid so its new rows
                    // appear.
                    datagridWorder.ItemsSource = null;
                    datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
                }


            }


        }

        public S01DevOrderList()
        {
            InitializeComponent();
            // Assigned right after InitializeComponent, so the static reference points to a page
            // whose named controls already exist.
            WinSelf = this;

            //按软件版本确定界面显示
            if (GlbObj.Init.SoftVersion1 == 2 && GlbObj.Init.SoftVersion2 >= 1)
            {
                SwbtnTopic.Visibility = Visibility.Visible;
            }
            else
            {
                SwbtnTopic.Visibility = Visibility.Hidden;
                // With the switch hidden, the Delete hint moves left into the switch's place at
                // (10,29).
                lbDelete.Margin = new Thickness(10, 29, 0, 0);
            }

            // Must run after InitializeComponent because it writes to the named controls, and
            // after the branch above so that its captions are the last texts set.
            LanguangeHint();   //多语言一定在最后
        }

        #endregion

        #region 通信点表
        private void BtnCreatOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // The device is the node selected in the monitor page's tree; with nothing
                // selected, itemDevName is null and the first member access throws, and the catch
                // at the end shows the select-a-device hint for a null-reference exception or one
                // whose message contains the given text, or shows the message itself otherwise.
                TreeViewItem itemDevName = S03DataMonit.Winself.treMonitData.SelectedItem as TreeViewItem;

                //V200
                #region V200
                if ((GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000))
                {
                    // Adding is refused once the count reaches TopcMaxNum, so with a TopcMaxNum of
                    // 100 and exactly 100 topics the editor does not open.
                    if (MqttDoc.Init.TopicList.Count >= LoadParam.Init.TopcMaxNum)
                    {
                        MsgHint.Show(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));
                        return;
                    }

                    // An empty topic is the fallback: if the parent tag matches no case, or no
                    // device in that port's list has the node's header as its name, the editor
                    // gets this blank topic and InterfaceSelect keeps its earlier value.
                    MTopic tempTopic = new MTopic();
                    // The parent node's Tag names the port and the node's header is matched
                    // against DeviceName; InterfaceSelect on the monitor page becomes 10 for COM0,
                    // 11 for COM1 and 12 for Ethernet, whose tag can be the Chinese or the English
                    // label.
                    switch ((itemDevName.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            foreach (MTopic topic in S03DataMonit.Winself.DevObjListCom0)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 10;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;

                        case "COM1":
                            foreach (MTopic topic in S03DataMonit.Winself.DevObjListCom1)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 11;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;

                        case "以太网":
                            foreach (MTopic topic in S03DataMonit.Winself.DevObjListNet)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 12;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;

                        case "Ethernet":
                            foreach (MTopic topic in S03DataMonit.Winself.DevObjListNet)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 12;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;
                    }

                    //1002版本写指令界面
                    if (GlbObj.Init.SoftVersion1 == 1002)
                    {
                        // The editors are tried in order: version 1002, then 1003, then service
                        // type "2", and only then CmdSetWinV200 when SoftVersion1 is 2; any other
                        // version above 1000 with another service type opens no editor.
                        RenleVanCmdWin newTopcWin = new RenleVanCmdWin(tempTopic);
                        newTopcWin.ShowDialog();
                    }
                    else if (GlbObj.Init.SoftVersion1 == 1003)
                    {
                        LormeTraCmdWin newTopcWin = new LormeTraCmdWin(tempTopic);
                        newTopcWin.ShowDialog();
                    }

                    //服务类型2写指令界面
                    else if (MqttDoc.Init.ServiceType == "2")
                    {
                        EvvaDorCmdWin newTopcWin = new EvvaDorCmdWin(tempTopic);
                        newTopcWin.ShowDialog();
                    }

                    //V200界面
                    else
                    {
                        if (GlbObj.Init.SoftVersion1 == 2)
                        {
                            //读
                            if (datagrid.Visibility == Visibility.Visible)
                            {
                                // The visible grid sets the mode: from the read grid the editor
                                // gets the topic alone, from the write grid it also gets two true
                                // flags.
                                CmdSetWinV200 newTopcWin = new CmdSetWinV200(tempTopic);
                                newTopcWin.ShowDialog();
                            }
                            else
                            {
                                //写
                                CmdSetWinV200 newTopcWin = new CmdSetWinV200(tempTopic, true, true);
                                newTopcWin.ShowDialog();
                            }
                        }
                    }


                }
                #endregion

                //V260
                #region V260

                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {

                    // The old-format branch checks its own topic list against the same limit, with
                    // the same test.
                    if (OldTopicDoc.Init.TopicList.Count >= LoadParam.Init.TopcMaxNum)
                    {
                        MsgHint.Show(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));
                        return;
                    }



                    OldTopic tempTopic = new OldTopic();
                    switch ((itemDevName.Parent as TreeViewItem).Tag as string)
                    {
                        //COM0
                        case "COM0":
                            // Old-format devices are matched by name and by SerialNo, so a device
                            // with the same name on another port is skipped; ttyS0, ttyS1 and
                            // "Ethernet" set InterfaceSelect to 10, 11 and 12.
                            foreach (OldTopic topic in OldTopicDoc.Init.DeviceList)
                            {
                                if (topic.DeviceName == itemDevName.Header.ToString() && topic.SerialNo == "ttyS0")
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 10;
                                    tempTopic = topic;
                                    break;
                                }

                            }
                            break;
                        //COM1
                        case "COM1":
                            foreach (OldTopic topic in OldTopicDoc.Init.DeviceList)
                            {
                                if (topic.DeviceName == itemDevName.Header.ToString() && topic.SerialNo == "ttyS1")
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 11;
                                    tempTopic = topic;
                                    break;
                                }

                            }
                            break;
                        //Ethernet
                        case "以太网":
                            foreach (OldTopic topic in OldTopicDoc.Init.DeviceList)
                            {
                                if (topic.DeviceName == itemDevName.Header.ToString() && topic.SerialNo == "Ethernet")
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 12;
                                    tempTopic = topic;
                                    break;
                                }

                            }
                            break;
                        case "Ethernet":
                            foreach (OldTopic topic in OldTopicDoc.Init.DeviceList)
                            {
                                if (topic.DeviceName == itemDevName.Header.ToString() && topic.SerialNo == "Ethernet")
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 12;
                                    tempTopic = topic;
                                    break;
                                }

                            }
                            break;
                    }

                    // Old-format topics always open CmdSetWinV200 with the topic alone, whichever
                    // grid is visible.
                    var newTopcWin = new CmdSetWinV200(tempTopic);
                    newTopcWin.ShowDialog();
                }
                #endregion

                //1000版本设备逻辑
                #region V1000
                if (GlbObj.Init.SoftVersion1 == 1000)
                {
                    // A SoftVersion1 of 1000 is not above 1000, so only this branch runs for it;
                    // it searches the monitor page's NornedorDevObjList lists, chosen by the same
                    // tree tags.
                    NornedorMTopic tempTopic = new NornedorMTopic();
                    switch ((itemDevName.Parent as TreeViewItem).Tag as string)
                    {
                        case "COM0":
                            foreach (var topic in S03DataMonit.Winself.NornedorDevObjListCom0)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 10;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;

                        case "COM1":
                            foreach (var topic in S03DataMonit.Winself.NornedorDevObjListCom1)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 11;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;

                        case "以太网":
                        case "Ethernet":
                            foreach (var topic in S03DataMonit.Winself.NornedorDevObjListNet)
                            {
                                if (itemDevName.Header.ToString() == topic.DeviceName)
                                {
                                    S03DataMonit.Winself.InterfaceSelect = 12;
                                    tempTopic = topic;
                                    break;
                                }
                            }
                            break;
                    }

                    CmdSetWinV200 newTopcWin = new CmdSetWinV200(tempTopic);
                    newTopcWin.ShowDialog();
                }

                #endregion

            }
            catch (Exception ex)
            {
                //提示未选中设备
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else
                    MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 列表的右键菜单

        /// <summary>
        /// 鼠标双击打开写指令界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above 1 makes this a double-click handler; a single click does nothing
            // here and only selects the row.
            if (e.ClickCount > 1)
            {
                try
                {
                    //读指令
                    if (datagrid.Visibility == Visibility.Visible)
                    {

                //V260
                        if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                        {
                            // The row is read through SelectedIndex; with no selection the index
                            // is -1, the lookup throws, the empty catch below discards the
                            // exception and nothing opens.
                            var topic = (datagrid.Items[datagrid.SelectedIndex] as OrderInfo).OldTopicObj;
                            // The second argument true sets this call apart from the add path,
                            // which builds the editor with the topic alone.
                            CmdSetWinV200 newTopcWin = new CmdSetWinV200(topic, true);
                            newTopcWin.ShowDialog();
                        }

                //V200及大于V1000
                        if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                        {
                            // Newer formats choose their editor in the same order as the add
                            // button, and each editor gets the row's OrderObject together with
                            // true.
                            var topic3 = (datagrid.Items[datagrid.SelectedIndex] as OrderInfo).OrderObject;
                               
                            //1002版本写指令界面
                            if (GlbObj.Init.SoftVersion1 == 1002)
                            {
                                RenleVanCmdWin newTopcWin = new RenleVanCmdWin(topic3,true);
                                newTopcWin.ShowDialog();
                            }

                            //1003版本写指令界面
                            else if (GlbObj.Init.SoftVersion1 == 1003)
                            {
                                LormeTraCmdWin newTopcWin = new LormeTraCmdWin(topic3,true);
                                newTopcWin.ShowDialog();
                            }

                            //服务类型2写指令界面
                            else if (MqttDoc.Init.ServiceType == "2")
                            {
                                EvvaDorCmdWin newTopcWin = new EvvaDorCmdWin(topic3,true);
                                newTopcWin.ShowDialog();
                            }

                            //Abox界面
                            else
                            {
                                CmdSetWinV200 newTopcWin = new CmdSetWinV200(topic3, true);
                                newTopcWin.ShowDialog();
                            }
                        }

                    }
                    //写指令
                    else
                    {
                        // Every row in the write list was built from a write order, so WOrderObj
                        // is the object to hand to the editor.
                        var topicWrite =
                            (datagridWorder.Items[datagridWorder.SelectedIndex] as OrderInfo).WOrderObj;
                        CmdSetWinV200 newTopcWin = new CmdSetWinV200(topicWrite, true);
                        newTopcWin.ShowDialog();
                    }



                }
                catch { }
            }
        }

        /// <summary>
        /// 按del键删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Delete acts on whichever grid is visible, and each selected row is removed both
                // from its document list and from the shared row list.
                if (e.Key == Key.Delete)
                {
                    //读指令
                    if (datagrid.Visibility == Visibility.Visible)
                    {

                        //删除Abox中的指令
                        //V260
                        if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                        {
                            // The source object is removed from the document first; the inner loop
                            // then finds the one row that holds the same reference and stops at
                            // the first match, which ends that enumeration before the list change
                            // could invalidate it.
                            foreach (var orderItem in datagrid.SelectedItems)
                            {
                                var topicOld = (orderItem as OrderInfo).OldTopicObj;
                                OldTopicDoc.Init.TopicList.Remove(topicOld);

                                foreach (var order in DgridOrder.Init.OrderInfoList)
                                {
                                    if (order.OldTopicObj == topicOld)
                                    {
                                        DgridOrder.Init.OrderInfoList.Remove(order);
                                        break;
                                    }
                                }
                            }

                        }

                        //V200 & 大于V1000
                        if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                        {
                            // The same two-step removal applies to MqttDoc topics, matched through
                            // OrderObject.
                            foreach (var orderItem in datagrid.SelectedItems)
                            {
                                var topic = (orderItem as OrderInfo).OrderObject;
                                MqttDoc.Init.TopicList.Remove(topic);

                                foreach (var order in DgridOrder.Init.OrderInfoList)
                                {
                                    if (order.OrderObject == topic)
                                    {
                                        DgridOrder.Init.OrderInfoList.Remove(order);
                                        break;
                                    }
                                }
                            }

                        }

                       
                        // Rebinding through null shows the shortened list; if any step throws, the
                        // empty catch discards it, and whatever was already removed stays removed.
                        datagrid.ItemsSource = null;
                        datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
                    }
                    //写指令
                    else
                    {
                        // Write orders are removed from WriteDataDoc, and their rows from the
                        // write list, matched through WOrderObj.
                        foreach (var orderItem in datagridWorder.SelectedItems)
                        {
                            var topic = (orderItem as OrderInfo).WOrderObj;
                            WriteDataDoc.Init.WOrderList.Remove(topic);

                            foreach (var order in DgridOrder.Init.WOrderList)
                            {
                                if (order.WOrderObj == topic)
                                {
                                    DgridOrder.Init.WOrderList.Remove(order);
                                    break;
                                }
                            }

                        }

                        datagridWorder.ItemsSource = null;
                        datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// 取消选中行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse-down on the page clears the selection of each grid that does not itself hold
            // focus; setting SelectedValue to null drops the selected row.
            if (datagrid.IsFocused == false)
            {
                if (datagrid.SelectedItem != null)
                {
                    datagrid.SelectedValue = null;
                }
            }
            if (datagridWorder.IsFocused == false)
            {
                if (datagridWorder.SelectedItem != null)
                {
                    datagridWorder.SelectedValue = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// 指令点表 <--> 写指令 切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ShowStatue of true shows read orders and false shows write orders; because the
            // add, double-click and Delete handlers test datagrid.Visibility, this toggle decides
            // which list they act on.
            if (SwbtnTopic.ShowStatue)
            {
                datagrid.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Hidden;
            }
            else
            {
                datagrid.Visibility = Visibility.Hidden;
                datagridWorder.Visibility = Visibility.Visible;
            }
        }
    }
}
