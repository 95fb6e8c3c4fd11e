/*
 * Shows a list of units for one hex in one of three modes set by UseType. SELECT lists the units
 * and town already in the hex, UNITS lists troop types the human player can build there, and any
 * other value lists facility types. The constructor stores the hex and mode and sets the title,
 * and Window_Loaded builds UnitInfoData rows for TvBox in the matching mode. The first selection
 * change writes Unit and SelType and closes the dialog with DialogResult true. Build rows carry
 * demo units made on a local GameBoard.
 */
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static OrcConquestLib.Utility;
using static OrcConquestLib.OrcanomicUnitItem;

namespace OrcConquest
{
    public partial class SelectUnitWindow : Window
    {
        /// <summary>
        /// Traces the timing of the selection and mouse handlers.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private global::OrcConquestLib.Square mSq;
        /// <summary>
        /// Results read after the dialog closes: Spy with Unit set when the chosen row carries a
        /// unit, or Square with Unit null otherwise. Both keep None and null if nothing was
        /// selected.
        /// </summary>
        public SelectionType SelType;
        public SpyItem Unit;
        private UseType mUseType; //0=select, 1=troops, 2=facility

        public SelectUnitWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mSq = null;
            SelType = SelectionType.None;
            Unit = null;
            mUseType = UseType.UNITS;
        }

        public SelectUnitWindow(global::OrcConquestLib.Square aSq, UseType aUseType)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            mSq = aSq;
            SelType = SelectionType.None;
            Unit = null;
            mUseType = aUseType;
            // Same three-way split as Window_Loaded, so any value other than SELECT or UNITS gets
            // the facility title.
            switch (mUseType)
            {
                case UseType.SELECT:
                    titleTb.Text = "Items in Hex:";
                    break;
                case UseType.UNITS:
                    titleTb.Text = "Choose a Unit to Build:";
                    break;
                default:
                    titleTb.Text = "Choose a Facility to Build: (Or X out to move)";
                    break;
            } //switch case mUseType
        }

        /// <summary>
        /// Every row is built before ItemsSource is assigned, since UnitInfoData raises no change
        /// notifications for later edits.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            List<UnitInfoData> items = new List<UnitInfoData>();
            switch (mUseType)
            {
                case UseType.SELECT:
                    BuildExistingList(items);
                    break;
                case UseType.UNITS:
                    BuildTroopList(items);
                    break;
                default:
                    BuildFacilityList(items);
                    break;
            } //switch mUseType

            TvBox.ItemsSource = items;
        } //Window_Loaded

        private void BuildFacilityList(List<UnitInfoData> items)
        {
            int myImageSize = 5;

            // Each type for which IsFacility holds gets one demo unit on a one-square desert
            // board, owned by the human side or by Side.OTHER when GetHumanSide has none.
            List<OrcanomicUnitItem.UnitSubType> facilityTypes = OrcanomicUnitItem.GetAllFacilityTypes();
            Side human = Work.mAlliances.GetHumanSide().GetValueOrDefault(Side.OTHER);
            GameBoard gb = new GameBoard();
            Square demoSq = new Square(0, 0, Terrain.TerrainType.DESERT, 0, 0, new SpyList(), human);
            gb.Squares.Add(new List<Square>() { demoSq });
            foreach (UnitSubType oftype in facilityTypes)
            {
                if (IsFacility(oftype))
                {
                    // Each demo takes a fresh id from Work.GetNextId, used for both name
                    // arguments. The unit is then read back as the last entry of the square's
                    // list, and all demos pile up on that one square.
                    int demoId = Work.GetNextId();
                    string demoName = "ounit_" + demoId.ToString();
                    gb.AddOrcanomicToLocation(0, 0, demoName, demoName, human, oftype);
                    List<SpyItem> spies = gb.GetSquare(0, 0).Spies.TheListValue;
                    OrcanomicUnitItem demoOUnit = spies[spies.Count - 1] as OrcanomicUnitItem;

                    // Facility rows show their cost and hide the build fields; this cost comes
                    // from OrcanomicUnitItem.GetUnitCost, whereas troop rows use
                    // TownItem.GetUnitCost.
                    string mytitle = demoOUnit.GetBuildSummary(false);
                    UnitInfoData newdata = new UnitInfoData
                    {
                        Title = mytitle
                        ,
                        ShowUnitCosts = "Visible"
                        ,
                        ShowBuilds = "Collapsed"
                        ,
                        ItemCost = "Cost " + OrcanomicUnitItem.GetUnitCost(demoOUnit.SubTypeValue).ToString()
                        ,
                        ImageData = demoOUnit.GetSpyImage(myImageSize)
                        ,
                        SpyUnit = demoOUnit
                    };
                    items.Add(newdata);
                } //if IsFacility
            } //foreach oftype
        } //void BuildFacilityList()

        private void BuildTroopList(List<UnitInfoData> items)
        {
            int myImageSize = 5;

            List<SpyItem.UnitType> troopTypes = SpyItem.GetAllTroopTypes();
            GameBoard gb = new GameBoard();
            Side human = Work.mAlliances.GetHumanSide().GetValueOrDefault(Side.OTHER);
            // The demo square copies the hex's population and, when that is above zero, its
            // government building level, so TownTypeBelow below judges each troop type against the
            // hex's own town.
            Square demoSq = new Square(0, 0, Terrain.TerrainType.DESERT, mSq.GetPopulation(), 0, new SpyList(), human);
            if (demoSq.GetPopulation() > 0)
            {
                demoSq.Town.GovernmentBuilding.Level = mSq.Town.GovernmentBuilding.Level;
            }
            gb.Squares.Add(new List<Square>() { demoSq });
            bool bIsOrcanomics = Work.IsOrcanomics;
            foreach (SpyItem.UnitType uType in troopTypes)
            {
                // A type is listed only if it is not economic, is not WORKER unless
                // Work.IsOrcanomics is set, has its tech completed by the human player, and needs
                // no higher town type than the demo square has.
                if (!SpyItem.IsEconomicUnit(uType))
                {
                    if (uType != SpyItem.UnitType.WORKER || bIsOrcanomics)
                    {
                        if (Work.mAlliances.GetHumanPlayer().IsTechComplete(SpyItem.UnitTypeToTechType(uType), Work.TechDefs))
                        {
                            //need to check unit level requirement against tile population
                            TownItem.TownType minTownType = SpyItem.UnitTypeToMinTownType(uType);
                            if (!demoSq.TownTypeBelow(minTownType))
                            {
                                // Demo troops start at LEVEL1_ORDINARY with no mission and full
                                // identification, so the summary and image show the unit fully
                                // known.
                                int startingLevel = SpyItem.LEVEL1_ORDINARY;
                                int demoId = Work.GetNextId();
                                string demoName = "unit_" + demoId.ToString();
                                gb.AddSpyToLocation(0, 0, demoName, demoName, human, SpyItem.MissionType.NONE, startingLevel, uType,
                                    SpyItem.IdentificationLevel.FULLY, new Point(0, 0), 0);
                                List<SpyItem> spies = gb.GetSquare(0, 0).Spies.TheListValue;
                                SpyItem demoSpy = spies[spies.Count - 1];

                                string mytitle = demoSpy.GetBuildSummary(true);
                                string mycost = TownItem.GetUnitCost(demoSpy.UnType).ToString();
                                UnitInfoData newdata = new UnitInfoData
                                {
                                    Title = mytitle
                                    ,
                                    ShowUnitCosts = "Visible"
                                    ,
                                    ShowBuilds = "Collapsed"
                                    ,
                                    ItemCost = "Cost " + mycost
                                    ,
                                    ImageData = demoSpy.GetSpyImage(myImageSize)
                                    ,
                                    SpyUnit = demoSpy
                                };
                                items.Add(newdata);
                            } //if demoSq.TownTypeBelow(minTownType)
                        } //if IsTechComplete
                    } //if uType != Engineer
                } //if !IsEconomicUnit
            } //foreach uType
        } //void BuildTroopList()

        private void BuildExistingList(List<UnitInfoData> items)
        {
            string mylabel = "";
            int myImageSize = 5;
            // One row per unit in the hex, in list order; with no units, only the town row, if
            // any, is added.
            if (mSq.Spies.GetCount() > 0)
            {
                for (int i = 0; i < mSq.Spies.GetCount(); i++)
                {
                    SpyItem spy = mSq.Spies[i];
                    mylabel = spy.GetShortSummary();

                    string demoAtk = "-";
                    // Atk shows "-" unless an attack this turn is registered for the unit's id, in
                    // which case it shows the letter the board returns for that id.
                    if (Work.Board.AttacksThisTurnL.GetByUnitId(spy.IdValue) != null)
                    {
                        demoAtk = Work.Board.GetAttackLetterByAtkId(spy.IdValue).ToString();
                    }
                    // BuildExistingList is called only in SELECT mode, so this yields Collapsed
                    // there.
                    string showBuilds = mUseType == UseType.SELECT ? "Collapsed" : "Visible";

                    UnitInfoData newdata = new UnitInfoData
                    {
                        Title = mylabel,
                        Atk = demoAtk,
                        ImageData = spy.GetSpyImage(myImageSize),
                        SpyUnit = spy,
                        ShowBuilds = showBuilds,
                        ShowUnitCosts = "Collapsed"
                    };
                    items.Add(newdata);
                } //for i
            } //if mSq.Spies.GetCount()
            //add Dwelling if any
            if (mSq.IsDwelling())
            {
                // A dwelling adds a last row with SpyUnit null, so selecting it reports a Square;
                // its title reads owner, population and town type.
                TownItem.TownType townType = mSq.GetTownType();
                string owner = Utility.GetOwningSideString(mSq.Owner);
                string myBuild = mSq.Town.GetCurrentBuild(false);
                // A current build of "None" gets the trade note appended, and a queue longer than
                // one adds a count of the rest; e.g. 3 queued gives "  + 2 others".
                if (myBuild == "None")
                {
                    myBuild += "    (converted to trade)";
                }
                string myBuilds = myBuild;
                int quebuildcount = mSq.Town.BuildQueue.Count;
                if (quebuildcount > 1)
                {
                    string morebuilds = "  + " + (quebuildcount - 1).ToString() + " others";
                    myBuilds += morebuilds;
                }
                // Turns-left estimate for the first queued build, computed from the queue, the
                // saved industry and the current industry production.
                string myBuildsEst = BuildQueueCommand.CalculateFirstTurnsLeft(mSq.Town.BuildQueue, mSq.Town.IndSaved, mSq.Town.GetIndProduction());
                UnitInfoData newdata = new UnitInfoData
                {
                    Title = owner + " Pop " + mSq.GetPopulation() + " " + townType.ToString(),
                    ImageData = mSq.Town.GetTownImage(myImageSize),
                    SpyUnit=null,
                    ShowBuilds="Visible",
                    Buildf=myBuilds,
                    UpgradeEstf=myBuildsEst,
                    ShowUnitCosts="Collapsed"
                };
                items.Add(newdata);
            } //mSq.IsDwelling()
        }

        private BitmapImage LoadImage(string filename)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + filename));
        }

        /// <summary>
        /// Any selection change closes the dialog. A row with a unit gives Spy, while the town row
        /// or a cleared selection gives Square with Unit null. Marking the event handled stops its
        /// routing here.
        /// </summary>
        private void TvBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SpyItem demoUnit = (TvBox.SelectedItem as UnitInfoData)?.SpyUnit;
            logger.Info("TvBox_SelectionChanged: Now=" + DateTime.Now.ToString() + ", Handled=" + e.Handled.ToString());
            e.Handled = true;
            if (demoUnit != null)
            {
                Unit = demoUnit;
                SelType = SelectionType.Spy;
            }
            else
            {
                Unit = null;
                SelType = SelectionType.Square;
            } //if demoUnit missing
            // When the window was shown with ShowDialog, setting DialogResult closes it and
            // ShowDialog returns true.
            DialogResult = true;
        } //TvBox.SelectionChanged

        /// <summary>
        /// Logs the time, the event timestamp and the point relative to this window, then marks the
        /// event handled so parent elements' ordinary handlers do not get it.
        /// </summary>
        private void TvBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Point? winPoint = e?.GetPosition(this);
            logger.Info("TvBox_MouseUp: Now=" + DateTime.Now.ToString() + ", Timestamp=" + e.Timestamp.ToString() +
                ", winPoint=" + ((winPoint.HasValue) ? winPoint.GetValueOrDefault().ToString() : "null"));
            e.Handled = true;
        } //TvBox_MouseUp

        /// <summary>
        /// Same logging and handling as TvBox_MouseUp, for the left-button-up event.
        /// </summary>
        private void TvBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point? winPoint = e?.GetPosition(this);
            logger.Info("TvBox_MouseLeftButtonUp: Now=" + DateTime.Now.ToString() + ", Timestamp=" + e.Timestamp.ToString() +
                ", winPoint=" + ((winPoint.HasValue) ? winPoint.GetValueOrDefault().ToString() : "null"));
            e.Handled = true;
        } //TvBox_MouseLeftButtonUp

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point? winPoint = e?.GetPosition(this);
            logger.Info("Window_MouseLeftButtonUp: Now=" + DateTime.Now.ToString() + ", Timestamp=" + e.Timestamp.ToString() +
                ", winPoint=" + ((winPoint.HasValue) ? winPoint.GetValueOrDefault().ToString() : "null"));
            e.Handled = true;
        }

        /// <summary>
        /// The order matters, because mUseType's comment numbers these values 0, 1, 2.
        /// </summary>
        public enum UseType { SELECT, UNITS, BUILDINGS }
    } //public partial class SelectUnitWindow : Window

    /// <summary>
    /// One TvBox row. ShowBuilds and ShowUnitCosts hold the Visibility names "Visible" or
    /// "Collapsed" as text, and the town row is the one built with SpyUnit null.
    /// </summary>
    public class UnitInfoData
    {
        private string _Title;
        private string _ItemCost;
        private string _Atk;
        private BitmapImage _ImageData;
        private SpyItem _spyunit;
        private string _ShowBuilds;
        private string _ShowUnitCosts;
        private string _Buildf;
        private string _UpgradeEstf;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        /// <summary>
        /// "Cost N" text, set only on build rows.
        /// </summary>
        public string ItemCost
        {
            get { return _ItemCost; }
            set { _ItemCost = value; }
        }

        /// <summary>
        /// Attack letter or "-", set only on rows for units already in the hex.
        /// </summary>
        public string Atk
        {
            get { return _Atk; }
            set { _Atk = value; }
        }

        public BitmapImage ImageData
        {
            get { return _ImageData; }
            set { _ImageData = value; }
        }

        /// <summary>
        /// TvBox_SelectionChanged uses this to choose between a Spy and a Square result.
        /// </summary>
        public SpyItem SpyUnit
        {
            get { return _spyunit; }
            set { _spyunit = value; }
        }

        public string ShowBuilds
        {
            get { return _ShowBuilds; }
            set { _ShowBuilds = value; }
        }

        public string ShowUnitCosts
        {
            get { return _ShowUnitCosts; }
            set { _ShowUnitCosts = value; }
        }

        /// <summary>
        /// Build text and the turns-left estimate, both set only on the town row.
        /// </summary>
        public string Buildf
        {
            get { return _Buildf; }
            set { _Buildf = value; }
        }

        public string UpgradeEstf
        {
            get { return _UpgradeEstf; }
            set { _UpgradeEstf = value; }
        }

    }
} //namespace
