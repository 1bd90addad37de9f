/*
 * Main management window for one HMI device, with a custom title bar, a side menu and a frame that
 * shows the selected function page. The static Winself lets other code reach the open instance,
 * and it is cleared when the window closes. The side-menu borders use OpacityMask to record state:
 * the hover handlers and the TopMenuSelectID setter compare it against the shared brushes to tell
 * the selected item apart. While serial pass-through is active, IsVirtrulTrans turns closing into
 * hiding to a tray icon, and the tray menu brings the window back.
 */
using BoxV2_02.Business;
using BoxV2_02.UI.Hmi.HmiV1;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
namespace BoxV2_02.UI.Hmi
{
    /// <summary>
    /// HmiWinV1.xaml 的交互逻辑
    /// </summary>
    public partial class HmiWinV1 : Window
    {
        public static HmiWinV1 Winself;
        /// <summary>
        /// Cleared on final close. Window_Loaded and the reconnect command read it, so neither
        /// should run after that.
        /// </summary>
        public Business.HmiDevice HmiDevObj;
        //顶部菜单
        private static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        private static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        private static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));
        public System.Windows.Forms.NotifyIcon notifyIcon = null;
        /// <summary>
        /// When true, the close box hides the window to the tray instead of exiting.
        /// </summary>
        public bool IsVirtrulTrans=false;
        private short _topMenuSelectID;
        public HmiWinV1(Business.HmiDevice hmidev)
        {
            InitializeComponent();
            // The native handle exists only after SourceInitialized, so the message hook is
            // attached there and not in the constructor.
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
           
            Winself = this;
            HmiDevObj = hmidev;
            LanguangeHint();
            // Selecting ID 2 here loads the data-monitoring page into the frame as the opening
            // view.
            TopMenuSelectID = 2;
        }
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr dpt;
            dpt = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(dpt).AddHook
                (
                new System.Windows.Interop.HwndSourceHook(WindowProcHelper.WindowProc)
                );
        }

        private void LanguangeHint()
        {
            // Only the English path changes text; the Chinese labels come from the XAML defaults.
            if (!MLanguage.IsChinese)
            {
                menuReStartXnet.Header = "Refresh Communication";
                lbtipData.Content = "Device data monitoring";
                lbData.Content = "Data\r\nMonit";
                lbmenuRemote.Content = "Communication port transparent transmission function";
                lbRemote.Content = "Port\r\nTrans";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds text such as "Box  ID:12( 1.0/2.0 )".
                lbDevInfo.Text = 
                    HmiDevObj.DevType + "  ID:" + 
                    HmiDevObj.DeviceID + "( " + 
                    HmiDevObj.HardVersion + "/" + 
                    HmiDevObj.SoftVersion + " )";
            }
            catch (Exception E1)
            {
                MsgHint.Show(MLanguage.Switch("Hmi配置界面窗口初始化失败：\r\n", "Hmi configuration interface window initialization failed: \r\n") + E1.Message);
            }
        }
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The title grid also starts DragMove on a left press, so only a double click is
                // used here, to toggle maximize.
                if (e.ClickCount == 2)
                {
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                        WindowState = WindowState.Maximized;
                }
            }
            catch (Exception) { }
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Rectangle rec = sender as Rectangle;
                switch (rec.Name)
                {
                    case "recMinWin":
                        WindowState = WindowState.Minimized;
                        break;
                    case "recMaxWin":
                        if (WindowState == WindowState.Maximized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        else
                            WindowState = WindowState.Maximized;
                        break;
                    case "recCloseWin":
                        // Closing goes through Window_Closing, which may hide the window to the
                        // tray or ask for confirmation instead of closing.
                        this.Window_Closing();
                        break;
                    default:
                        break;
                }

            }
            catch
            {
            }
        }

        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
                // A selected item keeps its select mask while hovered. Only unselected items
                // switch to the hover mask and, on leave, back to the default.
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuTriggerBrush;
                }
            }
            catch
            { }
        }
        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush();
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuDefaultBrush;
                }
            }
            catch
            { }
        }
        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                // Maps a border's name to a menu ID. Names that match no case leave the selection
                // unchanged.
                switch (border.Name)
                {
                    case "bord01Baseset":
                        TopMenuSelectID = 1;
                        break;
                    case "bord02Vnc":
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
            catch (Exception E1)
            {
                MsgHint.Show(E1.Message);
            }
        }

        private void ExitVirtualCom_Click(object sender, EventArgs e)
        {
            // If the pass-through window reports that it could not exit, the window stays hidden
            // and pass-through mode stays on.
            if (!HmiVirSerial.WinSelf.VirtualComExit()) return;
            IsVirtrulTrans = false;
            Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }
        private void OpenVPNWindow_Click(object sender, EventArgs e)
        {
            Visibility = System.Windows.Visibility.Visible;
            notifyIcon.Visible = false;
        }
        private void menuReStartXnet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In remote mode it reconnects through the MQTT host at the XNet server address.
                // Otherwise it opens a direct TCP connection to the device IP.
                if (GlbObj.Init.IsRemote)
                    HmiCommV1.Init.ConnectMqttHost(GlbObj.Init.GetXNetServerAddress());
                else
                    HmiCommV1.Init.ConnectDevByTcp(HmiDevObj.ConnectIp);
                MsgHint.Show(MLanguage.Switch("通信服务刷新成功！", "Communication service refreshed successfully!"), 500);
            }
            catch (Exception E1)
            {
                MsgHint.Show(E1.Message);
            }
        }
        public short TopMenuSelectID 
        {
            get => _topMenuSelectID;
            set 
            {
                // Every case sets both highlights, so at most one item shows the select mask. Only
                // IDs 2 and 3 replace the frame content, each time with a new page instance; IDs 1
                // and 4 leave the current page in place.
                switch (value)
                {
                    case 1:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 2:
                        bord02Vnc.OpacityMask = topMenuSelectBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        setMenuPageContent.Content = new HmiV1.VncPage();
                        break;
                    case 3:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuSelectBrush;
                        setMenuPageContent.Content = new RemoteTrans();
                        break;
                    case 4:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        break;
                    default:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        break;
                }
                _topMenuSelectID = value;

            }
        }
        public void CreatNotify()
        {
            // The icon and its menu are built only once. Later calls just show the existing icon
            // again.
            if (notifyIcon == null)
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.BalloonTipText = MLanguage.Switch("程序最小化托盘...","Program minimizes tray...");
                notifyIcon.Text = "BoxManager";
                notifyIcon.Visible = true;
                // The icon is loaded from an application resource stream.
                notifyIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("BoxV2_02;component/Resource/Ico/Box管理工具.ico", UriKind.Relative)).Stream);
                notifyIcon.ShowBalloonTip(10);
                //退出虚拟串口
                System.Windows.Forms.MenuItem menu1 = new System.Windows.Forms.MenuItem();
                menu1.Text = MLanguage.Switch("退出虚拟串口", "Exit VirSerial");
                menu1.Click += ExitVirtualCom_Click;
                System.Windows.Forms.MenuItem menu2 = new System.Windows.Forms.MenuItem();
                menu2.Text = MLanguage.Switch("打开VPN界面", "Open VPN Window");
                menu2.Click += OpenVPNWindow_Click;
                notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                notifyIcon.ContextMenu.MenuItems.Add(menu1);
                notifyIcon.ContextMenu.MenuItems.Add(menu2);
            }
            else
            {
                notifyIcon.Visible = true;
            }
        }
        private void Window_Closing()
        {
            // In pass-through mode the window is only hidden, so that the pass-through keeps
            // running. Any exception from the tray icon is swallowed, and the window is still
            // hidden.
            if (IsVirtrulTrans)
            {
                Visibility = System.Windows.Visibility.Hidden;
                try
                {
                    notifyIcon.Visible = true;
                }
                catch { }
            }
            else
            {
                // Returning here when the user cancels leaves the window open and unchanged.
                if (!MsgHint.Show(MLanguage.Switch("关闭前请注意保存配置信息，\r\n确认退出？", "Please save the configuration information before closing, \r\n confirm exit?"), MLanguage.Switch("提示", "Hint"), MessageBoxButton.OKCancel))
                {
                    return;
                }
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
                // The device reference and the static instance are cleared so that a later window
                // starts fresh.
                HmiDevObj = null;
                this.Close();
                Winself = null;
            }
        }
    }
}
