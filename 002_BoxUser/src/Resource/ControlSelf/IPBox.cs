/*
 * A text box for an IPv4 address: takes only digits and dots; IPAddress is its text.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.Resource.ControlSelf
{
    public class IPBox : TextBox
    {
        public IPBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.PreviewTextInput += IPBox_PreviewTextInput;
        }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress
        {
            get { return Text.Trim(); }
            set { Text = value; }
        }

        private void IPBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = System.Text.RegularExpressions.Regex.IsMatch(e.Text, @"[^0-9.]");
        }
    }
}
