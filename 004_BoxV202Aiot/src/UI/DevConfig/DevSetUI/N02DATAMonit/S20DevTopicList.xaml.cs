/*
 * Shows the selected ComDevice's monitor topics and write topics in two overlaid grids, switched
 * by SwbtnTopic, and lets the user add, batch-add, edit with a double click and delete them.
 * RefrushDevOrder rebuilds the shared DgridOrder.Init lists from SelectComDev each time it is
 * called. The add and edit dialogs work on the device, and afterwards
 * MonitPageObj.RefrushDevTopicDatagrid is asked to refresh; the Delete key instead removes items
 * from both the device and the grid lists directly. Which controls appear depends on
 * AboxInfo.Init.UserMqtt.ServiceType, which is checked at construction, on refresh and on each
 * toggle.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Resource.ControlSelf;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S02DeviceTopic;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S20DevTopicList.xaml 的交互逻辑
    /// </summary>
    public partial class S20DevTopicList : Page
    {
        IS02DataMonit MonitPageObj;         //获得指令编辑的上层组件，用于后续的刷新
        /// <summary>
        /// Each constructor call overwrites this, so it always points at the page created most
        /// recently.
        /// </summary>
        public static S20DevTopicList WinSelf;  //自身引用
        public ComDevice SelectComDev;          //被选中的通信设备

        public S20DevTopicList(ComDevice device, IS02DataMonit monitpage)
        {
            InitializeComponent();
            S20DevTopicList.WinSelf = this;
            LanguangeHint();

            SelectComDev = device;
            MonitPageObj = monitpage;
            //只有配置的时候才有
            if (AboxInfo.Init.UserMqtt.ServiceType == "1" || AboxInfo.Init.UserMqtt.ServiceType == "10" || AboxInfo.Init.UserMqtt.ServiceType == "11")
            {
                // With ServiceType 1, 10 or 11, the add buttons, the grid toggle and the delete
                // hint are hidden from the start, and the monitor grid stays the visible one
                // because datagridWorder begins hidden.
                BtnCreatBatch.Visibility = Visibility.Hidden;
                BtnCreatOrder.Visibility = Visibility.Hidden;
                SwbtnTopic.Visibility = Visibility.Hidden;
                lbDelete.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese labels come from the XAML, so only the non-Chinese case overwrites them;
            // hlbComNo is blanked here because RefrushDevOrder writes its real text.
            if (MLanguage.IsChinese) return;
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
        /// 刷新表格
        /// </summary>
        public void RefrushDevOrder(string ifsname)
        {
            // Batch add is offered only when ServiceType is "0" and the monitor grid is shown; any
            // other case hides it again on each refresh.
            if (AboxInfo.Init.UserMqtt.ServiceType == "0" && datagrid.Visibility == Visibility.Visible) BtnCreatBatch.Visibility = Visibility.Visible;
            else BtnCreatBatch.Visibility = Visibility.Hidden;
            // e.g. an ifsname of "COM1" and a device named "Dev1" give "ComPort: COM1 (Dev1)" in
            // English.
            hlbComNo.Content = MLanguage.Switch("通信口: ","ComPort: ") + ifsname +" (" +SelectComDev.DeviceName +")";
            // The shared list is cleared and rebuilt from MonitorTopicGroup, so after a refresh
            // the rows match the device, and any OrderInfo objects from before are replaced.
            DgridOrder.Init.OrderInfoList.Clear();
            foreach (ComTopic comTopic in SelectComDev.MonitorTopicGroup)
            {
                string Flag = "";
                // For ServiceType "11", the type label comes from ConvertPeltaroTypeToTianYI, and a
                // topic whose TianYiPropertyIdentifier is neither empty nor "--" is skipped if an
                // earlier row has the same identifier; e.g. topics with identifiers A, A and "--"
                // give two rows.
                if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                {
                    Flag = ConvertPeltaroTypeToTianYI(comTopic.MqttType);
                    if (comTopic.TianYiPropertyIdentifier != "--" && comTopic.TianYiPropertyIdentifier != "")
                    {
                        bool isadd = false;
                        foreach (OrderInfo order in DgridOrder.Init.OrderInfoList)
                        {
                            if (order.MTopicObj21.TianYiPropertyIdentifier == comTopic.TianYiPropertyIdentifier)
                            {
                                isadd = true;
                                break;
                            }
                        }

                        if (isadd)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    Flag = comTopic.MqttType;
                }
                // ObjNum shows the count with its type, e.g. MqttNum 2 and Flag "float" give "2
                // (float)", and ObjForAbox joins start and end, e.g. ABoxObj "D", ABoxOffset 100
                // and ABoxEndAdder 101 give "D100-D101". Substring(2) drops the first two
                // characters of ProtocolFileName and throws if the name is shorter than that.
                OrderInfo info = new OrderInfo()
                {
                    OderName = comTopic.CmdName,
                    DevName = SelectComDev.DeviceName,
                    ConnectFlag = "SD" + SelectComDev.LinkFlag,
                    ComProtocol = SelectComDev.ProtocolFileName.Substring(2),
                    ObjNum = comTopic.MqttNum + " (" + Flag + ")",
                    ObjForAbox = comTopic.ABoxObj + comTopic.ABoxOffset+ "-" + comTopic.ABoxObj + comTopic.ABoxEndAdder.ToString(),
                    ReMark = comTopic.Note,
                    MTopicObj21 = comTopic,
                };
                // An address containing "DB" is shown as it stands; every other address is rebuilt
                // from ShowObjName followed by ShowOffsetNum.
                if (comTopic.ShowObj.Contains("DB")) info.ObjAddre = comTopic.ShowObj; //JALRINIX-TP70专用
                else
                {
                    string ObjNO = comTopic.ShowObjName;
                    // A six-character name containing X or Y keeps only its first character, and a
                    // seven-character name containing ID or QD keeps its first two, before the
                    // offset is appended.
                    if ((ObjNO.Contains("X") || ObjNO.Contains("Y")) && ObjNO.Length == 6) ObjNO = ObjNO.Substring(0, 1);
                    if ((ObjNO.Contains("ID") || ObjNO.Contains("QD")) && ObjNO.Length == 7) ObjNO = ObjNO.Substring(0, 2);
                    // An exact "M8000" or "D8000" becomes "M" or "D", and an exact "FD8000"
                    // becomes "FD"; because each rule tests the length, a name already cut by an
                    // earlier rule never matches a later one.
                    if ((ObjNO.Contains("M8000") || ObjNO.Contains("D8000")) && ObjNO.Length == 5) ObjNO = ObjNO.Substring(0, 1);
                    if (ObjNO.Contains("FD8000") && ObjNO.Length == 6) ObjNO = ObjNO.Substring(0, 2);
                    info.ObjAddre = ObjNO +comTopic.ShowOffsetNum;
                }
                DgridOrder.Init.OrderInfoList.Add(info);
            }
            // Setting ItemsSource to null before assigning the same list again makes the grid
            // rebuild its rows from the refreshed contents.
            datagrid.ItemsSource = null;
            datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
            //写指令
            DgridOrder.Init.WOrderList.Clear();
            // Write topics are rebuilt into WOrderList the same way, but with no duplicate
            // skipping and with ObjNum written as count(format), without a space.
            foreach (WriteTopic comTopic in SelectComDev.WriteTopicGroup)
            {
                OrderInfo info = new OrderInfo()
                {
                    OderName = comTopic.OrderName,
                    DevName = SelectComDev.DeviceName,
                    ConnectFlag = "SD" + SelectComDev.LinkFlag,
                    ComProtocol = SelectComDev.ProtocolFileName.Substring(2),
                    ObjNum = comTopic.ObjNum + "(" + comTopic.DataFormat + ")",
                    ObjForAbox = comTopic.ABoxObj + comTopic.ABoxOffset + "-" + comTopic.ABoxObj + comTopic.ABoxEndAdder.ToString(),
                    WTopicObj21 = comTopic,
                };
                // A ShowOffset that contains "-" is shown alone with every "-" removed, e.g.
                // "-D100" shows as "D100"; otherwise ShowObjName is put in front of it.
                if (comTopic.ShowOffset.Contains("-"))
                { info.ObjAddre = comTopic.ShowOffset.Replace("-", ""); }
                else
                {
                    info.ObjAddre = comTopic.ShowObjName + comTopic.ShowOffset;
                }
                DgridOrder.Init.WOrderList.Add(info);
            }

            datagridWorder.ItemsSource = null;
            datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
        }

        private void BtnCreatBatch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The limit check and the dialog run only while the monitor grid is visible, so
                // with the write grid showing, a click on this button does nothing.
                var totalMonitorTopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                if (datagrid.Visibility == Visibility.Visible)
                {
                    if (totalMonitorTopic.Count > LoadParam.Init.TopcMaxNum)
                        throw new Exception(MLanguage.Switch("Abox指令总数不能超过" + LoadParam.Init.TopcMaxNum.ToString() + "！", "The total number of Abox instructions cannot exceed " + LoadParam.Init.TopcMaxNum.ToString()));

                    // The test uses >, so at exactly TopcMaxNum topics the dialog still opens with
                    // AddNum 0; e.g. a limit of 100 with 95 topics gives AddNum 5.
                    int AddNum = LoadParam.Init.TopcMaxNum - totalMonitorTopic.Count;
                    CommandBatchAdd cb = new CommandBatchAdd(SelectComDev, AddNum);
                    cb.ShowDialog();

                    MonitPageObj.RefrushDevTopicDatagrid();
                }
            }
            catch (Exception ex)
            {
                 // A NullReferenceException, also recognised by "未将对象引用", the start of its
                 // Chinese-localized text, is shown as "select a device first"; any other failure
                 // shows its own message.
                 if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else MsgHint.Show(ex.Message);
            }
        }

        private void BtnCreatOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //控制指令总数不能超过最大限制
                var totalMonitorTopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
                // In the monitor view, the total is checked before CommandSet opens, while the
                // write view opens WriteOrder with no limit. In both views the parent is refreshed
                // after the dialog closes, whether or not anything changed.
                if (datagrid.Visibility == Visibility.Visible)
                {
                    if (totalMonitorTopic.Count >= LoadParam.Init.TopcMaxNum)
                        throw new Exception(MLanguage.Switch("Abox指令总数超过最大限制！", "The total number of Abox orders exceeds the maximum limit！"));
                    CommandSet cs = new CommandSet(SelectComDev);
                    cs.ShowDialog();
                }
                else
                {
                    WriteOrder cs = new WriteOrder(SelectComDev);
                    cs.ShowDialog();
                }
                MonitPageObj.RefrushDevTopicDatagrid();
            }
            catch (Exception ex)
            {
                if (ex is NullReferenceException || ex.Message.Contains("未将对象引用"))
                    MsgHint.Show(MLanguage.Switch("请先选择一个通信设备！", "Please select a communication device first!"));
                else MsgHint.Show(ex.Message);
            }
        }
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens an editor. The row is taken from SelectedIndex, so with no
            // selection the index -1 throws and the empty catch ignores the click.
            if (e.ClickCount > 1)
            {
                try
                {
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        ComTopic comTopic = (datagrid.Items[datagrid.SelectedIndex] as OrderInfo).MTopicObj21;

                        // With ServiceType 10 or 11, monitor topics can't be edited here: the
                        // handler returns before opening CommandSet and before the parent refresh,
                        // while write topics stay editable.
                        if (AboxInfo.Init.UserMqtt.ServiceType == "10"|| AboxInfo.Init.UserMqtt.ServiceType == "11")
                        {
                            return;
                        }
                        CommandSet cs = new CommandSet(SelectComDev, comTopic);
                        cs.ShowDialog();
                    }
                    else
                    {
                        WriteTopic comTopic = (datagridWorder.Items[datagridWorder.SelectedIndex] as OrderInfo).WTopicObj21;
                        WriteOrder cs = new WriteOrder(SelectComDev,comTopic);
                        cs.ShowDialog();
                    }
                    MonitPageObj.RefrushDevTopicDatagrid();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// 删除指令操作
        /// </summary>
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                // Delete changes the device's topic group in place and re-binds only this page's
                // grid; MonitPageObj is not asked to refresh.
                if (e.Key == Key.Delete)
                {
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        // Going from the last selected item down means that if removing a row also
                        // shrinks SelectedItems, the lower indexes still left to visit stay valid.
                        for (int Count = datagrid.SelectedItems.Count - 1; Count >= 0; Count--)
                        {
                            OrderInfo item = datagrid.SelectedItems[Count] as OrderInfo;
                            ComTopic TopicItem = item.MTopicObj21;
                            SelectComDev.MonitorTopicGroup.Remove(TopicItem);
                            DgridOrder.Init.OrderInfoList.Remove(item);
                        }
                        //刷新
                        datagrid.ItemsSource = null;
                        datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
                    }
                    else
                    {
                        for (int Count = datagridWorder.SelectedItems.Count - 1; Count >= 0; Count--)
                        {
                            OrderInfo item = datagridWorder.SelectedItems[Count] as OrderInfo;
                            WriteTopic TopicItem = item.WTopicObj21;
                            SelectComDev.WriteTopicGroup.Remove(TopicItem);
                            DgridOrder.Init.WOrderList.Remove(item);
                        }
                        //刷新
                        datagridWorder.ItemsSource = null;
                        datagridWorder.ItemsSource = DgridOrder.Init.WOrderList;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A mouse press on the page background clears the selection of each grid that does
                // not itself hold keyboard focus.
                if (!datagrid.IsFocused) //判断是否获得焦点
                {
                    if (datagrid.SelectedItem != null)
                    {
                        datagrid.SelectedValue = null;//清空选择
                    }
                }
                if (!datagridWorder.IsFocused) //判断是否获得焦点
                {
                    if (datagridWorder.SelectedItem != null)
                    {
                        datagridWorder.SelectedValue = null;//清空选择
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void SwbtnTopic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // BtnCreatBatch is hidden first and shown again only for the monitor view with
            // ServiceType "0", so batch add never appears over the write grid. When ShowStatue is
            // false, the write grid is chosen and BtnCreatOrder is always shown, even for
            // ServiceType 10 or 11, where the monitor view hides it.
            BtnCreatBatch.Visibility = Visibility.Hidden;
            if (SwbtnTopic.ShowStatue)
            {
                if (AboxInfo.Init.UserMqtt.ServiceType == "0") BtnCreatBatch.Visibility = Visibility.Visible;
                if (AboxInfo.Init.UserMqtt.ServiceType == "10" || AboxInfo.Init.UserMqtt.ServiceType == "11")
                {
                    //逻辑控制数据单独配置，无需其他配置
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

        /// <summary>
        /// 将信纶的数据类型转为天翼云的数据类型，其他的都已经对其了
        /// </summary>
        /// <param name="xinjetype"></param>
        /// <returns></returns>
        private static string ConvertPeltaroTypeToTianYI(string xinjetype)
        {
            // Maps MqttType strings to the labels shown for ServiceType "11": e.g. "INT16S" gives
            // "enum", "Char[20]" gives "string[20]" and "INT64S" gives "date". Null, empty and any
            // unlisted value give "", which leaves ObjNum looking like "2 ()".
            if (string.IsNullOrEmpty(xinjetype)) return "";
            else if (xinjetype == "INT32S" || xinjetype == "Int32")
            {
                return "Int32";
            }
            else if (xinjetype == "INT16S" || xinjetype == "enum")
            {
                return "enum";
            }
            else if (xinjetype == "Float" || xinjetype == "float")
            {
                return "float";
            }
            else if (xinjetype == "Double" || xinjetype == "double")
            {
                return "double";
            }
            else if (xinjetype == "BOOL" || xinjetype == "bool")
            {
                return "bool";
            }
            else if (xinjetype == "Char[]" || xinjetype.Contains("Char["))
            {
                return xinjetype.Replace("Char", "string");
            }
            else if (xinjetype == "string" || xinjetype.Contains("string["))
            {
                return xinjetype;
            }
            else if (xinjetype == "INT64S" || xinjetype == "date")
            {
                return "date";
            }
            else return "";


        }
    }
}
