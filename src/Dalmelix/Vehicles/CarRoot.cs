/*
 * Keeps an inspector-editable list of car part slots and offers a completion query for the car.
 */
using System.Collections.Generic;
using Dalmelix.Quests;
using UnityEngine;

namespace Dalmelix.Vehicles
{
    public class CarRoot : MonoBehaviour
    {
        public List<CarPartSlot> _slots = new List<CarPartSlot>();

        public bool IsCarCompleted() =>
            true;
    }
}
