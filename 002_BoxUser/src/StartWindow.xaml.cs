/*
 * Runs the login screen: it fills the user combo box from the saved account history and applies
 * Chinese or English captions. On Login it checks the network, signs in to the file cloud, loads
 * or creates the per-user profile, connects to MQTT and opens the main user window. A static
 * WinSelf keeps one live instance. The IsReallyExit flag decides whether closing this window ends
 * the whole process: handlers that hand over to another window clear it before Close, and any
 * other close calls Environment.Exit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Xml;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using FileCloudClient;
using System.Windows.Controls.Primitives;

namespace BoxUser
{
    /// <summary>
    /// StartWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Set by the constructor and cleared when the window hands over to another window; a new
        /// instance closes the previous one first.
        /// </summary>
        public static StartWindow WinSelf;
        public void WinLoad()
        {
            
        }
        public void WinExit()
        {
            
        }
        /// <summary>
        /// 语言装载
        /// </summary>
        private void LanguangeHint()
        {
            // Besides setting captions, this moves the recUserName and recPassword rectangles to
            // x=160 for Chinese and x=135 for English. It also copies the choice into
            // XNetClient.Language so both language flags stay equal.
            if (MLanguage.IsChinese)
            {//图形的语言切换
                lbTitle.Content = "Box云管理工具";
                lbUserName.Content = "用户名: ";
                lbUserPwd.Content = "密   码: ";
                lbUserEnroll.Content = "注册账号";
                lbFindPwd.Content = "找回密码";
                lbJump.Content = "跳过→";
                chboxRemember.Content = "记住密码";
                lbRemovUser.Content = "删除信息";
                btnWanLoad.Content = "登入";
                menuReSetComPort.Header = "重置端口";
                menuSetServerDns.Header = "远程服务";
                menuLanguage.Header = "语言设置";
                menuSuggestion.Header = "意见反馈";
                menuVersion.Header = "版本信息";
                Canvas.SetLeft(recUserName, 160);
                Canvas.SetLeft(recPassword, 160);
                XNetClient.Language.IsChinese = true;
            }
            else
            {
                lbTitle.Content = "Box Cloud Management tool";
                lbUserName.Content = "Username:";
                lbUserPwd.Content = "Password：";
                lbUserEnroll.Content = "Register an account";
                lbFindPwd.Content = "Retrieve password";
                lbJump.Content = "Skip→";
                chboxRemember.Content = "Keep Password";
                lbRemovUser.Content = "delete userinfo";
                btnWanLoad.Content = "Login";
                menuReSetComPort.Header = "Reset Port";
                menuSetServerDns.Header = "Remote Service";
                menuLanguage.Header = "LanguageSet";
                menuVersion.Header = "VersionInfo";
                menuSuggestion.Header = "Suggestion";
                Canvas.SetLeft(recUserName, 135);
                Canvas.SetLeft(recPassword, 135);
                XNetClient.Language.IsChinese = false;
            }
        }
        /// <summary>
        /// 用户列表加载
        /// </summary>
        private void RefrushUserList()
        {
            // Only child nodes named User are listed, by their Name attribute and in file order.
            // Selecting index 0 raises SelectionChanged, which fills in the password of the first
            // saved account.
            comboxUserName.Items.Clear();
            if (BasePublicLib.Data.ParamLoad.Init.UserHistory != null)
            {
                foreach (XmlNode node in BasePublicLib.Data.ParamLoad.Init.UserHistory.ChildNodes)
                {
                    if (node.Name == "User")
                    {
                        string value = node.Attributes["Name"].Value;
                        comboxUserName.Items.Add(value);
                    }
                }
                comboxUserName.SelectedIndex = 0;
            }
        }
        //参数加载
        public static void SoftConfigDocInit()
        {
            try
            {
                BasePublicLib.Data.ParamLoad.Init.LoadConfigParam();
                // Any value other than English, including an empty one, selects Chinese.
                if (BasePublicLib.Data.ParamLoad.Init.UserXmlDoc.SelectSingleNode("/NoteInfo/Language").InnerXml == "English")
                    BasePublicLib.MLanguage.IsChinese = false;
                else
                    BasePublicLib.MLanguage.IsChinese = true;
            }
            catch (Exception)
            {
                // Any failure to load or read the configuration is fatal: the notice blocks until
                // acknowledged, and then the process exits with code 0.
                MsgHint.Show(MLanguage.Switch("用户配置文件损坏，请重新安装！", "The user profile is damaged, please reinstall it!"));

                Environment.Exit(0);
            }
        }
        /// <summary>
        /// True means closing this window terminates the process; it is cleared just before Close
        /// whenever another window takes over.
        /// </summary>
        bool IsReallyExit = true;
        //构造函数
        public StartWindow()
        {
            InitializeComponent();

            //资源释放
            if (WinSelf != null)
            {
                // Cleared first, so that closing the previous instance does not end the process.
                WinSelf.IsReallyExit = false;
                WinSelf.Close();
                WinSelf = null;
            }
            WinSelf = this;
            // The IoT card page is created with isloadweb set and placed in a zero-size frame, so
            // it loads while the login screen is open without being visible.
            BoxUser.UI.User.UserSetPage.S04User.IOTCard.WebIotCard webcard = new BoxUser.UI.User.UserSetPage.S04User.IOTCard.WebIotCard();
            webcard.isloadweb = true;
            fmIotBeforLoad.Content = webcard;
          }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefrushUserList();
            LanguangeHint();
            // The version check runs on a background thread, so it neither blocks the UI nor keeps
            // the process alive after exit.
            System.Threading.Thread threadUpdate = new System.Threading.Thread(new ThreadStart(BoxUser.Business.UpdateCheck.CheckVersion));
            threadUpdate.IsBackground = true;
            threadUpdate.Start();
        }
        private void titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
        private void menuReSetComPort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opening HKLM for writing needs administrator rights, and deleting the ComDB
                // value throws if it is absent. Both cases land in the catch and report failure;
                // the success notice appears only when no exception occurred.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\COM Name Arbiter", true);

                if (key != null)
                {
                    key.DeleteValue("ComDB");
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("操作失败：不需要重置，或者权限等其他一些问题。", "Operation failed: no need to reset, or other issues such as permissions."));
                return;
            }
            MsgHint.Show(MLanguage.Switch("成功。 未释放的使用中端口已被重置。","Success. Unreleased in-use ports have been reset."));
        }
        private void menuSetServerDns_Click(object sender, RoutedEventArgs e)
        {
            BoxUser.UI.MsgWin.SetXnetDns setDns = new BoxUser.UI.MsgWin.SetXnetDns();
            setDns.Topmost = true;
            setDns.ShowDialog();
        }
        private void menuChinese_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // MLanguage, XNetClient.Language and the captions are updated together; this
                // handler does not write the choice to the configuration file.
                if (MLanguage.IsChinese)
                {
                    MsgHint.Show("当前语言环境已经是中文");
                }
                else
                {
                    MLanguage.IsChinese = true;
                    XNetClient.Language.IsChinese = true;
                    LanguangeHint();
                    MsgHint.Show(MLanguage.Switch("切换语言环境成功","Successfully switched the locale"));
                }
            }
            catch (Exception ewx)
            {
                MsgHint.Show(ewx.Message);
            }
        }
        private void menuEnglish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!MLanguage.IsChinese)
                {
                    MsgHint.Show("The locale is already English");
                }
                else
                {
                    MLanguage.IsChinese = false;
                    XNetClient.Language.IsChinese = false;
                    LanguangeHint();
                    MsgHint.Show("Switch locale successfully");
                }
            }
            catch (Exception ewx)
            {
                MsgHint.Show(ewx.Message);
            }
        }
        private void menuSuggestion_Click(object sender, RoutedEventArgs e)
        {
            BoxUser.UI.MsgWin.Suggestion sugstion = new BoxUser.UI.MsgWin.Suggestion();
            sugstion.Show();
        }
        private void menuVersion_Click(object sender, RoutedEventArgs e)
        {
            BoxUser.UI.MsgWin.MsgVersion msgver = new BoxUser.UI.MsgWin.MsgVersion();
            msgver.Show();
        }
        private void ComboxUserName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if(BasePublicLib.Data.ParamLoad.Init.UserHistory != null)
                {
                    foreach (XmlNode node in BasePublicLib.Data.ParamLoad.Init.UserHistory.ChildNodes)
                    {
                        // Unlike RefrushUserList, this matches every child node, not only User
                        // nodes, and the last match wins. When the items are cleared the selection
                        // is null; the exception is caught and the password is left unchanged.
                        string value = node.Attributes["Name"].Value;
                        if (value == comboxUserName.SelectedValue.ToString())
                        {
                            pwdboxInput.Password = node.Attributes["Password"].Value;
                        }
                    }
                }
            }
            catch { }
        }
        private void PwdboxInput_KeyDown(object sender, KeyEventArgs e)
        {

            // In WPF, the Key values D0 through Z form one contiguous range, so digits and letters
            // pass, as do NumPad0 through NumPad9. Every other key is marked handled, Return
            // included. Return still starts the login below because that check only reads e.Key.
            if ((e.Key < Key.D0 || e.Key > Key.Z) && (e.Key < Key.NumPad0 || e.Key > Key.NumPad9))
            {
                e.Handled = true;
            }
            if (e.Key == Key.Return)
            {
                try
                {
                    // Unlike the Login button, this path skips the network probe. UserLogonDone
                    // and the MQTT connection rethrow failures, and they are shown here as raw
                    // messages.
                    UserLogonDone();
                    BoxUser.Business.HmiCommV1.Init.ConnectMqttHost(BasePublicLib.Data.ParamLoad.Init.MqttHost);
                }
                catch(Exception er)
                {
                   MsgHint.Show( er.Message);
                }
            }
        }
        private void LbJump_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BoxUser.UI.SingleMode singleMode = new UI.SingleMode();
            singleMode.Show();
            // Cleared before Close so that Window_Closing does not end the process now that
            // SingleMode is the open window.
            IsReallyExit = false;
            Close();
            WinSelf = null;
        }
        private void LbRemovUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (MsgHint.Show(MLanguage.Switch("是否确认删除该用户信息？", "Are you sure you want to delete this user information?"), MLanguage.Switch("删除", "Delete"), MessageBoxButton.OKCancel))
                {
                    // Deletion uses the typed combo text, so an edited name is passed to
                    // DeleteUser exactly as typed. The configuration is then saved and the list
                    // reloaded.
                    BasePublicLib.Data.ParamLoad.Init.DeleteUser(comboxUserName.Text);
                    pwdboxInput.Password = "";
                    BasePublicLib.Data.ParamLoad.Init.SaveUserConfigXmlDoc();
                    RefrushUserList();
                }
            }
            catch (Exception ewx)
            {
                MsgHint.Show(ewx.Message);
            }
        }
        private void UserLogonDone()
        {
            try
            {
                // Only empty or whitespace-only names are rejected here; the password may be
                // empty.
                if (comboxUserName.Text.Trim().Length > 0)
                {
                    FCMClient fcmclient = new FCMClient(BasePublicLib.Data.ParamLoad.Init.FileCloudHost, BasePublicLib.Data.ParamLoad.Init.FileCloudPort, BasePublicLib.Data.ParamLoad.Init.FileCloudToken, comboxUserName.Text,pwdboxInput.Password);
                    string logonname; string contract;
                    // Logon returns the login name and contract through out parameters; if it
                    // throws, the shared UserDoc is left untouched.
                    fcmclient.Logon(out logonname, out contract);

                    BoxUser.Business.UserDoc.Init.LoginName = logonname;
                    BoxUser.Business.UserDoc.Init.UserPassWord = pwdboxInput.Password;
                    BoxUser.Business.UserDoc.Init.Contract = contract;
                    BoxUser.Business.UserDoc.Init.FileCloudObj = fcmclient;
                    
                    string errorinfo = "";
                    // When the profile loads, the stored password is compared with the typed one,
                    // and the profile is rewritten only if they differ.
                    if (BoxUser.Business.UserDoc.Init.GetUserInfoXml(out errorinfo))
                    {
                        if (BoxUser.Business.UserDoc.Init.UserPassWord != pwdboxInput.Password)
                        {
                            BoxUser.Business.UserDoc.Init.UserPassWord = pwdboxInput.Password;
                            BoxUser.Business.UserDoc.Init.SaveUserInfoXml();
                        }
                    }
                    else
                    {
                        //无此文件，重新创建
                        if (errorinfo.Contains("Error[0107]"))
                        {
                            //创建文件
                            BoxUser.Business.UserDoc.Init = new BoxUser.Business.UserDoc();
                            // After an Error[0107] result, a fresh UserDoc replaces the shared
                            // instance and receives the logon results before being saved. Any
                            // other error stops the login at the message below and leaves this
                            // window open.
                            BoxUser.Business.UserDoc.Init.LoginName = logonname;
                            BoxUser.Business.UserDoc.Init.UserPassWord = pwdboxInput.Password;
                            BoxUser.Business.UserDoc.Init.Contract = contract;
                            BoxUser.Business.UserDoc.Init.FileCloudObj = fcmclient;
                            BoxUser.Business.UserDoc.Init.SaveUserInfoXml();
                            
                        }
                        else
                        {
                            MsgHint.Show(MLanguage.Switch("读取用户配置文件失败：\r\n","Failed to read user profile：\r\n") + errorinfo);
                            return;
                        }
                    }

                    BoxUser.UI.User.UserMainWin usrSingleMode = new BoxUser.UI.User.UserMainWin();
                    usrSingleMode.Show();
                    // With Keep Password unchecked, the box is cleared before the history is
                    // updated, so the account is remembered with an empty password. The main
                    // window has already received the real password through UserDoc.
                    if (chboxRemember.IsChecked == false)
                    {
                        pwdboxInput.Password = "";
                    }
                    BasePublicLib.Data.ParamLoad.Init.RefrushUserHisList(comboxUserName.Text, pwdboxInput.Password);
                    BasePublicLib.Data.ParamLoad.Init.SaveUserConfigXmlDoc();
                    IsReallyExit = false;
                    this.Close();
                    WinSelf = null;
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("用户名不能为空，请输入合法的用户名","The user name cannot be empty.\r\n Please enter a valid user name"));
                }
            }
            catch (Exception er)
            {
                // Socket errors become a localized network message; all other exceptions are
                // rethrown for the caller to display.
                if (er is System.Net.Sockets.SocketException)
                    throw new Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
                else
                    throw er;
            }
        }
        private void BtnWanLoad_Click(object sender, RoutedEventArgs e)
        {
            // Records how far login got so the catch can label the error. A value of 0 means the
            // network probe or UserLogonDone failed, and its message goes through
            // FileCloudInfoTranslate. A value of 10 means sign-in succeeded and the MQTT
            // connection failed.
            int state = 0;
            try
            {
                // NetRemote is given 3500; when it returns false, the login stops before any
                // sign-in attempt.
                if (!BoxUser.Business.NetCheck.NetRemote(3500))
                {
                    MsgHint.Show(MLanguage.Switch("网络异常，请检查网络设置！", "The network is abnormal, please check the network settings! "));
                    return;
                }
                UserLogonDone();
                state = 10;
                 BoxUser.Business.HmiCommV1.Init.ConnectMqttHost(BasePublicLib.Data.ParamLoad.Init.MqttHost);
                state = 20;
            }
            catch (Exception ewx)
            {
                if (state == 0)
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ewx.Message));
                if (state == 10)
                    MsgHint.Show("Mqtt服务器连接错误：" + ewx.Message);
                if (state == 20)
                    MsgHint.Show("物联网卡信息更新发送错误：" + ewx.Message);
            }
        }
        private void RecMinWin_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Rectangle).OpacityMask = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA2AFB0"));
        }
        private void RecMinWin_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Rectangle).OpacityMask = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        private void RecMinWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In the XAML, recUserName and recPassword share this handler and the hover handlers
            // with recMinWin.
            this.WindowState = WindowState.Minimized;
        }
        private void RecMaxWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
                this.WindowState = WindowState.Maximized;
        }
        private void RecCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void lbUserEnroll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BoxUser.UI.User.Enroll.UsrEnroll enroll = new BoxUser.UI.User.Enroll.UsrEnroll();
            // The login window is hidden while the modal registration dialog runs, and nothing
            // here shows it again after the dialog returns.
            this.Hide();
            enroll.ShowDialog();
        }
        private void LbFindPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BoxUser.UI.User.Enroll.UsrResetPwd pwdEnroll = new BoxUser.UI.User.Enroll.UsrResetPwd();
            // Uses the same hide-then-modal pattern as registration; this handler never makes the
            // window visible again.
            this.Hide();
            pwdEnroll.ShowDialog();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close that does not first clear IsReallyExit, such as the close rectangle,
            // terminates the whole process at once, including windows opened from here.
            if (IsReallyExit)
            {
                Environment.Exit(0);
            }
        }
    }
}
