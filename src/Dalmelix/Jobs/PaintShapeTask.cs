/*
 * Configures a job to paint a shape onto one car part. Setup only registers a
 * PaintShapeTaskTracker, which receives this task's settings.
 */
using System;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class PaintShapeTask : Task
    {
        /// <summary>
        /// Both thresholds are fractions in 0..1. By default, 0.5 applies to the target and 0.25
        /// applies to the mess.
        /// </summary>
        [Range(0f, 1f)] public float TargetEqualProgress = 0.5f;
        [Range(0f, 1f)] public float MessEqualProgress = 0.25f;

        public CarSlotIdentifier CarPart;
        public Material Preview;
        public Texture2D Texture;

        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_PaintShape";

        public override void Setup(Car car)
        {
            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new PaintShapeTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
