/*
 * Completes the quest condition when listed interactables are used. In Single mode any one
 * interaction is enough. In All mode each interactable must be used once. Each interactable gets
 * its own lambda handler, stored by interactable so it can be removed later. Ids of interactables
 * already used are kept in Interacted, and enabling skips those ids. Progress compares that set
 * with the array length.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using PolymindGames;
using UnityEngine;
using UnityEngine.Events;
using ES3Internal;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/On Interactable Interacted")]
    public class OnInteractionConditionTrigger : BaseQuestConditionTrigger
    {
        private enum Mode
        {
            Single,
            All
        }
        
        [SerializeField] private Mode _mode;
        [SerializeField] private ExtendedInteractable[] _interactables;
        
        /// <summary>
        /// A lambda can only be unsubscribed with the same delegate instance, so each handler is
        /// kept here against its interactable.
        /// </summary>
        private readonly Dictionary<ExtendedInteractable, UnityAction<ICharacter>> _registeredEvents = new();

        /// <summary>
        /// Holds the ES3 reference ids of interactables used in All mode. It is public and
        /// settable, and ids already present skip subscription on enable.
        /// </summary>
        public HashSet<long> Interacted { get; set; } = new();

        public override void OnTriggerEnabled()
        {
            _registeredEvents.Clear();
            
            foreach (var interactable in _interactables)
            {
                var id = ES3ReferenceMgrBase.Current.Get(interactable);
                if (!Interacted.Contains(id))
                {
                    // Capture the interactable locally to avoid closure issues
                    UnityAction<ICharacter> handler = character => OnInteracted(interactable, character);
                    interactable.Interacted += handler;
                    // Dictionary.Add throws on a repeated key, so each interactable must appear
                    // only once in _interactables.
                    _registeredEvents.Add(interactable, handler);
                }
            }
            
            MarkAsQuestItem(_interactables);
        }

        public override void OnTriggerDisabled()
        {
            foreach (var eventPair in _registeredEvents)
                eventPair.Key.Interacted -= eventPair.Value;
            
            ClearMarkedItems();
            
            _registeredEvents.Clear();
        }
        
        public override void UpdateStageProgress(ref StageProgress progress)
        {
            progress.Total += _interactables.Length;
            // Single mode never adds to Interacted. For example, in All mode with 3 interactables
            // and 1 used, progress is 1 of 3.
            progress.Completed += Interacted.Count;
        }

        private void OnInteracted(ExtendedInteractable interactable, ICharacter character)
        {
            // In Single mode, the first interaction from any interactable unhooks all of them and
            // meets the condition.
            if (_mode == Mode.Single)
            {
                foreach (var eventPair in _registeredEvents)
                    eventPair.Key.Interacted -= eventPair.Value;
                
                _registeredEvents.Clear();
        
                OnConditionMeet();
            }
            else
            { 
                Interacted.Add(ES3ReferenceMgrBase.Current.Get(interactable));

                if (_registeredEvents.ContainsKey(interactable))
                {
                    interactable.Interacted -= _registeredEvents[interactable];
                    _registeredEvents.Remove(interactable);
                }
            
                RequestProgressUpdate();
                
                // The condition is met when no subscriptions remain. For example, with 3
                // interactables, the third distinct interaction brings the count to 0.
                if (_registeredEvents.Count == 0)
                    OnConditionMeet();
            }
        }
    }
}
