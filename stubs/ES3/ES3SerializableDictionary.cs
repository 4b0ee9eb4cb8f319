// Stand-in for Easy Save 3's ES3Internal serializable dictionaries (save serializer): Dictionary kept as key/value lists for Unity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ES3Internal
{
    [Serializable]
    public abstract class ES3SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _Keys = new List<TKey>();
        [SerializeField] private List<TValue> _Values = new List<TValue>();

        protected abstract bool KeysAreEqual(TKey a, TKey b);

        protected abstract bool ValuesAreEqual(TValue a, TValue b);

        public void OnBeforeSerialize()
        {
            _Keys = new List<TKey>(Keys);
            _Values = new List<TValue>(Values);
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < Math.Min(_Keys.Count, _Values.Count); i++)
            {
                if (_Keys[i] != null)
                    this[_Keys[i]] = _Values[i];
            }
        }
    }

    [Serializable]
    public class ES3RefIdDictionary : ES3SerializableDictionary<UnityEngine.Object, long>
    {
        protected override bool KeysAreEqual(UnityEngine.Object a, UnityEngine.Object b) => a == b;

        protected override bool ValuesAreEqual(long a, long b) => a == b;
    }

    [Serializable]
    public class ES3IdRefDictionary : ES3SerializableDictionary<long, UnityEngine.Object>
    {
        protected override bool KeysAreEqual(long a, long b) => a == b;

        protected override bool ValuesAreEqual(UnityEngine.Object a, UnityEngine.Object b) => a == b;
    }
}
