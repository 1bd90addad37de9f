/*
 * Hosts a three-step wizard that edits one EdgeFunction and writes it into the configuration's
 * function list when the user confirms. The constructor publishes the window through the static
 * WinSelf and prepares FunctionObj before it builds the three pages, because each page constructor
 * reads AddFunction.WinSelf.FunctionObj. In modify mode FunctionObj is a working copy, and the
 * passed object is overwritten only in BtnOK_Click; in new mode the fresh object is appended to
 * the list there. The tree items and the Back/Next buttons both drive navigation through the
 * SelectPage property. Every exit path goes through Window_Closing, which brings the main
 * configuration window back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// AddFunction.xaml 的交互逻辑
    /// </summary>
    public partial class AddFunction : Window
    {
        /// <summary>
        /// Shared brush instances. The hover handlers compare OpacityMask by reference against
        /// topMenuSelectBrush, so a border counts as selected only when it holds this exact object.
        /// </summary>
        static Brush topMenuDefaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B5C89"));
        static Brush topMenuSelectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#248DFA"));
        static Brush topMenuTriggerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5071A7"));

        ///
        /// 是否修改模式
        ///
        public bool IsModify
        { get; set; }

        ///
        ///当前配置文件的函数对象信息，修改时直接赋值函数对象，新建时实例化一个函数对象；结果确定时会自动添加进包含列表并刷新此界面的函数列表
        ///
        public EdgeFunction FunctionObj;
        /// <summary>
        /// Set only in modify mode. This is the caller's object, which receives FunctionObj's
        /// values through CopyFunction when the user confirms.
        /// </summary>
        public EdgeFunction FunctionObjModify;
        
        ///
        ///当前界面为静态窗口
        ///
        public static AddFunction WinSelf { get; set; }

        /// <summary>
        /// FuncBase is public because S20FuncContent reads its FuncName for compiling. BtnOK_Click
        /// reads the controls of all three pages directly.
        /// </summary>
        public S10FuncBase FuncBase;
        S20FuncContent FuncContent;
        S30FuncTrigger FuncTrigger;

        public AddFunction(EdgeFunction functionobj)
        {
            InitializeComponent();
            try
            {
                // Must be assigned before the pages are constructed, since their constructors
                // fetch FunctionObj through WinSelf; in the other order they would read a previous
                // window or null.
                WinSelf = this;
                if (functionobj == null)
                {
                    IsModify = false;
                    FunctionObj = new EdgeFunction(BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList);
                }
                else
                {
                    IsModify = true;
                    FunctionObjModify = functionobj;

                    FunctionObj = new EdgeFunction(BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList); //创建临时变量,修改完成后在赋给原本的
                    FunctionObj.CopyFunction(functionobj);
                }
                // Each page captures FunctionObj in its constructor, so FunctionObj must already
                // be final when these three lines run.
                FuncBase = new S10FuncBase();
                FuncContent = new S20FuncContent();
                FuncTrigger = new S30FuncTrigger();
                
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///窗口加载
        ///
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Items are added in page order, so item index i corresponds to SelectPage i + 1;
                // BtnBack_Click and BtnNext_Click rely on that mapping.
                TreeViewItem trBaseInfo = new TreeViewItem() { Header = "基本信息", Height = 40 };
                TreeViewItem trContent = new TreeViewItem() { Header = "函数内容", Height = 40 };
                TreeViewItem trTrigger = new TreeViewItem() { Header = "触发方式" };
                trBaseInfo.Selected += BaseInfo_Selected;
                trContent.Selected += Content_Selected;
                trTrigger.Selected += Trigger_Selected;
                titemSetup.Items.Add(trBaseInfo);
                titemSetup.Items.Add(trContent);
                titemSetup.Items.Add(trTrigger);
                // Setting the page first shows FuncBase. Selecting the first item then raises
                // BaseInfo_Selected, which sets 1 again and returns early in the setter.
                SelectPage = 1;
                (titemSetup.Items[0] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///窗口关闭完成工作
        ///
        private void Window_Closing()
        {
            // Not a WPF Closing handler. The close icon, Cancel and OK call it directly; it closes
            // this window and shows the configuration window again.
            try
            {
                this.Close();
                ConfigView21.Winself.Show();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        ///
        ///移动窗口
        ///
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed as it runs, so the
                // exception is swallowed.
                this.DragMove();
            }
            catch { }
        }

        ///
        ///点击窗口最大化，最小化，关闭按钮
        ///
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Rectangle rect = sender as Rectangle;
                // Dispatches by the element's x:Name. A sender that is not a Rectangle gives a
                // null reference, which the empty catch absorbs.
                switch (rect.Name)
                {
                    case "recMinWin": this.WindowState = WindowState.Minimized; break;
                    case "recMaxWin": if (this.WindowState == WindowState.Maximized)
                        { this.WindowState = WindowState.Normal; }
                        else
                        { this.WindowState = WindowState.Maximized; }
                        break;
                    case "recCloseWin": this.Window_Closing(); break;
                    default: break;
                }
            }
            catch { }
        }

        ///
        ///鼠标进入顶部菜单
        ///
        private void BorderBack_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EDEDED"));
                // A border whose mask is the exact select brush keeps it; any other mask is
                // replaced by the hover brush, so hovering never overrides the selected look.
                if (ReferenceEquals((sender as Border).OpacityMask, topMenuSelectBrush)) { }
                else { (sender as Border).OpacityMask = topMenuTriggerBrush; }
            }
            catch { }
        }

        ///
        ///鼠标离开顶部菜单
        ///
        private void BorderBack_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Border).Background = new SolidColorBrush();
                // The same rule applies on leave: borders that are not selected fall back to the
                // default brush, and the selected one is left alone.
                if (ReferenceEquals((sender as Border).OpacityMask, topMenuSelectBrush)) { }
                else { (sender as Border).OpacityMask = topMenuDefaultBrush; }
            }
            catch { }
        }

        ///
        ///当前选择的页面
        ///
        private int _selectpage;
        /// <summary>
        /// Swaps the frame content and the Back/Next enabled state for pages 1, 2 and 3. Back is
        /// disabled on page 1 and Next on page 3, which keeps the buttons' steps inside 1 to 3. Any
        /// other value is stored without changing the view.
        /// </summary>
        public int SelectPage
        {
            get { return _selectpage; }
            set
            {
                // Returning early on an equal value makes the tree's Selected handlers harmless
                // after the buttons have already set the page.
                if (value == _selectpage) { return; }
                else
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
        /// Selecting a tree item changes the page without calling CheckPageValue, so page 1 can be
        /// left this way without validation.
        /// </summary>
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
        

        ///
        ///向前界面转换
        ///
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Decrements first, then selects the tree item at index SelectPage - 1. Example:
                // from page 3, SelectPage becomes 2 and Items[1] is selected; its Selected handler
                // sets 2 again, which the setter ignores.
                SelectPage--;
                (titemSetup.Items[SelectPage - 1] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///向后界面转换
        ///
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only leaving page 1 is validated. CheckPageValue throws on a bad value, so the
                // increment is skipped and the message is shown instead.
                if (SelectPage == 1) { FuncBase.CheckPageValue(); }
                SelectPage++;
                (titemSetup.Items[SelectPage - 1] as TreeViewItem).IsSelected = true;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        /// <summary>
        /// Walks up the visual tree from source until it reaches an element whose runtime type is
        /// exactly T, not a subclass. It returns null if it passes the root.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source;
        }

        ///
        /// 取消
        ///
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Window_Closing();
        }

        ///
        /// 确定
        ///
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs before any field is written, so a failed check leaves FunctionObj and the
                // list unchanged and keeps the window open. It also covers the case where page 1
                // was left through the tree.
                FuncBase.CheckPageValue();
                // Values are read straight from the page controls; the pages used FunctionObj only
                // to fill themselves. Triggers need no copy here because S30FuncTrigger edits
                // FunctionObj.Triggers in place.
                FunctionObj.FuncName = FuncBase.tbxName.Text;
                FunctionObj.Remake = FuncBase.tbxRemake.Text;
                FunctionObj.Author = FuncBase.tbxAuthor.Text;
                // ModifyTime is stamped on every confirm, including a modify with no changes.
                FunctionObj.ModifyTime = DateTime.Now;

                FunctionObj.Content = FuncContent.tbxCLanguage.Text;

                if (IsModify)
                {
                    // The caller's object is updated in place through CopyFunction rather than
                    // replaced in the list.
                    this.FunctionObjModify.CopyFunction(FunctionObj);
                }
                else
                {
                    // A new function enters the shared list only here; until confirm it exists
                    // only in this window.
                    BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList.Add(FunctionObj);
                }

                // Refreshes the function list of the EdgeHom window before this window closes.
                EdgeHom.WinSelf.RefrushFuncList();
                this.Window_Closing();
            }
            catch (Exception err)
            {
                // On failure the window stays open so the user can correct the input.
                MessageBox.Show(err.Message);
            }
        }
    }
}
