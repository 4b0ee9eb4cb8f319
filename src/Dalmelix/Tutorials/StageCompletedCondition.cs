/*
 * Tutorial condition met when a quest stage completes: the assigned `m_Stage`, or any stage if
 * none is assigned. The behaviour subscribes to the quests manager's `StageCompleted` event and
 * unsubscribes on disable.
 */
using System;
using Dalmelix.Managers;
using Dalmelix.Quests;
using UnityEngine;

namespace Dalmelix.Tutorials
{
    [Serializable]
    public class StageCompletedCondition : ITutorialCondition
    {
        [SerializeField]
        private QuestStage m_Stage;

        public QuestStage TargetStage => m_Stage;

        public void Setup(ITutorialsManager tutorialsManager)
        {
            tutorialsManager.SpawnConditionBehaviour<StageCompletedTutorialConditionBehaviour>(this);
        }
    }

    internal class StageCompletedTutorialConditionBehaviour : ITutorialConditionBehaviour
    {
        private QuestStage m_Stage;
        private IQuestsManager m_QuestsManager;


        public override void Setup(ITutorialCondition condition)
        {
            base.Setup(condition);
            // For any other condition type, or an unassigned stage, `m_Stage` ends up null, which
            // means any stage counts.
            m_Stage = (condition as StageCompletedCondition)?.TargetStage;
            m_QuestsManager = GameplayManager.GetManager<IQuestsManager>();
            m_QuestsManager.StageCompleted += OnStageCompleted;
        }

        private void OnDisable()
        {
            if (m_QuestsManager != null)
            {
                m_QuestsManager.StageCompleted -= OnStageCompleted;
            }
        }

        private void OnStageCompleted(QuestStage stage)
        {
            // Compared by reference, so completing stage B does not fulfil a condition waiting on
            // stage C.
            if (m_Stage == null || m_Stage == stage)
            {
                OnConditionFulfilled();
            }
        }
    }
}
