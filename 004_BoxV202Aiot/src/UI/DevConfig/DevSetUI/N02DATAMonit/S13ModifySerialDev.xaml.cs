/*
 * Edits an existing serial device in place. On load, the port is shown as COM0 or COM1, brand and
 * protocol are joined in one read-only box, and the name, station and swap options come from the
 * passed ComDevice. OK checks the name's characters, emptiness and uniqueness. It then writes
 * station, name and swap code into the same object and renames the tree node for the serial port
 * the page has selected. Invalid input leaves the window open and the device unchanged.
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
using static BoxV2_02_Aiot.Business.ConfigDoc.PlcComm;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S13ModifySerialDev.xaml 的交互逻辑
    /// </summary>
    public partial class ModifySerialDev : Window
    {
        private IS02DataMonit MonitPageObj = null;
        private ComDevice ComDev = null;

        public ModifySerialDev(ComDevice device, IS02DataMonit monitpage)
        {
            this.InitializeComponent();
            this.ComDev = device;
            this.MonitPageObj = monitpage;
        }

        /// <summary>
        /// Only ttyS0 and ttyS1 get a label; any other SerialNo leaves lbComName empty.
        /// </summary>
        private void InitControlParam()
        {
            //显示接口名称
            switch (ComDev.SerialNo)
            {
                case "ttyS0":
                    lbComName.Content = "COM0";
                    break;
                case "ttyS1":
                    lbComName.Content = "COM1";
                    break;
            }
            PlcComProtocol info = BoxV2_02_Aiot.Business.ConfigDoc.PlcComm.Init.GetPlcComProtocol(ComDev.ProtocolFileName);

            // Brand and protocol share one box; for example, brand A and protocol B show as "A-B".
            lbProtocol.Text = info.BrandShow + "-" + info.BusNameShow;
            tbxDevName.Text = ComDev.DeviceName;

            nbxStaionNo.Number = Convert.ToInt64(ComDev.DeviceStation);

            // Same decoding as in the Ethernet dialog: "2" is byte swap, "3" is word swap, "4" is
            // both, and anything else leaves both boxes unchecked.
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitControlParam();
            LanguangeHint();
        }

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

        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStaionNo.Number++;
        }

        /// <summary>
        /// Keeps the station at 0 or above; the increment has no upper bound.
        /// </summary>
        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            if (nbxStaionNo.Number >= 1)
            {
                nbxStaionNo.Number--;
            }
        }

        /// <summary>
        /// Caps the name at 20 characters. Resetting Text re-enters this handler once with a
        /// 20-character string, which passes the check. OK applies no further length check in this
        /// dialog.
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }
        /// <summary>
        /// Swap code stored in HighAndLow: 1, plus 1 for byte swap, plus 2 for word swap. Byte only
        /// gives 2, word only gives 3 and both give 4.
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

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The character and empty-name checks show their message and return, while a duplicate
        /// name throws into the catch. Both paths leave the window open and the device unchanged.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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

                //检查是否设备名称重复
                string preDevName = ComDev.DeviceName;
                List<ComDevice> comDevice = BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo.Init.TopicParam.GetTotalDevice();
                foreach (var com in comDevice)
                {
                    // Keeping the current name passes even though the device itself is in the
                    // list. Only a changed name that matches another device is rejected.
                    if (com.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != preDevName)
                    {
                        throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                    }
                }

                // Reached only after every check has passed, so the object is never partly
                // updated.
                ComDev.DeviceStation = nbxStaionNo.Number.ToString();
                ComDev.DeviceName = tbxDevName.Text.Trim();
                ComDev.HighAndLow = GetDataSwop(); //高低位置换

                // The tree is renamed only when the page's selected interface is SerialCom0 or
                // SerialCom1. For any other selection, the object is still updated and the window
                // still closes, but no node changes. preDevName, read before the writes,
                // identifies the node.
                switch (MonitPageObj.InterfaceSelect)
                {
                    case DevPort.SerialCom0:
                        MonitPageObj.ModifyTreeDevItem(preDevName, ComDev.DeviceName, MonitPageObj.InterfaceSelect);
                        break;
                    case DevPort.SerialCom1:
                        MonitPageObj.ModifyTreeDevItem(preDevName, ComDev.DeviceName, MonitPageObj.InterfaceSelect);
                        break;
                }

                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
