/*
 * Sets up a rust removal job. It spawns rust decals configured from PointsIds, then registers a
 * RemoveRustTaskTracker.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Vehicles;
using Dalmelix.Vehicles.Procedural;
using MELRALIX;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [Serializable]
    public class RemoveRustTask : Task
    {
        /// <summary>
        /// Ids wrapped into the DecalConfig handed to SpawnRust.
        /// </summary>
        public List<int> PointsIds = new List<int>();
        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_RemoveRust";

        public override void Setup(Car car)
        {
            car.GetModule<ICarDecalsModule>().SpawnRust(new DecalConfig(PointsIds));

            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new RemoveRustTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
