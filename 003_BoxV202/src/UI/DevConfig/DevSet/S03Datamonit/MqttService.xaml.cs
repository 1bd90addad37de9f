/*
 * Shows and edits the MQTT broker settings kept in MqttDoc.Init. The window reads them on Loaded
 * and writes them back only when OK passes validation. Port 1883 is implied when the address has
 * no ":port" part, and a stored "-" stands for an empty user name or password, in both directions.
 * The Default button only refills the controls; nothing reaches MqttDoc until OK.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxV2_02.Resource;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Resource.ControlSelf;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// MQTT服务器配置
    /// </summary>
    public partial class MqttService : Window
    {

        /// <summary>
        /// Fills the controls from MqttDoc; e.g. HostName "broker" with PortNumber "8883" shows as
        /// "broker:8883", while port "1883" shows only "broker".
        /// </summary>
        public void InitWinShow()
        {
            if (MqttDoc.Init.PortNumber == "1883")
                tbxSevDNS.Text = MqttDoc.Init.HostName;
            else
                tbxSevDNS.Text = MqttDoc.Init.HostName + ":" + MqttDoc.Init.PortNumber;  //拼接IP和端口号

            // Compared without regard to case; any other value leaves the box at its XAML default,
            // unchecked.
            if (MqttDoc.Init.MqttEnable.ToUpper() == "TRUE")
            {
                chbxMqttAble.IsChecked = true;
            }
            // The combo index equals the QoS level. Values outside 0 to 2 select level 2, and
            // Convert.ToInt32 throws on non-numeric text.
            switch (Convert.ToInt32(MqttDoc.Init.QOS))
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

            // "-" is the stored form of an empty user name and is turned back into an empty box
            // here; the password follows the same rule.
            if (MqttDoc.Init.MqttUser == "-")
                tbxusername.Text = "";
            else
                tbxusername.Text = MqttDoc.Init.MqttUser;               //赋值

            if (MqttDoc.Init.MqttPassword == "-")
                pbxPassword.Password = "";
            else
                pbxPassword.Password = MqttDoc.Init.MqttPassword;               //赋值
        }
        /// <summary>
        /// Writes the controls back into MqttDoc. It relies on UserFormatCheck having run first,
        /// which ensures at most one colon, followed by a number, so index 1 below exists.
        /// </summary>
        public void RefreshSetParam()
        {
            if (chbxMqttAble.IsChecked == true)
                MqttDoc.Init.MqttEnable = "TRUE";
            else
                MqttDoc.Init.MqttEnable = "FALSE";

            // "broker:8883" splits into host "broker" and port "8883"; without a colon, the port
            // is reset to 1883 whatever it was before.
            if (tbxSevDNS.Text.Contains(":"))
            {
                string[] stringSeparators = tbxSevDNS.Text.Split(':');
                MqttDoc.Init.HostName = stringSeparators[0];    //IP
                MqttDoc.Init.PortNumber = stringSeparators[1];  //端口
            }
            else
            {
                MqttDoc.Init.HostName = tbxSevDNS.Text;
                MqttDoc.Init.PortNumber = "1883";
            }
            // Index 0, 1 or 2 is stored as QoS "0", "1" or "2".
            MqttDoc.Init.QOS = cmbxQos.SelectedIndex.ToString();
            MqttDoc.Init.MqttUser = tbxusername.Text;
            MqttDoc.Init.MqttPassword = pbxPassword.Password;
            // A blank or whitespace-only user name or password is stored as "-", matching how
            // InitWinShow reads it.
            if (tbxusername.Text.Trim() == "")
                MqttDoc.Init.MqttUser = "-";
            if (pbxPassword.Password.Trim() == "")
                MqttDoc.Init.MqttPassword = "-";
            // Always written as 60 on save; this window has no control for it.
            MqttDoc.Init.KeepAlive = "60";        //心跳时长默认值
        }
        /// <summary>
        /// 多语言提示
        /// </summary>
        private void LanguangeHint()
        {
            // The Chinese texts come from the XAML, so only English needs to be set.
            if (MLanguage.IsChinese)
            {

            }
            else//不是中国简体，使用英文
            {
                lbTitle.Content = "MQTT server Settings";
                lbSevDNS_Copy.Content = "Start MQTT";
                lbSevDNS.Content = "Server domain：";
                lbQos.Content = "QoS：";
                cmbiQos1.Content = "At most once delivery";
                cmbiQos2.Content = "At least once delivery";
                cmbiQos3.Content = "Exactly once delivery";
                lbusername.Content = "UserName:";
                lbPassword.Content = "Password:";
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
                btnInit.Content = "Default";
            }
        }

        public MqttService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
            LanguangeHint();
        }

        /// <summary>
        /// 标题栏图标按下：最小化、最大化和关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The title-bar rectangles share this handler and are told apart by their x:Name.
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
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
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 用户名密码格式检查
        /// </summary>
        private void UserFormatCheck()
        {
            // Each failed check throws with a localized message that BtnOK_Click shows; the first
            // check that fails decides the message.
            if (!StringFormat.IsEnglishName01(tbxusername.Text))//只允许数字和英文
            {
                throw new Exception(MLanguage.Switch("用户名只允许为数字和英文字母", "User names are allowed to be Numbers and English letters only"));
            }
            if (!StringFormat.IsEnglishName02(pbxPassword.Password))
            {
                throw new Exception(MLanguage.Switch("密码只允许为数字和英文字母和.", "Password are allowed to be Numbers and English letters only"));
            }
            if (tbxSevDNS.Text.Trim().Length < 1)
            {
                throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty"));
            }
            // A colon must split the address into exactly two parts, and the part after it must
            // parse as Int32, so "broker:abc" and "a:b:c" are rejected.
            if (tbxSevDNS.Text.Contains(":"))
            {
                string[] stringSeparators = tbxSevDNS.Text.Split(':');
                if (stringSeparators.Length == 2)
                {
                    try
                    {
                        int port = Convert.ToInt32(stringSeparators[1]);
                        if (port < 0 || port > 65535)
                            throw new Exception();
                    }
                    catch
                    {
                        throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
                    }
                }
                else
                    throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
            }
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
                // Validation runs before anything is written, so a rejected entry leaves MqttDoc
                // unchanged and the window open.
                UserFormatCheck();
                //执行到这里开始设置
                RefreshSetParam();
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 恢复默认设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            // Only fills the controls, with MQTT off and QoS level 2; MqttDoc is unchanged until
            // OK.
            chbxMqttAble.IsChecked = false;
            tbxSevDNS.Text = "mqtt.example";
            cmbxQos.SelectedIndex = 2;
            tbxusername.Text = "MqttUserPlaceholder";
            pbxPassword.Password = "MqttPasswordPlaceholder";
        }
    }
}
