/*
 * Tracks painting a shape onto one paintable element by comparing that element's colour texture
 * with a target texture. Initialize finds the element for the task's car part and spawns a
 * PaintableTextureComparer from a blackboard prefab. It sets the comparer up with the element's
 * texture, its mask and the task texture, then registers ValidateState for the element's
 * FreshPaintCoverage updates. Accepting the job appends a preview material to the element's
 * renderer, and Dispose removes it again. Unlike the other trackers here, its ES3 type also writes
 * the preview flag, so the preview can be restored on load.
 */
using Dalmelix.Jobs;
using ES3Types;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    [System.Serializable]
    public class PaintShapeTaskTracker : ITaskTracker
    {
        /// <summary>
        /// The renderer whose material array received the preview; Dispose uses it to shrink the
        /// array again.
        /// </summary>
        private MeshRenderer _renderer;
        private long m_TaskRefId;
        
        /// <summary>
        /// Set by ShowPreview and by LoadState; Dispose clears it when it removes the preview.
        /// </summary>
        public bool IsPreviewVisible { get; set; }
        
        public PaintShapeTask PaintShapeTask { get; private set; }

        public PaintableTextureComparer Comparer { get; private set; }
        
        public PaintableCarElement PaintableElement { get; private set; }

        public static PaintShapeTaskTracker Empty { get { return new PaintShapeTaskTracker(); } }
        
        private PaintShapeTaskTracker() : base(null, null) { }

        public PaintShapeTaskTracker(Task task, Car car) : base(task, car)
        {
            Initialize();
        }

        private void Initialize()
        {
            var jobsModule = Car.GetModule<ICarJobsModule>();
            var paintModule = Car.GetModule<ICarBodyModule>();
            
            
            // Every setup step happens inside this check, so a task of another type leaves the
            // comparer and element null.
            if (Task is PaintShapeTask task)
            {
                PaintShapeTask = task;
                
                PaintableElement = paintModule.GetPaintableElement(PaintShapeTask.CarPart);

                var gameObject = Object.Instantiate(BlackboardSystem.Blackboard.Instance.GetValue<GameObject>("texture_comparer"), jobsModule.transform);
                Comparer = gameObject.GetComponent<PaintableTextureComparer>();
                Comparer.Setup(PaintableElement.ColorTexture, PaintableElement.Mask, PaintShapeTask.Texture);
                PaintableElement.RegisterOnUpdate(PaintableProperty.FreshPaintCoverage, ValidateState);
            }
        }

        /// <summary>
        /// Skips the preview when it is already shown, for example after it was restored from a
        /// save, so the material is not appended twice.
        /// </summary>
        public override void OnJobAccepted()
        {
            if (IsPreviewVisible)
            {
                return;
            }
            ShowPreview();
        }
        
        /// <summary>
        /// Copies sharedMaterials into an array one longer and puts the task's Preview last. For
        /// example, two materials become three, with the preview at index 2; Dispose depends on the
        /// preview being last.
        /// </summary>
        private void ShowPreview()
        {            
            IsPreviewVisible = true;

            _renderer = PaintableElement.GetComponent<MeshRenderer>();
            var materials = _renderer.sharedMaterials;
            var newMaterials = new Material[materials.Length + 1];

            for (var i = 0; i < materials.Length; i++)
            {
                newMaterials[i] = materials[i];
            }
            newMaterials[newMaterials.Length - 1] = PaintShapeTask.Preview;

            _renderer.sharedMaterials = newMaterials;
        }

        /// <summary>
        /// Calls OnProgressChanged before choosing the state. The target threshold is checked
        /// first. For example, with a target of 0.9, a mess threshold of 0.6 and an equal fraction
        /// of 0.7, the state is MessCompleted.
        /// </summary>
        protected override void ValidateState()
        {
            OnProgressChanged();
            
            var compareData = Comparer.GetCompareData();
            
            if (compareData.EqualProgress >= PaintShapeTask.TargetEqualProgress)
            {
                SetState(TaskState.Completed);
            }
            else if (compareData.EqualProgress >= PaintShapeTask.MessEqualProgress)
            {
                SetState(TaskState.MessCompleted);
            }
            else
            {
                SetState(TaskState.InProgress);
            }
        }

        /// <summary>
        /// Destroys the comparer object and, when the preview is shown, drops the last material,
        /// which is where ShowPreview put it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            
            if (Comparer != null)
            {
                Object.Destroy(Comparer.gameObject);
            }

            if (_renderer != null && IsPreviewVisible)
            {
                IsPreviewVisible = false;
                var materials = _renderer.sharedMaterials;
                var newMaterials = new Material[materials.Length - 1];

                for (var i = 0; i < newMaterials.Length; i++)
                {
                    newMaterials[i] = materials[i];
                }
                
                _renderer.sharedMaterials = newMaterials;
            }

            if (PaintableElement != null)
            {
                // Uses the same property and handler as the registration in Initialize.
                PaintableElement.UnregisterOnUpdate(PaintableProperty.FreshPaintCoverage, ValidateState);
            }

            Comparer = null;
            _renderer = null;
            PaintableElement = null;
        }

        /// <summary>
        /// The preview flag comes from the save; LoadInitialize shows the preview again when it is
        /// set.
        /// </summary>
        public void LoadState(TaskState state, long taskRefId, bool isPreviewVisible)
        {
            CurrentState = state;
            m_TaskRefId = taskRefId;
            IsPreviewVisible = isPreviewVisible;
        }

        public override void LoadInitialize(Car car, Job job)
        {
            Car = car;

            if (job.TryGetTask(m_TaskRefId, out var task))
            {
                Task = task;
                // Must run before ShowPreview, which needs PaintableElement and PaintShapeTask.
                Initialize();

                if (IsPreviewVisible)
                {
                    ShowPreview();
                }
                
                ValidateState();
            }
        }
    }

    [UnityEngine.Scripting.Preserve]
    public class ES3Type_PaintShapeTaskTracker : ES3Type_ITaskTracker<PaintShapeTaskTracker>
    {
        /// <summary>
        /// Writes three properties in the order that Read expects: state, the task's RefID, then
        /// the preview flag. It reads instance.Task, so the tracker must have a task.
        /// </summary>
        public override void Write(object obj, ES3Writer writer)
        {
            var instance = (PaintShapeTaskTracker)obj;
            
            writer.WriteProperty("State", instance.CurrentState);
            writer.WriteProperty("Task", instance.Task.RefID);
            writer.WriteProperty("IsPreviewVisible", instance.IsPreviewVisible);
        }
        
        /// <summary>
        /// Async counterpart of Write, with the same three properties in the same order.
        /// </summary>
        public override async System.Threading.Tasks.Task WriteAsync(object obj, ES3Writer writer)
        {
            var instance = (PaintShapeTaskTracker)obj;
            
            await writer.WritePropertyAsync("State", instance.CurrentState);
            await writer.WritePropertyAsync("Task", instance.Task.RefID);
            await writer.WritePropertyAsync("IsPreviewVisible", instance.IsPreviewVisible);
        }      
        
        /// <summary>
        /// Reads the values back in the written order: state, task reference, preview flag.
        /// </summary>
        public override object Read<T>(ES3Reader reader)
        {
            PaintShapeTaskTracker instance = PaintShapeTaskTracker.Empty;
            
            var state = reader.ReadProperty<TaskState>();
            var taskRefId = reader.ReadProperty<long>(ES3Type_long.Instance);
            var isPreviewVisible = reader.ReadProperty<bool>(ES3Type_bool.Instance);
            
            instance.LoadState(state, taskRefId, isPreviewVisible);
                
            return instance;
        }
    }
}
