/*
 * Edits a device identifier as five text fields of 3, 3, 3, 4 and 4 characters and keeps them in
 * step with a DeviceID dependency property. Each edit in a field runs TextChanged, which strips
 * spaces, spreads a 17-character entry across all fields and copies the hyphen-joined Text into
 * DeviceID. Setting DeviceID from outside goes the other way: OnDeviceIDChanged hands the value to
 * the Text setter, which splits it into the fields by length and focuses the last filled one.
 * PreviewKeyDown moves focus between the fields on period, Tab, arrow keys, Space and Backspace.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxV2_02.Resource.ControlSelf {
    /// <summary>
    /// Interaction logic for IDInputBox.xaml
    /// </summary>
    public partial class IDInputBox: UserControl {
        private const string ErrorGeneralMessage = "An Error occured in the control.";
        private const string ErrorInputNotIPTypeMessage = "Input text is not of ID address type.";
        private bool isUpdatingFromFields;

        /// <summary>
        /// Default is an empty string; the changed callback runs only when a new value differs from
        /// the stored one, which is what lets field edits and DeviceID keep writing into each other
        /// without looping forever.
        /// </summary>
        public static DependencyProperty DeviceIDProperty =
            DependencyProperty.Register("DeviceID", typeof(string), typeof(IDInputBox),
            new PropertyMetadata("", new PropertyChangedCallback(OnDeviceIDChanged)));

        public IDInputBox() {
            InitializeComponent();
            this.Loaded += DeviceIDControl_Loaded;
            //获得键盘焦点时全选
            txtboxOctet01.GotKeyboardFocus += txtboxFirstOctet_GotKeyboardFocus;
        }

        /// <summary>
        /// Runs on every text change of any field: removes spaces, and when one field holds exactly
        /// 17 characters, for example a pasted 12345678901234567, splits them 3-3-3-4-4 into all
        /// five fields as 123, 456, 789, 0123 and 4567. Exceptions are swallowed so a bad edit
        /// never escapes the TextChanged handler.
        /// </summary>
        private void TextboxTextCheck(object sender) {
            try {
                TextBox currentTextBox = (TextBox)sender;
                currentTextBox.Text = currentTextBox.Text.Replace(" ", "");
                if(currentTextBox.Text.Length == 17) {
                    string t = currentTextBox.Text;
                    txtboxOctet01.Text = t.Substring(0, 3);
                    txtboxOctet02.Text = t.Substring(3, 3);
                    txtboxOctet03.Text = t.Substring(6, 3);
                    txtboxOctet04.Text = t.Substring(9, 4);
                    txtboxOctet05.Text = t.Substring(13, 4);
                }
                // Reassigning Text can move the caret, so it is put back after the last character
                // and typing continues at the end.
                currentTextBox.CaretIndex = currentTextBox.Text.Length;

            }
            catch(Exception) {
                //Ignore.
            }
        }

        /// <summary>
        /// Moves focus one field to the right and selects its content so the next keystroke
        /// replaces it; returns false on the last field or any other box, so the caller leaves the
        /// key unhandled and its normal action, such as Tab leaving the control, still happens.
        /// </summary>
        private bool FocusNext(TextBox currentTextBox) {
            if(currentTextBox == txtboxOctet01) {
                txtboxOctet02.Focus();
                txtboxOctet02.SelectAll();
            }
            else if(currentTextBox == txtboxOctet02) {
                txtboxOctet03.Focus();
                txtboxOctet03.SelectAll();
            }
            else if(currentTextBox == txtboxOctet03) {
                txtboxOctet04.Focus();
                txtboxOctet04.SelectAll();
            }
            else if(currentTextBox == txtboxOctet04) {
                txtboxOctet05.Focus();
                txtboxOctet05.SelectAll();
            }
            else {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirror of FocusNext going left; returns false on the first field.
        /// </summary>
        private bool FocusPrevious(TextBox currentTextBox) {
            if(currentTextBox == txtboxOctet02) {
                txtboxOctet01.Focus();
                txtboxOctet01.SelectAll();
            }
            else if(currentTextBox == txtboxOctet03) {
                txtboxOctet02.Focus();
                txtboxOctet02.SelectAll();
            }
            else if(currentTextBox == txtboxOctet04) {
                txtboxOctet03.Focus();
                txtboxOctet03.SelectAll();
            }
            else if(currentTextBox == txtboxOctet05) {
                txtboxOctet04.Focus();
                txtboxOctet04.SelectAll();
            }
            else {
                return false;
            }
            return true;
        }

        private void DeviceIDControl_Loaded(object sender, RoutedEventArgs e) {
            txtboxOctet01.Focus();
        }

        /// <summary>
        /// Only the first field gets select-all on focus; the other fields are selected by
        /// FocusNext and FocusPrevious.
        /// </summary>
        private void txtboxFirstOctet_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            txtboxOctet01.SelectAll();
        }


        /// <summary>
        /// Normalizes the edited field, then stores the hyphen-joined text in DeviceID; the
        /// DeviceID getter strips the hyphens, so code reading that property gets 123456789 rather
        /// than 123-456-789--.
        /// </summary>
        private void txtbox_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                TextboxTextCheck(sender);
                isUpdatingFromFields = true;
                DeviceID = this.Text;
            }
            catch {
            }
            finally {
                isUpdatingFromFields = false;
            }
        }

        /// <summary>
        /// e.Handled takes the result of the focus move, so at either end of the row of fields the
        /// key keeps its normal effect inside the box.
        /// </summary>
        private void txtbox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            try {
                TextBox currentTextBox = (TextBox)sender;
                //实现.跳到下一个文本框
                if((e.Key == Key.OemPeriod || e.Key == Key.Decimal || e.Key == Key.Tab) && currentTextBox.Text.Length >= 1) {
                    // Shift+Tab goes to the previous field instead of the next.
                    if(e.Key == Key.Tab && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))) {
                        e.Handled = FocusPrevious(currentTextBox);
                        return;
                    }
                    e.Handled = FocusNext(currentTextBox);
                }
                //当光标在非空文本最后一位时，按->自动跳转下一个框
                else if(e.Key == Key.Right && currentTextBox.CaretIndex == currentTextBox.Text.Length &&
                        currentTextBox.Text.Length >= 1) {
                    e.Handled = FocusNext(currentTextBox);
                }
                else if(e.Key == Key.Space && currentTextBox.CaretIndex == currentTextBox.Text.Length &&
                         currentTextBox.Text.Length >= 1) {
                    e.Handled = FocusNext(currentTextBox);
                }
                else if(e.Key == Key.Left && currentTextBox.CaretIndex == 0) {
                    e.Handled = FocusPrevious(currentTextBox);
                }
                else if(e.Key == Key.Back && currentTextBox.Text.Length == 0) {
                    e.Handled = FocusPrevious(currentTextBox);
                }
            }
            catch(Exception) {
                throw;
            }
        }

        private void txtbox_KeyDown(object sender, KeyEventArgs e) {
            if(e.Handled) {
            }
        }

        /// <summary>
        /// Joins the five fields with hyphens even when they are empty, so an empty control reads
        /// as four hyphens.
        /// </summary>
        public string Text {
            get {
                return $"{txtboxOctet01.Text}-{txtboxOctet02.Text}-{txtboxOctet03.Text}-{txtboxOctet04.Text}-{txtboxOctet05.Text}";
            }
            // Strips hyphens and fills the fields by total length: up to 3 characters go to the
            // first field, 4 to 6 fill the first and put the rest in the second, and so on, with
            // the fourth and fifth fields taking up to four characters each; characters past 17
            // are dropped. The field that received the last characters takes focus.
            set {
                try {
                    // A null value fails on Length inside the try and is reported as
                    // ArgumentException.
                    if(value.Length < 1) {
                        txtboxOctet01.Text = string.Empty;
                        txtboxOctet02.Text = string.Empty;
                        txtboxOctet03.Text = string.Empty;
                        txtboxOctet04.Text = string.Empty;
                        txtboxOctet05.Text = string.Empty;
                    }
                    else {
                        string noHyphenText = value.Replace("-", "");
                        if(noHyphenText.Length >= 1 && noHyphenText.Length <= 3) {
                            txtboxOctet01.Text = noHyphenText;
                            txtboxOctet02.Text = string.Empty;
                            txtboxOctet03.Text = string.Empty;
                            txtboxOctet04.Text = string.Empty;
                            txtboxOctet05.Text = string.Empty;
                            txtboxOctet01.Focus();
                        }
                        else if(noHyphenText.Length >= 4 && noHyphenText.Length <= 6) {
                            txtboxOctet01.Text = noHyphenText.Substring(0, 3);
                            txtboxOctet02.Text = noHyphenText.Substring(3);
                            txtboxOctet03.Text = string.Empty;
                            txtboxOctet04.Text = string.Empty;
                            txtboxOctet05.Text = string.Empty;
                            txtboxOctet02.Focus();
                        }
                        else if(noHyphenText.Length >= 7 && noHyphenText.Length <= 9) {
                            txtboxOctet01.Text = noHyphenText.Substring(0, 3);
                            txtboxOctet02.Text = noHyphenText.Substring(3, 3);
                            txtboxOctet03.Text = noHyphenText.Substring(6);
                            txtboxOctet04.Text = string.Empty;
                            txtboxOctet05.Text = string.Empty;
                            txtboxOctet03.Focus();
                        }
                        else if(noHyphenText.Length >= 10 && noHyphenText.Length <= 13) {
                            txtboxOctet01.Text = noHyphenText.Substring(0, 3);
                            txtboxOctet02.Text = noHyphenText.Substring(3, 3);
                            txtboxOctet03.Text = noHyphenText.Substring(6, 3);
                            txtboxOctet04.Text = noHyphenText.Substring(9);
                            txtboxOctet05.Text = string.Empty;
                            txtboxOctet04.Focus();
                        }
                        else if(noHyphenText.Length >= 14 && noHyphenText.Length <= 17) {
                            txtboxOctet01.Text = noHyphenText.Substring(0, 3);
                            txtboxOctet02.Text = noHyphenText.Substring(3, 3);
                            txtboxOctet03.Text = noHyphenText.Substring(6, 3);
                            txtboxOctet04.Text = noHyphenText.Substring(9, 4);
                            txtboxOctet05.Text = noHyphenText.Substring(13);
                            txtboxOctet05.Focus();
                        }
                        else if(noHyphenText.Length > 17) {
                            txtboxOctet01.Text = noHyphenText.Substring(0, 3);
                            txtboxOctet02.Text = noHyphenText.Substring(3, 3);
                            txtboxOctet03.Text = noHyphenText.Substring(6, 3);
                            txtboxOctet04.Text = noHyphenText.Substring(9, 4);
                            txtboxOctet05.Text = noHyphenText.Substring(13, 4);
                            txtboxOctet05.Focus();
                        }
                        else {
                            txtboxOctet01.Text = string.Empty;
                            txtboxOctet02.Text = string.Empty;
                            txtboxOctet03.Text = string.Empty;
                            txtboxOctet04.Text = string.Empty;
                            txtboxOctet05.Text = string.Empty;
                            txtboxOctet01.Focus();
                        }
                    }
                }
                catch(Exception ex) {
                    // Any failure while splitting is wrapped in ArgumentException carrying the
                    // message constant.
                    throw new ArgumentException(ErrorInputNotIPTypeMessage, ex);
                }
            }
        }

        public string DeviceID {
            get {
                // Strips hyphens on read, so the stored value may keep the separators that
                // txtbox_TextChanged writes into it.
                return (this.GetValue(DeviceIDProperty) as string ?? "").Replace("-", "");
            }
            set {
                this.SetValue(DeviceIDProperty, value);
            }
        }

        /// <summary>
        /// Writing the fields raises their TextChanged handlers, which store the hyphen-joined form
        /// back into DeviceID, so a value set as 123456 ends up held as 123-456--- while the getter
        /// still returns 123456.
        /// </summary>
        private static void OnDeviceIDChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            IDInputBox ipControl = (IDInputBox)o;
            if(ipControl.isUpdatingFromFields) {
                return;
            }
            ipControl.Text = (string)e.NewValue ?? "";
        }
    }
}
