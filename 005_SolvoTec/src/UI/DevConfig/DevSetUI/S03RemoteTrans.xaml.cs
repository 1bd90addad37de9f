/*
 * Hosts the remote pass-through tabs by putting a separately built page into each tab's Frame when
 * the page loads. The USB tab is shown only when the shared AboxInfo.Init reports device type 2 or
 * 3. The constructor publishes the instance and applies English headers, and Page_Loaded then sets
 * tab visibility and fills the frames.
 */
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;
using SolvoTec.UI.DevConfig.DevSetUI.N03REMOTETrans;

namespace SolvoTec.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// S03RemoteTrans.xaml 的交互逻辑
    /// </summary>
    public partial class S03RemoteTrans : Page
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other code can reach this page without
        /// holding a reference.
        /// </summary>
        public static S03RemoteTrans Winself;
        public VirSerialCom VirSerialPage;
        public VirVpnCom VirVpnPage;
        public VirUsbCom VirUsbPage;
        public void InitWinShow()
        {
            try
            {
                if (AboxInfo.Init.Basinfo.DeviceType == "2" || AboxInfo.Init.Basinfo.DeviceType == "3")
                {
                    tabUSB.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {

                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n","Parameter initialization exception: \r\n") + ex.Message);
            }
        }

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
            tabVCom.Header = "Serial port";
            tabUSB.Header = "USB";
        }
        public S03RemoteTrans()
        {
            InitializeComponent();
            S03RemoteTrans.Winself = this;

            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();

            // New child pages are built on every Loaded event, so coming back to this page
            // replaces the earlier pages and their state.
            VirSerialPage = new VirSerialCom();
            VirVpnPage = new VirVpnCom();
            VirUsbPage = new VirUsbCom();
            
            fmVCom.Content = VirSerialPage;
            fmVUsb.Content = VirUsbPage;
            fmVPN.Content = VirVpnPage;
        }
    }
}
