/*
 * The security settings menu of the user page: opens the change of the bound phone number and the
 * account cancellation in the user page's frame.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User.UserSetPage
{
    /// <summary>
    /// S40UserSecurity.xaml 的交互逻辑
    /// </summary>
    public partial class S40UserSecurity : Page
    {
        private void LanguangeHint()
        {//语言适配
            if (MLanguage.IsChinese)
            {
                lbModifyPhone.Content = "修改手机";
                lbLogoutUser.Content = "注销用户";
            }
            else
            {
                lbModifyPhone.Content = "Modify phone";
                lbLogoutUser.Content = "Cancel account";
            }
        }

        public S40UserSecurity()
        {
            InitializeComponent();
            LanguangeHint();
        }

        private void recModifyPhone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S42ModifyPhone page = new S42ModifyPhone();
                S04UserInfo.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
            }
        }

        private void recLogoutUser_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S43LogoutUser page = new S43LogoutUser();
                S04UserInfo.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
            }
        }
    }
}
