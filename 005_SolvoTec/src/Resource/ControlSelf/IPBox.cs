/*
 * Text box for an IPv4 address: KeyDown lets only digit, dot and editing keys through, and
 * IPAddress reads the trimmed text or writes an address back as text. Written for this part: the
 * pages that add and modify network devices use it, and no sibling part holds it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SolvoTec.Resource.ControlSelf
{
    class IPBox : TextBox
    {
        public IPBox()
        {
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.PreviewKeyDown += new KeyEventHandler(Tbxip_KeyDown);
        }

        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string IPAddress
        {
            get { return Text.Trim(); }
            set { Text = value ?? ""; }
        }

        private void Tbxip_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Key.D0 <= e.Key && e.Key <= Key.D9) || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
                || e.Key == Key.OemPeriod || e.Key == Key.Decimal || e.Key == Key.Back || e.Key == Key.Delete
                || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Tab || e.Key == Key.Home || e.Key == Key.End)
            {
                //允许用户
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
