using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Text;
using NLog;

namespace OrcConquestLib
{
  /// <summary>
  /// The tech definitions of a game (WorkingValues.TechDefs). XmlSerializer writes this class
  /// through TheListValue and CurIdxValue.
  /// </summary>
  [Serializable]
  public class TechDefList
  {
    private List<TechDefItem> mTheList;
    private int mCurIdx;

    public List<TechDefItem> TheListValue { get { return mTheList; } set { mTheList = value; } }
    public int CurIdxValue { get { return mCurIdx; } set { mCurIdx = value; } }

    public TechDefList()
    {
      Reset();
    }

    public TechDefList(TechDefList aItem)
    {
      Set(aItem);
    }

    public void Reset()
    {
      mTheList = new List<TechDefItem>();
      mCurIdx = -1;
    }

    public void Set(TechDefList aFrom)
    {
      // Every item is copied, so the two lists share no definitions.
      mTheList = new List<TechDefItem>();
      foreach (TechDefItem item in aFrom.mTheList)
      {
        mTheList.Add(new TechDefItem(item));
      }
      mCurIdx = aFrom.mCurIdx;
    }

    /// <summary>Add a copy of the item to this list.</summary>
    public void AddItem(TechDefItem item)
    {
      TechDefItem tmp = new TechDefItem(item);
      mTheList.Add(tmp);
    } // AddItem

    // Implementation for the GetEnumerator method.
    public IEnumerator GetEnumerator()
    {
      foreach (var item in mTheList)
      {
        yield return item;
      }
    }

    /// <summary>
    /// Returns the stored definition of aValue (not a copy), or null when the game has none.
    /// </summary>
    public TechDefItem GetTechType(TechDefItem.TechType aValue)
    {
      foreach (TechDefItem item in mTheList)
      {
        if (item.TechTypeValue == aValue)
        {
          return item;
        }
      }
      return null;
    }

    /// <summary>Removes every definition whose type is not in aKeep.</summary>
    public void ClearAllTechsBesides(List<TechDefItem.TechType> aKeep)
    {
      mTheList.RemoveAll(x => !aKeep.Contains(x.TechTypeValue));
    } // ClearAllTechsBesides

    /// <summary>One of aOptions at random, or null when there is none.</summary>
    public TechDefItem SelectRandomTech(List<TechDefItem> aOptions)
    {
      if (aOptions == null || aOptions.Count < 1)
      {
        return null;
      }
      return aOptions[Utility.rnd.Next(aOptions.Count)];
    } // SelectRandomTech

    public override string ToString()
    {
      return "mTheList= " + (mTheList == null ? "null" : "(Cnt=" + mTheList.Count + ")") +
             ", mCurIdx=" + mCurIdx.ToString();
    }

    public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      string playbackStr;
      playbackStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
      logger.Log(aLevel, playbackStr);
    }

    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      StringBuilder aBuff;

      if (!WpfGameLib.IdLibrary.WithinLoggerLevel(logger, aLevel))
      {
        return "";
      }
      aBuff = new StringBuilder();
      if (aDepth == WpfGameLib.IdLibrary.LogDocDepth.SCALAR)
      {
        aBuff.Append(aIndent + aHeader + " TechDefList. CurIdx=" + mCurIdx.ToString() +
                    ", item count=" + mTheList.Count.ToString());
        return aBuff.ToString();
      }
      aBuff.AppendLine();
      aBuff.AppendLine(aIndent + aHeader + " TechDefList. CurIdx=" + mCurIdx.ToString() +
                       ", item count=" + mTheList.Count.ToString() +
                       " (" + aDepth.ToString() + "):");
      for (var ii = 0; ii < mTheList.Count; ii++)
      {
        string tStr;

        // Each item is logged one depth lower than the list.
        switch (aDepth)
        {
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", aDepth); break;
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_ITEMS: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", WpfGameLib.IdLibrary.LogDocDepth.LIST_ONLY); break;
          case WpfGameLib.IdLibrary.LogDocDepth.LIST_ONLY: tStr = mTheList[ii].LogitDetailToString(aLevel, aIndent + "    ", "[" + ii + "]:", WpfGameLib.IdLibrary.LogDocDepth.SCALAR); break;
          default: tStr = "unknown"; break;
        }
        aBuff.AppendLine(tStr);
      }
      aBuff.Append(aIndent + "    End of TechDefList");
      return aBuff.ToString();
    } // LogitDetailToString

    public string ToXML()
    {
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechDefList));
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

    public TechDefList FromXML(string xml)
    {
      TechDefList retItem = null;

      // If passed a null input, just return null
      if (xml == null || xml.Length <= 0)
      {
        return retItem;
      }
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechDefList));
        retItem = (TechDefList)tSerializer.Deserialize(new StringReader(xml));
      }
      catch (Exception ex)
      {
        logger.Error("FromXML: Got exception '" + ex + "'");
        throw new Exception("FromXML", ex);
      }
      return retItem;
    } // FromXML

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

    public bool ReadFile(string fileName)
    {
      try
      {
        var tReader = new StreamReader(fileName);
        var fileXML = tReader.ReadToEnd();
        tReader.Close();

        // An empty file makes FromXML return null, so Set throws and false is returned.
        TechDefList listFromXML = FromXML(fileXML);
        Set(listFromXML);
      }
      catch (Exception ex)
      {
        logger.Info("ReadFile: Got exception '" + ex + "'");
        return false;
      }
      return true;
    } // ReadFile

    public static string CLASS_NAME = typeof(TechDefList).ToString();
    private static Logger logger = LogManager.GetCurrentClassLogger();
  }

} // namespace OrcConquestLib
