/*
 * Entry point that runs the game until it exits, then disposes it through the using block.
 */
using Microsoft.Xna.Framework;
using FensaLio;
namespace GuardianAngelDevil
{
    static class Program
    {
        static void Main( string[] args )
        {
            using ( Game game = new LDGame() )
            {
                game.Run();
            }
        }
    }
}
