/*
 * Completes the quest condition based on a list of tool interactables. Each interaction from any
 * of them re-checks the whole list. The check is either any or all, and each tool counts as valid
 * once it has been used or once it is depleted, depending on the mode.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/On Tool Interactable Used")]
    public class OnToolInteractableUsedConditionTrigger : BaseQuestConditionTrigger
    {
        /// <summary>
        /// Interacted checks WasUsed on each tool, while Used checks IsDepleted.
        /// </summary>
        private enum Mode
        {
            Interacted, // Simple Interaction
            Used  // Deplete Interaction
        }
        
        private enum AmountMode
        {
            All,
            Any
        }
        
        [SerializeField] private Mode _mode;
        [SerializeField] private AmountMode _amount;
        [SerializeField] private List<SimpleToolInteractable> _interactables = new();

        public override void OnTriggerEnabled()
        {
            foreach (var interactable in _interactables)
                interactable.onInteracted.AddListener(OnInteracted);
        }

        public override void OnTriggerDisabled()
        {
            foreach (var interactable in _interactables)
                interactable.onInteracted.RemoveListener(OnInteracted);
        }

        /// <summary>
        /// The tool that fired is not used for the decision. Every tool in the list is inspected
        /// again.
        /// </summary>
        void OnInteracted()
        {
            switch (_amount)
            {
                case AmountMode.Any:
                {
                    if (!IsAnyValid())
                        return;
                    break;
                }
                case AmountMode.All:
                {
                    if (!AreAllValid())
                        return;
                    break;
                }
            }
            
            OnConditionMeet();
        }

        /// <summary>
        /// Returns at the first valid tool. For example, in Used mode with tools A (depleted) and B
        /// (not depleted), this returns true on A.
        /// </summary>
        bool IsAnyValid()
        {
            foreach (var interactable in _interactables)
            {
                switch (_mode)
                {
                    case Mode.Interacted:
                        if (interactable.WasUsed)
                            return true;
                        break;
                    case Mode.Used:
                        if (interactable.IsDepleted)
                            return true;
                        break;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns false at the first invalid tool. An empty list returns true, but with no tools
        /// no listener exists to call this.
        /// </summary>
        bool AreAllValid()
        {
            foreach (var interactable in _interactables)
            {
                switch (_mode)
                {
                    case Mode.Interacted:
                        if (!interactable.WasUsed)
                            return false;
                        break;
                    case Mode.Used:
                        if (!interactable.IsDepleted)
                            return false;
                        break;
                }
            }
            
            return true;
        }
    }
}
