/*
 * Gameplay action that activates or deactivates a quest mark through the quests manager, depending
 * on _activate. It does nothing if there is no quests manager.
 */
using Dalmelix.Managers;
using Dalmelix.Quests;
using System;
using UnityEngine;

namespace Dalmelix.Gameplay.Actions
{
    [Serializable]
    public class ToggleCustomMarkIndicator : IGameplayAction
    {
        [SerializeField] private QuestMark _questMark;
        [SerializeField] private bool _activate;

        public void Invoke()
        {
            if (GameplayManager.TryGetManager<IQuestsManager>(out var manager))
            {
                if (_activate)
                    manager.ActivateQuestMark(_questMark);
                else
                    manager.DeactivateQuestMark(_questMark);
            }
        }
    }
}
