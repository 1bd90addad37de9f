/*
 * Code-behind for a control with an empty horizontal StackPanel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace BoxV2_02.Resource.ControlSelf
{
    /// <summary>
    /// LineStatic.xaml 的交互逻辑
    /// </summary>
    public partial class LineStatic : UserControl
    {
        #region 变量
        #endregion

        #region 构造函数
        public LineStatic()
        {
            InitializeComponent();
        }
        #endregion
    }
}
