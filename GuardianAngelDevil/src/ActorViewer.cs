/*
 * Builds a hidden panel that lists an actor's name, hit points, damage split, defense, speed and
 * equipped items, one text row each, with a Close button below the list. Rows are created on
 * demand and kept for reuse: Show asks for rows by index, new rows are appended at the next free
 * vertical offset, and rows past the last one needed are hidden rather than removed. Closing only
 * hides the panel, so the next Show reuses the same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FensaLio;
using FensaLio.GUI;

namespace GuardianAngelDevil {
    public class ActorViewer {
        public GUIControl BaseWindow { get; private set; }
        public ActorViewer(SpriteFont font, ITile buttonTile) {
            BaseWindow = new GUIControl();
            BaseWindow.Visible = false;
            m_font = font;
            m_button = new ButtonControl(new TintedTile(buttonTile, new Color(241, 211, 123)),
                new TintedTile(buttonTile, new Color(226, 179, 107)),
                new TintedTile(buttonTile, new Color(251, 243, 144)));
            TextControl buttonText = new TextControl(font);
            m_button.AddControl(buttonText);
            buttonText.Text = "Close";
            buttonText.SizeToText();
            buttonText.Position = new Vector2(0, m_assumeLineHeight/2);
            buttonText.CenterInParentX();

            m_button.OnMouseLeftDown += DoClose;

            BaseWindow.AddControl(m_button);
        }

        void DoClose(GUIControl sender, EventArgs GUIEventArgs) {
            BaseWindow.Visible = false;
        }
        SpriteFont m_font;
        /// <summary>
        /// Fixed row height in pixels, used for row spacing and the Close button position; it is
        /// not measured from the font.
        /// </summary>
        int m_assumeLineHeight = 16;
        /// <summary>
        /// Vertical offset for the next newly created row; it only grows, so it reflects the most
        /// rows ever created, not how many are visible now.
        /// </summary>
        float m_nextY;
        ButtonControl m_button;
        List<TextControl> m_textControls = new List<TextControl>();
        /// <summary>
        /// Returns row n, creating a row only when the list is too short. Creation appends a single
        /// row, so indices must be requested in increasing order with no gaps, as Show does with 0,
        /// 1, 2 and so on.
        /// </summary>
        TextControl GetTextControl(int n) {
            if (m_textControls.Count <= n) {
                TextControl textControl = new TextControl(m_font);

                m_textControls.Add(textControl);

                textControl.Position = new Vector2(0, m_nextY);
                BaseWindow.AddControl(textControl);
                m_nextY += m_assumeLineHeight;
                textControl.Visible = true;
                return textControl;
            }
            m_textControls[n].Visible = true;
            return m_textControls[n];
        }
        public void Show(Actor actor) {
            GetTextControl(0).Text = actor.Name;
            GetTextControl(1).Text = string.Format("HP: {0}/{1}", actor.HP, actor.HPMax);
            // Shows total damage with the base part and the remainder, e.g. Damage 7 with
            // BaseDamage 5 shows "Damage: 7 (5+2)".
            GetTextControl(2).Text = string.Format("Damage: {0} ({1}+{2})", actor.Damage,
                actor.BaseDamage, actor.Damage - actor.BaseDamage);
            GetTextControl(3).Text = string.Format("Defense: {0}", actor.Defense);
            GetTextControl(4).Text = string.Format("Speed: {0}", actor.WalkSpeed);
            // Row 5 is the Equipment header, so item rows start at 6; nextTC ends as one past the
            // last row used.
            int nextTC = 6;
            if (actor.Equipment.Count == 0) {
                GetTextControl(5).Text = "Equipment: None";
            }
            else {
                GetTextControl(5).Text = "Equipment: ";
                foreach (string slot in actor.Equipment.Keys) {
                    Item item = actor.Equipment[slot];
                    GetTextControl(nextTC).Text = slot + ": " + item.ToString();
                    ++nextTC;
                }
            }
            // Hides rows left from an earlier, longer listing: if the previous actor used rows 6
            // to 8 and this one has no items, rows 6 onward are hidden.
            HideAllControlsAfter(nextTC);

            // Puts the button just below the last used row: with two items nextTC is 8, so the
            // button sits at y = 128.
            m_button.Position = new Vector2(0, nextTC * m_assumeLineHeight);

            // Height comes from m_nextY, which counts every row ever created, so after a longer
            // listing the window keeps that larger height.
            BaseWindow.Size = new Vector2(300, m_nextY);
            BaseWindow.Position = new Vector2(250, 0);
            BaseWindow.Visible = true;
        }

        /// <summary>
        /// Hides every row at index n or above; rows below n keep whatever visibility they have.
        /// </summary>
        void HideAllControlsAfter(int n) {
            int i = 0;
            foreach (TextControl textControl in m_textControls) {
                if (i >= n) {
                    textControl.Visible = false;
                }
                ++i;
            }
        }
    }
}
