/*
 * Models one dwelling on the hex board: its row and column, owner, population, six buildings and a
 * queue of build orders. Each turn DoGathering adds industry to IndSaved and pays trade, science
 * and food to the owning player, and DoProduction changes population and spends IndSaved on the
 * head of BuildQueue through BuildTopItem, which either places a unit or raises a building level.
 * Every production figure follows one pattern: a land score from GetDesirabilityScore, scaled by
 * Population/100, plus a fixed amount for the town type, plus a building-level bonus, minus
 * upkeep, returned together with explanatory text for tooltips. Town type is never stored;
 * GetTownType derives it from the government building level and population. In Orcanomics mode,
 * CollectOrcaResources consumes goods stored near the dwelling and sets ProductionSubsisted and
 * ProductionGrowing, which GetOrcaNewPop later reads to grow or shrink the population. Most rules
 * read shared state from Work and Utility.mAllSettings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using static OrcConquestLib.Utility;
using NLog;
using System.Windows.Documents;
using System.Windows.Media;
using static OrcConquestLib.BuildQueueCommand;
using HexLib;
using System.Linq;
using System.Windows.Shapes;
using System.Windows;
using WpfGameLib;

namespace OrcConquestLib
{
    /// <summary>
    /// A dwelling's economy and its build queue. Positions, tech state, settings and the board are
    /// all reached through the shared Work and Utility objects, so instances are only meaningful
    /// once a game board and alliances exist.
    /// </summary>
    public class TownItem
    {
        #region Enums
        /// <summary>
        /// Summary of the last Orcanomics collection, computed by GetProdReportLevel: REPORT when
        /// growth goods were consumed, WARNING when only sustenance goods were, and PROBLEM
        /// otherwise.
        /// </summary>
        public enum ProdReportLevel { REPORT, WARNING, PROBLEM }
        /// <summary>
        /// The numeric order matters: ChooseBestAvailable* compare types with &gt;=, so VILLAGE
        /// &lt; TOWN &lt; CITY &lt; METROPOLIS, and RUINS and OBJECTIVE rank below them all.
        /// IsRuins and IsObjective compare the government level directly with these values, so for
        /// those two the level and the enum value coincide.
        /// </summary>
        public enum TownType { OBJECTIVE = -2, RUINS = -1, NONE = 0, VILLAGE = 1, TOWN = 2, CITY = 3, METROPOLIS = 4 }
        #endregion

        #region Constants
        #region QueueConstants
        /// <summary>
        /// Pairs of an image id and a WPF pack URI pointing at a resource compiled into the
        /// application, one pair per dwelling kind, with a generic variant of each.
        /// </summary>
        public const string OBJECTIVE_ID_STR = "objective";
        public const string OBJECTIVE_URI = "pack://application:,,,/Images/objective.png";
        public const string GEN_OBJECTIVE_ID_STR = "genericObjective";
        public const string GEN_OBJECTIVE_URI = "pack://application:,,,/Images/genericObjective.png";
        public const string RUINS_ID_STR = "ruins";
        public const string RUINS_URI = "pack://application:,,,/Images/ruins_100.png";
        public const string VILL_ID_STR = "vill0";
        public const string VILL_URI = "pack://application:,,,/Images/vill0_100.png";
        public const string TOWN_ID_STR = "town0";
        public const string TOWN_URI = "pack://application:,,,/Images/town0_100.png";
        public const string CITY_ID_STR = "city0";
        public const string CITY_URI = "pack://application:,,,/Images/city0_100.png";
        public const string METROPOLIS_ID_STR = "metropolis";
        public const string METROPOLIS_URI = "pack://application:,,,/Images/metropolis_100.png";
        public const string GEN_RUINS_ID_STR = "genericRuins";
        public const string GEN_RUINS_URI = "pack://application:,,,/Images/genericRuins_100.png";
        public const string GEN_VILL_ID_STR = "genericVill0";
        public const string GEN_VILL_URI = "pack://application:,,,/Images/genericVill0_100.png";
        public const string GEN_TOWN_ID_STR = "genericTown0";
        public const string GEN_TOWN_URI = "pack://application:,,,/Images/genericTown0_100.png";
        public const string GEN_CITY_ID_STR = "genericCity0";
        public const string GEN_CITY_URI = "pack://application:,,,/Images/genericCity0_100.png";
        public const string GEN_METROPOLIS_ID_STR = "genericMetropolis";
        public const string GEN_METROPOLIS_URI = "pack://application:,,,/Images/genericMetropolis_100.png";

        /// <summary>
        /// Costs in industry points for each kind of unit.
        /// </summary>
        public const int COST_WORKER = 50;
        public const int COST_LIGHT_INF = 50;
        public const int COST_MED_INF = 100;
        public const int COST_HVY_INF = 150;
        public const int COST_GRD_INF = 160;
        public const int COST_LIGHT_ARCHER = 70;
        public const int COST_MED_ARCHER = 110;
        public const int COST_HVY_ARCHER = 150;
        public const int COST_LIGHT_CAVALRY = 100;
        public const int COST_MED_CAVALRY = 150;
        public const int COST_HVY_CAVALRY = 200;
        /// <summary>
        /// Building upgrades cost 20 plus 20 per level, the same rule GetBuildingCost applies;
        /// going to level 3 costs 20 + 20 * 3 = 80.
        /// </summary>
        public const int COST_IND1 = 20;
        public const int COST_IND_INCR = 20;
        /// <summary>
        /// Fixed costs for the three government upgrade steps.
        /// </summary>
        public const int COST_GOV1 = 150;
        public const int COST_GOV2 = 300;
        public const int COST_GOV3 = 450;

        /// <summary>
        /// These exact texts are command names: UpgradeBuilding switches on them, and
        /// BuildUnitBuilding sends any name that does not parse as a unit to UpgradeBuilding, so
        /// changing a text without changing its case label breaks the upgrade.
        /// </summary>
        public const string BLD_UPGRADE_SCIENCE = "Upgrade Science Building";
        public const string BLD_UPGRADE_TRADE = "Upgrade Trade Building";
        public const string BLD_UPGRADE_INDUSTRY = "Upgrade Industry Building";
        public const string BLD_UPGRADE_FOOD = "Upgrade Food Building";
        public const string BLD_UPGRADE_GOV = "Upgrade Government Building";
        /// <summary>
        /// Population cap. GetNewPop never picks more than this and growth goods are refused at it,
        /// but GetOrcaNewPop keeps adding 5 while Population is below MAX_POP + 10, so from 128 it
        /// reaches 133 and then stops.
        /// </summary>
        public const int MAX_POP = 120;
        #endregion
        #region Properties
        #region Private Properties
        /// <summary>
        /// Backing field for Owner; write through the property so that the buildings follow.
        /// </summary>
        private Side _Owner;
        #endregion
        #region Public Properties
        #endregion
        #endregion

        #endregion

        #region Private Fields
        /// <summary>
        /// NLog logger used to report commands that cannot be carried out.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region Public Fields
        /// <summary>
        /// Board row and column of the dwelling; every board lookup here goes through
        /// Work.Board.GetSquare(R, C).
        /// </summary>
        public int R { get; set; }
        public int C { get; set; }
        /// <summary>
        /// Industry points carried between turns. DoGathering adds this turn's industry,
        /// BuildTopItem spends it on the queue head and writes back what is left, and when the
        /// queue is empty DoGathering first pays it out as trade and then sets it to 0.
        /// </summary>
        public int IndSaved { get; set; }
        /// <summary>
        /// Level is derived from population by ToPopLvl; SetPopulation replaces this object rather
        /// than changing its level.
        /// </summary>
        public TownBuildingItem PopBuilding;
        public TownBuildingItem FoodBuilding;
        public TownBuildingItem IndBuilding;
        public TownBuildingItem TradeBuilding;
        public TownBuildingItem ScienceBuilding;
        public TownBuildingItem GovernmentBuilding;
        /// <summary>
        /// Written by CollectOrcaResources and read through GetProdReportLevel. Both start true, so
        /// a new dwelling reports REPORT until its first collection.
        /// </summary>
        public bool ProductionSubsisted;
        public bool ProductionGrowing;

        #endregion

        #region Properties
        /// <summary>
        /// Changing the owner also changes the owner of every building that exists at the time.
        /// </summary>
        public Side Owner
        {
            get => _Owner; set
            {
                _Owner = value;
                // The null checks are needed because the default constructor assigns Owner before
                // any building has been created.
                if (PopBuilding != null)
                {
                    PopBuilding.Owner = value;
                }
                if (FoodBuilding != null)
                {
                    FoodBuilding.Owner = value;
                }
                if (IndBuilding != null)
                {
                    IndBuilding.Owner = value;
                }
                if (TradeBuilding != null)
                {
                    TradeBuilding.Owner = value;
                }
                if (ScienceBuilding != null)
                {
                    ScienceBuilding.Owner = value;
                }
                if (GovernmentBuilding != null)
                {
                    GovernmentBuilding.Owner = value;
                }

            }
        }
        /// <summary>
        /// Thresholds of 30, 60 and 90 split population into pop levels and town types; see
        /// ToPopLvl and PopToTownType.
        /// </summary>
        public int Population { get; set; }
        public int TradeProduction { get; set; }
        public int FoodProduction { get; set; }
        public int IndProduction { get; set; }
        public int ScienceProduction { get; set; }
        /// <summary>
        /// Explanation left by the last CollectOrcaResources call: empty on success, or a "Cannot
        /// subsist!" or "Cannot grow!" line followed by the missing goods.
        /// </summary>
        public string Errmsg { get; set; } = string.Empty;

        /// <summary>
        /// Pending build orders; only the entry at index 0 receives industry, and an entry is
        /// removed only when finished or when it is null.
        /// </summary>
        public List<BuildQueueCommand> BuildQueue { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Blank dwelling at row 0, column 0 with no population and every building at level 0,
        /// owned by Side.UNKNOWN.
        /// </summary>
        public TownItem()
        {
            R = 0;
            C = 0;
            Owner = Side.UNKNOWN;
            IndSaved = 0;
            Population = 0;
            TradeProduction = 0;
            FoodProduction = 0;
            IndProduction = 0;
            ScienceProduction = 0;
            ProductionSubsisted = true;
            ProductionGrowing = true;
            Errmsg = string.Empty;

            // Buildings are made after R, C and Owner are set so that each one is created with
            // those values.
            PopBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.POP);
            FoodBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.FOOD);
            IndBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.INDUSTRY);
            TradeBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.TRADE);
            ScienceBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.SCIENCE);
            GovernmentBuilding = new TownBuildingItem(R, C, Owner, 0, TownBuildingItem.BuildingType.GOVERNMENT);
            BuildQueue = new List<BuildQueueCommand>();
        }

        /// <summary>
        /// Builds a dwelling with given building levels. The population building's level comes from
        /// aPop, so aPop 45 gives pop level 1 and aPop 95 gives level 3.
        /// </summary>
        public TownItem(int aR, int aC, Side aOwner, int aPop, int aFoodLvl,
            int aIndLvl, int aTradeLvl, int aSciLvl, int aGovLvl)
        {
            R = aR;
            C = aC;
            Population = aPop;
            Owner = aOwner;
            TradeProduction = 0;
            FoodProduction = 0;
            IndProduction = 0;
            ScienceProduction = 0;
            IndSaved = 0;
            ProductionSubsisted = true;
            ProductionGrowing = true;
            Errmsg = string.Empty;

            PopBuilding = new TownBuildingItem(R, C, Owner, ToPopLvl(aPop), TownBuildingItem.BuildingType.POP);
            FoodBuilding = new TownBuildingItem(R, C, Owner, aFoodLvl, TownBuildingItem.BuildingType.FOOD);
            IndBuilding = new TownBuildingItem(R, C, Owner, aIndLvl, TownBuildingItem.BuildingType.INDUSTRY);
            TradeBuilding = new TownBuildingItem(R, C, Owner, aTradeLvl, TownBuildingItem.BuildingType.TRADE);
            ScienceBuilding = new TownBuildingItem(R, C, Owner, aSciLvl, TownBuildingItem.BuildingType.SCIENCE);
            GovernmentBuilding = new TownBuildingItem(R, C, Owner, aGovLvl, TownBuildingItem.BuildingType.GOVERNMENT);
            BuildQueue = new List<BuildQueueCommand>();
        }
        #endregion

        #region Food
        /// <summary>
        /// Puts the food explanation in aToolTipS and appends the net food value to the text block,
        /// black when positive and red when zero or negative.
        /// </summary>
        public void GetFoodProductionString(int aBaseFood, out string aToolTipS, TextBlock aTextBlock1)
        {
            string s;
            int i = GetFoodProduction(aBaseFood, out s, out _, out _, out _);
            aToolTipS = s;
            AddColoredRun(aTextBlock1, i);
        }

        #endregion

        #region Production Methods
        /// <summary>
        /// Adds the AI's chosen order to the queue. ChooseBuild can return null, which is appended
        /// as is; BuildTopItem drops a null head entry when it reaches it.
        /// </summary>
        public void DoBuildOrders(Square tsquare, Side aHumanSide)
        {
            BuildQueueCommand cmd = ChooseBuild();
            BuildQueue.Add(cmd);
        }

        /// <summary>
        /// Picks one order for an AI owner. It returns null when the owner has no player, when that
        /// player's AI is STAGNANT or NONE, or when nothing can be built. Each eligible option gets
        /// a random score from 0 to 99; the unit option gets 30 less, from -30 to 69. The list is
        /// sorted ascending and the first entry is taken, so the lowest score wins and the -30
        /// makes a unit the likeliest pick.
        /// </summary>
        public BuildQueueCommand ChooseBuild()
        {
            List<Tuple<BuildQueueCommand, int>> rankCmd = new List<Tuple<BuildQueueCommand, int>>();
            PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(Owner);
            if (alPl == null ||
                alPl.Ai == PlayerItem.AiType.STAGNANT ||
                alPl.Ai == PlayerItem.AiType.NONE)
            {
                return null;
            }

            // A MaxUnits of zero or less means there is no unit cap; with MaxUnits 10 and CurUnits
            // 10 no further unit is offered.
            bool noMoreUnitsNeeded = (alPl.MaxUnits > 0 && alPl.CurUnits >= alPl.MaxUnits);
            if (CanBuildFood())
            {
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildFoodBuildingCommand(), rnd.Next(100)));
            }
            if (CanBuildIndustry())
            {
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildIndustryBuildingCommand(), rnd.Next(100)));
            }
            if (CanBuildTrade())
            {
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildTradeBuildingCommand(), rnd.Next(100)));
            }
            if (CanBuildScience())
            {
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildScienceBuildingCommand(), rnd.Next(100)));
            }
            if (CanBuildGovernment())
            {
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildGovernmentBuildingCommand(), rnd.Next(100)));
            }
            // A unit is offered only when the government level is non-negative, the unit cap is
            // not reached and the dwelling's square holds fewer than four units.
            if (CanBuildUnit() && !noMoreUnitsNeeded && HasRoomForUnit())
            {
                SpyItem.UnitType uType = ChooseBestAvailableUnit(Owner);
                rankCmd.Add(new Tuple<BuildQueueCommand, int>(BuildUnitCommand(Owner, uType), rnd.Next(100) - 30));
            }

            if (rankCmd.Count < 1)
            {
                return null;
            }

            // Ascending sort, so index 0 holds the lowest score.
            rankCmd.Sort(ScoreCompare);
            BuildQueueCommand retval = rankCmd[0].Item1;
            return retval;
        }

        /// <summary>
        /// Picks a unit kind for a new unit. The best cavalry and the best archer are candidates
        /// when the dwelling allows them, and the best infantry is always a candidate, so the list
        /// is never empty. Each gets a random 0 to 99 and infantry gets 10 more. ChoiceSort orders
        /// them highest first, so the highest score wins and infantry is favored.
        /// </summary>
        private SpyItem.UnitType ChooseBestAvailableUnit(Side aSide)
        {
            SpyItem.UnitType? retval;
            SpyItem.UnitType? bestCav = ChooseBestAvailableCavalry(aSide);
            SpyItem.UnitType? bestArch = ChooseBestAvailableArcher(aSide);
            SpyItem.UnitType bestInf = ChooseBestAvailableInfantry(aSide);
            List<Tuple<int, SpyItem.UnitType>> choices = new List<Tuple<int, SpyItem.UnitType>>();
            if (bestCav != null)
            {
                choices.Add(new Tuple<int, SpyItem.UnitType>(rnd.Next(100), bestCav.Value));
            }
            if (bestArch != null)
            {
                choices.Add(new Tuple<int, SpyItem.UnitType>(rnd.Next(100), bestArch.Value));
            }
            choices.Add(new Tuple<int, SpyItem.UnitType>(rnd.Next(100) + 10, bestInf));
            choices.Sort(ChoiceSort);
            retval = (SpyItem.UnitType?)choices[0].Item2;
            return retval.Value;
        }

        /// <summary>
        /// Descending order by score, the opposite of ScoreCompare.
        /// </summary>
        private int ChoiceSort(Tuple<int, SpyItem.UnitType> x, Tuple<int, SpyItem.UnitType> y)
        {
            return y.Item1.CompareTo(x.Item1);
        }

        /// <summary>
        /// Tries heavy, then medium, then light cavalry and returns the first one allowed. Heavy
        /// and medium need their tech completed and a town type at least equal to the one the
        /// settings map to the unit's minimum dwelling; light needs only the dwelling size. Returns
        /// null when the dwelling is too small for any cavalry.
        /// </summary>
        private SpyItem.UnitType? ChooseBestAvailableCavalry(Side aSide)
        {
            SpyItem.UnitType? retval = null;
            PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(aSide);
            TownItem.TownType t = GetTownType();
            bool hCav = alPl.IsTechComplete(TechDefItem.TechType.HEAVY_CAVALRY, Work.TechDefs);
            string hCavDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.HVY_CAV);
            TownItem.TownType hCavDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(hCavDwelling);
            if (hCav && t >= hCavDwellingTownType)
            {
                return SpyItem.UnitType.HVY_CAV;
            }
            bool mCav = alPl.IsTechComplete(TechDefItem.TechType.MEDIUM_CAVALRY, Work.TechDefs);
            string mCavDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.MED_CAV);
            TownItem.TownType mCavDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(mCavDwelling);
            if (mCav && t >= mCavDwellingTownType)
            {
                return SpyItem.UnitType.MED_CAV;
            }
            string lCavDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.LHT_CAV);
            TownItem.TownType lCavDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(lCavDwelling);
            if (t >= lCavDwellingTownType)
            {
                return SpyItem.UnitType.LHT_CAV;
            }

            return retval;
        }

        /// <summary>
        /// Same ladder as for cavalry, applied to heavy, medium and light archers; null when even
        /// light archers need a larger dwelling.
        /// </summary>
        private SpyItem.UnitType? ChooseBestAvailableArcher(Side aSide)
        {
            SpyItem.UnitType? retval = null;
            PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(aSide);
            TownItem.TownType t = GetTownType();
            bool hArch = alPl.IsTechComplete(TechDefItem.TechType.HEAVY_ARCHER, Work.TechDefs);
            string hArchDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.HVY_BOW);
            TownItem.TownType hArchDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(hArchDwelling);
            if (hArch && t >= hArchDwellingTownType)
            {
                return SpyItem.UnitType.HVY_BOW;
            }
            bool mArch = alPl.IsTechComplete(TechDefItem.TechType.MEDIUM_ARCHER, Work.TechDefs);
            string mArchDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.MED_BOW);
            TownItem.TownType mArchDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(mArchDwelling);
            if (mArch && t >= mArchDwellingTownType)
            {
                return SpyItem.UnitType.MED_BOW;
            }
            string lArchDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.LHT_BOW);
            TownItem.TownType lArchDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(lArchDwelling);
            if (t >= lArchDwellingTownType)
            {
                return SpyItem.UnitType.LHT_BOW;
            }

            return retval;
        }

        /// <summary>
        /// Never returns null, falling back to light infantry. Guard and heavy infantry are both
        /// gated by the heavy infantry tech; guard is tested first, so it wins wherever the
        /// dwelling is large enough for it.
        /// </summary>
        private SpyItem.UnitType ChooseBestAvailableInfantry(Side aSide)
        {
            PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(aSide);
            TownItem.TownType t = GetTownType();

            bool hInf = alPl.IsTechComplete(TechDefItem.TechType.HEAVY_INFANTRY, Work.TechDefs);
            string grdInfDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.GRD_INF);
            TownItem.TownType hInfDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(grdInfDwelling);
            if (hInf && t >= hInfDwellingTownType)
            {
                return SpyItem.UnitType.GRD_INF;
            }
            string hvyInfDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.HVY_INF);
            TownItem.TownType hvyInfDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(hvyInfDwelling);
            if (hInf && t >= hvyInfDwellingTownType)
            {
                return SpyItem.UnitType.HVY_INF;
            }
            bool mInf = alPl.IsTechComplete(TechDefItem.TechType.MEDIUM_INFANTRY, Work.TechDefs);
            string medInfDwelling = Utility.mAllSettings.GetMinDwellingByType(SpyItem.UnitType.MED_INF);
            TownItem.TownType medInfDwellingTownType = Utility.mAllSettings.GetTownTypeFromDwellingKey(medInfDwelling);
            if (mInf && t >= medInfDwellingTownType)
            {
                return SpyItem.UnitType.MED_INF;
            }
            return SpyItem.UnitType.LHT_INF;
        }

        /// <summary>
        /// Ascending order by score. Scores stay between -30 and 99, so the subtraction cannot
        /// overflow.
        /// </summary>
        private int ScoreCompare(Tuple<BuildQueueCommand, int> x, Tuple<BuildQueueCommand, int> y)
        {
            return x.Item2 - y.Item2;
        }

        /// <summary>
        /// Pays this turn's output. Industry goes into IndSaved, while trade, science and food are
        /// added to the player's totals. Each figure is based on the land scores around the
        /// dwelling.
        /// </summary>
        public void DoGathering(PlayerItem aPl)
        {
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);
            string s;

            // Industry is banked before trade is computed, so with an empty queue the trade figure
            // already includes this turn's industry.
            int indprod = GetIndProduction(indScore, out s, out _, out _, out _, out _);
            IndSaved += indprod;

            int tradeprod = GetTradeProduction(tradeScore, BuildQueue.Count, out s, out _, out _, out _, out _);
            aPl.TradeAmt += tradeprod;
            // With nothing queued the saved industry has just been paid out as trade, so it is
            // cleared to avoid counting it twice.
            if (BuildQueue.Count < 1)
            {
                IndSaved = 0;
            }

            int scienceprod = GetScienceProduction(scienceScore, out s, out _, out _, out _);
            aPl.ScienceAmt += scienceprod;
            int foodprod = GetFoodProduction(foodScore, out s, out _, out _, out _);
            aPl.FoodAmt += foodprod;
        }

        /// <summary>
        /// Changes population and then works on the queue. Industry is recomputed here only so that
        /// BuildTopItem can update turns-left estimates; the points actually spent come from
        /// IndSaved.
        /// </summary>
        public void DoProduction(Square tsquare, PlayerItem aPl)
        {
            // When there is no human side this is null and Owner never equals it. Population then
            // changes only without Orcanomics and when the owner is neither OTHER nor UNKNOWN.
            Side? alSide = Work.mAlliances.GetHumanSide();
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);
            // Population changes here for the human side always, and for the other sides only
            // without Orcanomics and when the owner is neither OTHER nor UNKNOWN.
            if (!((Work.IsOrcanomics || Owner == Side.OTHER || Owner == Side.UNKNOWN) && Owner != alSide))
            {
                DoPopGrowthDrop(foodScore, aPl, Work.TechDefs);
            }
            if (BuildQueue.Count < 1)
            {
                return;
            }
            string s;
            int indprod = GetIndProduction(indScore, out s, out _, out _, out _, out _);
            BuildTopItem(tsquare, indprod, aPl);
        }
        #endregion

        #region Ored
        /// <summary>
        /// Consumes goods from storage within 2 hexes of the dwelling and records the result. Both
        /// flags start false. Each step first checks without consuming and consumes only if the
        /// check passes, so stores are never partly drained for a need that cannot be met. Failing
        /// sustenance stops before growth and leaves PROBLEM. Failing growth after sustenance
        /// succeeded leaves WARNING.
        /// </summary>
        public void CollectOrcaResources()
        {
            ProductionGrowing = false;
            ProductionSubsisted = false;
            Errmsg = string.Empty;
            string errM;
            List<OrcaUnitLoc> storeL = Work.Board.GetNearbyStorage(R, C, 2);
            // Each call builds a fresh needs list because CheckConsumeNeeds lowers the counts in
            // the list it is given.
            if (ConsumeSustinenceResources(storeL, false, out errM))
            {
                ProductionSubsisted = ConsumeSustinenceResources(storeL, true, out errM);
            }
            else
            {
                // ProductionGrowing stays false here, so GetProdReportLevel reports PROBLEM.
                Errmsg = "Cannot subsist!" + Environment.NewLine + errM;
                return;
            }
            if (ConsumeGrowthResources(storeL, false, out errM))
            {
                ProductionGrowing = ConsumeGrowthResources(storeL, true, out errM);
            }
            else
            {
                Errmsg = "Cannot grow!" + Environment.NewLine + errM;
            }
        }
        /// <summary>
        /// Checks, or when aActuallyConsume is true takes, the sustenance goods this dwelling's
        /// type needs.
        /// </summary>
        private bool ConsumeSustinenceResources(List<OrcaUnitLoc> storeL, bool aActuallyConsume, out string aErrmsg)
        {
            List<OrcaTypeCount> needL = GetSustinenceNeeds();
            return CheckConsumeNeeds(storeL, needL, aActuallyConsume, out aErrmsg);
        }

        /// <summary>
        /// Checks or takes the growth goods. At MAX_POP the result is false even when the goods
        /// exist, so CollectOrcaResources's dry run fails and the real consumption is never
        /// reached.
        /// </summary>
        private bool ConsumeGrowthResources(List<OrcaUnitLoc> storeL, bool aActuallyConsume, out string aErrmsg)
        {
            List<OrcaTypeCount> needL = GetGrowthNeeds();
            bool ret = CheckConsumeNeeds(storeL, needL, aActuallyConsume, out aErrmsg);
            if (ret && Population >= MAX_POP)
            {
                ret = false;
                aErrmsg = "Dwelling is at max population";
            }
            return ret;
        }

        /// <summary>
        /// Upkeep per turn by town type: a village needs 1 food, a town adds 1 log, and a city or
        /// any other type, including metropolis and NONE, needs 1 each of food, log and bread.
        /// </summary>
        public List<OrcaTypeCount> GetSustinenceNeeds()
        {
            List<OrcaTypeCount> needL = new List<OrcaTypeCount>();
            OrcanomicUnitItem.UnitSubType food = OrcanomicUnitItem.UnitSubType.STOR_FOOD;
            OrcanomicUnitItem.UnitSubType log = OrcanomicUnitItem.UnitSubType.STOR_LOG;
            OrcanomicUnitItem.UnitSubType bread = OrcanomicUnitItem.UnitSubType.STOR_BREAD;
            switch (GetTownType())
            {
                case TownType.VILLAGE:
                    needL.Add(new OrcaTypeCount(food, 1));
                    break;
                case TownType.TOWN:
                    needL.Add(new OrcaTypeCount(food, 1));
                    needL.Add(new OrcaTypeCount(log, 1));
                    break;
                case TownType.CITY:
                    needL.Add(new OrcaTypeCount(food, 1));
                    needL.Add(new OrcaTypeCount(log, 1));
                    needL.Add(new OrcaTypeCount(bread, 1));
                    break;
                default:
                    needL.Add(new OrcaTypeCount(food, 1));
                    needL.Add(new OrcaTypeCount(log, 1));
                    needL.Add(new OrcaTypeCount(bread, 1));
                    break;
            }
            return needL;
        }

        /// <summary>
        /// Goods needed to grow: a village needs 1 log, a town 1 bread, a city 1 lumber, and every
        /// other type 3 bread.
        /// </summary>
        public List<OrcaTypeCount> GetGrowthNeeds()
        {
            List<OrcaTypeCount> needL = new List<OrcaTypeCount>();
            OrcanomicUnitItem.UnitSubType log = OrcanomicUnitItem.UnitSubType.STOR_LOG;
            OrcanomicUnitItem.UnitSubType bread = OrcanomicUnitItem.UnitSubType.STOR_BREAD;
            OrcanomicUnitItem.UnitSubType lumber = OrcanomicUnitItem.UnitSubType.STOR_LUMBER;
            switch (GetTownType())
            {
                case TownType.VILLAGE:
                    needL.Add(new OrcaTypeCount(log, 1));
                    break;
                case TownType.TOWN:
                    needL.Add(new OrcaTypeCount(bread, 1));
                    break;
                case TownType.CITY:
                    needL.Add(new OrcaTypeCount(lumber, 1));
                    break;
                default:
                    needL.Add(new OrcaTypeCount(bread, 3));
                    break;
            }
            return needL;
        }

        /// <summary>
        /// Matches needs against stores in list order and subtracts what each store can give,
        /// changing the counts in need directly. Example: need 3 bread, store A holds 1 and store B
        /// holds 5; A gives 1 (need left 2), then B covers the remaining 2. Stores are changed only
        /// when aActuallyConsume is true, so a dry run gives the same answer without using up
        /// goods. Returns true when every count reaches zero; otherwise aErrmsg lists what is still
        /// missing.
        /// </summary>
        public static bool CheckConsumeNeeds(List<OrcaUnitLoc> storeL, List<OrcaTypeCount> need, bool aActuallyConsume, out string aErrmsg)
        {
            List<OrcaTypeCount> leftToGo = new List<OrcaTypeCount>();
            foreach (var st in storeL)
            {
                // Walking from the end keeps the unvisited indices valid if an update removes an
                // emptied entry.
                for (int j = st.UnitItem.Contents.Count - 1; j >= 0; j--)
                {
                    OrcaTypeCount s = st.UnitItem.Contents[j];
                    OrcaTypeCount m = need.Find(x => x.SubType == s.SubType);
                    if (m != null && m.Count > 0)
                    {
                        // The store covers the rest of the need, so only the remaining count is
                        // taken.
                        if (m.Count <= st.UnitItem.GetSubTypeCount(m.SubType))
                        {
                            if (aActuallyConsume) { st.UnitItem.AddUpdateContents(m.SubType, -m.Count); }
                            m.Count = 0;
                        }
                        else
                        {
                            // The store falls short, so all of this subtype is taken and the
                            // remainder is carried on to later stores.
                            int pull = st.UnitItem.GetSubTypeCount(m.SubType);
                            m.Count -= pull;
                            if (aActuallyConsume) { st.UnitItem.AddUpdateContents(m.SubType, -pull); }
                        }
                    }
                }
            }
            aErrmsg = null;
            foreach (var n in need)
            {
                if (n.Count > 0)
                {
                    leftToGo.Add(n);
                }
            }
            if (leftToGo.Count < 1)
            {
                aErrmsg = "All needs have been met and we are growing normally.";
                return true;
            }
            else
            {
                aErrmsg = OrcanomicUnitItem.GenerateNeedsMessage("Missing: ", leftToGo);
                return false;
            }
        }
        #endregion

        #region Food

        /// <summary>
        /// Net food = dwelling amount + land food scaled by population + building bonus -
        /// population upkeep. Example: population 50, land 40 gives 20; food building level 2 gives
        /// 2 * 20 / 2 = 20; a TOWN adds 40, for a total of 80; upkeep for 50 is 43, so the result
        /// is 37. steps receives the same figures as text.
        /// </summary>
        public int GetFoodProduction(int aBasic, out string steps, out int adjBasic, out int aBonus, out int aMaint)
        {
            TownType aTownType = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);
            int tax = GetDwellingFood(aTownType);

            double fract = (double)Population / 100;

            adjBasic = (int)(fract * aBasic);

            aMaint = CalculateFoodMaintenanceCost(Population);
            // The multiplication happens before the integer division, so level 1 with an adjusted
            // base of 7 gives 3.
            aBonus = FoodBuilding.Level * adjBasic / 2;
            int total = tax + adjBasic + aBonus;
            int prod = total - aMaint;

            StringBuilder sb = new StringBuilder();
            #region step-one
            sb.AppendLine("  The " + gov + " itself contributes " + tax + " food.");
            sb.AppendLine("");
            sb.AppendLine("  The land around the dwelling within 2 hexes gives a base production of " + aBasic.ToString() + ".  ");
            sb.AppendLine("  The " + Population.ToString() + " population of the dwelling adjusts this to " + adjBasic.ToString() + ".  ");
            sb.AppendLine("");
            sb.AppendLine("  Food Building Level " + FoodBuilding.Level.ToString() + " gives bonus " + aBonus + ".  ");
            sb.AppendLine("");
            sb.AppendLine("  Total food income = " + total + "  (" + tax + "+" + adjBasic.ToString() + "+" + aBonus.ToString() + ").  ");
            sb.AppendLine("");
            sb.AppendLine("  Food Consumption by population is " + aMaint + ".  ");
            sb.AppendLine("");
            sb.AppendLine("  Total Food Production is " + prod + "  ");
            sb.AppendLine("");
            #endregion
            steps = sb.ToString();
            return prod;
        }

        /// <summary>
        /// Upkeep grows faster than population. The first 10 people eat nothing, the 11th costs
        /// 0.5, and each one after that costs 0.03 more than the one before; the sum is truncated.
        /// Population 20 costs 6, 50 costs 43 and 120 costs 234. Any population of 10 or less costs
        /// 0.
        /// </summary>
        public int CalculateFoodMaintenanceCost(int aPop)
        {
            double ret = 0, inc = 0.5;
            for (int i = 10; i < aPop; i++)
            {
                ret += inc;
                inc += 0.03;
            }
            return (int)ret;
        }

        /// <summary>
        /// Sets the new population. In Orcanomics mode the Orcanomics report level decides the step
        /// and a change of town type resets the government level. Otherwise GetNewPop chooses a
        /// population that this dwelling's food can support, and the player's food store is then
        /// changed by gross food minus the upkeep of the new population.
        /// </summary>
        public void DoPopGrowthDrop(int aBaseFood, PlayerItem aPl, TechDefList aTechDefs)
        {
            int newpop;
            TownType newType, oldType;
            if (Work.IsOrcanomics)
            {
                newpop = GetOrcaNewPop();
                newType = PopToTownType(aPl.SideValue, newpop, aTechDefs);
                oldType = GetTownType();
                // Ruins and objectives keep their government level even when population would
                // imply another type.
                if (newType != oldType && oldType != TownType.RUINS && oldType != TownType.OBJECTIVE)
                {
                    if (newpop > Population)
                    {
                        aPl.LogLines.Add("popgrow: " + GetTownDescription() + " upgraded a level!");
                        newpop += 5; //to balance for the ones they don't have everything they need
                    }
                    else
                    {
                        aPl.LogLines.Add("popdrop: " + GetTownDescription() + " degraded a level!");
                    }

                    // Changing the government level changes the town type, which GetTownType
                    // derives from it.
                    GovernmentBuilding.Level = Utility.mAllSettings.GetLevelFromTownType(newType);
                }
                SetPopulation(newpop);
                return;
            }
            // foodProd is net of the current upkeep, so adding foodMaint back gives gross food.
            // That gross figure is what GetNewPop and the stock change work from.
            int foodProd = GetFoodProduction(aBaseFood, out string s, out _, out _, out int foodMaint);
            // Only the player's total food production is used, as a condition in GetNewPop.
            Work.Board.CalculateProductionTotals(aPl, out int foodProdTot, out int indProdTot, out int tradeProdTot);
            newpop = GetNewPop(foodProd + foodMaint, aPl.FoodAmt, foodProdTot);
            SetPopulation(newpop);
            int maint = CalculateFoodMaintenanceCost(newpop);
            // Example: gross 80 and a new population of 55 with upkeep 52 add 28 to the player's
            // food.
            aPl.FoodAmt += foodProd + foodMaint - maint;
        }

        /// <summary>
        /// Grows by 5 on REPORT while Population is below MAX_POP + 10. Shrinks by 5 on PROBLEM
        /// while Population is above 10. Otherwise population stays the same.
        /// </summary>
        private int GetOrcaNewPop()
        {
            ProdReportLevel rep = GetProdReportLevel();
            if (rep == ProdReportLevel.REPORT)
            {
                if (Population < MAX_POP + 10)
                {
                    return Population + 5;
                }
            }
            else if (rep == ProdReportLevel.PROBLEM)
            {
                // A dwelling with a problem loses 5 population per turn while it has more than
                // 10, so it can end between 6 and 10. A WARNING level leaves the population
                // unchanged.
                if (Population > 10)
                {
                    return Population - 5;
                }
            }

            return Population;
        }

        /// <summary>
        /// Tries populations from Population + 5 down to Population - 5 and returns the first, and
        /// so largest, one whose upkeep the dwelling's gross food covers. Values above MAX_POP are
        /// skipped. A small shortfall is accepted if the player's reserve absorbs it, the player's
        /// total food production is positive and the value is at most Population + 2. If none
        /// qualifies the loop ends at Population - 6, and it stops at 5 once the value drops below
        /// 6.
        /// </summary>
        private int GetNewPop(int aFoodProd, int aReserveAmt, int aPlayerFoodProdTotal)
        {
            int newpop = Population + 5;

            // Example with Population 50 and 45 gross food: 55, 54 and 53 fall short and are above
            // 52; 52 is 1 short and is accepted when reserve and total production are positive;
            // otherwise 51, with upkeep exactly 45, is chosen.
            while (newpop >= Population - 5)
            {
                if (newpop < 6)
                {
                    break;
                }

                if (newpop > MAX_POP)
                {
                    --newpop;
                    continue;
                }

                int reqFood = CalculateFoodMaintenanceCost(newpop);
                int remFood = aFoodProd - reqFood;
                if (remFood >= 0)
                {
                    break;
                }

                if (aReserveAmt + remFood > 0 && aPlayerFoodProdTotal > 0 && newpop < Population + 3)
                {
                    break;
                }
                --newpop;
            }

            return newpop;
        }
        #endregion
        #region Trade
        /// <summary>
        /// Writes the trade explanation to aToolTipS and appends the value. Unlike AddColoredRun,
        /// zero is shown in black here and only negative values are red.
        /// </summary>
        public void GetTradeProductionString(int aBaseTrade, List<BuildQueueCommand> aQueue, out string aToolTipS, TextBlock aTextBlock1)
        {
            string s;
            int i = GetTradeProduction(aBaseTrade, aQueue.Count, out s, out _, out _, out _, out _);

            aToolTipS = s;
            Run r1 = new Run(i.ToString());

            if (i >= 0)
            {
                r1.Foreground = Brushes.Black;
            }
            else
            {
                r1.Foreground = Brushes.Red;
            }
            aTextBlock1.Inlines.Add(r1);
        }

        /// <summary>
        /// Only the land trade score around the dwelling, before population, buildings or upkeep
        /// are applied.
        /// </summary>
        public int GetBaseTradeProduction()
        {
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);

            return tradeScore;
        }

        /// <summary>
        /// Net trade using the dwelling's own land score; aQueueCount decides whether saved
        /// industry is paid out.
        /// </summary>
        public int GetTradeProduction(int aQueueCount)
        {
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);

            return GetTradeProduction(tradeScore, aQueueCount, out string s, out _, out _, out _, out _);
        }

        /// <summary>
        /// Net trade = dwelling amount + land trade scaled by population + trade building bonus +
        /// saved industry when the queue is empty - building upkeep. Example: population 40 and
        /// land 30 give 12; level 1 gives a bonus of 6; a TOWN adds 40; an empty queue with
        /// IndSaved 25 adds 25, for 83. With food level 2, industry 1, science 0 and government 2,
        /// upkeep is 12 + 5 + 0 + 12 = 29, so the result is 54.
        /// </summary>
        public int GetTradeProduction(int aBasic, int aQueueCount, out string steps, out int adjBasic, out int tax, out int aBonus, out int aMaint)
        {
            TownType aTownType = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);

            double fract = (double)Population / 100;
            tax = GetDwellingTrade(aTownType);
            // Saved industry counts as trade only when nothing is queued, matching DoGathering,
            // which clears IndSaved in that case.
            int b = aQueueCount < 1 ? IndSaved : 0;

            adjBasic = (int)(fract * aBasic);

            // Upkeep is charged for food, industry, science and government levels; the trade and
            // population buildings are not charged.
            aMaint = CalculateTradeMaintenanceCost(FoodBuilding.Level, IndBuilding.Level, ScienceBuilding.Level, GovernmentBuilding.Level);
            aBonus = TradeBuilding.Level * adjBasic / 2;

            int total = adjBasic + tax + aBonus + b;
            int prod = total - aMaint;

            StringBuilder sb = new StringBuilder();
            #region step-one
            sb.AppendLine("  The " + gov + " itself contributes " + tax + " trade income.");
            if (b > 0)
            {
                sb.AppendLine("  An empty build queue pays " + b + " in commerce.");
            }
            sb.AppendLine();
            sb.AppendLine("  The land around the dwelling within 2 hexes gives a base trade of " + aBasic.ToString() + ".  ");
            sb.AppendLine("  The " + Population.ToString() + " population of the dwelling adjusts this to " + adjBasic.ToString() + ".  ");
            sb.AppendLine("  Trade Building Level " + TradeBuilding.Level.ToString() + " gives bonus " + aBonus + ".  ");
            sb.AppendLine();
            if (b > 0)
            {
                sb.AppendLine("  Total trade income (" + tax + "+" + b + "+" + adjBasic.ToString() + "+" + aBonus.ToString() + ") = " + total + ".  ");
            }
            else
            {
                sb.AppendLine("  Total trade income (" + tax + "+" + adjBasic.ToString() + "+" + aBonus.ToString() + ") = " + total + ".  ");
            }
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine("  Trade Consumption by other buildings is " + aMaint + ".  ");
            sb.AppendLine();
            sb.AppendLine("  Total Trade Production is " + prod + "  ");
            sb.AppendLine();
            #endregion
            steps = sb.ToString();
            return prod;
        }
        /// <summary>
        /// Sums the per-building upkeep for the four given levels and truncates the total.
        /// </summary>
        public int CalculateTradeMaintenanceCost(int aFoodLevel, int aIndLevel, int aScienceLevel, int aGovLevel)
        {

            double foodC = GetBuildingLevelMaintenance(aFoodLevel);
            double indC = GetBuildingLevelMaintenance(aIndLevel);
            double sciC = GetBuildingLevelMaintenance(aScienceLevel);
            double govC = GetBuildingLevelMaintenance(aGovLevel);
            double retval = foodC + indC + sciC + govC;
            return (int)retval;
        }

        /// <summary>
        /// Cumulative upkeep of 5, 7, 9 and so on per level: level 1 costs 5, 2 costs 12, 3 costs
        /// 21 and 4 costs 32. Zero or negative levels cost nothing.
        /// </summary>
        private double GetBuildingLevelMaintenance(int aLevel)
        {
            double ret = 0, inc = 5;
            for (int i = 1; i <= aLevel; i++)
            {
                ret += inc;
                inc += 2;
            }

            return (int)ret;
        }

        #endregion

        #region Industry
        /// <summary>
        /// Writes the industry explanation to aToolTipS and appends the value, coloured by
        /// AddColoredRun.
        /// </summary>
        public void GetIndProductionString(int aBaseInd, out string aToolTipS, TextBlock aTextBlock1)
        {
            string s;
            int prod = GetIndProduction(aBaseInd, out s, out _, out _, out _, out _);
            aToolTipS = s;
            AddColoredRun(aTextBlock1, prod);
        }

        /// <summary>
        /// Makes a text run showing the number in the given brush.
        /// </summary>
        public static Run CreateColoredRun(int aValue, Brush aBrush)
        {
            Run r1 = new Run(aValue.ToString())
            {
                Foreground = aBrush
            };
            return r1;
        }

        /// <summary>
        /// Only values above zero are black; zero and negative values are red.
        /// </summary>
        public static void AddColoredRun(TextBlock aTextBlock1, int aValue)
        {
            Brush br = aValue > 0 ? Brushes.Black : Brushes.Red;
            Run r1 = CreateColoredRun(aValue, br);
            aTextBlock1.Inlines.Add(r1);
        }

        /// <summary>
        /// Net industry using the dwelling's own land score.
        /// </summary>
        public int GetIndProduction()
        {
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);

            return GetIndProduction(indScore, out string s, out _, out _, out _, out _);
        }

        /// <summary>
        /// Net industry = land industry scaled by population + basic labor for the town type +
        /// level * adjusted base / 2 - upkeep. Example: population 80 and land 50 give 40; industry
        /// level 3 gives 60; a CITY adds 60, so the result is 160. Upkeep comes from
        /// CalculateIndMaintenanceCost.
        /// </summary>
        public int GetIndProduction(int aBasic, out string steps, out int adjBasic, out int aBasicLabor, out int aBonus, out int aMaint)
        {
            double fract = (double)Population / 100;
            TownType aTownType = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);

            adjBasic = (int)(fract * aBasic);

            aBasicLabor = GetDwellingInd(aTownType);

            aMaint = CalculateIndMaintenanceCost(Population);

            aBonus = IndBuilding.Level * adjBasic / 2;
            int ret = adjBasic + aBasicLabor + aBonus - aMaint;

            StringBuilder sb = new StringBuilder();
            #region step-one
            sb.AppendLine("  The " + gov + " itself contributes " + aBasicLabor + " basic labor.");
            sb.AppendLine("");
            sb.AppendLine("  The land around the dwelling within 2 hexes gives a base production of " + aBasic.ToString() + ".  ");
            sb.AppendLine("  The " + Population.ToString() + " population of the dwelling adjusts this to " + adjBasic.ToString() + ".  ");
            sb.AppendLine("  Industrial Building Level " + IndBuilding.Level.ToString() + " gives bonus " + aBonus + ".  ");
            sb.AppendLine("");
            sb.AppendLine("  Total Industrial Production is " + ret + "  ");
            sb.AppendLine("");
            #endregion
            steps = sb.ToString();
            return ret;
        }

        /// <summary>
        /// Dwelling amounts are 80 for a metropolis, 60 for a city and 40 for a town, and 20 for
        /// every other type, including village, NONE, ruins and objective. The three methods that
        /// follow use the same table.
        /// </summary>
        private int GetDwellingInd(TownType townType)
        {
            switch (townType)
            {
                case TownType.METROPOLIS:
                    return 80;
                case TownType.CITY:
                    return 60;
                case TownType.TOWN:
                    return 40;
                default:
                    return 20;
            }
        }
        private int GetDwellingTrade(TownType townType)
        {
            switch (townType)
            {
                case TownType.METROPOLIS:
                    return 80;
                case TownType.CITY:
                    return 60;
                case TownType.TOWN:
                    return 40;
                default:
                    return 20;
            }
        }
        private int GetDwellingScience(TownType townType)
        {
            switch (townType)
            {
                case TownType.METROPOLIS:
                    return 80;
                case TownType.CITY:
                    return 60;
                case TownType.TOWN:
                    return 40;
                default:
                    return 20;
            }
        }
        private int GetDwellingFood(TownType townType)
        {
            switch (townType)
            {
                case TownType.METROPOLIS:
                    return 80;
                case TownType.CITY:
                    return 60;
                case TownType.TOWN:
                    return 40;
                default:
                    return 20;
            }
        }

        /// <summary>
        /// Returns 0 whatever the population.
        /// </summary>
        public int CalculateIndMaintenanceCost(int aPop)
        {
            return 0;
        }
        #endregion

        #region Science
        /// <summary>
        /// Writes the science explanation to aToolTipS and appends the value, coloured by
        /// AddColoredRun.
        /// </summary>
        public void GetScienceProductionString(int aBaseScience, out string aToolTipS, TextBlock aTextBlock1)
        {
            string s;
            int prod = GetScienceProduction(aBaseScience, out s, out _, out _, out _);
            aToolTipS = s;
            AddColoredRun(aTextBlock1, prod);
        }

        /// <summary>
        /// Net science = land science scaled by population + science level * adjusted base (not
        /// halved as the other bonuses are) - upkeep. Example: population 50 and land 20 give 10,
        /// and level 2 adds 20, so the result is 30.
        /// </summary>
        public int GetScienceProduction(int aBasic, out string steps, out int adjBasic, out int aBonus, out int aMaint)
        {
            TownType aTownType = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);
            int science = GetDwellingScience(aTownType);

            double fract = (double)Population / 100;

            adjBasic = (int)(fract * aBasic);

            aMaint = CalculateScienceMaintenanceCost(Population);

            aBonus = ScienceBuilding.Level * adjBasic;
            int ret = adjBasic + aBonus - aMaint;

            StringBuilder sb = new StringBuilder();
            #region step-one
            sb.AppendLine("  The " + gov + " itself contributes " + science + " science.");
            sb.AppendLine("");
            sb.AppendLine("  The land around the dwelling within 2 hexes gives a base science of " + aBasic.ToString() + ".  ");
            sb.AppendLine("  The " + Population.ToString() + " population of the dwelling adjusts this to " + adjBasic.ToString() + ".  ");
            sb.AppendLine("  Science Building Level " + ScienceBuilding.Level.ToString() + " gives bonus " + aBonus + ".  ");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("  Total Science Production is " + ret + "  (" + adjBasic.ToString() + "+" + aBonus.ToString() + ")");
            sb.AppendLine("");
            #endregion
            steps = sb.ToString();

            return ret;
        }

        /// <summary>
        /// Returns 0 whatever the population.
        /// </summary>
        public int CalculateScienceMaintenanceCost(int aPop)
        {
            return 0;
        }
        #endregion

        #region BuildQueueMethods
        /// <summary>
        /// Highest level the food, industry, trade and science buildings may reach: government
        /// level * 3 + 2, so level 0 allows 2 and level 1 allows 5. It is 1 when there is no
        /// government building.
        /// </summary>
        public int GetMaxBuildLevel()
        {
            if (GovernmentBuilding == null)
            {
                return 1;
            }
            else
            {
                return GovernmentBuilding.Level * 3 + 2;
            }
        }

        /// <summary>
        /// Any government level of zero or more allows units; the negative levels used by ruins and
        /// objectives do not.
        /// </summary>
        public bool CanBuildUnit()
        {
            if (GovernmentBuilding == null)
            {
                return false;
            }
            else
            {
                return GovernmentBuilding.Level >= 0;
            }
        }

        /// <summary>
        /// A square holds at most four units; a position off the board counts as full.
        /// </summary>
        public bool HasRoomForUnit()
        {
            Square sq = Work.Board.GetSquare(R, C);
            if (sq == null)
            {
                return false;
            }

            return sq.Spies.GetCount() < 4;
        }

        /// <summary>
        /// Allowed while the building exists and is below GetMaxBuildLevel; the industry, trade and
        /// science checks below use the same rule.
        /// </summary>
        public bool CanBuildFood()
        {
            int maxBuild = GetMaxBuildLevel();
            if (FoodBuilding == null)
            {
                return false;
            }
            else
            {
                return FoodBuilding.Level < maxBuild;
            }
        }

        public bool CanBuildIndustry()
        {
            int maxBuild = GetMaxBuildLevel();
            if (IndBuilding == null)
            {
                return false;
            }
            else
            {
                return IndBuilding.Level < maxBuild;
            }
        }

        public bool CanBuildTrade()
        {
            int maxBuild = GetMaxBuildLevel();
            if (TradeBuilding == null)
            {
                return false;
            }
            else
            {
                return TradeBuilding.Level < maxBuild;
            }
        }

        public bool CanBuildScience()
        {
            int maxBuild = GetMaxBuildLevel();
            if (ScienceBuilding == null)
            {
                return false;
            }
            else
            {
                return ScienceBuilding.Level < maxBuild;
            }
        }

        /// <summary>
        /// The government building may rise to level 1 once the town tech is done, to 2 with the
        /// city tech and to 3 with the metropolis tech. Example: level 1 with the city tech gives
        /// true, and level 3 always gives false. Without a player every tech counts as unfinished.
        /// </summary>
        public bool CanBuildGovernment()
        {
            if (GovernmentBuilding == null)
            {
                return false;
            }
            else
            {
                PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(Owner);
                bool hasMetro = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.METROPOLIS), Work.TechDefs) ?? false;
                bool hasCity = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.CITY), Work.TechDefs) ?? false;
                bool hasTown = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.TOWN), Work.TechDefs) ?? false;
                return (GovernmentBuilding.Level < 1 & hasTown) ||
                    (GovernmentBuilding.Level < 2 & hasCity) ||
                    (GovernmentBuilding.Level < 3 & hasMetro);
            }
        }

        /// <summary>
        /// The name is "Build " followed by the side and unit text. BuildUnitBuilding strips that
        /// prefix and parses the rest back with SpyItem.StringToSideType, so both must keep the
        /// same format.
        /// </summary>
        private BuildQueueCommand BuildUnitCommand(Side aOwner, SpyItem.UnitType aUnType)
        {
            string s = "Build " + SpyItem.SideTypeToString(aOwner, aUnType);
            int cost = GetUnitCost(aUnType);
            return new BuildQueueCommand(s, cost, cost);
        }

        /// <summary>
        /// Priced for the next level: a food building at level 2 costs GetBuildingCost(3) = 80. The
        /// industry, trade and science commands below price the same way.
        /// </summary>
        public BuildQueueCommand BuildFoodBuildingCommand()
        {
            int cost = GetBuildingCost(FoodBuilding.Level + 1);
            return new BuildQueueCommand(BLD_UPGRADE_FOOD, cost, cost);
        }

        public BuildQueueCommand BuildIndustryBuildingCommand()
        {
            int cost = GetBuildingCost(IndBuilding.Level + 1);

            return new BuildQueueCommand(BLD_UPGRADE_INDUSTRY, cost, cost);
        }

        public BuildQueueCommand BuildTradeBuildingCommand()
        {
            int cost = GetBuildingCost(TradeBuilding.Level + 1);

            return new BuildQueueCommand(BLD_UPGRADE_TRADE, cost, cost);
        }
        public BuildQueueCommand BuildScienceBuildingCommand()
        {
            int cost = GetBuildingCost(ScienceBuilding.Level + 1);

            return new BuildQueueCommand(BLD_UPGRADE_SCIENCE, cost, cost);
        }
        /// <summary>
        /// The government upgrade takes its price from the building itself rather than from
        /// GetBuildingCost.
        /// </summary>
        public BuildQueueCommand BuildGovernmentBuildingCommand()
        {
            int cost = GovernmentBuilding.GetUpgradeCost();

            return new BuildQueueCommand(BLD_UPGRADE_GOV, cost, cost);
        }

        /// <summary>
        /// Town type implied by population and the owner's finished techs: above 90 with the
        /// metropolis tech gives METROPOLIS, above 60 with the city tech gives CITY, above 30 with
        /// the town tech gives TOWN, below 1 gives RUINS, and anything else gives VILLAGE. Example:
        /// 75 people with the town tech but not the city tech gives TOWN. With no player every tech
        /// check is false.
        /// </summary>
        public static TownType PopToTownType(Side aOwner, int aPop, TechDefList aTechDefs)
        {
            PlayerItem alPl = Work.mAlliances.GetPlayerFromSide(aOwner);
            bool hasMetro = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.METROPOLIS), Work.TechDefs) ?? false;
            bool hasCity = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.CITY), Work.TechDefs) ?? false;
            bool hasTown = alPl?.IsTechComplete(Utility.mAllSettings.GetTechTypeFromTownType(TownType.TOWN), Work.TechDefs) ?? false;

            if (aPop > 90 & hasMetro)
            {
                return TownType.METROPOLIS;
            }
            if (aPop > 60 & hasCity)
            {
                return TownType.CITY;
            }
            if (aPop > 30 & hasTown)
            {
                return TownType.TOWN;
            }
            if (aPop < 1)
            {
                return TownType.RUINS;
            }
            return TownType.VILLAGE;
        }

        /// <summary>
        /// Same thresholds without tech checks: 91 or more gives 3, 61 to 90 gives 2, 31 to 60
        /// gives 1, and 30 or less gives 0.
        /// </summary>
        public static int ToPopLvl(int aPop)
        {
            if (aPop > 90) { return 3; }
            if (aPop > 60) { return 2; }
            if (aPop > 30) { return 1; }
            return 0;
        }

        /// <summary>
        /// Random starting population by type: metropolis 90 to 99, city 60 to 74, town 15 to 29,
        /// and any other type 10 to 19.
        /// </summary>
        public static int GetAveragePop(TownType aTownType)
        {
            switch (aTownType)
            {
                case TownType.METROPOLIS:
                    return rnd.Next(10) + 90;
                case TownType.CITY:
                    return rnd.Next(15) + 60;
                case TownType.TOWN:
                    return rnd.Next(15) + 15;
            }
            return rnd.Next(10) + 10;
        }

        /// <summary>
        /// Creates a new population building with the current owner so that its level matches the
        /// population. Setting Population directly, as RuinDwelling and ReduceDwelling do, leaves
        /// the population building's level unchanged.
        /// </summary>
        public void SetPopulation(int aPop)
        {
            Population = aPop;
            PopBuilding = new TownBuildingItem(R, C, Owner, ToPopLvl(aPop), TownBuildingItem.BuildingType.POP);
        }

        #endregion

        #region GettersAndSetters
        /// <summary>
        /// Gives the owner, the dwelling name for the government level and the position, such as
        /// "side name at R3, C7", or "unknown" when the position is off the board.
        /// </summary>
        public string GetSideTownDescription()
        {
            if (Utility.Work.Board.GetSquare(R, C) == null)
            {
                return "unknown";
            }
            string side = Utility.GetOwningSideString(Owner);
            TownType ty = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);
            return side + " " + gov + " at R" + R.ToString() + ", C" + C.ToString();
        }

        /// <summary>
        /// Gives "[Rr, Cc] name", using the dwelling name for the government level, or "unknown"
        /// when the position is off the board.
        /// </summary>
        public string GetTownDescription()
        {
            if (Utility.Work.Board.GetSquare(R, C) == null)
            {
                return "unknown";
            }
            TownType ty = GetTownType();
            string gov = GetGovernmentStr(GovernmentBuilding.Level);
            return "[R" + R.ToString() + ", C" + C.ToString() + "] " + gov;
        }

        /// <summary>
        /// Display name for a government level, taken from the settings.
        /// </summary>
        private string GetGovernmentStr(int level)
        {
            return Utility.mAllSettings.GetNameFromDwellingLevel(level);
        }
        /// <summary>
        /// Compact debug text with position, owner and population.
        /// </summary>
        public override string ToString()
        {
            return "R=" + R.ToString() +
                ", C=" + C.ToString() +
                ", Owner=" + Owner.ToString() +
                ", Pop=" + Population.ToString() + ""
                ;

        }

        /// <summary>
        /// The settings map the government level to a type. Any type other than ruins or objective
        /// becomes NONE when nobody lives there, so a level-1 dwelling with 0 population is NONE.
        /// </summary>
        public TownType GetTownType()
        {
            var x = Utility.mAllSettings.GetTownTypeFromDwellingLevel(GovernmentBuilding.Level);
            if (x != TownType.RUINS && x != TownType.OBJECTIVE)
            {
                if (Population < 1)
                {
                    return TownType.NONE;
                }
            }
            return x;

        }

        /// <summary>
        /// Looks up the player that owns the board square, which is not necessarily the same as
        /// this dwelling's Owner field; gives "Unknown" when there is no square or no player.
        /// </summary>
        public string GetOwningSideString()
        {
            Square sq = Utility.Work.Board.GetSquare(R, C);
            if (sq == null)
            {
                return "Unknown";
            }
            else
            {
                PlayerItem pl = Work.mAlliances.GetPlayerFromSide(sq.Owner);
                return pl?.NameValue ?? "Unknown";
            }
        }

        #endregion

        #region BuildOrders
        /// <summary>
        /// Spends saved industry on the queue head. When the head finishes, it is removed and
        /// applied, and the loop repeats with whatever points are left on the next entry. The loop
        /// stops after an entry that does not finish or when the queue is empty. A null head is
        /// removed and the loop stops. Turns-left estimates for the whole queue are refreshed on
        /// each pass using aInd as the expected income.
        /// </summary>
        public void BuildTopItem(Square aTownSquare, int aInd, PlayerItem aPl)
        {
            bool removeCmd;

            do
            {

                if (BuildQueue.Count < 1)
                {
                    break;
                }
                BuildQueueCommand cmd = BuildQueue[0];
                if (cmd == null)
                {
                    BuildQueue.RemoveAt(0);
                    break;
                }
                // Both the head's remaining points and the leftover savings come back from
                // ProgressBuild and are stored, so partial progress carries over to the next turn.
                removeCmd = cmd.ProgressBuild(IndSaved, cmd.PointsLeft, out int curSaved, out int newLeft);
                cmd.PointsLeft = newLeft;
                IndSaved = curSaved;
                if (removeCmd)
                {
                    BuildQueue.RemoveAt(0);
                    BuildUnitBuilding(aTownSquare, cmd, aPl);
                }
                BuildQueueCommand.CalculateTurnsLeft(BuildQueue, IndSaved, aInd);
            } while (removeCmd);
        }

        /// <summary>
        /// Applies a finished order. If the text after "Build " parses as a unit, a unit of that
        /// side and type is placed on the dwelling's square with a fresh id, no mission, full
        /// identification and the player's starting experience. Otherwise the whole name goes to
        /// UpgradeBuilding. The order is already out of the queue, so a unit that is not allowed is
        /// only logged and its points are not refunded.
        /// </summary>
        private void BuildUnitBuilding(Square aTownSquare, BuildQueueCommand cmd, PlayerItem aPl)
        {
            string unitString = cmd.Name.Substring("Build ".Length);
            SpyItem.UnitType? tempUnType = SpyItem.StringToSideType(unitString, out Side tsd);
            if (tempUnType != null)
            {
                if (aTownSquare.Town.CanBuildUnit() && aTownSquare.Town.HasRoomForUnit())
                {
                    string unName = tempUnType.ToString() + "_" + Work.GetNextId().ToString();
                    aPl.LogLines.Add("built: " + GetTownDescription() + " built " + unitString);
                    Work.Board.AddSpyToLocation(aTownSquare.Row, aTownSquare.Col,
                        unName, unName, tsd, SpyItem.MissionType.NONE,
                        aPl.StartingExpLevel, tempUnType.Value, SpyItem.IdentificationLevel.FULLY,
                        new System.Windows.Point(0, 0), 0);
                }
                else
                {
                    logger.Error("BuildUnitBuilding: Town at R" + aTownSquare.Row + ",C" + aTownSquare.Col + " not allowed to build unit");
                }
            }
            else
            {
                UpgradeBuilding(cmd.Name, aPl);
            }
        }

        /// <summary>
        /// Raises the named building by one level if it is below GetMaxBuildLevel. A finished
        /// government upgrade writes a "popgrow" log line, and the other four write the same
        /// "improved industry" line whichever building they raised. An unknown name is logged as an
        /// error and changes nothing.
        /// </summary>
        public void UpgradeBuilding(string aCmd, PlayerItem aPl)
        {
            int maxBuild = GetMaxBuildLevel();
            bool logit = false;
            switch (aCmd)
            {
                case BLD_UPGRADE_FOOD:
                    if (FoodBuilding.Level < maxBuild)
                    {
                        logit = true;
                        FoodBuilding.Level = FoodBuilding.Level + 1;
                    }
                    break;
                case BLD_UPGRADE_INDUSTRY:
                    if (IndBuilding.Level < maxBuild)
                    {
                        logit = true;
                        IndBuilding.Level = IndBuilding.Level + 1;
                    }
                    break;
                case BLD_UPGRADE_TRADE:
                    if (TradeBuilding.Level < maxBuild)
                    {
                        logit = true;
                        TradeBuilding.Level = TradeBuilding.Level + 1;
                    }
                    break;
                case BLD_UPGRADE_SCIENCE:
                    if (ScienceBuilding.Level < maxBuild)
                    {
                        logit = true;
                        ScienceBuilding.Level = ScienceBuilding.Level + 1;
                    }
                    break;
                case BLD_UPGRADE_GOV:
                    if (GovernmentBuilding.Level < maxBuild)
                    {
                        aPl.LogLines.Add("popgrow: " + GetTownDescription() + " upgraded a level");
                        GovernmentBuilding.Level = GovernmentBuilding.Level + 1;
                    }
                    break;
                default:
                    logger.Error("BuildTopItem: Unrecognized command '" + aCmd + "'");
                    return;
            }
            if (logit)
            {
                aPl.LogLines.Add("built: " + GetTownDescription() + " improved industry");
            }
        }
        #endregion

        #region ImageStuff

        /// <summary>
        /// Image id for the current town type at a fixed size of 8.
        /// </summary>
        internal string GetImprovementFigure()
        {
            TownType aType = GetTownType();
            return Utility.mAllSettings.GetDwellingIdStringFromTownType(aType, 8);
        }

        public BitmapImage GetTownImage(int aZoomLevel)
        {
            return GetTownImage(GetImprovementFigure(), aZoomLevel);
        }

        /// <summary>
        /// Draws the building grid into a visual brush on a 100 by 100 rectangle with a unique
        /// name.
        /// </summary>
        public Rectangle GetTownBuildingsRect(int aZoomLevel)
        {
            Grid gr = CreateTownStatGrid(this, aZoomLevel);
            string rectname = "bldg_" + Work.GetNextId();
            return RectCanvas.CreateImageRectangle(RectCanvas.CreateVisualBrush(gr), 100, 100, rectname, rectname);
        }

        /// <summary>
        /// Image of one building at the given size; any type not listed falls through to the trade
        /// building.
        /// </summary>
        public BitmapImage GetTownBuildingImage(TownBuildingItem.BuildingType aBType, int aPixSize)
        {
            string fig;
            switch (aBType)
            {
                case TownBuildingItem.BuildingType.FOOD:
                    fig = FoodBuilding.GetImprovementFigure(aPixSize);
                    break;
                case TownBuildingItem.BuildingType.INDUSTRY:
                    fig = IndBuilding.GetImprovementFigure(aPixSize);
                    break;
                case TownBuildingItem.BuildingType.POP:
                    fig = PopBuilding.GetImprovementFigure(aPixSize);
                    break;
                case TownBuildingItem.BuildingType.SCIENCE:
                    fig = ScienceBuilding.GetImprovementFigure(aPixSize);
                    break;
                case TownBuildingItem.BuildingType.GOVERNMENT:
                    fig = GovernmentBuilding.GetImprovementFigure(aPixSize);
                    break;
                default:
                    fig = TradeBuilding.GetImprovementFigure(aPixSize);
                    break;
            }
            return GetTownBuildingImage(fig);
        }

        /// <summary>
        /// Loads a PNG from the Images/Buildings folder of the application's resources.
        /// </summary>
        public static BitmapImage GetTownBuildingImage(string aFigureName)
        {
            return new BitmapImage(new Uri("pack://application:,,,/Images/Buildings/" + aFigureName + ".png"));
        }

        /// <summary>
        /// Returns null when no zoom image exists for that figure and zoom level.
        /// </summary>
        public static BitmapImage GetTownImage(string aFigureName, int aZoomLevel)
        {
            ZoomImageItem zoomRect = Utility.ZoomImageCpx.GetZoomImage(aFigureName, aZoomLevel);
            if (zoomRect == null)
            {
                return null;
            }
            return ImageHelper.ConvertRectangleToBitmapImage(zoomRect.ImageValue);
        }

        /// <summary>
        /// Builds the dwelling's picture for the map. The settings give the figure name for the
        /// town type. Zoom levels below 4 use their own image, and higher levels all use the image
        /// for the zoom level that ZoomIn(1) returns. Returns null when the settings have no figure
        /// or no image is found. The copy is named with aId so that each placed copy has its own
        /// name.
        /// </summary>
        public ImageLoc GetDwellingImage(Canvas gameCanvas, int aZoomLevel, ZoomImageComplex aZoomImages, int aId)
        {
            TownType t = GetTownType();
            int z = Utility.ZoomImageCpx.ZoomIn(1);
            ZoomImageItem zoomRect;
            string figName = Utility.mAllSettings.GetDwellingIdStringFromTownType(t, aZoomLevel);
            if (figName == null)
            {
                return null;
            }

            if (aZoomLevel < 4)
            {
                zoomRect = aZoomImages.GetZoomImage(figName, aZoomLevel);
            }
            else
            {
                zoomRect = aZoomImages.GetZoomImage(figName, z);
            }

            if (zoomRect == null)
            {
                return null;
            }

            ImageLoc itemLoc;
            // At the lowest zoom level, the dwelling is drawn as a gray box one third the size
            // of the image.
            if (aZoomLevel < 2)
            {
                Rectangle r = new Rectangle()
                {
                    Width = zoomRect.ImageValue.Width / 3,
                    Height = zoomRect.ImageValue.Height / 3,
                    Fill = Brushes.Gray,
                    Name = zoomRect.ImageValue.Name + "_" + aId
                };
                itemLoc = new ImageLoc(r, new Point(0, 0));
            }
            else
            {
                Rectangle r2 = ImageHelper.CopyRectangle(zoomRect.ImageValue, zoomRect.ImageValue.Name + "_" + aId);
                itemLoc = new ImageLoc(r2, new Point(0, 0));
            }

            return itemLoc;
        }

        /// <summary>
        /// Half flag shown while something is queued: white when the head entry is a building
        /// upgrade and black when it is a unit. Returns null when the queue is empty or the image
        /// is missing.
        /// </summary>
        public ImageLoc GetProdFlagImage(Canvas gameCanvas, int aZoomLevel, ZoomImageComplex aZoomImages, int aId)
        {
            if (BuildQueue == null || BuildQueue.Count == 0)
            {
                return null;
            }

            string prodFlagStr;
            if (BuildQueue[0].IsUpgradeBuilding())
            {
                prodFlagStr = "halfwhtFlag";
            }
            else
            {
                prodFlagStr = "halfblkFlag";
            }
            ZoomImageItem zoomRect = aZoomImages.GetZoomImage(prodFlagStr, aZoomLevel);
            if (zoomRect == null)
            {
                return null;
            }

            Rectangle r2 = ImageHelper.CopyRectangle(zoomRect.ImageValue, zoomRect.ImageValue.Name + "_" + aId);
            ImageLoc t2 = new ImageLoc(r2, new Point(0, 0));
            return t2;
        }

        /// <summary>
        /// Flag in the owner's colour for the four listed sides; any other owner gets no flag.
        /// </summary>
        public ImageLoc GetFlagImage(Canvas gameCanvas, int aZoomLevel, ZoomImageComplex aZoomImages, int aId)
        {
            TownType t = GetTownType();

            int z = Utility.ZoomImageCpx.ZoomIn(1);
            string flagStr;
            switch (Owner)
            {
                case Side.GREEN:
                    flagStr = "grnFlag";
                    break;
                case Side.PURPLE:
                    flagStr = "purFlag";
                    break;
                case Side.BLACK:
                    flagStr = "blkFlag";
                    break;
                case Side.WHITE:
                    flagStr = "whtFlag";
                    break;
                default:
                    return null;
            }
            ZoomImageItem zoomRect = aZoomImages.GetZoomImage(flagStr, aZoomLevel);
            if (zoomRect == null)
            {
                return null;
            }

            Rectangle r2 = ImageHelper.CopyRectangle(zoomRect.ImageValue, zoomRect.ImageValue.Name + "_" + aId);
            ImageLoc t2 = new ImageLoc(r2, new Point(0, 0));
            return t2;
        }

        /// <summary>
        /// Pack URI of a PNG in the application's Images folder.
        /// </summary>
        public static string GetFigure(string aFigureName)
        {
            return "pack://application:,,,/Images/" + aFigureName + ".png";
        }

        #endregion

        #region Area Anlysis
        /// <summary>
        /// Land scores for this dwelling's square, found through the board.
        /// </summary>
        public int GetDesirabilityScore(out int aFoodScore, out int aIndScore, out int aTradeScore, out int aScienceScore)
        {
            Square sq = Work.Board.GetSquare(R, C);
            return GetCityDesirabilityScore(sq.Row, sq.Col, out aFoodScore, out aIndScore, out aTradeScore, out aScienceScore);
        }

        /// <summary>
        /// Sums food, industry, trade and science over rings 0 to 3 around a cell. Ring 3 squares
        /// count only when populated, and any populated square in rings 1 to 3 makes the method
        /// return 0 at once, while the out values keep their partial sums. The total is halved by
        /// integer division when food is below 20, industry below 10 or trade below 5, so a total
        /// of 61 becomes 30.
        /// </summary>
        public static int GetCityDesirabilityScore(int aRow, int aCol, out int aFoodScore, out int aIndScore, out int aTradeScore, out int aScienceScore)
        {
            int ret = 0;
            aFoodScore = 0;
            aIndScore = 0;
            aTradeScore = 0;
            aScienceScore = 0;
            for (int ring = 0; ring < 4; ring++)
            {
                foreach (var item in GetValidInRing(aRow, aCol, ring))
                {
                    if (ring == 3 & item.GetPopulation() < 1)
                    {
                        continue;
                    }

                    int foodScore = item.GetFoodScore();
                    aFoodScore += foodScore;

                    int indScore = item.GetIndustryScore();
                    aIndScore += indScore;

                    int tradeScore = item.GetTradeScore();
                    aTradeScore += tradeScore;
                    int scienceScore = item.GetScienceScore();
                    aScienceScore += scienceScore;

                    ret += foodScore + indScore + tradeScore + scienceScore;
                    if ((item.GetPopulation() > 0) && ring > 0)
                    {
                        return 0;
                    }
                }
            }

            if ((aFoodScore < 20) || (aIndScore < 10) || (aTradeScore < 5))
            {
                return ret / 2;
            }

            return ret;
        }

        /// <summary>
        /// Ranks the non-water squares returned for ring 0 by desirability, highest first. Squares
        /// that score 0 are kept only when aAnyNonWater is true.
        /// </summary>
        public static List<Square> GetDesirableCityLocations(int aRow, int aCol, bool aAnyNonWater)
        {
            List<Tuple<int, Square>> scoreS = new List<Tuple<int, Square>>();

            for (int ring = 0; ring < 1; ring++)
            {
                foreach (var item in GetValidInRing(aRow, aCol, ring))
                {
                    if (item.IsWaterSquare())
                    {
                        continue;
                    }
                    int fd, id, td, sd;
                    int score = GetCityDesirabilityScore(item.Row, item.Col, out fd, out id, out td, out sd);
                    if (score > 0 | aAnyNonWater)
                    {
                        scoreS.Add(new Tuple<int, Square>(score, item));
                    }
                }
            }
            List<Square> retval = new List<Square>();
            scoreS.Sort(ScoreDescending);
            foreach (var x in scoreS)
            {
                retval.Add(x.Item2);
            }
            return retval;
        }

        /// <summary>
        /// Descending order by score.
        /// </summary>
        private static int ScoreDescending(Tuple<int, Square> x, Tuple<int, Square> y)
        {
            return y.Item1 - x.Item1;
        }

        /// <summary>
        /// A 10 by 10 grid of 10-pixel cells, 100 by 100 in all, showing the food, industry,
        /// population, trade and science buildings; each image spans 6 rows and 2 columns at the
        /// given column and starting row.
        /// </summary>
        public static Grid CreateTownStatGrid(TownItem aTown, int aZoomLevel)
        {
            int pixsize = Utility.ZoomLevelToPixSize(aZoomLevel);
            Grid gr = new Grid();
            CreateStatRowsColumns(gr, out int tH, out int tW);

            gr.Height = tH;
            gr.Width = tW;
            gr.Background = Brushes.LightGray;
            gr.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            gr.VerticalAlignment = VerticalAlignment.Center;

            AddBuilding(gr, aTown.FoodBuilding, 1, 0);
            AddBuilding(gr, aTown.IndBuilding, 2, 3);
            AddBuilding(gr, aTown.PopBuilding, 4, 2);
            AddBuilding(gr, aTown.TradeBuilding, 6, 0);
            AddBuilding(gr, aTown.ScienceBuilding, 7, 3);
            return gr;
        }

        /// <summary>
        /// Places one building image in the grid at the given column and starting row.
        /// </summary>
        private static void AddBuilding(Grid gr, TownBuildingItem aBuilding, int aCol, int aStartRow)
        {
            BitmapImage bi = aBuilding.GetBuildingImage(RectCanvas.PixSize100);
            Image i = new Image()
            {
                Source = bi
            };
            gr.Children.Add(i);
            Grid.SetRow(i, aStartRow);
            Grid.SetRowSpan(i, 6);
            Grid.SetColumn(i, aCol);
            Grid.SetColumnSpan(i, 2);
        }

        /// <summary>
        /// Adds the column and row definitions and returns the total size, which becomes the grid's
        /// size.
        /// </summary>
        private static void CreateStatRowsColumns(Grid gr, out int aTotalHeight, out int aTotalWidth)
        {
            List<ColumnDefinition> cDefs = GetColumnDefs(out aTotalWidth);
            foreach (var item in cDefs)
            {
                gr.ColumnDefinitions.Add(item);
            }
            List<RowDefinition> rDefs = GetRowDefs(out aTotalHeight);
            foreach (var item in rDefs)
            {
                gr.RowDefinitions.Add(item);
            }
        }

        /// <summary>
        /// Ten columns of 10 pixels each, 100 wide.
        /// </summary>
        private static List<ColumnDefinition> GetColumnDefs(out int aTotalWidth)
        {
            List<ColumnDefinition> columnDefinitions = new List<ColumnDefinition>();
            aTotalWidth = 0;
            for (int i = 0; i < 10; i++)
            {
                columnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10) });
                aTotalWidth += 10;
            }
            return columnDefinitions;
        }

        /// <summary>
        /// Ten rows of 10 pixels each, 100 high.
        /// </summary>
        private static List<RowDefinition> GetRowDefs(out int aTotalHeight)
        {
            List<RowDefinition> rowDefs = new List<RowDefinition>();
            aTotalHeight = 0;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;
            rowDefs.Add(new RowDefinition() { Height = new GridLength(10) });
            aTotalHeight += 10;

            return rowDefs;
        }
        #endregion

        public void ClearBuildQueue()
        {
            BuildQueue.Clear();
        }

        /// <summary>
        /// All four net figures from the dwelling's own land scores. The trade figure uses aQueue's
        /// count, not BuildQueue's, to decide whether saved industry is paid out.
        /// </summary>
        public void CalculateProductionTotals(List<BuildQueueCommand> aQueue, out int foodprod, out int indprod, out int tradeprod, out int scienceprod)
        {
            int foodScore, indScore, tradeScore, scienceScore;
            GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);
            foodprod = GetFoodProduction(foodScore, out string s, out _, out _, out _);
            indprod = GetIndProduction(indScore, out s, out _, out _, out _, out _);
            tradeprod = GetTradeProduction(tradeScore, aQueue.Count, out s, out _, out _, out _, out _);
            scienceprod = GetScienceProduction(scienceScore, out s, out _, out _, out _);
        }

        /// <summary>
        /// Returns "None" for an empty queue; otherwise the head entry's name, followed by the
        /// number of entries behind it when aShowPlus is true, so three entries give "Name (+2)".
        /// </summary>
        public string GetCurrentBuild(bool aShowPlus)
        {
            if (BuildQueue == null || BuildQueue.Count < 1)
            {
                return "None";
            }
            else
            {
                string s = BuildQueue[0].Name;
                if (BuildQueue.Count > 1 & aShowPlus)
                {
                    s = s + " (+" + (BuildQueue.Count - 1) + ")";
                }
                return s;
            }
        }

        /// <summary>
        /// Unit prices come from the settings, not from the COST_ constants.
        /// </summary>
        public static int GetUnitCost(SpyItem.UnitType unType)
        {
            return Utility.mAllSettings.GetCostFromUnitType(unType);
        }
        /// <summary>
        /// 20 + 20 * level: level 1 costs 40 and level 4 costs 100.
        /// </summary>
        public int GetBuildingCost(int aLevel)
        {
            return 20 + 20 * aLevel;
        }

        /// <summary>
        /// Label for the Orcanomics report, either on two lines or on one.
        /// </summary>
        public string GetReportType(bool aInsertNewline)
        {
            string reportType = aInsertNewline ? "Orcanomics" + Environment.NewLine : "Orcanomics ";
            switch (GetProdReportLevel())
            {
                case ProdReportLevel.REPORT:
                    reportType += "Report";
                    break;
                case ProdReportLevel.WARNING:
                    reportType += "Warning";
                    break;
                default:
                    reportType += "Problem";
                    break;
            }

            return reportType;
        }

        /// <summary>
        /// Growing beats subsisting, and neither means PROBLEM.
        /// </summary>
        public ProdReportLevel GetProdReportLevel()
        {
            if (ProductionGrowing)
            {
                return ProdReportLevel.REPORT;
            }
            else if (ProductionSubsisted)
            {
                return ProdReportLevel.WARNING;
            }
            else
            {
                return ProdReportLevel.PROBLEM;
            }
        }

        /// <summary>
        /// Randomly resizes a neutral dwelling from a roll of 0 to 99. HARD gives metropolis on 86
        /// to 99, city on 51 to 85, town on 21 to 50 and otherwise a village. MEDIUM gives city on
        /// 91 to 99, town on 61 to 90 and otherwise a village. EASY gives town on 81 to 99 and
        /// otherwise a village. Any other difficulty gives a village.
        /// </summary>
        public void AdjustForNeutralDifficulty(Utility.NeutralDifficulty neuDiff)
        {
            int dice;
            TownType tBase = GetTownType();
            TownType tAdj = tBase;
            switch (neuDiff)
            {
                case Utility.NeutralDifficulty.HARD:
                    dice = rnd.Next(100);
                    if (dice > 85)
                    {
                        tAdj = TownType.METROPOLIS;
                    }
                    else if (dice > 50)
                    {
                        tAdj = TownType.CITY;
                    }
                    else if (dice > 20)
                    {
                        tAdj = TownType.TOWN;
                    }
                    else
                    {
                        tAdj = TownType.VILLAGE;
                    }
                    break;
                case Utility.NeutralDifficulty.MEDIUM:
                    dice = rnd.Next(100);
                    if (dice > 90)
                    {
                        tAdj = TownType.CITY;
                    }
                    else if (dice > 60)
                    {
                        tAdj = TownType.TOWN;
                    }
                    else
                    {

                        tAdj = TownType.VILLAGE;
                    }
                    break;
                case Utility.NeutralDifficulty.EASY:
                    dice = rnd.Next(100);
                    if (dice > 80)
                    {
                        tAdj = TownType.TOWN;
                    }
                    else
                    {

                        tAdj = TownType.VILLAGE;
                    }
                    break;
                default:
                    tAdj = TownType.VILLAGE;
                    break;
            }
            // Only a changed type resets the dwelling. Government takes that type's level, each
            // other building gets that level plus a random extra below it, and population gets a
            // typical value for the type.
            if (tAdj != tBase)
            {
                int pop = GetAveragePop(tAdj);
                GovernmentBuilding.Level = TownBuildingItem.TownTypeToLevel(tAdj);
                IndBuilding.Level = GovernmentBuilding.Level + rnd.Next(GovernmentBuilding.Level);
                FoodBuilding.Level = GovernmentBuilding.Level + rnd.Next(GovernmentBuilding.Level);
                TradeBuilding.Level = GovernmentBuilding.Level + rnd.Next(GovernmentBuilding.Level);
                ScienceBuilding.Level = GovernmentBuilding.Level + rnd.Next(GovernmentBuilding.Level);
                SetPopulation(pop);
            }
        }

        /// <summary>
        /// Possible battle damage after an attack. Dwellings owned by OTHER are never touched.
        /// Another dwelling is hit with a 20% chance for a village and 60% otherwise. A village
        /// that is hit becomes ruins and a larger dwelling loses one level. In the "golden"
        /// scenario any GREEN attack ruins the dwelling. aMessage is null when nothing happens.
        /// </summary>
        public void DamageTown(Side attackerSide, out string aMessage)
        {
            if (Owner == Side.OTHER)
            {
                aMessage = null;
                return;
            }
            int reductionChance = GetReductionChance(GovernmentBuilding.Level);
            bool destroyTown = (rnd.Next(100) < reductionChance);

            if ((GovernmentBuilding.Level == TownBuildingItem.TownTypeToLevel(TownType.VILLAGE) && destroyTown) ||
                (Work.mScenarioName == "golden" && attackerSide == Side.GREEN))
            {
                RuinDwelling(out aMessage);
            }
            else if (destroyTown)
            {
                ReduceDwelling(out aMessage);
            }
            else
            {
                aMessage = null;
            }
        }

        /// <summary>
        /// Chance out of 100 that an attack damages the dwelling.
        /// </summary>
        private int GetReductionChance(int aLevel)
        {
            if (aLevel == TownBuildingItem.TownTypeToLevel(TownType.VILLAGE))
            {
                return 20;
            }
            else
            {
                return 60;
            }
        }

        /// <summary>
        /// Sets the government level to the ruins level, zeroes the other four buildings and sets
        /// the population to 0. The population building keeps its level.
        /// </summary>
        public void RuinDwelling(out string aMessage)
        {
            aMessage = GetTownDescription() + " was destroyed during the battle.";
            GovernmentBuilding.Level = TownBuildingItem.TownTypeToLevel(TownType.RUINS);
            IndBuilding.Level = 0;
            FoodBuilding.Level = 0;
            TradeBuilding.Level = 0;
            ScienceBuilding.Level = 0;
            Population = 0;
        }

        /// <summary>
        /// Drops the government level by one and halves the other four levels and the population
        /// with integer division, so 75 people become 37 and level 3 becomes 1.
        /// </summary>
        private void ReduceDwelling(out string aMessage)
        {
            aMessage = GetTownDescription() + " was damaged during the battle.";
            GovernmentBuilding.Level -= 1;
            IndBuilding.Level = IndBuilding.Level / 2;
            FoodBuilding.Level = FoodBuilding.Level / 2;
            TradeBuilding.Level = TradeBuilding.Level / 2;
            ScienceBuilding.Level = ScienceBuilding.Level / 2;
            Population /= 2;
        }

        /// <summary>
        /// A missing government building yields null, which never equals a number, so the result is
        /// false.
        /// </summary>
        public bool IsRuins()
        {
            return GovernmentBuilding?.Level == (int)TownType.RUINS;
        }

        /// <summary>
        /// Like IsRuins, but tests for the objective level.
        /// </summary>
        public bool IsObjective()
        {
            return GovernmentBuilding?.Level == (int)TownType.OBJECTIVE;
        }
    }
}
