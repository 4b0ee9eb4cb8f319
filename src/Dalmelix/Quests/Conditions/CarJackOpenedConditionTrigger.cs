/*
 * Reports the condition when a car jack mounted on the car moves to a value approximately equal to
 * THRESHOLD (1). OnCarSetup subscribes to the jack module's mount and demount events and adopts a
 * jack that is already mounted. OnCarJackMounted then listens to that jack's Moved event, and
 * OnCarJackDemounted drops it when the same slot is demounted. OnTriggerDisabled removes every
 * subscription.
 */
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Jack Opened")]
    public class CarJackOpenedConditionTrigger : BaseCarConditionTrigger
    {
        private ICarJackModule m_JackModule;
        private CarJackToolSlot m_Slot;
        private CarJackTool m_CarJack;

        public override void OnTriggerDisabled()
        {
            if (m_JackModule != null)
            {
                m_JackModule.OnCarJackMounted -= OnCarJackMounted;
                m_JackModule.OnCarJackDemounted -= OnCarJackDemounted;
            }

            if (m_CarJack != null)
            {
                m_CarJack.Moved -= OnCarJackMoved;
            }

            m_Slot = null;
            m_CarJack = null;
            m_JackModule = null;
        }

        protected override void OnCarSetup()
        {
            m_JackModule = Car.GetModule<ICarJackModule>();
            m_JackModule.OnCarJackMounted += OnCarJackMounted;
            m_JackModule.OnCarJackDemounted += OnCarJackDemounted;

            // A jack mounted before setup raises no mount event, so it is adopted here.
            if (m_JackModule.IsCarJackMounted)
            {
                OnCarJackMounted(m_JackModule.MountedCarJackSlot);
            }
        }

        private void OnCarJackMounted(CarJackToolSlot slot)
        {
            m_Slot = slot;
            m_CarJack = m_Slot.CarJack;
            m_CarJack.Moved += OnCarJackMoved;
        }

        private void OnCarJackDemounted(CarJackToolSlot slot)
        {
            // Demount events for other slots are ignored, so the tracked jack keeps its handler.
            if (m_Slot == slot)
            {
                if (m_CarJack != null)
                {
                    m_CarJack.Moved -= OnCarJackMoved;
                }

                m_CarJack = null;
                m_Slot = null;
            }
        }

        private void OnCarJackMoved(float previous, float current)
        {
            const float THRESHOLD = 1f;

            // Moves that leave the value unchanged are ignored; for example, previous 0.4 and
            // current 1 fires, while previous 1 and current 1 does not.
            if (Mathf.Approximately(previous, current))
            {
                return;
            }

            if (Mathf.Approximately(current, THRESHOLD))
            {
                OnConditionMeet();
            }
        }
    }

}
