/*
 * Lists every monitored point of every device in one grid, each time the page is loaded.
 * Page_Loaded refills the shared DgridOrder.Init.OrderInfoList with rows built from
 * NornedorMqttDoc topics in the same way as the per-device page, which binds to the same list, but
 * without filtering by device.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// Nornedor2AllOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class Nornedor2AllOrderList : Page
    {
        public Nornedor2AllOrderList()
        {
            InitializeComponent();
            WinSelf = this;
        }

        public static Nornedor2AllOrderList WinSelf;
       
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is cleared first, so when SoftVersion1 is not 1000 the grid shows an
                // empty list. Loaded can fire again when the page is shown again, so the rows are
                // rebuilt each time.
                DgridOrder.Init.OrderInfoList.Clear();
                if (GlbObj.Init.SoftVersion1 == 1000)
                {
                    // This is called on every load, before the topic list is read.
                    NornedorMqttDoc.Init.ObjectCreateJsonByte();
                    foreach (NornedorMTopic item in NornedorMqttDoc.Init.TopicList)
                    {
                        // 数据交换对象
                        OrderInfo objorderinfo = new OrderInfo()
                        {
                            OderName = item.ObjectName,
                            DevName = item.DeviceName,
                            ConnectFlag = "SD" + item.LinkFlag,
                            ComProtocol = item.Protocol,
                            ObjNum = item.Num + "(" + item.DataFormat + ")",
                            ObjForAbox = item.ABoxObj + item.ABoxOffset + "-" + item.ABoxObj + item.ABoxEndAdder.ToString(),
                            ReMark = item.ReMark,
                            NornedorTopicObj = item,
                        };

                        if (item.ShowOffset.Contains("-"))
                        {
                            objorderinfo.ObjAddre = item.ShowOffset.Replace("-", "");
                        }
                        else
                        {
                            objorderinfo.ObjAddre = item.ShowObjName + item.ShowOffset;
                        }                       
                        DgridOrder.Init.OrderInfoList.Add(objorderinfo);
                    }
                    datagridGather.ItemsSource = null;
                    datagridGather.ItemsSource = DgridOrder.Init.OrderInfoList;
                }
            }
            catch (Exception ex)
            {
              // Any exception ends the refill early and is shown to the user; rows added before it
              // stay in the list.
              MessageBox.Show(ex.Message);
            }
        }
    }
}
