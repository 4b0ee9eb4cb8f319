/*
 * Sets up a polishing job for filled areas by registering a PolishFillTaskTracker; the car itself
 * is not changed.
 */
using System;
using Dalmelix.Vehicles;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class PolishFillTask : Task
    {
        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_PolishFill";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new PolishFillTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
