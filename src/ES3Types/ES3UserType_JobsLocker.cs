/*
 * Saves a JobsLocker's Lockers map as two parallel lists: the keys under _jobs and each entry's
 * string list under _lockers. On load it rebuilds the map from them. Reading clears the map,
 * recreates each entry with SetupInstance, and then replaces that entry's list with the saved one.
 * ReadObject<T>(reader) does the same on a new JobsLocker.
 */
using ES3Internal;
using ES3Types;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("Lockers")]
	public class ES3UserType_JobsLocker : ES3ObjectType
	{
		public static ES3Type Instance = null;
		public ES3UserType_JobsLocker() : base(typeof(global::Dalmelix.Managers.JobsLocker)){ Instance = this; priority = 1;}


		protected override void WriteObject(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Managers.JobsLocker)obj;
			// Keys and Values are enumerated separately. This relies on both enumerating in the
			// same order, so that index i in each list describes the same entry.
			var jobs = instance.Lockers.Keys.ToList();
			var jobsLockers = instance.Lockers.Values.Select(locker => locker.Lockers).ToList();
			
			writer.WriteProperty("_jobs", jobs);
			writer.WriteProperty("_lockers", jobsLockers);
			return;
		}

		protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Managers.JobsLocker)obj;
			var jobs = instance.Lockers.Keys.ToList();
			var jobsLockers = instance.Lockers.Values.Select(locker => locker.Lockers).ToList();
			
			await writer.WritePropertyAsync("_jobs", jobs);
			await writer.WritePropertyAsync("_lockers", jobsLockers);
			return;
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			List<string> jobs = new List<string>();
			List<List<string>> jobsLockers = new List<List<string>>();
			var instance = (global::Dalmelix.Managers.JobsLocker)obj;
			
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "_jobs":
					{
						jobs = reader.Read<List<string>>();
						break;
					}
					
					case "_lockers":
					{
						jobsLockers = reader.Read<List<List<string>>>();
						break;
					}
					default:
						reader.Skip();
						break;
				}
			}
			
			// Cleared even if neither property was found, so a save without _jobs leaves an empty
			// map.
			instance.Lockers.Clear();
			
			// Only the paired prefix is restored: 3 jobs with 2 locker lists rebuild 2 entries and
			// drop the third job.
			for(int i = 0; i < Mathf.Min(jobs.Count, jobsLockers.Count); i++)
			{
				// A null list in the save becomes an empty one, so no entry ends up with a null
				// Lockers list.
				var locker = jobsLockers[i] ?? new List<string>();
				// SetupInstance must add the key, since the next line indexes Lockers with it.
				instance.SetupInstance(jobs[i]);
				instance.Lockers[jobs[i]].Lockers = locker;
			}
		}

		protected override object ReadObject<T>(ES3Reader reader)
		{
			var instance = new global::Dalmelix.Managers.JobsLocker();
			this.ReadObject<T>(reader, instance);
			return instance;
		}
	}

	public class ES3UserType_JobsLockerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_JobsLockerArray() : base(typeof(global::Dalmelix.Managers.JobsLocker[]), ES3UserType_JobsLocker.Instance)
		{
			Instance = this;
		}
	}
}
