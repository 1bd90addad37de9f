/*
 * Lets the user rename a serial-port device and change its station number. The constructor keeps
 * the passed device and its current name, and on load the port label, protocol, name and station
 * are filled from it. On OK the name is checked, and the change is saved only when the software
 * version value equals 1000. It goes to the device and to the entries in the shared topic and
 * device lists for the port selected in the main window, and then that port's tree node and the
 * grid are refreshed. Once the checks pass the window closes in every case, so with any other
 * version value or port selection nothing is saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System.Timers;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorModifySerialDev.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorModifySerialDev : Window
    {

        #region ================================定义参数==================================
        /// <summary>
        /// Device being edited; BtnOK_Click writes its new station and name directly into this
        /// object, so the caller sees them without any return value.
        /// </summary>
        private NornedorMTopic ComDev;
        /// <summary>
        /// Name captured at construction before any edit; it is used to find matching list entries
        /// and the tree node after ComDev.DeviceName has been overwritten.
        /// </summary>
        private string OldDevName;//原始设备名称

        #endregion

        #region ========================加载窗体======================================
        public NornedorModifySerialDev(NornedorMTopic ComDevice)
        {
            InitializeComponent();
            this.ComDev = ComDevice;
            this.OldDevName = this.ComDev.DeviceName;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitControlParam();
        }

        #endregion

        #region ==================窗口三个图标=================================

        /// <summary>
        /// Shared by both title-bar rectangles and dispatched on x:Name; an unmatched name falls
        /// through and does nothing.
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

        #region =============================初始化控件===================================

        private void InitControlParam()
        {
           
            // A SerialNo other than "ttyS0" or "ttyS1" matches no case and leaves the port label
            // blank.
            switch (this.ComDev.SerialNo)
            {
                case "ttyS0":
                    this.lbComName.Content = "COM0";
                    break;
                case "ttyS1":
                    this.lbComName.Content = "COM1";
                    break;
            }
            // Only a leading "S-" is removed: "S-X" shows as "X". The text is for display only and
            // is never saved back.
            this.lbProtocol.Text = this.ComDev.ProtocolFileName.StartsWith("S-", StringComparison.Ordinal) ? this.ComDev.ProtocolFileName.Substring(2) : this.ComDev.ProtocolFileName;
            this.tbxDevName.Text = this.ComDev.DeviceName;
            // DeviceStation is held as a string; Convert.ToInt64 gives 0 for null and throws
            // FormatException on non-numeric text.
            this.nbxStaionNo.Number = Convert.ToInt64(this.ComDev.DeviceStation);
            
            
        }
        #endregion

        #region ===================站号=================================
        /// <summary>
        /// No upper bound is applied to the station number.
        /// </summary>
        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            this.nbxStaionNo.Number++;
        }

        /// <summary>
        /// Keeps the station at 0 or above: from 1 a click gives 0, and at 0 it does nothing.
        /// </summary>
        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            if (this.nbxStaionNo.Number >= 1)
            {
                this.nbxStaionNo.Number--;
            }
        }
        #endregion

        #region ============设备名称内容变化时==========================

        /// <summary>
        /// The limit here is 25 characters, not 20 as in the network dialog. The truncating
        /// assignment raises this handler once more, and the shortened text then passes, so it does
        /// not loop.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.tbxDevName.Text.Length > 25)
            {
                MessageBox.Show("设备名称长度不能大于25");
                this.tbxDevName.Text = this.tbxDevName.Text.Substring(0, 25);
            }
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

        #region ===========================取消修改========================
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region =====================修改设备参数==========================
        /// <summary>
        /// The name format and emptiness checks run first; a failure shows a message and returns
        /// with the window still open and nothing changed.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {

            //设备名称是否为数字、字母、汉字组合
            if (!StringFormat.IsChineseName02(this.tbxDevName.Text.Trim()))
            {
                MessageBox.Show("设备名称只允许数字、字母、汉字");
                return;
            }
            //判断设备名称是否为空
            if (this.tbxDevName.Text.Trim().Length < 1)
            {
                // The name is trimmed before every check and before saving, so surrounding spaces
                // never reach the lists.
                MessageBox.Show("设备名称不能为空");
                return;
            }
            //判断是否为初级版
            if (GlbObj.Init.SoftVersion1 == 1000)
            {
                //修改完设备名称后，根据选中的设备
                switch (S03DataMonit.Winself.InterfaceSelect)
                {
                    // InterfaceSelect picks the port: 10 edits ttyS0 entries and the titemCom0
                    // node, and 11 edits ttyS1 and titemCom1. Any other value matches no case, so
                    // nothing is saved, yet the window still closes.
                    case 10:
                        //判断名称是否存在
                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
                        {

                            // The duplicate search covers the whole device list, not only this
                            // port, so a name used by a network device or on the other serial port
                            // is refused; keeping OldDevName is allowed.
                            if (device.DeviceName == this.tbxDevName.Text.Trim() && this.tbxDevName.Text.Trim() != this.OldDevName)
                            {
                                MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                return;
                            }
                        }
                        // ComDev is written before the list loops, which is why they match on
                        // OldDevName rather than the already changed ComDev.DeviceName.
                        this.ComDev.DeviceStation = this.nbxStaionNo.Number.ToString();
                        this.ComDev.DeviceName = this.tbxDevName.Text.Trim();
                        //保存起来
                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.TopicList)
                        {
                            // Only ttyS0 entries with the old name are changed, so a device with
                            // the same name on another port is left as is; every match gets the
                            // new station and name.
                            if (device.DeviceName == OldDevName && device.SerialNo == "ttyS0")
                            {
                                device.DeviceStation = this.nbxStaionNo.Number.ToString();
                                device.DeviceName = this.tbxDevName.Text.Trim();
                            }
                        }

                        // Same update on the device list so it stays consistent with the topic
                        // list.
                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
                        {
                            if (device.DeviceName == OldDevName && device.SerialNo == "ttyS0")
                            {

                                device.DeviceStation = this.nbxStaionNo.Number.ToString();
                                device.DeviceName = this.tbxDevName.Text.Trim();
                            }
                        }

                        // Refreshed after both lists are updated; the node under titemCom0 is
                        // found by the old name and renamed, and the grid rereads the lists.
                        S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, this.ComDev.DeviceName, ref S03DataMonit.Winself.titemCom0);
                        S03DataMonit.Winself.RefrushDevTopicDatagrid();
                        break;
                    // Same steps as case 10 for the second port, filtering on "ttyS1" and
                    // refreshing titemCom1.
                    case 11:
                        //判断名称是否存在
                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
                        {
                            if (device.DeviceName == this.tbxDevName.Text.Trim() && this.tbxDevName.Text.Trim() != this.OldDevName)
                            {
                                MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                return;
                            }
                        }
                        this.ComDev.DeviceStation = this.nbxStaionNo.Number.ToString();
                        this.ComDev.DeviceName = this.tbxDevName.Text.Trim();

                        //保存起来
                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.TopicList)
                        {
                            // Only ttyS1 entries still carrying the old name are updated, and
                            // every such entry is changed.
                            if (device.DeviceName == OldDevName && device.SerialNo == "ttyS1")
                            {
                                device.DeviceStation = this.nbxStaionNo.Number.ToString();
                                device.DeviceName = this.tbxDevName.Text.Trim();
                            }
                        }

                        foreach (NornedorMTopic device in NornedorMqttDoc.Init.DeviceList)
                        {
                            if (device.DeviceName == OldDevName && device.SerialNo == "ttyS1")
                            {
                                device.DeviceStation = this.nbxStaionNo.Number.ToString();
                                device.DeviceName = this.tbxDevName.Text.Trim();
                            }
                        }

                        // Tree and grid are refreshed only once the ttyS1 entries in both lists
                        // carry the new values.
                        S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, this.ComDev.DeviceName, ref S03DataMonit.Winself.titemCom1);
                        S03DataMonit.Winself.RefrushDevTopicDatagrid();
                        break;
                }
            }

            // Reached after every branch, including when the version value is not 1000, so closing
            // does not by itself mean the edit was saved.
            this.Close();
        }

        #endregion
    }
}
