// Stand-in for the In-game Debug Console's DebugLogManager: the console window, here printing received logs to standard output.
using System;
using UnityEngine;

namespace IngameDebugConsole
{
    public class DebugLogManager : MonoBehaviour
    {
        private static DebugLogManager s_Instance;

        public static DebugLogManager Instance
        {
            get
            {
                // The real manager comes from its prefab, and Instance stays null until one
                // exists; this stub builds a bare object on first access.
                if (!s_Instance)
                {
                    var go = new GameObject("IngameDebugConsole");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<DebugLogManager>();
                }
                return s_Instance;
            }
        }

        public bool IsLogWindowVisible { get; private set; }

        private void Awake()
        {
            if (!s_Instance)
                s_Instance = this;
        }

        private void OnDestroy()
        {
            if (s_Instance == this)
                s_Instance = null;
        }

        public void ReceivedLog(string logString, string stackTrace, LogType logType)
        {
            string prefix = logType == LogType.Log ? string.Empty : $"[{logType}] ";
            Console.Out.WriteLine(prefix + logString);
            if (!string.IsNullOrEmpty(stackTrace) && logType != LogType.Log)
                Console.Out.WriteLine(stackTrace);
        }


        public void HideLogWindow() => IsLogWindowVisible = false;
    }
}
