/*
 * Decides whether a GameObject may go into an item slot, based on the car part it carries. Each
 * overload narrows the input one step, from GameObject to CarPartBehaviour to CarPart, and returns
 * false as soon as any step is null. A non-null part is then accepted either outright when _any is
 * set, or when it is in the list.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Interactables.Slots
{
    [Serializable]
    public class CarPartSlotFilter : ItemSlot.ISlotFilter
    {
        [SerializeField] private bool _any;
        [SerializeField] private List<CarPart> m_CarParts = new();

        public CarPartSlotFilter(bool any, List<CarPart> parts = null)
        {
            _any = any;
            // Passing null keeps the empty default list, so with any set to false no part is
            // accepted.
            if (parts != null)
                m_CarParts = parts;
        }

        public bool IsValid(GameObject go)
        {
            if (go == null)
                return false;
            var carPartBehaviour = go.GetComponent<CarPartBehaviour>();
            return IsValid(carPartBehaviour);
        }

        public bool IsValid(CarPartBehaviour carPartBehaviour)
        {
            if (carPartBehaviour == null)
                return false;
            return IsValid(carPartBehaviour.Part);
        }

        public bool IsValid(CarPart carPart)
        {
            if (carPart == null)
                return false;
            
            if (_any)
                return true;
            return m_CarParts.Contains(carPart);
        }
    }
}
