using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// An abstraction of a tile-based layer system.
    /// </summary>
    abstract class TileLayer
    {
        /// <summary>
        /// Indexed [x, y]: the first index is the column and the second the row, matching the width
        /// and height passed to the constructors.
        /// </summary>
        protected ITile[,] m_tiles;

        protected int ScreenWidth;
        protected int ScreenHeight;

        protected int m_tileWidth;
        protected int m_tileHeight;

        protected int m_tileCountX;
        protected int m_tileCountY;

        /// <summary>
        /// True if this layer is empty. Also removes the need to draw, in some cases.
        /// </summary>
        public bool IsEmpty { get; private set; }

        /// <summary>
        /// True if we should draw the entities after drawing this layer. Useful for multilayered maps.
        /// </summary>
        public bool DrawEntitiesAfter { get; set; }

        public TileLayer(int width, int height, int tileWidth, int tileHeight)
        {
            m_tiles = new ITile[width, height];
            // Starts true so an all-zero layer stays empty; only a positive gid read from the data
            // clears it.
            IsEmpty = true;
            m_tileCountX = width;
            m_tileCountY = height;
            m_tileWidth = tileWidth;
            m_tileHeight = tileHeight;
        }

        public TileLayer(int width, int height, int tileWidth, int tileHeight, XmlReader xmlReader, List<TilesetGID> tilesetGID)
        {
            m_tiles = new ITile[width, height];
            IsEmpty = true;
            m_tileCountX = width;
            m_tileCountY = height;
            m_tileWidth = tileWidth;
            m_tileHeight = tileHeight;

            // The data is read row by row, so the reader must hold exactly width * height 32-bit
            // values in y-major order.
            using (BinaryReader data = ReaderHelper.GetDataReader(width, height, xmlReader))
            {
                ITile tile = null;
                for (Int32 y = 0; y < height; y++)
                {
                    for (Int32 x = 0; x < width; x++)
                    {
                        Int32 gid = data.ReadInt32();
                        // A gid of zero means no tile and leaves the cell null.
                        if (gid > 0)
                        {
                            IsEmpty = false;
                            // A gid that no tileset range covers leaves the cell empty.
                            tile = null;
                            foreach (TilesetGID t in tilesetGID)
                            {
                                // The tileset list is searched in order and the first set whose
                                // MaxGID is at least the gid wins, so the list must be in
                                // ascending MaxGID order.
                                if (gid <= t.MaxGID)
                                {
                                    tile = t.GetTileFromGID(gid);
                                    break;
                                }
                            }

                            m_tiles[x, y] = tile;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the screen maximum bounds (used for culling).
        /// </summary>
        public void SetBounds(int screenWidth, int screenHeight)
        {
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
        }

        /// <summary>
        /// Sets the tile at the specified tile map coordinates to the specified tile.
        /// </summary>
        /// <param name="point">The coordinates of the map tile.</param>
        /// <param name="tile">The tile to set.</param>
        /// <returns>True if the tile was set successfully, the tile is valid, and the tile has changed, false otherwise.</returns>
        public bool SetTile(TilePoint point, ITile tile)
        {
            // Returns false both for out-of-range points and for setting the same reference again,
            // so callers can use the result to detect a real change.
            if (IsValidTile(point.X, point.Y) && m_tiles[point.X, point.Y] != tile)
            {
                m_tiles[point.X, point.Y] = tile;
                // A layer loaded empty is skipped when drawing, so a tile set on it must clear that.
                if (tile != null)
                    IsEmpty = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Provides bounds checking for tile locations.
        /// </summary>
        /// <param name="x">The x coordinate of the point to check.</param>
        /// <param name="y">The y coordinate of the point to check.</param>
        /// <returns>True if the coordinate is valid based on the size of this tile layer, false otherwise.</returns>
        public bool IsValidTile(int x, int y)
        {
            // Upper bounds are exclusive: valid x runs 0 to m_tileCountX - 1.
            return (x >= 0 && y >= 0 && y < m_tileCountY && x < m_tileCountX);
        }

        public abstract void Draw(SpriteBatch spriteBatch, Point drawOffset);
        public abstract void DrawEntities(SpriteBatch spriteBatch, Point drawOffset, TileMap.TileInfo[,] tileInfo);
        public abstract Vector2 TileToWorld(TilePoint isometricCoord);
        public abstract TilePoint WorldToTile(Vector2 worldCoord);
    }
}
