/*
 * Registry of NpcPlayer instances that finds an NPC from its NPCData Try-style.
 */
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;

namespace Dalmelix.Managers
{
    public interface INpcManager : IGameplayManager
    {
        bool TryFindNpc(NPCData npcData, out NpcPlayer npc);
        void RegisterNpc(NpcPlayer npcPlayer);
        void UnregisterNpc(NpcPlayer npcPlayer);
    }
}
