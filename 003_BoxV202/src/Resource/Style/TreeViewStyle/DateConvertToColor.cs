/*
 * Converter that picks the text brush for a calendar day button, giving Saturdays and Sundays a
 * red tone and other days dark gray.
 */
using System;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{

    /// <summary>
    /// 转换器，改变时间控件中的周六和周日的文字颜色
    /// </summary>
    public class DateConvertToColor : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object values, Type targetType, object parameter,

                          CultureInfo culture)
        {
            // The bound value must be the CalendarDayButton itself, not its date, and its
            // DataContext must hold the DateTime it shows.
            var day = (CalendarDayButton)values;
            DateTime dateTime = (DateTime)day.DataContext;
            // Red (255, 47, 47) is used only for a weekend day that is not hovered, selected or
            // blacked out; any of those states gives dark gray (51, 51, 51). Each call creates a
            // new brush.
            return (!day.IsMouseOver) && (!day.IsSelected) && !day.IsBlackedOut && (dateTime.DayOfWeek == DayOfWeek.Saturday || dateTime.DayOfWeek == DayOfWeek.Sunday)

                                  ? new SolidColorBrush(Color.FromArgb(255, 255, 47, 47))
                                  : new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
        }



        public object ConvertBack(object value, Type targetType, object parameter,

                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }



        #endregion
    }
}
