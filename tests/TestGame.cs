using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game once per test run through the host's own start, and gives each test a freshly
    /// loaded game room (the game's own scene loader replaces the previous room).
    /// </summary>
    public static class TestGame
    {
        private static bool _booted;

        public static string DataPath { get; } = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);

        public static void Start()
        {
            if (!_booted)
            {
                Directory.CreateDirectory(DataPath);
                Content.Root = Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "assets");
                Host.Program.Boot(DataPath);
                _booted = true;
                return;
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
