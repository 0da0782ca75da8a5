namespace FensaLio
{
    /// <summary>
    /// Relates a tile set to a GID.  This allows tileset lookups based on large ints, instead of what we were using before
    /// which was something like "subtract int for map layer and then subtract another int for tilesetway".
    /// </summary>
    public class TilesetGID
    {
        /// <summary>
        /// The last GID covered by this tileset, inclusive. For example, MinGID 1 with 10 tiles
        /// gives 10.
        /// </summary>
        public int MaxGID
        {
            get
            {
                return MinGID + TileSet.TileCount - 1;
            }
        }

        public TilesetGID(TileSet tileset, int minGid)
        {
            TileSet = tileset;
            MinGID = minGid;
        }

        public TileSet TileSet
        {
            private get;
            set;
        }

        public int MinGID
        {
            private get;
            set;
        }

        /// <summary>
        /// Returns the tileset, corrected by the minGID for this tileset.
        /// </summary>
        public ITile GetTileFromGID(int tileIndex)
        {
            // If the tileIndex isn't right for this tilemap, return null.
            // We can't see it :(
            if (tileIndex - MinGID < 0)
            { return null; }
            // GIDs start at MinGID while getTile counts from 1, so for example MinGID 1 with GID 1
            // gives getTile(1).
            return TileSet.getTile(tileIndex - MinGID + 1);
        }
    }
}
