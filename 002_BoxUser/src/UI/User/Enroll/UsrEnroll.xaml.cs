/*
 * Collects a new account's user name, password, phone or e-mail and two optional fields, validates
 * them, and asks the file cloud for a verification code through a freshly built FCMRegister. A
 * successful request stores the details in UserDoc.Init, sets IsVerify, locks the details grid and
 * starts a 300-tick countdown; the timer started on load drives it and unlocks everything when it
 * reaches zero. The register button validates the typed code and, only while IsVerify is set,
 * finishes registration on that same FCMRegister. On success the user document is rebuilt, saved
 * as XML, and the start window is shown again.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BasePublicLib.Data;
using BoxUser.Resource.ControlSelf;
using FileCloudClient;
using BoxUser.Business;
using System.Windows.Interop;
namespace BoxUser.UI.User.Enroll
{
    /// <summary>
    /// 用户注册窗口
    /// </summary>
    public partial class UsrEnroll : Window
    {
        #region 修改日期：2016.06.30
        
        /// <summary>
        /// 构造函数
        /// </summary>
        public UsrEnroll()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes to the named controls, which exist
            // only once that call has built them; the English branch also retitles the header text
            // box.
            LanguangeHint();
        }
        #endregion

        #region 成员变量

        /// <summary>
        ///文件云客户端用户帐号注册器
        /// </summary>
        FCMRegister cloudregister;
        #endregion

        #region 修改日期:2016.05.24

        /// <summary>
        /// Created and started once in Window_Loaded; its ticks only change anything while IsVerify
        /// is set and Daojishi is above zero, so ticks before a code is requested do nothing.
        /// </summary>
        SecondTimer timer;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new SecondTimer(this);
            timer.Tick += new EventHandler<EventArgs>(timer1_Tick);
            timer.Start();
            // Hidden rather than Collapsed, so the countdown label keeps its place and just
            // reappears when a code is sent.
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
            // Closing this window hands control back to the shared start window, the same exit
            // taken after a successful registration.
            StartWindow.WinSelf.Show();
        }
        /// <summary>
        /// 窗口移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so the empty catch keeps
                // a quick click from surfacing an error; the header rectangle routes here too.
                this.DragMove();
            }
            catch { }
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
                // Checks run as empty, byte length, first character, then every character; the
                // first failure throws a localized message that BtnVerCode_Click shows.
                if (strchk.Length >= 1)
                {
                    // The limit is in UTF-8 bytes, not characters: a Chinese character takes 3
                    // bytes, so 13 of them (39 bytes) pass and 14 (42 bytes) fail, while 39 ASCII
                    // letters pass and 40 fail.
                    int intlength = Encoding.UTF8.GetByteCount(strchk);
                    if (intlength < 40)
                    {
                        char[] chararry = strchk.ToCharArray();
                        int a = chararry[0];
                        // Code units 48 to 57 are the ASCII digits, so "1abc" is rejected here
                        // while "a1bc" goes on.
                        if (48 <= a && a <= 57)
                        {
                            throw new Exception(MLanguage.Switch("用户名首字符不能是数字，请重新编辑", "The first character of username cannot be a number. Please edit it again"));
                        }
                        foreach (char ch in chararry)
                        {
                            int Asiccode = ch;
                            // Accepts ASCII digits, A to Z, a to z, and code units 19968 to 40869,
                            // which the message calls Chinese characters; "张三abc" passes, while
                            // "bob_1" throws at the underscore and a space throws too.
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
                else
                {
                    throw new Exception(MLanguage.Switch("用户名不能为空", "The username cannot be empty"));
                }
            }
            catch (Exception ex)
            {
                // Passes the validation message on to the caller, whose catch displays it.
                throw ex;
            }
        }

        /// <summary>
        /// 检查密码
        /// </summary>
        private void PwdCheckde()
        {

            string pwd = pbxPwd.Password;
            string repwd = pbxPwdAgain.Password;
            // Mismatch is tested before length, so "ab" against "abc" reports the mismatch, not
            // the short length.
            if (pwd != repwd)
            {
                throw new Exception(MLanguage.Switch("两次密码输入不相同！", "Two password input is not the same!"));
            }
            // Accepts 3 to 16 ASCII letters or digits: "abc" passes, "ab" fails on length, and
            // "pass word" fails on the space.
            if (pwd.Length >= 3)
            {
                if (pwd.Length <= 16)
                {
                    System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");
                    if (Regex.IsMatch(pwd))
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
        /// 检查手机号码
        /// </summary>
        /// <param name="strchk"></param>
        private void PhoneCheckde(string strchk)
        {
            // Any value containing @ counts as an e-mail and gets no further check here; otherwise
            // it must be 5 to 30 digits, so "13800000000" passes, "1234" is too short and "+86123"
            // fails on the plus sign.
            if (!strchk.Contains("@"))
            {
                if (strchk.Length >= 5)
                {
                    if (strchk.Length <= 30)
                    {
                        System.Text.RegularExpressions.Regex Regex = new System.Text.RegularExpressions.Regex("[^0-9]");
                        if (Regex.IsMatch(strchk))
                        {
                            throw new Exception(MLanguage.Switch("手机号码只允许为数字，请重新编辑", "Mobile phone Numbers are allowed to be Numbers only. Please edit them again"));
                        }
                    }
                    else
                    {
                        throw new Exception(MLanguage.Switch("手机号码长度不能大于30位，请重新编辑", "The length of the mobile phone number should not be more than 30 digits,\r\n please re-edit"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("手机号码长度不能小于5位，请重新编辑", "The length of mobile phone number should not be less than 5 digits.\r\n  Please re-edit"));
                }
            }
        }
        /// <summary>
        /// 检查名称
        /// </summary>
        /// <param name="strchk"></param>
        private void DocSaveCheckde(string strchk)
        {
            // Used for the optional company and name fields, so an empty string passes; any of the
            // listed characters throws.
            if (strchk.Contains("<") || strchk.Contains(">") || strchk.Contains("{") || strchk.Contains("}") || strchk.Contains(",") || strchk.Contains(";") || strchk.Contains("\""))
            {
                throw new Exception(MLanguage.Switch("字符串包含不合法字符“< > { } ; ,”，请重新编辑", "The string contains the illegal character \" < > { }; \", please re-edit"));
            }
        }
        /// <summary>
        /// 检查验证码
        /// </summary>
        /// <param name="strchk"></param>
        private void VCodeCheckde(string strchk)
        {
            // Accepts 4 to 8 digits: "12345" passes, "123" fails on length, "12a4" fails on the
            // letter.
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
                lbUserName.Content = "用户名：";
                lbPwd.Content = "密码：";
                lbPwdAgain.Content = "再次输入密码：";
                lbPhone.Content = "手机/邮箱：";
                lbCompany.Content = "公司：";
                lbperName.Content = "姓名：";
                lbVerifiCode.Content = "验证码：";
                btnVerCode.Content = "发送验证码";
                btnEnroll.Content = "用户注册";
                lbXuantian1.Content = "*选填";
                lbXuantian2.Content = "*选填";
            }
            else
            {
                lbUserName.Content = "Username：";
                lbPwd.Content = "Password：";
                lbPwdAgain.Content = "Password again：";
                lbPhone.Content = "Telphone/Email：";
                lbCompany.Content = "Company：";
                lbperName.Content = "Name：";
                lbVerifiCode.Content = "VerifyCode：";
                btnVerCode.Content = "Get VerifyCode";
                btnEnroll.Content = "Register";
                lbXuantian1.Content = "*Optional";
                lbXuantian2.Content = "*Optional";
                txEnroll.Text = "Register";
            }
        }
        #endregion

        #region 修改日期:2016.05.24
        /// <summary>
        /// Set only after a code request succeeds; cleared when the countdown reaches zero or the
        /// server reports [0010]; BtnEnroll_Click acts only while it is true.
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

                // All checks run before any network call, and the first that throws skips the rest
                // and goes straight to the catch below.
                NameChecked(tbxUserName.Text);
                PwdCheckde();
                PhoneCheckde(tbxPhone.Text);
                DocSaveCheckde(tbxCompany.Text);
                DocSaveCheckde(tbxPerName.Text);


                //用户名  密码  手机号码（邮箱账号）
                cloudregister = new FCMRegister(ParamLoad.Init.FileCloudHost, ParamLoad.Init.FileCloudPort, ParamLoad.Init.FileCloudToken);
                // The object that sent Register is kept in cloudregister because BtnEnroll_Click
                // calls RegisterVCode on it; each new request replaces it.
                cloudregister.Register(tbxUserName.Text, tbxPhone.Text, pbxPwd.Password);

                //基础信息保存
                UserDoc.Init.LoginName = tbxUserName.Text;
                // The shared UserDoc.Init holds these values until registration ends;
                // BtnEnroll_Click reads LoginName and UserPassWord back from it to build the
                // FCMClient.
                UserDoc.Init.UserPassWord = pbxPwd.Password;
                UserDoc.Init.Contract = tbxPhone.Text;
                UserDoc.Init.Company = tbxCompany.Text;
                UserDoc.Init.PersonName = tbxPerName.Text;
                UserDoc.Init.DefaultList.Clear();
                IsVerify = true;

                // Restarts the countdown even if an earlier one was running, and disables the grid
                // so the submitted details cannot be edited while the code is pending.
                Daojishi = 300;
                lbDaojishi.Visibility = Visibility.Visible;
                gridUserinfo.IsEnabled = false;
               
                
                MsgHint.Show(MLanguage.Switch("验证码发送成功，请于5分钟内完成验证", "The verification code has been sent successfully.\r\n Please complete the verification within 5 minutes"));
            }
            catch (Exception ex)
            {
                // Validation failures and server errors both pass through FileCloudInfoTranslate
                // before display.
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
            }

        }

        /// <summary>
        /// Remaining countdown ticks; the label starts at 300 and each successful code request
        /// resets it to 300.
        /// </summary>
        int Daojishi = 300;
        /// <summary>
        /// 倒计时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer1_Tick(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the body on the window's thread, so the label and grid can be
            // changed from the Tick handler whatever thread raises it.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // From 300 it takes 300 active ticks to reach 0; on the tick that lands on 0 the
                // label hides, IsVerify clears and the grid unlocks, and later ticks do nothing.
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
        /// 用户注册按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnEnroll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The code's format is checked before any server call, and its message is shown as
                // is, without FileCloudInfoTranslate.
                VCodeCheckde(nbxVerifiCode.Text);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                return;
            }
            try
            {
                // While IsVerify is false no valid request exists, so cloudregister is never
                // touched and the user is told to verify first.
                if (IsVerify)
                {
                    cloudregister.RegisterVCode(nbxVerifiCode.Text);
                    // Built before UserDoc.Init is replaced, so it takes the name and password
                    // stored when the code was sent; the grid stayed disabled, so they still match
                    // the text boxes.
                    FCMClient fc = new FCMClient(ParamLoad.Init.FileCloudHost, ParamLoad.Init.FileCloudPort, ParamLoad.Init.FileCloudToken, UserDoc.Init.LoginName, UserDoc.Init.UserPassWord);
                    //用户信息保存初始化
                    UserDoc.Init = new UserDoc();
                    // The new UserDoc starts empty, so only these fields and the client are saved
                    // by SaveUserInfoXml.
                    UserDoc.Init.FileCloudObj = fc;
                    UserDoc.Init.LoginName = tbxUserName.Text;
                    UserDoc.Init.UserPassWord = pbxPwd.Password;
                    UserDoc.Init.Contract = tbxPhone.Text;
                    UserDoc.Init.Company = tbxCompany.Text;
                    UserDoc.Init.PersonName = tbxPerName.Text;
                    UserDoc.Init.SaveUserInfoXml();
                    MsgHint.Show(MLanguage.Switch("用户注册成功，请返回用户登录界面登录", "User registration is successful, \r\nplease return to the user login interface to log in"));
                    this.Close();
                    StartWindow.WinSelf.Show();
                }
                else
                {
                    MsgHint.Show(MLanguage.Switch("请先进行联系方式验证，再完成用户注册", "Please verify the phone before completing the user registration"));

                }
            }
            catch (Exception ex)
            {
                // A message containing "[0010]" ends the pending code the same way expiry does,
                // unlocking the details for a new request; other errors keep the code pending so
                // the user can retry.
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

        #endregion
    }
}
