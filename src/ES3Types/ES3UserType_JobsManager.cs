/*
 * Saves and restores a JobsManager component through Easy Save 3. Jobs are stored as their
 * UniqueID identifier strings rather than as objects. On load, each identifier is looked up again
 * in MELRALIX.Game.Instance.Database.Scriptables, and identifiers that no longer resolve are
 * dropped. The sync and async writers emit the same properties in the same order. The reader
 * assigns the two lockers straight onto the instance and collects everything else into locals,
 * which it hands to JobsManager.Load in a single call after the property loop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalmelix.Gameplay.NPC;
using Dalmelix.Jobs;
using Dalmelix.Managers;
using PolymindGames;
using Simplicity;
using Simplicity.Save;
using UnityEngine;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"_trackedJob", "_jobIndex", "_jobsOrder"})]
	public class ES3UserType_JobsManager : ES3ComponentType
	{
		// Set by the constructor; the array type below reads this field as its element type.
		public static ES3Type Instance;

        public ES3UserType_JobsManager() : base(typeof(Dalmelix.Managers.JobsManager))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Managers.JobsManager)obj;
			// The queue is written only when it is non-empty, and a save without it loads as an
			// empty queue. For example, a queue of two jobs is stored as a list of two identifier
			// strings.
			if (instance.JobsQueue.Count > 0) writer.WriteProperty("_jobsQueue", instance.JobsQueue.Select((x) => x.UniqueID.Identifier).ToList());
			// Only the identifier of the tracked entry's Job is stored, so the reader gets back a
			// Job, not the tracked wrapper.
			if (instance.TrackedJob != null) writer.WriteProperty("_trackedJob", instance.TrackedJob.Job.UniqueID.Identifier);
			// The job peeked for the wait's delay was already drawn from a random collection, so it is kept.
			if (instance.PeekedJob != null) writer.WriteProperty("_peekedJob", instance.PeekedJob.UniqueID.Identifier);
			writer.WriteProperty("_jobs", instance.Jobs);
			writer.WriteProperty("_jobIndex", instance.JobIndex);
			writer.WriteProperty("_jobsOrder", instance.JobsOrder);
			// Only the spawn locker's Lockers list is stored, and the reader assigns it back onto
			// the existing SpawnLocker.
			writer.WriteProperty("_spawnLocker", instance.SpawnLocker.Lockers);
			writer.WriteProperty("_completeLocker", instance.CompleteLocker);

			// Members supplied by the component come last, so the early return on null data skips
			// nothing else.
			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Managers.JobsManager)obj;
			if (instance.JobsQueue.Count > 0) await writer.WritePropertyAsync("_jobsQueue", instance.JobsQueue.Select((x) => x.UniqueID.Identifier).ToList());
			if (instance.TrackedJob != null) await writer.WritePropertyAsync("_trackedJob", instance.TrackedJob.Job.UniqueID.Identifier);
			if (instance.PeekedJob != null) await writer.WritePropertyAsync("_peekedJob", instance.PeekedJob.UniqueID.Identifier);
			await writer.WritePropertyAsync("_jobs", instance.Jobs);
			await writer.WritePropertyAsync("_jobIndex", instance.JobIndex);
			await writer.WritePropertyAsync("_jobsOrder", instance.JobsOrder);
			await writer.WritePropertyAsync("_spawnLocker", instance.SpawnLocker.Lockers);
			await writer.WritePropertyAsync("_completeLocker", instance.CompleteLocker);

			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			// These are the defaults when a property is absent: an empty queue and job list, index
			// -1, a new JobsOrder, and no tracked or peeked job.
			var jobsQueue = new List<Job>();
			var jobs = new List<JobData>();
			var jobIndex = -1;
			var jobsOrder = new JobsOrder();
			Job trackedJob = null;
			Job peekedJob = null;
			var instance = (Dalmelix.Managers.JobsManager)obj;

			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "_jobsQueue":
						// Identifiers that match no scriptable in the database are skipped
						// silently, so the loaded queue can be shorter than the saved one.
						foreach (var str in reader.Read<List<string>>()) {
							if (MELRALIX.Game.Instance.Database.Scriptables.TryGet(str, out Job job)) jobsQueue.Add(job);
						}
						break;
					case "_jobs":
						// A null list falls back to an empty one, so Load never receives null for
						// the jobs.
						jobs = reader.Read<List<JobData>>() ?? new();
						break;
					case "_jobIndex":
						jobIndex = reader.Read<int>();
						break;
					case "_jobsOrder":
						jobsOrder = reader.Read<JobsOrder>() ?? new();
						break;
					case "_trackedJob":
						string jobId = reader.Read<string>();
						// An empty or unknown identifier leaves trackedJob null.
						if (!string.IsNullOrEmpty(jobId) && MELRALIX.Game.Instance.Database.Scriptables.TryGet(jobId, out Job trackedJob2)) trackedJob = trackedJob2;
						break;
					case "_peekedJob":
						MELRALIX.Game.Instance.Database.Scriptables.TryGet(reader.Read<string>(), out peekedJob);
						break;
					case "_spawnLocker":
						instance.SpawnLocker.Lockers = reader.Read<List<string>>();
						break;
					case "_completeLocker":
						// Read with the JobsLocker's own ES3 type instead of the default type
						// lookup.
						instance.CompleteLocker = reader.Read<JobsLocker>(ES3UserType_JobsLocker.Instance);
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						if (obj is ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;
					default:
						// Unknown properties are skipped so the reader stays positioned on the
						// next one.
						reader.Skip();
						break;
				}
			}
			// Load runs once, after every property has been read, so the order of the properties
			// in the file does not matter.
			instance.Load(jobsQueue, jobs, jobIndex, jobsOrder, trackedJob, peekedJob);
        }
    }

    public class ES3UserType_JobsManagerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Passes ES3UserType_JobsManager.Instance as it stands at construction, so that type must
		/// already exist; otherwise the element type given is null.
		/// </summary>
		public ES3UserType_JobsManagerArray() : base(typeof(Dalmelix.Managers.JobsManager[]), ES3UserType_JobsManager.Instance)
		{
			Instance = this;
		}
	}
}
