/*
 * Hosts an empty horizontal StackPanel; the code-behind only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.Resource.ControlSelf
{
    /// <summary>
    /// LineStatic.xaml 的交互逻辑
    /// </summary>
    public partial class LineStatic: UserControl
    {
        public LineStatic()
        {
            InitializeComponent();
        }
    }
}
