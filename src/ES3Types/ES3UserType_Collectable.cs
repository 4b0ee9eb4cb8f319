/*
 * Saves and restores a collectable item through Easy Save 3. It writes the private interaction
 * flag, world position and rotation, and optional ISaveableComponent data, and on load applies
 * each value by name as it is read. Position and rotation are set on the item's rigidbody as well
 * as its transform when it has one.
 */
using System;
using Dalmelix.Interactables;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("_interactionEnabled")]
	public class ES3UserType_Collectable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_Collectable() : base(typeof(Dalmelix.Interactables.Collectable))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.Collectable)obj;
			
			// The private field is written by name and read back through the public
			// InteractionEnabled property.
			writer.WritePrivateField("_interactionEnabled", instance);
			writer.WriteProperty("position", instance.Transform.position);
			writer.WriteProperty("rotation", instance.Transform.rotation);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.Collectable)obj;
			
			writer.WritePrivateField("_interactionEnabled", instance);
			await writer.WritePropertyAsync("position", instance.Transform.position);
			await writer.WritePropertyAsync("rotation", instance.Transform.rotation);
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.Collectable)obj;
			// Values are applied as each key is read. Keys missing from the file leave the
			// component's current values unchanged.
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
						
						// Setting the rigidbody position as well keeps the physics body at the
						// restored place. Items without a rigidbody skip this through Unity's null
						// check.
						if(instance.m_rigidbody)
							instance.m_rigidbody.position = position;
						break;
					case "rotation":
						var rotation = reader.Read<Quaternion>();
						instance.Transform.rotation = rotation;
						
						// Rotation follows the same rule as position.
						if(instance.m_rigidbody)
							instance.m_rigidbody.rotation = rotation;
						break;
					case componentDataPropertyName:
						var saveObj = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && saveObj != null)
							saveable.LoadMembers(saveObj);
						break;
					// Unknown keys are skipped to keep the reader positioned at the next property
					// name.
					default:
						reader.Skip();
						break;
				}
			}
		}
	}
	
	
	public class ES3UserType_CollectableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CollectableArray() : base(typeof(Dalmelix.Interactables.Collectable[]), ES3UserType_Collectable.Instance)
		{
			Instance = this;
		}
	}
}
