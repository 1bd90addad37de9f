/*
 * Moves the device's WAN, wireless-client and DNS settings between the shared Configdoc.Init
 * object and the page's controls. After the constructor sets the label language, InitWinShow fills
 * the controls. It also enables, hides or moves groups according to the work mode, device type and
 * firmware version held in GlbObj.Init. RefreshSetParam then validates the edits and copies them
 * back. The protocol combobox writes WanDHCP into Configdoc.Init as soon as it changes, and
 * RefreshSetParam uses that stored value to decide whether the static addresses are checked.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S02WanParam.xaml 的交互逻辑
    /// </summary>
    public partial class S02WanParam : Page
    {
        /// <summary>
        /// Picks every caption from MLanguage.IsChinese. The two DNS radio buttons are only set in
        /// the English branch, so in Chinese they keep the text declared in the XAML.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbTitle.Content = "联网参数";
                lbWantitle.Content = "广域网";
                lbProtocol.Content = "协议：";
                icbxAutoIp.Content = "自动获取IP";
                icbxStaticIp.Content = "指定IP地址";
                lbWanIP.Content = "IP地址：  ";
                lbWanMask.Content = "子网掩码：";
                lbWanGate.Content = "默认网关：";
                lbWirelessTitle.Content = "无线";
                lbSTA.Content = "STA：";
                chbxStaAble.Content = "启用无线";
                lbStaChanel.Content = "信道：";
                lbSecretMode.Content = "加密：";
                lbStaSSID.Content = "ESSID：";
                lbStaPwd.Content = "密码：";
            }
            else
            {
                lbTitle.Content = "Wan Param";
                lbWantitle.Content = "WAN";
                lbProtocol.Content = "Protocol：";
                icbxAutoIp.Content = "DHCP";
                icbxStaticIp.Content = "Use Static IP";
                lbWanIP.Content = "IP：  ";
                lbWanMask.Content = "Mask：";
                lbWanGate.Content = "Gateway：";
                lbWirelessTitle.Content = "Wireless";
                lbSTA.Content = "STA：";
                chbxStaAble.Content = "Enable wireless";
                lbStaChanel.Content = "Channel：";
                lbSecretMode.Content = "Encryption：";
                lbStaSSID.Content = "ESSID：";
                lbStaPwd.Content = "Password：";
                rdoDnsAuto.Content = "Obtain DNS server address automatically";
                rdoDnsStatic.Content = "Static DNS";
            }
        }
        public void InitWinShow()
        {
            // Setting SelectedIndex raises cmbxDHCP_SelectionChanged only when the index changes.
            // That handler fills or clears the same boxes and picks a DNS radio button, so the
            // lines here cover the case where no event fires.
            if (Configdoc.Init.WanDHCP=="DHCP")
            {
                this.cmbxDHCP.SelectedIndex = 0;
                this.ipbxWanIP.IsEnabled = false;
                this.ipbxWanMask.IsEnabled = false;
                this.ipbxWanGate.IsEnabled = false;
                this.ipbxWanIP.IPAddress = "";
                this.ipbxWanMask.IPAddress = "";
                this.ipbxWanGate.IPAddress = "";
            }
            else
            {
                this.cmbxDHCP.SelectedIndex = 1;
                this.ipbxWanIP.IsEnabled = true;
                this.ipbxWanMask.IsEnabled = true;
                this.ipbxWanGate.IsEnabled = true;
                this.ipbxWanIP.IPAddress = Configdoc.Init.WanIP;
                this.ipbxWanMask.IPAddress=Configdoc.Init.WanMASK;
                this.ipbxWanGate.IPAddress=Configdoc.Init.WanGate;
            }
            this.cmbxChanel.Text=Configdoc.Init.StaChannel;
            this.cmbxSecretMode.Text=Configdoc.Init.StaEncryptShow;
            this.tbxStaSSID.Text=Configdoc.Init.StaSSID;
            this.tbxStaPwd.Text=Configdoc.Init.StaPassword;

            // Only work mode "LLLSta" enables the wireless group with a black border; otherwise
            // the whole group is disabled and its border is drawn from the ARGB string
            // "#FFA2A2A2".
            if (Configdoc.Init.WorkMode=="LLLSta")
            {
                bordWiress.IsEnabled = true;
                bordWiress.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                chbxStaAble.IsChecked=true;
                cmbxChanel.IsEnabled=true;
                cmbxSecretMode.IsEnabled = true;
                tbxStaSSID.IsEnabled = true;
                tbxStaPwd.IsEnabled = true;
            }
            else
            {
                bordWiress.IsEnabled = false;
                chbxStaAble.IsChecked = false;
                bordWiress.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFA2A2A2"));
            }

            if (Configdoc.Init.WorkMode == "LLLAP4G")
            {
                bordWanParmam.IsEnabled = false;
            }
            else
            {
                bordWanParmam.IsEnabled = true;
            }
            // Hidden keeps the wireless group's layout slot. The WAN group's left margin of 260
            // centres its 280 width in the 800-wide grid, since 260 + 140 = 400.
            if (GlbObj.Init.DevType == 2)
            {
                //隐藏WIFI栏
                bordWiress.Visibility = System.Windows.Visibility.Hidden;
                bordWanParmam.Margin = new Thickness(260, 100, 0, 0);
            }
            // DNS settings are shown only from DevVersion.V1_13 on. This runs after the combobox
            // above, so the radio button picked here from DNSAuto replaces the one the handler
            // checked. The stored DNS address is loaded only when DNSAuto is not "TRUE".
            if (GlbObj.Init.VersionInfo >= DevVersion.V1_13)
            {
                bordDNS.Visibility = System.Windows.Visibility.Visible;
                if (Configdoc.Init.DNSAuto=="TRUE")
                {
                    rdoDnsAuto.IsChecked = true;
                }
                else
                {
                    rdoDnsStatic.IsChecked = true;
                    ipbxWanDns.IPAddress = Configdoc.Init.MasterDNS;
                }
            }
            else
            {
                bordDNS.Visibility =System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Throws an Exception with a Chinese message at the first bad address. WanDHCP is not
        /// written here; the value set by the combobox handler decides whether the static checks
        /// run.
        /// </summary>
        public void RefreshSetParam()
        {
            if (Configdoc.Init.WanDHCP == "Static")
            {
                // All three WAN checks run before any assignment, so a bad static address leaves
                // Configdoc.Init untouched.
                if (StringFormat.IsIPV4(ipbxWanIP.IPAddress) == false) throw new Exception("IP地址不符合规范，请重新填写！");
                if (StringFormat.IsIPV4(ipbxWanMask.IPAddress) == false) throw new Exception("子网掩码不符合规范，请重新填写！");
                if (StringFormat.IsIPV4(ipbxWanGate.IPAddress) == false) throw new Exception("默认网关不符合规范，请重新填写！");
            }
            // Written in both modes; under DHCP the boxes were cleared, so empty strings are
            // stored.
            Configdoc.Init.WanIP = ipbxWanIP.IPAddress;
            Configdoc.Init.WanMASK = ipbxWanMask.IPAddress;
            Configdoc.Init.WanGate = ipbxWanGate.IPAddress;

            Configdoc.Init.StaChannel = cmbxChanel.Text;
            Configdoc.Init.StaEncryptShow = cmbxSecretMode.Text;
            Configdoc.Init.StaSSID = tbxStaSSID.Text;
            Configdoc.Init.StaPassword=tbxStaPwd.Text;

            // A bad DNS address throws only after the WAN and wireless fields above have been
            // written, so those changes stay in Configdoc.Init.
            if (GlbObj.Init.VersionInfo >= DevVersion.V1_13)
            {
                if (rdoDnsAuto.IsChecked == true)
                {
                    Configdoc.Init.DNSAuto = "TRUE";
                    // Automatic DNS always stores DNSAuto "TRUE" with this fixed MasterDNS value,
                    // ignoring the box's content.
                    Configdoc.Init.MasterDNS = "114.114.114.114";
                }
                else
                {
                    if (StringFormat.IsIPV4(ipbxWanDns.IPAddress))
                    {
                        Configdoc.Init.DNSAuto = "FALSE";
                        Configdoc.Init.MasterDNS = ipbxWanDns.IPAddress;
                    }
                    else
                    {
                        throw new Exception("DNS地址不符合规范，请重新填写！");
                    }
                }
            }
        }
        public S02WanParam()
        {
            InitializeComponent();
            LanguangeHint();
        }

        /// <summary>
        /// Index 0 selects DHCP; any other index, including -1, takes the static branch. The choice
        /// goes into Configdoc.Init at once and also fixes the DNS mode: DHCP forces automatic DNS,
        /// static forces static DNS, and the other option is locked.
        /// </summary>
        private void cmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbxDHCP.SelectedIndex==0)
            {
                Configdoc.Init.WanDHCP = "DHCP";
                this.ipbxWanIP.IsEnabled = false;
                this.ipbxWanMask.IsEnabled = false;
                this.ipbxWanGate.IsEnabled = false;
                this.ipbxWanIP.IPAddress = "";
                this.ipbxWanMask.IPAddress = "";
                this.ipbxWanGate.IPAddress = "";
                rdoDnsAuto.IsEnabled = true;
                rdoDnsAuto.IsChecked = true;
                rdoDnsStatic.IsEnabled = false;
            }
            else
            {
                Configdoc.Init.WanDHCP = "Static";
                this.ipbxWanIP.IsEnabled = true;
                this.ipbxWanMask.IsEnabled = true;
                this.ipbxWanGate.IsEnabled = true;
                // Refills the boxes from whatever Configdoc.Init holds, which is empty after a
                // save made under DHCP.
                this.ipbxWanIP.IPAddress = Configdoc.Init.WanIP;
                this.ipbxWanMask.IPAddress = Configdoc.Init.WanMASK;
                this.ipbxWanGate.IPAddress = Configdoc.Init.WanGate;

                rdoDnsStatic.IsEnabled = true;
                rdoDnsStatic.IsChecked = true;
                rdoDnsAuto.IsEnabled = false;
            }
        }

        private void CmbxDHCP_DropDownClosed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The DNS address box is editable only while the static option is checked; this handler
        /// and the next keep it in step.
        /// </summary>
        private void rdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            ipbxWanDns.IsEnabled = false;
        }

        private void rdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            ipbxWanDns.IsEnabled = true;
        }
    }
}
