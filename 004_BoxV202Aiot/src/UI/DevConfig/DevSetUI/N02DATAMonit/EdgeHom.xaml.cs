/*
 * Shows the device's edge-computing function list and lets the user change it, compile it and
 * switch edge computing on or off. Every operation works on one shared list,
 * AboxInfo.Init.EdgeInfo.FunctionList: the constructor binds the grid to it, the load handler
 * fills it once from the stored configuration, the Delete key removes rows from it, and the
 * compile button turns the whole list into bytes and writes them back as the new configuration.
 * Adding or editing opens an AddFunction window and hides ConfigView.Winself. RefrushFuncList
 * rebinds the grid after the list has been changed.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using BoxV2_02_Aiot.Business.ConfigDoc.EdgeCompute;
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// EdgeHom.xaml 的交互逻辑
    /// </summary>
    public partial class EdgeHom : Page
    {
        /// <summary>
        /// Set by every constructor, so it always points at the most recently created page.
        /// </summary>
        public static EdgeHom WinSelf { get; set; }      

        #region[=====初始化语言======]
        /// <summary>
        /// The Chinese texts come from the XAML; for any other language each named control is
        /// overwritten here.
        /// </summary>
        private void LanguangeHint()
        { 
            if (MLanguage.IsChinese)
            {
                // 中文不用转换
            }
            else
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
        }
        #endregion

        #region[=====页面加载=====]
        public EdgeHom()
        {
            InitializeComponent(); 
            // Must run after InitializeComponent, because the named controls it changes are null
            // until then.
            LanguangeHint();
            WinSelf = this; 
            // 数据绑定
            datagrid.ItemsSource = AboxInfo.Init.EdgeInfo.FunctionList;
        }
         
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switch status 0 stands for enabled and 2 for disabled;
                // swEnable_PreviewMouseLeftButtonDown reads the status with the same mapping.
                if (AboxInfo.Init.IsEdgeComputer) swEnable.Status = 0;
                else swEnable.Status = 2;

                // 加载初始配置函数
                if (!AboxInfo.Init.EdgeInfo.IsLoad)
                { 
                    // The IsLoad check skips the read when EdgeInfo reports the configuration as
                    // already loaded, so showing the page again does not reload it over unsaved
                    // edits.
                    AboxInfo.Init.EdgeInfo.ReadEdgeConfig();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion


        #region[=====数据显示表控制=====]
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A click on an empty area of the page clears the grid selection unless the grid
                // has focus; any exception here is ignored.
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


        private void Datagrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Delete)
                {
                    // Walks SelectedItems from the end, so the lower indexes stay valid if
                    // removing rows from the bound list shrinks the selection.
                    for(int i= this.datagrid.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        EdgeFunction edge = this.datagrid.SelectedItems[i] as EdgeFunction;
                        AboxInfo.Init.EdgeInfo.FunctionList.Remove(edge);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 函数列表刷新
        /// </summary>
        public void RefrushFuncList()
        {
            try
            { 
                // Setting null first forces the grid to rebuild its rows; assigning the same list
                // instance again would not change the property.
                datagrid.ItemsSource = null;
                datagrid.ItemsSource = AboxInfo.Init.EdgeInfo.FunctionList;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 双击显示函数详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A ClickCount above 1 means a double-click. If no row is selected, SelectedIndex
                // is -1, the indexer throws, and the empty catch swallows the error.
                if (e.ClickCount > 1)
                {
                    EdgeFunction edge = datagrid.Items[datagrid.SelectedIndex] as EdgeFunction;
                    // Passing the existing function opens the window to edit it; the button
                    // handler passes null instead.
                    S06EdgeComput.AddFunction add = new S06EdgeComput.AddFunction(edge);
                    add.Show();
                    
                    // 隐藏主窗口
                    ConfigView.Winself.Hide();
                } 
            }
            catch
            {
            }
        }

        #endregion 

        #region[=====按钮控制函数=====]
        private void BtnCreatFunc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S06EdgeComput.AddFunction add = new S06EdgeComput.AddFunction(null);
                add.Show();

                // 隐藏主窗口
                ConfigView.Winself.Hide();
            }
            catch(Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }



        private void BtnCompile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If compiling throws, WriteConfig is never reached, the stored configuration
                // stays as it was, and the exception text is shown.
                byte[] compileInfo = CrossCompile.CompileLibFile(AboxInfo.Init.EdgeInfo.FunctionList);
                 
                // 生成新的配置文档
                AboxInfo.Init.EdgeInfo.WriteEdgeConfig(compileInfo);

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
                // Only reacts when the pointer is over bord2. The status read here is the one
                // before the toggle: 0 means edge computing is being switched off, 2 means it is
                // being switched on.
                if (!swEnable.bord2.IsMouseOver) return;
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
                // Marking the event handled stops the switch's own handling of this press.
                // AboxInfo.Init.IsEdgeComputer goes back to its state before the failed write.
                AboxInfo.Init.IsEdgeComputer = oldEdge;
                MsgHint.Show(MLanguage.Switch("写入配置失败！", "Failed to write configuration!"));
                e.Handled = true;
            }
        }
        #endregion

    }
}
