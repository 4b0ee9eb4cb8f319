/*
 * Tracks a polish-filling task on the car body. Initialize registers ValidateState for FillPolish
 * updates on the car body module. ValidateState maps the body's FillPolish to a state: Completed
 * when none is present, InProgress while it is unchanged, and otherwise according to its
 * normalized amount. Dispose unregisters the handler, and a save restores the state and the task
 * reference.
 */
using Dalmelix.Jobs;
using UnityEngine;
using ES3Types;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class PolishFillTaskTracker : ITaskTracker
    {
        private ICarBodyModule m_CarBodyModule;
        private long m_TaskRefId;
        
        public static PolishFillTaskTracker Empty { get { return new PolishFillTaskTracker(); } }
        
        private PolishFillTaskTracker() : base(null, null) { }

        public PolishFillTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        /// <summary>
        /// Unlike most trackers here, the task is not read, so any task type is accepted.
        /// </summary>
        private void Initialize()
        {
            Car.GetModule(out m_CarBodyModule);
            
            m_CarBodyModule.RegisterUpdate(PaintableProperty.FillPolish, ValidateState);
        }

        protected override void ValidateState()
        {
            // A body with no FillPolish at all counts as Completed.
            if (!m_CarBodyModule.Has(PaintableProperty.FillPolish))
            {
                SetState(TaskState.Completed);
                return;
            }
            
            // While FillPolish is present but unchanged, the task stays InProgress.
            if (!m_CarBodyModule.HasChanged(PaintableProperty.FillPolish))
            {
                SetState(TaskState.InProgress);
                return;
            }
            
            // An amount of one gives Completed, zero gives InProgress, and a value such as 0.3
            // gives MessCompleted.
            var polishProgress = m_CarBodyModule.CalculateNormalizedAmount(PaintableProperty.FillPolish);

            if (Mathf.Approximately(1f, polishProgress))
            {
                SetState(TaskState.Completed);
            }
            else if (Mathf.Approximately(0f, polishProgress))
            {
                SetState(TaskState.InProgress);
            }
            else
            {
                SetState(TaskState.MessCompleted);
            }
        }
        
        public override void Dispose()
        {            
            base.Dispose();

            if (m_CarBodyModule != null)
            {
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.FillPolish, ValidateState);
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
    
    [UnityEngine.Scripting.Preserve]
    public class ES3Type_PolishFillTraskTracker : ES3Type_ITaskTracker<PolishFillTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            PolishFillTaskTracker instance = PolishFillTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
