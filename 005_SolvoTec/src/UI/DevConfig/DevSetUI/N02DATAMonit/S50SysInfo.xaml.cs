using BasePublicLib.Comm;
using SolvoTec.Business;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// S50SysInfo.xaml 的交互逻辑
    /// </summary>
    public partial class S50SysInfo : Page
    {
        public S01SystemInfo sysinfopage;  //设备状态
        public S02DeviceFlag devflagpage;


        private int _selectPage = 0;

        public static S50SysInfo WinSelf;

        public S50SysInfo()
        {
            InitializeComponent();
            WinSelf = this;
            SelectPage = 1;
            LanguangeHint();
        }

        public int SelectPage
        {
            get { return _selectPage; }
            set
            {
                _selectPage = value;
                if (value == 1)
                {
                    sysinfopage = new S01SystemInfo();
                    setMenuPage.Content = sysinfopage;
                    btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                    btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                }
                else
                {
                    devflagpage = new S02DeviceFlag();
                    setMenuPage.Content = devflagpage;
                    btnSysRunInfo.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EFEFEF"));
                    btnComDevFlag.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BCE2F7"));
                }
            }
        }

        private void LanguangeHint()
        {
            if (MLanguage.IsChinese) { }
            else
            {
                btnSysRunInfo.Content = "System running information";
                btnComDevFlag.Content = "Device connection Flag";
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
