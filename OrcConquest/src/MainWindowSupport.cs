/*
 * Builds new or loaded games and runs the turn engine for the main window. A menu scenario key
 * reaches NewGame, which starts a generated, Orcanomics or settings-based game. Tech definitions
 * come first, then players and alliances, then the board, scenario flags and influence, and
 * finally StartGameCommon resets the turn, zoom and view. Turns run as a WaitStateQueue of
 * WaitStateWithArg items: HandleWaitState takes the next item, records it in Utility.mState and
 * dispatches it through WaitPopper. WaitPopper pops the item and continues at once when the
 * handler returns false, while true leaves the next HandleWaitState call to whatever the handler
 * started. Game data is shared through the static Utility.Work.
 */
using CommonLib;
using HexLib;
using HexPathLib;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WpfGameLib;
using MyTupleIntInt = OrcConquestLib.MyTupleIntInt;
using Utility = OrcConquestLib.Utility;

namespace OrcConquest
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Class-wide NLog logger used for start and error traces in both halves of the partial
        /// class.
        /// </summary>
        readonly static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Relative path shared by save and load, so there is a single save slot.
        /// </summary>
        private const string SaveFileName = @"Scenarios\save.xml";

        #region private fields
        /// <summary>
        /// Human player of the current game, set after players are created or a save is loaded.
        /// </summary>
        private PlayerItem mHumanPlayer;

        /// <summary>
        /// Text meant for the two help labels. UpdateHelpLines copies it across only when it
        /// differs from what the labels show.
        /// </summary>
        private string mHelpLine1;
        private string mHelpLine2;
        /// <summary>
        /// Set while redraws, scrolls and mouse-move handling run. Mouse-leave, repair and the
        /// command menu check it before acting.
        /// </summary>
        private bool mIgnoreEvents;
        private SquareDisplayBoardUc mMap1;
        private MasterController mMasterController;
        private BrushHolder mBrushHolder;
        private MapLegend mMapLegend;
        private DateTime LastButtonUp;
        #endregion private fields

        #region public fields
        /// <summary>
        /// Created in the constructor and shared with the map and the controller; many wait-state
        /// handlers below delegate to it.
        /// </summary>
        public AirBurstSupport mAirBurstSupport;
        #endregion public fields

        #region private methods
        /// <summary>
        /// Builds the zoom image tables. Complex hex images get twelve levels, whose widths come
        /// from the list and whose heights come from hex geometry. Generic square images get
        /// fifteen fixed levels. The Utility.mSubL registry lists every image tag with its
        /// resource. Its bitmaps are loaded into a new ZoomImageComplex, and then half, double and
        /// quadruple versions are added for a few tags.
        /// </summary>
        public void LoadZoomImages()
        {
            List<int> zoomPixSizes = new List<int>()
            {
                10, //1
                20, //2
                40, //3
                100, //4
                160, //5
                220, //6
                260, //7
                300, //8
                330, //9
                360, //10
                400, //11
                440, //12
            };

            List<ZoomLevelImageSize> complexZiSize = new List<ZoomLevelImageSize>();
            foreach (int sz in zoomPixSizes)
            {
                int width = sz;
                double height = DrawHex.GetHexHeightFromWidth(width);
                // The level number is the list position plus one, so width 100 becomes level 4.
                // Inserting a width renumbers every level after it.
                ZoomLevelImageSize x = new ZoomLevelImageSize(complexZiSize.Count + 1, width, height);
                complexZiSize.Add(x);
            }

            List<ZoomLevelImageSize> genericZiSize = new List<ZoomLevelImageSize>()
            {
                new ZoomLevelImageSize(1, 20, 20),
                new ZoomLevelImageSize(2, 22, 22),
                new ZoomLevelImageSize(3, 24, 24),
                new ZoomLevelImageSize(4, 30, 30),
                new ZoomLevelImageSize(5, 50, 50),
                new ZoomLevelImageSize(6, 60, 60),
                new ZoomLevelImageSize(7, 70, 70),
                new ZoomLevelImageSize(8, 80, 80),
                new ZoomLevelImageSize(9, 90, 90),
                new ZoomLevelImageSize(10, 100, 100),
                new ZoomLevelImageSize(11, 120, 120),
                new ZoomLevelImageSize(12, 140, 140),
                new ZoomLevelImageSize(13, 160, 160),
                new ZoomLevelImageSize(14, 180, 180),
                new ZoomLevelImageSize(15, 200, 200),

            };

            // A new ZoomImageComplex replaces any earlier one.
            Utility.ZoomImageCpx = new ZoomImageComplex();

            // Image registry. Most entries hold only a tag and a pack URI. The Orcanomics entries
            // also carry a unit subtype and a display name, and the facilities add a description
            // and a storage subtype.
            Utility.mSubL = new List<SubTypeDetails>()
        {
            new SubTypeDetails(new TagBmp("ltbow01nato", "pack://application:,,,/Images/Figures/ltbow01nato_100.png")),
            new SubTypeDetails(new TagBmp("spbow01nato", "pack://application:,,,/Images/Figures/spbow01nato_100.png")),
            new SubTypeDetails(new TagBmp("hvbow01nato", "pack://application:,,,/Images/Figures/hvbow01nato_100.png")),

            new SubTypeDetails(new TagBmp("ltcav01nato", "pack://application:,,,/Images/Figures/ltcav01nato_100.png")),
            new SubTypeDetails(new TagBmp("spcav01nato", "pack://application:,,,/Images/Figures/spcav01nato_100.png")),
            new SubTypeDetails(new TagBmp("hvcav01nato", "pack://application:,,,/Images/Figures/hvcav01nato_100.png")),

            new SubTypeDetails(new TagBmp("ltinf01nato", "pack://application:,,,/Images/Figures/ltinf01nato_100.png")),
            new SubTypeDetails(new TagBmp("spinf01nato", "pack://application:,,,/Images/Figures/spinf01nato_100.png")),
            new SubTypeDetails(new TagBmp("hvinf01nato", "pack://application:,,,/Images/Figures/hvinf01nato_100.png")),
            new SubTypeDetails(new TagBmp("gdinf01nato", "pack://application:,,,/Images/Figures/gdinf01nato_100.png")),

            new SubTypeDetails(new TagBmp("spwork01", "pack://application:,,,/Images/Figures/spwork01.png")),

            new SubTypeDetails(new TagBmp("ltbow01neu", "pack://application:,,,/Images/Figures/ltbow01neu_100.png")),
            new SubTypeDetails(new TagBmp("spbow01neu", "pack://application:,,,/Images/Figures/spbow01neu_100.png")),
            new SubTypeDetails(new TagBmp("hvbow01neu", "pack://application:,,,/Images/Figures/hvbow01neu_100.png")),

            new SubTypeDetails(new TagBmp("ltcav01neu", "pack://application:,,,/Images/Figures/ltcav01neu_100.png")),
            new SubTypeDetails(new TagBmp("spcav01neu", "pack://application:,,,/Images/Figures/spcav01neu_100.png")),
            new SubTypeDetails(new TagBmp("hvcav01neu", "pack://application:,,,/Images/Figures/hvcav01neu_100.png")),

            new SubTypeDetails(new TagBmp("ltinf01neu", "pack://application:,,,/Images/Figures/ltinf01neu_100.png")),
            new SubTypeDetails(new TagBmp("spinf01neu", "pack://application:,,,/Images/Figures/spinf01neu_100.png")),
            new SubTypeDetails(new TagBmp("hvinf01neu", "pack://application:,,,/Images/Figures/hvinf01neu_100.png")),
            new SubTypeDetails(new TagBmp("gdinf01neu", "pack://application:,,,/Images/Figures/gdinf01neu_100.png")),

            new SubTypeDetails(new TagBmp("ltbow01sov", "pack://application:,,,/Images/Figures/ltbow01sov_100.png")),
            new SubTypeDetails(new TagBmp("spbow01sov", "pack://application:,,,/Images/Figures/spbow01sov_100.png")),
            new SubTypeDetails(new TagBmp("hvbow01sov", "pack://application:,,,/Images/Figures/hvbow01sov_100.png")),

            new SubTypeDetails(new TagBmp("ltcav01sov", "pack://application:,,,/Images/Figures/ltcav01sov_100.png")),
            new SubTypeDetails(new TagBmp("spcav01sov", "pack://application:,,,/Images/Figures/spcav01sov_100.png")),
            new SubTypeDetails(new TagBmp("hvcav01sov", "pack://application:,,,/Images/Figures/hvcav01sov_100.png")),

            new SubTypeDetails(new TagBmp("ltinf01sov", "pack://application:,,,/Images/Figures/ltinf01sov_100.png")),
            new SubTypeDetails(new TagBmp("spinf01sov", "pack://application:,,,/Images/Figures/spinf01sov_100.png")),
            new SubTypeDetails(new TagBmp("hvinf01sov", "pack://application:,,,/Images/Figures/hvinf01sov_100.png")),
            new SubTypeDetails(new TagBmp("gdinf01sov", "pack://application:,,,/Images/Figures/gdinf01sov_100.png")),

            new SubTypeDetails(new TagBmp("ltbow01us", "pack://application:,,,/Images/Figures/ltbow01us_100.png")),
            new SubTypeDetails(new TagBmp("spbow01us", "pack://application:,,,/Images/Figures/spbow01us_100.png")),
            new SubTypeDetails(new TagBmp("hvbow01us", "pack://application:,,,/Images/Figures/hvbow01us_100.png")),

            new SubTypeDetails(new TagBmp("ltcav01us", "pack://application:,,,/Images/Figures/ltcav01us_100.png")),
            new SubTypeDetails(new TagBmp("spcav01us", "pack://application:,,,/Images/Figures/spcav01us_100.png")),
            new SubTypeDetails(new TagBmp("hvcav01us", "pack://application:,,,/Images/Figures/hvcav01us_100.png")),

            new SubTypeDetails(new TagBmp("ltinf01us", "pack://application:,,,/Images/Figures/ltinf01us_100.png")),
            new SubTypeDetails(new TagBmp("spinf01us", "pack://application:,,,/Images/Figures/spinf01us_100.png")),
            new SubTypeDetails(new TagBmp("hvinf01us", "pack://application:,,,/Images/Figures/hvinf01us_100.png")),
            new SubTypeDetails(new TagBmp("gdinf01us", "pack://application:,,,/Images/Figures/gdinf01us_100.png")),

            new SubTypeDetails(new TagBmp("ltbow01wp", "pack://application:,,,/Images/Figures/ltbow01wp_100.png")),
            new SubTypeDetails(new TagBmp("spbow01wp", "pack://application:,,,/Images/Figures/spbow01wp_100.png")),
            new SubTypeDetails(new TagBmp("hvbow01wp", "pack://application:,,,/Images/Figures/hvbow01wp_100.png")),

            new SubTypeDetails(new TagBmp("ltcav01wp", "pack://application:,,,/Images/Figures/ltcav01wp_100.png")),
            new SubTypeDetails(new TagBmp("spcav01wp", "pack://application:,,,/Images/Figures/spcav01wp_100.png")),
            new SubTypeDetails(new TagBmp("hvcav01wp", "pack://application:,,,/Images/Figures/hvcav01wp_100.png")),

            new SubTypeDetails(new TagBmp("ltinf01wp", "pack://application:,,,/Images/Figures/ltinf01wp_100.png")),
            new SubTypeDetails(new TagBmp("spinf01wp", "pack://application:,,,/Images/Figures/spinf01wp_100.png")),
            new SubTypeDetails(new TagBmp("hvinf01wp", "pack://application:,,,/Images/Figures/hvinf01wp_100.png")),
            new SubTypeDetails(new TagBmp("gdinf01wp", "pack://application:,,,/Images/Figures/gdinf01wp_100.png")),

            new SubTypeDetails(new TagBmp("vill0", "pack://application:,,,/Images/vill0_100.png")),
            new SubTypeDetails(new TagBmp("town0", "pack://application:,,,/Images/town0_100.png")),
            new SubTypeDetails(new TagBmp("city0", "pack://application:,,,/Images/city0_100.png")),
            new SubTypeDetails(new TagBmp("metropolis", "pack://application:,,,/Images/metropolis_100.png")),

            new SubTypeDetails(new TagBmp("genericVill0", "pack://application:,,,/Images/genericVill0_100.png")),
            new SubTypeDetails(new TagBmp("genericTown0", "pack://application:,,,/Images/genericTown0_100.png")),
            new SubTypeDetails(new TagBmp("genericCity0", "pack://application:,,,/Images/genericCity0_100.png")),
            new SubTypeDetails(new TagBmp("genericMetropolis", "pack://application:,,,/Images/genericMetropolis_100.png")),

            new SubTypeDetails(new TagBmp("ruins", "pack://application:,,,/Images/ruins_100.png")),
            new SubTypeDetails(new TagBmp("genericRuins", "pack://application:,,,/Images/genericRuins_100.png")),

            new SubTypeDetails(new TagBmp("objective", "pack://application:,,,/Images/objective.png")),
            new SubTypeDetails(new TagBmp("genericObjective", "pack://application:,,,/Images/genericObjective.png")),

            new SubTypeDetails(new TagBmp("for0", "pack://application:,,,/Images/for0_100.png")),
            new SubTypeDetails(new TagBmp("hl0", "pack://application:,,,/Images/hl0_100.png")),
            new SubTypeDetails(new TagBmp("mtn0", "pack://application:,,,/Images/mtn0_100.png")),

            new SubTypeDetails(new TagBmp("puronly", "pack://application:,,,/Images/puronly_100.png")),
            new SubTypeDetails(new TagBmp("blkonly", "pack://application:,,,/Images/blkonly_100.png")),

            new SubTypeDetails(new TagBmp("clearl", "pack://application:,,,/Images/FullHex/clearl.png")),
            new SubTypeDetails(new TagBmp("deepl", "pack://application:,,,/Images/FullHex/deepl.png")),
            new SubTypeDetails(new TagBmp("desertl", "pack://application:,,,/Images/FullHex/desertl.png")),
            new SubTypeDetails(new TagBmp("forestl", "pack://application:,,,/Images/FullHex/forestl.png")),
            new SubTypeDetails(new TagBmp("mountainl", "pack://application:,,,/Images/FullHex/mountainl.png")),
            new SubTypeDetails(new TagBmp("roughl", "pack://application:,,,/Images/FullHex/roughl.png")),
            new SubTypeDetails(new TagBmp("shallowl", "pack://application:,,,/Images/FullHex/shallowl.png")),

            new SubTypeDetails(new TagBmp("lvl0star", "pack://application:,,,/Images/lvl0Star.png")),
            new SubTypeDetails(new TagBmp("lvl2star", "pack://application:,,,/Images/lvl2Star.png")),
            new SubTypeDetails(new TagBmp("lvl3star", "pack://application:,,,/Images/lvl3Star.png")),
            new SubTypeDetails(new TagBmp("lvl4star", "pack://application:,,,/Images/lvl4Star.png")),
            new SubTypeDetails(new TagBmp("selectbox", "pack://application:,,,/Images/selectbox.png")),

            new SubTypeDetails(new TagBmp("grnready", "pack://application:,,,/Images/grnReady_50.png")),
            new SubTypeDetails(new TagBmp("grngearready", "pack://application:,,,/Images/grnGearReady_50.png")),
            new SubTypeDetails(new TagBmp("gryready", "pack://application:,,,/Images/gryReady_50.png")),
            new SubTypeDetails(new TagBmp("purready", "pack://application:,,,/Images/purReady_50.png")),
            new SubTypeDetails(new TagBmp("whtready", "pack://application:,,,/Images/whtReady_50.png")),
            new SubTypeDetails(new TagBmp("blkready", "pack://application:,,,/Images/blkReady_50.png")),

            new SubTypeDetails(new TagBmp("grnFlag", "pack://application:,,,/Images/grnFlag_100.png")),
            new SubTypeDetails(new TagBmp("purFlag", "pack://application:,,,/Images/purFlag_100.png")),
            new SubTypeDetails(new TagBmp("whtFlag", "pack://application:,,,/Images/whtFlag_100.png")),
            new SubTypeDetails(new TagBmp("blkFlag", "pack://application:,,,/Images/blkFlag_100.png")),
            new SubTypeDetails(new TagBmp("redready", "pack://application:,,,/Images/redReady_50.png")),
            new SubTypeDetails(new TagBmp("yelready", "pack://application:,,,/Images/yelReady_50.png")),

            new SubTypeDetails(new TagBmp("noMove", "pack://application:,,,/Images/noMove_100.png")),
            new SubTypeDetails(new TagBmp("lowMove", "pack://application:,,,/Images/lowMove_100.png")),
            new SubTypeDetails(new TagBmp("noAttack", "pack://application:,,,/Images/noAttack_100.png")),

            new SubTypeDetails(new TagBmp("crosshairs", "pack://application:,,,/Images/crosshairs.png")),

            new SubTypeDetails(new TagBmp("spgenFarm01", "pack://application:,,,/Images/Orcanomics/spgenFarm01.png"),
                OrcanomicUnitItem.UnitSubType.GEN_FARM, "Farm",
                "Generator - Creates Food each turn", OrcanomicUnitItem.UnitSubType.STOR_FOOD),

            new SubTypeDetails(new TagBmp("spFacBread01", "pack://application:,,,/Images/Orcanomics/spFacBread01.png"),
                OrcanomicUnitItem.UnitSubType.FAC_BREAD, "Bread Factory",
                "Factory - Converts Food to Bread", OrcanomicUnitItem.UnitSubType.STOR_BREAD),

            new SubTypeDetails(new TagBmp("spgenLog01", "pack://application:,,,/Images/Orcanomics/spgenLog01.png"),
                OrcanomicUnitItem.UnitSubType.GEN_LOG, "Logging Camp",
                "Generator - Generates Logs each turn", OrcanomicUnitItem.UnitSubType.STOR_LOG),

            new SubTypeDetails(new TagBmp("spFacLumber01", "pack://application:,,,/Images/Orcanomics/spFacLumber01.png"),
                OrcanomicUnitItem.UnitSubType.FAC_LUMBER, "Sawmill",
                "Factory - Converts Logs to Lumber", OrcanomicUnitItem.UnitSubType.STOR_LUMBER),

            new SubTypeDetails(new TagBmp("spstorage01", "pack://application:,,,/Images/Orcanomics/spstorage01.png"),
                OrcanomicUnitItem.UnitSubType.STOR_ALL, "Storage",
                "Stores a variety of goods for other facilities to use", OrcanomicUnitItem.UnitSubType.STOR_FOOD),

            new SubTypeDetails(new TagBmp("spstorFood01", "pack://application:,,,/Images/Orcanomics/spstorFood01.png"),
                OrcanomicUnitItem.UnitSubType.STOR_FOOD, "Food"),

            new SubTypeDetails(new TagBmp("spstorBread01", "pack://application:,,,/Images/Orcanomics/spstorBread01.png"),
                OrcanomicUnitItem.UnitSubType.STOR_BREAD, "Bread"),

            new SubTypeDetails(new TagBmp("spstorLumber01", "pack://application:,,,/Images/Orcanomics/spstorLumber01.png"),
                OrcanomicUnitItem.UnitSubType.STOR_LUMBER, "Lumber"),

            new SubTypeDetails(new TagBmp("spstorWood01", "pack://application:,,,/Images/Orcanomics/spstorWood01.png"),
                OrcanomicUnitItem.UnitSubType.STOR_LOG, "Log"),


            new SubTypeDetails(new TagBmp("spiarrownw", "pack://application:,,,/Images/Orcanomics/spiarrownw.png")),
            new SubTypeDetails(new TagBmp("spoarrownw", "pack://application:,,,/Images/Orcanomics/spoarrownw.png")),
            new SubTypeDetails(new TagBmp("spqarrownw", "pack://application:,,,/Images/Orcanomics/spqarrownw.png")),

            new SubTypeDetails(new TagBmp("spiarrowne", "pack://application:,,,/Images/Orcanomics/spiarrowne.png")),
            new SubTypeDetails(new TagBmp("spoarrowne", "pack://application:,,,/Images/Orcanomics/spoarrowne.png")),

            new SubTypeDetails(new TagBmp("spiarrowse", "pack://application:,,,/Images/Orcanomics/spiarrowse.png")),
            new SubTypeDetails(new TagBmp("spoarrowse", "pack://application:,,,/Images/Orcanomics/spoarrowse.png")),

            new SubTypeDetails(new TagBmp("spiarrowe", "pack://application:,,,/Images/Orcanomics/spiarrowe.png")),
            new SubTypeDetails(new TagBmp("spoarrowe", "pack://application:,,,/Images/Orcanomics/spoarrowe.png")),

            new SubTypeDetails(new TagBmp("spiarroww", "pack://application:,,,/Images/Orcanomics/spiarroww.png")),
            new SubTypeDetails(new TagBmp("spoarroww", "pack://application:,,,/Images/Orcanomics/spoarroww.png")),

            new SubTypeDetails(new TagBmp("spiarrowsw", "pack://application:,,,/Images/Orcanomics/spiarrowsw.png")),
            new SubTypeDetails(new TagBmp("spoarrowsw", "pack://application:,,,/Images/Orcanomics/spoarrowsw.png")),

            new SubTypeDetails(new TagBmp("warn", "pack://application:,,,/Images/Orcanomics/warn.png")),
            new SubTypeDetails(new TagBmp("problem", "pack://application:,,,/Images/Orcanomics/problem.png")),

            };

            // Only the bitmaps go to the loader, in registry order.
            List<TagBmp> complexInnerImageFileL = Utility.mSubL.Select(x => x.Bmp).ToList();

            Utility.ZoomImageCpx.LoadList("Complex", complexZiSize, complexInnerImageFileL, genericZiSize);

            // These names refer to tags registered above.
            Utility.ZoomImageCpx.AddHalfSizeVersion("half", new List<string>() { "whtFlag", "blkFlag" });
            Utility.ZoomImageCpx.AddDoubleSizeVersion("double", new List<string>() { "puronly", "blkonly" });
            Utility.ZoomImageCpx.AddQuadrupleSizeVersion("quad", new List<string>() { "crosshairs" });
        }

        /// <summary>
        /// Starts a new game for a scenario key. Returns false when the player cancels or setup
        /// fails, which stops MenuGameAction before the first turn. The name is stored first
        /// because CreateExplainLines reads it during setup. Every successful branch leaves a board
        /// and players in Utility.Work; only then are the scenario's victory conditions loaded and
        /// the turn, command panel and zoom label shown.
        /// </summary>
        public bool NewGame(string aScenario)
        {
            Utility.Work.mScenarioName = aScenario;

            Utility.SoundManager.StopAllSounds();
            Utility.SecondSound.Close();

            // The cover over the board is hidden and the game-over flag cleared before any setup
            // runs.
            cover.Visibility = Visibility.Hidden;
            Utility.Work.mGameOver = false;

            switch (aScenario)
            {
                // The generator dialog supplies the map data; closing it without OK abandons the
                // new game.
                case "generator":
                    MapGenerator mapGen = new MapGenerator();
                    mapGen.CenterInScreen();
                    if (mapGen.ShowDialog() != true)
                    {
                        return false;
                    }
                    // A desert map gets the MiniStableAllCapitals flag, which CustomizeSetup later
                    // applies like any other scenario flag.
                    if (mapGen.Data.BaseTerrain == "Desert")
                    {
                        //This will be saved and available during game.
                        mapGen.Data.Flags.Add(
                            new ScenarioFlag("MiniStableAllCapitals", 0, 0, "", ""));
                    }

                    //Everytime we create a generator game it creates new corner entries for capital placement.
                    mapGen.AssignCorners();
                    if (!StartNormalGame(mapGen.Data))
                    {
                        return false;
                    }
                    break;

                case "orcanomics":
                    // Orcanomics uses a fixed 28 by 28 board, with the view anchored at column 2,
                    // row 12, and is not a tutorial.
                    StartOrcaGame(28, 28, 2, 12, false, true);
                    break;

                default:
                    //Reads the Xml and Flags from the list defined in scenariosettings.xml.
                    MapGeneratorData mapData = CreateDataFromScenario(aScenario);
                    // CreateDataFromScenario has already logged and shown its own error, so a
                    // second error naming the key follows here.
                    if (mapData == null)
                    {
                        ResultBox.ShowError("Scenario '" + aScenario +
                            "' not found!", null);
                        return false;
                    }
                    if (!StartNormalGame(mapData))
                    {
                        return false;
                    }
                    break;
            }

            Utility.Work.mVictoryConditions = VictoryCondition.LoadConditionsFromScenario(aScenario);

            turnValue.Content = Utility.Work.mTurn;
            cmdPanel.Visibility = Visibility.Visible;
            zoomValue.Content = Utility.ZoomImageCpx.ZoomLevel;
            ZoomLabelVisible(true);
            return true;
        }

        /// <summary>
        /// Sets up a generated or settings-based game. Tech definitions must exist before players,
        /// because each player's starting techs are filled from them. Players must exist before the
        /// flags that look players up by side. A charge scenario builds its board with a seam
        /// column and stores it in the data so the chargeScen flag can use it; other scenarios use
        /// the generic map builder.
        /// </summary>
        private bool StartNormalGame(MapGeneratorData data)
        {
            logger.Info("MainNewGame.StartNormalGame: start");

            // A map without enough dwellings is refused before anything in Utility.Work changes.
            if (data.NotEnoughDwellings())
            {
                ResultBox.ShowError("Not enough dwellings to meet basic needs.", null);
                return false;
            }
            CreateTechDefs(false);
            CreateGeneratorPlayers(data);

            if (data.HasFlag("chargeScen"))
            {
                Utility.Work.Board.CreateBoardCharge(data, true, out int seamCol);
                data.ChargeLineCol = seamCol;
            }
            else
            {
                Utility.Work.Board.CreateBoardMapGen(data);
            }
            CustomizeSetup(data);
            CreateExplainLines(Utility.Work.mScenarioName);
            StartGameCommon(false);
            return true;
        }

        /// <summary>
        /// Picks per-turn explanation lines for the scenarios that have them. Any other key,
        /// including generator and orcanomics, leaves none.
        /// </summary>
        private void CreateExplainLines(string aScenarioName)
        {
            switch (aScenarioName)
            {
                case "allies":
                    Utility.Work.mExplainLines = TurnExplainLine.CreateAlliesLines();
                    break;
                case "charge":
                    Utility.Work.mExplainLines = TurnExplainLine.CreateChargeLines();
                    break;
                case "golden":
                    Utility.Work.mExplainLines = TurnExplainLine.CreateHordeLines();
                    break;
                case "tutorial":
                    Utility.Work.mExplainLines = TurnExplainLine.CreateTutorialLines();
                    break;
                default:
                    Utility.Work.mExplainLines = null;
                    break;
            }
        }

        /// <summary>
        /// Applies a scenario's flags to a freshly built board. The Orcanomics flag and the event
        /// list are reset first, since the chargeScen flag replaces the event list. The view is
        /// anchored at row 12, column 2 before the flags run, and the flags apply in list order.
        /// The influence lists are built last so they see the board the flags left behind.
        /// StartGameCommon re-anchors the view afterwards.
        /// </summary>
        private void CustomizeSetup(MapGeneratorData data)
        {
            Utility.Work.IsOrcanomics = false;
            //We do these even if there are no flags that need them.
            Utility.Work.mEvents = new EventList(); //This will then be filled in by Flags

            int startRow = 12;
            int startCol = 2;

            mMap1.UpperLeftPosition = new UpperLeft();
            mMap1.UpperLeftPosition.LoadOffsets(startRow, startCol, mMap1.ActualWidth,
                mMap1.ActualHeight, mMap1.HexWidth, mMap1.HexHeight,
                mMap1.GetHexCenterPoint, mMap1.ZoomLevel);

            foreach (ScenarioFlag flag in data.Flags)
            {
                ApplyCustomizeFlag(data, flag);
            }
            Utility.Work.Board.CreateInfluenceLists();
        }

        /// <summary>
        /// Applies one scenario flag by key. Keys not listed here are ignored, and keys must match
        /// the data exactly as written, including the Stabalize spelling.
        /// </summary>
        private void ApplyCustomizeFlag(MapGeneratorData data, ScenarioFlag flag)
        {
            List<TechDefItem.TechType> techList;
            Utility.Side side;

            switch (flag.Key)
            {
                case "chargeScen":
                    //Give men lots of money and research, intermediate level tech
                    PlayerItem men = Utility.Work.mAlliances.GetPlayerFromSide(Utility.Side.WHITE);
                    techList = TechDefItem.GetIntermediateTechs();
                    men.FoodAmt = 1000;
                    men.TradeAmt = 500;
                    FulfillTechList(Utility.Side.WHITE, techList);

                    // SideOnlyColumn is applied for green to column 0 and to the column just
                    // before the charge seam, and the charge events are tied to that same column.
                    // The last turn comes from the turn number CreateChargeEvents reports.
                    Utility.Work.Board.SideOnlyColumn(Utility.Side.GREEN, 0);

                    Utility.Work.Board.SideOnlyColumn(Utility.Side.GREEN, data.ChargeLineCol - 1);

                    Utility.Work.mEvents = EventList.CreateChargeEvents(data.ChargeLineCol - 1, out int eventTurnNum);
                    Utility.Work.mLastTurn = eventTurnNum;

                    FulfillTechList(Utility.Side.GREEN, techList);

                    break;

                case "goldenHordeScen":
                    //Orc gets lots of cavalry
                    Utility.Work.Board.ConvertNeutralsToSide(Utility.Side.PURPLE);
                    PlayerItem hp = Utility.Work.mAlliances.GetHumanPlayer();
                    Utility.Work.Board.PlaceGoldenTroops(hp, 2, SpyItem.UnitType.HVY_CAV);

                    techList = TechDefItem.GetAdvancedTechs();
                    Utility.Work.TechDefs.ClearAllTechsBesides(techList);

                    PlayerItem orc2 = Utility.Work.mAlliances.GetPlayerFromSide(Utility.Side.GREEN);
                    orc2.FoodAmt = 1000;
                    orc2.TradeAmt = 500;
                    orc2.MaxUnits = 20;  //from start
                    FulfillTechList(Utility.Side.GREEN, techList);

                    PlayerItem purple = Utility.Work.mAlliances.GetPlayerFromSide(Utility.Side.PURPLE);
                    purple.MaxUnits = 50;  //from start
                    FulfillTechList(Utility.Side.PURPLE, techList);
                    break;

                case "treasureScen":
                    techList = TechDefItem.GetIntermediateTechs();
                    FulfillTechList(Utility.Side.GREEN, techList);
                    FulfillTechList(Utility.Side.BLACK, techList);
                    break;

                // StrArg1 names the player to move, and StrArg2 names a player whose alliance
                // receives it. Both are player keys resolved to sides.
                case "moveAlliance":
                    side = Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg1);
                    Utility.Side presentAlliance = Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg2);
                    Alliance presentA = Utility.Work.mAlliances.GetAllianceFromSide(presentAlliance);
                    Utility.Work.mAlliances.TransferSide(side, presentA);
                    break;

                // IntArg1 is passed through to the board unchanged.
                case "SurroundCapitalSideOnly":
                    side = Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg1);
                    Utility.Work.Board.SurroundCapitalSideOnly(side, flag.IntArg1);
                    break;

                case "MiniStableAllCapitals":
                    Utility.Work.Board.MiniStabilizeAllCapitalSurroundings();
                    break;

                case "StabalizeCapitalSideOnly":
                    side = Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg1);
                    Utility.Work.Board.StabilizeCapitalSurroundings(side);
                    break;

                case "StabalizeAllDwellings":
                    Utility.Work.Board.StabilizeAllDwellingSurroundings();
                    break;
            }
        }

        /// <summary>
        /// Alliances are numbered from 1 in PlayerPosL order, and NONE entries are skipped without
        /// using a number. The neutral side is always added as alliance 5, looked up by that
        /// number.
        /// </summary>
        private void CreateGeneratorPlayers(MapGeneratorData aData)
        {
            // An existing alliance list is reset and reused rather than replaced.
            if (Utility.Work.mAlliances != null)
            {
                Utility.Work.mAlliances.Reset();
            }
            else
            {
                Utility.Work.mAlliances = new AllianceList();
            }

            Utility.Side playerSide = Utility.Side.GREEN;
            int playerInd = 1;
            bool hasHuman = false; 

            foreach (PlayerPosition pp in aData.PlayerPosL)
            {
                if (pp.Ai == PlayerItem.AiType.NONE)
                {
                    continue;
                }
                // Each kept entry's side comes from its player key. For example, entries for GREEN
                // and BLACK become alliances 1 and 2, named "GREEN Alliance" and "BLACK Alliance".
                playerSide = Utility.mAllSettings.GetSideValueFromPlayerKey(pp.Key);
                // An alliance is flagged true when its side's AI in the generator data is HUMAN.
                hasHuman = (aData.GetSideAi(playerSide)
                    == PlayerItem.AiType.HUMAN);

                Alliance a = new Alliance(playerSide.ToString() + " Alliance", playerInd,
                    0, 0, new PlayerList(), hasHuman);
                Utility.Work.mAlliances.AddItem(a);

                // Each side's player is created inside its alliance, with fresh intermediate
                // starting techs and the generator data.
                Utility.Work.mAlliances.CreateGeneratedPlayer(playerInd, playerSide,
                    CreateStartingTechs(), aData);

                ++playerInd;
            }

            //We don't have choice of Neutral, it is always there.

            //Setting neutral player starting experience level
            int neutralStartingExpLevel;
            // The neutral starting experience level is 1 for Medium or Hard neutral difficulty and 0 otherwise.
            if (aData.NeuDiff == Utility.NeutralDifficulty.MEDIUM ||
                aData.NeuDiff == Utility.NeutralDifficulty.HARD)
            {
                neutralStartingExpLevel = 1;
            }
            else
            {
                neutralStartingExpLevel = 0;
            }

            // The neutral player gets the STAGNANT AI, its own starting techs and the experience
            // level chosen above.
            TechnologyList neuTl = CreateStartingTechs();            
            Alliance a5 = new Alliance("Other Alliance", 5, 0, 0,
                new PlayerList(), false);
            Utility.Work.mAlliances.AddItem(a5);

            // The neutral alliance is fetched back by number 5 before its player is added.
            a5 = Utility.Work.mAlliances.GetAllianceFromAllNum(5);
            a5.AddPlayer(Utility.Side.OTHER,
                Utility.mAllSettings.GetPlayerKeyFromSideValue(Utility.Side.OTHER),
                -1, -1, PlayerItem.AiType.STAGNANT, 200, 0, 100, 0, neuTl, "normal", neutralStartingExpLevel);

            // mHumanPlayer is read after every alliance exists.
            mHumanPlayer = Utility.Work.mAlliances.GetHumanPlayer();
        }

        /// <summary>
        /// Copies a scenario's settings into generator data. A missing scenario is logged and
        /// shown, and the null result tells NewGame to stop. Corners are assigned first:
        /// AssignCorners changes the PlayerPosition entries held by the setting itself before they
        /// are passed on.
        /// </summary>
        private MapGeneratorData CreateDataFromScenario(string aScenario)
        {
            ScenarioSetting scenSettings = Utility.mAllSettings.FindScenario(aScenario);
            if (scenSettings == null)
            {
                logger.Error("Can't find scenario '" + aScenario
                    + "' in list");
                ResultBox.ShowError("Can't find scenario '" + aScenario
                    + "' in list. Try another.", null);
                return null;
            }

            AssignCorners(scenSettings);

            MapGeneratorData aArgs = new MapGeneratorData(
                scenSettings.RowAmt, scenSettings.ColAmt, 
                scenSettings.DwAmt, scenSettings.BaseTerrain,
                scenSettings.PlayerPosL, scenSettings.NeuDiff, 
                scenSettings.Flags);
            return aArgs;
        }

        /// <summary>
        /// Gives players map corners for capital placement, from four options. A human with Corner
        /// CORNER gets a random corner, which is removed from the options. An OPPCORNER entry gets
        /// the corner opposite the human's, or opposite NW when there is no human. Every other
        /// CORNER or OPPCORNER entry draws from what remains. Once all four are used, the rest get
        /// NoCapital.
        /// </summary>
        private void AssignCorners(ScenarioSetting scenSettings)
        {
            PlayerPosition orc = null; 
            List<Utility.CornerType> cornerOptions = new List<Utility.CornerType> {
                Utility.CornerType.NW, Utility.CornerType.SW,
                Utility.CornerType.NE, Utility.CornerType.SE
            };
            // Only the first HUMAN entry is considered, and a human with a fixed corner keeps it.
            orc = scenSettings.PlayerPosL.Find(x => x.Ai == PlayerItem.AiType.HUMAN);
            int rnd;
            if (orc != null)
            {
                if (orc.Corner == Utility.CornerType.CORNER)
                {
                    // Example: with rnd = 1 the human gets SW, and the options shrink to NW, NE
                    // and SE.
                    rnd = Utility.rnd.Next(cornerOptions.Count);
                    orc.Corner = cornerOptions[rnd];
                    cornerOptions.RemoveAt(rnd);
                }
            }
            PlayerPosition man = scenSettings.PlayerPosL.Find(x => x.Corner
                == Utility.CornerType.OPPCORNER);
            if (man != null)
            {
                // Only the first OPPCORNER entry is matched here. After assignment it no longer
                // holds OPPCORNER, so the loop below skips it.
                Utility.CornerType cOrc = ScenarioSetting.GetOppCornerEntry(orc?.Corner ?? Utility.CornerType.NW);
                man.Corner = cOrc;
                cornerOptions.Remove(cOrc);
            }
            // Example: with one corner left and two CORNER entries still unplaced, the first entry
            // takes that corner and the second gets NoCapital.
            foreach (PlayerPosition pp in scenSettings.PlayerPosL)
            {
                if (pp.Corner == Utility.CornerType.OPPCORNER
                    || pp.Corner == Utility.CornerType.CORNER)
                {
                    if (cornerOptions.Count < 1)
                    {
                        pp.Corner = Utility.CornerType.NoCapital;
                        continue;
                    }
                    rnd = Utility.rnd.Next(cornerOptions.Count);
                    pp.Corner = cornerOptions[rnd];
                    cornerOptions.RemoveAt(rnd);
                }
            }
        }

        /// <summary>
        /// Gives player techs
        /// </summary>
        /// <param name="aSide"></param>
        /// <param name="aFillTechs"></param>
        private void FulfillTechList(Utility.Side aSide,
            List<TechDefItem.TechType> aFillTechs)
        {
            // Each tech other than the two free ones is completed through SetTechTypeComplete, so
            // a tech without a definition is left out.
            PlayerItem p = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            foreach (TechDefItem.TechType tt in aFillTechs)
            {
                //These techs don't cost anything so skip them.
                if (tt == TechDefItem.TechType.TUTORIAL || 
                    tt == TechDefItem.TechType.COMMERCIAL)
                { 
                    continue;
                }
                SetTechTypeComplete(p, tt);
            }
        }

        /// <summary>
        /// Marks a tech as fully researched by making its progress equal to its definition's cost.
        /// A tech missing from the definitions is skipped. One the player lacks is added with that
        /// progress, and an existing entry is raised to it, so a partly researched tech jumps
        /// straight to its full cost.
        /// </summary>
        private void SetTechTypeComplete(PlayerItem pl,
            TechDefItem.TechType aTechType)
        {
            TechDefItem def = Utility.Work.TechDefs.GetTechType(aTechType);
            if (def == null)
            {
                return;
            }

            TechnologyItem tech = pl.TechList.GetTechType(aTechType);
            if (tech == null)
            {
                tech = new TechnologyItem(aTechType, 1, def.CostValue);
                pl.TechList.AddItem(tech);
                return;
            }
            tech.ProgressValue = def.CostValue;
        }

        /// <summary>
        /// Sets up a game on a fixed-size board with the fixed player lineup. The view is anchored
        /// at row aStartY, column aStartX. IsOrcanomics is set before CreateTechDefs so that the
        /// extra worker and factory techs get defined. Tech definitions come before CreatePlayers,
        /// whose starting techs read them.
        /// </summary>
        private void StartOrcaGame(int aNumRows, int aNumCols,
            int aStartX, int aStartY, bool aIsTutorial, bool aIsOrcanomics)
        {
            logger.Info("MainNewGame.StartOrcaGame: start");
            mMap1.UpperLeftPosition = new UpperLeft();
            mMap1.UpperLeftPosition.LoadOffsets(aStartY, aStartX, mMap1.ActualWidth,
                mMap1.ActualHeight, mMap1.HexWidth, mMap1.HexHeight,
                mMap1.GetHexCenterPoint, mMap1.ZoomLevel);

            Utility.Work.IsOrcanomics = aIsOrcanomics;
            Utility.Work.mEvents = new EventList();
            CreateTechDefs(aIsOrcanomics);
            CreatePlayers();
            Utility.Work.Board.CreateBoard(aNumRows, aNumCols, aIsTutorial);
            CreateExplainLines(Utility.Work.mScenarioName);
            StartGameCommon(aIsOrcanomics);
        }

        /// <summary>
        /// Creates the fixed three-alliance lineup. Alliance 1 holds the human GREEN player,
        /// alliance 2 a BLACK player on NORMAL AI, and alliance 5 the STAGNANT OTHER player, the
        /// same number the generator uses for the neutral side. Each alliance is added before its
        /// player, since AddPlayer addresses the alliance by number.
        /// </summary>
        private void CreatePlayers()
        {
            if (Utility.Work.mAlliances != null)
            {
                Utility.Work.mAlliances.Reset();
            }
            else
            {
                Utility.Work.mAlliances = new AllianceList();
            }
            Utility.Work.mAlliances.AddItem(new Alliance("Orc Alliance", 1, 0, 0, new PlayerList(), true));

            PlayerItem player = CreatePlayer(Utility.Side.GREEN, PlayerItem.AiType.HUMAN);
            Utility.Work.mAlliances.AddPlayer(1, player);
            mHumanPlayer = Utility.Work.mAlliances.GetHumanPlayer();

            Utility.Work.mAlliances.AddItem(new Alliance("Black Alliance", 2, 0, 0, new PlayerList(), false));
            player = CreatePlayer(Utility.Side.BLACK, PlayerItem.AiType.NORMAL);
            Utility.Work.mAlliances.AddPlayer(2, player);

            Utility.Work.mAlliances.AddItem(new Alliance("Other Alliance", 5, 0, 0, new PlayerList(), false));
            player = CreatePlayer(Utility.Side.OTHER, PlayerItem.AiType.STAGNANT);
            Utility.Work.mAlliances.AddPlayer(5, player);
        }

        /// <summary>
        /// Builds a player with a fresh starting tech list and the name the settings give its side.
        /// Every player made here starts at the ordinary experience level.
        /// </summary>
        private PlayerItem CreatePlayer(Utility.Side aSide, PlayerItem.AiType aAiType)
        {
            TechnologyList techList = CreateStartingTechs();
            string aName = Utility.mAllSettings.GetPlayerName(aSide);
            PlayerItem p = new PlayerItem(aSide, aName, -1, -1, aAiType, 200, 0, 100, 0,
                techList, "normal", SpyItem.LEVEL1_ORDINARY);
            return p;
        }

        /// <summary>
        /// Every new player starts with the intermediate techs already fulfilled. AddFulfilled
        /// reads Utility.Work.TechDefs, so CreateTechDefs must have run first.
        /// </summary>
        private TechnologyList CreateStartingTechs()
        {
            TechnologyList tl = new TechnologyList();

            List<TechDefItem.TechType> techTypeL 
                = TechDefItem.GetIntermediateTechs();

            foreach (TechDefItem.TechType tt in techTypeL)
            {
                tl.AddFulfilled(Utility.Work.TechDefs, tt);
            }
            return tl;
        }

        /// <summary>
        /// The earlier game's selection is cleared, the turn is reset to 1 and the zoom to 4. The
        /// view is then re-anchored and centred on the human capital when one exists.
        /// </summary>
        private void StartGameCommon(bool aIsOrcanomics)
        {
            mMasterController.IndividuallyUnselectUnits();
            UpdateHelpLines();
            Utility.Work.mTurn = 1;
            mMap1.ZoomLevel = 4;
            mMap1.UpperLeftPosition.LoadOffsets(7,
                4, mMap1.ActualWidth, this.ActualHeight, 
                mMap1.HexWidth, mMap1.HexHeight, mMap1.GetHexCenterPoint,
                mMap1.ZoomLevel);

            // Units are rebound to the display canvas before the view is centred.
            AssignImagesToAllTroops(mMap1.gc);

            // Without a human side, the capital lookup uses UNKNOWN.
            Utility.Side hs = Utility.Work.mAlliances.GetHumanSide()
                ?? Utility.Side.UNKNOWN;

            Square cap = Utility.Work.Board.GetCapital(hs);
            if (cap != null)
            {
                mMasterController.CenterOnSquare(cap.Col, cap.Row, false, mMap1);
            }

            if (aIsOrcanomics)
            {
                DisplayOrcanomicsInitialWindow();
            }
        }

        /// <summary>
        /// Shows the Orcanomics introduction after an Orcanomics game is set up.
        /// </summary>
        private void DisplayOrcanomicsInitialWindow()
        {
            List<string> strL = new List<string>()
            {
                "Welcome to Orcanomics!",
                "",
                "Instead of the usual farmland and Food industry to determine if a Dwelling grows",
                "each Dwelling has needs for sustinence (not shrink) and growth (and possibly upgrade).",
                "",
                "These are satisfied by facilities your workers build. Move a worker to an appropriate",
                "hex to build. Workers are built in same way combat units are.",
                "",
                "The starting setup near your home Dwelling should give some idea how it's done.",
                "Full instructions are available in the Help Menu.",
                ""
            };

            ResultBox.ShowF("Introduction", strL,
                Utility.mArial14Bold, false);
        }

        /// <summary>
        /// Defines the tech tree, resetting an existing list in place. Dwelling upgrades form a
        /// chain from village to metropolis, and each unit line runs light, medium, heavy; each
        /// entry's list names the tech before it in its chain. COMMERCIAL is defined in every call,
        /// while the worker and factory techs exist only when the Orcanomics flag is set.
        /// </summary>
        private void CreateTechDefs(bool aIsOrcanomics)
        {
            if (Utility.Work.TechDefs != null)
            {
                Utility.Work.TechDefs.Reset();
            }
            else
            {
                Utility.Work.TechDefs = new TechDefList();
            }

            //Dwelling-------------------------------------------

            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.VILLAGE, "Upgrade Dwelling to Village",
                new List<TechDefItem.TechType>(), 1, 1));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.TOWN, "Upgrade Dwelling to Town",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.VILLAGE
                }, 1, 100));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.CITY, "Upgrade Dwelling to City",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.TOWN
                }, 1, 300));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.METROPOLIS, "Upgrade Dwelling to Metropolis",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.CITY
                }, 1, 600));

            //Unit---------------------------------------------

            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.LIGHT_INFANTRY,
                "Build Light Infantry Unit", new List<TechDefItem.TechType>(), 1, 100));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.LIGHT_ARCHER,
                "Build Light Archer Unit", new List<TechDefItem.TechType>(), 1, 200));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.LIGHT_CAVALRY,
                "Build Light Cavalry Unit", new List<TechDefItem.TechType>(), 1, 250));

            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.MEDIUM_INFANTRY,
                "Build Medium Infantry Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.LIGHT_INFANTRY
                }, 1, 200));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.MEDIUM_ARCHER,
                "Build Medium Archer Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.LIGHT_ARCHER
                }, 1, 400));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.MEDIUM_CAVALRY,
                "Build Medium Cavalry Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.LIGHT_CAVALRY
                }, 1, 500));

            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.HEAVY_INFANTRY,
                "Build Heavy Infantry Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.MEDIUM_INFANTRY
                }, 1, 400));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.HEAVY_ARCHER,
                "Build Heavy Archer Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.MEDIUM_ARCHER
                }, 1, 500));
            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.HEAVY_CAVALRY,
                "Build Heavy Cavalry Unit",
                new List<TechDefItem.TechType>()
                {
                    TechDefItem.TechType.MEDIUM_CAVALRY
                }, 1, 600));

            //for Orcanomics-----------------------------------

            Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.COMMERCIAL,
                "Commercial Research", new List<TechDefItem.TechType>(), 1, 1));

            if (aIsOrcanomics)
            {
                Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.WORKER,
                    "Build Worker Unit", new List<TechDefItem.TechType>(), 1, 300));

                Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.FACTORY_BREAD,
                    "Allows Building Bread Factory", new List<TechDefItem.TechType>(), 1, 300));
                Utility.Work.TechDefs.AddItem(new TechDefItem(TechDefItem.TechType.FACTORY_LUMBER,
                    "Allows Building Lumber Factory", new List<TechDefItem.TechType>(), 1, 300));
            }
        }

        /// <summary>
        /// Replaces every unit on the board with a copy bound to the given canvas at the current
        /// zoom. An index loop is used because each unit is swapped in place in its square's list.
        /// Orcanomics units are tested first and rebuilt as OrcanomicUnitItem so they keep their
        /// subtype; all other units become plain SpyItem copies.
        /// </summary>
        private void AssignImagesToAllTroops(RectCanvas gc)
        {
            foreach (Square s in Utility.Work.Board.GetAllSquares())
            {
                if (s.Spies.GetCount() < 1)
                {
                    continue;

                }
                for (int i = 0; i < s.Spies.GetCount(); i++)
                {
                    SpyItem si = s.Spies[i];
                    OrcanomicUnitItem ou = si as OrcanomicUnitItem;
                    if (ou != null)
                    {
                        OrcanomicUnitItem dUnit = new OrcanomicUnitItem(
                            gc, s.Row, s.Col, ou, new Point(-500, -500), mMap1.ZoomLevel);
                        s.Spies.TheListValue[i] = dUnit;
                    }
                    else
                    {
                        SpyItem rcUnit = new SpyItem(gc, si, new Point(-500, -500),
                            mMap1.ZoomLevel);
                        s.Spies.TheListValue[i] = rcUnit;
                    }
                }
            }
        }

        /// <summary>
        /// Action to be taken for each waitstate possibility. WaitStateQueue tells
        /// which WaitState is next, and WaitStateQueue contains all information
        /// relevant to that WaitState
        /// </summary>
        /// <param name="aArg"></param>
        public void HandleWaitState(object aArg)
        {
            // Anything other than a WaitStateQueue stops the chain with an error.
            WaitStateQueue wsq = aArg as WaitStateQueue;
            if (wsq == null)
            {
                ResultBox.ShowError("HandleWaitState: invalid arg", null);
                return;
            }

            // The chosen item's state is kept in the static Utility.mState.
            WaitStateWithArg wItem = wsq.GetNextWsa();
            Utility.mState = wItem.CurrentState;
            logger.Info("HandleWaitState: mState=" + Utility.mState.ToString());

            // Most cases pass their handler to WaitPopper. Each false return leads to another
            // nested HandleWaitState call on the same thread. Nesting continues until a handler
            // returns true, an error clears the queue, or OrdFin is reached.
            switch (Utility.mState)
            {
                case Utility.WaitState.CreateLastState:
                    WaitPopper(PreGame, wsq);
                    break;
                // EndGameList is called directly: its item is not popped by WaitPopper, and it
                // starts a new queue of its own.
                case Utility.WaitState.EndGameList:
                    EndGameList();
                    break;

                case Utility.WaitState.LogoTime:
                    WaitPopper(mAirBurstSupport.FlashLabel, wsq);
                    break;
                case Utility.WaitState.ShowMessageBox:
                    WaitPopper(mAirBurstSupport.ShowMessageBox, wsq);
                    break;
                case Utility.WaitState.ShowResultBox:
                    WaitPopper(mAirBurstSupport.ShowResultBox, wsq);
                    break;
                case Utility.WaitState.BeginSetup:
                    WaitPopper(StartTurnSequence, wsq);
                    break;
                case Utility.WaitState.StartTurnEntry:
                    WaitPopper(Wt_StartTurn, wsq);
                    break;
                case Utility.WaitState.QueueBattles:
                    WaitPopper(QueueBattles, wsq);
                    break;
                case Utility.WaitState.Battle1Seq:
                    WaitPopper(Battle1Sequence, wsq);
                    break;

                case Utility.WaitState.DrawBattleBursts:
                    WaitPopper(mAirBurstSupport.DrawBattleBursts, wsq);
                    break;
                case Utility.WaitState.ResolveBattle:
                    WaitPopper(mAirBurstSupport.ResolveBattle, wsq);
                    break;
                case Utility.WaitState.AdvanceAfterCombat:
                    WaitPopper(mAirBurstSupport.AdvanceAfterCombat, wsq);
                    break;
                case Utility.WaitState.UpdateWindowLosses:
                    WaitPopper(mAirBurstSupport.UpdateWindowLosses, wsq);
                    break;
                case Utility.WaitState.RedrawBattleSquares:
                    WaitPopper(RedrawBattleSquares, wsq);
                    break;
                case Utility.WaitState.ClearBattles:
                    WaitPopper(ClearBattles, wsq);
                    break;
                case Utility.WaitState.QueueMoves:
                    WaitPopper(QueueMoves, wsq);
                    break;
                case Utility.WaitState.Move1Hex:
                    WaitPopper(Move1Hex, wsq);
                    break;
                case Utility.WaitState.EndUnitMove:
                    WaitPopper(EndUnitMove, wsq);
                    break;
                case Utility.WaitState.QueueComputerTurns:
                    WaitPopper(QueueComputerTurns, wsq);
                    break;
                case Utility.WaitState.UpdateDisplay:
                    WaitPopper(mMasterController.UpdateDisplay, wsq);
                    break;
                case Utility.WaitState.EitherTurnSeq:
                    WaitPopper(EitherTurnSequence, wsq);
                    break;
                case Utility.WaitState.CenterOnSquare2:
                    WaitPopper(CenterOnSquare2, wsq);
                    break;
                case Utility.WaitState.EitherInit:
                    WaitPopper(EitherInit, wsq);
                    break;

                case Utility.WaitState.MinimumInit:
                    WaitPopper(MinimumInit, wsq);
                    break;

                case Utility.WaitState.CompGather:
                    WaitPopper(CompGather, wsq);
                    break;

                case Utility.WaitState.EitherProduction:
                    WaitPopper(EitherProduction, wsq);
                    break;
                case Utility.WaitState.EitherProdDwelling:
                    WaitPopper(EitherProdDwelling, wsq);
                    break;
                case Utility.WaitState.EitherResearch:
                    WaitPopper(EitherResearch, wsq);
                    break;
                case Utility.WaitState.EitherEvents:
                    WaitPopper(EitherEvents, wsq);
                    break;

                case Utility.WaitState.CompileProdLog:
                    WaitPopper(CompileProdLog, wsq);
                    break;

                case Utility.WaitState.CompDoOrders:
                    WaitPopper(CompDoOrders, wsq);
                    break;
                case Utility.WaitState.CompResearchOrders:
                    WaitPopper(CompResearchOrders, wsq);
                    break;
                case Utility.WaitState.CompBuildOrders:
                    WaitPopper(CompBuildOrders, wsq);
                    break;
                case Utility.WaitState.CompBuildDwelling:
                    WaitPopper(CompBuildDwelling, wsq);
                    break;
                case Utility.WaitState.CompMoveOrders:
                    WaitPopper(CompMoveOrders, wsq);
                    break;
                case Utility.WaitState.CompMoveUnit:
                    WaitPopper(CompMoveUnit, wsq);
                    break;
                case Utility.WaitState.CompSetupAttacks:
                    WaitPopper(CompSetupAttacks, wsq);
                    break;
                case Utility.WaitState.FinishWhenDone:
                    // FinishWhenDone empties the list of computer sides to move this turn and lets
                    // the chain continue.
                    WaitPopper((WaitStateWithArg wa, WaitStateQueue aNextStates) => {
                    Utility.Work.ComputerPlayersThisTurnL.Clear();
                    return false;
                }, wsq);
                    break;
                case Utility.WaitState.GameOverSoundDraw:
                    WaitPopper(GameOverSoundDraw, wsq);
                    break;
                case Utility.WaitState.ResetMainScreen:
                    WaitPopper(ResetMainScreen, wsq);
                    break;
                case Utility.WaitState.EndGameCheck:
                    WaitPopper(EndGameCheck, wsq);
                    break;

                // OrdFin is the terminator of a queued list, and what GetNextWsa returns once every
                // queue is empty. It is deliberately not passed through WaitPopper, so nothing is
                // popped and no further HandleWaitState call is made; the chain stops here.
                case Utility.WaitState.OrdFin:
                    //Does nothing, but it needs to be here so that orders
                    //finished waitstates don't cause an error.
                    break;
                // An unknown state shows an error and ends the chain.
                default:
                    ResultBox.ShowError("Unidentified Wait state "
                        + wItem.CurrentState.ToString(), null);
                    break;
            }
        }

        /// <summary>
        /// Builds the end-of-game sequence. The ending is checked again; if the board no longer
        /// reports one, an error is shown and nothing runs. Only a VICTORY result counts as a human
        /// win, so VICTORY_OPTIONAL does not. SetEndingArgs supplies the sounds and the
        /// announcement lines, replacing the list from IsGameEnding. The new queue plays the sound
        /// and redraws, flashes the logo, shows the result box, and then restores the start cover
        /// through PreGame.
        /// </summary>
        private void EndGameList()
        {
            List<ResultLine> strLAnnounce = new List<ResultLine>();
            VictoryCondition.GameEndType conditionEnding = default;
            string reason = default;
            if (!Utility.Work.Board.IsGameEnding(Utility.Work.mAlliances.GetHumanSide()
                .GetValueOrDefault(), out conditionEnding, out strLAnnounce, out reason))
            {
                ResultBox.ShowError("EndGameList: Game not ending after all", null);
                return;
            }

            bool humanWon = (conditionEnding == VictoryCondition.GameEndType.VICTORY);

            mAirBurstSupport.SetEndingArgs(humanWon, reason,
                out string sound1, out string sound2, out strLAnnounce);

            WaitStateWithArgList wsaL = new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.GameOverSoundDraw, sound1),
                new WaitStateWithArg(Utility.WaitState.LogoTime, scroll1.map1),
                new WaitStateWithArg(Utility.WaitState.ShowResultBox, strLAnnounce),
                new WaitStateWithArg(Utility.WaitState.CreateLastState ),
                new WaitStateWithArg(Utility.WaitState.OrdFin)
                );
            HandleWaitState(new WaitStateQueue(wsaL));
        }

        /// <summary>
        /// Sets the window background and lets the chain continue.
        /// </summary>
        private bool ResetMainScreen(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            this.Background = new SolidColorBrush(Colors.BurlyWood);
            return false;
        }

        /// <summary>
        /// Ends a game: clears the stored help text, accepts events again and shows the start
        /// cover. The labels keep their text until UpdateHelpLines next runs.
        /// </summary>
        private bool PreGame(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            mHelpLine1 = "";
            mHelpLine2 = "";

            mIgnoreEvents = false;
            cover.Visibility = Visibility.Visible;
            return false;
        }

        /// <summary>
        /// OtherArg1 names the sound to play. The board is redrawn before mGameOver is set.
        /// </summary>
        public bool GameOverSoundDraw(WaitStateWithArg wa,
            WaitStateQueue aNextStates)
        {
            Utility.PlaySecondSound(wa.OtherArg1 as string);
            mMasterController.RedrawAllSquares(scroll1.map1);
            Utility.Work.mGameOver = true;
            return false;
        }

        /// <summary>
        /// Follows the pattern of the computer handlers below. PullArgsQ_S reads the queue number
        /// from OtherArg1 and the side from OtherArg2, and a failure clears the whole queue so the
        /// chain stops after the error. A side with no unit squares has nothing to attack, so the
        /// chain simply continues. Otherwise AirBurstSupport queues the attacks and true is
        /// returned, so WaitPopper does not continue the chain here.
        /// </summary>
        private bool CompSetupAttacks(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if(!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("CompSetupAttacks: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is SquareDisplayBoardUc dd))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompSetupAttacks: no display device", null);
                return false;
            }

            List<Square> allSqL = Utility.Work.Board.GetUnitSquares(side);
            if (allSqL == null || allSqL.Count < 1)
            {
                return false;
            }

            mAirBurstSupport.CompSetupAttacks(side, queueNumber, allSqL, aNextStates);
            return true;
        }

        /// <summary>
        /// A missing or empty unit list is not an error: the chain just continues. A missing
        /// display device clears the queue. With both present, AirBurstSupport receives the side,
        /// queue number, units and display, and WaitPopper leaves the continuation to that call.
        /// </summary>
        private bool CompMoveOrders(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is List<SpyItem> moveUnitL) || moveUnitL.Count < 1)
            {
                return false;
            }

            if (!(wa.OtherArg4 is SquareDisplayBoardUc dd))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: no display device", null);
                return false;
            }

            mAirBurstSupport.CompMoveOrders(side, queueNumber, moveUnitL, aNextStates, dd);
            return true;
        }

        /// <summary>
        /// Uses the same argument checks as the other computer handlers, then delegates the side's
        /// research orders with the queue and display.
        /// </summary>
        private bool CompResearchOrders(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is SquareDisplayBoardUc dd))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: no display device", null);
                return false;
            }

            mAirBurstSupport.CompResearchOrders(side, queueNumber, aNextStates, dd);

            return true;
        }

        /// <summary>
        /// Uses the same argument checks, then delegates the side's build orders with the queue and
        /// display.
        /// </summary>
        private bool CompBuildOrders(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                            wa.OtherArg2, out Utility.Side side, out string err))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is SquareDisplayBoardUc dd))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: no display device", null);
                return false;
            }

            mAirBurstSupport.CompBuildOrders(side, queueNumber, aNextStates, dd);

            return true;
        }

        /// <summary>
        /// Expects OtherArg2 to be the target Square and OtherArg3 the display, and casts both
        /// without checks, so the caller must supply them. The acting side is the square's owner.
        /// </summary>
        private bool CompBuildDwelling(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            Square tSq = wa.OtherArg2 as Square;
            SquareDisplayBoardUc dd = wa.OtherArg3 as SquareDisplayBoardUc;

            Utility.Side side = tSq.Owner;

            mAirBurstSupport.CompBuildDwelling(side, tSq, queueNumber, aNextStates, dd);
            return true;
        }

        /// <summary>
        /// Moves one computer unit. Its square is found from the unit's id, so the unit must still
        /// be on the board. The infantry move sound starts before AirBurstSupport runs the move and
        /// takes over the chain.
        /// </summary>
        private bool CompMoveUnit(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            if (!(wa.OtherArg2 is SpyItem unit))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveUnit: curUnit not set", null);
                return false;
            }
            if (!(wa.OtherArg3 is SquareDisplayBoardUc sd))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveUnit: no display device", null);
                return false;
            }

            Utility.Side side = unit.SideValue;

            //Center view on unit before allowing player to see move.
            Square sq = Utility.Work.Board.GetSquareWithUnitId(unit.IdValue);
            mMasterController.CenterOnSquare(sq.Col, sq.Row, true, mMap1);

            string aSoundFile = mMasterController.GetInfantryMoveSound();
            Utility.SoundManager.StartSound(aSoundFile);

            mAirBurstSupport.CompMoveUnit(side, unit, queueNumber, aNextStates, scroll1.map1);
            return true;
        }

        /// <summary>
        /// Uses the square variant of the argument reader: OtherArg2 must be the dwelling's Square,
        /// and its owner is the producing side.
        /// </summary>
        private bool EitherProdDwelling(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!AirBurstSupport.PullArgsQ_Sq(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Square town, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherProdDwelling: failed to get args: "
                    + err, null);
                return false;
            }

            Utility.Side side = town.Owner;

            mAirBurstSupport.EitherProdDwelling(side, town, queueNumber, aNextStates);
            return true;
        }

        /// <summary>
        /// Gathering for the side's player completes here, so false lets the chain continue
        /// straight away.
        /// </summary>
        private bool CompGather(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("CompMoveOrders: failed to get args: "
                    + err, null);
                return false;
            }

            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(side);
            mAirBurstSupport.DoGather(player);

            return false;
        }

        /// <summary>
        /// A lighter start-of-turn reset than EitherInit. It clears the side's log lines, repair
        /// flag and the board's attack list, restores movement and morale values, and recomputes
        /// ownership. It promotes no units, recounts nothing and queues no follow-up states.
        /// </summary>
        private bool MinimumInit(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherInit: failed to get args: "
                    + err, null);
                return false;
            }

            Utility.Side? humanSide = Utility.Work.mAlliances.GetHumanSide();
            PlayerItem actPl = Utility.Work.mAlliances.GetPlayerFromSide(side);
            actPl.LogLines.Clear();
            actPl.RepairedUnit = false;

            Utility.Work.Board.AttacksThisTurnL.Clear();

            ResetMovementToFull(side);
            DoInfluenceOwnership();
            return false;
        }


        /// <summary>
        /// Starts a side's turn. Per-turn state is cleared, units are promoted before movement is
        /// restored, the unit count is refreshed, and ownership is recomputed. For a computer side
        /// the view moves to its capital, or the board is just redrawn when it has none. The rest
        /// of the turn start is queued in a sub-queue and run from here, so true is returned.
        /// </summary>
        private bool EitherInit(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherInit: failed to get args: "
                    + err, null);
                return false;
            }
            SquareDisplayBoardUc grid = wa.OtherArg3 as SquareDisplayBoardUc;
            if (grid == null)
            {
                aNextStates.Clear();
                ResultBox.ShowError("EitherInit: no display device", null);
                return false;
            }

            Utility.Side? humanSide = Utility.Work.mAlliances.GetHumanSide();
            PlayerItem actPl = Utility.Work.mAlliances.GetPlayerFromSide(side);
            actPl.LogLines.Clear();
            actPl.RepairedUnit = false;

            Utility.Work.Board.AttacksThisTurnL.Clear();

            PromoteUnits(side);
            ResetMovementToFull(side);
            actPl.CurUnits = Utility.Work.Board.GetAllUnits(side).Count;
            DoInfluenceOwnership();

            // The turn label shows the shared turn counter.
            turnValue.Content = Utility.Work.mTurn;
            if (side != humanSide)
            {
                Square cap = Utility.Work.Board.GetCapital(side);
                if (cap != null)
                {
                    mMasterController.CenterOnSquare(cap.Col, cap.Row, 
                        true, grid);
                }
                else
                {
                    mMasterController.RedrawAllSquares(grid);
                }
            }

            // The follow-up states go into the sub-queue derived from this handler's queue number,
            // and ReplaceQueue replaces whatever that sub-queue held.
            int subQueueNumber = WaitStateQueue.GetSubQueueNumber(queueNumber);
            string startPlString = side.ToString() + " starting their turn.";
            if (side == Utility.Work.mAlliances.GetHumanSide())
            {
                startPlString = "Start your turn.";
            }
            actPl.LogLines.Add("start: " + startPlString);

            // Order: gather, production, research, events, display update, logo flash. A computer
            // side then announces its start in a message box, while for the human a production log
            // is compiled and shown in a result box.
            WaitStateWithArgList wsL = new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.CompGather,
                    subQueueNumber, side),
                new WaitStateWithArg(Utility.WaitState.EitherProduction,
                    subQueueNumber, side),
                new WaitStateWithArg(Utility.WaitState.EitherResearch,
                    subQueueNumber, side),
                new WaitStateWithArg(Utility.WaitState.EitherEvents,
                    subQueueNumber, side),
                new WaitStateWithArg(Utility.WaitState.UpdateDisplay,
                    subQueueNumber, side, grid),
                new WaitStateWithArg(Utility.WaitState.LogoTime, grid));

            if (side != humanSide)
            {
                wsL.AddState(new WaitStateWithArg(
                    Utility.WaitState.ShowMessageBox, startPlString));
            }
            else
            {
                wsL.AddState(new WaitStateWithArg(
                    Utility.WaitState.CompileProdLog, actPl));
                wsL.AddState(new WaitStateWithArg(
                    Utility.WaitState.ShowResultBox, actPl.ProdLogLines));
            }

            aNextStates.ReplaceQueue(subQueueNumber, wsL);
            HandleWaitState(aNextStates);

            return true;
        }

        /// <summary>
        /// Builds the player's production log just before the human's result box shows it. A
        /// missing player is skipped.
        /// </summary>
        private bool CompileProdLog(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!(wa.OtherArg1 is PlayerItem pl))
            {
                return false;
            }
            pl.CompileProdLog();
            return false;

        }

        /// <summary>
        /// Research runs synchronously for the side, so the chain continues.
        /// </summary>
        private bool EitherResearch(WaitStateWithArg wa,
            WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherResearch: failed to get args: "
                    + err, null);
                return false;
            }

            mAirBurstSupport.DoResearch(side);
            return false;
        }

        /// <summary>
        /// Runs the side's events, then appends each resulting line to the game event log with an
        /// "event: " prefix, so a line reading X is logged as "event: X". For the human side, the
        /// repair button state is refreshed afterwards.
        /// </summary>
        private bool EitherEvents(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            //Returns side value
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
            {
                aNextStates.Clear();
                ResultBox.ShowError("EitherEvents: failed to get args: "
                    + err, null);
                return false;
            }

            List<ResultLine> eventLines = new List<ResultLine>();
            mAirBurstSupport.DoEvents(side, mMap1.gc, this, eventLines);

            PlayerItem humanPlayer = Utility.Work.mAlliances.GetHumanPlayer();
                List<string> eventLinesStr = new List<string>(
                    from x in eventLines select "event: " + x.Text);
                Utility.Work.mEventLog.AddRange(eventLinesStr);

            if (humanPlayer.SideValue == side)
            {
                UpdateCommandMenu(mIgnoreEvents);
            }
            return false;
        }

        /// <summary>
        /// Production is handed to AirBurstSupport with the queue, and returning true leaves the
        /// continuation to it.
        /// </summary>
        private bool EitherProduction(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherProduction: failed to get args: "
                    + err, null);
                return false;
            }

            mAirBurstSupport.EitherProduction(side, queueNumber, aNextStates);
            return true;
        }

        /// <summary>
        /// A side's whole turn is handed to AirBurstSupport with its queue number and display, and
        /// returning true leaves the continuation to that call.
        /// </summary>
        private bool EitherTurnSequence(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EitherTurnSequence: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is SquareDisplayBoardUc grid))
            {
                aNextStates.Clear();
                ResultBox.ShowError("EitherTurnSequence: no display device", null);
                return false;
            }

            mAirBurstSupport.EitherTurnSequence(side, queueNumber, aNextStates, grid);

            return true;
        }

        /// <summary>
        /// Centres the view on the side's capital at the start of its turn. A side without a
        /// capital keeps the current view.
        /// </summary>
        private bool CenterOnSquare2(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side side, out string err))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CenterOnSquare2: failed to get args: "
                    + err, null);
                return false;
            }

            if (!(wa.OtherArg3 is SquareDisplayBoardUc grid))
            {
                aNextStates.Clear();
                ResultBox.ShowError("CenterOnSquare2: no display device", null);
                return false;
            }

            Square cap = Utility.Work.Board.GetCapital(side);
            if (cap != null)
            {
                mMasterController.CenterOnSquare(cap.Col, cap.Row, true, grid);
            }
            return false;
        }

        private bool CompDoOrders(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!mAirBurstSupport.PullArgsQ_S(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Utility.Side actSd, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("CompDoOrders: failed to get args: "
                    + err, null);
                return false;
            }

            // A side that has lost its capital still gives orders, with no start square.
            Square startSq = wa.OtherArg3 as Square;
            // A missing unit list is only logged, and the chain moves on without clearing the
            // queue.
            if (!(wa.OtherArg4 is List<SpyItem> unitL))
            {
                logger.Error("CompDoOrders: failed to get args");
                return false;
            }

            if (!(wa.OtherArg5 is SquareDisplayBoardUc grid))
            {
                aNextStates.Clear();
                ResultBox.ShowError("EitherTurnSequence: no display device", null);
                return false;
            }

            // The human side gives no computer orders; the chain just continues.
            if (actSd == Utility.Work.mAlliances.GetHumanSide())
            {
                return false;
            }

            mAirBurstSupport.CompDoOrders(queueNumber, actSd, startSq, unitL, 
                aNextStates, grid);
            return true;
        }

        /// <summary>
        /// Advances the turn counter. StartTurn then runs a new queue for the human side from
        /// inside this call. Returning false lets the current queue carry on once that nested queue
        /// stops.
        /// </summary>
        private bool Wt_StartTurn(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            ++Utility.Work.mTurn;
            StartTurn();
            return false;
        }

        /// <summary>
        /// Clears the sub-queue, then fills it with one turn sequence per computer side in list
        /// order, followed by FinishWhenDone, which empties the list. With no computer sides the
        /// sub-queue stays empty. A bad queue number or a missing display only logs and continues.
        /// </summary>
        private bool QueueComputerTurns(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            if (queueNumber < 0)
            {
                logger.Error("QueueComputerTurns: failed to get args");
                return false;
            }

            if (!(wa.OtherArg2 is SquareDisplayBoardUc grid))
            {
                logger.Error("QueueComputerTurns: no display device");
                return false;
            }

            int subQueueNumber = WaitStateQueue.GetSubQueueNumber(queueNumber);
            aNextStates.ClearQueue(subQueueNumber);

            if (Utility.Work.ComputerPlayersThisTurnL.Count < 1)
            {
                return false;
            }

            foreach (Utility.Side side in Utility.Work.ComputerPlayersThisTurnL)
            {
                aNextStates.AddQueue(subQueueNumber,
                    new WaitStateWithArg(Utility.WaitState.EitherTurnSeq,
                    subQueueNumber, side, grid)
                    );
            }

            //this queue
            aNextStates.AddQueue(subQueueNumber,
                new WaitStateWithArg(Utility.WaitState.FinishWhenDone)
                );

            return false;
        }

        /// <summary>
        /// Expands a path into single-hex steps: n nodes give n - 1 Move1Hex states for consecutive
        /// pairs, then EndUnitMove at the last node's square. For nodes A, B, C the queue gets A to
        /// B, B to C, and an end at C. Node Y is the row and X the column. The path must hold at
        /// least one node, since the last node is read without a check.
        /// </summary>
        private bool QueueMoves(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            List<Node> path = wa.OtherArg2 as List<Node>;
            SpyItem unit = wa.OtherArg3 as SpyItem;

            if (queueNumber < 0)
            {
                logger.Error("QueueMoves: failed to get args");
                return false;
            }

            int subQueueNumber = WaitStateQueue.GetSubQueueNumber(queueNumber);
            if (subQueueNumber < 0)
            {
                logger.Error("QueueMoves: queue overflowed");
                return false;
            }

            aNextStates.ClearQueue(subQueueNumber);

            int i;
            for (i = 0; i < path.Count - 1; i++)
            {
                aNextStates.AddQueue(subQueueNumber, 
                    new WaitStateWithArg(Utility.WaitState.Move1Hex,
                        subQueueNumber, path[i], path[i + 1], unit));
            }

            Square endSq = Utility.Work.Board.GetSquare(path[path.Count - 1].Y,
                path[path.Count - 1].X);

            aNextStates.AddQueue(subQueueNumber, 
                new WaitStateWithArg(Utility.WaitState.EndUnitMove,
                    subQueueNumber, endSq, unit));
            return false;
        }

        /// <summary>
        /// MasterController animates one step and takes over the chain, so true is returned.
        /// </summary>
        private bool Move1Hex(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            Node srcNode = wa.OtherArg2 as Node;
            Node destNode = wa.OtherArg3 as Node;
            SpyItem unit = wa.OtherArg4 as SpyItem;
            if (queueNumber < 0)
            {
                logger.Error("Move1Hex: failed to get args");
                return false;
            }

            mMasterController.Move1Hex(mMap1.gc, queueNumber, srcNode,
                destNode, unit, aNextStates, scroll1.map1);

            logger.Info("Wait.Move1Hex: returning true");
            return true;
        }
                
        /// <summary>
        /// Finishes a move. The busy marker is cleared, the unit is added to the destination square
        /// with its mission cleared, and the selection is emptied. Ownership is then recomputed so
        /// the new position counts, and the board is redrawn. Finally events are accepted again
        /// and, for a human unit, the production estimate is refreshed.
        /// </summary>
        private bool EndUnitMove(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            SquareDisplayBoardUc grid = mMap1;
            Utility.Busy.ClearBusy("EndUnitMove");

            if (!AirBurstSupport.PullArgsQ_Sq(wa.OtherArg1, out int queueNumber,
                wa.OtherArg2, out Square saveSquare, out string err))
	        {
                aNextStates.Clear();
                ResultBox.ShowError("EndUnitMove: failed to get args: "
                    + err, null);
                return false;
            }

            SpyItem unit = wa.OtherArg3 as SpyItem;

            if (WaitStateQueue.GetSubQueueNumber(queueNumber) < 0)
            { 
                logger.Error("EndUnitMove: queue overflowed");
                return false;
            }

            //Remove the line with the moving man
            grid.RemoveImage("moving1");

            //Place unit within square
            mMasterController.mSelectedUnit = unit;
            // The unit is placed through the controller's selected-unit field, which is cleared
            // again right after.
            saveSquare.Spies.TheListValue.Add(mMasterController.mSelectedUnit);
            mMasterController.mSelectedUnit.Specialty
                = SpyItem.MissionType.NONE;

            mMasterController.mSelectedSquare = null;
            mMasterController.mSelectedUnit = null;

            DoInfluenceOwnership();
            mMasterController.RedrawAllSquares(scroll1.map1);
            mIgnoreEvents = false;
            if (unit.IsHumanPlayer())
            {
                mMasterController.EstimateProdUpdateLabels();
            }

            return false;
        }

        /// <summary>
        /// Queues one Battle1Seq per attack recorded this turn, then ClearBattles to empty the list
        /// after they have run. With no attacks nothing is queued. A bad queue number, an
        /// overflowing sub-queue or a missing display only logs and continues.
        /// </summary>
        private bool QueueBattles(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);
            if (queueNumber < 0)
            {
                logger.Error("QueueBattles: failed to get args");
                return false;
            }
            int subQueueNumber = WaitStateQueue.GetSubQueueNumber(queueNumber);
            if (subQueueNumber < 0)
            {
                logger.Error("QueueBattles: queue overflowed");
                return false;
            }

            if (!(wa.OtherArg2 is SquareDisplayBoardUc grid))
            {
                logger.Error("QueueBattles: do display device");
                return false;
            }

            aNextStates.ClearQueue(subQueueNumber);

            if (Utility.Work.Board.AttacksThisTurnL.GetCount() < 1)
            {
                return false;
            }

            foreach (object battle in Utility.Work.Board.AttacksThisTurnL)
            {
                aNextStates.AddQueue(subQueueNumber, 
                    new WaitStateWithArg(Utility.WaitState.Battle1Seq,
                        subQueueNumber, battle, grid)
                    );
            }

            //this queue
            aNextStates.AddQueue(subQueueNumber, 
                new WaitStateWithArg(Utility.WaitState.ClearBattles)
                );

            return false;
        }

        private bool ClearBattles(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            Utility.Work.Board.AttacksThisTurnL.Clear();
            return false;
        }

        /// <summary>
        /// Resolves one battle at the square of its first defender coordinate, where Item1 is the
        /// row and Item2 the column.
        /// </summary>
        private bool Battle1Sequence(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            int queueNumber = WaitStateQueue.GetQueueNumber(wa.OtherArg1);

            if (!(wa.OtherArg2 is BattleItem bItem))
            {
                aNextStates.Clear();
                ResultBox.ShowError("Battle1Sequence: BattleItem not set", null);
                return false;
            }

            MyTupleIntInt dPt = bItem.GetRcs(BattleItem.RequestType.DEFENDER)[0];

            if (!(wa.OtherArg3 is SquareDisplayBoardUc grid))
            {
                aNextStates.Clear();
                ResultBox.ShowError("Battle1Sequence: no display device", null);
                return false;
            }

            if (!WaitStateQueue.IsValidQueueNumber(queueNumber))
            {
                aNextStates.Clear();
                ResultBox.ShowError("Battle1Sequence: QueueNumber not set", null);
                return false;
            }

            //You are trying to get this square again because bItem would have to have 
            //its save squares swapped with their squares. This complicates other aspects.

            Square dSq = Utility.Work.Board.GetSquare(dPt.Item1, dPt.Item2); 
            mAirBurstSupport.Battle1Sequence(queueNumber, dSq, aNextStates, grid);
            return true;
        }

        /// <summary>
        /// Puts StartTurnEntry and OrdFin into queue 2 and continues the chain from here. OtherArg2
        /// carries the display. EndGameCheck also writes to queue 2.
        /// </summary>
        private bool StartTurnSequence(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (!(wa.OtherArg2 is SquareDisplayBoardUc grid))
            {
                ResultBox.ShowError("StartTurnSequence: No display device", null);
                return false;
            }

            int queueNumber = 2;
            WaitStateWithArgList wsaL = new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.StartTurnEntry, grid),
                new WaitStateWithArg(Utility.WaitState.OrdFin)
                );

            aNextStates.ReplaceQueue(queueNumber, wsaL);
            HandleWaitState(aNextStates);

            return true;
        }

        /// <summary>
        /// Drives the chain. The first item moves to the completed list and the handler runs with
        /// it. On false, HandleWaitState is called again at once. On true, this call does not
        /// continue, leaving that to whatever the handler started. With no item left, an error is
        /// shown and the chain stops.
        /// </summary>
        private void WaitPopper(Func<WaitStateWithArg, WaitStateQueue, bool> aFunc,
            WaitStateQueue aArg1)
        {
            WaitStateWithArg wsa = aArg1.MoveFirstItemToCompleted();
            if (wsa == null)
            {
                ResultBox.ShowError(aFunc.GetType().Name + 
                    ": No current item", null);
                return;
            }
            if (!aFunc(wsa, aArg1))
            {
                HandleWaitState(aArg1);
            }
        }

        /// <summary>
        /// Redraws the whole board on the display passed in OtherArg1.
        /// </summary>
        private bool RedrawBattleSquares(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            SquareDisplayBoardUc grid = wa.OtherArg1 as SquareDisplayBoardUc;
            mMasterController.RedrawAllSquares(grid);
            return false;
        }

        /// <summary>
        /// One-time setup when the window loads. The start cover shows and the command panel hides,
        /// settings are restored when needed, the legend starts at Ownership, and the zoom images
        /// are loaded. NewGame later reads the zoom level from those images, so this has to run
        /// before any game starts.
        /// </summary>
        private void LoadedAction()
        {
            logger.Info("MainWindowSupport.LoadedAction: start");
            LastButtonUp = DateTime.Now;
            cover.Visibility = Visibility.Visible;
            cmdPanel.Visibility = Visibility.Hidden;
            Utility.mAllSettings.RestoreSettingsIfNeeded();
            mMapLegend.CurrentLegend = MapLegend.LegendType.Ownership;
            SetMapLegendButtonText();
            LoadZoomImages();
            mMasterController.mSelectedUnit = null;
            mMasterController.mSelectedSquare = null;
            WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Updates the help lines for the hex under the pointer. SelectedObject holds a
        /// CoordUnitCombo whose point has the column in X and the row in Y. No combo, no point, or
        /// a point off the board clears both lines. The ignore flag is held for the duration and
        /// cleared again on each return path.
        /// </summary>
        private void SdMouseMoveAction(object arg1)
        {
            mIgnoreEvents = true;
            CoordUnitCombo combo = arg1 as CoordUnitCombo;
            if (combo == null || !combo.SelectedPoint.HasValue)
            {
                mHelpLine1 = "";
                mHelpLine2 = "";
                UpdateHelpLines();
                mIgnoreEvents = false;
                return;
            }

            int row = combo.SelectedPoint.Value.Y;
            int col = combo.SelectedPoint.Value.X;
            Square sq = Utility.Work.Board.GetSquare(row, col);
            if (sq == null)
            {
                logger.Info("SdMouseMoveAction:1: SetFromBoardPos failed, setting help1 to ''");
                mHelpLine1 = "";
                mHelpLine2 = "";
                UpdateHelpLines();
                mIgnoreEvents = false;
                return;
            }

            SetUpdateHelpLines(sq, combo.Unit);
            mIgnoreEvents = false;
        }

        /// <summary>
        /// Also the callback given to MasterController. A null square clears both lines.
        /// </summary>
        private void SetUpdateHelpLines(Square sq, SpyItem aUnit)
        {
            string line1 = "";
            string line2 = "";
            if (sq != null)
            {
                sq.SetHelpLines(aUnit, ref line1, ref line2);
            }
            mHelpLine1 = line1;
            mHelpLine2 = line2;
            UpdateHelpLines();
        }

        /// <summary>
        /// Ownership is rebuilt from scratch. Every square with units goes to the side of its first
        /// unit, its dwelling with it (so entering an empty dwelling captures it and its flag
        /// changes), populated squares spread influence, and influence then reassigns ownership.
        /// Border flags depend on the final ownership, so they come last.
        /// </summary>
        public void DoInfluenceOwnership()
        {
            Utility.Work.Board.ClearInfluence();
            foreach (Square sq in Utility.Work.Board.GetUnitSquares())
            {
                // Spies[0] is the first unit, so a stack takes the side of whichever unit is
                // listed first.
                sq.SetOwner(sq.Spies[0].SideValue);
            }
            foreach (Square sq in Utility.Work.Board.GetPopulatedSquares())
            {
                Utility.Work.Board.InfluenceSurroundingArea(sq);
            }
            Utility.Work.Board.ChangeOwnershipByInfluence();
            SetBorderFlags();
        }

        /// <summary>
        /// An owned square is marked as a border when AdjacentHexesOwnedByUs, called with all three
        /// options true, returns false. Unowned squares are never borders.
        /// </summary>
        private void SetBorderFlags()
        {
            foreach (Square sq in Utility.Work.Board.GetAllSquares())
            {
                if (sq.Owner == Utility.Side.UNKNOWN)
                {
                    sq.IsBorder = false;
                }
                else if (Utility.Work.Board.AdjacentHexesOwnedByUs(sq, true, true, true))
                {
                    sq.IsBorder = false;
                }
                else
                {
                    sq.IsBorder = true;
                }
            }
        }

        /// <summary>
        /// Runs production for the human side's dwellings only. With COMMERCIAL research, half the
        /// science points, rounded down, become trade and science resets to 0: 45 science adds 22
        /// trade. The labels are refreshed last.
        /// </summary>
        public void DoProduction()
        {
            logger.Info("MainWindowSupport.DoProduction: start");
            PlayerItem humanPl = Utility.Work.mAlliances.GetHumanPlayer();
            foreach (Square town in Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == humanPl.SideValue))
            {
                town.Town.DoProduction(town, humanPl);
            }

            if (humanPl.CurrentResearch?.TechTypeValue == TechDefItem.TechType.COMMERCIAL)
            {
                humanPl.TradeAmt += humanPl.ScienceAmt / 2;
                humanPl.ScienceAmt = 0;
            }
            mMasterController.EstimateProdUpdateLabels();
        }

        private string CreateFoodToolTip(int foodAmt, int foodprodtotal)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Current food stock is " + foodAmt.ToString() + ".");
            sb.AppendLine("");
            sb.AppendLine("  After deducting for consumption, the dwellings will add " + foodprodtotal.ToString());
            sb.AppendLine("  to next turn's amount.  ");
            return sb.ToString();
        }

        /// <summary>
        /// The commercial note appears when research is unset or is COMMERCIAL.
        /// </summary>
        private string CreateTradeToolTip(int aTradeAmt, int aTradeProdTotal)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Current money is " + aTradeAmt.ToString() + ".");
            sb.AppendLine("");
            sb.AppendLine("  After deducting for maintenance, the dwellings will add " + aTradeProdTotal.ToString());
            sb.AppendLine("  to next turn's amount.  ");
            TechDefItem research = Utility.Work.mAlliances.GetHumanPlayer().CurrentResearch;
            if (research == null || research.TechTypeValue == TechDefItem.TechType.COMMERCIAL)
            {
                sb.AppendLine("");
                sb.AppendLine("  Commercial research will add 1/2 research points to trade amount.");
            }
            return sb.ToString();
        }

        private string CreateScienceToolTip(int aResearchAmt, int aResearchProdTotal)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Current research points are " + aResearchAmt.ToString() + ".");
            sb.AppendLine("");
            sb.AppendLine("  Dwellings will add " + aResearchProdTotal.ToString() + " to next turn's amount.  ");
            sb.AppendLine("");
            TechDefItem research = Utility.Work.mAlliances.GetHumanPlayer().CurrentResearch;
            if (research == null || research.TechTypeValue == TechDefItem.TechType.COMMERCIAL)
            {
                sb.AppendLine("  Commercial research will add to trade amount.");
            }
            else
            {
                sb.AppendLine("  This will be added to " + research.DescValue + ".");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a change as "(+ 5)" in bold dark green, "(- 3)" in bold red, or "(+ 0)" in plain
        /// black.
        /// </summary>
        private Run ColoredAdj(int aAmt)
        {
            Run run = new Run("(" + (aAmt >= 0 ? "+ " + aAmt.ToString()
                : "- " + Math.Abs(aAmt).ToString()) + ")");
            if (aAmt > 0)
            {
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.DarkGreen;
            }
            else if (aAmt < 0)
            {
                run.FontWeight = FontWeights.Bold;
                run.Foreground = Brushes.Red;
            }
            else
            {
                run.Foreground = Brushes.Black;
            }
            return run;
        }

        /// <summary>
        /// A non-string argument is reported as an error. A failed or cancelled NewGame leaves the
        /// window as it was, and a successful one shows the in-game menu and starts the first turn.
        /// </summary>
        private void MenuGameAction(object arg1)
        {
            logger.Info("MainWindowSupport.MenuGameAction: start");
            string scenario = arg1 as string;
            if (scenario == null)
            {
                ResultBox.ShowError("Unidentified scenario", null);
                return;
            }

            if (!NewGame(scenario))
            {
                return;
            }

            WindowState = WindowState.Maximized;
            SetIngameMenu(true);
            StartTurn();
        }

        /// <summary>
        /// Begins the human turn. The human side becomes current, and the Orcanomics board produces
        /// first when that mode is on. Then a new queue holding a single EitherTurnSeq for the
        /// human side on queue 0 is run.
        /// </summary>
        private void StartTurn()
        {
            logger.Info("MainWindowSupport.StartTurn: start");
            int queueNumber = 0;
            Utility.Side humanSide = Utility.Work.mAlliances.GetHumanSide().GetValueOrDefault();
            Utility.Work.mAlliances.SetCurrentSide(humanSide);

            if (Utility.Work.IsOrcanomics)
            {
                Utility.Work.Board.ProduceOrcanomics();
            }

            WaitStateQueue wsq = new WaitStateQueue(new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.EitherTurnSeq,
                    queueNumber, humanSide, scroll1.map1)));
            HandleWaitState(wsq);
        }

        /// <summary>
        /// Gives every unit of the side full move points and sets its morale loss points to the
        /// start suppression for the player's morale key.
        /// </summary>
        public void ResetMovementToFull(Utility.Side aSide)
        {
            PlayerItem pl = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            int suppression = Utility.mAllSettings.GetPlayerStartSuppression(pl.MoraleKey);
            foreach (SpyItem unit in Utility.Work.Board.GetAllUnits().FindAll(x => x.SideValue == aSide))
            {
                unit.MovePoints = unit.MaxMovePoints;
                unit.MoraleLossPoints = suppression;
            }
        }

        /// <summary>
        /// Calls PromoteUnit on every unit of the side.
        /// </summary>
        private void PromoteUnits(Utility.Side aSide)
        {
            foreach (SpyItem unit in Utility.Work.Board.GetAllUnits().FindAll(x => x.SideValue == aSide))
            {
                unit.PromoteUnit();
            }
        }

        /// <summary>
        /// After reading the save, the earlier game's selection is cleared and the view is rebuilt
        /// in the same order as a new game. Units are rebound to the canvas, influence is
        /// recomputed, and only then is the board redrawn. The current side is set to the human.
        /// </summary>
        private void LoadGameAction(object arg1)
        {
            logger.Info("MainWindowSupport.LoadGameAction: start");
            // A missing or unreadable save beeps and reports the problem before any display state
            // is changed.
            if (!File.Exists(SaveFileName))
            {
                Utility.SoundManager.StartSound("Beep");
                ResultBox.ShowError("No 'Scenarios\\save.xml' file to read in", null);
                return;
            }

            if (!Utility.Work.ReadFile(SaveFileName, false))
            {
                Utility.SoundManager.StartSound("Beep");
                ResultBox.ShowError("LoadGameAction: Read Scenarios\\save.xml failed", null);
                return;
            }

            mMasterController.IndividuallyUnselectUnits();
            cover.Visibility = Visibility.Hidden;
            turnValue.Content = Utility.Work.mTurn;
            ZoomLabelVisible(true);
            mMap1.ZoomLevel = 4;
            mMap1.UpperLeftPosition.LoadOffsets(7, 4, mMap1.ActualWidth, this.ActualHeight,
                mMap1.HexWidth, mMap1.HexHeight, mMap1.GetHexCenterPoint, mMap1.ZoomLevel);
            AssignImagesToAllTroops(mMap1.gc);
            UpdateHelpLines();
            // Influence lists are rebuilt before ownership is recomputed, the same order a new
            // game uses.
            Utility.Work.Board.CreateInfluenceLists();
            DoInfluenceOwnership();
            mMasterController.EstimateProdUpdateLabels();
            mMapLegend.CurrentLegend = MapLegend.LegendType.Ownership;
            SetMapLegendButtonText();
            mMasterController.RedrawAllSquares(scroll1.map1);
            mHumanPlayer = Utility.Work.mAlliances.GetHumanPlayer();
            cmdPanel.Visibility = Visibility.Visible;
            WindowState = WindowState.Maximized;
            SetIngameMenu(true);
            zoomValue.Content = Utility.ZoomImageCpx.ZoomLevel;
            Utility.Work.mAlliances.SetCurrentSide(
                Utility.Work.mAlliances.GetHumanSide().GetValueOrDefault());
            UpdateCommandMenu(mIgnoreEvents);
        }

        /// <summary>
        /// The cost is cost per hit point times hit points: 5 per point for 4 points takes 20
        /// trade. Hit points and morale loss points both rise by the repaired amount, and the
        /// unit's move points drop to 0.
        /// </summary>
        private void RepairUnit(SpyItem si, int costPerHp, int hpToRepair)
        {
            Utility.Work.mAlliances.GetHumanPlayer().TradeAmt -= costPerHp * hpToRepair;
            si.MoraleLossPoints += hpToRepair;
            si.HitPoints += hpToRepair;
            si.MovePoints = 0;
        }

        /// <summary>
        /// The button names the legend the next click selects, across three lines.
        /// </summary>
        public void SetMapLegendButtonText()
        {
            MapLegend.LegendTypeToButtonLines(mMapLegend.GetNextLegendType(),
                out string line1, out string line2, out string line3);
            legline1.Content = line1;
            legline2.Content = line2;
            legline3.Content = line3;
        }

        /// <summary>
        /// Writes the game to the single save path and reports success or failure.
        /// </summary>
        private void SaveGameAction(object arg1)
        {
            logger.Info("MainWindowSupport.SaveGameAction: start");
            if (!Utility.Work.WriteFile(SaveFileName))
            {
                Utility.SoundManager.StartSound("Beep");
                ResultBox.ShowError("saveGame_Click: Write save.xml failed", null);
                return;
            }
            ResultBox.Show("Success", "Game saved successfully", null, false,
                ResultBox.CenterState.NONE, System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Ends the human turn. The selection is cleared and the computer sides for this turn are
        /// captured. Then one queue runs battles, an end-of-game check, the computer turns and the
        /// setup of the next turn, in that order, all on queue 0.
        /// </summary>
        private void EndTurnActions()
        {
            logger.Info("MainWindowSupport.EndTurnActions: start");
            mMasterController.IndividuallyUnselectUnits();
            Utility.Work.ComputerPlayersThisTurnL = Utility.Work.mAlliances.GetComputerSides();

            int queueNumber = 0;
            WaitStateQueue wsq = new WaitStateQueue(new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.QueueBattles, queueNumber, mMap1),
                new WaitStateWithArg(Utility.WaitState.EndGameCheck, mMap1),
                new WaitStateWithArg(Utility.WaitState.QueueComputerTurns, queueNumber, mMap1),
                new WaitStateWithArg(Utility.WaitState.BeginSetup, queueNumber, mMap1)));
            HandleWaitState(wsq);
        }

        /// <summary>
        /// When the board reports an ending, queue 2 is replaced with EndGameList, the in-game menu
        /// and zoom labels are hidden, and the chain continues from here, so true is returned.
        /// Otherwise false lets the next queued state run. EndGameList reads the ending details
        /// again itself.
        /// </summary>
        private bool EndGameCheck(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            SquareDisplayBoardUc grid = wa.OtherArg1 as SquareDisplayBoardUc;
            if (grid == null)
            {
                ResultBox.ShowError("EndGameCheck: no display device", null);
                return false;
            }

            VictoryCondition.GameEndType conditionEnding = default;
            string reason = default;
            List<ResultLine> strLAnnounce = default;
            if (Utility.Work.Board.IsGameEnding(Utility.Work.mAlliances.GetHumanSide().GetValueOrDefault(),
                out conditionEnding, out strLAnnounce, out reason))
            {
                mIgnoreEvents = false;
                WaitStateWithArgList wsaL = new WaitStateWithArgList(
                    new WaitStateWithArg(Utility.WaitState.EndGameList, grid));
                aNextStates.ReplaceQueue(2, wsaL);
                SetIngameMenu(false);
                ZoomLabelVisible(false);
                HandleWaitState(aNextStates);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the repair button only when a human player exists, it is that player's turn,
        /// events are accepted, and no repair has been made this turn.
        /// </summary>
        public void UpdateCommandMenu(bool aIgnoreEvents)
        {
            Utility.Side curSide = Utility.Work.mAlliances.GetCurrentSide();
            PlayerItem human = Utility.Work.mAlliances.GetHumanPlayer();
            if (human == null)
            {
                repairUnit.IsEnabled = false;
                return;
            }

            if (curSide != human.SideValue || aIgnoreEvents || human.RepairedUnit)
            {
                repairUnit.IsEnabled = false;
                return;
            }
            repairUnit.IsEnabled = true;
        }

        /// <summary>
        /// Assigns label content only when the text differs, so unchanged lines cause no update.
        /// </summary>
        private void UpdateHelpLines()
        {
            if (mHelpLine1 != help1Lbl.Content.ToString())
            {
                help1Lbl.Content = mHelpLine1;
            }
            if (mHelpLine2 != help2Lbl.Content.ToString())
            {
                help2Lbl.Content = mHelpLine2;
            }
        }
        #endregion private methods
    }
}
