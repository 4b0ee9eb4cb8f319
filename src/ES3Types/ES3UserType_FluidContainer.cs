/*
 * Saves and loads a FluidContainer as a plain Easy Save 3 object, using its private Fluid and
 * Capacity properties. Both writers store the two properties by name through reflection, Fluid
 * first. Reading sets them back the same way: Fluid is deserialised as a Dalmelix.Fluids.Fluid,
 * which goes through the Fluid serialiser, and Capacity as a float. When no existing container is
 * supplied, a new FluidContainer is built and then filled. There is no component-data step, since
 * this type does not derive from the component base.
 */
using System;
using Dalmelix.Fluids;
using UnityEngine;
using ES3Internal;

using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"Fluid", "Capacity"})]
    public class ES3UserType_FluidContainer : ES3ObjectType
    {
        public static ES3Type Instance = null;

        // Publishes this serialiser as the static Instance and sets priority 1.
        public ES3UserType_FluidContainer() : base(typeof(Dalmelix.Fluids.FluidContainer))
        {
            Instance = this;
            priority = 1;
        }

        protected override void WriteObject(object obj, ES3Writer writer)
        {
            var instance = (Dalmelix.Fluids.FluidContainer)obj;

            
			// Private properties are accessed by name through reflection, so the strings must
			// match the property names on FluidContainer.
			writer.WritePrivateProperty("Fluid", instance);
            
			writer.WritePrivateProperty("Capacity", instance);
        }

        protected override async Task WriteObjectAsync(object obj, ES3Writer writer)
        {
            var instance = (Dalmelix.Fluids.FluidContainer)obj;

            await writer.WritePrivatePropertyAsync("Fluid", instance);

            await writer.WritePrivatePropertyAsync("Capacity", instance);
        }

        protected override void ReadObject<T>(ES3Reader reader, object obj)
        {
            var instance = (Dalmelix.Fluids.FluidContainer)obj;
            // Keys are applied in stored order, so Fluid is normally set before Capacity; anything
            // else is skipped.
            foreach (string propertyName in reader.Properties)
            {
                switch (propertyName)
                {
                    
					case "Fluid":
						// The object returned by SetPrivateProperty replaces instance, so later
						// keys are applied to it.
						instance = (Dalmelix.Fluids.FluidContainer)reader.SetPrivateProperty("Fluid", reader.Read<Dalmelix.Fluids.Fluid>(), instance);
						break;
					case "Capacity":
						instance = (Dalmelix.Fluids.FluidContainer)reader.SetPrivateProperty("Capacity", reader.Read<System.Single>(), instance);
						break;
                    default:
                        reader.Skip();
                        break;
                }
            }
        }

        // Builds a new FluidContainer with its parameterless constructor and fills it through the
        // overload above.
        protected override object ReadObject<T>(ES3Reader reader)
        {
            var instance = new FluidContainer();
            ReadObject<T>(reader, instance);
            return instance;
        }
    }
    public class ES3UserType_FluidContainerArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// The element serialiser is ES3UserType_FluidContainer.Instance as captured at
        /// construction.
        /// </summary>
        public ES3UserType_FluidContainerArray() : base(typeof(Dalmelix.Fluids.FluidContainer[]), ES3UserType_FluidContainer.Instance)
        {
            Instance = this;
        }
    }
}
