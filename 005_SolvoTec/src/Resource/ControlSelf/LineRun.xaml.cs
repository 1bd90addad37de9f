/*
 * Shows five small grey bars in a row; IsActvie is a plain field-backed property, so it cannot be
 * bound to and raises no change notice.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.Resource.ControlSelf
{
    /// <summary>
    /// LineRun.xaml 的交互逻辑
    /// </summary>
    public partial class LineRun: UserControl
    {
        public LineRun()
        {
            InitializeComponent();
        }

        bool _isactvie;

        public bool IsActvie
        {
            get { return _isactvie; }
            set { _isactvie = value; }
        }
    }
}
