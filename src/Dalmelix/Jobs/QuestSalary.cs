/*
 * Reward that asks the quests manager to activate the configured quest; it does nothing when that
 * manager is absent and ignores the data dictionary.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.Quests;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class QuestSalary : ISalary
    {
        [SerializeField] private Quest _quest;

        public void Setup()
        {
        }

        public void Apply(Dictionary<string, object> data)
        {
            if(GameplayManager.TryGetManager<IQuestsManager>(out var questsManager))
            {
                // This only requests activation; whether and when the quest starts is up to the
                // quests manager.
                questsManager.RequestQuestActivation(_quest);
            }
        }

        public void OnValidate(ScriptableObject root)
        {
        }
    }
}
