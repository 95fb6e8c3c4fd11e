/*
 * Builds flattened, rotated hexagon polygons for a WPF canvas, places them on a staggered grid and
 * answers geometric questions about them. Draw and the CreatePoly overloads all pass through
 * CreatePolyS, filling in the default slant, rotation and stroke, and CalcXyCenter turns a row and
 * column into the center to pass in. The query methods read a polygon's vertices back in two ways:
 * GetHexCenterPoint uses their insertion order, and GetVertice uses their rank after sorting on Y
 * then X. Both assume the six-point layout that CreatePolyS produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace HexLib
{
    public class DrawHex
    {

        /// <summary>
        /// Multiplies each vertex's vertical offset before rotation, so the hexagon is half as tall
        /// as a regular one.
        /// </summary>
        public const double SLANT_FACTOR = 0.5;
        /// <summary>
        /// Default turn in degrees, applied about the center after flattening.
        /// </summary>
        public const double ROTATION_ANGLE_DEG = 30.0;
        /// <summary>
        /// Default canvas offsets that the short CalcXyCenter overload adds to every grid position.
        /// </summary>
        public const int START_BORDERX = 50;
        public const int START_BORDERY = 50;

        /// <summary>
        /// GetVertice treats these as ranks in the list sorted by Y then X. GetHexCenterPoint uses
        /// PT_UL and PT_LR as raw indices into Points instead.
        /// </summary>
        public const int PT_LR = 4;
        public const int PT_LL = 5;
        public const int PT_L = 3;
        public const int PT_UL = 1;
        public const int PT_UR = 0;
        public const int PT_R = 2;

        public static Polygon Draw(Canvas aCanvas, double aCenterX, double aCenterY, Brush aBackBrush, double aHexWidth)
        {
            // Height comes from width with the default slant, e.g. width 40 gives about 34.64.
            double hexHeight = GetHexHeightFromWidth(aHexWidth);

            return Draw(aCanvas, aCenterX, aCenterY, aBackBrush, aHexWidth, hexHeight);
        }

        public static Polygon Draw(Canvas aCanvas, double aCenterX, double aCenterY, Brush aBackBrush, double aHexWidth, double aHexHeight)
        {
            Polygon hexPoly = CreatePoly(aCenterX, aCenterY, aBackBrush, aHexWidth, aHexHeight);

            // The polygon's points are already in canvas coordinates, so adding it is enough to
            // place it.
            aCanvas.Children.Add(hexPoly);

            return hexPoly;
        }

        public static void DrawImages(Canvas aCanvas, double aCenterX, double aCenterY, List<ImageLoc> aImages)
        {
            // Images are added in list order, so later entries are drawn over earlier ones.
            foreach (ImageLoc il in aImages)
            {
                il.AddToCanvas(aCanvas, aCenterX, aCenterY);
            }
        }


        public static Polygon CreatePoly(double aCx, double aCy, Brush aBackBrush, double aHexWidth, double aHexHeight)
        {

            // Takes the default slant and rotation, and the one-pixel black stroke that the
            // overload below supplies.
            return CreatePoly(aCx, aCy, aBackBrush, aHexWidth, aHexHeight, SLANT_FACTOR, ROTATION_ANGLE_DEG);
        }

        public static Polygon CreatePoly(double aCx, double aCy, Brush aBackBrush, double aHexWidth, double aHexHeight,
                                        int aStrokeThickness, Brush aStroke)
        {
            return CreatePolyS(aCx, aCy, aBackBrush, aHexWidth, aHexHeight, SLANT_FACTOR, ROTATION_ANGLE_DEG, aStrokeThickness, aStroke);
        }

        public static Polygon CreatePoly(double aCx, double aCy, Brush aBackBrush, double aHexWidth, double aHexHeight, 
                                        double aSlantFactor, double aRotationAngle)
        {
            return CreatePolyS(aCx, aCy, aBackBrush, aHexWidth, aHexHeight, 
                               aSlantFactor, aRotationAngle, 1, Brushes.Black);
        }

        public static Polygon CreatePolyS(double aCx, double aCy, Brush aBackBrush, double aHexWidth, double aHexHeight, 
                                        double aSlantFactor, double aRotationAngle, int aStrokeThickness, Brush aStroke)
        {
            Polygon hexPoly = new Polygon();
            hexPoly.Stroke = aStroke;
            hexPoly.StrokeThickness = aStrokeThickness;
            hexPoly.Fill = aBackBrush;

            // Vertex i sits at i*60 degrees, and aHexWidth acts as the center-to-vertex radius, so
            // the unrotated shape spans twice that across. With width 40 and slant 0.5, vertex 1
            // starts at (cx+20, cy+17.32) before the turn.
            for (int i = 0; i < 6; i++)
            {
                double angle = i * 2 * Math.PI / 6;
                double px = aCx + aHexWidth * Math.Cos(angle);
                double py = aCy + aHexWidth * Math.Sin(angle) * aSlantFactor;
                Point point = new Point(px, py);
                // Every vertex turns about the same center, so opposite vertices stay symmetric
                // about it; GetHexCenterPoint depends on this.
                Point rotatedPoint = RotatePoint(point, new Point(aCx, aCy), aRotationAngle);
                hexPoly.Points.Add(rotatedPoint);
            }

            return hexPoly;
        }

        /// <summary>
        /// Standard 2D rotation about center. WPF's Y axis points down, so a positive angle turns
        /// clockwise on screen, e.g. (1,0) turned 90 degrees about the origin gives (0,1).
        /// </summary>
        public static Point RotatePoint(Point pt, Point center, double angleDeg)
        {
            double angleRad = angleDeg * Math.PI / 180;
            double x = pt.X - center.X;
            double y = pt.Y - center.Y;
            double xRot = center.X + x * Math.Cos(angleRad) - y * Math.Sin(angleRad);
            double yRot = center.Y + x * Math.Sin(angleRad) + y * Math.Cos(angleRad);
            return new Point(xRot, yRot);
        }

        public static void CalcXyCenter(int row, int col, double aHexWidth, double aHexHeight, out double x, out double y)
        {
            CalcXyCenter(row, col, aHexWidth, aHexHeight, START_BORDERX, START_BORDERY, out x, out y);
        }

        public static void CalcXyCenter(int row, int col, double aHexWidth, double aHexHeight, int aStartBorderX, int aStartBorderY, out double x, out double y)
        {
            // Spacing factors scale with the hex size. Each row steps right by d1x and down by
            // d2y, so rows run diagonally.
            double d1y = aHexWidth * 0.37;
            double d1x = aHexWidth * 1.082;
            double d2x = aHexWidth * 1.51;
            double d2y = aHexHeight * 1.3;

            // Odd columns shift down by d1y; with width 40 that is 14.8.
            double odd_even_adj = (col % 2 == 0) ? 0.0 : d1y;
            // Each completed column pair pulls the position back by fixed fractions, so the net
            // step alternates between columns. col / 2 truncates toward zero, so col -1 gets no
            // pair correction.
            double col_y_adj = -((col / 2) * aHexHeight * 0.44) + odd_even_adj;
            double col_x_adj = -((col / 2) * aHexWidth * 1.087);

            // Example with width 40, height 34.64 and row 0: col 1 gives x = 60.4 + 50 = 110.4 and
            // y = 14.8 + 50 = 64.8, which become 130.4 and 82.12 after centering.
            x = col * d2x + col_x_adj + row * d1x + aStartBorderX;
            y = row * d2y + col_y_adj + aStartBorderY;

            //? Adjust x and y to be the centers.
            x = x + aHexWidth / 2.0;
            y = y + aHexHeight / 2.0;
        }

        public static double GetHexHeightFromWidth(double aHexWidth)
        {
            return Math.Sqrt(3.0) * aHexWidth * SLANT_FACTOR;
        }

        /// <summary>
        /// Same formula with a caller-chosen slant; slant 1 gives the regular-hexagon ratio of
        /// sqrt(3) to 2.
        /// </summary>
        public static double GetHexHeightFromWidth(double aHexWidth, double aSlantFactor)
        {
            return Math.Sqrt(3.0) * aHexWidth * aSlantFactor;
        }

        /// <summary>
        /// Even-odd ray cast: each edge that a rightward horizontal ray from pt crosses flips the
        /// result, so an odd count means inside. A null polygon or one with no points gives false.
        /// </summary>
        public static bool IsPointInPolygon(Polygon HexPoly, Point pt)
        {
            Int32 i, j, nvert;
            bool is_inside = false;

            if (HexPoly == null)
                return false;

            nvert = HexPoly.Points.Count;
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                // The first test requires the edge to straddle pt.Y. This also keeps the division
                // from ever seeing two equal Y values.
                if (((HexPoly.Points[i].Y > pt.Y) != (HexPoly.Points[j].Y > pt.Y)) &&
                    (pt.X < (HexPoly.Points[j].X - HexPoly.Points[i].X) * (pt.Y - HexPoly.Points[i].Y) / (HexPoly.Points[j].Y - HexPoly.Points[i].Y)
                    + HexPoly.Points[i].X))
                    is_inside = !is_inside;
            }
            return is_inside;

        }

        /// <summary>
        /// Twice the distance from the center to the vertex ranked PT_L, i.e. the span through that
        /// vertex.
        /// </summary>
        public static double GetHexWidth(Polygon aHexPoly)
        {
            Point pt_c = GetHexCenterPoint(aHexPoly);

            Point v = GetVertice(aHexPoly, PT_L);

            return (Math.Sqrt((pt_c.X - v.X) * (pt_c.X - v.X) + (pt_c.Y - v.Y) * (pt_c.Y - v.Y)) * 2.0);
        }

        public static Point GetHexCenterPoint(Polygon aHexPoly)
        {
            // Midpoint of Points[1] and Points[4]. In a CreatePolyS polygon these are the vertices
            // at 60 and 240 degrees, which are opposite each other, so their midpoint is the
            // center.
            double x = aHexPoly.Points[PT_UL].X + (aHexPoly.Points[PT_LR].X - aHexPoly.Points[PT_UL].X) / 2.0;
            double y = aHexPoly.Points[PT_UL].Y + (aHexPoly.Points[PT_LR].Y - aHexPoly.Points[PT_UL].Y) / 2.0;
            return new Point(x, y);
        }

        public static Point PointInDirection(Polygon aHexPoly, int aDirection, double aDist)
        {
            Point ptC = GetHexCenterPoint(aHexPoly);
            return PointInDirection(aHexPoly, ptC, aDirection, aDist);
        }

        public static Point PointInDirection(Polygon aHexPoly, Point aCenterPt, int aDirection, double aDist)
        {
            // Directions outside 0..5 fall back to the center itself.
            if (aDirection < PT_UR || aDirection > PT_LL)
                return aCenterPt;

            Point v = GetVertice(aHexPoly, aDirection);
            (double, double) pt = GetPointAtXPercent(aCenterPt.X, aCenterPt.Y, v.X, v.Y, aDist);

            return new Point(pt.Item1, pt.Item2);
        }


        public static Point GetVertice(Polygon aHexPoly, int aDirection)
        {
            // The ranking does not depend on insertion order, and ties in Y go to the smaller X
            // first. For a six-point polygon, a direction above 5 makes the list indexer throw.
            List<Point> l = aHexPoly.Points.OrderBy(p => p.Y).ThenBy(p => p.X).ToList();
            return l[aDirection];
        }

        public static (double, double) GetPointAtXPercent(double x1, double y1, double x2, double y2, double perc)
        {
            // Linear interpolation; perc outside 0..1 extrapolates past either end.
            double x = x1 + (x2 - x1) * perc;
            double y = y1 + (y2 - y1) * perc;

            return (x, y);
        }
    }


}
