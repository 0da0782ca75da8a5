/*
 * Exercises the FensaLio engine outside the game's rooms. The tests cover particle emitters with
 * their affectors, initializers and colliders, and region searches on a small walled map. They
 * also cover tile picking on isometric maps, a .tsx tile set with an animated tile, sprite
 * animations with per-pixel hit tests, map loading and drawing up to the screen edge, and how the
 * StateManager hands over between game states. Most tests build their own maps, textures and
 * emitters on the running game's GraphicsDevice so that exact numbers can be checked. The state
 * manager test swaps the game's current state and puts it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using FensaLio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static GuardianAngelDevil.Tests.GameThread;

namespace GuardianAngelDevil.Tests
{
    public class EngineTests
    {
        /// <summary>An emitter of one still particle at the emitter, which lives two seconds.</summary>
        static ParticleEmitter Emitter(LDGame game, Vector2 direction, float speed)
        {
            ParticleEmitter emitter = new ParticleEmitter(TileSetManager.GetSingleton().GetTileSet("Particles").getTile("Claw"),
                new Vector2(0, 0), game.GraphicsDevice);
            emitter.DirectionAverage = direction;
            emitter.DirectionAngleVariance = 0;
            emitter.SpeedAverage = speed;
            emitter.SpeedVariance = 0;
            emitter.EmitterRate = 0;
            return emitter;
        }

        /// <summary>
        /// Asserts that the emitter holds exactly one particle and returns it.
        /// </summary>
        static Particle Only(ParticleEmitter emitter)
        {
            return Assert.Single(Field<List<Particle>>(emitter, "m_particles"));
        }

        /// <summary>
        /// Compares vectors within a distance of 0.01, since the particle code works in floats.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 0.01f, expected + " != " + actual);
        }

        [Fact]
        public void AffectorsInitializersAndCollidersWorkOnAnEmittersParticles()
        {
            Run(game =>
            {
                NewState(game);
                // Gravity of 100 along (0, 1) for 0.1 s gives a still particle a velocity of 100 *
                // 0.1 = 10 downward.
                ParticleEmitter gravity = Emitter(game, new Vector2(0, 1), 0);
                gravity.AddAffector(new GravityParticleAffector(new Vector2(0, 1), 100));
                gravity.Start();
                gravity.Update(0.1f);
                Near(new Vector2(0, 10), Only(gravity).Velocity);

                // Friction of 0.5 takes the particle from speed 100 to 50 in one 0.01 s update.
                // Twenty more updates remove the particle, 0.21 s into its two second life.
                ParticleEmitter friction = Emitter(game, new Vector2(1, 0), 100);
                friction.AddAffector(new FrictionParticleAffector(0.5f));
                friction.Start();
                friction.Update(0.01f);
                Near(new Vector2(50, 0), Only(friction).Velocity);
                for (int i = 0; i < 20; i++)
                    friction.Update(0.01f);
                Assert.Empty(Field<List<Particle>>(friction, "m_particles"));

                // An attractor 100 units above the particle, with strength 1000, pulls a still
                // particle to a velocity of (0, -0.1) in 0.01 s.
                ParticleEmitter attractor = Emitter(game, new Vector2(1, 0), 0);
                attractor.AddAffector(new AttractorAffector(new Vector2(0, -100), 1000));
                attractor.Start();
                attractor.Update(0.01f);
                Near(new Vector2(0, -0.1f), Only(attractor).Velocity);

                // The starting radius is drawn between 10 and 20 along the x axis. Rotating a
                // quarter turn per second for one second carries the particle to (0, radius) at
                // the same distance from the emitter.
                ParticleEmitter rotation = Emitter(game, new Vector2(1, 0), 0);
                rotation.AddInitializer(new StartingRadiusInitializer(20, 10));
                rotation.AddAffector(new RotationParticleAffector(MathHelper.PiOver2));
                rotation.Start();
                Particle spun = Only(rotation);
                Assert.Equal(0, spun.Position.Y);
                Assert.InRange(spun.Position.X, 10, 20);
                float radius = spun.Position.X;
                rotation.Update(1);
                Near(new Vector2(0, radius), spun.Position);

                // The rotate initializer turns the first particle's direction a quarter turn, from
                // (0, 1) to (1, 0). A particle generated by hand after one second of running
                // points along (0, 1) again.
                ParticleEmitter sweep = Emitter(game, new Vector2(0, 1), 10);
                sweep.AddInitializer(new EmitterRotateInitializer(MathHelper.PiOver2, 0));
                sweep.Start();
                Near(new Vector2(1, 0), Only(sweep).Direction);
                sweep.Update(1);
                sweep.GenerateNewParticle();
                Near(new Vector2(0, 1), Field<List<Particle>>(sweep, "m_particles")[1].Direction);

                // Moving upward at 100 per second, the particle is at y = -20 after 0.2 s, still
                // above the plane at -24. After 0.3 s it would be at -30, past that plane, and the
                // Lesser collider removes it. The x plane at 5 lies off the path of a particle
                // moving straight up.
                ParticleEmitter floor = Emitter(game, new Vector2(0, -1), 100);
                floor.AddCollider(new PlanarParticleCollider(-24, PlanarParticleCollider.PlaneType.Y, PlanarParticleCollider.ComparisonType.Lesser));
                floor.AddCollider(new PlanarParticleCollider(5, PlanarParticleCollider.PlaneType.X, PlanarParticleCollider.ComparisonType.Greater));
                // Start(0.5) gives the emitter a half-second run.
                floor.Start(0.5f);
                floor.Update(0.2f);
                Assert.Equal(-20, Only(floor).Position.Y, 3);
                floor.Update(0.1f);
                Assert.Empty(Field<List<Particle>>(floor, "m_particles"));
                // The emitter is still running at 0.4 s and has stopped by 0.6 s, yet the particle
                // added by hand at 0.3 s is still listed afterwards.
                floor.GenerateNewParticle();
                floor.Update(0.1f);
                Assert.True(Field<bool>(floor, "m_isRunning"));
                floor.Update(0.2f);
                Assert.False(Field<bool>(floor, "m_isRunning"));
                Assert.Single(Field<List<Particle>>(floor, "m_particles"));
            });
        }

        [Fact]
        public void RegionSearchesCountStepsRoundAWall()
        {
            Run(game =>
            {
                // . . # . .
                // . S # . .
                // . . . . .
                TileMap map = new TileMap("Regions", TileMap.MapType.Orthogonal, 5, 3, 32, 32, 2, 1, 800, 600);
                // Collision is true everywhere except column 2 of the top two rows, the '#' cells,
                // so here a false flag marks a wall.
                for (int x = 0; x < 5; x++)
                    for (int y = 0; y < 3; y++)
                        map.GetTileInfo(x, y).Collision = x != 2 || y == 2;
                // Tile lists are compared as sorted "x,y" strings, so the order in which the
                // searches return tiles does not matter.
                Func<List<TilePoint>, IEnumerable<string>> names = list => list.Select(p => p.X + "," + p.Y).OrderBy(s => s);

                List<TilePoint> found;
                // Steps may be diagonal. The range 3 to 3 from S at (1, 1) keeps only tiles
                // exactly three steps away. (3, 1) is two steps by way of (2, 2), so it is left
                // out, while (3, 0) and all of column 4 are three steps away. AStar and Pathing
                // must return the same set.
                AStar.GetSingleton().GetRegionsWithinDistance(null, map, 1, 1, 3, 3, out found);
                Assert.Equal(new[] { "3,0", "4,0", "4,1", "4,2" }, names(found));
                Pathing.GetSingleton().GetRegionsWithinDistance(map, 1, 1, 3, 3, out found);
                Assert.Equal(new[] { "3,0", "4,0", "4,1", "4,2" }, names(found));

                // The range 0 to 1 holds S itself and its six open neighbours. (2, 0) and (2, 1)
                // are walls, so (2, 2) is the only cell listed from column 2.
                string[] near = { "0,0", "0,1", "0,2", "1,0", "1,1", "1,2", "2,2" };
                AStar.GetSingleton().GetRegionsWithinDistance(null, map, 1, 1, 0, 1, out found);
                Assert.Equal(near, names(found));
                Pathing.GetSingleton().GetRegionsWithinDistance(map, 1, 1, 0, 1, out found);
                Assert.Equal(near, names(found));
            });
        }

        [Fact]
        public void IsometricLayersMapEachTileCentreBackToItsTile()
        {
            Run(game =>
            {
                // On a diamond map of 64 by 32 tiles, every tile's world point, and a point 8
                // right and 2 down of it, must map back to the same tile.
                TileMap diamond = new TileMap("Diamond", TileMap.MapType.IsometricDiamond, 5, 5, 64, 32, 1, 0, 800, 600);
                for (int x = 0; x < 5; x++)
                    for (int y = 0; y < 5; y++)
                    {
                        TilePoint tile = new TilePoint(x, y);
                        Assert.Equal(tile, diamond.worldToTilePosition(diamond.TileToWorld(tile)));
                        Assert.Equal(tile, diamond.worldToTilePosition(diamond.TileToWorld(tile) + new Vector2(8, 2)));
                    }
                // Tile (0, 0) has its world point at (32, 16), half a tile in each direction, and
                // one step in x moves that point by (32, 16).
                Assert.Equal(new Vector2(32, 16), diamond.TileToWorld(new TilePoint(0, 0)));
                Assert.Equal(new Vector2(64, 32), diamond.TileToWorld(new TilePoint(1, 0)));

                // The pick mask: the tile's own diamond is clear, the corners are coloured by the
                // neighbour they belong to.
                Color[] mask = new Color[64 * 32];
                // A pixel counts as inside the tile's diamond when its distances from the centre
                // (31.5, 15.5), divided by the half-width 32 and the half-height 16, sum to 1 or
                // less. Every other pixel gets a colour by quadrant, stored row by row at px + py
                // * 64.
                for (int px = 0; px < 64; px++)
                    for (int py = 0; py < 32; py++)
                    {
                        if (Math.Abs(px - 31.5f) / 32 + Math.Abs(py - 15.5f) / 16 <= 1)
                            continue;
                        mask[px + py * 64] = py < 16 ? (px < 32 ? Color.Red : Color.Yellow) : (px < 32 ? Color.Lime : Color.Blue);
                    }
                Texture2D texture = new Texture2D(game.GraphicsDevice, 64, 32);
                texture.SetData(mask);
                // The staggered layer picks tiles through the static PickHelper tile, so it is
                // assigned here, before the staggered map is built and queried.
                IsoStaggeredTileLayer.PickHelper = new Tile(texture);

                TileMap staggered = new TileMap("Staggered", TileMap.MapType.IsometricStaggered, 4, 6, 64, 32, 1, 0, 800, 600);
                for (int x = 0; x < 4; x++)
                    for (int y = 0; y < 6; y++)
                    {
                        TilePoint tile = new TilePoint(x, y);
                        // The same round trip, with an offset of (10, 4), must hold on a 4 by 6
                        // staggered map, where tile (1, 1) sits at (128, 32).
                        Assert.Equal(tile, staggered.worldToTilePosition(staggered.TileToWorld(tile)));
                        Assert.Equal(tile, staggered.worldToTilePosition(staggered.TileToWorld(tile) + new Vector2(10, 4)));
                    }
                Assert.Equal(new Vector2(128, 32), staggered.TileToWorld(new TilePoint(1, 1)));
            });
        }

        [Fact]
        public void ATsxTileSetNamesItsTilesAndAnimates()
        {
            Run(game =>
            {
                NewState(game);
                // Loading registers the set under the name Water, so GetTileSet returns the same
                // object.
                TileSet set = TileSetManager.GetSingleton().LoadTileSet("Data/Water.tsx");
                Assert.Same(set, TileSetManager.GetSingleton().GetTileSet("Water"));
                Assert.Equal(2, set.TileCount);
                Assert.Equal(new Rectangle(0, 0, 32, 32), set.getTile("Still").Rectangle);
                // The tile named Still is tile 1 and covers the first 32 by 32 cell.
                Assert.Same(set.getTile("Still"), set.getTile(1));

                // Tile 2 is an animated, looping tile that starts on the frame at x 32, and the
                // set's update advances it. It is still on that frame at 0.2 s, has switched to x
                // 0 by 0.31 s, and is back at x 32 by 0.62 s.
                AnimatedTile water = Assert.IsType<AnimatedTile>(set.getTile(2));
                Assert.True(water.Loop);
                Assert.Equal(32, water.Rectangle.X);
                set.update(0.2f);
                Assert.Equal(32, water.Rectangle.X);
                set.update(0.11f);
                Assert.Equal(0, water.Rectangle.X);
                set.update(0.31f);
                Assert.Equal(32, water.Rectangle.X);
            });
        }

        [Fact]
        public void SpritesReadTheirOwnAnimationsReplayThemAndHitTestTheirFrame()
        {
            Run(game =>
            {
                NewState(game);
                XmlReader reader = XmlReader.Create(new StringReader("<Sprites>" +
                    "<Sprite TileSetName=\"Villain\" TileSet=\"Villain.xml\"><Animation Name=\"StandSouth\" ID=\"1\"/></Sprite>" +
                    "<Sprite TileSetName=\"Villain\" TileSet=\"Villain.xml\"><Animation Name=\"Dead\" ID=\"1\"/></Sprite></Sprites>"));
                // The reader is placed on the first Sprite element. The Sprite reads only that
                // element's animations, not the Dead animation of the next sprite.
                reader.ReadToFollowing("Sprite");
                Sprite sprite = new Sprite(reader, "Content/");
                Assert.Equal(new[] { "StandSouth" }, sprite.m_animations.Keys);

                // A sheet whose left frame is clear and whose right frame is solid.
                Texture2D sheet = new Texture2D(game.GraphicsDevice, 64, 32);
                // In row-major order i % 64 is the column, so columns 0 to 31 are transparent and
                // columns 32 to 63 are white.
                sheet.SetData(Enumerable.Range(0, 64 * 32).Select(i => i % 64 < 32 ? Color.Transparent : Color.White).ToArray());
                Tile clear = new Tile(new Rectangle(0, 0, 32, 32), sheet);
                Tile solid = new Tile(new Rectangle(32, 0, 32, 32), sheet);
                // Two frames of 0.1 s each: after two 0.1 s updates the animation has finished
                // once and rests on the solid frame.
                AnimatedTile swing = sprite.createAnimation("Swing", false);
                swing.addFrame(clear, 0.1f);
                swing.addFrame(solid, 0.1f);

                Entity entity = new Entity(sprite);
                entity.Map = new TileMap("Clicks", TileMap.MapType.Orthogonal, 4, 4, 32, 32, 1, 0, 800, 600);
                entity.TileLocation = new TilePoint(1, 1);
                sprite.changeAnimation("Swing");
                int finished = 0;
                sprite.OnAnimationFinished += (s, e) => finished++;
                sprite.update(0.1f);
                sprite.update(0.1f);
                Assert.Equal(1, finished);
                Assert.Same(solid, sprite.Tile);
                Vector2 blit = entity.GetBlitPoint();
                // A point 4 pixels into the blit area counts as a hit, because hit testing reads
                // the current frame's pixels and the solid frame is opaque there.
                Point click = new Point((int)blit.X + 4, (int)blit.Y + 4);
                Assert.True(entity.IsClicked(click));

                // Changing to the same animation restarts it on the clear frame, and the same
                // point no longer counts as a hit.
                sprite.changeAnimation("Swing");
                Assert.Same(clear, sprite.Tile);
                Assert.False(entity.IsClicked(click));
            });
        }

        [Fact]
        public void AMapReadsEveryObjectAndDrawsToTheScreenEdge()
        {
            Run(game =>
            {
                NewState(game);
                // Loads Tags.tmx from Data. A tag with no properties still gets an empty Data
                // dictionary, properties become Data entries, and tile (0, 0) carries the tag
                // placed on it.
                TileMap map = new TileMap("Data/", "Tags.tmx", TileSetManager.GetSingleton(), 800, 600);
                Assert.Empty(map.getTag("Ring").Data);
                Assert.Equal("A sign", map.getTag("Sign").Data["Hover"]);
                Assert.Equal(new TilePoint(0, 0), map.GetTileInfo(0, 0).tag.Point);

                // A 100 pixel screen scrolled 30 pixels needs five 32 pixel columns.
                TileMap edge = new TileMap("Edge", TileMap.MapType.Orthogonal, 5, 1, 32, 32, 1, 0, 100, 32);
                ITile still = TileSetManager.GetSingleton().GetTileSet("Water").getTile("Still");
                for (int x = 0; x < 5; x++)
                    Field<List<TileLayer>>(edge, "m_tileLayers")[0].SetTile(new TilePoint(x, 0), still);
                // The test reads the alpha of the rightmost pixel, x 99, at mid-height of a target
                // cleared to transparent. A value of 255 means the scrolled map was drawn all the
                // way to the 100 pixel edge.
                edge.DrawOffset = new Point(30, 0);
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 100, 32);
                SpriteBatch batch = new SpriteBatch(game.GraphicsDevice);
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Transparent);
                batch.Begin();
                edge.Draw(batch);
                batch.End();
                game.GraphicsDevice.SetRenderTarget(null);
                Color[] right = new Color[1];
                target.GetData(0, new Rectangle(99, 16, 1, 1), right, 0, 1);
                Assert.Equal(255, right[0].A);
            });
        }

        /// <summary>
        /// A game state that records each call as "name action" in a log that two instances can
        /// share, so the order of calls across a hand-over can be checked. GetNextState returns
        /// Next once and then clears it, so the hand-over happens on the first Update only.
        /// </summary>
        class RecordingState : IGameState
        {
            public List<string> Log = new List<string>();
            public string Name;
            public IGameState Next;
            public override void LoadContent(GraphicsDevice graphicsDevice, ContentManager content) { Log.Add(Name + " load"); }
            public override void Update(GameTime gameTime) { Log.Add(Name + " update"); }
            public override IGameState GetNextState() { IGameState next = Next; Next = null; return next; }
            public override void UnloadContent() { Log.Add(Name + " unload"); }
            public override void Draw(GameTime gameTime) { Log.Add(Name + " draw"); }
        }

        [Fact]
        public void StateManagerHandsOverToTheNextStateAndDrawsTheFPSCounter()
        {
            Run(game =>
            {
                // The game's current state is saved here and restored in finally, so the game is
                // left with the state it started with.
                object started = Field<IGameState>(game, "m_state");
                System.Reflection.FieldInfo state = typeof(StateManager).GetField("m_state",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                RecordingState first = new RecordingState { Name = "first" };
                RecordingState second = new RecordingState { Name = "second", Log = first.Log };
                first.Next = second;
                RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 800, 600);
                // Draws one frame into an 800 by 600 target and reports whether any pixel in the
                // top-left 80 by 16 corner has red above 128. RecordingState.Draw draws nothing,
                // so only the FPS counter can light that corner.
                Func<bool> fpsShown = () =>
                {
                    game.GraphicsDevice.SetRenderTarget(target);
                    Call(game, "Draw", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.02)));
                    game.GraphicsDevice.SetRenderTarget(null);
                    Color[] corner = new Color[80 * 16];
                    target.GetData(0, new Rectangle(0, 0, 80, 16), corner, 0, corner.Length);
                    return corner.Any(c => c.R > 128);
                };
                try
                {
                    state.SetValue(game, first);
                    // A single Update runs the first state's Update, takes the next state, unloads
                    // the first and loads the second. The second state is not updated in that same
                    // call.
                    Call(game, "Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.02)));
                    Assert.Equal(new[] { "first update", "first unload", "second load" }, first.Log);
                    Assert.Same(second, state.GetValue(game));
                    // The next Update reaches the second state, whose GetNextState now returns
                    // null, so the second state stays current.
                    Call(game, "Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.02)));
                    Assert.Equal("second update", first.Log.Last());
                    Assert.Same(second, state.GetValue(game));

                    // With ShowFPS off the corner stays dark while the state's own Draw is still
                    // called. Turning ShowFPS on puts the counter there.
                    Assert.False(fpsShown());
                    Assert.Equal("second draw", first.Log.Last());
                    game.ShowFPS = true;
                    Assert.True(fpsShown());
                }
                finally
                {
                    game.ShowFPS = false;
                    state.SetValue(game, started);
                }
            });
        }
    }
}
