/*
 * Stores the scripted text that a scenario shows at the start of given turns, and turns that text
 * into colored, aligned rows. A TurnExplainLine pairs a turn number with an ordered list of
 * TurnExplainEntry rows, and each row carries its text, a ResultBox centering mode and a color
 * name. The static factories build the script for one scenario each. The horde script reads player
 * unit limits from the global alliance state when it is built, while the others are fixed text.
 * GetTurnLines picks out the rows for one turn, and StringToBrush and BrushToString convert the
 * stored color names to and from System.Drawing brushes for drawing.
 */
using System.Collections.Generic;
using CommonLib;

namespace OrcConquestLib
{
    /// <summary>
    /// One line to be output on start of a given turn #
    /// The lines are actually TurnExplainEntry() so they can be fanciy
    /// </summary>
    public class TurnExplainLine
    {
        /// <summary>
        /// Which turn the lines are to be output
        /// </summary>
        public int Turn { get; set; }

        /// <summary>
        /// The fancy lines to be output as pairs texts, brushes and centering
        /// </summary>
        public List<TurnExplainEntry> Lines { get; set; }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public TurnExplainLine()
        {
            // Lines starts as an empty list rather than null, so callers can add rows or read
            // Count on a new instance without a null check.
            Turn    = 0;
            // The public setter can still replace this list with null later, which is why ToString
            // below guards against null.
            Lines   = new List<TurnExplainEntry>();
        }

        /// <summary>
        /// Simple Constructor
        /// </summary>
        public TurnExplainLine(
            int                 aTurn,
            List<TurnExplainEntry>     aLines)
        {
            // The turn is stored as given. Nothing here checks its range, so a zero or negative
            // turn is kept and simply never matches a real turn in GetTurnLines.
            Turn  = aTurn;
            // A fresh list is made and filled from aLines, so adding to or removing from the
            // caller's list afterwards does not change this line. The TurnExplainEntry objects
            // themselves are shared, not copied.
            Lines = new List<TurnExplainEntry>();
            
            // A null aLines is allowed and leaves Lines as an empty list instead of throwing from
            // AddRange.
            if (aLines != null)
            {
                Lines.AddRange(aLines);
            }
        }

        /// <summary>
        /// Description of this class
        /// </summary>
        public override string ToString()
        {
            // Shows the row count rather than the rows. Lines is checked for null because its
            // public setter may have set it to null, and without the check Count would throw.
            return "Turn=" + Turn.ToString() + ", Lines=" + (Lines != null ? Lines.Count.ToString() : "null");
        }

        /// <summary>
        /// Create a list for a horde battle
        /// </summary>
        public static List<TurnExplainLine> CreateHordeLines()
        {
            // The horde script holds a single TurnExplainLine for turn 1, so GetTurnLines returns
            // rows only when asked for turn 1.
            List<TurnExplainLine> result = new List<TurnExplainLine>();
            // The players are looked up from global game state at the moment this is called. If
            // GetPlayerFromSide returns null for either side, the MaxUnits reads further down
            // throw a NullReferenceException. So the alliances must already hold a green and a
            // purple player.
            PlayerItem            green  = Utility.Work.mAlliances.GetPlayerFromSide(Utility.Side.GREEN);
            PlayerItem            purple = Utility.Work.mAlliances.GetPlayerFromSide(Utility.Side.PURPLE);

            // MaxUnits and RAIDED_COUNT are turned into text here, so the rows keep the values
            // from build time. A limit that changes later in play is not reflected until the list
            // is built again. Each new TurnExplainEntry("") is a black, FRONT-aligned empty row
            // that serves as a blank spacer between paragraphs.
            result.Add(new TurnExplainLine(1,
                new List<TurnExplainEntry>{
                 new TurnExplainEntry("The Purple Faction of the humans has almost overrun the sector.", ResultBox.CenterState.FULL, "blue"),
                 new TurnExplainEntry("The Golden Horde has sent elite cavalry units to help you.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("The strategy here is scorched earth - destroy " + VictoryCondition.RAIDED_COUNT.ToString() + " human dwellings." , ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("No captures, no prisoners. Entering a dwelling destroys it.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Also protect our sector capital there, we need it", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("as a supply base.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Make sure to defend it, the enemy will likely heavily", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("assault it.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),
                 new TurnExplainEntry("Unfortunately, the enemy's sector capital is unattackable,", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("which is why this is only a raid.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("The Purple Faction has a limit of " + purple.MaxUnits.ToString() + " units.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("You have a limit of " + green.MaxUnits.ToString() + " units.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("To Victory!", ResultBox.CenterState.FULL, "darkred"),
            }));
            // Returns a list with one element. Callers pass it to GetTurnLines to fetch the turn 1
            // rows.
            return result;
        }

        /// <summary>
        /// Create a list for a allies battle
        /// </summary>
        public static List<TurnExplainLine> CreateAlliesLines()
        {
            // The collection initializer builds a one-element list whose only entry is for turn 1,
            // so every other turn number finds no rows in GetTurnLines. The rows use the
            // two-argument constructor, so they draw in black unless a third color argument is
            // given, as in the closing line.
            List<TurnExplainLine> result = new List<TurnExplainLine>
            {
            new TurnExplainLine(1,
                new List<TurnExplainEntry>{
                 new TurnExplainEntry("Your Orcs (Green) have established an alliance with a large,", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("but primitive tribe to the north (Black).", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Unfortunately the other 2 powers have allied against you.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Be aware, an 'Alliance' in this game is more of a Non-Aggression Pact.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("You can't attack them or enter their squares, they can't to you.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Your goal is to put all capitals and most of the dwellings under alliance control.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("The Victory Menu above will allow you to see your progress.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),
      
                 new TurnExplainEntry("To Victory!", ResultBox.CenterState.FULL, "darkred"),
            })};

            // The list is returned as built. Each call creates new objects, so a caller that edits
            // the result does not affect later calls.
            return result;
        }

        /// <summary>
        /// Create a list for a two charge battle
        /// </summary>
        public static List<TurnExplainLine> CreateChargeLines()
        {
            // Like the allies script, this is a single turn 1 entry. Objectives are shown in green
            // through the three-argument constructor, and the other rows default to black.
            List<TurnExplainLine> result = new List<TurnExplainLine>
            {
            new TurnExplainLine(1,
                new List<TurnExplainEntry>{
                 new TurnExplainEntry("You are in charge of the White Faction of the Humans.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("The local Orc Faction should be managable.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("However, they are heavily supported by the Overclans,", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("who will be periodically sending bigger and bigger waves.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("The Iron Infantry is there to help, and a few reinforcements will come.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("The Orcs must not break through. Hold the objectives for that.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("You need to hold them off until they give up and go elsewhere.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Punish the local Orcs by taking one of their dwellings.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("The barrier will recede over time.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry("The Victory Menu above will allow you to see your progress.", ResultBox.CenterState.FULL),
                 new TurnExplainEntry(""),
      
                 new TurnExplainEntry("To Victory!", ResultBox.CenterState.FULL, "darkred"),
            })};

            // Returns a one-element list for turn 1.
            return result;
        }

        /// <summary>
        /// Create a long explaination list for tutorial
        /// </summary>
        public static List<TurnExplainLine> CreateTutorialLines()
        {
            // Builds eight entries for turns 1 to 8 in ascending order, one per turn. Turn 9 and
            // later have no entry, so GetTurnLines returns null for them. Rows made with the
            // one-argument constructor are FRONT-aligned black body text. Actions for the player
            // use FULL centering in green, and the first and last headings are blue. Turns 6 and 7
            // repeat the same conditional move instruction, because the text cannot know when the
            // units reach the capital. Turn 8 assumes they have arrived.
            List<TurnExplainLine> result = new List<TurnExplainLine>{

            new TurnExplainLine(1,
                new List<TurnExplainEntry>{
                 new TurnExplainEntry("Welcome to the Orc Conquest Tutorial. Here you will learn basics of the game.", ResultBox.CenterState.FULL, "blue"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("After reading and exiting this message, scroll around the map by clicking"),
                 new TurnExplainEntry("various hexes. Map will center where you click. If you click on a hex"),
                 new TurnExplainEntry("with something in it, a selection box may come up, or an error message"),
                 new TurnExplainEntry("if you click on something you don't own. Just exit the box."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Scroll the map looking for a set of buildings with a green flag.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("This dwelling is your capital. Don't lose it.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("In this hex will be 3 Orc figures. They are your starting army."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Left-click on the wide one that looks like an animal (Your Cavalry).", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("If you don't quite hit it, you'll get a selection screen. Select the Cavalry."),
                 new TurnExplainEntry("Once a unit is selected, the map will center on it and hexes it can move to"),
                 new TurnExplainEntry("to will be highlighted. One should be an empty set of buildings."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("RIGHT-click on it to move there and capture the empty village.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(2,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("The last turn you captured a village, a green flag showing it's yours."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Left-click on that village to bring up it's production screen.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Here you see what is produces and can tell it to build buildings and units."),
                 new TurnExplainEntry("(Complete instructions are in the Help Menu)."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click on the brown Industry button to the right.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("This will cause an Upgrade Industry entry to appear near the bottom."),
                 new TurnExplainEntry("Each turn production points will be added until it is complete."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click on the X button on upper-right to exit the window.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("You can click on your capital and do a build there if you like."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(3,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("Normally the computer (black) player would take it's turn, move and attack."),
                 new TurnExplainEntry("However, here it will just sit there and wait for you to kill it."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("You have scientists, and their current research is the green box at the"),
                 new TurnExplainEntry("top of the screen. Right now they are making you money."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click on the box to tell them what to research.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("The Research Orders screen comes up, showing what techs you know, what you"),
                 new TurnExplainEntry("can research now, and what ones you can't do yet."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click on the 'Upgrade Dwelling to City' one to select it, and then Click the", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("Change Research button at the bottom. Don't just click the X", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Now the Research box should start with 'Upgrade Dwelling'. You will be"),
                 new TurnExplainEntry("informed when it is done. Then you can pick another."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(4,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("On the first turn, you saw how to move a unit by left-clicking on it,"),
                 new TurnExplainEntry("then right-clicking where to move to."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("You cannot move directly onto an enemy unit, an occupied hex has to be"),
                 new TurnExplainEntry("taken by attacking from an adjacent hex."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Find the enemy capital by clicking around the map. It's the black flag", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry("with the lone black unit.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("For each of your 3 units, left click on it, and right-click as close to"),
                 new TurnExplainEntry("the enemy capital as it can move this turn. You want them all to end up"),
                 new TurnExplainEntry("in the same adjacent hex to it."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Move your 3 units now.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("This may take a few turns to get in position."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(5,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("As you moved, you may have seen purple, yellow or red circles appearing"),
                 new TurnExplainEntry("behind a unit."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("This indicates they are running low on movement for the turn. A unit can be"),
                 new TurnExplainEntry("moved multiple times during a turn, but it uses up movement each time."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("A yellow indicator means the unit can attack or move a small distance."),
                 new TurnExplainEntry("A purple indicator means the unit cannot attack but might move a hex."),
                 new TurnExplainEntry("A red indicator means the unit cannot attack or move at all."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("All units recharge movement and disruption at beginning of their turn."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Move your 3 units now towards the enemy capital.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(6,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("The tutorial map is regenerated every time you run it, so the tutorial does not"),
                 new TurnExplainEntry("know how many turns you need to get everyone adjacent to the enemy capital."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("If you are not in position yet,"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Move your 3 units now towards the enemy capital.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Otherwise,"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(7,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("Fortunately, the enemy isn't going anywhere."),
                 new TurnExplainEntry("During this time, builds or research may complete. Just acknowledge them."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Remember, when the tutorial is done, you will only have covered the basics."),
                 new TurnExplainEntry("The Help menu at the top has thorough instructions (including pictures!)"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("If you are not in position yet,"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Move your 3 units now towards the enemy capital.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Otherwise,"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),

                new TurnExplainLine(8,
                   new List<TurnExplainEntry>{
                 new TurnExplainEntry("At this point, we will assume your 3 starting units are in the same hex"),
                 new TurnExplainEntry("next to the enemy capital. Time to attack!"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("To attack, left-click on your unit, and right-click somewhere in the enemy hex."),
                 new TurnExplainEntry("A letter A should appear inside a burst, showing your intent to attack."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Nothing actually happens until end of turn, so you can change your mind."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Do this with each of your 3 units, so they all have an A burst.", ResultBox.CenterState.FULL, "green"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("They are now in attack 'A'. When you end the turn, a battle screen will"),
                 new TurnExplainEntry("come up and you can click 'End Round' until you win or time runs out."),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("If you win, your troops will enter the capital, and you win."),
                 new TurnExplainEntry("If not, repeat the process next turn."),
                 new TurnExplainEntry(""),
                
                 new TurnExplainEntry("This concludes your tutorial.", ResultBox.CenterState.FULL, "blue"),
                 new TurnExplainEntry(""),

                 new TurnExplainEntry("Click End turn to continue.", ResultBox.CenterState.FULL, "green"),
                }),
            };
            // The caller receives all eight turn entries at once and looks up the current turn
            // with GetTurnLines.
            return result;
        }

        //---------------------------------------------------
        /// <summary>
        /// Search to Find all the lines to be output for the given turn
        /// </summary>
        public static List<TurnExplainEntry>      GetTurnLines(int aTurn, List<TurnExplainLine> aExplains)
        {
            // A null or empty script gives null, the same result as a turn with no entry. Callers
            // therefore see one "nothing to show" value for both cases.
            if (aExplains == null || aExplains.Count < 1)
            {
                return null;
            }
            // Find returns the first element whose Turn matches, or null if none does, and ?.
            // turns that null into a null result instead of throwing. Example with the tutorial
            // list: aTurn 3 yields the turn 3 rows, and aTurn 9 yields null. If two entries share
            // a turn number, only the earlier one in list order is found. The stored list itself
            // is returned, not a copy, so changes the caller makes to it show up in the script.
            return aExplains.Find(x => x.Turn == aTurn)?.Lines;
        }


    }

    /// <summary>
    /// Actually holds the text line and how to output it
    /// </summary>
    public class TurnExplainEntry
    {
        /// <summary>
        /// What is on this text line
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Is it centered or in the corner
        /// </summary>
        public ResultBox.CenterState Center { get; set; }   

        /// <summary>
        /// What is it's output color
        /// </summary>
        public string BrushColor { get; set; }

        // -----------------------------------------------------

        /// <summary>
        /// Empty constructor
        /// </summary>
        public TurnExplainEntry()
        {
            // The defaults here are FULL centering and green. These differ from the one-argument
            // constructor, which uses FRONT and black, so choosing a constructor changes how a row
            // looks.
            Text       = "";
            Center     = ResultBox.CenterState.FULL;
            BrushColor = "green";
        }

        /// <summary>
        /// Simple constructor
        /// </summary>
        public TurnExplainEntry(
            string              aText,
            ResultBox.CenterState    aCenter,
            string              aBrushColor)
        {
            // All three values are stored as given. A null or unknown BrushColor is not rejected
            // here; StringToBrush later turns it into black when drawing.
            Text        = aText;
            Center      = aCenter;
            BrushColor  = aBrushColor;
        }

        /// <summary>
        /// Simpler constructor
        /// </summary>
        public TurnExplainEntry(string aText)
        {
            // Used for body text and blank spacers in the scripts. The text is left FRONT-aligned
            // and black, which is also what StringToBrush gives for "black".
            Text = aText;
            Center = ResultBox.CenterState.FRONT;
            BrushColor = "black";
        }

        /// <summary>
        /// Similar simpler constructor
        /// </summary>
        public TurnExplainEntry(
            string              aText, 
            ResultBox.CenterState    aCenter)
        {
            // Sets only the alignment and keeps the color black, so centered rows without a color
            // argument draw in black.
            Text = aText;
            Center = aCenter;
            BrushColor = "black";
        }

        /// <summary>
        /// Description of this object
        /// </summary>
        public override string ToString()
        {
            // Color and text are wrapped in single quotes so that empty text, like the spacer
            // rows, still shows up visibly as ''.
            return "Brush='" + BrushColor + "', Center=" + Center.ToString() + ", Text='" + Text + "'";
        }

        /// <summary>
        /// Translate a string name to a Brush instance
        /// </summary>
        public static System.Drawing.Brush      StringToBrush(string aBrushStr)
        {
            // A null name is treated as "black". The name is lowercased, so "DarkRed" and
            // "darkred" both match the cases below. ToLower uses the current culture.
            string brushStr = (aBrushStr != null ? aBrushStr.ToLower() : "black");

            // Example: "Blue" becomes "blue" and returns Brushes.Blue. A name with no case, such
            // as "yellow" or "", falls through to the default.
            switch(brushStr)
            {
                case "green": return System.Drawing.Brushes.Green;
                case "darkred": return System.Drawing.Brushes.DarkRed;
                case "red": return System.Drawing.Brushes.Red;       
                case "blue": return System.Drawing.Brushes.Blue;      
                case "white": return System.Drawing.Brushes.White;     
                case "purple": return System.Drawing.Brushes.Purple;    

                // Every unmatched name, including "black" itself, gives black. A misspelled color
                // in a script therefore draws in black rather than failing.
                default: return System.Drawing.Brushes.Black;
            }
        }

        /// <summary>
        /// Translate a Brush to a text string name
        /// </summary>
        public static string      BrushToString(System.Drawing.Brush aBrush)
        {
            // Brush does not overload ==, so these checks are reference comparisons. Only the same
            // object that the Brushes property returns will match. A separately created SolidBrush
            // of the same color does not match and ends up as "black".
            if (aBrush == System.Drawing.Brushes.Green)     return "green";
            if (aBrush == System.Drawing.Brushes.DarkRed)   return "darkred";
            if (aBrush == System.Drawing.Brushes.Red)       return "red";       
            if (aBrush == System.Drawing.Brushes.Blue)      return "blue";      
            if (aBrush == System.Drawing.Brushes.White)     return "white";     
            if (aBrush == System.Drawing.Brushes.Purple)    return "purple";    
            
            // Anything not matched above, including null, becomes "black". Combined with
            // StringToBrush, an unknown name such as "yellow" makes the round trip as "black",
            // while the six listed names round-trip unchanged.
            return "black";
        }
    }
}
