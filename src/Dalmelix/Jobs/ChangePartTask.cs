/*
 * Sets up a single part replacement job. It randomizes the quality of the part in the target slot,
 * if the slot exists and holds a part, then registers a ChangePartTaskTracker.
 */
using System;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class ChangePartTask : Task
    {
        public CarSlotIdentifier Part;
        /// <summary>
        /// Quality bounds, x as the minimum and y as the maximum on 0..100, for the part's new
        /// random quality.
        /// </summary>
        [Vector2Range(0f, 100f)] public Vector2 Quality;

        public override string Description => m_Description.GetLocalizedString(Part.Name);

        protected override string m_GroupName => "parts";
        protected override string m_DescriptionSource => "TaskDescription_ChangePart";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var structureModule = car.GetModule<ICarStructureModule>();

            if (structureModule.TryGetSlot(Part, out var slot))
            {
                if(slot.IsOccupied)
                    slot.CarPart.Quality = Quality.RandomInRange();
            }

            // Registered whether or not the slot was found.
            var tracker = new ChangePartTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
