/*
 * Shows the three entries of the user settings menu and, when one is pressed, replaces the content
 * of S04UserInfo.WinSelf.setMenuPage with the matching page. Each handler builds a new page
 * instance on every click, so no page object is reused between visits. Any exception from building
 * or showing the page is reported through MsgHint.
 */
using BasePublicLib;
using BoxUser.UI.User.UserSetPage.S04User;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User.UserSetPage
{
    /// <summary>
    /// UserMenu.xaml 的交互逻辑
    /// </summary>
    public partial class UserMenu : Page
    {
        private void LanguangeHint()
        {//语言适配
            // Only the three menu labels are localized, and the language is chosen once, when the
            // menu is constructed.
            if (MLanguage.IsChinese)
            {
                lbImport.Content = "用户信息";
                lbSafety.Content = "安全设置";
                lbSimCard.Content = "SIM管理";
            }
            else
            {
                lbImport.Content = "User information";
                lbSafety.Content = "Security setting";
                lbSimCard.Content = "SIM management";
            }
        }

        public UserMenu()
        {
            InitializeComponent();
            LanguangeHint();
        }
        /// <summary>
        /// 用户信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recUserInfo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A fresh UserInfo is created on each click and replaces whatever page the menu
                // frame was showing.
                UserInfo page = new UserInfo();
                S04UserInfo.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
            }
        }
        /// <summary>
        /// 安全设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void recSafty_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S40UserSecurity page = new S40UserSecurity();
                S04UserInfo.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
            }
        }
        private void recSimCard_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The SIM management entry opens IotCardManage the same way.
                IotCardManage page = new IotCardManage();
                S04UserInfo.WinSelf.setMenuPage.Content = page;
            }
            catch (Exception ce)
            {
                MsgHint.Show(ce.Message);
            }
        }
    }
}
