/*
 * Lets the user view and change the relay server address kept in the local XNet configuration
 * file. On load, the text box is filled from GlbObj.Init.GetXNetServerAddress, and the labels
 * switch to English when the UI is not Chinese. Setting writes the text into the
 * DispatchServerName node of COMCfg.xml and then asks the live connection to reset. Default only
 * fills the text box.
 */
using BoxUser.Business;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace BoxUser.UI.MsgWin
{
    /// <summary>
    /// SetXnetDns.xaml 的交互逻辑
    /// </summary>
    public partial class SetXnetDns : Window
    {
        private string OldServerDns = "";
        public SetXnetDns()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbxSerDns.Text = GlbObj.Init.GetXNetServerAddress();
            OldServerDns = tbxSerDns.Text;

            if (!MLanguage.IsChinese)
            {
                this.Title = "Remote service";
                lbtitle.Content = "XNet Server domain name Settings";
                lbSerDns.Content = "Server address:";
                btnDefault.Content = "Default";
                btnCancel.Content = "Cancel";
                btnEnter.Content = "Setting";
            }
        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove throws when the left button is not held down, so the exception is swallowed to
        /// keep a stray click from crashing the window.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch { }
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tbxSerDns.Text != OldServerDns)
                {
                    // The file is saved before ReSetServer runs, so it already holds the new
                    // address by then. With no MainCom, the change is only written to disk.
                    string tfilepath = GlbObj.Init.PublicDocPath + @"\PELTARO\XNET\COMCfg.xml";

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(tfilepath);
                    XmlElement xele = (XmlElement) xmlDoc.SelectSingleNode("Config/RemoteCfg/DispatchServerName");
                    xele.InnerText = tbxSerDns.Text;

                    xmlDoc.Save(tfilepath);

                    if (XNetComm.Init.MainCom != null)
                        XNetComm.Init.MainCom.ReSetServer(true);
                }
                MsgHint.Show(MLanguage.Switch("设置成功", "Configuration is saved successfully"));
                Close();
            }
            catch (Exception)
            {
                // Any failure ends here and leaves the window open, for example a missing file, or
                // a missing DispatchServerName node that leaves xele null.
                MsgHint.Show(MLanguage.Switch("Xnet服务运行异常，\r\n请重新安装XinjeConfigTool","Xnet service runing exception, \r\n please reinstall PeltaroConfigTool"));
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only fills the text box; nothing is written until Setting is clicked.
                tbxSerDns.Text = "www.remote-dispatch.example";
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
