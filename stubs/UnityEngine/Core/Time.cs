// Stand-in for Unity's UnityEngine.Time (engine): simulated clock advanced by EngineLoop at a fixed step.
namespace UnityEngine
{
    public static partial class Time
    {
        internal const float FrameStep = 1f / 60f;
        internal static bool s_InFixed;
        internal static float s_Time;
        internal static float s_DeltaTime;
        internal static float s_UnscaledTime;
        internal static float s_FixedTime;
        internal static float s_LevelLoadTime;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Returns the simulated unscaled clock, not real elapsed time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static float timeSinceLevelLoad => s_Time - s_LevelLoadTime;

        internal static void Reset()
        {
            s_InFixed = false;
            s_Time = s_DeltaTime = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0f;
            unscaledDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
