/*
 * Hose stores nothing of its own. Both writers only forward the component's SaveMembers result
 * when it implements ISaveableComponent, and the reader hands that result back to LoadMembers.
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
	public class ES3UserType_Hose : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_Hose() : base(typeof(global::Dalmelix.Interactables.Hose)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Hose)obj;
			
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				// Stored under the base class's componentDataPropertyName. A null result leaves
				// the hose with no properties written.
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.Hose)obj;
			
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.Hose)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case componentDataPropertyName:
						object data = reader.Read<object>();
						// The check covers a saved null as well as an object that does not
						// implement the interface; in either case the data is read and dropped.
						if(obj is Simplicity.Save.ISaveableComponent saveable && data != null)  saveable.LoadMembers(data);
						break;
					default:
						// Skipping keeps the reader in step when the file carries names this type
						// does not handle.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_HoseArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_HoseArray() : base(typeof(global::Dalmelix.Interactables.Hose[]), ES3UserType_Hose.Instance)
		{
			Instance = this;
		}
	}
}
