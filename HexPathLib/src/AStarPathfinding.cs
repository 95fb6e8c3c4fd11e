/*
 * Finds a path on a rectangular grid of hex cells stored as Node[row, col], using A*. FindPath
 * first resets each node's Parent, G and H. SetRingDist then writes each cell's ring distance from
 * the destination using the offset tables passed to the constructor, and that ring number serves
 * as the heuristic. The search keeps an unsorted open list and a closed set, picks the lowest F by
 * linear scan, expands neighbours chosen by column parity, and rebuilds the path by following
 * Parent links. Node state is changed in place, so two calls can't search one grid at the same
 * time.
 */
using System;
using System.Collections.Generic;

namespace HexPathLib
{
    public class AStarPathfinding
    {
        /// <summary>
        /// Ring offset tables for destinations in even columns; oddR is used when the destination
        /// column is odd.
        /// </summary>
        private RingList evenR;
        private RingList oddR;

        public AStarPathfinding(RingList aEvenR, RingList aOddR)
        {
            evenR = aEvenR;
            oddR = aOddR;
        }

        public List<Node> FindPath(Node[,] grid, Node start, Node end)
        {
            // Returns null at once when either endpoint is missing or blocked.
            if (start == null || !start.IsWalkable || end == null || !end.IsWalkable)
                return null;

            // clear all costs in the grid
            foreach (Node node in grid)
            {
                // Clearing Parent matters because ReconstructPath stops at the first null Parent,
                // so the start must have none.
                node.Parent = null;
                node.G = 0;
                node.H = 0;
            }

            // Must run before the search loop, since GetHeuristic reads RingFromDest.
            SetRingDist(grid, end.Y, end.X);

            List<Node> openList = new List<Node> { start };
            HashSet<Node> closedList = new HashSet<Node>();

            while (openList.Count > 0)
            {
                Node current = GetNodeWithLowestF(openList);
                if (current == end)
                    return ReconstructPath(current);

                openList.Remove(current);
                closedList.Add(current);

                foreach (Node neighbor in GetNeighbors(grid, current))
                {
                    if (closedList.Contains(neighbor) || !neighbor.IsWalkable)
                        continue;

                    // The step cost is the terrain cost of the node being left, not of the
                    // neighbour entered; e.g. leaving a cost-4 cell with G=2 gives each neighbour
                    // a tentative G of 6.
                    int tentativeG = current.G + current.TerrainCost;

                    // A neighbour already open is only re-parented when the new G is strictly
                    // lower, so ties keep the first parent found.
                    if (!openList.Contains(neighbor))
                        openList.Add(neighbor);
                    else if (tentativeG >= neighbor.G)
                        continue;

                    neighbor.Parent = current;
                    neighbor.G = tentativeG;
                    neighbor.H = GetHeuristic(neighbor, end);
                }
            }
            return null;
        }

        //odd or even pointy-side-up offsets
        internal static readonly int[] DirsEY = { -1, -1, -1, 0, 1, 0 };
        internal static readonly int[] DirsEX = { -1, 0, 1, 1, 0, -1 };
        internal static readonly int[] DirsOY = { 0, -1, 0, 1, 1, 1 };
        internal static readonly int[] DirsOX = { -1, 0, 1, 1, 0, -1 };

        /// <summary>
        /// Labels cells by ring distance from (aRow, aCol): 0 for the destination, 1 to 19 for
        /// cells the ring tables reach, and 999 for every other cell. The loop stops early once no
        /// offset in a whole ring lands on the grid.
        /// </summary>
        private void SetRingDist(Node[,] grid, int aRow, int aCol)
        {
            //clear all nodes' rings set
            for (int y = 0; y < grid.GetLength(0); y++)
                for (int x = 0; x < grid.GetLength(1); x++)
                    grid[y, x].RingFromDest = 999;

            // set our dest node ring to 0
            grid[aRow, aCol].RingFromDest = 0;

            bool found = false;
            for (int ring = 1; ring < 20; ring++)
            {                
                RING ringOffs = aCol % 2 == 0 ? evenR.GetItem(ring) : oddR.GetItem(ring);
                found = false;
                foreach (RingItem it in ringOffs.items)
                {
                    int x = aCol + it.col;
                    int y = aRow + it.row;

                    if (x >= 0 && x < grid.GetLength(1) && y >= 0 && y < grid.GetLength(0))
                    { 
                        grid[y, x].RingFromDest = ring;
                        found = true;
                    }
                }
                if (!found)
                    break;
            }
        }

        /// <summary>
        /// Strict &lt; keeps the earliest node on ties; the list must be non-empty, which
        /// FindPath's loop condition ensures.
        /// </summary>
        private Node GetNodeWithLowestF(List<Node> nodes)
        {
            Node lowest = nodes[0];
            foreach (Node node in nodes)
            {
                if (node.F < lowest.F)
                    lowest = node;
            }
            return lowest;
        }

        /// <summary>
        /// Offsets depend on column parity; e.g. Y=2, X=3 (odd) gives (Y,X) neighbours (2,2),
        /// (1,3), (2,4), (3,4), (3,3), (3,2). Off-grid cells are dropped, so edge cells get fewer
        /// than six.
        /// </summary>
        private List<Node> GetNeighbors(Node[,] grid, Node node)
        {
            int [] dirsX = node.X % 2 == 0 ? DirsEX : DirsOX;
            int [] dirsY = node.X % 2 == 0 ? DirsEY : DirsOY;
            List<Node> neighbors = new List<Node>();
            for (int i = 0; i < 6; i++)             {
                int x = node.X + dirsX[i];
                int y = node.Y + dirsY[i];
                if (x >= 0 && x < grid.GetLength(1) && y >= 0 && y < grid.GetLength(0))
                {
                    neighbors.Add(grid[y, x]);
                }
            }
            return neighbors;
        }

        private int GetHeuristic(Node node, Node end)
        {
            return node.RingFromDest;
        }

        /// <summary>
        /// Walks Parent links back from the end, then reverses so the list runs from start to end
        /// with both included.
        /// </summary>
        private List<Node> ReconstructPath(Node endNode)
        {
            List<Node> path = new List<Node>();
            for (Node n = endNode; n != null; n = n.Parent)
                path.Add(n);
            path.Reverse();
            return path;
        }
    }
}
