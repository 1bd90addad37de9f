/*
 * Loads the SIM cards of the user's devices on a background thread, fills the grid once, and then
 * lets the user search, sort and mark rows for renewal. LoadAllDevInfo fills the shared
 * ShowDataList and counts rows per UseStata into labels on IotCardManage.WinSelf. The query, sort
 * and selection handlers all work on that same list in place. Because List<T> raises no change
 * events, every change is shown by clearing and then resetting the grid's ItemsSource. CompareType
 * holds the current sort and recolours the four header arrows. GetSelectCardList feeds
 * btnRenew_Click, which opens IotCardMenu on the manage page.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Threading;

using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;

namespace BoxUser.UI.User.UserSetPage.S04User.IOTCard
{
    /// <summary>
    /// IotShowList.xaml 的交互逻辑
    /// </summary>
    public partial class IotShowList : System.Windows.Controls.Page
    {
        /// <summary>
        /// The XAML starts gridroot disabled and the recLoad overlay visible, so the page cannot be
        /// used until LoadAllDevInfo finishes on its worker thread and enables it.
        /// </summary>
        public IotShowList()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it writes to named controls that only
            // exist once the XAML is loaded.
            LanguangeHint();
            // The static reference is set before the loader thread starts, so other pages can
            // reach this instance while loading is still in progress.
            WinSelf = this;
            try
            {
                this.mcmbxDevTeam.Focus();
                // A background thread keeps the UI responsive during the card refresh, and
                // IsBackground lets the process exit without waiting for it. Its UI work is
                // marshalled back through the Dispatcher.
                Thread thLoadAll = new Thread(LoadAllDevInfo);
                thLoadAll.IsBackground = true;
                thLoadAll.Start();

                // Group entries get 1-based IDs in DefaultList order and all start unchecked. For
                // example, three groups get IDs 1, 2 and 3.
                int id = 0;
                foreach (DevListMode by in UserDoc.Init.DefaultList)
                {
                    id++;
                    Resource.ControlSelf.MultiComboBox.MultiCbxBaseData cd = new Resource.ControlSelf.MultiComboBox.MultiCbxBaseData();
                    cd.ID = id; cd.ViewName = by.TeamName; cd.IsCheck = false;
                    UserTeamList.Add(cd);
                }
                // Checked items are cleared before the source is bound, so no group is
                // pre-selected and the query falls back to all groups.
                this.mcmbxDevTeam.ChekedItems.Clear();
                this.mcmbxDevTeam.ItemsSource = UserTeamList;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        ///在表头点击“全选CheckBx”控件，触发该事件
        /// </summary>
        private void ckbSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            // Only rows whose PeltaroCard is "是" are changed, so selecting all never marks other
            // cards. Any exception is silently ignored, which includes the case where ItemsSource
            // is still null before loading ends.
            try
            {
                if ((sender as CheckBox).IsChecked == false)
                {
                    foreach (var item in dgridGather.ItemsSource as List<SimCardShow>)
                    {
                        if (item.PeltaroCard == "是")
                            item.IsSelected = false;
                    }
                }
                else
                {
                    foreach (var item in dgridGather.ItemsSource as List<SimCardShow>)
                    {
                        if (item.PeltaroCard == "是")
                            item.IsSelected = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 在选中的数据表的行，触发该事件
        /// </summary>
        private void dgridGatherRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount above 1 means a double-click. A single click only selects the row,
            // because SelectionMode is Single and SelectionUnit is FullRow.
            if (e.ClickCount > 1)//鼠标双击时
            {
                try
                {
                    // The first selected cell belongs to the row just clicked. Its Item is the
                    // bound SimCardShow, which is opened in a modal detail window.
                    DataGridCellInfo dgcell = dgridGather.SelectedCells[0];
                    SimCardShow sim = dgcell.Item as SimCardShow;
                    IotCardMsgShow shw = new IotCardMsgShow(sim);
                    int i = sim.UseStata;
                    shw.ShowDialog();
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// 选中或取消选中状态时，更新选择需操作的卡号
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SimCardShow scs = (sender as CheckBox).BindingGroup.Items[0] as SimCardShow;

                // Unchecking any single row also unchecks the header box, so it never shows "all"
                // while a row is clear. Checking a row does not set the header box back on.
                if ((sender as CheckBox).IsChecked == false)
                {
                    ckbSelectedAll.IsChecked = false;
                    scs.IsSelected = false;
                }
                else
                    scs.IsSelected = true;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 搜索框获得光标时隐藏提示文字
        /// </summary>
        private void tbxDevId_GotFocus(object sender, RoutedEventArgs e)
        {
            lbCardHinit.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// 搜索框失去光标函数
        /// </summary>
        private void tbxDevId_LostFocus(object sender, RoutedEventArgs e)
        {
            // The hint label sits behind the transparent TextBox, so it is shown again only when
            // the box is left empty.
            if (string.IsNullOrEmpty(tbxDevId.Text))
                lbCardHinit.Visibility = System.Windows.Visibility.Visible;
            else
                lbCardHinit.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// 输入卡号时，清空已选分组
        /// </summary>
        private void tbxDevId_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Typing a card ID while groups are checked switches the search to ID mode. Every
                // group is unchecked, and the combo's source is reset to null and back so it
                // redraws the cleared checks.
                if (!string.IsNullOrEmpty(this.tbxDevId.Text) && this.mcmbxDevTeam.ChekedItems.Count > 0)
                {
                    string cardid = this.tbxDevId.Text;
                    foreach (var item in UserTeamList) { item.IsCheck = false; } mcmbxDevTeam.ItemsSource = null;
                    mcmbxDevTeam.ItemsSource = this.UserTeamList;
                    // The typed text is written back and the caret moved to its end, so typing
                    // carries on where it left off.
                    this.tbxDevId.Text = cardid;
                    this.tbxDevId.SelectionStart = cardid.Length;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 分组搜索提示的显示隐藏
        /// </summary>
        private void mcmbxDevTeam_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.mcmbxDevTeam.ChekedItems.Count < 1)
                    this.lbTeamHint.Visibility = System.Windows.Visibility.Visible;
                else
                {
                    this.lbTeamHint.Visibility = System.Windows.Visibility.Hidden;
                    this.tbxDevId.Text = "";
                    this.lbCardHinit.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 获取选中的sim卡列表
        /// </summary>
        /// <returns></returns>
        private string GetSelectCardList()
        {
            // A HashSet drops duplicate card numbers, so a card that appears in two rows is sent
            // only once.
            HashSet<string> list = new HashSet<string>();
            foreach (var item in ShowDataList)
            {
                // Only rows with PeltaroCard equal to "是" that are also checked count toward
                // renewal. Checked rows of other cards are ignored.
                if (item.PeltaroCard == "是" && item.IsSelected)
                {
                    list.Add(item.CardNumber);
                }
            }
            // An empty selection throws a localized message, which btnRenew_Click catches and
            // shows, so no renewal page opens.
            if (list.Count == 0)
                throw new Exception(MLanguage.Switch("请正确选择需要操作的卡号！", "Please select the correct card number to operate!"));

            // Joins the numbers with commas and removes the last comma. For example, cards A and B
            // give "A,B,", which becomes "A,B". Reaching this step means at least one number
            // exists, so the Remove always has a character to drop.
            StringBuilder sb = new StringBuilder();
            foreach (var item in list)
            {
                sb.Append(item + ",");
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }
        #region 排序比较
        /// <summary>
        /// 点击流量向上排序
        /// </summary>
        private void recFLefttUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the arrow for the sort already active switches back to DefaultSort. Any
            // other state switches to FlowUp. For example, FlowUp goes to DefaultSort, and
            // ExpireDown goes to FlowUp.
            try
            {
                // When SelectList is set, both lists are sorted so they keep the same order, but
                // the grid shows SelectList. Otherwise only ShowDataList is sorted and shown.
                if (SelectList != null)
                {
                    if (CompareType == IotCardCompareType.FlowUp)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        // CompareType is set before sorting, so its setter has already recoloured
                        // the arrows and the comparer gets the new mode.
                        SelectList.Sort(new IotCardComparer(CompareType));
                        // ItemsSource is set to null and then back, which makes the DataGrid
                        // re-read the List after an in-place Sort that raises no notification.
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.FlowUp;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                }
                else
                {
                    if (CompareType == IotCardCompareType.FlowUp)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.FlowUp;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 点击流量向下排序
        /// </summary>
        private void recFLefttDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle as the up arrow, using FlowDown: clicking it while FlowDown is active
            // goes back to DefaultSort, and otherwise it applies FlowDown.
            try
            {
                if (SelectList != null)
                {
                    if (CompareType == IotCardCompareType.FlowDown)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.FlowDown;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                }
                else
                {
                    if (CompareType == IotCardCompareType.FlowDown)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.FlowDown;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 点击到期日期向上排序
        /// </summary>
        private void recExpireUp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle for ExpireUp on the due-date column. Clicking it a second time restores
            // DefaultSort.
            try
            {
                if (SelectList != null)
                {
                    if (CompareType == IotCardCompareType.ExpireUp)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.ExpireUp;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                }
                else
                {
                    if (CompareType == IotCardCompareType.ExpireUp)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.ExpireUp;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 点击到期日期向下排序
        /// </summary>
        private void recExpireDown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same toggle for ExpireDown on the due-date column. Clicking it a second time
            // restores DefaultSort.
            try
            {
                if (SelectList != null)
                {
                    if (CompareType == IotCardCompareType.ExpireDown)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.ExpireDown;
                        SelectList.Sort(new IotCardComparer(CompareType));
                        ShowDataList.Sort(new IotCardComparer(CompareType)); dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = SelectList;
                    }
                }
                else
                {
                    if (CompareType == IotCardCompareType.ExpireDown)
                    {
                        CompareType = IotCardCompareType.DefaultSort;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                    else
                    {
                        CompareType = IotCardCompareType.ExpireDown;
                        ShowDataList.Sort(new IotCardComparer(CompareType));
                        dgridGather.ItemsSource = null;
                        dgridGather.ItemsSource = ShowDataList;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Matches the Brush set on the four arrows in the XAML, so a reset brings back their first
        /// look.
        /// </summary>
        private static System.Windows.Media.Brush DefaultBrush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF575757"));
        /// <summary>
        /// Colours the single arrow that matches the current CompareType.
        /// </summary>
        private static System.Windows.Media.Brush ActiveBrush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#248DFA"));

        /// <summary>
        /// Backing value for CompareType. It starts as the enum's default value until
        /// LoadAllDevInfo sets DefaultSort.
        /// </summary>
        private IotCardCompareType _comparetype;
        /// <summary>
        /// Never assigned in this class, so the sort handlers take the ShowDataList branch unless
        /// other code sets it.
        /// </summary>
        public List<SimCardShow> SelectList = null;
        /// <summary>
        /// The setter recolours the arrows and then stores the value. Exactly one arrow is active
        /// for FlowUp, FlowDown, ExpireUp and ExpireDown. DefaultSort and any other value reset all
        /// four arrows.
        /// </summary>
        public IotCardCompareType CompareType
        {
            set
            {
                // Dispatcher.Invoke is used because LoadAllDevInfo sets this property from its
                // worker thread. The call blocks until the brushes are changed.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    switch (value)
                    {
                        case IotCardCompareType.DefaultSort:
                            recFLefttUp.Brush = DefaultBrush;
                            recFLefttDown.Brush = DefaultBrush;
                            recExpireUp.Brush = DefaultBrush;
                            recExpireDown.Brush = DefaultBrush;
                            break;
                        case IotCardCompareType.FlowUp:
                            recFLefttUp.Brush = ActiveBrush;
                            recFLefttDown.Brush = DefaultBrush;
                            recExpireUp.Brush = DefaultBrush;
                            recExpireDown.Brush = DefaultBrush;
                            break;
                        case IotCardCompareType.FlowDown:
                            recFLefttUp.Brush = DefaultBrush;
                            recFLefttDown.Brush = ActiveBrush;
                            recExpireUp.Brush = DefaultBrush;
                            recExpireDown.Brush = DefaultBrush;
                            break;
                        case IotCardCompareType.ExpireUp:
                            recFLefttUp.Brush = DefaultBrush;
                            recFLefttDown.Brush = DefaultBrush;
                            recExpireUp.Brush = ActiveBrush;
                            recExpireDown.Brush = DefaultBrush;
                            break;
                        case IotCardCompareType.ExpireDown:
                            recFLefttUp.Brush = DefaultBrush;
                            recFLefttDown.Brush = DefaultBrush;
                            recExpireUp.Brush = DefaultBrush;
                            recExpireDown.Brush = ActiveBrush;
                            break;
                        default:
                            recFLefttUp.Brush = DefaultBrush;
                            recFLefttDown.Brush = DefaultBrush;
                            recExpireUp.Brush = DefaultBrush;
                            recExpireDown.Brush = DefaultBrush;
                            break;
                    }
                }));
                _comparetype = value;
            }
            get { return _comparetype; }
        }
        #endregion
        /// <summary>
        /// 加载用户所有设备信息
        /// </summary>
        private void LoadAllDevInfo()
        {
            // Runs on the worker thread. It refreshes card data, builds the display list and
            // counts, then does all control updates in one Dispatcher call.
            try
            {
                IotCardRead.Init.RefreshCardInfo();
                List<SimCardShow> list = new List<SimCardShow>();
                foreach (var item in IotCardRead.Init.UserDevCardInfo)
                {
                    list.Add(item.Value);
                }
                // AddSort is numbered in descending order of the dictionary's enumeration. For
                // example, three cards get 3, 2 and 1, so the first one enumerated gets the
                // highest value.
                int num = list.Count;
                foreach (var item in list)
                {
                    item.AddSort = num; num--;
                }

                // Setting the property also resets the arrow brushes through the Dispatcher before
                // the first sort.
                CompareType = IotCardCompareType.DefaultSort;
                list.Sort(new IotCardComparer(CompareType));
                foreach (var item in list)
                {
                    // Rows are kept only when the ICCID has more than one character and is not
                    // "--", so placeholder entries never reach the grid or the counts. A null
                    // ICCID would throw here and end loading through the catch.
                    if (item.ICCID.Length > 1 && item.ICCID != "--")
                        ShowDataList.Add(item);
                }
                // Counts only the filtered rows. UseStata 2, 3, 4 and 5 go to lbIsDueNum,
                // lbIsExcessNum, lbBeDueNum and lbBeExcessNum in that order, and any other value
                // is not counted.
                int isduenum = 0; int isexcelnum = 0; int beduenum = 0; int beexcelnum = 0;
                foreach (var item in ShowDataList)
                {
                    if (item.UseStata ==2)
                        isduenum++;
                    else if (item.UseStata == 3)
                        isexcelnum++;
                    else if (item.UseStata == 4)
                        beduenum++;
                    else if (item.UseStata == 5)
                        beexcelnum++;
                }
                // All control updates happen together on the UI thread. The overlay is hidden, the
                // page is enabled, the grid is bound, and the parent's top bar is enabled.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    recLoad.Visibility = System.Windows.Visibility.Hidden;
                    gridroot.IsEnabled = true;
                    dgridGather.ItemsSource = ShowDataList;

                    // Writes into IotCardManage.WinSelf, so that static instance must already
                    // exist when loading finishes.
                    IotCardManage.WinSelf.lbIsDueNum.Content = isduenum;
                    IotCardManage.WinSelf.lbIsExcessNum.Content = isexcelnum;
                    IotCardManage.WinSelf.lbBeDueNum.Content = beduenum;
                    IotCardManage.WinSelf.lbBeExcessNum.Content = beexcelnum;

                    IotCardManage.WinSelf.gridtop.IsEnabled = true;
                }));
            }
            catch (Exception ex)
            {
                // On failure only the overlay is hidden, so gridroot and the parent's top bar stay
                // disabled. The inner catch hides any error from the Dispatcher.
                MsgHint.Show(ex.Message);
                try
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        recLoad.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
                catch { }
            }

        }

        /// <summary>
        /// 语言切换
        /// </summary>
        private void LanguangeHint()
        {
            // Choices go through MLanguage.IsChinese: Chinese text when true, English otherwise.
            if (MLanguage.IsChinese)
            {
                this.lbTeamHint.Content = "分组搜索";
                this.lbCardHinit.Content = "BOX序列号 / SIM卡号 / ICCID";
                this.btnQuery.Content = "搜索";
                this.btnRenew.Content = "续费";

                // Columns with custom header content take their label through the header TextBox's
                // Text. Plain columns get a string Header.
                this.dgtxUseStata.Text = "使用情况";
                this.dgtxBoxId.Header = "设备ID";
                this.dgtxBName.Header = "设备名称";
                this.dgtxPeltaro.Header = "信捷卡";
                this.dgtxFLeftt.Text = "剩余流量";
                this.dgtxExpire.Text = "到期日期";

                this.dgtxIccid.Header = "ICCID";
                this.dgtxCarNo.Header = "卡号";
                this.dgtxState.Header = "状态";
                this.dgtxFUasge.Header = "当月使用流量";
                this.dgtxFTotal.Header = "套餐总流量";
                this.dgtxFUsedd.Header = "套餐已用流量";
                this.dgtxLCycle.Header = "生命周期";
                this.dgtxActive.Header = "激活日期";
                this.dgtxApnSte.Header = "联网状态";
                this.dgtxOperat.Header = "运营商";
            }
            else
            {
                this.lbTeamHint.Content = "Group search";
                this.lbCardHinit.Content = "Serial/SIM number/ICCID";
                this.btnQuery.Content = "search";
                this.btnRenew.Content = "renewal";

                this.dgtxUseStata.Text = "Condition";
                this.dgtxBoxId.Header = "Device ID";
                this.dgtxBName.Header = "Device name";
                this.dgtxPeltaro.Header = "PELTARO";
                this.dgtxFLeftt.Text = "surplus flow";
                this.dgtxExpire.Text = "Due date";

                this.dgtxIccid.Header = "ICCID";
                this.dgtxCarNo.Header = "Card number";
                this.dgtxState.Header = "state";
                this.dgtxFUasge.Header = "Monthly usage";
                this.dgtxFTotal.Header = "total data";
                this.dgtxFUsedd.Header = "used data";
                this.dgtxLCycle.Header = "Life cycle";
                this.dgtxActive.Header = "Activation";
                this.dgtxApnSte.Header = "Networking status";
                this.dgtxOperat.Header = "operator";
            }
        }
        /// <summary>
        /// Items bound to mcmbxDevTeam. Their ViewName holds the team names that btnQuery_Click
        /// sends to the group query.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Resource.ControlSelf.MultiComboBox.MultiCbxBaseData> UserTeamList = new ObservableCollection<Resource.ControlSelf.MultiComboBox.MultiCbxBaseData>();
        /// <summary>
        /// Set by the constructor, so it points to the most recently built page.
        /// </summary>
        public static IotShowList WinSelf;
        /// <summary>
        /// The single list the grid shows. Loading and searching refill this same instance instead
        /// of replacing it.
        /// </summary>
        public List<SimCardShow> ShowDataList = new List<SimCardShow>();
        /// <summary>
        /// 续费
        /// </summary>
        private void btnRenew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throws when nothing valid is selected, so navigation happens only with at least
                // one card number.
                string cardlist = GetSelectCardList();
                IotCardMenu iot = new IotCardMenu(cardlist);
                // The renewal page replaces the content of the parent's setMenuPage frame and
                // receives the comma-joined card numbers.
                IotCardManage.WinSelf.setMenuPage.Content = iot;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resets the parent page's TopMenuSelectID to 0 before every search.
                IotCardManage.WinSelf.TopMenuSelectID = 0;
                // An empty search box means a group search, and any text means a search by ID.
                if (string.IsNullOrEmpty(tbxDevId.Text))
                {
                    List<string> teams = new List<string>();
                    // With no group checked, every team in UserDoc.Init.DefaultList is queried, so
                    // an empty filter returns all groups.
                    if (mcmbxDevTeam.ChekedItems.Count < 1)
                    {
                        foreach (var item in UserDoc.Init.DefaultList)
                        {
                            teams.Add(item.TeamName);
                        }
                    }
                    else
                    {
                        foreach (var item in mcmbxDevTeam.ChekedItems)
                        {
                            teams.Add(item.ViewName);
                        }
                    }
                    var list = IotCardRead.Init.QueryCardInfoByTeam(teams);
                    ShowDataList.Clear();
                    foreach (var item in list)
                    {
                        ShowDataList.Add(item);
                    }
                    // Group results are sorted by the current CompareType, so the active arrow
                    // stays correct after a search.
                    ShowDataList.Sort(new IotCardComparer(CompareType));
                    dgridGather.ItemsSource = null;
                    dgridGather.ItemsSource = ShowDataList;
                }
                else
                {
                    List<string> teams = new List<string>();
                    // Several IDs may be typed, separated by ';'. Empty parts are skipped and the
                    // rest trimmed. For example, "A; B;" gives "A" and "B".
                    string[] strteams = tbxDevId.Text.Split(';');
                    foreach (var item in strteams)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                            teams.Add(item.Trim());
                    }
                    var list = IotCardRead.Init.QueryCardInfoById(teams);
                    ShowDataList.Clear();
                    foreach (var item in list)
                    {
                        ShowDataList.Add(item);
                    }
                    // ID results are bound in the order the query returns them, with no sort
                    // applied.
                    dgridGather.ItemsSource = null;
                    dgridGather.ItemsSource = ShowDataList;
                }
                // A success message is shown even when the query returns no rows.
                MsgHint.Show(MLanguage.Switch("搜索成功！", "Search succeeded!"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }
    }
}
