/*
 * A drawable tile cut from one texture: a source rectangle inside the image, plus an offset kept
 * for callers. Both Draw overloads blit that rectangle at the given position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class Tile : ITile
    {
        private Rectangle m_rectangle;
        private Texture2D m_image;
        /// <summary>
        /// Left at (0, 0) unless the three-argument constructor supplies it.
        /// </summary>
        private Point m_offset;

        public Tile(Texture2D image)
        {
            // Without a rectangle the tile covers the whole texture.
            m_rectangle = new Rectangle(0, 0, image.Width, image.Height);
            m_image = image;
        }

        public Tile(Rectangle rectangle, Texture2D image)
        {
            m_rectangle = rectangle;
            m_image = image;
        }

        public Tile(Rectangle rectangle, Point offset, Texture2D image)
        {
            m_rectangle = rectangle;
            m_image = image;
            m_offset = offset;
        }

        #region ITile Members

        /// <summary>
        /// The setter changes the source region both Draw overloads use, so one Tile can be moved
        /// across a sheet.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return m_rectangle; }
            set { m_rectangle = value; }
        }

        /// <summary>
        /// Neither Draw overload applies this offset; callers must add it to the position
        /// themselves.
        /// </summary>
        public Point Offset
        {
            get { return m_offset; }
        }

        public Texture2D Image
        {
            get { return m_image; }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color? color = null, float rotation = 0.0f, Vector2 origin = default(Vector2), float scale = 1.0f, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f)
        {
            Color drawColor;
            // No color means white, which draws the texture untinted.
            if (color.HasValue)
            { drawColor = color.Value; }
            else
            { drawColor = Color.White; }

            spriteBatch.Draw(m_image, position, Rectangle, drawColor, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            spriteBatch.Draw(m_image, position, Rectangle, Color.White);
        }

        #endregion
    }
}
