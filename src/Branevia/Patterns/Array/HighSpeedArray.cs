using System;

namespace Branevia.Patterns.Array
{
    /// <summary>
    /// Growable array for update loops. Removal moves the last item into the freed slot, so it is
    /// O(1) but does not keep the order.
    /// </summary>
    public class HighSpeedArray<T>
    {
        private T[] _items;

        public HighSpeedArray(int capacity)
        {
            _items = new T[Math.Max(1, capacity)];
        }

        public int Count { get; private set; }

        public T this[int index] { get { return _items[index]; } }

        public void Add(T item)
        {
            if (Count == _items.Length)
                System.Array.Resize(ref _items, _items.Length * 2);
            _items[Count++] = item;
        }

        public void Clear()
        {
            System.Array.Clear(_items, 0, Count);
            Count = 0;
        }

        public void RemoveAtSwapBack(int index)
        {
            _items[index] = _items[--Count];
            _items[Count] = default(T);
        }

        /// <summary>
        /// Removes the first equal item; false when there is none.
        /// </summary>
        public bool RemoveSwapBack(T item)
        {
            int index = System.Array.IndexOf(_items, item, 0, Count);
            if (index < 0)
                return false;
            RemoveAtSwapBack(index);
            return true;
        }

        public void RemoveAllSwapBack(Predicate<T> match)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (match(_items[i]))
                    RemoveAtSwapBack(i);
            }
        }
    }
}
