/*
 * Holds one ring's list of RingItem offsets, which SetRingDist adds to the destination's column
 * and row to find the cells in that ring.
 */
using System.Collections.Generic;

namespace HexPathLib
{
    public class RING
    {
        public const int RING_LEN = 140;

        //ring array of pointy side up branches from 0 offset
        public List<RingItem> items;
        int dmax;

        public RING()
        {
            items = new List<RingItem>();
            dmax = -1;
        }

        public override string ToString()
        {
            return "RING: count=" + (items != null ? items.Count.ToString() : "null");
        }
    }
}
