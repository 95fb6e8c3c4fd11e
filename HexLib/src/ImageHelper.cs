/*
 * Builds WPF visuals from text, rectangles and bitmaps: a two-layer drop-shadow caption, rectangle
 * copies, image-filled rectangles, and resized or rasterised bitmaps. The resize and rasterise
 * methods share one pipeline. They draw into a DrawingVisual, render it to a 96-DPI
 * RenderTargetBitmap, encode that as PNG into a memory stream and decode it back into a frozen
 * BitmapImage. CreateResizedRectangle feeds CopyAndResizeBitmapImage into CreateImageRectangle, so
 * the rectangle takes the size of the resized bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace HexLib
{
    public static class ImageHelper
    {
        /// <summary>
        /// Returns a fixed-size grid that holds the same text twice, with the shadow copy offset by
        /// margin.
        /// </summary>
        public static  Grid CreateShadowTexts(string textMain, double width, double height, Brush mainTextColor, Brush shadowTextColor, Thickness margin, int aFontSize)
        {
            Grid shadowTextsGrid = new Grid
            {
                Width = width,
                Height = height
            };

            // A Transparent fill is non-null, so the whole grid area responds to hit tests, not
            // just the glyphs.
            Rectangle shadowRect = new Rectangle
            {
                Fill = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            TextBlock shadowTextMain = new TextBlock
            {
                Text = textMain,
                Foreground = mainTextColor,
                FontSize = aFontSize,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            TextBlock shadowTextShad = new TextBlock
            {
                Text = textMain,
                Foreground = shadowTextColor,
                FontSize = aFontSize,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = margin
            };

            // Children go in back to front. A Grid draws later children on top, so the main text
            // covers the shadow and both cover the rectangle.
            shadowTextsGrid.Children.Add(shadowRect);
            shadowTextsGrid.Children.Add(shadowTextShad);
            shadowTextsGrid.Children.Add(shadowTextMain);

            return shadowTextsGrid;
        }


        /// <summary>
        /// Extension that builds a new rectangle with the original's brushes, stroke, corner radii,
        /// margin and alignment, but a new size and name. A null original throws.
        /// </summary>
        public static Rectangle CopyResizeRectangle(this Rectangle original, int aNewWidth, int aNewHeight, string newName)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            Rectangle copy = new Rectangle
            {
                Width = aNewWidth,
                Height = aNewHeight,
                Fill = original.Fill,
                Stroke = original.Stroke,
                StrokeThickness = original.StrokeThickness,
                RadiusX = original.RadiusX,
                RadiusY = original.RadiusY
            };

            copy.SetValue(FrameworkElement.NameProperty, newName); // Set the Name property if it's not already set in XAML
            copy.Margin = original.Margin;
            copy.HorizontalAlignment = original.HorizontalAlignment;
            copy.VerticalAlignment = original.VerticalAlignment;

            return copy;

        }

        /// <summary>
        /// Same as CopyResizeRectangle but keeps the original Width and Height.
        /// </summary>
        public static Rectangle CopyRectangle(this Rectangle original, string newName)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            Rectangle copy = new Rectangle
            {
                Width = original.Width,
                Height = original.Height,
                Fill = original.Fill,
                Stroke = original.Stroke,
                StrokeThickness = original.StrokeThickness,
                RadiusX = original.RadiusX,
                RadiusY = original.RadiusY
            };

            copy.SetValue(FrameworkElement.NameProperty, newName); // Set the Name property if it's not already set in XAML
            copy.Margin = original.Margin;
            copy.HorizontalAlignment = original.HorizontalAlignment;
            copy.VerticalAlignment = original.VerticalAlignment;

            return copy;

        }

        /// <summary>
        /// Wraps the bitmap in an ImageBrush and sizes the rectangle to the bitmap's Width and
        /// Height. WPF gives these in device-independent units derived from the image DPI, not in
        /// pixels.
        /// </summary>
        public static Rectangle CreateImageRectangle(BitmapImage aBi, string aTag, string aName)
        {
            // Load the image and create an ImageBrush
            ImageBrush imageBrush = new ImageBrush
            {
                ImageSource = aBi
            };

            Rectangle r = new Rectangle
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Name = aName,
                Tag = aTag,
                Width = aBi.Width,
                Height = aBi.Height,
                Fill = imageBrush
            };

            return r;
        }

        /// <summary>
        /// Resizes to width by height pixels. The axes scale independently, so a 200x100 source
        /// asked for 50x50 gets scaleX 0.25 and scaleY 0.5 and loses its aspect ratio.
        /// </summary>
        public static BitmapImage CopyAndResizeBitmapImage(BitmapImage sourceImage, double width, double height)
        {
            double scaleX = width / sourceImage.PixelWidth;
            double scaleY = height / sourceImage.PixelHeight;


            ScaleTransform scaleTransform = new ScaleTransform(scaleX, scaleY);

            TransformedBitmap transformedBitmap = new TransformedBitmap(sourceImage, scaleTransform);

            // The target size is truncated to whole pixels, so 40.7 becomes 40. At 96 DPI one
            // pixel equals one device-independent unit.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // DrawImage stretches the transformed bitmap into this rectangle.
                drawingContext.DrawImage(transformedBitmap, new Rect(0, 0, width, height));
            }

            // The visual's content is committed only when the DrawingContext closes, so rendering
            // comes after the using block.
            renderTargetBitmap.Render(drawingVisual);

            // The PNG round trip turns the render target into a BitmapImage, the type this method
            // returns.
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                // Rewind so the decoder reads the PNG from its first byte.
                memoryStream.Position = 0;

                BitmapImage resizedBitmapImage = new BitmapImage();
                resizedBitmapImage.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream.
                resizedBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                resizedBitmapImage.StreamSource = memoryStream;
                resizedBitmapImage.EndInit();
                // Freezing makes the bitmap immutable and usable from other threads.
                resizedBitmapImage.Freeze();

                return resizedBitmapImage;
            }
        }



        /// <summary>
        /// The double sizes select the double overload of CopyAndResizeBitmapImage, so they are
        /// truncated to whole pixels there.
        /// </summary>
        public static Rectangle CreateResizedRectangle(BitmapImage aBi, string aTag, string aName, double aWidth, double aHeight)
        {
            BitmapImage resizedBitmap = CopyAndResizeBitmapImage(aBi, aWidth, aHeight);
            if (resizedBitmap != null)
            {
                Rectangle imageRect = CreateImageRectangle(resizedBitmap, aTag, aName);
                return imageRect;
            }

            return null;
        }

        public static Rectangle CreateResizedRectangle(BitmapImage aBi, string aTag, double aWidth, double aHeight, int aId)
        {
            BitmapImage resizedBitmap = CopyAndResizeBitmapImage(aBi, aWidth, aHeight);
            if (resizedBitmap != null)
            {
                // The name is built from tag and id, e.g. tag "tree" and id 3 give "tree_3".
                Rectangle imageRect = CreateImageRectangle(resizedBitmap, aTag, aTag + "_" +  aId.ToString());
                return imageRect;
            }

            return null;
        }


        public static BitmapImage ConvertRectangleToBitmapImage(Rectangle rectangle)
        {
            // Takes the rectangle's own Width and Height, truncated to int.
            return ConvertRectangleToBitmapImage(rectangle, (int)rectangle.Width, (int)rectangle.Height);
        }

        /// <summary>
        /// Rasterises only the rectangle's Fill and Stroke at the given size. Effects, transforms
        /// and layout offsets play no part.
        /// </summary>
        public static BitmapImage ConvertRectangleToBitmapImage(this Rectangle rectangle, int width, int height)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The pen is centered on the rectangle's edge, so the half of the stroke that
                // falls outside the render target is clipped.
                drawingContext.DrawRectangle(rectangle.Fill, new Pen(rectangle.Stroke, rectangle.StrokeThickness), new Rect(0, 0, width, height));
            }

            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                memoryStream.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        public static BitmapImage CopyAndResizeBitmapImage(BitmapImage sourceImage, int width, int height)
        {
            // Casting to double avoids integer division, which would turn every downscale factor
            // into 0.
            double scaleX = (double)width / (double)sourceImage.PixelWidth;
            double scaleY = (double)height / (double)sourceImage.PixelHeight;


            ScaleTransform scaleTransform = new ScaleTransform(scaleX, scaleY);

            TransformedBitmap transformedBitmap = new TransformedBitmap(sourceImage, scaleTransform);

            // Same 96-DPI render and PNG round trip as the double overload, but with exact integer
            // sizes.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawImage(transformedBitmap, new Rect(0, 0, width, height));
            }

            renderTargetBitmap.Render(drawingVisual);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                encoder.Save(memoryStream);
                memoryStream.Position = 0;

                BitmapImage resizedBitmapImage = new BitmapImage();
                resizedBitmapImage.BeginInit();
                resizedBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                resizedBitmapImage.StreamSource = memoryStream;
                resizedBitmapImage.EndInit();
                resizedBitmapImage.Freeze();

                return resizedBitmapImage;
            }
        }

    }

}
