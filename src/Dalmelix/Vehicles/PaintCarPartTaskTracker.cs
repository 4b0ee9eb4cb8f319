/*
 * Tracks painting one car part in a given paint. Initialize registers ValidateState for
 * PaintCoverage updates on the car body module and takes the paint and part from the
 * PaintCarPartTask. When the task tracks mess, it also spawns a mess computer under the jobs
 * module. ValidateState maps the part's paint progress to Completed at one, InProgress at zero and
 * MessCompleted in between. Dispose unregisters the handler and destroys the mess object, and a
 * save restores the state and the task reference.
 */
using Dalmelix.Jobs;
using Dalmelix.Mess;
using ES3Types;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class PaintCarPartTaskTracker : ITaskTracker
    {
        private PaintColorData m_Paint;
        private CarSlotIdentifier m_CarPart;
        private ICarBodyModule m_CarBodyModule;
        
        /// <summary>
        /// Exists only when the task's TrackMess is set; Dispose destroys its game object.
        /// </summary>
        private CarPartPaintedMessComputer m_MessComputer;
        private long m_TaskRefId;
        
        public static PaintCarPartTaskTracker Empty { get { return new PaintCarPartTaskTracker(); } }
        
        private PaintCarPartTaskTracker() : base(null, null) { }

        public PaintCarPartTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            Car.GetModule(out m_CarBodyModule);

            // Registered before the task type check, so updates are handled even when Task is not
            // a PaintCarPartTask.
            m_CarBodyModule.RegisterUpdate(PaintableProperty.PaintCoverage, ValidateState);
            
            if (Task is PaintCarPartTask task)
            {
                m_Paint = task.Paint;
                m_CarPart = task.CarPart;

                if (task.TrackMess)
                {
                    // Runs after m_Paint and m_CarPart are assigned, because SpawnPaintMess passes
                    // both to Setup.
                    SpawnPaintMess(Car);
                }
            }            
        }
        
        /// <summary>
        /// Instantiates the blackboard prefab stored under the mess key as a child of the jobs
        /// module's transform, then sets up its mess computer with the car, part and paint.
        /// </summary>
        private void SpawnPaintMess(Car car)
        {
            var jobsModule = Car.GetModule<ICarJobsModule>();
            var gameObject = Object.Instantiate(BlackboardSystem.Blackboard.Instance.GetValue<GameObject>("paint_car_part_mess"), jobsModule.transform);
            var result = gameObject.GetComponent<CarPartPaintedMessComputer>();
            result.Setup(car, m_CarPart, m_Paint);

            m_MessComputer = result;
        }        
        
        /// <summary>
        /// Mathf.Approximately allows for float error. For example, 0.9999999 counts as one and
        /// gives Completed, 0 gives InProgress, and 0.4 gives MessCompleted.
        /// </summary>
        protected override void ValidateState()
        {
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
        /// The null checks let Dispose run on an Empty instance that was never initialized; the
        /// fields are cleared afterwards.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            
            if (m_CarBodyModule != null)
            {
                m_CarBodyModule.UnregisterUpdate(PaintableProperty.PaintCoverage, ValidateState);
            }
            
            if (m_MessComputer != null)
            {
                Object.Destroy(m_MessComputer.gameObject);
            }

            m_MessComputer = null;
            m_CarBodyModule = null;
        }
        
        /// <summary>
        /// When the part has no pixels with FreshPaintCoverage, returns 0 without asking for paint
        /// progress; otherwise returns the module's progress for this part and paint.
        /// </summary>
        private float GetPaintProgress()
        {
            if (m_CarBodyModule.CalculatePartPixels(m_CarPart, PaintableProperty.FreshPaintCoverage) == 0)
            {
                return 0f;
            }
            
            return m_CarBodyModule.CalculatePartPaintProgress(m_CarPart, m_Paint);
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
    public class ES3Type_PaintCarPartTaskTracker : ES3Type_ITaskTracker<PaintCarPartTaskTracker>
    {
        /// <summary>
        /// Reads the state first and the task reference id second, matching the order used for
        /// writing.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            PaintCarPartTaskTracker instance = PaintCarPartTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            
            instance.LoadState(state, taskRefId);
            
            return instance;
        }
    }
}
