using System;
using System.Collections.Generic;
using System.IO;
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;
using TerType = OrcConquestLib.Terrain.TerrainType;
using TownType = OrcConquestLib.TownItem.TownType;

namespace OrcConquest.Tests
{
    /// <summary>
    /// Squares on a small board as GameBoard holds them. Units need WPF, which this test machine
    /// lacks, so the squares are built without a unit list and the unit rules are not covered.
    /// </summary>
    public class SquareTests
    {
        public SquareTests()
        {
            TestGame.Start();
        }

        [Theory]
        [InlineData("plain", false, false, false, TownType.NONE)]
        [InlineData("village", true, false, false, TownType.VILLAGE)]
        [InlineData("ruins", true, true, false, TownType.RUINS)]
        [InlineData("objective", false, false, true, TownType.OBJECTIVE)]
        public void RuinsStayADwellingAndAnObjectiveIsNone(string aKind, bool aDwelling, bool aRuins, bool aObjective, TownType aType)
        {
            GameBoard gb = TestGame.PlainBoard(3, 3, TerType.CLEAR);
            Square sq = gb.GetSquare(1, 1);
            if (aKind == "village" || aKind == "ruins")
                sq.GenerateVillage(Side.OTHER);
            if (aKind == "ruins")
                sq.Town.RuinDwelling(out _);
            if (aKind == "objective")
                sq.GenerateObjective(Side.WHITE);

            Assert.Equal(aDwelling, sq.IsDwelling());
            Assert.Equal(aRuins, sq.IsRuins());
            Assert.Equal(aObjective, sq.IsObjective());
            Assert.Equal(aType, sq.GetTownType());
            // Only a peopled dwelling is a town of the board; ruins and objectives have lists of their own.
            Assert.Equal(aKind == "village", gb.GetAllTowns().Contains(sq));
            Assert.Equal(aRuins, gb.GetRuinedTowns().Contains(sq));
            Assert.Equal(aObjective, gb.GetAllObjectives().Contains(sq));
        }

        [Fact]
        public void AGeneratedVillageIsNeutralLandUntilItsSideTakesItOver()
        {
            GameBoard gb = TestGame.PlainBoard(3, 3, TerType.DEEP_WATER);
            Square sq = gb.GetSquare(1, 1);

            sq.GenerateVillage(Side.OTHER);

            Assert.Equal(TerType.CLEAR, sq.TerType);
            Assert.InRange(sq.GetPopulation(), 10, 39);
            Assert.True(sq.IsUnOwned());
            gb.ConvertNeutralsToSide(Side.GREEN);
            Assert.Equal(Side.GREEN, sq.Owner);
            Assert.Equal(Side.GREEN, sq.Town.Owner);
            Assert.False(sq.IsUnOwned());
        }

        [Theory]
        [InlineData(0, 0, TownType.VILLAGE, true)]   // no dwelling ranks below every town type
        [InlineData(20, 0, TownType.VILLAGE, false)]
        [InlineData(20, 0, TownType.TOWN, true)]
        [InlineData(45, 1, TownType.TOWN, false)]
        [InlineData(45, 1, TownType.CITY, true)]
        public void AUnitIsBuiltOnlyWhereTheTownIsAtLeastItsMinimumType(int aPop, int aGovLevel, TownType aMinType, bool aBelow)
        {
            // The scratch square the unit list builds: the hex's population and government level.
            var sq = new Square(0, 0, TerType.DESERT, aPop, aGovLevel, null, Side.GREEN);
            Assert.Equal(aBelow, sq.TownTypeBelow(aMinType));
        }

        [Fact]
        public void AVillageSiteIsLandRichEnoughInFoodIndustryAndTradeWithNoDwellingWithinThreeRings()
        {
            GameBoard gb = TestGame.PlainBoard(11, 11, TerType.CLEAR);

            // Clear land alone lacks industry, so the site keeps half its score: (38 food + 19 trade) / 2.
            Assert.Equal(28, TownItem.GetCityDesirabilityScore(5, 5, out int food, out int ind, out int trade, out _));
            Assert.Equal((38, 0, 19), (food, ind, trade));

            foreach (Square near in Utility.GetValidInRing(5, 5, 1))
                near.TerType = TerType.FOREST;
            Assert.Equal(57, TownItem.GetCityDesirabilityScore(5, 5, out _, out ind, out _, out _));
            Assert.Equal(12, ind);
            Assert.Equal(new List<Square> { gb.GetSquare(5, 5) }, TownItem.GetDesirableCityLocations(5, 5, false));

            // A dwelling three rings away spoils the site, which the relaxed pass still takes.
            Utility.GetValidInRing(5, 5, 3)[0].GenerateVillage(Side.OTHER);
            Assert.Empty(TownItem.GetDesirableCityLocations(5, 5, false));
            Assert.Single(TownItem.GetDesirableCityLocations(5, 5, true));
            // Water is never a site.
            gb.GetSquare(5, 5).TerType = TerType.SHALLOW_WATER;
            Assert.Empty(TownItem.GetDesirableCityLocations(5, 5, true));
        }

        [Theory]
        [InlineData(Side.GREEN, false)]   // a side is not its own ally: its dwellings stay open to it
        [InlineData(Side.PURPLE, true)]
        [InlineData(Side.BLACK, false)]
        [InlineData(Side.UNKNOWN, false)]
        public void ASquareIsAlliedWhenOwnedByAnotherSideOfTheAlliance(Side aOwner, bool aAllied)
        {
            AllianceList alliances = Utility.Work.mAlliances;
            alliances.Add("Orcs", 1);
            alliances.Add("Men", 2);
            foreach (var (side, allNum) in new[] { (Side.GREEN, 1), (Side.PURPLE, 1), (Side.BLACK, 2) })
                alliances.AddPlayer(allNum, new PlayerItem(side, side.ToString(), -1, -1, PlayerItem.AiType.NORMAL,
                    200, 0, 100, 0, new TechnologyList(), "normal", 1));

            Assert.Equal(aAllied, new Square(0, 0, TerType.CLEAR, 0, 0, null, aOwner).IsAlly(Side.GREEN));
        }

        [Fact]
        public void ABattlesAttackersAreItsSquaresAfterTheDefendersFirstOne()
        {
            GameBoard gb = TestGame.PlainBoard(3, 3, TerType.CLEAR);
            var battle = new List<Square> { gb.GetSquare(1, 1), gb.GetSquare(0, 1), gb.GetSquare(1, 2) };

            Assert.Equal(new List<Square> { gb.GetSquare(0, 1), gb.GetSquare(1, 2) }, Square.GetAttackerSquares(battle));
            Assert.Equal(3, battle.Count);
        }

        [Fact]
        public void TerrainSettingsRoundTripThroughTheirFileAndOnlyWaterIsImpassable()
        {
            string path = Path.Combine(Path.GetTempPath(), "terrainsettings-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // A missing file throws; AllSettings then builds and saves the defaults.
                Assert.ThrowsAny<Exception>(() => TerrainSettings.LoadFromXml(path));
                var defaults = new TerrainSettings();
                defaults.CreateTerrainTypes();
                Assert.Equal(Enum.GetValues<TerType>().Length, defaults.TerrainTypes.Count);
                defaults.TerrainTypes.Find(x => x.TerType == TerType.HILLS).MoveCost = 2;
                defaults.SaveToXml(path);

                Utility.mAllSettings.mTerrainSettings = TerrainSettings.LoadFromXml(path);
                var hills = new Square(0, 0, TerType.HILLS, 0, 0, null, Side.UNKNOWN);
                Assert.Equal(2, hills.GetTerrainCost());
                Assert.Equal(defaults.GetDefBonus(TerType.HILLS), hills.GetDefenderTerrainBonus());
                // The board never lets a unit onto a cost this high.
                foreach (TerType t in Enum.GetValues<TerType>())
                    Assert.Equal(Terrain.IsUnderWater(t), Utility.mAllSettings.GetTerrainMoveCost(t) >= TerrainSettings.IMPASSABLE_COST);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
