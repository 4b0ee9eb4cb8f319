/*
 * Abstract quest mark asset whose subclasses set themselves up against the quests manager.
 */
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Quests
{
    public abstract class QuestMark : UniqueScriptableObject
    {
        public abstract void Setup(IQuestsManager questsManager);
    }
}
