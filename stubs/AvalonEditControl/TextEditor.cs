/*
 * Stand-in for the AvalonEditControl code editor: TextEditor is a plain WPF text box (multi-line,
 * tabs accepted) with the members the program calls: Text and TextChanged from TextBox,
 * ShowLineNumbers (kept, not drawn), Document and TextArea. On Enter the new line gets the
 * indentation that TextArea.IndentationStrategy gives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonEditControl.Indentation;

namespace AvalonEditControl
{
    public class TextEditor : TextBox
    {
        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextArea = new TextArea();
            Document = new TextDocument(this);
        }

        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public TextDocument Document { get; private set; }

        public TextArea TextArea { get; private set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && TextArea.IndentationStrategy != null)
            {
                int caret = SelectionStart;
                int lineStart = caret == 0 ? 0 : Text.LastIndexOf('\n', caret - 1) + 1;
                string indent = TextArea.IndentationStrategy.GetIndentation(Text.Substring(lineStart, caret - lineStart));
                string insert = "\r\n" + indent;
                SelectedText = insert;
                Select(caret + insert.Length, 0);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>The editing area of a TextEditor: holds the indentation strategy.</summary>
    public class TextArea
    {
        public IIndentationStrategy IndentationStrategy { get; set; }
    }

    /// <summary>The text of a TextEditor, as the folding strategies read it.</summary>
    public class TextDocument
    {
        readonly TextEditor editor;

        internal TextDocument(TextEditor editor)
        {
            this.editor = editor;
        }

        public string Text
        {
            get { return editor.Text ?? ""; }
        }
    }
}
