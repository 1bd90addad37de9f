/*
 * Hosts a borderless configuration window that puts one of four page objects into a frame when a
 * top menu border is clicked, and tracks the choice in TopMenuSelectID, whose setter also
 * recolours the borders. On load, for a local link on recent enough firmware, a background thread
 * writes a status register to the box every few seconds for as long as IsWriteStatue is true.
 * Accepting a close clears that flag. While IsVirtrulTrans is set, closing only hides the window
 * behind a tray icon, whose menu can bring the window back or end the virtual port. The title menu
 * rebuilds the shared XNet link and exports or imports project files, with file extensions chosen
 * from SoftVersion1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Threading;
using BoxV2_02.UI.DevConfig.DevSet;

namespace BoxV2_02.UI.DevConfig
{
    /// <summary>
    /// ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigView : Window
    {
        /// <summary>
        /// Signature for ClosedWin; the close path passes this window as winobj.
        /// </summary>
        public delegate void ClosedDelegate(Window winobj);
        /// <summary>
        /// Raised only when a close is accepted; when null, nothing is called.
        /// </summary>
        public ClosedDelegate ClosedWin;
        /// <summary>
        /// These brushes are shared instances, and the hover handlers compare them by reference, so
        /// a selected border keeps its colour only while its mask is this exact topMenuSelectBrush
        /// object.
        /// </summary>
        private static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        private static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        private static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));

        /// <summary>
        /// Set in the constructor and set to null when a close is accepted, so after a close it
        /// stays null until another window is constructed.
        /// </summary>
        public static ConfigView Winself;
        private short _topMenuSelectID = 0;   //1--基本设置,2--集中器配置,3--数据监控,4--规约配置,5--系统设置
        public short TopMenuSelectID
        {
            get { return _topMenuSelectID; }
            set
            {
                // Only the chosen border gets the select brush and every other border is reset to
                // default. Value 2 and any value outside 1–5 leave all four at default, because
                // there is no border for 2. For example, setting 4 highlights bord04Remote only.
                switch (value)              //顶部菜单栏按键动作效果
                {
                    case 1:
                        bord01Baseset.OpacityMask = topMenuSelectBrush;
                        bord03Data.OpacityMask = topMenuDefaultBrush;
                        bord04Remote.OpacityMask = topMenuDefaultBrush;
                        bord05Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 2:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord03Data.OpacityMask = topMenuDefaultBrush;
                        bord04Remote.OpacityMask = topMenuDefaultBrush;
                        bord05Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 3:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord03Data.OpacityMask = topMenuSelectBrush;
                        bord04Remote.OpacityMask = topMenuDefaultBrush;
                        bord05Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 4:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord03Data.OpacityMask = topMenuDefaultBrush;
                        bord04Remote.OpacityMask = topMenuSelectBrush;
                        bord05Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 5:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord03Data.OpacityMask = topMenuDefaultBrush;
                        bord04Remote.OpacityMask = topMenuDefaultBrush;
                        bord05Sys.OpacityMask = topMenuSelectBrush;
                        break;
                    default:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord03Data.OpacityMask = topMenuDefaultBrush;
                        bord04Remote.OpacityMask = topMenuDefaultBrush;
                        bord05Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                }
                // The field is stored after the brushes are applied, so the getter returns the
                // last value set, including unknown ones.
                this._topMenuSelectID = value;
            }
        }

        /// <summary>
        /// Each menu click replaces these with new instances, so anything a page holds is lost when
        /// the user switches away and back.
        /// </summary>
        public S01BaseSet s01BaseSet = new S01BaseSet();
        public S03DataMonit s03DataMonit = new S03DataMonit();
        public S04RemoteTrans s04RemoteTrans = new S04RemoteTrans();
        public S05DevSysSet s05DevSysSet = new S05DevSysSet();
        /// <summary>
        /// Stays null until the first CreatNotify call and is reused after that; the close paths
        /// check for null before hiding it.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon = null;

        /// <summary>
        /// When true, closing hides the window to the tray instead of closing it, and the Xnet
        /// restart is refused.
        /// </summary>
        public bool IsVirtrulTrans = false;
        /// <summary>
        /// Loop flag for WriteLocalStatue: set before the writer thread starts and cleared on
        /// close, which ends the loop within about half a second.
        /// </summary>
        private bool IsWriteStatue = false;

        public ConfigView()
        {
            InitializeComponent();

            // The hook needs a window handle, which exists only once SourceInitialized fires, so
            // it is attached there rather than here.
            this.SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            Winself = this;

            // Starts with the base setup page highlighted, matching the page placed in the frame
            // on the next line.
            this.TopMenuSelectID = 1;
            setMenuPageContent.Content = s01BaseSet;

            // Must run after InitializeComponent because it writes to the named menu items and
            // labels.
            LanguangeHint();
        }

        void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            // Every message sent to this window also passes through the shared WindowProc hook.
            System.Windows.Interop.HwndSource.FromHwnd(handle).AddHook(new System.Windows.Interop.HwndSourceHook(BoxV2_02.Business.WindowProcHelper.WindowProc));
        }

        public void CreatNotify()
        {
            // Only the first call builds the icon and its menu; later calls just show it again, so
            // menu items are never added twice.
            if (notifyIcon == null)
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.BalloonTipText = MLanguage.Switch("程序最小化托盘...", "Program minimizes tray...");
                notifyIcon.Text = "BoxManager";
                notifyIcon.Visible = true;
                notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("BoxV2_02;component/Resource/Ico/Box管理工具.ico", UriKind.Relative)).Stream); //设置图标
                notifyIcon.ShowBalloonTip(10);
                //定义一个MenuItem数组，并把此MenuItem添加到ContextMenu中去
                System.Windows.Forms.MenuItem exitVirtualCom = new System.Windows.Forms.MenuItem();
                exitVirtualCom.Text = MLanguage.Switch("退出虚拟串口", "Exit VirSerial");
                // Only this item tries to end the virtual port; the other two items just show the
                // window again and hide the icon.
                exitVirtualCom.Click += new EventHandler(ExitVirtualCom_Click);

                System.Windows.Forms.MenuItem openUSBTrans = new System.Windows.Forms.MenuItem();
                openUSBTrans.Text = MLanguage.Switch("打开USB透传", "Open USB Window");
                openUSBTrans.Click += new EventHandler(OpenUSBTrans_Click);

                System.Windows.Forms.MenuItem exitVPN = new System.Windows.Forms.MenuItem();
                exitVPN.Text = MLanguage.Switch("打开VPN界面", "Open VPN Window");
                exitVPN.Click += new EventHandler(OpenVPNWindow_Click);

                notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                notifyIcon.ContextMenu.MenuItems.Add(exitVirtualCom);
                notifyIcon.ContextMenu.MenuItems.Add(openUSBTrans);
                notifyIcon.ContextMenu.MenuItems.Add(exitVPN);
            }
            else
            {
                notifyIcon.Visible = true;
            }
        }

        //！本地写入监视
        public void WriteLocalStatue()
        {
            // The timer starts when the thread starts, so the first write happens only after the
            // first 500 ms tick past five seconds, about 5.5 s in.
            DateTime _nowDateTime = DateTime.Now;
            // The same one-value buffer is sent on every write.
            ushort[] data = new ushort[1] { 1 }; //虚拟串口启
            while (IsWriteStatue)
            {
                // A 500 ms poll lets a cleared IsWriteStatue stop the loop quickly. Because the
                // check needs more than 5 s to have passed, writes land roughly every 5.5 s: at
                // 5.0 s the test fails, and at 5.5 s it passes.
                Thread.Sleep(500);
                if ((DateTime.Now - _nowDateTime).TotalSeconds > 5)   //5秒写入一次
                {
                    try
                    {
                        // Failures are ignored and the timer is still reset, so a lost link only
                        // skips one write instead of ending the thread.
                        Business.XNetComm.Init.MainCom.WriteRegs(XNetClient.XNetRegs.VirComState, 40, data);
                    }
                    catch { }

                    _nowDateTime = DateTime.Now;
                }
            }
        }

        public void InitTitleHintInfo()
        {
            // With hardware 3 and software parts 2, 1 and 40, the text reads type, "  ID:" and the
            // ID, then "( H3 / v2.1.40 )".
            tbxDevInfo.Text = Business.GlbObj.Init.DevTypeStr + "  ID:" + Business.GlbObj.Init.DeviceID + "( H" + Business.GlbObj.Init.HardVersion.ToString() + " / v" + Business.GlbObj.Init.SoftVersion1.ToString() + "." + Business.GlbObj.Init.SoftVersion2.ToString() + "." + Business.GlbObj.Init.SoftVersion3.ToString() + " )";
        }

        private void LanguangeHint()
        {
            // The Chinese text comes from the XAML. Only non-Chinese sessions overwrite headers
            // and labels here, and \r\n splits each button caption over two lines.
            if (!MLanguage.IsChinese)
            {
                menuReStartXnet.Header = "Refresh Xnet Service";
                menuExportSet.Header = "Export configuration";
                menuImportSet.Header = "Import configuration";

                lbtipBaseset.Content = "Device Internet access Settings";
                lbBasesetCn.Content = "Base\r\nSetUp";

                lbtipData.Content = "Device data monitoring";
                lbData.Content = "Data\r\nMonit";

                lbmenuRemote.Content = "Communication port transparent transmission function";
                lbRemote.Content = "Port\r\nTrans";

                lbmenuSys.Content = "System Settings";
                lbSysSet.Content = "System\r\nSetUp";
            }
        }

        #region 自定义标题栏事件
        //标题拖动动作
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is no longer pressed when it runs, so
                // that exception is ignored.
                this.DragMove();
            }
            catch { }
        }

        //双击最大化/还原
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click toggles between maximized and normal; single clicks are left to
            // the drag handler.
            if (e.ClickCount == 2)
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = System.Windows.WindowState.Normal;
                }
                else
                    this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        //窗口图标
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rec = sender as System.Windows.Shapes.Rectangle;
            // One handler serves all three title rectangles, which are told apart by x:Name; an
            // unknown name does nothing.
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":

                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;

                    }
                    else
                        this.WindowState = System.Windows.WindowState.Maximized;

                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region 界面点击动作
        //鼠标移入面板
        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
            // Reference comparison: a border holding the select brush keeps it, and every other
            // border shows the hover brush.
            if ((sender as Border).OpacityMask != topMenuSelectBrush)
            {
                (sender as Border).OpacityMask = topMenuTriggerBrush;
            }
        }

        //鼠标移出面板
        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = new SolidColorBrush();
            // On leave, unselected borders go back to the default brush; the selected one keeps
            // its highlight.
            if ((sender as Border).OpacityMask != topMenuSelectBrush)
            {
                (sender as Border).OpacityMask = topMenuDefaultBrush;
            }
        }

        //页面按键切换显示
        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs before the switch. If the passthrough page was showing, its settings are reset
            // through RefreshSetParam, even when the same border is clicked again.
            switch (TopMenuSelectID)
            {
                case 4: s04RemoteTrans.RefreshSetParam(); break;  //将数据切换为初始设置
            }

            var clickedBorder = sender as Border;
            // Every click, even on the current page, builds a new page instance and puts it into
            // the frame.
            switch (clickedBorder.Name)
            {
                case "bord01Baseset":
                    TopMenuSelectID = 1;
                    s01BaseSet = new S01BaseSet();
                    setMenuPageContent.Content = s01BaseSet;
                    break;
                case "bord03Data":
                    TopMenuSelectID = 3;
                    s03DataMonit = new S03DataMonit();
                    setMenuPageContent.Content = s03DataMonit;
                    break;
                case "bord04Remote":
                    TopMenuSelectID = 4;
                    s04RemoteTrans = new S04RemoteTrans();
                    setMenuPageContent.Content = s04RemoteTrans;
                    break;
                case "bord05Sys":
                    TopMenuSelectID = 5;
                    s05DevSysSet = new S05DevSysSet();
                    setMenuPageContent.Content = s05DevSysSet;
                    break;
                default:
                    break;
            }
        }
        #endregion

        //窗口启动动作
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitTitleHintInfo();

            // The status writer starts only on a local link with VersionInfo at least Hv3_SV140;
            // remote sessions never start it.
            if (Business.GlbObj.Init.IsRemote == false && Business.GlbObj.Init.VersionInfo >= Business.GlbObj.VersionType.Hv3_SV140)
            {
                this.IsWriteStatue = true;   //！开启本地监视写入状态

                Thread thread = new Thread(WriteLocalStatue);
                // As a background thread, it cannot keep the process running after the foreground
                // threads end.
                thread.IsBackground = true;
                thread.Start();
            }
        }

        //窗口关闭动作
        private void Window_ClosingEvent(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Window_Closing decides. A false result cancels the close, which covers both hiding
            // to the tray and the user declining the prompt.
            if (!Window_Closing())
            {
                e.Cancel = true;
            }
        }

        private bool Window_Closing()
        {
            // While passthrough is active there is no prompt: the window is hidden, the tray icon
            // is shown, and the close is cancelled.
            if (IsVirtrulTrans)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                try
                {
                    // notifyIcon is still null if CreatNotify was never called; the resulting
                    // exception is ignored and the window simply stays hidden.
                    notifyIcon.Visible = true;
                }
                catch { }
                return false;
            }

            //关闭窗口提示
            if (MsgHint.Show(MLanguage.Switch("关闭前请注意保存配置信息，\r\n确认退出？", "Please save the configuration information before closing, \r\n confirm exit?"), MLanguage.Switch("提示", "Hint"), System.Windows.MessageBoxButton.OKCancel) == false)
            {
                // Declining the prompt keeps the window open with nothing reset.
                return false;
            }

            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                System.Drawing.Icon trayIcon = notifyIcon.Icon;
                System.Windows.Forms.ContextMenu trayMenu = notifyIcon.ContextMenu;
                notifyIcon.Dispose();
                if (trayIcon != null) trayIcon.Dispose();
                if (trayMenu != null) trayMenu.Dispose();
                notifyIcon = null;
            }

            S03DataMonit.IsFirstLoad = true;   //使监视窗口关闭时释放连接资源

            if (ClosedWin != null)
            {
                ClosedWin(this);
            }
            // New empty documents replace the shared ones, so the next window does not start with
            // this session's configuration.
            Business.ConfigDoc.FreeMonitDoc.Init = new Business.ConfigDoc.FreeMonitDoc();
            Business.ConfigDoc.DevConfig.Configdoc.Init = new Business.ConfigDoc.DevConfig.Configdoc();
            Business.ConfigDoc.DevConfig.MqttDoc.Init = new Business.ConfigDoc.DevConfig.MqttDoc();

            this.IsWriteStatue = false;      //结束发送读取请求

            Winself = null;
            return true;
        }

        private void ExitVirtualCom_Click(object sender, EventArgs e)
        {
            // If the virtual port does not exit, the window stays hidden and the icon stays in the
            // tray.
            if (!S04RemoteTrans.Winself.VirtualComExit())
            {
                return;
            }

            // Clearing the flag means the next close goes through the normal prompt instead of
            // hiding again.
            IsVirtrulTrans = false;
            this.Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }

        private void OpenUSBTrans_Click(object sender, EventArgs e)
        {
            // Shows the window but leaves IsVirtrulTrans set, so closing it again hides it back to
            // the tray.
            this.Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }

        private void OpenVPNWindow_Click(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }

        private void ShowVPNInfo_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 菜单栏按键
        /// </summary>
        #region 菜单栏动作
        private void menuReStartXnet_Click(object sender, RoutedEventArgs e)
        {
            // The link cannot be rebuilt while passthrough is active.
            if (IsVirtrulTrans)
            {
                MsgHint.Show(MLanguage.Switch("请先退出透传服务再刷新Xnet服务", "Please exit the passthrough service before refreshing the Xnet service"));
                return;
            }

            try
            {
                try
                {
                    // A separate short-lived client asks for a server reset; if that fails, the
                    // error is ignored and the restart carries on.
                    XNetClient.XNet resetClient = new XNetClient.XNet();
                    resetClient.ReSetServer(false);
                }
                catch { }

                Thread.Sleep(100);

                try
                {
                    // Each step has its own catch, so a failed close does not stop a new client
                    // from being created.
                    Business.XNetComm.Init.MainCom.CloseXNet();
                }
                catch { }
                try
                {
                    // If construction fails, MainCom still holds the closed client, and the link
                    // calls below run on it; any exception they throw reaches the outer catch and
                    // is shown.
                    Business.XNetComm.Init.MainCom = new XNetClient.XNet();
                }
                catch { }

                // Remote sessions first build a remote link from the device ID, password and a
                // 20000 argument, then use port value 240; local sessions use 129.
                if (Business.GlbObj.Init.IsRemote)
                {
                    Business.XNetComm.Init.MainCom.ButldRemoteLink(Business.GlbObj.Init.DeviceID, Business.GlbObj.Init.DevPassWord, 20000);
                    Business.XNetComm.Init.MainCom.SetComPort(240);
                    Business.XNetComm.Init.MainCom.FindDevice(240, Business.GlbObj.Init.DeviceID);
                }
                else
                {
                    Business.XNetComm.Init.MainCom.SetComPort(129);
                    Business.XNetComm.Init.MainCom.FindDevice(129, Business.GlbObj.Init.DeviceID);
                }
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void menuExportSet_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The extension follows SoftVersion1: 1 gives .acfg, 1000 gives .bljacfg, and any
            // other value gives .macfg.
            if (Business.GlbObj.Init.SoftVersion1 == 1)
            {
                saveFileDialog.Filter = "工程文件|*.acfg";
            }
            else if (Business.GlbObj.Init.SoftVersion1 == 1000)
            {
                saveFileDialog.Filter = "工程文件|*.bljacfg";
            }
            else
            {
                saveFileDialog.Filter = "工程文件|*.macfg";
            }


            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Export errors are shown in a message box instead of being rethrown; success
                    // shows a confirmation.
                    Business.ConfigDoc.ImportExport.ExportConfig(saveFileDialog.FileName);
                    MsgHint.Show(MLanguage.Switch("导出用户工程文件成功", "Exported user project file successfully"));
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }

        private void menuImportSet_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            if (Business.GlbObj.Init.SoftVersion1 == 1)
            {
                openFileDialog.Filter = "工程文件|*.acfg";
            }
            else if (Business.GlbObj.Init.SoftVersion1 == 1000)
            {
                openFileDialog.Filter = "工程文件|*.bljacfg";
            }
            else
            {
                // The fallback filter also accepts .acfg, so those files can be picked when
                // SoftVersion1 is 2.
                openFileDialog.Filter = "工程文件|*.macfg;*.acfg";
            }

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // A .acfg file with SoftVersion1 of 2 goes through the Configdoc import; every
                    // other file goes through ImportConfig. For example, SoftVersion1 of 3 with an
                    // .acfg file uses ImportConfig. EndsWith is case-sensitive here, so a name
                    // ending in .ACFG also takes the ImportConfig path.
                    if (openFileDialog.FileName.EndsWith(".acfg") && Business.GlbObj.Init.SoftVersion1 == 2)
                    {
                        Business.ConfigDoc.DevConfig.Configdoc.Init.ImportFileToAboxUpDate(openFileDialog.FileName);
                    }
                    else
                    {
                        Business.ConfigDoc.ImportExport.ImportConfig(openFileDialog.FileName);
                    }

                    MsgHint.Show(MLanguage.Switch("打开配置文件成功，\r\n若需要保存配置文件信息到Abox ，需要重启ABox生效", "Open configuration file successfully, \r\n if you want to save configuration file information to Abox, you need to restart Abox to take effect"));

                    //刷新当前页面显示
                    TopMenuSelectID = 1;
                    // After an import the base page is always shown, built new, whichever page was
                    // open before.
                    s01BaseSet = new S01BaseSet();
                    setMenuPageContent.Content = s01BaseSet;
                }
                catch (Exception ex)
                {
                    // Any exception from either import is reported as a damaged file, with its
                    // message appended.
                    MsgHint.Show(MLanguage.Switch("配置文件损坏：\r\n", "Configuration file damaged: \r\n") + ex.Message);
                }
            }
        }

        /// <summary>
        /// Switches to the system page and disables the other three borders. No code in this class
        /// enables them again, so they stay disabled for the life of this window.
        /// </summary>
        public void DisableOtherSet()
        {
            TopMenuSelectID = 5;
            s05DevSysSet = new S05DevSysSet();
            setMenuPageContent.Content = s05DevSysSet;

            bord01Baseset.IsEnabled = false;
            bord03Data.IsEnabled = false;
            bord04Remote.IsEnabled = false;
        }
        #endregion
    }
}
