/*
 * Asks the user to confirm deleting one named device; the caller shows the window and reads
 * IsDelete after it closes. On load the window widens to fit the message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User
{
    /// <summary>
    /// DeleteDevice.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDevice : Window
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                Title = "删除设备";
                lbtopHint.Content = "删除设备";
                btnDelete.Content = "删除";
                btnCancel.Content = "取消";
            }
            else
            {
                Title = "Delete device";
                lbtopHint.Content = "Delete device";
                btnDelete.Content = "Delete";
                btnCancel.Content = "Cancel";
            }
        }
        public DeleteDevice(string devname)
        {
            InitializeComponent();
            LanguangeHint();
            // The device name is wrapped in quotes inside the language-selected prompt.
            lbNoteInfo.Content = MLanguage.Switch("请确认是否删除设备\"", "Please confirm whether to delete the device\"") + devname + "\"？";
        }
        /// <summary>
        /// Stays false unless Delete is clicked, so closing the window any other way counts as a
        /// refusal.
        /// </summary>
        public bool IsDelete = false;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Width = Width;
            // Width only grows: a 300-wide message needs 400, which beats the default 360, while a
            // 200-wide one needs only 300 and leaves the width unchanged.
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
                // DragMove throws if the button was already released; the error is ignored.
                this.DragMove();
            }
            catch
            { }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsDelete = false;
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            IsDelete = true;
            Close();
        }

    }
}
