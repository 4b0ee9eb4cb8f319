/*
 * Quest condition met when a holdable is inserted into one configured slot, or at once if the slot
 * is already occupied. The slot is quest-marked while the trigger is enabled.
 */
using Dalmelix.Vehicles;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Tool Slot Occupied")]
    public class ToolSlotOccupiedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private Interactables.HoldableSlot m_Slot;

        public override void OnTriggerEnabled()
        {
            m_Slot.HoldableInserted += OnToolInserted;

            if (m_Slot.IsOccupied)
                OnToolInserted();

            MarkAsQuestItem(m_Slot.gameObject);
        }

        public override void OnTriggerDisabled()
        {
            m_Slot.HoldableInserted -= OnToolInserted;
            ClearMarkedItems();
        }

        private void OnToolInserted()
        {
            OnConditionMeet();
        }
    }
}
