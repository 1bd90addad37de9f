/*
 * Shows one centred notice that the changes take effect after the device restarts, with the
 * Chinese or English text picked through MLanguage.Switch.
 */
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S04Restart.xaml 的交互逻辑
    /// </summary>
    public partial class S04Restart : Page
    {
        public S04Restart()
        {
            InitializeComponent();
            lbtitle.Content= MLanguage.Switch("ABox重启生效", "ABox restart takes effect");
        }
    }
}
