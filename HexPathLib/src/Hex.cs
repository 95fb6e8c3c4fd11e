/*
 * Holds a hex in cube coordinates, storing only Q and R and deriving S so the three always sum to
 * zero; Add with one of the six Directions offsets steps to a neighbour, and equality and hashing
 * use Q and R alone.
 */
using System;
using System.Collections.Generic;

namespace HexPathLib
{
    /// <summary>
    /// A hex in cube coordinates: Q + R + S is always 0.
    /// </summary>
    public readonly struct Hex : IEquatable<Hex>
    {
        public int Q { get; }
        public int R { get; }
        /// <summary>
        /// For example Q = 2, R = -1 gives S = -1.
        /// </summary>
        public int S => -Q - R;

        public Hex(int aQ, int aR)
        {
            Q = aQ;
            R = aR;
        }

        public static readonly List<Hex> Directions = new List<Hex>
        {
            new Hex(1, 0), new Hex(1, -1), new Hex(0, -1), new Hex(-1, 0), new Hex(-1, 1), new Hex(0, 1)
        };

        public static Hex Add(Hex a, Hex b)
        {
            return new Hex(a.Q + b.Q, a.R + b.R);
        }

        public bool Equals(Hex other) => Q == other.Q && R == other.R;
        public override bool Equals(object obj) => obj is Hex other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Q, R);
        public override string ToString() => "Hex(" + Q + "," + R + "," + S + ")";
    }
}
