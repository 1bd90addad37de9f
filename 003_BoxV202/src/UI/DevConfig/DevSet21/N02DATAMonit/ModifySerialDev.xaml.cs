/*
 * Edits an existing serial-port monitored device: its name, station and byte/word swap code.
 * Window_Loaded fills the controls from the device and its protocol file, then applies English
 * captions when the UI language is not Chinese. BtnOK_Click validates the name and rejects one
 * already used by another device. It then writes the values back onto the device and asks the
 * monitoring page to rename the tree node for the page's selected serial interface. A failed check
 * shows a message and leaves the dialog open.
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
    /// ModifySerialDev.xaml Interaction Logic
    /// </summary>
    public partial class ModifySerialDev : Window
    {
        //*************Basic Param*************//
        private IS02DataMonit MonitPageObj;
        /// <summary>
        /// Device being edited; its fields change only in BtnOK_Click, after the name checks pass.
        /// </summary>
        private ComDevice ComDev;
        //*************End********************//

        public ModifySerialDev(ComDevice device, IS02DataMonit monitpage)
        {
            InitializeComponent();

            ComDev = device;
            MonitPageObj = monitpage;
        }

        private void InitControlParam()
        {
            //*****Init Com Item*****//
            switch (ComDev.SerialNo)
            {
                // Maps the port identifier to a display name; any value other than ttyS0 or ttyS1
                // leaves the label empty.
                case "ttyS0":lbComName.Content = "COM0";
                    break;
                case "ttyS1":lbComName.Content = "COM1";
                    break;
            }

            //*****Init DevInfo*****//
            PlcComProtocol PlcComProtocol = BoxV2_02.Business.ConfigDoc.PlcComm.Init.GetPlcComProtocol(ComDev.ProtocolFileName);
            // Brand and protocol names are joined with a dash in one read-only box, so brand A
            // with protocol B shows as A-B.
            lbProtocol.Text = PlcComProtocol.BrandShow+"-" + PlcComProtocol.BusNameShow;
            tbxDevName.Text = ComDev.DeviceName;
            // The station string must be numeric, or Convert.ToInt64 throws here.
            nbxStaionNo.Number = Convert.ToInt64(ComDev.DeviceStation);

            //****Init DateSwop****//
            switch (ComDev.HighAndLow)
            {
                // Reverse of GetDataSwop: 2 is byte swap, 3 word swap and 4 both; anything else
                // leaves both boxes unchecked.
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
        /// Language Hint
        /// </summary>
        private void LanguangeHint()
        {
            //-Ready-//
            if (MLanguage.IsChinese == true) return;

            // Reached only for a non-Chinese UI; lbComName and lbProtocol hold data rather than
            // captions, so they are left untouched.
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

        /// <summary>
        /// Control Init
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitControlParam();//Init Control Param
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
        /// Station No Add
        /// </summary>
        private void BtnSnoInc_Click(object sender, RoutedEventArgs e)
        {
            nbxStaionNo.Number++;
        }

        /// <summary>
        /// Station No Dec
        /// </summary>
        private void BtnSnoDec_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the station from going below 0 through this button.
            if (nbxStaionNo.Number < 1) return;
            nbxStaionNo.Number--;
        }

        /// <summary>
        /// DevName Change Control
        /// </summary>
        private void TbxDevName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trims typed names to 20 characters; the assignment re-raises this event once, and
            // the shortened text then passes.
            if (tbxDevName.Text.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备名称长度不能大于20", "Device name length shall not be greater than 20"));
                tbxDevName.Text = tbxDevName.Text.Substring(0, 20);
            }
        }

        /// <summary>
        /// GetDataSwop
        /// </summary>
        private string GetDataSwop()
        {
            // The swap code is 1, plus 1 for byte swap, plus 2 for word swap: neither gives 1,
            // byte 2, word 3, both 4, the codes InitControlParam decodes.
            int iSwopCode = 1;
            if (chbxByteSwop.IsChecked == true) iSwopCode++;
            if (chbxWordSwop.IsChecked == true) iSwopCode +=2;

            return iSwopCode.ToString();
        }

        /// <summary>
        /// Cancel
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// OK
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // These two checks show their own message and return; the duplicate check below
                // throws instead and reaches the catch.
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
                
                // Saved before the name is overwritten so the tree update receives both names.
                string oldDevName = ComDev.DeviceName;
                List<ComDevice> totelDevice = BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.TopicParam.GetTotalDevice();//Check Same Device Name
                foreach (ComDevice checkdevice in totelDevice)
                {
                    // The list contains this device too, so only a changed name that matches
                    // another device is rejected.
                    if (checkdevice.DeviceName == tbxDevName.Text.Trim() && tbxDevName.Text.Trim() != oldDevName)
                        throw new Exception(MLanguage.Switch("此设备名称已存在，请重命名设备名称", "This device name already exists, please rename the device name"));
                }

                // Written only after every check has passed.
                ComDev.DeviceStation = nbxStaionNo.Number.ToString();
                ComDev.DeviceName = tbxDevName.Text.Trim();
                ComDev.HighAndLow = GetDataSwop();

                // The tree is refreshed only when the page's selected interface is SerialCom0 or
                // SerialCom1; for any other value the device is still updated and the dialog
                // closes without that call.
                switch (MonitPageObj.InterfaceSelect)
                {
                    case DevPort.SerialCom0:
                        MonitPageObj.ModifyTreeDevItem(oldDevName, ComDev.DeviceName, MonitPageObj.InterfaceSelect);
                        break;
                    case DevPort.SerialCom1:
                        MonitPageObj.ModifyTreeDevItem(oldDevName, ComDev.DeviceName, MonitPageObj.InterfaceSelect);
                        break;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Shows the duplicate-name message or any other exception; the dialog stays open.
                MsgHint.Show(ex.Message);
            }
        }

    }
}
