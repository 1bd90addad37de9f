/*
 * Shows the command-issue topics of the current TianYi model in a read-only grid. InitWinShow
 * wraps each ComTopic in a TianYiTopicShow, orders the rows with TianYiTopicShowSort and rebinds
 * the grid. Double-clicking a row opens S30CmdIssueTopicSet and refreshes the grid only if an edit
 * was made. The back icon replaces the frame content with a new home page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using System.Diagnostics;



using BoxV2_02_Aiot.UI;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// S30CmdIssueTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S30CmdIssueTopicGrid : Page
    {
        /// <summary>
        /// This same list instance is the grid's ItemsSource; it is cleared and refilled on every
        /// refresh.
        /// </summary>
        List<TianYiTopicShow> TopicShowList = new List<TianYiTopicShow>();

        #region==============【界面加载】====================

        /// <summary>
        /// 窗体加载及初始化
        /// </summary>
        public S30CmdIssueTopicGrid()
        {
            InitializeComponent();
            // Loads data from the constructor, so S10TianYiIotHome.WinSelf must already hold a
            // model when this page is created.
            InitWinShow();
        }

        /// <summary>
        /// 窗体显示数据初始化
        /// </summary>
        public void InitWinShow()
        {
            // Cleared because the sort only appends.
            TopicShowList.Clear();
            List<TianYiTopicShow> TopicShowListTemp = new List<TianYiTopicShow>();

            TianYiIotModle TianYiModleObj = S10TianYiIotHome.WinSelf.TianYiModleObj;
            foreach (var item in TianYiModleObj.CmdIssueObjs)
            {
                TianYiTopicShow TopicShow = new TianYiTopicShow();
                TopicShow.ComTopicObj = item;
                TopicShowListTemp.Add(TopicShow);
            }            

            TianYiTopicShowSort.TopicShowListSort(TopicShowListTemp, TopicShowList);

            // List<T> raises no change notifications, and assigning the same instance again would
            // not change the property, so it is set to null first to force the grid to re-read the
            // rows.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;
        }

        #endregion

        #region==============【界面响应】====================

        /// <summary>
        /// 返回按钮
        /// </summary>
        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S02DataMonit.Winself.FramePage.Content = new S10TianYiIotHome();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// DtaGrid 双击行（弹出编辑框）
        /// </summary>
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The row's MouseLeftButtonDown fires on every click; only the second click of a
            // double-click, where ClickCount is 2, continues.
            if (e.ClickCount <= 1)
            {
                return;
            }
            try
            {
                // The sender is the DataGridRow hooked up through the row style's EventSetter; its
                // Item is the bound TianYiTopicShow.
                TianYiTopicShow TopicShow = (sender as DataGridRow).Item as TianYiTopicShow;
                if (TopicShow == null)
                {
                    return;
                }
                // The editor is not opened unless the box has at least one communication device.
                if  (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                    return;
                }

                S30CmdIssueTopicSet CmdIssueTopicSetWin = new S30CmdIssueTopicSet(TopicShow.ComTopicObj);
                CmdIssueTopicSetWin.ShowDialog();
                if (CmdIssueTopicSetWin.IsEdit)
                {
                    InitWinShow();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 点击界面空白处，取消选择行
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clears the selection when the click lands on the page outside the grid.
                if (!dgridGather.IsFocused)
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
