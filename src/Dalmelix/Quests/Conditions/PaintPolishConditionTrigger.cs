/*
 * Meets the quest condition once the car body's paint polish reaches m_Percent. When the car is
 * set up, the body module is fetched and a callback is registered for polish updates. Each update
 * compares the normalized polish amount with the threshold.
 */
using Dalmelix.Vehicles;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Paint Polished")]
    public class PaintPolishConditionTrigger : BaseCarConditionTrigger
    {
        /// <summary>
        /// Compared directly with the normalized amount. For example, 0.8 is met once the amount
        /// reaches 0.8 or more.
        /// </summary>
        [SerializeField] private float m_Percent;
        
        private ICarBodyModule m_BodyModule;

        public override void OnTriggerDisabled()
        {
            if (m_BodyModule != null)
                m_BodyModule.UnregisterUpdate(PaintableProperty.PaintPolish, OnPaintPolished );
            
            m_BodyModule = null;
        }

        protected override void OnCarSetup()
        {
            m_BodyModule = Car.GetModule<ICarBodyModule>();
            m_BodyModule.RegisterUpdate(PaintableProperty.PaintPolish, OnPaintPolished);
        }

        void OnPaintPolished()
        {
            if (m_BodyModule.CalculateNormalizedAmount(PaintableProperty.PaintPolish) >= m_Percent)
                OnConditionMeet();
        }
    }
    
}
