using System.Collections.Generic;

/// <summary>
/// Pool of reusable items, sized up front.
/// </summary>
public class ResettablePool<T>
{
    private readonly List<T> _items;

    public ResettablePool(int capacity)
    {
        _items = new List<T>(capacity);
    }
}
