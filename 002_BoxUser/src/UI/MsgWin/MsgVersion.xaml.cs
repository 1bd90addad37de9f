/*
 * Shows a borderless about window with the application's build date and a website link, and offers
 * a static helper that reads the formatted date from a throwaway instance. The constructor fetches
 * the creation time before InitializeComponent and writes it into the labels afterwards. A small
 * rectangle closes the window, and the grid drags it.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace BoxUser.UI.MsgWin
{
    /// <summary>
    /// MsgVersion.xaml 的交互逻辑
    /// </summary>
    public partial class MsgVersion : Window
    {
        #region "语言资源"
        /// <summary>
        /// 切换语言
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbversion.Content = "版本信息：";
                lbtime.Content = "生成时间：";
                lbweb.Content = "公司网站：";
            }
            else
            {
                lbversion.Content = "Version Info：";
                lbtime.Content = "Build Time：";
                lbweb.Content = "Company Website：";
            }
        }
        #endregion
        public MsgVersion()
        {
            DateTime appLastTime = Business.GlbObj.Init.GetAppCreateTime();
            InitializeComponent();
            // The label shows only yyyy-MM-dd, while the tooltip adds the time as HH:mm:ss on a
            // 24-hour clock.
            lbCreatTime.Content = appLastTime.ToString("yyyy-MM-dd");
            lbCreatTime.ToolTip = appLastTime.ToString("yyyy-MM-dd HH:mm:ss");
            LanguangeHint();
        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            //调用系统浏览器打开链接
            Hyperlink hl = sender as Hyperlink;
            // Starting the absolute URI through the shell lets the system's default browser open
            // it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(hl.NavigateUri.AbsoluteUri));
        }

        /// <summary>
        /// 窗体拖动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and that exception is
                // ignored.
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// 获取当前版本的生成时间
        /// </summary>
        /// <returns></returns>
        public static string GetCreatTime() 
        {
            string apptime = "";
            try
            {
                // Builds a MsgVersion on the UI thread through Dispatcher.Invoke, so callers on
                // any thread can use it. It returns the date label text, or "" on any failure; the
                // instance is never shown.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MsgVersion msgVersion = new MsgVersion();
                    apptime = msgVersion.lbCreatTime.Content.ToString();
                    msgVersion.Close();
                });
            }
            catch { }
            return apptime;
        }
    }
}
