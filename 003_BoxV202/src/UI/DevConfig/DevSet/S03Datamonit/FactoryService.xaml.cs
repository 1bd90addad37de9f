/*
 * Edits the shared MQTT configuration held in BoxSynCloudClass.MqttDoc.Init through a borderless
 * dialog. On load, InitWinShow copies the stored host, port, user, keep-alive and mode fields into
 * the controls, then LanguangeHint swaps some labels to English. On OK, UserFormatCheck validates
 * first and RefreshSetParam then writes the controls back into the same shared object, and only
 * after that is the document sent and the box commanded. A validation failure leaves the shared
 * object untouched and the window open.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BasePublicLib;
using BoxV2_02.Business;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using BoxSynCloudClass = BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// FactoryService.xaml 的交互逻辑
    /// </summary>
    public partial class FactoryService : Window
    {
        /// <summary>
        /// The line information box is backed by MqttUser and the publish time box by KeepAlive, so
        /// those stored fields carry these values for this dialog.
        /// </summary>
        public void InitWinShow()
        {
            tbxPort.Text = BoxSynCloudClass.MqttDoc.Init.PortNumber.ToString();
            tbxSevDNS.Text = BoxSynCloudClass.MqttDoc.Init.HostName;
            tbxLineInfo.Text = BoxSynCloudClass.MqttDoc.Init.MqttUser;
            tbxPutTime.Text = BoxSynCloudClass.MqttDoc.Init.KeepAlive;
            // Any CloudMode other than "2", including an unset one, selects the first radio
            // button.
            if (BoxSynCloudClass.MqttDoc.Init.CloudMode == "2")
                rdoBoFenghan.IsChecked = true;
            else
                rdoHuiliuhan.IsChecked = true;
        }

        public void RefreshSetParam()
        {
            BoxSynCloudClass.MqttDoc.Init.HostName = tbxSevDNS.Text;
            // The port is stored exactly as typed; UserFormatCheck has only confirmed that it
            // parses as an Int32.
            BoxSynCloudClass.MqttDoc.Init.PortNumber = tbxPort.Text;
            BoxSynCloudClass.MqttDoc.Init.MqttUser = tbxLineInfo.Text;
            BoxSynCloudClass.MqttDoc.Init.KeepAlive = tbxPutTime.Text;
            // IsChecked is a nullable bool, so it is compared with true; if neither button is
            // checked, mode "1" is written.
            if (rdoBoFenghan.IsChecked == true)
                BoxSynCloudClass.MqttDoc.Init.CloudMode = "2";
            else
                BoxSynCloudClass.MqttDoc.Init.CloudMode = "1";
        }
        void LanguangeHint()
        {
            // Returning early keeps the Chinese text from the XAML; only the title, the server
            // label and the two buttons get English text.
            if (MLanguage.IsChinese) { return; }
            lbTitle.Content = "Server Settings";
            lbSevDNS.Content = "Server domain：";
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }
        public FactoryService()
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
            // The rectangle's name picks the action, so renaming a rectangle in the XAML silently
            // disables its case.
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
        /// Throws on the first failing rule, so BtnOK_Click shows one message at a time.
        /// Convert.ToInt32 rejects text such as "12a" or "3000000000".
        /// </summary>
        void UserFormatCheck()
        {
            // Trimming makes a box that holds only spaces count as empty.
            if (tbxSevDNS.Text.Trim().Length < 1)
            {
                throw (new Exception(MLanguage.Switch("服务器地址不允许为空", "Server address is not allowed to be empty")));
            }
            try { int port = Convert.ToInt32(tbxPort.Text); }
            catch { throw (new Exception(MLanguage.Switch("服务器端口不符合规范", "Server port is not valid"))); }
            try { int port = Convert.ToInt32(tbxPutTime.Text); }
            catch { throw (new Exception(MLanguage.Switch("发布时间不符合规范", "Publish time is not valid"))); }
        }
        
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validating before RefreshSetParam means invalid input never reaches the shared
                // configuration.
                UserFormatCheck();
                RefreshSetParam();
                // Failures after the settings have been written land here: XNetComm is rebuilt,
                // the message is shown and the window still closes, so the edited values stay in
                // memory even when sending fails.
                try
                {
                    BoxSynCloudClass.MqttDoc.Init.SendJsonObject();
                    AboxCmd20.Init.SendCmdToAbox(2);
                    MsgHint.Show(MLanguage.Switch("启用成功", "Succeed"), 1900);
                }
                catch(Exception ex)
                {
                    XNetComm.Init.ReCreatXnet();
                    MsgHint.Show(ex.Message);
                }
                this.Close();

            }
            catch (Exception ex)
            {
                // Reached only by failures before sending, so the window stays open for
                // correction.
                MsgHint.Show(ex.Message);
            }
        }

    }
}
