namespace OrcConquestLib
{
    /// <summary>
    /// One settlement tier of TownSettings.TownTypeIds: its key, government level, display name,
    /// town type, the specific (zoom 4 and up) and generic icon ids, and the tech needed to grow
    /// into it. All members are public read/write so that XmlSerializer can round-trip them.
    /// </summary>
    public class TownTypeIdString
    {
        public string DwellingKey { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public TownItem.TownType TType { get; set; }
        public string IdString { get; set; }
        public string GenIdString { get; set; }
        public TechDefItem.TechType TTechType { get; set; }
        public TownTypeIdString() { }
        public TownTypeIdString(string aDwellingKey,
                    int aLevel,
                    string aName,
                    TownItem.TownType aTType,
                    string aIdString,
                    string aGenIdString,
                    TechDefItem.TechType aTechType)
        {
            DwellingKey = aDwellingKey;
            Level = aLevel;
            Name = aName;
            TType = aTType;
            IdString = aIdString;
            GenIdString = aGenIdString;
            TTechType = aTechType;
        }
        public override string ToString()
        {
            return "DwellingKey='" + DwellingKey + "', Level=" + Level + ", Name='" + Name + "', TType=" + TType + ", IdString='" + (IdString == null ? "null" : IdString) + "', GenIdString='" + (GenIdString == null ? "null" : GenIdString) + "', TTechType=" + TTechType;
        }

    }

}
