/*
 * Saves and restores a WD40Tool component through Easy Save. The writers store the private
 * _durability and m_InteractionEnabled fields by reflection, then any non-null ISaveableComponent
 * state. ReadComponent reads _durability as a ToolDurability value, the type handled by
 * ES3UserType_ToolDurability, and writes it back into the private field. It restores the
 * interaction flag the same way.
 */
using Dalmelix.Interactables;
using Simplicity.Save;
using Sirenix.OdinInspector;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[] {
		"_durability",
		"m_InteractionEnabled",
	})]
	public class ES3UserType_WD40Tool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_WD40Tool() : base(typeof(Dalmelix.Interactables.WD40Tool)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.WD40Tool)obj;
			// _durability holds a ToolDurability object, so it is saved as a nested object rather
			// than a single number.
			writer.WritePrivateField("_durability", instance);
			// The private field names written here must match the case labels in ReadComponent.
			writer.WritePrivateField("m_InteractionEnabled", instance);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state skips only the trailing componentData property.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.WD40Tool)obj;
			await writer.WritePrivateFieldAsync("_durability", instance);
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.WD40Tool)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_durability":
						// Replaces the whole _durability field with the ToolDurability object read
						// from the save.
						instance = (Dalmelix.Interactables.WD40Tool)reader.SetPrivateField("_durability", reader.Read<Dalmelix.Interactables.ToolDurability>(), instance);
						break;
					case "m_InteractionEnabled":
						// SetPrivateField returns the modified object, which is assigned back to
						// instance.
						instance = (Dalmelix.Interactables.WD40Tool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;
                    default:
						// Unknown keys are skipped so the reader stays aligned on the next
						// property.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_WD40ToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Depends on ES3UserType_WD40Tool.Instance already being set.
		/// </summary>
		public ES3UserType_WD40ToolArray() : base(typeof(Dalmelix.Interactables.WD40Tool[]), ES3UserType_WD40Tool.Instance)
		{
			Instance = this;
		}
	}
}
