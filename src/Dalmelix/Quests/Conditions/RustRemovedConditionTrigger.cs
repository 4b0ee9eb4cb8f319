/*
 * Meets the quest condition once the car body's normalized rust-removed amount or rust-coverage
 * amount reaches m_Percent. When the car is set up, the same validation is registered for updates
 * of both properties.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Rust Removed")]
    public class RustRemovedConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField] private float m_Percent;
        
        ICarBodyModule m_BodyModule;
        
        public override void OnTriggerDisabled()
        {
            if (m_BodyModule != null)
            {
                m_BodyModule.UnregisterUpdate(PaintableProperty.RustRemoved, ValidateState);
                m_BodyModule.UnregisterUpdate(PaintableProperty.RustCoverage, ValidateState);
            }
            
            m_BodyModule = null;
        }

        protected override void OnCarSetup()
        {
            Car.GetModule(out m_BodyModule);
            m_BodyModule.RegisterUpdate(PaintableProperty.RustRemoved, ValidateState);
            m_BodyModule.RegisterUpdate(PaintableProperty.RustCoverage, ValidateState);
        }

        void ValidateState()
        {
            // Both properties call ValidateState, so the check stops early once the condition has
            // already been met.
            if (IsConditionMeet)
                return;
            
            var rustRemovedAmount = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.RustRemoved);
            var rustCoverageLeft = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.RustCoverage);

            // Either value alone is enough. For example, with m_Percent 0.7, removed 0.5 and
            // coverage 0.75 meet the condition.
            if (rustRemovedAmount >= m_Percent || rustCoverageLeft >= m_Percent)
                OnConditionMeet();
        }
    }
}
