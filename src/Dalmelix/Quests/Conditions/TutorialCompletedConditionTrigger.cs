/*
 * Quest condition met when the tutorials manager reports completion of one configured tutorial;
 * completions of other tutorials are ignored.
 */
using Dalmelix.Managers;
using Dalmelix.Tutorials;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Tutorial Completed")]
    public class TutorialCompletedConditionTrigger : BaseQuestConditionTrigger
    {
        [SerializeField] private TutorialData m_Tutorial;
        
        private ITutorialsManager m_TutorialsManager;

        public override void OnTriggerEnabled()
        {
            m_TutorialsManager = GameplayManager.GetManager<ITutorialsManager>();

            // Without a tutorials manager nothing is subscribed, so the condition stays unmet.
            if (m_TutorialsManager != null)
                m_TutorialsManager.OnTutorialCompleted += OnTutorialCompleted;
        }

        public override void OnTriggerDisabled()
        {
            if (m_TutorialsManager != null)
                m_TutorialsManager.OnTutorialCompleted -= OnTutorialCompleted;
            
            m_TutorialsManager = null;
        }

        private void OnTutorialCompleted(TutorialData tutorialData)
        {
            // Only completions reported while subscribed count, so a tutorial finished before the
            // trigger was enabled is not matched.
            if (tutorialData == m_Tutorial)
            {
                OnConditionMeet();
            }
        }
    }
}
