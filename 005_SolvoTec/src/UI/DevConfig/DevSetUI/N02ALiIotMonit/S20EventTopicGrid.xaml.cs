/*
 * Lists every event topic of the current model as rows and opens the mapping dialog on a
 * double-clicked row. The rows are rebuilt from the home page's AliModleObj when the page is built
 * and again after the dialog reports an edit. Clicking the background clears the selection, and
 * the back rectangle returns to a new home page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SolvoTec.Business.ConfigDoc;


namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S20EventTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S20EventTopicGrid : Page
    {
        /// <summary>
        /// Kept between rebuilds and emptied at the start of each one, so the grid never shows a
        /// row twice.
        /// </summary>
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        public void InitWinShow()
        {
            TopicShowList.Clear();
            // Needs the home page to have loaded its model first; a null model makes the loop
            // throw from the constructor.
            AliIotModle AliModleObj = S10ALiIotHome.WinSelf.AliModleObj;

            // Each event contributes its output parameters and then one trigger row, so an event
            // with three outputs yields four rows.
            foreach (AliEvent item in AliModleObj.EventObjs)
            {
                foreach (ComTopic obj in item.EOutputParams)
                {
                    AliTopicShow Topicobj = new AliTopicShow();
                    Topicobj.ComTopicObj = obj;
                    TopicShowList.Add(Topicobj);
                }
                AliTopicShow objF = new AliTopicShow();
                objF.ComTopicObj = item.TriggerTopic;
                TopicShowList.Add(objF);
            }
            // Resetting to null forces the grid to regenerate rows, because the list reference
            // itself never changes.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;
        }
        public S20EventTopicGrid()
        {
            InitializeComponent();
            InitWinShow();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click on the page outside an unfocused grid removes the selection.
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
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S02DataMonit.Winself.FramePage.Content = new S10ALiIotHome();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Requires a second click within the double-click interval; a single click only
            // selects.
            if (e.ClickCount > 1)
            {
                try
                {
                    AliTopicShow OrderData = (sender as DataGridRow).Item as AliTopicShow;
                    if (OrderData == null)
                    {
                        return;
                    }
                    // Without any communication device on the box there is nothing to map to, so
                    // the dialog is not opened.
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    S00AliTopicSet dialog = new S00AliTopicSet(OrderData);
                    dialog.ShowDialog();
                    // Refreshes only after an actual edit, which picks up the changed device and
                    // address values.
                    if (dialog.IsEdit)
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
