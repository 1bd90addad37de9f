/*
 * Lets the user edit a networked device's name, port, IP address and station number in place. The
 * constructor keeps the passed device and its current name, and on load the fields are filled from
 * it. The plus and minus buttons and the name box adjust the entries. On OK the input is checked,
 * then written to the passed device and to every Ethernet entry in the shared topic and device
 * lists that still has the old name. Finally the main window's network tree node and grid are
 * refreshed and the window closes. Cancel or the close rectangle discards all edits, because
 * nothing is written until OK passes its checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Timers;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorModifyNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorModifyNetDev : Window
    {

        #region ================================定义参数==================================
        /// <summary>
        /// Device being edited; BtnOK_Click writes straight into this object, so the caller's
        /// instance carries the new values without any return value.
        /// </summary>
        private NornedorMTopic ComDev;
        /// <summary>
        /// Name at open time, captured before any edit; it is the key for finding the matching list
        /// entries and tree node, because ComDev.DeviceName is overwritten while saving.
        /// </summary>
        private string OldDevName;//原始设备名称

        #endregion

        #region ========================加载窗体======================================
        public NornedorModifyNetDev(NornedorMTopic ComDevice)
        {
            InitializeComponent();
            this.ComDev = ComDevice;
            this.OldDevName = this.ComDev.DeviceName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitShow();
        }

        #endregion

        #region ==================窗口三个图标=================================

        /// <summary>
        /// Both title-bar rectangles share this handler and are told apart by x:Name; a name that
        /// matches no case does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle TmpRec = sender as Rectangle;

            switch (TmpRec.Name)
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

        #region =================初始值显示================================
        private void InitShow()
        {
            // Brand and protocol are both taken from ProtocolFileName, picked by the index passed
            // to SplitProtocolName (2 and 3); they are shown read-only and never saved back.
            this.tbxBrand.Text = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.SplitProtocolName(this.ComDev.ProtocolFileName, 2);
            this.tbxProtocol.Text = BoxV2_02.Business.ConfigDoc.DevConfig.DevComProtocol.SplitProtocolName(this.ComDev.ProtocolFileName, 3);
            this.tbxDevName.Text = this.ComDev.DeviceName;
            // NetPort and DeviceStation are held as strings; Convert.ToInt64 turns null into 0 but
            // throws FormatException on non-numeric text.
            this.nbxNetPort.Number = Convert.ToInt64(this.ComDev.NetPort);
            this.ipbxDevIP.IPAddress = this.ComDev.NetIP;
            this.nbxStation.Number = Convert.ToInt64(this.ComDev.DeviceStation);
           
        }

        #endregion

        #region ============设备名称内容变化时==========================

        /// <summary>
        /// Truncating to 20 assigns Text again, which raises this handler once more; the new length
        /// is then 20, so the second call passes and does not loop. Pasting 25 characters shows the
        /// message once and keeps the first 20.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbxDevName.Text.Length > 20)
            {
                MessageBox.Show("设备名称长度不能大于20");
                this.tbxDevName.Text = this.tbxDevName.Text.Substring(0, 20);
            }
        }

        #endregion

        #region ==============网络端口号============================

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxNetPort.Number++;
        }

        /// <summary>
        /// The guard keeps the port from going below 0: at 1 a click gives 0, and at 0 it does
        /// nothing. The increment button has no upper bound.
        /// </summary>
        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            if (this.nbxNetPort.Number >= 1)
            {
                this.nbxNetPort.Number--;
            }
        }
        #endregion

        #region =========================站号========================
        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxStation.Number++;
        }

        /// <summary>
        /// Same floor of 0 as the port; the station has no upper bound here either.
        /// </summary>
        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            if (this.nbxStation.Number >= 1)
            {
                this.nbxStation.Number--;
            }
        }
        #endregion

        #region ===========================取消修改=============================
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region ===============读取数据交换方式=========================
        private string GetDataSwop()
        {
            int TmpData = 1;
            if (this.chbxByteSwop.IsChecked == true)
            {
                TmpData += 1;
            }
            if (this.chbxWordSwop.IsChecked == true)
            {
                TmpData += 2;
            }

            return TmpData.ToString();

        }
        #endregion

        #region ==========================修改参数，保存===========================
        /// <summary>
        /// Checks run in order and the first failure shows a message and returns with nothing
        /// changed; data is written only after every check passes.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //设备名称是否为数字、字母、汉字组合
            if (!StringFormat.IsChineseName01(this.tbxDevName.Text.Trim()))
            {
                MessageBox.Show("设备名称只允许数字、字母、汉字及下划线_");
                return;
            }
            //判断设备名称是否为空
            if (this.tbxDevName.Text.Trim().Length < 1)
            {
                MessageBox.Show("设备名称不能为空");
                return;
            }
            //判断设备IP是否为空
            if (this.ipbxDevIP.IPAddress.Length < 7)
            {
                // Reached when the address text is shorter than seven characters, which is treated as
                // no address entered.
                MessageBox.Show("设备IP地址不能为空");
                return;
            }
            //判断名称是否存在
            //判断设备名称是否存在
            foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
            {
                // Keeping the current name is allowed: the second condition is false when the
                // trimmed name equals OldDevName. The == comparison is ordinal and case-sensitive,
                // so "Dev1" and "dev1" do not clash.
                if (device.DeviceName == this.tbxDevName.Text.Trim() && this.OldDevName != this.tbxDevName.Text.Trim())
                {
                    MessageBox.Show("本机已存在此设备名称，请重命名设备名称");
                    return;
                }
            }
            // The trimmed name is saved, so " Pump1 " is stored as "Pump1".
            this.ComDev.DeviceName = this.tbxDevName.Text.Trim();
            this.ComDev.NetPort = this.nbxNetPort.Number.ToString();
            this.ComDev.NetIP = this.ipbxDevIP.IPAddress; ;
            this.ComDev.DeviceStation = this.nbxStation.Number.ToString(); ;

            //保存起来
            foreach (NornedorMTopic device in NornedorMqttDoc.Init.TopicList)
            {
                // Matches on OldDevName because ComDev was renamed above. Only entries whose
                // SerialNo is "Ethernet" are touched, so a serial device with the same old name
                // keeps its values; every match is updated, not just the first.
                if (device.DeviceName == this.OldDevName && device.SerialNo == "Ethernet")
                {
                    device.DeviceName = this.tbxDevName.Text.Trim();
                    device.NetPort = this.nbxNetPort.Number.ToString();
                    device.NetIP = this.ipbxDevIP.IPAddress; ;
                    device.DeviceStation = this.nbxStation.Number.ToString();
                }
            }

            // The same update on the device list keeps both lists agreeing on name, port, IP and
            // station.
            foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
            {
                if (device.DeviceName == this.OldDevName && device.SerialNo == "Ethernet")
                {
                    device.DeviceName = this.tbxDevName.Text.Trim();
                    device.NetPort = this.nbxNetPort.Number.ToString();
                    device.NetIP = this.ipbxDevIP.IPAddress; ;
                    device.DeviceStation = this.nbxStation.Number.ToString();
                }
            }


            // Tree and grid are refreshed only after both lists are updated, so they read the new
            // values; the node under titemNet is found by the old name and given the new one.
            S03DataMonit.Winself.ModifyTreeDevItem(this.OldDevName, this.ComDev.DeviceName, ref S03DataMonit.Winself.titemNet);
            S03DataMonit.Winself.RefrushDevTopicDatagrid();
            this.Close();

        }
        #endregion
    }
}
