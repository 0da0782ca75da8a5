using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FensaLio.GUI
{
    /// <summary>
    /// A control that visually represents a button -- having a normal, pressed, and hover state
    /// </summary>
    public class ButtonControl : GUIControl
    {
        public enum ButtonState
        {
            Default,
            Pressed,
            Hover
        }

        public ITile DefaultTile { get; set; }
        public ITile PressedTile { get; set; }
        public ITile HoverTile { get; set; }
        public ITile DisabledTile { get; set; }
        public ButtonState State;

        private bool m_isHovering;
        private bool m_isPressed;
        
        /// <summary>
        /// A control that visually represents a button -- having a normal (in default), pressed, and hover state
        /// </summary>
        /// <param name="defaultTile">The tile structure to display when the mouse is not over the button</param>
        /// <param name="pressedTile">The tile structure to display when the mouse is over the button and left clicking (if null, use default)</param>
        /// <param name="hoverTile">(optional) The tile structure to display when the mouse is over the button (if null, use default)</param>
        /// <param name="disabledTile">(optional) The tile structure to display when the button is disabled (if null, use default)</param>
        public ButtonControl(ITile defaultTile, ITile pressedTile = null, ITile hoverTile = null, ITile disabledTile = null)
        {
            if (defaultTile == null)
                throw new InvalidOperationException("DefaultTile on a button cannot be null");
            
            this.DefaultTile = defaultTile;

            if (pressedTile != null)
                this.PressedTile = pressedTile;
            else
                this.PressedTile = DefaultTile;

            if (hoverTile != null)
                this.HoverTile = hoverTile;
            else
                this.HoverTile = DefaultTile;

            // All optional tiles fall back to the default tile, so Draw never meets a null tile.
            this.DisabledTile = disabledTile ?? DefaultTile;

            // Hit-test size comes from the default tile only; other tiles of a different size draw
            // outside it.
            this.Size = new Vector2(DefaultTile.Rectangle.Width, DefaultTile.Rectangle.Height);
            
            this.MousePassThrough = false;

            this.m_isHovering = false;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (!Visible)
                return;

            if (Disabled)
            {
                DisabledTile.Draw(spriteBatch, ScreenPosition);
            }
            else
            {
                switch (this.State)
                {
                    case ButtonState.Default:
                        DefaultTile.Draw(spriteBatch, ScreenPosition);
                        break;
                    case ButtonState.Hover:
                        HoverTile.Draw(spriteBatch, ScreenPosition);
                        break;
                    case ButtonState.Pressed:
                        PressedTile.Draw(spriteBatch, ScreenPosition);
                        break;
                }
            }

            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Children are not updated, since base.Update is not called. Clearing the flag whenever
        /// the button is up stops a press that was released elsewhere from showing on return.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (Mouse.GetState().LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
                m_isPressed = false;
        }

        #region event firers

        internal override void FireMouseOver()
        {
            // Re-entering with the button still held from a press on this control shows the
            // pressed look again.
            if (m_isPressed)
                this.State = ButtonState.Pressed;
            else
                this.State = ButtonState.Hover;
            m_isHovering = true;
            base.FireMouseOver();
        }

        internal override void FireMouseOff()
        {
            this.State = ButtonState.Default;
            m_isHovering = false;
            base.FireMouseOff();
        }

        internal override void FireMouseLeftDown()
        {
            this.State = ButtonState.Pressed;
            m_isPressed = true;
            base.FireMouseLeftDown();
        }

        internal override void FireMouseLeftUp()
        {
            // Returns to hover only if the mouse is still over the button.
            if (m_isHovering)
                this.State = ButtonState.Hover;
            else
                this.State = ButtonState.Default;

            m_isPressed = false;

            base.FireMouseLeftUp();
        }

        #endregion
    }
}
