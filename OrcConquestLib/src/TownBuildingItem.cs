/*
 * Holds one town building's map cell, owner, type, level and upgrade progress, and turns them into
 * text, upgrade costs and WPF images. The text methods read the shared game board in Utility.Work
 * to find the square at R and C. Images are built in a chain: the type and level choose a figure
 * name, the name becomes a pack URI, the URI loads a BitmapImage, and the image is wrapped in a
 * canvas rectangle tagged with a new id.
 */
using System;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;

namespace OrcConquestLib
{
    /// <summary>
    /// Data about a town building
    /// </summary>
    public class TownBuildingItem
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public enum BuildingType { POP, FOOD, INDUSTRY, TRADE, SCIENCE, GOVERNMENT, NONE };

        public int R { get; set; } //Row/Column index on map
        public int C { get; set; }

        public BuildingType BType { get; set; } //Type of building

        public Utility.Side Owner { get; set; } //Who owns it
        public int Level { get; set; } //0-5 level
        public int Production { get; set; } //Amount already put into the current upgrade

        /// <summary>
        /// Places the building at row 0, column 0 with an UNKNOWN owner as a level-0 POP building.
        /// </summary>
        public TownBuildingItem()
        {
            R = 0;
            C = 0;
            Owner = Utility.Side.UNKNOWN;
            Level = 0;
            Production = 0;
            BType = BuildingType.POP;
        }

        public TownBuildingItem(int aR, int aC, Utility.Side aOwner, int aLevel, BuildingType aBuildingType)
        {
            R = aR;
            C = aC;
            Level = aLevel;
            Owner = aOwner;
            Production = 0;
            BType = aBuildingType;
        }

        /// <summary>
        /// Return a string that provides a long descriptive summary of this building
        /// </summary>
        public object GetTownBuildingDescription()
        {
            // The board lookup only decides between "unknown" and the full text; the owner shown
            // afterwards comes from this building's own Owner, not from the square.
            if (Utility.Work.Board.GetSquare(R, C) == null) return "unknown";

            string owning = Utility.GetOwningSideString(Owner);
            return owning + " " + BType.ToString() + " at R" + R.ToString() + ", C" + C.ToString();
        }

        /// <summary>
        /// Shows the value plus one extra copy per level as a formula: aBasic 3 at Level 2 gives
        /// add 6 and returns "3 + 2x = 9". The result is a string returned as object.
        /// </summary>
        public object IncludeMultiplier(int aBasic)
        {
            int add = aBasic * Level;
            return aBasic.ToString() + " + " + Level.ToString() + "x = " + (aBasic + add).ToString();
        }

        public override string ToString()
        {
            return "R=" + R.ToString() + ", C=" + C.ToString() + ", Owner=" + Owner.ToString() + ", BType=" + BType.ToString() + ", Level=" + Level.ToString();
        }

        /// <summary>
        /// Unlike GetTownBuildingDescription, this names the owner of the board square rather than
        /// the building's Owner, looked up through the alliances.
        /// </summary>
        public string GetOwningSideString()
        {
            Square sq = Utility.Work.Board.GetSquare(R, C);
            if (sq == null) return "Unknown";

            // Falls back to "Unknown" when no player matches the square's owner, or when the
            // player's NameValue is null.
            string owning = Utility.Work.mAlliances.GetPlayerFromSide(sq.Owner)?.NameValue ?? "Unknown";
            return owning;
        }

        public Rectangle GetImageRect(int aPixSize)
        {
            // The type name becomes the rectangle's prefix, and every call draws a fresh id from
            // Utility.Work.
            return GetBuildingRectangle(GetImprovementFigure(aPixSize), BType.ToString(), Utility.Work.GetNextId());
        }

        internal string GetImprovementFigure(int aPixSize)
        {
            // Level 0 of every type maps to the base figure, and every level other than 0, 1 or 2,
            // including 3 to 5 and negative values, uses the level-3 figure, so a FOOD building at
            // Level 4 gives "food3_100". NONE falls to the outer default and also gets the base
            // figure.
            switch (BType)
            {
                case BuildingType.GOVERNMENT:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "gov1_100";
                        case 2: return "gov2_100";
                        default: return "gov3_100";
                    }
                case BuildingType.FOOD:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "food1_100";
                        case 2: return "food2_100";
                        default: return "food3_100";
                    }
                case BuildingType.INDUSTRY:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "industry1_100";
                        case 2: return "industry2_100";
                        default: return "industry3_100";
                    }
                case BuildingType.POP:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "pop1_100";
                        case 2: return "pop2_100";
                        default: return "pop3_100";
                    }
                case BuildingType.TRADE:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "trade1_100";
                        case 2: return "trade2_100";
                        default: return "trade3_100";
                    }
                case BuildingType.SCIENCE:
                    switch (Level)
                    {
                        case 0: return "base0_100";
                        case 1: return "science1_100";
                        case 2: return "science2_100";
                        default: return "science3_100";
                    }
                default: return "base0_100";
            }
        }

        /// <summary>
        /// The image is loaded from the figure name first and then passed to RectCanvas together
        /// with the name, the prefix and the id.
        /// </summary>
        public static Rectangle GetBuildingRectangle(string aFigureName, string aPrefix, int aId)
        {
            return WpfGameLib.RectCanvas.CreateImageRectangle(GetBuildingImage(aFigureName), aFigureName, aPrefix, aId);
        }

        public BitmapImage GetBuildingImage(int aPixSize)
        {
            return GetBuildingImage(GetImprovementFigure(aPixSize));
        }

        public static BitmapImage GetBuildingImage(string aFigureName)
        {
            return new BitmapImage(new Uri(GetFigure(aFigureName)));
        }

        public static string GetFigure(string aFigureName)
        {
            // Builds a WPF pack URI into the application's Images/Buildings resources, adding the
            // .png extension to the figure name.
            return "pack://application:,,,/Images/Buildings/" + aFigureName + ".png";
        }

        public int GetUpgradeCost()
        {
            // For government buildings, levels 0 to 2 take their cost from TownItem constants, and
            // any other level returns -1.
            if (BType == BuildingType.GOVERNMENT)
            {
                if (Level == 0) return TownItem.COST_GOV1;
                if (Level == 1) return TownItem.COST_GOV2;
                if (Level == 2) return TownItem.COST_GOV3;

                return -1; //Not supported
            }

            // Other types rise by 20 per level: Level 0 costs 40, Level 1 costs 60, Level 4 costs
            // 120, with no upper limit.
            return 20 + (Level + 1) * 20;
        }

        /// <summary>
        /// Delegates the town-type-to-level mapping to the shared settings in Utility.mAllSettings.
        /// </summary>
        public static int TownTypeToLevel(TownItem.TownType aType)
        {
            return Utility.mAllSettings.GetLevelFromTownType(aType);
        }
    }
}
