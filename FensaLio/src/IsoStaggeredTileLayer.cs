using System.Xml;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// A staggered isometric layer. Odd rows are shifted half a tile to the right, and each row is
    /// half a tile high.
    /// </summary>
    internal class IsoStaggeredTileLayer : TileLayer
    {
        public IsoStaggeredTileLayer(int width, int height, int tileWidth, int tileHeight)
            : base(width, height, tileWidth, tileHeight)
        {
        }

        public IsoStaggeredTileLayer(int width, int height, int tileWidth, int tileHeight, XmlReader xmlReader, List<TilesetGID> tilesetGID) 
            : base(width, height, tileWidth, tileHeight, xmlReader, tilesetGID)
        {
        }

        /// <summary>
        /// Must be set before WorldToTile is called. It is a colour-coded mask one tile in size,
        /// whose pixel colour tells which neighbouring tile a point falls in.
        /// </summary>
        public static ITile PickHelper
        {
            get;
            set;
        }

        public override void Draw(SpriteBatch spriteBatch, Point drawOffset)
        {
            if (IsEmpty)
            { return; }

            Vector2 position = new Vector2();

            int yOffset = 0;
            for (int tileY = 0; tileY < m_tileCountY; ++tileY)
            {

                int xOffset = 0;
                for (int tileX = 0; tileX < m_tileCountX; ++tileX)
                {
                    // this layer is odd, because when we say tileY = 1 and tileX = 1 (aka the second tile) we're
                    // not actually intersecting with the map data.  This is because we're dealing with an isometric,
                    // int coordinates will actually be dependent based on the type of tile.
                    int offsetX = ((tileY % 2) == 1) ? -m_tileWidth / 2 : 0;

                    position.X = xOffset - offsetX;
                    position.Y = yOffset;
                    
                    // only draw if its valid, otherwise its a staggered/not used tile coord
                    if (IsValidTile(tileX, tileY))
                    {
                        // get the tile, if its null then its nothing
                        ITile t = m_tiles[tileX, tileY];
                        if (t != null)
                        {
                            // Tall tiles are lifted by their extra height so that their bottoms
                            // line up with the row. For example, a 64-high tile in 32-high rows is
                            // raised by 32.
                            int offsetY = t.Rectangle.Height - m_tileHeight;

                            position.X -= drawOffset.X;
                            position.Y -= offsetY + drawOffset.Y;

                            t.Draw(spriteBatch, position);
                        }
                    }

                    xOffset += m_tileWidth;
                }

                yOffset += m_tileHeight / 2;
            }
        }

        /// <summary>
        /// Walks the grid in the same row order as Draw so that entities in lower rows are drawn
        /// later, on top.
        /// </summary>
        public override void DrawEntities(SpriteBatch spriteBatch, Point drawOffset, TileMap.TileInfo[,] tileInfo)
        {
            for (int tileY = 0; tileY < m_tileCountY; ++tileY)
            {
                for (int tileX = 0; tileX < m_tileCountX; ++tileX)
                {
                    if (IsValidTile(tileX, tileY))
                    {
                        TileMap.TileInfo ti = tileInfo[tileX, tileY];
                        foreach (Entity e in ti.Entities)
                        {
                            if (e != null)
                            {
                                e.Draw(spriteBatch);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the centre of the tile. For example, with 64x32 tiles, (1,1) gives (64+32+32,
        /// 16+16) = (128, 32).
        /// </summary>
        public override Vector2 TileToWorld(TilePoint tilePoint)
        {
            return new Vector2
            {
                // we need to take staggered tiles into account here
                X = tilePoint.X * m_tileWidth + ((tilePoint.Y % 2 == 1) ? m_tileWidth / 2 : 0) + m_tileWidth / 2,
                // Y pos works as an int with no offset
                Y = tilePoint.Y * (m_tileHeight / 2) + (m_tileHeight / 2)
            };
        }

        /// <summary>
        /// A rough cell is chosen by division first, then the mask pixel under the point moves it
        /// to a neighbour. A colour that matches no branch returns null.
        /// </summary>
        public override TilePoint WorldToTile(Vector2 worldCoord)
        {
            TilePoint tilePoint = null;

            // The rough cell is one whole tile high and holds an even row at its centre, so its row
            // index is doubled to match the half-height row spacing used by TileToWorld.
            int tileX = (int)(worldCoord.X / m_tileWidth);
            int tileY = (int)(worldCoord.Y / m_tileHeight) * 2;

            // we need the modulus into an individual tile
            int pickX = (int)((worldCoord.X % m_tileWidth) + PickHelper.Rectangle.X);
            int pickY = (int)((worldCoord.Y % m_tileHeight) + PickHelper.Rectangle.Y);

            Rectangle r = new Rectangle(pickX, pickY, 1, 1);
            Color[] color = new Color[1];
            PickHelper.Image.GetData<Color>(0, r, color, 0, 1);

            if (color[0].A == 0)
            {
                tilePoint = new TilePoint(tileX, tileY);
            }
            // UR
            else if (color[0].R > 0)
            {
                if (color[0].G > 0)
                {
                    tilePoint = new TilePoint(tileX, tileY - 1);
                }
                else
                {
                    tilePoint = new TilePoint(tileX - 1, tileY - 1);
                }
            }
            // DL
            else if (color[0].G > 0 && color[0].R == 0)
            {
                tilePoint = new TilePoint(tileX - 1, tileY + 1);
            }
            // DR
            else if (color[0].B > 0)
            {
                tilePoint = new TilePoint(tileX, tileY + 1);
            }
            return tilePoint;
        }
    }
}
