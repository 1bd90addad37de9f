/*
 * Three clickable tiles offer a top-up, a period renewal and a plan change for the cards given to
 * the constructor. Each click builds a new WebIotCard and calls its matching Show method with the
 * stored card list string. It then puts that page into IotCardManage.WinSelf.setMenuPage, which
 * replaces this menu. LanguangeHint runs before the card list is stored, but it does not use the
 * list. Any exception from building or navigating is shown by MsgHint, and the menu stays in
 * place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User.UserSetPage.S04User.IOTCard
{
    public partial class IotCardMenu : Page
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                LabPackage.Content = "加油包";
                TextBoxPackage.Text = "增加指定周期流量，仅指定周期内生效!";

                LabCycle.Content = "续周期";
                TextBoxCycle.Text = "保持当前套餐不变，增加套餐使用时间！";
                LabelChange.Content = "改套餐";
                TextBoxChange.Text = "修改套餐内容，原套餐到期后结束！";
            }
            else
            {
                // Only the English branch sets tooltips on the tile borders, so tooltips appear
                // only when the interface is not Chinese.
                LabPackage.Content = "mobile data package";
                TextBoxPackage.Text = "Increase the moblie data within a specified period, which takes effect only within a specified period!";
                bordbg1.ToolTip = "Increase the moblie data within a specified period, which takes effect only within a specified period!";

                LabCycle.Content = "Extend cycle";
                TextBoxCycle.Text = "Keep the current package unchanged and increase the use time of package!";
                bordbg2.ToolTip = "Keep the current package unchanged and increase the use time of package!";
                LabelChange.Content = "Change package";
                TextBoxChange.Text = "Change package content，end when the original package expires!";
                bordbg3.ToolTip = "Change package content，end when the original package expires!";
            }

        }
        /// <summary>
        /// This is the card list string exactly as the caller passed it. This page never parses it
        /// and hands it unchanged to whichever renewal page is chosen.
        /// </summary>
        private string cards;
        public IotCardMenu(string cardliststr)
        {
            InitializeComponent();
            LanguangeHint();
            this.cards = cardliststr;

        }

        /// <summary>
        /// The top-up tile is handled here. Each click creates a fresh WebIotCard, so no page state
        /// carries over between clicks.
        /// </summary>
        private void bd加油_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WebIotCard web = new WebIotCard();
                web.ShowAppendRenew(cards);
                // Content is set only after the Show call returns, so a failure inside Show leaves
                // the menu displayed. IotCardManage.WinSelf must already be assigned when a tile
                // is clicked.
                IotCardManage.WinSelf.setMenuPage.Content = web;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);

            }
        }

        /// <summary>
        /// This handles the period-renewal tile, which keeps the current plan and extends its time.
        /// </summary>
        private void bd续费_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WebIotCard web = new WebIotCard();
                web.ShowMealRenew(cards);
                IotCardManage.WinSelf.setMenuPage.Content = web;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);

            }
        }

        /// <summary>
        /// This handles the plan-change tile and follows the same build, show and navigate order.
        /// </summary>
        private void bd改餐_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                WebIotCard web = new WebIotCard();
                web.ShowReplaceRenew(cards);
                IotCardManage.WinSelf.setMenuPage.Content = web;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);

            }
        }
    }
}
