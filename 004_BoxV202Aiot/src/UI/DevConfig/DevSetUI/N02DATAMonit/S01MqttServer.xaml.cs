/*
 * Lets the user view and edit the box's MQTT upload settings on three pages (general broker, Ali,
 * TianYi), switched through SelectPage. Window_Loaded and btnRead_Click both call InitWinShow,
 * which fills mqttUserObj from AboxInfo.Init.UserMqtt, loads every page's controls and opens the
 * page that matches ServiceType. btnWrite_Click checks only the visible page, writes that page's
 * values into mqttUserObj, assigns it back to AboxInfo.Init.UserMqtt, sets the device-type flags
 * on the monitor page and closes the window. BtnInit_Click only refills the controls; nothing is
 * stored until a write.
 */
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.ConfigDoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// MqttServer.xaml 的交互逻辑
    /// </summary>
    public partial class MqttServer : Window
    {
        /// <summary>
        /// The monitor page passed to the constructor; btnWrite_Click sets its IsAliDevice and
        /// IsTianYiDevice flags so that at most one of them is true after a write.
        /// </summary>
        private IS02DataMonit MonitPageObj;

        /// <summary>
        /// Working settings object. InitWinShow refills it from AboxInfo.Init.UserMqtt, and each
        /// write branch edits only its own section before assigning the whole object back to
        /// AboxInfo.Init.UserMqtt.
        /// </summary>
        public MqttUser mqttUserObj;

        public MqttServer(IS02DataMonit monitpage)
        {
            // Must run before LanguangeHint, because that method sets properties on the named
            // controls created here.
            InitializeComponent();
            this.MonitPageObj = monitpage;
            //加载当前语言
            LanguangeHint();
        }

        #region 页面切换

        /// <summary>
        /// Backing value for SelectPage; btnWrite_Click reads it to decide which page's fields to
        /// validate and store.
        /// </summary>
        private int _selectPage;

        /// <summary>
        /// 左侧功能选择:1.一般MQTT服务器，2.阿里云IOT，3.电信云物联网
        /// </summary>
        public int SelectPage
        {
            get { return _selectPage; }
            set
            {
                // Any value other than 1 or 2 falls to the last branch, so 0 or 5 would also show
                // the TianYi page.
                _selectPage = value;
                if (value == 1)
                {
                    //隐藏非本界面的Grid
                    gridGeneral.Visibility = Visibility.Visible;
                    gridAliYun.Visibility = Visibility.Hidden;
                    gridTianYiYun.Visibility = Visibility.Hidden;

                    //按钮切换
                    btnGeneral.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    // Only the selected page's button gets the highlight colour #BCE2F7; the other
                    // two get the panel grey #EFEFEF.
                    btnAli.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF")); ;
                    btnTianYi.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                }
                else if (value == 2)
                {
                    gridGeneral.Visibility = Visibility.Hidden;
                    gridAliYun.Visibility = Visibility.Visible;
                    gridTianYiYun.Visibility = Visibility.Hidden;

                    //按钮切换
                    btnGeneral.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnAli.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    btnTianYi.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));

                }
                else
                {
                    gridGeneral.Visibility = Visibility.Hidden;
                    gridAliYun.Visibility = Visibility.Hidden;
                    gridTianYiYun.Visibility = Visibility.Visible;

                    //按钮切换
                    btnGeneral.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnAli.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnTianYi.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                }

            }
        }
        #endregion 页面切换

        #region 主界面初始化
        /// <summary>
        /// 所有配置界面初始化显示
        /// </summary>
        public void InitWinShow()
        {
            // Refreshes mqttUserObj from the current device settings so that edits from an
            // earlier, unwritten session are dropped. The general section below reads
            // AboxInfo.Init.UserMqtt directly, while the Ali and TianYi sections read mqttUserObj.
            JsonHand.CopyObj(AboxInfo.Init.UserMqtt, ref mqttUserObj);//拷贝到设备对象里面

            //0.一般界面显示
            #region 自定义界面

            if (AboxInfo.Init.UserMqtt.PeltaroMqtt.Port == "1883")
                tbxSevAddre.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.HostName;
            else
                tbxSevAddre.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.HostName + ":" + AboxInfo.Init.UserMqtt.PeltaroMqtt.Port;

            // The stored QoS maps straight to the combo index; anything outside 0 to 2 selects
            // index 2, the top QoS level.
            switch (Convert.ToInt32(AboxInfo.Init.UserMqtt.PeltaroMqtt.QoS))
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

            tbxusername.Text = AboxInfo.Init.UserMqtt.PeltaroMqtt.UserName;
            pbxPassword.Password = AboxInfo.Init.UserMqtt.PeltaroMqtt.PassWord;
            chbxMqttAble.IsChecked = AboxInfo.Init.UserMqtt.MqttEnable;
            chbxXNetAble.IsChecked = AboxInfo.Init.UserMqtt.XNetEnable;

            #endregion 自定义界面

            //1.阿里云
            #region 阿里云显示

            cmbxRegion.Text = AliMqttSign.RegionBack(mqttUserObj.ALiMqtt.RegionId);
            // The address box hides port 1883: HostName "h" with Port "1883" shows "h", while Port
            // "8883" shows "h:8883". btnWrite_Click reverses this by splitting on ':' and using
            // 1883 when no port is given.
            chbxGPS.IsChecked = mqttUserObj.ALiMqtt.ALiGPS;

            // The default host that a write builds when no custom host is chosen. With ProductKey
            // "pk" and RegionId "r" it is "pk.iot-as-mqtt.r.aliyuncs.com".
            string hostBase = mqttUserObj.ALiMqtt.ProductKey + ".iot-as-mqtt." + mqttUserObj.ALiMqtt.RegionId + ".aliyuncs.com";
            // An empty host or one equal to the built default counts as "no custom host", so the
            // custom-host box is unchecked and its text box is cleared and disabled.
            if (hostBase == mqttUserObj.ALiMqtt.HostName || string.IsNullOrEmpty(mqttUserObj.ALiMqtt.HostName))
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
            // The certificate box gets JSON with the same three keys that btnWrite_Click parses.
            // If any of the three values is empty, the box is left with whatever text it already
            // had.
            if (mqttUserObj.ALiMqtt.ProductKey.Length > 0 &&
                mqttUserObj.ALiMqtt.ALiDeviceName.Length > 0 &&
                mqttUserObj.ALiMqtt.DeviceSecret.Length > 0)
            {
                tbxDevInfo.Text = "{\r\n" +
                "  \"ProductKey\": \"" + mqttUserObj.ALiMqtt.ProductKey + "\",\r\n" +
                "  \"DeviceName\": \"" + mqttUserObj.ALiMqtt.ALiDeviceName + "\",\r\n" +
                "  \"DeviceSecret\": \"" + mqttUserObj.ALiMqtt.DeviceSecret + "\"\r\n" +
                "}";
            }

            // The Ali QoS combo has only two items, so any stored value other than "0" selects
            // index 1.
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

            #endregion 阿里云显示

            //2.电信云物联网
            #region 电信云物联网

            TextBoxServerAddr.Text = mqttUserObj.TianYiMqtt.HostName;
            TextBoxUesrName.Text = mqttUserObj.TianYiMqtt.UserName;
            TextBoxDevID.Text = mqttUserObj.TianYiMqtt.ClientId;
            TextBoxFeatureStr.Text = mqttUserObj.TianYiMqtt.PassWord;

            // The TianYi QoS combo has three items, and unknown values fall back to index 2.
            switch (mqttUserObj.TianYiMqtt.QoS)
            {
                case "0":
                    cmbxQosTianYi.SelectedIndex = 0;
                    break;
                case "1":
                    cmbxQosTianYi.SelectedIndex = 1;
                    break;

                case "2":
                    cmbxQosTianYi.SelectedIndex = 2;
                    break;

                default:
                    cmbxQosTianYi.SelectedIndex = 2;
                    break;
            }

            #endregion 电信云物联网

            // ServiceType "11" opens the TianYi page, and "1" or "10" open the Ali page. Every
            // other value, including "0" written by the general branch, opens the general page.
            if (AboxInfo.Init.UserMqtt.ServiceType != "1" &&
                AboxInfo.Init.UserMqtt.ServiceType != "10" &&
                AboxInfo.Init.UserMqtt.ServiceType != "11")
            {
                //选择普通MQTT服务器，默认显示
                SelectPage = 1;
            }
            else if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                SelectPage = 3;
            else
            {
                //选择阿里MQTT服务器，界面切换,显示在物联网界面
                SelectPage = 2;
            }
        }

        #endregion 主界面初始化

        #region 界面函数

        #region 语言加载

        /// <summary>
        /// 实现语言加载
        /// </summary>
        private void LanguangeHint()
        {
            // Tooltips are set in both languages, unlike the label texts below, which are replaced
            // only in the non-Chinese branch; Chinese mode keeps the XAML text.
            lbMqttAble.ToolTip = MLanguage.Switch("更改配置后，启动数据监控立即生效！", "");
            chbxMqttAble.ToolTip = MLanguage.Switch("更改配置后，启动数据监控立即生效！", "");
            lbXNetAble.ToolTip = MLanguage.Switch("更改配置后，需要重启ABox生效！", "");
            chbxXNetAble.ToolTip = MLanguage.Switch("更改配置后，需要重启ABox生效！", "");

            //自定义服务器界面
            if (MLanguage.IsChinese)
            {

                // Chinese mode changes only the tip text here and keeps every other label from the
                // XAML.
                tbxTip.Text = "Box支持两种配置模式，一种是普通MQTT服务器，一种是电信云物联网服务器。两种模式不能同时运行，请根据需要选择其中一种模式进行配置。";

            }
            else
            {
                ///供用户自定义的服务器界面
                lbSevAddre.Content = "Server Address：";
                // The QoS item texts follow the same index order as the stored QoS values 0, 1 and
                // 2.
                lbQos.Content = "QoS：";
                cmbiQos0.Content = "At most once delivery";
                cmbiQos1.Content = "At least once delivery";
                cmbiQos2.Content = "Exactly once delivery";
                chbxHost.Content = "Custom Host：";
                lbusername.Content = "UserName:";
                lbPassword.Content = "Password:";

                this.btnRead.Content = "Read";
                this.btnWrite.Content = "Write";
                this.btnInit.Content = "Default";
                this.lbTip.Content = "Tip:";
                tbxTip.Text = "Box supports two configuration modes, one is ordinary MQTT server, and the other is Alibaba Cloud IoT server. The two modes cannot be run at the same time, please select one of the modes according to your needs for configuration";
                this.btnGeneral.Content = "General MQTT";
                this.btnAli.Content = "Alibaba IOT";

                //阿里云物联网
                lbDevinfo.Content = "Device Certificate：";
                lbQosAli.Content = "QoS：";
                cmbiQos0Ali.Content = "At most once delivery";
                cmbiQos1Ali.Content = "At least once delivery";
                lbRegion.Content = "Region Info：";
                chbxGPS.Content = "Enable GPS reporting function";

                //数据自动上报选项
                lbMqttAble.Content = "Start MQTT：";
                lbXNetAble.Content = "Start XNet：";
            }
        }

        /// <summary>
        /// 检测填写的合法性
        /// </summary>
        private void UserFormatCheck()
        {
            //1.格式检测
            if (!StringFormat.IsEnglishName01(tbxusername.Text))
            {
                // Checks run in order and the first failure throws. btnWrite_Click's catch shows
                // the message, and the window stays open.
                throw new Exception(MLanguage.Switch("用户名只允许为数字和英文字母", "User names are allowed to be Numbers and English letters only"));
            }

            if (!StringFormat.IsEnglishName02(pbxPassword.Password))
            {
                throw new Exception(MLanguage.Switch("密码只允许为数字和英文字母和.", "Password are allowed to be Numbers and English letters only"));
            }

            //2.内容检测
            if (tbxSevAddre.Text.Trim().Length < 1)
            {
                // Whitespace-only input counts as empty, but the text itself is not trimmed before
                // it is stored.
                throw new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty"));
            }
            // Full-width colons typed with a Chinese input method become ASCII ':' in the box
            // itself, so the later split in btnWrite_Click sees the same text.
            tbxSevAddre.Text = tbxSevAddre.Text.Replace('：', ':');
            if (tbxSevAddre.Text.Contains(":"))
            {
                // "host:8883" splits into two parts with a numeric port and returns. "a:b:c" has
                // three parts, and "host:" or "host:abc" fails Convert.ToInt32; all of these reach
                // the throw below. Text with no colon passes without a port check.
                string[] address = tbxSevAddre.Text.Split(':');
                if (address.Length == 2)
                {
                    try
                    {
                        int port = Convert.ToInt32(address[1]);
                        if (port >= 0 && port <= 65535)
                            return;
                    }
                    catch { }
                }
                throw new Exception(MLanguage.Switch("服务器地址不符合规范", "Server address is not conform to the regulation"));
            }
        }

        #endregion 语言加载

        #endregion 界面函数

        #region 外部接口

        /// <summary>
        /// Set to true only after a completed write in btnWrite_Click, just before Close. It stays
        /// false if the window is closed through recCloseWin or if a write fails or is cancelled.
        /// </summary>
        public bool IsOK = false;

        #endregion 外部接口

        #region 界面事件

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the controls once the window has loaded, so the first view shows the settings
            // currently held in AboxInfo.Init.
            InitWinShow();
        }

        private void recCloseWin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最上方的标题栏:实现拖动
        /// </summary>
        private void gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down, so the empty catch keeps a quick click on the title bar from raising an
                // error.
                this.DragMove();
            }
            catch { }
        }

        private void btnGeneral_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
        }

        private void btnAli_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 2;
        }

        private void btnTianYi_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 3;
        }

        /// <summary>
        /// The custom host is typed in only while this box is checked. Unchecking clears the text,
        /// so a later check starts from an empty field.
        /// </summary>
        private void chbxHost_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool; the cast assumes the box is not three-state.
                if ((bool)chbxHost.IsChecked)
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
        /// Resets the controls only, mostly with fixed values. Fields not set here, such as the
        /// TianYi device ID and feature string or the Ali custom host, keep their current content,
        /// and nothing reaches AboxInfo.Init until Write.
        /// </summary>
        private void BtnInit_Click(object sender, RoutedEventArgs e)
        {
            //获取配置界面，点击设置默认配置
            SelectPage = 1;

            chbxMqttAble.IsChecked = true;
            chbxXNetAble.IsChecked = false;

            //一般服务器
            tbxSevAddre.Text = "mqtt.broker.example";
            cmbxQos.SelectedIndex = 2;

            //mqtt默认
            tbxusername.Text = "boxadmin";
            pbxPassword.Password = "<MQTT_PASSWORD>";

            //阿里云物联网，默认
            cmbxQosAli.SelectedIndex = 1;
            // Index 5 selects the sixth entry in cmbxRegion's item list.
            cmbxRegion.SelectedIndex = 5;
            tbxDevInfo.Text = "";

            //电信云物联网，默认
            TextBoxServerAddr.Text = "mqtt.ctwing.cn";
            cmbxQosTianYi.SelectedIndex = 2;
            TextBoxUesrName.Text = "DEMOBOX";
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the MQTT user settings from the device into AboxInfo.Init. InitWinShow
                // then rebuilds mqttUserObj and every page from the result. An exception from
                // either call lands in the catch, and the controls keep what they held before.
                DevComm.Init.ReadConfig(ConfigType.MqttUserService, AboxInfo.Init);

                InitWinShow();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read Success！"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("读取失败:\r\n", "Read failure！") + ex.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the page that is showing is validated and stored. The other pages' sections
                // in mqttUserObj keep the values loaded by InitWinShow.
                if (SelectPage == 1)
                {
                    //1.配置检测
                    UserFormatCheck();

                    //2.配置更新
                    mqttUserObj.ServiceType = "0";//一般MQTT服务器
                    // MqttMode counts MQTT as 1 and XNet as 2 and adds them: both checked gives
                    // "3", MQTT only gives "1", XNet only gives "2" and neither gives "0".
                    bool mqttable = (bool)chbxMqttAble.IsChecked;
                    bool xnetable = (bool)chbxXNetAble.IsChecked;
                    if (mqttable)
                    {
                        if (xnetable)
                            mqttUserObj.MqttMode = "3";
                        else
                            mqttUserObj.MqttMode = "1";
                    }
                    else
                    {
                        if (xnetable)
                            mqttUserObj.MqttMode = "2";
                        else
                            mqttUserObj.MqttMode = "0";
                    }

                    if (tbxSevAddre.Text.Contains(":"))
                    {
                        // UserFormatCheck has already ensured that any colon splits into exactly
                        // two parts with a numeric port, so index 1 exists here.
                        string[] address = tbxSevAddre.Text.Split(':');

                        mqttUserObj.PeltaroMqtt.HostName = address[0];
                        mqttUserObj.PeltaroMqtt.Port = address[1];
                    }
                    else
                    {
                        mqttUserObj.PeltaroMqtt.HostName = tbxSevAddre.Text;
                        mqttUserObj.PeltaroMqtt.Port = "1883";
                    }

                    // The general broker always uses the box's own DeviceID as the MQTT client ID;
                    // the form has no field for it.
                    mqttUserObj.PeltaroMqtt.ClientId = AboxInfo.Init.DeviceID;
                    mqttUserObj.PeltaroMqtt.QoS = cmbxQos.SelectedIndex.ToString();
                    mqttUserObj.PeltaroMqtt.UserName = tbxusername.Text;
                    mqttUserObj.PeltaroMqtt.PassWord = pbxPassword.Password;
                    // No device call is made in this method; the settings are held in
                    // AboxInfo.Init until data monitoring starts, as the success message says.
                    AboxInfo.Init.UserMqtt = mqttUserObj;
                    MonitPageObj.IsAliDevice = false;
                    MonitPageObj.IsTianYiDevice = false;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                else if (SelectPage == 2)
                {
                    //1.数据获取
                    string productKey, aliDeviceName, deviceSecret;
                    try
                    {
                        string text = tbxDevInfo.Text;
                        JObject mark;
                        // Any invalid certificate text aborts the write and keeps the window open.
                        // Malformed JSON fails to parse, a non-object root fails the JObject cast,
                        // and a missing key returns null from the indexer, so ToString throws.
                        mark = (JObject)JsonConvert.DeserializeObject(text);
                        productKey = mark["ProductKey"].ToString();
                        aliDeviceName = mark["DeviceName"].ToString();
                        deviceSecret = mark["DeviceSecret"].ToString();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("设备信息格式错误，请重新修改");
                        return;
                    }

                    //如果第一次选择阿里云，需要提示删除原有配置指令
                    if (AboxInfo.Init.UserMqtt.ServiceType != "1" &&
                        AboxInfo.Init.UserMqtt.ServiceType != "10" &&
                        AboxInfo.Init.TopicParam.GetTopicNum() > 0)
                    {
                        // Shown only when leaving a non-Ali type while monitor topics exist.
                        // Answering No returns before anything is changed; Yes clears both the
                        // monitor topics and the Ali topics before the new type is set.
                        if (MsgHint.Show("切换到阿里物联网平台会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                        {
                            AboxInfo.Init.TopicParam.ClearMonitTopic();
                            AboxInfo.Init.TopicParam.ALiIotTopic.Clear();
                        }
                        else
                            return;
                    }

                    // The service type code depends on the box version: versions at or above
                    // MQTTV2_2 get "10", older ones get "1". InitWinShow maps both codes to the
                    // Ali page.
                    if (AboxInfo.Init.VersionInfo >= ABoxVersion.MQTT2_2_0)
                    {
                        mqttUserObj.ServiceType = "10";
                    }
                    else
                    {
                        mqttUserObj.ServiceType = "1";
                    }

                    AliMqttSign liot = new AliMqttSign();
                    // The client ID, user name and password stored below all come from this
                    // calculation over the box DeviceID and the three certificate values, so a
                    // change to any of these requires a new write.
                    liot.calculate(AboxInfo.Init.DeviceID, productKey, aliDeviceName, deviceSecret);

                    // A checked custom-host box uses the typed text as given; otherwise the host
                    // is rebuilt in the same pattern InitWinShow compares against.
                    string nowRegion = AliMqttSign.RegionConver(cmbxRegion.Text);
                    //自定义域名优先
                    if (chbxHost.IsChecked == true)
                        mqttUserObj.ALiMqtt.HostName = tbxALiHost.Text;
                    else//默认域名
                        mqttUserObj.ALiMqtt.HostName = productKey + ".iot-as-mqtt." + nowRegion + ".aliyuncs.com";

                    //更新数据
                    mqttUserObj.ALiMqtt.ClientId = liot.getClientid();
                    mqttUserObj.ALiMqtt.UserName = liot.getUsername();
                    mqttUserObj.ALiMqtt.PassWord = liot.getPassword();
                    mqttUserObj.ALiMqtt.QoS = cmbxQosAli.SelectedIndex.ToString();
                    mqttUserObj.ALiMqtt.RegionId = AliMqttSign.RegionConver(cmbxRegion.Text);
                    mqttUserObj.ALiMqtt.ProductKey = productKey;
                    mqttUserObj.ALiMqtt.ALiDeviceName = aliDeviceName;
                    mqttUserObj.ALiMqtt.DeviceSecret = deviceSecret;
                    // The region combo text is converted back to an ID here, and InitWinShow turns
                    // it into display text again with RegionBack.
                    mqttUserObj.ALiMqtt.ALiGPS = (bool)chbxGPS.IsChecked;
                    AboxInfo.Init.UserMqtt = mqttUserObj;

                    MonitPageObj.IsAliDevice = true;
                    MonitPageObj.IsTianYiDevice = false;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                else
                {
                    //如果第一次选择电信云物联网，需要提示删除原有配置指令
                    if (AboxInfo.Init.UserMqtt.ServiceType != "11")
                    {
                        // The confirmation and the empty-field check run only when the stored type
                        // is not yet "11". Answering No, or leaving a field empty, returns without
                        // storing anything or clearing topics.
                        if (MsgHint.Show("切换到电信物联网平台会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                        {
                            if (TextBoxServerAddr.Text == "" ||
                                cmbxQosTianYi.SelectedIndex < 0 ||
                                TextBoxUesrName.Text == "" ||
                                TextBoxDevID.Text == "" ||
                                TextBoxFeatureStr.Text == "")
                            {
                                MsgHint.Show(MLanguage.Switch("配置中有为空的选项，请正确填写内容！", "There is an empty option in the configuration. Please fill in the correct content！"));
                                return;
                            }

                            // Topics are cleared only after the fields pass the check, so a
                            // rejected form leaves the existing topics intact.
                            AboxInfo.Init.TopicParam.ClearMonitTopic();
                            AboxInfo.Init.TopicParam.ALiIotTopic.Clear();
                        }
                        else
                            return;
                    }

                    // Only an exact MQTT2_2_Aiot version gets the code "11" that InitWinShow maps
                    // to this page; every other version gets "1".
                    if (AboxInfo.Init.VersionInfo == ABoxVersion.MQTT2_2_Aiot)
                    {
                        mqttUserObj.ServiceType = "11";
                    }
                    else
                    {
                        mqttUserObj.ServiceType = "1";
                    }

                    mqttUserObj.TianYiMqtt.HostName = TextBoxServerAddr.Text;
                    // The port and keep-alive for this page are fixed because the form has no
                    // fields for them. The feature string is stored as the password and the device
                    // ID as the client ID.
                    mqttUserObj.TianYiMqtt.Port = "1883";
                    mqttUserObj.TianYiMqtt.QoS = cmbxQosTianYi.SelectedIndex.ToString();
                    mqttUserObj.TianYiMqtt.UserName = TextBoxUesrName.Text;
                    mqttUserObj.TianYiMqtt.PassWord = TextBoxFeatureStr.Text;
                    mqttUserObj.TianYiMqtt.ClientId = TextBoxDevID.Text;
                    mqttUserObj.TianYiMqtt.KeepAlive = "60";
                    AboxInfo.Init.UserMqtt = mqttUserObj;

                    //告诉Pgae去启动数据监控
                    MonitPageObj.IsTianYiDevice = true;
                    MonitPageObj.IsAliDevice = false;
                    IsOK = true;
                    MsgHint.Show(MLanguage.Switch("写入成功，启动数据监控生效！", "Write Success，Start data monitoring to take effect！"));
                }
                // Reached only when a branch finishes without an early return, so a cancelled
                // dialog or a rejected certificate keeps the window open for correction.
                this.Close();
            }
            catch (Exception ex)
            {
                // Catches the format errors thrown by UserFormatCheck as well as any other failure
                // in the three branches, shows the message, and keeps the window open with IsOK
                // unchanged.
                MsgHint.Show(MLanguage.Switch("写入失败:\r\n", "Write failed") + ex.Message);
            }
        }

        #endregion 界面事件
    }
}
