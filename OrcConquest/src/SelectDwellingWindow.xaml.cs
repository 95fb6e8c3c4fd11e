/*
 * Shows a window that lists a supplied set of dwelling squares with each one's food, industry,
 * trade and science output, followed by one summed total row, and lets the user open a town's city
 * window by picking its row. On load, BuildExistingList turns each square into a DwellingData row
 * through CreateEntryLine, and the filled list is bound to TvBox. Selecting a dwelling row stores
 * its coordinates, centers the map on it, shows CityWindow modally and writes the returned build
 * queue back to the town. It then rebuilds the same list in place and refreshes the view, with
 * mIgnoreEvents raised so the refresh's selection changes are ignored.
 */
using NLog;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace OrcConquest
{
	/// <summary>
	/// Interaction logic for SelectDwellingWindow.xaml
	/// </summary>
	public partial class SelectDwellingWindow : Window
	{
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Squares to list. The parameterless constructor leaves this empty, so only the total row
		/// appears, and that row's Row of -1 makes the selection handler return before it uses the
		/// null controller or map.
		/// </summary>
		private List<Square> mSqL;
		/// <summary>
		/// SelType, Unit, SelRow and SelCol are public results. SelRow and SelCol stay -1 until a
		/// dwelling row is picked, while SelType becomes Square on any selection change, including
		/// a click on the total row.
		/// </summary>
		public Utility.SelectionType SelType;
		public SpyItem Unit;
		public int SelRow, SelCol;
		/// <summary>
		/// This same instance is bound as ItemsSource. BuildExistingList clears and refills it
		/// instead of replacing it, so the binding stays valid. A List raises no change
		/// notifications, so the view must be refreshed explicitly.
		/// </summary>
		private List<DwellingData> mItems = new List<DwellingData>();
		private SquareDisplayBoardUc mMap1;
		private MasterController mMasterController;
		public bool mIgnoreEvents;

		public SelectDwellingWindow()
		{

			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			mSqL = new List<Square>();
			SelType = Utility.SelectionType.None;
			Unit = null;
			this.SelRow = -1;
			this.SelCol = -1;
			mMap1 = null;
			mMasterController = null;
			mIgnoreEvents = false;
		}


		public SelectDwellingWindow(List<Square> aSqL, bool aUseExisting, MasterController aMasterController
			, SquareDisplayBoardUc aMap1)
		{
			InitializeComponent();
			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

			this.mSqL = aSqL;
			SelType = Utility.SelectionType.None;
			Unit = null;
			this.titleTb.Text = "Select a Dwelling to go to it.";
			this.SelRow = -1;
			this.SelCol = -1;
			mMasterController = aMasterController;
			mMap1 = aMap1;
			mIgnoreEvents = false;

		}

		/// <summary>
		/// The rows are built before ItemsSource is assigned, so the control's first display
		/// already holds the full list.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.BuildExistingList(mItems);
			this.TvBox.ItemsSource = mItems;
		}

		/// <summary>
		/// Each square's production comes from its town's current build queue, and the four totals
		/// are summed across all squares. For example, food of 3 and -1 gives a total row showing
		/// 2, which is drawn in blue.
		/// </summary>
		private void BuildExistingList(List<DwellingData> items)
		{
			int totFoodProd = 0;
			int totIndProd = 0;
			int totTradeProd = 0;
			int totScienceProd = 0;

			//empty it
			items.Clear();

			foreach (Square sq in this.mSqL)
			{
				// A non-dwelling square is only logged; it is still processed and added below.
				if (!sq.IsDwelling())
				{
					logger.Error("SelectDwelling.BuildExistingList: Sq= R" + sq.Row  + "," + sq.Col 
						+ " is not a dwelling");
				}

				int foodprod;
				int indprod;
				int tradeprod;
				int scienceprod;
				sq.Town.CalculateProductionTotals(sq.Town.BuildQueue, out foodprod, out indprod,
					out tradeprod, out scienceprod);

				DwellingData d = CreateEntryLine(sq, foodprod, indprod, tradeprod, scienceprod, true);
				items.Add(d);

				totFoodProd += foodprod;
				totIndProd += indprod;
				totTradeProd += tradeprod;
				totScienceProd += scienceprod;
			}

			// A null square with aShowBuilds false produces the summary row, which is always
			// appended last, even when the list is empty.
			DwellingData allD = CreateEntryLine(null, totFoodProd, totIndProd, totTradeProd, totScienceProd, false);
			items.Add(allD);
		}

		/// <summary>
		/// A null square yields the total row: the title "TOTAL", a PaleGoldenrod background, the
		/// total image, Row and Col of -1, and collapsed build fields. The resource icons and the
		/// sign-based brushes are applied to every row.
		/// </summary>
		private DwellingData CreateEntryLine(Square sq, int foodprod, int indprod, int tradeprod, int scienceprod
			, bool aShowBuilds)
		{
			TownItem.TownType tt = TownItem.TownType.VILLAGE;
			string own = "Owner";
			string title = "TOTAL";
			string loc = "";
			string build = "";
			string othercount = "";
			string upgradeEst = "";
			string show = "";
			System.Windows.Media.Imaging.BitmapImage aBitmapImage = null;
			Brush aBackgr = Brushes.PaleGoldenrod;
			int row = -1;
			int col = -1;
			if (sq != null)
			{
				tt = sq.GetTownType();
				own = Utility.GetOwningSideString(sq.Owner);
				loc = "[R" + sq.Row.ToString() + ",C" + sq.Col.ToString() + "]";
				string bld = sq.Town.GetCurrentBuild(false);
				if (aShowBuilds)
				{
					// A town with no current build gets a note saying its output is converted to
					// trade.
					if (bld == "None")
					{
						bld = bld + "    (converted to trade)";
					}
					build = bld;
					int bcount = sq.Town.BuildQueue.Count;
					// This counts queued items beyond the first. A queue of 3 gives "  + 2
					// others", and a queue of 0 or 1 gives an empty string.
					othercount = bcount > 1 ? "  + " + (bcount - 1).ToString() + " others" : "";
					upgradeEst = BuildQueueCommand.CalculateFirstTurnsLeft(sq.Town.BuildQueue
						, sq.Town.IndSaved, sq.Town.GetIndProduction());
					// ShowBuilds holds the names of Visibility values, "Visible" or "Collapsed",
					// rather than a Visibility enum value.
					show = "Visible";
				}
				else
				{
					show = "Collapsed";
					build = "";
					othercount = "";
					upgradeEst = "";
				}
				aBitmapImage = sq.Town.GetTownImage(5);
				title = loc + " " + own + " Pop " + sq.GetPopulation().ToString() + " "
					+ tt.ToString() ;
				aBackgr = Brushes.Transparent;
				row = sq.Row;
				col = sq.Col;
			}
			else
			{
				show = "Collapsed";
				aBitmapImage = new System.Windows.Media.Imaging.BitmapImage(
					new System.Uri("pack://application:,,,/Images/total_50.png"));
				build = "";
				othercount = "";
				upgradeEst = "";
			}

			var goldData = new System.Windows.Media.Imaging.BitmapImage(
				new System.Uri("pack://application:,,,/Images/misc/gold_40.png"));
			var cropsData = new System.Windows.Media.Imaging.BitmapImage(
				new System.Uri("pack://application:,,,/Images/misc/crops_40.png"));
			var indData = new System.Windows.Media.Imaging.BitmapImage(
				new System.Uri("pack://application:,,,/Images/misc/ind_40.png"));
			var scienceData = new System.Windows.Media.Imaging.BitmapImage(
				new System.Uri("pack://application:,,,/Images/misc/science_40.png"));
			// Only a strictly positive value is drawn in blue, so both zero and negative output
			// are shown in red.
			Brush indBrush = ((indprod > 0) ? Brushes.Blue : Brushes.Red);
			Brush tradeBrush = ((tradeprod > 0) ? Brushes.Blue : Brushes.Red);
			Brush foodBrush = ((foodprod > 0) ? Brushes.Blue : Brushes.Red);
			Brush scienceBrush = ((scienceprod > 0) ? Brushes.Blue : Brushes.Red);

			DwellingData d = new DwellingData()
			{
				Row = row,
				Col = col,
				Backgr = aBackgr,
				Title = title,
				ImageData = aBitmapImage,
				SpyUnit = null,
				IndData = indData,
				Indf = indprod.ToString(),
				IndfBrush = indBrush,
				Foodf = foodprod.ToString(),
				FoodfBrush = foodBrush,
				CropsData = cropsData,
				Tradef = tradeprod.ToString(),
				TradefBrush = tradeBrush,
				GoldData = goldData,
				Sciencef = scienceprod.ToString(),
				SciencefBrush = scienceBrush,
				ScienceData = scienceData,
				Buildf = build,
				UpgradeEstf = upgradeEst,
				OtherCountf = othercount,
				ShowBuilds = show
			};
			return d;
		}


		private void TvBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mIgnoreEvents)
			{
				return;
			}

			DwellingData selected = TvBox.SelectedItem as DwellingData;
			this.Unit = null;
			this.SelType = Utility.SelectionType.Square;
			// The total row and an empty selection stop here, leaving SelRow and SelCol at their
			// previous values.
			if (selected == null || selected.Row < 0 || selected.Col < 0)
			{
				return;
			}
			this.SelRow = selected.Row;
			this.SelCol = selected.Col;

			Square sq = Utility.Work.Board.GetSquare(SelRow, SelCol);
			// The square is darkened while the modal city window is open and reset to 0 once
			// ShowDialog returns.
			sq.DarkenOpacity = 80;
			mMasterController.CenterOnSquare(this.SelCol, this.SelRow, true, mMap1);


			CityWindow w = new CityWindow(sq);
			w.ShowDialog();
			sq.DarkenOpacity = 0;
			List<BuildQueueCommand> newQ = w.GetBuildQueue();

			// Whatever queue the dialog returns replaces the town's queue, whether or not the user
			// changed anything.
			sq.Town.BuildQueue = newQ;
			// Production labels are re-estimated after the queue changes, and the map is centered
			// again because the dialog may have moved it.
			mMasterController.EstimateProdUpdateLabels();
			mMasterController.CenterOnSquare(this.SelCol, this.SelRow, true, mMap1);
		
			// The rows are rebuilt with the new production figures before the view is refreshed.
			BuildExistingList(mItems);
			// Refreshing the view can raise SelectionChanged. Without this flag, the refresh would
			// re-enter the handler and reopen the city window.
			this.mIgnoreEvents = true;
			var viewForList = CollectionViewSource.GetDefaultView(TvBox.ItemsSource);
			viewForList.Refresh();
			this.mIgnoreEvents = false;

		}
	}

	/// <summary>
	/// One row of the dwelling list, bound by the window's template. Its properties are plain
	/// getters and setters with no change notification, so edits appear only after the collection
	/// view is refreshed. CreateEntryLine fills every property except Atk and sets SpyUnit to null.
	/// </summary>
	public class DwellingData
	{
		private Brush _Backgr;
		private string _Title;
		private string _Atk;
		private System.Windows.Media.Imaging.BitmapImage _ImageData;
		private System.Windows.Media.Imaging.BitmapImage _GoldData;
		private System.Windows.Media.Imaging.BitmapImage _CropsData;
		private System.Windows.Media.Imaging.BitmapImage _IndData;
		private System.Windows.Media.Imaging.BitmapImage _ScienceData;
		private SpyItem _spyunit;
		private string _Indf;
		private Brush _IndfBrush;
		private string _Foodf;
		private Brush _FoodfBrush;
		private string _Tradef;
		private Brush _TradefBrush;
		private string _Sciencef;
		private Brush _SciencefBrush;
		private string _Buildf;
		private string _UpgradeEstf;
		private string _OtherCountf;
		private string _ShowBuilds;

		public int Row { get; set; }
		public int Col { get; set; }
		public Brush Backgr { get { return _Backgr; } set { _Backgr = value; } }
		public string Title { get { return _Title; } set { _Title = value; } }
		public string Atk { get { return _Atk; } set { _Atk = value; } }
		public System.Windows.Media.Imaging.BitmapImage ImageData { get { return _ImageData; } set { _ImageData = value; } }
		public System.Windows.Media.Imaging.BitmapImage GoldData { get { return _GoldData; } set { _GoldData = value; } }
		public System.Windows.Media.Imaging.BitmapImage CropsData { get { return _CropsData; } set { _CropsData = value; } }
		public System.Windows.Media.Imaging.BitmapImage IndData { get { return _IndData; } set { _IndData = value; } }
		public System.Windows.Media.Imaging.BitmapImage ScienceData { get { return _ScienceData; } set { _ScienceData = value; } }
		public SpyItem SpyUnit { get { return this._spyunit; } set { this._spyunit = value; } }
		public string Indf { get { return _Indf; } set { _Indf = value; } }
		public Brush IndfBrush { get { return _IndfBrush; } set { _IndfBrush = value; } }
		public string Foodf { get { return _Foodf; } set { _Foodf = value; } }
		public Brush FoodfBrush { get { return _FoodfBrush; } set { _FoodfBrush = value; } }
		public string Tradef { get { return _Tradef; } set { _Tradef = value; } }
		public Brush TradefBrush { get { return _TradefBrush; } set { _TradefBrush = value; } }
		public string Sciencef { get { return _Sciencef; } set { _Sciencef = value; } }
		public Brush SciencefBrush { get { return _SciencefBrush; } set { _SciencefBrush = value; } }
		public string Buildf { get { return _Buildf; } set { _Buildf = value; } }
		public string UpgradeEstf { get { return _UpgradeEstf; } set { _UpgradeEstf = value; } }
		public string OtherCountf { get { return _OtherCountf; } set { _OtherCountf = value; } }
		public string ShowBuilds { get { return _ShowBuilds; } set { _ShowBuilds = value; } }

	}
}
