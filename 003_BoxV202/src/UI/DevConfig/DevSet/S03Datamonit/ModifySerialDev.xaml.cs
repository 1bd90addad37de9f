/*
 * Edits one serial-port device entry (its name, its station number and, on newer firmware, its
 * byte/word order) and pushes the change into every list that refers to that device. The window is
 * built from either an MTopic or an OldTopic. The firmware version in GlbObj.Init decides which of
 * the two fields is read on load and which lists are rewritten on OK: OldTopicDoc, or MqttDoc
 * together with WriteDataDoc. Entries are matched by the device name captured at construction plus
 * the serial port, and the S03DataMonit window's tree and grid are refreshed afterwards.
 */
using BasePublicLib;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// 从串口连接监控
    /// </summary>
    public partial class ModifySerialDev : Window
    {
        /// <summary>
        /// Device being edited on firmware other than 1.0; set only by the MTopic constructor and
        /// changed in place on OK.
        /// </summary>
        MTopic ComDev;
        /// <summary>
        /// Device being edited on firmware 1.0; set only by the OldTopic constructor. Only one of
        /// ComDev and OldComDev is ever non-null, so the constructor used must match the version
        /// test in InitControlParam and BtnOK_Click.
        /// </summary>
        OldTopic OldComDev;
        /// <summary>
        /// Name at the moment the window opened. It is the key for finding the entries to update in
        /// the document lists, and it is the one name the duplicate check lets through, so it must
        /// keep the old value until those loops have run.
        /// </summary>
        string OldDevName="";

        /// <summary>
        /// 初始化控件参数
        /// </summary>
        private void InitControlParam()
        {
            // Version 1.0 has no byte/word order setting, so those controls are hidden and only
            // name and station are loaded from OldComDev.
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                lbDataSwop.Visibility = Visibility.Hidden;
                chbxByteSwop.Visibility = Visibility.Hidden;
                chbxWordSwop.Visibility = Visibility.Hidden;
                // Only ttyS0 and ttyS1 are mapped; any other SerialNo leaves the COM0 text set in
                // the XAML.
                switch (OldComDev.SerialNo)
                {
                    case "ttyS0":
                        lbComName.Content = "COM0";
                        break;
                    case "ttyS1":
                        lbComName.Content = "COM1";
                        break;
                }
                // Strips the "S-" prefix from the protocol file name for display, e.g.
                // "S-MITSUBISHI-FX" becomes "MITSUBISHI-FX", which the last line of this method
                // then widens to "MITSUBISHI-FX_3U/3G".
                lbProtocol.Text = OldComDev.NewPrtcolFileName.StartsWith("S-", StringComparison.Ordinal) ? OldComDev.NewPrtcolFileName.Substring(2) : OldComDev.NewPrtcolFileName;
                tbxDevName.Text = OldComDev.DeviceName;
                // DeviceStation is stored as text; Convert.ToInt64 throws if it is not a whole
                // number, and nothing in this method catches that.
                nbxStaionNo.Number = Convert.ToInt64(OldComDev.DeviceStation);
            }
            else
            {
                switch (ComDev.SerialNo)
                {
                    case "ttyS0":
                        lbComName.Content = "COM0";
                        break;
                    case "ttyS1":
                        lbComName.Content = "COM1";
                        break;
                }
                lbProtocol.Text = ComDev.ProtocolFileName.StartsWith("S-", StringComparison.Ordinal) ? ComDev.ProtocolFileName.Substring(2) : ComDev.ProtocolFileName;
                tbxDevName.Text = ComDev.DeviceName;
                nbxStaionNo.Number = Convert.ToInt64(ComDev.DeviceStation);
                // HighAndLow uses the same codes that GetDataSwop produces: "1" none, "2" byte
                // swap, "3" word swap, "4" both; any other value leaves both boxes unchecked.
                switch (ComDev.HighAndLow)
                {
                    case "2"://字节交换
                        chbxByteSwop.IsChecked = true;
                        break;
                    case "3"://字交换
                        chbxWordSwop.IsChecked = true;
                        break;
                    case "4"://两者都要
                        chbxByteSwop.IsChecked = true;
                        chbxWordSwop.IsChecked = true;
                        break;
                    default://默认不选
                        break;
                }
            }
            // Runs after either branch; lbProtocol is read-only, so this text is for display and
            // is never written back.
            if (lbProtocol.Text == "MITSUBISHI-FX") lbProtocol.Text = "MITSUBISHI-FX_3U/3G";
        }
        /// <summary>
        /// 多语言提示
        /// </summary>
        private void LanguangeHint()
        {
            // The XAML already holds the Chinese texts, so only the English case needs to set
            // anything.
            if (MLanguage.IsChinese)
            {

            }
            else//不是中国简体，使用英文
            {
                hlbComName.Content = "ComPort：";
                hlbProtocol.Content = "Protocol：";
                hlbDevName.Content = "Device Name：";
                hlbStaionNo.Content = "Station：";
                lbDataSwop.Content = "Data Sequence：";
                chbxByteSwop.Content = "Byte Swop";
                chbxWordSwop.Content = "Word Swop";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";

            }
        }

        /// <summary>
        /// Used on firmware other than 1.0; captures the current name before any edit can change
        /// it.
        /// </summary>
        public ModifySerialDev(MTopic ComDevice)
        {
            InitializeComponent();
            ComDev = ComDevice;
            OldDevName = ComDev.DeviceName;
        }

        /// <summary>
        /// Used on firmware 1.0; captures the current name the same way.
        /// </summary>
        public ModifySerialDev(OldTopic OldComDevice)
        {
            InitializeComponent();
            OldComDev = OldComDevice;
            OldDevName = OldComDev.DeviceName;
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitControlParam();
            LanguangeHint();
        }

        /// <summary>
        /// 标题栏图标按下：最小化、最大化和关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    // recMaxWin toggles between maximized and normal size.
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;  //还原窗体正常状态
                        return;
                    }
                    this.WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin"://关闭窗口
                    this.Close();
                    break;
            }
        }
        /// <summary>
        /// 站号递增
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            // No upper limit is applied to the station number here.
            nbxStaionNo.Number++;
        }
        /// <summary>
        /// 站号递减
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the button from taking the station number below 0; typed values are not
            // limited here.
            if (nbxStaionNo.Number >= 1)
            {
                nbxStaionNo.Number--;
            }
        }

        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cutting the text raises TextChanged again, but the length is then 20, so the handler
            // does not loop. Longer input, pasted text included, keeps only its first 20
            // characters.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        /// <summary>
        /// Builds the HighAndLow code from the two boxes: start at 1, add 1 for byte swap and 2 for
        /// word swap, so none gives "1", byte "2", word "3" and both "4". Each call reads the
        /// boxes' current state.
        /// </summary>
        private string GetDataSwop()
        {
            int Sw = 1;
            if (chbxByteSwop.IsChecked == true)
            {
                Sw++;
            }

            if (chbxWordSwop.IsChecked == true)
            {
                Sw += 2;
            }

            return Sw.ToString();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both name checks use the trimmed text, and the trimmed text is also what gets
                // stored.
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                {
                    MsgHint.Show(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                    return;
                }
                if (tbxDevName.Text.Trim().Length < 1)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                    return;
                }
                // Firmware 1.0 path: the duplicate check runs over the whole OldTopicDoc device
                // list before the port is considered, and keeping the unchanged name is always
                // allowed.
                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    foreach (OldTopic Device in OldTopicDoc.Init.DeviceList)
                    {
                        // String == is case-sensitive, so a name that differs only in letter case
                        // is not treated as a duplicate.
                        if (Device.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != OldDevName)
                        {
                            MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                            return;
                        }
                    }
                    // InterfaceSelect 10 pairs with ttyS0 and the COM0 tree branch, and 11 with
                    // ttyS1 and COM1; any other value changes nothing and the window still closes.
                    switch (S03DataMonit.Winself.InterfaceSelect)
                    {
                        case 10:
                            // The edited object is updated first; the loops below still find the
                            // other copies because they match on OldDevName, not on the new name.
                            OldComDev.DeviceStation = nbxStaionNo.Number.ToString();
                            OldComDev.DeviceName = tbxDevName.Text.Trim();
                            foreach (OldTopic Device in OldTopicDoc.Init.TopicList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS0")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                }
                            }
                            foreach (OldTopic Device in OldTopicDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS0")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                }
                            }
                            // The tree node under the COM0 branch is found by the old name and
                            // renamed, then the device/topic grid is redrawn from the lists just
                            // changed.
                            S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, OldComDev.DeviceName, ref S03DataMonit.Winself.titemCom0);
                            S03DataMonit.Winself.RefrushDevTopicDatagrid();
                            break;
                        case 11:
                            OldComDev.DeviceStation = nbxStaionNo.Number.ToString();
                            OldComDev.DeviceName = tbxDevName.Text.Trim();
                            foreach (OldTopic Device in OldTopicDoc.Init.TopicList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS1")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                }
                            }
                            foreach (OldTopic Device in OldTopicDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS1")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                }
                            }
                            S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, OldComDev.DeviceName, ref S03DataMonit.Winself.titemCom1);
                            S03DataMonit.Winself.RefrushDevTopicDatagrid();
                            break;
                    }

                }
                // This is a separate if rather than an else. A version that is neither 1.0, 2 nor
                // above 1000 passes both tests without changing anything, and the window simply
                // closes.
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    switch (S03DataMonit.Winself.InterfaceSelect)
                    {
                        case 10:
                            // Here the duplicate check runs per case, over MqttDoc's device list,
                            // before any list is touched, so a rejected name leaves every entry
                            // unchanged.
                            foreach (MTopic Device in MqttDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != OldDevName)
                                {
                                    MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                    return;
                                }
                            }
                            ComDev.DeviceStation = nbxStaionNo.Number.ToString();
                            ComDev.DeviceName = tbxDevName.Text.Trim();
                            // On this path the byte/word order is written along with the name and
                            // station.
                            ComDev.HighAndLow = GetDataSwop();
                            // Every topic on ttyS0 with the old device name gets the new values,
                            // so topics stay linked to the renamed device by name.
                            foreach (MTopic Device in MqttDoc.Init.TopicList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS0")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }
                            foreach (MTopic Device in MqttDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS0")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }

                            // Write orders in WriteDataDoc also refer to the device by name and
                            // port, so they are updated the same way; the firmware 1.0 path has no
                            // such list.
                            foreach (var Device in WriteDataDoc.Init.WOrderList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS0")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }
                            S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, ComDev.DeviceName, ref S03DataMonit.Winself.titemCom0);
                            S03DataMonit.Winself.RefrushDevTopicDatagrid();
                            break;
                        // Same steps as case 10, for ttyS1, ending at the COM1 tree branch.
                        case 11:
                            foreach (MTopic Device in MqttDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != OldDevName)
                                {
                                    MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                                    return;
                                }
                            }
                            ComDev.DeviceStation = nbxStaionNo.Number.ToString();
                            ComDev.DeviceName = tbxDevName.Text.Trim();
                            ComDev.HighAndLow = GetDataSwop();
                            foreach (MTopic Device in MqttDoc.Init.TopicList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS1")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }
                            foreach (MTopic Device in MqttDoc.Init.DeviceList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS1")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }

                            foreach (var Device in WriteDataDoc.Init.WOrderList)
                            {
                                if (Device.DeviceName == OldDevName && Device.SerialNo == "ttyS1")
                                {
                                    Device.DeviceStation = nbxStaionNo.Number.ToString();
                                    Device.DeviceName = tbxDevName.Text.Trim();
                                    Device.HighAndLow = GetDataSwop();
                                }
                            }
                            S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, ComDev.DeviceName, ref S03DataMonit.Winself.titemCom1);
                            S03DataMonit.Winself.RefrushDevTopicDatagrid();
                            break;
                    }
                }

                // Reached only when no check returned early; when a name is rejected, the window
                // stays open with the user's input.
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception, including one from the tree update, is only shown; list changes
                // made before it stay in place.
                MsgHint.Show(ex.Message);
            }
        }
    }
}
