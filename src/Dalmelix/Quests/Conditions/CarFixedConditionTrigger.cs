/*
 * Meets a condition once the watched car's mess module reports no blockers, checking on every mess
 * update and once on the frame after setup so an already fixed car also counts.
 */
using UnityEngine;
using Dalmelix.Vehicles;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Fixed")]
    public class CarFixedConditionTrigger : BaseCarConditionTrigger
    {
        private ICarMessModule _messModule;

        protected override void OnCarSetup()
        {
            Car.GetModule(out _messModule);
            _messModule.OnMessUpdated += OnCarMessUpdated;

            this.InvokeNextFrame(OnCarMessUpdated);
        }

        public override void OnTriggerDisabled()
        {
            // StopAllCoroutines cancels coroutines this component started, so any pending check
            // does not run after disabling.
            StopAllCoroutines();

            if (_messModule != null)
            {
                _messModule.OnMessUpdated -= OnCarMessUpdated;
            }

            _messModule = null;
        }

        private void OnCarMessUpdated()
        {
            if(_messModule == null)
            {
                return;
            }

            var messInfo = _messModule.CalculateMess();
            if (messInfo.HasBlockers())
            {
                return;
            }

            OnConditionMeet();
        }
    }
}
