/*
 * Saves and restores a UsableWorkshopTool component through Easy Save. The writers store the
 * private m_InteractionEnabled field by reflection and then any non-null ISaveableComponent state.
 * ReadComponent restores that field and passes component data to LoadMembers as each key comes up.
 * The array type reuses the element serializer through the static Instance field.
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
	[ES3PropertiesAttribute(new string[]
	{
		"m_InteractionEnabled",
	})]
	public class ES3UserType_UsableWorkshopTool : ES3ComponentType
	{
		// Set when the constructor runs; ES3UserType_UsableWorkshopToolArray reads it during its
		// own construction.
		public static ES3Type Instance = null;

		public ES3UserType_UsableWorkshopTool() : base(typeof(Dalmelix.Interactables.UsableWorkshopTool)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.UsableWorkshopTool)obj;
			// The field is looked up by name on the instance, so renaming m_InteractionEnabled in
			// UsableWorkshopTool also requires changing this key and the case in ReadComponent.
			writer.WritePrivateField("m_InteractionEnabled", instance);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // Returning on a null state only omits componentData.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
		}

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.UsableWorkshopTool)obj;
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
			var instance = (Dalmelix.Interactables.UsableWorkshopTool)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// SetPrivateField returns the object it modified, and that is assigned
						// back to instance.
						instance = (Dalmelix.Interactables.UsableWorkshopTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        // Null component data is not forwarded to LoadMembers.
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;
                    default:
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_UsableWorkshopToolArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Receives null if ES3UserType_UsableWorkshopTool has not been constructed first.
		/// </summary>
		public ES3UserType_UsableWorkshopToolArray() : base(typeof(Dalmelix.Interactables.UsableWorkshopTool[]), ES3UserType_UsableWorkshopTool.Instance)
		{
			Instance = this;
		}
	}
}
