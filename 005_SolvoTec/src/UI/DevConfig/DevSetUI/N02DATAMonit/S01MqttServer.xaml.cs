/*
 * Lets the user edit the device's MQTT connection settings for either a general broker or the
 * cloud IoT platform, then stores them in AboxInfo.Init.UserMqtt. On load, and after a read from
 * the device, InitWinShow fills a working MqttUser object and the controls from the current
 * settings, and it picks the visible page from the stored service type. The page that is visible
 * when Write is pressed decides what is saved. The general page checks the address and
 * credentials; the cloud page parses a certificate JSON and gets its login fields from
 * AliMqttSign. Edits stay in mqttUserObj until a write succeeds; only then are they assigned back
 * and the window closed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.IO.Ports;
using System.IO.Compression;
using System.ServiceProcess;

using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S01MqttServer.xaml 的交互逻辑
    /// </summary>
    public partial class MqttServer : Window
    {
        #region 构造

        /// <summary>
        /// Page selector: 1 shows the general broker fields and any other value shows the cloud
        /// platform fields. btnWrite_Click also branches on it, so the visible page decides which
        /// settings are saved.
        /// </summary>
        private int _selectPage;
        public int SelectPage
        {
            get { return _selectPage; }
            set {
                _selectPage = value;
                // Both grids sit in the same row, so exactly one is made visible, and the active
                // tab button gets the lighter highlight.
                if (value == 1)
                {
                    gridGeneral.Visibility = Visibility.Visible;
                    gridAliYun.Visibility = Visibility.Hidden;

                    btnGeneral.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    btnAli.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));

                }
                else
                {
                    gridGeneral.Visibility = Visibility.Hidden;
                    gridAliYun.Visibility = Visibility.Visible;

                    btnGeneral.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnAli.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                }

            }
        }

        IS02DataMonit MonitPageObj;

        /// <summary>
        /// Working settings object that the dialog edits; InitWinShow fills it, and it replaces
        /// AboxInfo.Init.UserMqtt only at the end of a successful write.
        /// </summary>
        public MqttUser mqttUserObj;

        public void InitWinShow()
        {
            // mqttUserObj is refilled on every call, so edits made since the last load or read are
            // dropped. The general fields below read AboxInfo.Init.UserMqtt directly, while the
            // cloud fields read mqttUserObj.
            JsonHand.CopyObj<MqttUser>(AboxInfo.Init.UserMqtt, ref mqttUserObj);
            

            // Port 1883 is hidden and any other port is appended, which matches btnWrite_Click
            // assuming 1883 when no colon is typed; e.g. host "h" with port "8883" shows as
            // "h:8883".
            if (AboxInfo.Init.UserMqtt.PeltaroMqtt.Port == "1883")
                tbxSevAddre.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.HostName;
            else
                tbxSevAddre.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.HostName + ":" + AboxInfo.Init.UserMqtt.PeltaroMqtt.Port;
            // The stored QoS is a string; values 0 to 2 select the matching entry and any other
            // number falls back to the third entry.
            switch (Convert.ToInt32(AboxInfo.Init.UserMqtt.PeltaroMqtt.QoS))
            {
                case 0: cmbxQos.SelectedIndex = 0; break;
                case 1: cmbxQos.SelectedIndex = 1; break;
                case 2: cmbxQos.SelectedIndex = 2; break;
                default: cmbxQos.SelectedIndex = 2; break;
            }
            tbxusername.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.UserName;
            pbxPassword.Password = AboxInfo.Init.UserMqtt.PeltaroMqtt.PassWord;
            chbxMqttAble.IsChecked = AboxInfo.Init.UserMqtt.MqttEnable;
            chbxXNetAble.IsChecked = AboxInfo.Init.UserMqtt.XNetEnable;
            //阿里云
            cmbxRegion.Text = AliMqttSign.RegionBack(mqttUserObj.ALiMqtt.RegionId);
            chbxGPS.IsChecked = mqttUserObj.ALiMqtt.ALiGPS;
            // Rebuilds the default platform host from product key and region, e.g. key "pk" and
            // region "r" give "pk.iot-as-mqtt.r.aliyuncs.com", the same form btnWrite_Click writes
            // when no custom host is chosen.
            string HostName = mqttUserObj.ALiMqtt.ProductKey + ".iot-as-mqtt." + mqttUserObj.ALiMqtt.RegionId + ".aliyuncs.com";
            // A stored host that equals this default, or is empty, means no custom host; any other
            // value is shown in the enabled custom host box.
            if (HostName == mqttUserObj.ALiMqtt.HostName || string.IsNullOrEmpty(mqttUserObj.ALiMqtt.HostName))
            {
                chbxHost.IsChecked = false;
                tbxALiHost.Text = "";
                tbxALiHost.IsEnabled = false;
            }
            else
            {
                chbxHost.IsChecked = true;
                tbxALiHost.Text = mqttUserObj.ALiMqtt.HostName;
                tbxALiHost.IsEnabled = true;
            }
            // The certificate box is rebuilt, as a JSON object with the three keys btnWrite_Click
            // later reads, only when all three parts are stored; otherwise the box keeps the text
            // it already had.
            if (mqttUserObj.ALiMqtt.ProductKey.Length > 0
                && mqttUserObj.ALiMqtt.ALiDeviceName.Length > 0
                && mqttUserObj.ALiMqtt.DeviceSecret.Length > 0)
            {
                tbxDevInfo.Text = "{\r\n  \"ProductKey\": \"" + mqttUserObj.ALiMqtt.ProductKey + "\",\r\n  \"DeviceName\": \"" + mqttUserObj.ALiMqtt.ALiDeviceName + "\",\r\n  \"DeviceSecret\": \"" + mqttUserObj.ALiMqtt.DeviceSecret + "\"\r\n}";
            }
            // Cloud QoS offers only two entries, so anything other than "0" selects the second.
            switch (mqttUserObj.ALiMqtt.QoS)
            {
                case "0": cmbxQosAli.SelectedIndex = 0; break;
                case "1": cmbxQosAli.SelectedIndex = 1; break;
                default: cmbxQosAli.SelectedIndex = 1; break;
            }
            // Service types "1" and "10" are the codes btnWrite_Click writes for the cloud
            // platform; every other value opens the general page.
            if (AboxInfo.Init.UserMqtt.ServiceType != "1" && AboxInfo.Init.UserMqtt.ServiceType != "10")
            {
                SelectPage = 1;
            }
            else
            {
                SelectPage = 2;
            }
        }
        
        /// <summary>
        /// Sets the tooltips and, outside Chinese mode, replaces the Chinese captions from the
        /// markup with English ones; in Chinese mode only the tip text is set.
        /// </summary>
        private void LanguangeHint()
        {
            lbMqttAble.ToolTip =
                chbxMqttAble.ToolTip = MLanguage.Switch("更改配置后，启动数据监控立即生效！", "");
            lbXNetAble.ToolTip =
                chbxXNetAble.ToolTip = MLanguage.Switch("更改配置后，需要重启ABox生效！", "");
            if (MLanguage.IsChinese)
            {
                this.tbxTip.Text = "Box支持两种配置模式，一种是普通MQTT服务器，一种是阿里云物联网服务器。两种模式不能同时运行，请根据需要选择其中一种模式进行配置。";
            }
            else
            {
                lbSevAddre.Content = "Server Address：";
                lbQos.Content = "QoS：";
                cmbiQos0.Content = "At most once delivery";
                cmbiQos1.Content = "At least once delivery";
                cmbiQos2.Content = "Exactly once delivery";
                chbxHost.Content = "Custom Host：";
                lbusername.Content = "UserName:";
                lbPassword.Content = "Password:";
                btnRead.Content = "Read";
                btnWrite.Content = "Write";
                btnInit.Content = "Default";
                lbTip.Content = "Tip:";
                tbxTip.Text = "Box supports two configuration modes, one is ordinary MQTT server, and the other is Alibaba Cloud IoT server. The two modes cannot be run at the same time, please select one of the modes according to your needs for configuration";
                this.btnGeneral.Content = "General MQTT";
                this.btnAli.Content = "Alibaba IOT";
                this.lbDevinfo.Content = "Device Certificate：";
                this.lbQosAli.Content = "QoS：";
                this.cmbiQos0Ali.Content = "At most once delivery";
                this.cmbiQos1Ali.Content = "At least once delivery";
                this.lbRegion.Content = "Region Info：";
                this.chbxGPS.Content = "Enable GPS reporting function";
                this.lbMqttAble.Content = "Start MQTT：";
                this.lbXNetAble.Content = "Start XNet：";
            }
        }
        /// <summary>
        /// Stays false unless a write completes on either page.
        /// </summary>
        public bool IsOK = false;
        /// <summary>
        /// Throws with a localized message at the first invalid field, so btnWrite_Click reports it
        /// and saves nothing.
        /// </summary>
        private void UserFormatCheck()
        {
            if (!StringFormat.IsEnglishName01(tbxusername.Text))
            { throw new Exception(MLanguage.Switch("用户名只允许为数字和英文字母", "User names are allowed to be Numbers and English letters only")); }
            if (!StringFormat.IsEnglishName02(pbxPassword.Password))
            { throw new Exception(MLanguage.Switch("密码只允许为数字和英文字母和.", "Password are allowed to be Numbers and English letters only")); }
            if (tbxSevAddre.Text.Trim().Length < 1)
            { throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty")); }
            // Full-width colons become ASCII ones and are written back into the box, so the later
            // split in btnWrite_Click sees the normalized text; this check must therefore run
            // before that split.
            tbxSevAddre.Text = tbxSevAddre.Text.Replace('：', ':');
            if (tbxSevAddre.Text.Contains(":"))
            {
                string[] STR = tbxSevAddre.Text.Split(':');
                // Exactly one colon with an integer after it passes, e.g. "h:1884"; "h:x", "h:" or
                // "a:b:c" reach the throw below. An address without a colon passes with no further
                // checks.
                if (STR.Length == 2)
                {
                    try
                    {
                        int PORT = Convert.ToInt32(STR[1]);
                        if (PORT >= 0 && PORT <= 65535)
                            return;
                    }
                    catch { }
                }
                throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
            }
        }

        
        #endregion

        #region 窗口事件

        /// <summary>
        /// LanguangeHint runs after InitializeComponent because it writes to the named controls;
        /// the settings themselves are loaded later, in Window_Loaded.
        /// </summary>
        public MqttServer(IS02DataMonit monitpage)
        {
            InitializeComponent();
            MonitPageObj = monitpage;
            LanguangeHint();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
        }

        private void recCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed, so that failure is
            // ignored.
            try { DragMove(); } catch { }
        }

        private void btnGeneral_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
        }

        private void btnAli_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 2;
        }

        /// <summary>
        /// Unchecking clears the custom host, so a later write falls back to the derived default
        /// host.
        /// </summary>
        private void chbxHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((bool)chbxHost.IsChecked)
                    tbxALiHost.IsEnabled = true;
                else
                {
                    tbxALiHost.Text = "";
                    tbxALiHost.IsEnabled = false;
                }
            }
            catch (Exception ex) { MsgHint.Show(ex.Message); }
        }

        #endregion

        /// <summary>
        /// Only resets the controls to defaults and switches to the general page; nothing is stored
        /// until Write. GPS and custom host settings are left unchanged.
        /// </summary>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
            chbxMqttAble.IsChecked = true;
            chbxXNetAble.IsChecked = false;

            tbxSevAddre.Text = "mqtt.cloud.example";
            cmbxQos.SelectedIndex = 2;
            tbxusername.Text = "mqttadmin";
            pbxPassword.Password = "PasswordPlaceholder";
            cmbxQosAli.SelectedIndex = 1;
            cmbxRegion.SelectedIndex = 5;
            tbxDevInfo.Text = "";
        }

        /// <summary>
        /// Reads the MQTT settings from the device into AboxInfo.Init, then reruns InitWinShow so
        /// the controls and mqttUserObj reflect them. If ReadConfig throws, InitWinShow is skipped
        /// and the controls keep their values.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevComm.Init.ReadConfig(ConfigType.MqttUserService, AboxInfo.Init);
                InitWinShow();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read Success！"));
            }
            catch (Exception ex) { MsgHint.Show(MLanguage.Switch("读取失败:\r\n", "Read failure！") + ex.Message); }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectPage == 1)
                {
                    UserFormatCheck();//用户信息合法性判断
                    // Service type "0" marks the general broker; InitWinShow opens the general
                    // page for it.
                    mqttUserObj.ServiceType = "0";
                    //ABOX  MQTT REESET
                    bool mqttAble = chbxMqttAble.IsChecked.Value;
                    bool xNetAble = chbxXNetAble.IsChecked.Value;
                    // The two check boxes are packed into a mode in which MQTT adds 1 and XNet
                    // adds 2: both give "3", MQTT only gives "1", XNet only gives "2" and neither
                    // gives "0".
                    if (mqttAble)
                    {
                        if (xNetAble) mqttUserObj.MqttMode = "3";
                        else mqttUserObj.MqttMode = "1";
                    }
                    else
                    {
                        if (xNetAble) mqttUserObj.MqttMode = "2";
                        else mqttUserObj.MqttMode = "0";
                    }

                    // After UserFormatCheck, a colon always separates exactly a host and a port,
                    // e.g. "h:1884" gives host "h" and port "1884"; without a colon, port 1883 is
                    // assumed.
                    if (tbxSevAddre.Text.Contains(":"))
                    {
                        string[] hostPort = tbxSevAddre.Text.Split(':');
                        mqttUserObj.PeltaroMqtt.HostName = hostPort[0];
                        mqttUserObj.PeltaroMqtt.Port = hostPort[1];
                    }
                    else
                    {
                        mqttUserObj.PeltaroMqtt.HostName = tbxSevAddre.Text;
                        mqttUserObj.PeltaroMqtt.Port = "1883";
                    }
                    mqttUserObj.PeltaroMqtt.ClientId = AboxInfo.Init.DeviceID;
                    mqttUserObj.PeltaroMqtt.QoS = cmbxQos.SelectedIndex.ToString();
                    mqttUserObj.PeltaroMqtt.UserName = tbxusername.Text;
                    mqttUserObj.PeltaroMqtt.PassWord = pbxPassword.Password;

                    // Only here does the edited object replace the shared settings.
                    AboxInfo.Init.UserMqtt = mqttUserObj;
                    MonitPageObj.IsAliDevice = false;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                else
                {
                    string ProductKey;
                    string ALiDeviceName;
                    string DeviceSecret;
                    try
                    {
                        // A cast failure for JSON that is not an object, or a missing key (the
                        // indexer gives null, so ToString throws), lands in the catch, which shows
                        // a hint and returns without saving.
                        string jsondevinfo = tbxDevInfo.Text;
                        JObject joDevInfo = (JObject)JsonConvert.DeserializeObject(jsondevinfo);
                        ProductKey = joDevInfo["ProductKey"].ToString();
                        ALiDeviceName = joDevInfo["DeviceName"].ToString();
                        DeviceSecret = joDevInfo["DeviceSecret"].ToString();
                    }
                    catch (Exception) 
                    { MsgHint.Show(MLanguage.Switch("设备信息格式错误，请重新修改。", "The format of the device information is incorrect. Please modify it again.")); return; }
                    // When coming from a non-cloud service type, stored monitoring topics are
                    // cleared after the user confirms; answering No returns without saving
                    // anything.
                    if(AboxInfo.Init.UserMqtt.ServiceType != "1" && AboxInfo.Init.UserMqtt.ServiceType != "10")
                    {
                        if (AboxInfo.Init.TopicParam.GetTopicNum() > 0)
                        {
                            if (MsgHint.Show("切换到阿里物联网平台会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                            {
                                AboxInfo.Init.TopicParam.ClearMonitTopic();
                            }
                            else return;
                        }
                    }
                    // The device version picks which cloud service type code is stored; both codes
                    // open the cloud page in InitWinShow.
                    if (AboxInfo.Init.VersionInfo >= ABoxVersion.MQTT2_3_0)
                    {
                        mqttUserObj.ServiceType = "10";
                    }
                    else
                        mqttUserObj.ServiceType = "1";
                    AliMqttSign sign = new AliMqttSign();
                    // Client id, user name and password are all taken from this sign after
                    // calculate, which uses the device ID and the three certificate parts.
                    sign.calculate(AboxInfo.Init.DeviceID, ProductKey, ALiDeviceName, DeviceSecret);
                    string region = AliMqttSign.RegionConver(cmbxRegion.Text);
                    // A checked custom host is stored as typed; otherwise the host is built from
                    // the product key and region code, in the form InitWinShow treats as the
                    // default.
                    if ((bool)chbxHost.IsChecked)
                        mqttUserObj.ALiMqtt.HostName = tbxALiHost.Text;
                    else
                        mqttUserObj.ALiMqtt.HostName = ProductKey + ".iot-as-mqtt." + region + ".aliyuncs.com";
                    mqttUserObj.ALiMqtt.ClientId = sign.getClientid();
                    mqttUserObj.ALiMqtt.UserName = sign.getUsername();
                    mqttUserObj.ALiMqtt.PassWord = sign.getPassword();
                    mqttUserObj.ALiMqtt.QoS = cmbxQosAli.SelectedIndex.ToString();
                    mqttUserObj.ALiMqtt.RegionId = AliMqttSign.RegionConver(cmbxRegion.Text);
                    mqttUserObj.ALiMqtt.ProductKey = ProductKey;
                    mqttUserObj.ALiMqtt.ALiDeviceName = ALiDeviceName;
                    mqttUserObj.ALiMqtt.DeviceSecret = DeviceSecret;
                    mqttUserObj.ALiMqtt.ALiGPS = (bool)chbxGPS.IsChecked;

                    // Same handover as in the general branch; IsAliDevice tells the monitoring
                    // page which platform is configured.
                    AboxInfo.Init.UserMqtt = mqttUserObj;
                    MonitPageObj.IsAliDevice = true;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                // Reached only after either branch saved with no exception and no early return;
                // any exception skips it and keeps the window open with the error shown.
                Close();//关闭当前窗体
            }
            catch (Exception ex) { MsgHint.Show(MLanguage.Switch("写入失败:\r\n", "Write failed") + ex.Message); }
        }
    }
}
