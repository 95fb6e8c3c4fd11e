/*
 * Holds a row and column parsed from text, where a field that fails to parse stays zero, and
 * formats both back into a readable label.
 */
namespace HexPathLib
{
    public class RingItem
    {
        public int row;
        public int col;

        public RingItem(string aRowS, string aColS)
        {
            int value;
            // A failed parse leaves the field at its default zero, so "x" and "0" both give row 0.
            if (int.TryParse(aRowS, out value))
            {
                row = value;
            }
            if (int.TryParse(aColS, out value))
            {
                col = value;
            }
        }

        public override string ToString()
        {
            return "Row=" + row.ToString() + ", Col=" + col.ToString();
        }
    }
}
