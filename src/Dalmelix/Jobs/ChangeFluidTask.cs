/*
 * Prepares a car for a fluid change job. Setup presets the chosen fluid container to a percentage
 * of its capacity, then registers a ChangeFluidTaskTracker with the car's jobs module.
 */
using System;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine;
using UnityEngine.Serialization;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class ChangeFluidTask : Task
    {
        /// <summary>
        /// Percentage of capacity the container holds after setup, on a 0..100 scale.
        /// </summary>
        [Range(0f, 100f)]
        [FormerlySerializedAs("FluidAmount")]
        public float InitialFluidAmount = 50f;
        public CarFluidIdentifier Fluid;

        public bool UseContainerAmount = true;

        public Fluids.ValueRange AmountRange = new Fluids.ValueRange(0f, 1f);

        public override string Description => m_Description.GetLocalizedString(Fluid.Name);
        protected override string m_DescriptionSource => "TaskDescription_ChangeFluid";

        protected override string m_GroupName => "fluids";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();

            if (car.GetModule<ICarStructureModule>().TryGetFluid(Fluid, out var fluidContainer))
            {
                // Example: a capacity of 6 with InitialFluidAmount 50 gives 6 * 0.5 = 3. The clamp
                // bounds the result to 0..capacity.
                var value = Mathf.Clamp(fluidContainer.Container.Capacity * (InitialFluidAmount / 100f), 0f, fluidContainer.Container.Capacity);
                fluidContainer.Container.Set(value);
            }

            // Registration does not depend on TryGetFluid succeeding.
            var tracker = new ChangeFluidTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
