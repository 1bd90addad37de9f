/*
 * Runs the SIM card management page: a title bar of navigation buttons, four filter tiles, and a
 * Frame that shows the card list, the invoice pages or the alarm push settings. Clicking a tile
 * sets TopMenuSelectID, whose setter recolours the tiles and rebuilds the card list's grid through
 * the static IotShowList.WinSelf instance; clicking the same tile again clears the filter. The
 * page exposes itself through the static WinSelf. Page_Loaded must run before btnBase and btnBack
 * can show the list page, because IotShowPage is only created there. Label and button text is
 * chosen once, in the constructor, from MLanguage.IsChinese.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BoxUser.Business;
using System.Timers;
using FileCloudClient;
using BoxUser.UI.User.UserSetPage.S04User.IOTCard;

namespace BoxUser.UI.User.UserSetPage.S04User
{
    /// <summary>
    /// IotCardManage.xaml 的交互逻辑
    /// </summary>
    public partial class IotCardManage : Page
    {

        /// <summary>
        /// Current filter tile: 0 means no filter, and 1 to 4 match bordIsDue, bordIsExcess,
        /// bordBeDue and bordBeExcess, in that order.
        /// </summary>
        private short _bottomMenuSelectID = 0;
        /// <summary>
        /// Shared static brushes. The hover handlers compare BorderBrush by reference against
        /// topMenuSelectBrush to tell whether a tile is selected, so a selected tile must be given
        /// this exact instance. A selected tile gets a white border on a blue background; an
        /// unselected one gets a black border on white.
        /// </summary>
        static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
        static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
        static Brush topMenuDefaultBackgroud = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
        static Brush topMenuSelectBackgroud = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        /// <summary>
        /// Hover border colour, applied only to tiles that are not currently selected.
        /// </summary>
        static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));

        public short TopMenuSelectID
        {
            get { return _bottomMenuSelectID; }
            set
            {
                // The filter task runs only when the value changes, so assigning the current value
                // again does not rebuild the grid. Any value other than 1 to 4 falls to
                // DefaultSelectTask, which restores the full list.
                if (_bottomMenuSelectID != value)
                {
                    switch (value)
                    {
                        case 1:
                            IsDueSelectTask();
                            break;
                        case 2:
                            IsExcessSelectTask();
                            break;
                        case 3:
                            BeDueSelectTask();
                            break;
                        case 4:
                            BeExcessSelectTask();
                            break;
                        default:
                            DefaultSelectTask();
                            break;
                    }
                }
                // The value is stored after the task has run, so inside a filter task
                // TopMenuSelectID still returns the previous selection.
                _bottomMenuSelectID = value;
            }
        }


        /// <summary>
        /// Highlights the first tile and fills a new SelectList with the cards whose UseStata is 2.
        /// The next three tasks repeat this with UseStata 3, 4 and 5, each with its own tile.
        /// </summary>
        void IsDueSelectTask()
        {

            bordIsDue.BorderBrush = topMenuSelectBrush;
            bordIsExcess.BorderBrush = topMenuDefaultBrush;
            bordBeDue.BorderBrush = topMenuDefaultBrush;
            bordBeExcess.BorderBrush = topMenuDefaultBrush;

            bordIsDue.Background = topMenuSelectBackgroud;
            bordIsExcess.Background = topMenuDefaultBackgroud;
            bordBeDue.Background = topMenuDefaultBackgroud;
            bordBeExcess.Background = topMenuDefaultBackgroud;

            // If the list page has not been created yet, only the tile colours change and no list
            // is built.
            if (IotShowList.WinSelf != null)
            {
                

                // A fresh list is built each time, so SelectList never keeps cards from an earlier
                // filter; if no card matches, the grid shows empty.
                IotShowList.WinSelf.SelectList = new List<SimCardShow>();
                foreach (SimCardShow show in IotShowList.WinSelf.ShowDataList)
                {
                    if (show.UseStata == 2)
                    {
                        IotShowList.WinSelf.SelectList.Add(show);
                    }
                }

                // ItemsSource is cleared first so the DataGrid rebinds even when the same
                // collection reference is assigned again, because WPF raises no change when a
                // dependency property receives its current value.
                IotShowList.WinSelf.dgridGather.ItemsSource = null;
                IotShowList.WinSelf.dgridGather.ItemsSource = IotShowList.WinSelf.SelectList;
            }


        }
        /// <summary>
        /// Second tile: lists the cards with UseStata 3.
        /// </summary>
        void IsExcessSelectTask()
        {

            bordIsDue.BorderBrush = topMenuDefaultBrush;
            bordIsExcess.BorderBrush = topMenuSelectBrush;
            bordBeDue.BorderBrush = topMenuDefaultBrush;
            bordBeExcess.BorderBrush = topMenuDefaultBrush;

            bordIsDue.Background = topMenuDefaultBackgroud;
            bordIsExcess.Background = topMenuSelectBackgroud;
            bordBeDue.Background = topMenuDefaultBackgroud;
            bordBeExcess.Background = topMenuDefaultBackgroud;

            if (IotShowList.WinSelf != null)
            {
                
                IotShowList.WinSelf.SelectList = new List<SimCardShow>();

                foreach (SimCardShow show in IotShowList.WinSelf.ShowDataList)
                {
                    if (show.UseStata == 3)
                    {
                        IotShowList.WinSelf.SelectList.Add(show);
                    }
                }


                IotShowList.WinSelf.dgridGather.ItemsSource = null;
                IotShowList.WinSelf.dgridGather.ItemsSource = IotShowList.WinSelf.SelectList;
            }


        }
        /// <summary>
        /// Third tile: lists the cards with UseStata 4.
        /// </summary>
        void BeDueSelectTask()
        {

            bordIsDue.BorderBrush = topMenuDefaultBrush;
            bordIsExcess.BorderBrush = topMenuDefaultBrush;
            bordBeDue.BorderBrush = topMenuSelectBrush;
            bordBeExcess.BorderBrush = topMenuDefaultBrush;

            bordIsDue.Background = topMenuDefaultBackgroud;
            bordIsExcess.Background = topMenuDefaultBackgroud;
            bordBeDue.Background = topMenuSelectBackgroud;
            bordBeExcess.Background = topMenuDefaultBackgroud;


            if (IotShowList.WinSelf != null)
            {
                

                IotShowList.WinSelf.SelectList = new List<SimCardShow>();

                foreach (SimCardShow show in IotShowList.WinSelf.ShowDataList)
                {
                    if (show.UseStata == 4)
                    {
                        IotShowList.WinSelf.SelectList.Add(show);
                    }
                }


                IotShowList.WinSelf.dgridGather.ItemsSource = null;
                IotShowList.WinSelf.dgridGather.ItemsSource = IotShowList.WinSelf.SelectList;
            }


        }
        /// <summary>
        /// Fourth tile: lists the cards with UseStata 5.
        /// </summary>
        void BeExcessSelectTask()
        {

            bordIsDue.BorderBrush = topMenuDefaultBrush;
            bordIsExcess.BorderBrush = topMenuDefaultBrush;
            bordBeDue.BorderBrush = topMenuDefaultBrush;
            bordBeExcess.BorderBrush = topMenuSelectBrush;

            bordIsDue.Background = topMenuDefaultBackgroud;
            bordIsExcess.Background = topMenuDefaultBackgroud;
            bordBeDue.Background = topMenuDefaultBackgroud;
            bordBeExcess.Background = topMenuSelectBackgroud;


            if (IotShowList.WinSelf != null)
            {
                
                IotShowList.WinSelf.SelectList = new List<SimCardShow>();

                foreach (SimCardShow show in IotShowList.WinSelf.ShowDataList)
                {
                    if (show.UseStata == 5)
                    {
                        IotShowList.WinSelf.SelectList.Add(show);
                    }
                }

                IotShowList.WinSelf.dgridGather.ItemsSource = null;
                IotShowList.WinSelf.dgridGather.ItemsSource = IotShowList.WinSelf.SelectList;
            }

        }
        /// <summary>
        /// Resets every tile to the unselected colours and shows ShowDataList without a filter.
        /// </summary>
        void DefaultSelectTask()
        {

            bordIsDue.BorderBrush = topMenuDefaultBrush;
            bordIsExcess.BorderBrush = topMenuDefaultBrush;
            bordBeDue.BorderBrush = topMenuDefaultBrush;
            bordBeExcess.BorderBrush = topMenuDefaultBrush;

            bordIsDue.Background = topMenuDefaultBackgroud;
            bordIsExcess.Background = topMenuDefaultBackgroud;
            bordBeDue.Background = topMenuDefaultBackgroud;
            bordBeExcess.Background = topMenuDefaultBackgroud;

            if (IotShowList.WinSelf != null)
            {
                // SelectList is set to null rather than emptied, so any code that reads it after a
                // reset must handle null.
                IotShowList.WinSelf.SelectList = null;
                IotShowList.WinSelf.dgridGather.ItemsSource = null;
                // The null assignment just before this line matters most here, since ShowDataList
                // may be the very collection the grid was bound to before filtering.
                IotShowList.WinSelf.dgridGather.ItemsSource = IotShowList.WinSelf.ShowDataList;
            }


        }

        public IotCardManage()
        {
            InitializeComponent();
            LanguangeHint();

            // Each new instance replaces the static WinSelf, so it always points at the most
            // recently constructed page.
            WinSelf = this;
        }
        /// <summary>
        /// 根据当前所使用的语言类型刷新界面UI的各个组件
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbTitle.Content = "SIM卡管理";
                this.btnBase.Content = "基本信息";
                this.btnIeApply.Content = "申请开票";
                this.btnIeRecod.Content = "开票记录";
                this.btnBack.Content = "返回";
                this.lbIsDue.Content = "已到期";
                this.lbIsExcess.Content ="已达量";
                this.lbBeDue.Content = "即将到期";
                this.lbBeExcess.Content = "即将达量";
                this.btnAlarmPush.Content = "推送设置";
            }
            else
            {
                this.lbTitle.Content = "SIM card";
                this.btnBase.Content = "Basic info";
                this.btnIeApply.Content = "Apply bill";
                this.btnIeRecod.Content = "Record bill";
                this.btnBack.Content = "Back";
                this.lbIsDue.Content = "Expired";
                this.lbIsExcess.Content = "Reached";
                this.lbBeDue.Content = "due soon";
                this.lbBeExcess.Content = "About arrive";
                this.btnAlarmPush.Content = "PushSet";
            }
        }



        /// <summary>
        /// IOT卡信息界面
        /// </summary>
        private IotShowList IotShowPage;
        /// <summary>
        /// 当前页面实例
        /// </summary>
        public static IotCardManage WinSelf;

        /// <summary>
        /// 页面打开触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so each load replaces IotShowPage with a new list page
            // instead of reusing the old one.
            IotShowPage = new IotShowList();
            setMenuPage.Content = IotShowPage;
        }



        #region 底部菜单选择

        /// <summary>
        /// Maps the clicked tile to an ID and toggles it. If TopMenuSelectID is 2 and bordIsExcess
        /// is clicked again, it becomes 0 and the full list returns; clicking bordBeDue instead
        /// sets it to 3.
        /// </summary>
        private void RecBottomManageMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception, including one from a sender that is not a Border, is discarded
            // without a message.
            try
            {
                Border rec = sender as Border;
                // Dispatch depends on the x:Name values in the XAML; if a tile is renamed there
                // without updating these strings, its clicks do nothing.
                switch (rec.Name)
                {
                    case "bordIsDue":
                        if(TopMenuSelectID == 1) { TopMenuSelectID = 0; }
                        else{TopMenuSelectID = 1;}
                        break;
                    case "bordIsExcess":
                        if (TopMenuSelectID == 2) { TopMenuSelectID = 0; }
                        else { TopMenuSelectID = 2; }
                        break;
                    case "bordBeDue":
                        if (TopMenuSelectID == 3) { TopMenuSelectID = 0; }
                        else { TopMenuSelectID = 3; }
                        break;
                    case "bordBeExcess":
                        if (TopMenuSelectID == 4) { TopMenuSelectID = 0; }
                        else { TopMenuSelectID = 4; }
                        break;

                    default:
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// Applies the hover highlight only to unselected tiles; the reference check against
        /// topMenuSelectBrush keeps the selected tile's white border.
        /// </summary>
        private void RecBottomManageMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                Border rec = sender as Border;
                if (rec.BorderBrush != topMenuSelectBrush)
                {
                    rec.BorderBrush = topMenuTriggerBrush;
                }
            }
            catch { }
        }
        /// <summary>
        /// Restores the black border when the mouse leaves, again skipping the selected tile.
        /// </summary>
        private void RecBottomManageMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Border rec = sender as Border;
                if (rec.BorderBrush != topMenuSelectBrush)
                {
                    rec.BorderBrush = topMenuDefaultBrush;
                }
            }
            catch { }
        }


        #endregion


        #region 页面菜单界面
        /// <summary>
        /// 物联网卡信息界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the existing IotShowPage instance, so its grid and any active filter are
                // kept.
                setMenuPage.Content = IotShowPage;
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }
        /// <summary>
        /// 页面返回按钮点击时发生的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Back works on two levels. From the card list it calls
                // S04UserInfo.WinSelf.RefreshPageContent and so leaves this page; from any other
                // sub-page it first returns to the card list.
                if (setMenuPage.Content == IotShowPage)
                    S04UserInfo.WinSelf.RefreshPageContent();
                else
                    setMenuPage.Content = IotShowPage;
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }

        #endregion

        #region web IOTCard管理
        /// <summary>
        /// 申请开票
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIeApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new WebIotCard is created on each click, so nothing carries over from an
                // earlier visit. The invoice request and invoice record buttons differ only in
                // which method is called on it before it is placed in the frame.
                WebIotCard webIotCard = new WebIotCard();
                webIotCard.ShowInvoiceApplyFor();

                setMenuPage.Content = webIotCard;
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }
        /// <summary>
        /// 开票记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnIeRecod_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WebIotCard webIotCard = new WebIotCard();
                webIotCard.ShowInvoiceRecord();

                setMenuPage.Content = webIotCard;
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }
        /// <summary>
        /// 报警推送设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAlarmPush_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The alarm push page is also created fresh on every click.
                IotCardAlarmPush iotCardAlarmPush = new IotCardAlarmPush();

                setMenuPage.Content = iotCardAlarmPush;
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }
        #endregion
    }
}
