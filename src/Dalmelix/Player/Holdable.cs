/*
 * Makes a physics object that a character can pick up, throw and seat in a slot. Interacting asks
 * the character's holding module to grab it, and that module later calls OnGrab. OnGrab frees the
 * object from any slot, freezes its rigidbody and registers it as a grabbing locker. OnStopGrab
 * reverses this and throws the object along the view. Slot insertion and removal keep Slot up to
 * date and call virtual hooks for subclasses.
 */
using Dalmelix.Interactables;
using MELRALIX.Utility;
using PolymindGames;
using PolymindGames.PostProcessing;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Player
{
    public class Holdable : ExtendedInteractable, IHoldable
    {
        [SerializeField]
        private Rigidbody m_rigidbody;

        [Header("Data")]
        [SerializeField]
        private float m_ThrowForce;

        public bool IsEquipped => m_Holder != null;
        public bool IsInSlot => Slot != null;
        public IHoldableSlot Slot { get; private set; }

        public event UnityAction SlotInserted;
        public event UnityAction StartHolding;
        public event UnityAction StopHolding;
        public event UnityAction onInteracted;

        public ICharacter Character { get; private set; }

        public Rigidbody Rigidbody => m_rigidbody;

        private IHoldingModule m_Holder;

        public virtual bool CanBeDropped()
        {
            return true;
        }

        public virtual void OnGrab(IHoldingModule holder)
        {
            // A grabbed object leaves its slot first, and the slot is notified before the hold
            // starts.
            if (IsInSlot)
            {
                OnGrabSlotRemoved();
            }

            // Kinematic and gravity-free, so only the holder's transform moves the object while it
            // is held.
            m_rigidbody.isKinematic = true;
            m_rigidbody.useGravity = false;

            // Holders that are not character behaviours leave the Character set by
            // HandleInteraction unchanged.
            if (holder is CharacterBehaviour cBehaviour)
            {
                Character = cBehaviour.Character;
            }

            m_Holder = holder;

            m_MaterialEffect?.DisableEffect();

            LockInteractions();
            StartHolding?.Invoke();
        }

        public virtual void OnStopGrab()
        {
            m_Holder = null;

            m_rigidbody.isKinematic = false;
            m_rigidbody.useGravity = true;
            // The impulse points along the character's view direction; with a throw force of 0 the
            // object simply drops.
            m_rigidbody.AddForce(Character.ViewTransform.forward * m_ThrowForce, ForceMode.Impulse);

            UnlockInteractions();
            StopHolding?.Invoke();
        }

        public void OnSlotInserted(IHoldableSlot slot)
        {
            Slot = slot;

            // Only the rigidbody is frozen here; this method neither reparents nor moves the
            // object.
            Rigidbody.isKinematic = true;
            SlotInserted?.Invoke();
            OnInsertedInSlot(Slot);
        }

        public void OnGrabSlotRemoved()
        {
            var prevSlot = Slot;
            Slot.OnToolRemoved();
            Slot = null;

            OnRemovedFromSlot(prevSlot);
        }

        /// <summary>
        /// Removes from a slot but without confirmation from the slot.
        /// </summary>
        public void ForceSlotRemove()
        {
            var prevSlot = Slot;
            // Unlike OnGrabSlotRemoved, this detaches the transform and re-enables physics before
            // telling the slot.
            transform.SetParent(null);
            Rigidbody.isKinematic = false;
            Slot.OnToolRemoved();
            Slot = null;

            OnRemovedFromSlot(prevSlot);
        }


        protected virtual void OnInsertedInSlot(IHoldableSlot slot)
        {

        }

        protected virtual void OnRemovedFromSlot(IHoldableSlot slot)
        {

        }

        public override void HandleInteraction(ICharacter character)
        {
            base.HandleInteraction(character);
            // Character is recorded even when the grab below is refused.
            Character = character;

            // Returns without grabbing if interaction is disabled for this character or if the
            // character has no holding module.
            if (IsInteractionEnabled(character) == false || character.TryGetModule<IHoldingModule>(out var holdingModule) == false) return;
            holdingModule.Grab(this);
            onInteracted?.Invoke();
        }

        protected virtual void LockInteractions()
        {
            // Registers this object as a locker with the grabbing handler; UnlockInteractions
            // removes the same key, so the two calls pair up.
            Character.GetModule<IGrabbingHandler>().AddGrabbingLocker(this);
        }

        protected virtual void UnlockInteractions()
        {
            Character.GetModule<IGrabbingHandler>().RemoveGrabbingLocker(this);
        }

        GameObject IHoldable.gameObject => gameObject;
        Transform IHoldable.transform => transform;
    }
}
