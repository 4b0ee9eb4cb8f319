// The start: a console program that plays the Unity player's part (see ../shared/DESIGN.md, "The start").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IngameDebugConsole;
using MELRALIX;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        private const int FramesPerLine = 120;

        public static int Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };

            Boot();
            reader.Start();
            Run(lines);
            return 0;
        }

        /// <summary>Sets the engine stand-in going, lets the game start itself (Game.Instance) and loads the game room.</summary>
        public static void Boot(string persistentDataPath = null)
        {
            EngineLoop.Start(persistentDataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"));
            Addressables.LoadHook = (key, type) => Content.Load(key?.ToString(), type);
            Resources.LoadHook = (path, type) => Content.Exists(path) ? Content.Load(path, type) : null;
            LocalizationSettings.StringTableLoader = LoadStringTable;
            // An asset table is a string table whose entries are asset keys.
            LocalizationSettings.AssetTableLoader = (locale, table, entry, type) =>
                LoadStringTable(locale, table) is { } keys && keys.TryGetValue(entry, out string key) ? Content.Load(key, type) : null;
            SceneManager.SceneLoadHandler = (scene, mode) => CreateScene(scene.name);

            _ = Game.Instance;
            LoadGameRoom();
        }

        /// <summary>Loads the game room through the game's own scene loader and steps until its managers are set up.</summary>
        public static void LoadGameRoom()
        {
            Game game = Game.Instance;
            game.SceneLoader.LoadScene(game.Database.Scenes.GameRoom);
            while (game.SceneLoader.IsLoading)
                EngineLoop.Step();
            EngineLoop.Step();
        }

        /// <summary>A scene is not a file here: its root objects are the prefab assets/Scenes/&lt;name&gt;.json.</summary>
        private static void CreateScene(string name)
        {
            string key = "Scenes/" + name;
            if (Content.Exists(key))
                UnityEngine.Object.Instantiate(Content.Load<GameObject>(key)).name = name;
        }

        private static IDictionary<string, string> LoadStringTable(string locale, string table)
        {
            string path = Path.Combine(Content.Root, "Localization", locale, table + ".json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null;
        }

        /// <summary>Runs the queued console lines between frames; ends with the input or the game.</summary>
        public static void Run(BlockingCollection<string> lines)
        {
            while (!EngineLoop.IsQuitting)
            {
                // A typed line is followed by two seconds of play, as a person types the next one after
                // seeing the game answer; piped input then runs like typed input.
                if (lines.TryTake(out string line) && !string.IsNullOrWhiteSpace(line))
                {
                    DebugLogConsole.ExecuteCommand(line);
                    EngineLoop.Run(FramesPerLine);
                    continue;
                }
                EngineLoop.Step();
                if (lines.IsCompleted)
                    break;
                if (lines.Count == 0)
                    Thread.Sleep(1);
            }
            EngineLoop.Run(2);
        }
    }
}
