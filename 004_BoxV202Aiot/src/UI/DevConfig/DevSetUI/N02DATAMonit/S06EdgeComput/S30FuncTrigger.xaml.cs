/*
 * Trigger page: lists the working function's trigger modes and shows a page for the selected one,
 * or an empty editor for a new one. The list is the same collection object as
 * FunctionObj.Triggers, so add, delete and clear act on the working copy at once, and the ListBox
 * follows through ObservableCollection notifications. The static WinSelf exposes the latest
 * instance.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S30FuncTrigger.xaml 的交互逻辑
    /// </summary>
    public partial class S30FuncTrigger : Page
    {
        /// <summary>
        /// Same reference as AddFunction.WinSelf.FunctionObj.Triggers; no separate copy is kept.
        /// </summary>
        public ObservableCollection<TriggerMode> TriggerList;
        public static S30FuncTrigger WinSelf;
        public S30FuncTrigger()
        {
            InitializeComponent();
            LanguangeHint();
            WinSelf = this;
            TriggerList = AddFunction.WinSelf.FunctionObj.Triggers;
            InitShow();
        }

        private void InitShow()
        {
            lbxList.ItemsSource = TriggerList;

            // With no triggers, the editor opens for a new one; otherwise selecting index 0 raises
            // SelectionChanged, which shows the first trigger.
            if (TriggerList.Count < 1)
            {
                S31TriggerEdit setone = new S31TriggerEdit(null);
                this.framPage.Content = setone;
            }
            else
            {
                this.lbxList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Holds the trigger page shown most recently.
        /// </summary>
        public S32TriggerShow LastTgSHowPage;
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null after the selected trigger is removed or the list is
                // cleared; the frame then keeps the page it had.
                if (lbxList.SelectedItem != null)
                {
                    S32TriggerShow setone = new S32TriggerShow(lbxList.SelectedItem as TriggerMode);
                    LastTgSHowPage = setone;
                    this.framPage.Content = setone;
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing null opens the editor without an existing trigger.
                S31TriggerEdit setone = new S31TriggerEdit(null);
                this.framPage.Content = setone;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected this passes null, which Remove finds nowhere, so nothing
                // is removed.
                TriggerList.Remove(lbxList.SelectedItem as TriggerMode);
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TriggerList.Clear();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
        #region UI相关
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            else
            {
                this.lbTitle.Content = "Trigger mode";
                this.btnAdd.Content = "add";
                this.btnDelete.Content = "delete";
                this.btnDeleteAll.Content = "del all";
            }
        }
        #endregion
    }
}
