/*
 * Runs a WPF settings page with three tabs. The Serial tab maps the box's two serial ports to
 * local virtual COM ports, the VPN tab starts a VPN and scans its subnet, and the USB tab shares
 * the box's USB devices and tests latency. Every start path copies form values into
 * ConfigDoc.DevConfig.Configdoc.Init, pushes them with SendJsonObject and sends a numbered
 * AboxCmd20 command: 1 for serial, 3 for VPN, 2 to stop. In remote mode it then rewrites and
 * restarts Frp tunnels before building anything locally. The serial tab has two back ends chosen
 * by IsNewVComMode: VSPD port pairs bridged by ComToTcp, or ports renamed through setupc.exe and
 * served by com2tcp.exe. Background threads poll the USB list and ping the box while the static
 * flags listFlag and pingFlag stay true, and they pass results to the UI through the Dispatcher.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.VirtualTrans;
using ConfigDoc = BoxV2_02.Business.ConfigDoc;
using ExtendFunction = BoxV2_02.Business.ExtendFunction;
using BoxV2_02.Resource;
using BoxV2_02.Resource.ControlSelf;
using BoxV2_02.Resource.DependProperty;
using BoxV2_02.UI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet
{
    /// <summary>
    /// S04RemoteTrans.xaml 的交互逻辑
    /// </summary>
    public partial class S04RemoteTrans : Page
    {
        /// <summary>
        /// Set by every constructor call, so it points at the page created last; the static
        /// RefreshDataGridList reaches datagridUSB only through this reference.
        /// </summary>
        public static S04RemoteTrans Winself;

        #region 虚拟串口代码转移
        /// <summary>
        /// True selects the VSPD/ComToTcp path and false the setupc/com2tcp path.
        /// cmbxVcomModel_SelectionChanged sets it. Both BtnStaVcom_Click and VirtualComExit branch
        /// on it, so the mode must not change between a start and its exit. The mode combo is
        /// therefore disabled after a successful start and enabled again by VirtualComExit.
        /// </summary>
        public bool IsNewVComMode = true;
        /// <summary>
        /// Port names taken from the two "Virtual port" combos at the latest start; an empty string
        /// means that channel is off. The start and exit code tests Length &gt; 1 to mean "this
        /// channel is active". BtnStaVcom_Click replaces the array and VirtualComExit blanks it.
        /// </summary>
        string[] Coms = new string[] { "", "" };
        /// <summary>
        /// Created only after VSPD.CreatePair succeeds for that channel. If a channel was never
        /// paired the field stays null, which com2tcpClose checks before disposing.
        /// </summary>
        Business.VirtualTrans.ComToTcp ComToTcp0;
        Business.VirtualTrans.ComToTcp ComToTcp1;


        /// <summary>
        /// InitWinShow needs the controls that InitializeComponent creates. LanguangeHint runs
        /// afterwards so its English texts replace the XAML's Chinese defaults and are not
        /// overwritten.
        /// </summary>
        public S04RemoteTrans()
        {
            InitializeComponent();
            Winself = this;
            InitWinShow();
            LanguangeHint();
        }

        /// <summary>
        /// Loads the saved serial and VPN settings into the controls and hides the latency widgets
        /// until the USB service starts. It then adjusts the page for local or remote use and for
        /// the device type. The last line selects mode index 0, which raises SelectionChanged and
        /// sets IsNewVComMode to true.
        /// </summary>
        public void InitWinShow()
        {
            cmbxC0Baud.Text = ConfigDoc.DevConfig.Configdoc.Init.Com0BaudRate;
            cmbxC0DataBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com0DataBit;
            cmbxC0CheckBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com0CheckBit;
            cmbxC0StopBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com0StopBit;
            // Index 0 is COM1 and index 1 (set for COM1 below) is COM2, so the two defaults never
            // match the Coms[0] == Coms[1] check in BtnStaVcom_Click.
            cmbxC0SelectSNo.SelectedIndex = 0;
            chbxC0Enable.IsChecked = false;

            cmbxC1Baud.Text = ConfigDoc.DevConfig.Configdoc.Init.Com1BaudRate;
            cmbxC1DataBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com1DataBit;
            cmbxC1CheckBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com1CheckBit;
            cmbxC1StopBit.Text = ConfigDoc.DevConfig.Configdoc.Init.Com1StopBit;
            cmbxC1SelectSNo.SelectedIndex = 1;
            chbxC1Enable.IsChecked = false;

            ipbxVpnGate.IPAddress = ConfigDoc.DevConfig.Configdoc.Init.VPNGate;
            ipbxVpnMask.IPAddress = ConfigDoc.DevConfig.Configdoc.Init.VPNMask;
            ipbxVpnStart.IPAddress = ConfigDoc.DevConfig.Configdoc.Init.VpnStartIp;
            ipbxVpnStop.IPAddress = ConfigDoc.DevConfig.Configdoc.Init.VpnEndIp;
            VpnStopShow();
            hlbNetTime.Visibility = Visibility.Hidden;
            labNetTime.Visibility = Visibility.Hidden;
            btnNetTime.Visibility = Visibility.Hidden;

            // In local mode the licence buttons are enabled and the latency test is disabled,
            // because BtnNetTEST_Click does nothing unless the page is remote. The VPN tab is
            // removed from the TabControl, and any exception from the removal is ignored.
            if (!GlbObj.Init.IsRemote)
            {
                btnNetTime.IsEnabled = false;
                btnDevImPower.IsEnabled = true;
                btnImPowerQuery.IsEnabled = true;
                gridUsbVpn.Visibility = Visibility.Hidden;
                try
                {
                    tabSelectMode.Items.Remove(tabItemVPN);
                }
                catch { }
            }
            else
            {
                btnNetTime.IsEnabled = true;
                btnDevImPower.IsEnabled = false;
                btnImPowerQuery.IsEnabled = false;
            }

            // Device types 2 and 3 get no USB tab and no COM0 panel. The COM1 panel moves left
            // into the free space, and chbxC0Enable stays unchecked, so only COM1 can be enabled.
            if (GlbObj.Init.DevType == 2 || GlbObj.Init.DevType == 3)
            {
                tabUSB.Visibility = Visibility.Hidden;
                bordVcom0.Visibility = Visibility.Hidden;
                bordVcom1.Margin = new Thickness(275, 81, 0, 0);
            }


            // Marks the ports Windows already lists as "(Using)" so they can be seen before the
            // user opens either list.
            RefreshComNum(0);
            RefreshComNum(1);

            // Hides the test button, so btnStaVcomTest_Click only runs if this button is made
            // visible again.
            btnStaVcomTest.Visibility = Visibility.Hidden;
            // Index 0 maps to IsNewVComMode = true and index 1 to the older setupc/com2tcp path;
            // cmbxVcomModel_SelectionChanged relies on this order.
            cmbxVcomModel.Items.Add(MLanguage.Switch("  模式 1 ", "  Model 1"));
            cmbxVcomModel.Items.Add(MLanguage.Switch("  模式 2 ", "  Model 2"));
            cmbxVcomModel.SelectedIndex = 0;
        }

        /// <summary>
        /// Copies the serial and VPN fields back from the controls into the in-memory config, the
        /// reverse of InitWinShow. It does not call SendJsonObject, so nothing reaches the box
        /// until a start path sends it.
        /// </summary>
        public void RefreshSetParam()
        {
            ConfigDoc.DevConfig.Configdoc.Init.Com0BaudRate = cmbxC0Baud.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0DataBit = cmbxC0DataBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0CheckBit = cmbxC0CheckBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0StopBit = cmbxC0StopBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1BaudRate = cmbxC1Baud.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1DataBit = cmbxC1DataBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1CheckBit = cmbxC1CheckBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1StopBit = cmbxC1StopBit.Text;

            ConfigDoc.DevConfig.Configdoc.Init.VPNGate = ipbxVpnGate.IPAddress;
            ConfigDoc.DevConfig.Configdoc.Init.VPNMask = ipbxVpnMask.IPAddress;
            ConfigDoc.DevConfig.Configdoc.Init.VpnStartIp = ipbxVpnStart.IPAddress;
            ConfigDoc.DevConfig.Configdoc.Init.VpnEndIp = ipbxVpnStop.IPAddress;
        }


        /// <summary>
        /// The XAML texts are Chinese, so in Chinese mode nothing changes. In any other language
        /// every label, header and button on all three tabs gets an English text.
        /// </summary>
        void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;

            tabVCom.Header = "Serial port";
            lbtitleVcom.Content = "Virtual Mode："; //虚拟串口启动不成功请更改“模式”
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

            lbVpnParam.Content = "VPN parameter configuration";//"VPN参数配置";
            lbVpnGate.Content = "VPN gateway：";
            lbVPNMask.Content = "Subnet mask：";
            lbVPNSegment.Content = "VPN segment：";
            btnVpnScan.Content = "VPN device scan";//"VPN设备扫描"
            dclomIP.Header = "IP address";
            GObStatue.Header = "Statu";
            GObjValue.Header = "Ping delay";
            btnVpnStart.Content = "Start VPN";//"启动VPN"

            tabUSB.Header = "USB";
            lbUsbTitle.Content = "Device List";//"USB设备列表："
            UserName.Header = "Device Name";
            UserAction.Header = "operation";
            hlbNetTime.Content = "Net delay：";//"网络延时："
            btnNetTime.Content = "Start Net Test";
            btnSevCheck.Content = "Service test";
            btnDevImPower.Content = "Device authorize";//"设备授权"
            btnImPowerQuery.Content = "Authorize  query";//"授权查询"
            btnUsbStart.Content = "Start Service";//"启动服务"


        }
        /// <summary>
        /// A field initializer, so it reads FrpServerName and FrpToken before the constructor body
        /// runs. The start handlers copy both values again before writing tunnel files, so later
        /// config changes still apply.
        /// </summary>
        Business.VirtualTrans.Frp FrpServer = new Business.VirtualTrans.Frp(ConfigDoc.DevConfig.Configdoc.Init.FrpServerName, ConfigDoc.DevConfig.Configdoc.Init.FrpToken);
        /// <summary>
        /// Sets VComAble to "TRUE", stores the two enable checkboxes as "YES"/"NO" strings and
        /// copies the line settings of both channels. The virtual port names are not written. The
        /// caller must still call SendJsonObject to send the values.
        /// </summary>
        private void SerialViewToJson()
        {
            ConfigDoc.DevConfig.Configdoc.Init.VComAble = "TRUE";
            if (chbxC0Enable.IsChecked == true)
            {
                ConfigDoc.DevConfig.Configdoc.Init.VComS0 = "YES";
            }
            else
            {
                ConfigDoc.DevConfig.Configdoc.Init.VComS0 = "NO";
            }
            if (chbxC1Enable.IsChecked == true)
            {
                ConfigDoc.DevConfig.Configdoc.Init.VComS1 = "YES";
            }
            else
            {
                ConfigDoc.DevConfig.Configdoc.Init.VComS1 = "NO";
            }
            ConfigDoc.DevConfig.Configdoc.Init.Com0BaudRate = cmbxC0Baud.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0DataBit = cmbxC0DataBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0CheckBit = cmbxC0CheckBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com0StopBit = cmbxC0StopBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1BaudRate = cmbxC1Baud.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1DataBit = cmbxC1DataBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1CheckBit = cmbxC1CheckBit.Text;
            ConfigDoc.DevConfig.Configdoc.Init.Com1StopBit = cmbxC1StopBit.Text;

        }
        /// <summary>
        /// 把Vcom0和Vcom1中选中的串口设置为Using
        /// </summary>
        /// <param name="Vcomno">0为com0,1为Vcom1</param>
        private void RefreshComNum(int Vcomno)
        {
            // First renames every list item by position to COM1..COMn, which drops any "(Using)"
            // added before. It then reads each value under SerialComm, where every value is a port
            // name, and appends "(Using)" to the item at index N-1 for "COMN". Example: a value
            // "COM3" gives txt "3", index 2, and item "COM3(Using)". Numbers above the list length
            // or that are not numeric fail in the inner try and are skipped.
            try
            {
                using (RegistryKey Vcom = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm"))
                if (Vcom != null)
                {
                    string[] vnames = Vcom.GetValueNames();

                    // One counter numbers the items in list order, so item k is always renamed
                    // "COM(k+1)" whatever its text was before.
                    int i = 1;
                    if (Vcomno == 0)
                    {
                        foreach (ComboBoxItem item in cmbxC0SelectSNo.Items)
                        {
                            item.Content = "COM" + i;
                            i++;
                        }
                        foreach (string vname in vnames)
                        {
                            string value = (string)Vcom.GetValue(vname);
                            // Only values starting with "COM" mark items, so ports registered
                            // under other names, such as XNET0 from the older driver, never show
                            // as used.
                            if (value.Substring(0, 3) == "COM")
                            {
                                string txt = value.Substring(3, value.Length - 3);
                                try
                                {
                                    ComboBoxItem citem = cmbxC0SelectSNo.Items[int.Parse(txt) - 1] as ComboBoxItem;
                                    citem.Content = citem.Content?.ToString() + "(Using)";
                                }
                                catch { }
                            }
                        }
                    }
                    else if (Vcomno == 1)
                    {
                        foreach (ComboBoxItem item in cmbxC1SelectSNo.Items)
                        {
                            item.Content = "COM" + i;
                            i++;
                        }
                        foreach (string vname in vnames)
                        {
                            string value = (string)Vcom.GetValue(vname);
                            if (value.Substring(0, 3) == "COM")
                            {
                                string txt = value.Substring(3, value.Length - 3);
                                try
                                {
                                    ComboBoxItem citem = cmbxC1SelectSNo.Items[int.Parse(txt) - 1] as ComboBoxItem;
                                    citem.Content = citem.Content?.ToString() + "(Using)";
                                }
                                catch { }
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
        /// Always returns true, so the new-mode start never shows the driver-missing message and
        /// goes straight on to VSPD.DeleteAll.
        /// </summary>
        private bool CheckVcomInstall()
        {
            return true;
        }

        #region 关闭和释放虚拟com口
        //关闭虚拟com服务
        public void com2tcpClose()
        {
            // Each bridge is disposed in its own try, so an error from the first does not keep the
            // second open. Neither field is set back to null afterwards.
            try
            {
                if (ComToTcp0 != null) ComToTcp0.Dispose();
            }
            catch { }
            try
            {
                if (ComToTcp1 != null) ComToTcp1.Dispose();
            }
            catch { }
        }

        #endregion


        #region VCom Version1.0
        //虚拟串口服务启动     ====> V2.0.2升级---此版本无法使用modbus电表与KV远程工具通讯
        private bool HasComOld(string _com)
        {
            // Returns true only when some SerialComm value equals _com exactly, case included. A
            // missing key or any exception gives false. GetVittualCom0Old and GetVittualCom1Old
            // poll it to see when a rename has taken effect.
            try
            {
                RegistryKey Vcom = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
                if (Vcom != null)
                {
                    string[] vnames = Vcom.GetValueNames();
                    foreach (string vname in vnames)
                    {
                        string value = (string)Vcom.GetValue(vname);
                        if (value == _com)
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
        //命令行参数只允许字母、数字、点和下划线
        private static bool IsSafeCmdArg(string arg)
        {
            if (string.IsNullOrEmpty(arg)) return false;
            foreach (char c in arg)
            {
                if (!char.IsLetterOrDigit(c) && c != '.' && c != '_') return false;
            }
            return true;
        }
        /// <summary>
        /// Runs setupc.exe elevated from the x32 or x64 folder with "change CNCB0
        /// PortName=&lt;_com&gt;" and does not wait for it to exit. It then polls the registry for
        /// the new name. It returns false when _com fails IsSafeCmdArg, when the name never
        /// appears, or when anything throws, including Process.Start.
        /// </summary>
        private bool GetVittualCom0Old(string _com)
        {
            try
            {
                if (!IsSafeCmdArg(_com)) return false;
                string setup;
                if (GlbObj.Init.Sysx86)
                    setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x32";
                else
                    setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x64";
                string arg = "--silent change CNCB0 PortName=" + _com;//COM90

                // The "runas" verb only works through shell execution, which is the
                // ProcessStartInfo default on .NET Framework; setupc.exe is looked up in
                // WorkingDirectory.
                ProcessStartInfo proc = new ProcessStartInfo("setupc.exe", arg); //创建一个进程
                proc.WorkingDirectory = setup;
                proc.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Verb = "runas";//代表管理员权限执行
                Process.Start(proc);

                //5秒内分5次判断是否成功
                for (int ICnt = 0; ICnt < 5; ICnt++)
                {
                    // Five rounds of 900 ms make about 4.5 s. Each round blocks the calling
                    // thread, which is the UI thread when called from the click handlers.
                    Thread.Sleep(900);
                    if (HasComOld(_com)) { return true; }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Same as GetVittualCom0Old but renames the CNCB1 side. It polls 25 times at 200 ms, about
        /// 5 s in all, so success is noticed sooner.
        /// </summary>
        private bool GetVittualCom1Old(string _com)
        {
            try
            {
                if (!IsSafeCmdArg(_com)) return false;
                string setup;
                if (GlbObj.Init.Sysx86)
                    setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x32";
                else
                    setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x64";
                string arg = "--silent change CNCB1 PortName=" + _com;//COM90

                ProcessStartInfo proc = new ProcessStartInfo("setupc.exe", arg); //创建一个进程
                proc.WorkingDirectory = setup;
                proc.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Verb = "runas";//代表管理员权限执行
                Process.Start(proc);

                //5秒内分25次判断是否成功
                for (int ICnt = 0; ICnt < 25; ICnt++)
                {
                    Thread.Sleep(200);
                    if (HasComOld(_com)) { return true; }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }

        public void com2tcpOld(string _com, string _ip, string _port)
        {
            //--ignore-dsr \\.\com90 127.0.0.1 1105
            if (!IsSafeCmdArg(_com) || !IsSafeCmdArg(_ip) || !IsSafeCmdArg(_port)) return;
            string dirwork = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VirtualSerialPort";
            string arg = @"--ignore-dsr \\.\" + _com + " " + _ip + " " + _port;

            ProcessStartInfo proc = new ProcessStartInfo("com2tcp.exe", arg); //创建一个进程
            proc.WorkingDirectory = dirwork;
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(proc);
        }
        #endregion

        #region VCom Version2.0等待更换==>X
        /// <summary>
        /// Returns true when SerialComm values contain both XNET0 and XNET1, ignoring case.
        /// BtnStaVcom_Click then skips both InstallDriverOld calls.
        /// A missing key or any exception gives false.
        /// </summary>
        private bool CheckVcomInstallOld()
        {
            try
            {
                RegistryKey Vcom = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
                string[] vnames = Vcom.GetValueNames();
                bool vcom0 = false, vcom1 = false;
                foreach (string vname in vnames)
                {
                    string value = (string)Vcom.GetValue(vname);
                    if (value.ToUpper().Contains("XNET0")) vcom0 = true;
                    if (value.ToUpper().Contains("XNET1")) vcom1 = true;
                }
                if (vcom0 && vcom1)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 安装虚拟串口的驱动程序
        /// </summary>
        public static bool InstallDriverOld(string _xnet, string _idle)
        {
            // Installs one port pair with setupc.exe "--silent install PortName=<_xnet>
            // PortName=<_idle>" and then waits for both names to appear in the registry. The
            // callers pass fixed pairs: XNET0/IDLE0 and XNET1/IDLE1. A pair whose _xnet end
            // already exists is not installed again.
            if (InstallOverOld(_xnet, _xnet)) return true;
            string setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x32";
            if (GlbObj.Init.Sysx86)
                setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x32";
            else
                setup = GlbObj.Init.ConfigToolPath + @"\modules\ABox\element\VCom_x64";



            string arg = "--silent install PortName=" + _xnet + " PortName=" + _idle;
            ProcessStartInfo proc = new ProcessStartInfo("setupc.exe", arg); //创建一个进程
            proc.WorkingDirectory = setup;
            proc.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(proc);


            // The post-decrement test gives exactly 600 rounds of one second, about ten minutes,
            // before the timeout exception. The calling thread, the UI thread here, is blocked for
            // that time.
            int ICou = 600;
            while (ICou-- != 0)
            {
                Thread.Sleep(1000);
                if (InstallOverOld(_xnet, _idle))
                    return true;
            }
            throw new Exception(MLanguage.Switch("安装虚拟串口：超时，请检查系统是否禁用数字签名", "Install virtual serial port: timeout, check system to disable digital signature"));
        }
        /// <summary>
        /// Returns true only when both names appear among the SerialComm values in the same read;
        /// any exception gives false.
        /// </summary>
        private static bool InstallOverOld(string _value1, string _value2)
        {
            try
            {
                RegistryKey Vcom = Registry.LocalMachine.OpenSubKey(@"Hardware\DeviceMap\SerialComm");
                bool foundValue1 = false, foundValue2 = false;
                if (Vcom != null)
                {
                    string[] vnames = Vcom.GetValueNames();
                    foreach (string vname in vnames)
                    {
                        string value = (string)Vcom.GetValue(vname);
                        if (value == _value1)
                            foundValue1 = true;
                        if (value == _value2)
                            foundValue2 = true;
                    }
                }
                if (foundValue1 && foundValue2)
                    return true;
                else
                    return false;
            }
            catch { return false; }
        }

        //关闭虚拟com服务
        public void com2tcpCloseOld()
        {
            // Kills every process named com2tcp on the machine, not only those started by
            // com2tcpOld, because they are matched by name alone.
            Process[] proc = System.Diagnostics.Process.GetProcesses();
            foreach (Process pro in proc)
            {
                if (pro.ProcessName == "com2tcp")
                    pro.Kill();
            }
        }

        /// <summary>
        /// 关闭虚拟串口
        /// </summary>
        public bool CheckReleaseOld()
        {
            //如果VCom启动的，则释放
            if (Coms[0].Length > 1)  //已启动
            {
                // For each active channel whose name appears in SerialPort.GetPortNames, opens and
                // closes the port to check that nothing else holds it. Any failure becomes an
                // exception naming the port. VirtualComExit turns that into a "release first"
                // message and returns false. Channels whose name is absent from the list pass
                // without a check.
                try
                {
                    string[] PortNames = SerialPort.GetPortNames();
                    foreach (string PortName in PortNames)
                    {
                        if (PortName == Coms[0])
                        {
                            
                            SerialPort com = new SerialPort(Coms[0]);
                            com.Open();
                            com.Close();
                        }
                    }
                }
                catch
                {
                    throw new Exception(Coms[0] + MLanguage.Switch(" 未关闭", "not closed"));
                }
            }

            if (Coms[1].Length > 1)  //已启动
            {
                try
                {
                    string[] PortNames = SerialPort.GetPortNames();
                    foreach (string PortName in PortNames)
                    {
                        if (PortName == Coms[1])
                        {

                            SerialPort com = new SerialPort(Coms[1]);
                            com.Open();
                            com.Close();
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

        #region 解决重启电脑后COM口混乱问题
        private void ReSetComPort()
        {
            /**
             * 解决重启电脑后COM口混乱问题,查看本机的注册表
             * 右键点击“HKEY_LOCAL_MACHINE”，点击“连接网络注册表”，
             * 然后连接其它电脑的注册表，连接后展开该目录，
             * 删除该措施后，每次启动系统时，串口是按串口的硬件位置连接的，
             * 这样就解决了插拔串口线后导致的COM口号混乱的问题。 
             **/
            try
            {
                // Opens COM Name Arbiter writable and deletes its ComDB value. This needs write
                // access to HKLM. Errors are ignored, including a missing value, for which
                // DeleteValue throws. It runs before every virtual-port start.
                RegistryKey localMachine = Registry.LocalMachine; //HKEY_LOCAL_MACHINE
                RegistryKey keyC = localMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\COM Name Arbiter", true);

                if (keyC != null)
                {
                    keyC.DeleteValue("ComDB");
                }
            }
            catch (Exception) { }
        }

        #endregion
        #region 界面
        /// <summary>
        /// Refreshes the "(Using)" marks each time the list is pressed, so the drop-down shows the
        /// ports in use right now.
        /// </summary>
        private void CmbxC0SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshComNum(0);
        }

        /// <summary>
        /// Same as the COM0 handler, for the COM1 port list.
        /// </summary>
        private void CmbxC1SelectSNo_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RefreshComNum(1);
        }

        /// <summary>
        /// Sends the serial config and command 1. In remote mode it also restarts Frp with both the
        /// COMA and COMB tunnel files, whatever the checkboxes say. No local ports or bridges are
        /// created. The button is hidden by InitWinShow.
        /// </summary>
        private void btnStaVcomTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GlbObj.Init.IsRemote)
                {
                    SerialViewToJson();
                    ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                    AboxCmd20.Init.SendCmdToAbox(1);
                    Business.VirtualTrans.Frp.FrpClose();
                    FrpServer.ServerAddr = ConfigDoc.DevConfig.Configdoc.Init.FrpServerName;
                    FrpServer.ServerToken = ConfigDoc.DevConfig.Configdoc.Init.FrpToken;
                    FrpServer.FrpConfigSerialttyS0(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMA.ini");
                    Business.VirtualTrans.Frp.FrpStart("rscc_COMA.ini");


                    FrpServer.FrpConfigSerialttyS1(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMB.ini");
                    Business.VirtualTrans.Frp.FrpStart("rscc_COMB.ini");
                }
                else
                {
                    SerialViewToJson();
                    ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                    AboxCmd20.Init.SendCmdToAbox(1);
                }
                MsgHint.Show(MLanguage.Switch("启动ABox虚拟串口成功", "Start ABox virtual serial port successfully"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("启动ABox虚拟串口失败：", "Failed to start ABox virtual serial port") + ex.Message);
            }

        }

        /// <summary>
        /// Checks the port choices, then uses the back end chosen by IsNewVComMode. The order is:
        /// send config, send command 1, in remote mode restart the Frp tunnels and wait 7.5 s, then
        /// create the local ports and their TCP bridges. On success it creates the tray icon, hides
        /// ConfigView and locks the mode combo. Any validation failure returns before ReSetComPort,
        /// so nothing is changed.
        /// </summary>
        private void BtnStaVcom_Click(object sender, RoutedEventArgs e)
        {
            // A fresh array, so a channel that is off now does not keep the port name from a
            // previous start.
            Coms = new string[] { "", "" };
            #region 数据合法性检查
            if (chbxC0Enable.IsChecked == true)  //启用Vcom0
            {
                if (!string.IsNullOrWhiteSpace(cmbxC0SelectSNo.Text))
                {
                    // "Using" can only be present after RefreshComNum has marked that item, so
                    // this rejects ports Windows already lists.
                    if (cmbxC0SelectSNo.Text.Contains("Using"))
                    {
                        MsgHint.Show(MLanguage.Switch("Com0虚拟端口已占用，请重新选择", "Com0 virtual port already occupied, please reselect"));//提示
                        return;
                    }
                    else
                        Coms[0] = cmbxC0SelectSNo.Text;

                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("Com0虚拟端口请选择空闲的串口号", "Com0 virtual port please select idle serial number"));
                    return;
                }
            }

            if (chbxC1Enable.IsChecked == true)  //启用Vcom1
            {

                if (!string.IsNullOrWhiteSpace(cmbxC1SelectSNo.Text))
                {
                    if (cmbxC1SelectSNo.Text.Contains("Using"))
                    {
                        MsgHint.Show(MLanguage.Switch("Com1虚拟端口已占用，请重新选择", "Com1 virtual port already occupied, please reselect"));
                        return;
                    }
                    else
                        Coms[1] = cmbxC1SelectSNo.Text;
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("Com1虚拟端口请选择空闲的串口号", "Com1 virtual port please select idle serial number"));
                    return;
                }
            }

            // Checked after the per-channel checks, so a checked channel with an empty port list
            // is reported first.
            if (chbxC0Enable.IsChecked != true && chbxC1Enable.IsChecked != true)//Vcom0和Vcom1都未启用
            {
                MsgHint.Show(MLanguage.Switch("设备COM口未选择", "Device COM port not selected"));
                return;
            }

            // A channel that is off holds "", so this only triggers when both are on with the same
            // port. Example: {"COM5","COM5"} is rejected, {"COM5",""} passes.
            if (Coms[0] == Coms[1])
            {
                MsgHint.Show(MLanguage.Switch("虚拟端口已被COM0选择，请重新选择COM1虚拟端口", "Virtual port has been selected by COM0, please re-select COM1 virtual port"));
                return;
            }
            #endregion 数据合法性检查

            ReSetComPort();

            if (IsNewVComMode)
            {
                if (!CheckVcomInstall())
                {
                    MsgHint.Show(MLanguage.Switch("没有安装虚拟串口的驱动程序，请退出BoxManager重新安装！", "The driver for the virtual serial port is not installed, please quit BoxManager and reinstall!"));
                    return;
                }
                // Clears every existing VSPD pair so COM210 and COM211 can be created again. A
                // failure stops here, before any config or command is sent to the box.
                if (!VSPD.DeleteAll())
                {
                    MsgHint.Show(MLanguage.Switch("虚拟串口驱动程序异常，请退出BoxManager重新安装！", "The virtual serial port driver is abnormal, please quit BoxManager and reinstall!"));
                    return;
                }


                // The ProScale values set below only move the progress window forward; the order
                // of the calls between them is what matters.
                MsgWin.MsgWinProcess msw = new MsgWin.MsgWinProcess();
                try
                {

                    msw.ProScale = 1;
                    msw.Show();

                    msw.ProScale = 5;
                    ExtendFunction.DispatcherHelper.Delay(100);

                    // Remote mode reaches the box through Frp tunnels and connects to loopback.
                    // Local mode connects straight to the box's LanIP, so it needs no tunnels and
                    // no wait.
                    if (GlbObj.Init.IsRemote)
                    {
                        msw.ProScale = 30;
                        SerialViewToJson();
                        ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                        msw.ProScale = 35;
                        AboxCmd20.Init.SendCmdToAbox(1);
                        msw.ProScale = 40;
                        // Stops all running tunnels before new tunnel files are written.
                        // ServerAddr and ServerToken are copied again so edits made since the page
                        // opened are used.
                        Business.VirtualTrans.Frp.FrpClose();
                        FrpServer.ServerAddr = ConfigDoc.DevConfig.Configdoc.Init.FrpServerName;
                        FrpServer.ServerToken = ConfigDoc.DevConfig.Configdoc.Init.FrpToken;

                        msw.ProScale = 45;
                        // Tunnels are created only for active channels: rscc_COMA.ini carries COM0
                        // and rscc_COMB.ini carries COM1.
                        if (Coms[0].Length > 1)
                        {
                            FrpServer.FrpConfigSerialttyS0(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMA.ini");
                            Business.VirtualTrans.Frp.FrpStart("rscc_COMA.ini");
                        }

                        msw.ProScale = 50;
                        if (Coms[1].Length > 1)
                        {
                            FrpServer.FrpConfigSerialttyS1(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMB.ini");
                            Business.VirtualTrans.Frp.FrpStart("rscc_COMB.ini");
                        }

                        // Waits 7.5 s in total between starting the tunnels and opening the
                        // bridges to 127.0.0.1.
                        ExtendFunction.DispatcherHelper.Delay(3000);
                        msw.ProScale = 60;
                        ExtendFunction.DispatcherHelper.Delay(4500);

                        if (Coms[0].Length > 1)
                        {
                            if (VSPD.CreatePair(cmbxC0SelectSNo.Text, "COM210"))
                            {
                                ComToTcp0 = new ComToTcp();
                                ComToTcp0.Start("COM210", "127.0.0.1", 1199, cmbxC0CheckBit.SelectedIndex);
                            }
                            else { MsgHint.Show(MLanguage.Switch("COM0虚拟失败，请更换虚拟端口重试。", "COM0 virtualization failed. Please replace the virtual port and try again.")); }
                        }

                        msw.ProScale = 70;
                        if (Coms[1].Length > 1)
                        {
                            if (VSPD.CreatePair(cmbxC1SelectSNo.Text, "COM211"))
                            {
                                ComToTcp1 = new ComToTcp();
                                ComToTcp1.Start("COM211", "127.0.0.1", 1200, cmbxC1CheckBit.SelectedIndex);
                            }
                            else { MsgHint.Show(MLanguage.Switch("COM1虚拟失败，请更换虚拟端口重试。", "COM1 virtualization failed. Please replace the virtual port and try again.")); }
                        }
                        msw.ProScale = 80;
                        // Creates the tray icon and enables only menu item 0. The USB start
                        // enables item 1 and the VPN start item 2, so the menu shows which mode is
                        // running.
                        ConfigView.Winself.CreatNotify();

                        msw.ProScale = 100;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                        ConfigView.Winself.IsVirtrulTrans = true;
                        // Hides the main window; the virtual ports keep running behind the tray
                        // icon until VirtualComExit.
                        ConfigView.Winself.Visibility = Visibility.Hidden;
                        msw.Close();
                    }
                    else
                    {
                        // Local mode uses the same sequence without Frp. The bridges connect
                        // straight to the box's LanIP on 1199 and 1200.
                        msw.ProScale = 20;
                        SerialViewToJson();
                        ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                        msw.ProScale = 30;
                        AboxCmd20.Init.SendCmdToAbox(1);

                        msw.ProScale = 50;
                        if (Coms[0].Length > 1)
                        {
                            if (VSPD.CreatePair("COM210", cmbxC0SelectSNo.Text))
                            {
                                ComToTcp0 = new ComToTcp();
                                ComToTcp0.Start("COM210", ConfigDoc.DevConfig.Configdoc.Init.LanIP, 1199, cmbxC0CheckBit.SelectedIndex);
                            }
                            else { MsgHint.Show(MLanguage.Switch("COM0虚拟失败，请更换虚拟端口重试。", "COM0 virtualization failed. Please replace the virtual port and try again.")); }
                        }

                        msw.ProScale = 60;
                        if (Coms[1].Length > 1)
                        {
                            if (VSPD.CreatePair("COM211", cmbxC1SelectSNo.Text))
                            {
                                ComToTcp1 = new ComToTcp();
                                ComToTcp1.Start("COM211", ConfigDoc.DevConfig.Configdoc.Init.LanIP, 1200, cmbxC1CheckBit.SelectedIndex);
                            }
                            else { MsgHint.Show(MLanguage.Switch("COM1虚拟失败，请更换虚拟端口重试。", "COM1 virtualization failed. Please replace the virtual port and try again.")); }
                        }
                        msw.ProScale = 70;
                        ConfigView.Winself.CreatNotify();

                        msw.ProScale = 100;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                        ConfigView.Winself.IsVirtrulTrans = true;
                        ConfigView.Winself.Visibility = Visibility.Hidden;
                        msw.Close();
                    }

                    // Locks the mode so VirtualComExit tears down with the same back end that was
                    // started.
                    cmbxVcomModel.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    // Any exception after the progress window opened closes it and shows the
                    // message. Steps already done, such as config sent or tunnels started, stay in
                    // place.
                    msw.Close();
                    MsgHint.Show(ex.Message);
                }


            }
            else
            {
                #region 虚拟串口V2.0

                // Old back end. It installs the XNET/IDLE port pairs if needed, renames the CNCB
                // side to the user's port with setupc.exe, then runs com2tcp.exe on XNET0 or XNET1
                // toward the box.
                MsgWin.MsgWinProcess msw = new MsgWin.MsgWinProcess();
                try
                {

                    msw.ProScale = 1;
                    msw.Show();

                    msw.ProScale = 5;
                    Thread.Sleep(100);

                    // Installs the pairs unless both XNET ports are registered. An install
                    // timeout or error closes the progress window and stops before anything is
                    // sent to the box.
                    if (!CheckVcomInstallOld())
                    {
                        try
                        {
                            msw.ProScale = 10;
                            InstallDriverOld("XNET0", "IDLE0");
                            msw.ProScale = 20;
                            InstallDriverOld("XNET1", "IDLE1");
                        }
                        catch (Exception ex)
                        {
                            msw.Close();
                            MsgHint.Show(ex.Message);
                            return;
                        }
                    }

                    // com2tcp always opens the fixed XNET names. The user's chosen port name goes
                    // to the CNCB side through GetVittualCom0Old and GetVittualCom1Old.
                    string xnetPort0 = "XNET0";
                    string xnetPort1 = "XNET1";
                    if (GlbObj.Init.IsRemote)
                    {
                        msw.ProScale = 30;
                        SerialViewToJson();
                        ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                        msw.ProScale = 35;
                        AboxCmd20.Init.SendCmdToAbox(1);
                        msw.ProScale = 40;
                        Business.VirtualTrans.Frp.FrpClose();
                        FrpServer.ServerAddr = ConfigDoc.DevConfig.Configdoc.Init.FrpServerName;
                        FrpServer.ServerToken = ConfigDoc.DevConfig.Configdoc.Init.FrpToken;

                        msw.ProScale = 45;
                        if (Coms[0].Length > 1)
                        {
                            FrpServer.FrpConfigSerialttyS0(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMA.ini");
                           Business.VirtualTrans.Frp.FrpStart("rscc_COMA.ini");
                        }

                        msw.ProScale = 50;
                        if (Coms[1].Length > 1)
                        {
                            FrpServer.FrpConfigSerialttyS1(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_COMB.ini");
                           Business.VirtualTrans.Frp.FrpStart("rscc_COMB.ini");
                        }

                        // Thread.Sleep here blocks the UI thread for the whole 7.5 s wait, unlike
                        // the new path's DispatcherHelper.Delay.
                        Thread.Sleep(3000);
                        msw.ProScale = 60;
                        Thread.Sleep(4500);

                        if (Coms[0].Length > 1)
                        {
                            // In remote mode a failed rename skips com2tcp for that channel
                            // without a message. The local branch below shows one.
                            if (GetVittualCom0Old(cmbxC0SelectSNo.Text))
                            {
                                com2tcpOld(xnetPort0, "127.0.0.1", "1199");
                            }
                        }

                        msw.ProScale = 70;
                        if (Coms[1].Length > 1)
                        {
                            if (GetVittualCom1Old(cmbxC1SelectSNo.Text))
                            {
                                com2tcpOld(xnetPort1, "127.0.0.1", "1200");
                            }
                        }
                        msw.ProScale = 80;
                        ConfigView.Winself.CreatNotify();

                        msw.ProScale = 100;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                        ConfigView.Winself.IsVirtrulTrans = true;
                        ConfigView.Winself.Visibility = Visibility.Hidden;
                        msw.Close();
                    }
                    else
                    {
                        msw.ProScale = 20;
                        SerialViewToJson();
                        ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
                        msw.ProScale = 30;
                        AboxCmd20.Init.SendCmdToAbox(1);

                        msw.ProScale = 50;
                        if (Coms[0].Length > 1)
                        {
                            if (GetVittualCom0Old(cmbxC0SelectSNo.Text))
                            {
                                // Local mode points com2tcp at the box's LanIP instead of
                                // loopback, so no tunnel is involved.
                                com2tcpOld(xnetPort0, ConfigDoc.DevConfig.Configdoc.Init.LanIP, "1199");
                            }
                            else
                            {
                                MsgHint.Show(MLanguage.Switch("COM0虚拟失败，请更换虚拟端口重试。", "COM0 virtualization failed. Please replace the virtual port and try again."))
                                ;
                            }
                        }

                        msw.ProScale = 60;
                        if (Coms[1].Length > 1)
                        {

                            if (GetVittualCom1Old(cmbxC1SelectSNo.Text))
                            {
                                com2tcpOld(xnetPort1, ConfigDoc.DevConfig.Configdoc.Init.LanIP, "1200");
                            }
                            else
                            {
                                MsgHint.Show(MLanguage.Switch("COM1虚拟失败，请更换虚拟端口重试。", "COM1 virtualization failed. Please replace the virtual port and try again."))
                                ;
                            }
                        }
                        msw.ProScale = 70;
                        ConfigView.Winself.CreatNotify();

                        msw.ProScale = 100;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = true;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                        ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                        ConfigView.Winself.IsVirtrulTrans = true;
                        ConfigView.Winself.Visibility = Visibility.Hidden;
                        msw.Close();
                    }
                    cmbxVcomModel.IsEnabled = false;
                }
                catch (Exception ex)
                {
                    msw.Close();
                    MsgHint.Show(ex.Message);
                }

                #endregion 虚拟串口V2.0
            }
        }

        #region 虚拟串口管理
        /// <summary>
        /// 退出虚拟串口
        /// </summary>
        public bool VirtualComExit()
        {
            // Tears down the virtual ports for the mode that is currently selected. It returns
            // false only when CheckReleaseOld fails in old mode, or when the box does not accept
            // command 2 and the user then cancels. Other exceptions are shown, and the method
            // still returns true and unlocks the mode combo.
            try
            {
                if (IsNewVComMode)
                {
                    if (GlbObj.Init.IsRemote)
                    {
                        // Closes the TCP bridges before deleting the VSPD pairs they use. A
                        // pair-removal error is shown but does not stop the exit.
                        com2tcpClose();
                        try
                        {
                            if (!VSPD.DeleteAll())
                                throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常", "The virtual serial port driver is abnormal"));
                        }
                        catch (Exception ex)
                        {
                            MsgHint.Show(ex.Message + MLanguage.Switch("\r\n卸载串口失败", "\r\n Failed to uninstall serial port"));
                        }
                        // Stops the tunnels and deletes the two tunnel files the start wrote;
                        // errors from the deletes are ignored.
                        Business.VirtualTrans.Frp.FrpClose();
                        try
                        {
                            File.Delete(GlbObj.Init.PublicDocPath + @"\PELTARO\XNET\modules\ABox\rsc\rscc_COMA.ini");
                        }
                        catch { }
                        try
                        {
                            File.Delete(GlbObj.Init.PublicDocPath + @"\PELTARO\XNET\modules\ABox\rsc\rscc_COMB.ini");
                        }
                        catch { }
                        try
                        {
                            AboxCmd20.Init.SendCmdToAbox(2);
                        }
                        catch
                        {
                            // Cancel returns false with bridges, pairs and tunnels already gone
                            // but Coms not cleared. OK goes on as if the box had stopped.
                            var vresult = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                            if (vresult == false) return false;
                        }

                        Coms[0] = "";
                        Coms[1] = "";
                        MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
                    }
                    else
                    {
                        // Local new mode has no tunnels, so only the bridges, the VSPD pairs and
                        // the box-side mode are stopped.
                        com2tcpClose();
                        try
                        {
                            if (!VSPD.DeleteAll())
                                throw new Exception(MLanguage.Switch("虚拟串口驱动程序异常", "The virtual serial port driver is abnormal"));
                        }
                        catch (Exception ex)
                        {
                            MsgHint.Show(ex.Message + MLanguage.Switch("\r\n卸载串口失败", "\r\n Failed to uninstall serial port"));
                        }
                        try
                        {
                            AboxCmd20.Init.SendCmdToAbox(2);
                        }
                        catch
                        {
                            var vresult = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                            if (vresult == false) return false;
                        }
                        Coms[0] = "";
                        Coms[1] = "";
                        MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));
                    }
                }
                else
                {
                    if (GlbObj.Init.IsRemote)
                    {
                        try
                        {
                            // Old mode checks first that the virtual ports can be opened. If
                            // another program still holds one, it returns false before the box or
                            // com2tcp is touched.
                            CheckReleaseOld();
                        }
                        catch (Exception ex)
                        {
                            MsgHint.Show(ex.Message + MLanguage.Switch("\r\n请释放后再退出", "\r\n Please release before exiting"));
                            return false;
                        }
                        try
                        {
                            AboxCmd20.Init.SendCmdToAbox(2);
                        }
                        catch
                        {
                            var vresult = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                            if (vresult == false) return false;
                        }
                        // com2tcp is killed only after the box has been told to stop, or after the
                        // user chose to go on anyway.
                        com2tcpCloseOld();
                        MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));

                        Business.VirtualTrans.Frp.FrpClose();
                        try
                        {
                            File.Delete(GlbObj.Init.PublicDocPath + @"\PELTARO\XNET\modules\ABox\rsc\rscc_COMA.ini");
                        }
                        catch { }
                        try
                        {
                            File.Delete(GlbObj.Init.PublicDocPath + @"\PELTARO\XNET\modules\ABox\rsc\rscc_COMB.ini");
                        }
                        catch { }
                        // Renames the CNCB side back to its IDLE name for each channel that is
                        // checked now. This follows the checkboxes at exit time, not the Coms used
                        // at start.
                        if (chbxC0Enable.IsChecked == true)//-----------XNET0
                        {
                            GetVittualCom0Old("IDLE0");
                        }
                        if (chbxC1Enable.IsChecked == true)//-----------XNET1
                        {
                            GetVittualCom1Old("IDLE1");
                        }

                        Coms[0] = "";
                        Coms[1] = "";
                    }
                    else
                    {
                        try
                        {
                            // Local old mode uses the same release check, then stops the box and
                            // renames the ports back to IDLE, without any tunnel work.
                            CheckReleaseOld();
                        }
                        catch (Exception ex)
                        {
                            MsgHint.Show(ex.Message + MLanguage.Switch("\r\n请释放后再退出", "\r\n Please release before exiting"));
                            return false;
                        }
                        try
                        {
                            AboxCmd20.Init.SendCmdToAbox(2);
                        }
                        catch
                        {
                            var vresult = MsgHint.Show(MLanguage.Switch("ABox停止虚拟串口模式失败，是否继续退出?", "ABox failed to stop the virtual serial port mode, do you want to continue to exit?"), "", MessageBoxButton.OKCancel);
                            if (vresult == false) return false;
                        }
                        com2tcpCloseOld();
                        MsgHint.Show(MLanguage.Switch("退出虚拟串口成功", "Exit virtual serial port successfully"));

                        if (chbxC0Enable.IsChecked == true)//-----------XNET0
                        {
                            GetVittualCom0Old("IDLE0");
                        }
                        if (chbxC1Enable.IsChecked == true)//-----------XNET1
                        {
                            GetVittualCom1Old("IDLE1");
                        }
                        Coms[0] = "";
                        Coms[1] = "";
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
            // Runs after every path that does not return false, including ones that ended in an
            // exception, so the mode can be changed again.
            cmbxVcomModel.IsEnabled = true;
            return true;
        }

        /// <summary>
        /// Index 0 selects the new back end; every other index, including -1 when nothing is
        /// selected, selects the old one.
        /// </summary>
        private void cmbxVcomModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbxVcomModel.SelectedIndex == 0)
                IsNewVComMode = true;
            else
                IsNewVComMode = false;
        }

        #endregion

        #region 重启安装虚拟网驱动程序
        /// <summary>
        /// Stops the service if it is running, starts it, and waits for each state. WaitForStatus
        /// has no timeout, so the UI thread blocks until the service gets there. Every error is
        /// ignored, including a missing service, missing rights, or a state where Start throws.
        /// </summary>
        public void RestartInstallSever(string ServeName)
        {
            try
            {
                ServiceController control = new ServiceController(ServeName);
                if (control.Status == ServiceControllerStatus.Running)
                {
                    control.Stop();
                    control.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                control.Start();
                control.WaitForStatus(ServiceControllerStatus.Running);
            }
            catch { }
        }
        #endregion
        private string StrIPHandle(string str)
        {
            int ICou = str.LastIndexOf('.');
            if (ICou > 0)
            {
                str = str.Remove(ICou + 1);
            }
            else
                MsgHint.Show(MLanguage.Switch("IP格式有误", "Wrong IP format"));
            return str;
        }

        //对USB设备进行操作时，获取USB设备名
        private string GetClientDevName(string devNmae)
        {
            // Returns the text between the first "(" and the first ")". Example: "Hub (dev7)"
            // gives "dev7". If neither bracket is present, or ")" comes before "(", or ")" is
            // missing, Substring throws and "" is returned.
            int LIndex, RIndex;
            string strClinetDevName;
            try
            {
                LIndex = devNmae.IndexOf("(");
                RIndex = devNmae.IndexOf(")");
                strClinetDevName = devNmae.Substring(LIndex + 1, RIndex - LIndex - 1);
            }
            catch
            {
                strClinetDevName = "";
            }
            return strClinetDevName;
        }

        //USB操作
        //委托声明
        public delegate void MyInvokeDeviceList();
        /// <summary>
        /// The array last shown in the grid. ResultRcive compares it by reference with
        /// deviceStrTemp, so a new array with the same contents still redraws the grid.
        /// </summary>
        private static string[] deviceStrCompare = null;
        /// <summary>
        /// Starts as a new one-item array so the first pass differs from deviceStrCompare and draws
        /// a single row with an empty name.
        /// </summary>
        private static string[] deviceStrTemp = new string[] { "" };
        /// <summary>
        /// Keeps the ResultRcive thread running. It is static, so every instance of the page shares
        /// it; BtnStartUsb_Click sets it true on start and false on exit.
        /// </summary>
        private static bool listFlag = false;
        /// <summary>
        /// Replaced with a new list on each refresh. Recbtn_PreviewMouseLeftButtonDown searches it
        /// by ListNo to find the clicked device.
        /// </summary>
        public static List<DeviceListTable> DeviceListes = new List<DeviceListTable>();
        /// <summary>
        /// Same colours as the Fill of the recbtnUsing and recbtnStop rectangles in the XAML, so a
        /// device's name colour matches the button for its state.
        /// </summary>
        private static Brush usbDeviceUsingBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E1C1C"));
        private static Brush usbDeviceStopBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0025C9"));

        //委托声明
        public delegate void MyInvokePing(string str);
        /// <summary>
        /// Keeps the NetTime thread running. BtnStartUsb_Click sets it true in remote mode without
        /// starting a thread; only BtnNetTEST_Click starts one.
        /// </summary>
        private static bool pingFlag = false;
        /// <summary>
        /// True while the VPN belongs to the USB service. It makes VpnViewToJson derive the VPN
        /// addresses from LanIP and makes VPNStart attach ReciveUsbVpnPrint instead of the log
        /// printer.
        /// </summary>
        public static bool isUSBVPN = false;
        /// <summary>
        /// Read once from GlbObj.Init.Sysx86 when the type initializes, and chooses between
        /// VirtualUsb32 and VirtualUsb. Recbtn_PreviewMouseLeftButtonDown reads Sysx86 directly
        /// instead.
        /// </summary>
        public static bool systemFlag = GlbObj.Init.Sysx86;

        /// <summary>
        /// Numbers the rows from 1 in list order and colours each one by whether its name contains
        /// "USE". A null array gives an empty grid. ItemsSource is cleared first because a plain
        /// List raises no change events, so reassigning the same kind of list needs a clean rebind.
        /// It must run on the UI thread.
        /// </summary>
        private static void RefreshDataGridList(string[] devliststr)
        {
            DeviceListes = new List<DeviceListTable>();
            if (devliststr != null)
            {
                int ICou = 1;
                foreach (string str in devliststr)
                {
                    DeviceListTable devlistable = new DeviceListTable()
                    {
                        DeviceName = str,
                        ListNo = ICou
                    };
                    // ToUpper makes the test case-insensitive, and it matches "USE" anywhere in
                    // the name.
                    if (str.ToUpper().Contains("USE"))
                    {
                        devlistable.StatueBrush = usbDeviceUsingBrush;
                    }
                    else
                    {
                        devlistable.StatueBrush = usbDeviceStopBrush;
                    }
                    DeviceListes.Add(devlistable);
                    ICou++;
                }

            }
            Winself.datagridUSB.ItemsSource = null;
            Winself.datagridUSB.ItemsSource = DeviceListes;
        }
        /// <summary>
        /// Runs on a background thread until listFlag goes false. Each pass redraws the grid on the
        /// UI thread when the fetched array is a new object, records it as shown, then fetches a
        /// new list for the current bitness. A pass takes about 450 ms plus the fetch time.
        /// </summary>
        private void ResultRcive()
        {
            while (listFlag)
            {
                if (deviceStrTemp != deviceStrCompare)
                {
                    // Invoke is synchronous, so deviceStrCompare is set before this thread fetches
                    // again, and the same array is not drawn twice.
                    datagridUSB.Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshDataGridList(deviceStrTemp);
                        deviceStrCompare = deviceStrTemp;
                    }));
                }
                Thread.Sleep(50);
                if (systemFlag)
                    deviceStrTemp = VirtualUsb32.DeviceList();
                else
                    deviceStrTemp = VirtualUsb.DeviceList();
                Thread.Sleep(400);
            }
        }
        //Ping目标IP地址，刷新网络延迟时间
        public void NetTime(object targetIP)
        {
            // Checked only at the top of each round, so stopping takes effect after the current
            // ping, which can take up to its 3.2 s timeout plus the 600 ms pause.
            while (pingFlag)
            {
                try
                {
                    string time = "";
                    string destination = targetIP.ToString().Trim();
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions();
                    options.DontFragment = true;

                    // 16 ASCII characters give a 16-byte payload sent with DontFragment set, so
                    // the packet is not split on the way.
                    string data = "test data abcabc";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    int timeout = 3200;

                    PingReply reply = pingSender.Send(destination, timeout, buffer, options);
                    if (reply.Status == IPStatus.Success)
                    {
                        // A round trip below 1 ms is reported as 0 and shown here as "1". Any
                        // non-success status shows " Time Out".
                        if (reply.RoundtripTime == 0)
                        {
                            time = "1";
                        }
                        else
                            time = reply.RoundtripTime.ToString();
                    }
                    else
                    {
                        time = " Time Out";
                    }
                    // Invoke blocks this thread until the label is updated on the UI thread, so
                    // labels are never updated out of order.
                    labNetTime.Dispatcher.Invoke(new Action(() =>
                    {
                        labNetTime.Content = time;
                    }));
                    Thread.Sleep(600);
                }
                catch
                {
                    labNetTime.Dispatcher.Invoke(new Action(() =>
                    {
                        labNetTime.Content = "network abort";
                    }));
                }
            }
        }
        /// <summary>
        /// Both rectangles in each row carry the row's ListNo in the DpInt attached property. The
        /// clicked rectangle's template name tells Use from Stop. The device ID passed on is the
        /// part of the row's name in brackets, taken by GetClientDevName.
        /// </summary>
        private void Recbtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle clickBtn = sender as Rectangle;
            int clickRow = DpInt.GetMyIntProperty(clickBtn);
            foreach (DeviceListTable vItem in DeviceListes)
            {
                if (vItem.ListNo == clickRow)
                {
                    // A name that matches neither "recbtnUsing" nor "recbtnStop" does nothing,
                    // since both tests fail.
                    if (clickBtn.Name == "recbtnUsing")
                    {
                        if (GlbObj.Init.Sysx86)
                        {
                            VirtualUsb32.DeviceUse(GetClientDevName(vItem.DeviceName));
                        }
                        else
                        {
                            VirtualUsb.DeviceUse(GetClientDevName(vItem.DeviceName));

                        }
                    }
                    if (clickBtn.Name == "recbtnStop")
                    {
                        if (GlbObj.Init.Sysx86)
                        {
                            VirtualUsb32.DeviceStopUse(GetClientDevName(vItem.DeviceName));
                        }
                        else
                        {
                            VirtualUsb.DeviceStopUse(GetClientDevName(vItem.DeviceName));
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Works only in remote mode, where it pings LanIP on a new background thread. It starts
        /// only while the USB service runs and no test is active; every other click stops the test
        /// and hides the latency labels.
        /// </summary>
        private void BtnNetTEST_Click(object sender, RoutedEventArgs e)
        {
            if (GlbObj.Init.IsRemote)
            {
                if (IsUsbStart && !IsNetTest)
                {
                    pingFlag = true;
                    ParameterizedThreadStart ts = new ParameterizedThreadStart(NetTime);
                    Thread thread = new Thread(ts);
                    thread.IsBackground = true;
                    thread.Start(ConfigDoc.DevConfig.Configdoc.Init.LanIP);
                    hlbNetTime.Visibility = Visibility.Visible;
                    labNetTime.Visibility = Visibility.Visible;
                    btnNetTime.Content = MLanguage.Switch("停止网络测试", "Stop NetTest");
                    IsNetTest = true;
                }
                else
                {
                    pingFlag = false;
                    hlbNetTime.Visibility = Visibility.Hidden;
                    labNetTime.Visibility = Visibility.Hidden;
                    btnNetTime.Content = MLanguage.Switch("启动网络测试", "Start NetTest");
                    IsNetTest = false;
                }
            }
        }

        /// <summary>
        /// Restarts the vhclient service, then runs the install, auto-find and auto-stop calls for
        /// the current bitness in that order. Service errors are ignored inside
        /// RestartInstallSever.
        /// </summary>
        private void BtnSevCheck_Click(object sender, RoutedEventArgs e)
        {
            RestartInstallSever("vhclient");
            if (systemFlag)
            {
                VirtualUsb32.VirServerInstall(); //没有安装vhclient的话这两个函数无法执行成功
                VirtualUsb32.DeviceAutoFind();
                VirtualUsb32.DeviceStopAuto();

            }
            else
            {
                VirtualUsb.VirServerInstall(); //没有安装vhclient的话这两个函数无法执行成功
                VirtualUsb.DeviceAutoFind();
                VirtualUsb.DeviceStopAuto();
            }

        }
        /// <summary>
        /// Opens the licence entry dialog modally, so this page waits until the dialog closes.
        /// </summary>
        private void BtnDevImPower_Click(object sender, RoutedEventArgs e)
        {
            S04RemoTrans.ABoxUsbLicenseInput win = new S04RemoTrans.ABoxUsbLicenseInput();
            win.ShowDialog();

        }
        /// <summary>
        /// Only chooses between the 32-bit and 64-bit USB classes; the licence query and its result
        /// are handled there.
        /// </summary>
        private void BtnImPowerQuery_Click(object sender, RoutedEventArgs e)
        {
            if (systemFlag)
                VirtualUsb32.LicenseStatu();
            else
                VirtualUsb.LicenseStatu();
        }
        /// <summary>
        /// On/off states of the USB service button and the latency test button. BtnNetTEST_Click
        /// reads both to decide whether a test may start.
        /// </summary>
        private bool IsUsbStart = false, IsNetTest = false;
        /// <summary>
        /// A second Frp object used only for the VPN tunnel. VPNStart copies the current server
        /// name and token into it before writing rscc_VPN.ini.
        /// </summary>
        Business.VirtualTrans.Frp FrpVpnServer = new Business.VirtualTrans.Frp(ConfigDoc.DevConfig.Configdoc.Init.FrpServerName, ConfigDoc.DevConfig.Configdoc.Init.FrpToken);
        /// <summary>
        /// Switches the USB service on or off. Start: in remote mode bring up the VPN for USB, then
        /// create the tray icon with item 1 enabled, start the device-list thread and lock the
        /// other tabs and ConfigView's menu. Stop: halt both threads and clear the grid; in remote
        /// mode close the VPN and send command 2; then unlock the page and hide the tray icon.
        /// </summary>
        private void BtnStartUsb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsUsbStart)//如果是USB启动
                {
                    // Must be set before VPNStart so VpnViewToJson derives the addresses from
                    // LanIP and the USB status dot handler is attached.
                    isUSBVPN = true;
                    if (GlbObj.Init.IsRemote)
                    {
                        VPNStart();
                        pingFlag = true;
                        btnNetTime.IsEnabled = true;
                        btnDevImPower.IsEnabled = true;
                        btnImPowerQuery.IsEnabled = true;
                        listFlag = true;
                    }
                    else
                    {

                    }
                    // Runs in local mode too, so the tray icon and the device list thread start
                    // even without a VPN.
                    ConfigView.Winself.CreatNotify();
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = true;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                    ConfigView.Winself.IsVirtrulTrans = true;
                    listFlag = true;
                    ThreadStart ts = new ThreadStart(ResultRcive);
                    Thread th = new Thread(ts);
                    th.IsBackground = true;
                    th.Start();
                    tabVCom.IsEnabled = false;
                    tabItemVPN.IsEnabled = false;
                    ConfigView.Winself.gridMenu.IsEnabled = false;
                    ConfigView.Winself.recSet.Visibility = Visibility.Hidden;
                    btnUsbStart.Content = MLanguage.Switch("退出服务", "Exit Service");
                    IsUsbStart = true;
                    btnNetTime.Visibility = Visibility.Visible;
                }
                else
                {
                    // Both loops end after their current pass; the threads are not joined.
                    listFlag = false;
                    pingFlag = false;
                    datagridUSB.ItemsSource = null;
                    // A new array, different by reference from deviceStrCompare, so the first pass
                    // after the next start always redraws the grid.
                    deviceStrTemp = new string[] { "" };
                    // If the box does not stop and the user cancels, the handler returns with the
                    // polling already stopped but the button still showing "Exit Service".
                    if (GlbObj.Init.IsRemote)
                    {
                        try
                        {
                            Business.VirtualTrans.OpenVPN.CloseVPN();
                            AboxCmd20.Init.SendCmdToAbox(2);
                        }
                        catch
                        {
                            var vresult = MsgHint.Show(MLanguage.Switch("ABox停止USB模式失败，是否继续退出?", "ABox failed to stop USB mode. Do you want to exit?"), "", MessageBoxButton.OKCancel);
                            if (vresult == false) return;
                        }
                        isUSBVPN = false;
                        epsVpnOk.Visibility = Visibility.Hidden;
                        btnNetTime.IsEnabled = false;
                        btnDevImPower.IsEnabled = false;
                        btnImPowerQuery.IsEnabled = false;

                    }
                    else
                    {
                    }
                    btnUsbStart.Content = MLanguage.Switch("启动服务", "Start Service");
                    IsUsbStart = false;
                    tabVCom.IsEnabled = true;
                    tabItemVPN.IsEnabled = true;
                    ConfigView.Winself.gridMenu.IsEnabled = true;
                    ConfigView.Winself.recSet.Visibility = Visibility.Visible;
                    hlbNetTime.Visibility = Visibility.Hidden;
                    labNetTime.Visibility = Visibility.Hidden;
                    btnNetTime.Visibility = Visibility.Hidden;
                    pingFlag = false;
                    hlbNetTime.Visibility = Visibility.Hidden;
                    labNetTime.Visibility = Visibility.Hidden;
                    btnNetTime.Content = MLanguage.Switch("启动网络测试", "Start Net Test");
                    IsNetTest = false;
                    ConfigView.Winself.IsVirtrulTrans = false;
                    // Hides the tray icon, since no mode is running once the USB service has
                    // stopped.
                    ConfigView.Winself.notifyIcon.Visible = false;


                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        #endregion
        #endregion
        #region VPN模块
        /// <summary>
        /// Backing field for IsVpnOk. It only changes the panels, not the VPN itself.
        /// </summary>
        private bool _isvpnok = false;
        /// <summary>
        /// The setter can be called from any thread because it uses Dispatcher.Invoke. True swaps
        /// the start log for the scan panel and clears the log; false shows the log again.
        /// BtnVpnStart_Click sets it to false before starting, and ReciveVpnPrint sets it to true.
        /// </summary>
        public bool IsVpnOk
        {
            get { return _isvpnok; }
            set
            {
                _isvpnok = value;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (_isvpnok)
                    {
                        gridvpnprint.Visibility = Visibility.Hidden;
                        gridvpnscan.Visibility = Visibility.Visible;
                        ClearRcvText();
                    }
                    else
                    {
                        gridvpnprint.Visibility = Visibility.Visible;
                        gridvpnscan.Visibility = Visibility.Hidden;
                    }
                }));
            }
        }
        /// <summary>
        /// Static on/off state of the VPN tab's start button, shared by every instance of the page.
        /// </summary>
        public static bool isVPN = false;
        /// <summary>
        /// Starts the VPN in a fixed order: build the remote link, close any running VPN, send the
        /// VPN config and command 3, restart Frp with the VPN tunnel, then start a new OpenVPN with
        /// a print handler. If sending the config or command fails, the exception is passed to the
        /// caller before any tunnel is touched.
        /// </summary>
        private void VPNStart()
        {
            Business.XNetComm.Init.MainCom.ButldRemoteLink(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, 2000);
            Business.VirtualTrans.OpenVPN.CloseVPN();
            Business.VirtualTrans.OpenVPN vVOpenVPN;
            VpnViewToJson();
            AboxCmd20.Init.SendCmdToAbox(3);
            AppendColorText("-------初始化frp------------\r\n", Brushes.DarkBlue);
            Business.VirtualTrans.Frp.FrpClose();
            FrpVpnServer.ServerAddr = ConfigDoc.DevConfig.Configdoc.Init.FrpServerName;
            FrpVpnServer.ServerToken = ConfigDoc.DevConfig.Configdoc.Init.FrpToken;
            FrpVpnServer.FrpConfigVPN(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc_VPN.ini");
            Business.VirtualTrans.Frp.FrpStart("rscc_VPN.ini");
            AppendColorText("\r\n-------初始化VPN--显示VPN启动信息:----------\r\n", Brushes.DarkBlue);
            vVOpenVPN = new Business.VirtualTrans.OpenVPN();
            // USB mode only needs the success line to light the status dot. The VPN tab shows
            // every output line in its log.
            if (isUSBVPN)
                vVOpenVPN.MyPrintReciveEvent += ReciveUsbVpnPrint;
            else
                vVOpenVPN.MyPrintReciveEvent += ReciveVpnPrint;
            vVOpenVPN.StartVPN();
        }
        /// <summary>
        /// Looks only for the "Initialization Sequence Completed" line and shows the green dot,
        /// provided the USB service has not been stopped meanwhile. Exceptions are ignored.
        /// </summary>
        private void ReciveUsbVpnPrint(string printstr)
        {
            try
            {
                if (printstr.Contains("Initialization Sequence Completed"))
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (IsUsbStart)
                            epsVpnOk.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Adds each output line to the log, green for the completion line and black otherwise, and
        /// scrolls to the end. After the completion line it waits 1 s on the calling thread so the
        /// log stays visible, then sets IsVpnOk, which swaps in the scan panel and clears the log.
        /// </summary>
        private void ReciveVpnPrint(string printstr)
        {
            try
            {
                string showstr = printstr + "\r\n";
                bool isvpnsucceed = false;
                if (showstr.Contains("Initialization Sequence Completed"))
                    isvpnsucceed = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (isvpnsucceed)
                        AppendColorText(showstr, Brushes.Green);
                    else
                        AppendColorText(showstr, Brushes.Black);

                    scrviewrcv.ScrollToEnd();
                }));
                if (isvpnsucceed)
                {
                    Thread.Sleep(1000);
                    IsVpnOk = true;
                }
            }
            catch (Exception e)
            {
                MsgHint.Show(MLanguage.Switch("打印信息异常：\r\n", "Abnormal printing information: \r\n") + e.Message);
            }
        }
        /// <summary>
        /// Adds a coloured Run to the last block of the log. This needs that block to be a
        /// Paragraph, which the XAML's empty Paragraph and ClearRcvText both ensure.
        /// </summary>
        private void AppendColorText(string pText, System.Windows.Media.Brush pColor)
        {
            Run vRun = new Run(pText) { Foreground = pColor };
            (tbxRecive.Document.Blocks.LastBlock as Paragraph).Inlines.Add(vRun);
        }
        private void ClearRcvText()
        {
            //注意此方法一定要要执行了清空，后面的创建Run无效
            tbxRecive.Document.Blocks.Clear();
            // Leaves exactly one empty Paragraph so the next AppendColorText has a block to add
            // to.
            tbxRecive.Document.Blocks.Add(new Paragraph(new Run()));
        }
        private void VpnViewToJson()
        {
            if (isUSBVPN)
            {
                ConfigDoc.DevConfig.Configdoc.Init.VpnAble = "TRUE";
                ConfigDoc.DevConfig.Configdoc.Init.VPNGate = ConfigDoc.DevConfig.Configdoc.Init.LanIP;
                ConfigDoc.DevConfig.Configdoc.Init.VPNMask = "255.255.255.0";
                ConfigDoc.DevConfig.Configdoc.Init.VpnStartIp = StrIPHandle(ConfigDoc.DevConfig.Configdoc.Init.LanIP) + "240";
                ConfigDoc.DevConfig.Configdoc.Init.VpnEndIp = StrIPHandle(ConfigDoc.DevConfig.Configdoc.Init.LanIP) + "253";
            }
            else
            {
                ConfigDoc.DevConfig.Configdoc.Init.VpnAble = "TRUE";
                ConfigDoc.DevConfig.Configdoc.Init.VPNGate = ipbxVpnGate.IPAddress;
                ConfigDoc.DevConfig.Configdoc.Init.VPNMask = ipbxVpnMask.IPAddress;
                ConfigDoc.DevConfig.Configdoc.Init.VpnStartIp = ipbxVpnStart.IPAddress;
                ConfigDoc.DevConfig.Configdoc.Init.VpnEndIp = ipbxVpnStop.IPAddress;
            }
            ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();
        }


        /// <summary>
        /// While the VPN runs, the form is locked and moved left to make room for the log or scan
        /// panel.
        /// </summary>
        private void VpnRunShow()
        {
            gridVpnParam.IsEnabled = false;
            gridVpnParam.Margin = new Thickness(0, 0, 470, 0);
            gridScan.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Restores the form margin to its XAML value and hides the log and scan area.
        /// </summary>
        private void VpnStopShow()
        {
            gridVpnParam.IsEnabled = true;
            gridVpnParam.Margin = new Thickness(200, 0, 270, 0);
            gridScan.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Switches the VPN tab's VPN on or off. Start checks all four addresses with
        /// StringFormat.IsIPV4 (messages in Chinese only), starts VPNStart in tab mode, enables
        /// tray item 2 and locks the other tabs. Stop closes the VPN, sends command 2 with a chance
        /// to cancel, clears the scan list, stops Frp and unlocks the page.
        /// </summary>
        private void BtnVpnStart_Click(object sender, RoutedEventArgs e)
        {
            if (!isVPN)
            {
                try
                {
                    if (!StringFormat.IsIPV4(ipbxVpnGate.IPAddress))
                        throw new Exception("虚拟网关地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStart.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStop.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");
                    // Clears the USB flag so VPNStart sends the form addresses and writes the log,
                    // then shows the log panel before output arrives.
                    isUSBVPN = false;
                    IsVpnOk = false;
                    VPNStart();
                    ConfigView.Winself.CreatNotify();
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = true;
                    ConfigView.Winself.IsVirtrulTrans = true;
                    btnVpnStart.Content = MLanguage.Switch("停止VPN", "Exit VPN");
                    btnVpnScan.IsEnabled = true;
                    tabVCom.IsEnabled = false;
                    tabUSB.IsEnabled = false;
                    ConfigView.Winself.gridMenu.IsEnabled = false;
                    ConfigView.Winself.recSet.Visibility = Visibility.Hidden;
                    VpnRunShow();
                    isVPN = true;

                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("启动VPN失败", "VPN startup failed") + ex.Message);
                }
            }
            else
            {
                // IsVpnOk is not reset here, so the scan panel stays visible until the next start
                // sets it to false.
                try
                {
                    try
                    {
                        Business.VirtualTrans.OpenVPN.CloseVPN();
                        AboxCmd20.Init.SendCmdToAbox(2);
                    }
                    catch
                    {
                        var vresult = MsgHint.Show(MLanguage.Switch("ABox停止VPN模式失败，是否继续退出?", "ABox failed to stop VPN mode. Do you want to exit?"), "", MessageBoxButton.OKCancel);
                        if (vresult == false) return;
                    }
                    ConfigView.Winself.IsVirtrulTrans = false;
                    btnVpnStart.Content = MLanguage.Switch("写入、启动VPN", "Start VPN");
                    btnVpnScan.IsEnabled = false;
                    tabVCom.IsEnabled = true;
                    tabUSB.IsEnabled = true;
                    ConfigView.Winself.gridMenu.IsEnabled = true;
                    ConfigView.Winself.recSet.Visibility = Visibility.Visible;
                    ConfigView.Winself.IsVirtrulTrans = false;
                    ConfigView.Winself.notifyIcon.Visible = false;
                    // The scan results are cleared, so after a restart the scan grid starts empty.
                    Business.VirtualTrans.IpInfo.Init.ObjList.Clear();
                    VpnStopShow();
                    Business.VirtualTrans.Frp.FrpClose();
                    isVPN = false;

                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }
        private void btnVpnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                datagridScan.ItemsSource = Business.VirtualTrans.IpInfo.Init.ObjList;
                StringFormat.CheckIpAddre(ipbxVpnGate.Text);

                // Column sorting is removed so rows stay in the IpValue order that
                // Ping_PingCompleted builds by inserting in place.
                ICollectionView view = CollectionViewSource.GetDefaultView(datagridScan.ItemsSource);
                if (view != null && view.SortDescriptions != null)
                {
                    view.SortDescriptions.Clear();
                    foreach (DataGridColumn column in datagridScan.Columns)
                        column.SortDirection = null;
                }

                Business.VirtualTrans.IpInfo.Init.ObjList.Clear();

                // Keeps everything up to and including the last dot; the loop appends 1 to 255.
                string vIpAdder = ipbxVpnGate.Text.Substring(0, ipbxVpnGate.Text.LastIndexOf('.') + 1);
                for (int i = 1; i <= 255; i++)
                {
                    Business.VirtualTrans.MyPing myPing = new Business.VirtualTrans.MyPing();
                    myPing.PingCompleted += new PingCompletedEventHandler(Ping_PingCompleted);
                    string  vIpAdderSon=vIpAdder + i.ToString();
                    myPing.IpAddre = vIpAdderSon;
                    // SendAsync is called on the UI thread, so PingCompleted is raised there and
                    // ObjList is only changed on that thread while the grid is bound to it.
                    myPing.SendAsync(vIpAdderSon, 1500, null);
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds each host that answered, keeping the list ordered by IpValue. An empty list gets a
        /// plain Add. A one-item list puts the new host before or after that item. Longer lists are
        /// walked pair by pair, then the new host is appended if no slot was found. Failed replies
        /// are ignored, and every exception is swallowed.
        /// </summary>
        private void Ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            try
            {
                if (e.Reply.Status == IPStatus.Success)
                {
                    Business.VirtualTrans.IpInfoObj model = new Business.VirtualTrans.IpInfoObj();
                    model.IpAddre = e.Reply.Address.ToString();
                    model.IsAlive = true;
                    // A reply faster than 1 ms reports 0, shown as "<1ms"; others show the whole
                    // milliseconds with "ms".
                    if (e.Reply.RoundtripTime == 0)
                    {
                        model.TimeDelay = "<1ms";
                    }
                    else
                    {
                        model.TimeDelay = e.Reply.RoundtripTime.ToString() + "ms";
                    }
                    // Example with IpValues [1, 5, 9] and a new 7. At i=0, 1 > 7 is false and 7 >
                    // 5, so the walk goes on. At i=1, 5 > 7 is false and 7 <= 9, so the host goes
                    // in at index 2, giving [1, 5, 7, 9].
                    if (Business.VirtualTrans.IpInfo.Init.ObjList.Count > 1)
                    {
                        for (int i = 0; i < Business.VirtualTrans.IpInfo.Init.ObjList.Count - 1; i++)
                        {
                            if (Business.VirtualTrans.IpInfo.Init.ObjList[i].IpValue > model.IpValue)
                            {
                                Business.VirtualTrans.IpInfo.Init.ObjList.Insert(i, model);
                                return;
                            }
                            else if (!(model.IpValue > Business.VirtualTrans.IpInfo.Init.ObjList[i + 1].IpValue))
                            {
                                Business.VirtualTrans.IpInfo.Init.ObjList.Insert(i + 1, model);
                                return;
                            }
                        }
                        Business.VirtualTrans.IpInfo.Init.ObjList.Add(model);
                    }
                    else
                    {
                        // With one item, a higher first value puts the new host in front; an equal
                        // or lower one puts it after.
                        if (Business.VirtualTrans.IpInfo.Init.ObjList.Count == 0)
                        {
                            Business.VirtualTrans.IpInfo.Init.ObjList.Add(model);
                        }
                        else
                        {
                            if (Business.VirtualTrans.IpInfo.Init.ObjList[0].IpValue > model.IpValue)
                                Business.VirtualTrans.IpInfo.Init.ObjList.Insert(0, model);
                            else
                                Business.VirtualTrans.IpInfo.Init.ObjList.Add(model);
                        }
                    }



                }
            }
            catch { }
        }



        #endregion






    }
}
