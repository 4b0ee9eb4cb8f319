/*
 * Tracks which CarJackToolSlot holds a jack under the car and tilts the car body from it.
 * ConnectJack reparents a constraint parent under the slot's rotation pivot and activates a
 * ParentConstraint, so the body follows the pivot; SetJackHeight then rotates that pivot, which
 * means ConnectJack must come first. The tire checks walk the wheels flagged on the mounted slot
 * through the structure module to decide whether the jack may come off. The mounted slot and the
 * jack-required flag are marked for ES3 serialization.
 */
using Cinemachine;
using Dalmelix.Interactables;
using PolymindGames.InputSystem;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Dalmelix.Vehicles
{
    public class CarJackModule : CarModule, ICarJackModule
    {
        [SerializeField]
        private Transform m_Body;

        [SerializeField]
        private Transform m_ConstrainParent;

        [SerializeField]
        private ParentConstraint m_Constraint;

        [SerializeField]
        private CarJackToolSlot[] m_JackToolSlots;

        [Header("Jack")]

        [SerializeField]
        private float m_DefaultHeight;

        [SerializeField]
        private float m_DistancePerAngle;

        /// <summary>
        /// Mounted exactly when a slot is stored.
        /// </summary>
        public bool IsCarJackMounted { get => MountedCarJackSlot != null; }
        /// <summary>
        /// When false, IsWheelInAir reports every wheel as lifted.
        /// </summary>
        [ES3Serializable]
        private bool m_IsJackRequired = true;

        [field: ES3Serializable]
        public CarJackToolSlot MountedCarJackSlot { get; private set; }

        private Transform m_Pivot;

        public event UnityAction<CarJackToolSlot> OnCarJackMounted;
        public event UnityAction<CarJackToolSlot> OnCarJackDemounted;

        public override void EnableModule(Car car)
        {
            base.EnableModule(car);
            Car.BeforeRemoved += OnBeforeCarRemoved;
        }

        /// <summary>
        /// Also shows or hides every jack slot object to match.
        /// </summary>
        public void SetJackRequirements(bool isRequired)
        {
            m_IsJackRequired = isRequired;

            foreach (var slot in m_JackToolSlots)
                slot.gameObject.SetActive(isRequired);
        }

        public bool CanConnectJack()
        {
            return MountedCarJackSlot == null;
        }

        public bool CanDisconnectJack()
        {
            // False whenever no jack is mounted, since both checks require a mounted slot.
            return HasAllTires() && AreTiresMounted();
        }

        public bool HasAllTires()
        {
            if (MountedCarJackSlot == null)
                return false;

            if (!Car.TryGetModule(out ICarStructureModule structureModule))
                return false;

            // m_ActiveWheels is a flag set; each enum value except None that is set must have a
            // wheel slot with a tire. A missing slot or tire returns false, and a slot with no
            // flags set returns true.
            var activeWheelIdentifiers = MountedCarJackSlot.m_ActiveWheels;

            foreach (WheelIdentifier wheelIdentifier in Enum.GetValues(typeof(WheelIdentifier)))
            {
                if (wheelIdentifier == WheelIdentifier.None || !activeWheelIdentifiers.HasFlag(wheelIdentifier))
                    continue;

                // Find slot
                if (!structureModule.TryGetWheelSlot(wheelIdentifier, out var wheelSlot))
                    return false;

                if (!wheelSlot.HasTire())
                    return false;
            }

            return true;
        }

        public bool AreTiresMounted()
        {
            if (MountedCarJackSlot == null)
                return false;

            if (!Car.TryGetModule(out ICarStructureModule structureModule))
                return false;

            var activeWheelIdentifiers = MountedCarJackSlot.m_ActiveWheels;

            foreach (WheelIdentifier wheelIdentifier in Enum.GetValues(typeof(WheelIdentifier)))
            {
                if (wheelIdentifier == WheelIdentifier.None || !activeWheelIdentifiers.HasFlag(wheelIdentifier))
                    continue;

                // Find slot
                if (!structureModule.TryGetWheelSlot(wheelIdentifier, out var wheelSlot))
                    return false;
                
                // Same walk as HasAllTires, but requires a mounted holder instead of a tire.
                if (!wheelSlot.IsAnyHolderMounted())
                    return false;
            }

            return true;
        }


        public void RemoveJack()
        {
            // The old slot is kept for the demount event, and is null if nothing was mounted.
            var oldSlot = MountedCarJackSlot;

            MountedCarJackSlot = null;
            // Deactivating the constraint before resetting the transforms releases the body from
            // the pivot.
            m_Constraint.constraintActive = false;
            m_ConstrainParent.Reset();

            m_Body.Reset();

            OnCarJackDemounted?.Invoke(oldSlot);
        }

        public void ConnectJack(CarJackToolSlot connected)
        {
            MountedCarJackSlot = connected;
            m_Pivot = MountedCarJackSlot.RotationPivot;

            // Matching the body's pose before activating the constraint keeps the body from
            // jumping when the constraint takes over.
            m_ConstrainParent.SetParent(m_Pivot);
            m_ConstrainParent.position = m_Body.position;
            m_ConstrainParent.rotation = m_Body.rotation;

            m_Constraint.constraintActive = true;
            OnCarJackMounted?.Invoke(MountedCarJackSlot);
        }

        public void SetJackHeight(float height)
        {
            // Only rotate pivot
            var eulers = m_Pivot.localEulerAngles;
            // Rotates the pivot's z by (height - default) / distance per degree, negated. E.g.
            // default 0.2, distance 0.01 and height 0.5 give -30°; any height below the default
            // gives 0.
            eulers.z = height < m_DefaultHeight ? 0f : -Mathf.Max(0f, (height - m_DefaultHeight) / m_DistancePerAngle);

            m_Pivot.localEulerAngles = eulers;
        }

        

        public bool IsWheelInAir(WheelIdentifier wheel)
        {
            // A wheel is in air if no jack is required, or if the mounted jack is opened and its
            // slot activates that wheel.
            return !m_IsJackRequired || (MountedCarJackSlot != null && MountedCarJackSlot.CarJack.IsOpened && MountedCarJackSlot.IsActivatingWheel(wheel));
        }

        private void OnBeforeCarRemoved()
        {
            if(IsCarJackMounted)
            {
                // Frees the jack before the car is removed.
                MountedCarJackSlot.ForceRemove();
            }
        }

        // Private


        private void OnValidate()
        {
            // Fills the slot list from child components when it is left empty in the inspector.
            if (m_JackToolSlots == null || m_JackToolSlots.Length == 0)
                m_JackToolSlots = GetComponentsInChildren<CarJackToolSlot>();
        }
    }
}
