/*
 * Final step of the network wizard. Back only returns to BackPageObj. Restart asks for
 * confirmation, then merges the three uplink slots (wanParam1 to wanParam3 on S01NetWork.WinSelf)
 * into the NetWork object. It sets WorkMode from slot 1 and picks a Priority code from the order
 * of the three modes. The result is placed in AboxInfo.Init, written with WriteConfig and
 * activated with ConfigEnable. The cached device info is then reset and the config window closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork
{
    /// <summary>
    /// S40Restart.xaml 的交互逻辑
    /// </summary>
    public partial class S40Restart : Page
    {
        /// <summary>
        /// Page shown when Back is pressed; S30LocalParam sets it to itself.
        /// </summary>
        public Object BackPageObj;//登记跳转地址
        /// <summary>
        /// The same shared NetworkObj that S30LocalParam and the whitelist window edit.
        /// </summary>
        private NetWork NetParamObj;

        public S40Restart()
        {
            InitializeComponent();
            NetParamObj = S01NetWork.WinSelf.NetworkObj;
            lbtitle.Content = MLanguage.Switch("Box重启生效", "Box restart takes effect");
            this.btnRestart.Content = MLanguage.Switch("重启生效", "Restart");
            this.btnBack.Content = MLanguage.Switch("返回", "Back");
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S01NetWork.WinSelf.setMenuPage.Content = BackPageObj;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Copies one slot's settings into the WiFi or Cable fields of netParamObj, chosen by its
        /// WorkMode; Disable and 4G slots copy nothing.
        /// </summary>
        private void SaveWanParam(WanParam21 wanParam, NetWork netParamObj)
        {
            // 每点击 上一步 或 下一步 都会更新 wanParam1.Mode 的状态，所以要屏蔽DISABLE模式
            if ( (wanParam.WorkMode == "Disable") ||  (wanParam.WorkMode == "4G") )
                return;
            if (wanParam.WorkMode == "WIFI")
            {
                // Static address, mask and gateway are copied only when DHCP is off; otherwise the
                // stored values stay as they were.
                netParamObj.IsDhcpWiFi = wanParam.IsDhcpWan;
                if (!netParamObj.IsDhcpWiFi)
                {
                    netParamObj.IPWanWiFi = wanParam.IPWan;
                    netParamObj.MaskWiFi = wanParam.Mask;
                    netParamObj.GatewayWiFi = wanParam.Gateway;
                }

                // Station name, password, channel and encryption are copied whatever the DHCP
                // setting.
                netParamObj.StaChannel = wanParam.StaChannel;
                netParamObj.StaEncryptShow = wanParam.StaEncryptShow;
                netParamObj.StaName = wanParam.StaName;
                netParamObj.StaPassword = wanParam.StaPassword;
                netParamObj.IsAutoDnsWiFi = wanParam.IsAutoDns;
                if (!netParamObj.IsAutoDnsWiFi)
                    netParamObj.MasterDNSWiFi = wanParam.MasterDNS;

            }
            else if (wanParam.WorkMode == "Cable")
            {
                // The Cable branch follows the WiFi pattern but writes the non-WiFi fields
                // (IsDhcp, IPWan, Mask, Gateway, DNS).
                netParamObj.IsDhcp = wanParam.IsDhcpWan;
                if (!netParamObj.IsDhcp)
                {
                    netParamObj.IPWan = wanParam.IPWan;
                    netParamObj.Mask = wanParam.Mask;
                    netParamObj.Gateway = wanParam.Gateway;
                }

                netParamObj.IsAutoDns = wanParam.IsAutoDns;
                if (!netParamObj.IsAutoDns)
                    netParamObj.MasterDNS = wanParam.MasterDNS;
            }
        }

        /// <summary>
        /// Order matters: all three slots are merged first, then WorkMode is taken from slot 1,
        /// then Priority is derived. If two slots share a mode, the later slot's values win,
        /// because the slots are saved in order 1, 2, 3.
        /// </summary>
        private void SavePriorityNetMode()
        { 
            WanParam21 wanParam1 = S01NetWork.WinSelf.wanParam1;
            WanParam21 wanParam2 = S01NetWork.WinSelf.wanParam2;
            WanParam21 wanParam3 = S01NetWork.WinSelf.wanParam3;
            // 1. 首先将三种网络模式的状态都保存一遍
            SaveWanParam(wanParam1, NetParamObj);
            SaveWanParam(wanParam2, NetParamObj);
            SaveWanParam(wanParam3, NetParamObj);
            // 2. 将WanPara1.Mode 拷贝到Box 模式中
            NetParamObj.WorkMode = wanParam1.WorkMode ;
            // 3. 通过三个值来确定 优先级策略
            NetParamObj.Priority = "0";
            // Any combination not listed below keeps "0", for example slot 2 Disable or a repeated
            // mode. Traces: 4G, Cable, WIFI gives "1"; WIFI, Cable, Disable gives "11".
            if (wanParam1.WorkMode == "4G")
            {
                if (wanParam2.WorkMode == "WIFI")
                {
                    if (wanParam3.WorkMode == "Cable")
                       NetParamObj.Priority = "2";  
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "7";                   
                }
                else if (wanParam2.WorkMode == "Cable")
                {
                    if (wanParam3.WorkMode == "WIFI")
                        NetParamObj.Priority = "1";
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "9";                    
                }
            }
            else if (wanParam1.WorkMode == "WIFI")
            {
                if (wanParam2.WorkMode == "4G")
                {
                    if (wanParam3.WorkMode == "Cable")
                        NetParamObj.Priority = "5";
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "8";
                }
                else if (wanParam2.WorkMode == "Cable")
                {
                    if (wanParam3.WorkMode == "4G")
                        NetParamObj.Priority = "6";
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "11";
                }
            }
            else if (wanParam1.WorkMode == "Cable")
            {
                if (wanParam2.WorkMode == "4G")
                {
                    if (wanParam3.WorkMode == "WIFI")
                        NetParamObj.Priority = "3";
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "10";
                }
                else if (wanParam2.WorkMode == "WIFI")
                {
                    if (wanParam3.WorkMode == "4G")
                        NetParamObj.Priority = "4";
                    else if (wanParam3.WorkMode == "Disable")
                        NetParamObj.Priority = "12";
                }
            }


            
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            // The save path runs only when the YesNo prompt returns true.
            if (MsgHint.Show(MLanguage.Switch("重启后设备上网方式会生效，\r\n请确认是否重启设备", "The Internet access mode of the device will take effect after restart, \r\n please confirm whether to restart the device"),
                            "", MessageBoxButton.YesNo))
            {
                try
                {
                    // NetParamObj must be complete before it replaces AboxInfo.Init.Network,
                    // because WriteConfig sends the whole AboxInfo.Init.
                    SavePriorityNetMode();
                    AboxInfo.Init.Network = NetParamObj;

                    DevComm.Init.WriteConfig(ConfigType.InternetParam, AboxInfo.Init);
                    // Blocks the UI thread for 300 ms between the config write and the
                    // ConfigEnable command.
                    System.Threading.Thread.Sleep(300);
                    DevComm.Init.SendCommand(ABoxCmdName.ConfigEnable);
                    MsgHint.Show(MLanguage.Switch("保存成功", "Save successfully"), 1000);
                    // The cached device info is replaced and the connection disposed, so a later
                    // configuration session starts from a new AboxInfo.
                    AboxInfo.Init = new AboxInfo();
                    DevComm.Init.Dispose();
                    ConfigView.Winself.Close();

                }
                catch (Exception ex)
                {
                    // A failure in any step above is only shown, the window stays open, and steps
                    // already done (such as replacing Init.Network) stay in effect.
                    MsgHint.Show(ex.Message);
                }
            }
        }
    }
}
