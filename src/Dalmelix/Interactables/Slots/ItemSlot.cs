/*
 * Lets a single grabbable object be inserted into a slot and pulled out again, and highlights the
 * slot while the player holds an item it would accept. Slots listen on the gameplay event bus for
 * grab and drop events while active and enabled. A drop hides the trigger and view. A grab shows
 * them if the item passes the slot's item filter and its required neighbour-slot conditions.
 * Attach subscribes to the inserted item's OnGrabbed, so grabbing the item back out runs Detach.
 * Attach points are resolved per item through a pluggable source keyed by item definition or car
 * part. Saved state is restored by deferring re-attachment until the loading step fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ES3Internal;
using Dalmelix.Managers;
using Dalmelix.Quests;
using Dalmelix.Vehicles;
using PolymindGames;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;


namespace Dalmelix.Interactables.Slots
{
    [Serializable]
    public class ItemSlotEvent : UnityEvent<IGrabbable>
    {
    }

    [Serializable]
    internal class ItemAttachmentSource : ValueSource<ItemDefinition, Transform>, ISlotAttachmentsSource
    {
        /// <summary>
        /// Walks the target's item definitions in order and returns the first one with a mapped
        /// transform, so an object carrying several definitions uses the earliest match; with no
        /// identifier or no match it falls back to Default.
        /// </summary>
        public Transform Find(GameObject target)
        {
            if (target != null && target.TryGetComponent(out IItemIdentifier identifier))
                foreach (DataIdReference<ItemDefinition> definition in identifier.Definitions)
                    if (TryFind(definition.Def, out var value))
                        return value;

            return Default;
        }
    }

    [Serializable]
    internal class CarPartAttachmentSource : ValueSource<CarPart, Transform>, ISlotAttachmentsSource
    {
        /// <summary>
        /// Looks up the transform by the target's car part; objects without a CarPartBehaviour get
        /// Default.
        /// </summary>
        public Transform Find(GameObject target)
        {
            if (target != null && target.TryGetComponent(out CarPartBehaviour part))
                return Find(part.Part);

            return Default;
        }
    }

    public class ItemSlot : MonoBehaviour, IGrabbableSlot, IQuestItem
    {
        [SerializeField] private bool _isActive = true;
        [SerializeField] [ScriptableSelector(false)] private SlotIdentifier _identifier;
        [SerializeField] private SlotInteractionFilter _interactionFilter;
        [SerializeField] private GameObject _slotTrigger;
        [SerializeField] private bool _lockPullOut;
        [SerializeField] private SlotView _view;
        [SerializeReference] private ISlotAttachmentsSource _attachments;

        [SerializeReference] protected ISlotFilter _filter;
        [SerializeField] protected ItemSlotEvent _attached;
        [SerializeField] protected ItemSlotEvent _detached;

        private IEventBus _eventBus;
        private bool _eventsRegistered;
        public SlotView View => _view;
        public SlotIdentifier Identifier => _identifier;
        public IEventBus EventBus => _eventBus;

        public IGrabbable Inserted { get; protected set; }

        /// <summary>
        /// Casting to UnityEngine.Object makes the comparison use Unity's null check, so an
        /// inserted object that has since been destroyed counts as empty.
        /// </summary>
        public virtual bool IsOccupied => Inserted as UnityEngine.Object != null;
        public bool LockPullOut => _lockPullOut;

        public bool IsActive
        {
            get => _isActive;
            // Turning off hides the trigger and view and stops listening to grab and drop events.
            // Turning on registers again. If the local player is already holding something, it
            // replays the grab handling so the slot lights up at once instead of waiting for the
            // next grab event.
            set
            {
                if (_isActive == value)
                    return;

                _isActive = value;
                if (!_isActive)
                {
                    SetTrigger(false);
                    _view.SetState(false);

                    UnregisterEvents();

                    return;
                }

                RegisterEvents();

                if (PolymindGames.Player.LocalPlayer != null &&
                    PolymindGames.Player.LocalPlayer.TryGetModule(out IGrabbingHandler handler) &&
                    handler.IsHolding)
                    OnPlayerGrabGrabbable(handler.HoldingGrabbable);
            }
        }

        protected virtual void Awake()
        {
            // The bus is fetched here, so OnEnable, Register and Unregister all depend on Awake
            // having run first.
            GameplayManager.GetManager(out _eventBus);
            SetTrigger(false);
        }

        protected virtual void OnEnable()
        {
            if (IsActive)
                RegisterEvents();
        }

        protected virtual void OnDisable()
        {
            // Drops the item reference without calling Detach, so no Detached event fires and the
            // item is not unparented.
            if (Inserted as UnityEngine.Object)
                Inserted.OnGrabbed -= OnInsertedGrabbed;

            Inserted = null;

            UnregisterEvents();
        }

        public event UnityAction<IGrabbable> Attached
        {
            add => _attached.AddListener(value);
            remove => _attached.RemoveListener(value);
        }

        public event UnityAction<IGrabbable> Detached
        {
            add => _detached.AddListener(value);
            remove => _detached.RemoveListener(value);
        }

        public void SetFilter(ISlotFilter filter)
        {
            _filter = filter;
        }

        public void SetPulloutLock(bool locked)
        {
            // While locked, the inserted item's interaction is switched off so it cannot be pulled
            // out; unlocking re-enables it.
            _lockPullOut = locked;
            if (Inserted is not null)
                Inserted.InteractionEnabled = !locked;
        }

        /// <summary>
        /// Returns false for null or for anything CanBeAttached rejects. Otherwise it stores the
        /// item and tells it which slot holds it. It also subscribes to OnGrabbed so a later grab
        /// triggers Detach, applies the pull-out lock, and raises Attached.
        /// </summary>
        public virtual bool Attach(IGrabbable grabbable)
        {
            if (grabbable == null)
                return false;

            if (!CanBeAttached(grabbable))
                return false;

            Inserted = grabbable;
            Inserted.OnSlotInserted(this);
            Inserted.OnGrabbed += OnInsertedGrabbed;

            if (_lockPullOut)
                Inserted.InteractionEnabled = false;

            _attached?.Invoke(Inserted);
            return true;
        }

        /// <summary>
        /// Unsubscribes first so the grab handler cannot re-enter. Then it stops any running
        /// DOTween tweens on the item's transform, unparents it and notifies it. Detached is raised
        /// with the reference saved before Inserted is cleared.
        /// </summary>
        public virtual IGrabbable Detach()
        {
            if (!IsOccupied)
                return null;

            IGrabbable detached = Inserted;

            Inserted.OnGrabbed -= OnInsertedGrabbed;

            Inserted.transform.DOKill();

            Inserted.transform.SetParent(null);
            Inserted.OnSlotRemoved(this);

            Inserted = null;

            _detached?.Invoke(detached);

            return detached;
        }

        public Transform GetAttachPoint(IGrabbable grabbable)
        {
            // Assumes _attachments is assigned; the choice of point depends on the item's
            // definitions or car part.
            return _attachments.Find(grabbable.gameObject);
        }

        public bool IsBlocked()
        {
            // A slot is blocked as soon as any blocker condition fails; with no blockers it is
            // never blocked.
            return !_interactionFilter.AreBlockersValid();
        }

        public void OnHoverStart(IGrabbingHandler handler, IGrabbable grabbable)
        {
            if (IsValidItem(grabbable))
                _view.MarkHovered(true);
        }

        public void OnHoverStop(IGrabbingHandler handler, IGrabbable grabbable)
        {
            _view.MarkHovered(false);
        }

        public void MarkAsQuestItem(bool state)
        {
            _view.MarkQuest(state);
        }

        protected virtual void OnInsertedGrabbed()
        {
            Detach();
        }

        protected void OnPlayerGrabGrabbable(GrabGrabbableEvent ctx)
        {
            OnPlayerGrabGrabbable(ctx.Grabbable);
        }

        protected void OnPlayerGrabGrabbable(IGrabbable grabbable)
        {
            if (grabbable == null)
                return;

            if (IsActive && IsValidItem(grabbable))
            {
                SetTrigger(true);
                _view.SetState(true);
            }
        }

        private void OnPlayerDropGrabbable(DropGrabbableEvent ctx)
        {
            OnPlayerDropGrabbable(ctx.Grabbable);
        }

        private void OnPlayerDropGrabbable(IGrabbable grabbable)
        {
            SetTrigger(false);
            _view.SetState(false);
        }

        protected virtual bool CanBeAttached(IGrabbable grabbable)
        {
            // Stricter than IsValidItem. The item must also not sit in another slot, must not be
            // held at that moment, and must be grabbable.
            return !IsOccupied && grabbable != null && !grabbable.IsInsideSlot && !grabbable.IsGrabbed &&
                   grabbable.CanBeGrabbed &&
                   _filter.IsValid(grabbable.gameObject) && _interactionFilter.AreRequiredValid();
        }

        protected virtual bool IsValidItem(IGrabbable grabbable)
        {
            return !IsOccupied && _filter.IsValid(grabbable.gameObject) && _interactionFilter.AreRequiredValid();
        }

        protected void SetTrigger(bool enable)
        {
            _slotTrigger?.SetActive(enable);
        }

        private void RegisterEvents()
        {
            // Skips registration on an inactive or disabled component, and the flag prevents the
            // same handlers from being added twice when IsActive and OnEnable both call this.
            if (!isActiveAndEnabled)
                return;
            if (_eventsRegistered) return;
            _eventsRegistered = true;
            _eventBus.Register<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
            _eventBus.Register<DropGrabbableEvent>(OnPlayerDropGrabbable);
        }


        private void UnregisterEvents()
        {
            // Clears the flag unconditionally so the next RegisterEvents call will subscribe
            // again.
            _eventsRegistered = false;
            _eventBus.Unregister<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
            _eventBus.Unregister<DropGrabbableEvent>(OnPlayerDropGrabbable);
        }

        /// <summary>
        /// Applies activity and lock right away. A saved reference of 0 or less means the slot was
        /// empty. Otherwise the item is looked up through the Easy Save reference manager once
        /// objects are being loaded, and it is only attached if it resolves to a Transform with an
        /// IGrabbable.
        /// </summary>
        public virtual void LoadState(bool isActive, bool lockPullOut, long insertedRef)
        {
            IsActive = isActive;
            SetPulloutLock(lockPullOut);

            if (insertedRef > 0)
                GameplayManager.LoadingObjectsState += () =>
                {
                    if (ES3ReferenceMgrBase.Current.Get(insertedRef) is Transform loaded &&
                        loaded.TryGetComponent(out IGrabbable grabbable))
                        Attach(grabbable);
                };
        }

        public interface ISlotFilter
        {
            bool IsValid(GameObject gameObject);
        }
    }

    [Serializable]
    public class ItemSlotFilter : ItemSlot.ISlotFilter
    {
        /// <summary>
        /// Used when matching an object's ItemIdentifier; an object passes if it has at least one
        /// listed definition, so an empty list rejects every object.
        /// </summary>
        [SerializeField] private List<ItemDefinition> m_ItemDefinitions = new();
        /// <summary>
        /// Only consulted by the ItemDefinition overload, where it accepts any non-null definition;
        /// the GameObject and ItemIdentifier checks ignore it.
        /// </summary>
        [SerializeField] private bool _any;

        public IEnumerable<ItemDefinition> Definitions => m_ItemDefinitions;

        public void SetDefinitions(List<ItemDefinition> definitions)
        {
            m_ItemDefinitions = definitions;
        }

        public bool IsValid(GameObject go)
        {
            if (go == null)
                return false;

            return IsValid(go.GetComponent<ItemIdentifier>());
        }


        public bool IsValid(ItemIdentifier identifier)
        {
            if (identifier == null)
                return false;

            foreach (ItemDefinition definition in m_ItemDefinitions)
                if (identifier.Has(definition))
                    return true;

            return false;
        }

        public bool IsValid(ItemDefinition definition)
        {
            if (definition == null)
                return false;

            if (_any)
                return true;

            return m_ItemDefinitions.Contains(definition);
        }
    }

    [Serializable]
    internal class SlotInteractionFilter
    {
        [SerializeField] private List<SlotInteraction> Blockers = new();
        [SerializeField] private List<SlotInteraction> Required = new();

        [Serializable]
        private class SlotInteraction
        {
            public ItemSlot Slot;
            public bool HasToBeOccupied;
            public bool HasToBeEmpty;

            /// <summary>
            /// With neither flag set the condition always holds; with both set it can never hold,
            /// since the slot cannot be occupied and empty at once.
            /// </summary>
            public bool IsValid()
            {
                if (HasToBeOccupied && !Slot.IsOccupied)
                    return false;

                if (HasToBeEmpty && Slot.IsOccupied)
                    return false;

                return true;
            }
        }

        public bool AreBlockersValid()
        {
            foreach (SlotInteraction blocker in Blockers)
                if (!blocker.IsValid())
                    return false;

            return true;
        }

        /// <summary>
        /// Every required condition must pass for an item to be accepted; an empty list passes.
        /// </summary>
        public bool AreRequiredValid()
        {
            foreach (SlotInteraction blocker in Required)
                if (!blocker.IsValid())
                    return false;

            return true;
        }
    }
}
