/*
 * Tracks painting the whole car body in one paint. Initialize registers ValidateState for
 * PaintPolish updates on the car body module and takes the paint from the PaintCarTask. When the
 * task tracks mess, it also spawns a car-wide mess computer under the jobs module. ValidateState
 * keeps the task InProgress while the body has no PaintPolish; after that it maps total paint
 * progress to Completed, InProgress or MessCompleted. Dispose unregisters the handler and destroys
 * the mess object, and a save restores the state and the task reference.
 */
using UnityEngine;
using UnityEngine.Events;
using Dalmelix.Jobs;
using Dalmelix.Mess;
using ES3Types;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class PaintCarTaskTracker : ITaskTracker
    {
        private ICarBodyModule m_CarBodyModule;
        /// <summary>
        /// Present only when the task's TrackMess is set; Dispose destroys its game object.
        /// </summary>
        private CarPaintedMessComputer m_MessComputer;

        private PaintColorData m_Paint;

        private long m_TaskRefId;
        
        public static PaintCarTaskTracker Empty { get { return new PaintCarTaskTracker(); } }
        
        private PaintCarTaskTracker() : base(null, null) { }

        public PaintCarTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            Car.GetModule(out m_CarBodyModule);
            
            // The trigger is PaintPolish updates, not paint coverage, so the state is re-evaluated
            // when polish changes.
            m_CarBodyModule.RegisterUpdate(PaintableProperty.PaintPolish, ValidateState);

            if (Task is PaintCarTask task)
            {
                m_Paint = task.Paint;

                if (task.TrackMess)
                {
                    // Runs after m_Paint is assigned, because SpawnPaintMess passes it to Setup.
                    SpawnPaintMess(Car);
                }
            }
        }

        private void SpawnPaintMess(Car car)
        {
            var jobsModule = Car.GetModule<ICarJobsModule>();
            var gameObject = Object.Instantiate(BlackboardSystem.Blackboard.Instance.GetValue<GameObject>("paint_car_mess"), jobsModule.transform);
            var result = gameObject.GetComponent<CarPaintedMessComputer>();
            result.Setup(car, m_Paint);

            m_MessComputer = result;
        }

        protected override void ValidateState()
        {
            // Without any PaintPolish on the body, paint progress is not checked at all and the
            // task stays InProgress.
            if (!m_CarBodyModule.Has(PaintableProperty.PaintPolish))
            {
                SetState(TaskState.InProgress);
                return;
            }
            
            // With polish present: a progress of one gives Completed, zero gives InProgress, and a
            // value such as 0.5 gives MessCompleted.
            var paintProgress = GetPaintProgress();

            if (Mathf.Approximately(1f, paintProgress))
            {
                SetState(TaskState.Completed);
            }
            else if (Mathf.Approximately(0f, paintProgress))
            {
                SetState(TaskState.InProgress);
            }
            else
            {
                SetState(TaskState.MessCompleted);
            }
        }

        /// <summary>
        /// When no pixel on the whole body has FreshPaintCoverage, returns 0 without asking for the
        /// total paint progress.
        /// </summary>
        private float GetPaintProgress()
        {
            if (m_CarBodyModule.CalculatePixels(PaintableProperty.FreshPaintCoverage) == 0)
            {
                return 0f;
            }
            
            return m_CarBodyModule.CalculateTotalPaintProgress(m_Paint);
        }

        /// <summary>
        /// The null checks let Dispose run on an Empty instance that was never initialized.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            
            if (m_CarBodyModule != null)
            {
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.PaintPolish, ValidateState);
            }
            
            if (m_MessComputer != null)
            {
                Object.Destroy(m_MessComputer.gameObject);
            }
            
            m_CarBodyModule = null;
            m_MessComputer = null;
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
    public class ES3Type_PaintCarTaskTracker : ES3Type_ITaskTracker<PaintCarTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            PaintCarTaskTracker instance = PaintCarTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
