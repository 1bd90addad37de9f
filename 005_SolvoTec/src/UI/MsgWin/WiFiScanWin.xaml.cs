/*
 * Lets the user pick one Wi-Fi hotspot from the scan results of the current device, which the
 * config layer provides as JSON. On load, each entry in the "Signal" array becomes a WiFiScan
 * object; the list is sorted and bound to the tree view. Clicking a row records it in SelectObj.
 * The caller gets SelectObj back from ShowDialog(bool) once the window closes, or null if the user
 * cancels or closes the window.
 */
using SolvoTec.Business;
using System;
using System.Collections.Generic;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SolvoTec.Business.ConfigDoc;
using Newtonsoft.Json.Linq;
using static SolvoTec.Business.DevComm;

namespace SolvoTec.UI.MsgWin
{
    /// <summary>
    /// WiFiScanWin.xaml 的交互逻辑
    /// </summary>
    public partial class WiFiScanWin : Window
    {
        /// <summary>
        /// Holds the row last clicked; it is reset to null on cancel or close so that the caller
        /// can tell a cancel from a pick.
        /// </summary>
        WiFiScan SelectObj;
        List<WiFiScan> scanlist = new List<WiFiScan>();
        
        public WiFiScanWin()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!MLanguage.IsChinese)
            {
                this.Title = "WiFi Scan";
                lbtitle.Content = "Select a WiFi hotspot";
                btnCancel.Content = "Cancel";
                btnEnter.Content = "Setting";
            }
            try
            {
                // The scan result has to be loaded into AboxInfo.Init before JObjWifiScan is
                // read. If any step fails, the catch below shows its message and the list stays
                // empty.
                Init.ReadConfig(ConfigType.WifiScan, AboxInfo.Init);
                JArray jarr = AboxInfo.Init.JObjWifiScan["Signal"] as JArray;
                foreach (JToken jt in jarr)
                {
                    JObject job = jt as JObject;
                    WiFiScan wf = new WiFiScan()
                    {
                        ESSID = job["ESSID"].ToString(),
                        Channel = (int)job["Channel"],
                        Signal = Convert.ToInt32(job["Signal"].ToString().Replace(" dBm", "")),
                        Encryption = job["Encryption"].ToString(),
                        Address= job["Address"].ToString()
                    };
                    scanlist.Add(wf);
                }
                // Orders the list by WiFiScan's own comparison before binding.
                scanlist.Sort();
                treeWiFiList.ItemsSource = scanlist;
            }
            catch (Exception E1)
            {
                MsgHint.Show(E1.Message);
            }
        }
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SelectObj = null;
            this.Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch { }
        }
        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A pick is required only when there is something to pick. With an empty scan list
                // the window closes and returns null.
                if (SelectObj == null && scanlist.Count>0)
                    throw new Exception("当前未选择任何WIFI热点，请选择一个wifi");
                this.Close();
            }
            catch(Exception E1)
            {
                MsgHint.Show(E1.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectObj = null;
                this.Close();
            }
            catch (Exception E1)
            {
                MsgHint.Show(E1.Message);
            }
        }

        private void treeDeviceList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Wired to PreviewMouseUp, so the selection is read again after every click on the
                // tree.
                SelectObj = treeWiFiList.SelectedItem as WiFiScan;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Blocks until the window closes and then returns the chosen hotspot, or null.
        /// </summary>
        public WiFiScan ShowDialog(bool isreturn)
        {
            this.ShowDialog();
            return SelectObj;
        }

    }
}
