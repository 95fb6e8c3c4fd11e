/*
 * Tests the research rules: prerequisite chains, when a tech counts as complete, which techs are
 * offered next, pruning the definitions, and saving a player's research through PlayerList's file.
 * Defs builds a small tree with two chains, and Player wraps a tech list in a green human player.
 * A tech is complete once its progress reaches the cost in its definition.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OrcConquestLib;
using Xunit;
using TT = OrcConquestLib.TechDefItem.TechType;

namespace OrcConquest.Tests
{
    public class ResearchTests
    {
        // The dwelling and cavalry part of the tech tree a new game defines, with its costs.
        private static TechDefList Defs()
        {
            // The last argument is the cost, as the progress strings and the saved definition
            // show. Each upgrade and cavalry tech needs the one before it, while Village, Light
            // Cavalry and Commercial need none.
            var defs = new TechDefList();
            defs.AddItem(new TechDefItem(TT.VILLAGE, "Upgrade Dwelling to Village", new List<TT>(), 1, 1));
            defs.AddItem(new TechDefItem(TT.TOWN, "Upgrade Dwelling to Town", new List<TT> { TT.VILLAGE }, 1, 100));
            defs.AddItem(new TechDefItem(TT.CITY, "Upgrade Dwelling to City", new List<TT> { TT.TOWN }, 1, 300));
            defs.AddItem(new TechDefItem(TT.METROPOLIS, "Upgrade Dwelling to Metropolis", new List<TT> { TT.CITY }, 1, 600));
            defs.AddItem(new TechDefItem(TT.LIGHT_CAVALRY, "Build Light Cavalry Unit", new List<TT>(), 1, 250));
            defs.AddItem(new TechDefItem(TT.MEDIUM_CAVALRY, "Build Medium Cavalry Unit", new List<TT> { TT.LIGHT_CAVALRY }, 1, 500));
            defs.AddItem(new TechDefItem(TT.HEAVY_CAVALRY, "Build Heavy Cavalry Unit", new List<TT> { TT.MEDIUM_CAVALRY }, 1, 600));
            defs.AddItem(new TechDefItem(TT.COMMERCIAL, "Commercial Research", new List<TT>(), 1, 1));
            return defs;
        }

        private static PlayerItem Player(TechnologyList aTechs)
        {
            return new PlayerItem(Utility.Side.GREEN, "Green", -1, -1, PlayerItem.AiType.HUMAN, 200, 0, 100, 0, aTechs, "normal", 1);
        }

        [Fact]
        public void ANewPlayerHasTheIntermediateTechsAndIsOfferedTheNextTier()
        {
            TechDefList defs = Defs();
            var start = new TechnologyList();
            // Fulfilling the intermediate techs completes Town and Medium Cavalry but not City, so
            // the next tier offered is City and Heavy Cavalry.
            foreach (TT t in TechDefItem.GetIntermediateTechs())
                start.AddFulfilled(defs, t);
            PlayerItem player = Player(start);

            Assert.True(player.IsTechComplete(TT.TOWN, defs));
            Assert.True(player.IsTechComplete(TT.MEDIUM_CAVALRY, defs));
            Assert.False(player.IsTechComplete(TT.CITY, defs));
            // Metropolis waits for City, and Commercial is never a tech to research.
            Assert.Equal(new[] { TT.CITY, TT.HEAVY_CAVALRY },
                player.TechList.GetAvailableTechs(defs).Select(d => d.TechTypeValue));
        }

        /// <summary>
        /// Light Cavalry costs 250: 249 is one short, 250 completes it exactly, and 400 shows that
        /// progress past the cost still counts.
        /// </summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(249, false)]
        [InlineData(250, true)]
        [InlineData(400, true)]
        public void ATechIsCompleteAtItsCostAndOnlyThenOpensTheTechsThatNeedIt(int aProgress, bool aDone)
        {
            TechDefList defs = Defs();
            var techs = new TechnologyList();
            techs.AddItem(new TechnologyItem(TT.LIGHT_CAVALRY, 0, aProgress));
            PlayerItem player = Player(techs);

            // The progress string is progress over cost, for example 249/250.
            Assert.Equal(aProgress + "/250", defs.GetTechType(TT.LIGHT_CAVALRY).GetProgressString(aProgress));
            Assert.Equal(aDone, player.IsTechComplete(TT.LIGHT_CAVALRY, defs));
            // When the check fails it names the unmet prerequisite; when it passes, the name is
            // null.
            Assert.Equal(aDone, defs.GetTechType(TT.MEDIUM_CAVALRY).MetAllPrequisites(player.TechList, defs, false, out string unmet));
            Assert.Equal(aDone ? null : "Build Light Cavalry Unit", unmet);
            List<TT> offered = player.TechList.GetAvailableTechs(defs).Select(d => d.TechTypeValue).ToList();
            Assert.Equal(aDone, offered.Contains(TT.MEDIUM_CAVALRY));
            // A tech the player has started is not offered again.
            Assert.DoesNotContain(TT.LIGHT_CAVALRY, offered);
        }

        /// <summary>
        /// A tech type the definitions lack, or INVALID, has nothing to research and counts as
        /// complete; a defined tech the player has not started does not.
        /// </summary>
        [Theory]
        [InlineData(TT.INVALID, true)]        // no tech needed (workers, villages)
        [InlineData(TT.HEAVY_CAVALRY, false)] // defined, not researched
        [InlineData(TT.WORKER, true)]         // not defined in this game: nothing to research
        public void ATechThePlayerLacksIsCompleteOnlyWhenNothingIsToBeResearched(TT aType, bool aComplete)
        {
            Assert.Equal(aComplete, Player(new TechnologyList()).IsTechComplete(aType, Defs()));
        }

        [Fact]
        public void KeepingOnlyTheAdvancedTechsKeepsCommercialResearch()
        {
            TechDefList defs = Defs();
            // With Worker added there are nine definitions; only Worker is removed, so all eight
            // from Defs, Commercial among them, survive the pruning to the advanced set.
            defs.AddItem(new TechDefItem(TT.WORKER, "Build Worker Unit", new List<TT>(), 1, 300));

            defs.ClearAllTechsBesides(TechDefItem.GetAdvancedTechs());

            Assert.Null(defs.GetTechType(TT.WORKER));
            Assert.NotNull(defs.GetTechType(TT.COMMERCIAL));
            Assert.Equal(8, defs.TheListValue.Count);
        }

        [Fact]
        public void APlayerAndItsResearchAreSavedAndReadBack()
        {
            TechDefList defs = Defs();
            var techs = new TechnologyList();
            // A fulfilled tech is stored with progress equal to its cost, which is why it reads
            // back as 250.
            techs.AddFulfilled(defs, TT.LIGHT_CAVALRY);
            techs.AddItem(new TechnologyItem(TT.MEDIUM_CAVALRY, 0, 120));
            // The capital row and column, science amount, morale key and starting level are given
            // distinct values so that each can be checked after reading.
            var saved = new PlayerItem(Utility.Side.BLACK, "Black", 3, 4, PlayerItem.AiType.NORMAL, 200, 0, 100, 7, techs, "grim", 2);
            // The current research is a whole definition and reads back with its cost and
            // prerequisites, not just its type.
            saved.CurrentResearch = defs.GetTechType(TT.MEDIUM_CAVALRY);
            // The temporary file is deleted in the finally block even if an assertion fails.
            string file = Path.GetTempFileName();
            try
            {
                // A game saves its players through their list.
                var list = new PlayerList();
                list.AddItem(saved);
                Assert.True(list.WriteFile(file));
                // Saves hold the enum names.
                Assert.Contains("<Ai>NORMAL</Ai>", File.ReadAllText(file));
                var readList = new PlayerList();
                Assert.True(readList.ReadFile(file));
                PlayerItem read = readList.TheListValue[0];

                Assert.Equal((Utility.Side.BLACK, PlayerItem.AiType.NORMAL, 3, 4, 7, "grim", 2),
                    (read.SideValue, read.Ai, read.CapitalRow, read.CapitalCol, read.ScienceAmt, read.MoraleKey, read.StartingExpLevel));
                Assert.Equal(new[] { (TT.LIGHT_CAVALRY, 250), (TT.MEDIUM_CAVALRY, 120) },
                    read.TechList.TheListValue.Select(t => (t.TechTypeValue, t.ProgressValue)));
                Assert.Equal((TT.MEDIUM_CAVALRY, 500), (read.CurrentResearch.TechTypeValue, read.CurrentResearch.CostValue));
                Assert.Equal(new[] { TT.LIGHT_CAVALRY }, read.CurrentResearch.PrereqsValue);
                // Read back, Light Cavalry at 250 of 250 is complete and Medium Cavalry at 120 of
                // 500 is not.
                Assert.True(read.IsTechComplete(TT.LIGHT_CAVALRY, defs));
                Assert.False(read.IsTechComplete(TT.MEDIUM_CAVALRY, defs));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
