/*
 * Saves and restores two flags of an NpcDialogue, IsRegistered and WasStartEnabled, together with
 * any members the component provides through ISaveableComponent. The reader gathers both flags
 * into locals while walking the saved properties and passes them to LoadState once the loop ends,
 * so their order in the file does not matter. A flag missing from the save reaches LoadState as
 * false.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace ES3Types
{
	[UnityEngine.Scripting.Preserve]
	[ES3PropertiesAttribute(new string[]{})]
	public class ES3UserType_NpcDialogue : ES3ComponentType
	{
		public static ES3Type Instance;

        public ES3UserType_NpcDialogue() : base(typeof(NpcDialogue))
        {
            Instance = this;
			priority = 1;
        }
        
        protected override void WriteComponent(object obj, ES3Writer writer)
        {
			var instance = (NpcDialogue)obj;
			// Both flags are written with the default type lookup for bool rather than an explicit
			// ES3Type.
			writer.WriteProperty("IsRegistered", instance.IsRegistered);
			writer.WriteProperty("WasStartEnabled", instance.WasStartEnabled);
			// Members supplied by the component are written last; a null result from SaveMembers
			// ends the write.
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				writer.WriteProperty(componentDataPropertyName, data);
			}
        }

        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
			var instance = (NpcDialogue)obj;
			await writer.WritePropertyAsync("IsRegistered", instance.IsRegistered);
			await writer.WritePropertyAsync("WasStartEnabled", instance.WasStartEnabled);
			if (obj is Simplicity.Save.ISaveableComponent saveableComponent) {
				var data = saveableComponent.SaveMembers();
				if (data == null) return;
				await writer.WritePropertyAsync(componentDataPropertyName, data);
			}
		}

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
			bool isRegistered = false;
			bool wasStartEnabled = false;
			var instance = (NpcDialogue)obj;
			foreach(string propertyName in reader.Properties)
			{
				switch (propertyName)
				{
					case "IsRegistered":
						isRegistered = reader.Read<bool>();
						break;
					case "WasStartEnabled":
						wasStartEnabled = reader.Read<bool>();
						break;
					case componentDataPropertyName:
						var componentData = reader.Read<object>();
						if (obj is Simplicity.Save.ISaveableComponent saveableComponent && componentData != null) saveableComponent.LoadMembers(componentData);
						break;
					default:
						reader.Skip();
						break;
				}
			}
			// Called even when neither flag was found; in that case it receives false for both.
			instance.LoadState(isRegistered, wasStartEnabled);
        }
    }

    public class ES3UserType_NpcDialogueArray : ES3ArrayType
	{
		public static ES3Type Instance;

		/// <summary>
		/// Takes ES3UserType_NpcDialogue.Instance as it stands at construction, so that type must
		/// be created first.
		/// </summary>
		public ES3UserType_NpcDialogueArray() : base(typeof(NpcDialogue[]), ES3UserType_NpcDialogue.Instance)
		{
			Instance = this;
		}
	}
}
