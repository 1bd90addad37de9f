/*
 * Shows the device's license text, read on a background thread, and lets the user write a new
 * license only while that text is present and not unlimited. Window_Loaded starts the poller,
 * which pushes each changed reading into tbxRead through the dispatcher. The TextChanged handler
 * then decides whether tbxInput can be used. Every close path clears the static IsUpdata flag so
 * the poller's loop ends, and GlbObj.Init.Sysx86 picks the 32-bit or the other license wrapper.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using BoxV2_02.Business;
using BoxV2_02.Business.VirtualTrans;

namespace BoxV2_02.UI.DevConfig.DevSet.S04RemoTrans
{
    /// <summary>
    /// ABoxUsbLicenseInput.xaml 的交互逻辑
    /// </summary>
    public partial class ABoxUsbLicenseInput : Window
    {
        /// <summary>
        /// Static, so every instance of this window shares it; the polling loop keeps running only
        /// while it is true.
        /// </summary>
        private static bool IsUpdata =false;
        /// <summary>
        /// Holds the last text pushed to tbxRead, so an unchanged reading is not re-sent; it is
        /// cleared on close so the next window shows the first reading again.
        /// </summary>
        private static string LicenseInfostr = "";
        private void ResultRcive()
        {
            while(IsUpdata)
            {
                string _Licensein = "";
                if(GlbObj.Init.Sysx86)
                {
                    _Licensein = VirtualUsb32.LicenseInfo();
                }
                else
                {
                    _Licensein = VirtualUsb.LicenseInfo();
                }
                // The two sleeps make each pass about 450 ms, so the license is re-read roughly
                // twice a second.
                Thread.Sleep(400);
                if (_Licensein != LicenseInfostr)
                {
                    this.tbxRead.Dispatcher.Invoke(new Action(() =>
                    {
                        this.tbxRead.Text = _Licensein;
                        LicenseInfostr = _Licensein;
                    }));
                }
                Thread.Sleep(50);
            }
            LicenseInfostr = "";
        }
        public ABoxUsbLicenseInput()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsUpdata = true;
            ThreadStart scanThread = ResultRcive;
            Thread thread = new Thread(scanThread);
            thread.IsBackground = true;
            thread.Start();
            tbxInput.IsEnabled = false;
        }
        #region 关闭窗口代码
        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsUpdata = false;
            LicenseInfostr = "";
            this.Close();
        }
        #endregion

        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            string _str = tbxInput.Text;
            // Polling is stopped before the license is written, so no later reading is pushed into
            // the closing window.
            IsUpdata = false;
            LicenseInfostr = "";
            this.Close();
            if (GlbObj.Init.Sysx86)
            {
                VirtualUsb32.LicenseWrite(_str);
            }
            else
            {
                VirtualUsb.LicenseWrite(_str);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsUpdata = false;
            LicenseInfostr = "";
            this.Close();
        }

        private void TbxRead_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: "Unlimited" disables and empties the input, and so does a 5-character text;
            // "ABC123" (6 characters) enables it.
            if ((!tbxRead.Text.ToLower().Contains("unlimite")) && (tbxRead.Text.Length > 5))
            {
                tbxInput.IsEnabled = true;
            }
            else
            {
                tbxInput.Text = "";
                tbxInput.IsEnabled = false;
            }
        }
    }
}
