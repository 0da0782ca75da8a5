using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace FensaLio
{
    /// <summary>
    /// Shared grid search for single paths and for areas in reach. All state is static, so only one
    /// search can run at a time.
    /// </summary>
    public class AStar
    {
        private enum MoveType
        {
            Straight,
            NorthWest,
            NorthEast,
            SouthWest,
            SouthEast,
        }


        private static AStar m_singleton;        
        /// <summary>
        /// Nodes are keyed by x + y * map width, so every x must be less than the width or two
        /// tiles share a key.
        /// </summary>
        private static Dictionary<int, PathMapTile> m_master = new Dictionary<int, PathMapTile>();
        private int m_tilesCreated;

        private static TileMap m_map;


        private static AStarQueue m_open = new AStarQueue();        
        
        private static List<PathMapTile> m_pool = new List<PathMapTile>();       

          
        private static int m_endX;
        private static int m_endY;
        private static int m_size;

        private AStar()
        {
        }

        public static AStar GetSingleton()
        {
            if (m_singleton == null)
            {
                m_singleton = new AStar();
            }
            return m_singleton;
        }


        /// <summary>
        /// Returns the path cost and the path with the goal first and the start last, or -1 when no
        /// path is found.
        /// </summary>
        public float GetPath(TileMap map, int startX, int startY, int endX, int endY, out List<TilePoint> path, bool getAdjacentPath)
        {
            m_size = map.Width;

            m_map = map;

            // A plain search first checks that the end point can be walked to. An adjacent search
            // skips this, because its goal may be blocked.
            if (!getAdjacentPath && !m_map.CanWalk(null, new TilePoint(startX, startY), new TilePoint(endX, endY)))
            {
                path = null;
                return -1;
            }    

            Clear();

            m_endX = endX;
            m_endY = endY;

            PathMapTile node = GetTile(startX, startY);
            node.onOpen = true;
            node.onClosed = true;       //Probably redundant, but shouldn't cause any problems
            node.parent = null;       //No parent
            node.cost = 0;
            node.total = GetHeuristic(startX, startY);

            m_open.push(node); //This will sort it into the right place

            path = new List<TilePoint>();
            PathMapTile endNode = null;

            while (!m_open.isEmpty())
            {
                endNode = m_open.pop();
                endNode.onOpen = false;

                // If this an adjacent tile path find, but we are adjacent
                // Construct the path and return the cost of the path.
                if (getAdjacentPath && Math.Abs(endNode.x - m_endX) <= 1 && Math.Abs(endNode.y - m_endY) <= 1)
                {
                    ConstructPath(endNode, path);
                    return endNode.cost;
                }

                if (endNode.x == endX && endNode.y == endY)
                {
                    ConstructPath(endNode, path);
                    return endNode.cost;
                }

                List<TilePoint> points;
                map.getConnectingPoints(null, new TilePoint(endNode.x, endNode.y), out points);

                foreach (TilePoint p in points)
                {
                    CheckNodeAStar(p, endNode);
                }
                
                endNode.onClosed = true;                
            }

            return -1; //We failed to find the path :(
        }

        /// <summary>
        /// Gives every tile whose step count from the start lies between near and far, inclusive.
        /// The start tile is included when near is 0 or less.
        /// </summary>
        public void GetRegionsWithinDistance(Entity entity, TileMap map, int startX, int startY, int near, int far, out List<TilePoint> result)
        {
            m_size = map.Width;

            m_map = map;
            m_tilesCreated = 0;

            result = new List<TilePoint>();

            Clear();
            
            m_endX = startX;
            m_endY = startY;
            
            PathMapTile node = GetTile(startX, startY);
            node.onOpen = true;
            node.onClosed = true;       //Probably redundant, but shouldn't cause any problems
            node.parent = null;       //No parent
            node.cost = 0;
            node.total = GetHeuristic(startX, startY);

            m_open.push(node); //This will sort it into the right place

            PathMapTile endNode = null;

            while (!m_open.isEmpty())
            {
                endNode = m_open.pop();

                // Nodes past far are still closed, but their neighbours are not expanded, so the
                // search stops at the far ring.
                if (endNode.cost <= far)
                {
                    List<TilePoint> points;
                    map.getConnectingPoints(entity, new TilePoint(endNode.x, endNode.y), out points);

                    foreach(TilePoint p in points)
                    {
                        CheckNodeDistance(p, endNode);
                    }

                    if (endNode.cost >= near)
                    {
                        result.Add(new TilePoint(endNode.x, endNode.y));
                    }
                }
                
                endNode.onClosed = true;
                
            }

        }

        /// <summary>
        /// Uniform-cost expansion for region search: every step costs exactly 1, and there is no
        /// heuristic.
        /// </summary>
        private void CheckNodeDistance(TilePoint point, PathMapTile parent)
        {
            PathMapTile node = new PathMapTile();
            node.x = point.X;
            node.y = point.Y;

            PathMapTile existing = null;

            //Check if the node is the parent node            
            if (parent.parent == null || parent.parent.x != point.X || parent.parent.y != point.Y)
            {
                node.parent = parent;
                node.cost = parent.cost + 1;
                node.total = node.cost;

                existing = GetTile(point.X, point.Y);

                //Check if it's already on the open list, and has a higher cost
                if (!existing.onOpen || (!(node.total > existing.total)))
                {

                    //Check if it's on the closed list, and has a higher cost
                    if (!existing.onClosed || (!(node.total > existing.total)))
                    {
                        existing.onClosed = false; //Make sure it's off the Closed list

                        existing.parent = node.parent;
                        existing.cost = node.cost;
                        existing.total = node.total;

                        if (existing.onOpen)
                        {
                            m_open.update(existing);
                        }
                        else
                        {
                            m_open.push(existing);
                            existing.onOpen = true;
                        }

                    }
                }
            }
        }

        private void CheckNodeAStar(TilePoint point, PathMapTile parent)
        {

            PathMapTile node = new PathMapTile();
            node.x = point.X;
            node.y = point.Y;
            TilePoint parentPoint = new TilePoint(parent.x, parent.y);

            // The map gives a cost of zero for moves that can't be made.
            float moveCost = m_map.GetCost(parentPoint, point);
            
            //If it's invalid, get the hell out of here!
            if (moveCost == 0)
            {
                return;
            }

            PathMapTile existing = null;

            //Check if the node is the parent node            
            if (parent.parent == null || parent.parent.x != point.X || parent.parent.y != point.Y)
            {

                node.parent = parent;
                node.cost = parent.cost + moveCost; //This is the main difference from Dijkstra - instead of adding 1 for each move here we add however much the move cost

                node.total = node.cost + GetHeuristic(point.X, point.Y); //This is also the main difference - Dijkstra didn't have this line!

                existing = GetTile(point.X, point.Y);

                //Check if it's already on the open list, and has a higher cost
                if (!existing.onOpen || (!(node.total > existing.total)))
                {

                    //Check if it's on the closed list, and has a higher cost; only a cheaper route
                    //reopens it, so an equal route does not expand it again
                    if (!existing.onClosed || node.total < existing.total)
                    {
                        existing.onClosed = false; //Make sure it's off the Closed list

                        existing.parent = node.parent;
                        existing.cost = node.cost;
                        existing.total = node.total;

                        if (existing.onOpen)
                        {
                            m_open.update(existing);
                        }
                        else
                        {
                            m_open.push(existing);
                            existing.onOpen = true;
                        }

                    }
                }
            }
        }

      
        /// <summary>
        /// Returns the node for a tile, reusing pooled nodes so that searches allocate nothing once
        /// the pool is warm.
        /// </summary>
        private PathMapTile GetTile(int x, int y)
        {
            PathMapTile node;
            if (m_master.TryGetValue(x + (y * m_size), out node))
            {
                return node;
            }
            else
            {
                if (m_pool.Count == 0)
                {
                    node = new PathMapTile();
                    m_tilesCreated++;
                }
                else
                {
                    node = m_pool[m_pool.Count - 1];
                    m_pool.RemoveAt(m_pool.Count - 1);
                }
                node.x = x;
                node.y = y;
                node.onClosed = false;
                node.onOpen = false;

                m_master.Add(x + (y * m_size), node);

                return node;

            }
        }

        //Work backwards using the parent field to get the path
        private void ConstructPath(PathMapTile endNode, List<TilePoint> path)
        {
            while (endNode != null)
            {
                path.Add(new TilePoint(endNode.x, endNode.y));

                endNode = endNode.parent;
            }
        }

        /// <summary>
        /// Empties the open queue and returns every node to the pool. It must run before each
        /// search, because the keys and flags are reused.
        /// </summary>
        private void Clear()
        {
            while(!m_open.isEmpty())
            {
                m_open.pop();
            }

            foreach(PathMapTile info in m_master.Values)
            {
                m_pool.Add(info);
            }
            m_master.Clear();            
        }
        
        //Calculates the heuristic from the tile at x,y to the end point.
        private float GetHeuristic(int x, int y)
        {
            // Manhattan distance to the goal.
            return Math.Abs(x - m_endX) + Math.Abs(y - m_endY);

        }
    }
}
