/*
 * Runs the end-of-story sequence as one coroutine, shown step by step and each step awaited in
 * turn. The steps are a readable panel, this event's dialogue, a timed info message, and the
 * in-game credits. Each step is awaited through a local flag that its callback or event handler
 * sets, and WaitUntil polls that flag every frame. Escape, input and UI contexts are pushed at the
 * start and popped only after the final fade-out. Any cached radios are then resumed before
 * Completed is raised.
 */
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Quests.Speeches;
using Dalmelix.UI;
using Dalmelix.UI.Settings;
using PolymindGames;
using PolymindGames.InputSystem;
using PolymindGames.UISystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

namespace Dalmelix.Managers.GameplayEvents
{
    public class CompleteStoryGameplayEvent : MonoBehaviour, IGameplayEvent
    {
        [field: SerializeField]
        public UniqueIdentifierSO Identifier { get; private set; }

        [SerializeField]
        private InputContextGroup _inputContext;
        [SerializeField]
        private UIContextGroup _uiContext;
        [SerializeField]
        private ReadableConfig _readableConfig;
        [SerializeField]
        private DialogueSO _dialogue;
        
        [SerializeField]
        private float _messageFadeDuration;
        [SerializeField]
        private float _messageDisplayDuration;
        [SerializeField]
        private LocalizedString _infoMessage;
        
        [SerializeField]
        private UnityEvent _completed;
        public UnityEvent Completed => _completed;
        
        public Coroutine Play() => StartCoroutine(ShowCreditsEnumerator());
        
        private IEnumerator ShowCreditsEnumerator()
        {
            // The escape callback is pushed first so that escape presses during the whole sequence
            // reach EscapeCallbackLocker.
            InputManager.PushEscapeCallback(EscapeCallbackLocker);
            InputManager.PushContext(_inputContext);
            PlayerUIManager.PushContext(_uiContext);

            // The 0.25 s wait below matches this fade duration, so the readable panel appears
            // after the background has faded in.
            BackgroundFadeUI.FadeIn(.25f);

            yield return new WaitForSeconds(.25f);
            
            bool readableCompleted = false;
            
            // The lambda writes to the local captured by the WaitUntil below, so the coroutine
            // resumes on the first frame after the panel reports completion.
            ReadablePanelUI.Show(_readableConfig, () => readableCompleted = true);
            yield return new WaitUntil(() => readableCompleted);
            
            yield return new WaitForSeconds(1f);
            
            // If no dialogues manager is registered, the dialogue step is skipped entirely and the
            // sequence goes straight to the message.
            if (GameplayManager.TryGetManager(out IDialoguesManager dialoguesManager))
            {
                bool dialogueCompleted = false;
                
                // Only completion of this event's own dialogue ends the wait; the handler is
                // removed once the wait ends.
                void HandleDialogueCompleted(DialogueSO dialogue)
                {
                    if (dialogue == _dialogue) 
                        dialogueCompleted = true;
                }
                
                // The handler is subscribed before Show, so the completion is seen even if it is
                // reported during the Show call itself.
                dialoguesManager.OnDialogueCompleted += HandleDialogueCompleted;
                
                dialoguesManager.Show(_dialogue);
                yield return new WaitUntil(() => dialogueCompleted);
                dialoguesManager.OnDialogueCompleted -= HandleDialogueCompleted;
            }
            
            yield return new WaitForSeconds(1f);
            
            bool messagedCompleted = false;
            
            // The message's own fade and display durations decide how long this step lasts. The
            // coroutine only resumes on the completion callback.
            TextDisplayUI.Show(_messageFadeDuration, _messageDisplayDuration, _infoMessage, () => messagedCompleted = true);
            yield return new WaitUntil(() => messagedCompleted);
            
            if (PlayerUIManager.TryGetPanel(out InGameCreditsUI creditsUI))
            {
                bool creditsCompleted = false;
                
                // Credits run only if the UI manager can supply an InGameCreditsUI panel. The step
                // ends when the panel raises Hidden.
                creditsUI.Show(new CreditsConfig(true, false, false));

                void HandleCreditsHidden() => creditsCompleted = true;

                creditsUI.Hidden += HandleCreditsHidden;
                yield return new WaitUntil(() => creditsCompleted);
                creditsUI.Hidden -= HandleCreditsHidden;
            }
            
            BackgroundFadeUI.FadeOut(.25f);
            
            // 0.3 s is slightly longer than the 0.25 s fade-out, so the fade finishes before input
            // and UI are handed back.
            yield return new WaitForSeconds(.3f);
            
            InputManager.PopContext(_inputContext);
            InputManager.PopEscapeCallback(EscapeCallbackLocker);
            PlayerUIManager.PopContext(_uiContext);

            // Radios are resumed after the contexts are popped, just before listeners of Completed
            // run.
            RestoreAllRadios();
            
            Completed?.Invoke();
        }
        
        /// <summary>
        /// Maps each radio to a flag saying whether it should be resumed. RestoreAllRadios empties
        /// it, so each cached state is used once.
        /// </summary>
        private readonly Dictionary<Radio, bool> _cachedRadioStates = new();
        
        /// <summary>
        /// Calls Play only on radios cached with true, then clears the cache, so a second call does
        /// nothing until the cache is filled again.
        /// </summary>
        private void RestoreAllRadios()
        {
            foreach (var kvp in _cachedRadioStates)
            {
                if (kvp.Value)
                {
                    kvp.Key.Play();
                }
            }
            _cachedRadioStates.Clear();
        }

        /// <summary>
        /// When run, it only calls PushEscapeCallback with itself again, so escape presses during
        /// the sequence trigger nothing else from this class.
        /// </summary>
        private void EscapeCallbackLocker() => InputManager.PushEscapeCallback(EscapeCallbackLocker);
    }
}
