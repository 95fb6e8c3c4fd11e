using System;
using System.Collections.Generic;
using System.Linq;
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;

namespace OrcConquest.Tests
{
    /// <summary>
    /// A scenario's victory conditions checked on a board. VictoryCondition.GetResultProgress,
    /// which folds them into one result, colours its lines with System.Drawing brushes and can't
    /// run here, so each condition's own check is tested instead.
    /// </summary>
    public class VictoryTests
    {
        public VictoryTests()
        {
            TestGame.Start();
            TestGame.PlainBoard(9, 9);
            // Green and black each hold a capital, three villages are neutral and green guards
            // two objectives.
            AllianceList alliances = Utility.Work.mAlliances;
            foreach (var (side, allNum, row, col) in new[] { (Side.GREEN, 1, 1, 1), (Side.BLACK, 2, 7, 7), (Side.OTHER, 5, -1, -1) })
            {
                alliances.Add(side + " Alliance", allNum);
                alliances.AddPlayer(allNum, new PlayerItem(side, side.ToString(), row, col, PlayerItem.AiType.NORMAL,
                    200, 0, 100, 0, new TechnologyList(), "normal", 1));
                Utility.Work.Board.GetSquare(row, col)?.GenerateVillage(side);
            }
            foreach (var (row, col) in new[] { (1, 7), (7, 1), (4, 4) })
                Utility.Work.Board.GetSquare(row, col).GenerateVillage(Side.OTHER);
            Utility.Work.Board.GetSquare(0, 4).GenerateObjective(Side.GREEN);
            Utility.Work.Board.GetSquare(8, 4).GenerateObjective(Side.GREEN);
            Utility.Work.mTurn = 12;
            Utility.Work.mLastTurn = 20;
        }

        // aTaken lists "SIDE:row,col" squares that change hands before the check.
        [Theory]
        [InlineData("easy", "", new[] { false, false }, "Alliance Capitals: 1/2|Alliance Dwellings: 1/3")]
        [InlineData("easy", "GREEN:7,7 GREEN:4,4", new[] { true, true }, "Alliance Capitals: 2/2|Alliance Dwellings: 3/3")]
        [InlineData("hard", "GREEN:7,7", new[] { true, false }, "Alliance Capitals: 2/2|Alliance Dwellings: 2/3")]
        [InlineData("golden", "BLACK:1,7", new[] { false }, "Ruins: 1/15")]
        [InlineData("charge", "", new[] { false, false, true }, "Alliance Dwellings: 1/3 (Optional)|Survive Until Turn: 12/20|Hold Objectives: 2/2")]
        [InlineData("charge", "BLACK:0,4", new[] { false, false, false }, "Alliance Dwellings: 1/3 (Optional)|Survive Until Turn: 12/20|Hold Objectives: 1/2")]
        [InlineData("orcanomics", "GREEN:1,7 GREEN:7,1 GREEN:4,4", new[] { true }, "Alliance Dwellings: 4/3")]
        public void AScenariosConditionsAreMetOnlyByTheAlliancesHoldings(string aScenario, string aTaken, bool[] aMet, string aLines)
        {
            foreach (string move in aTaken.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = move.Split(':', ',');
                Square sq = Utility.Work.Board.GetSquare(int.Parse(parts[1]), int.Parse(parts[2]));
                if (parts[0] == "BLACK" && sq.Town.Owner == Side.OTHER)
                    sq.Town.RuinDwelling(out _);    // a raid leaves ruins
                sq.SetOwner(Enum.Parse<Side>(parts[0]));
            }
            // Loaded after the board, as the main window does, so the dwelling shares count its towns.
            List<VictoryCondition> conditions = VictoryCondition.LoadConditionsFromScenario(aScenario);

            var results = conditions.Select(v => (met: v.GetProgress(Side.GREEN, out string line), line)).ToList();

            Assert.Equal(aMet, results.Select(r => r.met));
            Assert.Equal(aLines, string.Join("|", results.Select(r => r.line)));
        }

        [Fact]
        public void ASideWithoutAnAllianceOrAConditionWithoutATypeIsNeverMet()
        {
            Assert.False(new VictoryCondition(VictoryCondition.VictoryType.SURVIVEUNTIL, VictoryCondition.GameEndType.VICTORY, 1)
                .GetProgress(Side.PURPLE, out string line));
            Assert.Equal("Alliance not found for side PURPLE", line);
            Assert.False(new VictoryCondition().GetProgress(Side.GREEN, out line));
            Assert.Equal("Unimplemented VType NONE", line);
            Assert.Empty(VictoryCondition.LoadConditionsFromScenario("generatorX"));
        }
    }
}
