/*
 * Ordered list of Job assets, with lookup by list index or by unique ID string, and a list of
 * their identifiers.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Dalmelix.Jobs
{
    [CreateAssetMenu(menuName = "Gameplay/Jobs/Create Jobs Collection")]
    public class JobsCollection : UniqueScriptableObject
    {
        [SerializeField] private List<Job> m_Jobs = new List<Job>();

        public int JobsAmount => m_Jobs.Count;
        public IEnumerable<Job> Jobs => m_Jobs;

        public Job GetJob(int jobId)
        {
            // An index that IsInRange rejects returns null instead of throwing.
            if (m_Jobs.IsInRange(jobId) == false)
                return null;

            return m_Jobs[jobId];
        }

        public Job GetJob(string jobUniqueID)
        {
            // Linear scan that returns the first job whose UniqueID matches, or null.
            foreach(Job job in m_Jobs)
            {
                if(job.UniqueID == jobUniqueID)
                {
                    return job;
                }
            }

            return null;
        }

        public List<string> GetJobsIdentifiers()
        {
            // The identifiers come in the same order as the list.
            return m_Jobs.Select(x => x.UniqueID.Identifier).ToList();
        }
    }
}
