/*
 * Wheel slot that allows attaching only while the car's jack module reports this wheel lifted, and
 * treats the first internal slot of the mounted wheel part as the tire slot. A ParentConstraint
 * ties the wheel's rotation to the driving module's wheel view while the car is possessed,
 * switched on or off after a short delay.
 */
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class CarWheelSlot : CarPartSlot
    {
        [Header("Wheel Data")]
        [SerializeField]
        private WheelIdentifier m_WheelIdentifier;
        [SerializeField]
        private UnityEngine.Animations.ParentConstraint m_RotationConstraint;
        public WheelIdentifier WheelIdentifier => m_WheelIdentifier;
        private ICarJackModule m_RepairModule;
        private Coroutine _constrainCoroutine;
        protected override void Awake()
        {
            base.Awake();
            // The constraint starts inactive, with its rest pose set to the slot's current local
            // transform.
            m_RotationConstraint.weight = 0;
            m_RotationConstraint.constraintActive = false;
            m_RotationConstraint.translationAtRest = transform.localPosition;
            m_RotationConstraint.rotationAtRest = transform.localRotation.eulerAngles;
        }
        public bool HasTire()
        {
            // The tire must sit in the first internal slot of the mounted wheel part.
            return IsOccupied && CarPart.InternalSlots.Count > 0 && CarPart.InternalSlots[0].IsOccupied;
        }
        public CarPartSlot GetTireSlot()
        {
            return CarPart != null && CarPart.InternalSlots.Count > 0 ? CarPart.InternalSlots[0] : null;
        }
        public CarPartBehaviour GetTire()
        {
            return HasTire() ? CarPart.InternalSlots[0].CarPart : null;
        }
        /// <summary>
        /// The jack module is fetched on bind and cleared on unbind; without it the slot stays
        /// blocked and refuses parts.
        /// </summary>
        public override void BindCar(Car car)
        {
            base.BindCar(car);
            car.GetModule(out m_RepairModule);
        }
        public override void UnbindCar()
        {
            base.UnbindCar();
            m_RepairModule = null;
        }
        public override bool CanBeAttached(CarPart part)
        {
            return m_RepairModule != null && m_RepairModule.IsWheelInAir(m_WheelIdentifier) && base.CanBeAttached(part);
        }
        public override bool IsBlocked()
        {
            return m_RepairModule == null || !m_RepairModule.IsWheelInAir(m_WheelIdentifier) || base.IsBlocked();
        }
        public override void OnCarPossessed(bool isPossessed)
        {
            base.OnCarPossessed(isPossessed);
            // Sources are rebuilt on each call so that only the current wheel view drives the
            // constraint.
            while (m_RotationConstraint.sourceCount > 0)
            {
                m_RotationConstraint.RemoveSource(0);
            }
            m_RotationConstraint.AddSource(new UnityEngine.Animations.ConstraintSource
            {
                weight = 1,
                sourceTransform = m_DrivingModule.GetWheelView(m_WheelIdentifier)
            });
            m_RotationConstraint.weight = isPossessed ? 1 : 0;
            // Cancels any pending switch so a quick possess/leave toggle cannot apply a stale
            // state.
            this.TryStopCoroutine(ref _constrainCoroutine);
            if (isPossessed)
            {
                // Activation waits 0.1 s after possession, while deactivation waits only one
                // frame.
                _constrainCoroutine = this.InvokeAction(0.1f, () =>
                {
                    m_RotationConstraint.constraintActive = true;
                    _constrainCoroutine = null;
                });
                return;
            }
            _constrainCoroutine = this.InvokeNextFrame(() =>
            {
                m_RotationConstraint.constraintActive = false;
                _constrainCoroutine = null;
            });
        }
    }
}
