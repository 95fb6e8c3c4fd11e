using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OrcConquestLib
{
    /// <summary>
    /// Move cost and defence bonus of each terrain type, one TerrainEnum per Terrain.TerrainType.
    /// Path costs are summed against a unit's move points (12 for infantry, 15 for cavalry), and a
    /// cost of IMPASSABLE_COST or more can never be entered. The defence bonus is taken off the
    /// attacker's 0 to 99 hit roll.
    /// </summary>
    public class TerrainSettings
    {
        public List<TerrainEnum> TerrainTypes { get; set; }
        public const int IMPASSABLE_COST = 999;
        public const string CLEAR_KEY = "clear";
        public const string RIVERBEND_KEY = "riverbend";
        public const string MOUNTAIN_KEY = "mountain";
        public const string HILLS_KEY = "hills";
        public const string DESERT_KEY = "desert";
        public const string FOREST_KEY = "forest";
        public const string SWAMP_KEY = "swamp";
        public const string SHALLOW_WATER_KEY = "shallowwater";
        public const string DEEP_WATER_KEY = "deepwater";
        public const string DONTCARE_KEY = "dontcare";
        public const string APPROPRIATE_KEY = "appropriate";
        /// <summary>
        /// Clear ground costs 3, so infantry (12 move points) crosses four clear hexes a turn.
        /// </summary>
        public const int CLEAR_MOVE_COST = 3;

        public TerrainSettings()
        {
            TerrainTypes = new List<TerrainEnum>();
        }
        /// <summary>
        /// The list is copied, but its TerrainEnum elements are shared with aFrom.
        /// </summary>
        public TerrainSettings(TerrainSettings aFrom)
        {
            TerrainTypes = new List<TerrainEnum>(aFrom.TerrainTypes);
        }

        /// <summary>
        /// Replaces any loaded list with the built-in defaults. Both water kinds are impassable;
        /// DONTCARE and APPROPRIATE are not real tiles and count as clear.
        /// </summary>
        public void CreateTerrainTypes()
        {
            TerrainTypes = new List<TerrainEnum>()
            {
                new TerrainEnum(CLEAR_KEY, Terrain.TerrainType.CLEAR, CLEAR_MOVE_COST, 0),
                new TerrainEnum(RIVERBEND_KEY, Terrain.TerrainType.RIVERBEND, 4, 5),
                new TerrainEnum(MOUNTAIN_KEY, Terrain.TerrainType.MOUNTAIN, 9, 25),
                new TerrainEnum(HILLS_KEY, Terrain.TerrainType.HILLS, 6, 15),
                new TerrainEnum(DESERT_KEY, Terrain.TerrainType.DESERT, 4, 0),
                new TerrainEnum(FOREST_KEY, Terrain.TerrainType.FOREST, 5, 10),
                new TerrainEnum(SWAMP_KEY, Terrain.TerrainType.SWAMP, 6, 5),
                new TerrainEnum(SHALLOW_WATER_KEY, Terrain.TerrainType.SHALLOW_WATER, IMPASSABLE_COST, 0),
                new TerrainEnum(DEEP_WATER_KEY, Terrain.TerrainType.DEEP_WATER, IMPASSABLE_COST, 0),
                new TerrainEnum(DONTCARE_KEY, Terrain.TerrainType.DONTCARE, CLEAR_MOVE_COST, 0),
                new TerrainEnum(APPROPRIATE_KEY, Terrain.TerrainType.APPROPRIATE, CLEAR_MOVE_COST, 0)
            };
        }
        /// <summary>
        /// Overwrites filePath. Only TerrainTypes is serialized; the constants are not.
        /// </summary>
        public void SaveToXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TerrainSettings));
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }
        /// <summary>
        /// A missing or unreadable file throws; AllSettings then builds and saves the defaults.
        /// </summary>
        public static TerrainSettings LoadFromXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TerrainSettings));
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (TerrainSettings)serializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// A terrain type with no entry moves like clear ground.
        /// </summary>
        public int GetMoveCost(Terrain.TerrainType aTerType)
        {
            TerrainEnum te = TerrainTypes.Find(x => x.TerType == aTerType);
            return te?.MoveCost ?? CLEAR_MOVE_COST;
        }
        /// <summary>
        /// A terrain type with no entry gives no bonus.
        /// </summary>
        public int GetDefBonus(Terrain.TerrainType aTerType)
        {
            TerrainEnum te = TerrainTypes.Find(x => x.TerType == aTerType);
            return te?.DefBonus ?? 0;
        }
    }
}
