/*
 * Draws the villain's cards in a row along the bottom of a 600-pixel-high screen and maps mouse
 * positions back to a card. Hover and pressed states are kept as card references and only change
 * the tint, with pressed taking precedence over hover. Draw and the hit test both walk the
 * villain's card list in order from x = 160; the hit test assumes slots 48 pixels tall and 32
 * wide.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FensaLio;
using FensaLio.GUI;

namespace GuardianAngelDevil
{
    public class CardBar
    {
        Demon m_villain;
        public bool Visible { get; set; }

        int m_cardSeparation = 4; // A single value for vertical and horizontal

        Card m_hilightedCard;
        Color m_hilightedColor = new Color(251, 243, 144);

        Card m_selectedCard;
        Color m_pressedColor = new Color(226, 179, 107);
        
        public CardBar(Demon villain)
        {
            m_villain = villain;
        }
                
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }

            // Cards start 164 pixels from the left, each bottom-aligned 4 pixels above y = 600,
            // advancing by the real tile width plus the gap.
            int curX = m_cardSeparation + 160;
            foreach (Card card in m_villain.Cards)
            {
                Color color;
                if (card == m_selectedCard)
                {
                    color = m_pressedColor;
                }
                else if (card == m_hilightedCard)
                {
                    color = m_hilightedColor;
                }
                else
                {
                    color = Color.White;
                }

                spriteBatch.Draw(card.Tile.Image, new Vector2(curX, 600 - m_cardSeparation - card.Tile.Rectangle.Height),
                    card.Tile.Rectangle , color);
                curX += m_cardSeparation + card.Tile.Rectangle.Width;
            }
        }

        /// <summary>
        /// Stores the card under the cursor for hover tinting; a null result clears the hover.
        /// </summary>
        public Card CheckHilight(Vector2 screenCoords)
        {
            m_hilightedCard = GetTargettedCard(screenCoords);
            return m_hilightedCard;
        }

        /// <summary>
        /// Unlike CheckHilight this changes no state; MarkSelected must be called for the pressed
        /// tint to appear.
        /// </summary>
        public Card CheckSelected(Vector2 screenCoords)
        {
            return GetTargettedCard(screenCoords);
        }

        public void MarkSelected(Card card) {
            m_selectedCard = card;
        }

        public void DeselectCard() {
            m_selectedCard = null;
        }

        /// <summary>
        /// Returns the card under the point, or null. Each slot spans 32 pixels plus half the gap
        /// on each side, exclusive at both ends: the first slot takes x strictly between 160 and
        /// 196, the next (for a 32-wide tile) between 196 and 232.
        /// </summary>
        Card GetTargettedCard(Vector2 screenCoords)
        {
            Card result = null;

            // Accepts only y from 548 up to but not including 596, the band where cards are drawn.
            if (screenCoords.Y < 600 - m_cardSeparation - 48 ||
                screenCoords.Y >= 600 - m_cardSeparation)
            {
                return null;
            }

            int targetCurX = m_cardSeparation / 2 + 160;
            foreach (Card card in m_villain.Cards)
            {
                if (screenCoords.X > targetCurX - m_cardSeparation / 2 &&
                    screenCoords.X < targetCurX + 32 + m_cardSeparation / 2)
                {
                    result = card;
                    break;
                }
                targetCurX += m_cardSeparation + card.Tile.Rectangle.Width;
            }
            return result;
        }
    }
}
