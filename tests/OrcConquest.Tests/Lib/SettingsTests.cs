using System;
using System.IO;
using System.Linq;
using OrcConquestLib;
using Xunit;
using Side = OrcConquestLib.Utility.Side;
using TownType = OrcConquestLib.TownItem.TownType;
using UnitType = OrcConquestLib.SpyItem.UnitType;

namespace OrcConquest.Tests
{
    /// <summary>
    /// The settings files AllSettings keeps beside the program. AllSettings.RestoreSettingsIfNeeded
    /// itself can't run here: the unit settings file stores SpyItem.UnitType, and the serializer
    /// then loads SpyItem, which needs WPF. So the scenario, town and player files are written and
    /// read one by one, under the names AllSettings uses, and the unit set is built in memory.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        private readonly string mOldDir = Directory.GetCurrentDirectory();
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            // AllSettings reads and writes its files relative to the working directory.
            Directory.CreateDirectory(mDir);
            Directory.SetCurrentDirectory(mDir);
            Utility.Work = new WorkingValues();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(mOldDir);
            Directory.Delete(mDir, true);
        }

        [Fact]
        public void TheDefaultSettingsAreWrittenToTheirFilesAndReadBackIntoTheLookups()
        {
            var scenarios = new ScenarioSettings();
            scenarios.CreateScenarioSettings();
            scenarios.SaveToXml(ScenarioSettings.SCENARIO_XML);
            var towns = new TownSettings();
            towns.CreateTownTypes();
            towns.SaveToXml(ScenarioSettings.TOWN_XML);
            var players = new PlayerSettings();
            players.CreatePlayerTypes();
            players.SaveToXml(ScenarioSettings.PLAYER_XML);

            var all = new AllSettings();
            all.mStandardSettings = ScenarioSettings.LoadFromXml("scenariosettings.xml");
            all.mTownSettings = TownSettings.LoadFromXml("townsettings.xml");
            all.mPlayerSettings = PlayerSettings.LoadFromXml("playersettings.xml");

            ScenarioSetting allies = all.FindScenario("allies");
            Assert.Equal((22, 30, 27, Utility.NeutralDifficulty.EASY), (allies.RowAmt, allies.ColAmt, allies.DwAmt, allies.NeuDiff));
            Assert.Equal(new[] { ("green", PlayerItem.AiType.HUMAN, Utility.CornerType.W), ("black", PlayerItem.AiType.NORMAL, Utility.CornerType.N),
                ("white", PlayerItem.AiType.NORMAL, Utility.CornerType.S), ("purple", PlayerItem.AiType.NORMAL, Utility.CornerType.E) },
                allies.PlayerPosL.Select(p => (p.Key, p.Ai, p.Corner)));
            Assert.Equal(new[] { ("alliesScen", "", ""), ("moveAlliance", "black", "green"), ("moveAlliance", "purple", "white") },
                allies.Flags.Select(f => (f.Key, f.StrArg1, f.StrArg2)));
            Assert.Equal(scenarios.Settings.Select(s => s.Key), all.mStandardSettings.Settings.Select(s => s.Key));

            Assert.Equal(Side.PURPLE, all.GetSideValueFromPlayerKey("purple"));
            Assert.Equal("Black Faction", all.GetPlayerName(Side.BLACK));
            Assert.Equal(80, all.GetPlayerStartSuppression("apathetic"));
            Assert.Equal(TownType.CITY, all.GetTownTypeFromDwellingLevel(2));
            Assert.Equal(TechDefItem.TechType.METROPOLIS, all.GetTechTypeFromTownType(TownType.METROPOLIS));
            Assert.Equal("genericTown0", all.GetDwellingIdStringFromTownType(TownType.TOWN, 3));
        }

        // A file that is missing or not of its set throws, which is what makes AllSettings build
        // and save the defaults in its place.
        [Theory]
        [InlineData(null)]
        [InlineData("not xml")]
        [InlineData("<?xml version=\"1.0\"?><WorkingValues />")]
        public void ASettingsFileThatIsMissingOrNotOfItsSetFailsToLoad(string aContent)
        {
            foreach (string name in new[] { ScenarioSettings.SCENARIO_XML, ScenarioSettings.TOWN_XML, ScenarioSettings.PLAYER_XML })
            {
                if (aContent != null)
                    File.WriteAllText(name, aContent);
            }

            Assert.ThrowsAny<Exception>(() => ScenarioSettings.LoadFromXml(ScenarioSettings.SCENARIO_XML));
            Assert.ThrowsAny<Exception>(() => TownSettings.LoadFromXml(ScenarioSettings.TOWN_XML));
            Assert.ThrowsAny<Exception>(() => PlayerSettings.LoadFromXml(ScenarioSettings.PLAYER_XML));
        }

        // Scenario player keys go through this lookup, so a key it does not know plays as neutral.
        [Theory]
        [InlineData("green", Side.GREEN)]
        [InlineData("Purple", Side.PURPLE)]
        [InlineData("gray", Side.OTHER)]
        [InlineData(null, Side.OTHER)]
        public void APlayerKeyMapsToItsSideIgnoringCaseAndAnUnknownKeyToNeutral(string aKey, Side aSide)
        {
            var players = new PlayerSettings();
            players.CreatePlayerTypes();

            Assert.Equal(aSide, players.GetSideValueFromKey(aKey));
        }

        [Theory]
        [InlineData("grim", 0, 1, 0)]
        [InlineData("Furious", 2, 0, 0)]
        [InlineData("lethargic", 0, 0, 40)]
        [InlineData("brave", 0, 0, 100)]     // no such morale: broken units start fully suppressed
        public void AMoraleGivesItsBonusesAndTheSuppressionABrokenUnitStartsWith(string aKey, int aAtk, int aDef, int aSuppression)
        {
            var players = new PlayerSettings();
            players.CreatePlayerTypes();

            MoraleEnum morale = players.GetMoraleEnum(aKey);
            Assert.Equal((aAtk, aDef), (morale?.AtkBonus ?? 0, morale?.DefBonus ?? 0));
            Assert.Equal(aSuppression, players.GetStartSuppression(aKey));
        }

        [Theory]
        [InlineData(-2, TownType.OBJECTIVE, "Objective")]
        [InlineData(-1, TownType.RUINS, "Ruins")]
        [InlineData(0, TownType.VILLAGE, "Village")]
        [InlineData(3, TownType.METROPOLIS, "Metropolis")]
        [InlineData(5, TownType.METROPOLIS, "unknown")]   // the type is capped at metropolis, the name is not
        [InlineData(-3, TownType.NONE, "unknown")]
        public void ADwellingLevelGivesItsTownTypeAndName(int aLevel, TownType aType, string aName)
        {
            var all = new AllSettings();
            all.mTownSettings.CreateTownTypes();

            Assert.Equal(aType, all.GetTownTypeFromDwellingLevel(aLevel));
            Assert.Equal(aName, all.GetNameFromDwellingLevel(aLevel));
            if (aName != "unknown")
                Assert.Equal(aLevel, all.GetLevelFromTownType(aType));
        }

        // A unit is built only in a dwelling of at least the type its settings name; its icon
        // comes from the side's table, with a neutral icon for each lookup that fails. The unit
        // type goes as a number: as attribute data the enum would load SpyItem, which needs WPF.
        [Theory]
        [InlineData((int)UnitType.WORKER, Side.GREEN, TownType.VILLAGE, 50, "spwork01")]
        [InlineData((int)UnitType.WORKER, Side.BLACK, TownType.VILLAGE, 50, "hvinf01neu")]   // only green has workers
        [InlineData((int)UnitType.MED_CAV, Side.PURPLE, TownType.CITY, 105, "spcav01wp")]
        [InlineData((int)UnitType.GRD_INF, Side.OTHER, TownType.METROPOLIS, 180, "gdinf01neu")]
        [InlineData((int)UnitType.HVY_INF, Side.UNKNOWN, TownType.CITY, 140, "ltinf01neu")]
        [InlineData((int)UnitType.ORCANOMIC, Side.GREEN, TownType.NONE, 10, "spinf01neu")]  // not a unit type of the settings
        public void AUnitTypeNeedsItsDwellingAndDrawsWithItsSidesIcon(int aType, Side aSide, TownType aMinTown, int aMaxHp, string aIcon)
        {
            var type = (UnitType)aType;
            var all = new AllSettings();
            all.mTownSettings.CreateTownTypes();
            all.mUnitSettings.CreateUnitTypes();

            Assert.Equal(aMinTown, all.GetTownTypeFromDwellingKey(all.GetMinDwellingByUnitType(type)));
            Assert.Equal(aMaxHp, all.GetMaxHitPointsByUnitType(type));
            Assert.Equal(aIcon, all.GetUnitFormat(aSide, type, 4, false, false));
        }
    }
}
