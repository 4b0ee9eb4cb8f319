/*
 * Maps keys to values through a serialized list of source/value pairs, falling back to a default
 * when no pair matches. Lookup goes through the overridable Equals, so subclasses can change how
 * keys are compared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class ValueSource<TEqual, NReturn>
    {
        [System.Serializable]
        private class Slot<T, N>
        {
            public T Source;
            public N Value;
        }

        [SerializeField]
        private NReturn _default;
        
        [SerializeField]
        private List<Slot<TEqual,NReturn>> _values = new List<Slot<TEqual, NReturn>>();

        public NReturn Default => _default;

        public NReturn Find(TEqual source)
        {
            // Scans the list in order, so the first matching slot wins when keys repeat.
            var found = _values.Find(x => Equals(source, x.Source));
            if (found == null)
                return _default;
            return found.Value;
        }

        public bool TryFind(TEqual source,out NReturn result)
        {
            result = Find(source);
            // Success means only that the returned value is non-null, so a non-null default gives
            // true even when no slot matched.
            return result != null;
        }

        public virtual bool Equals(TEqual source, TEqual target)
        {
            return source.Equals(target);
        }
    }
}
