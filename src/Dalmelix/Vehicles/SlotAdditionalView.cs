/*
 * Shows extra visual objects on a slot that match the item placed in it. It listens to an item
 * slot's attach and detach events and to a holdable slot's insert and remove events. On insertion
 * it waits until the item settles at the slot's origin, then turns on each view group whose
 * definition the item's ItemIdentifier carries. On removal it hides all groups and stops any
 * pending wait, so a late coroutine can't show views for an item that is already gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PolymindGames.InventorySystem;
using Dalmelix.Player;
using PolymindGames;
using Dalmelix.Interactables;
using Dalmelix.Interactables.Slots;

namespace Dalmelix.Vehicles
{
    public class SlotAdditionalView : MonoBehaviour
    {
        [Serializable]
        private class ViewData
        {
            [SerializeField]
            [DataReferenceDetails(HasLabel = true, HasIcon = true)]
            private DataIdReference<ItemDefinition> _definition;
            [SerializeField]
            private List<GameObject> _views;
            public DataIdReference<ItemDefinition> Definition => _definition;
            public void Set(bool visible)
            {
                _views.ForEach(x => x.SetActive(visible));
            }
        }

        [SerializeField]
        private List<ViewData> _views = new List<ViewData>();
        [SerializeField]
        private ItemSlot _itemSlot;
        [SerializeField]
        private HoldableSlot _holdableSlot;

        /// <summary>
        /// Either slot may be left unassigned; only assigned slots are subscribed, and OnDisable
        /// unsubscribes the same ones.
        /// </summary>
        private void OnEnable()
        {
            if (_itemSlot != null)
            {
                _itemSlot.Attached += OnGrabbableAttached;
                _itemSlot.Detached += OnGrabbableDetached;
            }

            if (_holdableSlot != null)
            {
                _holdableSlot.HoldableInserted += OnHoldableInserted;
                _holdableSlot.HoldableRemoved += OnHoldableRemoved;
            }
        }
        private void OnDisable()
        {
            if (_itemSlot != null)
            {
                _itemSlot.Attached -= OnGrabbableAttached;
                _itemSlot.Detached -= OnGrabbableDetached;
            }

            if (_holdableSlot != null)
            {
                _holdableSlot.HoldableInserted -= OnHoldableInserted;
                _holdableSlot.HoldableRemoved -= OnHoldableRemoved;
            }
        }
        /// <summary>
        /// All views start hidden, whatever state they were saved in.
        /// </summary>
        private void Awake()
        {
            foreach (var view in _views)
            {
                view.Set(false); 
            }
        }
        private void OnGrabbableAttached(IGrabbable grabbable)
        {
            if(grabbable == null)
            {
                return;
            }

            // Items without an ItemIdentifier are ignored and leave the current views unchanged.
            if (grabbable.gameObject.TryGetComponent(out ItemIdentifier identifier))
            {
                // Any earlier wait is cancelled, so only the latest inserted item decides the
                // views.
                StopAllCoroutines();
                StartCoroutine(SetViewForIdentifierEnumerator(grabbable.transform, identifier));
            }
        }
        private void OnGrabbableDetached(IGrabbable grabbable)
        {
            StopAllCoroutines();
            
            foreach (var view in _views)
            { 
                view.Set(false);
            }
        }
        private void OnHoldableInserted()
        {
            Holdable holdable = _holdableSlot.Holdable;

            if (holdable == null)
            {
                return;
            }

            if (holdable.gameObject.TryGetComponent(out ItemIdentifier identifier))
            {
                StopAllCoroutines();
                StartCoroutine(SetViewForIdentifierEnumerator(holdable.transform, identifier));
            }
        }
        private void OnHoldableRemoved()
        {
            StopAllCoroutines();

            foreach (var view in _views)
            { 
                view.Set(false);
            }
        }
        private IEnumerator SetViewForIdentifierEnumerator(Transform transform, ItemIdentifier identifier)
        {
            // Waits at least one frame before checking the position.
            yield return null;

            // Loops until the item's local offset is within about 0.032 units of the origin
            // (squared length 0.001). For example, an offset of (0.02, 0.02, 0) has squared length
            // 0.0008 and ends the wait.
            while (transform.localPosition.sqrMagnitude > 0.001f)
            {
                yield return null;
            }

            foreach (var view in _views)
            {
                // Each group is shown or hidden on its own, so several can be visible when the
                // identifier matches more than one definition.
                view.Set(identifier.Has(view.Definition));
            }
        }
    }
}
