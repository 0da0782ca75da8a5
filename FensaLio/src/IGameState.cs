using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace FensaLio
{
    /// <summary>
    /// Abstraction of a game state. Attach this to a GameStateManager, and a puppet master will handle calling methods on the current
    /// game state, swapping in and out what the user sees.
    /// </summary>
    public abstract class IGameState
    {
        public abstract void LoadContent(GraphicsDevice graphicsDevice, ContentManager content);

        public abstract void Update(GameTime gameTime);
        
        /// <summary>
        /// Returns the state that the puppet master should use. Return null if you don't wish to change states, or an existing or new
        /// IGameState to transition to.
        /// </summary>
        public abstract IGameState GetNextState();

        public abstract void UnloadContent();

        public abstract void Draw(GameTime gameTime);
    }
}
