/*
 * Looks up the event whose identifier matches, announces its start on the event bus, plays it, and
 * announces its end when its Completed event fires. The list is filled at Setup and refilled on
 * demand while empty. The bus is looked up only at Setup, so without it events still play but
 * nothing is announced.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    /// <summary>
    /// Plays gameplay events by their identifier asset. The events are the IGameplayEvent
    /// components under this object, or anywhere in the scene when none is found there.
    /// </summary>
    public class GameplayEventsManager : MonoBehaviour, IGameplayEventsManager
    {
        private readonly List<IGameplayEvent> _events = new List<IGameplayEvent>();
        private IEventBus _eventBus;

        public void Setup()
        {
            GameplayManager.TryGetManager(out _eventBus);
            CollectEvents();
        }

        public void Invoke(UniqueIdentifierSO eventID)
        {
            if (eventID == null)
                return;

            if (_events.Count == 0)
                CollectEvents();

            // Matches the identifier asset by reference; if several events share one, the first
            // collected wins.
            IGameplayEvent gameplayEvent = _events.Find(x => x.Identifier == eventID);

            if (gameplayEvent == null)
            {
                Debug.LogWarning($"Gameplay event {eventID.name} not found");
                return;
            }

            // Declared before assignment so the lambda can remove itself, which makes each Invoke
            // announce one finish. An event with no Completed event never announces its end.
            UnityAction onCompleted = null;
            onCompleted = () =>
            {
                gameplayEvent.Completed?.RemoveListener(onCompleted);
                _eventBus?.Rise(new GameplayEventTriggeredEvent(gameplayEvent, false));
            };
            gameplayEvent.Completed?.AddListener(onCompleted);

            _eventBus?.Rise(new GameplayEventTriggeredEvent(gameplayEvent, true));
            gameplayEvent.Play();
        }

        private void CollectEvents()
        {
            _events.Clear();
            // Inactive children count too; the scene-wide search below runs only when none are
            // found.
            _events.AddRange(GetComponentsInChildren<IGameplayEvent>(true));

            if (_events.Count > 0)
                return;

            foreach (MonoBehaviour behaviour in FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (behaviour is IGameplayEvent gameplayEvent)
                    _events.Add(gameplayEvent);
            }
        }
    }
}
