/*
 * Splits the board into a grid of BoardQuadrant blocks, chooses a grid size, and hands out
 * quadrants for placing sides. CreateValidArray builds a list, and LoadQuadrants computes each
 * block's board bounds with GetStartEndRow and GetStartEndColumn. Each new BoardQuadrant reads its
 * towns from the board, so the board must be loaded first. The grid array is indexed [quadrant
 * column, quadrant row] throughout, matching Point X and Y. GetRandomQuadrant draws from the
 * quadrants with the fewest sides assigned but never calls AssignSide, so the caller must record
 * each assignment for the spreading to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using static OrcConquestLib.Utility;

namespace OrcConquestLib
{
    public class BoardQuadrantList //manage quandrant array
    {
        private int Rows { get; set; }
        private int Cols { get; set; }

        /// <summary>
        /// Total number of quadrants, rows times columns; it is 0 only when no array is set.
        /// </summary>
        public int Count
        {
            get => this.Quadrants?.Length ?? 0;
        }

        public BoardQuadrant[,] Quadrants { get; set; }
        public BoardQuadrantList()
        {
            Quadrants = new BoardQuadrant[1, 1];
            this.Rows = 1;
            this.Cols = 1;
        }
        public BoardQuadrantList(int aRows, int aCols)
        {
            this.Rows = aRows;
            this.Cols = aCols;
            // The first dimension is the quadrant column and the second the quadrant row, so a
            // 3-row, 2-column grid is allocated as [2,3].
            Quadrants = new BoardQuadrant[aCols, aRows];
        }


        public override string ToString()
        {
            return "Quadrants=" + Quadrants.Length.ToString();
        }

        /// <summary>
        /// Must run before any quadrant is read, since the constructor leaves every slot null. Each
        /// quadrant gets its board rectangle and its own grid position as QuadPt.
        /// </summary>
        public void LoadQuadrants(int aBoardRows, int aBoardCols)
        {
            int curQuadRow, curQuadCol;

            for (curQuadRow = 0; curQuadRow < Rows; curQuadRow++)
                for (curQuadCol = 0; curQuadCol < Cols; curQuadCol++)
                {
                    int quadTopRow, quadLeftCol, quadBotRow, quadRightCol;

                    this.GetStartEndRow(curQuadRow, this.Rows, aBoardRows, out quadTopRow, out quadBotRow);
                    this.GetStartEndColumn(curQuadCol, this.Cols, aBoardCols, out quadLeftCol, out quadRightCol);
                    this.Quadrants[curQuadCol, curQuadRow] = new BoardQuadrant(new System.Drawing.Point(curQuadCol, curQuadRow), quadTopRow, quadLeftCol, quadBotRow, quadRightCol);
                }
        }

        public BoardQuadrant GetQuadrant(System.Drawing.Point aPt)
        {
            // Out-of-range points give null rather than an exception; GetQuadrantDwellings passes
            // that null on to its caller.
            if ((aPt.Y < 0) || (aPt.Y >= this.Rows) || (aPt.X < 0) || (aPt.X >= this.Cols))
            {
                return null;
            }
            return this.Quadrants[aPt.X, aPt.Y];
        }

        /// <summary>
        /// Every block gets aBoardRows / aQuadRows rows, and the last block absorbs the remainder:
        /// 13 rows in 3 quads gives 0-3, 4-7 and 8-12.
        /// </summary>
        private void GetStartEndRow(int aCurRow, int aQuadRows, int aBoardRows, out int startR, out int endR)//3x3 quads in 12x12 yield 0to3, 4to7, 8to11
        {
            //if quadrant is 1x1, just use entire board
            if (aQuadRows == 1)
            {
                startR = 0;
                endR = aBoardRows - 1;
                return;
            }

            int origStartR;
            origStartR = aBoardRows / aQuadRows;
            if (aCurRow == aQuadRows - 1)
            {//if it is last quad, add rest of rows to it, end is bottom of board
                startR = origStartR * aCurRow;
                endR = aBoardRows - 1;
            }
            else
            {
                startR = origStartR * aCurRow;
                endR = (origStartR * (aCurRow + 1)) - 1;
            }
        }
        /// <summary>
        /// Same split for columns: 25 columns in 2 quads gives 0-11 and 12-24.
        /// </summary>
        private void GetStartEndColumn(int aCurCol, int aQuadCols, int aBoardCols, out int startC, out int endC)
        {
            //if quadrant is 1x1, just use entire board
            if (aQuadCols == 1)
            {
                startC = 0;
                endC = aBoardCols - 1;
                return;
            }

            int origStartC;
            origStartC = aBoardCols / aQuadCols;
            if (aCurCol == aQuadCols - 1)
            {//if it is last quad, add rest of columns to it, end is right edge of board
                startC = origStartC * aCurCol;
                endC = aBoardCols - 1;
            }
            else
            {
                startC = origStartC * aCurCol;
                endC = (origStartC * (aCurCol + 1)) - 1;
            }
        }

        /// <summary>
        /// Grid size depends only on board dimensions: 2 quadrants per dimension, or 3 when that
        /// dimension exceeds 20. A board with 30 rows and 15 columns therefore gets 3 quadrant rows
        /// by 2 quadrant columns. Dwelling counts are not checked here.
        /// </summary>
        public static BoardQuadrantList CreateValidArray(int aNumRows, int aNumCols)
        {
            int numCols = 2;//default is 2x2
            int numRows = 2;
            if (aNumRows > 20)
            {
                numRows = 3;
            }
            if (aNumCols > 20)
            {
                numCols = 3;
            }
            BoardQuadrantList rv = new BoardQuadrantList(numRows, numCols);
            rv.LoadQuadrants(aNumRows, aNumCols);
            return rv;
        }
        /// <summary>
        /// Tries grid layouts from largest to smallest and returns the first where every quadrant
        /// holds at least aMinDwellings towns. If even the whole board as one quadrant (1x1) falls
        /// short, it returns null. Each Point is (columns, rows), so the constructor receives p.Y
        /// then p.X.
        /// </summary>
        public static BoardQuadrantList CreateValidArray(int aMinDwellings, int aNumRows, int aNumCols)
        {
            List<Point> cl;
            // Boards more than five columns wider than tall try 3 columns by 2 rows before 2
            // columns by 3 rows. For other boards that order is reversed, and so is the order of
            // 2x1 and 1x2.
            if (aNumCols > aNumRows + 5)//add special case
            {
                cl = new List<Point>() {  new Point(3, 3), new Point(3, 2), new Point(2, 3), 
                                        new Point(2, 2), new Point(2, 1), new Point(1, 2), 
                                        new Point(1, 1), };
            }
            else
            {
                cl = new List<Point>() {  new Point(3, 3), new Point(2, 3), new Point(3, 2), 
                                        new Point(2, 2), new Point(1, 2), new Point(2, 1), 
                                        new Point(1, 1), };
            }

            foreach (Point p in cl)
            {
                BoardQuadrantList qal = new BoardQuadrantList(p.Y, p.X);
                qal.LoadQuadrants(aNumRows, aNumCols);
                if (qal.MinDwellingsFilled(aMinDwellings))
                {
                    return qal;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false at the first quadrant below the minimum. It dereferences every slot, so
        /// LoadQuadrants must have filled the grid.
        /// </summary>
        private bool MinDwellingsFilled(int aMinDwellings)
        {
            BoardQuadrant[,] sTemp = Quadrants;
            int xHi = sTemp.GetUpperBound(0);
            int yHi = sTemp.GetUpperBound(1);

            for (int x = sTemp.GetLowerBound(0); x <= xHi; x++)
                for (int y = sTemp.GetLowerBound(1); y <= yHi; y++)
                {
                    if (!sTemp[x, y].MinDwellingsFilled(aMinDwellings))
                    {
                        return (false);
                    }
                }
            return (true);
        }

        /// <summary>
        /// A single-quadrant grid always yields (0,0) without consulting assignments. Otherwise the
        /// pick is uniform, using rnd from the static Utility import, among the quadrants that
        /// currently have the fewest sides.
        /// </summary>
        public System.Drawing.Point GetRandomQuadrant(Utility.Side aCurSide)
        {
            if (Quadrants.Length == 1)
            {
                return new System.Drawing.Point(0, 0);
            }
            List<BoardQuadrant> quadsLeft = GetAvailableQuadrants();//this will return the least assigned quadrants

            return quadsLeft[rnd.Next(quadsLeft.Count)].QuadPt;
        }

        /// <summary>
        /// Maps a compass position to a quadrant point using the upper bounds: X runs 0..cenlim
        /// over columns and Y 0..cotlim over rows, with the middle at half of each bound. On a 3x3
        /// grid N is (1,0), SE is (2,2) and E is (2,1). On 2x2 the middle rounds down to 0, so N
        /// equals NW. Values not listed fall through to the center point.
        /// </summary>
        public System.Drawing.Point GetCornerQuadrant(Utility.CornerType aCrn)
        {
            int lolim = 0;
            int hilim = 0;
            int cenlim = this.Quadrants.GetUpperBound(0);
            int cotlim = this.Quadrants.GetUpperBound(1);
            int cen_x = (cenlim - lolim)/2;
            int cen_y = (cotlim - hilim)/2;
            switch (aCrn)
            {
                case CornerType.N:
                    return new System.Drawing.Point(cen_x, hilim);
                case CornerType.S:
                    return new System.Drawing.Point(cen_x, cotlim);
                case CornerType.NW:
                    return new System.Drawing.Point(lolim, hilim);
                case CornerType.NE:
                    return new System.Drawing.Point(cenlim, hilim);
                case CornerType.SW:
                    return new System.Drawing.Point(lolim, cotlim);
                case CornerType.SE:
                    return new System.Drawing.Point(cenlim, cotlim);
                case CornerType.W:
                    return new System.Drawing.Point(lolim, cen_y);
                case CornerType.E:
                    return new System.Drawing.Point(cenlim, cen_y);
                default:
                    break;
            }
            return new System.Drawing.Point(cen_x, cen_y);
        }

        /// <summary>
        /// Raises the allowed count one step at a time, so the first non-empty tier holds exactly
        /// the quadrants with the fewest sides. If every quadrant already has four or more sides,
        /// it returns null.
        /// </summary>
        private List<BoardQuadrant> GetAvailableQuadrants()
        {
            //check to see if still 0, if so return it
            List<BoardQuadrant> rv = GetAvailableQuadrants(0);
            if ((rv != null) && (rv.Count > 0))
            {
                return rv;
            }

            rv = GetAvailableQuadrants(1);
            if ((rv != null) && (rv.Count > 0))
            {
                return rv;
            }

            rv = GetAvailableQuadrants(2);
            if ((rv != null) && (rv.Count > 0))
            {
                return rv;
            }

            rv = GetAvailableQuadrants(3);
            if ((rv != null) && (rv.Count > 0))
            {
                return rv;
            }

            return null;//if nothing can be found, return null
        }

        //return the list of all quadrants with at most aMax sides assigned
        private List<BoardQuadrant> GetAvailableQuadrants(int aMax)
        {
            List<BoardQuadrant> rv = new List<BoardQuadrant>();
            BoardQuadrant[,] sTemp = this.Quadrants;
            int xHi = sTemp.GetUpperBound(0);
            int yHi = sTemp.GetUpperBound(1);

            for (int x = sTemp.GetLowerBound(0); x <= xHi; x++)
                for (int y = sTemp.GetLowerBound(1); y <= yHi; y++)
                {
                    BoardQuadrant curQuad = sTemp[x, y];
                    // Uses <=, so quadrants below aMax are included too. The parameterless
                    // overload relies on the lower tiers having come back empty first, which
                    // leaves only quadrants at exactly aMax.
                    if (curQuad.SidesAssigned.Count <= aMax)
                    {
                        rv.Add(curQuad);
                    }
                }
            return rv;
        }

        /// <summary>
        /// Looks up the quadrant by grid point and returns null for a point outside the grid,
        /// rather than an empty list.
        /// </summary>
        public List<Square> GetQuadrantDwellings(System.Drawing.Point aQuad, bool aOnlyUnOwned)
        {
            BoardQuadrant cq = GetQuadrant(aQuad);
            if (cq == null)
            {
                return null;
            }

            return cq.GetQuadrantDwellings(aOnlyUnOwned);
        }
    }
}
