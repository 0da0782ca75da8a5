using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace FensaLio.GUI
{
    public class GUISystem
    {
        public delegate void MouseEventHandler(MouseState mouseState);

        public GraphicsDevice GraphicsDevice { get; private set; }

        public MouseEventHandler OnMouseLeftClick;
        public MouseEventHandler OnMouseRightClick;
        public MouseEventHandler OnMouseHover;

        public GUIControl RootControl;
        public ITile DefaultCursor { get; set; }
        public GUIControl MouseOverControl { get; private set; }

        public SoundEffect CommonClickSound { get; set; }

        private SpriteBatch m_spriteBatch;
        
        /// <summary>
        /// Remembered between updates so that clicks fire only on a button state change rather than
        /// every frame the button is held.
        /// </summary>
        private MouseState m_previousMouseState;

        public GUISystem(GraphicsDevice graphicsDevice)
        {
            this.GraphicsDevice = graphicsDevice;
            this.m_spriteBatch = new SpriteBatch(graphicsDevice);
        }

        public void Draw()
        {
            //
            // We draw in a pretty typical manner, but we specifically take the mouse state for the 
            // current frame into account. This prevents the mouse from being drawn in the next frame
            // (which would appear as slight mouse lag if it wasn't that fast).
            //

            this.m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            if (this.RootControl != null)
                this.RootControl.Draw(m_spriteBatch);

            // Read again here instead of reusing the Update state, so the cursor is drawn at this
            // frame's mouse position.
            MouseState currentMouse = Mouse.GetState();

            if (this.MouseOverControl != null && this.MouseOverControl.Cursor != null)
            {
                this.MouseOverControl.Cursor.Draw(m_spriteBatch, new Vector2(currentMouse.X, currentMouse.Y));
            }
            else if (this.DefaultCursor != null)
            {
                this.DefaultCursor.Draw(m_spriteBatch, new Vector2(currentMouse.X, currentMouse.Y));
            }

            this.m_spriteBatch.End();
        }

        public void Update(float deltaTime)
        {
            GUIControl control = null;

            if (this.RootControl != null)
                this.RootControl.Update(deltaTime);

#region mouse handling

            MouseState currentMouse = Mouse.GetState();

            // Mouse input outside the viewport is ignored entirely, including hover changes and
            // button releases.
            if (currentMouse.X >= 0 && currentMouse.Y >= 0)
            {
                if (currentMouse.Y < this.GraphicsDevice.Viewport.Height && currentMouse.X < this.GraphicsDevice.Viewport.Width)
                {
                    if (this.RootControl != null)
                        control = this.RootControl.GetMouseOver(currentMouse.X, currentMouse.Y);

                    // we should be re-evaluating who is the MouseOverControl
                    if (this.MouseOverControl != control)
                    {
                        // send off an MouseOff event to the just deselected control
                        if (this.MouseOverControl != null)
                            this.MouseOverControl.FireMouseOff();

                        // set the new mouseover control
                        this.MouseOverControl = control;

                        // FireMouseOver only if there was a control
                        if (this.MouseOverControl != null)
                            this.MouseOverControl.FireMouseOver();
                    }

                    // if there's no control, we fire our own MouseHover handler (typically used to show normal cursor)
                    if (this.MouseOverControl == null && this.OnMouseHover != null)
                        this.OnMouseHover(currentMouse);

                    // Only transitions are handled; holding a button down does not repeat the
                    // click.
                    if (currentMouse.LeftButton != this.m_previousMouseState.LeftButton)
                    {
                        if (currentMouse.LeftButton == ButtonState.Pressed)
                        {
                            // is the mouse over a control? Then send the click to that control
                            if (this.MouseOverControl != null)
                            {
                                // The click sound plays only for presses on a control, never for
                                // clicks in the game world.
                                if (CommonClickSound != null)
                                    CommonClickSound.Play();

                                this.MouseOverControl.FireMouseLeftDown();
                            }
                            // else, send the event out to the global mouse handler that there was a left click in the free game world
                            else if (this.OnMouseLeftClick != null)
                            {
                                this.OnMouseLeftClick(currentMouse);
                            }
                        }
                        // if the button is not pressed, it must have just been released, since the test is !=
                        else
                        {
                            // is the mouse over a control? Then send the click to that control
                            if (this.MouseOverControl != null)
                            {
                                // The release goes to whichever control is under the mouse now,
                                // which need not be the one that got the press.
                                this.MouseOverControl.FireMouseLeftUp();
                            }
                        }
                    }

                    if (currentMouse.RightButton != this.m_previousMouseState.RightButton)
                    {
                        if (currentMouse.RightButton == ButtonState.Pressed)
                        {
                            // is the mouse over a control? Then send the click to that control
                            if (this.MouseOverControl != null)
                            {
                                if (CommonClickSound != null)
                                    CommonClickSound.Play();

                                this.MouseOverControl.FireMouseRightDown();
                            }
                            // else, send the event out to the global mouse handler that there was a right click in the free game world
                            else if (this.OnMouseRightClick != null)
                            {
                                this.OnMouseRightClick(currentMouse);
                            }
                        }
                        else
                        {
                            // is the mouse over a control? Then send the click to that control
                            if (this.MouseOverControl != null)
                            {
                                this.MouseOverControl.FireMouseRightUp();
                            }
                        }
                    }
                }
            }

#endregion

            // Updated even when the mouse is outside the viewport, so a press made outside is not
            // seen as a new press on re-entry.
            this.m_previousMouseState = currentMouse;
        }
    }
}
