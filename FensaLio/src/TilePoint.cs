/*
 * An integer tile coordinate that compares and hashes by value, with conversions from pixel points
 * and to tile-centre pixel positions.
 */
using System;
using Microsoft.Xna.Framework;

namespace FensaLio
{
    public class TilePoint
    {
        // constructor
        public TilePoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Integer division truncates toward zero: pixel (70, 30) with tile size 32 gives (2, 0),
        /// and -10 gives 0 rather than -1.
        /// </summary>
        public TilePoint(Point point, int tileSize)
        {
            X = point.X / tileSize;
            Y = point.Y / tileSize;
        }

        private TilePoint()
        { }

        // XNA class utilities
        public Vector2 ToVector2(int tileSize)
        { return new Vector2((int)((X + 0.5) * tileSize), (int)((Y + 0.5) * tileSize)); }

        // stuff to make this class a little more friendly
        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }

        // == and != operator overrides so we can do comparisons easier
        public static bool operator == (TilePoint a, TilePoint b)
        {
            // Covers the same instance and two nulls before any member is read.
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Casting to object keeps the null test from calling this operator again.
            if ((object)a == null || (object)b == null)
            {
                return false;
            }

            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(TilePoint a, TilePoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a TilePoint becomes null here and compares unequal.
            return Equals(obj as TilePoint);
        }

        public bool Equals(TilePoint obj)
        {
            return obj == this;
        }

        public override int GetHashCode()
        {
            // Equal points always hash equally; for example, (2, 3) gives 30003.
            return X * 15000 + Y;
        }
    }
}
