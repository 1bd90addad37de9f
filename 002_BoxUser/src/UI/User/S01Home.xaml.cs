/*
 * Fills the home page's two counters from the shared default list and links to outside pages. The
 * total device count is computed once when the page loads. The online count is recomputed by a
 * background thread that starts each time the page becomes visible and stops once the page is
 * hidden. The constructor sets every label's text for the current language, and two mouse handlers
 * open web pages in the default browser.
 */
using BoxUser.Resource.Style.TreeViewStyle;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User
{
    /// <summary>
    /// S01Home.xaml 的交互逻辑
    /// </summary>
    public partial class S01Home : Page
    {
        /// <summary>
        /// 刷新该分组下的设备数量
        /// </summary>
        private void RefrshDevNumber()
        {
            int TotalNumber = 0;
            // Only entries flagged IsTeam hold devices, and their DeviceList counts are summed:
            // two teams with 3 and 4 devices give 7. A team whose list is null adds nothing.
            foreach (DevListMode item in Business.UserDoc.Init.DefaultList)
            {
                if (item.IsTeam && item.DeviceList != null)
                {
                    TotalNumber = TotalNumber + item.DeviceList.Count;
                }
            }

            lbDevCount.Content = TotalNumber;
        }
        /// <summary>
        /// 显示在线设备数量
        /// </summary>
        private void RefreshOnLine()
        {
            int OnlinNumber = 0;
            // The loop re-reads IsVisible on each pass, so the worker ends on the first pass after
            // the page is hidden. While the page is visible it recounts about every 200 ms.
            while(this.IsVisible)
            {
                try
                {
                    OnlinNumber = 0;
                    foreach (DevListMode item in Business.UserDoc.Init.DefaultList)
                    {
                        if (item.IsTeam && item.DeviceList != null)
                        {
                            foreach (DevListMode item2 in item.DeviceList)
                            {
                                if (item2.IsLine)
                                {
                                    OnlinNumber = OnlinNumber + 1;
                                }
                            }
                        }
                    }
                    // Labels belong to the UI thread, so the count is written through the
                    // Dispatcher rather than from this worker thread.
                    this.Dispatcher.Invoke(new Action(() => { lbDevOnLineNo.Content = OnlinNumber; }));
                    Thread.Sleep(200);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// 语言显示
        /// </summary>
        private void LanguangeHint()
        {
            // Picks every label's text by MLanguage.IsChinese and shows one of the two language
            // panels while hiding the other.
            if(MLanguage.IsChinese)
            {
                hlbtotal.Content = " 设 备 总 数 ";
                lbtotal.Content = "设 备 总 数:";
                hlbonline.Content = " 在 线 数 量 ";
                lbonline.Content = "在 线 数 量:";
                lbNoteDown.Content = "资料下载：";
                lbFileDownload.Content = "Lumora-下载中心";
                lbNoteDown2.Content = "技术支持:400-555-0100";
                stkpChinese.Visibility = Visibility.Visible;
                stkpEnglish.Visibility = Visibility.Hidden;
            }
            else
            {
                hlbtotal.Content = "Total number of devices";
                lbtotal.Content = "Total:";
                hlbonline.Content = "Number of online";
                lbonline.Content = "Online:";
                lbNoteDown.Content = "Download：";
                lbFileDownload.Content = "Lumora-Download Center";
                lbxjCloude.Content = "Lumora Cloud：";
                lbNoteDown2.Content = "Service Hotline:400-555-0100";
                stkpChinese.Visibility = Visibility.Hidden;
                stkpEnglish.Visibility = Visibility.Visible;
            }
        }
        public S01Home()
        {
            InitializeComponent();
            // Named labels exist only after InitializeComponent, so the language text has to be
            // applied after it.
            LanguangeHint();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The total is taken once per load and is not recounted while the page stays open.
            RefrshDevNumber();
        }

        private void LbFileDownload_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("http://www.vendor.example/service/download.html");
            Process.Start(processStartInfo);
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Each time the page turns visible, a new worker runs RefreshOnLine. IsBackground
                // keeps that thread from holding the process open at exit.
                ThreadStart threadStart = new ThreadStart(RefreshOnLine);
                Thread thread = new Thread(threadStart);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>
        /// 打开云平台
        /// </summary>
        private void lbCloudeurl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Process.Start on a URL hands it to the shell, which opens the default browser.
                // Any failure here is dropped.
                ProcessStartInfo processStartInfo = new ProcessStartInfo("http://cloud.vendor.example");
                Process.Start(processStartInfo);
            }
            catch
            {

            }
        }
    }
}
