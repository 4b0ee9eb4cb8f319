/*
 * Gameplay action that fires an inspector-configured UnityEvent, so scene listeners can be run as
 * an action.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class InvokeUnityEventAction : IGameplayAction
    {
        [SerializeField] private UnityEvent _event;

        public void Invoke()
        {
            _event?.Invoke();
        }
    }
}
