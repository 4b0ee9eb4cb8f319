/*
 * Completes the quest condition when the jobs manager reports a finished job. OnTriggerEnabled
 * fetches the manager and subscribes to OnJobCompleted, and OnTriggerDisabled unsubscribes. The
 * manager reference is held only between those two calls.
 */
using UnityEngine;
using Dalmelix.Managers;
using Dalmelix.Jobs;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Job Completed")]
    public class JobCompletedConditionTrigger : BaseQuestConditionTrigger
    {
        [Space]
        [Header("Data"), SerializeField]
        private bool _nextJob = true;
        [SerializeField] private Job _job;
        IJobsManager m_JobsManager;

        public override void OnTriggerEnabled()
        {
            m_JobsManager = GameplayManager.GetManager<IJobsManager>();
            m_JobsManager.OnJobCompleted += OnJobCompleted;
        }

        public override void OnTriggerDisabled()
        {
            if (m_JobsManager != null)
                m_JobsManager.OnJobCompleted -= OnJobCompleted;
            m_JobsManager = null;
        }

        void OnJobCompleted(JobData jobData)
        {
            // When _nextJob is true (the default), every completed job counts and _job is ignored.
            // Otherwise only a job equal to _job counts.
            if (_nextJob || _job == jobData.Job)
                OnConditionMeet();
        }
    }
}
