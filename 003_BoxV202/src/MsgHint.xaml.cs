/*
 * Shows a borderless modal message window whose text size and alignment follow the message length
 * and whose button captions follow the current language. The static Show overloads run on the
 * application dispatcher and block the caller until the dialog closes. One shows a plain notice,
 * one closes itself after a delay, and one is a confirm dialog that reports whether Yes was
 * pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;

namespace BoxV2_02
{
    /// <summary>
    /// MsgHint.xaml 的交互逻辑
    /// </summary>
    public partial class MsgHint : Window
    {
        /// <summary>
        /// Created only by the auto-close constructor; it fires once and its own callback disposes
        /// it.
        /// </summary>
        Timer timerClose = null;
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                btnYes.Content = "确认";
                btnCancel.Content = "取消";
            }
            else
            {
                btnYes.Content = "OK";
                btnCancel.Content = "Cancel";
            }
        }
        /// <summary>
        /// Set true only by the Yes button; Cancel, the close rectangle and the timer leave it
        /// false, so a confirm dialog closed any other way returns false.
        /// </summary>
        bool IsOK = false;
        public MsgHint(string message)
        {
            InitializeComponent();

            tbxMessage.Text = message;
            // Messages up to 30 characters keep the XAML centered alignment and font size 16;
            // longer ones are left-aligned, and past 180 characters the font shrinks. For example,
            // a 250-character message becomes left-aligned at size 14, and a 400-character one at
            // size 12.
            if (message.Length > 30)
            {
                tbxMessage.HorizontalContentAlignment = HorizontalAlignment.Left;
                if (message.Length > 180)
                {
                    if (message.Length > 300)
                    {
                        tbxMessage.FontSize = 12;
                    }
                    else
                    {
                        tbxMessage.FontSize = 14;
                    }
                }
            }
            LanguangeHint();
        }
        public MsgHint(string message, int closetime)
        {
            InitializeComponent();
            tbxMessage.Text = message;
            if (message.Length > 30)
            {
                tbxMessage.HorizontalContentAlignment = HorizontalAlignment.Left;
                if (message.Length > 180)
                {
                    if (message.Length > 300)
                    {
                        tbxMessage.FontSize = 12;
                    }
                    else
                    {
                        tbxMessage.FontSize = 14;
                    }
                }
            }
            LanguangeHint();
            // The due time is closetime milliseconds and the period is 0, so the callback runs
            // once on a thread-pool thread.
            timerClose = new Timer(new TimerCallback(timerCall), this, closetime, 0);
        }
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }
        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            IsOK = true;
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOK = false;
            Close();
        }
        private void timerCall(object source)
        {
            // The timer callback runs off the UI thread, so closing must go through the window's
            // dispatcher.
            this.Dispatcher.Invoke(new Action(() =>
            {
                timerClose.Dispose();
                this.Close();
            }));
        }
        //静态弹出窗口
        public static void Show(string message)
        {
            try
            {
                // Invoke is synchronous, so the calling thread, even a worker thread, waits until
                // the modal window is closed; any failure is swallowed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MsgHint msg = new MsgHint(message);
                    // btnYes stays collapsed here, so Cancel is relabeled and serves as the single
                    // acknowledge button.
                    msg.btnCancel.Content = MLanguage.Switch("确认","OK");
                    msg.btnCancel.Focus();
                    msg.ShowDialog();
                }));
            }
            catch { }
        }
        //自动关闭弹窗口
        public static void Show(string message, int closetime)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MsgHint msg = new MsgHint(message, closetime);
                    msg.btnCancel.Content = MLanguage.Switch("确认", "OK");
                    msg.btnCancel.Focus();
                    msg.ShowDialog();
                }));
            }
            catch { }
        }
        //动态确认
        public static bool Show(string message, string hint ,MessageBoxButton button)
        {
            bool result = false;
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => 
                {
                    MsgHint msg = new MsgHint(message);
                    // The button argument is not read; the Yes button is always shown next to
                    // Cancel.
                    msg.lbHint.Content = hint;
                    msg.btnYes.Visibility = Visibility.Visible;
                    msg.btnYes.Focus();
                    msg.ShowDialog();
                    // Read after ShowDialog returns and inside the dispatcher call, so result
                    // holds the user's choice when Show returns; an exception leaves it false.
                    result = msg.IsOK;
                }));
            }
            catch{}
            return result;
        }
    }
}
