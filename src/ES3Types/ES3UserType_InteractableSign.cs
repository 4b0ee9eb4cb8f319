/*
 * Saves a sign's interaction flag, colour and text through public properties, plus optional
 * ISaveableComponent data. Loading applies the colour and text through SetColor and SetText rather
 * than assigning them, and sets InteractionEnabled directly. Each value is written with an
 * explicit ES3 type, and the reader asks for the same type so the stored form agrees.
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
	[ES3PropertiesAttribute("InteractionEnabled")]
	public class ES3UserType_InteractableSign : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_InteractableSign() : base(typeof(global::Dalmelix.Interactables.InteractableSign)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.InteractableSign)obj;
			
			// The sync and async writers emit the same three names in the same order. Keeping them
			// equal matters because a single ReadComponent reads files from either.
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
			// The colour is serialized with ES3Type_Color and read back as UnityEngine.Color.
			writer.WriteProperty("Color", instance.Color, ES3Type_Color.Instance);
			writer.WriteProperty("Text", instance.Text, ES3Type_string.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Interactables.InteractableSign)obj;
			
			await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
			await writer.WritePropertyAsync("Color", instance.Color, ES3Type_Color.Instance);
			await writer.WritePropertyAsync("Text", instance.Text, ES3Type_string.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Interactables.InteractableSign)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "InteractionEnabled":
						instance.InteractionEnabled = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
					case "Color":
						// The colour is only read back through SetColor, so a save without a Color
						// property leaves the sign's current colour unchanged.
						instance.SetColor(reader.Read<UnityEngine.Color>(ES3Type_Color.Instance));
						break;
					case "Text":
						// Likewise, a missing Text property leaves the sign's current text in
						// place, because SetText is never called.
						instance.SetText(reader.Read<System.String>(ES3Type_string.Instance));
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
		}
	}

	public class ES3UserType_InteractableSignArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_InteractableSignArray() : base(typeof(global::Dalmelix.Interactables.InteractableSign[]), ES3UserType_InteractableSign.Instance)
		{
			Instance = this;
		}
	}
}
