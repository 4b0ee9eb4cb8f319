/*
 * Gameplay event identified by a UniqueIdentifierSO, started through Play as a Coroutine, with a
 * Completed UnityEvent.
 */
using Dalmelix.Jobs;
using Dalmelix.Quests;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    public interface IGameplayEvent
    {
        UniqueIdentifierSO Identifier { get; }

        UnityEvent Completed { get; }
        Coroutine Play();
    }
}
