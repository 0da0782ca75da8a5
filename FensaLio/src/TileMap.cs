/*
 * Holds a map's drawable layers, a per-cell TileInfo grid with collision, entities, tags and
 * tile-event handlers, and the named tags read from map objects. A map is either built empty from
 * dimensions or parsed from a Tiled .tmx file. Both constructors end in SetBounds, which derives
 * the pixel size and scroll limits for the map type. World and tile coordinate conversion always
 * goes through the first layer. CanWalk and getConnectingPoints serve Pathing's searches, and
 * tag-driven events can swap tiles and collision at runtime through SetTile and SetCollision.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace FensaLio
{
    public class TileMap
    {
        public enum MapType
        {
            Orthogonal,
            IsometricStaggered,
            IsometricDiamond
        };
        /// <summary>
        /// Holds the tile position and entity of a tile event; these values are set only through
        /// the constructor.
        /// </summary>
        public class TileEventArgs : EventArgs
        {
            private int x, y;
            private Entity entity;
            public TileEventArgs(int x, int y, Entity entity)
            {
                this.x = x;
                this.y = y;
                this.entity = entity;
            }
        }
        /// <summary>
        /// This signature is shared by the per-tile TileEvent chains and by the map-level
        /// OnTMXEvent and OnTransitionEvent. The sender is the TileInfo of the tile that raised the
        /// event.
        /// </summary>
        public delegate void TileEventHandler(TileMap.TileInfo sender, System.EventArgs TileEventArgs);
        public class TileInfo
        {
            /// <summary>
            /// True means the tile can be entered: CanWalk returns this flag, LoadCollisionLayer
            /// sets it for cells holding 0, and SetCollision stores the negation of its value
            /// argument.
            /// </summary>
            public bool Collision { get; set; }
            public List<Entity> Entities { get; private set; }
            /// <summary>
            /// ApplyToAllTileInfos builds this multicast chain with one handler per covering tag. A
            /// tile under several tags gets several handlers, while tag keeps only the last one
            /// applied.
            /// </summary>
            public TileEventHandler TileEvent;
            public TileTag tag;
            public TileInfo()
            {

                Entities = new List<Entity>();
            }
        }
        /// <summary>
        /// SetBounds, via CreateTileInfo, fills this Width by Height grid, so every in-range cell
        /// holds a TileInfo.
        /// </summary>
        private TileInfo[,] m_tileInfo;   // [x,y]
        public MapType Type { get; private set; }
        public DateTime LastAccessed { get; set; }
        /// <summary>
        /// Map size in pixels, which SetBounds derives from the tile size and tile count for each
        /// map type.
        /// </summary>
        private int PixelWidth;
        private int PixelHeight;
        /// <summary>
        /// GenericTileEvent raises this, and so does TileChangeEvent when at least one tile
        /// actually changed.
        /// </summary>
        public TileEventHandler OnTMXEvent;
        /// <summary>
        /// TransitionEvent raises this for tiles covered by a Transition tag.
        /// </summary>
        public TileEventHandler OnTransitionEvent;

        private int ScreenWidth;
        private int ScreenHeight;
         // The layers
        private List<TileLayer> m_tileLayers = new List<TileLayer>();
         // name => TileTag
        private Dictionary<string, TileTag> m_tags = new Dictionary<string,TileTag>();
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int TileWidth { get; private set; }
        public int TileHeight { get; private set; }


        /// <summary>
        /// This scroll position is added to screen points in getSquareUnderScreenPoint and is
        /// passed to every layer when drawing.
        /// </summary>
        public Point DrawOffset { get; set; }
        public string Name { get; private set; }
        /// <summary>
        /// The lowest and highest scroll offsets for the current screen size, recomputed by
        /// SetBounds.
        /// </summary>
        public Point MinOffset;
        public Point MaxOffset;

        // Create a new, empty map
        public TileMap(string name, MapType type, int xSize, int ySize, int tileWidth, int tileHeight, int layerCount, int entityLayer, int screenWidth, int screenHeight)
        {
            Name = name;
            Type = type;
            CreateTileInfo(xSize, ySize);

            TileWidth = tileWidth;
            TileHeight = tileHeight;
            Width = xSize;
            Height = ySize;

            // Every layer gets the same type and dimensions, so the first layer's conversions hold
            // for all of them. Only the layer at index entityLayer draws entities after itself; a
            // value outside 0..layerCount-1 means Draw shows no entities.
            for (int i = 0; i < layerCount; i++)
            {
                TileLayer layer = null;
                switch (type)
                {
                    case MapType.Orthogonal:
                        layer = new OrthoTileLayer(xSize, ySize, tileWidth, tileHeight);
                        break;
                    case MapType.IsometricDiamond:
                        layer = new IsoDiamondTileLayer(xSize, ySize, tileWidth, tileHeight);
                        break;
                    case MapType.IsometricStaggered:
                        layer = new IsoStaggeredTileLayer(xSize, ySize, tileWidth, tileHeight);
                        break;
                    default:
                        // Reached only by a MapType value outside the three named members, such as
                        // a cast integer.
                        throw new NotImplementedException("Map type not implemented in TileMap Constructor.");
                }
                if(entityLayer == i)
                    layer.DrawEntitiesAfter = true;
                m_tileLayers.Add(layer);
            }
            // SetBounds runs last because it reads Type, the tile sizes and the layer list.
            SetBounds(screenWidth, screenHeight);
        }
        /// <summary>
        /// Stores the screen size, passes it to every layer, and then derives the pixel size and
        /// scroll limits. Orthogonal example: 32x32 tiles on a 40 by 30 map give 1280x960 pixels,
        /// and on an 800x600 screen MaxOffset is (480, 360). A map smaller than the screen yields a
        /// negative MaxOffset.
        /// </summary>
        private void SetBounds(int screenWidth, int screenHeight)
        {
            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            foreach (TileLayer layer in m_tileLayers)
            {
                layer.SetBounds(ScreenWidth, ScreenHeight);
            }
            #region here set the MAP dimensions in Pixels
            if (Type == MapType.IsometricStaggered)
            {
                // Each staggered row adds only half a tile of height. Example: 64x32 tiles on a 20
                // by 40 map give 1280x640 pixels and a MinOffset of (32, 16).
                PixelWidth = TileWidth * Width;
                PixelHeight = TileHeight * Height / 2;
                MinOffset = new Point(TileWidth / 2, TileHeight / 2);    // for edge clipping in staggered iso maps
                MaxOffset = new Point(PixelWidth - screenWidth, PixelHeight - screenHeight);
            }
            else if (Type == MapType.Orthogonal)
            {
                PixelWidth = TileWidth * Width;
                PixelHeight = TileHeight * Height;
                MinOffset = new Point(0, 0);
                MaxOffset = new Point(PixelWidth - screenWidth, PixelHeight - screenHeight);
            }
            else // IsometricDiamond
            {
                // Diamond maps extend left of the origin, so MinOffset.X is minus half the pixel
                // width, and the vertical limit is derived from PixelWidth. Example: 64-wide
                // tiles, 20 columns and an 800x600 screen give MinOffset (-640, 0) and MaxOffset
                // (-96, 340).
                PixelWidth = TileWidth * Width;
                PixelHeight = TileHeight * Height;
                MinOffset = new Point(-PixelWidth / 2, 0);
                MaxOffset = new Point((PixelWidth / 2) + TileWidth - screenWidth, ((PixelWidth - screenHeight) / 2));
            }
            #endregion
        }
        // Loading a map from a .tmx from Tiled
        public TileMap(string resourcePath, string fileName, TileSetManager tilesetManager, int screenWidth, int screenHeight)
        {
            // The file path is resourcePath joined directly to fileName, so resourcePath needs its
            // trailing separator. The same prefix is used for tileset and image sources.
            Name = fileName;
            string filePath = resourcePath + fileName;
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (XmlReader reader = XmlReader.Create(fs))
                {
                    // These one-shot flags are set by property elements and used up by the next
                    // data element. Any property the outer loop reaches counts, whatever its
                    // parent element.
                    bool collisionLayerNext = false;
                    bool drawEntitiesAfter = false;
                    List<TilesetGID> tilesetGIDs = new List<TilesetGID>();

                    // Elements are handled in document order. The map element must come first
                    // because it sets Type and the sizes and creates the tile grid. Tileset
                    // elements must precede the data elements that use them.
                    while (reader.Read())
                    {
                        if(reader.IsStartElement())
                        {
                            switch(reader.Name)
                            {
                                case "map":
                                {
                                    string orientation = reader.GetAttribute("orientation");
                                    // Any orientation other than orthogonal, staggered included,
                                    // is treated as a diamond map, so IsometricStaggered never
                                    // comes from a file.
                                    if (orientation == "orthogonal")
                                        Type = MapType.Orthogonal;
                                    else
                                        Type = MapType.IsometricDiamond;
                                    // int.Parse throws if an attribute is missing or is not a
                                    // whole number.
                                    TileWidth = int.Parse(reader.GetAttribute("tilewidth"));
                                    TileHeight = int.Parse(reader.GetAttribute("tileheight"));
                                    Width = int.Parse(reader.GetAttribute("width"));
                                    Height = int.Parse(reader.GetAttribute("height"));
                                    CreateTileInfo(Width, Height);
                                    break;
                                }
                                case "property":
                                {
                                    string name = reader.GetAttribute("name");
                                    switch(name)
                                    {
                                        case "Type":
                                            if (reader.GetAttribute("value") == "Collision")
                                                collisionLayerNext = true;
                                            break;
                                    case "DrawEntitiesAfter":
                                            if (reader.GetAttribute("value") == "true")
                                            {
                                                drawEntitiesAfter = true;
                                            }
                                            break;
                                    }
                                    break;
                                }
                                // sub-node of map
                                case "tileset":
                                {
                                    int baseHeight;
                                    // Isometric maps give their tile sets the tile height as a
                                    // base, and orthogonal maps give the tile width.
                                    if (Type == MapType.IsometricStaggered || Type == MapType.IsometricDiamond)
                                        baseHeight = TileHeight;
                                    else
                                        baseHeight = TileWidth;
                                    // tilesetGIDs grows as tilesets are read and is handed to
                                    // every tile layer built after that point.
                                    int firstgid = int.Parse(reader.GetAttribute("firstgid"));
                                    TileSet tileset = tilesetManager.LoadTileSet(reader, resourcePath, baseHeight);
                                    tilesetGIDs.Add(new TilesetGID(tileset, firstgid));
                                    break;
                                }
                                case "data":
                                {
                                    // A data element that follows a Type=Collision property fills
                                    // TileInfo.Collision instead of becoming a drawable layer, so
                                    // it adds nothing to m_tileLayers.
                                    if (collisionLayerNext)
                                    {
                                        LoadCollisionLayer(reader);  
                                        collisionLayerNext = false;
                                    }
                                    else
                                    {
                                        TileLayer layer = null;
                                        switch (Type)
                                        {
                                            case MapType.Orthogonal:
                                                layer = new OrthoTileLayer(Width, Height, TileWidth, TileHeight, reader, tilesetGIDs);
                                                break;
                                            case MapType.IsometricDiamond:
                                                layer = new IsoDiamondTileLayer(Width, Height, TileWidth, TileHeight, reader, tilesetGIDs);
                                                break;
                                            case MapType.IsometricStaggered:
                                                layer = new IsoStaggeredTileLayer(Width, Height, TileWidth, TileHeight, reader, tilesetGIDs);
                                                break;
                                        }
                                        // Resetting the flag limits DrawEntitiesAfter to the layer
                                        // that directly follows the property.
                                        layer.DrawEntitiesAfter = drawEntitiesAfter;
                                        drawEntitiesAfter = false;
                                        m_tileLayers.Add(layer);
                                    }
                                    break;  
                                }
                                case "objectgroup":
                                {
                                    // Consumes the group up to its closing tag, so the outer loop
                                    // never sees these objects or their property elements.
                                    while(reader.Read() && (reader.Name != "objectgroup" || reader.IsStartElement()))
                                    {
                                        if(reader.Name == "object")
                                        {
                                            if(reader.IsStartElement())
                                            {
                                                TileTag tag = null;
                                                // This is read before makeTag, which moves the
                                                // reader past the object's start element.
                                                string tagType = reader.GetAttribute("type");
                                                // Orthogonal maps convert pixel positions by tile
                                                // width and height, while other types divide both
                                                // axes by tile height. Isometric example with
                                                // 32-high tiles: an object at x 64, y 96 maps to
                                                // tile (2, 3).
                                                if(Type == MapType.Orthogonal)
                                                {
                                                    tag = makeTag(reader, TileWidth, TileHeight);
                                                }
                                                else
                                                {
                                                    tag = makeTag(reader, TileHeight, TileHeight);
                                                }
                                                // An object without a name still applies to its
                                                // tiles, but cannot be looked up by name.
                                                if(tag.Name != null)
                                                    m_tags.Add(tag.Name, tag);
                                                // A second object with an existing name makes
                                                // m_tags.Add throw. Every object needs a type of
                                                // Location, Event, Transition or ChangeTile. Any
                                                // other value, including a missing type attribute,
                                                // makes ApplyToAllTileInfos throw.
                                                ApplyToAllTileInfos(tag, tagType);
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // This runs after parsing because it needs Type, the tile sizes and the loaded layers.
            SetBounds(screenWidth, screenHeight);
        }
        private void CreateTileInfo(int width, int height)
        {
            // Allocates a TileInfo for every cell, so GetTileInfo returns null only outside the
            // map.
            m_tileInfo = new TileInfo[width, height];
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    m_tileInfo[x, y] = new TileInfo();
                }
            }
        }
        /// <summary>
        /// Turns an object's pixel rectangle into tile coordinates by integer division and copies
        /// its properties into Data. A missing width or height stays 0 because TryParse fails.
        /// Example with 32x32 orthogonal tiles: x 70, y 40, width 64, height 32 give Point (2, 1)
        /// and Size (2, 1).
        /// </summary>
        TileTag makeTag(XmlReader xmlReader, int tileWidth, int tileHeight)
        {
            int pixelX = int.Parse(xmlReader.GetAttribute("x"));
            int pixelY = int.Parse(xmlReader.GetAttribute("y"));
            int width;
            int.TryParse(xmlReader.GetAttribute("width"), out width);
            width /= tileWidth;

            int height;
            int.TryParse(xmlReader.GetAttribute("height"), out height);
            height /= tileHeight;

            int tileX = pixelX / tileWidth;
            int tileY = pixelY / tileHeight;

            TileTag tag = new TileTag();
            tag.Name = xmlReader.GetAttribute("name");
            tag.Point = new TilePoint(tileX, tileY);
            tag.Size = new TilePoint(width, height);
            // A self-closing object has no children, and reading on would consume the elements
            // that follow it.
            if (!xmlReader.IsEmptyElement)
            {
                // Reads child property elements into Data until the closing properties tag, or the
                // closing object tag when it has no properties. A duplicate property name throws
                // from Dictionary.Add.
                while (xmlReader.Read() && (xmlReader.Name != "properties" || xmlReader.IsStartElement())
                    && (xmlReader.Name != "object" || xmlReader.IsStartElement()))
                {
                    if (xmlReader.Name == "property")
                    {
                        string name = xmlReader.GetAttribute("name");
                        string value = xmlReader.GetAttribute("value");

                        tag.Data.Add(name, value);
                    }
                }
            }
            return tag;
        }
        // Base64, CSV, Gzip or Zlib Compressed
        private void LoadCollisionLayer(XmlReader childReader)
        {
            // ReaderHelper yields one 32-bit value per cell, read row by row with x varying
            // fastest. The data must therefore hold at least Width times Height values.
            using (BinaryReader binaryReader = ReaderHelper.GetDataReader(Width, Height, childReader))
            {
                for (int y = 0; y < Height; ++y)
                {
                    for (int x = 0; x < Width; ++x)
                    {
                        // All tiles have an integer.
                        // 0 = no collision, 1 = collision. THIS IS OPPOSITE FROM THE TILESETS. Make a level based on this assumption.
                        int index = binaryReader.ReadInt32();
                        TileInfo info = GetTileInfo(x, y);
                        if (info != null)
                            info.Collision = index == 0;
                    }
                }
            }
        }
        public TilePoint getSquareUnderScreenPoint(Microsoft.Xna.Framework.Vector2 clickPos)
        {
            // Adds the scroll offset to turn a screen point into a world point: a click at (100,
            // 50) with DrawOffset (320, 0) tests world point (420, 50).
            return worldToTilePosition(new Microsoft.Xna.Framework.Vector2(clickPos.X + this.DrawOffset.X, clickPos.Y + this.DrawOffset.Y));
        }
        public TilePoint worldToTilePosition(Microsoft.Xna.Framework.Vector2 worldCoord)
        {
            // Uses the first layer, which shares its type and dimensions with the others; a map
            // without layers throws here.
            return this.m_tileLayers[0].WorldToTile(worldCoord);
        }
        public TileTag getTag(string tag)
        {
            // Returns null for an unknown name. SetTile and SetCollision use the result without
            // checking, so an unknown tag name ends in a NullReferenceException.
            if (m_tags.ContainsKey(tag))
                return m_tags[tag];
            return null;
        }
        //-- Pathfinder Begin
        public virtual bool CanWalk(Entity ignoreEntity, TilePoint a, TilePoint b)
        {
            // Both points must lie inside the map; after that only the destination b is examined.
            if (a.X < 0 || a.Y < 0 || a.X >= Width || a.Y >= Height)
                return false;
            if (b.X < 0 || b.Y < 0 || b.X >= Width || b.Y >= Height)
                return false;

            TileInfo infoB = m_tileInfo[b.X, b.Y];

            // check if tile is blocked by an entity
            if(infoB.Entities.Count > 0)
            {
                foreach(Entity e in infoB.Entities)
                {
                    if(e.BlocksMovement)
                            return false;
                }
            }

            // When no entity blocks the tile, the answer is b's Collision flag, which is true for
            // passable tiles.
            return infoB.Collision;
        }

        public virtual float GetCost(TilePoint a, TilePoint b)
        {
            // A result of 0 marks a blocked step, so a route search must test for it rather than
            // add it as a free move. On orthogonal maps diagonal steps cost 1.414, about the
            // square root of two, and every isometric step costs 1.
            if (CanWalk(null, a, b))
            {
                switch (Type)
                {
                    case MapType.Orthogonal:
                        if (a.X == b.X || a.Y == b.Y)
                            return 1.0f;
                        return 1.414f;
                    default:
                        return 1.0f;
                }
            }
            return 0.0f;
        }
        public virtual void getConnectingPoints(Entity entity, TilePoint pos, out List<TilePoint> pointList)
        {
            pointList = new List<TilePoint>();
            // Orthogonal and diamond maps offer all eight surrounding cells, including diagonals
            // whose two adjacent sides are both blocked. CanWalk filters out cells past the edge,
            // blocked tiles and tiles with blocking entities.
            if(Type == MapType.Orthogonal || Type == MapType.IsometricDiamond)
            {
                TilePoint testPos = new TilePoint(pos.X, pos.Y + 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X, pos.Y - 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X + 1, pos.Y);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X - 1, pos.Y);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X + 1, pos.Y + 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X - 1, pos.Y + 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X + 1, pos.Y - 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X - 1, pos.Y - 1);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
            }
            else //Staggered Isometric
            {
                // Odd rows sit half a tile to the right of even rows. The cell beside pos is x±1
                // in the same row, and the cell directly above or below is two rows away.
                TilePoint testPos = new TilePoint(pos.X + 1, pos.Y);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X - 1, pos.Y);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X, pos.Y - 2);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                testPos = new TilePoint(pos.X, pos.Y + 2);
                if (CanWalk(entity, pos, testPos))
                    pointList.Add(testPos);
                // Diagonal neighbours lie in the next row, with x depending on row parity. From
                // (3, 4) down-right is (3, 5) and down-left is (2, 5); from (3, 5) they are (4, 6)
                // and (3, 6). A diagonal is added only when both straight neighbours it passes
                // between are walkable, so a move cannot slip between blocked corners.
                testPos = new TilePoint(pos.X + (pos.Y % 2 == 0 ? 0 : 1), pos.Y + 1);
                if (CanWalk(entity, pos, testPos))
                {
                    if (CanWalk(entity, pos, new TilePoint(pos.X, pos.Y + 2)) && CanWalk(entity, pos, new TilePoint(pos.X + 1, pos.Y)))
                        pointList.Add(testPos);
                }
                testPos = new TilePoint(pos.X - (pos.Y % 2 == 0 ? 1 : 0), pos.Y + 1);
                if (CanWalk(entity, pos, testPos))
                {
                    if (CanWalk(entity, pos, new TilePoint(pos.X, pos.Y + 2)) && CanWalk(entity, pos, new TilePoint(pos.X - 1, pos.Y)))
                        pointList.Add(testPos);
                }
                testPos = new TilePoint(pos.X + (pos.Y % 2 == 0 ? 0 : 1), pos.Y - 1);
                if (CanWalk(entity, pos, testPos))
                {
                    if (CanWalk(entity, pos, new TilePoint(pos.X, pos.Y - 2)) && CanWalk(entity, pos, new TilePoint(pos.X + 1, pos.Y)))
                        pointList.Add(testPos);
                }
                testPos = new TilePoint(pos.X - (pos.Y % 2 == 0 ? 1 : 0), pos.Y - 1);
                if (CanWalk(entity, pos, testPos))
                {
                    if (CanWalk(entity, pos, new TilePoint(pos.X, pos.Y - 2)) && CanWalk(entity, pos, new TilePoint(pos.X - 1, pos.Y)))
                        pointList.Add(testPos);
                }
            }
        }
        //-- Pathfinder End
        public Vector2 TileToWorld(TilePoint tilePoint)
        {
            // Converted through the first layer, like worldToTilePosition.
            return m_tileLayers[0].TileToWorld(tilePoint);
        }
        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Layers draw in list order, which is file order for loaded maps. Entities are drawn
            // right after each flagged layer, so later layers cover them; with no flagged layer,
            // no entities are drawn here.
            foreach (TileLayer layer in m_tileLayers)
            {
                layer.Draw(spriteBatch, DrawOffset);
                if (layer.DrawEntitiesAfter)
                    layer.DrawEntities(spriteBatch, DrawOffset, m_tileInfo);
            }
        }
        public void GenericTileEvent(TileInfo sender, System.EventArgs TileEventArgs)
        {
            // Attached to cells of Event tags; it forwards the tile's event to map-level
            // subscribers only when some are attached.
            if (OnTMXEvent != null)
                OnTMXEvent(sender, TileEventArgs);
        }
        public void TransitionEvent(TileInfo sender, System.EventArgs TileEventArgs)
        {
            // Attached to cells of Transition tags; it forwards the event the same way to
            // OnTransitionEvent.
            if (OnTransitionEvent != null)
                OnTransitionEvent(sender, TileEventArgs);
        }
        public void TileChangeEvent(TileInfo sender, System.EventArgs TileEventArgs)
        {
            // Applies numbered entries from the sender's tag Data: Tile1Tag, Tile1ChangeTo,
            // Tile1ChangeLayer and an optional Tile1Collision, then Tile2 and so on, stopping at
            // the first missing TileNTag. Example: Tile1Tag DoorA, Tile1ChangeTo Doors.Open,
            // Tile1ChangeLayer 1 and Tile1Collision false put tile Open of set Doors on layer 1 at
            // DoorA's cell and make that cell walkable.
            bool anythingChanged = false;

            int i = 1;
            while (true)
            {
                string tagKey = "Tile" + i + "Tag";
                if (!sender.tag.Data.ContainsKey(tagKey))
                    break;

                string changeToKey = "Tile" + i + "ChangeTo";
                string layerKey = "Tile" + i + "ChangeLayer";
                // Entries without a ChangeLayer key are skipped, but the count still moves on. An
                // entry with a layer but no ChangeTo key throws KeyNotFoundException.
                if (sender.tag.Data.ContainsKey(tagKey) && sender.tag.Data.ContainsKey(layerKey))
                {
                    int tileLayerNum = int.Parse(sender.tag.Data[layerKey]);
                    string tileTag = sender.tag.Data[tagKey];
                    string newTileName = sender.tag.Data[changeToKey];
                    anythingChanged |= SetTile(tileLayerNum, tileTag, newTileName);

                    string collisionKey = "Tile" + i + "Collision";
                    if (sender.tag.Data.ContainsKey(collisionKey))
                    {
                        // bool.Parse accepts true or false in any letter case and throws on
                        // anything else. Here true means blocked, since SetCollision stores the
                        // negation.
                        bool collision = bool.Parse(sender.tag.Data[collisionKey]);
                        SetCollision(tileTag, collision);
                    }
                    // if the hover element has lock in its description, remove it.
                    if(sender.tag.Data.ContainsKey("Hover") && sender.tag.Data.ContainsKey("HoverTitle") && sender.tag.Data["HoverTitle"].Contains("Lock"))
                    {
                        sender.tag.Data.Remove("Hover");
                        sender.tag.Data.Remove("HoverTitle");
                    }
                }
                i++;
            }

            // OnTMXEvent fires only when at least one SetTile call reported a change.
            if(anythingChanged && OnTMXEvent != null)
                OnTMXEvent(sender, TileEventArgs);
        }
        public bool SetTile(int layer, string tileTag, string newTileName)
        {
            ITile tileResult = null;
            // newTileName takes the form SetName.TileName: the part before the first dot names the
            // tile set, and the next part names the tile. A null or empty name passes a null tile
            // to the layer. An unknown set name leaves set null, so getTile throws.
            if(!String.IsNullOrEmpty(newTileName))
            {
                string[] tilesetTileArray = newTileName.Split(new[] {'.'});
                TileSet set = TileSetManager.GetSingleton().GetTileSet(tilesetTileArray[0]);
                tileResult = set.getTile(tilesetTileArray[1]);
            }

            // The tag's Point gives the cell. The layer argument indexes m_tileLayers in load
            // order and must be in range.
            TileTag tag = this.getTag(tileTag);

            // Returns the layer's result, which TileChangeEvent uses to decide whether anything
            // changed.
            return m_tileLayers[layer].SetTile(tag.Point, tileResult);
        }
        public void SetCollision(string tileTag, bool value)
        {
            TileTag t = this.getTag(tileTag);
            SetCollision(t, value);
        }
        public void SetCollision(TileTag tag, bool value)
        {
            TileInfo info = GetTileInfo(tag.Point.X, tag.Point.Y);
            // Here value means blocked: SetCollision(tag, true) stores Collision false, which
            // CanWalk treats as impassable. Only the tag's top-left cell changes. A tag point
            // outside the map gives a null TileInfo and throws.
            info.Collision = !value;
        }
        public TileInfo GetTileInfo(int x, int y)
        {
            // Returns null outside the map; LoadCollisionLayer and ApplyToAllTileInfos rely on
            // this to skip such cells.
            if (x < 0 || y < 0 || x >= Width || y >= Height)
                return null;
            return this.m_tileInfo[x, y];
        }
        /// <summary>
        ///  This method is used to attach data to each tile, including behaviors.
        /// </summary>
        private void ApplyToAllTileInfos(TileTag tag, string tagType)
        {
            // The loops are inclusive, so a tag covers Size.X + 1 columns and Size.Y + 1 rows.
            // Point (2, 1) with Size (2, 1) touches x 2 to 4 and y 1 to 2, six cells in all. Cells
            // past the map edge are skipped.
            TilePoint bottomRight = new TilePoint(tag.Point.X + tag.Size.X, tag.Point.Y + tag.Size.Y);

            for (int x = tag.Point.X; x <= bottomRight.X; ++x)
            {
                for (int y = tag.Point.Y; y <= bottomRight.Y; ++y)
                {
                    TileInfo info = GetTileInfo(x, y);
                    if (info != null)
                    {
                        info.tag = tag;
                        switch (tagType)
                        {
                            // Location tags only set the cell's tag and add no handler.
                            case "Location":
                                break;
                            case "Event":
                                info.TileEvent += GenericTileEvent;
                                break;
                            case "Transition":
                                info.TileEvent += TransitionEvent;
                                break;
                            case "ChangeTile":
                                info.TileEvent += TileChangeEvent;
                                break;
                            default:
                                // Throws at the first in-range covered cell. By then the
                                // constructor has already added a named tag to m_tags.
                                throw new InvalidOperationException("Unknown tag type: " + tagType);
                        }
                    }
                }
            }
        }
    }
}
