/*
 * Sets up the opening room. After the base constructor places the actors, it attaches the dialogue
 * shown when this room is entered.
 */
namespace GuardianAngelDevil
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using FensaLio;

    public class DungeonStartRoom : IDungeonRoom
    {
        /// <summary>
        /// Default constructor that does the basic setup/parsing of the datas.
        /// </summary>
        public DungeonStartRoom( TileMap tileMap, Actor villain, Actor hero )
            : base( tileMap, villain, hero )
        {
            // Villain and Hero are already assigned by the base constructor, which runs first, so
            // each line below can name them as its speaker.
            Conversation = new Conversation( false );
            Conversation.AddLine( Villain, "So I'm here. What does that sign say? Only the 'Chosen One' \ncan remove the orb from this dungeon?" );
            Conversation.AddLine( Villain, "All this time finding it gone to waste! I will never be \nking of the demons without that orb." );
            // The strings embed \n so that long lines split across two rows of text.
            Conversation.AddLine( Hero, "Hey what is this place? Some old bearded guy in the village \ntold me to come here and get some artifact for him to destroy." );
            Conversation.AddLine( Villain, "This is a dungeon. Wait, did you say you are the chosen one?" );
            Conversation.AddLine( Hero, "Yeah that's what that bearded guy said. A dungeon? are there \nmonsters in there? I can't fight monsters." );
            Conversation.AddLine( Villain, "You're in luck. I'm your guardian angel. I'm here to help you." );
            Conversation.AddLine( Hero, "Really? Oh boy. I can be the guy who saves the world! Now how \ndo you get into this place?" );
        }
    }
}
