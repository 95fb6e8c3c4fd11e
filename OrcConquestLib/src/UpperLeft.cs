using System;

namespace OrcConquestLib
{
    /// <summary>
    /// Anchor of the map view: hex (CurRow, CurColumn) is drawn at the top-left of the board
    /// control. The board draws squares from RowOffset and ColumnOffset on, and adds PixelXOffset
    /// and PixelYOffset to each hex centre it gets from the zoom images. Display state only, never
    /// saved.
    /// </summary>
    public class UpperLeft
    {
        public int CurRow { get; set; }
        public int CurColumn { get; set; }
        public int RowOffset { get; private set; }
        public int ColumnOffset { get; private set; }
        public int PixelXOffset { get; private set; }
        public int PixelYOffset { get; private set; }

        public UpperLeft()
        {
            CurRow = 0;
            CurColumn = 0;
            RowOffset = 0;
            ColumnOffset = 0;
            PixelXOffset = 0;
            PixelYOffset = 0;
        }

        /// <summary>
        /// Moves the anchor to hex (aRow, aCol), then recomputes the offsets.
        /// </summary>
        public void LoadOffsets(int aRow, int aCol, double aControlWidth, double aControlHeight,
            double aHexWidth, double aHexHeight, Func<int, int, System.Windows.Point> aGetHexCenter, int aZoomLevel)
        {
            CurRow = aRow;
            CurColumn = aCol;
            LoadOffsets(aControlWidth, aControlHeight, aHexWidth, aHexHeight, aGetHexCenter, aZoomLevel);
        }

        /// <summary>
        /// Recomputes the offsets for the current anchor, e.g. after a scroll or a zoom change.
        /// aGetHexCenter is the board's screen centre of a hex, which already includes the pixel
        /// offsets, so they are zeroed before it is asked. The anchor hex's centre then lands at
        /// half a hex from the control's top-left corner. The board's rows slant right, so the
        /// lower rows show columns left of the anchor: ColumnOffset is the leftmost column with a
        /// hex centre inside the control. The zoom level is not needed: the hex size and the
        /// centre function already reflect the current zoom.
        /// </summary>
        public void LoadOffsets(double aControlWidth, double aControlHeight,
            double aHexWidth, double aHexHeight, Func<int, int, System.Windows.Point> aGetHexCenter, int aZoomLevel)
        {
            RowOffset = CurRow;
            ColumnOffset = CurColumn;
            PixelXOffset = 0;
            PixelYOffset = 0;
            System.Windows.Point center = aGetHexCenter(CurRow, CurColumn);
            PixelXOffset = (int)(aHexWidth / 2.0 - center.X);
            PixelYOffset = (int)(aHexHeight / 2.0 - center.Y);

            // A column's hexes run down and right, so its first one right of the left edge is its
            // highest; the column is in view when that one is above the control's bottom.
            while (true)
            {
                int row = CurRow;
                while (aGetHexCenter(row, ColumnOffset - 1).X < 0)
                {
                    row++;
                }
                if (aGetHexCenter(row, ColumnOffset - 1).Y >= aControlHeight)
                {
                    break;
                }
                ColumnOffset--;
            }
        }
    }
}
