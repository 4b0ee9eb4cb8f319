/*
 * Saves and restores a ToolWrench component through Easy Save. The writers store the private
 * m_InteractionEnabled field by reflection and then any non-null state from
 * ISaveableComponent.SaveMembers. ReadComponent restores the field and passes component data to
 * LoadMembers. The array serializer takes its element type from the static Instance field.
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
		"m_InteractionEnabled",
	})]
	public class ES3UserType_ToolWrench : ES3ComponentType
	{
		// Filled in by the constructor and consumed by ES3UserType_ToolWrenchArray.
		public static ES3Type Instance = null;

		public ES3UserType_ToolWrench() : base(typeof(Dalmelix.Interactables.ToolWrench)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToolWrench)obj;
			// Reads the field by name through reflection, so the field must keep the name
			// m_InteractionEnabled.
			writer.WritePrivateField("m_InteractionEnabled", instance);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state skips only the componentData property.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToolWrench)obj;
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
			var instance = (Dalmelix.Interactables.ToolWrench)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// SetPrivateField returns the modified object, which is assigned back to
						// instance.
						instance = (Dalmelix.Interactables.ToolWrench)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;
                    default:
						// Unknown keys are skipped so the reader stays aligned on the next
						// property name.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_ToolWrenchArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// ES3UserType_ToolWrench must already be constructed, or this receives a null element
		/// type.
		/// </summary>
		public ES3UserType_ToolWrenchArray() : base(typeof(Dalmelix.Interactables.ToolWrench[]), ES3UserType_ToolWrench.Instance)
		{
			Instance = this;
		}
	}
}
