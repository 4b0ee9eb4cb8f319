/*
 * Saves an ItemSlot's private _lockPullOut flag, its IsActive flag, the reference ID of the
 * inserted object's transform when occupied, and optional ISaveableComponent data. Loading does
 * not set these on the component one by one. It gathers them into locals and hands all three to
 * LoadState once the loop ends, so the slot receives its whole state in a single call.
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
	[ES3PropertiesAttribute("_lockPullOut", "Inserted", "IsActive")]
	public class ES3UserType_ItemSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_ItemSlot() : base(typeof(global::Dalmelix.Interactables.Slots.ItemSlot)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemSlot)obj;
			
			// Written through reflection by field name, but on read the value goes to a local
			// rather than back into the field.
			writer.WritePrivateField("_lockPullOut", instance);
			writer.WriteProperty("IsActive", instance.IsActive, ES3Type_bool.Instance);
			
			// An empty slot writes no Inserted property, so loading falls back to -1.
			if (instance.IsOccupied) writer.WriteProperty("Inserted", ES3ReferenceMgrBase.Current.Get(instance.Inserted.transform));
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemSlot)obj;
			
			await writer.WritePrivateFieldAsync("_lockPullOut", instance);
			await writer.WritePropertyAsync("IsActive", instance.IsActive, ES3Type_bool.Instance);
			
			if (instance.IsOccupied) await writer.WritePropertyAsync("Inserted", ES3ReferenceMgrBase.Current.Get(instance.Inserted.transform));
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemSlot)obj;
			// Defaults used when a property is missing: inactive, not locked, nothing inserted
			// (-1).
			bool isActive = false;
			bool lockPullout = false;
			long insertedId = -1L;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "_lockPullOut":
						lockPullout = reader.Read<System.Boolean>();
						break;
					case "IsActive":
						isActive = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case "Inserted":
						insertedId = reader.ReadLong();
						break;
					case componentDataPropertyName:
						object data = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && data != null)  saveable.LoadMembers(data);
						break;
					default:
						reader.Skip();
						break;
				}
			}
				// For example, a saved slot that is active, unlocked and empty gives
				// LoadState(true, false, -1).
				instance.LoadState(isActive, lockPullout, insertedId);
		}
	}

	public class ES3UserType_ItemSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ItemSlotArray() : base(typeof(global::Dalmelix.Interactables.Slots.ItemSlot[]), ES3UserType_ItemSlot.Instance)
		{
			Instance = this;
		}
	}
}
