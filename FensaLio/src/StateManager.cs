using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FensaLio
{
    /// <summary>
    /// A state manager that handles switching game states based on internal logic in the current state
    /// to allow construction of more complex games with screen navigation, menus, worlds, etc 
    /// </summary>
    public class StateManager : Game
    {
        public Color ClearColor { get; set; }

        protected GraphicsDeviceManager m_graphics;
        private IGameState m_state;

        public bool ShowFPS { get; set; }

        private SpriteBatch m_spriteBatch;
        private SpriteFont m_font;

        public string FPSFontName { private get; set; }

        /// <summary>
        /// A state manager that handles switching game states based on internal logic in the current state
        /// to allow construction of more complex games with screen navigation, menus, worlds, etc 
        /// </summary>
        /// <param name="startingState">The game state the puppet master should use when getting started.</param>
        /// <param name="bufferWidth">The width of the screen space, used to initialize a graphics device.</param>
        /// <param name="bufferHeight">The height of the screen space, used to initialize a graphics device.</param>
        public StateManager(IGameState startingState, int bufferWidth, int bufferHeight)
        {
            this.m_graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";

            this.m_graphics.PreferredBackBufferWidth = bufferWidth;
            this.m_graphics.PreferredBackBufferHeight = bufferHeight;

            this.m_state = startingState;
        }

        protected override void LoadContent()
        {
            this.m_spriteBatch = new SpriteBatch(GraphicsDevice);
            // A missing or failing FPS font is ignored and the counter stays hidden rather than
            // stopping the game.
            if (!String.IsNullOrEmpty(FPSFontName))
            {
                try
                {
                    this.m_font = Content.Load<SpriteFont>(FPSFontName);
                }
                catch (Exception) { }
            }
            // Called once for the starting state; later states are loaded when swapped in Update.
            this.m_state.LoadContent(GraphicsDevice, Content);
        }

        protected override void Update(GameTime gameTime)
        {
            this.m_state.Update(gameTime);

            IGameState nextState = this.m_state.GetNextState();
            if (nextState != null)
            {
                // The outgoing state is unloaded before the next one loads, so both never hold
                // content at once.
                this.m_state.UnloadContent();
                this.m_state = nextState;
                this.m_state.LoadContent(GraphicsDevice, Content);
            }

            base.Update(gameTime);
        }

        protected override void UnloadContent()
        {
            this.m_state.UnloadContent();
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Clear(ClearColor);
            this.m_state.Draw(gameTime);

            if (this.ShowFPS && this.m_font != null)
            {
                this.m_spriteBatch.Begin();
                // Shows frames per second from the last frame's elapsed time; a 16.7 ms frame
                // reads about 59.9.
                this.m_spriteBatch.DrawString(m_font, String.Format("{0:0.0} FPS", 1.0 / gameTime.ElapsedGameTime.TotalSeconds), new Vector2(0, 0), Color.White);
                this.m_spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        protected override void Initialize()
        {
            base.Initialize();
        }
    }
}
