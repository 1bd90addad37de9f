/*
 * Edits an existing Ethernet device in place. On load, the controls are filled from the passed
 * ComDevice and its protocol description, and the labels switch to English unless the interface
 * language is Chinese. OK validates the name, port and IP, and rejects a name that another device
 * already uses. It then writes the values straight into the same ComDevice object and asks the
 * monitoring page to rename the tree node. Every check runs before the first write, so a rejected
 * entry leaves the device unchanged and the window open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxV2_02_Aiot.Business.ConfigDoc;
using static BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BoxV2_02_Aiot.Business.ConfigDoc.PlcComm;
using ICSharpCode.SharpZipLib.Zip;


namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S21ModifyNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyNetDev : Window
    {
        private IS02DataMonit MonitPageObj = null;
        /// <summary>
        /// The device being edited. Its fields are overwritten directly, so the caller's object
        /// holds the new values as soon as OK succeeds.
        /// </summary>
        private ComDevice ComDev = null;

        public ModifyNetDev(ComDevice device, IS02DataMonit monitpage)
        {
            this.InitializeComponent();
            this.ComDev = device;
            this.MonitPageObj = monitpage;
        }

        /// <summary>
        /// Copies the stored device into the controls. Convert.ToInt64 gives 0 for a null string
        /// and throws for non-numeric text.
        /// </summary>
        private void InitShow()
        {
            PlcComProtocol protocol = BoxV2_02_Aiot.Business.ConfigDoc.PlcComm.Init.GetPlcComProtocol(ComDev.ProtocolFileName);

            tbxBrand.Text = protocol.BrandShow;
            tbxProtocol.Text = protocol.BusNameShow;
            tbxDevName.Text = ComDev.DeviceName;

            nbxNetPort.Number = Convert.ToInt64(ComDev.NetPort);

            ipbxDevIP.IPAddress = ComDev.NetIP;

            nbxStation.Number = Convert.ToInt64(ComDev.DeviceStation);

            // Decodes the swap code built by GetDataSwop: "2" is byte swap, "3" is word swap and
            // "4" is both. "1" or any other value leaves both boxes unchecked, as the XAML
            // declares them.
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
            }
        }

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) return;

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
        /// Shared handler for the title-bar rectangles. It dispatches on the sender's x:Name, so a
        /// name that matches no case does nothing.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle currRectangle = sender as Rectangle;
            switch (currRectangle.Name)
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


        /// <summary>
        /// Caps the name at 20 characters while it is typed. Assigning Text raises TextChanged
        /// again, but the truncated text is exactly 20 long, so the second pass stops at the check.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            nbxNetPort.Number++;
        }

        /// <summary>
        /// Keeps the port at 0 or above. The increment has no upper bound; 65535 is enforced in
        /// BtnOK_Click.
        /// </summary>
        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            if (nbxNetPort.Number >= 1)
            {
                nbxNetPort.Number--;
            }
        }


        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStation.Number++;
        }

        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            if (nbxStation.Number >= 1)
            {
                nbxStation.Number--;
            }
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Builds the swap code stored in HighAndLow: start at 1, add 1 for byte swap and add 2 for
        /// word swap. Example: both checked gives 1+1+2 = 4, byte only gives 2, word only gives 3
        /// and neither gives 1.
        /// </summary>
        private string GetDataSwop()
        {
            int swop = 1;
            if (chbxByteSwop.IsChecked == true)
            {
                swop += 1;
            }
            if (chbxWordSwop.IsChecked == true)
            {
                swop += 2;
            }

            return swop.ToString();
        }

        /// <summary>
        /// The first failing check throws, and the catch shows its message without closing the
        /// window.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                {
                    throw new Exception(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                }

                if (tbxDevName.Text.Trim().Length < 1)
                {
                    throw new Exception(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                }

                // A second limit, measured by StringFormat.GetByteLength on the untrimmed text, on
                // top of the 20-character cap in TbxDevName_TextChanged.
                if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                {
                    throw new Exception(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));
                }

                int nPort;

                // Parsing the text rejects content that is not an integer; the value actually
                // stored comes from Number.
                if (int.TryParse(nbxNetPort.Text, out nPort))
                {
                    if (nPort > 65535)
                    {
                        throw new Exception(MLanguage.Switch("网络端口不能大于65535", "The network port cannot be larger than 65535"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("网络端口内容不规范", "The network port content is abnormal"));
                }

                if (!StringFormat.IsIPV4(ipbxDevIP.IPAddress))
                {
                    throw new Exception(MLanguage.Switch("设备IP地址格式错误", "Device IP address cannot be empty"));
                }

                // Read before any write, because it lets the device keep its own name and tells
                // the tree which node to rename.
                string preDevName = ComDev.DeviceName;
                List<ComDevice> comDevice = BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTotalDevice();
                foreach (var com in comDevice)
                {
                    // A match is an error only when the name was changed. Example: saving Dev1 as
                    // Dev1 finds Dev1 itself in the list but passes, while renaming it to Dev2
                    // when another Dev2 exists throws.
                    if (com.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != preDevName)
                    {
                        throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                    }
                }

                ComDev.DeviceName = tbxDevName.Text.Trim();
                ComDev.NetPort = nbxNetPort.Number.ToString();
                ComDev.NetIP = ipbxDevIP.IPAddress;
                ComDev.DeviceStation = nbxStation.Number.ToString();

                ComDev.HighAndLow = GetDataSwop(); //高低位置换

                // Called after the object holds the new values, passing the old name so the page
                // can locate the node.
                MonitPageObj.ModifyTreeDevItem(preDevName, ComDev.DeviceName, DevPort.Ethernet);

                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
