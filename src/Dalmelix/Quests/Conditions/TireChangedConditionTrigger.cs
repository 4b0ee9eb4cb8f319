/*
 * Quest condition met once a chosen wheel position carries a tire that is not the car's original
 * part. After car setup it listens to the wheel slot for rims being attached or detached and,
 * while a rim is present, to that rim's tire slot. A replacement tire, arriving either inside a
 * newly attached rim or directly into the tire slot, meets the condition and clears the quest
 * marks. A car without that wheel slot meets the condition at once.
 */
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Tire Changed")]
    public class TireChangedConditionTrigger : BaseCarConditionTrigger
    {
        [UnityEngine.Serialization.FormerlySerializedAs("_wheel")]
        [SerializeField] private WheelIdentifier _wheelIdentifier;

        private ICarStructureModule _carStructure;
        
        private CarWheelSlot _wheelSlot;
        private CarPartSlot _tireSlot;

        public override void OnTriggerDisabled()
        {
            if (_wheelSlot != null)
            {
                _wheelSlot.OnPartAttached -= OnRimAttached;
                _wheelSlot.OnPartDetached -= OnRimDetached;
            }
            
            if (_tireSlot != null)
                _tireSlot.OnPartAttached -= OnTireAttached;
            
            _tireSlot = null;
            _carStructure = null;
        }
        
        protected override void OnCarSetup()
        {
            _carStructure = Car.GetModule<ICarStructureModule>();

            if (_carStructure.TryGetWheelSlot(_wheelIdentifier, out _wheelSlot))
            {
                _wheelSlot.OnPartAttached += OnRimAttached;
                _wheelSlot.OnPartDetached += OnRimDetached;

                if (_wheelSlot.IsOccupied)
                {
                    _tireSlot = _wheelSlot.GetTireSlot();
                    _tireSlot.OnPartAttached += OnTireAttached;
                }
                
                // The whole wheel slot's GameObject is marked for the player, not the tire slot.
                MarkAsQuestItem(_wheelSlot.gameObject);
            }
            else
            {
                OnConditionMeet();
            }
        }

        private void OnRimAttached(CarPartBehaviour tire)
        {
            // A rim that already carries a non-original tire counts immediately, without waiting
            // for a tire attach event.
            if (_wheelSlot.HasTire() && !_wheelSlot.GetTireSlot().IsAttachedPartOriginal)
            {
                ClearMarkedItems();
                OnConditionMeet();
                return;
            }

            // Register as a listener for the new tire inside a wheel.
            _tireSlot = _wheelSlot.GetTireSlot();
            _tireSlot.OnPartAttached += OnTireAttached;
        }
        
        private void OnRimDetached(CarPartBehaviour rim)
        {
            // Clear the registered at the old wheel.
            if (_tireSlot != null)
                _tireSlot.OnPartAttached -= OnTireAttached;
            
            _tireSlot = null;
        }

        private void OnTireAttached(CarPartBehaviour tire)
        {
            // Checks the wheel's current tire slot rather than the attached part passed in.
            if (_wheelSlot.HasTire() && !_wheelSlot.GetTireSlot().IsAttachedPartOriginal)
            {
                ClearMarkedItems();
                OnConditionMeet();
            }
        }
    }
}
