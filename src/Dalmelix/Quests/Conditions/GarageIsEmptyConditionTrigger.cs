/*
 * Completes the condition once the garage has no job left and the job result window is not
 * showing. Job completion, cancellation and rejection each start a coroutine that waits for that
 * window to close and then rechecks. A check also runs shortly after enabling, so a garage that is
 * already empty counts.
 */
using System.Collections;
using Dalmelix.Managers;
using Dalmelix.UI;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Garage Is Empty")]
    public class GarageIsEmptyConditionTrigger : BaseQuestConditionTrigger
    {
        // States.
        private IJobsManager _jobsManager;
        private Coroutine _awaitEnumerator;
        
        public override void OnTriggerEnabled()
        {
            GameplayManager.GetManager(out _jobsManager);
            _jobsManager.OnJobCompleted += ValidateCondition;
            _jobsManager.OnJobCancelled += ValidateCondition;
            _jobsManager.OnJobRejected += ValidateCondition;
            
            // The delayed check does nothing if the trigger was disabled in the meantime, because
            // disabling clears _jobsManager.
            this.InvokeAction(0.1f, () => { if (_jobsManager != null) ValidateCondition(); });
        }

        public override void OnTriggerDisabled()
        {
            if (_jobsManager != null)
            {
                _jobsManager.OnJobCompleted -= ValidateCondition;
                _jobsManager.OnJobCancelled -= ValidateCondition;
                _jobsManager.OnJobRejected -= ValidateCondition;
            }
            
            _jobsManager = null;
            this.TryStopCoroutine(ref _awaitEnumerator);
        }

        private void ValidateCondition()
        {
            if (_jobsManager.IsGarageJobExists || JobResultUI.IsVisible)
                return;
            
            OnConditionMeet();
        }

        private void ValidateCondition(JobData job)
        {
            // Only one wait runs at a time. Job events that arrive while it is pending are folded
            // into that single recheck.
            if (_awaitEnumerator == null)
                _awaitEnumerator = StartCoroutine(WaitForResultHide());
        }

        private IEnumerator WaitForResultHide()
        {
            // The first yield defers polling by one frame after the job event.
            yield return null;

            while (JobResultUI.IsVisible)
            {
                yield return null;
            }
            
            yield return new WaitForSeconds(0.1f);
            
            // Cleared before the check so that a later job event can start a new wait.
            _awaitEnumerator = null;
            
            ValidateCondition();
        }
    }
}
