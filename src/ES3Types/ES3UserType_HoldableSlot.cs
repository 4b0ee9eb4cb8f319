/*
 * Saves and restores a HoldableSlot: its private interaction flag, a reference ID for the Holdable
 * it holds when occupied, and optional extra data from ISaveableComponent. The sync and async
 * writers emit the same property names, so the single reader serves files from both. Reading
 * collects the held reference first. Only after every property is consumed does it call LoadState,
 * which leaves the slot to resolve the ID itself.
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
	[ES3PropertiesAttribute("m_InteractionEnabled", "Holdable")]
	public class ES3UserType_HoldableSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_HoldableSlot() : base(typeof(global::Dalmelix.Interactables.HoldableSlot)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.HoldableSlot)obj;
			
			writer.WritePrivateField("m_InteractionEnabled", instance);
			
			// The reference manager's ID for the held object's transform is stored instead of the
			// object. An empty slot writes no Holdable property at all.
			if (instance.IsOccupied) writer.WriteProperty("Holdable", ES3ReferenceMgrBase.Current.Get(instance.Holdable.transform));
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.HoldableSlot)obj;
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			
			if (instance.IsOccupied) await writer.WritePropertyAsync("Holdable", ES3ReferenceMgrBase.Current.Get(instance.Holdable.transform));
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.HoldableSlot)obj;
			// -1 stays when no Holdable property exists, which is how an empty slot reaches
			// LoadState.
			long holdableId = -1;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.HoldableSlot)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "Holdable":
						// Read as a long to match the ID the reference manager returned on write.
						holdableId = reader.ReadLong();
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
				// Runs once after the loop, so the ID is passed whatever order the properties were
				// saved in; for example, an empty slot yields LoadState(-1).
				instance.LoadState(holdableId);
		}
	}

	public class ES3UserType_HoldableSlotArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_HoldableSlotArray() : base(typeof(global::Dalmelix.Interactables.HoldableSlot[]), ES3UserType_HoldableSlot.Instance)
		{
			Instance = this;
		}
	}
}
