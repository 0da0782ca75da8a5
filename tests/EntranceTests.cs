/*
 * These xUnit tests drive the game's entrance room through the GameThread helpers. Each test body
 * is queued onto the one shared game thread. The tests read private fields by name through
 * reflection, call the private mouse handler directly, and advance time in 50 ms frames. The first
 * test inspects the state the game started on. The others load a fresh GameState, so their clicks
 * and conversation steps leave the shared start state untouched.
 */
using System.Collections.Generic;
using FensaLio;
using FensaLio.GUI;
using Microsoft.Xna.Framework;
using Xunit;
using static GuardianAngelDevil.Tests.GameThread;

namespace GuardianAngelDevil.Tests
{
    public class EntranceTests
    {
        [Fact]
        public void GameStartsOnTheEntranceWithTheIntro()
        {
            // Run queues the body onto the shared game thread. It rethrows any assertion failure
            // here, wrapped with the original as its inner exception.
            Run(game =>
            {
                // StartState returns the game's own m_state, so this checks what the game loaded
                // by itself after its first frame.
                GameState state = StartState(game);
                Assert.Equal(800, game.GraphicsDevice.Viewport.Width);
                Assert.Equal(600, game.GraphicsDevice.Viewport.Height);
                // Fields are looked up by their exact private names. Renaming one makes Field
                // throw MissingFieldException.
                MapManager maps = Field<MapManager>(state, "m_mapManager");
                Assert.Equal("DungeonEntrance.tmx", maps.CurrentMap.Name);

                IDungeonRoom room = Room(state);
                Assert.IsType<DungeonStartRoom>(room);
                Assert.Equal("Zozzael", room.Villain.Name);
                // The map manager's player entity is the villain's entity, so map clicks move the
                // demon.
                Assert.Same(maps.Player, room.Villain.Entity);
                Assert.Equal(maps.CurrentMap.getTag("Villain").Point, room.Villain.Entity.TileLocation);
                Assert.Equal("Blake", room.Hero.Name);
                Assert.Equal(maps.CurrentMap.getTag("Hero").Point, room.Hero.Entity.TileLocation);

                List<ActorStats> left = Rows(state, "m_actorStatsLeft");
                Assert.Equal(new[] { room.Hero }, left.ConvertAll(s => s.Actor));
                Assert.Empty(Rows(state, "m_actorStatsRight"));

                ConversationWindow window = Field<ConversationWindow>(state, "m_conversationWindow");
                Assert.True(window.BaseWindow.Visible);
                Assert.StartsWith("Zozzael: So I'm here.", Field<TextControl>(window, "m_text").Text);
                Assert.Equal("Next", Field<TextControl>(window, "m_buttonText").Text);
                Assert.NotNull(Field<GUISystem>(state, "m_guiSystem").DefaultCursor);
            });
        }

        [Fact]
        public void NextStepsThroughTheConversationAndClosesIt()
        {
            Run(game =>
            {
                // A fresh state keeps this test's clicks and conversation progress off the shared
                // game's start state.
                GameState state = NewState(game);
                IDungeonRoom room = Room(state);
                ConversationWindow window = Field<ConversationWindow>(state, "m_conversationWindow");
                ButtonControl next = Field<ButtonControl>(window, "m_nextButton");
                TextControl text = Field<TextControl>(window, "m_text");
                TextControl label = Field<TextControl>(window, "m_buttonText");

                // While the intro runs, a click on the map does not move the demon.
                TilePoint start = room.Villain.Entity.TileLocation;
                // Three tiles below the demon. ScreenPoint subtracts DrawOffset, so the click
                // lands on that tile's centre on screen.
                Point floor = ScreenPoint(CurrentMap(state), new TilePoint(start.X, start.Y + 3));
                Call(state, "OnMouseClickMap", Mouse(floor.X, floor.Y));
                // Step with 1 second runs 50 ms updates until a second has passed, giving any
                // queued walk time to start.
                Step(state, 1);
                Assert.Equal(start, room.Villain.Entity.TileLocation);

                // Five clicks advance from the first line to the sixth.
                for (int line = 1; line < 6; line++)
                    next.FireMouseLeftDown();
                Assert.StartsWith("Zozzael: You're in luck.", text.Text);
                Assert.Equal("Next", label.Text);
                // The sixth click shows the hero's closing line and relabels the button End. The
                // next click then hides the window.
                next.FireMouseLeftDown();
                Assert.StartsWith("Blake: Really?", text.Text);
                Assert.Equal("End", label.Text);
                next.FireMouseLeftDown();
                Assert.False(window.BaseWindow.Visible);
                Assert.True(room.Conversation.IsEnded);

                // An ending conversation, with a narrator line last, leaves no button to close it.
                Conversation ending = new Conversation(true);
                ending.AddLine(room.Hero, "first");
                ending.AddLine(null, "last");
                window.Show(ending);
                // Before any click the first line is showing, so Next is still offered.
                Assert.True(next.Visible);
                // The click moves to the last line, whose null speaker is shown as Narrator.
                next.FireMouseLeftDown();
                Assert.Equal("Narrator: last", text.Text);
                Assert.False(next.Visible);
                Assert.True(window.BaseWindow.Visible);
            });
        }

        [Fact]
        public void ClickingTheFloorWalksTheDemonRoundTheWall()
        {
            Run(game =>
            {
                GameState state = NewState(game);
                EndConversation(state);
                IDungeonRoom room = Room(state);
                TileMap map = CurrentMap(state);
                Entity demon = room.Villain.Entity;

                // The wall at x = 14 stands between the demon and the tile; a click on it is refused.
                TilePoint wall = new TilePoint(14, demon.TileLocation.Y);
                // Collision is false on this wall tile but true on every tile the walk below
                // passes, so here true marks floor a walk may cross.
                Assert.False(map.GetTileInfo(wall.X, wall.Y).Collision);
                Point wallPoint = ScreenPoint(map, wall);
                Call(state, "OnMouseClickMap", Mouse(wallPoint.X, wallPoint.Y));
                Assert.False(demon.Moving);

                TilePoint target = new TilePoint(18, demon.TileLocation.Y);
                Point click = ScreenPoint(map, target);
                Call(state, "OnMouseClickMap", Mouse(click.X, click.Y));
                Assert.True(demon.Moving);
                Point offset = map.DrawOffset;
                // The walk is capped at 400 frames, 20 simulated seconds, so a walk that never
                // ends fails instead of hanging. Every frame checks the demon stands on floor and
                // never on the hero's tile.
                for (int frame = 0; frame < 400 && demon.Moving; frame++)
                {
                    Step(state, 0.05f);
                    Assert.True(map.GetTileInfo(demon.TileLocation.X, demon.TileLocation.Y).Collision);
                    Assert.NotEqual(room.Hero.Entity.TileLocation, demon.TileLocation);
                }
                Assert.Equal(target, demon.TileLocation);
                Assert.Equal(map.TileToWorld(target), demon.WorldLocation);
                // The draw offset changed during the walk, so the view scrolled with the demon.
                Assert.NotEqual(offset, map.DrawOffset);
            });
        }
    }
}
