/*
 * Meets the quest condition when a SlurPlayedEvent arrives on the gameplay event bus. The handler
 * is registered while the trigger is enabled.
 */
using Dalmelix.Managers;

namespace Dalmelix.Quests.Conditions
{
    [UnityEngine.AddComponentMenu("Quest Conditions/Player Slurred")]
    public class PlayerSlurredConditionTrigger : BaseQuestConditionTrigger
    {
        private IEventBus _eventBus;
        
        public override void OnTriggerEnabled()
        {
            GameplayManager.GetManager(out _eventBus);
            _eventBus.Register<SlurPlayedEvent>(OnSlurred);
        }

        public override void OnTriggerDisabled()
        {
            // The null-conditional makes disabling before any enable a no-op.
            _eventBus?.Unregister<SlurPlayedEvent>(OnSlurred);
        }

        void OnSlurred(SlurPlayedEvent ctx) => OnConditionMeet();
    }
}
