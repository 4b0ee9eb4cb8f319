/*
 * Typed event bus: handlers register and unregister per type T, and Rise publishes a value of that
 * type.
 */
using System;
using UnityEngine;

namespace Dalmelix.Managers
{
    public interface IEventBus : IGameplayManager
    {
        void Register<T>(Action<T> ctx);
        void Unregister<T>(Action<T> ctx);
        void Rise<T>(T eventData);
    }
}
