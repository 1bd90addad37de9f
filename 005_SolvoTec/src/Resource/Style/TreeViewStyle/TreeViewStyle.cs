/*
 * Value converters for tree and calendar styling, all one-way, since each ConvertBack throws.
 * IndentConverter turns a TreeViewItem's nesting depth into a left margin. BoolToVisible and
 * VisibleToReverse map to Visibility or flip it, and DateConvertToColor colors calendar day
 * buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SolvoTec.Resource.Style.TreeViewStyle
{
    public class IndentConverter: IValueConverter
    {
		/// <summary>
		/// Walks the visual parents from the item up to the enclosing TreeView and adds 10 for each
		/// TreeViewItem ancestor, not counting the item itself. An item under two parent items gets
		/// Thickness(20, 0, 0, 0).
		/// </summary>
		public object Convert(object value,Type targetType,object parameter,
			System.Globalization.CultureInfo culture)
		{
			double offset = 10;
			double left = 0;

			UIElement element = value as TreeViewItem;

			while (element != null && !(element is TreeView))
			{
				element = VisualTreeHelper.GetParent(element) as UIElement;
				if (element != null && element.GetType()==typeof(TreeViewItem))
					left += offset;
			}

			return new Thickness(left, 0, 0, 0);
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	public class BoolToVisible:IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((bool)value)
				return Visibility.Visible;
			return Visibility.Collapsed;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	/// <summary>
	/// Only Visible maps to Collapsed; Hidden and Collapsed both map to Visible.
	/// </summary>
	public class VisibleToReverse : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ((Visibility)value == Visibility.Visible)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
	public class DateConvertToColor : IValueConverter
    {
        #region 获取日期颜色

        /// <summary>
        /// 获取日期颜色
        /// </summary>
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a CalendarDayButton whose DataContext is a DateTime.
            // Saturdays and Sundays get the red brush only when the button is not hovered,
            // selected or blacked out; every other case gets dark grey.
            System.Windows.Controls.Primitives.CalendarDayButton btn = (System.Windows.Controls.Primitives.CalendarDayButton)values;
            //当前日期
            DateTime dt = (DateTime)btn.DataContext;
            //设定判断颜色
            if (!btn.IsMouseOver && !btn.IsSelected && !btn.IsBlackedOut && (dt.DayOfWeek == DayOfWeek.Saturday || dt.DayOfWeek == DayOfWeek.Sunday))
                return new SolidColorBrush(Color.FromArgb(255, 255, 47, 47));
            else
                return new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion 获取日期颜色
    }
}
