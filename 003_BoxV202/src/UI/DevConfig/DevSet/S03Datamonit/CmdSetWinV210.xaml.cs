/*
 * Shows either the normal command page or the write command page for one topic, and two tab
 * buttons switch between them. The constructor builds both pages up front, choosing the normal one
 * by service type, VersionInfo and SoftVersion3, and then sets SelectPage to 1. The SelectPage
 * setter is the only place that swaps the frame content and recolours the buttons, and both click
 * handlers go through it. The same page objects are reused on every switch.
 */
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business;
using static BoxV2_02.Business.GlbObj;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.S01DevTopicList;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// 设置指令 2021年7月20日  增加 写指令配置
    /// </summary>
    public partial class CmdSetWinV210 : Window
    {
        /// <summary>
        /// While true, BtnComTopic does nothing, so the window cannot go back from the write page
        /// to the normal one.
        /// </summary>
        public bool IsModify = false;
        public static CmdSetWinV210 WinSelf;
        public ALiCmdSet AlicmdSetPage;
        public Page cmdSetPage;
        public WriteObjPage writeObjPage;//写指令的信息

        public CmdSetWinV210(MTopic mTopic)
        {
            InitializeComponent();
            WinSelf = this;
            if (GlbObj.Init.VersionInfo >= GlbObj.EVersonInfo.ALiyun && MqttDoc.Init.ServiceType == "1")//修改为 ALi专用页面
                AlicmdSetPage = new ALiCmdSet(mTopic);
            else
            {
                if (2000 <= GlbObj.Init.SoftVersion3 && GlbObj.Init.SoftVersion3 < 3000)
                    cmdSetPage = new CaltatiaCmdPage(mTopic);
                else
                    cmdSetPage = new CmdSetPage(mTopic);
            }
            writeObjPage = new WriteObjPage(mTopic);
            // Must come after InitializeComponent and the page creation, because the setter writes
            // setMenuPage and both buttons.
            SelectPage = 1;
        }
        private int _selectPage;
        /// <summary>
        /// Any value other than 1 lands in the write-page case, so 0 or 3 behave like 2. The active
        /// button gets #BCE2F7 and the other #EFEFEF, which matches the starting colours in the
        /// XAML.
        /// </summary>
        public int SelectPage
        {
            get { return _selectPage; }
            set
            {
                _selectPage = value;
                switch (_selectPage)
                {
                    case 1:
                        // Uses the same test as the constructor, so it shows whichever of
                        // AlicmdSetPage and cmdSetPage was created.
                        if (GlbObj.Init.VersionInfo >= GlbObj.EVersonInfo.ALiyun && MqttDoc.Init.ServiceType == "1")
                            this.setMenuPage.Content = AlicmdSetPage;
                        else
                            this.setMenuPage.Content = cmdSetPage;
                        this.BtnComTopic.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                        this.BtnWOrder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                        break;
                    case 2:
                    default:
                        this.setMenuPage.Content = writeObjPage;
                        this.BtnComTopic.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                        this.BtnWOrder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                        break;
                }
            }
        }
        /// <summary>
        /// Only a non-Chinese language rewrites the title and button texts; Chinese keeps the XAML
        /// defaults.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!MLanguage.IsChinese)
            {
                Title = "Order Config";
                BtnComTopic.Content = "ComOrder Set";
                BtnWOrder.Content = "WriteOrder Set";
            }
        }


        /// <summary>
        /// Branches on the sender's Name, and unmatched names are ignored.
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
                // DragMove throws when the left button is already released, and the empty catch
                // turns that into a no-op.
                this.DragMove();
            }
            catch { }
        }

        private void BtnComTopic_Click(object sender, RoutedEventArgs e)
        {
            if (!IsModify)
            {
                SelectPage = 1;
            }
        }

        private void BtnWOrder_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 2;
        }
    }
}
