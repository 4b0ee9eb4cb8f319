/*
 * Tracks polishing the car's paint. Initialize registers ValidateState for PaintPolish updates on
 * the car body module. ValidateState maps the normalized polish amount to a state, and the
 * wasCompleted flag stops the task from returning to InProgress once it has reached either
 * completed state. Dispose unregisters the handler, and a save restores the state and the task
 * reference.
 */
using Dalmelix.Jobs;
using UnityEngine;
using ES3Types;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class PolishPaintTaskTracker : ITaskTracker
    {
        private ICarBodyModule m_CarBodyModule;
        private long m_TaskRefId;
        /// <summary>
        /// This flag is not saved; LoadState sets it again from the saved state.
        /// </summary>
        private bool wasCompleted = false;
        
        public static PolishPaintTaskTracker Empty { get { return new PolishPaintTaskTracker(); } }
        
        private PolishPaintTaskTracker() : base(null, null) { }

        public PolishPaintTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            Car.GetModule(out m_CarBodyModule);
            
            m_CarBodyModule.RegisterUpdate(PaintableProperty.PaintPolish, ValidateState);
        }

        protected override void ValidateState()
        {
            // While PaintPolish is unchanged, the state is InProgress whatever wasCompleted says.
            if (!m_CarBodyModule.HasChanged(PaintableProperty.PaintPolish))
            {
                SetState(TaskState.InProgress);
                return;
            }
            
            // For example, reaching one gives Completed and sets wasCompleted; a later drop to
            // zero then gives MessCompleted rather than InProgress.
            var polishProgress = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.PaintPolish);

            if (Mathf.Approximately(1f, polishProgress))
            {
                SetState(TaskState.Completed);
                wasCompleted = true;
            }
            else if (Mathf.Approximately(0f, polishProgress) && !wasCompleted)
            {
                SetState(TaskState.InProgress);
            }
            else
            {
                SetState(TaskState.MessCompleted);
                wasCompleted = true;
            }
        }
        
        public override void Dispose()
        {
            base.Dispose();
            
            if (m_CarBodyModule != null)
            {
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.PaintPolish, ValidateState);
            }
        }

        public void LoadState(TaskState state, long taskRefId)
        {
            CurrentState = state;
            m_TaskRefId = taskRefId;
            // Rebuilds the flag from the saved state, so the rule that blocks a return to
            // InProgress still applies after loading.
            wasCompleted = state.IsCompleted();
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
    
    [UnityEngine.Scripting.Preserve]
    public class ES3Type_PolishPaintTaskTracker : ES3Type_ITaskTracker<PolishPaintTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            PolishPaintTaskTracker instance = PolishPaintTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
