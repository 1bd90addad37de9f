/*
 * Edits the box's cloud link settings in a borderless dialog with two pages: a general MQTT broker
 * and an Alibaba Cloud IoT device. When the window loads, InitWinShow fills both pages from
 * AboxInfo21.Init.UserMqtt and mqttUserObj and picks the page from ServiceType. Read first reloads
 * AboxInfo21.Init from the device through DevComm21 and then refreshes the form. Write checks the
 * page on screen, fills mqttUserObj, assigns it to AboxInfo21.Init.UserMqtt, tells the monitor
 * page whether an Alibaba device is active and sets IsOK. Because SelectPage decides which branch
 * Write takes, it must always match the page the user sees.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// S01MqttServer.xaml 的交互逻辑
    /// </summary>
    public partial class MqttServer : Window
    {
        /// <summary>
        /// Set to true only after a write completes on either page. It stays false when the dialog
        /// is closed, a check fails or the user declines the topic-clearing prompt.
        /// </summary>
        public bool IsOK = false;
        int _selectPage = 0;
        /// <summary>
        /// A value of 1 shows the general page; every other value shows the Alibaba page and makes
        /// Write take the Alibaba branch. The setter also recolors the tab buttons, so the active
        /// one gets the highlight color the XAML gives the general tab at start.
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
        //打开窗口后的初始化界面操作
        public void InitWinShow()
        {
            //复制配置对象
            JsonHand.CopyObj<MqttUser>(AboxInfo21.Init.UserMqtt, ref mqttUserObj);
            // The general page reads AboxInfo21.Init.UserMqtt directly, while the Alibaba page
            // reads mqttUserObj, which JsonHand.CopyObj filled just above. Port 1883 is hidden:
            // host "h" with port "1883" shows as "h", and with port "8883" it shows as "h:8883".
            // Write reverses this by adding 1883 back when no colon is typed.
            if (AboxInfo21.Init.UserMqtt.PeltaroMqtt.Port == "1883")
                tbxSevAddre.Text = AboxInfo21.Init.UserMqtt.PeltaroMqtt.HostName;
            else
                tbxSevAddre.Text = AboxInfo21.Init.UserMqtt.PeltaroMqtt.HostName + ":" + AboxInfo21.Init.UserMqtt.PeltaroMqtt.Port;
            // QoS is stored as a string. Values 0, 1 and 2 select the matching item, and any other
            // number selects item 2.
            switch (Convert.ToInt32(AboxInfo21.Init.UserMqtt.PeltaroMqtt.QoS))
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
            tbxusername.Text = AboxInfo21.Init.UserMqtt.PeltaroMqtt.UserName;
            pbxPassword.Password = AboxInfo21.Init.UserMqtt.PeltaroMqtt.PassWord;
            chbxMqttAble.IsChecked = AboxInfo21.Init.UserMqtt.MqttEnable;
            chbxXNetAble.IsChecked = AboxInfo21.Init.UserMqtt.XNetEnable;


            // RegionBack turns the stored region id into the combo text, and Write turns the text
            // back with RegionConver, so a read-write round trip relies on the two matching.
            cmbxRegion.Text = AliMqttSign.RegionBack(mqttUserObj.ALiMqtt.RegionId);
            chbxGPS.IsChecked = mqttUserObj.ALiMqtt.ALiGPS;
            // This is the host Write derives when no custom host is set; for example, ProductKey P
            // and region R give P.iot-as-mqtt.R.aliyuncs.com. If the stored host matches it or is
            // empty, the custom-host box is left unchecked and the host text box is cleared and
            // disabled.
            string tempstr = mqttUserObj.ALiMqtt.ProductKey + ".iot-as-mqtt." + mqttUserObj.ALiMqtt.RegionId + ".aliyuncs.com";
            if (tempstr == mqttUserObj.ALiMqtt.HostName || string.IsNullOrEmpty(mqttUserObj.ALiMqtt.HostName))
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


            // The certificate JSON is rebuilt only when all three fields are non-empty, using the
            // same key names Write parses. Otherwise the text box keeps its current text.
            if (mqttUserObj.ALiMqtt.ProductKey.Length > 0 && mqttUserObj.ALiMqtt.ALiDeviceName.Length > 0 && mqttUserObj.ALiMqtt.DeviceSecret.Length > 0)
            {
                tbxDevInfo.Text = "{\r\n  \"ProductKey\": \"" + mqttUserObj.ALiMqtt.ProductKey + "\",\r\n  \"DeviceName\": \"" + mqttUserObj.ALiMqtt.ALiDeviceName + "\",\r\n  \"DeviceSecret\": \"" + mqttUserObj.ALiMqtt.DeviceSecret + "\"\r\n}";
            }
            // The Alibaba QoS combo has only two items: "0" selects the first, and any other value
            // selects the second.
            switch (mqttUserObj.ALiMqtt.QoS)
            {
                case "0":
                    cmbxQosAli.SelectedIndex = 0;
                    break;
                case "1":
                    cmbxQosAli.SelectedIndex = 1;
                    break;
                default:
                    cmbxQosAli.SelectedIndex = 1;
                    break;
            }
            // ServiceType "1" and "10" are the two values Write stores for the Alibaba mode, so
            // they open the Alibaba page; every other value opens the general page.
            if (AboxInfo21.Init.UserMqtt.ServiceType != "1" && AboxInfo21.Init.UserMqtt.ServiceType != "10")
            {
                SelectPage = 1;
            }
            else
            {
                SelectPage = 2;
            }
        }
        //界面提示的切换
        private void LanguangeHint()
        {
            // The XAML defaults are already Chinese, so in Chinese only the tooltips and the tip
            // are set, while the English branch rewrites every label and item.
            lbMqttAble.ToolTip = MLanguage.Switch("更改配置后，启动数据监控立即生效！", "");
            chbxMqttAble.ToolTip = MLanguage.Switch("更改配置后，启动数据监控立即生效！", "");
            lbXNetAble.ToolTip = MLanguage.Switch("更改配置后，需要重启ABox生效！", "");
            chbxXNetAble.ToolTip = MLanguage.Switch("更改配置后，需要重启ABox生效！", "");
            if (MLanguage.IsChinese)
            {
                tbxTip.Text = "Box支持两种配置模式，一种是普通MQTT服务器，一种是阿里云物联网服务器。两种模式不能同时运行，请根据需要选择其中一种模式进行配置。";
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
                btnGeneral.Content = "General MQTT";
                btnAli.Content = "Alibaba IOT";


                lbDevinfo.Content = "Device Certificate：";
                lbQosAli.Content = "QoS：";
                cmbiQos0Ali.Content = "At most once delivery";
                cmbiQos1Ali.Content = "At least once delivery";
                lbRegion.Content = "Region Info：";
                chbxGPS.Content = "Enable GPS reporting function";
                lbMqttAble.Content = "Start MQTT:";
                lbXNetAble.Content = "Start XNet:";
            }
        }
        //用户名和密码和服务器地址格式检查
        private void UserFormatCheck()
        {
            // Checks run in this order: username, password, then a non-empty address. The first
            // failure throws with a localized message, which btnWrite_Click shows under its
            // failure prefix, and nothing is stored.
            if (!StringFormat.IsEnglishName01(tbxusername.Text))
            {
                throw new Exception(MLanguage.Switch("用户名只允许为数字和英文字母", "User names are allowed to be Numbers and English letters only"));
            }
            if (!StringFormat.IsEnglishName02(pbxPassword.Password))
            {
                throw new Exception(MLanguage.Switch("密码只允许为数字和英文字母和.", "Password are allowed to be Numbers and English letters only"));
            }
            if (tbxSevAddre.Text.Trim().Length < 1)
            {
                throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty"));
            }
            // A full-width colon is replaced by ':' and written back into the box, so the split in
            // btnWrite_Click sees the same text. For example, "h：8883" becomes "h:8883".
            tbxSevAddre.Text = tbxSevAddre.Text.Replace('：', ':');
            // With a colon, the text must split into exactly two parts and the second must parse
            // as an int. "h:8883" passes; "h:" and "h:x" fail the parse; "a:b:c" fails the count.
            // Without a colon, the whole text is taken as the host.
            if (tbxSevAddre.Text.Contains(":"))
            {
                string[] strArray = tbxSevAddre.Text.Split(':');
                if (strArray.Length == 2)
                {
                    try
                    {
                        int port = Convert.ToInt32(strArray[1]);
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
        //构造函数
        IS02DataMonit MonitPageObj;
        /// <summary>
        /// Filled by InitWinShow and by Write, then assigned as a whole to
        /// AboxInfo21.Init.UserMqtt. Fields that Write does not set keep the values loaded into
        /// them.
        /// </summary>
        public Business.ConfigDoc.Config21.MqttUser mqttUserObj;//客户端操作变量
        /// <summary>
        /// LanguangeHint must run after InitializeComponent because it sets the named controls; the
        /// field values are filled later, when Loaded fires.
        /// </summary>
        public MqttServer(IS02DataMonit monitpage)
        {
            InitializeComponent();
            // Receives IsAliDevice after a successful write.
            MonitPageObj = monitpage;
            LanguangeHint();//多语言切换
        }
        //打开窗口后的初始化界面操作
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
        }
        //关闭按钮
        private void recCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        //窗口拖动
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer down, so the exception is
            // swallowed.
            try { this.DragMove(); } catch { }
        }

        private void btnGeneral_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
        }

        private void btnAli_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 2;
        }

        private void chbxHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unchecking clears and disables the custom host, so Write falls back to the
                // derived host.
                if (chbxHost.IsChecked.Value)
                    tbxALiHost.IsEnabled = true;
                else
                {
                    tbxALiHost.Text = "";
                    tbxALiHost.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets only the form on both pages and switches to the general page; nothing reaches
        /// AboxInfo21.Init until Write. Region index 5 is the sixth entry of the region list, and
        /// the certificate text is cleared.
        /// </summary>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
            chbxMqttAble.IsChecked = true;
            chbxXNetAble.IsChecked = false;
            tbxSevAddre.Text = "mqtt.box.example";
            cmbxQos.SelectedIndex = 2;
            tbxusername.Text = "boxadmin";
            pbxPassword.Password = "<MQTT_PASSWORD>";


            cmbxQosAli.SelectedIndex = 1;
            cmbxRegion.SelectedIndex = 5;
            tbxDevInfo.Text = "";

        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ReadConfig fills AboxInfo21.Init from the device, and InitWinShow then copies it
                // again so the form shows what was read. A failure in ReadConfig skips the
                // refresh, and its message is shown.
                DevComm21.Init.ReadConfig(ConfigType.MqttUserService, AboxInfo21.Init);
                InitWinShow();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read Success！"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("读取失败:\r\n", "read failure:\r\n") + ex.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The branch follows SelectPage, that is, the page on screen.
                if (SelectPage == 1)
                {
                    UserFormatCheck();

                    // ServiceType "0" marks the general mode, which InitWinShow maps back to the
                    // general page.
                    mqttUserObj.ServiceType = "0";
                    bool MQTTable = chbxMqttAble.IsChecked.Value;
                    bool Xnetable = chbxXNetAble.IsChecked.Value;
                    // MqttMode values: MQTT and XNet both on gives "3", MQTT only gives "1", XNet
                    // only gives "2", and both off gives "0".
                    if (MQTTable)
                    {
                        if (Xnetable)
                            mqttUserObj.MqttMode = "3";
                        else
                            mqttUserObj.MqttMode = "1";
                    }
                    else
                    {
                        if (Xnetable)
                            mqttUserObj.MqttMode = "2";
                        else
                            mqttUserObj.MqttMode = "0";
                    }

                    // UserFormatCheck guarantees exactly two parts here. "h:8883" stores host "h"
                    // and port "8883"; plain "h" stores port "1883".
                    if (tbxSevAddre.Text.Contains(":"))
                    {
                        string[] strArray = tbxSevAddre.Text.Split(':');
                        mqttUserObj.PeltaroMqtt.HostName = strArray[0];
                        mqttUserObj.PeltaroMqtt.Port = strArray[1];
                    }
                    else
                    {
                        mqttUserObj.PeltaroMqtt.HostName = tbxSevAddre.Text;
                        mqttUserObj.PeltaroMqtt.Port = "1883";
                    }
                    // The client id is the box's device id. QoS is stored as the combo index, so
                    // the item order must stay 0, 1, 2.
                    mqttUserObj.PeltaroMqtt.ClientId = AboxInfo21.Init.DeviceID;
                    mqttUserObj.PeltaroMqtt.QoS = cmbxQos.SelectedIndex.ToString();
                    mqttUserObj.PeltaroMqtt.UserName = tbxusername.Text;
                    mqttUserObj.PeltaroMqtt.PassWord = pbxPassword.Password;

                    //把配置信息更新到本地对象上
                    AboxInfo21.Init.UserMqtt = mqttUserObj;
                    // Tells the monitor page that the general broker is active.
                    MonitPageObj.IsAliDevice = false;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                else
                {
                    //解析证书信息
                    string Aliproductkey, Alidevicename, Alidevicesecret;
                    try
                    {
                        // The certificate must be a JSON object with ProductKey, DeviceName and
                        // DeviceSecret keys. Invalid JSON, empty text or a missing key all throw
                        // here, which shows a fixed Chinese message and returns before anything
                        // changes.
                        string sign = tbxDevInfo.Text;
                        Newtonsoft.Json.Linq.JObject jsonobj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(sign);
                        Aliproductkey = jsonobj["ProductKey"].ToString();
                        Alidevicename = jsonobj["DeviceName"].ToString();
                        Alidevicesecret = jsonobj["DeviceSecret"].ToString();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("设备信息格式错误，请重新修改");
                        return;
                    }
                    // The user is asked to confirm only when leaving a non-Alibaba mode while
                    // monitor topics exist. Yes clears the topics; No aborts the write.
                    if(AboxInfo21.Init.UserMqtt.ServiceType != "1" && AboxInfo21.Init.UserMqtt.ServiceType != "10")
                    {
                        if (AboxInfo21.Init.TopicParam.GetTopicNum() > 0)
                        {
                            if (MsgHint.Show("切换到阿里物联网平台会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                            {
                                AboxInfo21.Init.TopicParam.ClearMonitTopic();
                            }
                            else
                                return;
                        }
                    }
                    // A VersionInfo below 15 stores ServiceType "1", otherwise "10"; InitWinShow
                    // treats both as the Alibaba mode.
                    if (AboxInfo21.Init.VersionInfo < ABoxVersion.MQTT2_3_0)
                    {
                        mqttUserObj.ServiceType = "1";
                    }
                    else
                    {
                        mqttUserObj.ServiceType = "10";
                    }
                    AliMqttSign o = new AliMqttSign();
                    // calculate derives the client id, username and password from the device id
                    // and the certificate, and the getters below read them.
                    o.calculate(AboxInfo21.Init.DeviceID, Aliproductkey, Alidevicename, Alidevicesecret);
                    string region = AliMqttSign.RegionConver(cmbxRegion.Text);

                    // A checked custom host is taken as typed; otherwise the host is derived from
                    // the product key and region, as in InitWinShow.
                    if (chbxHost.IsChecked.Value)
                        mqttUserObj.ALiMqtt.HostName = tbxALiHost.Text;
                    else
                        mqttUserObj.ALiMqtt.HostName = Aliproductkey + ".iot-as-mqtt." + region + ".aliyuncs.com";
                    mqttUserObj.ALiMqtt.ClientId = o.getClientid();
                    mqttUserObj.ALiMqtt.UserName = o.getUsername();
                    mqttUserObj.ALiMqtt.PassWord = o.getPassword();
                    // QoS is stored as the Alibaba combo index, 0 or 1.
                    mqttUserObj.ALiMqtt.QoS = cmbxQosAli.SelectedIndex.ToString();
                    mqttUserObj.ALiMqtt.RegionId = AliMqttSign.RegionConver(cmbxRegion.Text);
                    mqttUserObj.ALiMqtt.ProductKey = Aliproductkey;
                    mqttUserObj.ALiMqtt.ALiDeviceName = Alidevicename;
                    mqttUserObj.ALiMqtt.DeviceSecret = Alidevicesecret;
                    mqttUserObj.ALiMqtt.ALiGPS = chbxGPS.IsChecked.Value;

                    //把配置信息更新到本地对象上
                    AboxInfo21.Init.UserMqtt = mqttUserObj;
                    // Tells the monitor page that an Alibaba device is active.
                    MonitPageObj.IsAliDevice = true;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));

                }
            }
            catch (Exception ex)
            {
                // Errors from UserFormatCheck, calculate or the assignments end up here and are
                // shown with a failure prefix.
                MsgHint.Show(MLanguage.Switch("写入失败:\r\n", "Write failed:\r\n") + ex.Message);
            }
        }
    }
}
