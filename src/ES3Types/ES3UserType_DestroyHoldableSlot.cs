/*
 * Serialises a DestroyHoldableSlot component with Easy Save 3. The sync and async writers both
 * store the private m_InteractionEnabled field by name. If the component implements
 * ISaveableComponent, they add whatever SaveMembers returns under componentDataPropertyName.
 * ReadComponent loops over the stored keys, writes m_InteractionEnabled back by reflection, and
 * passes the component data to LoadMembers. The companion array type depends on the element type's
 * static Instance being set beforehand.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"m_InteractionEnabled"})]
	public class ES3UserType_DestroyHoldableSlot : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// The constructor stores itself in the static Instance so other types can reach this
		// serialiser, and it gives the type priority 1.
		public ES3UserType_DestroyHoldableSlot() : base(typeof(Dalmelix.Interactables.Slots.DestroyHoldableSlot))
		{ 
			Instance = this;
			priority = 1;
		}


		// The early return on a null SaveMembers result means the save holds only the interaction
		// flag for this component.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.Slots.DestroyHoldableSlot)obj;
			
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

		// Only the component-data entry is awaited; the private field is written synchronously, as
		// in WriteComponent.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Interactables.Slots.DestroyHoldableSlot)obj;
			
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
			var instance = (Dalmelix.Interactables.Slots.DestroyHoldableSlot)obj;
			// Stored keys are processed one by one in file order; unknown keys are skipped rather
			// than treated as errors, so extra data in a save does not stop loading.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "m_InteractionEnabled":
						// The bool is read first and then assigned to the private field; the
						// object SetPrivateField returns replaces instance.
						instance = (Dalmelix.Interactables.Slots.DestroyHoldableSlot)reader.SetPrivateField("m_InteractionEnabled", reader.Read<System.Boolean>(), instance);
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // A null stored value or a component that is not ISaveableComponent leaves
                        // LoadMembers uncalled.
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



    public class ES3UserType_DestroyHoldableSlotArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Wraps the element serialiser captured from ES3UserType_DestroyHoldableSlot.Instance at
        /// construction time.
        /// </summary>
        public ES3UserType_DestroyHoldableSlotArray() : base(typeof(Dalmelix.Interactables.Slots.DestroyHoldableSlot[]), ES3UserType_DestroyHoldableSlot.Instance)
        {
            Instance = this;
        }
    }
}
