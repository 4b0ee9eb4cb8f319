/*
 * Base for event sources. EnableListener and DisableListener flip IsEnabled and call the subclass
 * hooks only on an actual change, and subclasses call OnEventTriggered to raise Trigger.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Lockers
{
    public abstract class IEventListener : MonoBehaviour
    {
        public bool IsEnabled { get; private set; }
        public event UnityAction Trigger = default;

        /// <summary>
        /// Disabling the component runs the disable hook if the listener was enabled, so subclass
        /// subscriptions are released.
        /// </summary>
        private void OnDisable()
        {
            DisableListener();
        }
        
        public void EnableListener()
        {
            if (IsEnabled) return;
            IsEnabled = true;
            OnEnabled();
        }

        public void DisableListener()
        {
            if (!IsEnabled) return;
            IsEnabled = false;
            OnDisabled();
        }

        protected void OnEventTriggered()
        {
            Trigger?.Invoke();
        }
        
        public abstract void OnEnabled();
        public abstract void OnDisabled();
    }
}
