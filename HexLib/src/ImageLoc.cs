/*
 * Holds one picture or caption to be drawn on a hex, with its offset from the hex center and its
 * size, and puts it on a canvas on request. ImType decides which of Sh or Tb is used, and
 * AddToCanvas skips NONE items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace HexLib
{
    public class ImageLoc
    {
        public enum ImageType { SHAPE, TEXTBLOCK, NONE };   // Rectangle is a Shape.

        // Data comes from scenerio to HEX it is sitting on.
        public ImageType ImType;

        public Shape Sh;
        public TextBlock Tb;
        public Point RelPos;       // Pos relative to the center of the underlying HEX position.

        public Double Height;
        public Double Width;

        public ImageLoc()
        {
            ImType = ImageType.NONE;

            Sh = null;
            RelPos = new Point();
            Tb = null;
            Height = 0.0;
            Width = 0.0;
        }

        /// <summary>
        /// Width and Height are copied from the shape at this moment, so later size changes to the
        /// shape do not reach them.
        /// </summary>
        public ImageLoc(Shape aSh, Point aRelPos)
        {
            ImType = ImageType.SHAPE;

            Sh = aSh;
            Tb = null;
            RelPos = aRelPos;
            Height = Sh.Height;
            Width = Sh.Width;
        }
        
        /// <summary>
        /// The caller supplies the TextBlock's size, because AddToCanvas needs it to center the
        /// text around RelPos.
        /// </summary>
        public ImageLoc(TextBlock aTb, Double aWidth, Double aHeight, Point aRelPos)
        {
            ImType = ImageType.TEXTBLOCK;

            Sh = null;
            Tb = aTb;
            RelPos = aRelPos;
            Height = aHeight;
            Width = aWidth;
        }

        public override string ToString()
        {
            return "ImType=" + ImType.ToString() +
                   ", Sh=" + ((Sh != null) ? Sh.Name : "null") +
                   ", Tb=" + ((Tb != null) ? Tb.Name : "null") +
                   ", RelPos= (X" + RelPos.X.ToString() + ",Y=" + RelPos.Y.ToString() + ")";
        }

        /// <summary>
        /// Places the element so its middle lands at the hex center plus RelPos. For example,
        /// center (130, 82), RelPos (10, -5), width 20 and height 10 give left 130 and top 72. An
        /// element can have only one parent, so adding one that is already in a panel throws.
        /// </summary>
        public void AddToCanvas(Canvas aCanvas, double aCenterX, double aCenterY)
        {
            switch (ImType)
            {
                default:
                    break;
                case ImageType.SHAPE:
                    Canvas.SetLeft(Sh, aCenterX + RelPos.X - Width / 2);
                    Canvas.SetTop(Sh, aCenterY + RelPos.Y - Height / 2);
                    aCanvas.Children.Add(Sh);
                    break;
                case ImageType.TEXTBLOCK:
                    Canvas.SetLeft(Tb, aCenterX + RelPos.X - Width / 2);
                    Canvas.SetTop(Tb, aCenterY + RelPos.Y - Height / 2);
                    aCanvas.Children.Add(Tb);
                    break;
            }

        }
    }
}
