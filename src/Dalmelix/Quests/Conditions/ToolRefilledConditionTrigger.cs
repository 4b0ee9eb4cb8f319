/*
 * Quest condition met when the local player refills a held tool whose content is the configured
 * resource item. While the trigger is enabled it follows the player's holding module. Grabbing a
 * matching IRefillableTool subscribes to its Refilled event, dropping it unsubscribes, and a
 * refill raised while subscribed meets the condition.
 */
using Dalmelix.Interactables;
using Dalmelix.Player;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Tool Refilled")]
    public class ToolRefilledConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField, ScriptableSelector]
        private ItemDefinition _refillResource;
        
        private IHoldingModule _holdingModule;
        private IRefillableTool _tool;

        public override void OnTriggerEnabled()
        {
            // If the local player has no holding module, nothing is subscribed and the condition
            // cannot be met.
            if (PolymindGames.Player.LocalPlayer.TryGetModule(out _holdingModule))
            {
                _holdingModule.OnGrab += OnHoldableGrab;
                _holdingModule.OnDrop += OnHoldableDrop;

                // An item already in hand when the trigger is enabled is handled as if it had just
                // been grabbed.
                if (_holdingModule.IsHolding)
                    OnHoldableGrab(_holdingModule.Holding);
            }
        }

        public override void OnTriggerDisabled()
        {
            if (_holdingModule != null)
            {
                _holdingModule.OnGrab -= OnHoldableGrab;
                _holdingModule.OnDrop -= OnHoldableDrop;
            }

            if (_tool != null)
            {
                _tool.Refilled -= OnToolRefilled;
            }
            
            _tool = null;
            _holdingModule = null;
        }
        
        private void OnHoldableGrab(IHoldable holdable)
        {
            if (holdable is IRefillableTool refillable)
            {
                // The content definition is compared at grab time only; a held tool whose content
                // changes later is not re-checked.
                if (refillable.Content.Def == _refillResource)
                {
                    _tool = refillable;
                    _tool.Refilled += OnToolRefilled;
                }
            }
        }
        
        private void OnHoldableDrop()
        {
            if (_tool != null)
            {
                _tool.Refilled -= OnToolRefilled;
            }
            
            _tool = null;
        }

        private void OnToolRefilled()
        {
            OnConditionMeet();
        }
    }
}
