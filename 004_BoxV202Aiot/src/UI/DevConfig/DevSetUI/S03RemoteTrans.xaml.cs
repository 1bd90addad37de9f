/*
 * Builds the remote-transfer page, which has serial, VPN and USB tabs. Each time the page loads,
 * it hides the USB tab when DeviceType is "2", "3" or "4" and puts a new sub-page into each tab's
 * frame. The constructor stores the instance in the static Winself and switches the tab headers to
 * English when the UI is not in Chinese. The three sub-pages are kept in public fields, so they
 * can be reached through Winself.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using static BoxV2_02_Aiot.Business.GlbObj;
using BoxV2_02_Aiot.Business.VirtualTrans;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N03REMOTETrans;
using System;
using ConfigDoc = BoxV2_02_Aiot.Business.ConfigDoc;
using System.Windows;
using System.Windows.Controls;


namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// S03RemoteTrans.xaml 的交互逻辑
    /// </summary>
    public partial class S03RemoteTrans : Page
    {
        /// <summary>
        /// Holds the most recently constructed instance, because every constructor call overwrites
        /// it.
        /// </summary>
        public static S03RemoteTrans Winself;
        public N03REMOTETrans.VirSerialCom VirSerialPage;
        public N03REMOTETrans.VirVpnCom VirVpnPage;
        public N03REMOTETrans.VirUsbCom VirUsbPage;

        /// <summary>
        /// 显示对应设备型号的功能选项
        /// </summary>
        public void InitWinShow()
        {
            try
            {
                // Any other DeviceType, including an empty one, leaves USB visible. If reading the
                // config chain throws, a message is shown and loading carries on.
                if (ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "2" ||
                    ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "3" || ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "4")
                {
                    tabUSB.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception: \r\n") + ex.Message);
            }

        }
        private void LanguangeHint()
        {
            // Only the serial and USB headers change. The VPN tab keeps its XAML header in both
            // languages.
            if(MLanguage.IsChinese)return;
            tabVCom.Header ="Serial port";
            tabUSB.Header = "USB";
        }


        public S03RemoteTrans()
        {
            InitializeComponent();
            Winself = this;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
            // WPF can raise Loaded more than once for the same page, so each load creates fresh
            // sub-pages and replaces those in the frames.
            VirSerialPage = new N03REMOTETrans.VirSerialCom();
            VirVpnPage = new N03REMOTETrans.VirVpnCom();
            VirUsbPage = new N03REMOTETrans.VirUsbCom();
            fmVCom.Content = VirSerialPage;
            fmVUsb.Content = VirUsbPage;
            fmVPN.Content = VirVpnPage;

        }
    }
}
