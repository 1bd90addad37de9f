/*
 * Lists every event topic in the model as a grid row, and opens the mapping dialog for a
 * double-clicked row. Rows are built from S10ALiIotHome.WinSelf.AliModleObj, so the home page must
 * have loaded the model before this page is created. InitWinShow runs at construction and again
 * after a saved edit, and the back marker puts a new home page into the main frame.
 */
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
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
    /// S20EventTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S20EventTopicGrid : Page
    {
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        public S20EventTopicGrid()
        {
            InitializeComponent();
            InitWinShow();
        }

        /// <summary>
        /// Each event yields its output params and then its trigger topic, so an event with 3
        /// output params gives 4 rows.
        /// </summary>
        public void InitWinShow()
        {
            TopicShowList.Clear();
            var AliModleObj = S10ALiIotHome.WinSelf.AliModleObj;
            foreach (var even in AliModleObj.EventObjs)
            {
                foreach (var item in even.EOutputParams)
                {
                    AliTopicShow aliShow = new AliTopicShow();
                    aliShow.ComTopicObj = item;
                    TopicShowList.Add(aliShow);
                }
                AliTopicShow triggerShow = new AliTopicShow();
                triggerShow.ComTopicObj = even.TriggerTopic;
                TopicShowList.Add(triggerShow);
            }
            // Clearing the source first makes the grid rebuild its rows, because the same list
            // instance is assigned each time.
            this.dgridGather.ItemsSource = null;
            this.dgridGather.ItemsSource = TopicShowList;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A press on the page while the grid lacks focus drops the current selection.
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
            // Only the second click of a double-click acts, because this event also fires on the
            // first.
            if (e.ClickCount > 1)
            {
                try
                {
                    AliTopicShow topic = (sender as DataGridRow).Item as AliTopicShow;

                    if (topic == null)
                    {
                        return;
                    }
                    // Without any communication device on the box there is nothing to map a topic
                    // to, so the dialog is not opened.
                    if (Business.ConfigDoc.AboxInfo21.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    S00AliTopicSet gthtopic = new S00AliTopicSet(topic);
                    gthtopic.ShowDialog();
                    // Rows are rebuilt only after a saved edit, since they do not notify the grid
                    // of changes.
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
