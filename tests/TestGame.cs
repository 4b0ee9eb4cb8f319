using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game once per test run through the host's own start (the main menu), and gives each test
    /// a freshly loaded game room (the game's own scene loader replaces the previous scene).
    /// </summary>
    public static class TestGame
    {
        private static bool _booted;

        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);

        /// <summary>The scene the host's start loaded.</summary>
        public static string StartScene { get; private set; }

        public static void Start()
        {
            if (!_booted)
            {
                // Tests clear save slots before anything is saved.
                Directory.CreateDirectory(Path.Combine(DataPath, "Saves"));
                Content.Root = Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "assets");
                Host.Program.Boot(DataPath);
                StartScene = MELRALIX.Game.Instance.SceneLoader.Current.Name;
                _booted = true;
            }
            MELRALIX.Game.Instance.SaveManager.SetupNewGame();
            PolymindGames.InputSystem.InputManager.Reset();
            Host.Program.LoadGameRoom();
        }

        private static string SourcePath([CallerFilePath] string path = null) => path;

        public static void Frames(int count) => EngineLoop.Run(count);

        public static void Seconds(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds * 60f) + 1);
    }
}
