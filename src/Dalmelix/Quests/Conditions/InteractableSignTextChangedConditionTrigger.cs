/*
 * Completes the condition when an edit of the assigned sign finishes with text that differs from
 * what the sign showed when the trigger was enabled.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Interactable Sign Edited")]
    public class InteractableSignTextChangedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private InteractableSign _sign;
        
        private string _originalText;

        public override void OnTriggerEnabled()
        {
            // A snapshot taken on enable. An edit that restores this exact text does not count,
            // and enabling again takes a new snapshot.
            _originalText = _sign.Text;
            _sign.EditionCompleted.AddListener(OnSignEditionCompleted);
        }

        public override void OnTriggerDisabled()
        {
            _sign.EditionCompleted.RemoveListener(OnSignEditionCompleted);
        }

        private void OnSignEditionCompleted()
        {
            if (_originalText != _sign.Text)
            {
                OnConditionMeet();
            }
        }
    }
}
