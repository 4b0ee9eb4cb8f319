/*
 * Completes the condition when the local player grabs a grabbable or picks up a holdable that
 * passes every configured filter. Filters are serialized by reference, so one list can mix checks
 * for a grabbable list, a holdable list, an item definition or a car part. Enabling subscribes to
 * the player's holding module and grabbing handler. On the next frame it replays whatever is
 * already held, so an object picked up before the trigger started still counts.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Player;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Any Grabbed or Holded")]
    public class GrabbedOrHeldConditionTrigger : BaseQuestConditionTrigger
    {
        /// <summary>
        /// A rule applied to the game object being grabbed or held. IsValid combines all filters
        /// with logical AND.
        /// </summary>
        private interface IGrabHoldFilter
        {
            public bool IsValid(GameObject target);
        }
        
        [Serializable]
        private class HasGrabbable : IGrabHoldFilter
        {
            [SerializeField]
            private List<Grabbable> _grabbable = new List<Grabbable>();
            /// <summary>
            /// Passes only if the target has a Grabbable component that is in this list.
            /// </summary>
            public bool IsValid(GameObject target) => target.TryGetComponent(out Grabbable grabbable) && _grabbable.Contains(grabbable);
        }
        
        [Serializable]
        private class HasHoldable : IGrabHoldFilter
        {
            [SerializeField]
            private List<Holdable> _holdable = new List<Holdable>();
            public bool IsValid(GameObject target) => target.TryGetComponent(out Holdable holdable) && _holdable.Contains(holdable);
        }
        
        [Serializable]
        private class HasItem : IGrabHoldFilter
        {
            [SerializeField]
            [DataReferenceDetails(HasLabel = true, HasIcon = true)]
            private DataIdReference<ItemDefinition> _item;
            /// <summary>
            /// Passes only if the target carries an ItemIdentifier that matches the chosen item
            /// definition.
            /// </summary>
            public bool IsValid(GameObject target) => target.TryGetComponent(out ItemIdentifier item) && item.Has(_item);
        }
        
        [Serializable]
        private class HasCarPart : IGrabHoldFilter
        {
            [SerializeField]
            private CarPart _carPart;
            /// <summary>
            /// Passes only if the target's car part behaviour reports the configured part.
            /// </summary>
            public bool IsValid(GameObject target) => target.TryGetComponent(out CarPartBehaviour carPart) && carPart.Part == _carPart;
        }
        
        /// <summary>
        /// SerializeReference lets the inspector store different filter classes in one list typed
        /// by the interface.
        /// </summary>
        [SerializeReference]
        private List<IGrabHoldFilter> _filters = new List<IGrabHoldFilter>();

        private PolymindGames.Player _localPlayer;
        private IHoldingModule _holdingModule;
        private IGrabbingHandler _grabbingHandler;

        public override void OnTriggerEnabled()
        {
            _localPlayer = PolymindGames.Player.LocalPlayer;
            _localPlayer.GetModule(out _holdingModule);
            _localPlayer.GetModule(out _grabbingHandler);
            
            _holdingModule.OnGrab += OnHoldableGrab;
            _grabbingHandler.Grabbed += OnGrabbableGrab;
            
            this.InvokeNextFrame(() =>
            {
                // The property patterns also cover modules that were cleared by disabling before
                // this deferred call runs.
                if (_holdingModule is {IsHolding: true})
                {
                    OnHoldableGrab(_holdingModule.Holding);
                }
                
                if (_grabbingHandler is {IsHolding: true})
                {
                    OnGrabbableGrab(_grabbingHandler.HoldingGrabbable);
                }
            });
        }

        private void OnGrabbableGrab(IGrabbable grabbable)
        {
            var grabbableGameObject = grabbable.gameObject;

            if (IsValid(grabbableGameObject))
            {
               OnConditionMeet();
            }
        }

        private void OnHoldableGrab(IHoldable holdable)
        {
            var holdableGameObject = holdable.gameObject;
            
            if (IsValid(holdableGameObject))
            {
                OnConditionMeet();
            }
        }

        private bool IsValid(GameObject target)
        {
            // With no filters the loop is skipped, so any grab or hold satisfies the condition. A
            // single failing filter rejects the target.
            foreach (var filter in _filters)
            {
                if (!filter.IsValid(target))
                    return false;
            }

            return true;
        }

        public override void OnTriggerDisabled()
        {
            // Compared as UnityEngine.Object so that destroyed module components are treated as
            // null.
            if (_grabbingHandler as UnityEngine.Object != null)
            {
                _grabbingHandler.Grabbed -= OnGrabbableGrab;
            }
            
            if (_holdingModule as UnityEngine.Object != null)
            {
                _holdingModule.OnGrab -= OnHoldableGrab;
            }

            _holdingModule = null;
            _grabbingHandler = null;
        }
    }
}
