/*
 * Persists an InteractableWorkshopTool's private m_InteractionEnabled field by reflection,
 * together with any data the tool supplies through ISaveableComponent. Reading accepts the
 * properties in any order and applies each as it is met. Unknown names are skipped so unread
 * values never shift the reader.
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
	[ES3PropertiesAttribute("m_InteractionEnabled")]
	public class ES3UserType_InteractableWorkshopTool : ES3ComponentType
	{
		public static ES3Type Instance = null;
		/// <summary>
		/// Constructing this object publishes it as Instance. The array type reads that field in
		/// its own constructor, so this one has to exist first.
		/// </summary>
		public ES3UserType_InteractableWorkshopTool() : base(typeof(global::Dalmelix.Interactables.InteractableWorkshopTool)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.InteractableWorkshopTool)obj;
			
			// The field name string is the only link to the member: renaming the field in the
			// component breaks both this write and the matching SetPrivateField call.
			writer.WritePrivateField("m_InteractionEnabled", instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.InteractableWorkshopTool)obj;
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				// Only awaited when the component returned data; otherwise the async write ends
				// after the flag.
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.InteractableWorkshopTool)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.InteractableWorkshopTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						object data = reader.Read<object>();
						// LoadMembers runs in the middle of the loop, as soon as the data property
						// is reached, not after all properties are read.
						if(obj is Simplicity.Save.ISaveableComponent saveable && data != null)  saveable.LoadMembers(data);
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_InteractableWorkshopToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_InteractableWorkshopToolArray() : base(typeof(global::Dalmelix.Interactables.InteractableWorkshopTool[]), ES3UserType_InteractableWorkshopTool.Instance)
		{
			Instance = this;
		}
	}
}
