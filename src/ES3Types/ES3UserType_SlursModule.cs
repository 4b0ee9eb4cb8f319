/*
 * Saves and restores a SlursModule component through Easy Save. The writers store the IsActive
 * flag and, when the component implements ISaveableComponent and returns non-null state, that
 * state under componentData. ReadComponent sets IsActive directly and passes non-null component
 * data to LoadMembers. The array type shares the element serializer through the static Instance
 * field.
 */
using Dalmelix.Player;
using Simplicity.Save;
using Sirenix.OdinInspector;
using System.Threading.Tasks;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[] { })]
	public class ES3UserType_SlursModule : ES3ComponentType
	{
		// Key for the SaveMembers output on write and the case label on read. Both sides use this
		// constant, so changing its value sends component data in existing saves to the default
		// skip branch.
		protected const string componentDataPropertyName = "componentData";

		public static ES3Type Instance = null;

		public ES3UserType_SlursModule() : base(typeof(Dalmelix.Player.SlursModule)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Player.SlursModule)obj;
            // IsActive is written as a plain property; the empty ES3Properties list does not
            // affect what these overrides write.
            writer.WriteProperty("IsActive", instance.IsActive);


            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state skips only the componentData property.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
        }

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Player.SlursModule)obj;
            await writer.WritePropertyAsync("IsActive", instance.IsActive);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
        }

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Player.SlursModule)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "IsActive":
						// Applied as soon as its key is read, so the order of keys in the save
						// decides when the setter runs relative to LoadMembers.
						instance.IsActive = reader.Read<System.Boolean>();
						break;
                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;
					default:
						// Skipping unknown keys keeps the reader aligned on the next property.
						reader.Skip();
						break;
				}
			}
        }
	}

	public class ES3UserType_SlursModuleArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Needs ES3UserType_SlursModule.Instance to be set before this constructor runs.
		/// </summary>
		public ES3UserType_SlursModuleArray() : base(typeof(Dalmelix.Player.SlursModule[]), ES3UserType_SlursModule.Instance)
		{
			Instance = this;
		}


	}
}
