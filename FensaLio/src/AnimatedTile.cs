/*
 * Plays a sequence of tiles, each shown for its own frame time, and exposes the current one
 * through ITile so it can be drawn like a plain tile. update adds up elapsed time and steps to the
 * next frame. At the end it wraps when looping; otherwise it holds the last frame, sets Finished
 * and raises OnFinished. Start rewinds a non-looping animation, and the copying constructor starts
 * at a random point, so copies of one animation run out of step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class AnimatedTile : ITile
    {
        public delegate void OnFinishedHandler(AnimatedTile sender, EventArgs eventArgs);

        /// <summary>
        /// Pairs one tile with how long, in the same units as update's deltaTime, it stays on
        /// screen.
        /// </summary>
        private class TileFrame
        {
            public TileFrame(ITile tile, float frameTime)
            {
                Tile = tile;
                FrameTime = frameTime;
            }

            public ITile Tile { get; private set; }
            public float FrameTime { get; private set; }

        }

        private List<TileFrame> m_tiles = new List<TileFrame>();
        /// <summary>
        /// Stays null until the first addFrame, so Tile and the ITile members need at least one
        /// frame.
        /// </summary>
        private TileFrame m_curFrame;
        /// <summary>
        /// Time already spent on the current frame; it is reset to zero, not reduced, when the
        /// frame advances.
        /// </summary>
        private float m_curTime;
        private int m_curIndex;

        private Random rand = new Random();

        public AnimatedTile(string name, bool loop)
        {
            // default constructor
            Name = name;
            Loop = loop;
        }

        // creates a dumb AnimatedTile from a normal Tile.
        public AnimatedTile(ITile other)
        {
            // check the type and copy all the frames if its an animated tile
            if (other is AnimatedTile)
            {
                // Copies the frames, name and loop flag of the other animation instead of wrapping
                // it as a single frame.
                CloneFromAnimatedTile(other as AnimatedTile);
                return;
            }

            // A plain tile becomes one frame of 0.3 without looping, so after 0.3 of update time
            // it is Finished and raises OnFinished once.
            Name = "Unknown";
            Loop = false;
            addFrame(other, 0.3f);
        }

        /// <summary>
        /// Shares the other animation's ITile objects through new TileFrame entries, then picks a
        /// random frame and a random time within it.
        /// </summary>
        private void CloneFromAnimatedTile(AnimatedTile other)
        {
            Name = other.Name;
            Loop = other.Loop;
            foreach (TileFrame frame in other.m_tiles)
            {
                addFrame(frame.Tile, frame.FrameTime);
            }

            // set our current tiles to some random values.
            m_curIndex = rand.Next(other.m_tiles.Count);
            m_curFrame = other.m_tiles[m_curIndex];
            // For example, with a frame time of 0.3 the copy starts somewhere from 0 up to 0.3
            // into its random frame.
            m_curTime = (float)(rand.NextDouble() * m_curFrame.FrameTime);
        }

        public ITile Tile
        {
            get { return m_curFrame.Tile; }
        }

        /// <summary>
        /// The first frame added becomes current, so a new animation shows frame 0 without needing
        /// Start.
        /// </summary>
        public void addFrame(ITile tile, float frameTime)
        {
            TileFrame frame = new TileFrame(tile, frameTime);
            if (m_curFrame == null)
            { m_curFrame = frame; }
            m_tiles.Add(frame);
        }

        public void Start()
        {
            // Only a non-looping animation is rewound; a looping one keeps its current frame and
            // time.
            if (!Loop)
            {
                Finished = false;
                m_curTime = 0;
                m_curIndex = 0;
                m_curFrame = m_tiles[m_curIndex];
            }
        }

        /// <summary>
        /// Example with frame times of 0.3: deltas of 0.2 and 0.2 make 0.4, which passes 0.3, so
        /// the next frame starts at time 0 and the extra 0.1 is dropped. At most one frame is
        /// advanced per call, however large deltaTime is.
        /// </summary>
        public void update(float deltaTime)
        {
            if (Finished)
            { return; }

            m_curTime += deltaTime;
            if (m_curTime >= m_curFrame.FrameTime)
            {
                m_curTime = 0;
                m_curIndex++;
                if (m_curIndex >= m_tiles.Count)
                {
                    // Looping wraps to frame 0; otherwise the index is pulled back to the last
                    // frame, which stays on screen.
                    if (Loop)
                    {
                        m_curIndex = 0;
                    }
                    else
                    {
                        // Finished makes later update calls return early, so OnFinished is raised
                        // once until Start clears it.
                        Finished = true;
                        m_curIndex = m_tiles.Count - 1;
                        if (OnFinished != null)
                        {
                            OnFinished(this, new EventArgs());
                        }
                    }
                }
                m_curFrame = m_tiles[m_curIndex];
            }
        }

        public string Name { get; private set; }
        public bool Loop { get; private set; }
        public bool Finished { get; private set; }
        /// <summary>
        /// Public delegate field; Sprite subscribes to it to forward finish events.
        /// </summary>
        public OnFinishedHandler OnFinished;

        #region ITile Members

        // delegate functions to the current tile
        public Rectangle Rectangle { get { return Tile.Rectangle; } set { Tile.Rectangle = value; } }
        public Point Offset { get { return Tile.Offset; } }
        public Texture2D Image { get { return Tile.Image; } }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Color? color = null, float rotation = 0.0f, Vector2 origin = default(Vector2), float scale = 1.0f, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0.0f)
        {
            Tile.Draw(spriteBatch, position, color, rotation, origin, scale, effects, layerDepth);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            Tile.Draw(spriteBatch, position);
        }

        #endregion
    }
}
