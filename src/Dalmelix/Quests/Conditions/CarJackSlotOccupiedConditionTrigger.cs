/*
 * Reports the condition the first time a car jack is mounted after setup. A jack mounted before
 * setup raises no event here, so it does not count. OnTriggerDisabled removes the subscription.
 */
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Jack Slot Occupied")]
    public class CarJackSlotOccupiedConditionTrigger : BaseCarConditionTrigger
    {
        private ICarJackModule m_JackModule;

        public override void OnTriggerDisabled()
        {
            if (m_JackModule != null)
            {
                m_JackModule.OnCarJackMounted -= OnCarJackMounted;
            }

            m_JackModule = null;
        }

        protected override void OnCarSetup()
        {
            m_JackModule = Car.GetModule<ICarJackModule>();
            m_JackModule.OnCarJackMounted += OnCarJackMounted;
        }

        private void OnCarJackMounted(CarJackToolSlot slot)
        {
            OnConditionMeet();
        }
    }
}
