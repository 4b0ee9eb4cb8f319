/*
 * Stores a count of items up to a capacity instead of keeping the objects themselves. Each
 * accepted object is parented to the next free visual slot, has its colliders disabled, and is
 * destroyed once it has settled at the holder. The per-slot visuals are then switched on. Count
 * can also be changed directly through Set, Take, Increment and Clear. Set and Take redraw every
 * visual slot from its Range via UpdateState. Grab and drop events from the gameplay bus toggle
 * the trigger, view and preview of the next free slot while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dalmelix.Managers;
using PolymindGames.InventorySystem;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Interactables.Slots
{
    public class ItemsContainer : MonoBehaviour, IGrabbableSlot
    {
        [SerializeField] [Range(0, 100)] private int _capacity = 10;
        [SerializeField] private SlotInteractionFilter _interactionFilter;
        [SerializeField] private GameObject _slotTrigger;
        [SerializeField] private ItemSlotFilter _filter;
        [SerializeField] private List<ContainerSlot> _slots;
        [SerializeField] private SlotView _view;
        [SerializeField] public ItemSlotEvent _attached;

        public ItemSlotEvent _detached;

        private IEventBus _eventBus;

        public int Count { get; set; }
        public int Capacity => _capacity;
        public bool IsFull => Count >= Capacity;
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// The first definition in the filter, or null when the filter lists none.
        /// </summary>
        public ItemDefinition ValidItem => _filter.Definitions.FirstOrDefault();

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


        protected void Awake()
        {
            GameplayManager.GetManager(out _eventBus);

            SetTrigger(false);
            // Brings the visual slots in line with the starting Count, which is 0 unless set
            // before Awake.
            Set(Count);
        }

        private void OnEnable()
        {
            _eventBus.Register<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
            _eventBus.Register<DropGrabbableEvent>(OnPlayerDropGrabbable);
        }

        private void OnDisable()
        {
            _eventBus.Unregister<GrabGrabbableEvent>(OnPlayerGrabGrabbable);
            _eventBus.Unregister<DropGrabbableEvent>(OnPlayerDropGrabbable);
        }

        /// <summary>
        /// The slot is marked occupied and Count rises right away, while the object itself is only
        /// destroyed later by the coroutine. A container with no free visual slot rejects the item
        /// even when Count is below Capacity.
        /// </summary>
        public virtual bool Attach(IGrabbable grabbable)
        {
            if (grabbable == null)
                return false;

            if (!IsValid(grabbable.gameObject))
                return false;

            ContainerSlot slot = GetNextFreeSlot();

            if (slot == null)
                return false;

            StartCoroutine(InsertEnumerator(grabbable, slot));

            slot.IsOccupied = true;

            Count++;

            _attached?.Invoke(grabbable);
            return true;
        }

        /// <summary>
        /// Returns the first unoccupied slot in list order, or null when all are taken.
        /// </summary>
        private ContainerSlot GetNextFreeSlot()
        {
            for (int i = 0; i < _slots.Count; i++)
            {
                if (!_slots[i].IsOccupied)
                    return _slots[i];
            }

            return null;
        }

        public IGrabbable Detach()
        {
            return null;
        }

        public Transform GetAttachPoint(IGrabbable grabbable)
        {
            return GetNextFreeSlot()?.Holder;
        }

        public bool IsBlocked()
        {
            return !_interactionFilter.AreBlockersValid();
        }

        public void OnHoverStart(IGrabbingHandler handler, IGrabbable grabbable)
        {
            if (IsValidItem(grabbable.gameObject))
                _view.MarkHovered(true);
        }

        public void OnHoverStop(IGrabbingHandler handler, IGrabbable grabbable)
        {
            _view.MarkHovered(false);
        }

        /// <summary>
        /// Adds one item without any object, showing the next free slot's view. It returns false
        /// once every visual slot is occupied, independent of Capacity.
        /// </summary>
        public virtual bool Increment()
        {
            ContainerSlot slot = GetNextFreeSlot();

            if (slot != null)
            {
                Count++;

                slot.SetOccupied();

                return true;
            }

            return false;
        }

        public void Set(int amount)
        {
            // Caps the count at Capacity, e.g. Set(15) with capacity 10 stores 10.
            amount = Mathf.Min(amount, Capacity);

            Count = amount;

            UpdateState();
        }

        public int Take(int amount)
        {
            // Never removes more than is stored: with Count 4, Take(6) returns 4 and leaves 0.
            amount = Mathf.Min(Count, amount);

            Count -= amount;

            UpdateState();

            return amount;
        }

        public void Clear()
        {
            // Frees every visual slot directly rather than through UpdateState, so all views and
            // previews are hidden regardless of Range.
            Count = 0;

            foreach (var slot in _slots)
                slot.Free();
        }

        private IEnumerator InsertEnumerator(IGrabbable grabbable, ContainerSlot slot)
        {
            // Keeps the world position while reparenting, so the object starts away from the
            // holder's origin.
            grabbable.transform.SetParent(slot.Holder, true);
            grabbable.OnSlotInserted(this);
            grabbable.InteractionEnabled = false;

            foreach (var collider1 in grabbable.gameObject.GetComponentsInChildren<Collider>())
                collider1.enabled = false;

            // Waits until something else brings the object within 0.1 units of the holder (squared
            // distance 0.01), then one more frame, before destroying it and showing the slot's own
            // view.
            while (grabbable.transform.localPosition.sqrMagnitude > 0.01f)
                yield return null;

            yield return null;

            Destroy(grabbable.gameObject);

            slot.View.SetActive(true);
        }

        public void MarkAsQuestItem(bool state)
        {
            _view.MarkQuest(state);
        }

        private void OnPlayerGrabGrabbable(GrabGrabbableEvent ctx)
        {
            OnPlayerGrabGrabbable(ctx.Grabbable);
        }

        private void OnPlayerGrabGrabbable(IGrabbable grabbable)
        {
            // Shows the preview only on the next free slot; if every slot is occupied, just the
            // trigger and view turn on.
            if (IsValidItem(grabbable.gameObject))
            {
                SetTrigger(true);
                _view.SetState(true);

                ContainerSlot slot = GetNextFreeSlot();
                if (slot != null)
                    slot.ShowPreview();
            }
        }

        public virtual bool IsValid(ItemDefinition definition)
        {
            return _filter.IsValid(definition);
        }

        public virtual bool IsValid(GameObject target)
        {
            return _filter.IsValid(target.gameObject) && _interactionFilter.AreRequiredValid();
        }

        protected virtual bool IsValidItem(GameObject target)
        {
            return _filter.IsValid(target.gameObject) && _interactionFilter.AreRequiredValid();
        }

        private void OnPlayerDropGrabbable(DropGrabbableEvent ctx)
        {
            OnPlayerDropGrabbable(ctx.Grabbable);
        }

        private void OnPlayerDropGrabbable(IGrabbable grabbable)
        {
            SetTrigger(false);
            _view.SetState(false);

            foreach (ContainerSlot slot in _slots)
                slot.HidePreview();
        }

        private void SetTrigger(bool enabled)
        {
            _slotTrigger.SetActive(enabled);
        }


        public void UpdateState()
        {
            foreach (ContainerSlot slot in _slots)
            {
                // A slot counts as filled when its Range.x is below Count, or when Range.x is
                // above Count and Range.y is below it. For example, with Count 3, a slot with
                // Range (2,5) is occupied and one with Range (4,5) is freed.
                if (slot.Range.x < Count || (slot.Range.x > Count && slot.Range.y < Count))
                {
                    slot.SetOccupied();
                }
                else
                {
                    slot.Free();
                }
            }
        }

        [Serializable]
        internal class ContainerSlot
        {
            public Vector2Int Range;
            public Transform Holder;
            public GameObject View;
            public GameObject Preview;
            public bool IsOccupied { get; set; }

            /// <summary>
            /// Shows the filled view and hides any preview.
            /// </summary>
            public void SetOccupied()
            {
                IsOccupied = true;

                View.SetActive(true);
                Preview.SetActive(false);
            }

            public void ShowPreview()
            {
                // Occupied slots keep their filled view instead of showing a preview.
                if (IsOccupied)
                    return;

                View.SetActive(false);
                Preview.SetActive(true);
            }

            public void HidePreview()
            {
                Preview.SetActive(false);
            }

            public void Free()
            {
                IsOccupied = false;

                View.SetActive(false);
                Preview.SetActive(false);
            }
        }
    }
}
