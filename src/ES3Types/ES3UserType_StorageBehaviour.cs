/*
 * Saves and restores the contents of a StorageBehaviour through Easy Save. The writers store the
 * interaction flag, then two parallel lists: the ids of occupied slots and the Easy Save reference
 * ids of the GameObjects held in them. Any ISaveableComponent state follows. ReadComponent first
 * collects every value into locals whatever order the properties arrive in. Only after the loop
 * does it set InteractionEnabled and call LoadState with both lists, which leaves rebuilding the
 * slots to StorageBehaviour. The object references rely on the current ES3ReferenceMgrBase both
 * when saving and when loading.
 */
using ES3Internal;
using Dalmelix.Gameplay.Storage;
using MELRALIX;
using Simplicity.Save;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;

namespace ES3Types
{
	[UnityEngine.Scripting.PreserveAttribute]
	[ES3PropertiesAttribute(new string[] { })]
	public class ES3UserType_StorageBehaviour : ES3ComponentType
	{
		public static ES3Type Instance = null;

		public ES3UserType_StorageBehaviour() : base(typeof(Dalmelix.Gameplay.Storage.StorageBehaviour)){ Instance = this; priority = 1; }

		protected override void WriteComponent(object obj, ES3Writer writer)
		{
            var instance = (Dalmelix.Gameplay.Storage.StorageBehaviour)obj;
            // The bool serializer is named explicitly, and the read side uses the same one.
            writer.WriteProperty("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

            // Free slots are dropped, so only occupied slots are stored, each as an (id, item)
            // pair.
            var instancesToSave = instance
                .StoredItems.Where(x => !x.IsFree)
                .Select(x => (id: x.Id, item: x.Item));

            // The two lists stay index-aligned: with slots 0, 1 and 2 where slot 1 is free, ids is
            // [0, 2] and refs is [ref of item 0, ref of item 2].
            var gameObjectIds = new List<int>();
            var gameObjectRefs = new List<long>();
            foreach (var (id, item) in instancesToSave)
            {
                // Returns the reference id the scene's reference manager holds for the item's
                // GameObject; LoadState receives these ids to find the objects again.
                var objRef = ES3ReferenceMgrBase.Current.Get(item.gameObject);
                gameObjectIds.Add(id);
                gameObjectRefs.Add(objRef);
            }

            // Lists are written even when empty, so a storage with no items saves ids [] and refs
            // [].
            writer.WriteProperty("ids", gameObjectIds);
            writer.WriteProperty("refs", gameObjectRefs);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                // A null state skips only the trailing componentData property.
                if(state == null) return;
                writer.WriteProperty<object>(componentDataPropertyName, state);
            }
        }

		protected override async Task WriteComponentAsync(object obj, ES3Writer writer)
		{
            var instance = (Dalmelix.Gameplay.Storage.StorageBehaviour)obj;
            // Same order and keys as WriteComponent, with awaited writes.
            await writer.WritePropertyAsync("InteractionEnabled", instance.InteractionEnabled, ES3Type_bool.Instance);

            var instancesToSave = instance
                .StoredItems.Where(x => !x.IsFree)
                .Select(x => (id: x.Id, item: x.Item));

            var gameObjectIds = new List<int>();
            var gameObjectRefs = new List<long>();
            foreach (var (id, item) in instancesToSave)
            {
                var objRef = ES3ReferenceMgrBase.Current.Get(item.gameObject);
                gameObjectIds.Add(id);
                gameObjectRefs.Add(objRef);
            }

            await writer.WritePropertyAsync("ids", gameObjectIds);
            await writer.WritePropertyAsync("refs", gameObjectRefs);

            if (obj is ISaveableComponent saveableComponent)
            {
                var state = saveableComponent.SaveMembers();
                if(state == null) return;
                await writer.WritePropertyAsync<object>(componentDataPropertyName, state);
            }
        }

		protected override void ReadComponent<T>(ES3Reader reader, object obj)
		{
            // Defaults used when a property is missing from the save: empty lists, and interaction
            // enabled.
            List<long> refs = new List<long>();
            List<int> ids = new List<int>();
            bool interactionEnabled = true;

            var instance = (Dalmelix.Gameplay.Storage.StorageBehaviour)obj;
            foreach(var propertyName in reader.Properties)
            {
                switch(propertyName)
                {
                    case "InteractionEnabled":
                        interactionEnabled = reader.Read<bool>(ES3Type_bool.Instance);
                        break;

                    case "ids":
                        // Each list replaces its default as a whole; LoadState expects ids and
                        // refs to be the same length and index-aligned as they were written.
                        ids = reader.Read<List<int>>();
                        break;

                    case "refs":
                        refs = reader.Read<List<long>>();
                        break;

                    case componentDataPropertyName:
                        object data = reader.Read<object>();
                        if (obj is ISaveableComponent saveable && data != null)
                            saveable.LoadMembers(data);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            // Applied after the loop so the result does not depend on the order of the properties,
            // and LoadState receives both lists together.
            instance.InteractionEnabled = interactionEnabled;
            instance.LoadState(refs, ids);
        }
	}

	public class ES3UserType_StorageBehaviourArray : ES3ArrayType
	{
		public static ES3Type Instance;

		public ES3UserType_StorageBehaviourArray() : base(typeof(Dalmelix.Gameplay.Storage.StorageBehaviour[]), ES3UserType_StorageBehaviour.Instance)
		{
			Instance = this;
		}
	}
}
