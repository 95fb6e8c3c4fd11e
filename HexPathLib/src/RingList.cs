using System.Collections.Generic;

namespace HexPathLib
{
    /// <summary>
    /// The rings around a centre hex for one column parity: ring n holds the row/column offsets of
    /// the hexes exactly n steps away, ring 0 the centre itself. Alternate columns are shifted, so
    /// even and odd centre columns each get their own list.
    /// </summary>
    public class RingList
    {
        /// <summary>
        /// Enough rings to reach across the largest generated board.
        /// </summary>
        public const int NUM_RINGS = 120;

        private List<RING> mRings = new List<RING>();

        /// <summary>
        /// The rings are walked outwards from the centre with the same neighbour tables as
        /// AStarPathfinding, so ring distance is the board's step distance.
        /// </summary>
        private RingList(int aColParity)
        {
            HashSet<(int, int)> seen = new HashSet<(int, int)> { (0, 0) };
            RING ring = new RING();
            ring.items.Add(new RingItem("0", "0"));
            mRings.Add(ring);
            for (int n = 1; n < NUM_RINGS; n++)
            {
                RING next = new RING();
                foreach (RingItem it in ring.items)
                {
                    bool even = ((aColParity + it.col) & 1) == 0;
                    int[] dirsX = even ? AStarPathfinding.DirsEX : AStarPathfinding.DirsOX;
                    int[] dirsY = even ? AStarPathfinding.DirsEY : AStarPathfinding.DirsOY;
                    for (int i = 0; i < 6; i++)
                    {
                        int row = it.row + dirsY[i];
                        int col = it.col + dirsX[i];
                        if (seen.Add((row, col)))
                            next.items.Add(new RingItem(row.ToString(), col.ToString()));
                    }
                }
                mRings.Add(next);
                ring = next;
            }
        }

        public static void LoadRingLists(ref RingList aEven, ref RingList aOdd)
        {
            aEven = new RingList(0);
            aOdd = new RingList(1);
        }

        public RING GetItem(int aRing)
        {
            return mRings[aRing];
        }

        public List<RingItem> GetAllRingItemsWithinDistance(int aDistance, bool aIncludeSelf)
        {
            List<RingItem> items = new List<RingItem>();
            for (int n = aIncludeSelf ? 0 : 1; n <= aDistance && n < mRings.Count; n++)
                items.AddRange(mRings[n].items);
            return items;
        }
    }
}
