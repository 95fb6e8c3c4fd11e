/*
 * Defines the game's scenario presets and saves or loads them as XML. ScenarioSettings holds a
 * list of ScenarioSetting entries, which can be filled from a hard-coded set of eight scenarios,
 * found by key, deep-copied entry by entry, or read from or written to a file with XmlSerializer.
 * Each ScenarioSetting holds the map size, dwelling count, neutral difficulty, the player slots
 * and the scenario flags. Both classes have public parameterless constructors, which XmlSerializer
 * needs to rebuild them on load.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using static OrcConquestLib.Utility;

namespace OrcConquestLib {
	public class ScenarioSettings {

		public const string SCENARIO_XML = "scenariosettings.xml";
		public const string TOWN_XML = "townsettings.xml";
		public const string UNIT_XML = "unitsettings.xml";
		public const string TERRAIN_XML = "terrainsettings.xml";
		public const string PLAYER_XML = "playersettings.xml";

		/// <summary>
		/// Stays empty until CreateScenarioSettings runs or an XML load fills it.
		/// </summary>
		public List<ScenarioSetting> Settings;

		public ScenarioSettings() {
			Settings = new List<ScenarioSetting>();
		}

		/// <summary>
		/// Each entry is rebuilt with the ScenarioSetting copy constructor, so the outer list and
		/// the settings objects are new, but see that constructor for which lists are still shared.
		/// </summary>
		public ScenarioSettings(ScenarioSettings aFrom) {
			Settings = new List<ScenarioSetting>();
			foreach(ScenarioSetting s in aFrom.Settings) {
				Settings.Add(new ScenarioSetting(s));
			}
		}

		/// <summary>
		/// Replaces any existing entries with a freshly built list of the eight presets.
		/// </summary>
		public void CreateScenarioSettings() {
			Settings = StatCreateScenarioSettings();
		}

		/// <summary>
		/// Builds a new list on every call, so callers may change the result without touching later
		/// calls. The ScenarioSetting arguments are file name, display name, key, rows, columns,
		/// dwelling count, base terrain, players, neutral difficulty and flags. For example, "hard"
		/// gives a 22 by 44 map with 38 dwellings.
		/// </summary>
		public static List<ScenarioSetting> StatCreateScenarioSettings() {
			List<PlayerPosition> lstEasy = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 2, Utility.CornerType.CORNER, 1),
				new PlayerPosition("black", PlayerItem.AiType.NORMAL, 1, Utility.CornerType.OPPCORNER, 1),
				new PlayerPosition("white", PlayerItem.AiType.SINGLE, 1, Utility.CornerType.CORNER, 1),
				new PlayerPosition("purple", PlayerItem.AiType.SINGLE, 1, Utility.CornerType.CORNER, 1)
			};
			List<PlayerPosition> lstNorm = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.CORNER, 1),
				new PlayerPosition("black", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.OPPCORNER, 1),
				new PlayerPosition("white", PlayerItem.AiType.NORMAL, 1, Utility.CornerType.CORNER, 1),
				new PlayerPosition("purple", PlayerItem.AiType.NORMAL, 1, Utility.CornerType.CORNER, 1)
			};
			List<PlayerPosition> lstHard = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.CORNER, 1),
				new PlayerPosition("black", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.OPPCORNER, 1),
				new PlayerPosition("white", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.CORNER, 1),
				new PlayerPosition("purple", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.CORNER, 1)
			};
			List<PlayerPosition> lstTut = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.NW, 1),
				new PlayerPosition("black", PlayerItem.AiType.STAGNANT, 1, Utility.CornerType.SE, 1)
			};
			List<PlayerPosition> lstGol = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.NE, 2),
				new PlayerPosition("purple", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.SW, 1)
			};
			List<ScenarioFlag> lstGoldenFlag = new List<ScenarioFlag>() {
				new ScenarioFlag("goldenHordeScen", 0, 0, "", ""),
				new ScenarioFlag("SurroundCapitalSideOnly",1, 0, "purple", ""),
				new ScenarioFlag("StabalizeCapitalSideOnly", 0, 0, "green", "")
			};
			List<PlayerPosition> lstTreasure = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.NW, 1),
				new PlayerPosition("black", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.SE, 1)
			};
			List<ScenarioFlag> lstTreasureFlag = new List<ScenarioFlag>() {
				new ScenarioFlag("treasureScen", 0, 0, "", ""),
				new ScenarioFlag("SurroundCapitalSideOnly",1, 0, "black", ""),
				new ScenarioFlag("StabalizeCapitalSideOnly", 0, 0, "green", "")
			};
			List<PlayerPosition> lstCharge = new List<PlayerPosition>() {
				new PlayerPosition("white", PlayerItem.AiType.HUMAN, 1, Utility.CornerType.NW, 1),
				new PlayerPosition("green", PlayerItem.AiType.NORMAL, 2, Utility.CornerType.SE, 1)
			};
			List<ScenarioFlag> lstChargeFlag = new List<ScenarioFlag>() {
				new ScenarioFlag("chargeScen", 0, 0, "", ""),
				new ScenarioFlag("StabalizeAllDwellings", 0, 0, "", "")
			};
			List<PlayerPosition> lstAlly = new List<PlayerPosition>() {
				new PlayerPosition("green", PlayerItem.AiType.HUMAN, 2, Utility.CornerType.W, 2),
				new PlayerPosition("black", PlayerItem.AiType.NORMAL, 5, Utility.CornerType.N, 0),
				new PlayerPosition("white", PlayerItem.AiType.NORMAL, 3, Utility.CornerType.S, 1),
				new PlayerPosition("purple", PlayerItem.AiType.NORMAL, 3, Utility.CornerType.E, 2),
			};
			List<ScenarioFlag> lstAllyFlag = new List<ScenarioFlag>() {
				new ScenarioFlag("alliesScen", 0, 0, "", ""),
				new ScenarioFlag("moveAlliance",0, 0, "black","green"),
				new ScenarioFlag("moveAlliance",0, 0, "purple","white")
			};

			// Presets with no flags get an empty list rather than null, because the
			// ScenarioSetting constructor copies the flags list and List's copy constructor throws
			// on null.
			return new List<ScenarioSetting>() {
				new ScenarioSetting("setting_Standard_Easy", "Easy Game", "easy", 15, 30, 18, "Mixed", lstEasy, Utility.NeutralDifficulty.EASY, new List<ScenarioFlag>() ),
				new ScenarioSetting("setting_Standard_Medium", "Medium Game", "normal", 18, 36, 24, "Mixed", lstNorm, Utility.NeutralDifficulty.MEDIUM, new List<ScenarioFlag>() ),
				new ScenarioSetting("setting_Standard_Hard", "Hard Game", "hard",  22, 44, 38, "Mixed", lstHard, Utility.NeutralDifficulty.HARD, new List<ScenarioFlag>() ),

				new ScenarioSetting("setting_GoldenHorde", "Golden Horde Scenario", "golden", 20, 40, 27, "Mixed", lstGol, Utility.NeutralDifficulty.EASY, lstGoldenFlag ),
				new ScenarioSetting("setting_Tutorial", "Tutorial Scenario", "tutorial", 10, 15, 7, "Mixed", lstTut, Utility.NeutralDifficulty.NONE, new List<ScenarioFlag>() ),
				new ScenarioSetting("setting_Treasure", "Treasure Scenario", "treasure", 15, 30, 17, "Mixed", lstTreasure, Utility.NeutralDifficulty.HARD, lstTreasureFlag ),
				new ScenarioSetting("setting_Charge", "Charge Scenario", "charge", 18, 22, 5, "Mixed", lstCharge, Utility.NeutralDifficulty.EASY, lstChargeFlag ),
				new ScenarioSetting("setting_Allies", "Allies Scenario", "allies", 22, 30, 27, "Mixed", lstAlly, Utility.NeutralDifficulty.EASY, lstAllyFlag)

			};
		}

		/// <summary>
		/// List.Find returns the first entry whose Key matches exactly, case-sensitive, or null
		/// when none does, so callers must check for null.
		/// </summary>
		public ScenarioSetting FindScenario(string aScenario) {
			return Settings.Find(x => x.Key == aScenario);
		}

		/// <summary>
		/// StreamWriter creates the file or overwrites an existing one. The using block flushes and
		/// closes it even if serialization throws.
		/// </summary>
		public void SaveToXml(string filePath) {
			XmlSerializer serializer = new XmlSerializer(typeof(ScenarioSettings));
			using(StreamWriter writer = new StreamWriter(filePath)) {
				serializer.Serialize(writer, this);
			}
		}

		/// <summary>
		/// Exceptions from a missing file or malformed XML pass straight to the caller. Settings
		/// elements missing from the XML leave the empty list made by the parameterless
		/// constructor.
		/// </summary>
		public static ScenarioSettings LoadFromXml(string filePath) {
			XmlSerializer serializer = new XmlSerializer(typeof(ScenarioSettings));
			using(StreamReader reader = new StreamReader(filePath)) {
				return (ScenarioSettings)serializer.Deserialize(reader);
			}
		}

		public override string ToString() {
			// The null-conditional keeps this from throwing when Settings is null, and the count
			// then prints as empty.
			return $"ScenarioSettings: Settings={Settings?.Count}";
		}
	}

	public class ScenarioSetting {
		public string FileName { get; set; }
		public string Name { get; set; }
		public string Key { get; set; }
		public int RowAmt { get; set; }
		public int ColAmt { get; set; }
		public int DwAmt {  get; set; }
		public string BaseTerrain { get; set; }
		public NeutralDifficulty NeuDiff {  get; set; }
		public List<ScenarioFlag> Flags { get; set; }
		public List<PlayerPosition> PlayerPosL { get; set; }


		/// <summary>
		/// These defaults (15 by 30, 22 dwellings) differ from the "normal" preset in
		/// StatCreateScenarioSettings (18 by 36, 24 dwellings). XmlSerializer also calls this
		/// constructor, so any element missing from a loaded file keeps these values.
		/// </summary>
		public ScenarioSetting() {
			FileName = "setting_Standard_Normal";
			Name = "Normal Game";
			Key = "normal";
			RowAmt = 15;
			ColAmt = 30;
			DwAmt = 22;
			NeuDiff = NeutralDifficulty.EASY;
			Flags = new List<ScenarioFlag>();
			BaseTerrain = "Mixed";
			PlayerPosL = new List<PlayerPosition>();
		}

		/// <summary>
		/// The player list comes before the neutral difficulty here, unlike the property order.
		/// PlayerPosL keeps the caller's list itself, while Flags is copied into a new list, and a
		/// null aFlags throws.
		/// </summary>
		public ScenarioSetting(string aFileName, string aName, string aKey, int aRowAmt, int aColAmt, int aDwAmt, string aBaseTerrain, List<PlayerPosition> aPlayerPosL, NeutralDifficulty aNeuDiff, List<ScenarioFlag> aFlags) {
			FileName = aFileName;
			Name = aName;
			Key = aKey;
			RowAmt = aRowAmt;
			ColAmt = aColAmt;
			DwAmt = aDwAmt;
			BaseTerrain = aBaseTerrain;
			PlayerPosL = aPlayerPosL;
			NeuDiff = aNeuDiff;
			Flags = new List<ScenarioFlag>(aFlags);
		}

		public ScenarioSetting(ScenarioSetting aFrom) {
			FileName = aFrom.FileName;
			Name = aFrom.Name;
			Key = aFrom.Key;
			RowAmt = aFrom.RowAmt;
			ColAmt = aFrom.ColAmt;
			DwAmt = aFrom.DwAmt;
			BaseTerrain = aFrom.BaseTerrain;
			// The same player position list object is assigned, so changing it through the copy
			// also changes the source.
			PlayerPosL = aFrom.PlayerPosL;
			NeuDiff = aFrom.NeuDiff;
			// Only the flags list is new, so adding or removing flags on the copy leaves the
			// source list unchanged.
			Flags = new List<ScenarioFlag>(aFrom.Flags);
		}

		/// <summary>
		/// Only the four diagonal corners have an opposite here, for example NE gives SW. Every
		/// other value, such as N or CORNER, gives ANY.
		/// </summary>
		public static CornerType GetOppCornerEntry(CornerType aCornerType) {
			switch(aCornerType) {
				case CornerType.NW: return CornerType.SE;
				case CornerType.NE: return CornerType.SW;
				case CornerType.SW: return CornerType.NE;
				case CornerType.SE: return CornerType.NW;
				default: return CornerType.ANY;
			}
		}
	}

}
