/*
 * Pairs an integer zoom level with a WPF Rectangle that shows an image at that zoom. Every
 * non-default constructor goes through one of the two Set overloads. Copying an item copies the
 * Rectangle reference, so copies share one shape. A static counter gives sequential ids to
 * rectangles built from bitmaps, and a static helper clones an Ellipse under a new name.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using H = HexLib.ImageHelper;

namespace HexLib
{
    public class ZoomImageItem
    {
        /// <summary>
        /// Shared by all instances; GetNextId pre-increments it, so ids handed out start at 1.
        /// </summary>
        public static int mNextId = 0;

        public static string CLASS_NAME = typeof(ZoomImageItem).ToString();

        // This holds an image and the corresponding zoom value

        private int mZoomLevel;
        public int ZoomLevelValue
        {
            get
            {
                return this.mZoomLevel;
            }
            set
            {
                this.mZoomLevel = value;
            }
        }

        private Rectangle mImageValue;
        public Rectangle ImageValue
        {
            get
            {
                return this.mImageValue;
            }
            set
            {
                this.mImageValue = value;
            }
        }

        #region Contructors

        /// <summary>
        /// Returns the item to its empty state: zoom level 0 and no rectangle, the case ToString
        /// reports as mImageValue=null.
        /// </summary>
        public void Reset()
        {
            mZoomLevel = 0;
            mImageValue = null;
        }

        public ZoomImageItem()
        {
            Reset();
        }

        public ZoomImageItem(int aZoomLevel, Rectangle aRect)
        {
            Set(aZoomLevel, aRect);
        }

        public ZoomImageItem(int aZoomLevel, string aTag, string aName, BitmapImage aBi, double aWidth, double aHeight)
        {
            // Each item built this way gets a fresh id from GetNextId. The tag and the requested
            // width and height go to the helper with it.
            Rectangle tRect = H.CreateResizedRectangle(aBi, aTag, aWidth, aHeight, GetNextId());

            Set(aZoomLevel, tRect);
        }

        public ZoomImageItem(ZoomImageItem aItem)
        {
            Set(aItem);
        }

        #endregion // Constructors

        #region Setters

        public void Set(int aZoomLevel, Rectangle aImageValue)
        {
            mZoomLevel = aZoomLevel;
            mImageValue = aImageValue;
        }

        public void Set(ZoomImageItem aFrom)
        {
            mZoomLevel = aFrom.mZoomLevel;
            // Only the reference is copied, so a change made to the Rectangle through either item
            // shows in both.
            mImageValue = aFrom.mImageValue;
        }

        #endregion // Setters

        #region ToString

        public static string ToStringP(ZoomImageItem aValue)
        {
            if (aValue == null)
            {
                return "null";
            }

            return aValue.ToString();
        }


        /// <summary>
        /// Name, Width and Height are read from the rectangle, so the null check has to come first.
        /// For example, zoom 2 with a 40x30 rectangle named a_2 gives mZoomLevel='2',
        /// mImageValue='a_2', W=40, H=30.
        /// </summary>
        public override string ToString()
        {
            if (this.mImageValue == null)
            {
                return "mZoomLevel='" + this.mZoomLevel.ToString() + "'" + ", mImageValue=null";
            }

            return
                "mZoomLevel='" + this.mZoomLevel.ToString() + "'" +
                ", mImageValue='" + this.mImageValue.Name + "'" +
                ", W=" + mImageValue.Width.ToString() +
                ", H=" + mImageValue.Height.ToString();
        }

        #endregion // ToString

        #region Utils

        public static int GetNextId()
        {
            // With the counter at 0, the first call returns 1 and leaves the counter at 1.
            return ++mNextId;
        }

        public static Shape CopyEllipse(Ellipse original, string newName)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));

            // Fill and Stroke are assigned as references, so the copy shares its brushes with the
            // original.
            var copy = new Ellipse
            {
                Width = original.Width,
                Height = original.Height,
                Fill = original.Fill,
                Stroke = original.Stroke,
                StrokeThickness = original.StrokeThickness
            };

            // Preserve spatial info from the original
            copy.SetValue(System.Windows.FrameworkElement.NameProperty, newName);
            copy.Margin = original.Margin;
            copy.HorizontalAlignment = original.HorizontalAlignment;
            copy.VerticalAlignment = original.VerticalAlignment;

            return copy;
        }

        #endregion // Utils

    } // End of class ZoomImageItem
} // End of namespace HexLib
