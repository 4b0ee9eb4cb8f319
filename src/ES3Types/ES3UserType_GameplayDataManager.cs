/*
 * Easy Save 3 type handlers for GameplayDataManager, Grabbable, GrinderDisc and GrinderTool, each
 * with a matching array handler built from the element handler's static Instance. Writers store
 * private fields by reflection, plus world position and rotation for Grabbable and GrinderDisc.
 * They then append ISaveableComponent data when SaveMembers returns non-null. Readers apply each
 * recognised property to the component as soon as it is read and skip the rest. The
 * GameplayDataManager writers also modify the live manager before writing, and the Grabbable
 * handler carries extra state for an attached GrabbableView.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3Properties("_globalVariables")]
	public class ES3UserType_GameplayDataManager : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_GameplayDataManager() : base(typeof(Dalmelix.Managers.GameplayDataManager))
		{ 
			Instance = this;
			priority = 1;
		}

        /// <summary>
        /// Saving has a side effect on the live manager: LastSaveTime is overwritten with PlayTime
        /// before anything is written, so it changes even if a later write fails. With PlayTime at
        /// 125.5, LastSaveTime becomes 125.5.
        /// </summary>
        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Managers.GameplayDataManager)obj;

			// A bit of a hack to keep gameplay timer going between saving and loading
			instance.LastSaveTime = instance.PlayTime;

			// _globalVariables is the only field written by reflection. LastSaveTime itself is not
			// written by this handler, so it is only saved if SaveMembers includes it.
			writer.WritePrivateField("_globalVariables", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			// The async writer repeats the same assignment, so both save paths update LastSaveTime
			// before writing.
			var instance = (Dalmelix.Managers.GameplayDataManager)obj;
			
			// A bit of a hack to keep gameplay timer going between saving and loading
			instance.LastSaveTime = instance.PlayTime;
			
			await writer.WritePrivateFieldAsync("_globalVariables", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Managers.GameplayDataManager)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_globalVariables":
						// The dictionary is read as SerializableDataDictionary and set into the
						// private field, which replaces the manager's current dictionary instead
						// of merging into it.
						instance = (Dalmelix.Managers.GameplayDataManager)reader.SetPrivateField("_globalVariables", reader.Read<Dalmelix.Managers.GameplayDataManager.SerializableDataDictionary>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_GameplayDataManagerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_GameplayDataManagerArray() : base(typeof(Dalmelix.Managers.GameplayDataManager[]), ES3UserType_GameplayDataManager.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties("_interactionEnabled")]
	public class ES3UserType_Grabbable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_Grabbable() : base(typeof(Grabbable))
		{ 
			Instance = this;
			priority = 1;
		}

        /// <summary>
        /// Saves the interaction flag by reflection and the Transform's world pose. GrabbableView
        /// state is added only when that component exists and returns a non-null, non-empty list,
        /// so a Grabbable without view state writes no _state key.
        /// </summary>
        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Grabbable)obj;
			writer.WritePrivateField("_interactionEnabled", instance);
			writer.WriteProperty("position", instance.Transform.position);
			writer.WriteProperty("rotation", instance.Transform.rotation);

			if (instance.TryGetComponent<Dalmelix.Interactables.Outlines.GrabbableView>(out var grabbableView))
			{
				var grabbableViewState = grabbableView.SaveState();
				if(grabbableViewState != null && grabbableViewState.Count > 0)
					writer.WriteProperty("_state", grabbableViewState);
			}

			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		/// <summary>
		/// Must emit the same keys as WriteComponent, including the conditional _state and
		/// component data entries.
		/// </summary>
		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Grabbable)obj;
			await writer.WritePrivateFieldAsync("_interactionEnabled", instance);
			await writer.WritePropertyAsync("position", instance.Transform.position);
			await writer.WritePropertyAsync("rotation", instance.Transform.rotation);

			if (instance.TryGetComponent<Dalmelix.Interactables.Outlines.GrabbableView>(out var grabbableView))
			{
				var grabbableViewState = grabbableView.SaveState();
				if(grabbableViewState != null && grabbableViewState.Count > 0)
					await writer.WritePropertyAsync("_state", grabbableViewState);
			}

			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		/// <summary>
		/// Each property is applied as soon as it is read, so no final LoadState call is made.
		/// Position and rotation are restored independently of each other.
		/// </summary>
		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Grabbable)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_interactionEnabled":
						// Assigns through the InteractionEnabled property rather than the private
						// field written on save, so any logic in its setter runs on load.
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
					case "position":
						var position = reader.Read<UnityEngine.Vector3>();
						instance.Transform.position = position;
						// Unity's object test is false for a missing or destroyed Rigidbody, in
						// which case only the Transform moves. When a body exists, it gets the
						// same position, so physics starts from the restored pose instead of
						// waiting for the Transform to be synced.
						if (instance.m_rigidbody)
						{ 
							instance.m_rigidbody.position = position;
						}
						break;
					case "rotation":
						var rotation = reader.Read<UnityEngine.Quaternion>();
						instance.Transform.rotation = rotation;
						// Rotation follows the same rule as position, updating the Rigidbody only
						// when one is present.
						if (instance.m_rigidbody)
						{ 
							instance.m_rigidbody.rotation = rotation;
						}
						break;
					case "_state":
						var grabbableViewState =
							reader.Read<List<object[]>>();
						if (instance.TryGetComponent<Dalmelix.Interactables.Outlines.GrabbableView>(out var grabbableView))
						{
							grabbableView.LoadState(grabbableViewState);
						}
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if (obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_GrabbableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_GrabbableArray() : base(typeof(Grabbable[]), ES3UserType_Grabbable.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties("_durability", "_interactionEnabled")]
	public class ES3UserType_GrinderDisc : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_GrinderDisc() : base(typeof(Dalmelix.Interactables.GrinderDisc))
		{ 
			Instance = this;
			priority = 1;
		}

        /// <summary>
        /// Stores _durability as well as the interaction flag by reflection, and saves the world
        /// pose the same way Grabbable does.
        /// </summary>
        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.GrinderDisc)obj;
			writer.WritePrivateField("_durability", instance);
			writer.WritePrivateField("_interactionEnabled", instance);
			writer.WriteProperty("position", instance.Transform.position);
			writer.WriteProperty("rotation", instance.Transform.rotation);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.GrinderDisc)obj;
			await writer.WritePrivateFieldAsync("_durability", instance);
			await writer.WritePrivateFieldAsync("_interactionEnabled", instance);
			await writer.WritePropertyAsync("position", instance.Transform.position);
			await writer.WritePropertyAsync("rotation", instance.Transform.rotation);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.GrinderDisc)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_durability":
						// Durability is read as a ToolDurability and replaces the disc's private
						// field.
						instance = (Dalmelix.Interactables.GrinderDisc)reader.SetPrivateField("_durability", reader.Read<Dalmelix.Interactables.ToolDurability>(), instance);
						break;
					case "position":
						var position = reader.Read<UnityEngine.Vector3>();
						instance.Transform.position = position;
						if (instance.m_rigidbody)
						{ 
							instance.m_rigidbody.position = position;
						}
						break;
					case "rotation":
						var rotation = reader.Read<UnityEngine.Quaternion>();
						instance.Transform.rotation = rotation;
						if (instance.m_rigidbody)
						{ 
							instance.m_rigidbody.rotation = rotation;
						}
						break;
					case "_interactionEnabled":
						// Unlike the Grabbable reader, this sets the private field directly, so no
						// property setter runs.
						instance = (Dalmelix.Interactables.GrinderDisc)reader.SetPrivateField("_interactionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_GrinderDiscArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_GrinderDiscArray() : base(typeof(Dalmelix.Interactables.GrinderDisc[]), ES3UserType_GrinderDisc.Instance)
		{
			Instance = this;
		}
	}

	[UnityEngine.Scripting.Preserve]
	[ES3Properties("m_InteractionEnabled", "Disc")]
	public class ES3UserType_GrinderTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_GrinderTool() : base(typeof(Dalmelix.Interactables.GrinderTool))
		{ 
			Instance = this;
			priority = 1;
		}

        /// <summary>
        /// Writes only m_InteractionEnabled and optional component data, so these are the only
        /// values ReadComponent can restore.
        /// </summary>
        protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.GrinderTool)obj;
			writer.WritePrivateField("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					writer.WriteProperty(componentDataPropertyName, compData);
			}

		}

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.GrinderTool)obj;
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent)
			{
				var compData = saveableComponent.SaveMembers();
				if(compData != null)
					await writer.WritePropertyAsync(componentDataPropertyName, compData);
			}

		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.GrinderTool)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.GrinderTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						var compData = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveableComponent && compData != null)
							saveableComponent.LoadMembers(compData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
    }

	public class ES3UserType_GrinderToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Uses ES3UserType_GrinderTool.Instance, which is null until that handler has been
		/// constructed.
		/// </summary>
		public ES3UserType_GrinderToolArray() : base(typeof(Dalmelix.Interactables.GrinderTool[]), ES3UserType_GrinderTool.Instance)
		{
			Instance = this;
		}
	}

}
