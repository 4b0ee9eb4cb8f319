// Stand-in for Unity's UnityEngine.SceneManagement (engine): loaded scenes; scene content comes from the host's SceneLoadHandler.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle => m_Handle;
        public string name => SceneManager.Data(this)?.Name;
        /// <summary>
        /// Gives the scene's name, where Unity gives the scene's asset path.
        /// </summary>
        public string path => SceneManager.Data(this)?.Name;
        public bool IsValid() => SceneManager.Data(this) != null;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            // Roots are ordered by instance ID here, while Unity returns them in hierarchy order.
            return Object.LiveObjects(typeof(GameObject), true).Cast<GameObject>()
                .Where(g => g.transform.parent == null && g.m_Scene.m_Handle == h)
                .OrderBy(g => g.GetInstanceID()).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static partial class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public bool Loaded;
        }

        private sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private const int DontDestroyHandle = -1;
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        private static readonly List<(Scene scene, AsyncOperation op)> s_PendingUnloads = new List<(Scene, AsyncOperation)>();
        private static int s_NextHandle = 1;
        private static int s_ActiveHandle;
        private static Scene? s_LoadingScene;

        public static Action<Scene, LoadSceneMode> SceneLoadHandler;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (s_Scenes.All(s => s.Handle != DontDestroyHandle))
                {
                    s_Scenes.Add(new SceneData { Handle = DontDestroyHandle, Name = "DontDestroyOnLoad", Loaded = true });
                }
                return new Scene(DontDestroyHandle);
            }
        }

        internal static SceneData Data(Scene scene) => s_Scenes.FirstOrDefault(s => s.Handle == scene.m_Handle);

        internal static Scene SceneForNewObjects => s_LoadingScene ?? GetActiveScene();

        public static Scene GetActiveScene()
        {
            if (s_ActiveHandle == 0) s_ActiveHandle = CreateScene("Untitled").m_Handle;
            return new Scene(s_ActiveHandle);
        }

        public static Scene GetSceneByName(string name) =>
            new Scene(s_Scenes.FirstOrDefault(s => s.Handle != DontDestroyHandle && s.Name == name)?.Handle ?? 0);

        internal static Scene CreateScene(string sceneName)
        {
            var data = new SceneData { Handle = s_NextHandle++, Name = sceneName, Loaded = true };
            s_Scenes.Add(data);
            return new Scene(data.Handle);
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            s_PendingUnloads.Add((scene, op));
            return op;
        }

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation { progress = 0f };
            s_Pending.Add(new PendingLoad { Name = name, Mode = mode, Operation = op });
            return op;
        }

        internal static void ProcessPending()
        {
            foreach ((Scene scene, AsyncOperation op) in s_PendingUnloads.ToArray())
            {
                s_PendingUnloads.Remove((scene, op));
                Unload(scene);
                op.Complete();
            }
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                if (!load.Operation.allowSceneActivation)
                {
                    load.Operation.progress = 0.9f;
                    return;
                }
                s_Pending.RemoveAt(0);
                Load(load);
            }
        }

        private static void Load(PendingLoad load)
        {
            if (load.Mode == LoadSceneMode.Single)
            {
                foreach (SceneData data in s_Scenes.Where(s => s.Handle != DontDestroyHandle).ToArray()) Unload(new Scene(data.Handle));
                Time.s_LevelLoadTime = Time.s_Time;
            }
            Scene scene = CreateScene(load.Name);
            if (load.Mode == LoadSceneMode.Single || s_ActiveHandle == 0) s_ActiveHandle = scene.m_Handle;
            s_LoadingScene = scene;
            try
            {
                SceneLoadHandler?.Invoke(scene, load.Mode);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_LoadingScene = null;
            }
            sceneLoaded?.Invoke(scene, load.Mode);
            load.Operation.Complete();
        }

        private static void Unload(Scene scene)
        {
            SceneData data = Data(scene);
            if (data == null) return;
            foreach (GameObject root in scene.GetRootGameObjects()) Lifecycle.DestroyNow(root);
            s_Scenes.Remove(data);
            if (s_ActiveHandle == scene.m_Handle) s_ActiveHandle = s_Scenes.FirstOrDefault(s => s.Handle != DontDestroyHandle)?.Handle ?? 0;
            sceneUnloaded?.Invoke(scene);
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_PendingUnloads.Clear();
            s_ActiveHandle = 0;
            s_LoadingScene = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
