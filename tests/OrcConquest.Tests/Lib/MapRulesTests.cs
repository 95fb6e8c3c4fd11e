/*
 * Checks that the board's production totals for a player add up the food, trade and science of the
 * towns its side owns, and nothing else. The constructor runs before each test, so every test
 * starts on a fresh 9 by 9 plain board. Totals asks the board for a side's totals through a
 * throwaway player. TownTotals asks one town directly, so the two results can be compared.
 */
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;

namespace OrcConquest.Tests
{
    /// <summary>
    /// Rules of the board that the map controller rests on. The moves, reach and attacks need
    /// units, which need WPF, so only what works without units is covered here.
    /// </summary>
    public class MapRulesTests
    {
        public MapRulesTests()
        {
            TestGame.Start();
            TestGame.PlainBoard(9, 9);
        }

        private static (int, int, int) Totals(Side aSide)
        {
            var player = new PlayerItem(aSide, aSide.ToString(), -1, -1, PlayerItem.AiType.HUMAN,
                200, 0, 100, 0, new TechnologyList(), "normal", 1);
            Utility.Work.Board.CalculateProductionTotals(player, out int food, out int trade, out int science);
            return (food, trade, science);
        }

        private static (int, int, int) TownTotals(Square aSq)
        {
            // The second output is dropped so that the tuple has the same (food, trade, science)
            // order as Totals.
            aSq.Town.CalculateProductionTotals(aSq.Town.BuildQueue, out int food, out _, out int trade, out int science);
            return (food, trade, science);
        }

        [Fact]
        public void TheProductionLabelsAddUpOnlyThePlayersOwnDwellings()
        {
            GameBoard gb = Utility.Work.Board;
            Square ours = gb.GetSquare(2, 2);
            Square theirs = gb.GetSquare(6, 6);
            ours.GenerateVillage(Side.GREEN);
            theirs.GenerateVillage(Side.BLACK);
            var (food, trade, science) = TownTotals(ours);
            var (food2, trade2, science2) = TownTotals(theirs);

            Assert.Equal((food, trade, science), Totals(Side.GREEN));
            // Giving the black village to green moves its whole output: green now sums both towns,
            // and black, left with no dwelling, sums to zeros.
            theirs.SetOwner(Side.GREEN);
            Assert.Equal((food + food2, trade + trade2, science + science2), Totals(Side.GREEN));
            Assert.Equal((0, 0, 0), Totals(Side.BLACK));
        }
    }
}
