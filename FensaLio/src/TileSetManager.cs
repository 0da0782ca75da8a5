/*
 * Caches tile sets by name so that each is built once. Sets load from explicit image parameters,
 * from a resource path and XML file name, from a .tsx file, or from a tileset element inside a
 * map. Every LoadTileSet overload returns the cached set when its name is already present and
 * ignores the new arguments. The newest manager becomes the static singleton and hands its
 * ContentManager to TileSet, so one must be constructed before TileMap.SetTile calls GetSingleton.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace FensaLio
{
    public class TileSetManager
    {
        /// <summary>
        /// A cache keyed by tileset name, where the first set loaded under a name wins.
        /// </summary>
        private Dictionary<string, TileSet> m_tilesets = new Dictionary<string,TileSet>();
        private static TileSetManager m_singleton;
        public ContentManager ContentManager { get; private set; }

        public TileSetManager(ContentManager contentManager)
        {
            ContentManager = contentManager;
            // Each construction replaces the static instance, so GetSingleton returns null until a
            // manager exists and the newest one after that.
            m_singleton = this;
            // TileSet keeps a single static ContentManager that every set shares.
            TileSet.ContentManager = contentManager;
        }
        public static TileSetManager GetSingleton()
        {
            return m_singleton;
        }
        public TileSet GetTileSet(string name)
        {
            // Returns null for unknown names.
            if (m_tilesets.ContainsKey(name))
                return m_tilesets[name];
            return null;
        }
        public TileSet LoadTileSet(string name, string imageFile, int height, int width, int baseHeight)
        {
            // A cached name returns the existing set even when the image file or sizes differ.
            if (m_tilesets.ContainsKey(name))
                return GetTileSet(name);
            TileSet set = new TileSet(imageFile, height, width, baseHeight);
            m_tilesets.Add(name, set);
            return set;
        }
        public TileSet LoadTileSet(string name, string resourcePath, string xmlFilename)
        {
            if (m_tilesets.ContainsKey(name))
                return GetTileSet(name);

            TileSet set = new TileSet(resourcePath, xmlFilename);

            m_tilesets.Add(name, set);
            return set;
        }
        public TileSet LoadTileSet(string tsxFile)
        {
            using (FileStream fs = new FileStream(tsxFile, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    // Reads only as far as the first tileset element to get its name; on a cache
                    // hit the file closes without building a set.
                    reader.ReadToFollowing("tileset");
                    string name = reader.GetAttribute("name");
                    if (m_tilesets.ContainsKey(name))
                        return GetTileSet(name);
                        
                    // TileSet takes over with the reader positioned on the tileset element.
                    TileSet set = new TileSet(reader);

                    m_tilesets.Add(name, set);
                    return set;
                }
            }
        }
        public TileSet LoadTileSet(XmlReader xmlReader, string resourcePath, int baseHeight)
        {
            TileSet set;
            // A source attribute points to an external .tsx file resolved relative to
            // resourcePath. That set is cached under the name stored inside the file.
            string tsx = xmlReader.GetAttribute("source");
            if (tsx != null)
            {
                set = LoadTileSet(resourcePath + tsx);

            }
            else
            {
                string name = xmlReader.GetAttribute("name");
                int tileWidth = int.Parse(xmlReader.GetAttribute("tilewidth"));
                int tileHeight = int.Parse(xmlReader.GetAttribute("tileheight"));
                // Moves to the node after the tileset element. IsStartElement skips whitespace and
                // comments first, so the inline image element must be the first child.
                xmlReader.Read();
                string imageFile = string.Empty;
                if (xmlReader.IsStartElement() && xmlReader.Name == "image")
                {
                    imageFile = xmlReader.GetAttribute("source");
                }
                else
                {
                    throw new InvalidOperationException("tileset node needs either source or image.");
                }
                // Inline sets are cached under the tileset element's name attribute.
                set = LoadTileSet(name, resourcePath + imageFile, tileWidth, tileHeight, baseHeight);
            }
            return set;
        }
        public void update(float deltaTime)
        {
            // Passes the frame time to every cached tile set.
            foreach (KeyValuePair<string, TileSet> kvp in m_tilesets)
            {
                kvp.Value.update(deltaTime);
            }
        }
    }
}
