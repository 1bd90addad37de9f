/*
 * Registers an attached int property, MyIntProperty, owned by DpInt with a default of 0, plus the
 * static get and set accessors that XAML uses for it.
 */
using System.Windows;

namespace BoxV2_02_Aiot.Resource.DependProperty
{
    class DpInt:DependencyObject
    {
        //属性依赖设置
        public static readonly DependencyProperty MyIntProperty = DependencyProperty.RegisterAttached(
          "MyIntProperty", typeof(int), typeof(DpInt), new PropertyMetadata(0));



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
