/*
 * Binds a job to the car and tracks its tasks. RegisterJob resets the trackers, then asks each
 * task to set itself up on the car; the tasks hand their trackers back through
 * RegisterTaskTracker. LoadSavedData instead restores saved trackers directly. Every registration
 * and every tracker state change raises TaskStateChanged, so listeners can recount with
 * AreTasksCompleted or CountCompletedTasks.
 */
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// The car's job: its task trackers (each task registers its own on Setup), the customer sitting
    /// in the car, the accept interactor and the honking of a garaged job's car.
    /// </summary>
    public class CarJobsModule : CarModule, ICarJobsModule
    {
        [SerializeField] private CarJobAcceptInteractable _interactor;
        [SerializeField] private Transform _npcSeat;
        [SerializeField] private float _honkInterval = 2f;

        /// <summary>
        /// The module owns these trackers: ClearTrackers disposes them on a new job, on load and on
        /// destroy.
        /// </summary>
        private readonly List<ITaskTracker> _trackers = new();
        private Coroutine _honkingCoroutine;
        private GameObject _npc;

        public Job Job { get; private set; }
        public IEnumerable<ITaskTracker> TasksTrackers => _trackers;
        public int TotalTasks => _trackers.Count;
        public bool IsInteractableActive => _interactor != null && _interactor.InteractionEnabled;
        public bool IsNpcSpawned => _npc != null;

        public event UnityAction TaskStateChanged;

        protected override void Awake()
        {
            base.Awake();

            // Starts disabled so the car cannot be accepted before a job enables it.
            if (_interactor != null)
                _interactor.InteractionEnabled = false;
        }

        private void OnDestroy()
        {
            ClearTrackers();
        }

        public void RegisterJob(Job job)
        {
            ClearTrackers();
            Job = job;

            // A null job leaves no trackers but keeps the interactor state and any customer as
            // they were.
            if (job == null)
                return;

            foreach (var task in job.Tasks)
                task?.Setup(Car);

            SetInteractorState(job.EnableInteractor);

            if (job.SpawnNpc)
                SpawnNpc();
        }

        public void RegisterTaskTracker(ITaskTracker taskListener)
        {
            // A second registration of the same tracker is ignored, so its state changes are not
            // counted twice.
            if (taskListener == null || _trackers.Contains(taskListener))
                return;

            _trackers.Add(taskListener);
            taskListener.StateChanged += OnTrackerStateChanged;
            // Raised on registration as well, so listeners see TotalTasks grow.
            TaskStateChanged?.Invoke();
        }

        public void LoadSavedData(Job job, List<ITaskTracker> trackers, bool interactableState, bool isNpcSpawned)
        {
            ClearTrackers();
            Job = job;

            if (job != null && trackers != null)
            {
                foreach (var tracker in trackers)
                {
                    if (tracker == null) continue;

                    // The tracker is initialized with the car and job before it is registered, so
                    // a listener woken by the event sees a ready tracker.
                    tracker.LoadInitialize(Car, job);
                    RegisterTaskTracker(tracker);
                }
            }

            SetInteractorState(interactableState);

            // If the save says spawned and none is present, a customer is spawned. If the save
            // says absent, any present customer is removed. If the save says spawned and one is
            // present, it is kept.
            if (isNpcSpawned && !IsNpcSpawned)
                SpawnNpc();
            else if (!isNpcSpawned)
                DisableNPC();
        }

        /// <summary>
        /// With no trackers this returns true.
        /// </summary>
        public bool AreTasksCompleted()
        {
            foreach (var tracker in _trackers)
            {
                if (!tracker.IsCompleted)
                    return false;
            }

            return true;
        }

        public int CountCompletedTasks()
        {
            // Counts over the same list as TotalTasks; for example, three trackers with two
            // completed gives 2 of 3.
            int count = 0;
            foreach (var tracker in _trackers)
            {
                if (tracker.IsCompleted)
                    count++;
            }

            return count;
        }

        public void OnJobAccepted()
        {
            foreach (var tracker in _trackers)
                tracker.OnJobAccepted();
        }

        public void StartHonking()
        {
            // While a honking coroutine is held, a second start is ignored, so StopHonking must
            // run before honking can start again.
            if (_honkingCoroutine != null)
                return;

            _honkingCoroutine = StartCoroutine(HonkingEnumerator());
        }

        public void StopHonking() => this.TryStopCoroutine(ref _honkingCoroutine);

        public void DisableInteractor() => SetInteractorState(false);

        public void DisableNPC()
        {
            if (_npc != null)
                Destroy(_npc);

            _npc = null;
        }

        private void SetInteractorState(bool state)
        {
            if (_interactor != null)
                _interactor.InteractionEnabled = state;
        }

        private void SpawnNpc()
        {
            if (Job == null || Job.Customer == null || Job.Customer.Prefab == null)
                return;

            var seat = _npcSeat != null ? _npcSeat : transform;
            // The customer is parented to the seat, so it moves with the car. Without a seat, the
            // module's own transform is used.
            _npc = Instantiate(Job.Customer.Prefab, seat.position, seat.rotation, seat);

            var animator = _npc.GetComponentInChildren<INpcAnimatorController>();
            if (animator != null && Car != null && Car.Identifier != null)
                animator.SetCarSitting(Car.Identifier.SittingAnimation);
        }

        private IEnumerator HonkingEnumerator()
        {
            while (true)
            {
                // Honks at once, then once per interval until stopped.
                Car.Honk();
                yield return new WaitForSeconds(_honkInterval);
            }
        }

        private void OnTrackerStateChanged(TaskState state) => TaskStateChanged?.Invoke();

        private void ClearTrackers()
        {
            foreach (var tracker in _trackers)
            {
                // Unsubscribed before Dispose, so nothing a tracker raises while disposing reaches
                // TaskStateChanged.
                tracker.StateChanged -= OnTrackerStateChanged;
                tracker.Dispose();
            }

            _trackers.Clear();
        }
    }
}
