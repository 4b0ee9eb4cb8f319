/*
 * Completes the condition when the jobs manager reports an accepted job. With _nextJob set, any
 * accepted job counts; otherwise only a job whose Job matches the serialized _job does.
 */
using Dalmelix.Jobs;
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Job Accepted")]
    public class JobAcceptedConditionTrigger : BaseQuestConditionTrigger
    {
        [Space]
        [Header("Data")]
        [SerializeField]
        private bool _nextJob = true;
        [SerializeField]
        private Job _job;
        
        private IJobsManager m_JobsManager;

        public override void OnTriggerEnabled()
        {
            m_JobsManager = GameplayManager.GetManager<IJobsManager>();
            m_JobsManager.OnJobAccepted += OnJobAccepted;
        }

        public override void OnTriggerDisabled()
        {
            if (m_JobsManager != null)
            {
                m_JobsManager.OnJobAccepted -= OnJobAccepted;
            }

            m_JobsManager = null;
        }

        private void OnJobAccepted(JobData jobData)
        {
            // Because _nextJob defaults to true, _job is ignored unless that option is cleared in
            // the inspector.
            if (_nextJob || _job == jobData.Job)
            {
                OnConditionMeet();
            }
        }
    }
}
