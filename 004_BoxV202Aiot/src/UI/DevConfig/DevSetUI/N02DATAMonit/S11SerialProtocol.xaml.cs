/*
 * Lets the user pick a serial protocol for the port selected on the monitoring page, which is
 * passed in as IS02DataMonit. On load it filters PlcComm.Init.ProtocolList to serial protocols
 * whose version range covers the box's firmware version, and keeps their file names. Those names
 * feed a de-duplicated brand list. Each brand change rebuilds the protocol list for that brand,
 * and both lists hold display texts. OK maps the chosen brand and protocol texts back to a file
 * name and stores it on the page for the port given by its InterfaceSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// SerialProtocol.xaml 的交互逻辑
    /// </summary>
    public partial class SerialProtocol : Window
    {
        /// <summary>
        /// The calling page: its ProtocolSelect gives the starting choice, and ProtocolCom0 or
        /// ProtocolCom1 receives the result.
        /// </summary>
        IS02DataMonit MonitPageObj;
        /// <summary>
        /// File names of the protocols usable on this box, filled once in Window_Loaded. Every
        /// later lookup goes back through GetPlcComProtocol by these names.
        /// </summary>
        List<string> filenames = new List<string> { };

        public SerialProtocol(IS02DataMonit monitpage)
        {
            InitializeComponent();
            MonitPageObj = monitpage;
            if (!MLanguage.IsChinese)
            {
                lbtitle.Content = "Protocol settings";
                lbDevBrand.Content = "Device Brand：";
                lbDevProtocl.Content = "Protocol：";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }

        }

        /// <summary>
        /// Rebuilds the protocol box from the BusNameShow of each eligible protocol whose BrandShow
        /// equals the selected brand text, then selects the first entry.
        /// </summary>
        private void RefrushPtolContent()
        {
            cmbxProtocol.Items.Clear();

            foreach (string protname in filenames)
            {
                PlcComProtocol plccomt = PlcComm.Init.GetPlcComProtocol(protname);
                // These checks skip the rebuild's matching while no brand is selected, and they
                // skip names for which GetPlcComProtocol returns null.
                if (cmbxBrand.SelectedValue != null
                    && plccomt != null
                    && plccomt.BrandShow == cmbxBrand.SelectedItem.ToString())
                {
                    cmbxProtocol.Items.Add(plccomt.BusNameShow);
                }
            }
            cmbxProtocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs on the Loaded event, so both boxes stay empty until the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //从协议库中初始化协议
            foreach (PlcComProtocol pcp in PlcComm.Init.ProtocolList)
            {
                // A protocol qualifies only for the Serial interface and only when the box's
                // VersionInfo lies inside its inclusive bounds. For example, with bounds 2 and 5,
                // version 5 qualifies and version 6 does not.
                if (pcp.Interface == "Serial" && pcp.MinVersionInfo <= AboxInfo.Init.VersionInfo && pcp.MaxVersionInfo >= AboxInfo.Init.VersionInfo)
                {
                    filenames.Add(pcp.FileName);
                }
            }

            // With no eligible protocol, both boxes stay empty and no brand is selected.
            if (filenames.Count < 1) return;
            //选择通讯协议界面初始化，品牌初始化，并使新协议品牌排第一
            List<string> lstbrandinfo = new List<string>();
            foreach (string fn in filenames)
            {
                PlcComProtocol plccomt = PlcComm.Init.GetPlcComProtocol(fn);
                // Brands are de-duplicated by display text in first-seen order. The exception is a
                // brand whose file name contains the marker tested next (compared in upper case):
                // it is inserted at the front.
                if (!lstbrandinfo.Contains(plccomt.BrandShow))
                {
                    if (fn.ToUpper().Contains("PELTARO"))
                        lstbrandinfo.Insert(0, plccomt.BrandShow);
                    else
                        lstbrandinfo.Add(plccomt.BrandShow);
                }
            }
            foreach (string brand in lstbrandinfo)
            {
                cmbxBrand.Items.Add(brand);
            }
            // A stored selection shorter than two characters counts as none, and the first brand
            // is chosen instead. Choosing it raises SelectionChanged, which fills the protocol
            // box.
            if (MonitPageObj.ProtocolSelect.Length >= 2 && PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect) != null)
            {
                cmbxBrand.SelectedValue = PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect).BrandShow;
                // Called explicitly so that the protocol list for the restored brand exists before
                // the stored protocol's display name is selected in it.
                RefrushPtolContent();
                cmbxProtocol.SelectedValue = PlcComm.Init.GetPlcComProtocol(MonitPageObj.ProtocolSelect).BusNameShow;
            }
            else
            {
                cmbxBrand.SelectedIndex = 0;
            }
        }

        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefrushPtolContent();
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle s1 = sender as Rectangle;
            switch (s1.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Blocks only when protocols are listed but none is selected. Otherwise it searches the
        /// eligible protocols for the one whose brand and bus display texts both match, stores its
        /// FileName for the page's port and closes.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbxProtocol.Items.Count >= 1 && cmbxProtocol.SelectedValue == null)
            {
                MsgHint.Show(MLanguage.Switch("请选择通信协议再点确定", "Please select the communication protocol and click ok"));
                return;
            }
            foreach (string protname in filenames)
            {
                PlcComProtocol plccomt = PlcComm.Init.GetPlcComProtocol(protname);
                // Matching is by display text, so if two protocols share both texts, the one
                // earlier in filenames wins.
                if (plccomt.BrandShow == cmbxBrand.SelectedItem.ToString())
                {
                    if (plccomt.BusNameShow == cmbxProtocol.SelectedItem.ToString())
                    {
                        // If InterfaceSelect is neither serial port, nothing is stored, but the
                        // dialog still closes.
                        switch (MonitPageObj.InterfaceSelect)
                        {
                            case DevPort.SerialCom0:
                                MonitPageObj.ProtocolCom0 = plccomt.FileName;
                                break;
                            case DevPort.SerialCom1:
                                MonitPageObj.ProtocolCom1 = plccomt.FileName;
                                break;
                        }
                        Close();
                        return;
                    }
                }
            }
        }
    }
}
