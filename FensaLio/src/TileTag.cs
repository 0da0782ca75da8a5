/*
 * A named rectangle of tiles from a map object, with Point and Size counted in tiles and the
 * object's string properties in Data.
 */
using System;
using System.Collections.Generic;

namespace FensaLio
{
    public class TileTag
    {
        public TilePoint Point;
        public TilePoint Size;
        public string Name;
        public Dictionary<string, string> Data = new Dictionary<string, string>();
        public Object UserData;
        public TileTag()
        {
        }
    }
}
