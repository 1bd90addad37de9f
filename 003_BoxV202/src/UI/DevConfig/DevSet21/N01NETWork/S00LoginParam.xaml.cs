/*
 * Shows and edits the remote login settings held in the shared AboxInfo21.Init.Logininfo object,
 * and moves them to and from the device through DevComm21.Init. The constructor fills the fields
 * from that shared object. Read asks the device for the LoginService config and refreshes the
 * fields. Write first validates and copies the fields back into the shared object, then sends it.
 * Any failure appears in a message box.
 */
using System;
using System.Windows;
using System.Windows.Input;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.UI.DevConfig.DevSet21.N01NETWork
{
    /// <summary>
    /// S00LoginParam.xaml 的交互逻辑
    /// </summary>
    public partial class S00LoginParam : Window
    {
        //加载配置信息到本地
        public void LoadConfigInfo()
        {
            // IsWatchDog is copied into the nullable IsChecked, so the box always starts checked
            // or unchecked, never indeterminate.
            chbxXnetEnable.IsChecked = AboxInfo21.Init.Logininfo.IsWatchDog;
            tbxMqttHost.Text = AboxInfo21.Init.Logininfo.MqttHost;
            tbxMqttPort.Text = AboxInfo21.Init.Logininfo.MqttPort;
            tbxDevPwd.Text = AboxInfo21.Init.Logininfo.DevicePassword;
        }

        //保存配置信息直本地
        public void SaveConfigInfo()
        {
            // Validation throws before any assignment, so bad input leaves the stored settings
            // unchanged and the exception reaches btnWrite_Click.
            ChecckFormat();
            AboxInfo21.Init.Logininfo.IsWatchDog = chbxXnetEnable.IsChecked.Value; 
            // The one host field is written into DispatchHost, FrpServer and MqttHost, but
            // LoadConfigInfo reads back only MqttHost.
            AboxInfo21.Init.Logininfo.DispatchHost = tbxMqttHost.Text;
            AboxInfo21.Init.Logininfo.FrpServer = tbxMqttHost.Text;
            AboxInfo21.Init.Logininfo.MqttHost = tbxMqttHost.Text;
            AboxInfo21.Init.Logininfo.MqttPort = tbxMqttPort.Text;
            AboxInfo21.Init.Logininfo.DevicePassword = tbxDevPwd.Text;
        }

        /// <summary>
        /// Convert.ToInt32 throws on non-numeric or out-of-int text before the range test runs. The
        /// range is inclusive: 999 fails, 1000 and 65000 pass.
        /// </summary>
        private void ChecckFormat()
        {
            //检测端口是否合理
            int port = Convert.ToInt32(tbxMqttPort.Text);
            if (port < 1000 || port > 65000) throw new Exception(MLanguage.Switch("端口不在合理范围内！", "The port is not within a reasonable range!"));

            // The character check runs before the length check, so a password that fails both
            // reports the character message.
            if (!StringFormat.IsEnglishName01(tbxDevPwd.Text)) throw new Exception(MLanguage.Switch("设备密码只允许是字母或数字！","Device password can only be letters or numbers！"));
            // The password must be exactly 8 characters, so 7 or 9 fail.
            if(tbxDevPwd.Text.Length != 8) throw new Exception(MLanguage.Switch("设备密码长度只能是8位！", "The device password can only be 8 digits！"));
            

        }

        //界面语言变化
        private void LanguangeHint()
        {
            // Runs only from the constructor, so an open window keeps its labels if the language
            // changes later.
            if (MLanguage.IsChinese)
            {
                lbRemote.Content = "开启看门狗：";
                lbMqttHost.Content = "配置服务器地址：";
                lbMqttPort.Content = "配置服务器端口：";
                lbDevPwd.Content = "设备密码：";
                btnDefault.Content = "默认参数";
                btnRead.Content = "读取";
                btnWrite.Content = "写入";
                lbNote.Content = "(设备重启生效)";
                lbTitle.Content = "远程参数设置";
                lbDevInfo.Content = "远程参数";
            }
            else
            {
                lbRemote.Content = "Open WatchDog:";
                lbMqttHost.Content = "Config server address:";
                lbMqttPort.Content = "Config server port:";
                lbDevPwd.Content = "Device Password:";
                btnDefault.Content = "DefaultParam";
                btnRead.Content = "Read";
                btnWrite.Content = "Write";
                lbNote.Content = "(Device restart takes effect)";
                lbTitle.Content = "Remote parameter setting";
                lbDevInfo.Content = "Remote Param";
            }
        }

        public S00LoginParam()
        {
            InitializeComponent();
            // Fills the fields from the in-memory settings, not from the device; Read must be
            // pressed to fetch them.
            LoadConfigInfo();
            LanguangeHint();
        }
        //标题栏
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // down, and that exception is swallowed here.
                DragMove();
            }
            catch { };
        }
        //关闭窗口
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try { Close(); }
            catch { };
        }

        //默认参数
        private void BtnDefaultParam_Click(object sender, RoutedEventArgs e)
        {
            chbxXnetEnable.IsChecked = true;
            // Only the fields change; nothing is stored until Write. These values pass validation:
            // 1800 is in range and "12345678" has 8 characters.
            tbxMqttHost.Text = "www.config-server.example";
            tbxMqttPort.Text = "1800";
            tbxDevPwd.Text = "12345678";
        }
        //读取
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shared AboxInfo21.Init is passed to the read, and LoadConfigInfo then shows
                // its Logininfo. If the read throws, the fields are not refreshed.
                DevComm21.Init.ReadConfig(ConfigType.LoginService, AboxInfo21.Init);
                LoadConfigInfo();
                MsgHint.Show(MLanguage.Switch("读取成功！","Read successfully！"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("读取失败：\r\n","Read failed：\r\n") + ex.Message);
            }
        }
        //写入
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If validation throws here, WriteConfig is skipped and the failure message shows
                // the reason.
                SaveConfigInfo();
                DevComm21.Init.WriteConfig(ConfigType.LoginService, AboxInfo21.Init);
                MsgHint.Show(MLanguage.Switch("写入成功！","Write successfully！"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("写入失败：\r\n","Write failed：\r\n") + ex.Message);
            }
        }
    }
}
