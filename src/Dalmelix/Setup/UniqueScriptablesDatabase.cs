/*
 * Keeps a serialized list of unique scriptables and answers lookups over its non-null entries. It
 * finds entries by type through OfType, by predicate, or by id through a dictionary built lazily
 * on the first TryGet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalmelix.Setup
{
    /// <summary>
    /// Every unique scriptable of the game, looked up by type or by unique id.
    /// </summary>
    [Serializable]
    public class UniqueScriptablesDatabase
    {
        [SerializeField] private List<UniqueScriptableObject> _scriptables = new List<UniqueScriptableObject>();

        private Dictionary<string, UniqueScriptableObject> _byId;

        public IEnumerable<UniqueScriptableObject> All => _scriptables.Where(x => x != null);

        public IEnumerable<T> GetAll<T>() => All.OfType<T>();

        /// <summary>
        /// Null when no scriptable has the id or it is not a T.
        /// </summary>
        public T Get<T>(string id) where T : class
        {
            TryGet(id, out T value);
            return value;
        }

        public bool TryGet<T>(string id, out T value) where T : class
        {
            value = null;

            if (string.IsNullOrEmpty(id))
                return false;

            // The map is built only while it is missing or empty, so entries added to the list
            // after a successful build are not found by id.
            if (_byId == null || _byId.Count == 0)
            {
                _byId = new Dictionary<string, UniqueScriptableObject>();

                // TryAdd keeps the first scriptable for an id. A later duplicate stays reachable
                // only through All and the predicate methods.
                foreach (UniqueScriptableObject scriptable in All)
                    _byId.TryAdd(scriptable.UniqueID.Identifier, scriptable);
            }

            // The as cast turns an entry of another type into null, so TryGet then reports false.
            value = _byId.TryGetValue(id, out UniqueScriptableObject found) ? found as T : null;
            return value != null;
        }

        public UniqueScriptableObject Find(Predicate<UniqueScriptableObject> match) => All.FirstOrDefault(x => match(x));

        public IEnumerable<UniqueScriptableObject> FindAll(Predicate<UniqueScriptableObject> match) => All.Where(x => match(x));
    }
}
