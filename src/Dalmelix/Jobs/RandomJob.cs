/*
 * Job source that picks a random JobsCollection from its list and leaves the choice of job within
 * that collection to the jobs manager.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using MELRALIX.Utility;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Random Jobs Collection")]
    public class RandomJob : IJob
    {
        [SerializeField] private List<JobsCollection> _collections = new List<JobsCollection>();

        public override Job Get(IJobsManager manager)
        {
            JobsCollection randomCollection = _collections.GetRandom();
            // Which job of the collection comes next is decided by the manager, not here.
            return manager.GetNextJob(randomCollection);
        }
    }
}
