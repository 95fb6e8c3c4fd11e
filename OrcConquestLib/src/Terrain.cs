/*
 * Maps terrain kinds to display values for a WPF map: a solid brush for each kind, and for some
 * kinds an image base name plus the opacity to draw it with. It also has a test for water kinds.
 * All members are static and keep no state, so they can be called in any order. Kinds without
 * their own case fall to a default in each mapping.
 */
using System.Windows.Media;

namespace OrcConquestLib
{
    public class Terrain
    {
        public enum TerrainType
        {
            CLEAR,
            RIVERBEND,
            MOUNTAIN,
            HILLS,
            DESERT,
            FOREST,
            SWAMP,
            SHALLOW_WATER,
            DEEP_WATER,
            DONTCARE,
            APPROPRIATE
        }

        /// <summary>
        /// Only SHALLOW_WATER and DEEP_WATER count as under water; RIVERBEND does not.
        /// </summary>
        public static bool IsUnderWater(TerrainType aTerrain)
        {
            return (aTerrain == TerrainType.DEEP_WATER || aTerrain == TerrainType.SHALLOW_WATER);
        }

        public const string TERR_MIXED = "Mixed";
        public const string TERR_DESERT = "Desert";

        /// <summary>
        /// RIVERBEND, SWAMP, DONTCARE and APPROPRIATE have no case here, so they all get gray.
        /// </summary>
        public static Brush GetTerrainColor(TerrainType aTerType)
        {
            Brush brush;

            switch (aTerType)
            {
                case TerrainType.CLEAR:
                    brush = Brushes.LightGoldenrodYellow;
                    break;
                case TerrainType.DESERT:
                    brush = Brushes.Yellow;
                    break;
                case TerrainType.FOREST:
                    brush = Brushes.Green;
                    break;
                case TerrainType.HILLS:
                    brush = Brushes.Brown;
                    break;
                case TerrainType.MOUNTAIN:
                    brush = Brushes.White;
                    break;
                case TerrainType.SHALLOW_WATER:
                    brush = Brushes.Aqua;
                    break;
                case TerrainType.DEEP_WATER:
                    brush = Brushes.DarkBlue;
                    break;
                default:
                    brush = Brushes.Gray;
                    break;
            }

            return brush;
        }

        /// <summary>
        /// Every branch sets aOpacity, because C# requires an out parameter to be assigned before
        /// the method returns. For example, FOREST returns "wod" with opacity 0.33.
        /// </summary>
        public static string GetImageBaseNameFromTerrain(TerrainType aType, out double aOpacity)
        {
            string lImageBaseName;

            switch (aType)
            {
                case TerrainType.DEEP_WATER:
                    aOpacity = 1;
                    lImageBaseName = "deep";
                    break;
                case TerrainType.SWAMP:
                    aOpacity = .25;
                    lImageBaseName = "swp";
                    break;
                case TerrainType.FOREST:
                    aOpacity = .33;
                    lImageBaseName = "wod";
                    break;
                case TerrainType.HILLS:
                    aOpacity = 1;
                    lImageBaseName = "hill";
                    break;
                case TerrainType.DESERT:
                    aOpacity = .25;
                    lImageBaseName = "des";
                    break;
                case TerrainType.MOUNTAIN:
                    aOpacity = 0.25;
                    lImageBaseName = "mtn";
                    break;
                // CLEAR, RIVERBEND, SHALLOW_WATER, DONTCARE and APPROPRIATE have no image, so they
                // return null with full opacity. Callers must check the result for null before
                // using it as a name.
                default:
                    aOpacity = 1;
                    lImageBaseName = null;
                    break;
            }

            return lImageBaseName;


        }
    }
}
