/*
 * Hosts the three-page editor for one edge function and commits its result. The constructor
 * publishes the window through the static WinSelf and builds a working EdgeFunction before
 * creating the three pages, because each page's constructor reads AddFunction.WinSelf.FunctionObj.
 * The tree items and the back/next buttons all go through SelectPage, which swaps the page shown
 * in the frame and enables or disables the buttons. On OK the base page is validated, its texts
 * and the editor source are written into the working copy, and that copy is either copied back
 * into the function being edited or appended to the device's function list; the list window is
 * then refreshed and this window closes.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// AddFunction.xaml 的交互逻辑
    /// </summary>
    public partial class AddFunction : Window
    {
        /// <summary>
        /// Working copy that all three pages read and edit; in edit mode it starts as a copy of the
        /// passed function, so the caller's object changes only when OK is pressed.
        /// </summary>
        public EdgeFunction FunctionObj;
        /// <summary>
        /// The function being edited, as passed to the constructor; left null when creating a new
        /// one.
        /// </summary>
        public EdgeFunction FunctionObjModify;

        /// <summary>
        /// True when the constructor received an existing function; BtnOK_Click uses it to choose
        /// between copying back and appending.
        /// </summary>
        public bool IsModify { get; set; }

        /// <summary>
        /// 本窗体
        /// </summary>
        public static AddFunction WinSelf { get; set; }

        /// <summary>
        /// Pass null to create a new function, or an existing one to edit it.
        /// </summary>
        public AddFunction(EdgeFunction functionobj)
        {
            InitializeComponent();
            LanguangeHint();
            try
            {
                // Must be set before the pages below are built, since their constructors read
                // AddFunction.WinSelf.FunctionObj.
                WinSelf = this;
                if (functionobj == null)
                {
                    IsModify = false;
                    FunctionObj = new EdgeFunction(AboxInfo.Init.EdgeInfo.FunctionList);
                }
                else
                {
                    IsModify = true;
                    FunctionObjModify = functionobj;
                    FunctionObj = new EdgeFunction(AboxInfo.Init.EdgeInfo.FunctionList);
                    // Edits go to this copy, so Cancel leaves the original as it was.
                    FunctionObj.CopyFunction(functionobj);
                }
                // Built after FunctionObj is assigned for the same reason; if anything above
                // throws, the message is shown and these pages stay null.
                FuncBase = new S10FuncBase();
                FuncContent = new S20FuncContent();
                FuncTrigger = new S30FuncTrigger();

            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        #region UI相关
        /// <summary>
        /// Keeps the Chinese texts from the XAML when the language is Chinese and swaps in English
        /// ones otherwise.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            else
            {
                this.lbDevInfo.Text = "Edge calculation";
                this.lbTreeData.Content = "Config";
                this.BtnBack.Content = "Last";
                this.BtnNext.Content = "Next";
                this.BtnOK.Content = "OK";
                this.BtnCancel.Content = "Cancel";
            }
        }
        /// <summary>
        /// 页面载入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Child items are added in page order, so the tree item at index i shows page i +
                // 1; the back and next handlers rely on this mapping.
                TreeViewItem titemSetSys = new TreeViewItem() { Header = MLanguage.Switch("基本信息", "Basic info"), Height = 40 };
                TreeViewItem titemSetAll = new TreeViewItem() { Header = MLanguage.Switch("函数内容", "Fun content"), Height = 40 };
                TreeViewItem titemSetComm = new TreeViewItem() { Header = MLanguage.Switch("触发方式", "trigger mode") };


                titemSetSys.Selected += BaseInfo_Selected;
                titemSetAll.Selected += Content_Selected;
                titemSetComm.Selected += Trigger_Selected;

                this.titemSetup.Items.Add(titemSetSys);
                this.titemSetup.Items.Add(titemSetAll);
                this.titemSetup.Items.Add(titemSetComm);
                // _selectpage starts at 0, so this assignment puts the base page in the frame;
                // selecting item 0 afterwards raises BaseInfo_Selected, which sets 1 again and
                // changes nothing.
                SelectPage = 1;
                (this.titemSetup.Items[0] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 关闭窗体事件
        /// </summary>
        private void Window_Closing()
        {
            try
            {
                // Closes this dialog and brings the configuration window back into view.
                this.Close();
                ConfigView.Winself.Show();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 标题栏左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not down; that case is ignored.
                this.DragMove();
            }
            catch { }
        }
        /// <summary>
        /// 窗体的小图标左键按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Acts by the Name of the clicked rectangle; the close rectangle ends in
                // Window_Closing, the same path as Cancel.
                Rectangle mclickbutton = sender as Rectangle;
                switch (mclickbutton.Name)
                {
                    case "recMinWin":
                        this.WindowState = WindowState.Minimized;
                        break;
                    case "recMaxWin":
                        if (this.WindowState == WindowState.Maximized)
                        {
                            this.WindowState = WindowState.Normal;
                        }
                        else
                        {
                            this.WindowState = WindowState.Maximized;
                        }
                        break;
                    case "recCloseWin":
                        this.Window_Closing();
                        break;
                    default:
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// 矩形菜单项获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush(
                   (Color)ColorConverter.ConvertFromString("#EDEDED")); //背景色
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuTriggerBrush;
                }
            }
            catch { }

        }
        /// <summary>
        /// 矩形菜单项失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush();
                if ((sender as Border).OpacityMask != topMenuSelectBrush)
                {
                    (sender as Border).OpacityMask = topMenuDefaultBrush;
                }
            }
            catch { }
        }

        /// <summary>
        /// Shared brushes; the hover handlers compare OpacityMask against them by reference, so a
        /// border masked with topMenuSelectBrush keeps that mask on enter and leave.
        /// </summary>
        private static SolidColorBrush topMenuDefaultBrush
            = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89")); //背景色
        private static SolidColorBrush topMenuSelectBrush
            = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA")); //背景色
        private static SolidColorBrush topMenuTriggerBrush
            = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7")); //背景色
        #endregion

        #region 模块逻辑
        /// <summary>
        /// Current page, 1 to 3: basic info, source, triggers. The frame and buttons change only
        /// when the value differs, so setting the current page again does nothing. Back is off on
        /// page 1 and Next is off on page 3, which keeps the button steps within range. Any other
        /// value is stored without touching the frame.
        /// </summary>
        public int SelectPage
        {
            get { return _selectpage; }
            set
            {
                if (value != _selectpage)
                {
                    if (value == 1)
                    {
                        setMenuPage.Content = FuncBase;
                        BtnBack.IsEnabled = false;
                        BtnNext.IsEnabled = true;
                    }
                    else if (value == 2)
                    {
                        setMenuPage.Content = FuncContent;
                        BtnBack.IsEnabled = true;
                        BtnNext.IsEnabled = true;
                    }
                    else if (value == 3)
                    {
                        setMenuPage.Content = FuncTrigger;
                        BtnBack.IsEnabled = true;
                        BtnNext.IsEnabled = false;
                    }
                }
                _selectpage = value;
            }
        }
        /// <summary>
        /// 基本信息页面
        /// </summary>
        public S10FuncBase FuncBase;
        private S20FuncContent FuncContent;
        private S30FuncTrigger FuncTrigger;
        /// <summary>
        /// Backing field; stays 0 until Window_Loaded selects the first page.
        /// </summary>
        private int _selectpage;
        /// <summary>
        /// 选择[基本信息]条目，显示基本信息内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void BaseInfo_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectPage = 1;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 选择[函数内容]条目，显示函数内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Content_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectPage = 2;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 选择[触发方式]条目，显示触发方式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Trigger_Selected(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectPage = 3;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Example from page 3: SelectPage becomes 2 and Items[1] is selected; its Selected
                // handler sets 2 again, which is a no-op, so the tree highlight follows the page.
                SelectPage--;
                (this.titemSetup.Items[SelectPage - 1] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 下一步按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only leaving the base page is validated; if CheckPageValue throws, the increment
                // is skipped and its message is shown, so the user stays on page 1.
                if (SelectPage == 1)
                {
                    FuncBase.CheckPageValue();
                }
                SelectPage++;
                (this.titemSetup.Items[SelectPage - 1] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        /// <summary>
        /// 向上查找指定类型的可视父元素
        /// </summary>
        /// <param name="source"></param>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }
        /// <summary>
        /// 取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Window_Closing();
        }
        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validated again because OK can be pressed from any page and the name may have
                // been changed after leaving page 1.
                FuncBase.CheckPageValue();
                FunctionObj.FuncName = FuncBase.tbxName.Text;
                FunctionObj.Remake = FuncBase.tbxRemake.Text;
                FunctionObj.Author = FuncBase.tbxAuthor.Text;
                // The change time is stamped on every OK, for new and edited functions alike.
                FunctionObj.ModifyTime = System.DateTime.Now;

                // Triggers are not read here: the trigger page edits FunctionObj.Triggers
                // directly.
                FunctionObj.Content = FuncContent.tbxCLanguage.Text;

                if (IsModify)
                {
                    // Copying into the original object keeps its place in the function list
                    // instead of adding a second entry.
                    FunctionObjModify.CopyFunction(FunctionObj);
                }
                else
                {
                    AboxInfo.Init.EdgeInfo.FunctionList.Add(FunctionObj);
                }
                // The list window is redrawn only after the list or the edited object has changed.
                EdgeHom.WinSelf.RefrushFuncList();
                this.Window_Closing();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        #endregion
    }
}
