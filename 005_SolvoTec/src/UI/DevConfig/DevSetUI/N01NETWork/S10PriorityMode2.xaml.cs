/*
 * Lets the user choose and configure the second-priority link, then writes the choice into the
 * shared wanParam2 before moving to another wizard page. The constructor localizes the labels and
 * loads the saved values from S01NetWork.WinSelf.NetworkObj. Those loads fire the selection and
 * radio handlers, which show the right panel and enable or clear the address boxes. Back and Next
 * both call RefreshConfigInfo, which validates the visible panel first and throws before writing
 * anything if an entry is bad. The handlers catch that exception and show its message with
 * MsgHint, so the page stays put when input is invalid.
 */
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Resource.ControlSelf;
using SolvoTec.UI.MsgWin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork
{
    /// <summary>
    /// S10PriorityMode2.xaml 的交互逻辑
    /// </summary>
    public partial class S10PriorityMode2 : Page
    {
        /// <summary>
        /// Page to return to on Back, set by whichever page created this one; pages created here
        /// get this instance, so returning shows this page with its entries intact.
        /// </summary>
        public object BackPageObj;
        /// <summary>
        /// Saved network settings, used only as the source of initial and restored field values;
        /// edits are written to wanParam2, never back to this object.
        /// </summary>
        private SolvoTec.Business.ConfigDoc.NetWork NetParamObj;

        /// <summary>
        /// Display texts depend on the language, so every comparison against the mode list uses
        /// these fields instead of literals; the stored tokens ("Cable", "Disable") stay fixed.
        /// </summary>
        private string cableMode = MLanguage.Switch("有线", "Wired");
        private string disableMode = MLanguage.Switch("不启用", "Disable");

        /// <summary>
        /// The order matters: controls must exist before LanguangeHint relabels them, and
        /// InintParamShow runs last so its selections trigger the handlers that set visibility and
        /// enabled states.
        /// </summary>
        public S10PriorityMode2()
        {
            InitializeComponent();
            LanguangeHint();
            InintParamShow();
        }

        #region 初始化界面
        /// <summary>
        /// The XAML text is Chinese, so nothing changes when MLanguage.IsChinese is true; otherwise
        /// every visible label and button is replaced with English text.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;
            lbtitle.Content = "Priority WorkMode 2:";
            // The English title is wider, so the mode combo moves right from the XAML left margin
            // of 170 to 230.
            cmbxMode.Margin = new Thickness(230, 23, 0, 0);
            //第一页
            lbWantitle.Content = "WAN";
            lbProtocol.Content = "Protocol:";
            lbWanIP.Content = "IP Address:";
            lbWanMask.Content = "Subnet Mask:";
            lbWanGate.Content = "Gateway:";
            //第二页
            lbWirelessTitle.Content = "Wireless";
            lbSTA.Content = "WiFi Scan:";
            lbStaChanel.Content = "Channel:";
            lbSecretMode.Content = "Encryption:";
            lbStaSSID.Content = "ESSID:";
            lbStaPwd.Content = "Password:";
            btnScan.Content = "Scan";
            rdoDnsAuto.Content = "Auto DNS server";
            rdoDnsStatic.Content = "Static DNS";
            //第三页
            clbWantitle.Content = "WAN";
            clbProtocol.Content = "Protocol:";
            clbWanIP.Content = "IP address:";
            clbWanMask.Content = "Subnet Mask:";
            clbWanGate.Content = "Gateway:";
            crdoDnsAuto.Content = "Auto DNS server";
            crdoDnsStatic.Content = "Static DNS";
            //第四页
            btnBack.Content = "Back";
            btnNext.Content = "Next";
        }


        private void InintParamShow()
        {
            // Reads the shared object held by S01NetWork.WinSelf, so the values reflect whatever
            // earlier wizard steps left there.
            NetParamObj = S01NetWork.WinSelf.NetworkObj;
            //工作模式初始化
            cmbxMode.Items.Add("4G");
            cmbxMode.Items.Add("WiFi");
            cmbxMode.Items.Add(cableMode);
            // Disable is never removed, so the list always keeps at least one entry. The checks
            // that follow drop WiFi when DeviceType is "2" and 4G when it is "3". They also drop
            // whichever mode wanParam1 already uses, mapping its stored "WIFI" and "Cable" tokens
            // to the display texts.
            cmbxMode.Items.Add(disableMode);
            //根据模块类型移除不支持的工作模式
            if (AboxInfo.Init.Basinfo.DeviceType == "2")
                cmbxMode.Items.Remove("WiFi");
            else if (AboxInfo.Init.Basinfo.DeviceType == "3")
                cmbxMode.Items.Remove("4G");
            //已经是自身不可用的工作模式则移除
            if (S01NetWork.WinSelf.wanParam1.WorkMode == "4G")
                cmbxMode.Items.Remove("4G");
            else if (S01NetWork.WinSelf.wanParam1.WorkMode == "WIFI")
                cmbxMode.Items.Remove("WiFi");
            else if (S01NetWork.WinSelf.wanParam1.WorkMode == "Cable")
                cmbxMode.Items.Remove(cableMode);
            //协议初始化
            cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            // Both panels list DHCP at index 0 and static IP at index 1; the handlers and
            // RefreshConfigInfo rely on those indexes.
            cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));
            ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            // Snapshot of the remaining items, so a saved priority pointing at a removed mode
            // leaves the selection empty instead of selecting an absent item.
            List<string> ValueList = new List<string>();
            foreach (var item in cmbxMode.Items)
            {
                ValueList.Add(item.ToString());
            }
            // Each Priority code picks one mode to show. For example, "5" selects 4G, but only
            // when 4G is still in the list; an unknown code selects nothing.
            switch (NetParamObj.Priority)
            {
                case "0":
                    cmbxMode.SelectedItem = disableMode;
                    break;
                case "1":
                    if (ValueList.Contains(cableMode))
                        cmbxMode.SelectedItem = cableMode;
                    break;
                case "2":
                    if (ValueList.Contains("WiFi"))
                        cmbxMode.SelectedItem = "WiFi";
                    break;
                case "3":
                    if (ValueList.Contains("4G"))
                        cmbxMode.SelectedItem = "4G";
                    break;
                case "4":  //优先级1和2相同时，优先级1的进行显示
                    if (ValueList.Contains("WiFi"))
                        cmbxMode.SelectedItem = "WiFi";
                    break;
                case "5":  //优先级1和2相同时，优先级1的进行显示
                    if (ValueList.Contains("4G"))
                        cmbxMode.SelectedItem = "4G";
                    break;
                case "6":  //优先级1和3相同时，优先级1的进行显示
                    if (ValueList.Contains(cableMode))
                        cmbxMode.SelectedItem = cableMode;
                    break;
                case "7":  //优先级2和3相同时，优先级2的进行显示
                    if (ValueList.Contains("WiFi"))
                        cmbxMode.SelectedItem = "WiFi";
                    break;
                case "8":  //优先级2和3相同时，优先级2的进行显示
                    if (ValueList.Contains("4G"))
                        cmbxMode.SelectedItem = "4G";
                    break;
                case "9":  //优先级1、2、3相同时，优先级1的进行显示
                    if (ValueList.Contains(cableMode))
                        cmbxMode.SelectedItem = cableMode;
                    break;
                case "10":  //优先级1、2、3相同时，优先级1的进行显示
                    if (ValueList.Contains("4G"))
                        cmbxMode.SelectedItem = "4G";
                    break;
                case "11":  //优先级1、2、3相同时，优先级1的进行显示
                    if (ValueList.Contains(cableMode))
                        cmbxMode.SelectedItem = cableMode;
                    break;
                case "12":  //优先级1、2、3相同时，优先级1的进行显示
                    if (ValueList.Contains("WiFi"))
                        cmbxMode.SelectedItem = "WiFi";
                    break;
            }
            // Fallback when no case matched or the mode was removed: the first remaining item is
            // chosen. Example: Priority "3" on DeviceType "3" lost 4G, so index 0 is selected.
            if (cmbxMode.SelectedIndex < 0)
                cmbxMode.SelectedIndex = 0;
            //第三界面
            if (NetParamObj.IsDhcp)
            {
                // Setting the index also fires ccmbxDHCP_SelectionChanged, which applies the same
                // enabled and cleared state.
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
                // Static IP: the saved wired addresses fill the editable boxes.
                ccmbxDHCP.SelectedIndex = 1;
                cipbxWanIP.IsEnabled = true;
                cipbxWanMask.IsEnabled = true;
                cipbxWanGate.IsEnabled = true;
                cipbxWanIP.IPAddress = NetParamObj.IPWan;
                cipbxWanMask.IPAddress = NetParamObj.Mask;
                cipbxWanGate.IPAddress = NetParamObj.Gateway;
            }
            // The DNS box is filled even when auto DNS is chosen, so switching to static later
            // shows the saved server.
            cipbxWanDns.IPAddress = NetParamObj.MasterDNS;
            // Checking a radio fires its Checked handler, which sets whether the DNS box is
            // enabled.
            if (NetParamObj.IsAutoDns)
                crdoDnsAuto.IsChecked = true;
            else
                crdoDnsStatic.IsChecked = true;
            //第二界面
            if (NetParamObj.IsDhcpWiFi)
            {
                // The WiFi panel reads the separate *WiFi fields, so wired and WiFi settings load
                // independently.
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
            // Channel and encryption are set through Text, matched against the fixed XAML items;
            // ChecckFormat later rejects the step if no channel item is selected.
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

        /// <summary>
        /// 检查是否存在格式错误
        /// </summary>
        private void ChecckFormat()
        {
            // Only the visible panel is validated; 4G and Disable have no inputs, so they always
            // pass. Each failure throws with a user-facing message and stops at the first bad
            // field.
            if (gridWifi.Visibility == Visibility.Visible)
            {
                // Address fields are checked only for static IP, since DHCP leaves them empty.
                if (cmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(ipbxWanIP.IPAddress))
                        throw new Exception("IP地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxWanMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxWanGate.IPAddress))
                        throw new Exception("默认网关不符合规范，请重新填写！");
                }
                // IsChecked.Value assumes one radio of the group has been checked, which
                // InintParamShow ensures.
                if (rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(ipbxWanDns.IPAddress))
                        throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
                // Channel is the only WiFi field required here; SSID, encryption and password are
                // not checked.
                if (cmbxChanel.SelectedIndex < 0)
                    throw new Exception("WiFi信道不符合规范，请重新填写！");
            }
            else if (gridCable.Visibility == Visibility.Visible)
            {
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
        /// Validates first, so a throw leaves wanParam2 untouched. Only the fields of the selected
        /// mode are written; other fields of wanParam2 keep their earlier values.
        /// </summary>
        public void RefreshConfigInfo()
        {
            //检查是否存在格式错误
            ChecckFormat();
            if (cmbxMode.SelectedItem == null) throw new Exception(MLanguage.Switch("请选择工作模式！", "Please select a work mode!"));
            //刷新
            WanParam21 wanParam = S01NetWork.WinSelf.wanParam2;
            // Modes are matched by display text and then stored as language-independent tokens.
            if (cmbxMode.SelectedItem.ToString() == disableMode)
            {
                wanParam.WorkMode = "Disable";
                // Disabling the second priority also disables the third, because Next then skips
                // the third-priority page.
                S01NetWork.WinSelf.wanParam3.WorkMode = "Disable";
            }
            else if (cmbxMode.SelectedItem.ToString() == "4G")
            {
                // 4G has no settings on this page, so only the mode token is stored.
                wanParam.WorkMode = "4G";
            }
            else if (cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                wanParam.WorkMode = "WIFI";
                // Addresses are copied even under DHCP, where the handler has already cleared them
                // to empty strings.
                wanParam.IPWan = ipbxWanIP.IPAddress;
                wanParam.Mask = ipbxWanMask.IPAddress;
                wanParam.Gateway = ipbxWanGate.IPAddress;
                // Index 0 is DHCP, as set up in InintParamShow.
                if (cmbxDHCP.SelectedIndex == 0)
                    wanParam.IsDhcpWan = true;
                else
                    wanParam.IsDhcpWan = false;
                wanParam.StaChannel = cmbxChanel.Text;
                wanParam.StaEncryptShow = cmbxSecretMode.Text;
                wanParam.StaName = tbxStaSSID.Text;
                wanParam.StaPassword = tbxStaPwd.Text;
                // With auto DNS, MasterDNS keeps its earlier value instead of being overwritten.
                if (rdoDnsAuto.IsChecked == true)
                {
                    wanParam.IsAutoDns = true;
                }
                else
                {
                    wanParam.IsAutoDns = false;
                    wanParam.MasterDNS = ipbxWanDns.IPAddress;
                }
            }
            else if (cmbxMode.SelectedItem.ToString() == cableMode)
            {
                // The wired branch writes the same wanParam2 fields as WiFi, taken from the wired
                // panel's controls.
                wanParam.WorkMode = "Cable";
                wanParam.IPWan = cipbxWanIP.IPAddress;
                wanParam.Mask = cipbxWanMask.IPAddress;
                wanParam.Gateway = cipbxWanGate.IPAddress;
                if (ccmbxDHCP.SelectedIndex == 0)
                    wanParam.IsDhcpWan = true;
                else
                    wanParam.IsDhcpWan = false;

                // Same DNS rule as WiFi: MasterDNS is written only when static DNS is selected.
                if (crdoDnsAuto.IsChecked == true)
                {
                    wanParam.IsAutoDns = true;
                }
                else
                {
                    wanParam.IsAutoDns = false;
                    wanParam.MasterDNS = cipbxWanDns.IPAddress;
                }
            }
        }
        #endregion 初始化界面





        #region 自身控件事件
        /// <summary>
        /// Makes exactly one of the four panels visible to match the selected mode; ChecckFormat
        /// uses this visibility to decide what to validate.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem can be null while items change, and ToString would then throw; the
            // catch shows the message instead of crashing the page.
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

        #endregion 自身控件事件







        /// <summary>
        /// Switching the WiFi panel to DHCP empties and locks the address boxes.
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
                    // Switching back to static refills from the saved WiFi settings, not from
                    // earlier edits on this page.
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
        /// Auto DNS only locks the WiFi DNS box and leaves its text unchanged.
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
        /// Wired counterpart of cmbxDHCP_SelectionChanged, using the non-WiFi saved fields.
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
                    // Example: typing an address, switching to DHCP and back restores
                    // NetParamObj.IPWan, not the typed text.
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
        /// Wired DNS radios toggle only cipbxWanDns, separate from the WiFi group.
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
        /// Fills the WiFi fields from a network the user picks in a modal scan dialog.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WiFiScanWin winDialog = new WiFiScanWin();
                // A null result leaves every field unchanged.
                WiFiScan scanResult = winDialog.ShowDialog(true);
                if (scanResult != null)
                {
                    cmbxChanel.Text = scanResult.Channel.ToString();
                    tbxStaSSID.Text = scanResult.ESSID;
                    // Tests run in a set order because the texts overlap: a mixed entry usually
                    // also contains WPA2, and WPA2 contains WPA. Example: "WPA/WPA2-PSK Mixed"
                    // gives index 2, the Mixed item.
                    if (scanResult.Encryption.ToLower().Contains("mixed"))
                    {
                        cmbxSecretMode.SelectedIndex = 2;
                    }
                    else if (scanResult.Encryption.ToUpper().Contains("WPA2"))
                    {
                        // The indexes follow the XAML item order: 0 WPA-PSK, 1 WPA2-PSK, 2 Mixed,
                        // 3 NONE; unmatched texts keep the current selection.
                        cmbxSecretMode.SelectedIndex = 1;
                    }
                    else if (scanResult.Encryption.ToUpper().Contains("WPA"))
                    {
                        cmbxSecretMode.SelectedIndex = 0;
                    }
                    else if (scanResult.Encryption.ToUpper().Contains("NONE"))
                    {
                        cmbxSecretMode.SelectedIndex = 3;
                        // An open network needs no password, so any stale one is cleared.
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
        /// Saves first; if validation throws, the catch shows the message and navigation does not
        /// happen.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //refresh
                RefreshConfigInfo();
                // The third-priority page is shown only for DeviceType "1" with a mode other than
                // Disable; otherwise the wizard goes straight to S30LocalParam.
                if (cmbxMode.SelectedItem.ToString() == disableMode || AboxInfo.Init.Basinfo.DeviceType != "1")
                {
                    S30LocalParam next = new S30LocalParam();
                    // The next page keeps a reference to this instance so Back can return to it
                    // unchanged.
                    next.BackPageObj = this;
                    S01NetWork.WinSelf.setMenuPage.Content = next;
                }
                else
                {
                    S10PriorityMode3 next = new S10PriorityMode3();
                    next.BackPageObj = this;
                    S01NetWork.WinSelf.setMenuPage.Content = next;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Back also validates and saves, so invalid entries block going back as well as forward.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //refresh
                RefreshConfigInfo();
                //切换跳转
                S01NetWork.WinSelf.setMenuPage.Content = BackPageObj;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
