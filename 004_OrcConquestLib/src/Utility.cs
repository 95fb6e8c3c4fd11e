using HexLib;
using System;
using System.Collections.Generic;
using System.Windows;
using WpfGameLib;

namespace OrcConquestLib
{
    [Serializable]
    public class OrcaUnitLoc
    {
        public OrcanomicUnitItem UnitItem { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        /// <summary>
        /// Row and Column of -1 mark a location that has not been placed on the map.
        /// </summary>
        public OrcaUnitLoc()
        {
            UnitItem = null;
            Row = -1;
            Column = -1;
        }

        public OrcaUnitLoc(OrcanomicUnitItem aUnitItem, int aRow, int aCol)
        {
            UnitItem = aUnitItem;
            Row = aRow;
            Column = aCol;
        }

        public override string ToString()
        {
            return "[R" + Row.ToString() + ",C" + Column.ToString() + "]" +
                "  UnitItem=" + ((UnitItem != null) ? (UnitItem.SubTypeValue.ToString()) : "null");
        }

        public string ToNameString()
        {
            // A location without a unit prints "NONE" and drops its row and column, unlike
            // ToString, which keeps them.
            if (UnitItem == null)
                return "NONE";
            string usn = (UnitItem != null) ? OrcanomicUnitItem.GetUnitSubTypeName(UnitItem.SubTypeValue) : "null";
            return "[R" + Row.ToString() + ",C" + Column.ToString() + "]" + "  " + usn;
        }

        /// <summary>
        /// Two locations match when row and column are equal and both UnitItems are null, or both
        /// are non-null with the same SubTypeValue. Other fields of the unit item are not compared.
        /// </summary>
        public bool Matches(OrcaUnitLoc oul)
        {
            if (oul == null)
                return false;
            if (oul.Row != Row || oul.Column != Column)
                return false;
            if (UnitItem == null && oul.UnitItem == null)
                return true;
            if (UnitItem == null || oul.UnitItem == null)
                return false;
            bool b = UnitItem.SubTypeValue == oul.UnitItem.SubTypeValue;
            return b;
        }
    }

    [Serializable]
    public class OrcaSubTypeLoc
    {
        public OrcanomicUnitItem.UnitSubType SubType { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        /// <summary>
        /// A null Count means no count was given, and ToString prints it as "null" rather than 0.
        /// </summary>
        public int? Count { get; set; }

        public OrcaSubTypeLoc()
        {
            SubType = OrcanomicUnitItem.UnitSubType.ERROR;
            Row = -1;
            Column = -1;
            Count = null;
        }

        public OrcaSubTypeLoc(OrcanomicUnitItem.UnitSubType aSubType, int aRow, int aCol, int? aCount = null)
        {
            SubType = aSubType;
            Row = aRow;
            Column = aCol;
            Count = aCount;
        }

        public override string ToString()
        {
            return "[R" + Row.ToString() + ",C" + Column.ToString() + "]" +
                "  SubType=" + SubType.ToString() + ", Count=" + ((Count.HasValue) ? Count.ToString() : "null");
        }
    }

    [Serializable]
    public class OrcaTypeCount
    {
        public OrcanomicUnitItem.UnitSubType SubType { get; set; }

        public int Count { get; set; }

        public OrcaTypeCount()
        {
            SubType = OrcanomicUnitItem.UnitSubType.ERROR;
            Count = 0;
        }

        public OrcaTypeCount(OrcanomicUnitItem.UnitSubType aSubType, int aCount)
        {
            SubType = aSubType;
            Count = aCount;
        }

        public override string ToString()
        {
            return "OrcaTypeCount: SubType=" + SubType.ToString() + ", Count=" + Count.ToString();
        }

        public string ToShortString()
        {
            // The commodity name comes from Utility.mSubL. For example, 3 of a subtype whose
            // commodity is "Iron" prints "3 Iron".
            return Count.ToString() + " " + SubTypeDetails.SubTypeToCommodityName(Utility.mSubL, SubType);
        }

    }

    /// <summary>
    /// Per-subtype details: the image, the subtype produced as output (OType), the commodity name,
    /// and a description.
    /// </summary>
    public class SubTypeDetails
    {
        public TagBmp Bmp { get; set; }

        public OrcanomicUnitItem.UnitSubType SType { get; set; }

        public OrcanomicUnitItem.UnitSubType OType { get; set; }

        public string CommodityName { get; set; }

        public string Description { get; set; }

        public SubTypeDetails()
        {
            Bmp = null;
            SType = OrcanomicUnitItem.UnitSubType.ERROR;
            CommodityName = string.Empty;
            Description = string.Empty;
        }

        public SubTypeDetails(TagBmp aBmp, OrcanomicUnitItem.UnitSubType aSubType)
        {
            Bmp = aBmp;
            SType = aSubType;
            CommodityName = string.Empty;
            // OType defaults to NORMAL here, but the parameterless constructor leaves it at the
            // enum's zero value instead.
            OType = OrcanomicUnitItem.UnitSubType.NORMAL;
            Description = string.Empty;
        }

        public SubTypeDetails(TagBmp aBmp, OrcanomicUnitItem.UnitSubType aSubType, string aCommodityName)
        {
            Bmp = aBmp;
            SType = aSubType;
            CommodityName = aCommodityName;
            OType = OrcanomicUnitItem.UnitSubType.NORMAL;
            Description = string.Empty;
        }

        public SubTypeDetails(TagBmp aBmp, OrcanomicUnitItem.UnitSubType aSubType, string aCommodityName, string aDesc, OrcanomicUnitItem.UnitSubType aOutputType)
        {
            Bmp = aBmp;
            SType = aSubType;
            CommodityName = aCommodityName;
            OType = aOutputType;
            Description = aDesc;
        }

        public override string ToString()
        {
            string idn = (Bmp != null && Bmp.IdName != null) ? Bmp.IdName : "null";
            return "SD: Bmp='" + idn + "', SType=" + SType.ToString() + ", OType=" + OType.ToString() +
                ", CommodityName='" + CommodityName + "'";
        }

        public static string SubTypeToCommodityName(List<SubTypeDetails> aDetails, OrcanomicUnitItem.UnitSubType aSubType)
        {
            // Uses the first entry whose SType matches, so a duplicate SType later in the list is
            // never seen. A null list throws here.
            SubTypeDetails sd = aDetails.Find((x) => x.SType == aSubType);
            if (sd == null)
                return "error";
            // An empty or null CommodityName gives "none", while a missing entry gives "error", so
            // callers can tell the two apart.
            if (string.IsNullOrEmpty(sd.CommodityName))
                return "none";
            return sd.CommodityName;
        }

        public static OrcanomicUnitItem.UnitSubType GetOutputType(OrcanomicUnitItem.UnitSubType aIndSubType)
        {
            // This reads the shared Utility.mSubL list rather than taking a list argument, so it
            // only works once that list is filled. A subtype with no entry gives ERROR.
            SubTypeDetails sd = Utility.mSubL.Find((x) => x.SType == aIndSubType);
            if (sd == null)
                return OrcanomicUnitItem.UnitSubType.ERROR;
            return sd.OType;
        }
    }
}
