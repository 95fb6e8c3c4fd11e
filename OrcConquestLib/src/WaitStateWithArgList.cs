/*
 * Keeps an ordered queue of WaitStateWithArg items, with pending ones in CurrentItems and finished
 * ones in CompletedItems. MoveFirstItemToCompleted takes from the front of CurrentItems and
 * appends to CompletedItems, so both lists keep arrival order. The constructors build new lists
 * and skip null entries.
 */
using System.Collections.Generic;

namespace OrcConquestLib
{
    public class WaitStateWithArgList
    {
        public List<WaitStateWithArg> CurrentItems;
        public List<WaitStateWithArg> CompletedItems;

        public WaitStateWithArgList()
        {
            Clear();
        }

        /// <summary>
        /// Non-null arguments are added in parameter order and nulls are skipped, so (a, null, b)
        /// gives CurrentItems [a, b].
        /// </summary>
        public WaitStateWithArgList(WaitStateWithArg aArg1, WaitStateWithArg aArg2 = null, WaitStateWithArg aArg3 = null, WaitStateWithArg aArg4 = null,
            WaitStateWithArg aArg5 = null, WaitStateWithArg aArg6 = null, WaitStateWithArg aArg7 = null, WaitStateWithArg aArg8 = null,
            WaitStateWithArg aArg9 = null, WaitStateWithArg aArg10 = null)
        {
            CurrentItems = new List<WaitStateWithArg>();
            CompletedItems = new List<WaitStateWithArg>();

            if (aArg1 != null) { CurrentItems.Add(aArg1); }
            if (aArg2 != null) { CurrentItems.Add(aArg2); }
            if (aArg3 != null) { CurrentItems.Add(aArg3); }
            if (aArg4 != null) { CurrentItems.Add(aArg4); }
            if (aArg5 != null) { CurrentItems.Add(aArg5); }
            if (aArg6 != null) { CurrentItems.Add(aArg6); }
            if (aArg7 != null) { CurrentItems.Add(aArg7); }
            if (aArg8 != null) { CurrentItems.Add(aArg8); }
            if (aArg9 != null) { CurrentItems.Add(aArg9); }
            if (aArg10 != null) { CurrentItems.Add(aArg10); }
        }

        /// <summary>
        /// The passed list is not kept; its non-null items are copied into a new CurrentItems.
        /// </summary>
        public WaitStateWithArgList(List<WaitStateWithArg> aArgs)
        {
            Clear();
            foreach (WaitStateWithArg ws in aArgs)
            {
                if (ws == null)
                    continue;
                CurrentItems.Add(ws);
            }
        }

        /// <summary>
        /// A null source gives two empty lists. The lists are new, but the item objects are shared
        /// with the source.
        /// </summary>
        public WaitStateWithArgList(WaitStateWithArgList aArgL)
        {
            Clear();

            if (aArgL == null)
                return;

            foreach (WaitStateWithArg ws in aArgL.CurrentItems)
            {
                if (ws == null)
                    continue;
                CurrentItems.Add(ws);
            }

            foreach (WaitStateWithArg ws in aArgL.CompletedItems)
            {
                if (ws == null)
                    continue;
                CompletedItems.Add(ws);
            }
        }

        public override string ToString()
        {
            return "wswaL: CurrentItems=" + CurrentItems.Count.ToString()
                + ", CompletedItems=" + CompletedItems.Count.ToString();
        }

        /// <summary>
        /// Returns null when nothing is pending. For example, Current [a, b] and Completed []
        /// become Current [b] and Completed [a], and a is returned.
        /// </summary>
        public WaitStateWithArg MoveFirstItemToCompleted()
        {
            if (CurrentItems.Count < 1)
                return null;

            WaitStateWithArg ws = CurrentItems[0];
            CurrentItems.RemoveAt(0);
            CompletedItems.Add(ws);
            return ws;
        }

        /// <summary>
        /// Reads the front item without removing it, unlike MoveFirstItemToCompleted.
        /// </summary>
        public WaitStateWithArg GetFirstItem()
        {
            if (CurrentItems == null)
                return null;
            if (CurrentItems.Count < 1)
                return null;

            return CurrentItems[0];
        }

        internal int GetCount()
        {
            if (CurrentItems == null)
                return (0);

            return (CurrentItems.Count);
        }

        /// <summary>
        /// Assigns new lists instead of emptying the old ones, so references taken earlier keep
        /// their old contents.
        /// </summary>
        public void Clear()
        {
            CurrentItems = new List<WaitStateWithArg>();
            CompletedItems = new List<WaitStateWithArg>();
        }

        /// <summary>
        /// Appends to the end of the queue and does not filter out null, unlike the constructors.
        /// </summary>
        public void AddState(WaitStateWithArg waitStateWithArg)
        {
            CurrentItems.Add(waitStateWithArg);
        }
    }
}
