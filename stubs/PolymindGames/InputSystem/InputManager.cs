// Stand-in for PolymindGames' InputManager (framework): the input context stack and the escape-callback stack.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PolymindGames.InputSystem
{
    public static class InputManager
    {
        private static readonly List<InputContextGroup> s_Contexts = new();
        private static readonly List<UnityAction> s_EscapeCallbacks = new();
        private static readonly List<UnityEngine.Object> s_EscapeLockers = new();

        public static InputContextGroup DefaultContext { get; set; }
        public static InputContextGroup ActiveContext => s_Contexts.Count > 0 ? s_Contexts[^1] : DefaultContext;

        public static event Action<InputContextGroup> ContextChanged;

        public static void PushContext(InputContextGroup context)
        {
            if (context == null)
                return;

            s_Contexts.Remove(context);
            s_Contexts.Add(context);
            ContextChanged?.Invoke(ActiveContext);
        }

        public static void PopContext(InputContextGroup context)
        {
            if (context == null || !s_Contexts.Remove(context))
                return;

            ContextChanged?.Invoke(ActiveContext);
        }

        public static void PushEscapeCallback(UnityAction callback)
        {
            if (callback == null)
                return;

            s_EscapeCallbacks.Remove(callback);
            s_EscapeCallbacks.Add(callback);
        }

        public static void PopEscapeCallback(UnityAction callback)
        {
            int index = s_EscapeCallbacks.LastIndexOf(callback);
            if (index >= 0)
                s_EscapeCallbacks.RemoveAt(index);
        }

        public static void PushEscapeCallbackLocker(UnityEngine.Object locker)
        {
            if (!s_EscapeLockers.Contains(locker))
                s_EscapeLockers.Add(locker);
        }

        public static void PopEscapeCallbackLocker(UnityEngine.Object locker) => s_EscapeLockers.Remove(locker);

        // Plays the Escape key: the most recent callback is popped and invoked, unless a locker holds escape.
        public static bool PressEscape()
        {
            s_EscapeLockers.RemoveAll(locker => locker == null);
            if (s_EscapeLockers.Count > 0 || s_EscapeCallbacks.Count == 0)
                return false;

            UnityAction callback = s_EscapeCallbacks[^1];
            s_EscapeCallbacks.RemoveAt(s_EscapeCallbacks.Count - 1);
            callback.Invoke();
            return true;
        }

        public static void Reset()
        {
            s_Contexts.Clear();
            s_EscapeCallbacks.Clear();
            s_EscapeLockers.Clear();
            DefaultContext = null;
        }
    }

    [CreateAssetMenu(menuName = "Polymind Games/Input/Context Group")]
    public class InputContextGroup : ScriptableObject
    {
        [SerializeField] private List<string> m_Behaviours = new();

        public List<string> Behaviours => m_Behaviours;

        public bool Allows(Type behaviourType)
        {
            for (Type type = behaviourType; type != null; type = type.BaseType)
            {
                if (m_Behaviours.Contains(type.Name) || m_Behaviours.Contains(type.FullName))
                    return true;
            }

            return false;
        }
    }
}
