/*
 * Completes the condition when the local player drops what they are holding, or one frame after
 * enabling if their hands are already empty.
 */
using Dalmelix.Player;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Item dropped")]
    public class ItemDroppedConditionTrigger : BaseQuestConditionTrigger
    {
        // States.
        private IHoldingModule _holdingModule;

        public override void OnTriggerEnabled()
        {
            PolymindGames.Player.LocalPlayer.GetModule(out _holdingModule);
            _holdingModule.OnDrop += OnItemDrop;
            
            this.InvokeNextFrame(CheckForHoldingItem);
        }

        public override void OnTriggerDisabled()
        {
            if (_holdingModule != null)
                _holdingModule.OnDrop -= OnItemDrop;
            
            _holdingModule = null;
        }

        private void CheckForHoldingItem()
        {
            // The null check covers a trigger that was disabled before the deferred check ran.
            if (_holdingModule != null && !_holdingModule.IsHolding)
            {
                OnConditionMeet();
            }
        }

        /// <summary>
        /// Any drop event counts, whatever item was dropped.
        /// </summary>
        private void OnItemDrop()
        {
            OnConditionMeet();
        }
    }
}
