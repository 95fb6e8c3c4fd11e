/*
 * Holds an ordered list of ZoomLevelImageSize entries, each a zoom level with a width and height,
 * plus a current index and a header. ZoomImageList.LoadList takes a list of these entries to
 * decide which zoom levels and sizes to build. Set and AddItem copy entries on the way in, while
 * TheListValue hands out and accepts the underlying list itself. Out-of-range index lookups return
 * null or false, and zoom-level searches return the first match, or -1 or null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HexLib
{
    public class ZoomLevelImageSizeList
    {
        public static string CLASS_NAME = typeof(ZoomLevelImageSizeList).ToString();

        /// <summary>
        /// The list members here assume this is not null; only ToString checks for null.
        /// </summary>
        private List<ZoomLevelImageSize> mTheList;
        public List<ZoomLevelImageSize> TheListValue
        {
            get
            {
                return this.mTheList;
            }
            set
            {
                this.mTheList = value;
            }
        }

        private int mCurIdx;
        public int CurIdxValue
        {
            get
            {
                return this.mCurIdx;
            }
            set
            {
                this.mCurIdx = value;
            }
        }

        private string mHeader;
        public string HeaderValue
        {
            get
            {
                return this.mHeader;
            }
            set
            {
                this.mHeader = value;
            }
        }

        /// <summary>
        /// Reads follow the same bounds rule as GetItem. Writes outside 0..Count-1 are ignored, and
        /// a null entry can be stored through it.
        /// </summary>
        [XmlIgnore]
        public ZoomLevelImageSize this[int index]
        {
            get
            {
                if ((index < 0) || (index >= this.mTheList.Count))
                {
                    return null;
                }
                return this.mTheList[index];
            }
            set
            {
                if ((index < 0) || (index >= this.mTheList.Count))
                {
                    return;
                }
                this.mTheList[index] = value;
            }
        }

        #region Constructors

        public ZoomLevelImageSizeList()
        {
            this.Reset();
        }


        public ZoomLevelImageSizeList(List<ZoomLevelImageSize> aTheList, int aCurIdx, string aHeader)
        {
            this.Set(aTheList, aCurIdx, aHeader);
        }

        public ZoomLevelImageSizeList(ZoomLevelImageSizeList aItem)
        {
            this.Set(aItem);
        }

        #endregion // Constructors

        #region Initialization

        public void Reset()
        {
            this.mTheList = new List<ZoomLevelImageSize>();
            // -1 marks no selection. GetCurrentItem returns null for it and for any index past the
            // end, for example 3 in a 3-entry list.
            this.mCurIdx = -1;
            this.mHeader = "unused";
        }


        public void Set(List<ZoomLevelImageSize> aTheList, int aCurIdx, string aHeader)
        {
            this.mTheList = new List<ZoomLevelImageSize>();
            foreach (var tItem in aTheList)
            {
                // Each entry goes through the ZoomLevelImageSize constructor that takes another
                // entry, and the result is a new List, distinct from aTheList.
                this.mTheList.Add(new ZoomLevelImageSize(tItem));
            }
            this.mCurIdx = aCurIdx;
            this.mHeader = aHeader;
        }

        public void Set(ZoomLevelImageSizeList aFrom)
        {
            this.mTheList = new List<ZoomLevelImageSize>();
            foreach (var tItem in aFrom.mTheList)
            {
                this.mTheList.Add(new ZoomLevelImageSize(tItem));
            }
            this.mCurIdx = aFrom.mCurIdx;
            this.mHeader = aFrom.mHeader;
        }

        #endregion // Initialization

        #region Lists

        public void AddItem(ZoomLevelImageSize item)
        {
            ZoomLevelImageSize newItem = new ZoomLevelImageSize(item);
            this.mTheList.Add(newItem);
        }

        public int GetCount()
        {
            return this.mTheList.Count;
        }

        public ZoomLevelImageSize GetItem(int idx)
        {
            if ((idx < 0) || (idx >= this.mTheList.Count))
            {
                return null;
            }
            return this.mTheList[idx];
        }

        /// <summary>
        /// A bad index returns false rather than throwing. Removing does not adjust mCurIdx, so
        /// afterwards it can point at a different entry or past the end.
        /// </summary>
        public bool RemoveAt(int aIdx)
        {
            if ((aIdx < 0) || (aIdx >= this.mTheList.Count))
            {
                return false;
            }
            this.mTheList.RemoveAt(aIdx);
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            foreach (object tItem in this.mTheList)
            {
                yield return tItem;
            }
        }

        /// <summary>
        /// Compares the public mZoomLevel field. For example, levels [1, 2, 2] with aValue 2 give
        /// index 1.
        /// </summary>
        public int FindZoomLevel(int aValue)
        {
            for (int i = 0; i < this.mTheList.Count; i++)
            {
                if (this.mTheList[i].mZoomLevel == aValue)
                {
                    return i;
                }
            }
            return -1;
        }

        public ZoomLevelImageSize GetZoomLevel(int aValue)
        {
            foreach (var tItem in this.mTheList)
            {
                if( tItem.mZoomLevel == aValue)
                {
                    return tItem;
                }
            }
            return null;
        }

        public ZoomLevelImageSize GetCurrentItem()
        {
            if ((this.mCurIdx < 0) || (this.mCurIdx >= this.mTheList.Count))
            {
                return null;
            }
            return this.mTheList[this.mCurIdx];
        }

        #endregion // Lists

        #region ToString

        /// <summary>
        /// Returns "null" for a null argument and the argument's own ToString otherwise.
        /// </summary>
        public static string ToStringP(ZoomImageList aValue)
        {
            if (aValue == null)
            {
                return "null";
            }

            return aValue.ToString();
        }

        /// <summary>
        /// For example, four entries, index -1 and header "unused" give mTheList= (Cnt=4),
        /// mCurIdx=-1, mHeader='unused'.
        /// </summary>
        public override string ToString()
        {
            return
                "mTheList= " + (this.mTheList == null ? "null" : "(Cnt=" + this.mTheList.Count.ToString() + ")") +
                ", mCurIdx=" + this.mCurIdx.ToString() +
                ", mHeader='" + this.mHeader + "'";
        }

        #endregion // ToString
    }
}
