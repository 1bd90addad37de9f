/*
 * Switches the lower frame between a run-information view and a device-status view. The button for
 * the active view is given one background colour and the other button a second colour.
 */
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo.BS05SysinfoRead;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit.SolveNo
{
    /// <summary>
    /// Nornedor5SysInfo.xaml 的交互逻辑
    /// </summary>
    public partial class Nornedor5SysInfo : Page
    {

        public NornedorSysinfoGrid s05Z1SysinfoGrid = new NornedorSysinfoGrid();
        public NornedorSysDevFlag s05Z2SysDevFlag = new NornedorSysDevFlag();
        private int _selectPage;

        public Nornedor5SysInfo()
        {
            InitializeComponent();
            WinSelf = this;
            // This is set after InitializeComponent because the setter writes to setMenuPage and
            // the buttons, which exist only once the XAML is loaded.
            SelectPage = 1;      
        }

        public static Nornedor5SysInfo WinSelf;

        public int SelectPage
        {
            get { return _selectPage; }
            set
            {
                _selectPage = value;
                // Page 1 reuses the single run-info grid created with the page. Any other value
                // builds a fresh status view on each switch, so that view starts anew every time.
                if (value == 1)
                {
                    setMenuPage.Content = s05Z1SysinfoGrid;
                    // The two colours are swapped between the buttons so that the shown view's
                    // button stands out.
                    btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF76F1E0"));
                    btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAECBC7"));
                }
                else
                {
                    s05Z2SysDevFlag = new NornedorSysDevFlag();
                    setMenuPage.Content = s05Z2SysDevFlag;
                    btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFAECBC7"));
                    btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF76F1E0"));
                    
                }
            }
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
