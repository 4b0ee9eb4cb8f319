/*
 * Completes a quest condition as soon as the serialized fluid station raises its CreationStarted
 * event. The handler is subscribed while the trigger is enabled and removed when it is disabled.
 */
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Fluid Creation Started")]
    public class FluidCreationStartedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private FluidCreatingStation _fluidCreatingStation;
        
        public override void OnTriggerEnabled()
        {
            _fluidCreatingStation.CreationStarted += OnCreationStarted;
        }

        public override void OnTriggerDisabled()
        {
            _fluidCreatingStation.CreationStarted -= OnCreationStarted;
        }

        private void OnCreationStarted()
        {
            OnConditionMeet();
        }
    }
}
