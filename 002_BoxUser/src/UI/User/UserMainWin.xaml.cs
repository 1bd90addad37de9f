/*
 * Runs the signed-in user's main window. It binds the default, search, favourites and OPC trees to
 * the shared UserDoc lists, swaps pages in the right-hand frame, and tells the device refresh
 * thread whether the window can be seen. TopMenuSelectID alone decides which tab is lit and which
 * tree is shown, and tree clicks set it to 88 so no tab stays lit. A drag in the default tree is
 * captured on press, armed on move, marked by the thin strips above and below each row, and
 * applied on mouse-up. Closing only hides to the tray; exit and user switch compare the cloud
 * file's MD5 before uploading, and all of this depends on Window_Loaded having bound the trees and
 * created the tray icon.
 */
using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;
using BoxUser.UI.User.DevInfo;
using OnlineCheckClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxUser.UI.User
{
    public partial class UserMainWin : Window
    {
        /// <summary>
        /// Set to a new page each time the OPC tab is chosen, so it always points at the most
        /// recently created OPC page.
        /// </summary>
        public S03OpcService s03OpcService;
        /// <summary>
        /// Static handle to the live main window. The constructor sets it and a user switch sets it
        /// back to null, so any reader must allow for null after a switch.
        /// </summary>
        public static UserMainWin WinSelf;
        /// <summary>
        /// 语言服务
        /// </summary>
        private void LanguangeHint()
        {
            // Called only from the constructor, so the texts follow the language active at that
            // moment. The Chinese branch leaves lbSerachHint with its XAML text, which is already
            // Chinese, so only the English branch overwrites it.
            if (MLanguage.IsChinese)
            {
                recHomeIco.ToolTip = "返回主页";
                recDevList.ToolTip = "设备列表";
                recDevCollect.ToolTip = "收藏列表";
                recOpcIco.ToolTip = "OPC服务";
                recUserIco.ToolTip = "用户信息";
                lbxnetRefush.Content = "重启刷新服务";
                tbxOpcHint.Text = "     目前设备列表暂无可用的ABox用于OPC服务，请添加V2.2.0及以上版本的ABox用于OPC服务！";
            }
            else
            {
                recHomeIco.ToolTip = "Return to home page";
                recDevList.ToolTip = "Device List";
                recDevCollect.ToolTip = "Favorites list";
                recOpcIco.ToolTip = "OPC Service";
                recUserIco.ToolTip = "User Info";
                lbxnetRefush.Content = "Restart device refresh service";
                lbSerachHint.Content = "Please enter the device name or ID";
                tbxOpcHint.Text = "     ABox for OPC service is unavailable on the device list. Please add ABox V2.2.0 or later for OPC service!";
            }
        }

        public UserMainWin()
        {
            InitializeComponent();
            // The native window handle exists only from SourceInitialized on, so the message hook
            // cannot be attached here in the constructor.
            SourceInitialized += MainWindow_SourceInitialized;
            // Published before the language texts are set, so WinSelf is valid as soon as
            // construction ends.
            WinSelf = this;
            LanguangeHint();            //语言服务
        }

        /// <summary>
        /// 刷新物联网卡异常报警信息
        /// </summary>
        public void RefreshAlarmMsgHint()
        {
            try
            {
                // The banner is hidden first, so it stays hidden when no card is flagged or when
                // the refresh below throws.
                rbxAlarm.Visibility = Visibility.Hidden;
                // The card data is refreshed before UserDevCardInfo is read, so the banner
                // reflects the latest state rather than the state at login.
                IotCardRead.Init.RefreshCardInfo();
                List<string> dueCards = new List<string>();
                List<string> dueSoonCards = new List<string>();
                List<string> limitReachedCards = new List<string>();
                List<string> dataNearlyUsedCards = new List<string>();
                // Sorts card numbers by UseStata. Values below 2 are skipped, 2 goes to dueCards
                // (expired), 3 to limitReachedCards (limit reached), 4 to dueSoonCards (about to
                // expire) and 5 to dataNearlyUsedCards (data nearly used). Any value above 5 falls
                // through every branch and is not shown.
                foreach (var keyVa in IotCardRead.Init.UserDevCardInfo)
                {
                    var item = keyVa.Value;
                    if (item.UseStata < 2)
                    {
                        continue;
                    }
                    else if (item.UseStata == 2)
                    {
                        dueCards.Add(item.CardNumber);
                        continue;
                    }
                    else if (item.UseStata == 3)
                    {
                        limitReachedCards.Add(item.CardNumber);
                        continue;
                    }
                    else if (item.UseStata == 4)
                    {
                        dueSoonCards.Add(item.CardNumber);
                        continue;
                    }
                    else if (item.UseStata == 5)
                    {
                        dataNearlyUsedCards.Add(item.CardNumber);
                        continue;
                    }
                }
                // With nothing flagged the method returns early, and the banner keeps the hidden
                // state set at the start.
                if (dueCards.Count + dueSoonCards.Count + limitReachedCards.Count + dataNearlyUsedCards.Count == 0)
                {
                    return;
                }
                else
                {
                    // Builds one sentence per non-empty group after a common lead-in, always in
                    // the order expired, limit reached, about to expire, data nearly used.
                    StringBuilder msgAlarm = new StringBuilder(MLanguage.Switch("您当前账号下的", "Under your current account"));
                    if (dueCards.Count > 0)
                    {
                        msgAlarm.Append(MLanguage.Switch("流量卡:", "data SIM card:"));
                        foreach (string str in dueCards)
                        {
                            msgAlarm.Append(str + "、");
                        }
                        // Every number is written with a trailing separator, so removing the last
                        // character drops only the final one. For example, cards A and B give
                        // "A、B、", which becomes "A、B" before the status words are added.
                        msgAlarm.Remove(msgAlarm.Length - 1, 1);
                        msgAlarm.Append(MLanguage.Switch("已到期；", "was due;"));
                    }
                    if (limitReachedCards.Count > 0)
                    {
                        msgAlarm.Append(MLanguage.Switch("流量卡:", "data SIM card:"));
                        foreach (string str in limitReachedCards)
                        {
                            msgAlarm.Append(str + "、");
                        }
                        msgAlarm.Remove(msgAlarm.Length - 1, 1);
                        msgAlarm.Append(MLanguage.Switch("已达量；", "Reached quantity;"));
                    }
                    if (dueSoonCards.Count > 0)
                    {
                        msgAlarm.Append(MLanguage.Switch("流量卡:", "data SIM card:"));
                        foreach (string str in dueSoonCards)
                        {
                            msgAlarm.Append(str + "、");
                        }
                        msgAlarm.Remove(msgAlarm.Length - 1, 1);
                        msgAlarm.Append(MLanguage.Switch("即将到期；", "about to expire;"));
                    }
                    if (dataNearlyUsedCards.Count > 0)
                    {
                        msgAlarm.Append(MLanguage.Switch("流量卡:", "data SIM card:"));
                        foreach (string str in dataNearlyUsedCards)
                        {
                            msgAlarm.Append(str + "、");
                        }
                        msgAlarm.Remove(msgAlarm.Length - 1, 1);
                        msgAlarm.Append(MLanguage.Switch("流量即将用完；", "Traffic is about to run out;"));
                    }
                    // The whole message goes to the scrolling text control, and the banner is made
                    // visible only once it holds text.
                    rbxAlarm.Text = msgAlarm.ToString();
                    rbxAlarm.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                // Any failure, including one inside the card refresh, is shown in a dialog with
                // the exception text, and the banner stays hidden.
                MsgHint.Show(MLanguage.Switch("更新物联网卡报警提示信息失败：\r\n", "Failed to update alarm message of iot-card:\r\n") + e.Message);
            }
        }

        /// <summary>
        /// 设置最大窗口大小，默认不把任务栏覆盖；
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Gets the native handle of this borderless window (WindowStyle None) so that its
            // message loop can be reached.
            var handle = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;

            var hwndSource = System.Windows.Interop.HwndSource.FromHwnd(handle);

            // Every native message of this window now passes through WindowProcHelper.WindowProc
            // before WPF handles it.
            hwndSource.AddHook(WindowProcHelper.WindowProc);
        }

        /// <summary>
        /// 窗口装载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The card check runs first, so the alarm banner is already in place when the
                // window appears.
                RefreshAlarmMsgHint();//导入后检测物联网卡报警提示信息
                //设备列表窗口
                lbUserName.Content = MLanguage.Switch("用户名: ", "Username: ") + UserDoc.Init.LoginName;      //添加用户名
                // The trees bind straight to the shared UserDoc collections. Edits made by drag,
                // context menu or other pages therefore show up without any rebinding.
                treeDeviceList.ItemsSource = UserDoc.Init.DefaultList;                                         //添加树
                // SerachList belongs to this window and is rebuilt on every change of the search
                // text.
                treeSerachList.ItemsSource = SerachList;
                treeDevCollect.ItemsSource = UserDoc.Init.CollectList;                                         //添加收藏树
                treeDevOpc.ItemsSource = UserDoc.Init.OpcDevList;                                              //添加OPC设备树

                //设备收集窗口
                UserDoc.Init.DevListByXml();                                    //查找文件夹内设备数据文件
                // The backing field starts at 0, so this first set always runs the setter. It
                // lights the home and device-list icons, shows the main tree and puts a new
                // S01Home into the frame.
                TopMenuSelectID = 1;
                // TreeViewItem marks the left-button press as handled, so these handlers are added
                // with handledEventsToo set to true. Without it, clicks on tree items would never
                // reach them.
                treeDeviceList.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(TreeViewOrg_MouseLeftButtonDown), true);
                treeDevCollect.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(TreeViewCllect_MouseLeftButtonDown), true);
                treeDevOpc.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(TreeViewOpcDev_MouseLeftButtonDown), true);
                // Only the main tree starts visible. The favourites and OPC trees share the same
                // grid cell and are shown by the tab setter.
                treeDeviceList.Visibility = Visibility.Visible;
                treeDevCollect.Visibility = Visibility.Hidden;
                treeDevOpc.Visibility = Visibility.Hidden;

                GlbObj.Init.IsClient = true;                                    //区分测试窗口和界面窗口
                // The device refresh thread starts only after the trees are bound and the first
                // page is in place.
                RfhThread.Init.StartDevRfThread();                              //刷新设备
                //托盘设置
                CreateNotify();
                // The tray icon exists from load on. Hiding to the tray and AwakenWindow both
                // check or reuse this icon, and below, AwakenWindow is subscribed to UdpBackTask's
                // wake event.
                notifyIcon.Visible = true;
                //开机自启动关闭显示主界面
                BoxUser.Business.UdpBackTask.Init.WindowRoseEvent += new UdpBackTask.WinArouse(AwakenWindow);
                #region OPC任务
                // OPC setup comes last. A user switch undoes it through OpcServiceDispose.
                Business.OpcServer.OpcTask.Init.OpcServiceInit();            //OPC任务初始化
                #endregion
            }
            catch (Exception ee)
            {
                // A failure stops the sequence at the step that threw, so later steps such as the
                // tray icon or OPC setup are skipped. Only the message is shown and the window
                // stays open.
                MsgHint.Show(ee.Message);
            }
        }

        /// <summary>
        /// 移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so its exception is
                // swallowed here.
                this.DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 最大化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double-click toggles between maximised and normal; single
            // clicks are left to the drag handler.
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

        /// <summary>
        /// 窗口控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //获取控件对象
            var tempDes = sender as System.Windows.Shapes.Rectangle;
            // The three title buttons share this handler and are told apart by their x:Name, so
            // renaming one in the XAML makes it stop working.
            switch (tempDes.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    // The close button only hides the window to the tray. In this window, only the
                    // tray menu's Exit item ends the program.
                    this.ShowInNotify();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void Window_Closing()
        {
            // Nothing happens unless the user confirms. After that, every path either ends the
            // process with Environment.Exit or returns and leaves the program running.
            if (MsgHint.Show(MLanguage.Switch("是否确定要退出？", "Are you sure you want to exit"), "Hint", MessageBoxButton.YesNo))
            {
                try
                {
                    // NetRemote is called with 3500. When it reports failure, no upload is tried,
                    // and the user can either stay or leave without saving.
                    if (!NetCheck.NetRemote(3500))
                    {
                        if (!MsgHint.Show(MLanguage.Switch("网络异常，上传当前用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n ",
                            "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n "), "Hint", MessageBoxButton.YesNo))
                        {
                            return;
                        }
                        // Environment.Exit ends the process at once, so neither the Closing
                        // handler nor any code after this line runs.
                        System.Environment.Exit(0);
                    }
                    //检查文件MD5
                    UserDoc.Init.FileCloudObj.PullFile("UserInfoAes", out byte[] userAesBytes, out string error);
                    string fileMD5 = StringFormat.GetBytesMd5(userAesBytes);
                    // A hash that differs from UserfileMd5 means the stored file has changed since
                    // that value was set, for example by a save from another login.
                    if (fileMD5 != UserDoc.Init.UserfileMd5)  //文件被修改
                    {
                        bool isCover = MsgHint.Show(MLanguage.Switch("警告：当前账户在异地登录并且修改过配置，\r\n请确认是否继续操作覆盖异地修改的配置!",
                            "Warning: The current account is logged in from another place and the configuration has been modified,\r\n please confirm whether to continue the operation to override the modified configuration in different places!"), "", MessageBoxButton.OKCancel);
                        if (isCover)               //继续操作强制覆盖配置信息
                        {
                            //上传当前用户设备配置信息
                            try
                            {
                                // Overwrites the stored configuration with this session's data. If
                                // the upload fails, the user may stay and keep the data.
                                UserDoc.Init.SaveUserInfoXml();
                            }
                            catch (Exception ex)
                            {
                                if (!MsgHint.Show(MLanguage.Switch("上传用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n 错误信息：\r\n ",
                                    "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n Error message：\r\n ") + MLanguage.FileCloudInfoTranslate(ex.Message), "Hint", MessageBoxButton.YesNo))
                                {
                                    return;
                                }
                            }
                            // Reached after a successful forced upload, or when the user accepts
                            // leaving after a failed one.
                            System.Environment.Exit(0);
                        }
                        else      //终止操作
                        {
                            // The user declined to overwrite. They can still leave without
                            // uploading, or return and keep the program running.
                            if (MsgHint.Show(MLanguage.Switch("提示：是否继续退出？",
                                "Tip: do you want to continue to exit?"), "", MessageBoxButton.OKCancel))
                            {
                                System.Environment.Exit(0);
                            }
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the network check, the pull or the hashing throws. Answering
                    // Yes does not exit here: control falls through to the upload below, which is
                    // tried once more.
                    if (!MsgHint.Show(MLanguage.Switch("上传当前用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n 错误信息：\r\n ",
                        "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n Error message：\r\n ") + MLanguage.FileCloudInfoTranslate(ex.Message), "Hint", MessageBoxButton.YesNo))
                    {
                        return;
                    }
                }
                //上传当前用户设备配置信息
                try
                {
                    // Reached when the hashes match or after the catch above. This is the normal
                    // save-on-exit upload.
                    UserDoc.Init.SaveUserInfoXml();
                }
                catch (Exception ex)
                {
                    if (!MsgHint.Show(MLanguage.Switch("上传用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n 错误信息：\r\n ",
                        "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n Error message：\r\n ") + MLanguage.FileCloudInfoTranslate(ex.Message), "Hint", MessageBoxButton.YesNo))
                    {
                        return;
                    }
                }
                // Reached after a successful upload, or after the user accepted losing their
                // changes.
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// 点击关闭按键，隐藏窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close request, including Alt+F4, is cancelled and turned into a hide to the
            // tray. The exception is the single Close issued by a user switch, which clears the
            // flag so the next close is cancelled again.
            if (!IsSwitchUserFlag)
            {
                this.ShowInNotify();
                e.Cancel = true;
            }
            else
            {
                BoxUser.Business.UdpBackTask.Init.WindowRoseEvent -= new UdpBackTask.WinArouse(AwakenWindow);
                IsSwitchUserFlag = false;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tells the refresh thread whether the window is on screen: hidden sets ShaoHouExit to
            // true and shown sets it to false.
            if (this.IsVisible)
            {
                RfhThread.Init.ShaoHouExit = false;
            }
            else
            {
                RfhThread.Init.ShaoHouExit = true;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Writes the same flag as the visibility handler, so the most recent event decides it.
            // For example, restoring a minimised window that is still visible sets it to false.
            if (this.WindowState == WindowState.Minimized)
            {
                RfhThread.Init.ShaoHouExit = true;
            }
            else
            {
                RfhThread.Init.ShaoHouExit = false;
            }
        }

        /// <summary>
        /// 重置刷新服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecXnetRefush_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Calls ReSetServer(false) on a new XNet instance, then sets IsReStartUDP so the
                // refresh thread picks up the restart request. Any failure is shown as a message.
                XNetClient.XNet net = new XNetClient.XNet();
                net.ReSetServer(false);
                BoxUser.Business.RfhThread.Init.IsReStartUDP = true;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        #region 菜单控制
        /// <summary>
        /// Mask for tabs that are neither selected nor hovered. The same colour is used for the
        /// title bar.
        /// </summary>
        private static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        /// <summary>
        /// These brushes are static and shared. The hover handlers compare OpacityMask with
        /// topMenuSelectBrush by reference, so a selected tab must be given this exact instance.
        /// </summary>
        private static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        private static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
        /// <summary>
        /// Backs TopMenuSelectID and starts at 0, which matches no tab, so the first assignment
        /// always runs the setter.
        /// </summary>
        private short _bottomMenuSelectID;
        /// <summary>
        /// These page fields are replaced with new instances whenever their tab or menu item is
        /// used, so every visit starts from a fresh page.
        /// </summary>
        public S01Home s01Home = new S01Home();
        public S02AddDevice s02AddDevice = new S02AddDevice();
        public S04UserInfo s04UserInfo = new S04UserInfo();
        /// <summary>
        /// Tab ids are 1 home, 2 device list, 3 favourites, 4 OPC and 5 user info. Tree clicks and
        /// right-clicks use 88, which matches no tab and runs only the default branch.
        /// </summary>
        public short TopMenuSelectID
        {
            get { return _bottomMenuSelectID; }
            set
            {
                // The work runs only when the id changes, so picking the current tab again does
                // not rebuild its page. The backing field is still written in either case.
                if (_bottomMenuSelectID != value)
                {
                    // Undoes the old tab first. Leaving 2 clears the search box, which through
                    // tbxSerach_TextChanged brings the main tree back; leaving 1 or 5 resets that
                    // icon's mask.
                    switch (_bottomMenuSelectID)
                    {
                        case 1:
                            recHomeIco.OpacityMask = topMenuDefaultBrush;
                            break;
                        case 2:
                            tbxSerach.Text = "";
                            break;
                        case 3:
                            break;
                        case 4:
                            break;
                        case 5:
                            recUserIco.OpacityMask = topMenuDefaultBrush;
                            break;
                        default:
                            break;
                    }
                    switch (value)
                    {
                        // Home lights both its own icon and the device-list icon, shows the main
                        // tree and puts a new S01Home into the frame.
                        case 1:
                            recHomeIco.OpacityMask = topMenuSelectBrush;
                            recDevList.OpacityMask = topMenuSelectBrush;
                            recDevlistStatue.Visibility = Visibility.Visible;
                            recDevCollect.OpacityMask = topMenuDefaultBrush;
                            recDevCollectStatue.Visibility = Visibility.Hidden;
                            recOpcIco.OpacityMask = topMenuDefaultBrush;
                            recopcStatue.Visibility = Visibility.Hidden;
                            s01Home = new S01Home();
                            setMenuPage.Content = s01Home;
                            treeDeviceList.Visibility = Visibility.Visible;
                            treeDevCollect.Visibility = Visibility.Hidden;
                            treeDevOpc.Visibility = Visibility.Hidden;
                            break;
                        // The device-list tab only switches the highlight and the tree. The frame
                        // keeps whatever page it already shows.
                        case 2:
                            recDevList.OpacityMask = topMenuSelectBrush;
                            recDevlistStatue.Visibility = Visibility.Visible;
                            recDevCollect.OpacityMask = topMenuDefaultBrush;
                            recDevCollectStatue.Visibility = Visibility.Hidden;
                            recOpcIco.OpacityMask = topMenuDefaultBrush;
                            recopcStatue.Visibility = Visibility.Hidden;
                            treeDeviceList.Visibility = Visibility.Visible;
                            treeDevCollect.Visibility = Visibility.Hidden;
                            treeDevOpc.Visibility = Visibility.Hidden;
                            break;
                        case 3:
                            recDevList.OpacityMask = topMenuDefaultBrush;
                            recDevlistStatue.Visibility = Visibility.Hidden;
                            recDevCollect.OpacityMask = topMenuSelectBrush;
                            recDevCollectStatue.Visibility = Visibility.Visible;
                            recOpcIco.OpacityMask = topMenuDefaultBrush;
                            recopcStatue.Visibility = Visibility.Hidden;
                            treeDeviceList.Visibility = Visibility.Hidden;
                            treeDevCollect.Visibility = Visibility.Visible;
                            treeDevOpc.Visibility = Visibility.Hidden;
                            break;
                        // The OPC tab shows the OPC tree and a new S03OpcService, which is also
                        // stored in the public field.
                        case 4:
                            recDevList.OpacityMask = topMenuDefaultBrush;
                            recDevlistStatue.Visibility = Visibility.Hidden;
                            recDevCollect.OpacityMask = topMenuDefaultBrush;
                            recDevCollectStatue.Visibility = Visibility.Hidden;
                            recOpcIco.OpacityMask = topMenuSelectBrush;
                            recopcStatue.Visibility = Visibility.Visible;
                            treeDeviceList.Visibility = Visibility.Hidden;
                            treeDevCollect.Visibility = Visibility.Hidden;
                            treeDevOpc.Visibility = Visibility.Visible;
                            s03OpcService = new S03OpcService();
                            setMenuPage.Content = s03OpcService;
                            break;
                        // The user tab changes only its own icon and the frame. Tree visibility
                        // and the other tab highlights stay as they were.
                        case 5:
                            recUserIco.OpacityMask = topMenuSelectBrush;
                            s04UserInfo = new S04UserInfo();
                            setMenuPage.Content = s04UserInfo;
                            break;
                        // For 88 or any other unknown id, the home and user icons return to the
                        // default mask. The list, favourites and OPC highlights stay, so a device
                        // clicked in favourites leaves favourites lit.
                        default:
                            recHomeIco.OpacityMask = topMenuDefaultBrush;
                            recUserIco.OpacityMask = topMenuDefaultBrush;
                            break;
                    }
                }
                _bottomMenuSelectID = value;
            }
        }
        private void RecBottomManageMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //获取控件对象
            var tempDes = sender as System.Windows.Shapes.Rectangle;
            // Tab icons are told apart by x:Name, in the same way as the title buttons.
            switch (tempDes.Name)
            {
                case "recHomeIco":
                    TopMenuSelectID = 1;
                    break;
                case "recDevList":
                    TopMenuSelectID = 2;
                    break;
                case "recDevCollect":
                    TopMenuSelectID = 3;
                    break;
                case "recOpcIco":
                    TopMenuSelectID = 4;
                    break;
                case "recUserIco":
                    TopMenuSelectID = 5;
                    break;
                default:
                    break;
            }
            // The OPC hint is hidden on every tab click. It is shown over the tree only when the
            // OPC tab is chosen while OpcDevList is empty.
            tbxOpcHint.Visibility = Visibility.Hidden;
            if (tempDes.Name == "recOpcIco" && UserDoc.Init.OpcDevList.Count == 0)
                tbxOpcHint.Visibility = Visibility.Visible;
        }
        private void RecBottomManageMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            //获取控件对象
            var tempDes = sender as System.Windows.Shapes.Rectangle;
            // A selected icon keeps its selected mask while hovered; every other icon takes the
            // lighter hover mask.
            if (tempDes.OpacityMask != topMenuSelectBrush)
            {
                tempDes.OpacityMask = topMenuTriggerBrush;
            }
        }
        private void RecBottomManageMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            //获取控件对象
            var tempDes = sender as System.Windows.Shapes.Rectangle;
            // On leave, the icon returns to the default mask unless it is the selected tab.
            if (tempDes.OpacityMask != topMenuSelectBrush)
            {
                tempDes.OpacityMask = topMenuDefaultBrush;
            }
        }
        #endregion

        #region 权限用户管理功能
        /// <summary>
        /// Runs after the tree has processed the press, so SelectedItem already holds the clicked
        /// row when it is read here.
        /// </summary>
        private void TreeViewOrg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tempSelect = sender as System.Windows.Controls.TreeView;
                var tempSelectItem = tempSelect.SelectedItem as DevListMode;          //选取的部门信息对象数据
                if (tempSelectItem == null) return;
                // A group row only leads to the tab reset below. A device row is stored in
                // UserDoc.SelectDev and RfhThread.selectDevice and opens a new DevInfoShow; after
                // either case TopMenuSelectID is set to 88 so no tab stays lit.
                if (tempSelectItem.IsTeam == false)
                {
                    UserDoc.Init.SelectDev = tempSelectItem;
                    DevInfoShow showDev = new DevInfoShow();
                    setMenuPage.Content = showDev;
                    RfhThread.Init.selectDevice = tempSelectItem;
                }
                //切换页面for(page in page.content)before id=-1
                TopMenuSelectID = 88;//-1不确定，禁选时异常
            }
            catch (Exception re)
            {
                MsgHint.Show(re.Message);
            }
        }
        private void TreeViewCllect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tempSelect = sender as System.Windows.Controls.TreeView;
                var tempSelectItem = tempSelect.SelectedItem as DevListMode;          //选取的部门信息对象数据
                if (tempSelectItem == null) return;
                // Same flow as the default tree: a favourite device is published as the selection
                // and opens a new DevInfoShow.
                if (tempSelectItem.IsTeam == false)
                {
                    UserDoc.Init.SelectDev = tempSelectItem;
                    DevInfoShow showDev = new DevInfoShow();
                    setMenuPage.Content = showDev;
                    RfhThread.Init.selectDevice = tempSelectItem;
                }
                //切换页面for(page in page.content)before id=-1
                TopMenuSelectID = 88;//-1不确定，禁选时异常
            }
            catch (Exception re)
            {
                MsgHint.Show(re.Message);
            }
        }
        private void TreeViewOpcDev_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tempSelect = sender as System.Windows.Controls.TreeView;
                var tempSelectItem = tempSelect.SelectedItem as DevListMode;          //选取的部门信息对象数据
                if (tempSelectItem == null) return;
                // A device from the OPC tree becomes the shared selection in the same way and
                // opens its detail page.
                if (tempSelectItem.IsTeam == false)
                {
                    UserDoc.Init.SelectDev = tempSelectItem;
                    DevInfoShow showDev = new DevInfoShow();
                    setMenuPage.Content = showDev;
                    RfhThread.Init.selectDevice = tempSelectItem;
                }
                //切换页面for(page in page.content)before id=-1
                TopMenuSelectID = 88;//-1不确定，禁选时异常
            }
            catch (Exception re)
            {
                MsgHint.Show(re.Message);
            }
        }
        #endregion

        #region 树控件拖拽

        /// <summary>
        /// The data item under the last left press in the main tree. It is set on every press, even
        /// one that never becomes a drag, and cleared by ClearTreeDrop.
        /// </summary>
        DevListMode moveTreeItem = null;                    //需要拖动的树控件选项
        /// <summary>
        /// The item the context-menu handlers act on. It is set while the menu is built from the
        /// IsSelect flags and is not cleared afterwards.
        /// </summary>
        DevListMode SelectDevTreeItem = null;               //右键选中的树控件选项
        /// <summary>
        /// Press position in tree coordinates. The move handler compares against it to decide when
        /// a drag starts.
        /// </summary>
        private Point lastMouseDown;
        /// <summary>
        /// True only after the pointer has moved beyond the threshold while pressed over a
        /// draggable item. The strip handlers and the drop do nothing unless it is set.
        /// </summary>
        private bool IsDrop = false;                        //拖拽树开始
        private void treeDeviceList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Preview fires before TreeViewItem marks the press as handled, so the start point
                // and the item are captured on every left press.
                if (e.ChangedButton == MouseButton.Left)
                {
                    if (e.OriginalSource is FrameworkElement originalSourceFrameElement)
                    {
                        lastMouseDown = e.GetPosition(this.treeDeviceList);
                        // A null DataContext gives null. A DataContext of any other type throws,
                        // and the catch then leaves moveTreeItem as it was.
                        moveTreeItem = (DevListMode)originalSourceFrameElement.DataContext;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void treeDeviceList_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentMousePosition = e.GetPosition(this.treeDeviceList);
                    // A drag starts after more than 2 pixels of movement on either axis. For
                    // example, a press at (10,10) and a move to (13,10) gives 3, which is over 2.
                    if (Math.Abs(currentMousePosition.X - lastMouseDown.X) > 2 || Math.Abs(currentMousePosition.Y - lastMouseDown.Y) > 2)
                    {
                        if (IsDrop == false)
                        {
                            // The first entry of DefaultList itself can never be dragged, so the
                            // first group stays at position 0. Its devices can still be moved.
                            if (moveTreeItem != null && moveTreeItem != UserDoc.Init.DefaultList[0])
                            {
                                IsDrop = true;
                                treeDeviceList.Cursor = Cursors.Hand;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The thin strip above each row marks a drop before that row. It lights only when the
        /// dragged item is of the same kind (group on group, device on device) and never on the
        /// first entry of DefaultList.
        /// </summary>
        private void TopGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Grid originalSourceFrameElement)
                {
                    if (moveTreeItem != null)
                    {
                        var enter = (DevListMode)originalSourceFrameElement.DataContext;
                        if (enter != null && IsDrop)
                        {
                            if (enter.IsTeam == moveTreeItem.IsTeam)
                            {
                                if (UserDoc.Init.DefaultList.IndexOf(enter) != 0)
                                {
                                    enter.IsDropTop = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Leaving the top strip always clears its mark, even when no drag is running.
        /// </summary>
        private void TopGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Grid originalSourceFrameElement)
                {
                    var enter = (DevListMode)originalSourceFrameElement.DataContext;
                    if (enter != null)
                    {
                        enter.IsDropTop = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The strip below a row marks a drop after it. Device on device and anything on a group
        /// set IsDropBottom, while a group over a device's strip is ignored.
        /// </summary>
        private void BottomGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Grid originalSourceFrameElement)
                {
                    if (moveTreeItem != null)
                    {
                        var enter = (DevListMode)originalSourceFrameElement.DataContext;
                        if (enter != null && IsDrop)
                        {
                            if (enter.IsTeam == false)
                            {
                                //设备
                                if (moveTreeItem.IsTeam == true)
                                {
                                    //设备上浮组不操作
                                    return;
                                }
                                else
                                {
                                    //设备上浮设备
                                    enter.IsDropBottom = true;
                                }
                            }
                            else
                            {
                                if (moveTreeItem.IsTeam == true)
                                {
                                    //组上浮组
                                    enter.IsDropBottom = true;
                                }
                                else
                                {
                                    //设备上浮组
                                    enter.IsDropBottom = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Leaving the bottom strip always clears its mark, even when no drag is running.
        /// </summary>
        private void BottomGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Grid originalSourceFrameElement)
                {
                    var enter = (DevListMode)originalSourceFrameElement.DataContext;
                    if (enter != null)
                    {
                        enter.IsDropBottom = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A drop is applied only when the button is released over one of the strips while a drag
        /// is armed. In every case ClearTreeDrop resets the drag state at the end.
        /// </summary>
        private void treeDeviceList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.OriginalSource is System.Windows.Controls.Grid originalSourceFrameElement)
                {
                    if (moveTreeItem != null)
                    {
                        var enter = (DevListMode)originalSourceFrameElement.DataContext;
                        if (enter != null && IsDrop)
                        {
                            if (moveTreeItem.IsTeam == true && enter.IsTeam == true)
                            {
                                //组上浮组
                                int orgIndex = UserDoc.Init.DefaultList.IndexOf(moveTreeItem);    //被移动组的位置
                                int desIndex = UserDoc.Init.DefaultList.IndexOf(enter);           //目标组的位置
                                // orgIndex > 0 stops the first group from moving, and matching
                                // indexes mean a group dropped on itself.
                                if (orgIndex > 0 && desIndex >= 0 && orgIndex != desIndex && (enter.IsDropTop || enter.IsDropBottom))
                                {
                                    UserDoc.Init.DefaultList.Remove(moveTreeItem);
                                    // The target index is found again after removal, because
                                    // removal shifts later entries. For example, in [G0,G1,G2,G3]
                                    // dropping G1 below G3 removes G1, finds G3 at 2 and inserts
                                    // at 3, giving [G0,G2,G3,G1].
                                    desIndex = UserDoc.Init.DefaultList.IndexOf(enter);
                                    if (enter.IsDropTop)
                                    {
                                        UserDoc.Init.DefaultList.Insert(desIndex, moveTreeItem);
                                    }
                                    if (enter.IsDropBottom)
                                    {
                                        UserDoc.Init.DefaultList.Insert(desIndex + 1, moveTreeItem);
                                    }
                                }
                            }
                            else
                            {
                                // Device onto a group. orgIndex is the device's position inside
                                // the target group, or -1 when it comes from another group.
                                if (moveTreeItem.IsTeam == false && enter.IsTeam == true)
                                {
                                    //设备下沉组
                                    int orgIndex = enter.DeviceList.IndexOf(moveTreeItem);
                                    // The group returned for the device's ID is the one it is
                                    // removed from before it is added to the target.
                                    var famile = UserDoc.Init.LocatedTeam(moveTreeItem.DevID);
                                    // An expanded target puts the device first, right under the
                                    // group header; a collapsed target adds it at the end. A
                                    // device that is already first in an expanded target stays
                                    // where it is.
                                    if (enter.IsExpand)
                                    {
                                        if (orgIndex != 0)          //设备上浮组不操作
                                        {
                                            famile.DeviceList.Remove(moveTreeItem);
                                            enter.DeviceList.Insert(0, moveTreeItem);
                                        }
                                    }
                                    else
                                    {
                                        famile.DeviceList.Remove(moveTreeItem);
                                        enter.DeviceList.Add(moveTreeItem);
                                    }
                                }
                                // Device onto device, possibly across groups. Removal happens
                                // before the target index is read, so the index is right when both
                                // share a group.
                                if (moveTreeItem.IsTeam == false && enter.IsTeam == false)
                                {
                                    //设备上浮设备
                                    if (moveTreeItem != enter)     //不能自己拖自己
                                    {
                                        var famileDes = UserDoc.Init.LocatedTeam(enter.DevID);          //目标设备家族
                                        var famileOrg = UserDoc.Init.LocatedTeam(moveTreeItem.DevID);   //移动设备家族
                                        if (enter.IsDropTop)
                                        {
                                            famileOrg.DeviceList.Remove(moveTreeItem);
                                            int desIndex = famileDes.DeviceList.IndexOf(enter);
                                            famileDes.DeviceList.Insert(desIndex, moveTreeItem);
                                        }
                                        if (enter.IsDropBottom)
                                        {
                                            famileOrg.DeviceList.Remove(moveTreeItem);
                                            int desIndex = famileDes.DeviceList.IndexOf(enter);
                                            // For example, in [A,B,C], dropping A below C removes
                                            // A, finds C at 1 and inserts at 2, giving [B,C,A].
                                            famileDes.DeviceList.Insert(desIndex + 1, moveTreeItem);
                                        }
                                    }
                                }
                            }
                            // The target's marks are cleared here because the button was released
                            // over its strip; otherwise the strip would stay highlighted.
                            enter.IsDropTop = false;
                            enter.IsDropBottom = false;
                        }
                    }
                }
                // Runs on every mouse-up, so a press without a drag does not leave moveTreeItem
                // behind for the next move.
                ClearTreeDrop();
            }
            catch (Exception)
            {
            }
        }
        private void treeDeviceList_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Leaving the main tree cancels any drag in progress.
                ClearTreeDrop();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 清除树拖拽参数
        /// </summary>
        private void ClearTreeDrop()
        {
            // Only the drag state is reset here. Row marks are cleared by the strip leave handlers
            // and by the drop itself.
            moveTreeItem = null;
            IsDrop = false;
            treeDeviceList.Cursor = Cursors.Arrow;
        }
        /// <summary>
        /// Walks up the visual parents until it reaches one whose runtime type is exactly T, so a
        /// subclass of T does not match. It returns null when the top of the tree is reached
        /// without a match.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        /// <summary>
        /// 右键操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeDeviceList_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the TreeViewItem under the right-click, starting from the element that was
            // actually hit.
            var tempds = VisualUpwardSearch<System.Windows.Controls.TreeViewItem>(e.OriginalSource as DependencyObject) as System.Windows.Controls.TreeViewItem;

            if (tempds != null)
            {
                // Focusing a TreeViewItem selects it, and through the two-way IsSelected binding
                // this sets IsSelect on its data item. The loop below relies on that to find what
                // was clicked.
                tempds.Focus();
                e.Handled = true;
            }
            else
            {
                // A right-click on empty space removes the menu, so no stale menu opens.
                e.Handled = true;
                treeDeviceList.ContextMenu = null;
                return;
            }
            // Sets 88 so no tab stays lit while the menu is used on a tree item.
            TopMenuSelectID = 88;          //切换到切换页面，弹出当前页面
            // A fresh menu is built on every right-click, so its entries always match the item
            // that was just clicked.
            treeDeviceList.ContextMenu = new System.Windows.Controls.ContextMenu();
            treeDeviceList.ContextMenu.Style = Resources["DefaultContextMenu"] as Style;
            // Scans groups in order. The first selected group decides the menu and ends the scan;
            // otherwise that group's devices are checked, and the first selected device gets edit
            // and delete entries.
            foreach (var itemDev in UserDoc.Init.DefaultList)
            {
                DevListMode tempDev = itemDev;
                if (tempDev.IsTeam == true && tempDev.IsSelect == true)
                {
                    SelectDevTreeItem = tempDev;
                    // The first group only offers new group and add device. It can never be
                    // renamed or deleted from this menu.
                    if (tempDev == UserDoc.Init.DefaultList[0])            //组0的设置
                    {
                        System.Windows.Controls.MenuItem miteam = new System.Windows.Controls.MenuItem();
                        miteam.Header = MLanguage.Switch("新建分组", "Add group");
                        miteam.Click += this.AddNewTeam_Click;

                        System.Windows.Controls.MenuItem midev = new System.Windows.Controls.MenuItem();
                        midev.Header = MLanguage.Switch("添加设备", "Add device");
                        midev.Click += this.AddNewDevice_Click;

                        this.treeDeviceList.ContextMenu.Items.Add(miteam);
                        this.treeDeviceList.ContextMenu.Items.Add(midev);
                    }
                    else
                    {
                        System.Windows.Controls.MenuItem miteam = new System.Windows.Controls.MenuItem();
                        miteam.Header = MLanguage.Switch("新建分组", "Add group");
                        miteam.Click += this.AddNewTeam_Click;

                        System.Windows.Controls.MenuItem midev = new System.Windows.Controls.MenuItem();
                        midev.Header = MLanguage.Switch("添加设备", "Add device");
                        midev.Click += this.AddNewDevice_Click;

                        System.Windows.Controls.MenuItem miedit = new System.Windows.Controls.MenuItem();
                        miedit.Header = MLanguage.Switch("修改分组名称", "Edit group name");
                        miedit.Click += this.EditTeamName_Click;

                        System.Windows.Controls.MenuItem miclear = new System.Windows.Controls.MenuItem();
                        miclear.Header = MLanguage.Switch("删除设备分组", "Delete group");
                        miclear.Click += this.DeleteTeam_Click;

                        this.treeDeviceList.ContextMenu.Items.Add(miteam);
                        this.treeDeviceList.ContextMenu.Items.Add(midev);
                        this.treeDeviceList.ContextMenu.Items.Add(miedit);
                        this.treeDeviceList.ContextMenu.Items.Add(miclear);
                    }
                    // Stops after the selected group so the menu is built only once.
                    break;
                }
                else
                {
                    foreach (var iDev in tempDev.DeviceList)
                    {
                        if (iDev.IsTeam == false && iDev.IsSelect == true)
                        {
                            SelectDevTreeItem = iDev;
                            System.Windows.Controls.MenuItem miedit = new System.Windows.Controls.MenuItem();
                            miedit.Header = MLanguage.Switch("编辑设备", "Edit device");
                            miedit.Click += this.EditDevice_Click;

                            System.Windows.Controls.MenuItem mideldev = new System.Windows.Controls.MenuItem();
                            mideldev.Header = MLanguage.Switch("删除设备", "Delete device");
                            mideldev.Click += this.DeleteDevice_Click;

                            this.treeDeviceList.ContextMenu.Items.Add(miedit);
                            this.treeDeviceList.ContextMenu.Items.Add(mideldev);
                            // Return ends both loops once the selected device has its menu.
                            return;
                        }
                    }
                }
            }
        }
        private void treeDevCollect_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tempds = VisualUpwardSearch<System.Windows.Controls.TreeViewItem>(e.OriginalSource as DependencyObject) as System.Windows.Controls.TreeViewItem;

            if (tempds != null)
            {
                tempds.Focus();
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
                treeDevCollect.ContextMenu = null;
                return;
            }
            treeDevCollect.ContextMenu = new System.Windows.Controls.ContextMenu();
            treeDevCollect.ContextMenu.Style = Resources["DefaultContextMenu"] as Style;
            // Only the top level of CollectList is scanned, and only a selected device entry sets
            // SelectDevTreeItem for the edit and delete handlers.
            foreach (var itemDev in UserDoc.Init.CollectList)
            {
                DevListMode tempDev = itemDev;
                if (tempDev.IsTeam == false && tempDev.IsSelect == true)
                {
                    SelectDevTreeItem = tempDev;
                    System.Windows.Controls.MenuItem miAdddev = new System.Windows.Controls.MenuItem();
                    miAdddev.Header = MLanguage.Switch("添加设备", "Add device");
                    miAdddev.Click += this.AddNewDevice_Click;

                    System.Windows.Controls.MenuItem miedit = new System.Windows.Controls.MenuItem();
                    miedit.Header = MLanguage.Switch("编辑设备", "Edit device");
                    miedit.Click += this.EditDevice_Click;

                    System.Windows.Controls.MenuItem mideldev = new System.Windows.Controls.MenuItem();
                    mideldev.Header = MLanguage.Switch("删除设备", "Delete device");
                    mideldev.Click += this.DeleteDevice_Click;

                    this.treeDevCollect.ContextMenu.Items.Add(miedit);
                    this.treeDevCollect.ContextMenu.Items.Add(mideldev);
                    break;
                }
            }
        }
        private void treeDevOpc_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In the OPC tree a right-click only focuses and selects the item under the pointer.
            // No menu entries are added here.
            var tempds = VisualUpwardSearch<System.Windows.Controls.TreeViewItem>(e.OriginalSource as DependencyObject) as System.Windows.Controls.TreeViewItem;

            if (tempds != null)
            {
                tempds.Focus();
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
                treeDeviceList.ContextMenu = null;
                return;
            }
        }
        /// <summary>
        /// 新建组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNewTeam_Click(object sender, EventArgs e)
        {
            try
            {
                // EditDevTeam is shown modally and its name is used as entered. No check for an
                // empty or duplicate name happens here.
                EditDevTeam ed = new EditDevTeam(MLanguage.Switch("请输入需要添加的分组名称", "Please enter the name of the group to be added"));
                ed.ShowDialog();
                if (ed.IsEnter)
                {
                    DevListMode newTeam = new DevListMode()
                    {
                        IsTeam = true,
                        IsExpand = true,
                        TeamName = ed.DevTeamName,
                        DeviceList = new ObservableCollection<DevListMode>()
                    };
                    // The new group goes to the end of DefaultList, expanded with an empty device
                    // list, and is then marked selected so the tree highlights it.
                    UserDoc.Init.DefaultList.Add(newTeam);
                    newTeam.IsSelect = true;
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// 新建设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNewDevice_Click(object sender, EventArgs e)
        {
            try
            {
                s02AddDevice = new S02AddDevice();
                // Fills the add page's group box with SelectDevTreeItem.TeamName, taken from
                // whichever item the menu was built for. A null SelectDevTreeItem throws into the
                // catch below.
                s02AddDevice.cmbxdevteam.Text = SelectDevTreeItem.TeamName;
                setMenuPage.Content = s02AddDevice;
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// 编辑组名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditTeamName_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectDevTreeItem != null)
                {
                    EditDevTeam ed = new EditDevTeam(MLanguage.Switch("请输入修改后的分组名称", "Please enter a modified group name"), SelectDevTreeItem.TeamName);
                    ed.ShowDialog();
                    if (ed.IsEnter)
                    {
                        // The item itself is renamed, so every tree that holds this same object
                        // shows the new name.
                        SelectDevTreeItem.TeamName = ed.DevTeamName;
                    }
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// 删除设备组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteTeam_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectDevTreeItem != null)
                {
                    // A group that still holds devices is removed only after the DeleteDevTeam
                    // dialog confirms, and its devices go with it. An empty group is removed at
                    // once.
                    if (SelectDevTreeItem.DeviceList.Count > 0)
                    {
                        DeleteDevTeam dd = new DeleteDevTeam(SelectDevTreeItem.TeamName);
                        dd.ShowDialog();
                        if (dd.IsDelete)
                        {
                            UserDoc.Init.DefaultList.Remove(SelectDevTreeItem);
                        }
                    }
                    else
                    {
                        UserDoc.Init.DefaultList.Remove(SelectDevTreeItem);
                    }
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// 编辑设备配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditDevice_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectDevTreeItem != null)
                {
                    UserDoc.Init.SelectDev = SelectDevTreeItem;
                    DevInfoEdit infoEdit = new DevInfoEdit();
                    setMenuPage.Content = infoEdit;
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteDevice_Click(object sender, EventArgs e)
        {
            try
            {
                if (SelectDevTreeItem != null)
                {
                    DeleteDevice dd = new DeleteDevice(SelectDevTreeItem.DevName);
                    dd.ShowDialog();
                    if (dd.IsDelete)
                    {
                        // The owning group is found from the device's ID, and the device is
                        // removed only from that group's list.
                        var tp = UserDoc.Init.LocatedTeam(SelectDevTreeItem.DevID);
                        tp.DeviceList.Remove(SelectDevTreeItem);
                    }
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        #endregion

        #region 托盘服务
        /// <summary>
        /// Created once by CreateNotify and then reused. It is public so the static WinSelf path
        /// can hide it during a user switch.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon = null;
        private void CreateNotify()
        {
            //创建用于创建托盘图标和绑定Click事件的NotifyIcon类
            if (notifyIcon == null)
            {
                notifyIcon = new System.Windows.Forms.NotifyIcon();

                //设置NotifyIcon属性，并准备绑定事件
                notifyIcon.Text = "BoxManager";

                // The icon image is read from an embedded application resource stream rather than
                // from a file next to the program.
                notifyIcon.Visible = true;
                //安装路径不能有中文
                notifyIcon.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream
                    (new Uri("pack://application:,,,/BoxUser;component/Resource/Ico/Box管理工具.ico", UriKind.RelativeOrAbsolute)).Stream);
                //菜单项Item
                System.Windows.Forms.MenuItem open = new System.Windows.Forms.MenuItem();
                // Menu texts are fixed when the icon is created, in the language active at that
                // moment.
                open.Text = MLanguage.Switch("打开界面", "Open Window");
                open.Click += new EventHandler(this.OpenWin_Click);

                System.Windows.Forms.MenuItem cloeuser = new System.Windows.Forms.MenuItem();
                cloeuser.Text = MLanguage.Switch("切换用户", "User Switch");
                cloeuser.Click += new EventHandler(this.SwitchUser_Click);

                System.Windows.Forms.MenuItem close = new System.Windows.Forms.MenuItem();
                close.Text = MLanguage.Switch("退出", "Exit");
                close.Click += new EventHandler(this.ExitWin_Click);

                //关联托盘控件
                notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();
                //窗体右键菜单项
                notifyIcon.ContextMenu.MenuItems.Add(open);
                notifyIcon.ContextMenu.MenuItems.Add(cloeuser);
                notifyIcon.ContextMenu.MenuItems.Add(close);
                // MouseClick fires for every button, so a right-click that opens the tray menu
                // also shows the window.
                notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.MouseOpen_Click);
            }
        }
        public void ShowInNotify()
        {
            // CreateNotify does nothing once the icon exists. Hiding the window raises
            // IsVisibleChanged, which sets ShaoHouExit for the refresh thread.
            CreateNotify();//核心代码即是在这个函数里面
            this.Hide();
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Lets exactly one Close() through the Closing handler. The handler resets it after use.
        /// </summary>
        private bool IsSwitchUserFlag = false;
        private void ExitWin_Click(object sender, EventArgs e)
        {
            // The tray's Exit item is the path into the confirm, check and upload sequence of
            // Window_Closing.
            Window_Closing();
        }

        /// <summary>
        /// 切换用户联动功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchUser_Click(object sender, EventArgs e)
        {
            // True means the upload is skipped because the network check failed and the user chose
            // to leave anyway. The teardown at the end runs in both cases.
            bool IsUpFail = false;
            try
            {
                // Uses the same reachability check as exit. A failure lets the user switch without
                // saving or stay signed in.
                if (!NetCheck.NetRemote(3500))
                {
                    if (!MsgHint.Show(MLanguage.Switch("上传当前用户配置信息失败，请确认是否不保存用户的更改信息继续退出？",
                        "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information? "), "Hint", MessageBoxButton.YesNo))
                    {
                        return;
                    }
                    else
                    {
                        IsUpFail = true;
                    }
                }
                if (!IsUpFail)       //网络正常
                {
                    //检查文件MD5
                    UserDoc.Init.FileCloudObj.PullFile("UserInfoAes", out byte[] userAesBytes, out string error);
                    string fileMD5 = StringFormat.GetBytesMd5(userAesBytes);
                    if (fileMD5 != UserDoc.Init.UserfileMd5)  //文件被修改
                    {
                        bool isCover = MsgHint.Show(MLanguage.Switch(
                            "警告：当前账户在异地登录并且修改过配置，\r\n请确认是否继续操作覆盖异地修改的配置!",
                            "Warning: The current account is logged in from another place and the configuration has been modified,Continue operation will overwrite the modified configuration \r\n please confirm whether to continue operation!"), "", MessageBoxButton.OKCancel);
                        // Declining to overwrite offers a switch without upload. This branch
                        // repeats the full teardown itself and then returns, so the upload below
                        // is skipped.
                        if (!isCover)  //终止操作
                        {
                            if (MsgHint.Show(MLanguage.Switch("提示：是否继续退出账户？",
                                "Tip: do you want to continue to exit the account?"), "", MessageBoxButton.OKCancel))
                            {
                                //结束设备刷新服务
                                RfhThread.Init.StopDevRfThread();

                                // The new StartWindow is shown before this window closes, so
                                // another window is already open at the moment Close runs.
                                StartWindow window = new StartWindow();
                                window.Show();
                                try
                                {
                                    // Reached through WinSelf, so a failure here, for example
                                    // after WinSelf was cleared, is swallowed.
                                    WinSelf.notifyIcon.Visible = false;
                                    System.Drawing.Icon trayIcon = WinSelf.notifyIcon.Icon;
                                    WinSelf.notifyIcon.Dispose();
                                    trayIcon.Dispose();
                                }
                                catch
                                {
                                }
                                // Cleared before Close, so code reading WinSelf from here on gets
                                // null.
                                WinSelf = null;
                                UserDoc.Init.SelectDev = null;     //校正编辑选择的传感器
                                #region OPC任务释放
                                Business.OpcServer.OpcTask.Init.OpcServiceDispose();            //OPC任务释放
                                #endregion
                                // Set right before Close so the Closing handler lets this close
                                // through instead of hiding to the tray.
                                IsSwitchUserFlag = true;
                                this.Close();
                            }
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Reached when the check, pull or hashing throws. Answering Yes continues, and
                // because IsUpFail is still false the upload below is tried.
                if (!MsgHint.Show(MLanguage.Switch("上传当前用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n 错误信息：\r\n ",
                    "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n Error message：\r\n ") + MLanguage.FileCloudInfoTranslate(ex.Message), "Hint", MessageBoxButton.YesNo))
                {
                    return;
                }
            }
            if (!IsUpFail)
            {
                //结束时上传配置服务
                try
                {
                    // The normal upload on switch, reached when the hashes match, the user chose
                    // to overwrite, or the check threw and the user continued.
                    UserDoc.Init.SaveUserInfoXml();
                }
                catch (Exception ex)
                {
                    if (!MsgHint.Show(MLanguage.Switch("上传当前用户配置信息失败，请确认是否不保存用户的更改信息继续退出？\r\n 错误信息：\r\n ",
                        "Failed to upload user configuration information, please confirm whether to continue without exiting the user's change information?\r\n Error message：\r\n ") + MLanguage.FileCloudInfoTranslate(ex.Message), "Hint", MessageBoxButton.YesNo))
                    {
                        return;
                    }
                }
            }
            // Teardown order: stop the refresh thread, show StartWindow, hide the tray icon, clear
            // WinSelf and SelectDev, dispose OPC, then allow and perform the real Close.
            try
            {
                //结束设备刷新服务
                RfhThread.Init.StopDevRfThread();

                StartWindow window = new StartWindow();
                window.Show();
                try
                {
                    WinSelf.notifyIcon.Visible = false;
                    System.Drawing.Icon trayIcon = WinSelf.notifyIcon.Icon;
                    WinSelf.notifyIcon.Dispose();
                    trayIcon.Dispose();
                }
                catch { }
                WinSelf = null;
                UserDoc.Init.SelectDev = null;     //校正编辑选择的传感器

                #region OPC任务释放
                Business.OpcServer.OpcTask.Init.OpcServiceDispose();            //OPC任务释放
                #endregion
                IsSwitchUserFlag = true;
                this.Close();
            }
            catch (Exception er)
            {
                // A failure during teardown is reported, and the steps after the one that threw do
                // not run.
                MsgHint.Show(MLanguage.Switch("初始化信息异常：\r\n", "Abnormal initialization information: \r\n") + er.Message);
            }
        }
        private void OpenWin_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
            // Opening from the tray menu also restores a minimised window, unlike a plain click on
            // the icon.
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
        }
        private void MouseOpen_Click(object sender, EventArgs e)
        {
            // A click on the icon only makes the window visible. A minimised window stays
            // minimised.
            this.Visibility = Visibility.Visible;
        }

        private void AwakenWindow()
        {
            try
            {
                // Invoke runs on the UI thread and blocks the caller until it finishes, so
                // UdpBackTask may raise its event from any thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The window is shown only while the tray icon is visible, which means after
                    // Window_Loaded and before a user switch hides the icon.
                    if (notifyIcon != null && notifyIcon.Visible)
                    {
                        this.Visibility = Visibility.Visible;
                    }
                }));
            }
            catch
            {
            }
        }
        #endregion

        #region 设备列表/搜索功能
        /// <summary>
        /// Searches only DefaultList for the device and scrolls an estimated offset. The count adds
        /// 1 per group header passed and 2 per device row of every expanded group above.
        /// </summary>
        private void VisiableSelectDevice(string deviceid, System.Windows.Controls.ScrollViewer scroll)
        {
            try
            {
                int uiToppass = 0;//界面表头跳转个数
                foreach (var tempTopDev in UserDoc.Init.DefaultList)
                {
                    uiToppass++;
                    int uiDevpass = 0;//界面设备跳转个数
                    foreach (var itemDev in tempTopDev.DeviceList)
                    {
                        if (itemDev.DevID == deviceid)//查找到设备
                        {
                            tempTopDev.IsExpand = true;
                            uiToppass += uiDevpass * 2;
                            // For example, with G0 expanded with 3 devices and the target second
                            // in G1: 1 + 6 gives 7, then G1 gives 8, plus 2 gives 10; after
                            // subtracting 4 this is 6, so the scroll goes to 150.
                            if (uiToppass > 4) uiToppass -= 4;
                            scroll.ScrollToVerticalOffset(uiToppass * 25);//设备搜索定位-界面显示有差异.

                            // Setting IsSelect selects the row through the binding. The target
                            // group was expanded above so the row exists in the tree.
                            itemDev.IsSelect = true;

                            if (itemDev.IsTeam == false)
                            {
                                UserDoc.Init.SelectDev = itemDev;
                                DevInfoShow showDev = new DevInfoShow();
                                setMenuPage.Content = showDev;
                                RfhThread.Init.selectDevice = itemDev;
                            }
                            //切换页面for(page in page.content)before id=-1
                            TopMenuSelectID = 88;//-1不确定，禁选时异常
                            // Stops at the first device with a matching ID.
                            return;
                        }
                        uiDevpass++;
                    }
                    if (tempTopDev.IsExpand) uiToppass += uiDevpass * 2;
                }
            }
            catch (Exception er)
            {
                MsgHint.Show(er.Message);
            }
        }
        /// <summary>
        /// Holds copies of the groups with only their matching devices. treeSerachList is bound to
        /// it, and each keystroke clears and refills it.
        /// </summary>
        ObservableCollection<DevListMode> SerachList = new ObservableCollection<DevListMode>();

        private void tbxSerach_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                string SerachText;
                //UID修改
                if (tbxSerach.Text.Length == 21 && tbxSerach.Text.Length - tbxSerach.Text.Replace("-", string.Empty).Length == 4)
                {
                    SerachText = tbxSerach.Text.Trim().Replace("-", "").ToUpper();
                }
                else
                {
                    SerachText = tbxSerach.Text.Trim().ToUpper();
                }

                // An empty search shows the main tree and its hint again and empties the result
                // list.
                if (SerachText.Length == 0)
                {
                    lbSerachHint.Visibility = Visibility.Visible;
                    treeDeviceList.Visibility = Visibility.Visible;
                    treeSerachList.Visibility = Visibility.Hidden;
                    SerachList.Clear();
                }
                else
                {

                    lbSerachHint.Visibility = Visibility.Hidden;
                    treeDeviceList.Visibility = Visibility.Hidden;
                    treeSerachList.Visibility = Visibility.Visible;
                    SerachList.Clear();
                    foreach (var tmpItem in UserDoc.Init.DefaultList)
                    {
                        // New group objects are made so the search tree shows only matches without
                        // changing the real groups. The device items are shared, so selecting one
                        // in search also sets IsSelect on the real item.
                        DevListMode tmpTeam = new DevListMode();
                        tmpTeam.IsTeam = true;
                        tmpTeam.IsExpand = true;
                        tmpTeam.TeamName = tmpItem.TeamName;
                        foreach (var item in tmpItem.DeviceList)
                        {
                            // The text is upper-cased. DevName is upper-cased before comparing,
                            // but DevID is compared as stored: "ab" becomes "AB", which matches a
                            // name "Pump-ab" but only an ID that itself contains "AB".
                            if (item.DevID.Contains(SerachText) || item.DevName.ToUpper().Contains(SerachText))
                            {
                                tmpTeam.DeviceList.Add(item);
                            }
                        }
                        // Groups without a match are left out of the results.
                        if (tmpTeam.DeviceList.Count > 0)
                            SerachList.Add(tmpTeam);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void treeSerachList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the row clicked in the search tree. With nothing selected, DevID throws
                // below and the catch ignores the click.
                DevListMode tmpSelectDev = treeSerachList.SelectedItem as DevListMode;
                // An automation peer on treeDeviceList is used to reach the ScrollViewer inside
                // the main tree's template, which VisiableSelectDevice then scrolls.
                System.Windows.Automation.Peers.TreeViewAutomationPeer peers = new System.Windows.Automation.Peers.TreeViewAutomationPeer(treeDeviceList);
                System.Windows.Automation.Peers.ScrollViewerAutomationPeer scroll = peers.GetPattern(System.Windows.Automation.Peers.PatternInterface.Scroll) as System.Windows.Automation.Peers.ScrollViewerAutomationPeer;
                if (scroll != null)
                {
                    System.Windows.Controls.ScrollViewer sc1 = scroll.Owner as System.Windows.Controls.ScrollViewer;
                    VisiableSelectDevice(tmpSelectDev.DevID, sc1);
                    // Clearing the search text runs tbxSerach_TextChanged, which hides the search
                    // tree and shows the main tree at the new position.
                    tbxSerach.Text = "";
                    return;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
