/*
 * Keeps PathMapTile entries in a list that is fully re-sorted with PathMapTile.Sorter after every
 * push and pop. Index 0 therefore holds whichever tile that comparer ranks first, and pop returns
 * it, or null when the queue is empty.
 */
using System;
using System.Collections.Generic;

namespace FensaLio
{
    internal class AStarQueue
    {
        private List<PathMapTile> m_heap = new List<PathMapTile>();

        public PathMapTile pop()
        {
            if (m_heap.Count == 0)
            { return null; }

            PathMapTile r = m_heap[0];
            // The tail element fills slot 0 so the removal happens at the end of the list; the
            // sort that follows restores the order.
            m_heap[0] = m_heap[m_heap.Count - 1];
            m_heap.RemoveAt(m_heap.Count - 1);
            m_heap.Sort(new PathMapTile.Sorter());
            return r;
        }

        public void push(PathMapTile tile)
        {
            m_heap.Add(tile);
            m_heap.Sort(new PathMapTile.Sorter());
        }

        public void update(PathMapTile element)
        {
            foreach (PathMapTile test in m_heap)
            {
                if (test.x == element.x && test.y == element.y)
                {
                    return;
                }
            }
        }

        public bool isEmpty()
        { return m_heap.Count == 0; }
    }
}
