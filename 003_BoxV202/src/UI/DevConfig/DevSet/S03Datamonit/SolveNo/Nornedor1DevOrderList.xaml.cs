/*
 * Shows one device's monitored points in a grid and lets the user edit or delete them.
 * RefrushDevOrder refills the shared DgridOrder.Init.OrderInfoList with one row per
 * NornedorMqttDoc topic of that device, each row holding its topic, and binds the grid to that
 * list. A double-click opens CmdSetWinV200 on the row's object, and Delete removes the topic from
 * the document and its row from the list. The all-points page refills the same list object, so
 * whichever page refills it last decides its contents.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// Nornedor1DevOrderList.xaml 的交互逻辑
    /// </summary>
    public partial class Nornedor1DevOrderList : Page
    {

        /// <summary>
        /// The most recently constructed instance, which lets other code reach this page without
        /// holding a reference; each new page replaces it.
        /// </summary>
        public static Nornedor1DevOrderList WinSelf;
        public string SelectDevName;

        public Nornedor1DevOrderList()
        {
            InitializeComponent();
            WinSelf = this;
        }


        /// <summary>
        /// 刷新设备目录列表配置信息
        /// </summary>
        public void RefrushDevOrder(string devname,string ifsname)
        {
            hlbComNo.Content = "通信口: " + ifsname;
            // The list is cleared before the version check, so when SoftVersion1 is not 1000 it is
            // left empty.
            DgridOrder.Init.OrderInfoList.Clear();   
            if (GlbObj.Init.SoftVersion1 == 1000)
            {
                foreach (NornedorMTopic item in NornedorMqttDoc.Init.TopicList)
                {
                    // The device name must match exactly, including case. ObjForAbox joins the
                    // start and end addresses, so ABoxObj "D" with offset 100 and end 109 gives
                    // "D100-D109".
                    if (item.DeviceName == devname)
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

                        // A ShowOffset with a dash is shown alone, with its dashes stripped and
                        // ShowObjName dropped, so "4-0001" gives "40001". Otherwise the name and
                        // offset are joined, so "D" and "20" give "D20".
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
                 }
                // Resetting to null makes the grid rebuild its rows from the list's current
                // contents, even though the same list object is bound again.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = DgridOrder.Init.OrderInfoList;
            }
        }

        //数据查询项目
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above 1 means a double-click; single clicks only select the row.
            if (e.ClickCount > 1)
            {
                try
                {
                    // The visible grid decides where the selection is read from. A failure such as
                    // having no row selected (SelectedIndex -1) is caught and ignored.
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        NornedorMTopic selectItem = (datagrid.Items[datagrid.SelectedIndex] as OrderInfo).NornedorTopicObj;
                     CmdSetWinV200 CmdSet = new CmdSetWinV200(selectItem, true);                  
                     CmdSet.ShowDialog();
                    }
                    else
                    {
                        WOrder selectwbitem = (datagridWorder.Items[datagridWorder.SelectedIndex] as OrderInfo).WOrderObj;
                        CmdSetWinV200 CmdSet = new CmdSetWinV200(selectwbitem, true);
                        CmdSet.ShowDialog();
                    }             
                }
                catch { }
            }
        }

        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    if (datagrid.Visibility == Visibility.Visible)
                    {
                        NornedorMTopic item = (datagrid.Items[datagrid.SelectedIndex] as OrderInfo).NornedorTopicObj;
                        NornedorMqttDoc.Init.TopicList.Remove(item);
                        // Rows are matched to the topic by reference. The break stops the loop
                        // right after Remove, before enumeration continues over the changed list.
                        foreach (OrderInfo itemorder in DgridOrder.Init.OrderInfoList)
                        {
                            if (itemorder.NornedorTopicObj == item)
                            {
                                DgridOrder.Init.OrderInfoList.Remove(itemorder);
                                break;
                            }
                        }
                        datagrid.ItemsSource = null;
                        datagrid.ItemsSource = DgridOrder.Init.OrderInfoList.Where(o => o.DevName == item.DeviceName).ToList();
                    }
                }
            }
            catch { }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere on the page clears the selection of any grid that does not itself
            // hold focus.
            if (!datagrid.IsFocused)
            {
                if (datagrid.SelectedItem != null)
                {
                    datagrid.SelectedValue = null;
                }
            }
            if (!datagridWorder.IsFocused)
            {
                if (datagridWorder.SelectedItem != null)
                {
                    datagridWorder.SelectedValue = null;
                }
            }
        }
    }
}
