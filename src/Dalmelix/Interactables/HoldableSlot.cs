/*
 * Turns this object into a slot that a held Holdable can be placed into. Grab and drop events from
 * the gameplay event bus switch the slot's colliders and SlotView on while the local player holds
 * something and the slot is free, and off again on drop. Interacting drops the held item and
 * parents it under an attachment transform, and OnToolRemoved frees the slot again. On load, a
 * saved Easy Save reference is resolved and inserted once GameplayManager raises
 * LoadingObjectsState.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ES3Internal;
using Dalmelix.Interactables.Slots;
using Dalmelix.Managers;
using Dalmelix.Player;
using PolymindGames;

namespace Dalmelix.Interactables
{
    public class HoldableSlot : ExtendedInteractable, IHoldableSlot, IBehaviour
    {
        #region Fields

        /// <summary>
        /// Supplies the transform each inserted holdable is parented to; Find is given the
        /// holdable's GameObject, or null for the default.
        /// </summary>
        [SerializeField, Header("Filtering")]
        private ItemAttachmentSource _attachments;

        [SerializeField] private SlotView m_SlotView;

        /// <summary>
        /// Filled once in Awake from this object and its children; SetSlotState toggles exactly
        /// these colliders, so colliders added later are not affected.
        /// </summary>
        private readonly List<Collider> m_Colliders = new List<Collider>();
        private IEventBus _eventBus;

        public UnityEvent<bool> OnSlotStateChanged;
        public UnityEvent Inserted;
        public UnityEvent Removed;

        /// <summary>
        /// A non-null value is what marks the slot as occupied; only InsertHoldable sets it and
        /// only OnToolRemoved clears it.
        /// </summary>
        public Holdable Holdable { get; private set; }
        public bool IsOccupied => Holdable != null;
        public Transform DefaultInsertTransform => _attachments.Find(null);

        #endregion

        #region Events

        /// <summary>
        /// Forwards to the Inserted UnityEvent, so listeners added in code and those set in the
        /// inspector all fire on the same Invoke.
        /// </summary>
        public event UnityAction HoldableInserted
        {
            add => Inserted.AddListener(value);
            remove => Inserted.RemoveListener(value);
        }

        public event UnityAction HoldableRemoved
        {
            add => Removed.AddListener(value);
            remove => Removed.RemoveListener(value);
        }

        #endregion

        #region Initialization

        protected override void Awake()
        {
            base.Awake();

            // Collected before SetSlotState runs so the first call already disables every
            // collider.
            GetComponentsInChildren(m_Colliders);
            // The slot starts hidden and unclickable until a grab event shows it.
            SetSlotState(false);
            
            // Fetched in Awake because OnEnable registers on this bus, and Unity runs Awake before
            // the first OnEnable.
            GameplayManager.GetManager(out _eventBus);
        }

        protected virtual void OnEnable()
        {
            _eventBus.Register<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Register<DropHoldableEvent>(OnHoldableDrop);
            
            // If the local player already holds something when the slot is enabled, the grab event
            // was missed, so the grab handler is run directly to show the slot.
            PolymindGames.Player player = PolymindGames.Player.LocalPlayer;
            if (player != null)
            {
                if (player.IsInitialized)
                {
                    if (player.TryGetModule<IHoldingModule>(out var holdingModule))
                    {
                        if (holdingModule.IsHolding)
                        {
                            OnHoldableGrab(holdingModule.Holding);
                        }
                    }
                }
            }
        }

        protected virtual void OnDisable()
        {
            _eventBus.Unregister<GrabHoldableEvent>(OnHoldableGrab);
            _eventBus.Unregister<DropHoldableEvent>(OnHoldableDrop);
            // Hides the slot on disable so no collider stays active while the slot no longer hears
            // drop events.
            SetSlotState(false);
        }

        #endregion

        public override bool IsInteractionEnabled(ICharacter character)
        {
            // An occupied slot refuses interaction; OnHoldableGrab relies on this too, so a full
            // slot never lights up on grab.
            return !IsOccupied && base.IsInteractionEnabled(character);
        }
        
        private void OnHoldableGrab(GrabHoldableEvent ctx) => OnHoldableGrab(ctx.Holdable);
        private void OnHoldableGrab(IHoldable holdable)
        {
            // Checks the local player rather than whoever grabbed, so the slot is shown only if it
            // is free and the base rules allow that player.
            if (IsInteractionEnabled(PolymindGames.Player.LocalPlayer))
            {
                SetSlotState(true);
            }
        }

        private void OnHoldableDrop(DropHoldableEvent ctx) => OnHoldableDrop(ctx.Holdable);
        private void OnHoldableDrop(IHoldable holdable)
        {
            // Any drop hides the slot, whichever holdable was dropped.
            SetSlotState(false);
        }

        #region Interactions

        public override void HandleInteraction(ICharacter character)
        {
            IHoldingModule module = character.GetModule<IHoldingModule>();

            // With nothing held, or an item that refuses to be dropped, the method returns before
            // the base interaction runs.
            if (!module.IsHolding || !module.Holding.CanBeDropped())
            {
                return;
            }
            
            IHoldable holdable = module.Holding;
            // Only a concrete Holdable is dropped and inserted; any other IHoldable skips
            // insertion but still reaches the base interaction below.
            if (holdable is Holdable)
            {
                // The holding module must release the item first; if Drop reports failure, nothing
                // is inserted and the base interaction is skipped.
                bool hasBeenDropped = module.Drop();
                if (!hasBeenDropped)
                {
                    return;
                }
                
                InsertHoldable(holdable);
            } 
            
            base.HandleInteraction(character);
        }

        public void InsertHoldable(IHoldable holdable)
        {
            Holdable castedHoldable = holdable as Holdable;
            if (castedHoldable == null)
            {
                return;
            }
            
            // The item is parented to the slot's attachment transform before Reset is applied to
            // it.
            Transform slot = _attachments.Find(holdable.gameObject);
            holdable.transform.SetParent(slot);
            holdable.transform.Reset();
            
            // Set before OnSlotInserted so the holdable's callback already sees this slot as
            // occupied.
            Holdable = castedHoldable;
            castedHoldable.OnSlotInserted(this);
            
            // The slot is hidden once full, then Inserted is raised.
            SetSlotState(false);
            Inserted?.Invoke();
        }

        /// <summary>
        /// Clears the slot and shows it again at once, without the IsInteractionEnabled check that
        /// OnHoldableGrab applies.
        /// </summary>
        public virtual void OnToolRemoved()
        {
            if (IsOccupied)
            {
                Holdable = null;
                SetSlotState(true);
                Removed?.Invoke();
            }
        }

        #endregion

        #region Slot Behaviour

        /// <summary>
        /// One switch for collider state, the SlotView and the OnSlotStateChanged listeners, so
        /// they always agree.
        /// </summary>
        private void SetSlotState(bool isEnabled)
        {
            foreach (Collider col in m_Colliders)
            {
                col.enabled = isEnabled;
            }
            
            m_SlotView?.SetState(isEnabled);
            OnSlotStateChanged?.Invoke(isEnabled);
        }

        /// <summary>
        /// Detaches the holdable while keeping its world pose, then calls its OnStopGrab; Holdable
        /// itself is not cleared here, only in OnToolRemoved.
        /// </summary>
        public virtual void ForceRemove()
        {
            if (!IsOccupied)
            {
                return;
            }

            IHoldable holdable = Holdable;
            holdable.transform.SetParent(null, true);
            holdable.OnStopGrab();
        }

        #endregion

        public override void MarkAsQuestItem(bool state)
        {
            m_SlotView.MarkQuest(state);
        }
        
        protected override void HandleHoverStart(ICharacter character) {
            base.HandleHoverStart(character);
            m_SlotView.MarkHovered(true);
        }

        protected override void HandleHoverEnd(ICharacter character) {
            base.HandleHoverEnd(character);
            m_SlotView.MarkHovered(false);
        }
        
        #region Saving

        public void LoadState(long holdableRef)
        {
            // A reference of zero or below means no holdable was saved, so nothing is queued.
            if (holdableRef <= 0)
            {
                return;
            }
            
            // Insertion is deferred until GameplayManager raises LoadingObjectsState; the id must
            // then resolve to a Transform that carries a Holdable, or the slot stays empty.
            GameplayManager.LoadingObjectsState += () => 
            {
                if (ES3ReferenceMgrBase.Current.Get(holdableRef, false) is Transform holdableTransform)
                {
                    if (holdableTransform.TryGetComponent(out Holdable holdable))
                    {
                        InsertHoldable(holdable);
                    }
                }
            };
        }

        #endregion
    }
}
