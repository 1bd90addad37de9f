/*
 * Lets the user pick a free local COM port for each of the device's two serial channels and starts
 * virtual serial mode. The page loads its defaults from the device's stored serial parameters,
 * marks registry-listed ports as "(Using)" and checks the choices in CheckSerialUse. On start it
 * sends the parameters to the device and, if remote, opens one tunnel per enabled channel. It then
 * pairs each chosen port with COM210 or COM211 and bridges that twin to TCP. The Coms array and
 * the two ComToTcp fields carry the active setup from BtnStaVcom_Click to VirtualComExit, which
 * undoes it.
 */
namespace BoxUser.UI.Hmi.HmiV1
{
    using BoxUser.Business;
    using BoxUser.Business.ExtendFunction;
    using BoxUser.Business.VirtualTrans;
    using BoxUser.UI.MsgWin;
    using HmiCommunication;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    public partial class HmiVirSerial : Page
    {
        /// <summary>
        /// Holds the most recently constructed page, assigned in the constructor before InitWinShow
        /// runs.
        /// </summary>
        public static HmiVirSerial WinSelf;
        /// <summary>
        /// Chosen local port names, index 0 for Com0 and 1 for Com1, with "" for a disabled
        /// channel. CheckSerialUse sets it, the start handler reads it and VirtualComExit blanks
        /// both entries.
        /// </summary>
        private string[] Coms;
        /// <summary>
        /// Bridge for channel 0, created only when its pair is created; it stays null otherwise.
        /// </summary>
        private ComToTcp ComToTcp0;
        private ComToTcp ComToTcp1;

        /// <summary>
        /// Runs on Loaded and overwrites the Chinese XAML captions with English unless the UI
        /// language is Chinese. Combo box items are not touched.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) { return; }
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

        /// <summary>
        /// InitWinShow needs HmiWinV1.Winself.HmiDevObj already set, because it reads the device's
        /// parameters during construction.
        /// </summary>
        public HmiVirSerial()
        {
            this.InitializeComponent();
            WinSelf = this;
            this.InitWinShow();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LanguangeHint();
        }

        /// <summary>
        /// Rebuilds the port list before the drop-down opens, so the "(Using)" marks reflect ports
        /// added or removed since the last refresh.
        /// </summary>
        private void CmbxC0SelectSNo_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RefreshComNum(0);
        }

        private void CmbxC1SelectSNo_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RefreshComNum(1);
        }

        private void BtnStaVcom_Click(object sender, RoutedEventArgs e)
        {
            //开启虚拟模式
            MsgWinProcess winPro = new MsgWinProcess();
            // Any exception, including a validation failure from CheckSerialUse, closes the
            // progress window and shows its message. Bridges and port pairs already created are
            // removed again; other steps already done are left in place.
            try
            {
                // Runs before the progress window appears, so an invalid choice fails without
                // showing it. On success it also fills Coms, which the pairing steps below test.
                CheckSerialUse();
                winPro.ProScale = 1;
                winPro.Show();
                winPro.ProScale = 5;
                DispatcherHelper.Delay(100);
                winPro.ProScale = 30;


                //卸载上一次虚拟串口 避免出现问题
                if (!VSPD.DeleteAll())
                {
                    // VSPD.DeleteAll returning false ends the start here, before any parameters
                    // are sent to the device.
                    throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常，请退出BoxManager重新安装！", "The virtual serial port driver is abnormal, please quit BoxManager and reinstall!"));

                }
               List<SerialPortParam> listParams= GetVirSerialParamByPage();

                //打开HMI虚拟串口
                HmiCommV1.Init.HmiCommObj.OpenVirPort(listParams);
                DispatcherHelper.Delay(10);
                // Direct mode connects the bridges to the device's own address. In remote mode
                // this is replaced by the loopback address so the bridges go through the local
                // tunnel ends.
                string IpStr = HmiWinV1.Winself.HmiDevObj.ConnectIp;
                // One tunnel starts per enabled channel, VirCom1 for Com0 and VirCom2 for Com1.
                // The two delays add up to 6.5 seconds, and no bridge starts until both have
                // passed.
                if (GlbObj.Init.IsRemote)
                {       
                    //启动两路frp
                    if (chbxC0Enable.IsChecked == true)
                        HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VirCom1");

                    if (chbxC1Enable.IsChecked == true)
                        HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VirCom2");
                    IpStr = "127.0.0.1";
                    DispatcherHelper.Delay(3000);
                    winPro.ProScale = 60;
                    DispatcherHelper.Delay(3500);
                }                
                // Coms[0] is longer than 1 only when channel 0 was enabled and given a port name.
                // Example: "COM3" creates the pair COM3↔COM210 and bridges COM210 to TCP port
                // 1196; the parity index follows the combo order None=0, Odd=1, Even=2.
                if (Coms[0].Length > 1)
                {
                    // The combo text has no "(Using)" suffix here, because CheckSerialUse rejected
                    // any such text. If CreatePair returns false, the start fails.
                    if (VSPD.CreatePair(cmbxC0SelectSNo.Text, "COM210"))
                    {
                        ComToTcp0 = new ComToTcp();
                        ComToTcp0.Start("COM210", IpStr, 1196, cmbxC0CheckBit.SelectedIndex);
                    }
                    else
                        throw new Exception(MLanguage.Switch("Com1虚拟串口创建失败", "Com1 virtual serial port creation failed"));

                }
                winPro.ProScale = 70;
                // Channel 1 follows the same steps with twin COM211 and TCP port 1199.
                if (Coms[1].Length > 1)
                {
                    if (VSPD.CreatePair(cmbxC1SelectSNo.Text, "COM211"))
                    {
                        ComToTcp1 = new ComToTcp();
                        ComToTcp1.Start("COM211", IpStr, 1199, cmbxC1CheckBit.SelectedIndex);
                    }
                    else
                        throw new Exception(MLanguage.Switch("Com2虚拟串口创建失败", "Com2 virtual serial port creation failed"));

                }
                winPro.ProScale =80;

                HmiWinV1.Winself.CreatNotify();
                winPro.ProScale =100;

                HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;//连接设备
                HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                // From here the main window is hidden and the flag marks virtual transfer as
                // active. VirtualComExit is the counterpart that undoes this setup.
                HmiWinV1.Winself.IsVirtrulTrans = true;
                HmiWinV1.Winself.Visibility = Visibility.Hidden;
                winPro.Close();

            }
            catch (Exception ex)
            {
                winPro.Close();
                com2tcpClose();
                try
                { VSPD.DeleteAll(); }
                catch { }
                MsgHint.Show(MLanguage.Switch("虚拟串口启动失败:", "Virtual serial port startup failed:") + ex.Message);
            }

        }

        /// <summary>
        /// 虚拟退出
        /// </summary>
        public bool VirtualComExit()
        {
            // Returns false only when stopping the device's virtual mode fails and the user picks
            // Cancel; every other path, even after an unexpected exception, returns true.
            try
            {
                //关闭tcp2Com转换
                com2tcpClose();
                //卸载虚拟串口驱动
                try
                {
                    // Runs after the bridges have been disposed, so they no longer hold the paired
                    // ports when the pairs are removed. A failure here is reported but exit
                    // continues.
                    if (!VSPD.DeleteAll())
                        throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常", "The virtual serial port driver is abnormal"));
                }
                catch (Exception ex1)
                {
                    MsgHint.Show(ex1.Message + MLanguage.Switch("\r\n卸载串口失败", "\r\n Failed to uninstall serial port"));
                }
                try
                {
                    //退出虚拟串口
                    Business.HmiCommV1.Init.StopVirSerial();

                }
                catch
                {
                    bool bres = MsgHint.Show(MLanguage.Switch("HMI停止虚拟串口模式失败，是否继续退出?", "HMI failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);

                    if (!bres)
                    {
                        return false;

                    }

                }

                // Blanking Coms means a later start cannot reuse the old port choices without
                // running CheckSerialUse again.
                Coms[0] = "";
                Coms[1] = "";
                MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// 根据停止位名称获取停止位数值
        /// </summary>
        private string GetStopBitNumberByStr(string stopbit)
        {
            // Turns the device's stop-bit names into the texts listed in the stop-bit combo boxes,
            // for example "OnePointFive" becomes "1.5". Any other value gives "".
            switch (stopbit)
            {
                case "One":
                    return "1";
                case "Two":
                    return "2";
                case "OnePointFive":
                    return "1.5";
                default:
                    return "";
            }
        }

        /// <summary>
        /// 初始化界面，将设备运行模式下的参数初始化到操作界面
        /// </summary>
        public void InitWinShow()
        {
            try
            {
                // Baud rate, data bits and parity are matched by text against the combo items, and
                // stop bits go through the name conversion first.
                this.cmbxC0Baud.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].BaudRate;
                this.cmbxC0DataBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].DataBits;
                this.cmbxC0CheckBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].Parity;
                this.cmbxC0StopBit.Text = GetStopBitNumberByStr(HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].StopBits);
                // Channel 0 defaults to COM1 and channel 1 to COM2, so the defaults never collide.
                // Both channels start disabled.
                this.cmbxC0SelectSNo.SelectedIndex = 0;
                this.chbxC0Enable.IsChecked = false;
                this.cmbxC1Baud.Text =  HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].BaudRate;
                this.cmbxC1DataBit.Text =  HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].DataBits;
                this.cmbxC1CheckBit.Text =  HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].Parity;
                this.cmbxC1StopBit.Text = GetStopBitNumberByStr(HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].StopBits);
                this.cmbxC1SelectSNo.SelectedIndex = 1;
                this.chbxC1Enable.IsChecked = false;
                RefreshComNum(0);
                RefreshComNum(1);
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception: \r\n") + ex.Message);
            }
        }

        /// <summary>
        /// Vcomno picks which combo box to refresh: 0 for channel 0, 1 for channel 1, and any other
        /// value changes nothing. The method first resets the 16 items to "COM1".."COM16", then
        /// appends "(Using)" for each port listed under the registry SerialComm key.
        /// </summary>
        private void RefreshComNum(int Vcomno)
        {
            try
            {
                // SerialComm lists the serial ports present in the system as name/value pairs;
                // each value is a port name. If the key is missing, the items keep their current
                // text.
                using (RegistryKey keyCom = Registry.LocalMachine.OpenSubKey("Hardware\\DeviceMap\\SerialComm"))
                {
                string[] sSubKeys = new string[] { "" };
                if (keyCom != null)
                {
                    sSubKeys = keyCom.GetValueNames();
                    int i = 1;
                    if (Vcomno == 0)
                    {

                        foreach (ComboBoxItem cbi in cmbxC0SelectSNo.Items)
                        {
                            // Resetting first removes marks left by an earlier refresh, so a freed
                            // port loses its "(Using)" suffix.
                            cbi.Content = "COM" + i.ToString();
                            i++;
                        }
                        foreach (string sName in sSubKeys)
                        {
                            string sValue = (string)keyCom.GetValue(sName);
                            if (sValue.Substring(0, 3) == "COM")
                            {
                                // Example: the value "COM12" gives snum "12", so Items[11], the
                                // item reading "COM12", becomes "COM12(Using)". "COM20" is past
                                // the 16 items, so the index error is caught and that port is
                                // ignored.
                                string snum = sValue.Substring(3, sValue.Length - 3);
                                try
                                {
                                    ComboBoxItem cbi = cmbxC0SelectSNo.Items[int.Parse(snum) - 1] as ComboBoxItem;
                                    cbi.Content = cbi.Content?.ToString() + "(Using)";
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else if (Vcomno == 1)
                    {
                        foreach (ComboBoxItem cbi in cmbxC1SelectSNo.Items)
                        {
                            cbi.Content = "COM" + i.ToString();
                            i++;
                        }
                        foreach (string sName in sSubKeys)
                        {
                            string sValue = (string)keyCom.GetValue(sName);
                            if (sValue.Substring(0, 3) == "COM")
                            {
                                string snum = sValue.Substring(3, sValue.Length - 3);
                                try
                                {
                                    ComboBoxItem cbi = cmbxC1SelectSNo.Items[int.Parse(snum) - 1] as ComboBoxItem;
                                    cbi.Content = cbi.Content?.ToString() + "(Using)";
                                }
                                catch
                                {
                                }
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

        /// <summary>
        /// Each Dispose has its own try, so a failure or an unassigned field in channel 0 does not
        /// stop channel 1 from closing.
        /// </summary>
        public void com2tcpClose()
        {
            try
            { ComToTcp0.Dispose(); }
            catch { }
            try
            { ComToTcp1.Dispose(); }
            catch { }


        }

        /// <summary>
        /// VSPD工具删除完驱动卸载指令后并没有把串口号删除，
        /// 所以重启电脑后显示的COM口和原先一样,其实pair串口并没有创建成功，
        /// 需要清除后才能重新创建。
        /// </summary>
        private void ReSetComPort()
        {
            // Deletes the ComDB value under COM Name Arbiter, where Windows records which COM
            // numbers are reserved. Any error, such as missing write rights or a missing value, is
            // ignored and the start goes on.
            try
            {
                //打开串口映射表
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\COM Name Arbiter", true))
                if (reg != null)
                {
                    //清除ComDB
                    reg.DeleteValue("ComDB");
                }
            }
            catch{}
        }

        /// <summary>
        /// 检查选择的串口是否在使用中，以及选择的虚拟串口是否相同
        /// </summary>
        private void CheckSerialUse()
        {
            // Coms is recreated on each call, so a disabled channel always ends up "".
            Coms = new string[] { "", "" };
            if (chbxC0Enable.IsChecked == true)
            {
                if (!string.IsNullOrWhiteSpace(cmbxC0SelectSNo.Text))
                {
                    // The "(Using)" suffix added by RefreshComNum is what marks a port as taken.
                    if (cmbxC0SelectSNo.Text.Contains("Using"))
                    {
                        throw new Exception(MLanguage.Switch("Com1虚拟端口已占用，请重新选择", "Com1 virtual port already occupied, please reselect"));
                    }
                    else
                    {
                        Coms[0] = cmbxC0SelectSNo.Text;
                    }

                }
                else
                {
                    throw new Exception(MLanguage.Switch("Com1虚拟端口请选择空闲的串口号", "Com1 virtual port please select idle serial number"));
                }
            }
            if (chbxC1Enable.IsChecked == true)
            {
                if (!string.IsNullOrWhiteSpace(cmbxC1SelectSNo.Text))
                {
                    if (cmbxC1SelectSNo.Text.Contains("Using"))
                    {
                        throw new Exception(MLanguage.Switch("Com2虚拟端口已占用，请重新选择", "Com2 virtual port already occupied, please reselect"));
                    }
                    else
                    {
                        Coms[1] = cmbxC1SelectSNo.Text;
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("Com2虚拟端口请选择空闲的串口号", "Com2 virtual port please select idle serial number"));
                }
            }
            // Checked after both channels, so an error about a bad enabled port is shown before
            // the "none selected" message.
            if (chbxC0Enable.IsChecked != true && chbxC1Enable.IsChecked != true)
            {
                throw new Exception(MLanguage.Switch("设备COM口未选择", "Device COM port not selected"));
            }
            // Both entries can be equal only when two enabled channels picked the same port, for
            // example both "COM5". The case where both are "" was already rejected above.
            if (Coms[0] == Coms[1])
            {
                throw new Exception(MLanguage.Switch("虚拟端口已被COM1选择，请重新选择COM2虚拟端口", "Virtual port has been selected by COM1, please re-select COM2 virtual port"));
            }
            // Runs only after every check passes, so rejected input leaves the registry untouched.
            ReSetComPort();
        }

        /// <summary>
        /// 从界面获取参数信息
        /// </summary>
        /// <returns>参数列表</returns>
        private List<SerialPortParam> GetVirSerialParamByPage()
        {
            // Makes one entry per enabled channel, in channel order, so the list holds zero, one
            // or two entries.
            List<SerialPortParam> msPara = new List<SerialPortParam>();
            {
                if (chbxC0Enable.IsChecked == true)
                {
                    SerialPortParam msp0 = new SerialPortParam();
                    // The device-side names are fixed, COM1 for channel 0 and COM2 for channel 1,
                    // whatever local port was chosen.
                    msp0.PortName = "COM1";
                    msp0.BaudRate = cmbxC0Baud.Text;
                    msp0.DataBits = cmbxC0DataBit.Text;
                    msp0.Parity = cmbxC0CheckBit.Text;
                    // Reverses GetStopBitNumberByStr. For a text other than "1", "1.5" or "2",
                    // StopBits keeps whatever SerialPortParam starts with.
                    if (cmbxC0StopBit.Text == "1")
                        msp0.StopBits = "One";
                    else if (cmbxC0StopBit.Text == "1.5")
                        msp0.StopBits = "OnePointFive";
                    else if (cmbxC0StopBit.Text == "2")
                        msp0.StopBits = "Two";                   
                    msPara.Add(msp0);
                }
                if (chbxC1Enable.IsChecked == true)
                {
                    SerialPortParam msp1 = new SerialPortParam();
                    msp1.PortName = "COM2";
                    msp1.BaudRate = cmbxC1Baud.Text;
                    msp1.DataBits = cmbxC1DataBit.Text;
                    msp1.Parity = cmbxC1CheckBit.Text;                   
                    if (cmbxC1StopBit.Text == "1")
                        msp1.StopBits = "One";
                    else if (cmbxC1StopBit.Text == "1.5")
                        msp1.StopBits = "OnePointFive";
                    else if (cmbxC1StopBit.Text == "2")
                        msp1.StopBits = "Two";
                    msPara.Add(msp1);
                }
            }
            return msPara;
        }

       
    }
}
