/*
 * Tracks rust removal on the car body. Initialize registers ValidateState for both RustRemoved and
 * RustCoverage updates on the car body module. ValidateState leaves the state untouched unless one
 * of those properties changed, then chooses Completed, MessCompleted or InProgress from the
 * removed and covered amounts. Dispose unregisters both handlers, and a save restores the state
 * and the task reference.
 */
using Dalmelix.Jobs;
using UnityEngine;
using ES3Types;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class RemoveRustTaskTracker : ITaskTracker
    {
        private ICarBodyModule m_CarBodyModule;
        private long m_TaskRefId;
        
        public static RemoveRustTaskTracker Empty { get { return new RemoveRustTaskTracker(); } }
        
        private RemoveRustTaskTracker() : base(null, null) { }

        public RemoveRustTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            Car.GetModule(out m_CarBodyModule);            
            // Both properties use the same handler, so a change to either one re-evaluates the
            // task.
            m_CarBodyModule.RegisterUpdate(PaintableProperty.RustRemoved, ValidateState);
            m_CarBodyModule.RegisterUpdate(PaintableProperty.RustCoverage, ValidateState);
        }

        protected override void ValidateState()
        {
            // Guards against a call before Initialize, such as on an Empty instance, and leaves
            // the current state as it is.
            if (m_CarBodyModule == null)
                return;
            
            // When neither property changed, returns without setting any state, so the loaded or
            // earlier state is kept.
            if (!m_CarBodyModule.HasChanged(PaintableProperty.RustRemoved) &&
                !m_CarBodyModule.HasChanged(PaintableProperty.RustCoverage))
            {
                return;
            }

            var rustRemovalProgress = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.RustRemoved);
            

            // Full removal, meaning a normalized value of about one, gives Completed.
            if (Mathf.Approximately(1f, rustRemovalProgress))
            {
                SetState(TaskState.Completed);
            }
            else
            {
                var rustCoverage = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.RustCoverage);
                // For example, a removal of 0.4, or none removed with a coverage of 0.2, gives
                // MessCompleted; InProgress needs both values to be zero.
                if (rustRemovalProgress > 0f || rustCoverage > 0f)
                {
                    SetState(TaskState.MessCompleted);
                }
                else
                {
                    SetState(TaskState.InProgress);                    
                }
            }
        }
        
        public override void Dispose()
        {            
            base.Dispose();

            if (m_CarBodyModule != null)
            {
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.RustRemoved, ValidateState);
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.RustCoverage, ValidateState);
            }
        }

        public void LoadState(TaskState state, long taskRefId)
        {
            CurrentState = state;
            m_TaskRefId = taskRefId;
        }
        
        /// <summary>
        /// If the job has no task with the saved reference, the tracker stays unsubscribed and
        /// keeps the loaded state.
        /// </summary>
        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;

            if (job.TryGetTask(m_TaskRefId, out var task))
            {
                Task = task;
                Initialize();
                ValidateState();
            }
        }       
    }
    
    public class ES3Type_RemoveRustTaskTracker : ES3Type_ITaskTracker<RemoveRustTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            RemoveRustTaskTracker instance = RemoveRustTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
