/*
 * Fills the same shared MQTT configuration from a serial code. btnConvert_Click decrypts the
 * pasted code through RSACaltaTia, parses the result as JSON and fills the boxes, and BtnOK_Click
 * validates the period and writes the boxes back. The device ID, both topics and the publish
 * period have no fields of their own: RefreshSetParam joins them into CloudMode with the
 * "---SplitCaltaTia---" separator and InitWinShow splits them again, so both methods must keep the
 * same order of four parts. OK only stores the values; nothing is sent to the box here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BasePublicLib;
using BoxV2_02.Business;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxSynCloudClass = BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// CaltaTiaMqttService.xaml 的交互逻辑
    /// </summary>
    public partial class CaltaTiaMqttService : Window
    {
        public static string RSADecrypt(string privatekey,string content)
        {
            return "";
        }
        public void InitWinShow()
        {
            // For example, "B01---SplitCaltaTia---t/a---SplitCaltaTia---t/b---SplitCaltaTia---30" splits into
            // B01, t/a, t/b and 30. Any other part count, such as a plain "1" or "2" mode, gives
            // one part and leaves these four boxes empty.
            var cloudModeParts = System.Text.RegularExpressions.Regex.Split(BoxSynCloudClass.MqttDoc.Init.CloudMode, "---SplitCaltaTia---");
            if (cloudModeParts.Length == 4)
            {
                tbxDeviceId.Text = cloudModeParts[0];
                tbxMqttTopic1.Text = cloudModeParts[1];
                tbxMqttTopic2.Text = cloudModeParts[2];
                tbxPubTime.Text = cloudModeParts[3];
            }
            // Host and port are shown joined with ':' so that RefreshSetParam can split them back.
            tbxMqttUrl.Text = BoxSynCloudClass.MqttDoc.Init.HostName + ":"+ BoxSynCloudClass.MqttDoc.Init.PortNumber;
            tbxUsername.Text = BoxSynCloudClass.MqttDoc.Init.MqttUser;
            tbxPassword.Text = BoxSynCloudClass.MqttDoc.Init.MqttPassword;


        }

        public void RefreshSetParam()
        {

            if (tbxMqttUrl.Text.Contains(":") == true)
            {
                // "myhost:8883" gives host myhost and port 8883. Only the first two parts are
                // kept, so anything after a second colon is dropped, and "myhost:" stores an empty
                // port.
                string[] strAdd = tbxMqttUrl.Text.Split(':');
                BoxSynCloudClass.MqttDoc.Init.HostName = strAdd[0];
                BoxSynCloudClass.MqttDoc.Init.PortNumber = strAdd[1];
            }
            else
            {
                BoxSynCloudClass.MqttDoc.Init.HostName = tbxMqttUrl.Text;
                // Without a colon, the port falls back to 1883, the standard MQTT port.
                BoxSynCloudClass.MqttDoc.Init.PortNumber = "1883";
            }
            BoxSynCloudClass.MqttDoc.Init.MqttUser = tbxUsername.Text;
            BoxSynCloudClass.MqttDoc.Init.MqttPassword = tbxPassword.Text;

            // The order must match the indexes that InitWinShow reads. A value that contains the
            // separator text would add parts and fail the Length == 4 check on the next load.
            BoxSynCloudClass.MqttDoc.Init.CloudMode = tbxDeviceId.Text + "---SplitCaltaTia---" 
                                                    + tbxMqttTopic1.Text + "---SplitCaltaTia---" 
                                                    + tbxMqttTopic2.Text + "---SplitCaltaTia---"
                                                    + tbxPubTime.Text;
        }
        void LanguangeHint()
        {
            // Only the two buttons are translated; every label keeps its Chinese text.
            if (MLanguage.IsChinese) { return; }
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }
        public CaltaTiaMqttService()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitWinShow();
            LanguangeHint();
        }
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rac = sender as Rectangle;
            switch (rac.Name)
            {
                case "recMinWin": //最小化  
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin": //最大化  
                    if (WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin": //关闭  
                    this.Close();
                    break;
            }
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only the publish period is checked, so it must parse as an Int32. The URL, device ID and
        /// topics are stored unchecked.
        /// </summary>
        void UserFormatCheck()
        {

            try { int port = Convert.ToInt32(tbxPubTime.Text); }
            catch { throw (new Exception(MLanguage.Switch("发布周期不符合规范", "Publish period is not valid"))); }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserFormatCheck();
                RefreshSetParam();
                this.Close();


            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string key = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAkIsKlmSml0ivvVh3EHec0BgV8aaDeJ0zpx+BWLnz4nKmBXxcWezANdoy+W4+epBUxBmWpwxC8zguuYk361WrGjlWDiTB0tKg+QbHUP1sJvvx7/qvCqgpRT8QXHgr2A1N3rl0iNmffT2hy5llK10/ft8PfWEt4k8b456qyoUmek6AELRwJHQ2SgKwoSJoWpPUReuf945sFybgqoipZbC6bQaiHGvZ5ACoIoaMGIttcZSQbFpQVNZhdnXcvha69xH1H9+RVnACyCIqn8e27AUTVOxT44sRUV2Oy2Dw0AD5JmHaXRNVCbHJkPx46qTxlC5moxHvROrzKeJwLM/uwoTQewIDAQAB";

                // The embedded key string is passed unchanged together with the pasted code.
                string jsonContent = RSACaltaTia.RSADecrypt(key, tbxXulieCode.Text);
                // Text that fails to parse, JSON that isn't an object, or a missing key makes a
                // line below throw; the catch shows the message.
                JObject JsonDoc = (JObject)JsonConvert.DeserializeObject(jsonContent);
                tbxDeviceId.Text = JsonDoc["boxid"].ToString();
                tbxMqttUrl.Text = JsonDoc["mqtturl"].ToString().Replace( "tcp://","");
                tbxUsername.Text = JsonDoc["mqttuser"].ToString();
                tbxPassword.Text = JsonDoc["mqttpass"].ToString();
                tbxMqttTopic1.Text = JsonDoc["mqtttopic1"].ToString();
                // The publish period isn't in the code and must be typed by hand.
                tbxMqttTopic2.Text = JsonDoc["mqtttopic2"].ToString();
            }
            catch (Exception ex)
            {
                // Boxes filled before the failing key keep their new values, so a failed parse can
                // leave a partial fill.
                MsgHint.Show(ex.Message);
            }
        }
    }
}
