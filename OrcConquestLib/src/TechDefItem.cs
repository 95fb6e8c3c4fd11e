using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace OrcConquestLib
{
  /// <summary>
  /// The definition of one technology: what it is, what it needs first and what it costs. A
  /// player's progress on it is kept in a TechnologyItem. XmlSerializer writes this class through
  /// its public read/write properties, and the TechType members by name, so renaming either
  /// changes the save format.
  /// </summary>
  [Serializable]
  public class TechDefItem
  {
    public enum TechType
    {
      INVALID,                  // no tech: nothing needed, or nothing being researched
      VILLAGE,
      TOWN,
      CITY,
      METROPOLIS,
      LIGHT_INFANTRY,
      LIGHT_ARCHER,
      LIGHT_CAVALRY,
      MEDIUM_INFANTRY,
      MEDIUM_ARCHER,
      MEDIUM_CAVALRY,
      HEAVY_INFANTRY,
      HEAVY_ARCHER,
      HEAVY_CAVALRY,
      COMMERCIAL,               // science turned into trade, never completed
      WORKER,
      FACTORY_BREAD,
      FACTORY_LUMBER,
      TUTORIAL,
      ESPIONAGE,
      GOVERNMENT,
      METAL_WEAPONS
    };

    private TechType mTechType;
    private string mDesc;
    private List<TechType> mPrereqs;
    private int mLevel;
    private int mCost;

    public TechType TechTypeValue { get { return mTechType; } set { mTechType = value; } }
    public string DescValue { get { return mDesc; } set { mDesc = value; } }
    public List<TechType> PrereqsValue { get { return mPrereqs; } set { mPrereqs = value; } }
    public int LevelValue { get { return mLevel; } set { mLevel = value; } }
    public int CostValue { get { return mCost; } set { mCost = value; } }

    public TechDefItem()
    {
      Reset();
    }

    public TechDefItem(TechType aTechType, string aDesc, List<TechType> aPrereqs, int aLevel, int aCost)
    {
      Set(aTechType, aDesc, aPrereqs, aLevel, aCost);
    }

    public TechDefItem(TechDefItem aItem)
    {
      Set(aItem);
    }

    public void Reset()
    {
      mTechType = TechType.INVALID;
      mDesc = "";
      mPrereqs = new List<TechType>();
      mLevel = -1;
      mCost = -1;
    }

    public void Set(TechType aTechType, string aDesc, List<TechType> aPrereqs, int aLevel, int aCost)
    {
      // The prerequisites are copied, so later edits to the caller's list do not reach this item.
      mTechType = aTechType;
      mDesc = aDesc;
      mPrereqs = new List<TechType>(aPrereqs);
      mLevel = aLevel;
      mCost = aCost;
    }

    public void Set(TechDefItem aFrom)
    {
      mTechType = aFrom.mTechType;
      mDesc = aFrom.mDesc;
      mPrereqs = new List<TechType>(aFrom.mPrereqs);
      mLevel = aFrom.mLevel;
      mCost = aFrom.mCost;
    }

    public override string ToString()
    {
      return "mTechType=" + mTechType.ToString() +
             ", mDesc='" + mDesc + "'" +
             ", mPrereqs=" + (mPrereqs == null ? "null" : "(" + string.Join(",", mPrereqs) + ")") +
             ", mLevel=" + mLevel.ToString() +
             ", mCost=" + mCost.ToString();
    }

    /// <summary>
    /// True when the player's list holds every prerequisite and each is complete. Otherwise false,
    /// with oneUnmet naming the first prerequisite missing or unfinished (null when all are met).
    /// aLogUnmet also logs that prerequisite.
    /// </summary>
    public bool MetAllPrequisites(TechnologyList aTechs, TechDefList aDefs, bool aLogUnmet, out string oneUnmet)
    {
      oneUnmet = null;
      foreach (TechType prereq in mPrereqs)
      {
        TechnologyItem tech = aTechs.GetTechType(prereq);
        if (tech != null && tech.IsComplete(aDefs))
        {
          continue;
        }
        TechDefItem prereqDef = aDefs.GetTechType(prereq);
        oneUnmet = (prereqDef != null) ? prereqDef.DescValue : prereq.ToString();
        if (aLogUnmet)
        {
          logger.Debug("MetAllPrequisites: " + mTechType.ToString() + " still needs " + prereq.ToString());
        }
        return false;
      }
      return true;
    } // MetAllPrequisites

    /// <summary>Progress against the cost, e.g. "45/100".</summary>
    public string GetProgressString(int aProgress)
    {
      return aProgress.ToString() + "/" + mCost.ToString();
    }

    /// <summary>
    /// The techs every player starts with: dwellings up to town, and light and medium units.
    /// </summary>
    public static List<TechType> GetIntermediateTechs()
    {
      return new List<TechType>()
      {
        TechType.VILLAGE, TechType.TOWN,
        TechType.LIGHT_INFANTRY, TechType.LIGHT_ARCHER, TechType.LIGHT_CAVALRY,
        TechType.MEDIUM_INFANTRY, TechType.MEDIUM_ARCHER, TechType.MEDIUM_CAVALRY
      };
    }

    /// <summary>
    /// The intermediate techs plus city, metropolis and heavy units. COMMERCIAL is listed too, so
    /// that its definition survives TechDefList.ClearAllTechsBesides; it costs nothing to fulfil.
    /// </summary>
    public static List<TechType> GetAdvancedTechs()
    {
      List<TechType> retList = GetIntermediateTechs();
      retList.AddRange(new List<TechType>()
      {
        TechType.CITY, TechType.METROPOLIS,
        TechType.HEAVY_INFANTRY, TechType.HEAVY_ARCHER, TechType.HEAVY_CAVALRY,
        TechType.COMMERCIAL
      });
      return retList;
    }

    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
  } // class TechDefItem

} // namespace OrcConquestLib
