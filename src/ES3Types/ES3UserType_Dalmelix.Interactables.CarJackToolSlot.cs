/*
 * Saves and loads a CarJackToolSlot component with ES3. Writing stores the private
 * m_InteractionEnabled flag and, only while the slot is occupied, a reference ID for the held
 * object's transform and the jack's normalized progress, followed by any ISaveableComponent data.
 * Reading gathers these into locals in whatever order the keys arrive, then hands them to
 * LoadState once the loop ends.
 */
using UnityEngine;
using Scripts.Architecture;
using System;
using ES3Internal;
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled"})]
	public class ES3UserType_CarJackToolSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_CarJackToolSlot() : base(typeof(Dalmelix.Interactables.CarJackToolSlot))
		{
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CarJackToolSlot)obj;
			
			
			writer.WritePrivateField("m_InteractionEnabled", instance);
			if(instance.IsOccupied)
			{
			// Stores the ID that the current ES3 reference manager gives the held object's
			// transform, not the object itself, so the read side gets back a long to resolve.
			writer.WriteProperty("Holdable", ES3ReferenceMgrBase.Current.Get(instance.Holdable.transform));
			writer.WriteProperty("CarJackProgress", instance.CarJack.NormalizedProgress);
			}
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				writer.WriteProperty(ES3ComponentType.componentDataPropertyName, foo);
			}
		}
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.CarJackToolSlot)obj;
			
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			if(instance.IsOccupied)
			{
			await writer.WritePropertyAsync("Holdable", ES3ReferenceMgrBase.Current.Get(instance.Holdable.transform));
			await writer.WritePropertyAsync("CarJackProgress", instance.CarJack.NormalizedProgress);
			}
			if(obj is Simplicity.Save.ISaveableComponent) 
			{
				var foo = (obj as Simplicity.Save.ISaveableComponent).SaveMembers();
				if(foo == null) {return;}
				await writer.WritePropertyAsync(ES3ComponentType.componentDataPropertyName, foo);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			// Defaults for a slot saved empty: with no Holdable or CarJackProgress keys, LoadState
			// receives -1 and 0.
			var holdable = -1L;
			var jackProgress = 0f;
			var instance = (Dalmelix.Interactables.CarJackToolSlot)obj;
			foreach(var unityPropertyName in reader.Properties)
			{
				switch(unityPropertyName)
				{
					
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.CarJackToolSlot)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "Holdable":
						// Read as a long to match the reference ID written by WriteComponent.
						holdable = reader.ReadLong();
						break;
					case "CarJackProgress":
						jackProgress = reader.Read<System.Single>();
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
			// Called after every key is read and also for an empty slot, so the defaults above
			// reach it too.
			instance.LoadState(holdable, jackProgress);
		}
	}

	public class ES3UserType_CarJackToolSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_CarJackToolSlotArray() : base(typeof(Dalmelix.Interactables.CarJackToolSlot[]), ES3UserType_CarJackToolSlot.Instance)
		{
			Instance = this;
		}
	}
}
