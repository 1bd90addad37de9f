/*
 * Hosts the device configuration shell: a custom title bar, a four-entry side menu, and a frame
 * whose page is rebuilt every time the TopMenuSelectID setter runs. When the link is local,
 * Window_Loaded starts a background thread that reconnects TCP every few seconds and writes a
 * register. Window_Closed stops that thread by clearing IsWriteStatue. Every close goes through
 * the parameterless Window_Closing. While IsVirtrulTrans is set, that method hides the window to
 * the tray icon built by CreatNotify; otherwise it asks the user to confirm. After the close, the
 * shared AboxInfo21 and FreeMonitDoc instances are replaced and the static Winself reference is
 * cleared.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.DevComm21;
using BoxV2_02.UI.DevConfig.DevSet21;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using WWinForm = System.Windows.Forms;

namespace BoxV2_02.UI.DevConfig
{
    /// <summary>
    /// ConfigView21.xaml 的交互逻辑
    /// </summary>
    public partial class ConfigView21 : Window, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Static handle to the live window, so other code can reach it. The constructor sets it,
        /// and Window_Closed sets it back to null, so outside code must allow for null once the
        /// window has closed.
        /// </summary>
        public static ConfigView21 Winself;

        /// <summary>
        /// Controls the keep-alive loop in WriteLocalStatue. Window_Loaded sets it to true, and
        /// Window_Closed sets it to false, which lets the background thread leave its loop.
        /// </summary>
        bool IsWriteStatue = false;

        public delegate void ClosedDelegate(Window winobj);

        private short _topMenuSelectID;
        /// <summary>
        /// Selects one of the four side menu entries (1 to 4). The setter highlights the chosen
        /// border, resets the other three and puts a new page object into the frame.
        /// </summary>
        public short TopMenuSelectID
        {
            get { return _topMenuSelectID; }
            set
            {
                // Every assignment builds a fresh page, even if the same ID is chosen again, so
                // anything the page held but had not saved is lost.
                switch (value)
                {
                    case 1:
                        bord01Baseset.OpacityMask = topMenuSelectBrush;
                        bord02Data.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        bord04Sys.OpacityMask = topMenuDefaultBrush;
                        // Each page is created here, so it is built and gets its data when the
                        // user picks it, not when the window opens.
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
                    // Any other value only clears all four highlights and leaves the frame content
                    // as it was, but the value is still stored below.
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
        /// Optional callback, run once from Window_Closed with this window as argument, before the
        /// shared device objects are reset.
        /// </summary>
        public ClosedDelegate ClosedWin;
        /// <summary>
        /// InitializeComponent must run first, because LanguangeHint and the TopMenuSelectID setter
        /// both use named controls created from the XAML. Setting the ID to 1 opens the network
        /// page by default.
        /// </summary>
        public ConfigView21()
        {
            InitializeComponent();
            // The window handle does not exist yet in the constructor, so the message hook is
            // added in the SourceInitialized handler.
            SourceInitialized += MainWindow_SourceInitialized;

            Winself = this;

            LanguangeHint();
            TopMenuSelectID = 1;
        }

        /// <summary>
        /// Runs on a background thread. It checks the flag every 500 ms and acts only when more
        /// than 5 seconds have passed. With checks at 0.5, 1.0, … seconds, the first write happens
        /// at about 5.5 s and later writes come roughly every 5.5 s.
        /// </summary>
        public void WriteLocalStatue()
        {
            DateTime timeR = DateTime.Now;
            ushort[] values = new ushort[] { 1 };
            while (IsWriteStatue)
            {
                System.Threading.Thread.Sleep(500);
                // The timer is reset even when the reconnect or the write throws. Errors are
                // swallowed, so a failed attempt is simply tried again in the next period and the
                // thread keeps running.
                if ((DateTime.Now - timeR).TotalSeconds > 5)
                {
                    try
                    {
                        Init.TcpCheckAndReConnect();
                        // Writes the single value 1 to register 105 through the UDP channel type.
                        Init.MtcpObj.WriteRegsUShort(BasePublicLib.Comm.XNetType.UDP, 105, values);
                    }
                    catch { }
                    timeR = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Picks the data monitoring page by firmware version. Exactly MQTT2_2_0 and anything older
        /// than it get S02DataMonit, while MQTT2_3_0 and newer get S02DataMonit2022.
        /// </summary>
        private object InitDataMonitPage()
        {
            if (AboxInfo21.Init.VersionInfo == ABoxVersion.MQTT2_2_0)
            {
                return new S02DataMonit();
            }
            else if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_3_0)
            {
                return new S02DataMonit2022();
            }
            else
            {
                return new S02DataMonit();
            }
        }
        /// <summary>
        /// Created on the first call to CreatNotify. It stays null until then, and Window_Closed
        /// checks for that null.
        /// </summary>
        public WWinForm.NotifyIcon notifyIcon = null;
        /// <summary>
        /// When true, closing the window hides it to the tray instead of ending it.
        /// ExitVirtualCom_Click clears it only after the virtual COM exit succeeds.
        /// </summary>
        public bool IsVirtrulTrans = false;
        //动态创建
        public void CreatNotify()
        {

            // The first call builds the icon and its three-item context menu. Later calls only
            // show the existing icon again, so menu handlers are never added twice.
            if (notifyIcon == null)
            {
                notifyIcon = new WWinForm.NotifyIcon();

                notifyIcon.BalloonTipText = MLanguage.Switch("程序最小化托盘...", "Program minimizes tray...");
                //设置托盘的各个属性
                notifyIcon.Text = "BoxManager";
                notifyIcon.Visible = true;
                notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("BoxV2_02;component/Resource/Ico/Box管理工具.ico", UriKind.Relative)).Stream);
                notifyIcon.ShowBalloonTip(10);

                //菜单项退出
                WWinForm.MenuItem miExit = new WWinForm.MenuItem();
                miExit.Text = MLanguage.Switch("退出虚拟串口", "Exit VirSerial");
                miExit.Click += ExitVirtualCom_Click;
                //菜单项发送
                WWinForm.MenuItem miSend = new WWinForm.MenuItem();
                miSend.Text = MLanguage.Switch("打开USB透传", "Open USB Window");
                miSend.Click += OpenUSBTrans_Click;
                WWinForm.MenuItem miVPN = new WWinForm.MenuItem();
                miVPN.Text = MLanguage.Switch("打开VPN界面", "Open VPN Window");
                // Like the USB entry, this item only brings the window back and hides the tray
                // icon.
                miVPN.Click += OpenVPNWindow_Click;
                //关联托盘控件
                notifyIcon.ContextMenu = new WWinForm.ContextMenu();
                notifyIcon.ContextMenu.MenuItems.Add(miExit);
                notifyIcon.ContextMenu.MenuItems.Add(miSend);
                notifyIcon.ContextMenu.MenuItems.Add(miVPN);
            }
            else
            {
                notifyIcon.Visible = true;
            }
        }

        //系统关闭事件
        bool Window_Closing()
        {
            // Returning false makes the Closing handler cancel the close. Here the window is
            // hidden and the tray icon shown instead. The try covers a call made before any tray
            // icon has been created.
            if (IsVirtrulTrans)
            {
                Visibility = Visibility.Hidden;
                try
                {
                    notifyIcon.Visible = true;
                }
                catch { }
                return false;
            }
            //关闭窗体提示
            if (!MsgHint.Show(MLanguage.Switch("关闭前请注意保存配置信息，\r\n确认退出？", "Please save the configuration information before closing, \r\n confirm exit?"),
                MLanguage.Switch("提示", "Hint"), MessageBoxButton.OKCancel))
            {
                return false;
            }
            // True only after the user confirms the save reminder with OK.
            return true;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr ptr = new WindowInteropHelper(this).Handle;
            HwndSource hs = HwndSource.FromHwnd(ptr);
            // Routes every Win32 message of this window through WindowProcHelper.WindowProc.
            hs.AddHook(WindowProcHelper.WindowProc);
        }

        private void LanguangeHint()
        {
            // The XAML holds the Chinese captions, so only the English case needs to replace them.
            // The "\r\n" in each short caption keeps the two-line layout of the side menu.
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the title text, for example "<type>  ID:<id>( <version> )", from the device
            // info read into AboxInfo21.Init.
            lbDevInfo.Text = AboxInfo21.Init.Basinfo.DevTypeStr + "  ID:" + AboxInfo21.Init.Basinfo.DeviceID + "( "
                + AboxInfo21.Init.Basinfo.VersionInfo + " )";

            // The keep-alive thread runs only for a local connection. A background thread does not
            // keep the process alive after the windows are gone.
            if (!GlbObj.Init.IsRemote)
            {
                IsWriteStatue = true;
                Thread th = new Thread(WriteLocalStatue);
                th.IsBackground = true;
                th.Start();
            }
        }


        #region 自定义标题栏按钮事件

        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer down when it runs, so the
                // exception is ignored.
                this.DragMove();
            }
            catch { }
        }

        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A double click on the title bar switches between maximized and normal, like the
                // standard caption bar that WindowStyle None removes.
                if (e.ClickCount == 2)
                {
                    if (this.WindowState == System.Windows.WindowState.Maximized)//窗体最大化
                    { this.WindowState = System.Windows.WindowState.Normal; }
                    else
                        this.WindowState = System.Windows.WindowState.Maximized;
                }
            }
            catch (Exception) { }

        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Rectangle ctrtB = sender as Rectangle;
                // The three caption rectangles share this handler, so the action is chosen from
                // the sender's x:Name. Any other name does nothing.
                switch (ctrtB.Name)
                {
                    case "recMinWin":
                        WindowState = System.Windows.WindowState.Minimized;
                        break;
                    case "recMaxWin":
                        if (WindowState == System.Windows.WindowState.Maximized)//窗体最大化
                        { WindowState = System.Windows.WindowState.Normal; }
                        else
                            WindowState = System.Windows.WindowState.Maximized;
                        break;
                    case "recCloseWin":
                        Close();
                        break;
                }
            }
            catch { }
        }
        #endregion

        #region 页面窗体操作

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancels the close whenever the decision method returns false, either because the
            // window went to the tray or because the user pressed Cancel.
            if (!Window_Closing())
            {
                e.Cancel = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (notifyIcon != null)
                {
                    // Hides the tray icon so it does not stay in the notification area after the
                    // window is gone.
                    notifyIcon.Visible = false;
                    System.Drawing.Icon trayIcon = notifyIcon.Icon;
                    notifyIcon.Dispose();
                    if (trayIcon != null)
                    {
                        trayIcon.Dispose();
                    }
                    notifyIcon = null;
                }
                if (ClosedWin != null)
                {
                    ClosedWin.Invoke(this);
                }
                // Replaces the shared device info and monitoring document with empty instances, so
                // the next configuration window does not see this device's data.
                AboxInfo21.Init = new AboxInfo21();
                FreeMonitDoc.Init = new FreeMonitDoc();
                IsWriteStatue = false;
                Winself = null;
            }
            catch { }
        }
        //菜单响应划入划出事件
        static System.Windows.Media.Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        /// <summary>
        /// These brushes are static and shared. The hover handlers compare OpacityMask against
        /// topMenuSelectBrush by reference, which only works because the setter assigns these same
        /// instances.
        /// </summary>
        static System.Windows.Media.Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        static System.Windows.Media.Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));


        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as System.Windows.Controls.Border).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
                // A selected entry keeps its highlight while hovered. Only unselected entries
                // switch to the hover brush.
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuTriggerBrush;
                }
            }
            catch { }
        }

        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as System.Windows.Controls.Border).Background = new SolidColorBrush();
                // Leaving an unselected entry puts back the default brush. A selected entry keeps
                // topMenuSelectBrush.
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuDefaultBrush;
                }
            }
            catch { }
        }

        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border ctrtB = sender as Border;
                // The four borders share this handler through the style's EventSetter, and each
                // x:Name maps to a menu ID. An exception thrown while building a page is shown to
                // the user.
                switch (ctrtB.Name)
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
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
        #endregion

        //菜单界面响应
        #region 菜单界面响应

        private void ExitVirtualCom_Click(object sender, EventArgs e)
        {
            // The window comes back from the tray only if the virtual COM page reports a
            // successful exit. Otherwise it stays hidden and IsVirtrulTrans stays true.
            if (S03RemoteTrans.Winself.VirSerialPage.VirtualComExit())
            {
                IsVirtrulTrans = false;
                Visibility = Visibility.Visible;
                notifyIcon.Visible = false;
            }
        }
        private void OpenUSBTrans_Click(object sender, EventArgs e)
        {
            Visibility = Visibility.Visible;
            notifyIcon.Visible = false;
        }
        private void OpenVPNWindow_Click(object sender, EventArgs e)
        {
            Visibility = Visibility.Visible;
            notifyIcon.Visible = false;
        }

        #endregion

        #region 顶部功能菜单


        private void menuReStartXnet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reconnects through MQTT for a remote session and through TCP for a local one,
                // which matches the keep-alive thread that runs only in the local case.
                if (GlbObj.Init.IsRemote)
                    Init.MqttCheckAndReConnect();
                else
                    Init.TcpCheckAndReConnect();

                MsgHint.Show(MLanguage.Switch("通信服务刷新成功！", "Communication service refreshed successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private void menuExportSet_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Export always uses the .ajcfg extension. Import also accepts .macfg and .acfg files.
            saveFileDialog.Filter = "工程文件|*.ajcfg";
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    ImportExport21.ExportConfig(saveFileDialog.FileName);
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
            OpenFileDialog setfile = new OpenFileDialog();
            setfile.Filter = "工程文件|*.ajcfg;*.macfg;*.acfg";
            if (setfile.ShowDialog() == true)
            {
                try
                {
                    // Any exception from the import is shown as a damaged configuration file
                    // followed by its message. In that case the current page and menu selection
                    // stay unchanged.
                    ImportExport21.ImportConfig(setfile.FileName);
                    MsgHint.Show(MLanguage.Switch("打开配置文件成功，\r\n若需要保存配置文件信息到Abox ，需要重启ABox生效", "Open configuration file successfully, \r\n if you want to save configuration file information to Abox, you need to restart Abox to take effect"));
                    //设置默认界面为联网设置
                    this.TopMenuSelectID = 1;
                    setMenuPageContent.Content = new S01NetWork();
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("配置文件损坏：\r\n", "Configuration file damaged: \r\n") + ex.Message);
                }
            }
        }
        #endregion
    }


}
