/*
 * Holds one scenario option as a key with two integer and two string arguments, and the constants
 * give the known keys. A flag can start empty, be built from explicit values, or be copied from
 * another flag.
 */
namespace OrcConquestLib
{
    public class ScenarioFlag
    {
        public string Key { get; set; }
        public int IntArg1 { get; set; }
        public int IntArg2 { get; set; }
        public string StrArg1 { get; set; }
        public string StrArg2 { get; set; }
        public const string GoldenHordeKey = "goldenHordeScen";
        public const string TreasureKey = "treasureScen";
        public const string ChargeKey = "chargeScen";
        public const string ALLIES_KEY = "alliesScen";
        public const string MOVE_ALLIANCE_KEY = "moveAlliance";
        public const string CAPITAL_SIDEONLY_KEY = "SurroundCapitalSideOnly";
        public const string CAPITAL_STABALIZE_KEY = "StabalizeCapitalSideOnly";
        public const string ALLCAPITAL_MINISTABLE_KEY = "MiniStableAllCapitals";
        public const string ALLDWELLING_STABALIZE_KEY = "StabalizeAllDwellings";
        /// <summary>
        /// Leaves Key as "unknown", both integers at zero and both strings empty, so no property
        /// starts out null.
        /// </summary>
        public ScenarioFlag()
        {
            Key = "unknown";
            IntArg1 = 0;
            IntArg2 = 0;
            StrArg1 = "";
            StrArg2 = "";
        }
        /// <summary>
        /// Only the key and the first integer are required. For example, ScenarioFlag(ChargeKey, 5)
        /// has IntArg2 set to 0 and both strings empty.
        /// </summary>
        public ScenarioFlag(string aKey,
                            int aIntArg1,
                            int aIntArg2 = 0,
                            string aStrArg1 = "",
                            string aStrArg2 = "")
        {
            Key = aKey;
            IntArg1 = aIntArg1;
            IntArg2 = aIntArg2;
            StrArg1 = aStrArg1;
            StrArg2 = aStrArg2;
        }
        /// <summary>
        /// Copies each field one at a time. Strings are immutable, so the copy shares no changeable
        /// state with aFrom. A null aFrom throws NullReferenceException.
        /// </summary>
        public ScenarioFlag(ScenarioFlag aFrom)
        {
            Key = aFrom.Key;
            IntArg1 = aFrom.IntArg1;
            IntArg2 = aFrom.IntArg2;
            StrArg1 = aFrom.StrArg1;
            StrArg2 = aFrom.StrArg2;
        }
        public override string ToString()
        {
            return "Key='" + (Key == null ? "null" : Key) + "', " +
                "IntArg1=" + IntArg1 + ", " +
                "IntArg1 = " + IntArg2 + ", " +
                "StrArg1='" + (StrArg1 == null ? "null" : StrArg1) + ", " +
                "StrArg2='" + (StrArg2 == null ? "null" : StrArg2);
        }
        /// <summary>
        /// Maps a corner to the diagonally opposite one: NW gives SE and SW gives NE. Every other
        /// value, including ANY, gives ANY. The method reads no field of the flag.
        /// </summary>
        public Utility.CornerType GetOppCornerEntry(Utility.CornerType aCornerType)
        {
            switch (aCornerType)
            {
                case Utility.CornerType.NW: return Utility.CornerType.SE;
                case Utility.CornerType.NE: return Utility.CornerType.SW;
                case Utility.CornerType.SW: return Utility.CornerType.NE;
                case Utility.CornerType.SE: return Utility.CornerType.NW;
                default: return Utility.CornerType.ANY;
            }
        }
    }

}
