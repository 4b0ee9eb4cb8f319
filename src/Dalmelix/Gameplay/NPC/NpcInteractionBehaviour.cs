/*
 * Acts as the NPC's single interactable in front of the behaviours that register with it. They are
 * kept sorted by descending Priority, and the first whose own check passes is the active one for
 * the title, the enabled test and handling. Interaction is blocked while any locker holds it or
 * until the cooldown time passes; each change to the behaviours, lockers or cooldown requests a
 * hover state refresh, and hover start and end are passed to all behaviours.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using PolymindGames;
using UnityEngine;

namespace Dalmelix.Gameplay.NPC
{
    /// <summary>
    /// The NPC as an interactable: gathers the interactions of its registered behaviours and hands
    /// an interaction to the enabled one of highest priority, unless locked or cooling down.
    /// </summary>
    public class NpcInteractionBehaviour : ExtendedInteractable, INpcInteractionBehaviour
    {
        [SerializeField] private float _interactionCooldown = 0.5f;

        private readonly List<IInteractableNpcBehaviour> _behaviours = new();
        /// <summary>
        /// A set, so each locker counts once and one unlock by the same object releases it;
        /// interaction stays locked until every locker is removed.
        /// </summary>
        private readonly HashSet<Object> _lockers = new();
        private float _readyTime;

        public NpcPlayer Owner { get; private set; }

        public override string Title
        {
            get
            {
                var behaviour = GetActiveBehaviour(null);
                if (behaviour != null && !string.IsNullOrEmpty(behaviour.Title))
                    return behaviour.Title;

                // Falls back to the NPC's name, and to the base title when there is no owner or no
                // data.
                return Owner != null && Owner.NpcData != null ? Owner.NpcData.Name : base.Title;
            }
        }

        public void Setup(NpcPlayer owner) => Owner = owner;

        public void RegisterInteractionBehaviour(IInteractableNpcBehaviour interactable)
        {
            if (interactable == null || _behaviours.Contains(interactable)) return;

            _behaviours.Add(interactable);
            // Descending sort: priorities 1, 5, 3 become 5, 3, 1, so the highest is tried first;
            // List.Sort gives equal priorities no guaranteed order.
            _behaviours.Sort((a, b) => b.Priority.CompareTo(a.Priority));
            RequestHoverStateUpdate();
        }

        public void UnregisterInteractionBehaviour(IInteractableNpcBehaviour interactable)
        {
            if (_behaviours.Remove(interactable))
                RequestHoverStateUpdate();
        }

        public void LockInteraction(Object locker)
        {
            if (_lockers.Add(locker))
                RequestHoverStateUpdate();
        }

        public void UnlockInteraction(Object locker)
        {
            if (_lockers.Remove(locker))
                RequestHoverStateUpdate();
        }

        public void SetCooldown(float cooldown)
        {
            _readyTime = Time.time + cooldown;
            RequestHoverStateUpdate();
        }

        public override bool IsInteractionEnabled(ICharacter character)
        {
            return _lockers.Count == 0 && Time.time >= _readyTime && GetActiveBehaviour(character) != null
                   && base.IsInteractionEnabled(character);
        }

        public override IEnumerable<InteractionData> GetInteractions()
        {
            // Unlike IsInteractionEnabled, this ignores the cooldown and lists the interactions of
            // every behaviour, not only the active one.
            if (_lockers.Count > 0 || !InteractionEnabled)
                yield break;

            foreach (var behaviour in _behaviours)
            {
                foreach (var interaction in behaviour.GetInteractions())
                    yield return interaction;
            }
        }

        public override void HandleInteraction(ICharacter character)
        {
            var behaviour = GetActiveBehaviour(character);
            if (behaviour == null)
                return;

            behaviour.OnInteract(character);
            // The cooldown starts only after the behaviour has acted; with the default 0.5 seconds
            // at Time.time 10, interaction is enabled again at 10.5.
            SetCooldown(_interactionCooldown);
            base.HandleInteraction(character);
        }

        protected override void HandleHoverStart(ICharacter character)
        {
            foreach (var behaviour in _behaviours)
                behaviour.OnHoverStart(character);
        }

        protected override void HandleHoverEnd(ICharacter character)
        {
            foreach (var behaviour in _behaviours)
                behaviour.OnHoverEnd(character);
        }

        private IInteractableNpcBehaviour GetActiveBehaviour(ICharacter character)
        {
            foreach (var behaviour in _behaviours)
            {
                if (behaviour.IsInteractionEnabled(character))
                    return behaviour;
            }

            return null;
        }
    }
}
