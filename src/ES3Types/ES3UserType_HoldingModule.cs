/*
 * Saves which object a HoldingModule is carrying as a reference ID, and restores it by handing
 * that ID to LoadState after all properties are read. A module that is not holding anything writes
 * only optional ISaveableComponent data, and the reader then passes -1. Unknown properties are
 * skipped.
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
	[ES3PropertiesAttribute()]
	public class ES3UserType_HoldingModule : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_HoldingModule() : base(typeof(global::Dalmelix.Player.HoldingModule)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Player.HoldingModule)obj;
			
			// This stores the ID of the held object's GameObject, not its transform. The written
			// name "holdable" is lowercase and must match the read case exactly.
			if (instance.IsHolding) writer.WriteProperty("holdable", ES3ReferenceMgrBase.Current.Get(instance.Holding.gameObject));
			

			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Player.HoldingModule)obj;
			
			if (instance.IsHolding) await writer.WritePropertyAsync("holdable", ES3ReferenceMgrBase.Current.Get(instance.Holding.gameObject));
			

			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Player.HoldingModule)obj;
			// Default for a module that was not holding anything when saved.
			long holdableId = -1L;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "holdable":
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
				// Called on every load, with -1 when the save had no holdable entry, so LoadState
				// has to handle that value.
				instance.LoadState(holdableId);
		}
	}

	public class ES3UserType_HoldingModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_HoldingModuleArray() : base(typeof(global::Dalmelix.Player.HoldingModule[]), ES3UserType_HoldingModule.Instance)
		{
			Instance = this;
		}
	}
}
