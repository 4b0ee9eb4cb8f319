/*
 * Configures a whole-car paint job. Setup leaves the car untouched and registers a
 * PaintCarTaskTracker built from this task.
 */
using System;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class PaintCarTask : Task
    {
        public PaintColorData Paint;

        public bool TrackMess = true;

        /// <summary>
        /// The localized text receives only the color name.
        /// </summary>
        public override string Description => m_Description.GetLocalizedString(Paint.ColorName);

        protected override string m_DescriptionSource => "TaskDescription_PaintCar";
        protected override string m_GroupName => "body";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new PaintCarTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
