/*
 * Edits the first-priority internet connection as one page hosted by S01NetWork.WinSelf. The
 * constructor sets the labels in the current language, then LoadParamConfig copies the stored
 * NetworkObj values into the mode combo, the WiFi grid and the wired grid. Setting those
 * selections fires the page's own change handlers, which show one grid and enable or clear the
 * address boxes. On Next, ChecckFormat checks only the visible grid, RefreshConfigInfo writes the
 * chosen mode and its fields into wanParam1, and S10PriorityMode2 replaces this page. Every
 * failure is raised as an exception and shown through MsgHint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
using BoxV2_02.UI.MsgWin;

namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// S10PriorityMode1.xaml 的交互逻辑
    /// </summary>
    public partial class S10PriorityMode1 : Page
    {
        /// <summary>
        /// Stored network settings read by LoadParamConfig; the DHCP handlers also read it later to
        /// refill the static address boxes, so it must be assigned before any combo selection
        /// changes.
        /// </summary>
        NetWork NetParamObj;
        /// <summary>
        /// Label of the wired item, in the current language. The same string instance is added to
        /// cmbxMode and compared against later, so the comparisons match in both languages.
        /// </summary>
        string cableMode = MLanguage.Switch("有线", "Wired");
        /// <summary>
        /// The order matters: the labels are set first, then LoadParamConfig selects items, which
        /// fires the SelectionChanged and Checked handlers while the page is built.
        /// </summary>
        public S10PriorityMode1()
        {
            InitializeComponent();
            LanguangeHint();
            LoadParamConfig();
        }
        /// <summary>
        /// Overwrites the XAML texts, which are Chinese, with the Chinese or English captions
        /// chosen by MLanguage.IsChinese.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbtitle.Content = "优先上网方式1:";
                this.lbhint.Content = "当前上网方式：";
                this.tbkNetMode.Text = "固定方式上网";
                //4G
                this.lbWantitle.Content = "广域网";
                this.lbProtocol.Content = "协议：";
                this.lbWanIP.Content = "IP地址：";
                this.lbWanMask.Content = "子网掩码：";
                this.lbWanGate.Content = "默认网关：";
                //WIFI
                this.lbWirelessTitle.Content = "无线";
                this.lbSTA.Content = "WiFi扫描：";
                this.lbStaChanel.Content = "信道：";
                this.lbSecretMode.Content = "加密：";
                this.lbStaSSID.Content = "ESSID：";
                this.lbStaPwd.Content = "密码：";
                this.btnScan.Content = "扫描";
                this.rdoDnsAuto.Content = "自动获取DNS服务器地址";
                this.rdoDnsStatic.Content = "手动指定";
                //CABLE
                this.clbWantitle.Content = "广域网";
                this.clbProtocol.Content = "协议：";
                this.clbWanIP.Content = "IP地址：";
                this.clbWanMask.Content = "子网掩码：";
                this.clbWanGate.Content = "默认网关：";
                this.crdoDnsAuto.Content = "自动获取DNS服务器地址";
                this.crdoDnsStatic.Content = "手动指定";
                //BTN
                this.btnExtendSet.Content = "高级设置";
                this.btnNext.Content = "下一步";
            }
            else
            {
                this.lbtitle.Content = "Priority WorkMode 1:";
                // The English title is longer, so the mode combo moves 20 units to the right of
                // its XAML margin of 210.
                this.cmbxMode.Margin = new Thickness(230, 23, 0, 0);
                this.lbhint.Content = "Current WorkMode:";
                this.tbkNetMode.Text = "Fixed Internet Access";
                //4G
                this.lbWantitle.Content = "WAN";
                this.lbProtocol.Content = "Protocol:";
                this.lbWanIP.Content = "IP Address:";
                this.lbWanMask.Content = "Subnet Mask:";
                this.lbWanGate.Content = "Gateway:";
                //WIFI
                this.lbWirelessTitle.Content = "Wireless";
                this.lbSTA.Content = "WiFi Scan:";
                this.lbStaChanel.Content = "Channel:";
                this.lbSecretMode.Content = "Encryption:";
                this.lbStaSSID.Content = "ESSID:";
                this.lbStaPwd.Content = "Password:";
                this.btnScan.Content = "Scan";
                this.rdoDnsAuto.Content = "Auto DNS server";
                this.rdoDnsStatic.Content = "Static DNS";
                //CABLE
                this.clbWantitle.Content = "WAN";
                this.clbProtocol.Content = "Protocol:";
                this.clbWanIP.Content = "IP address:";
                this.clbWanMask.Content = "Subnet Mask:";
                this.clbWanGate.Content = "Gateway:";
                this.crdoDnsAuto.Content = "Auto DNS server";
                this.crdoDnsStatic.Content = "Static DNS";
                //BTN
                this.btnExtendSet.Content = "Advanced Set";
                this.btnNext.Content = "Next";
            }
        }
        #region 从SelfObj加载参数到界面
        /// <summary>
        /// Fills the combos and then maps the stored NetworkObj values onto the controls. Because
        /// selections are set here, the page handlers run during construction and set grid
        /// visibility and box enabling.
        /// </summary>
        private void LoadParamConfig()
        {
            // Takes the shared NetworkObj held by the hosting window; values come from it, but
            // RefreshConfigInfo writes to wanParam1 instead.
            NetParamObj = S01NetWork.WinSelf.NetworkObj;
            // Items must exist before the switch below selects one by value; selecting a string
            // not in the list leaves the combo without a selection.
            this.cmbxMode.Items.Add("4G");
            this.cmbxMode.Items.Add("WiFi");
            this.cmbxMode.Items.Add(cableMode);
            // The device type limits the modes. Type "2" drops WiFi and type "3" drops 4G; any
            // other type keeps all three.
            if (AboxInfo21.Init.Basinfo.DeviceType == "2")
                this.cmbxMode.Items.Remove("WiFi");
            else if (AboxInfo21.Init.Basinfo.DeviceType == "3")
                this.cmbxMode.Items.Remove("4G");
            // Item order is a contract: index 0 means DHCP and index 1 means static IP. The
            // handlers, ChecckFormat and RefreshConfigInfo all test these indexes.
            this.cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            this.cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));
            this.ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            this.ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));
            //优先上网方式，以及当前上网方式
            string tempStr = "";
            // Priority "0" means one fixed mode, taken from WorkMode. Every other known code is a
            // fallback chain, and the combo shows its first link; for example "3" (Wired→4G→WIFI)
            // selects the wired item.
            switch (NetParamObj.Priority)
            {
                case "0"://固定
                    // The stored WorkMode codes differ from the values RefreshConfigInfo writes
                    // ("4G", "WIFI", "Cable"). An unknown code leaves tempStr empty and nothing
                    // selected.
                    if (NetParamObj.WorkMode == "LLLAP4G")
                    {
                        tempStr = MLanguage.Switch("固定4G上网", "Fixed 4G WorkMode");
                        this.cmbxMode.SelectedItem = "4G";
                    }
                    else if (NetParamObj.WorkMode == "LLLSta")
                    {
                        tempStr = MLanguage.Switch("固定WiFi上网", "Fixed WiFi WorkMode");
                        this.cmbxMode.SelectedItem = "WiFi";
                    }
                    else if (NetParamObj.WorkMode == "LLWAP")
                    {
                        tempStr = MLanguage.Switch("固定有线上网", "Fixed Wired WorkMode");
                        this.cmbxMode.SelectedItem = cableMode;
                    }
                    break;
                case "1":
                    tempStr = MLanguage.Switch("4G→有线→WIFI", "4G→Wired→WIFI");
                    this.cmbxMode.SelectedItem = "4G";
                    break;
                case "2":
                    tempStr = MLanguage.Switch("4G→WIFI→有线", "4G→WIFI→Wired");
                    this.cmbxMode.SelectedItem = "4G";
                    break;
                case "3":
                    tempStr = MLanguage.Switch("有线→4G→WIFI", "Wired→4G→WIFI");
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "4":
                    tempStr = MLanguage.Switch("有线→WIFI→4G", "Wired→WIFI→4G");
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "5":
                    tempStr = MLanguage.Switch("WIFI→4G→有线", "WIFI→4G→Wired");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "6":
                    tempStr = MLanguage.Switch("WIFI→有线→4G", "WIFI→Wired→4G");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "7":
                    tempStr = MLanguage.Switch("4G→WIFI", "4G→WIFI");
                    this.cmbxMode.SelectedItem = "4G";
                    break;
                case "8":
                    tempStr = MLanguage.Switch("WIFI→4G", "WIFI→4G");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "9":
                    tempStr = MLanguage.Switch("4G→有线", "4G→Wired");
                    this.cmbxMode.SelectedItem = "4G";
                    break;
                case "10":
                    tempStr = MLanguage.Switch("有线→4G", "Wired→4G");
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "11":
                    tempStr = MLanguage.Switch("WIFI→有线", "WIFI→Wired");
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "12":
                    tempStr = MLanguage.Switch("有线→WIFI", "Wired→WIFI");
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                // An unknown priority leaves no mode selected and tempStr empty, so all three
                // grids stay hidden.
                default:
                    break;
            }
            // This always overwrites the caption set by LanguangeHint, with an empty string when
            // no case matched.
            this.tbkNetMode.Text = tempStr;
            //广域网有线
            if (NetParamObj.IsDhcp)
            {
                // Setting the index fires ccmbxDHCP_SelectionChanged, which repeats this
                // enable-and-clear logic, so the two must stay in step.
                this.ccmbxDHCP.SelectedIndex = 0;
                this.cipbxWanIP.IsEnabled = false;
                this.cipbxWanMask.IsEnabled = false;
                this.cipbxWanGate.IsEnabled = false;
                this.cipbxWanIP.IPAddress = "";
                this.cipbxWanMask.IPAddress = "";
                this.cipbxWanGate.IPAddress = "";
            }
            else
            {
                this.ccmbxDHCP.SelectedIndex = 1;
                this.cipbxWanIP.IsEnabled = true;
                this.cipbxWanMask.IsEnabled = true;
                this.cipbxWanGate.IsEnabled = true;
                this.cipbxWanIP.IPAddress = NetParamObj.IPWan;
                this.cipbxWanMask.IPAddress = NetParamObj.Mask;
                this.cipbxWanGate.IPAddress = NetParamObj.Gateway;
            }
            // The DNS box is filled whether or not DNS is automatic; the Checked handlers only
            // enable or disable it, so its value survives a switch to static.
            this.cipbxWanDns.IPAddress = NetParamObj.MasterDNS;
            if (NetParamObj.IsAutoDns)
                this.crdoDnsAuto.IsChecked = true;
            else
                this.crdoDnsStatic.IsChecked = true;

            //广域网WiFi
            if (NetParamObj.IsDhcpWiFi)
            {
                // The WiFi side uses its own stored fields (IsDhcpWiFi, IPWanWiFi and so on),
                // separate from the wired ones above.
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
                this.ipbxWanIP.IPAddress = NetParamObj.IPWanWiFi;
                this.ipbxWanMask.IPAddress = NetParamObj.MaskWiFi;
                this.ipbxWanGate.IPAddress = NetParamObj.GatewayWiFi;
            }
            //无线设置
            this.cmbxChanel.Text = NetParamObj.StaChannel;
            // Text is matched against the combo items: the encryption items are WPA-PSK, WPA2-PSK,
            // WPA/WPA2-PSK and NONE, and the channel items are 1 to 13.
            this.cmbxSecretMode.Text = NetParamObj.StaEncryptShow;
            this.tbxStaSSID.Text = NetParamObj.StaName;
            this.tbxStaPwd.Text = NetParamObj.StaPassword;
            // The WiFi DNS value and its auto flag come from MasterDNSWiFi and IsAutoDnsWiFi, not
            // the wired fields.
            this.ipbxWanDns.IPAddress = NetParamObj.MasterDNSWiFi;
            if (NetParamObj.IsAutoDnsWiFi)  
                this.rdoDnsAuto.IsChecked = true;
            else
                this.rdoDnsStatic.IsChecked = true;
        }
        #endregion
        #region 界面检测数据，然后修改到SelfObj
        /// <summary>
        /// Checks only the grid that is currently visible, so it depends on
        /// comboBox_SelectionChanged having run. 4G has no fields and passes. Each failure throws
        /// an exception with a Chinese message that the caller shows; nothing is changed before the
        /// throw.
        /// </summary>
        private void ChecckFormat()
        {
            if (this.gridWifi.Visibility == Visibility.Visible)
            {
                // Static addresses are checked only for index 1. Under DHCP the boxes are empty
                // and disabled and are not checked.
                if (this.cmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(this.ipbxWanIP.IPAddress))
                        throw (new Exception("IP地址不符合规范，请重新填写！"));
                    if (!StringFormat.IsIPV4(this.ipbxWanMask.IPAddress))
                        throw (new Exception("子网掩码不符合规范，请重新填写！"));
                    if (!StringFormat.IsIPV4(this.ipbxWanGate.IPAddress))
                        throw (new Exception("默认网关不符合规范，请重新填写！"));
                }
                // A static DNS address is checked only when the static radio is chosen; an auto
                // DNS setting skips it.
                if (this.rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.ipbxWanDns.IPAddress))
                        throw (new Exception("DNS服务器地址不符合规范，请重新填写！"));
                }
                // Only the channel must be selected; the SSID and password are not checked.
                if (this.cmbxChanel.SelectedIndex < 0)
                    throw (new Exception("WiFi信道不符合规范，请重新填写！"));
            }
            else if (this.gridCable.Visibility == Visibility.Visible)
            {
                // Same rules as the WiFi branch, applied to the wired controls, with no channel
                // check.
                if (this.ccmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(this.cipbxWanIP.IPAddress))
                        throw (new Exception("IP地址不符合规范，请重新填写！"));
                    if (!StringFormat.IsIPV4(this.cipbxWanMask.IPAddress))
                        throw (new Exception("子网掩码不符合规范，请重新填写！"));
                    if (!StringFormat.IsIPV4(this.cipbxWanGate.IPAddress))
                        throw (new Exception("默认网关不符合规范，请重新填写！"));
                }
                if (this.crdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.cipbxWanDns.IPAddress))
                        throw (new Exception("DNS服务器地址不符合规范，请重新填写！"));
                }
            }
        }
        /// <summary>
        /// Validates first, so an invalid entry throws before any field of wanParam1 is written.
        /// The WiFi and wired branches write the same IPWan, Mask, Gateway, IsDhcpWan, IsAutoDns
        /// and MasterDNS fields, and only the selected mode's values are stored. With no mode
        /// selected, SelectedItem is null and ToString throws.
        /// </summary>
        public void RefreshConfigInfo()
        {
            ChecckFormat();
            if (cmbxMode.SelectedItem == null) throw new Exception(MLanguage.Switch("请选择工作模式！", "Please select a work mode!"));
            // The target is the hosting window's wanParam1, not NetParamObj, so the values loaded
            // into the page are not the ones written here.
            WanParam21 tempParamObj = S01NetWork.WinSelf.wanParam1;
            //4G
            if (this.cmbxMode.SelectedItem.ToString() == "4G")
                tempParamObj.WorkMode = "4G";
            else if (this.cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                tempParamObj.WorkMode = "WIFI";
                // Under DHCP these boxes were cleared by cmbxDHCP_SelectionChanged, so empty
                // strings are stored.
                tempParamObj.IPWan = this.ipbxWanIP.IPAddress;
                tempParamObj.Mask = this.ipbxWanMask.IPAddress;
                tempParamObj.Gateway = this.ipbxWanGate.IPAddress;
                if (this.cmbxDHCP.SelectedIndex == 0) tempParamObj.IsDhcpWan = true;
                else tempParamObj.IsDhcpWan = false;
                tempParamObj.StaChannel = this.cmbxChanel.Text;
                tempParamObj.StaEncryptShow = this.cmbxSecretMode.Text;
                tempParamObj.StaName = this.tbxStaSSID.Text;
                tempParamObj.StaPassword = this.tbxStaPwd.Text;
                // MasterDNS is written only for static DNS; auto DNS leaves the previous MasterDNS
                // in place.
                if (this.rdoDnsAuto.IsChecked == true) tempParamObj.IsAutoDns = true;
                else
                {
                    tempParamObj.IsAutoDns = false;
                    tempParamObj.MasterDNS = this.ipbxWanDns.IPAddress;
                }
            }
            else if (this.cmbxMode.SelectedItem.ToString() == cableMode)
            {
                // Same mapping as the WiFi branch but from the wired controls, and without the
                // station fields.
                tempParamObj.WorkMode = "Cable";
                tempParamObj.IPWan = this.cipbxWanIP.IPAddress;
                tempParamObj.Mask = this.cipbxWanMask.IPAddress;
                tempParamObj.Gateway = this.cipbxWanGate.IPAddress;
                if (this.ccmbxDHCP.SelectedIndex == 0) tempParamObj.IsDhcpWan = true;
                else tempParamObj.IsDhcpWan = false;
                if (this.crdoDnsAuto.IsChecked == true) tempParamObj.IsAutoDns = true;
                else
                {
                    tempParamObj.IsAutoDns = false;
                    tempParamObj.MasterDNS = this.cipbxWanDns.IPAddress;
                }
            }
        }
        #endregion
        #region 页面事件
        /// <summary>
        /// Shows exactly one of the three grids. ChecckFormat uses this visibility to decide what
        /// to validate. Hidden keeps the layout space, and grid4G has no content.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.cmbxMode.SelectedItem.ToString() == "4G")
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
                else if (this.cmbxMode.SelectedItem.ToString() == cableMode)
                {
                    this.grid4G.Visibility = Visibility.Hidden;
                    this.gridWifi.Visibility = Visibility.Hidden;
                    this.gridCable.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        /// <summary>
        /// Index 0 (DHCP) disables and clears the WiFi address boxes. Index 1 refills them from the
        /// stored WiFi values. For example, if the user types an address, switches to DHCP and then
        /// back, the stored IPWanWiFi returns and the typed value is lost.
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
                    this.ipbxWanIP.IPAddress = "";
                    this.ipbxWanMask.IPAddress = "";
                    this.ipbxWanGate.IPAddress = "";
                }
                else
                {
                    this.ipbxWanIP.IsEnabled = true;
                    this.ipbxWanMask.IsEnabled = true;
                    this.ipbxWanGate.IsEnabled = true;
                    this.ipbxWanIP.IPAddress = NetParamObj.IPWanWiFi;
                    this.ipbxWanMask.IPAddress = NetParamObj.MaskWiFi;
                    this.ipbxWanGate.IPAddress = NetParamObj.GatewayWiFi;
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        /// <summary>
        /// Checked fires only when this radio becomes checked, so these two handlers toggle the DNS
        /// box between them without clearing its text.
        /// </summary>
        private void rdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        private void rdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ipbxWanDns.IsEnabled = true;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        /// <summary>
        /// Wired counterpart of cmbxDHCP_SelectionChanged. It refills the boxes from the wired
        /// fields IPWan, Mask and Gateway.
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
                    this.cipbxWanIP.IPAddress = "";
                    this.cipbxWanMask.IPAddress = "";
                    this.cipbxWanGate.IPAddress = "";
                }
                else
                {
                    this.cipbxWanIP.IsEnabled = true;
                    this.cipbxWanMask.IsEnabled = true;
                    this.cipbxWanGate.IsEnabled = true;
                    this.cipbxWanIP.IPAddress = NetParamObj.IPWan;
                    this.cipbxWanMask.IPAddress = NetParamObj.Mask;
                    this.cipbxWanGate.IPAddress = NetParamObj.Gateway;
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        /// <summary>
        /// Wired DNS radios are in their own group, CableDns, so they never uncheck the WiFi pair.
        /// </summary>
        private void crdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        private void crdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cipbxWanDns.IsEnabled = true;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }	
        #endregion
        #region 按钮事件
        /// <summary>
        /// Opens the scan dialog modally; a null result means nothing was picked and the form stays
        /// as it was.
        /// </summary>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WiFiScanWin win = new WiFiScanWin();
                WiFiScan selectObj = win.ShowDialog(true);
                if (selectObj != null)
                {
                    this.cmbxChanel.Text = selectObj.Channel.ToString();
                    this.tbxStaSSID.Text = selectObj.ESSID;
                    // The test order matters because "WPA2" contains "WPA" and mixed modes can
                    // contain both. For example, "WPA2PSK" skips "mixed", matches "WPA2" and
                    // selects index 1, WPA2-PSK. The indexes follow the XAML items. Text matching
                    // none of the cases leaves the encryption unchanged.
                    if (selectObj.Encryption.ToLower().Contains("mixed"))
                        this.cmbxSecretMode.SelectedIndex = 2;
                    else if (selectObj.Encryption.ToUpper().Contains("WPA2"))
                        this.cmbxSecretMode.SelectedIndex = 1;
                    else if (selectObj.Encryption.ToUpper().Contains("WPA"))
                        this.cmbxSecretMode.SelectedIndex = 0;
                    else if (selectObj.Encryption.ToUpper().Contains("NONE"))
                    {
                        // An open network selects NONE and clears the password so that no old
                        // password is stored with it.
                        this.cmbxSecretMode.SelectedIndex = 3;
                        this.tbxStaPwd.Text = "";
                    }
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        /// <summary>
        /// Opens the advanced settings window modally; this page reads nothing back from it.
        /// </summary>
        private void BtnExtendSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S00LoginParam win = new S00LoginParam();
                win.ShowDialog();
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        /// <summary>
        /// RefreshConfigInfo throws on invalid input, so the page is only replaced when validation
        /// and the write succeed; otherwise the message is shown and the page stays.
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshConfigInfo();

                S10PriorityMode2 page = new S10PriorityMode2();
                // Hands this same instance, with its current entries, to the next page as
                // BackPageObj before the frame content is swapped.
                page.BackPageObj = this;
                S01NetWork.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        #endregion
    }
}
