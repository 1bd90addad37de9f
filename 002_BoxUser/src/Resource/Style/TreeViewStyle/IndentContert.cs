/*
 * Value converters for tree and calendar templates. One turns a TreeViewItem's nesting depth into
 * a left margin; the others map a bool or a Visibility to a Visibility, or a calendar day button
 * to a text brush. All are one-way, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BoxUser.Resource.Style.TreeViewStyle
{
    public class IndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double step = 10;
            double offset = 0;

            // The walk climbs visual parents until it meets a TreeView or runs out of parents,
            // adding 10 for each TreeViewItem it passes. The starting item is not counted, so a
            // top-level item gets 0, its child 10 and a grandchild 20.
            UIElement uiE = value as TreeViewItem;
            while (uiE != null && !(uiE is TreeView))
            {
                uiE = (UIElement)VisualTreeHelper.GetParent(uiE);
                if (uiE != null && uiE.GetType() == typeof(TreeViewItem))
                    offset += step;
                //每次向上递归，如果有任何一项类型为TreeViewItem，则增加一个偏移值。
            }
            return new Thickness(offset, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Bool转成Visible
    /// </summary>
    public class BoolToVisible : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool. False maps to Collapsed rather than Hidden, so the element
            // also gives up its layout space.
            if ((bool)value)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// Visible转成相反的值
    /// </summary>
    public class VisibleToReverse : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps to Collapsed; both Hidden and Collapsed map to Visible.
            if ((Visibility)value == Visibility.Visible)
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 将日历转换为不同的颜色
    /// </summary>
    public class DateConvertToColor : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Controls.Primitives.CalendarDayButton valuar = (System.Windows.Controls.Primitives.CalendarDayButton)values;


            DateTime time1 = (DateTime)valuar.DataContext;

            // The day comes from the button's DataContext, which must hold a DateTime. Saturdays
            // and Sundays get the first brush only while the button is not hovered, not selected
            // and not blacked out. Every other case gets the second brush.
            if (valuar.IsMouseOver == false && valuar.IsSelected == false && valuar.IsBlackedOut == false
                && (time1.DayOfWeek == DayOfWeek.Saturday || time1.DayOfWeek == DayOfWeek.Sunday))
                return new SolidColorBrush(Color.FromArgb(255, 255, 47, 47));
            else
                return new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
