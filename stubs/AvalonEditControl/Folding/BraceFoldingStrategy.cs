/*
 * Stand-in for the brace folding of the AvalonEditControl code editor: every matched pair of curly
 * braces that spans more than one line becomes a folding.
 */
using System.Collections.Generic;

namespace AvalonEditControl.Folding
{
    public class BraceFoldingStrategy
    {
        public char OpeningBrace { get; set; } = '{';
        public char ClosingBrace { get; set; } = '}';

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            IEnumerable<NewFolding> foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            firstErrorOffset = -1;
            var foldings = new List<NewFolding>();
            var openOffsets = new Stack<int>();
            int lastNewLine = -1;
            string text = document.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == OpeningBrace)
                {
                    openOffsets.Push(i);
                }
                else if (c == ClosingBrace && openOffsets.Count > 0)
                {
                    int start = openOffsets.Pop();
                    if (start < lastNewLine)
                        foldings.Add(new NewFolding(start, i + 1));
                }
                else if (c == '\n' || c == '\r')
                {
                    lastNewLine = i;
                }
            }
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return foldings;
        }
    }
}
