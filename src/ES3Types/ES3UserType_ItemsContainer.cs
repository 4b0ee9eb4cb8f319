/*
 * Saves an ItemsContainer's Count as an int and restores it by passing the read value to Set,
 * together with optional ISaveableComponent data. Count is restored through Set, not by
 * assignment.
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
	[ES3PropertiesAttribute("Count")]
	public class ES3UserType_ItemsContainer : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_ItemsContainer() : base(typeof(global::Dalmelix.Interactables.Slots.ItemsContainer)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemsContainer)obj;
			
			// Written with ES3Type_int so the reader can request the same type; a container saved
			// with Count 3 reloads by calling Set(3).
			writer.WriteProperty("Count", instance.Count, ES3Type_int.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemsContainer)obj;
			
			await writer.WritePropertyAsync("Count", instance.Count, ES3Type_int.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.Slots.ItemsContainer)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "Count":
						// Set is only called when Count exists in the save; otherwise the
						// container keeps whatever count it had.
						instance.Set(reader.Read<System.Int32>(ES3Type_int.Instance));
						break;
					case componentDataPropertyName:
						object data = reader.Read<object>();
						// The writers put this after Count, so in files they produce Set has
						// already run by the time LoadMembers is called.
						if(obj is Simplicity.Save.ISaveableComponent saveable && data != null)  saveable.LoadMembers(data);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_ItemsContainerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ItemsContainerArray() : base(typeof(global::Dalmelix.Interactables.Slots.ItemsContainer[]), ES3UserType_ItemsContainer.Instance)
		{
			Instance = this;
		}
	}
}
