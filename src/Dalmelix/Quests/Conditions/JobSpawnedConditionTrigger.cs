/*
 * Completes the quest condition when the jobs manager reports a newly spawned job.
 * OnTriggerEnabled fetches the manager and subscribes to OnJobSpawned, and OnTriggerDisabled
 * unsubscribes. The manager reference is held only between those two calls.
 */
using UnityEngine;
using Dalmelix.Managers;
using Dalmelix.Jobs;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Job Spawned")]
    public class JobSpawnedConditionTrigger : BaseQuestConditionTrigger
    {
        [Space]
        [Header("Data"), SerializeField]
        private bool _nextJob = true;
        [SerializeField] private Job _job;
        IJobsManager m_JobsManager;

        public override void OnTriggerEnabled()
        {
            m_JobsManager = GameplayManager.GetManager<IJobsManager>();
            m_JobsManager.OnJobSpawned += OnJobSpawned;
        }

        public override void OnTriggerDisabled()
        {
            if (m_JobsManager != null)
                m_JobsManager.OnJobSpawned -= OnJobSpawned;
            m_JobsManager = null;
        }

        void OnJobSpawned(JobData jobData)
        {
            // When _nextJob is true (the default), every spawned job counts and _job is ignored.
            // Otherwise only a job equal to _job counts.
            if (_nextJob || _job == jobData.Job)
                OnConditionMeet();
        }
    }
}
