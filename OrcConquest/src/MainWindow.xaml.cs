/*
 * Handles the main game window's user input. The constructor connects the hex board control,
 * MasterController, BrushHolder, MapLegend and AirBurstSupport, and gives the window's
 * HandleWaitState callback to each of them that takes one. Menu and button clicks run their action
 * through WglUtility wrappers that log exceptions, and every scenario item sends a key string to
 * MenuGameAction. Scroll buttons, the mouse wheel and resizes move or re-zoom the view and redraw
 * every square. During that work mIgnoreEvents is raised, which holds off mouse-leave and repair
 * handling.
 */
using CommonLib;
using HexLib;
using HexPathLib;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using WpfGameLib;
using MyTupleIntInt = OrcConquestLib.MyTupleIntInt;
using Utility = OrcConquestLib.Utility;

namespace OrcConquest
{
    public partial class MainWindow
    {
        Action emptyDelegate = delegate () { };

        /// <summary>
        /// Builds the window's collaborators and wires them together. The order matters:
        /// Utility.Init runs before any other Utility member is used, and the ring lists are loaded
        /// before the path finder that receives them is built. AirBurstSupport exists before the
        /// map and the controller are initialized with it, and the controller's Init runs last,
        /// after every map event is hooked. The same HandleWaitState delegate goes to
        /// AirBurstSupport, the map and the controller, so each of them can hand a wait-state queue
        /// back to this window.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Utility.Init();
            // The zoom and turn labels stay collapsed until a game starts. Passing true to
            // UpdateCommandMenu keeps the repair button disabled whatever the game state.
            ZoomLabelVisible(false);
            UpdateCommandMenu(true);

            // mMap1 is the board inside the scroll container, so later code that uses scroll1.map1
            // reaches the same control.
            mMap1 = scroll1.map1;
            mMasterController = new MasterController();
            mBrushHolder = new BrushHolder();
            mMapLegend = new MapLegend(500, 300);
            SetIngameMenu(false);

            // LoadRingLists fills the shared even and odd ring lists by reference.
            // AStarPathfinding is then given both lists, so it has to be created after this call.
            RingList.LoadRingLists(ref Utility.mEvenRings, ref Utility.mOddRings);
            Utility.mPathFinding = new AStarPathfinding(Utility.mEvenRings, Utility.mOddRings);

            mHelpLine1 = "";
            mHelpLine2 = "";
            mIgnoreEvents = false;

            mAirBurstSupport = new AirBurstSupport(HandleWaitState, mMasterController, mBrushHolder);

            // The map gets the wait-state callback, AirBurstSupport and the shared brush holder,
            // the same objects the controller receives below.
            mMap1.Init(HandleWaitState, 10, 10, mAirBurstSupport, mBrushHolder);
            mMap1.BackgroundBrush = Brushes.Gray;
            mMap1.OnSizeChanged += Map1_OnSizeChanged;
            mMap1.OnSdMouseMove += Map1_OnSdMouseMove;
            // Left and right button-up events go straight to MasterController, while the other map
            // events pass through this window's handlers first.
            mMap1.OnLeftButtonUp += mMasterController.LeftButtonUpAction;
            mMap1.OnRightButtonUp += mMasterController.RightButtonUpAction;
            mMap1.OnSdMouseLeave += Map1_OnSdMouseLeave;
            scroll1.OnScrollButton += Map1_OnScrollButton;
            mMap1.OnSdMouseWheel += Map1_OnSdMouseWheel;

            // UpdateProdLabel and SetUpdateHelpLines are handed to the controller so that it can
            // refresh the resource bar and the two help lines itself.
            mMasterController.Init(HandleWaitState, mAirBurstSupport, mBrushHolder, mMapLegend,
                UpdateProdLabel, SetUpdateHelpLines);
        }

        #region private methods
        /// <summary>
        /// Shows the resource panel and end-turn button, and enables the alliance and victory
        /// menus, while a game runs. Hidden keeps their layout space, unlike the Collapsed used for
        /// the zoom labels.
        /// </summary>
        private void SetIngameMenu(bool aVisible)
        {
            if (aVisible)
            {
                ResourcesPanel.Visibility = System.Windows.Visibility.Visible;
                endTurnBtn.Visibility = System.Windows.Visibility.Visible;
                alliances.IsEnabled = true;
                victory.IsEnabled = true;
            }
            else
            {
                ResourcesPanel.Visibility = System.Windows.Visibility.Hidden;
                endTurnBtn.Visibility = System.Windows.Visibility.Hidden;
                alliances.IsEnabled = false;
                victory.IsEnabled = false;
            }
        }
        #endregion private methods

        /// <summary>
        /// Each click handler runs its action through WglUtility's wrapper, which receives the
        /// action plus a method name and a description for its exception log.
        /// </summary>
        private void endTurn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(EndTurnActions, "endTurn_Click",
                "End turn button");
        }

        private void dwellingsBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(DwellingAction, "dwellingsBtn_Click",
                "Dwellings button");
        }

        private void researchBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(ResearchAction, "researchBtn_Click",
                "Research button");
        }

        /// <summary>
        /// Opens the research dialog for the human player, preselecting COMMERCIAL when no research
        /// is set. On OK the chosen tech's definition becomes the current research, and the
        /// production estimate is redone for the labels.
        /// </summary>
        private void ResearchAction()
        {
            PlayerItem pl = Utility.Work.mAlliances.GetHumanPlayer();
            ResearchWindow win = new ResearchWindow(
                Utility.Work.TechDefs,
                pl.TechList,
                pl.CurrentResearch?.TechTypeValue ?? TechDefItem.TechType.COMMERCIAL);
            if (win.ShowDialog() == true)
            {
                TechDefItem.TechType aResearch = win.CurrentTechType;
                TechDefItem newDef = Utility.Work.TechDefs.GetTechType(aResearch);
                Utility.Work.mAlliances.GetHumanPlayer().CurrentResearch = newDef;

                mMasterController.EstimateProdUpdateLabels();
            }
        }

        /// <summary>
        /// Lists the dwellings owned by the human side, found by filtering every town on the board
        /// by owner, and shows them in a modal dialog.
        /// </summary>
        private void DwellingAction()
        {
            PlayerItem pl = Utility.Work.mAlliances.GetHumanPlayer();
            SelectDwellingWindow sdw = new SelectDwellingWindow(
                Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == pl.SideValue),
                true, mMasterController, mMap1);

            sdw.ShowDialog();
        }

        /// <summary>
        /// Receives the stock and per-turn total for food, trade and science. Each stock goes into
        /// its label, and each total goes into a signed, coloured adjustment and a tooltip. The
        /// research button shows the current research's description and progress. With no research
        /// set, the COMMERCIAL definition is used instead. If even that is missing, an error is
        /// shown and the research button and science tooltip keep their old text, while food and
        /// trade are already updated.
        /// </summary>
        private void UpdateProdLabel(int aFoodAmt, int foodprodtotal,
            int aTradeAmt, int tradeprodtotal, int aScienceAmt, int scienceprodtotal,
            TechDefItem aCurrentResearch)
        {
            foodLbl.Content = aFoodAmt;
            foodchangeLbl.Content = ColoredAdj(foodprodtotal);
            foodTool.Text = CreateFoodToolTip(aFoodAmt, foodprodtotal);

            tradeLbl.Content = aTradeAmt;
            tradechangeLbl.Content = ColoredAdj(tradeprodtotal);
            tradeTool.Text = CreateTradeToolTip(aTradeAmt, tradeprodtotal);

            scienceLbl.Content = aScienceAmt;
            sciencechangeLbl.Content = ColoredAdj(scienceprodtotal);

            TechDefItem def = aCurrentResearch 
                ?? Utility.Work.TechDefs.GetTechType(TechDefItem.TechType.COMMERCIAL);
            if (def == null)
            {
                ResultBox.ShowError("Can't find COMMERCIAL tech def!", null);
                return;
            }

            // Progress is read from the human player's own tech list. A tech the player has no
            // entry for counts as 0.
            int val = Utility.Work.mAlliances.GetHumanPlayer().TechList.GetTechType(
                def.TechTypeValue)?.ProgressValue ?? 0;
            string aProgress = def.GetProgressString(val);

            researchBtn.Content = def.DescValue + " (" + aProgress + ")";
            scienceTool.Text = CreateScienceToolTip(aScienceAmt, scienceprodtotal);
        }

        /// <summary>
        /// Every scenario menu item passes a key string to MenuGameAction. NewGame treats
        /// "generator" and "orcanomics" specially and looks up any other key in the scenario
        /// settings. CreateExplainLines and VictoryCondition receive the same key.
        /// </summary>
        private void tutorial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "tutorial", "tutorial_Click",
                "tutorial game start");
        }

        private void treasureGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "treasure", "treasure_Click",
                "treasure game start");
        }

        private void alliesGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "allies", "allies_Click",
                "allies game start");
        }

        private void goldenGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "golden", "golden_Click",
                "Golden Horde game start");
        }

        private void chargeGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "charge", "charge_Click",
                "Charge game start");
        }

        private void easyGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "easy", "easyGame_Click",
                "easy game start");
        }

        private void normalGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "normal", "normalGame_Click",
                "normal game start");
        }

        private void hardGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "hard", "hardGame_Click",
                "hard game start");
        }

        private void generatorGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "generator", "generatorGame_Click",
                "Generated game start");
        }

        private void orcanomics_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(MenuGameAction, "orcanomics", "orcanomics_Click",
                "orcanomics start");
        }

        /// <summary>
        /// LoadGameAction and SaveGameAction do not read their argument; the 1 only fills the
        /// wrapper's parameter.
        /// </summary>
        private void loadGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(LoadGameAction, 1, "loadGame_Click",
                "menu game load");
        }

        private void saveGame_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(SaveGameAction, 1, "saveGame_Click",
                "menu game save");
        }

        private void mnuInstructions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(InstructionsAction, "mnuInstructions_Click", "Instructions Menu");
        }

        /// <summary>
        /// Shell execution hands the relative HTML path to the operating system's default handler,
        /// so the path resolves against the current working directory.
        /// </summary>
        private void InstructionsAction()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"Web\instructions.htm") { UseShellExecute = true });
        }

        private void mnuOrcaInstructions_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(OrcaInstructionsAction, "mnuOrcaInstructions_Click", "Instructions Menu");
        }

        private void OrcaInstructionsAction()
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"Web\orcanomics.htm") { UseShellExecute = true });
        }

        private void about_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(AboutAction, "about_Click",
                "About Menu");
        }

        private void AboutAction()
        {
            AboutWindow win = new AboutWindow();
            win.ShowDialog();
        }

        private void alliances_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(AlliancesAction, "alliances_Click",
                "Alliances Menu");
        }

        /// <summary>
        /// Does nothing before any game data exists.
        /// </summary>
        private void AlliancesAction()
        {
            if (Utility.Work == null || Utility.Work.mAlliances == null)
            {
                return;
            }
            AllianceWindow win = new AllianceWindow(Utility.Work.mAlliances);
            win.ShowDialog();
        }

        private void victory_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(VictoryAction, "victory_Click",
                "Victory Menu");
        }

        /// <summary>
        /// Asks VictoryCondition for the human side's progress; GetValueOrDefault yields the enum's
        /// default value when there is no human side. For VICTORY, VICTORY_OPTIONAL and LOSS, a
        /// blank line and then a verdict line in green or red are appended. Any other result shows
        /// only the lines GetResultProgress produced. For example, VICTORY_OPTIONAL ends the list
        /// with "Moderate Victory is Imminent" in green.
        /// </summary>
        private void VictoryAction()
        {
            if (Utility.Work == null || Utility.Work.mAlliances == null)
            {
                return;
            }

            List<ResultLine> output;
            VictoryCondition.GameEndType aprog
                = VictoryCondition.GetResultProgress(
                Utility.Work.mAlliances.GetHumanSide().GetValueOrDefault(),
                Utility.Work.mVictoryConditions, out output);

            if (aprog == VictoryCondition.GameEndType.VICTORY)
            {
                output.Add(new ResultLine("", ResultBox.CenterState.NONE));
                output.Add(new ResultLine("Victory is Imminent",
                   System.Drawing.Brushes.Green,
                   ResultBox.CenterState.NONE));
            }
            else if (aprog == VictoryCondition.GameEndType.VICTORY_OPTIONAL)
            {
                output.Add(new ResultLine("", ResultBox.CenterState.NONE));
                output.Add(new ResultLine("Moderate Victory is Imminent",
                   System.Drawing.Brushes.Green,
                   ResultBox.CenterState.NONE));
            }
            else if (aprog == VictoryCondition.GameEndType.LOSS)
            {
                output.Add(new ResultLine("", ResultBox.CenterState.NONE));
                output.Add(new ResultLine("Defeat is Imminent",
                   System.Drawing.Brushes.Red,
                   ResultBox.CenterState.NONE));
            }

            ResultBox.Show("Victory Status", output, null, false,
                System.Windows.Forms.MessageBoxButtons.OK, Utility.mArial14Bold);

        }

        /// <summary>
        /// One-time setup, including loading the zoom images, runs through the same
        /// exception-logging wrapper as the buttons.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(LoadedAction, "Window_Loaded",
                "Window loading");
        }

        /// <summary>
        /// The wheel delta arrives boxed in SelectedObject. Anything other than an int becomes
        /// null, and MouseWheelAction then changes nothing because every comparison with null is
        /// false.
        /// </summary>
        private void Map1_OnSdMouseWheel(object sender, SelectEventArgs e)
        {
            int? delta = e.SelectedObject as int?;

            WglUtility.Arg1ExceptionLogging(MouseWheelAction, delta, "Map1_OnSdMouseWheel",
                "mouse wheel event");
        }

        /// <summary>
        /// The ignore flag only adds a log entry here; the redraw runs in either case.
        /// </summary>
        void Map1_OnSizeChanged(object sender, SelectEventArgs e)
        {

            if (mIgnoreEvents)
            {
                logger.Info("Map1_OnSizeChanged: Ignoring event");
            }

            WglUtility.ButtonActionExceptionLogging(OnSizeChangedAction, "Map1_OnSizeChanged",
                "Size Changed");
        }

        private void Map1_OnScrollButton(object sender, SelectEventArgs e)
        {
            WglUtility.Arg1ExceptionLogging(OnScrollButtonAction, e.SelectedObject,
                "Map1_OnScrollButton", "scroll button event");
        }

        /// <summary>
        /// Clears both help lines when the pointer leaves the board, unless a redraw or scroll has
        /// set the ignore flag.
        /// </summary>
        void Map1_OnSdMouseLeave(object sender, SelectEventArgs e)
        {
            if (mIgnoreEvents)
            {
                return;
            }

            mHelpLine1 = "";
            mHelpLine2 = "";
            UpdateHelpLines();
        }

        /// <summary>
        /// Repairs the human's selected unit after a chain of checks: there is a human player and
        /// events are not ignored, no repair has been made this turn, a unit is selected, it still
        /// has all its move points, and the player holds at least 20 trade. On OK the repair is
        /// paid for and applied, and RepairedUnit blocks a second repair until the side's next turn
        /// initialization clears it. The view then centres on the unit, and the repair button and
        /// resource labels are refreshed.
        /// </summary>
        private void repairUnit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
             PlayerItem pl = Utility.Work.mAlliances.GetHumanPlayer();
             if (mIgnoreEvents || pl == null)
            {
                return;
            }

            if (pl.RepairedUnit)
            {
                return;
            }

            SpyItem si = Utility.Work.Board.GetSelectedUnit(pl.SideValue,
                out MyTupleIntInt rc);

            if (si == null)
            {
                ResultBox.ShowError("No unit selected to repair.", null);
                return;
            }

            // A unit with fewer move points than its maximum has moved this turn. RepairUnit later
            // sets its move points to 0.
            if (si.MovePoints < si.MaxMovePoints)
            {
                ResultBox.ShowError("Unit must not have moved this turn.", null);
                return;
            }

            // 20 trade is the minimum needed to open the repair dialog; the actual price comes
            // from the dialog's cost per hit point.
            if (pl.TradeAmt < 20)
            {
                ResultBox.ShowError("Not enough money to start repairs.", null);
                return;
            }

            RepairWindow win = new RepairWindow(pl, si);
            if (win.ShowDialog() == true)
            {
                RepairUnit(si, win.CostPerHp, win.HpToRepair);
                pl.RepairedUnit = true;
                // rc holds the selected unit's row in Item1 and its column in Item2, while
                // CenterOnSquare takes the column first.
                mMasterController.CenterOnSquare(rc.Item2, rc.Item1, true, scroll1.map1);
                // With RepairedUnit now set, this call disables the repair button.
                UpdateCommandMenu(mIgnoreEvents);
                mMasterController.EstimateProdUpdateLabels();
            }
        }

        private void Map1_OnSdMouseMove(object sender, SelectEventArgs e)
        {
             WglUtility.Arg1ExceptionLogging(SdMouseMoveAction, e.SelectedObject, "Map1_OnSdMouseMove",
                "Mouse Move");
        }

        /// <summary>
        /// Moves the view by one scroll step. A SelectedObject that is not a ScrollType is ignored,
        /// and a step clamped to nothing beeps instead of scrolling. The ignore flag is held while
        /// the upper-left column and row move, the offsets are recomputed for the current size and
        /// zoom, and all squares are redrawn.
        /// </summary>
        private void OnScrollButtonAction(object arg1)
        {
            SquareDisplayBoardUc.ScrollType? stype = arg1 as SquareDisplayBoardUc.ScrollType?;
            if (stype == null)
            {
                return;
            }

            if (!OutofBoundsCheckHandler(stype.Value, out int xdir, out int ydir))
            {
                System.Console.Beep(); 
                return;
            }
            
            mIgnoreEvents = true;
            mMap1.UpperLeftPosition.CurColumn += xdir;
            mMap1.UpperLeftPosition.CurRow += ydir;

            mMap1.UpperLeftPosition.LoadOffsets(mMap1.ActualWidth, mMap1.ActualHeight,
                mMap1.HexWidth, mMap1.HexHeight, mMap1.GetHexCenterPoint, mMap1.ZoomLevel);

            WaitCursorReloadSquares();
            mIgnoreEvents = false;
        }
        
        /// <summary>
        /// Reports only whether a scroll of this type would move the view, discarding the computed
        /// steps.
        /// </summary>
        private bool OutofBoundsCheckHandler(SquareDisplayBoardUc.ScrollType aStype)
        {
            int xdir, ydir;
            return OutofBoundsCheckHandler(aStype, out xdir, out ydir);
        }

        /// <summary>
        /// Turns a scroll type into column and row steps and clamps them to the board. A single
        /// step is a fifth of the visible count plus one, and a double step is a half plus one,
        /// both truncated: with 23 visible columns a RIGHT step is 5 and an UP_RIGHT_DOUBLE step is
        /// 12. Left and up steps are negative. Returns false when both clamped steps are zero,
        /// which the caller treats as reaching the edge.
        /// </summary>
        private bool OutofBoundsCheckHandler(SquareDisplayBoardUc.ScrollType aStype, out int xdir, out int ydir)
        {
            xdir = 0;
            ydir = 0;

            double numVisibleCols = mMap1.GetNumVisibleCols();
            double numPossibleCols = mMap1.GetNumPossibleCols();
            double numVisbleRows = mMap1.GetNumVisibleRows();
            double numTotalRows = mMap1.GetNumPossibleRows();
            int diagScrollX = (int)(numVisibleCols / 5.0 + 1.0);
            int diagScrollX2 = (int)(numVisibleCols / 2.0 + 1.0);
            int diagScrollY = (int)(numVisbleRows / 5.0 + 1.0);
            int diagScrollY2 = (int)(numVisbleRows / 2.0 + 1.0);

            // Horizontal step: the DOUBLE diagonals use the half-view step, while RIGHT, LEFT and
            // the numbered diagonals use the fifth-view step. UP and DOWN leave it at 0.
            if (aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT_DOUBLE ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT_DOUBLE)
            {
                xdir = diagScrollX2;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT_DOUBLE ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT_DOUBLE)
            {
                xdir = - diagScrollX2;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.RIGHT ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT2 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT2)
            {
                xdir = diagScrollX;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.LEFT ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT2 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT2)
            {
                xdir = - diagScrollX;
            }

            // The vertical step follows the same pattern, with up moving toward smaller row
            // numbers.
            if (aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT_DOUBLE ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT_DOUBLE)
            {
                ydir = - diagScrollY2;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT_DOUBLE ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT_DOUBLE)
            {
                ydir = diagScrollY2;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.DOWN ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_LEFT2 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.DOWN_RIGHT2)
            {
                ydir = diagScrollY;
            }
            else if (aStype == SquareDisplayBoardUc.ScrollType.UP ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_LEFT2 ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT1 ||
                aStype == SquareDisplayBoardUc.ScrollType.UP_RIGHT2)
            {
                ydir = - diagScrollY;
            }

            int curCol = mMap1.UpperLeftPosition.CurColumn;
            int curRow = mMap1.UpperLeftPosition.CurRow;

            // The view may pass the top and left edges by 40 percent of a count: the visible rows
            // for rows, and the possible columns for columns. It may go no further right or down
            // than the board's column and row counts. With 20 visible rows, minRow is -8.
            int minRow = -(int)(numVisbleRows * 0.4);
            int minCol = -(int)(numPossibleCols * 0.4);
            int maxRow = mMap1.NumRows;
            int maxCol = mMap1.NumCols;

            // A step that would cross a bound is shortened to land exactly on it. At row -5 with
            // 20 visible rows, an up step of -5 would reach -10, so it becomes -3.
            if (xdir < 0 && curCol + xdir < minCol)
            {
                xdir = minCol - curCol;
            }
            else if (xdir > 0 && curCol + xdir > maxCol)
            {
                xdir = maxCol - curCol;
            }

            if (ydir < 0 && curRow + ydir < minRow)
            {
                ydir = minRow - curRow;
            }
            else if (ydir > 0 && curRow + ydir > maxRow)
            {
                ydir = maxRow - curRow;
            }

            // Both steps being zero means the view already sits on the bounds.
            if (ydir == 0 && xdir == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zooms one level in for a positive delta and one level out for a negative one; zero or
        /// null returns before anything changes. The board point under the mouse is read before
        /// zooming, but only its presence is tested. Offsets are reloaded only when the pointer is
        /// over the board, and then the zoom label and all squares are refreshed.
        /// </summary>
        private void MouseWheelAction(object arg1)
        {
            int? delta = arg1 as int?;

            System.Drawing.Point? cxy = mMap1.GetBoardPtFromMousePosition();

            if (delta > 0)
            {
                Utility.ZoomImageCpx.SetZoomLevel(
                    Utility.ZoomImageCpx.ZoomLevel + 1);
            }
            else if (delta < 0)
            {
                Utility.ZoomImageCpx.SetZoomLevel(
                    Utility.ZoomImageCpx.ZoomLevel - 1);
            }
            else
            {
                return;
            }

            zoomValue.Content = Utility.ZoomImageCpx.ZoomLevel;

            if (cxy != null)
            {
                mMap1.UpperLeftPosition.LoadOffsets(mMap1.ActualWidth, mMap1.ActualHeight,
                    mMap1.HexWidth, mMap1.HexHeight, mMap1.GetHexCenterPoint, mMap1.ZoomLevel);
            }

            WaitCursorReloadSquares();
        }

        /// <summary>
        /// Redraws after a resize, with events ignored for the duration.
        /// </summary>
        private void OnSizeChangedAction()
        {
            mIgnoreEvents = true;
            WaitCursorReloadSquares();
            mIgnoreEvents = false;
        }

        /// <summary>
        /// Shows the wait cursor during a full redraw. The finally block restores the normal cursor
        /// even when the redraw throws.
        /// </summary>
        private void WaitCursorReloadSquares()
        {

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try
            {
                mMasterController.RedrawAllSquares(scroll1.map1);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Cycles to the next map legend and redraws. The button then names the legend after that,
        /// because SetMapLegendButtonText shows what the next click will select.
        /// </summary>
        private void legendBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mMapLegend.CurrentLegend = mMapLegend.GetNextLegendType();
            SetMapLegendButtonText();
            mMasterController.RedrawAllSquares(scroll1.map1);
        }

        private void resetSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utility.mAllSettings.RestoreSettings();
        }

        /// <summary>
        /// Shows or collapses the zoom and turn labels together. Collapsed also frees their layout
        /// space.
        /// </summary>
        public void ZoomLabelVisible(bool aValue)
        {
            zoomLbl.Visibility = aValue ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            zoomValue.Visibility = aValue ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            turnLbl.Visibility = aValue ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            turnValue.Visibility = aValue ? 
                System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
