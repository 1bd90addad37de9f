/*
 * Edits an existing Ethernet-attached monitored device in a borderless dialog. The constructor
 * stores the device and the monitoring page. Window_Loaded then fills the controls from the device
 * and its protocol file, and switches the captions to English when the UI language is not Chinese.
 * The spin buttons and name box adjust values in place. BtnOK_Click validates everything, writes
 * the name, port, IP, station and swap code back onto the device, and asks the page to rename its
 * tree node. A failed check leaves the device unchanged and the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using BoxV2_02.Business.ConfigDoc.Config21;
using static BoxV2_02.Business.ConfigDoc.PlcComm;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// ModifyNetDev.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyNetDev : Window
    {
        //*************Basic Param*************//
        private IS02DataMonit MonitPageObj;
        /// <summary>
        /// Device being edited; InitShow reads it, and BtnOK_Click writes it only after every check
        /// passes.
        /// </summary>
        private ComDevice ComDev;
        //*************************************//

        public ModifyNetDev(ComDevice device, IS02DataMonit monitpage)
        {
            InitializeComponent();

            ComDev = device;
            // Only ModifyTreeDevItem is called on this page, after a successful save.
            MonitPageObj = monitpage;
        }

        /// <summary>
        /// Init Show
        /// </summary>
        private void InitShow()
        {
            //*****Init DevInfo*****//
            PlcComProtocol PlcComProtocol = BoxV2_02.Business.ConfigDoc.PlcComm.Init.GetPlcComProtocol(ComDev.ProtocolFileName);
            // Brand and protocol come from the protocol file named by the device, not from the
            // device itself, and are shown read-only.
            tbxBrand.Text = PlcComProtocol.BrandShow;
            tbxProtocol.Text = PlcComProtocol.BusNameShow;
            tbxDevName.Text = ComDev.DeviceName;
            // Port and station are stored as strings on the device and converted for the NumberBox
            // controls; a non-numeric string makes Convert.ToInt64 throw here.
            nbxNetPort.Number = Convert.ToInt64(ComDev.NetPort);
            ipbxDevIP.IPAddress = ComDev.NetIP;
            nbxStation.Number = Convert.ToInt64(ComDev.DeviceStation);

            //****Init DateSwop****//
            switch (ComDev.HighAndLow)
            {
                // Reverse of GetDataSwop: 2 is byte swap, 3 word swap and 4 both; 1 or any other
                // value leaves both boxes unchecked.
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
            //------------------------------------------------------//
        }

        /// <summary>
        /// Language Convert
        /// </summary>
        private void LanguangeHint()
        {
            //-Ready-//
            if (MLanguage.IsChinese == true) return;

            // Reached only for a non-Chinese UI; the XAML defaults are the Chinese captions.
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

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)//鼠标按下
        {
            // All title-bar rectangles share this handler and are told apart by their x:Name.
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin": // 最小化窗口
                    this.WindowState = WindowState.Minimized;
                    break;

                case "recMaxWin": // 最大化窗口
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;

                case "recCloseWin": // 关闭窗口
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// DevName Change
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Cuts the name back to 20 characters as it is typed; setting Text raises this event
            // again, but the shortened text then passes the check, so it repeats only once.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        /// <summary>
        /// NPort Inc
        /// </summary>
        private void BtnNPortInc_Click(object sender, RoutedEventArgs e)
        {
            nbxNetPort.Number++;
        }

        /// <summary>
        /// NPort Dec
        /// </summary>
        private void BtnNPortDec_Click(object sender, RoutedEventArgs e)
        {
            // Stops at zero: at 0 the guard returns, so this button never takes the port negative.
            if (nbxNetPort.Number < 1) return;
            nbxNetPort.Number--;
        }

        /// <summary>
        /// Station Inc
        /// </summary>
        private void BtnStationInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStation.Number++;
        }

        /// <summary>
        /// Station Dec
        /// </summary>
        private void BtnStationDec_Click(object sender, RoutedEventArgs e)
        {
            if (nbxStation.Number < 1) return;
            nbxStation.Number--;
        }

        /// <summary>
        /// Cancel Click
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Get DataSwop
        /// </summary>
        private string GetDataSwop()
        {
            // The swap code is 1, plus 1 for byte swap, plus 2 for word swap: neither checked
            // gives 1, byte only 2, word only 3, both 4, the values InitShow decodes.
            int iSwopCode = 1;
            if (chbxByteSwop.IsChecked == true) iSwopCode++;
            if (chbxWordSwop.IsChecked == true) iSwopCode += 2;

            return iSwopCode.ToString();
        }

        /// <summary>
        /// Ok Click
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order, and the first failure throws into the catch below.
                if (!StringFormat.IsChineseName02(tbxDevName.Text.Trim()))
                    throw new Exception(MLanguage.Switch("设备名称只允许数字、字母、汉字", "Device name only allows Numbers, letters and Chinese characters"));
                if (tbxDevName.Text.Trim().Length < 1)
                    throw new Exception(MLanguage.Switch("设备名称不能为空", "Device name cannot be empty"));
                // This limit is applied to the untrimmed text, unlike the other name checks.
                if (StringFormat.GetByteLength(tbxDevName.Text) > 20)
                    throw new Exception(MLanguage.Switch("设备名称过长，请重新编辑", "Device name is too long, please edit again"));

                if (!StringFormat.IsIPV4(ipbxDevIP.IPAddress))
                    throw new Exception(MLanguage.Switch("设备IP地址格式错误", "Device IP address format is incorrect"));

                // Saved before any write so ModifyTreeDevItem receives both the old and the new
                // name.
                string oldDevName = ComDev.DeviceName;
                List<ComDevice> totelDevice = BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.TopicParam.GetTotalDevice();//Check Same Device Name
                foreach (ComDevice checkdevice in totelDevice)
                {
                    // The list includes this device itself, so a match counts only when the name
                    // has changed: renaming to another device's name throws, while keeping the
                    // current name passes.
                    if (checkdevice.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != oldDevName)
                        throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                }

                // Fields are written only after every check has passed.
                ComDev.DeviceName = tbxDevName.Text.Trim();
                ComDev.NetPort = nbxNetPort.Number.ToString();
                ComDev.NetIP = ipbxDevIP.IPAddress;
                ComDev.DeviceStation = nbxStation.Number.ToString();
                ComDev.HighAndLow = GetDataSwop();
                MonitPageObj.ModifyTreeDevItem(oldDevName, ComDev.DeviceName, DevPort.Ethernet);
                this.Close();
            }
            catch (Exception ex)
            {
                // Shows the failed check's message; the window stays open for correction.
                MsgHint.Show(ex.Message);
            }
        }
    }
}
