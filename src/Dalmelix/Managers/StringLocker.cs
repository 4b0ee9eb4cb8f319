using System.Collections.Generic;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    /// <summary>
    /// A set of lock holders kept by a stable name, so the set can be saved and loaded. A unique
    /// scriptable locks by its id, another engine object by its name, a gameplay event by its
    /// identifier and a string as it is. Adding the same holder twice counts once.
    /// </summary>
    public class StringLocker
    {
        private readonly UnityAction _onLocked;
        private readonly UnityAction _onUnlocked;

        /// <summary>
        /// Setting the list replaces the holders without raising the callbacks.
        /// </summary>
        public List<string> Lockers { get; set; } = new List<string>();

        public bool IsLocked => Lockers.Count > 0;

        public StringLocker()
        {
        }

        public StringLocker(UnityAction onLocked, UnityAction onUnlocked)
        {
            _onLocked = onLocked;
            _onUnlocked = onUnlocked;
        }

        public void AddLocker(object locker)
        {
            string key = GetKey(locker);

            if (key == null || Lockers.Contains(key))
                return;

            Lockers.Add(key);

            if (Lockers.Count == 1)
                _onLocked?.Invoke();
        }

        public void RemoveLocker(object locker)
        {
            string key = GetKey(locker);

            if (key == null || !Lockers.Remove(key))
                return;

            if (Lockers.Count == 0)
                _onUnlocked?.Invoke();
        }

        public static string GetKey(object locker)
        {
            switch (locker)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case UniqueScriptableObject unique:
                    return unique.UniqueID.Identifier;
                case IGameplayEvent gameplayEvent when gameplayEvent.Identifier != null:
                    return gameplayEvent.Identifier.UniqueID.Identifier;
                case UnityEngine.Object obj:
                    return obj.name;
                default:
                    return locker.ToString();
            }
        }
    }
}
