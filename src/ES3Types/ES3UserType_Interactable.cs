/*
 * Saves a PolymindGames Interactable's private m_InteractionEnabled field and its enabled flag,
 * plus optional ISaveableComponent data, and restores them in whatever order they appear. The two
 * flags are kept apart. The private field goes through reflection, while enabled is read and
 * assigned directly with the bool type given explicitly.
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
	[ES3PropertiesAttribute("m_InteractionEnabled", "enabled")]
	public class ES3UserType_Interactable : ES3ComponentType
	{
		public static ES3Type Instance = null;
		public ES3UserType_Interactable() : base(typeof(global::PolymindGames.Interactable)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::PolymindGames.Interactable)obj;
			
			writer.WritePrivateField("m_InteractionEnabled", instance);
			// ES3Type_bool.Instance is passed so the value is written with a known type instead of
			// one looked up at runtime, and the read side passes the same type.
			writer.WriteProperty("enabled", instance.enabled, ES3Type_bool.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::PolymindGames.Interactable)obj;
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			await writer.WritePropertyAsync("enabled", instance.enabled, ES3Type_bool.Instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::PolymindGames.Interactable)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "m_InteractionEnabled":
						// The private field is set by reflection and the returned object is cast
						// back into instance, so the enabled case that may follow acts on it.
						instance = (PolymindGames.Interactable)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "enabled":
						// Assigning enabled during load takes effect at once, so restoring false
						// turns the component off before any later property in the loop is
						// applied.
						instance.enabled = reader.Read<System.Boolean>(ES3Type_bool.Instance);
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

	public class ES3UserType_InteractableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_InteractableArray() : base(typeof(global::PolymindGames.Interactable[]), ES3UserType_Interactable.Instance)
		{
			Instance = this;
		}
	}
}
