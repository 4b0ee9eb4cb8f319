/*
 * NPC animator contract: set an NpcAnimationState, choose a car sitting pose, reset animator
 * states, and toggle the talking and gesticulation flags.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcAnimatorController : INpcBehaviour
    {
        void SetAnimationState(NpcAnimationState state);
        void SetCarSitting(NpcAnimationSitting carModel);
        void ResetAnimatorStates();
        void ToggleTalking(bool toggle);
        void ToggleGesticulation(bool toggle);
    }
}
