/*
 * Holds a bounded first-in first-out window of items in a queue, enumerated from oldest to newest.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dalmelix.Debugging
{
    /// <summary>
    /// Keeps the last Capacity items added; adding at capacity drops the oldest.
    /// </summary>
    public class CapacityList<T> : IEnumerable<T>
    {
        private readonly Queue<T> _items;

        public int Capacity { get; }

        public CapacityList(int capacity)
        {
            Capacity = capacity;
            _items = new Queue<T>(capacity);
        }

        public void Add(T item)
        {
            // A capacity of zero or less keeps nothing, so every Add is ignored.
            if (Capacity <= 0)
                return;

            // With capacity 3 holding a, b, c, adding d dequeues a and leaves b, c, d.
            while (_items.Count >= Capacity)
                _items.Dequeue();

            _items.Enqueue(item);
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
