/*
 * Lazily created singleton that boots the core services. The first read of Instance loads the
 * Database asset synchronously through Addressables. It then instantiates the manager prefabs
 * under a persistent root, fetches user preferences, runs Setup on every Job and Quest scriptable,
 * and hooks the application quit and log events. Quitting is delayed by one frame: the first quit
 * request is refused and audio is stopped, then a scheduled forced quit clears memory. Every log
 * message is appended to a static buffer, which GameLogs exposes.
 */
using Dalmelix.Jobs;
using MELRALIX.Audio;
using MELRALIX.Data.Scriptables;
using MELRALIX.Progress;
using MELRALIX.Saving;
using MELRALIX.ScenesManagment;
using Dalmelix.Setup;
using System;
using System.Text;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using Dalmelix.Quests;

namespace MELRALIX
{
    public class Game
    {
        private static Game _instance;
        public static Game Instance
        {
            get
            {
                if (_instance == null) CreateInstance();

                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }
        public Dalmelix.Setup.Database Database { get; private set; }
        public AudioController AudioController { get; private set; }
        public SceneLoader SceneLoader { get; private set; }
        public Progress.UserPreferences Preferences { get; private set; }
        public SaveManager SaveManager { get; private set; }
        public SteamManager SteamManager { get; private set; }
        /// <summary>
        /// True only when all four GPU capabilities are present and the shader level is 45 or
        /// higher.
        /// </summary>
        public static bool VolumetricsAvailable => SystemInfo.supportsRenderTargetArrayIndexFromVertexShader && 
            SystemInfo.supportsComputeShaders && 
            SystemInfo.supports3DTextures && 
            SystemInfo.graphicsShaderLevel >= 45;
        public static bool IsQuitting { get; private set; }
        /// <summary>
        /// Reading this creates the game if it does not exist yet.
        /// </summary>
        public static bool IsSceneLoading => Instance.SceneLoader.IsLoading;

        public GameInitializationData GameInitializationData { get; private set; } = new GameInitializationData();

        static readonly StringBuilder _playerLogs = new();
        public static string GameLogs
        {
            get
            {
                if (_playerLogs == null)
                    return string.Empty;

                return _playerLogs.ToString();
            }
        }

        public Game()
        {
            // Assigned before Setup, so code reached from Setup that reads Game.Instance gets this
            // object instead of building another one.
            _instance = this;

            Setup();
        }

        public static void CreateInstance()
        {
            new Game();
        }

        private Transform m_Root;
        private void Setup()
        {
            SpawnRoot();

            // WaitForCompletion blocks the main thread until the Database asset is loaded.
            Database = Addressables.LoadAssetAsync<Dalmelix.Setup.Database>("Database").WaitForCompletion();
            SteamManager = GameObject.Instantiate(Database.Setup.SteamManager, m_Root);
            AudioController = GameObject.Instantiate(Database.Setup.AudioController, m_Root);
            SceneLoader = GameObject.Instantiate(Database.Setup.SceneLoader, m_Root);
            // Every manager is parented to the persistent root, so it survives scene loads.
            SaveManager = GameObject.Instantiate(Database.Setup.SaveManager, m_Root);

            // UserPreferences reads Game.Instance.Database and AudioController, so both must
            // already be assigned here.
            Preferences = UserPreferences.Instance;

            foreach (var job in Database.Scriptables.GetAll<Job>())
            {
                job.Setup();
            }

            foreach (var quest in Database.Scriptables.GetAll<Quest>())
            {
                quest.Setup();
            }

            Application.quitting += OnApplicationQuiting;
            Application.wantsToQuit += OnApplicationWantsQuit;
            Application.logMessageReceived += OnMessageReceived;
        }

        private void OnApplicationQuiting()
        {
            IsQuitting = true;
            Application.logMessageReceived -= OnMessageReceived;
        }

        static bool _shouldQuit;
        private bool OnApplicationWantsQuit()
        {
            AudioController?.StopAllAudioSources();

            // The second request, made by ForceQuit, is allowed through.
            if (_shouldQuit)
                return true;

            _shouldQuit = true;
            Debug.Log("Quitting");
            // Refuses this quit and calls ForceQuit on the next frame.
            Invoker.InvokeNextFrame(ForceQuit);

            return false;
        }

        private void ForceQuit()
        {
            Game.ClearMemory();
            // Calling Application.Quit triggers wantsToQuit again, and since _shouldQuit is now
            // true the quit goes ahead.
            Application.Quit();
        }

        void OnMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Stores each message followed by its stack trace. The buffer keeps growing for the
            // whole session.
            _playerLogs.AppendLine(condition + Environment.NewLine + stackTrace);
        }

        private void SpawnRoot()
        {
            var root = new GameObject("GAME_ROOT");
            // DontDestroyOnLoad keeps the root, and the managers under it, across scene changes.
            GameObject.DontDestroyOnLoad(root);

            m_Root = root.transform;
        }

        public static void ClearMemory()
        {
            // Runs a managed garbage collection before unloading unused assets.
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
    }
}
