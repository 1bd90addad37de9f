/*
 * Edits the third-priority uplink of the gateway and writes it into the shared wanParam3 held by
 * S01NetWork.WinSelf. The constructor localizes the labels, then fills the mode list and both the
 * WiFi and the cable sub-forms from the shared NetworkObj. Setting selections there fires the
 * SelectionChanged and Checked handlers, which show the matching sub-grid and enable or blank the
 * address boxes. On Next or Back, RefreshConfigInfo first validates only the visible sub-grid
 * through ChecckFormat and then copies its fields into wanParam3. A failed check throws, so the
 * button handler shows the message and stays on this page.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.UI.MsgWin;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// PriorityMode3.xaml 的交互逻辑
    /// </summary>
    public partial class S10PriorityMode3 : Page
    {
        /// <summary>
        /// 属性参数
        /// </summary>
        public object BackPageObj;
        /// <summary>
        /// Source of every initial value on this page, taken from S01NetWork.WinSelf.NetworkObj in
        /// InintParamShow. The DHCP handlers read it again to refill the static address boxes. This
        /// page reads from it but writes only to wanParam3.
        /// </summary>
        private NetWork NetParamObj;
        /// <summary>
        /// Localized display text, fixed when the page is built. It serves both as a cmbxMode item
        /// and as the value SelectedItem is compared against, so the item text and these fields
        /// must stay identical.
        /// </summary>
        private string cableMode = MLanguage.Switch("有线", "Wired");
        private string disableMode = MLanguage.Switch("不启用", "Disable");

        /// <summary>
        /// 初始化
        /// </summary>
        public S10PriorityMode3()
        {
            InitializeComponent();
            LanguangeHint();
            // Must run after InitializeComponent because it fills the named controls, and its
            // selection changes fire the handlers wired in the XAML.
            InintParamShow();
        }

        private void LanguangeHint()
        {
            // The XAML already holds the Chinese text, so only the English case rewrites the
            // labels.
            if (MLanguage.IsChinese) return;
            else
            {
                this.lbtitle.Content = "Priority WorkMode 3:";
                // Moves the mode combo from its XAML left margin of 150 to 230, beside the longer
                // English title.
                this.cmbxMode.Margin = new Thickness(230, 23, 0, 0);
                this.lbWantitle.Content = ("WAN");
                this.lbProtocol.Content = ("Protocol:");
                this.lbWanIP.Content = ("IP Address:");
                this.lbWanMask.Content = ("Subnet Mask:");
                this.lbWanGate.Content = ("Gateway:");
                this.lbWirelessTitle.Content = ("Wireless");
                this.lbSTA.Content = ("WiFi Scan:");
                this.lbStaChanel.Content = ("Channel:");
                this.lbSecretMode.Content = ("Encryption:");
                this.lbStaSSID.Content = ("ESSID:");
                this.lbStaPwd.Content = ("Password:");
                this.btnScan.Content = "Scan";
                this.rdoDnsAuto.Content = "Auto DNS server";
                this.rdoDnsStatic.Content = "Static DNS";                
                this.clbWantitle.Content = ("WAN");
                this.clbProtocol.Content = ("Protocol:");
                this.clbWanIP.Content = ("IP address:");
                this.clbWanMask.Content = ("Subnet Mask:");
                this.clbWanGate.Content = ("Gateway:");
                this.crdoDnsAuto.Content = ("Auto DNS server");
                this.crdoDnsStatic.Content = ("Static DNS");
                this.btnBack.Content = "Back";
                this.btnNext.Content = "Next";                
            }
        }

        /// <summary>
        /// Maps the stored WorkMode code of a higher-priority uplink to the text of its cmbxMode
        /// item, so that item can be removed. "WIFI" becomes "WiFi" and "Cable" becomes the
        /// localized cableMode. Any other code throws, and because this runs inside the
        /// constructor, that exception leaves the constructor.
        /// </summary>
        private string GetShowWorkMode(string workmode)
        {
            if (workmode == "4G") return "4G";
            else if (workmode == "WIFI") return "WiFi";
            else if (workmode == "Cable") return cableMode;
            else throw new Exception("ABox工作模式异常，不符合规范");
        }

        private void InintParamShow()
        {
            NetParamObj = S01NetWork.WinSelf.NetworkObj;

            //初始化高优先级的工作模式
            cmbxMode.Items.Add("4G");
            // The four items start in this fixed order. Removing the two modes already used by
            // priorities 1 and 2 shifts the indices, so index 0 is whichever mode survives first.
            cmbxMode.Items.Add("WiFi");
            cmbxMode.Items.Add(cableMode);
            cmbxMode.Items.Add(disableMode);
            //高级别模式不显示已选择的模式
            cmbxMode.Items.Remove(GetShowWorkMode(S01NetWork.WinSelf.wanParam1.WorkMode));
            // Example: with priority 1 set to 4G and priority 2 to WIFI, both removals leave only
            // Wired and Disable, at indices 0 and 1.
            cmbxMode.Items.Remove(GetShowWorkMode(S01NetWork.WinSelf.wanParam2.WorkMode));


            // Throughout this page, index 0 means DHCP and index 1 means static in the handlers,
            // ChecckFormat and RefreshConfigInfo, so these Adds must keep this order.
            cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));
            ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));


            //WAN口模式
            //模式显示
            int value = Convert.ToInt32(NetParamObj.Priority);
            // A Priority below 7 selects index 0 and any other value selects index 1. With the
            // list from the example above, Priority 5 selects Wired and 9 selects Disable. The
            // selection fires comboBox_SelectionChanged, which is the only thing that makes a
            // sub-grid visible, since all four start Hidden.
            if (value < 7) cmbxMode.SelectedIndex = 0;
            else cmbxMode.SelectedIndex = 1;

            // The cable sub-form uses the plain IsDhcp, IPWan, Mask, Gateway and MasterDNS fields,
            // while the WiFi sub-form below uses their WiFi-suffixed counterparts.
            if (NetParamObj.IsDhcp)
            {
                // Setting the index fires ccmbxDHCP_SelectionChanged, which already disables and
                // blanks these boxes; the lines below set the same state directly.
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

            // The DNS box is filled in either case, so switching to static DNS shows the stored
            // server. Checking a radio below fires its Checked handler, which enables or disables
            // the box.
            cipbxWanDns.IPAddress = NetParamObj.MasterDNS;

            if (NetParamObj.IsAutoDns) crdoDnsAuto.IsChecked = true;
            else crdoDnsStatic.IsChecked = true;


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

            // cmbxChanel lists only channels 1 to 13. When WiFi is chosen, ChecckFormat requires a
            // selected index, so a stored channel that leaves no item selected is rejected on
            // save.
            cmbxChanel.Text = NetParamObj.StaChannel;
            cmbxSecretMode.Text = NetParamObj.StaEncryptShow;
            tbxStaSSID.Text = NetParamObj.StaName;
            tbxStaPwd.Text = NetParamObj.StaPassword;

            ipbxWanDns.IPAddress = NetParamObj.MasterDNSWiFi;

            if (NetParamObj.IsAutoDnsWiFi) rdoDnsAuto.IsChecked = true;
            else rdoDnsStatic.IsChecked = true;
        }

        /// <summary>
        /// Throws on the first invalid field of the visible sub-grid only, carrying the message the
        /// callers show. 4G and Disable have nothing to check. Address boxes are checked only when
        /// the static index 1 is chosen, so boxes blanked by DHCP are never tested.
        /// </summary>
        private void ChecckFormat()
        {
            if (this.gridWifi.Visibility == Visibility.Visible)
            {
                //静态IP模式
                if (cmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(ipbxWanIP.IPAddress))
                        throw new Exception("IP地址不符合规范，请重新填写！");

                    if (!StringFormat.IsIPV4(ipbxWanMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");

                    if (!StringFormat.IsIPV4(ipbxWanGate.IPAddress))
                        throw new Exception("默认网关不符合规范，请重新填写！");
                }

                // The DNS box is checked only with static DNS; under auto DNS its content goes
                // unchecked.
                if (rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(ipbxWanDns.IPAddress))
                        throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }

                // Only WiFi needs a channel; -1 means no item of the 1 to 13 list is selected.
                if (cmbxChanel.SelectedIndex < 0)
                    throw new Exception("WiFi信道不符合规范，请重新填写！");
            }
            else if (this.gridCable.Visibility == Visibility.Visible)
            {
                //静态IP模式
                if (ccmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(cipbxWanIP.IPAddress))
                        throw new Exception("IP地址不符合规范，请重新填写！");

                    if (!StringFormat.IsIPV4(cipbxWanMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");

                    if (!StringFormat.IsIPV4(cipbxWanGate.IPAddress))
                        throw new Exception("默认网关不符合规范，请重新填写！");
                }

                if (crdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(cipbxWanDns.IPAddress))
                        throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
            }
        }

        /// <summary>
        /// 刷新参数信息
        /// </summary>
        public void RefreshConfigInfo()
        {
            // Validation runs before any field is written, so rejected input leaves wanParam3
            // unchanged.
            this.ChecckFormat();
            if (cmbxMode.SelectedItem == null) throw new Exception(MLanguage.Switch("请选择工作模式！", "Please select a work mode!"));

            WanParam21 wParam = S01NetWork.WinSelf.wanParam3;

            // Maps the display text back to the stored codes that GetShowWorkMode reads:
            // disableMode to "Disable", "WiFi" to "WIFI", and cableMode to "Cable".
            if (cmbxMode.SelectedItem.ToString() == disableMode)
            {
                wParam.WorkMode = "Disable";
            }
            else if (cmbxMode.SelectedItem.ToString() == "4G")
            {
                // 4G and Disable set only the mode; the addressing, DNS and wireless fields in
                // wanParam3 keep their earlier values.
                wParam.WorkMode = "4G";
            }
            else if (cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                wParam.WorkMode = "WIFI";

                // With DHCP selected, these boxes were blanked by cmbxDHCP_SelectionChanged, so
                // empty strings are stored alongside IsDhcpWan true.
                wParam.IPWan = ipbxWanIP.IPAddress;
                wParam.Mask = ipbxWanMask.IPAddress;
                wParam.Gateway = ipbxWanGate.IPAddress;

                if (cmbxDHCP.SelectedIndex == 0)
                    wParam.IsDhcpWan = true;
                else
                    wParam.IsDhcpWan = false;

                wParam.StaChannel = cmbxChanel.Text;
                wParam.StaEncryptShow = cmbxSecretMode.Text;
                wParam.StaName = tbxStaSSID.Text;
                wParam.StaPassword = tbxStaPwd.Text;

                if (rdoDnsAuto.IsChecked == true)
                {
                    wParam.IsAutoDns = true;
                }
                else
                {
                    wParam.IsAutoDns = false;
                    // MasterDNS is written only for static DNS; with auto DNS the earlier value
                    // stays.
                    wParam.MasterDNS = ipbxWanDns.IPAddress;
                }
            }
            else if (cmbxMode.SelectedItem.ToString() == cableMode)
            {
                // Stores into the same wParam fields as the WiFi branch, but from the c-prefixed
                // controls and with no wireless settings.
                wParam.WorkMode = "Cable";

                wParam.IPWan = cipbxWanIP.IPAddress;
                wParam.Mask = cipbxWanMask.IPAddress;
                wParam.Gateway = cipbxWanGate.IPAddress;

                if (ccmbxDHCP.SelectedIndex == 0)
                    wParam.IsDhcpWan = true;
                else
                    wParam.IsDhcpWan = false;

                if (crdoDnsAuto.IsChecked == true)
                {
                    wParam.IsAutoDns = true;
                }
                else
                {
                    wParam.IsAutoDns = false;
                    wParam.MasterDNS = cipbxWanDns.IPAddress;
                }
            }
        }

        /// <summary>
        /// Shows exactly one of the four overlapping sub-grids, matched by item text, and hides the
        /// other three. This also decides which block ChecckFormat validates. Text matching none of
        /// the four leaves the visibility unchanged.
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
                    gridDisable.Visibility = Visibility.Hidden;
                }
                else if (cmbxMode.SelectedItem.ToString() == "WiFi")
                {
                    grid4G.Visibility = Visibility.Hidden;
                    gridWifi.Visibility = Visibility.Visible;
                    gridCable.Visibility = Visibility.Hidden;
                    gridDisable.Visibility = Visibility.Hidden;
                }
                else if (cmbxMode.SelectedItem.ToString() == cableMode)
                {
                    grid4G.Visibility = Visibility.Hidden;
                    gridWifi.Visibility = Visibility.Hidden;
                    gridCable.Visibility = Visibility.Visible;
                    gridDisable.Visibility = Visibility.Hidden;
                }
                else if (cmbxMode.SelectedItem.ToString() == disableMode)
                {
                    grid4G.Visibility = Visibility.Hidden;
                    gridWifi.Visibility = Visibility.Hidden;
                    gridCable.Visibility = Visibility.Hidden;
                    gridDisable.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Index 0 (DHCP) disables and blanks the WiFi address boxes. Index 1 refills them from the
        /// stored WiFi values in NetParamObj, not from what was typed before, so an address edited
        /// before switching to DHCP and back is lost.
        /// </summary>
        private void cmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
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
        /// Only toggles whether the WiFi DNS box can be edited. Its text stays, and ChecckFormat
        /// ignores it while auto is chosen.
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
        /// Cable counterpart of cmbxDHCP_SelectionChanged; it refills the boxes from IPWan, Mask
        /// and Gateway instead of the WiFi fields.
        /// </summary>
        private void ccmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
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

        /// <summary>
        /// Cable counterpart of rdoDnsAuto_Checked: only the editability of cipbxWanDns changes,
        /// never its text.
        /// </summary>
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

        /// <summary>
        /// Opens WiFiScanWin modally. A null result leaves every field unchanged.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WiFiScanWin win = new WiFiScanWin();
                var scan = win.ShowDialog(true);

                if (scan != null)
                {
                    // Channel and SSID come straight from the scan; the password is kept unless
                    // the network turns out to be open.
                    cmbxChanel.Text = scan.Channel.ToString();
                    tbxStaSSID.Text = scan.ESSID;

                    //数据库参数对应WEB
                    //0：WPA-PSK
                    //1：WPA2-PSK
                    //2：WPA-PSK/WPA2-PSK
                    //3：None

                    if (scan.Encryption.ToLower().Contains("mixed"))
                    {
                        // The tests run from most to least specific. A mixed entry may also
                        // contain "WPA2", and "WPA2" itself contains "WPA", so testing WPA first
                        // would pick index 0 for every WPA2 network. Example: "WPA2-PSK" fails
                        // "mixed", matches "WPA2", and gets index 1. An encryption string that
                        // matches none of the tests keeps the previous selection.
                        cmbxSecretMode.SelectedIndex = 2;
                    }
                    else if (scan.Encryption.ToUpper().Contains("WPA2"))
                    {
                        cmbxSecretMode.SelectedIndex = 1;
                    }
                    else if (scan.Encryption.ToUpper().Contains("WPA"))
                    {
                        cmbxSecretMode.SelectedIndex = 0;
                    }
                    else if (scan.Encryption.ToUpper().Contains("NONE"))
                    {
                        // Index 3 is the None item in the XAML, and an open network needs no
                        // password, so the box is cleared.
                        cmbxSecretMode.SelectedIndex = 3;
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
        /// Saves first; a validation exception skips the navigation and is shown instead.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshConfigInfo();

                S30LocalParam win = new S30LocalParam();
                // The next page gets this instance as its back target, so returning shows this
                // page with its current inputs rather than a freshly loaded one.
                win.BackPageObj = this;
                S01NetWork.WinSelf.setMenuPage.Content = win;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Back also saves and validates, so invalid input blocks going back as well as forward.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshConfigInfo();

                // BackPageObj is whichever page the creator of this one assigned.
                S01NetWork.WinSelf.setMenuPage.Content = this.BackPageObj;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
