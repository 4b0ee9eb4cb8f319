/*
 * Stores a persistent job order per JobsCollection, keyed by its UniqueID, and hands out the
 * collection's jobs round-robin. ValidateCollection first reconciles the stored order with the
 * collection's current job ids. Ids no longer present are removed, and new ids are shuffled and
 * appended. GetNextCollectionJob then advances a stored counter and picks the job at the counter
 * modulo the list length.
 */
using System.Collections.Generic;
using Dalmelix.Jobs;
using UnityEngine;

namespace Dalmelix.Managers
{
	[System.Serializable]
	public class JobsOrder
	{
		/// <summary>
		/// Counter per collection. It starts at -1, so the first call yields index 0. It is stored
		/// unwrapped and keeps growing on every call.
		/// </summary>
		public Dictionary<string, int> JobsCollectionIndex = new();
		
		/// <summary>
		/// Job id order per collection. Kept entries never move; only new ids are appended at the
		/// end.
		/// </summary>
		public Dictionary<string, List<string>> JobsCollectionOrder = new();
		
		public Job GetNextCollectionJob(JobsCollection collection)
		{
			ValidateCollection(collection);

			List<string> collectionOrderList = JobsCollectionOrder[collection.UniqueID];
			
			int index = JobsCollectionIndex[collection.UniqueID];
			// The counter is incremented before the modulo. With 3 jobs and a stored 2, index
			// becomes 3, nextIndex is 3 % 3 = 0, and 3 is stored. An empty order list makes the
			// modulo throw.
			int nextIndex = ++index % collectionOrderList.Count;
			string nextJobIdentifier = collectionOrderList[nextIndex];
			
			JobsCollectionIndex[collection.UniqueID] = index;
			
			// The job is looked up by id in the collection. What GetJob returns for an id the
			// collection lacks is up to JobsCollection.
			var foundJob = collection.GetJob(nextJobIdentifier);
			
			return foundJob;
		}

		/// <summary>
		/// Creates the entries for an unseen collection, then synchronises the stored order with
		/// the collection's job ids. Reconciliation is skipped when the stored count already equals
		/// JobsAmount.
		/// </summary>
		private void ValidateCollection(JobsCollection collection)
		{
			if (!JobsCollectionOrder.ContainsKey(collection.UniqueID))
			{
				JobsCollectionOrder[collection.UniqueID] = new List<string>(collection.JobsAmount);
				JobsCollectionIndex[collection.UniqueID] = -1;
			}
            
			List<string> jobsOrder = JobsCollectionOrder[collection.UniqueID];
			
			// The count comparison is the only check, so a list with the same number of ids but
			// different contents returns early unchanged.
			if (jobsOrder.Count == collection.JobsAmount)
				return;
			
			List<string> currentJobsIdentifiers = collection.GetJobsIdentifiers();
			
			// Iterating backwards keeps the remaining indices valid while RemoveAt shifts later
			// items down.
			for (int i = jobsOrder.Count - 1; i >= 0; i--)
			{
				if (!currentJobsIdentifiers.Contains(jobsOrder[i]))
					jobsOrder.RemoveAt(i);
			}

			var newJobs = new List<string>();
			
			foreach (string newJob in currentJobsIdentifiers)
			{
				if (!jobsOrder.Contains(newJob))
					newJobs.Add(newJob);
			}
			
			// Only the newly found ids are passed to Shuffle before AddRange, so existing order
			// positions stay where they were.
			newJobs.Shuffle();

			jobsOrder.AddRange(newJobs);
		}
	}
}
