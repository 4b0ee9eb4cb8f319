/*
 * Saves and loads a DecalsPaintingTool component through Easy Save 3. Both write methods store the
 * private m_InteractionEnabled field. If the component implements ISaveableComponent, they then
 * store the object returned by SaveMembers under componentDataPropertyName. ReadComponent walks
 * the stored keys and sends each one back to the field or to LoadMembers. The array type takes the
 * element type's static Instance when it is built, so the element type has to be constructed
 * first.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled"})]
	public class ES3UserType_DecalsPaintingTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Publishes this object as the shared Instance that the array type below captures, and
		// sets priority to 1.
		public ES3UserType_DecalsPaintingTool() : base(typeof(Dalmelix.Interactables.DecalsPaintingTool))
		{ 
			Instance = this;
			priority = 1;
		}


		// When SaveMembers returns null, no component-data entry is written, so ReadComponent
		// never meets that key for this object.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DecalsPaintingTool)obj;
			
				writer.WritePrivateField("m_InteractionEnabled", instance);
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

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DecalsPaintingTool)obj;
			
				writer.WritePrivateField("m_InteractionEnabled", instance);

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
			var instance = (Dalmelix.Interactables.DecalsPaintingTool)obj;
			// Keys are handled in the order they appear in the save data. Any key not matched
			// below goes to reader.Skip(), which consumes its value so the next key can be read.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// SetPrivateField returns the object it wrote the field on, and that
						// object is kept as instance.
						instance = (Dalmelix.Interactables.DecalsPaintingTool)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // LoadMembers runs only when the stored value is non-null and the
                        // component still implements ISaveableComponent.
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



    public class ES3UserType_DecalsPaintingToolArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Passes ES3UserType_DecalsPaintingTool.Instance as it stands at this moment; it is still
        /// null if that type has not been constructed yet.
        /// </summary>
        public ES3UserType_DecalsPaintingToolArray() : base(typeof(Dalmelix.Interactables.DecalsPaintingTool[]), ES3UserType_DecalsPaintingTool.Instance)
        {
            Instance = this;
        }
    }
}
