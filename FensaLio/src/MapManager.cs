using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace FensaLio
{
    /// <summary>
    /// A map management system. Links maps together, as well as caches locations
    /// </summary>
    public class MapManager
    {
        private ContentManager m_content; // ugly at best
        private Dictionary<String, TileMap> m_maps = new Dictionary<string,TileMap>();

        private int m_screenWidth, m_screenHeight;
        private Entity m_player;

        public int CacheCount { get; private set; }
        public TileSetManager TileSetManager { get; private set; }
        public TileMap CurrentMap { get; private set; }

        public TileMap.TileEventHandler OnTMXEvent;
        public TileMap.TileEventHandler OnTransitionEvent;

        /// <summary>
        /// A map management system. Links maps together, as well as caches locations
        /// </summary>
        public MapManager(ContentManager content, int screenWidth, int screenHeight)
        {
            m_content = content;
            // Up to ten maps are held in the cache before the least recently used are evicted.
            CacheCount = 10;

            m_screenHeight = screenHeight;
            m_screenWidth = screenWidth;

            this.TileSetManager = new TileSetManager(content);
        }

        public Entity Player
        {
            get
            {
                return m_player;
            }

            set
            {
                m_player = value;

                if (CurrentMap != null)
                {
                    // The player only gets a map and camera update if a current map exists;
                    // otherwise SetCurrentMap does it later.
                    m_player.Map = CurrentMap;
                    m_player.UpdateCamera(m_screenWidth, m_screenHeight);
                }
            }
        }

        /// <summary>
        /// Gets a tilemap based on a file path relative to the content manager root.
        /// If that file has previously been loaded, it will be retrieved from the cache.
        /// </summary>
        public TileMap GetMap(String fileName)
        {
            TileMap map = null;
            // The cache is keyed by the exact file name string, so different spellings of the same
            // path load separate copies.
            if (m_maps.ContainsKey(fileName))
            {
                map = m_maps[fileName];
            }
            else
            {
                if (this.TileSetManager == null)
                    this.TileSetManager = new TileSetManager(m_content);

                // The root directory is joined with a forward slash, which every platform accepts.
                map = new TileMap(m_content.RootDirectory+"/", fileName, this.TileSetManager, m_screenWidth, m_screenHeight);
                // Handlers are attached once, when the map is first loaded, so a cached map is
                // never subscribed twice.
                map.OnTransitionEvent += new TileMap.TileEventHandler( DoTransition );
                map.OnTMXEvent += new TileMap.TileEventHandler(PropogateGenericEvent);
                m_maps.Add(fileName, map);
            }

            // update last accessed date for freshness
            map.LastAccessed = DateTime.Now;

            // garbage collect, kill off the oldest
            while (m_maps.Count > CacheCount)
            {
                TileMap oldest = null;
                String oldestKey = "";

                foreach (KeyValuePair<String, TileMap> kv in m_maps)
                {
                    if (oldest == null)
                    {
                        oldest = kv.Value;
                        oldestKey = kv.Key;
                    }
                    else if (kv.Value.LastAccessed < oldest.LastAccessed)
                    {
                        oldest = kv.Value;
                        oldestKey = kv.Key;
                    }
                }

                // really should never be null (cache count shouldn't be zero), but let's just be safe
                if (oldest != null)
                    m_maps.Remove(oldestKey);
            }

            return map;
        }

        /// <summary>
        /// Sets the current game map to the specified tile map. Copies the player resource to the new map.
        /// </summary>
        /// <param name="map">The map to change this game's main map to.</param>
        /// <param name="location">The location in map space to put the player on the new map.</param>
        public void SetCurrentMap(TileMap map, String location)
        {
            CurrentMap = map;

            // update all the shit that involves popping a player onto a map
            if (m_player != null)
            {
                SetEntityOnMap(m_player, CurrentMap, location);
                m_player.UpdateCamera(m_screenWidth, m_screenHeight);
            }
        }

        /// <summary>
        /// Sets an entity on a map at a specified location.
        /// </summary>
        /// <param name="entity">The entity to set the map for.</param>
        /// <param name="map">The map to set the entity on.</param>
        /// <param name="location">The location in map space for the entity to live.</param>
        public void SetEntityOnMap(Entity entity, TileMap map, String location)
        {
            entity.Map = map;
            // Throws if the map has no tag with this name, since getTag's result is used without a
            // check.
            entity.TileLocation = map.getTag(location).Point;
        }

        /// <summary>
        /// Sets the current game map to the specified tile map. Copies the player resource to the new map.
        /// </summary>
        /// <param name="mapName">The map to change this game's main map to.</param>
        /// <param name="location">The location in map space to put the player on the new map.</param>
        public void SetCurrentMap(String mapName, String location)
        {
            TileMap map = GetMap(mapName);
            SetCurrentMap(map, location);
        }

        /// <summary>
        /// Event called when we are transitioning to a new map.
        /// </summary>
        public void DoTransition(TileMap.TileInfo sender, EventArgs TileEventArgs)
        {
            String location, target;
            // Both the Location and Target keys must be present for the map to change; the outer
            // event is raised either way.
            bool hasLocation = sender.tag.Data.TryGetValue("Location", out location);
            bool hasTarget = sender.tag.Data.TryGetValue("Target", out target);

            if (hasLocation && hasTarget)
            {
                TileMap newMap = this.GetMap(target);
                SetCurrentMap(newMap, location);
            }

            // Raised after the switch, so handlers already see the new CurrentMap.
            if (this.OnTransitionEvent != null)
                this.OnTransitionEvent(sender, TileEventArgs);
        }

        /// <summary>
        /// Event called when the current map has a generic trigger event on it.
        /// </summary>
        public void PropogateGenericEvent(TileMap.TileInfo sender, EventArgs TileEventArgs)
        {
            if (this.OnTMXEvent != null)
                this.OnTMXEvent(sender, TileEventArgs);
        }
    }
}
