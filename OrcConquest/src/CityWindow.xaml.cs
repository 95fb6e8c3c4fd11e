/*
 * Shows one town's buildings, yields and an editable production queue, all bound to the window
 * itself through DataContext. The Square constructor copies each of the town's queued commands
 * into BuildQueue, so edits here change only those copies, and GetBuildQueue returns them as a
 * list. Window_Loaded fills the labels, the yield text and the five building controls, and gives
 * each control a handler that appends an upgrade command. After every add, delete or move, turns
 * left is recalculated over the whole queue from the town's saved and per-turn industry. Add and
 * delete also refill the trade text, because that text is built from the queue.
 */
using CommonLib;
using OrcConquestLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace OrcConquest
{
    /// <summary>
    /// Interaction logic for CityWindow.xaml
    /// </summary>
    public partial class CityWindow : Window, IComponentConnector
    {
        /// <summary>
        /// The handlers index this collection with queueLb.SelectedIndex, so they rely on the list
        /// showing these items in the same order.
        /// </summary>
        public ObservableCollection<BuildQueueCommand> BuildQueue { get; set; }
        public string selectedName { get; set; }
        /// <summary>
        /// Only the Square constructor sets this to a town square; Window_Loaded and every handler
        /// read mSquare.Town.
        /// </summary>
        public Square mSquare { get; set; }


        /////////////////////////////////////////////////////////
        // CityWindow
        /////////////////////////////////////////////////////////
        public CityWindow()
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mSquare = null;
            BuildQueue = new ObservableCollection<BuildQueueCommand>();
            // Binding to the window itself lets the XAML bindings resolve against its properties,
            // such as BuildQueue.
            this.DataContext = this;
        }

        /////////////////////////////////////////////////////////
        // CityWindow
        /////////////////////////////////////////////////////////
        public CityWindow(Square aSq)
        {
            this.InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mSquare = aSq;
            BuildQueue = new ObservableCollection<BuildQueueCommand>();
            this.DataContext = this;

            // The copy constructor is used, so deleting or reordering entries here leaves the
            // town's own queue untouched.
            foreach (BuildQueueCommand cmd in mSquare.Town.BuildQueue)
            {
                BuildQueue.Add(new BuildQueueCommand(cmd));
            }
            // Turns left are computed for the entries in order, starting from saved industry plus
            // per-turn production. The same call follows every queue change, so the figures follow
            // the current order.
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());
        }

        /////////////////////////////////////////////////////////
        // Window_Loaded
        /////////////////////////////////////////////////////////
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Squares without a town show an error and close the dialog with a false result before
            // any field below is read.
            if (mSquare.GetTownType() == TownItem.TownType.NONE)
            {
                ResultBox.ShowError("This isn't a town", null);
                this.DialogResult = false;
                return;
            }

            string ownerText = Utility.GetOwningSideString(mSquare.Owner);
            cityNameLb.Content = mSquare.Town.GetSideTownDescription();
            cityName2Lb.Content = "Population " + mSquare.GetPopulation().ToString();

            int foodScore, indScore, tradeScore, scienceScore;
            // The four out scores feed the Fill methods below. The upgrade handlers later refill
            // trade from GetBaseTradeProduction instead of this score.
            mSquare.Town.GetDesirabilityScore(out foodScore, out indScore, out tradeScore, out scienceScore);

            TownItem town = mSquare.Town;

            FillFoodScore(foodScore, town);
            FillIndScore(indScore, town);
            FillTradeScore(tradeScore, town);
            FillScienceScore(scienceScore, town);

            // When CanBuildFood is false, -1 is passed instead of the upgrade cost. The other four
            // buildings follow the same pattern with their own check and handler.
            foodUc.Init("Food:", town.FoodBuilding.Level,
                town.GetTownBuildingImage(TownBuildingItem.BuildingType.FOOD, 100), foodBtn_Handler,
                town.CanBuildFood() ? town.FoodBuilding.GetUpgradeCost() : -1 );

            indUc.Init("Industry:", town.IndBuilding.Level,  
                town.GetTownBuildingImage(TownBuildingItem.BuildingType.INDUSTRY, 100), indBtn_Handler,
                town.CanBuildIndustry() ? town.IndBuilding.GetUpgradeCost() : -1 );

            tradeUc.Init("Trade:", town.TradeBuilding.Level, 
                town.GetTownBuildingImage(TownBuildingItem.BuildingType.TRADE, 100), tradeBtn_Handler,
                town.CanBuildTrade() ? town.TradeBuilding.GetUpgradeCost() : -1 );
            
            scienceUc.Init("Science:", town.ScienceBuilding.Level,
                town.GetTownBuildingImage(TownBuildingItem.BuildingType.SCIENCE, 100), scienceBtn_Handler,
                town.CanBuildScience() ? town.ScienceBuilding.GetUpgradeCost() : -1 );
            
            govUc.Init("Government:", town.GovernmentBuilding.Level,
                town.GetTownBuildingImage(TownBuildingItem.BuildingType.GOVERNMENT, 100), governmentBtn_Handler,
                town.CanBuildGovernment() ? town.GovernmentBuilding.GetUpgradeCost() : -1 );

            System.Windows.Media.Imaging.BitmapImage ti = town.GetTownImage(5);
            // The town's building rectangle is sized to 200 by 200 and placed in gc over a light
            // gray background.
            System.Windows.Shapes.Rectangle cr = town.GetTownBuildingsRect(3);
            cr.Width = 200;
            cr.Height = 200;
            gc.Children.Add(cr);
            gc.Background = System.Windows.Media.Brushes.LightGray;

            // Preselecting the first entry gives the delete and move buttons a target as soon as
            // the window opens.
            if (BuildQueue.Count > 0)
            {
                queueLb.SelectedIndex = 0;
            }

            OrcaBtn.Content = town.GetReportType(true);
            EnableButtons();
        }

        /////////////////////////////////////////////////////////
        // FillFoodScore
        /////////////////////////////////////////////////////////
        private void FillFoodScore(int food, TownItem town)
        {
            // Each Fill method clears its text block, then passes it to the town to write the
            // production text. The tooltip text comes back through the out parameter.
            foodScoreTb.Text = "";
            string tool;
            town.GetFoodProductionString(food, out tool, foodScoreTb);
            foodTool.Text = tool;
        }

        /////////////////////////////////////////////////////////
        // FillIndScore
        /////////////////////////////////////////////////////////
        private void FillIndScore(int aInd, TownItem town)
        {
            indScoreTb.Text = "";
            string tool;
            town.GetIndProductionString(aInd, out tool, indScoreTb);
            indTool.Text = tool;
        }

        /////////////////////////////////////////////////////////
        // FillTradeScore
        /////////////////////////////////////////////////////////
        private void FillTradeScore(int aTrade, TownItem town)
        {
            tradeScoreTb.Text = "";
            string tool;
            // Trade is the only yield whose text takes the queue, so add and delete refill it
            // after changing BuildQueue.
            town.GetTradeProductionString(aTrade, BuildQueue.ToList(), out tool, tradeScoreTb);
            tradeTool.Text = tool;
        }

        /////////////////////////////////////////////////////////
        // FillScienceScore
        /////////////////////////////////////////////////////////
        private void FillScienceScore(int aScience, TownItem town)
        {
            scienceScoreTb.Text = "";
            string tool;
            town.GetScienceProductionString(aScience, out tool, scienceScoreTb);
            scienceTool.Text = tool;
        }

        /////////////////////////////////////////////////////////
        // EnableButtons
        /////////////////////////////////////////////////////////
        private void EnableButtons()
        {
            TownItem town = mSquare.Town;

            OrcaBtn.Visibility = Utility.Work.IsOrcanomics ? Visibility.Visible : Visibility.Hidden;
            // Units can be queued only when the town can build one and has room for it. The
            // population button is always disabled here.
            buildUnitBtn.IsEnabled = town.CanBuildUnit() && town.HasRoomForUnit();
            buildPopBtn.IsEnabled = false;
        }

        /////////////////////////////////////////////////////////
        // GetLocation
        /////////////////////////////////////////////////////////
        private string GetLocation(Square aSquare)
        {
            // A null square gives "Unknown"; otherwise row 3, column 7 gives "R3, C7".
            if (aSquare == null)
            {
                return "Unknown";
            }

            string retVal = "R" + aSquare.Row.ToString() +
                ", C" + aSquare.Col.ToString();
            return retVal;
        }

        /////////////////////////////////////////////////////////
        // GetBuildQueue
        /////////////////////////////////////////////////////////
        public System.Collections.Generic.List<BuildQueueCommand> GetBuildQueue()
        {
            // Builds a new list holding the same command objects. Adding to or removing from the
            // returned list does not change BuildQueue, but changes to the commands themselves are
            // shared.
            System.Collections.Generic.List<BuildQueueCommand> buildQ = new System.Collections.Generic.List<BuildQueueCommand>();

            foreach (BuildQueueCommand element in BuildQueue)
            {
                buildQ.Add(element);
            }
            return buildQ;
        }

        /////////////////////////////////////////////////////////
        // scienceBtn_Handler
        /////////////////////////////////////////////////////////
        private void scienceBtn_Handler()
        {
            // Each upgrade handler follows the same steps: append the command, recalculate turns
            // left, refresh the trade text, then select the new last entry.
            BuildQueue.Add(mSquare.Town.BuildScienceBuildingCommand());
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // governmentBtn_Handler
        /////////////////////////////////////////////////////////
        private void governmentBtn_Handler()
        {
            BuildQueue.Add(mSquare.Town.BuildGovernmentBuildingCommand());
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // tradeBtn_Handler
        /////////////////////////////////////////////////////////
        private void tradeBtn_Handler()
        {
            BuildQueue.Add(mSquare.Town.BuildTradeBuildingCommand());
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // indBtn_Handler
        /////////////////////////////////////////////////////////
        private void indBtn_Handler()
        {
            BuildQueue.Add(mSquare.Town.BuildIndustryBuildingCommand());
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // foodBtn_Handler
        /////////////////////////////////////////////////////////
        private void foodBtn_Handler()
        {
            BuildQueue.Add(mSquare.Town.BuildFoodBuildingCommand());
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // delBtn_Click
        /////////////////////////////////////////////////////////
        private void delBtn_Click(object sender, RoutedEventArgs e)
        {
            // The selected index comes from queueLb and is used directly as the BuildQueue
            // position.
            int selectedIdx = queueLb.SelectedIndex;

            if (selectedIdx < 0)
            {
                ResultBox.ShowWarning("Nothing is selected.", null);
                return;
            }

            // BuildQueue notifies the bound list, so by the time GetNewSelectedIndex runs,
            // queueLb.Items already has one item fewer.
            BuildQueue.RemoveAt(selectedIdx);
            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());
            // With three items, deleting index 2 leaves two items; 2 is then out of range, so
            // index 1 is selected. Deleting index 0 keeps index 0, which now holds the item below
            // it. Deleting the last remaining item gives -1.
            queueLb.SelectedIndex = GetNewSelectedIndex(selectedIdx);
            
            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
        }

        /////////////////////////////////////////////////////////
        // GetNewSelectedIndex
        /////////////////////////////////////////////////////////
        private int GetNewSelectedIndex(int aCurIdx)
        {
            // With an empty list, -1 leaves nothing selected.
            if (queueLb.Items.Count < 1)
            {
                return -1;      // None
            }

            // An index past the end clamps to the last item; a negative index also falls here.
            if (aCurIdx < 0 || aCurIdx >= queueLb.Items.Count)
            {
                return queueLb.Items.Count - 1;
            }
            return aCurIdx;
        }

        /////////////////////////////////////////////////////////
        // upBtn_Click
        /////////////////////////////////////////////////////////
        private void upBtn_Click(object sender, RoutedEventArgs e)
        {
            int selectedIdx = queueLb.SelectedIndex;

            if (selectedIdx < 0)
            {
                ResultBox.ShowWarning("Nothing is selected.", null);
                return;
            }
            // The top entry cannot move up, so this returns without a warning.
            if (selectedIdx == 0)
            {
                return;
            }

            // The move is a remove and then an insert one place earlier: selecting C in [A, B, C]
            // gives [A, C, B], and the selection follows C to index 1.
            BuildQueueCommand buildCommand = BuildQueue[selectedIdx];

            BuildQueue.RemoveAt(selectedIdx);
            BuildQueue.Insert(selectedIdx - 1, buildCommand);

            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());
            queueLb.SelectedIndex = selectedIdx - 1;
        }

        /////////////////////////////////////////////////////////
        // downBtn_Click
        /////////////////////////////////////////////////////////
        private void downBtn_Click(object sender, RoutedEventArgs e)
        {
            int selectedIdx = queueLb.SelectedIndex;

            if (selectedIdx < 0)
            {
                ResultBox.ShowWarning("Nothing is selected.", null);
                return;
            }
            // The last entry cannot move down; the check is made against BuildQueue.Count.
            if (selectedIdx >= BuildQueue.Count - 1)
            {
                return;
            }

            BuildQueueCommand buildCommand = BuildQueue[selectedIdx];

            BuildQueue.RemoveAt(selectedIdx);
            BuildQueue.Insert(selectedIdx + 1, buildCommand);

            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());
            queueLb.SelectedIndex = selectedIdx + 1;
        }

        /////////////////////////////////////////////////////////
        // buildUnitBtn_Click
        /////////////////////////////////////////////////////////
        private void buildUnitBtn_Click(object sender, RoutedEventArgs e)
        {
            PlayerItem po = Utility.Work.mAlliances.GetHumanPlayer();
            // With no human player, the click does nothing.
            if (po == null)
            {
                return;
            }
            // A MaxUnits of zero or less means no cap is applied. Otherwise the click stops once
            // CurUnits reaches the cap.
            if (po.MaxUnits > 0 && po.CurUnits >= po.MaxUnits)
            {
                ResultBox.ShowError("You have reached the max of " + po.MaxUnits.ToString() + " and cannot\r\nbuild any more until enough are destroyed.", null);
                return;
            }

            SelectUnitWindow suw = new SelectUnitWindow(mSquare, SelectUnitWindow.UseType.UNITS);
            bool? result = suw.ShowDialog();

            // Proceeds only when the dialog returned true and the user picked a unit. A null or
            // false result counts as no selection.
            if ((result.GetValueOrDefault() ? suw.SelType : Utility.SelectionType.None) != Utility.SelectionType.Spy)
            {
                return;
            }

            // Execution reaches here only when the dialog returned true with SelType Spy; suw.Unit
            // supplies the unit type.
            Utility.Side unSide = po.SideValue;
            string title = "Build " + SpyItem.SideTypeToString(unSide, suw.Unit.UnType);
            int cost = TownItem.GetUnitCost(suw.Unit.UnType);
            // The unit's cost is passed for both cost arguments of the new command.
            BuildQueue.Add(new BuildQueueCommand(title, cost, cost));

            BuildQueueCommand.CalculateTurnsLeft(BuildQueue.ToList(), mSquare.Town.IndSaved, mSquare.Town.GetIndProduction());

            int tradeScore = mSquare.Town.GetBaseTradeProduction();
            FillTradeScore(tradeScore, mSquare.Town);
            queueLb.SelectedIndex = BuildQueue.Count - 1;
        }

        /////////////////////////////////////////////////////////
        // OrcaBtn_Click
        /////////////////////////////////////////////////////////
        private void OrcaBtn_Click(object sender, RoutedEventArgs e)
        {
            // The report window is modal, centred on screen and built from this town.
            OrcaReportWindow orw = new OrcaReportWindow(mSquare.Town) { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            orw.ShowDialog();
        }

    }
}
