/*
 * Sets up a car cleaning job. It spawns dirt decals through the decals module, configured with
 * PointsIds, then registers a ClearCarTaskTracker.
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
    public class ClearCarTask : Task
    {
        public List<int> PointsIds = new List<int>();
        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_ClearCar";

        public override void Setup(Car car)
        {
            // The dirt is spawned before the tracker is created, so it already exists when
            // tracking begins.
            car.GetModule<ICarDecalsModule>().SpawnDirt(new DecalConfig(PointsIds));

            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new ClearCarTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
