/*
 * Persists a DiggableMaterialPile component with Easy Save 3. It writes three values in order:
 * InteractionEnabled under "_interactionEnabled", the private _amount field, and WasUsed under
 * "_wasUsed". If the component implements ISaveableComponent, it then writes the SaveMembers
 * result. ReadComponent restores the two flags through their public properties, routes the amount
 * through SetAmount rather than setting the field directly, and hands the component data to
 * LoadMembers.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"_amount", "_used"})]
	public class ES3UserType_DiggableMaterialPile : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Sets the static Instance used by the array type and gives this type priority 1.
		public ES3UserType_DiggableMaterialPile() : base(typeof(Dalmelix.Interactables.DiggableMaterialPile))
		{ 
			Instance = this;
			priority = 1;
		}


		// Key names here must match the case labels in ReadComponent. A key that is written but
		// has no matching label is skipped on load.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DiggableMaterialPile)obj;
			
			writer.WriteProperty("_interactionEnabled", instance.InteractionEnabled);
			
				// The private field is written by reflection under its own name, "_amount".
				writer.WritePrivateField("_amount", instance);
			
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

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.DiggableMaterialPile)obj;
			
			writer.WriteProperty("_interactionEnabled", instance.InteractionEnabled);
			
				writer.WritePrivateField("_amount", instance);
			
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
			var instance = (Dalmelix.Interactables.DiggableMaterialPile)obj;
			// Values are applied in the order they were written, so InteractionEnabled is restored
			// before the amount and WasUsed.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_interactionEnabled":
						instance.InteractionEnabled = reader.Read<System.Boolean>();
						break;
					case "_amount":
						// The saved int goes through SetAmount, so whatever that method does
						// alongside storing the value also happens on load.
						instance.SetAmount(reader.Read<System.Int32>());
						break;
					case "_wasUsed":
						instance.WasUsed = reader.Read<System.Boolean>();
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // Component data is applied only if it is non-null and the pile implements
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



    public class ES3UserType_DiggableMaterialPileArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Captures ES3UserType_DiggableMaterialPile.Instance, which must already exist for arrays
        /// to have an element serialiser.
        /// </summary>
        public ES3UserType_DiggableMaterialPileArray() : base(typeof(Dalmelix.Interactables.DiggableMaterialPile[]), ES3UserType_DiggableMaterialPile.Instance)
        {
            Instance = this;
        }
    }
}
