/*
 * Shows how many services, events and properties the imported device model holds, and sends each
 * count card to its topic grid. The constructor stores the page in the static WinSelf, and the
 * topic grid pages read the model through WinSelf.AliModleObj, so this page must be built and
 * InitWinShow must have run before any grid opens. InitWinShow reloads the model from TopicParam
 * on load and again when the import dialog finishes. Clicking a card swaps the main frame's
 * content, and the grids' back buttons build a new instance of this page, which then takes over
 * WinSelf.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S10ALiIotHome.xaml 的交互逻辑
    /// </summary>
    public partial class S10ALiIotHome : Page
    {
        /// <summary>
        /// Set by InitWinShow; the card handlers check its counts and the grid pages build their
        /// rows from its service and event lists.
        /// </summary>
        public AliIotModle AliModleObj;
        public static S10ALiIotHome WinSelf;
        public S10ALiIotHome()
        {
            InitializeComponent();

            WinSelf = this;
        }
        /// <summary>
        /// Replaces AliModleObj with a fresh object from TopicParam rather than updating the old
        /// one, then copies its three counts to the labels.
        /// </summary>
        public void InitWinShow()
        {
            AliModleObj = Business.ConfigDoc.AboxInfo21.Init.TopicParam.GetAliIotInfoObj();
            lbServerNum.Content = AliModleObj.ServerNum;
            lbEventNum.Content = AliModleObj.EventNum;
            lbPropertyNum.Content = AliModleObj.PropertyNum;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitWinShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        } 

        private void bd服务_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A count below one stops navigation with a hint instead of opening a grid that
                // would have no rows; the event and property cards follow the same rule.
                if (AliModleObj.ServerNum<1)
                {
                    MsgHint.Show(MLanguage.Switch("当前服务数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of services is 0. Please add new services on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit2022.Winself.FramePage.Content = new S10ServerTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void bd属性_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (AliModleObj.PropertyNum < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前属性数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of attributes is 0. Please add a new service on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit2022.Winself.FramePage.Content = new S30PropertyTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void bd事件_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (AliModleObj.EventNum < 1)
                {
                    MsgHint.Show(MLanguage.Switch("当前事件数量为0，请在阿里平台新增服务，导入物模型数据后再进行配置", "The current number of events is 0. Please add a new service on the Alibaba platform, import the physical model data, and then configure it"));
                    return;
                }
                S02DataMonit2022.Winself.FramePage.Content = new S20EventTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// The dialog receives this page so it can call InitWinShow after a successful import;
        /// ShowDialog blocks until the dialog closes.
        /// </summary>
        private void btnImportModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S20ImportAliModle win = new S20ImportAliModle(this);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

    }
}
