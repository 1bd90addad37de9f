/*
 * Loads the thing model from the box configuration and shows its service, event and property
 * counts. Clicking a tile opens the matching topic grid in the host frame, unless that count is
 * zero. The import button opens a modal dialog, which calls InitWinShow after it replaces the
 * topics so the counts refresh. The page publishes itself through the static WinSelf, and the grid
 * pages read the model from there. A home page must therefore be created and loaded before any
 * grid page is built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S10ALiIotHome.xaml 的交互逻辑
    /// </summary>
    public partial class S10ALiIotHome : Page
    {
        /// <summary>
        /// Set only by InitWinShow, and read by the tile handlers and the grid pages; it stays null
        /// until the page has loaded.
        /// </summary>
        public AliIotModle AliModleObj;
        public S10ALiIotHome()
        {
            InitializeComponent();
            // Each new home page replaces WinSelf, so the grid pages read the most recently
            // created instance; the back buttons on the grids always create a new one.
            WinSelf = this;
        }
        public static S10ALiIotHome WinSelf;
        public void InitWinShow()
        {
            // Re-reads the model on every call, so after an import both the counts and any grid
            // built later match the new topics.
            AliModleObj = AboxInfo.Init.TopicParam.GetAliIotInfoObj();
            lbServerNum.Content = AliModleObj.ServerNum;
            lbEventNum.Content = AliModleObj.EventNum;
            lbPropertyNum.Content = AliModleObj.PropertyNum;
        }
        #region 控件事件
        //WIN加载
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A load failure is only shown as a message, and AliModleObj then keeps its
                // previous value, which is null on a first load.
                InitWinShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //服务
        private void bd服务_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // With no services, a hint to add them on the platform and re-import is shown and
                // no grid is opened.
                if (AliModleObj.ServerNum < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前服务数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of services is 0. Please add new services on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S10ServerTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //属性
        private void bd属性_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (AliModleObj.PropertyNum < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前属性数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of attributes is 0. Please add a new service on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S30PropertyTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //事件
        private void bd事件_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (AliModleObj.EventNum < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前事件数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of events is 0. Please add a new service on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S20EventTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        //导入物模型
        private void btnImportModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes this page so the dialog can refresh the counts after a successful import;
                // ShowDialog blocks until the dialog closes.
                S20ImportAliModle importwin = new S20ImportAliModle(this);
                importwin.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #endregion
    }
}
