/*
 * Code-behind for a control that shows five small gray bars in a row; it loads the XAML and holds
 * a flag.
 */
using System.Windows.Controls;

namespace BoxV2_02.Resource.ControlSelf
{
    /// <summary>
    /// LineRun.xaml 的交互逻辑
    /// </summary>
    public partial class LineRun : UserControl
    {
        #region 变量
        private bool _isactvie;
        #endregion

        #region 构造函数
        public LineRun()
        {
            InitializeComponent();
        }
        #endregion

        #region 属性
        /// <summary>
        /// A plain flag that raises no change notification; nothing in this class reads it.
        /// </summary>
        public bool IsActvie
        {
            get { return _isactvie; }
            set { _isactvie = value; }
        }
        #endregion
    }
}
