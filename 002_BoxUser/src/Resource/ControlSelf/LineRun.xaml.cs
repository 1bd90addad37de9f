/*
 * A user control that lays out five rectangles in a horizontal StackPanel; its code loads the
 * markup and keeps a flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace BoxUser.Resource.ControlSelf
{
    /// <summary>
    /// LineRun.xaml 的交互逻辑
    /// </summary>
    public partial class LineRun : UserControl
    {
        public LineRun()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// IsActvie only stores the value and raises no change notification.
        /// </summary>
        private bool _isactvie;
        public bool IsActvie
        {
            get
            {
                return this._isactvie;
            }
            set
            {
                this._isactvie = value;
            }
        }
    }
}
