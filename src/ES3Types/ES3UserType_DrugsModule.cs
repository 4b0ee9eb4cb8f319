/*
 * Saves and restores a DrugsModule component through Easy Save 3. The stored value is
 * AlcoholAmount, a float kept under "_alcoholAmount". If the module implements ISaveableComponent,
 * the object from SaveMembers is also written under componentDataPropertyName. ReadComponent
 * assigns the float back through the public AlcoholAmount property and forwards the component data
 * to LoadMembers. The array type reuses the static Instance that this type's constructor sets.
 */
using System;
using UnityEngine;
using System.Threading.Tasks;

namespace ES3Types
{
    [UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"_alcoholAmount"})]
	public class ES3UserType_DrugsModule : ES3ComponentType
	{
		public static ES3Type Instance = null;

		// Makes this object the static Instance and sets priority 1.
		public ES3UserType_DrugsModule() : base(typeof(Dalmelix.Player.DrugsModule))
		{ 
			Instance = this;
			priority = 1;
		}


		// Returns early when SaveMembers yields null, so that case leaves only "_alcoholAmount" in
		// the save.
		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Player.DrugsModule)obj;
			
			writer.WriteProperty("_alcoholAmount", instance.AlcoholAmount);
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

		// Unlike several sibling serialisers, this one awaits every write, including the alcohol
		// amount.
		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Player.DrugsModule)obj;
			await writer.WritePropertyAsync("_alcoholAmount", instance.AlcoholAmount);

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
			var instance = (Dalmelix.Player.DrugsModule)obj;
			// Each stored key is matched in turn; anything unrecognised is skipped so its value is
			// consumed.
			foreach(string propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "_alcoholAmount":
						// The value is read as a float, matching how AlcoholAmount was written,
						// and assigned through the property setter.
						instance.AlcoholAmount = reader.Read<System.Single>();
						break;
                    case componentDataPropertyName:
                        var data = reader.Read<object>();

                        // Null component data or a module that is not ISaveableComponent means
                        // LoadMembers is not called.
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



    public class ES3UserType_DrugsModuleArray : ES3ArrayType
    {
        public static ES3Type Instance;

        /// <summary>
        /// The element serialiser is whatever ES3UserType_DrugsModule.Instance holds when this
        /// constructor runs.
        /// </summary>
        public ES3UserType_DrugsModuleArray() : base(typeof(Dalmelix.Player.DrugsModule[]), ES3UserType_DrugsModule.Instance)
        {
            Instance = this;
        }
    }
}
