/*
 * Tracks whether the car's fluid container that matches a task's fluid identifier holds an
 * acceptable amount, and turns that quality into a task state. The tracker finds the container
 * through the car's structure module. It also follows the module's register and unregister events,
 * so it attaches to a matching container that appears later. Every change in the container's
 * amount reruns ValidateState. When loading, the ES3 reader builds an empty tracker and LoadState
 * stores the saved state and task reference; LoadInitialize must run after that to bind the car,
 * resolve the task from the job and start listening.
 */
using ES3Types;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using Toolbox;
using UnityEngine;
using Task = Dalmelix.Jobs.Task;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class AddFluidTaskTracker : ITaskTracker
    {
        /// <summary>
        /// Container being watched; null while the car has no registered container with the tracked
        /// identifier.
        /// </summary>
        private CarFluidContainer m_FluidContainer;
        private CarFluidIdentifier m_Identifier;
        private ICarStructureModule m_StructureModule;
        private bool m_UseContainerAmount;
        private ValueRange m_AmountRange;

        /// <summary>
        /// Holds the task reference between LoadState and LoadInitialize, so the task can be looked
        /// up in the job after loading.
        /// </summary>
        private long m_TaskRefId;

        #region Properties

        public static AddFluidTaskTracker Empty => new ();

        #endregion
        
        /// <summary>
        /// Reached only through Empty, which the save reader uses; car and task stay null until
        /// LoadInitialize assigns them.
        /// </summary>
        private AddFluidTaskTracker() : base(null, null)
        {
            
        }

        public AddFluidTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            m_StructureModule = this.Car.GetModule<ICarStructureModule>();
            if (Task is AddFluidTask addFluidTask)
            {
                m_Identifier = addFluidTask.Fluid;
                m_UseContainerAmount = addFluidTask.UseContainerAmount;
                m_AmountRange = addFluidTask.AmountRange;
            }
            
            // TryGetFluid fills m_FluidContainer directly, and the registered handler then
            // subscribes to its amount changes and evaluates the state once.
            if (m_StructureModule.TryGetFluid(m_Identifier, out m_FluidContainer))
            {
                this.OnFluidContainerRegistered(m_FluidContainer);
            }
            m_StructureModule.OnFluidContainerRegistered += this.OnFluidContainerRegistered;
            m_StructureModule.OnFluidContainerUnregistered += this.OnFluidContainerUnregistered;
        }


        #region CallBacks

        private void OnFluidContainerRegistered(CarFluidContainer container)
        {
            if (m_Identifier == container.Identifier)
            {
                m_FluidContainer = container;
                m_FluidContainer.Container.OnAmountChanged += ValidateState;
                ValidateState();
            }
        }
        
        private void OnFluidContainerUnregistered(CarFluidContainer container)
        {
            // Only the watched container is released, and the task state is left as it was last
            // evaluated.
            if (container == m_FluidContainer)
            {
                m_FluidContainer.Container.OnAmountChanged -= ValidateState;
                m_FluidContainer = null;
            }
        }

        #endregion

        protected override void ValidateState()
        {
            // A quality below 0 fails, about 1 completes, and anything between gives
            // MessCompleted. Without a tracked container the state stays as it is.
            if (m_FluidContainer == null)
            {
                return;
            }

            // Quality comes from the container's own AmountQuality, or from m_AmountRange scored
            // at the container's normalized fill.
            float quality = m_UseContainerAmount ? m_FluidContainer.AmountQuality : m_AmountRange.EvaluateQuality(m_FluidContainer.Container.NormalizedFill);
            if (quality < 0)
            {
                SetState(TaskState.Failed);
                return;
            }

            if (Mathf.Approximately(1, quality))
            {
                SetState(TaskState.Completed);
                return;
            }
            
            SetState(TaskState.MessCompleted);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (m_StructureModule != null)
            {
                m_StructureModule.OnFluidContainerRegistered -= this.OnFluidContainerRegistered;
                m_StructureModule.OnFluidContainerUnregistered -= this.OnFluidContainerUnregistered;
            }

            if (m_FluidContainer != null)
            {
                m_FluidContainer.Container.OnAmountChanged -= this.ValidateState;
            }
        }

        public void LoadState(TaskState state, long taskRefId)
        {
            // The state is assigned directly rather than through SetState, before any task or car
            // is attached.
            CurrentState = state;
            this.m_TaskRefId = taskRefId;
        }

        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;
            // If the job no longer holds the referenced task, the tracker stays unbound and keeps
            // the loaded state.
            if (job.TryGetTask(m_TaskRefId, out Task task))
            {
                Task = task;
                Initialize();
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    public class ES3Type_AddFluidTaskTracker : ES3Type_ITaskTracker<AddFluidTaskTracker>
    {
        public override object Read<T>(ES3Reader reader)
        {
            AddFluidTaskTracker taskTracker = AddFluidTaskTracker.Empty;

            TaskState state = reader.ReadProperty<TaskState>();
            // Reads take the properties positionally: the state first, then the task reference id.
            long taskId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            taskTracker.LoadState(state, taskId);
            
            return taskTracker;
        }
    }
}
