using System.Collections.Generic;

namespace Branevia.DataStructures
{
    /// <summary>
    /// Multimap: each key holds a list, created empty on first Get.
    /// </summary>
    public class ListDictionary<TKey, TValue> : AutoDictionary<TKey, List<TValue>>
    {
    }
}
