/*
 * Reports the condition when the ToggleInteractable on the part fitted in a chosen car slot
 * changes state. Tracking works in three layers: structure module slot events find the slot, the
 * slot's attach and detach events find the part, and the part's StateChanged event reports the
 * condition. The interactable is marked as a quest item while it is tracked and unmarked when it
 * is released. OnTriggerDisabled tears down all three layers.
 */
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Car Part Interacted")]
    public class CarPartInteractedConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField]
        private CarSlotIdentifier _slotIdentifier;

        private CarPartSlot _slot;
        private ToggleInteractable _interactable;

        // Required Modules 
        private ICarStructureModule _structureModule;

        public override void OnTriggerDisabled()
        {
            if (_structureModule != null)
            {
                _structureModule.OnSlotRegistered -= OnSlotRegistered;
                _structureModule.OnSlotUnregistered -= OnSlotUnregistered;
            }

            ClearSlot();
            ClearCarPart();

            _slot = null;
            _interactable = null;
            _structureModule = null;
        }

        protected override void OnCarSetup()
        {
            _structureModule = Car.GetModule<ICarStructureModule>();
            _structureModule.OnSlotRegistered += OnSlotRegistered;
            _structureModule.OnSlotUnregistered += OnSlotUnregistered;

            // A slot registered before setup raises no event, so it is taken up directly.
            if (_structureModule.TryGetSlot(_slotIdentifier, out var slot))
            {
                SetupSlot(slot);
            }
        }

        private void SetupSlot(CarPartSlot slot)
        {
            _slot = slot;
            _slot.OnPartAttached += OnPartAttached;
            _slot.OnPartDetached += OnPartDetached;

            // A part already in the slot raises no attach event, so it is set up here.
            if (_slot.IsOccupied)
            {
                SetupCarPart(_slot.CarPart);
            }
        }

        private void ClearSlot()
        {
            if (_slot)
            {
                _slot.OnPartAttached -= OnPartAttached;
                _slot.OnPartDetached -= OnPartDetached;
                _slot = null;
            }
        }

        private void OnSlotRegistered(CarPartSlot slot)
        {
            if (slot.Identifier == _slotIdentifier)
            {
                SetupSlot(slot);
            }
        }

        private void OnSlotUnregistered(CarPartSlot slot)
        {
            // Only the tracked slot's unregistration releases the slot and its part; other slots
            // are ignored.
            if (_slot == slot)
            {
                ClearSlot();
                ClearCarPart();
            }
        }

        private void OnPartAttached(CarPartBehaviour carPart)
        {
            SetupCarPart(carPart);
        }

        private void OnPartDetached(CarPartBehaviour carPart)
        {
            ClearCarPart();
        }

        private void SetupCarPart(CarPartBehaviour carPart)
        {
            // A part without a ToggleInteractable is not tracked, so that slot cannot meet this
            // condition.
            if (carPart.gameObject.TryGetComponent<ToggleInteractable>(out var interactable))
            {
                _interactable = interactable;
                _interactable.StateChanged += Interacted;

                MarkAsQuestItem(_interactable);
            }
        }

        private void ClearCarPart()
        {
            if (_interactable != null)
            {
                _interactable.StateChanged -= Interacted;
                ClearMarkedItem(_interactable);
                _interactable = null;
            }
        }

        /// <summary>
        /// Either toggle direction counts, since the state value is never read; marks are cleared
        /// after reporting.
        /// </summary>
        private void Interacted(bool state)
        {
            OnConditionMeet();
            ClearMarkedItems();
        }
    }
}
