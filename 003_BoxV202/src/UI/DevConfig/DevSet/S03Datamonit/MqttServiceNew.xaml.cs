/*
 * Edits the device's MQTT settings held in MqttDoc.Init in one of two exclusive modes: a general
 * broker or the Alibaba Cloud IoT platform. On load, InitWinShow reads ServiceType ("1" means the
 * cloud platform) to pick the page, and fills the controls on both pages from the stored values.
 * SelectPage switches which grid is visible and which tab button is highlighted. BtnOK_Click saves
 * whichever page is showing: the general path validates input and splits host from port, while the
 * cloud path parses the certificate JSON and derives the login through AliMqttSign.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// MqttServiceNew.xaml 的交互逻辑
    /// </summary>
    public partial class MqttServiceNew : Window
    {
        /// <summary>
        /// Starts at 0, which the save logic would treat as the cloud page, but InitWinShow always
        /// sets 1 or 2 when the window loads.
        /// </summary>
        private int _selectPage = 0;

        /// <summary>
        /// Value 1 shows the general broker grid; any other value shows the cloud grid. BtnOK_Click
        /// reads this value back to decide which mode to save.
        /// </summary>
        public int SelectPage
        {
            get
            {
                return _selectPage;
            }

            set
            {
                _selectPage = value;
                if (value == 1)
                {
                    gridGeneral.Visibility = Visibility.Visible;
                    gridAliYun.Visibility = Visibility.Hidden;

                    this.btnGeneral.Background = ((System.Windows.Media.SolidColorBrush)(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"))));
                    this.btnAli.Background = ((System.Windows.Media.SolidColorBrush)(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"))));
                }
                else
                {
                    gridGeneral.Visibility = Visibility.Hidden;
                    gridAliYun.Visibility = Visibility.Visible;

                    this.btnGeneral.Background = ((System.Windows.Media.SolidColorBrush)(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"))));
                    this.btnAli.Background = ((System.Windows.Media.SolidColorBrush)(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"))));
                }

            }
        }

        /// <summary>
        /// Both pages are filled on every call, so the user can switch tabs and still see sensible
        /// values. Only the page matching ServiceType gets the stored host and login; the other
        /// page is reset.
        /// </summary>
        public void InitWinShow()
        {
            if (MqttDoc.Init.ServiceType != "1")
            {
                SelectPage = 1;
                // The default port 1883 is hidden. For example, host "h" with port "8883" shows as
                // "h:8883". BtnOK_Click does the reverse, adding 1883 when no colon is typed.
                if ("1883" == MqttDoc.Init.PortNumber) this.tbxSevAddre.Text = MqttDoc.Init.HostName;//显示服务器名
                else this.tbxSevAddre.Text = MqttDoc.Init.HostName + ":" + MqttDoc.Init.PortNumber;

                // Stored QoS 0, 1 and 2 map straight to combo indexes; any other number falls back
                // to index 2.
                switch (Convert.ToInt32(MqttDoc.Init.QOS))//显示推送QOS
                {
                    case 0:
                        this.cmbxQos.SelectedIndex = 0;
                        break;
                    case 1:
                        this.cmbxQos.SelectedIndex = 1;
                        break;
                    case 2:
                        this.cmbxQos.SelectedIndex = 2;
                        break;
                    default:
                        this.cmbxQos.SelectedIndex = 2;
                        break;
                }
                // "-" is what BtnOK_Click stores for an empty user name or password, so it is
                // shown as an empty field here.
                if (MqttDoc.Init.MqttUser == "-") this.tbxusername.Text = "";
                else this.tbxusername.Text = MqttDoc.Init.MqttUser;//显示用户名

                if (MqttDoc.Init.MqttPassword == "-") this.pbxPassword.Password = "";
                else this.pbxPassword.Password = MqttDoc.Init.MqttPassword;//显示密码

                // Only "TRUE", in any letter case, ticks the box; otherwise it keeps its XAML
                // state, which is unticked.
                if (MqttDoc.Init.MqttEnable.ToUpper() == "TRUE") this.chbxMqttAble.IsChecked = true;

                this.chbxHost.IsChecked = false;
                tbxALiHost.Text = "";
                tbxALiHost.IsEnabled = false;

            }
            else//阿里云模式
            {
                SelectPage = 2;
                this.tbxSevAddre.Text = "";
                this.cmbxQos.SelectedIndex = 2;
                this.tbxusername.Text = "";
                this.pbxPassword.Password = "";

                // Sets the region text from the stored RegionId through AliMqttSign.RegionBack,
                // the counterpart of the RegionConver call used when saving.
                this.cmbxRegion.Text = AliMqttSign.RegionBack(MqttDoc.Init.RegionId);
                // Only an explicit "FALSE" unticks GPS, so a missing or unknown value shows as
                // enabled. BtnOK_Click stores "TRUE" or "FALSE".
                if (MqttDoc.Init.ALiGPS != null && MqttDoc.Init.ALiGPS.ToUpper() == "FALSE") this.chbxGPS.IsChecked = false;
                else this.chbxGPS.IsChecked = true;

                // Rebuilds the host that saving generates when no custom host is set. For example,
                // ProductKey "pk" and RegionId "r" give "pk.iot-as-mqtt.r.aliyuncs.com". If the
                // stored HostName differs from this, it must have come from the custom host box,
                // so that box is restored.
                string myHost = MqttDoc.Init.ProductKey + ".iot-as-mqtt." + MqttDoc.Init.RegionId + ".aliyuncs.com";
                if (myHost == MqttDoc.Init.HostName)
                {
                    this.chbxHost.IsChecked = false;
                    tbxALiHost.Text = "";
                    tbxALiHost.IsEnabled = false;
                }
                else
                {
                    this.chbxHost.IsChecked = true;
                    tbxALiHost.Text = MqttDoc.Init.HostName;
                    tbxALiHost.IsEnabled = true;
                }
            }

            // The certificate text is rebuilt in the same three-key JSON shape that BtnOK_Click
            // parses. This happens in either mode, and only when all three values are non-empty.
            if (MqttDoc.Init.ProductKey.Length > 0 && MqttDoc.Init.ALiDeviceName.Length > 0 && MqttDoc.Init.DeviceSecret.Length > 0)
            {
                string txt = "";
                txt += "{\r\n";
                txt += "  \"ProductKey\": \"" + MqttDoc.Init.ProductKey + "\",\r\n";
                txt += "  \"DeviceName\": \"" + MqttDoc.Init.ALiDeviceName + "\",\r\n";
                txt += "  \"DeviceSecret\": \"" + MqttDoc.Init.DeviceSecret + "\"\r\n";
                txt += "}";
                this.tbxDevInfo.Text = txt;

            }
            // The cloud QoS combo has only two items, so a stored 2, or any other value, shows as
            // index 1.
            switch (Convert.ToInt32(MqttDoc.Init.QOS))//显示推送QOS
            {
                case 0:
                    this.cmbxQosAli.SelectedIndex = 0;
                    break;
                case 1:
                    this.cmbxQosAli.SelectedIndex = 1;
                    break;
                default:
                    this.cmbxQosAli.SelectedIndex = 1;
                    break;
            }


        }

        /// <summary>
        /// The XAML labels are Chinese, so the Chinese case only sets the tip text. Every other
        /// language overwrites each label. This runs in the constructor, after InitializeComponent,
        /// because the controls must exist first.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)//是否中文 
            {
                this.tbxTip.Text = "ABox支持两种配置模式，一种是普通MQTT服务器，一种是阿里云物联网服务器。两种模式不能同时运行，请根据需要选择其中一种模式进行配置";
            }
            else
            {
                this.lbSevAddre.Content = "Server Address：";
                this.lbQos.Content = "QoS：";
                this.cmbiQos0.Content = "At most once delivery";
                this.cmbiQos1.Content = "At least once delivery";
                this.cmbiQos2.Content = "Exactly once delivery";
                this.chbxHost.Content = "Custom Host：";
                this.lbusername.Content = "UserName:";
                this.lbPassword.Content = "Password:";
                this.btnCancel.Content = "Cancel";
                this.btnOK.Content = "OK";
                this.btnInit.Content = "Default";

                this.lbTip.Content = "Tip:";
                this.tbxTip.Text = "ABox supports two configuration modes, one is ordinary MQTT server, and the other is Alibaba Cloud IoT server. The two modes cannot be run at the same time, please select one of the modes according to your needs for configuration";

                this.btnGeneral.Content = "General MQTT";
                this.btnAli.Content = "Alibaba IOT";

                this.lbDevinfo.Content = "Device Certificate：";
                this.lbQosAli.Content = "QoS：";
                this.cmbiQos0Ali.Content = "At most once delivery";
                this.cmbiQos1Ali.Content = "At least once delivery";
                this.lbRegion.Content = "Region Info：";

                this.chbxGPS.Content = "Enable GPS reporting function";
                this.lbMqttAble.Content = "Start MQTT：";
            }
        }

        /// <summary>
        /// Throws with a localized message on the first rule that fails, and BtnOK_Click shows it.
        /// The user name is checked first, then the password, then the address.
        /// </summary>
        private void UserFormatCheck()
        {
            if (!StringFormat.IsEnglishName01(this.tbxusername.Text))
            {
                throw new Exception(MLanguage.Switch("用户名只允许为数字和英文字母", "User names are allowed to be Numbers and English letters only"));
            }
            if (!StringFormat.IsEnglishName02(this.pbxPassword.Password))
            {
                throw new Exception(MLanguage.Switch("密码只允许为数字和英文字母和.", "Password are allowed to be Numbers and English letters only"));
            }

            if (this.tbxSevAddre.Text.Trim().Length < 1)
            {
                throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty"));
            }
            // Turns a full-width colon into an ASCII one before splitting, and writes the result
            // back to the box so that the save step sees the same text.
            this.tbxSevAddre.Text = this.tbxSevAddre.Text.Replace('：', ':');
            if (this.tbxSevAddre.Text.Contains(":"))
            {
                // Exactly one colon with an integer after it is accepted. "h:x:y" splits into
                // three parts and is rejected. "h:abc", "h:", or a number too large for an int
                // makes Convert.ToInt32 throw, which is caught and reported as the same address
                // error.
                string[] myHost = this.tbxSevAddre.Text.Split(':');
                if (myHost.Length == 2)
                {
                    try
                    {
                        int tmpInt = Convert.ToInt32(myHost[1]);
                        if (tmpInt < 0 || tmpInt > 65535)
                            throw new Exception();
                    }
                    catch
                    {
                        throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
                    }
                }
                else
                {
                    throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
                }
            }
        }

        public MqttServiceNew()
        {
            InitializeComponent();
            // WinSelf holds the most recently constructed instance.
            WinSelf = this;
            LanguangeHint();
        }

        public static MqttServiceNew WinSelf;

        #region 事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading the fields at Loaded time, not in the constructor, means they reflect
            // MqttDoc.Init as it is when the window is shown.
            InitWinShow();
        }

        private void recCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException if the left button is no longer
                // pressed; that exception is ignored here.
                this.DragMove();
            }
            catch
            {
            }
        }

        private void btnGeneral_Click(object sender, RoutedEventArgs e)
        {
            this.SelectPage = 1;
        }

        private void btnAli_Click(object sender, RoutedEventArgs e)
        {
            this.SelectPage = 2;
        }

        /// <summary>
        /// OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The visible page decides the mode that is saved, not the mode that was stored
                // before.
                if (this.SelectPage == 1)
                {
                    UserFormatCheck();//检查mqtt连接格式
                    // ServiceType "0" marks general mode; InitWinShow treats anything other than
                    // "1" as general mode.
                    MqttDoc.Init.ServiceType = "0";
                    if (this.chbxMqttAble.IsChecked == true) MqttDoc.Init.MqttEnable = "TRUE";
                    else MqttDoc.Init.MqttEnable = "FALSE";

                    if (this.tbxSevAddre.Text.Contains(":"))
                    {
                        // UserFormatCheck has already ensured exactly two parts with an integer
                        // port, so both indexes exist.
                        string[] tmpHost = this.tbxSevAddre.Text.Split(':');
                        MqttDoc.Init.HostName = tmpHost[0];
                        MqttDoc.Init.PortNumber = tmpHost[1];
                    }
                    else
                    {
                        MqttDoc.Init.HostName = this.tbxSevAddre.Text;
                        MqttDoc.Init.PortNumber = "1883";
                    }
                    MqttDoc.Init.ClientID = GlbObj.Init.DeviceID;
                    MqttDoc.Init.QOS = this.cmbxQos.SelectedIndex.ToString();
                    MqttDoc.Init.MqttUser = this.tbxusername.Text;
                    MqttDoc.Init.MqttPassword = this.pbxPassword.Password;

                    // Empty or whitespace-only values are stored as "-", which InitWinShow turns
                    // back into empty fields.
                    if (string.IsNullOrEmpty(this.tbxusername.Text.Trim())) MqttDoc.Init.MqttUser = "-";
                    if (string.IsNullOrEmpty(this.pbxPassword.Password.Trim())) MqttDoc.Init.MqttPassword = "-";

                    MsgHint.Show(MLanguage.Switch("MQTT服务器信息配置成功，启动数据监控生效", "MQTT server information is configured successfully, and data monitoring is started and takes effect"), 1500);
                    // Tells the data monitor window which mode was saved.
                    S03DataMonit.Winself.IsAliDevice = false;
                    this.Close();

                }
                else
                {
                    string ProductKey, DeviceName, DeviceSecret;
                    try
                    {
                        string json = this.tbxDevInfo.Text;

                        // Every malformed input ends in the catch below. Empty text deserializes
                        // to null and then fails on indexing. A JSON array fails the JObject cast.
                        // A missing key gives null, and calling ToString on it throws.
                        JObject obj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(json);

                        ProductKey = obj["ProductKey"].ToString();
                        DeviceName = obj["DeviceName"].ToString();
                        DeviceSecret = obj["DeviceSecret"].ToString();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("设备信息格式错误，请重新修改");
                        // Returns without saving and leaves the window open.
                        return;
                    }
                    // Asked only when switching from general mode with topics already configured.
                    // Answering no aborts the whole save; answering yes clears the list before the
                    // new settings are written.
                    if (BoxV2_02.Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Count > 0 && BoxV2_02.Business.ConfigDoc.DevConfig.MqttDoc.Init.ServiceType != "1")
                    {
                        if (MsgHint.Show(MLanguage.Switch("切换到阿里物联网平台会删除原有的配置指令，请确认是否继续？", "Switching to the Alibaba Internet of Things platform will delete the original configuration instructions. Are you sure you want to continue?"), "警告", MessageBoxButton.YesNo) == true)
                            BoxV2_02.Business.ConfigDoc.DevConfig.MqttDoc.Init.TopicList.Clear();
                        else
                            return;
                    }
                    MqttDoc.Init.ServiceType = "1";
                    AliMqttSign mySign = new AliMqttSign();
                    // The client id, user name and password read back below are taken from mySign
                    // after this calculation, which uses the device id and the three certificate
                    // values.
                    mySign.calculate(GlbObj.Init.DeviceID, ProductKey, DeviceName, DeviceSecret);
                    string Region = AliMqttSign.RegionConver(this.cmbxRegion.Text);
                    // The custom host is used as typed. Without it, the host is built from
                    // ProductKey and region in the same form InitWinShow compares against.
                    if (this.chbxHost.IsChecked.Value) MqttDoc.Init.HostName = this.tbxALiHost.Text;
                    else MqttDoc.Init.HostName = ProductKey + ".iot-as-mqtt." + Region + ".aliyuncs.com";
                    MqttDoc.Init.ClientID = mySign.getClientid();
                    MqttDoc.Init.MqttUser = mySign.getUsername();
                    MqttDoc.Init.MqttPassword = mySign.getPassword();

                    MqttDoc.Init.QOS = this.cmbxQosAli.SelectedIndex.ToString();
                    MqttDoc.Init.MqttEnable = "FALSE";//“阿里云”和“普通模式”互斥关系，阿里云模式开启后，普通模式不动作
                    MqttDoc.Init.RegionId = AliMqttSign.RegionConver(this.cmbxRegion.Text);
                    MqttDoc.Init.ProductKey = ProductKey;
                    MqttDoc.Init.ALiDeviceName = DeviceName;
                    MqttDoc.Init.DeviceSecret = DeviceSecret;
                    // Produces "TRUE" or "FALSE" for the ticked or unticked box, matching the
                    // check in InitWinShow.
                    MqttDoc.Init.ALiGPS = this.chbxGPS.IsChecked.ToString().ToUpper();

                    MsgHint.Show(MLanguage.Switch("MQTT服务器信息配置成功，启动数据监控生效", "MQTT server information is configured successfully, and data monitoring is started and takes effect"), 1500);
                    S03DataMonit.Winself.IsAliDevice = true;
                    this.Close();
                }
            }
            catch (Exception err)
            {
                // Catches the format errors from UserFormatCheck and any other failure during
                // save; the window stays open so the user can correct the input.
                MsgHint.Show(err.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fills demonstration defaults and switches to the general page. Nothing is saved until OK
        /// is pressed. Region index 5 and cloud QoS index 1 match the XAML defaults.
        /// </summary>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            this.SelectPage = 1;
            this.chbxMqttAble.IsChecked = false;
            this.tbxSevAddre.Text = "mqtt.broker.example";
            this.cmbxQos.SelectedIndex = 2;
            this.tbxusername.Text = "demoadmin";
            this.pbxPassword.Password = "<MQTT_PASSWORD>";
            this.cmbxQosAli.SelectedIndex = 1;
            this.cmbxRegion.SelectedIndex = 5;
            this.tbxDevInfo.Text = "";
        }




        #endregion

        /// <summary>
        /// Unticking clears the box, so saving falls back to the generated host and InitWinShow
        /// will not see a stale custom value.
        /// </summary>
        private void chbxHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.chbxHost.IsChecked.Value) this.tbxALiHost.IsEnabled = true;
                else
                {
                    this.tbxALiHost.Text = "";
                    this.tbxALiHost.IsEnabled = false;
                }
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }


    }
}
