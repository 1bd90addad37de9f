/*
 * Confirms deleting a device group and warns that the group still contains devices; the caller
 * reads IsDelete once the window is closed. On load the window grows to fit the message text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User
{
    /// <summary>
    /// DeleteDevTeam.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDevTeam : Window
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                Title = "删除分组";
                lbtopHint.Content = "删除分组";
                btnDelete.Content = "删除";
                btnCancel.Content = "取消";
            }
            else
            {
                Title = "Delete group";
                lbtopHint.Content = "Delete group";
                btnDelete.Content = "Delete";
                btnCancel.Content = "Cancel";
            }
        }
        public DeleteDevTeam(string teamname)
        {
            InitializeComponent();
            LanguangeHint();
            // The group name sits between quoted, language-selected fragments; in English a group
            // named Line1 reads: Group-"Line1"-contains device, whether to delete？
            lbNoteInfo.Content = MLanguage.Switch("分组-\"", "Group-\"") + teamname + MLanguage.Switch("\"-内包含设备，是否删除？", "\"-contains device, whether to delete？");
            
        }
        /// <summary>
        /// Only the Delete button, which is wired to BtnEnter_Click, sets this to true; any other
        /// way of closing leaves it false.
        /// </summary>
        public bool IsDelete = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Width = Width;
            // Width never drops below the XAML's 360; it grows to the label width plus 100 only
            // when that is larger.
            double tmpWidth = lbNoteInfo.ActualWidth + 100;
            if (Width < tmpWidth)
            {
                Width = tmpWidth;
                tmpWidth = lbNoteInfo.ActualWidth + 100;
                Width = tmpWidth;
            }
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            { }
        }

        private void BtnEnter_Click(object sender, RoutedEventArgs e)
        {
            IsDelete = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsDelete = false;
            Close();
        }

    }
}
