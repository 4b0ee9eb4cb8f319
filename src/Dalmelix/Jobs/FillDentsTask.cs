/*
 * Sets up a dent filling job. It spawns dent decals configured from PointsIds, then registers a
 * FillDentsTaskTracker with the car's jobs module.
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
    public class FillDentsTask : Task
    {
        /// <summary>
        /// Ids wrapped into the DecalConfig handed to SpawnDents.
        /// </summary>
        public List<int> PointsIds = new List<int>();
        protected override string m_GroupName => "body";
        protected override string m_DescriptionSource => "TaskDescription_FillDents";

        public override void Setup(Car car)
        {
            car.GetModule<ICarDecalsModule>().SpawnDents( new DecalConfig(PointsIds) );

            var jobsModule = car.GetModule<ICarJobsModule>();
            var tracker = new FillDentsTaskTracker(this, car);
            jobsModule.RegisterTaskTracker(tracker);
        }
    }
}
