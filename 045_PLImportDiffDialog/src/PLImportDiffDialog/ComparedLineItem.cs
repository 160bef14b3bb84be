/*
 * Holds one display row of a diff pane: its text, its background brush, and an optional line
 * number padded with leading zeros to a shared digit width.
 */
using System.Windows.Media;

namespace PLImportDiffDialog
{
    internal class ComparedLineItem
    {
        /// <summary>
        /// -1 marks a filler row without a number, and its number text is then empty.
        /// </summary>
        private int LineNumber = -1;

        public string LineNumberText
        {
            get
            {
                if (LineNumber == -1)
                    return @"";

                // For example, LineNumber 7 with Digits 3 uses the format "D3" and gives "007".
                return LineNumber.ToString("D" + _Digits.ToString());
            }
        }

        private string _Text;
        public string Text
        {
            get
            {
                return _Text;
            }
        }

        public Brush Background
        {
            private set;
            get;
        }

        private int _Digits = 2;
        public int Digits
        {
            get
            {
                return _Digits;
            }
            set
            {
                _Digits = value;
            }
        }

        /// <summary>
        /// Filler row: empty text on light gray, with no line number.
        /// </summary>
        public ComparedLineItem()
        {
            _Text = @"";
            Background = Brushes.LightGray;
        }

        public ComparedLineItem(string text, Brush background, int lineNumber)
        {
            _Text = text;
            Background = background;
            LineNumber = lineNumber;
        }
    }
}
