/*
 * Lets the user add a device on the serial interface chosen in the main window, where
 * S03DataMonit.Winself.InterfaceSelect value 10 shows COM0 and 11 shows COM1, and ProtocolSelect
 * gives the protocol shown. On OK the trimmed name is checked for allowed characters, emptiness
 * and duplicates in NornedorMqttDoc's device list. A NornedorMTopic is then built from that
 * interface's protocol and added to the device list, to the main window's list for that port and
 * to its tree node, and the document is written out. Devices are added only when
 * GlbObj.Init.SoftVersion1 equals 1000.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorAddSerialDev.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorAddSerialDev : Window
    {
        public NornedorAddSerialDev()
        {
            InitializeComponent();
        }
        #region 加载窗口
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any InterfaceSelect other than 10 or 11 leaves the port label empty.
            switch (S03DataMonit.Winself.InterfaceSelect)
            {
                case 10:
                    lbComName.Content = "COM0";
                    break;
                case 11:
                    lbComName.Content = "COM1";
                    break;
            }
            // Shows ProtocolSelect without its first two characters; Substring throws if the
            // string is shorter than two characters.
            lbProtocol.Text = S03DataMonit.Winself.ProtocolSelect.Substring(2);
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

        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxStaionNo.Number += 1;
        }

        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // Stops at zero so this button never makes the station number negative.
            if (this.nbxStaionNo.Number < 1)
                return;
            this.nbxStaionNo.Number -= 1;
        }

        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cuts the name back to 20 characters; the assignment raises this event again, which
            // then finds 20 characters and does nothing.
            if (tbxDevName.Text.Length > 20)
            {
                MessageBox.Show("设备名称长度不能大于20");
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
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
            // IsChineseName02 is used here, where the network dialog uses IsChineseName01; the
            // message names only digits, letters and Chinese characters.
            if (!StringFormat.IsChineseName02(this.tbxDevName.Text.Trim()))
                MessageBox.Show("设备名称只允许数字、字母、汉字");
            else if (this.tbxDevName.Text.Trim().Length < 1)
                MessageBox.Show("设备名称不能为空");
            else
            {
                // A device is created only when SoftVersion1 equals 1000 and InterfaceSelect is 10
                // or 11; otherwise nothing is added and the dialog still closes.
                if (GlbObj.Init.SoftVersion1 == 1000)
                {
                    switch (S03DataMonit.Winself.InterfaceSelect)
                    {
                        case 10:
                            // The trimmed name is checked against the whole device list with
                            // case-sensitive equality, so a name already used on another port is
                            // refused too.
                            foreach (NornedorMTopic mmto in NornedorMqttDoc.Init.DeviceList)
                            {
                                if (mmto.DeviceName == this.tbxDevName.Text.Trim())
                                {
                                    MessageBox.Show("本机已存在此设备名称，请重命名设备名称");
                                    return;
                                }
                            }
                            // COM0 devices take ProtocolCom0 as both the lookup key and the file
                            // name and are bound to ttyS0; NetIP and NetPort get fixed values.
                            NornedorMTopic mto = new NornedorMTopic
                            {
                                DeviceName = this.tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom0],
                                ProtocolFileName = S03DataMonit.Winself.ProtocolCom0,
                                DeviceStation = this.nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS0"
                            };
                            // In this branch the COM0 list and the titemCom0 tree node are
                            // updated, and the device joins NornedorMqttDoc's list before
                            // ObjectCreateJsonByte runs, so the written document includes it.
                            S03DataMonit.Winself.NornedorDevObjListCom0.Add(mto);
                            NornedorMqttDoc.Init.DeviceList.Add(mto);
                            NornedorMqttDoc.Init.ObjectCreateJsonByte();
                            S03DataMonit.Winself.AddTreeDevItem(mto.DeviceName, ref S03DataMonit.Winself.titemCom0);
                            break;
                        case 11:
                            foreach (NornedorMTopic mmto in NornedorMqttDoc.Init.DeviceList)
                            {
                                if (mmto.DeviceName == this.tbxDevName.Text.Trim())
                                {
                                    MessageBox.Show("本机已存在此设备名称，请重命名设备名称");
                                    return;
                                }
                            }
                            // COM1 follows the COM0 branch but uses ProtocolCom1 and ttyS1.
                            NornedorMTopic mmt = new NornedorMTopic
                            {
                                DeviceName = this.tbxDevName.Text.Trim(),
                                Protocol = DevComProtocol.Init.ProtocolName[S03DataMonit.Winself.ProtocolCom1],
                                ProtocolFileName = S03DataMonit.Winself.ProtocolCom1,
                                DeviceStation = this.nbxStaionNo.Number.ToString(),
                                NetIP = "192.168.1.100",
                                NetPort = "502",
                                SerialNo = "ttyS1"
                            };
                            // Here the device is added to the list before ObjectCreateJsonByte, so
                            // the written document includes it; the COM1 list and the titemCom1
                            // tree node are updated afterwards.
                            NornedorMqttDoc.Init.DeviceList.Add(mmt);
                            NornedorMqttDoc.Init.ObjectCreateJsonByte();
                            S03DataMonit.Winself.NornedorDevObjListCom1.Add(mmt);
                            S03DataMonit.Winself.AddTreeDevItem(mmt.DeviceName, ref S03DataMonit.Winself.titemCom1);
                            break;
                    }
                }
                // Reached on every path that passed the name checks, except a duplicate name,
                // which returns early and keeps the dialog open.
                this.Close();
            }
        }

    }
}
