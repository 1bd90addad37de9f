/*
 * Presents the network step of the setup wizard and turns the user's choices into the first WAN
 * entry of the shared network settings. The constructor applies captions, then fills the mode list
 * and both the WiFi and wired panels from the NetWork object held by S01NetWork.WinSelf. Setting
 * selections in code raises the XAML-wired handlers, which show exactly one panel and enable or
 * disable the IP and DNS boxes. On Next, ChecckFormat validates only the visible panel and
 * RefreshConfigInfo writes wanParam1 and disables wanParam2 and wanParam3. Only after that does
 * the page hand the menu frame to S30LocalParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Resource;
using BoxV2_02.UI.DevConfig.DevSet21.N01NETWork;
namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// S10PriorityMode0.xaml 的交互逻辑
    /// </summary>
    public partial class S10PriorityMode0 : Page
    {
        #region 定义属性和字段

        /// <summary>
        /// Settings taken from S01NetWork.WinSelf.NetworkObj; this page only reads it, to pre-fill
        /// the panels and to restore saved addresses when a DHCP box is switched back to static.
        /// </summary>
        private NetWork NetParamObj;

        #endregion

        #region 窗体加载

        /// <summary>
        /// The same localized string is both the wired combo item and the key compared in
        /// comboBox_SelectionChanged and RefreshConfigInfo, so the wired branch matches in either
        /// language.
        /// </summary>
        private string cableMode = MLanguage.Switch("有线", "Wired");

        public S10PriorityMode0()
        {
            // Must come first: every named control is null until the XAML is loaded, and both
            // following calls touch them.
            InitializeComponent();

            LanguangeHint();
            // Runs after the captions are set; its SelectedItem, SelectedIndex and IsChecked
            // assignments raise the selection and Checked handlers synchronously, which is what
            // makes the right panel visible on first display.
            LoadParamConfig();
        }

        /// <summary>
        /// The Chinese branch rewrites the XAML defaults, and lbtitle is left alone there because
        /// its XAML text is already Chinese. The English branch also replaces the mode caption.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbWantitle.Content = "广域网";
                lbProtocol.Content = "协议：";
                lbWanIP.Content = "IP地址：";
                lbWanMask.Content = "子网掩码：";
                lbWanGate.Content = "默认网关：";

                lbWirelessTitle.Content = "无线";
                lbSTA.Content = "WiFi扫描：";
                lbStaChanel.Content = "信道：";
                lbSecretMode.Content = "加密：";
                lbStaSSID.Content = "ESSID：";
                lbStaPwd.Content = "密码：";
                btnScan.Content = "扫描";
                rdoDnsAuto.Content = "自动获取DNS服务器地址";
                rdoDnsStatic.Content = "手动指定";

                clbWantitle.Content = "广域网";
                clbProtocol.Content = "协议：";
                clbWanIP.Content = "IP地址：";
                clbWanMask.Content = "子网掩码：";
                clbWanGate.Content = "默认网关：";
                crdoDnsAuto.Content = "自动获取DNS服务器地址";
                crdoDnsStatic.Content = "手动指定";

                btnExtendSet.Content = "高级设置";
                btnNext.Content = "下一步";
            }
            else
            {
                lbtitle.Content = "WorkMode:";
                // "WorkMode:" is wider than the Chinese caption, so the combo moves right from 110
                // to 150 to avoid overlapping it.
                cmbxMode.Margin = new Thickness(150, 23, 0, 0);

                lbWantitle.Content = "WAN";
                lbProtocol.Content = "Protocol:";
                lbWanIP.Content = "IP Address:";
                lbWanMask.Content = "Subnet Mask:";
                lbWanGate.Content = "Gateway:";

                lbWirelessTitle.Content = "Wireless";

                lbSTA.Content = "WiFi Scan:";
                lbStaChanel.Content = "Channel:";
                lbSecretMode.Content = "Encryption:";
                lbStaSSID.Content = "ESSID:";
                lbStaPwd.Content = "Password:";
                btnScan.Content = "Scan";
                rdoDnsAuto.Content = "Auto DNS server";
                rdoDnsStatic.Content = "Static DNS";

                clbWantitle.Content = "WAN";
                clbProtocol.Content = "Protocol:";
                clbWanIP.Content = "IP address:";
                clbWanMask.Content = "Subnet Mask:";
                clbWanGate.Content = "Gateway:";
                crdoDnsAuto.Content= "Auto DNS server";
                crdoDnsStatic.Content= "Static DNS";

                btnExtendSet.Content= "Advanced Set";
                btnNext.Content = "Next";
            }
        }

        /// <summary>
        /// Builds the item lists first and then applies stored values, because a selection can only
        /// be made once its item exists.
        /// </summary>
        private void LoadParamConfig()
        {
            NetParamObj = S01NetWork.WinSelf.NetworkObj;

            cmbxMode.Items.Add("4G");
            cmbxMode.Items.Add("WiFi");
            // Items are plain strings, so SelectedItem can later be compared with "4G", "WiFi" or
            // cableMode. DeviceType "2" drops the WiFi choice and "3" drops the 4G choice.
            cmbxMode.Items.Add(cableMode);
            if (AboxInfo21.Init.Basinfo.DeviceType == "2")
                cmbxMode.Items.Remove("WiFi");
            else if (AboxInfo21.Init.Basinfo.DeviceType == "3")
                cmbxMode.Items.Remove("4G");


            // Index 0 always means DHCP and index 1 static; the DHCP handlers, ChecckFormat and
            // RefreshConfigInfo test the index, not the text, so this order must be kept.
            cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            // When the WorkMode in AboxInfo21.Init.Network is "LLLSta", the scan caption, icon and
            // button are hidden; the other WiFi fields stay editable.
            if (AboxInfo21.Init.Network.WorkMode == "LLLSta")
            {
                lbSTA.Visibility = System.Windows.Visibility.Hidden;
                recWiFiIco.Visibility = System.Windows.Visibility.Hidden;
                btnScan.Visibility = System.Windows.Visibility.Hidden;
            }

            // Priority "0" picks the mode from WorkMode, and "1" to "12" pick the first link of
            // the listed order; for example, "3" (Wired→4G→WIFI) selects cableMode. If nothing
            // matches, nothing is selected and all three panels stay hidden.
            string Mode = "";
            switch (NetParamObj.Priority)
            {
                case "0":
                    if (NetParamObj.WorkMode == "LLLAP4G")
                    {
                        Mode = MLanguage.Switch("固定4G上网", "Fixed 4G WorkMode");
                        cmbxMode.SelectedItem = "4G";
                    }
                    else if (NetParamObj.WorkMode == "LLLSta")
                    {
                        Mode = MLanguage.Switch("固定WiFi上网", "Fixed WiFi WorkMode");
                        cmbxMode.SelectedItem = "WiFi";
                    }
                    else if (NetParamObj.WorkMode == "LLWAP")
                    {
                        Mode = MLanguage.Switch("固定有线上网", "Fixed Wired WorkMode");
                        cmbxMode.SelectedItem = cableMode;
                    }
                    break;
                case "1":
                    Mode = MLanguage.Switch("4G→有线→WIFI", "4G→Wired→WIFI"); cmbxMode.SelectedItem = "4G"; break;
                case "2":
                    Mode = MLanguage.Switch("4G→WIFI→有线", "4G→WIFI→Wired"); cmbxMode.SelectedItem = "4G"; break;
                case "3":
                    Mode = MLanguage.Switch("有线→4G→WIFI", "Wired→4G→WIFI"); cmbxMode.SelectedItem = cableMode; break;
                case "4":
                    Mode = MLanguage.Switch("有线→WIFI→4G", "Wired→WIFI→4G"); cmbxMode.SelectedItem = cableMode; break;
                case "5":
                    Mode = MLanguage.Switch("WIFI→4G→有线", "WIFI→4G→Wired"); cmbxMode.SelectedItem = "WiFi"; break;
                case "6":
                    Mode = MLanguage.Switch("WIFI→有线→4G", "WIFI→Wired→4G"); cmbxMode.SelectedItem = "WiFi"; break;
                case "7":
                    Mode = MLanguage.Switch("4G→WIFI", "4G→WIFI"); cmbxMode.SelectedItem = "4G"; break;
                case "8":
                    Mode = MLanguage.Switch("WIFI→4G", "WIFI→4G"); cmbxMode.SelectedItem = "WiFi"; break;
                case "9":
                    Mode = MLanguage.Switch("4G→有线", "4G→Wired"); cmbxMode.SelectedItem = "4G"; break;
                case "10":
                    Mode = MLanguage.Switch("有线→4G", "Wired→4G"); cmbxMode.SelectedItem = cableMode; break;
                case "11":
                    Mode = MLanguage.Switch("WIFI→有线", "WIFI→Wired"); cmbxMode.SelectedItem = "WiFi"; break;
                case "12":
                    Mode = MLanguage.Switch("有线→WIFI", "Wired→WIFI"); cmbxMode.SelectedItem = cableMode; break;
            }

            // Wired panel: under DHCP the address boxes are disabled and blanked; under static
            // they are enabled and hold the saved wired addresses. The index assignment also
            // raises ccmbxDHCP_SelectionChanged, which applies the same states.
            if (NetParamObj.IsDhcp)
            {
                ccmbxDHCP.SelectedIndex = 0;
                cipbxWanIP.IsEnabled = false;
                cipbxWanMask.IsEnabled = false;
                cipbxWanGate.IsEnabled = false;
                cipbxWanIP.IPAddress = "";
                cipbxWanMask.IPAddress = "";
                cipbxWanGate.IPAddress = "";
            }
            else
            {
                ccmbxDHCP.SelectedIndex = 1;
                cipbxWanIP.IsEnabled = true;
                cipbxWanMask.IsEnabled = true;
                cipbxWanGate.IsEnabled = true;
                cipbxWanIP.IPAddress = NetParamObj.IPWan;
                cipbxWanMask.IPAddress = NetParamObj.Mask;
                cipbxWanGate.IPAddress = NetParamObj.Gateway;
            }
            // The DNS box is filled in either case; checking a radio raises its Checked handler,
            // which sets whether the box is editable.
            cipbxWanDns.IPAddress = NetParamObj.MasterDNS;
            if (NetParamObj.IsAutoDns)
                crdoDnsAuto.IsChecked = true;
            else
                crdoDnsStatic.IsChecked = true;

            // WiFi panel, set the same way as the wired one but from the WiFi-specific fields.
            if (NetParamObj.IsDhcpWiFi)
            {
                cmbxDHCP.SelectedIndex = 0;
                ipbxWanIP.IsEnabled = false;
                ipbxWanMask.IsEnabled = false;
                ipbxWanGate.IsEnabled = false;
                ipbxWanIP.IPAddress = "";
                ipbxWanMask.IPAddress = "";
                ipbxWanGate.IPAddress = "";
            }
            else
            {
                cmbxDHCP.SelectedIndex = 1;
                ipbxWanIP.IsEnabled = true;
                ipbxWanMask.IsEnabled = true;
                ipbxWanGate.IsEnabled = true;
                ipbxWanIP.IPAddress = NetParamObj.IPWanWiFi;
                ipbxWanMask.IPAddress = NetParamObj.MaskWiFi;
                ipbxWanGate.IPAddress = NetParamObj.GatewayWiFi;
            }
            // Channel and encryption are restored by text, so a stored value must equal an item's
            // content, such as "6" or "WPA2-PSK", to be shown.
            cmbxChanel.Text = NetParamObj.StaChannel;
            cmbxSecretMode.Text = NetParamObj.StaEncryptShow;
            tbxStaSSID.Text = NetParamObj.StaName;
            tbxStaPwd.Text = NetParamObj.StaPassword;

            ipbxWanDns.IPAddress = NetParamObj.MasterDNSWiFi;
            if (NetParamObj.IsAutoDnsWiFi)
                rdoDnsAuto.IsChecked = true;
            else
                rdoDnsStatic.IsChecked = true;
        }

        #endregion

        #region 参数处理
        /// <summary>
        /// Shows exactly one of the three panels; which panel is visible is later the switch
        /// ChecckFormat uses to pick what to validate.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxMode.SelectedItem.ToString() == "4G")
                {
                    grid4G.Visibility = Visibility.Visible;
                    gridWifi.Visibility = Visibility.Hidden;
                    gridCable.Visibility = Visibility.Hidden;
                }
                else if (cmbxMode.SelectedItem.ToString() == "WiFi")
                {
                    grid4G.Visibility = Visibility.Hidden;
                    gridWifi.Visibility = Visibility.Visible;
                    gridCable.Visibility = Visibility.Hidden;
                }
                else if (cmbxMode.SelectedItem.ToString() == cableMode)
                {
                    grid4G.Visibility = Visibility.Hidden;
                    gridWifi.Visibility = Visibility.Hidden;
                    gridCable.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Index 0 (DHCP) disables and blanks the WiFi address boxes; index 1 re-enables them and
        /// reloads the saved WiFi addresses. Going DHCP then static therefore brings back the
        /// stored values, not anything typed before.
        /// </summary>
        private void cmbxDHCP_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxDHCP.SelectedIndex == 0)
                {
                    ipbxWanIP.IsEnabled = false;
                    ipbxWanMask.IsEnabled = false;
                    ipbxWanGate.IsEnabled = false;
                    ipbxWanIP.IPAddress = "";
                    ipbxWanMask.IPAddress = "";
                    ipbxWanGate.IPAddress = "";
                }
                else
                {
                    ipbxWanIP.IsEnabled = true;
                    ipbxWanMask.IsEnabled = true;
                    ipbxWanGate.IsEnabled = true;
                    ipbxWanIP.IPAddress = NetParamObj.IPWanWiFi;
                    ipbxWanMask.IPAddress = NetParamObj.MaskWiFi;
                    ipbxWanGate.IPAddress = NetParamObj.GatewayWiFi;

                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only Checked is handled: the two radios share a group, so checking one unchecks the
        /// other, and that one's own Checked handler sets the box state.
        /// </summary>
        private void rdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void rdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ipbxWanDns.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Wired counterpart of cmbxDHCP_SelectionChanged, restoring IPWan, Mask and Gateway
        /// instead of the WiFi fields.
        /// </summary>
        private void ccmbxDHCP_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ccmbxDHCP.SelectedIndex == 0)
                {
                    cipbxWanIP.IsEnabled = false;
                    cipbxWanMask.IsEnabled = false;
                    cipbxWanGate.IsEnabled = false;
                    cipbxWanIP.IPAddress = "";
                    cipbxWanMask.IPAddress = "";
                    cipbxWanGate.IPAddress = "";
                }
                else
                {
                    cipbxWanIP.IsEnabled = true;
                    cipbxWanMask.IsEnabled = true;
                    cipbxWanGate.IsEnabled = true;
                    cipbxWanIP.IPAddress = NetParamObj.IPWan;
                    cipbxWanMask.IPAddress = NetParamObj.Mask;
                    cipbxWanGate.IPAddress = NetParamObj.Gateway;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void crdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void crdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cipbxWanDns.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 按钮事件

        /// <summary>
        /// Opens the scan window modally; a null result leaves every field as it was.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BoxV2_02.UI.MsgWin.WiFiScanWin win = new MsgWin.WiFiScanWin();
                var res = win.ShowDialog(true);
                if (res != null)
                {
                    cmbxChanel.Text = res.Channel.ToString();
                    tbxStaSSID.Text = res.ESSID;
                    // The order of the tests matters: "mixed" is checked first, and WPA2 before
                    // WPA because "WPA2" also contains "WPA". For example, "WPA2PSK" gives index
                    // 1, matching the XAML item order WPA-PSK, WPA2-PSK, WPA/WPA2 Mixed, None. An unmatched
                    // value keeps the previous choice.
                    if (res.Encryption.ToLower().Contains("mixed"))
                    {
                        cmbxSecretMode.SelectedIndex = 2;
                    }
                    else if (res.Encryption.ToUpper().Contains("WPA2"))
                    {
                        cmbxSecretMode.SelectedIndex = 1;
                    }
                    else if (res.Encryption.ToUpper().Contains("WPA"))
                    {
                        cmbxSecretMode.SelectedIndex = 0;
                    }
                    else if (res.Encryption.ToUpper().Contains("NONE"))
                    {
                        cmbxSecretMode.SelectedIndex = 3;
                        // An open network needs no password, so any earlier one is cleared.
                        tbxStaPwd.Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reports the first invalid entry by throwing an Exception whose message the caller shows.
        /// Address boxes are checked only for static IP and the DNS box only for a manual DNS; the
        /// 4G panel has nothing to check.
        /// </summary>
        private void ChecckFormat()
        {
            if (this.gridWifi.Visibility == Visibility.Visible)
            {
                if (this.cmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(ipbxWanIP.IPAddress)) throw new Exception("IP地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxWanMask.IPAddress)) throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxWanGate.IPAddress)) throw new Exception("默认网关不符合规范，请重新填写！");
                }
                if (this.rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(ipbxWanDns.IPAddress)) throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
                // The channel is required for WiFi whether DHCP or static is chosen; -1 means no
                // item is selected.
                if (cmbxChanel.SelectedIndex < 0) throw new Exception("WiFi信道不符合规范，请重新填写！");
            }
            else if (this.gridCable.Visibility == Visibility.Visible)
            {
                if (this.ccmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(cipbxWanIP.IPAddress)) throw new Exception("IP地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(cipbxWanMask.IPAddress)) throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(cipbxWanGate.IPAddress)) throw new Exception("默认网关不符合规范，请重新填写！");
                }
                if (this.crdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(cipbxWanDns.IPAddress)) throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
            }
        }

        /// <summary>
        /// Validates before changing anything, so invalid input throws out of here with wanParam1,
        /// wanParam2 and wanParam3 untouched.
        /// </summary>
        public void RefreshConfigInfo()
        {
            ChecckFormat();
            if (cmbxMode.SelectedItem == null) throw new Exception(MLanguage.Switch("请选择工作模式！", "Please select a work mode!"));
            //初始化网络参数
            S01NetWork.WinSelf.wanParam2.WorkMode = "Disable";
            S01NetWork.WinSelf.wanParam3.WorkMode = "Disable";
            // Every mode is written to wanParam1 alone, after the other two have been set to
            // "Disable".
            WanParam21 config = S01NetWork.WinSelf.wanParam1;
            if (cmbxMode.SelectedItem.ToString() == "4G")
            {
                // For 4G only the mode is written; the address, WiFi and DNS values already on
                // config are left as they were.
                config.WorkMode = "4G";
            }
            else if (cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                config.WorkMode = "WIFI";

                // Copied even under DHCP; in that case they are the blank strings left by the DHCP
                // handler.
                config.IPWan = ipbxWanIP.IPAddress;
                config.Mask = ipbxWanMask.IPAddress;
                config.Gateway = ipbxWanGate.IPAddress;
                if (cmbxDHCP.SelectedIndex == 0)
                    config.IsDhcpWan = true;
                else
                    config.IsDhcpWan = false;
                config.StaChannel = cmbxChanel.Text;
                config.StaEncryptShow = cmbxSecretMode.Text;
                config.StaName = tbxStaSSID.Text;
                config.StaPassword = tbxStaPwd.Text;
                // With automatic DNS, MasterDNS is not written, so config keeps whatever value it
                // had before.
                if (rdoDnsAuto.IsChecked == true)
                    config.IsAutoDns = true;
                else
                {
                    config.IsAutoDns = false;
                    config.MasterDNS = ipbxWanDns.IPAddress;
                }
            }
            else if (cmbxMode.SelectedItem.ToString() == cableMode)
            {
                // Same steps as the WiFi branch but from the wired controls, with no channel,
                // encryption, name or password.
                config.WorkMode = "Cable";

                config.IPWan = cipbxWanIP.IPAddress;
                config.Mask = cipbxWanMask.IPAddress;
                config.Gateway = cipbxWanGate.IPAddress;
                if (ccmbxDHCP.SelectedIndex == 0)
                    config.IsDhcpWan = true;
                else
                    config.IsDhcpWan = false;
                if (crdoDnsAuto.IsChecked == true)
                    config.IsAutoDns = true;
                else
                {
                    config.IsAutoDns = false;
                    config.MasterDNS = cipbxWanDns.IPAddress;
                }
            }
        }

        /// <summary>
        /// Opens S00LoginParam modally; nothing from it is read back into this page.
        /// </summary>
        private void BtnExtendSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                S00LoginParam win = new S00LoginParam();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// A validation failure from RefreshConfigInfo lands in the catch, so the message is shown
        /// and the page stays. On success S30LocalParam replaces this page, with BackPageObj
        /// keeping this instance and its entries for returning.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshConfigInfo();
                S30LocalParam ui = new S30LocalParam();
                ui.BackPageObj = this;
                S01NetWork.WinSelf.setMenuPage.Content = ui;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
    }
}
