/*
 * Persists a DurableToolInteractable component with Easy Save 3 as two booleans plus optional
 * component data. InteractionEnabled is written under "_interactionEnabled" and WasUsed under
 * "_wasUsed". If the component implements ISaveableComponent, the object from SaveMembers is
 * written under componentDataPropertyName. ReadComponent matches those same key strings and
 * assigns the booleans through the public properties, then forwards component data to LoadMembers.
 * The array type captures the static Instance set in this type's constructor.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"_interactionEnabled", "WasUsed"})]
	public class ES3UserType_DurableToolInteractable : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Stores this object in the static Instance for the array type and sets priority 1.
		public ES3UserType_DurableToolInteractable() : base(typeof(Dalmelix.Interactables.DurableToolInteractable))
		{ 
			Instance = this;
			priority = 1;
		}


		// Keys written here are matched by exact string in ReadComponent. A key missing from the
		// switch would be skipped on load, not rejected.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DurableToolInteractable)obj;
			
			writer.WriteProperty("_interactionEnabled", instance.InteractionEnabled);
			
			writer.WriteProperty("_wasUsed", instance.WasUsed);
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

		// The two flags are written synchronously; only the component-data write is awaited.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DurableToolInteractable)obj;
			
			writer.WriteProperty("_interactionEnabled", instance.InteractionEnabled);
			
			writer.WriteProperty("_wasUsed", instance.WasUsed);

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
			var instance = (Dalmelix.Interactables.DurableToolInteractable)obj;
			// Keys are handled in stored order, so InteractionEnabled is set before WasUsed.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_interactionEnabled":
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
					case "_wasUsed":
						// WasUsed is assigned through its property setter, not by reflection on a
						// field.
						instance.WasUsed = reader.Read<System.Boolean>();
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // No LoadMembers call happens when the stored data is null or the
                        // component is not ISaveableComponent.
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



    public class ES3UserType_DurableToolInteractableArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Uses ES3UserType_DurableToolInteractable.Instance as captured when this constructor
        /// runs, which is null if that type has not been built.
        /// </summary>
        public ES3UserType_DurableToolInteractableArray() : base(typeof(Dalmelix.Interactables.DurableToolInteractable[]), ES3UserType_DurableToolInteractable.Instance)
        {
            Instance = this;
        }
    }
}
