/*
 * Reports mess for how far the car's paint of one color is from complete. The component does
 * nothing until Setup supplies the car and color. Setup then registers with the car's mess module
 * at once, or waits for the car to initialize. OnEnable and OnDisable register and unregister
 * again once a car is known. ComputeMess reports only when the body module exists and has the
 * PaintPolish property.
 */
using System.Collections.Generic;
using Dalmelix.Vehicles;
using ScriptableObjectArchitecture;
using UnityEngine;

namespace Dalmelix.Mess
{
    public class CarPaintedMessComputer : BaseMessComputer
    {
        [SerializeField] private MessTuple m_PaintingMess;

        private Car m_Car;
        private PaintColorData m_Color;

        public void Setup(Car car, PaintColorData color)
        {
            m_Car = car;
            m_Color = color;

            if (m_Car.IsInitialized)
            {
                RegisterModule();
            }
            else
            {
                // RegisterModule unsubscribes itself, so waiting for initialization leads to a
                // single registration.
                m_Car.OnInitialized += RegisterModule;
            }
        }

        private void RegisterModule()
        {
            m_Car.OnInitialized -= RegisterModule;
            
            if (m_Car.TryGetModule(out ICarMessModule module))
            {
                module.Register(this);
            }
        }

        private void OnEnable()
        {
            // If the component is enabled before Setup, m_Car is still null and nothing happens;
            // Setup then does the registration.
            if (m_Car != null)
            {
                if (m_Car.IsInitialized)
                {
                    RegisterModule();
                }
                else
                {
                    // Removing the handler before adding it means repeated enables while the car
                    // is not ready leave only one subscription.
                    m_Car.OnInitialized -= RegisterModule;
                    m_Car.OnInitialized += RegisterModule;
                }
            }
        }

        private void OnDisable()
        {
            if (m_Car != null)
            {
                m_Car.OnInitialized -= RegisterModule;
            }

            if (m_Car != null && m_Car.TryGetModule(out ICarMessModule module))
            {
                module.Unregister(this);
            }
        }

        /// <summary>
        /// This requires Setup to have run, since m_Car is used without a null check.
        /// </summary>
        public override void ComputeMess(List<MessEntity> output)
        {
            if (m_Car.TryGetModule(out ICarBodyModule carBodyModule))
            {
                if (carBodyModule.Has(PaintableProperty.PaintPolish))
                {
                    float progress = carBodyModule.CalculatePaintAmountProgress(m_Color);
                    // Because Value is passed as both the normal and the failed amount, a negative
                    // progress also gives the full value. With Value 8, a progress of 0.5 gives 4.
                    // A progress of 1 gives 0, which the check below skips.
                    float points = ComputePoints(progress, m_PaintingMess.Value, m_PaintingMess.Value);

                    if (points > 0f)
                    {
                        output.Add(new MessEntity(points, MessState.Normal, m_PaintingMess.Type));
                    }
                }
            }
        }
    }
}
