/*
 * Holds the geometry and hit-testing for a hex map and the settings used to generate one. CoordHex
 * keeps one cell's drawing data: a center, a size, a background and a list of positioned images.
 * It draws itself onto a WPF Canvas and turns a click point into a SelectedCoordHex, testing first
 * against the drawn polygon and then against the nearest image shape. HitArea gives an integer
 * alternative: a rectangle with two corner triangles cut away, using GFG for the triangle tests.
 * MapGeneratorData stores map size and per-player positions, and answers per-side questions by
 * mapping a side to a player key through Utility.mAllSettings.
 */
using HexLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media;

namespace OrcConquestLib
{
    /// <summary>
    /// Pairs an optional board cell position with an optional window position; either may be null
    /// independently.
    /// </summary>
    public class BoardWinPos
    {
        public Point? BoardPos { get; set; }
        public Point? WinPos { get; set; }

        public BoardWinPos(Point? boardPos, Point? winPos)
        {
            BoardPos = boardPos;
            WinPos = winPos;
        }

        /// <summary>
        /// A missing position prints as "null" rather than an empty string, so the output always
        /// shows both fields.
        /// </summary>
        public override string ToString() => $"BoardPos={BoardPos?.ToString() ?? "null"}, WinPos={WinPos?.ToString() ?? "null"}";
    }

    /// <summary>
    /// One hex cell on a canvas. It holds a center point, a size, a background and the images drawn
    /// relative to that center, and it can answer hit tests for clicks.
    /// </summary>
    public class CoordHex
    {
        public System.Windows.Media.Brush Background;
        /// <summary>
        /// Each image is placed at CenterPt plus its RelPos offset; GetClosestShape uses that same
        /// sum to measure distances.
        /// </summary>
        public List<ImageLoc>     Images;
        /// <summary>
        /// Assigned only by DrawTheHex, so hit tests use the polygon from the most recent draw of
        /// this hex.
        /// </summary>
        public System.Windows.Shapes.Polygon HexPoly;
        public System.Windows.Point     CenterPt;
        public int                Row;
        public int                Col;
        /// <summary>
        /// HexWidth is passed to DrawHex.Draw, and both width and height scale the unit slot
        /// offsets in SetMultiUnitOffset.
        /// </summary>
        public double             HexWidth;
        public double             HexHeight;
        public string             Name;
        /// <summary>
        /// Shared by every instance and used only to measure the coordinate label. Its size 14
        /// matches the TextBlock's FontSize, so the measured box fits the drawn text.
        /// </summary>
        private static System.Drawing.Font TbFont = new System.Drawing.Font("Arial", 14);

        /// <summary>
        /// Leaves Background and HexPoly null and the sizes at zero, so the hex has no usable shape
        /// until these are filled in and it is drawn.
        /// </summary>
        public CoordHex()
        {
            Images = new List<ImageLoc>();
            HexPoly = null;
            CenterPt = new System.Windows.Point(0.0, 0.0);
            Row = 0;
            Col = 0;
            // Set the width and height so the drawn lines will be the same for all.
            HexWidth = 0;
            HexHeight = 0;
            Name = "none";
        }

        public CoordHex(int         aRow, 
                        int         aCol,
                        double      aHexWidth, 
                        double      aHexHeight, 
                        System.Windows.Media.Brush aBackground, 
                        System.Windows.Point aCenterPt, 
                        List<ImageLoc> aImages, 
                        string      aName,
                        bool        aIncludeHexCoord)
        {
            // A fresh list is built so that appending the coordinate label below never changes the
            // caller's list; the caller's images come first and the label last.
            Images = new List<ImageLoc>();
            if (aImages != null && aImages.Count > 0)
            {
                Images.AddRange(aImages);
            }

			HexPoly = null;

			CenterPt = aCenterPt;
            Background = aBackground;
            Row = aRow;
            Col = aCol;
            // The label is placed using Utility.ZoomImageCpx sizes, not HexWidth/HexHeight, so
            // running this before those fields are set does not affect its position.
            if (aIncludeHexCoord)
            {
                DrawHexCoords(Images);
            }

            // Set the width and height so the drawn lines will be the same for all.
            HexWidth = aHexWidth;
            HexHeight = aHexHeight;

            Name = aName;
        }


        //---------  Returns T/F
		public bool IsPointInPolygon(System.Windows.Point pt)
		{
			return HexLib.Utility.IsPointInPolygon(HexPoly, pt);
		}

		//---------  Returns NULL  OR < Shape, pt >
		public SelectedCoordHex IsPointInHex(System.Windows.Point pt)
		{
            if(!HexLib.Utility.IsPointInPolygon(HexPoly, pt))
            {
                // No point was found.
                return null;
            }

            // Find the closest shape to the point that was clicked on.
            // May return null.
            System.Windows.Shapes.Shape shape = GetClosestShape(pt);
            if (shape != null)
            {
                return new SelectedCoordHex(SelectedCoordHex.SelectType.SHAPE, shape, this);
            }

            // Shape not found, but still in the hex polygon.
            return new SelectedCoordHex(SelectedCoordHex.SelectType.HEX, null, this);
        }

        /// <summary>
        /// Returns the image shape whose center is nearest to pt, counting only shapes where pt
        /// lies within half the smaller of the shape's ActualWidth and ActualHeight. For example, a
        /// 40x30 shape gives a radius of 15, so a click 12 away qualifies and one 16 away does not.
        /// Because the comparison is strictly smaller, the earlier image in the list wins a tie.
        /// </summary>
        private System.Windows.Shapes.Shape GetClosestShape(System.Windows.Point pt)
        {
            int lastIdx = 0;
            System.Windows.Shapes.Shape foundShape = null;

            // Starts far larger than any canvas distance, so the first shape within its radius
            // always replaces it.
            double closestDist = 999999999999999;

            for (lastIdx = 0; lastIdx < Images.Count; lastIdx++)
            {
                ImageLoc curImageLoc = Images[lastIdx];

                // Skip the non-shape ones.
                if (curImageLoc.Sh.Name == ""               ||
                    curImageLoc.Sh.Name.StartsWith("vill0") ||
                    curImageLoc.Sh.Name.StartsWith("town0") ||
                    curImageLoc.Sh.Name.StartsWith("city0") ||
                    curImageLoc.Sh.Name.StartsWith("metropolis"))
                {
                    continue;
                }

                // Find distance from Shape center point to the input point.
                double dist = Utility.GetDistance(GetUnitCenterPoint(curImageLoc.RelPos), pt);

                double shapeW = curImageLoc.Sh.ActualWidth;
                double shapeH = curImageLoc.Sh.ActualHeight;

                // Smaller of the 2.
                double rad = (Math.Min(shapeW, shapeH) / 2.0) ;

                // Points outside the shape's inscribed radius are ignored even when this is the
                // nearest shape.
                if (dist > rad) continue;

                if (dist < closestDist)
                {
                    closestDist = dist;
                    foundShape = curImageLoc.Sh;
                }
            }
            return foundShape;
        }

        /// <summary>
        /// Works out a unit's absolute center for slot index aUnitIdx by filling a temporary
        /// ImageLoc with the slot offset and adding it to CenterPt. Indices other than 0 to 3 leave
        /// RelPos as the ImageLoc constructor set it.
        /// </summary>
        private System.Windows.Point GetSetUnitCenterPointByIndex(int aUnitIdx)
        {
            ImageLoc tmpImage = new ImageLoc();
            // Find unit offset from hex center based on the unit index.
            // There's a maximum of 4 units.
            SetMultiUnitOffset(tmpImage, aUnitIdx, 4, HexWidth, HexHeight);

            // Set the unit's center point based on the offset we got in the function above.
            return new System.Windows.Point(CenterPt.X + tmpImage.RelPos.X,
                                 CenterPt.Y + tmpImage.RelPos.Y);
        }

        private System.Windows.Point GetUnitCenterPoint(System.Windows.Point aRelPos)
        {
            // Set the unit's center point from the hex center and the relative offset.
            return new System.Windows.Point(CenterPt.X + aRelPos.X,
                                 CenterPt.Y + aRelPos.Y);
        }

        /// <summary>
        /// Recomputes the center from Row and Col through Utility.ZoomImageCpx, independently of
        /// the stored CenterPt field.
        /// </summary>
        public System.Windows.Point GetCenterPoint()
        {
            double centerX, centerY;
            Utility.ZoomImageCpx.CalcXyCenter(Row, Col, out centerX, out centerY);
            return new System.Windows.Point(centerX, centerY);
        }

        /// <summary>
        /// Keeps the polygon returned by the drawing call, since IsPointInHex and IsPointInPolygon
        /// test against it; drawing again replaces it.
        /// </summary>
        public void DrawTheHex(System.Windows.Controls.Canvas aCanvas)
        {
			HexPoly = HexLib.DrawHex.Draw(aCanvas, 
                                         CenterPt.X, CenterPt.Y, 
                                         Background, 
                                         HexWidth);
        }

        /// <summary>
        /// Images are positioned from the current CenterPt, so moving the hex before this call
        /// moves all its units with it.
        /// </summary>
        public void DrawTheUnits(System.Windows.Controls.Canvas aCanvas)
        {
            HexLib.DrawHex.DrawImages(aCanvas, CenterPt.X, CenterPt.Y, Images);
        }

        public override string ToString()
        {
			return "Ch: R,C=[" + Row.ToString() + "," + Col.ToString() + "], CenterPt=" + CenterPt.ToString();
        }

        /// <summary>
        /// Sets fixed slot offsets as fractions of the hex size: slots 0 and 1 lie right and below
        /// the center, slots 2 and 3 left and above. For a 100x86 hex, slot 0 gives (20, 25.8) and
        /// slot 2 gives (-50, -28.38). Any other index leaves RelPos unchanged.
        /// </summary>
        private void SetMultiUnitOffset(HexLib.ImageLoc il, int aUnitIdx, int aNumUnitsDrawPerHex, double aHexWidth, double aHexHeight)
        {
            // Find unit center offset from hex center based on total unit amount and unit indexes.
            if (aUnitIdx == 0) {
                il.RelPos = new System.Windows.Point(aHexWidth*0.2, aHexHeight*0.30);
            }
            else if (aUnitIdx == 1)
            {
                il.RelPos = new System.Windows.Point(aHexWidth * 0.6, aHexHeight * 0.22);
            }
            else if (aUnitIdx == 2)
            {
                il.RelPos = new System.Windows.Point(-aHexWidth * 0.5, -aHexHeight * 0.33);
            }
            else if (aUnitIdx == 3)
            {
                il.RelPos = new System.Windows.Point(-aHexWidth * 0.1, -aHexHeight * 0.4);
            }
        }

        /// <summary>
        /// Appends a "(row,col)" label as an image. Its width and height are measured in GDI with
        /// TbFont, and it is offset one fifth of a hex width right and one third of a hex height
        /// down from the center; a 100x90 hex gives (20, 30).
        /// </summary>
        private void DrawHexCoords(List<ImageLoc> images)
        {
            System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
            tb.Text = "(" + Row + "," + Col + ")";
            tb.FontSize = 14;
            System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(tb.Text, TbFont);
            // Move the coords a little bit right from the center.
            double x = Utility.ZoomImageCpx.HexWidth / 5.0;
            // Move the coords a little bit lower from the center.
            double y = Utility.ZoomImageCpx.HexHeight / 3.0;

            ImageLoc il = new ImageLoc(tb, size.Width, size.Height, new System.Windows.Point(x, y));
            images.Add(il);
        }

        /// <summary>
        /// Scans the hexes in list order and returns the first hit, so where polygons overlap at
        /// shared edges, list order decides. An empty list returns null.
        /// </summary>
        public static SelectedCoordHex GetHexFromList(List<CoordHex>        aHexes,
                                                      System.Windows.Point  aPoint)
        {
            SelectedCoordHex foundCh = null;
            foreach (CoordHex curH in aHexes)
            {
                if ((foundCh = curH.IsPointInHex(aPoint)) != null)
                {
                    return foundCh;
                }
            }

            // No point in any hex of the list was found.
            return null;
        }

    }

    /// <summary>
    /// Result of a CoordHex hit test: SelType says whether a shape or only the hex was hit, Rect
    /// holds the shape for SHAPE and is null for HEX, and Hex is the cell that was hit.
    /// </summary>
    public class SelectedCoordHex
    {
        public enum SelectType { SHAPE, HEX };
        public SelectType SelType;
        public System.Windows.Shapes.Shape Rect;
        public CoordHex Hex;
        public SelectedCoordHex(SelectType selType, System.Windows.Shapes.Shape aImg, CoordHex aHex)
        {
            SelType = selType;
            Rect = aImg;
            Hex = aHex;
        }

        public override string ToString()
        {
            return "SelType=" + SelType.ToString() + 
                   ", Img=" + (Rect != null ? ("'" + Rect.Name + "'") : "null") +
                   ", Hex=" + (Hex != null  ? ("'" + Hex.ToString() + "'") : "null");
        }
    }

    //         *
    //       /   \
    //      /  1  \
    //     /=======\
    //    / \       \
    //   /   \   2   \
    //  *=====*=======*
    //  \           /
    //   \    3    /
    //    \       /
    //     \     /
    //      \   /
    //       \ /
    //        *
    public class HitArea
    {
        /// <summary>
        /// Row and Col identify the cell; the clickable region is MainArea minus the lower-left and
        /// upper-right triangles, as sketched above, all in integer pixels.
        /// </summary>
        public int Row { get; set; }
        public int Col { get; set; }
        public System.Drawing.Rectangle MainArea;
        private GFG LowerLeftTriangle;
        private GFG UpperRightTriangle;

        public HitArea()
        {
            Row = 0;
            Col = 0;
            MainArea = System.Drawing.Rectangle.Empty;
            LowerLeftTriangle = new GFG();
            UpperRightTriangle = new GFG();
        }

        /// <summary>
        /// Builds the cut triangles from MainArea. For X=0, Y=0, W=100, H=80, the lower-left
        /// triangle is (0,0),(0,80),(40,80) and the upper-right is (55,0),(100,0),(100,80). The
        /// fractional corners are truncated toward zero by the int casts.
        /// </summary>
        public HitArea(int aRow, int aCol, System.Drawing.Rectangle aMainArea)
        {
            Row = aRow;
            Col = aCol;
            MainArea = aMainArea;

            LowerLeftTriangle = new GFG(
                aMainArea.X, aMainArea.Y,
                aMainArea.X, aMainArea.Y + aMainArea.Height,
                (int)((double)aMainArea.X + (double)aMainArea.Width * 0.4), aMainArea.Y + aMainArea.Height);

            UpperRightTriangle = new GFG(
                aMainArea.X + (int)((double)aMainArea.Width * 0.55), aMainArea.Y,
                aMainArea.X + aMainArea.Width, aMainArea.Y,
                aMainArea.X + aMainArea.Width, aMainArea.Y + aMainArea.Height);
        }

        /// <summary>
        /// The rectangle test is half-open: the right and bottom edges are outside. Points exactly
        /// on a triangle edge count as inside the triangle and are rejected. With the 100x80
        /// example, (10,70) falls in the lower-left cut and misses, while (50,40) is a hit.
        /// </summary>
        public bool IsInHitArea(int aX, int aY)
        {
            // Not even in the main square.
            if (aX < MainArea.X || MainArea.X + MainArea.Width <= aX || aY < MainArea.Y || MainArea.Y + MainArea.Height <= aY)
            {
                // Outside hit area
                return false;
            }

            // Cut upper-right and lower-left triangles.
            if (LowerLeftTriangle.IsPointInTriangle(aX, aY) ||
                UpperRightTriangle.IsPointInTriangle(aX, aY))
            {
                return false;
            }

            // InHitArea
            return true;
        }

        /// <summary>
        /// Sorts the triangle's vertices by Y and then X, and returns its three edges with every
        /// point shifted so the first sorted vertex becomes the origin. For (0,0),(0,80),(40,80)
        /// the edges come out as (0,0)-(0,80), (0,80)-(40,80) and (0,0)-(40,80).
        /// </summary>
        public List<System.Tuple<System.Windows.Point, System.Windows.Point>> GetLowerLeftTriline()
        {
            List<System.Windows.Point> pl = new List<System.Windows.Point>
            {
                new System.Windows.Point(LowerLeftTriangle.Tri1_X, LowerLeftTriangle.Tri1_Y),
                new System.Windows.Point(LowerLeftTriangle.Tri2_X, LowerLeftTriangle.Tri2_Y),
                new System.Windows.Point(LowerLeftTriangle.Tri3_X, LowerLeftTriangle.Tri3_Y)
            };
            
            pl.Sort(YxAscending);

            var line0 = PointRight(pl[0], pl[1], pl[0]);
            var line1 = PointRight(pl[2], pl[1], pl[0]);
            var line2 = PointRight(pl[0], pl[2], pl[0]);

            return new List<Tuple<System.Windows.Point, System.Windows.Point>>()
            {
                line0,
                line1,
                line2,
            };
        }


        /// <summary>
        /// Uses the same sort-and-shift procedure as GetLowerLeftTriline, applied to the
        /// upper-right cut triangle.
        /// </summary>
        public List<System.Tuple<System.Windows.Point, System.Windows.Point>> GetUpperRightTriline()
        {
            List<System.Windows.Point> pl = new List<System.Windows.Point>
            {
                new System.Windows.Point(UpperRightTriangle.Tri1_X, UpperRightTriangle.Tri1_Y),
                new System.Windows.Point(UpperRightTriangle.Tri2_X, UpperRightTriangle.Tri2_Y),
                new System.Windows.Point(UpperRightTriangle.Tri3_X, UpperRightTriangle.Tri3_Y)
            };

            pl.Sort(YxAscending);

            var line0 = PointRight(pl[0], pl[1], pl[0]);
            var line1 = PointRight(pl[2], pl[1], pl[0]);
            var line2 = PointRight(pl[0], pl[2], pl[0]);

            return new List<Tuple<System.Windows.Point, System.Windows.Point>>()
            {
                line0, line1, line2,
            };
        }

        /// <summary>
        /// Uses the same procedure for any triangle passed in, so the two methods above could be
        /// expressed as calls to this one with their own triangle.
        /// </summary>
        public List<System.Tuple<System.Windows.Point, System.Windows.Point>> GetTriline(GFG aTri)
        {
            List<System.Windows.Point> pl = new List<System.Windows.Point>
            {
                new System.Windows.Point(aTri.Tri1_X, aTri.Tri1_Y),
                new System.Windows.Point(aTri.Tri2_X, aTri.Tri2_Y),
                new System.Windows.Point(aTri.Tri3_X, aTri.Tri3_Y)
            };

            pl.Sort(YxAscending);

            var line0 = PointRight(pl[0], pl[1], pl[0]);
            var line1 = PointRight(pl[2], pl[1], pl[0]);
            var line2 = PointRight(pl[0], pl[2], pl[0]);

            return new List<Tuple<System.Windows.Point, System.Windows.Point>>()
            {
                line0, line1, line2,
            };
        }

        /// <summary>
        /// Shifts both points by refPoint. It keeps the given order when the first point has the
        /// smaller Y, or failing that the smaller X; otherwise it swaps them. For (40,80) and
        /// (0,80), Y ties and 40 is not less than 0, so the pair comes back as (0,80),(40,80).
        /// </summary>
        private Tuple<System.Windows.Point, System.Windows.Point> PointRight(System.Windows.Point point1, System.Windows.Point point2, System.Windows.Point refPoint)
        {
            System.Windows.Point right1 = new System.Windows.Point(
                point1.X - refPoint.X, point1.Y - refPoint.Y
                );

            System.Windows.Point right2 = new System.Windows.Point(
                point2.X - refPoint.X, point2.Y - refPoint.Y
                );

            if (right1.Y < right2.Y)
            {
                return new Tuple<System.Windows.Point, System.Windows.Point>(right1, right2);
            }
            else if (right1.X < right2.X)
            {
                return new Tuple<System.Windows.Point, System.Windows.Point>(right1, right2);
            }
            return new Tuple<System.Windows.Point, System.Windows.Point>(right2, right1);
        }

        /// <summary>
        /// Differences are truncated to int, so gaps under one unit would compare as equal; the
        /// points here come from int vertices, so their differences are whole numbers.
        /// </summary>
        private int YxAscending(System.Windows.Point x, System.Windows.Point y)
        {
            // Sort by y, then by x.
            if (x.Y != y.Y)
            {
                return (int)(x.Y - y.Y);
            }
            return (int)(x.X - y.X);
        }

        /// <summary>
        /// Casts the point to int, which truncates toward zero, and returns the first area in list
        /// order that contains it. Returns null when none does.
        /// </summary>
        public static HitArea FindPoint(System.Windows.Point aPt, List<HitArea> aHitAreas)
        {
            foreach (HitArea ha in aHitAreas)
            {
                if(ha.IsInHitArea((int)aPt.X, (int)aPt.Y))
                {
                    return ha;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A triangle with integer vertices, tested for containment by comparing the triangle's area
    /// with the sum of the three sub-triangles formed with the point.
    /// </summary>
    public class GFG
    {
        public int Tri1_X;
        public int Tri1_Y;
        public int Tri2_X;
        public int Tri2_Y;
        public int Tri3_X;
        public int Tri3_Y;

        public GFG()
        {
            Tri1_X = 0;
            Tri1_Y = 0;
            Tri2_X = 0;
            Tri2_Y = 0;
            Tri3_X = 0;
            Tri3_Y = 0;
        }

        public GFG(int aTri1_X, int aTri1_Y, int aTri2_X, int aTri2_Y, int aTri3_X, int aTri3_Y)
        {
            Tri1_X = aTri1_X;
            Tri1_Y = aTri1_Y;
            Tri2_X = aTri2_X;
            Tri2_Y = aTri2_Y;
            Tri3_X = aTri3_X;
            Tri3_Y = aTri3_Y;
        }

        public bool IsPointInTriangle(int aX, int aY)
        {
            return isInside(Tri1_X, Tri1_Y, Tri2_X, Tri2_Y, Tri3_X, Tri3_Y, aX, aY);
        }

        // A utility function to calculate area of triangle formed by (x1, y1), (x2, y2) and (x3, y3)
        static double area(int x1, int y1, int x2, int y2, int x3, int y3)
        {
            // Twice the area of an integer triangle is an integer, so halving it is exact in
            // double. That makes the exact equality in isInside reliable, and points on an edge
            // count as inside. For (0,0),(0,80),(40,80), the area is 1600.
            return Math.Abs((x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2)) / 2.0);
        }

        /* A function to check whether point P(x, y) lies inside the triangle formed
           by A(x1, y1), B(x2, y2) and C(x3, y3) */
        public static bool isInside(int x1, int y1, int x2, int y2, int x3, int y3, int x, int y)
        {

            /* Calculate area of triangle ABC */
            double A = area(x1, y1, x2, y2, x3, y3);

            /* Calculate area of triangle PBC */
            double A1 = area(x, y, x2, y2, x3, y3);

            /* Calculate area of triangle PAC */
            double A2 = area(x1, y1, x, y, x3, y3);

            /* Calculate area of triangle PAB */
            double A3 = area(x1, y1, x2, y2, x, y);

            /* Check if sum of A1, A2 and A3 is same as A */
            return (A == A1 + A2 + A3);
        }
    }

    /// <summary>
    /// Settings for generating a map: size, dwelling total, base terrain, per-player positions,
    /// neutral difficulty and scenario flags.
    /// </summary>
    public class MapGeneratorData
    {
        public int RowAmt { get; set; }
        public int ColAmt { get; set; }
        /// <summary>
        /// Total dwellings on the map; NotEnoughDwellings compares it with the sum requested by
        /// playing sides.
        /// </summary>
        public int DwAmt { get; set; }
        public int ChargeLineCol { get; set; }
        public string BaseTerrain { get; set; }
        /// <summary>
        /// The per-side lookups below call Find on this list, so it must be non-null; the
        /// parameterless constructor leaves it null.
        /// </summary>
        public List<PlayerPosition> PlayerPosL { get; set; }
        public Utility.NeutralDifficulty NeuDiff { get; set; }
        public List<ScenarioFlag> Flags { get; set; }

        public MapGeneratorData() { }
        public MapGeneratorData(int aRowAmt,
                                int aColAmt,
                                int aDwAmt,
                                string aBaseTerrain,
                                List<PlayerPosition> aPlayerPosL,
                                Utility.NeutralDifficulty aNeuDiff,
                                List<ScenarioFlag> aFlags)
        {
            RowAmt = aRowAmt;
            ColAmt = aColAmt;
            DwAmt = aDwAmt;
            BaseTerrain = aBaseTerrain;
            PlayerPosL = PlayerPosition.CopyList(aPlayerPosL);
            NeuDiff = aNeuDiff;

            // Flags gets its own list, so later adds or removes on the caller's list do not reach
            // it. A null aFlags makes the List constructor throw.
            Flags = new List<ScenarioFlag>(aFlags);
        }

        public override string ToString()
        {
            return "RowAmt=" + RowAmt.ToString() + ", ColAmt=" + ColAmt.ToString() + ", DwAmt=" + DwAmt.ToString() +
                 ", PlayerPosL=" + (PlayerPosL?.Count.ToString() ?? "null") + ", NeuDiff=" + NeuDiff.ToString() + 
                 ", BaseTerrain=" + BaseTerrain;
        }

        /// <summary>
        /// Each per-side lookup maps the side to a player key through Utility.mAllSettings and uses
        /// the first entry with that key. Without a match they fall back to 1 dwelling here, level
        /// 0, STAGNANT AI and ANY corner.
        /// </summary>
        public int GetSideDwellings(Utility.Side curSide) {
		    var key = Utility.mAllSettings.GetPlayerKeyFromSideValue(curSide);
		    PlayerPosition posData = PlayerPosL.Find(x => x.Key == key);
		    return posData?.DwAmt ?? 1;
	    }

        public int GetStartingLevel(Utility.Side curSide) {
		    var key = Utility.mAllSettings.GetPlayerKeyFromSideValue(curSide);
		    PlayerPosition posData = PlayerPosL.Find(x => x.Key == key);
		    return posData?.StartingExpLevel ?? 0;
	    }

        public PlayerItem.AiType GetSideAi(Utility.Side curSide) {
            var key = Utility.mAllSettings.GetPlayerKeyFromSideValue(curSide);
		    PlayerPosition posData = PlayerPosL.Find(x => x.Key == key);
		    return posData?.Ai ?? PlayerItem.AiType.STAGNANT;
	    }

        public Utility.CornerType GetSideCorner(Utility.Side curSide) {
            var key = Utility.mAllSettings.GetPlayerKeyFromSideValue(curSide);
            PlayerPosition posData = PlayerPosL.Find(x => x.Key == key);
            if (posData == null) return Utility.CornerType.ANY;
            return posData.Corner;
        }

        /// <summary>
        /// Returns the highest DwAmt over all entries, including non-playing ones, but never less
        /// than 2. Dwelling counts 1 and 3 give 3; counts 1 and 1 give 2.
        /// </summary>
        public int GetByLargestPlayer() {
            int maxDw = 2;
            foreach (PlayerPosition pl in PlayerPosL) {
                if (pl.DwAmt > maxDw) maxDw = pl.DwAmt;
            }
            return maxDw;
        }

        /// <summary>
        /// Sides are returned in PlayerPosL order, and entries whose AI is NONE are left out.
        /// </summary>
        internal List<Utility.Side> GetPlayingSides()
        {
            List<Utility.Side> sides = new List<Utility.Side>();
            foreach (PlayerPosition pl in PlayerPosL)
            {
                if (pl.Ai != PlayerItem.AiType.NONE)
                {
                    sides.Add(Utility.mAllSettings.GetSideValueFromPlayerKey(pl.Key));
                }
            }
            return sides;
        }

        /// <summary>
        /// Only entries with an AI other than NONE add to the need. With DwAmt 5 and two playing
        /// sides asking 3 each, 5 &lt; 6 gives true; an exact match counts as enough.
        /// </summary>
        public bool NotEnoughDwellings() {
            var needed = 0;
            foreach (var pos in PlayerPosL) {
                if (pos.Ai != PlayerItem.AiType.NONE) needed += pos.DwAmt;
            }
            return DwAmt < needed;
        }

        /// <summary>
        /// A null Flags list reads as having no flags rather than throwing.
        /// </summary>
        public bool HasFlag(string aKey)
        {
            return Flags?.Any(x => x.Key == aKey) ?? false;
        }
        /// <summary>
        /// Returns the first flag with the key, or null when there is no match or Flags is null.
        /// </summary>
        public ScenarioFlag GetFlag(string aKey)
        {
            return Flags?.Find(x => x.Key == aKey);
        }
    }
}
