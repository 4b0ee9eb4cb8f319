/*
 * Watches a list of item slots and completes the condition only when every slot satisfies the
 * serialized mode, reporting how many already do as stage progress. Each slot gets an
 * ItemSlotTracker that listens for attach and detach events and raises StateChanged, which reruns
 * the check. One extra check runs a frame after enabling to catch slots already in the right
 * state. Disabling disposes the trackers and empties the list, so enabling again starts with fresh
 * attach and detach flags.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Item Slots [Occupied-Empty]")]
    public class ItemSlotsStateConditionTrigger : BaseQuestConditionTrigger
    {
        public enum Mode
        {
            Occupied,
            Empty,
            Attached,
            Detached
        }

        [SerializeField]
        private Mode _mode;

        /// <summary>
        /// When set, Occupied and Attached also require the inserted object to carry an
        /// ItemIdentifier for _itemDefinition.
        /// </summary>
        [SerializeField]
        private bool _limitInsertedItem;

        [SerializeField]
        [DataReferenceDetails(HasLabel = true, HasIcon = true)]
        private DataIdReference<ItemDefinition> _itemDefinition;
        
        [SerializeField]
        private List<ItemSlot> _slots = new List<ItemSlot>();

        private readonly List<ItemSlotTracker> _trackers = new();
        
        public override void OnTriggerEnabled()
        {
            foreach (var slot in _slots)
            {
                var tracker = new ItemSlotTracker(slot, _mode, _limitInsertedItem, _itemDefinition);
                tracker.StateChanged += ValidateState;
                _trackers.Add(tracker);
            }

            this.InvokeNextFrame(ValidateState);
        }

        public override void OnTriggerDisabled()
        {
            foreach (var tracker in _trackers)
            {
                tracker.Dispose();
            }
            
            _trackers.Clear();
        }

        public override void UpdateStageProgress(ref StageProgress progress)
        {
            // Example: with four slots and three completed trackers, this adds 4 to Total and 3 to
            // Completed. Total counts configured slots, while Completed counts trackers, which
            // exist only while the trigger is enabled.
            progress.Total += _slots.Count;
            
            progress.Completed += _trackers.Count(x => x.IsCompleted());
        }

        private void ValidateState()
        {
            // Progress is refreshed on every change, even when the condition is not yet met.
            RequestProgressUpdate();
            
            // With no slots the loop finds nothing incomplete, so the condition is met.
            foreach (var tracker in _trackers)
            {
                if (!tracker.IsCompleted())
                    return;
            }

            OnConditionMeet();
        }
        
        internal class ItemSlotTracker : System.IDisposable
        {
            public event UnityAction StateChanged;

            private readonly Mode _mode;
            private readonly bool _limit;
            private readonly ItemSlot _slot;
            private readonly DataIdReference<ItemDefinition> _definition;
            /// <summary>
            /// Once an attach or detach has been seen, these flags stay true. Attached and Detached
            /// modes therefore count the event even if the slot later changes back.
            /// </summary>
            private bool _wasAttached;
            private bool _wasDetached;
            
            public ItemSlotTracker(ItemSlot slot, Mode mode, bool limit, DataIdReference<ItemDefinition> definition = new()) 
            {
                _slot = slot;
                _mode = mode;
                _limit = limit;
                _definition = definition;
                _slot.Attached += OnAttached;
                _slot.Detached += OnDetached;
            }

            private void OnAttached(IGrabbable grabbable)
            {
                _wasAttached = true;
                StateChanged?.Invoke();
            }

            private void OnDetached(IGrabbable grabbable)
            {
                _wasDetached = true;
                StateChanged?.Invoke();
            }
            
            public bool IsCompleted()
            {
                // Occupied and Empty read the slot's current state. Attached needs an attach event
                // since enabling, plus a currently inserted matching item when the limit is on.
                // Detached only needs a detach event. Any other mode is never complete.
                return _mode switch
                {
                    Mode.Occupied => (!_limit && _slot.IsOccupied) || (_limit && _slot.IsOccupied && IsLimitValid(_slot.Inserted)),
                    Mode.Empty => !_slot.IsOccupied,
                    Mode.Attached => (!_limit && _wasAttached) || (_limit && _wasAttached && _slot.IsOccupied && IsLimitValid(_slot.Inserted)),
                    Mode.Detached => _wasDetached,
                    _ => false,
                };
            }

            private bool IsLimitValid(IGrabbable grabbable)
            {
                return grabbable.gameObject.TryGetComponent(out ItemIdentifier identifier) && identifier.Has(_definition);
            }

            public void Dispose()
            {
                if (_slot != null)
                {
                    _slot.Attached -= OnAttached;
                    _slot.Detached -= OnDetached;
                }
            }
        }
    }
}
