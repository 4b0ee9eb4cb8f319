/*
 * Defines the shared base for car task trackers: it holds the car and the task, keeps the current
 * state, and raises StateChanged and ProgressUpdated for listeners. Subclasses watch car modules
 * and call SetState from ValidateState; SetState ignores repeats and plays a sound for completed,
 * messy or failed results. A generic ES3 type writes each tracker as its state plus the task's
 * reference id, which the per-tracker reader types load back.
 */
using System.Threading.Tasks;
using Dalmelix.Vehicles;
using ScriptableArchitecture.Data;
using UnityEngine.Events;
using Task = Dalmelix.Jobs.Task;

namespace Dalmelix.Vehicles {

    public static class TaskStateExtension {
        
        /// <summary>
        /// MessCompleted also counts as completed, so a messy finish passes IsCompleted.
        /// </summary>
        public static bool IsCompleted(this TaskState state) => state == TaskState.Completed || state == TaskState.MessCompleted;

        public static bool IsFailed(this TaskState state) => state == TaskState.Failed;

        public static bool IsInProgress(this TaskState state) => state == TaskState.InProgress;
        
    }
    
    public abstract class ITaskTracker : System.IDisposable {
        #region Publics

        public event UnityAction ProgressUpdated;
        
        public event UnityAction<TaskState> StateChanged;

        public Car Car { get; protected set; }
        
        public Task Task { get; protected set; }

        public virtual bool IsCompleted => CurrentState.IsCompleted();

        /// <summary>
        /// Loading code sets this directly, which bypasses SetState and its events.
        /// </summary>
        public TaskState CurrentState { get; protected set; }

        #endregion

        #region Constructor

        protected ITaskTracker(Task task, Car car) {
            Task = task;
            Car = car;
        }

        public virtual string GetTaskDescription() => Task.Description;

        public virtual void OnJobAccepted() {}

        #endregion

        #region Validation

        protected abstract void ValidateState();
        
        protected virtual void SetState(TaskState state) {
            // Repeated calls with the same state raise no event and play no sound, so subclasses
            // can validate on every callback.
            if (CurrentState == state) return;
            
            CurrentState = state;
            StateChanged?.Invoke(CurrentState);
            PlayStateAudio(CurrentState);
        }

        protected virtual void OnProgressChanged() {
            ProgressUpdated?.Invoke();
        }

        #endregion

        #region Utilities

        /// <summary>
        /// InProgress has no case, so entering it plays nothing.
        /// </summary>
        private void PlayStateAudio(TaskState currentState) {
            switch (currentState) {
                case TaskState.Completed:
                    MELRALIX.Game.Instance.AudioController.Play(MELRALIX.Game.Instance.Database.Audio.TaskCompleted);
                    break;
                case TaskState.MessCompleted:
                    MELRALIX.Game.Instance.AudioController.Play(MELRALIX.Game.Instance.Database.Audio.TaskMessCompleted);
                    break;
                case TaskState.Failed:
                    MELRALIX.Game.Instance.AudioController.Play(MELRALIX.Game.Instance.Database.Audio.TaskFailed);
                    break;
            }
        }

        #endregion
        
        #region ES3 Loading

        public virtual void Dispose() {
            // Subclass Dispose overrides call this first and then detach from the car's modules.
            ProgressUpdated = null;
            StateChanged = null;
        }
        
        public abstract void LoadInitialize(Car car, Dalmelix.Jobs.Job job);
        
        #endregion
    }
    
    public abstract class ES3Type_ITaskTracker<TTask> : ES3Types.ES3Type where TTask : ITaskTracker {
        
        /// <summary>
        /// Each closed generic type has its own static field, so every tracker's ES3 type keeps its
        /// own Instance, set by its last constructed object.
        /// </summary>
        public static ES3Type_ITaskTracker<TTask> Instance;

        public ES3Type_ITaskTracker() : base(typeof(TTask)) {
            Instance = this;
        }
    
        public override void Write(object obj, ES3Writer writer) {
            var instance = (ITaskTracker) obj;
            // Readers expect the state first and the task reference id second, so this order must
            // match every Read override.
            writer.WriteProperty("State", instance.CurrentState);
            writer.WriteProperty("Task", instance.Task.RefID);
        }

        public override async System.Threading.Tasks.Task WriteAsync(object obj, ES3Writer writer) {
            var instance = (ITaskTracker)obj;
            await writer.WritePropertyAsync("State", instance.CurrentState);
            await writer.WritePropertyAsync("Task", instance.Task.RefID);
        }
    
    }

}
