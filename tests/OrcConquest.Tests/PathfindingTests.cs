/*
 * Tests the two pathfinders in HexPathLib. AStarPathfinding searches a Node grid using the even-
 * and odd-column ring tables for its neighbour offsets. Pathfinding.FindPath works on
 * cube-coordinate Hex values, with a predicate that says which hexes may be entered. The static
 * constructor loads the ring tables once, and every test shares them without changing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HexPathLib;
using Xunit;

namespace OrcConquest.Tests
{
    public class PathfindingTests
    {
        private static RingList even, odd;

        static PathfindingTests()
        {
            RingList.LoadRingLists(ref even, ref odd);
        }

        /// <summary>
        /// Every node is built with the same cost and flag, so each test differs only in the nodes
        /// it changes afterwards.
        /// </summary>
        private static Node[,] Grid(int aRows, int aCols)
        {
            Node[,] grid = new Node[aRows, aCols];
            for (int y = 0; y < aRows; y++)
                for (int x = 0; x < aCols; x++)
                    grid[y, x] = new Node(y, x, 1, true);
            return grid;
        }

        [Fact]
        public void Ring1IsTheColumnsSixNeighbours()
        {
            var evenRing = even.GetItem(1).items.Select(i => (i.row, i.col)).OrderBy(p => p);
            var oddRing = odd.GetItem(1).items.Select(i => (i.row, i.col)).OrderBy(p => p);
            // Sorted by row offset, then column offset. An even column reaches both diagonals
            // above it, an odd column both diagonals below, matching odd columns sitting half a
            // hex lower.
            Assert.Equal(new[] { (-1, -1), (-1, 0), (-1, 1), (0, -1), (0, 1), (1, 0) }, evenRing);
            Assert.Equal(new[] { (-1, 0), (0, -1), (0, 1), (1, -1), (1, 0), (1, 1) }, oddRing);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void RingsHoldSixTimesTheirDistanceAndNothingTwice(int aParity)
        {
            RingList rl = aParity == 0 ? even : odd;
            // Ring 0 is the single offset (0, 0). Within distance 3 there are 1 + 6 + 12 + 18 = 37
            // distinct offsets, and excluding the centre leaves 36.
            Assert.Equal((0, 0), (rl.GetItem(0).items[0].row, rl.GetItem(0).items[0].col));
            for (int n = 1; n < 20; n++)
                Assert.Equal(6 * n, rl.GetItem(n).items.Count);
            var within = rl.GetAllRingItemsWithinDistance(3, true);
            Assert.Equal(1 + 6 + 12 + 18, within.Select(i => (i.row, i.col)).Distinct().Count());
            Assert.Equal(6 + 12 + 18, rl.GetAllRingItemsWithinDistance(3, false).Count);
        }

        [Fact]
        public void AStarGoesAroundABlockedHexByTheCheapestRoute()
        {
            Node[,] grid = Grid(3, 5);
            grid[1, 2].IsWalkable = false;
            // With (1, 2) blocked, the route below through (2, 2) costs 5 at that hex, so the path
            // from (1, 0) to (1, 4) runs along row 0 instead; the list includes both ends.
            grid[2, 2].TerrainCost = 5;   // the route below is dearer than the one above
            List<Node> path = new AStarPathfinding(even, odd).FindPath(grid, grid[1, 0], grid[1, 4]);
            Assert.Equal(new[] { (1, 0), (0, 1), (0, 2), (0, 3), (1, 4) }, path.Select(n => (n.Y, n.X)));
        }

        [Fact]
        public void AStarReturnsNullWhenTheGoalIsWalledOff()
        {
            Node[,] grid = Grid(3, 5);
            // Even column 4 gives (1, 4) the neighbours (0, 3), (0, 4), (1, 3) and (2, 4); the
            // other two fall off the grid, so blocking these four cuts the goal off.
            foreach (var (y, x) in new[] { (0, 3), (0, 4), (1, 3), (2, 4) })
                grid[y, x].IsWalkable = false;
            Assert.Null(new AStarPathfinding(even, odd).FindPath(grid, grid[1, 0], grid[1, 4]));
        }

        private static bool OnSmallMap(Hex h, HashSet<Hex> aBlocked)
        {
            // The largest of |Q|, |R| and |S| is the cube distance from the origin, so the map is
            // the radius-3 hexagon minus the blocked hexes.
            return Math.Max(Math.Abs(h.Q), Math.Max(Math.Abs(h.R), Math.Abs(h.S))) <= 3 && !aBlocked.Contains(h);
        }

        [Fact]
        public void HexPathGoesAroundABlockedHex()
        {
            var blocked = new HashSet<Hex> { new Hex(1, 0) };
            // (1, 0) is the only hex one step from both (0, 0) and (2, 0), so blocking it forces a
            // 3-step detour: 4 hexes counting both ends.
            List<Hex> path = Pathfinding.FindPath(new Hex(0, 0), new Hex(2, 0), h => OnSmallMap(h, blocked));
            Assert.Equal(4, path.Count);
            Assert.Equal(new Hex(0, 0), path[0]);
            Assert.Equal(new Hex(2, 0), path[3]);
            Assert.DoesNotContain(new Hex(1, 0), path);
        }

        [Fact]
        public void HexPathIsNullWhenTheGoalIsWalledOff()
        {
            Hex goal = new Hex(2, 0);
            // Blocks all six neighbours of the goal.
            var blocked = new HashSet<Hex>(Hex.Directions.Select(d => Hex.Add(goal, d)));
            Assert.Null(Pathfinding.FindPath(new Hex(0, 0), goal, h => OnSmallMap(h, blocked)));
        }
    }
}
