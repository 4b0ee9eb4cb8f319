// Stand-in for Easy Save 3's ES3AutoSave, ES3Prefab and prefab list (save serializer): which components a scene object saves, prefabs a load re-creates.
using System.Collections.Generic;
using ES3Internal;
using UnityEngine;

public class ES3AutoSave : MonoBehaviour
{
    // Reference ids of GameObjects destroyed while saveDestroyed was set; the save manager saves, restores and clears it.
    public static readonly HashSet<long> destroyedIds = new HashSet<long>();

    public bool saveDestroyed = true;
    public List<Component> componentsToSave = new List<Component>();

    private void OnDestroy()
    {
        if (saveDestroyed)
            destroyedIds.Add(ES3ReferenceMgrBase.Current.Get(gameObject));
    }
}

namespace ES3Internal
{
    public class ES3Prefab : MonoBehaviour
    {
        public long prefabId;

        // This instance's GameObjects and components as the prefab made them (nested prefab instances left out), with their ids.
        internal readonly List<Object> objects = new List<Object>();

        private void Awake()
        {
            Collect(transform);
            foreach (var obj in objects)
                ES3ReferenceMgrBase.Current.Get(obj);
        }

        private void Collect(Transform node)
        {
            objects.Add(node.gameObject);
            objects.AddRange(node.GetComponents<Component>());
            foreach (Transform child in node)
            {
                if (!child.TryGetComponent(out ES3Prefab _))
                    Collect(child);
            }
        }
    }

    // The prefabs that a load may create again, found by their ES3Prefab.prefabId.
    public class ES3PrefabRegistry : MonoBehaviour
    {
        public List<ES3Prefab> prefabs = new List<ES3Prefab>();
    }
}
