/*
 * Tracks fresh paint coverage on the car's body module and completes once coverage reaches the
 * serialized threshold, reporting partial progress along the way. OnCarSetup subscribes to
 * coverage updates. Each update recomputes the normalized progress, and UpdateStageProgress turns
 * that into a share of 100 for the stage.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Fresh Paint Applied")]
    public class FreshPaintConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField]
        private float m_Percent;

        // States.
        private ICarBodyModule m_BodyModule;
        private float m_NormalizedProgress;
        
        protected override void OnCarSetup()
        {
            m_BodyModule = Car.GetModule<ICarBodyModule>();
            m_BodyModule.RegisterUpdate(PaintableProperty.FreshPaintCoverage, OnPaintUpdated);
        }

        public override void OnTriggerDisabled()
        {
            // The null-conditional handles disabling before OnCarSetup has run.
            m_BodyModule?.UnregisterUpdate(PaintableProperty.FreshPaintCoverage, OnPaintUpdated);
            m_BodyModule = null;
        }
        
        public override void UpdateStageProgress(ref StageProgress progress)
        {
            progress.Total += 100;
            
            // Example: with m_Percent 0.8 and coverage 0.4, InverseLerp gives 0.5, so this adds 50
            // out of 100. Coverage at or above the threshold clamps to 100.
            progress.Completed += Mathf.FloorToInt(m_NormalizedProgress * 100f);
        }

        private void OnPaintUpdated()
        {
            float paint = m_BodyModule.CalculateNormalizedAmount(PaintableProperty.FreshPaintCoverage);
            m_NormalizedProgress = Mathf.InverseLerp(0f, m_Percent, paint);
            
            if (paint >= m_Percent)
            {
                OnConditionMeet();
                return;
            }
            
            RequestProgressUpdate();
        }
    }
}
