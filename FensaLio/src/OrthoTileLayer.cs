using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    class OrthoTileLayer : TileLayer
    {
        public OrthoTileLayer(int width, int height, int tileWidth, int tileHeight) : base(width, height, tileWidth, tileHeight) { }
        public OrthoTileLayer(int width, int height, int tileWidth, int tileHeight, System.Xml.XmlReader xmlReader, System.Collections.Generic.List<TilesetGID> tilesetGID) : base(width, height, tileWidth, tileHeight, xmlReader, tilesetGID) { }

        public override void Draw(SpriteBatch spriteBatch, Point drawOffset)
        {
            if (this.IsEmpty)
                return;

            Vector2 drawPos = new Vector2();
            
            /// Figure out the number of tiles that will fit on screen horizontally.
            /// Take that number + 1 and that's the number of tiles we should cull to (so long as they're on the map!).
            /// Same calculation should work vertically.

            // the number of tiles to the account for on screen horizontally
            int screenTilesX = this.ScreenWidth / this.m_tileWidth;

            // the number of tiles to the account for on screen vertically
            int screenTilesY = this.ScreenHeight / this.m_tileHeight;

            // Sub-tile scroll amount; with a 32-pixel tile and an offset of 70, tiles are shifted
            // left by 6 pixels.
            Point drawOffsetModulus = new Point(drawOffset.X % this.m_tileWidth, drawOffset.Y % this.m_tileHeight);

            // We'll need to render a tile for every modulus-one number of tiles
            TilePoint firstTile = new TilePoint(drawOffset, this.m_tileWidth);

            // the vertical pixel index
            int vIndex = 0;

            // count from y (cull min) to ymax (cull min + tiles on screen)
            for (int y = firstTile.Y; y < (firstTile.Y + screenTilesY + 2); y++)
            {
                int hIndex = 0;
                
                // count from x (cull min) to xmax (cull max + tiles on screen)
                for (int x = firstTile.X; x < (firstTile.X + screenTilesX + 2); x++)
                {
                    // The culling window can extend past the map edges, so every index is bounds
                    // checked before the array is read.
                    if (this.IsValidTile(x, y))
                    {
                        ITile mapTile = this.m_tiles[x, y];

                        if (mapTile != null)
                        {
                            // set the horizontal draw position
                            drawPos.X = hIndex - drawOffsetModulus.X;

                            // set the vertical draw position
                            drawPos.Y = vIndex - drawOffsetModulus.Y;

                            // draw
                            mapTile.Draw(spriteBatch, drawPos);
                        }
                    }

                    // increment the pixel counter
                    hIndex += this.m_tileWidth;
                }

                // increment the pixel counter
                vIndex += this.m_tileHeight;
            }
        }

        /// <summary>
        /// Converts an OrthoMap coordinate to a world coordinate using the current tile dimensions.
        /// 
        /// This is a simple calculation where world = tile * size.
        /// </summary>
        /// <param name="tilePoint">Tile coordinates in OrthoMap space.</param>
        /// <returns>World coordinates where the tile is located.</returns>
        public override Vector2 TileToWorld(TilePoint tilePoint)
        {
            // Only the tile width is passed, so the conversion assumes square tiles.
            return tilePoint.ToVector2(this.m_tileWidth);
        }

        /// <summary>
        /// Converts a world coordinate into an OrthoMap coordinate using the current tile size.
        /// 
        /// This is a simple calculation where tile = (int)(world / size).
        /// </summary>
        public override TilePoint WorldToTile(Vector2 worldCoord)
        {
            // Integer truncation rounds toward zero, so small negative world coordinates map to
            // tile 0 rather than -1.
            return new TilePoint((int)(worldCoord.X / this.m_tileWidth), (int)(worldCoord.Y / this.m_tileHeight));
        }

        /// <summary>
        /// Only draws the entities on the ortho map
        /// </summary>
        public override void DrawEntities(SpriteBatch spriteBatch, Point drawOffset, TileMap.TileInfo[,] tileInfo)
        {

            // the number of tiles to the account for on screen horizontally
            int screenTilesX = this.ScreenWidth / this.m_tileWidth;

            // the number of tiles to the account for on screen vertically
            int screenTilesY = this.ScreenHeight / this.m_tileHeight;

            // We'll need to render a tile for every modulus-one number of tiles
            TilePoint firstTile = new TilePoint(drawOffset, this.m_tileWidth);

            // count from y (cull min) to ymax (cull min + tiles on screen)
            for (int y = firstTile.Y; y < (firstTile.Y + screenTilesY + 2); y++)
            {
                // count from x (cull min) to xmax (cull max + tiles on screen)
                for (int x = firstTile.X; x < (firstTile.X + screenTilesX + 2); x++)
                {
                    if (this.IsValidTile(x, y))
                    {
                        // Uses the same culling window as Draw, so entities on tiles outside the
                        // window are not drawn.
                        TileMap.TileInfo t = tileInfo[x, y];

                        foreach (Entity e in t.Entities)
                        {
                            // Entity lists may hold null slots, which are skipped.
                            if (e != null)
                                e.Draw(spriteBatch);
                        }
                    }
                }
            }
        }
    }
}
