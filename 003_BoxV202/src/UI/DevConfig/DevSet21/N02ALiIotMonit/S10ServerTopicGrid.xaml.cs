/*
 * Lists every topic of every service in the model as one grid row, and opens the mapping dialog
 * for a double-clicked row. The rows come from S10ALiIotHome.WinSelf.AliModleObj, so the home page
 * must have loaded its model first. InitWinShow rebuilds the whole row list from that model at
 * construction and after each saved edit. The back marker returns the frame to a new home page.
 */
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S10ServerTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S10ServerTopicGrid : Page
    {
        /// <summary>
        /// One list instance for the page's lifetime, cleared and refilled by InitWinShow rather
        /// than replaced.
        /// </summary>
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        public S10ServerTopicGrid()
        {
            InitializeComponent();
            InitWinShow();
        }

        /// <summary>
        /// For each service in order, rows go input params first, then output params, then its
        /// trigger topic; a service with 2 inputs and 1 output adds 4 rows.
        /// </summary>
        public void InitWinShow()
        {
            TopicShowList.Clear();
            AliIotModle AliModleObj = S10ALiIotHome.WinSelf.AliModleObj;
            foreach (var ser in AliModleObj.ServerObjs)
            {
                foreach (var item in ser.SInputParams)
                {
                    AliTopicShow aliShow = new AliTopicShow();
                    aliShow.ComTopicObj = item;
                    TopicShowList.Add(aliShow);
                }
                foreach (var item in ser.SOutputParams)
                {
                    AliTopicShow aliShow = new AliTopicShow();
                    aliShow.ComTopicObj = item;
                    TopicShowList.Add(aliShow);
                }
                AliTopicShow triggerShow = new AliTopicShow();
                triggerShow.ComTopicObj = ser.TriggerTopic;
                TopicShowList.Add(triggerShow);
            }
            // The list reference never changes, and assigning the same reference again would not
            // refresh the grid, so the source is cleared first to force the rows to be rebuilt.
            this.dgridGather.ItemsSource = null;
            this.dgridGather.ItemsSource = TopicShowList;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A press on the page while the grid lacks focus clears its selection.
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

        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S02DataMonit2022.Winself.FramePage.Content = new S10ALiIotHome();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // MouseLeftButtonDown fires on every click, so only the second click of a double-click
            // opens the dialog.
            if (e.ClickCount > 1)
            {
                try
                {
                    AliTopicShow topic = (sender as DataGridRow).Item as AliTopicShow;
                    if (topic == null)
                    {
                        return;
                    }
                    // Mapping needs at least one communication device on the box, so an empty
                    // device list stops here with a hint.
                    if (Business.ConfigDoc.AboxInfo21.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    S00AliTopicSet gthtopic = new S00AliTopicSet(topic);
                    gthtopic.ShowDialog();
                    // Rows carry no change notifications, so the grid only shows the edited topic
                    // after a rebuild, which runs only when the dialog reports an edit.
                    if (gthtopic.IsEdit)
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
    }
}
