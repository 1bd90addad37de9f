/*
 * Binding converter that turns a TreeViewItem into a left Thickness in proportion to how many
 * TreeViewItem ancestors it has in the visual tree, so nested tree rows are indented.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{
    public class IndentConverter : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// 前台绑定一个对象那么在获得时会自动调用Convert方法将这个对象转化为外观所需要的显示形式
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double step = 10;
            double offset = 0;
            // find how deep this is in the hierarchy
            UIElement temp = value as TreeViewItem;
            // Walks up the visual parents until it reaches a TreeView or runs out of parents,
            // adding 10 for each TreeViewItem passed. The item itself is not counted, so
            // a root item gets 0, its child 10 and a grandchild 20.
            while (temp != null && !(temp is TreeView))
            {
                temp = (UIElement)VisualTreeHelper.GetParent(temp);
                if (temp != null && temp.GetType() == typeof(TreeViewItem)) offset += step;
            }
            return new Thickness(offset, 0, 0, 0);
        }

        /// <summary>
        /// 当外观上的数据发生变化时会自动回调ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotImplementedException();
        }

        #endregion
    }
}
