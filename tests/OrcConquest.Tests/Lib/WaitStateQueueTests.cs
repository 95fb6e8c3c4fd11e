/*
 * Tests WaitStateQueue, which holds numbered levels 0-9 of state lists, where level n + 1 is the
 * sub-queue of level n. The traces show GetNextWsa reading the first state of the highest
 * non-empty level, so a sub-queue runs fully before the steps left below it, and returning an
 * OrdFin state once every level is empty. ReplaceQueue and ClearQueue also empty every level above
 * the one they touch. Drive plays the part of the main loop: it pops each state and lets a
 * callback queue sub-steps as the handlers do.
 */
using System;
using System.Collections.Generic;
using OrcConquestLib;
using Xunit;
using WaitState = OrcConquestLib.Utility.WaitState;

namespace OrcConquest.Tests
{
    public class WaitStateQueueTests
    {
        /// <summary>
        /// The states run in the order given, first to last.
        /// </summary>
        private static WaitStateWithArgList L(params WaitState[] aStates)
        {
            var list = new WaitStateWithArgList();
            foreach (WaitState s in aStates)
                list.AddState(new WaitStateWithArg(s));
            return list;
        }

        // Pops and records every state until GetNextWsa reports the end, letting aOnPop queue
        // sub-steps the way the handlers do.
        private static List<WaitState> Drive(WaitStateQueue q, Action<WaitState> aOnPop)
        {
            var ran = new List<WaitState>();
            for (WaitStateWithArg next = q.GetNextWsa(); next.CurrentState != WaitState.OrdFin; next = q.GetNextWsa())
            {
                // Assert.Same shows GetNextWsa only peeks: MoveFirstItemToCompleted removes and
                // returns that same item, and without it the loop would see the state again. It
                // pops before aOnPop, so sub-steps are queued after the current step is gone.
                Assert.Same(next, q.MoveFirstItemToCompleted());
                ran.Add(next.CurrentState);
                aOnPop(next.CurrentState);
            }
            return ran;
        }

        [Fact]
        public void ATurnRunsEachSubQueueBeforeTheStepsBelowItAndEndsWhenAllAreEmpty()
        {
            // As StartTurn, EitherTurnSequence and EitherInit queue a human turn.
            var q = new WaitStateQueue(L(WaitState.EitherTurnSeq));
            // EitherProdDwelling is added at level 3 with argument 3 and runs before level 2's
            // ShowResultBox. Then level 1 resumes with CompDoOrders, so ShowResultBox runs once
            // for each level that queued it.
            List<WaitState> ran = Drive(q, s =>
            {
                if (s == WaitState.EitherTurnSeq)
                    q.ReplaceQueue(1, L(WaitState.CenterOnSquare2, WaitState.EitherInit,
                        WaitState.CompDoOrders, WaitState.RedrawBattleSquares, WaitState.ShowResultBox));
                if (s == WaitState.EitherInit)
                    q.ReplaceQueue(2, L(WaitState.CompGather, WaitState.EitherProduction, WaitState.ShowResultBox));
                if (s == WaitState.EitherProduction)
                    q.AddQueue(3, new WaitStateWithArg(WaitState.EitherProdDwelling, 3));
            });

            Assert.Equal(new[] { WaitState.EitherTurnSeq, WaitState.CenterOnSquare2, WaitState.EitherInit,
                WaitState.CompGather, WaitState.EitherProduction, WaitState.EitherProdDwelling,
                WaitState.ShowResultBox, WaitState.CompDoOrders, WaitState.RedrawBattleSquares,
                WaitState.ShowResultBox }, ran);
            // After the run every level is empty, so there is nothing to pop, and a queue built
            // with no levels reports OrdFin at once.
            Assert.Null(q.MoveFirstItemToCompleted());
            Assert.Equal(WaitState.OrdFin, new WaitStateQueue().GetNextWsa().CurrentState);
        }

        [Fact]
        public void ReplacingALevelDropsTheLevelsAboveAndKeepsThoseBelow()
        {
            var q = new WaitStateQueue(new List<WaitStateWithArgList> {
                L(WaitState.BeginSetup), L(WaitState.FinishWhenDone), L(WaitState.CompGather) });

            // Level 2's CompGather is dropped, level 1's content is replaced and level 0's
            // BeginSetup is kept.
            q.ReplaceQueue(1, L(WaitState.StartTurnEntry));

            Assert.Equal(new[] { WaitState.StartTurnEntry, WaitState.BeginSetup }, Drive(q, s => { }));
            // Levels outside 0-9 throw rather than being clipped.
            Assert.Throws<ApplicationException>(() => q.ReplaceQueue(10, L(WaitState.OrdFin)));
            Assert.Throws<ApplicationException>(() => q.AddQueue(-1, new WaitStateWithArg(WaitState.OrdFin)));
        }

        [Fact]
        public void ClearingALevelEmptiesItAndThoseAboveOnly()
        {
            var q = new WaitStateQueue(new List<WaitStateWithArgList> {
                L(WaitState.BeginSetup), L(WaitState.FinishWhenDone), L(WaitState.CompGather) });

            q.ClearQueue(1);

            Assert.Equal(new[] { WaitState.BeginSetup }, Drive(q, s => { }));
        }

        [Theory]
        [InlineData(0, 0, 1)]
        [InlineData(8, 8, 9)]
        [InlineData(9, 9, -1)]
        [InlineData(10, -1, -1)]
        [InlineData("1", -1, -1)]
        [InlineData(null, -1, -1)]
        public void QueueNumbersRunFrom0To9AndTheTopHasNoSubQueue(object aArg, int aQueue, int aSub)
        {
            // Only an int from 0 to 9 is a queue number; 10, the string "1" and null give -1. The
            // sub-queue of n is n + 1, so 8 gives 9, and level 9 has none.
            Assert.Equal(aQueue, WaitStateQueue.GetQueueNumber(aArg));
            if (aQueue >= 0)
                Assert.Equal(aSub, WaitStateQueue.GetSubQueueNumber(aQueue));
        }
    }
}
