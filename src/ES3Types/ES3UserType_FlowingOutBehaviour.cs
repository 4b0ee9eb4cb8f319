/*
 * Serialises a FlowingOutBehaviour component with Easy Save 3. Writing stores the private
 * m_InteractionEnabled field by reflection, then the IsActive property under the key "IsOpen". If
 * the component implements ISaveableComponent, the SaveMembers result follows. On load the private
 * field is set back by reflection, and "IsOpen" is passed to SetState instead of a property
 * assignment. Component data goes to LoadMembers. The array type depends on this type's static
 * Instance being set first.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled"})]
	public class ES3UserType_FlowingOutBehaviour : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Records this object as the static Instance and sets priority 1.
		public ES3UserType_FlowingOutBehaviour() : base(typeof(Dalmelix.Interactables.FlowingOutBehaviour))
		{ 
			Instance = this;
			priority = 1;
		}


		// Because the interaction flag is written before "IsOpen", it is already restored when
		// SetState runs during load.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FlowingOutBehaviour)obj;
			
				writer.WritePrivateField("m_InteractionEnabled", instance);
			// The stored key is "IsOpen" while the value comes from IsActive; ReadComponent
			// matches on "IsOpen".
			writer.WriteProperty("IsOpen", instance.IsActive);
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

		// Both the field and the IsOpen value are written synchronously; only the component data
		// is awaited.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.FlowingOutBehaviour)obj;
			
				writer.WritePrivateField("m_InteractionEnabled", instance);
			writer.WriteProperty("IsOpen", instance.IsActive);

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
			var instance = (Dalmelix.Interactables.FlowingOutBehaviour)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						instance = (Dalmelix.Interactables.FlowingOutBehaviour)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
					case "IsOpen":
						// The saved state goes through SetState, so whatever that method does
						// besides storing the flag also happens on load.
						instance.SetState(reader.ReadBool());
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // LoadMembers is skipped for null data or a component that is not
                        // ISaveableComponent.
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



    public class ES3UserType_FlowingOutBehaviourArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Captures ES3UserType_FlowingOutBehaviour.Instance at construction as the element
        /// serialiser.
        /// </summary>
        public ES3UserType_FlowingOutBehaviourArray() : base(typeof(Dalmelix.Interactables.FlowingOutBehaviour[]), ES3UserType_FlowingOutBehaviour.Instance)
        {
            Instance = this;
        }
    }
}
