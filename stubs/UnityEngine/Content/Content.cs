// Stand-in for Unity's asset database (engine): loads the game's content from assets/<key>.json by key — ScriptableObjects and prefabs as their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Content
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static string s_Root;

        static Content()
        {
            EngineLoop.Resetting += s_Loaded.Clear;
        }

        public static string Root
        {
            get => s_Root ??= Environment.GetEnvironmentVariable("GAME_ASSETS_PATH") ?? FindRoot();
            set { s_Root = value; s_Loaded.Clear(); }
        }

        private static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "assets");
                if (File.Exists(Path.Combine(dir.FullName, "Game.sln")) && Directory.Exists(candidate)) return candidate;
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "assets");
        }

        public static bool Exists(string key) => File.Exists(PathOf(key));

        public static T Load<T>(string key) where T : Object => Load(key, typeof(T)) as T;

        public static Object Load(string key, Type type) => As(Load(key), type);

        public static Object Load(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            if (s_Loaded.TryGetValue(key, out Object loaded) && loaded != null) return loaded;
            if (!Exists(key))
            {
                Debug.LogError($"Asset not found: {key}");
                return null;
            }
            var json = JObject.Parse(File.ReadAllText(PathOf(key)));
            return json["$prefab"] != null ? LoadPrefab(key, json) : LoadScriptable(key, json);
        }

        private static string PathOf(string key) => Path.Combine(Root, key + ".json");

        private static Object LoadScriptable(string key, JObject json)
        {
            Type type = FindType((string)json["$type"]);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileName(key);
            s_Loaded[key] = asset;
            Fill(asset, json, null);
            if (asset is ScriptableObject so) Lifecycle.AwakeScriptable(so);
            return asset;
        }

        private static Object LoadPrefab(string key, JObject json)
        {
            var fills = new List<(object target, JObject data, GameObject pathRoot)>();
            GameObject root = Build(json, null, fills, null);
            root.m_IsAsset = true;
            s_Loaded[key] = root;
            foreach ((object target, JObject data, GameObject pathRoot) in fills) Fill(target, data, pathRoot);
            return root;
        }

        // $path inside an included node file (and in the components its include node adds) counts from that node (or else from its nearest ancestor that has the path).
        private static GameObject Build(JObject json, Transform parent, List<(object, JObject, GameObject)> fills, GameObject pathRoot)
        {
            JObject node = json;
            bool included = json["$include"] != null;
            if (included)
            {
                json = JObject.Parse(File.ReadAllText(PathOf((string)json["$include"])));
                Override(json, node);
            }
            var go = new GameObject((string)json["name"] ?? "GameObject");
            if (included || pathRoot == null) pathRoot = go;
            // A prefab root is always stored inactive here, whatever its "active" says, and is
            // flagged as an asset below; Cloner then activates every instance of an asset root.
            go.m_ActiveSelf = parent != null && ((bool?)json["active"] ?? true);
            go.layer = (int?)json["layer"] ?? 0;
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (parent != null) go.transform.SetParent(parent, false);
            if (json["position"] != null) go.transform.localPosition = (Vector3)Convert(json["position"], typeof(Vector3), null);
            if (json["rotation"] != null) go.transform.localEulerAngles = (Vector3)Convert(json["rotation"], typeof(Vector3), null);
            if (json["scale"] != null) go.transform.localScale = (Vector3)Convert(json["scale"], typeof(Vector3), null);
            // An include node's own components are added to the included node, as a scene adds components to a prefab instance.
            IEnumerable<JObject> added = included ? node["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>() : Enumerable.Empty<JObject>();
            foreach (JObject c in (json["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>()).Concat(added))
            {
                Type type = FindType((string)c["$type"]);
                Component component = go.GetComponent(type) ?? go.AddComponent(type);
                if (c["enabled"] != null && component is Behaviour b) b.enabled = (bool)c["enabled"];
                fills.Add((component, c, pathRoot));
            }
            foreach (JObject child in json["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                Build(child, go.transform, fills, pathRoot);
            return go;
        }

        // An include node's children name the included node's children and add their components to them, as a scene overrides a prefab instance's children.
        private static void Override(JObject json, JObject node)
        {
            foreach (JObject child in node["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                JObject target = json["children"]?.Children<JObject>().FirstOrDefault(c => (string)c["name"] == (string)child["name"])
                    ?? throw new InvalidOperationException($"No child {child["name"]} in {json["name"]}");
                foreach (JObject c in child["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                    ((JArray)(target["components"] ??= new JArray())).Add(c.DeepClone());
                Override(target, child);
            }
        }

        public static Type FindType(string name)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            return type ?? throw new InvalidOperationException($"Unknown type in content: {name}");
        }

        private static void Fill(object target, JObject data, GameObject prefab)
        {
            foreach (JProperty property in data.Properties())
            {
                if (property.Name.StartsWith("$") || property.Name == "enabled") continue;
                FieldInfo field = FindField(target.GetType(), property.Name)
                    ?? throw new InvalidOperationException($"{target.GetType().Name} has no field {property.Name}");
                field.SetValue(target, Convert(property.Value, field.FieldType, prefab));
            }
            Cloner.FillDefaults(target);
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static FieldInfo FindField(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags) ?? type.GetField($"<{name}>k__BackingField", flags);
                if (field != null) return field;
            }
            return null;
        }

        private static object Convert(JToken token, Type type, GameObject prefab)
        {
            if (token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) return Reference((JObject)token, type, prefab);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color))
            {
                float[] v = token.Type == JTokenType.Array
                    ? token.Values<float>().ToArray()
                    : new[] { "x", "y", "z", "w" }.Select(n => (float?)token[n] ?? 0f).ToArray();
                float At(int i, float fallback = 0f) => i < v.Length ? v[i] : fallback;
                if (type == typeof(Vector2)) return new Vector2(At(0), At(1));
                if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                if (type == typeof(Vector4)) return new Vector4(At(0), At(1), At(2), At(3));
                if (type == typeof(Color)) return new Color(At(0), At(1), At(2), At(3, 1f));
                // Quaternions are read as Euler angles in degrees (x, y, z). Unity's own
                // serialized files store a quaternion's x, y, z and w components.
                return Quaternion.Euler(At(0), At(1), At(2));
            }
            if (type.IsEnum) return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JToken[] items = Items(token).ToArray();
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i], element, prefab), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in Items(token)) list.Add(Convert(item, type.GetGenericArguments()[0], prefab));
                return list;
            }
            if (token is JObject obj && !type.IsPrimitive && type != typeof(string) && type != typeof(decimal))
            {
                Type actual = obj["$type"] != null ? FindType((string)obj["$type"]) : type;
                object value = actual.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(actual, true)
                    : RuntimeHelpers.GetUninitializedObject(actual);
                Fill(value, obj, prefab);
                if (value is Events.UnityEventBase unityEvent)
                    foreach (JObject call in obj["$calls"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                        unityEvent.AddPersistentCall(PersistentCall(call, prefab));
                return value;
            }
            return token.ToObject(type);
        }

        // {"target": <reference>, "method": "Name", "argument": <number, string, bool or reference>}
        private static Events.PersistentCall PersistentCall(JObject call, GameObject prefab)
        {
            JToken argument = call["argument"];
            // Any numeric argument is stored as a float here, while Unity's persistent calls keep
            // separate int and float argument modes.
            return new Events.PersistentCall
            {
                Target = Reference((JObject)call["target"], typeof(Object), prefab),
                Method = (string)call["method"],
                HasArgument = argument != null,
                Argument = argument switch
                {
                    null => null,
                    JObject reference => Reference(reference, typeof(Object), prefab),
                    { Type: JTokenType.Integer or JTokenType.Float } => (float)argument,
                    _ => ((JValue)argument).Value
                }
            };
        }

        // A list item {"$items": "<key>"} stands for the items of the array in assets/<key>.json.
        private static IEnumerable<JToken> Items(JToken token) =>
            token.Children().SelectMany(item => item is JObject o && o["$items"] != null
                ? Items(JArray.Parse(File.ReadAllText(PathOf((string)o["$items"]))))
                : new[] { item });

        private static Object Reference(JObject token, Type type, GameObject prefab)
        {
            Object found;
            if (token["$asset"] != null)
                found = Load((string)token["$asset"]);
            else
            {
                string path = (string)token["$path"] ?? "";
                // Not found from the node: from its nearest ancestor that has it (an included file's paths may count from the prefab it was written for).
                Transform t = prefab.transform;
                for (Transform from = t; path.Length > 0 && from != null; from = from.parent)
                    if ((t = from.Find(path)) != null) break;
                found = t ? t.gameObject : null;
                if (token["$component"] != null && found is GameObject go) found = go.GetComponent(FindType((string)token["$component"]));
            }
            return As(found, type);
        }

        private static Object As(Object found, Type type)
        {
            if (found is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return found != null && type.IsInstanceOfType(found) ? found : null;
        }
    }
}
