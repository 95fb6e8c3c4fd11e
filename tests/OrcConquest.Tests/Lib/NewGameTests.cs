/*
 * Replays the library steps that start a scenario game and checks the players and alliances they
 * leave. It also checks that every menu scenario, and a hand-built seat list, has dwellings
 * enough. The constructor rebuilds the static settings and working values before each test, so
 * alliances from one test never reach the next. The scenario and player tables are built in memory
 * rather than read from files.
 */
using System.Collections.Generic;
using System.Linq;
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;
using AiType = OrcConquestLib.PlayerItem.AiType;

namespace OrcConquest.Tests
{
    /// <summary>
    /// A new game from a scenario setting, as far as it runs here: the scenario, its map data and
    /// its players and alliances. The board (GameBoard.CreateBoardMapGen, which also places the
    /// capitals and villages) gives every square a unit list, which needs WPF, so it is left out.
    /// </summary>
    public class NewGameTests
    {
        public NewGameTests()
        {
            // Player types and scenarios are created here because FindScenario and the key-to-side
            // lookups read them; the new WorkingValues brings an empty alliance list.
            Utility.mAllSettings = new AllSettings();
            Utility.mAllSettings.mPlayerSettings.CreatePlayerTypes();
            Utility.mAllSettings.mStandardSettings.CreateScenarioSettings();
            Utility.Work = new WorkingValues();
        }

        [Fact]
        public void AScenarioStartsItsPlayersAndMovesThemIntoTheAlliancesItsFlagsName()
        {
            // The library calls of the main window's NewGame for a scenario, in its order.
            ScenarioSetting scen = Utility.mAllSettings.FindScenario("allies");
            var data = new MapGeneratorData(scen.RowAmt, scen.ColAmt, scen.DwAmt, scen.BaseTerrain,
                scen.PlayerPosL, scen.NeuDiff, scen.Flags);
            Assert.False(data.NotEnoughDwellings());
            AllianceList alliances = Utility.Work.mAlliances;
            // Alliances are numbered from 1 in seat order, one per seat, and marked human when the
            // seat's AI is HUMAN; CreateGeneratedPlayer then seats that side's player in it.
            int allNum = 1;
            foreach (PlayerPosition pp in data.PlayerPosL)
            {
                Side side = Utility.mAllSettings.GetSideValueFromPlayerKey(pp.Key);
                alliances.AddItem(new Alliance(side + " Alliance", allNum, 0, 0, new PlayerList(), data.GetSideAi(side) == AiType.HUMAN));
                alliances.CreateGeneratedPlayer(allNum++, side, new TechnologyList(), data);
            }
            // The neutral side gets alliance 5 with a STAGNANT player; the allies scenario seats
            // four sides, so numbers 1 to 4 are already taken.
            alliances.AddItem(new Alliance("Other Alliance", 5, 0, 0, new PlayerList(), false));
            alliances.GetAllianceFromAllNum(5).AddPlayer(Side.OTHER, Utility.mAllSettings.GetPlayerKeyFromSideValue(Side.OTHER),
                -1, -1, AiType.STAGNANT, 200, 0, 100, 0, new TechnologyList(), "normal", 0);
            // Each moveAlliance flag moves the side named first into the alliance of the side
            // named second; for allies, black joins green in alliance 1 and purple joins white in
            // alliance 3.
            foreach (ScenarioFlag flag in data.Flags.Where(f => f.Key == "moveAlliance"))
            {
                Alliance to = alliances.GetAllianceFromSide(Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg2));
                alliances.TransferSide(Utility.mAllSettings.GetSideValueFromPlayerKey(flag.StrArg1), to);
            }

            PlayerItem human = alliances.GetHumanPlayer();
            Assert.Equal((Side.GREEN, "Orc Faction", 2), (human.SideValue, human.NameValue, human.StartingExpLevel));
            Assert.Equal((AiType.NORMAL, 0), (alliances.GetPlayerFromSide(Side.BLACK).Ai, alliances.GetPlayerFromSide(Side.BLACK).StartingExpLevel));
            // The order follows the alliances: 1 (green, black), then 3 (white, purple), then 5
            // (other).
            Assert.Equal(new[] { Side.GREEN, Side.BLACK, Side.WHITE, Side.PURPLE, Side.OTHER },
                alliances.GetAllPlayers().Select(p => p.SideValue));
            Assert.Equal(1, alliances.GetAllianceNumFromSide(Side.BLACK));
            Assert.True(alliances.IsSameAlliance(Side.PURPLE, Side.WHITE));
            Assert.False(alliances.IsSameAlliance(Side.GREEN, Side.WHITE));
            // Every side but the human green counts as a computer side, the neutral side included.
            Assert.Equal(new[] { Side.BLACK, Side.WHITE, Side.PURPLE, Side.OTHER }, alliances.GetComputerSides());
        }

        // Every scenario the main menu offers is found by its key, seats only known sides and
        // has dwellings enough for them; keys are matched exactly.
        [Theory]
        [InlineData("easy")]
        [InlineData("normal")]
        [InlineData("hard")]
        [InlineData("golden")]
        [InlineData("tutorial")]
        [InlineData("treasure")]
        [InlineData("charge")]
        [InlineData("allies")]
        public void EveryScenarioSeatsKnownSidesWithDwellingsEnoughForThem(string aKey)
        {
            ScenarioSetting scen = Utility.mAllSettings.FindScenario(aKey);
            var data = new MapGeneratorData(scen.RowAmt, scen.ColAmt, scen.DwAmt, scen.BaseTerrain,
                scen.PlayerPosL, scen.NeuDiff, scen.Flags);

            Assert.False(data.NotEnoughDwellings());
            // An unknown key maps to OTHER, so finding no OTHER here means each seat names a known
            // side.
            Assert.DoesNotContain(Side.OTHER, data.PlayerPosL.Select(p => Utility.mAllSettings.GetSideValueFromPlayerKey(p.Key)));
            Assert.Single(data.PlayerPosL, p => p.Ai == AiType.HUMAN);
            // Unlike player keys, scenario keys are case-sensitive: the upper-case key finds
            // nothing.
            Assert.Null(Utility.mAllSettings.FindScenario(aKey.ToUpperInvariant()));
        }

        [Theory]
        [InlineData(5, false)]
        [InlineData(4, true)]
        public void AGameNeedsADwellingForEachOneItsPlayingSidesAskFor(int aDwellings, bool aTooFew)
        {
            // Green asks for 3 dwellings and black for 2, and the empty white seat's 9 is not
            // counted, so 5 dwellings are just enough and 4 are one short.
            var seats = new List<PlayerPosition> {
                new PlayerPosition("green", AiType.HUMAN, 3, Utility.CornerType.NW, 1),
                new PlayerPosition("black", AiType.NORMAL, 2, Utility.CornerType.SE, 1),
                new PlayerPosition("white", AiType.NONE, 9, Utility.CornerType.NE, 1) };   // an empty seat asks for none

            var data = new MapGeneratorData(10, 10, aDwellings, "Mixed", seats, Utility.NeutralDifficulty.EASY, new List<ScenarioFlag>());

            Assert.Equal(aTooFew, data.NotEnoughDwellings());
        }
    }
}
