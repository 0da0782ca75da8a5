/*
 * Plays the dungeon through GameState and checks how maps and rooms behave. The tests cover tag
 * tooltips, room transitions and the reuse of rooms, the first room's fight and door, the combat
 * turn queue and damage reduction, tile events and their sounds, and the boss room's endings. Some
 * tests replace the static IDungeonRoom.ContentManager or CombatantFactory.ResourcePath and
 * restore it in a finally block, because those statics are read by code that later tests also run.
 * Map layers, layer tiles and a ContentManager's cache of loaded assets are read by field name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FensaLio;
using FensaLio.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;
using static GuardianAngelDevil.Tests.GameThread;

namespace GuardianAngelDevil.Tests
{
    public class DungeonTests
    {
        /// <summary>
        /// Returns one of the map's tile layers by index. The tests read layer 1, where door tiles
        /// are placed.
        /// </summary>
        static TileLayer Layer(TileMap map, int layer)
        {
            return Field<List<TileLayer>>(map, "m_tileLayers")[layer];
        }

        /// <summary>
        /// Reads the tile stored at a point of a layer, indexed [x, y]. Null means the layer has no
        /// tile there.
        /// </summary>
        static ITile LayerTile(TileMap map, int layer, TilePoint point)
        {
            return Field<ITile[,]>(Layer(map, layer), "m_tiles")[point.X, point.Y];
        }

        /// <summary>
        /// The open door tile, compared by identity with what a door event writes into layer 1.
        /// </summary>
        static ITile OpenDoor()
        {
            return TileSetManager.GetSingleton().GetTileSet("Tiles").getTile("OpenDoorDown");
        }

        /// <summary>
        /// Reports whether an asset name is in the ContentManager's loaded-asset cache. A
        /// ContentManager made fresh for a test starts with an empty cache, so a hit means the code
        /// loaded that asset through it.
        /// </summary>
        static bool Loaded(ContentManager content, string asset)
        {
            return Field<Dictionary<string, object>>(content, "loadedAssets").ContainsKey(asset);
        }

        /// <summary>
        /// Lists the actors shown by a stat bar, in row order.
        /// </summary>
        static List<Actor> Listed(GameState state, string bar)
        {
            return Rows(state, bar).ConvertAll(s => s.Actor);
        }

        [Fact]
        public void HoveringATaggedTileShowsItsTooltipUntilItFades()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                TileMap map = CurrentMap(state);
                TileTag sign = map.getTag("Sign");
                Point point = ScreenPoint(map, sign.Point);
                // Hovering a tagged tile opens the tooltip, with the tag name as its title and the
                // tag's Hover property as its text.
                Call(state, "OnMouseHoverMap", Mouse(point.X, point.Y, false));

                CursorTooltip tooltip = Field<CursorTooltip>(state, "m_tooltipText");
                TextControl text = Field<TextControl>(tooltip, "m_text");
                Assert.True(tooltip.BaseWindow.Visible);
                Assert.Equal("Sign", Field<TextControl>(tooltip, "m_title").Text);
                Assert.Equal(sign.Data["Hover"], text.Text);
                // The text is still fully white after 0.5 s. By 1.5 s it has started fading while
                // the window is still visible, and by 2.15 s the window is hidden.
                tooltip.Update(0.5f);
                Assert.Equal(Color.White, text.TextColor);
                tooltip.Update(1.0f);
                Assert.True(tooltip.BaseWindow.Visible);
                Assert.True(text.TextColor.A < 255);
                tooltip.Update(0.6f);
                tooltip.Update(0.05f);
                Assert.False(tooltip.BaseWindow.Visible);
            });
        }

        [Fact]
        public void TransitionsLoadTheTargetRoomAndReuseRoomsOnTheWayBack()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                IDungeonRoom entrance = Room(state);
                Actor demon = entrance.Villain, blake = entrance.Hero;
                Point door = ScreenPoint(CurrentMap(state), CurrentMap(state).getTag("ToDungeonRoom1").Point);
                // Clicking the door only starts the hero's walk. The loop then steps at most 600
                // frames of 0.05 s, 30 seconds of game time, until the map name changes, so a hero
                // that never arrives fails the next assertion instead of hanging the test.
                Call(state, "OnMouseClickMap", Mouse(door.X, door.Y));
                for (int frame = 0; frame < 600 && CurrentMap(state).Name == "DungeonEntrance.tmx"; frame++)
                    Step(state, 0.05f);

                TileMap map = CurrentMap(state);
                Assert.Equal("DungeonRoom1.tmx", map.Name);
                IDungeonRoom room = Room(state);
                // The room's type decides its behaviour: the first room is a DungeonFirstRoom,
                // while the hall below is a GenericDungeonRoom with no conversation.
                Assert.IsType<DungeonFirstRoom>(room);
                // The same villain and hero objects move between rooms. Each is placed on the tag
                // named after the room it came from.
                Assert.Same(demon, room.Villain);
                Assert.Same(blake, room.Hero);
                Assert.Same(map, demon.Entity.Map);
                Assert.Equal(map.getTag("VillainFromEntrance").Point, demon.Entity.TileLocation);
                Assert.Equal(map.getTag("HeroFromEntrance").Point, blake.Entity.TileLocation);
                // Both stat bars are rebound to the new room's ActorManager and list that room's
                // actors.
                Assert.Same(room.ActorManager, Field<ActorStatBar>(state, "m_actorStatsLeft").ActorManager);
                Assert.Same(room.ActorManager, Field<ActorStatBar>(state, "m_actorStatsRight").ActorManager);
                Assert.Equal(new[] { blake }, Listed(state, "m_actorStatsLeft"));
                Assert.Equal(new[] { "Skeleton", "Skeleton" }, Listed(state, "m_actorStatsRight").Select(a => a.Name));
                // Entering the first room opens its conversation, which the test ends before
                // walking on.
                ConversationWindow window = Field<ConversationWindow>(state, "m_conversationWindow");
                Assert.True(window.BaseWindow.Visible);
                Assert.StartsWith("Blake: Is that a skeleton?", Field<TextControl>(window, "m_text").Text);
                EndConversation(state);

                StepOn(state, "ToHall");
                Assert.Equal("DungeonHall.tmx", CurrentMap(state).Name);
                Assert.IsType<GenericDungeonRoom>(Room(state));
                Assert.Null(Room(state).Conversation);

                // Going back gives the same room object, not a new one, with the actors placed on
                // the FromHall tags. Its conversation does not open again.
                StepOn(state, "ToRoom1");
                Assert.Same(room, Room(state));
                Assert.Equal(map.getTag("VillainFromHall").Point, demon.Entity.TileLocation);
                Assert.Equal(map.getTag("HeroFromHall").Point, blake.Entity.TileLocation);
                Assert.False(window.BaseWindow.Visible);
                // The entrance is reused in the same way, with the villain placed on its
                // VillainFromRoom1 tag.
                StepOn(state, "ToEntrance");
                Assert.Same(entrance, Room(state));
                Assert.Equal(CurrentMap(state).getTag("VillainFromRoom1").Point, demon.Entity.TileLocation);
            });
        }

        [Fact]
        public void TheFightClosesInAndEndsWithTheDoorOpen()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                StepOn(state, "ToDungeonRoom1");
                IDungeonRoom room = Room(state);
                TileMap map = CurrentMap(state);
                TileTag door = map.getTag("Door");
                // In these maps a door tile's Collision flag is false while the door is closed and
                // true once it opens. The flag marks tiles that can be walked over, not tiles that
                // block.
                Assert.False(map.GetTileInfo(door.Point.X, door.Point.Y).Collision);
                // Half a second with the room's conversation still open does not start combat.
                Step(state, 0.5f);
                Assert.False(room.IsInCombat);
                EndConversation(state);

                // Blake takes the sword the room deals first, so he wins.
                ((AffectMonsterCard)((Demon)room.Villain).Cards[0]).AffectMonster(room.Hero);
                List<Actor> skeletons = room.ActorManager.GetListOfFaction(Actor.FactionType.Monster);
                TilePoint spawn = skeletons[0].Entity.TileLocation;
                // A fresh ContentManager replaces the rooms' static one so the test can see the
                // Tick sound loaded during the fight. The finally block puts the game's own
                // manager back even when an assertion fails.
                ContentManager probe = new ContentManager(game.Services, "Content");
                IDungeonRoom.ContentManager = probe;
                try
                {
                    Step(state, 0.05f);
                    Assert.True(room.IsInCombat);
                    // Allows up to 4000 frames of 0.05 s, 200 seconds of game time, for the fight
                    // to finish.
                    for (int frame = 0; frame < 4000 && room.IsInCombat; frame++)
                        Step(state, 0.05f);
                    Assert.False(room.IsInCombat);
                    Assert.True(Loaded(probe, "Tick"));
                }
                finally
                {
                    IDungeonRoom.ContentManager = game.Content;
                }
                // The first skeleton has left its spawn tile to close in, every skeleton is dead,
                // and the hero survived with at least 1 HP but took some damage.
                Assert.NotEqual(spawn, skeletons[0].Entity.TileLocation);
                Assert.All(skeletons, s => Assert.True(s.IsDead));
                Assert.InRange(room.Hero.HP, 1, room.Hero.HPMax - 1);
                // Winning opens the door: layer 1 gets the open door tile, the tile becomes
                // walkable, and the door tag loses both Hover texts.
                Assert.Same(OpenDoor(), LayerTile(map, 1, door.Point));
                Assert.False(Layer(map, 1).IsEmpty);
                Assert.True(map.GetTileInfo(door.Point.X, door.Point.Y).Collision);
                Assert.False(door.Data.ContainsKey("Hover"));
                Assert.False(door.Data.ContainsKey("HoverTitle"));
            });
        }

        [Fact]
        public void TurnsGoInOrderOneASecondAndHitsLessDefense()
        {
            Run(game =>
            {
                GameState state = FirstRoom(game);
                IDungeonRoom room = Room(state);
                // After one step combat has started, and the queue begins with the villain and
                // then the hero.
                Step(state, 0.05f);
                Queue<Actor> queue = Field<Queue<Actor>>(room.ActorManager, "m_combatQueue");
                List<Actor> order = queue.ToList();
                Assert.Equal(new[] { room.Villain, room.Hero }, order.Take(2));
                // For each of four turns the test measures how long the head of the queue stays
                // the same. The answer is about one second, with slack for the 0.05 s steps and
                // float rounding. After turn k the queue equals the starting order rotated by k,
                // with each finished actor moved to the back.
                for (int turn = 1; turn <= 4; turn++)
                {
                    float waited = 0;
                    Actor first = queue.Peek();
                    while (queue.Peek() == first)
                    {
                        Step(state, 0.05f);
                        waited += 0.05f;
                    }
                    Assert.InRange(waited, 0.95f, 1.15f);
                    Assert.Equal(order.Skip(turn).Concat(order.Take(turn)), queue);
                }

                Actor skeleton = room.ActorManager.GetListOfFaction(Actor.FactionType.Monster)[0];
                // The Iron Shield raises the skeleton's Defense from 1 to 3. A hit of 5 then costs
                // 5 - 3 = 2 HP, and a hit of 3 costs nothing and does not heal.
                skeleton.GiveItem(EquipmentManager.Singleton.CreateItem("Iron Shield"));
                Assert.Equal(3, skeleton.Defense);
                int hp = skeleton.HP;
                skeleton.TakeDamage(5);
                Assert.Equal(hp - 2, skeleton.HP);
                skeleton.TakeDamage(3);
                Assert.Equal(hp - 2, skeleton.HP);
                // A killing blow marks the actor dead, stops it blocking movement, switches its
                // sprite to the Dead animation, and drops it from the faction list.
                skeleton.TakeDamage(100);
                Assert.True(skeleton.HP <= 0);
                Assert.True(skeleton.IsDead);
                Assert.False(skeleton.Entity.BlocksMovement);
                Assert.Same(skeleton.Entity.Sprite.m_animations["Dead"], Field<AnimatedTile>(skeleton.Entity.Sprite, "m_animation"));
                Assert.DoesNotContain(skeleton, room.ActorManager.GetListOfFaction(Actor.FactionType.Monster));

                Actor other = room.ActorManager.GetListOfFaction(Actor.FactionType.Monster)[0];
                int emitters = Field<List<ParticleEmitter>>(other.Entity, "m_attachedEmitters").Count;
                // Calling InitCombat again on a monster already in the running fight does not
                // attach another particle emitter to its entity.
                other.InitCombat();
                Assert.Equal(emitters, Field<List<ParticleEmitter>>(other.Entity, "m_attachedEmitters").Count);

                // An empty Equipment element and a weapon with no particles.
                CombatantFactory.ResourcePath = "Data";
                CombatantFactory factory;
                try { factory = new CombatantFactory("Combatants.xml"); }
                finally { CombatantFactory.ResourcePath = game.Content.RootDirectory; }
                // Guard is built with its Leather Tunic, Biter is built with no equipment, and
                // Biter's hit particles come from its own entry.
                Assert.Equal("Leather Tunic", factory.CreateActor("Guard").Equipment["Tunic"].Name);
                Actor biter = factory.CreateActor("Biter");
                Assert.Empty(biter.Equipment);
                Assert.Equal("Blood", biter.HitReactionParticles);
                // Biter is placed on the hero's map one tile east of him, and its single turn
                // attacks him. The hero loses exactly 20 HP, since his Defense of 0 removes
                // nothing.
                biter.Entity.Map = room.Hero.Entity.Map;
                biter.Entity.TileLocation = new TilePoint(room.Hero.Entity.TileLocation.X + 1, room.Hero.Entity.TileLocation.Y);
                hp = room.Hero.HP;
                biter.TakeTurn(room.ActorManager);
                Assert.Equal(hp - 20, room.Hero.HP);
            });
        }

        [Fact]
        public void TileEventsChangeTilesAndPlaySoundsOnlyInMappedRooms()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                StepOn(state, "ToDungeonRoom1");
                try
                {
                    ContentManager probe = new ContentManager(game.Services, "Content");
                    // Stepping on BonePile in the first room loads both the Squish and Step sounds
                    // through the probe.
                    IDungeonRoom.ContentManager = probe;
                    StepOn(state, "BonePile");
                    Assert.True(Loaded(probe, "Squish"));
                    Assert.True(Loaded(probe, "Step"));

                    StepOn(state, "ToHall");
                    // A new, empty probe is used for the hall. Stepping on its Puddle loads no
                    // asset at all.
                    probe = new ContentManager(game.Services, "Content");
                    IDungeonRoom.ContentManager = probe;
                    StepOn(state, "Puddle");
                    Assert.Empty(Field<Dictionary<string, object>>(probe, "loadedAssets"));
                }
                finally
                {
                    IDungeonRoom.ContentManager = game.Content;
                }

                TileMap hall = CurrentMap(state);
                TilePoint door = hall.getTag("HallDoor").Point;
                TileTag lever = hall.getTag("Lever");
                // Before the lever is pulled, the hall door's cell in layer 1 is empty and not
                // walkable. Stepping on Lever puts the open door tile there, makes the cell
                // walkable, and removes the lever's Hover text.
                Assert.False(hall.GetTileInfo(door.X, door.Y).Collision);
                Assert.Null(LayerTile(hall, 1, door));
                StepOn(state, "Lever");
                Assert.Same(OpenDoor(), LayerTile(hall, 1, door));
                Assert.True(hall.GetTileInfo(door.X, door.Y).Collision);
                Assert.False(lever.Data.ContainsKey("Hover"));
            });
        }

        [Fact]
        public void TheBossRoomSwapsSidesAndEachEndingFollows()
        {
            Run(game =>
            {
                // Each ending needs a fresh boss room, so this builds one by walking from the
                // first room through the hall.
                Func<GameState> bossRoom = () =>
                {
                    GameState s = FirstRoom(game);
                    StepOn(s, "ToHall");
                    StepOn(s, "ToBossRoom");
                    return s;
                };

                GameState state = bossRoom();
                IDungeonRoom room = Room(state);
                Assert.IsType<DungeonBossRoom>(room);
                // In the boss room the sides are swapped. The hero belongs to the Monster faction
                // and sits in the right bar, three skeletons fill the left bar, and the villain is
                // of the Demon faction.
                Assert.Equal(Actor.FactionType.Monster, room.Hero.Faction);
                List<Actor> skeletons = Listed(state, "m_actorStatsLeft");
                Assert.Equal(3, skeletons.Count);
                Assert.All(skeletons, s => Assert.Equal("Skeleton", s.Name));
                Assert.Equal(new[] { room.Hero }, Listed(state, "m_actorStatsRight"));
                Assert.Equal(Actor.FactionType.Demon, room.Villain.Faction);
                EndConversation(state);
                // Killing every skeleton and stepping once selects the m_blakeWins conversation
                // and shows it.
                foreach (Actor skeleton in skeletons)
                    skeleton.TakeDamage(1000);
                Step(state, 0.05f);
                Assert.Same(Field<Conversation>(state, "m_blakeWins"), room.Conversation);
                ConversationWindow window = Field<ConversationWindow>(state, "m_conversationWindow");
                Assert.True(window.BaseWindow.Visible);
                Assert.StartsWith("Blake: Evil will never triumph", Field<TextControl>(window, "m_text").Text);

                state = bossRoom();
                EndConversation(state);
                // If the hero dies in the boss room, the ending is m_demonKillsBlakeForOrb
                // instead.
                Room(state).Hero.TakeDamage(1000);
                Step(state, 0.05f);
                Assert.Same(Field<Conversation>(state, "m_demonKillsBlakeForOrb"), Room(state).Conversation);

                state = FirstRoom(game);
                // Dying in the first room gives m_blakeDiesWithoutOrb, so the ending depends on
                // the room as well as on who dies.
                Room(state).Hero.TakeDamage(1000);
                Step(state, 0.05f);
                Assert.Same(Field<Conversation>(state, "m_blakeDiesWithoutOrb"), Room(state).Conversation);
                Assert.True(Field<ConversationWindow>(state, "m_conversationWindow").BaseWindow.Visible);
            });
        }
    }
}
