using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// An interface that abstracts the idea of a tile.
    /// </summary>
    public interface ITile
    {
        #region properties

        /// <summary>
        /// Gets or sets the source rectangle in the tileset image texture. Its height lets taller
        /// tiles be lifted when drawn.
        /// </summary>
        Rectangle Rectangle { get; set; }

        /// <summary>
        /// Gets the offset that should be applied to positioning of this tile: the pixel offset
        /// from an entity's world position to where its sprite is drawn.
        /// </summary>
        Point Offset { get; }

        /// <summary>
        /// Gets the tileset texture that this tile belongs to.
        /// </summary>
        Texture2D Image { get; }

        #endregion

        #region methods

        /// <summary>
        /// Draws the tile at the specified screen coordinate. Should apply internally tracked offsets.
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch to draw tile to.</param>
        /// <param name="position">The position in screen space to draw at.</param>
        void Draw(SpriteBatch spriteBatch, Vector2 position);

        /// <summary>
        /// Draws the tile at the specified screen coordinate. Should apply internally tracked offsets.
        /// </summary>
        /// <param name="spriteBatch">The SpriteBatch to draw tile to.</param>
        /// <param name="position">The position in screen space to draw at.</param>
        /// <param name="color">The tint color of the tile when rendering.</param>
        /// <param name="rotation">The amount to rotate the tile when rendering.</param>
        void Draw(SpriteBatch spriteBatch, Vector2 position, Color? color = null, float rotation = 0.0f, Vector2 origin = new Vector2(), float scale = 1.0f, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f);

        #endregion
    }
}
