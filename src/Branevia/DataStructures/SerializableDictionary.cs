using System;
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.DataStructures
{
    /// <summary>
    /// Dictionary the engine can serialize: its pairs are kept in two parallel lists on save and
    /// read back from them on load.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _keys = new List<TKey>();
        [SerializeField] private List<TValue> _values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();
            foreach (var pair in this)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < _keys.Count && i < _values.Count; i++)
                this[_keys[i]] = _values[i];
        }
    }
}
