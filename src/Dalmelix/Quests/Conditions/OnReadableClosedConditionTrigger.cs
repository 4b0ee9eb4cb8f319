/*
 * Meets the quest condition when the assigned readable raises ReadingFinished. The event is wired
 * straight to OnConditionMeet while the trigger is enabled.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/On Readable Closed")]
    public class OnReadableClosedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField] private ReadingInteractable _readable;
        
        public override void OnTriggerEnabled()
        {
            // A missing readable leaves nothing subscribed, so the condition can never be met.
            if (_readable != null)
                _readable.ReadingFinished += OnConditionMeet;
        }

        public override void OnTriggerDisabled()
        {
            if (_readable != null)
                _readable.ReadingFinished -= OnConditionMeet;
        }
    }
}
