// Stand-in for Easy Save 3's ES3Internal.ES3ReferenceMgrBase (save serializer): stable positive ids for UnityEngine.Objects.
using System.Collections.Generic;

namespace ES3Internal
{
    public class ES3ReferenceMgrBase
    {
        private static ES3ReferenceMgrBase current;
        private readonly Dictionary<long, UnityEngine.Object> idToRef = new Dictionary<long, UnityEngine.Object>();
        private readonly Dictionary<UnityEngine.Object, long> refToId = new Dictionary<UnityEngine.Object, long>(ReferenceEqualityComparer.Instance);
        private long nextId = 1;

        public static ES3ReferenceMgrBase Current
        {
            get => current ??= new ES3ReferenceMgrBase();
            set => current = value;
        }

        // The object's id; an object seen for the first time gets the next free id. Null or destroyed gives -1.
        public long Get(UnityEngine.Object obj)
        {
            if (obj == null)
                return -1;
            return refToId.TryGetValue(obj, out var id) ? id : Add(obj);
        }

        public UnityEngine.Object Get(long id)
        {
            return Get(id, false);
        }

        // Null when the id is unknown or its object was destroyed.
        public UnityEngine.Object Get(long id, bool suppressWarnings)
        {
            if (idToRef.TryGetValue(id, out var obj) && obj != null)
                return obj;
            if (!suppressWarnings)
                ES3Debug.Log("No object with reference id " + id + ".");
            return null;
        }

        public long Add(UnityEngine.Object obj)
        {
            if (refToId.TryGetValue(obj, out var id))
                return id;
            while (idToRef.ContainsKey(nextId))
                nextId++;
            Add(obj, nextId);
            return nextId;
        }

        // Registers obj under id (e.g. a scene object's saved id, or a re-created prefab instance); replaces earlier pairings of either.
        public void Add(UnityEngine.Object obj, long id)
        {
            Remove(obj);
            if (idToRef.TryGetValue(id, out var previous))
                refToId.Remove(previous);
            idToRef[id] = obj;
            refToId[obj] = id;
        }

        public void Remove(UnityEngine.Object obj)
        {
            if (refToId.Remove(obj, out var id))
                idToRef.Remove(id);
        }

        public void Clear()
        {
            idToRef.Clear();
            refToId.Clear();
            nextId = 1;
        }
    }
}
