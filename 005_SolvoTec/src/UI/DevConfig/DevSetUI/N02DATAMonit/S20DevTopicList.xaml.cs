/*
 * Shows and edits the polling and write commands stored on one ComDevice, as two read-only grids
 * on a single page where only one grid is visible at a time. RefrushDevOrder rebuilds both grids
 * from the device's MonitorTopicGroup and WriteTopicGroup through the shared lists in
 * DgridOrder.Init. The add and double-click handlers open a dialog that edits the device's groups,
 * then call RefrushDevOrder again. The Delete key removes rows from both the device and the shared
 * lists. Which grid is visible, set by the SwbtnTopic switch, decides which list every handler
 * works on, and the current ServiceType decides which buttons show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SolvoTec.Business.ConfigDoc;
using BasePublicLib.Data;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S20DevTopicList.xaml 的交互逻辑
    /// </summary>
    public partial class S20DevTopicList : Page
    {
        /// <summary>
        /// Parent monitoring page; after a batch add, this page asks it to refresh its own topic
        /// grid rather than calling RefrushDevOrder.
        /// </summary>
        IS02DataMonit MonitPageObj;
        /// <summary>
        /// Static handle to the most recently constructed instance; each new page overwrites it in
        /// the constructor.
        /// </summary>
        public static S20DevTopicList WinSelf;
        /// <summary>
        /// The device whose MonitorTopicGroup and WriteTopicGroup are shown here; add, edit and
        /// delete change these groups in place.
        /// </summary>
        public ComDevice SelectComDev;
        /// <summary>
        /// InitializeComponent must run first, because LanguangeHint writes to the controls it
        /// creates. When ServiceType is "1" or "10", the add buttons, the list switch and the
        /// delete hint are all hidden.
        /// </summary>
        public S20DevTopicList(ComDevice device, IS02DataMonit monitpage)
        {
            InitializeComponent();
            WinSelf = this;
            LanguangeHint();
            SelectComDev = device;
            MonitPageObj = monitpage;
            if (AboxInfo.Init.UserMqtt.ServiceType == "1" || AboxInfo.Init.UserMqtt.ServiceType == "10")
            {
                BtnCreatBatch.Visibility = Visibility.Hidden;
                BtnCreatOrder.Visibility = Visibility.Hidden;
                SwbtnTopic.Visibility = Visibility.Hidden;
                lbDelete.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The XAML carries Chinese captions; for any other language this replaces them with
        /// English. It also blanks the port header until RefrushDevOrder fills it.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese == true)
            {
                return;
            }
            hlbComNo.Content = " ";
            lbDelete.Content = "Use the Delete key to Delete the selected item";
            BtnCreatBatch.Content = "Batch Order";
            BtnCreatOrder.Content = "Add Order";
            OderName.Header = "Order Name";
            DevName.Header = "Device Name";
            ObjNote.Header = "Order Note";
            ObjAddre.Header = "Object Addre";
            ObjNum.Header = "Date Num";
            ObjForAbox.Header = "Box's Object Addre";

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
        /// Rebuilds both grids from SelectComDev. ifsname goes into the header as "ComPort:
        /// &lt;ifsname&gt; (&lt;device name&gt;)", and the add and edit handlers later parse it
        /// back out of that text. The batch button shows only when ServiceType is "0" and the
        /// switch is on the polling list, matching the rule in SwbtnTopic_MouseLeftButtonDown.
        /// </summary>
        public void RefrushDevOrder(string ifsname)
        {
            if (AboxInfo.Init.UserMqtt.ServiceType == "0")
                BtnCreatBatch.Visibility = Visibility.Visible;
            else BtnCreatBatch.Visibility = Visibility.Hidden;
            if (SwbtnTopic.ShowStatue == false)
            {
                BtnCreatBatch.Visibility = Visibility.Hidden;
            }
            hlbComNo.Content = MLanguage.Switch("通信口: ", "ComPort: ") + ifsname + " ("+ SelectComDev.DeviceName + ")";
            // The shared list is cleared and refilled on every call, so rows always mirror the
            // device group; nothing survives from an earlier device.
            DgridOrder.Init.OrderInfoList.Clear();
            SolvoTec.Business.ConfigDoc.OrderInfo oi;
            foreach (ComTopic ct in SelectComDev.MonitorTopicGroup)
            {
                oi = new SolvoTec.Business.ConfigDoc.OrderInfo();
                oi.OderName = ct.CmdName;
                oi.DevName = SelectComDev.DeviceName;
                oi.ConnectFlag = "SD" + SelectComDev.LinkFlag;
                // Drops the first two characters of the protocol file name; a name shorter than
                // two characters makes Substring throw.
                oi.ComProtocol = SelectComDev.ProtocolFileName.Substring(2);
                oi.ObjNum = ct.MqttNum+" (" + ct.MqttType + ")";
                // Builds a range from the box object plus the start offset and the end address;
                // for example, ABoxObj "D", ABoxOffset 10 and ABoxEndAdder 19 give "D10-D19".
                oi.ObjForAbox = ct.ABoxObj + ct.ABoxOffset + "-" + ct.ABoxObj + ct.ABoxEndAdder.ToString();
                oi.ReMark = ct.Note;
                // Keeps the source topic on the row so that edit and delete can reach the ComTopic
                // behind the selected line.
                oi.MTopicObj21 = ct;

                // Objects containing "DB" are written as "name-index" in ShowObj; for example,
                // "DB1-20" becomes "DB1[20]". Any other number of dash-separated parts is shown
                // unchanged.
                if (ct.ShowObj.Contains("DB"))
                {
                    string[] plcobjs = ct.ShowObj.Split('-');
                    if (plcobjs.Length == 2)
                        oi.ObjAddre = plcobjs[0] + "[" + plcobjs[1] + "]";
                    else
                    {
                        oi.ObjAddre = ct.ShowObj;
                    }
                }
                else
                {
                    // Six-character names containing X or Y are cut to their first character, and
                    // seven-character names containing ID or QD to their first two. For example, a
                    // six-character name starting with "X" displays as "X[<offset>]".
                    string objname = ct.ShowObjName;
                    if ((objname.Contains("X") || objname.Contains("Y")) && objname.Length == 6)
                        objname = objname.Substring(0, 1);
                    if ((objname.Contains("ID") || objname.Contains("QD")) && objname.Length == 7)
                        objname = objname.Substring(0, 2);
                    oi.ObjAddre = objname + "[" + ct.ShowOffsetNum + "]";
                }

                DgridOrder.Init.OrderInfoList.Add(oi);
            }
            // Setting ItemsSource to null first forces the grid to re-read the list; assigning the
            // same list instance again would not refresh the rows.
            datagrid.ItemsSource = null;
            datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;




            DgridOrder.Init.WOrderList.Clear();
            foreach (SolvoTec.Business.ConfigDoc.WriteTopic ct in SelectComDev.WriteTopicGroup)
            {
                oi = new SolvoTec.Business.ConfigDoc.OrderInfo();
                oi.OderName = ct.OrderName;
                oi.DevName = SelectComDev.DeviceName;
                oi.ConnectFlag = "SD" + SelectComDev.LinkFlag;
                oi.ComProtocol = SelectComDev.ProtocolFileName.Substring(2);
                // The write list shows the data type as a label built from the DataType code, for
                // example ObjNum 4 with DataType "2" gives "4(short)".
                oi.ObjNum = ct.ObjNum + "(" + GetObjNumStr(ct.DataType) + ")";
                oi.ObjForAbox = ct.ABoxObj + ct.ABoxOffset + "-" + ct.ABoxObj + ct.ABoxEndAdder.ToString();
                oi.WTopicObj21 = ct;

                // A dashed ShowOffset such as "DB2-8" becomes "DB2[8]". With more than one dash,
                // the dashes are simply removed.
                if (ct.ShowOffset.Contains("-"))
                {
                    string[] plcobjs = ct.ShowOffset.Split('-');
                    if (plcobjs.Length == 2)
                        oi.ObjAddre = plcobjs[0] + "[" + plcobjs[1] + "]";
                    else
                    {
                        oi.ObjAddre = ct.ShowOffset.Replace("-", "");
                    }
                }
                else
                {
                    oi.ObjAddre = ct.ShowObjName + "[" + ct.ShowOffset + "]";
                }
                DgridOrder.Init.WOrderList.Add(oi);
            }

            datagridWorder.ItemsSource = null;
            datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;


        }
        /// <summary>
        /// Maps the write topic's DataType code to a readable type label. Any code outside "0" to
        /// "8" gets the Chinese word for "unknown".
        /// </summary>
        private string GetObjNumStr(string DataType)
        {
            switch (DataType)
            {
                case "0": return "bit";
                case "1": return "byte";
                case "2": return "short";
                case "3": return "ushort";
                case "4": return "long";
                case "5": return "ulong";
                case "6": return "longlong";
                case "7": return "float";
                case "8": return "double";
                default: return "未知";
            }
        }


        /// <summary>
        /// Works only while the polling grid is visible, so clicking it on the write list does
        /// nothing. The remaining capacity is the global limit minus all monitor topics across
        /// devices. For example, with a limit of 100 and 95 in use, the batch dialog may add 5. At
        /// exactly 100 the check still passes and MaxCount is 0.
        /// </summary>
        private void BtnCreatBatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ComTopic> ActiveTotalTopicList = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                //如果当前显示的是Abox主唱指令
                if (datagrid.Visibility == Visibility.Visible)
                {
                    if (ActiveTotalTopicList.Count > ParamLoad.Init.TopcMaxNum) throw new Exception(MLanguage.Switch("Abox指令总数不能超过"+ParamLoad.Init.TopcMaxNum + "！", "The total number of Abox instructions cannot exceed " + ParamLoad.Init.TopcMaxNum));
                    int MaxCount = ParamLoad.Init.TopcMaxNum - ActiveTotalTopicList.Count;
                    S02DeviceTopic.CommandBatchAdd cs = new S02DeviceTopic.CommandBatchAdd(SelectComDev, MaxCount);
                    cs.ShowDialog();
                    MonitPageObj.RefrushDevTopicDatagrid();
                }
            }
            catch (Exception ex)
            {
                // A null-reference error, recognised by its type or its localized message text, is
                // reported as "no device selected"; every other error shows its own message.
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else MsgHint.Show(ex.Message);
            }
        }
   
        /// <summary>
        /// Opens CommandSet for the polling list or WriteOrder for the write list, depending on
        /// which grid is visible. Only the polling path checks the global topic limit. Afterwards
        /// it rebuilds the grids and selects the last row, where a new command normally lands.
        /// </summary>
        private void BtnCreatOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ComTopic> ActiveTotalTopicList = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (datagrid.Visibility == Visibility.Visible)
                {
                    if (ActiveTotalTopicList.Count >= ParamLoad.Init.TopcMaxNum) throw new Exception(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));                    
                    CommandSet cs = new CommandSet(SelectComDev);
                    cs.ShowDialog();
                }
                else
                {
                    WriteOrder cs = new WriteOrder(SelectComDev);
                    cs.ShowDialog();

                }
                // Recovers the port name from the header text: "ComPort: COM1 (Pump)" loses its
                // spaces to become "ComPort:COM1(Pump)". The part before "(" is "ComPort:COM1",
                // and cutting the 8-character prefix leaves "COM1". The prefix must match the
                // language used in RefrushDevOrder.
                string cl= MLanguage.Switch("通信口:", "ComPort:");
                string ifnames1 = (string)hlbComNo.Content; 
                string[] ifnams = ifnames1.Replace(" ", "").Split('(');
                string ifsname = "";
                if (ifnams.Length > 0)
                {
                    ifsname = ifnams[0].Substring(cl.Length); 
                   
                }

                RefrushDevOrder(ifsname);
                if (datagrid.Visibility == Visibility.Visible)
                {
                    try
                    {
                        int datagridIndex = datagrid.Items.Count - 1;
                        if (datagridIndex >= 0)
                        {

                            // Deferred to Loaded priority so the selection and scrolling happen
                            // after the grid has generated rows for its new ItemsSource; doing it
                            // straight away could target rows that don't exist yet.
                            datagrid.Dispatcher.BeginInvoke(
                                       System.Windows.Threading.DispatcherPriority.Loaded,
                                       new Action(() =>
                                       {
                                           datagrid.SelectedIndex = datagridIndex;
                                           datagrid.ScrollIntoView(datagrid.SelectedItem);
                                       }));

                        }
                    }
                    catch { }
                }
                else
                {
                    try
                    {
                        int datagridIndex = datagridWorder.Items.Count - 1;
                        if (datagridIndex >= 0)
                        {

                            datagridWorder.Dispatcher.BeginInvoke(
                                       System.Windows.Threading.DispatcherPriority.Loaded,
                                       new Action(() =>
                                       {
                                           datagridWorder.SelectedIndex = datagridIndex;
                                           datagridWorder.ScrollIntoView(datagridWorder.SelectedItem);
                                       }));

                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else MsgHint.Show(ex.Message);            
            }

        }

        /// <summary>
        /// Handles a row double-click (ClickCount above 1) by opening the matching edit dialog. It
        /// saves the scroll offset and selected index first, and restores both after the refresh so
        /// that the view doesn't jump to the top.
        /// </summary>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                try
                {
                    double verticalValue =0;
                    ScrollViewer verticalScrollViewer = null;
                    //获取滚动条的位置
                    int datagridIndex = 0;
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        DependencyObject dependencyObject = datagrid;
                        // Follows the first visual child downward until it reaches a ScrollViewer,
                        // and reads its offset before the dialog changes anything.
                        for (; dependencyObject != null && !(dependencyObject is ScrollViewer);
                            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 0)) ;
                        verticalScrollViewer = dependencyObject as ScrollViewer;
                        if (verticalScrollViewer != null)
                        {
                            verticalValue = verticalScrollViewer.VerticalOffset;
                        }
                        datagridIndex = datagrid.SelectedIndex;


                        // The row's stored topic is what the dialog edits. When ServiceType is
                        // "10", polling commands are read-only: the handler returns before opening
                        // a dialog and skips the refresh. A SelectedIndex of -1 throws here, and
                        // the outer catch swallows it.
                        ComTopic ComTopic = (datagrid.Items[datagrid.SelectedIndex] as SolvoTec.Business.ConfigDoc.OrderInfo).MTopicObj21;
                        if(AboxInfo.Init.UserMqtt.ServiceType== "10")
                        {
                            return;
                        }
                        CommandSet cs = new CommandSet(SelectComDev, ComTopic);
                        cs.ShowDialog();
                    }
                    else
                    {
                        DependencyObject dependencyObject = datagridWorder;
                        for (; dependencyObject != null && !(dependencyObject is ScrollViewer);
                            dependencyObject = VisualTreeHelper.GetChild(dependencyObject, 0)) ;
                        verticalScrollViewer = dependencyObject as ScrollViewer;
                        if (verticalScrollViewer != null)
                        {
                            verticalValue = verticalScrollViewer.VerticalOffset;
                        }
                        datagridIndex = datagridWorder.SelectedIndex;

                        SolvoTec.Business.ConfigDoc.WriteTopic WTopic = (datagridWorder.Items[datagridWorder.SelectedIndex] as SolvoTec.Business.ConfigDoc.OrderInfo).WTopicObj21;
                        WriteOrder ws = new WriteOrder(SelectComDev, WTopic);
                        ws.ShowDialog();
                    }
                    string cl = MLanguage.Switch("通信口:", "ComPort:"); 
                    string ifnames1 = (string)hlbComNo.Content;
                    string[] ifnams = ifnames1.Replace(" ", "").Split('(');
                    string ifsname = "";
                    if (ifnams.Length > 0)
                    {
                        ifsname = ifnams[0].Substring(cl.Length);

                    }
                    RefrushDevOrder(ifsname);
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        ScrollViewer list = null;
                        Type type = datagrid.GetType();
                        try
                        {
                            // Reads the DataGrid's non-public InternalScrollHost property by
                            // reflection to get its scroll host and put back the saved offset. If
                            // that fails, the empty catch leaves the default scroll position.
                            list = type.InvokeMember("InternalScrollHost",
                                                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                                                            null, datagrid, null) as ScrollViewer;
                            list.ScrollToVerticalOffset(verticalValue);
                            // The selection is restored at Loaded priority, after the rebuilt rows
                            // exist.
                            if (datagridIndex >= 0)
                                datagrid.Dispatcher.BeginInvoke(
                                                System.Windows.Threading.DispatcherPriority.Loaded,
                                                 new Action(() =>
                                                 {
                                                     datagrid.SelectedIndex = datagridIndex;
                                                 }));

                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        ScrollViewer list = null;
                        Type type = datagridWorder.GetType();
                        try
                        {
                            list = type.InvokeMember("InternalScrollHost",
                                                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                                                            null, datagridWorder, null) as ScrollViewer;
                            list.ScrollToVerticalOffset(verticalValue);
                            if (datagridIndex >= 0)
                                datagridWorder.Dispatcher.BeginInvoke(
                                                System.Windows.Threading.DispatcherPriority.Loaded,
                                                 new Action(() =>
                                                 {
                                                     datagridWorder.SelectedIndex = datagridIndex;
                                                 }));

                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
  
            }
        }
        //DataGrid的选中行删除
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Removes every selected row of the visible grid, both from the device's group,
                // which changes the configuration, and from the shared display list. The grid is
                // then rebound so it drops the deleted rows. It runs from the last selected item
                // to the first, and any error during removal is swallowed.
                if (e.Key == Key.Delete)
                {                   
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        for (int Index = datagrid.SelectedItems.Count - 1; Index >= 0; Index--)
                        {
                            SolvoTec.Business.ConfigDoc.OrderInfo oi = datagrid.SelectedItems[Index] as SolvoTec.Business.ConfigDoc.OrderInfo;
                            ComTopic ct = oi.MTopicObj21;
                            SelectComDev.MonitorTopicGroup.Remove(ct);
                            DgridOrder.Init.OrderInfoList.Remove(oi);

                        }
                        datagrid.ItemsSource = null;
                        datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
                    }
                    else
                    {
                        for (int Index = datagridWorder.SelectedItems.Count - 1; Index >= 0; Index--)
                        {
                            SolvoTec.Business.ConfigDoc.OrderInfo oi = datagridWorder.SelectedItems[Index] as SolvoTec.Business.ConfigDoc.OrderInfo;
                            SolvoTec.Business.ConfigDoc.WriteTopic ct = oi.WTopicObj21;
                            SelectComDev.WriteTopicGroup.Remove(ct);
                            DgridOrder.Init.WOrderList.Remove(oi);
                        }

                        datagridWorder.ItemsSource = null;
                        datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Clicking the page background clears the selection in any grid that doesn't have focus.
        /// The root Grid's Transparent background is what lets it receive these clicks.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches between the two grids. ShowStatue true means the polling list, false the write
        /// list. The batch button is hidden first, then shown again only for the polling list with
        /// ServiceType "0". With ServiceType "10" the add button is hidden for the polling list but
        /// shown again for the write list.
        /// </summary>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BtnCreatBatch.Visibility = Visibility.Hidden;
            if (SwbtnTopic.ShowStatue == true)
            {
                if (AboxInfo.Init.UserMqtt.ServiceType == "0")
                    BtnCreatBatch.Visibility = Visibility.Visible;
                if (AboxInfo.Init.UserMqtt.ServiceType == "10")
                {
                    BtnCreatOrder.Visibility = Visibility.Hidden;
                }
                datagrid.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Hidden;
            }
            else
            {
                BtnCreatOrder.Visibility = Visibility.Visible;
                datagrid.Visibility = Visibility.Hidden;
                datagridWorder.Visibility = Visibility.Visible;
            }
        }
    }
}
