/*
 * Text box for whole numbers: KeyDown lets only digit and minus keys through, and Number reads the
 * trimmed text as an Int64 or writes a value back as text.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace BoxUser.Resource.ControlSelf
{
    class NumberBox:TextBox
    {
        public NumberBox()
        {
            // With the input method off, typed characters arrive as plain keys the KeyDown filter
            // can judge.
            InputMethod.SetIsInputMethodEnabled(this, false);
            this.KeyDown += new KeyEventHandler(Tbxnumber_KeyDown);
        }
        public Int64 Number
        {
            get
            {

                try
                {
                    // Text that isn't a whole number or falls outside the Int64 range makes
                    // Convert throw, so the getter returns 0; " -42 " reads as -42.
                    return Convert.ToInt64(Text.Trim());
                }
                catch
                {
                    return 0;
                }

            }
            set
            {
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
        private void Tbxnumber_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                int number = Convert.ToInt32(Text);
            }
            catch (Exception)
            {
                Text = "0";
            }
        }

        private void Tbxnumber_KeyDown(object sender, KeyEventArgs e)
        {
            // Any other key, Backspace and arrows included, is marked handled and never reaches
            // the text.
            if (((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && ((Key.D0 <= e.Key && e.Key <= Key.D9) || e.Key == Key.OemMinus)) || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) || e.Key == Key.Subtract)
            {
                //允许用户
            }
            else
            {
                //不接受非数字输入
                e.Handled = true;
            }

        }
    }
}
