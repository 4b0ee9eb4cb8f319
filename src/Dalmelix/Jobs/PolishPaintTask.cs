/*
 * Sets up a paint polishing job by registering a PolishPaintTaskTracker with the car's jobs
 * module; the car is not changed.
 */
using System;
using MELRALIX;
using Dalmelix.Vehicles;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class PolishPaintTask : Task
    {
        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_PolishPaint";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new PolishPaintTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
