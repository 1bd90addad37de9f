/*
 * An empty user control that only loads its XAML, which holds a blank Grid.
 */
using System.Windows.Controls;

namespace BoxV2_02.Resource.ControlSelf
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
