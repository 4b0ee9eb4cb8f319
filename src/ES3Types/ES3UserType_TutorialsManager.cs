/*
 * Saves and restores a TutorialsManager component through Easy Save. The writers store the
 * identifier of the current tutorial when there is one, followed by any ISaveableComponent state.
 * On load, ReadComponent looks that identifier up as TutorialData in
 * Game.Instance.Database.Scriptables and spawns the tutorial it finds. Component data goes to
 * LoadMembers as it comes up.
 */
using Dalmelix.Tutorials;
using MELRALIX;
using Simplicity.Save;
using Sirenix.OdinInspector;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[] { "m_Tutorial" })]
	public class ES3UserType_TutorialsManager : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_TutorialsManager() : base(typeof(Dalmelix.Tutorials.TutorialsManager)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Tutorials.TutorialsManager)obj;

            // No current tutorial means no Tutorial key, so on load SpawnTutorial is not called.
            if (instance.CurrentTutorial != null)
                writer.WriteProperty("Tutorial", instance.CurrentTutorial.UniqueID.Identifier);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                // A null state skips only the componentData property.
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
        }

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
			var instance = (Dalmelix.Tutorials.TutorialsManager)obj;

            if (instance.CurrentTutorial != null)
                await writer.WritePropertyAsync("Tutorial", instance.CurrentTutorial.UniqueID.Identifier);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
			var instance = (Dalmelix.Tutorials.TutorialsManager)obj;
			foreach(var propertyName in reader.Properties)
			{
				switch(propertyName)
				{
					case "Tutorial":
                        string uniqueId = reader.Read<string>();
                        // An empty identifier, or one not found as TutorialData, spawns nothing.
                        if (!string.IsNullOrEmpty(uniqueId) && Game.Instance.Database.Scriptables.TryGet(uniqueId, out TutorialData data))
                            instance.SpawnTutorial(data);
						break;

                    case componentDataPropertyName:
                        // Named cData because every case of a switch shares one scope, and the out
                        // variable data above already uses that name.
                        object cData = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && cData != null)
                            saveable.LoadMembers(cData);
                        break;

                    default:
						// Keys other than Tutorial and componentData are skipped.
						reader.Skip();
						break;
				}
			}
		}
	}

	public class ES3UserType_TutorialsManagerArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_TutorialsManagerArray() : base(typeof(Dalmelix.Tutorials.TutorialsManager[]), ES3UserType_TutorialsManager.Instance)
		{
			Instance = this;
		}
	}
}
