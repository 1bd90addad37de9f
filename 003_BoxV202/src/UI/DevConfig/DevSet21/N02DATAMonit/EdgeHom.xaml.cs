/*
 * Shows the shared edge-function list from Business.ConfigDoc.AboxInfo21.Init.EdgeInfo in a grid
 * and edits that list in place. The constructor binds the grid to FunctionList, and Page_Loaded
 * reads the stored configuration once. The Delete key removes rows from the same list, while a
 * double-click or the create button opens an AddFunction window and hides ConfigView21.Winself.
 * Compiling runs CrossCompile over the list and only then writes the configuration.
 */
using BasePublicLib.Comm;
using BoxV2_02.Business;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
using BoxV2_02.Business.ConfigDoc.Config21.EdgeCompute;
using BoxV2_02.Resource.ControlSelf;
using BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    public partial class EdgeHom : Page
    {
        /// <summary>
        /// Holds the most recently constructed page so other code can reach it, for example to call
        /// RefrushFuncList.
        /// </summary>
        public static EdgeHom WinSelf { get; set; }

        public EdgeHom()
        {
            InitializeComponent();
            WinSelf = this;
            this.datagrid.ItemsSource = Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loaded can fire more than once; the IsLoad check keeps the stored configuration
                // from being read again.
                if (Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.IsLoad == false)
                {
                    Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.ReadEdgeConfig();
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
    
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A mouse press on the page while the grid lacks focus clears the selection, so a
                // following Delete press removes nothing.
                if (!this.datagrid.IsFocused)
                {
                    if (this.datagrid.SelectedItem != null)
                    {
                        this.datagrid.SelectedValue = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 删除列表
        /// </summary>
        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Walks the selection from the end so the remaining indexes stay valid if
                    // removing an item from FunctionList also shrinks SelectedItems.
                    for (int i = this.datagrid.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        Business.ConfigDoc.Config21.EdgeFunction obj = this.datagrid.SelectedItems[i] as Business.ConfigDoc.Config21.EdgeFunction;
                        Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList.Remove(obj);
                    }
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        public void RefrushFuncList()
        {
            try
            {
                // Assigning the same list again would not make the grid reread it; clearing
                // ItemsSource first forces every row to be rebuilt from FunctionList.
                this.datagrid.ItemsSource = null;
                this.datagrid.ItemsSource = Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList;
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // ClickCount above 1 marks a double-click; with no row selected SelectedIndex is
                // -1, the indexer throws and the empty catch ignores it.
                if (e.ClickCount > 1)
                {
                    Business.ConfigDoc.Config21.EdgeFunction edgeFunction = this.datagrid.Items[this.datagrid.SelectedIndex] as Business.ConfigDoc.Config21.EdgeFunction;
                    AddFunction window = new AddFunction(edgeFunction);
                    window.Show();
                    ConfigView21.Winself.Hide();
                }
            }
            catch
            {
            }
        }

        private void BtnCreatFunc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes null rather than an existing function.
                AddFunction window = new AddFunction(null);
                window.Show();
                ConfigView21.Winself.Hide();
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        /// <summary>
        /// 保存修改
        /// </summary>
        private void BtnCompile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CompileLibFile runs before WriteEdgeConfig, so a compile exception skips the
                // save and goes to the hint; the success text appears only when both calls return.
                byte[] data = CrossCompile.CompileLibFile(Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.FunctionList);
                Business.ConfigDoc.AboxInfo21.Init.EdgeInfo.WriteEdgeConfig(data);
                MsgHint.Show("编译成功！");
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }
    }
}
