/*
 * Shows a pause overlay by setting a CanvasGroup's alpha to 1 or 0 in response to
 * PauseChangedEvent from the gameplay event bus.
 */
using UnityEngine;
using Dalmelix.Managers;

namespace Dalmelix.UI
{
    public class PauseIndicator : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        private void OnEnable()
        {
            // Starts invisible on every enable; if no event bus is available, the overlay simply
            // stays hidden.
            _canvasGroup.alpha = 0f;

            if (GameplayManager.TryGetManager(out IEventBus eventBus))
                eventBus.Register<PauseChangedEvent>(OnPauseChanged);
        }

        private void OnDisable()
        {
            if (GameplayManager.TryGetManager(out IEventBus eventBus))
                eventBus.Unregister<PauseChangedEvent>(OnPauseChanged);
        }

        private void OnPauseChanged(PauseChangedEvent ctx)
        {
            if (ctx.Paused)
                _canvasGroup.alpha = 1f;
            else
                _canvasGroup.alpha = 0f;
        }

        private void Reset()
        {
            // Editor Reset hook that fills the reference from a CanvasGroup on the same object.
            _canvasGroup = GetComponent(typeof(CanvasGroup)) as CanvasGroup;
        }
    }
}
