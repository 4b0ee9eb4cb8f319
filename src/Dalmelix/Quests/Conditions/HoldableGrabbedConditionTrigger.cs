/*
 * Completes the condition when any listed holdable starts being held, and marks the list as quest
 * items while enabled. A check one frame after enabling also meets the condition if one of them is
 * already equipped, since no StartHolding event would arrive for it.
 */
using System.Collections.Generic;
using Dalmelix.Player;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Holdable Grabbed")]
    public class HoldableGrabbedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField]
        private List<Holdable> m_Holdables = new List<Holdable>();
        private readonly List<IQuestItem> _questItems = new();

        public override void OnTriggerEnabled()
        {
            foreach (var holdable in m_Holdables)
            {
                holdable.StartHolding += OnStartHolding;
            }
                
            MarkAsQuestItem(m_Holdables);
            this.InvokeNextFrame(ValidateCondition);
        }

        public override void OnTriggerDisabled()
        {
            foreach (var holdable in m_Holdables)
            {
                holdable.StartHolding -= OnStartHolding;
            }
            
            ClearMarkedItems();
        }

        private void ValidateCondition()
        {
            foreach (var item in m_Holdables)
            {
                // The implicit bool check skips entries that are missing or destroyed.
                if (item && item.IsEquipped)
                {
                    OnConditionMeet();
                    return;
                }
            }
        }

        private void OnStartHolding()
        {
            OnConditionMeet();
        }
    }
}
