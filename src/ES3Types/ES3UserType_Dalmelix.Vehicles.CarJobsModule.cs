/*
 * Saves and loads a CarJobsModule component with ES3. Writing stores the assigned job's identifier
 * when there is a job, the interactable and NPC-spawned flags, and the list of task trackers, then
 * any ISaveableComponent data. ReadComponent turns the identifier back into a Job through the
 * game's scriptable database and gathers everything into locals. It then subscribes to
 * GameplayManager.LoadingObjectsState so that LoadSavedData gets the values once that event is
 * raised.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_CarJobsModule : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarJobsModule() : base(typeof(Dalmelix.Vehicles.CarJobsModule))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarJobsModule)obj;
			
			
			// Unity's bool check on Job: with no job assigned, no JobIdentifier key is written and
			// loading leaves job null.
			if(instance.Job)
			{
			writer.WriteProperty("JobIdentifier", instance.Job.UniqueID.Identifier);
			}
			writer.WriteProperty("InteractableState", instance.IsInteractableActive);
			writer.WriteProperty("IsNpcSpawned", instance.IsNpcSpawned);
			// The whole tracker list is written as one value and is read back as a List of
			// ITaskTracker.
			writer.WriteProperty("Trackers", instance.TasksTrackers);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarJobsModule)obj;
			
			
			if(instance.Job)
			{
			await writer.WritePropertyAsync("JobIdentifier", instance.Job.UniqueID.Identifier);
			}
			await writer.WritePropertyAsync("InteractableState", instance.IsInteractableActive);
			await writer.WritePropertyAsync("IsNpcSpawned", instance.IsNpcSpawned);
			await writer.WritePropertyAsync("Trackers", instance.TasksTrackers);
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			// Defaults for absent keys: no job, both flags false, and an empty tracker list rather
			// than null.
			Dalmelix.Jobs.Job job = null;
			var interactableState = false;
			var isNpcSpawned = false;
			var trackers = new System.Collections.Generic.List<Dalmelix.Vehicles.ITaskTracker>();
			var instance = (Dalmelix.Vehicles.CarJobsModule)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "JobIdentifier":
						var jobIdentifier = reader.Read<System.String>();
						// A null or empty identifier leaves job null instead of querying the
						// database.
						if(String.IsNullOrEmpty(jobIdentifier))
							break;
						// Looks the job up by its saved identifier in the database of the running
						// game instance, so that instance and its database must exist when
						// components load.
						job = MELRALIX.Game.Instance.Database.Scriptables.Get<Dalmelix.Jobs.Job>(jobIdentifier);
						break;
					case "InteractableState":
						interactableState = reader.Read<System.Boolean>();
						break;
					case "IsNpcSpawned":
						isNpcSpawned = reader.Read<System.Boolean>();
						break;
					case "Trackers":
						// Replaces the default empty list entirely with the one from the file, and
						// that list is what LoadSavedData receives.
						trackers = reader.Read<System.Collections.Generic.List<Dalmelix.Vehicles.ITaskTracker>>();
						break;
					case ES3ComponentType.componentDataPropertyName:
						var data = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent && data != null) 
							(obj as Simplicity.Save.ISaveableComponent).LoadMembers(data);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Runs after the loop, so all four values reach the module together, whatever order
			// the keys had in the file. The trackers grade the car at once, so this waits for
			// LoadingObjectsState, when the car made again has started.
			Dalmelix.Managers.GameplayManager.LoadingObjectsState += () => instance.LoadSavedData(job, trackers, interactableState, isNpcSpawned);
		}
	}

	public class ES3UserType_CarJobsModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarJobsModuleArray() : base(typeof(Dalmelix.Vehicles.CarJobsModule[]), ES3UserType_CarJobsModule.Instance)
		{
			Instance = this;
		}
	}
}
