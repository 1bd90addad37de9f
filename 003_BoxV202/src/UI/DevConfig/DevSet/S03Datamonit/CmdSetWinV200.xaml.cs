/*
 * Picks one command setup page for a topic and shows it in a borderless window. Each constructor
 * stores the window in WinSelf and builds one page into the field that matches its argument type.
 * For MTopic the page also depends on the service type, VersionInfo and SoftVersion3. Nothing is
 * displayed until the window loads: Window_Loaded reads SoftVersion1 and puts one of those fields
 * into the setMenuPage frame. A page only appears when the constructor filled the field that the
 * Loaded branch reads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business;
using static BoxV2_02.Business.GlbObj;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.S01DevTopicList;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// 此处用于 新版指令配置7月21日
    /// </summary>
    public partial class CmdSetWinV200 : Window
    {
        /// <summary>
        /// Points at the most recently constructed window, since every constructor overwrites it.
        /// </summary>
        public static CmdSetWinV200 WinSelf;

        public Page cmdSetPage;
        public ALiCmdSet AlicmdSetPage;
        public OldCmdSet oldcmdSet;
        public NornedorCmdsetPage BljcmdSetPage;
        public WriteObjPage wObjPage;
        /// <summary>
        /// Only the two write-page constructors set this, and Window_Loaded checks it to show
        /// wObjPage instead of the normal command page.
        /// </summary>
        public bool IsMdfyWObj = false;
        public CmdSetWinV200(MTopic mTopic)
        {
            InitializeComponent();
            WinSelf = this;
            // The Aliyun page is used when VersionInfo is at least ALiyun and the service type is
            // "1". Window_Loaded repeats this exact test to pick AlicmdSetPage, so both places
            // must change together.
            if(GlbObj.Init.VersionInfo >= GlbObj.EVersonInfo.ALiyun && MqttDoc.Init.ServiceType == "1")//修改为 ALi专用页面
                AlicmdSetPage = new ALiCmdSet(mTopic);
            else
            {
                // SoftVersion3 in [2000, 3000) selects CaltatiaCmdPage, so 2500 gets it while 1999 and
                // 3000 fall through to CmdSetPage.
                if(2000 <= GlbObj.Init.SoftVersion3 && GlbObj.Init.SoftVersion3 < 3000)
                    cmdSetPage = new CaltatiaCmdPage(mTopic);
                else
                    cmdSetPage = new CmdSetPage(mTopic);
            }
        }


        /// <summary>
        /// Makes the same choice as the single-argument constructor, but passes a literal true to
        /// whichever page it creates, whatever IsChange holds.
        /// </summary>
        public CmdSetWinV200(MTopic mTopic,bool IsChange)
        {
            InitializeComponent();
            WinSelf = this;
            if (GlbObj.Init.VersionInfo >= GlbObj.EVersonInfo.ALiyun && MqttDoc.Init.ServiceType == "1")//修改为 ALi专用页面
                AlicmdSetPage = new ALiCmdSet(mTopic,true);//只有 alibba
            else
            {
                if (2000 <= GlbObj.Init.SoftVersion3 && GlbObj.Init.SoftVersion3 < 3000)
                    cmdSetPage = new CaltatiaCmdPage(mTopic,true);
                else
                    cmdSetPage = new CmdSetPage(mTopic,true);
            }
        }

        //增加修改写指令的页面N02  无第字段管理
        public CmdSetWinV200(MTopic mTopic,bool IsAdd,bool IsWrite)
        {
            InitializeComponent();
            WinSelf = this;
            // Makes Window_Loaded show wObjPage whenever SoftVersion1 is 2.
            IsMdfyWObj = true;
            wObjPage = new WriteObjPage(mTopic);
        }
        public CmdSetWinV200(WOrder wTopic,bool IsChange)
        {
            InitializeComponent();
            WinSelf = this;
            IsMdfyWObj = true;
            wObjPage = new WriteObjPage(wTopic);
        }

        //之前通用方案的 命令关系的页面
        public CmdSetWinV200(OldTopic oldTopic)
        {
            InitializeComponent();
            WinSelf = this;
            oldcmdSet = new OldCmdSet(oldTopic);
        }
        public CmdSetWinV200(OldTopic oldTopic,bool Ismodyfy)
        {
            InitializeComponent();
            WinSelf = this;
            oldcmdSet = new OldCmdSet(oldTopic,true);
        }
        //专用页面2020年7月23日
        public CmdSetWinV200(NornedorMTopic mTopic)
        {
            InitializeComponent();
            WinSelf = this;
            BljcmdSetPage = new NornedorCmdsetPage(mTopic);
        }
        public CmdSetWinV200(NornedorMTopic mTopic,bool IsChange)
        {
            InitializeComponent();
            WinSelf = this;
            BljcmdSetPage = new NornedorCmdsetPage(mTopic,true);
        }
        /// <summary>
        /// Firmware 1.0 gets the old page at 802x424, 2 gets the write or normal page at the XAML
        /// size, and 1000 gets the Nornedor page at 862x402. The three tests on SoftVersion1
        /// exclude each other, so at most one branch sets the content.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                this.Width = 802;   this.Height = 424;
                setMenuPage.Content = oldcmdSet;
            }
            if(GlbObj.Init.SoftVersion1 == 2)
            {
                if (IsMdfyWObj)
                {
                    setMenuPage.Content = wObjPage;
                }
                else
                {
                    if (GlbObj.Init.VersionInfo >= GlbObj.EVersonInfo.ALiyun && MqttDoc.Init.ServiceType == "1")
                        setMenuPage.Content = AlicmdSetPage;
                    else
                        setMenuPage.Content = cmdSetPage;
                }
            }
            if(GlbObj.Init.SoftVersion1 == 1000)//专用协议
            {
                this.Width = 862; this.Height = 402;
                setMenuPage.Content = BljcmdSetPage;
            }
            // Replaces the XAML title with text from MLanguage.Switch, given the Chinese and
            // English wording.
            Title = MLanguage.Switch("指令配置", "Order Config");
        }
        

        /// <summary>
        /// Branches on the Name of the clicked Rectangle, and a name without a case leaves the
        /// window unchanged. The maximize case toggles between Maximized and Normal.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = System.Windows.WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                        this.WindowState = System.Windows.WindowState.Normal;
                    else
                        this.WindowState = System.Windows.WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;

            }
        }


        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed, so the exception is swallowed and the click just does nothing.
                this.DragMove();
            }
            catch { }
        }
    }
}
