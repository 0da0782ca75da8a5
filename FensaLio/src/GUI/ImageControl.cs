/*
 * Shows one ITile at the control's screen position and keeps Size equal to the tile's source
 * rectangle, whether the tile comes through Image or either SetImage overload; the Texture2D
 * overload wraps the texture in a Tile first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio.GUI
{
    public class ImageControl : GUIControl
    {
        private ITile m_image;
        public ITile Image
        {
            get 
            { 
                return m_image; 
            }

            set
            {
                m_image = value;
                // This reads through the property, so assigning null throws here.
                this.Size = new Vector2(this.Image.Rectangle.Width, this.Image.Rectangle.Height);
            }
        }

        public ImageControl()
        {
            
        }

        public void SetImage(ITile tile)
        {
            this.Image = tile;
            this.Size = new Vector2(this.Image.Rectangle.Width, this.Image.Rectangle.Height);
        }

        public void SetImage(Texture2D texture)
        {
            this.Image = new Tile(texture);
            this.Size = new Vector2(this.Image.Rectangle.Width, this.Image.Rectangle.Height);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
                return;

            // Image must be set beforehand; the constructor leaves it null.
            Image.Draw(spriteBatch, this.ScreenPosition);
            base.Draw(spriteBatch);
        }
    }
}
