/*
 * Shows the MQTT settings held in ConfigDoc.DevConfig.MqttDoc.Init, lets the user edit them, and
 * writes them back only when they pass checking. On load, InitWinShow copies the stored values
 * into the controls, and LanguangeHint then switches the labels to English unless MLanguage
 * reports Chinese. The OK button runs UserFormatCheck, then RefreshSetParam, then closes. If
 * either step throws, MsgHint shows the message and the window stays open. A failed check
 * therefore writes nothing. The Default button only refills the controls, so nothing is stored
 * until OK succeeds.
 */
using ConfigDoc = BoxV2_02.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// LXMqttService.xaml 的交互逻辑
    /// </summary>
    public partial class LXMqttService : Window
    {
        /// <summary>
        /// 窗体启动显示参数设置
        /// </summary>
        public void InitWinShow()
        {
            tbxSevDNS.Text = ConfigDoc.DevConfig.MqttDoc.Init.HostName;
            nbxPort.Text = ConfigDoc.DevConfig.MqttDoc.Init.PortNumber;
            // The stored QoS string is converted to a number and used directly as the list index,
            // so 0, 1 and 2 select the three combo items in order, and any other number selects
            // index 2. A null string converts to 0, and text that is not a number throws here.
            switch (Convert.ToInt32(ConfigDoc.DevConfig.MqttDoc.Init.QOS))
            {
                case 0:
                    cmbxQos.SelectedIndex = 0;
                    break;
                case 1:
                    cmbxQos.SelectedIndex = 1;
                    break;
                case 2:
                    cmbxQos.SelectedIndex = 2;
                    break;
                default:
                    cmbxQos.SelectedIndex = 2;
                    break;
            }
            tbxDeviceid.Text = ConfigDoc.DevConfig.MqttDoc.Init.MqttUser;
        }

        /// <summary>
        /// 刷新调整参数
        /// </summary>
        public void RefreshSetParam()
        {
            ConfigDoc.DevConfig.MqttDoc.Init.HostName = tbxSevDNS.Text;
            // The selected index is written back as the QoS level, matching the mapping in
            // InitWinShow; for example, choosing the second item stores "1".
            ConfigDoc.DevConfig.MqttDoc.Init.QOS = cmbxQos.SelectedIndex.ToString();
            ConfigDoc.DevConfig.MqttDoc.Init.MqttUser = tbxDeviceid.Text;
            // A blank or whitespace-only device ID is replaced by "-" so the stored user field is
            // never left empty.
            if (string.IsNullOrWhiteSpace(tbxDeviceid.Text)) ConfigDoc.DevConfig.MqttDoc.Init.MqttUser = "-";
            // Keep-alive has no control in this dialog and is always set to 60 on save.
            ConfigDoc.DevConfig.MqttDoc.Init.KeepAlive = "60";
            ConfigDoc.DevConfig.MqttDoc.Init.PortNumber = nbxPort.Text;
        }
        /// <summary>
        /// 界面显示语言初始化
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese labels come from the XAML, so only the English case needs to assign
            // text.
            if (MLanguage.IsChinese)//是中文
            {
                return;        
            }
            lbTitle.Content = "MQTT server Settings";
            lbSevDNS.Content = "Server domain：";
            lbQos.Content = "QoS：";
            cmbiQos1.Content = "At most once delivery";
            cmbiQos2.Content = "At least once delivery";
            cmbiQos3.Content = "Exactly once delivery";
            lbusername.Content = "DeviceID:";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
            btnInit.Content = "Default";
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public LXMqttService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗体已启动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
            LanguangeHint();
        }

        /// <summary>
        /// 右上角的图标按钮处理
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle recWinIco = sender as Rectangle;
            // Dispatches on the Name of the rectangle that raised the event, so each icon must
            // keep the name matched here.
            switch (recWinIco.Name)
            {
                case "recMinWin"://最小化
                    WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin"://最大化
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                    }
                    break;
                case "recCloseWin"://关闭
                    Close();
                    break;
            }
        }

        /// <summary>
        /// 放弃配置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 参数格式化检查
        /// </summary>
        private void UserFormatCheck()
        {
            //1.服务器地址
            if (string.IsNullOrWhiteSpace(tbxSevDNS.Text))
            {
                // Whitespace-only addresses are rejected too; the address text gets no other
                // check.
                throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty"));
            }
            //2.服务器端口
            try
            {
                // A non-numeric port makes Convert throw, and an out-of-range port throws inside
                // the try; both land in the catch below, which rethrows with the same range
                // message. For example, "70000" and "abc" give the same error.
                int port = Convert.ToInt32(nbxPort.Text);
                if (1 > port || port > 65535)
                {
                    throw new Exception(MLanguage.Switch("端口号取值范围为1-65535", "The port number range is 1-65535"));
                }
            }
            catch (Exception)
            {
                throw new Exception(MLanguage.Switch("端口号取值范围为1-65535", "The port number range is 1-65535"));
            }
 
        }
        /// <summary>
        /// 确认修改系统配置，写入系统配置文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            //保存配置
            try
            {
                //先做个安全检查
                UserFormatCheck();
                //刷新设置参数
                RefreshSetParam();
                Close();
            }
            catch (Exception ex)
            {
                // The message text was already chosen by MLanguage.Switch in UserFormatCheck, so
                // it is shown unchanged.
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// MQTT参数初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            tbxSevDNS.Text = "mqtt.broker.example";
            nbxPort .Text = "1883";
            // Index 2 picks the third QoS item, which RefreshSetParam would store as "2".
            cmbxQos.SelectedIndex = 2;
            tbxDeviceid.Text = "aaaaa";
        }

    }
}
