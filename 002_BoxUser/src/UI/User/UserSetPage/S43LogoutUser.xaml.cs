/*
 * Deletes the user account in two actions. First the password is checked and a code is requested
 * with FileCloudObj.Logout; then the typed code is sent with LogoutVCode after a Yes/No
 * confirmation, and the process exits. IsVerCode and Daojishi hold the pending-code state, and
 * gridUserinfo is disabled while the 300-tick countdown runs. When the countdown expires, or the
 * service reports "[0010]", the grid is re-enabled so a new code can be requested.
 */
using BasePublicLib;
using BoxUser.Business;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.User.UserSetPage
{
    /// <summary>
    /// S43LogoutUser.xaml 的交互逻辑
    /// </summary>
    public partial class S43LogoutUser : Page
    {
        /// <summary>
        /// Created when nbxVerifiCode loads rather than in the constructor, and ticks for the rest
        /// of the page's life.
        /// </summary>
        private SecondTimer timer;

        /// <summary>
        /// 检查口令
        /// </summary>
        /// <param name="strchk"></param>
        private void PwdCheckde(string strchk)
        {
            // Same rule as the phone page: 3 to 16 ASCII letters or digits, so both "ab" and "a b
            // c" are rejected.
            if (strchk.Length < 3)
                throw new Exception(MLanguage.Switch(@"密码长度不能小于3位，请重新编辑", @"Password length must not be less than 3 bits"));
            if (strchk.Length > 16)
                throw new Exception(MLanguage.Switch(@"密码长度不能大于16位，请重新编辑", @"Password length must not be greater than 16 bits"));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"[^A-Za-z0-9]");
            if (r.IsMatch(strchk))
            {
                throw new Exception(MLanguage.Switch(@"用户密码只允许为大小写字母、数字，请重新编辑", @"User passwords are only allowed for upper and lower case letters and Numbers"));
            }
        }
        /// <summary>
        /// 检查验证码
        /// </summary>
        /// <param name="strchk"></param>
        private void VCodeCheckde(string strchk)
        {
            // Accepts 4 to 8 digits only; for example, "0042" passes and "42" fails on length.
            if (strchk.Length < 4)
                throw new Exception(MLanguage.Switch("验证码长度不符合规范，请重新填写", @"The length of verification code does not meet the specification"));
            if (strchk.Length > 8)
                throw new Exception(MLanguage.Switch("验证码长度不符合规范，请重新填写", @"The length of verification code does not meet the specification"));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"[^0-9]");
            if (r.IsMatch(strchk))
            {
                throw new Exception(MLanguage.Switch("验证码只允许为数字，请重新填写", @"Verification code are allowed to be Numbers only"));
            }
        }
        /// <summary>
        /// 语言适配
        /// </summary>
        private void LanguangeHint()
        {
            // All captions are set once from the constructor, so changing MLanguage later does not
            // relabel a page that is already open.
            if (MLanguage.IsChinese)
            {
                lbtitle.Content = "用户注销";
                lbhPwd.Content = "用户密码：";
                lbVerifiCode.Content = "验证码：";
                btnVerCode.Content = "发送验证码";
                btnLogOut.Content = "注销";
                btnBack.Content = "返回";
            }
            else
            {
                lbtitle.Content = "User logout";
                lbhPwd.Content = "User password：";
                lbVerifiCode.Content = "VerifyCode：";
                btnVerCode.Content = "Get VerifyCode";
                btnLogOut.Content = "Logout";
                btnBack.Content = "Back";
            }
        }

        /// <summary>
        /// IsVerCode is true from a successful code request until the countdown ends or a "[0010]"
        /// failure occurs; Daojishi is the remaining tick count.
        /// </summary>
        private Boolean IsVerCode = false;
        private Int32 Daojishi = 300;

        public S43LogoutUser()
        {
            InitializeComponent();
            LanguangeHint();
        }
        private void nbxVerifiCode_Loaded(object sender, RoutedEventArgs e)
        {
            //给定倒计时时间
            timer = new SecondTimer(this);
            timer.Tick += timer1_Tick;
            timer.Start();
            // The label stays hidden until a code is sent, even though the timer is already
            // running, because timer1_Tick does nothing while IsVerCode is false.
            lbDaojishi.Visibility = Visibility.Hidden;
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Marshals onto the UI thread. At 0 the code counts as expired and gridUserinfo is
            // unlocked.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (Daojishi > 0 && IsVerCode == true)
                {
                    Daojishi--;
                    lbDaojishi.Content = Daojishi;
                    if (Daojishi <= 0)
                    {
                        lbDaojishi.Visibility = Visibility.Hidden;
                        IsVerCode = false;
                        gridUserinfo.IsEnabled = true;
                    }
                }
            }));
        }
        /// <summary>
        /// 获取验证码点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnVerCode_Click(object sender, RoutedEventArgs e)
        {
            //控件输入校验
            try
            {
                // A format error is reported and stops the request before the service is
                // contacted.
                PwdCheckde(tbxPwd.Text);
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
            try
            {
                //判断密码是否正确
                if (tbxPwd.Text != UserDoc.Init.UserPassWord)
                {
                    MsgHint.Show(MLanguage.Switch("密码输入错误，请重新输入", @"User password error"));
                    return;
                }
                // The countdown and the lock on gridUserinfo are set only after this call returns;
                // if it throws, IsVerCode stays false.
                UserDoc.Init.FileCloudObj.Logout();
                //发送成功，开启计数器
                IsVerCode = true;
                Daojishi = 300;
                lbDaojishi.Visibility = Visibility.Visible;
                gridUserinfo.IsEnabled = false;
                MsgHint.Show(MLanguage.Switch("验证码已发送，请及时输入验证码完成验证", "The verification code has been sent, \r\n please enter the verification code in time to complete the verification"));
            }
            catch (Exception ce)
            {
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ce.Message));
            }
        }
        /// <summary>
        /// 点击注销按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLogOut_Click(object sender, RoutedEventArgs e)
        {
            //控件输入校验
            try
            {
                // The code's format is checked before IsVerCode, so a malformed code is reported
                // even when no code was requested.
                VCodeCheckde(nbxVerifiCode.Text);
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
            if (IsVerCode == false)
            {
                MsgHint.Show(MLanguage.Switch(@"请先验证联系方式", @"Please verify the phone number first"));
                return;
            }
            try
            {
                // Nothing is sent to the service unless the user answers Yes. Answering No returns
                // with the pending code and countdown unchanged.
                if (MsgHint.Show(MLanguage.Switch("请确认是否要注销该用户?\r\n 用户注销后与用户相关的一切资料都将清空，请慎重选择！", "Please confirm whether you want to log out the user? \r\n After users log out, all data related to users will be emptied, please choose carefully!"), "Warn", MessageBoxButton.YesNo) == true)
                {
                    UserDoc.Init.FileCloudObj.LogoutVCode(nbxVerifiCode.Text);
                    MsgHint.Show(MLanguage.Switch(@"用户信息已注销，请点击确定按钮退出应用程序", @"User information is logged out, please click ok to exit the application"));
                    // Ends the whole process with exit code 0 once the service has accepted the
                    // code and the message is dismissed.
                    System.Environment.Exit(0);
                }
                else
                {
                    return;//点击否，返回
                }
            }
            catch (Exception ce)
            {
                // A "[0010]" error ends the pending code: the countdown is zeroed, the label
                // hidden and gridUserinfo unlocked so a new code can be requested. Other errors
                // keep the current code usable.
                if (ce.Message.Contains("[0010]"))
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ce.Message) +
                        MLanguage.Switch("\r\n请重新获取验证码。", "\r\nPlease retrieve the mobile phone verification code"));
                    IsVerCode = false;
                    Daojishi = 0;
                    lbDaojishi.Visibility = Visibility.Hidden;
                    gridUserinfo.IsEnabled = true;
                }
                else
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ce.Message));
                }
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {//页面关闭时，直接获取错误的短信验证码提交服务器，避免下次进入页面无需就行再次获取验证码
            // Runs whenever the page becomes hidden while a code is pending; any service error is
            // ignored.
            if (IsVerCode == true && !IsVisible)
            {
                try
                {
                    UserDoc.Init.FileCloudObj.LogoutVCode("1111111");
                }
                catch
                { }
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Back only asks the user page to refresh, and a failure is shown rather than
                // thrown.
                S04UserInfo.WinSelf.RefreshPageContent();
            }
            catch (Exception el)
            {
                MsgHint.Show(el.Message);
            }
        }
    }

}
