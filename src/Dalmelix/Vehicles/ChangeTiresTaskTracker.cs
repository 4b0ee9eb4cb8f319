/*
 * Tracks a tire-change task over the wheels chosen by the task's flag mask, deciding the state
 * from all selected wheels together. Initialize builds one WheelSlotData per selected wheel found
 * on the car, holding the rim slot and the tire slot that the rim currently provides. Because the
 * tire slot comes from the rim, rim attach and detach events rebind it through ValidateTireSlots
 * before validating. Rim, tire and rim mount-state events all end in ValidateState, which also
 * raises ProgressUpdated so that the changed-tire count in the description refreshes.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles {
    public class ChangeTiresTaskTracker : ITaskTracker {
        #region Publics

        /// <summary>
        /// Each access builds a new tracker with no task or car, which the save reader completes
        /// through LoadState and LoadInitialize.
        /// </summary>
        public static ChangeTiresTaskTracker Empty => new ChangeTiresTaskTracker();

        #endregion

        #region Fields

        private ChangeTiresTask _castedTask;
        private ICarStructureModule _structureModule;
        /// <summary>
        /// Flag mask of wheels taken from the task; it stays at its default when the task is not a
        /// ChangeTiresTask.
        /// </summary>
        private WheelIdentifier _wheelsMask;
        private long m_TaskRefId;
        /// <summary>
        /// One entry per selected wheel that the structure module could resolve; selected wheels
        /// with no slot are left out and never checked.
        /// </summary>
        private List<WheelSlotData> _slots;
        private ScriptableValueRange m_QualityRange;

        #endregion

        #region Constructor

        private ChangeTiresTaskTracker() : base(null, null) { }

        public ChangeTiresTaskTracker(Dalmelix.Jobs.Task task, Car car) : base(task, car) {
            Initialize();
        }
        
        /// <summary>
        /// Relies on _castedTask, which Initialize sets only for a ChangeTiresTask, and on the
        /// count from GetChangedPartsAmount.
        /// </summary>
        public override string GetTaskDescription() => _castedTask.GetProgressDescription(GetChangedPartsAmount());

        private void Initialize() {
            m_QualityRange = Game.Instance.Database.Settings.CarPartsQualityRange;
            
            _structureModule = Car.GetModule<ICarStructureModule>();
            _slots = new List<WheelSlotData>();
            
            if (Task is ChangeTiresTask castedTask) {
                _castedTask = castedTask;
                _wheelsMask = _castedTask.WheelsMask;
            }

            // Walks every WheelIdentifier value and keeps those set in the mask; None is skipped
            // explicitly because HasFlag of a zero flag is always true.
            foreach (WheelIdentifier enumValue in Enum.GetValues(typeof(WheelIdentifier))) {
                if (enumValue == WheelIdentifier.None || !_wheelsMask.HasFlag(enumValue)) continue;

                if (_structureModule.TryGetWheelSlot(enumValue, out CarWheelSlot wheelSlot)) {
                    // The tire slot starts empty and is filled by BindTireSlot in the loop below.
                    var slot = new WheelSlotData {
                        RimSlot = wheelSlot,
                        TireSlot = null
                    };
                    _slots.Add(slot);
                }
            }

            foreach (var slotData in _slots) {
                slotData.RimSlot.OnPartAttached += OnRimAttached;
                slotData.RimSlot.OnPartDetached += OnRimDetached;
                if (slotData.RimSlot.IsOccupied) {
                    // A rim that is already on the wheel gets its mount-state handler here,
                    // matching what OnRimAttached does for rims added later.
                    slotData.RimSlot.CarPart.HoldersModule.OnMountStateChanged += MountStateChanged;
                }
                BindTireSlot(slotData);
            }
        }

        #endregion

        #region Callbacks

        private void OnRimAttached(CarPartBehaviour carPart) {
            carPart.HoldersModule.OnMountStateChanged += MountStateChanged;
            ValidateTireSlots();
            ValidateState();
        }

        private void OnRimDetached(CarPartBehaviour carPart) {
            carPart.HoldersModule.OnMountStateChanged -= MountStateChanged;
            ValidateTireSlots();
            ValidateState();
        }

        private void OnTireAttached(CarPartBehaviour arg0) {
            ValidateTireSlots();
            ValidateState();
        }

        private void OnTireDetached(CarPartBehaviour tire) {
            ValidateTireSlots();
            ValidateState();
        }

        /// <summary>
        /// Brings each wheel's tire-slot binding in line with its rim. An occupied rim with no
        /// bound tire slot is bound, and an empty rim that still has a bound tire slot is unbound,
        /// so a removed rim's tire slot stops reaching this tracker.
        /// </summary>
        private void ValidateTireSlots() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.RimSlot.IsOccupied && wheelSlot.TireSlot == null) {
                    BindTireSlot(wheelSlot);
                }
                else if (wheelSlot.RimSlot.IsOccupied == false && wheelSlot.TireSlot != null) {
                    UnbindTireSlot(wheelSlot);
                }
            }
        }

        private void BindTireSlot(WheelSlotData slot) {
            // Rebinding unsubscribes the old tire slot first so handlers are never attached twice.
            if (slot.TireSlot != null) {
                UnbindTireSlot(slot);
            }
            // May return null, in which case no tire events are received for this wheel.
            slot.TireSlot = slot.RimSlot.GetTireSlot();
            if (slot.TireSlot != null) {
                slot.TireSlot.OnPartAttached += OnTireAttached;
                slot.TireSlot.OnPartDetached += OnTireDetached;
            }
        }

        private void UnbindTireSlot(WheelSlotData slot) {
            if (slot.TireSlot != null) {
                slot.TireSlot.OnPartAttached -= OnTireAttached;
                slot.TireSlot.OnPartDetached -= OnTireDetached;
            }
            slot.TireSlot = null;
        }

        private void MountStateChanged() {
            ValidateState();
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run in order over all selected wheels. A wheel without rim or tire is Failed, and
        /// any original tire still fitted is InProgress. All rims fully mounted is Completed, or
        /// MessCompleted if some tire scores below zero. All rims at least partly mounted is
        /// MessCompleted; otherwise Failed. With an empty wheel list, every all-check passes and no
        /// any-check matches, so the result is Completed.
        /// </summary>
        protected override void ValidateState() {
            if (AllTiresInSlots() == false) {
                SetState(TaskState.Failed);
            }
            else if (IsAnyTireDefault()) {
                SetState(TaskState.InProgress);
            }
            else if (AreAllRimsMounted()) {
                SetState(IsAnyTireInvalidQuality() ? TaskState.MessCompleted : TaskState.Completed);
            }
            else if (AreAllRimsAnyHolderMounted()) {
                SetState(TaskState.MessCompleted);   
            }
            else {
                SetState(TaskState.Failed);
            }
            // Raised on every validation, even when the state is unchanged, because the
            // changed-tire count can move without a state change.
            OnProgressChanged();
        }

        /// <summary>
        /// Counts wheels that have a tire, whose tire is not the original, and whose rim has at
        /// least one holder mounted. With two selected wheels, one with a new tire on a partly
        /// mounted rim and one with its original tire, the result is 1.
        /// </summary>
        private int GetChangedPartsAmount() {
            int amount = 0;
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.RimSlot.HasTire() && wheelSlot.TireSlot.IsAttachedPartOriginal == false && wheelSlot.RimSlot.CarPart.HoldersModule.IsAnyHolderMounted()) {
                    amount++;
                }
            }
            return amount;
        }

        /// <summary>
        /// Expects every rim slot to be occupied; ValidateState only reaches this after
        /// AllTiresInSlots has confirmed that.
        /// </summary>
        private bool AreAllRimsAnyHolderMounted() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.RimSlot.CarPart.HoldersModule.IsAnyHolderMounted() == false) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// A negative score from the quality range marks a tire as invalid, and one such tire is
        /// enough.
        /// </summary>
        private bool IsAnyTireInvalidQuality() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (m_QualityRange.EvaluateQuality(wheelSlot.TireSlot.CarPart.Quality) < 0f) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like the partial-mount check, this reads each rim's part and is only reached once every
        /// rim is present.
        /// </summary>
        private bool AreAllRimsMounted() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.RimSlot.CarPart.HoldersModule.IsMounted() == false) {
                    return false;
                }
            }
            return true;
        }

        private bool AreAllTiresDefault() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.TireSlot.IsAttachedPartOriginal == false) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A single original tire keeps the whole task InProgress.
        /// </summary>
        private bool IsAnyTireDefault() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (wheelSlot.TireSlot.IsAttachedPartOriginal) {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Requires both a rim in the slot and a tire reported by that rim.
        /// </summary>
        private bool AllTiresInSlots() {
            foreach (WheelSlotData wheelSlot in _slots) {
                if (!wheelSlot.RimSlot.IsOccupied || !wheelSlot.RimSlot.HasTire()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pairs a wheel's rim slot with the tire slot currently bound from that rim; BindTireSlot
        /// and UnbindTireSlot swap TireSlot as rims change.
        /// </summary>
        private class WheelSlotData {
            public CarWheelSlot RimSlot;
            public CarPartSlot TireSlot;
        }
        
        #endregion
        
        public override void Dispose() {
            // _slots is null only if Initialize never ran, as for a loaded tracker whose task was
            // not found in the job.
            base.Dispose();
            if (_slots != null) {
                foreach (WheelSlotData wheelSlot in _slots) {
                    wheelSlot.RimSlot.OnPartAttached -= OnRimAttached;
                    wheelSlot.RimSlot.OnPartDetached -= OnRimDetached;
                    // Only the part currently on the rim is reachable, so only its mount-state
                    // handler can be removed here.
                    if (wheelSlot.RimSlot.IsOccupied) {
                        wheelSlot.RimSlot.CarPart.HoldersModule.OnMountStateChanged -= MountStateChanged;
                    }
                    if (wheelSlot.TireSlot != null) {
                        wheelSlot.TireSlot.OnPartAttached -= OnTireAttached;
                        wheelSlot.TireSlot.OnPartDetached -= OnTireDetached;
                    }
                }
            }
        }

        #region ES3 Loading

        public void LoadState(TaskState state, long taskRefId) {
            // Set directly rather than through SetState, so loading plays no audio and raises no
            // event.
            CurrentState = state;
            m_TaskRefId = taskRefId;
        }

        public override void LoadInitialize(Car car, Dalmelix.Jobs.Job job) {
            Car = car;
            if (job.TryGetTask(m_TaskRefId, out Dalmelix.Jobs.Task task)) {
                Task = task;
                Initialize();
                ValidateState();
            }
        }
        
        #endregion
    }
}
