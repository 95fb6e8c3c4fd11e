/*
 * Represents one queued build item with its remaining cost, and estimates how many turns each item
 * in a queue needs. CalculateTurnsLeft walks the queue in order and writes each estimate into that
 * item's TurnsLeft. It carries leftover production and the prodDone flag from one item to the
 * next, so several cheap items can finish in the same turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OrcConquestLib
{
    public class BuildQueueCommand //commands a single structure or unit
    {
        public string Name { get; set; }
        /// <summary>
        /// Display text combining the name with the label that CalculateTurnsLeft stores in
        /// TurnsLeft.
        /// </summary>
        public string NameTurns { get => Name + TurnsLeft; }

        public int PointsLeft { get; set; }
        public int OrigCost { get; set; }
        public string TurnsLeft { get; set; }

        public BuildQueueCommand()
        {
            this.Name = "";
            this.PointsLeft = 0;
            this.OrigCost = 0;
            this.TurnsLeft = "";
        }
        public BuildQueueCommand(string aName, int aPointsLeft, int aOrigCost)
        {
            this.Name = aName;
            this.PointsLeft = aPointsLeft;
            this.OrigCost = aOrigCost;
            this.TurnsLeft = "";
        }

        public BuildQueueCommand(BuildQueueCommand aQc)
        {
            this.Name = aQc.Name;
            this.PointsLeft = aQc.PointsLeft;
            this.OrigCost = aQc.OrigCost;
            this.TurnsLeft = aQc.TurnsLeft;
        }
        public override string ToString()
        {
            return "Name='" + Name + "', PointsLeft=" + PointsLeft.ToString() + ", OrigCost=" + OrigCost.ToString();
        }

        /// <summary>
        /// Only the queue head is estimated, and the +1 counts its finishing turn. A null or empty
        /// queue gives "0 turn(s)".
        /// </summary>
        public static string CalculateFirstTurnsLeft(List<BuildQueueCommand> aBuildQueueCmdL, int aIndSaved, int aIndProd)
        {
            int indSaved = aIndSaved;

            int compTurns = 0;
            int leftover;
            bool prodDone = false;

            BuildQueueCommand curCmd = aBuildQueueCmdL != null && aBuildQueueCmdL.Count>0 ? aBuildQueueCmdL[0] : null;

            if (curCmd != null)
            {
                compTurns = curCmd.CalculateCompletion(aIndProd, ref prodDone, indSaved, out leftover) + 1;
            }

            return compTurns.ToString()+" turn(s)";
        }

        public static void CalculateTurnsLeft(List<BuildQueueCommand> aBuildQueue, int aIndSaved, int aIndProd)
        {
            int k;

            int indsaved = aIndSaved;

            // startTurn accumulates, so each label is the turn on which that item finishes,
            // counting from 1. A head item needing 2 whole turns gets "(3 turns)", and a following
            // item paid fully from the leftover also gets 3.
            int startTurn = 1;
            bool prodDone = false;

            for (k = 0; k < aBuildQueue.Count; k++)
            {
                int compTurns;
                int leftover;


                compTurns = aBuildQueue[k].CalculateCompletion(aIndProd, ref prodDone, indsaved, out leftover);
                startTurn += compTurns;

                // Leftover from a finished item funds the next one. prodDone stays true, so that
                // turn's production is not added twice.
                indsaved = leftover;

                aBuildQueue[k].TurnsLeft = "   (" + startTurn.ToString() + " turns)";
            }
        }

        /// <summary>
        /// Works only on its arguments and reads no fields. Example: 13 points against 25 left
        /// gives 12 left, no leftover and false; 30 against 25 gives 0 left, leftover 5 and true.
        /// </summary>
        public bool ProgressBuild(int aIndSaved, int aPointsLeft, out int aLeftOver, out int aNewPointsLeft)
        {
            aNewPointsLeft = aPointsLeft - aIndSaved;
            if (aNewPointsLeft <= 0)
            {
                aLeftOver = -aNewPointsLeft;
                aNewPointsLeft = 0;
                return true;
            }
            else
            {
                aLeftOver = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns the number of whole turns that pass before the finishing turn. Trace with
        /// PointsLeft 25, aIndProd 10 and aIndSaved 3: turn one spends 13, leaving 12; turn two
        /// spends 10, leaving 2. Turn three finishes with 8 over, so it returns 2 with aLeftOver 8.
        /// </summary>
        public int CalculateCompletion(int aIndProd, ref bool prodDone, int aIndSaved, out int aLeftOver)
        {
            int compTurns = 0;

            int k;
            int spendableLeft = PointsLeft;
            int curProd = aIndSaved;

            // After 99 turns without finishing, for example when aIndProd is 0, the loop stops and
            // returns the count so far with aLeftOver 0.
            for (k = 0; k < 99; k++)
            {//usually about 10 turns max; 99 assure we don't have infinite loop
                //if not spent this turn, add this turn's production for use if we will be spending it here
                if (!prodDone)
                {
                    curProd += aIndProd;
                    prodDone = true;
                }

                int newPointsLeft;
                if (true == ProgressBuild(curProd, spendableLeft, out aLeftOver, out newPointsLeft))
                {
                    return compTurns;
                }
                else
                {//start next turn from 0
                    spendableLeft = newPointsLeft;
                    // ProgressBuild gives no left-over when the build is unfinished, so this is 0.
                    curProd = aLeftOver;
                    compTurns++;
                    prodDone = false;
                }
            }

            aLeftOver = 0;
            return compTurns;
        }

        public bool IsUpgradeBuilding()
        {
            return (this.Name.StartsWith("Upgrade"));
        }

    }
}
