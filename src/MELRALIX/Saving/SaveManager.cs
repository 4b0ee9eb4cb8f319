using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalmelix.Managers;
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
        /// Writing the scene's saved components into the state file comes with the full saving.
        /// </summary>
        private void WriteSceneState(SaveSlotData slot, string path)
        {
        }

        /// <summary>
        /// Reading the scene's saved components from the state file comes with the full saving.
        /// </summary>
        private void ReadSceneState(SaveSlotData slot, string path)
        {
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
