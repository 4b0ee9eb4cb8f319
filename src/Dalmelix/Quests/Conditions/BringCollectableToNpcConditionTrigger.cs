/*
 * Lets the player meet a quest condition by handing items to a specific NPC. While enabled, the
 * trigger registers itself as one of the owner NPC's interaction behaviours, and the interaction
 * is offered only when the player holds a ContainerTool valid for the required item. Interacting
 * either takes the required amount, pays the player and meets the condition after the return
 * dialogue finishes, or plays a not-enough-items dialogue.
 */
using System.Collections.Generic;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Interactables;
using Dalmelix.Managers;
using Dalmelix.Player;
using Dalmelix.Quests.Speeches;
using PolymindGames;
using PolymindGames.InventorySystem;
using ScriptableObjectArchitecture;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Bring Collectable To NPC")]
    public class BringCollectableToNpcConditionTrigger : BaseQuestConditionTrigger, IInteractableNpcBehaviour
    {
        [SerializeField]
        public NpcPlayer _owner;
        [SerializeField, DataReferenceDetails(HasLabel = true, HasIcon = true)]
        private DataIdReference<ItemDefinition> _item;
        [SerializeField]
        private IntVariable _amount;
        /// <summary>
        /// Optional; when unset no money is paid.
        /// </summary>
        [SerializeField]
        private IntVariable _perItemPrice;
        [SerializeField]
        private DialogueSO _returnQuestDialogue;
        [SerializeField]
        private DialogueSO _notEnoughItemsDialogue;

        [SerializeField, Header("Interaction")]
        private int _priority;
        [SerializeField]
        private LocalizedString _title;
        [SerializeField]
        private InteractionData _interaction;

        public int Priority
        {
            get
            {
                return _priority;
            }

            private set
            {
                _priority = value;
            }
        }

        /// <summary>
        /// An empty localized string yields an empty title without a localization lookup.
        /// </summary>
        public string Title => _title.IsEmpty ? string.Empty : _title.GetLocalizedString();

        public IEnumerable<InteractionData> GetInteractions()
        {
            return new InteractionData[] { _interaction };
        }

        public void OnHoverStart(ICharacter character)
        {
            //nic nie robi
        }

        public void OnHoverEnd(ICharacter character)
        {
            //nic nie robi
        }

        public bool IsInteractionEnabled(ICharacter character)
        {
            // Same holding check as OnInteract, so the interaction is only offered when OnInteract
            // could act on it.
            if (character.TryGetModule(out IHoldingModule holder))
            {
                if (holder.IsHolding
                    && holder.Holding is ContainerTool containerTool
                    && containerTool.IsValid(_item.Def))
                {
                    return true;
                }
            }

            return false;
        }

        public void OnInteract(ICharacter character)
        {
            if (character.TryGetModule(out IHoldingModule holder))
            {
                if (holder.IsHolding
                    && holder.Holding is ContainerTool containerTool
                    && containerTool.IsValid(_item.Def))
                {
                    // The full amount is needed; with _amount 5, a container holding 3 gets the
                    // not-enough dialogue and nothing is taken.
                    if (containerTool.Count >= _amount)
                    {
                        containerTool.Take(_amount);

                        // Payment is price times amount, e.g. price 4 for 5 items adds 20; skipped
                        // if the price variable is unset or no currency manager exists.
                        if(_perItemPrice && GameplayManager.TryGetManager<ICurrencyManager>(out ICurrencyManager currency))
                        {
                            currency.AddMoney(_perItemPrice * _amount);
                        }

                        if (_owner.TryGetBehaviour(out INpcDialoguesBehaviour dialoguesBehaviour))
                        {
                            var talking = dialoguesBehaviour.Talk(_returnQuestDialogue);
                            // The condition is met only when the return dialogue's coroutine
                            // completes, not at the moment the items are taken.
                            this.OnCoroutineCompleted(talking, OnConditionMeet);
                        }
                    }
                    else if (_owner.TryGetBehaviour(out INpcDialoguesBehaviour dialoguesBehaviour))
                    {
                        dialoguesBehaviour.Talk(_notEnoughItemsDialogue);
                    }
                }
            }
        }

        public override void OnTriggerEnabled()
        {
            // Registration makes this interaction available on the owner NPC only while the
            // trigger is enabled; OnTriggerDisabled removes it.
            if (_owner.TryGetBehaviour(out INpcInteractionBehaviour npcInteractionBehaviour))
            {
                npcInteractionBehaviour.RegisterInteractionBehaviour(this);
            }
        }

        public override void OnTriggerDisabled()
        {
            if (_owner.TryGetBehaviour(out INpcInteractionBehaviour npcInteractionBehaviour))
            {
                npcInteractionBehaviour.UnregisterInteractionBehaviour(this);
            }
        }
    }
}
