using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace FensaLio
{
    /**
     * Represents a layer of ITiles.
     */
    class IsoDiamondTileLayer : TileLayer
    {
        public IsoDiamondTileLayer(int width, int height, int tileWidth, int tileHeight) : base(width, height, tileWidth, tileHeight) { }

        public IsoDiamondTileLayer(int width, int height, int tileWidth, int tileHeight, XmlReader xmlReader,
            List<TilesetGID> tilesetGID) : base(width, height, tileWidth, tileHeight, xmlReader, tilesetGID) { }

        /**
         * Draws the tile at the given location onto the X,Y tile location on the screen.
         *
         * The tiles x/y coordinates are calculated by using the tileWidth/tileHeight property of the ITile
         *   object, so it may have any size.
         *
         * The offset may be used to move the output you see on screen. If the tile width/height is 50*30 pixels, 
         *   and the drawOffset is -23/-19, then the tile is drawn at the x/y position 73/49 on screen.        
         */
        public override void Draw(SpriteBatch spriteBatch, Point drawOffset)
        {

            if (IsEmpty)
            {
                return;
            }

            Vector2 rowStart, position;

            //Optimization - only allocate position once, then just set the fields
            position = new Vector2();

            for (int curRow = 0; curRow < m_tileCountY; curRow++)
            {
                
                rowStart = TileToWorld(new TilePoint(0, curRow));
                rowStart.X = rowStart.X - (m_tileWidth / 2);
                rowStart.Y = rowStart.Y - (m_tileHeight / 2);


                for (int curCol = 0; curCol < m_tileCountX; curCol++)
                {
                    if (this.IsValidTile(curCol, curRow))
                    {
                        ITile tile = m_tiles[curCol, curRow];
                        if (tile != null)
                        {
                            // Tiles taller than the base are lifted by the extra height, so their
                            // bottom edges line up with the floor.
                            int tileDist = tile.Rectangle.Height - m_tileHeight;
                            

                            position.X = rowStart.X - drawOffset.X;
                            position.Y = rowStart.Y - tileDist - drawOffset.Y;


                            tile.Draw(spriteBatch,
                                position
                            );
                        }
                    }

                    rowStart.X = rowStart.X + (m_tileWidth / 2);
                    rowStart.Y = rowStart.Y + (m_tileHeight / 2);
                }
            }
        }

        /**
         * Draws the entities standing on each valid tile of this layer.
         */
        public override void DrawEntities(SpriteBatch spriteBatch, Point drawOffset, TileMap.TileInfo[,] tileInfo)
        {
            for (int curRow = 0; curRow < m_tileCountY; curRow++)
            {
                for (int curCol = 0; curCol < m_tileCountX; curCol++)
                {
                    if (this.IsValidTile(curCol, curRow))
                    {
                        TileMap.TileInfo info = tileInfo[curCol, curRow];
                        foreach (Entity entity in info.Entities)
                        {
                            if (entity != null)
                            {
                                entity.Draw(spriteBatch);
                            }
                        }
                    }
                }
            }
        }

        /**
         * This function translates a X/Y tilefield coordinate to a x/y pixel 
         * coordinate, which are the center of the tile. All further calculations are
         * made from there on.
         */
        public override Vector2 TileToWorld(TilePoint tilePoint)
        {
            return new Vector2()
            {
                X = ((tilePoint.X * m_tileWidth / 2) - ((m_tileWidth / 2) * tilePoint.Y) + m_tileWidth / 2),
                Y = ((tilePoint.Y * m_tileHeight / 2) + ((m_tileHeight / 2) * tilePoint.X) + m_tileHeight / 2)
            };
        }

        /// <summary>
        /// Inverse of TileToWorld, rounded to the nearest tile. The -1 removes the half-tile centre
        /// shift.
        /// </summary>
        public override TilePoint WorldToTile(Vector2 worldCoord)
        {
            int xtile = (int)(System.Math.Round(((worldCoord.X / m_tileWidth) + (worldCoord.Y / m_tileHeight))) - 1);
            int ytile = (int)System.Math.Round(((-worldCoord.X / m_tileWidth) + (worldCoord.Y / m_tileHeight)));

            return new TilePoint(xtile,ytile);
        }

    }
}
