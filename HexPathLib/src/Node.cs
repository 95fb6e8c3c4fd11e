/*
 * Holds one grid cell's position, walkability and terrain cost, plus the per-search A* state
 * (Parent, G, H, derived F and RingFromDest) that AStarPathfinding rewrites on each FindPath call.
 * A copy constructor duplicates every field except Parent, and CreateSampleGrid builds a small
 * test grid.
 */
namespace HexPathLib
{
    public class Node
    {
        public int X { get; set; }
        public int Y { get; set; }
        public bool IsWalkable { get; set; }
        public Node Parent { get; set; }
        public int TerrainCost { get; set; }
        public int G { get; set; }
        public int H { get; set; }
        /// <summary>
        /// Computed on each read, so F always reflects the latest G and H.
        /// </summary>
        public int F => G + H;

        /// <summary>
        /// Arguments are row (y) then column (x), matching grid[y, x] indexing.
        /// </summary>
        public Node(int y, int x, int aCost, bool isWalkable)
        {
            X = x;
            Y = y;
            H = 0; G = 0;
            TerrainCost = aCost;
            IsWalkable = isWalkable;
            RingFromDest = 999; //large number
        }

        /// <summary>
        /// Parent is not copied, so the copy starts with no path link.
        /// </summary>
        public Node(Node aFrom)
        {
            X = aFrom.X;
            Y = aFrom.Y;
            H = aFrom.H;
            G = aFrom.G;
            TerrainCost = aFrom.TerrainCost;
            IsWalkable = aFrom.IsWalkable;
            RingFromDest = aFrom.RingFromDest;
        }

        /// <summary>
        /// 999 marks cells no ring reached; SetRingDist overwrites it for cells near the
        /// destination.
        /// </summary>
        public int RingFromDest;

        public override string ToString()
        {
            return "Y=" + Y.ToString() + ", X=" + X.ToString() + ",IsWalkable=" + IsWalkable.ToString() + ", TerCost="
                + TerrainCost.ToString() + ", RingFromDest=" + RingFromDest.ToString() + "  (F(total)=" + F.ToString()
                + ", G(from start)=" + G.ToString() + ", H(Heur to end)=" + H.ToString() + ")";
        }

        /// <summary>
        /// Fills an aYDim by aXDim grid with walkable cost-1 cells, then sets cost 4 at (y,x) =
        /// (2,2), (3,2), (4,2), (3,1) and blocks column 3 for rows 0 to 2. The grid needs at least
        /// 5 rows and 4 columns, or these writes throw IndexOutOfRangeException.
        /// </summary>
        public static Node[,] CreateSampleGrid(int aYDim, int aXDim)
        {
            Node[,] grid = new Node[aYDim, aXDim];
            for (int y = 0; y < aYDim; y++)
            {
                for (int x = 0; x < aXDim; x++)
                {
                    grid[y, x] = new Node(y, x, 1, true);
                }
            }
            grid[2, 2].TerrainCost = 4;
            grid[3, 2].TerrainCost = 4;
            grid[4, 2].TerrainCost = 4;
            grid[3, 1].TerrainCost = 4;
            grid[2, 3].IsWalkable = false;
            grid[1, 3].IsWalkable = false;
            grid[0, 3].IsWalkable = false;
            return grid;
        }
    }
}
