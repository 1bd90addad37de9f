/*
 * Text box for an IPv4 address: only digit and dot keys pass, and IPAddress reads or writes the
 * trimmed text, which the pages check with StringFormat.IsIPV4 before they use it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.Resource.ControlSelf
{
    public class IPBox : TextBox
    {
        public IPBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.PreviewTextInput += IPBox_PreviewTextInput;
        }

        /// <summary>
        /// IP地址文本
        /// </summary>
        public string IPAddress
        {
            get { return Text.Trim(); }
            set { Text = value ?? string.Empty; }
        }

        private void IPBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char c in e.Text)
            {
                if (!char.IsDigit(c) && c != '.') e.Handled = true;
            }
        }
    }
}
