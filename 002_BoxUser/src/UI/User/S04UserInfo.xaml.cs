/*
 * Hosts the settings menu in a frame: the menu built with the page is shown on load, and
 * RefreshPageContent swaps in a newly built one.
 */
using BoxUser.UI.User.UserSetPage;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.User
{
    /// <summary>
    /// S04UserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S04UserInfo: Page
    {
        /// <summary>
        /// Set by the constructor to the latest instance.
        /// </summary>
        public static S04UserInfo WinSelf;
        public UserMenu userMenu = new UserMenu();
        public S04UserInfo()
        {
            InitializeComponent();
            WinSelf = this;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            setMenuPage.Content = userMenu;
        }
        public void RefreshPageContent()
        {
            // After this swap, the userMenu field still refers to the earlier menu.
            setMenuPage.Content = new UserMenu();
        }
    }
}
