/*
 * Runs the page that links the device's two serial channels to ports on this PC. Starting
 * validates the chosen ports through CheckSerialUse, saves the settings and sends them to the
 * device, and sends the enable command. When the device is remote, it also opens a tunnel per
 * channel. It then bridges each enabled channel to TCP using one of two mechanisms picked by the
 * mode combo. VirtualComExit undoes this work. The Coms array is shared state: it is filled at
 * start and read at exit, so exit relies on a start having run first.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ExtendFunction;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.VirtualTrans;
using BoxV2_02_Aiot.UI.MsgWin;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N03REMOTETrans
{
    /// <summary>
    /// VirSerialCom.xaml 的交互逻辑
    /// </summary>
    public partial class VirSerialCom : Page
    {
        /// <summary>
        /// Holds the PC port name chosen for COM0 and COM1, or "" when that channel is disabled.
        /// CheckSerialUse fills it and both start paths read it. Start and exit treat Length &gt; 1
        /// as "channel enabled", and exit clears both entries back to "".
        /// </summary>
        string[] Coms;
        /// <summary>
        /// 是否使用的开源的虚拟串口 //20220913 b
        /// </summary>
        public bool IsNewVComMode = true;
        /// <summary>
        /// In-process bridges for channel 0 and channel 1. Each is created only when its channel's
        /// port pair is built, so either field may still be null when com2tcpClose runs.
        /// </summary>
        ComToTcp ComToTcp0;
        ComToTcp ComToTcp1;
        /// <summary>
        /// Captures the login's tunnel server and token at construction. BtnStaVcom_Click copies
        /// them in again before each start, so a later login change is picked up.
        /// </summary>
        Frp FrpServerObj = new Frp(AboxInfo.Init.Logininfo.FrpServer, AboxInfo.Init.Logininfo.FrpToken);
        /// <summary>
        /// InitWinShow runs first because it fills the combos and selects the mode. LanguangeHint
        /// only relabels controls that already exist.
        /// </summary>
        public VirSerialCom()
        {
            InitializeComponent();
            InitWinShow();
            LanguangeHint();
        }
        /// <summary>
        /// Rebuilds the list just before the drop-down opens, so the "(Using)" marks match the
        /// ports present at that moment.
        /// </summary>
        private void CmbxC0SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshComNum(0);
        }
        private void CmbxC1SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshComNum(1);
        }
        private void btnStaVcomTest_Click(object sender, RoutedEventArgs e)
        {
        }
        //启动虚拟串口 20220913 b
        private void BtnStaVcom_Click(object sender, RoutedEventArgs e)
        {      
            // Created before the try so that the catch can close it. If CheckSerialUse throws, the
            // window has not been shown yet.
            MsgWinProcess mwp = new MsgWinProcess();
            try
            {
                #region 参数检查，赋值
                //参数设置检查
                CheckSerialUse();
                // CheckSerialUse runs before any progress is shown or any device command is sent.
                // A bad port choice therefore aborts with only a message.
                mwp.ProScale = 1;
                mwp.Show();//启动进度条
                mwp.ProScale = 5;
                DispatcherHelper.Delay(100);
                mwp.ProScale = 30;
                #endregion
                if (IsNewVComMode)
                {
                    // Clears every existing VSPD pair before new pairs are created. A false result
                    // stops the whole start.
                    if (VSPD.DeleteAll() == false) throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常，请退出BoxManager重新安装！", "The virtual serial port driver is abnormal, please quit BoxManager and reinstall!"));
                    // The settings are saved into AboxInfo first, because WriteConfig sends that
                    // object's SerialParam to the device. After that, the enable command switches
                    // the device into virtual serial mode.
                    SaveSerialParam();      //写串口配置参数到配置文件

                    DevComm.Init.WriteConfig(ConfigType.SerialTransmit, AboxInfo.Init);//启动时写入串口参数                                                 
                    DispatcherHelper.Delay(10);
                    DevComm.Init.SendCommand(ABoxCmdName.VirtualSerialEnable); //发送启动虚拟串口命令
                    #region 新虚拟串口
                    string ip = AboxInfo.Init.Basinfo.DeviceIP;
                    // In remote mode each enabled channel gets its own tunnel config file and
                    // process. The connect target is then loopback, because the bridges reach the
                    // device through these local tunnel endpoints.
                    if (GlbObj.Init.IsRemote)   //启动客户端
                    {
                        // Any tunnel still running is closed first. The server address and token
                        // are then refreshed from the current login.
                        Frp.FrpClose();
                        FrpServerObj.ServerAddr = AboxInfo.Init.Logininfo.FrpServer;
                        FrpServerObj.ServerToken = AboxInfo.Init.Logininfo.FrpToken;
                        mwp.ProScale = 45;
                        if (Coms[0].Length > 1)
                        {
                            FrpServerObj.FrpConfigSerialttyS0(AboxInfo.Init.DeviceID, AboxInfo.Init.DevPassWord, "rscc_COMA.ini");
                            Frp.FrpStart("rscc_COMA.ini");
                        }
                        mwp.ProScale = 50;
                        if (Coms[1].Length > 1)
                        {
                            FrpServerObj.FrpConfigSerialttyS1(AboxInfo.Init.DeviceID, AboxInfo.Init.DevPassWord, "rscc_COMB.ini");
                            Frp.FrpStart("rscc_COMB.ini");
                        }
                        // The two delays add up to 6.5 s, giving the tunnels time to come up
                        // before the bridges try to connect.
                        DispatcherHelper.Delay(3000);
                        mwp.ProScale = 60;
                        DispatcherHelper.Delay(3500);
                        ip = "127.0.0.1";
                    }
                    if (Coms[0].Length > 1)
                    {
                        // Pairs the user's chosen port with a fixed internal port. The bridge
                        // opens the internal end and connects to ip:1199 (1200 for channel 1). The
                        // parity combo's index is passed through unchanged: None = 0, Odd = 1,
                        // Even = 2.
                        if (VSPD.CreatePair(cmbxC0SelectSNo.Text, "COM210"))
                        {
                            ComToTcp0 = new ComToTcp();
                            ComToTcp0.Start("COM210", ip, 1199, cmbxC0CheckBit.SelectedIndex);
                        }
                        else { MsgHint.Show(MLanguage.Switch("COM0虚拟失败，请更换虚拟端口重试。", "COM0 virtualization failed. Please replace the virtual port and try again.")); }
                    }
                    mwp.ProScale = 70;
                    if (Coms[1].Length > 1)
                    {
                        if (VSPD.CreatePair(cmbxC1SelectSNo.Text, "COM211"))
                        {
                            ComToTcp1 = new ComToTcp();
                            ComToTcp1.Start("COM211", ip, 1200, cmbxC1CheckBit.SelectedIndex);
                        }
                        else { MsgHint.Show(MLanguage.Switch("COM1虚拟失败，请更换虚拟端口重试。", "COM1 virtualization failed. Please replace the virtual port and try again.")); }
                    }
                    #endregion
                    mwp.ProScale = 80;
                    //启动托盘菜单
                    ConfigView.Winself.CreatNotify();
                    mwp.ProScale = 100;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                    ConfigView.Winself.IsVirtrulTrans = true; //文件传输窗口隐藏
                    ConfigView.Winself.Visibility = Visibility.Hidden;
                    mwp.Close();   //关闭进度条
                }
                else
                {
                    #region 安装虚拟串口
                    // Installation runs unless both XNET0 and XNET1 appear in the serial
                    // device map. Each install call adds one XNETn/IDLEn pair.
                    if (CheckVcomInstallOld() == false)  //虚拟串口未安装，进行安装
                    {
                        try
                        {
                            mwp.ProScale = 10;
                            // If either install times out, its exception is caught here, the
                            // progress window is closed and the start ends. Nothing has been sent
                            // to the device at this point.
                            InstallDriverOld("XNET0", "IDLE0");//安装虚拟串口
                            mwp.ProScale = 20;
                            InstallDriverOld("XNET1", "IDLE1");//安装虚拟串口
                        }
                        catch (Exception ex)
                        {
                            mwp.Close();   //关闭进度条
                            MsgHint.Show(ex.Message);
                            return;
                        }
                    }
                    #endregion
                    SaveSerialParam();      //写串口配置参数到配置文件
                    DevComm.Init.WriteConfig(ConfigType.SerialTransmit, AboxInfo.Init);//启动时写入串口参数                                                 
                    DispatcherHelper.Delay(10);
                    DevComm.Init.SendCommand(ABoxCmdName.VirtualSerialEnable); //发送启动虚拟串口命令

                    #region 旧虚拟串口
                    string ip = AboxInfo.Init.Basinfo.DeviceIP;
                    // Same tunnel setup as the VSPD path: one config file and process per enabled
                    // channel, 6.5 s of waiting, then a loopback target.
                    if (GlbObj.Init.IsRemote)   //启动客户端
                    {
                        Frp.FrpClose();
                        FrpServerObj.ServerAddr = AboxInfo.Init.Logininfo.FrpServer;
                        FrpServerObj.ServerToken = AboxInfo.Init.Logininfo.FrpToken;
                        mwp.ProScale = 45;
                        if (Coms[0].Length > 1)
                        {
                            FrpServerObj.FrpConfigSerialttyS0(AboxInfo.Init.DeviceID, AboxInfo.Init.DevPassWord, "rscc_COMA.ini");
                            Frp.FrpStart("rscc_COMA.ini");
                        }
                        mwp.ProScale = 50;
                        if (Coms[1].Length > 1)
                        {
                            FrpServerObj.FrpConfigSerialttyS1(AboxInfo.Init.DeviceID, AboxInfo.Init.DevPassWord, "rscc_COMB.ini");
                            Frp.FrpStart("rscc_COMB.ini");
                        }
                        DispatcherHelper.Delay(3000);
                        mwp.ProScale = 60;
                        DispatcherHelper.Delay(3500);
                        ip = "127.0.0.1";
                    }
                    if (Coms[0].Length > 1)
                    {
                        // Renames the pair's user-facing end to the chosen port, then starts
                        // com2tcp on the XNET end. If the rename is not seen, a message is shown,
                        // but the other channel and the rest of the start still run.
                        if (GetVittualCom0Old(cmbxC0SelectSNo.Text))
                        {
                            com2tcpOld("XNET0", ip, "1199");
                        }
                        else { MsgHint.Show(MLanguage.Switch("COM0虚拟失败，请更换虚拟端口重试。", "COM0 virtualization failed. Please replace the virtual port and try again.")); }
                    }
                    mwp.ProScale = 60;
                    if (Coms[1].Length > 1)
                    {
                        if (GetVittualCom1Old(cmbxC1SelectSNo.Text))
                        {
                            com2tcpOld("XNET1", ip, "1200");
                        }
                        else { MsgHint.Show(MLanguage.Switch("COM1虚拟失败，请更换虚拟端口重试。", "COM1 virtualization failed. Please replace the virtual port and try again.")); }
                    }
                    #endregion
                    mwp.ProScale = 70;
                    //修改右键菜单
                    ConfigView.Winself.CreatNotify();
                    mwp.ProScale = 100;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                    ConfigView.Winself.IsVirtrulTrans = true; //文件传输窗口隐藏
                    ConfigView.Winself.Visibility = Visibility.Hidden; //隐藏
                    mwp.Close();   //关闭进度条
                }
                // Locks the mode choice while the mode runs, so exit tears down the same mechanism
                // that start used. VirtualComExit unlocks it again.
                cmbxVcomModel.IsEnabled=false;
            }
            catch (Exception ex)
            {
                mwp.Close();
                MsgHint.Show(ex.Message);
            }
        }

        //退出虚拟串口 20220913 b
        public bool VirtualComExit()
        {
            try
            {
                // Teardown is the reverse of start: stop the bridges, remove the port pairs, close
                // the tunnel, then tell the device to return to data monitor mode.
                if (IsNewVComMode)
                {
                    com2tcpClose();
                    try
                    {
                        // A failure to delete the pairs is reported but does not stop the exit.
                        if (!VSPD.DeleteAll())
                            throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常", "The virtual serial port driver is abnormal"));
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(ex.Message + MLanguage.Switch("\r\n卸载串口失败", "\r\n Failed to uninstall serial port"));
                    }
                    if (GlbObj.Init.IsRemote)    //终止客户端
                    {
                        Frp.FrpClose();
                    }   
                    try
                    {
                        // If the device command fails, the user chooses whether to continue.
                        // Choosing Cancel returns false and leaves Coms and the mode lock as they
                        // are.
                        DevComm.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                    }
                    catch
                    {
                        bool continueExit = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                        if (!continueExit)
                            return false;
                    }
                    Coms[0] = "";
                    Coms[1] = "";
                    MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
                }
                else
                {
                    try
                    {
                        // Each chosen port is opened and closed first. If one cannot be opened, it
                        // is treated as still held by another program and the exit is refused.
                        CheckReleaseOld();
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(ex.Message + MLanguage.Switch("\r\n请释放后再退出", "\r\n Please release before exiting"));
                        return false;
                    }
                    bool continueExit;
                    try
                    {
                        DevComm.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                    }
                    catch
                    {
                        continueExit = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                        if (!continueExit)
                            return false;
                    }
                    // Kills every process named com2tcp, not only the ones this page started.
                    com2tcpCloseOld();
                    MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
                    if (GlbObj.Init.IsRemote)    //终止客户端
                    {
                        Frp.FrpClose();
                    }
                    // For each enabled channel, renames the user-facing end back to IDLE0 or
                    // IDLE1, which frees the chosen COM number.
                    if (chbxC0Enable.IsChecked == true)
                    {
                        GetVittualCom0Old("IDLE0");//安装虚拟串口
                    }
                    if (chbxC1Enable.IsChecked == true)
                    {
                        GetVittualCom1Old("IDLE1");//安装虚拟串口
                    }

                    Coms[0] = "";
                    Coms[1] = "";
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors are only shown. The method still returns true and unlocks the
                // mode combo.
                MsgHint.Show(ex.Message);
            }
            cmbxVcomModel.IsEnabled = true;
            return true;
        }
        #region 继电器 虚拟串口模式下拉菜单选择事件 20220913b
        /// <summary>
        /// 继电器 虚拟串口模式下拉菜单选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbxVcomModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 selects the VSPD path. Any other index, including -1 when nothing is
            // selected, selects the setupc/com2tcp path.
            if (cmbxVcomModel.SelectedIndex == 0)
                IsNewVComMode = true;
            else
                IsNewVComMode = false;
        }
        #endregion
        private void LanguangeHint()
        {
            // The Chinese labels from the XAML are kept as they are. Otherwise each label is
            // replaced with its English text.
            if (MLanguage.IsChinese)
            { 
            }
            else
            {
                lbtitleVcom.Content = "Virtual Mode：";
                lbC0Name.Content = "COM0";
                lbC0Baud.Content = "Baud rate：";
                lbC0DataBit.Content = "Data bit：  ";
                lbC0CheckBit.Content = "Check bit：";
                lbC0StopBit.Content = "Stop bit：";
                lbC0SNo.Content = "Virtual port：";
                lbC0Enable.Content = "Enabled status：";
                chbxC0Enable.Content = "Enable Com0";
                lbC1Name.Content = "COM1";
                lbC1Baud.Content = "Baud rate：";
                lbC1DataBit.Content = "Data bit：  ";
                lbC1CheckBit.Content = "Check bit：";
                lbC1StopBit.Content = "Stop bit：";
                lbC1SNo.Content = "Virtual port：";
                lbC1Enable.Content = "Enabled status：";
                chbxC1Enable.Content = "Enable Com1";
                btnStaVcom.Content = "Start VCom";
            }
        }
        #region 初始化窗体显示内容
        /// <summary>
        ///  初始化窗体显示内容
        /// </summary>
        public void InitWinShow()
        {
            try
            {
                //串行口配置初始值
                cmbxC0Baud.Text = AboxInfo.Init.SerialParam.Com0BaudRate;                   //角标0为1200
                // Selecting by Text picks the item whose content equals the stored string. A
                // stored value that is not in the list leaves no item selected.
                cmbxC0DataBit.Text = AboxInfo.Init.SerialParam.Com0DataBit;
                cmbxC0CheckBit.Text = AboxInfo.Init.SerialParam.Com0CheckBit;
                cmbxC0StopBit.Text = AboxInfo.Init.SerialParam.Com0StopBit;
                // The port items have no content yet at this point. Index 0 and index 1 become
                // COM1 and COM2 after RefreshComNum runs below.
                cmbxC0SelectSNo.SelectedIndex = 0;
                chbxC0Enable.IsChecked = false;
                cmbxC1Baud.Text = AboxInfo.Init.SerialParam.Com1BaudRate;                   //角标0为1200
                cmbxC1DataBit.Text = AboxInfo.Init.SerialParam.Com1DataBit;
                cmbxC1CheckBit.Text = AboxInfo.Init.SerialParam.Com1CheckBit;
                cmbxC1StopBit.Text = AboxInfo.Init.SerialParam.Com1StopBit;
                cmbxC1SelectSNo.SelectedIndex = 1;
                chbxC1Enable.IsChecked = false;
                // Device types "2" and "3" hide the COM0 panel. They move COM1 to left margin 275,
                // the midpoint of the two panel positions 20 and 530.
                if (AboxInfo.Init.Basinfo.DeviceType == "2"|| AboxInfo.Init.Basinfo.DeviceType == "3")
                {
                    //设备2不显示COM0
                    bordVcom0.Visibility=Visibility.Hidden;
                    bordVcom1.Margin = new Thickness(275, 81, 0, 0);
                }
                RefreshComNum(0);
                RefreshComNum(1);
                btnStaVcomTest.Visibility = Visibility.Hidden;
                // The mode items are added in code so their text follows the current language.
                // Their order matches the index test in cmbxVcomModel_SelectionChanged.
                cmbxVcomModel.Items.Add(MLanguage.Switch("  模式 1 ", "  Model 1"));
                cmbxVcomModel.Items.Add(MLanguage.Switch("  模式 2 ", "  Model 2"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + ex.Message);
            }
            cmbxVcomModel.SelectedIndex = 0;  //////控件初始化完后，再设置模式，否则控件为null，会报错
        }
        #endregion

        #region 刷新电脑端口信息
        /// <summary>
        /// 刷新电脑端口信息
        /// </summary>
        private void RefreshComNum(int Vcomno)
        {
            try
            {
                // Reads the Windows serial device map. Each value's data there is a port name such
                // as "COM5".
                using (RegistryKey serialCOMMkey = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm"))
                if (serialCOMMkey != null)
                {
                    string[] keyDll = serialCOMMkey.GetValueNames();
                    // First resets all 20 items to COM1..COM20, which also removes the "(Using)"
                    // tags from earlier calls.
                    int index = 1;
                    if (Vcomno == 0)
                    {
                        foreach (ComboBoxItem item in cmbxC0SelectSNo.Items)
                        {
                            item.Content="COM" + index.ToString();
                            index++;
                        }
                        foreach (var item in keyDll)
                        {
                            string val = (string)serialCOMMkey.GetValue(item);
                            // Only values that start with "COM" mark an item. For example, "COM5"
                            // gives comnum "5" and item index 4, which becomes "COM5(Using)".
                            if (val.Substring(0, 3) == "COM")
                            {
                                string comnum = val.Substring(3, val.Length - 3);
                                try
                                {
                                    // A number above 20 falls outside the list (for example,
                                    // "COM25" gives index 24), and a non-numeric suffix fails
                                    // int.Parse. Both are caught and skipped.
                                    ComboBoxItem curItem = cmbxC0SelectSNo.Items[int.Parse(comnum) - 1] as ComboBoxItem;
                                    curItem.Content = curItem.Content?.ToString() + "(Using)";
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    else if (Vcomno == 1)
                    {
                        foreach (ComboBoxItem item in cmbxC1SelectSNo.Items)
                        {
                            item.Content = "COM" + index.ToString();
                            index++;
                        }
                        foreach (var item in keyDll)
                        {
                            string val = (string)serialCOMMkey.GetValue(item);
                            if (val.Substring(0, 3) == "COM")
                            {
                                string comnum = val.Substring(3, val.Length - 3);
                                try
                                {
                                    ComboBoxItem curItem = cmbxC1SelectSNo.Items[int.Parse(comnum) - 1] as ComboBoxItem;
                                    curItem.Content = curItem.Content?.ToString() + "(Using)";
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("刷新电脑端口信息失败：\r\n", "Failed to refresh computer port information: \r\n") + ex.Message);
            }
        }
        #endregion

        #region 检查串口使用情况
        /// <summary>
        /// 检查串口使用情况
        /// </summary>
        private void CheckSerialUse()
        {
            // Rebuilt on every start, so a channel that is now disabled stays "".
            Coms = new string[] { "", "" };

            if (chbxC0Enable.IsChecked == true)
            {
                if (!string.IsNullOrWhiteSpace(cmbxC0SelectSNo.Text))
                {
                    // Matches the "(Using)" tag added by RefreshComNum. A port marked in use
                    // cannot be chosen.
                    if (cmbxC0SelectSNo.Text.Contains("Using"))
                    {
                        throw new Exception(MLanguage.Switch("Com0虚拟端口已占用，请重新选择", "Com0 virtual port already occupied, please reselect"));
                    }
                    else
                    {
                        Coms[0] = cmbxC0SelectSNo.Text;
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("Com0虚拟端口请选择空闲的串口号", "Com0 virtual port please select idle serial number"));
                }
            }
            if (chbxC1Enable.IsChecked == true)
            {
                if (!string.IsNullOrWhiteSpace(cmbxC1SelectSNo.Text))
                {
                    if (cmbxC1SelectSNo.Text.Contains("Using"))
                    {
                        throw new Exception(MLanguage.Switch("Com1虚拟端口已占用，请重新选择", "Com1 virtual port already occupied, please reselect"));
                    }
                    else
                    {
                        Coms[1] = cmbxC1SelectSNo.Text;
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("Com1虚拟端口请选择空闲的串口号", "Com1 virtual port please select idle serial number"));
                }
            }
            // At least one channel must be enabled.
            if (chbxC0Enable.IsChecked != true && chbxC1Enable.IsChecked != true)
            {
                throw new Exception(MLanguage.Switch("设备COM口未选择", "Device COM port not selected"));
            }

            // Both entries can only be equal and non-empty here when both channels picked the same
            // port. A single enabled channel compares against "".
            if (Coms[0] == Coms[1])
            {
                throw new Exception(MLanguage.Switch("虚拟端口已被COM0选择，请重新选择COM1虚拟端口", "Virtual port has been selected by COM0, please re-select COM1 virtual port"));
            }
            // Removes the ComDB value under the COM Name Arbiter key before new ports are created.
            // Any failure, such as lacking write access, is ignored.
            ReSetComPort();
        }

        #endregion
        #region 关闭com2tcp

        /// <summary>
        /// 关闭com2tcp
        /// </summary>
        public void com2tcpClose()
        {
            // Each dispose has its own try, so a channel that was never started, leaving its field
            // null, does not stop the other from closing.
            try { ComToTcp0.Dispose(); } catch { }
            try { ComToTcp1.Dispose(); } catch { }
        }
        #endregion
        #region 查看端口是否存在
        /// <summary>
        /// 查看端口是否存在
        /// </summary>
        /// <param name="_com"></param>
        /// <returns></returns>
        private bool HasComOld(string _com)
        {
            // Returns true only when some device map entry equals the name exactly. A missing key
            // or a read error gives false.
            try
            {
                using (RegistryKey serialCOMMkey = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm"))
                if (serialCOMMkey != null)
                {
                    string[] keyDll = serialCOMMkey.GetValueNames();
                    foreach (var item in keyDll)
                    {
                        string val = (string)serialCOMMkey.GetValue(item);
                        if (val == _com)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region 获取虚拟串口0
        /// <summary>
        /// 获取虚拟串口
        /// </summary>
        private bool GetVittualCom0Old(string _com)
        {
            try
            {
                string path;
                // The setupc.exe folder depends on whether the system is flagged as 32-bit.
                if (GlbObj.Init.Sysx86)
                {
                    path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x32";
                }
                else
                {
                    path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x64";
                }

                // Renames the CNCB0 end of the pair to the given name. The runas verb asks Windows
                // to run it elevated.
                string parameters = "--silent change CNCB0 PortName=" + _com;
                ProcessStartInfo startInfo = new ProcessStartInfo("setupc.exe", parameters);
                startInfo.WorkingDirectory = path;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Verb = "runas";
                Process.Start(startInfo);
                // The process is not awaited. Instead the device map is polled five times at 900
                // ms, about 4.5 s in all, until the new name appears.
                for (int i = 0; i < 5; i++)
                {
                    Thread.Sleep(900);
                    if (HasComOld(_com))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region 获取虚拟串口1
        /// <summary>
        /// 获取虚拟串口
        /// </summary>
        private bool GetVittualCom1Old(string _com)
        {
            try
            {
                string path;
                if (GlbObj.Init.Sysx86)
                {
                    path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x32";
                }
                else
                {
                    path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x64";
                }

                // Same as GetVittualCom0Old, but for the CNCB1 end. It also polls 25 times at 200
                // ms, about 5 s in all.
                string parameters = "--silent change CNCB1 PortName=" + _com;
                ProcessStartInfo startInfo = new ProcessStartInfo("setupc.exe", parameters);
                startInfo.WorkingDirectory = path;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Verb = "runas";
                Process.Start(startInfo);
                for (int i = 0; i < 25; i++)
                {
                    Thread.Sleep(200);
                    if (HasComOld(_com))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region 启动串口转TCP
        /// <summary>
        /// 启动串口转TCP
        /// </summary>
        /// <param name="_com"></param>
        public void com2tcpOld(string _com, string _ip, string _port)
        {
            string path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VirtualSerialPort";
            // The "\\.\" prefix forms the Windows device path of the XNET port. com2tcp then
            // connects it to _ip on _port.
            string parameters = "--ignore-dsr \\\\.\\" + _com + " " + _ip + " " + _port;
            ProcessStartInfo startInfo = new ProcessStartInfo("com2tcp.exe", parameters);
            startInfo.WorkingDirectory = path;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Started without waiting and with no handle kept. com2tcpCloseOld later finds these
            // processes by name.
            Process.Start(startInfo);
        }
        #endregion
        #region 查看虚拟串口是否已安装
        /// <summary>
        /// 查看虚拟串口是否已安装
        /// </summary>
        private bool CheckVcomInstallOld()
        {
            try
            {
                // Reports installed when both XNET0 and XNET1 appear, compared
                // case-insensitively. A missing key makes GetValueNames throw, which is reported
                // as not installed.
                RegistryKey serialCOMMkey = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
                string[] keyDll = serialCOMMkey.GetValueNames();
                bool b0 = false, b1 = false;
                foreach (var item in keyDll)
                {
                    string val = (string)serialCOMMkey.GetValue(item);
                    if (val.ToUpper().Contains("XNET0"))
                    {
                        b0 = true;
                    }
                    if (val.ToUpper().Contains("XNET1"))
                    {
                        b1 = true;
                    }
                }
                if (b0 && b1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region 安装虚拟串口
        /// <summary>
        /// 安装虚拟串口
        /// </summary>
        public static bool InstallDriverOld(string _xnet, string _idle)
        {
            // A pair whose _xnet end already exists is not installed again.
            if (InstallOverOld(_xnet, _xnet)) return true;
            // Chooses the setupc.exe folder by the Sysx86 flag, the same folders that the rename
            // methods use.
            string path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x32";
            if (GlbObj.Init.Sysx86)
            {
                path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x32";
            }
            else
            {
                path = GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\VCom_x64";
            }

            // One install call creates a pair whose two ends are named _xnet and _idle.
            string parameters = "--silent install PortName=" + _xnet + " PortName=" + _idle;
            ProcessStartInfo startInfo = new ProcessStartInfo("setupc.exe", parameters);
            startInfo.WorkingDirectory = path;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(startInfo);
            // Polls once a second, 20 times, until both names appear in the device map. Otherwise
            // it throws the timeout message, which the caller shows.
            int overtimes = 20;
            while (overtimes-- != 0)
            {
                Thread.Sleep(1000);
                if (InstallOverOld(_xnet, _idle))
                {
                    return true;
                }
            }
            throw new Exception(MLanguage.Switch("安装虚拟串口：超时，请检查系统是否禁用数字签名", "Install virtual serial port: timeout, check system to disable digital signature"));
        }
        /// <summary>
        /// Returns true only when both names are present as exact values in the serial device map.
        /// </summary>
        private static bool InstallOverOld(string _value1, string _value2)
        {
            try
            {
                RegistryKey serialCOMMkey = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
                bool b0 = false, b1 = false;
                if (serialCOMMkey != null)
                {
                    string[] keyDll = serialCOMMkey.GetValueNames();
                    foreach (var item in keyDll)
                    {
                        string val = (string)serialCOMMkey.GetValue(item);
                        if (val == _value1)
                        {
                            b0 = true;
                        }
                        if (val == _value2)
                        {
                            b1 = true;
                        }
                    }
                }
                if (b0 && b1)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region 关闭com2tcp
        /// <summary>
        /// 关闭com2tcp
        /// </summary>
        public void com2tcpCloseOld()
        {
            // Process.Kill can throw, for example when a process has already exited. That
            // exception reaches the outer catch in VirtualComExit.
            Process[] plist = Process.GetProcesses();
            foreach (var item in plist)
            {
                if (item.ProcessName == "com2tcp")
                {
                    item.Kill();
                }
            }
        }
        #endregion
        #region 释放端口
        /// <summary>
        /// Returns true or throws. It never returns false.
        /// </summary>
        public bool CheckReleaseOld()
        {
            if (Coms[0].Length > 1)
            {
                try
                {
                    // Only ports that Windows currently lists are tested. A port that has
                    // disappeared passes without being opened.
                    string[] ports = SerialPort.GetPortNames();
                    foreach (string port in ports)
                    {
                        if (port == Coms[0])
                        {
                            // If another program still holds the port, Open throws. The catch
                            // below turns that into a message naming the port.
                            SerialPort releasCom = new SerialPort(Coms[0]);
                            releasCom.Open();
                            releasCom.Close();
                        }
                    }
                }
                catch
                {
                    throw new Exception(Coms[0] + MLanguage.Switch(" 未关闭", "not closed"));
                }
            }
            if (Coms[1].Length > 1)
            {
                try
                {
                    string[] ports = SerialPort.GetPortNames();
                    foreach (string port in ports)
                    {
                        if (port == Coms[1])
                        {
                            SerialPort releasCom = new SerialPort(Coms[1]);
                            releasCom.Open();
                            releasCom.Close();
                        }
                    }
                }
                catch
                {
                    throw new Exception(Coms[1] + MLanguage.Switch(" 未关闭", "not closed"));
                }
            }
            return true;
        }
        #endregion
        #region 重置计算机端口列表
        /// <summary>
        /// 重置计算机端口列表
        /// </summary>
        private void ReSetComPort()
        {
            try
            {
                // The key is opened writable, which is needed for DeleteValue.
                using (RegistryKey CIRMCMkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\COM Name Arbiter", true))
                if (CIRMCMkey != null)
                {
                    CIRMCMkey.DeleteValue("ComDB");
                }
            }
            catch { }
        }
        #endregion

        #region 保存串口参数
        /// <summary>
        /// 写入串口参数到配置文件
        /// </summary>
        private void SaveSerialParam()
        {
            // Both channels are always copied, even a disabled one. The values are the combo
            // texts, such as "9600" or "Even".
            AboxInfo.Init.SerialParam.Com0BaudRate = cmbxC0Baud.Text;
            AboxInfo.Init.SerialParam.Com0DataBit = cmbxC0DataBit.Text;
            AboxInfo.Init.SerialParam.Com0CheckBit = cmbxC0CheckBit.Text;
            AboxInfo.Init.SerialParam.Com0StopBit = cmbxC0StopBit.Text;

            AboxInfo.Init.SerialParam.Com1BaudRate = cmbxC1Baud.Text;
            AboxInfo.Init.SerialParam.Com1DataBit = cmbxC1DataBit.Text;
            AboxInfo.Init.SerialParam.Com1CheckBit = cmbxC1CheckBit.Text;
            AboxInfo.Init.SerialParam.Com1StopBit = cmbxC1StopBit.Text;
        }
        #endregion

    }
}
