/*
 * Gives a bonus when a car part slot holds a decoration part that is not the original.
 * Registration with the car's mess module follows the slot. OnEnable hooks the slot's bind and
 * unbind events and registers at once if the slot is already on a car, and OnDisable undoes both.
 * An empty slot, an original part or a non-decoration part adds nothing.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Mess
{
    public class CarDecorationSlotMessComputer : BaseMessComputer
    {
        [SerializeField] private CarPartSlot m_Slot;

        [SerializeField] private MessType m_MessType;
        [SerializeField] private MessType m_NonMountedMessType;
        
        private ICarMessModule m_CarMessModule = null;

        /// <summary>
        /// Awake runs before OnEnable, so the fallback slot lookup is in place before its events
        /// are subscribed.
        /// </summary>
        private void Awake()
        {
            if (m_Slot == null)
            {
                m_Slot = GetComponentInParent<CarPartSlot>();
            }
        }

        private void OnEnable()
        {
            m_Slot.OnSlotBinded += OnSlotBinded;
            m_Slot.OnSlotUnbinded += OnSlotUnbinded;

            // This covers enabling after the slot is already bound, when no bind event will fire.
            if (m_Slot.Car != null)
            {
                OnSlotBinded(m_Slot.Car);
            }
        }

        private void OnDisable()
        {
            m_Slot.OnSlotBinded -= OnSlotBinded;
            m_Slot.OnSlotUnbinded -= OnSlotUnbinded;

            if (m_CarMessModule != null)
            {
                m_CarMessModule.Unregister(this);
                m_CarMessModule = null;
            }
        }

        private void OnSlotBinded(Car car)
        {
            if (car.TryGetModule(out m_CarMessModule))
            {
                m_CarMessModule.Register(this);
            }
        }

        private void OnSlotUnbinded(Car car)
        {
            // Clearing the cached module stops a later OnDisable from unregistering a second time.
            if (m_CarMessModule != null)
            {
                m_CarMessModule.Unregister(this);
                m_CarMessModule = null;
            }
        }

        public override void ComputeMess(List<MessEntity> output)
        {
            if (m_Slot.IsOccupied && !m_Slot.IsAttachedPartOriginal)
            {
                var attachedPart = m_Slot.CarPart;
                var part = attachedPart.Part;

                if (part.IsDecoration)
                {
                    if (attachedPart.HoldersModule.IsMounted())
                    {
                        // This is marked Bonus, so MessData.GetTotal subtracts DecorationBonus
                        // from the total instead of adding it.
                        output.Add(new MessEntity(part.DecorationBonus, MessState.Bonus, m_MessType, new object[] { m_Slot.Identifier.Name }));

                        return;
                    }

                    // A decoration that is not mounted adds zero points but still produces an
                    // entry, so its description can be listed.
                    output.Add(new MessEntity(0f, MessState.Normal, m_NonMountedMessType, new object[] { m_Slot.Identifier.Name }));
                }
            }
        }
    }
}
