/*
 * Tests Utility's board geometry on a 5 x 6 board of clear squares that the constructor rebuilds
 * for each test, since xUnit makes a new instance per test and TestGame.Start replaces the static
 * game state. The tests cover stepping to a neighbour and back, edge-clipped adjacency, distance
 * rings and the choice of a closest square. Rc and Sorted turn square lists into flat row, column
 * arrays, so whole lists compare in one assertion.
 */
using System.Collections.Generic;
using System.Linq;
using OrcConquestLib;
using Xunit;

namespace OrcConquest.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// Rows 0-4 and columns 0-5, so (4, 5) is the bottom-right corner and (0, 3) an odd column
        /// on the top edge.
        /// </summary>
        private const int Rows = 5;
        private const int Cols = 6;

        public UtilityTests()
        {
            // A plain board of clear squares, as GameBoard.CreateBasePlain lays it under every map.
            TestGame.Start();
            TestGame.PlainBoard(Rows, Cols);
        }

        /// <summary>
        /// Squares (0, 1) and (1, 0) flatten to { 0, 1, 1, 0 }, the form the edge test's expected
        /// arrays use.
        /// </summary>
        private static int[] Rc(IEnumerable<Square> aSquares)
        {
            return aSquares.SelectMany(s => new[] { s.Row, s.Col }).ToArray();
        }

        /// <summary>
        /// Sorting by row, then column, makes the comparison ignore the order a ring helper returns
        /// its squares in.
        /// </summary>
        private static int[] Sorted(IEnumerable<Square> aSquares)
        {
            return Rc(aSquares.OrderBy(s => s.Row).ThenBy(s => s.Col));
        }

        // Directions 0-5 are NW, NE, E, SE, SW, W; odd columns sit half a hex lower.
        [Theory]
        [InlineData(2, 2, 0, 1, 2)]
        [InlineData(2, 2, 1, 1, 3)]
        [InlineData(2, 2, 2, 2, 3)]
        [InlineData(2, 2, 3, 3, 2)]
        [InlineData(2, 2, 4, 2, 1)]
        [InlineData(2, 2, 5, 1, 1)]
        [InlineData(2, 3, 0, 1, 3)]
        [InlineData(2, 3, 1, 2, 4)]
        [InlineData(2, 3, 2, 3, 4)]
        [InlineData(2, 3, 3, 3, 3)]
        [InlineData(2, 3, 4, 3, 2)]
        [InlineData(2, 3, 5, 2, 2)]
        public void TheHexInADirectionPointsBackTheOppositeWay(int aRow, int aCol, int aDir, int aNextRow, int aNextCol)
        {
            // Parity changes the step: NE from even (2, 2) is (1, 3), one row up, but from odd (2,
            // 3) it is (2, 4), the same row.
            Square next = Utility.GetHexInDirection(aRow, aCol, aDir);

            Assert.Equal(new[] { aNextRow, aNextCol }, new[] { next.Row, next.Col });
            Assert.Equal(aDir, Utility.GetDirectionOfHex(aRow, aCol, aNextRow, aNextCol));
            Assert.Equal((aDir + 3) % 6, Utility.GetDirectionOfHex(aNextRow, aNextCol, aRow, aCol));
        }

        [Fact]
        public void HexesThatAreNotNeighboursHaveNoDirection()
        {
            // A square is not its own neighbour; (0, 2) is two rows away, and (3, 3) is not among
            // even (2, 2)'s six neighbours.
            Assert.Equal(-1, Utility.GetDirectionOfHex(2, 2, 2, 2));
            Assert.Equal(-1, Utility.GetDirectionOfHex(2, 2, 0, 2));
            Assert.Equal(-1, Utility.GetDirectionOfHex(2, 2, 3, 3));
            Assert.Null(Utility.GetHexInDirection(2, 2, 6));
        }

        [Theory]
        [InlineData(0, 0, new[] { 0, 1, 1, 0 })]
        [InlineData(4, 5, new[] { 3, 5, 4, 4 })]
        [InlineData(0, 3, new[] { 0, 4, 1, 4, 1, 3, 1, 2, 0, 2 })]
        public void AtTheBoardEdgeOnlyTheNeighboursOnTheBoardAreAdjacent(int aRow, int aCol, int[] aRcs)
        {
            // The arrays are compared unsorted, so this also checks that neighbours come in
            // direction order with off-board ones left out: (0, 3) gives NE (0, 4), E (1, 4), SE
            // (1, 3), SW (1, 2), W (0, 2).
            Assert.Equal(aRcs, Rc(Utility.GetAdjacentHexes(aRow, aCol)));
        }

        // Ring n holds the board squares n steps away, whatever the column's parity or the edge.
        [Theory]
        [InlineData(2, 2, 12)]
        [InlineData(2, 3, 12)]
        [InlineData(0, 0, 4)]
        [InlineData(4, 5, 4)]
        [InlineData(0, 3, 7)]
        public void TheRingsOfASquareAreItsNeighboursAndTheirNeighbours(int aRow, int aCol, int aRing2Count)
        {
            Square centre = Utility.Work.Board.GetSquare(aRow, aCol);
            List<Square> ring1 = Utility.GetAdjacentHexes(aRow, aCol);
            // Ring 2 is built independently as neighbours of neighbours, minus ring 1 and the
            // centre; at corner (0, 0) the board clips it to 4 squares.
            List<Square> ring2 = ring1.SelectMany(s => Utility.GetAdjacentHexes(s.Row, s.Col))
                .Distinct().Except(ring1).Where(s => s != centre).ToList();

            Assert.Equal(new[] { centre }, Utility.GetValidInRing(aRow, aCol, 0));
            Assert.Equal(Sorted(ring1), Sorted(Utility.GetValidInRing(aRow, aCol, 1)));
            Assert.Equal(Sorted(ring2), Sorted(Utility.GetValidInRing(aRow, aCol, 2)));
            Assert.Equal(aRing2Count, ring2.Count);
        }

        [Fact]
        public void TheClosestSquareIsTheNearestByStraightDistanceSkippingWater()
        {
            List<Square> ring = Utility.GetValidInRing(2, 2, 1);

            // From (2, 2)'s ring, (2, 3) lies nearest (2, 5); once it is deep water, (1, 3), the
            // ring's other column-3 square, is chosen.
            Assert.Equal(new[] { 2, 3 }, Rc(new[] { Utility.Work.Board.GetClosestSquare(ring, 2, 5) }));
            Utility.Work.Board.GetSquare(2, 3).TerType = Terrain.TerrainType.DEEP_WATER;
            Assert.Equal(new[] { 1, 3 }, Rc(new[] { Utility.Work.Board.GetClosestSquare(ring, 2, 5) }));
        }
    }
}
