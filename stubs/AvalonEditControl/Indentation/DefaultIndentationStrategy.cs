/*
 * Stand-in for the indentation part of the AvalonEditControl code editor: a new line starts with
 * the leading white space of the line before it.
 */
namespace AvalonEditControl.Indentation
{
    public interface IIndentationStrategy
    {
        /// <summary>Indentation for the line that follows <paramref name="previousLine"/>.</summary>
        string GetIndentation(string previousLine);
    }

    public class DefaultIndentationStrategy : IIndentationStrategy
    {
        public string GetIndentation(string previousLine)
        {
            int n = 0;
            while (n < previousLine.Length && (previousLine[n] == ' ' || previousLine[n] == '\t'))
                n++;
            return previousLine.Substring(0, n);
        }
    }
}
