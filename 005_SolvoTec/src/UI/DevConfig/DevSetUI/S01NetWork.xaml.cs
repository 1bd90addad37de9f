/*
 * Holds an editable copy of the box's network settings and loads the first settings page into
 * setMenuPage. On a confirmed restart it writes the copy to the box and sends the enable command.
 * It then resets the shared config, drops the connection and closes the configuration window.
 * WinSelf holds the most recently constructed instance.
 */
using SolvoTec.Business.Communication;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// S01NetWork.xaml 的交互逻辑
    /// </summary>
    public partial class S01NetWork : Page
    {
        /// <summary>
        /// A copy made by JsonHand.CopyObj, so edits through it stay out of the shared config until
        /// BtnRestart_Click assigns it back.
        /// </summary>
        public Business.ConfigDoc.NetWork NetworkObj;
        public static S01NetWork WinSelf;

        /// <summary>
        /// Given WorkMode "Disable" in the constructor; nothing in this class writes these into
        /// NetworkObj.
        /// </summary>
        public Business.ConfigDoc.WanParam21 wanParam1 = new Business.ConfigDoc.WanParam21();
        public Business.ConfigDoc.WanParam21 wanParam2 = new Business.ConfigDoc.WanParam21();
        public Business.ConfigDoc.WanParam21 wanParam3 = new Business.ConfigDoc.WanParam21();

        public S01NetWork()
        {
            InitializeComponent();
            WinSelf = this;
            wanParam1.WorkMode = "Disable";
            wanParam2.WorkMode = "Disable";
            wanParam3.WorkMode = "Disable";

            Business.JsonHand.CopyObj(Business.ConfigDoc.AboxInfo.Init.Network, ref NetworkObj);

            //加载界面
            N01NETWork.S10PriorityMode1 page = new N01NETWork.S10PriorityMode1();
            setMenuPage.Content = page;
        }

        /// <summary>
        /// 启用设备按键(启用)
        /// </summary> 
        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            // Proceeds only when MsgHint.Show returns true for the Yes/No prompt.
            if (MsgHint.Show(MLanguage.Switch("重启后设备上网方式会生效，\r\n请确认是否重启设备", "The Internet access mode of the device will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo) == true)
            {
                try
                {
                    // Order matters: the config is written and the command sent while the
                    // connection is open, and only then is the shared config replaced and the
                    // connection disposed. A throw at any step skips the rest and leaves the
                    // window open.
                    Business.ConfigDoc.AboxInfo.Init.Network = NetworkObj;
                    Business.DevComm.Init.WriteConfig(Business.ConfigDoc.ConfigType.InternetParam, Business.ConfigDoc.AboxInfo.Init);
                    //终端重启
                    Business.DevComm.Init.SendCommand(Business.ABoxCmdName.ConfigEnable);
                    MsgHint.Show(MLanguage.Switch("保存成功", "Save successfully"),1000);
                    Business.ConfigDoc.AboxInfo.Init = new Business.ConfigDoc.AboxInfo();
                    //连接中断
                    Business.DevComm.Init.Dispose();
                    //退出界面
                    ConfigView.Winself.Close();
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }

            }
        }

    }
}
