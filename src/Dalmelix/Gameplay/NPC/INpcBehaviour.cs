/*
 * Extends IBehaviour with Setup, which receives the owning NpcPlayer.
 */
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcBehaviour : IBehaviour
    {
        void Setup(NpcPlayer owner);
    }
}
