/*
 * Runs a three-step phone-number change. Step 1 checks the typed password against
 * UserDoc.Init.UserPassWord and checks the new number's format. Step 2 requests and submits a code
 * for the old number through UserDoc.Init.FileCloudObj. Step 3 submits the new number's code, then
 * stores and saves the number. SelectStep is the shared state: setting it swaps the visible step
 * grid, and the timer, buttons and close handlers all move it. Two 300-tick countdowns limit each
 * code, and the validation helpers throw localized exceptions that the click handlers catch and
 * show.
 */
using BasePublicLib;
using BoxUser.Business;
using BoxUser.UI.User;
using BoxUser.UI.User.UserSetPage.S04User;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.User.UserSetPage
{
    /// <summary>
    /// S42ModifyPhone.xaml 的交互逻辑
    /// </summary>
    public partial class S42ModifyPhone : Page
    {
        /// <summary>
        /// Created in Page_Loaded; its Tick drives both countdowns for as long as the page lives.
        /// </summary>
        private SecondTimer timer;

        /// <summary>
        /// Starts at 0, so the first assignment of 1 in Page_Loaded counts as a change and shows
        /// gridS01.
        /// </summary>
        short _selectstep = 0;
        /// <summary>
        /// 当前操作步骤
        /// </summary>
        public short SelectStep
        {
            get { return _selectstep; }
            set
            {
                // Grids are switched only on a real change, so assigning the current step again
                // leaves the view and btnVerCode as they are. Values outside 1 to 3 are still
                // stored but switch nothing.
                if (_selectstep != value)
                {
                    switch (value)
                    {
                        case 1:
                            GridShowStep(1);
                            break;
                        case 2:
                            GridShowStep(2);
                            // Re-entering step 2 re-enables the code button that BtnVerCode_Click
                            // disabled, so a new old-phone code can be requested after falling
                            // back.
                            btnVerCode.IsEnabled = true;
                            break;
                        case 3:
                            GridShowStep(3);
                            break;
                    }
                }
                _selectstep = value;
            }
        }
        /// <summary>
        /// Hides all three step grids and then shows only the one for No; any other number leaves
        /// all of them hidden.
        /// </summary>
        private void GridShowStep(int No)
        {
            gridS01.Visibility = Visibility.Hidden;
            gridS02.Visibility = Visibility.Hidden;
            gridS03.Visibility = Visibility.Hidden;
            switch (No)
            {
                case 1:
                    gridS01.Visibility = Visibility.Visible;
                    break;
                case 2:
                    gridS02.Visibility = Visibility.Visible;
                    break;
                case 3:
                    gridS03.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 检查口令
        /// </summary>
        /// <param name="strchk"></param>
        private void PwdCheckde(string strchk)
        {
            // Accepts 3 to 16 characters, all ASCII letters or digits. An empty string fails the
            // length test, and "abc_1" fails the pattern because the regex finds the underscore.
            if (strchk.Length < 3)
                throw new Exception(MLanguage.Switch(@"密码长度不能小于3位，请重新编辑", @"Password length must not be less than 3 bits"));
            if (strchk.Length > 16)
                throw new Exception(MLanguage.Switch(@"密码长度不能大于16位，请重新编辑",@"Password length must not be greater than 16 bits"));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"[^A-Za-z0-9]");
            if (r.IsMatch(strchk))
            {
                throw new Exception(MLanguage.Switch(@"用户密码只允许为大小写字母、数字，请重新编辑", @"User passwords are only allowed for upper and lower case letters and Numbers"));
            }
        }
        /// <summary>
        /// 检查手机号码
        /// </summary>
        /// <param name="strchk"></param>
        private void PhoneCheckde(string strchk)
        {
            // Requires exactly 11 characters, all digits. For example, 12 digits fail here, and 11
            // characters containing a '-' fail the regex below.
            if (strchk.Length != 11)
                throw new Exception(MLanguage.Switch(@"手机号码长度不等于11位，请重新编辑", @"The length of the mobile phone number is not equal to 11 characters. Please edit it again"));
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"[^0-9]");
            if (r.IsMatch(strchk))
            {
                throw new Exception(MLanguage.Switch(@"手机号码只允许为数字，请重新编辑", @"Telphone are allowed to be Numbers only"));
            }
        }
        /// <summary>
        /// 检查验证码
        /// </summary>
        /// <param name="strchk"></param>
        private void VCodeCheckde(string strchk)
        {
            // Allows 4 to 8 digits: "123" is too short, "123456789" is too long, and "12a4" fails
            // the digit pattern.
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
            // Sets the captions for all three steps at once, so grids that are hidden now already
            // show the chosen language.
            if (MLanguage.IsChinese)
            {
                lbtitle01.Content = "第一步：  手机重置信息输入";
                lbPwd.Content = "用户密码：";
                lbPhoneNew.Content = "新手机号码：";
                btnNext01.Content = "下一步";
                btnCancel01.Content = "取消";

                lbtitle02.Content = "第二步：验证原手机号码";
                lbhPhoneOld.Content = "原手机号码：";
                lbVerifiCode.Content = "验证码：";
                btnVerCode.Content = "手机验证";
                btnNext02.Content = "下一步";
                btnCancel02.Content = "取消";

                lbtitle03.Content = "第三步：验证新手机号码";
                lbhPhoneNew.Content = "新手机号码：";
                lbVerifiCodeNew.Content = "验证码：";
                btnFinish.Content = "完成";
                btnCancel03.Content = "取消";
            }
            else
            {
                lbtitle01.Content = "Step one: TelPhoneInfo reset input";
                lbPwd.Content = "User password：";
                lbPhoneNew.Content = "New telphone：";
                btnNext01.Content = "Next";
                btnCancel01.Content = "Cancel";

                lbtitle02.Content = "Step 2: Verify the old telphone";
                lbhPhoneOld.Content = "Old telphone：";
                lbVerifiCode.Content = "VerifyCode：";
                btnVerCode.Content = "Get VerifyCode";
                btnNext02.Content = "Next";
                btnCancel02.Content = "Cancel";

                lbtitle03.Content = "Step 3: Verify the new telphone";
                lbhPhoneNew.Content = "New telphone：";
                lbVerifiCodeNew.Content = "VerifyCode：";
                btnFinish.Content = "Complete";
                btnCancel03.Content = "Cancel";
            }
        }

        /// <summary>
        /// True while a code for the old number has been requested and not yet accepted or expired.
        /// It gates the old-phone countdown and step 2's Next button.
        /// </summary>
        private Boolean IsVerCode = false;
        /// <summary>
        /// Remaining ticks of the old-phone and new-phone countdowns. Each is reset to 300 when its
        /// code phase starts and set to 0 to stop it.
        /// </summary>
        private Int32 DaojishiOld = 300;
        private Int32 DaojishiNew = 300;

      
        public S42ModifyPhone()
        {
            InitializeComponent();
            LanguangeHint();
            // Unloaded is the event that voids a pending new-phone code when the page goes away.
            Unloaded += Page_Unloaded;
        }
        /// <summary>
        /// 添加加载完成事件，将定时器开始，防止发送验证码不显示倒计时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Shows the currently stored number as the old phone before the user starts.
            lbPhoneOld.Content = UserDoc.Init.Contract;

            //给定倒计时时间
            SelectStep = 1;
            // The timer starts right away but counts nothing until a code is sent, because each
            // branch in timer1_Tick is gated by IsVerCode or SelectStep. The countdown labels stay
            // hidden until then.
            timer = new SecondTimer(this);
            timer.Tick += timer1_Tick;
            timer.Start();
            lbDaojishiNew.Visibility = Visibility.Hidden;
            lbDaojishiOld.Visibility = Visibility.Hidden;
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the body on the page's UI thread, so labels and SelectStep
            // can be changed whichever thread raises Tick.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Old-phone countdown: 300 ticks after BtnVerCode_Click it reaches 0, hides its
                // label, clears IsVerCode and sends the user back to step 1 to start over.
                if (DaojishiOld > 0 && IsVerCode == true)
                {
                    DaojishiOld--;
                    lbDaojishiOld.Content = DaojishiOld;
                    if (DaojishiOld <= 0)
                    {
                        lbDaojishiOld.Visibility = Visibility.Hidden;
                        IsVerCode = false;
                        SelectStep = 1;
                    }
                }
                // The new-phone countdown runs only while on step 3, so leaving step 3 pauses it
                // at its current value.
                if (DaojishiNew > 0 && SelectStep == 3)
                {
                    DaojishiNew--;
                    lbDaojishiNew.Content = DaojishiNew;
                    if (DaojishiNew <= 0)
                    {
                        lbDaojishiNew.Visibility = Visibility.Hidden;
                        SelectStep = 1;
                    }
                }
            }));
        }
        private void BtnNext01_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order: password format, then the stored-password comparison, then
                // the new number's format. The first failure stops here, and step 2 is shown only
                // when all pass.
                PwdCheckde(tbxPwd.Text);
                //判断密码是否正确
                if (tbxPwd.Text != UserDoc.Init.UserPassWord)
                {
                    MsgHint.Show(MLanguage.Switch("密码输入错误，请重新输入", @"User password error"));
                    return;
                }
                PhoneCheckde(nbxPhoneNew.Text);
                SelectStep = 2;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }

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
               
                //判断密码是否正确
                if (tbxPwd.Text != UserDoc.Init.UserPassWord)
                {
                    MsgHint.Show(MLanguage.Switch("用户密码错误，请重新输入", @"User password error"));
                    return;
                }
                // If this call throws, the catch shows its message and no countdown starts, so
                // IsVerCode stays false.
                UserDoc.Init.FileCloudObj.ResetPhone(nbxPhoneNew.Text);
                //发送成功，开启计数器
                IsVerCode = true;
                DaojishiOld = 300;
                lbDaojishiOld.Visibility = Visibility.Visible;

                // Stays disabled until the SelectStep setter re-enters step 2, which blocks
                // repeated requests during the countdown.
                btnVerCode.IsEnabled = false;
                MsgHint.Show(MLanguage.Switch("原手机验证码已发送，请及时输入验证码完成密码重置", "The original mobile phone verification code has been sent,\r\n please enter the verification code in time to reset the password"));
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
        }

        /// <summary>
        /// 点击下一步按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNext02_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first try checks only local preconditions and input, and the second talks to
                // the service. A service error therefore leaves the step 2 state and its countdown
                // untouched.
                if (IsVerCode == false)
                {
                    MsgHint.Show(MLanguage.Switch(@"请先验证原手机号码", @"Please verify the original phone number first"));
                    return;
                }
                VCodeCheckde(nbxVerifiCode.Text);
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
            try
            {
                // Once the service accepts the code, zeroing DaojishiOld stops the old-phone
                // countdown, and the new-phone countdown restarts at 300 on step 3.
                UserDoc.Init.FileCloudObj.ResetPhoneOldVCode(nbxVerifiCode.Text);
                IsVerCode = false;
                DaojishiOld = 0;
                lbDaojishiOld.Visibility = Visibility.Hidden;
                SelectStep = 3;
                DaojishiNew = 300;
                lbDaojishiNew.Visibility = Visibility.Visible;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
        }
        /// <summary>
        /// 点击完成按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFinish_Click(object sender, RoutedEventArgs e)
        {
            //控件输入校验
            try
            {

                VCodeCheckde(nbxVerifiCodeNew.Text);
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
                return;
            }
            try
            {
                // On success, zeroing DaojishiNew stops the timer and keeps Page_Unloaded from
                // voiding a code that has been used. The new number is then stored in UserDoc.Init
                // and saved before the user page is refreshed.
                UserDoc.Init.FileCloudObj.ResetPhoneNewVCode(nbxVerifiCodeNew.Text);
                DaojishiNew = 0;
                UserDoc.Init.Contract = nbxPhoneNew.Text;
                UserDoc.Init.SaveUserInfoXml();
                MsgHint.Show(MLanguage.Switch(@"重置手机号码成功", @"Reset Telphone successfully"));
                S04UserInfo.WinSelf.RefreshPageContent();
            }
            catch (Exception ce)
            {
                    // Any failure clears the old-phone verification and returns to step 2, where
                    // btnVerCode is enabled again and the new-phone countdown pauses.
                    IsVerCode = false;
                    SelectStep = 2;
                // A message containing "[0010]" goes further: the new-phone countdown is dropped
                // and the flow restarts at step 1.
                if (ce.Message.Contains("[0010]"))
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ce.Message) +
                        MLanguage.Switch("\r\n请重头开始操作。", "\r\nPlease start again"));
                    DaojishiNew = 0;
                    lbDaojishiNew.Visibility = Visibility.Hidden;
                    SelectStep = 1;
                }
                else
                {
                    MsgHint.Show(MLanguage.FileCloudInfoTranslate(ce.Message));
                }
            }
        }
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {//页面关闭时，直接获取错误的短信验证码提交服务器，避免下次进入页面无需就行再次获取验证码
            // Acts only when the page is hidden while an old-phone code is pending on step 2.
            // IsVisible is read from the page rather than from e, and errors are swallowed because
            // the user is already leaving.
            if (IsVerCode == true && !IsVisible)
            {
                if (SelectStep == 2)
                {
                    try
                    {
                        UserDoc.Init.FileCloudObj.ResetPhoneOldVCode("1111111");
                        IsVerCode = false;
                    }
                    catch
                    { }
                }
            }
        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {//页面关闭时，第三步的新手机验证码同样作废
            // Voids only a new-phone code that is still counting down on step 3; zeroing
            // DaojishiNew keeps this from running twice.
            if (SelectStep == 3 && DaojishiNew > 0)
            {
                try
                {
                    UserDoc.Init.FileCloudObj.ResetPhoneNewVCode("1111111");
                    DaojishiNew = 0;
                }
                catch
                { }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancel does no cleanup of its own; it only asks S04UserInfo.WinSelf to refresh
                // and shows any failure.
                S04UserInfo.WinSelf.RefreshPageContent();
            }
            catch (Exception el)
            {
                MsgHint.Show(el.Message);
            }
        }
    }
}
