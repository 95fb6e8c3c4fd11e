/*
 * Static geometry and brush helpers: an even-odd point-in-polygon test, a grid-position calculator
 * that also handles negative columns, point rotation, and two ways to build a tiling image brush.
 * One brush comes from an application resource and the other from a file on disk. The methods
 * share no state and can be called in any order.
 */
using System;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace HexLib
{
    public static class Utility
    {

        /// <summary>
        /// Same even-odd ray cast as DrawHex.IsPointInPolygon: each edge crossing to the right of
        /// pt flips the result. A null polygon or one with no points gives false.
        /// </summary>
        public static bool IsPointInPolygon(Polygon aPoly, Point pt)
        {
            Int32 i, j, nvert;
            bool is_inside = false;

            if (aPoly == null)
                return false;

            nvert = aPoly.Points.Count;
            for (i = 0, j = nvert - 1; i < nvert; j = i++)
            {
                if (((aPoly.Points[i].Y > pt.Y) != (aPoly.Points[j].Y > pt.Y)) &&
                    (pt.X < (aPoly.Points[j].X - aPoly.Points[i].X) * (pt.Y - aPoly.Points[i].Y) / (aPoly.Points[j].Y - aPoly.Points[i].Y)
                    + aPoly.Points[i].X))

                    is_inside = !is_inside;
            }
            return is_inside;
        }



        public static void CalcXyCenter(int row, int col, double aHexWidth, double aHexHeight, int aStartBorderX, int aStartBorderY, out double x, out double y)
        {
            double d1y = aHexWidth * 0.37;
            double d1x = aHexWidth * 1.082;
            double d2x = aHexWidth * 1.51;
            double d2y = aHexHeight * 1.3;

            // Floor division, so negative columns pair up like positive ones: -1 and -2 both give
            // -1 and -3 gives -2. Plain col / 2 would give 0 for -1.
            int col_division_part = (col >= 0) ? (col / 2) : (col - 1) / 2;  // Adjust for negative col

            // col % 2 is -1 for negative odd columns, so taking the absolute value lets -1 and -3
            // get the odd shift too.
            int remainder = Math.Abs(col % 2);  // Get absolute remainder

            double odd_even_adj = (remainder == 0) ? 0.0 : d1y;
            double col_y_adj = -((col_division_part) * aHexHeight * 0.44) + odd_even_adj;
            double col_x_adj = -((col_division_part) * aHexWidth * 1.087);

            // Example with width 40, height 34.64, row 0 and col -1: part -1 gives col_x_adj
            // +43.48 and col_y_adj 15.24 + 14.8 = 30.04. So x = -60.4 + 43.48 + border and y =
            // 30.04 + border before centering.
            x = col * d2x + col_x_adj + row * d1x + aStartBorderX;
            y = row * d2y + col_y_adj + aStartBorderY;

            //? Adjust x and y to be the centers.
            x = x + aHexWidth / 2.0;
            y = y + aHexHeight / 2.0;
        }

        /// <summary>
        /// Same rotation as DrawHex.RotatePoint: a positive angle turns clockwise on WPF's downward
        /// Y axis.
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



        public static Brush CreateTiledPatternBrush(string resourcePath)
        {
            // Create a BitmapImage from the resource
            Uri patternUri = new Uri("pack://application:,,,/" + resourcePath, UriKind.Absolute);

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = patternUri;
            // OnLoad reads the image during EndInit, so PixelWidth and PixelHeight are known for
            // the drawing and viewport below.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            // Create an ImageDrawing from the BitmapImage
            ImageDrawing imageDrawing = new ImageDrawing();
            imageDrawing.Rect = new Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight);
            imageDrawing.ImageSource = bitmapImage;

            // Create a DrawingBrush from the ImageDrawing
            return new DrawingBrush(imageDrawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight),
                ViewportUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None
            };
        }




        /// <summary>
        /// Creates a tiled pattern brush from an image file.
        /// </summary>
        /// <param name="imagePath">Path to the image file on disk.</param>
        /// <returns>A Brush object with tiled pattern.</returns>
        public static Brush CreateTiledPatternBrushFromImagePath(string imagePath)
        {
            // Checking first gives a FileNotFoundException that names the path. The path must also
            // be absolute, because Uri with UriKind.Absolute rejects relative ones.
            if (!File.Exists(imagePath))
                throw new FileNotFoundException("Image file not found.", imagePath);

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(imagePath, UriKind.Absolute);
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            ImageDrawing imageDrawing = new ImageDrawing();
            imageDrawing.Rect = new Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight);
            imageDrawing.ImageSource = bitmapImage;

            return new DrawingBrush(imageDrawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, bitmapImage.PixelWidth, bitmapImage.PixelHeight),
                ViewportUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None
            };
        }




    }
}
