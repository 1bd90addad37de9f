/*
 * Edits the local OPC server's start settings kept in modules/OPCServer/OpcConfig.xml through
 * OpcConfigParam: the two local TCP ports and the start with the system.
 */
using BoxUser.Business.OpcServer;
using System;
using System.Windows;
using System.Windows.Input;

namespace BoxUser.UI.User.UserSetPage.S03Opc
{
    /// <summary>
    /// OpcParamSetting.xaml 的交互逻辑
    /// </summary>
    public partial class OpcParamSetting : Window
    {
        public OpcParamSetting()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!MLanguage.IsChinese)
            {
                this.Title = "OPC service setting";
                lbtitle.Content = "OPC service setting";
                lbComPort.Content = "Communication port:";
                lbLogPort.Content = "Log port:";
                chbxPowerBoot.Content = "Start with the system";
                btnCancel.Content = "Cancel";
                btnEnter.Content = "Save";
            }
            try
            {
                OpcConfigParam.Init.ReadConfigParam();
                nbxComPort.Text = OpcConfigParam.Init.TcpComPort.ToString();
                nbxLogPort.Text = OpcConfigParam.Init.TcpLogPort.ToString();
                chbxPowerBoot.IsChecked = OpcConfigParam.Init.IsPowerBoot;
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("读取OPC服务配置失败：", "Failed to read the OPC service configuration: ") + ex.Message);
            }
        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int comport = Convert.ToInt32(nbxComPort.Text);
                int logport = Convert.ToInt32(nbxLogPort.Text);
                if (comport < 1 || comport > 65535 || logport < 1 || logport > 65535 || comport == logport)
                    throw new Exception(MLanguage.Switch("端口设置不正确", "The port setting is invalid"));
                OpcConfigParam.Init.TcpComPort = comport;
                OpcConfigParam.Init.TcpLogPort = logport;
                OpcConfigParam.Init.IsPowerBoot = chbxPowerBoot.IsChecked == true;
                OpcConfigParam.Init.WriteConfigParam();
                MsgHint.Show(MLanguage.Switch("设置成功", "Configuration is saved successfully"));
                Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
