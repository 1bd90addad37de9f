/*
 * Lets the user pick and set up the first-priority uplink, starting from the device's saved
 * network settings on the shared S01NetWork window and writing the choice into that window's
 * wanParam1. The constructor sets the label language first, then fills the mode, protocol and DNS
 * controls from NetworkObj. Filling those controls fires the selection and Checked handlers, and
 * those handlers are what show the matching panel and enable or disable the IP and DNS boxes. Next
 * validates only the panel on screen, copies its fields into wanParam1 and swaps in
 * S10PriorityMode2. Every handler catches its own exceptions and shows the message through
 * MsgHint.
 */
#pragma warning disable SA1649 // File name should match first type name
namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using SolvoTec.Business.ConfigDoc;
    using SolvoTec.Resource.ControlSelf;

    /// <summary>
    /// Interaction logic for S10PriorityMode1.xaml
    /// </summary>
    public partial class S10PriorityMode1 : Page
    {
        /// <summary>
        /// Reference to the shared saved settings taken from S01NetWork. It fills the form at load
        /// and refills the static boxes when a protocol combo goes back to static. Nothing in this
        /// class writes to it.
        /// </summary>
        private NetWork NetParamObj;
        /// <summary>
        /// The wired combo item is found by this exact localized text, unlike the fixed "5G" and
        /// "WiFi" items. The same field is used both to add the item and in every comparison, so
        /// the two always match.
        /// </summary>
        private string cableMode = MLanguage.Switch("有线", "Wired");

        /// <summary>
        /// Order matters. Labels are set first. LoadParamConfig then adds items and selects them,
        /// and those selections raise the handlers that pick the visible panel and set which boxes
        /// are enabled.
        /// </summary>
        public S10PriorityMode1()
        {
            this.InitializeComponent();
            this.LanguangeHint();
            this.LoadParamConfig();
        }

        /// <summary>
        /// 语言显示
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbtitle.Content = "优先上网方式1:";
                this.lbhint.Content = "当前上网方式：";
                // This text is only a placeholder. LoadParamConfig replaces it with the saved
                // priority order straight after.
                this.tbkNetMode.Text = "固定方式上网";

                this.lbWantitle.Content = "广域网";
                this.lbProtocol.Content = "协议：";
                this.lbWanIP.Content = "IP地址：";
                this.lbWanMask.Content = "子网掩码：";
                this.lbWanGate.Content = "默认网关：";

                this.lbWirelessTitle.Content = "无线";
                this.lbSTA.Content = "WiFi扫描：";
                this.lbStaChanel.Content = "信道：";
                this.lbSecretMode.Content = "加密：";
                this.lbStaSSID.Content = "ESSID：";
                this.lbStaPwd.Content = "密码：";
                this.btnScan.Content = "扫描";
                this.rdoDnsAuto.Content = "自动获取DNS服务器地址";
                this.rdoDnsStatic.Content = "手动指定";

                this.clbWantitle.Content = "广域网";
                this.clbProtocol.Content = "协议：";
                this.clbWanIP.Content = "IP地址：";
                this.clbWanMask.Content = "子网掩码：";
                this.clbWanGate.Content = "默认网关：";
                this.crdoDnsAuto.Content = "自动获取DNS服务器地址";
                this.crdoDnsStatic.Content = "手动指定";
                this.btnExtendSet.Content = "高级设置";
                this.btnNext.Content = "下一步";
            }
            else
            {
                this.lbtitle.Content = "Priority WorkMode 1:";
                // The English title is longer, so the mode combo moves right from its XAML left
                // margin of 170 to 230 to stay clear of the label.
                this.cmbxMode.Margin = new Thickness(230, 23, 0, 0);
                this.lbhint.Content = "Current WorkMode:";
                this.tbkNetMode.Text = "Fixed Internet Access";

                this.lbWantitle.Content = "WAN";
                this.lbProtocol.Content = "Protocol:";
                this.lbWanIP.Content = "IP Address:";
                this.lbWanMask.Content = "Subnet Mask:";
                this.lbWanGate.Content = "Gateway:";

                this.lbWirelessTitle.Content = "Wireless";
                this.lbSTA.Content = "WiFi Scan:";
                this.lbStaChanel.Content = "Channel:";
                this.lbSecretMode.Content = "Encryption:";
                this.lbStaSSID.Content = "ESSID:";
                this.lbStaPwd.Content = "Password:";
                this.btnScan.Content = "Scan";
                this.rdoDnsAuto.Content = "Auto DNS server";
                this.rdoDnsStatic.Content = "Static DNS";

                this.clbWantitle.Content = "WAN";
                this.clbProtocol.Content = "Protocol:";
                this.clbWanIP.Content = "IP address:";
                this.clbWanMask.Content = "Subnet Mask:";
                this.clbWanGate.Content = "Gateway:";
                this.crdoDnsAuto.Content = "Auto DNS server";
                this.crdoDnsStatic.Content = "Static DNS";

                this.btnExtendSet.Content = "Advanced Set";
                this.btnNext.Content = "Next";
            }
        }

        /// <summary>
        /// 优先级1配置参数加载
        /// </summary>
        private void LoadParamConfig()
        {
            // NetworkObj must already be loaded on the S01NetWork window when this page is built,
            // because every field below reads from it.
            this.NetParamObj = S01NetWork.WinSelf.NetworkObj;

            //// 优先级1
            this.cmbxMode.Items.Add("5G");
            this.cmbxMode.Items.Add("WiFi");
            // Items are plain strings. The removals below and the SelectedItem assignments later
            // match them by string equality.
            this.cmbxMode.Items.Add(this.cableMode);

            // 设备有无线
            if (AboxInfo.Init.Basinfo.DeviceType == "2" || AboxInfo.Init.Basinfo.DeviceType == "4")
            {
                // Device types "2" and "4" lose the WiFi option and type "3" loses 5G. The
                // removals run before any item is selected.
                this.cmbxMode.Items.Remove("WiFi");
            }
            else if (AboxInfo.Init.Basinfo.DeviceType == "3")
            {
                this.cmbxMode.Items.Remove("5G");
            }

            // In both protocol combos index 0 is DHCP and index 1 is static. The handlers,
            // ChecckFormat and RefreshConfigInfo all test the index, not the text.
            this.cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            this.cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));
            this.ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            this.ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            // If Priority matches no case this stays empty, so the status text is blank and no
            // mode is selected.
            string priable1 = string.Empty;
            // Priority "0" means a single fixed uplink, chosen by WorkMode. "1" to "12" are
            // orders, and the combo is set to the first mode in the order. Example: "4" shows
            // Wired→WIFI→5G and selects the wired item.
            switch (this.NetParamObj.Priority)
            {
                case "0":
                    // Only these three WorkMode values are recognised. Any other value leaves
                    // priable1 empty and the combo unselected.
                    if (this.NetParamObj.WorkMode == "LLLAP4G")
                    {
                        priable1 = MLanguage.Switch("固定5G上网", "Fixed 5G WorkMode");
                        this.cmbxMode.SelectedItem = "5G";
                    }
                    else if (this.NetParamObj.WorkMode == "LLLSta")
                    {
                        priable1 = MLanguage.Switch("固定WiFi上网", "Fixed WiFi WorkMode");
                        this.cmbxMode.SelectedItem = "WiFi";
                    }
                    else if (this.NetParamObj.WorkMode == "LLWAP")
                    {
                        priable1 = MLanguage.Switch("固定有线上网", "Fixed Wired WorkMode");
                        this.cmbxMode.SelectedItem = this.cableMode;
                    }

                    break;
                case "1":

                    priable1 = MLanguage.Switch("5G→有线→WIFI", "5G→Wired→WIFI");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "2":
                    priable1 = MLanguage.Switch("5G→WIFI→有线", "5G→WIFI→Wired");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "3":
                    priable1 = MLanguage.Switch("有线→5G→WIFI", "Wired→5G→WIFI");
                    this.cmbxMode.SelectedItem = this.cableMode;
                    break;
                case "4":
                    priable1 = MLanguage.Switch("有线→WIFI→5G", "Wired→WIFI→5G");
                    this.cmbxMode.SelectedItem = this.cableMode;
                    break;
                case "5":
                    priable1 = MLanguage.Switch("WIFI→5G→有线", "WIFI→5G→Wired");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "6":
                    priable1 = MLanguage.Switch("WIFI→有线→5G", "WIFI→Wired→5G");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "7":
                    priable1 = MLanguage.Switch("5G→WIFI", "5G→WIFI");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "8":
                    priable1 = MLanguage.Switch("WIFI→5G", "WIFI→5G");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "9":
                    priable1 = MLanguage.Switch("5G→有线", "5G→Wired");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "10":
                    priable1 = MLanguage.Switch("有线→5G", "Wired→5G");
                    this.cmbxMode.SelectedItem = this.cableMode;
                    break;
                case "11":
                    priable1 = MLanguage.Switch("WIFI→有线", "WIFI→Wired");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "12":
                    priable1 = MLanguage.Switch("有线→WIFI", "Wired→WIFI");
                    this.cmbxMode.SelectedItem = this.cableMode;
                    break;
            }

            // This overwrites the placeholder set in LanguangeHint.
            this.tbkNetMode.Text = priable1;

            // 有线模式
            if (this.NetParamObj.IsDhcp)
            {
                // Setting SelectedIndex raises ccmbxDHCP_SelectionChanged, which repeats the same
                // disable-and-clear steps.
                this.ccmbxDHCP.SelectedIndex = 0;
                this.cipbxWanIP.IsEnabled = false;
                this.cipbxWanMask.IsEnabled = false;
                this.cipbxWanGate.IsEnabled = false;
                // Under DHCP the static boxes are emptied, so RefreshConfigInfo later stores empty
                // strings for IP, mask and gateway.
                this.cipbxWanIP.IPAddress = string.Empty;
                this.cipbxWanMask.IPAddress = string.Empty;
                this.cipbxWanGate.IPAddress = string.Empty;
            }
            else
            {
                this.ccmbxDHCP.SelectedIndex = 1;
                this.cipbxWanIP.IsEnabled = true;
                this.cipbxWanMask.IsEnabled = true;
                this.cipbxWanGate.IsEnabled = true;
                this.cipbxWanIP.IPAddress = this.NetParamObj.IPWan;
                this.cipbxWanMask.IPAddress = this.NetParamObj.Mask;
                this.cipbxWanGate.IPAddress = this.NetParamObj.Gateway;
            }

            // The saved DNS address is loaded even when DNS is automatic, so it is already there
            // if the user switches to manual.
            this.cipbxWanDns.IPAddress = this.NetParamObj.MasterDNS;
            if (this.NetParamObj.IsAutoDns)
            {
                // Checking a radio raises its Checked handler, which enables or disables
                // cipbxWanDns. One of the pair is always checked here, and ChecckFormat relies on
                // that when it reads IsChecked.Value.
                this.crdoDnsAuto.IsChecked = true;
            }
            else
            {
                this.crdoDnsStatic.IsChecked = true;
            }

            //// wifi模式
            if (this.NetParamObj.IsDhcpWiFi)
            {
                this.cmbxDHCP.SelectedIndex = 0;
                this.ipbxWanIP.IsEnabled = false;
                this.ipbxWanMask.IsEnabled = false;
                this.ipbxWanGate.IsEnabled = false;
                this.ipbxWanIP.IPAddress = string.Empty;
                this.ipbxWanMask.IPAddress = string.Empty;
                this.ipbxWanGate.IPAddress = string.Empty;
            }
            else
            {
                this.cmbxDHCP.SelectedIndex = 1;
                this.ipbxWanIP.IsEnabled = true;
                this.ipbxWanMask.IsEnabled = true;
                this.ipbxWanGate.IsEnabled = true;
                this.ipbxWanIP.IPAddress = this.NetParamObj.IPWanWiFi;
                this.ipbxWanMask.IPAddress = this.NetParamObj.MaskWiFi;
                this.ipbxWanGate.IPAddress = this.NetParamObj.GatewayWiFi;
            }

            // On this non-editable combo, setting Text selects the item with the same content. A
            // saved channel outside 1 to 13 leaves SelectedIndex at -1, which ChecckFormat
            // rejects.
            this.cmbxChanel.Text = this.NetParamObj.StaChannel;
            // The same text matching applies here. StaEncryptShow must equal WPA, WPA2, WPA/WPA2
            // or NONE for an item to be selected.
            this.cmbxSecretMode.Text = this.NetParamObj.StaEncryptShow;
            this.tbxStaSSID.Text = this.NetParamObj.StaName;
            this.tbxStaPwd.Text = this.NetParamObj.StaPassword;
            this.ipbxWanDns.IPAddress = this.NetParamObj.MasterDNSWiFi;
            if (this.NetParamObj.IsAutoDnsWiFi)
            {
                this.rdoDnsAuto.IsChecked = true;
            }
            else
            {
                this.rdoDnsStatic.IsChecked = true;
            }
        }

        /// <summary>
        /// Only the panel currently visible is checked, so 5G needs no checks and hidden panels are
        /// ignored. The first failing rule throws an Exception, and the caller shows its message.
        /// Static addresses are checked only at protocol index 1, and DNS only when manual DNS is
        /// chosen.
        /// </summary>
        private void ChecckFormat()
        {
            if (this.gridWifi.Visibility == Visibility.Visible)
            {
                if (this.cmbxDHCP.SelectedIndex == 1)
                {
                    // IP格式规范
                    if (!StringFormat.IsIPV4(this.ipbxWanIP.IPAddress))
                    {
                        throw new Exception("IP地址不符合规范，请重新填写！");
                    }

                    // 掩码格式规范
                    if (!StringFormat.IsIPV4(this.ipbxWanMask.IPAddress))
                    {
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    }

                    // 网关格式规范
                    if (!StringFormat.IsIPV4(this.ipbxWanGate.IPAddress))
                    {
                        throw new Exception("默认网关不符合规范，请重新填写！");
                    }
                }

                // DNS格式规范
                if (this.rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.ipbxWanDns.IPAddress))
                    {
                        throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                    }
                }

                // A WiFi channel must be selected. SSID, password and encryption are not checked.
                if (this.cmbxChanel.SelectedIndex < 0)
                {
                    throw new Exception("WiFi信道不符合规范，请重新填写！");
                }
            }
            else if (this.gridCable.Visibility == Visibility.Visible)
            {
                // The wired panel follows the same IP and DNS rules but has no channel check.
                if (this.ccmbxDHCP.SelectedIndex == 1)
                {
                    // IP格式规范
                    if (!StringFormat.IsIPV4(this.cipbxWanIP.IPAddress))
                    {
                        throw new Exception("IP地址不符合规范，请重新填写！");
                    }

                    // 掩码格式规范
                    if (!StringFormat.IsIPV4(this.cipbxWanMask.IPAddress))
                    {
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    }

                    // 网关格式规范
                    if (!StringFormat.IsIPV4(this.cipbxWanGate.IPAddress))
                    {
                        throw new Exception("默认网关不符合规范，请重新填写！");
                    }
                }

                // DNS格式规范
                if (this.crdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.cipbxWanDns.IPAddress))
                    {
                        throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                    }
                }
            }
        }

        /// <summary>
        /// Validation runs first, so wanParam1 changes only when every visible field passes. A
        /// validation failure propagates to the caller.
        /// </summary>
        public void RefreshConfigInfo()
        {
            this.ChecckFormat();
            if (this.cmbxMode.SelectedItem == null)
            {
                throw new Exception(MLanguage.Switch("请选择上网方式！", "Please select a WorkMode!"));
            }

            // wanParam1 is the shared first-priority record on S01NetWork. This method writes only
            // into it and leaves NetParamObj unchanged, so the DHCP handlers can still refill from
            // the saved values.
            var wanParam = S01NetWork.WinSelf.wanParam1;
            // The mode is read from the combo, while ChecckFormat went by panel visibility.
            // comboBox_SelectionChanged keeps the two in step.
            if (this.cmbxMode.SelectedItem.ToString() == "5G")
            {
                // For 5G only WorkMode is written. The address, DNS and WiFi fields keep whatever
                // wanParam1 held before.
                wanParam.WorkMode = "5G";
            }
            else if (this.cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                wanParam.WorkMode = "WIFI";
                // Under DHCP these boxes were cleared by the handler, so empty strings are stored
                // here together with IsDhcpWan set to true.
                wanParam.IPWan = this.ipbxWanIP.IPAddress;
                wanParam.Mask = this.ipbxWanMask.IPAddress;
                wanParam.Gateway = this.ipbxWanGate.IPAddress;
                if (this.cmbxDHCP.SelectedIndex == 0)
                {
                    wanParam.IsDhcpWan = true;
                }
                else
                {
                    wanParam.IsDhcpWan = false;
                }
                wanParam.StaChannel = this.cmbxChanel.Text;
                wanParam.StaEncryptShow = this.cmbxSecretMode.Text;
                wanParam.StaName = this.tbxStaSSID.Text;
                wanParam.StaPassword = this.tbxStaPwd.Text;

                // With automatic DNS, MasterDNS is left as it was. It is overwritten only when
                // manual DNS is chosen.
                if (this.rdoDnsAuto.IsChecked == true)
                {
                    wanParam.IsAutoDns = true;
                }
                else
                {
                    wanParam.IsAutoDns = false;
                    wanParam.MasterDNS = this.ipbxWanDns.IPAddress;
                }
            }
            else if (this.cmbxMode.SelectedItem.ToString() == this.cableMode)
            {
                // Wired stores no WiFi fields. The stored WorkMode values "5G", "WIFI" and "Cable"
                // differ from the combo texts the user sees.
                wanParam.WorkMode = "Cable";
                wanParam.IPWan = this.cipbxWanIP.IPAddress;
                wanParam.Mask = this.cipbxWanMask.IPAddress;
                wanParam.Gateway = this.cipbxWanGate.IPAddress;
                if (this.ccmbxDHCP.SelectedIndex == 0)
                {
                    wanParam.IsDhcpWan = true;
                }
                else
                {
                    wanParam.IsDhcpWan = false;
                }

                if (this.crdoDnsAuto.IsChecked == true)
                {
                    wanParam.IsAutoDns = true;
                }
                else
                {
                    wanParam.IsAutoDns = false;
                    wanParam.MasterDNS = this.cipbxWanDns.IPAddress;
                }
            }
        }

        /// <summary>
        /// Exactly one of the three overlapping panels is left visible, and that choice decides
        /// which panel ChecckFormat validates. grid4G has no content, so choosing 5G shows an empty
        /// area.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbxMode.SelectedItem.ToString() == "5G")
                {
                    this.grid4G.Visibility = Visibility.Visible;
                    this.gridWifi.Visibility = Visibility.Hidden;
                    this.gridCable.Visibility = Visibility.Hidden;
                }
                else if (this.cmbxMode.SelectedItem.ToString() == "WiFi")
                {
                    this.grid4G.Visibility = Visibility.Hidden;
                    this.gridWifi.Visibility = Visibility.Visible;
                    this.gridCable.Visibility = Visibility.Hidden;
                }
                else if (this.cmbxMode.SelectedItem.ToString() == this.cableMode)
                {
                    this.grid4G.Visibility = Visibility.Hidden;
                    this.gridWifi.Visibility = Visibility.Hidden;
                    this.gridCable.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }
        /// <summary>
        /// Switching to static refills the WiFi boxes from the saved NetParamObj values, so
        /// anything typed before choosing DHCP is lost. Switching to DHCP disables and empties the
        /// boxes.
        /// </summary>
        private void cmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbxDHCP.SelectedIndex == 0)
                {
                    this.ipbxWanIP.IsEnabled = false;
                    this.ipbxWanMask.IsEnabled = false;
                    this.ipbxWanGate.IsEnabled = false;
                    this.ipbxWanIP.IPAddress = string.Empty;
                    this.ipbxWanMask.IPAddress = string.Empty;
                    this.ipbxWanGate.IPAddress = string.Empty;
                }
                else
                {
                    this.ipbxWanIP.IsEnabled = true;
                    this.ipbxWanMask.IsEnabled = true;
                    this.ipbxWanGate.IsEnabled = true;
                    this.ipbxWanIP.IPAddress = this.NetParamObj.IPWanWiFi;
                    this.ipbxWanMask.IPAddress = this.NetParamObj.MaskWiFi;
                    this.ipbxWanGate.IPAddress = this.NetParamObj.GatewayWiFi;
                }
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }


        /// <summary>
        /// Disables the manual WiFi DNS box without clearing it. Its text is kept, but it is
        /// neither validated nor stored while automatic DNS is chosen.
        /// </summary>
        private void rdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ipbxWanDns.IsEnabled = false;
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }

        /// <summary>
        /// Re-enables the box, and ChecckFormat then requires a valid IPv4 address in it.
        /// </summary>
        private void rdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ipbxWanDns.IsEnabled = true;
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }


        /// <summary>
        /// Wired counterpart of cmbxDHCP_SelectionChanged. It refills the boxes from IPWan, Mask
        /// and Gateway rather than the WiFi fields.
        /// </summary>
        private void ccmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.ccmbxDHCP.SelectedIndex == 0)
                {
                    this.cipbxWanIP.IsEnabled = false;
                    this.cipbxWanMask.IsEnabled = false;
                    this.cipbxWanGate.IsEnabled = false;
                    this.cipbxWanIP.IPAddress = string.Empty;
                    this.cipbxWanMask.IPAddress = string.Empty;
                    this.cipbxWanGate.IPAddress = string.Empty;
                }
                else
                {
                    this.cipbxWanIP.IsEnabled = true;
                    this.cipbxWanMask.IsEnabled = true;
                    this.cipbxWanGate.IsEnabled = true;
                    this.cipbxWanIP.IPAddress = this.NetParamObj.IPWan;
                    this.cipbxWanMask.IPAddress = this.NetParamObj.Mask;
                    this.cipbxWanGate.IPAddress = this.NetParamObj.Gateway;
                }
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }
        /// <summary>
        /// Wired counterpart. The DNS text is kept but ignored while automatic DNS is chosen.
        /// </summary>
        private void crdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cipbxWanDns.IsEnabled = false;
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }

        /// <summary>
        /// With manual DNS the wired DNS box must hold a valid IPv4 address to pass ChecckFormat.
        /// </summary>
        private void crdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cipbxWanDns.IsEnabled = true;
            }
            catch (Exception exception)
            {
                MsgHint.Show(exception.Message);
            }
        }



        /// <summary>
        /// Opens the scan dialog modally. A null result means nothing was picked, and the form is
        /// left unchanged.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SolvoTec.UI.MsgWin.WiFiScanWin win = new SolvoTec.UI.MsgWin.WiFiScanWin();
                SolvoTec.UI.MsgWin.WiFiScan wifi = win.ShowDialog(true);
                if (wifi != null)
                {
                    // The channel goes through Text matching, so a scanned channel above 13
                    // selects nothing and then fails the channel check.
                    this.cmbxChanel.Text = wifi.Channel.ToString();
                    this.tbxStaSSID.Text = wifi.ESSID;
                    // Test order matters: "mixed" is checked first, then "WPA2" before "WPA",
                    // because any WPA2 text also contains WPA. Example: "WPA2-PSK" gives index 1
                    // and "mixed WPA/WPA2" gives index 2. The indices follow the XAML order WPA,
                    // WPA2, WPA/WPA2, NONE, and an unmatched string keeps the previous choice.
                    if (wifi.Encryption.ToLower().Contains("mixed"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 2;
                    }
                    else if (wifi.Encryption.ToUpper().Contains("WPA2"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 1;
                    }
                    else if (wifi.Encryption.ToUpper().Contains("WPA"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 0;
                    }
                    else if (wifi.Encryption.ToUpper().Contains("NONE"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 3;
                        this.tbxStaPwd.Text = "";                 //  WIFI加密为None时默认无密码
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hides the main ConfigView window while the modal advanced-settings dialog is open and
        /// shows it again afterwards. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void BtnExtendSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S00AdvancedSetupWin win = new S00AdvancedSetupWin();
                ConfigView.Winself.Visibility = Visibility.Hidden;
                win.ShowDialog();
                // The window is checked for null before being shown again, since the static
                // reference is read again after the dialog closes.
                if (ConfigView.Winself != null)
                {
                    ConfigView.Winself.Visibility = Visibility.Visible; // 避免窗体被遮挡
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// RefreshConfigInfo throws on invalid input before the next page is created. The user
        /// stays on this page and sees the message.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.RefreshConfigInfo();
                S10PriorityMode2 win = new S10PriorityMode2();
                // This instance, with everything entered so far, is handed to the next page as
                // BackPageObj instead of a newly built one.
                win.BackPageObj = this;
                // Swapping the shared setMenuPage content is what moves the setup flow to the
                // second-priority step.
                S01NetWork.WinSelf.setMenuPage.Content = win;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
