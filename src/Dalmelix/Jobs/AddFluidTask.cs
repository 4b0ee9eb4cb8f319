/*
 * Prepares a car for a fluid top-up job. During Setup it presets the chosen fluid container to a
 * percentage of its capacity, then registers an AddFluidTaskTracker with the car's jobs module so
 * the job can be followed.
 */
using System;
using UnityEngine.Serialization;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class AddFluidTask : Task
    {
        /// <summary>
        /// Percentage of the container's capacity written into the container at setup; 0 leaves it
        /// empty and 100 fills it.
        /// </summary>
        [Range(0f, 100f)]
        [FormerlySerializedAs("FluidAmount")]
        public float InitialFluidAmount = 50f;

        public CarFluidIdentifier Fluid;

        public bool UseContainerAmount = true;

        public Fluids.ValueRange AmountRange = new Fluids.ValueRange(0f, 1f);

        public override string Description => m_Description.GetLocalizedString(Fluid.Name);

        protected override string m_GroupName => "fluids";
        protected override string m_DescriptionSource => "TaskDescription_AddFluid";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();

            if (car.GetModule<ICarStructureModule>().TryGetFluid(Fluid, out var fluidContainer))
            {
                // Example: a capacity of 4 with InitialFluidAmount 25 gives 4 * 0.25 = 1. The
                // clamp keeps the value within 0..capacity.
                var value = Mathf.Clamp(fluidContainer.Container.Capacity * (InitialFluidAmount / 100f), 0f, fluidContainer.Container.Capacity);
                fluidContainer.Container.Set(value);
            }

            // The tracker is registered even when the car has no matching fluid container.
            var tracker = new AddFluidTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
