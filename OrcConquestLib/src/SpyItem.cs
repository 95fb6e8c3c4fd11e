/*
 * Models one unit on the game board and builds the WPF visuals that show it. Fields are filled by
 * Reset, then by SetCommon or a copy through Set(SpyItem). Set and the map-list constructor then
 * attach a SpriteAnimatedSequenceImage to a RectCanvas. The identification level decides what
 * other players see, so the name, side, experience and HP strings fall back to public or "UNKNOWN"
 * values at low levels. Combat helpers derive shots, saving rolls, combat power and damage from
 * hit points, morale loss, experience and the unit type settings held in the shared
 * Utility.mAllSettings and Utility.Work state. XmlSerializer round-trips the data fields; the
 * sprite and the score are excluded, so a deserialized unit has no visual until one is built
 * again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Serialization;
using CommonLib;
using HexLib;
using NLog;
using WpfGameLib;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using FontFamily = System.Windows.Media.FontFamily;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using RowDefinition = System.Windows.Controls.RowDefinition;
using TextBlock = System.Windows.Controls.TextBlock;

namespace OrcConquestLib
{
  /// <summary>
  /// XmlInclude lets one XmlSerializer built for SpyItem also write and read OrcanomicUnitItem
  /// instances, which are tagged with their derived type in the XML.
  /// </summary>
  [Serializable]
  [XmlInclude(typeof (OrcanomicUnitItem))]
  public class SpyItem
  {
    public static string CLASS_NAME = typeof(SpyItem).ToString();
    /// <summary>
    /// One NLog logger is shared by all instances and used by logging, XML and file helpers alike.
    /// </summary>
    private static Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Formats through LogitDetailToString and logs the text at the same level, so the level check
    /// happens before any string is built.
    /// </summary>
    public void Logit(LogLevel aLevel, string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth)
    {
      string detailString = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
      logger.Log(aLevel, detailString);
    }

    /// <summary>
    /// Returns an empty string when the logger would drop aLevel. LOW depth gives a single line
    /// built from ToString. Any other depth gives a multi-line block with id, name, location and
    /// side, indented by aIndent.
    /// </summary>
    public string LogitDetailToString(LogLevel aLevel, string aIndent, string aHeader, IdLibrary.LogDocDepth aDepth)
     {
       if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
         return "";

      StringBuilder detail = new StringBuilder();
      if (aDepth == IdLibrary.LogDocDepth.LOW)
      {
        detail.Append(aIndent + aHeader + " " + this.ToString());
        return detail.ToString();
      }

      detail.AppendLine(aIndent + aHeader + " SpyItem (" + aDepth.ToString() + "):"); 
      detail.AppendLine(aIndent + "    mId=" + mId.ToString() + ", mName='" + mName + "', mLocation=" + mLocation.ToString());
      detail.AppendLine(aIndent + "    mSide=" + mSide.ToString());

      detail.AppendLine(aIndent + "    End of SpyItem");

      return detail.ToString();
    }

    #region Image

    /// <summary>
    /// Each colour group below pairs a figure identifier with a pack resource URI. The file name in
    /// each URI is the identifier followed by "_100", except for the worker entry.
    /// </summary>
    public const string GRN_LT_BOW_ID_STR = "ltbow01nato";
    public const string GRN_LT_BOW_URI = "pack://application:,,,/Images/Figures/ltbow01nato_100.png";
    public const string GRN_MED_BOW_ID_STR = "spbow01nato";
    public const string GRN_MED_BOW_URI = "pack://application:,,,/Images/Figures/spbow01nato_100.png";
    public const string GRN_HV_BOW_ID_STR = "hvbow01nato";
    public const string GRN_HV_BOW_URI = "pack://application:,,,/Images/Figures/hvbow01nato_100.png";
    public const string GRN_LT_CAV_ID_STR = "ltcav01nato";
    public const string GRN_LT_CAV_URI = "pack://application:,,,/Images/Figures/ltcav01nato_100.png";
    public const string GRN_MED_CAV_ID_STR = "spcav01nato";
    public const string GRN_MED_CAV_URI = "pack://application:,,,/Images/Figures/spcav01nato_100.png";
    public const string GRN_HV_CAV_ID_STR = "hvcav01nato";
    public const string GRN_HV_CAV_URI = "pack://application:,,,/Images/Figures/hvcav01nato_100.png";
    public const string GRN_LT_INF_ID_STR = "ltinf01nato";
    public const string GRN_LT_INF_URI = "pack://application:,,,/Images/Figures/ltinf01nato_100.png";
    public const string GRN_MED_INF_ID_STR = "spinf01nato";
    public const string GRN_MED_INF_URI = "pack://application:,,,/Images/Figures/spinf01nato_100.png";
    public const string GRN_HV_INF_ID_STR = "hvinf01nato";
    public const string GRN_HV_INF_URI = "pack://application:,,,/Images/Figures/hvinf01nato_100.png";
    public const string GRN_GD_INF_ID_STR = "gdinf01nato";
    public const string GRN_GD_INF_URI = "pack://application:,,,/Images/Figures/gdinf01nato_100.png";
    /// <summary>
    /// The worker pair exists only in this first group, and its file name has no "_100" suffix.
    /// </summary>
    public const string GRN_WORKER_ID_STR = "spwork01";
    public const string GRN_WORKER_URI = "pack://application:,,,/Images/Figures/spwork01.png";

    public const string GRY_LT_BOW_ID_STR = "ltbow01neu";
    public const string GRY_LT_BOW_URI = "pack://application:,,,/Images/Figures/ltbow01neu_100.png";
    public const string GRY_MED_BOW_ID_STR = "spbow01neu";
    public const string GRY_MED_BOW_URI = "pack://application:,,,/Images/Figures/spbow01neu_100.png";
    public const string GRY_HV_BOW_ID_STR = "hvbow01neu";
    public const string GRY_HV_BOW_URI = "pack://application:,,,/Images/Figures/hvbow01neu_100.png";
    public const string GRY_LT_CAV_ID_STR = "ltcav01neu";
    public const string GRY_LT_CAV_URI = "pack://application:,,,/Images/Figures/ltcav01neu_100.png";
    public const string GRY_MED_CAV_ID_STR = "spcav01neu";
    public const string GRY_MED_CAV_URI = "pack://application:,,,/Images/Figures/spcav01neu_100.png";
    public const string GRY_HV_CAV_ID_STR = "hvcav01neu";
    public const string GRY_HV_CAV_URI = "pack://application:,,,/Images/Figures/hvcav01neu_100.png";
    public const string GRY_LT_INF_ID_STR = "ltinf01neu";
    public const string GRY_LT_INF_URI = "pack://application:,,,/Images/Figures/ltinf01neu_100.png";
    public const string GRY_MED_INF_ID_STR = "spinf01neu";
    public const string GRY_MED_INF_URI = "pack://application:,,,/Images/Figures/spinf01neu_100.png";
    public const string GRY_HV_INF_ID_STR = "hvinf01neu";
    public const string GRY_HV_INF_URI = "pack://application:,,,/Images/Figures/hvinf01neu_100.png";
    public const string GRY_GD_INF_ID_STR = "gdinf01neu";
    public const string GRY_GD_INF_URI = "pack://application:,,,/Images/Figures/gdinf01neu_100.png";

   public const string BLK_LT_CAV_ID_STR = "ltcav01sov";
    public const string BLK_LT_CAV_URI = "pack://application:,,,/Images/Figures/ltcav01sov_100.png";
    public const string BLK_MED_CAV_ID_STR = "spcav01sov";
    public const string BLK_MED_CAV_URI = "pack://application:,,,/Images/Figures/spcav01sov_100.png";
    public const string BLK_HV_CAV_ID_STR = "hvcav01sov";
    public const string BLK_HV_CAV_URI = "pack://application:,,,/Images/Figures/hvcav01sov_100.png";
    public const string BLK_LT_BOW_ID_STR = "ltbow01sov";
    public const string BLK_LT_BOW_URI = "pack://application:,,,/Images/Figures/ltbow01sov_100.png";
    public const string BLK_MED_BOW_ID_STR = "spbow01sov";
    public const string BLK_MED_BOW_URI = "pack://application:,,,/Images/Figures/spbow01sov_100.png";
    public const string BLK_HV_BOW_ID_STR = "hvbow01sov";
    public const string BLK_HV_BOW_URI = "pack://application:,,,/Images/Figures/hvbow01sov_100.png";
    public const string BLK_LT_INF_ID_STR = "ltinf01sov";
    public const string BLK_LT_INF_URI = "pack://application:,,,/Images/Figures/ltinf01sov_100.png";
    public const string BLK_MED_INF_ID_STR = "spinf01sov";
    public const string BLK_MED_INF_URI = "pack://application:,,,/Images/Figures/spinf01sov_100.png";
    public const string BLK_HV_INF_ID_STR = "hvinf01sov";
    public const string BLK_HV_INF_URI = "pack://application:,,,/Images/Figures/hvinf01sov_100.png";
    public const string BLK_GD_INF_ID_STR = "gdinf01sov";
    public const string BLK_GD_INF_URI = "pack://application:,,,/Images/Figures/gdinf01sov_100.png";

     public const string WHT_LT_CAV_ID_STR = "ltcav01us";
    public const string WHT_LT_CAV_URI = "pack://application:,,,/Images/Figures/ltcav01us_100.png";
    public const string WHT_MED_CAV_ID_STR = "spcav01us";
    public const string WHT_MED_CAV_URI = "pack://application:,,,/Images/Figures/spcav01us_100.png";
    public const string WHT_HV_CAV_ID_STR = "hvcav01us";
    public const string WHT_HV_CAV_URI = "pack://application:,,,/Images/Figures/hvcav01us_100.png";
    public const string WHT_LT_BOW_ID_STR = "ltbow01us";
    public const string WHT_LT_BOW_URI = "pack://application:,,,/Images/Figures/ltbow01us_100.png";
    public const string WHT_MED_BOW_ID_STR = "spbow01us";
    public const string WHT_MED_BOW_URI = "pack://application:,,,/Images/Figures/spbow01us_100.png";
    public const string WHT_HV_BOW_ID_STR = "hvbow01us";
    public const string WHT_HV_BOW_URI = "pack://application:,,,/Images/Figures/hvbow01us_100.png";
    public const string WHT_LT_INF_ID_STR = "ltinf01us";
    public const string WHT_LT_INF_URI = "pack://application:,,,/Images/Figures/ltinf01us_100.png";
    public const string WHT_MED_INF_ID_STR = "spinf01us";
    public const string WHT_MED_INF_URI = "pack://application:,,,/Images/Figures/spinf01us_100.png";
    public const string WHT_HV_INF_ID_STR = "hvinf01us";
    public const string WHT_HV_INF_URI = "pack://application:,,,/Images/Figures/hvinf01us_100.png";
    public const string WHT_GD_INF_ID_STR = "gdinf01us";
    public const string WHT_GD_INF_URI = "pack://application:,,,/Images/Figures/gdinf01us_100.png";

     public const string PUR_LT_CAV_ID_STR = "ltcav01wp";
    public const string PUR_LT_CAV_URI = "pack://application:,,,/Images/Figures/ltcav01wp_100.png";
    public const string PUR_MED_CAV_ID_STR = "spcav01wp";
    public const string PUR_MED_CAV_URI = "pack://application:,,,/Images/Figures/spcav01wp_100.png";
    public const string PUR_HV_CAV_ID_STR = "hvcav01wp";
    public const string PUR_HV_CAV_URI = "pack://application:,,,/Images/Figures/hvcav01wp_100.png";
    public const string PUR_LT_BOW_ID_STR = "ltbow01wp";
    public const string PUR_LT_BOW_URI = "pack://application:,,,/Images/Figures/ltbow01wp_100.png";
    public const string PUR_MED_BOW_ID_STR = "spbow01wp";
    public const string PUR_MED_BOW_URI = "pack://application:,,,/Images/Figures/spbow01wp_100.png";
    public const string PUR_HV_BOW_ID_STR = "hvbow01wp";
    public const string PUR_HV_BOW_URI = "pack://application:,,,/Images/Figures/hvbow01wp_100.png";
    public const string PUR_LT_INF_ID_STR = "ltinf01wp";
    public const string PUR_LT_INF_URI = "pack://application:,,,/Images/Figures/ltinf01wp_100.png";
    public const string PUR_MED_INF_ID_STR = "spinf01wp";
    public const string PUR_MED_INF_URI = "pack://application:,,,/Images/Figures/spinf01wp_100.png";
    public const string PUR_HV_INF_ID_STR = "hvinf01wp";
    public const string PUR_HV_INF_URI = "pack://application:,,,/Images/Figures/hvinf01wp_100.png";
    public const string PUR_GD_INF_ID_STR = "gdinf01wp";
    public const string PUR_GD_INF_URI = "pack://application:,,,/Images/Figures/gdinf01wp_100.png";

    /// <summary>
    /// SpyImageWidth also serves as the default HitPoints and Resistance in Reset and as the
    /// exclusive upper bound of the random roll in DoSavingRoll.
    /// </summary>
    public const int SpyImageWidth = 100;
    public const int SpyStatWidth = 120;
    public const int SpyStatHeight = 165;

    #endregion

    /// <summary>
    /// GetHexShaderType picks the value from the move points left: NONE under one point, LOWMOVE
    /// under a quarter of the maximum, ATTACK otherwise.
    /// </summary>
    public enum HexShaderType
    {
      ATTACK,
      LOWMOVE,
      NONE
    }

    /// <summary>
    /// The declaration order matters because the code compares levels with &lt;, &lt;= and &gt;=.
    /// ExposeSpy only ever raises the level, and GetHpString shows categories from PARTIAL upward.
    /// </summary>
    public enum IdentificationLevel
    {
      UNDETECTED, UNIDENTIFIED, PARTIAL, MODERATELY, MOSTLY, FULLY
    }

    /// <summary>
    /// Held in Specialty; its enum name is compared with "NONE" to decide whether a unit shows the
    /// selection box.
    /// </summary>
    public enum MissionType
    {
      ASSASSINATE, DEFEND, SUPPORT, TRAVEL, DISTRACT, KIDNAP, SEDUCE, INVESTIGATE, ORDER, WRECK, NONE
    }

    /// <summary>
    /// Ordered by detail: MODERATE and above may show the experience star, and only HIGH adds the
    /// HP bar row to the stat grid.
    /// </summary>
    public enum StatContents
    {
      BASIC, MODERATE, HIGH
    }

    /// <summary>
    /// OBJECTIVE is the Reset default and is left out of GetAllTroopTypes; ORCANOMIC marks economic
    /// units for IsEconomicUnit.
    /// </summary>
    public enum UnitType
    { 
      LHT_INF, LHT_CAV, LHT_BOW, MED_INF, MED_CAV, MED_BOW, HVY_INF, HVY_CAV, HVY_BOW, GRD_INF, WORKER, ORCANOMIC, OBJECTIVE 
     }

    /// <summary>
    /// Map position handed to the canvas in AdjustPositionFromMap. It is separate from mLocation,
    /// which SetCommon does not assign.
    /// </summary>
    public Point AbsoluteLocation { get; set; }
    /// <summary>
    /// The sprite is not serialized. A deserialized object runs the default constructor, so this
    /// stays null after FromXML.
    /// </summary>
    [XmlIgnore]
    public SpriteAnimatedSequenceImage ImageRect = null;
    public IdentificationLevel IdentLevel { get; set; }
    [XmlIgnore]
    public int Score = 0;
    public UnitType UnType {get;set;}
    public string FigureName { get; set; }
    public string PublicFigureName { get; set; }
    public bool OrderedAlly { get; set; }
    public bool DoAttack { get; set; }
    public string Target { get; set; }
    public int IsBusy { get; set; }
    /// <summary>
    /// HitPoints bounds MoraleLossPoints: ApplyDamage keeps 0 &lt;= MoraleLossPoints &lt;=
    /// HitPoints, and effective HP is their difference.
    /// </summary>
    public int HitPoints { get; set; }
    public int MoraleLossPoints { get; set; }
    public int MaxHitPoints { get; set; }
    public int MovePoints { get; set; }
    public int MaxMovePoints { get; set; }
    public int Resistance { get; set; }
    public int MaxResistance { get; set; }
    public bool IsTriggered { get; set; }
    public int OffReadiness { get; set; }
    public int DefReadiness { get; set; }
    public MissionType Specialty { get; set; }
    public int ExpLevel { get; set; }
    /// <summary>
    /// ExpLevel runs from 0 to 4. PromoteUnit raises it by one at a time and stops at LEVEL4_ELITE.
    /// </summary>
    public const int LEVEL0_RAW = 0, LEVEL1_ORDINARY = 1, LEVEL2_EXPERIENCED = 2, LEVEL3_VETERAN = 3, LEVEL4_ELITE = 4;
    public int ExpPoints { get; set; }
    /// <summary>
    /// Each threshold is the point count needed at the previous level. PromoteUnit resets ExpPoints
    /// to 0 on promotion, so the thresholds are per level, not cumulative.
    /// </summary>
    public const int EXP_TO_LEVEL1 = 6, EXP_TO_LEVEL2 = 15, EXP_TO_LEVEL3 = 30, EXP_TO_LEVEL4 = 50;

    /// <summary>
    /// -1 after Reset marks an unassigned id. GetNextSpyId hands out one more than the largest id
    /// found.
    /// </summary>
    private int mId;
    public int IdValue
    {
      get { return mId; }
      set { mId = value; }
    }

    private string mName;
    public string NameValue
    {
      get { return mName; }
      set { mName = value; }
    }

    /// <summary>
    /// Name advertised to other players
    /// </summary>
    public string PublicNameValue { get; set; }

    /// <summary>
    /// Only Reset, Set(SpyItem) and the LocationValue setter write this; the constructors store
    /// their point in AbsoluteLocation instead.
    /// </summary>
    private Point mLocation;

    public Point LocationValue
    {
      get { return mLocation; }
      set { mLocation = value; }
    }
   
    /// <summary>
    /// Side that other code sees and tests. IsOrcish, IsCommunist, IsDemocratic, TrueNeutral and
    /// IsHumanPlayer all read this, not OrigSideValue.
    /// </summary>
    private Utility.Side mSide;
    public Utility.Side SideValue
    {
      get { return mSide; }
      set { mSide = value; }
    }
    
    /// <summary>
    /// Original side that is hidden under the public side
    /// </summary>
    public Utility.Side OrigSideValue { get; set; }

    /// <summary>
    /// XmlSerializer needs this public parameterless constructor. It starts every deserialized
    /// object from the Reset defaults before the XML values are applied.
    /// </summary>
    public SpyItem()
    {
      Reset();
    }

    /// <summary>
    /// Create spy at the equivalent screen location as the map location aLocation.
    /// </summary>
    public SpyItem(RectCanvas aCanvas, int aId, string aName, string aPublicName, MissionType aSpecialty, int aExpLevel, int aExpPoints, UnitType aUnType, string aFigureName, string aPublicFigureName, Point aLocation, Utility.Side aSide, Utility.Side aOrigSide, BitmapImage aBi, 
      int aHp, int aMaxHp, int aMaxResist, IdentificationLevel aIdentLevel, int aOffReadiness, int aDefReadiness, int aMaxMovePoints)
    {
      // Reset first gives defaults to fields Set never writes, such as Target, DoAttack and
      // OrderedAlly. Zero is passed as the current move points, so a new unit starts with no
      // movement left and only MaxMovePoints set.
      Reset();
      Set(aCanvas, aId, aName, aPublicName, aSpecialty, aExpLevel, aExpPoints, aUnType, aFigureName, aPublicFigureName, aLocation, aSide, aOrigSide, aBi, aHp, aMaxHp, aMaxResist, aIdentLevel, aOffReadiness, aDefReadiness, 0, aMaxMovePoints);
    }

    /// <summary>
    /// Delegates to Set(SpyItem): a null argument yields Reset defaults, otherwise fields and the
    /// ImageRect reference are taken from aItem.
    /// </summary>
    public SpyItem(SpyItem aItem)
    {
      Set(aItem);
    }

    /// <summary>
    /// Version for showing SpyList in the map
    /// Create spy at the screen location aPt.
    /// </summary>
    public SpyItem(RectCanvas aCanvas, SpyItem aItem, Point aPt, int aZoomLevel)
    {
      int id = aItem.IdValue;
      SetCommon(id, aItem.NameValue, aItem.PublicNameValue, aItem.Specialty, aItem.ExpLevel, aItem.ExpPoints, aItem.UnType, aItem.FigureName, aItem.PublicFigureName, aItem.SideValue, aItem.OrigSideValue, aPt, aItem.HitPoints, 
        aItem.MaxHitPoints, aItem.Resistance, aItem.IdentLevel, aItem.OffReadiness, aItem.DefReadiness, aItem.MovePoints, aItem.MaxMovePoints);

      Grid statGrid = CreateSpyStatGrid(aItem, false, StatContents.BASIC, aZoomLevel);
      DoAttack = aItem.DoAttack;

      string newImageName;
      string imageName = "spy_" + mId.ToString();
      Rectangle bkRect = RectCanvas.CreateImageRectangle(statGrid, imageName, imageName);
      ImageRect = new SpriteAnimatedSequenceImage(bkRect);
      ImageRect.AddAnimationToCanvas(aCanvas, ImageRect.Name, aPt.X, aPt.Y, 10, out newImageName);
    }

    /// <summary>
    /// Spy to display on SpyAttackList
    /// </summary>
    public string GetIdentTarget(SpyList aList)
    {
      // Target holds a unit name, so the lookup is by name. The returned text is whatever the
      // target's identification level allows, and null when no unit by that name exists in aList.
      SpyItem targetSpy = aList.GetSpyByName(Target);
      if (targetSpy == null)
        return null;
      string targ = targetSpy.GetIdentName();
      return targ;
    }

    /// <summary>
    /// Keeps the enum's declaration order. StringToSideType returns the first type whose name
    /// prefixes its input, so this order breaks ties between names sharing a prefix.
    /// </summary>
    public static List<UnitType> GetAllTroopTypes()
    {
      List<UnitType> result = new List<UnitType>();
      foreach (UnitType unType in Enum.GetValues(typeof(UnitType)))
      {
        if (unType != UnitType.OBJECTIVE)
          result.Add(unType);
      }
      return result;
    }

    public string GetIdentName()
    {
      // The public name is shown while UNDETECTED or UNIDENTIFIED. A unit whose real name contains
      // "-decoy" also keeps its public name at PARTIAL. For example, a PARTIAL unit with a
      // "-decoy" name shows PublicNameValue, while at MODERATELY it shows NameValue.
      if (IdentLevel == IdentificationLevel.UNDETECTED || IdentLevel == IdentificationLevel.UNIDENTIFIED ||
        (IdentLevel == IdentificationLevel.PARTIAL && NameValue.Contains("-decoy")))
      {
        return PublicNameValue;
      }
      return NameValue;
    }

    /// <summary>
    /// The side stays hidden as UNKNOWN until the unit reaches PARTIAL.
    /// </summary>
    public Utility.Side GetIdentSide()
    {
      if (IdentLevel == IdentificationLevel.UNDETECTED || IdentLevel == IdentificationLevel.UNIDENTIFIED)
        return Utility.Side.UNKNOWN;
      return SideValue;
    }

    public Utility.Side GetIdentFigureSide()
    {
      return GetIdentFigureSide(SideValue, IdentLevel);
    }

    /// <summary>
    /// Static form of the same PARTIAL cutoff, for callers that hold a side and level but no unit.
    /// </summary>
    public static Utility.Side GetIdentFigureSide(Utility.Side aSide, IdentificationLevel aIdent)
    {
      if (aIdent == IdentificationLevel.UNDETECTED || aIdent == IdentificationLevel.UNIDENTIFIED)
        return Utility.Side.UNKNOWN;
      return aSide;
    }

    /// <summary>
    /// Resolves the figure name through GetUnitFormat at the zoom level currently held by the
    /// shared ZoomImageCpx; subclasses may override it.
    /// </summary>
    public virtual string GetIdentFigure()
    {
      return GetUnitFormat(Utility.ZoomImageCpx.ZoomLevel);
    }

    /// <summary>
    /// Scans every spy in every square. With ids 3 and 7 the result is 8. With no spies, or only
    /// ids of -1, maxid is clamped to 0 and the result is 1.
    /// </summary>
    public static int GetNextSpyId(List<Square> aLocations)
    {
      List<SpyItem> spies = GetAllSpies(aLocations);
      int maxid = -1;
      foreach (SpyItem spy in spies)
      {
        if (spy.IdValue > maxid)
          maxid = spy.IdValue;
      }
      if (maxid < 0)
        maxid = 0;
      return maxid + 1;
    }

    /// <summary>
    /// Defaults: id -1, side OTHER, type OBJECTIVE, FULLY identified, HitPoints and Resistance 100
    /// with matching maximums, DefReadiness 20. ExpLevel, MovePoints, MaxMovePoints, Target,
    /// OrderedAlly and IsTriggered are left as they were.
    /// </summary>
    public void Reset()
    {
      mId = -1;
      mName = "unused1";
      PublicNameValue = "unused2";
      IdentLevel = IdentificationLevel.FULLY;
      UnType = UnitType.OBJECTIVE;
      FigureName = "unknown";
      PublicFigureName = "unknown";
      mLocation = new Point(0.0, 0.0);
      AbsoluteLocation = new Point(0.0, 0.0);
      mSide = Utility.Side.OTHER;
      OrigSideValue = Utility.Side.OTHER;
      Specialty = MissionType.NONE;
      ImageRect = null;
      HitPoints = SpyImageWidth;
      MoraleLossPoints = 0;
      MaxHitPoints = HitPoints;
      Resistance = SpyImageWidth;
      MaxResistance = Resistance;
      IsBusy = 0;
      OffReadiness = 0;
      DefReadiness = 20;
      DoAttack = false;
      ExpPoints = 0;
    }

    /// <summary>
    /// SetCommon fills the data first, because the sprite name comes from NameValue.
    /// SetOurSpriteRect must create ImageRect before it is added to the canvas at the origin.
    /// AdjustPositionFromMap then moves it to AbsoluteLocation. aBi must have a UriSource, since
    /// its file name goes into the rectangle's tag.
    /// </summary>
    public void Set(RectCanvas aCanvas, int aId, string aName, string aPublicName, MissionType aSpecialty, int aExpLevel, int aExpPoints, UnitType aUnType, string aFigureName, string aPublicFigureName, Point aAbsoluteLocation, Utility.Side aSide, Utility.Side aOrigSide, BitmapImage aBi, 
      int aHp, int aMaxHp, int aMaxResist, IdentificationLevel aIdentLevel, int aOffReadiness, int aDefReadiness, int aMovePoints, int aMaxMovePoints)
    {
      SetCommon(aId, aName, aPublicName, aSpecialty, aExpLevel, aExpPoints, aUnType, aFigureName, aPublicFigureName, aSide, aOrigSide, aAbsoluteLocation, aHp, aMaxHp, aMaxResist, aIdentLevel, aOffReadiness, aDefReadiness, aMovePoints, aMaxMovePoints);

      string newImageName;
      // WPF element names cannot contain spaces, so they are replaced before the name becomes part
      // of the rectangle name.
      string idName = Utility.SpaceToUnderscore(NameValue);
      SetOurSpriteRect(aBi, "fspy" + idName, aId);
      ImageRect.AddAnimationToCanvas(aCanvas, ImageRect.Name, 0.0, 0.0, 10, out newImageName);

      AdjustPositionFromMap(aCanvas);
    }

    /// <summary>
    /// Copies the data fields only, with no visual work. MoraleLossPoints and IsBusy restart at 0.
    /// Resistance and MaxResistance both take aMaxResist, so the unit starts at full resistance.
    /// ImageRect, Target, DoAttack and mLocation are untouched.
    /// </summary>
    public void SetCommon(int aId, string aName, string aPublicName, MissionType aSpecialty, int aExpLevel, int aExpPoints, UnitType aUnType, string aFigureName, string aPublicFigureName, Utility.Side aSide, Utility.Side aOrigSide, Point aAbsoluteLocation, int aHp, int aMaxHp, int aMaxResist, IdentificationLevel aIdentLevel, int aOffReadiness, int aDefReadiness, int aMovePoints, int aMaxMovePoints)
    {
      mId = aId;
      mName = aName;
      PublicNameValue = aPublicName;
      Specialty = aSpecialty;
      IdentLevel = aIdentLevel;
      OffReadiness = aOffReadiness;
      DefReadiness = aDefReadiness;
      ExpLevel = aExpLevel;
      ExpPoints = aExpPoints;
      MovePoints = aMovePoints;
      MaxMovePoints = aMaxMovePoints;
      UnType = aUnType;
      FigureName = aFigureName;
      PublicFigureName = aPublicFigureName;
      mSide = aSide;
      OrigSideValue = aOrigSide;
      HitPoints = aHp;
      MoraleLossPoints = 0;
      MaxHitPoints = aMaxHp;
      Resistance = aMaxResist;
      MaxResistance = Resistance;
      IsBusy = 0;
      AbsoluteLocation = aAbsoluteLocation;
    }

    /// <summary>
    /// True only for side OTHER, and even then false for names starting with any of the listed
    /// prefixes. StartsWith here is case-sensitive.
    /// </summary>
    public bool TrueNeutral()
    {
      if (mSide != Utility.Side.OTHER)
        return false;

      // Some special names that cause trouble
      if (mName.StartsWith("Irish") ||  mName.StartsWith("Polish") || mName.StartsWith("Henchman")) 
        return false;

      return true;
    }

    /// <summary>
    /// Unlike SetCommon, this keeps the source's current MoraleLossPoints, IsBusy, Resistance,
    /// Target and mLocation, and takes its ImageRect reference. OrderedAlly, IsTriggered and Score
    /// are not copied.
    /// </summary>
    public void Set(SpyItem aFrom)
    {
      if (aFrom == null)
      {
        Reset();
        return;
      }

      mId = aFrom.mId;
      mName = aFrom.mName;
      PublicNameValue = aFrom.PublicNameValue;
      Specialty = aFrom.Specialty;
      UnType = aFrom.UnType;
      FigureName = aFrom.FigureName;
      PublicFigureName = aFrom.PublicFigureName;
      mLocation = aFrom.mLocation;
      AbsoluteLocation = aFrom.AbsoluteLocation;
      mSide = aFrom.mSide;
      OrigSideValue = aFrom.OrigSideValue;
      Target = aFrom.Target;
      ImageRect = aFrom.ImageRect;
      IsBusy = aFrom.IsBusy;
      MovePoints = aFrom.MovePoints;
      MaxMovePoints = aFrom.MaxMovePoints;
      HitPoints = aFrom.HitPoints;
      MoraleLossPoints = aFrom.MoraleLossPoints;
      MaxHitPoints = aFrom.MaxHitPoints;
      Resistance = aFrom.Resistance;
      MaxResistance = aFrom.MaxResistance;
      ExpLevel = aFrom.ExpLevel;
      ExpPoints = aFrom.ExpPoints;
      OffReadiness = aFrom.OffReadiness;
      DefReadiness = aFrom.DefReadiness;
      DoAttack = aFrom.DoAttack;
      IdentLevel = aFrom.IdentLevel;
    }

    /// <summary>
    /// Null-tolerant wrapper for log text: returns the literal "null" instead of throwing.
    /// </summary>
    public static string ToStringP(SpyItem aValue)
    {
      if (aValue == null)
        return "null";

      return aValue.ToString();
    }

    /// <summary>
    /// Single-line form used by LOW-depth logging. It shows the real name, the visible side and the
    /// hidden OrigSideValue.
    /// </summary>
    public override string ToString()
    {
      return "mId=" + mId.ToString() + " (" + ExpLevel + "), Busy=" + IsBusy.ToString() + ", Off=" + OffReadiness.ToString() +
        ", mName ='" + mName + "',Type=" + UnType.ToString() + ", mLocation=" + mLocation.ToString() + ", mSide=" + mSide.ToString() +
        ", OrSide=" + OrigSideValue.ToString() + ", ExpPoints=" + ExpPoints.ToString();
    }

    #region Xml
    /// <summary>
    /// Converts the object to XML data in a structure
    /// </summary>
    public string ToXML()
    {
      try
      {
        // Errors are logged, then rethrown wrapped, so callers such as WriteFile see one exception
        // type.
        XmlSerializer serializer = new XmlSerializer(typeof(SpyItem));
        // The writer is the IdLibrary.Utf8StringWriter type, so the XML declaration it produces
        // follows that writer's encoding rather than the default StringWriter one.
        using (StringWriter textWriter = new IdLibrary.Utf8StringWriter())
        {
            serializer.Serialize(textWriter, this);
            return textWriter.ToString();
        }
      }
      catch (Exception e)
      {
        logger.Error("ToXML: Exception '" + e?.ToString() + "'");
        throw new Exception("ToXML", e);
      }
    }

    /// <summary>
    /// Deserializes from XML data to an object
    /// </summary>
    public SpyItem FromXML(string xml)
    {
      // Returns a new object and leaves this one unchanged. A null or empty string yields null
      // without touching the serializer, and malformed XML is logged and rethrown wrapped.
      SpyItem bos = null;
      if (xml != null && xml.Length > 0)
      {
        try
        {
          XmlSerializer serializer = new XmlSerializer(typeof(SpyItem));
          bos = (SpyItem)serializer.Deserialize(new StringReader(xml));
        }
        catch (Exception e)
        {
          logger.Error("FromXML: Got exception '" + e?.ToString() + "'");
          throw new Exception("FromXML", e);
        }
      }
      return bos;
    }

    /// <summary>
    /// Writes an SpyItem to an XML file.
    /// </summary>
    /// <param name="fileName">The name of the XML file to write</param>
    public bool WriteFile(string fileName)
    {
      try
      {

        // Failures, including those from ToXML, are logged at Info and reported as false, not
        // thrown.
        StreamWriter sw = new StreamWriter(fileName);
        sw.Write(this.ToXML());
        sw.Close();
        return true;
      }
      catch (Exception e)
      {
        logger.Info("WriteFile: Got exception '" + e?.ToString() + "'");
        return false;
      }
    }

    public bool ReadFile(string fileName)
    {
      try
      {
        // The whole file is read into memory and deserialized, then copied into this object
        // through Set. An empty file gives a null from FromXML, so Set resets this unit and the
        // method still returns true.
        StreamReader sr = new StreamReader(fileName);
        string file = sr.ReadToEnd();
        sr.Close();
        SpyItem temp = FromXML(file);
        Set(temp);
      }
      catch (Exception e)
      {
        logger.Info( "ReadFile: Got exception '" + e?.ToString() + "'");
        return false;
      }
      return true;
    }
    #endregion

    #region Lib
    // From control
    public static List<SpyItem> GetAllSpies(List<Square> aLocations)
    {
      // Flattens the spy lists of all squares, keeping square order and then each square's list
      // order.
      List<SpyItem> result = new List<SpyItem>();
      foreach (Square sq in aLocations)
      {
        result.AddRange(sq.Spies.TheListValue);
      }
      return result;
    }
    
    /// <summary>
    /// Unit detailed description in war room.
    /// </summary>
    public string GetSummary()
    {
      // Name, experience and HP parts all pass through the identification rules. Green-side units
      // get no arrival suffix, and other units get " - RECENTLY ARRIVED" only when IsRecentArrival
      // reports true.
      string unType = GetAgentTypeString();
      string hp = GetHpString(false);

      string lev = GetExperienceString() + " (" + ExpPoints.ToString() + ")";
      string spec = GetSpecialtyString();
      string extra = "Exp Lv: " + lev + ", Spec: " + spec + ")";

      bool isRecentArrival = IsRecentArrival(Utility.Work.mTurn);

      string unName = GetIdentName();
      if (IsOrcish())
        return unType + " '" + unName + "' (" + extra + ") - " + hp;
      else
        return GetAgentTypeString() + " '" + unName + "' (" + extra + ") - " + GetHpString(false) + (isRecentArrival ? " - RECENTLY ARRIVED" : "");
    }

    public string GetNameSummary()
    {
      // Agent type and identified name separated by a space, with no HP or experience.
      string unType = GetAgentTypeString();
      string unName = GetIdentName();
      return unType + " " + unName;
    }

    /// <summary>
    /// Unit descriptive line in unit orders list.
    /// </summary>
    public virtual string GetShortSummary()
    {
      // Like GetSummary without the specialty, and adds current and maximum move points, for
      // example "Move=3/8".
      string unType = GetAgentTypeString();
      string hp = GetHpString(false);

      string lev = GetExperienceString() + " (" + ExpPoints.ToString() + ")";
      string unName = GetIdentName();
      string extra = "Lv: " + lev;

      return unType + " '" + unName + "' (" + extra + ") - " + hp + ", Move=" + MovePoints.ToString() + "/" + MaxMovePoints.ToString();
    }
    
    /// <summary>
    /// Pure agent in build situation.
    /// </summary>
    public string GetBuildSummary(bool aIncludeMove)
    {
      // Uses only the maximum values and applies no identification rule, for example "<type> - 100
      // HP, 6 Movement".
      string unType = GetAgentTypeString();
      string hp = MaxHitPoints.ToString() + " HP";
      if (aIncludeMove)
      {
         return unType + " - " + hp + ", " + MaxMovePoints.ToString() + " Movement";
      }
      return unType + " - " + hp;
    }

    public string GetExposeSummary()
    {
      string unType = GetAgentTypeString();
      // Shows both the public and the real name, so it is only produced when a unit first becomes
      // identified.
      return PublicNameValue + " has been exposed as " + unType + " " + NameValue + "!";
    }

    private bool IsRecentArrival(int aTurn)
    {
      return false;
    }

    public void ExposeSpy(IdentificationLevel aIdent, RectCanvas aCanvas, int aZoomLevel, out string aMessage)
    {
      aMessage = null;
      // A request at or below the current level changes nothing and leaves aMessage null. For
      // example, a MOSTLY unit asked to become PARTIAL keeps MOSTLY.
      if (aIdent <= IdentLevel)
      {
        // No change
        return;
      }

      IdentificationLevel oldIdent = IdentLevel;
      // The level is raised before the figure and side are derived, so both reflect the new
      // identification.
      IdentLevel = aIdent;

      // Figure to display.
      string figName = GetIdentFigure();
      Utility.Side newSide = GetIdentSide();
      // The exposure message appears only when the unit was UNDETECTED or UNIDENTIFIED before,
      // whatever the new level.
      if (oldIdent < IdentificationLevel.PARTIAL)
        aMessage = GetExposeSummary();

      BitmapImage bkSprite = GetSpyImage(figName, Utility.ZoomImageCpx.ZoomLevel, newSide);
      // Requires a sprite already built for this unit; the new bitmap replaces its fill and the
      // canvas copy is refreshed.
      ImageRect.SetFill(bkSprite);
      ImageRect.UpdateCanvasFill(aCanvas);
    }

    /// <summary>
    /// From control
    /// Convert from side and unit type to unit string.
    /// KEEP in Synch with version in Orcanomic
    /// </summary>
    public static string SideTypeToString(Utility.Side aSide, UnitType aUnitType)
    {
      // Produces "<player name> <unit type name>", with "Unknown" when no player owns the side.
      // StringToSideType parses this form back.
      PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
      string heroName = player?.NameValue;
      if (heroName == null)
        heroName = "Unknown";
      string spyTypeName = Utility.mAllSettings.GetUnitTypeName(aUnitType);
      return heroName + " " + spyTypeName;
    }

    /// <summary>
    /// Convert from unit string to unit Type.
    /// KEEP in Synch with version in Orcanomic
    /// </summary>
    public static UnitType? StringToSideType(string aInp, out Utility.Side aSide)
    {
      aSide = Utility.Side.UNKNOWN;
      string entName = aInp;
      // Takes the first player whose name prefixes the input and cuts the name plus one separator
      // character. The result stays UNKNOWN when no player matches, and then null is returned.
      foreach (PlayerItem item in Utility.Work.mAlliances.GetAllPlayers())
      {
        if (entName.StartsWith(item.NameValue))
        {
          aSide = item.SideValue;
          entName = entName.Substring(item.NameValue.Length + 1);
          break;
        }
      }
      if (aSide == Utility.Side.UNKNOWN)
        return null;
      
      // The remainder is matched by prefix against troop type names in GetAllTroopTypes order.
      // OBJECTIVE is never returned, and null comes back when no name matches.
      foreach (UnitType unType in SpyItem.GetAllTroopTypes())
      {
        string unName = Utility.mAllSettings.GetUnitTypeName(unType);
        if (entName.StartsWith(unName))
          return unType;
      }
      return null;
    }

    /// <summary>
    /// Line that informs what type this unit is in the unit list so the human player can decide
    /// how to distribute an action
    /// </summary>
    public virtual string GetAgentTypeString()
    {
      // Only UNIDENTIFIED gets the generic text; every other level, UNDETECTED included, shows the
      // owning player's name and the unit type.
      if (IdentLevel == IdentificationLevel.UNIDENTIFIED)
        return "Unknown Side unit";

      string sideStr = Utility.Work.mAlliances.GetPlayerFromSide(SideValue)?.NameValue ?? "Unknown";
      string typeStr = Utility.mAllSettings.GetUnitTypeName(UnType);
      return sideStr + " - " + typeStr;
    }
    
    public string GetHpString(bool aHpOnly)
    {
      // The category always uses the current level. FULLY appends exact numbers, for example
      // "Minor Wounds (HP 85/100)", or gives only "HP 85/100" when aHpOnly is set. PARTIAL to
      // MOSTLY give only the category, and lower levels give "UNKNOWN".
      string hpCat = GetHpCategoryString(IdentLevel);
      string hpEx = "HP " + HitPoints.ToString() + "/" + MaxHitPoints.ToString();
      if (IdentLevel == IdentificationLevel.FULLY)
      {
        if (aHpOnly)
          return hpEx;
        else
          return hpCat + " (" + hpEx + ")";
      }
      else if (IdentLevel >= IdentificationLevel.PARTIAL)
        return hpCat;
      else
        return "UNKNOWN";
    }

    public int GetIdentExperience()
    {
      // UNIDENTIFIED and PARTIAL units report ordinary experience, so the stat grids draw no star
      // for them. Other levels, UNDETECTED included, report the real level.
      if (IdentLevel == IdentificationLevel.UNIDENTIFIED || IdentLevel == IdentificationLevel.PARTIAL)
        return LEVEL1_ORDINARY;
      else
        return ExpLevel;
    }

    /// <summary>
    /// Experience level for this spy.
    /// </summary>
    public string GetExperienceString()
    {
      // Objectives have no experience. UNIDENTIFIED and PARTIAL hide the value, and otherwise the
      // bare number is shown.
      if (IsObjective())
        return "NONE";
      else if (IdentLevel == IdentificationLevel.UNIDENTIFIED || IdentLevel == IdentificationLevel.PARTIAL)
         return "UNKNOWN";
      else
        return ExpLevel.ToString();
    }

    /// <summary>
    /// Specialty for this spy.
    /// </summary>
    public string GetSpecialtyString()
    {
      // Returns the enum name, so a unit without a mission gives "NONE", which the stat grid and
      // IsSelected compare against.
      return Specialty.ToString();
    }

    private string GetHpCategoryString(IdentificationLevel aIdentLevel)
    {
      // UNIDENTIFIED splits only at half health. Other levels use four bands: with a maximum of
      // 100, HP 40 gives "Badly Injured", 70 "Moderate Wounds", 90 "Minor Wounds" and 91
      // "Healthy". The comparisons are done in double.
      if (aIdentLevel == IdentificationLevel.UNIDENTIFIED)
      {
        if (HitPoints <= MaxHitPoints * 0.5)
          return "Injured";
        else
          return "Healthy";
      }
      else
      {
        if (HitPoints <= MaxHitPoints * 0.7)
        {
          if (HitPoints <= MaxHitPoints * 0.4)
            return "Badly Injured";
          else
            return "Moderate Wounds";
        }
        else if (HitPoints <= MaxHitPoints * 0.9)
          return "Minor Wounds";
        else
          return "Healthy";
      }
    }

    public string GenerateHelpString()
    {
      // Uses the real side and name with no identification check.
      return SideValue.ToString() + " spy" + " '" + NameValue + "'";
    }

    public string GetGenericPublicFigureName()
    {
      return "genericmale";
    }
    /// <summary>
    /// Let this spy draw themselves.
    /// </summary>
    public virtual bool FillSprite(string aPrefix, int aRow, int aCol, StatContents aStatContents, int aZoomLevel)
    {
      // Figure to display.
      string figName = GetIdentFigure();
      // Rebuilds ImageRect from a stat grid at the given zoom and detail, with the rectangle named
      // "spy_<id>".
      Utility.Side newSide = GetIdentSide();
      int newExp = GetIdentExperience();
      BitmapImage bkSprite = GetSpyImage(figName, aZoomLevel, newSide);

      Rectangle bkRect;
      Grid statGrid = CreateSpyStatGrid(this, false, aStatContents, aZoomLevel);
      string imageName = "spy_" + mId.ToString();
      bkRect = RectCanvas.CreateImageRectangle(statGrid, imageName, imageName);
      ImageRect = new SpriteAnimatedSequenceImage(bkRect);
      return true;
    }

    public ImageLoc GetUnitImage(int aZoomLevel, ZoomImageComplex aZoomImages, int aId)
    {
      // Returns null when no image exists for the figure at this zoom. Below zoom level 4 the copy
      // is cut to 60%, so 100x80 becomes 60x48. The copy is named "<name>_<aId>".
      string figName = GetUnitFormat(aZoomLevel);
      ZoomImageItem zoomImage = aZoomImages.GetZoomImage(figName, aZoomLevel);
      if (zoomImage == null)
        return null;

      Rectangle bkSprite;
      if (aZoomLevel < 4)
        bkSprite = zoomImage.ImageValue.CopyResizeRectangle((int)(zoomImage.ImageValue.Width * 0.6), (int)(zoomImage.ImageValue.Height * 0.6), mName + "_" + aId.ToString());
      else
        bkSprite = zoomImage.ImageValue.CopyRectangle(mName + "_" + aId.ToString());

      ImageLoc bkImageLoc = new ImageLoc(bkSprite, new Point(0.0,0.0));
      return bkImageLoc;
    }
    public virtual string GetUnitFormat(int aZoomLevel)
    {
      // A unit counts as attacking when listed in this turn's attacks, and as low on movement
      // under a quarter of its maximum. For example, with a maximum of 8, 1 point left is low and
      // 2 is not.
      bool isAttacking = Utility.Work.Board.AttacksThisTurnL.IsUnitIdAttacking(IdValue);
      bool isLowMove = MovePoints < 0.25 * MaxMovePoints;
      return Utility.mAllSettings.GetUnitFormat(mSide, UnType, aZoomLevel, isAttacking, isLowMove);
    }

    /// <summary>
    /// Ordinary units are NORMAL; subclasses may report other subtypes.
    /// </summary>
    public virtual OrcanomicUnitItem.UnitSubType GetUnitSubType()
    {
      return OrcanomicUnitItem.UnitSubType.NORMAL;
    }

    public bool IsEconomicUnit()
    {
      return IsEconomicUnit(UnType);
    }

    public static bool IsEconomicUnit(SpyItem.UnitType aUnType)
    {
      // Only the ORCANOMIC type counts as an economic unit.
      return aUnType == SpyItem.UnitType.ORCANOMIC;
    }

    public void SetImageSource(BitmapImage aBi)
    {
      // Requires ImageRect to be built first.
      ImageRect.SetShapeImageSource(aBi);
    }

    public static bool IsObjective(SpyItem.UnitType aUnType)
    {
      return aUnType == SpyItem.UnitType.OBJECTIVE;
    }

    public bool IsObjective()
    {
      return IsObjective(UnType);
    }

    /// <summary>
    /// These side tests read the visible mSide, not the original side hidden beneath it.
    /// </summary>
    public bool IsDemocratic()
    {
      return mSide == Utility.Side.WHITE;
    }

    public bool IsOrcish()
    {
      return mSide == Utility.Side.GREEN;
    }

    public bool IsCommunist()
    {
      return mSide == Utility.Side.BLACK;
    }

    /// <summary>
    /// A null target is never an enemy. White, black and purple units treat every other side as
    /// neutral or enemy. Two OTHER units are not enemies of each other, and every remaining pairing
    /// returns true.
    /// </summary>
    private bool IsNeutralOrEnemy(SpyItem aTarget)
    {
      if (aTarget == null)
        return false;

      if (mSide == Utility.Side.WHITE)
        return aTarget.SideValue != Utility.Side.WHITE;

      if (mSide == Utility.Side.BLACK)
        return aTarget.SideValue != Utility.Side.BLACK;

      if (mSide == Utility.Side.PURPLE)
        return aTarget.SideValue != Utility.Side.PURPLE;

      if (mSide == Utility.Side.OTHER && aTarget.SideValue == Utility.Side.OTHER)
        return false;

      return true;
    }

    public static HexShaderType GetHexShaderType(int curMove, int maxMove, int totalMoveCost)
    {
      // Uses the points left after the move cost. With a maximum of 8 the low mark is 2.0. Current
      // 5 with cost 3 leaves 2, which is ATTACK. Current 4 with cost 3 leaves 1, which is LOWMOVE.
      // Cost 5 with current 5 leaves 0, which is NONE.
      double colorMin = maxMove * 0.25;
      if (curMove - totalMoveCost < 1.0)
        return HexShaderType.NONE;
      else if (curMove - totalMoveCost < colorMin)
        return HexShaderType.LOWMOVE;
      else
        return HexShaderType.ATTACK;
    }

    public HexShaderType GetHexShaderType()
    {
      // Judges the unit where it stands, so no move cost is subtracted.
      return GetHexShaderType(MovePoints, MaxMovePoints, 0);
    }

    public bool IsPreparedAttack()
    {
      // Only a unit that has spent no movement this turn counts as prepared.
      return (MovePoints == MaxMovePoints);
    }

    public static Grid CreateSpyStatGrid(SpyItem aSi, Rectangle aSpyImageRect, StatContents aStatContents, int aZoomLevel)
    {
      int pixSize = Utility.ZoomLevelToPixSize(aZoomLevel);

      int spyStatHeight;
      int spyStatWidth;
      int spyStartCol;
      int spyColumnSpan;

      Rectangle spyImageRect = aSpyImageRect;
      Grid result = new Grid();
      // Builds the column and row grid around the given image size and returns the layout numbers
      // that every later placement uses. Row 2 always holds the image.
      CreateStatRowsColumns(result, aStatContents, (int)spyImageRect.Height, (int)spyImageRect.Width, out spyStatHeight, out spyStatWidth, out spyStartCol, out spyColumnSpan);

      result.Height = spyStatHeight;
      result.Width = spyStatWidth;

      // The movement overlay is drawn only for the human player's units that have already spent
      // movement. ATTACK shading maps to "noMove", LOWMOVE to "lowMove" and NONE to "noAttack".
      if (aSi.IsHumanPlayer() && aSi.MovePoints < aSi.MaxMovePoints)
      {
        HexShaderType moveIconType = aSi.GetHexShaderType();
        if (moveIconType == HexShaderType.ATTACK)
          AddMoveIcon(result, aZoomLevel, "noMove", spyStatWidth, spyStatHeight, result.ColumnDefinitions.Count, result.RowDefinitions.Count, aSi.IdValue);
        else if (moveIconType == HexShaderType.LOWMOVE)
          AddMoveIcon(result, aZoomLevel, "lowMove", spyStatWidth, spyStatHeight, result.ColumnDefinitions.Count, result.RowDefinitions.Count, aSi.IdValue);
        else
          AddMoveIcon(result, aZoomLevel, "noAttack", spyStatWidth, spyStatHeight, result.ColumnDefinitions.Count, result.RowDefinitions.Count, aSi.IdValue);
      }

      // In a Grid, later children draw on top at equal z-index. The move icon lies under the
      // image, while the selection box, star and attack burst added after it lie above.
      result.Children.Add(spyImageRect);
      Grid.SetRow(spyImageRect, 2);
      Grid.SetColumn(spyImageRect, spyStartCol);
      Grid.SetColumnSpan(spyImageRect, spyColumnSpan);

      // Shaded box.
      string specialty = aSi.GetSpecialtyString();
      // Expose everything, including Doomed
      if (specialty != "NONE" && specialty != "UNKNOWN") 
        AddSelectionIcon(result, spyStatWidth, spyStatHeight, aZoomLevel, result.ColumnDefinitions.Count, result.RowDefinitions.Count, 1);
      
      // Experience star
      int expLevel = aSi.GetIdentExperience();
      // Ordinary units get no star, and the star needs at least MODERATE detail. AddExpLevelIcon
      // also has no image for level 1.
      if (expLevel != LEVEL1_ORDINARY)
      {
        if (aStatContents >= StatContents.MODERATE)
          AddExpLevelIcon(result, pixSize, expLevel, 2, spyStartCol, aZoomLevel, 9, 1);
      }

      // Attack letter
      // Attack: An up arrow that is used in battle marks the letter that indicates the troop attacking first in the round. 
      var attackObj = Utility.Work.Board.AttacksThisTurnL.GetByUnitId(aSi.IdValue);
      // The burst spans the last five image columns of row 2. For an image 100 wide, the span is
      // 20 columns starting at column 2, so the burst covers columns 17 to 21.
      if (attackObj != null)
        AddAttackIcon(result, aZoomLevel, aSi.IdValue, 2, spyStartCol + (spyColumnSpan-5));

      // Only HIGH layouts have the 5-pixel row 3 that the HP bar is placed in.
      if (aStatContents == StatContents.HIGH)
      {
        AddHpLine(result, aSi, spyStartCol, spyColumnSpan);
      }
      return result;
    }

    public static Grid CreateSpyStatGrid(SpyItem aSi, bool aIsTargeted, StatContents aStatContents, int aZoomLevel)
    {
      int pixSize = Utility.ZoomLevelToPixSize(aZoomLevel);

      int spyStatHeight;
      int spyStatWidth;
      int spyStartCol;
      int spyColumnSpan;

      // The figure image must exist at the current zoom, since its height and width are read right
      // away to size the grid.
      Rectangle spyImageRect = aSi.CreateSpyImage();

      Grid result = new Grid();
      CreateStatRowsColumns(result, aStatContents, (int)spyImageRect.Height, (int)spyImageRect.Width, out spyStatHeight, out spyStatWidth, out spyStartCol, out spyColumnSpan);

      result.Height = spyStatHeight;
      result.Width = spyStatWidth;

      // Same layout as the overload above but with no movement overlay; the image comes from
      // CreateSpyImage.
      result.Children.Add(spyImageRect);
      Grid.SetRow(spyImageRect, 2);
      Grid.SetColumn(spyImageRect, spyStartCol);
      Grid.SetColumnSpan(spyImageRect, spyColumnSpan);

      // Shaded box.
      string specialty = aSi.GetSpecialtyString();
      // Expose all, including Doomed and Neutral.
      if (specialty != "NONE" && specialty != "UNKNOWN")
        AddSelectionIcon(result, spyStatWidth, spyStatHeight, aZoomLevel, result.ColumnDefinitions.Count, result.RowDefinitions.Count, 1);

      // Experience star
      int expLevel = aSi.GetIdentExperience();
      if (expLevel != LEVEL1_ORDINARY)
      {
        if (aStatContents >= StatContents.MODERATE)
          AddExpLevelIcon(result, pixSize, expLevel, 2, spyStartCol, aZoomLevel, 9, 1);
      }
      // Attack letter
      // Attack: An up arrow that is used in battle marks the letter that indicates the troop attacking first in the round. 
      var attackObj = Utility.Work.Board.AttacksThisTurnL.GetByUnitId(aSi.IdValue);
      if(attackObj != null)
        AddAttackIcon(result, aZoomLevel, aSi.IdValue, 2, spyStartCol + (spyColumnSpan - 5));

      if (aStatContents == StatContents.HIGH)
      {
        AddHpLine(result, aSi, spyStartCol, spyColumnSpan);
      }
      return result;
    }

    public Square GetHex()
    {
      // The board finds the square by unit id, so mId must already be set.
      return Utility.Work.Board.GetSquareWithUnitId(mId);
    }

    public Rectangle CreateSpyImage()
    {
      string updName = Utility.SpaceToUnderscore(NameValue);
      string figName = GetIdentFigure();
      // Returns null when the shared image set has no entry for the figure at the current zoom.
      ZoomImageItem itm = Utility.ZoomImageCpx.GetZoomImage(figName, Utility.ZoomImageCpx.ZoomLevel);
      if (itm == null)
        return null;
      // A fresh id from the shared counter keeps copies of the same unit's image from sharing an
      // element name.
      int unitId = Utility.Work.GetNextId();
      Rectangle bkSprite = itm.ImageValue.CopyRectangle(updName + "_" + unitId.ToString());
      return bkSprite;
    }

    public static void AddAttackIcon(Grid gr, int aZoomLevel, int aUnitId, int aRow, int aCol)
    {
      int pixSize = Utility.ZoomLevelToPixSize(aZoomLevel);
      Rectangle iconRect = null;
      string newUri = null;
      string iconName = null;
      string fontPx;
      // The 25-pixel tile size gets the small burst and an 8-point letter; every other size gets
      // the full burst and a 16-point letter.
      if (pixSize == RectCanvas.PixSize25)
      {
        newUri = "pack://application:,,,/images/misc/burst1_25.png";
        iconName = "burst1";
        fontPx = 8.ToString();
      }
      else
      {
        newUri = "pack://application:,,,/images/misc/burst1.png";
        iconName = "burst1";
        fontPx = 16.ToString();
      }
      if (newUri != null)
      {
        iconRect = RectCanvas.CreateImageRectangle(newUri, newUri, iconName);
        iconRect.HorizontalAlignment = HorizontalAlignment.Right;
        gr.Children.Add(iconRect);
        Grid.SetRow(iconRect, aRow);
        Grid.SetColumn(iconRect, aCol);
        Grid.SetColumnSpan(iconRect, 5);

        // The letter comes from this turn's attack list. It is right-aligned with a trailing space
        // in the same columns as the burst, so it sits on top of it.
        string attackStr = Utility.Work.Board.AttacksThisTurnL.GetAttackLetterByUnitId(aUnitId).ToString();
        TextBlock textBlock = new TextBlock() { FontFamily = new FontFamily("Courier"), FontSize = double.Parse(fontPx), Text = attackStr + " ", Foreground = Brushes.Black, FontWeight = FontWeights.Bold, Name = "tb_" + Utility.Work.GetNextId().ToString() };
        textBlock.HorizontalAlignment = HorizontalAlignment.Right;
        gr.Children.Add(textBlock);
        Grid.SetRow(textBlock, aRow);
        Grid.SetColumn(textBlock, aCol);
        Grid.SetColumnSpan(textBlock, 5);
      }
    }
    
    public static void AddSelectionIcon(Grid gr, int aSpyStatWidth, int aSpyStatHeight, int aZoomLevel, int aNumCols, int aNumRows, int aId)
    {
      ZoomImageComplex iconZoomImages = Utility.ZoomImageCpx;
      ZoomImageItem selBox = iconZoomImages.GetZoomImage("selectbox", aZoomLevel);

      if (selBox != null)
      {
        // The box is stretched to the full stat size and spans every row and column, framing the
        // whole grid.
        Rectangle bImage = selBox.ImageValue.CopyResizeRectangle(aSpyStatWidth, aSpyStatHeight, selBox.ImageValue.Name + "_" + aId.ToString());
        bImage.HorizontalAlignment = HorizontalAlignment.Left;
        gr.Children.Add(bImage);
        Grid.SetRow (bImage, 0);
        Grid.SetRowSpan(bImage, aNumRows);
        Grid.SetColumn (bImage, 0);
        Grid.SetColumnSpan(bImage, aNumCols);
      }
    } 

    private static void AddMoveIcon(Grid gr, int aZoomLevel, string aImageName, int aSpyStatWidth, int aSpyStatHeight, int aColCount, int aRowCount, int aId)
    {
      ZoomImageComplex iconZoomImages = Utility.ZoomImageCpx;
      ZoomImageItem iconImage = iconZoomImages.GetZoomImage(aImageName, aZoomLevel);

      if (iconImage != null)
      {
        // The icon is half the stat width and height, centered over all rows and columns but the
        // last.
        Rectangle bImage = iconImage.ImageValue.CopyResizeRectangle(aSpyStatWidth / 2, aSpyStatHeight / 2, iconImage.ImageValue.Name + "_" + aId.ToString());
        bImage.HorizontalAlignment = HorizontalAlignment.Center;
        bImage.VerticalAlignment = VerticalAlignment.Center;
        gr.Children.Add(bImage);
        Grid.SetRow(bImage, 0);
        Grid.SetRowSpan(bImage, aRowCount - 1);
        Grid.SetColumn(bImage, 0);
        Grid.SetColumnSpan(bImage, aColCount - 1);
      }
    }

    private static void AddExpLevelIcon(Grid gr, int aPixSize, int aExpLevel, int aRow, int aCol, int aZoomLevel, int aNumCols, int aId)
    {
      ZoomImageComplex iconZoomImages = Utility.ZoomImageCpx;
      ZoomImageItem lvlImage = null;
      // Only levels 0, 2, 3 and 4 have star images. Any other value leaves lvlImage null and
      // nothing is added.
      switch (aExpLevel)
      {
        case LEVEL4_ELITE:
          lvlImage = iconZoomImages.GetZoomImage("lvl4star", aZoomLevel);
          break;
        case LEVEL3_VETERAN:
          lvlImage = iconZoomImages.GetZoomImage("lvl3star", aZoomLevel);
          break;
        case LEVEL2_EXPERIENCED:
          lvlImage = iconZoomImages.GetZoomImage("lvl2star", aZoomLevel);
          break;
        case LEVEL0_RAW:
          lvlImage = iconZoomImages.GetZoomImage("lvl0star", aZoomLevel);
          break;
      }
      if (lvlImage != null)
      {
        Rectangle bImage = lvlImage.ImageValue.CopyRectangle(lvlImage.ImageValue.Name + "_" + aId.ToString());
        bImage.HorizontalAlignment = HorizontalAlignment.Left;
        gr.Children.Add(bImage);
        Grid.SetRow(bImage, aRow);
        Grid.SetColumn(bImage, aCol);
        Grid.SetColumnSpan(bImage, aNumCols);
      }
    }

    private static void AddHpText(Grid gr, SpyItem aSi, bool aHpOnly)
    {
      TextBlock healthText = new TextBlock();
      string healthStr = aSi.GetHpString(aHpOnly);
      healthText.Text = healthStr;
      healthText.FontSize = 12;
      healthText.FontWeight = FontWeights.Bold;
      // The colour follows absolute hit points, not the share of the maximum. HP 50 is purple
      // whatever MaxHitPoints is.
      if (aSi.HitPoints < 33)
      {
        healthText.Foreground = new SolidColorBrush(Colors.Red);
      }
      else if (aSi.HitPoints < 66)
      {
        healthText.Foreground = new SolidColorBrush(Colors.Purple);
      }
      else
      {
        healthText.Foreground = new SolidColorBrush(Colors.Black);
      }
      healthText.VerticalAlignment = VerticalAlignment.Top;
      healthText.HorizontalAlignment = HorizontalAlignment.Center;
      gr.Children.Add(healthText);
      Grid.SetRow(healthText, 2);
      Grid.SetColumn(healthText, 0);
      Grid.SetColumnSpan(healthText, 3);
    }

    private static void CreateStatRowsColumns(Grid gr, StatContents aStatContents, int aImageHeight, int aImageWidth, out int aSpyStatHeight, out int aSpyStatWidth, out int aSpyStartCol, out int aSpyColumnSpan)
    {
      // Columns are built before rows. The out values return total width and height plus the
      // image's first column and span for the callers' placements.
      List<ColumnDefinition> colDefs = GetColumnDefs(aStatContents, aImageWidth, out aSpyStatWidth, out aSpyStartCol, out aSpyColumnSpan);
      foreach (ColumnDefinition item in colDefs)
        gr.ColumnDefinitions.Add(item);
      List<RowDefinition> rowDefs = GetRowDefs(aStatContents, aImageHeight, out aSpyStatHeight);
      foreach (RowDefinition item in rowDefs)
        gr.RowDefinitions.Add(item);
    }
    
    private static List<ColumnDefinition> GetColumnDefs(StatContents aStatContents, int aSpyImageWidth, out int aSpyStatWidth, out int aSpyStartCol, out int aSpyColumnSpan)
    {
      List<ColumnDefinition> result = new List<ColumnDefinition>();
      aSpyStatWidth = 0;
      // Every column is 5 pixels: two of padding, ceil(width/5) for the image, and two more of
      // padding. An image 62 wide gets 13 image columns starting at column 2, making 17 columns
      // and 85 pixels in all.
      result.Add(new ColumnDefinition() { Width = new GridLength(5) });
      aSpyStatWidth += 5;
      result.Add(new ColumnDefinition() { Width = new GridLength(5) });
      aSpyStatWidth += 5;

      aSpyStartCol = result.Count;
      aSpyColumnSpan = aSpyImageWidth / 5;
      if (aSpyImageWidth % 5 != 0)
        aSpyColumnSpan++;

      for (int i = 0; i < aSpyColumnSpan; i++)
      {
        result.Add(new ColumnDefinition() { Width = new GridLength(5) });
        aSpyStatWidth += 5;
      }
      result.Add(new ColumnDefinition() { Width = new GridLength(5) });
      aSpyStatWidth += 5;

      result.Add(new ColumnDefinition() { Width = new GridLength(5) });
      aSpyStatWidth += 5;

      return result;
    }

    private static List<RowDefinition> GetRowDefs(StatContents aStatContents, int aSpyImageHeight, out int aSpyStatHeight)
    {
      List<RowDefinition> result = new List<RowDefinition>();
      aSpyStatHeight = 0;
      // Rows are 5, 5, the image height, an extra 5 for HIGH, then 5 and 5. An image 60 high gives
      // 80 pixels, or 85 with HIGH, where row 3 becomes the HP bar row.
      result.Add(new RowDefinition() { Height = new GridLength(5) });
      aSpyStatHeight += 5;
      result.Add(new RowDefinition() { Height = new GridLength(5) });
      aSpyStatHeight += 5;
      result.Add(new RowDefinition() { Height = new GridLength(aSpyImageHeight) });
      aSpyStatHeight += aSpyImageHeight;
      if (aStatContents == StatContents.HIGH)
      {
        result.Add(new RowDefinition() { Height = new GridLength(5) });
        aSpyStatHeight += 5;
      }
      result.Add(new RowDefinition() { Height = new GridLength(5) });
      aSpyStatHeight += 5;
      result.Add(new RowDefinition() { Height = new GridLength(5) });
      aSpyStatHeight += 5;

      return result;
    }

    public static void AddHpLine(Grid gr, SpyItem aSi, int aSpyStartCol, int aSpyColumnSpan)
    {
      string greenPackPath = "pack://application:,,,/images/misc/hpgreen.png";
      string yellowPackPath = "pack://application:,,,/images/misc/hpyellow.png";
      string redPackPath = "pack://application:,,,/images/misc/hpred.png";

      int i;
      // One bar cell per image column. Each cell goes in row 3 under its image column, which
      // matches the HP row only in a HIGH layout.
      List<Rectangle> hpLine = CreateHpLineRectangles(aSi, aSpyColumnSpan, greenPackPath, yellowPackPath, redPackPath);
      for (i = 0; i < aSpyColumnSpan; i++)
      {
        gr.Children.Add(hpLine[i]);
        Grid.SetRow(hpLine[i], 3);
        Grid.SetColumn(hpLine[i], aSpyStartCol + i);
      }
    }

    private static List<Rectangle> CreateHpLineRectangles(SpyItem aSi, int aSpyColumnSpan, string greenPackPath, string yellowPackPath, string redPackPath)
    {
      List<Rectangle> result = new List<Rectangle>();
      string name = "hpline1";
      int i;
      // Integer division splits the span by the share of the maximum. With span 20, max 100, HP 70
      // and morale loss 10 this gives 12 green, 2 yellow and 6 red cells. MaxHitPoints must be
      // non-zero.
      int greenCells = (aSi.HitPoints - aSi.MoraleLossPoints) * aSpyColumnSpan / aSi.MaxHitPoints;
      int yellowCells = aSi.MoraleLossPoints * aSpyColumnSpan / aSi.MaxHitPoints;
      int redCells = aSpyColumnSpan - greenCells - yellowCells;
      // At full HP, rounding can still leave red cells. For example, max 30, HP 30, morale loss 7
      // and span 13 give 9 green, 3 yellow and 1 red. The leftover then becomes yellow, or green
      // when there is no morale loss.
      if (aSi.HitPoints == aSi.MaxHitPoints && redCells > 0)
      {
        if (aSi.MoraleLossPoints > 0)
        {
          yellowCells += redCells;
          redCells = 0;
        }
        else
        {
          greenCells += redCells;
          redCells = 0;
        }
      }

      for (i = 0; i < aSpyColumnSpan; i++)
      {
        Rectangle newRectangle;
        if (i < greenCells)
          newRectangle = RectCanvas.CreateImageRectangle(greenPackPath, greenPackPath, name + "_" + i);
        else if (i < (greenCells + yellowCells))
          newRectangle = RectCanvas.CreateImageRectangle(yellowPackPath, yellowPackPath, name + "_" + i);
        else
          newRectangle = RectCanvas.CreateImageRectangle(redPackPath, redPackPath, name + "_" + i);
        result.Add(newRectangle);
      }
      return result;
    }

    public static BitmapImage Bitmap2BitmapImage(Bitmap aBitmap, Uri aUriSource)
    {
      byte[] bitmapData;
      using (var streamBitmap = new MemoryStream())
      {
        // The bitmap is round-tripped through PNG bytes in memory.
        aBitmap.Save(streamBitmap, ImageFormat.Png);
        bitmapData = streamBitmap.ToArray();
      }

      var bitmap = new BitmapImage(); // this is our return value
      using (var streamBitmap = new MemoryStream(bitmapData))
      {
        bitmap.BeginInit();
        // OnLoad reads all pixels during EndInit, so the stream can be disposed at the end of the
        // using block.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = streamBitmap;
        // The URI is carried onto the result because SetOurSpriteRect reads UriSource to tag the
        // rectangle.
        bitmap.UriSource = new Uri(aUriSource.ToString());
        bitmap.EndInit();
      }
      return bitmap;
    }

    /// <summary>
    /// File name is just a file name, not a full path name
    /// </summary>
    /// <param name="aFileName"></param>
    public static Bitmap ChangeBitmapColor(string aFileName, Color aFrom, Color aTo)
    {
      // Loads the file through GDI+, then recolours it in place.
      var image = new Bitmap(aFileName);
      return ChangeBitmapColor(image, aFrom, aTo);
    }

    /// <summary>
    /// Replaces every pixel equal to aFrom and returns the same Bitmap instance. Color equality
    /// also compares whether a colour is named, and GetPixel returns unnamed ARGB colours, so aFrom
    /// should come from Color.FromArgb.
    /// </summary>
    public static Bitmap ChangeBitmapColor(Bitmap image, Color aFrom, Color aTo)
    {
      for (int y = 0; y < image.Height; y++)
      {
        for (int x = 0; x < image.Width; x++)
        {
          if (image.GetPixel(x, y) == aFrom)
            image.SetPixel(x, y, aTo);
        }
      }
      return image;
    }

    public static Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
    {
      using (MemoryStream outStream = new MemoryStream())
      {
        BitmapEncoder enc = new BmpBitmapEncoder();
        enc.Frames.Add(BitmapFrame.Create(bitmapImage));
        enc.Save(outStream);
        // GDI+ needs its source stream for the whole life of a Bitmap. The copy made next no
        // longer needs the MemoryStream disposed at the end of the using block.
        System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

        return new System.Drawing.Bitmap(bitmap);
      }
    }
    #endregion Lib

    #region Canvas
    public void AddKeepNames(List<string> keepNames)
    {
      // Units without a sprite add nothing.
      if (ImageRect != null)
        keepNames.Add(ImageRect.TaggedName);
    }

    /// <summary>
    /// Remove this spy's sprite from the GcSpy canvas.
    /// </summary>
    public void RemoveSpySprite(RectCanvas gc, string aPrefix)
    {
      // Only a Rectangle named "<aPrefix>_<mId>" is removed; nothing happens when none is found.
      UIElementCollection uiItems = gc.Children;
      Rectangle foundRect = FindSpyRectangle(gc, aPrefix, mId);
      if (foundRect != null)
      {
        uiItems.Remove(foundRect);
      }
    }

    /// <summary >Draw a new spy in the Gc "spy ground".</summary>
    public static void DrawSpy(RectCanvas aGc, string aFigureName, Utility.Side aSide, int aExpLevel, int aY, int aX, int aZoomLevel)
    {
      // The arguments arrive as y then x, and the rectangle's left edge is set from aX and its top
      // from aY.
      Rectangle pngRect = GetSpyRectangle(aFigureName, aSide, aX, aExpLevel, aZoomLevel);
      aGc.Children.Add(pngRect);

      Canvas.SetLeft(pngRect, aX);
      Canvas.SetTop(pngRect, aY);
    }

    public static Rectangle GetSpyRectangle(string aFigureName, Utility.Side aSide, int aId, int aExpLevel, int aZoomLevel)
    {
      return RectCanvas.CreateImageRectangle(GetSpyImage(aFigureName, aZoomLevel, aSide), aFigureName, "spy", aId);
    }

    public void SetOurSpriteRect(BitmapImage aBi, string aPrefix, int aId)
    {
      var imageBrush = new ImageBrush { ImageSource = aBi, };
      // The rectangle takes the bitmap's size and is filled with it; its tag records the source
      // file name, so aBi.UriSource must be set.
      var rectangle = new Rectangle { Name = aPrefix, Tag = "SetOurSpriteRect '" + Path.GetFileName(aBi.UriSource.ToString()) + "'", Width = aBi.Width, Height = aBi.Height, Fill = imageBrush, };
      ImageRect = new SpriteAnimatedSequenceImage(rectangle);
    }
    
    public void SetOurSpriteRect(BitmapImage aBi, string aName)
    {
      var imageBrush = new ImageBrush { ImageSource = aBi, };
      var rectangle = new Rectangle { Name = aName, Tag = "SetOurSpriteRect(n) '" + Path.GetFileName(aBi.UriSource.ToString()) + "'", Width = aBi.Width, Height = aBi.Height, Fill = imageBrush, };
      ImageRect = new SpriteAnimatedSequenceImage(rectangle);
    }
    
    /// <summary>
    /// Find the image rectangle whose name is aPrefix_spyId
    /// </summary>
    public static Rectangle FindSpyRectangle(Canvas aCanvas, string aPrefix, int aSpyId)
    {
      UIElementCollection uiItems = aCanvas.Children;
      string rectName = aPrefix + "_" + aSpyId.ToString();
      // Linear scan that returns the first Rectangle with the exact name.
      foreach (object uiItem in uiItems)
      {
        if (uiItem is Rectangle pngRect && pngRect.Name == rectName)
          return pngRect;
      }
      return null;
    }

    /// <summary>
    /// From control
    /// Get the bitmap image based on figure and zoom level.
    /// </summary>
    public static BitmapImage GetSpyImage(string aFigureName, int aZoomLevel, Utility.Side aSide)
    {
      // Returns null when no image exists for the figure at this zoom. Otherwise the stored
      // rectangle is rendered at its own width and height.
      Rectangle itmImage = Utility.ZoomImageCpx.GetZoomImage(aFigureName, aZoomLevel)?.ImageValue;
      if (itmImage == null)
        return null;

      return itmImage.ConvertRectangleToBitmapImage((int)itmImage.Width, (int)itmImage.Height);
    }

    public BitmapImage GetSpyImage(int aZoomLevel)
    {
      // Uses the figure this unit currently shows, at the requested zoom.
      return GetSpyImage(GetIdentFigure(), aZoomLevel, mSide);
    }

    public void AdjustPositionFromMap(RectCanvas aCanvas)
    {
      // The canvas maps AbsoluteLocation to screen coordinates. The sprite is given the same
      // z-order 10 that the constructors use.
      aCanvas.AdjustPositionFromMap(ImageRect, AbsoluteLocation);
      aCanvas.SetZIndex(ImageRect, 10);
    }

    #endregion

    public string ToItemString()
    {
      // Plain list text with real name, HP, resistance and visible side, without identification
      // rules.
      return mName + " (" + HitPoints.ToString() + " HP, " + Resistance.ToString() + " Res)  - " + mSide.ToString();
    }

    public void ResetInvalidSpy(bool aForceReset, List<SpyItem> aLocalSpies, bool aResetOrder, bool aIsMadSci)
    {
      // DoAttack is always cleared. White units always lose their offensive readiness and target.
      // Other sides lose them only when aForceReset is set, and lose OrderedAlly only when
      // aResetOrder is set.
      bool doForceReset = false;
      if (SideValue != Utility.Side.WHITE)
      {
        if (aResetOrder)
          OrderedAlly = false;

        if (aForceReset)
          doForceReset = true;
      }
      else
      {
        doForceReset = true;
      }

      DoAttack = false;
      if (doForceReset)
      {
        OffReadiness = 0;
        Target = "";
      }
    }

   
    public string IdentLevelString()
    {
      // UNDETECTED falls into the default branch and reads the same as UNIDENTIFIED.
      switch(IdentLevel)
      {
        case IdentificationLevel.FULLY:
          return "Fully Identified";
        case IdentificationLevel.MOSTLY:
          return "Mostly Identified";
        case IdentificationLevel.MODERATELY:
          return "Moderately Identified";
        case IdentificationLevel.PARTIAL:
          return "Partially Identified";        
        default:
          return "Unidentified";
      }
    }
   
    public bool IsHumanPlayer()
    {
      // Compares the human player's side with the visible side.
      return Utility.Work.mAlliances.GetHumanSide() == SideValue;
    }

    public int GetEffectiveHp()
    {
      // Morale loss is subtracted and the result clamped at zero.
      int result = HitPoints - MoraleLossPoints;
      if (result < 0)
        return 0;
      return result;
    }

    public void ApplyDamage(int aPermDamage, int aMoraleDamage)
    {
      // For example, HP 50 with morale loss 5, taking 20 permanent and 40 morale damage, ends at
      // HP 30 with morale loss capped at 30, so effective HP is 0.
      HitPoints -= aPermDamage;
      if (HitPoints < 0)
        HitPoints = 0;

      // A unit at zero HP carries no morale loss, keeping morale loss within HitPoints.
      if (HitPoints == 0)
      {
        MoraleLossPoints = 0;
        return;
      }
      MoraleLossPoints += aMoraleDamage;
      if (MoraleLossPoints > HitPoints)
        MoraleLossPoints = HitPoints;
    }

    public void ClearAttacked(BattleItem bi)
    {
      bi.RemoveUnit(mId);
    }

    public bool IsActiveThisRound(int aCurRound)
    {
      // Archers act from round 1, cavalry from round 2 and all other types from round 3. At round
      // 1 only archers are active.
      if (Utility.mAllSettings.GetBasicUnitType(UnType) == UnitSettings.BASIC_TYPE.CAVALRY)
        return (aCurRound > 1);
      else if (Utility.mAllSettings.GetBasicUnitType(UnType) == UnitSettings.BASIC_TYPE.ARCHER)
        return (aCurRound > 0);
      return (aCurRound > 2);
    }

    /// <summary>
    /// Most important criteria to start a round.
    /// </summary>
    public bool IsAllowedThisRound(int curRound, bool aAllowIneffective)
    {
      // Whatever aAllowIneffective is, the answer is IsActiveThisRound's round and type check.
      int eff;
      if (aAllowIneffective)
        eff = HitPoints;
      else
        eff = GetEffectiveHp();
      return (IsActiveThisRound(curRound));
    }

    
    /// <summary>
    /// Pick battle sound based on what is participating.
    /// </summary>
    public static string GetBattleSound(List<SpyItem> activeUnitsThisRound)
    {
      // Anything that is neither cavalry nor archer counts as infantry.
      int cavCount = 0;
      int bowCount = 0;
      int infCount = 0;
      string soundName;
      foreach (SpyItem si in activeUnitsThisRound)
      {
        UnitSettings.BASIC_TYPE typ = Utility.mAllSettings.GetBasicUnitType(si.UnType);
        if (typ == UnitSettings.BASIC_TYPE.CAVALRY)
          cavCount += 1;
        else if (typ == UnitSettings.BASIC_TYPE.ARCHER)
          bowCount += 1;
        else
          infCount += 1;
      }
      // Any infantry selects the shared battle sound; otherwise cavalry selects "hsbat". Archers
      // only, or an empty list, give "swisharrow".
      if (infCount > 0)
        soundName = Utility.GetBattleSound();
      else if (cavCount > 0)
        soundName = "hsbat";
      else
        soundName = "swisharrow";
      return soundName;
    }

    /// <summary>
    /// Number of attack shots this round.
    /// </summary>
    public int GetShots(bool aCountBonus)
    {
      // If the spy participates it can make one or more shots.
      int eff = GetEffectiveHp();
      double factor = 1;
      // Effective HP under 33% of the maximum halves the size and experience bonuses, and under
      // 66% scales them by three quarters.
      if (eff < MaxHitPoints * 0.33)
        factor = 0.50;
      else if (eff < MaxHitPoints * 0.66)
        factor = 0.75;

      // The base is effective HP divided by 15, rounded up, plus one for archers. For example, 70
      // gives 5 and 0 gives 0.
      int result = eff / 15;
      if (eff % 15 != 0)
        result++;
      if (Utility.mAllSettings.GetBasicUnitType(UnType) == UnitSettings.BASIC_TYPE.ARCHER)
        result++;

      if (!aCountBonus)
        return result;

      // Bonus for type of unit.
      switch (Utility.mAllSettings.GetBasicUnitSize(UnType))
      {
        case UnitSettings.BASIC_SIZE.GUARD:
          result += (int)(9 * factor);
          break;
        case UnitSettings.BASIC_SIZE.HEAVY:
          result += (int)(6 * factor);
          break;
        case UnitSettings.BASIC_SIZE.MEDIUM:
          result += (int)(3 * factor);
          break;
      }

      // Bonus for experience
      if (ExpLevel > LEVEL1_ORDINARY)
        result += (int)((ExpLevel - 1) * (3 * factor));
      else if (ExpLevel < LEVEL1_ORDINARY)
        result -= (result > 1 ? 1 : 0);
      return result;
    }

    public static bool DoSavingRoll(int aThreshhold)
    {
      // Next(100) yields 0 to 99, so a threshold t succeeds with probability (t+1)/100. At 49 it
      // is 50%, 99 or more always succeeds, and a negative threshold never does.
      return (Utility.rnd.Next(SpyImageWidth) <= aThreshhold);
    }

    public bool DoSaveRoll(int aThreshhold)
    {
      // Raw units lose 30 and experienced, veteran and elite units gain 10, 20 and 30; ordinary
      // units keep the threshold. A veteran with 40 rolls against 60, succeeding 61 times in 100.
      int result = aThreshhold;
      if (ExpLevel <= LEVEL0_RAW)
        result -= 30;
      else if (ExpLevel >= LEVEL4_ELITE)
        result += 30;
      else if (ExpLevel >= LEVEL3_VETERAN)
        result += 20;
      else if (ExpLevel >= LEVEL2_EXPERIENCED)
        result += 10;
      return DoSavingRoll(result);
    }

    /// <summary>
    /// Used in constructor adding to board
    /// </summary>
    public virtual void SetImageRect(StatContents aStat, int aZoomLevel)
    {
      Rectangle bkRect;
      // Same build as FillSprite: the stat grid becomes a rectangle named "spy_<id>" wrapped as
      // ImageRect.
      Grid statGrid = CreateSpyStatGrid(this, false, aStat, aZoomLevel);
      string imageName = "spy_" + mId.ToString();
      bkRect = RectCanvas.CreateImageRectangle(statGrid, imageName, imageName);
      ImageRect = new SpriteAnimatedSequenceImage(bkRect);
    }

    public static TechDefItem.TechType UnitTypeToTechType(UnitType uType)
    {
      // Looks up the tech type for a unit type in the shared settings.
      return Utility.mAllSettings.GetTechTypeFromUnitType(uType);
    }

    /// <summary>
    /// What is the lowest level dwelling needed?
    /// </summary>
    public static TownItem.TownType UnitTypeToMinTownType(UnitType uType)
    {
     // A missing key or the literal "error" from settings falls back to a village.
     string dwellingKey = Utility.mAllSettings.GetMinDwellingByUnitType(uType);
      if (dwellingKey == null || dwellingKey == "error")
        return TownItem.TownType.VILLAGE;
      return Utility.mAllSettings.GetTownTypeFromDwellingKey(dwellingKey);
    }

    internal int GetCombatPower()
    {
      UnitSettings.BASIC_TYPE type = Utility.mAllSettings.GetBasicUnitType(UnType);
      // Units of basic type OTHER get a flat power of 1, whatever their size or experience.
      if (type == UnitSettings.BASIC_TYPE.OTHER) // Workers do not fight.
        return 1;
      int result;
      UnitSettings.BASIC_SIZE size = Utility.mAllSettings.GetBasicUnitSize(UnType);
      // Base power by size is 6, 5, 4 or 3. ExpLevel is added, and the sum is halved with integer
      // division when effective HP is below half the maximum. A heavy veteran at 40 of 100 HP gets
      // (5+3)/2 = 4.
      switch (size)
      {
        case UnitSettings.BASIC_SIZE.GUARD:
          result = 6;
          break;
        case UnitSettings.BASIC_SIZE.HEAVY:
          result = 5;
          break;
        case UnitSettings.BASIC_SIZE.MEDIUM:
          result = 4;
          break;
        default:
          result = 3;
          break;

      }
      result += ExpLevel;
      if (GetEffectiveHp() < MaxHitPoints / 2)
        result /= 2;
      return result;
    }

    public bool IsSelected()
    {
      // Uses the same specialty test that decides the selection box in the stat grids.
      string specialty = GetSpecialtyString();
      // Shaded box.
      return specialty != "NONE" && specialty != "UNKNOWN";
    }

    public int GetRepairCostPerHp()
    {
      // Per-HP repair cost comes from the unit type settings.
      return Utility.mAllSettings.GetHpRepairUnitCost(UnType);
    }

    public void PromoteUnit()
    {
      // 1000 is only the starting value; every level that gets past the switch sets the real
      // threshold.
      int unitPoolRequired = 1000;
      switch (ExpLevel)
      {
        // Raw and ordinary units gain one point per call, while experienced and veteran units rely
        // on points added elsewhere. Elite or out-of-range levels return unchanged. An ordinary
        // unit with 14 points reaches 15 here and becomes experienced with 0 points.
        case LEVEL0_RAW:
          // Raw -> ord.
          unitPoolRequired = EXP_TO_LEVEL1;
          ExpPoints++;
          break;
        case LEVEL1_ORDINARY:
          unitPoolRequired = EXP_TO_LEVEL2;
           ExpPoints++;
          break;
        case LEVEL2_EXPERIENCED:
          unitPoolRequired = EXP_TO_LEVEL3;
          break;
        case LEVEL3_VETERAN:
          unitPoolRequired = EXP_TO_LEVEL4;
          break;
        default:
          return;
      }

      if (ExpPoints >= unitPoolRequired)
      {
        ExpLevel++;
        ExpPoints = 0;
      }
    }
  }
}
