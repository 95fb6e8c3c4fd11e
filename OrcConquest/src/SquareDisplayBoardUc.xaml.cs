/*
 * A WPF user control that keeps a list of the hexes laid out on screen, draws their terrain and
 * units onto the canvas gc, and maps mouse positions to board rows and columns. Each Gc_ handler
 * passes its work to WglUtility.Arg1ExceptionLogging, whose action method unpacks the argument and
 * raises one of this control's own events. The two button-up actions share the Utility.Busy gate,
 * so a click that arrives while the gate is timed busy is dropped. Hex size, zoom and hex centres
 * come from the shared Utility.ZoomImageCpx, and the board size comes from Utility.Work.Board.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using HexLib;
using System.Windows.Media;
using OrcConquestLib;
using System.Xml.Linq;
using WpfGameLib;
using NLog;
using CommonLib;
using Utility = OrcConquestLib.Utility;

namespace OrcConquest
{
	public partial class SquareDisplayBoardUc : UserControl
	{
		#region Variables
		/// <summary>
		/// The control re-raises canvas input through these events. Move, wheel, leave and size
		/// events carry a SelectEventArgs, while the button-up events pass the click point relative
		/// to this control and the control itself.
		/// </summary>
		public delegate void MouseMoveHandler(object sender, SelectEventArgs e);
		public event MouseMoveHandler? OnSdMouseMove = null;
		public delegate void MouseWheelHandler(object sender, SelectEventArgs e);
		public event MouseWheelHandler? OnSdMouseWheel = null;
		public delegate void LeftButtonUpHandler(Point? aWinPoint, SquareDisplayBoardUc aUc);
		public event LeftButtonUpHandler? OnLeftButtonUp = null;
		public delegate void RightButtonUpHandler(Point? aWinPoint, SquareDisplayBoardUc aUc);
		public event RightButtonUpHandler? OnRightButtonUp = null;
		public delegate void MouseLeaveHandler(object sender, SelectEventArgs e);
		public event MouseLeaveHandler? OnSdMouseLeave = null;
		public delegate void SizeChangeHandler(object sender, SelectEventArgs e);
		public event SizeChangeHandler? OnSizeChanged = null;

		/// <summary>
		/// Set by the owner; UpdCombatWindow invokes it with mAirBurstSupport and does nothing
		/// while it is null.
		/// </summary>
		public Action<AirBurstSupport?>? mUpdateCombatWindow = null;
		private Action<object>? mHandleWaitState = null;
		/// <summary>
		/// The hexes currently laid out on screen. Lookups by row and column search this list
		/// linearly, and mouse hit testing checks only these hexes.
		/// </summary>
		List<CoordHex> mHexesOnScreen;
		public AirBurstSupport? mAirBurstSupport = null;
		static private Logger logger = LogManager.GetCurrentClassLogger();
		BrushHolder mBrushHolder = null;
		#endregion Variables
		public SquareDisplayBoardUc()
		{
			this.InitializeComponent();

			mHexesOnScreen = new List<CoordHex>();
			// Clears the shared busy state, under this control's name, that the button-up actions
			// later test and set.
			Utility.Busy.ClearBusy("SquareDisplayBoardUc");

			// Only these four canvas events are subscribed here.
			this.gc.MouseLeave += Gc_MouseLeave;
			this.gc.MouseMove += Gc_MouseMove;
			this.gc.MouseLeftButtonUp += Gc_MouseLeftButtonUp;
			this.gc.MouseRightButtonUp += Gc_MouseRightButtonUp;
		}
		/// <summary>
		/// aNumCols and aNumRows are not stored, because the board size is read from
		/// Utility.Work.Board. UpperLeftPosition is created here, and GetScreenXY reads its
		/// offsets, so Init must run before any screen coordinates are computed.
		/// </summary>
		public void Init(Action<object> aHandleWaitState, int aNumCols, int aNumRows, AirBurstSupport? aAirburstSupport, BrushHolder aBrushHolder)
		{
			mHandleWaitState = aHandleWaitState;
			mAirBurstSupport = aAirburstSupport;
			mBrushHolder = aBrushHolder;

			UpperLeftPosition = new UpperLeft();
		}
		#region Properties
		/// <summary>
		/// Reads through to the shared zoom helper and reports 1 while that helper has not been
		/// created.
		/// </summary>
		public int ZoomLevel
		{
			get
			{
				if (Utility.ZoomImageCpx == null)
					return 1;
				return Utility.ZoomImageCpx.ZoomLevel;
			}
			set
			{
				Utility.ZoomImageCpx.SetZoomLevel(value);
			}
		}
		public int NumCols
		{
			get { return Utility.Work.Board.GetNumCols(); }
		}
		public int NumRows
		{
			get { return Utility.Work.Board.GetNumRows(); }
		}
		public double NumVisibleRows
		{
			get { return this.GetNumVisibleRows(); }
		}
		public double NumVisibleCols
		{
			get { return this.GetNumVisibleCols(); }
		}
		public UpperLeft? UpperLeftPosition
		{ get; set; }
		/// <summary>
		/// Reports 0 until the shared zoom helper exists.
		/// </summary>
		public double HexWidth
		{
			get 
			{ 
				if(Utility.ZoomImageCpx == null)
					return 0;
				return Utility.ZoomImageCpx.HexWidth;
			}
		}
		public double HexHeight
		{
			get 
			{
				if (Utility.ZoomImageCpx == null)
					return 0;
				return Utility.ZoomImageCpx.HexHeight;
			}
		}
		public Brush? BackgroundBrush
		{
			get { return this.BackgroundLbl.Background; }
			set { this.BackgroundLbl.Background = value; }
		}
		#endregion Properties
		#region Board Drawing
		public CoordHex? GetHexOnScreen(int aRow, int aCol)
		{
			return mHexesOnScreen.Find(x => x.Row == aRow && x.Col == aCol);
		}
		/// <summary>
		/// Replaces the whole on-screen set with the items of the given list and always returns
		/// true.
		/// </summary>
		public bool LoadHexes(List<CoordHex> aHexes)
		{
			mHexesOnScreen.Clear();
			mHexesOnScreen.AddRange(aHexes);
			return true;
		}
		/// <summary>
		/// Inserting at the found index pushes the old hex to index + 1, which is then removed, so
		/// the new hex keeps the old one's place in drawing order. For example, old hex at 3: the
		/// new hex is inserted at 3, the old one moves to 4, and RemoveAt(4) drops it. Only the
		/// first match is replaced, and an unknown row and column changes nothing.
		/// </summary>
		public void ReplaceHex(CoordHex aHex)
		{
			int index = mHexesOnScreen.FindIndex(x => x.Row == aHex.Row && x.Col == aHex.Col);
			if (index < 0)
				return;
			mHexesOnScreen.Insert(index, aHex);
			mHexesOnScreen.RemoveAt(index + 1);
		}
		/// <summary>
		/// When aClear is false, the new shapes are added on top of whatever the canvas already
		/// holds.
		/// </summary>
		public void DrawAllHexes(bool aClear)
		{
			if (aClear)
				gc.Children.Clear();

			foreach (CoordHex ch in mHexesOnScreen)
			{
				ch.DrawTheHex(gc);
			}
		}
		/// <summary>
		/// Terrain and units share gc, so passing true here also wipes the terrain and leaves only
		/// units.
		/// </summary>
		public void DrawAllUnits(bool aClear)
		{
			if (aClear)
				gc.Children.Clear();

			foreach (CoordHex ch in mHexesOnScreen)
			{
				ch.DrawTheUnits(gc);
			}
		}
		/// <summary>
		/// An unknown row and column does nothing. When aClear is true, only this hex's image
		/// shapes are removed before terrain and then units are redrawn, so the neighbouring hexes
		/// stay drawn.
		/// </summary>
		public void DrawOne(int aRow, int aCol, bool aClear)
		{
			CoordHex? ch = mHexesOnScreen.Find(x => x.Row == aRow && x.Col == aCol);
			if (ch == null)
				return;
			if (aClear)
			{
				Utility.RemoveChildren(gc, ch.Images.Select(x => x.Sh));
			}
			ch.DrawTheHex(gc);
			ch.DrawTheUnits(gc);
		}
		public void ClearCanvas()
		{
			gc.Children.Clear();
		}
		public void RemoveImage(string aTagName)
		{
			Image? image = this.gc.FindImage(aTagName, true);
			if (image != null)
				this.gc.RemoveImage(image);
		}
		/// <summary>
		/// Returns the column as X and the row as Y, or null when the pointer is over no listed
		/// hex.
		/// </summary>
		internal System.Drawing.Point? GetBoardPtFromMousePosition()
		{
			Point tmpLocation = GetMousePosition();

			SelectedCoordHex? sch = GetSelectedHexFromMousePos(tmpLocation);
			if (sch != null)
			{
				return new System.Drawing.Point(sch.Hex.Col, sch.Hex.Row);
			}
			return null;
		}
		/// <summary>
		/// Get the mouse position relative to the board canvas
		/// </summary>
		/// <returns></returns>
		public Point GetMousePosition()
		{
			System.Windows.Point pt = Mouse.GetPosition(gc);
			return pt;
		}
		/// <summary>
		/// Get the X and Y position in screen coordinates from Row and Col
		/// Only cares about Upper Left offset because the center of hexes 
		/// are already offset by half the hexwidth and height
		/// </summary>
		/// <param name="aRow"></param>
		/// <param name="aCol"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void GetScreenXY(int aRow, int aCol, out int x, out int y)
		{
			// CalcXyCenter already gives the hex centre, so only the scroll offset is added. The
			// cast to int drops fractional pixels.
			Utility.ZoomImageCpx.CalcXyCenter(aRow, aCol, out var xloc, out var yloc);
			x = (int)xloc + UpperLeftPosition.PixelXOffset;
			y = (int)yloc + UpperLeftPosition.PixelYOffset;
		}
		/// <summary>
		/// Invoke the update action
		/// </summary>
		internal void UpdCombatWindow()
		{
			mUpdateCombatWindow?.Invoke(mAirBurstSupport);
		}
		/// <summary>
		/// Get the point to show Combat Result at
		/// </summary>
		/// <param name="aRow"></param>
		/// <param name="aCol"></param>
		/// <returns></returns>
		public Point GetHexCenterPoint(int aRow, int aCol)
		{
			int retx, rety;
			GetScreenXY(aRow, aCol, out retx, out rety);
			return new Point(retx, rety);
		}
		/// <summary>
		/// Gives the fractional number of columns that fit the control's width, capped at the
		/// board's column count, and 0 before layout. Example: width 800 with hex width 64 gives
		/// 12.5, but a 10-column board returns 10.
		/// </summary>
		public double GetNumVisibleCols()
		{
			if (this.ActualWidth == 0 || Utility.ZoomImageCpx == null)
				return 0;
			double numCols = this.ActualWidth / Utility.ZoomImageCpx.HexWidth;
			if (numCols > Utility.Work.Board.GetNumCols())
				return Utility.Work.Board.GetNumCols();
			return numCols;
		}
		/// <summary>
		/// Same as GetNumVisibleCols but without the cap, so the result can exceed the board's
		/// column count.
		/// </summary>
		public double GetNumPossibleCols()
		{
			if (this.ActualWidth == 0 || Utility.ZoomImageCpx == null)
				return 0;
			return this.ActualWidth / Utility.ZoomImageCpx.HexWidth;
		}
		/// <summary>
		/// Same calculation as the column version, using height and HexHeight, and capped at the
		/// board's row count.
		/// </summary>
		public double GetNumVisibleRows()
		{
			if (this.ActualHeight == 0 || Utility.ZoomImageCpx == null)
				return 0;
			double numRows = this.ActualHeight / Utility.ZoomImageCpx.HexHeight;
			if (numRows > Utility.Work.Board.GetNumRows())
				return Utility.Work.Board.GetNumRows();
			return numRows;
		}
		public double GetNumPossibleRows()
		{
			if (this.ActualHeight == 0 || Utility.ZoomImageCpx == null)
				return 0;
			return this.ActualHeight / Utility.ZoomImageCpx.HexHeight;
		}
		private void gc_Loaded(object sender, RoutedEventArgs e)
		{
			if (!Utility.InDesignerMode)
			{
				// Starts at zoom level 5 once the canvas loads. This is skipped in designer mode.
				Utility.ZoomImageCpx.SetZoomLevel(5);
			}
		}
		private void Gc_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			WglUtility.Arg1ExceptionLogging(MouseWheelAction, e, "Gc_MouseWheel", "Mouse Wheel");
		}
		private void MouseWheelAction(object arg1)
		{
			MouseWheelEventArgs e = (MouseWheelEventArgs)arg1;
			// The wheel delta becomes the SelectedObject of the event.
			this.OnSdMouseWheel?.Invoke(this, new SelectEventArgs(e.Delta));
		}
		private void Gc_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			WglUtility.Arg1ExceptionLogging(SizeChangeAction, e, "Gc_SizeChanged", "Size Changed");
		}
		private void SizeChangeAction(object arg1)
		{
			SizeChangedEventArgs e = (SizeChangedEventArgs)arg1;
			// Size changes carry no payload.
			this.OnSizeChanged?.Invoke(this, new SelectEventArgs(null));
		}
		private void Gc_MouseLeave(object sender, MouseEventArgs e)
		{
			WglUtility.Arg1ExceptionLogging(MouseLeaveAction, e, "Gc_MouseLeave", "Mouse Leave");
		}
		private void MouseLeaveAction(object arg1)
		{
			MouseEventArgs e = (MouseEventArgs)arg1;
			this.OnSdMouseLeave?.Invoke(this, new SelectEventArgs(null));
		}
		private void Gc_MouseMove(object sender, MouseEventArgs e)
		{
			// Only the position relative to this control is passed on, boxed as object.
			WglUtility.Arg1ExceptionLogging(MouseMoveAction, e.GetPosition(this), "Gc_MouseMove", "Mouse Move");
		}
		private void MouseMoveAction(object arg1)
		{
			// A non-Point argument unboxes to null and shows an error instead of raising the
			// event.
			Point? pt = arg1 as Point?;
			if (pt == null)
			{
				ResultBox.ShowError("MouseMoveAction: null argument");
				return;
			}
			// First find the hex being moused over
			SelectedCoordHex? sch = GetSelectedHexFromMousePos(pt);
			SpyItem? spyItem = null;
			System.Drawing.Point? boardPt = null;
			if (sch != null)
			{
				boardPt = new System.Drawing.Point(sch.Hex.Col, sch.Hex.Row);
				// The square is asked for a unit only when the hit is on a shape rather than bare
				// terrain. The unit is matched by the name of the hit shape's image.
				if (sch.SelType == SelectedCoordHex.SelectType.SHAPE)
				{
					var sqr = Utility.Work.Board.GetSquare(sch.Hex.Row, sch.Hex.Col);
					if (sqr != null)
					{
						spyItem = sqr.GetUnitByImageName(sch.Rect.Name);
					}
				}
			}
			// Raised even over empty space, with both fields null, so listeners always receive the
			// current hover state.
			this.OnSdMouseMove?.Invoke(this, new SelectEventArgs(new CoordUnitCombo(boardPt, spyItem)));
		}
		private void Gc_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			WglUtility.Arg1ExceptionLogging(RightButtonUpAction, e, "Gc_MouseRightButtonUp", "Right Mouse Click");
		}
		private void RightButtonUpAction(object arg1)
		{
			MouseButtonEventArgs e = (MouseButtonEventArgs)arg1;
			Point? winPoint = e.GetPosition(this);
			logger.Info("RightButtonUpAction: start, Busy=" + Utility.Busy.MsString());
			e.Handled = true;   // Tunneling event, prevent displayboardmouseup from firing
			// A right click is dropped while the gate is timed busy. Otherwise the gate is set
			// with 2200, compared with 2100 for left clicks, before the event is raised.
			if (Utility.Busy.IsTimedBusy("RightButtonUpAction"))
			{
				return;
			}
			Utility.Busy.SetBusy("RightButtonUpAction", 2200);
			this.OnRightButtonUp?.Invoke(winPoint, this);
		}
		private void Gc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			WglUtility.Arg1ExceptionLogging(LeftButtonUpAction, e, "Gc_MouseLeftButtonUp", "Left Mouse Click");
		}
		private void LeftButtonUpAction(object arg1)
		{
			MouseButtonEventArgs e = (MouseButtonEventArgs)arg1;
			Point? winPoint = e.GetPosition(this);
			logger.Info("LeftButtonUpAction: Now=" + DateTime.Now.ToString() + ", e.TimeStamp=" + e.Timestamp.ToString() + ", winPoint=" + winPoint + ", Handled=" + e.Handled.ToString());
			e.Handled = true;   // Tunneling event, prevent displayboardmouseup from firing
			// A left click arriving while the shared gate is still timed busy, including busy from
			// a right click, is ignored.
			if (Utility.Busy.IsTimedBusy("LeftButtonUpAction"))
			{
				return;
			}
			Utility.Busy.SetBusy("LeftButtonUpAction", 2100);
			this.OnLeftButtonUp?.Invoke(winPoint, this);
		}
		/// <summary>
		/// A null point gives null. Otherwise only the hexes in mHexesOnScreen are hit tested.
		/// </summary>
		public SelectedCoordHex? GetSelectedHexFromMousePos(Point? winPoint)
		{
			if (winPoint == null)
				return null;

			Point pt = (Point)winPoint;
			return CoordHex.GetHexFromList(this.mHexesOnScreen, pt);
		}
		public void DrawLegend(MapLegend? aMapLegend)
		{
			// Nothing is drawn when there is no legend or the legend type is NoLegend.
			if (aMapLegend == null || aMapLegend.CurrentLegend == MapLegend.LegendType.NoLegend)
				return;

			// The legend is set for the current zoom first, because its Height is used next to
			// place it 40 above the control's bottom edge, with 40 as the other offset.
			int zoomLevel = Utility.ZoomImageCpx.ZoomLevel;
			aMapLegend.SetLegend(zoomLevel);

			aMapLegend.AddToCanvas(this.gc, 40, (int)(this.ActualHeight - aMapLegend.Height - 40));
		}
		/// <summary>
		/// Lists NONE plus up, down, left, right and the four corner directions. Each corner has 1,
		/// 2 and DOUBLE variants, and every value is numbered explicitly.
		/// </summary>
		public enum ScrollType
		{
			NONE = 0,
			UP_LEFT_DOUBLE = 1,
			UP_LEFT1 = 2,
			UP_LEFT2 = 3,
			UP = 4,
			UP_RIGHT1 = 5,
			UP_RIGHT2 = 6,
			UP_RIGHT_DOUBLE = 7,
			LEFT = 8,
			RIGHT = 9,
			DOWN_LEFT1 = 10,
			DOWN_LEFT2 = 11,
			DOWN_LEFT_DOUBLE = 12,
			DOWN = 13,
			DOWN_RIGHT1 = 14,
			DOWN_RIGHT2 = 15,
			DOWN_RIGHT_DOUBLE = 16
		};
		#endregion
	}
	/// <summary>
	/// Payload of OnSdMouseMove: the hovered board point (X is the column, Y is the row) and the
	/// unit under the pointer. Either may be null.
	/// </summary>
	public class CoordUnitCombo
	{
		public System.Drawing.Point? SelectedPoint { get; set; }
		public SpyItem? Unit { get; set; }
		public CoordUnitCombo(System.Drawing.Point? selectedPoint, SpyItem? spyItem)
		{
			this.SelectedPoint = selectedPoint;
			this.Unit = spyItem;
		}
	}
	/// <summary>
	/// Carries an untyped payload that depends on the event: a CoordUnitCombo for moves, the wheel
	/// delta for wheel events, or null.
	/// </summary>
	public class SelectEventArgs : EventArgs
	{
		public SelectEventArgs(object aSelectedObject)
		{
			SelectedObject = aSelectedObject;
		}
		public Object? SelectedObject { get; set; }
	}
}
