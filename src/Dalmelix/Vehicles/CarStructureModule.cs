/*
 * Tracks the car's part slots and fluid containers in two lists. Each list changes only through
 * its Register and Unregister methods, which ignore null and duplicate entries and raise their
 * event only when the list actually changes. Lookups scan the lists in order and return the first
 * match. IsRepaired combines the slot and fluid checks into one verdict.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dalmelix.Vehicles
{
    /// <summary>
    /// Registry of the part slots and fluid containers bound to the car. On enable it binds the
    /// car's own slots and containers; slots inside parts register as their parts bind.
    /// </summary>
    public class CarStructureModule : CarModule, ICarStructureModule
    {
        private readonly List<CarPartSlot> _slots = new();
        private readonly List<CarFluidContainer> _fluidContainers = new();

        public IEnumerable<CarPartSlot> Slots => _slots;
        public IEnumerable<CarFluidContainer> FluidContainers => _fluidContainers;

        public event UnityAction<CarPartSlot> OnSlotRegistered;
        public event UnityAction<CarPartSlot> OnSlotUnregistered;
        public event UnityAction<CarFluidContainer> OnFluidContainerRegistered;
        public event UnityAction<CarFluidContainer> OnFluidContainerUnregistered;

        public override void EnableModule(Car car)
        {
            base.EnableModule(car);

            // Inactive children are included, so a disabled slot or container is still bound.
            foreach (var slot in car.GetComponentsInChildren<CarPartSlot>(true))
            {
                // Slots inside a part are bound by that part when it binds to the car.
                if (slot.GetComponentInParent<CarPartBehaviour>(true) == null)
                    slot.BindCar(car);
            }

            // Containers are bound wherever they sit, inside a part or not.
            foreach (var container in car.GetComponentsInChildren<CarFluidContainer>(true))
                container.BindCar(car);
        }

        public bool TryGetFluid(CarFluidIdentifier identifier, out CarFluidContainer target)
        {
            // The first container with the identifier wins; the result is null when none matches.
            target = _fluidContainers.Find(container => container.Identifier == identifier);
            return target != null;
        }

        public bool TryGetSlot(CarSlotIdentifier identifier, out CarPartSlot target)
        {
            target = _slots.Find(slot => slot.Identifier == identifier);
            return target != null;
        }

        public bool TryGetWheelSlot(WheelIdentifier identifier, out CarWheelSlot target)
        {
            target = null;
            foreach (var slot in _slots)
            {
                // Only wheel slots are compared, and by their wheel identifier rather than the
                // slot identifier.
                if (slot is CarWheelSlot wheelSlot && wheelSlot.WheelIdentifier == identifier)
                {
                    target = wheelSlot;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it and returns only how many were added.
        /// With two items already in the list and three matches, the list holds five and the result
        /// is 3.
        /// </summary>
        public int TryGetSlots(CarSlotIdentifier identifier, List<CarPartSlot> targets)
        {
            int found = 0;
            foreach (var slot in _slots)
            {
                if (slot.Identifier != identifier) continue;

                targets.Add(slot);
                found++;
            }

            return found;
        }

        public void RegisterFluidContainer(CarFluidContainer container)
        {
            if (container == null || _fluidContainers.Contains(container)) return;

            _fluidContainers.Add(container);
            OnFluidContainerRegistered?.Invoke(container);
        }

        public void RegisterSlot(CarPartSlot slot)
        {
            if (slot == null || _slots.Contains(slot)) return;

            _slots.Add(slot);
            OnSlotRegistered?.Invoke(slot);
        }

        public void UnregisterFluidContainer(CarFluidContainer container)
        {
            if (_fluidContainers.Remove(container))
                OnFluidContainerUnregistered?.Invoke(container);
        }

        public void UnregisterSlot(CarPartSlot slot)
        {
            if (_slots.Remove(slot))
                OnSlotUnregistered?.Invoke(slot);
        }

        /// <summary>
        /// Empty lists count as repaired, since both checks return true when nothing fails.
        /// </summary>
        public bool IsRepaired() => HasRequiredSlotValid() && HasFluidsValid();

        public bool HasRequiredSlotValid()
        {
            foreach (var slot in _slots)
            {
                // Optional slots never block repair; a required one must be mounted.
                if (slot.IsRequired && !slot.IsMounted())
                    return false;
            }

            return true;
        }

        public bool HasFluidsValid()
        {
            foreach (var container in _fluidContainers)
            {
                // Only a negative quality fails, so a container at exactly 0 still counts as
                // valid.
                if (container.PropertiesQuality < 0f || container.AmountQuality < 0f)
                    return false;
            }

            return true;
        }
    }
}
