/*
 * Lists every service topic of the current model and opens the mapping dialog for a row on
 * double-click. InitWinShow flattens the services from the home page's AliModleObj into
 * AliTopicShow wrappers. It runs again whenever the dialog reports an edit. Clicking the page
 * background clears the selection, and the back rectangle returns to a fresh home page.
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
    /// S10ServerTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S10ServerTopicGrid : Page
    {
        /// <summary>
        /// The same list instance is reused across rebuilds, so InitWinShow clears it first to
        /// avoid duplicate rows.
        /// </summary>
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        public void InitWinShow()
        {
            TopicShowList.Clear();
            // Relies on S10ALiIotHome.WinSelf having loaded its model; if the model is null, the
            // loop below throws out of the constructor.
            AliIotModle AliModleObj = S10ALiIotHome.WinSelf.AliModleObj;
            // Rows are grouped per service: its input parameters, then its output parameters, then
            // one trigger row. A service with two inputs and one output therefore yields four
            // rows.
            foreach (AliServer item in AliModleObj.ServerObjs)
            {
                foreach (ComTopic obj in item.SInputParams)
                {
                    AliTopicShow Topicobj = new AliTopicShow();
                    Topicobj.ComTopicObj = obj;
                    TopicShowList.Add(Topicobj);
                }
                foreach (ComTopic obj in item.SOutputParams)
                {
                    AliTopicShow Topicobj = new AliTopicShow();
                    Topicobj.ComTopicObj = obj;
                    TopicShowList.Add(Topicobj);
                }
                AliTopicShow objF = new AliTopicShow();
                objF.ComTopicObj = item.TriggerTopic;
                TopicShowList.Add(objF);
            }
            // ItemsSource is cleared first because the list is the same reference each time;
            // assigning it again alone would not refresh the grid.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;
        }

        public S10ServerTopicGrid()
        {
            InitializeComponent();
            InitWinShow();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking outside an unfocused grid drops the current selection.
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
            // Only a double-click opens the dialog; single clicks keep normal row selection.
            if (e.ClickCount > 1)
            {
                try
                {
                    AliTopicShow OrderData = (sender as DataGridRow).Item as AliTopicShow;
                    if (OrderData == null)
                    {
                        return;
                    }
                    // Mapping needs at least one communication device on the box, so without one
                    // only a hint is shown.
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    S00AliTopicSet dialog = new S00AliTopicSet(OrderData);
                    dialog.ShowDialog();
                    // Rows are rebuilt only when the dialog reports a change, so the row getters
                    // re-read the edited topic.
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
