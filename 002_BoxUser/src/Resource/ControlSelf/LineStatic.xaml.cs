/*
 * A user control holding an empty horizontal StackPanel, with no code beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BoxUser.Resource.ControlSelf
{
    /// <summary>
    /// LineStatic.xaml 的交互逻辑
    /// </summary>
    public partial class LineStatic : UserControl
    {
        public LineStatic()
        {
            this.InitializeComponent();
        }
    }
}
