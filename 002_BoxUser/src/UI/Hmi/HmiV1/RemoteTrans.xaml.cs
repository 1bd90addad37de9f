/*
 * Hosts the serial tab and the VPN tab. Winself, set in the constructor, lets HmiVirVpn reach
 * tabVCom. On each load it removes the VPN tab in local mode and creates new child pages in the
 * two frames.
 */
using BoxUser.Business;
using BoxUser.Resource.Style;
using HmiCommunication;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.Hmi.HmiV1
{
    /// <summary>
    /// RemoteTrans.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteTrans : Page
    {
        /// <summary>
        /// Points to the most recently built instance. HmiVirVpn disables and re-enables tabVCom
        /// through it.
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
                //本地模式不提供VPN
                if (!Business.GlbObj.Init.IsRemote)
                {
                    try
                    {
                        tabSelectMode.Items.Remove(tabItemVPN);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception: \r\n") + ex.Message);
            }
        }
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            tabVCom.Header = @"Serial port";
        }

        /// <summary>
        /// Loaded can fire each time the page re-enters the visual tree. Each time, new child pages
        /// replace the frame contents.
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
