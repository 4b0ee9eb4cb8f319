using System;
using UnityEngine;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Global gameplay values by key, and the play time. Only the dictionary is saved, so the
    /// play time at the last save lives in it too; the time played since then is counted from the
    /// moment that value was last set or the scene started.
    /// </summary>
    public class GameplayDataManager : MonoBehaviour, IGameplayDataManager
    {
        [Serializable]
        public class SerializableDataDictionary : ES3Internal.ES3SerializableDictionary<string, object>
        {
            protected override bool KeysAreEqual(string a, string b)
            {
                return a == b;
            }

            protected override bool ValuesAreEqual(object a, object b)
            {
                return Equals(a, b);
            }
        }

        private const string LAST_SAVE_TIME_KEY = "last_save_time";

        private SerializableDataDictionary _globalVariables = new SerializableDataDictionary();
        private float _sessionStart;

        public float LastSaveTime
        {
            get => GetValue(LAST_SAVE_TIME_KEY, 0f);
            set
            {
                SetValue(LAST_SAVE_TIME_KEY, value);
                _sessionStart = Time.time;
            }
        }

        public float PlayTime => LastSaveTime + SecondsSinceLastSave;

        public float SecondsSinceLastSave => Mathf.Max(0f, Time.time - _sessionStart);

        private void Awake()
        {
            _sessionStart = Time.time;
        }

        public void Setup()
        {
            _sessionStart = Time.time;
        }

        /// <summary>
        /// A value stored as another numeric type (as after loading) is converted to T.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            if (key == null || !_globalVariables.TryGetValue(key, out object value) || value == null)
                return defaultValue;

            if (value is T typed)
                return typed;

            try
            {
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return target.IsEnum
                    ? (T)Enum.ToObject(target, value)
                    : (T)Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetValue<T>(string key, T value)
        {
            if (key == null)
                return;

            _globalVariables[key] = value;
        }
    }
}
