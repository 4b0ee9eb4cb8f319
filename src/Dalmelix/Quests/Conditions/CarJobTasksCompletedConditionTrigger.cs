/*
 * Reports the condition when the car's job tasks are completed and its mess calculation has no
 * blockers, re-checking after every task state change and every mess update. With no car, the
 * condition is reported directly, deferred through InvokeNextFrame.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Job Tasks Completed")]
    public class CarJobTasksCompletedConditionTrigger : BaseCarConditionTrigger
    {
        private ICarJobsModule _jobsModule;
        private ICarMessModule _messModule;

        protected override void OnCarSetup()
        {
            if (Car == null)
            {
                this.InvokeNextFrame(OnConditionMeet);
                return;
            }

            Car.GetModule(out _jobsModule);
            Car.GetModule(out _messModule);
            _messModule.OnMessUpdated += ValidateState;
            _jobsModule.TaskStateChanged += ValidateState;

            // The first check is deferred like the no-car case, not run inline, so a car that is
            // already finished is also reported.
            this.InvokeNextFrame(ValidateState);
        }

        public override void OnTriggerDisabled()
        {
            if (_jobsModule != null)
            {
                _jobsModule.TaskStateChanged -= ValidateState;
            }

            if (_messModule != null)
            {
                _messModule.OnMessUpdated -= ValidateState;
            }

            _jobsModule = null;
            _messModule = null;
        }

        private void ValidateState()
        {
            // Tasks are checked first, so CalculateMess only runs once the tasks are done.
            if (!_jobsModule.AreTasksCompleted())
            {
                return;
            }

            if (_messModule.CalculateMess().HasBlockers())
            {
                return;
            }

            OnConditionMeet();
        }
    }
}
