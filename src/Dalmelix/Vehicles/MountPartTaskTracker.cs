/*
 * Tracks a task to mount a part into one car slot and turns the slot's condition into a task
 * state. Initialize, run by the constructor or by LoadInitialize, reads the target slot from the
 * MountPartTask and subscribes to the structure module's slot register and unregister events. For
 * the matching slot it also hooks attach and detach, and for an attached part it hooks the holders
 * module's mount-state changes. Each of these events ends in ValidateState, which reads the live
 * slot and part. Dispose removes the handlers, and a save restores only the state and the task
 * reference.
 */
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using ES3Types;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class MountPartTaskTracker : ITaskTracker
    {
        /// <summary>
        /// The registered slot matching SlotIdentifier, or null while no such slot is registered;
        /// ValidateState reports Failed while it is null.
        /// </summary>
        private CarPartSlot m_Slot;
        private ICarStructureModule m_StructureModule;
        
        /// <summary>
        /// Set only by LoadState; LoadInitialize uses it to look the task up in the job.
        /// </summary>
        private long m_TaskRefId;        
        /// <summary>
        /// Settings range used by HasInvalidQuality; a part whose evaluated quality is below zero
        /// counts as invalid.
        /// </summary>
        private ScriptableValueRange m_QualityRange;
        
                                
        public CarSlotIdentifier SlotIdentifier { get; private set; }

        /// <summary>
        /// Builds a new instance with no task or car on each access; the reader fills it through
        /// LoadState, and LoadInitialize completes it.
        /// </summary>
        public static MountPartTaskTracker Empty { get { return new MountPartTaskTracker(); } }

        private MountPartTaskTracker() : base(null, null) { }

        public MountPartTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            m_QualityRange = MELRALIX.Game.Instance.Database.Settings.CarPartsQualityRange;
            Car.GetModule(out m_StructureModule);
            
            if (Task is MountPartTask mountPartTask)
            {
                // If Task is not a MountPartTask, SlotIdentifier keeps its default value and the
                // lookup below uses that value.
                SlotIdentifier = mountPartTask.Part;
            }
            
            // Covers a slot that was registered before this tracker existed; slots registered
            // later arrive through the event subscribed below.
            if (m_StructureModule.TryGetSlot(SlotIdentifier, out m_Slot))
            {
                OnSlotRegistered(m_Slot);
            }
            
            m_StructureModule.OnSlotRegistered += OnSlotRegistered;
            m_StructureModule.OnSlotUnregistered += OnSlotUnregistered;
            
        }
        
        
        
        /// <summary>
        /// Ignores slots with other identifiers. Attach and detach are hooked before the first
        /// check, so a change after this point is not missed. An occupied slot goes through
        /// OnSlotPartAttached, which also hooks the part's mount state; an empty slot is validated
        /// directly.
        /// </summary>
        private void OnSlotRegistered(CarPartSlot slot)
        {
            if (SlotIdentifier == slot.Identifier)
            {
                m_Slot = slot;
                m_Slot.OnPartAttached += OnSlotPartAttached;
                m_Slot.OnPartDetached += OnSlotPartDettached;
            
                if (m_Slot.IsOccupied)
                {
                    OnSlotPartAttached(m_Slot.CarPart);
                }
                else
                {
                    ValidateState();
                }
            }
        }

        /// <summary>
        /// Matches by reference to the tracked slot and unhooks the slot and part handlers before
        /// clearing it, so the ValidateState call that follows reports Failed.
        /// </summary>
        private void OnSlotUnregistered(CarPartSlot slot)
        {
            if (m_Slot == slot)
            {
                m_Slot.OnPartAttached -= OnSlotPartAttached;
                m_Slot.OnPartDetached -= OnSlotPartDettached;
                if (m_Slot.IsOccupied)
                {
                    m_Slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                }
                m_Slot = null;
                ValidateState();
            }
        }



        /// <summary>
        /// Hooks the part's mount-state event, so tightening or loosening its holders triggers a
        /// new evaluation.
        /// </summary>
        private void OnSlotPartAttached(CarPartBehaviour carPart)
        {
            carPart.HoldersModule.OnMountStateChanged += ValidateState;
            ValidateState();
        }

        /// <summary>
        /// Unhooks the leaving part before re-evaluating, so later changes to that part no longer
        /// reach this tracker.
        /// </summary>
        private void OnSlotPartDettached(CarPartBehaviour carPart)
        {
            carPart.HoldersModule.OnMountStateChanged -= ValidateState;
            ValidateState();
        }
        
        

        /// <summary>
        /// Checks in order: no slot gives Failed; an empty slot gives InProgress; a fully mounted
        /// part gives Completed, or Failed when its quality is invalid; a part with only some
        /// holders mounted gives MessCompleted; a part with no holder mounted gives Failed.
        /// </summary>
        protected override void ValidateState()
        {
            if (m_Slot == null)
            {
                SetState(TaskState.Failed);
                return;
            }
            
            if (!m_Slot.IsOccupied)
            {
                SetState(TaskState.InProgress);
                return;
            }

            if (m_Slot.CarPart.HoldersModule.IsMounted())
            {
                SetState(HasInvalidQuality() ? TaskState.Failed : TaskState.Completed);                
            }
            else if (m_Slot.CarPart.HoldersModule.IsAnyHolderMounted())
            {
                SetState(TaskState.MessCompleted);
            }
            else
            {
                SetState(TaskState.Failed);                
            }
        }

        /// <summary>
        /// Needs m_Slot to be set and occupied, because it reads the part's Quality directly.
        /// </summary>
        public bool HasInvalidQuality()
        {
            return m_QualityRange.EvaluateQuality(m_Slot.CarPart.Quality) < 0f;
        }
        
        /// <summary>
        /// Removes handlers in the same pairs that Initialize and OnSlotRegistered added; the null
        /// checks cover an Empty instance that was never initialized.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_Slot != null)
            {
                m_Slot.OnPartAttached -= OnSlotPartAttached;
                m_Slot.OnPartDetached -= OnSlotPartDettached;
                if (m_Slot.IsOccupied)
                {
                    m_Slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                }
            }

            if (m_StructureModule != null)
            {
                m_StructureModule.OnSlotRegistered -= OnSlotRegistered;
                m_StructureModule.OnSlotUnregistered -= OnSlotUnregistered;
            }
        }

        /// <summary>
        /// Sets the saved state without running validation; LoadInitialize recomputes it once the
        /// car and task are known.
        /// </summary>
        public void LoadState(TaskState state, long taskRefId)
        {
            CurrentState = state;
            m_TaskRefId = taskRefId;
        }
        
        /// <summary>
        /// If the job has no task with the saved reference, nothing is subscribed and the loaded
        /// state stays as it is.
        /// </summary>
        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;

            if (job.TryGetTask(m_TaskRefId, out var task))
            {
                Task = task;
                Initialize();
                // Runs even when Initialize already validated through OnSlotRegistered, so a slot
                // that is missing on load still ends in Failed.
                ValidateState();
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    public class ES3Type_MountPartTaskTracker : ES3Type_ITaskTracker<MountPartTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            MountPartTaskTracker instance = MountPartTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
