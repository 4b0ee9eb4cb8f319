/*
 * Saves and restores a Holdable component through Easy Save 3. The private m_InteractionEnabled
 * flag is written by name, followed by whatever the component's SaveMembers returns if it
 * implements ISaveableComponent. ReadComponent walks the saved property names in any order and
 * routes each one back, skipping names it does not know. The array type reads the element type's
 * static Instance, so the element type has to be constructed first.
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
	public class ES3UserType_Holdable : ES3ComponentType
	{
		public static ES3Type Instance = null;
		/// <summary>
		/// Registers this object as the shared Instance that the array type below hands to its base
		/// constructor.
		/// </summary>
		public ES3UserType_Holdable() : base(typeof(global::Dalmelix.Player.Holdable)){ Instance = this; priority = 1;}


		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Player.Holdable)obj;
			
			// The private field is read by reflection under its declared name, and that name must
			// match the one ReadComponent switches on.
			writer.WritePrivateField("m_InteractionEnabled", instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				// A null result writes nothing, so on load the componentData case never fires.
				if(data != null) writer.WriteProperty(componentDataPropertyName, data);
			}
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (global::Dalmelix.Player.Holdable)obj;
			
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
			
			if (obj is Simplicity.Save.ISaveableComponent saveable) 
			{
				object data = saveable.SaveMembers();
				if(data != null) await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (global::Dalmelix.Player.Holdable)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					
					case "m_InteractionEnabled":
						// SetPrivateField hands the target back, and it is cast and kept as
						// instance.
						instance = (Dalmelix.Player.Holdable)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case componentDataPropertyName:
						object data = reader.Read<object>();
						if(obj is Simplicity.Save.ISaveableComponent saveable && data != null)  saveable.LoadMembers(data);
						break;
					default:
						// Skip consumes the value of an unrecognised property so the next name
						// lines up.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_HoldableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_HoldableArray() : base(typeof(global::Dalmelix.Player.Holdable[]), ES3UserType_Holdable.Instance)
		{
			Instance = this;
		}
	}
}
