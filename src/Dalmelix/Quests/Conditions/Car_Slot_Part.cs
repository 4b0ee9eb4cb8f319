/*
 * Reports the condition when one or several car part slots reach a required state: holding a
 * fitted non-original part, or being empty. CarSlotPartConditionTrigger builds one
 * CarPartStateTracker per slot identifier. Each tracker follows its slot through the structure
 * module, and its part through the slot and the part's holders module, raising OnStateChanged on
 * any change. The trigger answers each change by re-marking quest items, requesting a progress
 * refresh and testing whether all trackers are completed. OnTriggerDisabled disposes the trackers,
 * which releases the subscriptions they hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Slot Part [Mounted-Demounted]")]
    public class CarSlotPartConditionTrigger : BaseCarConditionTrigger
    {
        private enum Mode
        {
            Single,
            Multiple
        }

        [SerializeField]
        private Mode m_SlotsMode = default;
        [SerializeField]
        private List<CarSlotIdentifier> m_Identifiers = new List<CarSlotIdentifier>();

        [SerializeField]
        private CarSlotIdentifier m_Identifier;
        [SerializeField]
        private CarPartStateTracker.Mode m_Mode = default;

        private ICarStructureModule m_CarStructure;
        private CarPartSlot m_Slot;
        private CarPartBehaviour m_CarPart;

        private readonly List<CarPartStateTracker> _trackers = new List<CarPartStateTracker>();

        protected override void OnCarSetup()
        {
            // Single mode uses only m_Identifier and ignores the list; Multiple mode uses only
            // m_Identifiers.
            IEnumerable<CarSlotIdentifier> identifiers = m_SlotsMode == Mode.Single
                ? new[] { m_Identifier }
                : (IEnumerable<CarSlotIdentifier>)m_Identifiers;

            foreach (var identifier in identifiers)
            {
                var tracker = new CarPartStateTracker(Car, identifier, m_Mode);
                tracker.OnStateChanged += OnTrackerStateChanged;
                _trackers.Add(tracker);
            }

            // Trackers report their first state inside their constructor, before this handler is
            // attached, so one deferred refresh picks that state up.
            this.InvokeNextFrame(OnTrackerStateChanged);
        }

        private void OnTrackerStateChanged()
        {
            // Marks are rebuilt from scratch each time: a fitted part is marked, otherwise its
            // slot if registered, so the highlight moves between slot and part as parts change.
            ClearMarkedItems();
            foreach (var tracker in _trackers)
            {
                if (tracker.CarPart != null)
                {
                    MarkAsQuestItem(tracker.CarPart);
                }
                else if (tracker.Slot != null)
                {
                    MarkAsQuestItem(tracker.Slot);
                }
            }

            RequestProgressUpdate();
            ValidateState();
        }

        private void ValidateState()
        {
            // Once the condition has been met, later tracker changes do not report it again.
            if (IsConditionMeet)
            {
                return;
            }

            // An empty tracker list passes this loop, so Multiple mode with no identifiers is met
            // on the first refresh.
            foreach (var tracker in _trackers)
            {
                if (!tracker.IsCompleted())
                {
                    return;
                }
            }

            OnConditionMeet();
        }

        public override void UpdateStageProgress(ref StageProgress progress)
        {
            // Each tracker counts as one unit; for example, three slots with two completed add 3
            // to Total and 2 to Completed.
            progress.Total += _trackers.Count;
            progress.Completed += _trackers.Count(x => x.IsCompleted());
        }

        public override void OnTriggerDisabled()
        {
            foreach (var tracker in _trackers)
            {
                tracker.OnStateChanged -= OnTrackerStateChanged;
                tracker.Dispose();
            }

            _trackers.Clear();
        }
    }

    /// <summary>
    /// Follows one slot identifier across slot registration, part attach and detach, and holder
    /// mount changes, raising OnStateChanged on each. Dispose releases the subscriptions it adds to
    /// the structure module, the slot and the part.
    /// </summary>
    public class CarPartStateTracker : IDisposable
    {
        public enum Mode { Changed, Removed }

        private readonly Car _car;
        private readonly CarSlotIdentifier _identifier;
        private readonly Mode _mode;

        public CarPartSlot Slot { get; private set; }
        public CarPartBehaviour CarPart { get; private set; }

        private ICarStructureModule _carStructureModule;

        public UnityEngine.Events.UnityAction OnStateChanged;

        /// <summary>
        /// Changed needs a registered, occupied slot whose part is not the original and has at
        /// least one holder mounted; Removed needs a registered slot with no part. An unregistered
        /// slot fails both modes.
        /// </summary>
        public bool IsCompleted()
        {
            return _mode switch
            {
                Mode.Changed => Slot != null && Slot.IsOccupied && !Slot.IsAttachedPartOriginal && Slot.CarPart.HoldersModule.IsAnyHolderMounted(),
                Mode.Removed => Slot != null && !Slot.IsOccupied,
                _ => false
            };
        }

        public CarPartStateTracker(Car car, CarSlotIdentifier identifier, Mode mode)
        {
            _car = car;
            _identifier = identifier;
            _mode = mode;

            _car.GetModule(out _carStructureModule);

            // The existing slot is hooked before the module events are subscribed; OnStateChanged
            // has no listeners yet, so invocations from here reach no one.
            if (_carStructureModule.TryGetSlot(_identifier, out var slot))
            {
                Slot = slot;
                OnSlotRegistered(Slot);
            }

            _carStructureModule.OnSlotRegistered += OnSlotRegistered;
            _carStructureModule.OnSlotUnregistered += OnSlotUnregistered;
        }

        private void OnSlotRegistered(CarPartSlot slot)
        {
            if (slot.Identifier == _identifier)
            {
                Slot = slot;
                Slot.OnPartAttached += OnPartAttached;
                Slot.OnPartDetached += OnPartDetached;

                if (Slot.IsOccupied)
                {
                    OnPartAttached(Slot.CarPart);
                }
                else
                {
                    OnStateChanged?.Invoke();
                }
            }
        }

        private void OnSlotUnregistered(CarPartSlot slot)
        {
            if (slot == Slot)
            {
                Slot.OnPartAttached -= OnPartAttached;
                Slot.OnPartDetached -= OnPartDetached;
                Slot = null;

                // Going through OnPartDetached unhooks the part's holder handler and raises the
                // change once; with no part, the change is raised directly.
                if (CarPart != null)
                {
                    OnPartDetached(CarPart);
                }
                else
                {
                    OnStateChanged?.Invoke();
                }
            }
        }

        private void OnPartAttached(CarPartBehaviour carPart)
        {
            CarPart = carPart;
            CarPart.HoldersModule.OnMountStateChanged += CarPartMountStateChanged;
            OnStateChanged?.Invoke();
        }

        private void OnPartDetached(CarPartBehaviour carPart)
        {
            if (CarPart != null)
            {
                CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
                CarPart = null;
            }

            OnStateChanged?.Invoke();
        }

        private void CarPartMountStateChanged()
        {
            // Any mount or unmount of the tracked part's holders raises a change.
            if (CarPart != null)
            {
                OnStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Unhooks the same three layers it subscribed to and clears the references; afterwards
        /// Slot is null, so IsCompleted returns false.
        /// </summary>
        public void Dispose()
        {
            if (_carStructureModule != null)
            {
                _carStructureModule.OnSlotRegistered -= OnSlotRegistered;
                _carStructureModule.OnSlotUnregistered -= OnSlotUnregistered;
            }

            if (Slot != null)
            {
                Slot.OnPartAttached -= OnPartAttached;
                Slot.OnPartDetached -= OnPartDetached;
            }

            if (CarPart != null)
            {
                CarPart.HoldersModule.OnMountStateChanged -= CarPartMountStateChanged;
            }

            _carStructureModule = null;
            Slot = null;
            CarPart = null;
        }
    }
}
