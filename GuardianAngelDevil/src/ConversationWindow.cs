/*
 * Shows a conversation one line at a time with a button to advance. Show binds a conversation and
 * displays its first line; each button press removes the current line and either shows the next
 * one or hides the window once none remain. On the last line the button reads "End", or is hidden
 * when the conversation is flagged as an ending one.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FensaLio;
using FensaLio.GUI;

namespace GuardianAngelDevil {
    public class ConversationWindow {
        public GUIControl BaseWindow { get; private set; }
        public ConversationWindow(SpriteFont font, ITile buttonTile) {
            BaseWindow = new GUIControl();
            BaseWindow.Visible = false;
            m_font = font;
            m_text = new TextControl(m_font);
            m_text.Position =new Vector2(160, 300-m_assumeLineHeight);
            BaseWindow.AddControl(m_text);
            m_nextButton = new ButtonControl(new TintedTile(buttonTile, new Color(241, 211, 123)),
                new TintedTile(buttonTile, new Color(226, 179, 107)),
                new TintedTile(buttonTile, new Color(251, 243, 144)));
            m_nextButton.Position =new Vector2(160, 300+m_assumeLineHeight*2);
            m_buttonText = new TextControl(font);
            m_nextButton.AddControl(m_buttonText);
            m_buttonText.Text = "Next";
            m_buttonText.SizeToText();
            m_buttonText.Position = new Vector2(0, m_assumeLineHeight/2);
            m_buttonText.CenterInParentX();

            m_nextButton.OnMouseLeftDown += DoClose;

            BaseWindow.AddControl(m_nextButton);
        }

        /// <summary>
        /// Button handler despite its name: it advances the bound conversation, so it relies on
        /// Show having set m_conversation first.
        /// </summary>
        void DoClose(GUIControl sender, EventArgs GUIEventArgs) {
            m_conversation.MoveToNextLine();
            if (m_conversation.IsEnded) {
                BaseWindow.Visible = false;
            } else {
                ShowLine();
            }
        }
        SpriteFont m_font;
        int m_assumeLineHeight = 16;
        TextControl m_text;
        ButtonControl m_nextButton;
        TextControl m_buttonText;

        private Conversation m_conversation;
        void ShowLine() {
            // Guard for an empty conversation; the text on screen is left as it was.
            if (m_conversation.CurrentLine == null) {
                return;
            }

            string speaker;
            // Lines with no speaker actor are attributed to "Narrator".
            if (m_conversation.CurrentLine.Speaker != null) {
                speaker = m_conversation.CurrentLine.Speaker.Name;
            } else {
                speaker = "Narrator";
            }
            m_text.Text = string.Format("{0}: {1}", speaker, m_conversation.CurrentLine.Line);
            if (m_conversation.IsAtLastLine()) {
                if (m_conversation.IsEndingConversation)
                {
                    // Hiding the button leaves the final line on screen with no way to advance
                    // past it from this window.
                    m_nextButton.Visible = false;
                }                
                else 
                {
                    m_buttonText.Text = "End";
                }
            }
            else {
                // Resets the label, since an earlier last line may have left it reading "End".
                m_buttonText.Text = "Next";
            }
        }
        public void Show(Conversation conversation) {
            // A conversation with no lines is ignored, leaving the window and any previously bound
            // conversation as they were.
            if(conversation.IsEnded) {
                return;
            }
            m_conversation = conversation;
            BaseWindow.Visible = true;
            ShowLine();
        }
    }
}
