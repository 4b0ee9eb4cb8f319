/*
 * Maps each NPCData to the NpcPlayer registered for it, so other code can find a live NPC from its
 * data.
 */
using System.Collections.Generic;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.Managers
{
	public class NpcManager : MonoBehaviour, INpcManager
	{
		private readonly Dictionary<NPCData, NpcPlayer> _npcs = new();

		public void Setup()
		{
		}

		public bool TryFindNpc(NPCData npcData, out NpcPlayer npc) => _npcs.TryGetValue(npcData, out npc);
		/// <summary>
		/// TryAdd keeps the first player registered for a given NPCData. Later registrations with
		/// the same data are ignored.
		/// </summary>
		public void RegisterNpc(NpcPlayer npcPlayer) => _npcs.TryAdd(npcPlayer.NpcData, npcPlayer);
		/// <summary>
		/// The KeyValuePair overload removes the entry only if both key and value match.
		/// Unregistering a player that is not the one stored for its data leaves the stored one in
		/// place.
		/// </summary>
		public void UnregisterNpc(NpcPlayer npcPlayer) => ((ICollection<KeyValuePair<NPCData, NpcPlayer>>)_npcs).Remove(new KeyValuePair<NPCData, NpcPlayer>(npcPlayer.NpcData, npcPlayer));
    }
}
