/*
 * Saves and restores the InteractionEnabled flag of a MessageExtendedInteractable, plus any
 * members the component itself supplies through ISaveableComponent. The flag is written and read
 * with the built-in ES3Type_bool. The reader assigns it straight to the property as soon as it
 * meets the key, with no load step afterwards. Properties with other names are skipped.
 */
using System.Threading.Tasks;
using Simplicity;
using Simplicity.Save;
using UnityEngine;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled"})]
	public class ES3UserType_MessageExtendedInteractable : ES3ComponentType
	{
		public static ES3Type Instance;

        public ES3UserType_MessageExtendedInteractable() : base(typeof(Dalmelix.Interactables.MessageExtendedInteractable))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Interactables.MessageExtendedInteractable)obj;
			// Stored under the key InteractionEnabled, which is the key the reader matches.
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
			
			// Members supplied by the component are written last; when SaveMembers returns null,
			// nothing more is written.
			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Interactables.MessageExtendedInteractable)obj;
			await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

			if (obj is ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			var instance = (Dalmelix.Interactables.MessageExtendedInteractable)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "InteractionEnabled":
						// Assigned through the property setter while reading, so it takes effect
						// at once; if the key is absent, the current value stays.
						instance.InteractionEnabled = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						// Null component data is ignored, which leaves the component's own members
						// untouched.
						if (obj is ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
        }
    }

    public class ES3UserType_MessageExtendedInteractableArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_MessageExtendedInteractable.Instance as it stands at construction, so
		/// that type must be created first.
		/// </summary>
		public ES3UserType_MessageExtendedInteractableArray() : base(typeof(Dalmelix.Interactables.MessageExtendedInteractable[]), ES3UserType_MessageExtendedInteractable.Instance)
		{
			Instance = this;
		}
	}
}
