/*
 * Hosts the network-settings child pages in a frame and restarts the device with the chosen
 * network mode. The constructor loads NetworkObj from AboxInfo21.Init.Network and opens
 * S10PriorityMode0 in the frame. Once the user confirms, the restart handler puts NetworkObj back
 * into AboxInfo21, writes it to the device and enables it. It then resets the shared state and
 * closes the configuration window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using Config21 = BoxV2_02.Business.ConfigDoc.Config21;
namespace BoxV2_02.UI.DevConfig.DevSet21
{
    /// <summary>
    /// S01NetWork.xaml 的交互逻辑
    /// </summary>
    public partial class S01NetWork : Page
    {
        /// <summary>
        /// 业务对象参数
        /// </summary>
        public Config21.NetWork NetworkObj;

        #region 构造函数
        /// <summary>
        /// Static handle on the most recently constructed instance.
        /// </summary>
        public static S01NetWork WinSelf;
        public Config21.WanParam21 wanParam1 = new Config21.WanParam21();
        public Config21.WanParam21 wanParam2 = new Config21.WanParam21();
        public Config21.WanParam21 wanParam3 = new Config21.WanParam21();
        public S01NetWork()
        {
            InitializeComponent();
            WinSelf = this;
            wanParam1.WorkMode = "Disable";
            wanParam2.WorkMode = "Disable";
            wanParam3.WorkMode = "Disable";

            #region 延长菜单调用
            // Fills NetworkObj from the current network settings; the restart handler later stores
            // NetworkObj back into AboxInfo21.Init.
            JsonHand.CopyObj<Config21.NetWork>(AboxInfo21.Init.Network, ref NetworkObj);
            UI.DevConfig.DevSet21.N01NETWork.S10PriorityMode0 s_PriorityMode = new N01NETWork.S10PriorityMode0();
            setMenuPage.Content = s_PriorityMode;
            #endregion
        }
        #endregion

        #region 网络重启
        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            if (MsgHint.Show(MLanguage.Switch("重启后设备上网方式会生效，\r\n请确认是否重启设备", "The Internet access mode of the device will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
            {
                try
                {
                    // Must come before WriteConfig, which sends AboxInfo21.Init. If any later step
                    // throws, the remaining steps are skipped and the error is shown, but this
                    // assignment has already happened.
                    AboxInfo21.Init.Network = NetworkObj;
                    DevComm21.Init.WriteConfig(ConfigType.InternetParam, AboxInfo21.Init);
                    DevComm21.Init.SendCommand(ABoxCmdName.ConfigEnable);
                    MsgHint.Show(MLanguage.Switch("保存成功", "Save successfully"), 1000);
                    // After the write, the shared info object is replaced and the device
                    // connection disposed before the configuration window closes.
                    AboxInfo21.Init = new AboxInfo21();
                    DevComm21.Init.Dispose();
                    ConfigView21.Winself.Close();
                }
                catch (Exception ec)
                {
                    MsgHint.Show(ec.Message);
                }
            }
        }
        #endregion


    }
}
