/*
 * Shows the property-upload topics of the current cloud IoT model in a read-only grid and opens a
 * topic's command editor on double-click. InitWinShow wraps each ComTopic of the model in an
 * AliTopicShow, collects them in TopicShowList and binds that list. The constructor calls it once,
 * and the double-click handler calls it again after an edit. The back button puts a new
 * S10ALiIotHome page into the host frame, and clicking empty space clears the row selection.
 */
using BasePublicLib;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Resource.Style;
using BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S30PropertyTopicGrid.xaml 的交互逻辑
    /// </summary>
    public partial class S30PropertyTopicGrid : Page
    {
        #region 初始化
        /// <summary>
        /// 当前属性上传 属性集合topic2点表展示用的临时集合
        /// </summary>
        List<AliTopicShow> TopicShowList = new List<AliTopicShow>();
        public S30PropertyTopicGrid()
        {
            InitializeComponent();
            //初始化界面
            InitWinShow();
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        public void InitWinShow()
        {
            TopicShowList.Clear();
            // The model is read from the static S10ALiIotHome.WinSelf, so that instance and its
            // AliModleObj must exist before this page is built.
            AliIotModle CurrAliIotModle=  S10ALiIotHome.WinSelf.AliModleObj;
            foreach (ComTopic comObj in CurrAliIotModle.PropertyTopics)
            {
                AliTopicShow addShowObj = new AliTopicShow();
                addShowObj.ComTopicObj = comObj;
                TopicShowList.Add(addShowObj);
            }
            //展示 属性集合topic集合
            dgridGather.ItemsSource = null;
            // ItemsSource is set to null first because assigning the same List instance again
            // would not change the property, and a plain List raises no change events, so the rows
            // would not refresh.
            dgridGather.ItemsSource = TopicShowList;
        }
        #endregion

        #region Method

        #endregion

        #region MyRegion
        /// <summary>
        /// 点击空白处的区域 清空选中状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //判断 前方的变量集合中是否有聚焦的行，有的话，就不执行清除选中
                if (!this.dgridGather.IsFocused)
                {
                    //清空 变量集合中的选中状态
                    if (dgridGather.SelectedItem != null)
                    {
                        // Clears the selection only when the grid is not focused; any exception
                        // here is ignored.
                        dgridGather.SelectedValue = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //表格专用快捷键
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        //回退
        private void recBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Each back click creates a new home page; a failure is shown to the user through
                // MsgHint.
                S02DataMonit2022.Winself.FramePage.Content = new S10ALiIotHome(); ;
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }

        //双击 某行 进入 属性上传 属性集合topic 设置界面
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second click of a double-click arrives on the same row event with ClickCount 2.
            if (e.ClickCount > 1)
            {
                //双击事件
                try
                {
                    AliTopicShow addObj = (sender as DataGridRow).Item as AliTopicShow;
                    // A row whose item is not an AliTopicShow is ignored.
                    if (addObj == null) return;
                    //判断有多少个设备用于绑定报告的Topic
                    if (AboxInfo21.Init.TopicParam.GetTotalDevice().Count<1)
                    {
                        // Reached when GetTotalDevice returns an empty collection, so the editor
                        // is not opened.
                        MsgHint.Show(MLanguage.Switch("当前盒子没有添加通信设备，请先添加通信设备！", "No communication device has been added to the current box. Please add a communication device first!"));
                        return;
                    }
                    // The editor receives the ComTopic instance held in the model's PropertyTopics
                    // list, not a copy made here.
                    S01PropertyCommand PropCommWin = new S01PropertyCommand(  addObj.ComTopicObj);
                    PropCommWin.ShowDialog();
                    // The list is rebuilt only when the modal editor reports IsEdit; any exception
                    // in this handler is shown.
                    if (PropCommWin.IsEdit)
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
    }
}
