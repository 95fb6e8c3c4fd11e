/*
 * Describes one rectangular block of board squares, given by inclusive row and column bounds, and
 * answers questions about the squares inside it. The second constructor reads squares from
 * Utility.Work.Board and caches the dwellings it finds in Towns. The board must therefore already
 * be populated when a quadrant is built, and later changes to dwellings do not reach Towns. The
 * query methods re-read the board on each call. SidesAssigned records which sides have been placed
 * here, so the owning list can spread sides across quadrants.
 */
using System.Collections.Generic;

namespace OrcConquestLib
{
    public class BoardQuadrant//manage individual quadrant
    {
        /// <summary>
        /// Inclusive bounds in board coordinates: From is the top-left corner and To the
        /// bottom-right. Every loop below runs from From to To with &lt;=.
        /// </summary>
        public int FromQuadRow;
        public int FromQuadCol;
        public int ToQuadRow;
        public int ToQuadCol;
        /// <summary>
        /// Position of this quadrant within the quadrant grid (X is quadrant column, Y is quadrant
        /// row), not a board square.
        /// </summary>
        public System.Drawing.Point QuadPt;

        public List<Square> Towns;
        public List<Utility.Side> SidesAssigned;
        public BoardQuadrant()
        {
            FromQuadRow = 0;
            FromQuadCol = 0;
            ToQuadRow = 0;
            ToQuadCol = 0;
            Towns = new List<Square>();
            SidesAssigned = new List<Utility.Side>();
            QuadPt = new System.Drawing.Point(0, 0);
        }
        public BoardQuadrant(System.Drawing.Point aQuadPt,int aFromQuadRow, int aFromQuadCol, int aToQuadRow, int aToQuadCol)
        {
            this.FromQuadRow = aFromQuadRow;
            this.FromQuadCol = aFromQuadCol;
            this.ToQuadRow = aToQuadRow;
            this.ToQuadCol = aToQuadCol;

            Towns = new List<Square>();
            SidesAssigned = new List<Utility.Side>();
            this.QuadPt = aQuadPt;

            // Each square in the rectangle is dereferenced directly here, so the board must hold a
            // square at every position in range.
            for (int k = FromQuadRow; k <= ToQuadRow; k++)
                for (int l = FromQuadCol; l <= ToQuadCol; l++)
                {
                    Square tSq = Utility.Work.Board.GetSquare(k, l);
                    if (tSq.IsDwelling())
                    {
                        Towns.Add(tSq);
                    }
                }
        }

        /// <summary>
        /// Refuses a second side when aAllowMultiple is false, returning false without adding
        /// anything. With aAllowMultiple true the side is appended even if it is already in the
        /// list.
        /// </summary>
        public bool AssignSide(Utility.Side aSide, bool aAllowMultiple)
        {
            if (SidesAssigned.Count > 0 && (aAllowMultiple==false))
            {
                return false;
            }

            this.SidesAssigned.Add(aSide);
            return true;
        }

        public override string ToString()
        {
            return "QuadPt=" + QuadPt.ToString() + ", FromQuadRowCol=" + "[" + FromQuadRow.ToString() + "," + FromQuadCol.ToString() + "], ToQuadRowCol=" + "[" + ToQuadRow.ToString() + "," + ToQuadCol.ToString() + "], Towns=" + Towns.Count.ToString() + ", SidesAssigned=" + SidesAssigned.Count.ToString();
        }

        /// <summary>
        /// Counts only the towns cached at construction, so it reflects the board as it was then.
        /// </summary>
        internal bool MinDwellingsFilled(int aMinDwellings)
        {
            return (this.Towns.Count >= aMinDwellings);
        }

        /// <summary>
        /// Example: bounds 0..3 by 0..3 with aIncludeEdge false keep only rows 1..2 and columns
        /// 1..2, four squares before the water filter. Positions with no square are skipped.
        /// </summary>
        public List<Square> GetQuadrantSquares(bool aIncludeWater = false, bool aIncludeEdge = true)
        {
            List<Square> allSqL = new List<Square>();

            int r, c;
            for (r = this.FromQuadRow; r <= this.ToQuadRow; r++)
                for (c = this.FromQuadCol; c <= this.ToQuadCol; c++)
                {
                    //if want to exclude edge, check to see if this is edge quad. if so skip
                    //only add square if this isn't edge, or if it is edge we've chosen to include
                    //  edge anyway
                    if ((aIncludeEdge==true) || ((r != FromQuadRow) && (r != ToQuadRow) && (c != FromQuadCol) && (c != ToQuadCol)))
                    {
                        Square tSq = Utility.Work.Board.GetSquare(r, c);
                        if (tSq != null)
                        {
                            //if we are not including water, don't add this square
                            if ((aIncludeWater)||(!tSq.IsWater()))
                            {
                                allSqL.Add(tSq);
                            }
                        }
                    }
                }

            return allSqL;
        }

        /// <summary>
        /// Unlike Towns, this scans the board on each call, so it sees current ownership. With
        /// aOnlyUnOwned false it returns every dwelling in the rectangle.
        /// </summary>
        public List<Square> GetQuadrantDwellings(bool aOnlyUnOwned)
        {
            List<Square> allSqL = new List<Square>();

            int r, c;
            for (r = this.FromQuadRow; r <= this.ToQuadRow; r++)
                for (c = this.FromQuadCol; c <= this.ToQuadCol; c++)
                {
                    Square tSq = Utility.Work.Board.GetSquare(r, c);
                    if (tSq != null)
                    {
                        if (tSq.IsDwelling()
                            && ((!aOnlyUnOwned) || (tSq.IsUnOwned())))
                        {
                            allSqL.Add(tSq);
                        }
                    }
                }

            return allSqL;
        }

        /// <summary>
        /// The center is built as (column, row) to match how each square becomes a point, using
        /// integer halves: columns 4..7 and rows 0..3 give center (5,1). An empty list returns
        /// null, and on equal distances the earlier square wins because the test is strict.
        /// </summary>
        internal Square GetCentermostSquare(List<Square> aSqL)
        {
            Square centerMost = null;
            double closest = 999999.99;
            System.Drawing.Point quadCenter=new System.Drawing.Point(FromQuadCol + ((ToQuadCol - FromQuadCol) / 2), FromQuadRow + ((ToQuadRow - FromQuadRow) / 2));

            foreach (Square tSq in aSqL)
            {
                double curDist = Utility.GetDistance(new System.Drawing.Point(tSq.Col, tSq.Row), quadCenter);
                if (curDist < closest)
                {
                    closest = curDist;
                    centerMost = tSq;
                }
            }
            return centerMost;
        }

        /// <summary>
        /// Changes every square in the rectangle, including water and edge squares, unlike
        /// GetQuadrantSquares with its defaults.
        /// </summary>
        public void SetAllHexesToTerrain(Terrain.TerrainType aTerType)
        {
            List<Square> aSqL=GetAllQuadrantSquares();

            foreach (Square tSq in aSqL)
            {
                tSq.TerType = aTerType;
            }
        }

        private List<Square> GetAllQuadrantSquares()
        {
            List<Square> allSqL = new List<Square>();

            int r, c;
            for (r = this.FromQuadRow; r <= this.ToQuadRow; r++)
                for (c = this.FromQuadCol; c <= this.ToQuadCol; c++)
                {
                    Square tSq = Utility.Work.Board.GetSquare(r, c);
                    allSqL.Add(tSq);
                }
            return allSqL;
        }

    }
}
