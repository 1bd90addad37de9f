/*
 * Edits the four serial settings of one monitoring port, COM0 or COM1, which is fixed in the
 * constructor. The combo boxes mirror string fields of the shared AboxInfo.Init.TopicParam
 * object. InitWinShow copies those fields into the boxes, and the write paths copy the boxes back.
 * Reading goes the other way: DevComm.Init.ReadConfig fills the same shared object from the
 * device, and InitWinShow then redraws the boxes. In btnWrite_Click the shared fields are assigned
 * before WriteConfig is called, because the device write takes the whole AboxInfo.Init object as
 * its source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// SerialParamSet.xaml 的交互逻辑
    /// </summary>
    public partial class SerialParamSet : Window
    {
        /// <summary>
        /// The port this dialog edits. The load and store steps only act for SerialCom0 or
        /// SerialCom1, so any other value leaves both steps doing nothing.
        /// </summary>
        DevPort devName;
        /// <summary>
        /// InitializeComponent runs first so the named labels and boxes exist. The port is stored
        /// before InitWinShow because that method branches on it.
        /// </summary>
        public SerialParamSet(DevPort devport)
        {
            InitializeComponent();
            devName = devport;
            LanguangeHint();
            InitWinShow();
        }

        /// <summary>
        /// Copies the shared parameter strings for the chosen port into the boxes' Text. It runs at
        /// construction and again after a successful device read, so the boxes show what was just
        /// read.
        /// </summary>
        public void InitWinShow()
        {
            if (devName == DevPort.SerialCom0)
            {
                cmbxBaud.Text = AboxInfo.Init.TopicParam.Com0BaudRate;
                cmbxDataBit.Text = AboxInfo.Init.TopicParam.Com0DataBit;
                cmbxCheckBit.Text = AboxInfo.Init.TopicParam.Com0CheckBit;
                cmbxStopBit.Text = AboxInfo.Init.TopicParam.Com0StopBit;
            }
            if(devName == DevPort.SerialCom1)
            {
                cmbxBaud.Text = AboxInfo.Init.TopicParam.Com1BaudRate;
                cmbxDataBit.Text = AboxInfo.Init.TopicParam.Com1DataBit;
                cmbxCheckBit.Text = AboxInfo.Init.TopicParam.Com1CheckBit;
                cmbxStopBit.Text = AboxInfo.Init.TopicParam.Com1StopBit;
            }
        }
        /// <summary>
        /// Inverse of InitWinShow: it writes the four box texts into the shared parameters for the
        /// chosen port without contacting the device. BtnOK_Click relies on it.
        /// </summary>
        public void RefreshSetParam()
        {
            if (devName == DevPort.SerialCom0)
            {
                AboxInfo.Init.TopicParam.Com0BaudRate = cmbxBaud.Text;
                AboxInfo.Init.TopicParam.Com0DataBit = cmbxDataBit.Text;
                AboxInfo.Init.TopicParam.Com0CheckBit = cmbxCheckBit.Text;
                AboxInfo.Init.TopicParam.Com0StopBit = cmbxStopBit.Text;
            }
            if (devName == DevPort.SerialCom1)
            {
                AboxInfo.Init.TopicParam.Com1BaudRate = cmbxBaud.Text;
                AboxInfo.Init.TopicParam.Com1DataBit = cmbxDataBit.Text;
                AboxInfo.Init.TopicParam.Com1CheckBit = cmbxCheckBit.Text;
                AboxInfo.Init.TopicParam.Com1StopBit = cmbxStopBit.Text;
            }
        }
        /// <summary>
        /// When MLanguage.IsChinese is true, the Chinese texts from the markup stay in place.
        /// Otherwise the title, labels and buttons are overwritten with English.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            lbtitle.Content = "Serial port parameter configuration";
            lbC0Baud.Content = "Baud rate：";
            lbC0DataBit.Content = "Data bit：  ";
            lbC0CheckBit.Content = "Check bit：";
            lbC0StopBit.Content = "Stop bit：";
            btnRead.Content = "Read";
            btnWrite.Content = "Write";
        }

        /// <summary>
        /// Caption-button handler that dispatches on the clicked rectangle's Name. In this window's
        /// markup only recCloseWin is wired to it, so a click closes the dialog.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Rectangle s1 = sender as Rectangle;
            switch (s1.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Stores the edited values in the shared parameters through RefreshSetParam, shows a hint
        /// and closes. If an exception is thrown, its message is shown and the window stays open.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshSetParam();
                MsgHint.Show(MLanguage.Switch("参数写入成功，启动数据监控生效！", "The parameter is written successfully, and the data monitoring is effective!"), 500);
                Close();
            }
            catch (Exception ex1)
            {
                MsgHint.Show(ex1.Message);
            }
        }

        /// <summary>
        /// Asks the device for the chosen port's monitor configuration, which fills
        /// AboxInfo.Init, then redisplays it. If the read throws, InitWinShow is skipped, so the
        /// boxes keep their previous text and the error message is shown.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (devName == DevPort.SerialCom0)
                    DevComm.Init.ReadConfig(ConfigType.MonitorCom0, AboxInfo.Init);
                if (devName == DevPort.SerialCom1)
                    DevComm.Init.ReadConfig(ConfigType.MonitorCom1, AboxInfo.Init);
                InitWinShow();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read Success！"));
            }
            catch (Exception ex1)
            {
                MsgHint.Show(MLanguage.Switch("读取失败:\r\n", "read failure:\r\n") + ex1.Message);
            }
        }

        /// <summary>
        /// Unlike BtnOK_Click, this both stores the boxes into the shared parameters and sends them
        /// to the device. The success text says the change applies once data monitoring is started.
        /// </summary>
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (devName == DevPort.SerialCom0)
                {
                    // These assignments must come before WriteConfig, which reads the values from
                    // AboxInfo.Init rather than from the boxes.
                    AboxInfo.Init.TopicParam.Com0BaudRate = cmbxBaud.Text;
                    AboxInfo.Init.TopicParam.Com0DataBit = cmbxDataBit.Text;
                    AboxInfo.Init.TopicParam.Com0CheckBit = cmbxCheckBit.Text;
                    AboxInfo.Init.TopicParam.Com0StopBit = cmbxStopBit.Text;
                    DevComm.Init.WriteConfig(ConfigType.MonitorCom0, AboxInfo.Init);
                }

                if (devName == DevPort.SerialCom1)
                {
                    AboxInfo.Init.TopicParam.Com1BaudRate = cmbxBaud.Text;
                    AboxInfo.Init.TopicParam.Com1DataBit = cmbxDataBit.Text;
                    AboxInfo.Init.TopicParam.Com1CheckBit = cmbxCheckBit.Text;
                    AboxInfo.Init.TopicParam.Com1StopBit = cmbxStopBit.Text;
                    DevComm.Init.WriteConfig(ConfigType.MonitorCom1, AboxInfo.Init);
                }
                MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
            }
            catch (Exception ex1)
            {
                MsgHint.Show(MLanguage.Switch("写入失败:\r\n", "Write failed:\r\n") + ex1.Message);
            }
        }
    }
}
