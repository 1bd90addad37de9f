/*
 * Drives the uplink settings page. The constructor sets the labels for the current language.
 * LoadParamConfig then fills the mode box and the WiFi and wired panels from the NetWork object
 * held by S01NetWork.WinSelf. Selections made in code while loading raise the same
 * SelectionChanged and Checked handlers the user would, so panel visibility and enabled fields
 * follow the loaded values. On Next, RefreshConfigInfo first checks only the visible panel through
 * ChecckFormat, then marks wanParam2 and wanParam3 as Disable and writes the chosen uplink into
 * wanParam1 before S30LocalParam replaces this page; exceptions surface through MsgHint.Show.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.UI.MsgWin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N01NETWork
{
    /// <summary>
    /// S10PriorityMode0.xaml 的交互逻辑
    /// </summary>
    public partial class S10PriorityMode0 : Page
    {
        #region 声明变量 
        /// <summary>
        /// Source of the initial values and of the refills done by the DHCP handlers; the page only
        /// reads it, while edits are written to the wanParam objects of S01NetWork.WinSelf.
        /// </summary>
        NetWork NetParamObj;
        /// <summary>
        /// Fixed once per page instance in the language active at construction, and used both as
        /// the combo item and as the comparison key, so the added item and every later string
        /// comparison agree.
        /// </summary>
        string cableMode = MLanguage.Switch("有线", "Wired");
        #endregion

        /// <summary>
        /// The order matters: InitializeComponent creates the named controls and wires the XAML
        /// handlers that LanguangeHint and LoadParamConfig rely on, and LoadParamConfig runs last
        /// so its selections fire those handlers.
        /// </summary>
        public S10PriorityMode0()
        {
            InitializeComponent();
            LanguangeHint();
            LoadParamConfig();
        }

        /// <summary>
        /// 语言提示刷新
        /// </summary>
        private void LanguangeHint()
        {
            // Only label text changes here; the Chinese branch restates the XAML defaults, and the
            // English branch also sets lbtitle.
            if (MLanguage.IsChinese)
            {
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
                this.lbtitle.Content = "WorkMode:";
                // Moves the mode box from its XAML left margin of 120 to 150, 30 units further
                // right, when the English title is shown.
                this.cmbxMode.Margin = new Thickness(150, 23, 0, 0);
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
        /// 配置信息初始化
        /// </summary>
        private void LoadParamConfig()
        {
            // Read-only snapshot of the current network settings; the same object is consulted
            // again whenever a DHCP box is switched back to static.
            NetParamObj = UI.DevConfig.DevSetUI.N01NETWork.S01NetWork.WinSelf.NetworkObj;
            

            //工作模式加载3种模式
            this.cmbxMode.Items.Add("5G");
            // Items are plain strings, so later assignments of SelectedItem and the Remove calls
            // match by string equality with these literals and with cableMode.
            this.cmbxMode.Items.Add("WiFi");
            this.cmbxMode.Items.Add(cableMode);
            // Each device type keeps at most two of the three uplinks: types 2 and 4 lose WiFi,
            // type 3 loses 5G, and any other type keeps all three.
            if (AboxInfo.Init.Basinfo.DeviceType == "2" || AboxInfo.Init.Basinfo.DeviceType == "4") //软路由没有wifi配置
                this.cmbxMode.Items.Remove("WiFi");
            else if (AboxInfo.Init.Basinfo.DeviceType == "3") //5G路由没有5G配置
                this.cmbxMode.Items.Remove("5G");

            //下拉菜单初始化
            this.cmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            // Index 0 means DHCP and index 1 means static IP in both DHCP boxes; ChecckFormat,
            // RefreshConfigInfo and the DHCP handlers all test SelectedIndex against these
            // positions.
            this.cmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            this.ccmbxDHCP.Items.Add(MLanguage.Switch("自动获取IP", "DHCP"));
            this.ccmbxDHCP.Items.Add(MLanguage.Switch("指定IP地址", "Use Static IP"));

            // The scan controls are only hidden here and never shown again by this page; otherwise
            // they keep their XAML visibility.
            if (AboxInfo.Init.Network.WorkMode == "LLLSta")//无线扫描根据工作模式设置
            {
                this.lbSTA.Visibility = Visibility.Hidden;
                this.recWiFiIco.Visibility = Visibility.Hidden;
                this.btnScan.Visibility = Visibility.Hidden;
            }


            string hint = "";
            // Maps the stored priority code to a hint and to the uplink shown first; setting
            // SelectedItem raises comboBox_SelectionChanged, which reveals the matching panel. A
            // code outside 0 to 12 leaves the mode box unselected.
            switch (NetParamObj.Priority) //显示当前的状态
            {
                case "0"://监控模式
                    // Code 0 is the only case that looks at WorkMode; with a WorkMode other than
                    // these three, no uplink is selected.
                    if (NetParamObj.WorkMode == "LLLAP4G")
                    {
                        hint = MLanguage.Switch("固定5G上网", "Fixed 5G WorkMode");
                        this.cmbxMode.SelectedItem = "5G";
                    }
                    else if (NetParamObj.WorkMode == "LLLSta")
                    {
                        hint = MLanguage.Switch("固定WiFi上网", "Fixed WiFi WorkMode"); ;
                        this.cmbxMode.SelectedItem = "WiFi";
                    }
                    else if (NetParamObj.WorkMode == "LLWAP")
                    {
                        hint = MLanguage.Switch("固定有线上网", "Fixed Wired WorkMode");
                        this.cmbxMode.SelectedItem = cableMode;
                    }
                    break;
                case "1"://5g->有线
                    // For the coded orders the first uplink of the chain decides the selection,
                    // e.g. code 3 gives "Wired→5G→WIFI" and selects cableMode, so gridCable
                    // becomes visible.
                    hint = MLanguage.Switch("5G→有线→WIFI", "5G→Wired→WIFI");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "2"://5G->WIFI
                    hint = MLanguage.Switch("5G→WIFI→有线", "5G→WIFI→Wired");
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "3"://有线->4G
                    hint = MLanguage.Switch("有线→5G→WIFI", "Wired→5G→WIFI");
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "4"://有线->WIFI
                    hint = MLanguage.Switch("有线→WIFI→5G", "Wired→WIFI→5G"); 
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "5"://WIFI->5G
                    hint = MLanguage.Switch("WIFI→5G→有线", "WIFI→5G→Wired"); 
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "6"://WIFI->有线
                    hint = MLanguage.Switch("WIFI→有线→5G", "WIFI→Wired→5G"); 
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "7":
                    hint = MLanguage.Switch("5G→WIFI", "5G→WIFI"); 
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "8":
                    hint = MLanguage.Switch("WIFI→5G", "WIFI→5G"); 
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "9":
                    hint = MLanguage.Switch("5G→有线", "5G→Wired"); 
                    this.cmbxMode.SelectedItem = "5G";
                    break;
                case "10":
                    hint = MLanguage.Switch("有线→5G", "Wired→5G"); 
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
                case "11":
                    hint = MLanguage.Switch("WIFI→有线", "WIFI→Wired"); 
                    this.cmbxMode.SelectedItem = "WiFi";
                    break;
                case "12":
                    hint = MLanguage.Switch("有线→WIFI", "Wired→WIFI"); 
                    this.cmbxMode.SelectedItem = cableMode;
                    break;
            }

            //有线配置
            if (NetParamObj.IsDhcp)//DHCP
            {
                // Setting SelectedIndex also raises ccmbxDHCP_SelectionChanged, which applies the
                // same enable and clear steps, so the panel ends in the same state whichever runs
                // last.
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
            // The stored DNS is loaded even when auto DNS is on; the box is then only disabled by
            // crdoDnsAuto_Checked, so the value stays visible.
            this.cipbxWanDns.IPAddress = NetParamObj.MasterDNS;//dns
            // Setting IsChecked to true raises the matching Checked handler, which enables or
            // disables cipbxWanDns.
            if (NetParamObj.IsAutoDns)
            {
                this.crdoDnsAuto.IsChecked = true;
            }
            else
            {
                this.crdoDnsStatic.IsChecked = true;
            }


            //wifi配置
            //无线配置
            if (NetParamObj.IsDhcpWiFi)//DHCP
            {
                // Mirrors the wired block above for the WiFi panel, using the WiFi-specific fields
                // of NetParamObj and the cmbxDHCP handler.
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

            //信道配置
            this.cmbxChanel.Text = NetParamObj.StaChannel;
            // Text is matched against the XAML items WPA-PSK, WPA2-PSK, WPA/WPA2 Mixed and None; the stored
            // display string must use one of these spellings to select an item.
            this.cmbxSecretMode.Text = NetParamObj.StaEncryptShow;
            this.tbxStaSSID.Text = NetParamObj.StaName;
            this.tbxStaPwd.Text = NetParamObj.StaPassword;

            //dns
            this.ipbxWanDns.IPAddress = NetParamObj.MasterDNSWiFi;
            if (NetParamObj.IsAutoDnsWiFi)
            {
                this.rdoDnsAuto.IsChecked = true;
            }
            else
            {
                this.rdoDnsStatic.IsChecked = true;
            }
        }

        /// <summary>
        /// Throws on the first invalid field of whichever panel is visible, and the 5G panel has
        /// nothing to check; the caller's catch turns the exception text into the message shown to
        /// the user.
        /// </summary>
        private void ChecckFormat()
        {
            if (this.gridWifi.Visibility==Visibility.Visible)
            {
                if (this.cmbxDHCP.SelectedIndex == 1)
                {
                    // IP, mask and gateway are checked only for static IP (index 1), since under
                    // DHCP the handler has already cleared these boxes to empty strings.
                    if (!StringFormat.IsIPV4(this.ipbxWanIP.IPAddress)) throw new Exception("IP地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(this.ipbxWanMask.IPAddress)) throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(this.ipbxWanGate.IPAddress)) throw new Exception("默认网关不符合规范，请重新填写！");
                }
                // The DNS box is checked only when static DNS is chosen; with auto DNS its content
                // is ignored here.
                if (this.rdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.ipbxWanDns.IPAddress)) throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
                // SelectedIndex is -1 when no item of the channel list 1 to 13 is selected, e.g. a
                // loaded channel text that matches none of them.
                if (this.cmbxChanel.SelectedIndex < 0) throw new Exception("WiFi信道不符合规范，请重新填写！");
            }
            else if (this.gridCable.Visibility == Visibility.Visible)
            {
                // Same rules as the WiFi branch for the wired panel, without a channel check
                // because that panel has no channel box.
                if (this.ccmbxDHCP.SelectedIndex == 1)
                {
                    if (!StringFormat.IsIPV4(this.cipbxWanIP.IPAddress)) throw new Exception("IP地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(this.cipbxWanMask.IPAddress)) throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(this.cipbxWanGate.IPAddress)) throw new Exception("默认网关不符合规范，请重新填写！");
                }
                if (this.crdoDnsStatic.IsChecked.Value)
                {
                    if (!StringFormat.IsIPV4(this.cipbxWanDns.IPAddress)) throw new Exception("DNS服务器地址不符合规范，请重新填写！");
                }
            }
        }


        /// <summary>
        /// Nothing is written if ChecckFormat throws, because the check runs before any assignment.
        /// Only one uplink is configured at a time: the other two WAN entries are disabled and the
        /// chosen one is stored in wanParam1, whatever the mode.
        /// </summary>
        public void RefreshConfigInfo()
        {
            //检查格式
            this.ChecckFormat();
            if (this.cmbxMode.SelectedItem == null) throw new Exception("请选择工作模式！");
            
            //同一次只配置一个模式，将其他两种模式设置为disable
            S01NetWork.WinSelf.wanParam2.WorkMode = "Disable";
            S01NetWork.WinSelf.wanParam3.WorkMode = "Disable";
            // Every later assignment goes through this reference to wanParam1.
            WanParam21 currentWanParam= S01NetWork.WinSelf.wanParam1;
            // For 5G only the work mode is written; the page has no 5G fields, so the other values
            // of wanParam1 keep what they held before.
            if (this.cmbxMode.SelectedItem.ToString() == "5G")
            {
                currentWanParam.WorkMode = "5G";
            }
            else if (this.cmbxMode.SelectedItem.ToString() == "WiFi")
            {
                // The stored mode names (5G, WIFI, Cable) differ from the combo texts, so the
                // combo text is never written directly.
                currentWanParam.WorkMode = "WIFI";
                //配置wifi参数
                currentWanParam.IPWan = this.ipbxWanIP.IPAddress;
                currentWanParam.Mask = this.ipbxWanMask.IPAddress;
                currentWanParam.Gateway = this.ipbxWanGate.IPAddress;
                // IP, mask and gateway were copied above even for DHCP; in that case they are the
                // empty strings the handler left in the boxes, e.g. IsDhcpWan true with IPWan "".
                if (this.cmbxDHCP.SelectedIndex == 0)
                    currentWanParam.IsDhcpWan = true;
                else
                    currentWanParam.IsDhcpWan = false;

                // Channel and encryption are taken as display text, e.g. "6" and "WPA2-PSK", not as
                // indices.
                currentWanParam.StaChannel = this.cmbxChanel.Text;
                currentWanParam.StaEncryptShow = this.cmbxSecretMode.Text;
                currentWanParam.StaName = this.tbxStaSSID.Text;
                currentWanParam.StaPassword = this.tbxStaPwd.Text;
                // MasterDNS is written only for static DNS; with auto DNS the previous value in
                // wanParam1 is kept.
                if (this.rdoDnsAuto.IsChecked == true)
                {
                    currentWanParam.IsAutoDns = true;
                }
                else
                {
                    currentWanParam.IsAutoDns = false;
                    currentWanParam.MasterDNS = this.ipbxWanDns.IPAddress;
                }
            }
            else if (this.cmbxMode.SelectedItem.ToString() == cableMode)
            {
                // Same field mapping as WiFi but from the wired boxes, and without the station
                // name, password, channel or encryption values.
                currentWanParam.WorkMode = "Cable";
                currentWanParam.IPWan = this.cipbxWanIP.IPAddress;
                currentWanParam.Mask = this.cipbxWanMask.IPAddress;
                currentWanParam.Gateway = this.cipbxWanGate.IPAddress;
                if (this.ccmbxDHCP.SelectedIndex == 0)
                    currentWanParam.IsDhcpWan = true;
                else
                    currentWanParam.IsDhcpWan = false;
                // As for WiFi, auto DNS leaves MasterDNS as it was.
                if (this.crdoDnsAuto.IsChecked == true)
                {
                    currentWanParam.IsAutoDns = true;
                }
                else
                {
                    currentWanParam.IsAutoDns = false;
                    currentWanParam.MasterDNS = this.cipbxWanDns.IPAddress;
                }
            }
        }


        #region 基础事件
        /// <summary>
        /// 下拉菜单切换界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exactly one of the three panels is visible after each change, and ChecckFormat uses
            // that visibility to decide which fields to validate.
            try
            {
                // SelectedItem is compared as text, so the comparisons work only because every
                // item was added as a string.
                if (cmbxMode.SelectedItem.ToString() == "5G")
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
        /// 切换IP自动获取和指定IP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Index 0 (DHCP) disables and clears the three boxes, which is what lets
                // ChecckFormat skip them and makes RefreshConfigInfo store empty strings.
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
                    // Switching back to static reloads the saved WiFi values from NetParamObj, so
                    // addresses typed before switching to DHCP are not restored.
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
        /// 自动DNS解析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the enabled state changes; the DNS text stays in the box, and
                // RefreshConfigInfo ignores it while auto is checked.
                ipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }


        /// <summary>
        /// 手动指定DNS解析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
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
        /// 有线模式切换IP自动获取和指定IP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ccmbxDHCP_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Wired counterpart of cmbxDHCP_SelectionChanged, with the same index rules.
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
                    // Refills from the saved wired values of NetParamObj rather than from the WiFi
                    // fields.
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
        /// 自动DNS解析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void crdoDnsAuto_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disabling is enough; the box content is ignored by ChecckFormat and
                // RefreshConfigInfo while auto DNS is checked.
                cipbxWanDns.IsEnabled = false;
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }


        /// <summary>
        /// 手动指定DNS解析
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void crdoDnsStatic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Once enabled, the box content is checked by ChecckFormat and stored as MasterDNS
                // by RefreshConfigInfo.
                cipbxWanDns.IsEnabled = true;
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// wifi扫描按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //跳转扫描呃界面
                WiFiScanWin win = new WiFiScanWin();
                // Blocks until the scan window closes; a null result means nothing was picked and
                // the fields stay unchanged.
                WiFiScan wifiObj = win.ShowDialog(true);

                //提取目标wifi信息
                if (wifiObj != null)
                {
                    this.cmbxChanel.Text = wifiObj.Channel.ToString();
                    this.tbxStaSSID.Text = wifiObj.ESSID;
                    // The order of tests matters: "mixed" is checked first, and WPA2 is checked
                    // before WPA because any WPA2 string also contains WPA. For example,
                    // "WPA2-PSK" selects index 1 (WPA2-PSK), and a string containing none of the four
                    // keys leaves the selection as it was.
                    if (wifiObj.Encryption.ToLower().Contains("mixed"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 2;
                    }
                    else if (wifiObj.Encryption.ToUpper().Contains("WPA2"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 1;
                    }
                    else if (wifiObj.Encryption.ToUpper().Contains("WPA"))
                    {
                        this.cmbxSecretMode.SelectedIndex= 0;
                    }
                    else if (wifiObj.Encryption.ToUpper().Contains("NONE"))
                    {
                        this.cmbxSecretMode.SelectedIndex = 3;
                        // An open network needs no key, so the password box is emptied and
                        // RefreshConfigInfo stores an empty password.
                        this.tbxStaPwd.Text = "";
                    }
                }
                
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 切换进入高级设置页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnExtendSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The advanced settings open in a separate modal window, not inside this page's
                // frame.
                UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetupWin win = new UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetupWin();
                // The main window is hidden for as long as the dialog is open and shown again
                // after ShowDialog returns.
                ConfigView.Winself.Visibility = Visibility.Hidden;
                win.ShowDialog();
                // Winself is tested again after the dialog because it can have changed while the
                // dialog was open.
                if (ConfigView.Winself != null)
                {
                    ConfigView.Winself.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
            
        }
        /// <summary>
        /// 下一步
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If validation throws, the catch shows the message and the page stays in place,
                // because the navigation below is skipped.
                this.RefreshConfigInfo();
                UI.DevConfig.DevSetUI.N01NETWork.S30LocalParam localNetPage = new UI.DevConfig.DevSetUI.N01NETWork.S30LocalParam();
                // The next page keeps this instance, so going back shows the same page with the
                // user's entries instead of a new one loaded from NetParamObj.
                localNetPage.BackPageObj = this;
                // Navigation happens by replacing the content of the shared setMenuPage frame of
                // S01NetWork.WinSelf.
                UI.DevConfig.DevSetUI.N01NETWork.S01NetWork.WinSelf.setMenuPage.Content = localNetPage;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #endregion
    }
}
