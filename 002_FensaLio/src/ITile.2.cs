using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public interface ITile
    {

        /// <summary>
        /// Source rectangle in Image. Its height lets taller tiles be lifted when drawn.
        /// </summary>
        Rectangle Rectangle
        {
            get;
            set;
        }

        /// <summary>
        /// Pixel offset from an entity's world position to where its sprite is drawn.
        /// </summary>
        Point Offset
        {
            get;
        }

        Texture2D Image
        {
            get;
        }

        void Draw(SpriteBatch spriteBatch, Vector2 position, Color? color = null, float rotation = 0.0f, Vector2 origin = new Vector2(), float scale = 1.0f, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f); 

        void Draw(SpriteBatch spriteBatch, Vector2 position);


    }
}
