/*
 * Starts the game with GameState as its first state at 800 by 600, with a black clear colour and
 * the FPS display off.
 */
using FensaLio;
using Microsoft.Xna.Framework.Graphics;
namespace GuardianAngelDevil
{
    public class LDGame : StateManager
    {
        public LDGame() : base(new GameState(), 800, 600)
        {
            // For Development purposes.  Show FPS
            this.FPSFontName = "SegoeUI10";
            this.ShowFPS = false;
			this.ClearColor = Microsoft.Xna.Framework.Color.Black;
        }
    }
}
