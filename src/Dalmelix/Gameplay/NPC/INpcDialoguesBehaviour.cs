/*
 * Dialogue behaviour of an NPC that is both interactable and bound to an owner. NpcDialogue
 * entries are registered and unregistered with it, it plays a DialogueSO, and it exposes a talking
 * position plus talking and gesticulation toggles.
 */
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using PolymindGames;
using Sirenix.OdinInspector;
using Toolbox;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Gameplay.NPC
{
    public interface INpcDialoguesBehaviour : IInteractableNpcBehaviour, INpcBehaviour
    {
        /// <summary>
        /// Returns a Unity Coroutine, so a caller can yield on it.
        /// </summary>
        Coroutine Talk(DialogueSO dialogue);
        void RegisterDialogue(NpcDialogue npcDialogue);
        void UnregisterDialogue(NpcDialogue npcDialogue);
        Transform TalkingPosition { get; }
        void ToggleTalking(bool state);
        void ToggleGesticulation(bool state);
    }
}
