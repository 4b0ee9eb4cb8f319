/*
 * Tracks a fluid change on a car: the matching container must first be seen empty, and only after
 * that is its refill level scored into a task state. The tracker locates the container through the
 * car's structure module and follows container register and unregister events. Every amount change
 * reruns ValidateState. The emptied flag is saved with the state and the task reference, so a
 * change that was partly done survives a reload. Loading goes through Empty, then LoadState, then
 * LoadInitialize, which rebinds the car and the task and checks the state again.
 */
using ES3Types;
using Dalmelix.Fluids;
using Dalmelix.Jobs;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Toolbox;
using UnityEngine;
using Task = Dalmelix.Jobs.Task;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class ChangeFluidTaskTracker : ITaskTracker
    {
        private CarFluidContainer m_FluidContainer;
        private CarFluidIdentifier m_Identifier;
        private ICarStructureModule m_StructureModule;
        private bool m_UseContainerAmount;
        private ValueRange m_AmountRange;
        
        private long m_TaskRefId;
        
        #region Properties

        /// <summary>
        /// Set to true the first time the watched container is found empty; after that only
        /// LoadState can change it.
        /// </summary>
        public bool WasCleared { get; private set; }

        public static ChangeFluidTaskTracker Empty => new ();

        #endregion
        
        private ChangeFluidTaskTracker() : base(null, null)
        {
            
        }

        public ChangeFluidTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            m_StructureModule = this.Car.GetModule<ICarStructureModule>();
            if (Task is ChangeFluidTask changeFluidTask)
            {
                m_Identifier = changeFluidTask.Fluid;
                m_UseContainerAmount = changeFluidTask.UseContainerAmount;
                m_AmountRange = changeFluidTask.AmountRange;
            }
            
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
                m_FluidContainer.Container.OnAmountChanged += OnAmountChanged;
                ValidateState();
            }
        }
        
        private void OnFluidContainerUnregistered(CarFluidContainer container)
        {
            if (container == m_FluidContainer)
            {
                m_FluidContainer.Container.OnAmountChanged -= OnAmountChanged;
                m_FluidContainer = null;
                // The container was just released, so this call returns at once and the state
                // stays as it was last evaluated.
                ValidateState();
            }
        }

        private void OnAmountChanged()
        {
            ValidateState();
        }

        #endregion

        protected override void ValidateState()
        {
            if (m_FluidContainer == null)
            {
                return;
            }

            // Example: the fill drops to zero and the flag is set; a later refill that scores
            // quality 1 gives Completed. Before any emptying, no state is set at all.
            if (WasCleared == false)
            {
                if (m_FluidContainer.Container.IsEmpty)
                {
                    WasCleared = true;
                }
            }

            if (WasCleared == false)
            {
                return;
            }
            
            // Quality is the container's AmountQuality or m_AmountRange at the normalized fill:
            // below 0 fails, about 1 completes, and anything else gives MessCompleted.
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
                m_FluidContainer.Container.OnAmountChanged -= this.OnAmountChanged;
            }
        }

        public void LoadState(TaskState state, long taskRefId, bool wasCleared)
        {
            CurrentState = state;
            this.m_TaskRefId = taskRefId;
            this.WasCleared = wasCleared;
        }

        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;
            if (job.TryGetTask(m_TaskRefId, out Task task))
            {
                Task = task;
                Initialize();
                // Checks the restored state against the current fill. When a container was found,
                // Initialize has already validated once, and this second pass gives the same
                // result.
                ValidateState();
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    public class ES3Type_ChangeFluidTaskTracker : ES3Type_ITaskTracker<ChangeFluidTaskTracker>
    {
        public override void Write(object obj, ES3Writer writer)
        {
            ChangeFluidTaskTracker instance = (ChangeFluidTaskTracker) obj;
            
            // The property order must match Read: state, task reference id, then the cleared flag.
            // Task must be set, because its RefID is written.
            writer.WriteProperty("State", instance.CurrentState);
            writer.WriteProperty("Task", instance.Task.RefID);
            writer.WriteProperty("WasCleared", instance.WasCleared);
        }

        public override async System.Threading.Tasks.Task WriteAsync(object obj, ES3Writer writer)
        {
            ChangeFluidTaskTracker instance = (ChangeFluidTaskTracker) obj;

            // Writes the same properties in the same order as Write, awaiting each one before the
            // next.
            await writer.WritePropertyAsync("State", instance.CurrentState);
            await writer.WritePropertyAsync("Task", instance.Task.RefID);
            await writer.WritePropertyAsync("WasCleared", instance.WasCleared);
        }

        public override object Read<T>(ES3Reader reader)
        {
            ChangeFluidTaskTracker taskTracker = ChangeFluidTaskTracker.Empty;

            TaskState state = reader.ReadProperty<TaskState>();
            long taskId = reader.ReadProperty<long>(ES3Type_long.Instance);
            // Read positionally, in the order Write emits them.
            bool wasCleared = reader.ReadProperty<bool>();
            
            taskTracker.LoadState(state, taskId, wasCleared);
            
            return taskTracker;
        }
    }
}
