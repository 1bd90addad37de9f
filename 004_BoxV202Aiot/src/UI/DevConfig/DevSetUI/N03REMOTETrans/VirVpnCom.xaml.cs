/*
 * Configures and runs a VPN link to the device, either directly over the LAN or through an frp
 * tunnel when GlbObj.Init.IsRemote is set. The start/stop button checks the four IP boxes, stores
 * them in ConfigDoc, writes them to the device and starts the OpenVPN client. Client output
 * arrives through ReciveVpnPrint, which logs it, shows it, moves the progress window forward and,
 * on the completion marker, sets IsVpnOk to switch from the output panel to the scan panel. The
 * static isVPN flag chooses between the start and stop branches. The scan pings every host in the
 * gateway's /24 and keeps the live ones in IpInfo.Init.ObjList, sorted as replies arrive.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.VirtualTrans;
using BoxV2_02_Aiot.UI.MsgWin;
using System;
using ConfigDoc = BoxV2_02_Aiot.Business.ConfigDoc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Net.NetworkInformation;
using BoxV2_02_Aiot.Business.ExtendFunction;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N03REMOTETrans
{
    public partial class VirVpnCom : Page
    {

        #region   属性

        /// <summary>
        /// Static, so every instance of this page shares it; true means the next button click runs
        /// the stop branch.
        /// </summary>
        static public bool isVPN = false;

        private bool _isvpnsuccess = false;

        /// <summary>
        /// vpn启动是否成功
        /// </summary>
        public bool IsVpnSuccess { set => _isvpnsuccess = value;
            get => _isvpnsuccess; }
        /// <summary>
        /// Created with the login's frp server and token at construction; VPNStart copies both
        /// again before each use, so later login changes still apply.
        /// </summary>
        Frp FrpVpnServer = new Frp(ConfigDoc.AboxInfo.Init.Logininfo.FrpServer, ConfigDoc.AboxInfo.Init.Logininfo.FrpToken);

        #endregion


        /// <summary>
        /// Set while a start or stop is running so that repeated clicks are ignored; it is cleared
        /// at the end of the handler.
        /// </summary>
        bool IsVpning = false;

        private bool _isvpnok =false;

        MsgWinProcess MsgProcessWin;

        int scanId = 0;

        #region 函数说明
        public VirVpnCom()
        {
            InitializeComponent();
            LanguangeHint();
            InitWinShow();
        }


        #endregion

        #region  按钮事件

        //启动VPN按钮
        private void BtnVpnStart_Click(object sender, RoutedEventArgs e)
        {
            if (IsVpning) return;
            if (!isVPN)//启动窗口
            {
                if (MsgProcessWin != null) MsgProcessWin.Close();
                MsgProcessWin = new MsgWinProcess();
                try
                {
                    IsVpning = true;                    //VPN启动中
                    // The checks run before the progress window is shown. The first bad field
                    // throws, and its message is added to the failure text in the catch.
                    if (!StringFormat.IsIPV4(ipbxVpnGate.IPAddress))
                        throw new Exception("虚拟网关地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnMask.IPAddress))
                        throw new Exception("子网掩码不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStart.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");
                    if (!StringFormat.IsIPV4(ipbxVpnStop.IPAddress))
                        throw new Exception("虚拟网段地址不符合规范，请重新填写！");

                    // Progress milestones: 1 and 5 here, 30/50/60 in VPNStart, 70 and 90 from
                    // client output in ReciveVpnPrint.
                    MsgProcessWin.ProScale = 1;
                    MsgProcessWin.Show();
                    MsgProcessWin.ProScale = 5;
                    //检测IP配置是否正确                    
                    ConfigDoc.AboxInfo.Init.VpnParam.VPNGate = ipbxVpnGate.IPAddress;
                    ConfigDoc.AboxInfo.Init.VpnParam.VPNMask = ipbxVpnMask.IPAddress;
                    ConfigDoc.AboxInfo.Init.VpnParam.StartIp = ipbxVpnStart.IPAddress;
                    ConfigDoc.AboxInfo.Init.VpnParam.EndIp = ipbxVpnStop.IPAddress;

                    // VPNStart writes ConfigDoc.AboxInfo.Init to the device, so the four values
                    // copied above must be stored before this call.
                    VPNStart();


                    // With the VPN up, notify-menu items 0 and 1 are disabled and item 2 is
                    // enabled.
                    ConfigView.Winself.CreatNotify();
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[0].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[1].Enabled = false;
                    ConfigView.Winself.notifyIcon.ContextMenu.MenuItems[2].Enabled = true;

                    ConfigView.Winself.IsVirtrulTrans = true;
                    btnVpnStart.Content = MLanguage.Switch("停止VPN", "Exit VPN");
                    btnVpnScan.IsEnabled = true;
                    //禁用其他操作
                    S03RemoteTrans.Winself.tabVCom.IsEnabled = false;
                    S03RemoteTrans.Winself.tabUSB.IsEnabled = false;
                    ConfigView.Winself.gridMenu.IsEnabled = false;
                    ConfigView.Winself.recSet.Visibility = Visibility.Hidden;

                    VpnRunShow();
                    // isVPN is set before the wait, so if the 20 s timeout below throws, the page
                    // stays in running mode and the next click runs the stop branch.
                    isVPN = true;
                    DateTime timebegin = DateTime.Now;
                    // Polls every 300 ms. Only ReciveVpnPrint's "Initialization Sequence
                    // Completed" step (90) reaches 80. The TCP line (70) does not, so without the
                    // completion line the loop times out after 20 s.
                    while (MsgProcessWin.ProScale < 80)
                    {
                        double timeS = (DateTime.Now - timebegin).TotalSeconds;
                        if (timeS > 20)
                        {
                            throw new Exception("\r\n网络连接超时！");
                        }
                        DispatcherHelper.Delay(300);
                    }
                }
                catch (Exception er)
                {
                    MsgHint.Show(MLanguage.Switch("启动VPN失败", "VPN startup failed") + er.Message);
                }
                // Runs after success and after failure, so the progress window is always hidden.
                MsgProcessWin.Hide();
            }
            else//停止启动
            {
                
                try
                {
                    try
                    {
                        // If closing the client or re-enabling the device's data monitor throws,
                        // the user is asked whether to continue. Cancel returns at once and leaves
                        // the page in VPN mode.
                        OpenVPN.CloseVPN();
                        //重新启动ABox连续显示
                        DevComm.Init.SendCommand(ABoxCmdName.DataMonitorEnable);//重启数据流监测
                    }
                    catch
                    {
                        bool continueExit = MsgHint.Show(MLanguage.Switch("ABox停止VPN模式失败，是否继续退出?", "ABox failed to stop VPN mode. Do you want to exit?"),"",MessageBoxButton.OKCancel);
                        if(!continueExit)return;
                    }                   

                    ConfigView.Winself.IsVirtrulTrans = false;
                    btnVpnStart.Content = MLanguage.Switch("写入、启动VPN", "Start VPN");
                    btnVpnScan.IsEnabled = false;
                    //启用其他操作
                    S03RemoteTrans.Winself.tabVCom.IsEnabled = true;
                    S03RemoteTrans.Winself.tabUSB.IsEnabled = true;
                    ConfigView.Winself.gridMenu.IsEnabled = true;
                    ConfigView.Winself.recSet.Visibility = Visibility.Visible;

                    ConfigView.Winself.IsVirtrulTrans = false;
                    ConfigView.Winself.notifyIcon.Visible = false;//隐藏ICO图标

                    // Clears the scan results so the next session starts with an empty table.
                    IpInfo.Init.ObjList.Clear();//退出清除扫描信息
                    VpnStopShow();
                    //关闭远程
                    Frp.FrpClose();
                    //退出
                    isVPN = false;
                    // The IsVpnOk setter switches back to the output panel, which is hidden again
                    // by VpnStopShow when the page is stopped.
                    IsVpnOk = false;
                }
                catch (Exception er)
                {
                    MsgHint.Show(er.Message);
                }

            }
            IsVpning = false;//VPN启动或退出完成

        }

        private void btnVpnScan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //1.表格绑定
                datagridScan.ItemsSource = IpInfo.Init.ObjList;

                // The return value is not used.
                StringFormat.CheckIpAddre(ipbxVpnGate.Text);

                //2.清除排序
                System.ComponentModel.ICollectionView myDataView = CollectionViewSource.GetDefaultView(datagridScan.ItemsSource);
                // Removes any user sort so the grid shows the list in the order the ping handler
                // keeps it.
                if (myDataView != null && myDataView.SortDescriptions != null)
                {
                    myDataView.SortDescriptions.Clear();// 清除 DataGrid 的排序设置
                    foreach (DataGridColumn column in datagridScan.Columns)//清除所有的图标
                    {
                        column.SortDirection = null;
                    }
                }
                //3.ping扫描
                IpInfo.Init.ObjList.Clear();
                scanId++;
                string ipheadstr = ipbxVpnGate.Text.Substring(0, ipbxVpnGate.Text.LastIndexOf('.') + 1);
                for (int i = 1; i <= 255; i++)
                {
                    MyPing SinglePing = new MyPing();
                    SinglePing.PingCompleted += new PingCompletedEventHandler(Ping_PingCompleted);

                    string strTemp = ipheadstr + i.ToString();

                    SinglePing.IpAddre = strTemp;//网段内IP按顺序
                    // All 255 pings are sent asynchronously at once, each with a 1500 ms timeout.
                    // Replies reach Ping_PingCompleted in any order.
                    SinglePing.SendAsync(strTemp, 1500, scanId);

                }

            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }


        private void Ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            try
            {
                // Only successful replies are listed, and anything thrown in this handler is
                // swallowed by the empty catch.
                if (!Equals(e.UserState, scanId)) return;
                if (e.Reply.Status == IPStatus.Success)
                {
                    IpInfoObj objafter = new IpInfoObj();
                    objafter.IpAddre = e.Reply.Address.ToString();
                    objafter.IsAlive = true;
                    // A round trip of 0 ms is shown as "<1ms" rather than "0ms".
                    if (e.Reply.RoundtripTime == 0)
                    {
                        objafter.TimeDelay = "<1ms";
                    }
                    else
                    {
                        objafter.TimeDelay = e.Reply.RoundtripTime.ToString() + "ms";
                    }


                    //插入排序
                    if (IpInfo.Init.ObjList.Count > 1)
                    {
                        // Inserts before the first larger entry or between neighbours. Example
                        // with list [.1, .5] and new .3: at i=0, .1 > .3 is false, and .3 <= .5 is
                        // true, so .3 goes in at index 1.
                        for (int i = 0; i < IpInfo.Init.ObjList.Count - 1; i++)
                        {
                            if (IpInfo.Init.ObjList[i].IpValue > objafter.IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(i, objafter);
                                return;
                            }

                            if (objafter.IpValue <= IpInfo.Init.ObjList[i + 1].IpValue)
                            {
                                IpInfo.Init.ObjList.Insert(i + 1, objafter);
                                return;
                            }
                        }
                        // Larger than every entry, so it is appended to the end.
                        IpInfo.Init.ObjList.Add(objafter);
                    }
                    else //添加第一个元素插入排序
                    {
                        // With zero or one entry the loop above cannot run, so these cases are
                        // handled apart.
                        if (IpInfo.Init.ObjList.Count == 0)
                        {
                            IpInfo.Init.ObjList.Add(objafter);
                        }
                        else
                        {
                            if (IpInfo.Init.ObjList[0].IpValue <= objafter.IpValue)
                            {
                                IpInfo.Init.ObjList.Add(objafter);
                            }
                            else
                            {
                                IpInfo.Init.ObjList.Insert(0, objafter);
                            }
                        }
                    }

                }
            }
            catch
            {
                ;
            }
            finally
            {
                IDisposable pingObj = sender as IDisposable;
                if (pingObj != null) pingObj.Dispose();
            }
        }

        /// <summary>
        /// Setting true hides the output panel, shows the scan panel and clears the output text.
        /// Setting false reverses the panels. Dispatcher.Invoke applies these changes on the page's
        /// UI thread, whichever thread sets the value.
        /// </summary>
        public bool IsVpnOk { get => _isvpnok; set
            {
                _isvpnok = value;

                //打印屏蔽
                this.Dispatcher.Invoke(new Action(() =>
                {
                  if(_isvpnok)
                    {
                        gridvpnprint.Visibility = Visibility.Hidden;
                        gridvpnscan.Visibility = Visibility.Visible;
                        ClearRcvText();

                    }
                    else
                    {
                        gridvpnprint.Visibility =  Visibility.Visible;
                        gridvpnscan.Visibility = Visibility.Hidden;
                    }

                }));
            } }

        #endregion

        #region 布局显示控制
        /// <summary>
        /// The Chinese texts come from the XAML, so only the English case overwrites labels,
        /// headers and the button.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {

            }
            else
            {

                #region   VPN 模式
                lbVpnParam.Content = "VPN parameter configuration";
                lbVpnGate.Content = "VPN gateway：";
                lbVPNMask.Content = "Subnet mask：";
                lbVPNSegment.Content = "VPN segment：";

                btnVpnScan.Content = "VPN device scan";
                dclomIP.Header = "IP address";
                GObStatue.Header = "Statu";
                GObjValue.Header = "Ping delay";

                btnVpnStart.Content = "Start VPN";
                #endregion

            }

        }
        /// <summary>
        /// 窗体初始化
        /// </summary>
        public void InitWinShow()
        {
            // Fills the IP boxes from the saved VPN parameters and shows the stopped layout. Any
            // exception is reported, not thrown.
            try
            {
                //VPN 初始化赋值   
                ipbxVpnGate.IPAddress = ConfigDoc.AboxInfo.Init.VpnParam.VPNGate;
                ipbxVpnMask.IPAddress = ConfigDoc.AboxInfo.Init.VpnParam.VPNMask;
                ipbxVpnStart.IPAddress = ConfigDoc.AboxInfo.Init.VpnParam.StartIp;
                ipbxVpnStop.IPAddress = ConfigDoc.AboxInfo.Init.VpnParam.EndIp;
                VpnStopShow();

            }
            catch (Exception er)
            {
                MsgHint.Show(MLanguage.Switch("参数初始化异常：\r\n", "Parameter initialization exception:\r\n") + er.Message);
            }
        }

        /// <summary>
        /// Appends to one file per day, e.g. Log\Vpnlog2024-05-01.txt, using a path relative to the
        /// working directory. Each entry is prefixed with "HH:mm:ss  :". No newline is added here,
        /// so callers pass text that already ends in one. Write errors are ignored.
        /// </summary>
        public static void RecordVpnLog(string logmsg)
        {
            try
            {
                string filename = "Log\\Vpnlog" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                string addmsg = DateTime.Now.ToString("HH:mm:ss") + "  :" + logmsg;
                System.IO.File.AppendAllText(filename, addmsg);
            }
            catch (Exception)
            {
                ; //无打印线程
            }
        }

        private void ReciveVpnPrint(string printstr)
        {
            try
            {
                // Each client line gets "\r\n" here, so both the log and the display keep one
                // entry per line.
                string showstr = printstr + "\r\n";
                RecordVpnLog(showstr);

                bool isvpnsucceed = false;
                // Completion sets progress to 90, which ends the start handler's wait loop. The
                // TCP-established line only moves it to 70.
                if (showstr.Contains("Initialization Sequence Completed"))
                {                                      
                    isvpnsucceed = true;
                    MsgProcessWin.ProScale = 90;
                }
                if (showstr.Contains("TCP connection established with [AF_INET]"))
                {                   
                    MsgProcessWin.ProScale = 70;
                }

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
                    // Blocks the calling thread for a second after the green completion line, then
                    // switches to the scan panel, which also clears the output.
                    System.Threading.Thread.Sleep(1000);
                    IsVpnOk = true;//打印可以屏蔽了
                }

            }
            catch (Exception er)
            {
                MsgHint.Show(MLanguage.Switch("打印信息异常：\r\n", "Abnormal printing information: \r\n") + er.Message);
            }


        }


        /// <summary>
        /// 显示颜色字符串
        /// </summary>
        /// <param name="pText"></param>
        /// <param name="pColor"></param>
        private void AppendColorText(string pText, Brush pColor)
        {
            // Adds to the last block, which must be a Paragraph. The XAML and ClearRcvText both
            // keep one there.
            Run run = new Run(pText)
            {
                Foreground = pColor,
            };
            (tbxRecive.Document.Blocks.LastBlock as Paragraph).Inlines.Add(run);

        }

        /// <summary>
        /// 清除接收区文字
        /// </summary>
        private void ClearRcvText()
        {
            // Rebuilds a single empty Paragraph so AppendColorText always has a last block to
            // cast.
            tbxRecive.Document.Blocks.Clear();
            Paragraph paragraph = new Paragraph(new Run());
            tbxRecive.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// vpn启动流程
        /// </summary>
        private void VPNStart()
        {

            //01.关闭当前虚拟网，并停止相关的所有程序
            OpenVPN.CloseVPN();
            //02.启动虚拟网
            //写入参数,启动VPN服务-远程服务器模式                
            DevComm.Init.WriteConfig(ConfigType.VPNParam, ConfigDoc.AboxInfo.Init);

            // Any running VPN is closed first, then the stored parameters are written and VPN mode
            // is requested before any client starts.
            DevComm.Init.SendCommand(ABoxCmdName.VPNEnable);

            MsgProcessWin.ProScale = 30;
            //备注: 如果先启动VPN ，ABox还没有进入VPN模式，则打印查询的内容为测试数据，且启动不成功。
            if (GlbObj.Init.IsRemote)
            {
                // Remote mode: frp is restarted with a VPN config built from the login server and
                // token plus device ID and password. The client starts only after a further 2 s
                // wait.
                AppendColorText("-------初始化frp------------\r\n", Brushes.DarkBlue);
                //开启FRP
                Frp.FrpClose();
                FrpVpnServer.ServerAddr = ConfigDoc.AboxInfo.Init.Logininfo.FrpServer;
                FrpVpnServer.ServerToken = ConfigDoc.AboxInfo.Init.Logininfo.FrpToken;
                FrpVpnServer.FrpConfigVPN(ConfigDoc.AboxInfo.Init.DeviceID, ConfigDoc.AboxInfo.Init.DevPassWord, "rscc_VPN.ini");

                //先启动远程
                Frp.FrpStart("rscc_VPN.ini");

                MsgProcessWin.ProScale = 50;

                AppendColorText("\r\n-------初始化VPN--显示VPN启动信息:----------\r\n", Brushes.DarkBlue);
                DispatcherHelper.Delay(300);


                MsgProcessWin.ProScale = 60;
                //等待ABox进入VPN模式
                DispatcherHelper.Delay(2000);

                // A new OpenVPN object is made on each start, and its output events are routed to
                // ReciveVpnPrint.
                OpenVPN op = new OpenVPN();
                op.MyPrintReciveEvent += ReciveVpnPrint;
                op.StartVPN();
            }
            else
            {
                {
                    MsgProcessWin.ProScale = 60;
                    // LAN mode skips frp and connects the client straight to the device IP of the
                    // current TCP link.
                    OpenVPN op = new OpenVPN();
                    op.MyPrintReciveEvent += ReciveVpnPrint;
                    op.StartLanVPN(DevComm.Init.MtcpObj.DeviceIP);
                }
            }
        }






        /// <summary>
        /// 切换VPN启动界面
        /// </summary>
        private void VpnRunShow()
        {
            // The right margin of 470 makes room for the 460-wide scan panel on the right. Locking
            // the parameters keeps them from changing while the link is up.
            gridVpnParam.IsEnabled = false;
            gridVpnParam.Margin = new Thickness(0, 0, 470, 0);
            gridScan.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 切换VPN停止界面
        /// </summary>
        private void VpnStopShow()
        {
            // Restores the centred parameter layout and hides the output and scan panel.
            gridVpnParam.IsEnabled = true;
            gridVpnParam.Margin = new Thickness(200, 0, 270, 0);
            gridScan.Visibility = Visibility.Hidden;

        }

        #endregion
    }
}
