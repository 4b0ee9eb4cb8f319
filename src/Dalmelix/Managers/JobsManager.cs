/*
 * Runs the cycle of car jobs: a single delayed coroutine picks the next job, a spawn coroutine
 * builds its car and drives it to a stop, and the player then accepts, rejects, cancels or
 * completes it. The next job comes from JobsQueue, which is kept in priority order, and otherwise
 * from the configuration at JobIndex, cached in _peekedJob between the delay lookup and the spawn.
 * Jobs holds every spawned job, and _spawningJobs holds spawns still in progress;
 * IsGarageJobExists checks both and decides whether preparation may start again. Awake builds the
 * lockers and Setup or Load must then run, because the counters read and write through
 * _dataManager, which Setup assigns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Events;
using Dalmelix.Jobs;
using Dalmelix.Mess;
using Dalmelix.Player;
using Dalmelix.UI;
using Dalmelix.Vehicles;
using MELRALIX;
using MELRALIX.Audio;
using PolymindGames;
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Dalmelix.Managers
{
    public class JobsManager : MonoBehaviour, IJobsManager
    {
        /// <summary>
        /// Jobs queued by QueueGaragedJob, ordered by QueueJob; index 0 is always the next one
        /// GetNextJob takes and the one whose ForcedDelay GetNextJobDelay reports.
        /// </summary>
        public List<Job> JobsQueue { get; set; } = new List<Job>();
        /// <summary>
        /// Spawned jobs whose cars exist, accepted or not; a job is added only at the end of
        /// SpawningJobEnumerator and removed on complete, cancel or reject.
        /// </summary>
        public List<JobData> Jobs { get; set; } = new List<JobData>();
        /// <summary>
        /// The preparing coroutine clears this field itself before it ends, so this turns false
        /// once the spawn request has been made.
        /// </summary>
        public bool IsJobPreparing => _prepareJobCoroutine != null;
        /// <summary>
        /// True while a spawn coroutine is still between adding and removing its config.
        /// </summary>
        public bool IsJobSpawning => _spawningJobs.Count > 0;

        /// <summary>
        /// Persistent counter kept in the gameplay data store; incremented once per car placed by
        /// SpawningJobEnumerator.
        /// </summary>
        public int JobsSpawned {
            get => _dataManager.GetValue("jobs_spawned", 0);
            set => _dataManager.SetValue("jobs_spawned", value);
        }

        public int JobsCompleted
        {
            get => _dataManager.GetValue("jobs_completed", 0);
            set => _dataManager.SetValue("jobs_completed", value);
        }

        public int JobsCanceled
        {
            get => _dataManager.GetValue("jobs_canceled", 0);
            set => _dataManager.SetValue("jobs_canceled", value);
        }

        public int JobsRejected
        {
            get => _dataManager.GetValue("jobs_rejected", 0);
            set => _dataManager.SetValue("jobs_rejected", value);
        }

        public JobData TrackedJob { get; set; }
        /// <summary>
        /// Position in the configured job sequence; only GetNextJob advances it, and only when
        /// JobsQueue is empty.
        /// </summary>
        public int JobIndex { get; set; }
        public JobsOrder JobsOrder { get; set; }
        public StringLocker SpawnLocker { get; set; }
        public JobsLocker CompleteLocker { get; set; }

        /// <summary>
        /// Height in metres added above the ground point found by CalculateSpawnPosition.
        /// </summary>
        [SerializeField] private float m_SpawnOffset = 0.1f;
        /// <summary>
        /// Minimum (x) and maximum (y) seconds handed to RandomInRange whenever preparation
        /// restarts; used only when no forced delay applies.
        /// </summary>
        [SerializeField] private Vector2 m_JobSpawnDelay = new(30, 30);
        [SerializeField] private Transform m_TargetStop;
        [SerializeField] private Transform m_GarageChannel;
        [SerializeField] private LayerMask m_GroundLayer;
        /// <summary>
        /// Money charged on cancel for each empty required part slot, against m_optionalPartPenalty
        /// for each empty optional slot.
        /// </summary>
        [SerializeField] private int m_requiredPartPenalty = 30;
        [SerializeField] private int m_optionalPartPenalty = 10;
        [SerializeField] private JobsConfiguration _jobsConfiguration;
        /// <summary>
        /// When set, GetNextJobDelay returns 0.5 seconds and both forced and random delays are
        /// ignored.
        /// </summary>
        [SerializeField] private bool m_IgnoreJobsDelay;
        /// <summary>
        /// Pushed for the length of each fade and popped after it, so input is blocked while the
        /// screen is covered.
        /// </summary>
        [SerializeField] private InputContextGroup m_BlockingInputContext;

        [Header("Audio")] 
        [SerializeField] private AudioReference m_JobAcceptedAudio;

        /// <summary>
        /// Configs whose spawn coroutine has not finished; SpawnJob uses it to drop duplicate
        /// requests for the same Job, and IsGarageJobExists counts it so no second garaged job is
        /// prepared during a spawn.
        /// </summary>
        private readonly List<JobSpawnConfig> _spawningJobs = new();
        private DrugsConfiguration DrugsConfig => Game.Instance.Database.Settings.Drugs;
        /// <summary>
        /// At most one preparation runs; StartJobPreparing does nothing while this is set.
        /// </summary>
        private Coroutine _prepareJobCoroutine;
        /// <summary>
        /// Job read from the configuration by GetNextJobDelay and reused by GetNextJob; SetOrder
        /// and GetNextJob clear it.
        /// </summary>
        private Job _peekedJob;
        public Job PeekedJob => _peekedJob;
        private ICurrencyManager _currencyManager;
        private IGameplayDataManager _dataManager;
        
        [Header("Events")]
        [SerializeField] private JobGameEvent _jobAcceptedEvent;
        [SerializeField] private JobGameEvent _jobCompletedEvent;

        private void Awake()
        {
            // When a lock is released, OnSpawnUnlocked restarts preparation if no locks are left.
            SpawnLocker = new StringLocker(OnSpawnLocked, OnSpawnUnlocked);
            CompleteLocker = new JobsLocker();
        }

        /// <summary>
        /// True only while exactly one spawn has been counted.
        /// </summary>
        public bool IsFirstJob => JobsSpawned == 1;

        public event UnityAction<JobData> OnJobSpawned;
        public event UnityAction<JobData> OnJobAccepted;
        public event UnityAction<JobData> OnJobCompleted;
        public event UnityAction<JobData> OnJobCancelled;
        public event UnityAction<JobData> OnJobRejected;
        public event UnityAction<JobData> OnTrackedJobChanged;

        public bool IsGaragedJobWaiting => Jobs.Exists(x => x.IsGaraged && !x.IsAccepted);
        public bool IsGaragedJobActive => Jobs.Exists(x => x.IsGaraged && x.IsAccepted);

        /// <summary>
        /// Gate for starting preparation: one garaged job at a time, whether it is spawned or still
        /// spawning.
        /// </summary>
        public bool IsGarageJobExists =>
            Jobs.Exists(x => x.IsGaraged) || _spawningJobs.Any(x => x.IsGaragedJob);

        /// <summary>
        /// While a save is loading this returns after fetching the managers, because Load sets
        /// JobsOrder and starts preparation itself.
        /// </summary>
        public void Setup()
        {
            GameplayManager.GetManager(out _currencyManager);
            GameplayManager.GetManager(out _dataManager);

            if (GameplayManager.IsLoading) return;

            JobsOrder = new JobsOrder();

            if (!IsGarageJobExists)
            {
                StartJobPreparing(m_JobSpawnDelay.RandomInRange());
            }
        }

        public JobData GetGaragedJob()
        {
            return Jobs.Find(x => x.IsGaraged);
        }

        public JobData GetTrackedJob()
        {
            return TrackedJob;
        }

        public IEnumerable<JobData> GetActiveJobs()
        {
            return Jobs;
        }

        public IEnumerable<JobData> GetAcceptedJobs()
        {
            return Jobs.Where(x => x.IsAccepted);
        }

        public bool TryGetJobData(Job job, out JobData data)
        {
            data = Jobs.Find(x => x.Job == job);
            return data != null;
        }

        /// <summary>
        /// A null job is ignored; any other job joins the priority queue and may reset the running
        /// delay.
        /// </summary>
        public void QueueGaragedJob(Job job)
        {
            if (job == null) return;

            InsertJob(job);
            Debug.Log($"Job queued: {job.Title}");
        }

        /// <summary>
        /// If the new job is now at the head of the queue while a delay is running and it has a
        /// forced delay, the coroutine restarts so the countdown begins again from that job's
        /// ForcedDelay. A job with zero ForcedDelay leaves the current countdown as it is.
        /// </summary>
        private void InsertJob(Job job)
        {
            QueueJob(job);

            if (JobsQueue.IndexOf(job) is 0 && IsJobPreparing is true)
            {
                if (job.ForcedDelay > 0f)
                {
                    this.TryStopCoroutine(ref _prepareJobCoroutine);
                    _prepareJobCoroutine = StartCoroutine(PrepareNextJobDelayed(job.ForcedDelay));
                }
            }
        }

        /// <summary>
        /// Inserts the job before the first queued job of strictly lower priority, so equal
        /// priorities keep arrival order. Example: with the queue [story(1), plain(0)], a new
        /// story(1) job goes in at index 1 and a storyline(2) job goes in at index 0.
        /// </summary>
        private void QueueJob(Job job)
        {
            // Priority order: 2 - storyline story job, 1 - story job, 0 - job
            var priority = job.IsStoryJob ? job.RelatedQuest && job.RelatedQuest.IsStoryline ? 2 : 1 : 0;

            for (var i = 0; i < JobsQueue.Count; i++)
            {
                var queuedJob = JobsQueue[i];

                // Same priority formula as above; a story job whose RelatedQuest is missing or not
                // storyline counts as 1.
                var queuedJobPriority = queuedJob.IsStoryJob ? queuedJob.RelatedQuest && queuedJob.RelatedQuest.IsStoryline ? 2 : 1 : 0;

                if (priority > queuedJobPriority)
                {
                    JobsQueue.Insert(i, job);
                    return;
                }
            }

            JobsQueue.Add(job);
        }

        public void AcceptJob(Job job, bool fade)
        {
            if (!TryGetJobData(job, out JobData data)) return;
            AcceptJob(data, fade);
        }

        /// <summary>
        /// Marks the job accepted and tracked at once; the car callback, events and audio follow in
        /// the coroutine, after the fade if one is requested.
        /// </summary>
        public void AcceptJob(JobData data, bool fade)
        {
            if (!Jobs.Contains(data)) return;

            data.IsAccepted = true;
            SetTrackedJob(data);
            
            // Stop honking
            if (data.Car.TryGetModule(out ICarJobsModule carJobsModule))
            {
                carJobsModule.StopHonking();
            }

            StartCoroutine(StartJobEnumerator(data, fade));
        }

        public void RejectJob(Job job, bool fade)
        {
            if (!TryGetJobData(job, out JobData data)) return;
            RejectJob(data, fade);
        }

        /// <summary>
        /// Only jobs still in Jobs are rejected; removal of the car and the data happens inside the
        /// coroutine.
        /// </summary>
        public void RejectJob(JobData data, bool fade)
        {
            if (!Jobs.Contains(data)) return;
            StartCoroutine(RejectJobEnumerator(data, fade));
        }

        /// <summary>
        /// Returns quietly if the job is locked, not listed, or not ready (unless config.Force).
        /// The salary is paid from the penalty-adjusted amounts, events fire, the car is removed if
        /// asked, and the job leaves Jobs. Tracking then moves on and preparation restarts. A
        /// SaveManager locker keyed on the job is added before the result is computed and removed
        /// as the last step.
        /// </summary>
        public void CompleteJob(JobData data, JobCompleteConfig config)
        {
            // If job is locked
            if (CompleteLocker.IsLocked(data.Job))
                return;

            if (!Jobs.Contains(data))
                return;

            if (config.Force is false && !IsJobReadyToComplete(data))
                return;

            Game.Instance.SaveManager.AddLocker(data.Job);
            
            var jobResult = PrepareJobResult(data);
            // The override values replace the salary's own amounts with the figures
            // PrepareJobResult computed after penalties.
            jobResult.Salary.Apply(new Dictionary<string, object>()
            {
                { "override_money", jobResult.EarnedMoney },
                { "override_bonus", jobResult.EarnedMessBonus },
                { "additional_money", jobResult.DrugsBonus },
            });
            Debug.Log($"Job completed: {data.Job.name}, grade {jobResult.Grade}, mess {jobResult.Mess:0.#}, paid {jobResult.EarnedMoney + jobResult.EarnedMessBonus + jobResult.DrugsBonus}");
            
            if (config.ShowResult is true)
                JobResultUI.Show(jobResult);

            OnJobCompleted?.Invoke(data);
            _jobCompletedEvent?.Raise(data.Job);
            
            if (config.RemoveCar is true)
                data.Car.Remove();
            Jobs.Remove(data);
            JobsCompleted++;

            // Tracking passes to the first accepted job left, or null if there is none.
            if (TrackedJob == data)
                SetTrackedJob(FindNextJobToTrack());

            if (!IsGarageJobExists)
                StartJobPreparing(m_JobSpawnDelay.RandomInRange());
            
            Game.Instance.SaveManager.RemoveLocker(data.Job);
        }

        public void CancelJob(JobData data)
        {
            // If job is locked
            if (CompleteLocker.IsLocked(data.Job))
                return;

            if (!Jobs.Contains(data)) return;
            StartCoroutine(CancelJobEnumerator(data));
        }

        /// <summary>
        /// The delay is only a fallback: PrepareNextJobDelayed prefers a forced delay from the
        /// queue or the peeked job.
        /// </summary>
        public void StartJobPreparing(float delay)
        {
            if (IsGarageJobExists)
                return;

            if (_prepareJobCoroutine is not null) return;
            _prepareJobCoroutine = StartCoroutine(PrepareNextJobDelayed(delay));
        }

        /// <summary>
        /// A locked job is never ready; otherwise every task must be done and mess must not block
        /// completion.
        /// </summary>
        public bool IsJobReadyToComplete(JobData data)
        {
            // If job is locked
            if (CompleteLocker.IsLocked(data.Job))
                return false;

            return data.AreTasksCompleted() && !data.IsMessBlocked();
        }

        /// <summary>
        /// Creates JobsOrder on first use, so this works even before Setup or Load has assigned it.
        /// </summary>
        public Job GetNextJob(JobsCollection collection)
        {
            JobsOrder ??= new JobsOrder();
            return JobsOrder.GetNextCollectionJob(collection);
        }

        /// <summary>
        /// A second request for a Job that is already spawning is dropped; a Job already present in
        /// Jobs is not checked here.
        /// </summary>
        public void SpawnJob(JobSpawnConfig spawnConfig)
        {
            Debug.Log($"<color=red>Trying to request job spawn: {spawnConfig.Job.name}</color>");

            if (_spawningJobs.Any(x => x.Job == spawnConfig.Job))
                return;

            StartCoroutine(SpawningJobEnumerator(spawnConfig));
        }

        /// <summary>
        /// Both bounds must be non-negative with min ≤ max; (10, 5) throws and (0, 0) is accepted.
        /// </summary>
        public void SetJobSpawnDelay(int min, int max)
        {
            if (min < 0 || max < 0 || min > max)
                throw new ArgumentException("Invalid spawn delay range");

            m_JobSpawnDelay = new Vector2(min, max);
            Debug.Log($"Job spawn delay set to: {m_JobSpawnDelay} seconds");
        }

        /// <summary>
        /// Clears the peeked job so the next delay lookup reads the configuration at the new index.
        /// </summary>
        public void SetOrder(int index)
        {
            JobIndex = index;
            _peekedJob = null;
        }

        /// <summary>
        /// The mess penalty comes out of the mess bonus first and then out of the base money, with
        /// neither going below zero. Example: money 100, mess bonus 20, penalty 30 gives bonus 0
        /// and money 90; a penalty of 15 gives bonus 5 and money 100. The drunk bonus from the
        /// drugs settings is passed along without any penalty.
        /// </summary>
        private JobResult PrepareJobResult(JobData targetJob)
        {
            var messData = targetJob.Car.GetModule<ICarMessModule>().CalculateMess();
            var messConfig = targetJob.Job.Mess;
            var salary = targetJob.Job.Salary;

            var totalMess = messData.GetTotal();
            var normalizedMess = messConfig.CalculateNormalizedMess(totalMess);

            var earnedMoney = 0;
            var earnedBonus = 0;
            var earnedMessBonus = 0;

            if (salary.TryGet(out MoneySalary moneySalary))
            {
                earnedMoney = moneySalary.Amount;
            }

            if (salary.TryGet(out BonusMoneySalary bonusMoneySalary))
            {
                earnedBonus = bonusMoneySalary.Amount;
                earnedMessBonus = bonusMoneySalary.CalculateBonus(normalizedMess);
            }

            var penaltyData = messConfig.CalculatePenalty(totalMess, earnedMoney, earnedBonus);
            var completeGrade = messConfig.CalculateGrade(totalMess);

            var applyMoney = earnedMoney;
            var applyMessBonus = earnedMessBonus;

            if (penaltyData.Money > 0)
            {
                var bonusDecrease = Mathf.Min(penaltyData.Money, earnedMessBonus);
                applyMessBonus = Mathf.Max(0, earnedMessBonus - bonusDecrease);

                if (penaltyData.Money > bonusDecrease)
                {
                    applyMoney = Mathf.Max(0, earnedMoney - (penaltyData.Money - bonusDecrease));
                }
            }

            return new JobResult(
                targetJob.Job, completeGrade, totalMess, normalizedMess,
                penaltyData, earnedMoney, applyMoney, earnedMessBonus, applyMessBonus, DrugsConfig.JobDrunkBonus
            );
        }

        /// <summary>
        /// The result is computed before the car is removed, because it counts the car's part slots
        /// and finished tasks. Money changes only after the fade back, and preparation restarts at
        /// the end.
        /// </summary>
        private IEnumerator CancelJobEnumerator(JobData data)
        {
            var jobResult = CalculateCancelJobResult(data);

            InputManager.PushContext(m_BlockingInputContext);
            yield return FadeScreen(true);

            data.Car.Remove();
            JobsCanceled++;
            Jobs.Remove(data);
            
            OnJobCancelled?.Invoke(data);
            SetTrackedJob(FindNextJobToTrack());

            yield return FadeScreen(false);

            ApplyCancelPenalty(jobResult);
            
            InputManager.PopContext(m_BlockingInputContext);

            if (!IsGarageJobExists)
                StartJobPreparing(m_JobSpawnDelay.RandomInRange());
        }

        /// <summary>
        /// Counts empty slots, split into required and optional, together with the completed tasks
        /// for the cancel penalty.
        /// </summary>
        private JobResult CalculateCancelJobResult(JobData jobData)
        {
            var vehicle = jobData.Car;
            var structureModule = vehicle.GetModule<ICarStructureModule>();

            var requiredPartsMissing = 0;
            var optionalPartsMissing = 0;

            foreach (var partSlot in structureModule.Slots)
            {
                if (partSlot.IsOccupied is false)
                {
                    if (partSlot.IsRequired) requiredPartsMissing++;
                    else optionalPartsMissing++;
                }
            }

            var carJobsModule = vehicle.GetModule<ICarJobsModule>();
            var completedTasksAmount = carJobsModule.CountCompletedTasks();

            return new JobResult(jobData.Job, CompleteGrade.Caceled, completedTasksAmount, requiredPartsMissing, optionalPartsMissing);
        }

        /// <summary>
        /// Pays half the base salary in proportion to finished tasks, then charges the parts
        /// penalty capped at the money held. Example: Amount 200 with 3 of 4 tasks gives
        /// floor(200·0.75·0.5) = 75; one required and two optional missing parts cost 30 + 20 = 50.
        /// Nothing happens when the job has no MoneySalary.
        /// </summary>
        private void ApplyCancelPenalty(JobResult result)
        {
            var moneySalary = result.Job.Salary.Get<MoneySalary>();
            if (moneySalary != null)
            {
                var salaryAmount = Mathf.Max((0), Mathf.FloorToInt(moneySalary.Amount
                    * ((float)result.CompletedTasks / result.Job.Tasks.Count) * 0.5f));
                
                var partsPenalty = result.RequiredPartsMissing * m_requiredPartPenalty
                                   + result.OptionalPartsMissing * m_optionalPartPenalty;

                _currencyManager.AddMoney(salaryAmount);
                _currencyManager.ConsumeMoney(Mathf.Min(_currencyManager.Money, partsPenalty));
            }
        }

        /// <summary>
        /// true calls FadeOutUI.FadeIn and false calls FadeOut; either way the coroutine waits
        /// until the completion callback clears the flag.
        /// </summary>
        private IEnumerator FadeScreen(bool direction)
        {
            var fading = true;

            if (direction is true)
            {
                FadeOutUI.FadeIn(() => fading = false);
            }
            else
            {
                FadeOutUI.FadeOut(() => fading = false);
            }

            yield return new WaitWhile(() => fading);
        }

        /// <summary>
        /// Preparation restarts only once the locker reports no remaining lock.
        /// </summary>
        private void OnSpawnUnlocked()
        {
            if (SpawnLocker.IsLocked is false)
            {
                StartJobPreparing(m_JobSpawnDelay.RandomInRange());
            }
        }

        private void OnSpawnLocked()
        {
            
        }

        /// <summary>
        /// A garaged car is moved to the garage channel while the screen is faded, and the car's
        /// jobs module is told about acceptance before the events are raised.
        /// </summary>
        private IEnumerator StartJobEnumerator(JobData jobData, bool fade)
        {
            if (fade is true)
            {
                InputManager.PushContext(m_BlockingInputContext);
                yield return FadeScreen(true);
            }

            if (jobData.IsGaraged is true)
            {
                jobData.Car.MoveTo(m_GarageChannel.position, m_GarageChannel.rotation);
            }

            jobData.Car.GetModule<ICarJobsModule>().OnJobAccepted();

            OnJobAccepted?.Invoke(jobData);
            _jobAcceptedEvent?.Raise(jobData.Job);
            
            m_JobAcceptedAudio.Play(false);

            if (fade is true)
            {
                yield return new WaitForSeconds(0.2f);
                yield return FadeScreen(false);
                
                InputManager.PopContext(m_BlockingInputContext);
            }
        }

        /// <summary>
        /// StartJobPreparing runs here without a garage check of its own, but it returns early if a
        /// garaged job still exists.
        /// </summary>
        private IEnumerator RejectJobEnumerator(JobData job, bool fade)
        {
            if (fade is true)
            {
                InputManager.PushContext(m_BlockingInputContext);
                yield return FadeScreen(true);
            }

            job.Car.Remove();
            Jobs.Remove(job);
            JobsRejected++;

            OnJobRejected?.Invoke(job);
            SetTrackedJob(FindNextJobToTrack());

            if (fade is true)
            {
                yield return new WaitForSeconds(0.2f);
                yield return FadeScreen(false);
                
                InputManager.PopContext(m_BlockingInputContext);
            }

            StartJobPreparing(m_JobSpawnDelay.RandomInRange());
        }

        /// <summary>
        /// The config is listed and a save locker added before any yield, so duplicate requests and
        /// preparation are blocked during the whole spawn. The car is created 1000 units above the
        /// player, set up over several frames, and only then moved to its stop. It is added to Jobs
        /// last.
        /// </summary>
        private IEnumerator SpawningJobEnumerator(JobSpawnConfig config)
        {
            Debug.Log($"<color=red>Preparing Spawn Job:{config.Job.name}</color>");

            _spawningJobs.Add(config);
            
            Game.Instance.SaveManager.AddLocker(config.Job);

            var startPoint = PolymindGames.Player.LocalPlayer.transform.position;
            var startPosition = new Vector3(startPoint.x, 1000, startPoint.z);

            // Garaged jobs always go to m_TargetStop; other jobs use the transform given in the
            // config.
            var selectedStop = config.IsGaragedJob ? m_TargetStop : config.SpawnTransform;
            var targetPosition = CalculateSpawnPosition(selectedStop.position);
            var targetRotation = selectedStop.rotation;

            var car = Instantiate(config.Job.CarPrefab, startPosition, Quaternion.identity);
            var jobData = new JobData(car, config.Job, config.IsGaragedJob);

            // The modules are used only after the car reports it has initialized, with one more
            // frame after that.
            while (car.IsInitialized is false)
            {
                yield return null;
            }

            yield return null;

            if (car.TryGetModule(out ICarDrivingModule drivingModule))
            {
                drivingModule.SetPossessionAvailability(false);
            }
            
            car.GetModule<ICarDecalsModule>().Paint(config.Job.CarColor.Color);
            car.GetModule<ICarRegistrationPlateModule>().SetPlates(config.Job.CarRegistration);

            config.Job.StateConfiguration.Apply(car);

            yield return null;

            var jobsModule = car.GetModule<ICarJobsModule>();
            jobsModule.RegisterJob(config.Job);

            yield return null;

            if (config.IsGaragedJob)
            {
                jobsModule.StartHonking();
            }

            yield return null;

            car.MoveTo(targetPosition, targetRotation);

            JobsSpawned++;
            Jobs.Add(jobData);
            OnJobSpawned?.Invoke(jobData);

            // Auto-accept runs while the config is still in _spawningJobs; the accept coroutine is
            // started and not awaited.
            if (config.AutoAccept is true)
                AcceptJob(jobData, config.FadeScreen);

            _spawningJobs.Remove(config);
            Game.Instance.SaveManager.RemoveLocker(config.Job);
        }

        /// <summary>
        /// Casts down 10 m from 2 m above the point, so ground up to 8 m below it is found.
        /// Example: a point at y 5 with ground at y 3 returns y 3.1. With no hit, the offset is
        /// added to the point itself.
        /// </summary>
        private Vector3 CalculateSpawnPosition(Vector3 point)
        {
            if (Physics.Raycast(new Ray(point + Vector3.up * 2f, Vector3.down), out var hit, 10f, m_GroundLayer))
            {
                return hit.point + (Vector3.up * m_SpawnOffset);
            }

            return point + (Vector3.up * m_SpawnOffset);
        }

        /// <summary>
        /// Waits out the delay, then any spawn lock, then checks for a garaged job once more, since
        /// one may have appeared during the wait. The job it gets is always spawned as garaged, and
        /// the coroutine field is cleared on both exit paths.
        /// </summary>
        private IEnumerator PrepareNextJobDelayed(float delay)
        {
            yield return new WaitForEndOfFrame();

            var jobDelay = GetNextJobDelay();
            // A forced delay wins over the fallback: forced 5 with fallback 42 waits 5 seconds,
            // and forced 0 waits 42.
            var realDelay =  jobDelay > 0f ? jobDelay : delay;
            yield return new WaitForSeconds(realDelay);
            
            while (SpawnLocker.IsLocked)
                yield return null;

            if (IsGarageJobExists)
            {
                _prepareJobCoroutine = null;
                yield break;
            }

            var job = GetNextJob();
            if (job != null)
            {
                var jobSpawnConfig = new JobSpawnConfig { Job = job, IsGaragedJob = true };
                SpawnJob(jobSpawnConfig);
            }

            _prepareJobCoroutine = null;
        }

        /// <summary>
        /// The head of the queue decides the delay when there is one; otherwise the configured job
        /// is peeked and kept for GetNextJob.
        /// </summary>
        private float GetNextJobDelay()
        {
            // Get forced delay
            
            if (m_IgnoreJobsDelay) return 0.5f;
            
            if (JobsQueue.Count > 0)
                return JobsQueue[0].ForcedDelay;

            // Peeks at the configured job without advancing JobIndex. The job is kept, so GetNextJob
            // spawns this one and a random collection is not drawn twice.
            var job = _peekedJob ??= _jobsConfiguration.GetJob(this, JobIndex);
            return job != null ? job.ForcedDelay : 0;
        }

        /// <summary>
        /// A queued job is taken and removed; otherwise the peeked or freshly read configured job
        /// is used and JobIndex advances even if that job is null.
        /// </summary>
        private Job GetNextJob()
        {
            Job job;

            if (JobsQueue.Count > 0)
            {
                job = JobsQueue[0];
                JobsQueue.RemoveAt(0);
            }
            else
            {
                job = _peekedJob ?? _jobsConfiguration.GetJob(this, JobIndex);
                JobIndex++;
                _peekedJob = null;
            }

            Debug.Log($"<color=red>Taking job is: {job?.name}</color>");

            return job;
        }

        public void SetTrackedJob(JobData data)
        {
            TrackedJob = data;
            OnTrackedJobChanged?.Invoke(TrackedJob);
        }

        /// <summary>
        /// Picks the first accepted job in list order, or null.
        /// </summary>
        public JobData FindNextJobToTrack()
        {
            return Jobs.FirstOrDefault(x => x.IsAccepted);
        }

        /// <summary>
        /// Replaces the queue, jobs, index, order and peeked job with saved values. The tracked job
        /// is matched only after loading finishes, and then only if a JobData for it exists in Jobs
        /// by that time.
        /// </summary>
        public void Load(List<Job> jobsQueue, List<JobData> jobs, int jobIndex, JobsOrder jobsOrder,
            Job trackedJob, Job peekedJob = null)
        {
            JobsQueue = jobsQueue;
            _peekedJob = peekedJob;
            Jobs = jobs;
            JobIndex = jobIndex;
            JobsOrder = jobsOrder;

            if (trackedJob != null)
            {
                GameplayManager.LoadingFinished += () =>
                {
                    if (TryGetJobData(trackedJob, out JobData data))
                    {
                        SetTrackedJob(data);
                    }
                };
            }

            if (!IsGarageJobExists)
                StartJobPreparing(m_JobSpawnDelay.RandomInRange());
        }
    }
}
