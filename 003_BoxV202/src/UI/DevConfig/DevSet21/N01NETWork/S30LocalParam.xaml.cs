/*
 * Fills the LAN and hotspot controls from the shared NetWork object taken from
 * S01NetWork.WinSelf.NetworkObj, and writes them back through SaveConfigInfo before any
 * navigation. SaveConfigInfo throws on a bad IP or mask, and the Back and Next handlers catch
 * that, so the user stays on the page until the input is valid. Next builds a fresh S40Restart
 * whose BackPageObj points back here. The whitelist dialog receives the same NetWork instance and
 * edits it directly. If the only uplink is WIFI (slot 2 Disable), the hotspot panel is greyed out
 * and locked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// S30LocalParam.xaml 的交互逻辑
    /// </summary>
    public partial class S30LocalParam : Page
    {
        /// <summary>
        /// Shared reference, not a copy: every assignment here lands in
        /// S01NetWork.WinSelf.NetworkObj, which S40Restart later reads and sends.
        /// </summary>
        public NetWork NetParamObj;
        /// <summary>
        /// Set by whoever opens this page; BtnBack_Click shows it in setMenuPage.
        /// </summary>
        public Object BackPageObj;//登记跳转地址
               
        public void LoadConfigInfo()
        {

            // Combo index 0 means DHCP on and 1 means off; SaveConfigInfo reads the same mapping
            // back.
            if (NetParamObj.IfDhcpLan)
                cmbxDHCPAble.SelectedIndex = 0;
            else
                cmbxDHCPAble.SelectedIndex = 1;
            ipbxLanGate.IPAddress = NetParamObj.IPLan;
            ipbxLanMask.IPAddress = NetParamObj.MaskLan;

            ckbxAPAble.IsChecked = NetParamObj.ApEnable;
            tbxESSID.Text = NetParamObj.ApName;
            tbxPwd.Text = NetParamObj.ApPassword;

            // 仅通过WIFI上网时，热点界面，不能使能按钮，热点按钮状态变更为未使能状态
            if ((S01NetWork.WinSelf.wanParam1.WorkMode == "WIFI") && (S01NetWork.WinSelf.wanParam2.WorkMode == "Disable"))
            {
                // Only the checkbox is cleared, not ApEnable, but SaveConfigInfo then writes
                // ApEnable = false from the unchecked box.
                ckbxAPAble.IsChecked = false;
                bordAP.IsEnabled = false;
                ckbxAPAble.IsChecked = false;
                bordAP.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA2A2A2"));
            }
            else
            {
                // Hidden keeps the panel's layout space, so the LAN border is moved by hand: (900
                // − 380) / 2 = 260 centres it in the 900-wide grid.
                if (AboxInfo21.Init.Basinfo.DeviceType == "2")       //该设备类型不需要热点
                {
                    this.bordAP.Visibility =  Visibility.Hidden;
                    this.bordLanParam.Margin = new Thickness(260, 100, 0, 0);
                }
                else
                {
                    bordAP.IsEnabled = true;
                    bordAP.BorderBrush = new SolidColorBrush(Colors.Black);
                }
            }           
        }

        /// <summary>
        /// IfDhcpLan is written before the IP checks, so a failed check still keeps the new DHCP
        /// choice while the IP, mask and hotspot fields keep their old values.
        /// </summary>
        public void SaveConfigInfo()
        { 
            if (cmbxDHCPAble.SelectedIndex == 0)
                NetParamObj.IfDhcpLan = true;
            else
                NetParamObj.IfDhcpLan = false;
            // Callers catch this exception and show its message, which cancels the page change.
            if (!StringFormat.IsIPV4(ipbxLanGate.IPAddress))
                throw new Exception("IP地址不符合规范，请重新填写！");
            if (!StringFormat.IsIPV4(ipbxLanMask.IPAddress))
                throw new Exception("子网掩码不符合规范，请重新填写！");
            NetParamObj.IPLan = ipbxLanGate.IPAddress;
            NetParamObj.MaskLan = ipbxLanMask.IPAddress;

            NetParamObj.ApName = tbxESSID.Text;
            NetParamObj.ApPassword = tbxPwd.Text;
            // IsChecked is bool?, so a null state is saved as false.
            if (ckbxAPAble.IsChecked == true)
                NetParamObj.ApEnable = true;
            else
                NetParamObj.ApEnable = false;
        }

        private void LanguangeHint()
        {
            // The XAML already holds the Chinese text, so English labels are set only when the
            // language is not Chinese.
            if (MLanguage.IsChinese) { return; }

            this.lbtitle.Content = "Lan Param";
            this.lbLanParam.Content = "LAN";
            this.lbLanDHCP.Content = "DHCP Service：";//DHCP服务
            this.cbxitemDHCPon.Content = "Open";//启用
            this.cbxitemDHCPoff.Content = "Close";//关闭

            this.lbLanGate.Content = "IP(Gateway)： ";//IP(网关)：           
            this.lbLanMask.Content = "Mask：";//子网掩码：
            this.lbhotspot.Content = "Hotspot";//热点
            this.ckbxAPAble.Content = "Enable Hotspot";//启用热点       
            this.lbPwd.Content = "Password：";//密码：
            this.btnWhite.Content = "WhiteList";//白名单设置
            this.btnBack.Content = "Back";
            this.btnNext.Content = "Next";
        }


        public S30LocalParam()
        {
            InitializeComponent();
            // Must come before LoadConfigInfo, which dereferences NetParamObj.
            NetParamObj = S01NetWork.WinSelf.NetworkObj;
            LanguangeHint();
            LoadConfigInfo();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving first means invalid input throws before setMenuPage changes, so the page
                // stays visible.
                SaveConfigInfo();
                S01NetWork.WinSelf.setMenuPage.Content = BackPageObj;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveConfigInfo();
                // A new restart page is created on every Next, and it reads the shared NetworkObj
                // itself.
                S40Restart MenuPageObj = new S40Restart();
                MenuPageObj.BackPageObj = this;
                S01NetWork.WinSelf.setMenuPage.Content = MenuPageObj;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


        private void btnWhite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the window closes; the window saves straight into
                // NetParamObj, so no SaveConfigInfo call is needed here.
                S31WhiteListWin win = new S31WhiteListWin(NetParamObj);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            } 
        }
    }
}
