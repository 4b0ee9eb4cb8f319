// Stand-in for the Unity player loop (engine, stand-in only API): the host and tests drive frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float due)> s_PendingDestroy = new List<(Object, float)>();

        public static bool IsQuitting { get; private set; }
        public static bool IsRunning { get; private set; }

        internal static event Action AfterFixedUpdate;
        internal static event Action AfterUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action Resetting;

        public static void Start(string persistentDataPath = null)
        {
            if (persistentDataPath != null) Application.SetPersistentDataPath(persistentDataPath);
            Application.isPlaying = true;
            IsRunning = true;
            IsQuitting = false;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !IsQuitting; i++) Step();
        }

        public static void Step()
        {
            if (!IsRunning) Start();
            float unscaled = Time.FrameStep;
            float scaled = unscaled * Math.Max(0f, Time.timeScale);
            Time.frameCount++;
            Time.unscaledDeltaTime = unscaled;
            Time.s_DeltaTime = scaled;
            Time.s_UnscaledTime += unscaled;
            Time.s_Time += scaled;

            RunStarts();
            // Every fixed step that is due runs in this frame, with no cap; Unity limits how much
            // time one frame can advance by Time.maximumDeltaTime, which bounds the fixed steps
            // per frame.
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1E-06f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixed = true;
                try
                {
                    foreach (MonoBehaviour mb in Eligible()) Messages.Invoke(mb, Messages.Table(mb.GetType()).FixedUpdate);
                    AfterFixedUpdate?.Invoke();
                    Physics.MoveBodies();
                    Physics.SendTriggerMessages();
                    Coroutines.RunFixed();
                }
                finally
                {
                    Time.s_InFixed = false;
                }
                RunStarts();
            }
            foreach (MonoBehaviour mb in Eligible()) Messages.Invoke(mb, Messages.Table(mb.GetType()).Update);
            Coroutines.RunUpdate();
            Invokes.Run();
            AfterUpdate?.Invoke();
            foreach (MonoBehaviour mb in Eligible()) Messages.Invoke(mb, Messages.Table(mb.GetType()).LateUpdate);
            AfterLateUpdate?.Invoke();
            Coroutines.RunEndOfFrame();
            ProcessDestroys();
            SceneManager.ProcessPending();
        }

        public static void Reset()
        {
            Resetting?.Invoke();
            foreach (Object o in Object.s_Live.Values.ToArray())
            {
                if (o is GameObject go && !go.m_Destroyed && go.transform.m_Parent == null) Lifecycle.DestroyNow(go);
            }
            foreach (Object o in Object.s_Live.Values.ToArray()) Lifecycle.DestroyNow(o);
            Object.ResetRegistry();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            Coroutines.Reset();
            Invokes.Reset();
            Time.Reset();
            SceneManager.Reset();
            Application.ResetEvents();
            IsQuitting = false;
        }

        internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);

        internal static void Unregister(MonoBehaviour mb) => s_Behaviours.Remove(mb);

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void BeginQuit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed) Messages.Invoke(mb, Messages.Table(mb.GetType()).OnApplicationQuit);
            }
        }

        private static IEnumerable<MonoBehaviour> Eligible()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.m_Started && mb.m_Enabled && mb.m_GameObject.activeInHierarchy) yield return mb;
            }
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                MonoBehaviour[] pending = s_Behaviours
                    .Where(mb => !mb.m_Started && mb.m_Awoken && !mb.m_Destroyed && mb.m_Enabled && mb.m_GameObject.activeInHierarchy)
                    .ToArray();
                if (pending.Length == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.m_Started || mb.m_Destroyed || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (Messages.Invoke(mb, Messages.Table(mb.GetType()).Start) is IEnumerator routine && mb.isActiveAndEnabled)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 100 && s_PendingDestroy.Count > 0; pass++)
            {
                float now = Time.time;
                var due = s_PendingDestroy.Where(p => p.due <= now + 1E-06f).ToList();
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.due <= now + 1E-06f);
                foreach ((Object obj, float _) in due)
                {
                    if (!obj.m_Destroyed) Lifecycle.DestroyNow(obj);
                }
            }
        }
    }
}
