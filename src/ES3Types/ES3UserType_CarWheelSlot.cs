/*
 * Saves and restores a wheel slot through Easy Save 3 in the same way as a car part slot, but
 * without an active flag. It writes the default attached reference ID, the attached part's
 * reference ID when the slot is occupied, and optional ISaveableComponent data. Reading gathers
 * the two IDs, passes them to LoadState after the loop, and then calls Initialize.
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
	public class ES3UserType_CarWheelSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarWheelSlot() : base(typeof(Dalmelix.Vehicles.CarWheelSlot))
		{ 
			Instance = this;
			priority = 1;
		}

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Vehicles.CarWheelSlot)obj;
			
			writer.WritePrivateField("_defaultAttachedReferenceID", instance);
			
			// attached_car_part holds the reference manager's ID for the attached part and exists
			// only for an occupied slot.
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
			var instance = (Dalmelix.Vehicles.CarWheelSlot)obj;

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
			var instance = (Dalmelix.Vehicles.CarWheelSlot)obj;

			// -1 stands for a key absent from the file, so an unoccupied saved slot gives
			// LoadState(defaultAttachedID, -1).
			long defaultAttachedID = -1;
			long attachedPartID = -1;
			
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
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
			
			// Called only after all properties are read, since both IDs are needed together and
			// may arrive in any order.
			instance.LoadState(defaultAttachedID, attachedPartID);
			// Start skips Initialize while loading, so the slot registers with its car here.
			instance.Initialize();
		}
	}
	
	
	public class ES3UserType_CarWheelSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Depends on ES3UserType_CarWheelSlot.Instance already being set when this constructor
		/// runs.
		/// </summary>
		public ES3UserType_CarWheelSlotArray() : base(typeof(Dalmelix.Vehicles.CarWheelSlot[]), ES3UserType_CarWheelSlot.Instance)
		{
			Instance = this;
		}
	}
}
