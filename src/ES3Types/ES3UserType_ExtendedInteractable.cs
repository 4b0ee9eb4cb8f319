/*
 * Saves and loads an ExtendedInteractable component through Easy Save 3. It stores the
 * InteractionEnabled property under the key "InteractionEnabled", passing ES3Type_bool.Instance
 * explicitly so the value is written and read as a bool. If the component implements
 * ISaveableComponent, the SaveMembers result is also written under componentDataPropertyName.
 * ReadComponent restores the flag through the property setter and passes the component data to
 * LoadMembers. The array type uses this type's static Instance.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled", "InteractionEnabled"})]
	public class ES3UserType_ExtendedInteractable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Sets the static Instance and gives this serialiser priority 1.
		public ES3UserType_ExtendedInteractable() : base(typeof(Dalmelix.Interactables.ExtendedInteractable))
		{ 
			Instance = this;
			priority = 1;
		}


		// The explicit ES3Type_bool.Instance fixes the serialiser for the flag instead of leaving
		// the writer to pick one from the value's type.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ExtendedInteractable)obj;
			
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
            if (obj is Simplicity.Save.ISaveableComponent saveable)
            {
                var data = saveable.SaveMembers();
                if (data == null)
                {
                    return;
                }
                writer.WriteProperty(componentDataPropertyName, data);
            }
        }

		// Both writes are awaited here, in the same order as WriteComponent.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.ExtendedInteractable)obj;
			await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

			if (obj is Simplicity.Save.ISaveableComponent saveable)
			{
				var data = saveable.SaveMembers();
				if (data == null)
				{
					return;
				}
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Interactables.ExtendedInteractable)obj;
			// Stored keys are walked in order; any key other than the two below is skipped.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "InteractionEnabled":
						// Reads with the same ES3Type_bool.Instance used on write, so both
						// directions use one serialiser.
						instance.InteractionEnabled = reader.Read<System.Boolean>(ES3Type_bool.Instance);
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // Component data reaches LoadMembers only when it is non-null and the
                        // object implements ISaveableComponent.
                        if (obj is Simplicity.Save.ISaveableComponent component && data != null)
                        {
                            component.LoadMembers(data);
                        }
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
	}



    public class ES3UserType_ExtendedInteractableArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// The element serialiser is ES3UserType_ExtendedInteractable.Instance as it stands when
        /// this array type is created.
        /// </summary>
        public ES3UserType_ExtendedInteractableArray() : base(typeof(Dalmelix.Interactables.ExtendedInteractable[]), ES3UserType_ExtendedInteractable.Instance)
        {
            Instance = this;
        }
    }
}
