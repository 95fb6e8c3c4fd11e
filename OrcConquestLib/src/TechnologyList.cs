/*
 * Keeps an ordered list of TechnologyItem objects with a current index and a current area, and
 * offers lookup, removal, logging, XML and file round trips over it. Items come in as copies
 * through AddItem and the Set overloads. GetItem, the indexer, the Get lookups and the enumerator
 * hand out the stored objects themselves, so edits made through them change the list. XML handling
 * mirrors TechnologyItem: XmlSerializer runs over the three public properties, and WriteFile and
 * ReadFile return false on failure. AddFulfilled and GetAvailableTechs tie the list to a
 * TechDefList: the first records finished techs, and the second works out which missing ones can
 * be started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Text;
using NLog;

namespace OrcConquestLib
{
  [Serializable]
  public class TechnologyList
  {
    /// <summary>
    /// Order is insertion order. Nothing stops duplicate tech types, and the Find and Get lookups
    /// return the first match.
    /// </summary>
    private List<TechnologyItem> mTheList;
    /// <summary>
    /// Nothing checks this against the list when it is set. GetCurrentItem returns null whenever it
    /// is out of range, including the -1 that Reset sets.
    /// </summary>
    private int mCurIdx;
    private TechDefItem.TechType mCurrentArea;

    public List<TechnologyItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
    public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }
    public TechDefItem.TechType CurrentAreaValue { get { return mCurrentArea; } set { mCurrentArea = value; } }

    /// <summary>
    /// Out-of-range reads return null instead of throwing, and out-of-range writes are silently
    /// ignored. An in-range write stores the given object itself, not a copy.
    /// </summary>
    [XmlIgnore]
    public TechnologyItem this[int index]
    {
      get
      {
        if (index < 0 || index >= mTheList.Count)
        {
          return null;
        }
        return mTheList[index];
      }
      set
      {
        if (index >= 0 && index < mTheList.Count)
        {
          mTheList[index] = value;
        }
      }
    }

    /// <summary>
    /// XmlSerializer creates instances through this parameterless constructor, so they start empty
    /// with index -1 and area INVALID.
    /// </summary>
    public TechnologyList()
    {
      Reset();
    }

    public TechnologyList(List<TechnologyItem> aTheList, int aCurIdx, TechDefItem.TechType aCurrentArea)
    {
      Set(aTheList, aCurIdx, aCurrentArea);
    }

    public TechnologyList(TechnologyList aItem)
    {
      Set(aItem);
    }

    public void Reset()
    {
      mTheList = new List<TechnologyItem>();
      mCurIdx = -1;
      mCurrentArea = TechDefItem.TechType.INVALID;
    }

    /// <summary>
    /// Builds a fresh list of copies, so this object never shares items with aTheList. A null
    /// aTheList throws before any field changes.
    /// </summary>
    public void Set(List<TechnologyItem> aTheList, int aCurIdx, TechDefItem.TechType aCurrentArea)
    {
      mTheList = new List<TechnologyItem>();
      foreach(TechnologyItem item in aTheList)
      {
        mTheList.Add(new TechnologyItem(item));
      }
      mCurIdx = aCurIdx;
      mCurrentArea = aCurrentArea;
    }

    /// <summary>
    /// Makes the same deep copy from another list. A null aFrom throws, and ReadFile turns that
    /// into a false result.
    /// </summary>
    public void Set(TechnologyList aFrom)
    {
      mTheList = new List<TechnologyItem>();
      foreach (TechnologyItem item in aFrom.mTheList)
      {
        mTheList.Add(new TechnologyItem(item));
      }
      mCurIdx = aFrom.mCurIdx;
      mCurrentArea = aFrom.mCurrentArea;
    }

    /// <summary>Add an item to this list.
    /// Assumes the item passed here will never be subsequently changed outside of this class.</summary>
    /// 
    public void AddItem(TechnologyItem item)
    {
      // The stored copy is separate from item, so the caller's later edits to item never reach the
      // list.
      TechnologyItem tmp = new TechnologyItem(item);
      mTheList.Add(tmp);
    } // AddItem

    public int GetCount()
    {
      return mTheList.Count;
    }

    /// <summary>
    /// Uses the same range check as the indexer and returns the stored item, not a copy.
    /// </summary>
    public TechnologyItem GetItem(int idx)
    {
      if (idx < 0 || idx >= mTheList.Count)
      {
        return null;
      }
      return mTheList[idx];
    }     // GetItem

    /// <summary>Remove item at a particular index.
    /// Returns false if no such item exists.
    /// List will then have one less item in it.</summary>
    public bool RemoveAt(int aIdx)
    {
      if (aIdx < 0 || aIdx >= mTheList.Count)
      {
        return false;
      }
      // Items after aIdx shift down by one and mCurIdx is not adjusted, so afterwards it may point
      // to a different item or past the end.
      mTheList.RemoveAt(aIdx);
      return true;
    } // RemoveAt

    // Implementation for the GetEnumerator method.
    public IEnumerator GetEnumerator()
    {
      // Lets foreach walk the stored items in order. Items come back typed as object.
      foreach (var item in mTheList)
      {
        yield return item;
      }
    }

    /// <summary>
    /// Linear scan that returns the index of the first item with that type, or -1 if none matches.
    /// GetTechType does the same scan but returns the item itself.
    /// </summary>
    public int FindTechType(TechDefItem.TechType aValue)
    {
      for (int idx = 0; idx < mTheList.Count; idx++)
      {
        if (mTheList[idx].TechTypeValue == aValue)
        {
          return idx;
        }
      }
      return -1;
    }

    public TechnologyItem GetTechType(TechDefItem.TechType aValue)
    {
      foreach (TechnologyItem item in mTheList)
      {
        if (item.TechTypeValue == aValue)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches on level, so when several items share a level only the first is found.
    /// </summary>
    public int FindCurLevel(int aValue)
    {
      for (int idx = 0; idx < mTheList.Count; idx++)
      {
        if (mTheList[idx].CurLevelValue == aValue)
        {
          return idx;
        }
      }
      return -1;
    }

    public TechnologyItem GetCurLevel(int aValue)
    {
      foreach (TechnologyItem item in mTheList)
      {
        if (item.CurLevelValue == aValue)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches on the exact progress value and returns the first match or -1.
    /// </summary>
    public int FindProgress(int aValue)
    {
      for (int idx = 0; idx < mTheList.Count; idx++)
      {
        if (mTheList[idx].ProgressValue == aValue)
        {
          return idx;
        }
      }
      return -1;
    }

    public TechnologyItem GetProgress(int aValue)
    {
      foreach (TechnologyItem item in mTheList)
      {
        if (item.ProgressValue == aValue)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>Return pointer to the current item.</summary>
    public TechnologyItem GetCurrentItem()
    {
      // For example, with CurIdx 2 and a one-item list this returns null.
      if (mCurIdx < 0 || mCurIdx >= mTheList.Count)
      {
        return null;
      }
      return mTheList[mCurIdx];
    }

    public static string ToStringP(TechnologyList aValue)
    {
      if (aValue == null)
      {
        return "null";
      }
      return aValue.ToString();
    }

    /// <summary>
    /// Reports only the item count, and handles a null list, which the TheListValue setter can
    /// assign.
    /// </summary>
    public override string ToString()
    {
      return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") + 
             ", mCurIdx=" + mCurIdx.ToString() +
             ", CurrentArea=" + mCurrentArea.ToString();
    }

    public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      string playbackStr;
      playbackStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
      logger.Log(aLevel, playbackStr);
    }

    /// <summary>
    /// Each depth is passed to the items one step down. LIST_AND_ALL_DETAILS passes itself on,
    /// LIST_AND_ALL_ITEMS becomes LIST_ONLY, and LIST_ONLY becomes SCALAR. TechnologyItem only
    /// tells SCALAR from the rest, so the first two both print each item as a block, LIST_ONLY
    /// prints one line per item, and any other depth prints "unknown" per item.
    /// </summary>
    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      StringBuilder aBuff;

      if (!WpfGameLib.IdLibrary.WithinLoggerLevel(logger, aLevel))
      {
        return "";
      }
      aBuff = new StringBuilder();
      // SCALAR gives a single summary line and lists no items.
      if (aDepth == WpfGameLib.IdLibrary.LogDocDepth.SCALAR)
      {
        aBuff.Append(aIndent + aHeader + " TechnologyList. CurIdx=" + mCurIdx.ToString() +
                    ", item count=" + mTheList.Count.ToString() +
                    ", CurrentArea=" + mCurrentArea.ToString());
        return aBuff.ToString();
      }
      aBuff.AppendLine();
      aBuff.AppendLine(aIndent + aHeader + " TechnologyList. CurIdx=" + mCurIdx.ToString() +
                       ", item count=" + mTheList.Count.ToString() +
                       " (" + aDepth.ToString() + "), CurrentArea=" + mCurrentArea.ToString() + ":");
      for (var ii = 0; ii < mTheList.Count; ii++)
      {
        string tStr;

        switch (aDepth)
        {
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", aDepth); break;
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_ITEMS: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", WpfGameLib.IdLibrary.LogDocDepth.LIST_ONLY); break;
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_ONLY: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", WpfGameLib.IdLibrary.LogDocDepth.SCALAR); break;
          default: tStr = "unknown"; break;
        }
        aBuff.AppendLine(tStr);
      }
      aBuff.Append(aIndent + "    End of TechnologyList");
      return aBuff.ToString();
    } // LogitDetailToString

    public string ToXML()
    {
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechnologyList));
        using (var stringWriter = new WpfGameLib.IdLibrary.Utf8StringWriter())
        {
          tSerializer.Serialize(stringWriter, this);
          return stringWriter.ToString();
        }
      }
      catch (Exception ex)
      {
        logger.Error("ToXML: Exception '" + ex + "'");
        throw new Exception("ToXML", ex);
      }
    }     // ToXML

    /// <summary>
    /// Like TechnologyItem.FromXML, this returns a new object and leaves this one alone, and null
    /// or empty input gives null.
    /// </summary>
    public TechnologyList FromXML(string xml)
    {
      TechnologyList retItem = null;

      // If passed a null input, just return null
      if (xml == null || xml.Length <= 0)
      {
        return retItem;
      }
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechnologyList));
        retItem = (TechnologyList)tSerializer.Deserialize(new StringReader(xml));
      }
      catch (Exception ex)
      {
        logger.Error("FromXML: Got exception '" + ex + "'");
        throw new Exception("FromXML", ex);
      }
      return retItem;
    } // FromXML

    /// <summary>
    /// StreamWriter replaces any existing file. Exceptions are logged at Info level and returned as
    /// false.
    /// </summary>
    public bool WriteFile(string fileName)
    {
      try
      {
        var tWriter = new StreamWriter(fileName);
        tWriter.Write(ToXML());
        tWriter.Close();
      }
      catch (Exception ex)
      {
        logger.Info("WriteFile: Got exception '" + ex + "'");
        return false;
      }
      return true;
    } // WriteFile

    /// <summary>
    /// A successful read replaces the list, index and area with copies from the parsed object. Any
    /// failure, including an empty file, leaves this list unchanged and returns false.
    /// </summary>
    public bool ReadFile(string fileName)
    {
      try
      {
        var tReader = new StreamReader(fileName);
        var fileXML = tReader.ReadToEnd();
        tReader.Close();

        TechnologyList listFromXML = FromXML(fileXML);
        Set(listFromXML);
      }
      catch (Exception ex)
      {
        logger.Info("ReadFile: Got exception '" + ex + "'");
        return false;
      }
      return true;
    } // ReadFile

    /// <summary>
    /// Builds list1 with one item, copies it to list2 and adds two more. It then checks that
    /// FindTechType finds no INVALID item but does find the first item's type, removes that item,
    /// writes list2 to the file and reads it back into list1.
    /// </summary>
    public static bool Tester()
    {
      string testXMLFile = "testTechnology.xml";
      TechnologyList list1, list2;
      TechnologyItem tf1, tf2, tf3;
      int tIdx;

      try
      {
        logger.Info("");
        list1 = new TechnologyList(new List<TechnologyItem>(), 2, TechDefItem.TechType.METROPOLIS);
        tf1 = TechnologyItem.BuildSample(1);
        list1.AddItem(tf1);
        logger.Info("Tester:2: 1 item list string=[" + list1.ToString() + "]");

        // list2 is a deep copy, so the items added to it never appear in list1.
        list2 = new TechnologyList(list1);
        tf2 = TechnologyItem.BuildSample(2);
        list2.AddItem(tf2);
        tf3 = TechnologyItem.BuildSample(3);
        list2.AddItem(tf3);
        list2.Logit(NLog.LogLevel.Info, "", "Tester:3: List2:", WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS);
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Build list section got ex: " + ex);
        return false;
      }
      try
      {
        list2.Logit(NLog.LogLevel.Info, "", "Tester:4: created list:", WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS);
        tIdx = list2.FindTechType(TechDefItem.TechType.INVALID);
        if (tIdx >= 0)
        {
          logger.Info("Tester: FindTechType(TechDefItem.TechType.INVALID) succeeded, returning false");
          return false;
        }

        // list2[0] is the ESPIONAGE copy from list1, so tIdx is 0, and removing it leaves
        // GOVERNMENT and METAL_WEAPONS.
        tIdx = list2.FindTechType(list2[0].TechTypeValue);
        if (tIdx < 0)
        {
          logger.Info("Tester:5: FindTechType(list2[0].TechTypeValue) failed, returning false");
          return false;
        }
        if (!list2.RemoveAt(tIdx))
        {
          logger.Info("Tester:6: list2.RemoveAt(" + tIdx + ") failed, returning false");
          return false;
        }
        list2.Logit(NLog.LogLevel.Info, "", "Tester: After remove, list2:", WpfGameLib.IdLibrary.LogDocDepth.SCALAR);
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Build list section got ex: " + ex);
        return false;
      }
      try
      {
        if (!list2.WriteFile(testXMLFile))
        {
          logger.Info("Tester:7: list2 WriteFile(" + testXMLFile + ") failed, returning false");
          return false;
        }

        // ReadFile replaces list1's one item, index 2 and METROPOLIS area with list2's two items
        // and its index and area.
        if (!list1.ReadFile(testXMLFile))
        {
          logger.Info("Tester:8: ReadFile(" + testXMLFile + ") failed, returning false");
          return false;
        }
        list1.Logit(NLog.LogLevel.Info, "", "Tester:9: Read " + testXMLFile + ":", WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS);
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Read/Write list section got ex: " + ex);
        return false;
      }
      return true;
    } // Tester

    /// <summary>
    /// Always three items: three identical copies of TechnologyItem sample 1, 2 or 3, or three
    /// reset-state items for any other value. CurIdx is 1 and the area is CITY.
    /// </summary>
    public static TechnologyList BuildSample(int aValue)
    {
      TechnologyList tList;
      TechnologyItem tItem;

      tList = new TechnologyList(new List<TechnologyItem>(), 1, TechDefItem.TechType.CITY);
      if (aValue == 1 || aValue == 2 || aValue == 3)
      {
        tItem = TechnologyItem.BuildSample(aValue);
        tList.AddItem(tItem);

        tItem = TechnologyItem.BuildSample(aValue);
        tList.AddItem(tItem);

        tItem = TechnologyItem.BuildSample(aValue);
        tList.AddItem(tItem);
      }
      else
      {
        tItem = TechnologyItem.BuildSample(-1);
        tList.AddItem(tItem);

        tItem = TechnologyItem.BuildSample(-1);
        tList.AddItem(tItem);

        tItem = TechnologyItem.BuildSample(-1);
        tList.AddItem(tItem);
      }
      return tList;
    } // BuildSample

    // Update the data in this class, for purpose of testing the Copy operator
    public bool UpdateSample()
    {
      // Stops at the first item that returns false. TechnologyItem.UpdateSample always returns
      // true, so every item becomes HEAVY_CAVALRY and the result is true.
      logger.Trace("UpdateSample:1:");
      foreach (TechnologyItem item in mTheList)
      {
        if (!item.UpdateSample())
        {
          return false;
        }
      }
      return true;
    } // UpdateSample

    /// <summary>Tech could be empty (no techs fulfilled yet), so no ordering is guaranteed.
    /// Add a new techtype (presumably added some other place).</summary>
    public void AddFulfilled(TechDefList techDefs, TechDefItem.TechType aTechType)
    {
      // A type unknown to techDefs adds nothing. Otherwise the new item takes the definition's
      // level and uses its cost as progress, so IsComplete against the same definitions is true
      // for it.
      TechDefItem techDef = techDefs.GetTechType(aTechType);
      if (techDef == null)
      {
        return;
      }
      this.AddItem(new TechnologyItem(techDef.TechTypeValue, techDef.LevelValue, techDef.CostValue));
    } // AddFulfilled

    public List<TechDefItem> GetAvailableTechs(TechDefList techDefs)
    {
      string oneUnmet;
      List<TechDefItem> retList = new List<TechDefItem>();
      // A definition is offered only when it is not COMMERCIAL, is not already in this list and
      // passes MetAllPrequisites with this list. The unmet detail from that call is discarded.
      foreach (TechDefItem techDef in techDefs)
      {
        if (techDef.TechTypeValue == TechDefItem.TechType.COMMERCIAL)
        {
          continue;
        }
        if (this.GetTechType(techDef.TechTypeValue) != null)
        {
          continue;
        }
        // techDef is not in the techs list. Need to check whether all prerequisites are in the list
        if (!techDef.MetAllPrequisites(this, techDefs, false, out oneUnmet))
        {
          continue;
        }
        retList.Add(techDef);
      }
      return retList;
    } // GetAvailableTechs

    public static string CLASS_NAME = typeof(TechnologyList).ToString();
    private static Logger logger = LogManager.GetCurrentClassLogger();
  }

} // namespace OrcConquestLib
