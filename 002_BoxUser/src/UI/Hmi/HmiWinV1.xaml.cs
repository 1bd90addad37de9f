/*
 * Drives a borderless device-configuration window. The constructor stores the device and selects
 * the data-monitoring page. The title bar, built-in window buttons and left menu borders then
 * route clicks into window-state changes or into TopMenuSelectID, whose setter swaps the page in
 * the frame and keeps the menu highlights in step. IsVirtrulTrans and notifyIcon are shared
 * between closing and the tray menu: while the flag is set, closing only hides the window to the
 * tray until ExitVirtualCom_Click clears it. A confirmed close shows the previous window again, or
 * a new StartWindow if there is none.
 */
using BasePublicLib;
using BasePublicLib.Data;
using BoxUser.Business;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using BoxUser.UI.Hmi.HmiV1;
using BoxUser.UI.User;
using System.ComponentModel;

namespace BoxUser.UI.Hmi
{
    /// <summary>
    /// HmiWinV1.xaml 的交互逻辑
    /// </summary>
    public partial class HmiWinV1 : Window
    {
        /// <summary>
        /// 本类
        /// </summary>
        public static HmiWinV1 Winself;
        /// <summary>
        /// 设备配置
        /// </summary>
        public HmiDevice HmiDevObj;

        /// <summary>
        /// Built on the first CreatNotify call and reused after that; it stays null until then.
        /// </summary>
        public NotifyIcon notifyIcon = null;
        /// <summary>
        /// 是否虚传参数
        /// </summary>
        public bool IsVirtrulTrans = false;
        /// <summary>
        /// The device object is kept as given, and Window_Loaded reads its type, ID and versions
        /// from it.
        /// </summary>
        public HmiWinV1(HmiDevice hmidev)
        {
            InitializeComponent();
            // The window handle does not exist until SourceInitialized fires, so the message hook
            // cannot be attached here in the constructor.
            this.SourceInitialized += new System.EventHandler(MainWindow_SourceInitialized);

            // Winself stays set until a confirmed close clears it.
            Winself = this;
            HmiDevObj = hmidev;
            LanguangeHint();
            // Must come after InitializeComponent, because the setter reads the named menu borders
            // and the frame; value 2 loads a VncPage as the first page.
            TopMenuSelectID = 2;
        }

        //窗体最大化时不超出屏幕
        private void MainWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            IntPtr handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            // Every window message now also passes through WindowProcHelper.WindowProc.
            System.Windows.Interop.HwndSource.FromHwnd(handle).AddHook(new System.Windows.Interop.HwndSourceHook(WindowProcHelper.WindowProc));
        }


        private void LanguangeHint()
        {
            // The XAML holds the Chinese texts, so only the non-Chinese case has to overwrite the
            // menu header, tooltips and labels.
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
                // For example, type "T", ID 12 and versions 1.0/2.3 give "T  ID:12( 1.0/2.3 )".
                lbDevInfo.Text = HmiDevObj.DevType + "  ID:" + HmiDevObj.DeviceID + "( " + HmiDevObj.HardVersion + "/" + HmiDevObj.SoftVersion + " )";
            }
            catch (Exception ex)
            {
                // Any failure, such as a null device object, is reported in a hint instead of
                // stopping the window from loading.
                MsgHint.Show(MLanguage.Switch("Hmi配置界面窗口初始化失败：\r\n", "Hmi configuration interface window initialization failed:\r\n") + ex.Message);
            }
        }

        #region 窗口动作
        #region 窗体移动
        /// <summary>
        /// 窗体移动动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so the empty catch stops
                // that from escaping the handler.
                this.DragMove();//窗体移动
            }
            catch
            {

            }
        }

        /// <summary>
        /// 窗体全屏动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The same title-bar press also starts DragMove in the other handler; a second
                // click within the double-click time toggles between maximized and normal.
                if (e.ClickCount == 2)//双击
                {
                    if (this.WindowState == WindowState.Maximized)//最大化 还原窗体
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else//窗体化
                        this.WindowState = WindowState.Maximized;
                }
            }
            catch (Exception)
            {
            }
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Shapes.Rectangle rec = sender as System.Windows.Shapes.Rectangle;
                // The branch is chosen from the rectangle's x:Name, so renaming a rectangle in the
                // XAML silently disables its button.
                switch (rec.Name)
                {
                    case "recMinWin":   //最小化
                        WindowState = WindowState.Minimized;
                        break;
                    case "recMaxWin":   //最大化
                        if (WindowState == WindowState.Maximized)
                        {
                            this.WindowState = WindowState.Normal;
                        }
                        else
                            this.WindowState = WindowState.Maximized;
                        break;
                    case "recCloseWin": //关闭窗口
                        this.Close();
                        break;
                }
            }
            catch
            {

            }
        }
        #endregion

        //顶部菜单的动作
        private void BorderBack_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
                // This is a reference comparison. It holds only because the selected border is
                // always given the same static topMenuSelectBrush instance, so hovering never
                // hides the selection colour.
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuTriggerBrush;
                }
            }
            catch
            {
            }
        }
        private void BorderBack_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush();
                // The selected border keeps its highlight after the mouse leaves. Every other
                // border returns to the default colour.
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuDefaultBrush;
                }
            }
            catch
            {
            }
        }
        private void BorderBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                // Like the window buttons, the choice depends on the border's x:Name matching
                // these strings; the setter then updates the highlights and the page.
                switch (border.Name)
                {
                    case "bord01Baseset": TopMenuSelectID = 1; break;//基础配置
                    case "bord02Vnc": TopMenuSelectID = 2; break;//Vnc数据监控
                    case "bord03Remote": TopMenuSelectID = 3; break;//网络转串口功能
                    case "bord04Sys": TopMenuSelectID = 4; break;//系统操作
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion

        #region 托盘消息
        /// <summary>
        /// 退出虚拟串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExitVirtualCom_Click(object sender, EventArgs e)
        {
            // When the virtual serial exit reports failure, the window stays hidden and the flag
            // stays set, so a later close still hides to the tray.
            if (!HmiV1.HmiVirSerial.WinSelf.VirtualComExit())
            {
                return;
            }
            IsVirtrulTrans = false;
            this.Visibility = Visibility.Visible;
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// 窗口显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenVPNWindow_Click(object sender, EventArgs e)
        {
            // Only brings the window back; IsVirtrulTrans is unchanged, so closing again still
            // hides to the tray.
            this.Visibility = Visibility.Visible;
            notifyIcon.Visible = false;
        }
        #endregion


        #region 菜单功能
        private void menuReStartXnet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The remote flag selects the transport: the MQTT host from the loaded parameters,
                // or a direct TCP connection to this device's ConnectIp.
                if (GlbObj.Init.IsRemote)
                    HmiCommV1.Init.ConnectMqttHost(ParamLoad.Init.MqttHost);
                else
                    HmiCommV1.Init.ConnectDevByTcp(HmiDevObj.ConnectIp);

                MsgHint.Show(MLanguage.Switch("通信服务刷新成功！", "Communication service refreshed successfully!"), 500);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The helper returns false for hiding to the tray and for a cancelled confirmation;
            // both cancel the close.
            if (!this.Window_Closing())
            {
                e.Cancel = true;
            }
        }

        #region 配置成员属性
        /// <summary>
        /// 当前TopMenu 界面选择序号
        /// </summary>
        public short TopMenuSelectID
        {
            get { return _topMenuSelectID; }
            set
            {
                // Each selection of 2 or 3 builds a new page instance, so state on the previously
                // shown page is discarded.
                switch (value)
                {
                    case 1:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        break;
                    case 2:
                        bord02Vnc.OpacityMask = topMenuSelectBrush;
                        bord03Remote.OpacityMask = topMenuDefaultBrush;
                        setMenuPageContent.Content = new VncPage();
                        break;
                    case 3:
                        bord02Vnc.OpacityMask = topMenuDefaultBrush;
                        bord03Remote.OpacityMask = topMenuSelectBrush;
                        setMenuPageContent.Content = new HmiV1.RemoteTrans();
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
                // Stored after the visuals change, so the getter reports the last requested value,
                // including values outside 1 to 4.
                _topMenuSelectID = value;
            }
        }
        private short _topMenuSelectID;
        //顶部菜单栏的默认颜色
        private static System.Windows.Media.Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        //顶部菜单栏的选中颜色
        private static System.Windows.Media.Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        /// <summary>
        /// Hover colour, applied only to borders that are not currently selected.
        /// </summary>
        private static System.Windows.Media.Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));
        #endregion  
        /// <summary>
        /// 创建最小化托盘
        /// </summary>
        public void CreatNotify()
        {
            // Handlers are attached only when the icon is built, so repeated calls never stack
            // duplicate click handlers.
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                notifyIcon.BalloonTipText = MLanguage.Switch("程序最小化托盘...", "Program minimizes tray...");
                notifyIcon.Text = "BoxManager";
                notifyIcon.Visible = true;
                notifyIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/BoxUser;component/Resource/Ico/Box管理工具.ico", UriKind.RelativeOrAbsolute)).Stream);
                // Both menu items are built after the icon is already visible and are attached to
                // a single context menu.
                notifyIcon.ShowBalloonTip(10);
                var itemExitVoirCom = new System.Windows.Forms.MenuItem()
                {
                    Text = MLanguage.Switch("退出虚拟串口", "Exit VirSerial")
                };
                itemExitVoirCom.Click += ExitVirtualCom_Click;

                var itemExitVPN = new System.Windows.Forms.MenuItem()
                {
                    Text = MLanguage.Switch("打开VPN界面", "Open VPN Window"),
                };
                itemExitVPN.Click += OpenVPNWindow_Click;

                notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();

                notifyIcon.ContextMenu.MenuItems.Add(itemExitVoirCom);

                notifyIcon.ContextMenu.MenuItems.Add(itemExitVPN);
            }
            else
            {
                notifyIcon.Visible = true;
            }
        }
        /// <summary>
        /// 窗口关闭函数
        /// </summary>
        /// <returns></returns>
        private bool Window_Closing()
        {
            // While virtual serial use is active, a close request only hides the window and shows
            // the tray icon; the return value cancels the close.
            if (IsVirtrulTrans)
            {
                this.Visibility = Visibility.Collapsed;
                try
                {
                    notifyIcon.Visible = true;
                }
                catch
                {

                }
                return false;
            }

            // Declining the save reminder keeps the window open with nothing cleaned up.
            if (!MsgHint.Show(MLanguage.Switch("关闭前请注意保存配置信息，\r\n确认退出？", "Please save the configuration information before closing, \r\n confirm exit?"), MLanguage.Switch("提示", "Hint"), MessageBoxButton.OKCancel))
            {
                return false;
            }

            //清理资源
            if (notifyIcon != null)
            {
                // Hides this window's tray icon so it does not stay in the tray after the window
                // closes.
                notifyIcon.Visible = false;//隐藏托盘
                if (notifyIcon.ContextMenu != null)
                {
                    notifyIcon.ContextMenu.Dispose();
                }
                System.Drawing.Icon trayIcon = notifyIcon.Icon;
                notifyIcon.Dispose();
                if (trayIcon != null) trayIcon.Dispose();
                notifyIcon = null;
            }

            // The previous user window is reused if it still exists; otherwise the app returns to
            // a new start window.
            if (BoxUser.UI.User.UserMainWin.WinSelf != null)
            {
                BoxUser.UI.User.UserMainWin.WinSelf.Show();
                try
                {
                    // Restores the previous window's own tray icon; the empty catch covers the
                    // case where that icon was never created.
                    User.UserMainWin.WinSelf.notifyIcon.Visible = true;
                }
                catch
                {

                }
            }
            else//初始界面
            {
                StartWindow win = new StartWindow();
                win.Show();
            }

            // Cleared last, once the next window has been shown, so nothing reaches this closing
            // window through Winself.
            HmiDevObj = null;
            Winself = null;
            return true;
        }


    }
}
