/*
 * Builds the textured brushes used to paint terrain. The constructor loads five image brushes from
 * application resources once, and GetTerrainBrush picks among them by terrain type. Any other type
 * falls back to the brush from Terrain.GetTerrainColor.
 */
using System;

using WpfGameLib;

using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace OrcConquestLib
{
    public class BrushHolder
    {
        public Brush hlTiledBrush;
        public Brush mtTiledBrush;
        public Brush foTiledBrush;
        public Brush dsTiledBrush;
        public Brush clTiledBrush;
        public BrushHolder()
        {
            // Each path is resolved as a pack URI against the running application, so the image
            // must be included in it as a resource.
            this.hlTiledBrush = CreateTiledPatternBrush("images/hlsimp_10.png");
            this.mtTiledBrush = CreateTiledPatternBrush("images/mtsimp_10.png");
            this.foTiledBrush = CreateTiledPatternBrush("images/fosimp_10.png");
            this.dsTiledBrush = CreateTiledPatternBrush("images/dssimp_10.png");
            this.clTiledBrush = CreateTiledPatternBrush("images/clsimp_10.png");
        }

        /// <summary>
        /// Wraps the image in a DrawingBrush whose viewport equals the image's pixel size in
        /// absolute units, with no stretching. The picture therefore repeats at its native size
        /// instead of being scaled to fill the painted shape.
        /// </summary>
        public static System.Windows.Media.Brush CreateTiledPatternBrush(string resourcePath)
        {
            // Create a uri pointing to the application resource.
            Uri uriSource = new Uri("pack://application:,,,/" + resourcePath, UriKind.Absolute);

            // Use the uri to create the BitmapImage, which 
            // will be used by the ImageBrush.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uriSource;
            // OnLoad reads the whole image during EndInit, so PixelWidth and PixelHeight are
            // available on the following lines.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();

            ImageDrawing imageDrawing = new ImageDrawing();
            imageDrawing.Rect = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            imageDrawing.ImageSource = bitmap;

            DrawingBrush brush = new DrawingBrush(imageDrawing);
            brush.TileMode = TileMode.Tile;
            brush.Viewport = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            brush.ViewportUnits = BrushMappingMode.Absolute;
            brush.Stretch = Stretch.None;

            return brush;
        }

        /// <summary>
        /// Draws a 10x10 light blue square outlined in dark blue and tiles it every 10 units, so no
        /// image file is needed.
        /// </summary>
        public static System.Windows.Media.Brush CreateTiledPatternBrush()
        {
            GeometryDrawing newRect = new GeometryDrawing();
            newRect.Brush = Brushes.LightBlue;
            newRect.Geometry = new RectangleGeometry(new Rect(0, 0, 10, 10));
            newRect.Pen = new Pen(Brushes.DarkBlue, 1);

            DrawingBrush db=new DrawingBrush(newRect);
            db.TileMode = TileMode.Tile;
            db.Viewport = new Rect(0, 0, 10, 10);
            db.ViewportUnits = BrushMappingMode.Absolute;
            db.Stretch = Stretch.None;

            return db;
        }

        public Brush GetTerrainBrush(Terrain.TerrainType aTerType)
        {
            // The base color is the result for terrain types without a texture; each of the five
            // listed types replaces it with its tiled brush.
            Brush rv = Terrain.GetTerrainColor(aTerType);
            if (aTerType == Terrain.TerrainType.MOUNTAIN)
            {
                rv = mtTiledBrush;
            }
            else if (aTerType == Terrain.TerrainType.HILLS)
            {
                rv = hlTiledBrush;
            }
            else if (aTerType == Terrain.TerrainType.FOREST)
            {
                rv = foTiledBrush;
            }
            else if (aTerType == Terrain.TerrainType.DESERT)
            {
                rv = dsTiledBrush;
            }
            else if (aTerType == Terrain.TerrainType.CLEAR)
            {
                rv = clTiledBrush;
            }

            return rv;
        }

    }
}
