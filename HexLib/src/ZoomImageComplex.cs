/*
 * Holds a named collection of ZoomImageList entries, each a set of images keyed by zoom level,
 * together with the hexagon geometry for the current zoom. LoadList fills the collection from
 * tagged bitmaps and replaces the hex size table HexZooms. The Add...SizeVersion methods then
 * append resized copies of existing entries under prefixed names. Lookups go by index or by header
 * and take the first match. SetZoomLevel picks a row from HexZooms to set the hex width, from
 * which the height follows, and CalcXyCenter and DrawTheHex place hexagons using that size and the
 * start borders.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Shapes;

namespace HexLib
{
    public class ZoomImageComplex
    {
        /// <summary>
        /// typeof(...).ToString() yields the namespace-qualified name, HexLib.ZoomImageComplex.
        /// </summary>
        public static string CLASS_NAME = typeof(ZoomImageComplex).ToString();

        public const double SlantFactor = DrawHex.SLANT_FACTOR;
        public const double RotationAngle = DrawHex.ROTATION_ANGLE_DEG;

        public ZoomLevelImageSizeList HexZooms;

        public double HexWidth { get { return mHexWidth; } }
        public double HexHeight { get { return mHexHeight; } }

        public int ZoomLevel { get { return mZoomLevel; } }

        private List<ZoomImageList> mTheList;

        private int mCurIdx;
        private string mHeader;
        /// <summary>
        /// Both default to 80, so height is not derived from width until SetHexWidth first runs.
        /// </summary>
        private double mHexWidth = 80;
        private double mHexHeight = 80;

        /// <summary>
        /// Levels are 1-based, running from 1 to HexZooms.GetCount(); Reset does not touch this
        /// field.
        /// </summary>
        private int mZoomLevel = 1;

        /// <summary>
        /// These are public fields read each time CalcXyCenter is called, so changing them moves
        /// every hexagon drawn afterwards.
        /// </summary>
        public int StartBorderX = DrawHex.START_BORDERX, StartBorderY = DrawHex.START_BORDERY;

        public List<ZoomImageList> TheListValue { get { return mTheList; } set { mTheList = value; } }

        public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }
        public string HeaderValue { get { return mHeader; } set { mHeader = value; } }

        public ZoomImageComplex()
        {
            Reset();
        }

        public ZoomImageComplex(List<ZoomImageList> aTheList, List<ZoomLevelImageSize> aImageSizes, int aCurIdx, string aHeader)
        {
            HexZooms = new ZoomLevelImageSizeList(aImageSizes, 0, "hexzooms");

            Set(aTheList, aCurIdx, aHeader);
        }

        /// <summary>
        /// The zoom level and hex size are copied here because Set only copies the list, index and
        /// header.
        /// </summary>
        public ZoomImageComplex(ZoomImageComplex aItem)
        {
            HexZooms = aItem.HexZooms;
            mZoomLevel = aItem.mZoomLevel;
            mHexWidth = aItem.mHexWidth;
            mHexHeight = aItem.mHexHeight;
            Set(aItem);
        }

        /// <summary>
        /// An out-of-range get returns null, and an out-of-range set is silently ignored, so this
        /// indexer can never grow the list; use AddItem for that.
        /// </summary>
        [XmlIgnore]
        public ZoomImageList this[int index]
        {
            get
            {
                if (index < 0 || index >= mTheList.Count)
                {
                    return null;
                }
                else
                {
                    return mTheList[index];
                }
            }
            set
            {
                if (index < 0 || index >= mTheList.Count)
                {
                    return; // nothing to do
                }
                else
                    mTheList[index] = value;
            }

        }

        public void Reset()
        {
            HexZooms = new ZoomLevelImageSizeList();

            mTheList = new List<ZoomImageList>();

            // -1 marks no current item, so GetCurrentItem returns null until CurIdxValue is set.
            mCurIdx = -1;
            mHeader = "unused";
        }

        public void Set(List<ZoomImageList> aTheList, int aCurIdx, string aHeader)
        {
            // A new List is built, so later adds or removes on the caller's list do not affect
            // this object.
            mTheList = new List<ZoomImageList>();
            foreach (ZoomImageList item in aTheList)
            {
                mTheList.Add(new ZoomImageList(item));
            }

            mCurIdx = aCurIdx;
            mHeader = aHeader;
        }

        /// <summary>
        /// Copies each list, but HexZooms is not copied; the copy constructor takes HexZooms itself.
        /// </summary>
        public void Set(ZoomImageComplex aFrom)
        {
            mTheList = new List<ZoomImageList>();
            foreach (ZoomImageList item in aFrom.mTheList)
            {
                mTheList.Add(new ZoomImageList(item));
            }

            mCurIdx = aFrom.mCurIdx;
            mHeader = aFrom.mHeader;
        }

        public void AddItem(ZoomImageList item)
        {
            // The item is wrapped in a new ZoomImageList rather than stored as passed, the same
            // way Set does it.
            ZoomImageList itemC = new ZoomImageList(item);
            mTheList.Add(itemC);
        }

        public int GetCount()
        {
            return mTheList.Count;
        }

        public ZoomImageList GetItem(int idx)
        {
            if (idx < 0 || idx >= mTheList.Count)
            {
                return null;
            }
            return mTheList[idx];
        }

        public bool RemoveAt(int aIdx)
        {
            if (aIdx < 0 || aIdx >= mTheList.Count)
            {
                return false;
            }

            // mCurIdx is not adjusted here: removing an entry before the current one makes
            // GetCurrentItem return the next entry, or null if the index now runs past the end.
            mTheList.RemoveAt(aIdx);

            return true;
        }

        /// <summary>
        /// This lets foreach run over a ZoomImageComplex directly; changing mTheList while such a
        /// loop runs makes the List enumerator throw InvalidOperationException.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            foreach (var item in mTheList)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns the index of the first header match and -1 if none matches; later duplicates are
        /// never found.
        /// </summary>
        public int FindZoomImageHeader(string aValue)
        {
            for (int i = 0; i < mTheList.Count; i++)
            {
                if (mTheList[i].HeaderValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }

        public ZoomImageList GetZoomImageHeader(string aValue)
        {
            foreach (ZoomImageList zImageList in mTheList)
            {
                if (zImageList.HeaderValue == aValue)
                {
                    return zImageList;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up in two steps, by header and then by zoom level, and returns null when the
        /// header is absent.
        /// </summary>
        public ZoomImageItem GetZoomImage(string aValue, int aLevel)
        {
            ZoomImageList zImageList = GetZoomImageHeader(aValue);
            if (zImageList == null)
            {
                return null;
            }
            return zImageList.GetZoomLevel(aLevel);
        }

        public ZoomImageList GetCurrentItem()
        {
            if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
            {
                return null;
            }
            return mTheList[mCurIdx];
        }

        public static string ToStringP(ZoomImageComplex aValue)
        {
            if (aValue == null)
            {
                return "null";
            }
            return aValue.ToString();
        }

        public override string ToString()
        {
            string txtMore = "mTheList= "+(mTheList==null ? "null" : "(Cnt="+mTheList.Count + ")")
                + ", mCurIdx=" + mCurIdx + ", mHeader='" + mHeader + "'";
 
            return "C: " + txtMore;
        }

        public void LoadList(string aHeader, List<ZoomLevelImageSize> hexZooms, List<TagBmp> aTagBmpL, List<ZoomLevelImageSize> aZoomUnits)
        {
            // The existing entries are discarded, so each call rebuilds the collection from
            // scratch.
            mTheList.Clear();

            HeaderValue = aHeader;
            HexZooms = new ZoomLevelImageSizeList(hexZooms, 0, "hexzooms");

            // Each TagBmp produces one entry in input order, all sharing the same aZoomUnits
            // table; a TagBmp whose Bmp is null is passed on as null.
            for (int l = 0; l < aTagBmpL.Count; l++)
            {
                var bmpW = aTagBmpL[l].Bmp;
                var imgName = aTagBmpL[l].IdName;
                var imageItemList = new ZoomImageList();
                imageItemList.LoadList(bmpW, imgName, aZoomUnits);

                mTheList.Add(imageItemList);
            }
        }

        /// <summary>
        /// For each named entry found, every zoom-level image is scaled to half size, and the
        /// result is appended under header aPrefix + name. Names not found are skipped and the
        /// source entry stays. The int cast truncates, so a width of 75 becomes 37. Calling this
        /// twice with the same prefix adds a second entry with the same header, which header
        /// lookups never reach.
        /// </summary>
        public void AddHalfSizeVersion(string aPrefix, List<string> aImageL)
        {
            foreach (string item in aImageL)
            {
                ZoomImageList zImageList = GetZoomImageHeader(item);
                if (zImageList != null)
                {
                    List<ZoomImageItem> itemL = new List<ZoomImageItem>();
                    foreach (ZoomImageItem levelD in zImageList)
                    {
                        Rectangle rectShape = ImageHelper.CopyResizeRectangle(levelD.ImageValue,
                            ((int)(levelD.ImageValue.Width * 0.5)), ((int)(levelD.ImageValue.Height * 0.5)),
                            aPrefix + levelD.ImageValue.Name);
                        itemL.Add(new ZoomImageItem(levelD.ZoomLevelValue, rectShape));
                    }
                    ZoomImageList theList = new ZoomImageList(itemL, 0, aPrefix + item);
                    mTheList.Add(theList);
                }
            }
        }
        /// <summary>
        /// Works like AddHalfSizeVersion but with a factor of 2.0, so a width of 75 becomes 150;
        /// zoom levels are kept unchanged.
        /// </summary>
        public void AddDoubleSizeVersion(string aPrefix, List<string> aImageL)
        {
            foreach (string item in aImageL)
            {
                ZoomImageList zImageList = GetZoomImageHeader(item);
                if (zImageList != null)
                {
                    List<ZoomImageItem> itemL = new List<ZoomImageItem>();
                    foreach (ZoomImageItem levelD in zImageList)
                    {
                        Rectangle rectShape = ImageHelper.CopyResizeRectangle(levelD.ImageValue,
                            ((int)(levelD.ImageValue.Width * 2.0)), ((int)(levelD.ImageValue.Height * 2.0)),
                            aPrefix + levelD.ImageValue.Name);
                        itemL.Add(new ZoomImageItem(levelD.ZoomLevelValue, rectShape));
                    }
                    ZoomImageList theList = new ZoomImageList(itemL, 0, aPrefix + item);
                    mTheList.Add(theList);
                }
            }
        }
        /// <summary>
        /// Works like AddHalfSizeVersion but with a factor of 4.0, so a width of 75 becomes 300.
        /// </summary>
        public void AddQuadrupleSizeVersion(string aPrefix, List<string> aImageL)
        {
            foreach (string item in aImageL)
            {
                ZoomImageList zImageList = GetZoomImageHeader(item);
                if (zImageList != null)
                {
                    List<ZoomImageItem> itemL = new List<ZoomImageItem>();
                    foreach (ZoomImageItem levelD in zImageList)
                    {
                        Rectangle rectShape = ImageHelper.CopyResizeRectangle(levelD.ImageValue,
                            ((int)(levelD.ImageValue.Width * 4.0)), ((int)(levelD.ImageValue.Height * 4.0)),
                            aPrefix + levelD.ImageValue.Name);
                        itemL.Add(new ZoomImageItem(levelD.ZoomLevelValue, rectShape));
                    }
                    ZoomImageList theList = new ZoomImageList(itemL, 0, aPrefix + item);
                    mTheList.Add(theList);
                }
            }
        }

        /// <summary>
        /// An out-of-range level returns the nearest bound without changing mZoomLevel or the hex
        /// size. For example, with 5 entries in HexZooms, a call with 7 returns 5 and leaves the
        /// state as it was. An in-range level is always stored, even if its size lookup returns
        /// null and the width stays unchanged.
        /// </summary>
        public int SetZoomLevel(int aLevel)
        {
            if (aLevel < 1)
                return 1;
            else if (aLevel > HexZooms.GetCount())
                return HexZooms.GetCount();

            var zoomLevel = HexZooms.GetZoomLevel(aLevel);
            if (zoomLevel != null)
            {
                SetHexWidth(zoomLevel.mWidth);
            }

            mZoomLevel = aLevel;
            return aLevel;
        }

        public void SetHexWidth(double width)
        {
            mHexWidth = width;
            // sqrt(3) is about 1.732, so a width of 80 gives a height of about 138.56 times
            // SlantFactor.
            mHexHeight = Math.Sqrt(3.0) * mHexWidth * SlantFactor;
        }

        public void CalcXyCenter(int row, int col, out double centerX, out double centerY)
        {
            // The result depends on the width and height set by the last SetZoomLevel or
            // SetHexWidth call.
            Utility.CalcXyCenter(row, col, mHexWidth, mHexHeight, StartBorderX, StartBorderY, out centerX, out centerY);
        }

        public System.Windows.Shapes.Polygon DrawTheHex(System.Windows.Controls.Canvas aCanvas, int aRow, int aCol,
                System.Windows.Media.Brush fillBrush)
        {
            double centerX, centerY;
            CalcXyCenter(aRow, aCol, out centerX, out centerY);
            return DrawHex.Draw(aCanvas, centerX, centerY, fillBrush, HexWidth);
        }

        /// <summary>
        /// This only computes the target level clamped to 1 through HexZooms.GetCount(): at level 4
        /// of 5, ZoomIn(3) returns 5. mZoomLevel itself is not changed.
        /// </summary>
        public int ZoomIn(int aAmt)
        {
            int adjAmt = ZoomLevel + aAmt;
            if (adjAmt < 1)
            {
                adjAmt = 1;
            }
            else if (adjAmt > HexZooms.GetCount())
            {
                adjAmt = HexZooms.GetCount();
            }

            return adjAmt;
        }
    }
}
