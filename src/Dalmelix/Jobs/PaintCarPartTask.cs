/*
 * Configures a job to paint one car part a given color. Setup changes nothing on the car and only
 * registers a PaintCarPartTaskTracker, which receives this task.
 */
using System;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Upgrades;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class PaintCarPartTask : Task
    {
        public PaintColorData Paint;
        /// <summary>
        /// Defaults to true. Setup does not read it, but it stays on the task passed to the
        /// tracker.
        /// </summary>
        public bool TrackMess = true;
        public CarSlotIdentifier CarPart;

        /// <summary>
        /// Formatted with the color name as the first argument and the part name as the second.
        /// </summary>
        public override string Description => m_Description.GetLocalizedString(Paint.ColorName, CarPart.Name);
        protected override string m_DescriptionSource => "TaskDescription_PaintCarPart";
        protected override string m_GroupName => "body";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new PaintCarPartTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
