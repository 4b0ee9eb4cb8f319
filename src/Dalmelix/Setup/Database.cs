/*
 * Holds what the game reads from one asset: service prefabs, the scene list, tuning values, the
 * scriptable registry, task sounds, plate materials and tire names. Each group is a serializable
 * nested class. It is kept in a private field and exposed through a getter-only property, so
 * callers can change a group's contents but cannot swap the group itself. Field initializers give
 * a newly created asset non-null groups.
 */
using System;
using System.Collections.Generic;
using Dalmelix.Vehicles;
using MELRALIX;
using MELRALIX.Audio;
using MELRALIX.Saving;
using MELRALIX.ScenesManagment;
using UnityEngine;
using UnityEngine.Localization;

namespace Dalmelix.Setup
{
    /// <summary>
    /// The game's root asset (Addressables key "Database"): the service prefabs, the scenes, the
    /// settings, and every unique scriptable.
    /// </summary>
    public class Database : ScriptableObject
    {
        [Serializable]
        public class ServicesSetup
        {
            /// <summary>
            /// Prefab references for the game's services, one field per service.
            /// </summary>
            public SteamManager SteamManager;
            public AudioController AudioController;
            public SceneLoader SceneLoader;
            public SaveManager SaveManager;
        }

        [Serializable]
        public class AudioSetup
        {
            public AudioReference TaskCompleted;
            public AudioReference TaskMessCompleted;
            public AudioReference TaskFailed;
        }

        [Serializable]
        public class RegistrationPlatesSetup
        {
            /// <summary>
            /// Random.Range with int bounds excludes the upper bound, so with three materials
            /// GetRandom picks index 0, 1 or 2 with equal chance.
            /// </summary>
            public List<Material> List = new List<Material>();

            /// <summary>
            /// Null when the list is empty.
            /// </summary>
            public Material GetRandom() => List.Count == 0 ? null : List[UnityEngine.Random.Range(0, List.Count)];
        }

        [Serializable]
        public class LocalizationSetup
        {
            [Serializable]
            public class TireName
            {
                public WheelIdentifier Wheel;
                public LocalizedString Name;
            }

            public List<TireName> TireNames = new List<TireName>();

            /// <summary>
            /// Falls back to the wheel's code name when no text is set for it.
            /// </summary>
            public string GetLocalizedTireName(WheelIdentifier wheel)
            {
                // Find returns the first entry for the wheel, so any later duplicate entry is
                // never read. No matching entry gives null, which takes the fallback below.
                TireName entry = TireNames.Find(x => x.Wheel == wheel);
                return entry?.Name != null ? entry.Name.GetLocalizedString() : wheel.ToString();
            }
        }

        [SerializeField] private ServicesSetup _setup = new ServicesSetup();
        [SerializeField] private Scenes _scenes = new Scenes();
        [SerializeField] private GameSettings _settings = new GameSettings();
        [SerializeField] private UniqueScriptablesDatabase _scriptables = new UniqueScriptablesDatabase();
        [SerializeField] private AudioSetup _audio = new AudioSetup();
        [SerializeField] private RegistrationPlatesSetup _registrationPlates = new RegistrationPlatesSetup();
        [SerializeField] private LocalizationSetup _localization = new LocalizationSetup();

        public ServicesSetup Setup => _setup;
        public Scenes Scenes => _scenes;
        public GameSettings Settings => _settings;
        public UniqueScriptablesDatabase Scriptables => _scriptables;
        public AudioSetup Audio => _audio;
        public RegistrationPlatesSetup RegistrationPlates => _registrationPlates;
        public LocalizationSetup Localization => _localization;
    }
}
