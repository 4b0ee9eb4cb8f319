/*
 * Tracks a task that requires several car part slots to hold non-original parts that are mounted
 * and of acceptable quality. The tracker keeps one entry per requested slot identifier. An entry
 * is filled when the car's structure module registers a matching slot and set back to null when
 * that slot unregisters. Slot attach and detach events, and mount changes on the attached part's
 * holders, all rerun ValidateState, which sets the state and raises a progress change. The
 * progress text counts the mounted replacement parts.
 */
using ES3Types;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using Toolbox;
using Task = Dalmelix.Jobs.Task;
using System.Collections.Generic;
using System.Linq;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class ChangeMultiplePartsTaskTracker : ITaskTracker
    {
        private long m_TaskRefId;
        
        /// <summary>
        /// The task is cast once in Initialize; GetTaskDescription depends on it being set.
        /// </summary>
        private ChangeMultiplePartsTask _castedTask;
        
        /// <summary>
        /// Keys are the requested slot identifiers; a value stays null until a matching slot is
        /// registered.
        /// </summary>
        private Dictionary<CarSlotIdentifier, CarPartSlot> _trackingData = new();

        private ICarStructureModule _structureModule;
        
        private CarSlotIdentifier[] _identifiers;

        /// <summary>
        /// Quality range read from the game settings on each Initialize; a part whose quality
        /// scores below 0 on it counts as invalid.
        /// </summary>
        private ScriptableValueRange m_QualityRange;
        
        #region Properties
        
        public static ChangeMultiplePartsTaskTracker Empty => new ();

        #endregion
        private ChangeMultiplePartsTaskTracker() : base(null, null)
        {
            
        }

        public ChangeMultiplePartsTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            m_QualityRange = Game.Instance.Database.Settings.CarPartsQualityRange;
            
            this.Car.GetModule(out _structureModule);
            if (Task is ChangeMultiplePartsTask changeMultiplePartsTask)
            {
                _castedTask = changeMultiplePartsTask;
                _identifiers = _castedTask.Parts;
            }

            foreach (CarSlotIdentifier identifier in _identifiers)
            {
                // Dictionary.Add throws on a repeated identifier, so the task's part list must not
                // contain duplicates.
                _trackingData.Add(identifier, null);
                if (_structureModule.TryGetSlot(identifier, out CarPartSlot slot))
                {
                    // Slots that already exist are hooked now; later slots arrive through
                    // OnSlotRegistered.
                    OnSlotRegistered(slot);
                }
            }
            _structureModule.OnSlotRegistered += OnSlotRegistered;
            _structureModule.OnSlotUnregistered += OnSlotUnregistered;
        }
        
        public override string GetTaskDescription()
        {
            return _castedTask.GetProgressDescription(GetMountedPartsAmount());
        }

        /// <summary>
        /// Counts slots that hold a non-original part with at least one holder mounted. For
        /// example, three slots holding one original part, one mounted new part and nothing give 1.
        /// </summary>
        private int GetMountedPartsAmount()
        {
            int result = 0;
            foreach (var trackingSlot in _trackingData.Values)
            {
                if (trackingSlot != null && trackingSlot.IsOccupied && trackingSlot.IsAttachedPartOriginal == false && trackingSlot.CarPart.HoldersModule.IsAnyHolderMounted())
                {
                    result++;
                }
            }

            return result;
        }

        private void RegisterSlot(CarPartSlot slot)
        {
            if (slot != null)
            {
                // Removes the handlers from any slot stored earlier under this identifier, so the
                // replaced slot no longer drives this tracker.
                if (_trackingData.TryGetValue(slot.Identifier, out CarPartSlot oldSlot))
                {
                    if (oldSlot != null)
                    {
                        oldSlot.OnPartAttached -= OnPartAttached;
                        oldSlot.OnPartDetached -= OnPartDetached;
                    }
                }

                _trackingData[slot.Identifier] = slot;
                slot.OnPartAttached += OnPartAttached;
                slot.OnPartDetached += OnPartDetached;
                // A part already in the slot has its holder mount events hooked as if it had just
                // been attached.
                if (slot.IsOccupied)
                {
                    OnPartAttached(slot.CarPart);
                }
            }
        }

        #region CallBacks

        private void OnPartAttached(CarPartBehaviour carPartBehaviour)
        {
            carPartBehaviour.HoldersModule.OnMountStateChanged += ValidateState;
            ValidateState();
        }

        private void OnPartDetached(CarPartBehaviour carPartBehaviour)
        {
            carPartBehaviour.HoldersModule.OnMountStateChanged -= ValidateState;
            ValidateState();
        }

        private void OnSlotRegistered(CarPartSlot slot)
        {
            // Slots that the task does not name are ignored.
            if (_identifiers.Contains(slot.Identifier))
            {
                RegisterSlot(slot);
                ValidateState();
            }
        }
        
        private void OnSlotUnregistered(CarPartSlot slot)
        {
            if (_trackingData.TryGetValue(slot.Identifier, out CarPartSlot oldSlot))
            {
                if (oldSlot != null)
                {
                    oldSlot.OnPartAttached -= OnPartAttached;
                    oldSlot.OnPartDetached -= OnPartDetached;

                    // The mount handler of the occupied part is removed as well, because the
                    // detach handler for this slot was just removed.
                    if (oldSlot.IsOccupied)
                    {
                        oldSlot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                    }
                }
                
                // The entry stays in the dictionary as null, so it still counts in AreAllOccupied
                // and makes that check fail.
                _trackingData[slot.Identifier] = null;
                ValidateState();
            }
        }


        #endregion

        /// <summary>
        /// The checks run in order and the first match wins. A missing or empty slot fails. An
        /// original part still in place means in progress. If all parts are replacements and all
        /// are mounted, the task completes, or gives MessCompleted when any quality is out of
        /// range. Otherwise, if every part has at least one holder mounted, the result is
        /// MessCompleted, and anything else fails. Example: all slots hold new parts and one is not
        /// fully mounted but has a holder mounted, which gives MessCompleted.
        /// </summary>
        protected override void ValidateState() 
        {
            if (AreAllOccupied() == false)
            {
                SetState(TaskState.Failed);
            }
            else if (IsAnyDefault() == true)
            {
                SetState(TaskState.InProgress);
            }
            else if (AreAllMounted())
            {
                SetState(AnyHasInvalidQuality() ? TaskState.MessCompleted : TaskState.Completed);
            }
            else if (IsAnyHolderMounted() == true)
            {
                SetState(TaskState.MessCompleted);
            }
            else
            {
                SetState(TaskState.Failed);
            }
            
            // Raised after every check, even when the state did not change, so the progress text
            // can refresh.
            this.OnProgressChanged();
        }
        
        /// <summary>
        /// Returns true only when every tracked part has at least one holder mounted. It runs after
        /// AreAllOccupied, so slots and parts are non-null here.
        /// </summary>
        private bool IsAnyHolderMounted()
        {
            foreach (CarPartSlot slot in _trackingData.Values)
            {
                if (slot.CarPart.HoldersModule.IsAnyHolderMounted() == false)
                {
                 return false;
                }
            }
            return true;
        }

        private bool IsAnyDefault()
        {
            foreach (CarPartSlot slot in _trackingData.Values)
            {
                if (slot.IsAttachedPartOriginal == true)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Original parts are skipped; any replacement whose quality scores below 0 on the settings
        /// range makes this true.
        /// </summary>
        private bool AnyHasInvalidQuality()
        {
            foreach (CarPartSlot slot in _trackingData.Values)
            {
                if (!slot.IsAttachedPartOriginal && m_QualityRange.EvaluateQuality(slot.CarPart.Quality) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool AreAllMounted()
        {
            foreach (CarPartSlot slot in _trackingData.Values)
            {
                // An original part counts as not mounted for this check.
                if (slot.IsAttachedPartOriginal || slot.IsMounted() == false)
                {
                 return false;
                }
            }
            return true;
        }
        
        private bool AreAllOccupied()
        {
            foreach (CarPartSlot slot in _trackingData.Values)
            {
                if (slot == null || slot.IsOccupied == false)
                {
                 return false;
                }
            }
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_structureModule != null)
            {
                _structureModule.OnSlotRegistered -= this.OnSlotRegistered;
                _structureModule.OnSlotUnregistered -= this.OnSlotUnregistered;
            }

            // Removes every slot handler and occupied-part handler added by RegisterSlot and
            // OnPartAttached, then empties the tracking data.
            foreach (CarPartSlot carPartSlot in _trackingData.Values)
            {
                if (carPartSlot != null)
                {
                    carPartSlot.OnPartAttached -= OnPartAttached;
                    carPartSlot.OnPartDetached -= OnPartDetached;

                    if (carPartSlot.IsOccupied)
                    {
                        carPartSlot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                    }
                }
            }
            
            _trackingData.Clear();
        }

        public void LoadState(TaskState state, long taskRefId)
        {
            CurrentState = state;
            this.m_TaskRefId = taskRefId;
        }
        
        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;
            if (job.TryGetTask(m_TaskRefId, out Task task))
            {
                Task = task;
                Initialize();
                // Evaluates again after rebinding, so the loaded state reflects the slots as they
                // are now.
                ValidateState();
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    public class ES3Type_ChangeMultiplePartsTaskTracker : ES3Type_ITaskTracker<ChangeMultiplePartsTaskTracker>
    {
        public override object Read<T>(ES3Reader reader)
        {
            ChangeMultiplePartsTaskTracker taskTracker = ChangeMultiplePartsTaskTracker.Empty;

            TaskState state = reader.ReadProperty<TaskState>();
            // Read positionally: the state first, then the task reference id.
            long taskId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            taskTracker.LoadState(state, taskId);
            
            return taskTracker;
        }
    }
}
