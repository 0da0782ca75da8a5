using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using FensaLio;
using GuardianAngelDevil;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GuardianAngelDevil.Tests
{
    /// <summary>
    /// Runs the game once on a thread of its own (MonoGame's GL work must stay on the thread that
    /// made it) and runs each test body there, one at a time.
    /// </summary>
    internal static class GameThread
    {
        static readonly object s_lock = new object();
        static BlockingCollection<Action> s_work;
        static LDGame s_game;

        public static void Run(Action<LDGame> body)
        {
            BlockingCollection<Action> work;
            lock (s_lock)
            {
                if (s_work == null)
                {
                    BlockingCollection<Action> queue = new BlockingCollection<Action>();
                    ManualResetEventSlim started = new ManualResetEventSlim();
                    LDGame game = null;
                    Thread thread = new Thread(() =>
                    {
                        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                        game = new LDGame();
                        game.RunOneFrame();
                        started.Set();
                        foreach (Action action in queue.GetConsumingEnumerable())
                            action();
                    });
                    thread.IsBackground = true;
                    thread.Start();
                    started.Wait();
                    s_game = game;
                    s_work = queue;
                }
                work = s_work;
            }
            LDGame runGame = s_game;
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(runGame); }
                    catch (Exception e) { failure = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>The state the game itself started on.</summary>
        public static GameState StartState(LDGame game)
        {
            return Field<GameState>(game, "m_state");
        }

        /// <summary>A state loaded the way the game loads its first one, for a test of its own.</summary>
        public static GameState NewState(LDGame game)
        {
            GameState state = new GameState();
            state.LoadContent(game.GraphicsDevice, game.Content);
            return state;
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            MethodInfo method = owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try { return method.Invoke(owner, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static MouseState Mouse(int x, int y, bool left = true, bool right = false)
        {
            return new MouseState(x, y, 0, left ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
                right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>Steps a state the way StateManager does, in frames of 50 ms.</summary>
        public static void Step(GameState state, float seconds)
        {
            for (float t = 0; t < seconds; t += 0.05f)
                state.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.05)));
        }

        /// <summary>Clicks the Next button through whatever conversation is showing.</summary>
        public static void EndConversation(GameState state)
        {
            ConversationWindow window = Field<ConversationWindow>(state, "m_conversationWindow");
            FensaLio.GUI.ButtonControl next = Field<FensaLio.GUI.ButtonControl>(window, "m_nextButton");
            while (window.BaseWindow.Visible)
                next.FireMouseLeftDown();
        }

        public static IDungeonRoom Room(GameState state)
        {
            return Field<IDungeonRoom>(state, "m_dungeonRoom");
        }

        public static TileMap CurrentMap(GameState state)
        {
            return Field<MapManager>(state, "m_mapManager").CurrentMap;
        }

        /// <summary>A fresh game walked into the first room, its conversation over.</summary>
        public static GameState FirstRoom(LDGame game)
        {
            GameState state = NewState(game);
            EndConversation(state);
            StepOn(state, "ToDungeonRoom1");
            EndConversation(state);
            return state;
        }

        /// <summary>The rows of one of the state's stat bars.</summary>
        public static List<ActorStats> Rows(GameState state, string bar)
        {
            return Field<List<ActorStats>>(Field<ActorStatBar>(state, bar), "m_actorStats");
        }

        /// <summary>Raises a tag's tile event the way an entity arriving on the tile does.</summary>
        public static void StepOn(GameState state, string tagName)
        {
            TilePoint point = CurrentMap(state).getTag(tagName).Point;
            TileMap.TileInfo info = CurrentMap(state).GetTileInfo(point.X, point.Y);
            info.TileEvent(info, new TileMap.TileEventArgs(point.X, point.Y, null));
        }

        /// <summary>The screen point over the centre of a tile of the current map.</summary>
        public static Point ScreenPoint(TileMap map, TilePoint tile)
        {
            Vector2 world = map.TileToWorld(tile);
            return new Point((int)world.X - map.DrawOffset.X, (int)world.Y - map.DrawOffset.Y);
        }
    }
}
