/*
 * Drives a VPN session for the device. Start validates the four IP boxes, closes any local VPN and
 * writes the parameters to the device. It then restarts frp in "VPN" mode, launches OpenVPN and
 * locks the rest of the main window; stop undoes these steps. OpenVPN output lines come in through
 * ReciveVpnPrint, which logs them and raises the shared progress window's ProScale, and the start
 * path polls that value to know when the tunnel is up. After success, IsVpnOk swaps the log for a
 * scan grid, which pings hosts .1 to .255 on the gateway's prefix and keeps the replies sorted by
 * address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Net.NetworkInformation;
using BoxUser.Business.ExtendFunction;
using BoxUser.Business.VirtualTrans;
using BoxUser.Business;
using BoxUser.Resource.Style;
using System.Windows.Documents;
using BoxUser.UI.MsgWin;
using HmiCommunication;
using System.Threading;

namespace BoxUser.UI.Hmi.HmiV1
{
    /// <summary>
    /// HmiVirVpn.xaml 的交互逻辑
    /// </summary>
    public partial class HmiVirVpn : Page
    {
        /// <summary>
        /// A new progress window is made on each start. ReciveVpnPrint writes its ProScale, so it
        /// must exist before OpenVPN starts printing.
        /// </summary>
        MsgWinProcess MsgProcessWin;
        int scanId = 0;
        /// <summary>
        /// Static, so every instance shares it. It decides whether the start button runs the start
        /// path or the stop path.
        /// </summary>
        public static bool isVPN = false;
        /// <summary>
        /// Set during a start and cleared at the end of the click handler, so a second click during
        /// a start returns at once.
        /// </summary>
        private bool IsVpning = false;

        /// <summary>
        /// InitWinShow reads HmiWinV1.Winself.HmiDevObj, so that window and its device object must
        /// exist before this page is built.
        /// </summary>
        public HmiVirVpn()
        {
            InitializeComponent();
            this.InitWinShow();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LanguangeHint();
        }

        private void btnVpnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid and Ping_PingCompleted share the same list, so replies show up in the
                // grid as they arrive.
                datagridScan.ItemsSource = IpInfo.Init.ObjList;
                StringFormat.CheckIpAddre(ipbxVpnGate.Text);//检查IP地址是否合法
                // Clears any sort the user applied, including the column arrows, so rows appear in
                // the address order that Ping_PingCompleted keeps.
                System.ComponentModel.ICollectionView dgv = System.Windows.Data.CollectionViewSource.GetDefaultView(datagridScan.ItemsSource);
                if (dgv != null)
                {
                    if (dgv.SortDescriptions != null)
                    {
                        dgv.SortDescriptions.Clear();//清空datagridview排序
                        foreach (DataGridColumn dgc in datagridScan.Columns)
                        {
                            dgc.SortDirection = null;
                        }
                    }
                }
                // The list is emptied before any ping is sent, and replies of an earlier scan are
                // ignored, so its results never mix with this one.
                IpInfo.Init.ObjList.Clear();
                scanId++;
                string ipHeader = ipbxVpnGate.Text.Substring(0, ipbxVpnGate.Text.LastIndexOf('.') + 1);
                for (int i = 1; i <= 255; i++)
                {
                    // One MyPing per address lets all 255 requests run at once, each with a 1500
                    // ms timeout. Replies finish in any order, and the completion handler sorts
                    // them.
                    MyPing p = new MyPing();
                    p.PingCompleted += new PingCompletedEventHandler(Ping_PingCompleted);
                    string ip = ipHeader + i.ToString();
                    p.IpAddre = ip;
                    p.SendAsync(ip, 1500, scanId);
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnVpnStart_Click(object sender, RoutedEventArgs e)
        {
            if (IsVpning) return;

            if (!isVPN)//写启动
            {
                if (MsgProcessWin != null) MsgProcessWin.Close();
                MsgProcessWin = new MsgWinProcess();
                try
                {
                    IsVpning = true;
                    // Each failed check throws. The catch below shows the message after the
                    // failure prefix, and the progress window is hidden afterwards.
                    if (!StringFormat.IsIPV4(ipbxVpnGate.IPAddress)) throw new Exception(@"虚拟网关地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnMask.IPAddress)) throw new Exception(@"子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStart.IPAddress)) throw new Exception(@"虚拟网段地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStop.IPAddress)) throw new Exception(@"虚拟网段地址不符合规范，请重新填写！");
                    // Progress runs 1, 5, 30, 50, 60 here. ReciveVpnPrint then sets 70 on a TCP
                    // connection and 90 on full initialization.
                    MsgProcessWin.ProScale = 1;
                    MsgProcessWin.Show();
                    MsgProcessWin.ProScale = 5;
                    //关闭本机
                    OpenVPN.CloseVPN();
                    //写入VPN参数，启动内网映射
                    VpnParam m_VpnParam = new HmiCommunication.VpnParam();
                    m_VpnParam.Gateway = ipbxVpnGate.IPAddress;
                    m_VpnParam.Mask = ipbxVpnMask.IPAddress;
                    m_VpnParam.VirStartIp = ipbxVpnStart.IPAddress;
                    m_VpnParam.VirEndIp = ipbxVpnStop.IPAddress;
                    // The device gets its VPN parameters before frp is restarted in "VPN" mode and
                    // before the local client starts.
                    HmiCommV1.Init.HmiCommObj.WriteVpnParam(m_VpnParam);
                    MsgProcessWin.ProScale = 30;
                    AppendColorText("-------初始化frp------------\r\n", Brushes.DarkBlue);
                    Frp.FrpClose();
                    HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VPN");
                    MsgProcessWin.ProScale = 50;
                    AppendColorText("\r\n-------初始化VPN--显示VPN启动信息:----------\r\n", Brushes.DarkBlue);
                    DispatcherHelper.Delay(300);
                    //打开VPN并获取返回信息
                    MsgProcessWin.ProScale = 60;
                    DispatcherHelper.Delay(2000);
                    OpenVPN op = new OpenVPN();
                    // The output handler is subscribed before StartVPN, so the first lines the
                    // client prints are not missed.
                    op.MyPrintReciveEvent += new RecivePrintHandle(ReciveVpnPrint);
                    op.StartVPN();
                    HmiWinV1.Winself.CreatNotify();
                    HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    HmiWinV1.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = true;
                    HmiWinV1.Winself.IsVirtrulTrans = true;
                    btnVpnStart.Content = MLanguage.Switch("停止VPN", "Exit VPN");
                    btnVpnScan.IsEnabled = true;

                    // The serial tab, the main menu grid and recSet stay locked while the VPN
                    // runs. The stop branch restores all three.
                    Hmi.HmiV1.RemoteTrans.Winself.tabVCom.IsEnabled = false;
                    HmiWinV1.Winself.gridMenu.IsEnabled = false;
                    HmiWinV1.Winself.recSet.Visibility = System.Windows.Visibility.Hidden;
                    VpnRunShow();
                    // isVPN is set before the wait below. If the wait times out, the button is
                    // already in stop mode, and the next click runs the stop path.
                    isVPN = true;

                    DateTime m_DateTime = DateTime.Now;
                    // Polls every 300 ms until ProScale reaches 80. Only the 90 from
                    // "Initialization Sequence Completed" meets this; the 70 from a TCP connection
                    // does not. After 20 seconds it throws a timeout.
                    while (MsgProcessWin.ProScale < 80)
                    {
                        double CostTime = (DateTime.Now - m_DateTime).TotalSeconds;
                        if (CostTime > 20)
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
                // Runs after both success and failure, because the catch does not leave the
                // method.
                MsgProcessWin.Hide();
            }
            else//停止
            {
                try
                {
                    // Close failures are caught here so the user can choose. Cancel returns with
                    // isVPN still true, leaving the page in the running state.
                    try
                    {
                        OpenVPN.CloseVPN();
                        HmiCommV1.Init.StopVpnFun();
                    }
                    catch
                    {
                        bool ret = MsgHint.Show(MLanguage.Switch("ABox停止VPN模式失败，是否继续退出?", "ABox failed to stop VPN mode. Do you want to exit?"), "", MessageBoxButton.OKCancel);
                        if(!ret) return;
                    }
                    
                    HmiWinV1.Winself.IsVirtrulTrans = false;
                    btnVpnStart.Content = MLanguage.Switch("写入、启动VPN", "Start VPN");
                    btnVpnScan.IsEnabled = false;
                    Hmi.HmiV1.RemoteTrans.Winself.tabVCom.IsEnabled = true;
                    HmiWinV1.Winself.gridMenu.IsEnabled = true;
                    HmiWinV1.Winself.recSet.Visibility = System.Windows.Visibility.Visible;
                    HmiWinV1.Winself.IsVirtrulTrans = false;
                    HmiWinV1.Winself.notifyIcon.Visible = false;
                    // Scan results from this session are dropped, so the next session starts with
                    // an empty grid.
                    IpInfo.Init.ObjList.Clear();
                    VpnStopShow();
                    Frp.FrpClose();
                    isVPN = false;
                    // The setter puts the log panel back in front, ready for the next start.
                    IsVpnOk = false;
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
            IsVpning = false;
        }

        private void LanguangeHint()
        {
            // The XAML already holds the Chinese text, so only the English labels need setting.
            if (MLanguage.IsChinese)
            {
                return;
            }
            lbVpnParam.Content = @"VPN parameter configuration";
            lbVpnGate.Content = @"VPN gateway：";
            lbVPNMask.Content = @"Subnet mask：";
            lbVPNSegment.Content = @"VPN segment：";
            btnVpnScan.Content = @"VPN device scan";
            lbVpnStartInfo.Content = @"VPN startup Information";
            dclomIP.Header = @"IP address";
            GObStatue.Header = @"Statu";
            GObjValue.Header = @"Ping delay";
            btnVpnStart.Content = @"Start VPN";
        }

        /// <summary>
        /// Any exception, for example from missing saved parameters, is shown as a message rather
        /// than thrown. VpnStopShow then sets the idle layout.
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
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception: \r\n") + ex.Message);
            }
        }
        private void VpnRunShow()
        {
            gridVpnParam.IsEnabled = false;
            // A right margin of 470 matches gridScan's width, so the parameter panel moves left
            // and the scan panel fits beside it.
            gridVpnParam.Margin = new Thickness(0, 0, 470, 0);
            gridScan.Visibility = Visibility.Visible;
        }
        private void VpnStopShow()
        {
            gridVpnParam.IsEnabled = true;
            // Restores the margins from the XAML.
            gridVpnParam.Margin = new Thickness(200, 0, 270, 0);
            gridScan.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Inserts each successful reply so that ObjList stays ascending by IpValue. Non-success
        /// replies are ignored, and any exception is swallowed, so that host is simply missing from
        /// the list.
        /// </summary>
        private void Ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            try
            {
                if (!Equals(e.UserState, scanId)) return;
                if (e.Reply.Status == IPStatus.Success)
                {
                    IpInfoObj IpInfoObj = new IpInfoObj();
                    IpInfoObj.IpAddre = e.Reply.Address.ToString();
                    IpInfoObj.IsAlive = true;
                    if (e.Reply.RoundtripTime == 0)
                    {
                        IpInfoObj.TimeDelay = "<1ms";
                    }
                    else
                    {
                        IpInfoObj.TimeDelay = e.Reply.RoundtripTime.ToString()+"ms";
                    }
                    // With two or more items, the loop walks adjacent pairs. Example: list .2, .5,
                    // .9 and new .7. At i=0, .7 is above .5, so it continues; at i=1, .7 is not
                    // above .9, so it is inserted at index 2. A new .1 goes in at index 0, and a
                    // new .12 falls through to Add.
                    if (IpInfo.Init.ObjList.Count > 1)
                    {
                        for (int i = 0; i < IpInfo.Init.ObjList.Count - 1; i++)
                        {
                            if (IpInfo.Init.ObjList[i].IpValue > IpInfoObj.IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(i, IpInfoObj);
                                return;
                            }
                            else
                            {
                                if (IpInfoObj.IpValue > IpInfo.Init.ObjList[i + 1].IpValue) continue;
                                IpInfo.Init.ObjList.Insert(i + 1, IpInfoObj);
                                return;
                            }
                        }
                        IpInfo.Init.ObjList.Add(IpInfoObj);
                    }
                    else
                    {
                        // Lists of zero or one item are handled here, because the pair walk above
                        // needs two.
                        if (IpInfo.Init.ObjList.Count == 0)
                        {
                            IpInfo.Init.ObjList.Add(IpInfoObj);
                        }
                        else
                        {
                            if (IpInfo.Init.ObjList[0].IpValue > IpInfoObj.IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(0, IpInfoObj);
                            }
                            else
                            {
                                IpInfo.Init.ObjList.Add(IpInfoObj);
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
        private bool _isvpnok;//vpn启动成功
        /// <summary>
        /// The setter switches panels through Dispatcher.Invoke, so it can be set from any thread,
        /// as ReciveVpnPrint does.
        /// </summary>
        public bool IsVpnOk
        {
            get { return _isvpnok; }
            set
            {
                _isvpnok = value;
                Dispatcher.Invoke(new Action(() =>
                {
                    if (_isvpnok)
                    {
                        gridvpnprint.Visibility = Visibility.Hidden;
                        gridvpnscan.Visibility = Visibility.Visible;
                        // Clears the startup log once the scan panel replaces it.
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

        #region RCV打印
        /// <summary>
        /// 追加彩色文本，无换行
        /// </summary>
        /// <param name="pText">文本</param>
        /// <param name="pColor">颜色</param>
        private void AppendColorText(string pText, System.Windows.Media.Brush pColor)
        {
            // Appends to the last block as a Paragraph. Both the XAML and ClearRcvText make sure
            // that block is a Paragraph.
            Run run = new Run(pText);
            (tbxRecive.Document.Blocks.LastBlock as Paragraph).Inlines.Add(run);
            run.Foreground = pColor;
        }
        /// <summary>
        /// 清理全部内容
        /// </summary>
        private void ClearRcvText()
        {
            tbxRecive.Document.Blocks.Clear();
            // An empty Paragraph is added back so that AppendColorText still has a Paragraph to
            // add to.
            tbxRecive.Document.Blocks.Add(new Paragraph(new Run()));
        }
        /// <summary>
        /// Handles one line of OpenVPN output: it adds a line break, checks for progress markers,
        /// logs the line on the UI thread and, on success, switches to the scan view.
        /// </summary>
        private void ReciveVpnPrint(string printstr)
        {
            try
            {
                string showstr = printstr + "\r\n";
                bool isvpnsucceed = false;
                if (showstr.Contains("Initialization Sequence Completed"))
                {
                    isvpnsucceed = true;
                    // 90 passes the start loop's threshold of 80 and ends its wait.
                    MsgProcessWin.ProScale = 90;
                }
                if (showstr.Contains("TCP connection established with [AF_INET]"))
                {
                    // 70 is below 80, so the start loop keeps waiting.
                    MsgProcessWin.ProScale = 70;
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    if (isvpnsucceed) AppendColorText(showstr, Brushes.Green);
                    else AppendColorText(showstr, Brushes.Black);
                    scrviewrcv.ScrollToEnd();
                }));
                if (isvpnsucceed)
                {
                    // Blocks the calling thread for one second before the log is replaced by the
                    // scan grid.
                    Thread.Sleep(1000);
                    IsVpnOk = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("打印信息异常：\r\n", "Abnormal printing information: \r\n") + ex.Message);
            }
        }
        #endregion
    }
}
