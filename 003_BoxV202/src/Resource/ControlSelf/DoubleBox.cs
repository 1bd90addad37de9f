/*
 * TextBox for decimal numbers. It turns off the input method and drops keys other than digits, the
 * decimal point and minus. Number exposes the text as a double and reads 0 whenever the text does
 * not parse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.Resource.ControlSelf
{
    class DoubleBox : TextBox
    {
        //设置 返回其中的数字 或者 给其中设置数字
        /// <summary>
        /// 获取小数
        /// </summary>
        public double Number
        {
            get
            {
                //读取当前的double
                try
                {
                    return Convert.ToDouble(Text.Trim());
                }
                catch
                {
                    return 0;
                }

            }
            set
            {
                //如果传入数字有异常则设置为0
                try
                {
                    Text = value.ToString();

                }
                catch
                {
                    Text = "0";
                }
            }
        }

        //构造函数
        public DoubleBox()
        {
            //禁用输入法
            InputMethod.SetIsInputMethodEnabled(this, false);
            //按键限制
            KeyDown += Tbxnumber_KeyDown;
        }

        //焦点变化时校验数值
        private void Tbxnumber_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //判断当前数值是否是有效数值
            try
            {
                double doubleTemp = Convert.ToDouble(Text);

            }
            catch (Exception)
            {
                this.Text = "0";
            }


        }

        private void Tbxnumber_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            // Accepts top-row and keypad digits plus the decimal and minus keys; every other key
            // that reaches this handler is marked handled.
            if (((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9) ||
                ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9) ||
                e.Key == Key.Decimal || e.Key == Key.OemPeriod ||
                e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                //允许小键盘数字 上方键盘数字
                return;
            }
            e.Handled = true;

        }
    }
}
