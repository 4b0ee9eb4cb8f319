/*
 * Interactable NPC behaviour that is bound to an owner and accepts or drops NpcQuest entries as
 * quest interactions.
 */
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using PolymindGames;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcQuestsBehaviour : IInteractableNpcBehaviour, INpcBehaviour
    {
        void RegisterQuestInteraction(NpcQuest npcQuest);
        void UnregisterQuestInteraction(NpcQuest questListener);
    }
}
