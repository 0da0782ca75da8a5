/*
 * Drives a running game through its card feature and checks the results. It covers dealing a hand
 * when the first dungeon room is entered, topping the hand up during combat, and picking cards in
 * the bottom bar by screen position. It also covers applying a selected card to an actor on the
 * map or to a portrait, the effect of each card type, the two actor stat bars, and the actor
 * viewer. Each test runs inside Run, builds a fresh GameState, and then reads that state's fields
 * and calls its handlers by name through Field and Call, so renaming any of those members breaks
 * these tests.
 */
using System.Collections.Generic;
using System.Linq;
using FensaLio;
using FensaLio.GUI;
using Microsoft.Xna.Framework;
using Xunit;
using static GuardianAngelDevil.Tests.GameThread;

namespace GuardianAngelDevil.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Offsets the entity's blit point by 16 pixels right and 24 down, giving a screen point
        /// that the map click handler accepts as a click on that actor.
        /// </summary>
        static Point ActorPoint(Actor actor)
        {
            Vector2 blit = actor.Entity.GetBlitPoint();
            return new Point((int)blit.X + 16, (int)blit.Y + 24);
        }

        /// <summary>
        /// Looks up a tile by name in the UIElements tile set, so cursor checks can compare tiles
        /// by identity with Assert.Same.
        /// </summary>
        static ITile UITile(string name)
        {
            return TileSetManager.GetSingleton().GetTileSet("UIElements").getTile(name);
        }

        [Fact]
        public void TheFirstRoomDealsAHandAndCombatAddsACardEveryFiveSecondsUpToTen()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                Demon demon = (Demon)Room(state).Villain;
                // The villain holds no cards in the entrance. The hand is dealt once
                // ToDungeonRoom1 is stepped on, and its first card is the Copper Short Sword that
                // the later tests rely on.
                Assert.Empty(demon.Cards);
                StepOn(state, "ToDungeonRoom1");
                Assert.Equal(5, demon.Cards.Count);
                Assert.Equal("Copper Short Sword", Assert.IsType<GiveItemCard>(demon.Cards[0]).ItemName);
                Assert.All(demon.Cards, card => Assert.NotNull(card.Tile));

                EndConversation(state);
                IDungeonRoom room = Room(state);
                // The hero's HP is raised far beyond anything the skeletons can deal, so combat is
                // still running 35 seconds later and the card count is never cut short by the
                // fight ending.
                room.Hero.HPMax = 100000;
                room.Hero.HP = 100000;
                // A single 0.05 second step after the conversation ends is enough to start combat.
                Step(state, 0.05f);
                Assert.True(room.IsInCombat);
                // Timing: 0.05 + 4.8 = 4.85 seconds of stepping still leaves five cards, and the
                // further 0.2 seconds reaches 5.05 and adds the sixth, so the deal interval falls
                // between those two times.
                Step(state, 4.8f);
                Assert.Equal(5, demon.Cards.Count);
                Step(state, 0.2f);
                Assert.Equal(6, demon.Cards.Count);
                // Thirty more seconds would add six cards at one per five seconds, giving 12, but
                // the hand stops at 10.
                Step(state, 30);
                Assert.True(room.IsInCombat);
                Assert.Equal(10, demon.Cards.Count);
            });
        }

        [Fact]
        public void TheBarFindsCardsBySlotNamesThemAndSelectsUntilARightClick()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                List<Card> cards = ((Demon)Room(state).Villain).Cards;
                CardBar bar = Field<CardBar>(state, "m_cardBar");
                // These probes sit on both sides of the bar's edges. y 548 and 595 still hit the
                // first card, while 547 and 596 miss. 164 + 4 * 36 + 31 = 339 still hits the fifth
                // card. x 159 lies left of the first card, and 164 + 5 * 36 + 2 = 346 lies past
                // the fifth, where CheckSelected returns null.
                Assert.Same(cards[0], bar.CheckSelected(new Vector2(164, 548)));
                Assert.Same(cards[0], bar.CheckSelected(new Vector2(194, 595)));
                Assert.Same(cards[1], bar.CheckSelected(new Vector2(198, 560)));
                Assert.Same(cards[4], bar.CheckSelected(new Vector2(164 + 4 * 36 + 31, 560)));
                Assert.Null(bar.CheckSelected(new Vector2(164 + 5 * 36 + 2, 560)));
                Assert.Null(bar.CheckSelected(new Vector2(159, 560)));
                Assert.Null(bar.CheckSelected(new Vector2(180, 547)));
                Assert.Null(bar.CheckSelected(new Vector2(180, 596)));

                TextControl name = Field<TextControl>(state, "m_selectedCardName");
                TextControl text = Field<TextControl>(state, "m_selectedCardText");
                GUISystem gui = Field<GUISystem>(state, "m_guiSystem");
                // Hovering over the second card previews it: its Text goes into the name control
                // and the description control stays empty.
                Call(state, "OnMouseHoverMap", Mouse(210, 560, false));
                Assert.Equal(cards[1].Text, name.Text);
                Assert.Equal("", text.Text);

                // A left click on the same card selects it in both GameState and CardBar, which
                // each keep their own m_selectedCard. It also swaps the default cursor to
                // GlowArrow and shows the prompt to pick a target.
                Call(state, "OnMouseClickMap", Mouse(210, 560));
                Assert.Same(cards[1], Field<Card>(state, "m_selectedCard"));
                Assert.Same(cards[1], Field<Card>(bar, "m_selectedCard"));
                Assert.Same(UITile("GlowArrow"), gui.DefaultCursor);
                Assert.Equal("(Click a target to apply)", text.Text);

                // A right click, here in the middle of the screen, clears both selections and
                // restores the Arrow cursor and the empty texts. The hand still holds five cards,
                // so cancelling did not consume the card.
                Call(state, "OnMouseRightClick", Mouse(400, 300, false, true));
                Assert.Null(Field<Card>(state, "m_selectedCard"));
                Assert.Null(Field<Card>(bar, "m_selectedCard"));
                Assert.Same(UITile("Arrow"), gui.DefaultCursor);
                Assert.Equal("", name.Text);
                Assert.Equal("", text.Text);
                Assert.Equal(5, cards.Count);
            });
        }

        [Fact]
        public void ACardIsPlayedOnAnActorOnTheMapOrOnAPortrait()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                IDungeonRoom room = Room(state);
                List<Card> cards = ((Demon)room.Villain).Cards;
                Card sword = cards[0];
                Actor skeleton = room.ActorManager.GetListOfFaction(Actor.FactionType.Monster)[0];
                // Selects the first card, the Copper Short Sword, by clicking its slot in the bar.
                Call(state, "OnMouseClickMap", Mouse(170, 560));

                TileMap map = CurrentMap(state);
                Point floor = ScreenPoint(map, new TilePoint(10, 3));
                // Clicks on a bare floor tile and on the villain itself do not play the card: the
                // sword stays selected and the hand keeps five cards.
                Call(state, "OnMouseClickMap", Mouse(floor.X, floor.Y));
                Point demon = ActorPoint(room.Villain);
                Call(state, "OnMouseClickMap", Mouse(demon.X, demon.Y));
                Assert.Same(sword, Field<Card>(state, "m_selectedCard"));
                Assert.Equal(5, cards.Count);

                Point target = ActorPoint(skeleton);
                // A click on a skeleton plays the card. It leaves the hand, the selection clears,
                // and the skeleton now holds the sword in Hand1.
                Call(state, "OnMouseClickMap", Mouse(target.X, target.Y));
                Assert.DoesNotContain(sword, cards);
                Assert.Null(Field<Card>(state, "m_selectedCard"));
                Assert.Equal("Copper Short Sword", skeleton.Equipment["Hand1"].Name);
                // None of the map clicks above sent the villain walking while a card was selected.
                Assert.False(room.Villain.Entity.Moving);

                Card next = cards[0];
                Call(state, "OnMouseClickMap", Mouse(170, 560));
                // The next card is played on the second monster through its portrait in the right
                // stat bar instead of on the map. Five cards minus the two played leaves three.
                Field<ImageControl>(Rows(state, "m_actorStatsRight")[1], "m_actorPic").FireMouseLeftDown();
                Assert.DoesNotContain(next, cards);
                Assert.Equal(3, cards.Count);
                Assert.Null(Field<Card>(state, "m_selectedCard"));
                // With a card selected, a portrait click applies the card instead of opening the
                // actor viewer.
                Assert.False(Field<ActorViewer>(state, "m_actorViewer").BaseWindow.Visible);
            });
        }

        [Fact]
        public void EachCardDoesWhatItsTextSays()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                Actor blake = Room(state).Hero;
                Actor skeleton = Room(state).ActorManager.GetListOfFaction(Actor.FactionType.Monster)[0];
                ITile tile = TileSetManager.GetSingleton().GetTileSet("Cards").getTile("LightHeal");

                // Blake's maximum is 60 HP, so healing 25 from 50 would reach 75 and is capped at
                // 60.
                blake.HP = 50;
                new HealCard(tile, "", 25).AffectMonster(blake);
                Assert.Equal(60, blake.HP);
                // A negative heal lowers HP by the full amount. The skeleton's Defense of 1 is not
                // subtracted, whereas TakeDamage subtracts it.
                int hp = skeleton.HP;
                Assert.Equal(1, skeleton.Defense);
                new HealCard(tile, "", -10).AffectMonster(skeleton);
                Assert.Equal(hp - 10, skeleton.HP);

                // Shields go to Hand2. The stronger Iron Shield replaces the Copper Shield, and a
                // later Copper Shield does not displace the Iron Shield.
                new GiveItemCard(tile, "Copper Shield").AffectMonster(blake);
                Assert.Equal("Copper Shield", blake.Equipment["Hand2"].Name);
                new GiveItemCard(tile, "Iron Shield").AffectMonster(blake);
                Assert.Equal("Iron Shield", blake.Equipment["Hand2"].Name);
                new GiveItemCard(tile, "Copper Shield").AffectMonster(blake);
                Assert.Equal("Iron Shield", blake.Equipment["Hand2"].Name);
                Assert.Single(blake.Equipment);

                // MaxHP changes move current HP along with the maximum: 60/60 becomes 65/65 and
                // then 55/55.
                new ModifyStatCard(tile, "", ModifyStatCard.StatType.MaxHP, 5).AffectMonster(blake);
                Assert.Equal(65, blake.HPMax);
                Assert.Equal(65, blake.HP);
                new ModifyStatCard(tile, "", ModifyStatCard.StatType.MaxHP, -10).AffectMonster(blake);
                Assert.Equal(55, blake.HPMax);
                Assert.Equal(55, blake.HP);
                // Attack changes BaseDamage, here from 3 to 2.
                new ModifyStatCard(tile, "", ModifyStatCard.StatType.Attack, -1).AffectMonster(blake);
                Assert.Equal(2, blake.BaseDamage);
                // Speed 3 + 1 = 4; then 4 - 9 = -5 is held at a floor of 1.
                new ModifyStatCard(tile, "", ModifyStatCard.StatType.Speed, 1).AffectMonster(blake);
                Assert.Equal(4, blake.WalkSpeed);
                new ModifyStatCard(tile, "", ModifyStatCard.StatType.Speed, -9).AffectMonster(blake);
                Assert.Equal(1, blake.WalkSpeed);

                Item shield = blake.Equipment["Hand2"];
                // Three breaks bring the Iron Shield's Defense and Damage to zero. Breaking the
                // empty Tunic slot adds and removes nothing.
                new BreakEquipmentCard(tile, "", "Hand2").AffectMonster(blake);
                new BreakEquipmentCard(tile, "", "Hand2").AffectMonster(blake);
                new BreakEquipmentCard(tile, "", "Hand2").AffectMonster(blake);
                Assert.Equal(0, shield.Defense);
                Assert.Equal(0, shield.Damage);
                new BreakEquipmentCard(tile, "", "Tunic").AffectMonster(blake);
                Assert.Single(blake.Equipment);

                // A sword for either hand replaces only the first weaker item, and nothing equipped
                // is also kept in the inventory.
                new GiveItemCard(tile, "Copper Short Sword").AffectMonster(blake);
                // The first sword fills the empty Hand1 and is then broken. After the second sword
                // is given, that broken sword ends up in Hand2 and the Iron Shield leaves Hand2
                // for the inventory.
                new BreakEquipmentCard(tile, "", "Hand1").AffectMonster(blake);
                Item broken = blake.Equipment["Hand1"];
                new GiveItemCard(tile, "Copper Short Sword").AffectMonster(blake);
                Assert.Same(broken, blake.Equipment["Hand2"]);
                Assert.Equal(5, blake.Damage);
                // The inventory holds, in order, the Copper Shield displaced by the Iron Shield,
                // the Copper Shield that was turned away, and then the Iron Shield.
                List<Item> inventory = Field<List<Item>>(blake, "m_inventory");
                Assert.Equal(new[] { "Copper Shield", "Copper Shield", "Iron Shield" }, inventory.Select(i => i.Name));
                // Equipping the Leather Tunic into the empty Tunic slot displaces nothing, so the
                // inventory stays at three items.
                blake.EquipItem(EquipmentManager.Singleton.CreateItem("Leather Tunic"), "Tunic");
                Assert.Equal(3, inventory.Count);
            });
        }

        [Fact]
        public void StatBarsListTheirFactionFollowHPAndFollowTheRoom()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                IDungeonRoom room = Room(state);
                // The left bar lists only the hero. The right bar lists the Monster-faction actors
                // in the same order the ActorManager returns them.
                Assert.Equal(new[] { room.Hero }, Rows(state, "m_actorStatsLeft").Select(r => r.Actor));
                List<ActorStats> right = Rows(state, "m_actorStatsRight");
                Assert.Equal(room.ActorManager.GetListOfFaction(Actor.FactionType.Monster), right.Select(r => r.Actor));

                Actor skeleton = right[0].Actor;
                // The HP bar's width follows HP. The skeleton starts at 15 HP with a 48 pixel bar.
                // 6 damage minus its Defense of 1 costs 5, leaving 10 HP and a bar of 48 * 10 / 15
                // = 32 pixels.
                ImageControl bar = Field<ImageControl>(right[0], "m_actorHPTop");
                Assert.Equal(48, bar.Image.Rectangle.Width);
                skeleton.TakeDamage(6);
                Assert.Equal(10, skeleton.HP);
                Assert.Equal(32, bar.Image.Rectangle.Width);
                // Damage well past zero HP leaves the bar at zero width, not negative.
                skeleton.TakeDamage(100);
                Assert.Equal(0, bar.Image.Rectangle.Width);

                ActorStatBar rightBar = Field<ActorStatBar>(state, "m_actorStatsRight");
                // Removing an actor also removes its row's window from the bar's base window, so
                // the remaining rows' windows match the base window's child controls exactly.
                room.ActorManager.RemoveActor(skeleton);
                Assert.Equal(Rows(state, "m_actorStatsRight").Select(r => r.Window), Field<List<GUIControl>>(rightBar.BaseWindow, "m_childControls"));

                // Entering the hall rebuilds the right bar from that room's monsters, a single
                // Rat, while the hero stays in the left bar.
                StepOn(state, "ToHall");
                Assert.Equal(new[] { "Rat" }, Rows(state, "m_actorStatsRight").Select(r => r.Actor.Name));
                Assert.Equal(new[] { room.Hero }, Rows(state, "m_actorStatsLeft").Select(r => r.Actor));
            });
        }

        [Fact]
        public void ClickingAPortraitShowsTheActorUntilClosed()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                ActorViewer viewer = Field<ActorViewer>(state, "m_actorViewer");
                List<TextControl> rows = Field<List<TextControl>>(viewer, "m_textControls");
                // Only visible rows are compared, because the viewer's list of text controls also
                // holds hidden ones that the shown actor does not use.
                System.Func<IEnumerable<string>> shown = () => rows.Where(r => r.Visible).Select(r => r.Text);
                ImageControl blake = Field<ImageControl>(Rows(state, "m_actorStatsLeft")[0], "m_actorPic");
                blake.FireMouseLeftDown();
                Assert.True(viewer.BaseWindow.Visible);
                // Damage is shown as a total with base plus equipment in brackets, and Equipment
                // reads None when nothing is equipped.
                Assert.Equal(new[] { "Blake", "HP: 60/60", "Damage: 3 (3+0)", "Defense: 0", "Speed: 3", "Equipment: None" }, shown());

                // GiveItem puts the sword in Hand1 and the shield in Hand2. Clicking the portrait
                // again refreshes the same window with one line per equipped item.
                Room(state).Hero.GiveItem(EquipmentManager.Singleton.CreateItem("Copper Short Sword"));
                Room(state).Hero.GiveItem(EquipmentManager.Singleton.CreateItem("Copper Shield"));
                blake.FireMouseLeftDown();
                Assert.Equal(new[] { "Blake", "HP: 60/60", "Damage: 5 (3+2)", "Defense: 1", "Speed: 3", "Equipment: ",
                    "Hand1: Copper Short Sword Damage: 2", "Hand2: Copper Shield Defense: 1" }, shown());

                // Clicking a monster's portrait reuses the open viewer to show the skeleton.
                Field<ImageControl>(Rows(state, "m_actorStatsRight")[0], "m_actorPic").FireMouseLeftDown();
                Assert.Equal(new[] { "Skeleton", "HP: 15/15", "Damage: 4 (4+0)", "Defense: 1", "Speed: 2", "Equipment: ",
                    "Tunic: Leather Tunic Defense: 1" }, shown());

                // The viewer's button hides its window.
                Field<ButtonControl>(viewer, "m_button").FireMouseLeftDown();
                Assert.False(viewer.BaseWindow.Visible);
            });
        }
    }
}
