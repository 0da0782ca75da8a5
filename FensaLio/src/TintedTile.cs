using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class TintedTile : ITile
    {
        private ITile m_baseTile;
        private Color m_tint;

        /// <summary>
        /// Special tile that has a specific tint over it
        /// </summary>
        /// <param name="baseTile">The ITile underneath this one that provides the image source</param>
        /// <param name="tint">The color tint that will be applied to the image at draw</param>
        public TintedTile(ITile baseTile, Color tint)
        {
            this.m_baseTile = baseTile;
            this.m_tint = tint;
        }

        public Rectangle Rectangle { get { return m_baseTile.Rectangle; } set { m_baseTile.Rectangle = value; } }
        public Point Offset { get { return m_baseTile.Offset; } }
        public Texture2D Image { get { return m_baseTile.Image; } }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color? color = null, float rotation = 0.0f, Vector2 origin = new Vector2(), float scale = 1.0f, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f)
        {
            Color col;

            // An explicit color replaces the tint rather than blending with it.
            if (color != null)
                col = color.Value;
            else
                col = m_tint;

            // Offset from the base tile is not applied here; the image is drawn exactly at
            // position.
            spriteBatch.Draw(this.Image, position, this.Rectangle, col, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            spriteBatch.Draw(this.Image, position, this.Rectangle, m_tint);
        }
    }
}
