/*
 * Converts Dalmelix.Fluids.Fluid values to and from Easy Save 3 data as a plain object, not a
 * component. It writes four properties in a fixed order: Property, Color, Amount and Builders.
 * Color and Amount use the built-in colour and float serialisers. Property and the Builders list
 * use serialisers looked up through ES3TypeMgr by type. Reading fills an existing Fluid key by
 * key. When Easy Save needs a fresh instance, it starts from Fluid.Default and fills that. The
 * array type reuses this type's static Instance.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Fluids;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"Property", "Color", "Amount", "Builders"})]
	public class ES3UserType_Fluid : ES3ObjectType
	{
		public static ES3Type Instance = null;

		// Sets the static Instance used by the array type and priority 1.
		public ES3UserType_Fluid() : base(typeof(Dalmelix.Fluids.Fluid))
		{ 
			Instance = this;
			priority = 1;
		}

		
		protected override void WriteObject(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Fluids.Fluid)obj;

            // The serialiser for FluidProperty is fetched or created through ES3TypeMgr on every
            // write instead of being cached here.
            writer.WriteProperty("Property", instance.Property, ES3Internal.ES3TypeMgr.GetOrCreateES3Type(typeof(Dalmelix.Fluids.FluidProperty), true));
			writer.WriteProperty("Color", instance.Color, ES3Type_Color.Instance);
			writer.WriteProperty("Amount", instance.Amount, ES3Type_float.Instance);
            // The Builders list serialiser is also looked up by type each time; on read the list
            // is deserialised from its own stored type.
            writer.WriteProperty("Builders", instance.Builders, ES3Internal.ES3TypeMgr.GetOrCreateES3Type(typeof(System.Collections.Generic.List<Dalmelix.Fluids.FluidBuilder>), true));
		}

		// Each write is awaited in the same order as WriteObject, so both paths produce the same
		// key layout.
		protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Fluids.Fluid)obj;
			
			await writer.WritePropertyAsync("Property", instance.Property, ES3Internal.ES3TypeMgr.GetOrCreateES3Type(typeof(Dalmelix.Fluids.FluidProperty), true));
			await writer.WritePropertyAsync("Color", instance.Color, ES3Type_Color.Instance);
			await writer.WritePropertyAsync("Amount", instance.Amount, ES3Type_float.Instance);
            await writer.WritePropertyAsync("Builders", instance.Builders, ES3Internal.ES3TypeMgr.GetOrCreateES3Type(typeof(System.Collections.Generic.List<Dalmelix.Fluids.FluidBuilder>), true));
		}

		protected override void ReadObject<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Fluids.Fluid)obj;
			// Stored keys are applied in order to the given Fluid; unknown keys are skipped.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "Property":
                        // Property and Builders are read without an explicit serialiser, unlike
                        // Color and Amount.
                        instance.Property = reader.Read<Dalmelix.Fluids.FluidProperty>();
						break;
					case "Color":
						instance.Color = reader.Read<UnityEngine.Color>(ES3Type_Color.Instance);
						break;
					case "Amount":
						instance.Amount = reader.Read<System.Single>(ES3Type_float.Instance);
						break;
                    case "Builders":
                        instance.Builders = reader.Read<System.Collections.Generic.List<Dalmelix.Fluids.FluidBuilder>>();
						break;
					default:
						reader.Skip();
						break;
				}
			}
		}
		
		// Creates the target from Fluid.Default rather than a constructor and hands it to the
		// overload above before returning it.
		protected override object ReadObject<T>(ES3Reader reader)
		{
			var instance = Fluid.Default;
			ReadObject<T>(reader, instance);
			return instance;
		}
	}



    public class ES3UserType_FluidArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// Takes ES3UserType_Fluid.Instance as the element serialiser when this array type is
        /// built.
        /// </summary>
        public ES3UserType_FluidArray() : base(typeof(Dalmelix.Fluids.Fluid[]), ES3UserType_Fluid.Instance)
        {
            Instance = this;
        }
    }
}
