using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Gameplay event bus: handlers are kept per event type. Usable from any Awake, before the
    /// managers are set up.
    /// </summary>
    public class EventBus : MonoBehaviour, IEventBus
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Setup()
        {
        }

        public void Register<T>(Action<T> ctx)
        {
            if (ctx == null)
                return;

            if (!_handlers.TryGetValue(typeof(T), out List<Delegate> list))
            {
                list = new List<Delegate>();
                _handlers.Add(typeof(T), list);
            }

            list.Add(ctx);
        }

        /// <summary>
        /// Matches by delegate equality, so a new delegate made from the same method group removes
        /// the registered one.
        /// </summary>
        public void Unregister<T>(Action<T> ctx)
        {
            if (ctx != null && _handlers.TryGetValue(typeof(T), out List<Delegate> list))
                list.Remove(ctx);
        }

        /// <summary>
        /// Runs over a copy, so handlers may unregister while the event is raised.
        /// </summary>
        public void Rise<T>(T eventData)
        {
            if (!_handlers.TryGetValue(typeof(T), out List<Delegate> list) || list.Count == 0)
                return;

            foreach (Delegate handler in list.ToArray())
            {
                ((Action<T>)handler).Invoke(eventData);
            }
        }

        private void OnDestroy()
        {
            _handlers.Clear();
        }
    }
}
