/*
 * A one-time slot that consumes whatever the player is holding. Awake fetches the event bus, which
 * OnEnable then uses, so Awake must run first. Grab and drop events from the bus switch the slot's
 * highlight on and off. Hovering mirrors the hover state onto the view. Interacting while holding
 * something drops it, destroys it, raises OnInserted and disables further interaction.
 */
using Dalmelix.Managers;
using PolymindGames;
using PolymindGames.InputSystem;
using UnityEngine;
using UnityEngine.Events;
using IHoldingModule = Dalmelix.Player.IHoldingModule;

namespace Dalmelix.Interactables.Slots
{
    public class DestroyHoldableSlot : ExtendedInteractable
    {
        [SerializeField] private SlotView _slotView;
        public UnityEvent OnInserted = new();

        private IEventBus _eventBus;

        protected override void Awake()
        {
            base.Awake();
            GameplayManager.GetManager(out _eventBus);
        }

        private void OnEnable()
        {
            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Register<DropHoldableEvent>(OnHoldableDrop);
        }

        private void OnDisable()
        {
            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);
        }

        public override void OnHoverStart(ICharacter character)
        {
            base.OnHoverStart(character);
            // HoverActive is read after the base call, which is expected to have updated it for
            // this hover change.
            _slotView.MarkHovered(HoverActive);
        }

        public override void OnHoverEnd(ICharacter character)
        {
            base.OnHoverEnd(character);
            _slotView.MarkHovered(HoverActive);
        }

        protected override void OnInteracted(ICharacter character)
        {
            // Nothing happens unless the character has a holding module and is holding something.
            if (!character.TryGetModule<IHoldingModule>(out var holdingModule) || !holdingModule.IsHolding)
                return;

            // The reference is kept before Drop because the module may no longer report it once
            // the item has been dropped.
            var holdable = holdingModule.Holding;
            // The held object is destroyed only if the drop succeeds; on failure the slot stays
            // usable.
            if (!holdingModule.IsHolding || holdingModule.Drop())
            {
                Destroy(holdable.gameObject);
                OnInserted?.Invoke();
                // Turning interaction off makes this a single-use slot; the highlight is cleared
                // with it.
                InteractionEnabled = false;
                _slotView.SetState(false);
            }
        }

        private void OnHoldableGrab(GrabHoldableEvent ctx)
        {
            // The slot lights up only if the grabbing character could interact with it. When the
            // holdable is not a Dalmelix Player Holdable, the character passed is null.
            if (IsInteractionEnabled((ctx.Holdable as global::Dalmelix.Player.Holdable)?.Character))
                _slotView.SetState(true);
        }

        private void OnHoldableDrop(DropHoldableEvent ctx)
        {
            // Any drop clears the highlight, whoever dropped the item.
            _slotView.SetState(false);
        }
    }
}
