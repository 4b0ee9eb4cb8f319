/*
 * Collects every T on a GameObject and its children, then indexes them by interface so a component
 * can be fetched by interface type. The constructor builds the index once, and the lookup methods
 * only read it afterwards. For each interface, the first component found keeps the slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix
{
    public partial class ComponentsCache<T>
    {
        public List<T> Components { get; } = new();

        /// <summary>
        /// Stays null until a matching interface is found, so every lookup checks for null first
        /// and treats an empty cache as a miss.
        /// </summary>
        private Dictionary<Type, T> m_Cache;
        
        #region Public Methods

        public ComponentsCache(GameObject root) => SetupCache(root);

        public bool TryGetComponent<TType>(out TType module) where TType : class, T
        {
            // Keys are interface types, so the lookup matches only when TType is one of those
            // interfaces exactly, not a concrete class or a base interface.
            if (m_Cache != null && m_Cache.TryGetValue(typeof(TType), out var value))
            {
                module = (TType)value;
                return true;
            }
        
            module = null;
            return false;
        }
        
        public void GetComponent<TType>(out TType module) where TType : class, T
        {
            if (m_Cache != null && m_Cache.TryGetValue(typeof(TType), out var value))
                module = (TType)value;
            else
                module = null;
        }
        
        public TType GetComponent<TType>() where TType : class, T
        {
            if (m_Cache != null && m_Cache.TryGetValue(typeof(TType), out var value))
                return (TType)value;

            return null;
        }

        public List<TType> GetComponents<TType>()
        {
            var components = new List<TType>();
            GetComponents(ref components);
            return components;
        }
        
        #endregion
        
        #region Private Methods
        
        private void SetupCache(GameObject root)
        {
            root.GetComponentsInChildren(Components);

            // Setup cache
            for (var i = 0; i < Components.Count; i++)
            {
                var component = Components[i];

                foreach (var iface in component.GetType().GetInterfaces())
                {
                    // Only interfaces that themselves inherit an interface whose name equals T's
                    // name are cached; T itself and unrelated interfaces are skipped.
                    if (iface.GetInterface(typeof(T).Name) == null)
                        continue;
                    
                    m_Cache ??= new Dictionary<Type, T>();

                    // Duplicates are ignored, so if two components implement IFoo, the one listed
                    // first in Components wins.
                    if (!m_Cache.ContainsKey(iface))
                        m_Cache.Add(iface, component);
                }
            }
        }
        
        #endregion
    }
}
