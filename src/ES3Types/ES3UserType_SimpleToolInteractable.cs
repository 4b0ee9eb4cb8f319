/*
 * Saves and restores a SimpleToolInteractable component through Easy Save. Both writers store the
 * public InteractionEnabled and WasUsed values under the keys "_interactionEnabled" and
 * "_wasUsed", followed by any extra ISaveableComponent state. ReadComponent assigns each value
 * back through the same properties as its key comes up. The array serializer reuses the element
 * serializer through the static Instance field.
 */
using Dalmelix.Interactables;
using MELRALIX;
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
		"_interactionEnabled",
		"WasUsed",
	})]
	public class ES3UserType_SimpleToolInteractable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Publishes this instance for ES3UserType_SimpleToolInteractableArray, which must be
		// constructed after it.
		public ES3UserType_SimpleToolInteractable() : base(typeof(Dalmelix.Interactables.SimpleToolInteractable)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.SimpleToolInteractable)obj;
			// Values come from public properties rather than private fields, so reading them back
			// goes through the property setters.
			writer.WriteProperty("_interactionEnabled", instance.InteractionEnabled);
			writer.WriteProperty("_wasUsed", instance.WasUsed);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // Returning on a null state only skips the componentData property, because it is
                // written last.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
        }

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.SimpleToolInteractable)obj;
			await writer.WritePropertyAsync("_interactionEnabled", instance.InteractionEnabled);
			await writer.WritePropertyAsync("_wasUsed", instance.WasUsed);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.SimpleToolInteractable)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_interactionEnabled":
						// Keys are matched exactly, so renaming a written key without also
						// renaming its case sends older saves to the default branch.
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
					case "_wasUsed":
						instance.WasUsed = reader.Read<System.Boolean>();
						break;

                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;

                    default:
						// Unknown keys are skipped, so data written for other property names does
						// not stop the read.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_SimpleToolInteractableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Depends on ES3UserType_SimpleToolInteractable.Instance already being set.
		/// </summary>
		public ES3UserType_SimpleToolInteractableArray() : base(typeof(Dalmelix.Interactables.SimpleToolInteractable[]), ES3UserType_SimpleToolInteractable.Instance)
		{
			Instance = this;
		}
	}
}
