/*
 * Groups a list of IToggleAction entries that are driven as one. Because it implements
 * IToggleAction itself, it can sit inside another toggle list. Each call is forwarded to every
 * non-null entry in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dalmelix.Interactables
{
    /// <summary>
    /// An inspector list of toggle actions driven together.
    /// </summary>
    [Serializable]
    public class ToggleActionsCollection : IToggleAction
    {
        /// <summary>
        /// SerializeReference lets the inspector store different IToggleAction implementations in
        /// the same list.
        /// </summary>
        [SerializeReference] private List<IToggleAction> _actions = new();

        public void Initialize(GameObject parent)
        {
            // Null entries, such as empty inspector slots, are skipped in this and every other
            // forwarding call.
            foreach (var action in _actions)
                action?.Initialize(parent);
        }

        public void Set(bool enabled)
        {
            foreach (var action in _actions)
                action?.Set(enabled);
        }

        public void OnActivated()
        {
            foreach (var action in _actions)
                action?.OnActivated();
        }

        public void OnDeactivated()
        {
            foreach (var action in _actions)
                action?.OnDeactivated();
        }
    }
}
