/*
 * Groups the conditions a car part slot depends on and applies each check or action to all of them
 * for a given parent slot. IsValid succeeds only when every dependency passes, and it returns true
 * for an empty list. BlinkBlocking and DisablePreview are passed to each entry in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    [Serializable]
    public class SlotDependencies
    {
        public bool IsValid(CarPartSlot parent)
        {
            foreach (var dependency in m_Dependencies)
            {
                if (!dependency.IsValid(parent))
                {
                    return false;
                }
            }

            return true;
        }

        public void BlinkBlocking(CarPartSlot parent)
        {
            foreach (var dependency in m_Dependencies)
            {
                dependency.BlinkBlocking(parent);
            }
        }

        public void DisablePreview(CarPartSlot parent)
        {
            foreach (var dependency in m_Dependencies)
            {
                dependency.DisablePreview(parent);
            }
        }

        /// <summary>
        /// Reports entries with no target for their selected mode: no car part in CarPart mode, or
        /// no slot in CarSlot mode.
        /// </summary>
        public bool HasNullDependencies() => m_Dependencies.Any(x =>
                                        (x.Mode == SlotDependency.Type.CarPart && x.CarPart == null) ||
                                        (x.Mode == SlotDependency.Type.CarSlot && x.Slot == null));

        [SerializeField]
        private List<SlotDependency> m_Dependencies = new List<SlotDependency>();
    }
}
