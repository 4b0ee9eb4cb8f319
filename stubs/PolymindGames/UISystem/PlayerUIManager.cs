// Stand-in for PolymindGames' PlayerUIManager (framework): attaches the UI behaviours to the local player, UI context stack, panel lookup.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PolymindGames.UISystem
{
    public static class PlayerUIManager
    {
        private static readonly List<PlayerUIBehaviour> s_Behaviours = new();
        private static readonly List<UIContextGroup> s_Contexts = new();
        private static bool s_Listening;

        public static bool IsUIEnabled { get; private set; } = true;
        public static UIContextGroup ActiveContext => s_Contexts.Count > 0 ? s_Contexts[^1] : null;

        public static event Action<UIContextGroup> ContextChanged;

        public static void PushContext(UIContextGroup context)
        {
            if (context == null)
                return;

            s_Contexts.Remove(context);
            s_Contexts.Add(context);
            ContextChanged?.Invoke(ActiveContext);
        }

        public static void PopContext(UIContextGroup context)
        {
            if (context != null && s_Contexts.Remove(context))
                ContextChanged?.Invoke(ActiveContext);
        }

        public static void SetUIState(bool enabled) => IsUIEnabled = enabled;

        public static T GetPanel<T>() where T : class
        {
            TryGetPanel(out T panel);
            return panel;
        }

        public static bool TryGetPanel<T>(out T panel) where T : class
        {
            s_Behaviours.RemoveAll(behaviour => behaviour == null);
            foreach (PlayerUIBehaviour behaviour in s_Behaviours)
            {
                if (behaviour is T found)
                {
                    panel = found;
                    return true;
                }
            }

            panel = null;
            return false;
        }

        internal static void Register(PlayerUIBehaviour behaviour)
        {
            if (!s_Listening)
            {
                s_Listening = true;
                Player.LocalPlayerChanged += AttachAll;
            }

            if (!s_Behaviours.Contains(behaviour))
                s_Behaviours.Add(behaviour);

            if (Player.LocalPlayer != null)
                behaviour.Attach(Player.LocalPlayer);
        }

        internal static void Unregister(PlayerUIBehaviour behaviour)
        {
            s_Behaviours.Remove(behaviour);
            behaviour.Detach();
        }

        private static void AttachAll(Player player)
        {
            foreach (PlayerUIBehaviour behaviour in s_Behaviours.ToArray())
            {
                if (behaviour != null)
                    behaviour.Attach(player);
            }
        }
    }

    [CreateAssetMenu(menuName = "Polymind Games/User Interface/Context Group")]
    public class UIContextGroup : ScriptableObject
    {
    }
}
