/*
 * Shows and edits the gateway's remote-access settings held in Configdoc.Init, in a borderless
 * dialog whose title bar drags it. InitWinShow fills the controls from Configdoc. LanguangeHint
 * sets the label texts. BtnSave_Click checks the password and then calls RefreshSetParam, which
 * writes the controls back to Configdoc. The new values only take effect after the device
 * restarts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoxV2_02.Business;            // 关联文档类
using BoxV2_02.Business.ConfigDoc; // 配置文档类
using Configdoc = BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc;


namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S10NetParam.xaml 的交互逻辑
    /// </summary>
    public partial class S10NetParam : Window
    {
        #region 基本业务
        #region 主窗体
        /// <summary>
        /// 窗体显示
        /// </summary>
        public void InitWinShow()
        {
            // Starts checked so that on devices below version 13, where the XAML leaves the box
            // disabled, RefreshSetParam always stores IsRemote as true.
            chbxRemoteAble.IsChecked = true;
            // When the stored name is shorter than three characters, the address is rebuilt from
            // DispatchServerIP instead. RefreshSetParam stores "0" for an empty name, so that case
            // lands here too.
            if (Configdoc.Init.DispatchServerName.Length < 3) // 调度服务器（服务器地址）
            {
                tbxDataSevName.Text = "";
                UInt64 uLIp = 0;

                try
                {
                    // Any value that fails to convert becomes 0, and 0 leaves the text box empty.
                    // RefreshSetParam always stores "0" here, so a configuration saved through
                    // this window shows an empty box on this path.
                    uLIp = Convert.ToUInt64(Configdoc.Init.DispatchServerIP);
                }
                catch
                {
                    uLIp = 0;
                }

                if (uLIp != 0)
                {
                    // Splits the number into four bytes, most significant first, using the
                    // divisors 2^24, 2^16 and 2^8. For example, 3232235777 / 16777216 = 192; the
                    // remainder 11010305 / 65536 = 168; the remainder 257 / 256 = 1; and 257 % 256
                    // = 1. The box shows 192.168.1.1.
                    UInt64 uL1字节 = uLIp / (16 * 1024 * 1024); // 最高

                    UInt64 uL2字节 = (uLIp % (16 * 1024 * 1024)) / (64 * 1024);

                    UInt64 uL3字节 = (uLIp % (64 * 1024)) / 256;

                    UInt64 uL4字节 = uLIp % 256; // 最低

                    tbxDataSevName.Text = uL1字节.ToString() + "." + uL2字节.ToString() + "." + uL3字节.ToString() + "." + uL4字节.ToString();
                }
            }
            else
            {
                tbxDataSevName.Text = Configdoc.Init.DispatchServerName;
            }


            // The "0" that RefreshSetParam writes for an empty address is under the
            // three-character limit, so it is shown as an empty box.
            if (Configdoc.Init.FrpServerName.Length < 3) // frp服务器地址
            {
                tbxTransName.Text = "";
            }
            else
            {
                tbxTransName.Text = Configdoc.Init.FrpServerName;
            }

            pbxTransToken.Password = Configdoc.Init.FrpToken;

            tbxDevPwd.Text = Configdoc.Init.Password;

            // Only from version 13 is the box enabled and loaded from IsRemote; below that it
            // stays checked and disabled.
            if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_1_0)
            {
                // 看门狗使能
                chbxRemoteAble.IsEnabled = true;
                chbxRemoteAble.IsChecked = Configdoc.Init.IsRemote; //" IsRemote==false 停用 ；IsRemote==true 启用   ";
            }


        }

        /// <summary>
        /// 刷新所有参数,这样确保显示和发送命令使用相同的变量
        /// </summary>
        public void RefreshSetParam()
        {
            // This check runs before any field is written, so an over-long password leaves
            // Configdoc unchanged. BtnSave_Click shows the exception message. The XAML MaxLength
            // of 8 already limits typing; keep this check ahead of the assignments.
            if (tbxDevPwd.Text.Length > 8)
            {
                throw new Exception(MLanguage.Switch("密码长度不能超过8位", "Password length must not exceed 8 bits"));
            }


            // IsChecked is nullable; anything other than true, including null, stores false.
            if (chbxRemoteAble.IsChecked == true)
            {
                Configdoc.Init.IsRemote = true;
            }
            else
            {
                Configdoc.Init.IsRemote = false;
            }


            // 数据服务器域名
            if (tbxDataSevName.Text.Length < 3)
            {
                Configdoc.Init.DispatchServerName = "0";
            }
            else
            {
                Configdoc.Init.DispatchServerName = tbxDataSevName.Text;
            }

            // The dispatch server is always saved by name, so the numeric IP is reset to "0"
            // whatever was loaded.
            Configdoc.Init.DispatchServerIP = "0";

            // 传输服务器地址
            if (tbxTransName.Text.Length < 3)
            {
                Configdoc.Init.FrpServerName = "0";
            }
            else
            {
                Configdoc.Init.FrpServerName = tbxTransName.Text;
            }

            Configdoc.Init.FrpToken = pbxTransToken.Password;
            Configdoc.Init.Password = tbxDevPwd.Text;

        }


        #endregion

        #region 语言
        /// <summary>
        /// 语言切换
        /// </summary>
        private void LanguangeHint()
        {

            if (MLanguage.IsChinese)
            {
                lbDevInfo.Content = "远程参数";
                lbTitle.Content = "远程参数设置";
                lbRemote.Content = "启用看门狗：";
                lbDataSevName.Content = "数据服务器域名：";
                lbTransSevName.Content = "传输服务器地址：";
                lbTransToken.Content = "传输服务器令牌：";
                lbDevPwd.Content = "设备密码：";
                btnDefaultParam.Content = "默认参数";
                btnSave.Content = "确定";
                lbNote.Content = "(设备重启生效)";
            }
            else
            {
                lbDevInfo.Content = "Remote Param";
                lbTitle.Content = "Remote parameter setting";
                lbRemote.Content = "Enable watchdog：";
                lbDataSevName.Content = "DataServer Domain Name：";
                lbTransSevName.Content = "TransServer Address：";
                lbTransToken.Content = "TransServer Token：";
                lbDevPwd.Content = "Device Password：";
                btnDefaultParam.Content = "Default Param";
                btnSave.Content = "Yes";
                lbNote.Content = "(Device restart takes effect)";
            }
        }
        #endregion


        #endregion

        #region 应用事件
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public S10NetParam()
        {
            // Named controls exist only after InitializeComponent, so it must run before
            // InitWinShow and LanguangeHint touch them.
            InitializeComponent();
            InitWinShow(); // 窗体显示
            LanguangeHint(); // 语言切换
        }
        #endregion

        #region 标题移动事件
        /// <summary>
        /// 标题移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed; the empty catch keeps that
                // from reaching the user.
                base.DragMove();
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 关闭窗口
        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region 默认参数
        /// <summary>
        /// 默认参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDefaultParam_Click(object sender, RoutedEventArgs e)
        {
            // Only fills the controls; nothing reaches Configdoc until Save runs RefreshSetParam.
            chbxRemoteAble.IsChecked = true;
            tbxDataSevName.Text = "www.cloudbox.example";
            tbxTransName.Text = "www.cloudbox.example";
            pbxTransToken.Password = "YOUR_FRP_TOKEN";
            tbxDevPwd.Text = "12345678";

        }
        #endregion

        #region 确定
        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The character check runs before RefreshSetParam, so a rejected password returns
                // with the window still open and nothing written.
                if (StringFormat.IsEnglishName01(tbxDevPwd.Text) == false)
                {
                    MsgHint.Show(MLanguage.Switch("密码只允许为字母或数字", "Passwords are allowed to be letters or Numbers only"));
                    return;
                }

                // An exception from RefreshSetParam, such as the length check, skips the success
                // message and Close; the catch below shows its message instead.
                RefreshSetParam();
                MsgHint.Show(MLanguage.Switch("设置成功，需要重启Abox生效", "If the setup is successful, you need to restart Abox to take effect"));
                this.Close();
            }
            catch (Exception ec)
            {
                MsgHint.Show(ec.Message);
            }

        }
        #endregion

        #endregion
    }
}
