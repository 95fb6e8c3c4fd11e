using System.Collections.Generic;
using System.Linq;
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;
using TerType = OrcConquestLib.Terrain.TerrainType;
using TownType = OrcConquestLib.TownItem.TownType;

namespace OrcConquest.Tests
{
    /// <summary>
    /// The library side of a player's turn: gathering and production in its dwellings, as the
    /// main window's CompGather and EitherProdDwelling steps call them. Research is summed up by
    /// the program itself (ResearchTests cover the library's part), and a build that completes
    /// can't run here: BuildTopItem then looks the command up as a unit, which loads SpyItem and
    /// so WPF. Compiling the log for the result box needs System.Drawing brushes, also missing.
    /// </summary>
    public class TurnTests
    {
        private readonly GameBoard mBoard;

        public TurnTests()
        {
            TestGame.Start();
            mBoard = TestGame.PlainBoard(9, 9);
            AllianceList alliances = Utility.Work.mAlliances;
            foreach (var (side, allNum, ai) in new[] { (Side.GREEN, 1, PlayerItem.AiType.HUMAN),
                (Side.BLACK, 2, PlayerItem.AiType.NORMAL), (Side.OTHER, 5, PlayerItem.AiType.STAGNANT) })
            {
                alliances.Add(side + " Alliance", allNum);
                alliances.AddPlayer(allNum, new PlayerItem(side, side.ToString(), -1, -1, ai, 200, 0, 100, 0,
                    new TechnologyList(), "normal", 1));
            }
        }

        // A village of a known size, as the board generator places them.
        private Square Village(int aRow, int aCol, Side aOwner, int aPop)
        {
            Square sq = mBoard.GetSquare(aRow, aCol);
            sq.Town = new TownItem(aRow, aCol, aOwner, aPop, 1, 1, 0, 0, TownBuildingItem.TownTypeToLevel(TownType.VILLAGE));
            sq.Owner = aOwner;
            return sq;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ATurnPaysTheProductionLabelsAndSpendsTheIndustryOnTheBuildsOrPaysItAsTrade(bool aBuilding)
        {
            Square[] ours = { mBoard.GetSquare(2, 2), mBoard.GetSquare(6, 6) };
            foreach (Square sq in ours)
            {
                // Mountains around them give the villages industry and science.
                foreach (Square near in Utility.GetValidInRing(sq.Row, sq.Col, 1).Concat(Utility.GetValidInRing(sq.Row, sq.Col, 2)))
                    near.TerType = TerType.MOUNTAIN;
                sq.GenerateVillage(Side.GREEN);
                if (aBuilding)
                    sq.Town.BuildQueue.Add(new BuildQueueCommand(TownItem.BLD_UPGRADE_FOOD, 500, 500));
            }
            Square theirs = mBoard.GetSquare(2, 6);
            theirs.GenerateVillage(Side.BLACK);
            int theirPop = theirs.GetPopulation();
            PlayerItem green = Utility.Work.mAlliances.GetPlayerFromSide(Side.GREEN);
            mBoard.CalculateProductionTotals(green, out int food, out int trade, out int science);
            int[] ind = ours.Select(s => s.Town.GetIndProduction()).ToArray();
            Assert.True(science > 0);
            var (food0, trade0, science0) = (green.FoodAmt, green.TradeAmt, green.ScienceAmt);

            List<Square> towns = mBoard.GetAllTowns().FindAll(x => x.Owner == Side.GREEN);
            foreach (Square sq in towns)
                sq.Town.DoGathering(green);

            // An empty build queue pays the saved industry out as trade.
            Assert.Equal((food0 + food, trade0 + trade + (aBuilding ? 0 : ind.Sum()), science0 + science),
                (green.FoodAmt, green.TradeAmt, green.ScienceAmt));
            foreach (Square sq in towns)
                sq.Town.DoProduction(sq, green);

            Assert.Equal(new[] { 0, 0 }, ours.Select(s => s.Town.IndSaved));
            if (aBuilding)
                Assert.Equal(ind.Select(i => 500 - i), ours.Select(s => s.Town.BuildQueue[0].PointsLeft));
            Assert.Equal(theirPop, theirs.GetPopulation());
        }

        // Neutral dwellings don't grow here. A dwelling grows by up to 5 while its food feeds the
        // new size and shrinks by up to 5 when it can't; food short of the new upkeep may come from
        // the player's store while the player's dwellings make food, but only for growth of 2 at most.
        [Theory]
        [InlineData(Side.GREEN, 30, 200, 35)]
        [InlineData(Side.BLACK, 30, 200, 35)]
        [InlineData(Side.OTHER, 30, 200, 30)]
        [InlineData(Side.GREEN, 50, 0, 53)]
        [InlineData(Side.GREEN, 60, 200, 62)]
        [InlineData(Side.GREEN, 60, 0, 55)]
        public void ADwellingGrowsAsFarAsItsFoodFeedsItAndAtMostFivePerTurn(Side aOwner, int aPop, int aStore, int aNewPop)
        {
            Village(1, 1, Side.GREEN, 20);   // makes more food than it eats
            Square sq = Village(5, 5, aOwner, aPop);
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aOwner);
            player.FoodAmt = aStore;

            sq.Town.DoProduction(sq, player);

            Assert.Equal(aNewPop, sq.GetPopulation());
        }

        [Fact]
        public void ABuildTakesTheSavedIndustryAndTheQueueShowsTheTurnsEachItemStillNeeds()
        {
            Square sq = Village(4, 4, Side.GREEN, 30);
            TownItem town = sq.Town;
            town.BuildQueue.Add(new BuildQueueCommand(TownItem.BLD_UPGRADE_FOOD, 100, 100));
            town.BuildQueue.Add(new BuildQueueCommand(TownItem.BLD_UPGRADE_TRADE, 60, 60));
            town.IndSaved = 30;

            town.BuildTopItem(sq, 30, Utility.Work.mAlliances.GetPlayerFromSide(Side.GREEN));

            // 70 points at 30 a turn take 3 turns and leave 20 for the next item, which then needs 2 more.
            Assert.Equal((0, 70, 60), (town.IndSaved, town.BuildQueue[0].PointsLeft, town.BuildQueue[1].PointsLeft));
            Assert.Equal(new[] { "   (3 turns)", "   (5 turns)" }, town.BuildQueue.Select(c => c.TurnsLeft));
        }

        // A finished upgrade raises its building up to the dwelling's limit and goes into the
        // player's turn log.
        [Theory]
        [InlineData(TownItem.BLD_UPGRADE_FOOD, 0, 2, "built: ")]
        [InlineData(TownItem.BLD_UPGRADE_SCIENCE, 0, 1, "built: ")]
        [InlineData(TownItem.BLD_UPGRADE_GOV, 0, 1, "popgrow: ")]
        [InlineData(TownItem.BLD_UPGRADE_FOOD, 1, 2, null)]     // a village's buildings stop at level 2
        [InlineData("Upgrade Walls", 0, 1, null)]
        public void AnUpgradeRaisesItsBuildingToTheDwellingsLimitAndIsLogged(string aCmd, int aLevelsAdded, int aLevel, string aLogStart)
        {
            Square sq = Village(4, 4, Side.GREEN, 30);
            TownItem town = sq.Town;
            PlayerItem green = Utility.Work.mAlliances.GetPlayerFromSide(Side.GREEN);
            town.FoodBuilding.Level += aLevelsAdded;

            town.UpgradeBuilding(aCmd, green);

            TownBuildingItem building = aCmd == TownItem.BLD_UPGRADE_SCIENCE ? town.ScienceBuilding
                : aCmd == TownItem.BLD_UPGRADE_GOV ? town.GovernmentBuilding : town.FoodBuilding;
            Assert.Equal(aLevel, building.Level);
            if (aLogStart == null)
                Assert.Empty(green.LogLines);
            else
                Assert.Equal(aLogStart + "[R4, C4] Village", green.LogLines.Single().Substring(0, aLogStart.Length + 16));
        }
    }
}
