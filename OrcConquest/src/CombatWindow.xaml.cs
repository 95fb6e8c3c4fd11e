using CommonLib;
using NLog;
using OrcConquestLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using WpfGameLib;

namespace OrcConquest
{
    /// <summary>
    /// Modal battle screen for a battle that involves the human player. Each click of End Round
    /// runs one round, up to six, on the window's own board and its own wait-state queue. The
    /// caller's queue (aQueueNum, aNextStates) is not touched: the caller resumes it after the
    /// dialog closes.
    /// </summary>
    public partial class CombatWindow : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const int MAX_ROUNDS = 6;

        private Square mDefSq;
        private Action<object> mHandleWaitState;
        private MasterController mMasterController;
        private BattleItem mBattle;
        private List<Square> mSquares;
        private List<ResultLine> mCombatLog = new List<ResultLine>();
        private int mRound = 0;
        private bool mBattleOver = false;

        public CombatWindow(Square aDefSq, Action<object> aHandleWaitState, int aQueueNum,
            WaitStateQueue aNextStates, AirBurstSupport aAbs, BrushHolder aBh, MasterController aMc)
        {
            InitializeComponent();

            mDefSq = aDefSq;
            mHandleWaitState = aHandleWaitState;
            mMasterController = aMc;
            mBattle = Utility.Work.Board.AttacksThisTurnL.GetByDefenderSquare(aDefSq.ToSqRc());
            // The defender square comes first, as the battle states expect.
            mSquares = mBattle.GetSquares(BattleItem.RequestType.ALL);

            board1.Init(aHandleWaitState, Utility.Work.Board.GetNumCols(),
                Utility.Work.Board.GetNumRows(), aAbs, aBh);
            board1.mUpdateCombatWindow = UpdateCombatWindow;
            board1.OnLeftButtonUp += Board1_OnLeftButtonUp;
            combatLogLb.ItemsSource = mCombatLog;
            roundLbl.Content = "Round 1 of " + MAX_ROUNDS;
        }

        /// <summary>
        /// Drawn once the board has its size and the zoom its board set on loading.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            mMasterController.CenterOnSquare(mDefSq.Col, mDefSq.Row, true, board1);
        }

        private void roundBtn_Click(object sender, RoutedEventArgs e)
        {
            WglUtility.ButtonActionExceptionLogging(RoundAction, "roundBtn_Click", "End Round button");
        }

        /// <summary>
        /// Queues one round: bursts, resolution, advance, losses, redraw. The bursts and the
        /// resolution continue the queue themselves once their animation is done, and
        /// UpdateWindowLosses calls back UpdateCombatWindow at the end of the round.
        /// </summary>
        private void RoundAction()
        {
            if (mBattleOver)
            {
                Close();
                return;
            }

            ++mRound;
            roundBtn.IsEnabled = false;
            logger.Info("CombatWindow: round " + mRound);

            List<SpyItem> attackers = mBattle.GetUnits(BattleItem.RequestType.ATTACKER);
            List<SpyItem> defenders = mBattle.GetUnits(BattleItem.RequestType.DEFENDER);
            mHandleWaitState(new WaitStateQueue(new WaitStateWithArgList(
                new WaitStateWithArg(Utility.WaitState.DrawBattleBursts, board1, mSquares, mRound),
                new WaitStateWithArg(Utility.WaitState.ResolveBattle, board1, mSquares,
                    attackers, defenders, mRound, mCombatLog),
                new WaitStateWithArg(Utility.WaitState.AdvanceAfterCombat, board1, mSquares,
                    attackers, defenders, mRound),
                new WaitStateWithArg(Utility.WaitState.UpdateWindowLosses, board1),
                new WaitStateWithArg(Utility.WaitState.RedrawBattleSquares, board1))));
        }

        /// <summary>
        /// End of a round: adds the round's loss and retreat images and the log lines. The battle
        /// ends when AdvanceAfterCombat has ended it or the last round is done; in the latter case
        /// it is ended here, before the closing redraw.
        /// </summary>
        private void UpdateCombatWindow(AirBurstSupport aAbs)
        {
            AddImages(atkLossPanel, aAbs.mAtkLossImages);
            AddImages(atkRetreatPanel, aAbs.mAtkRetreatImages);
            AddImages(defLossPanel, aAbs.mDefLossImages);
            AddImages(defRetreatPanel, aAbs.mDefRetreatImages);
            combatLogLb.Items.Refresh();
            if (mCombatLog.Count > 0)
            {
                combatLogLb.ScrollIntoView(mCombatLog[mCombatLog.Count - 1]);
            }

            if (aAbs.mBattleOver || mRound >= MAX_ROUNDS)
            {
                if (!aAbs.mBattleOver)
                {
                    mBattle.EndBattle();
                }
                mBattleOver = true;
                roundLbl.Content = "Battle over";
                roundBtn.Content = "Close";
            }
            else
            {
                roundLbl.Content = "Round " + (mRound + 1) + " of " + MAX_ROUNDS;
            }
            roundBtn.IsEnabled = true;
        }

        private static void AddImages(WrapPanel aPanel, List<Rectangle> aImages)
        {
            foreach (Rectangle rect in aImages)
            {
                aPanel.Children.Add(rect);
            }
        }

        /// <summary>
        /// A click on a unit shows its battle details.
        /// </summary>
        private void Board1_OnLeftButtonUp(Point? aWinPoint, SquareDisplayBoardUc aUc)
        {
            SelectedCoordHex sch = aUc.GetSelectedHexFromMousePos(aWinPoint);
            if (sch == null || sch.SelType != SelectedCoordHex.SelectType.SHAPE)
            {
                return;
            }

            Square sq = Utility.Work.Board.GetSquare(sch.Hex.Row, sch.Hex.Col);
            SpyItem unit = sq?.GetUnitByImageName(sch.Rect.Name);
            if (unit == null)
            {
                return;
            }
            new UnitInfoForm(unit, sq, mBattle) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// The window stays open until the battle is over, so a battle is never left half fought.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!mBattleOver)
            {
                e.Cancel = true;
            }
        }
    }
}
