/*
 * Builds and queries a hex game board held as rows of Square objects. It generates maps with
 * random terrain rings, dwellings placed by quadrant, capitals and starting troops. It also tracks
 * territorial influence, computes paths and movement ranges, picks AI destinations and tallies
 * end-of-game conditions. Generation runs in a fixed order: reset Squares, lay a base plain, stamp
 * terrain, place dwellings and capitals, then add troops, because most troop placement reads each
 * player's capital row and column, which MakeCapital writes. Pathing rebuilds a Node grid on each
 * call and stores a found path in the destination square's Nodes list, which LocationAlongPath
 * later walks. A second group of methods links economy units (generators, factories, stores)
 * through Inputs and Outputs point lists and runs their production in repeated impulses each turn.
 */
using CommonLib;
using HexPathLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WpfGameLib;
using static OrcConquestLib.SpyItem;
using static OrcConquestLib.Square;
using static OrcConquestLib.Terrain;
using static OrcConquestLib.TownItem;
using static OrcConquestLib.VictoryCondition;
using static OrcConquestLib.Utility;

namespace OrcConquestLib
{
    /// <summary>
    /// Board state plus its generation and query logic; GetBoardRowsColumns and the scans built on
    /// it take the column count from row 0, so every row is expected to have the same length.
    /// </summary>
    public class GameBoard
    {
        /// <summary>
        /// Indexed as Squares[row][column]; GetAllSquares flattens it row by row, and that order
        /// decides which match "first" means in several lookups below.
        /// </summary>
        public List<List<Square>> Squares;      // list of rows of squares
        /// <summary>
        /// Attacks declared this turn; CancelAllAttacks empties it and GetAttackLetterByAtkId reads
        /// the letter assigned to an attacking unit from it.
        /// </summary>
        public BattleList AttacksThisTurnL;

        /// <summary>
        /// Shared NLog logger for the class; in this code only ResetOpacitytoDefault writes to it.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts with no rows, so GetSquare returns null for everything until one of the Create
        /// methods fills Squares.
        /// </summary>
        public GameBoard()
        {
            Squares = new List<List<Square>>();
            AttacksThisTurnL = new BattleList();
        }

        /// <summary>
        /// Each row list is new, but the Square objects put into it are the same instances as in
        /// aFrom (Square is a reference type, since GetSquare can return null for it), so changing
        /// a square through either board changes both. The attack list goes through BattleList's
        /// own copying constructor, or is replaced by an empty list when aFrom has none.
        /// </summary>
        public GameBoard(GameBoard aFrom)
        {
            Squares = new List<List<Square>>();
            if (aFrom?.Squares != null)
            {
                foreach (List<Square> r in aFrom.Squares)
                {
                    List<Square> n = new List<Square>();
                    foreach (Square s in r)
                    {
                        n.Add(s);
                    }
                    Squares.Add(n);
                }
            }
            if (aFrom.AttacksThisTurnL != null)
            {
                AttacksThisTurnL = new BattleList(aFrom.AttacksThisTurnL);
            }
            else
            {
                AttacksThisTurnL = new BattleList();
            }
        }

        /// <summary>
        /// Builds a fixed two-side layout on a 3 by 3 quadrant grid: the side keyed "white" gets
        /// the three quadrants whose first coordinate is 0, and the side keyed "green" gets the
        /// three whose first coordinate is 2. The middle quadrant of each group (second coordinate
        /// 1) holds the capital. aLeftDwellCol returns the column of the last green village placed.
        /// </summary>
        public void CreateBoardCharge(MapGeneratorData aMapData, bool aIsTutorial, out int aLeftDwellCol)
        {
            BoardQuadrant bq;

            Squares = new List<List<Square>>();


            // Draw base of plain clear with no-fog or shroud
            CreateBasePlain(aMapData.RowAmt, aMapData.ColAmt, Terrain.TerrainType.CLEAR);

            // Place terrain groups
            CreateTerrainGroups(aMapData.BaseTerrain, aMapData.RowAmt, aMapData.ColAmt);

            // LoadQuadrants splits the board's rows and columns into the 3 by 3 quadrants that
            // GetQuadrant looks up by point.
            BoardQuadrantList bqL = new BoardQuadrantList(3, 3);
            bqL.LoadQuadrants(aMapData.RowAmt, aMapData.ColAmt);
            // PlayerPosL must hold entries keyed "white" and "green"; Find returns null for a
            // missing key, and pp.Key would then throw.
            PlayerPosition pp = aMapData.PlayerPosL.Find(x => x.Key == "white");
            Utility.Side side = Utility.mAllSettings.GetSideValueFromPlayerKey(pp.Key);
            // The capital goes on the quadrant's centremost square with no column shift;
            // GenerateQuadrantVillage creates a neutral village there, and FillStartingDwelling
            // then upgrades it and hands it to the side.
            bq = bqL.GetQuadrant(new System.Drawing.Point(0, 1));
            Square sq = GenerateQuadrantVillage(bq, 0);
            FillStartingDwelling(aMapData.BaseTerrain, sq, side, pp.Ai, true);
            bq.SidesAssigned.Add(Side.WHITE);
            bq = bqL.GetQuadrant(new System.Drawing.Point(0, 0));
            sq = GenerateQuadrantVillage(bq, 1);
            FillStartingDwelling(aMapData.BaseTerrain, sq, side, pp.Ai, false);
            // Two objectives go into column 0, at the quadrant's first row plus one and at its
            // last row. Each is moved to the nearest land square without a town by
            // GetElgibleEdgeSquare, and a null result places no objective.
            Square sqQ = GetElgibleEdgeSquare(bq.FromQuadRow + 1, 0);
            sqQ?.GenerateObjective(side);
            sqQ = GetElgibleEdgeSquare(bq.ToQuadRow, 0);
            sqQ?.GenerateObjective(side);

            // The third white-group quadrant gets a village shifted one column and two objectives
            // near its first row and its last row minus one, passed Side.WHITE directly rather
            // than the looked-up side.
            bq = bqL.GetQuadrant(new System.Drawing.Point(0, 2));
            sq = GenerateQuadrantVillage(bq, 1);
            FillStartingDwelling(aMapData.BaseTerrain, sq, side, pp.Ai, false);
            sqQ = GetElgibleEdgeSquare(bq.FromQuadRow, 0);
            sqQ?.GenerateObjective(Side.WHITE);
            sqQ = GetElgibleEdgeSquare(bq.ToQuadRow - 1, 0);
            sqQ?.GenerateObjective(Side.WHITE);

            // The green side gets three dwellings, with column shifts 2, 0 and -2. All three of
            // its quadrants record GREEN in SidesAssigned, whereas in the white group only the
            // capital quadrant records WHITE.
            pp = aMapData.PlayerPosL.Find(x => x.Key == "green");
            Utility.Side curSide = Utility.mAllSettings.GetSideValueFromPlayerKey(pp.Key);
            bq = bqL.GetQuadrant(new System.Drawing.Point(2, 1));
            sq = GenerateQuadrantVillage(bq, 2);
            FillStartingDwelling(aMapData.BaseTerrain, sq, curSide, pp.Ai, true);
            bq.SidesAssigned.Add(Side.GREEN);
            bq = bqL.GetQuadrant(new System.Drawing.Point(2, 2));
            sq = GenerateQuadrantVillage(bq, 0);
            FillStartingDwelling(aMapData.BaseTerrain, sq, curSide, pp.Ai, false);
            bq.SidesAssigned.Add(Side.GREEN);
            bq = bqL.GetQuadrant(new System.Drawing.Point(2, 0));
            sq = GenerateQuadrantVillage(bq, -2);
            FillStartingDwelling(aMapData.BaseTerrain, sq, curSide, pp.Ai, false);
            bq.SidesAssigned.Add(Side.GREEN);

            // sq still refers to the last village made, in quadrant (2,0) and shifted two columns
            // left, so that village's column is what the caller receives.
            aLeftDwellCol = sq.Col;

            // One hex next to the white-keyed side's capital receives golden heavy infantry. The
            // call goes through Utility.Work.Board and depends on MakeCapital having already set
            // that player's capital row and column.
            PlayerItem humanPlayer = Utility.Work.mAlliances.GetPlayerFromSide(side);
            Utility.Work.Board.PlaceGoldenTroops(humanPlayer, 1, SpyItem.UnitType.HVY_INF);

            // Runs last so that every square ends the build with a fresh influence list holding
            // one zero per side.
            CreateInfluenceLists();
        }

        /// <summary>
        /// Looks only in column aCol, trying rows in this order: aRow, aRow-1, aRow+1, aRow-2,
        /// aRow+2, aRow-3, aRow+3. Example: with aRow 5 where rows 5 and 4 are water, row 6 is
        /// returned if it is land without a town. Off-board rows give null from GetSquare and are
        /// passed over; if none of the seven qualify, the result is null.
        /// </summary>
        private Square GetElgibleEdgeSquare(int aRow, int aCol)
        {
            int i;
            Square s = GetSquare(aRow, aCol);
            if (s != null && !s.IsWater() && s.Town == null)
            {
                return s;
            }

            for (i = 1; i < 4; i++)
            {
                s = GetSquare(aRow - i, aCol);
                if (s != null && !s.IsWater() && s.Town == null)
                {
                    return s;
                }
                s = GetSquare(aRow + i, aCol);
                if (s != null && !s.IsWater() && s.Town == null)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Expects aSq.Town to exist already. For a capital, MakeCapital must run before
        /// PutCapitalTroops, because those troops are placed at the player's CapitalRow/CapitalCol,
        /// which MakeCapital sets. Any other dwelling gets the TOWN government level from settings
        /// and one light infantry named after its type plus the next id.
        /// </summary>
        private void FillStartingDwelling(string aBaseTerrainType, Square aSq, Side aSide, PlayerItem.AiType aAi, bool aIsCapital)
        {
            if (aIsCapital)
            {
                MakeCapital(aBaseTerrainType, aSq, aSide);
                PutCapitalTroops(aSq, aSide, aAi);
            }
            else
            {
                aSq.Town.GovernmentBuilding.Level = Utility.mAllSettings.GetLevelFromTownType(TownItem.TownType.TOWN);
                string unitName = SpyItem.UnitType.LHT_INF.ToString()
                    + "_" + Utility.Work.GetNextId().ToString();
                CreatePlayerTrooper(aSq, aSide, unitName, SpyItem.UnitType.LHT_INF);
            }
            // The square and its town are both marked as the side's, so owner checks made through
            // either the square or the town agree.
            aSq.Owner = aSide;
            aSq.Town.Owner = aSide;
        }

        /// <summary>
        /// Random-map build. It resets Squares, lays the base plain, stamps terrain groups, builds
        /// the valid quadrant array, places each playing side, and finally garrisons the dwellings
        /// that are still neutral.
        /// </summary>
        public void CreateBoardMapGen(MapGeneratorData aMapData)
        {
            Squares = new List<List<Square>>();


            // Draw base of plain clear with no-fog or shroud
            Terrain.TerrainType basic = (aMapData.BaseTerrain == "Desert") ? Terrain.TerrainType.DESERT : Terrain.TerrainType.CLEAR;
            // "Desert" is the only BaseTerrain value that changes the base plain; any other value
            // starts every square as CLEAR.
            CreateBasePlain(aMapData.RowAmt, aMapData.ColAmt, basic);

            // Place terrain groups
            CreateTerrainGroups(aMapData.BaseTerrain, aMapData.RowAmt, aMapData.ColAmt);

            BoardQuadrantList bqL = BoardQuadrantList.CreateValidArray(aMapData.RowAmt, aMapData.ColAmt);

            // Must run before GarrisonNeutralDwellings, which garrisons only the towns still owned
            // by Side.OTHER after the sides have claimed theirs.
            PlacePlayersInQuadrants(bqL, aMapData);

            GarrisonNeutralDwellings(aMapData);
        }

        /// <summary>
        /// Candidates are the capital's neighbours at distance 1, excluding the capital itself and
        /// any square already holding a full stack of 4. Up to aHexCount of them are filled, in the
        /// order the ring list yields them. The second FillGoldenTroops argument is i*4 + 1, giving
        /// 1 for the first hex, 5 for the second and 9 for the third. If there are fewer valid
        /// neighbours than aHexCount, only those are filled.
        /// </summary>
        public void PlaceGoldenTroops(PlayerItem aPlayer, int aHexCount, UnitType aUnitType)
        {
            // Squares with a full stack (4 units) are left out.
            List<Square> sqL = GetAllValidSquaresWithinDistance(aPlayer.CapitalRow, aPlayer.CapitalCol, 1, false, false);

            for (int i = 0; i < sqL.Count && i < aHexCount; i++)
            {
                sqL[i].FillGoldenTroops(aPlayer.SideValue, i*4 + 1, aUnitType);
            }
        }

        /// <summary>
        /// Every town whose Town.Owner is OTHER passes to aSide through Square.SetOwner; towns held
        /// by any player are left alone.
        /// </summary>
        public void ConvertNeutralsToSide(Side aSide)
        {
            List<Square> townL = GetAllTowns();
            foreach (var t in townL)
            {
                if (t.Town.Owner == Side.OTHER)
                {
                    t.SetOwner(aSide);
                }
            }
        }

        /// <summary>
        /// The list is filtered on the square's Owner, and the loop then checks Town.Owner again,
        /// so a square whose owner and town owner differ is skipped. Each neutral town is first
        /// adjusted for the difficulty, then given troops.
        /// </summary>
        private void GarrisonNeutralDwellings(MapGeneratorData aMapData)
        {
            Utility.NeutralDifficulty neuDiff = aMapData.NeuDiff;
            List<Square> dwellingL = GetAllTowns().FindAll(x => x.Owner == Side.OTHER);

            // create ToList clone to prevent enumeration collection error
            foreach (var sq in dwellingL.ToList())
            {
                if (sq.Town?.Owner != Utility.Side.OTHER)
                {
                    continue;
                }
                sq.Town.AdjustForNeutralDifficulty(neuDiff);

                GenerateNeutralTroops(sq, neuDiff);

            }
        }

        /// <summary>
        /// Troop count by town type: a metropolis gets 4, a city 2 or 3, a town 2 with chance 59 in
        /// 100 (Next(100) above 40) and otherwise 1, and a village 1 with chance 39 in 100 and
        /// otherwise 0, plus one more on HARD. Other town types get none.
        /// </summary>
        private void GenerateNeutralTroops(Square dwellingSq, Utility.NeutralDifficulty neuDiff)
        {
            SpyItem.UnitType unitType;

            // NONE difficulty, or a square that is not a dwelling, gets no troops at all.
            if (neuDiff == Utility.NeutralDifficulty.NONE || !dwellingSq.IsDwelling())
            {
                return;
            }

            TownItem.TownType townType = dwellingSq.Town.GetTownType();
            int numTroops;
            switch (townType)
            {
                case TownItem.TownType.METROPOLIS:
                    numTroops = 4;
                    break;
                case TownItem.TownType.CITY:
                    numTroops = Utility.rnd.Next(2) + 2;
                    break;
                case TownItem.TownType.TOWN:
                    if (Utility.rnd.Next(100) > 40)
                    {
                        numTroops = 2;
                    }
                    else
                    {
                        numTroops = 1;
                    }
                    break;
                case TownItem.TownType.VILLAGE:
                    if (Utility.rnd.Next(100) > 60)
                    {
                        numTroops = 1;
                    }
                    else
                    {
                        numTroops = 0;
                    }
                    if (neuDiff == Utility.NeutralDifficulty.HARD)
                    {
                        numTroops++;
                    }
                    break;
                default:
                    numTroops = 0;
                    break;
            }

            // Starting level bonus is 1 on MEDIUM or HARD and 0 otherwise. It is passed to
            // CreatePlayerTrooper as the trooper's level itself, not added to any player's
            // starting level.
            int levelAdd = (neuDiff == NeutralDifficulty.MEDIUM
                || neuDiff == NeutralDifficulty.HARD) ? 1 : 0;

            // For a metropolis or a city, levelAdd rises before each trooper, so levels climb
            // within one garrison. Example: a city on MEDIUM with 3 troopers gives levels 2, 3 and
            // 4. Towns and villages keep the base value. Each metropolis, city and town trooper
            // has a 79 in 100 chance of guard, heavy or medium infantry respectively, and is
            // otherwise heavy, medium or light infantry; other dwellings always get light
            // infantry.
            for (int i = 0; i < numTroops; i++)
            {
                switch (townType)
                {
                    case TownItem.TownType.METROPOLIS:
                        if (Utility.rnd.Next(100) > 20)
                        {
                            unitType = SpyItem.UnitType.GRD_INF;
                        }
                        else
                        {
                            unitType = SpyItem.UnitType.HVY_INF;
                        }
                        levelAdd++;
                        break;
                    case TownItem.TownType.CITY:
                        if (Utility.rnd.Next(100) > 20)
                        {
                            unitType = SpyItem.UnitType.HVY_INF;
                        }
                        else
                        {
                            unitType = SpyItem.UnitType.MED_INF;
                        }
                        levelAdd++;
                        break;
                    case TownItem.TownType.TOWN:
                        if (Utility.rnd.Next(100) > 20)
                        {
                            unitType = SpyItem.UnitType.MED_INF;
                        }
                        else
                        {
                            unitType = SpyItem.UnitType.LHT_INF;
                        }
                        break;
                    default:
                        unitType = SpyItem.UnitType.LHT_INF;
                        break;
                }

                // Names are the unit type, an underscore and the next id from Utility.Work; every
                // neutral trooper is fully identified.
                string unitName = unitType.ToString()
                    + "_" + Utility.Work.GetNextId().ToString();
                CreatePlayerTrooper(dwellingSq.Row, dwellingSq.Col, Utility.Side.OTHER, unitName, unitType, SpyItem.IdentificationLevel.FULLY, levelAdd);
            }
        }
        /// <summary>
        /// Each playing side first claims dwellings in its own quadrant. The map is then topped up
        /// with neutral villages until the town count reaches DwAmt, using only squares off the
        /// board's outer rows and columns. The top-up tries spacing 3 first, then spacing 1 for
        /// whatever is left.
        /// </summary>
        private void PlacePlayersInQuadrants(BoardQuadrantList bqL, MapGeneratorData aMapData)
        {
            int i;
            List<Utility.Side> sideL = aMapData.GetPlayingSides();

            for (i = 0; i < sideL.Count; i++)
            {
                AssignDwellingsTroopsInQuadrant(sideL[i], bqL, aMapData);
            }

            int numTowns = GetAllTowns().Count;
            List<Square> allSquares = GetAllSquares();
            RemoveEdgeSquares(allSquares);
            // Example: DwAmt 20 with 8 towns after the sides are placed leaves rem 12. If only 9
            // fit at spacing 3, the remaining 3 are tried at spacing 1. If DwAmt is already met or
            // exceeded, no villages are added.
            if (aMapData.DwAmt - numTowns > 0)
            {
                int rem = aMapData.DwAmt - numTowns;
                List<Square> villageL = GenerateVillages(aMapData.BaseTerrain, rem, 3, allSquares);
                if (villageL.Count < rem)
                {
                    // The second pass reuses allSquares, from which the first pass removed every
                    // square it rejected, so it draws only from squares still in that list.
                    villageL = GenerateVillages(aMapData.BaseTerrain, rem - villageL.Count, 1, allSquares);
                }
            }
        }

        /// <summary>
        /// A side whose corner is ANY gets a random quadrant; any other corner value selects that
        /// corner's quadrant. The chosen quadrant records the side in SidesAssigned before any
        /// dwellings are made.
        /// </summary>
        private void AssignDwellingsTroopsInQuadrant(Utility.Side curSide, BoardQuadrantList bqL, MapGeneratorData aMapData)
        {
            Utility.CornerType ct = aMapData.GetSideCorner(curSide);
            System.Drawing.Point p = ct == Utility.CornerType.ANY
                ? bqL.GetRandomQuadrant(curSide)
                : bqL.GetCornerQuadrant(ct);

            BoardQuadrant bq = bqL.GetQuadrant(p);
            bq.SidesAssigned.Add(curSide);
            int numDwellings = aMapData.GetSideDwellings(curSide);
            List<Square> sL = bq.GetQuadrantSquares();
            // Dwellings are tried at spacing 3 first. GenerateVillages removes rejected squares
            // from the list it is given, which is why the fallback at spacing 1 asks the quadrant
            // for a fresh square list.
            List<Square> dwellingL = GenerateVillages(aMapData.BaseTerrain, numDwellings, 3,  sL);
            if (dwellingL.Count != numDwellings)
            {
                sL = bq.GetQuadrantSquares();
                List<Square> villageL = GenerateVillages(aMapData.BaseTerrain, numDwellings - dwellingL.Count, 1, sL);
                if (villageL.Count < (numDwellings - dwellingL.Count))
                {
                    // If both passes fall short, an error is shown and the method returns, so this
                    // side gets no capital and no troops here.
                    ResultBox.ShowError("Only " + dwellingL.Count.ToString() + " of " + numDwellings.ToString() + " dwellings placed");
                    return;
                }
                dwellingL.AddRange(villageL);
            }
            PlayerItem.AiType aiType = aMapData.GetSideAi(curSide);
            // Dwellings are ordered outward from the quadrant centre. The first becomes the
            // capital and each later one gets a single light infantry; if fewer dwellings exist
            // than requested, only those are assigned.
            List<Square> orderedSqL = GetFromCenterOut(bq, numDwellings);
            if (orderedSqL.Count < numDwellings)
            {
                numDwellings = orderedSqL.Count;
            }
            for (int i = 0; i < numDwellings; i++)
            {
                SetDwellingToSide(aMapData.BaseTerrain, orderedSqL[i], (i == 0), curSide, aiType);
            }
        }

        /// <summary>
        /// Collects the quadrant's dwellings (passing true to GetQuadrantDwellings). If there are
        /// fewer than needed it shows an error and lowers the target to the number found. It then
        /// sorts them by distance from the centremost dwelling through Square.SortFromSquare, so
        /// index 0 is the one nearest the centre.
        /// </summary>
        private List<Square> GetFromCenterOut(BoardQuadrant bq, int aNumDwellings)
        {
            List<Square> dwellingL = bq?.GetQuadrantDwellings(true);
            if (dwellingL == null || dwellingL.Count < aNumDwellings)
            {
                ResultBox.ShowError("Quadrant has not enough dwellings");
                dwellingL = dwellingL ?? new List<Square>();
                aNumDwellings = dwellingL.Count;
            }

            Square sq = bq.GetCentermostSquare(dwellingL);
            Square.SortFromSquare(dwellingL, sq);
            if (dwellingL.Count < aNumDwellings)
            {
                ResultBox.ShowError("Not enough available dwellings (" + dwellingL.Count.ToString() + ")");

                return null;
            }
            return dwellingL;
        }

        /// <summary>
        /// Ownership is set on the square and the town before anything else. For a capital the same
        /// order holds as elsewhere: MakeCapital first, so the capital troops land on the
        /// coordinates it records.
        /// </summary>
        private void SetDwellingToSide(string aBaseTerrain, Square sq, bool aIsCapital, Utility.Side curSide, PlayerItem.AiType aAiType)
        {
            sq.Owner = curSide;
            sq.Town.Owner = curSide;
            if (aIsCapital)
            {

                MakeCapital(aBaseTerrain, sq, curSide);
                PutCapitalTroops(sq, curSide, aAiType);
            }
            else
            {
                string unitName = SpyItem.UnitType.LHT_INF.ToString()
                    + "_" + Utility.Work.GetNextId().ToString();

                CreatePlayerTrooper(sq, curSide, unitName, SpyItem.UnitType.LHT_INF);
            }
        }

        /// <summary>
        /// A HUMAN side, and any AI type other than HOSTILE or STAGNANT, gets three troopers:
        /// medium infantry, light cavalry and light bowmen, named after the side plus "1" to "3".
        /// HOSTILE and STAGNANT get only the medium infantry. Each goes to the capital at one level
        /// above the player's starting level.
        /// </summary>
        private void PutCapitalTroops(Square sq, Utility.Side curSide, PlayerItem.AiType aAiType)
        {
            if (aAiType == PlayerItem.AiType.HUMAN)
            {
                CreatePlayerTrooper(curSide, curSide.ToString() + "1",
                    SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 1);
                CreatePlayerTrooper(curSide, curSide.ToString() + "2",
                    SpyItem.UnitType.LHT_CAV, SpyItem.IdentificationLevel.FULLY, 1);
                CreatePlayerTrooper(curSide, curSide.ToString() + "3",
                    SpyItem.UnitType.LHT_BOW, SpyItem.IdentificationLevel.FULLY, 1);
            }
            else if (aAiType == PlayerItem.AiType.HOSTILE || aAiType == PlayerItem.AiType.STAGNANT)
            {
                CreatePlayerTrooper(curSide, curSide.ToString() + "1",
                    SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 1);
            }
            else
            {
                CreatePlayerTrooper(curSide, curSide.ToString() + "1",
                    SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 1);
                CreatePlayerTrooper(curSide, curSide.ToString() + "2",
                    SpyItem.UnitType.LHT_CAV, SpyItem.IdentificationLevel.FULLY, 1);
                CreatePlayerTrooper(curSide, curSide.ToString() + "3",
                    SpyItem.UnitType.LHT_BOW, SpyItem.IdentificationLevel.FULLY, 1);
            }
        }

        /// <summary>
        /// Places a neutral village on the quadrant's centremost square, shifted aColMod columns
        /// within the same row. The shifted square must lie on the board, because the square
        /// returned by GetSquare is used without a null check.
        /// </summary>
        private Square GenerateQuadrantVillage(BoardQuadrant aBq, int aColMod)
        {
            List < Square > quadSqL = aBq.GetQuadrantSquares();
            Square sqV;

            Square midSq = aBq.GetCentermostSquare(quadSqL);
            sqV = Utility.Work.Board.GetSquare(midSq.Row, midSq.Col + aColMod);
            sqV.GenerateVillage(Side.OTHER);
            return sqV;
        }

        /// <summary>
        /// Makes numDwellings attempts. An attempt that finds no room is skipped, so fewer villages
        /// than requested can be returned. A found spot goes to TownItem.GetDesirableCityLocations,
        /// with its flag true only when spacing is 1 or less, and the first location it returns
        /// receives the town.
        /// </summary>
        private List<Square> GenerateVillages(string aBaseTerrain, int numDwellings, int aMinDistance, List<Square> allSquares)
        {
            List<Square> villageL = new List<Square>();
            int i, row, col;
            for (i = 0; i < numDwellings; i++)
            {
                if (!GetAvailableDwellingSquare(allSquares, aMinDistance, out row, out col))
                {
                    continue;
                }
                List<Square> fullDwellingL = TownItem.GetDesirableCityLocations(row, col, (aMinDistance <= 1));
                if (fullDwellingL.Count > 0)
                {
                    int foodLvl = 1 + Utility.rnd.Next(1);
                    int indLvl = 1 + Utility.rnd.Next(1);
                    int trdLvl = Utility.rnd.Next(2);
                    int sciLvl = Utility.rnd.Next(1);
                    if (aBaseTerrain == "Desert")
                    {
                        // On desert maps the village square becomes CLEAR with chance 29 in 100
                        // (Next(100) above 70); otherwise its terrain is kept.
                        fullDwellingL[0].TerType =  (Utility.rnd.Next(100) > 70) ? Terrain.TerrainType.CLEAR : fullDwellingL[0].TerType;
                    }
                    // Population is 10 + Next(30), so 10 to 39, and the trade level is 0 or 1. The
                    // TownItem is built with the square's current owner, and the next two lines
                    // then set both the square's and the town's owner to OTHER.
                    fullDwellingL[0].Town = new TownItem(fullDwellingL[0].Row, fullDwellingL[0].Col, fullDwellingL[0].Owner, 10 + Utility.rnd.Next(30), foodLvl, indLvl, trdLvl, sciLvl, 0);
                    fullDwellingL[0].Owner = Utility.Side.OTHER;
                    fullDwellingL[0].Town.Owner = Utility.Side.OTHER;
                    villageL.Add(fullDwellingL[0]);
                }
            }
            return villageL;
        }

        /// <summary>
        /// Edge means row 0, column 0, the last row or the last column. The loop runs backward so
        /// that each removal does not shift entries that have not been checked yet.
        /// </summary>
        private void RemoveEdgeSquares(List<Square> allSquares)
        {
            int numRows = GetNumRows();
            int numCols = GetNumCols();
            for (int i = allSquares.Count-1; i >= 0; i--)
            {
                Square sq = allSquares[i];
                if (sq.Row == 0 || sq.Col == 0
                    || sq.Row == numRows - 1 || sq.Col == numCols - 1)
                {
                    allSquares.Remove(sq);
                }
            }
        }

        /// <summary>
        /// Makes up to 230 random picks. A pick with a dwelling within aMinDistance is removed from
        /// the caller's list, so the list shrinks across calls. An accepted square stays in the
        /// list, but once a dwelling sits on or near it, it is rejected on a later call. Returns
        /// false with -1, -1 if the list runs empty or all picks fail.
        /// </summary>
        private bool GetAvailableDwellingSquare(List<Square> allSquares, int aMinDistance, out int r, out int c)
        {
            int i, idx;
            for (i = 0; i < 230; i++)
            {
                if (allSquares.Count < 1)
                {
                    r = c = -1;
                    return false;
                }
                idx = Utility.rnd.Next(allSquares.Count);
                Square sq = allSquares[idx];
                if (!IsDwellingWithinDistance(aMinDistance, sq.Row, sq.Col))
                {
                    r = sq.Row;
                    c = sq.Col;
                    return true;
                }
                allSquares.Remove(sq);
            }

            r = c = -1;
            return false;
        }

        /// <summary>
        /// Both include flags are true, so a dwelling on the square itself, or under a full stack,
        /// still counts as nearby.
        /// </summary>
        private bool IsDwellingWithinDistance(int aRange, int aRow, int aCol)
        {
            return (GetAllValidSquaresWithinDistance(aRow, aCol, aRange, true, true).Find(x => x.IsDwelling()) != null);
        }

        /// <summary>
        /// Fixed-grid generator. Sites step across the board from a start offset, each step being
        /// the gap plus 0 to 2 (Next(3)). Example outside the tutorial: rows start at 4 and advance
        /// by 6, 7 or 8 while they stay below aNumRows - 6, and columns work the same way. Each
        /// site that gets a location holds a neutral town with food level 1.
        /// </summary>
        public void CreateBoard(int aNumRows, int aNumCols, bool aIsTutorial)
        {
            Squares = new List<List<Square>>();

            // Draw base of plain clear with no-fog or shroud
            CreateBasePlain(aNumRows, aNumCols, Terrain.TerrainType.CLEAR);

            // Place terrain groups
            CreateTerrainGroups("Mixed", aNumRows, aNumCols);

            // Generate Cities and place
            int rAStr, cAStr, rBStr, cBStr;
            if (aIsTutorial)
            {
                rAStr = 2;
                cAStr = 2;
                rBStr = 3;
                cBStr = 3;
            }
            else
            {
                rAStr = 4;
                cAStr = 4;
                rBStr = 6;
                cBStr = 6;
            }

            // midRow ends as the index of the last site made on row 4, and midCol as the index of
            // the last site made in column 4. Both stay 1 if no site lands there, which is always
            // the case in the tutorial, since from start 2 each step is at least 3.
            int midRow = 1;
            int midCol = 1;
            List<Square> sqL = new List<Square>();
            bool isOrcanomic = Utility.Work.IsOrcanomics;
            for (int rA = rAStr; rA < aNumRows - rBStr; rA += Utility.rnd.Next(3) + rBStr)
            {
                for (int cA = cAStr; cA < aNumCols - cBStr; cA += Utility.rnd.Next(3) + cBStr)
                {
                    List<Square> fullFL = GetDesirableCityLocations(rA, cA, false);
                    if (fullFL.Count > 0)
                    {
                        fullFL[0].Town = new TownItem(fullFL[0].Row, fullFL[0].Col, fullFL[0].Owner, 10 + Utility.rnd.Next(30), 1, 0, 0, 0, 0);
                        fullFL[0].Owner = Utility.Side.OTHER;
                        fullFL[0].Town.Owner = Utility.Side.OTHER;
                        sqL.Add(fullFL[0]);

                        if (rA == 4)
                        {
                            midRow = sqL.Count - 1;
                        }
                        if (cA == 4)
                        {
                            midCol = sqL.Count - 1;
                        }
                    }
                }
            }

            // Tutorial layout: the first site becomes GREEN's capital and the last becomes
            // BLACK's. Troops are created after the capitals so that they land on them. The four
            // neutral troopers go to fixed squares and are skipped on water or on squares already
            // occupied.
            if (aIsTutorial)
            {
                MakeCapital("Mixed", sqL[0], Side.GREEN);
                MakeCapital("Mixed", sqL[sqL.Count - 1], Side.BLACK);

                CreatePlayerTrooper(Side.GREEN, "Pierre", SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.GREEN, "Lafete", SpyItem.UnitType.MED_CAV, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.GREEN, "Lovely", SpyItem.UnitType.MED_BOW, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.BLACK, "Boris", SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 0);

                PlaceNeutralTrooper(3, 6, "Fredski");
                PlaceNeutralTrooper(3, 12, "Fredalina");
                PlaceNeutralTrooper(9, 6, "Fredswa");
                PlaceNeutralTrooper(9, 12, "Fredston");

            }
            else if (isOrcanomic)
            {
                // Economy mode uses the same two-capital layout but gives GREEN a worker instead
                // of infantry and lays out the starter economy around GREEN's capital only.
                MakeCapital("Mixed", sqL[0], Side.GREEN);
                AdjustCapitalHexes(sqL[0]);
                MakeCapital("Mixed", sqL[sqL.Count - 1], Side.BLACK);

                CreatePlayerTrooper(Side.GREEN, "Pierre", SpyItem.UnitType.WORKER, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.GREEN, "Lafete", SpyItem.UnitType.MED_CAV, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.GREEN, "Lovely", SpyItem.UnitType.MED_BOW, SpyItem.IdentificationLevel.FULLY, 0);
                CreatePlayerTrooper(Side.BLACK, "Boris", SpyItem.UnitType.MED_INF, SpyItem.IdentificationLevel.FULLY, 0);

                PlaceNeutralTrooper(3, 6, "Fredski");
                PlaceNeutralTrooper(3, 12, "Fredalina");
                PlaceNeutralTrooper(9, 6, "Fredswa");
                PlaceNeutralTrooper(9, 12, "Fredston");

            }
            else
            {
                // Four-side layout. It needs at least seven sites, because sqL[6] may be read. If
                // midRow or midCol is 0 or the last index, two sides share one capital square, and
                // the later MakeCapital call overwrites the earlier population setup.
                MakeCapital("Mixed", sqL[0], Side.GREEN);
                MakeCapital("Mixed", sqL[sqL.Count - 1], Side.BLACK);
                MakeCapital("Mixed", sqL[midRow], Side.PURPLE);
                MakeCapital("Mixed", sqL[midCol], Side.WHITE);

                // The neutral garrison goes in site 3, or in site 6 if 3 already holds units or
                // became a capital.
                Square sqV = sqL[3];
                if (sqV.Spies.GetCount() > 0 || midRow == 3 || midCol == 3 || sqL.Count - 1 == 3)
                {
                    sqV = sqL[6];
                }
                // The garrison square is set to OTHER before CreateStartingForces, which puts the
                // side troops on the capitals and one neutral trooper here.
                sqV.Owner = Side.OTHER;
                CreateStartingForces(sqV);
            }

            // Rebuilds influence lists over the finished board, as the other builders do.
            CreateInfluenceLists();
        }

        /// <summary>
        /// Returns the capital square only while aSide still owns it. The result is null when there
        /// is no such player, when the stored coordinates are off the board, or when another side
        /// holds the square.
        /// </summary>
        public Square GetCapital(Side aSide)
        {
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            if (player != null)
            {
                Square sq = GetSquare(player.CapitalRow, player.CapitalCol);
                if (sq != null && sq.Owner != aSide)
                {
                    return null;
                }
                return sq;
            }
            return null;
        }

        /// <summary>
        /// Adds one level-1 light infantry for OTHER, unless the square is water or already has
        /// units. The square must be on the board, because sq is used without a null check.
        /// </summary>
        private void PlaceNeutralTrooper(int aRow, int aCol, string aName)
        {
            Square sq = GetSquare(aRow, aCol);
            if (sq.IsWaterSquare())
            {
                return;
            }
            if (sq.Spies.GetCount() > 0)
            {
                return;
            }

            AddSpyToLocation(aRow, aCol, aName, aName, Side.OTHER, SpyItem.MissionType.NONE, 1, SpyItem.UnitType.LHT_INF, SpyItem.IdentificationLevel.FULLY, new Point(0, 0), 0);
        }

        /// <summary>
        /// Replaces each square's Influences with one zero per Side enum value. Other methods index
        /// the list by (int)Side, which requires the enum's values to run 0, 1, 2 and so on. This
        /// must run before ClearInfluence, InfluenceSurroundingArea or ChangeOwnershipByInfluence.
        /// </summary>
        public void CreateInfluenceLists()
        {
            IEnumerable<Side> sides = Utility.EnumUtil.GetValues<Side>();

            List<Square> sqL = GetAllSquares();

            foreach (var sq in sqL)
            {
                sq.Influences = new List<int>();
                foreach (var s in sides)
                {
                    sq.Influences.Add(0);
                }
            }
        }

        /// <summary>
        /// Clears the active-battle flag on every square so that next turn starts with no square
        /// marked.
        /// </summary>
        public void ClearActiveBattle()
        {
            List<Square> sqL = GetAllSquares();

            foreach (var sq in sqL)
            {
                sq.IsInActiveBattle = false;
            }
        }

        /// <summary>
        /// Zeroes the existing lists in place rather than replacing them, so they need the size
        /// that CreateInfluenceLists gave them.
        /// </summary>
        public void ClearInfluence()
        {
            List<Square> sqL = GetAllSquares();
            List<Side> sl = Utility.EnumUtil.GetValues<Side>().ToList();


            foreach (var sq in sqL)
            {
                for (int i = 0; i < sl.Count; i++)
                {
                    sq.Influences[i] = 0;
                }
            }
        }

        /// <summary>
        /// Returns every square holding at least one unit, in row-major order.
        /// </summary>
        public List<Square> GetUnitSquares()
        {
            List<Square> sqL = GetAllSquares();

            return sqL.FindAll(x => x.Spies.GetCount() > 0).ToList();
        }

        /// <summary>
        /// The side of a square is judged from its first unit only; the rest of the stack is not
        /// checked.
        /// </summary>
        public List<Square> GetUnitSquares(Side aSide)
        {
            List<Square> sqL = GetAllSquares();

            return sqL.FindAll(x => x.Spies.GetCount() > 0 && x.Spies[0].SideValue == aSide).ToList();
        }
        /// <summary>
        /// A square with units goes to the first unit's side. Any other square goes to the side
        /// with the highest influence if that score is above 0, and otherwise becomes UNKNOWN.
        /// Example: WHITE 30 and GREEN 15 gives WHITE; all zeros give UNKNOWN.
        /// </summary>
        public void ChangeOwnershipByInfluence()
        {
            List<Square> sqL = GetAllSquares();
            List<Side> sl = Utility.EnumUtil.GetValues<Side>().ToList();

            foreach (var sq in sqL)
            {
                // always override ownership if unit there
                if (sq.Spies.GetCount() > 0)
                {
                    sq.Owner = sq.Spies[0].SideValue;
                    continue;
                }
                List<Tuple<int, Side>> scoreL = new List<Tuple<int, Side>>();
                foreach (var s in sl)
                {
                    scoreL.Add(new Tuple<int, Side>(sq.Influences[(int)s], s));
                }

                // Sorted highest first. When two sides tie for the top score, the winner depends
                // on List.Sort, which does not keep the original order.
                scoreL.Sort((a, b) => (b.Item1 - a.Item1));
                if (scoreL[0].Item1 > 0)
                {
                    if (sq.Owner != scoreL[0].Item2)
                    {
                        sq.Owner = scoreL[0].Item2;
                    }
                }
                else
                {
                    sq.Owner = Side.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Squares with population above 0; GetAllTowns applies the same test.
        /// </summary>
        public List<Square> GetPopulatedSquares()
        {
            List<Square> sqL = GetAllSquares().FindAll(x => x.GetPopulation() > 0).ToList();
            return sqL;
        }

        /// <summary>
        /// Power starts at population + 10 (0 for a square without a town) and halves on each ring,
        /// stopping once it reaches 0 or after ring 9. Example: population 50 gives 60, 30, 15, 7,
        /// 3 and 1 to rings 0 through 5. Influence goes to the slot of the square's current owner,
        /// so a town owned by UNKNOWN feeds the UNKNOWN slot.
        /// </summary>
        public void InfluenceSurroundingArea(Square aSq)
        {
            int ring, power;
            power = aSq.Town != null ? aSq.Town.Population + 10 : 0;

            for (ring = 0; ring < 10; ring++)
            {
                List<Square> ringL = Utility.GetValidInRing(aSq.Row, aSq.Col, ring);
                foreach (var sq in ringL)
                {
                    sq.Influences[(int)aSq.Owner] += power;
                }
                // Integer halving, so a power of 1 becomes 0 and the loop ends after that ring.
                power = power / 2;
                if (power < 1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sets population 50, levels 3 for food, industry, trade and science, and government level
        /// 1, then records the capital's coordinates on the player. On desert maps the square
        /// becomes DESERT with chance 29 in 100 and CLEAR otherwise. aTownSquare.Town must already
        /// exist.
        /// </summary>
        private void MakeCapital(string aBaseTerrainType, Square aTownSquare, Utility.Side aSide)
        {
            TownItem town;
            if (aBaseTerrainType == "Desert")
            {
                aTownSquare.TerType = (Utility.rnd.Next(100) > 70) ? Terrain.TerrainType.DESERT : Terrain.TerrainType.CLEAR;
            }
            town = aTownSquare.Town;
            town.SetPopulation(50);
            town.FoodBuilding.Level = 3;
            town.IndBuilding.Level = 3;
            town.TradeBuilding.Level = 3;
            town.ScienceBuilding.Level = 3;
            town.GovernmentBuilding.Level = 1;

            // The capital coordinates are written only when a player exists for the side. Later
            // calls such as CreatePlayerTrooper(side, ...) read these coordinates.
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            if (player != null)
            {
                player.CapitalRow = aTownSquare.Row;
                player.CapitalCol = aTownSquare.Col;
            }
        }

        /// <summary>
        /// Expects 7 squares when aSq itself is included and 6 otherwise. When
        /// aRequireAllSquaresPresent is set, any missing neighbour fails the test, whether it lies
        /// off the board or was dropped as a full stack because aIncludeFull is false. Every square
        /// returned must have the same Owner as aSq.
        /// </summary>
        public bool AdjacentHexesOwnedByUs(Square aSq, bool aRequireAllSquaresPresent, bool aIncludeSelf , bool aIncludeFull)
        {
            int totalsqs = aIncludeSelf ? 7 : 6;
            List<Square> sqL = GetAllValidSquaresWithinDistance(aSq.Row, aSq.Col, 1, aIncludeSelf, aIncludeFull);
            if (sqL.Count < totalsqs && aRequireAllSquaresPresent) // special for settling squares
            {
                return false;
            }
            foreach (var sq in sqL)
            {
                if (sq.Owner != aSq.Owner)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Ring offsets are looked up per column through GetRingListByColumn, then turned into
        /// on-board squares. When aIncludeFull is false, squares with 4 or more units are dropped,
        /// and if every square is full the result is empty.
        /// </summary>
        public List<Square> GetAllValidSquaresWithinDistance(int aRow, int aCol, int aDistance, bool aIncludeSelf, bool aIncludeFull)
        {
            RingList rl = Utility.GetRingListByColumn(aCol);
            List<RingItem> fullRingL = rl.GetAllRingItemsWithinDistance(aDistance, aIncludeSelf);
            List<Square> validInRing = Utility.GetValidInRingItems(aRow, aCol, fullRingL);

            if (!aIncludeFull && validInRing.Count > 0)
            {
                List<Square> tempSq = validInRing.Where(x => x.Spies.GetCount() < 4).ToList();
                if (tempSq.Count < validInRing.Count)
                {
                    validInRing = tempSq;
                }
            }
            return validInRing;
        }

        /// <summary>
        /// Land squares with no units in one column, top row first.
        /// </summary>
        public List<Square> GetAllValidSquaresAtColumn(int aCol)
        {
            List<Square> validSquareL = new List<Square>();

            for (int row = 0; row < GetNumRows(); row++)
            {
                Square sq = GetSquare(row, aCol);
                if (sq != null && !sq.IsWater() && sq.Spies.GetCount() <= 0)
                {
                    validSquareL.Add(sq);
                }
            }
            return validSquareL;
        }

        /// <summary>
        /// Only squares exactly aDistance rings away, filtered for full stacks the same way as
        /// GetAllValidSquaresWithinDistance.
        /// </summary>
        public List<Square> GetAllValidSquaresAtRing(int aRow, int aCol, int aDistance, bool aIncludeFull)
        {
            RingList rl = Utility.GetRingListByColumn(aCol);

            RING ring = rl.GetItem(aDistance);
            List<Square> validInRing = Utility.GetValidInRingItems(aRow, aCol, ring.items);

            if (!aIncludeFull && validInRing.Count > 0)
            {
                List<Square> tempSq = validInRing.Where(x => x.Spies.GetCount() < 4).ToList();
                if (tempSq.Count < validInRing.Count)
                {
                    validInRing = tempSq;
                }
            }
            return validInRing;

        }

        /// <summary>
        /// Estimates the number of hex steps by repeated ring searches of radius 10. Each round
        /// either finds aToSq or hops to the square nearest to it, for at most 20 rounds. Returns
        /// -1 if the target is still not found after that.
        /// </summary>
        public int GetHexDistance(Square aFromSq, Square aToSq)
        {
            double closestDist = 9999999.0;
            Square closestSq = null;
            Square fromSq = aFromSq;
            int newDist = 0;
            int dist;
            int searchDist = 10;
            for (int i = 0; i < 20; i++)
            {
                if (FoundHex(fromSq, aToSq, newDist, searchDist, out closestDist, out closestSq, out dist))
                {
                    return dist;
                }
                fromSq = closestSq;
                newDist = dist;
            }
            return -1;
        }

        /// <summary>
        /// Scans rings 1 to searchDist around aFromSq. Finding aToSq returns curDist + ring.
        /// Otherwise the next hop is the on-board, non-water square in those rings closest to the
        /// target in straight-line distance, and newDist becomes curDist + searchDist whatever ring
        /// that square is on. Example: a target 13 rings out fails the first scan and adds 10; from
        /// the hop it is found on ring 3, giving 13.
        /// </summary>
        private bool FoundHex(Square aFromSq, Square aToSq, int curDist, int searchDist, out double closestDist, out Square closestSq, out int newDist)
        {
            int ring, row, col, r, c;
            double dist;
            RingList rl = Utility.GetRingListByColumn(aFromSq.Col);
            List<RingItem> ringItemL;
            closestDist = 9999999.0;
            r = c = -1;
            closestSq = null;
            newDist = 999999;
            for (ring = 1; ring <= searchDist; ring++)
            {
                ringItemL = rl.GetItem(ring).items;
                foreach (var ri in ringItemL)
                {
                    row = aFromSq.Row + ri.row;
                    col = aFromSq.Col + ri.col;
                    if (row == aToSq.Row && col == aToSq.Col)
                    {
                        closestDist = 0.0;
                        closestSq = aToSq;
                        newDist = curDist + ring;
                        return true;
                    }
                    Square sq = GetSquare(row, col);
                    if (sq != null && !sq.IsWaterSquare())
                    {
                        dist = Utility.GetDistance(new System.Drawing.Point(row, col), new System.Drawing.Point(aToSq.Row, aToSq.Col));
                        if (dist < closestDist)
                        {

                            r = row;
                            c = col;
                            closestDist = dist;
                        }
                    }
                }
            }
            // r and c stay -1 when every scanned square is off-board or water, in which case
            // GetSquare returns null for the next hop.
            closestSq = GetSquare(r, c);
            newDist = curDist + searchDist;
            return false;
        }

        /// <summary>
        /// Gives the four sides their starting troops at their capitals, with GREEN getting three,
        /// all at their player's starting level. Then adds one neutral level-1 light infantry at
        /// aNeutralVillage. The capitals must already be recorded.
        /// </summary>
        private void CreateStartingForces(Square aNeutralVillage)
        {
            CreatePlayerTrooper(Side.WHITE, "Michael", UnitType.MED_INF, IdentificationLevel.FULLY, 0);
            CreatePlayerTrooper(Side.BLACK, "Boris", UnitType.MED_INF, IdentificationLevel.FULLY, 0);
            CreatePlayerTrooper(Side.PURPLE, "Heinz", UnitType.MED_INF, IdentificationLevel.FULLY, 0);

            CreatePlayerTrooper(Side.GREEN, "Pierre", UnitType.MED_INF, IdentificationLevel.FULLY, 0);
            CreatePlayerTrooper(Side.GREEN, "Lafete", UnitType.MED_CAV, IdentificationLevel.FULLY, 0);
            CreatePlayerTrooper(Side.GREEN, "Lovely", UnitType.MED_BOW, IdentificationLevel.FULLY, 0);

            AddSpyToLocation(aNeutralVillage.Row, aNeutralVillage.Col, "Fred", "Fred", Side.OTHER, SpyItem.MissionType.NONE, 1, SpyItem.UnitType.LHT_INF, SpyItem.IdentificationLevel.FULLY, new Point(0, 0), 0);
        }

        /// <summary>
        /// Places the trooper at the side's recorded capital, at the player's starting level plus
        /// aLevelAdd. If no player exists for the side, it shows an error and adds nothing.
        /// </summary>
        private void CreatePlayerTrooper(Utility.Side aSide, string aName,
            SpyItem.UnitType aUnitType, IdentificationLevel aIdentLevel, int aLevelAdd)
        {
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            if (player == null)
            {
                ResultBox.ShowError("Unable to find side '" + aSide.ToString() + "'");
                return;
            }
            CreatePlayerTrooper(player.CapitalRow, player.CapitalCol, aSide, aName,
                aUnitType, aIdentLevel, player.StartingExpLevel + aLevelAdd);
        }

        /// <summary>
        /// Places the trooper on a given square at exactly the player's starting level, fully
        /// identified.
        /// </summary>
        private void CreatePlayerTrooper(Square aSquare, Side aSide, string aName,
    SpyItem.UnitType aUnitType)
        {
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            if (player == null)
            {
                ResultBox.ShowError("Unable to find side '" + aSide.ToString() + "'");
                return;
            }
            CreatePlayerTrooper(aSquare.Row, aSquare.Col, aSide, aName,
                aUnitType, IdentificationLevel.FULLY, player.StartingExpLevel);
        }

        /// <summary>
        /// Lowest-level overload: aLevel is used as given, with no player lookup and no
        /// starting-level adjustment.
        /// </summary>
        private void CreatePlayerTrooper(int aRow, int aCol, Side aSide, string aName,
            SpyItem.UnitType aUnitType, IdentificationLevel aIdentLevel, int aLevel)
        {
            AddSpyToLocation(aRow, aCol, aName, aName, aSide,
                SpyItem.MissionType.NONE, aLevel, aUnitType, aIdentLevel,
                    new Point(0, 0), 0);
        }

        /// <summary>
        /// Creates an economy unit on a square. Its id comes from SpyItem.GetNextSpyId over all
        /// squares, not from Utility.Work.GetNextId as for other units, and its stats come from the
        /// settings for the ORCANOMIC type.
        /// </summary>
        public void AddOrcanomicToLocation(int aRow, int aCol, string aSpyName, string aSpyPublicName,
            Side aSide, OrcanomicUnitItem.UnitSubType aSubType)
        {
            Square sq = GetSquare(aRow, aCol);
            if (sq == null)
            {
                ResultBox.ShowError("AddOrcanomicToLocation: Can't find location R" + aRow.ToString() + ",C" + aCol.ToString());
                return;
            }
            OrcanomicUnitItem oui = new OrcanomicUnitItem();
            oui.SubTypeValue = aSubType;
            string dontuse = "dont_use";

            int maxMove = Utility.mAllSettings.GetMaxMovementByUnitType(SpyItem.UnitType.ORCANOMIC);
            int maxHp = Utility.mAllSettings.GetMaxHitPointsByUnitType(SpyItem.UnitType.ORCANOMIC);
            int id = SpyItem.GetNextSpyId(GetAllSquares());

            oui.SetCommon(id, aSpyName, aSpyPublicName, SpyItem.MissionType.NONE,
                    0, 0, UnitType.ORCANOMIC, dontuse, dontuse, aSide, aSide, new Point(0, 0),
                    maxHp, maxHp, 150, IdentificationLevel.FULLY, 0, 20, maxMove, maxMove);

            oui.SetImageRect(SpyItem.StatContents.BASIC, Utility.ZoomImageCpx.ZoomLevel);
            // Appended straight to the square's list, so the new unit is last;
            // AddFactoryAndStorage and the other builders below read Spies[count - 1] expecting to
            // find it there.
            sq.Spies.TheListValue.Add(oui);
        }

        /// <summary>
        /// If the square is off the board, shows an error and adds nothing; otherwise the new unit
        /// is added through SpyList.AddItem.
        /// </summary>
        public void AddSpyToLocation(int aRow, int aCol, string aSpyName, string aSpyPublicName,
            Side aSide, SpyItem.MissionType aSpecialty, int aExpLevel, SpyItem.UnitType aUnType, SpyItem.IdentificationLevel aIdentLevel,
            Point aAbsoluteLocation, int aTurn)
        {
            Square sq = GetSquare(aRow, aCol);
            if (sq == null)
            {
                ResultBox.ShowError("AddSpyToLocation: Can't find location R" + aRow.ToString() + ",C" + aCol.ToString());
                return;
            }

            SpyItem spy = CreateImageLessSpy(aSpyName, aSpyPublicName, aSide, aSpecialty, aExpLevel,
                aUnType, aIdentLevel, aAbsoluteLocation);
            sq.Spies.AddItem(spy);
        }

        /// <summary>
        /// Static, so it can be used without a board. Hit points and move points both start at the
        /// maximum that settings give for the unit type, and "dont_use" fills two string fields.
        /// </summary>
        public static SpyItem CreateImageLessSpy(string aSpyName, string aSpyPublicName,
            Side aSide, SpyItem.MissionType aSpecialty, int aExpLevel, SpyItem.UnitType aUnType, 
            SpyItem.IdentificationLevel aIdentLevel, Point aAbsoluteLocation)
        {

            SpyItem spy = new SpyItem();
            string dontuse = "dont_use";
            int maxMove = Utility.mAllSettings.GetMaxMovementByUnitType(aUnType);
            int maxHp = Utility.mAllSettings.GetMaxHitPointsByUnitType(aUnType);
            spy.SetCommon(Utility.Work.GetNextId(), aSpyName, aSpyPublicName, aSpecialty, aExpLevel,
                    0, aUnType, dontuse, dontuse, aSide, aSide, aAbsoluteLocation,
                    maxHp, maxHp, 150, aIdentLevel, 0, 20, maxMove, maxMove);
            spy.SetImageRect(SpyItem.StatContents.BASIC, Utility.ZoomImageCpx.ZoomLevel);
            return spy;
        }

        /// <summary>
        /// Returns the first square, in row-major order, whose stack holds the id, or null if none
        /// does.
        /// </summary>
        public Square GetSquareWithUnitId(int aUnitId)
        {
            List<Square> sqL = GetAllSquares().FindAll(x => x.Spies.GetId(aUnitId) != null).ToList();
            if (sqL == null || sqL.Count < 1)
            {
                return null;
            }
            return sqL[0];
        }

        /// <summary>
        /// Only looks the letter up in AttacksThisTurnL; it does not change the list.
        /// </summary>
        public char GetAttackLetterByAtkId(int aAttackingId)
        {
            return AttacksThisTurnL.GetAttackLetterByUnitId(aAttackingId);
        }

        /// <summary>
        /// Clears darkening and stored paths on every square, using row 0's column count for every
        /// row.
        /// </summary>
        public void ResetOpacitytoDefault()
        {
            int i, j, numRows, numCols;

            GetBoardRowsColumns(out numRows, out numCols);
            logger.Info("GameBoard.ResetOpacitytoDefault");
            for (i = 0; i < numRows; i++)
            {
                List<Square> sql = Squares[i];

                for (j = 0; j < numCols; j++)
                {
                    sql[j].DarkenOpacity = 0;
                    sql[j].Nodes = null;
                }
            }
        }

        /// <summary>
        /// Clears every square's Nodes first, so afterwards only the destination holds a path.
        /// Nodes are indexed [row, column]. On success the destination gets a new Node built from
        /// each path node and the method returns true; otherwise it returns false with no path
        /// stored.
        /// </summary>
        public bool SetPathToLocation(int aRow, int aCol, int aDestRow, int aDestCol, Utility.Side aSide,
            bool aDontCountEnemiesInWay, Square aDontCountEnemiesHere)
        {
            int i, j, numRows, numCols;

            GetBoardRowsColumns(out numRows, out numCols);
            for (i = 0; i < numRows; i++)
            {
                List<Square> sql = Squares[i];

                for (j = 0; j < numCols; j++)
                {
                    sql[j].Nodes = null;
                }
            }

            Node[,] nodes = BoardToNodeA(aSide, aDontCountEnemiesInWay, aDontCountEnemiesHere);

            // Start and destination must lie on the board; nodes[aRow, aCol] would throw
            // otherwise.
            List<Node> pList = Utility.mPathFinding.FindPath(nodes, nodes[aRow, aCol], nodes[aDestRow, aDestCol]);

            if (pList != null && pList.Count > 0)
            {
                Squares[aDestRow][aDestCol].Nodes = new List<Node>();
                foreach (Node s in pList)
                {
                    Squares[aDestRow][aDestCol].Nodes.Add(new Node(s));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// For every square within aMovePoints rings, including the start, runs a full path search
        /// and stores the path in that square's Nodes if its cost fits the budget. Example:
        /// aMovePoints 3 with step costs 1 and 2 totals 3 and is kept; costs 1, 2 and 1 total 4 and
        /// are dropped.
        /// </summary>
        public void SetPathsToDistance(int aRow, int aCol, int aMovePoints, Utility.Side aSide,
            bool aDontCountEnemiesInWay, Square aDontCountEnemiesHere)
        {
            int i, j, numRows, numCols;

            GetBoardRowsColumns(out numRows, out numCols);
            for (i = 0; i < numRows; i++)
            {
                List<Square> sql = Squares[i];

                for (j = 0; j < numCols; j++)
                {
                    sql[j].Nodes = null;
                }
            }

            Node[,] nodes = BoardToNodeA(aSide, aDontCountEnemiesInWay, aDontCountEnemiesHere);

            // Get full surrounding list
            List<RingItem> rL = Utility.GetRingListByColumn(aCol).GetAllRingItemsWithinDistance(aMovePoints, true);
            // Offsets that fall off the board are skipped before indexing the node grid.
            foreach (var ri in rL)
            {
                int newRow = aRow + ri.row;
                int newCol = aCol + ri.col;
                if (newRow < 0 || newRow >= numRows || newCol < 0 || newCol >= numCols)
                {
                    continue;
                }
                List<Node> pList = Utility.mPathFinding.FindPath(nodes, nodes[aRow, aCol], nodes[newRow, newCol]);
                int totalCost = GetTotalMoveCost(pList);

                if (pList != null && pList.Count > 0 && totalCost <= aMovePoints)
                {
                    Squares[newRow][newCol].Nodes = new List<Node>();
                    foreach (Node s in pList)
                    {
                        Squares[newRow][newCol].Nodes.Add(new Node(s));
                    }
                }
            }
        }

        /// <summary>
        /// The first node is the starting square and is not paid for; each later node adds its
        /// TerrainCost. Example: nodes with costs 2, 1, 2 give 3. A null list, or one with fewer
        /// than 2 nodes, costs 0.
        /// </summary>
        public int GetTotalMoveCost(List<Node> nodeL)
        {
            int i = 0;

            if (nodeL == null || nodeL.Count < 2)
            {
                return i;
            }

            for (int n = 1; n < nodeL.Count; n++)
            {
                Node nod = nodeL[n];
                i += nod.TerrainCost;
            }

            return i;
        }

        /// <summary>
        /// Builds one Node per square with its terrain cost and a walkable flag for aSide. A square
        /// is blocked by impassable terrain, by a SideOnly mark for another side, or by another
        /// side's units or an ally's dwelling, unless the ignore rule below clears the units.
        /// </summary>
        private Node[,] BoardToNodeA(Utility.Side aSide, bool aDontCountEnemiesInWay, Square aDontCountEnemiesHere)
        {
            int r, c, numRows, numCols;
            int terCost;
            GetBoardRowsColumns(out numRows, out numCols);

            Node[,] nodes = new Node[numRows, numCols];

            for (r = 0; r < numRows; r++)
            {
                List<Square> sql = Squares[r];
                for (c = 0; c < numCols; c++)
                {
                    Square sq = sql[c];

                    terCost = sq.GetTerrainCost();

                    // Counts as an ally's dwelling whenever IsAlly holds for aSide, whoever holds
                    // the square.
                    bool hasAllyDwelling = sq.IsDwelling() && sq.IsAlly(aSide);

                    // True when units are present, the square's owner is not aSide, and that owner
                    // is in aSide's alliance; such stacks stay blocked even under the ignore rule.
                    bool isAllied = sq.Spies.GetCount() > 0
                        && sq.Owner != aSide
                        && Utility.Work.mAlliances.IsSameAlliance(aSide, sq.Owner);
                    // Operator precedence matters here: && binds tighter than ||, so this reads as
                    // (a unit is present and the first unit is another side's) or (the square is
                    // an ally's dwelling). An ally's dwelling is blocked like an enemy stack, and
                    // the ignore rule below never opens it.
                    bool hasEnemyArmy = (sq.Spies.GetCount() > 0
                        && (sq.Spies[0].SideValue != aSide) || hasAllyDwelling);

                    // SideOnly marks a square reserved for one side; UNKNOWN means no reservation.
                    bool cantReachPoint = sq.SideOnly != Utility.Side.UNKNOWN && sq.SideOnly != aSide;

                    bool isWalkable = (!hasEnemyArmy && !cantReachPoint && terCost < TerrainSettings.IMPASSABLE_COST);
                    nodes[r, c] = new Node(r, c, terCost, isWalkable);

                    // aDontCountEnemiesHere lifts enemy blocking on that one square only, such as
                    // a target the unit means to move into or attack.
                    bool adjustedEnemyInWayRule = aDontCountEnemiesInWay;
                    if (aDontCountEnemiesHere != null)
                    {
                        if (r == aDontCountEnemiesHere.Row && c == aDontCountEnemiesHere.Col)
                        {
                            adjustedEnemyInWayRule = true;
                        }
                    }

                    // ignore enemies in way?
                    if (adjustedEnemyInWayRule && !hasAllyDwelling && !isAllied)
                    {
                        hasEnemyArmy = false;
                    }

                    // Walkability is set again here because hasEnemyArmy may have been cleared
                    // above. Impassable terrain blocks regardless, and otherwise only enemy
                    // blocking and SideOnly decide.
                    if (terCost >= TerrainSettings.IMPASSABLE_COST)
                    {
                        nodes[r, c].IsWalkable = false;
                    }
                    else
                    {
                        nodes[r, c].IsWalkable = (!hasEnemyArmy && !cantReachPoint);
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Comparator ordering pairs by Item1 from highest to lowest.
        /// </summary>
        private int ScoreDescending(Tuple<int, Square> x, Tuple<int, Square> y)
        {
            return y.Item1 - x.Item1;
        }

        /// <summary>
        /// y is the row and x the column; each row's own length is checked, so rows of unequal
        /// length are handled.
        /// </summary>
        private bool IsValidLocation(int y, int x)
        {
            if (y < 0 || y >= Squares.Count)
            {
                return false;
            }

            List<Square> sqL = Squares[y];

            if (x < 0 || x >= sqL.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Desert maps: hill clusters 6 to 15, then four passes of miniCount (11 to 18) single-hex
        /// stamps for hills, water, clear and forest. Other maps: hills 12 to 23, lakes 8 to 15,
        /// forests 20 to 35 and desert patches 8 to 15. Later passes draw over earlier ones, so the
        /// order sets which terrain wins.
        /// </summary>
        private void CreateTerrainGroups(string aBaseTerrain, int aNumRows, int aNumCols)
        {
            int miniCount = (Utility.rnd.Next(8) + 11);
            if (aBaseTerrain == "Desert")
            {
                CreateHills(Utility.rnd.Next(10) + 6 , aNumRows, aNumCols);
                CreateMiniTerrain(aNumRows, aNumCols, miniCount, Terrain.TerrainType.HILLS, Terrain.TerrainType.MOUNTAIN);
                CreateMiniTerrain(aNumRows, aNumCols, miniCount, Terrain.TerrainType.SHALLOW_WATER, Terrain.TerrainType.DEEP_WATER);
                CreateMiniTerrain(aNumRows, aNumCols, miniCount, Terrain.TerrainType.CLEAR, Terrain.TerrainType.CLEAR);
                CreateMiniTerrain(aNumRows, aNumCols, miniCount, Terrain.TerrainType.FOREST, Terrain.TerrainType.FOREST);
            }
            else
            {
                CreateHills(Utility.rnd.Next(12) + 12, aNumRows, aNumCols);
                CreateLakes(Utility.rnd.Next(8) + 8, aNumRows, aNumCols);
                CreateForests(Utility.rnd.Next(16) + 20, aNumRows, aNumCols);
                CreateDeserts(Utility.rnd.Next(8) + 8, aNumRows, aNumCols);
            }
        }

        /// <summary>
        /// Each stamp is ring 0 at 100 percent, so exactly one hex at a random spot is hit.
        /// </summary>
        private void CreateMiniTerrain(int aNumRows, int aNumCols, int aCount, Terrain.TerrainType aTerType, Terrain.TerrainType aAdvTerType)
        {
            for (int i = 0; i < aCount; i++)
            {
                int row = Utility.rnd.Next(aNumRows);
                int col = Utility.rnd.Next(aNumCols);
                CreateTerrainRing(row, col, 0, 100, aTerType, aAdvTerType);
            }
        }

        /// <summary>
        /// Each cluster is a set of hill rings of radius 0 to 3, plus a second cluster one row and
        /// one column further on. aCount single-hex hill stamps follow. Stamping hills onto hills
        /// yields MOUNTAIN, so overlaps form mountains.
        /// </summary>
        private void CreateHills(int aCount, int aNumRows, int aNumCols)
        {
            int i, row, col;
            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateHillRings(row, col);

                // Ring Hills next to hill
                CreateHillRings(row + Utility.rnd.Next(1) + 1, col + Utility.rnd.Next(1) + 1);
            }

            // Full Hills
            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateTerrainRing(row, col, 0, 100, Terrain.TerrainType.HILLS, Terrain.TerrainType.MOUNTAIN);
            }
        }

        /// <summary>
        /// aCount forest clusters of radius 0 to 2, then aCount single-hex forest stamps.
        /// </summary>
        private void CreateForests(int aCount, int aNumRows, int aNumCols)
        {
            int i, row, col;
            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateForestRings(row, col);
            }

            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateTerrainRing(row, col, 0, 100, Terrain.TerrainType.FOREST, Terrain.TerrainType.FOREST);
            }
        }

        /// <summary>
        /// Each lake has a DEEP_WATER centre and SHALLOW_WATER rings 1 and 2; a second shallow hit
        /// on a shallow hex deepens it. Then 2 * aCount single shallow-water stamps are scattered.
        /// </summary>
        private void CreateLakes(int aCount, int aNumRows, int aNumCols)
        {
            int i, row, col;
            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateLakeRings(row, col);
            }

            for (i = 0; i < aCount*2; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateTerrainRing(row, col, 0, 100, Terrain.TerrainType.SHALLOW_WATER, Terrain.TerrainType.DEEP_WATER);
            }
        }

        /// <summary>
        /// aCount desert clusters of radius 0 to 2; since the enhanced type is also DESERT,
        /// overlaps change nothing.
        /// </summary>
        private void CreateDeserts(int aCount, int aNumRows, int aNumCols)
        {
            int i, row, col;
            for (i = 0; i < aCount; i++)
            {
                row = Utility.rnd.Next(aNumRows);
                col = Utility.rnd.Next(aNumCols);
                CreateDesertRings(row, col);
            }
        }


        /// <summary>
        /// Ring percentages are 100, 80, 60 and 60 for rings 0 to 3.
        /// </summary>
        private void CreateHillRings(int centerR, int centerC)
        {
            int i, ringpercentage;
            for (i = 0; i <= 3; i++)
            {
                ringpercentage = 100;
                if (i == 1)
                {
                    ringpercentage = 80;
                }
                else if (i >= 2)
                {
                    ringpercentage = 60;
                }
                CreateTerrainRing(centerR, centerC, i, ringpercentage, Terrain.TerrainType.HILLS, Terrain.TerrainType.MOUNTAIN);
            }
        }

        /// <summary>
        /// The centre is always DEEP_WATER; rings 1 and 2 use 80 and 60 percent.
        /// </summary>
        private void CreateLakeRings(int centerR, int centerC)
        {
            int i, ringpercentage;
            CreateTerrainRing(centerR, centerC, 0, 100, Terrain.TerrainType.DEEP_WATER, Terrain.TerrainType.DEEP_WATER);
            for (i = 1; i <= 2; i++)
            {
                ringpercentage = 100;
                if (i == 1)
                {
                    ringpercentage = 80;
                }
                else if (i == 2)
                {
                    ringpercentage = 60;
                }
                CreateTerrainRing(centerR, centerC, i, ringpercentage, Terrain.TerrainType.SHALLOW_WATER, Terrain.TerrainType.DEEP_WATER);
            }
        }

        /// <summary>
        /// Ring percentages are 100, 80 and 60 for rings 0 to 2.
        /// </summary>
        private void CreateForestRings(int centerR, int centerC)
        {
            int i, ringpercentage;
            for (i = 0; i <= 2; i++)
            {
                ringpercentage = 100;
                if (i == 1)
                {
                    ringpercentage = 80;
                }
                else if (i == 2)
                {
                    ringpercentage = 60;
                }
                CreateTerrainRing(centerR, centerC, i, ringpercentage, Terrain.TerrainType.FOREST, Terrain.TerrainType.FOREST);
            }
        }

        /// <summary>
        /// Same ring percentages as forests: 100, 80 and 60.
        /// </summary>
        private void CreateDesertRings(int centerR, int centerC)
        {
            int i, ringpercentage;
            for (i = 0; i <= 2; i++)
            {
                ringpercentage = 100;
                if (i == 1)
                {
                    ringpercentage = 80;
                }
                else if (i == 2)
                {
                    ringpercentage = 60;
                }
                CreateTerrainRing(centerR, centerC, i, ringpercentage, Terrain.TerrainType.DESERT, Terrain.TerrainType.DESERT);
            }
        }

        /// <summary>
        /// For each on-board hex in the ring: Next(100) above percent skips it, so 80 keeps 81 in
        /// 100 and 100 keeps all. A hex already of the base type becomes the enhanced type, such as
        /// HILLS to MOUNTAIN or SHALLOW_WATER to DEEP_WATER. Any other hex becomes the base type if
        /// its TerType is the enum's zero value, or otherwise with chance 49 in 100.
        /// </summary>
        private void CreateTerrainRing(int centerR, int centerC, int aRingIdx, int percent, Terrain.TerrainType aBaseTer, Terrain.TerrainType aEnhancedTer)
        {
            RING r = Utility.GetRingByColumn(centerC, aRingIdx);
            int  numRows, numCols;
            GetBoardRowsColumns(out numRows, out numCols);
            foreach (RingItem ri in r.items)
            {
                int newR, newC;
                newR = centerR + ri.row;
                newC = centerC + ri.col;
                if (newR < 0 || newR >= numRows || newC < 0 || newC >= numCols)
                {
                    continue;
                }
                if (Utility.rnd.Next(100) > percent)
                {
                    continue;
                }
                Square sq = Squares[newR][newC];
                if (sq.TerType == aBaseTer)
                {
                    sq.TerType = aEnhancedTer;
                }
                else if (sq.TerType == 0 || Utility.rnd.Next(100) > 50)
                {
                    sq.TerType = aBaseTer;
                }
            }
        }

        /// <summary>
        /// Rows come from the outer list and columns from row 0; an empty board gives 0 and 0.
        /// </summary>
        public void GetBoardRowsColumns(out int numRows, out int numCols)
        {
            numRows = Squares.Count;
            if (Squares.Count < 1)
            {
                numCols = 0;
            }
            else
            {
                numCols = Squares[0].Count;
            }
        }

        /// <summary>
        /// Appends rows to Squares, so callers reset it first. Every square starts with the given
        /// terrain, an empty SpyList and owner UNKNOWN.
        /// </summary>
        private void CreateBasePlain(int aNumRows, int aNumCols, Terrain.TerrainType baseTt)
        {
            for (int r = 0; r < aNumRows; r++)
            {
                Squares.Add(new List<Square>());
                for (int c = 0; c < aNumCols; c++)
                {
                    Squares[r].Add(new Square(r, c, baseTt, 0, 0, new SpyList(), Side.UNKNOWN));
                }
            }
        }

        /// <summary>
        /// Returns null for any row or column outside the board; most callers rely on this to skip
        /// off-board offsets.
        /// </summary>
        public Square GetSquare(int sqRow, int sqCol)
        {
            if (sqRow < 0 || sqRow >= Squares.Count)
            {
                return null;
            }

            List<Square> sql = Squares[sqRow];

            if (sqCol < 0 || sqCol >= sql.Count)
            {
                return null;
            }

            return sql[sqCol];
        }

        /// <summary>
        /// Builds a new flat list on each call, row by row; removing entries from it does not
        /// change the board.
        /// </summary>
        public List<Square> GetAllSquares()
        {
            List<Square> sqL = new List<Square>();
            foreach (List<Square> sql in Squares)
            {
                sqL.AddRange(sql);
            }
            return sqL;
        }

        /// <summary>
        /// Every unit on every occupied square, whatever its side.
        /// </summary>
        public List<SpyItem> GetAllUnits()
        {
            List<SpyItem> spyIL = new List<SpyItem>();
            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.Spies != null && sq.Spies.GetCount() > 0)
                {
                    spyIL.AddRange(sq.Spies.TheListValue);
                }
            }

            return spyIL;
        }

        /// <summary>
        /// Whole stacks are added when their first unit belongs to aSide.
        /// </summary>
        public List<SpyItem> GetAllUnits(Utility.Side aSide)
        {
            List<SpyItem> spyIL = new List<SpyItem>();
            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.Spies != null && sq.Spies.GetCount() > 0
                    && sq.Spies[0].SideValue == aSide)
                {
                    spyIL.AddRange(sq.Spies.TheListValue);
                }
            }

            return spyIL;
        }

        /// <summary>
        /// VICTORY, VICTORY_OPTIONAL and LOSS end the game with a message; any other result returns
        /// false with reason null.
        /// </summary>
        public bool IsGameEnding(Utility.Side aSide, out VictoryCondition.GameEndType aEndType, out List<CommonLib.ResultLine> mesgL, out string reason)
        {
            aEndType = VictoryCondition.GetResultProgress(aSide, Utility.Work.mVictoryConditions,  out mesgL);
            switch (aEndType)
            {
                case VictoryCondition.GameEndType.VICTORY:
                    reason = aSide.ToString() + " is Victorious!";
                    return true;
                case VictoryCondition.GameEndType.VICTORY_OPTIONAL:
                    reason = aSide.ToString() + " is Moderately Victorious.";
                    return true;
                case VictoryCondition.GameEndType.LOSS:
                    reason = aSide.ToString() + " is Defeated!";
                    return true;
            }
            reason = null;
            return false;
        }
        /// <summary>
        /// True when no town in the list is owned by BLACK.
        /// </summary>
        private bool CheckNoBlack(List<Square> allTowns)
        {
            return allTowns.Find(x => x.Owner == Side.BLACK) == null;
        }

        /// <summary>
        /// A town here is any square with population above 0.
        /// </summary>
        public List<Square> GetAllTowns()
        {
            List<Square> townL = new List<Square>();
            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.GetPopulation() > 0)
                {
                    townL.Add(sq);
                }
            }
            return townL;
        }
        /// <summary>
        /// Unlike GetCapital, this does not check who owns the square; it only requires a populated
        /// square at the recorded coordinates.
        /// </summary>
        public List<Square> GetAllCapitals()
        {
            List<PlayerItem> allPlayerL = Utility.Work.mAlliances.GetAllPlayers();
            List<Square> capitalL = new List<Square>();
            foreach (PlayerItem player in allPlayerL)
            {
                Square capital = Utility.Work.Board.GetSquare(player.CapitalRow, player.CapitalCol);
                if (capital != null && capital.GetPopulation() > 0)
                {
                    capitalL.Add(capital);
                }
            }
            return capitalL;
        }


        /// <summary>
        /// Walks backward so RemoveAt does not skip entries.
        /// </summary>
        public List<Square> GetAllTownsForSide(Utility.Side aSide)
        {
            List<Square> sqL = GetAllTowns();
            for (int i = sqL.Count - 1; i >= 0; i--)
            {
                if (sqL[i].Owner != aSide)
                {
                    sqL.RemoveAt(i);
                }
            }
            return sqL;
        }

        /// <summary>
        /// Keeps towns whose owner's alliance number matches; the alliance lookup for every owner,
        /// including OTHER and UNKNOWN, has to return an alliance.
        /// </summary>
        public List<Square> GetAllTownsForAlliance(int aAllNum)
        {
            List<Square> sqL = GetAllTowns();
            for (int i = sqL.Count - 1; i >= 0; i--)
            {
                Alliance all = Utility.Work.mAlliances.GetAllianceFromSide(sqL[i].Owner);
                if (all.AllNum != aAllNum)
                {
                    sqL.RemoveAt(i);
                }
            }
            return sqL;
        }
        /// <summary>
        /// Same filter as for towns, except that an owner without an alliance is dropped instead of
        /// being dereferenced.
        /// </summary>
        public List<Square> GetAllObjectivesForAlliance(int aAllNum)
        {
            List<Square> sqL = GetAllObjectives();
            for (int i = sqL.Count - 1; i >= 0; i--)
            {
                Alliance all = Utility.Work.mAlliances.GetAllianceFromSide(sqL[i].Owner);
                if (all == null || all.AllNum != aAllNum)
                {
                    sqL.RemoveAt(i);
                }
            }
            return sqL;
        }

        /// <summary>
        /// Squares for which Square.IsObjective holds, in row-major order.
        /// </summary>
        public List<Square> GetAllObjectives()
        {
            List<Square> allSqL = new List<Square>();
            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.IsObjective())
                {
                    allSqL.Add(sq);
                }
            }
            return allSqL;
        }

        /// <summary>
        /// Squares for which Square.IsRuins holds, in row-major order.
        /// </summary>
        public List<Square> GetRuinedTowns()
        {
            List<Square> allRuinL = new List<Square>();
            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.IsRuins())
                {
                    allRuinL.Add(sq);
                }
            }
            return allRuinL;
        }

        /// <summary>
        /// Counts towns per owner and returns the first side, in dictionary order, whose share is
        /// at least aPerc, ignoring OTHER and UNKNOWN. Example: 10 towns with 6 WHITE and aPerc 0.6
        /// gives 0.6, so WHITE. An empty list returns null.
        /// </summary>
        private Side? CheckMajority(List<Square> allTowns, double aPerc)
        {
            Dictionary<Utility.Side, int> dictSide = new Dictionary<Side, int>();
            foreach (Square sq in allTowns)
            {
                if (dictSide.ContainsKey(sq.Owner))
                {
                    dictSide[sq.Owner]++;
                }
                else
                {
                    dictSide.Add(sq.Owner, 1);
                }
            }
            foreach (var kvSide in dictSide)
            {
                if (kvSide.Key != Utility.Side.OTHER && kvSide.Key != Utility.Side.UNKNOWN
                    && (kvSide.Value * 1.0) / allTowns.Count >= aPerc)
                {
                    return kvSide.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Same tally as CheckMajority, but only while the alliances report that capitals exist,
        /// and OTHER is not excluded, so neutrals can satisfy it.
        /// </summary>
        private Side? CheckDomination(List<Square> allTowns, double aPerc)
        {
            Dictionary<Utility.Side, int> dictSide = new Dictionary<Side, int>();
            bool capitalsExist;
            Utility.Work.mAlliances.GetAllCapitals(out capitalsExist);
            if (!capitalsExist)
            {
                return null;
            }

            foreach (Square sq in allTowns)
            {
                if (dictSide.ContainsKey(sq.Owner))
                {
                    dictSide[sq.Owner]++;
                }
                else
                {
                    dictSide.Add(sq.Owner, 1);
                }
            }

            foreach (var kvSide in dictSide)
            {
                if (kvSide.Key != Utility.Side.UNKNOWN
                    && (kvSide.Value * 1.0) / allTowns.Count >= aPerc)
                {
                    return kvSide.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts the human side's subsisting dwellings against three quotas. Surplus cities count
        /// as towns and surplus towns as villages. Example: quotas of 2 villages, 1 town and 1 city
        /// with two subsisting cities and one village give cCount 1, tCount 1 and vCount 1, so no
        /// win; one more subsisting town would bring vCount to 2 and the human side wins. Results
        /// depend on list order.
        /// </summary>
        private Side? CheckEconVictory(List<Square> allTowns, int aVillCount, int aTownCount, int aCityCount)
        {
            int vCount = 0;
            int tCount = 0;
            int cCount = 0;
            Side? humanSide = Utility.Work.mAlliances.GetHumanSide();
            if (!humanSide.HasValue)
            {
                ResultBox.ShowError("CheckEconVictory: No human side found!");
                return null;
            }
            foreach (Square sq in allTowns)
            {
                TownItem town = sq.Town;
                Side ownSide = town.Owner;
                if (ownSide == humanSide)
                {
                    switch(sq.GetTownType())
                    {
                        case TownItem.TownType.VILLAGE:
                            if (town.ProductionSubsisted)
                            {
                                vCount++;
                            }
                            break;
                        case TownItem.TownType.TOWN:
                            if (town.ProductionSubsisted)
                            {
                                if (tCount >= aTownCount)
                                {
                                    vCount++;
                                }
                                else
                                {
                                    tCount++;
                                }
                            }
                            break;
                        case TownItem.TownType.CITY:
                            if (town.ProductionSubsisted)
                            {
                                if (cCount >= aCityCount)
                                {
                                    if (tCount >= aTownCount)
                                    {
                                        vCount++;
                                    }
                                    else
                                    {
                                        tCount++;
                                    }
                                }
                                else
                                {
                                    cCount++;
                                }
                            }
                            break;
                    }
                }
            }
            if (vCount >= aVillCount && tCount >= aTownCount && cCount >= aCityCount)
            {
                return humanSide;
            }
            return null;
        }

        /// <summary>
        /// Same answer as GetSquareWithUnitId, found by walking each occupied square's units
        /// directly.
        /// </summary>
        public Square GetUnitLocation(int aUnitId)
        {
            List<Square> sqL = GetUnitSquares();

            foreach (Square sq in sqL)
            {
                foreach (SpyItem sp in sq.Spies)
                {
                    if (sp.IdValue == aUnitId)
                    {
                        return sq;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the unit itself, from the first square in row-major order holding the id.
        /// </summary>
        public SpyItem GetUnitById(int aUnitId)
        {
            List<Square> sqL = GetAllSquares().FindAll(x => x.Spies.GetId(aUnitId) != null).ToList();
            if (sqL == null || sqL.Count == 0)
            {
                return null;
            }
            return sqL[0].Spies.GetId(aUnitId);
        }

        /// <summary>
        /// AI target choice for a unit on aFromSq. With chance 49 in 100 it takes the nearest
        /// reachable non-allied objective. Otherwise it takes the nearest reachable non-allied
        /// dwelling if that is closer than the nearest enemy plus 1, then falls back to that
        /// dwelling when no enemy is within 4, and to the enemy otherwise. Returns null when no
        /// non-allied dwelling or objective exists.
        /// </summary>
        public Square GetDestination(Square aFromSq, SpyItem aUnit)
        {
            List<Square> enemyDwellings = GetNonAlliedDwellings(aUnit.SideValue);
            List<Square> enemyObjectives = GetNonAlliedObjectives(aUnit.SideValue);
            if (enemyDwellings.Count < 1 && enemyObjectives.Count < 1)
            {
                return null;
            }
            // Candidates are sorted by GetHexDistance, and reachability is then tested in that
            // order, so the nearest reachable one is chosen rather than simply the nearest.
            List <Square> closestObjectiveL = GetClosestSquares(aFromSq, enemyObjectives);
            Square closestObjective = GetClosestReachableSquare(aFromSq, closestObjectiveL);
            double closestObjectiveDist = closestObjective != null
                ? GetDistance(aFromSq.ToPoint(), closestObjective.ToPoint())
                : 999999;

            List<Square> closestDwellingL = GetClosestSquares(aFromSq, enemyDwellings);
            Square closestDwelling = GetClosestReachableSquare(aFromSq, closestDwellingL);
            double closestDwellingDist = closestDwelling != null
                ? Utility.GetDistance(aFromSq.ToPoint(), closestDwelling.ToPoint())
                : 999999;


            // Only enemy stacks within 4 rings are considered, and the first in ring order is
            // used.
            Square closestEnemy = Utility.Work.Board.GetEnemiesNearby(aUnit.SideValue, 4, aFromSq.Row, aFromSq.Col).FirstOrDefault();
            double closestEnemyDist = closestEnemy != null
                ? Utility.GetDistance(aFromSq.ToPoint(), closestEnemy.ToPoint())
                : 999999;


            if (closestObjectiveDist != 999999 && Utility.rnd.Next(100) > 50)
            {
                return closestObjective;
            }
            // With no enemy nearby, closestEnemyDist is 999999, so any reachable dwelling passes
            // this test.
            if (closestDwellingDist != 999999 && closestDwellingDist < (closestEnemyDist + 1))
            {
                return closestDwelling;
            }
            if (closestEnemy == null)
            {
                return closestDwelling;
            }
            return closestEnemy;
        }

        /// <summary>
        /// Drops objectives owned by aSide or by any side in its alliance, using AllNum to compare
        /// alliances.
        /// </summary>
        private List<Square> GetNonAlliedObjectives(Utility.Side aSide)
        {
            Alliance all = Utility.Work.mAlliances.GetAllianceFromSide(aSide);
            List<Square> objectiveL = GetAllObjectives().FindAll(x => x.Owner != aSide);
            for (int i = objectiveL.Count - 1; i >= 0; i--)
            {
                if (Utility.Work.mAlliances.GetAllianceFromSide(objectiveL[i].Owner).AllNum == all.AllNum)
                {
                    objectiveL.RemoveAt(i);
                }
            }
            return objectiveL;
        }

        /// <summary>
        /// Same alliance filter as for objectives, applied to populated squares.
        /// </summary>
        private List<Square> GetNonAlliedDwellings(Utility.Side aSide)
        {
            Alliance all = Utility.Work.mAlliances.GetAllianceFromSide(aSide);
            List<Square> dwellingL = Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner != aSide);
            for (int i = dwellingL.Count - 1; i >= 0; i--)
            {
                if (Utility.Work.mAlliances.GetAllianceFromSide(dwellingL[i].Owner).AllNum == all.AllNum)
                {
                    dwellingL.RemoveAt(i);
                }
            }
            return dwellingL;
        }

        /// <summary>
        /// Sorted by ascending hex distance from aFromSq, keeping the squares only.
        /// </summary>
        private List<Square> GetClosestSquares(Square aFromSq, List<Square> aUnfriendlyDwellings)
        {
            List<Tuple<int, Square>> keepScoreL = new List<Tuple<int, Square>>();
            foreach (Square dw in aUnfriendlyDwellings)
            {
                int dist = GetHexDistance(aFromSq, dw);
                keepScoreL.Add(new Tuple<int, Square>(dist, dw));
            }
            keepScoreL.Sort(SqdlSort);
            return keepScoreL.Select(x=> x.Item2).ToList();
        }
        // sort by score
        private int SqdlSort(Tuple<int, Square> x, Tuple<int, Square> y)
        {
            // Ascending order, smallest distance first.
            return (x.Item1 - y.Item1);
        }

        /// <summary>
        /// Needs a unit on aFromSq, whose side sets the path rules. Each candidate is a path search
        /// that ignores enemies in the way and on the target. Each search clears all Nodes, so
        /// afterwards only the last square tried holds a stored path.
        /// </summary>
        public Square GetClosestReachableSquare(Square aFromSq, List <Square> objectiveL)
        {
            foreach (Square sq in objectiveL)
            {
                if (Utility.Work.Board.SetPathToLocation(aFromSq.Row, aFromSq.Col, sq.Row,sq.Col,
                    aFromSq.Spies[0].SideValue, true, sq))
                {
                    return sq;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the square with the smallest hex distance; on ties the earlier one in the list
        /// is kept.
        /// </summary>
        private Square oGetClosestSquare(Square aFromSq, List<Square> aUnfriendlyDwellings)
        {
            int closestDist = 999999;
            Square closestSq = null;
            foreach (Square dw in aUnfriendlyDwellings)
            {
                int dist = GetHexDistance(aFromSq, dw);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestSq = dw;
                }
            }
            return closestSq;
        }

        /// <summary>
        /// Walks the path stored in destSq.Nodes, where Node.Y is the row and Node.X the column,
        /// spending aUnit.MovePoints. It stops before a step that would exceed the budget, leave
        /// the board, enter a stack of 4, or enter another side's stack. Example: MovePoints 3 with
        /// costs 1, 2 and 1 after the start stops on the second square with 3 spent.
        /// </summary>
        public Square LocationAlongPath(SpyItem aUnit, Square curSq, Square destSq, out List<Node> shortPath)
        {
            int i;
            Square retSq = curSq;
            int accumMovePoints = 0;
            // Without a stored path there is nothing to walk, so both the result and shortPath are
            // null.
            if (destSq == null || destSq.Nodes == null)
            {
                shortPath = null;
                return null;
            }
            shortPath = new List<Node>();
            shortPath.Add(destSq.Nodes[0]);
            for (i = 1; i < destSq.Nodes.Count; i++)
            {
                if (destSq.Nodes[i].TerrainCost + accumMovePoints > aUnit.MovePoints)
                {
                    return retSq;
                }
                Square sq = GetSquare(destSq.Nodes[i].Y, destSq.Nodes[i].X);
                if (sq == null)
                {
                    return retSq;
                }
                if (sq.Spies.GetCount() >= 4)
                {
                    return retSq;
                }
                SpyItem spy = null;
                if (sq.Spies.GetCount() > 0)
                {
                    spy = sq.Spies[0];
                }
                if (spy != null && spy.SideValue != aUnit.SideValue)
                {
                    return retSq;
                }
                shortPath.Add(destSq.Nodes[i]);
                accumMovePoints += destSq.Nodes[i].TerrainCost;
                retSq = sq;
            }
            return retSq;
        }

        /// <summary>
        /// Empties this turn's attack list.
        /// </summary>
        public void CancelAllAttacks()
        {
            AttacksThisTurnL.Clear();
        }

        /// <summary>
        /// Straight-line nearest non-water square to the destination, or null if all are water.
        /// Points are built as (column, row) on both sides, so the distance is consistent.
        /// </summary>
        public Square GetClosestSquare(List<Square> ringSqL, int aDestRow, int aDestCol)
        {
            double shortestDist = 9999999.0;
            Square shortestSq = null;
            System.Drawing.Point p = new System.Drawing.Point(aDestCol, aDestRow);

            foreach (Square sq in ringSqL)
            {
                if (sq.IsWaterSquare())
                {
                    continue;
                }
                double dist = Utility.GetDistance(new System.Drawing.Point(sq.Col, sq.Row), p);
                if (dist < shortestDist)
                {
                    shortestDist = dist;
                    shortestSq = sq;
                }
            }
            return shortestSq;
        }

        /// <summary>
        /// Returns squares nearby that have enemy units
        /// </summary>
        /// <param name="aCurSide"></param>
        /// <param name="aDistance"></param>
        /// <param name="aRow"></param>
        /// <param name="aCol"></param>
        /// <returns></returns>
        public List<Square> GetEnemiesNearby(Utility.Side aCurSide, int aDistance, int aRow, int aCol)
        {
            List<Square> retL = new List<Square>();
            Alliance allCurSide = Utility.Work.mAlliances.GetAllianceFromSide(aCurSide);
            List<Square> sqL = GetAllValidSquaresWithinDistance(aRow, aCol, aDistance, false, true);
            foreach (Square sq in sqL)
            {

                // Skipped: empty squares, squares whose Owner is aCurSide (checked on the square,
                // not the unit), neutral OTHER stacks, and stacks in aCurSide's alliance. Full
                // stacks are included because the search passes aIncludeFull true.
                if (sq.Spies.GetCount() < 1 || sq.Owner == aCurSide || sq.Spies[0].SideValue == Side.OTHER)
                {
                    continue;
                }
                Alliance allSide = Utility.Work.mAlliances.GetAllianceFromSide(sq.Spies[0].SideValue);
                if (allCurSide.AllNum == allSide.AllNum)
                {
                    continue;
                }

                retL.Add(sq);
            }
            return retL;
        }

        /// <summary>
        /// Squares for which Square.HasOurForce holds for the side.
        /// </summary>
        public List<Square> GetAllSquaresWithUnits(Utility.Side aCurSide)
        {
            List<Square> allSqL = GetAllSquares();

            List<Square> retSqL = new List<Square>();
            foreach (Square sq in allSqL)
            {
                if (sq.HasOurForce(aCurSide))
                {
                    retSqL.Add(sq);
                }
            }
            return retSqL;
        }

        /// <summary>
        /// Visible window plus a margin. Columns run from the offset over 1.8 times the number of
        /// hexes that fit across; rows start one above the offset and cover 2.3 times the number
        /// that fit down; both are clamped to the board. Example: width 800 with HexWidth 50 gives
        /// 16, so colMax is the offset plus 28; height 600 with HexHeight 40 gives 15, so rowMax is
        /// fromRow plus 34.
        /// </summary>
        public List<Square> GetSquaresOnScreen(double aControlWidth, double aControlHeight, UpperLeft aUpperLeftPosition)
        {
            int rowMax, colMax, row, col;

            List<Square> sqL = new List<Square>();
            int rowOffset = aUpperLeftPosition.RowOffset;
            int colOffset = aUpperLeftPosition.ColumnOffset;

            // Returns an empty list while the control has no size, no zoom image is set, or the
            // board is empty.
            if (aControlWidth == 0 || aControlHeight == 0 || Utility.ZoomImageCpx == null || Squares == null || Squares.Count < 1)
            {
                return sqL;
            }

            double colMaxDouble = (aControlWidth / Utility.ZoomImageCpx.HexWidth);
            double rowMaxDouble = (aControlHeight / Utility.ZoomImageCpx.HexHeight);

            int CtrlColShift = (int)(colMaxDouble * 1.3);
            int colExtraWidth = (int)(colMaxDouble * 0.5);
            int fromCol = colOffset;
            int fromRow = rowOffset - 1;
            rowMax = fromRow + (int)(rowMaxDouble * 2.3);
            colMax = fromCol + CtrlColShift + colExtraWidth;
            if (colMax >= Squares[0].Count)
            {
                colMax = Squares[0].Count - 1;
            }
            if (rowMax >= Squares.Count)
            {
                rowMax = Squares.Count - 1;
            }
            for (row = fromRow; row <= rowMax; row++)
            {
                for (col = fromCol; col <= colMax; col++)
                {
                    if (row < 0 || col < 0)
                    {
                        continue;
                    }
                    Square sq = GetSquare(row, col);
                    if (sq != null)
                    {
                        sqL.Add(sq);
                    }
                }
            }

            return sqL;
        }

        /// <summary>
        /// Gives each square a random key from 0 to 99 and sorts highest first; squares with equal
        /// keys end up in no fixed order.
        /// </summary>
        public static List<Square> RandomSort(List<Square> aSquares)
        {
            List<Tuple<Square, int>> sorter = new List<Tuple<Square, int>>();
            foreach (Square sq in aSquares)
            {
                sorter.Add(new Tuple<Square,int>(sq, Utility.rnd.Next(100)));
            }
            sorter.Sort((a, b) => (b.Item2 - a.Item2));
            return sorter.Select(x => x.Item1).ToList();
        }

        /// <summary>
        /// Item1 is the row and Item2 the column.
        /// </summary>
        public Square GetByRc(MyTupleIntInt aRc)
        {
            return GetSquare(aRc.Item1, aRc.Item2);
        }
        /// <summary>
        /// Column count of row 0, or 0 for an empty or null board.
        /// </summary>
        public int GetNumCols()
        {
            return Squares == null || Squares.Count < 1 ? 0 : Squares[0].Count;
        }
        public int GetNumRows()
        {
            return Squares == null ? 0 : Squares.Count;
        }

        /// <summary>
        /// Sums food, trade and science over towns owned by the player's side; each town's industry
        /// figure is computed but left out of the totals.
        /// </summary>
        public void CalculateProductionTotals(PlayerItem aPlayer, out int foodprodtotal, out int tradeprodtotal, out int scienceprodtotal)
        {
            foodprodtotal = 0;
            tradeprodtotal = 0;
            scienceprodtotal = 0;
            List<Square> townSqL = Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == aPlayer.SideValue);
            foreach (Square dwelling in townSqL)
            {
                int foodProdUnits, indProdUnits, tradeProdUnits, scienceProdUnits;
                dwelling.Town.CalculateProductionTotals(dwelling.Town.BuildQueue, out foodProdUnits, out indProdUnits, out tradeProdUnits, out scienceProdUnits);
                foodprodtotal += foodProdUnits;
                tradeprodtotal += tradeProdUnits;
                scienceprodtotal += scienceProdUnits;
            }
        }

        /// <summary>
        /// Lays out the starter economy around a capital. A food store and farm go in direction 0,
        /// seeded with 3; a log store and log generator go in direction 3, seeded with 2. Two
        /// factory chains, for bread and lumber, follow. Direction numbers are passed to
        /// Utility.GetHexInDirection.
        /// </summary>
        private void AdjustCapitalHexes(Square aCapSquare)
        {
            int foodFacRow, foodFacCol;
            AddGeneratorAndStorage(aCapSquare.Row, aCapSquare.Col, 0, 0, 3, "foodstor1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.CLEAR, 
                "farm1", OrcanomicUnitItem.UnitSubType.GEN_FARM, Terrain.TerrainType.CLEAR, out foodFacRow, out foodFacCol);
            int lumberFacRow, lumberFacCol;
            AddGeneratorAndStorage(aCapSquare.Row, aCapSquare.Col, 3, 3, 2, "logstor1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.FOREST, 
                "log1", OrcanomicUnitItem.UnitSubType.GEN_LOG, Terrain.TerrainType.FOREST, out lumberFacRow, out lumberFacCol);


            AddFacGenAndStorage(aCapSquare.Row, aCapSquare.Col, 1, 1, 1, 3, 1, 1, 
                "breadstor1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.CLEAR, 
                "breadfac1", OrcanomicUnitItem.UnitSubType.FAC_BREAD, Terrain.TerrainType.CLEAR,
                "fs1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.CLEAR,
                "fm1", OrcanomicUnitItem.UnitSubType.GEN_FARM, Terrain.TerrainType.CLEAR,
                "fm2", OrcanomicUnitItem.UnitSubType.GEN_FARM, Terrain.TerrainType.CLEAR);

            AddFacGenAndStorage(aCapSquare.Row, aCapSquare.Col, 2, 3, 1, 3, 1, 1,
                "lumberstor1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.FOREST,
                "lumberfac1", OrcanomicUnitItem.UnitSubType.FAC_LUMBER, Terrain.TerrainType.FOREST,
                "ls1", OrcanomicUnitItem.UnitSubType.STOR_ALL, Terrain.TerrainType.FOREST,
                "lm1", OrcanomicUnitItem.UnitSubType.GEN_LOG, Terrain.TerrainType.FOREST,
                "lm2", OrcanomicUnitItem.UnitSubType.GEN_LOG, Terrain.TerrainType.FOREST);


        }


        /// <summary>
        /// Places a store and then a factory, chains a store and a generator off the factory, and
        /// finally adds that store to the factory's Inputs. If placement stops early, facRow and
        /// facCol fall back to the start square.
        /// </summary>
        private void AddFacGenAndStorage(int aStartRow, int aStartCol, int aProcStoreDir, int aFactoryDir, int aAmt, 
            int aGenStoreDir, int aGen1Dir, int aGen2Dir,
            string aProcStoreName, OrcanomicUnitItem.UnitSubType aProcStoreSubType, Terrain.TerrainType aProcStoreTerrain,
            string aFactoryName, OrcanomicUnitItem.UnitSubType aFacSubType, Terrain.TerrainType aFacTerrain,
            string aGenStoreName, OrcanomicUnitItem.UnitSubType aGenStoreSubType, Terrain.TerrainType aGenStoreTerrain,
            string aGen1Name, OrcanomicUnitItem.UnitSubType aGen1SubType, Terrain.TerrainType aGen1Terrain,
            string aGen2Name, OrcanomicUnitItem.UnitSubType aGen2SubType, Terrain.TerrainType aGen2Terrain)
        {
            int facRow, facCol;
            AddFactoryAndStorage(aStartRow, aStartCol, aProcStoreDir, aFactoryDir, aAmt,  aProcStoreName, aProcStoreSubType, aProcStoreTerrain,
                aFactoryName, aFacSubType, aFacTerrain, out facRow, out facCol);

            int genStoreRow, genStoreCol;
            AddGeneratorAndStorage(facRow, facCol, aGenStoreDir, aGen1Dir, 1, aGenStoreName, aGenStoreSubType, aGenStoreTerrain, 
                aGen1Name, aGen1SubType, aGen1Terrain, out genStoreRow, out genStoreCol);
            // Inputs are stored as (column, row) points, matching how GetStorageFromInputs reads
            // them back.
            Square facSq = Utility.Work.Board.GetSquare(facRow, facCol);
            facSq.Spies.GetFirstOrcaUnit().Inputs.Add(new SerializablePoint(genStoreCol, genStoreRow));
        }

        /// <summary>
        /// Puts a store one step from the start and a factory one step from the store, both for the
        /// human side (UNKNOWN if there is none). Terrain is set under each unit. The store is
        /// seeded with aAmt of the factory's product type, and the factory's output points to the
        /// store.
        /// </summary>
        private void AddFactoryAndStorage(int aStartRow, int aStartCol, int aProcStoreDir, int aFactoryDir, int aAmt, 
            string aProcStoreName, OrcanomicUnitItem.UnitSubType aProcStoreSubType, Terrain.TerrainType aProcStoreTerrain,
                string aFactoryName, OrcanomicUnitItem.UnitSubType aFacSubType, Terrain.TerrainType aFacTerrain,
                out int curRow, out int curCol
                )
        {
            Square procStoreSq = Utility.GetHexInDirection(aStartRow, aStartCol, aProcStoreDir);
            curRow = aStartRow;
            curCol = aStartCol;

            if (procStoreSq == null)
            {
                return;
            }
            Side side = Utility.Work.mAlliances.GetHumanSide() ?? Side.UNKNOWN;
            procStoreSq.TerType = aProcStoreTerrain;
            AddOrcanomicToLocation(procStoreSq.Row, procStoreSq.Col, aProcStoreName,
                aProcStoreName, side, aProcStoreSubType);

            Square factorySq = Utility.GetHexInDirection(procStoreSq.Row, procStoreSq.Col, aFactoryDir);
            if (factorySq == null)
            {
                return;
            }

            factorySq.TerType = aFacTerrain;
            curRow = factorySq.Row;
            curCol = factorySq.Col;
            AddOrcanomicToLocation(factorySq.Row, factorySq.Col, aFactoryName,
                aFactoryName, side, aFacSubType);
            // The units just added are taken from the end of each stack, where
            // AddOrcanomicToLocation appends them.
            OrcanomicUnitItem procStore = procStoreSq.Spies[procStoreSq.Spies.GetCount() - 1] as OrcanomicUnitItem;
            OrcanomicUnitItem factory = factorySq.Spies[factorySq.Spies.GetCount() - 1] as OrcanomicUnitItem;
            if (procStore == null || factory == null)
            { 
                return;
            }

            procStore.SetInpOut(null, null);
            // The stockpile type is the OType that Utility.mSubL lists for the factory's subtype.
            OrcaTypeCount stockpile = new OrcaTypeCount(Utility.mSubL.Find(x => x.SType == factory.SubTypeValue).OType, aAmt);
            procStore.Contents.Add(stockpile);
            factory.SetInpOut(null, procStoreSq);
        }

        /// <summary>
        /// Puts a store one step from the start and a generator one step from the store, and seeds
        /// the store with aAmt of the generator's product. The out values return the store's
        /// position, or the start square if the store could not be placed. The store unit is
        /// created with subtype STOR_ALL.
        /// </summary>
        private void AddGeneratorAndStorage(int aCapRow, int aCapCol, int aStoreDir, int aGeneratorDir,int aAmt, 
            string aStoreName, OrcanomicUnitItem.UnitSubType aStoreType,  Terrain.TerrainType aStoreTerrain,
           string aGeneratorName, OrcanomicUnitItem.UnitSubType aGeneratorType, Terrain.TerrainType aGeneratorTerrain,
            out int genStoreRow,  out int genStoreCol
            )
        {
            Square storeSq = Utility.GetHexInDirection(aCapRow, aCapCol, aStoreDir);
            genStoreRow = aCapRow;
            genStoreCol = aCapCol;
            if (storeSq == null)
            {
                return;
            }
            genStoreRow = storeSq.Row;
            genStoreCol = storeSq.Col;


            storeSq.TerType = aStoreTerrain;
            Side side = Utility.Work.mAlliances.GetHumanSide() ?? Side.UNKNOWN;
            AddOrcanomicToLocation(storeSq.Row, storeSq.Col, aStoreName,
                aStoreName, side, OrcanomicUnitItem.UnitSubType.STOR_ALL);

            Square generatorSq = Utility.GetHexInDirection(storeSq.Row, storeSq.Col, aGeneratorDir);
            if (generatorSq == null)
            {
                return;
            }

            generatorSq.TerType = aGeneratorTerrain;
            AddOrcanomicToLocation(generatorSq.Row, generatorSq.Col, aGeneratorName,
                aGeneratorName, side, aGeneratorType);
            // Both units are read from the end of their stacks, as in AddFactoryAndStorage.
            OrcanomicUnitItem storeUnit = storeSq.Spies[storeSq.Spies.GetCount() - 1] as OrcanomicUnitItem;
            OrcanomicUnitItem generatorUnit = generatorSq.Spies[generatorSq.Spies.GetCount() - 1] as OrcanomicUnitItem;
            if (storeUnit == null || generatorUnit == null)
            {
                return;
            }

            storeUnit.SetInpOut(null, null);
            OrcaTypeCount stockpile = new OrcaTypeCount(Utility.mSubL.Find(x => x.SType == generatorUnit.SubTypeValue).OType, aAmt);
            storeUnit.Contents.Add(stockpile);

            generatorUnit.SetInpOut(null, storeSq);
        }
        /// <summary>
        /// Single generator one step from the start square, with its output set to the start
        /// square, for the human side.
        /// </summary>
        private void AddGenerator(int aCapRow, int aCapCol,
           int aGeneratorDir, string aGeneratorName, OrcanomicUnitItem.UnitSubType aGeneratorType,  Terrain.TerrainType aGeneratorTerrain,
            out int genStoreRow, out int genStoreCol)
        {
            genStoreRow = aCapRow;
            genStoreCol = aCapCol;

            Square gSq = Utility.GetHexInDirection(aCapRow, aCapCol, aGeneratorDir);
            if (gSq == null)
            {
                return;
            }

            Side side = Utility.Work.mAlliances.GetHumanSide() ?? Side.UNKNOWN;
            gSq.TerType = aGeneratorTerrain;
            AddOrcanomicToLocation(gSq.Row, gSq.Col, aGeneratorName,
                aGeneratorName, side, aGeneratorType);

            Square capFoodSq = GetSquare(aCapRow, aCapCol);
            OrcanomicUnitItem gOui = gSq.Spies[gSq.Spies.GetCount() - 1] as OrcanomicUnitItem;
            if (gOui == null)
            {
                return;
            }
            gOui.SetInpOut(null, capFoodSq);
        }

        /// <summary>
        /// Resets every unit's produced flag, then runs three impulses. Each impulse lets
        /// generators fill stores before factories try to consume, and a factory that could not
        /// consume keeps its flag unset, so it retries in the next impulse. Afterward, towns owned
        /// by the human side collect their resources.
        /// </summary>
        public void ProduceOrcanomics()
        {
            List<OrcaUnitLoc> generatorSq, storeSq, facSq;
            List<Square> townSq;
            InitOrcaSquares(out generatorSq, out storeSq, out facSq, out townSq, true);
            int i;
            for (i = 0; i < 3; i++)
            {
                DoOrcaImpulse(generatorSq, storeSq, facSq, townSq);
            }

            Side humanSide = Utility.Work.mAlliances.GetHumanSide() ?? Side.UNKNOWN;
            foreach (Square sq in townSq)
            {
                if (sq.Owner == humanSide)
                {
                    sq.Town.CollectOrcaResources();
                }
            }
        }

        /// <summary>
        /// Generators run before factories within each impulse, so a factory can consume goods
        /// produced earlier in the same impulse.
        /// </summary>
        private void DoOrcaImpulse(List<OrcaUnitLoc> generatorSq, List<OrcaUnitLoc> storeSq,
            List<OrcaUnitLoc> facSq, List<Square> townSq)
        {
            foreach (OrcaUnitLoc ul in generatorSq)
            {
                GeneratorProduce(ul, storeSq, facSq);
            }

            foreach (OrcaUnitLoc ul in facSq)
            {
                OrcanomicUnitItem oui = ul.UnitItem;
                // Non-factories and factories that already produced this turn are passed over.
                if (!oui.IsFactory() || oui.ProducedThisTurn)
                {
                    continue;
                }
                // Prepare Store+List for Consume
                List<OrcaUnitLoc> storeL = Utility.Work.Board.GetStorageFromInputs(ul.Row, ul.Column);
                // The factory sits at index 0 because CheckConsumeFacNeeds reads the needs of
                // storeL[0]; the rest are its input stores.
                storeL.Insert(0, new OrcaUnitLoc(oui, ul.Row, ul.Column));
                string errmsg;
                // A factory with no valid output target is marked as produced with an error, so
                // later impulses do not retry it.
                OrcanomicUnitItem outUnit = GetOutputUnit(oui.SubTypeValue, oui.Outputs, storeSq, facSq);
                if (outUnit == null)
                {
                    oui.ProducedThisTurn = true;
                    oui.SetFullAndErrmsg("No output lot");
                    continue;
                }
                // A dry run comes first, so nothing is taken from the stores unless every need can
                // be met; on failure the factory stays unproduced and gets the error text.
                if (CheckConsumeFacNeeds(storeL, false, out errmsg))
                {
                    CheckConsumeFacNeeds(storeL, true, out errmsg);
                }
                else
                {
                    oui.SetFullAndErrmsg("Cannot produce! " + errmsg, errmsg);
                    continue;
                }
                // Each successful factory run adds exactly one unit of its product to the output
                // target.
                SubTypeDetails ostd = Utility.mSubL.Find(x => x.SType == oui.SubTypeValue);
                outUnit.AddUpdateContents(ostd.OType, 1);
                oui.ProducedThisTurn = true;
                oui.SetFullAndErrmsg(string.Empty);
            }
        }

        /// <summary>
        /// Reads the Inputs of the first economy unit on the square, where X is the column and Y
        /// the row, and keeps only points holding a storage unit.
        /// </summary>
        private List<OrcaUnitLoc> GetStorageFromInputs(int aRow, int aCol)
        {
            List<OrcaUnitLoc> stores = new List<OrcaUnitLoc>();
            Square sq = GetSquare(aRow, aCol);
            if (sq == null)
            {
                return stores;
            }

            OrcanomicUnitItem oui = sq.Spies.GetFirstOrcaUnit();
            if (oui == null || oui.Inputs.Count < 1)
            {
                return stores;
            }
            foreach(SerializablePoint sp in oui.Inputs)
            {
                Square sq2 = GetSquare(sp.Y, sp.X);
                if (sq2 != null)
                {
                    OrcanomicUnitItem oui2 = sq2.Spies.GetFirstOrcaUnit();
                    if (oui2 != null && oui2.IsStorageUnit())
                    {
                        stores.Add(new OrcaUnitLoc(oui2, sp.Y, sp.X));
                    }
                }
            }
            return stores;
        }

        /// <summary>
        /// Generators produce one unit per turn with no inputs; a generator without an output
        /// target is marked as produced with the error "No output lot".
        /// </summary>
        private void GeneratorProduce(OrcaUnitLoc aU, List<OrcaUnitLoc> storeSq, List<OrcaUnitLoc> facSq)
        {
            OrcanomicUnitItem oui = aU.UnitItem;
            if (!oui.IsGenerator() || oui.ProducedThisTurn)
            {
                return;
            }

            OrcanomicUnitItem outUnit = GetOutputUnit(oui.SubTypeValue, oui.Outputs, storeSq, facSq);
            if (outUnit == null)
            {
                oui.ProducedThisTurn = true;
                oui.SetFullAndErrmsg("No output lot");
                return;
            }
            SubTypeDetails ostd = Utility.mSubL.Find(x => x.SType == oui.SubTypeValue);
            outUnit.AddUpdateContents(ostd.OType, 1);
            oui.ProducedThisTurn = true;
            oui.SetFullAndErrmsg(string.Empty);
        }

        /// <summary>
        /// Looks up the needs of the factory at storeL[0] and lets TownItem.CheckConsumeNeeds check
        /// them, or take them when aActuallyConsume is set.
        /// </summary>
        private bool CheckConsumeFacNeeds(List<OrcaUnitLoc> storeL, bool aActuallyConsume, out string aErrmsg)
        {
            OrcanomicUnitItem oui = storeL[0].UnitItem;
            aErrmsg = null;
            List<OrcaTypeCount> consList = GetFacSustinenceNeeds(oui.SubTypeValue);
            return TownItem.CheckConsumeNeeds(storeL, consList, aActuallyConsume, out aErrmsg);
        }

        /// <summary>
        /// Bread factories need 2 STOR_FOOD, lumber factories 2 STOR_LOG, and any other subtype 1
        /// STOR_FOOD.
        /// </summary>
        public static List<OrcaTypeCount> GetFacSustinenceNeeds(OrcanomicUnitItem.UnitSubType aSubType)
        {
            List<OrcaTypeCount> consList = new List<OrcaTypeCount>();
            switch (aSubType)
            {
                case OrcanomicUnitItem.UnitSubType.FAC_BREAD:
                    consList.Add(new OrcaTypeCount(OrcanomicUnitItem.UnitSubType.STOR_FOOD, 2));
                    break;
                case OrcanomicUnitItem.UnitSubType.FAC_LUMBER:
                    consList.Add(new OrcaTypeCount(OrcanomicUnitItem.UnitSubType.STOR_LOG, 2));
                    break;
                default:
                    consList.Add(new OrcaTypeCount(OrcanomicUnitItem.UnitSubType.STOR_FOOD, 1));
                    break;

            }
            return consList;
        }

        /// <summary>
        /// Walks the outputs in order and returns the first match: a store there counts only if it
        /// is STOR_ALL, and a factory counts only if it accepts this subtype's output type.
        /// </summary>
        private OrcanomicUnitItem GetOutputUnit(OrcanomicUnitItem.UnitSubType subTypeValue, List<SerializablePoint> aOutputs, List<OrcaUnitLoc> storeSq, List<OrcaUnitLoc> facSq)
        {
            OrcanomicUnitItem.UnitSubType outType = SubTypeDetails.GetOutputType(subTypeValue);

            foreach (SerializablePoint sp in aOutputs)
            {
                OrcaUnitLoc unitLoc = storeSq.Find(x => x.Row == sp.Y && x.Column == sp.X);
                if (unitLoc != null)
                {
                    if (unitLoc.UnitItem.SubTypeValue == OrcanomicUnitItem.UnitSubType.STOR_ALL)
                    {
                        return unitLoc.UnitItem;
                    }
                }
                unitLoc = facSq.Find(x => x.Row == sp.Y && x.Column == sp.X);
                if (unitLoc != null && unitLoc.UnitItem.Accepts(outType))
                {
                    return unitLoc.UnitItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Dwelling squares go only into townSq, and their units are not scanned. A unit can land
        /// in both the generator and factory lists, but it is filed as a store only when it is not
        /// a factory. aInit clears the produced flags and error messages.
        /// </summary>
        public void InitOrcaSquares(out List<OrcaUnitLoc> generatorSq, out List<OrcaUnitLoc> storeSq, 
            out List<OrcaUnitLoc> facSq, out List<Square> townSq, bool aInit)
        {
            generatorSq = new List<OrcaUnitLoc>();
            storeSq = new List<OrcaUnitLoc>();
            facSq = new List<OrcaUnitLoc>();
            townSq = new List<Square>();

            List<Square> sqL = GetAllSquares();
            foreach (Square sq in sqL)
            {
                if (sq.IsDwelling())
                {
                    townSq.Add(sq);
                }                
                else if (sq.Spies.GetCount() != 0)
                    { 
                    foreach(OrcaUnitLoc ul in sq.GetOrcaUnits())
                    {
                        if (aInit)
                        {
                            ul.UnitItem.ProducedThisTurn = false;
                            ul.UnitItem.SetFullAndErrmsg(string.Empty);
                        }
                        if (ul.UnitItem.IsGenerator())
                        {
                            generatorSq.Add(ul);
                        }
                        if (ul.UnitItem.IsFactory())
                        {
                            facSq.Add(ul);
                        }
                        else if (ul.UnitItem.IsStorageUnit())
                        {
                            storeSq.Add(ul);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Storage units on squares within aDist, excluding the centre and including full stacks.
        /// </summary>
        public List<OrcaUnitLoc> GetNearbyStorage(int aRow, int aCol, int aDist)
        {
            List<OrcaUnitLoc> ret = new List<OrcaUnitLoc>();
            List<Square> nearSqL = Utility.Work.Board.GetAllValidSquaresWithinDistance(aRow, aCol, aDist, false, true);
            foreach (Square sq in nearSqL)
            {
                List<OrcaUnitLoc> nearULs = sq.GetOrcaUnits();
                foreach (OrcaUnitLoc ul in nearULs)
                {
                    if (ul.UnitItem.IsStorageUnit())
                    {
                        ret.Add(ul);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// After a unit at aDisconnectUl's position is disconnected, this drops outputs of
        /// generators and factories, and inputs of factories, that point there or at anything no
        /// longer valid. It then rebuilds the arrows and error text of each changed unit; a unit
        /// can appear more than once in changes.
        /// </summary>
        public void RemoveDependencies(OrcaUnitLoc aDisconnectUl)
        {
            List<OrcaUnitLoc> generatorSq, storeSq, facSq;
            List<Square> townSq;
            List<OrcaUnitLoc> changes = new List<OrcaUnitLoc>();
            Utility.Work.Board.InitOrcaSquares(out generatorSq, out storeSq, 
                out facSq, out townSq, false);
            foreach (OrcaUnitLoc ul in generatorSq)
            {
                ValidateOutput(ul, aDisconnectUl.Row, aDisconnectUl.Column, changes);
            }

            foreach (OrcaUnitLoc ul in facSq)
            {
                ValidateOutput(ul, aDisconnectUl.Row, aDisconnectUl.Column, changes);
            }

            foreach (OrcaUnitLoc ul in facSq)
            {
                ValidateInput(ul, aDisconnectUl.Row, aDisconnectUl.Column, changes);
            }

            foreach (OrcaUnitLoc chg in changes)
            {
                OrcanomicUnitItem ouic = chg.UnitItem;

                int ourId = ouic.IdValue;
                ouic.IoRectangles = ouic.CreateIoArrowList(chg.Row, chg.Column, Utility.ZoomImageCpx.ZoomLevel, ourId);

                if (!HasValidOutputLocation(chg))
                {
                    ouic.SetFullAndErrmsg("No valid output location");
                }
                else
                {
                    ouic.SetFullAndErrmsg("");
                }
            }
        }

        /// <summary>
        /// Walks backward so removals do not disturb unvisited entries. An input is dropped if it
        /// matches the disconnected position, lies off the board, has no economy unit, has no
        /// subtype details, or its unit does not accept its own output type.
        /// </summary>
        private void ValidateInput(OrcaUnitLoc oul, int? row, int? column, List<OrcaUnitLoc> changes)
        {
            int i;
            for (i = oul.UnitItem.Inputs.Count - 1; i >= 0; i--)
            {
                SubTypeDetails std;
                SerializablePoint sp = oul.UnitItem.Inputs[i];
                if (sp.Y == row && sp.X == column)
                {
                    changes.Add(oul);
                    oul.UnitItem.Inputs.Remove(sp);
                    continue;
                }
                Square sq2 = GetSquare(sp.Y, sp.X);
                if (sq2 == null)
                {
                    changes.Add(oul);
                    oul.UnitItem.Inputs.Remove(sp);
                    continue;
                }
                OrcanomicUnitItem oui2 = sq2.Spies.GetFirstOrcaUnit();
                if (oui2 == null)
                {
                    changes.Add(oul);
                    oul.UnitItem.Inputs.Remove(sp);
                    continue;
                }
                std = oui2.GetSubDetails();
                if (std == null)
                {
                    changes.Add(oul);
                    oul.UnitItem.Inputs.Remove(sp);
                    continue;
                }
                if (!oui2.Accepts(std.OType))
                {
                    changes.Add(oul);
                    oul.UnitItem.Inputs.Remove(sp);
                }
            }
        }

        /// <summary>
        /// Requires at least one output, and every output must be on the board with an economy unit
        /// that accepts this unit's output type; the first failure returns false.
        /// </summary>
        public bool HasValidOutputLocation(OrcaUnitLoc aUnitLoc)
        {
            int i;
            SubTypeDetails myOtd = aUnitLoc.UnitItem.GetSubDetails();
            if (myOtd == null)
            {
                return false;
            }

            OrcanomicUnitItem.UnitSubType myout = myOtd.OType;
            if (aUnitLoc.UnitItem.Outputs.Count < 1)
            {
                return false;
            }
            for (i = aUnitLoc.UnitItem.Outputs.Count - 1; i >= 0; i--)
            {
                SerializablePoint sp = aUnitLoc.UnitItem.Outputs[i];
                Square sq2 = GetSquare(sp.Y, sp.X);
                if (sq2 == null)
                {
                    return false;
                }
                OrcanomicUnitItem oui2 = sq2.Spies.GetFirstOrcaUnit();
                if (oui2 == null)
                {
                    return false;
                }
                if (!oui2.Accepts(myout))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same backward pruning as ValidateInput, applied to outputs: a target is dropped when it
        /// is the disconnected position, is off the board, holds no economy unit, or does not
        /// accept this unit's output type.
        /// </summary>
        private void ValidateOutput(OrcaUnitLoc oul, int? row, int? column, List<OrcaUnitLoc> changes)
        {
            int i;
            SubTypeDetails std;
            std = oul.UnitItem.GetSubDetails();
            if (std == null)
            {
                return;
            }
            OrcanomicUnitItem.UnitSubType outType = std.OType;
            for (i = oul.UnitItem.Outputs.Count - 1; i >= 0; i--)
            {
                SerializablePoint sp = oul.UnitItem.Outputs[i];
                if (sp.Y == row && sp.X == column)
                {
                    changes.Add(oul);
                    oul.UnitItem.Outputs.Remove(sp);
                    continue;
                }
                Square sq2 = GetSquare(sp.Y, sp.X);
                if (sq2 == null)
                {
                    changes.Add(oul);
                    oul.UnitItem.Outputs.Remove(sp);
                    continue;
                }
                OrcanomicUnitItem oui2 = sq2.Spies.GetFirstOrcaUnit();
                if (oui2 == null)
                {
                    changes.Add(oul);
                    oul.UnitItem.Outputs.Remove(sp);
                    continue;
                }
                // Does output contain disconnected item?
                if (!oui2.Accepts(outType))
                {
                    changes.Add(oul);
                    oul.UnitItem.Outputs.Remove(sp);
                }
            }
        }

        /// <summary>
        /// Neighbouring generators and factories, at distance 1, whose output type aFac accepts and
        /// whose output list includes the factory's position.
        /// </summary>
        public static List<OrcaSubTypeLoc> FacGetGoodsFromOutputs(int aRow, int aCol, OrcanomicUnitItem aFac)
        {
            List<OrcaSubTypeLoc> prodL = new List<OrcaSubTypeLoc>();
            List<Square> sqL = Utility.Work.Board.GetAllValidSquaresWithinDistance(aRow, aCol, 1, false, true);
            foreach (Square sq in sqL)
            {
                foreach (OrcaUnitLoc ul in sq.GetOrcaUnits())
                {
                    if (ul.UnitItem.IsGenerator() || ul.UnitItem.IsFactory())
                    {
                        OrcanomicUnitItem.UnitSubType genOut = ul.UnitItem.GetOutputType();
                        if (aFac.Accepts(genOut) && ul.UnitItem.ContainsOutputLoc(aRow, aCol))
                        {
                            prodL.Add(new OrcaSubTypeLoc(ul.UnitItem.SubTypeValue, ul.Row, ul.Column));
                        }
                    }
                }
            }
            return prodL;
        }

        /// <summary>
        /// Storage units at the factory's input points, skipping any point on the factory's own
        /// square.
        /// </summary>
        public static List<OrcaSubTypeLoc> FacGetGoodsFromInputs(int aFacRow, int aFacCol, OrcanomicUnitItem aFac)
        {
            List<OrcaSubTypeLoc> storL = new List<OrcaSubTypeLoc>();
            if (aFac.Inputs != null)
            {
                foreach (SerializablePoint sp in aFac.Inputs)
                {
                    Square sq = Utility.Work.Board.GetSquare(sp.Y, sp.X);
                    if (sq != null)
                    {
                        if (sq.Row != aFacRow || sq.Col != aFacCol)
                        {
                            foreach (OrcaUnitLoc ul in sq.GetOrcaUnits())
                            {
                                if (ul.UnitItem.IsStorageUnit())
                                {
                                    storL.Add(new OrcaSubTypeLoc(ul.UnitItem.SubTypeValue, ul.Row, ul.Column));
                                }
                            }
                        }
                    }
                }
            }
            return storL;
        }

        /// <summary>
        /// First economy unit on the square with its position, or null for an off-board or empty
        /// square.
        /// </summary>
        public OrcaUnitLoc GetFirstOrcaLoc(int aRow, int aCol)
        {
            Square sq = Utility.Work.Board.GetSquare(aRow, aCol);
            if (sq == null)
            {
                return null;
            }
            List<OrcaUnitLoc> oulL = sq.GetOrcaUnits();
            if (oulL == null || oulL.Count == 0)
            {
                return null;
            }
            return oulL[0];

        }

        public OrcanomicUnitItem GetFirstOrcaUnit(int aRow, int aCol)
        {
            OrcaUnitLoc oul = GetFirstOrcaLoc(aRow, aCol);
            return oul?.UnitItem;
        }
        /// <summary>
        /// Marks every square in the column as reserved for aSide; aCol must be a valid column,
        /// since each square is written without a null check.
        /// </summary>
        public void SideOnlyColumn(Utility.Side aSide, int aCol)
        {
            int row;
            for (row = 0; row < GetNumRows(); row++)
            {
                Square sq = GetSquare(row, aCol);
                sq.SideOnly = aSide;
            }
        }

        /// <summary>
        /// Marks only the ring exactly aDist from the side's capital, including full stacks;
        /// nothing happens without a capital.
        /// </summary>
        public void SurroundCapitalSideOnly(Utility.Side aSide, int aDist)
        {
            Square capSq = Utility.Work.mAlliances.GetPlayerCapital(aSide);
            if (capSq == null)
            {
                return;
            }
            List<Square> sqL = GetAllValidSquaresAtRing(capSq.Row, capSq.Col, aDist, true);
            foreach (Square sq in sqL)
            {
                sq.SideOnly = aSide;
            }
        }

        /// <summary>
        /// Applies StabilizeDwellingSurroundings to the side's capital if it has one.
        /// </summary>
        public void StabilizeCapitalSurroundings(Utility.Side aSide)
        {
            Square capSq = Utility.Work.mAlliances.GetPlayerCapital(aSide);
            if (capSq == null)
            {
                return;
            }
            StabilizeDwellingSurroundings(capSq);
        }

        /// <summary>
        /// Rewrites the terrain around every populated square; later towns overwrite shared
        /// neighbours of earlier ones.
        /// </summary>
        public void StabilizeAllDwellingSurroundings()
        {
            List<Square> twL = Utility.Work.Board.GetAllTowns();
            foreach (Square sq in twL)
            {
                StabilizeDwellingSurroundings(sq);
            }
        }

        public void MiniStabilizeAllCapitalSurroundings()
        {
            List<Square> capL = Utility.Work.Board.GetAllCapitals(); 
            foreach (Square sq in capL)
            {
                MiniStabilizeDwellingSurroundings(sq);
            }
        }

        /// <summary>
        /// Sets the first three squares of the distance-1 list, in ring order and including aSq, to
        /// CLEAR, FOREST and HILLS. The list must not be empty, because sqL[0] is read without a
        /// check.
        /// </summary>
        public void MiniStabilizeDwellingSurroundings(Square aSq)
        {
            List<Square> sqL = GetAllValidSquaresWithinDistance(aSq.Row, aSq.Col, 1, true, true);
            sqL[0].TerType = Terrain.TerrainType.CLEAR;
            if (sqL.Count > 1)
            {
                sqL[1].TerType = Terrain.TerrainType.FOREST;
            }
            if (sqL.Count > 2)
            {
                sqL[2].TerType = Terrain.TerrainType.HILLS;
            }
         }

        /// <summary>
        /// Over aSq and its neighbours in ring order, the first three become CLEAR, the next three
        /// FOREST, and any after that HILLS; a full set of 7 gives 3, 3 and 1.
        /// </summary>
        public void StabilizeDwellingSurroundings(Square aSq)
        {
            int i;
            List<Square> sqL = GetAllValidSquaresWithinDistance(aSq.Row, aSq.Col, 1, true, true);
            for (i = 0; i < sqL.Count; i++)
            {
                if (i < 3)
                {
                    sqL[i].TerType = Terrain.TerrainType.CLEAR;
                }
                else if (i < 6)
                {
                    sqL[i].TerType = Terrain.TerrainType.FOREST;
                }
                else
                {
                    sqL[i].TerType = Terrain.TerrainType.HILLS;
                }
            }
        }

        /// <summary>
        /// Returns the first selected unit among the side's occupied squares in row-major order,
        /// with its row and column, or null and null if none is selected.
        /// </summary>
        public SpyItem GetSelectedUnit(Utility.Side aSide, out MyTupleIntInt unitRC)
        {
            foreach(Square sq in GetAllSquaresWithUnits(aSide))
            {
                SpyItem spy = sq.Spies.GetSelectedUnit();
                if (spy != null)
                {
                    unitRC = new MyTupleIntInt(sq.Row, sq.Col);
                    return spy;
                }
            }
            unitRC = null;
            return null;
        }
    }
}
