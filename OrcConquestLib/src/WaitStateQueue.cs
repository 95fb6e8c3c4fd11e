/*
 * Keeps pending wait states in ten numbered levels and always serves the highest-numbered
 * non-empty level first, so items added to a higher level come out ahead of lower ones. GetNextWsa
 * peeks at that item. MoveFirstItemToCompleted scans the same way, so it retires the item
 * GetNextWsa showed if nothing was added in between. GetSubQueueNumber, AddQueue and ReplaceQueue
 * open and fill higher levels; replacing or clearing a level also empties every level above it.
 * WaitStateWithArg is the queued item: a state, its own list of follow-up states and up to ten
 * untyped arguments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NLog;

namespace OrcConquestLib
{
    public class WaitStateQueue
    {
        // logger options are Trace, Debug, Info, Warn, Error, Fatal.
        static ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds exactly NUM_QUEUES non-null lists after any constructor, indexed by level; index 9
        /// has the highest priority.
        /// </summary>
        List<WaitStateWithArgList> mQueueL = new List<WaitStateWithArgList>();

        private const int NUM_QUEUES = 10;

        public WaitStateQueue()
        {
            for (int ii = 0; ii < NUM_QUEUES; ii++)
            {
                mQueueL.Add(new WaitStateWithArgList());
            }
        }

        /// <summary>
        /// Takes the first ten lists from aQueueL, each passed through the WaitStateWithArgList
        /// copy constructor; missing levels get empty lists and entries past the tenth are dropped.
        /// </summary>
        public WaitStateQueue(List<WaitStateWithArgList> aQueueL)
        {
            mQueueL.Clear();

            for (int ii = 0; ii < NUM_QUEUES; ii++)
            {
                if (ii >= aQueueL.Count)
                {
                    mQueueL.Add(new WaitStateWithArgList());  // don't want null to enter the queue
                }
                else
                {
                    mQueueL.Add(new WaitStateWithArgList(aQueueL[ii]));
                }
            }
        }


        /// <summary>
        /// Seeds level 0 from aQueue0 and leaves levels 1 to 9 empty.
        /// </summary>
        public WaitStateQueue(WaitStateWithArgList aQueue0)
        {
            mQueueL.Clear();
            for (int ii = 0; ii < NUM_QUEUES; ii++)
            {
                if (0 == ii)
                {
                    mQueueL.Add(new WaitStateWithArgList(aQueue0));
                }
                else
                {
                    mQueueL.Add(new WaitStateWithArgList());   // don't want null to enter the queue
                }
            }

        }

        /// <summary>
        /// Reports the item count per level, as in "wsQueue: 10 Queues: Q0 (2), Q1 (0)" and so on.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(mQueueL.Count.ToString() + " Queues: ");
            for (int ii = 0; ii < mQueueL.Count; ii++)
            {
                int cnt = mQueueL[ii].GetCount();
                if (ii != 0) sb.Append(", ");
                sb.Append("Q" + ii.ToString() + " (" + cnt.ToString() + ")");
            }

            return "wsQueue: " + sb.ToString();
        }

        /// <summary>
        /// Peeks at the front item of the highest-numbered non-empty level without removing it.
        /// When all levels are empty it returns OrdFin, which ends the chain.
        /// </summary>
        public WaitStateWithArg GetNextWsa()
        {
            for (int ii = NUM_QUEUES - 1; ii >= 0; ii--)
            {
                WaitStateWithArgList whL = mQueueL[ii];

                if (null != whL && whL.GetCount() > 0)
                {
                    return whL.GetFirstItem();
                }
            }

            // All lists are empty: the chain ends here
            return new WaitStateWithArg(Utility.WaitState.OrdFin);
        }

        /// <summary>
        /// Same top-down scan as GetNextWsa, with removal left to that level's list; unlike
        /// GetNextWsa it returns null when every level is empty.
        /// </summary>
        public WaitStateWithArg MoveFirstItemToCompleted()
        {
            for (int ii = NUM_QUEUES - 1; ii >= 0; ii--)
            {
                WaitStateWithArgList whL = mQueueL[ii];

                if (null != whL && whL.GetCount() > 0)
                {
                    return whL.MoveFirstItemToCompleted();
                }
            }

            return null;
        }

        /// <summary>
        /// Installs aList as level queueNum and resets every higher level to a new empty list, so
        /// nothing left above can be served ahead of it; lower levels are untouched.
        /// </summary>
        public void ReplaceQueue(int queueNum, WaitStateWithArgList aList)
        {
            if (!IsValidQueueNumber(queueNum))
            {
                throw new ApplicationException("ReplaceQueue: queueNum=" + queueNum.ToString() + " beyond end of list");
            }
            mQueueL[queueNum] = new WaitStateWithArgList(aList);

            for (int ii = queueNum + 1; ii < NUM_QUEUES; ii++)
            {
                mQueueL[ii] = new WaitStateWithArgList();
            }
        }

        /// <summary>
        /// Empties the existing lists in place rather than replacing them, and logs a warning each
        /// time.
        /// </summary>
        public void Clear()
        {
            logger.Warn("WaitStateQueue: Clear() called");
            foreach (WaitStateWithArgList whL in mQueueL)
            {
                whL.Clear();
            }
        }

        public void ClearQueue(int aQueueNum)
        {
            if (!IsValidQueueNumber(aQueueNum))
            {
                throw new ApplicationException("ClearQueue: queueNum=" + aQueueNum.ToString() + " beyond end of list");
            }

            // We are not clearing queues before current queue. We may want to change this later, but for now that's the rule.
            for (int ii = aQueueNum; ii < NUM_QUEUES; ii++)
            {
                mQueueL[ii].Clear();
            }
        }

        /// <summary>
        /// Accepts only a boxed int from 0 to 9: 3 gives 3, while 12, null or the string "3" give
        /// -1.
        /// </summary>
        public static int GetQueueNumber(object otherArg1)
        {
            if (otherArg1 is int crrInt)
            {
                if (IsValidQueueNumber(crrInt))
                {
                    return crrInt;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gives the level just above aCurQueue, or -1 from level 9, since there is no level 10.
        /// </summary>
        public static int GetSubQueueNumber(int aCurQueue)
        {
            if (IsValidQueueNumber(aCurQueue + 1))
            {
                return aCurQueue + 1;
            }

            return -1;
        }

        /// <summary>
        /// A null level counts as invalid rather than throwing.
        /// </summary>
        public static bool IsValidQueueNumber(int? aQueueNum)
        {
            if (null == aQueueNum)
            {
                return false;
            }

            if (0 <= aQueueNum && NUM_QUEUES > aQueueNum)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends to the end of one level; an out-of-range level is logged and thrown rather than
        /// ignored.
        /// </summary>
        public void AddQueue(int aQueueNum, WaitStateWithArg waitStateWithArg)
        {
            if (false == IsValidQueueNumber(aQueueNum))
            {
                logger.Error("AddQueue: Invalid aQueueNum=" + aQueueNum.ToString());
                throw new ApplicationException("AddQueue: Invalid aQueueNum=" + aQueueNum.ToString());
            }

            mQueueL[aQueueNum].AddState(waitStateWithArg);
        }

    } //class WaitStateQueue

    /// <summary>
    /// One queued step: CurrentState names the action, NextStates holds its follow-up steps, and
    /// OtherArg1 to OtherArg10 carry untyped data.
    /// </summary>
    public class WaitStateWithArg
    {
        public Utility.WaitState CurrentState { get; set; }
        public WaitStateWithArgList NextStates { get; set; }

        public object OtherArg1 { get; set; }
        public object OtherArg2 { get; set; }
        public object OtherArg3 { get; set; }
        public object OtherArg4 { get; set; }
        public object OtherArg5 { get; set; }
        public object OtherArg6 { get; set; }
        public object OtherArg7 { get; set; }
        public object OtherArg8 { get; set; }
        public object OtherArg9 { get; set; }
        public object OtherArg10 { get; set; }
        public WaitStateWithArg(Utility.WaitState aCurrentState, 
            object aOtherArg1 = null, object aOtherArg2 = null, object aOtherArg3 = null, 
            object aOtherArg4 = null, object aOtherArg5 = null, object aOtherArg6 = null, 
            object aOtherArg7 = null, object aOtherArg8 = null, object aOtherArg9 = null, 
            object aOtherArg10 = null)
        {
            CurrentState = aCurrentState;
            // Each instance gets its own empty NextStates list, so follow-ups are not shared
            // between items.
            NextStates = new WaitStateWithArgList();

            OtherArg1 = aOtherArg1;
            OtherArg2 = aOtherArg2;
            OtherArg3 = aOtherArg3;
            OtherArg4 = aOtherArg4;
            OtherArg5 = aOtherArg5;
            OtherArg6 = aOtherArg6;
            OtherArg7 = aOtherArg7;
            OtherArg8 = aOtherArg8;
            OtherArg9 = aOtherArg9;
            OtherArg10 = aOtherArg10;
        }

        /// <summary>
        /// A call with a state and one argument binds to this overload, because it needs no
        /// optional parameters; the result matches the longer constructor with only OtherArg1 set.
        /// </summary>
        public WaitStateWithArg(Utility.WaitState aCurrentState, object aArg)
        {
            CurrentState = aCurrentState;
            NextStates = new WaitStateWithArgList();
            OtherArg1 = aArg;
            OtherArg2 = null;
            OtherArg3 = null;
            OtherArg4 = null;
            OtherArg5 = null;
            OtherArg6 = null;
            OtherArg7 = null;
            OtherArg8 = null;
            OtherArg9 = null;
            OtherArg10 = null;

        }
        /// <summary>
        /// Shows only whether the first three arguments are set, not their values.
        /// </summary>
        public override string ToString()
        {
            return "wsa: CurrentState=" + CurrentState.ToString() + ", NextStates=" + (NextStates?.GetCount().ToString() ?? "null") +
                   ", Other1=" + ((OtherArg1 != null) ? "set" : "null") + 
                   ", Other2=" + ((OtherArg2 != null) ? "set" : "null") + 
                   ", Other3=" + ((OtherArg3 != null) ? "set" : "null");
        }

    }
}
