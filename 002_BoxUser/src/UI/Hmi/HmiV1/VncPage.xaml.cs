/*
 * Starts a VNC session to the device. In remote mode, the password is prefilled from
 * UserDevObj.Version, frp is started in "VNC" mode first, and the password is saved back after VNC
 * starts. The main window is hidden during the session, and VncClosing brings it back and stops
 * VNC.
 */
using BoxUser.Business;
using BoxUser.Resource.Style;
using HmiCommunication;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.UI.Hmi.HmiV1
{
    /// <summary>
    /// VncPage.xaml 的交互逻辑
    /// </summary>
    public partial class VncPage : Page
    {
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                tbxtitle.Text = "VNC应用";
                lbinputpwd.Content = "输入VNC密码：";
                btnVncStart.Content = "启动VNC";
            }
            else
            {
                tbxtitle.Text = "VNCapplications";
                lbinputpwd.Content = "VNC password：";
                btnVncStart.Content = "Start VNC";
            }
        }

        public VncPage()
        {
            InitializeComponent();
        }

        #region START
        /// <summary>
        /// Only remote mode with a UserDevObj prefills the password. Every other case starts empty.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (Business.GlbObj.Init.IsRemote)
            {
                if (HmiWinV1.Winself.HmiDevObj.UserDevObj != null)
                {
                    ebxpassword.Text = HmiWinV1.Winself.HmiDevObj.UserDevObj.Version;
                }
                else
                {
                    ebxpassword.Text = "";
                }
            }
            else
            {
                ebxpassword.Text = "";
            }
            LanguangeHint();
        }
        private void btnVncStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ebxpassword.Text == "")
                {
                    MsgHint.Show(MLanguage.Switch("密码不能为空", "The password cannot be empty")); return;
                }
                if (Business.GlbObj.Init.IsRemote)
                {
                    HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VNC");
                    // Blocks the UI thread for 1.5 s so the frp mapping is up before VNC starts.
                    System.Threading.Thread.Sleep(1500);//开启内网映射，睡1.5s更新
                }
                // Uses fixed port 5900. The VncClosed handler is attached only after this call
                // returns.
                HmiCommV1.Init.HmiCommObj.StartDevVnc(5900, ebxpassword.Text);
                HmiCommV1.Init.HmiCommObj.VncClosed -= new EventHandler<EventArgs>(VncClosing);
                HmiCommV1.Init.HmiCommObj.VncClosed += new EventHandler<EventArgs>(VncClosing);
                if (Business.GlbObj.Init.IsRemote)
                {
                    if (HmiWinV1.Winself.HmiDevObj.UserDevObj != null)
                    {
                        // Stores the password in UserDevObj.Version and saves it, so the next load
                        // prefills the same value.
                        HmiWinV1.Winself.HmiDevObj.UserDevObj.Version = ebxpassword.Text;
                        BoxUser.Business.UserDoc.Init.SaveUserInfoXml();//保存上次的用户数据信息
                    }
                }
                HmiWinV1.Winself.Hide();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Shows the window before stopping VNC, so the window comes back even if StopVncFun
        /// throws.
        /// </summary>
        private void VncClosing(object sender, EventArgs e)
        {
            try
            {
                HmiCommV1.Init.HmiCommObj.VncClosed -= new EventHandler<EventArgs>(VncClosing);
                HmiWinV1.Winself.Show();
                HmiCommV1.Init.StopVncFun();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
