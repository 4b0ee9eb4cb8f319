using System;
using System.Collections.Generic;

namespace MELRALIX.Utility
{
    /// <summary>
    /// Draws items at random, each in proportion to its weight; items weighing 0 or less are
    /// never drawn.
    /// </summary>
    public class WeightedCollectionRandomizer<T> : ICollectionRandomizer<T>, IDisposable where T : IWeight
    {
        private List<T> _items;
        private int _totalWeight;

        public WeightedCollectionRandomizer(List<T> items)
        {
            _items = items ?? new List<T>();

            foreach (T item in _items)
                _totalWeight += Math.Max(0, item.Weight);
        }

        /// <summary>
        /// The default value when nothing can be drawn.
        /// </summary>
        public T Next()
        {
            if (_totalWeight <= 0)
                return default;

            int roll = UnityEngine.Random.Range(0, _totalWeight);

            foreach (T item in _items)
            {
                roll -= Math.Max(0, item.Weight);

                if (roll < 0)
                    return item;
            }

            return default;
        }

        public void Dispose()
        {
            _items = null;
            _totalWeight = 0;
        }
    }
}
