/*
 * Shows the readable panel for its config on interaction and invokes the serialized UnityEvent
 * when the panel reports that it has closed.
 */
using Dalmelix.UI;
using MELRALIX.Progress;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables
{
    public class ReadingInteractable : ExtendedInteractable
    {
        [SerializeField] private ReadableConfig _config;
        [SerializeField] private UnityEvent OnReadingFinished = new UnityEvent();
        
        /// <summary>
        /// Code subscribers are added to that same UnityEvent, so they run alongside listeners
        /// wired in the inspector.
        /// </summary>
        public event UnityAction ReadingFinished
        {
            add => OnReadingFinished.AddListener(value);
            remove => OnReadingFinished.RemoveListener(value);
        }

        protected override void OnInteracted(ICharacter character)
        {
            ReadablePanelUI.Show(_config, OnReadingPanelClosed);
        }

        private void OnReadingPanelClosed()
        {
            OnReadingFinished?.Invoke();
        }
    }
}
