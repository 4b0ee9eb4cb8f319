/*
 * Keeps pairs ordered by descending priority as they are added, so enumeration needs no sorting
 * and works on a copy taken when it starts.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELRALIX.Utility
{
    /// <summary>
    /// Items enumerated from the highest priority down; equal priorities keep the order they
    /// were added in.
    /// </summary>
    public class PriorityList<T> : IEnumerable<T>
    {
        private readonly List<KeyValuePair<int, T>> _items = new List<KeyValuePair<int, T>>();

        public void Add(int priority, T item)
        {
            // Inserts before the first entry of strictly lower priority, e.g. adding 5 to
            // priorities [7, 5, 3] puts it after the existing 5.
            int index = _items.FindIndex(x => x.Key < priority);
            _items.Insert(index < 0 ? _items.Count : index, new KeyValuePair<int, T>(priority, item));
        }

        public bool Remove(T item)
        {
            // Only the first match is removed, so a duplicate item needs one call per entry.
            int index = _items.FindIndex(x => EqualityComparer<T>.Default.Equals(x.Value, item));

            if (index < 0)
                return false;

            _items.RemoveAt(index);
            return true;
        }

        public bool Contains(T item) => _items.Exists(x => EqualityComparer<T>.Default.Equals(x.Value, item));

        public IEnumerator<T> GetEnumerator()
        {
            // The copy lets callers add or remove items inside a loop over the list without
            // breaking the enumeration.
            foreach (KeyValuePair<int, T> pair in _items.ToArray())
                yield return pair.Value;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
