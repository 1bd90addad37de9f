/*
 * Lists the event-report topics of the model held by the home page, and a double-click on a row
 * opens one of two editors. InitWinShow reads TianYiModleObj through S10TianYiIotHome.WinSelf and
 * wraps each EventReportObjs entry in a TianYiTopicShow. It then sorts them into TopicShowList and
 * binds that list to dgridGather. Either editor triggers the same reload when it reports an edit.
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
    /// S20EventReportTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S20EventReportTopicGrid : Page
    {
        /// <summary>
        /// Bound as the grid's ItemsSource and refilled in place, so the grid must be re-bound
        /// after each reload.
        /// </summary>
        List<TianYiTopicShow> TopicShowList = new List<TianYiTopicShow>();
        public S20EventReportTopicGrid()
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
            // Requires the home page to have been created and loaded, since WinSelf and its
            // TianYiModleObj are set there.
            TianYiIotModle TianYiModleObj =S10TianYiIotHome.WinSelf.TianYiModleObj;

            foreach (ComTopic TopicObj in TianYiModleObj.EventReportObjs)
            {
                TianYiTopicShow ShowObj = new TianYiTopicShow();
                ShowObj.ComTopicObj = TopicObj;
                ShowTopicObjList.Add(ShowObj);
            }
            
            TianYiTopicShowSort.TopicShowListSort(ShowTopicObjList, TopicShowList);
            // Resetting to null forces the grid to rebuild its rows, because assigning the same
            // list instance again is not a change.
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
                // Going back replaces the frame content with a new home page, which reloads the
                // model on Loaded.
                S02DataMonit.Winself.FramePage.Content = new S10TianYiIotHome();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 打开事件上报编排设置 
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above one limits the handler to double-clicks on a row.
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

                    // With no communication device on the box, neither editor opens and a hint is
                    // shown.
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    // Rows whose TianYiIdentifier equals "--" get the condition editor and every
                    // other row gets the topic editor. Both editors receive the row's ComTopic.
                    if (objSelected.TianYiIdentifier == "--")
                    {
                        S20EventReportTopicConditionSet window = new S20EventReportTopicConditionSet(objSelected.ComTopicObj);
                        window.ShowDialog();
                        // Rows are rebuilt only when the dialog reports an edit.
                        if (window.IsEdit)
                        {
                            InitWinShow();
                        }
                    }
                    else
                    {
                        S20EventReportTopicSet window = new S20EventReportTopicSet(objSelected.ComTopicObj);
                        window.ShowDialog();
                        if (window.IsEdit)
                        {
                            InitWinShow();
                        }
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
                // A press on the page while the grid lacks keyboard focus clears its selected row.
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
