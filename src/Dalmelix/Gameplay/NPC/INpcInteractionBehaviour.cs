/*
 * NPC component that interactable behaviours register with and unregister from. Interaction can be
 * locked and unlocked by passing a locker object, and delayed by a float cooldown.
 */
using PolymindGames;
using Toolbox;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcInteractionBehaviour : INpcBehaviour
    {
        void RegisterInteractionBehaviour(IInteractableNpcBehaviour interactable);
        void UnregisterInteractionBehaviour(IInteractableNpcBehaviour interactable);
        void LockInteraction(Object locker);
        void UnlockInteraction(Object locker);
        void SetCooldown(float cooldown);
    }
}
