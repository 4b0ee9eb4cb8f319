// Stand-in for Unity's Screen, QualitySettings, SystemInfo, Cursor and Resources (engine): plain state the host may set.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => $"{width} x {height}";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size holds at once; Unity applies it only after the current frame.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        private const int LevelCount = 4;
        private static int s_Level = 2;

        public static int vSyncCount { get; set; } = 1;

        // Raised with the previous and the new level.
        public static event Action<int, int> activeQualityLevelChanged;

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            // There are four levels, 0 to 3, and applyExpensiveChanges is ignored.
            // SetQualityLevel(9) selects 3, and asking for the current level raises no event.
            index = Math.Clamp(index, 0, LevelCount - 1);
            if (index == s_Level) return;
            int previous = s_Level;
            s_Level = index;
            activeQualityLevelChanged?.Invoke(previous, index);
        }
    }

    public static class SystemInfo
    {
        public static bool supportsComputeShaders { get; set; } = true;
        public static bool supports3DTextures { get; set; } = true;
        public static bool supportsRenderTargetArrayIndexFromVertexShader { get; set; } = true;
        public static int graphicsShaderLevel { get; set; } = 50;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public class TextAsset : Object
    {
        [SerializeField] private byte[] m_Bytes = Array.Empty<byte>();

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
    }

    // Loading by path is left to whoever plays the engine: the host sets the hooks.
    public static class Resources
    {
        public static Func<string, Type, Object> LoadHook;
        public static Func<string, Type, Object[]> LoadAllHook;

        public static Object Load(string path) => LoadHook?.Invoke(path, typeof(Object));

        public static T[] LoadAll<T>(string path) where T : Object =>
            (LoadAllHook?.Invoke(path, typeof(T)) ?? Array.Empty<Object>()).OfType<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded, and the operation is already complete when it is returned.
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
