/*
 * Completes the condition when fresh paint coverage on the assigned sign reaches the serialized
 * amount. The check runs each time the sign reports a paint change.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Interactable Sign Painted")]
    public class InteractableSignPaintedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private InteractableSign _sign;
        /// <summary>
        /// Compared with FreshPaintCoverage using &gt;=, so a coverage of exactly 0.5 already meets
        /// the default.
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float _amount = 0.5f;
        
        public override void OnTriggerEnabled()
        {
            _sign.PaintChanged.AddListener(OnSignPaintChanged);
        }

        public override void OnTriggerDisabled()
        {
            _sign.PaintChanged.RemoveListener(OnSignPaintChanged);
        }

        private void OnSignPaintChanged()
        {
            if (_sign.FreshPaintCoverage >= _amount)
            {
                OnConditionMeet();
            }
        }
    }
}
