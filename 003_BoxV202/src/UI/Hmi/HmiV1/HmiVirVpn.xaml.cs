/*
 * Configures and runs the VPN tunnel to a remote panel from the values in four IP boxes, then lets
 * the user ping-scan the tunnel's subnet. A start click checks the addresses, writes them to the
 * box, restarts frp in VPN mode and starts OpenVPN; it then waits for ReciveVpnPrint to raise the
 * progress value, which happens as the tunnel's output arrives. When the success line appears,
 * IsVpnOk swaps the log panel for the scan panel. Each scan sends one ping per host, and
 * Ping_PingCompleted inserts every reply into the shared IpInfo list in ascending IpValue order.
 * The static isVPN flag decides whether the same button starts or stops the tunnel, and stopping
 * restores the window and tray menu.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ExtendFunction;
using static BoxV2_02.Business.GlbObj;
using BoxV2_02.Business.VirtualTrans;
using BoxV2_02.UI.MsgWin;
using HmiCommunication;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace BoxV2_02.UI.Hmi.HmiV1
{
    /// <summary>
    /// HmiVirVpn.xaml 的交互逻辑
    /// </summary>
    public partial class HmiVirVpn : Page
    {
        /// <summary>
        /// Progress window for the start sequence; ReciveVpnPrint also raises its ProScale, so the
        /// field must be set before the tunnel starts.
        /// </summary>
        MsgWinProcess MsgProcessWin;
        public HmiVirVpn()
        {
            InitializeComponent();
            InitWinShow();
        }


        /// <summary>
        /// True while a tunnel is running; static, so it is shared by every instance of this page.
        /// </summary>
        public static bool isVPN = false;
        /// <summary>
        /// Set for the whole start or stop so that a click arriving meanwhile returns at once.
        /// </summary>
        bool IsVpning = false;
        /// <summary>
        /// Backing field of IsVpnOk.
        /// </summary>
        bool _isvpnok;
        #region UI交互处理
        private void btnVpnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid is bound to the same shared list that Ping_PingCompleted fills.
                datagridScan.ItemsSource = IpInfo.Init.ObjList;

                // If this throws, the catch shows the message and no pings are sent.
                StringFormat.CheckIpAddre(ipbxVpnGate.Text);

                ICollectionView dataViewDevLPort = CollectionViewSource.GetDefaultView(datagridScan.ItemsSource);
                // The view's sort and the column arrows are cleared so the grid shows the list in
                // its own order, which the ping handler keeps ascending.
                if (dataViewDevLPort != null && dataViewDevLPort.SortDescriptions != null)
                {
                    dataViewDevLPort.SortDescriptions.Clear();

                    foreach (DataGridColumn column in datagridScan.Columns)  //清空显示列表中所有升降序操作
                    {
                        column.SortDirection = null;
                    }
                }

                IpInfo.Init.ObjList.Clear();
                string ipPrefix = ipbxVpnGate.Text.Substring(0, ipbxVpnGate.Text.LastIndexOf('.') + 1);
                for (int i = 1; i <= 255; i++)
                {
                    // A new MyPing per address lets all 255 pings run at once, each reporting back
                    // through Ping_PingCompleted.
                    MyPing myPingObj = new MyPing();
                    myPingObj.PingCompleted += new System.Net.NetworkInformation.PingCompletedEventHandler(Ping_PingCompleted);
                    var ipAddress = ipPrefix + i.ToString();
                    myPingObj.IpAddre = ipAddress;
                    myPingObj.SendAsync(ipAddress, 1500, null);
                }

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnVpnStart_Click(object sender, RoutedEventArgs e)
        {
            // A click during a start or stop in progress is ignored.
            if (IsVpning)  return;
            if (!isVPN)
            {
                if (MsgProcessWin != null) MsgProcessWin.Close();
                MsgProcessWin = new MsgWinProcess();
                try
                {
                    IsVpning = true;
                    // All four addresses are checked before anything is shut down or written, so
                    // bad input leaves any running services untouched.
                    if (!StringFormat.IsIPV4(ipbxVpnGate.IPAddress))
                        throw new Exception("虚拟网关地址不符合规范，请重新填写！");
                    else if (!StringFormat.IsIPV4(ipbxVpnMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    else if (!StringFormat.IsIPV4(ipbxVpnStart.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");
                    else if (!StringFormat.IsIPV4(ipbxVpnStop.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");
                    MsgProcessWin.ProScale = 1;
                    MsgProcessWin.Show();
                    MsgProcessWin.ProScale = 5;
                    // Any tunnel already running is closed before the new parameters are written.
                    OpenVPN.CloseVPN();   //打开前关闭一次vpn服务

                    VpnParam paramObj = new VpnParam();
                    paramObj.Gateway = ipbxVpnGate.IPAddress;
                    paramObj.Mask = ipbxVpnMask.IPAddress;
                    paramObj.VirStartIp = ipbxVpnStart.IPAddress;
                    paramObj.VirEndIp = ipbxVpnStop.IPAddress;
                    // The gateway, mask and virtual range go to the box before frp and OpenVPN are
                    // started.
                    HmiCommV1.Init.HmiCommObj.WriteVpnParam(paramObj);
                    MsgProcessWin.ProScale = 30;
                    AppendColorText("-------初始化frp------------\r\n", Brushes.DarkBlue);
                    Frp.FrpClose();
                    // frp is closed first and then started in VPN mode.
                    HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VPN");

                    MsgProcessWin.ProScale = 50;
                    AppendColorText("\r\n-------初始化VPN--显示VPN启动信息:----------\r\n", Brushes.DarkBlue);
                    DispatcherHelper.Delay(300);
                    MsgProcessWin.ProScale = 60;
                    DispatcherHelper.Delay(2000);

                    var vpnObj = new OpenVPN();
                    // The handler is attached before StartVPN, so lines printed while the tunnel
                    // starts reach ReciveVpnPrint.
                    vpnObj.MyPrintReciveEvent += ReciveVpnPrint;
                    vpnObj.StartVPN();

                    HmiWinV1.Winself.CreatNotify();
                    // The tray icon is rebuilt, and its first menu item is disabled while the
                    // second is enabled for the running tunnel.
                    HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = true;

                    HmiWinV1.Winself.IsVirtrulTrans = true;

                    btnVpnStart.Content = MLanguage.Switch("停止VPN", "Exit VPN");
                    btnVpnScan.IsEnabled = true;
                    // The serial tab and the main menu stay locked until the tunnel is stopped.
                    RemoteTrans.Winself.tabVCom.IsEnabled = false;
                    HmiWinV1.Winself.gridMenu.IsEnabled = false;
                    HmiWinV1.Winself.recSet.Visibility = System.Windows.Visibility.Hidden;
                    VpnRunShow();
                    isVPN = true;

                    DateTime nowtm = DateTime.Now;
                    // Only ReciveVpnPrint can end this wait. The TCP line sets 70, which stays
                    // below 80, and only "Initialization Sequence Completed" sets 90. If 20
                    // seconds pass from here, the exception below reaches the catch and is shown
                    // after the startup-failed text.
                    while (MsgProcessWin.ProScale < 80)
                    {
                        double time = (DateTime.Now - nowtm).TotalSeconds;
                        if (time > 20)
                        {
                            throw new Exception("\r\n网络连接超时！");
                        }

                        DispatcherHelper.Delay(300);
                    }
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("启动VPN失败", "VPN startup failed") + ex.Message);
                }
                // The progress window is hidden whether startup succeeded or failed.
                MsgProcessWin.Hide();
            }
            else
            {
                try
                {
                    try
                    {
                        OpenVPN.CloseVPN();
                        // If closing OpenVPN or stopping VPN mode on the box throws, the user
                        // chooses between Cancel, which returns with the window still in VPN
                        // state, and OK, which restores the window anyway.
                        HmiCommV1.Init.StopVpnFun();
                    }
                    catch
                    {
                        var result = MsgHint.Show(MLanguage.Switch("ABox停止VPN模式失败，是否继续退出?", "ABox failed to stop VPN mode. Do you want to exit?"), "", MessageBoxButton.OKCancel);
                        if (!result)
                            return;
                    }
                    HmiWinV1.Winself.IsVirtrulTrans = false;
                    btnVpnStart.Content = MLanguage.Switch("写入、启动VPN", "Start VPN");
                    btnVpnScan.IsEnabled = false;
                    RemoteTrans.Winself.tabVCom.IsEnabled = true;
                    HmiWinV1.Winself.gridMenu.IsEnabled = true;
                    HmiWinV1.Winself.recSet.Visibility = System.Windows.Visibility.Visible;
                    HmiWinV1.Winself.IsVirtrulTrans = false;
                    HmiWinV1.Winself.notifyIcon.Visible = false;
                    // The scan results are cleared so the next tunnel starts with an empty list.
                    IpInfo.Init.ObjList.Clear();
                    VpnStopShow();
                    Frp.FrpClose();
                    isVPN = false;
                    // Setting this to false shows the log panel again and hides the scan panel for
                    // the next start.
                    IsVpnOk = false;
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
            IsVpning = false;
        }

        /// <summary>
        /// 根据当前语种进行语言设置
        /// </summary>
        private void LanguangeHint()
        {
            // Chinese text comes from the XAML, so only the English labels need to be set here.
            if (MLanguage.IsChinese)
                return;
            //通讯设置
            lbVpnParam.Content = "VPN parameter configuration";
            lbVpnGate.Content = "VPN gateway：";
            lbVPNMask.Content = "Subnet mask：";
            lbVPNSegment.Content = "VPN segment：";

            btnVpnScan.Content = "VPN device scan";
            dclomIP.Header = "IP address";
            GObStatue.Header = "Statu";
            GObjValue.Header = "Ping delay";
            btnVpnStart.Content= "Start VPN";
        }
        #endregion

        #region 外部对象调用

        /// <summary>
        /// Fills the four IP boxes from the VPN parameters stored for the device and puts the
        /// layout in its stopped state; the constructor calls it.
        /// </summary>
        public void InitWinShow()
        {
            try
            {
                ipbxVpnGate.IPAddress = HmiWinV1.Winself.HmiDevObj.VpnTransParam.Gateway;
                ipbxVpnMask.IPAddress = HmiWinV1.Winself.HmiDevObj.VpnTransParam.Mask;
                ipbxVpnStart.IPAddress = HmiWinV1.Winself.HmiDevObj.VpnTransParam.VirStartIp;
                ipbxVpnStop.IPAddress = HmiWinV1.Winself.HmiDevObj.VpnTransParam.VirEndIp;
                VpnStopShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + ex.Message);
            }
        }

        /// <summary>
        /// 启动VPN运行后界面显示处理
        /// </summary>
        private void VpnRunShow()
        {
            // The right margin of 470 makes room for the 460-wide scan panel, which is aligned to
            // the right.
            gridVpnParam.IsEnabled = false;
            gridVpnParam.Margin = new System.Windows.Thickness(0, 0, 470, 0);
            gridScan.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// 关闭VPN后界面显示处理
        /// </summary>
        private void VpnStopShow()
        {
            // These margins match the XAML defaults for the stopped layout.
            gridVpnParam.IsEnabled = true;
            gridVpnParam.Margin = new System.Windows.Thickness(200, 0, 270, 0);
            gridScan.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Ping结束后的解析接收处理
        /// </summary>
        private void Ping_PingCompleted(object sender, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            try
            {
                // Only successful replies are listed; any exception is ignored, so a failed ping
                // just leaves that address out.
                if (e.Reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    IpInfoObj ipinfoobj = new IpInfoObj();
                    ipinfoobj.IpAddre = e.Reply.Address.ToString();
                    ipinfoobj.IsAlive = true;

                    // A round trip of 0 means under one millisecond, so it shows as "<1ms" rather
                    // than "0ms".
                    if (e.Reply.RoundtripTime == 0)
                    {
                        ipinfoobj.TimeDelay = "<1ms";
                    }
                    else
                    {
                        ipinfoobj.TimeDelay = e.Reply.RoundtripTime.ToString() + "ms";
                    }

                    // Keeps the list ascending by IpValue. With values [2, 5, 9], a new 7 passes
                    // index 0 and is inserted after 5, because 7 is not greater than 9. A new 1
                    // goes to the front, and a new 12 passes every pair and is appended below.
                    if (IpInfo.Init.ObjList.Count > 1)
                    {
                        for (int i = 0; i < IpInfo.Init.ObjList.Count - 1; i++)
                        {
                            if (IpInfo.Init.ObjList[i].IpValue > ipinfoobj.IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(i, ipinfoobj);
                                return;
                            }
                            else if (!(ipinfoobj.IpValue > IpInfo.Init.ObjList[i + 1].IpValue))
                            {
                                IpInfo.Init.ObjList.Insert(i + 1, ipinfoobj);
                                return;
                            }
                        }
                        IpInfo.Init.ObjList.Add(ipinfoobj);
                    }
                    else
                    {
                        // With no entries the reply is added; with one entry it goes before or
                        // after that entry.
                        if (IpInfo.Init.ObjList.Count == 0)
                        {
                            IpInfo.Init.ObjList.Add(ipinfoobj);
                        }
                        else
                        {
                            if (IpInfo.Init.ObjList[0].IpValue > ipinfoobj.IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(0, ipinfoobj);
                            }
                            else
                            {
                                IpInfo.Init.ObjList.Add(ipinfoobj);
                            }
                        }
                    }

                }
            }
            catch
            {

            }
            finally
            {
                IDisposable pingObj = sender as IDisposable;
                if (pingObj != null) pingObj.Dispose();
            }
        }
        /// <summary>
        /// VPN是否打开成功
        /// </summary>
        public bool IsVpnOk
        {
            get
            {
                return _isvpnok;
            }
            set
            {
                _isvpnok = value;
                // The setter runs its UI work through the Dispatcher because ReciveVpnPrint sets
                // it from the VPN output callback. True hides the log, shows the scan panel and
                // clears the log; false does the reverse.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (_isvpnok)
                    {
                        gridvpnprint.Visibility = System.Windows.Visibility.Hidden;
                        gridvpnscan.Visibility = System.Windows.Visibility.Visible;
                        ClearRcvText();
                    }
                    else
                    {
                        gridvpnprint.Visibility = System.Windows.Visibility.Visible;
                        gridvpnscan.Visibility = System.Windows.Visibility.Hidden;
                    }
                }));
            }
        }

        #region 接收显示
        /// <summary>
        /// 追加彩色文本函数
        /// </summary>
        private void AppendColorText(String pText, Brush pColor)
        {
            // The text is appended to the last block, which must be a Paragraph; the XAML supplies
            // one and ClearRcvText restores one.
            Run foregroundrun = new Run(pText);
            foregroundrun.Foreground = pColor;
            (tbxRecive.Document.Blocks.LastBlock as Paragraph).Inlines.Add(foregroundrun);
        }

        /// <summary>
        /// 清空接收框
        /// </summary>
        private void ClearRcvText()
        {
            // One empty paragraph is added back so AppendColorText still has a Paragraph to append
            // to.
            tbxRecive.Document.Blocks.Clear();
            tbxRecive.Document.Blocks.Add(new Paragraph(new Run("")));
        }

        /// <summary>
        /// VPN接收数据显示
        /// </summary>
        private void ReciveVpnPrint(string printstr)
        {
            try
            {
                string showstr = printstr + "\r\n";
                bool isvpnsucceed = false;
                // The tunnel's output drives the progress value. The success line sets 90, which
                // ends the wait loop in BtnVpnStart_Click, and the TCP line sets 70.
                if (showstr.Contains("Initialization Sequence Completed"))
                {
                    isvpnsucceed = true;
                    MsgProcessWin.ProScale = 90;
                }
                if (showstr.Contains("TCP connection established with [AF_INET]"))
                {
                    MsgProcessWin.ProScale = 70;
                }
                // Appending is done through the Dispatcher because this handler may run off the UI
                // thread; a success line is green and all others are black.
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
                    // The one-second pause leaves the green line on screen before IsVpnOk hides
                    // and clears the log.
                    System.Threading.Thread.Sleep(1000);
                    IsVpnOk = true;

                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("打印信息异常：\r\n", "Abnormal printing information :\r\n") + ex.Message);
            }
        }

        #endregion
    }

}
