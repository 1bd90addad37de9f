/*
 * Resets a password in two steps: it validates the account identifier (user name, phone or e-mail)
 * and the new password, then calls ResetPassword on a new FCMRegister to send a verification code,
 * and later submits the code with ResetPasswordVCode on that same object. IsVerify, Daojishi and
 * the timer started on load work as in the registration window: a successful request locks the
 * inputs and starts a 300-tick countdown that unlocks them at zero. The [0010] error also ends the
 * pending code. Closing the window while IsVerify is set sends a fixed code and ignores the
 * result.
 */
using System.Windows;
using System.Windows.Input;
using BasePublicLib.Data;
using FileCloudClient;
using BoxUser.Business;
using BoxUser.Resource.ControlSelf;
using System;
using System.Text;
namespace BoxUser.UI.User.Enroll
{
    /// <summary>
    /// 用户重置密码窗口
    /// </summary>
    public partial class UsrResetPwd : Window
    {

        #region 修改日期:2016.07.06
        /// <summary>
        /// 构造函数
        /// </summary>
        public UsrResetPwd()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it sets text on the named controls that
            // call creates.
            LanguangeHint();
        }
        #endregion

        #region 修改日期:2016.05.24
        /// <summary>
        /// 窗口移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// Started once on load; ticks only change anything while a code is pending and Daojishi is
        /// above zero.
        /// </summary>
        SecondTimer timer;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new SecondTimer(this);
            timer.Tick += new EventHandler<EventArgs>(timer1_Tick);
            timer.Start();
            lbDaojishi.Visibility = Visibility.Hidden;
        }
        #endregion

        #region 修改日期:2016.05.24

                /// <summary>
        /// 关闭窗口按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            // Closing returns to the shared start window; Window_Closed still runs as part of
            // Close.
            StartWindow.WinSelf.Show();
        }
        #endregion

        #region 修改日期:2016.06.06
        /// <summary>
        /// 检查用户名
        /// </summary>
        /// <param name="strchk"></param>
        private void NameChecked(string strchk)
        {
            try
            {
                if (strchk.Length >= 1)
                {
                    // An identifier with @ is judged as an e-mail: every @ is removed and the rest
                    // handed to StringFormat.IsEnglishName02, and a false result rejects it; the
                    // byte-length and character checks below cover only other identifiers.
                    if (strchk.Contains("@"))
                    {
                        if (!StringFormat.IsEnglishName02(strchk.Replace("@", "")))
                        {
                            throw new Exception(MLanguage.Switch("邮箱格式不规范，请重新编辑", "Email format is not standard, please edit again")); ;
                        }
                    }
                    else
                    {
                        // Unlike registration there is no first-character digit test, so an
                        // all-digit phone number passes; the limit is still under 40 UTF-8 bytes,
                        // with 3 bytes per Chinese character.
                        int intlength = Encoding.UTF8.GetByteCount(strchk);
                        if (intlength < 40)
                        {
                            char[] chararry = strchk.ToCharArray();
                            foreach (char ch in chararry)
                            {
                                int Asiccode = ch;
                                if ((48 <= Asiccode && Asiccode <= 57)
                                    || (65 <= Asiccode && Asiccode <= 90)
                                    || (97 <= Asiccode && Asiccode <= 122)
                                    || (19968 <= Asiccode && Asiccode <= 40869))
                                {
                                    continue;
                                }
                                else
                                {
                                    throw new Exception(MLanguage.Switch("用户名只允许为字母、数字、及汉字，请重新编辑", "The username is only allowed for letters, Numbers and Chinese characters. Please edit it again"));
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(MLanguage.Switch("用户名长度不能大于40个字节", "The length of the username must not be greater than 40 bytes"));
                        }
                    }

                }
                else
                {
                    throw new Exception(MLanguage.Switch("用户名不能为空", "The username cannot be empty"));
                }
            }
            catch (Exception ex)
            {
                // Hands the validation message to BtnVerCode_Click's catch for display.
                throw ex;
            }
            }
        /// <summary>
        /// 检查密码
        /// </summary>
        /// <param name="strchk"></param>
        private void PwdCheckde(string strchk)
        {
           
            // The new password comes from a single text box with no second entry, and must be 3 to
            // 16 ASCII letters or digits: "abc1" passes, "ab" and "a-b-c" fail.
            if (strchk.Length >= 3)
            {
                if (strchk.Length <= 16)
                {
                    System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");

                    if (Regex.IsMatch(strchk))
                    {
                        throw new Exception(MLanguage.Switch("用户密码只允许为大小写字母、数字，请重新编辑", "User password is only allowed for upper and lower case letters, Numbers, please re-edit"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("密码长度不能大于16位，请重新编辑", "Password length cannot be more than 16 bits, please edit again"));
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("密码长度不能小于3位，请重新编辑", "Password length must not be less than 3 digits. Please re-edit"));
            }
        }
        /// <summary>
        /// 检查验证码
        /// </summary>
        /// <param name="strchk"></param>
        private void VCodeCheckde(string strchk)
        {
            // Accepts 4 to 8 digits, for example "12345"; "123" and "12a4" are rejected.
            if (strchk.Length >= 4 && strchk.Length <= 8)
            {
                System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex("[^0-9]");

                if (Regex.IsMatch(strchk))
                {
                    throw new Exception(MLanguage.Switch("验证码只允许为数字，请重新填写", "The verification code is only allowed to be a number,please re-edit"));
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("验证码长度不符合规范，请重新填写", "The length of verification code is not in conformity with the specification,\r\n please fill in again"));
            }
        }
        /// <summary>
        /// 语言提示切换
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbUserName.Content = "用户名/手机/邮箱：";
                lbPwd.Content = "新密码：";
                lbVerifiCode.Content = "验证码：";
                btnVerCode.Content = "发送验证码";
                btnReset.Content = "重置密码";
            }
            else
            {
                lbUserName.Content = "Username/Telphone/Email：";
                lbPwd.Content = "New Password：";
                lbVerifiCode.Content = "VerifyCode：";
                btnVerCode.Content = "Get VerifyCode";
                btnReset.Content = "Reset Password";
            }
        }
        #endregion

        #region 成员变量

        /// <summary>
        ///文件云客户端用户帐号注册器，不能复用，
        /// </summary>
         FCMRegister cloudRegister;
        
        #endregion

         #region 修改日期:2016.05.24
         /// <summary>
         /// True only between a successful code request and the countdown reaching zero or a [0010]
         /// error; it gates BtnReset_Click and Window_Closed.
         /// </summary>
         private bool IsVerify = false;
        /// <summary>
        /// 发送验证码按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnVerCode_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                //两处信息  用户名 密码
                 NameChecked(tbxUserName.Text);
                // Both checks must pass before an FCMRegister is created, so a rejected input
                // leaves the previous cloudRegister and IsVerify as they were.
                PwdCheckde(tbxPwd.Text);
                cloudRegister = new FCMRegister(ParamLoad.Init.FileCloudHost, ParamLoad.Init.FileCloudPort, ParamLoad.Init.FileCloudToken);
                // This call sends the identifier and new password and requests the code; if it
                // throws, IsVerify and the countdown below stay unchanged.
                cloudRegister.ResetPassword(tbxUserName.Text, tbxPwd.Text);
                IsVerify = true;
               

                Daojishi = 300;
                lbDaojishi.Visibility = Visibility.Visible;
                // Locks the identifier and password while the code is pending, so what was sent
                // cannot be edited; the countdown or a [0010] error unlocks it.
                gridUserinfo.IsEnabled = false;
                
                MsgHint.Show(MLanguage.Switch("验证码发送成功，请于5分钟内完成验证", "The verification code has been sent successfully. \r\nPlease complete the verification within 5 minutes"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
            }

        }
        /// <summary>
        /// Remaining countdown ticks, reset to 300 by each successful code request.
        /// </summary>
        int Daojishi = 300;
        /// <summary>
        /// 计时器  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer1_Tick(object sender, EventArgs e)
        {
            // Marshals the countdown update onto the window's thread so the label and grid can be
            // touched safely from the tick.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Counts 300 down to 0 only while a code is pending; at 0 it hides the label,
                // clears IsVerify and re-enables the inputs.
                if (Daojishi > 0 && IsVerify)
                {
                    Daojishi--;
                    lbDaojishi.Content = Daojishi;

                    if (Daojishi <= 0)
                    {
                        lbDaojishi.Visibility = Visibility.Hidden;
                        IsVerify = false;
                        gridUserinfo.IsEnabled = true;
                    }
                    
                }

            }));

        }
        /// <summary>
        /// 重置密码按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A malformed code is rejected locally with its message shown untranslated, and
                // nothing is sent.
                VCodeCheckde(nbxVerifiCode.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                return;
            }
            try
            {
                
                // Without a pending request cloudRegister is not used and the user is asked to
                // request a code first.
                if (IsVerify)
                {

                    cloudRegister.ResetPasswordVCode(nbxVerifiCode.Text);
                    MsgHint.Show(MLanguage.Switch("重置密码成功，请返回用户登录界面登录", "Reset password successfully,\r\n please return to the user login interface to log in"));
                    this.Close();
                    StartWindow.WinSelf.Show();
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("请先进行联系方式验证，再完成密码重置", "Please verify the phone before resetting the password"));
                   
                }
            }
            catch (Exception ex)
            {
                // "[0010]" in the message ends the pending code like expiry; other errors keep it
                // pending for another attempt.
                if (ex.Message.Contains("[0010]"))
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message) + MLanguage.Switch("\r\n请重新获取验证码。", "\r\nPlease retrieve the mobile phone verification code"));
                    IsVerify = false;
                    Daojishi = 0;
                    lbDaojishi.Visibility = Visibility.Hidden;
                    gridUserinfo.IsEnabled = true;
                }
                else
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
                }
            }
        }
        /// <summary>
        /// 当窗口关闭的时候，如果获取验证码成功，先登陆再注销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // IsVerify is not cleared after a successful ResetPasswordVCode, so this also runs
            // when BtnReset_Click closes the window.
            if (IsVerify)
            {
                try
                {
                    // Sends a fixed code on the object from the last request; any exception is
                    // swallowed so closing always completes.
                    cloudRegister.ResetPasswordVCode("1111111");
                }
                catch { }
            }
        }
        #endregion



    }
}
