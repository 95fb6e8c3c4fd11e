using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace OrcConquestLib
{
    /// <summary>
    /// Class for storing all game settings info
    /// Setting has factions/players which have an in-game enum value and a text name
    /// It also has Morales with in-game enum, a numeric value and a text name
    /// There is also a set of settings that is used for default setting stuff
    /// This object can be persisted and loaded back from XML
    /// </summary>
    public class PlayerSettings
    {
        //Some info for loading and storing in XML
        public const string MORALE_NORMAL_KEY = "normal";
        public const int MORALE_NORMAL = 0;
        public const string MORALE_NORMAL_NAME = "Normal";
        public const string MORALE_GRIM_KEY = "grim";
        public const int MORALE_GRIM = 1;
        public const string MORALE_GRIM_NAME = "Grim";
        public const string MORALE_RESOLUTE_KEY = "resolute";
        public const int MORALE_RESOLUTE = 2;
        public const string MORALE_RESOLUTE_NAME = "Resolute";
        public const string MORALE_APATHETIC_KEY = "apathetic";
        /// <summary>
        /// Morale values are not contiguous: 3 and 4 are unused, so lookups by value must go
        /// through Morales rather than index into the list.
        /// </summary>
        public const int MORALE_APATHETIC = 5;
        public const string MORALE_APATHETIC_NAME = "Apathetic";
        public const string MORALE_LETHARGIC_KEY = "lethargic";
        public const int MORALE_LETHARGIC = 6;
        public const string MORALE_LETHARGIC_NAME = "Lethargic";
        public const string MORALE_ANGRY_KEY = "angry";
        public const int MORALE_ANGRY = 7;
        public const string MORALE_ANGRY_NAME = "Angry";
        public const string MORALE_FURIOUS_KEY = "furious";
        public const int MORALE_FURIOUS = 8;
        public const string MORALE_FURIOUS_NAME = "Furious";

        //Some info for loading and storing in XML
        public const string FACTION_GREEN_KEY = "green";
        public const string FACTION_GREEN_NAME = "Orc Faction";
        public const string FACTION_BLACK_KEY = "black";
        public const string FACTION_BLACK_NAME = "Black Faction";
        public const string FACTION_WHITE_KEY = "white";
        public const string FACTION_WHITE_NAME = "White Faction";
        public const string FACTION_PURPLE_KEY = "purple";
        public const string FACTION_PURPLE_NAME = "Purple Faction";
        public const string FACTION_OTHER_KEY = "other";
        public const string FACTION_OTHER_NAME = "OTHER Faction";

        /// <summary>
        /// Collection of PlayerEnum objects representing key/name/enum value of each game faction
        /// </summary>
        public List<PlayerEnum> Entries { get; set; }

        /// <summary>
        /// Collection of MoraleEnum objects representing key/name/enum value/ATK/DEF/Start Suppression of each Morale value
        /// </summary>
        public List<MoraleEnum> Morales { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the lists start empty, so lookups
        /// return their fallbacks until data is loaded or CreatePlayerTypes runs.
        /// </summary>
        public PlayerSettings()
        {
            Entries = new List<PlayerEnum>();
            Morales = new List<MoraleEnum>();
        }

        public PlayerSettings(List<PlayerEnum> aEntries, List<MoraleEnum> aMorales)
        {
            // Copies the lists so later adds or removes on the caller's lists do not change this
            // object; the entries themselves are shared.
            Entries = new List<PlayerEnum>(aEntries);
            Morales = new List<MoraleEnum>(aMorales);
        }

        public PlayerSettings(PlayerSettings aFrom)
        {
            // Only the lists are copied; the PlayerEnum and MoraleEnum objects are the same
            // instances as in aFrom, so editing one entry changes both.
            Entries = new List<PlayerEnum>(aFrom.Entries);
            Morales = new List<MoraleEnum>(aFrom.Morales);
        }

        /// <summary>
        /// Replaces both lists outright with the built-in defaults, discarding anything loaded from
        /// XML.
        /// </summary>
        public void CreatePlayerTypes()
        {
            Entries = new List<PlayerEnum> { new PlayerEnum(FACTION_GREEN_KEY, Utility.Side.GREEN, FACTION_GREEN_NAME),
                new PlayerEnum(FACTION_BLACK_KEY, Utility.Side.BLACK, FACTION_BLACK_NAME),
                new PlayerEnum(FACTION_WHITE_KEY, Utility.Side.WHITE, FACTION_WHITE_NAME),
                new PlayerEnum(FACTION_PURPLE_KEY, Utility.Side.PURPLE, FACTION_PURPLE_NAME),
                new PlayerEnum(FACTION_OTHER_KEY, Utility.Side.OTHER, FACTION_OTHER_NAME)};

            // Argument order is key, value, name, ATK, DEF, suppression start; e.g. Apathetic has
            // no bonuses but starts broken units at 80 suppression.
            Morales = new List<MoraleEnum> { new MoraleEnum(MORALE_NORMAL_KEY, MORALE_NORMAL, MORALE_NORMAL_NAME, 0, 0, 0),
                new MoraleEnum(MORALE_GRIM_KEY, MORALE_GRIM, MORALE_GRIM_NAME, 0, 1, 0),
                new MoraleEnum(MORALE_RESOLUTE_KEY, MORALE_RESOLUTE, MORALE_RESOLUTE_NAME, 0, 2, 0),
                new MoraleEnum(MORALE_APATHETIC_KEY, MORALE_APATHETIC, MORALE_APATHETIC_NAME, 0, 0, 80),
                new MoraleEnum(MORALE_LETHARGIC_KEY, MORALE_LETHARGIC, MORALE_LETHARGIC_NAME, 0, 0, 40),
                new MoraleEnum(MORALE_ANGRY_KEY, MORALE_ANGRY, MORALE_ANGRY_NAME, 1, 0, 0),
                new MoraleEnum(MORALE_FURIOUS_KEY, MORALE_FURIOUS, MORALE_FURIOUS_NAME, 2, 0, 0)};
        }

        /// <summary>
        /// Persists this object to an XML file
        /// </summary>
        /// <param name="filePath">Path of file to create with XML</param>
        public void SaveToXml(string filePath)
        {
            var serializer = new XmlSerializer(typeof(PlayerSettings));
            // StreamWriter overwrites an existing file at filePath.
            using (var writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Loads an object from the given XML file
        /// </summary>
        /// <param name="filePath">Path of file to load from</param>
        /// <returns>A new instance of this class loaded from the file</returns>
        public static PlayerSettings LoadFromXml(string filePath)
        {
            var serializer = new XmlSerializer(typeof(PlayerSettings));
            using (var reader = new StreamReader(filePath))
            {
                // Deserialize builds the object through the parameterless constructor, so a file
                // with no entries yields empty lists, not the defaults.
                return (PlayerSettings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Gets the number of unit suppression points when a morale value is broken
        /// </summary>
        /// <param name="aMoraleValue">A morale value to look up</param>
        public int GetStartSuppression(int aMoraleValue)
        {
            // A morale value with no entry falls back to 100 suppression points, so unknown or
            // unloaded morales start fully suppressed rather than at zero.
            return Morales.Find(x => x.MoraleValue == aMoraleValue)?.SuppressionStart ?? 100;
        }

        /// <summary>
        /// Gets the number of unit suppression points when a morale value is broken
        /// </summary>
        /// <param name="aMoraleKey">A morale value string key to look up</param>
        public int GetStartSuppression(string aMoraleKey)
        {
            // Key match ignores case, so "Grim" and "grim" both find the entry; an unmatched or
            // null key gives the 100 fallback.
            return Morales.Find(x => String.Compare(x.MoraleKey, aMoraleKey, true) == 0)?.SuppressionStart ?? 100;
        }

        /// <summary>
        /// Get the full Morale entry, presumably to access all info about that morale level
        /// </summary>
        public MoraleEnum GetMoraleEnum(string aMoraleKey)
        {
            // Returns null when no key matches, unlike GetStartSuppression which falls back to
            // 100.
            return Morales.Find(x => String.Compare(x.MoraleKey, aMoraleKey, true) == 0);
        }

        /// <summary>
        /// Get the full Morale entry, presumably to access all info about that morale level
        /// </summary>
        public MoraleEnum GetMoraleEnum(int aMoraleValue)
        {
            return Morales.Find(x => x.MoraleValue == aMoraleValue);
        }

        /// <summary>
        /// Get a textual name for the faction based on its side enum
        /// </summary>
        public string GetName(Utility.Side aSide)
        {
            // Unknown sides give the literal name "none" instead of null.
            return Entries.Find(x => x.SideValue == aSide)?.Name ?? "none";
        }

        /// <summary>
        /// Get a textual name for the faction based on its key
        /// </summary>
        public string GetName(string aSideKey)
        {
            return Entries.Find(x => String.Compare(x.SideKey, aSideKey, true) == 0)?.Name ?? "none";
        }

        /// <summary>
        /// Get the blob of info about the side with the given key
        /// </summary>
        public PlayerEnum GetPlayerEnum(string aSideKey)
        {
            return Entries.Find(x => String.Compare(x.SideKey, aSideKey, true) == 0);
        }

        /// <summary>
        /// Get the blob of info about the side with the given enum value
        /// </summary>
        public PlayerEnum GetPlayerEnum(Utility.Side aSide)
        {
            return Entries.Find(x => x.SideValue == aSide);
        }

        /// <summary>
        /// Get a faction side value for the string key provided
        /// </summary>
        /// <param name="aSideKey">String key for a faction</param>
        /// <returns>The in-game enum value for that faction</returns>
        public Utility.Side GetSideValueFromKey(string aSideKey)
        {
            // An unmatched key maps to OTHER, so a typo in a key is indistinguishable from the
            // OTHER faction.
            return Entries.Find(x => String.Compare(x.SideKey, aSideKey, true) == 0)?.SideValue ?? Utility.Side.OTHER;
        }

        /// <summary>
        /// Get a string key for the enum faction value provided
        /// </summary>
        /// <param name="aSide">Enum value for a faction</param>
        /// <returns>The string key for that faction</returns>
        public string GetKeyFromSideValue(Utility.Side aSide)
        {
            // Returns null when the side has no entry; callers must handle that.
            return Entries.Find(x => x.SideValue == aSide)?.SideKey;
        }
    }

    /// <summary>
    /// Blob of info for a game faction/player: a string key, initial string name, and matching enum value
    /// </summary>
    public class PlayerEnum
    {
        public string SideKey { get; set; }
        public Utility.Side SideValue { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Needed by XmlSerializer to rebuild entries when loading.
        /// </summary>
        public PlayerEnum()
        {

        }
        public PlayerEnum(string aSideKey, Utility.Side aSide, string aName)
        {
            SideKey = aSideKey;
            SideValue = aSide;
            Name = aName;
        }
        public override string ToString()
        {
            return "SideKey='"+ SideKey + "', SideValue=" + SideValue.ToString() + ", Name=" + Name;
        }
    }

    /// <summary>
    /// Blob of info for a game morale value: a string key, name, numeric value, in-game enum value, and an associated ATK/DEF bonus
    /// </summary>
    public class MoraleEnum
    {
        public string MoraleKey { get; set; }
        public int MoraleValue { get; set; }
        public string Name { get; set; }
        public int AtkBonus { get; set; }
        public int DefBonus { get; set; }
        public int SuppressionStart { get; set; } //How much suppression starts off the unit when the morale is broken
        /// <summary>
        /// Needed by XmlSerializer to rebuild entries when loading.
        /// </summary>
        public MoraleEnum()
        {
        }
        public MoraleEnum(string aMoraleKey, int aMoraleValue, string aName, int aAtkBonus, int aDefBonus, int aSuppressionStart)
        {
            MoraleKey = aMoraleKey;
            MoraleValue = aMoraleValue;
            Name = aName;
            AtkBonus = aAtkBonus;
            DefBonus = aDefBonus;
            SuppressionStart = aSuppressionStart;
        }
        public override string ToString()
        {
            return "MoraleKey='" + MoraleKey + "', MoraleValue=" + MoraleValue.ToString() + ", Name=" + Name + ", Atk=" + AtkBonus.ToString()
                + ", Def=" + DefBonus.ToString() + ", Suppress=" + SuppressionStart.ToString();
        }
    }
}
