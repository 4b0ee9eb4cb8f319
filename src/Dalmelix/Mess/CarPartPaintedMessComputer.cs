/*
 * Adds mess for incomplete painting of one car part in one color. Setup stores the car, slot
 * identifier and color, then registers with the car's ICarMessModule immediately or once the car
 * raises OnInitialized. OnDisable drops both the pending subscription and any registration, and
 * OnEnable repeats Setup once a car is stored. ComputeMess adds an entry only while the car's body
 * module has PaintPolish, scoring the part's paint progress in that color.
 */
using System.Collections.Generic;
using UnityEngine;
using Dalmelix.Vehicles;

namespace Dalmelix.Mess
{
    public class CarPartPaintedMessComputer : BaseMessComputer
    {
        /// <summary>
        /// Value and Type used to score painting progress.
        /// </summary>
        [SerializeField] private MessTuple m_PaintingMess = default;

        //----------------------------------------------------------------------------------------//
        
        private Car m_Car = null;
        /// <summary>
        /// Set only by Setup; ComputeMess reads the car, identifier and color it stored.
        /// </summary>
        private PaintColorData m_Color = null;
        private CarSlotIdentifier m_Identifier = null;

        private void OnEnable()
        {
            // Registers again after a disable, once Setup has run.
            if (m_Car != null)
                Setup(m_Car, m_Identifier, m_Color);
        }

        private void OnDisable()
        {
            // Unsubscribe from Car's initialization event.
            if (m_Car != null)
                m_Car.OnInitialized -= RegisterModule;

            // Unregister module.
            if (m_Car != null && m_Car.TryGetModule<ICarMessModule>(out var module))
                module.Unregister(this);
        }

        public void Setup(Car car, CarSlotIdentifier identifier, PaintColorData color)
        {
            m_Car = car;
            m_Identifier = identifier;
            m_Color = color;

            // Register to car mess module after its initialization.
            if (m_Car.IsInitialized)
            {
                RegisterModule();
            }
            else
            {
                // An uninitialized car defers registration until it raises OnInitialized.
                m_Car.OnInitialized += RegisterModule;
            }
        }

        private void RegisterModule()
        {
            // Unsubscribe from Car's initialization event.
            if (m_Car != null)
                m_Car.OnInitialized -= RegisterModule;
            
            // Register to the mess module.
            if (m_Car.TryGetModule<ICarMessModule>(out var module))
                module.Register(this);
        }

        public override void ComputeMess(List<MessEntity> output)
        {
            // Add mess based on painting progress amount.
            if (m_Car.TryGetModule<ICarBodyModule>(out var bodyModule) &&
                bodyModule.Has(PaintableProperty.PaintPolish))
            {
                // Progress for this part and this one color, so a part painted in several colors
                // can get one entry per computer.
                float paintingProgress = bodyModule.CalculatePartPaintAmountProgress(m_Identifier, m_Color);
                float points = ComputePoints(paintingProgress, m_PaintingMess.Value, m_PaintingMess.Value);
                // Only positive points produce an entry, unlike the approximate-zero check in
                // CarPartMessComputer.
                if (points > 0f)
                {
                    output.Add(new MessEntity(points, MessState.Normal,
                        m_PaintingMess.Type, m_Identifier.Name, m_Color.ColorName));
                }
            }
        }
    }
}
