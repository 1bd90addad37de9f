/*
 * Lists the box's edge-computing functions in a grid bound directly to
 * AboxInfo.Init.EdgeInfo.FunctionList, so pressing Delete on selected rows removes them from that
 * shared list. Adding a function, or double-clicking a row, opens an AddFunction window and hides
 * ConfigView's window; RefrushFuncList rebinds the grid afterwards. Compile save turns the whole
 * list into bytes with CrossCompile and writes them to the box, and the switch writes the
 * edge-computing flag. On load the page copies the flag into the switch and reads the stored
 * configuration once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BasePublicLib.Comm;
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.EdgeCompute;
using SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// EdgeHom.xaml 的交互逻辑
    /// </summary>
    public partial class EdgeHom : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set to the most recently constructed page, so code holding no reference to it can still
        /// reach its public RefrushFuncList.
        /// </summary>
        public static EdgeHom WinSelf { get; set; }
        private void LanguangeHint()
        {
            // Only the non-Chinese branch changes any text; the Chinese captions come from the
            // XAML.
            try
            {
                if (!MLanguage.IsChinese)
                {
                    hlbHint.Content = "Tip: You can Delete the selected function by using the delete key";
                    hlbtitle.Content = "Edge calculation";
                    htSerialNo.Header = "IDX";
                    htFuncName.Header = "name";
                    htUsingNum.Header = "quote";
                    htRemake.Header = "description";
                    BtnCreatFunc.Content = "Add Function";
                    BtnCompile.Content = "Compile save";
                    swEnable.TextLeft = "start";
                    swEnable.TextRight = "stop";
                }
                else
                {

                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        public EdgeHom()
        {
            InitializeComponent();

            LanguangeHint();
            WinSelf = this;
            datagrid.ItemsSource = AboxInfo.Init.EdgeInfo.FunctionList;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Status 0 and 2 are the same two switch positions that
                // swEnable_PreviewMouseLeftButtonDown tests.
                if (AboxInfo.Init.IsEdgeComputer)
                    swEnable.Status = 0; ///开启
                else swEnable.Status = 2;///关闭

                // IsLoad guards the read, so revisiting the page does not read the configuration
                // from the box again.
                if (!AboxInfo.Init.EdgeInfo.IsLoad)
                {
                    AboxInfo.Init.EdgeInfo.ReadEdgeConfig();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clears the selection when a click lands in the page while the DataGrid element
                // itself is not focused.
                if (datagrid.IsFocused == false)
                {
                    if (datagrid.SelectedItem != null)
                    {
                        datagrid.SelectedValue = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }

        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Walks backwards because each removal from the bound list can also drop that
                    // item from SelectedItems. With three rows selected, indices 2, 1 and 0 stay
                    // valid as the count falls.
                    for (int i = datagrid.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        EdgeFunction item = datagrid.SelectedItems[i] as EdgeFunction;
                        AboxInfo.Init.EdgeInfo.FunctionList.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        public void RefrushFuncList()
        {
            try
            {
                // Assigning the same list instance again would leave ItemsSource unchanged.
                // Setting it to null first forces the grid to rebuild its rows from the list's
                // current contents.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = AboxInfo.Init.EdgeInfo.FunctionList;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A ClickCount above 1 marks a double click. The row is taken by SelectedIndex; if
                // that is -1 the indexer throws, and the empty catch drops the click.
                if (e.ClickCount > 1)
                {
                    EdgeFunction item = datagrid.Items[datagrid.SelectedIndex] as EdgeFunction;
                    AddFunction addWin = new AddFunction(item);
                    addWin.Show();
                    ConfigView.Winself.Hide();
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
                // Passes null where the double-click handler passes the chosen function.
                AddFunction addWin = new AddFunction(null);
                addWin.Show();
                ConfigView.Winself.Hide();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnCompile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The success message appears only when compiling and writing both return without
                // throwing; either failure shows its exception message instead.
                Byte[] RdBuffer = CrossCompile.CompileLibFile(AboxInfo.Init.EdgeInfo.FunctionList);
                AboxInfo.Init.EdgeInfo.WriteEdgeConfig(RdBuffer);
                MsgHint.Show(MLanguage.Switch("编译成功！", "Compilation succeeded!"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void swEnable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool oldEdge = AboxInfo.Init.IsEdgeComputer;
            try
            {
                // Presses outside the switch's bord2 part are ignored.
                if (!swEnable.bord2.IsMouseOver)
                    return;
                // The flag is set to the opposite of the current position before writing, so
                // WriteConfig sends the new state. A Status other than 0 or 2 writes nothing.
                if (swEnable.Status == 0)
                {
                    AboxInfo.Init.IsEdgeComputer = false;
                    DevComm.Init.WriteConfig(ConfigType.EdgeComputer, AboxInfo.Init);
                }
                else if (swEnable.Status == 2)
                {
                    AboxInfo.Init.IsEdgeComputer = true;
                    DevComm.Init.WriteConfig(ConfigType.EdgeComputer, AboxInfo.Init);
                }
            }
            catch (Exception)
            {
                AboxInfo.Init.IsEdgeComputer = oldEdge;
                MsgHint.Show(MLanguage.Switch("写入配置失败！", "Failed to write configuration!"));
                // Marking the preview event handled stops it from routing on to the switch's own
                // handlers after a failed write.
                e.Handled = true;
            }

        }
    }
}
