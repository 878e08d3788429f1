/*
 * A free-list of linked-list nodes, each holding a Point, so strokes reuse nodes instead of
 * allocating new ones.
 */
using System.Collections.Generic;

namespace BELREDOR.Draw02
{
    /// <summary>Reuses the list nodes of stroke points.</summary>
    public static class PointPools
    {
        private static readonly Queue<LinkedListNode<Point>> pool = new Queue<LinkedListNode<Point>>();

        public static LinkedListNode<Point> GetPointNode()
        {
            // A new node holds a fresh Point; a reused node keeps the field values from its last
            // use.
            return pool.Count > 0 ? pool.Dequeue() : new LinkedListNode<Point>(new Point());
        }

        public static void Enqueue(LinkedListNode<Point> node)
        {
            // A node still in a LinkedList must be removed before it is added to another list, or
            // the add throws.
            pool.Enqueue(node);
        }
    }
}
