/*
 * Holds one researched technology as a type, a level and a progress count, and turns it into text,
 * log output, XML and files. The constructors and Set overloads copy the three value fields, so a
 * copy never shares state with its source. ToXML and FromXML run XmlSerializer over the public
 * properties. WriteFile and ReadFile wrap them, log any exception and return false instead of
 * throwing. IsComplete compares progress with the cost found in a TechDefList for the same type.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace OrcConquestLib
{
  [Serializable]
  public class TechnologyItem
  {
    public const string NO_NEXT_TECH = "None";

    /// <summary>
    /// These three value fields are the whole state, and XmlSerializer writes and reads them only
    /// through the public properties below.
    /// </summary>
    private TechDefItem.TechType mTechType;
    private int mCurLevel;
    private int mProgress;

    public TechDefItem.TechType TechTypeValue { get { return mTechType; } set { mTechType = value; } }
    public int CurLevelValue { get { return mCurLevel; } set { mCurLevel = value; } }
    public int ProgressValue { get { return mProgress; } set { mProgress = value; } }

    /// <summary>
    /// XmlSerializer builds instances through this parameterless constructor, so a deserialized
    /// item starts in the reset state before its properties are filled in.
    /// </summary>
    public TechnologyItem()
    {
      Reset();
    }

    public TechnologyItem(TechDefItem.TechType aTechType, int aCurLevel, int aProgress)
    {
      Set(aTechType, aCurLevel, aProgress);
    }

    public TechnologyItem(TechnologyItem aItem)
    {
      Set(aItem);
    }

    /// <summary>
    /// INVALID with a level and progress of -1 marks an unset item, and BuildSample returns these
    /// same values for an unknown sample number.
    /// </summary>
    public void Reset()
    {
      mTechType = TechDefItem.TechType.INVALID;
      mCurLevel = -1;
      mProgress = -1;
    }

    public void Set(TechDefItem.TechType aTechType, int aCurLevel, int aProgress)
    {
      mTechType = aTechType;
      mCurLevel = aCurLevel;
      mProgress = aProgress;
    }

    /// <summary>
    /// All fields are value types, so later changes to either item never reach the other. A null
    /// aFrom throws before any field changes, and ReadFile's catch turns that into a false result.
    /// </summary>
    public void Set(TechnologyItem aFrom)
    {
      mTechType = aFrom.mTechType;
      mCurLevel = aFrom.mCurLevel;
      mProgress = aFrom.mProgress;
    }

    /// <summary>
    /// A null reference gives the text "null" instead of throwing.
    /// </summary>
    public static string ToStringP(TechnologyItem aValue)
    {
      if (aValue == null)
      {
        return "null";
      }
      return aValue.ToString();
    }

    /// <summary>
    /// With aUseNextValue the level shown is one above the current one. For example, an ESPIONAGE
    /// item at level 1 reports "ESPIONAGE LVL 2", and otherwise it reports "ESPIONAGE LVL 1".
    /// </summary>
    public string ReportString(bool aUseNextValue)
    {
      if (aUseNextValue)
      {
        return mTechType.ToString() + " LVL " + (mCurLevel + 1).ToString();
      }
      else
      {
        return mTechType.ToString() + " LVL " + mCurLevel.ToString();
      }
    }

    public override string ToString()
    {
      return "mTechType=" + mTechType.ToString() +
             ", mCurLevel=" + mCurLevel.ToString() +
             ", mProgress=" + mProgress.ToString();
    }

    /// <summary>
    /// Builds the text with LogitDetailToString and sends it to this class's logger at the same
    /// level.
    /// </summary>
    public void Logit(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      string playbackStr;
      playbackStr = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
      logger.Log(aLevel, playbackStr);
    }

    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      StringBuilder aBuff;

      // When this level check fails, no text is built and an empty string comes back.
      if (!WpfGameLib.IdLibrary.WithinLoggerLevel(logger, aLevel))
      {
        return "";
      }
      aBuff = new StringBuilder();
      // SCALAR gives one line made of the header and ToString. Every other depth gives the
      // three-line block below, so this class only tells SCALAR apart from the rest.
      if (aDepth == WpfGameLib.IdLibrary.LogDocDepth.SCALAR)
      {
        aBuff.Append(aIndent + aHeader + " " + ToString());
        return aBuff.ToString();
      }
      aBuff.AppendLine(aIndent + aHeader + " TechnologyItem (" + aDepth.ToString() + "):");
      aBuff.AppendLine(aIndent + "    mTechType=" + mTechType.ToString() +
                                 ", mCurLevel=" + mCurLevel.ToString() +
                                 ", mProgress=" + mProgress.ToString());
      aBuff.AppendLine(aIndent + "    End of TechnologyItem");
      return aBuff.ToString();
    } // LogitDetailToString

    /// <summary>
    /// Any serializer failure is logged and rethrown inside a new Exception whose message is
    /// "ToXML".
    /// </summary>
    public string ToXML()
    {
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechnologyItem));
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
    } // ToXML

    /// <summary>
    /// Returns a new object and leaves this one untouched. Null or empty input returns null without
    /// throwing, while malformed XML is logged and rethrown wrapped.
    /// </summary>
    public TechnologyItem FromXML(string xml)
    {
      TechnologyItem retItem = null;

      // If passed a null input, just return null
      if (xml == null || xml.Length <= 0)
      {
        return retItem;
      }
      try
      {
        XmlSerializer tSerializer = new XmlSerializer(typeof(TechnologyItem));
        retItem = (TechnologyItem)tSerializer.Deserialize(new StringReader(xml));
      }
      catch (Exception ex)
      {
        logger.Error("FromXML: Got exception '" + ex + "'");
        throw new Exception("FromXML", ex);
      }
      return retItem;
    } // FromXML

    /// <summary>
    /// StreamWriter replaces any existing file. Failures, including ones rethrown by ToXML, are
    /// logged at Info level and returned as false.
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
    /// Copies the parsed values into this instance. An empty file makes FromXML return null, Set
    /// then throws on it, and the catch returns false with this item unchanged.
    /// </summary>
    public bool ReadFile(string fileName)
    {
      try
      {
        var tReader = new StreamReader(fileName);
        var fileXML = tReader.ReadToEnd();
        tReader.Close();

        TechnologyItem listFromXML = FromXML(fileXML);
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
    /// Self-test that builds items, logs them at two depths, writes tf2 to testTechnology.xml and
    /// reads it back into tf1, returning false at the first failing step. TechnologyList.Tester
    /// writes to the same file name, so each test replaces the other's file.
    /// </summary>
    public static bool Tester()
    {
      string testXMLFile = "testTechnology.xml";
      TechnologyItem tf1, tf2, tf3;

      logger.Info("");
      logger.Info("Tester:1:");
      try
      {
        tf1 = new TechnologyItem();
        tf2 = BuildSample(1);
        
        // tf3 is a copy, so changing its type to METROPOLIS leaves tf2 as ESPIONAGE.
        tf3 = new TechnologyItem(tf2);
        tf3.TechTypeValue = TechDefItem.TechType.METROPOLIS;
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Constructor test got ex: " + ex);
        return false;
      }
      try
      {
        logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(tf2) + "]");
        logger.Info("");
        tf2.Logit(NLog.LogLevel.Info, "", "Tester: Logit without indent:", WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS);
        tf3.Logit(NLog.LogLevel.Info, "   ", "Tester: Logit with indent:", WpfGameLib.IdLibrary.LogDocDepth.SCALAR);
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Logit test got ex: " + ex);
        return false;
      }
      try
      {
        logger.Info("");
        if (!tf2.WriteFile(testXMLFile))
        {
          logger.Info("Tester: WriteFile(" + testXMLFile + ") failed, returning false");
          return false;
        }
        if (!tf1.ReadFile(testXMLFile))
        {
          logger.Info("Tester: Read " + testXMLFile + " failed, returning false");
          return false;
        }
        tf1.Logit(NLog.LogLevel.Info, "", "Tester: Read " + testXMLFile + ":", WpfGameLib.IdLibrary.LogDocDepth.LIST_AND_ALL_DETAILS);
      }
      catch (Exception ex)
      {
        logger.Error("Tester: Read/Write test got ex: " + ex);
        return false;
      }
      logger.Info("Tester: tests completed successfully");
      return true;
    } // Tester

    /// <summary>
    /// Samples 1, 2 and 3 give ESPIONAGE, GOVERNMENT and METAL_WEAPONS, with level and progress
    /// equal to the sample number. Any other value gives the reset-state item.
    /// </summary>
    public static TechnologyItem BuildSample(int aValue)
    {
      int tValue;
      int tLevel;
      int tProgress;

      logger.Info("BuildSample: aValue='" + aValue.ToString() + "'");
      if (aValue == 1)
      {
        tValue = (int)TechDefItem.TechType.ESPIONAGE;
        tLevel = 1;
        tProgress = 1;
        return new TechnologyItem((TechDefItem.TechType)tValue, tLevel, tProgress);
      }
      else if (aValue == 2)
      {
        tValue = (int)TechDefItem.TechType.GOVERNMENT;
        tLevel = 2;
        tProgress = 2;
        return new TechnologyItem((TechDefItem.TechType)tValue, tLevel, tProgress);
      }
      else if (aValue == 3)
      {
        tValue = (int)TechDefItem.TechType.METAL_WEAPONS;
        tLevel = 3;
        tProgress = 3;
        return new TechnologyItem((TechDefItem.TechType)tValue, tLevel, tProgress);
      }
      return new TechnologyItem(TechDefItem.TechType.INVALID, -1, -1);
    } // BuildSample

    // Update the data in this class, for purpose of testing the Copy operator
    public bool UpdateSample()
    {
      // Changes only the type, leaves level and progress as they are, and always returns true.
      logger.Info("UpdateSample:1: mTechType = HEAVY_CAVALRY");
      mTechType = TechDefItem.TechType.HEAVY_CAVALRY;
      return true;
    } // UpdateSample

    // Checks whether Progress meets the requirement for this tech type
    public bool IsComplete(TechDefList aTechDefs)
    {
      // A type missing from aTechDefs counts as complete. Otherwise, with a cost of 5, progress 4
      // is incomplete and progress 5 or more is complete.
      TechDefItem techDef = aTechDefs.GetTechType(mTechType);
      if (techDef == null)
      {
        return true;
      }
      return (mProgress >= techDef.CostValue);
    } // IsComplete

    public static string CLASS_NAME = typeof(TechnologyItem).ToString();
    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
  } // class TechnologyItem

} // namespace OrcConquestLib
