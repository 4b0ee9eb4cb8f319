/*
 * Quest condition that completes when every selected wheel position has its tire in the required
 * state: mounted on a fitted rim (Occupied) or removed (Empty). One TireSlotTracker per selected
 * position follows the car's structure module, the rim slot for that position, the rim's holder
 * mount state and the rim's tire slot. Each tracker re-raises those changes as its own events. The
 * trigger answers each event by refreshing quest marks and re-checking all trackers, and reports
 * partial progress as one unit per tracked wheel. Trackers are cleared on disable to drop their
 * subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    /// <summary>
    /// Follows one wheel position of one car, including a rim slot that is registered only after
    /// construction.
    /// </summary>
    internal class TireSlotTracker
    {
        public TireSlotTracker(Car car, WheelIdentifier identifier, CarSlotConditionMode mode)
        {
            _car = car;
            _mode = mode;
            _identifier = identifier;

            // Subscribing before the lookup lets a rim slot that does not exist yet be picked up
            // later through OnSlotRegistered.
            _car.GetModule(out _structureModule);
            _structureModule.OnSlotRegistered += OnSlotRegistered;
            _structureModule.OnSlotUnregistered += OnSlotUnregistered;
            
            if (_structureModule.TryGetWheelSlot(_identifier, out var rimSlot))
            {
                OnRimSlotRegistered(rimSlot);
            }
        }
        
        /// <summary>
        /// Slot is the tire slot inside the current rim; it is null while no rim is attached.
        /// </summary>
        public CarPartSlot Slot { get; private set; }
        public CarWheelSlot RimSlot { get; private set; }
        
        public event UnityAction SlotAttached;
        public event UnityAction SlotDetached;
        public event UnityAction TireAttached;
        public event UnityAction TireDetached;
        public event UnityAction RimMountStateChanged;
        
        /// <summary>
        /// Occupied needs a rim in the slot, at least one of its holders mounted and a tire
        /// present. Empty needs the rim slot to be known and to report no tire. A position whose
        /// rim slot was never found is incomplete in both modes, and any other mode never
        /// completes.
        /// </summary>
        public bool IsCompleted()
        {
            return _mode switch
            {
                CarSlotConditionMode.Occupied => RimSlot != null
                                                 && RimSlot.IsOccupied
                                                 && RimSlot.CarPart.HoldersModule.IsAnyHolderMounted()
                                                 && RimSlot.HasTire(),
                CarSlotConditionMode.Empty => RimSlot != null
                                              && !RimSlot.HasTire(),
                _ => false
            };
        }
        
        private void OnSlotRegistered(CarPartSlot slot)
        {
            // Once a rim slot is held, later registrations are ignored; slots for other wheel
            // positions are filtered out in OnRimSlotRegistered.
            if (!RimSlot)
                if (slot is CarWheelSlot wheelSlot)
                    OnRimSlotRegistered(wheelSlot);
        }
        
        private void OnSlotUnregistered(CarPartSlot slot)
        {
            if (RimSlot == slot)
                OnRimSlotUnregistered(RimSlot);
        }
        
        private void OnRimSlotRegistered(CarWheelSlot slot)
        {
            if (slot.WheelIdentifier != _identifier)
                return;
            
            RimSlot = slot;
            RimSlot.OnPartAttached += OnRimAttached;
            RimSlot.OnPartDetached += OnRimDetached;

            // A rim already present is replayed as an attach so its tire slot gets wired up the
            // same way as a new one.
            if (RimSlot.IsOccupied)
                OnRimAttached(RimSlot.CarPart);
        }

        private void OnRimSlotUnregistered(CarWheelSlot slot)
        {
            if (slot != RimSlot)
                return;

            if (_rim)
            {
                _rim.HoldersModule.OnMountStateChanged -= OnRimMountStateChanged;
                _rim = null;
            }
            
            RimSlot.OnPartAttached -= OnRimAttached;
            RimSlot.OnPartDetached -= OnRimDetached;
            RimSlot = null;

            if (_tire)
            {
                _tire = null;
                TireDetached?.Invoke();
            }
        }
        
        /// <summary>
        /// The rim is read from RimSlot.CarPart rather than from the event argument.
        /// </summary>
        private void OnRimAttached(CarPartBehaviour carPart)
        {
            if (RimSlot == null)
                return;
            
            _rim = RimSlot.CarPart;
            
            // Set the tires slot.
            Slot = RimSlot.GetTireSlot();
            
            // Register listeners for the holders module of the wheel.
            _rim.HoldersModule.OnMountStateChanged += OnRimMountStateChanged;
            
            // Register listeners for the tire slot.
            Slot.OnPartAttached += OnTireAttached;
            Slot.OnPartDetached += OnTireDetached;
            
            // SlotAttached is raised before any existing tire is replayed, so listeners see the
            // new Slot first and then a TireAttached for a tire that came inside the rim.
            SlotAttached?.Invoke();
            
            // If there's already a tire - notify.
            if (Slot.IsOccupied)
            {
                OnTireAttached(Slot.CarPart);
            }
        }
        
        private void OnRimMountStateChanged()
        {
            RimMountStateChanged?.Invoke();
        }
        
        /// <summary>
        /// Relies on OnRimAttached having set Slot for this rim.
        /// </summary>
        private void OnRimDetached(CarPartBehaviour carPart)
        {
            // Unregister slot listeners.
            Slot.OnPartAttached -= OnTireAttached;
            Slot.OnPartDetached -= OnTireDetached;
            
            // Clear the tire slot.
            Slot = null;
            
            SlotDetached?.Invoke();

            if (_rim)
            {
                _rim.HoldersModule.OnMountStateChanged -= OnRimMountStateChanged;
                _rim = null;
            }

            if (_tire)
            {
                _tire = null;
                TireDetached?.Invoke();
            }
        }

        private void OnTireAttached(CarPartBehaviour tire)
        {
            TireAttached?.Invoke();
        }
        
        private void OnTireDetached(CarPartBehaviour tire)
        {
            TireDetached?.Invoke();
        }
        
        /// <summary>
        /// Detaches every subscription the tracker made, so a cleared tracker no longer follows
        /// slots registered later.
        /// </summary>
        public void Clear()
        {
            _structureModule.OnSlotRegistered -= OnSlotRegistered;
            _structureModule.OnSlotUnregistered -= OnSlotUnregistered;

            if (_rim)
            {
                _rim.HoldersModule.OnMountStateChanged -= OnRimMountStateChanged;
            }
            
            if (RimSlot)
            {
                RimSlot.OnPartAttached -= OnRimAttached;
                RimSlot.OnPartDetached -= OnRimDetached;
            }
            
            if (Slot)
            {
                Slot.OnPartAttached -= OnTireAttached;
                Slot.OnPartDetached -= OnTireDetached;
            }
            
            // The event fields are nulled so the owning trigger's handlers are dropped, since the
            // trigger never unsubscribes them itself.
            SlotAttached = null;
            SlotDetached = null;
            TireAttached = null;
            TireDetached = null;
            RimMountStateChanged = null;
        }
        
        private readonly Car _car;
        private readonly CarSlotConditionMode _mode;
        private readonly WheelIdentifier _identifier;
        private readonly ICarStructureModule _structureModule;
        
        private CarPartBehaviour _tire;
        private CarPartBehaviour _rim;
    }

    [AddComponentMenu("Quest Conditions/Car Tires Mounted")]
    public class TiresMountedConditionTrigger : BaseCarConditionTrigger
    {
        /// <summary>
        /// Flags selecting which wheel positions to track; each selected position gets its own
        /// tracker.
        /// </summary>
        [SerializeField] private WheelIdentifier _wheelsMask;
        [SerializeField] private CarSlotConditionMode _mode;
        
        private List<TireSlotTracker> _trackers;
        
        protected override void OnCarSetup()
        {
            // Create trackers.
            _trackers = new List<TireSlotTracker>();
            // Iterates every defined WheelIdentifier and keeps those whose bits are all set in the
            // mask, so a mask of FL | BR selects FL and BR. None is skipped because HasFlag(None)
            // is true for any mask.
            foreach (WheelIdentifier identifier in System.Enum.GetValues(typeof(WheelIdentifier)))
            {
                if (identifier == WheelIdentifier.None ||
                    !_wheelsMask.HasFlag(identifier))
                    continue;
                    
                var tracker = new TireSlotTracker(Car, identifier, _mode);
                
                tracker.SlotAttached += OnAttachChanged;
                tracker.SlotDetached += OnAttachChanged;
                tracker.TireAttached += OnAttachChanged;
                tracker.TireDetached += OnAttachChanged;
                // Rim mount changes affect only completion, not quest marks, so they go straight
                // to ValidateState.
                tracker.RimMountStateChanged += ValidateState;
                
                _trackers.Add(tracker);
            }
            
            UpdateSlotsQuestMark();
            // Quest marks are set immediately, but the first completion check runs on the next
            // frame instead of during setup.
            this.InvokeNextFrame(ValidateState);
        }

        private void OnAttachChanged()
        {
            UpdateSlotsQuestMark();
            ValidateState();
        }
        
        /// <summary>
        /// Stops at the first incomplete tracker and only requests a progress refresh. The
        /// condition is met only when all trackers are complete, which with no trackers happens at
        /// once.
        /// </summary>
        private void ValidateState()
        {
            foreach (TireSlotTracker tracker in _trackers)
            {
                if (!tracker.IsCompleted())
                {
                    RequestProgressUpdate();
                    return;
                }
            }
            
            OnConditionMeet();
        }
        
        /// <summary>
        /// Restores the mask to all four wheels for the next setup and clears the trackers, so a
        /// disabled trigger no longer marks tire slots.
        /// </summary>
        public override void OnTriggerDisabled()
        {
            _wheelsMask = WheelIdentifier.FL
                          | WheelIdentifier.FR
                          | WheelIdentifier.BL
                          | WheelIdentifier.BR;
            _trackers?.ForEach(x => x.Clear());
        }

        private void UpdateSlotsQuestMark()
        {
            foreach (TireSlotTracker tracker in _trackers)
            {
                // Update the quest mark for the slot.
                if (tracker.Slot == null)
                    continue;
                
                var tireSlot = tracker.Slot;
                
                // Set a quest mark if the task requires the tire to be removed.
                if (_mode == CarSlotConditionMode.Empty)
                {
                    if (tireSlot.IsOccupied)
                        MarkAsQuestItem(tireSlot.CarPart);
                    else
                        ClearMarkedItem(tireSlot);

                    continue;
                }
                
                // Set a quest mark if the task requires the tire to be mounted
                if (!tireSlot.IsOccupied)
                {
                    MarkAsQuestItem(tireSlot);
                }
                else
                {
                    ClearMarkedItem(tireSlot);
                }
            }
        }
        
        /// <summary>
        /// Each tracked wheel adds one to the total, e.g. 4 wheels with 3 done gives 3 of 4. Without
        /// a car (met on enable, no trackers) it counts as one met condition.
        /// </summary>
        public override void UpdateStageProgress(ref StageProgress progress)
        {
            if (_trackers == null)
            {
                base.UpdateStageProgress(ref progress);
                return;
            }
            progress.Total += _trackers.Count;
            progress.Completed += _trackers.Count(x => x.IsCompleted());
        }
    }
}
