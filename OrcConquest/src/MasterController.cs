using CommonLib;
using HexLib;
using HexPathLib;
using NLog;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using WpfGameLib;
using Utility = OrcConquestLib.Utility;

namespace OrcConquest
{
    /// <summary>
    /// The map controller. It turns clicks on the board into selections, moves, attacks and the
    /// dwelling and facility windows, draws the board, and reports the human player's stocks to
    /// the production labels.
    /// </summary>
    public class MasterController
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// How long one hex of a move takes on screen.
        /// </summary>
        private const int MoveStepMs = 300;

        public MapLegend mMapLegend;
        public SpyItem mSelectedUnit;
        public Square mSelectedSquare;

        private Action<object> mHandleWaitState;
        private AirBurstSupport mAirBurstSupport;
        private BrushHolder mBrushHolder;
        private Action<int, int, int, int, int, int, TechDefItem> mUpdateProdLabel;
        private Action<Square, SpyItem> mSetHelpLines;

        public MasterController()
        {
            mMapLegend = null;
            mSelectedUnit = null;
            mSelectedSquare = null;
        }

        public void Init(Action<object> aHandleWaitState, AirBurstSupport aAirBurstSupport, BrushHolder aBrushHolder,
            MapLegend aMapLegend, Action<int, int, int, int, int, int, TechDefItem> aUpdateProdLabel,
            Action<Square, SpyItem> aSetHelpLines)
        {
            mHandleWaitState = aHandleWaitState;
            mAirBurstSupport = aAirBurstSupport;
            mBrushHolder = aBrushHolder;
            mMapLegend = aMapLegend;
            mUpdateProdLabel = aUpdateProdLabel;
            mSetHelpLines = aSetHelpLines;
        }

        #region Mouse
        /// <summary>
        /// Left click: the map centres on the hex. A unit of the player's that was hit is selected;
        /// with no unit hit, a hex holding more than one thing brings up the selection window. The
        /// player's dwelling opens its production window, an Orcanomics facility its own window, and
        /// a worker in Orcanomics is first offered the facilities it can build there. Anything the
        /// player does not own gives an error.
        /// </summary>
        public void LeftButtonUpAction(Point? aWinPoint, SquareDisplayBoardUc aUc)
        {
            SelectedCoordHex sch = aUc.GetSelectedHexFromMousePos(aWinPoint);
            PlayerItem human = Utility.Work.mAlliances.GetHumanPlayer();
            if (sch == null || human == null)
            {
                return;
            }
            Square sq = Utility.Work.Board.GetSquare(sch.Hex.Row, sch.Hex.Col);
            if (sq == null)
            {
                return;
            }
            CenterOnSquare(sq.Col, sq.Row, true, aUc);

            SpyItem unit = null;
            if (sch.SelType == SelectedCoordHex.SelectType.SHAPE)
            {
                unit = sq.GetUnitByImageName(sch.Rect.Name);
            }
            mSetHelpLines(sq, unit);

            int unitCount = sq.Spies.GetCount();
            if (unitCount < 1 && !sq.IsDwelling())
            {
                return;
            }
            // The units decide who holds the hex; an empty dwelling goes by its owner.
            Utility.Side holder = (unitCount > 0) ? sq.Spies[0].SideValue : sq.Owner;
            if (holder != human.SideValue)
            {
                ResultBox.ShowError("You don't own that.");
                return;
            }

            if (unit == null && unitCount == 1 && !sq.IsDwelling())
            {
                unit = sq.Spies[0];
            }
            else if (unit == null && unitCount > 0)
            {
                SelectUnitWindow w = new SelectUnitWindow(sq, SelectUnitWindow.UseType.SELECT);
                if (w.ShowDialog() != true)
                {
                    return;
                }
                // No unit means the dwelling's row was picked.
                unit = w.Unit;
            }

            if (unit is OrcanomicUnitItem facility)
            {
                new OrcaUnitWindow(sq, facility).ShowDialog();
            }
            else if (unit != null)
            {
                // A worker that builds is done; closing the facility list selects it to move.
                if (unit.UnType != SpyItem.UnitType.WORKER || !Utility.Work.IsOrcanomics || !BuildFacility(sq, human.SideValue))
                {
                    SelectUnit(sq, unit);
                }
            }
            else
            {
                CityWindow w = new CityWindow(sq);
                w.ShowDialog();
                sq.Town.BuildQueue = w.GetBuildQueue();
                EstimateProdUpdateLabels();
            }
            RedrawAllSquares(aUc);
        }

        /// <summary>
        /// Right click with a unit selected: on an enemy hex next to the unit it declares an attack,
        /// which End Turn resolves (the same hex again takes it back); anywhere else the unit moves
        /// as far along the path as its movement allows.
        /// </summary>
        public void RightButtonUpAction(Point? aWinPoint, SquareDisplayBoardUc aUc)
        {
            SelectedCoordHex sch = aUc.GetSelectedHexFromMousePos(aWinPoint);
            if (sch == null || mSelectedUnit == null || mSelectedSquare == null)
            {
                return;
            }
            GameBoard board = Utility.Work.Board;
            Square destSq = board.GetSquare(sch.Hex.Row, sch.Hex.Col);
            if (destSq == null || destSq == mSelectedSquare)
            {
                return;
            }

            Utility.Side side = mSelectedUnit.SideValue;
            if (destSq.HasEnemyForce(side) && Utility.GetAdjacentHexes(mSelectedSquare.Row, mSelectedSquare.Col).Contains(destSq))
            {
                DeclareAttack(destSq);
                RedrawAllSquares(aUc);
                return;
            }

            // Enemies on the way block the path; one on the clicked hex only stops the unit short
            // of it.
            Square endSq = null;
            List<Node> path = null;
            if (board.SetPathToLocation(mSelectedSquare.Row, mSelectedSquare.Col, destSq.Row, destSq.Col, side, false, destSq))
            {
                endSq = board.LocationAlongPath(mSelectedUnit, mSelectedSquare, destSq, out path);
            }
            if (endSq == null || path.Count < 2)
            {
                // Finding the path cleared the reachable hexes, so they are marked again.
                SelectUnit(mSelectedSquare, mSelectedUnit);
                RedrawAllSquares(aUc);
                ResultBox.ShowError("This unit can't move toward there this turn.");
                return;
            }

            // An attack declared from the hex the unit leaves is given up.
            board.AttacksThisTurnL.RemoveAttackerByUnitId(mSelectedUnit.IdValue);
            Utility.SoundManager.StartSound(GetInfantryMoveSound());
            MoveUnitToDestRC(0, mSelectedSquare, mSelectedUnit, path, new WaitStateQueue(), aUc);
        }

        /// <summary>
        /// Marks aUnit as the selected one and gives every hex it can reach this turn a path, which
        /// the redraw highlights.
        /// </summary>
        private void SelectUnit(Square aSq, SpyItem aUnit)
        {
            // Only one unit holds the selection; the marks units get from moving are left alone.
            if (mSelectedUnit != null && mSelectedUnit.Specialty == SpyItem.MissionType.ORDER)
            {
                mSelectedUnit.Specialty = SpyItem.MissionType.NONE;
            }
            mSelectedUnit = aUnit;
            mSelectedSquare = aSq;
            aUnit.Specialty = SpyItem.MissionType.ORDER;
            Utility.Work.Board.SetPathsToDistance(aSq.Row, aSq.Col, aUnit.MovePoints, aUnit.SideValue, false, null);
        }

        /// <summary>
        /// Declares the selected unit's attack on aDefSq, as the computer's CompSetupAttacks does
        /// for its units. The attack needs the movement the yellow indicator stands for.
        /// </summary>
        private void DeclareAttack(Square aDefSq)
        {
            if (mSelectedUnit.GetHexShaderType() != SpyItem.HexShaderType.ATTACK)
            {
                ResultBox.ShowError("This unit has too little movement left to attack.");
                return;
            }
            BattleList attacks = Utility.Work.Board.AttacksThisTurnL;
            // A new target replaces the unit's old one; UpdateAttack takes back an attack on the
            // same target.
            BattleItem battle = attacks.GetByDefenderSquare(aDefSq);
            if (battle == null || !battle.HasAttackerId(mSelectedUnit.IdValue))
            {
                attacks.RemoveAttackerByUnitId(mSelectedUnit.IdValue);
            }
            attacks.UpdateAttack(mSelectedSquare, aDefSq, mSelectedUnit);
        }

        /// <summary>
        /// Offers the facilities a worker can build on aSq and builds the one chosen, paying its
        /// cost in trade; a Bread Factory or Sawmill needs its tech complete. False when nothing
        /// was built: the list was closed without a choice, or the player was told why not.
        /// </summary>
        private bool BuildFacility(Square aSq, Utility.Side aSide)
        {
            SelectUnitWindow w = new SelectUnitWindow(aSq, SelectUnitWindow.UseType.BUILDINGS);
            OrcanomicUnitItem choice = (w.ShowDialog() == true) ? w.Unit as OrcanomicUnitItem : null;
            if (choice == null)
            {
                return false;
            }
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aSide);
            int cost = OrcanomicUnitItem.GetUnitCost(choice.SubTypeValue);
            TechDefItem.TechType tech = (choice.SubTypeValue == OrcanomicUnitItem.UnitSubType.FAC_BREAD)
                ? TechDefItem.TechType.FACTORY_BREAD
                : (choice.SubTypeValue == OrcanomicUnitItem.UnitSubType.FAC_LUMBER)
                    ? TechDefItem.TechType.FACTORY_LUMBER : TechDefItem.TechType.INVALID;
            string why = !player.IsTechComplete(tech, Utility.Work.TechDefs)
                ? "Research \"" + Utility.Work.TechDefs.GetTechType(tech).DescValue + "\" first."
                : (player.TradeAmt < cost) ? "Not enough money to build that." : null;
            if (why != null)
            {
                Utility.SoundManager.StartSound("Beep");
                ResultBox.ShowError(why);
                return false;
            }
            player.TradeAmt -= cost;
            string name = "ounit_" + Utility.Work.GetNextId().ToString();
            Utility.Work.Board.AddOrcanomicToLocation(aSq.Row, aSq.Col, name, name, aSide, choice.SubTypeValue);
            EstimateProdUpdateLabels();
            return true;
        }

        /// <summary>
        /// Clears the selection mark of every unit, and the controller's selection.
        /// </summary>
        public void IndividuallyUnselectUnits()
        {
            foreach (SpyItem unit in Utility.Work.Board.GetAllUnits())
            {
                unit.Specialty = SpyItem.MissionType.NONE;
            }
            mSelectedUnit = null;
            mSelectedSquare = null;
        }
        #endregion Mouse

        #region Moves
        /// <summary>
        /// Takes aUnit off aFrom and queues its move along aPath on the queue above aCurQueue:
        /// QueueMoves turns the path into Move1Hex steps and a closing EndUnitMove.
        /// </summary>
        public void MoveUnitToDestRC(int aCurQueue, Square aFrom, SpyItem aUnit, List<Node> aPath,
            WaitStateQueue aNextStates, SquareDisplayBoardUc aUc)
        {
            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);
            aFrom.Spies.Remove(aUnit);
            RedrawAllSquares(aUc);
            // Clicks on the map wait until EndUnitMove clears this, or the time runs out.
            Utility.Busy.SetBusy("EndUnitMove", aPath.Count * MoveStepMs + 1000);
            aNextStates.ReplaceQueue(subQueueNum, new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.QueueMoves, subQueueNum, aPath, aUnit)));
            mHandleWaitState(aNextStates);
        }

        /// <summary>
        /// Moves the unit's picture one hex, from aSrc to aDest, and charges the unit the terrain
        /// cost of aDest, as LocationAlongPath counted it. The queue goes on when the step is over.
        /// The picture is the canvas image "moving1", which EndUnitMove removes.
        /// </summary>
        public void Move1Hex(RectCanvas gc, int aQueue, Node aSrc, Node aDest, SpyItem aUnit,
            WaitStateQueue aNextStates, SquareDisplayBoardUc aUc)
        {
            aUnit.MovePoints -= aDest.TerrainCost;

            aUc.RemoveImage("moving1");
            BitmapImage bi = aUnit.GetSpyImage(aUc.ZoomLevel);
            double width = bi?.Width ?? 0;
            double height = bi?.Height ?? 0;
            Image moving = new Image { Name = "moving1", Source = bi, Width = width, Height = height };
            Point from = aUc.GetHexCenterPoint(aSrc.Y, aSrc.X);
            Point to = aUc.GetHexCenterPoint(aDest.Y, aDest.X);
            if (!gc.AddImageToCanvas(moving, from.X - width / 2, from.Y - height / 2, 20, out string errmsg))
            {
                logger.Error("Move1Hex: " + errmsg);
            }

            Duration step = new Duration(TimeSpan.FromMilliseconds(MoveStepMs));
            SpriteAnimatedProperty moveX = new SpriteAnimatedProperty(from.X - width / 2, to.X - width / 2, step, false, 1,
                Canvas.LeftProperty, FillBehavior.HoldEnd);
            SpriteAnimatedProperty moveY = new SpriteAnimatedProperty(from.Y - height / 2, to.Y - height / 2, step, false, 1,
                Canvas.TopProperty, FillBehavior.HoldEnd);
            // Both halves take as long, so one of them carries on with the queue.
            moveY.SetEnding(mHandleWaitState, aNextStates);
            moveX.Begin(moving);
            moveY.Begin(moving);
        }

        /// <summary>
        /// The sound played when a unit sets off (Sounds/march.wav).
        /// </summary>
        public string GetInfantryMoveSound()
        {
            return "march";
        }
        #endregion Moves

        #region Drawing
        /// <summary>
        /// Draws the squares on screen: terrain, then the tint of each hex (darkened, reachable by
        /// the selected unit, or its owner's colour under the Ownership legend), then dwellings,
        /// flags and units with their selection, move and attack marks, then the legend. Before the
        /// zoom images are loaded or a game exists it only clears the board.
        /// </summary>
        public void RedrawAllSquares(SquareDisplayBoardUc aUc)
        {
            List<CoordHex> hexes = new List<CoordHex>();
            if (Utility.ZoomImageCpx == null || Utility.Work.Board.GetNumRows() < 1)
            {
                aUc.LoadHexes(hexes);
                aUc.DrawAllHexes(true);
                return;
            }

            int zoom = Utility.ZoomImageCpx.ZoomLevel;
            double hexW = aUc.HexWidth;
            double hexH = aUc.HexHeight;
            // Unit places are the same in every hex, so one outline at the origin serves them all.
            Polygon unitPoly = DrawHex.CreatePoly(0, 0, null, hexW, hexH);

            foreach (Square sq in Utility.Work.Board.GetSquaresOnScreen(aUc.ActualWidth, aUc.ActualHeight, aUc.UpperLeftPosition))
            {
                List<ImageLoc> images = new List<ImageLoc>();
                if (sq.Town != null)
                {
                    // The square's number keeps the image names apart.
                    int sqId = sq.Row * Utility.Work.Board.GetNumCols() + sq.Col;
                    AddImage(images, sq.Town.GetDwellingImage(aUc.gc, zoom, Utility.ZoomImageCpx, sqId), 0, 0);
                    AddImage(images, sq.Town.GetFlagImage(aUc.gc, zoom, Utility.ZoomImageCpx, sqId), hexW * 0.3, -hexH * 0.35);
                    AddImage(images, sq.Town.GetProdFlagImage(aUc.gc, zoom, Utility.ZoomImageCpx, sqId), -hexW * 0.3, -hexH * 0.35);
                }
                for (int i = 0; i < sq.Spies.GetCount(); i++)
                {
                    SpyItem si = sq.Spies[i];
                    Rectangle figure = si.CreateSpyImage();
                    if (figure == null)
                    {
                        continue;
                    }
                    OrcanomicUnitItem oui = si as OrcanomicUnitItem;
                    Grid stats = (oui != null)
                        ? OrcanomicUnitItem.CreateOrcaStatGrid(oui, figure, SpyItem.StatContents.BASIC, zoom, aUc.gc)
                        : SpyItem.CreateSpyStatGrid(si, figure, SpyItem.StatContents.BASIC, zoom);
                    // Named like the unit's sprite, so a click on it finds the unit.
                    string name = si.ImageRect?.Name ?? ("spy_" + si.IdValue.ToString());
                    Rectangle unitRect = RectCanvas.CreateImageRectangle(stats, name, name);
                    images.Add(new ImageLoc(unitRect, SetMultiUnitOffset(unitPoly, i, 4, hexW, hexH,
                        GetUnitHexPercent(unitRect, hexW, hexH, zoom))));
                }
                hexes.Add(new CoordHex(sq.Row, sq.Col, hexW, hexH, mBrushHolder.GetTerrainBrush(sq.TerType),
                    aUc.GetHexCenterPoint(sq.Row, sq.Col), images, "hex_" + sq.Row.ToString() + "_" + sq.Col.ToString(), false));
            }

            aUc.LoadHexes(hexes);
            aUc.DrawAllHexes(true);
            foreach (CoordHex ch in hexes)
            {
                Brush tint = GetHexTint(Utility.Work.Board.GetSquare(ch.Row, ch.Col));
                if (tint != null)
                {
                    DrawHex.Draw(aUc.gc, ch.CenterPt.X, ch.CenterPt.Y, tint, hexW);
                }
            }
            aUc.DrawAllUnits(false);
            aUc.DrawLegend(mMapLegend);
        }

        private static void AddImage(List<ImageLoc> aImages, ImageLoc aImage, double aX, double aY)
        {
            if (aImage != null)
            {
                aImage.RelPos = new Point(aX, aY);
                aImages.Add(aImage);
            }
        }

        /// <summary>
        /// The see-through colour laid over a hex, or null. A darkened hex comes first, then a hex
        /// the selected unit can reach, coloured like its move indicator would be there (yellow it
        /// can still attack, purple it can't, red it can't go on), then the owner's colour while
        /// the legend is Ownership.
        /// </summary>
        private Brush GetHexTint(Square aSq)
        {
            if (aSq.DarkenOpacity > 0)
            {
                return new SolidColorBrush(Colors.Black) { Opacity = aSq.DarkenOpacity / 100.0 };
            }
            if (mSelectedUnit != null && aSq.Nodes != null && aSq != mSelectedSquare)
            {
                Color reach;
                switch (SpyItem.GetHexShaderType(mSelectedUnit.MovePoints, mSelectedUnit.MaxMovePoints,
                    Utility.Work.Board.GetTotalMoveCost(aSq.Nodes)))
                {
                    case SpyItem.HexShaderType.ATTACK:
                        reach = Colors.Yellow;
                        break;
                    case SpyItem.HexShaderType.LOWMOVE:
                        reach = Colors.Purple;
                        break;
                    default:
                        reach = Colors.Red;
                        break;
                }
                return new SolidColorBrush(reach) { Opacity = 0.4 };
            }
            if (mMapLegend.CurrentLegend == MapLegend.LegendType.Ownership
                && MapLegend.GetSideBrush(aSq.Owner) is SolidColorBrush owner && owner.Color.A > 0)
            {
                return new SolidColorBrush(owner.Color) { Opacity = 0.3 };
            }
            return null;
        }

        /// <summary>
        /// Puts the top-left hex of the view where hex [aRow, aCol] lands in the middle of the
        /// board. One row down and one column right each move a hex on a slant, so the two steps
        /// are measured on the board and solved for the screen's half width and height.
        /// </summary>
        public void CenterOnSquare(int aCol, int aRow, bool aRedraw, SquareDisplayBoardUc aUc)
        {
            Point target = aUc.GetHexCenterPoint(aRow, aCol);
            Point rowStep = aUc.GetHexCenterPoint(aRow + 1, aCol);
            Point twoColStep = aUc.GetHexCenterPoint(aRow, aCol + 2);
            double rx = rowStep.X - target.X;
            double ry = rowStep.Y - target.Y;
            double cx = (twoColStep.X - target.X) / 2.0;
            double cy = (twoColStep.Y - target.Y) / 2.0;
            double det = rx * cy - cx * ry;
            if (det != 0)
            {
                // The view's top-left hex has its centre half a hex in from the corner.
                double halfW = (aUc.ActualWidth - aUc.HexWidth) / 2.0;
                double halfH = (aUc.ActualHeight - aUc.HexHeight) / 2.0;
                int rows = (int)Math.Round((halfW * cy - cx * halfH) / det);
                int cols = (int)Math.Round((rx * halfH - halfW * ry) / det);
                aUc.UpperLeftPosition.LoadOffsets(aRow - rows, aCol - cols, aUc.ActualWidth, aUc.ActualHeight,
                    aUc.HexWidth, aUc.HexHeight, aUc.GetHexCenterPoint, aUc.ZoomLevel);
            }
            if (aRedraw)
            {
                RedrawAllSquares(aUc);
            }
        }

        /// <summary>
        /// The figure's width as a fraction of the hex width.
        /// </summary>
        public double GetUnitHexPercent(Rectangle aFigure, double aHexW, double aHexH, int aZoom)
        {
            return aFigure.Width / aHexW;
        }

        /// <summary>
        /// Offset from the hex centre of unit aIndex of the (up to 4) units in a hex. Each unit goes
        /// toward its own corner of aHexPoly, the less far the wider it is (aWidthPct of the hex), so
        /// units as wide as the hex stay in the middle.
        /// </summary>
        public Point SetMultiUnitOffset(Polygon aHexPoly, int aIndex, int aMax, double aHexW, double aHexH, double aWidthPct)
        {
            int[] corners = { DrawHex.PT_LR, DrawHex.PT_UL, DrawHex.PT_R, DrawHex.PT_L };
            Point center = DrawHex.GetHexCenterPoint(aHexPoly);
            Point pt = DrawHex.PointInDirection(aHexPoly, center, corners[aIndex % corners.Length],
                Math.Max(0.0, 0.75 - aWidthPct / 2.0));
            return new Point(pt.X - center.X, pt.Y - center.Y);
        }
        #endregion Drawing

        #region Turn
        /// <summary>
        /// Sends the human player's stocks and next turn's production to the labels.
        /// </summary>
        public void EstimateProdUpdateLabels()
        {
            PlayerItem human = Utility.Work.mAlliances.GetHumanPlayer();
            Utility.Work.Board.CalculateProductionTotals(human, out int food, out int trade, out int science);
            mUpdateProdLabel(human.FoodAmt, food, human.TradeAmt, trade, human.ScienceAmt, science, human.CurrentResearch);
        }

        /// <summary>
        /// Turn start, after production, research and events. OtherArg3 is the board; the labels
        /// are refreshed as well. Returns false, so the queue goes on.
        /// </summary>
        public bool UpdateDisplay(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            if (wa.OtherArg3 is SquareDisplayBoardUc grid)
            {
                RedrawAllSquares(grid);
            }
            EstimateProdUpdateLabels();
            return false;
        }
        #endregion Turn
    }
}
