/*
 * Shows the selected device's read (monitor) commands and its write commands in two grids, with
 * SwbtnTopic choosing which grid is visible. The page also opens the dialogs that add, batch-add
 * or edit those commands. RefrushDevOrder rebuilds both row lists in DgridOrder.Init from
 * SelectComDev's MonitorTopicGroup and WriteTopicGroup. The dialogs change the device itself, and
 * each handler then calls MonitPageObj.RefrushSelectDeviceTopic so the owning page can redraw.
 * Pressing Delete removes the selected rows from both the device and the row list. Which buttons
 * and editors are offered depends on AboxInfo21.Init.UserMqtt.ServiceType and VersionInfo.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S02DeviceTopic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// S20DevTopicList.xaml 的交互逻辑
    /// </summary>
    public partial class S20DevTopicList : Page
    {
        /// <summary>
        /// Owning page; it is told to refresh after each dialog closes so that changes made in the
        /// dialog show up.
        /// </summary>
        IS02DataMonit MonitPageObj;
        /// <summary>
        /// Points at the most recently constructed instance, so only the latest page is reachable
        /// through it.
        /// </summary>
        public static S20DevTopicList WinSelf;
        /// <summary>
        /// Device whose topic groups this page shows and edits; each row keeps the topic object it
        /// came from, so edits and deletes can find that object in the device again.
        /// </summary>
        public ComDevice SelectComDev;
        public S20DevTopicList(ComDevice device, IS02DataMonit monitpage)
        {
            InitializeComponent();
            WinSelf = this;
            LanguangeHint();
            SelectComDev = device;
            MonitPageObj = monitpage;
            // For service types "1" and "10", batch adding is hidden, and from VersionInfo 15
            // adding single commands is hidden too.
            if (AboxInfo21.Init.UserMqtt.ServiceType == "1" || AboxInfo21.Init.UserMqtt.ServiceType == "10")
            {
                BtnCreatBatch.Visibility = Visibility.Hidden;
                if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_3_0)
                {
                    BtnCreatOrder.Visibility = Visibility.Hidden;
                }
            }
        }
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese == false)
            {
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
        }

        /// <summary>
        /// Clears and refills both shared DgridOrder lists from SelectComDev, so no rows from a
        /// previously shown device remain; ifsname is used only in the header text.
        /// </summary>
        public void RefrushDevOrder(string ifsname)
        {
            // Unlike the constructor, this shows the batch button for type "0" and hides it for
            // every other type.
            if (AboxInfo21.Init.UserMqtt.ServiceType == "0")
                BtnCreatBatch.Visibility = Visibility.Visible;
            else
                BtnCreatBatch.Visibility = Visibility.Hidden;
            hlbComNo.Content = MLanguage.Switch("通信口: ", "ComPort: ") + ifsname + " (" + SelectComDev.DeviceName + ")";
            DgridOrder.Init.OrderInfoList.Clear();
            foreach (ComTopic Tobj in SelectComDev.MonitorTopicGroup)
            {
                OrderInfo jobOrder;
                jobOrder = new OrderInfo();
                jobOrder.OderName = Tobj.CmdName;
                jobOrder.DevName = SelectComDev.DeviceName;
                jobOrder.ConnectFlag = "SD" + SelectComDev.LinkFlag;
                // Drops the first two characters of the protocol file name; a name shorter than
                // two characters throws here.
                jobOrder.ComProtocol = SelectComDev.ProtocolFileName.Substring(2);
                jobOrder.ObjNum = Tobj.MqttNum + " (" + Tobj.MqttType + ")";
                // Shows the box address range as object plus start and object plus end; for
                // example, ABoxObj "D", ABoxOffset 100 and ABoxEndAdder 109 give "D100-D109".
                jobOrder.ObjForAbox = Tobj.ABoxObj + Tobj.ABoxOffset + "-" + Tobj.ABoxObj + Tobj.ABoxEndAdder.ToString();
                jobOrder.ReMark = Tobj.Note;
                jobOrder.MTopicObj21 = Tobj;
                // Addresses that contain "DB" are shown as stored. Others are built from name and
                // offset, and a six-character name containing X or Y is cut to its first
                // character, so "Xabcde" with offset "10" shows "X10".
                if (Tobj.ShowObj.Contains("DB"))
                    jobOrder.ObjAddre = Tobj.ShowObj;
                else
                {
                    string tpObjName = Tobj.ShowObjName;
                    if ((tpObjName.Contains("X") || tpObjName.Contains("Y")) && tpObjName.Length == 6)
                        tpObjName = tpObjName.Substring(0, 1);
                    jobOrder.ObjAddre = tpObjName + Tobj.ShowOffsetNum;
                }
                DgridOrder.Init.OrderInfoList.Add(jobOrder);
            }
            // The same list object is assigned again, so the source is cleared first to make the
            // grid read it anew.
            datagrid.ItemsSource = null;
            datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;

            DgridOrder.Init.WOrderList.Clear();
            foreach (WriteTopic Wobj in SelectComDev.WriteTopicGroup)
            {
                OrderInfo jobOrder;
                jobOrder = new OrderInfo();
                jobOrder.OderName = Wobj.OrderName;
                jobOrder.DevName = SelectComDev.DeviceName;
                jobOrder.ConnectFlag = "SD" + SelectComDev.LinkFlag;
                jobOrder.ComProtocol = SelectComDev.ProtocolFileName.Substring(2);
                jobOrder.ObjNum = Wobj.ObjNum + "(" + Wobj.DataFormat + ")";
                jobOrder.ObjForAbox = Wobj.ABoxObj + Wobj.ABoxOffset + "-" + Wobj.ABoxObj + Wobj.ABoxEndAdder.ToString();
                jobOrder.WTopicObj21 = Wobj;
                // A write offset that contains dashes is shown on its own with the dashes removed
                // and without the object name.
                if (Wobj.ShowOffset.Contains("-"))
                {
                    jobOrder.ObjAddre = Wobj.ShowOffset.Replace("-", "");
                }
                else
                {
                    jobOrder.ObjAddre = Wobj.ShowObjName + Wobj.ShowOffset;
                }
                DgridOrder.Init.WOrderList.Add(jobOrder);

            }
            datagridWorder.ItemsSource = null;
            datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;

        }
        private void BtnCreatBatch_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // Counts the monitor topics of all devices, not only this one, because the limit
                // applies to the box's total.
                List<ComTopic> ComTopicList = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                // Batch adding applies only to the read grid; while the write grid is visible, the
                // click does nothing.
                if (datagrid.Visibility == Visibility.Visible)
                {
                    if (ComTopicList.Count > LoadParam.Init.TopcMaxNum)
                        throw new Exception(MLanguage.Switch("Abox指令总数不能超过" + LoadParam.Init.TopcMaxNum.ToString() + "！",
                            "The total number of Abox instructions cannot exceed " + LoadParam.Init.TopcMaxNum.ToString()));
                    // Passes the free capacity to the dialog; a limit of 500 with 480 topics in
                    // use leaves 20, and a total exactly at the limit opens the dialog with 0.
                    int remanderNum = LoadParam.Init.TopcMaxNum - ComTopicList.Count;
                    CommandBatchAdd21 CmdPage = new CommandBatchAdd21(SelectComDev, remanderNum);
                    CmdPage.ShowDialog();
                    MonitPageObj.RefrushSelectDeviceTopic();
                }
            }
            catch (Exception ex)
            {
                // A null reference, or a message containing this text, is shown as a prompt to
                // select a device first; any other message is shown as it is.
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else
                    MsgHint.Show(ex.Message);
            }
        }
        private void BtnCreatOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<ComTopic> ComTopicList = AboxInfo21.Init.TopicParam.GetTotalMonitorTopic();
                if (datagrid.Visibility == Visibility.Visible)
                {
                    // Rejects once the total reaches the limit.
                    if (ComTopicList.Count >= LoadParam.Init.TopcMaxNum)
                        throw new Exception(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));

                    // Service type "1" adds a read command through AliCommand; every other type
                    // uses CommandSet21.
                    if (AboxInfo21.Init.UserMqtt.ServiceType == "1")
                    {
                        AliCommand AliTopic = new AliCommand(SelectComDev);
                        AliTopic.ShowDialog();
                    }
                    else
                    {
                        CommandSet21 CmdPage = new CommandSet21(SelectComDev);
                        CmdPage.ShowDialog();
                    }


                }
                else
                {
                    // While the write grid is visible, the write command dialog opens whatever the
                    // service type.
                    WriteOrder WriteCmdPage = new WriteOrder(SelectComDev);
                    WriteCmdPage.ShowDialog();
                }

                // Runs after the modal dialog closes, whether or not anything was saved in it.
                MonitPageObj.RefrushSelectDeviceTopic();
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else
                    MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// A double-click opens the editor for the selected row of whichever grid is visible.
        /// </summary>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                try
                {

                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        // SelectedIndex is -1 when no row is selected; the exception that follows
                        // is swallowed below, so no editor opens.
                        ComTopic objTopic = ((OrderInfo)datagrid.Items[datagrid.SelectedIndex]).MTopicObj21;
                        // For service types "1" and "10", only VersionInfo 14 or lower opens
                        // AliCommand; at 15 or higher no editor opens, though the refresh below
                        // still runs.
                        if (AboxInfo21.Init.UserMqtt.ServiceType == "1" || AboxInfo21.Init.UserMqtt.ServiceType == "10")
                        {
                            if (AboxInfo21.Init.VersionInfo <= ABoxVersion.MQTT2_2_0)
                            {
                                AliCommand AliTopic = new AliCommand(SelectComDev, objTopic);
                                AliTopic.ShowDialog();
                            }
                        }
                        else
                        {
                            CommandSet21 CmdPage = new CommandSet21(SelectComDev, objTopic);
                            CmdPage.ShowDialog();
                        }


                    }
                    else
                    {
                        WriteTopic objTopic = ((OrderInfo)datagridWorder.Items[datagridWorder.SelectedIndex]).WTopicObj21;
                        WriteOrder WriteCmdPage = new WriteOrder(SelectComDev, objTopic);
                        WriteCmdPage.ShowDialog();
                    }

                    MonitPageObj.RefrushSelectDeviceTopic();
                }
                catch
                {

                }
            }
        }
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Delete removes every selected row of the visible grid from the device's topic
                // group and from the shared row list.
                if (e.Key == Key.Delete)
                {
                    if (datagrid.Visibility == Visibility.Visible)
                    {

                        // Walks the selection from the end and removes each topic from the device
                        // group first, so the device's configuration loses the topic and not only
                        // the view.
                        for (int i = datagrid.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            OrderInfo orderinfoT = datagrid.SelectedItems[i] as OrderInfo;
                            ComTopic TopicObjT = orderinfoT.MTopicObj21;
                            SelectComDev.MonitorTopicGroup.Remove(TopicObjT);
                            DgridOrder.Init.OrderInfoList.Remove(orderinfoT);
                        }
                        // Clearing the source before assigning the same list again makes the grid
                        // redraw without the removed rows; the owning page is not refreshed here.
                        datagrid.ItemsSource = null;
                        datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;

                    }
                    else
                    {
                        for (int i = datagridWorder.SelectedItems.Count - 1; i >= 0; i--)
                        {
                            OrderInfo torderinfoT = datagridWorder.SelectedItems[i] as OrderInfo;
                            WriteTopic WriteObj = torderinfoT.WTopicObj21;
                            SelectComDev.WriteTopicGroup.Remove(WriteObj);
                            DgridOrder.Init.WOrderList.Remove(torderinfoT);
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
        /// A click on the page background clears the selection of any grid that does not hold
        /// keyboard focus.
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
        /// ShowStatue true shows the read grid and false the write grid; the batch button is hidden
        /// first and shown again only for service type "0" on the read side.
        /// </summary>
        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BtnCreatBatch.Visibility = Visibility.Hidden;
            if (SwbtnTopic.ShowStatue)
            {
                if (AboxInfo21.Init.UserMqtt.ServiceType == "0")
                    BtnCreatBatch.Visibility = Visibility.Visible;
                // On the read side, service types "1" and "10" from VersionInfo 15 hide the add
                // button again.
                if ((AboxInfo21.Init.UserMqtt.ServiceType == "1" || AboxInfo21.Init.UserMqtt.ServiceType == "10") && AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_3_0)
                {
                    BtnCreatOrder.Visibility = Visibility.Hidden;
                }
                datagrid.Visibility = Visibility.Visible;
                datagridWorder.Visibility = Visibility.Hidden;
            }
            else
            {
                // On the write side the add button is always shown, because write commands are
                // added through WriteOrder for every service type.
                BtnCreatOrder.Visibility = Visibility.Visible;
                datagrid.Visibility = Visibility.Hidden;
                datagridWorder.Visibility = Visibility.Visible;
            }
        }
    }
}
