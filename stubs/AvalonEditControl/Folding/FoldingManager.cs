/*
 * Stand-in for the folding part of the AvalonEditControl code editor: FoldingManager keeps the
 * foldings a strategy computes for an editor's text area (a plain text box draws no fold marks),
 * NewFolding is one foldable range.
 */
using System.Collections.Generic;
using System.Linq;

namespace AvalonEditControl.Folding
{
    public class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
    }

    public class FoldingManager
    {
        readonly List<NewFolding> foldings = new List<NewFolding>();

        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager();
        }

        /// <summary>
        /// Replaces the foldings with <paramref name="newFoldings"/> (sorted by start offset);
        /// those starting at or after <paramref name="firstErrorOffset"/> (if not -1) are dropped.
        /// </summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            foldings.Clear();
            foldings.AddRange(newFoldings.Where(f => firstErrorOffset < 0 || f.StartOffset < firstErrorOffset).OrderBy(f => f.StartOffset));
        }
    }
}
