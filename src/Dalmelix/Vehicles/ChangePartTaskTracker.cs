/*
 * Tracks one part-replacement task on a car by watching the slot named in the task and turning
 * that slot's occupancy and mounting into a task state. Initialize resolves the slot from the
 * car's structure module, and the module's registration events let a slot that appears or
 * disappears later be picked up or dropped. Slot attach and detach events and the mount-state
 * event of the part in the slot all lead to ValidateState, which calls SetState. A tracker loaded
 * from a save is built through Empty and LoadState, and only starts watching the car once
 * LoadInitialize supplies the car and the task.
 */
using System;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Vehicles {

    [Serializable]
    public class ChangePartTaskTracker : ITaskTracker {
        
        #region Publics

        /// <summary>
        /// Only set in Initialize, and only when the task is a ChangePartTask; otherwise it keeps
        /// the identifier type's default value.
        /// </summary>
        public CarSlotIdentifier SlotIdentifier { get; private set; }

        /// <summary>
        /// Each access builds a new tracker with no task or car; the save reader uses it and fills
        /// it in through LoadState and LoadInitialize.
        /// </summary>
        public static ChangePartTaskTracker Empty => new ChangePartTaskTracker();

        #endregion

        #region Fields

        private CarPartSlot m_Slot;
        private ICarStructureModule m_StructureModule;
        /// <summary>
        /// Reference id of the task, restored from the save and resolved against the job in
        /// LoadInitialize.
        /// </summary>
        private long m_TaskRefId;
        /// <summary>
        /// Range used to score a part's quality; a negative score turns a finished task into
        /// MessCompleted.
        /// </summary>
        private ScriptableValueRange m_QualityRange;

        #endregion

        #region Constructor

        private ChangePartTaskTracker() : base(null, null) { }

        public ChangePartTaskTracker(Dalmelix.Jobs.Task task, Car car) : base(task, car) {
            Initialize();
        }

        public void Initialize() {
            m_QualityRange = Game.Instance.Database.Settings.CarPartsQualityRange;
            
            m_StructureModule = Car.GetModule<ICarStructureModule>();
            if (Task is ChangePartTask castedTask) {
                SlotIdentifier = castedTask.Part;
            }
            // A slot that already exists is wired at once; the subscriptions below catch a slot
            // that registers later.
            if (m_StructureModule.TryGetSlot(SlotIdentifier, out m_Slot)) {
                OnSlotRegistered(m_Slot);
            }

            m_StructureModule.OnSlotRegistered += OnSlotRegistered;
            m_StructureModule.OnSlotUnregistered += OnSlotUnregistered;
        }
        
        #endregion

        #region Callbacks

        private void OnSlotRegistered(CarPartSlot slot) {
            // Every slot of the car raises this event, so only the one matching the task's
            // identifier is kept.
            if (SlotIdentifier == slot.Identifier) {
                m_Slot = slot;
                m_Slot.OnPartAttached += OnSlotPartAttached;
                m_Slot.OnPartDetached += OnSlotPartDettached;
                // A part already in the slot goes through the attach path so that its mount-state
                // event is subscribed too.
                if (m_Slot.IsOccupied) {
                    OnSlotPartAttached(m_Slot.CarPart);
                }
                else {
                    ValidateState();
                }
            }
        }

        private void OnSlotUnregistered(CarPartSlot slot) {
            if (m_Slot == slot) {
                // The mount-state handler has to come off the current part before the slot
                // reference is cleared; with m_Slot null, the ValidateState call below sets
                // Failed.
                if (m_Slot.IsOccupied) {
                    m_Slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                }
                m_Slot.OnPartAttached -= OnSlotPartAttached;
                m_Slot.OnPartDetached -= OnSlotPartDettached;
                m_Slot = null;
                ValidateState();
            }
        }

        private void OnSlotPartAttached(CarPartBehaviour carPart) {
            carPart.HoldersModule.OnMountStateChanged += ValidateState;
            ValidateState();
        }

        private void OnSlotPartDettached(CarPartBehaviour carPart) {
            carPart.HoldersModule.OnMountStateChanged -= ValidateState;
            ValidateState();
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run in order and the first match wins. A missing or empty slot is Failed, and the
        /// original part still in place is InProgress. A fully mounted new part is Completed, or
        /// MessCompleted when its quality scores below zero. A partly mounted new part is
        /// MessCompleted, and a new part with no holder mounted is Failed. For example, a
        /// replacement with all holders mounted whose quality scores -0.2 ends as MessCompleted.
        /// </summary>
        protected override void ValidateState() {
            if (m_Slot == null) {
                SetState(TaskState.Failed);
                return;
            }

            if (m_Slot.IsOccupied == false) {
                SetState(TaskState.Failed);
                return;
            }

            if (m_Slot.IsAttachedPartOriginal) {
                SetState(TaskState.InProgress);
                return;
            }

            if (m_Slot.CarPart.HoldersModule.IsMounted()) {
                SetState(HasInvalidQuality() ? TaskState.MessCompleted : TaskState.Completed);
                return;
            }

            if (m_Slot.CarPart.HoldersModule.IsAnyHolderMounted()) {
                SetState(TaskState.MessCompleted);
                return;
            }

            SetState(TaskState.Failed);
        }
        
        /// <summary>
        /// Reads the part in the slot, so it needs an occupied slot; ValidateState only calls it
        /// after checking that.
        /// </summary>
        public bool HasInvalidQuality() => m_QualityRange.EvaluateQuality(m_Slot.CarPart.Quality) < 0f;
        
        public override void Dispose() {
            // Listeners are cleared first, then the tracker detaches from the slot, the current
            // part and the structure module.
            base.Dispose();
            
            if (m_Slot != null) {
                if (m_Slot.IsOccupied) {
                    m_Slot.CarPart.HoldersModule.OnMountStateChanged -= ValidateState;
                }
                m_Slot.OnPartAttached -= OnSlotPartAttached;
                m_Slot.OnPartDetached -= OnSlotPartDettached;
            }

            if (m_StructureModule != null) {
                m_StructureModule.OnSlotRegistered -= OnSlotRegistered;
                m_StructureModule.OnSlotUnregistered -= OnSlotUnregistered;
            }
        }
        
        #endregion
        
        #region ES3 Loading
        
        public void LoadState(TaskState state, long taskRefId) {
            // Sets the state directly rather than through SetState, so loading raises no
            // StateChanged event and plays no audio.
            CurrentState = state;
            m_TaskRefId = taskRefId;
        }
        
        public override void LoadInitialize(Car car, Dalmelix.Jobs.Job job) {
            Car = car;
            // If the saved task id is not found in the job, the tracker keeps no task and is never
            // wired to the car.
            if (job.TryGetTask(m_TaskRefId, out Dalmelix.Jobs.Task task)) {
                Task = task;
                Initialize();
                ValidateState();
            }
        }
        
        #endregion
    }
    
}
