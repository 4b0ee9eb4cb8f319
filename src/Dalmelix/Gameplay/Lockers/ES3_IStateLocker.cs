/*
 * Generic Easy Save component type for any IStateLocker subclass, storing only its StartTriggered
 * flag. A locker that already applied its default state therefore skips it again after a load.
 * Concrete subclasses only close the generic over a locker type.
 */
using System.Threading.Tasks;
using Dalmelix.Gameplay.Lockers;
using ES3Types;

namespace Dalmelix.Gameplay.Lockers
{
    public abstract class ES3_IStateLocker<TType> : ES3ComponentType where TType : IStateLocker
    {
        /// <summary>
        /// Each closed generic type has its own static field, holding that type's last constructed
        /// instance.
        /// </summary>
        public static ES3_IStateLocker<TType> Instance;
        public ES3_IStateLocker() : base(typeof(TType)) { Instance = this; }


        protected override void WriteComponent(object obj, ES3Writer writer)
        {
            var instance = obj as TType;
            // Objects of another type are written with no properties.
            if(instance == null)
                return;

            writer.WriteProperty(nameof(IStateLocker.StartTriggered), instance.StartTriggered);
        }
		
        protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
        {
            var instance = obj as TType;
            if(instance == null)
                return;

            await writer.WritePropertyAsync(nameof(IStateLocker.StartTriggered), instance.StartTriggered);
        }

        protected override void ReadComponent<T>(ES3Reader reader, object obj)
        {
            var instance = obj as TType;
            foreach (string propertyName in reader.Properties)
            {
                switch(propertyName)
                {
                    case nameof(IStateLocker.StartTriggered):
                        bool startTriggered = reader.Read<System.Boolean>(ES3Type_bool.Instance);
                        if (instance != null)
                        {
                            instance.StartTriggered = startTriggered;
                        }
                        break;
                    default:
                        // Any other saved property is skipped so the reader moves on to the next
                        // entry.
                        reader.Skip();
                        break;
                }
            }
        }
    }
}
