/*
 * Saves and restores a ToggleInteractable component through Easy Save. The writers store the
 * private m_InteractionEnabled field, the IsActive state and any ISaveableComponent data.
 * ReadComponent sets the private field straight away, keeps IsActive in a local and hands it to
 * LoadState once every property has been read. The array type reuses the element serializer
 * through the static Instance field.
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
		"IsActive",
		"enabled",
	})]
	public class ES3UserType_ToggleInteractable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_ToggleInteractable() : base(typeof(Dalmelix.Interactables.ToggleInteractable)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToggleInteractable)obj;
			// Written through reflection by field name, so renaming m_InteractionEnabled in
			// ToggleInteractable breaks both this write and the SetPrivateField read.
			writer.WritePrivateField("m_InteractionEnabled", instance);
            writer.WriteProperty("IsActive", instance.IsActive);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state skips only the final componentData property.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
        }

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ToggleInteractable)obj;
			await writer.WritePrivateFieldAsync("m_InteractionEnabled", instance);
            await writer.WritePropertyAsync("IsActive", instance.IsActive);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
        }

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.ToggleInteractable)obj;

            // Falls back to false when the save has no IsActive key, and LoadState is still called
            // with it.
            bool isActive = false;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// SetPrivateField returns the modified object, which is assigned back to
						// instance.
						instance = (Dalmelix.Interactables.ToggleInteractable)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;

                    case "IsActive":
                        // Only captured here; the component sees it through LoadState after the
                        // loop rather than a property setter.
                        isActive = reader.Read<bool>();
                        break;

                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;

                    default:
						reader.Skip();
						break;
				}
            }

            // Runs after LoadMembers if the save held component data, so LoadState gets the final
            // say over the active state.
            instance.LoadState(isActive);
        }
	}

	public class ES3UserType_ToggleInteractableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_ToggleInteractableArray() : base(typeof(Dalmelix.Interactables.ToggleInteractable[]), ES3UserType_ToggleInteractable.Instance)
		{
			Instance = this;
		}
	}
}
