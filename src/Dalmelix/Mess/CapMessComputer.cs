/*
 * Adds a fixed amount of mess for one fluid container while its toggle interactable is active. The
 * entry is tagged with the container's name. The computer registers with the car's mess module
 * when the container is bound to a car and unregisters when it is unbound.
 */
using System.Collections.Generic;
using Dalmelix.Interactables;
using Dalmelix.Vehicles;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Mess
{
    public class CapMessComputer : BaseMessComputer
    {
        [SerializeField] private CarFluidContainer m_CarFluidContainer;
        [SerializeField] private ToggleInteractable m_ToggleInteractable;

        [Space]
        [SerializeField] private MessType m_MessType;
        [SerializeField] private OverridableFloat m_CapMess;

        private void OnEnable()
        {
            // If no container is assigned, no events are hooked, so this computer never registers
            // with any car.
            if (!m_CarFluidContainer)
            {
                return;
            }

            m_CarFluidContainer.CarBinded += OnBinded;
            m_CarFluidContainer.CarUnbinded += OnUnbinded;
        }

        public override void ComputeMess(List<MessEntity> output)
        {
            if (!m_CarFluidContainer)
            {
                return;
            }

            // This assumes the toggle interactable is assigned whenever the container is.
            if (m_ToggleInteractable.IsActive)
            {
                output.Add(new MessEntity(m_CapMess, MessState.Normal, m_MessType, new object[] { m_CarFluidContainer.Identifier.Name }));
            }
        }

        /// <summary>
        /// A car without a mess module is ignored, so nothing is ever reported for it.
        /// </summary>
        private void OnBinded(Car car)
        {
            if (car.TryGetModule(out ICarMessModule module))
            {
                module.Register(this);
            }
        }

        private void OnUnbinded(Car car)
        {
            if (car.TryGetModule(out ICarMessModule module))
            {
                module.Unregister(this);
            }
        }
    }
}
