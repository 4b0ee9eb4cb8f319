/*
 * SerializeReference lets the list mix different ISalary implementations. Setup, Apply and
 * OnValidate forward to each entry in list order, skipping empty slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Jobs
{
    /// <summary>
    /// The rewards of a job or quest: an inspector list of salaries that are set up, validated and
    /// applied together.
    /// </summary>
    [Serializable]
    public class SalaryData
    {
        [SerializeReference] private List<ISalary> _items = new();

        public IEnumerable<ISalary> Items => _items;

        public void Setup()
        {
            foreach (var item in _items)
                item?.Setup();
        }

        public void Apply(Dictionary<string, object> data)
        {
            foreach (var item in _items)
                item?.Apply(data);
        }

        public void OnValidate(ScriptableObject root)
        {
            foreach (var item in _items)
                item?.OnValidate(root);
        }

        public bool TryGet<T>(out T salary) where T : class, ISalary
        {
            salary = Get<T>();
            return salary != null;
        }

        /// <summary>
        /// Returns the first entry assignable to T in list order, so a later salary of the same
        /// type is never returned; null when none match.
        /// </summary>
        public T Get<T>() where T : class, ISalary
        {
            foreach (var item in _items)
            {
                if (item is T typed)
                    return typed;
            }

            return null;
        }
    }
}
