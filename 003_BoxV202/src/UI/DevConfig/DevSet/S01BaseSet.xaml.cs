/*
 * Runs a four-step wizard inside one frame. The ConnectStep setter swaps the hosted page and shows
 * or hides the Back, Restart and Other Mode buttons. Back and Next first let the current page save
 * its entries and prepare the page being moved to, then change the step by one. The four step
 * pages are created in Page_Loaded, so the setter and the click handlers depend on that having
 * run. Restart sends the shared configuration document, may check a busy register, asks the device
 * to restart, then replaces the connection object and closes the config window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business;
using BoxV2_02.UI.DevConfig.DevSet.S01NetSet;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.UI.DevConfig.DevSet
{
    /// <summary>
    /// Interaction logic for S01BaseSet.xaml
    /// </summary>
    public partial class S01BaseSet : Page
    {
        /// <summary>
        /// The step pages live as long as this page, so entries typed in one step survive moving
        /// back and forth; they stay null until Page_Loaded runs.
        /// </summary>
        public S01WorkMode s01WorkMode;
        public S02WanParam s02WanParam;
        public S03LocalParam s03LocalParam;
        public S04Restart s04Restart;

        private short _connectstep;
        /// <summary>
        /// 当前设置步骤
        /// </summary>
        public short ConnectStep
        {
            get { return _connectstep; }
            set
            {
                _connectstep = value;
                // Only step 1 sets all three optional buttons; the other steps change only some of
                // them, so visibility also depends on the step moved from, e.g. going from 4 back
                // to 3 hides Restart again.
                switch (value)
                {
                    case 1://显示工作模式
                        {
                            setMenuPageContent.Content = s01WorkMode;
                            btnBack.Visibility = Visibility.Hidden;

                            btnRestart.Visibility = Visibility.Hidden;
                            btnOtherMode.Visibility = Visibility.Hidden;
                        }
                        break;
                    case 2://上网参数
                        setMenuPageContent.Content = s02WanParam;
                        btnBack.Visibility = Visibility.Visible;
                        break;
                    case 3://本机参数
                        setMenuPageContent.Content = s03LocalParam;
                        btnRestart.Visibility = Visibility.Hidden;
                        break;
                    case 4://重启
                        setMenuPageContent.Content = s04Restart;
                        btnRestart.Visibility = Visibility.Visible;
                        // Other Mode appears only when VersionInfo is at least 14 and the
                        // configuration's Priority is anything other than "0".
                        if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_2_0)
                            if (Business.ConfigDoc.DevConfig.Configdoc.Init.Priority != "0")
                                btnOtherMode.Visibility = Visibility.Visible;

                        break;
                    // Any value outside 1 to 4 re-enters this setter once with step 1.
                    default:
                        ConnectStep = 1;
                        break;
                }
            }

        }

        /// <summary>
        /// 语言提示
        /// </summary>
        private void LanguangeHint()
        {
            // Captions are set only from the constructor, so a later language switch does not
            // relabel these buttons.
            if (MLanguage.IsChinese)
            {
                btnExtendSet.Content = "高级设置";
                btnBack.Content = "返回";
                btnNext.Content = "下一步";
                btnRestart.Content = "重启";
                btnOtherMode.Content = "其它模式";
            }
            else
            {
                btnExtendSet.Content = "Advance";
                btnBack.Content = "Back";
                btnNext.Content = "Next";
                btnRestart.Content = "Restart";
                btnOtherMode.Content = "Other Mode";
            }
        }

        public S01BaseSet()
        {
            InitializeComponent();
            LanguangeHint();//语言

        }



        /// <summary>
        /// The pages are rebuilt on every Loaded event, which drops earlier entries if the page is
        /// loaded again; step 1 is set last so the frame hosts the new instance.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            s01WorkMode = new S01WorkMode();
            s02WanParam = new S02WanParam();
            s03LocalParam = new S03LocalParam();
            s04Restart = new S04Restart();
            ConnectStep = 1;


        }
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Before stepping back, the current page stores its entries and the page being
                // returned to redraws from the stored parameters; at step 1 nothing is stored and
                // the step stays 1.
                switch (ConnectStep)
                {
                    case 2:

                        s02WanParam.RefreshSetParam();
                        break;
                    case 3:
                        s03LocalParam.RefreshSetParam();//保存参数

                        s02WanParam.InitWinShow();
                        break;
                    case 4:
                        s03LocalParam.InitWinShow();
                        break;
                }

                if (ConnectStep > 1)
                {
                    ConnectStep--;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Next stores the current step's entries and prepares the next page's display; at
                // step 4 nothing runs and the step stays 4. Any exception here skips the step
                // change and is shown as a message.
                switch (ConnectStep)
                {
                    case 1:
                        //显示连接参数                
                        s02WanParam.InitWinShow();
                        break;
                    case 2:
                        s02WanParam.RefreshSetParam();//保存参数

                        s03LocalParam.InitWinShow();
                        break;
                    case 3:
                        s03LocalParam.RefreshSetParam();//保存参数
                        break;
                }

                if (ConnectStep < 4)
                {
                    ConnectStep++;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            if (MsgHint.Show(MLanguage.Switch("重启后设备上网方式会生效，\r\n请确认是否重启设备", "The Internet access mode of the device will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
            {
                try
                {
                    // The configuration is sent before the busy check, so a busy device still
                    // receives it while the restart is skipped.
                    Business.ConfigDoc.DevConfig.Configdoc.Init.SendJsonObject();

                    // The busy register is read only for these SoftVersion1 values, through the
                    // device ID when remote; a value of 1 throws, skipping restart and close.
                    if ( GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000) {//ABox2.0寄存器模拟方式检查

                        ushort[] ret = new ushort[1];
                        if (GlbObj.Init.IsRemote)
                        {
                            XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetClient.XNetRegs.regAboxBusy, 30, ret);
                            if (ret[0] == 1) throw new Exception("ABox正在写配置文件，请稍后操作！");


                        }
                        else
                        {

                            XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.regAboxBusy, 30, ret);
                            if (ret[0] == 1) throw new Exception("ABox正在写配置文件，请稍后操作！");
                        }
                    }

                    try
                    {
                        // A failed restart command is ignored, so success is reported anyway.
                        AboxCmd20.Init.RestartAbox(1500);
                    }
                    catch { }

                    MsgHint.Show(MLanguage.Switch("保存成功", "Save successfully"), 1000);

                    // Each step swallows its own error, so the old connection is replaced and the
                    // window still closes.
                    try { if (XNetComm.Init.MainCom != null) XNetComm.Init.MainCom.CloseXNet(); } catch { }
                    try{XNetComm.Init.MainCom = new XNetClient.XNet();}catch { }
                    ConfigView.Winself.Close();
                }
                catch (Exception ex)
                {
                    // On failure the connection is recreated and the window stays open for another
                    // attempt.
                    XNetComm.Init.ReCreatXnet();
                     MsgHint.Show( ex.Message);
                }
            }
        }

        private void BtnExtendSet_Click(object sender, RoutedEventArgs e)
        {
            // Advanced settings open modally and block this wizard until closed.
            S10NetParam s10 = new S10NetParam();
            s10.ShowDialog();
        }

        private void btnOtherMode_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the work mode step, hiding Back, Restart and Other Mode while the other
            // pages keep their entries.
            ConnectStep = 1;
        }

    }
}
