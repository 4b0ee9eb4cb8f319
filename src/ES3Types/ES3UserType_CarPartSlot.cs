/*
 * Saves and restores a car part slot through Easy Save 3. It writes the slot's active flag, its
 * default attached reference ID, the reference ID of the part currently attached, and optional
 * ISaveableComponent data. Reading collects the two IDs into locals, hands them to the slot's
 * LoadState once all properties are read, and then calls Initialize.
 */
using System;
using Dalmelix.Vehicles;
using ES3Internal;
using UnityEngine;

#pragma warning disable

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute("_defaultAttachedReferenceID")]
	public class ES3UserType_CarPartSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarPartSlot() : base(typeof(Dalmelix.Vehicles.CarPartSlot))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarPartSlot)obj;
			
			writer.WriteProperty("IsActive", instance.IsActive, ES3Type_bool.Instance);
			writer.WritePrivateField("_defaultAttachedReferenceID", instance);
			
			// The attached part's reference ID, taken from the current reference manager, is
			// written only when the slot is occupied. An empty slot saves no attached_car_part
			// key.
			if(instance.IsOccupied)
				writer.WriteProperty("attached_car_part", ES3ReferenceMgrBase.Current.Get(instance.CarPart));
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					writer.WriteProperty(componentDataPropertyName, saveObj);
			}
		}
		

		protected override async System.Threading.Tasks.Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarPartSlot)obj;
			
			await writer.WritePropertyAsync("IsActive", instance.IsActive, ES3Type_bool.Instance);
			await writer.WritePrivateFieldAsync("_defaultAttachedReferenceID", instance);
			
			if(instance.IsOccupied)
				await writer.WritePropertyAsync("attached_car_part", ES3ReferenceMgrBase.Current.Get(instance.CarPart));
			
			if(obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var saveObj = saveable.SaveMembers();
				
				if(saveObj != null)
					await writer.WritePropertyAsync(componentDataPropertyName, saveObj);
			}
		}


		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Vehicles.CarPartSlot)obj;
			// Both IDs default to -1 for keys missing from the file. An empty saved slot, for
			// example, reaches LoadState with attachedPartID -1.
			long defaultAttachedID = -1;
			long attachedPartID = -1;
			
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "IsActive":
						instance.IsActive = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case "_defaultAttachedReferenceID":
						defaultAttachedID = reader.Read<System.Int64>();
						break;
					case "attached_car_part":
						attachedPartID = reader.Read<System.Int64>();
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

			// LoadState runs after the loop because the two IDs may come in any order and are
			// needed together.
			instance.LoadState(defaultAttachedID, attachedPartID);
			// Start skips Initialize while loading, so the slot registers with its car here.
			instance.Initialize();
		}
	}
	
	
	public class ES3UserType_CarPartSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Passes the element type's Instance, so ES3UserType_CarPartSlot must be constructed
		/// before this array type, or the element type is null.
		/// </summary>
		public ES3UserType_CarPartSlotArray() : base(typeof(Dalmelix.Vehicles.CarPartSlot[]), ES3UserType_CarPartSlot.Instance)
		{
			Instance = this;
		}
	}
}
