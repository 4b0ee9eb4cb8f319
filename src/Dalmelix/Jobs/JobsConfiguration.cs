/*
 * Ordered sequence of job sources. GetJob resolves the entry at a clamped index through IJob.Get,
 * so a RandomJob entry yields a randomly chosen job.
 */
using System.Collections.Generic;
using Dalmelix.Managers;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Jobs Configuration")]
    public class JobsConfiguration : UniqueScriptableObject
    {
        [SerializeField] private List<IJob> _jobsOrder = new List<IJob>();

        public IEnumerable<IJob> Jobs => _jobsOrder;

        public Job GetJob(IJobsManager jobsManager, int index)
        {
            Debug.Log("Getting Next for with id: " + index);
            // Indexes past the end repeat the last entry (five entries and index 7 give entry 4),
            // and negative indexes give the first. With an empty list the clamp yields -1.
            index = Mathf.Clamp(index, 0, _jobsOrder.Count - 1);

            return _jobsOrder[index].Get(jobsManager);
        }
    }
}
