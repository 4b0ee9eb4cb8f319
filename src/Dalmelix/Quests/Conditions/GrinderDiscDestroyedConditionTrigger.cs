/*
 * Completes the condition when the disc on a grinder the local player is holding gets destroyed.
 * The subscriptions form a chain. Grab events from the holding module find a GrinderTool, the
 * grinder's DiscAttached event tracks the current disc, and the disc's Destroyed event meets the
 * condition. Dropping or disabling removes the chain from the top down.
 */
using Dalmelix.Interactables;
using Dalmelix.Player;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Grinder Disc Destroyed")]
    public class GrinderDiscDestroyedConditionTrigger : BaseQuestConditionTrigger
    {
        // States.
        private IHoldingModule _holdingModule;
        private GrinderTool _grinder;
        private GrinderDisc _disc;
        
        public override void OnTriggerEnabled()
        {
            PolymindGames.Player.LocalPlayer.GetModule(out _holdingModule);
            _holdingModule.OnGrab += OnHoldableGrab;
            _holdingModule.OnDrop += OnHoldableDrop;

            // An item already in hand at enable time is handled as if it had just been grabbed.
            if (_holdingModule.IsHolding)
            {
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
            
            if (_grinder != null)
                _grinder.DiscAttached -= OnDiscAttached;
            
            if (_disc != null)
                _disc.Destroyed -= OnDiscDestroyed;
            
            _disc = null;
            _grinder = null;
            _holdingModule = null;
        }

        private void OnHoldableGrab(IHoldable holdable)
        {
            if (holdable is not GrinderTool grinder)
                return;
            
            _grinder = grinder;
            _grinder.DiscAttached += OnDiscAttached;

            // A disc fitted before the grab is picked up straight away.
            if (_grinder.HasDisc)
                OnDiscAttached();
        }

        private void OnDiscAttached()
        {
            // Moves the subscription to the new disc, so a disc that was replaced no longer
            // counts.
            if (_disc != null)
                _disc.Destroyed -= OnDiscDestroyed;

            _disc = _grinder.Disc;
            _disc.Destroyed += OnDiscDestroyed;
        }

        private void OnHoldableDrop()
        {
            if (_grinder != null)
                _grinder.DiscAttached -= OnDiscAttached;
            
            if (_disc != null)
                _disc.Destroyed -= OnDiscDestroyed;

            _disc = null;
            _grinder = null;
        }

        private void OnDiscDestroyed()
        {
            OnConditionMeet();
        }
    }
}
