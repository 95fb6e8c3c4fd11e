/*
 * Runs A* over hex coordinates with no grid bounds: neighbours come from Hex.Directions via
 * Hex.Add, each step costs 1, and the caller's isWalkable decides which hexes can be entered.
 * Frontier, cost and parent data sit in dictionaries keyed by Hex, so Hex equality and hashing
 * decide when two positions are the same. The goal is returned as soon as it is dequeued, and null
 * when the frontier empties.
 */
using System;
using System.Collections.Generic;

namespace HexPathLib
{

    public class Pathfinding
    {
        public static List<Hex> FindPath(Hex start, Hex goal, Func<Hex, bool> isWalkable)
        {
            var frontier = new PriorityQueue<Hex>();
            var cameFrom = new Dictionary<Hex, Hex>();
            // The start is never passed to isWalkable; it only seeds the search with cost 0.
            var costSoFar = new Dictionary<Hex, int> { [start] = 0 };
            var priority = new Dictionary<Hex, int> { [start] = Heuristic(start, goal) };
            frontier.Enqueue(start, priority[start]);

            while (frontier.Count > 0)
            {
                var current = frontier.Dequeue();
                if (current.Equals(goal))
                    return ReconstructPath(cameFrom, current);

                foreach (var dir in Hex.Directions)
                {
                    var next = Hex.Add(current, dir);
                    if (!isWalkable(next)) continue;

                    int newCost = costSoFar[current] + 1;
                    if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        cameFrom[next] = current;
                        costSoFar[next] = newCost;
                        priority[next] = costSoFar[next] + Heuristic(next, goal);
                        // A hex already waiting keeps the priority it was queued with; only its
                        // costSoFar and cameFrom entries change.
                        if (!frontier.Contains(next))
                            frontier.Enqueue(next, priority[next]);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Cube distance is the summed axis differences halved; e.g. from (Q,R,S) = (0,0,0) to
        /// (2,-1,-1) it is (2+1+1)/2 = 2.
        /// </summary>
        private static int Heuristic(Hex a, Hex b)
        {
            // hex distance using cube coordinates
            return (Math.Abs(a.Q - b.Q) + Math.Abs(a.R - b.R) + Math.Abs(a.S - b.S)) / 2;
        }

        /// <summary>
        /// The start has no cameFrom entry, so the walk ends there, and the reversed list runs from
        /// start to goal.
        /// </summary>
        private static List<Hex> ReconstructPath(Dictionary<Hex, Hex> cameFrom, Hex current)
        {
            var path = new List<Hex> { current };
            while (cameFrom.ContainsKey(current))
            {
                current = cameFrom[current];
                path.Add(current);
            }
            path.Reverse();
            return path;
        }
    }
}
