/*
 * Registers an attached int property with default 0 that any DependencyObject can carry; XAML
 * reads and assigns it through the static Get and Set methods.
 */
using System.Windows;

namespace SolvoTec.Resource.DependProperty
{
    class DpInt : DependencyObject
    {
        // 继承自DependencyObject
        public static readonly DependencyProperty MyIntProperty = DependencyProperty.RegisterAttached("MyIntProperty", typeof(int), typeof(DpInt), new PropertyMetadata(0));
        public static int GetMyIntProperty(DependencyObject obj)
        {
            return (int)obj.GetValue(MyIntProperty);
        }
        public static void SetMyIntProperty(DependencyObject obj, int value)
        {
            obj.SetValue(MyIntProperty, value);
        }
    }
}
