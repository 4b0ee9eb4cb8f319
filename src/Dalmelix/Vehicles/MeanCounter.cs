/*
 * Sums values of T at run time and reports their float mean, 0 before any value is added.
 */
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class MeanCounter<T>
    {
        // Fields
        private T _value;
        private int _count;

        public void Add(T value)
        {
            // The + resolves dynamically; e.g. adding 2 and 4 yields Mean 3.
            _value += (dynamic)value;
            _count++;
        }

        public void Add(params T[] values) { foreach (var value in values) Add(value); }

        // Properties
        public float Mean => _count != 0 ? (float)(dynamic)_value / _count : 0f;
    }
}
