/*
 * A TextBox with the input method turned off that lets through only typed text made of ASCII
 * letters and digits.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.Resource.ControlSelf {
    class EnglishBox: TextBox {
        public EnglishBox() {
            // 关闭输入法
            InputMethod.SetIsInputMethodEnabled(this, false);
            // 添加预览字符串输入处理事件
            this.PreviewTextInput += TextBox_PreviewTextInput;
        }

        /// <summary>
        /// 预览输入字符串时的事件
        /// 1.只允许英文字母和数字输入
        /// </summary>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"[^A-Za-z0-9]");
            // The pattern matches any disallowed character, so one bad character in e.Text marks
            // the whole input handled and none of it is inserted.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
