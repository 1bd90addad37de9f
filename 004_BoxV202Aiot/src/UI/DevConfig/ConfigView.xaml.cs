/*
 * Hosts the device configuration pages in a borderless window: each click on a top menu tile sets
 * TopMenuSelectID, which recolours the four tiles and puts a freshly built page into the content
 * frame. While the device is reached locally rather than remotely, a background thread started on
 * load writes a status register every five seconds until closing clears IsWriteStatue. When a
 * virtual serial session is active, closing only hides the window behind a tray icon, and the tray
 * menu brings it back or ends that session. On a confirmed close the shared AboxInfo and
 * FreeMonitDoc objects are replaced with new instances and the static Winself reference is
 * cleared.
 */
using BasePublicLib.Comm;
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using static BoxV2_02_Aiot.Business.DevComm;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N01NETWork;
using System;
using System.ComponentModel;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BoxV2_02_Aiot.UI.DevConfig
{
    /// <summary>
    /// ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigView : Window
    {
        #region  ---------------------- 属性 ------------------------
        /// <summary>
        /// Signature for ClosedWin, which receives the window that has just closed.
        /// </summary>
        public delegate void ClosedDelegate(Window winobj);

        /// <summary>
        /// Static handle to the open window, set in the constructor and cleared to null when the
        /// window closes, so other code can reach the current instance.
        /// </summary>
        public static ConfigView Winself;

        /// <summary>
        /// The three tile brushes are static single instances, so the hover handlers can tell the
        /// selected tile by comparing references against topMenuSelectBrush.
        /// </summary>
        private static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        private static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        private static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));

        /// <summary>
        /// Backing field for TopMenuSelectID; it holds whatever value was last assigned, including
        /// ones outside 1 to 4.
        /// </summary>
        private short _topMenuSelectID;

        /// <summary>
        /// Called once from Window_Closed with this window; it stays null unless the owner assigns
        /// it.
        /// </summary>
        public ClosedDelegate ClosedWin;

        /// <summary>
        /// Loop flag for WriteLocalStatue: Window_Loaded sets it before starting the thread, and
        /// both close paths clear it so the loop ends.
        /// </summary>
        bool IsWriteStatue = false;

        /// <summary>
        /// 本地状态写入
        /// </summary>
        public void WriteLocalStatue()
        {
            // Runs on the background thread from Window_Loaded: it wakes every 500 ms and, after
            // more than 5 seconds have passed, reconnects TCP if needed and writes the value 1 to
            // register 105, so a write happens about every 5.5 seconds. After clearing the flag
            // the loop exits within about half a second.
            DateTime dtNow = DateTime.Now;

            ushort[] wBuff = new ushort[] { 1 };
            while (IsWriteStatue)
            {
                Thread.Sleep(500);
                if ((DateTime.Now - dtNow).TotalSeconds > 5)
                {
                    try
                    {
                        // Any failure while reconnecting or writing is swallowed, and the timer
                        // restarts anyway, so the next try comes about 5 seconds later.
                        Init.TcpCheckAndReConnect();
                        Init.MtcpObj.WriteRegsUShort(XNetType.UDP, 105, wBuff);
                    }
                    catch { }
                    dtNow = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// datamonitview对象
        /// </summary>
        /// <returns></returns>
        object InitDataMonitPage()
        {
            // Returns a new data monitoring page on every call, so switching to tab 2 never reuses
            // an earlier page.
            return new S02DataMonit();
        }

        /// <summary>
        /// 當前頂部菜單選擇ID
        /// 1: 基礎配置
        /// 2：數據監視更新
        /// 3：遠程及透傳
        /// 4：系統配置
        /// </summary>
        public short TopMenuSelectID
        {
            get
            {
                return _topMenuSelectID;
            }
            set
            {
                // Each valid ID highlights its own tile, resets the other three and replaces the
                // frame content with a new page, so choosing a tab again, even the current one,
                // drops the old page's state. For example, setting 3 highlights bord03Remote and
                // shows a new S03RemoteTrans.
                switch (value)
                {
                    case 1:
                        bord01Baseset.OpacityMask = topMenuSelectBrush;
                        bord02Data.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        bord04Sys.OpacityMask = topMenuDefaultBrush;

                        setMenuPageContent.Content = new S01NetWork();
                        break;
                    case 2:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord02Data.OpacityMask = topMenuSelectBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        bord04Sys.OpacityMask = topMenuDefaultBrush;

                        setMenuPageContent.Content = InitDataMonitPage();
                        break;
                    case 3:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord02Data.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuSelectBrush;
                        bord04Sys.OpacityMask = topMenuDefaultBrush;

                        setMenuPageContent.Content = new S03RemoteTrans();
                        break;
                    case 4:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord02Data.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        bord04Sys.OpacityMask = topMenuSelectBrush;

                        setMenuPageContent.Content = new S04DevSystem();
                        break;
                    // Any other value clears every highlight but leaves the current page in the
                    // frame, while the value is still stored below.
                    default:
                        bord01Baseset.OpacityMask = topMenuDefaultBrush;
                        bord02Data.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        bord04Sys.OpacityMask = topMenuDefaultBrush;
                        break;
                }
                _topMenuSelectID = value;
            }
        }
        /// <summary>
        /// 创建任务栏图标
        /// </summary>
        public void CreatNotify()
        {
            // Builds the tray icon and its three menu items only on the first call; later calls
            // just show the existing icon again.
            if(notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                notifyIcon.BalloonTipText = MLanguage.Switch("程序最小化托盘...", "Program minimizes tray...");  //气泡的提示信息
                notifyIcon.Text = "BoxManager";
                notifyIcon.Visible = true;
                // Reads the icon from an embedded application resource through a pack URI stream,
                // not from a file on disk.
                notifyIcon.Icon = new System.Drawing.Icon( System.Windows.Application.GetResourceStream(new Uri("BoxV2_02_Aiot;component/Resource/Ico/Box管理工具.ico", UriKind.Relative)).Stream);
                notifyIcon.ShowBalloonTip(10);

                System.Windows.Forms.MenuItem miExitVirCom = new System.Windows.Forms.MenuItem();
                miExitVirCom.Text = MLanguage.Switch("退出虚拟串口", "Exit VirSerial");
                miExitVirCom.Click += ExitVirtualCom_Click;

                System.Windows.Forms.MenuItem miUsbTrans = new System.Windows.Forms.MenuItem();
                miUsbTrans.Text = MLanguage.Switch("打开USB透传", "Open USB Window");
                miUsbTrans.Click += OpenUSBTrans_Click;

                System.Windows.Forms.MenuItem miVpn = new System.Windows.Forms.MenuItem();
                miVpn.Text = MLanguage.Switch("打开VPN界面", "Open VPN Window");
                // This item only shows the window again and hides the tray icon, the same as the USB
                // item.
                miVpn.Click += OpenVPNWindow_Click;

                notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                notifyIcon.ContextMenu.MenuItems.Add(miExitVirCom);
                notifyIcon.ContextMenu.MenuItems.Add(miUsbTrans);
                notifyIcon.ContextMenu.MenuItems.Add(miVpn);
            }
            else
            {
                notifyIcon.Visible = true;
            }
        }
        /// <summary>
        /// Stays null until CreatNotify runs, so every later use either checks for null or sits
        /// inside a try block.
        /// </summary>
        public NotifyIcon notifyIcon = null;
        /// <summary>
        /// When true, closing hides the window to the tray instead of asking to exit;
        /// ExitVirtualCom_Click resets it.
        /// </summary>
        public bool IsVirtrulTrans = false;
        #endregion

        public ConfigView()
        {
            InitializeComponent();
            
            // The native window handle only exists after SourceInitialized, so the message hook is
            // attached in that event and not here.
            SourceInitialized += MainWindow_SourceInitialized;
            Winself = this;
            
            // The language labels are set before TopMenuSelectID = 1, which builds the first page
            // and highlights the first tile.
            LanguangeHint();
            
            TopMenuSelectID = 1;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = (new WindowInteropHelper(this)).Handle;
            // Sends every Win32 message for this window through WindowProcHelper.WindowProc as
            // well as the normal WPF handling.
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProcHelper.WindowProc));
        }

        /// <summary>
        /// 语言差异化显示
        /// </summary>
        private void LanguangeHint()
        {
            // Runs only for non-Chinese mode, replacing the Chinese text set in XAML; "\r\n"
            // breaks each large tile caption onto two lines.
            if (!MLanguage.IsChinese)
            {
                menuReStartXnet.Header = "Refresh Communication";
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

        #region  --------------- 页面事件 ---------------
        /// <summary>
        /// 窗口载入事件
        /// 填入窗口数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Gives a title such as "DevType  ID:123( version )", read from the shared
            // AboxInfo.Init at the time the window loads.
            lbDevInfo.Text = AboxInfo.Init.Basinfo.DevTypeStr + "  ID:" + AboxInfo.Init.Basinfo.DeviceID + "( "
                + AboxInfo.Init.Basinfo.VersionInfo + " )";
            // The status writer runs only for local TCP connections; as a background thread it
            // will not keep the process alive after the app exits.
            if (!GlbObj.Init.IsRemote)
            {
                IsWriteStatue = true;
                Thread thstatue = new Thread(WriteLocalStatue);
                thstatue.IsBackground = true;
                thstatue.Start();
            }
        }

        /// <summary>
        /// 标题栏拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, so the exception is ignored
                // and the drag simply does not happen.
                this.DragMove();
            }
            catch
            {
                return;
            }
        }



        /// <summary>
        /// 双击标题栏处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Both title handlers receive the same press; only a ClickCount of 2 toggles
                // between maximized and normal.
                if (e.ClickCount == 2)   //双击事件
                {
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                        this.WindowState = WindowState.Maximized;             //窗口最大化全屏
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Shapes.Rectangle rec = sender as System.Windows.Shapes.Rectangle;
                // Picks the action by the rectangle's x:Name, so renaming one in XAML makes it do
                // nothing without any error.
                switch (rec.Name)
                {
                    case "recMinWin":
                        this.WindowState = WindowState.Minimized;
                        break;
                    case "recMaxWin":
                        {
                            if (this.WindowState == WindowState.Maximized)
                                this.WindowState = WindowState.Normal;
                            else
                                this.WindowState = WindowState.Maximized;
                            break;
                        }
                    case "recCloseWin":
                        {
                            this.Close();     //关闭窗口
                        }
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false to keep the window open. With a virtual serial session it hides the window
        /// and shows the tray icon; if no icon exists yet, the null access is swallowed and the
        /// window just hides.
        /// </summary>
        private bool Window_Closing()
        {
            if (IsVirtrulTrans)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                try
                {
                    notifyIcon.Visible = true;
                }
                catch
                { }
                return false;
            }
            else
            {
                // Cancelling the save reminder stops the close before any shared state is reset.
                if (!MsgHint.Show(MLanguage.Switch("关闭前请注意保存配置信息，\r\n确认退出？", "Please save the configuration information before closing, \r\n confirm exit?"),
                    MLanguage.Switch("提示", "Hint"), MessageBoxButton.OKCancel))
                    return false;
                if (notifyIcon != null)
                {
                    notifyIcon.Visible = false;
                    if (notifyIcon.ContextMenu != null)
                    {
                        notifyIcon.ContextMenu.Dispose();
                    }
                    System.Drawing.Icon trayIcon = notifyIcon.Icon;
                    notifyIcon.Dispose();
                    if (trayIcon != null) trayIcon.Dispose();
                    notifyIcon = null;
                }

                // New AboxInfo and FreeMonitDoc instances replace the loaded device data, and
                // clearing IsWriteStatue stops the status thread.
                AboxInfo.Init = new AboxInfo();
                FreeMonitDoc.Init = new FreeMonitDoc();
                IsWriteStatue = false;
                Winself = null;
                return true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the close whenever the helper returns false, that is, when the window is
            // being hidden to the tray or the user cancelled.
            if (!Window_Closing())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs only after a close went through: it hides the tray icon, tells the ClosedWin
        /// subscriber, then repeats the state reset; any exception here is swallowed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (notifyIcon != null)
                {
                    notifyIcon.Visible = false;
                }
                if (ClosedWin != null)
                {
                    ClosedWin(this);
                }
                AboxInfo.Init = new AboxInfo();
                FreeMonitDoc.Init = new FreeMonitDoc();
                IsWriteStatue = false;
                Close();
                Winself = null;
            }
            catch
            {
                return;
            }
        }
        #endregion

        #region  --------------- 菜单控制及配置刷新 ---------------

        /// <summary>
        /// 顶部菜单鼠标进入事件
        /// 顶部按钮显示监听显示“开”
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderBack_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Border bd = sender as Border;
                // Every hover creates a new light grey brush; the tile keeps the selected colour
                // if it is already selected and otherwise takes the hover colour.
                bd.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
                if (bd.OpacityMask != topMenuSelectBrush) bd.OpacityMask = topMenuTriggerBrush;
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// 顶部菜单鼠标离开事件
        /// 顶部按钮显示监听显示“关”
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderBack_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                Border bd = sender as Border;
                // A default SolidColorBrush is transparent, so the hover background is cleared; a
                // selected tile keeps its selected colour.
                bd.Background = new SolidColorBrush();

                if (bd.OpacityMask != topMenuSelectBrush) bd.OpacityMask = topMenuDefaultBrush;
            }
            catch
            {
                return;
            }
        }


        /// <summary>
        /// 顶部菜单鼠标点击事件
        /// 刷新菜单页面及对应按钮透明处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border bd = sender as Border;
                // Maps the tile's x:Name to a menu ID; an unknown name does nothing, and errors
                // from building a page are shown in a message box.
                switch (bd.Name)
                {
                    case "bord01Baseset":
                        TopMenuSelectID = 1;
                        break;
                    case "bord02Data":
                        TopMenuSelectID = 2;
                        break;
                    case "bord03Remote":
                        TopMenuSelectID = 3;
                        break;
                    case "bord04Sys":
                        TopMenuSelectID = 4;
                        break;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region -------------  窗口右键菜单 ----------------

        #region  --------------  通讯刷新 --------------
        private void ExitVirtualCom_Click(object sender, EventArgs e)
        {
            // If the virtual serial page cannot exit its session, nothing changes and the window
            // stays hidden in the tray.
            if (!S03RemoteTrans.Winself.VirSerialPage.VirtualComExit())
            {
                return;
            }
            else
            {
                // Clearing the flag means the next close asks for confirmation instead of hiding
                // to the tray.
                IsVirtrulTrans = false;
                this.Visibility = System.Windows.Visibility.Visible;
                notifyIcon.Visible = false;
            }
        }
        private void OpenUSBTrans_Click(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }
        private void OpenVPNWindow_Click(object sender, EventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }
        private void menuReStartXnet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Chooses the MQTT reconnect for remote sessions and the TCP reconnect otherwise;
                // an exception from either is shown instead of the success message.
                if (GlbObj.Init.IsRemote) Init.MqttCheckAndReConnect();
                else Init.TcpCheckAndReConnect();
                MsgHint.Show(MLanguage.Switch("通信服务刷新成功！", "Communication service refreshed successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region --------------- 配置文件的导入导出 ---------------
        /// <summary>
        /// 右键菜单项，导出配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuExportSet_Click(object sender, RoutedEventArgs e)
        {
            // When the edge computing configuration has not been loaded, the export continues only
            // if the user answers Yes to the prompt.
            if(!AboxInfo.Init.EdgeInfo.IsLoad)
            {
                if (!MsgHint.Show("当前未加载边缘计算配置信息，是否忽略继续?", "提示", MessageBoxButton.YesNo)) return;
            }
            // Export writes only the .dcfg format, while import also accepts the two other
            // extensions listed below.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog { Filter = "工程文件|*.dcfg" };
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    ImportExportConfig.ExportConfig(saveFileDialog.FileName);
                    MsgHint.Show(MLanguage.Switch("导出用户工程文件成功", "Exported user project file successfully"));
                }
                catch (Exception ex)
                {
                    MsgHint.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 右键菜单项，导入配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuImportSet_Click(object sender, RoutedEventArgs e)
        {
            // Any failure while parsing the chosen file is reported as a damaged configuration,
            // and the current pages stay as they were.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog { Filter = "工程文件|*.dcfg;*.ajcfg;*.macfg" };
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    ImportExportConfig.ImportConfig(openFileDialog.FileName);
                    MsgHint.Show(MLanguage.Switch("打开配置文件成功，\r\n若需要保存配置文件信息到Abox ，需要重启ABox生效", "Open configuration file successfully, \r\n if you want to save configuration file information to Abox, you need to restart Abox to take effect"));
                    // After a good import the view switches to the first tab and the network page
                    // is built again, so it is created after the new configuration has loaded.
                    TopMenuSelectID = 1;
                    this.setMenuPageContent.Content = new S01NetWork();
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("配置文件解析失败：\r\n", "Configuration file damaged: \r\n") + ex.Message);
                }
            }
        }
        #endregion


        #endregion
    }
}
