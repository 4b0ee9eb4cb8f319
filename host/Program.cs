// The start: a console program that plays the Unity player's part (see ../shared/DESIGN.md, "The start").
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Globalization;
using IngameDebugConsole;
using MELRALIX;
using Newtonsoft.Json;
using PolymindGames;
using PolymindGames.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;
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

        /// <summary>Sets the engine stand-in going, lets the game start itself (Game.Instance) and loads the main menu, where the Unity player's game starts.</summary>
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
            LoadScene(Game.Instance.Database.Scenes.MainMenu);
        }

        /// <summary>Loads the game room through the game's own scene loader and steps until its managers are set up.</summary>
        public static void LoadGameRoom() => LoadScene(Game.Instance.Database.Scenes.GameRoom);

        private static void LoadScene(Dalmelix.Setup.SceneReference scene)
        {
            Game game = Game.Instance;
            game.SceneLoader.LoadScene(scene);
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

        /// <summary>Runs one typed line: the player's input or a console command, then two seconds of play.</summary>
        public static void RunLine(string line)
        {
            if (!PlayInput(line))
                DebugLogConsole.ExecuteCommand(line);
            EngineLoop.Run(FramesPerLine);
        }

        /// <summary>
        /// Plays the player's keys, mouse and UI clicks, as the Unity player turns them into the game's input:
        /// look &lt;path&gt; [x,y,z], interact, press &lt;input&gt; [seconds], hold/release &lt;input&gt;, click &lt;path&gt;, type &lt;path&gt; &lt;text&gt;,
        /// set &lt;path&gt; &lt;value&gt;, escape, wait &lt;seconds&gt;. Any other line is a console command (false).
        /// </summary>
        private static bool PlayInput(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            float seconds = 0f;
            switch (words[0])
            {
                case "look":
                    Look(arg, rest);
                    return true;
                case "interact":
                    if (!Player.LocalPlayer.GetModule<InteractionHandler>().Interact())
                        Debug.LogWarning("Nothing to interact with");
                    return true;
                // press <input> [seconds] [value]: a value "x,y" is a stick or keys' direction, a number an axis.
                case "press" when arg != null && (rest == null || Number(rest.Split(' ')[0], out seconds)):
                    if (Input(arg) is { } pressed)
                    {
                        Hold(pressed, rest?.Split(' ').ElementAtOrDefault(1));
                        EngineLoop.Run(Math.Max(1, Mathf.CeilToInt(seconds * 60f)));
                        pressed.Fire(InputActionPhase.Canceled);
                    }
                    return true;
                // Held over the lines that follow (the player looks elsewhere meanwhile) until released.
                case "hold" when arg != null:
                    if (Input(arg) is { } held)
                        Hold(held);
                    return true;
                case "release" when arg != null:
                    Input(arg)?.Fire(InputActionPhase.Canceled);
                    return true;
                case "click" when arg != null:
                    Button button = Find<Button>(arg);
                    if (button != null && button.interactable)
                        button.onClick.Invoke();
                    else if (button != null)
                        Debug.LogWarning($"{arg} cannot be clicked now");
                    return true;
                case "type" when arg != null:
                    if (Find<TMP_InputField>(arg) is { } field)
                        field.text = rest ?? string.Empty;
                    return true;
                case "set" when rest != null:
                    Set(arg, rest);
                    return true;
                case "escape":
                    InputManager.PressEscape();
                    return true;
                case "wait" when Number(arg, out seconds):
                    EngineLoop.Run(Mathf.CeilToInt(seconds * 60f));
                    return true;
                default:
                    return false;
            }
        }

        // The view turns to the object, or to a point "x,y,z" in its own space as a mouse aims at any point of a
        // surface, and the player hovers its hoverable (its own or its nearest parent's).
        private static void Look(string path, string point = null)
        {
            GameObject target = path == null ? null : Find<Transform>(path)?.gameObject;
            if (path != null && target == null)
                return;
            float[] xyz = point?.Split(',').Select(v => Number(v, out float n) ? n : 0f).ToArray();
            Vector3 aim = target == null ? default
                : xyz?.Length == 3 ? target.transform.TransformPoint(xyz[0], xyz[1], xyz[2]) : target.transform.position;
            Player player = Player.LocalPlayer;
            if (target != null && aim != player.ViewTransform.position)
                player.ViewTransform.rotation = Quaternion.LookRotation(aim - player.ViewTransform.position);
            player.GetModule<InteractionHandler>().SetHoverTarget(target == null ? null : target.GetComponentInParent<IHoverable>());
        }

        private static InputAction Input(string input)
        {
            if (input != null && Content.Exists(input) && Content.Load<InputActionReference>(input) is { } reference)
                return reference.action;
            Debug.LogWarning($"No input named {input}");
            return null;
        }

        private static void Hold(InputAction action, string value = null)
        {
            float[] axes = value?.Split(',').Select(v => Number(v, out float n) ? n : 0f).ToArray();
            object read = axes == null ? null : axes.Length == 1 ? axes[0] : new Vector2(axes[0], axes[1]);
            action.Fire(InputActionPhase.Started, read);
            action.Fire(InputActionPhase.Performed, read);
        }

        // As a drag or click on a slider, toggle or dropdown would.
        private static void Set(string path, string value)
        {
            if (Find<Slider>(path, false) is { } slider && Number(value, out float number))
                slider.value = number;
            else if (Find<Toggle>(path, false) is { } toggle && bool.TryParse(value, out bool on))
                toggle.isOn = on;
            else if (Find<TMP_Dropdown>(path, false) is { } dropdown && int.TryParse(value, out int index))
                dropdown.value = index;
            else
                Debug.LogWarning($"No slider, toggle or dropdown at {path} takes {value}");
        }

        private static bool Number(string text, out float value) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        private static T Find<T>(string path, bool report = true) where T : Component
        {
            T found = FindObject(path) is { } go ? go.GetComponent<T>() : null;
            if (found == null && report)
                Debug.LogWarning($"No {typeof(T).Name} at {path}");
            return found;
        }

        // A path from a root object; "Name[n]" is the n-th (from 0) active root object or child of that name, as rows made from one
        // template share it.
        private static GameObject FindObject(string path)
        {
            string[] names = path.Split('/');
            GameObject found = null;
            for (int i = 0; i < names.Length && (i == 0 || found != null); i++)
            {
                int open = names[i].EndsWith("]") ? names[i].LastIndexOf('[') : -1;
                string name = open > 0 ? names[i].Substring(0, open) : names[i];
                int index = open > 0 && int.TryParse(names[i][(open + 1)..^1], out int n) ? n : 0;
                found = (i == 0 ? UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.InstanceID).Where(root => root.parent == null)
                        : Enumerable.Range(0, found.transform.childCount).Select(found.transform.GetChild))
                    .Where(child => child.name == name && child.gameObject.activeInHierarchy).Skip(index).FirstOrDefault()?.gameObject;
            }
            return found;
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
                    RunLine(line);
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
