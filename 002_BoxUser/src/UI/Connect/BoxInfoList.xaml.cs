/*
 * Shows a list of controller boxes and lets the user pick one by double-clicking a row. The
 * constructor fills the grid and starts one background scan, which appends the found box only if
 * its IP is not already listed and then rebinds the grid on the UI thread. Choosing a row hands
 * the box and its device ID to the connection window, asks it to refresh the ID and password, and
 * closes this dialog.
 */
using BoxUser.Business.ConfigDoc;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace BoxUser.UI.Connect
{
    /// <summary>
    /// BoxInfoList.xaml 的交互逻辑
    /// </summary>
    public partial class BoxInfoList : Window
    {
        /// <summary>
        /// Private copy of the boxes given to the constructor, so that a box added by the scan does
        /// not change the caller's list.
        /// </summary>
        List<ABoxBase> BoxInfoGroup = new List<ABoxBase>();
        public BoxInfoList(List<ABoxBase> boxgroup)
        {
            this.InitializeComponent();
            // Runs after InitializeComponent because it writes to labels and column headers that
            // are created there.
            LanguangeHint();
            foreach (var item in boxgroup)
            {
                BoxInfoGroup.Add(item);
            }
            datagrid.ItemsSource = boxgroup;

            Thread t;
            // The scan runs off the UI thread so the dialog can show at once; as a background
            // thread it does not keep the process alive after the app exits.
            t = new Thread(new ThreadStart(BackgroundXnetScan));
            t.IsBackground = true;
            t.Start();
        }

        private void BackgroundXnetScan()
        {
            try
            {
                ABoxBase aBoxBase = CNetLan.XNetScanDevice();
                foreach (var item in BoxInfoGroup)
                {
                    // A box whose IP is already listed ends the scan with no change to the grid.
                    if (aBoxBase.DeviceIP == item.DeviceIP)
                        return;
                }
                BoxInfoGroup.Add(aBoxBase);
                // The grid is owned by the UI thread, so it can only be rebound through the
                // Dispatcher.
                this.Dispatcher.Invoke(() =>
                {
                    // A List raises no change events, so clearing ItemsSource and setting it again
                    // makes the grid read the list anew.
                    datagrid.ItemsSource = null;
                    datagrid.ItemsSource = BoxInfoGroup;
                });
            }
            catch(Exception)
            {

            }
        }

        private void LanguangeHint()
        {
            // Chinese keeps the texts set in the XAML; any other language replaces them with
            // English.
            if (MLanguage.IsChinese)
            {
              
            }
            else
            {
                this.lbtitle.Content = "LAN device list";
                this.lbhint.Content = "Double-click to select";
                this.DevName.Header = "Device name";
                this.DevceIp.Header = "IP address"; ;
                this.DevceID.Header = "Device ID";
                this.DevType.Header = "Model";
                this.Version.Header = "Version";
                this.Custom.Header = "Custom info";
            }
        }

        private void RecCloseWin_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The window has no title bar, so dragging its background is the only way to move
                // it; DragMove throws if the left button is no longer down, and that exception is
                // ignored.
                DragMove();
            }
            catch
            { }
        }

        private void DataGridRow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A ClickCount of 2 or more is treated as a double-click.
            if (e.ClickCount > 1)
            {
                try
                {
                    // With no row selected, SelectedIndex is -1, the lookup throws, and the catch
                    // leaves the dialog open.
                    ABoxBase aBoxBase = (datagrid.Items[datagrid.SelectedIndex] as ABoxBase);
                    CNetLan.WinSelf.SelectAbox = aBoxBase;
                    
                    // The device ID must be set before RefrshDevIDPassword is called, so that the
                    // refresh uses the ID of the chosen box.
                    CNetLan.WinSelf.boxDevID.DeviceID = aBoxBase.DeviceID;//选择装置同时选择对应装置ID
                    CNetLan.WinSelf.RefrshDevIDPassword();
                    Close();
                }
                catch
                { }
            }
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A selection is cleared only when the grid itself does not have keyboard focus.
                if (!datagrid.IsFocused)
                {
                    if (datagrid.SelectedItem != null)
                    {
                        datagrid.SelectedValue = null;
                    }
                }
            }
            catch { }
        }

       
    }
}
