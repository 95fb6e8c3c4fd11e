/*
 * Keeps a list of town-type records and answers lookups against it. Each getter scans the list
 * with List.Find, takes the first match, and falls back to a fixed default when nothing matches.
 * CreateTownTypes fills the list with six built-in entries. SaveToXml and LoadFromXml round-trip
 * the whole object through XmlSerializer, so a saved file can stand in for those defaults.
 * Dwelling-key lookups ignore case, while town-type and level lookups compare exactly.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace OrcConquestLib
{
    public class TownSettings
    {
        /// <summary>
        /// Public and settable so XmlSerializer can write and read it. The const keys below are
        /// static and are not serialized.
        /// </summary>
        public List<TownTypeIdString> TownTypeIds { get; set; }
        public const string OBJECTIVE_KEY = "objective";
        public const string RUINS_KEY = "ruins";
        public const string VILLAGE_KEY = "village";
        public const string TOWN_KEY = "town";
        public const string CITY_KEY = "city";
        public const string METROPOLIS_KEY = "metropolis";

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. The list starts empty, so
        /// every lookup returns its fallback until entries are added.
        /// </summary>
        public TownSettings()
        {
            TownTypeIds = new List<TownTypeIdString>();
        }
        /// <summary>
        /// Copies the list passed in, so adding or removing entries on either list later does not
        /// affect the other.
        /// </summary>
        public TownSettings(List<TownTypeIdString> aTownTypeIds)
        {
            TownTypeIds = new List<TownTypeIdString>(aTownTypeIds);
        }
        public TownSettings(TownSettings aFrom)
        {
            TownTypeIds = new List<TownTypeIdString>(aFrom.TownTypeIds);
        }

        /// <summary>
        /// Replaces any current list with six entries, running from objective and ruins up to
        /// metropolis. Only town, city and metropolis carry a tech type other than INVALID.
        /// </summary>
        public void CreateTownTypes()
        {
            TownTypeIds = new List<TownTypeIdString>()
            {
                new TownTypeIdString(OBJECTIVE_KEY, -2, "Objective",
                                        TownItem.TownType.OBJECTIVE, OBJECTIVE_KEY,
                                        "genericObjective",  TechDefItem.TechType.INVALID),
                new TownTypeIdString(RUINS_KEY, -1, "Ruins",
                                        TownItem.TownType.RUINS, RUINS_KEY,
                                        "genericRuins", TechDefItem.TechType.INVALID),
                new TownTypeIdString(VILLAGE_KEY, 0, "Village",
                                        TownItem.TownType.VILLAGE, "vill0",
                                        "genericVill0",  TechDefItem.TechType.INVALID),
                new TownTypeIdString(TOWN_KEY, 1, "Town",
                                        TownItem.TownType.TOWN, "town0",
                                        "genericTown0", TechDefItem.TechType.TOWN),
                new TownTypeIdString(CITY_KEY, 2, "City",
                                        TownItem.TownType.CITY, "city0",
                                        "genericCity0", TechDefItem.TechType.CITY),                
                new TownTypeIdString(METROPOLIS_KEY, 3, "Metropolis",
                                        TownItem.TownType.METROPOLIS, METROPOLIS_KEY,
                                        "genericMetropolis", TechDefItem.TechType.METROPOLIS)
            };
        }
        /// <summary>
        /// StreamWriter creates or overwrites the file, and the using block closes it even if
        /// serialization throws.
        /// </summary>
        public void SaveToXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TownSettings));
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }
        /// <summary>
        /// Returns a new instance rather than filling this one. A missing file or malformed XML
        /// surfaces as an exception from the reader or the serializer.
        /// </summary>
        public static TownSettings LoadFromXml(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(TownSettings));
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (TownSettings)serializer.Deserialize(reader);
            }
        }
        /// <summary>
        /// Zoom levels below 4 return GenIdString and levels of 4 or more return IdString. A type
        /// with no entry yields null at any zoom.
        /// </summary>
        public string GetIdStringFromTownType(TownItem.TownType aTownType, int aZoomLevel)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => x.TType == aTownType);
            if (aZoomLevel < 4)
                return ts?.GenIdString;
            else
                return ts?.IdString;
        }
        /// <summary>
        /// Uses the same zoom rule as above but matches on DwellingKey ignoring case, so "CITY" and
        /// "city" find the same entry.
        /// </summary>
        public string GetIdStringFromDwellingKey(string aDwellingKey, int aZoomLevel)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => string.Compare(x.DwellingKey, aDwellingKey, true) == 0);
            if (aZoomLevel < 4)
                return ts?.GenIdString;
            else
                return ts?.IdString;
        }

        /// <summary>
        /// Returns INVALID both for a type with no entry and for an entry whose tech type is
        /// INVALID.
        /// </summary>
        public TechDefItem.TechType GetTechTypeFromTownType(TownItem.TownType aTownType)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => x.TType == aTownType);
            return ts?.TTechType ?? TechDefItem.TechType.INVALID;
        }
        public TechDefItem.TechType GetTechTypeFromDwellingKey(string aDwellingKey)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => string.Compare(x.DwellingKey, aDwellingKey, true) == 0);
            return ts?.TTechType ?? TechDefItem.TechType.INVALID;
        }

        /// <summary>
        /// An unmatched key returns TownType.NONE. A null key matches only an entry whose
        /// DwellingKey is also null, because string.Compare treats two nulls as equal.
        /// </summary>
        public TownItem.TownType GetTownTypeFromDwellingKey(string aDwellingKey)

        {
            TownTypeIdString ts = TownTypeIds.Find(x => string.Compare(x.DwellingKey, aDwellingKey, true) == 0);
            return ts?.TType ?? TownItem.TownType.NONE;
        }
        public TownItem.TownType GetTownTypeFromLevel(int aLevel)
        {
            // Levels above 3 are clamped, so level 7 looks up Level 3. Lower values, negatives
            // included, are matched as given and return NONE if no entry has them.
            if (aLevel > 3)
                aLevel = 3;
            TownTypeIdString ts = TownTypeIds.Find(x => x.Level == aLevel);
            return ts?.TType ?? TownItem.TownType.NONE;
        }




        /// <summary>
        /// A type with no entry gets 0, the same value a real level-0 entry returns.
        /// </summary>
        public int GetLevelFromTownType(TownItem.TownType aTownType)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => x.TType == aTownType);
            return ts?.Level ?? 0; // default to village

        }
        /// <summary>
        /// Does not clamp the way GetTownTypeFromLevel does, so any level that no entry has returns
        /// "unknown".
        /// </summary>
        public string GetNameFromLevel(int aLevel)
        {
            TownTypeIdString ts = TownTypeIds.Find(x => x.Level == aLevel);
            return ts?.Name ?? "unknown";

        }
    }
}
