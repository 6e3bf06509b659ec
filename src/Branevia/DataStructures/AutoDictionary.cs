using System.Collections.Generic;

namespace Branevia.DataStructures
{
    /// <summary>
    /// Dictionary whose Get creates, stores and returns a new value for a missing key.
    /// </summary>
    public class AutoDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : new()
    {
        public TValue Get(TKey key)
        {
            TValue value;
            if (!TryGetValue(key, out value))
            {
                value = new TValue();
                this[key] = value;
            }
            return value;
        }
    }
}
