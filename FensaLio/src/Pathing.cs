/*
 * Breadth-first flood fill over a TileMap that collects every reachable tile whose step count from
 * a start tile lies in a near-to-far band. Search state lives in static collections shared through
 * the single Pathing instance: a dictionary of tiles seen in the current search, a queue of tiles
 * waiting to be expanded, and a pool of PathMapTile objects recycled between searches. Each call
 * first resets that state through Clear, so one search has to finish before the next begins.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace FensaLio
{
    public class Pathing
    {
        // Tiles visited during the current search, keyed by x + y * width.
        static Dictionary<int, PathMapTile> m_tilesSeen = new Dictionary<int, PathMapTile>();
        // Pooling is very handy when creating these objects repeatedly!
        static List<PathMapTile> m_pool = new List<PathMapTile>();
        // A queue of all known unchecked tiles that might require a path.
        static Queue<PathMapTile> m_tilesToCheck = new Queue<PathMapTile>();
        
        /// <summary>
        /// GetSingleton creates this instance on first use; the private constructor prevents any
        /// other instance.
        /// </summary>
        static Pathing m_singleton;

        /// <summary>
        /// This is the map width, used as the row stride in tile keys.
        /// </summary>
        private int m_size;
        private TileMap m_map;
        /// <summary>
        /// Counts the objects allocated because the pool was empty; it is reset at the start of
        /// each search.
        /// </summary>
        private int m_tilesCreated;
        
        private Pathing()
        {
            
        }
        public static Pathing GetSingleton()
        {
            if(m_singleton == null)
                m_singleton = new Pathing();
            return m_singleton;
        }
        /// <summary>
        /// Returns tiles whose step count from the start lies between near and far inclusive. Each
        /// neighbour given by getConnectingPoints counts as one step. Example: near 2 and far 3
        /// return the rings at 2 and 3 steps, while tiles at 4 steps are queued but then dropped
        /// without being added or expanded. A new result list is created on each call.
        /// </summary>
        public void GetRegionsWithinDistance(TileMap map, int startX, int startY, int near, int far, out List<TilePoint> result)
        {
            m_size = map.Width;
            m_map = map;
            m_tilesCreated = 0;

            result = new List<TilePoint>();
            
            Clear();

            PathMapTile startTile = GetTile(startX, startY);
            // The start tile is never checked for walkability. It joins the result whenever near
            // is 0 or less.
            startTile.cost = 0.0f;
            startTile.onOpen = true;
            m_tilesToCheck.Enqueue(startTile);

            while(m_tilesToCheck.Count > 0)
            {
                PathMapTile thisTile = m_tilesToCheck.Dequeue();
                // Tiles beyond far are dequeued and dropped without being expanded, which is what
                // ends the search.
                if(thisTile.cost <= far)
                {
                    if(thisTile.cost >= near)
                        result.Add(new TilePoint(thisTile.x, thisTile.y));
                    List<TilePoint> pointList;
                    // The entity passed is null, and TileMap.CanWalk decides which neighbours
                    // count, so blocked tiles and tiles holding movement-blocking entities stop
                    // the fill.
                    map.getConnectingPoints(null, new TilePoint(thisTile.x, thisTile.y), out pointList);
                    foreach(TilePoint p in pointList)
                    {
                        PathMapTile testTile = GetTile(p.X, p.Y);

                        // onOpen is set when a tile is first queued, so each tile is queued once.
                        // Because the search runs breadth-first, a tile keeps the cost of its
                        // first and shortest discovery.
                        if (!testTile.onOpen)
                        {
                            testTile.cost = thisTile.cost + 1;
                            testTile.onOpen = true;
                            m_tilesToCheck.Enqueue(testTile);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Returns every tile of the previous search to the pool and empties the queue and the seen
        /// map. The queue is already empty after a search that ran to the end.
        /// </summary>
        private void Clear()
        {
            while (m_tilesToCheck.Count > 0)
                m_tilesToCheck.Dequeue();

            foreach (PathMapTile t in m_tilesSeen.Values)
                m_pool.Add(t);

            m_tilesSeen.Clear();
        }
        private PathMapTile GetTile(int x, int y)
        {
            PathMapTile result;
            // Keys are x + y * width, which are unique only for x in 0..width-1. Neighbours pass
            // CanWalk's bounds check, so only the start point can fall outside that range.
            if (m_tilesSeen.TryGetValue(x + (y * m_size), out result))
                return result;

            if (m_pool.Count == 0)
            {
                result = new PathMapTile();
                m_tilesCreated++;
            }
            else
            {
                // Taking the last pooled item keeps RemoveAt cheap.
                result = m_pool[m_pool.Count - 1];
                m_pool.RemoveAt(m_pool.Count - 1);
            }


            result.x = x;
            result.y = y;
            // A reused tile keeps its old cost, but both callers assign a cost before the tile is
            // queued.
            result.onOpen = false;
            m_tilesSeen.Add(x + (y * m_size), result);

            return result;
        }
    }
}
