/*
 * Drives the page that maps the panel's two serial ports onto virtual COM port pairs on the PC. On
 * Start, CheckSerialUse validates the selected ports and fills Coms. Existing pairs are then
 * removed, the port settings are sent to the panel, and for each chosen port a VSPD pair is
 * created with a ComToTcp relay to the device IP, or to loopback through relays in remote mode.
 * RefreshComNum marks the PC's occupied COM numbers in the selector lists with "(Using)", and
 * CheckSerialUse rejects those entries. VirtualComExit reverses the start in order: it closes the
 * relays, deletes the pairs, stops the panel's mode and clears Coms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BoxV2_02.Business;
using BoxV2_02.Business.ExtendFunction;
using Microsoft.Win32;
using System.IO.Ports;
using BoxV2_02.UI.MsgWin;
using BoxV2_02.Business.VirtualTrans;
using static BoxV2_02.Business.HmiCommV1;
using HmiCommunication;
using static BoxV2_02.Business.GlbObj;

namespace BoxV2_02.UI.Hmi.HmiV1
{
    /// <summary>
    /// HmiVirSerial.xaml 的交互逻辑
    /// </summary>
    public partial class HmiVirSerial : Page
    {
        /// <summary>
        /// Static reference to the page, reassigned to the newest instance in the constructor.
        /// </summary>
        public static HmiVirSerial WinSelf;

        /// <summary>
        /// The controls must exist before InitWinShow fills them from the device's saved serial
        /// parameters.
        /// </summary>
        public HmiVirSerial()
        {
            InitializeComponent();
            WinSelf = this;
            InitWinShow();
        }
        /// <summary>
        /// Holds the virtual port name chosen per panel port, or "" when that port is not used;
        /// CheckSerialUse writes it, the Start click reads it and VirtualComExit clears it.
        /// </summary>
        string[] Coms;
        #region VSPD
        /// <summary>
        /// One relay per panel port; each stays null until its pair is created, and com2tcpClose
        /// disposes both.
        /// </summary>
        ComToTcp ComToTcp0, ComToTcp1;

        /// <summary>
        /// 通讯端口0选择刷新通讯号
        /// </summary>
        private void CmbxC0SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs on mouse-down, before the drop-down opens, so the "(Using)" marks match the
            // ports present at that moment.
            RefreshComNum(0);
        }
        /// <summary>
        /// 通讯端口1选择刷新通讯号
        /// </summary>
        private void CmbxC1SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshComNum(1);
        }
        /// <summary>
        /// 启动虚拟串口按钮
        /// </summary>
        private void BtnStaVcom_Click(object sender, RoutedEventArgs e)
        {
            // The progress window is created outside the try so that the catch can close it on any
            // failure.
            MsgWinProcess progressWin = new MsgWinProcess();//进度框
            try
            {
                // Validation runs before the progress window is shown, so a bad selection only
                // produces the error message.
                CheckSerialUse();
                progressWin.ProScale = 1;
                progressWin.Show();
                progressWin.ProScale = 5;
                DispatcherHelper.Delay(100);

                progressWin.ProScale = 30;
                //卸载进程    
                if (!VSPD.DeleteAll())
                    throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常，请退出BoxManager重新安装！", "The virtual serial port driver is abnormal, please quit BoxManager and reinstall!"));
                //修改端口设置
                List<SerialPortParam> paramlist = GetVirSerialParamByPage();
                // Sends only the enabled ports' settings, named COM1/COM2 after the panel's ports
                // rather than the PC-side port chosen in the list.
                BoxV2_02.Business.HmiCommV1.Init.HmiCommObj.OpenVirPort(paramlist);
                DispatcherHelper.Delay(10);

                //打开虚拟端口---处理
                string ip = HmiWinV1.Winself.HmiDevObj.ConnectIp;
                // In remote mode each enabled port gets its own relay started, and the TCP relays
                // connect to loopback instead of the device IP.
                if (BoxV2_02.Business.GlbObj.Init.IsRemote)
                {
                    if (chbxC0Enable.IsChecked == true)
                        BoxV2_02.Business.HmiCommV1.Init.HmiCommObj.StratFrp(BoxV2_02.Business.HmiCommV1.FrpAppPath, "VirCom1");
                    if (chbxC1Enable.IsChecked == true)
                        BoxV2_02.Business.HmiCommV1.Init.HmiCommObj.StratFrp(BoxV2_02.Business.HmiCommV1.FrpAppPath, "VirCom2");
                    ip = "127.0.0.1";
                    // Together with the next delay this waits 6.5 s before any ComToTcp relay
                    // starts.
                    DispatcherHelper.Delay(3000);
                    progressWin.ProScale = 60;
                    DispatcherHelper.Delay(3500);
                }

                // Coms[0] is "" when port 0 is disabled, so this skips it; an enabled port holds a
                // name such as "COM5".
                if (Coms[0].Length > 1)
                {
                    if (VSPD.CreatePair(cmbxC0SelectSNo.Text, "COM210"))
                    {
                        ComToTcp0 = new ComToTcp();
                        // The parity index follows the item order None, Odd, Even, Mark, Space,
                        // which matches the numbering of System.IO.Ports.Parity.
                        ComToTcp0.Start("COM210", ip, 1196, cmbxC0CheckBit.SelectedIndex);
                    }
                    else
                        throw new Exception(MLanguage.Switch("Com1虚拟串口创建失败", "Com1 virtual serial port creation failed"));
                }
                progressWin.ProScale = 70;

                if (Coms[1].Length > 1)
                {
                    if (VSPD.CreatePair(cmbxC1SelectSNo.Text, "COM211"))
                    {
                        ComToTcp1 = new ComToTcp();
                        ComToTcp1.Start("COM211", ip, 1199, cmbxC1CheckBit.SelectedIndex);
                    }
                    else
                        throw new Exception(MLanguage.Switch("Com2虚拟串口创建失败", "Com2 virtual serial port creation failed"));
                }
                progressWin.ProScale = 80;

                // After at least one pair is set up, the notify icon takes over: the first menu
                // item is enabled, the second disabled, and the main window is hidden.
                HmiWinV1.Winself.CreatNotify();
                progressWin.ProScale = 100;
                HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                HmiWinV1.Winself.IsVirtrulTrans = true;//显示标签
                HmiWinV1.Winself.Visibility = Visibility.Hidden;
                progressWin.Close();
            }
            catch (Exception ee)
            {
                // Any validation, driver or relay failure ends here; pairs or relays that were
                // already started are removed again.
                progressWin.Close();
                com2tcpClose();
                try
                { VSPD.DeleteAll(); }
                catch { }
                MsgHint.Show(MLanguage.Switch("虚拟串口启动失败：", "Virtual serial port startup failed :") + ee.Message);
            }
        }
        /// <summary>
        /// 退出虚拟串口模式
        /// </summary>
        /// <returns></returns>
        public bool VirtualComExit()
        {
            try
            {
                // Relays are closed first, then the VSPD pairs are deleted, then the panel is told
                // to leave virtual serial mode.
                com2tcpClose();

                try
                {
                    if (!VSPD.DeleteAll())
                        throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常", "The virtual serial port driver is abnormal"));
                }
                catch (Exception e)
                {
                    MsgHint.Show(e.Message + MLanguage.Switch("\r\n卸载串口失败", "\r\n Failed to uninstall serial port"));
                }

                try
                {
                    // If the panel cannot be stopped, the operator chooses whether to go on;
                    // Cancel returns false and leaves Coms unchanged.
                    BoxV2_02.Business.HmiCommV1.Init.StopVirSerial();
                }
                catch
                {
                    bool show = MsgHint.Show(MLanguage.Switch("HMI停止虚拟串口模式失败，是否继续退出?", "HMI failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                    if (!show)
                        return false;
                }

                // Clearing both names marks both panel ports as unused until the next Start.
                Coms[0] = "";
                Coms[1] = "";

                MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
            }
            catch (Exception e1)
            {
                MsgHint.Show(e1.Message);
            }
            // True is returned for every path except the Cancel above, including when an
            // unexpected exception was shown.
            return true;
        }
        /// <summary>
        /// 检查是否已经选择虚拟串口
        /// </summary>
        private void CheckSerialUse()
        {
            // Rebuilt on every call, so a port that has been disabled since the last Start counts
            // as unused.
            Coms = new string[2] { "", "" };
            if (chbxC0Enable.IsChecked == true)
            {
                if (!string.IsNullOrWhiteSpace(cmbxC0SelectSNo.Text))
                {
                    // Matches the "(Using)" suffix that RefreshComNum adds to COM numbers already
                    // present on the PC.
                    if (cmbxC0SelectSNo.Text.Contains("Using"))
                    {
                        throw new Exception(MLanguage.Switch("Com1虚拟端口已占用，请重新选择", "Com1 virtual port already occupied, please reselect"));
                    }
                    Coms[0] = cmbxC0SelectSNo.Text;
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
                    Coms[1] = cmbxC1SelectSNo.Text;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("Com2虚拟端口请选择空闲的串口号", "Com2 virtual port please select idle serial number"));
                }
            }

            // At least one panel port must be enabled.
            if (chbxC0Enable.IsChecked != true && chbxC1Enable.IsChecked != true)
            {
                throw new Exception(MLanguage.Switch("设备COM口未选择", "Device COM port not selected"));
            }
            // Equal names are only possible when both ports are enabled with the same pick,
            // because a disabled port stays "" and an enabled one is never blank.
            if (Coms[0] == Coms[1])
            {
                throw new Exception(MLanguage.Switch("虚拟端口已被COM1选择，请重新选择COM2虚拟端口", "Virtual port has been selected by COM1, please re-select COM2 virtual port"));
            }
            //重置端口显示
            ReSetComPort();
        }


        /// <summary>
        /// 获取虚拟串口控件参数
        /// </summary>
        /// <returns></returns>
        private List<SerialPortParam> GetVirSerialParamByPage()
        {
            List<SerialPortParam> slist = new List<SerialPortParam>();
            if (chbxC0Enable.IsChecked == true)
            {
                var s = new HmiCommunication.SerialPortParam();
                // The panel-side name is fixed per row; the PC-side number chosen in the list is
                // not part of these parameters.
                s.PortName = "COM1";
                s.BaudRate = cmbxC0Baud.Text;
                s.DataBits = cmbxC0DataBit.Text;
                s.Parity = cmbxC0CheckBit.Text;
                // Converts the displayed stop bits to StopBits enum names, so "1.5" becomes
                // "OnePointFive"; any other text leaves StopBits unset.
                if (cmbxC0StopBit.Text == "1")
                    s.StopBits = "One";
                else if (cmbxC0StopBit.Text == "1.5")
                    s.StopBits = "OnePointFive";
                else if (cmbxC0StopBit.Text == "2")
                    s.StopBits = "Two";

                slist.Add(s);
            }
            if (chbxC1Enable.IsChecked == true)
            {
                var s = new HmiCommunication.SerialPortParam();
                s.PortName = "COM2";
                s.BaudRate = cmbxC1Baud.Text;
                s.DataBits = cmbxC1DataBit.Text;
                s.Parity = cmbxC1CheckBit.Text;
                if (cmbxC1StopBit.Text == "1")
                    s.StopBits = "One";
                else if (cmbxC1StopBit.Text == "1.5")
                    s.StopBits = "OnePointFive";
                else if (cmbxC1StopBit.Text == "2")
                    s.StopBits = "Two";

                slist.Add(s);
            }
            return slist;
        }

        private string GetStopBitNumberByStr(string stopbit)
        {
            // Reverse of the mapping in GetVirSerialParamByPage, turning a stored enum name back
            // into display text; unknown names give "".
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

        public void InitWinShow()
        {
            //绑定参数显示
            try
            {
                // Reads entries 0 and 1 of the saved parameters; if either is missing, the
                // exception is caught and shown, and the controls after the failing line keep
                // their defaults.
                cmbxC0Baud.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].BaudRate;
                cmbxC0DataBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].DataBits;
                cmbxC0CheckBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].Parity;
                cmbxC0StopBit.Text = GetStopBitNumberByStr(HmiWinV1.Winself.HmiDevObj.VirSerialParams[0].StopBits);
                // The virtual port lists default to COM1 and COM2 with both ports disabled, so the
                // operator must opt in.
                cmbxC0SelectSNo.SelectedIndex = 0;
                chbxC0Enable.IsChecked = false;


                cmbxC1Baud.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].BaudRate;
                cmbxC1DataBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].DataBits;
                cmbxC1CheckBit.Text = HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].Parity;
                cmbxC1StopBit.Text = GetStopBitNumberByStr(HmiWinV1.Winself.HmiDevObj.VirSerialParams[1].StopBits);
                cmbxC1SelectSNo.SelectedIndex = 1;
                chbxC1Enable.IsChecked = false;
                //显示占用的通讯端口
                RefreshComNum(0);
                RefreshComNum(1);
            }
            catch (Exception e)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + e.Message);
            }
        }

        /// <summary>
        /// 刷新计算机串口号信息
        /// </summary>
        private void RefreshComNum(int Vcomno)
        {
            try
            {
                // The SerialComm device map lists the serial ports currently present on the PC,
                // with values such as "COM3".
                using (RegistryKey keyCom = Registry.LocalMachine.OpenSubKey("Hardware\\DeviceMap\\SerialComm"))
                if (keyCom != null)
                {
                    string[] sSubKeys = keyCom.GetValueNames();
                    //设置端口重新对齐
                    int i = 1;
                    if (Vcomno == 0)
                    {
                        foreach (ComboBoxItem itemp in cmbxC0SelectSNo.Items)
                        {
                            // Item texts are reset before marking so that repeated refreshes do
                            // not append "(Using)" twice.
                            itemp.Content = "COM" + i;
                            i++;
                        }
                        foreach (string sName in sSubKeys)
                        {
                            string sValue = (string)keyCom.GetValue(sName);

                            // Worked example: the value "COM3" gives "3", index 2, and the item
                            // becomes "COM3(Using)".
                            if (sValue.Substring(0, 3) == "COM")
                            {
                                string comNumber = sValue.Substring(3, sValue.Length - 3);
                                try
                                {
                                    // A number beyond the list's 20 items, such as COM25, throws
                                    // an out-of-range error here; the empty catch skips it.
                                    ComboBoxItem itemp = cmbxC0SelectSNo.Items[int.Parse(comNumber) - 1] as ComboBoxItem;
                                    itemp.Content = itemp.Content + "(Using)";
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else if (Vcomno == 1)
                    {
                        foreach (ComboBoxItem itemp in cmbxC1SelectSNo.Items)
                        {
                            // Same marking as for port 0, applied to the second list.
                            itemp.Content = "COM" + i;
                            i++;
                        }
                        foreach (string sName in sSubKeys)
                        {
                            string sValue = (string)keyCom.GetValue(sName);

                            if (sValue.Substring(0, 3) == "COM")
                            {
                                string comNumber = sValue.Substring(3, sValue.Length - 3);
                                try
                                {
                                    ComboBoxItem itemp = cmbxC1SelectSNo.Items[int.Parse(comNumber) - 1] as ComboBoxItem;
                                    itemp.Content = itemp.Content + "(Using)";
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MsgHint.Show(MLanguage.Switch("刷新电脑端口信息失败：\r\n", "Failed to refresh computer port information: \r\n") + e.Message);
            }
        }

        public void com2tcpClose()
        {
            //关闭连接
            try
            {
                // A relay that was never created is null; the empty catch swallows that error, so
                // exit carries on.
                ComToTcp0.Dispose();
            }
            catch
            { }
            try
            {
                ComToTcp1.Dispose();
            }
            catch
            { }


        }

        private void ReSetComPort()
        {
            //删除默认值
            try
            {
                // Removes the ComDB value, in which Windows records reserved COM numbers, before
                // new pairs are created; a missing key or value is ignored.
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\COM Name Arbiter", true))
                if (reg != null)
                {
                    reg.DeleteValue("ComDB");
                }
            }
            catch
            { }
        }

        #endregion
    }
}
