using HexLib;
using HexPathLib;
using System;
using System.Collections.Generic;
using System.Linq;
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

        public SubTypeDetails(TagBmp aBmp, OrcanomicUnitItem.UnitSubType aSubType = OrcanomicUnitItem.UnitSubType.NORMAL)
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

    /// <summary>
    /// The game's global state, its enums and the hex helpers. The plain objects (rnd, Busy) exist
    /// from the start, because the board control uses Busy while the main window is still being
    /// built; Init creates the rest, including everything that needs WPF or WinForms.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>
        /// The player factions. The values run from 0 without gaps, because the influence lists
        /// are indexed by them. UNKNOWN means no owner, OTHER the neutrals.
        /// </summary>
        public enum Side
        {
            GREEN,
            BLACK,
            WHITE,
            PURPLE,
            OTHER,
            UNKNOWN
        }

        public enum NeutralDifficulty
        {
            NONE,
            EASY,
            MEDIUM,
            HARD
        }

        /// <summary>
        /// Where a player starts. ANY takes a random quadrant. CORNER asks for one of the four
        /// corners at random, and OPPCORNER for the corner opposite the human's. NoCapital is
        /// given when no corner is left.
        /// </summary>
        public enum CornerType
        {
            ANY,
            N,
            NE,
            E,
            SE,
            S,
            SW,
            W,
            NW,
            CORNER,
            OPPCORNER,
            NoCapital
        }

        /// <summary>
        /// The steps of the turn sequence, as queued in WaitStateQueue and run by
        /// MainWindow.HandleWaitState. OrdFin ends a chain, and is what an empty queue gives.
        /// </summary>
        public enum WaitState
        {
            CreateLastState,
            EndGameList,
            LogoTime,
            ShowMessageBox,
            ShowResultBox,
            BeginSetup,
            StartTurnEntry,
            QueueBattles,
            Battle1Seq,
            DrawBattleBursts,
            ResolveBattle,
            AdvanceAfterCombat,
            UpdateWindowLosses,
            RedrawBattleSquares,
            ClearBattles,
            QueueMoves,
            Move1Hex,
            EndUnitMove,
            QueueComputerTurns,
            UpdateDisplay,
            EitherTurnSeq,
            CenterOnSquare2,
            EitherInit,
            MinimumInit,
            CompGather,
            EitherProduction,
            EitherProdDwelling,
            EitherResearch,
            EitherEvents,
            CompileProdLog,
            CompDoOrders,
            CompResearchOrders,
            CompBuildOrders,
            CompBuildDwelling,
            CompMoveOrders,
            CompMoveUnit,
            CompSetupAttacks,
            FinishWhenDone,
            GameOverSoundDraw,
            ResetMainScreen,
            EndGameCheck,
            OrdFin
        }

        /// <summary>
        /// What a selection window returned: nothing (also a cancelled window), a unit, or a
        /// square without a unit.
        /// </summary>
        public enum SelectionType
        {
            None,
            Spy,
            Square
        }

        public static class EnumUtil
        {
            public static IEnumerable<T> GetValues<T>()
            {
                return Enum.GetValues(typeof(T)).Cast<T>();
            }
        }

        public static WorkingValues Work;
        public static AllSettings mAllSettings;
        public static Random rnd = new Random();
        public static ZoomImageComplex ZoomImageCpx;
        public static List<SubTypeDetails> mSubL;
        public static BusyManager Busy = new BusyManager();
        public static WaitState mState;
        public static AStarPathfinding mPathFinding;
        // Fields, not properties: RingList.LoadRingLists fills them by ref.
        public static RingList mEvenRings;
        public static RingList mOddRings;
        public static System.Drawing.Font mArial14Bold;
        public static SoundManager SoundManager;
        public static System.Windows.Media.MediaPlayer SecondSound;

        public static bool InDesignerMode
        {
            get { return System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }

        /// <summary>
        /// Creates the game state and the sound and font objects. Settings are loaded later, by
        /// RestoreSettingsIfNeeded when the main window has loaded.
        /// </summary>
        public static void Init()
        {
            Work = new WorkingValues();
            mAllSettings = new AllSettings();
            SoundManager = new SoundManager();
            SecondSound = new System.Windows.Media.MediaPlayer();
            mArial14Bold = new System.Drawing.Font("Arial", 14f, System.Drawing.FontStyle.Bold);
        }

        /// <summary>
        /// The sound of an infantry battle; SpyItem.GetBattleSound picks it when infantry fights.
        /// </summary>
        public static string GetBattleSound()
        {
            return "swordbat";
        }

        /// <summary>
        /// Plays on the second player, beside whatever the sound manager is playing.
        /// </summary>
        public static void PlaySecondSound(string aName)
        {
            SecondSound.Open(SoundManager.GetSoundUri(aName));
            SecondSound.Play();
        }

        public static double GetDistance(System.Drawing.Point aFrom, System.Drawing.Point aTo)
        {
            double dx = aTo.X - aFrom.X;
            double dy = aTo.Y - aFrom.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double GetDistance(System.Windows.Point aFrom, System.Windows.Point aTo)
        {
            double dx = aTo.X - aFrom.X;
            double dy = aTo.Y - aFrom.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // The six neighbours of a hex, as AStarPathfinding has them (DirsE*/DirsO*, odd columns
        // shifted down), in the order of the arrows of OrcanomicUnitItem: 0 NW, 1 NE, 2 E, 3 SE,
        // 4 SW, 5 W, as the board draws them.
        static readonly int[] DirsEvenRow = { -1, -1, 0, 1, 0, -1 };
        static readonly int[] DirsOddRow = { -1, 0, 1, 1, 1, 0 };
        static readonly int[] DirsCol = { 0, 1, 1, 0, -1, -1 };

        /// <summary>
        /// The square next to [aRow, aCol] in direction aDir (0 to 5), or null off the board or
        /// for any other direction.
        /// </summary>
        public static Square GetHexInDirection(int aRow, int aCol, int aDir)
        {
            if (aDir < 0 || aDir >= DirsCol.Length)
            {
                return null;
            }
            int[] dirsRow = aCol % 2 == 0 ? DirsEvenRow : DirsOddRow;
            return Work.Board.GetSquare(aRow + dirsRow[aDir], aCol + DirsCol[aDir]);
        }

        /// <summary>
        /// The direction (0 to 5) from [aRow, aCol] to the adjacent hex [aRow2, aCol2], or -1 when
        /// the two are not adjacent.
        /// </summary>
        public static int GetDirectionOfHex(int aRow, int aCol, int aRow2, int aCol2)
        {
            int[] dirsRow = aCol % 2 == 0 ? DirsEvenRow : DirsOddRow;
            for (int dir = 0; dir < DirsCol.Length; dir++)
            {
                if (aRow + dirsRow[dir] == aRow2 && aCol + DirsCol[dir] == aCol2)
                {
                    return dir;
                }
            }
            return -1;
        }

        /// <summary>
        /// The neighbours of [aRow, aCol] that are on the board, in direction order.
        /// </summary>
        public static List<Square> GetAdjacentHexes(int aRow, int aCol)
        {
            List<Square> sqL = new List<Square>();
            for (int dir = 0; dir < DirsCol.Length; dir++)
            {
                Square sq = GetHexInDirection(aRow, aCol, dir);
                if (sq != null)
                {
                    sqL.Add(sq);
                }
            }
            return sqL;
        }

        /// <summary>
        /// Ring offsets depend on the column's parity, the same test as in AStarPathfinding.
        /// </summary>
        public static RingList GetRingListByColumn(int aCol)
        {
            return aCol % 2 == 0 ? mEvenRings : mOddRings;
        }

        public static RING GetRingByColumn(int aCol, int aRing)
        {
            return GetRingListByColumn(aCol).GetItem(aRing);
        }

        /// <summary>
        /// The squares on the board exactly aRing steps from [aRow, aCol]; ring 0 is the square
        /// itself.
        /// </summary>
        public static List<Square> GetValidInRing(int aRow, int aCol, int aRing)
        {
            return GetValidInRingItems(aRow, aCol, GetRingByColumn(aCol, aRing).items);
        }

        /// <summary>
        /// The squares at the ring offsets from [aRow, aCol] that are on the board.
        /// </summary>
        public static List<Square> GetValidInRingItems(int aRow, int aCol, List<RingItem> aItems)
        {
            List<Square> sqL = new List<Square>();
            foreach (RingItem ri in aItems)
            {
                Square sq = Work.Board.GetSquare(aRow + ri.row, aCol + ri.col);
                if (sq != null)
                {
                    sqL.Add(sq);
                }
            }
            return sqL;
        }

        public static int ZoomLevelToPixSize(int aZoomLevel)
        {
            switch (aZoomLevel)
            {
                case 1: return RectCanvas.PixSize25;
                case 2: return RectCanvas.PixSize50;
                case 3: return RectCanvas.PixSize100;
                default: return RectCanvas.PixSize200;
            }
        }

        /// <summary>
        /// Below zoom level 4 units are drawn with the small "ready" icons.
        /// </summary>
        public static bool UseSmallUnitIcons(int aZoomLevel)
        {
            return aZoomLevel < 4;
        }

        public static string SpaceToUnderscore(string aText)
        {
            return aText.Replace(' ', '_');
        }

        /// <summary>
        /// The name of the player of aSide, or "Unknown" when no player has that side.
        /// </summary>
        public static string GetOwningSideString(Side aSide)
        {
            return Work.mAlliances.GetPlayerFromSide(aSide)?.NameValue ?? "Unknown";
        }

        public static void RemoveChildren(System.Windows.Controls.Panel aPanel, IEnumerable<UIElement> aChildren)
        {
            foreach (UIElement child in aChildren)
            {
                aPanel.Children.Remove(child);
            }
        }

        public static T Clamp<T>(T aValue, T aMin, T aMax) where T : IComparable<T>
        {
            if (aValue.CompareTo(aMin) < 0)
            {
                return aMin;
            }
            if (aValue.CompareTo(aMax) > 0)
            {
                return aMax;
            }
            return aValue;
        }
    }
}
