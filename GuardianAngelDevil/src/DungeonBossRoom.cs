/*
 * Sets up the final room: queues a five-line exchange in which the villain's disguise is revealed,
 * and swaps the factions through ActorManager while the room is being built, before any line is
 * read.
 */
using FensaLio;

namespace GuardianAngelDevil
{
    class DungeonBossRoom : IDungeonRoom
    {
        public DungeonBossRoom(TileMap tileMap, Actor villain, Actor hero) : base(tileMap, villain, hero)
        {
            // Passing false means the window shows an "End" button on the final line instead of
            // hiding it.
            Conversation = new Conversation(false);
            Conversation.AddLine(Hero, "Look there's the orb! Now I can save the world! \nThank you so much for helping me, guardian angel.");
            Conversation.AddLine(Villain, "Umm about that. You see, I want that orb for myself. \nGive it to me.");
            Conversation.AddLine(Hero, "Hey you're not really an angel, are you? You're a demon! \nI won't let you take this orb.");
            Conversation.AddLine(Hero, "I am strong now and I can take anything you might throw at me.");
            Conversation.AddLine(Villain, "Do you really think you can beat me? Come my skeletons, attack!");
            ActorManager.SwapFactions();
        }
    }
}
