/*
 * Job manager contract covering the job lifecycle. Jobs are spawned from a JobSpawnConfig or
 * queued as garaged jobs, then accepted, rejected, completed with a JobCompleteConfig or
 * cancelled, and each step has a JobData event. It also tracks one job, lists active and accepted
 * jobs, and holds settable lockers for spawning and completion.
 */
using System.Collections.Generic;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using Dalmelix.Vehicles;
using Newtonsoft.Json;
using PolymindGames;
using PolymindGames.SaveSystem;
using Sirenix.OdinInspector;
using Toolbox;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Managers
{
    public interface IJobsManager : IGameplayManager
    {
        bool IsFirstJob { get; }
        bool IsGaragedJobWaiting { get; }
        bool IsGaragedJobActive { get; }
        bool IsGarageJobExists { get; }

        StringLocker SpawnLocker { get; set; }
        JobsLocker CompleteLocker { get; set; }

        event UnityAction<JobData> OnJobSpawned;
        event UnityAction<JobData> OnJobAccepted;
        event UnityAction<JobData> OnJobCompleted;
        event UnityAction<JobData> OnJobCancelled;
        event UnityAction<JobData> OnJobRejected;

        event UnityAction<JobData> OnTrackedJobChanged;

        JobData GetGaragedJob();
        JobData GetTrackedJob();
        IEnumerable<JobData> GetActiveJobs();
        IEnumerable<JobData> GetAcceptedJobs();

        /// <summary>
        /// Try-style lookup: returns a bool and hands back the JobData for the Job as an out value.
        /// </summary>
        bool TryGetJobData(Job job, out JobData data);

        void AcceptJob(Job job, bool fade);
        void AcceptJob(JobData data, bool fade);

        /// <summary>
        /// Accept and reject each come in Job and JobData overloads; only the JobData RejectJob
        /// gives fade a default, false.
        /// </summary>
        void RejectJob(Job job, bool fade);
        void RejectJob(JobData data, bool fade = false);

        void CompleteJob(JobData data, JobCompleteConfig config);

        void CancelJob(JobData data);

        void SetTrackedJob(JobData data);

        bool IsJobReadyToComplete(JobData data);
        Job GetNextJob(JobsCollection collection);

        void SpawnJob(JobSpawnConfig job);
        void QueueGaragedJob(Job job);

        void SetOrder(int index);
        /// <summary>
        /// Takes the spawn delay range as two integers, min first, then max.
        /// </summary>
        void SetJobSpawnDelay(int min, int max);
    }
}
