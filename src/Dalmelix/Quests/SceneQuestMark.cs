/*
 * Quest mark asset that activates itself in the manager as soon as its stage is set up, whether or
 * not its quest is tracked.
 */
using UnityEngine;

namespace Dalmelix.Quests
{
    [CreateAssetMenu(menuName = "Gameplay/Quests/Questmarks/Create Scene Questmark")]
    public class SceneQuestMark : QuestMark
    {
        public override void Setup(IQuestsManager questsManager)
        {
            questsManager.ActivateQuestMark(this);
        }
    }
}
