// Stand-in for PolymindGames' utilities (framework): cursor unlockers, update callbacks, component search helpers, physics helpers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PolymindGames
{
    public static class CursorLocker
    {
        private static readonly List<UnityEngine.Object> s_Unlockers = new();

        public static bool IsCursorLocked
        {
            get
            {
                s_Unlockers.RemoveAll(unlocker => unlocker == null);
                return s_Unlockers.Count == 0;
            }
        }

        public static void AddCursorUnlocker(UnityEngine.Object unlocker)
        {
            if (!s_Unlockers.Contains(unlocker))
                s_Unlockers.Add(unlocker);
        }

        public static void RemoveCursorUnlocker(UnityEngine.Object unlocker) => s_Unlockers.Remove(unlocker);
    }

    // Callbacks run each frame by a hidden runner object that is made on first use.
    public static class UpdateManager
    {
        private static readonly List<Action<float>> s_Updates = new();
        private static readonly List<Action> s_LateUpdates = new();
        private static UpdateManagerRunner s_Runner;

        public static void AddUpdate(Action<float> callback)
        {
            EnsureRunner();
            if (callback != null && !s_Updates.Contains(callback))
                s_Updates.Add(callback);
        }

        public static void RemoveUpdate(Action<float> callback) => s_Updates.Remove(callback);

        public static void AddLateUpdate(Action callback)
        {
            EnsureRunner();
            if (callback != null && !s_LateUpdates.Contains(callback))
                s_LateUpdates.Add(callback);
        }

        public static void RemoveLateUpdate(Action callback) => s_LateUpdates.Remove(callback);

        internal static void RunUpdate(float deltaTime)
        {
            foreach (Action<float> callback in s_Updates.ToArray())
                callback(deltaTime);
        }

        internal static void RunLateUpdate()
        {
            foreach (Action callback in s_LateUpdates.ToArray())
                callback();
        }

        private static void EnsureRunner()
        {
            if (s_Runner != null)
                return;

            var runnerObject = new GameObject("UpdateManager");
            UnityEngine.Object.DontDestroyOnLoad(runnerObject);
            s_Runner = runnerObject.AddComponent<UpdateManagerRunner>();
        }
    }

    internal sealed class UpdateManagerRunner : MonoBehaviour
    {
        private void Update() => UpdateManager.RunUpdate(Time.deltaTime);

        private void LateUpdate() => UpdateManager.RunLateUpdate();
    }

    public static class UnityExtensions
    {
        public static bool TryGetComponentInFirstParent<T>(this GameObject gameObject, out T component)
        {
            for (Transform current = gameObject != null ? gameObject.transform : null; current != null; current = current.parent)
            {
                if (current.TryGetComponent(out component))
                    return true;
            }

            component = default;
            return false;
        }

        public static List<T> GetComponentsInFirstChildren<T>(GameObject gameObject)
        {
            var components = new List<T>();
            var pending = new Stack<Transform>();
            foreach (Transform child in gameObject.transform)
                pending.Push(child);

            while (pending.Count > 0)
            {
                Transform current = pending.Pop();
                T[] found = current.GetComponents<T>();
                if (found.Length > 0)
                {
                    components.AddRange(found);
                    continue;
                }

                foreach (Transform child in current)
                    pending.Push(child);
            }

            return components;
        }
    }

    public static class PhysicsUtils
    {
        public static RaycastHit[] RaycastAllNonAlloc(Ray ray, float distance, ref int hits, LayerMask mask, Collider[] ignored, QueryTriggerInteraction triggerInteraction)
        {
            var kept = new List<RaycastHit>();
            foreach (RaycastHit hit in Physics.RaycastAll(ray, distance, mask, triggerInteraction))
            {
                if (ignored == null || Array.IndexOf(ignored, hit.collider) < 0)
                    kept.Add(hit);
            }

            kept.Sort((a, b) => a.distance.CompareTo(b.distance));
            hits = kept.Count;
            return kept.ToArray();
        }

        public static bool RaycastNonAlloc(Ray ray, float distance, out RaycastHit hit, LayerMask mask, Collider[] ignored, QueryTriggerInteraction triggerInteraction)
        {
            int hits = 0;
            RaycastHit[] all = RaycastAllNonAlloc(ray, distance, ref hits, mask, ignored, triggerInteraction);
            hit = hits > 0 ? all[0] : default;
            return hits > 0;
        }
    }

    public abstract class TriggerEventHandler<T> : MonoBehaviour where T : class
    {
        [SerializeField] protected UnityEngine.Events.UnityEvent<T> m_TriggerEnter = new();
        [SerializeField] protected UnityEngine.Events.UnityEvent<T> m_TriggerExit = new();

        public bool IsActive { get; set; } = true;

        protected virtual void OnTriggerEnter(Collider other)
        {
            if (IsActive && other.gameObject.TryGetComponentInFirstParent(out T target))
                m_TriggerEnter.Invoke(target);
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            if (IsActive && other.gameObject.TryGetComponentInFirstParent(out T target))
                m_TriggerExit.Invoke(target);
        }
    }
}

namespace PolymindGames.InteractionSystem
{
    public static class Interactions
    {
        public static bool TryGetComponent<T>(Collider collider, int maxDepth, out T component)
        {
            Transform current = collider != null ? collider.transform : null;
            for (int depth = 0; current != null && depth < maxDepth; depth++, current = current.parent)
            {
                if (current.TryGetComponent(out component))
                    return true;
            }

            component = default;
            return false;
        }
    }
}
