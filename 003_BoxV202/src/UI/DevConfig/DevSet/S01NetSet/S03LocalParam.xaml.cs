/*
 * Moves the local network and hotspot settings between Configdoc.Init and the page's controls. The
 * constructor sets the labels' language, and InitWinShow fills the controls and disables or hides
 * the hotspot group according to the work mode and device type. RefreshSetParam checks the two
 * addresses and writes everything back, throwing an Exception with a Chinese message when one is
 * not IPv4.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S03LocalParam.xaml 的交互逻辑
    /// </summary>
    public partial class S03LocalParam : Page
    {
        public void InitWinShow()
        {
            // Only the exact string "TRUE" selects the first item, DHCP on; any other stored
            // value, including empty, shows it off.
            if (Configdoc.Init.LanDHCP == "TRUE")
            {
                this.cmbxDHCPAble.SelectedIndex = 0;
            }
            else
            {
                this.cmbxDHCPAble.SelectedIndex = 1;
            }
            this.ipbxLanGate.IPAddress = Configdoc.Init.LanIP;
            this.ipbxLanMask.IPAddress=Configdoc.Init.LanMASK;


            if (Configdoc.Init.WirelessAble == "TRUE") ckbxAPAble.IsChecked = true;
            else ckbxAPAble.IsChecked = false;
            this.tbxESSID.Text = Configdoc.Init.ApSSID;
            this.tbxPwd.Text=Configdoc.Init.ApPassword;

            // In work mode "LLLSta" the hotspot is shown unchecked and its group disabled,
            // whatever WirelessAble holds.
            if (Configdoc.Init.WorkMode=="LLLSta")
            {
                ckbxAPAble.IsChecked=false;
                bordAP.IsEnabled = false;
                ckbxAPAble.IsChecked = false;
                bordAP.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA2A2A2"));
            }
            else
            {
                // Device type 2 hides the hotspot group and centres the LAN group in the 800-wide
                // grid: 260 + 280/2 = 400.
                if (GlbObj.Init.DevType == 2)
                {
                    //隐藏WIFI栏
                    bordAP.Visibility = System.Windows.Visibility.Hidden;
                    bordLanParam.Margin = new Thickness(260, 100, 0, 0);
                }
                else
                {
                    bordAP.IsEnabled = true;
                    bordAP.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                }
            }
        }
        public void RefreshSetParam()
        {
            // The DHCP choice is written before the address checks, so it is kept in
            // Configdoc.Init even when a check below throws.
            if (cmbxDHCPAble.SelectedIndex == 0) Configdoc.Init.LanDHCP = "TRUE";
            else Configdoc.Init.LanDHCP = "FALSE";
            if (StringFormat.IsIPV4(ipbxLanGate.IPAddress) == false) throw new Exception("IP地址不符合规范，请重新填写！");
            if (StringFormat.IsIPV4(ipbxLanMask.IPAddress) == false) throw new Exception("子网掩码不符合规范，请重新填写！");
            Configdoc.Init.LanIP = ipbxLanGate.IPAddress;
            Configdoc.Init.LanMASK = ipbxLanMask.IPAddress;
            // In "LLLSta" mode WirelessAble is always stored as "TRUE", since the checkbox there
            // is forced unchecked and disabled.
            if (ckbxAPAble.IsChecked == true || Configdoc.Init.WorkMode == "LLLSta")
                Configdoc.Init.WirelessAble = "TRUE"; else Configdoc.Init.WirelessAble = "FALSE";
            Configdoc.Init.ApSSID = tbxESSID.Text;
            Configdoc.Init.ApPassword = tbxPwd.Text;
        }

        /// <summary>
        /// The AP and ESSID labels are not set here, so both languages use the text declared in the
        /// XAML.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbtitle.Content = "局域网参数";
                lbLanParam.Content = "局域网";
                lbLanDHCP.Content = "DHCP服务：";
                cbxitemDHCPon.Content = "开启";
                cbxitemDHCPoff.Content = "关闭";
                lbLanGate.Content = "IP(网关)： ";
                lbLanMask.Content = "子网掩码：";

                lbhotspot.Content = "热点";
                ckbxAPAble.Content = "启用热点";
                lbPwd.Content = "密码：";
            }
            else
            {
                lbtitle.Content = "Lan Param";
                lbLanParam.Content = "LAN";
                lbLanDHCP.Content = "DHCP Service：";
                cbxitemDHCPon.Content = "Open";
                cbxitemDHCPoff.Content = "Close";
                lbLanGate.Content = "IP(Gateway)： ";
                lbLanMask.Content = "Mask：";

                lbhotspot.Content = "Hotspot";
                ckbxAPAble.Content = "Enable Hotspot";
                lbPwd.Content = "Password：";
            }

        }
        public S03LocalParam()
        {
            InitializeComponent();
            LanguangeHint();
        }
    }
}
