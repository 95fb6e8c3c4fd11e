using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using CommonLib;

namespace OrcConquestLib
{
  /// <summary>
  /// One player (side) of a game, the item of PlayerList. XmlSerializer writes this class through
  /// its public read/write properties, and AiType members by name. ProdLogLines holds brushes and
  /// is not saved.
  /// </summary>
  [Serializable]
  public class PlayerItem
  {
    public enum AiType
    {
      NONE,                     // no player in this position
      HUMAN,
      NORMAL,                   // computer: moves all free units
      SINGLE,                   // computer: moves a single unit a turn
      STAGNANT,                 // builds nothing (the neutral side)
      HOSTILE
    };

    private Utility.Side mSide;
    private string mName;
    private int mCapitalRow;
    private int mCapitalCol;
    private AiType mAi;
    private int mFoodAmt;
    private int mIndustryAmt;
    private int mTradeAmt;
    private int mScienceAmt;
    private TechnologyList mTechList;
    private string mMoraleKey;
    private int mStartingExpLevel;
    private TechDefItem mCurrentResearch;
    private int mMaxUnits;
    private int mCurUnits;
    private bool mRepairedUnit;
    private List<string> mLogLines;
    private List<ResultLine> mProdLogLines;

    public Utility.Side SideValue { get { return mSide; } set { mSide = value; } }
    public string NameValue { get { return mName; } set { mName = value; } }
    /// <summary>-1 while the player has no capital.</summary>
    public int CapitalRow { get { return mCapitalRow; } set { mCapitalRow = value; } }
    public int CapitalCol { get { return mCapitalCol; } set { mCapitalCol = value; } }
    public AiType Ai { get { return mAi; } set { mAi = value; } }
    public int FoodAmt { get { return mFoodAmt; } set { mFoodAmt = value; } }
    public int IndustryAmt { get { return mIndustryAmt; } set { mIndustryAmt = value; } }
    public int TradeAmt { get { return mTradeAmt; } set { mTradeAmt = value; } }
    public int ScienceAmt { get { return mScienceAmt; } set { mScienceAmt = value; } }
    public TechnologyList TechList { get { return mTechList; } set { mTechList = value; } }
    public string MoraleKey { get { return mMoraleKey; } set { mMoraleKey = value; } }
    public int StartingExpLevel { get { return mStartingExpLevel; } set { mStartingExpLevel = value; } }
    /// <summary>null while nothing is being researched.</summary>
    public TechDefItem CurrentResearch { get { return mCurrentResearch; } set { mCurrentResearch = value; } }
    /// <summary>0 or below means no unit cap.</summary>
    public int MaxUnits { get { return mMaxUnits; } set { mMaxUnits = value; } }
    public int CurUnits { get { return mCurUnits; } set { mCurUnits = value; } }
    public bool RepairedUnit { get { return mRepairedUnit; } set { mRepairedUnit = value; } }
    /// <summary>
    /// This turn's events, each starting with its kind: "start:", "built:", "popgrow:",
    /// "popdrop:" or "research:".
    /// </summary>
    public List<string> LogLines { get { return mLogLines; } set { mLogLines = value; } }
    [XmlIgnore]
    public List<ResultLine> ProdLogLines { get { return mProdLogLines; } set { mProdLogLines = value; } }

    public PlayerItem()
    {
      Reset();
    }

    public PlayerItem(Utility.Side aSide, string aName, int aCapitalRow, int aCapitalCol, AiType aAi,
                      int aFoodAmt, int aIndustryAmt, int aTradeAmt, int aScienceAmt, TechnologyList aTechList,
                      string aMoraleKey, int aStartingExpLevel)
    {
      Reset();
      Set(aSide, aName, aCapitalRow, aCapitalCol, aAi, aFoodAmt, aIndustryAmt, aTradeAmt, aScienceAmt,
          aTechList, aMoraleKey, aStartingExpLevel);
    }

    public PlayerItem(PlayerItem aItem)
    {
      Set(aItem);
    }

    /// <summary>
    /// No capital (-1), no research, no unit cap, and empty lists.
    /// </summary>
    public void Reset()
    {
      mSide = Utility.Side.UNKNOWN;
      mName = "";
      mCapitalRow = -1;
      mCapitalCol = -1;
      mAi = AiType.NONE;
      mFoodAmt = 0;
      mIndustryAmt = 0;
      mTradeAmt = 0;
      mScienceAmt = 0;
      mTechList = new TechnologyList();
      mMoraleKey = "";
      mStartingExpLevel = 0;
      mCurrentResearch = null;
      mMaxUnits = 0;
      mCurUnits = 0;
      mRepairedUnit = false;
      mLogLines = new List<string>();
      mProdLogLines = new List<ResultLine>();
    }

    /// <summary>
    /// The player gets its own copy of aTechList; a null aTechList leaves TechList null.
    /// </summary>
    public void Set(Utility.Side aSide, string aName, int aCapitalRow, int aCapitalCol, AiType aAi,
                    int aFoodAmt, int aIndustryAmt, int aTradeAmt, int aScienceAmt, TechnologyList aTechList,
                    string aMoraleKey, int aStartingExpLevel)
    {
      mSide = aSide;
      mName = aName;
      mCapitalRow = aCapitalRow;
      mCapitalCol = aCapitalCol;
      mAi = aAi;
      mFoodAmt = aFoodAmt;
      mIndustryAmt = aIndustryAmt;
      mTradeAmt = aTradeAmt;
      mScienceAmt = aScienceAmt;
      mTechList = (aTechList != null) ? new TechnologyList(aTechList) : null;
      mMoraleKey = aMoraleKey;
      mStartingExpLevel = aStartingExpLevel;
    }

    /// <summary>
    /// A deep copy: the tech list, the current research and the log lists are copies. A null
    /// aFrom throws.
    /// </summary>
    public void Set(PlayerItem aFrom)
    {
      mSide = aFrom.mSide;
      mName = aFrom.mName;
      mCapitalRow = aFrom.mCapitalRow;
      mCapitalCol = aFrom.mCapitalCol;
      mAi = aFrom.mAi;
      mFoodAmt = aFrom.mFoodAmt;
      mIndustryAmt = aFrom.mIndustryAmt;
      mTradeAmt = aFrom.mTradeAmt;
      mScienceAmt = aFrom.mScienceAmt;
      mTechList = (aFrom.mTechList != null) ? new TechnologyList(aFrom.mTechList) : null;
      mMoraleKey = aFrom.mMoraleKey;
      mStartingExpLevel = aFrom.mStartingExpLevel;
      mCurrentResearch = (aFrom.mCurrentResearch != null) ? new TechDefItem(aFrom.mCurrentResearch) : null;
      mMaxUnits = aFrom.mMaxUnits;
      mCurUnits = aFrom.mCurUnits;
      mRepairedUnit = aFrom.mRepairedUnit;
      mLogLines = (aFrom.mLogLines != null) ? new List<string>(aFrom.mLogLines) : new List<string>();
      mProdLogLines = (aFrom.mProdLogLines != null) ? new List<ResultLine>(aFrom.mProdLogLines) : new List<ResultLine>();
    }

    public bool IsHumanPlayer()
    {
      return (mAi == AiType.HUMAN);
    }

    /// <summary>
    /// INVALID needs no tech, so it is complete. A tech the player has is complete once its
    /// progress reaches the cost. A tech the player lacks is complete only when the game has no
    /// definition for it, as in TechnologyItem.IsComplete.
    /// </summary>
    public bool IsTechComplete(TechDefItem.TechType aTechType, TechDefList aTechDefs)
    {
      if (aTechType == TechDefItem.TechType.INVALID)
      {
        return true;
      }
      TechnologyItem tech = mTechList.GetTechType(aTechType);
      if (tech != null)
      {
        return tech.IsComplete(aTechDefs);
      }
      return (aTechDefs.GetTechType(aTechType) == null);
    } // IsTechComplete

    /// <summary>
    /// Rebuilds ProdLogLines from LogLines, one line each without its prefix: the "start:" line
    /// centered as the heading, built in blue, growth in green, decline in red and research in
    /// purple. The list is refilled, not replaced, because ShowResultBox is queued with it before
    /// this runs.
    /// </summary>
    public void CompileProdLog()
    {
      mProdLogLines.Clear();
      foreach (string line in mLogLines)
      {
        int colonIdx = line.IndexOf(':');
        string kind = (colonIdx < 0) ? "" : line.Substring(0, colonIdx);
        string text = (colonIdx < 0) ? line : line.Substring(colonIdx + 1).Trim();

        switch (kind)
        {
          case "start":
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Black, ResultBox.CenterState.Center));
            break;
          case "built":
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Blue, ResultBox.CenterState.NONE));
            break;
          case "popgrow":
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Green, ResultBox.CenterState.NONE));
            break;
          case "popdrop":
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Red, ResultBox.CenterState.NONE));
            break;
          case "research":
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Purple, ResultBox.CenterState.NONE));
            break;
          default:
            mProdLogLines.Add(new ResultLine(text, System.Drawing.Brushes.Black, ResultBox.CenterState.NONE));
            break;
        }
      }
    } // CompileProdLog

    public override string ToString()
    {
      return "mSide=" + mSide.ToString() +
             ", mName='" + mName + "'" +
             ", mAi=" + mAi.ToString() +
             ", Capital=[R" + mCapitalRow.ToString() + ",C" + mCapitalCol.ToString() + "]" +
             ", mFoodAmt=" + mFoodAmt.ToString() +
             ", mTradeAmt=" + mTradeAmt.ToString() +
             ", mScienceAmt=" + mScienceAmt.ToString() +
             ", mCurrentResearch=" + (mCurrentResearch == null ? "null" : mCurrentResearch.TechTypeValue.ToString());
    }

    public string LogitDetailToString(NLog.LogLevel aLevel, string aIndent, string aHeader, WpfGameLib.IdLibrary.LogDocDepth aDepth)
    {
      StringBuilder aBuff;

      if (!WpfGameLib.IdLibrary.WithinLoggerLevel(logger, aLevel))
      {
        return "";
      }
      aBuff = new StringBuilder();
      // As in PlayerList, DEEP gives one line with no trailing newline. Every other depth gives
      // the full block, ending in a newline.
      if (aDepth == WpfGameLib.IdLibrary.LogDocDepth.DEEP)
      {
        aBuff.Append(aIndent + aHeader + " " + ToString());
        return aBuff.ToString();
      }
      aBuff.AppendLine(aIndent + aHeader + " PlayerItem (" + aDepth.ToString() + "):");
      aBuff.AppendLine(aIndent + "    mSide=" + mSide.ToString() +
                                 ", mName='" + mName + "'" +
                                 ", mAi=" + mAi.ToString() +
                                 ", Capital=[R" + mCapitalRow.ToString() + ",C" + mCapitalCol.ToString() + "]");
      aBuff.AppendLine(aIndent + "    mFoodAmt=" + mFoodAmt.ToString() +
                                 ", mIndustryAmt=" + mIndustryAmt.ToString() +
                                 ", mTradeAmt=" + mTradeAmt.ToString() +
                                 ", mScienceAmt=" + mScienceAmt.ToString());
      aBuff.AppendLine(aIndent + "    mMoraleKey='" + mMoraleKey + "'" +
                                 ", mStartingExpLevel=" + mStartingExpLevel.ToString() +
                                 ", mMaxUnits=" + mMaxUnits.ToString() +
                                 ", mCurUnits=" + mCurUnits.ToString() +
                                 ", mRepairedUnit=" + mRepairedUnit.ToString());
      aBuff.AppendLine(aIndent + "    mCurrentResearch=" + (mCurrentResearch == null ? "null" : mCurrentResearch.ToString()));
      if (mTechList != null)
      {
        aBuff.AppendLine(mTechList.LogitDetailToString(aLevel, aIndent + "    ", "mTechList:", WpfGameLib.IdLibrary.LogDocDepth.LIST_ONLY));
      }
      else
      {
        aBuff.AppendLine(aIndent + "    mTechList: null");
      }
      aBuff.AppendLine(aIndent + "    End of PlayerItem");
      return aBuff.ToString();
    } // LogitDetailToString

    private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
  } // class PlayerItem

} // namespace OrcConquestLib
