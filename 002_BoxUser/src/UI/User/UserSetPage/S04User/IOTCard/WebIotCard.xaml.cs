/*
 * Shows a page of the SIM-card platform's web site in the embedded browser: invoice request and
 * record, top-up, period renewal and plan change for the given cards. The page addresses are the
 * appSettings of the program's configuration (BoxUser.exe.config), relative to the platform host
 * that IotCardWebApi fetches from the SIM-card server. With isloadweb the page only starts the
 * browser on the platform's home page, so it is ready when the user opens a card page.
 */
using BoxUser.Business;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.User.UserSetPage.S04User.IOTCard
{
    /// <summary>
    /// WebIotCard.xaml 的交互逻辑
    /// </summary>
    public partial class WebIotCard : Page
    {
        /// <summary>
        /// 预加载网页
        /// </summary>
        public bool isloadweb;

        public WebIotCard()
        {
            InitializeComponent();
            webBrowser.KeyboardHandler = new CEFKeyBoardHander();
            webBrowser.MenuHandler = new ChromMenuHandler();
            webBrowser.RequestHandler = new CustomRequestHandler();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (isloadweb)
            {
                try
                {
                    ShowPage("IotCardHome", "");
                }
                catch
                {
                }
            }
        }

        private void ShowPage(string pagename, string data)
        {
            string url = ConfigurationManager.AppSettings[pagename];
            webBrowser.Navigate(url, data);
        }

        /// <summary>
        /// 申请开票
        /// </summary>
        public void ShowInvoiceApplyFor()
        {
            ShowPage("InvoiceApplyFor", "");
        }

        /// <summary>
        /// 开票记录
        /// </summary>
        public void ShowInvoiceRecord()
        {
            ShowPage("InvoiceRecord", "");
        }

        /// <summary>
        /// 加油包
        /// </summary>
        public void ShowAppendRenew(string cards)
        {
            ShowPage("AppendRenew", cards);
        }

        /// <summary>
        /// 续费
        /// </summary>
        public void ShowMealRenew(string cards)
        {
            ShowPage("MealRenew", cards);
        }

        /// <summary>
        /// 改套餐
        /// </summary>
        public void ShowReplaceRenew(string cards)
        {
            ShowPage("ReplaceRenew", cards);
        }
    }
}
