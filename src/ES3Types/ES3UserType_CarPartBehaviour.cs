/*
 * Saves and restores a car part component through Easy Save 3. The write methods record its
 * interaction flag, world position and rotation, quality, an optional list of state entries from a
 * CarPartStateView on the same GameObject, and an optional blob from
 * ISaveableComponent.SaveMembers. The read method first initializes the part, then applies each
 * stored value by name as it is read. The array type reuses the single-component type through its
 * static Instance, so that type must be constructed first.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Vehicles;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("_quality")]
	public class ES3UserType_CarPartBehaviour : ES3ComponentType
	{
		/// <summary>
		/// Set by the constructor. The array type below passes it as its element type, and it stays
		/// null until this type has been constructed.
		/// </summary>
		public static ES3Type Instance = null;

		public ES3UserType_CarPartBehaviour() : base(typeof(Dalmelix.Vehicles.CarPartBehaviour))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarPartBehaviour)obj;
			
			writer.WritePrivateField("_interactionEnabled", instance);
			// Transform.position and rotation are world-space values, so loading puts the part
			// back at the same world place whatever its parent is at load time.
			writer.WriteProperty("position", instance.Transform.position);
			writer.WriteProperty("rotation", instance.Transform.rotation);
			writer.WriteProperty("_quality", instance.Quality);
			
			// _state is optional. It is written only when a CarPartStateView sits on the same
			// GameObject and returns at least one entry, so a part with an empty state saves no
			// key and its view's LoadState is not called on load.
			if(instance.TryGetComponent(out Dalmelix.Interactables.Outlines.CarPartStateView stateView))
			{
				var state = stateView.SaveState();
				
				if(state != null && state.Count > 0)
					writer.WriteProperty("_state", state);
			}
			
			// Component data is written only when the component implements ISaveableComponent and
			// SaveMembers returns a non-null value.
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarPartBehaviour)obj;
			
			await writer.WritePrivateFieldAsync("_interactionEnabled", instance);
			await writer.WritePropertyAsync("position", instance.Transform.position);
			await writer.WritePropertyAsync("rotation", instance.Transform.rotation);
			await writer.WritePrivateFieldAsync("_quality", instance);
			
			if(instance.TryGetComponent(out Dalmelix.Interactables.Outlines.CarPartStateView stateView))
			{
				var state = stateView.SaveState();
				
				if(state != null && state.Count > 0)
					await writer.WritePropertyAsync("_state", state);
			}
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.CarPartBehaviour)obj;
			// Initialize runs before any saved value is applied, so any value it sets is
			// overwritten by the one in the file.
			instance.Initialize();
			
			// Properties arrive by name in stored order. Each case must consume its value with
			// Read or Skip so the reader stays aligned with the next name.
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_interactionEnabled":
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
					case "position":
						var position = reader.Read<Vector3>();
						instance.Transform.position = position;
						
						// The rigidbody is moved too so it agrees with the transform. Unity's null
						// check skips this for parts without one.
						if(instance.m_rigidbody)
							instance.m_rigidbody.position = position;
						break;
					case "rotation":
						var rotation = reader.Read<Quaternion>();
						instance.Transform.rotation = rotation;
						
						if(instance.m_rigidbody)
							instance.m_rigidbody.rotation = rotation;
						break;
					case "_quality":
						instance.Quality = reader.Read<System.Single>();
						break;
					case "_state":
						// The list is read even when no CarPartStateView is found, which keeps the
						// reader aligned; the state is then dropped.
						var state = reader.Read<List<object[]>>();
						if(instance.TryGetComponent(out Dalmelix.Interactables.Outlines.CarPartStateView stateView))
							stateView.LoadState(state);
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
		}
	}
	
	
	public class ES3UserType_CarPartBehaviourArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarPartBehaviourArray() : base(typeof(Dalmelix.Vehicles.CarPartBehaviour[]), ES3UserType_CarPartBehaviour.Instance)
		{
			Instance = this;
		}
	}
}
