/*
 * Keeps an ordered list of FigureItem entries together with a current index and a header, and
 * offers range-checked access, searches by field, logging at several depths, and XML round trips
 * through strings and files. AddItem and both Set overloads store FigureItem objects newly built
 * from the ones given, while the indexer setter and TheListValue store what they receive.
 * Out-of-range indexes give null or false, or are ignored, rather than throwing. ReadFile chains
 * FromXML into Set(FigureList), so reading a file replaces the list, index and header of the
 * existing object.
 */
namespace OrcConquestLib;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using CommonLib;
using WpfGameLib;
using static WpfGameLib.IdLibrary;


/// <summary>
/// XmlSerializer writes the public read/write properties TheListValue, CurIdxValue and HeaderValue;
/// the static fields and the XmlIgnore indexer are left out.
/// </summary>
[Serializable]
public class FigureList
{//SBIMNI start of class FigureList=============================================
    #region Class data section
    public static string CLASS_NAME = typeof(FigureList).ToString();
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Reset and both Set overloads replace this with a new list instead of clearing it.
    /// </summary>
    private List<FigureItem> mTheList;
    /// <summary>
    /// -1 after Reset means there is no current item; nothing checks this against the list bounds
    /// when it is set, so GetCurrentItem does the range check.
    /// </summary>
    private int mCurIdx;
    private string mHeader;
    #endregion class data

    #region Value properties section
    /// <summary>
    /// The getter hands out the internal list itself, so changes made through it change this
    /// object; the setter stores the reference as given, without building new items the way Set
    /// does.
    /// </summary>
    public List<FigureItem> TheListValue { get => mTheList; set => mTheList = value; }
    public int CurIdxValue { get => mCurIdx; set => mCurIdx = value; }
    public string HeaderValue { get => mHeader; set => mHeader = value; }

    [XmlIgnore]
    public FigureItem this[int index]
    {
        get
        { // If not a valid, index return null.
            if ( (index < 0) || (index >= mTheList.Count) ) { return null; }
            return mTheList[index]; // else return item.
        }
        // Out-of-range indexes are silently ignored, so this cannot append; the value itself is
        // stored, unlike AddItem, which stores a newly built item.
        set
        { // Only valid ifor and index inside list.
            if ( (index >= 0) && (index < mTheList.Count) ) { mTheList[index] = value; }
        }
    }
    #endregion Value properties

    #region Constructors, Reset, and Set(...) section

    /// <summary>
    /// A public parameterless constructor is required by XmlSerializer, which then fills the object
    /// through its public properties.
    /// </summary>
    public FigureList()
    {
        Reset();
    }
    public FigureList(List<FigureItem> aTheList, int aCurIdx, string aHeader)
    {
        Set(aTheList, aCurIdx, aHeader);
    }
    public FigureList(FigureList aItem)
    {
        Set(aItem);
    }
    /// <summary>
    /// Empty list, no current item, and the header text "unused".
    /// </summary>
    public void Reset()
    {
        mTheList = new List<FigureItem>();
        mCurIdx = -1;
        mHeader = "unused";
    }
    /// <summary>
    /// aTheList must not be null, or the foreach throws. aCurIdx is stored unchecked: Tester passes
    /// 2 with an empty list, so GetCurrentItem returns null until the list holds at least three
    /// items.
    /// </summary>
    public void Set(List<FigureItem> aTheList, int aCurIdx, string aHeader)
    {
        mTheList = new List<FigureItem>();
        foreach (FigureItem item in aTheList)
        {
            mTheList.Add(new FigureItem(item));
        }
        mCurIdx = aCurIdx;
        mHeader = aHeader;
    }
    /// <summary>
    /// Reads aFrom's private fields directly; aFrom must not be null, which is what makes ReadFile
    /// fail when FromXML returns null.
    /// </summary>
    public void Set(FigureList aFrom)
    {
        mTheList = new List<FigureItem>();
        foreach (FigureItem item in aFrom.mTheList)
        {
            mTheList.Add(new FigureItem(item));
        }
        mCurIdx = aFrom.mCurIdx;
        mHeader = aFrom.mHeader;
    }
    #endregion Constructors, Reset, and Set(...)

    #region List operations section

    //SBIMNS start of List operations
    public void AddItem(FigureItem item)
    {
        // The list gets a FigureItem newly constructed from item, not item itself.
        FigureItem newItem = new(item);
        mTheList.Add(newItem);
    }

    public int GetCount() { return mTheList.Count; }

    public FigureItem GetItem(int idx)
    {
        // Same range check as the indexer getter: null for any index outside 0..Count-1.
        if ((idx < 0) || (idx >= mTheList.Count)) { return null; }
        return mTheList[idx];
    }
    /// <summary>
    /// Later items shift down by one and mCurIdx is left as it was. With three items and mCurIdx 2,
    /// RemoveAt(0) leaves Count 2, so GetCurrentItem then returns null.
    /// </summary>
    public bool RemoveAt(int aIdx)
    {
        if ( (aIdx < 0) || (aIdx >= mTheList.Count) ) { return false; }
        mTheList.RemoveAt(aIdx);
        return true;
    }
    // Lets foreach walk the items of the list.
    public IEnumerator GetEnumerator()
    {
        // Yields object, so a typed foreach casts each element; changing the list while
        // enumerating makes the List enumerator throw InvalidOperationException.
        foreach (object obj in mTheList)
        {
            yield return obj;
        }
    }
    #endregion List operations section

    #region Search by field section

    /// <summary>
    /// Each Find method returns the index of the first item whose field equals aValue by ordinal,
    /// case-sensitive string equality, or -1. The matching Get method returns that item, or null.
    /// With duplicates the lowest index wins, and a null aValue matches an item whose field is
    /// null.
    /// </summary>
    public int FindName(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].NameValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetName(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.NameValue == aValue) { return item; }
        }
        return null;
    }

    public int FindGender(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].GenderValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetGender(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.GenderValue == aValue) { return item; }
        }
        return null;
    }

    public int FindUsFile(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].UsFileValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetUsFile(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.UsFileValue == aValue) { return item; }
        }
        return null;
    }

    public int FindNatoFile(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].NatoFileValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetNatoFile(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.NatoFileValue == aValue) { return item; }
        }
        return null;
    }

    public int FindSovFile(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].SovFileValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetSovFile(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.SovFileValue == aValue) { return item; }
        }
        return null;
    }

    public int FindWpFile(string aValue)
    {
        for (int ii = 0; ii < mTheList.Count; ++ii)
        {
            if (mTheList[ii].WpFileValue == aValue) { return ii; }
        }
        return -1;
    }

    public FigureItem GetWpFile(string aValue)
    {
        foreach (FigureItem item in mTheList)
        {
            if (item.WpFileValue == aValue) { return item; }
        }
        return null;
    }

    #endregion Search by field section

    /// <summary>
    /// Null both for the -1 "no current item" value and for any index past the end.
    /// </summary>
    public FigureItem GetCurrentItem()
    {
        if ((mCurIdx < 0) || (mCurIdx >= mTheList.Count)) { return null; }
        return mTheList[mCurIdx];
    }
    /// <summary>
    /// Null-safe wrapper around ToString that returns the text "null" for a null list.
    /// </summary>
    public static string ToStringP(FigureList aValue) {
        if(aValue == null) { return "null"; }
        return aValue.ToString(); }
    /// <summary>
    /// Gives only the item count, not the items; handles a null list, which can arise through the
    /// TheListValue setter.
    /// </summary>
    public override string ToString() {
        string result = "mTheList= " + ((mTheList == null) ?
            "null" : "(Cnt=" + mTheList.Count.ToString() + ")") +
            ", mCurIdx=" + mCurIdx.ToString() +
            ", mHeader='" + mHeader + "'";
        return result;
    }
    #region Logit family of funtions section
    /// <summary>
    /// Formats through LogitDetailToString and logs the result at aLevel.
    /// </summary>
    public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
    {
        string msg = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
        logger.Log(aLevel, msg);
    }

    // List header should print on one line if aDepth = BASIC; multiple lines otherwise.
    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
    {

        // Returns an empty string when IdLibrary.WithinLoggerLevel reports false, skipping the
        // formatting work.
        if (!IdLibrary.WithinLoggerLevel(logger, aLevel)) { return ""; }
        StringBuilder sb = new();
        // BASIC gives a single line with the index and count and lists no items.
        if (aDepth == LogDocDepth.BASIC)
        {
            sb.Append(aIndent + aHeader + " FigureList. CurIdx=" + mCurIdx.ToString() +
                ", item count=" + mTheList.Count.ToString() + ":");
            return sb.ToString();
        }

        sb.AppendLine("");
        sb.AppendLine(aIndent + aHeader + " FigureList. CurIdx=" + mCurIdx.ToString() +
            ", item count=" + mTheList.Count.ToString() + " (" + aDepth.ToString() + "):");
        int ii;
        for (ii = 0; ii < mTheList.Count; ii++)
        {
            string msg;
            // Each item is logged one step shallower: DETAILED stays DETAILED, MOST becomes MINI,
            // MINI becomes BASIC. Any other depth value writes "unknown" for each item.
            switch (aDepth)
            {
                case LogDocDepth.DETAILED:
                    // Nested lines are indented four more spaces and labelled with their index,
                    // e.g. "[0]:".
                    msg = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii.ToString() + "]:",
                        LogDocDepth.DETAILED);
                    break;
                case LogDocDepth.MOST:
                    msg = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii.ToString() + "]:",
                        LogDocDepth.MINI);
                    break;
                case LogDocDepth.MINI:
                    msg = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii.ToString() + "]:",
                        LogDocDepth.BASIC);
                    break;
                default:
                    msg = "unknown";
                    break;
            }
            sb.AppendLine(msg);
        }
        sb.AppendLine(aIndent + "        mHeader='" + mHeader + "'");
        sb.Append(aIndent + "    End of FigureList");
        return sb.ToString();
    }
    #endregion Logit family of ToXML functions.

    // XML write and read functions.
    public string ToXML()
    {
        try
        {
            XmlSerializer ser = new(typeof(FigureList));
            using (StringWriter writer = new Utf8StringWriter())
            {
                ser.Serialize(writer, this);
                string text = writer.ToString();
                return text;
            }
        }
        catch (Exception e)
        {
            logger.Error("ToXML: Exception '" + e + "'");
            // The original exception is kept as the inner exception under a message naming the
            // method.
            throw new Exception("ToXML", e);
        }
    }//SBFMNE ToXML

    /// <summary>
    /// Leaves this object untouched and returns a new one; a null or empty string returns null
    /// without throwing.
    /// </summary>
    public FigureList FromXML(string xml)
    {
        FigureList item = null;
        if (xml != null && xml.Length > 0)
        {
            try
            {
                XmlSerializer ser = new(typeof(FigureList));
                StringReader textReader = new(xml);
                item = (FigureList)ser.Deserialize(textReader);
            }
            catch (Exception e)
            {
                logger.Error("FromXML: Got exception '" + e + "'");
                throw new Exception("FromXML", e);
            }
        }
        return item;
    }//SBFMNE FromXML

    public bool WriteFile(string fileName)
    {
        try
        {
            // StreamWriter creates the file or overwrites an existing one.
            StreamWriter sw = new(fileName);
            sw.Write(ToXML());
            sw.Close();
        }
        catch (Exception e)
        {
            // Failures are logged at Info and reported as false rather than thrown.
            logger.Info("WriteFile: Got exception '" + e + "'");
            return false;
        }
        return true;
    }//SBFMNE WriteFile

    public bool ReadFile(string fileName)
    {
        try
        {
            StreamReader sr = new(fileName);
            string text = sr.ReadToEnd();
            sr.Close();
            // For an empty file FromXML returns null, Set then throws, and ReadFile returns false.
            FigureList TempItem = FromXML(text);
            Set(TempItem);
        }
        catch (Exception e)
        {
            logger.Info("ReadFile: Got exception '" + e + "'");
            return false;
        }
        return true;
    }//SBFMNE ReadFile

    #region Testing section
    /// <summary>
    /// Runs a self-check: builds lists, searches, removes, writes testFigure.xml in the current
    /// directory and reads it back. Returns true only if every step succeeds, and false, with a
    /// logged reason, at the first failure.
    /// </summary>
    public static bool Tester()
    {
        const string FILENAME = "testFigure.xml";
        FigureList list1;
        FigureList list2;

        try
        {
            logger.Info("");
            list1 = new FigureList(new List<FigureItem>(), 2, "bbb");
            FigureItem sample3 = FigureItem.BuildSample(1);  
            list1.AddItem(sample3);
            logger.Info("Tester:2: 1 item list string=[" + list1.ToString() + "]");
            
                    
            // list2 starts with list1's single item, CurIdx 2 and header "bbb"; two more samples
            // then bring it to three items.
            list2 = new FigureList(list1);

            FigureItem sample4 = FigureItem.BuildSample(2);
            list2.AddItem(sample4);
            FigureItem sample5 = FigureItem.BuildSample(3);
            list2.AddItem(sample5);
            list2.Logit(NLog.LogLevel.Info, "", "Tester:3: List2:", LogDocDepth.DETAILED);
        }
        catch (Exception e)
        {
            logger.Error("Tester: Build list section got ex: " + e);
            return false;
        }

        try
        {
            list2.Logit(NLog.LogLevel.Info, "", "Tester:4: created list:", LogDocDepth.DETAILED);

            // Expects no item to be named "unused"; a match counts as a failure.
            int foundIdx = list2.FindName("unused");
            if (foundIdx >= 0) {
                logger.Info("Tester: FindName(unused) succeeded, returning false");
                return false;
            }
            // Item 0 always matches its own name, so this yields 0 and the first item is removed,
            // leaving two.
            foundIdx = list2.FindName(list2[0].NameValue);
            if (foundIdx < 0) {
                logger.Info("Tester:5: FindName(list2[0].NameValue) failed, returning false");
                return false;
            }
            if (!list2.RemoveAt(foundIdx)) {
                logger.Info("Tester:6: list2.RemoveAt(" + foundIdx.ToString() +
                    ") failed, returning false");
                return false;
            }
            list2.Logit(NLog.LogLevel.Info, "", "Tester: After remove, list2:", LogDocDepth.BASIC);
        }
        catch (Exception e)
        {
            logger.Error("Tester: Build list section got ex: " + e);
            return false;
        }

        try
        {
            if (!list2.WriteFile(FILENAME))
            {
                logger.Info("Tester:7: list2 WriteFile(" + FILENAME + ") failed, returning false");
                return false;
            }
            // Reads back into list1, replacing its contents with what list2 wrote.
            if (!list1.ReadFile(FILENAME))
            {
                logger.Info("Tester:8: ReadFile(" + FILENAME + ") failed, returning false");
                return false;
            }
            list1.Logit(NLog.LogLevel.Info, "", "Tester:9: Read " + FILENAME + ":", 
                LogDocDepth.DETAILED);
        }
        catch (Exception e)
        {
            logger.Error("Tester: Read/Write list section got ex: " + e);
            return false;
        }
        return true;
    }//SBFMNE Tester
    #endregion Testing section

    #region Build sample section

    // Auto load a list of 3 items.
    public static FigureList BuildSample(int aValue)
    {
        // Header "aaa" and CurIdx 1, so the current item is the second. All three items come from
        // the same sample number; values other than 1, 2 or 3 use sample -1.
        FigureList aList = new(new List<FigureItem>(), 1, "aaa");
        if ((aValue == 1) || (aValue == 2) || (aValue == 3)) {
            FigureItem newItem = FigureItem.BuildSample(aValue);
            aList.AddItem(newItem);
            newItem = FigureItem.BuildSample(aValue);
            aList.AddItem(newItem);
            newItem = FigureItem.BuildSample(aValue);
            aList.AddItem(newItem); }
        else
        {
            FigureItem newItem = FigureItem.BuildSample(-1);
            aList.AddItem(newItem);
            newItem = FigureItem.BuildSample(-1);
            aList.AddItem(newItem);
            newItem = FigureItem.BuildSample(-1);
            aList.AddItem(newItem);
        }
        return aList;
    }

    public bool UpdateSample()
    {
        // Stops at the first item whose UpdateSample returns false; items before it stay updated.
        logger.Trace("UpdateSample:1:");
        foreach (FigureItem item in mTheList)
        {
            if(!item.UpdateSample()) { return false; }
        }
        return true;
    }
    #endregion Build Sample

    public string GetFileByName(string aValue, Utility.Side aSide)
    {
        // List.Find returns the first item with that name, or null, which is passed on as a null
        // result.
        FigureItem item = mTheList.Find(x => x.NameValue == aValue);
        if (item == null) { return null; }
        // WHITE maps to the Us file, BLACK to the Sov file, PURPLE to the Wp file and GREEN to the
        // Nato file; any other side gets OtherFileValue.
        switch (aSide)
        {
            case Utility.Side.WHITE: { return item.UsFileValue; }
            case Utility.Side.BLACK: { return item.SovFileValue; }
            case Utility.Side.PURPLE: { return item.WpFileValue; }
            case Utility.Side.GREEN: { return item.NatoFileValue; }
            default: { return item.OtherFileValue; }
        };
    }

}// end of class FigureList
