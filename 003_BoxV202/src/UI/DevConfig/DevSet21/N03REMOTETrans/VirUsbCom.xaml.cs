/*
 * Runs the USB-over-network page: a start/stop handler brings up a VPN and relay to the gateway,
 * then a background thread polls the USB client for its device list and rebinds the grid about
 * every 450 ms. Each row's Use and Stop rectangles carry the row's ListNo, which the click handler
 * matches against the static DeviceListes to attach or release that device. A second background
 * thread pings the gateway's LAN address and writes the delay into a label. The threads share
 * static flags (listFlag, pingFlag) that the stop branch clears to end their loops. The 32-bit or
 * 64-bit wrapper is chosen for every USB call.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.VirtualTrans;
using BoxV2_02.Resource.DependProperty;
using BoxV2_02.UI.MsgWin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Threading;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using BoxV2_02.Business.ExtendFunction;

namespace BoxV2_02.UI.DevConfig.DevSet21.N03REMOTETrans
{
    /// <summary>
    /// VirUsbCom.xaml 的交互逻辑
    /// </summary>
    public partial class VirUsbCom : Page
    {
        /// <summary>
        /// True between a successful start and a stop; it decides which branch the Start/Exit
        /// button takes and whether the network test may start.
        /// </summary>
        private bool IsUsbStart = false;//USB按钮标志
        private bool IsNetTest = false;//网络按钮标志
        /// <summary>
        /// Built with the relay server and token known when the page is created; UsbVPNStart
        /// assigns both again before each use so that later values are picked up.
        /// </summary>
        private Business.VirtualTrans.Frp FrpVpnServer = new Business.VirtualTrans.Frp(AboxInfo21.Init.Logininfo.FrpServer, AboxInfo21.Init.Logininfo.FrpToken);
        /// <summary>
        /// Latest device list read by the polling thread; it starts as a single empty entry, so the
        /// first refresh shows one row with an empty name.
        /// </summary>
        private static string[] deviceStrTemp = new string[] { "" };//存储设备列表
        /// <summary>
        /// The array last pushed to the grid; the polling loop compares it to deviceStrTemp by
        /// reference, not by contents.
        /// </summary>
        private static string[] deviceStrCompare;//存储设备列表
        private static bool listFlag = false;//列表出项标志
        private static Thread listThread;//当前列表刷新线程
        private static bool pingFlag = false;//延时显示标志
        private static Thread pingThread;//当前网络延时线程
        /// <summary>
        /// Set while the USB VPN start is in progress or running; ReciveUsbVpnPrint only shows the
        /// green connected dot when it is true.
        /// </summary>
        public static bool isUSBVPN = false;//倒入USB的VPN标志
        /// <summary>
        /// Blocks a second click on the start button while a start is still in progress; it is
        /// cleared at the end of every pass through the handler.
        /// </summary>
        private bool IsVpning = false;//正在启动服务
        //系统类型
        public static bool systemFlag = GlbObj.Init.Sysx86;
        private BoxV2_02.UI.MsgWin.MsgWinProcess MsgProcessWin;
        /// <summary>
        /// Shown for devices whose text contains "USE"; it is the same colour as the Stop button,
        /// and the other brush matches the Use button.
        /// </summary>
        private static System.Windows.Media.Brush usbDeviceUsingBrush = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7E1C1C"));
        private static System.Windows.Media.Brush usbDeviceStopBrush = new System.Windows.Media.SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0025C9"));
        /// <summary>
        /// Rebuilt as a new list on every refresh, so the click handler always searches the rows
        /// the grid is currently showing.
        /// </summary>
        public static List<DeviceListTable> DeviceListes = new List<DeviceListTable>();
        public delegate void MyInvokeDeviceList();
        public delegate void MyInvokePing(string str);
        public VirUsbCom()
        {
            // InitializeComponent must run first, because the two calls after it use named
            // controls.
            InitializeComponent();
            LanguangeHint();
            InitWinShow();
        }
        /// <summary>
        /// Shared by both rectangles in each row through RecbtnStyle; the rectangle's name picks
        /// the action and its bound ListNo picks the row.
        /// </summary>
        private void Recbtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle btn = sender as Rectangle;
            // ListNo is 1-based and comes from the row's position in the last refresh.
            int listNo = DpInt.GetMyIntProperty(btn);
            foreach (DeviceListTable item in DeviceListes)
            {

                //查找到相同编号
                if (item.ListNo == listNo)
                {
                    // The device id passed on is the text inside the first pair of brackets in the
                    // row's name; see GetClientDevName.
                    if (btn.Name == "recbtnUsing")//使用设备
                    {
                        if (GlbObj.Init.Sysx86)
                        {
                            VirtualUsb32.DeviceUse(GetClientDevName(item.DeviceName));
                        }
                        else
                        {
                            VirtualUsb.DeviceUse(GetClientDevName(item.DeviceName));
                        }
                    }
                    if (btn.Name == "recbtnStop")//断开设备
                    {
                        if (GlbObj.Init.Sysx86)
                        {
                            VirtualUsb32.DeviceStopUse(GetClientDevName(item.DeviceName));
                        }
                        else
                        {
                            VirtualUsb.DeviceStopUse(GetClientDevName(item.DeviceName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works only in remote mode. The first click, after the service has started, begins
        /// pinging; any other click, even before the service starts, stops the test and hides the
        /// delay labels.
        /// </summary>
        private void BtnNetTEST_Click(object sender, RoutedEventArgs e)
        {
            if (GlbObj.Init.IsRemote)
            {
                if (IsUsbStart && !IsNetTest)
                {
                    // pingFlag must be true before the thread starts, because NetTime's loop exits
                    // as soon as it reads false.
                    pingFlag = true;
                    ParameterizedThreadStart timeStart = new ParameterizedThreadStart(NetTime);
                    Thread timeThread = new Thread(timeStart);
                    timeThread.IsBackground = true;
                    pingThread = timeThread;
                    // The thread pings the gateway's LAN address, the same address used as the VPN
                    // gateway in UsbVPNStart.
                    timeThread.Start(AboxInfo21.Init.Network.IPLan);
                    hlbNetTime.Visibility = System.Windows.Visibility.Visible;
                    labNetTime.Visibility = System.Windows.Visibility.Visible;
                    btnNetTime.Content = MLanguage.Switch("停止网络测试", "Stop NetTest");
                    IsNetTest = true;

                }
                else//结束测试网络
                {

                    pingFlag = false;
                    hlbNetTime.Visibility = System.Windows.Visibility.Hidden;
                    labNetTime.Visibility = System.Windows.Visibility.Hidden;
                    btnNetTime.Content = MLanguage.Switch("启动网络测试", "Start NetTest");
                    IsNetTest = false;
                }
            }
        }
        /// <summary>
        /// Restarts the vhclient service and then runs the install, auto-find and stop-auto steps
        /// in that order. Errors from the restart are swallowed, so the three calls always run.
        /// </summary>
        private void BtnSevCheck_Click(object sender, RoutedEventArgs e)
        {
            //vhclient
            RestartInstallSever("vhclient");
            if (systemFlag)
            {
                VirtualUsb32.VirServerInstall();
                VirtualUsb32.DeviceAutoFind();
                VirtualUsb32.DeviceStopAuto();
            }
            else
            {
                VirtualUsb.VirServerInstall();
                VirtualUsb.DeviceAutoFind();
                VirtualUsb.DeviceStopAuto();
            }
        }
        /// <summary>
        /// Opens the licence entry window modally, so the page waits until that window closes.
        /// </summary>
        private void BtnDevImPower_Click(object sender, RoutedEventArgs e)
        {
            UsbLicenseInput usbLicenseInput = new UsbLicenseInput();
            usbLicenseInput.ShowDialog();
        }
        private void BtnImPowerQuery_Click(object sender, RoutedEventArgs e)
        {
            if (systemFlag)
            {
                VirtualUsb32.LicenseStatu();
            }
            else
            {
                VirtualUsb.LicenseStatu();
            }
        }
        /// <summary>
        /// Start and stop share this handler, and IsUsbStart chooses the branch. Any exception is
        /// shown in a message box, after which the progress window is closed and IsVpning is
        /// cleared.
        /// </summary>
        private void BtnStartUsb_Click(object sender, RoutedEventArgs e)
        {
            if (IsVpning)
                return;
            try
            {
                if (!IsUsbStart)
                {
                    IsVpning = true;
                    MsgProcessWin = new MsgWinProcess();
                    isUSBVPN = true;
                    MsgProcessWin.ProScale = 1;
                    MsgProcessWin.Show();
                    MsgProcessWin.ProScale = 5;
                    if (GlbObj.Init.IsRemote)//有VPN进程
                    {
                        // UsbVPNStart moves the progress window up to 60. Only ReciveUsbVpnPrint
                        // can take it past 80, by setting 90 when the VPN log reports
                        // "Initialization Sequence Completed", so this loop waits for that line.
                        UsbVPNStart();
                        DateTime start = DateTime.Now;
                        while (MsgProcessWin.ProScale < 80)
                        {
                            var loadTime = (DateTime.Now - start).TotalSeconds;
                            // After 20 seconds without that line, the throw jumps to the catch
                            // below, which shows the message and skips all later setup steps.
                            if (loadTime > 20)
                            {
                                throw new Exception("\r\n网络连接超时！");
                            }
                            DispatcherHelper.Delay(300);
                        }
                        pingFlag = true;
                        btnNetTime.IsEnabled = true;
                        btnDevImPower.IsEnabled = true;
                        btnImPowerQuery.IsEnabled = true;
                        listFlag = true;
                    }
                    else//无VPN进程
                    {
                        // Without a VPN the progress is set straight to 85 and no tunnel is
                        // started.
                        MsgProcessWin.ProScale = 85;
                        DispatcherHelper.Delay(300);
                    }
                    ConfigView21.Winself.CreatNotify();
                    // While the service runs, menu items 0 and 2 of the tray icon are disabled and
                    // item 1 is enabled; the stop branch hides the icon instead.
                    ConfigView21.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    ConfigView21.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = true;
                    ConfigView21.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = false;
                    ConfigView21.Winself.IsVirtrulTrans = true;
                    // listFlag must be true before the polling thread starts, or ResultRcive
                    // returns at once.
                    listFlag = true;
                    ThreadStart start3 = new ThreadStart(ResultRcive);
                    Thread thread3 = new Thread(start3);
                    thread3.IsBackground = true;
                    listThread = thread3;
                    thread3.Start();

                    // Other tabs, the main menu and the settings rectangle are locked until the
                    // service is stopped, so the user cannot leave the page while it runs.
                    S03RemoteTrans.Winself.tabVCom.IsEnabled = false;
                    S03RemoteTrans.Winself.tabItemVPN.IsEnabled = false;
                    ConfigView21.Winself.gridMenu.IsEnabled = false;
                    ConfigView21.Winself.recSet.Visibility = System.Windows.Visibility.Hidden;
                    btnUsbStart.Content = MLanguage.Switch("退出服务", "Exit Service");
                    IsUsbStart = true;
                    btnNetTime.Visibility = System.Windows.Visibility.Visible;
                }

                else
                {
                    // Clearing listFlag and pingFlag ends both background loops the next time they
                    // check their flags. Resetting deviceStrTemp makes the next start show its
                    // first list again.
                    listFlag = false;
                    pingFlag = false;
                    datagridUSB.ItemsSource = null;
                    deviceStrTemp = new string[] { "" };
                    if (GlbObj.Init.IsRemote)//有VPN进程
                    {
                        try
                        {
                            OpenVPN.CloseVPN();
                            DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
                        }
                        catch
                        {
                            // If the VPN cannot be closed or the monitor command fails, the user
                            // may cancel. Cancelling returns before the rest of the teardown, so
                            // IsUsbStart stays true and the next click takes this branch again.
                            bool DR = MsgHint.Show(MLanguage.Switch("ABox停止USB模式失败，是否继续退出?", "ABox failed to stop USB mode. Do you want to exit?"), "", MessageBoxButton.OKCancel);
                            if (!DR)
                                return;
                        }
                        isUSBVPN = false;
                        epsVpnOk.Visibility = System.Windows.Visibility.Hidden;
                        btnNetTime.IsEnabled = false;
                        btnDevImPower.IsEnabled = false;
                        btnImPowerQuery.IsEnabled = false;
                    }

                    btnUsbStart.Content = MLanguage.Switch("启动服务", "Start Service");
                    IsUsbStart = false;
                    S03RemoteTrans.Winself.tabVCom.IsEnabled = true;
                    S03RemoteTrans.Winself.tabItemVPN.IsEnabled = true;
                    ConfigView21.Winself.gridMenu.IsEnabled = true;
                    ConfigView21.Winself.recSet.Visibility = System.Windows.Visibility.Visible;
                    hlbNetTime.Visibility = System.Windows.Visibility.Hidden;
                    labNetTime.Visibility = System.Windows.Visibility.Hidden;
                    btnNetTime.Visibility = System.Windows.Visibility.Hidden;
                    pingFlag = false;
                    hlbNetTime.Visibility = System.Windows.Visibility.Hidden;
                    labNetTime.Visibility = System.Windows.Visibility.Hidden;
                    btnNetTime.Content = MLanguage.Switch("启动网络测试", "Start Net Test");
                    IsNetTest = false;
                    ConfigView21.Winself.IsVirtrulTrans = false;
                    ConfigView21.Winself.notifyIcon.Visible = false;
                }
            }
            catch (Exception ee)
            {
                MsgHint.Show(ee.Message);
            }
            if (MsgProcessWin != null)
            {
                MsgProcessWin.Close();
            }
            IsVpning = false;
        }
        /// <summary>
        /// Hides the delay controls until the service is started. Without remote mode, the licence
        /// buttons are usable at once and the whole delay row is hidden; in remote mode they are
        /// enabled only after a start. DeviceType "2" or "3" hides the USB tab on the parent page,
        /// and any error here, such as a missing parent page, is shown in a message box.
        /// </summary>
        public void InitWinShow()
        {
            try
            {
                hlbNetTime.Visibility = System.Windows.Visibility.Hidden;
                labNetTime.Visibility = System.Windows.Visibility.Hidden;
                btnNetTime.Visibility = System.Windows.Visibility.Hidden;
                if (!GlbObj.Init.IsRemote)//无VPN进程
                {
                    btnNetTime.IsEnabled = false;
                    btnDevImPower.IsEnabled = true;
                    btnImPowerQuery.IsEnabled = true;
                    gridUsbVpn.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    btnNetTime.IsEnabled = true;
                    btnDevImPower.IsEnabled = false;
                    btnImPowerQuery.IsEnabled = false;
                }
                if(AboxInfo21.Init.Basinfo.DeviceType=="2"|| AboxInfo21.Init.Basinfo.DeviceType == "3")
                {
                    S03RemoteTrans.Winself.tabUSB.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch(Exception er)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + er.Message);
            }
        }
        /// <summary>
        /// 中英文提示切换
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese texts are set in the XAML, so only the English branch assigns content.
            if (MLanguage.IsChinese)
            {

            }
            else
            {

                lbUsbTitle.Content = "Device List";
                UserName.Header = "Device Name";
                UserAction.Header = "operation";
                hlbNetTime.Content = "Net delay：";
                btnNetTime.Content = "Start Net Test";
                btnSevCheck.Content = "Service test";
                btnDevImPower.Content = "Device authorize";
                btnImPowerQuery.Content = "Authorize  query";
                btnUsbStart.Content = "Start Service";

            }
        }
        /// <summary>
        /// openVpn结果接收
        /// </summary>
        /// <param name="printstr"></param>
        private void ReciveUsbVpnPrint(string printstr)
        {
            try
            {
                VirVpnCom.RecordVpnLog(printstr + "\r\n");
                if (printstr.Contains("TCP connection established with [AF_INET]"))
                {
                    MsgProcessWin.ProScale = 70;
                }
                if (printstr.Contains("Initialization Sequence Completed"))
                {
                    // The dot is changed through the page dispatcher, because the handler is not
                    // assumed to run on the UI thread.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if(isUSBVPN)
                            epsVpnOk.Visibility = System.Windows.Visibility.Visible;
                    }));
                    MsgProcessWin.ProScale = 90;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// 重启服务
        /// </summary>
        public void RestartInstallSever(string ServeName)
        {
            try
            {
                ServiceController sc = new ServiceController(ServeName);
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running);
            }
            catch { }
        }
        /// <summary>
        /// IP格式规整
        /// </summary>
        /// <returns></returns>
        private string StrIPHandle(string str)
        {
            int pos2 = str.LastIndexOf('.');
            if (pos2 > 0)
            {
                str = str.Remove(pos2 + 1);
            }
            else
            {
                MsgHint.Show(MLanguage.Switch("IP格式有误", "Wrong IP format"));
            }
            return str;
        }
        /// <summary>
        /// Returns the text between the first "(" and the first ")". For "Dev (a1)", pos2 is 4 and
        /// pos3 is 7, so Substring(5, 2) gives "a1". If ")" is missing the length is negative,
        /// Substring throws, and the empty string is returned.
        /// </summary>
        private string GetClientDevName(string devNmae)
        {
            int pos2, pos3;
            string findDevName;
            try
            {
                pos2 = devNmae.IndexOf("(");
                pos3 = devNmae.IndexOf(")");
                findDevName = devNmae.Substring(pos2 + 1, pos3 - pos2 - 1);
            }
            catch
            {
                findDevName = "";
            }
            return findDevName;
        }
        /// <summary>
        /// 刷新显示列表
        /// </summary>
        /// <param name="devliststr"></param>
        private static void RefreshDataGridList(string[] devliststr)
        {
            DeviceListes = new List<DeviceListTable>();
            //填充数据
            if (devliststr != null)
            {
                int index = 1;
                foreach (var item in devliststr)
                {
                    DeviceListTable table = new DeviceListTable
                    {
                        DeviceName = item,
                        ListNo = index
                    };
                    if (item.ToUpper().Contains("USE"))
                    {
                        table.StatueBrush = usbDeviceUsingBrush;
                    }
                    else
                    {
                        table.StatueBrush = usbDeviceStopBrush;
                    }
                    DeviceListes.Add(table);
                    index++;
                }
            }
            S03RemoteTrans.Winself.VirUsbPage.datagridUSB.ItemsSource = null;
            S03RemoteTrans.Winself.VirUsbPage.datagridUSB.ItemsSource = DeviceListes;
        }
        /// <summary>
        /// 列表刷新
        /// </summary>
        private void ResultRcive()
        {
            while (listFlag && Thread.CurrentThread == listThread)
            {
                if (deviceStrTemp != deviceStrCompare)
                {
                    datagridUSB.Dispatcher.Invoke(new Action(() =>
                    {
                        RefreshDataGridList(deviceStrTemp);
                        deviceStrCompare = deviceStrTemp;
                    }));
                }
                Thread.Sleep(50);
                if (systemFlag)
                {
                    deviceStrTemp = VirtualUsb32.DeviceList();
                }
                else
                {
                    deviceStrTemp = VirtualUsb.DeviceList();
                }
                Thread.Sleep(400);

            }
        }
        /// <summary>
        /// 网络延时显示
        /// </summary>
        /// <param name="targetIP"></param>
        public void NetTime(object targetIP)
        {
            while (pingFlag && Thread.CurrentThread == pingThread)
            {
                try
                {
                    string time = "";
                    string strTarget = targetIP.ToString().Trim();
                    Ping pingSender = new Ping();
                    PingOptions options = new PingOptions();
                    options.DontFragment = true;
                    string data = "test data abcabc";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    int timeout = 3200; // Timeout 时间，单位：毫秒 
                    PingReply reply;
                    using (pingSender)
                    {
                        reply = pingSender.Send(strTarget, timeout, buffer, options);
                    }
                    if (reply.Status == IPStatus.Success)
                    {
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
                    labNetTime.Dispatcher.Invoke(new System.Action(() =>
                    {
                        labNetTime.Content = time;
                    }));
                    // With the up to 3.2 s ping wait, a stop request can take several seconds to
                    // end the thread.
                    Thread.Sleep(600);
                }
                catch
                {
                    labNetTime.Dispatcher.Invoke(new System.Action(() =>
                    {
                        labNetTime.Content = "network abort";
                    }));
                }
            }
        }
        private void UsbVPNStart()
        {
            OpenVPN.CloseVPN();
            AboxInfo21.Init.VpnParam.VPNGate = AboxInfo21.Init.Network.IPLan;
            AboxInfo21.Init.VpnParam.VPNMask = "255.255.255.0";
            AboxInfo21.Init.VpnParam.StartIp = StrIPHandle(AboxInfo21.Init.Network.IPLan) + "240";
            AboxInfo21.Init.VpnParam.EndIp = StrIPHandle(AboxInfo21.Init.Network.IPLan) + "253";
            DevComm21.Init.WriteConfig(ConfigType.VPNParam,AboxInfo21.Init);
            DevComm21.Init.SendCommand(ABoxCmdName.VPNEnable);
            MsgProcessWin.ProScale = 30;
            //设置内网穿透
            Frp.FrpClose();
            FrpVpnServer.ServerAddr = AboxInfo21.Init.Logininfo.FrpServer;
            FrpVpnServer.ServerToken = AboxInfo21.Init.Logininfo.FrpToken;
            FrpVpnServer.FrpConfigVPN(AboxInfo21.Init.DeviceID, AboxInfo21.Init.DevPassWord, "rscc_VPN.ini");
            Frp.FrpStart("rscc_VPN.ini");
            MsgProcessWin.ProScale = 50;
            //实例化VPNCom,USBStart
            OpenVPN VPNStart = new OpenVPN();
            // The log handler is attached before StartVPN, so the lines that move the progress
            // window are not missed.
            VPNStart.MyPrintReciveEvent += ReciveUsbVpnPrint;
            DispatcherHelper.Delay(300);
            MsgProcessWin.ProScale = 60;
            DispatcherHelper.Delay(2000);
            VPNStart.StartVPN();
        }
    }
    /// <summary>
    /// One grid row. ListNo is the 1-based position that the Use and Stop rectangles carry, and
    /// StatueBrush colours the status dot.
    /// </summary>
    public class DeviceListTable
    {

        public string DeviceName { get; set; }
        public int ListNo { get; set; }
        public Brush StatueBrush { get; set; }
    }
}
