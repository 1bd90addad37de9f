/*
 * Hosts two sub-pages in one frame and switches between them: the system run-information table and
 * the device connection-flag table. Setting SelectPage builds a new instance of the chosen
 * sub-page, puts it in the frame and highlights its button while greying the other. The
 * constructor selects page 1 first and then applies English button text when the language is not
 * Chinese.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoxV2_02.Business;
using XNetClient;
namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S05SysInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S05SysInfo : Page
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new page overwrites it.
        /// </summary>
        public static S05SysInfo WinSelf;
        private int _selectPage;
        public int SelectPage
        {
            get { return this._selectPage; }
            // Any value other than 1 shows the flags page, so 0 and 2 both land there. A new
            // sub-page is created on every set, so its constructor reloads its row list and its
            // visibility handler starts a new read.
            set
            {
                this._selectPage = value;
                if (value == 1)
                {
                    s05Z1SysinfoGrid = new S05z1SysinfoGrid();
                    this.setMenuPage.Content = this.s05Z1SysinfoGrid;
                    this.btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    this.btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                }
                else
                {
                    s05Z2SysDevFlag = new S05z2SysDevFlag();
                    this.setMenuPage.Content = this.s05Z2SysDevFlag;
                    this.btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    this.btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                }
            }
        }
        private void LanguangeHint()
        {
            if (!MLanguage.IsChinese)
            {
                btnSysRunInfo.Content = "System running information";
                btnComDevFlag.Content = "Device connection Flag";
            }
        }
        public S05z1SysinfoGrid s05Z1SysinfoGrid = new S05z1SysinfoGrid();
        public S05z2SysDevFlag s05Z2SysDevFlag = new S05z2SysDevFlag();
        public S05SysInfo()
        {
            InitializeComponent();
            WinSelf = this;
            SelectPage = 1;
            LanguangeHint();
        }

        private void BtnSysRunInfo_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 1;
        }

        private void BtnComDevFlag_Click(object sender, RoutedEventArgs e)
        {
            SelectPage = 2;
        }
    }
}
