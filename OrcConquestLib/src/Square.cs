using HexPathLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace OrcConquestLib
{
    /// <summary>
    /// One hex of the board (GameBoard.Squares[row][col]): its terrain, owner, dwelling and the
    /// stack of units on it. It is saved with the game by XmlSerializer through its public
    /// read/write properties; what is rebuilt after loading (influence, borders, drawing and path
    /// state) is not saved. Square objects are shared between copies of a GameBoard.
    /// </summary>
    [Serializable]
    public class Square
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public Terrain.TerrainType TerType { get; set; }
        /// <summary>
        /// UNKNOWN is nobody's, OTHER is neutral.
        /// </summary>
        public Utility.Side Owner { get; set; }
        /// <summary>
        /// UNKNOWN leaves the square open to all; any other side reserves it for that side.
        /// </summary>
        public Utility.Side SideOnly { get; set; }
        /// <summary>
        /// The dwelling or objective on this square, or null.
        /// </summary>
        public TownItem Town { get; set; }
        /// <summary>
        /// The units on the square, up to 4, all of one side.
        /// </summary>
        public SpyList Spies { get; set; }
        /// <summary>
        /// Influence per side, indexed by (int)Side. GameBoard.CreateInfluenceLists rebuilds it
        /// after every board build and load.
        /// </summary>
        [XmlIgnore]
        public List<int> Influences { get; set; }
        /// <summary>
        /// The path found to this square (start to here), or null when it has none.
        /// </summary>
        [XmlIgnore]
        public List<Node> Nodes { get; set; }
        /// <summary>
        /// An owned square with a neighbour owned by another side.
        /// </summary>
        [XmlIgnore]
        public bool IsBorder { get; set; }
        /// <summary>
        /// Percent darkening drawn over the square; 0 is none.
        /// </summary>
        [XmlIgnore]
        public int DarkenOpacity { get; set; }
        [XmlIgnore]
        public bool IsInActiveBattle { get; set; }

        public Square()
        {
            Row = 0;
            Col = 0;
            TerType = Terrain.TerrainType.CLEAR;
            Owner = Utility.Side.UNKNOWN;
            SideOnly = Utility.Side.UNKNOWN;
            Town = null;
            Spies = new SpyList();
            Influences = new List<int>();
            Nodes = null;
            IsBorder = false;
            DarkenOpacity = 0;
            IsInActiveBattle = false;
        }

        /// <summary>
        /// A population above 0 makes a dwelling of that population at government level
        /// aGovLevel (0 is a village), with no other buildings; 0 leaves the square without one.
        /// </summary>
        public Square(int aRow, int aCol, Terrain.TerrainType aTerType, int aPopulation, int aGovLevel,
            SpyList aSpies, Utility.Side aOwner)
        {
            Row = aRow;
            Col = aCol;
            TerType = aTerType;
            Owner = aOwner;
            SideOnly = Utility.Side.UNKNOWN;
            Town = (aPopulation > 0) ? new TownItem(aRow, aCol, aOwner, aPopulation, 0, 0, 0, 0, aGovLevel) : null;
            Spies = aSpies;
            Influences = new List<int>();
            Nodes = null;
            IsBorder = false;
            DarkenOpacity = 0;
            IsInActiveBattle = false;
        }

        public override string ToString()
        {
            return "[R" + Row.ToString() + ",C" + Col.ToString() + "] " + TerType.ToString() + " " + Owner.ToString();
        }

        public MyTupleIntInt ToSqRc()
        {
            return new MyTupleIntInt(Row, Col);
        }

        /// <summary>
        /// X is the column and Y the row, as for Utility.GetDistance elsewhere on the board.
        /// </summary>
        public System.Drawing.Point ToPoint()
        {
            return new System.Drawing.Point(Col, Row);
        }

        #region Dwelling
        /// <summary>
        /// A settlement of any size, ruins included; an objective is not a dwelling.
        /// </summary>
        public bool IsDwelling()
        {
            return Town != null && !Town.IsObjective();
        }

        public bool IsRuins()
        {
            return Town != null && Town.IsRuins();
        }

        public bool IsObjective()
        {
            return Town != null && Town.IsObjective();
        }

        public int GetPopulation()
        {
            return Town?.Population ?? 0;
        }

        public TownItem.TownType GetTownType()
        {
            return Town?.GetTownType() ?? TownItem.TownType.NONE;
        }

        /// <summary>
        /// True when this square's town ranks below aMinTownType, e.g. a village below TOWN. A
        /// square without a town ranks as NONE.
        /// </summary>
        public bool TownTypeBelow(TownItem.TownType aMinTownType)
        {
            return (int)GetTownType() < (int)aMinTownType;
        }

        /// <summary>
        /// Makes a new village of 10 to 39 people here, like GameBoard.GenerateVillages does. A
        /// water square is turned into clear ground first.
        /// </summary>
        public void GenerateVillage(Utility.Side aOwner)
        {
            if (IsWater())
            {
                TerType = Terrain.TerrainType.CLEAR;
            }
            Town = new TownItem(Row, Col, aOwner, 10 + Utility.rnd.Next(30), 1, 1, Utility.rnd.Next(2), 0,
                TownBuildingItem.TownTypeToLevel(TownItem.TownType.VILLAGE));
            Owner = aOwner;
        }

        /// <summary>
        /// Makes an objective marker here: no population, government at the objective level.
        /// </summary>
        public void GenerateObjective(Utility.Side aSide)
        {
            Town = new TownItem(Row, Col, aSide, 0, 0, 0, 0, 0, TownBuildingItem.TownTypeToLevel(TownItem.TownType.OBJECTIVE));
            Owner = aSide;
        }

        public void SetOwner(Utility.Side aSide)
        {
            Owner = aSide;
            if (Town != null)
            {
                Town.Owner = aSide;
            }
        }
        #endregion Dwelling

        #region Terrain
        public bool IsWater()
        {
            return Terrain.IsUnderWater(TerType);
        }

        public bool IsWaterSquare()
        {
            return IsWater();
        }

        /// <summary>
        /// Move points to enter the square; TerrainSettings.IMPASSABLE_COST or more cannot be
        /// entered.
        /// </summary>
        public int GetTerrainCost()
        {
            return Utility.mAllSettings.GetTerrainMoveCost(TerType);
        }

        public int GetDefenderTerrainBonus()
        {
            return Utility.mAllSettings.GetTerrainDefBonus(TerType);
        }

        /// <summary>
        /// The four scores below rate the square as land for a dwelling. A site sums them over
        /// rings 0 to 2 (19 squares) and wants at least 20 food, 10 industry and 5 trade.
        /// </summary>
        public int GetFoodScore()
        {
            switch (TerType)
            {
                case Terrain.TerrainType.RIVERBEND:
                    return 3;
                case Terrain.TerrainType.CLEAR:
                case Terrain.TerrainType.SHALLOW_WATER:
                    return 2;
                case Terrain.TerrainType.FOREST:
                case Terrain.TerrainType.HILLS:
                case Terrain.TerrainType.SWAMP:
                case Terrain.TerrainType.DEEP_WATER:
                    return 1;
                default:
                    return 0;
            }
        }

        public int GetIndustryScore()
        {
            switch (TerType)
            {
                case Terrain.TerrainType.MOUNTAIN:
                    return 3;
                case Terrain.TerrainType.FOREST:
                case Terrain.TerrainType.HILLS:
                    return 2;
                case Terrain.TerrainType.SWAMP:
                    return 1;
                default:
                    return 0;
            }
        }

        public int GetTradeScore()
        {
            switch (TerType)
            {
                case Terrain.TerrainType.RIVERBEND:
                case Terrain.TerrainType.SHALLOW_WATER:
                    return 2;
                case Terrain.TerrainType.DEEP_WATER:
                case Terrain.TerrainType.DESERT:
                case Terrain.TerrainType.CLEAR:
                    return 1;
                default:
                    return 0;
            }
        }

        public int GetScienceScore()
        {
            switch (TerType)
            {
                case Terrain.TerrainType.MOUNTAIN:
                case Terrain.TerrainType.DESERT:
                case Terrain.TerrainType.RIVERBEND:
                    return 1;
                default:
                    return 0;
            }
        }
        #endregion Terrain

        #region Units
        public bool IsUnOwned()
        {
            return Owner == Utility.Side.OTHER || Owner == Utility.Side.UNKNOWN;
        }

        /// <summary>
        /// True when the square is owned by another side of aSide's alliance. A side is not its own
        /// ally (as in SpyList.ContainsAllyOf): the path finder blocks allies' dwellings, and units
        /// must be able to leave and enter their own.
        /// </summary>
        public bool IsAlly(Utility.Side aSide)
        {
            return Owner != aSide && Utility.Work.mAlliances.IsSameAlliance(aSide, Owner);
        }

        /// <summary>
        /// A stack belongs to one side, so only the first unit is checked.
        /// </summary>
        public bool HasOurForce(Utility.Side aSide)
        {
            return Spies.GetCount() > 0 && Spies[0].SideValue == aSide;
        }

        /// <summary>
        /// True when some unit here is not in aSide's alliance.
        /// </summary>
        public bool HasEnemyForce(Utility.Side aSide)
        {
            return Spies.GetCount() > 0 && Spies.ContainsEnemyOf(aSide);
        }

        /// <summary>
        /// Units that can start an attack: fighting units (no Orcanomic units or objectives) with
        /// move points and hit points left that are not in a battle yet.
        /// </summary>
        public List<SpyItem> GetAvailableUnits()
        {
            List<SpyItem> units = new List<SpyItem>();
            foreach (SpyItem si in Spies)
            {
                if (si.IsEconomicUnit() || si.IsObjective())
                {
                    continue;
                }
                if (si.MovePoints <= 0 || si.GetEffectiveHp() <= 0)
                {
                    continue;
                }
                if (Utility.Work.Board.AttacksThisTurnL.GetByUnitId(si.IdValue) != null)
                {
                    continue;
                }
                units.Add(si);
            }
            return units;
        }

        /// <summary>
        /// The unit whose sprite has the given shape name, or null.
        /// </summary>
        public SpyItem GetUnitByImageName(string aName)
        {
            foreach (SpyItem si in Spies)
            {
                if (si.ImageRect != null && (si.ImageRect.Name == aName || si.ImageRect.TaggedName == aName))
                {
                    return si;
                }
            }
            return null;
        }

        /// <summary>
        /// One entry per Orcanomic unit here, in stack order; empty when there is none.
        /// </summary>
        public List<OrcaUnitLoc> GetOrcaUnits()
        {
            List<OrcaUnitLoc> oulL = new List<OrcaUnitLoc>();
            foreach (SpyItem si in Spies)
            {
                if (si is OrcanomicUnitItem oui)
                {
                    oulL.Add(new OrcaUnitLoc(oui, Row, Col));
                }
            }
            return oulL;
        }

        public OrcaUnitLoc GetFirstOrcaLoc()
        {
            return GetOrcaUnits().FirstOrDefault();
        }

        public OrcanomicUnitItem GetFirstOrcaUnit()
        {
            return Spies.GetFirstOrcaUnit();
        }

        /// <summary>
        /// Fills the stack up to 4 units of aUnitType for aSide at experience level aLevel.
        /// </summary>
        public void FillGoldenTroops(Utility.Side aSide, int aLevel, SpyItem.UnitType aUnitType)
        {
            for (int i = Spies.GetCount(); i < 4; i++)
            {
                string unitName = aUnitType.ToString() + "_" + Utility.Work.GetNextId().ToString();
                Spies.AddItem(GameBoard.CreateImageLessSpy(unitName, unitName, aSide, SpyItem.MissionType.NONE,
                    aLevel, aUnitType, SpyItem.IdentificationLevel.FULLY, new System.Windows.Point(0, 0)));
            }
        }

        /// <summary>
        /// The two help lines shown under the map while the mouse is over this square. Line 1
        /// describes the square, line 2 the unit under the mouse, or the stack when the mouse is
        /// not over a unit.
        /// </summary>
        public void SetHelpLines(SpyItem aUnit, ref string aLine1, ref string aLine2)
        {
            aLine1 = "[R" + Row.ToString() + ",C" + Col.ToString() + "] " + TerType.ToString() + ", " + Utility.GetOwningSideString(Owner);
            if (Town != null)
            {
                aLine1 += ", " + Utility.mAllSettings.GetNameFromDwellingLevel(Town.GovernmentBuilding.Level);
                if (Town.Population > 0)
                {
                    aLine1 += " Pop " + Town.Population.ToString();
                }
            }
            if (SideOnly != Utility.Side.UNKNOWN)
            {
                aLine1 += ", " + Utility.GetOwningSideString(SideOnly) + " only";
            }

            if (aUnit != null)
            {
                aLine2 = aUnit.GetSummary();
            }
            else if (Spies.GetCount() > 0)
            {
                aLine2 = Spies.GetCount().ToString() + " unit(s) of " + Utility.GetOwningSideString(Spies[0].SideValue);
            }
            else
            {
                aLine2 = "";
            }
        }
        #endregion Units

        #region Lists
        /// <summary>
        /// Sorts aList in place by distance from aCenter, nearest first.
        /// </summary>
        public static void SortFromSquare(List<Square> aList, Square aCenter)
        {
            aList.Sort((a, b) => Utility.GetDistance(a.ToPoint(), aCenter.ToPoint())
                .CompareTo(Utility.GetDistance(b.ToPoint(), aCenter.ToPoint())));
        }

        /// <summary>
        /// A battle's square list holds the defender's square first and the attackers' after it.
        /// </summary>
        public static List<Square> GetAttackerSquares(List<Square> aBattleSquares)
        {
            return aBattleSquares.Skip(1).ToList();
        }

        /// <summary>
        /// The units of aUnits still found, by id, on one of aSquares; null when aUnits is null.
        /// </summary>
        public static List<SpyItem> ReduceToStillIn(List<Square> aSquares, List<SpyItem> aUnits)
        {
            if (aUnits == null)
            {
                return null;
            }
            return aUnits.FindAll(u => aSquares.Exists(sq => sq.Spies.ContainsUnitId(u.IdValue)));
        }
        #endregion Lists
    }
}
