/*
 * Saves and restores a collectables spawner through Easy Save 3. It writes the spawner's spawn
 * time, the reference ID of the GameObject it has spawned if there is one, and optional
 * ISaveableComponent data. Reading collects the time and the ID into locals and passes both to
 * LoadState after every property has been read.
 */
using System;
using Dalmelix.Interactables;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("_spawnTime")]
	public class ES3UserType_CollectablesSpawner : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CollectablesSpawner() : base(typeof(Dalmelix.Interactables.CollectablesSpawner))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CollectablesSpawner)obj;

			writer.WriteProperty("SpawnTime", instance.SpawnTime, ES3Type_float.Instance);
			// The Spawned key exists only while a spawned object is present. Its ID comes from the
			// current reference manager for the spawned GameObject, not for the component.
			if(instance.Spawned)
				writer.WriteProperty("Spawned", ES3ReferenceMgrBase.Current.Get(instance.Spawned.gameObject), ES3Type_long.Instance);

			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CollectablesSpawner)obj;
			
			await writer.WritePropertyAsync("SpawnTime", instance.SpawnTime, ES3Type_float.Instance);
			if(instance.Spawned)
				await writer.WritePropertyAsync("Spawned", ES3ReferenceMgrBase.Current.Get(instance.Spawned.gameObject), ES3Type_long.Instance);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			// These defaults are used when a key is missing. A spawner saved with nothing spawned,
			// for example, reaches LoadState(spawnTime, -1).
			float spawnTime = 0F;
			long spawnedID = -1;
			var instance = (Dalmelix.Interactables.CollectablesSpawner)obj;

			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "SpawnTime":
						spawnTime = reader.Read<System.Single>(ES3Type_float.Instance);
						break;
					case "Spawned":
						spawnedID = reader.Read<System.Int64>(ES3Type_long.Instance);
						break;
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && saveObj != null)
							saveable.LoadMembers(saveObj);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			
			// LoadState also runs when the file holds neither key, with spawn time 0 and ID -1.
			instance.LoadState(spawnTime, spawnedID);
		}
	}
	
	
	public class ES3UserType_CollectablesSpawnerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CollectablesSpawnerArray() : base(typeof(Dalmelix.Interactables.CollectablesSpawner[]), ES3UserType_CollectablesSpawner.Instance)
		{
			Instance = this;
		}
	}
}
