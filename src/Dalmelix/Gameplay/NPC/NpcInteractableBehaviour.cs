/*
 * Gives NPC behaviours a common interaction base. Setup stores the owner and, if the NPC has an
 * interaction behaviour, registers with it so that behaviour can collect this one by Priority;
 * OnDestroy unregisters again. Subclasses supply OnInteract and may narrow HasInteraction, which
 * together with the inspector switch decides whether the single serialized interaction is offered.
 */
using System.Collections.Generic;
using PolymindGames;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// Base of an NPC behaviour the player can interact with: it registers with the NPC's
    /// interaction behaviour on setup and offers its interaction while it has something to do.
    /// </summary>
    public abstract class NpcInteractableBehaviour : MonoBehaviour, IInteractableNpcBehaviour, INpcBehaviour
    {
        [SerializeField] private int _priority;
        [SerializeField] private bool _interactionEnabled = true;
        [SerializeField] private LocalizedString _title;
        [SerializeField] protected InteractionData _interaction;

        private INpcInteractionBehaviour _interactionBehaviour;

        public NpcPlayer Owner { get; private set; }
        public int Priority => _priority;
        /// <summary>
        /// An unset or empty localized title gives an empty string, which the interaction behaviour
        /// treats as no title.
        /// </summary>
        public virtual string Title => _title == null || _title.IsEmpty ? string.Empty : _title.GetLocalizedString();

        public bool InteractionEnabled
        {
            get => _interactionEnabled;
            set => _interactionEnabled = value;
        }

        public virtual void Setup(NpcPlayer owner)
        {
            Owner = owner;

            if (owner.TryGetBehaviour(out _interactionBehaviour))
                _interactionBehaviour.RegisterInteractionBehaviour(this);
        }

        protected virtual void OnDestroy()
        {
            _interactionBehaviour?.UnregisterInteractionBehaviour(this);
        }

        public virtual IEnumerable<InteractionData> GetInteractions()
        {
            // Passes no character, so the offered list depends only on the switch and
            // HasInteraction.
            if (IsInteractionEnabled(null))
                yield return _interaction;
        }

        public virtual bool IsInteractionEnabled(ICharacter character) => _interactionEnabled && HasInteraction();

        public virtual void OnHoverStart(ICharacter character) { }
        public virtual void OnHoverEnd(ICharacter character) { }

        public abstract void OnInteract(ICharacter character);

        /// <summary>
        /// By default a behaviour always has an interaction while its switch is on.
        /// </summary>
        protected virtual bool HasInteraction() => true;
    }
}
