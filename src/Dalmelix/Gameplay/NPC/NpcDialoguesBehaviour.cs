/*
 * Keeps a list of NPC dialogues and, when the player interacts, plays the first ready one. Setup,
 * called by the owning NpcPlayer, also looks up the animator behaviour used to switch talking and
 * gesturing off. Talk runs a coroutine that shows the dialogue through the dialogues manager,
 * waits frame by frame until that manager reports the same dialogue completed, then unsubscribes
 * and resets the animator flags.
 */
using System.Collections;
using System.Collections.Generic;
using Dalmelix.Managers;
using Dalmelix.Quests.Speeches;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// What the NPC has to say: registered NpcDialogues are offered in order, and Talk plays a
    /// dialogue through the dialogues manager, finishing when the dialogue completes.
    /// </summary>
    public class NpcDialoguesBehaviour : NpcInteractableBehaviour, INpcDialoguesBehaviour
    {
        [SerializeField] private Transform _talkingPosition;

        private readonly List<NpcDialogue> _dialogues = new();
        private INpcAnimatorController _animator;

        public Transform TalkingPosition => _talkingPosition != null ? _talkingPosition : transform;

        public override void Setup(NpcPlayer owner)
        {
            base.Setup(owner);
            owner.TryGetBehaviour(out _animator);
        }

        public void RegisterDialogue(NpcDialogue npcDialogue)
        {
            // Null and duplicate registrations are ignored, so registration order decides which
            // ready dialogue wins.
            if (npcDialogue != null && !_dialogues.Contains(npcDialogue))
                _dialogues.Add(npcDialogue);
        }

        public void UnregisterDialogue(NpcDialogue npcDialogue) => _dialogues.Remove(npcDialogue);

        public override void OnInteract(ICharacter character)
        {
            var dialogue = _dialogues.Find(d => d != null && d.IsReady);
            if (dialogue != null)
                Talk(dialogue.GetDialogue());
        }

        public Coroutine Talk(DialogueSO dialogue) => StartCoroutine(TalkEnumerator(dialogue));

        public void ToggleTalking(bool state) => _animator?.ToggleTalking(state);

        public void ToggleGesticulation(bool state) => _animator?.ToggleGesticulation(state);

        /// <summary>
        /// Uses the same readiness test as OnInteract, so the interaction is offered only when
        /// OnInteract would find a dialogue.
        /// </summary>
        protected override bool HasInteraction() => _dialogues.Exists(d => d != null && d.IsReady);

        private IEnumerator TalkEnumerator(DialogueSO dialogue)
        {
            // Without a dialogue or a dialogues manager the coroutine ends at once and the
            // animator flags are left as they are.
            if (dialogue == null || !GameplayManager.TryGetManager(out IDialoguesManager dialoguesManager))
                yield break;

            bool completed = false;
            void OnCompleted(DialogueSO completedDialogue)
            {
                if (completedDialogue == dialogue)
                    completed = true;
            }

            dialoguesManager.OnDialogueCompleted += OnCompleted;
            dialoguesManager.Show(dialogue);

            while (!completed)
                yield return null;

            dialoguesManager.OnDialogueCompleted -= OnCompleted;
            ToggleTalking(false);
            ToggleGesticulation(false);
        }
    }
}
