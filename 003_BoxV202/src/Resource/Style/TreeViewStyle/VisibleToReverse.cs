/*
 * One-way binding converter that inverts a Visibility value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{
    public class VisibleToReverse : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps to Collapsed; Hidden and Collapsed both map to Visible, so the
            // inverse of a Hidden element is shown.
            if ((Visibility)value == Visibility.Visible)          
                return Visibility.Collapsed;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
