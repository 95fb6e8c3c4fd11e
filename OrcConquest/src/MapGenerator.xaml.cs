/*
 * A WPF dialog gathers map-generation settings into the MapGeneratorData held in Data. On window
 * load, SetInitialValues copies each scroll bar's starting value into its label and into Data,
 * fills the terrain, AI and neutral-difficulty combo boxes, and builds one PlayerPosition per
 * side. The event handlers then keep the labels and Data in step as controls change, finding each
 * side's entry by its string key. The AI and difficulty combo boxes keep, in their Tag, a list of
 * enum values in the same order as their display items, so a selected index maps back to a value.
 * The start button ends the dialog with a true result, and AssignCorners gives unplaced positions
 * random, distinct corners.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using OrcConquestLib;

namespace OrcConquest
{
    public partial class MapGenerator : Window
    {
        public MapGeneratorData Data { get; set; }

        public MapGenerator()
        {
            // Data is created before InitializeComponent because handlers wired in the markup can
            // fire while it runs, and those handlers dereference Data.
            Data = new MapGeneratorData();
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults are read on Loaded, once every named control exists and holds its markup
            // value.
            SetInitialValues();
        }

        private void SetInitialValues()
        {
            //Row
            rowAmtLbl.Content = rowScroll.Value.ToString();
            // The cast truncates, so a scroll value of 12.7 is stored as 12 while the label shows
            // 12.7.
            Data.RowAmt = (int)rowScroll.Value;

            //Col
            colAmtLbl.Content = colScroll.Value.ToString();
            Data.ColAmt = (int)colScroll.Value;

            //Dwelling Count
            dwAmtLbl.Content = dwlScroll.Value.ToString();
            Data.DwAmt = (int)dwlScroll.Value;

            //Terrain Type
            terrCb.Items.Add("Mixed");
            terrCb.Items.Add("Desert");
            terrCb.SelectedIndex = 0;
            // terrCb_Selected may already have written the same value when SelectedIndex was set
            // just above.
            Data.BaseTerrain = "Mixed";

            //Player Positions
            Data.PlayerPosL = new List<PlayerPosition>();

            // Sides are appended in this order, which is also the order AssignCorners walks. Green
            // starts as HUMAN and the other three start as NORMAL.
            AddPlayerPosition("green", grndwScroll, grndwAmtLbl, grnAiCb, PlayerItem.AiType.HUMAN);
            AddPlayerPosition("black", blkdwScroll, blkdwAmtLbl, blkAiCb, PlayerItem.AiType.NORMAL);
            AddPlayerPosition("white", whtdwScroll, whtdwAmtLbl, whtAiCb, PlayerItem.AiType.NORMAL);
            AddPlayerPosition("purple", purdwScroll, purdwAmtLbl, purAiCb, PlayerItem.AiType.NORMAL);

            //Neutral Difficulty
            Data.NeuDiff = LoadNeuDiffCb(neuDiffCb, Utility.NeutralDifficulty.EASY);

            //Flags
            Data.Flags = new List<ScenarioFlag>();
        }

        /// <summary>
        /// Builds one side: it shows the scroll value, fills the side's AI combo with the default
        /// selected, and appends a position whose corner is CORNER, which AssignCorners later
        /// replaces.
        /// </summary>
        private void AddPlayerPosition(string aSideKey, ScrollBar aDwScroll, Label aDwAmtLbl, 
            ComboBox aCb, PlayerItem.AiType aAiType)
        {
            aDwAmtLbl.Content = aDwScroll.Value.ToString();
            int dwAmt = (int)aDwScroll.Value;

            // Selecting inside LoadAiCb fires SetAiTypeFromCb before this side's position exists.
            // That call either returns on an empty list or finds no matching key, so the AI is set
            // through the constructor below.
            LoadAiCb(aCb, aAiType);

            PlayerPosition posItem = new PlayerPosition(aSideKey, aAiType, dwAmt, 
                Utility.CornerType.CORNER, SpyItem.LEVEL1_ORDINARY);

            Data.PlayerPosL.Add(posItem);
        }

        /// <summary>
        /// Fills the combo with NONE, EASY, MEDIUM and HARD and keeps a parallel list of those
        /// values. It selects the entry that matches aDiff, for example EASY at index 1, and
        /// returns aDiff unchanged. A value outside these four leaves the index at -1, so nothing
        /// is selected.
        /// </summary>
        private Utility.NeutralDifficulty LoadNeuDiffCb(ComboBox aDiffCb, Utility.NeutralDifficulty aDiff)
        {
            aDiffCb.Items.Clear();

            int selIndex = -1;
            List<Utility.NeutralDifficulty> diffs = new List<Utility.NeutralDifficulty>();

            aDiffCb.Items.Add(Utility.NeutralDifficulty.NONE.ToString());
            diffs.Add(Utility.NeutralDifficulty.NONE);

            if (aDiff == Utility.NeutralDifficulty.NONE)
                selIndex = aDiffCb.Items.Count - 1;

            aDiffCb.Items.Add(Utility.NeutralDifficulty.EASY.ToString());
            diffs.Add(Utility.NeutralDifficulty.EASY);

            if (aDiff == Utility.NeutralDifficulty.EASY)
                selIndex = aDiffCb.Items.Count - 1;

            aDiffCb.Items.Add(Utility.NeutralDifficulty.MEDIUM.ToString());
            diffs.Add(Utility.NeutralDifficulty.MEDIUM);

            if (aDiff == Utility.NeutralDifficulty.MEDIUM)
                selIndex = aDiffCb.Items.Count - 1;

            aDiffCb.Items.Add(Utility.NeutralDifficulty.HARD.ToString());
            diffs.Add(Utility.NeutralDifficulty.HARD);

            if (aDiff == Utility.NeutralDifficulty.HARD)
                selIndex = aDiffCb.Items.Count - 1;

            aDiffCb.Tag = diffs;
            // The Tag must be assigned before this line, because setting SelectedIndex raises
            // neuDiffCb_SelectionChanged, which reads the Tag.
            aDiffCb.SelectedIndex = selIndex;
            return aDiff;
        }

        /// <summary>
        /// Uses the same pattern with five values in the order HUMAN, NORMAL, SINGLE, HOSTILE,
        /// NONE. NORMAL, for example, selects index 1. It returns aAiType unchanged.
        /// </summary>
        private PlayerItem.AiType LoadAiCb(ComboBox aAiCb, PlayerItem.AiType aAiType)
        {
            aAiCb.Items.Clear();

            int selIndex = -1;
            List<PlayerItem.AiType> ais = new List<PlayerItem.AiType>();

            aAiCb.Items.Add(PlayerItem.AiType.HUMAN.ToString());
            ais.Add(PlayerItem.AiType.HUMAN);

            if (aAiType == PlayerItem.AiType.HUMAN)
                selIndex = aAiCb.Items.Count - 1;

            aAiCb.Items.Add(PlayerItem.AiType.NORMAL.ToString());
            ais.Add(PlayerItem.AiType.NORMAL);

            if (aAiType == PlayerItem.AiType.NORMAL)
                selIndex = aAiCb.Items.Count - 1;

            aAiCb.Items.Add(PlayerItem.AiType.SINGLE.ToString());
            ais.Add(PlayerItem.AiType.SINGLE);

            if (aAiType == PlayerItem.AiType.SINGLE)
                selIndex = aAiCb.Items.Count - 1;

            aAiCb.Items.Add(PlayerItem.AiType.HOSTILE.ToString());
            ais.Add(PlayerItem.AiType.HOSTILE);

            if (aAiType == PlayerItem.AiType.HOSTILE)
                selIndex = aAiCb.Items.Count - 1;

            aAiCb.Items.Add(PlayerItem.AiType.NONE.ToString());
            ais.Add(PlayerItem.AiType.NONE);

            if (aAiType == PlayerItem.AiType.NONE)
                selIndex = aAiCb.Items.Count - 1;

            // The Tag is set first, so the SelectionChanged handler raised by the next line can
            // map the index.
            aAiCb.Tag = ais;
            aAiCb.SelectedIndex = selIndex;
            return aAiType;
        }

        /// <summary>
        /// The row, column and dwelling handlers repeat the truncating copy from SetInitialValues.
        /// </summary>
        private void rowScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            rowAmtLbl.Content = rowScroll.Value.ToString();
            Data.RowAmt = (int)rowScroll.Value;
        }

        private void colScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            colAmtLbl.Content = colScroll.Value.ToString();
            Data.ColAmt = (int)colScroll.Value;
        }

        private void dwlScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            dwAmtLbl.Content = dwlScroll.Value.ToString();
            Data.DwAmt = (int)dwlScroll.Value;
        }

        private void grndwScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetDwAmtFromScroll(grndwScroll, grndwAmtLbl, "green");
        }

        private void blkdwScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetDwAmtFromScroll(blkdwScroll, blkdwAmtLbl, "black");
        }

        private void whtdwScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetDwAmtFromScroll(whtdwScroll, whtdwAmtLbl, "white");
        }

        private void purdwScroll_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetDwAmtFromScroll(purdwScroll, purdwAmtLbl, "purple");
        }

        /// <summary>
        /// The label is always updated. The side's dwelling count changes only once the list exists
        /// and holds an entry with aSideKey.
        /// </summary>
        private void SetDwAmtFromScroll(ScrollBar aScroll, Label aLabel, string aSideKey)
        {
            aLabel.Content = aScroll.Value.ToString();

            PlayerPosition pp = Data.PlayerPosL != null
                ? Data.PlayerPosL.FirstOrDefault(x => x.Key == aSideKey)
                : null;

            if (pp != null)
                pp.DwAmt = (int)aScroll.Value;
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void grnAiCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAiTypeFromCb(grnAiCb, "green");
        }

        private void blkAiCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAiTypeFromCb(blkAiCb, "black");
        }

        private void whtAiCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAiTypeFromCb(whtAiCb, "white");
        }

        private void purAiCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAiTypeFromCb(purAiCb, "purple");
        }

        private void neuDiffCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index maps through the Tag list, so index 2 gives MEDIUM.
            List<Utility.NeutralDifficulty> tag = neuDiffCb.Tag as List<Utility.NeutralDifficulty>;

            Data.NeuDiff = tag[neuDiffCb.SelectedIndex];
        }

        /// <summary>
        /// Returns without change while the Tag is unset or no positions exist, which covers events
        /// raised during setup.
        /// </summary>
        private void SetAiTypeFromCb(ComboBox aCb, string aSideKey)
        {
            List<PlayerItem.AiType> tag = aCb.Tag as List<PlayerItem.AiType>;

            if (tag == null || Data == null || Data.PlayerPosL == null || Data.PlayerPosL.Count < 1)
            {
                return;
            }

            // With no selection the side is stored as NONE.
            PlayerItem.AiType aiType = aCb.SelectedIndex < 0
                ? PlayerItem.AiType.NONE
                : tag[aCb.SelectedIndex];

            // Only the first entry with a matching key is updated, and an unknown key changes
            // nothing.
            PlayerPosition pp = Data.PlayerPosL.FirstOrDefault(x => x.Key == aSideKey);

            if (pp != null)
                pp.Ai = aiType;
        }

        /// <summary>
        /// Expects at most four positions still at CORNER; each one takes a different corner
        /// from the pool.
        /// </summary>
        internal void AssignCorners()
        {
            // This is the pool of free corners. Each draw removes one, so no two positions receive
            // the same corner. Positions whose corner is not CORNER keep it and take nothing from
            // the pool.
            List<Utility.CornerType> corners = new List<Utility.CornerType>
            {
                Utility.CornerType.NW,
                Utility.CornerType.NE,
                Utility.CornerType.SW,
                Utility.CornerType.SE
            };

            foreach (PlayerPosition pp in Data.PlayerPosL)
            {
                if (pp.Corner == Utility.CornerType.CORNER)
                {
                    // With four corners left, Next(4) yields 0 to 3. A result of 2 picks SW and
                    // leaves NW, NE, SE for later draws.
                    int random = Utility.rnd.Next(corners.Count);

                    pp.Corner = corners[random];
                    corners.RemoveAt(random);
                }
            }
        }

        /// <summary>
        /// The items are plain strings, so SelectedValue is the display text itself.
        /// </summary>
        private void terrCb_Selected(object sender, RoutedEventArgs e)
        {
            // Fires as soon as index 0 is selected during setup, which already sets "Mixed" before
            // SetInitialValues sets it again.
            Data.BaseTerrain = terrCb.SelectedValue.ToString();
        }

    }
}
