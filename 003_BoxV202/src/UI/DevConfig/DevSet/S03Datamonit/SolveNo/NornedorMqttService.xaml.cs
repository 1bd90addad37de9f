/*
 * Edits the MQTT connection settings held in NornedorMqttDoc.Init. On load, InitWinShow copies the
 * stored values into the text and number boxes. OK runs RefreshSetParam, which checks every field
 * and writes them all back only if each check passes. A failed check throws, and OK shows the
 * message while the window stays open. "Default values" refills the boxes only, so nothing is
 * stored until OK succeeds.
 */
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// NornedorMqttService.xaml 的交互逻辑
    /// </summary>
    public partial class NornedorMqttService : Window
    {
        /// <summary>
        /// Fills the boxes from the shared settings object. The boxes take the stored strings
        /// unchanged, so a number box shows whatever text was last saved.
        /// </summary>
        public void InitWinShow()
        {
            tbxHostName.Text = NornedorMqttDoc.Init.HostName;
            nbxPortNum.Text = NornedorMqttDoc.Init.PortNum;
            tbxPID.Text = NornedorMqttDoc.Init.PID;
            tbxAuthInfo.Text = NornedorMqttDoc.Init.AuthInfo;
            tbxDeviceCode.Text = NornedorMqttDoc.Init.DeviceCode;
            nbxPublishTime.Text = NornedorMqttDoc.Init.PublishTime;
            nbxTimeOutNum.Text = NornedorMqttDoc.Init.TimeOutNum;
            nbxReSendNum.Text = NornedorMqttDoc.Init.ReSendNum;
        }
        /// <summary>
        /// Checks the fields in a fixed order and throws at the first failure, so the user sees one
        /// message at a time. The write-back sits innermost, so the shared settings change all at
        /// once or not at all.
        /// </summary>
        public void RefreshSetParam()
        {
            // A single-character host name is rejected as well as an empty one: "a" fails, while
            // "ab" passes.
            if (tbxHostName.Text.Length > 1)
            {
                // Port, publish interval, timeout and resend count must each lie in 1–65535. For
                // example, 0 and 65536 both throw.
                if ((0 < nbxPortNum.Number) && (nbxPortNum.Number < 65536))
                {
                    if (StringFormat.IsEnglishName01(tbxDeviceCode.Text))
                    {
                        if (tbxDeviceCode.Text.Length > 0)
                        {
                            if ((0 < nbxPublishTime.Number) && (nbxPublishTime.Number < 65536))
                            {
                                if ((0 < nbxTimeOutNum.Number) && (nbxTimeOutNum.Number < 65536))
                                {
                                    if ((0 < nbxReSendNum.Number) && (nbxReSendNum.Number < 65536))
                                    {
                                        NornedorMqttDoc.Init.HostName = tbxHostName.Text;
                                        // The numeric settings are stored as the box text, not the
                                        // parsed Number value.
                                        NornedorMqttDoc.Init.PortNum = nbxPortNum.Text;
                                        NornedorMqttDoc.Init.PID = tbxPID.Text;
                                        NornedorMqttDoc.Init.AuthInfo = tbxAuthInfo.Text;
                                        NornedorMqttDoc.Init.DeviceCode = tbxDeviceCode.Text;
                                        NornedorMqttDoc.Init.PublishTime = nbxPublishTime.Text;
                                        NornedorMqttDoc.Init.TimeOutNum = nbxTimeOutNum.Text;
                                        NornedorMqttDoc.Init.ReSendNum = nbxReSendNum.Text;
                                    }
                                    else { throw new Exception("重发次数超出正常范围"); }
                                }
                                else { throw new Exception("超时时间超出正常范围"); }
                            }
                            else { throw new Exception("发布间隔超出正常范围"); }
                        }
                        else { throw new Exception("设备编码不能为空"); }
                    }
                    else { throw new Exception("设备编码只允许数字或字母"); }

                }
                else { throw new Exception("端口号超出正常范围"); }
            }
            else { throw new Exception("服务器地址不能为空"); }

        }
        public NornedorMqttService()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = (Rectangle)sender;
            // One handler serves all caption rectangles and picks the action by the rectangle's
            // x:Name. A rectangle whose name matches no case does nothing.
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    // Toggles between maximized and normal.
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                        this.WindowState = System.Windows.WindowState.Normal;
                    else this.WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must run first: if validation throws, the lines after it are skipped and the
                // window stays open.
                RefreshSetParam();
                byte[] address = new byte[32];
                byte[] dtlen = new byte[1];
                byte[] nwdata = NornedorMqttDoc.Init.ObjectCreateJsonByte();
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Restores the defaults in the boxes only. The device code is reloaded from the stored
        /// settings, and PID and auth info keep their current text.
        /// </summary>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            tbxHostName.Text = "127.0.0.1";
            nbxPortNum.Text = "8080";
            tbxDeviceCode.Text = NornedorMqttDoc.Init.DeviceCode;
            nbxPublishTime.Text = "10";
            nbxTimeOutNum.Text = "5";
            nbxReSendNum.Text = "3";
        }
    }
}
