// Stand-in for PolymindGames' InputHelper (framework): enabling input actions and registering callbacks on them, with reference counts:
// TryDisable turns an action off only once every Enable has its TryDisable and no callback is registered on it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace PolymindGames.InputSystem
{
    public static class InputHelper
    {
        private static readonly Dictionary<InputAction, HashSet<(int, Delegate)>> s_Users = new();
        private static readonly Dictionary<InputAction, int> s_Enables = new();

        public static void Enable(this InputActionReference reference)
        {
            if (reference == null || reference.action == null)
                return;

            s_Enables[reference.action] = s_Enables.GetValueOrDefault(reference.action) + 1;
            reference.action.Enable();
        }

        public static void TryDisable(this InputActionReference reference)
        {
            if (reference == null || reference.action == null)
                return;

            s_Enables[reference.action] = Math.Max(0, s_Enables.GetValueOrDefault(reference.action) - 1);
            if (!s_Users.TryGetValue(reference.action, out var users) || users.Count == 0)
                DisableUnused(reference.action);
        }

        public static void RegisterStarted(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Acquire(reference, 0, callback))
                reference.action.started += callback;
        }

        public static void UnregisterStarted(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Release(reference, 0, callback))
                reference.action.started -= callback;
        }

        public static void RegisterPerformed(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Acquire(reference, 1, callback))
                reference.action.performed += callback;
        }

        public static void UnregisterPerfomed(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Release(reference, 1, callback))
                reference.action.performed -= callback;
        }

        public static void RegisterCanceled(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Acquire(reference, 2, callback))
                reference.action.canceled += callback;
        }

        public static void UnregisterCanceled(this InputActionReference reference, Action<InputAction.CallbackContext> callback)
        {
            if (Release(reference, 2, callback))
                reference.action.canceled -= callback;
        }

        private static bool Acquire(InputActionReference reference, int kind, Delegate callback)
        {
            if (reference == null || reference.action == null || callback == null)
                return false;

            if (!s_Users.TryGetValue(reference.action, out var users))
                s_Users[reference.action] = users = new HashSet<(int, Delegate)>();

            reference.action.Enable();
            return users.Add((kind, callback));
        }

        private static bool Release(InputActionReference reference, int kind, Delegate callback)
        {
            if (reference == null || reference.action == null || !s_Users.TryGetValue(reference.action, out var users))
                return false;

            bool removed = users.Remove((kind, callback));
            if (users.Count == 0)
                DisableUnused(reference.action);

            return removed;
        }

        private static void DisableUnused(InputAction action)
        {
            if (s_Enables.GetValueOrDefault(action) == 0)
                action.Disable();
        }
    }
}
