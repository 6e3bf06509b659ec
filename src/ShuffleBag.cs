using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Random draws without repetition: every item comes out once, in random order, before the bag
/// refills for the next round. Empty bags give the default value.
/// </summary>
public class ShuffleBag<T>
{
    private readonly List<T> _items;
    // Items before this index have not been drawn in the current round.
    private int _remaining;

    public ShuffleBag(IEnumerable<T> items)
    {
        _items = new List<T>(items);
        _remaining = _items.Count;
    }

    public T Next()
    {
        if (_items.Count == 0)
            return default(T);
        if (_remaining == 0)
            _remaining = _items.Count;

        int index = Random.Range(0, _remaining--);
        T item = _items[index];
        _items[index] = _items[_remaining];
        _items[_remaining] = item;
        return item;
    }

    /// <summary>
    /// Takes the item out of this and every later round.
    /// </summary>
    public void Remove(T item)
    {
        int index = _items.IndexOf(item);
        if (index < 0)
            return;
        if (index < _remaining)
            _remaining--;
        _items.RemoveAt(index);
    }
}
