/*
 * Shows a two-line tooltip, a title over a text line, for 2 time units after Show, fades it over
 * its last unit, then hides it. Update must be called each frame for the countdown to run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FensaLio.GUI;
namespace GuardianAngelDevil
{
    public class CursorTooltip
    {
        public GUIControl BaseWindow { get; private set; }
        private TextControl m_title;
        private TextControl m_text;

        public CursorTooltip(SpriteFont titleFont, SpriteFont textFont)
        {
            BaseWindow = new GUIControl();
            m_title = new TextControl(titleFont, null, new Color());
            m_text = new TextControl(textFont, null, new Color());

            BaseWindow.AddControl(m_title);
            BaseWindow.AddControl(m_text);

            // The text line sits one title line-spacing below the title.
            m_text.Position = new Vector2(0, titleFont.LineSpacing);
        }

        public void Hide()
        {
            BaseWindow.Visible = false;
        }

        /// <summary>
        /// Both colours are reset to white because a previous fade may have left them dimmed.
        /// </summary>
        public void Show(Vector2 position, string title, string text)
        {
            BaseWindow.Visible = true;
            BaseWindow.Position = position;
            m_title.Text = title;
            m_text.Text = text;
            m_text.TextColor = Color.White;
            m_title.TextColor = Color.White;
            TTL = 2;
        }

        private float TTL;

        /// <summary>
        /// With TTL at 0.6 after the decrement, every channel is 0.6, so the tooltip draws at 60
        /// percent; once TTL is 0 or less, the next call hides it.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (TTL <= 0)
                Hide();
            else
            {
                TTL -= deltaTime;
                if (TTL <= 1)
                {
                    // Channels scale with TTL, so the fade runs from full white at TTL 1 down to 0.
                    Color newColor = new Color(TTL, TTL, TTL, TTL);
                    m_text.TextColor = newColor;
                    m_title.TextColor = newColor;
                }
            }
        }
    }
}
