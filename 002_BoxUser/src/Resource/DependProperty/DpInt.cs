/*
 * Declares an attached int property, default 0, that any DependencyObject can carry through
 * GetMyIntProperty and SetMyIntProperty.
 */
using System.Windows;

namespace BoxUser.Resource.DependProperty
{
    class DpInt : DependencyObject
    {
        public static readonly DependencyProperty MyIntProperty =DependencyProperty.RegisterAttached("MyIntProperty", typeof(int), typeof(DpInt),new PropertyMetadata(0));
        public static int GetMyIntProperty(DependencyObject obj)
        {
            return (int)obj.GetValue(MyIntProperty);
        }
        public static void SetMyIntProperty(DependencyObject obj,int  value)
        {
            obj.SetValue(MyIntProperty, value);
        }
    }
}
