using System.Collections.Generic;

namespace Branevia.DataStructures
{
    /// <summary>
    /// Double-ended queue: items go in at either end and come out at the front.
    /// </summary>
    public class Deque<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();

        public int Count { get { return _items.Count; } }

        public void AddToFront(T item)
        {
            _items.AddFirst(item);
        }

        public void AddToBack(T item)
        {
            _items.AddLast(item);
        }

        /// <summary>
        /// Throws when empty, like Queue.Dequeue.
        /// </summary>
        public T RemoveFromFront()
        {
            T item = _items.First.Value;
            _items.RemoveFirst();
            return item;
        }
    }
}
