/*
 * Masked TextBox whose Text always has one character per mask position: a coerce callback on
 * TextProperty overlays every assigned value onto the blank default text, keeping literals such as
 * hyphens fixed and blanking invalid slots. Typing, Backspace, Delete, arrow keys and paste are
 * all intercepted and rewrite Text in place by overtyping, with the private _caretIndex tracking
 * the caret across literal positions. The mask string is parsed into a list of InputMaskChar
 * entries whenever InputMask changes; the default mask iii-iii-iii-wwww-iiii gives 21 positions,
 * and DeviceID reads the result with separators and blanks removed and upper-cased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.Resource.ControlSelf {
    /// <summary>
    /// Provides a very basic mask-enabled text box control.
    /// </summary>
    public class IDMaskBox: TextBox {
        /// <summary>
        /// A <see cref="DependencyProperty"/> for supporting mask binding in a XAML
        /// based environment.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty;

        /// <summary>
        /// Provides validation flags for determining what an input character should be.
        /// </summary>
        [Flags]
        protected enum InputMaskValidationFlags {
            /// <summary>
            /// Indicates that any character is allowed.
            /// </summary>
            None = 0,

            /// <summary>
            /// Indicates that only integer input is allowed.
            /// </summary>
            AllowInteger = 1,

            /// <summary>
            /// Indicates that only decimal input is allowed.
            /// </summary>
            AllowDecimal = 2,

            /// <summary>
            /// Indicates that alphabetic input is allowed.
            /// </summary>
            AllowAlphabet = 4,

            /// <summary>
            /// Indicates that alphanumeric input is allowed.
            /// </summary>
            AllowAlphanumeric = 8
        }

        /// <summary>
        /// This class encompasses the <see cref="InputMask"/> logic for the
        /// implementing <see cref="IDMaskBox"/>.
        /// </summary>
        private class InputMaskChar {
            /// <summary>
            /// An entry is a literal when _literal holds anything but '\0'; otherwise it is a
            /// placeholder checked against _validationFlags.
            /// </summary>
            private InputMaskValidationFlags _validationFlags;
            private char _literal;

            /// <summary>
            /// Initializes a new instance of <see cref="InputMaskChar"/>.
            /// </summary>
            /// <param name="validationFlags">The validation flags to be applied to
            /// this instance.</param>
            public InputMaskChar(InputMaskValidationFlags validationFlags) {
                _validationFlags = validationFlags;
                _literal = '\0';
            }

            /// <summary>
            /// Initializes a new instance of <see cref="InputMaskChar"/>.
            /// </summary>
            /// <param name="literal">The literal to be applied to
            /// this instance.</param>
            public InputMaskChar(char literal) {
                // _validationFlags is left at None, so ValidateInputChar accepts any character at
                // a literal position; the coerce step later puts the literal back.
                _literal = literal;
            }

            /// <summary>
            /// Gets or sets the validation flags of this instance.
            /// </summary>
            public InputMaskValidationFlags ValidationFlags {
                get {
                    return _validationFlags;
                }
                set {
                    _validationFlags = value;
                }
            }

            /// <summary>
            /// Gets or sets the literal character of this instance.
            /// </summary>
            public char Literal {
                get {
                    return _literal;
                }
                set {
                    _literal = value;
                }
            }

            /// <summary>
            /// Returns a value indicating whether this instance is a literal.
            /// </summary>
            /// <returns></returns>
            public bool IsLiteral() {
                return _literal != default(char);
            }

            /// <summary>
            /// Returns the default character for this instance.
            /// </summary>
            /// <returns></returns>
            public char GetDefaultChar() {
                // Placeholders show as a space, which ValidateTextInternal treats as an unfilled
                // slot.
                return IsLiteral() ? Literal : ' ';
            }
        }

        /// <summary>
        /// Initializes the static reference and default values for the
        /// <see cref="InputMask"/> <see cref="DependencyProperty"/> and creates
        /// a promotion function for the <see cref="TextBox.TextProperty"/>
        /// </summary>
        static IDMaskBox() {
            // Every Text assignment, including those inside this class, passes through
            // Text_CoerceValue, which is what keeps Text the same length as the mask.
            TextProperty.OverrideMetadata(typeof(IDMaskBox),
                new FrameworkPropertyMetadata(null,
                new CoerceValueCallback(Text_CoerceValue)));

            // Default is empty; the instance constructor then assigns the default mask, whose
            // change callback builds _maskChars.
            InputMaskProperty = DependencyProperty.Register("InputMask",
                typeof(string), typeof(IDMaskBox), new PropertyMetadata(string.Empty,
                new PropertyChangedCallback(InputMask_Changed)));
        }

        /// <summary>
        /// One entry per mask character, in order; an index into Text and the same index into this
        /// list refer to the same position.
        /// </summary>
        private List<InputMaskChar> _maskChars;
        /// <summary>
        /// The control's own record of the caret, updated on mouse up, text input and by the Move
        /// methods; the arrow keys start from it rather than from CaretIndex.
        /// </summary>
        private int _caretIndex;

        /// <summary>
        /// Initializes a new instance of <see cref="IDMaskBox"/>.
        /// </summary>
        public IDMaskBox() {
            // 关闭输入法
            InputMethod.SetIsInputMethodEnabled(this, false);
            // Initializes the _maskChars list.
            _maskChars = new List<InputMaskChar>();

            // Adds a paste event-handler to validate pasted text.
            DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(MaskedTextBox_Paste));

            // Default InputMask
            this.InputMask = "iii-iii-iii-wwww-iiii";
        }

        /// <summary>
        /// Gets or sets the input mask of the <see cref="IDMaskBox"/>.
        /// </summary>
        public string InputMask {
            get {
                return GetValue(InputMaskProperty) as string;
            }
            set {
                SetValue(InputMaskProperty, value);
            }
        }

        public string DeviceID {
            get {
                // Drops hyphens and the spaces of unfilled slots and upper-cases, so a box showing
                // 123-456 followed by blank groups reads as 123456.
                return this.Text.Replace("-", "").Replace(" ", "").ToUpper();
            }
            // Writes value into a copy of the current Text from position 0, hopping the separator
            // positions 3, 7, 11 and 16 of the default mask and stopping at 21; a character that
            // fails its slot is skipped without advancing, and slots not reached keep their
            // current content. A null or empty value sets Text to empty, which coercion turns into
            // the blank default.
            set {
                if(!string.IsNullOrEmpty(value)) {
                    StringBuilder sb = new StringBuilder(Text);

                    for(int i = 0, j = 0; j < value.Length; j++) {
                        if(i == 3 || i == 7 || i == 11 || i == 16) i++;
                        if(i < 21) {
                            if(ValidateInputChar(value[j], _maskChars[i].ValidationFlags)) {
                                sb[i] = value[j];
                                i++;
                            }
                        }
                    }
                    Text = sb.ToString();
                }
                else {
                    Text = "";
                }
            }
        }

        /// <summary>
        /// Blank slots count as valid, so a partly filled box also returns true.
        /// </summary>
        public bool IsTextValid() {
            string t;
            return ValidateTextInternal(this.Text, out t);
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e) {
            base.OnMouseUp(e);
            // Keeps _caretIndex in step with a caret placed by the mouse.
            _caretIndex = CaretIndex;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            if(_maskChars.Count == 0) return;
            // Delete clears the whole box, not just one character, and moves the caret to the
            // start.
            if(e.Key == Key.Delete) {
                Text = GetDefaultText();
                _caretIndex = CaretIndex = 0;
                e.Handled = true;
            }
            else if(e.Key == Key.Back) {
                // With nothing selected, Backspace steps back over literals and blanks that slot:
                // for example a caret at 4, just after 123-, moves to 2 and the 3 becomes a space
                // while the hyphen stays. At position 0 with no selection the key is left
                // unhandled.
                _caretIndex = CaretIndex;
                if(_caretIndex > 0 || SelectionLength > 0) {
                    if(SelectionLength > 0) {
                        DeleteSelectedText();
                    }
                    else {
                        MoveBack();
                        char[] a = Text.ToCharArray();
                        a[_caretIndex] = _maskChars[_caretIndex].GetDefaultChar();
                        Text = new string(a);
                    }
                    CaretIndex = _caretIndex;
                    e.Handled = true;
                }

            }
            else if(e.Key == Key.Left) {
                MoveBack();
                e.Handled = true;
            }
            else if(e.Key == Key.Right || e.Key == Key.Space) {
                MoveForward();
                e.Handled = true;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            base.OnPreviewTextInput(e);
            if(_maskChars.Count == 0) return;
            // Takes the caret from the selection start so a selection is overwritten beginning at
            // its first position.
            _caretIndex = CaretIndex = SelectionStart;
            if(_caretIndex == _maskChars.Count) {
                // We're currently at the end of the mask - don't do anything here.
                e.Handled = true;
                return;
            }
            // The character is checked against the flags of the slot under the caret; on a literal
            // slot the flags are None and any character passes.
            bool valid = ValidateInputChar(char.Parse(e.Text),
                _maskChars[_caretIndex].ValidationFlags);

            if(valid) {
                if(SelectionLength > 0) {
                    DeleteSelectedText();
                }
                // Overtypes the slot instead of inserting, so Text keeps its length; coercion
                // blanks out anything written over a literal, and MoveForward skips to the next
                // placeholder. Example: typing 7 with the caret at 2 on blank text fills position
                // 2 and moves the caret to 4.
                char[] ca = Text.ToCharArray();
                ca[_caretIndex] = char.Parse(e.Text);
                Text = new string(ca);
                MoveForward();
            }
            // Always handled, so the TextBox never inserts the text itself; invalid characters are
            // simply dropped.
            e.Handled = true;
        }

        /// <summary>
        /// Validates the supplied <paramref name="input"/> character against the
        /// supplied <paramref name="validationFlags"/> to determine wether the
        /// <see cref="IDMaskBox"/> will allow it as valid input.
        /// </summary>
        /// <param name="input">The <see cref="char"/> to be validated.</param>
        /// <param name="validationFlags">A <see cref="InputMaskValidationFlags"/> value
        /// for use in validating the specified <paramref name="input"/>.</param>
        /// <returns>true if the specified <paramref name="input"/> is valid;
        /// otherwise, false.</returns>
        protected virtual bool ValidateInputChar(char input, InputMaskValidationFlags validationFlags) {
            // No flags means any character; otherwise each enum value set in validationFlags is
            // tried in turn and the first that accepts the character wins, so AllowInteger |
            // AllowAlphabet accepts x through the alphabet check. None is skipped because ANDing
            // it gives zero.
            bool valid = validationFlags == InputMaskValidationFlags.None;

            if(!valid) {
                Array validationTypes = Enum.GetValues(typeof(InputMaskValidationFlags));
                foreach(object validationValue in validationTypes) {
                    InputMaskValidationFlags validationType =
                        (InputMaskValidationFlags)validationValue;
                    if((validationType & validationFlags) != default(InputMaskValidationFlags)) {
                        if(ValidateCharInternal(input, validationType)) {
                            valid = true;
                            break;
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Validates whether the supplied <paramref name="text"/> is
        /// a valid value for the current <see cref="InputMask"/> and
        /// returns the resulting output of the <see cref="IDMaskBox"/>
        /// in the <paramref name="displayText"/> parameter.
        /// </summary>
        /// <param name="text">The text to be validated against the current
        /// <see cref="InputMask"/>.</param>
        /// <param name="displayText">The resulting text after processing.
        /// Returns <see cref="InputMask"/> characters where necessary.</param>
        /// <returns>true if validation passes; otherwise, false.</returns>
        protected virtual bool ValidateTextInternal(string text, out string displayText) {
            // Without a mask the text is taken as it is.
            if(_maskChars.Count == 0) {
                displayText = text;
                return true;
            }
            // Starts from the blank default so literal positions always come from the mask,
            // whatever the input holds there.
            StringBuilder sb = new StringBuilder(this.GetDefaultText());
            // Empty text or text longer than the mask fails and yields the blank default.
            bool valid = !string.IsNullOrEmpty(text) && text.Length <= _maskChars.Count;

            if(valid) {
                for(int i = 0; i < text.Length; i++) {
                    if(!_maskChars[i].IsLiteral()) {
                        // A space counts as an unfilled slot; an invalid character marks the
                        // result false but the loop goes on and leaves that slot blank, so 12a
                        // against iii gives 12 plus a blank and returns false.
                        if(text[i] == ' ' || ValidateInputChar(text[i], _maskChars[i].ValidationFlags)) {
                            sb[i] = text[i];
                        }
                        else {
                            valid = false;
                        }
                    }
                }
            }
            displayText = sb.ToString();
            return valid;
        }

        /// <summary>
        /// Replaces the selected range with the same range of the default text, so the length is
        /// unchanged and any literals inside the selection come back.
        /// </summary>
        protected virtual void DeleteSelectedText() {
            StringBuilder sb = new StringBuilder(Text);
            string defaultText = GetDefaultText();
            int start = SelectionStart, length = SelectionLength;
            sb.Remove(start, length);
            sb.Insert(start, defaultText.Substring(start, length));
            Text = sb.ToString();
            CaretIndex = _caretIndex = start;
        }

        /// <summary>
        /// Determines whether the specified <paramref name="character"/> is a
        /// placeholder character.
        /// </summary>
        /// <param name="character">The character to check.</param>
        /// <param name="validationFlags">The validation type associated with
        /// the value of the <paramref name="character"/>.</param>
        /// <returns>true if the character is a placeholder value; otherwise,
        /// false.</returns>
        protected virtual bool IsPlaceholderChar(char character, out InputMaskValidationFlags validationFlags) {
            validationFlags = InputMaskValidationFlags.None;
            switch(character.ToString().ToUpper()) {
                case "I":
                    validationFlags = InputMaskValidationFlags.AllowInteger;
                    break;

                case "D":
                    validationFlags = InputMaskValidationFlags.AllowDecimal;
                    break;

                case "A":
                    validationFlags = InputMaskValidationFlags.AllowAlphabet;
                    break;

                case "W":
                    validationFlags = InputMaskValidationFlags.AllowAlphanumeric;
                    break;
            }
            return validationFlags != default(InputMaskValidationFlags);
        }

        /// <summary>
        /// Coerces the text to match the current input mask.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object Text_CoerceValue(DependencyObject obj, object value) {
            // Empty or null becomes the blank default; anything else is overlaid on the mask by
            // ValidateTextInternal and its output is used even when validation fails, so invalid
            // characters turn into blanks instead of rejecting the assignment.
            IDMaskBox mtb = obj as IDMaskBox;
            if(value == null || value.Equals(string.Empty))
                value = mtb.GetDefaultText();
            else if(value.ToString().Length > 0) {
                string text;
                mtb.ValidateTextInternal(value.ToString(), out text);
                value = text;
            }

            return value;
        }

        /// <summary>
        /// Updates <see cref="IDMaskBox"/>  when the input mask is changed.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void InputMask_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            (obj as IDMaskBox).UpdateInputMask();
        }

        /// <summary>
        /// Handles paste events on the <see cref="IDMaskBox"/> to validate
        /// pasted input.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaskedTextBox_Paste(object sender, DataObjectPastingEventArgs e) {
            // Only string data is handled, with hyphens removed first.
            if(e.DataObject.GetDataPresent(typeof(string))) {
                string text = (e.DataObject.GetData(typeof(string)) as string).Replace("-", "");
                if(!string.IsNullOrEmpty(text)) {
                    // 如果文本长度是17
                    bool isOKforText = false;
                    // A 17-character paste is read as a whole identifier: if every character
                    // passes ValidateInputChar it is rebuilt in the 3-3-3-4-4 hyphenated form and
                    // replaces the box.
                    if(text.Length == 17) {
                        // 标识可以用
                        isOKforText = true;
                        string hyphenatedText = text.Substring(0, 3) + "-" + text.Substring(3, 3) + "-" + text.Substring(6, 3)
                            + "-" + text.Substring(9, 4) + "-" + text.Substring(13);
                        // 再验证有效性
                        for(int i=0; i<hyphenatedText.Length; i++) {
                            if(!ValidateInputChar(hyphenatedText[i], _maskChars[i].ValidationFlags)) {
                                isOKforText = false;
                                break;
                            }
                        }
                        // 处理一下
                        if(isOKforText) {
                            text = hyphenatedText;
                        }
                    }
                    //如果不能使用17的那套算法
                    if(!isOKforText) {
                        // Otherwise characters are written from the selection start, hopping the
                        // separator positions 3, 7, 11 and 16 and stopping at 21, and an invalid
                        // character is skipped. For example pasting 12x34 at position 0 places 1
                        // and 2, skips x, puts 3 at position 2, hops to 4 and puts 4 there.
                        StringBuilder sb = new StringBuilder(Text);
                        int i = SelectionStart;
                        for(int j = 0; j < text.Length; j++) {
                            if(i == 3 || i == 7 || i == 11 || i == 16) i++;
                            if(i < 21) {
                                if(ValidateInputChar(text[j], _maskChars[i].ValidationFlags)) {
                                    sb[i] = text[j];
                                    i++;
                                }
                            }
                        }
                        text = sb.ToString();
                    }
                }
                string displayText;
                // Text changes only if the result validates against the mask.
                if(ValidateTextInternal(text, out displayText)) {
                    Text = displayText;
                }
            }
            // The built-in paste is always cancelled, so only the Text assignment above can change
            // the box.
            e.CancelCommand();
        }

        /// <summary>
        /// Updates the masked text box when the input mask is changed.
        /// </summary>
        private void UpdateInputMask() {
            // Get the current text without validation, if any.
            string text = Text;
            // Clears the list before resetting Text so the coerce step sees no mask and stores an
            // empty string.
            _maskChars.Clear();
            Text = string.Empty;
            string input = InputMask;

            // Ensure that the input mask is not null.
            if(string.IsNullOrEmpty(input))
                return;

            InputMaskValidationFlags placeholder = InputMaskValidationFlags.None;

            // We want to check through for validation, and process all placeholders
            // and literals accordingly.
            for(int i = 0; i < input.Length; i++) {
                // Determine if the character is a placeholder.
                bool isPlaceHolderChar = IsPlaceholderChar(input[i], out placeholder);

                // If the character is a placeholder, add it as such to the masked
                // text box input mask; otherwise, treat it as a literal.
                if(isPlaceHolderChar) {
                    _maskChars.Add(new InputMaskChar(placeholder));
                }
                else {
                    _maskChars.Add(new InputMaskChar(input[i]));
                }
            }

            // If there is some text, and validation passes, apply the text to the updated
            // masked text box.
            if(text.Length > 0 && ValidateTextInternal(text, out string resultText)) {
                Text = resultText;
            }
            else {
                // Otherwise, just apply the default text.
                Text = GetDefaultText();
            }
        }

        /// <summary>
        /// Checks one flag at a time: AllowInteger accepts a character that int.TryParse reads,
        /// that is a single digit; AllowDecimal also accepts one '.' while Text holds none;
        /// AllowAlphabet uses char.IsLetter, which takes any Unicode letter; AllowAlphanumeric adds
        /// char.IsNumber.
        /// </summary>
        private bool ValidateCharInternal(char input, InputMaskValidationFlags validationType) {
            bool ret = false;
            int result;
            switch(validationType) {
                case InputMaskValidationFlags.AllowInteger:
                    ret = int.TryParse(input.ToString(), out result);
                    break;
                case InputMaskValidationFlags.AllowDecimal:
                    if(validationType == InputMaskValidationFlags.AllowDecimal && input == '.' &&
                        !Text.Contains('.')) {
                        ret = true;
                    }
                    else {
                        ret = int.TryParse(input.ToString(), out result);
                    }
                    break;
                case InputMaskValidationFlags.AllowAlphabet:
                    ret = char.IsLetter(input);
                    break;
                case InputMaskValidationFlags.AllowAlphanumeric:
                    ret = char.IsLetter(input) || char.IsNumber(input);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// One character per mask entry, the literal or a space; the default mask gives 21
        /// characters: three blanks, hyphen, three blanks, hyphen, three blanks, hyphen, four
        /// blanks, hyphen, four blanks.
        /// </summary>
        private string GetDefaultText() {
            StringBuilder sb = new StringBuilder();
            foreach(InputMaskChar imc in _maskChars) {
                sb.Append(imc.GetDefaultChar());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Advances to the next placeholder, or to the end position equal to the mask length, where
        /// OnPreviewTextInput ignores further input.
        /// </summary>
        private void MoveForward() {
            int i = _caretIndex;
            while(i < _maskChars.Count) {
                i++;
                if(i == _maskChars.Count || !_maskChars[i].IsLiteral()) {
                    _caretIndex = CaretIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Steps back to the previous placeholder, stopping at 0 even if position 0 is a literal.
        /// </summary>
        private void MoveBack() {
            int i = _caretIndex;
            while(i > 0) {
                i--;
                if(i == 0 || !_maskChars[i].IsLiteral()) {
                    _caretIndex = CaretIndex = i;
                    break;
                }
            }
        }
    }
}
