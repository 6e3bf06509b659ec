using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.Patterns.ObjectPool
{
    /// <summary>
    /// Clones of Template under Parent, made as needed and kept: SetActiveCount shows the first n
    /// and hides the rest. Count is the number shown; the indexer and the enumerator reach every
    /// clone made.
    /// </summary>
    public class PoolableList<T> : IEnumerable<T> where T : Component
    {
        private readonly List<T> _items = new List<T>();

        public T Template { get; set; }
        public Transform Parent { get; set; }
        public int Count { get; private set; }

        public T this[int index] { get { return _items[index]; } }

        public void SetActiveCount(int count)
        {
            while (_items.Count < count)
                _items.Add(Object.Instantiate(Template, Parent));

            for (int i = 0; i < _items.Count; i++)
                _items[i].gameObject.SetActive(i < count);
            Count = count;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PoolableList : PoolableList<Component>
    {
    }
}
