/*
 * Edits the device's remote login settings held in AboxInfo.Init.Logininfo: the watchdog flag, the
 * config server host and port, and the device password. LoadConfigInfo copies the model into the
 * controls, and SaveConfigInfo copies the controls back after validation. Read has DevComm fill
 * the model from the device and then reloads the controls; Write saves the controls and then sends
 * the model. Validation failures are thrown as exceptions, which the button handlers catch and
 * show in a message box.
 */
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Management;
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetup
{
    /// <summary>
    /// S00LoginParam.xaml 的交互逻辑
    /// </summary>
    public partial class S00LoginParam : Page
    {
        public void LoadConfigInfo()
        {
            this.chbxXnetEnable.IsChecked = AboxInfo.Init.Logininfo.IsWatchDog;
            this.tbxMqttHost.Text = AboxInfo.Init.Logininfo.MqttHost;
            this.tbxMqttPort.Text = AboxInfo.Init.Logininfo.MqttPort;
            this.tbxDevPwd.Text = AboxInfo.Init.Logininfo.DevicePassword;
        }
        /// <summary>
        /// ChecckFormat runs first and throws before any assignment, so invalid input leaves
        /// Logininfo unchanged. The single host field is written to DispatchHost, FrpServer and
        /// MqttHost alike.
        /// </summary>
        public void SaveConfigInfo()
        {
            ChecckFormat();
            AboxInfo.Init.Logininfo.IsWatchDog = (bool)this.chbxXnetEnable.IsChecked;
            AboxInfo.Init.Logininfo.DispatchHost = this.tbxMqttHost.Text;
            AboxInfo.Init.Logininfo.FrpServer = this.tbxMqttHost.Text;
            AboxInfo.Init.Logininfo.MqttHost = this.tbxMqttHost.Text;
            AboxInfo.Init.Logininfo.MqttPort = this.tbxMqttPort.Text;
            AboxInfo.Init.Logininfo.DevicePassword = this.tbxDevPwd.Text;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure throws. The port text must parse as an
        /// integer (Convert.ToInt32 throws FormatException otherwise) and lie in 1000–65000
        /// inclusive: 80 fails and 1800 passes. The password must pass StringFormat.IsEnglishName01
        /// and be exactly 8 characters long.
        /// </summary>
        private void ChecckFormat() 
        {
            int p = Convert.ToInt32(this.tbxMqttPort.Text);
            if (p < 1000 || p > 65000) {
                throw new Exception(MLanguage.Switch("端口不在合理范围内！", "The port is not within a reasonable range!") + "");
            }
            if (StringFormat.IsEnglishName01(this.tbxDevPwd.Text) == false)
            {
                throw new Exception(MLanguage.Switch("设备密码只允许是字母或数字！", "Device password can only be letters or numbers！") + "");
            }
            if (this.tbxDevPwd.Text.Length != 8)
            {
                throw new Exception(MLanguage.Switch("设备密码长度只能是8位！","The device password can only be 8 digits！") + "");
            }
        }
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbTitle.Content = "远程参数设置";
                this.lbRemote.Content = "开启看门狗：";
                this.lbMqttHost.Content = "配置服务器地址：";
                this.lbMqttPort.Content = "配置服务器端口：";
                this.lbDevPwd.Content  = "设备密码：";
                this.btnDefault.Content = "默认参数";
                this.btnRead.Content = "读取";
                this.btnWrite.Content = "写入";
                this.lbNote.Content = "(设备重启生效)";
            }
            else
            {
                this.lbTitle.Content = "Remote parameter setting";
                this.lbRemote.Content = "Open WatchDog:";
                this.lbMqttHost.Content = "Config server address:";
                this.lbMqttPort.Content = "Config server port:";
                this.lbDevPwd.Content = "Device Password:";
                this.btnDefault.Content = "DefaultParam";
                this.btnRead.Content = "Read";
                this.btnWrite.Content = "Write";
                this.lbNote.Content = "(Device restart takes effect)";
            }
        }
        public S00LoginParam()
        {
            InitializeComponent();
            // The fields show whatever AboxInfo.Init holds when the page is built; no device read
            // happens here.
            LoadConfigInfo();
            LanguangeHint();
        }

        /// <summary>
        /// Fills only the controls with fixed defaults; nothing reaches the model or the device
        /// until Write is pressed.
        /// </summary>
        private void BtnDefaultParam_Click(object sender, RoutedEventArgs e)
        {
            this.chbxXnetEnable.IsChecked = true;
            this.tbxMqttHost.Text = "www.config-server.example";
            this.tbxMqttPort.Text = "1800";
            this.tbxDevPwd.Text = "12345678";
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ReadConfig fills AboxInfo.Init, and the reload then shows its contents; if the
                // read throws, the controls keep their previous values.
                Business.DevComm.Init.ReadConfig(ConfigType.LoginService, AboxInfo.Init);
                LoadConfigInfo();
                MsgHint.Show(MLanguage.Switch("读取成功！", "Read successfully！") + "");
            }
            catch (Exception ev)
            {
                MsgHint.Show(MLanguage.Switch("读取失败：\r\n", "Read failed：\r\n") + ev.Message);
            }
        }

        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving runs before the write, so a validation exception stops the device write
                // and is shown with the write-failed prefix.
                SaveConfigInfo();
                Business.DevComm.Init.WriteConfig(ConfigType.LoginService, AboxInfo.Init);
                MsgHint.Show(MLanguage.Switch("写入成功！", "Write successfully！") + "");
            }
            catch (Exception ev)
            {
                MsgHint.Show(MLanguage.Switch("写入失败：\r\n", "Write failed：\r\n") + ev.Message);
            }
        }
    }
}
