/*
 * StackPanel for tree items that draws a vertical connector line beside its children while
 * rendering. StackPanel does the layout; OnRender then reads each child's position and height
 * after arrange and draws at the x given by Offset, using LineBrush and LineThiness.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoxV2_02.Resource.Style
{
    /// <summary>
    /// 绘制连接线展开的Style类
    /// </summary>
    public class CustomPanel : StackPanel
    {
        /// <summary>
        /// Both layout overrides only defer to StackPanel.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Each child is cast to TreeViewItem and used without a null check, so the panel needs
            // TreeViewItem children.
            if (this.Children.Count > 0)
            {
                Pen pen = new Pen(LineBrush, LineThiness);
                Point lineStarter = new Point(Offset, 0), lineEnd = new Point(Offset, 0);
                // Each child except the last gets a line over its full rendered height, so the
                // segments join into one continuous line down the panel.
                for (int i = 0; i < this.Children.Count - 1; i++)
                {
                    TreeViewItem item = this.Children[i] as TreeViewItem;
                    Point point = item.TranslatePoint(new Point(), this);
                    lineStarter.Y = point.Y;
                    lineEnd.Y = point.Y + item.RenderSize.Height;
                    dc.DrawLine(pen, lineStarter, lineEnd);
                }
                TreeViewItem lastItem = this.Children[this.Children.Count - 1] as TreeViewItem;
                Point lPoint = lastItem.TranslatePoint(new Point(), this);
                lineStarter.Y = lPoint.Y;
                // The last segment stops partway so that it ends beside the item's own row. A
                // collapsed item 20 high ends at 10, while an expanded item 80 high with 3
                // children and its header row ends at 80 / 4 / 2 = 10.
                if (lastItem.IsExpanded && (object)lastItem.Items != null && lastItem.Items.Count >= 1)
                {
                    lineEnd.Y = lPoint.Y + lastItem.RenderSize.Height / (lastItem.Items.Count + 1) / 2;
                }
                else
                    lineEnd.Y = lPoint.Y + lastItem.RenderSize.Height / 2;
                dc.DrawLine(pen, lineStarter, lineEnd);
            }
        }
        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        public double LineThiness
        {
            get { return (double)GetValue(LineThinessProperty); }
            set { SetValue(LineThinessProperty, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(Brush), typeof(CustomPanel),
                                        new PropertyMetadata(null,
                                                             (o, e) => (o as Panel).InvalidateVisual()));

        /// <summary>
        /// A change to LineBrush, LineThiness or Offset invalidates the visual, so OnRender draws
        /// the line again.
        /// </summary>
        public static readonly DependencyProperty LineThinessProperty =
            DependencyProperty.Register("LineThiness", typeof(double), typeof(CustomPanel),
                                        new PropertyMetadata(0.0,
                                                             (o, e) => (o as Panel).InvalidateVisual()));

        public static readonly DependencyProperty OffsetProperty =
         DependencyProperty.Register("Offset", typeof(double), typeof(CustomPanel),
                                     new PropertyMetadata(0.0,
                                                          (o, e) => (o as Panel).InvalidateVisual()));
    }
}
