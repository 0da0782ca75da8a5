/*
 * Sets up the opening room: queues a two-line exchange and stocks the villain's hand with a fixed
 * copper short sword card followed by four random draws from the shared CardPicker. The villain is
 * cast to Demon for each gift, so it has to be a Demon, and a CardPicker must already have been
 * constructed.
 */
using FensaLio;

namespace GuardianAngelDevil
{
    class DungeonFirstRoom : IDungeonRoom
    {
        public DungeonFirstRoom(TileMap tileMap, Actor villain, Actor hero) : base(tileMap, villain, hero)
        {
            Conversation = new Conversation(false);            
            Conversation.AddLine(Hero, "Is that a skeleton? I can't fight a skeleton! \nI don't even have a sword!");
            Conversation.AddLine(Villain, "Don't worry about that. I'm your guardian angel. \n Of course I have a sword for you. \n");

            TileSet tileSet = TileSetManager.GetSingleton().GetTileSet("Cards");
            (villain as Demon).GiveCard(new GiveItemCard(tileSet.getTile("CopperShortSword"), "Copper Short Sword"));
            (villain as Demon).GiveCard(CardPicker.Singleton.PickCard());
            (villain as Demon).GiveCard(CardPicker.Singleton.PickCard());
            (villain as Demon).GiveCard(CardPicker.Singleton.PickCard());
            (villain as Demon).GiveCard(CardPicker.Singleton.PickCard());
        }
    }
}
