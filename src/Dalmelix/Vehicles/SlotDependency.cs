/*
 * Describes one condition for a car part slot, chosen by Mode. It applies either to a car part,
 * with a demounted flag, or to another slot, with occupied, empty and open requirements. On first
 * use it builds the matching CarPartDependency or CarSlotDependency and forwards validity checks,
 * blinking and preview disabling to it.
 */
using Dalmelix.Interactables.Slots;
using System;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [Serializable]
    public class SlotDependency
    {
        public enum Type
        {
            CarPart,
            CarSlot
        }

        /// <summary>
        /// Only the fields belonging to the selected mode are used when the dependency object is
        /// built.
        /// </summary>
        public Type Mode = Type.CarSlot;

        public CarPartBehaviour CarPart;
        public bool IsDemounted;

        public CarPartSlot Slot;
        public bool HasToBeOccupied;
        public bool HasToBeEmpty;
        public bool HasToBeOpen;

        /// <summary>
        /// Not serialized, so it is rebuilt lazily after loading.
        /// </summary>
        [NonSerialized]
        private ISlotDependency m_Dependency;

        private const string CAR_PART_CONTIDITON = "@Mode==Type.CarPart";
        private const string CAR_SLOT_CONTIDITON = "@Mode==Type.CarSlot";

        public bool IsValid(CarPartSlot parent)
        {
            Initialize();
            return m_Dependency.IsValid(parent);
        }

        public void BlinkBlocking(CarPartSlot parent)
        {
            Initialize();
            m_Dependency.BlinkBlocking(parent);
        }

        public void DisablePreview(CarPartSlot parent)
        {
            Initialize();
            m_Dependency.DisablePreview(parent);
        }

        /// <summary>
        /// The built object is cached, so changes to Mode or the condition fields after the first
        /// call are not picked up.
        /// </summary>
        private void Initialize()
        {
            if (m_Dependency != null)
            {
                return;
            }

            switch (Mode)
            {
                case Type.CarPart:
                    m_Dependency = new CarPartDependency(CarPart, IsDemounted);
                    break;
                case Type.CarSlot:
                    m_Dependency = new CarSlotDependency(Slot, HasToBeOccupied, HasToBeEmpty, HasToBeOpen);
                    break;
            }
        }
    }
}
