/*
 * Quest condition met by talking to one particular NPC. While the trigger is enabled, it registers
 * itself as an extra interaction on the owner's INpcInteractionBehaviour, offering one configured
 * InteractionData with a localized title and priority. Interacting starts the owner's dialogue
 * with the configured dialogue asset. The condition counts as met only after that dialogue
 * coroutine finishes.
 */
using Dalmelix.Gameplay.NPC;
using PolymindGames;
using PolymindGames.InventorySystem;
using PolymindGames.SaveSystem;
using System.Collections.Generic;
using ToolbarExtension;
using UnityEngine;
using UnityEngine.Localization;

// ReSharper disable once CheckNamespace
namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Talk with NPC")]
    public class TalkWithNpcConditionTrigger : BaseQuestConditionTrigger, IInteractableNpcBehaviour
    {
        [SerializeField] private NpcPlayer _owner;
        [SerializeField] private Speeches.DialogueSO _returnQuestDialogue;

        [Header("Interaction")]
        [SerializeField] private int _priority;
        [SerializeField] private bool _interactionEnabled = true;
        [SerializeField] private LocalizedString _title;
        [SerializeField] private InteractionData _interaction;
        
        public int Priority
        {
            get => _priority;
            private set => _priority = value;
        }

        public bool InteractionEnabled
        {
            get => _interactionEnabled;
            set => _interactionEnabled = value;
        }

        /// <summary>
        /// An unset localized string gives an empty title instead of a lookup.
        /// </summary>
        public string Title => _title.IsEmpty ? string.Empty : _title.GetLocalizedString();
        
        public IEnumerable<InteractionData> GetInteractions() => new[] { _interaction };

        public override void OnTriggerEnabled()
        {
            // If the owner has no interaction behaviour, the trigger is never offered, so the
            // condition cannot be met through interaction.
            if (_owner.TryGetBehaviour(out INpcInteractionBehaviour interactionBehaviour))
                interactionBehaviour.RegisterInteractionBehaviour(this);
        }
        
        public override void OnTriggerDisabled()
        {
            if (_owner.TryGetBehaviour(out INpcInteractionBehaviour interactionBehaviour))
                interactionBehaviour.UnregisterInteractionBehaviour(this);
        }

        public void OnHoverStart(ICharacter character)
        {
            
        }
        
        public void OnHoverEnd(ICharacter character)
        {
            
        }

        /// <summary>
        /// The character is ignored; only the InteractionEnabled flag decides.
        /// </summary>
        public bool IsInteractionEnabled(ICharacter character)
        {
            return InteractionEnabled;
        }

        public void OnInteract(ICharacter character)
        {
            if (_owner.TryGetBehaviour(out INpcDialoguesBehaviour talkBehaviour))
            {
                var coroutine = talkBehaviour.Talk(_returnQuestDialogue);
                // OnConditionMeet runs when the talk coroutine completes, not when it starts; an
                // owner without a dialogues behaviour does nothing on interact.
                this.OnCoroutineCompleted(coroutine, OnConditionMeet);
            }
        }
    }
}
