using System.Drawing;

namespace CommonLib
{
    /// <summary>
    /// One line of a ResultBox report: its text, its colour and where it sits on the line
    /// </summary>
    public class ResultLine
    {
        /// <summary>
        /// What is on this line
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The colour the line is drawn in
        /// </summary>
        public Brush LineBrush { get; set; }

        /// <summary>
        /// Is it centered or at the front of the line
        /// </summary>
        public ResultBox.CenterState Center { get; set; }

        // -----------------------------------------------------

        /// <summary>
        /// Empty constructor: a blank spacer line
        /// </summary>
        public ResultLine()
            : this("", Brushes.Black, ResultBox.CenterState.NONE)
        {
        }

        /// <summary>
        /// Plain black line
        /// </summary>
        public ResultLine(string aText)
            : this(aText, Brushes.Black, ResultBox.CenterState.NONE)
        {
        }

        /// <summary>
        /// Black line with a given centering
        /// </summary>
        public ResultLine(
            string                  aText,
            ResultBox.CenterState   aCenter)
            : this(aText, Brushes.Black, aCenter)
        {
        }

        /// <summary>
        /// Full constructor
        /// </summary>
        public ResultLine(
            string                  aText,
            Brush                   aLineBrush,
            ResultBox.CenterState   aCenter)
        {
            Text        = aText;
            LineBrush   = aLineBrush;
            Center      = aCenter;
        }
    }
}
