/*
 * Stores the unit catalogue as three lists: per-type records with stats, icon IDs for each type
 * and side pair, and pairs of side name and Side value. CreateUnitTypes fills all three lists with
 * built-in values, and the XML methods save or reload the whole set through XmlSerializer. Most
 * getters find a unit type's record with List.Find and return a fixed fallback when none matches.
 * GetUnitFormat chains the three lists: unit type to UnitKey, Side to side key, then the pair to
 * an icon ID, unless the zoom calls for small side-colored markers.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OrcConquestLib
{
    public class UnitSettings
    {
        /// <summary>
        /// Holds one record per unit type. Lookups take the first entry whose UType matches, so a
        /// later duplicate is never reached.
        /// </summary>
        public List<UnitTypeIdString> UnitTypeIds { get; set; }
        /// <summary>
        /// Keyed by the pair of UnitKey and SideKey. GetUnitFormat matches both parts exactly and
        /// case-sensitively.
        /// </summary>
        public List<UnitSideIdString> UnitSideIds { get; set; }
        /// <summary>
        /// Translates between the side names used in UnitSideIds and Utility.Side values. Only the
        /// first entry for a given Side is ever used.
        /// </summary>
        public List<SideNameEnum> SideIds { get; set; }
        /// <summary>
        /// Maximum hit points for each unit class, copied by CreateUnitTypes into each record's
        /// MaxHitPoints.
        /// </summary>
        public const int MAXHP_WORKER = 50;
        public const int MAXHP_LIGHT_INF = 100;
        public const int MAXHP_MED_INF = 115;
        public const int MAXHP_HVY_INF = 140;
        public const int MAXHP_GRD_INF = 180;
        public const int MAXHP_LIGHT_ARCHER = 90;
        public const int MAXHP_MED_ARCHER = 105;
        public const int MAXHP_HVY_ARCHER = 120;
        public const int MAXHP_LIGHT_CAVALRY = 90;
        public const int MAXHP_MED_CAVALRY = 105;
        public const int MAXHP_HVY_CAVALRY = 120;
        /// <summary>
        /// Movement allowance for each unit class: 12 for the worker, infantry and archers, and 15
        /// for cavalry.
        /// </summary>
        public const int MAXMOVE_WORKER = 12;
        public const int MAXMOVE_LIGHT_INF = 12;
        public const int MAXMOVE_MED_INF = 12;
        public const int MAXMOVE_HVY_INF = 12;
        public const int MAXMOVE_GRD_INF = 12;
        public const int MAXMOVE_LIGHT_ARCHER = 12;
        public const int MAXMOVE_MED_ARCHER = 12;
        public const int MAXMOVE_HVY_ARCHER = 12;
        public const int MAXMOVE_LIGHT_CAVALRY = 15;
        public const int MAXMOVE_MED_CAVALRY = 15;
        public const int MAXMOVE_HVY_CAVALRY = 15;
        /// <summary>
        /// Stored as RepairHpCost and returned by GetHpRepairCost. Within each class it rises by 2
        /// per size step, so infantry goes 7, 9, 11, 13 from light to guard.
        /// </summary>
        public const int REPAIR_WORKER = 5;
        public const int REPAIR_LIGHT_INF = 7;
        public const int REPAIR_MED_INF = 9;
        public const int REPAIR_HVY_INF = 11;
        public const int REPAIR_GRD_INF = 13;
        public const int REPAIR_LIGHT_ARCHER = 9;
        public const int REPAIR_MED_ARCHER = 11;
        public const int REPAIR_HVY_ARCHER = 13;
        public const int REPAIR_LIGHT_CAVALRY = 9;
        public const int REPAIR_MED_CAVALRY = 11;
        public const int REPAIR_HVY_CAVALRY = 13;
        public const bool IS_INF = true;
        public const bool IS_MED = true;
        public const bool IS_HVY = true;

        /// <summary>
        /// The weight class returned by GetBasicSize. In the built-in table only guard infantry
        /// uses GUARD.
        /// </summary>
        public enum BASIC_SIZE
        {
            LIGHT,
            MEDIUM,
            HEAVY,
            GUARD
        };
        /// <summary>
        /// The broad category returned by GetBasicType. The built-in table uses OTHER for the
        /// worker and has no ARMORED entry.
        /// </summary>
        public enum BASIC_TYPE
        {
            INFANTRY,
            CAVALRY,
            ARCHER,
            OTHER,
            ARMORED
        };
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Until CreateUnitTypes or a load
        /// fills the lists, every record lookup returns its fallback.
        /// </summary>
        public UnitSettings()
        {
            UnitTypeIds = new List<UnitTypeIdString>();
            UnitSideIds = new List<UnitSideIdString>();
            SideIds = new List<SideNameEnum>();
        }

        /// <summary>
        /// Copies each list, so adding or removing items on the caller's lists does not reach this
        /// object. The record objects inside are shared, so editing a record through either object
        /// is seen by both.
        /// </summary>
        public UnitSettings(List<UnitTypeIdString> aUnitTypeIds,
                            List<UnitSideIdString> aUnitSideIds,
                            List<SideNameEnum> aSideIds)
        {
            UnitTypeIds = new List<UnitTypeIdString>(aUnitTypeIds);
            UnitSideIds = new List<UnitSideIdString>(aUnitSideIds);
            SideIds = new List<SideNameEnum>(aSideIds);
        }

        /// <summary>
        /// Takes the same shallow copy from another settings object. Throws if aFrom or any of its
        /// lists is null.
        /// </summary>
        public UnitSettings(UnitSettings aFrom)
        {
            UnitTypeIds = new List<UnitTypeIdString>(aFrom.UnitTypeIds);
            UnitSideIds = new List<UnitSideIdString>(aFrom.UnitSideIds);
            SideIds = new List<SideNameEnum>(aFrom.SideIds);
        }
        /// <summary>
        /// Overwrites all three lists. MinDwellingKey holds a TownSettings key: village for the
        /// worker and light infantry, town for medium infantry and light cavalry and archers, city
        /// for heavy infantry and medium cavalry and archers, and metropolis for guard infantry and
        /// heavy cavalry and archers.
        /// </summary>
        public void CreateUnitTypes()
        {
            // The Cost argument comes before MaxHitPoints. For example, worker costs COST_WORKER
            // (50) and has 50 hp, and light infantry costs 50 and has 100 hp. IdString is empty,
            // so GetIdStringFromUnitType returns "" for these defaults.
            UnitTypeIds = new List<UnitTypeIdString>()
            {
                // keys map to Dwell name for settings to get Unit ID and Max Strength (MaxHp)
                new UnitTypeIdString("worker", "Worker", SpyItem.UnitType.WORKER,
                                        "", BASIC_TYPE.OTHER, BASIC_SIZE.LIGHT, TownSettings.VILLAGE_KEY,
                                        TownItem.COST_WORKER, UnitSettings.MAXHP_WORKER, 
                                        UnitSettings.MAXMOVE_WORKER, TechDefItem.TechType.INVALID, REPAIR_WORKER),
                new UnitTypeIdString("ltinfantry", "Light Infantry", SpyItem.UnitType.LHT_INF,
                                        "", BASIC_TYPE.INFANTRY, BASIC_SIZE.LIGHT, TownSettings.VILLAGE_KEY,
                                        TownItem.COST_LIGHT_INF, UnitSettings.MAXHP_LIGHT_INF,
                                        UnitSettings.MAXMOVE_LIGHT_INF, TechDefItem.TechType.LIGHT_INFANTRY, REPAIR_LIGHT_INF),
                new UnitTypeIdString("medinfantry", "Medium Infantry", SpyItem.UnitType.MED_INF,
                                        "", BASIC_TYPE.INFANTRY, BASIC_SIZE.MEDIUM, TownSettings.TOWN_KEY,
                                        TownItem.COST_MED_INF, UnitSettings.MAXHP_MED_INF, 
                                        UnitSettings.MAXMOVE_MED_INF, TechDefItem.TechType.MEDIUM_INFANTRY, REPAIR_MED_INF),
                new UnitTypeIdString("hvinfantry", "Heavy Infantry", SpyItem.UnitType.HVY_INF,
                                        "", BASIC_TYPE.INFANTRY, BASIC_SIZE.HEAVY, TownSettings.CITY_KEY,
                                        TownItem.COST_HVY_INF, UnitSettings.MAXHP_HVY_INF,
                                        UnitSettings.MAXMOVE_HVY_INF, TechDefItem.TechType.HEAVY_INFANTRY, REPAIR_HVY_INF),
                new UnitTypeIdString("gdinfantry", "Guard Infantry", SpyItem.UnitType.GRD_INF,
                                        "", BASIC_TYPE.INFANTRY, BASIC_SIZE.GUARD, TownSettings.METROPOLIS_KEY,
                                        TownItem.COST_GRD_INF, UnitSettings.MAXHP_GRD_INF,
                                        UnitSettings.MAXMOVE_GRD_INF, TechDefItem.TechType.HEAVY_INFANTRY, REPAIR_GRD_INF),
                new UnitTypeIdString("ltcavalry", "Light Cavalry", SpyItem.UnitType.LHT_CAV,
                                        "", BASIC_TYPE.CAVALRY, BASIC_SIZE.LIGHT, TownSettings.TOWN_KEY,
                                        TownItem.COST_LIGHT_CAVALRY, UnitSettings.MAXHP_LIGHT_CAVALRY,
                                        UnitSettings.MAXMOVE_LIGHT_CAVALRY, TechDefItem.TechType.LIGHT_CAVALRY, REPAIR_LIGHT_CAVALRY),
                new UnitTypeIdString("medcavalry", "Medium Cavalry", SpyItem.UnitType.MED_CAV,
                                        "", BASIC_TYPE.CAVALRY, BASIC_SIZE.MEDIUM, TownSettings.CITY_KEY,
                                        TownItem.COST_MED_CAVALRY, UnitSettings.MAXHP_MED_CAVALRY,
                                        UnitSettings.MAXMOVE_MED_CAVALRY, TechDefItem.TechType.MEDIUM_CAVALRY, REPAIR_MED_CAVALRY),
                new UnitTypeIdString("hvcavalry", "Heavy Cavalry", SpyItem.UnitType.HVY_CAV,
                                        "", BASIC_TYPE.CAVALRY, BASIC_SIZE.HEAVY, TownSettings.METROPOLIS_KEY,
                                        TownItem.COST_HVY_CAVALRY, UnitSettings.MAXHP_HVY_CAVALRY,
                                        UnitSettings.MAXMOVE_HVY_CAVALRY, TechDefItem.TechType.HEAVY_CAVALRY, REPAIR_HVY_CAVALRY),
                new UnitTypeIdString("ltarcher", "Light Archer", SpyItem.UnitType.LHT_BOW,
                                        "", BASIC_TYPE.ARCHER, BASIC_SIZE.LIGHT, TownSettings.TOWN_KEY,
                                        TownItem.COST_LIGHT_ARCHER, UnitSettings.MAXHP_LIGHT_ARCHER,
                                        UnitSettings.MAXMOVE_LIGHT_ARCHER, TechDefItem.TechType.LIGHT_ARCHER, REPAIR_LIGHT_ARCHER),
                new UnitTypeIdString("medarcher", "Medium Archer", SpyItem.UnitType.MED_BOW,
                                        "", BASIC_TYPE.ARCHER, BASIC_SIZE.MEDIUM, TownSettings.CITY_KEY,
                                        TownItem.COST_MED_ARCHER, UnitSettings.MAXHP_MED_ARCHER,
                                        UnitSettings.MAXMOVE_MED_ARCHER, TechDefItem.TechType.MEDIUM_ARCHER, REPAIR_MED_ARCHER),
                new UnitTypeIdString("hvarcher", "Heavy Archer", SpyItem.UnitType.HVY_BOW,
                                        "", BASIC_TYPE.ARCHER, BASIC_SIZE.HEAVY, TownSettings.METROPOLIS_KEY,
                                        TownItem.COST_HVY_ARCHER, UnitSettings.MAXHP_HVY_ARCHER,
                                        UnitSettings.MAXMOVE_HVY_ARCHER, TechDefItem.TechType.HEAVY_ARCHER, REPAIR_HVY_ARCHER)
            };
            // Each of the five sides has an icon for all ten combat types, but only green has a
            // worker. A worker on any other side therefore falls through to GetUnitFormat's
            // fallback at large zoom.
            UnitSideIds = new List<UnitSideIdString>()
            {
                new UnitSideIdString("worker", "green", "spwork01"),
                new UnitSideIdString("ltinfantry", "green", "ltinf01nato"),
                new UnitSideIdString("medinfantry", "green", "spinf01nato"),
                new UnitSideIdString("hvinfantry", "green", "hvinf01nato"),
                new UnitSideIdString("gdinfantry", "green", "gdinf01nato"),
                new UnitSideIdString("ltarcher", "green", "ltbow01nato"),
                new UnitSideIdString("medarcher", "green", "spbow01nato"),
                new UnitSideIdString("hvarcher", "green", "hvbow01nato"),
                new UnitSideIdString("ltcavalry", "green", "ltcav01nato"),
                new UnitSideIdString("medcavalry", "green", "spcav01nato"),
                new UnitSideIdString("hvcavalry", "green", "hvcav01nato"),
                new UnitSideIdString("ltinfantry", "black", "ltinf01sov"),
                new UnitSideIdString("medinfantry", "black", "spinf01sov"),
                new UnitSideIdString("hvinfantry", "black", "hvinf01sov"),
                new UnitSideIdString("gdinfantry", "black", "gdinf01sov"),
                new UnitSideIdString("ltarcher", "black", "ltbow01sov"),
                new UnitSideIdString("medarcher", "black", "spbow01sov"),
                new UnitSideIdString("hvarcher", "black", "hvbow01sov"),
                new UnitSideIdString("ltcavalry", "black", "ltcav01sov"),
                new UnitSideIdString("medcavalry", "black", "spcav01sov"),
                new UnitSideIdString("hvcavalry", "black", "hvcav01sov"),
                new UnitSideIdString("ltinfantry", "white", "ltinf01us"),
                new UnitSideIdString("medinfantry", "white", "spinf01us"),
                new UnitSideIdString("hvinfantry", "white", "hvinf01us"),
                new UnitSideIdString("gdinfantry", "white", "gdinf01us"),
                new UnitSideIdString("ltarcher", "white", "ltbow01us"),
                new UnitSideIdString("medarcher", "white", "spbow01us"),
                new UnitSideIdString("hvarcher", "white", "hvbow01us"),
                new UnitSideIdString("ltcavalry", "white", "ltcav01us"),
                new UnitSideIdString("medcavalry", "white", "spcav01us"),
                new UnitSideIdString("hvcavalry", "white", "hvcav01us"),
                new UnitSideIdString("ltinfantry", "purple", "ltinf01wp"),
                new UnitSideIdString("medinfantry", "purple", "spinf01wp"),
                new UnitSideIdString("hvinfantry", "purple", "hvinf01wp"),
                new UnitSideIdString("gdinfantry", "purple", "gdinf01wp"),
                new UnitSideIdString("ltarcher", "purple", "ltbow01wp"),
                new UnitSideIdString("medarcher", "purple", "spbow01wp"),
                new UnitSideIdString("hvarcher", "purple", "hvbow01wp"),
                new UnitSideIdString("ltcavalry", "purple", "ltcav01wp"),
                new UnitSideIdString("medcavalry", "purple", "spcav01wp"),
                new UnitSideIdString("hvcavalry", "purple", "hvcav01wp"),
                new UnitSideIdString("ltinfantry", "gray", "ltinf01neu"),
                new UnitSideIdString("medinfantry", "gray", "spinf01neu"),
                new UnitSideIdString("hvinfantry", "gray", "hvinf01neu"),
                new UnitSideIdString("gdinfantry", "gray", "gdinf01neu"),
                new UnitSideIdString("ltarcher", "gray", "ltbow01neu"),
                new UnitSideIdString("medarcher", "gray", "spbow01neu"),
                new UnitSideIdString("hvarcher", "gray", "hvbow01neu"),
                new UnitSideIdString("ltcavalry", "gray", "ltcav01neu"),
                new UnitSideIdString("medcavalry", "gray", "spcav01neu"),
                new UnitSideIdString("hvcavalry", "gray", "hvcav01neu"),
            };
            // These side keys must match the SideKey strings in UnitSideIds exactly. Gray maps to
            // Side.OTHER, and a Side with no entry here gets a fallback ID in GetUnitFormat.
            SideIds = new List<SideNameEnum>()
            {
                new SideNameEnum("green",Utility.Side.GREEN),
                new SideNameEnum("black",Utility.Side.BLACK),
                new SideNameEnum("white",Utility.Side.WHITE),
                new SideNameEnum("purple",Utility.Side.PURPLE),
                new SideNameEnum("gray",Utility.Side.OTHER)
            };
        }
        /// <summary>
        /// Writes all three lists as XML, creating or overwriting the file. The const fields are
        /// not written.
        /// </summary>
        public void SaveToXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UnitSettings));
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }
        /// <summary>
        /// Builds a fresh object from the file and leaves this instance untouched. Path or format
        /// errors surface as exceptions.
        /// </summary>
        public static UnitSettings LoadFromXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UnitSettings));
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (UnitSettings)serializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// For a known type, returns that record's RepairHpCost; for example, heavy infantry gives
        /// 11 in the built-in table.
        /// </summary>
        public int GetHpRepairCost(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.RepairHpCost;
            return UnitSettings.MAXHP_LIGHT_INF;
        }
        /// <summary>
        /// Picks an icon ID. When Utility.UseSmallUnitIcons is true for the zoom, the unit type is
        /// ignored and a side-colored marker is returned. Otherwise the type, the side and then the
        /// pair are looked up in turn.
        /// </summary>
        public string GetUnitFormat(Utility.Side aSide,
                                    SpyItem.UnitType aUnitType,
                                    int aZoomLevel,
                                    bool aIsAttacking,
                                    bool aHasLittleMove)
        {
            string lRVal;
            // GetHumanSide yields a nullable Side. With no value, GetValueOrDefault gives the
            // enum's default, and units of that side are then highlighted as if they were human.
            Utility.Side lHumanSide = Utility.Work.mAlliances.GetHumanSide().GetValueOrDefault();
            if (Utility.UseSmallUnitIcons(aZoomLevel))
            {
                switch (aSide)
                {
                    // Each named color has its own ready marker, and every side without a case,
                    // OTHER included, gets the gray one.
                    case Utility.Side.GREEN: lRVal = "grnready"; break;
                    case Utility.Side.WHITE: lRVal = "whtready"; break;
                    case Utility.Side.BLACK: lRVal = "blkready"; break;
                    case Utility.Side.PURPLE: lRVal = "purready"; break;
                    default: lRVal = "gryready"; break;
                }
                // Only the human side's markers change color, and attacking takes priority over
                // low movement. A human unit that is both attacking and low on movement gets
                // "yelready".
                if (lHumanSide == aSide)
                {
                    if (aIsAttacking)
                        lRVal = "yelready";
                    else if (aHasLittleMove)
                        lRVal = "redready";
                }
            }
            else
            {
                // Each failed step has its own fallback ID: no type record gives "spinf01neu", no
                // side entry gives "ltinf01neu", and no type and side pair gives "hvinf01neu".
                UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
                if (ts != null)
                {
                    // The side's string key links SideIds to UnitSideIds. For example, Side.BLACK
                    // finds "black", and with ltinfantry the pair gives "ltinf01sov".
                    SideNameEnum sne = SideIds.Find(x => x.SideValue == aSide);
                    if (sne != null)
                    {
                        // Both keys are compared exactly with ==, unlike the case-insensitive key
                        // lookups further down, so "Black" would not match "black".
                        UnitSideIdString lsi = UnitSideIds.Find(x => x.UnitKey == ts.UnitKey &&
                                                                     x.SideKey == sne.SideKey);
                        if (lsi != null)
                            lRVal = lsi.IdString;
                        else
                            lRVal = "hvinf01neu";
                    }
                    else
                        lRVal = "ltinf01neu";
                }
                else
                    lRVal = "spinf01neu";
            }
            return lRVal;

        }
        /// <summary>
        /// An unknown type gets LIGHT, the first BASIC_SIZE value.
        /// </summary>
        public BASIC_SIZE GetBasicSize(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.BasicSize;
            else
                return BASIC_SIZE.LIGHT; // shouldn't happen
        }
        /// <summary>
        /// An unknown type gets OTHER, the same category the worker record has.
        /// </summary>
        public BASIC_TYPE GetBasicType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.BasicType;
            else
                return BASIC_TYPE.OTHER; // shouldn't happen
        }
        /// <summary>
        /// Returns a display name such as "Heavy Cavalry", or "error" when no record matches.
        /// </summary>
        public string GetUnitTypeName(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.Name;
            return "error";
        }
        /// <summary>
        /// Returns a TownSettings dwelling key, such as "city" for medium archers. An unknown type
        /// gets "error", which matches none of TownSettings' built-in keys.
        /// </summary>
        public string GetMinDwellingByType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.MinDwellingKey;
            return "error";
        }
        /// <summary>
        /// An unknown type gets 0 movement. Known built-in types get 12 or 15.
        /// </summary>
        public int GetMaxMovementByType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.MaxMove;
            return 0;
        }


        /// <summary>
        /// An unknown type gets 10 hit points rather than 0.
        /// </summary>
        public int GetMaxHitPointsByType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.MaxHitPoints;
            return 10;
        }

        /// <summary>
        /// Returns null only when no record matches the type.
        /// </summary>
        public string GetIdStringFromUnitType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            return ts?.IdString;
        }
        /// <summary>
        /// An unknown type costs 1.
        /// </summary>
        public int GetCostFromUnitType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.Cost;
            return 1;
        }
        /// <summary>
        /// Matches UnitKey ignoring case, so "LtInfantry" finds the light infantry record. Returns
        /// null when nothing matches.
        /// </summary>
        public string GetIdStringFromUnitKey(string aUnitKey, int aZoomLevel)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => string.Compare(x.UnitKey, aUnitKey, true) == 0);
            return ts?.IdString;
        }
        /// <summary>
        /// Returns INVALID both for an unknown type and for the worker, whose record carries
        /// INVALID.
        /// </summary>
        public TechDefItem.TechType GetTechTypeFromUnitType(SpyItem.UnitType aUnitType)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => x.UType == aUnitType);
            if (ts != null)
                return ts.TTechType;
            return TechDefItem.TechType.INVALID;
        }
        /// <summary>
        /// The key-based counterpart of GetTechTypeFromUnitType, matching UnitKey ignoring case.
        /// </summary>
        public TechDefItem.TechType GetTechTypeFromUnitKey(string aUnitKey)
        {
            UnitTypeIdString ts = UnitTypeIds.Find(x => string.Compare(x.UnitKey, aUnitKey, true) == 0);
            if (ts != null)
                return ts.TTechType;
            return TechDefItem.TechType.INVALID; 
        }



    }

    /// <summary>
    /// Links a unit key and a side key to an icon ID. The parameterless constructor leaves all
    /// three null so XmlSerializer can fill them.
    /// </summary>
    public class UnitSideIdString
    {
        public string UnitKey { get; set; }
        public string SideKey { get; set; }
        public string IdString { get; set; }

        public UnitSideIdString() { }
        public UnitSideIdString(string aUnitKey,
                            string aSideKey,
                            string aIdString)
        {
            UnitKey = aUnitKey;
            SideKey = aSideKey;
            IdString = aIdString;
        }
        /// <summary>
        /// String concatenation turns a null UnitKey or SideKey into nothing, so only IdString
        /// needs the explicit "null".
        /// </summary>
        public override string ToString()
        {
            return "DwellingKey='" + UnitKey + "', SideKey='" + SideKey + "', IdString='" + (IdString == null ? "null" : IdString) + "'";
        }
    }
    /// <summary>
    /// Pairs a side's string key with its Utility.Side value. The parameterless constructor is
    /// there for XmlSerializer.
    /// </summary>
    public class SideNameEnum
    {
        public string SideKey { get; set; }
        public Utility.Side SideValue { get; set; }
        public SideNameEnum() { }
        public SideNameEnum(string aSideKey,
                            Utility.Side aSideValue)
        {
            SideKey = aSideKey;
            SideValue = aSideValue;
        }

        public override string ToString()
        {
            return "SideKey='" + SideKey + "', SideValue=" + SideValue;
        }
    }

    /// <summary>
    /// One unit type's catalogue record: keys, display name, stats and tech requirement, read by
    /// the UnitSettings getters.
    /// </summary>
    public class UnitTypeIdString
    {
        public string UnitKey { get; set; }
        public string Name { get; set; }
        public SpyItem.UnitType UType { get; set; }
        public string IdString { get; set; }
        public UnitSettings.BASIC_TYPE BasicType { get; set; }
        public UnitSettings.BASIC_SIZE BasicSize { get; set; }
        public string MinDwellingKey { get; set; }
        public int Cost { get; set; }
        public int MaxHitPoints { get; set; }
        public int MaxMove { get; set; }
        public TechDefItem.TechType TTechType { get; set; }
        public int RepairHpCost { get; set; }
        public UnitTypeIdString() { }
        /// <summary>
        /// Arguments follow the property order, with Cost before MaxHitPoints and the tech type
        /// before RepairHpCost. Because the integers are positional, swapping two of them still
        /// compiles.
        /// </summary>
        public UnitTypeIdString(string aUnitKey,
                    string aName,
                    SpyItem.UnitType aTType,
                    string aIdString,
                    UnitSettings.BASIC_TYPE aBasicType,
                    UnitSettings.BASIC_SIZE aBasicSize,
                    string aMinDwellingKey,
                    int aCost,
                    int aMaxHitPoints,
                    int aMaxMove,
                    TechDefItem.TechType aTechType,
                    int aRepairHpCost)
        {
            UnitKey = aUnitKey;
            Name = aName;
            UType = aTType;
            IdString = aIdString;
            BasicType = aBasicType;
            BasicSize = aBasicSize;
            MinDwellingKey = aMinDwellingKey;
            Cost = aCost;
            MaxHitPoints = aMaxHitPoints;
            MaxMove = aMaxMove;
            TTechType = aTechType;
            RepairHpCost = aRepairHpCost;
        }
        public override string ToString()
        {
            return "DwellingKey='" + UnitKey + "', Cost=" + Cost + ", MaxHp=" + MaxHitPoints + ", MaxMove=" + MaxMove + ", Name='" + Name + "', UType=" + UType + ", IdString='" + (IdString == null ? "null" : IdString) + "', Cost=" + Cost + ", TTechType=" + TTechType;
        }

    }

}
