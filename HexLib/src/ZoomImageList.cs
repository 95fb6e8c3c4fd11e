/*
 * Keeps an ordered list of zoom-level image items together with a "current" index and a header
 * string. LoadList rebuilds the list from one bitmap and a set of zoom sizes, creating one resized
 * rectangle per zoom level. AddItem and the Set overloads store wrapper copies of the items they
 * are given. Lookups by index, zoom level or rectangle name return null or -1 instead of throwing
 * when nothing matches. The current index is only stored: adding or removing items does not move
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace HexLib
{
    public class ZoomImageList
    {
        public static string CLASS_NAME = typeof(ZoomImageList).ToString();

        /// <summary>
        /// TheListValue's setter stores the caller's list itself, unlike Set, which builds a new
        /// list.
        /// </summary>
        private List<ZoomImageItem> mTheList;
        public List<ZoomImageItem> TheListValue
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
        /// Reads outside the list return null, and writes outside it are dropped without error. The
        /// indexer is kept out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public ZoomImageItem this[int index]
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

        public ZoomImageList()
        {
            this.Reset();
        }


        public ZoomImageList(List<ZoomImageItem> aTheList, int aCurIdx, string aHeader)
        {
            this.Set(aTheList, aCurIdx, aHeader);
        }

        public ZoomImageList(ZoomImageList aItem)
        {
            this.Set(aItem);
        }

        #endregion // Constructors

        #region Initialization

        public void Reset()
        {
            this.mTheList = new List<ZoomImageItem>();
            // -1 means no current item, so GetCurrentItem returns null until CurIdxValue is set to
            // a valid index.
            this.mCurIdx = -1;
            this.mHeader = "unused";
        }


        public void Set(List<ZoomImageItem> aTheList, int aCurIdx, string aHeader)
        {
            // Each item is rebuilt through the ZoomImageItem copy constructor. The new list and
            // its wrappers are independent of the source, though the rectangles inside are shared.
            this.mTheList = new List<ZoomImageItem>();
            foreach (var tItem in aTheList)
            {
                this.mTheList.Add(new ZoomImageItem(tItem));
            }
            this.mCurIdx = aCurIdx;
            this.mHeader = aHeader;
        }

        public void Set(ZoomImageList aFrom)
        {
            this.mTheList = new List<ZoomImageItem>();
            foreach (var tItem in aFrom.mTheList)
            {
                this.mTheList.Add(new ZoomImageItem(tItem));
            }
            this.mCurIdx = aFrom.mCurIdx;
            this.mHeader = aFrom.mHeader;
        }

        #endregion // Initialization

        #region Lists

        /// <summary>
        /// A copy of the wrapper is stored, so later changes to the passed item's zoom level or
        /// rectangle reference do not reach the list.
        /// </summary>
        public void AddItem(ZoomImageItem item)
        {
            ZoomImageItem newItem = new ZoomImageItem(item);
            this.mTheList.Add(newItem);
        }

        public int GetCount()
        {
            return this.mTheList.Count;
        }

        public ZoomImageItem GetItem(int idx)
        {
            if ((idx < 0) || (idx >= this.mTheList.Count))
            {
                return null;
            }
            return this.mTheList[idx];
        }

        public bool RemoveAt(int aIdx)
        {
            if ((aIdx < 0) || (aIdx >= this.mTheList.Count))
            {
                return false;
            }
            this.mTheList.RemoveAt(aIdx);
            return true;
        }

        /// <summary>
        /// Lets foreach walk this class directly; the items come back typed as object.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (object tItem in this.mTheList)
            {
                yield return tItem;
            }
        }

        /// <summary>
        /// Returns the index of the first item with that zoom level, so later duplicates are never
        /// found. Returns -1 when none match.
        /// </summary>
        public int FindZoomLevel(int aValue)
        {
            for (int i = 0; i < this.mTheList.Count; i++)
            {
                if (this.mTheList[i].ZoomLevelValue == aValue)
                {
                    return i;
                }
            }
            return -1;
        }

        public ZoomImageItem GetZoomLevel(int aValue)
        {
            foreach (var tItem in this.mTheList)
            {
                if( tItem.ZoomLevelValue == aValue)
                {
                    return tItem;
                }
            }
            return null;
        }

        public int FindImageName(string aValue)
        {
            for (int i = 0; i < this.mTheList.Count; i++)
            {
                var tImageValue = this.mTheList[i].ImageValue;
                // The null-conditional skips items without a rectangle. A null aValue therefore
                // matches the first item whose rectangle or rectangle Name is null.
                if (tImageValue?.Name == aValue)
                {
                    return i;
                }
            }
            return -1;
        }

        public ZoomImageItem GetImageName(string aValue)
        {
            foreach (var tItem in this.mTheList)
            {
                var tValue = tItem.ImageValue;
                if( tValue?.Name == aValue)
                {
                    return tItem;
                }
            }
            return null;
        }

        public ZoomImageItem GetCurrentItem()
        {
            if ((this.mCurIdx < 0) || (this.mCurIdx >= this.mTheList.Count))
            {
                return null;
            }
            return this.mTheList[this.mCurIdx];
        }

        #endregion // Lists

        #region ToString

        public static string ToStringP(ZoomImageList aValue)
        {
            if (aValue == null)
            {
                return "null";
            }

            return aValue.ToString();
        }

        public override string ToString()
        {
            return
                "mTheList= " + (this.mTheList == null ? "null" : "(Cnt=" + this.mTheList.Count.ToString() + ")") +
                ", mCurIdx=" + this.mCurIdx.ToString() +
                ", mHeader='" + this.mHeader + "'";
        }

        #endregion // ToString

        public void LoadList(BitmapImage aBi, string aTag, List<ZoomLevelImageSize> aZooms)
        {
            
            // Clears in place, so a list previously handed in through TheListValue is emptied as
            // well. mCurIdx keeps its old value.
            this.mTheList.Clear();

            this.HeaderValue = aTag;

            foreach (var tItem in aZooms)
            {
                // For example, with tag "hex" and an entry at level 2, this adds an item at zoom
                // level 2 and passes "hex_2" as the name. Its rectangle is built from the tag and
                // that entry's width and height.
                this.mTheList.Add(new ZoomImageItem(tItem.mZoomLevel, aTag, aTag + "_" + tItem.mZoomLevel.ToString(), aBi, tItem.mWidth, tItem.mHeight));
            }
        }


    }
}
