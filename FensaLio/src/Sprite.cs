/*
 * Loads a set of named animations for one sprite from a Sprite XML element, taking tiles from a
 * TileSet obtained through TileSetManager, and plays one of them at a time. changeAnimation picks
 * the current AnimatedTile, update advances it and Draw renders its frame, so changeAnimation must
 * run before update, Tile or Draw. Finish events from every owned animation are forwarded through
 * OnAnimationFinished.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class Sprite
    {
        public delegate void OnAnimationFinishedHandler(Sprite sender, EventArgs eventArgs);

        /// <summary>
        /// Null until the first changeAnimation call.
        /// </summary>
        private AnimatedTile m_animation;
        public OnAnimationFinishedHandler OnAnimationFinished;

        /// <summary>
        /// Keyed by animation name; Dictionary.Add throws if the same name is added twice.
        /// </summary>
        public Dictionary<string, AnimatedTile> m_animations = new Dictionary<string, AnimatedTile>();
        public Sprite(string resourcePath, string fileName)
        {
            // The path is joined by plain concatenation, so resourcePath needs its trailing
            // separator.
            string file = resourcePath + fileName;
            
            using (System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                using (XmlReader xmlReader = XmlReader.Create(fs))
                {
                    // Moves to the first Sprite element, which LoadSprite expects to be the
                    // current node.
                    xmlReader.ReadToFollowing("Sprite");
                    LoadSprite(xmlReader, resourcePath);
                }
            }
        }

        public Sprite(XmlReader xmlReader, string resourcePath)
        {
            LoadSprite(xmlReader, resourcePath);
        }

        /// <summary>
        /// The reader must be on the Sprite element. Reading stops at its closing Sprite tag, or at
        /// the end of the document.
        /// </summary>
        private void LoadSprite(XmlReader xmlReader, string resourcePath)
        {
            // load tileset
            string tsName = xmlReader.GetAttribute("TileSetName");
            string ts = xmlReader.GetAttribute("TileSet");
            TileSetManager tsm = TileSetManager.GetSingleton();
            // The tileset is loaded under the name from TileSetName and then fetched back by that
            // name.
            tsm.LoadTileSet(tsName, resourcePath, ts);
            TileSet tileSet = tsm.GetTileSet(tsName);

            while (xmlReader.Read() && !ReaderHelper.AtEndTagFor(xmlReader, "Sprite"))
            {
                if (xmlReader.IsStartElement() && xmlReader.Name == "Animation")
                {
                    ITile tile = null;

                    // A Tile attribute looks the tile up by name; without one, the numeric ID is
                    // used, which getTile treats as 1-based and rejects when it is 0.
                    string tileStr = xmlReader.GetAttribute("Tile");
                    if (string.IsNullOrEmpty(tileStr))
                    {
                        int id = int.Parse(xmlReader.GetAttribute("ID"));
                        tile = tileSet.getTile(id);
                    }
                    else
                    {
                        tile = tileSet.getTile(tileStr);
                    }

                    string name = xmlReader.GetAttribute("Name");
                    // Each Animation element becomes a single-frame, non-looping AnimatedTile.
                    addAnimation(name, tile);
                }
            }
        }

        /// <summary>
        /// Creates an empty animation whose frames the caller adds; its finish event is forwarded
        /// like the loaded ones.
        /// </summary>
        public AnimatedTile createAnimation(string name, bool loop)
        {
            AnimatedTile anim = new AnimatedTile(name, loop);
            anim.OnFinished += OnTileAnimationFinished;
            m_animations.Add(name, anim);
            return anim;
        }

        /// Add an animation (using a single tile)
        public void addAnimation(string name, ITile tile)
        {
            // Wraps the tile; an AnimatedTile passed in is copied frame by frame, not shared.
            AnimatedTile anim = new AnimatedTile(tile);
            anim.OnFinished += OnTileAnimationFinished;
            m_animations.Add(name, anim);
        }

        /// Just delegate a function call from an internal animation to the public interface here.
        public void OnTileAnimationFinished(AnimatedTile tile, EventArgs args)
        {
            if (OnAnimationFinished != null)
            {
                OnAnimationFinished(this, new EventArgs());
            }
        }

        public void changeAnimation(string name)
        {
            // Fires on every call, before any switch, including when the name is already playing.
            if (OnAnimationFinished != null)
            {
                OnAnimationFinished(this, new EventArgs());
            }

            // A different animation always restarts; the same one restarts only once finished, so
            // calling this each frame with the current name leaves it running. An unknown name
            // throws from the dictionary. Start only rewinds non-looping animations, so switching
            // back to a looping one resumes where it stopped.
            if (!ReferenceEquals(m_animation, m_animations[name]) || m_animation.Finished)
            {
                m_animation = m_animations[name];
                m_animation.Start();
            }
        }

        public void update(float deltaTime)
        {
            // Only the current animation advances; the others keep their state until selected.
            m_animation.update(deltaTime);
        }

        public ITile Tile
        {
            get { return m_animation.Tile; }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 blitPoint)
        {
            Tile.Draw(spriteBatch, blitPoint);
        }
    }
}
