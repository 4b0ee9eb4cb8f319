/*
 * Saves and restores the InteractionEnabled flag of an NpcDialoguesBehaviour, along with any
 * members the component supplies through ISaveableComponent. The flag uses the built-in
 * ES3Type_bool. On load it is assigned straight to the property when its key is met, so no load
 * step runs after the loop. Properties with other names are skipped.
 */
using System.Threading.Tasks;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{"InteractionEnabled"})]
	public class ES3UserType_NpcDialoguesBehaviour : ES3ComponentType
	{
		public static ES3Type Instance;

        public ES3UserType_NpcDialoguesBehaviour() : base(typeof(Dalmelix.Gameplay.NPC.NpcDialoguesBehaviour))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
        	var instance = (Dalmelix.Gameplay.NPC.NpcDialoguesBehaviour)obj;
			// Saved under the same key that the reader matches.
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
			// Component data goes last; a null result from SaveMembers writes nothing more.
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (Dalmelix.Gameplay.NPC.NpcDialoguesBehaviour)obj;
			writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			var instance = (Dalmelix.Gameplay.NPC.NpcDialoguesBehaviour)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "InteractionEnabled":
						// Set immediately while reading; if the key is absent, the current value
						// stays as it is.
						instance.InteractionEnabled = reader.Read<bool>(ES3Type_bool.Instance);
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						// Null data is not passed on to LoadMembers.
						if (obj is Simplicity.Save.ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
        }
    }

    public class ES3UserType_NpcDialoguesBehaviourArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_NpcDialoguesBehaviour.Instance as it stands at construction, so that
		/// type must be created first.
		/// </summary>
		public ES3UserType_NpcDialoguesBehaviourArray() : base(typeof(Dalmelix.Gameplay.NPC.NpcDialoguesBehaviour[]), ES3UserType_NpcDialoguesBehaviour.Instance)
		{
			Instance = this;
		}
	}
}
