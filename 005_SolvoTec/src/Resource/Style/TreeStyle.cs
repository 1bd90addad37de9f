/*
 * CustomPanel is a StackPanel that, after its normal rendering, draws vertical guide lines at x =
 * Offset beside its TreeViewItem children. ItemViewModel is a plain node for hierarchical tree
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolvoTec.Resource.Style
{
    class TreeStyle
    {
        public TreeStyle()
        {
        }
    }
    /// <summary>
    /// Holds a display name and a child list; Children is null until assigned.
    /// </summary>
    public class ItemViewModel
    {
        public string Name { get; set; }
        public System.Collections.Generic.IList<ItemViewModel> Children { get; set; }
    }
    public class CustomPanel : StackPanel
    {
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(Brush), typeof(CustomPanel),
                new PropertyMetadata(null, (o, e) => { (o as Panel).InvalidateVisual(); }));

        /// <summary>
        /// Changing the brush, the thickness or the offset invalidates the visual, so OnRender draws
        /// the lines again.
        /// </summary>
        public static readonly DependencyProperty LineThinessProperty =
            DependencyProperty.Register("LineThiness", typeof(double), typeof(CustomPanel),
                new PropertyMetadata(0d, (o, e) => { (o as Panel).InvalidateVisual(); }));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(double), typeof(CustomPanel),
                new PropertyMetadata(0d, (o, e) => { (o as Panel).InvalidateVisual(); }));

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return base.ArrangeOverride(arrangeSize);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// Every child except the last gets a line over its full height, starting at its top
        /// translated into panel coordinates. The last child's line is shorter. It ends halfway
        /// down when the child is collapsed or has no items, and otherwise at height / (item count +
        /// 1) / 2, the middle of its header row, so a height of 100 with 4 items ends 10 below its
        /// top. Children are cast with as,
        /// so each one must be a TreeViewItem for TranslatePoint to be reached.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (this.Children.Count > 0)
            {
                TreeViewItem item;
                Point position;

                Pen pen = new Pen(LineBrush, LineThiness);
                Point start = new Point(Offset, 0);
                Point end = new Point(Offset, 0);
                for (int i = 0; i < this.Children.Count - 1; i++)
                {
                    item = this.Children[i] as TreeViewItem;
                    position = item.TranslatePoint(new Point(), this);
                    start.Y = position.Y;
                    end.Y = position.Y + item.RenderSize.Height;
                    dc.DrawLine(pen, start, end);
                }

                item = this.Children[this.Children.Count - 1] as TreeViewItem;
                position = item.TranslatePoint(new Point(), this);
                start.Y = position.Y;
                if (!item.IsExpanded || item.Items == null || item.Items.Count < 1)
                    end.Y = position.Y + item.RenderSize.Height / 2;
                else
                    end.Y = position.Y + item.RenderSize.Height / (item.Items.Count + 1) / 2;
                dc.DrawLine(pen, start, end);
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
    }
}
