/*
 * Lists the data-report topics of the thing model held by the home page, and a double-click on a
 * row opens an editor for that topic. InitWinShow reads TianYiModleObj through the static
 * S10TianYiIotHome.WinSelf, so the home page must have been created and loaded before this page is
 * built. Each ComTopic is wrapped in a TianYiTopicShow, sorted into TopicShowList and bound to
 * dgridGather. A saved edit reruns the same load.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S10DataReportTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S10DataReportTopicGrid : Page
    {
        /// <summary>
        /// Bound as the grid's ItemsSource, and cleared and refilled in place on every reload
        /// rather than replaced.
        /// </summary>
        List<TianYiTopicShow> TopicShowList = new List<TianYiTopicShow>();
        public S10DataReportTopicGrid()
        {
            InitializeComponent();
            InitWinShow();
        }

        #region 窗体初始化
        /// <summary>
        /// 初始化界面
        /// </summary>
        public void InitWinShow()
        {
            TopicShowList.Clear();
            List<TianYiTopicShow> ShowTopicObjList = new List<TianYiTopicShow>();
            TianYiIotModle TianYiModleObj = S10TianYiIotHome.WinSelf.TianYiModleObj;

            foreach (ComTopic TopicObj in TianYiModleObj.DataReportObjs)
            {
                TianYiTopicShow ShowObj = new TianYiTopicShow();
                ShowObj.ComTopicObj = TopicObj;
                ShowTopicObjList.Add(ShowObj);
            }
            // The cleared TopicShowList is passed to TopicShowListSort as its second argument, and
            // its contents after the call are what the grid shows.
            TianYiTopicShowSort.TopicShowListSort(ShowTopicObjList, TopicShowList);
            // Clearing ItemsSource first makes the grid rebuild its rows, because assigning the
            // same list instance again would not count as a change.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;
        }
        #endregion

        #region 关闭窗体事件
        /// <summary>
        /// 关闭本窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Going back builds a fresh home page, whose Loaded handler re-reads the model and
                // becomes the new WinSelf.
                S02DataMonit.Winself.FramePage.Content = new S10TianYiIotHome();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 打开数据上报编排设置 
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a row acts here.
            if (e.ClickCount > 1)
            {
                try
                {
                    DataGridRow dgr = sender as DataGridRow;
                    TianYiTopicShow objSelected = dgr.Item as TianYiTopicShow;

                    if (objSelected == null)
                    {
                        return;
                    }

                    // The editor opens only when the box has at least one communication device.
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }

                    S10DataReportTopicSet window = new S10DataReportTopicSet(objSelected.ComTopicObj);
                    window.ShowDialog();
                    // The list is rebuilt only when the dialog reports an edit, so cancelling
                    // keeps the current rows.
                    if (window.IsEdit)
                    {
                        InitWinShow();
                    }
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }
        #endregion

        #region  监控数据control的mousedown
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A mouse press on the page while the grid lacks keyboard focus clears the
                // selected row.
                if (dgridGather.IsFocused == false)
                {
                    if (dgridGather.SelectedItem != null)
                    {
                        dgridGather.SelectedValue = null;
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        #endregion


    }
}
