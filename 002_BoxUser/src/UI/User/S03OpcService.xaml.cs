/*
 * Shows and controls the local OPC server. A start/stop button drives OpcTask.Init. While the page
 * is visible, a background thread polls OpcTask.Init.ServerInfo every 500 ms and copies its user
 * name, running flag, counts, MQTT flag and log text onto the page. Both the click handler and the
 * poll write IsOpcStart, so the icons and buttons follow whatever the service reports on the next
 * tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BoxUser.UI.User
{
    /// <summary>
    /// S03OpcService.xaml 的交互逻辑
    /// </summary>
    public partial class S03OpcService : Page
    {
        /// <summary>
        /// Set in the constructor to the latest page instance, so other code can reach it.
        /// </summary>
        public static S03OpcService Winself;
        public S03OpcService()
        {
            InitializeComponent();
            Winself = this;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            LanguangeHint();
        }
        /// <summary>
        /// Loop condition for RfrushShowWin; clearing it when the page is hidden lets the thread
        /// end after its current sleep.
        /// </summary>
        public bool IsShow = false;
        private volatile System.Threading.Thread _pollThread;
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                IsShow = true;
                // A background thread, so it does not keep the process alive on exit.
                System.Threading.Thread t = new System.Threading.Thread(RfrushShowWin);
                t.IsBackground = true;
                _pollThread = t;
                t.Start();
            }
            else
                IsShow = false;
        }

        private void btnOpcServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsOpcStart)
                {
                    BoxUser.Business.OpcServer.OpcTask.Init.StopOpcService();
                    // The sleeps block the UI thread briefly before the flag changes; if starting
                    // or stopping throws, the flag keeps its old value and the message goes to
                    // MsgHint.Show.
                    System.Threading.Thread.Sleep(230);
                    IsOpcStart = false;
                }
                else
                {
                    BoxUser.Business.OpcServer.OpcTask.Init.StartOpcService();
                    System.Threading.Thread.Sleep(500);
                    IsOpcStart = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnserverset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BoxUser.UI.User.UserSetPage.S03Opc.OpcParamSetting win = new User.UserSetPage.S03Opc.OpcParamSetting();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        private bool _isopcstart = false;
        public bool IsOpcStart
        {
            get { return _isopcstart; }
            set
            {
                // Marshalled through the Dispatcher so that both the polling thread and the click
                // handler can set it; the backing field changes only inside the delegate.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (value)
                    {
                        icoRuning.Visibility = Visibility.Visible;
                        icoStatic.Visibility = Visibility.Hidden;
                        if (MLanguage.IsChinese)
                        {
                            btnOpcServer.Content = "停止服务";
                        }
                        else
                        {
                            btnOpcServer.Content = "Stop service";
                        }
                        // The settings button is hidden while the service runs, so the parameter
                        // window can be opened only while it is stopped.
                        btnserverset.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        icoRuning.Visibility = Visibility.Hidden;
                        icoStatic.Visibility = Visibility.Visible;
                        if (MLanguage.IsChinese)
                        {
                            btnOpcServer.Content = "启动服务";
                        }
                        else
                        {
                            btnOpcServer.Content = "Start service";
                        }
                        btnserverset.Visibility = Visibility.Visible;
                        // The connection dot is hidden on stop; the poll shows it again only while
                        // IsHandShark and MqttConnect are both true.
                        epsConnect.Visibility = Visibility.Hidden;
                    }
                    _isopcstart = value;
                }));
            }
        }
        private String UserNameShow = "";
        private void LanguangeHint()
        {
            // The Chinese texts come from the XAML, so only the English branch assigns content.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                lbuserinfo.Content = "UserInfo：";
                lbtitle.Content = "OPC Server Info";
                lbrunstatue.Content = "RunStatue：";
                lbopclt.Content = "Opc Client：";
                lbdataserver.Content = "DataServer :";
                lbdataserver.Content = "DataServer •\r\nConnStatus •";
                btnserverset.Content = "More Setting";
                lbruninfo.Content = "OPC Server Run Info";
                lbboxnum.Content = "Box Number";
            }
        }
        private void RfrushShowWin()
        {
            bool lastrun = false;
            while (IsShow && System.Threading.Thread.CurrentThread == _pollThread)
            {
                // A failure in one tick is caught and reported, so one bad read does not end the
                // polling loop.
                try
                {
                    // The whole update runs on the UI thread; the sleep below stays outside it so
                    // the UI is not blocked between ticks.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        UserNameShow = BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.UserName;
                        lbOpcName.Content = UserNameShow;
                        IsOpcStart = BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.IsRuning;
                        if (BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.IsHandShark)
                        {
                            lastrun = true;
                            lbBoxCount.Content = BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.BoxNum;
                            lbOpcCount.Content = BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.ClientNum;
                            if (BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.MqttConnect)
                                epsConnect.Visibility = Visibility.Visible;
                            else
                                epsConnect.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            lbBoxCount.Content = "-----";
                            lbOpcCount.Content = "-----";
                            // lastrun logs a disconnect once per transition. If IsHandShark is
                            // true on one tick and false on the next, one line is appended; later
                            // false ticks add nothing until it is true again. An empty log gets no
                            // line.
                            if (lastrun&&!string.IsNullOrEmpty(tbxOpcLog.Text))
                                tbxOpcLog.AppendText(DateTime.Now.ToString("MM-dd HH:mm:ss") + " : OpcServer断开连接!");
                            lastrun = false;
                        }
                        if (BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.IsRuning)
                        {
                            // Replaces the whole log with ShowMsgStr, so while the server runs, a
                            // line appended above is overwritten on the next tick.
                            tbxOpcLog.Text = BoxUser.Business.OpcServer.OpcTask.Init.ServerInfo.ShowMsgStr;
                        }
                    }));
                }
                catch (Exception ex)
                { MsgHint.Show(MLanguage.Switch("Opc界面刷新异常：","Opc interface refresh exception:") + ex.Message); }
                System.Threading.Thread.Sleep(500);
            }
        }
    }
}
