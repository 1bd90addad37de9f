/*
 * Shows the service counts of the imported thing model, imports or refreshes that model, and moves
 * the shared frame to the per-kind topic lists. Page_Loaded calls InitWinShow, which fetches the
 * model from AboxInfo.Init.TopicParam into TianYiModleObj and writes the four counts to the
 * labels. The constructor publishes the instance in the static WinSelf. The list pages read
 * TianYiModleObj through WinSelf, so the model they show is the one this page last loaded.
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
    /// S10TianYiIotHome.xaml 的交互逻辑
    /// </summary>
    public partial class S10TianYiIotHome : Page
    {
        public S10TianYiIotHome()
        {
            InitializeComponent();
            WinSelf = this;
        }

        #region 初始化界面
        /// <summary>
        /// Null until InitWinShow runs on Loaded, and replaced with a newly fetched object on every
        /// call.
        /// </summary>
        public Business.ConfigDoc.TianYiIotModle TianYiModleObj;

        /// <summary>
        /// Set by every constructor call, so it points at the most recently created home page.
        /// </summary>
        public static S10TianYiIotHome WinSelf;

        /// <summary>
        /// 界面初始化
        /// </summary>
        public void InitWinShow()
        {
            TianYiModleObj = Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTianYiIotInfoObj();

            lbDataReportNum.Content = TianYiModleObj.DataReportServeNum;
            lbEventReportNum.Content = TianYiModleObj.EventReportServeNum;
            lbCmdIssueNum.Content = TianYiModleObj.CommandServeNum;
            lbCmdResponseNum.Content = TianYiModleObj.CommandResponseServeNum;
        }
        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loading happens on Loaded rather than in the constructor, and any failure is
                // shown to the user instead of escaping the event.
                InitWinShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #region 页面跳转
        private void bordbg_数据上报_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Navigation is refused while DataReportNum is zero or less, and the user is told
                // to add services and import the model first.
                if (TianYiModleObj.DataReportNum <= 0)
                {
                    MsgHint.Show(MLanguage.Switch("数据上报服务数量为0，请在电信平台新增服务，导入物模型数据后再进行配置", "The number of data reporting services is 0. Please add services on the telecom platform and import the object model data before configuration"));
                    return;
                }

                S02DataMonit.Winself.FramePage.Content = new S10DataReportTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void bordbg_事件上报_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (TianYiModleObj.EventReportServeNum <= 0)
                {
                    MsgHint.Show(MLanguage.Switch("事件上报服务数量为0，请在电信平台新增服务，导入物模型数据后再进行配置", "The number of event reporting services is 0. Please add services on the telecom platform, import object model data, and then configure"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S20EventReportTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void bordbg_指令下发_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (TianYiModleObj.CommandServeNum <= 0)
                {
                    MsgHint.Show(MLanguage.Switch("指令下发服务数量为0，请在电信平台新增服务，导入物模型数据后再进行配置", "The number of service delivered by the instruction is 0. Please add a service on the telecom platform and configure it after importing the object model data"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S30CmdIssueTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void bordbg_指令下发响应_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (TianYiModleObj.CommandResponseServeNum <= 0)
                {
                    MsgHint.Show(MLanguage.Switch("指令下发响应服务数量为0，请在电信平台新增服务，导入物模型数据后再进行配置", "The number of response services for instruction delivery is 0. Please add new services on the telecom platform and configure them after importing object model data"));
                    return;
                }
                S02DataMonit.Winself.FramePage.Content = new S40CmdResponseTopicGrid();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 导入物模型
        private void btnImportModel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog receives this page instance, and ShowDialog blocks until the dialog
                // closes.
                S20ImportTianYiModle window = new S20ImportTianYiModle(this);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }
        #endregion

        private void btnInstructionRef_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The stored model text is parsed again into a fresh ComTopic list each time this
                // button is pressed.
                string TslString = AboxInfo.Init.TopicParam.TianYiTSL.Value.ToString();

                List<ComTopic> ParseList = Business.ConfigDoc.TianYiModeParse.ParseTianYiModleString(TslString);

                List<ComTopic> TotalTopic = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();

                // Each existing monitor topic is checked against the parsed list. A kept topic
                // takes its matching parsed entry out of ParseList, and a topic that is not kept
                // is removed from its parent's MonitorTopicGroup.
                foreach(ComTopic TopicObj in TotalTopic)
                {
                    ComTopic ParseObj;

                    if(TianYiModeParse.IsReservedComTopic(ParseList,TopicObj, out ParseObj))
                    {
                        // ParseObj can be null even for a kept topic, and in that case ParseList
                        // is left unchanged.
                        if (ParseObj!=null)
                        {
                            ParseList.Remove(ParseObj);
                        }
                    }
                    else
                    {
                        TopicObj.Parent.MonitorTopicGroup.Remove(TopicObj);
                    }
                }
                // Whatever remains in ParseList is stored. For example, if parsing yields A, B, C
                // and the existing topics are A (kept, with ParseObj A) and X (not kept), X leaves
                // its group and TianYiIotTopic becomes B, C.
                AboxInfo.Init.TopicParam.TianYiIotTopic = ParseList;
                // The counts are re-read after the change so the labels match the refreshed model.
                InitWinShow();
                MsgHint.Show(MLanguage.Switch("刷新成功", "Refresh success"));
            }
            catch
            {
                // Any exception from reading, parsing or the loop ends here and shows the hint to
                // re-import the model.
                MsgHint.Show(MLanguage.Switch("刷新失败，建议重新导入物模型以解决该问题", "The refresh failed. It is recommended to re-import the object model to resolve the problem"));
            }
        }
    }
}
