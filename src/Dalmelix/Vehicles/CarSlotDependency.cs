/*
 * Describes one condition on another slot, which the owning slot checks through its Required or
 * Blockers sets. It can also blink the other slot's part or pause its preview to show what is in
 * the way.
 */
using System;
using Dalmelix.Placeables;
using MUtility;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Dalmelix.Vehicles
{
    public class CarSlotDependency : ISlotDependency
    {
        public CarPartSlot Slot;

        public bool HasToBeOccupied;
        public bool HasToBeEmpty;
        public bool HasToBeOpen;
        
        public CarSlotDependency(CarPartSlot slot, bool hasToBeOccupied, bool hasToBeEmpty, bool hasToBeOpen)
        {
            Slot = slot;
            HasToBeOccupied = hasToBeOccupied;
            HasToBeEmpty = hasToBeEmpty;
            HasToBeOpen = hasToBeOpen;
        }

        /// <summary>
        /// Every flag that is set must hold. Example: with HasToBeOccupied and HasToBeOpen set, a
        /// mounted and opened part passes, and a seated but unmounted part fails.
        /// </summary>
        public virtual bool IsValid(CarPartSlot parent)
        {
            if (HasToBeOccupied)
            {
                // Occupied alone is not enough: the part must also be mounted by its holders.
                if (!Slot.IsOccupied || !Slot.CarPart.HoldersModule.IsMounted())
                    return false;
            }

            if (HasToBeEmpty && Slot.IsOccupied)
                return false;

            // An empty slot passes the open check.
            if (HasToBeOpen && Slot.IsOccupied && !Slot.CarPart.IsOpened)
                return false;

            return true;
        }

        public void BlinkBlocking(CarPartSlot parent)
        {
            // Only an occupied slot has a part to blink.
            if (Slot.IsOccupied)
                Slot.CarPart.BlinkBlocking();
        }

        public void DisablePreview(CarPartSlot parent)
        {
            if (Slot.IsOccupied)
                Slot.View.DisablePreviewOnBlocking();
        }
    }
}
