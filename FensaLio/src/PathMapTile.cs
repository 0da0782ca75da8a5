using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// Represents a tile map in aStar space
    /// Typically not exposed to the engine
    /// </summary>
    class PathMapTile
    {
        public float cost;
        public float total;
        public int x, y;
        public PathMapTile parent;
        public bool onClosed;
        public bool onOpen;

        public class Sorter : IComparer<PathMapTile>
        {
            int IComparer<PathMapTile>.Compare(PathMapTile a, PathMapTile b)
            {
                // Orders nodes by total score only; equal totals compare as equal.
                return a.total.CompareTo(b.total);
            }
        }
    }
}
