/*
 * Runs the battle and turn steps of a wait-state driven game loop. It draws fading burst sprites
 * over the units in a battle, resolves combat rounds between attacker and defender units, and
 * queues a computer side's attacks, moves, research and builds. Most steps receive a
 * WaitStateQueue and end by passing it to the stored mHandleWaitState callback, which moves the
 * game on. The bool-returning steps return true on the paths that hand the queue on themselves,
 * directly or through an animation, and false on the others. Battle steps find their BattleItem
 * through the defender square, which callers pass as the first square of the list.
 */
using CommonLib;
using HexLib;
using NLog;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using static OrcConquestLib.Utility;
using Utility = OrcConquestLib.Utility;
using Point = System.Drawing.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Brushes = System.Drawing.Brushes;
using WpfGameLib;
using HexPathLib;

namespace OrcConquest
{
    /// <summary>
    /// One instance holds the callback, controller and brush holder given to its constructor. The
    /// sprite list and the image lists on it are rebuilt for each burst animation and each combat
    /// round, so their contents describe only the most recent one.
    /// </summary>
    public class AirBurstSupport
    {
        /// <summary>
        /// Set only by AnimateAirbursts and read by RemoveAirburstImages and DoResolveBattle. A
        /// burst animation therefore has to have run on this instance before a round is resolved
        /// through DoResolveBattle, since until then this field is null.
        /// </summary>
        SpriteAnimatedSequenceList mAirburstList;
        /// <summary>
        /// InitImages replaces these four lists at the start of every ResolveBattleRound.
        /// AddEliminationImage then fills them with the rectangles of units destroyed or retreating
        /// in that round, keeping attackers and defenders apart.
        /// </summary>
        public List<Rectangle> mAtkLossImages;
        public List<Rectangle> mAtkRetreatImages;
        public List<Rectangle> mDefLossImages;
        public List<Rectangle> mDefRetreatImages;
        // Set by AdvanceAfterCombat: true once that round ended the battle (EndBattle has run).
        public bool mBattleOver;
        /// <summary>
        /// Continuation for the wait-state queue: steps call it with the queue once their work is
        /// done so the next queued state runs. It is also handed to the sprite list and the combat
        /// window so they can continue the queue themselves.
        /// </summary>
        Action<object> mHandleWaitState;
        /// <summary>
        /// Supplies hex geometry and unit offsets for the bursts, production label updates,
        /// centring on squares and the moves of computer units.
        /// </summary>
        MasterController mMasterController;
        BrushHolder mBrushHolder;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Ctor and Init
        // ------------------------------ Ctor and Init -------------------------------
        public AirBurstSupport()
        {
        }

        /// <summary>
        /// Only stores its three arguments; nothing else is set up until a burst is animated or a
        /// round is resolved.
        /// </summary>
        public AirBurstSupport(Action<object> aHandleWaitState, MasterController aMasterController, BrushHolder aBrushHolder)
        {
            mHandleWaitState = aHandleWaitState;
            mMasterController = aMasterController;
            mBrushHolder = aBrushHolder;
        }
        #endregion

        #region Airbursts
        // ------------------------------ Airbursts -------------------------------
        public void AnimateAirbursts(RectCanvas gc, int pixSize, List<Point> aSqPoints, WaitStateQueue aNextStates)
        {
            // A new list replaces the previous one on each call, and RemoveAirburstImages works on
            // whichever list was built last.
            mAirburstList = new SpriteAnimatedSequenceList(mHandleWaitState, aNextStates);
            string err;

            foreach (Point bp in aSqPoints)
            {
                int xoff, yoff;
                Rectangle temp;
                // Each point is a unit centre, and subtracting the offsets moves the sprite's
                // top-left corner up and to the left of that point. The returned rectangle is not
                // used here.
                SpriteAnimatedSequenceImage hspy = GetSizedBurstImage(pixSize, out xoff, out yoff, out temp);
                hspy.AddAnimationToCanvas(gc, hspy.Name, bp.X - xoff, bp.Y - yoff, 100 * 3, out err);
                // Opacity is animated between 1.0 and 0.5 with 200 ms timing. FillBehavior.Stop
                // returns the opacity to its base value once the animation is over instead of
                // holding the last animated value.
                hspy.AddDoubleAnimation(1.0, 0.5, new TimeSpan(0, 0, 0, 0, 200), true, 10, Canvas.OpacityProperty, FillBehavior.Stop);
                mAirburstList.AddToItems(hspy, SpriteAnimatedProperty.AnimStates.ACTIVE);
            }

            // With no points nothing would finish animating, so the queue is handed on directly.
            // Otherwise the sprite list, which was built with the callback and queue, is what
            // continues it.
            if (aSqPoints.Count > 0)
            {
                mAirburstList.BeginDoubleAnimations(gc);
            }
            else
            {
                mHandleWaitState(aNextStates);
            }

        }
        // --------------------------------------------------------------------------------
        public SpriteAnimatedSequenceImage GetSizedBurstImage(int pixSize, 
            out int xoff, out int yoff, out Rectangle aRect)
        {
            SpriteAnimatedSequenceImage hspy;
            // The offsets are 90 percent of half the image size, truncated: a 100 by 80 image
            // gives xoff 45 and yoff 36. PixSize100 and PixSize200 get the full star, and
            // PixSize50 and every other size, PixSize25 included, get the half star. aRect is a
            // separate rectangle loaded from the same picture, which callers use for its size.
            double abWidthPercentOfPlayerWidth = 0.9;
            string imagename;
            switch (pixSize)
            {
                case RectCanvas.PixSize100:
                    hspy = new SpriteAnimatedSequenceImage("Images/star1.png", "burstimg");
                    imagename = "pack://application:,,,/images/star1.png";
                    aRect = RectCanvas.CreateImageRectangle(imagename, imagename, "temp1");
                    xoff = (int)(aRect.Width * abWidthPercentOfPlayerWidth / 2.0);
                    yoff = (int)(aRect.Height * abWidthPercentOfPlayerWidth / 2.0);
                    break;

                case RectCanvas.PixSize50:
                    hspy = new SpriteAnimatedSequenceImage("Images/starhalf.png", "burstimg");
                    imagename = "pack://application:,,,/images/starhalf.png";
                    aRect = RectCanvas.CreateImageRectangle(imagename, imagename, "temp1");
                    xoff = (int)(aRect.Width * abWidthPercentOfPlayerWidth / 2.0);
                    yoff = (int)(aRect.Height * abWidthPercentOfPlayerWidth / 2.0);
                    break;

                default:
                    switch (pixSize)
                    {
                        case RectCanvas.PixSize200:
                            hspy = new SpriteAnimatedSequenceImage("Images/star1.png", "burstimg");
                            imagename = "pack://application:,,,/images/star1.png";
                            aRect = RectCanvas.CreateImageRectangle(imagename, imagename, "temp1");
                            xoff = (int)(aRect.Width * abWidthPercentOfPlayerWidth / 2.0);
                            yoff = (int)(aRect.Height * abWidthPercentOfPlayerWidth / 2.0);
                            break;

                        default:
                            hspy = new SpriteAnimatedSequenceImage("Images/starhalf.png", "burstimg");
                            imagename = "pack://application:,,,/images/starhalf.png";
                            aRect = RectCanvas.CreateImageRectangle(imagename, imagename, "temp1");
                            xoff = (int)(aRect.Width * abWidthPercentOfPlayerWidth / 2.0);
                            yoff = (int)(aRect.Height * abWidthPercentOfPlayerWidth / 2.0);
                            break;
                    }
                    break;
            }
            return hspy;
        }
        // end GetSizedBurstImage
        // --------------------------------------------------------------------------------
        #endregion

        #region Battle Advance Pause
        // ------------------------------ Battle Advance Pause -------------------------------
        internal void InitImages()
        {
            // Fresh lists are created on every call, so rectangles from an earlier round are
            // dropped rather than added to.
            mAtkLossImages = new List<Rectangle>();
            mAtkRetreatImages = new List<Rectangle>();
            mDefLossImages = new List<Rectangle>();
            mDefRetreatImages = new List<Rectangle>();
        }
        // end InitImages
        // --------------------------------------------------------------------------------
        internal void RemoveAirburstImages(RectCanvas gc)
        {
            // Removes the sprites of the most recent burst animation from the given canvas.
            mAirburstList.RemoveImages(gc);
        }
        // end RemoveAirburstImages
        // --------------------------------------------------------------------------------
        #endregion

        #region Combat Dialog Support
        public void DrawBattleBursts2(int pixSize, int boardStartR, int boardStartC, List<Square> aSquares, 
            int aCurRound, WaitStateQueue aNextStates, SquareDisplayBoardUc aVisualControl)
        {
            // Collects one burst point for each unit that fights this round, plays one battle
            // sound for those units and then starts the bursts. The queue moves on once the
            // animation ends, or at once when no unit qualified.
            List<Point> points = new List<Point>();
            int actualSpySprites = 0;

            // The first square is taken to be the defender's, and the battle is looked up by it.
            // battleItem is read for every unit that is active this round, so a battle has to
            // exist for that square.
            Square defenderSq = aSquares[0];
            BattleItem battleItem = Work.Board.AttacksThisTurnL.GetByDefenderSquare(defenderSq.ToSqRc());
            List<SpyItem> unitsInBattle = new List<SpyItem>();

            int zoomLevel = Utility.ZoomImageCpx.ZoomLevel;

            foreach (Square sq in aSquares)
            {
                System.Windows.Point point = aVisualControl.GetHexCenterPoint(sq.Row, sq.Col);
                CoordHex hexOnScreen = aVisualControl.GetHexOnScreen(sq.Row, sq.Col);
                // A square missing from the screen shows an error and stops the scan of all later
                // squares. Points already gathered are still animated.
                if (hexOnScreen == null)
                {
                    ResultBox.ShowError("DrawBattleBursts2: Sq [" + sq.Row + "," + sq.Col + "] could not be found on screen");
                    break;
                }

                for (int ndx = 0; ndx < sq.Spies.GetCount(); ndx++)
                {
                    SpyItem si = sq.Spies[ndx];
                    Rectangle burstRect;
                    int xoff;
                    int yoff;
                    GetSizedBurstImage(pixSize, out xoff, out yoff, out burstRect);

                    // The extra 0.1 widens the slot beyond the unit's own share of the hex. The
                    // offset uses the unit's index within the square with 4 slots, so a burst
                    // lands on that unit's own slot even when units before it in the square are
                    // skipped.
                    double widthPercentOfHex = mMasterController.GetUnitHexPercent(burstRect, Utility.ZoomImageCpx.HexWidth, Utility.ZoomImageCpx.HexHeight, zoomLevel) + 0.1;
                    var unitOffset = mMasterController.SetMultiUnitOffset(hexOnScreen.HexPoly, ndx, 4, Utility.ZoomImageCpx.HexWidth, Utility.ZoomImageCpx.HexHeight, widthPercentOfHex);

                    // Only units that are active in the current round and listed in this battle
                    // get a burst and count toward the sound. Other units in the same square are
                    // passed over.
                    if (si.IsActiveThisRound(aCurRound) && battleItem.HasUnitId(si.IdValue))
                    {
                        points.Add(new Point((int)(point.X + unitOffset.X), (int)(point.Y + unitOffset.Y)));
                        unitsInBattle.Add(si);
                        actualSpySprites += 1;
                    }
                }
            }

            if (unitsInBattle.Count > 0)
            {
                // The sound is chosen from all fighting units together, so one sound plays per
                // call however many bursts there are.
                string sound = SpyItem.GetBattleSound(unitsInBattle);
                Utility.SoundManager.StartSound(sound);
            }

            AnimateAirbursts(aVisualControl.gc, pixSize, points, aNextStates);
        }
        // end DrawBattleBursts2
        // --------------------------------------------------------------------------------
        public void GetScreenXY(int boardStartR, int boardStartC, int aRow, int aCol, out int x, out int y)
        {
            // The row and column are made relative to the board's start, the zoom helper gives the
            // hex centre as doubles, and both values are truncated toward zero.
            Utility.ZoomImageCpx.CalcXyCenter(aRow - boardStartR, aCol - boardStartC, out double x1, out double y1);
            x = (int)x1;
            y = (int)y1;
        }
        // end GetScreenXY
        // --------------------------------------------------------------------------------
        // OtherArg1 = BoardUc
        // OtherArg2 = Squares
        // OtherArg3 = CurrentRound
        // --------------------------------------------------------------------------------
        public bool DrawBattleBursts(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            // On any failure an error is shown and false is returned without handing the queue on.
            // GetBattleBurstArgs also empties the queue when the first two arguments are wrong.
            SquareDisplayBoardUc boardUcArg;
            List<Square> squares;
            string errmsg;

            if (!GetBattleBurstArgs(wa, out boardUcArg, out squares, aNextStates, out errmsg))
            {
                ResultBox.ShowError(errmsg);
                return false;
            }

            // as int? yields null for anything that is not a boxed int, so a missing or wrongly
            // typed round stops here.
            int? aArg3 = wa.OtherArg3 as int?;
            if (!aArg3.HasValue)
            {
                ResultBox.ShowError("DrawBattleBursts: Current round not given");
                return false;
            }

            // The pixel size follows the board's own zoom level. DrawBattleBursts2 places the
            // bursts from the board control's own hex centres.
            DrawBattleBursts2(Utility.ZoomLevelToPixSize(boardUcArg.ZoomLevel), 0, 0, squares, aArg3.Value, aNextStates, boardUcArg);

            return true;
        }
        // end DrawBattleBursts
        // --------------------------------------------------------------------------------
        bool GetBattleBurstArgs(WaitStateWithArg wa, out SquareDisplayBoardUc boardUcArg, out List<Square> squares,
            WaitStateQueue aNextStates, out string errmsg)
        {
            // Clearing the queue on failure drops every pending state, so the turn does not go on
            // with arguments that could not be read.
            if (!PullArgsSb_Ls(wa.OtherArg1, out boardUcArg, wa.OtherArg2, out squares, out errmsg))
            {
                aNextStates.Clear();
                ResultBox.ShowError("GetBattleBurstArgs: failed to get args: " + errmsg);
                return false;
            }
            return true;
        }
        // end GetBattleBurstArgs
        // --------------------------------------------------------------------------------
        public bool PullArgsQ_S(object aOtherArg1, out int aQueue, object aOtherArg2, out Utility.Side aSide, out string aErrmsg)
        {
            // aQueue is set to whatever GetQueueNumber returned, even when it is negative. aSide
            // stays UNKNOWN on every failure path.
            int localQueue;
            aSide = Utility.Side.UNKNOWN;
            // A negative number from GetQueueNumber is treated as failure.
            localQueue = WaitStateQueue.GetQueueNumber(aOtherArg1);
            aQueue = localQueue;
            if (localQueue < 0)
            {
                aErrmsg = "Unable to get queue number from '" + (aOtherArg1?.ToString() ?? "null") + "'";
                return false;
            }

            // A boxed Side unboxes through as Side?. Any other object, or null, gives a null
            // nullable and fails.
            Utility.Side? localSide = aOtherArg2 as Utility.Side?;
            if (!localSide.HasValue)
            {
                aErrmsg = "Unable to get side from '" + (aOtherArg2?.ToString() ?? "null") + "'";
                return false;
            }

            aSide = localSide ?? Utility.Side.UNKNOWN;
            aErrmsg = null;
            return true;
        }
        // end PullArgsQ_S
        // --------------------------------------------------------------------------------
        public static bool PullArgsQ_Sq(object aOtherArg1, out int aQueue, object aOtherArg2, out Square aSquare, out string aErrmsg)
        {
            // Makes the same queue check as PullArgsQ_S, but the second argument must be a Square.
            // aSquare stays null on failure.
            int localQueue;
            aSquare = null;
            localQueue = WaitStateQueue.GetQueueNumber(aOtherArg1);
            aQueue = localQueue;
            if (localQueue < 0)
            {
                aErrmsg = "Unable to get queue number from '" + (aOtherArg1?.ToString() ?? "null") + "'";
                return false;
            }

            Square localsq = aOtherArg2 as Square;
            if (localsq == null)
            {
                aErrmsg = "Unable to get aSquare from '" + (aOtherArg2?.ToString() ?? "null") + "'";
                return false;
            }

            aSquare = localsq;
            aErrmsg = null;
            return true;
        }
        // end PullArgsQ_Sq
        // --------------------------------------------------------------------------------
        public static bool PullArgsSb_Ls(object aOtherArg1, out SquareDisplayBoardUc aSqBoard, object aOtherArg2, out List<Square> aSquares, out string aErrmsg)
        {
            // Both casts run before either check, so aSquares may already be set when the first
            // argument fails. Callers go by the return value only.
            aSqBoard = aOtherArg1 as SquareDisplayBoardUc;
            aSquares = aOtherArg2 as List<Square>;
            if (aSqBoard == null)
            {
                aErrmsg = "Unable to get squaredisplayboard from '" + (aOtherArg1?.ToString() ?? "null");
                return false;
            }
            if (aSquares == null)
            {
                aErrmsg = "Unable to get list squares from '" + (aOtherArg2?.ToString() ?? "null");
                return false;
            }
            aErrmsg = null;
            return true;
        }
        // end PullArgsSb_Ls
        // --------------------------------------------------------------------------------
        public bool AdvanceAfterCombat(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            SquareDisplayBoardUc boardUcArg;
            List<Square> battleSquares;
            string errmsg;
            List<SpyItem> attackers;
            List<SpyItem> defenders;
            // A round that is missing or is not a boxed int counts as round 1.
            int round = (wa.OtherArg5 as int?).GetValueOrDefault(1);

            if (!GetResolveBattleArgs(wa, out boardUcArg, out battleSquares, out attackers, out defenders, aNextStates, out errmsg))
            {
                ResultBox.ShowError(errmsg);
                return false;
            }
            // The battle is found through the first square, as in DrawBattleBursts2. mBattleOver
            // keeps this round's result on the instance, and the production labels are refreshed
            // only when attackers remain and a human takes part.
            BattleItem battleItem = Work.Board.AttacksThisTurnL.GetByDefenderSquare(battleSquares[0].ToSqRc());
            mBattleOver = battleItem.AdvanceAfterCombat(round);

            // update production and upkeep
            if(attackers.Count > 0 && !battleItem.IsComputerVsComputer())
                mMasterController.EstimateProdUpdateLabels();

            // False is returned on every path, and this step never calls the callback itself.
            return false;
        }
        // end AdvanceAfterCombat
        // --------------------------------------------------------------------------------
        public bool UpdateWindowLosses(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            // Only OtherArg1 is read. The board control is asked to update its combat window, and
            // false is returned without continuing the queue.
            var boardUcArg = wa.OtherArg1 as SquareDisplayBoardUc;

            boardUcArg.UpdCombatWindow();
            return false;
        }
        // end UpdateWindowLosses
        // --------------------------------------------------------------------------------
        // OtherArg1 = SquareDisplayBoardUc
        // OtherArg2 = List of Squares
        // OtherArg3 = attackers List<SpyItem>
        // OtherArg4 = defenders List<SpyItem>
        // OtherArg5 = round counter
        // OtherArg6 = CombatLog
        // --------------------------------------------------------------------------------
        public bool ResolveBattle(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            SquareDisplayBoardUc boardUcArg;
            List<Square> battleSquares;
            string errmsg;
            List<SpyItem> attackers;
            List<SpyItem> defenders;

            if (!GetResolveBattleArgs(wa, out boardUcArg, out battleSquares, out attackers, out defenders , aNextStates, out errmsg))
            {
                ResultBox.ShowError(errmsg);
                return false;
            }

            // A missing round becomes 0 here, while AdvanceAfterCombat falls back to 1.
            int? aArg5 = wa.OtherArg5 as int?;
            int curRound = aArg5.GetValueOrDefault();

            // The combat log list belongs to the caller, and this round's lines are appended to
            // it.
            List<ResultLine> combatLog = wa.OtherArg6 as List<ResultLine>;
            if(combatLog == null)
            {
                ResultBox.ShowError("ResolveBattle: CombatLog was not passed");
                return false;
            }

            // DoResolveBattle removes the burst images and hands the queue on, which is why this
            // path returns true.
            DoResolveBattle(battleSquares, attackers, defenders, aNextStates, curRound, combatLog, boardUcArg);

            return true;
        }        // end ResolveBattle
        // --------------------------------------------------------------------------------
        bool GetResolveBattleArgs(WaitStateWithArg wa, out SquareDisplayBoardUc boardUcArg, 
            out List<Square> battleSquares, out List<SpyItem> attackers, out List<SpyItem> defenders,
            WaitStateQueue aNextStates, out string errmsg)
        {
            // Both unit lists start null so that every return path leaves them assigned.
            attackers = null;
            defenders = null;

            if (!PullArgsSb_Ls(wa.OtherArg1, out boardUcArg, wa.OtherArg2, out battleSquares, out errmsg))
            {
                aNextStates.Clear();
                ResultBox.ShowError(errmsg);
                return false;
            }

            // process attackers
            var atkSquares = Square.GetAttackerSquares(battleSquares);
            // ReduceToStillIn gets only the attacker squares with the passed attacker list. The
            // defenders are reduced against the first square alone, which is the defender's own
            // square.
            attackers = Square.ReduceToStillIn(atkSquares, wa.OtherArg3 as List<SpyItem>);

            // process defenders
            var dfndSquares = new List<Square>() { battleSquares[0] };
            defenders = Square.ReduceToStillIn(dfndSquares, wa.OtherArg4 as List<SpyItem>);

            errmsg = null;
            // A null from either reduction empties the queue. The error text is returned for the
            // caller to show rather than being shown here.
            if (attackers == null || defenders == null)
            {
                aNextStates.Clear();
                errmsg = "GetResolveBattleArgs: OtherArg is not List of units";
                return false;
            }
            return true;
        }
        // end GetResolveBattleArgs
        // --------------------------------------------------------------------------------
        public void SetEndingArgs(bool isHumanVictory, string reason, out string soundStr, out string endMessage, out List<ResultLine> mesgL)
        {
            // Fills four centred result lines: the end message in blue, a blank line, the reason
            // in black and another blank line. The sound name depends only on whether the human
            // side won.
            mesgL = new List<ResultLine>();

            soundStr = isHumanVictory ? "Applause" : "defeat";

            // If no human side is found, this falls back to GREEN, the Orc side, and its wording.
            Side humanSide = OrcConquestLib.Utility.Work.mAlliances.GetHumanSide() ?? Side.GREEN;
            // Side names come from the enum's ToString, so a losing human on a side other than
            // GREEN gets the enum name followed by " has been defeated!".
            if (humanSide == Side.GREEN)
                endMessage = isHumanVictory ? "Orcs dominate the world!" : "Orcs have been dominated!";
            else
                endMessage = isHumanVictory ? (humanSide + " dominates the world!") : (humanSide + " has been defeated!");

            mesgL.Add(new ResultLine(endMessage, Brushes.Blue, ResultBox.CenterState.Center));
            mesgL.Add(new ResultLine());
            mesgL.Add(new ResultLine(reason, Brushes.Black, ResultBox.CenterState.Center));
            mesgL.Add(new ResultLine());
        }
        // end SetEndingArgs
        // --------------------------------------------------------------------------------
        public bool FlashLabel(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            // Hands the board canvas, the queue and the callback to AllowDrawComplete and returns
            // true, leaving the continuation to it.
            SquareDisplayBoardUc boardUcArg1 = wa.OtherArg1 as SquareDisplayBoardUc;

            SpriteAnimatedSequenceImage.AllowDrawComplete(boardUcArg1.gc, aNextStates, mHandleWaitState);
            return true;
        }
        // end FlashLabel
        // --------------------------------------------------------------------------------
        public bool ShowMessageBox(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            // MessageBox.Show blocks until the user closes the box. Text that is not a string
            // shows as "Unknown", and false is returned without touching the queue.
            MessageBox.Show(wa.OtherArg1 as string ?? "Unknown", "Message");
            return false;
        }
        // end ShowMessageBox
        // --------------------------------------------------------------------------------

        public bool ShowResultBox(WaitStateWithArg wa, WaitStateQueue aNextStates)
        {
            // An empty list shows nothing, while a null or non-list argument shows a single red
            // "Error" line instead. The box uses 24 point Arial and an OK button.
            List<ResultLine> mesgs = wa.OtherArg1 as List<ResultLine>;

            if (mesgs != null && mesgs.Count < 1)
            {
                return false;
            }

            string msg = "Message";
            List<ResultLine> msgL = mesgs ?? new List<ResultLine>() { new ResultLine("Error", Brushes.Red, ResultBox.CenterState.Center) };
            ResultBox.Show(msg, msgL, null, true, System.Windows.Forms.MessageBoxButtons.OK, new Font("Arial", 24f));

            return false;
        }
        // end ShowResultBox
        // --------------------------------------------------------------------------------
        public int ZoomLevelToPixSize()
        {
            // Maps zoom levels 1, 2 and 3 to PixSize25, PixSize50 and PixSize100. Every other
            // level, 0 and 4 included, gives PixSize200.
            switch (Utility.ZoomImageCpx.ZoomLevel)
            {
                case 1: return RectCanvas.PixSize25;
                case 2: return RectCanvas.PixSize50;
                case 3: return RectCanvas.PixSize100;
                default: return RectCanvas.PixSize200;
            }

        }
        #endregion

        // --------------------------------------------------------------------------------------------------------------------------
        public static BitmapImage GetSpyImage(string aFigureName)
        {
            // Builds the pack URI from the figure name and loads it as a BitmapImage.
            return new BitmapImage(new System.Uri(GetFigure(aFigureName)));
        }

        private static string GetFigure(string aFigureName)
        {
            return "pack://application:,,,/Images/" + aFigureName + ".png";
        }
        // --------------------------------------------------------------------------------------------------------------------------
        public Point BoardToDisplayCoord(int aBoardR, int aBoardC)
        {
            // Display points put the column in x and the row in y, so board row 3, column 7
            // becomes (7, 3).
            return new Point(aBoardC, aBoardR);
        }
        // --------------------------------------------------------------------------------------------------------------------------
        Square FindAdjacentEnemy(Square aSelectedSquare, Utility.Side sideValue)
        {
            // Returns the first adjacent hex that holds a force enemy to sideValue, in the order
            // GetAdjacentHexes gives. Returns null when there is none.
            if (aSelectedSquare == null)
                return null;

            var adjSquares = Utility.GetAdjacentHexes(aSelectedSquare.Row, aSelectedSquare.Col);
            if (adjSquares == null || adjSquares.Count < 1)
            {
                return null;
            }

            // Walking backwards lets RemoveAt drop entries without shifting the ones still to be
            // checked. The list from GetAdjacentHexes is changed in place.
            for (int i = adjSquares.Count - 1; i >= 0; i--)
            {
                if (!adjSquares[i].HasEnemyForce(sideValue))
                {
                    adjSquares.RemoveAt(i);
                }
            }
            if (adjSquares.Count <= 0)
            {
                return null;
            }

            return adjSquares[0];
        }
        // end FindAdjacentEnemy
        // --------------------------------------------------------------------------------------------------------------------------
        #region Computer Player
        // ------------------------------ Computer Player Stuff -------------------------------
        public void CompDoOrders(int aCurQueue, Utility.Side aCurSide, Square capSq, List<SpyItem> units,
            WaitStateQueue aNextStates, SquareDisplayBoardUc aVisualControl)
        {
            logger.Info("CompDoTurn: " + aCurSide + " doing turn");
            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);

            // This replaces the side's sub-queue with a fixed order: attacks, moves, research,
            // builds, then the battles of the attacks set up. Attacks are set up before moves, so
            // units attack from where they started the turn.
            aNextStates.ReplaceQueue(subQueueNum, new WaitStateWithArgList(
                new WaitStateWithArg(WaitState.CompSetupAttacks, subQueueNum, aCurSide, aVisualControl),
                new WaitStateWithArg(WaitState.CompMoveOrders, subQueueNum, aCurSide, units, aVisualControl),
                new WaitStateWithArg(WaitState.CompResearchOrders, subQueueNum, aCurSide, aVisualControl),
                new WaitStateWithArg(WaitState.CompBuildOrders, subQueueNum, aCurSide, aVisualControl),
                new WaitStateWithArg(WaitState.QueueBattles, subQueueNum, aVisualControl)
                ));
            // Handing the queue on starts the first of the five steps just put in place.
            mHandleWaitState(aNextStates);
        }
        // end CompDoOrders
        // --------------------------------------------------------------------------------------------------------------------------
        public void CompSetupAttacks(Utility.Side aCurSide, int aCurQueue, List<Square> aSquaresWithUnits,
            WaitStateQueue aNextStates)
        {
            // With no squares the step only continues the queue, and the existing attacks are left
            // as they are.
            logger.Info("CompSetupAttacks: " + aCurSide + " doing unit attacks (" + aSquaresWithUnits.Count + " squares available");

            if (aSquaresWithUnits.Count < 1)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            // All current attacks on the board are cancelled before the new ones are set up.
            Utility.Work.Board.CancelAllAttacks();

            foreach (var sq in aSquaresWithUnits)
            {
                var units = sq.GetAvailableUnits();

                if (units.Count < 1)
                    continue;

                // find attackable enemy adjacent to us
                var toSq = FindAdjacentEnemy(sq, units[0].SideValue);
                // The side is taken from the first available unit, and every available unit in the
                // square is sent against the same enemy hex. Squares with no available unit or no
                // adjacent enemy add nothing.
                if (toSq == null)
                    continue;

                // create attack for each unit we have available
                Utility.Work.Board.AttacksThisTurnL.FindOrCreateBattle(toSq, true);

                foreach (SpyItem unit in units)
                {
                    Utility.Work.Board.AttacksThisTurnL.AddAttacker(unit, sq.ToSqRc(), toSq);
                }
            }
            // RemoveBadAttacks runs once, after all squares have been handled, over the attacks
            // just created.
            Utility.Work.Board.AttacksThisTurnL.RemoveBadAttacks();

            mHandleWaitState(aNextStates);
        }
        // end CompSetupAttacks
        // --------------------------------------------------------------------------------------------------------------------------
        public void CompMoveOrders(Utility.Side aCurSide, int aCurQueue, List<SpyItem> aUnits,
            WaitStateQueue aNextStates, SquareDisplayBoardUc displayUc)
        {
            logger.Info("CompMoveOrders: " + aCurSide + " doing unit moves (" + aUnits.Count + " units available");

            if (aUnits.Count < 1)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            // The sub-queue is cleared and then refilled with one CompMoveUnit step per chosen
            // unit, in the order CompUnitsToMove returns them.
            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);
            // clear out queue
            aNextStates.ClearQueue(subQueueNum);

            // Sides without a player, or played by a human, are logged and skipped with the queue
            // continued.
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aCurSide);
            if (player == null || player.Ai == PlayerItem.AiType.HUMAN)
            {
                logger.Error("CompMoveOrders: aCurSide=" + aCurSide.ToString() + " either doesn't have a player, or is human - skipping");
                mHandleWaitState(aNextStates);
                return;
            }

            // aUnits is only checked for being empty; CompMoveNormal draws the units to move from
            // the board.
            List<SpyItem> unitsReduced = CompUnitsToMove(aCurSide, aUnits, player.Ai);

            foreach (var unit in unitsReduced)
            {
                // create move queue
                aNextStates.AddQueue(subQueueNum,
                    new WaitStateWithArg(WaitState.CompMoveUnit, subQueueNum, unit, displayUc));
            }

            mHandleWaitState(aNextStates);
        }
        // end CompMoveOrders
        // ---------------------------------------------------------
        private List<SpyItem> CompUnitsToMove(Utility.Side aCurSide, List<SpyItem> aUnits, PlayerItem.AiType ai)
        {
            List<SpyItem> reduced = new List<SpyItem>();

            // AI types other than SINGLE and NORMAL get an empty list, so they issue no
            // moves.
            if (ai == PlayerItem.AiType.SINGLE || ai == PlayerItem.AiType.NORMAL)
            {
                reduced = CompMoveNormal(aCurSide, ai);
            }
            return reduced;
        }
        // end CompUnitsToMove
        // ---------------------------------------------------------
        private List<SpyItem> CompMoveNormal(Utility.Side aCurSide, PlayerItem.AiType ai)
        {
            List<SpyItem> reduced = new List<SpyItem>();

            // Squares are shuffled, so the order of squares varies from call to call. For a SINGLE
            // AI this decides which square supplies the one moving unit.
            var sqWuL = Utility.Work.Board.GetAllSquaresWithUnits(aCurSide);
            sqWuL = GameBoard.RandomSort(sqWuL);

            foreach (Square sq in sqWuL)
            {
                int numEnemy = Utility.Work.Board.GetEnemiesNearby(aCurSide, 4, sq.Row, sq.Col).Count;
                // Dwellings keep a garrison: two units when an enemy is within 4 hexes, otherwise
                // one. A dwelling with 3 units and an enemy nearby moves 1, and with no enemy it
                // moves 2. A square that is not a dwelling moves all its units, and the units
                // taken are always the first ones in the square's list.
                int numForceToLeave = (numEnemy > 0) ? 2 : 1;
                int numMoveCount = sq.IsDwelling() ? sq.Spies.GetCount() - numForceToLeave : sq.Spies.GetCount();
                if(numMoveCount < 1)
                {
                    continue;
                }

                // A SINGLE AI moves only the first unit of the first eligible square, then stops
                // for the whole turn.
                if (ai == PlayerItem.AiType.SINGLE)
                {
                    // only a single unit moves
                    reduced.Add(sq.Spies[0]);
                    return reduced;
                }

                for (int ndx = 0; ndx < numMoveCount; ndx++)
                {
                    reduced.Add(sq.Spies[ndx]);
                }
            }
            return reduced;
        }
        // end CompMoveNormal
        // --------------------------------------------------------------------------------------------------------------------------
        public void CompMoveUnit(Utility.Side aCurSide, SpyItem aUnit, int aCurQueue,
            WaitStateQueue aNextStates, SquareDisplayBoardUc aVisualControl)
        {
            logger.Info("CompMoveUnit: " + aCurSide + " doing move orders for UnitID " + aUnit.IdValue);

            // searchRadius bounds the search for a reachable square around the unit's current
            // square.
            int searchRadius = 18;
            Square baseSq = Utility.Work.Board.GetSquareWithUnitId(aUnit.IdValue);
            Square destSq = Utility.Work.Board.GetDestination(baseSq, aUnit);

            // is destSq within one move of sq
            Square destInOneTurn = Utility.Work.Board.GetAllValidSquaresWithinDistance(
                baseSq.Row, baseSq.Col, searchRadius, false, true).Find(x => x.Row == destSq.Row && x.Col == destSq.Col);

            // When the destination is not among the valid squares within the radius, the closest
            // valid square on the ring one step inside the radius is used instead.
            if (destInOneTurn == null)
            {
                var box = Utility.GetRingListByColumn(baseSq.Col);
                var candidates = Utility.GetValidInRing(baseSq.Row, baseSq.Col, searchRadius - 1);
                destInOneTurn = Utility.Work.Board.GetClosestSquare(candidates, destSq.Row, destSq.Col);
            }

            // With no suitable square at all the unit is skipped and the queue continues.
            if (destInOneTurn == null)
            {
                logger.Error("CompMoveUnit: Could not find any square suitable to get to R" + destSq.Row + ", C" + destSq.Col + " - skipping");
                mHandleWaitState(aNextStates);
                return;
            }

            // SetPathToLocation has to succeed before LocationAlongPath is asked where the unit
            // actually ends.
            bool isValidDest = Utility.Work.Board.SetPathToLocation(baseSq.Row, baseSq.Col,
                destInOneTurn.Row, destInOneTurn.Col, aCurSide, true, destInOneTurn);
            if (!isValidDest)
            {
                logger.Error("CompMoveUnit: Could not find path to R" + destInOneTurn.Row + ", C" + destInOneTurn.Col + " - skipping");
                mHandleWaitState(aNextStates);
                return;
            }

            // determine actual location
            var endSq = Utility.Work.Board.LocationAlongPath(aUnit, baseSq, destInOneTurn, out List<Node> actualPath);

            // On success MoveUnitToDestRC receives the queue and the path and is left to continue
            // the queue, so the callback is not called here. A null end square just continues.
            if (endSq != null)
            {
                mMasterController.MoveUnitToDestRC(aCurQueue, baseSq, aUnit, actualPath, aNextStates, aVisualControl);
            }
            else
            {
                mHandleWaitState(aNextStates);
            }
        }
        // end CompMoveUnit
        // --------------------------------------------------------------------------------------------------------------------------
        public void CompResearchOrders(Utility.Side aCurSide, int aCurQueue, WaitStateQueue aNextStates, SquareDisplayBoardUc aBoardUc)
        {
            logger.Info("CompResearchOrders: " + aCurSide + " doing research");
            TechDefList defs = Utility.Work.TechDefs;
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aCurSide);
            TechnologyList researched = player.TechList;

            // A side already researching a valid technology keeps it. A new one is picked only
            // when the current research is null or INVALID.
            if (player.CurrentResearch != null && player.CurrentResearch.TechTypeValue != TechDefItem.TechType.INVALID)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            // pick tech
            List<TechDefItem> options = researched.GetAvailableTechs(defs);
            // SelectRandomTech picks among the technologies that the player's list reports as
            // available from the definitions.
            player.CurrentResearch = defs.SelectRandomTech(options);

            mHandleWaitState(aNextStates);
        }
        // end CompResearchOrders
        // --------------------------------------------------------------------------------------------------------------------------
        public void CompBuildOrders(Utility.Side aCurSide, int aCurQueue, WaitStateQueue aNextStates, SquareDisplayBoardUc aBoardUc)
        {
            logger.Info("CompBuildOrders: " + aCurSide + " doing builds");
            // Only towns owned by the current side get build steps; with none, the queue simply
            // continues.
            List<Square> townSq = Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == aCurSide);
            if (townSq.Count < 1)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);
            // clear out queue
            aNextStates.ClearQueue(subQueueNum);

            // Each town gets its own CompBuildDwelling step in the sub-queue, which is cleared
            // first.
            foreach (Square sq in townSq)
            {
                aNextStates.AddQueue(subQueueNum, new WaitStateWithArg(
                    WaitState.CompBuildDwelling, subQueueNum, sq, aBoardUc
                    ));
            }

            mHandleWaitState(aNextStates);
        }
        // end CompBuildOrders
        // ---------------------------------------------------------
        public void CompBuildDwelling(Utility.Side aCurSide, Square aSq, int aCurQueue, WaitStateQueue aNextStates, SquareDisplayBoardUc aBoardUc)
        {
            logger.Info("CompBuildDwelling: " + aCurSide + " doing build orders at Square " + aSq);
            // A town with 6 or more queued builds gets no new orders this turn, while 5 or fewer
            // lets DoBuildOrders add more.
            TownItem town = aSq.Town;
            // if we have more than 5 in the queue already, stop
            if (town.BuildQueue.Count > 5)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            // The human side is passed to the town's build logic, or UNKNOWN when no human side is
            // found.
            Side humanSide = Utility.Work.mAlliances.GetHumanSide() ?? Side.UNKNOWN;
            town.DoBuildOrders(aSq, humanSide);

            mHandleWaitState(aNextStates);
        }
        // end CompBuildDwelling
        // --------------------------------------------------------------------------------------------------------------------------
        #endregion

        #region Turn/Gather/Produce/Resolve
        // ------------------------------ Turn/Gather/Produce/Resolve -------------------------------
        public void EitherProdDwelling(Utility.Side aCurSide, Square aSq, int aCurQueue, WaitStateQueue aNextStates)
        {
            // Runs production for one town with its owner's player record and then continues the
            // queue. EitherProduction queues one of these steps per town.
            logger.Info( "EitherProdDwelling: " + aCurSide + " doing production at Square " + aSq);
            TownItem town = aSq.Town;
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(aCurSide);
            town.DoProduction(aSq, player);

            mHandleWaitState(aNextStates);
        }
        // end EitherProdDwelling
        // --------------------------------------------------------------------------------------------------------------------------
        public void EitherProduction(Utility.Side aCurSide, int aCurQueue, WaitStateQueue aNextStates)
        {
            logger.Info("EitherProduction: " + aCurSide + " doing production");
            // Follows the same pattern as CompBuildOrders: it clears the side's sub-queue and
            // queues one EitherProdDwelling step per owned town.
            List<Square> townSq = Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == aCurSide);
            if (townSq.Count < 1)
            {
                mHandleWaitState(aNextStates);
                return;
            }

            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);
            // clear out queue
            aNextStates.ClearQueue(subQueueNum);

            foreach (Square sq in townSq)
            {
                aNextStates.AddQueue(subQueueNum, new WaitStateWithArg(WaitState.EitherProdDwelling, subQueueNum, sq));
            }

            mHandleWaitState(aNextStates);
        }
        // end EitherProduction
        // --------------------------------------------------------------------------------------------------------------------------
        public void EitherTurnSequence(Utility.Side aCurSide, int aCurQueue, WaitStateQueue aNextStates, SquareDisplayBoardUc aVisualControl)
        {
            logger.Info( "EitherTurnSequence: " + aCurSide + " starting their turn");
            // The attacks planned in the previous turn are cleared at the start of every side's
            // turn.
            Work.Board.AttacksThisTurnL.Clear();
            Square capital = Utility.Work.Board.GetCapital(aCurSide);
            List<SpyItem> units = Utility.Work.Board.GetAllUnits(aCurSide);

            int subQueueNum = WaitStateQueue.GetSubQueueNumber(aCurQueue);

            // A side gets a full turn if it has a capital, or has units and is not OTHER (neutral).
            // Otherwise it only runs the non-player end-of-turn calculations.
            if (capital != null || (units.Count > 0 && aCurSide != Side.OTHER))
            {
                List<ResultLine> turnMsg;
                // The turn message is built only for a human player, and GetTurnMessage returns
                // null when there are no lines for this turn. In either case the sequence without
                // a message box is used.
                if (Utility.Work.mAlliances.GetPlayerFromSide(aCurSide).IsHumanPlayer())
                    turnMsg = GetTurnMessage(Utility.Work.mScenarioName, Utility.Work.mTurn);
                else
                    turnMsg = null;

                // With a message, ShowResultBox is queued last, after the redraw, so it comes once
                // the turn's steps have run.
                if (turnMsg != null)
                {
                    aNextStates.ReplaceQueue(subQueueNum,
                        new WaitStateWithArgList(
                            new WaitStateWithArg(WaitState.CenterOnSquare2, subQueueNum, aCurSide, aVisualControl),                 // center on capital
                            new WaitStateWithArg(WaitState.EitherInit, subQueueNum, aCurSide, aVisualControl),                      // all the turn stuff
                            new WaitStateWithArg(WaitState.CompDoOrders, subQueueNum, aCurSide, capital, units, aVisualControl),        // computer orders
                            new WaitStateWithArg(WaitState.RedrawBattleSquares, aVisualControl),                                    // redraw
                            new WaitStateWithArg(WaitState.ShowResultBox, turnMsg)                                                  // message box
                        ));
                }
                else
                {
                    aNextStates.ReplaceQueue(subQueueNum,
                        new WaitStateWithArgList(
                            new WaitStateWithArg(WaitState.CenterOnSquare2, subQueueNum, aCurSide, aVisualControl),                 // center on capital
                            new WaitStateWithArg(WaitState.EitherInit, subQueueNum, aCurSide, aVisualControl),                      // all the turn stuff
                            new WaitStateWithArg(WaitState.CompDoOrders, subQueueNum, aCurSide, capital, units, aVisualControl),        // computer orders
                            new WaitStateWithArg(WaitState.RedrawBattleSquares, aVisualControl)                                     // redraw
                        ));
                }
            }
            else
            {
                // Sides with neither a capital nor units, and OTHER sides without a capital, only
                // run MinimumInit and a redraw.
                aNextStates.ReplaceQueue(subQueueNum,
                    new WaitStateWithArgList(
                        new WaitStateWithArg(WaitState.MinimumInit, subQueueNum, aCurSide),                                         // all the turn stuff
                        new WaitStateWithArg(WaitState.RedrawBattleSquares, aVisualControl)                                         // redraw
                    ));
            }
            // Handing the queue on starts whichever sequence was just put in place.
            mHandleWaitState(aNextStates);
        }
        // end EitherTurnSequence
        // --------------------------------------------------------------------------------------------------------------------------
        List<ResultLine> GetTurnMessage(string aScenarioName, int aTurn)
        {
            // Each explain line becomes a result line with its text, brush colour and centring. A
            // null result means there is nothing to show this turn.
            var explainL = TurnExplainLine.GetTurnLines(aTurn, Utility.Work.mExplainLines);
            if (explainL == null)
                return null;    // didn't find something for this turn

            List<ResultLine> outlines = new List<ResultLine>();

            foreach (var entry in explainL)
            {
                outlines.Add(new ResultLine(entry.Text, TurnExplainEntry.StringToBrush(entry.BrushColor), entry.Center));
            }

            return outlines;
        }
        // end GetTurnMessage
        // --------------------------------------------------------------------------------------------------------------------------
        public void Battle1Sequence(int aQueueNum, Square aDefSt, WaitStateQueue aNextStates, SquareDisplayBoardUc aVisualControl)
        {
            BattleItem battle = Utility.Work.Board.AttacksThisTurnL.GetByDefenderSquare(aDefSt.ToSqRc());
            
            // A defender square with no battle is logged and skipped.
            if (battle == null)
            {
                logger.Error("Battle1Sequence: " + aDefSt.ToSqRc() + " isn't a battle");
                mHandleWaitState(aNextStates);
                return;
            }

            // Battles with a human side open the modal combat window, which drives the rounds
            // itself. The map legend is hidden while the window is open and restored afterwards,
            // and the board zoom is then set to 4.
            if (!battle.IsComputerVsComputer())
            {
                mMasterController.CenterOnSquare(aDefSt.Col, aDefSt.Row, true, aVisualControl);
                MapLegend.LegendType prevLegend = mMasterController.mMapLegend.CurrentLegend;
                mMasterController.mMapLegend.CurrentLegend = MapLegend.LegendType.NoLegend;

                CombatWindow battleWin = new CombatWindow(Utility.Work.Board.GetSquare(aDefSt.Row, aDefSt.Col),
                    mHandleWaitState, aQueueNum, aNextStates, this, mBrushHolder, mMasterController);
                battleWin.ShowDialog();

                mMasterController.mMapLegend.CurrentLegend = prevLegend;
                aVisualControl.ZoomLevel = 4;
            }
            else
            {
                // Computer-only battles are resolved at once with no display.
                List<SpyItem> attackers = new List<SpyItem>();
                List<SpyItem> defenders = new List<SpyItem>();

                List<Square> squares = battle.GetSquares(BattleItem.RequestType.ALL);

                int round;
                List<ResultLine> combatLog = new List<ResultLine>();
                // At most six rounds are run. The unit lists are fetched again every round, so
                // losses and retreats from earlier rounds drop out.
                for (round = 1; round <= 6; round++)
                {
                    attackers = battle.GetUnits(BattleItem.RequestType.ATTACKER);
                    defenders = battle.GetUnits(BattleItem.RequestType.DEFENDER);

                    ResolveBattleRound(aDefSt, attackers, defenders, round, combatLog);

                    if (battle.AdvanceAfterCombat(round))
                    {
                        break;
                    }
                }

                // A break leaves round at the round that ended the battle, and running out of
                // rounds leaves it at 7. Round 6 and round 7 both reach EndBattle, but an earlier
                // break does not.
                if (round >= 6)
                {
                    battle.EndBattle();

                }
            }
            // The queue is continued here in both branches; in the human case this happens after
            // the dialog has closed.
            mHandleWaitState(aNextStates);
        }
        // end Battle1Sequence
        // --------------------------------------------------------------------------------- 
        internal void DoResolveBattle(List<Square> battleSquares, List<SpyItem> attackers, List<SpyItem> defenders, 
            WaitStateQueue aNextStates, int curRound, List<ResultLine> aCombatLog, SquareDisplayBoardUc aVisualControl)
        {
            // The bursts from the previous drawing step are removed before the round is resolved,
            // which needs the list that AnimateAirbursts built.
            RemoveAirburstImages(aVisualControl.gc);
            ResolveBattleRound(battleSquares[0], attackers, defenders, curRound, aCombatLog);

            mHandleWaitState(aNextStates);
        }
        // end DoResolveBattle
        // --------------------------------------------------------------------------------- 
        public Utility.Side? GetWinningSide(int aCurRound, List<SpyItem> attackers, List<SpyItem> defenders)
        {
            // let's see if there are any effective units left
            List<SpyItem> effAttackers = GetEffectiveUnits(attackers, 5, false);
            List<SpyItem> effDefenders = GetEffectiveUnits(defenders, 5, false);
            List<SpyItem> effNoRuin = GetEffectiveUnits(defenders, 5, true);

            // Effectiveness here is always judged as in round 5. Suppose attackers are effective
            // and defenders are present but none are effective: in round 5 the attackers win,
            // while in round 3 the result is null as long as effNoRuin still holds defenders.
            if (effAttackers.Count == 0 && effDefenders.Count == 0)
            {
                return null;    // no victory
            }
            else if (effAttackers.Count == 0)
            {
                // Index 0 is safe because this branch runs only when effDefenders is non-empty.
                return effDefenders[0].SideValue;  // defenders win because no attacker units are effective
            }
            else if (effNoRuin.Count == 0 || (effDefenders.Count == 0 && aCurRound > 4))
            {
                return effAttackers[0].SideValue;   // attackers win because no defender units are effective
            }
            else
            {
                return null;    // no victor
            }
        }
        /// <summary>
        /// Resolves one round of combat. Every acting unit on both sides strikes once in a shuffled
        /// order and its damage lands at once. Destroyed and retreating units are then logged,
        /// drawn and passed to the battle. Each side's morale setting is looked up through its
        /// player's morale key.
        /// </summary>
        private void ResolveBattleRound(Square defenderSq, List<SpyItem> attackers, List<SpyItem> defenders, int curRound, List<ResultLine> aCombatLog)
        {
            // Resetting the image lists here means the fields only ever hold the losses of the
            // latest round.
            InitImages();   // for battle images

            BattleItem battleItem = Utility.Work.Board.AttacksThisTurnL.GetByDefenderSquare(defenderSq.ToSqRc());

            Side attackerSide = battleItem.AttackerSide;
            PlayerItem atkPlayer = Utility.Work.mAlliances.GetPlayerFromSide(attackerSide);
            MoraleEnum attackerMoraleEnum = Utility.mAllSettings.GetPlayerMoraleEnum(atkPlayer.MoraleKey);

            Side defenderSide = battleItem.DefenderSide;
            PlayerItem defPlayer = Utility.Work.mAlliances.GetPlayerFromSide(defenderSide);
            MoraleEnum defenderMoraleEnum = Utility.mAllSettings.GetPlayerMoraleEnum(defPlayer.MoraleKey);

            // evaluate attacks

            List<SpyItem> effAttackers = GetEffectiveUnits(attackers, curRound, false);
            // Acting attackers must be effective this round, while defenders may act even when
            // they are ineffective.
            List<SpyItem> effDefenders = GetEffectiveUnits(defenders, curRound, true);

            List<Tuple<int, SpyItem>> masterList = new List<Tuple<int, SpyItem>>();
            foreach (var attacker in effAttackers)
            {
                // For initiative, attackers roll 0 to 99 and defenders 10 to 109, so defenders
                // tend to strike earlier. For example, an attacker rolling 70 acts before a
                // defender rolling 55 plus 10, which is 65.
                masterList.Add(new Tuple<int, SpyItem>(Utility.rnd.Next(100), attacker));
            }
            foreach (var defender in effDefenders)
            {
                masterList.Add(new Tuple<int, SpyItem>(Utility.rnd.Next(100) + 10, defender));
            }
            // The comparer sorts the highest roll first. List.Sort is not stable, so equal rolls
            // come out in no fixed order.
            masterList.Sort((x, y) => { return y.Item1 - x.Item1; });

            // get sorted list of units
            var units = from item in masterList select item.Item2;

            // The order is fixed before any damage is dealt, so a unit brought to zero hit points
            // earlier in this round still takes its turn.
            foreach (SpyItem si in units)
            {
                List<SpyItem> others;
                if (si.SideValue == attackerSide)
                {
                    // Targets come from the other side's full list, judged as in round 5 with
                    // ineffective units allowed. They are re-read for each striker, so one target
                    // may be hit several times.
                    others = GetEffectiveUnits(defenders, 5, true);
                }
                else
                {
                    others = GetEffectiveUnits(attackers, 5, true);
                }

                if (others.Count >= 1)
                {
                    int otherNum = Utility.rnd.Next(others.Count);
                    SpyItem target = others[otherNum];
                    int permDmg, moraleDmg;
                    // The battle decides flanking for each striker. DetermineDamage receives both
                    // morale settings and chooses which one applies.
                    bool isFlankHit = battleItem.IsAttackerFlanking(si);
                    DetermineDamage(isFlankHit, si, defenderSq, target, curRound, out permDmg, out moraleDmg, attackerMoraleEnum, defenderMoraleEnum);

                    ResultLine atkLine = new ResultLine(si.GetNameSummary() + "    attacking    " + target.GetNameSummary()
                    + ",    doing " + permDmg + " damage and " + moraleDmg + " morale loss");
                    // Strikes by a human-played unit are logged in green and all others in red.
                    // The loss lines below use dark red for human units and dark green for the
                    // rest.
                    atkLine.LineBrush = si.IsHumanPlayer()  ? Brushes.Green : Brushes.Red;
                    aCombatLog.Add(atkLine);
                    target.ApplyDamage(permDmg, moraleDmg);
                }
            }

            // process any losses

            // hitpoints <= 0 means destroyed
            List<Tuple<Point, SpyItem>> attackerLosses = new List<Tuple<Point, SpyItem>>(), attackerRetreats = new List<Tuple<Point, SpyItem>>();
            List<Tuple<Point, SpyItem>> defenderLosses = new List<Tuple<Point, SpyItem>>(), defenderRetreats = new List<Tuple<Point, SpyItem>>();

            // ------------- attackers
            AddEliminationImage(attackers, attackerLosses, attackerRetreats, mAtkLossImages, mAtkRetreatImages, curRound);
            // Destroyed attackers are removed from the battle's attackers at once, while retreats
            // are only logged here. Both lists then go to ImplementLosses.
            foreach (var unit in from item in attackerLosses select item.Item2)
            {
                ResultLine logLine = new ResultLine("Attacker " + unit.GetNameSummary() + "   destroyed.");
                logLine.LineBrush = unit.IsHumanPlayer() ? Brushes.DarkRed : Brushes.DarkGreen;
                aCombatLog.Add(logLine);
                battleItem.RemoveAttacker(unit.IdValue);
            }
            foreach (var unit in from item in attackerRetreats select item.Item2)
            {
                ResultLine logLine = new ResultLine("Attacker " + unit.GetNameSummary() + "   retreated.");
                logLine.LineBrush = unit.IsHumanPlayer() ? Brushes.DarkRed : Brushes.DarkGreen;
                aCombatLog.Add(logLine);
            }

            // ------------- defenders
            AddEliminationImage(defenders, defenderLosses, defenderRetreats, mDefLossImages, mDefRetreatImages, curRound);
            foreach (var unit in from item in defenderLosses select item.Item2)
            {
                ResultLine logLine = new ResultLine("Defender " + unit.GetNameSummary() + "   destroyed.");
                logLine.LineBrush = unit.IsHumanPlayer() ? Brushes.DarkRed : Brushes.DarkGreen;
                aCombatLog.Add(logLine);
                // Destroyed defenders go through RemoveUnit rather than RemoveAttacker.
                battleItem.RemoveUnit(unit.IdValue);
            }
            foreach (var unit in from item in defenderRetreats select item.Item2)
            {
                ResultLine logLine = new ResultLine("Defender " + unit.GetNameSummary() + "   retreated.");
                logLine.LineBrush = unit.IsHumanPlayer() ? Brushes.DarkRed : Brushes.DarkGreen;
                aCombatLog.Add(logLine);
            }


            // Implement the Destruction or Retreat of units
            battleItem.ImplementLosses(attackerLosses, attackerRetreats, defenderLosses, defenderRetreats);
        }
        // end ResolveBattleRound
        // --------------------------------------------------------------------------------- 
        private void DetermineDamage(bool isFlankingSquare, SpyItem si, 
            Square defenderSq, SpyItem target, int aCurRound, out int permDamage, out int moraleDamage, 
            MoraleEnum aAtkMe, MoraleEnum aDefMe)
        {
            // Shots start from the unit's shot count, are halved in round 1 and are multiplied by
            // 3/2 for a flank and again for a prepared attack, using integer division each time.
            // For example, 4 shots in round 1 give 2, a flank makes 3 and a prepared attack makes
            // 4.
            bool isPrepped = si.IsPreparedAttack();

            int defenderBonus = defenderSq.GetDefenderTerrainBonus();

            int shots = si.GetShots(true);
            if (aCurRound < 2)
                shots /= 2;
            if (isFlankingSquare)
                shots = (shots * 3) / 2;
            if (isPrepped)
                shots = (shots * 3) / 2;
            
            permDamage = 0;
            moraleDamage = 0;
            for (int i = 0; i < shots; i++)
            {
                int toHit = Utility.rnd.Next(100);
                int localPermDmg = 0, localMoraleDmg = 0;
                bool hasPrepBonus = si.IsPreparedAttack();
                int attackMoraleBonus = (aAtkMe == null) ? 0 : aAtkMe.AtkBonus;
                int defMoraleBonus = (aDefMe == null) ? 0 : aDefMe.DefBonus;

                int defBonus;
                // When the target belongs to the owner of the defending square, the striker uses
                // the attacker's attack morale against the defender's defence morale plus the
                // terrain bonus. Otherwise the defending side is striking, so the morale roles
                // swap and terrain gives nothing.
                if (target.SideValue == defenderSq.Owner)   // if the target belongs to the defender, we need to use defenders perspective
                {
                    attackMoraleBonus = (aAtkMe == null) ? 0 : aAtkMe.AtkBonus;
                    defMoraleBonus = (aDefMe == null) ? 0 : aDefMe.DefBonus;
                    defBonus = defenderBonus;
                }
                else
                {
                    attackMoraleBonus = (aDefMe == null) ? 0 : aDefMe.AtkBonus;
                    defMoraleBonus = (aAtkMe == null) ? 0 : aAtkMe.DefBonus;
                    defBonus = 0;
                }

                // The extra 10 applies only when terrain already gives a bonus and the striker is
                // making a prepared attack.
                if ((defBonus > 0) & hasPrepBonus)
                    defBonus += 10;

                // Only a positive attack morale raises the roll, by ten per point. Defence morale
                // always lowers it by ten per point, together with the terrain bonus. For example,
                // a roll of 45 with attack morale 1, terrain 3 and defence morale 0 gives 45 + 10
                // - 3 = 52, which beats 50 and hits.
                if(attackMoraleBonus > 0)
                    toHit += attackMoraleBonus * 10;
                toHit -= (defBonus + defMoraleBonus * 10);
                
                    // if the hit beats the target, we need to determine if it's perm damage or morale damage
                if (toHit > 50)
                {
                    // A miss leaves both local values at zero, so the save roll below only matters
                    // after a morale hit.
                    DetermineDamageType(out localPermDmg, out localMoraleDmg);
                }
                // A successful save, made with the same defBonus, cancels morale damage only;
                // permanent damage always stands.
                if (localMoraleDmg > 0 && target.DoSaveRoll(defBonus))
                {
                    localMoraleDmg = 0;
                }
                permDamage += localPermDmg;
                moraleDamage += localMoraleDmg;
            }
        }
        // end DetermineDamage
        // --------------------------------------------------------------------------------- 
        private void DetermineDamageType(out int pdmg, out int mdmg)
        {
            pdmg = 0;
            mdmg = 0;
            // A roll of 51 to 99, which is 49 of the 100 outcomes, gives 5 to 9 morale damage. A
            // roll of 0 to 50 gives 5 to 9 permanent damage, so exactly one of the two values is
            // non-zero.
            if (Utility.rnd.Next(100) > 50)
            {
                mdmg = 5 + Utility.rnd.Next(5);
                return;
            }
            pdmg = 5 + Utility.rnd.Next(5);
        }
        // end DetermineDamageType
        // --------------------------------------------------------------------------------- 
        private void AddEliminationImage(List<SpyItem> aUnits, List<Tuple<Point, SpyItem>> aLossUnits, List<Tuple<Point, SpyItem>> aRetreatUnits, List<Rectangle> aLossImages, List<Rectangle> aRetreatImages, int aCurRound)
        {
            // Sorts each unit. A unit below 1 hit point is a loss. Otherwise, a unit below 1
            // effective hit point is a retreat from round 3 on; before round 3 it stays. Each
            // chosen unit's sprite is refilled at the current zoom, and its rectangle is kept in
            // the matching image list.
            foreach (SpyItem iter in aUnits)
            {
                var locSq = Utility.Work.Board.GetUnitLocation(iter.IdValue);
                // The stored point holds the column, then the row, or (-1, -1) when the board
                // returns no location for the unit.
                Point loc = locSq == null ? new Point(-1, -1) : new Point(locSq.Col, locSq.Row);
                if (iter.HitPoints < 1)
                {
                    aLossUnits.Add(new Tuple<Point, SpyItem>(loc, iter));
                    string name = Utility.SpaceToUnderscore(iter.NameValue);
                    iter.FillSprite("fspy" + name, 0, 0, SpyItem.StatContents.HIGH, Utility.ZoomImageCpx.ZoomLevel);
                    aLossImages.Add(iter.ImageRect.ToRectangle());
                }
                else if (( iter.GetEffectiveHp() < 1)  && aCurRound >= 3)
                {
                    aRetreatUnits.Add(new Tuple<Point, SpyItem>(loc, iter));
                    string name = Utility.SpaceToUnderscore(iter.NameValue);
                    iter.FillSprite("fspy" + name, 0, 0, SpyItem.StatContents.HIGH, Utility.ZoomImageCpx.ZoomLevel);
                    aRetreatImages.Add(iter.ImageRect.ToRectangle());
                }
            }
        }
        // end AddEliminationImage
        // --------------------------------------------------------------------------------- 
        public List<SpyItem> GetEffectiveUnits(List<SpyItem> aUnits, int curRound, bool aAllowIneffective)
        {
            // Keeps the units that IsAllowedThisRound accepts for the given round and flag, in
            // their original order. An empty input gives an empty list.
            List<SpyItem> sl = new List<SpyItem>();
            foreach (var unit in aUnits)
            {
                if (unit.IsAllowedThisRound(curRound, aAllowIneffective))
                {
                    sl.Add(unit);
                }
            }
            return sl;
        }
        #endregion

        #region Events and Research
        // --------------------------------------------------------------------------------------------------------------------------
        public void DoEvents(Utility.Side curSide, RectCanvas aCanvas, Window aWindow, List<ResultLine> aMessages)
        {
            // Forwards to the event list's CheckEvents with the canvas, the message list, the
            // window and the current side.
            Utility.Work.mEvents.CheckEvents(aCanvas, aMessages, aWindow, curSide);
        }
        // end DoEvents
        // --------------------------------------------------------------------------------------------------------------------------
        public void DoResearch(Utility.Side curSide)
        {
            // Each call spends the whole ScienceAmt. With no valid research, half of it goes to
            // trade: 30 science adds 15 trade.
            PlayerItem player = Utility.Work.mAlliances.GetPlayerFromSide(curSide);

            TechDefItem cur = player.CurrentResearch;
            if (cur == null || cur.TechTypeValue == TechDefItem.TechType.INVALID)
            {
                player.TradeAmt += player.ScienceAmt / 2;
                player.ScienceAmt = 0;
                return;
            }

            TechDefItem td = player.CurrentResearch;
            TechnologyItem ti = player.TechList.GetTechType(td.TechTypeValue);
            // A technology not yet in the list gets a new entry built from its type, 0 and the
            // current science amount.
            if (ti == null)
            {
                ti = new TechnologyItem(td.TechTypeValue, 0, player.ScienceAmt);
                player.TechList.AddItem(ti);
                // AddItem stores a copy, so ti is pointed at the stored entry.
                ti = player.TechList.GetTechType(td.TechTypeValue);
            }
            else
            {
                ti.ProgressValue += player.ScienceAmt;
            }

            player.ScienceAmt = 0;
            // On completion, half the overflow goes to trade and progress is capped at the cost:
            // 120 progress at cost 100 adds 10 trade. The level rises by one, and research resets
            // to the INVALID definition so that the next CompResearchOrders call picks a new one.
            if (ti.ProgressValue >= td.CostValue)
            {
                player.LogLines.Add("research: Researched " + td.DescValue);
                player.TradeAmt += (ti.ProgressValue - td.CostValue) / 2;
                ti.ProgressValue = td.CostValue;
                ti.CurLevelValue++;
                player.CurrentResearch = Utility.Work.TechDefs.GetTechType(TechDefItem.TechType.INVALID);
            }
        }
        // end DoResearch
        // --------------------------------------------------------------------------------------------------------------------------
        public void DoGather(PlayerItem aPlayer)
        {
            // Every town owned by the player's side gathers for that player; with no towns,
            // nothing happens.
            List<Square> townSq = Utility.Work.Board.GetAllTowns().FindAll(x => x.Owner == aPlayer.SideValue);
            if (townSq.Count < 1)
            {
                return;
            }

            foreach (Square sq in townSq)
            {
                sq.Town.DoGathering(aPlayer);
            }
        }
        // end DoGather
        // --------------------------------------------------------------------------------------------------------------------------
        #endregion

    }
}
