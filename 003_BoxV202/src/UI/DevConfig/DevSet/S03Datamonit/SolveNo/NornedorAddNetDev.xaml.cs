/*
 * Lets the user define an Ethernet device. On load it scans the protocol directory for file names
 * starting with E, fills the brand box with each distinct brand, and fills the protocol box with
 * that brand's protocols. If S03DataMonit.Winself.ProtocolSelect holds an earlier choice, that
 * protocol is selected again. A change of brand rebuilds the protocol list through
 * RefrushPtolContent, which reads the filenames array that InitShow must fill first. On OK the
 * name and IP are checked and the name is compared with existing devices; a new NornedorMTopic is
 * then added to NornedorMqttDoc's device list, written out, and added to the main window's list
 * and tree before the dialog closes.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorAddNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorAddNetDev : Window
    {
        /// <summary>
        /// Full paths from the protocol directory, read once in InitShow and reused by every
        /// RefrushPtolContent call; it is null until the window has loaded.
        /// </summary>
        string[] filenames;
        private void InitShow()
        {
            filenames = Directory.GetFiles(DevComProtocol.ProtocolPath);
            // With no protocol files both combo boxes stay empty and no selection is made.
            if (filenames.Length < 1)
                return;

            foreach (string fname in filenames)
            {
                // Keeps only the text after the last backslash; with no backslash LastIndexOf
                // gives -1, so the whole path is kept.
                string fnstr = fname.Substring(fname.LastIndexOf("\\") + 1);
                // Only files whose name starts with E are read as Ethernet protocols; the OK
                // handler builds the same kind of name as "E-" + brand + "-" + protocol.
                if (fnstr.Substring(0, 1) == "E")
                {
                    // Field 2 of the file name is taken as the brand, and the loop below adds it
                    // only if the box does not already hold it, so several protocol files of one
                    // brand give a single entry.
                    string brand = DevComProtocol.SplitProtocolName(fnstr, 2);
                    bool isNewBrand = true;
                    foreach (var cmbitem in cmbxBrand.Items)
                    {
                        if (brand == cmbitem.ToString())
                        {
                            isNewBrand = false;
                            break;
                        }
                    }
                    if (isNewBrand)
                        cmbxBrand.Items.Add(brand);
                }
            }
            // A ProtocolSelect longer than one character counts as an earlier choice, so its brand
            // and protocol fields are selected again; otherwise the first brand and the first
            // protocol are taken.
            if (S03DataMonit.Winself.ProtocolSelect.Length > 1)
            {
                cmbxBrand.SelectedValue = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 2);
                // Refreshed explicitly so the protocol list matches the chosen brand before the
                // protocol selection is set.
                RefrushPtolContent();
                cmbxProtocol.SelectedValue = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 3);
            }
            else
            {
                cmbxBrand.SelectedIndex = 0;
                RefrushPtolContent();
                cmbxProtocol.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Rebuilds the protocol list for the current brand from filenames, adding field 3 of each
        /// E file whose brand field equals the selected brand, then selects the first entry; with no
        /// brand selected the list stays empty.
        /// </summary>
        private void RefrushPtolContent()
        {
            cmbxProtocol.Items.Clear();
            foreach (string fname in filenames)
            {
                string fnstr = fname.Substring(fname.LastIndexOf("\\") + 1);
                if (cmbxBrand.SelectedValue != null)
                {
                    if (DevComProtocol.SplitProtocolName(fnstr, 2) == cmbxBrand.SelectedValue.ToString())
                    {

                        if (fnstr.Substring(0, 1) == "E")
                        {
                            cmbxProtocol.Items.Add(DevComProtocol.SplitProtocolName(fnstr, 3));
                        }
                    }
                }
            }
            cmbxProtocol.SelectedIndex = 0;
        }
        public NornedorAddNetDev()
        {
            InitializeComponent();
        }
        #region 加载窗口初始化
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitShow();
        }
        #endregion
        #region 窗口左上角图标
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle ricon = sender as Rectangle;
            switch (ricon.Name)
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
                    this.Close();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Keeps the protocol choices in step with the selected brand.
        /// </summary>
        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefrushPtolContent();
        }

        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cuts the name back to 25 characters; setting Text raises this event again, but the
            // length is then 25, so the check stops there.
            if(tbxDevName.Text.Length>25)
            {
                MessageBox.Show("设备名称长度不能大于25");
                tbxDevName.Text = tbxDevName.Text.Substring(0, 25);
            }                
        }

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxNetPort.Number += 1;
        }

        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            // Stops at zero so this button never makes the port negative.
            if (this.nbxNetPort.Number < 1)
                return;
            this.nbxNetPort.Number -= 1;
        }

        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxStation.Number += 1;
        }

        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            // Stops at zero so this button never makes the station number negative.
            if (this.nbxStation.Number < 1)
                return;
            this.nbxStation.Number -= 1;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private string GetDataSwop()
        {
            int dataswop = 1;
            if (this.chbxByteSwop.IsChecked == true)
                dataswop += 1;
            if (this.chbxWordSwop.IsChecked == true)
                dataswop += 2;
            return dataswop.ToString();
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order: the character pattern of the trimmed name, then an empty name,
            // then the IP; each failure shows a message and leaves the dialog open.
            if (!StringFormat.IsChineseName01(this.tbxDevName.Text.Trim()))
            {
                MessageBox.Show("设备名称只允许数字、字母、汉字及下划线_");
            }
            else if (this.tbxDevName.Text.Trim().Length < 1)
            {
                MessageBox.Show("设备名称不能为空");
            }
            else if (this.ipbxDevIP.IPAddress.Length < 7)
            {
                // Reached when IPAddress is shorter than seven characters, which is treated as no
                // address entered.
                MessageBox.Show("设备IP地址不能为空");
            }
            else
            {
                // The trimmed name is compared with ordinal, case-sensitive equality against
                // NornedorMqttDoc.Init.DeviceList; a match shows a message and returns without adding
                // anything.
                foreach (NornedorMTopic mto in NornedorMqttDoc.Init.DeviceList)
                {
                    if (mto.DeviceName == this.tbxDevName.Text.Trim())
                    {
                        MessageBox.Show("本机已存在此设备名称，请重命名设备名称");
                        return;
                    }
                }
                // For brand A and protocol B this key is "E-A-B"; it is stored on the main window
                // as ProtocolEthernet and used both as the ProtocolName lookup key and as
                // ProtocolFileName.
                if (cmbxBrand.SelectedValue == null || cmbxProtocol.SelectedValue == null)
                {
                    MessageBox.Show("请选择设备品牌和协议");
                    return;
                }
                string ethernet = "E-" + cmbxBrand.SelectedValue.ToString() + "-" + cmbxProtocol.SelectedValue.ToString();
                S03DataMonit.Winself.ProtocolEthernet = ethernet;
                // SerialNo "Ethernet" marks the device as a network one; the port and station are
                // stored as their decimal text.
                NornedorMTopic mmto = new NornedorMTopic
                {
                    DeviceName = this.tbxDevName.Text.Trim(),
                    Protocol = DevComProtocol.Init.ProtocolName[ethernet],
                    ProtocolFileName = ethernet,
                    DeviceStation = this.nbxStation.Number.ToString(),
                    NetIP = this.ipbxDevIP.IPAddress,
                    NetPort = this.nbxNetPort.Number.ToString(),
                    SerialNo = "Ethernet"
                };
                // The device is added to the list before ObjectCreateJsonByte runs, so the rebuilt
                // document includes it; the main window's network list and network tree node are
                // updated afterwards.
                NornedorMqttDoc.Init.DeviceList.Add(mmto);
                NornedorMqttDoc.Init.ObjectCreateJsonByte();
                S03DataMonit.Winself.NornedorDevObjListNet.Add(mmto);
                S03DataMonit.Winself.AddTreeDevItem(mmto.DeviceName, ref S03DataMonit.Winself.titemNet);
                this.Close();
            }

        }
    }
}
