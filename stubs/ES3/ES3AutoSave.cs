// Stand-in for Easy Save 3's ES3AutoSave and ES3Prefab components (save serializer): which components a scene object saves.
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
    }
}
