/*
 * Draws connector lines for a tree view. CustomPanel lays out its TreeViewItem children as a
 * normal StackPanel, then paints a vertical rail at a set horizontal offset beside them. The panel
 * redraws when the offset or the line thickness changes. ItemViewModel is a plain
 * name-and-children node for hierarchical data.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BoxUser.Resource.Style
{
    class TreeStyle
    {
    }

    /// <summary>
    /// Plain tree node with a name and children of the same type; it raises no change notification.
    /// </summary>
    public class ItemViewModel
    {
        public string Name { get; set; }
        public IList<ItemViewModel> Children { get; set; }
    }


    /// <summary>
    /// 自定义StackPanel
    /// </summary>
    public class CustomPanel : StackPanel
    {
        /// <summary>
        /// Like LineThiness and Offset, a new brush invalidates the visual, so the lines are
        /// redrawn with it.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
DependencyProperty.Register(
   "LineBrush",
   typeof(Brush),
   typeof(CustomPanel),
   new PropertyMetadata(null, (o, e) =>
   {
       (o as Panel).InvalidateVisual();
   }));

        /// <summary>
        /// 重写父类方法
        /// </summary>
        /// <param name="arrangeSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Layout is left entirely to StackPanel; only OnRender adds drawing.
            return base.ArrangeOverride(arrangeSize);
        }

        /// <summary>
        /// 重写父类方法
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }


        /// <summary>
        /// 重写父类方法
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Every child must be a TreeViewItem. Each child except the last gets a vertical line
            // at x equal to Offset, from its top to its bottom in panel coordinates, so the
            // segments join into one rail.
            if (this.Children.Count > 0)
            {
                // A new pen is built on every render from the current brush and thickness.
                Pen pen = new Pen(this.LineBrush, this.LineThiness);
                //声明点
                Point start = new Point(Offset, 0);
                Point end = new Point(Offset, 0);
                //绘制竖直线条
                for (int i = 0; i < this.Children.Count - 1; i++)
                {
                    var item = this.Children[i] as TreeViewItem;
                    Point point = item.TranslatePoint(new Point(), this);
                    start.Y = point.Y;
                    end.Y = point.Y + item.RenderSize.Height;
                    dc.DrawLine(pen, start, end);
                }
                //每绘制一条竖直线条会从起点绘制到终点，所以最后一条线条需要特殊处理
                var lastitem = this.Children[this.Children.Count - 1] as TreeViewItem;
                Point lastPoint = lastitem.TranslatePoint(new Point(), this);
                start.Y = lastPoint.Y;

                // The last child's line stops partway down, ending the rail at its connector. When
                // expanded with items, its height also holds its header row, so it is divided by
                // the item count plus one and halved: height 80 with 3 items ends 10 below its top.
                // When collapsed at height 20, it ends 10 below its top.
                if (lastitem.IsExpanded && lastitem.Items != null && lastitem.Items.Count >= 1)
                {
                    end.Y = lastPoint.Y + lastitem.RenderSize.Height / (lastitem.Items.Count + 1) / 2;
                }
                else
                {
                    end.Y = lastPoint.Y + lastitem.RenderSize.Height / 2;
                }
                dc.DrawLine(pen, start, end);
            }
        }

        //绘制线条的画刷
        public Brush LineBrush
        {
            get { return (Brush)this.GetValue(LineBrushProperty); }
            set { this.SetValue(LineBrushProperty, value); }
        }

        //绘制线条的粗细
        public static readonly DependencyProperty LineThinessProperty =
            DependencyProperty.Register("LineThiness", typeof(double), typeof(CustomPanel), new PropertyMetadata(default(double), (o, e) =>
            {
                (o as Panel).InvalidateVisual();
            }));
        /// <summary>
        /// Changing the thickness invalidates the visual so the lines are redrawn at the new width;
        /// the default is 0.
        /// </summary>
        public double LineThiness
        {
            get { return (double)this.GetValue(LineThinessProperty); }
            set { this.SetValue(LineThinessProperty, value); }
        }

        //绘制线条水平偏移量
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(CustomPanel), new PropertyMetadata(default(double), (o, e) =>
            {
                (o as Panel).InvalidateVisual();
            }));
        /// <summary>
        /// Horizontal position of the rail in panel coordinates; like the thickness, a change
        /// triggers a redraw.
        /// </summary>
        public double Offset
        {
            get { return (double)this.GetValue(OffsetProperty); }
            set { this.SetValue(OffsetProperty, value); }
        }
    }
}
