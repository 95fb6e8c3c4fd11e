namespace HexLib
{
    // Note that this class name has nothing to do with ZoomImageItem.
    // The purpose of this class is to store the size of a ZoomImageItem
    // at a particular Zoom level.
    public class ZoomLevelImageSize
    {
        public int mZoomLevel;
        public double mWidth;
        public double mHeight;

        public ZoomLevelImageSize(int zoomLevel, double width, double height)
        { 
            mZoomLevel = zoomLevel;
            mWidth = width;
            mHeight = height;
        }

        /// <summary>
        /// Copies all three fields, so the new object does not share data with the original.
        /// </summary>
        public ZoomLevelImageSize(ZoomLevelImageSize aZoomSize)
        {
            mZoomLevel = aZoomSize.mZoomLevel;
            mWidth = aZoomSize.mWidth;
            mHeight = aZoomSize.mHeight;
        }
    }
}
