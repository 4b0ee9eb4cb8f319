using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalmelix.Managers;
using ES3Internal;
using Newtonsoft.Json;
using Simplicity.SaveSystem.UI;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace MELRALIX.Saving
{
    /// <summary>
    /// The save slots (manual ones, the auto save and the quick save), saving and loading them,
    /// and the lockers that forbid saving while something is in progress. Each slot keeps its
    /// metadata in "<file>.json" and the scene's state in "<file>.sav" in the saves folder.
    /// </summary>
    public class SaveManager : MonoBehaviour
    {
        [SerializeField] private int _manualSlots = 6;
        [SerializeField] private string _savesFolder = "Saves";

        private readonly StringLocker _lockers = new StringLocker();
        private readonly List<SaveSlotData> _slots = new List<SaveSlotData>();
        private readonly HashSet<long> _sceneIds = new HashSet<long>();
        private bool _isSaving;

        public event UnityAction<ISaveData> SaveStarted;
        public event UnityAction<ISaveData> SaveCompleted;

        public IEnumerable<ISaveData> SavesData => Slots;
        public SaveSlotData AutoSaveSlot => Slots.First(x => x.SaveType == SaveType.AutoSave);
        public SaveSlotData QuickSaveSlot => Slots.First(x => x.SaveType == SaveType.QuickSave);

        /// <summary>
        /// False while a locker is held, a save runs, a scene loads, or no gameplay scene is
        /// running.
        /// </summary>
        public bool IsSavingAllowed => !_lockers.IsLocked && !_isSaving && !Game.IsSceneLoading
                                       && GameplayManager.IsInitialized && !GameplayManager.IsLoading;

        private string SavesPath => Path.Combine(Application.persistentDataPath, _savesFolder);

        private List<SaveSlotData> Slots
        {
            get
            {
                if (_slots.Count == 0)
                    ReadSlots();

                return _slots;
            }
        }

        public void AddLocker(Object locker) => _lockers.AddLocker(locker);

        public void RemoveLocker(Object locker) => _lockers.RemoveLocker(locker);

        public IEnumerable<string> GetLockers() => _lockers.Lockers;

        public bool HasAnySave() => Slots.Any(x => x.HasData);

        public void SetupNewGame()
        {
            Game.Instance.GameInitializationData.SaveData = null;
        }

        public void QuickSave() => Save(QuickSaveSlot);

        public void LoadQuickSave() => Load(QuickSaveSlot);

        /// <summary>
        /// Loads the newest save of any type.
        /// </summary>
        public void LoadLastSave()
        {
            SaveSlotData last = Slots.Where(x => x.HasData).OrderByDescending(x => x.SaveTime).FirstOrDefault();

            if (last != null)
                Load(last);
        }

        public void Save(SaveSlotData slot)
        {
            if (slot == null)
                return;

            if (!IsSavingAllowed)
            {
                Debug.LogWarning($"Saving is not allowed now ({string.Join(", ", _lockers.Lockers)})");
                return;
            }

            _isSaving = true;
            SaveStarted?.Invoke(slot);

            try
            {
                Directory.CreateDirectory(SavesPath);

                WriteSceneState(slot, GetPath(slot, ".sav"));

                slot.Title = slot.SaveType == SaveType.ManualSave ? $"Save {slot.SlotID + 1}" : slot.SaveType.ToString();
                slot.PlayTime = GameplayManager.TryGetManager(out IGameplayDataManager data) ? data.PlayTime : 0f;
                slot.SaveTime = DateTime.Now;
                slot.HasData = true;

                File.WriteAllText(GetPath(slot, ".json"), JsonConvert.SerializeObject(slot));
            }
            finally
            {
                _isSaving = false;
                SaveCompleted?.Invoke(slot);
            }
        }

        /// <summary>
        /// Loads the gameplay scene with the slot waiting in the initialization data; the scene
        /// reads it while GameplayManager.IsLoading.
        /// </summary>
        public void Load(SaveSlotData slot)
        {
            if (slot == null || !slot.HasData)
                return;

            Game.Instance.GameInitializationData.SaveData = slot;
            Game.Instance.SceneLoader.LoadScene(Game.Instance.Database.Scenes.GameRoom, true, true);
        }

        public void Clear(SaveSlotData slot)
        {
            if (slot == null)
                return;

            File.Delete(GetPath(slot, ".json"));
            File.Delete(GetPath(slot, ".sav"));
            slot.Clear();
        }

        /// <summary>
        /// Reads the slot's scene state into the running gameplay scene.
        /// </summary>
        public void ReadSceneState(SaveSlotData slot)
        {
            ReadSceneState(slot, GetPath(slot, ".sav"));
        }

        /// <summary>
        /// Gives every object of a gameplay scene that just loaded an id made from its place in
        /// the hierarchy, so the same object has the same id when a save is read in a later run;
        /// forgets the destroyed objects and lockers of the scene before.
        /// </summary>
        public void RegisterScene(GameObject root)
        {
            ES3ReferenceMgrBase.Current.Clear();
            ES3AutoSave.destroyedIds.Clear();
            _sceneIds.Clear();
            // Holders of the scene left behind are gone with it.
            _lockers.Lockers.Clear();
            RegisterSceneObject(root.transform, root.name);
        }

        private void RegisterSceneObject(Transform node, string path)
        {
            AddSceneId(node.gameObject, path);

            Component[] components = node.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
                AddSceneId(components[i], $"{path}:{components[i].GetType().FullName}#{components.Take(i).Count(x => x.GetType() == components[i].GetType())}");

            for (int i = 0; i < node.childCount; i++)
                RegisterSceneObject(node.GetChild(i), $"{path}/{node.GetChild(i).name}#{i}");
        }

        private void AddSceneId(Object obj, string path)
        {
            // FNV-1a; the high bit range keeps these ids apart from the small ones given to
            // objects made at run time.
            ulong hash = 14695981039346656037UL;
            foreach (char c in path)
                hash = (hash ^ c) * 1099511628211UL;

            long id = (long)(hash >> 2) | (1L << 61);
            ES3ReferenceMgrBase.Current.Add(obj, id);
            _sceneIds.Add(id);
        }

        /// <summary>
        /// Writes, in this order, the prefab instances (to make again on load),
        /// the scene objects destroyed since the scene loaded, and once each component that an
        /// ES3AutoSave lists, keyed by its reference id (the game room's Save object lists the
        /// managers).
        /// </summary>
        private void WriteSceneState(SaveSlotData slot, string path)
        {
            ES3ReferenceMgrBase refs = ES3ReferenceMgrBase.Current;
            var saved = new HashSet<long>(_sceneIds);
            var instances = new List<SavedPrefab>();

            foreach (ES3Prefab prefab in FindObjectsByType<ES3Prefab>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var instance = new SavedPrefab
                {
                    Prefab = prefab.prefabId,
                    Parent = refs.Get(prefab.transform.parent),
                    Depth = prefab.GetComponentsInParent<Transform>(true).Length,
                    Position = prefab.transform.position,
                    Rotation = prefab.transform.rotation,
                    Ids = prefab.objects.Select(x => refs.Get(x)).ToList(),
                };
                instances.Add(instance);
                saved.UnionWith(instance.Ids);
            }

            using ES3Writer writer = ES3Writer.Create(path);
            writer.Write<List<SavedPrefab>>("prefabs", instances.OrderBy(x => x.Depth).ToList());
            writer.Write<List<long>>("destroyed", ES3AutoSave.destroyedIds.Where(_sceneIds.Contains).ToList());

            foreach (ES3AutoSave autoSave in FindObjectsByType<ES3AutoSave>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                foreach (Component component in autoSave.componentsToSave)
                {
                    long id = refs.Get(component);

                    if (component != null && saved.Remove(id))
                        writer.Write<Component>(id.ToString(), component);
                }
            }

            writer.Save();
        }

        private void ReadSceneState(SaveSlotData slot, string path)
        {
            using ES3Reader reader = ES3Reader.Create(path);

            if (reader == null)
            {
                Debug.LogError($"Save {slot.FileName} has no state file: a new game starts instead");
                return;
            }

            foreach (string key in reader.Properties)
            {
                switch (key)
                {
                    case "prefabs":
                        reader.ReadKey<List<SavedPrefab>>().ForEach(CreateInstance);
                        break;
                    case "destroyed":
                        foreach (long id in reader.ReadKey<List<long>>())
                        {
                            if (ES3ReferenceMgrBase.Current.Get(id, true) is GameObject destroyed)
                                Destroy(destroyed);
                        }
                        break;
                    default:
                        // Read into the component that holds the saved id.
                        reader.ReadKey<object>();
                        break;
                }
            }
        }

        /// <summary>
        /// Makes a saved prefab instance again and gives its objects their saved ids; the ones
        /// destroyed before the save are destroyed, and nested prefab instances go, as each that
        /// was saved is made from its own record.
        /// </summary>
        private void CreateInstance(SavedPrefab saved)
        {
            ES3Prefab prefab = FindAnyObjectByType<ES3PrefabRegistry>()?.prefabs.Find(x => x != null && x.prefabId == saved.Prefab);

            if (prefab == null)
            {
                Debug.LogError($"No registered prefab with id {saved.Prefab}");
                return;
            }

            var parent = ES3ReferenceMgrBase.Current.Get(saved.Parent, true) as Transform;
            ES3Prefab instance = Instantiate(prefab, saved.Position, saved.Rotation, parent);

            // An instance placed in the scene gives way, under its name, to the one made from its
            // record (a part slot removes its default part while a game loads).
            if (_sceneIds.Contains(saved.Ids[0]) && ES3ReferenceMgrBase.Current.Get(saved.Ids[0], true) is GameObject placed)
            {
                instance.name = placed.name;
                Destroy(placed);
            }

            for (int i = 0; i < instance.objects.Count && i < saved.Ids.Count; i++)
            {
                if (saved.Ids[i] > 0)
                    ES3ReferenceMgrBase.Current.Add(instance.objects[i], saved.Ids[i]);
                else if (instance.objects[i] is GameObject removed)
                    Destroy(removed);
            }

            foreach (ES3Prefab nested in instance.GetComponentsInChildren<ES3Prefab>(true))
            {
                if (nested == instance)
                    continue;

                if (nested.TryGetComponent(out ES3AutoSave autoSave))
                    autoSave.saveDestroyed = false;

                Destroy(nested.gameObject);
            }
        }

        [Serializable]
        private class SavedPrefab
        {
            public long Prefab;
            public long Parent;
            public int Depth;
            public Vector3 Position;
            public Quaternion Rotation;
            public List<long> Ids;
        }

        private void ReadSlots()
        {
            _slots.Clear();

            for (int i = 0; i < _manualSlots; i++)
                _slots.Add(new SaveSlotData(i, SaveType.ManualSave, $"save_{i}"));

            _slots.Add(new SaveSlotData(_manualSlots, SaveType.AutoSave, "autosave"));
            _slots.Add(new SaveSlotData(_manualSlots + 1, SaveType.QuickSave, "quicksave"));

            foreach (SaveSlotData slot in _slots)
            {
                string path = GetPath(slot, ".json");

                if (!File.Exists(path))
                    continue;

                try
                {
                    slot.CopyFrom(JsonConvert.DeserializeObject<SaveSlotData>(File.ReadAllText(path)));
                }
                catch (JsonException e)
                {
                    Debug.LogError($"Save slot {slot.FileName} unreadable: {e.Message}");
                }
            }
        }

        private string GetPath(SaveSlotData slot, string extension) => Path.Combine(SavesPath, slot.FileName + extension);
    }
}
