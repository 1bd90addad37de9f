/*
 * Starts a remote-desktop session to the panel, using the password from the text box on port 5900.
 * For remote sessions, frp is first started in VNC mode, and the password is stored in the user's
 * device record (in its Version field) and saved. The main window is hidden while the session
 * runs, and VncClosing shows it again and stops the session.
 */
using BoxV2_02.Business;
using static BoxV2_02.Business.GlbObj;
using BoxV2_02.UI.MsgWin;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.Hmi.HmiV1
{
    /// <summary>
    /// VncPage.xaml 的交互逻辑
    /// </summary>
    public partial class VncPage : Page
    {
        public VncPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved password is offered only for remote sessions that have a user device
            // record; otherwise the box starts empty.
            if (Init.IsRemote && HmiWinV1.Winself.HmiDevObj.UserDevObj != null)
            {

                ebxpassword.Text = HmiWinV1.Winself.HmiDevObj.UserDevObj.Version;

            }
            else
            {
                ebxpassword.Text = "";
            }
        }

        private void btnVncStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Init.IsRemote)
                {
                    // frp is started in VNC mode, then a 1.5-second wait runs before the VNC
                    // request is sent.
                    HmiCommV1.Init.HmiCommObj.StratFrp(HmiCommV1.FrpAppPath, "VNC");
                    System.Threading.Thread.Sleep(1500);
                }
                
                HmiCommV1.Init.HmiCommObj.StartDevVnc(5900, ebxpassword.Text);
                HmiCommV1.Init.HmiCommObj.VncClosed -= VncClosing;
                HmiCommV1.Init.HmiCommObj.VncClosed += VncClosing;
                if (Init.IsRemote && HmiWinV1.Winself.HmiDevObj.UserDevObj != null)
                {

                    // The password typed in is written back to the Version field and saved, so it
                    // appears again on the next load.
                    HmiWinV1.Winself.HmiDevObj.UserDevObj.Version = ebxpassword.Text;
                    UserDoc.Init.SaveUserInfoXml();
                }
                // The main window stays hidden until VncClosing runs.
                HmiWinV1.Winself.Hide();
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }
        }
        private void VncClosing(object sender, EventArgs e)
        {
            try
            {
                HmiCommV1.Init.HmiCommObj.VncClosed -= VncClosing;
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
