/*
 * Saves a JobData plain object, not a component, as four properties: the reference ID of its Car,
 * the Job's unique identifier string, and two bool flags. Loading collects them into locals and
 * looks the Job up again by identifier in the game database's scriptables. It then hands
 * everything to LoadState in one call. ReadObject<T>(reader) builds a fresh JobData and fills it
 * through the two-argument overload.
 */
using ES3Internal;
using ES3Types;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using Object = UnityEngine.Object;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("Car", "Job", "IsGaraged", "IsAccepted")]
	public class ES3UserType_JobData : ES3ObjectType
	{
		public static ES3Type Instance = null;
		public ES3UserType_JobData() : base(typeof(global::Dalmelix.Managers.JobData)){ Instance = this; priority = 1;}


		protected override void WriteObject(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Managers.JobData)obj;
			// Car is stored only as the reference manager's ID and is read back with ReadLong.
			writer.WriteProperty("Car", ES3ReferenceMgrBase.Current.Get(instance.Car));
			// The Job asset is saved by its identifier string, which the reader uses as the lookup
			// key. This line needs Job to be set.
			writer.WriteProperty("Job", instance.Job.UniqueID.Identifier);
			writer.WriteProperty("IsGaraged", instance.IsGaraged, ES3Type_bool.Instance);
			writer.WriteProperty("IsAccepted", instance.IsAccepted, ES3Type_bool.Instance);
		}

		protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Managers.JobData)obj;
			await writer.WritePropertyAsync("Car", ES3ReferenceMgrBase.Current.Get(instance.Car));
			await writer.WritePropertyAsync("Job", instance.Job.UniqueID.Identifier);
			await writer.WritePropertyAsync("IsGaraged", instance.IsGaraged, ES3Type_bool.Instance);
			await writer.WritePropertyAsync("IsAccepted", instance.IsAccepted, ES3Type_bool.Instance);
			return;
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Managers.JobData)obj;
			// These defaults reach LoadState for any property the save lacks: no job, car -1, and
			// both flags false.
			Dalmelix.Jobs.Job savedJob = null;
			long savedCar = -1L;
			bool savedGaraged = false;
			bool savedAccepted = false;
			
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "Car":
					{
						savedCar = reader.ReadLong();
						break;
					}
					
					case "Job":
					{
						string identifier = reader.ReadString();
						// The asset is resolved from the database at read time. Whatever Get
						// returns for the identifier is passed on unchanged.
						savedJob = MELRALIX.Game.Instance.Database.Scriptables.Get<Dalmelix.Jobs.Job>(identifier);
						break;
					}
					
					case "IsGaraged":
					{
						savedGaraged = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					}
					
					case "IsAccepted":
					{
						savedAccepted = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					}
					default:
						reader.Skip();
						break;
				}
			}
				// For example, a saved job that is accepted but not garaged gives LoadState(carId,
				// job, false, true).
				instance.LoadState(savedCar, savedJob, savedGaraged, savedAccepted);
		}

		protected override object ReadObject<T>(ES3Reader reader)
		{
			var instance = new global::Dalmelix.Managers.JobData();
			// Delegates to the overload above, so a new JobData is filled by exactly the same path
			// as an existing one.
			this.ReadObject<T>(reader, instance);
			return instance;
		}
	}

	public class ES3UserType_JobDataArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_JobDataArray() : base(typeof(global::Dalmelix.Managers.JobData[]), ES3UserType_JobData.Instance)
		{
			Instance = this;
		}
	}
}
