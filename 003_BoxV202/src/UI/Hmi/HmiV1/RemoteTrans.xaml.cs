/*
 * Hosts the serial and VPN pages in two tabs, each in a frame. Winself points to the last instance
 * built, which lets the VPN page lock the serial tab while a tunnel runs. The VPN tab is removed
 * when the session is not remote. On each load, new page instances are created and placed in the
 * frames.
 */
using static BoxV2_02.Business.GlbObj;
using BoxV2_02.UI.MsgWin;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.Hmi.HmiV1
{
    /// <summary>
    /// RemoteTrans.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteTrans : Page
    {
        /// <summary>
        /// Set in the constructor; HmiVirVpn uses it to enable and disable tabVCom.
        /// </summary>
        public static RemoteTrans Winself;
        public HmiVirSerial VirSerialPage;
        public HmiVirVpn VirVpnPage;
        public RemoteTrans()
        {
            InitializeComponent();
            Winself = this;
            LanguangeHint();
        }
        public void InitWinShow()
        {
            try
            {
                // The VPN tab is offered only for remote sessions.
                if (!Init.IsRemote)
                {
                    try
                    {
                        tabSelectMode.Items.Remove(tabItemVPN);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 根据当前语种进行语言设置
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
            //通讯设置
            tabVCom.Header = "Serial port";
        }

        /// <summary>
        /// Each load creates new serial and VPN pages, so the state shown on the earlier pages is
        /// not carried over.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
            VirSerialPage = new HmiVirSerial();
            VirVpnPage = new HmiVirVpn();
            fmVCom.Content = VirSerialPage;
            fmVPN.Content = VirVpnPage;
        }
    }
}
