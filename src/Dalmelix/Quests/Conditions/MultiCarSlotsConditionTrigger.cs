/*
 * Completes the quest condition once enough car slots with one identifier are occupied, or are
 * empty, depending on the mode. When the car is set up, the matching slots are collected and their
 * attach and detach events are hooked. Slots registered or unregistered later are added or dropped
 * as they come. Every change re-runs ValidateState, which asks for a progress update and compares
 * the count with m_Amount.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Dalmelix.Vehicles;

namespace Dalmelix.Quests.Conditions
{
    [AddComponentMenu("Quest Conditions/Multiple Car Slots [Occupied-Empty]")]
    public class MultiCarSlotsConditionTrigger : BaseCarConditionTrigger
    {
        [SerializeField] private int m_Amount = 1;
        [SerializeField] private CarSlotConditionMode m_Mode;
        [SerializeField] private CarSlotIdentifier m_Identifier;

        /// <summary>
        /// Holds exactly the slots whose part events this trigger is subscribed to. Every add and
        /// remove pairs with a subscribe or unsubscribe.
        /// </summary>
        private readonly List<CarPartSlot> m_Slots = new();
        private ICarStructureModule _structureModule;

        protected override void OnCarSetup()
        {
            Debug.Log("We found a car!");
            Car.GetModule(out _structureModule);
            _structureModule.OnSlotRegistered += OnSlotRegistered;
            _structureModule.OnSlotUnregistered += OnSlotUnregistered;

            // Fills m_Slots with the slots already on the car for m_Identifier, before any
            // registration events arrive.
            _structureModule.TryGetSlots(m_Identifier, m_Slots);
            
            foreach (var slot in m_Slots)
            {
                slot.OnPartAttached += OnPartAttachedDetached;
                slot.OnPartDetached += OnPartAttachedDetached;
            }
            
            // The first check is delayed by 0.1 seconds through MonoBehaviour.Invoke rather than
            // run immediately.
            Invoke(nameof(ValidateState), 0.1f);
        }

        public override void OnTriggerDisabled()
        {
            if (_structureModule != null)
            {
                _structureModule.OnSlotRegistered -= OnSlotRegistered;
                _structureModule.OnSlotUnregistered -= OnSlotUnregistered;
            }
            
            // Every tracked slot is unhooked, then the list is emptied, so a later OnCarSetup
            // starts from an empty list.
            foreach (var slot in m_Slots)
            {
                slot.OnPartAttached -= OnPartAttachedDetached;
                slot.OnPartDetached -= OnPartAttachedDetached;
            }
            
            _structureModule = null;
            m_Slots.Clear();
        }

        public override void UpdateStageProgress(ref StageProgress progress)
        {
            progress.Total += m_Amount;
            // With Occupied mode, m_Amount 2 and 3 of 4 slots occupied, this adds 2 to Total and 3
            // to Completed. Completed can exceed Total.
            progress.Completed += m_Mode == CarSlotConditionMode.Occupied
                ? m_Slots.Count(x => x.IsOccupied)
                : m_Slots.Count(x => !x.IsOccupied);
        }

        void OnSlotRegistered(CarPartSlot slot)
        {
            // The Contains check prevents a second subscription for a slot that TryGetSlots
            // already collected.
            if (slot.Identifier == m_Identifier && !m_Slots.Contains(slot))
            {
                m_Slots.Add(slot);
                slot.OnPartAttached += OnPartAttachedDetached;
                slot.OnPartDetached += OnPartAttachedDetached;
            
                ValidateState();
            }
        }

        void OnSlotUnregistered(CarPartSlot slot)
        {
            // Remove returns false for untracked slots, so only slots that were subscribed get
            // unsubscribed.
            if (m_Slots.Remove(slot))
            {
                slot.OnPartAttached -= OnPartAttachedDetached;
                slot.OnPartDetached -= OnPartAttachedDetached;
                
                // Since there is one less slot the count is checked again.
                ValidateState();
            }
        }

        void OnPartAttachedDetached(CarPartBehaviour carPart) => ValidateState();

        void ValidateState()
        {
            RequestProgressUpdate();

            switch (m_Mode)
            {
                // An m_Amount of zero or less is met on every validation, because a count is never
                // negative.
                case CarSlotConditionMode.Occupied when m_Slots.Count(slot => slot.IsOccupied) >= m_Amount:
                    OnConditionMeet();
                    break;
                case CarSlotConditionMode.Empty when m_Slots.Count(slot => !slot.IsOccupied) >= m_Amount:
                    OnConditionMeet();
                    break;
            }
        }
    }
}
