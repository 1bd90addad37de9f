/*
 * Lists the command-response topics of the platform model held by S10TianYiIotHome.WinSelf in a
 * read-only grid, and opens an editor when a row is double-clicked. InitWinShow wraps each
 * ComTopic in a TianYiTopicShow, sorts them into TopicShowList and rebinds the grid. It runs at
 * construction and again whenever an editor reports IsEdit. The back rectangle swaps the host
 * frame's content for a new home page, and clicks on the empty background clear the selection.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02TianYiIotMonit
{
    /// <summary>
    /// 指令响应订阅设置
    /// </summary>
    public partial class S40CmdResponseTopicGrid : Page
    {
        public S40CmdResponseTopicGrid()
        {
            InitializeComponent();

            // S10TianYiIotHome.WinSelf must already hold a home page with a model at this point,
            // because InitWinShow reads it here.
            InitWinShow();
        }

        ///<summary>
        ///窗口全局变量
        ///</summary>
        List<TianYiTopicShow> TopicShowList = new List<TianYiTopicShow>();

        public void InitWinShow()
        {
            //窗体加载时
            TopicShowList.Clear();
            List<TianYiTopicShow> tempTopicShowList = new List<TianYiTopicShow>();
            TianYiIotModle tianYiIotModle = S10TianYiIotHome.WinSelf.TianYiModleObj;
            
            foreach (ComTopic topic in tianYiIotModle.CmdResponseObjs)
            {
                TianYiTopicShow topicShow = new TianYiTopicShow();
                topicShow.ComTopicObj = topic;
                tempTopicShowList.Add(topicShow);
            }
            // Clearing TopicShowList first keeps rows from earlier calls out of the list passed
            // here as the sort target.
            TianYiTopicShowSort.TopicShowListSort(tempTopicShowList, TopicShowList);
            // Setting ItemsSource to null first makes the grid re-read the same List instance,
            // which raises no change notifications of its own.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;
        }

        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S02DataMonit.Winself.FramePage.Content = new S10TianYiIotHome();
            }
            catch (Exception error)
            {
                MsgHint.Show(error.Message);
            }
        }

        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //双击
            if (e.ClickCount > 1)
            {
                try
                {
                    TianYiTopicShow selectObj = (sender as DataGridRow).Item as TianYiTopicShow;
                    if (selectObj == null) { return; }

                    // Editing is blocked while the box has no communication devices, and this
                    // check runs before either editor can open.
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！",
                                            "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }

                    // A "--" identifier opens the condition editor and any other value opens the
                    // regular one. Both are modal, and the list reloads only when IsEdit is true.
                    if (selectObj.TianYiIdentifier == "--")//配置点设置
                    {
                        S40CmdResponseTopicConditionSet wSet = new S40CmdResponseTopicConditionSet(selectObj.ComTopicObj);
                        wSet.ShowDialog();
                        if (wSet.IsEdit)
                        {
                            InitWinShow();
                        }
                    }
                    else
                    {
                        //常规设置
                        S40CmdResponseTopicSet wSet = new S40CmdResponseTopicSet(selectObj.ComTopicObj);
                        wSet.ShowDialog();

                        if (wSet.IsEdit)
                        {
                            InitWinShow();
                        }
                    }
                }
                catch (Exception error)
                {
                    MsgHint.Show(error.Message);
                }
            }
        }

        /// <summary>
        /// 鼠标点击无效时，清理选中项
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // This acts only when the grid lacks keyboard focus, so a click on the page
                // background drops the current row selection.
                if (!dgridGather.IsFocused)
                {
                    //不是焦点时
                    if (dgridGather.SelectedItem != null)
                    {
                        //有选中项
                        dgridGather.SelectedValue = null;
                    }
                }
            }
            catch (Exception) { }

        }

    }
}
