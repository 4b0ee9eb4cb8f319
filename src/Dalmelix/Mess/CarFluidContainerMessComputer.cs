/*
 * Scores one car fluid container. An open cap adds a fixed mess. Once the container's amount has
 * changed at least once, the amount quality and the properties quality are each converted into
 * points. The change flag is set by the container's OnAmountChanged event and is not reset in this
 * class, so it stays set afterwards. Registration with the car's mess module follows the
 * container's bind and unbind events, and the computer also registers right away in OnEnable when
 * a car is already bound.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Mess
{
    public class CarFluidContainerMessComputer : BaseMessComputer
    {
        [SerializeField] private CarFluidContainer m_FluidContainer;

        [Space]
        [SerializeField] private MessType m_PropiertiesMessType;
        [SerializeField] private MessType m_AmountMessType;
        [SerializeField] private MessType m_CapMessType;

        [Space]
        [SerializeField] private OverridableFloat m_PropertiesMess;
        [SerializeField] private OverridableFloat m_PropertiesFailedMess;
        [SerializeField] private OverridableFloat m_AmountMess;
        [SerializeField] private OverridableFloat m_AmountFailedMess;
        [SerializeField] private OverridableFloat m_CapMess;

        /// <summary>
        /// This flag stays false until the first amount change, so a fluid that has never been
        /// changed reports no amount or properties mess.
        /// </summary>
        private bool m_FluidChanged = false;
        private ICarMessModule m_CarMessModule = null;
        /// <summary>
        /// OnEnable runs before Start the first time, so this flag stops that first OnEnable from
        /// subscribing as well, which would add the handler twice.
        /// </summary>
        private bool m_Started = false;

        /// <summary>
        /// Subscribed in Start and removed in OnDisable. It is re-added when the component
        /// is enabled again.
        /// </summary>
        private void Start()
        {
            m_Started = true;
            m_FluidContainer.Container.OnAmountChanged += OnContainerAmountChanged;
        }

        private void OnEnable()
        {
            if (m_Started)
            {
                m_FluidContainer.Container.OnAmountChanged += OnContainerAmountChanged;
            }
            m_FluidContainer.CarBinded += OnCarBinded;
            m_FluidContainer.CarUnbinded += OnCarUnbinded;

            if (m_FluidContainer.Car != null)
            {
                OnCarBinded(m_FluidContainer.Car);
            }
        }

        private void OnDisable()
        {
            m_FluidContainer.CarBinded -= OnCarBinded;
            m_FluidContainer.CarUnbinded -= OnCarUnbinded;
            m_FluidContainer.Container.OnAmountChanged -= OnContainerAmountChanged;

            m_CarMessModule?.Unregister(this);
        }

        private void OnCarBinded(Car car)
        {
            if (car.TryGetModule(out m_CarMessModule))
            {
                m_CarMessModule.Register(this);
            }
        }

        private void OnCarUnbinded(Car car) => m_CarMessModule?.Unregister(this);

        public override void ComputeMess(List<MessEntity> output)
        {
            if (m_FluidContainer.IsCapOpen())
            {
                output.Add(new MessEntity(m_CapMess, MessState.Normal, m_CapMessType, new object[] { m_FluidContainer.Identifier.Name }));
            }

            if (m_FluidChanged)
            {
                // Example: with m_AmountMess 5 and amount quality 0.6, Lerp(5, 0, 0.6) = 2, giving
                // 2 points. An amount quality of -1 gives m_AmountFailedMess instead.
                float amountQuality = m_FluidContainer.AmountQuality;
                float propertyQuality = m_FluidContainer.PropertiesQuality;

                float amountMess = ComputePoints(amountQuality, m_AmountMess, m_AmountFailedMess);
                float propertyMess = ComputePoints(propertyQuality, m_PropertiesMess, m_PropertiesFailedMess);

                // A perfect quality gives exactly 0 points, and this test keeps such entries out
                // of the list.
                if (!Mathf.Approximately(amountMess, 0f))
                {
                    // Only a failed amount is Critical, which makes MessData.HasBlockers return
                    // true. A failed properties score uses its failed value but stays Normal.
                    var state = amountQuality < 0f ? MessState.Critical : MessState.Normal;
                    output.Add(new MessEntity(amountMess, state, m_AmountMessType, new object[] { m_FluidContainer.Identifier.Name }));
                }

                if (!Mathf.Approximately(propertyMess, 0f))
                {
                    output.Add(new MessEntity(propertyMess, MessState.Normal, m_PropiertiesMessType, new object[] { m_FluidContainer.Identifier.Name }));
                }
            }
        }

        private void OnContainerAmountChanged() => m_FluidChanged = true;
    }
}
