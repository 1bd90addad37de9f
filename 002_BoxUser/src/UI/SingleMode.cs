/*
 * Hosts the connection window: the lower frame swaps between a remote (WAN) page and a
 * local-network (LAN) page, and the tab buttons highlight whichever page is shown. The constructor
 * fills those pages' device ID and password boxes from the loaded user XML. Window_Loaded then
 * creates the shared Init.MainCom object before selecting remote mode, so MainCom exists before
 * the restart link uses it. Closing the window opens a new StartWindow unless IsReallyExit was
 * cleared first.
 */
using static BoxUser.Business.XNetComm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using XNetClient;

namespace BoxUser.UI
{
    /// <summary>
    /// SingleMode.xaml 的交互逻辑
    /// </summary>
    public partial class SingleMode : Window
    {
        /// <summary>
        /// Both pages are created once with the window and reused, so values typed into one page
        /// survive switching modes.
        /// </summary>
        public UI.Connect.CNetLan cnetLan = new Connect.CNetLan();
        public Connect.CNetWan cnetWan = new Connect.CNetWan();
        private int selectMode;//0未选择，1广域网模式=》远程连接，2局域网模式
        /// <summary>
        /// Set in the constructor, so it refers to the most recently constructed window.
        /// </summary>
        public static SingleMode WinSelf;

        /// <summary>
        /// Any value other than 1, including 0, shows the LAN page; the shown page's button gets
        /// the highlight brush and the other returns to the #EFEFEF background it has in the XAML.
        /// </summary>
        public int SelsectMode
        {
            get { return selectMode; }
            set
            {
                selectMode = value;
                if (value==1)
                {
                    setMenuPage.Content = cnetWan;
                    btnWanMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    btnLanMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                }
                else
                {
                    setMenuPage.Content = cnetLan;
                    btnWanMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnLanMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                }
            }
        }
        /// <summary>
        /// 初始化配置文件参数
        /// </summary>
        private void SoftConfigDocInit()
        {
            // Each node is read in its own try, because a missing node makes InnerText throw on the
            // null result. Only that one field is blanked, so a file with WAN entries but no LAN
            // section still fills both WAN boxes.
            XmlDocument doc = BasePublicLib.Data.ParamLoad.Init.UserXmlDoc;

            try
            {
                cnetWan.boxDevID.DeviceID = doc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerText;
            }
            catch
            {
               cnetWan.boxDevID.DeviceID = "";
            }
            try
            {
                cnetWan.tbxDevPwd.Text = doc.SelectSingleNode("/NoteInfo/Load/WAN/DevPassWord").InnerText;
            }
            catch
            {
                cnetWan.tbxDevPwd.Text = "";
            }
            try
            {
                cnetLan.boxDevID.DeviceID = doc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceID").InnerText;
            }
            catch
            {
                cnetLan.boxDevID.DeviceID = "";
            }
        }
        /// <summary>
        /// Code that closes this window to go somewhere else can set this to false first, so
        /// Window_Closing does not open StartWindow.
        /// </summary>
        public bool IsReallyExit = true;
        
        public SingleMode()
        {
            InitializeComponent();
            WinSelf = this;
            SoftConfigDocInit();
            LanguangeHint();
        }
        /// <summary>
        /// 界面英语
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                btnWanMode.Content = "远程连接";
                btnLanMode.Content = "局域网连接";
                lbxnetRefush.Content = "重启Xnet服务";
            }
            else
            {
                btnWanMode.Content = "Remote Mode";
                btnLanMode.Content = "Lan Mode";
                lbxnetRefush.Content = "Restart Xnet Service";
            }
        }
        #region 窗口加载-关闭事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Init.MainCom=new XNet();
                // Runs only after MainCom is created; if the XNet constructor throws, this is
                // skipped and the frame stays empty.
                SelsectMode = 1;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
        #endregion
        #region 窗口标题栏按钮事件
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rect = sender as Rectangle;
            // Dispatches on the x:Name of the clicked rectangle, so the names in the XAML must
            // match these cases.
            switch (rect.Name)
            {
                case "recMinWin":
                    WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                    }
                    break;
                case "recCloseWin":
                    Close();

                    break;
                default:
                    break;
            }
        }
        private void GridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so the exception is
                // swallowed.
                this.DragMove();
            }
            catch
            { }

        }
        #endregion

        private void BtnWanMode_Click(object sender, RoutedEventArgs e)
        {
            SelsectMode = 1;
        }

        private void BtnLanMode_Click(object sender, RoutedEventArgs e)
        {
            SelsectMode = 2;
        }

        private void RecXnetRefush_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any failure, including MainCom never having been created, is shown to the user
                // as a message.
                Init.MainCom.ReSetServer(false);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsReallyExit)
            {
                StartWindow win = new StartWindow();
                win.Show();
            }
        }
    }
}
