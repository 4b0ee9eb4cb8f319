/*
 * Reports the condition when the car body's normalized paint coverage reaches
 * m_TargetPaintProgress. It checks once right after setup and again on each PaintCoverage update
 * registered with the body module.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Painted")]
    public class CarPaintedConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField]
        private float m_TargetPaintProgress = 0.9f;

        private ICarBodyModule m_BodyModule;

        public override void OnTriggerDisabled()
        {
            if (m_BodyModule != null)
            {
                m_BodyModule.UnregisterUpdate(PaintableProperty.PaintCoverage, ValidateState);
            }

            m_BodyModule = null;
        }

        protected override void OnCarSetup()
        {
            m_BodyModule = Car.GetModule<ICarBodyModule>();
            m_BodyModule.RegisterUpdate(PaintableProperty.PaintCoverage, ValidateState);
            ValidateState();
        }

        private void ValidateState()
        {
            if (m_BodyModule == null)
            {
                return;
            }

            float paintCoverage = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.PaintCoverage);
            // The comparison is inclusive: with the default 0.9, coverage 0.9 passes and 0.89 does
            // not.
            if (paintCoverage >= m_TargetPaintProgress)
            {
                OnConditionMeet();
            }
        }
    }

}
