using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Core
{
    /// <summary>
    /// A dictionary that Unity can serialize: its entries are kept as parallel key and value lists,
    /// and the lookup is rebuilt from them after loading.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> _keys = new List<TKey>();
        [SerializeField]
        private List<TValue> _values = new List<TValue>();

        private Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public Dictionary<TKey, TValue>.ValueCollection Values
        {
            get { return _dictionary.Values; }
        }

        public void OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            _dictionary = new Dictionary<TKey, TValue>();
            for (int i = 0; i < _keys.Count && i < _values.Count; i++)
            {
                _dictionary[_keys[i]] = _values[i];
            }
        }
    }
}
