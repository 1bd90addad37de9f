/*
 * Lists the function's triggers and shows a view or edit page for them in a side frame.
 * TriggerList is the same collection as AddFunction.WinSelf.FunctionObj.Triggers, so adding,
 * deleting and clearing act on the edited function directly. The bound ListBox follows these
 * changes through ObservableCollection notifications. The constructor publishes the page as the
 * static WinSelf and must run after AddFunction has set FunctionObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business.ConfigDoc.Config21;
using System.Collections.ObjectModel;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    ///
    /// S30FuncTrigger.xaml 的交互逻辑
    ///
    public partial class S30FuncTrigger : Page
    {
        ///
        ///列表界面
        ///
        public static S30FuncTrigger WinSelf;

        ///
        ///触发方式列表
        ///
        public ObservableCollection<TriggerMode> TriggerList;

        ///
        ///最近显示的那个触发方式的显示页面
        ///
        public S32TriggerShow LastTgSHowPage;
        
        /// <summary>
        /// With no triggers, an empty edit page is shown. Otherwise, selecting index 0 raises
        /// SelectionChanged, which loads the first trigger's view page.
        /// </summary>
        private void InitShow()
        {
            lbxList.ItemsSource = TriggerList;
            if (TriggerList.Count < 1) { framPage.Content = new S31TriggerEdit(null); }
            else { this.lbxList.SelectedIndex = 0; }
        }

        public S30FuncTrigger()
        {
            InitializeComponent();
            WinSelf = this;
            TriggerList = AddFunction.WinSelf.FunctionObj.Triggers;
            InitShow();
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null selection, as after Delete or Clear, leaves the frame's current page in
                // place.
                if (lbxList.SelectedItem != null)
                {
                    S32TriggerShow pageshow = new S32TriggerShow(lbxList.SelectedItem as TriggerMode);
                    // Keeps a reference to the page now shown in the frame.
                    LastTgSHowPage = pageshow;
                    framPage.Content = pageshow;
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///添加
        ///
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null argument opens the edit page for a new trigger; this click does not
                // change the list itself.
                S31TriggerEdit trigegeEdit = new S31TriggerEdit(null);
                framPage.Content = trigegeEdit;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///删除
        ///
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected the argument is null and Remove finds nothing, so the list
                // stays unchanged.
                TriggerList.Remove(lbxList.SelectedItem as TriggerMode);
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        ///
        ///清空
        ///
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clears the shared collection, which removes every trigger from the edited
                // function at once.
                TriggerList.Clear();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
    }
}
