/*
 * One-way binding converter from a bool to Visible or Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{
    public class BoolToVisible : IValueConverter
    {
        //bool 值通用转化器
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; false gives Collapsed, so the element also gives up its
            // layout space.
            if ((bool)value)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
