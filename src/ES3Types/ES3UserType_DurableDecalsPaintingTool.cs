/*
 * Saves and loads a DurableDecalsPaintingTool component with Easy Save 3. Writing stores two
 * private fields by reflection, _durability and then m_InteractionEnabled. If the tool implements
 * ISaveableComponent, the SaveMembers result follows. On load, _durability is read as a
 * ToolDurability and set back into the private field, while m_InteractionEnabled is applied
 * through the public InteractionEnabled property. The component data goes to LoadMembers. The
 * array type needs this type's static Instance to be set first.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"_durability", "m_InteractionEnabled"})]
	public class ES3UserType_DurableDecalsPaintingTool : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Registers this serialiser as the static Instance and sets priority 1.
		public ES3UserType_DurableDecalsPaintingTool() : base(typeof(Dalmelix.Interactables.DurableDecalsPaintingTool))
		{ 
			Instance = this;
			priority = 1;
		}


		// Durability is written before the interaction flag, so on load it is restored first as
		// well.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DurableDecalsPaintingTool)obj;
			
				writer.WritePrivateField("_durability", instance);

			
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

		// Both private fields are written synchronously, and only the component data is awaited.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DurableDecalsPaintingTool)obj;
			
				writer.WritePrivateField("_durability", instance);

			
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
			var instance = (Dalmelix.Interactables.DurableDecalsPaintingTool)obj;
			// Keys are matched in save order; unmatched keys are skipped.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_durability":
						// The stored value is read as Dalmelix.Interactables.ToolDurability and
						// written into the private field; SetPrivateField's return value becomes
						// instance.
						instance = (Dalmelix.Interactables.DurableDecalsPaintingTool)reader.SetPrivateField("_durability", reader.Read<Dalmelix.Interactables.ToolDurability>(), instance);
						break;
					case "m_InteractionEnabled":
						// The value saved from the private m_InteractionEnabled field is restored
						// through the InteractionEnabled setter, so any logic in that setter runs
						// on load.
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // LoadMembers is called only with non-null data on an ISaveableComponent.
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



    public class ES3UserType_DurableDecalsPaintingToolArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Takes ES3UserType_DurableDecalsPaintingTool.Instance as the element serialiser at
        /// construction time.
        /// </summary>
        public ES3UserType_DurableDecalsPaintingToolArray() : base(typeof(Dalmelix.Interactables.DurableDecalsPaintingTool[]), ES3UserType_DurableDecalsPaintingTool.Instance)
        {
            Instance = this;
        }
    }
}
