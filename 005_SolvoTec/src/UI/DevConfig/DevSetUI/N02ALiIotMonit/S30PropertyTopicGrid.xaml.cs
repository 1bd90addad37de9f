/*
 * Shows the property topics of the model held by S10ALiIotHome.WinSelf in a read-only grid, with
 * each ComTopic wrapped in an AliTopicShow row. InitWinShow rebuilds the rows from the model and
 * rebinds the grid. The constructor calls it once, and the double-click handler calls it again
 * after the editor dialog reports a change. A double-click opens S01PropertyCommand modally on
 * that row's topic, but only when the box has at least one communication device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoTec.Business.ConfigDoc;
using Newtonsoft.Json;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S30PropertyTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S30PropertyTopicGrid : Page
    {
        /// <summary>
        /// 显示名称
        /// </summary>
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        /// <summary>
        /// 构造
        /// </summary>
        public S30PropertyTopicGrid()
        {
            InitializeComponent();

            // InitWinShow reads S10ALiIotHome.WinSelf, so that instance must already be set when
            // this page is constructed.
            InitWinShow();

        }

        /// <summary>
        /// 初始化参数显示界面
        /// </summary>
        public void InitWinShow()
        {
            // The same list instance is cleared and refilled rather than replaced, so the grid
            // always binds to this one list.
            TopicShowList.Clear();

            AliIotModle AliModleObj = S10ALiIotHome.WinSelf.AliModleObj;
            foreach (ComTopic item in AliModleObj.PropertyTopics)
            {
                AliTopicShow NewTopic = new AliTopicShow();

                NewTopic.ComTopicObj = item;

                TopicShowList.Add(NewTopic);
            }
            // List raises no change notifications, and assigning the same reference again would
            // not refresh the grid. Clearing ItemsSource first forces it to re-read the refilled
            // list.
            dgridGather.ItemsSource = null;
            dgridGather.ItemsSource = TopicShowList;

        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A click that reaches the outer grid while the DataGrid lacks focus clears any
                // selected row.
                if (dgridGather.IsFocused == false)
                {
                    //让表格失去输入焦点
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

        private void Datagrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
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

        /// <summary>
        /// 双击行，编辑主题并刷新显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgridGatherRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Single clicks fall through; only the second click of a double-click opens the
            // editor.
            if (e.ClickCount > 1)
            {
                try
                {
                    // If sender is not a DataGridRow, the cast yields null and reading Item
                    // throws, which the catch shows.
                    AliTopicShow DevShowObj = (sender as DataGridRow).Item as AliTopicShow;
                    if (DevShowObj == null)
                    {
                        return;
                    }
                    if (AboxInfo.Init.TopicParam.GetTotalDevice().Count < 1)
                    {
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    S01PropertyCommand EditWin = new S01PropertyCommand(DevShowObj.ComTopicObj);
                    // ShowDialog blocks until the editor closes, so IsEdit is read only after
                    // editing has finished.
                    EditWin.ShowDialog();
                    if (EditWin.IsEdit)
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
