/*
 * Saves and loads a GameplayEventsListener with Easy Save, writing its StartTriggered and IsActive
 * flags as named properties. Reading restores StartTriggered directly but never assigns IsActive.
 * Instead, a listener saved as active is re-enabled through EnableListener once GameplayManager
 * reports loading finished, so its event subscription is rebuilt along with the flag.
 */
using System.Threading.Tasks;
using Dalmelix.Gameplay.Lockers;
using Dalmelix.Managers;
using ES3Types;

namespace Dalmelix.Gameplay.Lockers
{
    [UnityEngine.Scripting.Preserve]
    public class ES3_GameplayEventsListener : ES3ComponentType
    {
        /// <summary>
        /// Set by the constructor to the most recently constructed instance.
        /// </summary>
        public static ES3_GameplayEventsListener Instance;

        public ES3_GameplayEventsListener() : base(typeof(GameplayEventsListener)) { Instance = this; }


        protected override void WriteComponent(object obj, ES3Writer writer)
        {
            var instance = obj as GameplayEventsListener;
            // Objects that are not a GameplayEventsListener are written with no properties.
            if(instance == null)
                return;

            writer.WriteProperty(nameof(GameplayEventsListener.StartTriggered), instance.StartTriggered);
            writer.WriteProperty(nameof(GameplayEventsListener.IsActive), instance.IsActive);
        }
		
        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
            var instance = obj as GameplayEventsListener;
            if(instance == null)
                return;

            await writer.WritePropertyAsync(nameof(GameplayEventsListener.StartTriggered), instance.StartTriggered);
            await writer.WritePropertyAsync(nameof(GameplayEventsListener.IsActive), instance.IsActive);
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
            var instance = obj as GameplayEventsListener;
            // Starts false, so a save with no IsActive entry leaves the listener inactive.
            bool isActive = false;
            
            foreach (string propertyName in reader.Properties)
            {
                switch(propertyName)
                {
                    case nameof(GameplayEventsListener.StartTriggered):
                        bool startTriggered = reader.Read<System.Boolean>(ES3Type_bool.Instance);
                        if (instance != null)
                        {
                            instance.StartTriggered = startTriggered;
                        }
                        break;
                    case nameof(GameplayEventsListener.IsActive):
                        isActive = reader.Read<System.Boolean>(ES3Type_bool.Instance);

                        break;
                    // Unrecognised property names are skipped so they do not stop the read.
                    default:
                        reader.Skip();
                        break;
                }
            }
            
            // IsActive is not set here because EnableListener returns early when IsActive is
            // already true and would then never subscribe to its event listener.
            if (instance != null && isActive)
            {
                GameplayManager.LoadingFinished += instance.EnableListener;
            }
        }
    }
}
