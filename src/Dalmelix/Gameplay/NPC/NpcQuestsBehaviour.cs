using System.Collections.Generic;
using PolymindGames;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// The quests an NPC offers; interacting gives the first one registered that was not given.
    /// </summary>
    public class NpcQuestsBehaviour : NpcInteractableBehaviour, INpcQuestsBehaviour
    {
        private readonly List<NpcQuest> _quests = new();

        public void RegisterQuestInteraction(NpcQuest npcQuest)
        {
            if (npcQuest != null && !_quests.Contains(npcQuest))
                _quests.Add(npcQuest);
        }

        public void UnregisterQuestInteraction(NpcQuest questListener) => _quests.Remove(questListener);

        public override void OnInteract(ICharacter character)
        {
            _quests.Find(quest => !quest.WasGiven)?.Give();
        }

        protected override bool HasInteraction() => _quests.Exists(quest => !quest.WasGiven);
    }
}
