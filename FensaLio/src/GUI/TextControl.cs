/*
 * Draws a single string at the control's screen position and sizes the control to that string. The
 * control takes no part in mouse hit tests.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FensaLio.GUI
{
    public class TextControl : GUIControl
    {
        public string Text { get; set; }
        public SpriteFont Font { get; set; }
        public Color TextColor { get; set; }

        public TextControl(SpriteFont font, string text = null, Color color = default(Color))
        {
            Font = font;
            // Null text becomes an empty string, so MeasureString and DrawString always get a
            // string.
            if (text == null)
            { Text = ""; }
            else
            { Text = text; }

            // default(Color) is transparent black, so passing that color explicitly also gives
            // white.
            if (color == default(Color))
            { color = Color.White; }

            TextColor = color;

            // The size is measured only here and in SizeToText; changing Text later leaves Size
            // stale until SizeToText is called.
            Size = font.MeasureString(Text);

            MousePassThrough = true;        // Prevent mouse events from colliding with the text control.
        }

        public void SizeToText()
        {
            Size = Font.MeasureString(Text);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
            { return; }

            // When disabled the text is drawn in light gray whatever TextColor is.
            if (Disabled)
            { spriteBatch.DrawString(Font, Text, ScreenPosition, Color.LightGray); }
            else
            { spriteBatch.DrawString(Font, Text, ScreenPosition, TextColor); }

            // The base draw runs after the text, so whatever it draws lands on top.
            base.Draw(spriteBatch);
        }
    }
}
