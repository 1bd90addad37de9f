/*
 * Edits one Ethernet device in a dialog. A constructor takes either the newer topic type or the
 * older one, Window_Loaded fills the fields from it and applies English labels, and OK validates
 * the input and writes it back. The software version picks the branch in both InitShow and
 * BtnOK_Click, so the constructor used must match the active version, because the other field
 * stays null. On save, the new values are copied into every topic, device and write-command entry
 * that matched the old name on the Ethernet port, and then the monitoring window's tree and grid
 * are updated.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Resource.ControlSelf;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// ModifyNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyNetDev : Window
    {
        private MTopic ComDev = null;
        private OldTopic OldComDev = null;
        /// <summary>
        /// Captured before any edit, so the lists can still be matched by the old name after the
        /// device object itself has been renamed.
        /// </summary>
        string OldDevName;// 保存的原来设备名

        /// <summary>
        /// Sets only ComDev; it is used when SoftVersion1 is 2 or above 1000.
        /// </summary>
        public ModifyNetDev(MTopic ComDevice)
        {
            InitializeComponent();
            ComDev = ComDevice;
            OldDevName = ComDev.DeviceName;
        }
        /// <summary>
        /// Sets only OldComDev; it is used when SoftVersion1 is 1 and SoftVersion2 is 0.
        /// </summary>
        public ModifyNetDev(OldTopic oldComDevice)
        {
            InitializeComponent();
            OldComDev = oldComDevice;
            OldDevName = OldComDev.DeviceName;
        }
        private void InitShow()
        {
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                lbDataSwop.Visibility = Visibility.Hidden;
                chbxByteSwop.Visibility = Visibility.Hidden;
                chbxWordSwop.Visibility = Visibility.Hidden;
                // The swap checkboxes are hidden for the older format, so the hint is moved up to
                // fill their row.
                lbHint.Margin = new Thickness(70, 180, 0, 0);

                // The older protocol name is first converted to the newer file-name form so that
                // the same splitter yields the brand (part 2) and the model (part 3).
                string protocolFile = OldTopic.PrtcolFileNameOldToNew(OldComDev.ProtocolName);
                tbxBrand.Text = DevComProtocol.SplitProtocolName(protocolFile, 2);
                tbxProtocol.Text = DevComProtocol.SplitProtocolName(protocolFile, 3);

                tbxDevName.Text = OldComDev.DeviceName;
                // The port and station are stored as strings and converted for the number boxes; a
                // null string becomes 0.
                nbxNetPort.Number = Convert.ToInt64(OldComDev.NetPort);// 端口
                ipbxDevIP.IPAddress = OldComDev.NetIP;
                nbxStation.Number = Convert.ToInt64(OldComDev.DeviceStation);//站号
            }
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 >1000)
            {
                //协议文件解析
                tbxBrand.Text = DevComProtocol.SplitProtocolName(ComDev.ProtocolFileName, 2);
                tbxProtocol.Text = DevComProtocol.SplitProtocolName(ComDev.ProtocolFileName, 3);

                tbxDevName.Text = ComDev.DeviceName;
                nbxNetPort.Number = Convert.ToInt64(ComDev.NetPort);// 端口
                ipbxDevIP.IPAddress = ComDev.NetIP;
                nbxStation.Number = Convert.ToInt64(ComDev.DeviceStation);//站号

                // The code is the inverse of GetDataSwop: "2" means a byte swap, "3" a word swap,
                // "4" both, and "1" or anything else leaves both boxes unchecked.
                switch (ComDev.HighAndLow)
                {
                    case "2":
                        chbxByteSwop.IsChecked = true;
                        break;
                    case "3":
                        chbxWordSwop.IsChecked = true;
                        break;
                    case "4":
                        chbxByteSwop.IsChecked = true;
                        chbxWordSwop.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Chinese labels come from the XAML, so only the English case needs to rewrite them.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            lbTitle.Content = "ComPort： Ethernet";
            lbDevPinPai.Content = "Device Brand：";
            lbXieYi.Content = "Model Protocol：";
            lbDevName.Content = "Device Name：";
            lbDataSwop.Content = "Data Sequence：";
            chbxByteSwop.Content = "Byte Swop";
            chbxWordSwop.Content = "Word Swop";

            lbFuJiaXian.Content = "Addition Item";
            lbNetPort.Content = "Port：";
            lbZhanHao.Content = "Station：";
            lbHint.Content = "Additional items should be filled in as required";

            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitShow();
            LanguangeHint();
        }

        /// <summary>
        /// The action is chosen by the clicked rectangle's x:Name, so renaming a rectangle in XAML
        /// silently disables its action.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle ico = sender as Rectangle;
            switch (ico.Name)
            {
                case "recMinWin":
                    WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = System.Windows.WindowState.Maximized;
                    }
                    break;
                case "recCloseWin":
                    Close();
                    break;
            }
        }

        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                // Setting Text raises TextChanged again, but the text is then exactly 20
                // characters long, so the handler stops there.
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            nbxNetPort.Number += 1;
        }

        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps the port from going below zero through this button; the station
            // button below works the same way.
            if (nbxNetPort.Number >= 1)
                nbxNetPort.Number -= 1;
        }

        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStation.Number += 1;
        }

        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            if (nbxStation.Number >= 1)
                nbxStation.Number -= 1;
        }



        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starts at 1, adds 1 for a byte swap and 2 for a word swap: neither gives "1", byte gives
        /// "2", word gives "3", and both give "4".
        /// </summary>
        private string GetDataSwop()
        {
            int swopindex = 1;
            if (chbxByteSwop.IsChecked == true)
                swopindex++;
            if (chbxWordSwop.IsChecked == true)
                swopindex += 2;

            return swopindex.ToString();
        }
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in this order: name characters, then non-empty name, then IPv4
                // form, then uniqueness; the first failure shows a hint and keeps the dialog open
                // with nothing changed.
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

                if (!StringFormat.IsIPV4(ipbxDevIP.IPAddress))
                {
                    MsgHint.Show(MLanguage.Switch("设备IP地址不能为空", "Device IP address cannot be empty"));
                    return;
                }

                // A clash is reported only when another device already has the new name; keeping
                // the device's own old name passes. The check reads the newer device list, and
                // also the older one when the older format is active.
                foreach (var d in MqttDoc.Init.DeviceList)
                {
                    if (d.DeviceName == tbxDevName.Text.Trim() && OldDevName != tbxDevName.Text.Trim())
                    {
                        MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                        return;
                    }
                }

                if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
                {
                    foreach (var d in OldTopicDoc.Init.DeviceList)
                    {
                        if (d.DeviceName == tbxDevName.Text.Trim() && OldDevName != tbxDevName.Text.Trim())
                        {
                            MsgHint.Show(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                            return;
                        }
                    }
                    OldComDev.DeviceName = tbxDevName.Text.Trim();
                    OldComDev.NetPort = nbxNetPort.Number.ToString();
                    OldComDev.NetIP = ipbxDevIP.IPAddress;
                    OldComDev.DeviceStation = nbxStation.Number.ToString();

                    // Entries are matched by both the old name and the "Ethernet" port, so a
                    // device with the same name on another port is not touched.
                    foreach (var item in OldTopicDoc.Init.TopicList)
                    {
                        if (item.DeviceName == OldDevName && item.SerialNo == "Ethernet")
                        {
                            item.DeviceName = tbxDevName.Text.Trim();
                            item.NetPort = nbxNetPort.Number.ToString();
                            item.NetIP = ipbxDevIP.IPAddress;
                            item.DeviceStation = nbxStation.Number.ToString();
                        }
                    }
                    foreach (var item in OldTopicDoc.Init.DeviceList)
                    {
                        if (item.DeviceName == OldDevName && item.SerialNo == "Ethernet")
                        {
                            item.DeviceName = tbxDevName.Text.Trim();
                            item.NetPort = nbxNetPort.Number.ToString();
                            item.NetIP = ipbxDevIP.IPAddress;
                            item.DeviceStation = nbxStation.Number.ToString();
                        }
                    }
                    // The tree node is renamed from the old name to the new one through the shared
                    // monitoring window, and then its topic grid is refreshed.
                    S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, OldComDev.DeviceName, ref S03DataMonit.Winself.titemNet);
                    S03DataMonit.Winself.RefrushDevTopicDatagrid();

                }
                if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
                {
                    ComDev.DeviceName = tbxDevName.Text.Trim();
                    ComDev.NetPort = nbxNetPort.Number.ToString();
                    ComDev.NetIP = ipbxDevIP.IPAddress;
                    ComDev.DeviceStation = nbxStation.Number.ToString();
                    // Each list entry gets a fresh GetDataSwop result, so the order code is the
                    // same everywhere it is written.
                    ComDev.HighAndLow = GetDataSwop();

                    foreach (var item in MqttDoc.Init.TopicList)
                    {
                        if (item.DeviceName == OldDevName && item.SerialNo == "Ethernet")
                        {
                            item.DeviceName = tbxDevName.Text.Trim();
                            item.NetPort = nbxNetPort.Number.ToString();
                            item.NetIP = ipbxDevIP.IPAddress;
                            item.DeviceStation = nbxStation.Number.ToString();
                            item.HighAndLow = GetDataSwop();
                        }
                    }
                    foreach (var item in MqttDoc.Init.DeviceList)
                    {
                        if (item.DeviceName == OldDevName && item.SerialNo == "Ethernet")
                        {
                            item.DeviceName = tbxDevName.Text.Trim();
                            item.NetPort = nbxNetPort.Number.ToString();
                            item.NetIP = ipbxDevIP.IPAddress;
                            item.DeviceStation = nbxStation.Number.ToString();
                            item.HighAndLow = GetDataSwop();
                        }
                    }

                    // 写数据中设备名也替换
                    foreach (var w in WriteDataDoc.Init.WOrderList)
                    {
                        // Write-command entries use their own field names for the port and IP, but
                        // they receive the same values as the topic and device lists.
                        if (w.DeviceName == OldDevName && w.SerialNo == "Ethernet")
                        {
                            w.DeviceName = tbxDevName.Text.Trim();
                            w.Net_Port = nbxNetPort.Number.ToString();
                            w.Net_Ip = ipbxDevIP.IPAddress;
                            w.DeviceStation = nbxStation.Number.ToString();
                            w.HighAndLow = GetDataSwop();
                        }
                    }

                    // 界面上同步替换
                    S03DataMonit.Winself.ModifyTreeDevItem(OldDevName, ComDev.DeviceName, ref S03DataMonit.Winself.titemNet);
                    // This runs only after every list holds the new values.
                    S03DataMonit.Winself.RefrushDevTopicDatagrid();
                }
                // Close sits inside the try, so when any step throws, the dialog stays open and
                // shows the message.
                Close();
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }

        }
    }
}
