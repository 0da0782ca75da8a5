/*
 * Builds a list of tiles by slicing a sprite-sheet texture into fixed-size cells, read either from
 * a tsx tileset or from a custom XML format, and adds a name table plus a list of AnimatedTiles.
 * Textures come through the static ContentManager. Animated entries sit in m_tiles beside plain
 * tiles and also in m_animatedTiles, which update advances. Lookups go by 1-based index or by
 * name, and both throw when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace FensaLio
{
    public class TileSet
    {
        /// <summary>
        /// Holds one Animated property value from a tsx tile, the first tile id listed in it and
        /// the animation built from it. It is a struct, so edits to a copy taken from the list must
        /// be written back.
        /// </summary>
        struct StringAnim
        {
            public int index;
            public AnimatedTile anim;
            public string animString;

            public StringAnim(string str)
            {
                animString = str;
                // -1 marks that no frame id has been read yet.
                index = -1;
                anim = null;
            }
        };

        /// <summary>
        /// Cell size used by addTiles to slice textures and to compute the shared draw offset.
        /// </summary>
        private int m_tileWidth;
        private int m_tileHeight;

        /// <summary>
        /// Counts every entry in m_tiles, including AnimatedTiles appended by the XML loader.
        /// </summary>
        public int TileCount
        {
            get
            {
                return m_tiles.Count;
            }
        }

        /// <summary>
        /// Shared by every TileSet and used to load textures, so it must be assigned before any
        /// constructor runs.
        /// </summary>
        public static ContentManager ContentManager
        {
            get;
            set;
        }

        /// <summary>
        /// getTile(int) reads this list 1-based: id 1 is element 0.
        /// </summary>
        private List<ITile> m_tiles = new List<ITile>();
        private Dictionary<string, ITile> m_namedTiles = new Dictionary<string, ITile>();

        private Random m_rand = new Random();

        /// <summary>
        /// Only animations listed here are advanced by update.
        /// </summary>
        private List<ITile> m_animatedTiles = new List<ITile>();

        /// <summary>
        /// The size is stored first because addTiles slices the image with it.
        /// </summary>
        public TileSet(string imageFile, int tileWidth, int tileHeight, int baseHeight)
        {
            m_tileHeight = tileHeight;
            m_tileWidth = tileWidth;
            addTiles(imageFile, baseHeight);
        }

        internal TileSet(string resourcePath, string fileName)
        {
            string file = resourcePath + fileName;

            string extName = System.IO.Path.GetExtension(fileName);

            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader xmlReader = XmlReader.Create(fs))
                {
                    // Path.GetExtension includes the dot, so a tsx file matches ".tsx"; any other
                    // extension is read as the custom XML format.
                    if (extName == ".tsx" || extName == "tsx")
                    {
                        // jump ahead to the tileset element
                        xmlReader.ReadToFollowing("tileset");

                        // load a tsx xml
                        LoadTSXTileset(xmlReader);
                    }
                    else
                    {
                        // load a regular xml
                        LoadXMLTileset(xmlReader);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the rest of the reader and loads every tileset element found; the do-while tests
        /// the current node before reading on. Several tileset elements append to the same list,
        /// each shifted by its own offset.
        /// </summary>
        public TileSet(XmlReader xmlReader)
        {
            do
            {
                if (xmlReader.IsStartElement() && xmlReader.Name == "tileset")
                {
                    LoadTSXTileset(xmlReader);
                }
            }
            while (xmlReader.Read());
        }

        /// <summary>
        /// Reads elements one by one. The uniform flag, uniformWidth and the nonuniform texture
        /// carry over from a TileSet element to the Tile elements after it, so the TileSet element
        /// must come first.
        /// </summary>
        private void LoadXMLTileset(XmlReader xmlReader)
        {
            // Uniform is the default when no Type attribute appears.
            bool uniform = true;
            int uniformWidth = 0;
            Texture2D img = null;

            while (xmlReader.Read())
            {
                if (xmlReader.IsStartElement())
                {
                    switch (xmlReader.Name)
                    {
                        case "TileSet":
                            // get overrides for tile dims
                            if (xmlReader.GetAttribute("Height") != null)
                            {
                                // Size overrides are applied before addTiles slices the image
                                // below.
                                m_tileHeight = int.Parse(xmlReader.GetAttribute("Height"));
                            }
                            if (xmlReader.GetAttribute("Width") != null)
                            {
                                m_tileWidth = int.Parse(xmlReader.GetAttribute("Width"));
                            }

                            // file name
                            string filename = System.IO.Path.GetFileNameWithoutExtension(xmlReader.GetAttribute("File"));

                            // uniform or not
                            if (xmlReader.GetAttribute("Type") != null)
                            {
                                // The comparison ignores case; any other value keeps the current
                                // mode.
                                string type = xmlReader.GetAttribute("Type");
                                if (type.ToLower() == "uniform")
                                {
                                    uniform = true;
                                }
                                else if (type.ToLower() == "nonuniform")
                                {
                                    uniform = false;
                                }
                            }

                            // some tiles need to be higher than their tile height (if they're like 1x2, for example)
                            string baseHeightStr = xmlReader.GetAttribute("BaseHeight");
                            // When BaseHeight is absent the tile width, not the height, is passed
                            // on.
                            int xBaseHeight = m_tileWidth;
                            if (baseHeightStr != null)
                            {
                                xBaseHeight = int.Parse(baseHeightStr);
                            }

                            if (uniform)
                            {
                                addTiles(filename, xBaseHeight);
                                // Columns per row of the sliced image; for example, a
                                // 256-pixel-wide sheet with 32-pixel tiles gives 8.
                                uniformWidth = (m_tiles[0].Image.Width / m_tileWidth);
                            }
                            else
                            {
                                // In nonuniform mode the texture is only loaded; each Tile element
                                // then cuts its own rectangle from it.
                                img = ContentManager.Load<Texture2D>(filename);
                            }
                            break;

                        // details for a single (non-animated) tile
                        case "Tile":
                            string xName = xmlReader.GetAttribute("Name");  // name 
                            int xCoord = int.Parse(xmlReader.GetAttribute("X"));    // coords
                            int yCoord = int.Parse(xmlReader.GetAttribute("Y"));
                            ITile tile = null;               // tile in temp var
                            if (uniform)                    // if in uniform mode, look up tile by coords
                            {
                                // Example: X 3, Y 2 with 8 columns gives 3 + 16 + 1 = 20, which
                                // getTile maps to list element 19; the +1 matches its 1-based ids.
                                tile = getTile(xCoord + yCoord * uniformWidth + 1);
                            }
                            else // use width and height override
                            {
                                int width = int.Parse(xmlReader.GetAttribute("Width"));
                                int height = int.Parse(xmlReader.GetAttribute("Height"));
                                int xOffset = int.Parse(xmlReader.GetAttribute("XOffset"));
                                int yOffset = int.Parse(xmlReader.GetAttribute("YOffset"));

                                // Nonuniform tiles go only into the name table, not into m_tiles,
                                // so they have no numeric id.
                                tile = new Tile(new Rectangle(xCoord, yCoord, width, height), new Point(xOffset, yOffset), img);
                            }

                            // add it to the named tiles!
                            m_namedTiles.Add(xName, tile);
                            break;

                        // details for an animated tile
                        case "AnimatedTile":
                            string animName = xmlReader.GetAttribute("Name");
                            // FrameTime on the AnimatedTile element is the default for its frames;
                            // a Frame can override it.
                            float defaultFrameTime = float.Parse(xmlReader.GetAttribute("FrameTime"));
                            // Animations loop unless Loop says otherwise.
                            bool loop = true;
                            if (xmlReader.GetAttribute("Loop") != null)
                            {
                                loop = bool.Parse(xmlReader.GetAttribute("Loop"));
                            }

                            AnimatedTile anim = new AnimatedTile(animName, loop);
                            // Reads child elements up to the closing AnimatedTile. Frames name
                            // their tiles, so those tiles must be defined earlier in the file;
                            // getTile(string) throws for an unknown name.
                            while (xmlReader.Read() && !ReaderHelper.AtEndTagFor(xmlReader, "AnimatedTile"))
                            {
                                if (xmlReader.IsStartElement("Frame"))
                                {
                                    string tileName = xmlReader.GetAttribute("Tile");
                                    ITile frameTile = getTile(tileName);
                                    float frameTime = defaultFrameTime;
                                    if (xmlReader.GetAttribute("FrameTime") != null)
                                    {
                                        frameTime = float.Parse(xmlReader.GetAttribute("FrameTime"));
                                    }

                                    if (frameTile != null)
                                    {
                                        anim.addFrame(frameTile, frameTime);
                                    }
                                }
                            }

                            // Appended to m_tiles, the animation takes the next numeric id after
                            // the sliced tiles and any earlier animations.
                            m_animatedTiles.Add(anim);
                            m_tiles.Add(anim);

                            // Dictionary.Add throws if the name was already used by a tile or
                            // animation.
                            m_namedTiles.Add(animName, anim);
                            break;
                    }
                }
            }
        }

        /**
         * Load a tsx file which contains info on a spritesheet and other stuff.
         */
        private void LoadTSXTileset(XmlReader xmlReader)
        {
            // tilewidth and tileheight are required on the tileset element, and are set before the
            // image is sliced.
            m_tileWidth = int.Parse(xmlReader.GetAttribute("tilewidth"));
            m_tileHeight = int.Parse(xmlReader.GetAttribute("tileheight"));

            // The image element's source attribute names the sheet to slice.
            xmlReader.ReadToFollowing("image");

            // the source of the image is the next thing we need
            string source = xmlReader.GetAttribute("source");

            // animation stuff
            List<StringAnim> animStrings = new List<StringAnim>();
            // Tiles from earlier tilesets come first, so the tsx ids, which start at 0 within this
            // sheet, are shifted by this count.
            int offset = m_tiles.Count;

            // read the entire spritesheet in ;)
            addTiles(source, m_tileHeight);


            // ok now on to the properties!  This is done in a totally nonuniform way, sometimes the tile role
            // is specified, other times not...and its inconsistent so we have to do the things exactly like this :\
            while (xmlReader.Read() && !ReaderHelper.AtEndTagFor(xmlReader, "tileset"))
            {
                // look for a tile.
                if (xmlReader.IsStartElement("tile"))
                {
                    // Local id of the tile whose properties follow.
                    int id = int.Parse(xmlReader.GetAttribute("id"));

                    // Reads the tile's properties up to its closing tag.
                    while (xmlReader.Read() && !ReaderHelper.AtEndTagFor(xmlReader, "tile"))
                    {
                        // see if its a property
                        if (xmlReader.Name == "property" && xmlReader.IsStartElement())
                        {
                            // get the property name.
                            string name = xmlReader.GetAttribute("name");
                            string value = xmlReader.GetAttribute("value");

                            // An Animated value is a comma-separated list of local ids. It is kept
                            // for later so that every tile is already sliced when frames are
                            // looked up.
                            if (name == "Animated")
                            {
                                // we have an animation
                                animStrings.Add(new StringAnim(value));
                            }
                            else if (name == "Name")
                            {
                                // we can name this tile
                                m_namedTiles[value] = m_tiles[offset + id];
                            }
                        }
                    }
                }
            }
            // generate all the animations now that we've already read in all the tiles
            for (int a = 0; a < animStrings.Count; a++)
            {
                StringAnim s = animStrings[a];
                string[] parts = s.animString.Split(',');
                // Each animation is named by its position in the list and loops, and every frame
                // lasts 0.3.
                s.anim = new AnimatedTile(a.ToString(), true);
                foreach (string n in parts)
                {
                    // Example: "4,5,6" records index 4 and adds local tiles 4, 5 and 6 as frames.
                    // The slot replaced is the first listed id, not the id of the tile element
                    // holding the property.
                    int tileIndex = int.Parse(n);
                    if (s.index == -1)
                    {
                        s.index = tileIndex;
                    }
                    // All animations are built before any slot is replaced, so every frame refers
                    // to a plain sliced tile, even one another animation later replaces.
                    s.anim.addFrame(m_tiles[offset + tileIndex], 0.3f);
                }

                // Writes the changed struct copy back into the list.
                animStrings[a] = s;
            }

            // now that all the animations are done, replace our little tiles with the animated version 
            for (int a = 0; a < animStrings.Count; a++)
            {
                StringAnim s = animStrings[a];
                // Numeric lookups for this slot now return the animation.
                m_tiles[offset + s.index] = s.anim;
                m_animatedTiles.Add(s.anim);
            }
        }

        /// <summary>
        /// Must be called once per frame; every map cell showing the same AnimatedTile animates in
        /// step, because the instance is shared.
        /// </summary>
        public void update(float deltaTime)
        {
            foreach (AnimatedTile anim in m_animatedTiles)
            {
                anim.update(deltaTime);
            }
        }

        /// Split the tiles in a texture into tiles
        public void addTiles(string filename, int baseHeight)
        {
            // Loads the texture by file name alone, dropping directory and extension, as the asset
            // name.
            Texture2D image = ContentManager.Load<Texture2D>(Path.GetFileNameWithoutExtension(filename));
            // Every sliced tile gets the same offset; for example, 64 by 32 tiles give (-32, -32).
            Point baseOffset = new Point(-m_tileWidth / 2, -m_tileHeight);

            // Slices row by row: a 128 by 64 sheet with 32-pixel tiles makes 4 tiles per row and 2
            // rows, appended as 8 entries in reading order.
            for (int i = 0; i < image.Height; i += m_tileHeight)
            {
                for (int n = 0; n < image.Width; n += m_tileWidth)
                {
                    Tile t = new Tile(new Rectangle(n, i, m_tileWidth, m_tileHeight), baseOffset, image);
                    m_tiles.Add(t);
                }
            }
        }

        public ITile getRandomTile()
        {
            // Picks from every entry, animated ones included.
            return m_tiles[m_rand.Next(m_tiles.Count)];
        }

        /// <summary>
        /// Ids are 1-based, with 0 reserved for an empty cell, which throws here; ids above the
        /// count throw from the list indexer.
        /// </summary>
        public ITile getTile(int i)
        {
            // zero = null (air)
            if (i == 0) throw new IndexOutOfRangeException(string.Format("No tile number {0} in tileset.", i));
            return m_tiles[i - 1];
        }

        public ITile getTile(string i)
        {
            // A name not in the table throws, so the result is never a lookup miss.
            if (m_namedTiles.Keys.Contains(i))
            { return m_namedTiles[i]; }

            throw new InvalidOperationException("Can't find tile named " + i);
        }
    }
}
